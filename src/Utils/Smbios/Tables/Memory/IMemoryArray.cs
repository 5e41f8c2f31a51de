/*
 * Declares the read contract for a physical memory array structure: enums for the location, usage
 * and error-correction codes, and getters for capacity, linked handles and device count,
 * implemented by MemoryArray.
 */
namespace HPGraphicsAnalytics.Utils.Smbios.Tables.Memory
{
    public abstract class IMemoryArray
    {
        /// <summary>
        /// Codes run from 0x01 to 0x0A, then jump to 0xA0 to 0xA3; a cast of any other byte yields
        /// an unnamed value.
        /// </summary>
        public enum PHYSICAL_MEMORY_ARRAY_LOCATION
        {
            OTHER = 0x01,
            UNKNOWN = 0x02,
            MOTHERBOARD = 0x03,
            ISA_ADD_ON_CARD = 0x04,
            EISA_ADD_ON_CARD = 0x05,
            PCI_ADD_ON_CARD = 0x06,
            MCA_ADD_ON_CARD = 0x07,
            PCMCIA_ADD_ON_CARD = 0x08,
            PROPRIETARY_ADD_ON_CARD = 0x09,
            NU_BUS = 0x0A,
            PC_98_C20_ADD_ON_CARD = 0xA0,
            PC_98_C24_ADD_ON_CARD = 0xA1,
            PC_98_E_ADD_ON_CARD = 0xA2,
            PC_98_LOCAL_BUS_ADD_ON_CARD = 0xA3
        }

        public enum PHYSICAL_MEMORY_ARRAY_USAGE
        {
            OTHER_USE = 0x01,
            UNKNOWN_USE = 0x02,
            SYSTEM_MEMORY = 0x03,
            VIDEO_MEMORY = 0x04,
            FLASH_MEMORY = 0x05,
            NON_VOLITILE_MEMORY = 0x06,
            CACHE_MEMORY = 0x07
        }

        public enum PHYSICAL_MEMORY_ARRAY_ERROR_CORRECTION_TYPE
        {
            OTHER_Error = 0x01,
            UNKNOWN_Error = 0x02,
            NONE = 0x03,
            PARITY = 0x04,
            SINGLE_BIT_ECC = 0x05,
            MULTI_BIT_ECC = 0x06,
            CRC = 0x07
        }

        /// <summary>
        /// MemoryArray returns the raw byte cast to these enums, so no getter here validates the
        /// code.
        /// </summary>
        public abstract PHYSICAL_MEMORY_ARRAY_LOCATION GetPhysicalMemoryArrayLocation();

        public abstract PHYSICAL_MEMORY_ARRAY_USAGE GetPhysicalMemoryArrayUsage();

        public abstract PHYSICAL_MEMORY_ARRAY_ERROR_CORRECTION_TYPE GetPhysicalMemoryArrayErrorCorrectionCode();

        /// <summary>
        /// Capacity comes from a four-byte field and the extended value from an eight-byte field,
        /// so the two differ in range.
        /// </summary>
        public abstract uint GetPhysicalMemoryMaximumCapacity();

        public abstract ushort GetPhysicalMemoryArrayErrorInformationHandle();

        public abstract ushort GetPhysicalMemoryArrayMemoryDevicesCount();

        public abstract ulong GetPhysicalMemoryArrayExtendedMaximumCapacity();
    }
}
