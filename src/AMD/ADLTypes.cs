/*
 * Declares the managed mirrors of ADL's native structures, status codes and enumerations, the
 * AMDGpu record, and the delegate types used to call ADL's exported functions and its allocation
 * callback. None of the structs carry a StructLayout attribute, so each marshals sequentially with
 * the default Ansi character set. Their field order and fixed sizes must therefore match the
 * native layouts byte for byte. Each export delegate takes these structs by ref or out, or through
 * an IntPtr buffer, and returns an ADLResult. The ADL2 delegates also take the ADL_CONTEXT_HANDLE
 * that ADL2_Main_Control_Create_Delegate hands back.
 */
using System;
using System.Runtime.InteropServices;

namespace HPGraphicsAnalytics.AMD
{
    /// <summary>
    /// One adapter record: nine ints plus six ByValTStr strings, each marshaled as an inline
    /// 256-byte Ansi buffer. That makes 36 + 1536 = 1572 bytes. Inserting, removing or reordering
    /// any field shifts every later offset.
    /// </summary>
    public struct ADLAdapterInfo
    {
        public int Size;
        public int AdapterIndex;
        /// <summary>
        /// Read back, the string ends at the first NUL in its 256-byte buffer; written out, a
        /// longer managed string is cut to fit the buffer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string UDID;
        public int BusNumber;
        public int DriverNumber;
        public int FunctionNumber;
        /// <summary>
        /// An int here, while AMDGpu keeps VendorId as a string.
        /// </summary>
        public int VendorID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string AdapterName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string DisplayName;
        public int Present;
        public int Exist;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string DriverPath;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string DriverPathExt;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string PNPString;
        public int OSDisplayIndex;
    }

    public struct ADLAdapterInfoArray
    {
        /// <summary>
        /// Forty records laid out back to back, so this struct is 40 × 1572 = 62880 bytes, a fixed
        /// buffer with room for at most 40 adapters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public ADLAdapterInfo[] ADLAdapterInfo;
    }

    /// <summary>
    /// Three inline 256-byte strings, 768 bytes in all, filled by ref through
    /// ADL_Adapter_VideoBiosInfo_Get_Delegate.
    /// </summary>
    public struct ADLBiosInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string PartNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Version;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Date;
    }

    internal struct ADLClockInfo
    {
        public int CoreClock;
        public int MemoryClock;
    }

    public struct ADLCrossfireComb
    {
        public int NumLinkAdapter;
        /// <summary>
        /// Always marshaled as three ints whatever NumLinkAdapter holds, so the struct is a fixed
        /// 16 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public int[] AdaptLink;
    }

    /// <summary>
    /// Filled by ref together with ADLCrossfireComb in the same ADL_Adapter_CrossFire_Get_Delegate
    /// call.
    /// </summary>
    public struct ADLCrossfireInfo
    {
        public int ErrorCode;
        public int State;
        public int Supported;
    }

    public struct ADLDisplayID
    {
        public int DisplayLogicalIndex;
        public int DisplayPhysicalIndex;
        public int DisplayLogicalAdapterIndex;
        public int DisplayPhysicalAdapterIndex;
    }

    public struct ADLDisplayInfo
    {
        /// <summary>
        /// Embedded by value, so its four ints occupy the first 16 bytes of the record.
        /// </summary>
        public ADLDisplayID DisplayID;
        public int DisplayControllerIndex;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string DisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string DisplayManufacturerName;
        public int DisplayType;
        public int DisplayOutputType;
        public int DisplayConnector;
        public int DisplayInfoMask;
        public int DisplayInfoValue;
    }

    public struct ADLECCData
    {
        /// <summary>
        /// Filled by ref through ADL2_Workstation_ECCData_Get_Delegate, which also needs the ADL2
        /// context.
        /// </summary>
        public int Sec;
        public int Ded;
    }

    internal struct ADLFanSpeedInfo
    {
        public int Size;
        public int Flags;
        public int MinPercent;
        public int MaxPercent;
        public int MinRPM;
        public int MaxRPM;
    }

    internal struct ADLFanSpeedValue
    {
        public int Size;
        public int SpeedType;
        public int FanSpeed;
        public int Flags;
    }

    public struct ADLGraphicCoreInfo
    {
        public int GCGen;
        public int NumCUs;
        public int NumPEsPerCU;
        public int NumSIMDs;
        public int NumROPs;
        /// <summary>
        /// Pads the struct to 16 ints (64 bytes); dropping it would shrink the buffer passed by ref
        /// below that size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
        public int[] Reserved;
    }

    internal struct ADLMemoryInfo
    {
        /// <summary>
        /// MemorySize sits at offset 0, the 256-byte MemoryType string at 8, and MemoryBandwidth at
        /// 264, which is already 8-aligned; the struct is 272 bytes.
        /// </summary>
        public Int64 MemorySize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string MemoryType;
        public Int64 MemoryBandwidth;
    }

    /// <summary>
    /// Five ints filled by ADL_Overdrive6_StateEx_Get_Delegate for whichever ADLStateInfo is passed
    /// with it.
    /// </summary>
    public struct ADLOD6StateEx
    {
        public int EngineClockPercent;
        public int MemoryClockPercent;
        public int PowerControlPercent;
        public int ExtValue;
        public int ExtMask;
    }

    internal struct ADLODParameterRange
    {
        public int Min;
        public int Max;
        public int Step;
    }

    internal struct ADLODParameters
    {
        public int Size;
        public int NumberOfPerformanceLevels;
        public int ActivityReportingSupported;
        public int DiscretePerformanceLevels;
        /// <summary>
        /// Private and never read here, but it must stay: it puts EngineClock at byte 20 instead of
        /// 16.
        /// </summary>
        private int _Reserved;
        public ADLODParameterRange EngineClock;
        public ADLODParameterRange MemoryClock;
        /// <summary>
        /// Also private and unread; it keeps the struct at 5 × 4 + 3 × 12 = 56 bytes so the native
        /// write fits.
        /// </summary>
        private ADLODParameterRange Vddc;
    }

    internal struct ADLODPerformanceLevel
    {
        public int EngineClock;
        public int MemoryClock;
        public int Vdcc;
    }
    /// <summary>
    /// Levels has room for exactly one entry, so the struct is 8 + 12 = 20 bytes and the marshaled
    /// buffer holds no further levels.
    /// </summary>
    internal struct ADLODPerformanceLevels
    {
        public int Size;
        private int _Reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public ADLODPerformanceLevel[] Levels;
    }

    /// <summary>
    /// Ten ints, 40 bytes; the trailing Reserved keeps that size even though nothing here reads it.
    /// </summary>
    internal struct ADLPMActivity
    {
        public int Size;
        public int EngineClock;
        public int MemoryClock;
        public int Vddc;
        public int ActivityPercent;
        public int CurrentPerformanceLevel;
        public int CurrentBusSpeed;
        public int CurrentBusLanes;
        public int MaximumBusLanes;
        public int Reserved;
    }

    /// <summary>
    /// Only ADL_OK is zero. Values 1 to 4 report success with an extra condition, and every
    /// negative value is a failure.
    /// </summary>
    public enum ADLResult
    {
        ADL_OK_WAIT = 4,
        ADL_OK_RESTART = 3,
        ADL_OK_MODE_CHANGE = 2,
        ADL_OK_WARNING = 1,
        ADL_OK = 0,
        ADL_ERR = -1,
        ADL_ERR_NOT_INIT = -2,
        ADL_ERR_INVALID_PARAM = -3,
        ADL_ERR_INVALID_PARAM_SIZE = -4,
        ADL_ERR_INVALID_ADL_IDX = -5,
        ADL_ERR_INVALID_CONTROLLER_IDX = -6,
        ADL_ERR_INVALID_DIPLAY_IDX = -7,
        ADL_ERR_NOT_SUPPORTED = -8,
        ADL_ERR_NULL_POINTER = -9,
        ADL_ERR_DISABLED_ADAPTER = -10,
        ADL_ERR_INVALID_CALLBACK = -11,
        ADL_ERR_RESOURCE_CONFLICT = -12,
        ADL_ERR_SET_INCOMPLETE = -20,
        ADL_ERR_NO_XDISPLAY = -21
    }

    /// <summary>
    /// Passed by value as the stateType of ADL_Overdrive6_StateEx_Get_Delegate to choose which
    /// default, current or custom state fills ADLOD6StateEx.
    /// </summary>
    public enum ADLStateInfo
    {
        ADL_OD6_GETSTATEINFO_DEFAULT_PERFORMANCE = 1,
        ADL_OD6_GETSTATEINFO_DEFAULT_POWER_SAVING = 2,
        ADL_OD6_GETSTATEINFO_CURRENT = 3,
        ADL_OD6_GETSTATEINFO_CUSTOM_PERFORMANCE = 4,
        ADL_OD6_GETSTATEINFO_CUSTOM_POWER_SAVING = 5
    }

    /// <summary>
    /// Eight bytes, passed by ref alongside a thermal controller index.
    /// </summary>
    internal struct ADLTemperature
    {
        public int Size;
        public int Temperature;
    }

    /// <summary>
    /// Three 256-byte strings; the delegate that fills it takes no adapter index.
    /// </summary>
    internal struct ADLVersionsInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string DriverVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string CatalystVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string CatalystWebLink;
    }

    /// <summary>
    /// Wraps one pointer-sized value so the ADL2 delegates receive it by value as a native pointer.
    /// Its only field is private, so managed code can copy and pass it on but cannot read it.
    /// </summary>
    public struct ADL_CONTEXT_HANDLE
    {
        private IntPtr Context;
    }

    /// <summary>
    /// Starts at 1, so the implicit members run from MEMORY = 2 through HOTSPOT = 7; passed as
    /// temperatureType of ADL2_OverdriveN_Temperature_Get_Delegate.
    /// </summary>
    internal enum AdlOdnTemperatureType
    {
        CORE = 1,
        MEMORY,
        VRM_CORE,
        VRM_MEMORY,
        LIQUID,
        PLX,
        HOTSPOT
    }

    /// <summary>
    /// An AMD GPU as ADLWrapper keeps it: the adapter's identity from ADL and its overdrive
    /// version.
    /// </summary>
    internal class AMDGpu
    {
        public string AdapterName { get; set; }
        /// <summary>
        /// The three ids are strings, and AMD passes them as they stand to DXGIWrapper, WinRegistry
        /// and WMI lookups.
        /// </summary>
        public string VendorId { get; set; }
        public string DeviceId { get; set; }
        public string SubsystemId { get; set; }
        public int BusId { get; set; }
        public int AdapterIndex { get; set; }
        public int OverDriveVersion { get; set; }

        /// <summary>
        /// One-line summary of every field, as ADLWrapper logs it.
        /// </summary>
        public override string ToString()
        {
            return string.Format("AdapterName: {0}, VendorId: {1}, DeviceId: {2}, SubsystemId: {3}, BusId: {4}, AdapterIndex: {5}, OverDriveVersion: {6}",
                AdapterName, VendorId, DeviceId, SubsystemId, BusId, AdapterIndex, OverDriveVersion);
        }
    }

    /// <summary>
    /// ADL_MAIN_MALLOC_CALLBACK: ADL calls it to allocate the memory it hands back. adl_sdk.h
    /// declares it __stdcall, unlike the cdecl exports.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate IntPtr ADL_Main_Memory_Alloc_Delegate(int size);

    // ADL exports (cdecl); the parameters follow adl_sdk.h, passed as ADLWrapper passes them.
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL_Main_Control_Create_Delegate(ADL_Main_Memory_Alloc_Delegate callback, int enumConnectedAdapters);

    /// <summary>
    /// ADL2 form of the create call: the context comes back through the out parameter and is the
    /// first argument of every ADL2 delegate below. The allocation delegate passed in must stay
    /// referenced while ADL may call it, because its unmanaged thunk is released once the delegate
    /// is garbage collected.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL2_Main_Control_Create_Delegate(ADL_Main_Memory_Alloc_Delegate callback, int enumConnectedAdapters, out ADL_CONTEXT_HANDLE context);

    /// <summary>
    /// The ref lets ADL write the adapter count into the caller's int.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL_Adapter_NumberOfAdapters_Get_Delegate(ref int numAdapters);

    /// <summary>
    /// info points to inputSize bytes of AdapterInfo entries for ADL to fill.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL_Adapter_AdapterInfo_Get_Delegate(IntPtr info, int inputSize);

    /// <summary>
    /// Reports support, enabled state and version as three ints through out parameters for one
    /// adapter index.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL_Overdrive_Caps_Delegate(int adapterIndex, out int supported, out int enabled, out int version);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL_Overdrive5_ODParameters_Get_Delegate(int adapterIndex, ref ADLODParameters odParameters);

    /// <summary>
    /// isDefault is an int flag; the levels struct it fills has room for one level only.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL_Overdrive5_ODPerformanceLevels_Get_Delegate(int adapterIndex, int isDefault, ref ADLODPerformanceLevels odPerformanceLevels);

    /// <summary>
    /// Takes the context by value ahead of the adapter index and fills the 64-byte
    /// ADLGraphicCoreInfo.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL2_Adapter_Graphic_Core_Info_Get_Delegate(ADL_CONTEXT_HANDLE context, int adapterIndex, ref ADLGraphicCoreInfo graphicCoreInfo);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL_Overdrive5_CurrentActivity_Get_Delegate(int adapterIndex, ref ADLPMActivity activity);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL_Overdrive6_StateEx_Get_Delegate(int adapterIndex, ADLStateInfo stateType, ref ADLOD6StateEx odState);

    /// <summary>
    /// Core and memory clocks come back as two separate ref ints rather than through ADLClockInfo.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL_Adapter_ObservedClockInfo_Get_Delegate(int adapterIndex, ref int coreClock, ref int memoryClock);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL_Adapter_MemoryInfo_Get_Delegate(int adapterIndex, ref ADLMemoryInfo memoryInfo);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL_Graphics_Versions_Get_Delegate(ref ADLVersionsInfo versionsInfo);

    /// <summary>
    /// The temperature type goes in by value and the reading comes back as an out int.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL2_OverdriveN_Temperature_Get_Delegate(ADL_CONTEXT_HANDLE context, int adapterIndex, AdlOdnTemperatureType temperatureType, out int temperature);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL_Overdrive5_Temperature_Get_Delegate(int adapterIndex, int thermalControllerIndex, ref ADLTemperature temperature);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL_Adapter_VideoBiosInfo_Get_Delegate(int adapterIndex, ref ADLBiosInfo biosInfo);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL_Adapter_CrossFire_Get_Delegate(int adapterIndex, ref ADLCrossfireComb crossfireComb, ref ADLCrossfireInfo crossfireInfo);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL2_Workstation_ECC_Caps_Delegate(ADL_CONTEXT_HANDLE context, int adapterIndex, out int supported);

    /// <summary>
    /// Default, current and desired ECC modes all come back as out ints in one call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL2_Workstation_ECC_Get_Delegate(ADL_CONTEXT_HANDLE context, int adapterIndex, out int defaultMode, out int currentMode, out int desiredMode);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ADLResult ADL2_Workstation_ECCData_Get_Delegate(ADL_CONTEXT_HANDLE context, int adapterIndex, ref ADLECCData eccData);
}
