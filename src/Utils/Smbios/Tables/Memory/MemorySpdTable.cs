using System;
using System.Collections.Generic;
using System.Collections.Generic;

namespace HPGraphicsAnalytics.Utils.Smbios.Tables.Memory
{
    /// <summary>
    /// Reads a firmware table that ties SPD data blocks to the memory device they belong to through
    /// a handle.
    /// </summary>
    public class MemorySpdTable: IMemorySpd
    {
        /// <summary>
        /// Get Smbios table handler.
        /// </summary>
        protected ISmbiosTable Smbiostable { get; private set; }

        /// <summary>
        /// Offsets of the fields contained in the SMBIOS table.
        /// </summary>
        public enum FIELD_OFFSET
        {
            /// <summary>
            /// The length byte bounds the walk over blocks in Init.
            /// </summary>
            SPD_TABLE_LENGTH             = 0x01,
            MEMORY_DEVICE_HANDLE         = 0x04,
            SPD_DATA_STARTING_OFFSET_1   = 0x06,
            SPD_DATA_LENGTH_1            = 0x08,
            /// <summary>
            /// Each block header holds a 16-bit start offset and an 8-bit length, and the block's
            /// bytes follow at 0x09.
            /// </summary>
            SPD_DATA_DATA_BLOCK_1        = 0x09
        }

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pSmbiosTable">Smbios table handler.</param>
        public MemorySpdTable(ISmbiosTable pSmbiosTable)
        {
            Smbiostable = pSmbiosTable;
        }

        #endregion

        /// <summary>
        /// Returns identifier of the memory device structure associated with this SPD table.
        /// </summary>
        /// <returns>memory device structure identifier.</returns>
        public override ushort GetMemoryDeviceHandle()
        {
            return Smbiostable.GetFieldU16((int)FIELD_OFFSET.MEMORY_DEVICE_HANDLE);
        }

        /// <summary>
        /// Initialize memory SPD table.
        /// </summary>
        private void Init()
        {
            // Without a table handler nothing is read.
            if (Smbiostable != null)
            {
                UInt16 spdDataStartingOffset    = 0;
                byte spdDataLength              = 0;
                byte contDataPointer            = (byte)FIELD_OFFSET.SPD_DATA_DATA_BLOCK_1;
                byte offsetDataPointer          = contDataPointer;
                byte tableLength                = Smbiostable.GetFieldU8((int)FIELD_OFFSET.SPD_TABLE_LENGTH);
                spdDataStartingOffset           = Smbiostable.GetFieldU16((int)FIELD_OFFSET.SPD_DATA_STARTING_OFFSET_1);
                spdDataLength                   = Smbiostable.GetFieldU8((int)FIELD_OFFSET.SPD_DATA_LENGTH_1);
                byte storedRawData              = 0;
                Dictionary<int, List<byte>> spdDataBlocks = new Dictionary<int, List<byte>>();

                // Block headers are read one after another until the pointer reaches the table
                // length.
                while (offsetDataPointer < tableLength)
                {
                    List<byte> spdByteBlock = new List<byte>();
                    int i = 0;
                    // A block length of zero adds an empty list without moving the pointer, so the
                    // loop then relies on the next header's fields to advance.
                    while (i < spdDataLength) {                        
                        // Table offsets are cast to byte, so they wrap above 255.
                        storedRawData = Smbiostable.GetFieldU8((byte)(contDataPointer + i));
                        spdByteBlock.Add(storedRawData);
                        i++;
                        offsetDataPointer++;
                    }

                    // Blocks are keyed by SPD starting offset, and Dictionary.Add throws if two
                    // blocks share the same starting offset.
                    spdDataBlocks.Add((int)spdDataStartingOffset, spdByteBlock);
                    // The next header starts right after the previous block's data; the "+ 0x08 -
                    // 0x06" and "+ 0x09 - 0x06" steps shift the first header's field offsets down
                    // to that position.
                    spdDataStartingOffset           = Smbiostable.GetFieldU16((byte)(offsetDataPointer + 0x06 - 0x06));
                    spdDataLength                   = Smbiostable.GetFieldU8((byte)(offsetDataPointer + 0x08 - 0x06));
                    contDataPointer = (byte)(offsetDataPointer + 0x09 - 0x06);
                    offsetDataPointer = contDataPointer;
                }
            }
        }
    }
}
