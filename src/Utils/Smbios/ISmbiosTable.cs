/*
 * Declares read access to one SMBIOS structure: header values, typed fields at byte offsets, text
 * strings and raw unformatted bytes.
 */
using System.Collections.Generic;

namespace HPGraphicsAnalytics.Utils.Smbios {
  public interface ISmbiosTable {
    int GetTableType();
    ushort GetLength();
    ushort GetHandle();
    ushort GetUnformattedLength();
    /// <summary>
    /// Offsets are bytes, so typed fields can be addressed only within the first 256 bytes.
    /// </summary>
    byte GetFieldU8(byte offset);
    ushort GetFieldU16(byte offset);
    uint GetFieldU32(byte offset);
    ulong GetFieldU64(byte offset);
    string GetFieldString(byte offset);
    List<byte> GetFieldBytes(byte offset, int count = 0);
    List<ushort> GetListU16(byte offset, int count = 0);
    List<string> GetTextStrings();
    List<byte> GetUnformattedData();
  }
}
