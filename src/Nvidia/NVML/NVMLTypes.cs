using System;
using System.Runtime.InteropServices;

namespace HPGraphicsAnalytics.Nvidia.NVML
{
    /// <summary>
    /// NVML's nvmlDevice_t, an opaque device pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct nvmlDevice_t
    {
        public IntPtr deviceNumber;
    };

    /// <summary>
    /// NVML's nvmlReturn_t, returned by every NVML call.
    /// </summary>
    public enum nvmlReturn_t
    {
        NVML_SUCCESS = 0,
        NVML_ERROR_UNINITIALIZED = 1,
        NVML_ERROR_INVALID_ARGUMENT = 2,
        NVML_ERROR_NOT_SUPPORTED = 3,
        NVML_ERROR_NO_PERMISSION = 4,
        NVML_ERROR_ALREADY_INITIALIZED = 5,
        NVML_ERROR_NOT_FOUND = 6,
        NVML_ERROR_INSUFFICIENT_SIZE = 7,
        NVML_ERROR_INSUFFICIENT_POWER = 8,
        NVML_ERROR_DRIVER_NOT_LOADED = 9,
        NVML_ERROR_TIMEOUT = 10,
        NVML_ERROR_IRQ_ISSUE = 11,
        NVML_ERROR_LIBRARY_NOT_FOUND = 12,
        NVML_ERROR_FUNCTION_NOT_FOUND = 13,
        NVML_ERROR_CORRUPTED_INFOROM = 14,
        NVML_ERROR_GPU_IS_LOST = 15,
        NVML_ERROR_RESET_REQUIRED = 16,
        NVML_ERROR_OPERATING_SYSTEM = 17,
        NVML_ERROR_LIB_RM_VERSION_MISMATCH = 18,
        NVML_ERROR_IN_USE = 19,
        NVML_ERROR_MEMORY = 20,
        NVML_ERROR_NO_DATA = 21,
        NVML_ERROR_VGPU_ECC_NOT_SUPPORTED = 22,
        NVML_ERROR_INSUFFICIENT_RESOURCES = 23,
        NVML_ERROR_FREQ_NOT_SUPPORTED = 24,
        NVML_ERROR_ARGUMENT_VERSION_MISMATCH = 25,
        NVML_ERROR_DEPRECATED = 26,
        NVML_ERROR_NOT_READY = 27,
        NVML_ERROR_GPU_NOT_FOUND = 28,
        NVML_ERROR_INVALID_STATE = 29,
        NVML_ERROR_UNKNOWN = 999
    };

    /// <summary>
    /// NVML's nvmlMemory_t: 24 bytes, sizes in bytes. NVML's fields are unsigned long long.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct nvmlMemory_t
    {
        public long total;
        public long free;
        public long used;
    };

    /// <summary>
    /// NVML's nvmlPciInfo_t (v3 layout): 68 bytes. The unversioned nvmlDeviceGetPciInfo export
    /// fills the older v1 layout, whose first 36 bytes are the same.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct nvmlPciInfo_t
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NVMLConstants.NVML_DEVICE_PCI_BUS_ID_BUFFER_V2_SIZE)]
        public string busIdLegacy;      // "domain:bus:device.function", 4-digit domain
        public uint domain;
        public int bus;
        public uint device;
        public uint pciDeviceId;        // device id in the high 16 bits, vendor id in the low 16
        public uint pciSubSystemId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NVMLConstants.NVML_DEVICE_PCI_BUS_ID_BUFFER_SIZE)]
        public string busId;            // "domain:bus:device.function", 8-digit domain
    };

    /// <summary>
    /// NVML's nvmlUtilization_t: percentages over the last sample period.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct nvmlUtilization_t
    {
        public uint gpu;
        public uint memory;
    };

    /// <summary>
    /// NVML's nvmlClockType_t.
    /// </summary>
    public enum nvmlClockType_t
    {
        NVML_CLOCK_GRAPHICS = 0,
        NVML_CLOCK_SM = 1,
        NVML_CLOCK_MEM = 2,
        NVML_CLOCK_VIDEO = 3
    };

    /// <summary>
    /// NVML's nvmlTemperatureSensors_t.
    /// </summary>
    public enum nvmlTemperatureSensors_t
    {
        NVML_TEMPERATURE_GPU = 0
    };

    /// <summary>
    /// NVML's nvmlTemperatureThresholds_t.
    /// </summary>
    public enum nvmlTemperatureThresholds_t
    {
        NVML_TEMPERATURE_THRESHOLD_SHUTDOWN = 0,
        NVML_TEMPERATURE_THRESHOLD_SLOWDOWN = 1,
        NVML_TEMPERATURE_THRESHOLD_MEM_MAX = 2,
        NVML_TEMPERATURE_THRESHOLD_GPU_MAX = 3
    };

    /// <summary>
    /// NVML's nvmlPcieUtilCounter_t.
    /// </summary>
    public enum nvmlPcieUtilCounter_t
    {
        NVML_PCIE_UTIL_TX_BYTES = 0,
        NVML_PCIE_UTIL_RX_BYTES = 1
    };

    /// <summary>
    /// NVML's nvmlClocksThrottleReason bits, a 64-bit mask (unsigned long long).
    /// </summary>
    [Flags]
    public enum nvmlClocksThrottleReason : ulong
    {
        ReasonNone = 0x0000000000000000,
        ReasonGpuIdle = 0x0000000000000001,
        ReasonApplicationsClocksSetting = 0x0000000000000002,
        ReasonSwPowerCap = 0x0000000000000004,
        ReasonHwSlowdown = 0x0000000000000008,
        ReasonSyncBoost = 0x0000000000000010,
        ReasonSwThermalSlowdown = 0x0000000000000020,
        ReasonHwThermalSlowdown = 0x0000000000000040,
        ReasonHwPowerBrakeSlowdown = 0x0000000000000080,
        ReasonDisplayClockSetting = 0x0000000000000100
    };
}
