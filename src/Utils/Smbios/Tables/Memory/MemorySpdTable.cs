using System;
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
        /// The SPD data blocks of the table, keyed by their SPD starting offset.
        /// </summary>
        private readonly Dictionary<int, List<byte>> spdDataBlocks = new Dictionary<int, List<byte>>();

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
            Init();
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
        /// Returns the SPD starting offsets of the data blocks, in table order.
        /// </summary>
        /// <returns>SPD starting offsets.</returns>
        public override List<int> GetSpdDataBlockStartingOffsets()
        {
            return new List<int>(spdDataBlocks.Keys);
        }

        /// <summary>
        /// Returns the data block that starts at the given SPD offset, or null if none does.
        /// </summary>
        /// <returns>SPD data block.</returns>
        public override List<byte> GetSpdDataByStartingOffset(int offset)
        {
            List<byte> block;
            return spdDataBlocks.TryGetValue(offset, out block) ? block : null;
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
                    spdDataBlocks.Add(spdDataStartingOffset, spdByteBlock);
                    // The next header starts right after the previous block's data, so each field
                    // of the first header is read at its distance from SPD_DATA_STARTING_OFFSET_1.
                    spdDataStartingOffset           = Smbiostable.GetFieldU16(offsetDataPointer);
                    spdDataLength                   = Smbiostable.GetFieldU8((byte)(offsetDataPointer + FIELD_OFFSET.SPD_DATA_LENGTH_1 - FIELD_OFFSET.SPD_DATA_STARTING_OFFSET_1));
                    contDataPointer = (byte)(offsetDataPointer + FIELD_OFFSET.SPD_DATA_DATA_BLOCK_1 - FIELD_OFFSET.SPD_DATA_STARTING_OFFSET_1);
                    offsetDataPointer = contDataPointer;
                }
            }
        }
    }
}
