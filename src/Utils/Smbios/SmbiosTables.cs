using System.Collections.Generic;
using System.Linq;

namespace HPGraphicsAnalytics.Utils.Smbios
{
    /// <summary>
    /// Holds the flat list of parsed structures; it is null until TryParse has run.
    /// </summary>
    public class SmbiosTables
    {
        public List<ISmbiosTable> SmbiosDataTables { get; private set; }
        /// <summary>
        /// Parses the raw SMBIOS blob into SmbiosDataTables.
        /// </summary>
        /// <param name="smbiosRawData">SMBIOS Table blob to parse.</param>
        public void TryParse(byte[] smbiosRawData, List<int> smbiosTableOptions = null)
        {
            // A null options list keeps every table type; otherwise only the listed types are
            // kept.
            SmbiosDataTables = SmbiosTablesParser.TryParse(smbiosRawData, smbiosTableOptions);
        }

        /// <summary>
        /// Takes a SmbiosTables object and searches for a Smbios table that is of a certain type.
        /// </summary>
        /// <param name="smtype">SMBIOS Table type of the requested table (TableType enum).</param>
        /// <returns>List of all requested Smbios Tables, empty if not found.</returns>
        public List<ISmbiosTable> GetSmbiosTablesByType(int smtype)
        {
            // Throws if called before TryParse, because the list is still null then.
            return SmbiosDataTables.Where(p => p.GetTableType() == smtype).ToList();
        }
    }
}
