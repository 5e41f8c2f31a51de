/*
 * Collects hardware figures for Intel graphics adapters from WMI, the registry, SMBIOS memory data
 * and OpenCL device queries. The static constructor runs one WMI query and fills IntelHandles with
 * a name and with vendor, device, subsystem and bus values parsed from each PNP device ID. The
 * instance methods take one of these entries and pass its name, vendor and bus to the OpenCL
 * helper, or read SMBIOS memory device 0. Many getters report failure as null or a sentinel and
 * log the cause at debug level, so callers test results rather than catch exceptions.
 */
using System;
using System.Text.RegularExpressions;
using System.Management;
using HPGraphicsAnalytics.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using HPGraphicsAnalytics.Utils.OpenCL;
using HPGraphicsAnalytics.Utils.Smbios;
using HPGraphicsAnalytics.Utils.Smbios.Tables.Memory;
using System.Globalization;

namespace HPGraphicsAnalytics.Intel
{
    class IntelWrapper
    {

        /// <summary>
        /// Starts as an empty array so readers see zero devices instead of null; GetHandles
        /// replaces it with one slot per WMI result.
        /// </summary>
        public static IntelIntegratedGraphics[] IntelHandles = new IntelIntegratedGraphics[0];
        private static readonly ILog LOG = LogManager.GetLogger(typeof(IntelWrapper));

        static IntelWrapper()
        {
            // Runs once, on first use of the class, so IntelHandles reflects the hardware found at
            // that moment and is not refreshed later.
            GetHandles();
        }

        private static void GetHandles()
        {
            LOG.Debug("Getting Intel device handles.");

            // The LIKE pattern keeps only video controllers whose PNP ID starts with PCI and
            // contains vendor field VEN_8086.
            ManagementObjectCollection moc = WMI.RunWMIQuery(@"SELECT Name, PNPDeviceID FROM Win32_VideoController WHERE PNPDeviceID LIKE 'PCI%VEN_8086%'");
            // When the query finds no Intel PCI device, IntelHandles stays empty.
            if (moc.Count >= 1)
            {
                IntelHandles = new IntelIntegratedGraphics[moc.Count];
                // i advances after every object, processed or not, so a failed entry keeps its
                // unset fields and later entries stay aligned with WMI order.
                int i = 0;
                foreach (ManagementObject mo in moc)
                {
                    try
                    {
                        IntelHandles[i].Name = mo["Name"].ToString();
                        // Fixed offsets assume an ID shaped like
                        // PCI\VEN_xxxx&DEV_xxxx&SUBSYS_xxxxxxxx: offset 8 holds the four vendor
                        // digits and 17 the four device digits; a shorter ID makes Substring
                        // throw, and the catch below handles it.
                        IntelHandles[i].VendorId = mo["PNPDeviceID"].ToString().Substring(8, 4);
                        IntelHandles[i].DeviceId = mo["PNPDeviceID"].ToString().Substring(17, 4);
                        // Splits the eight subsystem digits at offset 29 into two halves joined by
                        // a dash, e.g. SUBSYS_ABCD1234 gives "ABCD-1234".
                        IntelHandles[i].SubsystemId = mo["PNPDeviceID"].ToString().Substring(29, 4) + "-" + mo["PNPDeviceID"].ToString().Substring(33, 4);

                        string location = WinRegistry.GetDeviceLocation(IntelHandles[i].VendorId, IntelHandles[i].DeviceId);

                        // An empty location gives BusId -1; a non-numeric one makes Int32.Parse
                        // throw, which the catch below logs.
                        if (location != "")
                        {
                            IntelHandles[i].BusId = Int32.Parse(location);
                        }
                        else
                        {
                            IntelHandles[i].BusId = -1;
                        }
                    }
                    catch (Exception e)
                    {
                        LOG.Debug(String.Format("Not possible to process Intel GPU: {0}.", i));
                        LOG.Debug("Cause: " + e.Message);
                    }

                    i++;
                }
            }
        }

        /// <summary>
        /// Get memory max clock.
        /// </summary>
        internal double? GetMemoryClockMax()
        {
            // Reads only SMBIOS memory device 0 and halves a positive speed, e.g. 3200 becomes
            // 1600; zero or less gives null.
            double result = Smbios.GetMemoryDevice(0).GetMemorySpeed();

            if (result > 0)
            {
                LOG.Debug("GetMemoryClockMax: Success.");
                result = result/2;

                return result;
            }
            LOG.Debug("GetMemoryClockMax: Success.");

            return null;
        }

        /// <summary>
        /// Get GPU Name, this function gets only the graphics device name
        /// </summary>
        /// <param name="name">Register Name of the device</param>
        public string ParseGPUName(string name)
        {
            // Strips the listed vendor words and (R) marks, then keeps the rest only if it is
            // letters, digits, hyphens, underscores, dots and spaces ending in a digit. "Intel(R)
            // UHD Graphics 620" gives "UHD Graphics 620"; "Intel(R) Iris(R) Xe Graphics" ends in a
            // letter, so the original name comes back.
            string result = name;
            string[] vendorKeyWords = new string[] {"Intel", "intel", "INTEL", "(r)", "(R)"};
            foreach (string vendorKeyWord in vendorKeyWords)
            {
                result = result.Replace(vendorKeyWord, "");
            }
            Regex re = new Regex(@"^([a-zA-Z0-9-_\. ]+[0-9]+)$");
            Match match = re.Match(result);
            if (match.Success)
            {
                string matchName = match.Value.Trim();
                LOG.Debug("ParseGPUName: Success.");

                return matchName;
            }
            return name;
        }

        /// <summary>
        /// Returns "OpenCL;" when the helper reports at least one supported version, otherwise an
        /// empty string; only OpenCLException is caught, so other exceptions reach the caller.
        /// </summary>
        public string GetComputingTechnologies(IntelIntegratedGraphics device)
        {
            string result = String.Empty;

            try
            {
                if (OpenCLWrapper.GetOpenCLSupportedVersion(null, 0, device.Name, device.VendorId).Length > 0)
                {
                    result += "OpenCL;";
                }
            }
            catch (OpenCLException e)
            {
                LOG.Debug("Could not get computing technologies.");
                LOG.Debug("Cause: " + e.Message + ".");
            }

            LOG.Debug("GetComputingTechnologies: Success.");

            return result;
        }

        private T GetInfoFromOpenCL<T>(IntelIntegratedGraphics device, CLDeviceInfo info)
        {
            try
            {
                string result = OpenCLWrapper.GetInfoFromOpenCL(device.Name, info, device.VendorId, device.BusId.ToString()).ToString();

                LOG.Debug("GetInfoFromOpenCL: Success.");

                // The OpenCL value travels as text and is converted with the invariant culture, so
                // "1150" becomes 1150.0 whatever the machine locale.
                return (T)Convert.ChangeType(result, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                LOG.Debug("GetInfoFromOpenCL: Fail.");
                LOG.Debug(e.Message);
                // On any failure returns -1 converted to T, which callers treat as failure by
                // checking the sign.
                if (typeof(T) == typeof(double))
                {
                    return (T)Convert.ChangeType(-1.0, typeof(T), CultureInfo.InvariantCulture);
                }
                else
                {
                    return (T)Convert.ChangeType(-1, typeof(T), CultureInfo.InvariantCulture);
                }
            }
        }

        private string GetInfoFromOpenCL(IntelIntegratedGraphics device, CLDeviceInfo info)
        {
            try
            {
                string result = OpenCLWrapper.GetInfoFromOpenCL(device.Name, info, device.VendorId, device.BusId.ToString()).ToString();
                LOG.Debug("GetInfoFromOpenCL: Success.");
                return result;
            }
            catch (Exception)
            {
                LOG.Debug("GetInfoFromOpenCL: Fail.");
                // The string "-1" is the failure result; callers parse it, so a failed clock query
                // gives clk -1 and fails their clk > 0 test.
                return "-1";
            }
        }

        public string GetInfoFromOpenCL(IntelIntegratedGraphics device, CLDeviceInfo info, CLDeviceInfo topology)
        {
            try
            {
                // Same as the two-argument string overload, but also passes topology to the
                // helper.
                string result = OpenCLWrapper.GetInfoFromOpenCL(device.Name, info, device.VendorId, device.BusId.ToString(), topology).ToString();
                LOG.Debug("GetInfoFromOpenCL: Success.");
                return result;
            }
            catch (Exception)
            {
                LOG.Debug("GetInfoFromOpenCL: Fail.");
                return "-1";
            }
        }

        public double? GetMemoryBandwidth(IntelIntegratedGraphics device)
        {
            int bus = Smbios.GetMemoryDevice(0).GetDataWidth();
            double? memClock = GetMemoryClockMax();
            // GetBitsPerClockByMemoryType throws for an unlisted memory type, and nothing here
            // catches it.
            int bits = GetBitsPerClockByMemoryType(Smbios.GetMemoryDevice(0).GetMemoryType());
            int bitsPerByte = 8;
            int megabytesPerGigabyte = 1000;
            // A missing clock becomes zero, which makes memoryBandwidth zero and the method return
            // null.
            double memoryBandwidth = (memClock ?? 0) * bus;

            if (memoryBandwidth > 0)
            {
                // Worked example: clock 1600, width 64 and DDR4 (2) give 1600*64 = 102400, then /8
                // = 12800, then *2 = 25600, then /1000 = 25.6.
                memoryBandwidth = (memoryBandwidth / bitsPerByte) * bits;
                if (memoryBandwidth > 0)
                {
                    memoryBandwidth = memoryBandwidth / megabytesPerGigabyte; //FROM MB/s TO GB/s
                    LOG.Debug("GetMemoryBandwith: Success.");
                    return memoryBandwidth;
                }
            }

            return null;
        }

        public string GetMemoryType()
        {
            // Returns the enum's text; null for an empty result, for UNKNOWN, or for "0", which is
            // what an enum value with no matching name prints as.
            string result = Smbios.GetMemoryDevice(0).GetMemoryType().ToString().Trim();

            if (!string.IsNullOrEmpty(result) && !result.Equals("UNKNOWN") && !result.Equals("0"))
            {
                return result;
            }

            return null;
        }

        public double? GetTextureFillRateMax(IntelIntegratedGraphics device)
        {
            double? result = null;

            try
            {
                int bus = Smbios.GetMemoryDevice(0).GetDataWidth();
                double clk = Double.Parse(GetInfoFromOpenCL(device, CLDeviceInfo.MaxClockFrequency));
                String memType = Smbios.GetMemoryDevice(0).GetMemoryType().ToString();
                // Converts the memory type to its name and back with Enum.Parse; parse, OpenCL and
                // arithmetic failures all land in the catch below and leave result null.
                int bits = GetBitsPerClockByMemoryType((IMemoryDevice.MEMORY_TYPE)Enum.Parse(typeof(IMemoryDevice.MEMORY_TYPE), memType));
                int numConstantArgs = Int32.Parse(GetInfoFromOpenCL(device, CLDeviceInfo.MaxConstantArgs));

                if (bus > 0 && clk > 0)
                {
                    // Clock comes in MHz and is scaled to Hz; the final divide by 10^9 reports
                    // billions per second.
                    double frequency = clk * Math.Pow(10, 6);
                    // bus / numConstantArgs is integer division before widening: 64/8 gives 8, but
                    // 64/128 gives 0, which the check below rejects; zero numConstantArgs throws
                    // DivideByZeroException into the catch. Example: clock 1100, 8 pipes and 2
                    // bits give 1.1e9*16/1e9 = 17.6.
                    double pixelPipes = bus / numConstantArgs;
                    if (pixelPipes > 0)
                    {
                        pixelPipes *= bits;
                        result = frequency * pixelPipes;
                        result /= Math.Pow(10, 9);
                        LOG.Debug("GetTextureFillRateMax: Success.");
                    }
                }
            }
            catch (Exception)
            {
                LOG.Debug("GetTextureFillRateMax: Fail.");
            }

            return result;
        }

        public double? GetPixelFillRateMax(IntelIntegratedGraphics device)
        {
            double? result = null;

            try
            {
                int bus = Smbios.GetMemoryDevice(0).GetDataWidth();
                double clk = Double.Parse(GetInfoFromOpenCL(device, CLDeviceInfo.MaxClockFrequency));
                int numConstantArgs = Int32.Parse(GetInfoFromOpenCL(device, CLDeviceInfo.MaxConstantArgs));

                if (bus > 0 && clk > 0)
                {
                    double frequency = clk * Math.Pow(10, 6);
                    double pixelPipes = bus / numConstantArgs;
                    if (pixelPipes > 0)
                    {
                        // Same formula as texture fill rate without the memory-type multiplier,
                        // e.g. 1.1e9*8/1e9 = 8.8.
                        result = frequency * pixelPipes;
                        result /= Math.Pow(10, 9);
                        LOG.Debug("GetPixelFillRateMax: Success.");
                    }
                }
            }
            catch (Exception)
            {
                LOG.Debug("Fail: GetPixelFillRateMax.");
            }

            return result;
        }

        /// <summary>
        /// Get Intel GPU clock in Mhz
        /// </summary>
        public double? GetGPUClock(IntelIntegratedGraphics device)
        {
            // The -1.0 failure sentinel is rejected, while zero is accepted as a valid clock.
            double result = GetInfoFromOpenCL<double>(device, CLDeviceInfo.MaxClockFrequency);
            if (result >= 0)
            {
                LOG.Debug("GetIntelGPUClock: Success.");
                return result;
            }

            LOG.Debug("GetIntelGPUClock: Fail.");
            return null;
        }

        /// <summary>
        /// Get Intel GPU boost clock in Mhz
        /// </summary>
        public double? GetMemoryBoostClock(IntelIntegratedGraphics device)
        {
            // Runs the same MaxClockFrequency query as GetGPUClock, so both methods return the
            // same value.
            double result = GetInfoFromOpenCL<double>(device, CLDeviceInfo.MaxClockFrequency);
            if (result >= 0)
            {
                LOG.Debug("GetMemoryBoostClock: Success.");
                return result;
            }

            LOG.Debug("GetMemoryBoostClock: Fail.");
            return null;
        }

        /// <summary>
        /// Get Intel GPU cores
        /// </summary>
        public int? GetCores(IntelIntegratedGraphics device)
        {
            // Only a positive unit count counts as success here, while GetShaders, which runs the
            // same query, also accepts zero.
            int result = GetInfoFromOpenCL<int>(device, CLDeviceInfo.MaxComputeUnits);
            if (result > 0)
            {
                LOG.Debug("GetCores: Success.");
                return result;
            }

            LOG.Debug("GetCores: Fail.");
            return null;
        }

        /// <summary>
        /// Get Intel GPU Shaders
        /// </summary>
        public int? GetShaders(IntelIntegratedGraphics device)
        {
            int result = GetInfoFromOpenCL<int>(device, CLDeviceInfo.MaxComputeUnits);
            if (result >= 0)
            {
                LOG.Debug("GetShaders: Success.");
                return result;
            }

            LOG.Debug("GetShaders: Fail.");
            return null;
        }

        /// <summary>
        /// Bits transferred per clock by memory type: 1 for older types and 2 for the DDR and
        /// LPDDR families; used as a multiplier in bandwidth and texture rate.
        /// </summary>
        private int GetBitsPerClockByMemoryType(IMemoryDevice.MEMORY_TYPE ramType)
        {
            // Returns 1 for the older types and 2 for the DDR and LPDDR families; any value not
            // listed reaches the default and throws.
            switch (ramType)
            {
                case IMemoryDevice.MEMORY_TYPE.OTHER:
                case IMemoryDevice.MEMORY_TYPE.UNKNOWN:
                case IMemoryDevice.MEMORY_TYPE.DRAM:
                case IMemoryDevice.MEMORY_TYPE.EDRAM:
                case IMemoryDevice.MEMORY_TYPE.VRAM:
                case IMemoryDevice.MEMORY_TYPE.SRAM:
                case IMemoryDevice.MEMORY_TYPE.RAM:
                case IMemoryDevice.MEMORY_TYPE.ROM:
                case IMemoryDevice.MEMORY_TYPE.FLASH:
                case IMemoryDevice.MEMORY_TYPE.EEPROM:
                case IMemoryDevice.MEMORY_TYPE.FEPROM:
                case IMemoryDevice.MEMORY_TYPE.CDRAM:
                case IMemoryDevice.MEMORY_TYPE.THREE_DRAM:
                case IMemoryDevice.MEMORY_TYPE.SDRAM:
                case IMemoryDevice.MEMORY_TYPE.RDRAM:
                    return 1;
                case IMemoryDevice.MEMORY_TYPE.DDR:
                case IMemoryDevice.MEMORY_TYPE.DDR2:
                case IMemoryDevice.MEMORY_TYPE.DDR2_FB_DIMM:
                case IMemoryDevice.MEMORY_TYPE.DDR3:
                case IMemoryDevice.MEMORY_TYPE.FBD2:
                case IMemoryDevice.MEMORY_TYPE.DDR4:
                case IMemoryDevice.MEMORY_TYPE.LPDDR:
                case IMemoryDevice.MEMORY_TYPE.LPDDR2:
                case IMemoryDevice.MEMORY_TYPE.LPDDR3:
                case IMemoryDevice.MEMORY_TYPE.LPDDR4:
                case IMemoryDevice.MEMORY_TYPE.LOGICAL_NON_VOLATILE:
                case IMemoryDevice.MEMORY_TYPE.DDR5:
                case IMemoryDevice.MEMORY_TYPE.LPDDR5:
                    return 2;
                default:
                    throw new ArgumentOutOfRangeException("ramType");
            }
        }
    }
}
