/*
 * Reads system and graphics-adapter facts from WMI, one WQL query per public method through
 * RunWMIQuery, against Win32_VideoController, Win32_PnPSignedDriver or Win32_Bios. Device names
 * are matched as LIKE substrings after EscapeWqlValue, so one call can see several adapters. The
 * optional validateDeviceId is compared with four characters cut at offset 17 of a PCI id, and
 * busId with the third space-separated word of Location. In several methods the last accepted row
 * supplies the result, while a device id mismatch returns null or a sentinel such as -1 or an
 * empty string. No state is kept between calls.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using System;
using System.Globalization;
using System.Management;
using System.Text.RegularExpressions;

namespace HPGraphicsAnalytics.Utils
{
    internal class WMI
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(WMI));

        /// <summary>
        /// Names for Win32_VideoController Availability codes; numbering starts at 1 and rises by
        /// one, so Other is 1, RunningFullPower is 3 and Quiesced is 21.
        /// </summary>
        public enum GPUStatus
        {
            Other = 1,
            Unknown,
            RunningFullPower,
            Warning,
            InTest,
            NotApplicable,
            PowerOff,
            OffLine,
            OffDuty,
            Degraded,
            NotInstalled,
            InstallError,
            PowerSave_Unknown,
            PowerSave_LowPowerMode,
            PowerSave_Standby,
            PowerCycle,
            PowerSave_Warning,
            Paused,
            NotReady,
            NotConfigured,
            Quiesced
        };

        #region WMI_Queries
        /// <summary>
        /// Execute WMI querry and returns result collection
        /// </summary>
        /// <param name="queryString">SQL queryString to be executed. ex.: "SELECT * FROM Win32_PhysicalMemory"</param>
        /// <returns> WMI query result collection</returns>
        internal static ManagementObjectCollection RunWMIQuery(string queryString)
        {
            // The collection is returned as is; callers read Count and enumerate it, which runs
            // the query.
            ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(new SelectQuery(queryString));
            return objSearcher.Get();
        }

        /// <summary>
        /// Escapes a value to be placed inside a quoted WQL string literal
        /// </summary>
        /// <param name="value">Value to escape</param>
        /// <returns>Escaped value</returns>
        private static string EscapeWqlValue(string value)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again: a'b\c becomes a\'b\\c. A null comes back null, and
            // string.Format then renders it as empty, making LIKE '%%' match every row.
            return value == null ? value : value.Replace(@"\", @"\\").Replace("'", @"\'");
        }

        #region System WMI Queries
        /// <summary>
        /// Get PC serial number
        /// </summary>
        /// <returns>PC Serial Number</returns>
        public static string GetSerialNumber()
        {
            // Only the first BIOS row is read, because the loop returns on its first pass.
            ManagementObjectCollection resultCollection = RunWMIQuery("SELECT SerialNumber FROM Win32_Bios");
            if (resultCollection.Count > 0)
            {
                try
                {
                    foreach (ManagementObject obj in resultCollection)
                    {
                        // A null SerialNumber makes ToString throw; the catch logs it and the
                        // method falls through to an empty string.
                        string serial = obj["SerialNumber"].ToString();
                        LOG.Debug("GetSerialNumber: Success.");
                        return serial;
                    }
                }
                catch (Exception ex)
                {
                    LOG.Warn("Could not get serial number from BIOS.");
                    LOG.Debug("Cause: " + ex.Message + ".");
                }
            }
            return string.Empty;
        }
        #endregion System WMI Queries

        #region Graphics Driver WMI Queries
        /// <summary>
        /// Get Graphics Driver version
        /// </summary>
        /// <param name="deviceName">Graphics device name. ex.: 'Intel(R) Graphics'</param>
        /// <param name="validateDeviceId">device id is used to validate</param>
        /// <returns>Graphics Driver version</returns>
        public static string GetDriverVersion(string deviceName, string validateDeviceId = "", string busId = "")
        {
            // The name is a LIKE substring match, so several display drivers can come back and are
            // filtered row by row below.
            ManagementObjectCollection resultCollection = WMI.RunWMIQuery(string.Format("SELECT DriverVersion, DeviceId, Location FROM Win32_PnPSignedDriver WHERE DeviceClass = 'DISPLAY' AND DeviceName LIKE '%{0}%'", EscapeWqlValue(deviceName)));
            if (resultCollection.Count >= 1)
            {
                string driverVersion = string.Empty;
                string deviceId = string.Empty;
                string busIdFromSignedDriver = string.Empty;
                foreach (ManagementObject obj in resultCollection)
                {
                    // Location reads like "PCI bus 1, device 0, function 0"; the third word is
                    // "1," and removing the comma leaves "1" to compare with busId.
                    busIdFromSignedDriver = obj["Location"].ToString().Split(' ')[2].Replace(",", "");
                    // An empty busId accepts every row, and each accepted row overwrites
                    // driverVersion, so the last one wins.
                    if (busId == "" || busId.Equals(busIdFromSignedDriver))
                    {
                        // For an id like "PCI\VEN_1234&DEV_ABCD&..." offset 17 gives "ABCD". A
                        // mismatch on any accepted row returns null at once, which callers can
                        // tell apart from the empty string returned when there are no rows.
                        deviceId = obj["DeviceId"].ToString().Substring(17, 4);
                        if (validateDeviceId != "" && !validateDeviceId.Equals(deviceId))
                        {
                            return null;
                        }

                        driverVersion = obj["DriverVersion"].ToString();
                    }
                }
                LOG.Debug("GetDriverVersion: Success");
                // Empty when rows were found but none passed the busId filter.
                return driverVersion;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the frame buffer memory
        /// </summary>
        /// <param name="deviceName">Graphics device name. ex: 'Intel(R) Graphics'</param>
        /// <returns>Graphics memory size in MB</returns>
        public static int? GetMemorySize(string deviceName, string validateDeviceId = "")
        {
            ManagementObjectCollection resultCollection = RunWMIQuery(string.Format("SELECT AdapterRAM, PNPDeviceID FROM Win32_VideoController WHERE Name LIKE '%{0}%'", EscapeWqlValue(deviceName)));
            if (resultCollection.Count > 0)
            {
                // Converts bytes to MB by integer division: 4294967296 bytes gives 4096.
                int unitDiv = 1024 * 1024; //Convert from Byte to MB
                long adapterRAM = 0L;
                int memorySize = 0;
                string deviceId = string.Empty;
                foreach (ManagementObject mo in resultCollection)
                {
                    deviceId = mo["PNPDeviceID"].ToString().Substring(17, 4);
                    // Any matched row whose device id differs ends the whole call with null, even
                    // if an earlier row fit.
                    if (validateDeviceId != "" && !validateDeviceId.Equals(deviceId))
                        return null;

                    adapterRAM = long.Parse(mo["AdapterRAM"].ToString());
                    // A zero AdapterRAM keeps the previous value, so the result comes from the
                    // last row with positive RAM, or 0 if none has any.
                    if (adapterRAM > 0)
                        memorySize = (int)(adapterRAM / unitDiv);
                }
                LOG.Debug("GetMemorySize: Success");
                return memorySize;
            }
            // null means no matching rows, whereas 0 above means rows existed but reported no
            // memory.
            return null;
        }

        /// <summary>
        /// Get Graphics Driver release date
        /// </summary>
        /// <param name="deviceName">Graphics device name. ex.: 'Intel(R) Graphics'</param>
        /// <returns>Graphics Driver release date</returns>
        public static DateTime? GetDriverReleaseDate(string deviceName, string validateDeviceId = "", string busId = "")
        {
            ManagementObjectCollection resultCollection = RunWMIQuery(string.Format("SELECT DriverDate, DeviceId, Location FROM Win32_PnPSignedDriver WHERE DeviceClass = 'DISPLAY' AND DeviceName LIKE '%{0}%'", EscapeWqlValue(deviceName)));
            if (resultCollection.Count >= 1)
            {
                string deviceId = string.Empty;
                string driverDate = string.Empty;
                string busIdFromSignedDriver = string.Empty;
                foreach (ManagementObject obj in resultCollection)
                {
                    busIdFromSignedDriver = obj["Location"].ToString().Split(' ')[2].Replace(",", "");
                    if (busId == "" || busId.Equals(busIdFromSignedDriver))
                    {
                        deviceId = obj["DeviceId"].ToString().Substring(17, 4);
                        // DriverDate is a CIM datetime such as yyyymmddHHMMSS.mmmmmm plus an
                        // offset; the part before '.' leaves the 14 digits that ParseExact
                        // expects.
                        driverDate = obj["DriverDate"].ToString().Split('.')[0];
                    }

                }
                // Unlike GetDriverVersion, the device id is checked once after the loop, against
                // the last accepted row only; if no row passed the busId filter, deviceId is empty
                // and any non-empty validateDeviceId returns null.
                if (validateDeviceId != "" && !validateDeviceId.Equals(deviceId))
                {
                    return null;
                }

                try
                {
                    // An empty driverDate, left when no row was accepted, fails here with
                    // FormatException and yields null.
                    DateTime dt = DateTime.ParseExact(driverDate, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                    LOG.Debug("GetDriverReleaseDate: Success");
                    return dt;
                }
                catch (FormatException ex)
                {
                    LOG.Debug("Not possible to parse Datetime: " + ex);
                    return null;
                }
            }
            return null;
        }
        #endregion Graphics Driver WMI Queries

        #region Display WMI Queries
        /// <summary>
        /// Gets screen resolution
        /// </summary>
        /// <param name="deviceName">Graphics device name. ex.: 'Intel(R) Graphics'</param>
        /// <returns>String representing screen resolution</returns>
        public static string GetCurrentResolution(string deviceName, string validateDeviceId = "")
        {
            ManagementObjectCollection resultCollection = RunWMIQuery(string.Format("SELECT CurrentHorizontalResolution, CurrentVerticalResolution, PNPDeviceID FROM Win32_VideoController WHERE Name LIKE '%{0}%'", EscapeWqlValue(deviceName)));
            if (resultCollection.Count > 0)
            {
                string horizRes = string.Empty;
                string vertRes = string.Empty;
                string resolution = string.Empty;
                string deviceId = string.Empty;
                foreach (ManagementObject obj in resultCollection)
                {
                    deviceId = obj["PNPDeviceID"].ToString().Substring(17, 4);

                    if (validateDeviceId != "" && !validateDeviceId.Equals(deviceId))
                        return null;

                    try
                    {
                        // A null resolution value makes ToString throw NullReferenceException,
                        // which ends the whole call with an empty string even if another row had
                        // values.
                        horizRes = obj["CurrentHorizontalResolution"].ToString();
                        vertRes = obj["CurrentVerticalResolution"].ToString();
                    }
                    catch (NullReferenceException ex)
                    {
                        LOG.Debug("GetCurrentResolution: Fail.");
                        LOG.Debug("Cause: " + ex.Message + ".");
                        return string.Empty;
                    }
                    // The last row reporting both values wins: 1920 and 1080 give "1920x1080".
                    if (horizRes.Length > 0 && vertRes.Length > 0)
                        resolution = horizRes + "x" + vertRes;
                }
                if (!resolution.Equals(string.Empty))
                {
                    LOG.Debug("GetCurrentResolution: Success");
                    return resolution;
                }
            }
            LOG.Debug("GetCurrentResolution: Fail");
            return string.Empty;
        }

        /// <summary>
        /// Gets refresh rate for first display
        /// </summary>
        /// <param name="deviceName">Graphics device name. ex.: 'Intel(R) Graphics'</param>
        /// <returns>integer representing refresh rate</returns>
        public static int GetCurrentRefreshRate(string deviceName, string validateDeviceId = "")
        {
            ManagementObjectCollection resultCollection = WMI.RunWMIQuery(string.Format("SELECT CurrentRefreshRate, PNPDeviceID FROM Win32_VideoController WHERE Name LIKE '%{0}%'", EscapeWqlValue(deviceName)));
            if (resultCollection.Count >= 1)
            {
                int currentRefreshRate = 0;
                string deviceId = string.Empty;
                foreach (ManagementObject obj in resultCollection)
                {
                    deviceId = obj["PNPDeviceID"].ToString().Substring(17, 4);

                    // Here mismatching rows are skipped rather than ending the call; the last
                    // matching row sets the rate, the result is 0 if none match, and -1 only when
                    // the query returns no rows.
                    if (validateDeviceId == "" || validateDeviceId.Equals(deviceId))
                    {
                        // Convert.ToInt16 turns a null property into 0.
                        currentRefreshRate = Convert.ToInt16(obj["CurrentRefreshRate"]);
                    }
                }
                LOG.Debug("GetCurrentRefreshRate: Success");
                return currentRefreshRate;
            }
            return -1;
        }
        #endregion Display WMI Queries

        #region GPU-Card WMI Queries
        /// <summary>
        /// Get Graphics Error
        /// </summary>
        /// <param name="deviceName">Graphics device name. ex.: 'Intel(R) Graphics'</param>
        /// <returns>Graphics ConfigErrorId</returns>
        public static int GetConfigError(string deviceName, string validateDeviceId = "")
        {
            ManagementObjectCollection resultCollection = RunWMIQuery(string.Format("SELECT ConfigManagerErrorCode, PNPDeviceID FROM Win32_VideoController WHERE Name LIKE '%{0}%'", EscapeWqlValue(deviceName)));
            if (resultCollection.Count >= 1)
            {
                int configErrorCode = 0;
                string deviceId = string.Empty;
                foreach (ManagementObject obj in resultCollection)
                {
                    deviceId = obj["PNPDeviceID"].ToString().Substring(17, 4);
                    if (validateDeviceId == "" || validateDeviceId.Equals(deviceId))
                    {
                        // Same selection as GetCurrentRefreshRate: the last matching row's code, 0
                        // if no row matches, -1 for no rows at all.
                        configErrorCode = Convert.ToInt16(obj["ConfigManagerErrorCode"]);
                    }
                }
                LOG.Debug("GetConfigError: Success");
                return configErrorCode;
            }
            return -1;
        }

        /// <summary>
        /// Get Graphics User Configuration
        /// </summary>
        /// <param name="deviceName">Graphics device name. ex.: 'Intel(R) Graphics'</param>
        /// <returns>Graphics User Configuration</returns>
        public static bool GetUserConfig(string deviceName, string validateDeviceId = "")
        {
            ManagementObjectCollection resultCollection = RunWMIQuery(string.Format("SELECT ConfigManagerUserConfig, PNPDeviceID FROM Win32_VideoController WHERE Name LIKE '%{0}%'", EscapeWqlValue(deviceName)));
            if (resultCollection.Count >= 1)
            {
                bool configUserError = false;
                string deviceId = string.Empty;
                foreach (ManagementObject obj in resultCollection)
                {
                    deviceId = obj["PNPDeviceID"].ToString().Substring(17, 4);
                    if (validateDeviceId == "" || validateDeviceId.Equals(deviceId))
                    {
                        // Convert.ToBoolean turns a null property into false, so a missing value
                        // reads the same as no user configuration.
                        configUserError = Convert.ToBoolean(obj["ConfigManagerUserConfig"]);
                    }
                }
                LOG.Debug("GetUserConfig: Success");
                return configUserError;
            }
            return false;
        }

        /// <summary>
        /// Get GPU DeviceId
        /// </summary>
        /// <param name="deviceName">GPU Device name</param>
        /// <returns>GPU Device Id</returns>
        public static string GetPNPDeviceId(string deviceName, string validateDeviceId = "", string busId = "")
        {
            ManagementObjectCollection resultCollection = WMI.RunWMIQuery(string.Format("SELECT DeviceId, Location FROM Win32_PnPSignedDriver WHERE DeviceClass = 'DISPLAY' AND DeviceName LIKE '%{0}%'", EscapeWqlValue(deviceName)));
            if (resultCollection.Count >= 1)
            {
                string deviceId = string.Empty;
                string busIdFromSignedDriver = string.Empty;
                foreach (ManagementObject obj in resultCollection)
                {
                    busIdFromSignedDriver = obj["Location"].ToString().Split(' ')[2].Replace(",", "");
                    if (busId == "" || busId.Equals(busIdFromSignedDriver))
                    {
                        // Builds a vendor-device pair from offsets 8 and 17, so
                        // "PCI\VEN_1234&DEV_ABCD&..." gives "1234-ABCD"; validateDeviceId here
                        // must be in that combined form, unlike in the other methods.
                        deviceId = obj["DeviceId"].ToString().Substring(8, 4) + "-" + obj["DeviceId"].ToString().Substring(17, 4);
                        if (validateDeviceId != "" && !validateDeviceId.Equals(deviceId))
                        {
                            return null;
                        }

                        // On a match, the full DeviceId minus its "PCI\" prefix is kept, such as
                        // "VEN_1234&DEV_ABCD&..."; the last accepted row wins.
                        deviceId = obj["DeviceId"].ToString();
                        deviceId = deviceId.Replace(@"PCI\", "");
                    }

                }
                LOG.Debug("GetPNPDeviceId: Success");
                return deviceId;
            }
            return string.Empty;
        }

        /// <summary>
        /// Get Graphics Device Status
        /// </summary>
        /// <param name="deviceName">GPU Device name</param>
        /// <returns>Graphics Device Status</returns>
        public static string GetGPUStatus(string deviceName, string validateDeviceId = "")
        {
            // Stays empty when the query returns no rows or no row matches the device id.
            string deviceStatus = string.Empty;
            ManagementObjectCollection resultCollection = RunWMIQuery(String.Format("SELECT Availability, PNPDeviceID FROM Win32_VideoController WHERE Name LIKE '%{0}%'", EscapeWqlValue(deviceName)));
            if (resultCollection.Count >= 1)
            {
                int deviceStatusCode = 0;
                string deviceId = string.Empty;
                foreach (ManagementObject obj in resultCollection)
                {
                    deviceId = obj["PNPDeviceID"].ToString().Substring(17, 4);
                    if (validateDeviceId == "" || validateDeviceId.Equals(deviceId))
                    {
                        deviceStatusCode = Convert.ToInt16(obj["Availability"]);
                        // Enum.GetName returns null for a code outside 1 to 21, such as 0 from a
                        // null Availability, so the result can be null.
                        deviceStatus = Enum.GetName(typeof(GPUStatus), deviceStatusCode);
                    }
                }
                LOG.Debug("GetGPUStatus: Success");
            }
            return deviceStatus;
        }

        /// <summary>
        /// Get Graphics Manufacturer
        /// </summary>
        /// <param name="busId">Bus Id</param>
        /// <returns>manufacturer name></returns>
        public static string GetManufacturer(int busId, string vendorId = "", string deviceId = "", int resultIndex = 0)
        {
            // The comma after the bus number in the pattern keeps bus 1 from also matching bus 10.
            ManagementObjectCollection resultCollection = RunWMIQuery(String.Format("SELECT * FROM Win32_PnPSignedDriver WHERE DeviceClass = 'DISPLAY' AND Location LIKE '%PCI bus {0},%'", busId));
            if (resultCollection.Count > 0)
            {
                int index = 0;
                foreach (ManagementObject obj in resultCollection)
                {
                    // The row at resultIndex decides: it returns either its manufacturer or, on a
                    // mismatch, an empty string.
                    if (index++ == resultIndex)
                    {
                        if (vendorId != "")
                        {
                            // CompatID uses the same layout as a PCI device id: vendor at offset 8
                            // and device at offset 17, four characters each.
                            string vendorFromBusId = obj["CompatID"].ToString().Substring(8, 4);
                            if (vendorId != vendorFromBusId)
                            {
                                return string.Empty;
                            }
                        }

                        if (deviceId != "")
                        {
                            string deviceFromBusId = obj["CompatID"].ToString().Substring(17, 4);
                            if (deviceId != deviceFromBusId)
                            {
                                return string.Empty;
                            }
                        }

                        string manufacturer = obj["Manufacturer"].ToString();
                        LOG.Debug("GetManufacturer: Success");
                        return manufacturer;
                    }
                }
            }
            // Reached when there are no rows or resultIndex is past the last row.
            return string.Empty;
        }

        /// <summary>
        /// Get GPU Type
        /// </summary>
        /// <param name="vendorId">Vendor Id</param>
        /// <returns>GPU type</returns>
        public static string GetGPUType(string vendorId)
        {
            string GPUType = string.Empty;
            // The vendor id in the PNPDeviceID pattern selects every adapter from that vendor, not
            // one device.
            ManagementObjectCollection resultCollection = RunWMIQuery(String.Format("SELECT AdapterDACType FROM Win32_VideoController WHERE PNPDeviceID LIKE 'PCI%VEN_{0}%'", EscapeWqlValue(vendorId)));
            if (resultCollection.Count >= 1)
            {
                foreach (ManagementObject obj in resultCollection)
                {
                    try
                    {
                        // Values from all rows are concatenated with no separator, so two adapters
                        // reporting "Internal" give "InternalInternal"; a null value throws and
                        // that row is only logged.
                        GPUType += obj["AdapterDACType"].ToString();
                    }
                    catch (Exception ex)
                    {
                        LOG.Debug(string.Format("Not possible to process Intel GPU Type: {0}.", obj["AdapterDACType"]));
                        LOG.Debug("Cause: " + ex.Message);
                    }
                }
            }
            if (!String.IsNullOrEmpty(GPUType))
            {
                GPUType = GPUType.Trim();
                // After trimming, the text must start with a letter and be at least two characters
                // of letters, digits and spaces: "Internal" passes, "(Internal)" does not.
                if (Regex.Match(GPUType, "^[a-zA-Z][a-zA-Z0-9 ]{1,}$").Success)
                {
                    LOG.Debug("GetGPUType: Success");
                    return GPUType;
                }
            }
            // null covers no rows, only null values, and text that fails the pattern.
            return null;
        }
        #endregion GPU-Card WMI Queries
        #endregion WMI_Queries
    }
}
