using System;
using System.Runtime.InteropServices;

namespace HPGraphicsAnalytics.Utils.DXGI
{
    /// <summary>
    /// DXGI's HRESULT values (dxgi.h / winerror.h): S_OK and the DXGI_ERROR_ codes.
    /// </summary>
    public enum DXGIReturn : int
    {
        S_OK = 0,
        DXGI_ERROR_INVALID_CALL = unchecked((int)0x887A0001),
        DXGI_ERROR_NOT_FOUND = unchecked((int)0x887A0002),
        DXGI_ERROR_MORE_DATA = unchecked((int)0x887A0003),
        DXGI_ERROR_UNSUPPORTED = unchecked((int)0x887A0004),
        DXGI_ERROR_DEVICE_REMOVED = unchecked((int)0x887A0005),
        DXGI_ERROR_DEVICE_HUNG = unchecked((int)0x887A0006),
        DXGI_ERROR_DEVICE_RESET = unchecked((int)0x887A0007),
        DXGI_ERROR_WAS_STILL_DRAWING = unchecked((int)0x887A000A),
        DXGI_ERROR_FRAME_STATISTICS_DISJOINT = unchecked((int)0x887A000B),
        DXGI_ERROR_GRAPHICS_VIDPN_SOURCE_IN_USE = unchecked((int)0x887A000C),
        DXGI_ERROR_DRIVER_INTERNAL_ERROR = unchecked((int)0x887A0020),
        DXGI_ERROR_NONEXCLUSIVE = unchecked((int)0x887A0021),
        DXGI_ERROR_NOT_CURRENTLY_AVAILABLE = unchecked((int)0x887A0022),
        DXGI_ERROR_REMOTE_CLIENT_DISCONNECTED = unchecked((int)0x887A0023),
        DXGI_ERROR_REMOTE_OUTOFMEMORY = unchecked((int)0x887A0024),
        DXGI_ERROR_ACCESS_LOST = unchecked((int)0x887A0026),
        DXGI_ERROR_WAIT_TIMEOUT = unchecked((int)0x887A0027),
        DXGI_ERROR_SESSION_DISCONNECTED = unchecked((int)0x887A0028),
        DXGI_ERROR_RESTRICT_TO_OUTPUT_STALE = unchecked((int)0x887A0029),
        DXGI_ERROR_CANNOT_PROTECT_CONTENT = unchecked((int)0x887A002A),
        DXGI_ERROR_ACCESS_DENIED = unchecked((int)0x887A002B),
        DXGI_ERROR_NAME_ALREADY_EXISTS = unchecked((int)0x887A002C),
        DXGI_ERROR_SDK_COMPONENT_MISSING = unchecked((int)0x887A002D)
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
