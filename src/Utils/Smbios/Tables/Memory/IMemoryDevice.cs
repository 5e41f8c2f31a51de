/*
 * Declares the read contract for an SMBIOS memory device: enums naming its size, type, form
 * factor, technology and operating-capability codes, and abstract getters for each field, from
 * handles and widths to the string fields and the volatile and non-volatile size values.
 */
using System;

namespace HPGraphicsAnalytics.Utils.Smbios.Tables.Memory
{
    public abstract class IMemoryDevice
    {
        /// <summary>
        /// Member values equal the granularity bit shifted right by 15: 0x8010 &amp;
        /// GRANULARITY_MASK is 0x8000, which shifted gives 1, KILOBYTES; 0x0010 gives 0, MEGABYTES.
        /// </summary>
        public enum MEMORY_SIZE_UNITS
        {
            KILOBYTES = 0x01,
            MEGABYTES = 0x0
        }

        /// <summary>
        /// Bit 15 of the size word selects the unit and the low 15 bits hold the amount; for
        /// example 0x8010 is 16 kilobytes and 0x0010 is 16 megabytes.
        /// </summary>
        public enum MEMORY_SIZE : int
        {
            GRANULARITY_MASK = 0x8000,
            MEM_SIZE_MASK = 0x7FFF
        }


        /// <summary>
        /// The numbering has gaps after 0x14 and 0x1F; codes not listed cast to unnamed values.
        /// </summary>
        public enum MEMORY_TYPE
        {
            OTHER = 0x1,
            UNKNOWN = 0x02,
            DRAM = 0x03,
            EDRAM = 0x04,
            VRAM = 0x05,
            SRAM = 0x06,
            RAM = 0x07,
            ROM = 0x08,
            FLASH = 0x09,
            EEPROM = 0x0A,
            FEPROM = 0x0B,
            EPROM = 0x0C,
            CDRAM = 0x0D,
            THREE_DRAM = 0x0E,
            SDRAM = 0x0F,
            SGRAM = 0x10,
            RDRAM = 0x11,
            DDR = 0x12,
            DDR2 = 0x13,
            DDR2_FB_DIMM = 0x14,
            DDR3 = 0x18,
            FBD2 = 0x19,
            DDR4 = 0x1A,
            LPDDR = 0x1B,
            LPDDR2 = 0x1C,
            LPDDR3 = 0x1D,
            LPDDR4 = 0x1E,
            LOGICAL_NON_VOLATILE = 0x1F,
            DDR5 = 0x22,
            LPDDR5 = 0x23
        }

        /// <summary>
        /// Each member is one bit, with bit 0 unnamed and UNAVAILABLE meaning no bits set. A word
        /// such as 0x2080 holds MEM_SYNCHRONOUS and REGISTERED together and is tested with HasFlag,
        /// and HasFlag(UNAVAILABLE) is true for any value because it is zero.
        /// </summary>
        [Flags]
        public enum ADDITIONAL_TYPE_DETAIL
        {
            UNAVAILABLE = 0x00,
            OTHER_MEMORY_TYPE = 0x002,
            UNKNOWN_MEMORY_TYPE = 0x0004,
            FAST_PAGE = 0x0008,
            STATIC_COLUMN = 0x010,
            PSEUDO_STATIC = 0x020,
            RAMBUS = 0x0040,
            MEM_SYNCHRONOUS = 0x0080,
            CMOS = 0x0100,
            EDO = 0x0200,
            WINDOW_DRAM = 0x0400,
            CACHE_DRAM = 0x0800,
            NON_VOLATILE = 0x1000,
            REGISTERED = 0x2000,
            UNBUFFERED = 0x4000,
            LRDIMM = 0x8000
        }

        /// <summary>
        /// Codes run from 0x01 to 0x0F, and larger codes cast to unnamed values.
        /// </summary>
        public enum FORM_FACTOR
        {
            OTHER = 0x01,
            UNKNOWN = 0x02,
            SIMM = 0x03,
            SIP = 0x04,
            CHIP = 0x05,
            DIP = 0x06,
            ZIP = 0x07,
            PROPRIETARY = 0x08,
            DIMM = 0x09,
            TSOP = 0x0A,
            ROW = 0x0B,
            RIMM = 0x0C,
            SODIMM = 0x0D,
            SRIMM = 0x0E,
            FB_DIMM = 0x0F
        }

        /// <summary>
        /// Backed by byte, so a raw byte casts directly without widening.
        /// </summary>
        public enum MEMORY_TECHNOLOGY : byte
        {
            OTHER = 0x1,
            UNKNOWN = 0x2,
            DRAM = 0x3,
            NVDIMM_N = 0x4,
            NVDIMM_F = 0x5,
            NVDIMM_P = 0x6,
            INTEL_PERSISTENT_MEMORY = 0x7
        }

        /// <summary>
        /// Each member is a single bit with bit 0 unnamed, yet the enum has no Flags attribute. A
        /// combined word such as 0x0018 (VOLATILE plus BYTE_ACCESSIBLE_PERSISTENT_MEMORY) matches
        /// no member, and GetMemoryOperatingModeCapability returns the plain ushort.
        /// </summary>
        public enum MEMORY_OPERATING_CAPABILITY : ushort
        {
            OTHER = 0x0002,
            UNKNOWN = 0x0004,
            VOLATILE = 0x0008,
            BYTE_ACCESSIBLE_PERSISTENT_MEMORY = 0x0010,
            BLOCK_ACCESSIBLE_PERSISTENT_MEMORY = 0x0020
        }

        public IMemoryDevice()
        {
        }

        public abstract ulong GetSize();

        public abstract FORM_FACTOR GetFormFactor();

        public abstract MEMORY_TYPE GetMemoryType();

        public abstract ADDITIONAL_TYPE_DETAIL GetTypeDetail();

        /// <summary>
        /// Handles are 16-bit identifiers of SMBIOS structures, the same kind SmbiosTablesParser
        /// reads from offset 2 of each header, so these values can be matched against other tables'
        /// GetHandle.
        /// </summary>
        public abstract ushort GetMemoryTableHandle();

        public abstract ushort GetPhysicalMemoryArrayHandle();

        public abstract ushort GetMemoryErrorInformationHandle();

        public abstract ushort GetTotalWidth();

        public abstract ushort GetDataWidth();

        public abstract ushort GetMemorySpeed();

        public abstract byte GetDeviceSet();

        public abstract uint GetMemoryRank();

        public abstract string GetDeviceLocator();

        public abstract string GetBank();

        // spec 2.7 introduces the following changes
        public abstract string GetMemoryManufactuer();

        public abstract string GetMemorySerialNumber();

        public abstract string GetMemoryAssetTag();

        /// <summary>
        /// Smbios.GetMemoryDevice returns the first device whose part number is non-empty, so an
        /// empty string here makes that search pass the device by.
        /// </summary>
        public abstract string GetMemoryPartNumber();

        public abstract ushort GetConfiguredMemorySpeed();

        public abstract ushort GetMinimumVoltage();

        public abstract ushort GetMaximumVoltage();

        public abstract ushort GetConfiguredVoltage();

        public abstract ushort GetModuleManufacturerId();

        public abstract ushort GetModuleProductId();

        public abstract ushort GetMemorySubsystemControllerManufacturerId();

        public abstract ushort GetMemorySubsystemControllerProductId();

        public abstract MEMORY_TECHNOLOGY GetMemoryTechnology();

        public abstract ushort GetMemoryOperatingModeCapability();

        public abstract string GetFirmwareVersion();

        public abstract bool IsCapabilityVolatileEnabled();

        public abstract bool IsCapabilityByteAccessibleEnabled();

        public abstract bool IsCapabilityBlockAccessibleEnabled();
 

        /// <summary>
        /// The size getters return ulong, wider than the 15-bit amount in the MEMORY_SIZE layout.
        /// </summary>
        public abstract ulong GetNonVolatileSize();
 

        public abstract ulong GetVolatileSize();
 

        public abstract ulong GetCacheSize();


        public abstract ulong GetLogicalSize();

    }
}
