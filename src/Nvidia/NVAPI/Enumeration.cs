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
    /// NVAPI's NvAPI_Status, returned by every NVAPI call. OK is 0 and every failure is negative.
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
        OPENGL_CONTEXT_NOT_CURRENT = -11,
        NO_GL_EXPERT = -12,
        INSTRUMENTATION_DISABLED = -13,
        INVALID_POINTER = -14,
        NO_GL_NSIGHT = -15,
        EXPECTED_LOGICAL_GPU_HANDLE = -100,
        EXPECTED_PHYSICAL_GPU_HANDLE = -101,
        EXPECTED_DISPLAY_HANDLE = -102,
        INVALID_COMBINATION = -103,
        NOT_SUPPORTED = -104,
        PORTID_NOT_FOUND = -105,
        EXPECTED_UNATTACHED_DISPLAY_HANDLE = -106,
        INVALID_PERF_LEVEL = -107,
        DEVICE_BUSY = -108,
        NV_PERSIST_FILE_NOT_FOUND = -109,
        PERSIST_DATA_NOT_FOUND = -110,
        EXPECTED_TV_DISPLAY = -111,
        EXPECTED_TV_DISPLAY_ON_DCONNECTOR = -112,
        NO_ACTIVE_SLI_TOPOLOGY = -113,
        SLI_RENDERING_MODE_NOTALLOWED = -114,
        EXPECTED_DIGITAL_FLAT_PANEL = -115,
        ARGUMENT_EXCEED_MAX_SIZE = -116,
        DEVICE_SWITCHING_NOT_ALLOWED = -117,
        TESTING_CLOCKS_NOT_SUPPORTED = -118,
        UNKNOWN_UNDERSCAN_CONFIG = -119,
        TIMEOUT_RECONFIGURING_GPU_TOPO = -120,
        DATA_NOT_FOUND = -121,
        EXPECTED_ANALOG_DISPLAY = -122,
        NO_VIDLINK = -123,
        REQUIRES_REBOOT = -124,
        INVALID_HYBRID_MODE = -125,
        MIXED_TARGET_TYPES = -126,
        SYSWOW64_NOT_SUPPORTED = -127,
        IMPLICIT_SET_GPU_TOPOLOGY_CHANGE_NOT_ALLOWED = -128,
        REQUEST_USER_TO_CLOSE_NON_MIGRATABLE_APPS = -129,
        OUT_OF_MEMORY = -130,
        WAS_STILL_DRAWING = -131,
        FILE_NOT_FOUND = -132,
        TOO_MANY_UNIQUE_STATE_OBJECTS = -133,
        INVALID_CALL = -134,
        D3D10_1_LIBRARY_NOT_FOUND = -135,
        FUNCTION_NOT_FOUND = -136,
        INVALID_USER_PRIVILEGE = -137,
        EXPECTED_NON_PRIMARY_DISPLAY_HANDLE = -138,
        EXPECTED_COMPUTE_GPU_HANDLE = -139,
        STEREO_NOT_INITIALIZED = -140,
        STEREO_REGISTRY_ACCESS_FAILED = -141,
        STEREO_REGISTRY_PROFILE_TYPE_NOT_SUPPORTED = -142,
        STEREO_REGISTRY_VALUE_NOT_SUPPORTED = -143,
        STEREO_NOT_ENABLED = -144,
        STEREO_NOT_TURNED_ON = -145,
        STEREO_INVALID_DEVICE_INTERFACE = -146,
        STEREO_PARAMETER_OUT_OF_RANGE = -147,
        STEREO_FRUSTUM_ADJUST_MODE_NOT_SUPPORTED = -148,
        TOPO_NOT_POSSIBLE = -149,
        MODE_CHANGE_FAILED = -150,
        D3D11_LIBRARY_NOT_FOUND = -151,
        INVALID_ADDRESS = -152,
        STRING_TOO_SMALL = -153,
        MATCHING_DEVICE_NOT_FOUND = -154,
        DRIVER_RUNNING = -155,
        DRIVER_NOTRUNNING = -156,
        ERROR_DRIVER_RELOAD_REQUIRED = -157,
        SET_NOT_ALLOWED = -158,
        ADVANCED_DISPLAY_TOPOLOGY_REQUIRED = -159,
        SETTING_NOT_FOUND = -160,
        SETTING_SIZE_TOO_LARGE = -161,
        TOO_MANY_SETTINGS_IN_PROFILE = -162,
        PROFILE_NOT_FOUND = -163,
        PROFILE_NAME_IN_USE = -164,
        PROFILE_NAME_EMPTY = -165,
        EXECUTABLE_NOT_FOUND = -166,
        EXECUTABLE_ALREADY_IN_USE = -167,
        DATATYPE_MISMATCH = -168,
        PROFILE_REMOVED = -169,
        UNREGISTERED_RESOURCE = -170,
        ID_OUT_OF_RANGE = -171,
        DISPLAYCONFIG_VALIDATION_FAILED = -172,
        DPMST_CHANGED = -173,
        INSUFFICIENT_BUFFER = -174,
        ACCESS_DENIED = -175,
        MOSAIC_NOT_ACTIVE = -176,
        SHARE_RESOURCE_RELOCATED = -177,
        REQUEST_USER_TO_DISABLE_DWM = -178,
        D3D_DEVICE_LOST = -179,
        INVALID_CONFIGURATION = -180,
        STEREO_HANDSHAKE_NOT_DONE = -181,
        EXECUTABLE_PATH_IS_AMBIGUOUS = -182,
        DEFAULT_STEREO_PROFILE_IS_NOT_DEFINED = -183,
        DEFAULT_STEREO_PROFILE_DOES_NOT_EXIST = -184,
        CLUSTER_ALREADY_EXISTS = -185,
        DPMST_DISPLAY_ID_EXPECTED = -186,
        INVALID_DISPLAY_ID = -187,
        STREAM_IS_OUT_OF_SYNC = -188,
        INCOMPATIBLE_AUDIO_DRIVER = -189,
        VALUE_ALREADY_SET = -190,
        TIMEOUT = -191,
        GPU_WORKSTATION_FEATURE_INCOMPLETE = -192,
        STEREO_INIT_ACTIVATION_NOT_DONE = -193,
        SYNC_NOT_ACTIVE = -194,
        SYNC_MASTER_NOT_FOUND = -195,
        INVALID_SYNC_TOPOLOGY = -196,
        ECID_SIGN_ALGO_UNSUPPORTED = -197,
        ECID_KEY_VERIFICATION_FAILED = -198,
        FIRMWARE_OUT_OF_DATE = -199,
        FIRMWARE_REVISION_NOT_SUPPORTED = -200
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
