/*
 * Splits a raw SMBIOS blob into one SmbiosTable per structure, walking the header, the formatted
 * area and the double-null-terminated string set in turn, and optionally keeps only the listed
 * type codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HPGraphicsAnalytics.Utils.Smbios
{
    static class SmbiosTablesParser
    {
        private const int TerminatorSize = 2; //size of a double null;
        public static List<ISmbiosTable> TryParse(byte[] smbiosRawData, List<int> smbiosTableOptions = null)
        {
            if (smbiosRawData == null || smbiosRawData.Length == 0)
            {
                throw new InvalidOperationException();
            }
            List<ISmbiosTable> smbiosDataTables = new List<ISmbiosTable>();
            int loopEnd = smbiosRawData.Length;
            // Last index where a two-byte read still fits in the blob.
            int stringStart = loopEnd - TerminatorSize;
            int formattedEnd = 0;
            int stringEnd = 0;
            int i = 0;
            ushort type = 0, length = 0, handle = 0;
            for (; i < loopEnd; i = stringEnd)
            {
                type = smbiosRawData[i];
                length = smbiosRawData[i + 1];
                handle = BitConverter.ToUInt16(smbiosRawData, i + 2);
                // Example: a structure at i=0 with length 0x18 followed by 'A',0,0 finds the zero
                // word at 25, so stringEnd is 27, stringLength is 3 and the next structure starts
                // at 27; with no strings, the zeros at 24 and 25 give stringLength 2.
                formattedEnd = i + length;
                //Find the end of the strings at the end of the Smbios Table.
                for (stringEnd = formattedEnd; stringEnd <= stringStart; stringEnd++)
                {
                    if (BitConverter.ToUInt16(smbiosRawData, stringEnd) == 0)
                    {
                        stringEnd += TerminatorSize;
                        break;
                    }
                }

                // Filtering comes after the string scan so that skipped structures still advance
                // i.
                if (smbiosTableOptions != null && !smbiosTableOptions.Contains(type))
                {
                    continue;
                }
                int stringLength = stringEnd - formattedEnd;
                int tableSize = length + stringLength;
                byte[] tableData = new byte[tableSize];
                Array.ConstrainedCopy(smbiosRawData, i, tableData, 0, tableSize);
                SmbiosTable table = new SmbiosTable(tableData, (byte)type, length, handle, (ushort)stringLength);
                smbiosDataTables.Add(table);
            }
            // A filter that matches nothing also ends here with EMPTY_TABLES.
            if (!smbiosDataTables.Any())
            {
                throw new SmbiosException(SmbiosStatus.EMPTY_TABLES);
            }
            return smbiosDataTables;
        }
    }
}
