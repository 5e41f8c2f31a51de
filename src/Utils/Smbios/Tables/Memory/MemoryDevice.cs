using System;

namespace HPGraphicsAnalytics.Utils.Smbios.Tables.Memory
{
    /// <summary>
    /// Type 17 - Memory device
    /// Contains information about memory character, capabilities and state.
    /// </summary>
    public class MemoryDevice : IMemoryDevice
    {
        /// <summary>
        /// Get Smbios table handler.
        /// </summary>
        protected ISmbiosTable Smbiostable { get; private set; }

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pSmbiosTable">Smbios table handler.</param>
        public MemoryDevice(ISmbiosTable pSmbiosTable)
        {
            Smbiostable = pSmbiosTable;
        }

        #endregion

        /// <summary>
        /// Offsets of the fields contained in the SMBIOS table.
        /// </summary>
        private enum FIELD_OFFSET
        {
            MEMORY_TABLE_HANDLER = 0x02,
            PHYSICAL_MEMORY_ARRAY_HANDLE_OFFSET = 0x04,
            MEMORY_ERROR_INFORMATION_HANDLE_OFFSET = 0x06,
            MEMORY_TOTAL_WIDTH = 0x08,
            MEMORY_TOTAL_DATA_WIDTH = 0x0A,
            MEMORY_DEVICE_SIZE = 0x0C,
            MEMORY_FORM_FACTOR = 0x0E,
            MEMORY_DEVICE_SET = 0x0F,
            MEMORY_DEVICE_LOCATOR = 0x10,
            MEMORY_DEVICE_BANK = 0x11,
            MEMORY_DEVICE_TYPE = 0x12,
            MEMORY_DEVICE_TYPE_DETAIL = 0x13,
            MEMORY_DEVICE_SPEED = 0x15,
            MEMORY_DEVICE_MANUFACTURER = 0x17,
            MEMORY_DEVICE_SERIAL_NUMBER = 0x18,
            MEMORY_DEVICE_ASSET_TAG = 0x19,
            MEMORY_DEVICE_PART_NUMBER = 0x1A,
            MEMORY_DEVICE_RANK = 0x1B,
            MEMORY_DEVICE_EXTENDED_SIZE = 0x1C,
            MEMORY_DEVICE_CONFIGURED_SPEED = 0x20,
            MEMORY_DEVICE_MINIMUM_VOLTAGE = 0x22,
            MEMORY_DEVICE_MAXIMUM_VOLTAGE = 0x24,
            MEMORY_DEVICE_CONFIGURED_VOLTAGE = 0x26,
            MEMORY_DEVICE_TECHNOLOGY = 0x28,
            MEMORY_DEVICE_OPERATING_MODE_CAPABILITY = 0x29,
            MEMORY_DEVICE_FIRMWARE_VERSION = 0x2B,
            MEMORY_DEVICE_MODULE_MANUFACTURER_ID = 0x2C,
            MEMORY_DEVICE_MODULE_PRODUCT_ID = 0x2E,
            MEMORY_DEVICE_SUBSYSTEM_CONTROLLER_MANUFACTURER_ID = 0x30,
            MEMORY_DEVICE_SUBSYSTEM_CONTROLLER_PRODUCT_ID = 0x32,
            MEMORY_DEVICE_NON_VOLATILE_SIZE = 0x34,
            MEMORY_DEVICE_VOLATILE_SIZE = 0x3C,
            MEMORY_DEVICE_CACHE_SIZE = 0x44,
            MEMORY_DEVICE_LOGICAL_SIZE = 0x4C

        }

        /// <summary>
        /// Manipulation masks.
        /// </summary>
        static ulong MAX_EXTENDED_MEMORY_SIZE_MASK = 0x7FFFFFFF;
        static ulong MAX_MEMORY_SIZE_MASK = 0x7FFF;
        static int MEGABYTE_OR_KILOBYTE_SIZE_MASK = 0x8000;

        /// <summary>
        /// Returns the size of the associated memory device.
        /// </summary>
        /// <returns>size of the associated memory device.</returns>
        public override UInt64 GetSize()
        {
            // Size is resolved in two stages: the 16-bit size field first, and the 32-bit extended
            // size only when the 16-bit field holds 0x7FFF.
            UInt32 size                  = 0;
            UInt16 rawMemoryDeviceSize   = 0;
            int    memoryDeviceSizeShift = 0;
            UInt64 memoryDeviceSizeBytes = 0;

            // Bit 15 of this word selects the unit and bits 0-14 hold the count, so the raw value
            // is kept whole until both have been read.
            rawMemoryDeviceSize = Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_DEVICE_SIZE);

            // The test compares the full word, so 0x7FFF matches only with bit 15 clear; 0xFFFF
            // means an unknown size and is left at zero below.
            if (rawMemoryDeviceSize == MAX_MEMORY_SIZE_MASK)
            {
                // An unreadable extended field leaves size at zero, so the code falls back to the
                // 16-bit path below rather than failing the whole call.
                try
                {
                    size = GetExtendedSize();
                }
                catch (SmbiosException)
                {
                    //ignore fail
                }
            }

            // A zero extended size is treated the same as no extended size, and the 16-bit value
            // is decoded instead.
            if (size > 0)
            {
                memoryDeviceSizeShift = 20;
                // The extended value counts megabytes; masking keeps bits 0-30 and the shift by 20
                // turns them into bytes, e.g. 16384 MB gives 16384 << 20 = 17179869184 bytes.
                memoryDeviceSizeBytes = ((UInt64)size & MAX_EXTENDED_MEMORY_SIZE_MASK) << memoryDeviceSizeShift;
            }
            else if (rawMemoryDeviceSize != 0xFFFF)
            {
                /*
                 * If bit 15 is 0, then the size is in megabytes; if the bit is 1, then the size is in kilobytes. (if its 1 this is confirmed)
                 */
                memoryDeviceSizeShift = ((rawMemoryDeviceSize & MEGABYTE_OR_KILOBYTE_SIZE_MASK) == 0) ? 20 : 10;
                // The result is in bytes, e.g. raw 0x2000 (bit 15 clear) gives 8192 << 20 =
                // 8589934592 bytes, and raw 0x8200 gives 512 << 10 = 524288 bytes.
                memoryDeviceSizeBytes = ((UInt64)rawMemoryDeviceSize & MAX_MEMORY_SIZE_MASK) << memoryDeviceSizeShift;
            }

            // A raw value of zero yields zero, and so do 0xFFFF (unknown) and 0x7FFF whose
            // extended read fails.
            return memoryDeviceSizeBytes;
        }

        /// <summary>
        /// Returns a 32 bit value containing size of the associated memory device in multiples of 1 megabyte.
        /// </summary>
        /// <returns>associated memory device size</returns>
        private UInt32 GetExtendedSize()
        {
            // This read can throw SmbiosException; GetSize is the only caller shown and it catches
            // that.
            return Smbiostable.GetFieldU32((int)FIELD_OFFSET.MEMORY_DEVICE_EXTENDED_SIZE);
        }

        /// <summary>
        /// Returns the memory device form factor.
        /// </summary>
        /// <returns>memory device form factor</returns>
        public override IMemoryDevice.FORM_FACTOR GetFormFactor()
        {
            // The byte is cast without range checking, so a value the enum does not name still
            // comes back as an unnamed FORM_FACTOR.
            return (IMemoryDevice.FORM_FACTOR)Smbiostable.GetFieldU8((int)FIELD_OFFSET.MEMORY_FORM_FACTOR);
        }

        /// <summary>
        /// Returns the memory device type.
        /// </summary>
        /// <returns>memory device type</returns>
        public override IMemoryDevice.MEMORY_TYPE GetMemoryType()
        {
            return (IMemoryDevice.MEMORY_TYPE)Smbiostable.GetFieldU8((int)FIELD_OFFSET.MEMORY_DEVICE_TYPE);
        }

        /// <summary>
        /// Returns the memory device additional type detail.
        /// </summary>
        /// <returns>additional type detail</returns>
        public override IMemoryDevice.ADDITIONAL_TYPE_DETAIL GetTypeDetail()
        {
            // This field is a 16-bit bit set, and each set bit is carried over to the result
            // separately.
            UInt16 typeDetail = Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_DEVICE_TYPE_DETAIL);
            // UNAVAILABLE is the starting value, so it is returned unchanged when none of bits
            // 1-15 are set.
            IMemoryDevice.ADDITIONAL_TYPE_DETAIL typeDetails = IMemoryDevice.ADDITIONAL_TYPE_DETAIL.UNAVAILABLE;

            // FOR EACH BIT, CHECK IF SET AND ADD TO INFO LIST
            UInt16 mask = 0x0002;
            // Fifteen passes move the mask from 0x0002 up to 0x8000, so only bit 0, which is
            // reserved, is never copied.
            for (int i = 1; i < 16; i++)
            {
                if ((typeDetail & mask) != 0)
                {
                    // The mask value doubles as the enum flag, so each ADDITIONAL_TYPE_DETAIL
                    // member has to share its bit position with the table.
                    typeDetails |= (IMemoryDevice.ADDITIONAL_TYPE_DETAIL)mask;
                }

                mask <<= 1;
            }

            return typeDetails;
        }

        /// <summary>
        /// Returns the associated memory table handle.
        /// </summary>
        /// <returns>associated memory table handle</returns>
        public override UInt16 GetMemoryTableHandle()
        {
            return Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_TABLE_HANDLER);
        }

        /// <summary>
        /// Returns the associated physical memory array handle.
        /// </summary>
        /// <returns>associated physical memory array handle</returns>
        public override UInt16 GetPhysicalMemoryArrayHandle()
        {
            return Smbiostable.GetFieldU16((int)FIELD_OFFSET.PHYSICAL_MEMORY_ARRAY_HANDLE_OFFSET);
        }

        /// <summary>
        /// Returns the memory error information handle.
        /// </summary>
        /// <returns>memory error information handle</returns>
        public override UInt16 GetMemoryErrorInformationHandle()
        {
            return Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_ERROR_INFORMATION_HANDLE_OFFSET);
        }

        /// <summary>
        /// Returns the total width.
        /// </summary>
        /// <returns>total width</returns>
        public override UInt16 GetTotalWidth()
        {
            return Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_TOTAL_WIDTH);
        }

        /// <summary>
        /// Returns the data width.
        /// </summary>
        /// <returns>data width</returns>
        public override UInt16 GetDataWidth()
        {
            return Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_TOTAL_DATA_WIDTH);
        }

        /// <summary>
        /// Returns the device speed.
        /// </summary>
        /// <returns>device speed</returns>
        public override UInt16 GetMemorySpeed()
        {
            return Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_DEVICE_SPEED);
        }

        /// <summary>
        /// Returns the device set.
        /// </summary>
        /// <returns>device set</returns>
        public override Byte GetDeviceSet()
        {
            return Smbiostable.GetFieldU8((int)FIELD_OFFSET.MEMORY_DEVICE_SET);
        }

        /// <summary>
        /// Returns the memory rank.
        /// </summary>
        /// <returns>memory rank</returns>
        public override UInt32 GetMemoryRank()
        {
            // Only the low four bits give the rank, so the upper bits of the byte are dropped,
            // e.g. 0x12 gives 2.
            return (UInt32)(Smbiostable.GetFieldU8((int)FIELD_OFFSET.MEMORY_DEVICE_RANK) & 0xf);
        }

        /// <summary>
        /// Returns the device locator string.
        /// </summary>
        /// <returns>device locator string</returns>
        public override string GetDeviceLocator()
        {
            // This field holds a string index rather than text, and GetFieldString resolves it.
            return Smbiostable.GetFieldString((int)FIELD_OFFSET.MEMORY_DEVICE_LOCATOR);
        }

        /// <summary>
        /// Returns the bank string.
        /// </summary>
        /// <returns>bank string</returns>
        public override string GetBank()
        {
            return Smbiostable.GetFieldString((int)FIELD_OFFSET.MEMORY_DEVICE_BANK);
        }

        /// <summary>
        /// Returns the manufacturer string.
        /// </summary>
        /// <returns>manufacturer string</returns>
        public override string GetMemoryManufactuer()
        {
            return Smbiostable.GetFieldString((int)FIELD_OFFSET.MEMORY_DEVICE_MANUFACTURER);
        }

        /// <summary>
        /// Returns the serial number string.
        /// </summary>
        /// <returns>serial number string</returns>
        public override string GetMemorySerialNumber()
        {
            return Smbiostable.GetFieldString((int)FIELD_OFFSET.MEMORY_DEVICE_SERIAL_NUMBER);
        }

        /// <summary>
        /// Returns the asset tag string.
        /// </summary>
        /// <returns>asset tag string</returns>
        public override string GetMemoryAssetTag()
        {
            return Smbiostable.GetFieldString((int)FIELD_OFFSET.MEMORY_DEVICE_ASSET_TAG);
        }

        /// <summary>
        /// Returns the part number string.
        /// </summary>
        /// <returns>part number string</returns>
        public override string GetMemoryPartNumber()
        {
            return Smbiostable.GetFieldString((int)FIELD_OFFSET.MEMORY_DEVICE_PART_NUMBER);
        }

        /// <summary>
        /// Returns the configured memory speed.
        /// </summary>
        /// <returns>configured memory speed</returns>
        public override UInt16 GetConfiguredMemorySpeed()
        {
            return Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_DEVICE_CONFIGURED_SPEED);
        }

        /// <summary>
        /// Returns the minimum operating voltage.
        /// </summary>
        /// <returns>minimum operating voltage</returns>
        public override UInt16 GetMinimumVoltage()
        {
            return Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_DEVICE_MINIMUM_VOLTAGE);
        }

        /// <summary>
        /// Returns the maximum operative voltage.
        /// </summary>
        /// <returns>maximum operative voltage</returns>
        public override UInt16 GetMaximumVoltage()
        {
            return Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_DEVICE_MAXIMUM_VOLTAGE);
        }

        /// <summary>
        /// Returns the configured memory voltage.
        /// </summary>
        /// <returns>configured memory voltage</returns>
        public override UInt16 GetConfiguredVoltage()
        {
            return Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_DEVICE_CONFIGURED_VOLTAGE);
        }

        /// <summary>
        /// Returns the memory module manufacturer id.
        /// </summary>
        /// <returns>memory module manufacturer id</returns>
        public override UInt16 GetModuleManufacturerId()
        {
            return Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_DEVICE_MODULE_MANUFACTURER_ID);
        }

        /// <summary>
        /// Returns the memory module product id.
        /// </summary>
        /// <returns>memory module product id</returns>
        public override UInt16 GetModuleProductId()
        {
            return Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_DEVICE_MODULE_PRODUCT_ID);
        }

        /// <summary>
        /// Returns the memory subsystem controller manufacturer id.
        /// </summary>
        /// <returns>memory subsystem controller manufacturer id</returns>
        public override UInt16 GetMemorySubsystemControllerManufacturerId()
        {
            return Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_DEVICE_SUBSYSTEM_CONTROLLER_MANUFACTURER_ID);
        }

        /// <summary>
        /// Returns the memory subsystem controller product id.
        /// </summary>
        /// <returns>memory subsystem controller product id</returns>
        public override UInt16 GetMemorySubsystemControllerProductId()
        {
            return Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_DEVICE_SUBSYSTEM_CONTROLLER_PRODUCT_ID);
        }

        /// <summary>
        /// Returns the memory device technology.
        /// </summary>
        /// <returns>memory device technology</returns>
        public override IMemoryDevice.MEMORY_TECHNOLOGY GetMemoryTechnology()
        {
            // Like the other enum getters, this cast passes any byte through unchecked.
            return (IMemoryDevice.MEMORY_TECHNOLOGY)Smbiostable.GetFieldU8((int)FIELD_OFFSET.MEMORY_DEVICE_TECHNOLOGY);
        }

        /// <summary>
        /// Returns the memory operating mode capability.
        /// </summary>
        /// <returns>memory operating mode capability</returns>
        public override UInt16 GetMemoryOperatingModeCapability()
        {
            return Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_DEVICE_OPERATING_MODE_CAPABILITY);
        }

        /// <summary>
        /// Returns the firmware version string.
        /// </summary>
        /// <returns>firmware version string</returns>
        public override string GetFirmwareVersion()
        {
            return Smbiostable.GetFieldString((int)FIELD_OFFSET.MEMORY_DEVICE_FIRMWARE_VERSION);
        }

        /// <summary>
        /// Returns if the memory operating mode capability is Volatie Memory.
        /// </summary>
        /// <returns>if memory operating mode is Volatile memory</returns>
        public override Boolean IsCapabilityVolatileEnabled()
        {
            // Bit 3 of the operating mode capability word.
            return ((Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_DEVICE_OPERATING_MODE_CAPABILITY) & 0x0008) != 0);
        }

        /// <summary>
        /// Returns if the memory operating mode capability is Byte Accesible Memory.
        /// </summary>
        /// <returns>if memory operating mode is Byte Accesible memory</returns>
        public override Boolean IsCapabilityByteAccessibleEnabled()
        {
            // Bit 4 of the operating mode capability word.
            return ((Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_DEVICE_OPERATING_MODE_CAPABILITY) & 0x0010) != 0);
        }

        /// <summary>
        /// Returns if the memory operating mode capability is Block Accesible Memory.
        /// </summary>
        /// <returns>if memory operating mode is Block Accesible memory</returns>
        public override Boolean IsCapabilityBlockAccessibleEnabled()
        {
            // Bit 5 of the operating mode capability word.
            return ((Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_DEVICE_OPERATING_MODE_CAPABILITY) & 0x0020) != 0);
        }

        /// <summary>
        /// Returns the memory device non volatile size in bytes.
        /// </summary>
        /// <returns>non volatile size.</returns>
        public override UInt64 GetNonVolatileSize()
        {
            // Eight bytes are read from 0x34, and the volatile, cache and logical sizes follow at
            // 8-byte steps.
            return Smbiostable.GetFieldU64((int)FIELD_OFFSET.MEMORY_DEVICE_NON_VOLATILE_SIZE);
        }

        /// <summary>
        /// Returns the memory device volatile size in bytes.
        /// </summary>
        /// <returns>volatile size.</returns>
        public override UInt64 GetVolatileSize()
        {
            return Smbiostable.GetFieldU64((int)FIELD_OFFSET.MEMORY_DEVICE_VOLATILE_SIZE);
        }

        /// <summary>
        /// Returns the memory device cache size in bytes.
        /// </summary>
        /// <returns>cache size.</returns>
        public override UInt64 GetCacheSize()
        {
            return Smbiostable.GetFieldU64((int)FIELD_OFFSET.MEMORY_DEVICE_CACHE_SIZE);
        }

        /// <summary>
        /// Returns the memory device logical size in bytes.
        /// </summary>
        /// <returns>logical size.</returns>
        public override UInt64 GetLogicalSize()
        {
            return Smbiostable.GetFieldU64((int)FIELD_OFFSET.MEMORY_DEVICE_LOGICAL_SIZE);
        }
    }
}
