/*
 * Discovers AMD GPUs through the ADL native API and answers per-GPU queries on clocks, memory,
 * temperature, utilization, ECC and driver or BIOS details. Constructing an instance runs
 * GetHandles, which rebuilds the static ADLHandles list and NumberOfGPUs count shared by all
 * instances; each query method then takes one of those AMDGpu entries and calls ADL with its
 * AdapterIndex. Most queries log the ADL result code and return null, 0, -1, false or an empty
 * string when the call fails, instead of throwing. GetGPUTemperature picks its ADL call from the
 * OverDriveVersion recorded during discovery.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using HPGraphicsAnalytics.Utils.OpenCL;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace HPGraphicsAnalytics.AMD
{
    /// <summary>
    /// Wrapper class for accessing AMD ADL API
    /// </summary>
    internal class ADLWrapper
    {
        #region Private Fields

        /// <summary>
        /// Shared logger for every instance; most ADL result codes are written here at debug level.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ADLWrapper));
        /// <summary>
        /// Filled by reference from ADL_Adapter_NumberOfAdapters_Get and static, so every instance
        /// sees the count from the most recent call.
        /// </summary>
        private static int NumberOfAdapters = 0;

        /// <summary>
        /// List of available AMD GPUs
        /// </summary>
        public static List<AMDGpu> ADLHandles;

        /// <summary>
        /// Number of AMD GPUs
        /// </summary>
        public static int NumberOfGPUs;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Creates a new instance of ADLWrapper class
        /// </summary>
        public ADLWrapper()
        {
            // Each new instance re-runs discovery and so replaces the static list that earlier
            // instances may still be reading.
            GetHandles();
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Gets AMD GPU handles
        /// </summary>
        public void GetHandles()
        {
            LOG.Debug("Getting AMD device handles.");

            // When this call fails, the static list and count are left as they were, and
            // ADLHandles stays null if discovery never succeeded.
            var result = ADL.ADL_Adapter_NumberOfAdapters_Get(ref NumberOfAdapters);

            if (result == ADLResult.ADL_OK)
            {
                // Reset here, so a successful count call always starts from an empty list, even
                // when no adapters are then found.
                NumberOfGPUs = 0;
                ADLHandles = new List<AMDGpu>();

                if (NumberOfAdapters > 0)
                {
                    // ADL fills a caller-provided buffer, so a default array structure is
                    // marshalled into unmanaged memory and its byte size is passed as the buffer
                    // length.
                    var info = new ADLAdapterInfoArray();
                    var size = Marshal.SizeOf(info);

                    // This buffer comes from AllocCoTaskMem, so it is held in unmanaged memory
                    // until Marshal.FreeCoTaskMem is called on it, once the entries are read.
                    var infoPtr = Marshal.AllocCoTaskMem(size);
                    Marshal.StructureToPtr(info, infoPtr, false);

                    // The entry point may be absent; in that case the buffer is still freed and
                    // the list stays empty.
                    if (ADL.ADL_Adapter_AdapterInfo_Get != null)
                    {
                        result = ADL.ADL_Adapter_AdapterInfo_Get(infoPtr, size);

                        if (result == ADLResult.ADL_OK)
                        {
                            // Copies the filled buffer back into a managed structure before the
                            // entries are walked.
                            info = (ADLAdapterInfoArray)Marshal.PtrToStructure(infoPtr, info.GetType());

                            foreach (var device in info.ADLAdapterInfo)
                            {
                                // Only entries whose VendorID renders as the string "1002" are
                                // kept.
                                if (device.VendorID.ToString().Equals("1002"))
                                {
                                    AMDGpu adlHandle = ConvertADLAdapterInfo(device);

                                    // Only the last added GPU is compared, so consecutive entries
                                    // sharing a bus number collapse into one GPU; a matching entry
                                    // that is not adjacent would be added again.
                                    if (ADLHandles.Count == 0 || !CompareDevices(ADLHandles[ADLHandles.Count - 1], adlHandle))
                                    {
                                        // The overdrive version is looked up only for kept entries
                                        // and later decides which temperature call
                                        // GetGPUTemperature uses.
                                        adlHandle.OverDriveVersion = GetAdlOverDriveVersion(adlHandle.AdapterIndex);
                                        ADLHandles.Add(adlHandle);
                                        NumberOfGPUs++;
                                        LOG.Info("AMD info : " + adlHandle.ToString());
                                    }
                                }
                            }
                        }
                    }

                    Marshal.FreeCoTaskMem(infoPtr);
                }
                else
                {
                    // Result is reassigned only so the final debug line reports an error when
                    // there are no adapters.
                    result = ADLResult.ADL_ERR;
                }
            }
            else
            {
                // As above, this only changes what the closing debug line reports.
                result = ADLResult.ADL_ERR;
            }

            LOG.Debug(string.Format("ADL_Adapter_AdapterInfo_Get: {0}.", result));
        }

        /// <summary>
        /// Converts a adl adapter info device into AMD GPU device
        /// </summary>
        /// <param name="device">adl adapter info device</param>
        /// <returns>An AMD GPU device</returns>
        private AMDGpu ConvertADLAdapterInfo(ADLAdapterInfo device)
        {
            // Builds the AMDGpu record from one ADL adapter entry.
            LOG.Debug("Creating AMDGpu objects.");

            var info = new AMDGpu();

            // Bus and adapter index are set before the PNP string is parsed; a parsing error leaves
            // only the ids after it at their defaults, and the object is still returned and added.
            try
            {
                info.AdapterName = device.AdapterName;
                info.VendorId = device.VendorID.ToString();
                info.BusId = device.BusNumber;
                info.AdapterIndex = device.AdapterIndex;
                // Index 1 of the '&'-split PNP string holds the device id and index 2 the
                // subsystem id; see ParseDeviceId for a trace.
                info.DeviceId = ParseDeviceId(device.PNPString, 1);
                info.SubsystemId = ParseDeviceId(device.PNPString, 2);
            }
            catch (Exception ex)
            {
                // A null or short PNP string throws inside ParseDeviceId and lands here, so only a
                // debug line marks the partly filled record.
                LOG.Debug("ConvertADLAdapterInfo: " + ex.Message + ".");
            }

            return info;
        }

        /// <summary>
        /// Parses device ID
        /// </summary>
        /// <param name="deviceId">device ID</param>
        /// <param name="stringIndex">string index</param>
        /// <returns>device ID</returns>
        private string ParseDeviceId(string deviceId, int stringIndex = 0)
        {
            // Stays empty when the string lacks the PCI prefix or the VEN_ and DEV_ markers.
            var parsedId = string.Empty;

            if (deviceId.StartsWith("PCI") && deviceId.Contains("VEN_") && deviceId.Contains("DEV_"))
            {
                // For "PCI\VEN_xxxx&DEV_ABCD&SUBSYS_12345678&REV_00", index 1 gives "DEV_ABCD" and
                // then "ABCD", while index 2 gives "SUBSYS_12345678" and then "12345678".
                parsedId = deviceId.Split('&')[stringIndex].Split('_')[1];

                if (stringIndex == 2)
                {
                    // Splits the eight-character subsystem value into two groups of four, so
                    // "12345678" becomes "1234-5678"; fewer than eight characters makes Substring
                    // throw.
                    parsedId = parsedId.Substring(0, 4) + "-" + parsedId.Substring(4, 4);
                }
            }

            return parsedId;
        }
        /// <summary>
        /// Two records count as the same GPU when their bus numbers match; no other field is
        /// compared.
        /// </summary>
        private bool CompareDevices(AMDGpu device1, AMDGpu device2)
        {
            return device1.BusId == device2.BusId;
        }

        /// <summary>
        /// Returns the version reported by ADL_Overdrive_Caps, or -1 when the call fails or throws,
        /// for example when the entry point is unavailable.
        /// </summary>
        private int GetAdlOverDriveVersion(int adapterIndex)
        {
            try
            {
                // The first two capability outputs are discarded; only the version is needed.
                if (ADL.ADL_Overdrive_Caps(adapterIndex, out int _, out int _, out int version) == ADLResult.ADL_OK)
                {
                    return version;
                }
            }
            catch (Exception ex)
            {
                LOG.Error($"Unable to get 'OverDriveVersion' for adapterIndex : '{adapterIndex}', returning 'Zero' as overDriveVersion.Error : {ex.Message}");
            }
            return -1;
        }

        /// <summary>
        /// Gets overdrive parameters for an AMD GPU
        /// </summary>
        /// <param name="adlHandle">AMD GPU handle</param>
        /// <returns>overdrive parameters</returns>
        private ADLODParameters ADL_Overdrive5_ODParameters_Get(AMDGpu adlHandle)
        {
            // The result code is only logged; the structure is returned whatever the outcome, so
            // callers cannot tell a failed call from real data.
            var overdriveParameters = new ADLODParameters();
            var result = ADL.ADL_Overdrive5_ODParameters_Get(adlHandle.AdapterIndex, ref overdriveParameters);

            LOG.Debug(string.Format("ADL_Overdrive5_ODParameters_Get: {0}.", result));

            return overdriveParameters;
        }

        /// <summary>
        /// Gets performance levels for an AMD GPU
        /// </summary>
        /// <param name="adlHandle">AMD GPU handle</param>
        /// <returns>overdrive performance levels</returns>
        private ADLODPerformanceLevels ADL_Overdrive5_ODPerformanceLevels_Get(AMDGpu adlHandle)
        {
            var overdriveParameters = ADL_Overdrive5_ODParameters_Get(adlHandle);
            // The level array is sized from the parameter query, so that query has to run first.
            var odPerformanceLevels = new ADLODPerformanceLevels
            {
                Levels = new ADLODPerformanceLevel[overdriveParameters.NumberOfPerformanceLevels]
            };

            // The structure already holds room for one level, so only NumberOfPerformanceLevels -
            // 1 extra levels are added; with 3 levels this is the structure size plus two level
            // sizes.
            odPerformanceLevels.Size = Marshal.SizeOf(typeof(ADLODPerformanceLevels)) + Marshal.SizeOf(typeof(ADLODPerformanceLevel)) * (overdriveParameters.NumberOfPerformanceLevels - 1);

            var result = ADL.ADL_Overdrive5_ODPerformanceLevels_Get(adlHandle.AdapterIndex, 1, ref odPerformanceLevels);

            LOG.Debug(string.Format("ADL_Overdrive5_ODPerformanceLevels_Get: {0}.", result));

            return odPerformanceLevels;
        }

        private int GetNumberOfROPs(AMDGpu adlHandle)
        {
            // -1 marks an unknown ROP count; GetPixelFillRate only uses values above zero.
            int rops = -1;
            var info = new ADLGraphicCoreInfo();
            var result = ADL.ADL2_Adapter_Graphic_Core_Info_Get(ADL.ADLContextHandle, adlHandle.AdapterIndex, ref info);

            LOG.Debug(string.Format("GetNumberOfROPs: {0}.", ADLResult.ADL_OK));

            if (result == ADLResult.ADL_OK)
            {
                rops = info.NumROPs;
            }

            return rops;
        }

        private ADLResult ADL_ADLPMActivity_Get(AMDGpu adlHandle, ref ADLPMActivity activity)
        {
            // Shared by GPUClock, GPUUtilization and MemoryClock, so each of them makes its own
            // ADL round trip.
            var result = ADL.ADL_Overdrive5_CurrentActivity_Get(adlHandle.AdapterIndex, ref activity);

            LOG.Debug(string.Format("GetCurrentActivity: {0}.", result));

            return result;
        }

        private ADLOD6StateEx ADL_Overdrive6_StateEx_Get(AMDGpu adlHandle)
        {
            var stateEx = new ADLOD6StateEx();
            // Requests the current state of the adapter, which GetVideoEngineUtilization and
            // GetMemoryControllerUtilization read as percentages.
            var result = ADL.ADL_Overdrive6_StateEx_Get(adlHandle.AdapterIndex, ADLStateInfo.ADL_OD6_GETSTATEINFO_CURRENT,
                ref stateEx);

            LOG.Debug(string.Format("ADL_Overdrive6_StateEx_Get: {0}.", result));

            return stateEx;
        }

        public int? GetGPUClock(AMDGpu adlHandle)
        {
            // Both clocks start at -1, and the return code is not checked, so success is judged
            // only by the core clock becoming non-negative.
            int coreClock = -1; int memoryClock = -1;

            // This call returns both clocks, but only the core clock is used here; GetMemoryClock
            // repeats the same call for the other value.
            ADL.ADL_Adapter_ObservedClockInfo_Get(adlHandle.AdapterIndex, ref coreClock, ref memoryClock);
            if (coreClock >= 0)
            {
                LOG.Debug(string.Format("GetGPUClock: {0}.", ADLResult.ADL_OK));
                return coreClock;
            }
            else
            {
                LOG.Debug(string.Format("GetGPUClock: {0}.", ADLResult.ADL_ERR));
                return null;
            }
        }

        public int? GetMemoryClock(AMDGpu adlHandle)
        {
            // Same sentinel scheme as GetGPUClock, applied to the memory clock.
            int coreClock = -1; int memoryClock = -1;

            ADL.ADL_Adapter_ObservedClockInfo_Get(adlHandle.AdapterIndex, ref coreClock, ref memoryClock);
            if (memoryClock >= 0)
            {
                LOG.Debug(string.Format("GetMemoryClock: {0}.", ADLResult.ADL_OK));
                return memoryClock;
            }
            else
            {
                LOG.Debug(string.Format("GetMemoryClock: {0}.", ADLResult.ADL_ERR));
                return null;
            }
        }

        public int? GetPCILanes(AMDGpu adlHandle)
        {
            int? numLanes = null;

            var activity = new ADLPMActivity();
            // The activity structure carries its own size, set before the call.
            activity.Size = Marshal.SizeOf(typeof(ADLPMActivity));
            var result = ADL.ADL_Overdrive5_CurrentActivity_Get(adlHandle.AdapterIndex, ref activity);

            LOG.Debug(string.Format("GetPCILanes: {0}.", result));

            if (result == ADLResult.ADL_OK)
            {
                // Reports the maximum bus lane count from the activity data, not the current one.
                numLanes = activity.MaximumBusLanes;
            }

            return numLanes;
        }

        /// <summary>
        /// Gets GPU memory size
        /// </summary>
        /// <param name="adlHandle">AMD GPU handle</param>
        /// <returns>memory size</returns>
        public int? GetMemorySize(AMDGpu adlHandle)
        {
            var info = new ADLMemoryInfo();
            var result = ADL.ADL_Adapter_MemoryInfo_Get(adlHandle.AdapterIndex, ref info);

            LOG.Debug(string.Format("GetMemorySize: {0}.", result));

            // A zero or negative size is treated like a failed call.
            if (result == ADLResult.ADL_OK && info.MemorySize > 0)
            {
                // Divides by 1048576 (1024 × 1024); for example 8589934592 becomes 8192.
                return (int)(info.MemorySize / 1048576);
            }

            return null;
        }

        /// <summary>
        /// Gets GPU memory type
        /// </summary>
        /// <param name="adlHandle">AMD GPU handle</param>
        /// <returns>memory type</returns>
        public string GetMemoryType(AMDGpu adlHandle)
        {
            var info = new ADLMemoryInfo();
            var result = ADL.ADL_Adapter_MemoryInfo_Get(adlHandle.AdapterIndex, ref info);

            LOG.Debug(string.Format("GetMemoryType: {0}.", result));

            if (result == ADLResult.ADL_OK)
            {
                var parsedMemType = info.MemoryType?.Trim();

                // The checks use a trimmed copy, but the untrimmed original is returned, so
                // surrounding spaces survive; "0", "UNKNOWN" and blank values give null.
                if (!string.IsNullOrEmpty(parsedMemType) && !parsedMemType.Equals("0") && !parsedMemType.Equals("UNKNOWN"))
                {
                    return info.MemoryType;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets GPU memory bandwidth
        /// </summary>
        /// <param name="adlHandle">AMD GPU handle</param>
        /// <returns>memory bandwidth value in GB/s</returns>
        public double? GetMemoryBandwidth(AMDGpu adlHandle)
        {
            double? memoryBandwidth = null;
            var info = new ADLMemoryInfo();
            var result = ADL.ADL_Adapter_MemoryInfo_Get(adlHandle.AdapterIndex, ref info);

            LOG.Debug(string.Format("GetMemoryBandwidth: {0}.", result));

            if (result == ADLResult.ADL_OK && info.MemoryBandwidth > 0)
            {
                // The division is done in floating point, so the fraction is kept: 256000/1024
                // gives 250, and 1023 gives about 0.999.
                memoryBandwidth = info.MemoryBandwidth / 1024.0;
            }

            return memoryBandwidth;
        }

        public double GetMemoryBandwidthMonitor(AMDGpu adlHandle)
        {
            // Flattens the nullable result for callers that need a number, so a failed query reads
            // as 0.0.
            double? memBandwidth = GetMemoryBandwidth(adlHandle);
            if (memBandwidth == null)
            {
                return 0.0;
            }
            return (double)memBandwidth;
        }

        public string GetDriverVersion()
        {
            string driverVersion = string.Empty;
            var info = new ADLVersionsInfo();

            var result = ADL.ADL_Graphics_Versions_Get(ref info);

            LOG.Debug(string.Format("GetDriverVersion: {0}.", result));

            // A warning result is still accepted; otherwise the empty string is returned.
            if (result == ADLResult.ADL_OK || result == ADLResult.ADL_OK_WARNING)
            {
                driverVersion = info.DriverVersion;
            }

            return driverVersion;
        }

        public long GetGPUTemperature(AMDGpu adlHandle)
        {
            long temperature = 0;

            var info = new ADLTemperature();

            ADLResult result;
            // Version 7 and above uses the OverdriveN query; the -1 recorded for an unknown
            // version falls through to the Overdrive5 call.
            if (adlHandle.OverDriveVersion >= 7)
            {
                // Writes straight into the Temperature field of the same structure, so the
                // conversion below serves both branches.
                result = ADL.ADL2_OverdriveN_Temperature_Get(ADL.ADLContextHandle, adlHandle.AdapterIndex, AdlOdnTemperatureType.CORE, out info.Temperature);
            }
            else
            {
                result = ADL.ADL_Overdrive5_Temperature_Get(adlHandle.AdapterIndex, 0, ref info);
            }

            LOG.Debug(string.Format("GetGPUTemperature: {0}.", result));

            if (result == ADLResult.ADL_OK || result == ADLResult.ADL_OK_WARNING)
            {
                // Scales by 0.001 and rounds to a whole number, so 45000 gives 45 and 45600 gives
                // 46; a failed call returns 0, the same as a real reading of 0.
                temperature = Convert.ToInt64(0.001f * info.Temperature);
                LOG.Debug(string.Format("Temperature calculated : {0}.", temperature));
            }

            return temperature;
        }

        /// <summary>
        /// Gets BIOS version of an AMD GPU
        /// </summary>
        /// <param name="adlHandle">AMD GPU handle</param>
        /// <returns>BIOS version</returns>
        public string GetBiosVersion(AMDGpu adlHandle)
        {
            var biosVersion = string.Empty;
            var info = new ADLBiosInfo();
            var result = ADL.ADL_Adapter_VideoBiosInfo_Get(adlHandle.AdapterIndex, ref info);

            LOG.Debug(string.Format("GetBiosVersion: {0}.", result));

            if (result == ADLResult.ADL_OK)
            {
                // Empty string is returned when the BIOS query fails.
                biosVersion = info.Version;
            }

            return biosVersion;
        }

        /// <summary>
        /// Gets crossfire support for an AMD GPU
        /// </summary>
        /// <param name="adlHandle">AMD GPU handle</param>
        /// <returns>crossfire support</returns>
        public bool GetCrossfire(AMDGpu adlHandle)
        {
            var crossfireSupport = false;
            var crossfireComb = new ADLCrossfireComb();
            var crossfireInfo = new ADLCrossfireInfo();
            var result = ADL.ADL_Adapter_CrossFire_Get(adlHandle.AdapterIndex, ref crossfireComb, ref crossfireInfo);

            LOG.Debug(string.Format("GetCrossfire: {0}.", result));

            if (result == ADLResult.ADL_OK)
            {
                // Only a Supported value of exactly 1 counts; a failed call reports false.
                crossfireSupport = crossfireInfo.Supported == 1;
            }

            return crossfireSupport;
        }

        /// <summary>
        /// Gets information about an AMD GPU from OpenCL
        /// </summary>
        /// <param name="adlHandle">AMD GPU handle</param>
        /// <param name="info">information about GPU</param>
        /// <returns>information about GPU</returns>
        public string GetInfoFromOpenCL(AMDGpu adlHandle, CLDeviceInfo info)
        {
            var newInfo = string.Empty;

            try
            {
                // Passes the adapter name, vendor id, an empty string and the AMD PCIe id query to
                // OpenCLWrapper and converts its result to text.
                newInfo = OpenCLWrapper.GetInfoFromOpenCL(adlHandle.AdapterName, info,
                    adlHandle.VendorId, string.Empty, CLDeviceInfo.CL_DEVICE_PCIE_ID_AMD).ToString();
                LOG.Debug(string.Format("GetInfoFromOpenCL: {0}.", ADLResult.ADL_OK));
                return newInfo;
            }
            catch (Exception ex)
            {
                // Any exception, including one from calling ToString on a null result, is logged
                // and the empty string is returned.
                LOG.Debug("GetInfoFromOpenCL: Fail.");
                LOG.Debug(ex.Message);
            }

            return newInfo;
        }

        /// <summary>
        /// Returns the current number of cores for an AMD GPU
        /// </summary>
        /// <param name="adlHandle">AMD GPU handle</param>
        public int? GetNumberOfCores(AMDGpu adlHandle)
        {
            int? cores = null;
            var info = new ADLGraphicCoreInfo();
            var result = ADL.ADL2_Adapter_Graphic_Core_Info_Get(ADL.ADLContextHandle, adlHandle.AdapterIndex, ref info);

            LOG.Debug(string.Format("GetNumberOfCores: {0}.", result));

            // Both factors must be positive; for example 36 compute units × 64 processing elements
            // gives 2304 cores.
            if (result == ADLResult.ADL_OK && info.NumCUs > 0 && info.NumPEsPerCU > 0)
            {
                cores = info.NumCUs * info.NumPEsPerCU;
            }

            return cores;
        }

        /// <summary>
        /// Gets pixel fill rate for an AMD GPU
        /// </summary>
        /// <param name="adlHandle">AMD GPU handle</param>
        /// <returns>pixel fill rate in GigaPixels per second</returns>
        public double? GetPixelFillRate(AMDGpu adlHandle)
        {
            double? result = null;
            // A failed clock query becomes 0, which skips the calculation and leaves the result
            // null.
            double clockMHz = GetGPUClock(adlHandle) ?? 0;

            if (clockMHz > 0)
            {
                var clockHz = clockMHz * Math.Pow(10, 6);
                var rops = GetNumberOfROPs(adlHandle);

                if (rops > 0)
                {
                    // Hertz × ROPs divided by 10^9; for example 1500 MHz and 64 ROPs give 1.5e9 ×
                    // 64 / 1e9 = 96.
                    result = clockHz * rops / Math.Pow(10, 9);

                    LOG.Debug(string.Format("GetPixelFillRateMax: {0}.", ADLResult.ADL_OK));
                }
            }

            return result;
        }

        /// <summary>
        /// Gets ECC Status supported on specified GPU
        /// </summary>
        /// <param name="adlHandle">AMD GPU handle</param>
        /// <returns>ECC Status 1:disabled,2:enabled</returns>
        public int GetECCSupport(AMDGpu adlHandle)
        {
            // Returns 0 when the capability call fails or reports no ECC support.
            int eccSupport = 0;

            if (ADL.ADL2_Workstation_ECC_Caps(ADL.ADLContextHandle, adlHandle.AdapterIndex, out eccSupport) == ADLResult.ADL_OK)
            {
                // A nonzero capability value means ECC is supported, so the current mode is then
                // read.
                if (eccSupport != 0)
                {
                    int eccDefaultMode, eccCurrentMode, eccDesiredMode;

                    if (ADL.ADL2_Workstation_ECC_Get(ADL.ADLContextHandle, adlHandle.AdapterIndex, out eccDefaultMode, out eccCurrentMode, out eccDesiredMode) == ADLResult.ADL_OK)
                    {
                        //adl_mmd_ecc_state enum: 0:disabled
                        if (eccCurrentMode == 0)
                        {
                            // A current mode of 0 maps to 1; any mode other than 0 or 2 leaves the
                            // nonzero capability value in place.
                            eccSupport = 1; //Disabled
                        }
                        else if (eccCurrentMode == 2)
                        {
                            eccSupport = 2; //Enabled
                        }
                    }
                    else
                    {
                        // When the mode cannot be read, ECC is reported as disabled.
                        eccSupport = 1; //Disabled
                    }
                }
            }

            return eccSupport;
        }

        /// <summary>
        /// Gets ECC Single bit errors captured on specified GPU
        /// </summary>
        /// <param name="adlHandle">AMD GPU handle</param>
        /// <returns>ECC single bit errors,null incase of failure</returns>
        public Nullable<long> GetECCSingleBitErrors(AMDGpu adlHandle)
        {
            ADLECCData data = new ADLECCData();
            // Each ECC error getter makes its own ECCData query and returns one field; null means
            // the query failed.
            if (ADL.ADL2_Workstation_ECCData_Get(ADL.ADLContextHandle, adlHandle.AdapterIndex, ref data) == ADLResult.ADL_OK)
            {
                return data.Sec;
            }
            return null;
        }

        /// <summary>
        /// Gets ECC Double bit errors captured on specified GPU
        /// </summary>
        /// <param name="adlHandle">AMD GPU handle</param>
        /// <returns>ECC double bit errors,null incase of failure</returns>
        public Nullable<long> GetECCDoubleBitErrors(AMDGpu adlHandle)
        {
            ADLECCData data = new ADLECCData();
            // Same query as GetECCSingleBitErrors, returning the double-bit field instead.
            if (ADL.ADL2_Workstation_ECCData_Get(ADL.ADLContextHandle, adlHandle.AdapterIndex, ref data) == ADLResult.ADL_OK)
            {
                return data.Ded;
            }
            return null;
        }

        public double GPUClock(AMDGpu adlHandle)
        {
            double clock = 0;
            var adlPmActivity = new ADLPMActivity();
            var result = ADL_ADLPMActivity_Get(adlHandle, ref adlPmActivity);

            if (result == ADLResult.ADL_OK && adlPmActivity.EngineClock >= 0)
            {
                clock = Convert.ToDouble(adlPmActivity.EngineClock);
                // Divides the raw engine clock by 100, so 120000 gives 1200; zero, negative or
                // failed readings all return 0.
                clock = clock / 100;
            }

            if (clock > 0)
            {
                LOG.Debug("GPUClock: Success");
                return clock;
            }
            LOG.Debug("GPUClock: Fail");
            return 0;
        }

        public double GPUUtilization(AMDGpu adlHandle)
        {
            double fractionUsed = 0;
            var adlPmActivity = new ADLPMActivity();
            var result = ADL_ADLPMActivity_Get(adlHandle, ref adlPmActivity);

            if (result == ADLResult.ADL_OK && adlPmActivity.ActivityPercent >= 0)
            {
                fractionUsed = Convert.ToDouble(adlPmActivity.ActivityPercent);
                // Turns the percentage into a fraction, so 45 gives 0.45; an idle GPU at 0 returns
                // 0, the same as a failed call.
                fractionUsed = fractionUsed / 100;
            }

            if (fractionUsed > 0)
            {
                LOG.Debug("GPUUtilization: Success");
                return fractionUsed;
            }
            LOG.Debug("GPUUtilization: Fail");
            return 0;
        }

        public double MemoryClock(AMDGpu adlHandle)
        {
            double clock = 0;
            var adlPmActivity = new ADLPMActivity();
            var result = ADL_ADLPMActivity_Get(adlHandle, ref adlPmActivity);

            if (result == ADLResult.ADL_OK && adlPmActivity.MemoryClock >= 0)
            {
                clock = Convert.ToDouble(adlPmActivity.MemoryClock);
                // Same scaling as GPUClock: a raw 87500 gives 875.
                clock = clock / 100;
            }

            if (clock > 0)
            {
                LOG.Debug("MemoryClock: Success");
                return clock;
            }
            LOG.Debug("MemoryClock: Fail");
            return 0;
        }
        public double GetVideoEngineUtilization(AMDGpu adlHandle)
        {
            LOG.Debug("GetVideoEngineUtilization.");
            var stateEx = ADL_Overdrive6_StateEx_Get(adlHandle);
            // The percentage is returned unscaled, unlike GPUUtilization; zero or negative values,
            // including those from a failed call, give 0.0.
            if (stateEx.EngineClockPercent > 0)
                return stateEx.EngineClockPercent;

            return 0.0;
        }

        public double GetMemoryControllerUtilization(AMDGpu adlHandle)
        {
            LOG.Debug("GetMemoryControllerUtilization.");
            var stateEx = ADL_Overdrive6_StateEx_Get(adlHandle);
            // Uses the same current-state query as GetVideoEngineUtilization but reads the memory
            // clock percentage, also returned unscaled.
            if (stateEx.MemoryClockPercent > 0)
                return stateEx.MemoryClockPercent;

            return 0.0;
        }
        #endregion Public Methods
    }
}
