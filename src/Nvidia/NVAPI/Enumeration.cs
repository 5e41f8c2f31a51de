namespace HPGraphicsAnalytics.Nvidia.NVAPI
{
    /// <summary>
    /// Several names share one value, so converting a number back to a name yields just one of
    /// them. GDDR5 at 4 means a 1750 MHz clock gives 7000 MT/s.
    /// </summary>
    public enum GDDRMultiplier
    {
        SDRAM = 1,
        DDR1 = 2,
        DDR2 = 2,
        DDR3 = 2,
        GDDR2 = 2,
        GDDR3 = 2,
        GDDR4 = 2,
        LPDDR2 = 2,
        GDDR5 = 4,
        GDDR5X = 8,
        HBM2 = 8,
        GDDR6 = 8,
        GDDR6X = 8
    };

    public enum GpuDynamicPStatesType
    {
        GPU = 0,
        FB = 1,
        VID = 2,
        BUS = 3
    }

    /// <summary>
    /// Members count up from 0 and are used as indexes, so their order must stay as it is.
    /// </summary>
    public enum MemoryInfoField
    {
        DedicatedVideoMemory = 0,
        AvailableDedicatedVideoMemory,
        SystemVideoMemory,
        SharedSystemMemory,
        CurrentAvailableDedicatedVideoMemory
    };

    public enum ClockDependentInfoField
    {
        MinimumFrequency = 0,
        MinimumVoltage = 1,
        MaximumFrequency = 2,
        MaximumVoltage = 3
    };

    public enum ECCConfiguration
    {
        NotSupported = 0,
        Deferred = 1,
        Immediate = 2
    };

    /// <summary>
    /// NVAPI's NvAPI_Status, returned by every NVAPI call: OK is 0 and every failure is negative;
    /// the general errors and those of the GPU calls are named here.
    /// </summary>
    public enum NvStatus
    {
        OK = 0,
        ERROR = -1,
        LIBRARY_NOT_FOUND = -2,
        NO_IMPLEMENTATION = -3,
        API_NOT_INITIALIZED = -4,
        INVALID_ARGUMENT = -5,
        NVIDIA_DEVICE_NOT_FOUND = -6,
        END_ENUMERATION = -7,
        INVALID_HANDLE = -8,
        INCOMPATIBLE_STRUCT_VERSION = -9,
        HANDLE_INVALIDATED = -10,
        EXPECTED_LOGICAL_GPU_HANDLE = -100,
        EXPECTED_PHYSICAL_GPU_HANDLE = -101,
        EXPECTED_DISPLAY_HANDLE = -102,
        INVALID_COMBINATION = -103,
        NOT_SUPPORTED = -104
    };

    /// <summary>
    /// NVAPI's NV_GPU_BUS_TYPE. The name is returned as the bus interface text.
    /// </summary>
    public enum NvBusType
    {
        UNDEFINED = 0,
        PCI = 1,
        AGP = 2,
        PCIE = 3,
        FPCI = 4,
        AXI = 5
    };

    /// <summary>
    /// NVAPI's NV_GPU_TYPE. The name is returned as the GPU type text.
    /// </summary>
    public enum NvGpuType
    {
        UNKNOWN = 0,
        IGPU = 1, // integrated
        DGPU = 2  // discrete
    };

    /// <summary>
    /// PCIe generation of a PCIe performance state entry, as NvAPI_GPU_GetPCIEInfo numbers it.
    /// </summary>
    public enum PCIeGeneration
    {
        PCIe1 = 0,
        PCIe1Minor1 = 1,
        PCIe2 = 2,
        PCIe3 = 3
    };

    /// <summary>
    /// Selects the field NVAPIWrapper.NvAPI_GPU_GetPCIEInfo returns. Not a native value.
    /// </summary>
    public enum PCIeInfoField
    {
        TransferRate = 0,
        Version,
        LanesNumber,
        Generation
    };

    /// <summary>
    /// Selects the identifier NVAPIWrapper.NvAPI_GPU_GetPCIIdentifiers returns. Not a native value.
    /// </summary>
    public enum PCIInfoField
    {
        DeviceId = 0,
        SubSystemId,
        RevisionId,
        ExtDeviceId
    };

    /// <summary>
    /// NVAPI's NV_THERMAL_TARGET. It is also passed as the sensor index of
    /// NvAPI_GPU_GetThermalSettings, where ALL (15) asks for every sensor.
    /// </summary>
    public enum NvThermalTarget
    {
        NONE = 0,
        GPU = 1,
        MEMORY = 2,
        POWER_SUPPLY = 4,
        BOARD = 8,
        VCD_BOARD = 9,
        VCD_INLET = 10,
        VCD_OUTLET = 11,
        ALL = 15,
        UNKNOWN = -1
    };

    /// <summary>
    /// Selects the sensor field NVAPIWrapper.NvAPI_GPU_GetThermalSettings returns. Not a native
    /// value.
    /// </summary>
    public enum ThermalSensorField
    {
        Controller = 0,
        CurrentTemperature,
        DefaultMinTemperature,
        DefaultMaxTemperature,
        Target
    };

    /// <summary>
    /// NVAPI's NV_GPU_CLOCK_FREQUENCIES_CLOCK_TYPE, written to ClockFrequencies.ClockType.
    /// </summary>
    public enum NvClockType
    {
        CurrentClock = 0,
        BaseClock = 1,
        BoostClock = 2
    };

    /// <summary>
    /// NVAPI's NV_GPU_PUBLIC_CLOCK_ID. The value is the index of the domain in the 32 entries of
    /// ClockFrequencies.Clocks.
    /// </summary>
    public enum NvClockDomain
    {
        Graphics = 0,
        Memory = 4,
        Processor = 7,
        Video = 8,
        Undefined = 32
    };

    /// <summary>
    /// NVAPI's NV_GPU_RAM_TYPE, returned by NvAPI_GPU_GetRamType. Names shared with
    /// GDDRMultiplier are spelled the same, because a name of one is parsed as the other.
    /// </summary>
    public enum NvRamType
    {
        Unknown = 0,
        SDRAM = 1,
        DDR1 = 2,
        DDR2 = 3,
        GDDR2 = 4,
        GDDR3 = 5,
        GDDR4 = 6,
        DDR3 = 7,
        GDDR5 = 8,
        LPDDR2 = 9,
        GDDR5X = 10,
        HBM2 = 12,
        GDDR6 = 14,
        GDDR6X = 15
    };
}
