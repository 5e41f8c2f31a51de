/*
 * Reads the raw SMBIOS blob once through WMI, parses it into tables and builds memory views over
 * them, serving device lookups from one shared instance. The static constructor passes
 * GetRawSmbiosData into Init on first use of the class, so any exception there reaches callers
 * wrapped in TypeInitializationException.
 */
using System;
using System.Management;
using HPGraphicsAnalytics.Utils.Smbios.Tables.Memory;
using System.Collections.Generic;

namespace HPGraphicsAnalytics.Utils.Smbios
{
    public class Smbios : SmbiosCollection
    {
        private static Smbios smbios;

        static Smbios()
        {
            smbios = new Smbios();
            smbios.Init(GetRawSmbiosData());
        }

        /// <summary>
        /// Parses before building the collection, since the collection reads the parsed tables. A
        /// null smbiosTableOptions keeps every table type, and passing false for
        /// isCreateNewCollection leaves Memory as it was.
        /// </summary>
        public void Init(byte[] smbiosData, List<int> smbiosTableOptions = null, bool isCreateNewCollection = true)
        {
            try
            {
                TryParse(smbiosData, smbiosTableOptions);
                if (isCreateNewCollection)
                {
                    TryCreateCollection();
                }
            }
            catch (SmbiosException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Errors other than SmbiosException are wrapped with INITIALIZE_TABLES_ERROR_CODE,
                // such as the parser's InvalidOperationException on an empty blob.
                throw new SmbiosException(SmbiosStatus.INITIALIZE_TABLES_ERROR_CODE, e);
            }
        }
        /// <summary>
        /// Reades all Smbios raw data from computer.
        /// reader the MSSmBios_RawSMBiosTables class and inits the SmbiosData array.
        /// we should have always only one data inside this class.
        /// </summary>
        /// <returns>SmbiosData array. data with len 0 if doesnt exists</returns>
        private static byte[] GetRawSmbiosData()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\wmi", "SELECT * FROM MSSmBios_RawSMBiosTables");
            ManagementObjectCollection objects = searcher.Get();
            if (objects.Count > 0)
            {
                foreach (ManagementObject obj in objects)
                {
                    var smbiosData = (byte[])(obj["SmBiosData"]);
                    if (smbiosData.Length > 0)
                    {
                        return smbiosData;
                    }
                }
            }
            return new byte[0];
        }

        /// <summary>
        /// index is used only when no device has a non-empty part number, and with an empty device
        /// list the indexer throws.
        /// </summary>
        public static MemoryDevice GetMemoryDevice(int index = 0)
        {
            foreach (var m in smbios.Memory.MemoryDevices)
            {
                if (m.GetMemoryPartNumber().Length > 0)
                {
                    return m;
                }
            }
            return smbios.Memory.MemoryDevices[index];
        }
    }
}
