/*
 * Turns the parsed SMBIOS tables into a MemoryCollection of typed memory error and memory device
 * views.
 */
using HPGraphicsAnalytics.Utils.Smbios.Tables.Memory;

namespace HPGraphicsAnalytics.Utils.Smbios
{
    public class SmbiosCollection : SmbiosTables
    {
        public MemoryCollection Memory { get; set; }

        /// <summary>
        /// Tries to create all supported tables from SmbiosDataTables.
        /// </summary>
        public void TryCreateCollection()
        {
            Memory = CreateNewMemoryCollection();
        }

        public MemoryCollection CreateNewMemoryCollection()
        {
            // Each list keeps parse order, and calling TryCreateCollection again replaces Memory
            // with fresh views over the current tables.
            return new MemoryCollection(
                SmbiosCollectionBuilder.Create<MemoryError>(GetSmbiosTablesByType((int)SmbiosTableType.MEMORY_ERROR_INFO_64BIT_TYPE)),
                SmbiosCollectionBuilder.Create<MemoryDevice>(GetSmbiosTablesByType((int)SmbiosTableType.MEMORY_DEVICE_TYPE)));
        }
    }
}
