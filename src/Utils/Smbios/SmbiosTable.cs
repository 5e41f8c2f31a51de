using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace HPGraphicsAnalytics.Utils.Smbios
{
    /// <summary>
    /// One parsed structure: the formatted area of Length bytes, followed by its string set, which
    /// ends in a double null.
    /// </summary>
    class SmbiosTable : ISmbiosTable
    {
        public byte[] TableData { get; set; }
        public ushort Length { get; set; }
        public ushort Handle { get; set; }
        /// <summary>
        /// The type is stored widened from the single byte it was read from.
        /// </summary>
        public ushort TableType { get; set; }
        /// <summary>
        /// Counts the string area including its terminating nulls, so a table with no strings has
        /// 2.
        /// </summary>
        public ushort UnformattedLength { get; set; }
        public List<string> UnformattedStrings { get; set; }

        public SmbiosTable(byte[] table, byte tableType, ushort length, ushort handle, ushort stringsLength)
        {
            TableData = table;
            TableType = tableType;
            Length = length;
            Handle = handle;
            UnformattedLength = stringsLength;
            UnformattedStrings = new List<string>();
            SetUnformattedStrings();
        }

        public int GetTableType()
        {
            return TableType;
        }

        public ushort GetLength()
        {
            return Length;
        }

        public ushort GetHandle()
        {
            return Handle;
        }

        public ushort GetUnformattedLength()
        {
            return UnformattedLength;
        }
        public List<string> GetTextStrings()
        {
            return UnformattedStrings;
        }

        /// <summary>
        /// Byte offsets of the header fields at the start of every structure.
        /// </summary>
        public enum TableHeader
        {
            TABLE_TYPE_OFFSET = 0,
            TABLE_LENGTH_OFFSET = 0x01,
            TABLE_HANDLE_OFFSET = 0x02
        }

        /// <summary>
        /// Field reads are checked against the formatted length, not the buffer length, so they
        /// cannot reach into the string area.
        /// </summary>
        private T GetFieldValue<T>(byte offset, int size, Func<T> getFieldValueFunction) where T : struct
        {
            if (TableData == null)
            {
                throw new SmbiosException(SmbiosStatus.TABLE_NULL_REFERENCE, "TableData was null.");
            }
            // For example, with Length 0x28 a 2-byte read at 0x27 ends at 0x29 and is rejected.
            if ((offset + size) > Length)
            {
                throw new SmbiosException(SmbiosStatus.OFFSET_OUT_OF_BOUNDS, "offset was outside the bounds of the table.");
            }
            return getFieldValueFunction.Invoke();
        }

        /// <summary>
        /// Gets a byte from the given offset.
        ///  throws exception if offset is out of bounds.
        /// </summary>
        /// <param name="offset">offset to get byte.</param>
        /// <returns>byte at offset.</returns>
        public byte GetFieldU8(byte offset)
        {
            return GetFieldValue(offset, 1, () => TableData.ElementAt(offset));
        }

        /// <summary>
        /// Extracts a 2 byte field in little-endian order.
        /// </summary>
        /// <param name="offset">offset of smbios struct.</param>
        /// <returns>ushort result</returns>
        public ushort GetFieldU16(byte offset)
        {
            return GetFieldValue(offset, 2, () => BitConverter.ToUInt16(TableData, offset));
        }

        /// <summary>
        /// Extracts a 4 byte field in little-endian order.
        /// </summary>
        /// <param name="offset">offset of smbios struct.</param>
        /// <returns>unit result</returns>
        public uint GetFieldU32(byte offset)
        {
            return GetFieldValue(offset, 4, () => BitConverter.ToUInt32(TableData, offset));
        }

        /// <summary>
        /// Extracts a 8 byte field in little-endian order
        /// </summary>
        /// <param name="offset">offset of smbios struct.</param>
        /// <returns>ulong result</returns>
        public ulong GetFieldU64(byte offset)
        {
            return GetFieldValue(offset, 8, () => BitConverter.ToUInt64(TableData, offset));
        }

        /// <summary>
        /// Extracts the text strings from an SMBIOS table.
        ///  SMBIOS refers to strings in tables with a byte value.
        ///  This byte contains the 1-indexed number of which string to extract.
        /// </summary>
        /// <param name="offset">offset of smbios struct.</param>
        /// <returns>string result</returns>
        public string GetFieldString(byte offset)
        {
            string retStr = string.Empty;
            var stringNumber = GetFieldU8(offset);
            // A string number of 0 means no string is given, so an empty string is returned.
            if ((UnformattedStrings.Count == 0) || (stringNumber == 0))
            {
                return retStr;
            }
            try
            {
                // String numbers start at 1; a number past the end of the list gives an empty
                // string instead of an error.
                retStr = UnformattedStrings.ElementAt(stringNumber - 1);
            }
            catch (Exception)
            {
                retStr = string.Empty;
                return retStr;
            }
            return retStr;
        }
        /// <summary>
        /// Gets a list with 1 byte values form of an SMBIOS table.
        ///  throws exception if offset + count is out of bounds.
        /// </summary>
        /// <param name="offset">offset in SMBIOS table.</param>
        /// <param name="count">count of bytes.</param>
        /// <returns>list of bytes.</returns>
        public List<byte> GetFieldBytes(byte offset, int count)
        {
            if (TableData == null)
            {
                throw new SmbiosException(SmbiosStatus.TABLE_NULL_REFERENCE, "TableData was null.");
            }
            if ((offset + count) > Length)
            {
                throw new SmbiosException(SmbiosStatus.OFFSET_OUT_OF_BOUNDS, "offset was outside the bounds of the table.");
            }
            // The bounds check above keeps the segment within the formatted area.
            List<byte> field = new ArraySegment<byte>(TableData, offset, count).ToList();
            return field;
        }

        /// <summary>
        /// Extracts a 2 byte field in little-endian order from an SMBIOS table.
        /// </summary>
        /// <param name="offset">smbios struct offset</param>
        /// <param name="count">count of values</param>
        /// <returns>list of ushort</returns>
        public List<ushort> GetListU16(byte offset, int count)
        {
            List<ushort> result = new List<ushort>();

            // Each pass reads 2 bytes and moves on; the byte offset can wrap past 255 if count is
            // large.
            for (int i = 0; i < count; i++)
            {
                // Every element is bounds-checked on its own, so a list that runs past Length
                // throws partway through.
                ushort value = GetFieldValue(offset, 2, () => BitConverter.ToUInt16(TableData, offset));
                result.Add(value);
                offset += 2;
            }
            return result;
        }

        /// <summary>
        /// Get an SMBIOS table's unformatted parts and adds them to the UnformattedStrings List.
        /// In the spec it is mentioned in the second part of the table,
        /// which is where the text strings and double-null are placed.
        /// </summary>
        private void SetUnformattedStrings()
        {
            // A length of 2 or less is only the double null, so there are no strings; a list that
            // is already filled is not added to again.
            if (TableData == null || UnformattedLength <= 2 || UnformattedStrings.Count > 0)
            {
                return;
            }
            StringBuilder stringBuilder = new StringBuilder();

            // Begins right after the formatted area and scans to the end of the copied buffer.
            for (int i = Length; i < TableData.Length; i++)
            {
                byte value = TableData[i];
                // Only a null that ends a non-empty run closes a string; other nulls fall through
                // to the else branch.
                if (value == 0 && stringBuilder.Length > 0)
                {
                    UnformattedStrings.Add(stringBuilder.ToString());
                    stringBuilder.Clear();
                }
                else
                {
                    // Each byte becomes one character, so text is read one byte per character with
                    // no decoding.
                    stringBuilder.Append(Convert.ToChar(value));
                }
            }
        }
        public List<byte> GetUnformattedData()
        {
            // Returns the string area, including its terminating nulls.
            return new ArraySegment<byte>(TableData, Length, UnformattedLength).ToList();
        }
    }
}
