using System;

namespace HPGraphicsAnalytics.Utils.Smbios.Tables.Memory
{
    /// <summary>
    /// Type 33 - 64-bit Memory Error Information.
    /// Identifes a device's detected error type and the status of the error detection procedures.
    /// </summary>
    public class MemoryError : IMemoryError
    {
        /// <summary>
        /// Get Smbios table handler.
        /// </summary>
        protected ISmbiosTable Smbiostable { get; private set; }

        /// <summary>
        /// Offsets of the fields contained in the SMBIOS table.
        /// </summary>
        private enum FIELD_OFFSET
        {
            /// <summary>
            /// Offsets 0x02 and 0x03 hold the structure handle, which this class never reads.
            /// </summary>
            MEMORY_ERROR_TYPE_OFFSET        = 0x04,
            MEMORY_ERROR_GRANULARITY_OFFSET = 0x05,
            MEMORY_ERROR_OPERATION_OFFSET   = 0x06,
            MEMORY_VENDOR_SYNDROME_OFFSET   = 0x07,
            /// <summary>
            /// The 32-bit vendor syndrome at 0x07 takes four bytes, so this field starts at 0x0B.
            /// </summary>
            MEMORY_ARRAY_ERROR_ADDRESS_OFFSET = 0x0B,
            /// <summary>
            /// Each error address is eight bytes wide: 0x0B + 8 = 0x13 and 0x13 + 8 = 0x1B.
            /// </summary>
            MEMORY_DEVICE_ERROR_ADDRESS     = 0x13,
            MEMORY_ERROR_RESOLUTION         = 0x1B
        }

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pSmbiosTable">Smbios table handler.</param>
        public MemoryError(ISmbiosTable pSmbiosTable)
        {
            Smbiostable = pSmbiosTable;
        }       

        #endregion

        /// <summary>
        /// Returns the memory error type.
        /// </summary>
        /// <returns>memory error type.</returns>
        public override IMemoryError.MEMORY_ERROR_TYPE GetMemoryErrorType()
        {
            // The byte is cast without range checking, so an unnamed value is returned as is.
            return (IMemoryError.MEMORY_ERROR_TYPE)Smbiostable.GetFieldU8((int)FIELD_OFFSET.MEMORY_ERROR_TYPE_OFFSET);
        }

        /// <summary>
        /// Returns the memory error granularity.
        /// </summary>
        /// <returns>memory error granularity.</returns>
        public override IMemoryError.MEMORY_ERROR_GRANULARITY GetMemoryErrorGranularity()
        {
            return (IMemoryError.MEMORY_ERROR_GRANULARITY)Smbiostable.GetFieldU8((int)FIELD_OFFSET.MEMORY_ERROR_GRANULARITY_OFFSET);
        }

        /// <summary>
        /// Returns the memory error operation.
        /// </summary>
        /// <returns>memory error operation.</returns>
        public override IMemoryError.MEMORY_ERROR_OPERATION GetMemoryErrorOperation()
        {
            return (IMemoryError.MEMORY_ERROR_OPERATION)Smbiostable.GetFieldU8((int)FIELD_OFFSET.MEMORY_ERROR_OPERATION_OFFSET);
        }

        /// <summary>
        /// Returns the vendor syndrome.
        /// </summary>
        /// <returns>vendor syndrome</returns>
        public override UInt32 GetVendorSyndrome()
        {
            return Smbiostable.GetFieldU32((int)FIELD_OFFSET.MEMORY_VENDOR_SYNDROME_OFFSET);
        }

        /// <summary>
        /// Returns the memory array error address.
        /// </summary>
        /// <returns>memory array error address</returns>
        public override UInt64 GetMemoryArrayErrorAddress()
        {
            // Eight bytes are read here: the 64-bit structure holds the address as a QWORD.
            return Smbiostable.GetFieldU64((int)FIELD_OFFSET.MEMORY_ARRAY_ERROR_ADDRESS_OFFSET);
        }

        /// <summary>
        /// Returns the device error address.
        /// </summary>
        /// <returns>device error address</returns>
        public override UInt64 GetDeviceErrorAddress()
        {
            return Smbiostable.GetFieldU64((int)FIELD_OFFSET.MEMORY_DEVICE_ERROR_ADDRESS);
        }

        /// <summary>
        /// Returns the error resolution.
        /// </summary>
        /// <returns>error resolution</returns>
        public override UInt32 GetErrorResolution()
        {
            // This is a four-byte read at 0x1B, directly after the device error address.
            return Smbiostable.GetFieldU32((int)FIELD_OFFSET.MEMORY_ERROR_RESOLUTION);
        }
    }
}
