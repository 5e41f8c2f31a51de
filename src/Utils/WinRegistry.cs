using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace HPGraphicsAnalytics.Utils
{
    /// <summary>
    /// Registry utils
    /// </summary>
    internal class WinRegistry
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(WinRegistry));

        /// <summary>
        /// Get video infos from registry
        /// </summary>
        /// <typeparam name="T">What kind of object is expected</typeparam>
        /// <param name="fieldName">Field name to search in registry</param>
        /// <param name="vendorId">(Optional) Vendor to filter</param>
        /// <param name="deviceId">(Optional) Device to filter</param>
        /// <remarks>
        /// If vendor and device are not specified, this method will retrieve the information for the first device regardless vendor
        /// </remarks>
        /// <returns>
        /// The field declared in 'fieldName' field in the first Video registry found
        /// </returns>
        public static dynamic GetRegistryVideoInfo<T>(string fieldName, string vendorId = "", string deviceId = "")
        {
            string result = null;

            // Two levels are walked: each subkey of Video, then each of its subkeys; the first
            // leaf that holds fieldName and passes the filters decides the result.
            string videoKeyPath = @"SYSTEM\CurrentControlSet\Control\Video\";

            try
            {
                #region Only VideoID exists
                /* Loop through '\' */
                using RegistryKey videoKey = Registry.LocalMachine.OpenSubKey(videoKeyPath);
                foreach (string subKeyId in videoKey.GetSubKeyNames())
                {
                    /* Loop through '\0000' */
                    using RegistryKey adapterKey = Registry.LocalMachine.OpenSubKey(videoKeyPath + subKeyId);
                    foreach (string subKey in adapterKey.GetSubKeyNames())
                    {
                        using RegistryKey key = Registry.LocalMachine.OpenSubKey(videoKeyPath + subKeyId + @"\" + subKey);
                        if (key != null)
                        {
                            #region Searching for the FieldName - DriverVersion, HardwareInformation.MemorySize, etc.. and Vendor ID and Device ID
                            // Offsets 8 and 17 assume four characters before VEN_, e.g.
                            // "PCI\VEN_1234&DEV_ABCD" gives vendor "1234" and device "ABCD". The
                            // value is upper-cased and Equals is case-sensitive, so ids must be
                            // passed in upper case.
                            if (key.GetValueNames().Contains(fieldName))
                            {
                                /* 
                                 * MatchingDeviceId is the key to search for encoded 'VEN_XXXX&DEV_XXXX' pair 
                                 * Example: VEN_10DE&DEV_0FEB
                                 */
                                string vendorAndDeviceIds = GetRegistryValueString(key, "MatchingDeviceId")?.ToUpper();

                                //Break if we searched for specific vendor and it is not in the value (or there is no value)
                                if (!string.IsNullOrEmpty(vendorId) && !vendorId.Equals(vendorAndDeviceIds?.Substring(8, 4)))
                                {
                                    key.Close();
                                    // break leaves only the inner loop: remaining siblings under
                                    // this Video subkey are not examined, and scanning resumes at
                                    // the next one.
                                    break;
                                }

                                //Break if we searched for specific device and it is not in the value
                                if (!string.IsNullOrEmpty(deviceId) && !deviceId.Equals(vendorAndDeviceIds?.Substring(17, 4)))
                                {
                                    key.Close();
                                    break;
                                }

                                // DriverDate comes back as a boxed DateTime? parsed
                                // month-day-year, e.g. "6-21-2019"; every other field comes back
                                // as a string, so callers cast by field.
                                if (fieldName == "DriverDate")
                                {
                                    DateTime? dt;
                                    try
                                    {
                                        string str = GetRegistryValueString(key, fieldName);
                                        dt = DateTime.ParseExact(str, "M-d-yyyy", CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception ex)
                                    {
                                        LOG.Debug("Failed parsing date time.");
                                        LOG.Debug(ex.Message);
                                        // An unparsable date returns null at once; other matching
                                        // keys are not tried.
                                        dt = null;
                                    }
                                    return dt;
                                }
                                else
                                {
                                    result = GetRegistryValueString(key, fieldName);
                                    LOG.Debug("GetRegistryVideoInfo: Success.");
                                    key.Close();
                                    return result;
                                }
                            }
                            else
                            {
                                key.Close();
                            }
                            #endregion Searching for the FieldName - DriverVersion, HardwareInformation.MemorySize, etc.. and Vendor ID and Device ID
                        }
                    }
                }
                #endregion Only VideoID exists
            }
            catch (Exception ex)
            {
                // Reached on a missing Video key, a too short MatchingDeviceId, or a registry
                // access failure; the whole lookup then yields null.
                LOG.Debug("GetRegistryVideoInfo: Fail.");
                LOG.Debug(ex.Message);
                result = null;
            }

            // Null here means no key held fieldName or every candidate was filtered out.
            return null;
        }

        public static string GetDeviceLocation(string vendorId, string deviceId)
        {
            string location = string.Empty;

            try
            {
                var locationKey = "LocationInformation";
                string pciKeyPath = @"SYSTEM\CurrentControlSet\Enum\PCI\";

                // Names are matched by substring, so an empty vendorId or deviceId matches every
                // PCI device.
                using RegistryKey pciKey = Registry.LocalMachine.OpenSubKey(pciKeyPath);
                var deviceKeys = pciKey.GetSubKeyNames().ToList().FindAll(key => key.Contains(vendorId) && key.Contains(deviceId));
                foreach (string subKeyId in deviceKeys)
                {
                    using RegistryKey deviceKey = Registry.LocalMachine.OpenSubKey(pciKeyPath + subKeyId);
                    foreach (string subKey in deviceKey.GetSubKeyNames())
                    {
                        using RegistryKey key = Registry.LocalMachine.OpenSubKey(pciKeyPath + subKeyId + @"\" + subKey);
                        if (key != null)
                        {
                            if (!key.GetValueNames().Contains(locationKey))
                            {
                                key.Close();
                                continue;
                            }

                            // The first instance key carrying LocationInformation wins, even when
                            // later instances exist.
                            location = GetRegistryValueString(key, locationKey);

                            //Checking if value is on format 16,0,0
                            if (location.Length > 0)
                            {
                                // Only the first of three comma-separated numbers is kept, e.g.
                                // "(16,0,0)" gives "16"; a value without such a triple is returned
                                // unchanged.
                                Match match = Regex.Match(location, @"(\d+,\d+,\d+)");
                                if(match.Success)
                                {
                                    location = match.Value.Split(',')[0];
                                }
                            }

                            LOG.Debug("GetDeviceLocation: Success.");
                            key.Close();
                            return location;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Debug("GetDeviceLocation: Fail.");
                LOG.Debug(ex.Message);
                location = null;
            }
            // Empty string when nothing matched, null after a registry error; callers must treat
            // both as no location.
            return location;
        }

        /// <summary>
        /// Retrieves an string representing a RegistryKey value
        /// </summary>
        /// <param name="regKey">Key to retrieve value from</param>
        /// <param name="valueName">Value name</param>
        /// <returns>string representing a RegistryKey value, converted from different types</returns>
        public static string GetRegistryValueString(RegistryKey regKey, string valueName)
        {
            string value = null;
            // A null key returns null without logging.
            if (regKey != null)
            {
                try
                {
                    // A missing value makes GetValueKind throw, which the catch turns into null.
                    // Only String, ExpandString, DWord, QWord, Binary and MultiString are
                    // converted; any other kind leaves value null, the filter below then throws,
                    // and the result is null.
                    switch (regKey.GetValueKind(valueName))
                    {
                        #region StringCase
                        case RegistryValueKind.String:
                        case RegistryValueKind.ExpandString:
                            value = (string)regKey.GetValue(valueName);
                            break;
                        #endregion StringCase

                        #region NumberCase
                        case RegistryValueKind.DWord:
                        case RegistryValueKind.QWord:
                            value = Convert.ToString(regKey.GetValue(valueName), CultureInfo.InvariantCulture);
                            break;
                        #endregion NumberCase

                        #region BinaryCase
                        case RegistryValueKind.Binary:
                            byte[] bytes = (byte[])regKey.GetValue(valueName);
                            // Binary data is read as UTF-16 text and cut at the first NUL, so
                            // trailing padding and anything after a terminator are dropped.
                            value = Encoding.Unicode.GetString(bytes).TrimEnd('\0');
                            int nullIndex = value.IndexOf('\0');
                            value = nullIndex > -1 ? value.Substring(0, nullIndex) : value;
                            break;
                        #endregion BinaryCase

                        #region MultiStringCase
                        case RegistryValueKind.MultiString:
                            string[] valueStrings = (string[])regKey.GetValue(valueName);
                            if (valueStrings != null && valueStrings.Length > 0)
                            {
                                // Only the first entry of a multi-string is returned.
                                value = valueStrings[0];
                            }
                            break;
                        #endregion MultiStringCase
                    }

                    #region Remove Non-Ascii chars
                    //A not visible character in a registry value breaks the XSD string length check when serializing
                    var sb = new StringBuilder(value.Length);
                    // Characters above U+00FF are dropped; the whole Latin-1 range, including
                    // accented letters, is kept.
                    foreach (char c in value.ToCharArray())
                    {
                        if (c <= 255)
                        {
                            sb.Append(c);
                        }
                    }
                    value = sb.ToString();
                    #endregion Remove Non-Ascii chars
                    LOG.Debug("GetRegistryValueString: Success.");
                }
                catch
                {
                    value = null;
                }
            }
            return value;
        }
    }
}
