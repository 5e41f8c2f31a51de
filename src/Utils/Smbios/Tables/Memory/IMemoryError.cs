/*
 * Declares the read contract for an SMBIOS memory error record: enums for error type, granularity
 * and operation, and getters for syndrome, addresses and resolution.
 */
namespace HPGraphicsAnalytics.Utils.Smbios.Tables.Memory
{
    public abstract class IMemoryError
    {
        /// <summary>
        /// Codes start at 1, so default(MEMORY_ERROR_TYPE), which is 0, has no name; the same holds
        /// for the other two enums here.
        /// </summary>
        public enum MEMORY_ERROR_TYPE
        {
            MEMORY_OTHER = 1,
            UNKNOWN_MEMORY_ERROR = 2,
            OK = 3,
            BAD_READ = 4,
            PARITY_ERROR = 5,
            SINGLE_BIT_ERROR = 6,
            DOUBLE_BIT_ERROR = 7,
            MULTI_BIT_ERROR = 8,
            NIBBLE_ERROR = 9,
            CHECKSUM_ERROR = 10,
            CRC_ERROR = 11,
            CORRECTED_SNIGLE_BIT_ERROR = 12,
            CORRECTED_ERROR = 13,
            UNCORRECTABLE_ERROR = 14
        }

        public enum MEMORY_ERROR_GRANULARITY
        {
            OTHER_GRANULARITY = 1,
            UNKNOWN_GRANULARITY = 2,
            DEVICE_LEVEL = 3,
            MEMORY_PARTITION_LEVEL = 4
        }

        public enum MEMORY_ERROR_OPERATION
        {
            OTHER_ERROR_OPERATION = 1,
            UNKNOWN_ERROR_OPERATION = 2,
            READ_ERROR_OPERATION = 3,
            WRITE_ERROR_OPERATION = 4
        }

        public IMemoryError()
        {
        }

        public abstract MEMORY_ERROR_TYPE GetMemoryErrorType();

        public abstract MEMORY_ERROR_GRANULARITY GetMemoryErrorGranularity();

        public abstract MEMORY_ERROR_OPERATION GetMemoryErrorOperation();

        public abstract uint GetVendorSyndrome();

        /// <summary>
        /// Addresses are ulong, matching the 64-bit error-information table type that
        /// SmbiosCollection selects for memory errors.
        /// </summary>
        public abstract ulong GetMemoryArrayErrorAddress();

        public abstract ulong GetDeviceErrorAddress();

        public abstract uint GetErrorResolution();
    }
}
