/*
 * Loads the NVAPI library only when Security.IsFileSigned accepts it, initializes it, and binds
 * each function the wrapper needs as a delegate looked up by interface id through
 * nvapi_QueryInterface. The static constructor takes DllPath from GraphicsConstants and runs
 * CreateDelegates, which passes four gates in order: the signature, the nvapi_QueryInterface
 * export, finding NvAPI_Initialize, and its OK status. Failing any gate returns early with every
 * public delegate field null. After the gates, a lookup that finds nothing leaves only its own
 * field null. Callers must therefore test each field for null before invoking it.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using HPGraphicsAnalytics.Utils;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace HPGraphicsAnalytics.Nvidia.NVAPI
{
    /// <summary>
    /// Binds the NVAPI functions NVAPIWrapper calls. The library exports only
    /// nvapi_QueryInterface, which gives each function's address by its interface id. Every NVAPI
    /// function is __cdecl.
    /// </summary>
    internal class NVAPI
    {
        #region PInvoke delegates
        /// <summary>
        /// Returns the native address for an interface id, or IntPtr.Zero when the library does not
        /// know the id; GetDelegate turns a non-zero address into a delegate of the type it is
        /// asked for.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr nvapi_QueryInterface_Delegate(uint interfaceId);
        /// <summary>
        /// Private because only CreateDelegates calls it, once, before any other function is looked
        /// up.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate NvStatus NvAPI_Initialize_Delegate();

        /// <summary>
        /// Fills the caller's array with physical GPU handles and sets gpuCount to how many entries
        /// are valid. [Out] copies the array back, so it must already be allocated with room for
        /// every handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_EnumPhysicalGPUs_Delegate([Out] NvPhysicalGpuHandle[] gpuHandles, out int gpuCount);
        /// <summary>
        /// A struct passed by ref goes both ways: NVAPI reads its version member, which must hold
        /// the matching constant from the Structure versions region, and writes its results into
        /// the same struct.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetBoardInfo_Delegate(NvPhysicalGpuHandle gpuHandle, ref NvBoardInfo boardInfo);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetAllClocks_Delegate(NvPhysicalGpuHandle gpuHandle, ref NvClocks clocks);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetShaderPipeCount_Delegate(NvPhysicalGpuHandle gpuHandle, out int count);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetShaderSubPipeCount_Delegate(NvPhysicalGpuHandle gpuHandle, out int count);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetCurrentPCIEDownstreamWidth_Delegate(NvPhysicalGpuHandle gpuHandle, out int width);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_ClientPowerTopologyGetInfo_Delegate(NvPhysicalGpuHandle gpuHandle, ref NvPowerTopology powerTopology);
        /// <summary>
        /// inputFlags goes to NVAPI unchanged, next to the versioned struct.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetPstatesInfoEx_Delegate(NvPhysicalGpuHandle gpuHandle, ref PerformanceStatesInfo performanceStatesInfo, int inputFlags);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetPstates20_Delegate(NvPhysicalGpuHandle gpuHandle, ref PerformanceStates20Info performanceStates20Info);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetBusId_Delegate(NvPhysicalGpuHandle gpuHandle, out int busId);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetPCIIdentifiers_Delegate(NvPhysicalGpuHandle gpuHandle, out int deviceId, out int subSystemId, out int revisionId, out int extDeviceId);
        /// <summary>
        /// The name is written as an ANSI string into the StringBuilder's buffer, so the capacity
        /// must be set large enough before the call. The other StringBuilder delegates below follow
        /// the same rule.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetFullName_Delegate(NvPhysicalGpuHandle gpuHandle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder name);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetShortName_Delegate(NvPhysicalGpuHandle gpuHandle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder name);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetBusType_Delegate(NvPhysicalGpuHandle gpuHandle, out NvBusType busType);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetPCIEInfo_Delegate(NvPhysicalGpuHandle gpuHandle, ref PCIeInfo pcieInfo);
        /// <summary>
        /// sensorIndex selects the thermal target to read; the results land in thermalSettings,
        /// which carries GPU_THERMAL_SETTINGS_VER.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetThermalSettings_Delegate(NvPhysicalGpuHandle gpuHandle, NvThermalTarget sensorIndex, ref NvGPUThermalSettings thermalSettings);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetGPUType_Delegate(NvPhysicalGpuHandle gpuHandle, out NvGpuType gpuType);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetAllClockFrequencies_Delegate(NvPhysicalGpuHandle gpuHandle, ref ClockFrequencies clockFrequencies);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetMemoryInfo_Delegate(NvPhysicalGpuHandle gpuHandle, ref NvMemoryInfo memoryInfo);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetECCStatusInfo_Delegate(NvPhysicalGpuHandle gpuHandle, ref ECCStatusInfo eccStatusInfo);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetECCErrorInfo_Delegate(NvPhysicalGpuHandle gpuHandle, ref ECCErrorInfo eccErrorInfo);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetRamType_Delegate(NvPhysicalGpuHandle gpuHandle, out NvRamType ramType);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetGpuCoreCount_Delegate(NvPhysicalGpuHandle gpuHandle, out int count);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetRamBusWidth_Delegate(NvPhysicalGpuHandle gpuHandle, out int busWidth);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetPartitionCount_Delegate(NvPhysicalGpuHandle gpuHandle, out int count);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetROPCount_Delegate(NvPhysicalGpuHandle gpuHandle, out int count);
        /// <summary>
        /// Takes no GPU handle, because the driver version and branch describe the whole system;
        /// the multi-GPU caps query below is also system-wide.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_SYS_GetDriverAndBranchVersion_Delegate(out int driverVersion, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buildBranch);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_D3D11_MultiGPU_GetCaps_Delegate(ref NvMultiGPUCaps multiGpuCaps);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetVbiosVersionString_Delegate(NvPhysicalGpuHandle gpuHandle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder biosVersion);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate NvStatus NvAPI_GPU_GetDynamicPstatesInfoEx_Delegate(NvPhysicalGpuHandle gpuHandle, ref NvGpuDynamicPStatesInfoEx dynamicPStatesInfo);
        #endregion

        #region Structure versions
        /// <summary>
        /// Each version is the native structure size with the version number in the high word, as
        /// NVAPI's MAKE_NVAPI_VERSION builds it. The size is the marshalled size of the declared
        /// struct, so a version always agrees with its layout.
        /// </summary>
        public static readonly uint GPU_BOARD_INFO_VER = MakeVersion(typeof(NvBoardInfo), 1);                        // 20 bytes
        /// <summary>
        /// Worked example: NvClocks marshals to 1156 bytes (0x484), and version 2 shifted left by
        /// 16 is 0x20000, so GPU_CLOCKS_VER is 0x00020484, or 132228.
        /// </summary>
        public static readonly uint GPU_CLOCKS_VER = MakeVersion(typeof(NvClocks), 2);                               // 1156 bytes
        public static readonly uint GPU_POWER_TOPOLOGY_VER = MakeVersion(typeof(NvPowerTopology), 1);                // 72 bytes
        /// <summary>
        /// The size fills only the low 16 bits, so each struct must marshal to fewer than 65536
        /// bytes; at 9364 bytes PerformanceStatesInfo is within that range.
        /// </summary>
        public static readonly uint GPU_PSTATES_EX_VER = MakeVersion(typeof(PerformanceStatesInfo), 3);              // 9364 bytes
        public static readonly uint GPU_PSTATES20_VER = MakeVersion(typeof(PerformanceStates20Info), 3);             // 7416 bytes
        public static readonly uint GPU_PCIE_INFO_VER = MakeVersion(typeof(PCIeInfo), 2);                            // 192 bytes
        public static readonly uint GPU_THERMAL_SETTINGS_VER = MakeVersion(typeof(NvGPUThermalSettings), 2);         // 68 bytes
        public static readonly uint GPU_CLOCKS_FREQUENCIES_VER = MakeVersion(typeof(ClockFrequencies), 3);           // 264 bytes
        public static readonly uint GPU_MEMORY_INFO_VER = MakeVersion(typeof(NvMemoryInfo), 3);                      // 32 bytes
        public static readonly uint ECC_STATUS_INFO_VER = MakeVersion(typeof(ECCStatusInfo), 1);                     // 16 bytes
        public static readonly uint ECC_ERROR_INFO_VER = MakeVersion(typeof(ECCErrorInfo), 1);                       // 40 bytes
        public static readonly uint NVAPI_GPU_DYNAMIC_PSTATES_INFO_EX_VER = MakeVersion(typeof(NvGpuDynamicPStatesInfoEx), 1); // 72 bytes
        #endregion

        #region NVAPI interface ids
        /// <summary>
        /// These values are only ever passed to GetDelegate. Nothing compares the function found
        /// for an id against the delegate signature it is cast to, so each id must stay paired with
        /// its own delegate.
        /// </summary>
        private const uint NvAPI_Initialize_Id = 0x0150E828;
        private const uint NvAPI_EnumPhysicalGPUs_Id = 0xE5AC921F;
        private const uint NvAPI_GPU_GetBoardInfo_Id = 0x22D54523;
        private const uint NvAPI_GPU_GetAllClocks_Id = 0x1BD69F49;
        private const uint NvAPI_GPU_GetShaderPipeCount_Id = 0x63E2F56F;
        private const uint NvAPI_GPU_GetShaderSubPipeCount_Id = 0x0BE17923;
        private const uint NvAPI_GPU_GetCurrentPCIEDownstreamWidth_Id = 0xD048C3B1;
        private const uint NvAPI_GPU_ClientPowerTopologyGetInfo_Id = 0xA4DFD3F2;
        private const uint NvAPI_GPU_GetPstatesInfoEx_Id = 0x843C0256;
        private const uint NvAPI_GPU_GetPstates20_Id = 0x6FF81213;
        private const uint NvAPI_GPU_GetBusId_Id = 0x1BE0B8E5;
        private const uint NvAPI_GPU_GetPCIIdentifiers_Id = 0x2DDFB66E;
        private const uint NvAPI_GPU_GetFullName_Id = 0xCEEE8E9F;
        private const uint NvAPI_GPU_GetShortName_Id = 0xD988F0F3;
        private const uint NvAPI_GPU_GetBusType_Id = 0x1BB18724;
        private const uint NvAPI_GPU_GetPCIEInfo_Id = 0xE3795199;
        private const uint NvAPI_GPU_GetThermalSettings_Id = 0xE3640A56;
        private const uint NvAPI_GPU_GetGPUType_Id = 0xC33BAEB1;
        private const uint NvAPI_GPU_GetAllClockFrequencies_Id = 0xDCB616C3;
        private const uint NvAPI_GPU_GetMemoryInfo_Id = 0x07F9B368;
        private const uint NvAPI_GPU_GetECCStatusInfo_Id = 0xCA1DDAF3;
        private const uint NvAPI_GPU_GetECCErrorInfo_Id = 0xC71F85A6;
        private const uint NvAPI_GPU_GetRamType_Id = 0x57F7CAAC;
        private const uint NvAPI_GPU_GetGpuCoreCount_Id = 0xC7026A87;
        private const uint NvAPI_GPU_GetRamBusWidth_Id = 0x7975C581;
        private const uint NvAPI_GPU_GetPartitionCount_Id = 0x86F05D7A;
        private const uint NvAPI_GPU_GetROPCount_Id = 0xFDC129FA;
        private const uint NvAPI_SYS_GetDriverAndBranchVersion_Id = 0x2926AAAD;
        private const uint NvAPI_D3D11_MultiGPU_GetCaps_Id = 0xD2D25687;
        private const uint NvAPI_GPU_GetVbiosVersionString_Id = 0xA561FD7D;
        private const uint NvAPI_GPU_GetDynamicPstatesInfoEx_Id = 0x60DED2ED;
        #endregion

        /// <summary>
        /// Replaced in the static constructor by GraphicsConstants.NvapiPath before CreateDelegates
        /// reads it; readonly still allows that assignment there.
        /// </summary>
        private static readonly string DllPath = string.Empty;
        /// <summary>
        /// Static field initializers, this one and the *_VER values included, run before the static
        /// constructor body, so LOG is ready for the first Debug call and every version is already
        /// computed.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(NVAPI));

        #region Declaring fields so PInvoke won't cause a crash
        /// <summary>
        /// These fields stay null until CreateDelegates assigns them. After an early return they
        /// keep null for good, because the static constructor runs only once.
        /// </summary>
        private static nvapi_QueryInterface_Delegate nvapi_QueryInterface;
        private static NvAPI_Initialize_Delegate NvAPI_Initialize;

        /// <summary>
        /// Public so the wrapper can call them directly; any of them may be null.
        /// </summary>
        public static NvAPI_EnumPhysicalGPUs_Delegate NvAPI_EnumPhysicalGPUs;
        public static NvAPI_GPU_GetBoardInfo_Delegate NvAPI_GPU_GetBoardInfo;
        public static NvAPI_GPU_GetAllClocks_Delegate NvAPI_GPU_GetAllClocks;
        public static NvAPI_GPU_GetShaderPipeCount_Delegate NvAPI_GPU_GetShaderPipeCount;
        public static NvAPI_GPU_GetShaderSubPipeCount_Delegate NvAPI_GPU_GetShaderSubPipeCount;
        public static NvAPI_GPU_GetCurrentPCIEDownstreamWidth_Delegate NvAPI_GPU_GetCurrentPCIEDownstreamWidth;
        public static NvAPI_GPU_ClientPowerTopologyGetInfo_Delegate NvAPI_GPU_ClientPowerTopologyGetInfo;
        public static NvAPI_GPU_GetPstatesInfoEx_Delegate NvAPI_GPU_GetPstatesInfoEx;
        public static NvAPI_GPU_GetPstates20_Delegate NvAPI_GPU_GetPstates20;

        public static NvAPI_GPU_GetBusId_Delegate NvAPI_GPU_GetBusId;
        public static NvAPI_GPU_GetPCIIdentifiers_Delegate NvAPI_GPU_GetPCIIdentifiers;
        public static NvAPI_GPU_GetFullName_Delegate NvAPI_GPU_GetFullName;
        public static NvAPI_GPU_GetShortName_Delegate NvAPI_GPU_GetShortName;
        public static NvAPI_GPU_GetBusType_Delegate NvAPI_GPU_GetBusType;
        public static NvAPI_GPU_GetPCIEInfo_Delegate NvAPI_GPU_GetPCIEInfo;
        public static NvAPI_GPU_GetThermalSettings_Delegate NvAPI_GPU_GetThermalSettings;
        public static NvAPI_GPU_GetGPUType_Delegate NvAPI_GPU_GetGPUType;
        public static NvAPI_GPU_GetAllClockFrequencies_Delegate NvAPI_GPU_GetAllClockFrequencies;

        public static NvAPI_GPU_GetMemoryInfo_Delegate NvAPI_GPU_GetMemoryInfo;
        public static NvAPI_GPU_GetECCStatusInfo_Delegate NvAPI_GPU_GetECCStatusInfo;
        public static NvAPI_GPU_GetECCErrorInfo_Delegate NvAPI_GPU_GetECCErrorInfo;
        public static NvAPI_GPU_GetRamType_Delegate NvAPI_GPU_GetRamType;
        public static NvAPI_GPU_GetGpuCoreCount_Delegate NvAPI_GPU_GetGpuCoreCount;
        public static NvAPI_GPU_GetRamBusWidth_Delegate NvAPI_GPU_GetRamBusWidth;
        public static NvAPI_GPU_GetPartitionCount_Delegate NvAPI_GPU_GetPartitionCount;
        public static NvAPI_GPU_GetROPCount_Delegate NvAPI_GPU_GetROPCount;

        public static NvAPI_SYS_GetDriverAndBranchVersion_Delegate NvAPI_SYS_GetDriverAndBranchVersion;
        public static NvAPI_D3D11_MultiGPU_GetCaps_Delegate NvAPI_D3D11_MultiGPU_GetCaps;
        public static NvAPI_GPU_GetVbiosVersionString_Delegate NvAPI_GPU_GetVbiosVersionString;
        public static NvAPI_GPU_GetDynamicPstatesInfoEx_Delegate NvAPI_GPU_GetDynamicPstatesInfoEx;
        #endregion

        /// <summary>
        /// The static constructor runs once, before the first use of the type. All delegates
        /// are therefore bound, or left null, before any wrapper call.
        /// </summary>
        static NVAPI()
        {
            LOG.Debug("Loading NVAPI dll.");
            // DllPath must be set before CreateDelegates, which passes it both to the signature
            // check and to the export lookup.
            DllPath = GraphicsConstants.NvapiPath;
            CreateDelegates();
        }

        /// <summary>
        /// Binds the delegates and is called only from the static constructor. The gates must run
        /// in this order because each needs the one before it: the signature decides whether the
        /// file is touched at all, the export is needed to look anything up, and Initialize must be
        /// found before it can run.
        /// </summary>
        private static void CreateDelegates()
        {
            LOG.Debug("Checking if the dll file is signed.");
            // When the signature check fails, every delegate stays null and nothing of the
            // library is loaded.
            if (!HPGraphicsAnalytics.Utils.Security.IsFileSigned(DllPath))
            {
                LOG.Debug("NVAPI dll is not signed, the file will not be loaded.");
                return;
            }

            // Binds the one export by name from DllPath; a failed lookup shows only as the field
            // still being null.
            PInvokeDelegateFactory.GetDelegate("nvapi_QueryInterface", out nvapi_QueryInterface, DllPath);
            if (nvapi_QueryInterface == null)
            {
                LOG.Debug("nvapi_QueryInterface not found, NVAPI delegate functions will not be created.");
                return;
            }

            // NVAPI must be initialized before any other call. If that fails, the other
            // delegates stay null.
            GetDelegate(NvAPI_Initialize_Id, out NvAPI_Initialize);
            if (NvAPI_Initialize == null)
            {
                LOG.Debug("NvAPI_Initialize not found, NVAPI delegate functions will not be created.");
                return;
            }
            // Called here and nowhere else, so initialization happens once; any status other than
            // NvStatus.OK, logged by name on the next line, stops all further binding.
            NvStatus status = NvAPI_Initialize();
            LOG.Debug(string.Format("NvAPI_Initialize: {0}.", status));
            if (status != NvStatus.OK)
            {
                LOG.Debug("NVAPI could not be initialized, NVAPI delegate functions will not be created.");
                return;
            }

            LOG.Debug("Getting NVAPI delegate functions.");
            // From here on each lookup is independent: an id the library lacks leaves only that
            // delegate null, and the lookups after it still run.
            GetDelegate(NvAPI_EnumPhysicalGPUs_Id, out NvAPI_EnumPhysicalGPUs);
            GetDelegate(NvAPI_GPU_GetBoardInfo_Id, out NvAPI_GPU_GetBoardInfo);
            GetDelegate(NvAPI_GPU_GetAllClocks_Id, out NvAPI_GPU_GetAllClocks);
            GetDelegate(NvAPI_GPU_GetShaderPipeCount_Id, out NvAPI_GPU_GetShaderPipeCount);
            GetDelegate(NvAPI_GPU_GetShaderSubPipeCount_Id, out NvAPI_GPU_GetShaderSubPipeCount);
            GetDelegate(NvAPI_GPU_GetCurrentPCIEDownstreamWidth_Id, out NvAPI_GPU_GetCurrentPCIEDownstreamWidth);
            GetDelegate(NvAPI_GPU_ClientPowerTopologyGetInfo_Id, out NvAPI_GPU_ClientPowerTopologyGetInfo);
            GetDelegate(NvAPI_GPU_GetPstatesInfoEx_Id, out NvAPI_GPU_GetPstatesInfoEx);
            GetDelegate(NvAPI_GPU_GetPstates20_Id, out NvAPI_GPU_GetPstates20);

            GetDelegate(NvAPI_GPU_GetBusId_Id, out NvAPI_GPU_GetBusId);
            GetDelegate(NvAPI_GPU_GetPCIIdentifiers_Id, out NvAPI_GPU_GetPCIIdentifiers);
            GetDelegate(NvAPI_GPU_GetFullName_Id, out NvAPI_GPU_GetFullName);
            GetDelegate(NvAPI_GPU_GetShortName_Id, out NvAPI_GPU_GetShortName);
            GetDelegate(NvAPI_GPU_GetBusType_Id, out NvAPI_GPU_GetBusType);
            GetDelegate(NvAPI_GPU_GetPCIEInfo_Id, out NvAPI_GPU_GetPCIEInfo);
            GetDelegate(NvAPI_GPU_GetThermalSettings_Id, out NvAPI_GPU_GetThermalSettings);
            GetDelegate(NvAPI_GPU_GetGPUType_Id, out NvAPI_GPU_GetGPUType);
            GetDelegate(NvAPI_GPU_GetAllClockFrequencies_Id, out NvAPI_GPU_GetAllClockFrequencies);

            GetDelegate(NvAPI_GPU_GetMemoryInfo_Id, out NvAPI_GPU_GetMemoryInfo);
            GetDelegate(NvAPI_GPU_GetECCStatusInfo_Id, out NvAPI_GPU_GetECCStatusInfo);
            GetDelegate(NvAPI_GPU_GetECCErrorInfo_Id, out NvAPI_GPU_GetECCErrorInfo);
            GetDelegate(NvAPI_GPU_GetRamType_Id, out NvAPI_GPU_GetRamType);
            GetDelegate(NvAPI_GPU_GetGpuCoreCount_Id, out NvAPI_GPU_GetGpuCoreCount);
            GetDelegate(NvAPI_GPU_GetRamBusWidth_Id, out NvAPI_GPU_GetRamBusWidth);
            GetDelegate(NvAPI_GPU_GetPartitionCount_Id, out NvAPI_GPU_GetPartitionCount);
            GetDelegate(NvAPI_GPU_GetROPCount_Id, out NvAPI_GPU_GetROPCount);

            GetDelegate(NvAPI_SYS_GetDriverAndBranchVersion_Id, out NvAPI_SYS_GetDriverAndBranchVersion);
            GetDelegate(NvAPI_D3D11_MultiGPU_GetCaps_Id, out NvAPI_D3D11_MultiGPU_GetCaps);
            GetDelegate(NvAPI_GPU_GetVbiosVersionString_Id, out NvAPI_GPU_GetVbiosVersionString);
            GetDelegate(NvAPI_GPU_GetDynamicPstatesInfoEx_Id, out NvAPI_GPU_GetDynamicPstatesInfoEx);
            LOG.Debug("All delegate functions created.");
        }

        /// <summary>
        /// Sets function to the NVAPI function with the given interface id, or leaves it null when
        /// nvapi_QueryInterface does not know the id.
        /// </summary>
        private static void GetDelegate<T>(uint interfaceId, out T function) where T : class
        {
            // Assigned first so that the out parameter is also set on the early-return path, as C#
            // requires.
            function = null;
            // nvapi_QueryInterface is non-null here only because CreateDelegates checks it before
            // the first GetDelegate call; calling GetDelegate before that check would throw
            // NullReferenceException.
            IntPtr address = nvapi_QueryInterface(interfaceId);
            if (address == IntPtr.Zero)
            {
                // The id is printed as eight hex digits, for example 0x0150E828 for
                // NvAPI_Initialize_Id.
                LOG.Debug(string.Format("NVAPI interface not found: 0x{0:X8}.", interfaceId));
                return;
            }

            // T carries the Cdecl attribute, so the delegate built for the address calls it with
            // the calling convention NVAPI uses.
            function = Marshal.GetDelegateForFunctionPointer(address, typeof(T)) as T;
        }

        /// <summary>
        /// Marshal.SizeOf measures the marshalled layout, including padding and fixed-size arrays,
        /// not the managed object.
        /// </summary>
        private static uint MakeVersion(Type structure, int version)
        {
            // Worked example: NvBoardInfo is 20 bytes and version 1, so the result is 20 | (1 <<
            // 16) = 0x00010014, or 65556.
            return (uint)Marshal.SizeOf(structure) | (uint)(version << 16);
        }
    }
}
