/*
 * Declares access to SPD data blocks tied to one memory device handle, keyed by the starting
 * offsets that GetSpdDataBlockStartingOffsets lists.
 */
using System.Collections.Generic;

namespace HPGraphicsAnalytics.Utils.Smbios.Tables.Memory
{
    public abstract class IMemorySpd
    {
        public abstract ushort GetMemoryDeviceHandle();

        public abstract List<int> GetSpdDataBlockStartingOffsets();

        public abstract List<byte> GetSpdDataByStartingOffset(int offset);
    }
}
