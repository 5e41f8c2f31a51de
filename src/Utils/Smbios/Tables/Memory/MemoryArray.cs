/*
 * Reads physical memory array fields from one parsed SMBIOS table at fixed byte offsets. It casts
 * one-byte codes to the IMemoryArray enums and returns wider fields as integers through the
 * table's GetFieldU readers.
 */
namespace HPGraphicsAnalytics.Utils.Smbios.Tables.Memory
{
    public class MemoryArray :IMemoryArray
    {
        /// <summary>
        /// Offsets count from the start of the structure, so the 4-byte header (type, length,
        /// handle) sits before 0x04. Field widths follow from the gaps: capacity 0x07 to 0x0A,
        /// error handle 0x0B to 0x0C, device count 0x0D to 0x0E, extended capacity 0x0F to 0x16.
        /// </summary>
        private enum FIELD_OFFSET
        {
            PHYSICAL_MEMORY_ARRAY_LOCATION_OFFSET = 0x04,
            PHYSICAL_MEMORY_ARRAY_USAGE_OFFSET = 0x05,
            PHYSICAL_MEMORY_ARRAY_ERROR_CORRECTION_OFFSET = 0x06,
            PHYSICAL_MEMORY_ARRAY_MAXIMUM_CAPACITY_OFFSET = 0x07,
            PHYSICAL_MEMORY_ARRAY_ERROR_INFORMATION_HANDLE_OFFSET = 0x0B,
            PHYSICAL_MEMORY_ARRAY_NUMBER_OF_MEMORY_DEVICES_OFFSET = 0x0D,
            PHYSICAL_MEMORY_ARRAY_EXTENDED_MAXIMUM_CAPACITY_OFFSET = 0x0F
        }

        protected ISmbiosTable Smbiostable { get; private set; }

        /// <summary>
        /// Nothing is read here; each getter reads on call, so bounds errors appear only when a
        /// field is asked for.
        /// </summary>
        public MemoryArray(ISmbiosTable pSmbiosTable)
        {
            Smbiostable = pSmbiosTable;
        }

        ///// <summary>
        ///// gets the location of the system memory array. 
        ///// </summary>
        ///// <returns></returns>
        public override IMemoryArray.PHYSICAL_MEMORY_ARRAY_LOCATION GetPhysicalMemoryArrayLocation()
        {
            // A byte outside the enum's codes still casts without error and comes back as an
            // unnamed value.
            return (IMemoryArray.PHYSICAL_MEMORY_ARRAY_LOCATION)Smbiostable.GetFieldU8((byte)FIELD_OFFSET.PHYSICAL_MEMORY_ARRAY_LOCATION_OFFSET);
        }

        ///// <summary>
        ///// Gets the memory array usage
        ///// </summary>
        ///// <returns></returns>
        public override IMemoryArray.PHYSICAL_MEMORY_ARRAY_USAGE GetPhysicalMemoryArrayUsage()
        {
            return (IMemoryArray.PHYSICAL_MEMORY_ARRAY_USAGE)Smbiostable.GetFieldU8((byte)FIELD_OFFSET.PHYSICAL_MEMORY_ARRAY_USAGE_OFFSET);
        }

        ///// <summary>
        ///// Gets the memory error correction type
        ///// </summary>
        ///// <returns></returns>
        public override IMemoryArray.PHYSICAL_MEMORY_ARRAY_ERROR_CORRECTION_TYPE GetPhysicalMemoryArrayErrorCorrectionCode()
        {
            return (IMemoryArray.PHYSICAL_MEMORY_ARRAY_ERROR_CORRECTION_TYPE)Smbiostable.GetFieldU8((byte)FIELD_OFFSET.PHYSICAL_MEMORY_ARRAY_ERROR_CORRECTION_OFFSET);
        }

        ///// <summary>
        ///// Gets the maximum memory capacity
        ///// </summary>
        ///// <returns></returns>
        public override uint GetPhysicalMemoryMaximumCapacity()
        {
            // Reads four bytes from 0x07, and with Length below 0x0B the SmbiosTable reader throws
            // OFFSET_OUT_OF_BOUNDS.
            return Smbiostable.GetFieldU32((byte)FIELD_OFFSET.PHYSICAL_MEMORY_ARRAY_MAXIMUM_CAPACITY_OFFSET);
        }

        ///// <summary>
        ///// Gets the error information handle
        ///// </summary>
        ///// <returns></returns>
        public override ushort GetPhysicalMemoryArrayErrorInformationHandle()
        {
            return Smbiostable.GetFieldU16((byte)FIELD_OFFSET.PHYSICAL_MEMORY_ARRAY_ERROR_INFORMATION_HANDLE_OFFSET);
        }

        ///// <summary>
        ///// Gets the Managed memory array devices
        ///// </summary>
        ///// <returns></returns>
        public override ushort GetPhysicalMemoryArrayMemoryDevicesCount()
        {
            return Smbiostable.GetFieldU16((byte)FIELD_OFFSET.PHYSICAL_MEMORY_ARRAY_NUMBER_OF_MEMORY_DEVICES_OFFSET);
        }

        public override ulong GetPhysicalMemoryArrayExtendedMaximumCapacity()
        {
            // With the SmbiosTable reader this needs a Length of at least 0x17: for a structure of
            // length 0x0F, 0x0F + 8 = 0x17 exceeds 0x0F and OFFSET_OUT_OF_BOUNDS is thrown.
            return Smbiostable.GetFieldU64((byte)FIELD_OFFSET.PHYSICAL_MEMORY_ARRAY_EXTENDED_MAXIMUM_CAPACITY_OFFSET);
        }
    }
}
