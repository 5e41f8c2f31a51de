using System;
using System.Runtime.InteropServices;

namespace HPGraphicsAnalytics.Utils.DXGI
{
    /// <summary>
    /// DXGI's HRESULT values (winerror.h): S_OK, the one the code compares results with.
    /// </summary>
    public enum DXGIReturn : int
    {
        S_OK = 0
    }

    /// <summary>
    /// Locally unique identifier (winnt.h LUID): a DWORD low part and a LONG high part.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LUID
    {
        public uint LowPart;
        public int HighPart;
    }

    /// <summary>
    /// DXGI_ADAPTER_DESC as dxgi.h lays it out: a 128-WCHAR description, four UINT ids, three
    /// SIZE_T memory sizes (process pointer size) and the adapter LUID. 304 bytes on x64, 292 on x86.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DXGI_ADAPTER_DESC
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Description;
        public uint VendorId;
        public uint DeviceId;
        public uint SubSysId;
        public uint Revision;
        public UIntPtr DedicatedVideoMemory;
        public UIntPtr DedicatedSystemMemory;
        public UIntPtr SharedSystemMemory;
        public LUID AdapterLuid;
    }

    /// <summary>
    /// IDXGIFactory in dxgi.h's vtable order: IUnknown (implied), IDXGIObject's four methods, then
    /// the factory's five. Slots the code never calls keep raw pointer parameters.
    /// </summary>
    [ComImport, Guid("7b7166ec-21c7-44ae-b21a-c9ae321ae369"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDXGIFactory
    {
        // IDXGIObject
        [PreserveSig]
        int SetPrivateData(IntPtr name, uint dataSize, IntPtr data);

        [PreserveSig]
        int SetPrivateDataInterface(IntPtr name, IntPtr unknown);

        [PreserveSig]
        int GetPrivateData(IntPtr name, IntPtr dataSize, IntPtr data);

        [PreserveSig]
        int GetParent(IntPtr riid, IntPtr parent);

        // IDXGIFactory
        [PreserveSig]
        int EnumAdapters(uint index, [MarshalAs(UnmanagedType.Interface)] out IDXGIAdapter adapter);

        [PreserveSig]
        int MakeWindowAssociation(IntPtr windowHandle, uint flags);

        [PreserveSig]
        int GetWindowAssociation(IntPtr windowHandle);

        [PreserveSig]
        int CreateSwapChain(IntPtr device, IntPtr desc, IntPtr swapChain);

        [PreserveSig]
        int CreateSoftwareAdapter(IntPtr module, IntPtr adapter);
    }

    /// <summary>
    /// IDXGIAdapter in dxgi.h's vtable order: IUnknown (implied), IDXGIObject's four methods, then
    /// the adapter's three. Slots the code never calls keep raw pointer parameters.
    /// </summary>
    [ComImport, Guid("2411e7e1-12ac-4ccf-bd14-9798e8534dc0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDXGIAdapter
    {
        // IDXGIObject
        [PreserveSig]
        int SetPrivateData(IntPtr name, uint dataSize, IntPtr data);

        [PreserveSig]
        int SetPrivateDataInterface(IntPtr name, IntPtr unknown);

        [PreserveSig]
        int GetPrivateData(IntPtr name, IntPtr dataSize, IntPtr data);

        [PreserveSig]
        int GetParent(IntPtr riid, IntPtr parent);

        // IDXGIAdapter
        [PreserveSig]
        int EnumOutputs(uint output, IntPtr outputInterface);

        [PreserveSig]
        int GetDesc(out DXGI_ADAPTER_DESC desc);

        [PreserveSig]
        int CheckInterfaceSupport(IntPtr interfaceName, IntPtr umdVersion);
    }
}
