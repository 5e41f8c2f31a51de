using System;
using System.Runtime.InteropServices;

namespace HPGraphicsAnalytics.Nvidia.NVAPI
{
    /// <summary>
    /// Pack 8 and the inline array of 32 clock entries fix the native size; Version must be set
    /// before the struct is passed to native code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct ClockFrequencies
    {
        public uint Version;			//structure version
        public uint ClockType;
        /// <summary>
        /// Always exactly 32 elements when marshalled; a shorter managed array breaks the
        /// marshalled layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public ClockDomainInfo[] Clocks;
    };

    /// <summary>
    /// Each nested error record holds two 64-bit counters, split into current and aggregated
    /// totals.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct ECCErrorInfo
    {
        public uint Version;		                // structure version       
        public ECCError CurrentErrors;
        public ECCError AggregatedErrors;

        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct ECCError
        {
            public Int64 SingleBitErrors;
            public Int64 DoubleBitErrors;
        };
    };

    /// <summary>
    /// NVAPI's NvPhysicalGpuHandle, an opaque pointer filled in by NvAPI_EnumPhysicalGPUs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvPhysicalGpuHandle
    {
        private IntPtr handle;
    };

    /// <summary>
    /// NV_BOARD_INFO_V1: 20 bytes, version 1. BoardNumber is the board serial, NUL padded.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvBoardInfo
    {
        public uint Version;            // structure version
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] BoardNumber;      // BoardNum[16]
    };

    /// <summary>
    /// Structure of NvAPI_GPU_GetAllClocks: 288 raw clock words after the version, 1156 bytes,
    /// version 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvClocks
    {
        public uint Version;            // structure version
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 288)]
        public uint[] Clocks;
    };

    /// <summary>
    /// Structure of NvAPI_GPU_ClientPowerTopologyGetInfo: a count and four 16-byte entries, 72
    /// bytes, version 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvPowerTopology
    {
        public uint version;            // structure version
        private uint count;             // number of valid entries
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public PowerTopologyInfo[] powerTopologyInfo;
    };

    /// <summary>
    /// One entry of NvPowerTopology: power domain, power in mW and two reserved words.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct PowerTopologyInfo
    {
        private uint domain;
        private uint reserved0;
        private uint power;
        private uint reserved1;
    };

    /// <summary>
    /// NV_GPU_PERF_PSTATES_INFO_V2 of NvAPI_GPU_GetPstatesInfoEx: 9364 bytes, version 3. Only the
    /// version is used; the 16 p-state entries (pstateId, flags, clocks[32] of domainId, flags,
    /// freq, voltages[16] of domainId, flags, mvolt: 584 bytes each) are kept as a reserved block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct PerformanceStatesInfo
    {
        public uint Version;            // structure version
        private uint flags;
        private uint numberOfPerformanceStates;
        private uint numberOfClocks;
        private uint numberOfVoltages;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16 * 146)]
        private uint[] performanceStates;
    };

    /// <summary>
    /// NV_GPU_PERF_PSTATES20_INFO_V2 of NvAPI_GPU_GetPstates20: 7416 bytes, version 3. Each
    /// IsPresent is bit 0 of the flags word of its level, the bit nvapi.h names bIsEditable.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct PerformanceStates20Info
    {
        public uint Version;            // structure version
        private uint flags;             // bit 0: bIsEditable
        public uint NumberOfPerformanceStates;
        public uint NumberOfClocks;
        public uint NumberOfBaseVoltages;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public PerformanceState[] PerformanceStates;
        private uint numberOfOverVoltages;  // ov.numVoltages
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4 * 6)]
        private uint[] overVoltages;        // ov.voltages[4], 24 bytes each

        public bool IsPresent { get { return (flags & 0x1) != 0; } }

        /// <summary>
        /// One p-state: 456 bytes, with 8 clock entries and 4 base voltage entries.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct PerformanceState
        {
            private uint stateId;       // NV_GPU_PERF_PSTATE_ID, P0 = 0
            private uint flags;         // bit 0: bIsEditable
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Clock[] Clocks;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4 * 6)]
            private uint[] baseVoltages;    // baseVoltages[4], 24 bytes each

            public bool IsPresent { get { return (flags & 0x1) != 0; } }
        };

        /// <summary>
        /// NV_GPU_PSTATE20_CLOCK_ENTRY_V1: 44 bytes. Frequencies are in kHz, voltages in uV.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct Clock
        {
            public NvClockDomain DomainId;
            private uint typeId;        // 0 single frequency, 1 range
            private uint flags;         // bit 0: bIsEditable
            private int frequencyDelta; // freqDelta_kHz: value, min, max
            private int frequencyDeltaMinimum;
            private int frequencyDeltaMaximum;
            public ClockData ClockDependentInfo;

            public bool IsPresent { get { return (flags & 0x1) != 0; } }
        };

        /// <summary>
        /// The data union of a clock entry. Range is its largest member; the single frequency
        /// of a single-frequency clock shares the offset of Range.MinimumFrequency.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct ClockData
        {
            public ClockRange Range;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct ClockRange
        {
            public uint MinimumFrequency;
            public uint MaximumFrequency;
            private uint voltageDomainId;
            public uint MinimumVoltage;
            public uint MaximumVoltage;
        };
    };

    /// <summary>
    /// Structure of NvAPI_GPU_GetPCIEInfo: seven reserved words after the version, then ten
    /// PCIe performance state entries; 192 bytes, version 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct PCIeInfo
    {
        public uint Version;            // structure version
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        private uint[] reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public PCIePerformanceStateInfo[] PCIePerformanceStateInfos;
    };

    /// <summary>
    /// One PCIe performance state of PCIeInfo: 16 bytes. TransferRate is in MT/s.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct PCIePerformanceStateInfo
    {
        public uint TransferRate;
        public uint Version;
        public uint LanesNumber;
        public PCIeGeneration Generation;
    };

    /// <summary>
    /// NV_GPU_THERMAL_SETTINGS_V2: 68 bytes, version 2, room for three sensors.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvGPUThermalSettings
    {
        public uint Version;            // structure version
        public uint Count;              // number of sensors filled in
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public NvSensor[] Sensor;
    };

    /// <summary>
    /// One sensor of NvGPUThermalSettings: 20 bytes, temperatures in degrees Celsius.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvSensor
    {
        public int Controller;          // NV_THERMAL_CONTROLLER
        public int DefaultMinTemperature;
        public int DefaultMaxTemperature;
        public int CurrentTemperature;
        public NvThermalTarget Target;
    };

    /// <summary>
    /// One clock domain of ClockFrequencies: 8 bytes, the frequency in kHz.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct ClockDomainInfo
    {
        private uint flags;             // bit 0: bIsPresent
        public uint Frequency;

        public bool IsPresent { get { return (flags & 0x1) != 0; } }
    };

    /// <summary>
    /// NV_DISPLAY_DRIVER_MEMORY_INFO_V3 of NvAPI_GPU_GetMemoryInfo: 32 bytes, version 3, sizes in
    /// KB.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvMemoryInfo
    {
        public uint Version;            // structure version
        public int DedicatedVideoMemory;
        public int AvailableDedicatedVideoMemory;
        public int SystemVideoMemory;
        public int SharedSystemMemory;
        public int CurrentAvailableDedicatedVideoMemory;
        private int dedicatedVideoMemoryEvictionsSize;
        private int dedicatedVideoMemoryEvictionCount;
    };

    /// <summary>
    /// NV_GPU_ECC_STATUS_INFO: 16 bytes, version 1. Each bit-field takes a word of its own.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct ECCStatusInfo
    {
        public uint Version;            // structure version
        private uint supportedFlags;    // bit 0: isSupported
        private ECCConfiguration configurationOptions;
        private uint enabledFlags;      // bit 0: isEnabled

        public bool IsSupported { get { return (supportedFlags & 0x1) != 0; } }

        public bool IsEnabled { get { return (enabledFlags & 0x1) != 0; } }
    };

    /// <summary>
    /// NV_MULTIGPU_CAPS_V1 of NvAPI_D3D11_MultiGPU_GetCaps: 28 bytes. The caller leaves the
    /// version word 0, for which the driver fills the first five words (V0).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvMultiGPUCaps
    {
        private uint multiGPUVersion;
        private uint version;           // reserved in V0
        public uint nTotalGPUs;
        public uint nSLIGPUs;
        private uint videoBridgePresent;
        private uint nvLinkPresent;
        private uint fastNvLinkPresent;
    };

    /// <summary>
    /// NV_GPU_DYNAMIC_PSTATES_INFO_EX: 72 bytes, version 1. Utilization is indexed by
    /// GpuDynamicPStatesType.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvGpuDynamicPStatesInfoEx
    {
        public uint Version;            // structure version
        private uint flags;             // bit 0: dynamic p-states enabled
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public UtilizationDomainInfo[] Utilization;

        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct UtilizationDomainInfo
        {
            private uint flags;         // bit 0: bIsPresent
            public uint Percentage;

            public bool IsPresent { get { return (flags & 0x1) != 0; } }
        };
    };
}
