using System.Collections.Generic;

namespace HPGraphicsAnalytics.Utils.Smbios.Tables.Memory
{
    /// <summary>
    /// Holds the memory views built from the parsed tables; both lists are kept in table order.
    /// </summary>
    public class MemoryCollection
    {
        public List<MemoryError> MemoryErrors { get; private set; }

        public List<MemoryDevice> MemoryDevices { get; private set; }


        /// <summary>
        /// pass the table in case we need to add additional init logic
        /// </summary>
        public MemoryCollection(List<MemoryError> memoryErrors, List<MemoryDevice> memoryDevices)
        {
            // The lists are stored as given, without being copied, so changes made by the caller
            // show here.
            MemoryErrors = memoryErrors;
            MemoryDevices = memoryDevices;
        }
    }
}
