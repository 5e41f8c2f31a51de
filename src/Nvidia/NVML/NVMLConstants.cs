/*
 * Holds NVML buffer sizes and bus-id format patterns as compile-time constants. The wrapper sizes
 * the byte arrays it gives to the name, serial and UUID exports from the constants here, and
 * passes the same constants to those exports as the buffer length.
 */
namespace HPGraphicsAnalytics.Nvidia.NVML
{
   internal class NVMLConstants
    {
        #region constants

        public const int NVML_DEVICE_INFOROM_VERSION_BUFFER_SIZE = 16;
        /// <summary>
        /// Changing a size here changes both the array allocated by the wrapper and the length
        /// reported to the library, since both come from this constant.
        /// </summary>
        public const int NVML_DEVICE_NAME_BUFFER_SIZE = 64;
        public const int NVML_DEVICE_PART_NUMBER_BUFFER_SIZE = 80;
        public const int NVML_DEVICE_SERIAL_BUFFER_SIZE = 30;
        public const int NVML_DEVICE_UUID_BUFFER_SIZE = 80;
        public const int NVML_DEVICE_VBIOS_VERSION_BUFFER_SIZE = 32;
        public const int NVML_SYSTEM_DRIVER_VERSION_BUFFER_SIZE = 80;
        public const int NVML_SYSTEM_NVML_VERSION_BUFFER_SIZE = 80;

        public const int NVML_DEVICE_PCI_BUS_ID_BUFFER_SIZE = 32;
        public const int NVML_DEVICE_PCI_BUS_ID_BUFFER_V2_SIZE = 16;
        public const string NVML_DEVICE_PCI_BUS_ID_FMT = "%08X:%02X:%02X.0";
        public const string NVML_DEVICE_PCI_BUS_ID_LEGACY_FMT = "%04X:%02X:%02X.0";
        public const int NVML_MAX_PHYSICAL_BRIDGE = 128;
        public const int NVML_NVLINK_MAX_LINKS = 6;

        public const int NVML_VALUE_NOT_AVAILABLE = -1;

        #endregion
    }
}
