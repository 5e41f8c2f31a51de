/*
 * Queries NVIDIA GPUs through the delegates held by NVAPI and turns their status codes and structs
 * into plain values. Constructing the wrapper first enumerates the physical GPUs into a static
 * handle array and count, and callers then pass one of those handles into each probing method.
 * Each probe logs the status it gets back and falls back to a sentinel when the status is not OK:
 * -1, 0, null or an empty string, depending on the method. Derived figures such as memory clock,
 * memory bandwidth and fill rates combine several probes with unit conversions.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using System;
using System.Text;

namespace HPGraphicsAnalytics.Nvidia.NVAPI
{
    /// <summary>
    /// Instances hold no data of their own: the handles and the GPU count are static, so every
    /// instance shares them, and each new instance replaces them.
    /// </summary>
    class NVAPIWrapper
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(NVAPIWrapper));

        /// <summary>
        /// Only the first NumberOfGpus entries come from the driver. The remaining slots of the
        /// 64-slot array keep default handles.
        /// </summary>
        public static NvPhysicalGpuHandle[] NVAPIHandles = null;

        /// <summary>
        /// Written through the enumeration call's out argument. It keeps its previous value when
        /// the enumeration delegate is missing.
        /// </summary>
        public static int NumberOfGpus = 0;

        /// <summary>
        /// Enumeration runs here, so the handle array exists before any probe is called with one of
        /// its handles.
        /// </summary>
        public NVAPIWrapper()
        {
            GetHandles();
        }

        private void GetHandles()
        {
            LOG.Debug("Getting NVAPI device handles.");
            // The array is replaced before the delegate check. Even when enumeration cannot run,
            // NVAPIHandles is non-null and holds 64 default handles.
            NVAPIHandles = new NvPhysicalGpuHandle[64];

            // A null delegate means the entry point is not bound. The method returns without
            // touching NumberOfGpus.
            if (NVAPI.NvAPI_EnumPhysicalGPUs == null)
            {
                LOG.Warn("NvAPI_EnumPhysicalGPUs delegate function not available.");
                return;
            }

            // Because the count is an out argument, NumberOfGpus is assigned by this call even
            // when the status checked below is not OK.
            NvStatus result = NVAPI.NvAPI_EnumPhysicalGPUs(NVAPIHandles, out NumberOfGpus);

            // A failed enumeration is only logged at debug level. No exception reaches the
            // constructor, and the array keeps whatever the call wrote into it.
            if (result != NvStatus.OK)
            {
                LOG.Debug(String.Format("NvAPI_EnumPhysicalGPUs: {0}.", result));
                return;
            }
        }
        #region probing functions

        /// <summary>
        /// Decodes the board number bytes as ASCII and strips every NUL, so padding in the fixed
        /// buffer does not reach the caller. A non-OK status gives an empty string.
        /// </summary>
        public string NvAPI_GPU_GetBoardInfo(NvPhysicalGpuHandle gpuHandle)
        {
            NvBoardInfo boardInfo = new NvBoardInfo();
            // The version constant is set before the call so the struct carries the layout version
            // the call expects. The other struct-based probes below follow the same pattern.
            boardInfo.Version = NVAPI.GPU_BOARD_INFO_VER;

            NvStatus result = NVAPI.NvAPI_GPU_GetBoardInfo(gpuHandle, ref boardInfo);
            LOG.Debug(String.Format("NvAPI_GPU_GetBoardInfo: {0}.", result));

            if (result == NvStatus.OK)
                return Encoding.ASCII.GetString(boardInfo.BoardNumber).Replace("\0", "");

            return string.Empty;
        }

        /// <summary>
        /// Fills a 288-entry clock array and logs the status. The struct stays local, and the
        /// method returns 0 whatever the status.
        /// </summary>
        public int NvAPI_GPU_GetAllClocks(NvPhysicalGpuHandle gpuHandle)
        {
            NvClocks allClocks = new NvClocks();
            allClocks.Version = NVAPI.GPU_CLOCKS_VER;
            allClocks.Clocks = new uint[288];

            NvStatus result = NVAPI.NvAPI_GPU_GetAllClocks(gpuHandle, ref allClocks);
            LOG.Debug(String.Format("NvAPI_GPU_GetAllClocks: {0}.", result));

            return 0;
        }

        /// <summary>
        /// -1 stands for a failed call, so callers can tell it apart from a reported count of zero.
        /// </summary>
        public int NvAPI_GPU_GetShaderPipeCount(NvPhysicalGpuHandle gpuHandle)
        {
            int shaderPipeCount = 0;

            NvStatus result = NVAPI.NvAPI_GPU_GetShaderPipeCount(gpuHandle, out shaderPipeCount);
            LOG.Debug(String.Format("NvAPI_GPU_GetShaderPipeCount: {0}.", result));

            if (result == NvStatus.OK)
                return shaderPipeCount;

            return -1;
        }

        /// <summary>
        /// Same pattern as the pipe count: the driver's value on OK, -1 otherwise.
        /// </summary>
        public int NvAPI_GPU_GetShaderSubPipeCount(NvPhysicalGpuHandle gpuHandle)
        {
            int shaderSubPipeCount = 0;

            NvStatus result = NVAPI.NvAPI_GPU_GetShaderSubPipeCount(gpuHandle, out shaderSubPipeCount);
            LOG.Debug(String.Format("NvAPI_GPU_GetShaderSubPipeCount: {0}.", result));

            if (result == NvStatus.OK)
                return shaderSubPipeCount;

            return -1;
        }
       
        /// <summary>
        /// Returns the value from the out argument when the status is OK, and -1 otherwise.
        /// </summary>
        public int NvAPI_GPU_GetCurrentPCIEDownstreamWidth(NvPhysicalGpuHandle gpuHandle)
        {
            int currentSpeedLevel = 0;

            NvStatus result = NVAPI.NvAPI_GPU_GetCurrentPCIEDownstreamWidth(gpuHandle, out currentSpeedLevel);
            LOG.Debug(String.Format("NvAPI_GPU_GetCurrentPCIEDownstreamWidth: {0}.", result));

            if (result == NvStatus.OK)
                return currentSpeedLevel;

            return -1;
        }

        /// <summary>
        /// Fills a local power topology struct with room for 4 entries. Nothing is returned, so the
        /// logged status is the only outcome a caller can see.
        /// </summary>
        public void NvAPI_GPU_ClientPowerTopologyGetInfo(NvPhysicalGpuHandle gpuHandle)
        {
            NvPowerTopology powerTopologyInfo = new NvPowerTopology();
            powerTopologyInfo.version = NVAPI.GPU_POWER_TOPOLOGY_VER;
            powerTopologyInfo.powerTopologyInfo = new PowerTopologyInfo[4];

            NvStatus result = NVAPI.NvAPI_GPU_ClientPowerTopologyGetInfo(gpuHandle, ref powerTopologyInfo);
            LOG.Debug(String.Format("NvAPI_GPU_ClientPowerTopologyGetInfo: {0}.", result));
        }

        /// <summary>
        /// inputFlags is passed straight to the driver. On failure a new default struct is returned
        /// instead of the partly filled one, so callers never receive data from a failed call.
        /// </summary>
        public PerformanceStatesInfo NvAPI_GPU_GetPstatesInfoEx(NvPhysicalGpuHandle gpuHandle, int inputFlags = 0)
        {
            PerformanceStatesInfo pStates = new PerformanceStatesInfo();
            pStates.Version = NVAPI.GPU_PSTATES_EX_VER;

            NvStatus result = NVAPI.NvAPI_GPU_GetPstatesInfoEx(gpuHandle, ref pStates, inputFlags);
            LOG.Debug(String.Format("NvAPI_GPU_GetPstatesInfoEx: {0}.", result));

            if (result == NvStatus.OK)
                return pStates;

            return new PerformanceStatesInfo();
        }

        /// <summary>
        /// Reads only performance state 0. It walks its first NumberOfClocks clock entries, and the
        /// first present entry whose domain matches and whose requested field is positive wins,
        /// divided by 1000; for example, 1,350,000 becomes 1350. No match, or a failed pstates
        /// query, gives -1.
        /// </summary>
        public double GetPStatePowerInfo(NvPhysicalGpuHandle gpuHandle, NvClockDomain domainField, ClockDependentInfoField dependentField)
        {
            PerformanceStates20Info pstates20 = NvAPI_GPU_GetPstates20(gpuHandle);

            // Conversion for milli units.
            double convUnit = 1000.0;

            if (pstates20.IsPresent)
            {
                if (pstates20.PerformanceStates[0].IsPresent)
                {
                    // The loop runs to NumberOfClocks, the count reported by the driver, not the
                    // length of the Clocks array.
                    for (int i = 0; i < pstates20.NumberOfClocks; i++)
                    {
                        // An entry with the right domain but a zero field only breaks out of the
                        // switch. The loop then goes on to later entries of the same domain.
                        if (pstates20.PerformanceStates[0].Clocks[i].IsPresent && pstates20.PerformanceStates[0].Clocks[i].DomainId == domainField)
                        {
                            switch (dependentField)
                            {
                                case ClockDependentInfoField.MinimumVoltage:
                                    if (pstates20.PerformanceStates[0].Clocks[i].ClockDependentInfo.Range.MinimumVoltage > 0)
                                        return pstates20.PerformanceStates[0].Clocks[i].ClockDependentInfo.Range.MinimumVoltage / convUnit;
                                    break;
                                case ClockDependentInfoField.MinimumFrequency:
                                    if (pstates20.PerformanceStates[0].Clocks[i].ClockDependentInfo.Range.MinimumFrequency > 0)
                                        return pstates20.PerformanceStates[0].Clocks[i].ClockDependentInfo.Range.MinimumFrequency / convUnit;
                                    break;
                                case ClockDependentInfoField.MaximumVoltage:
                                    if (pstates20.PerformanceStates[0].Clocks[i].ClockDependentInfo.Range.MaximumVoltage > 0)
                                        return pstates20.PerformanceStates[0].Clocks[i].ClockDependentInfo.Range.MaximumVoltage / convUnit;
                                    break;
                                case ClockDependentInfoField.MaximumFrequency:
                                    if (pstates20.PerformanceStates[0].Clocks[i].ClockDependentInfo.Range.MaximumFrequency > 0)
                                        return pstates20.PerformanceStates[0].Clocks[i].ClockDependentInfo.Range.MaximumFrequency / convUnit;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                // This line is logged whenever the struct is present, whether or not a value was
                // found, so an OK here does not mean a value is returned.
                LOG.Debug(String.Format("GetMaxPower: {0}.", NvStatus.OK));
            }

            return -1;
        }

        /// <summary>
        /// The GPU counts as active when the pstates20 struct reports IsPresent. A failed query
        /// yields a freshly constructed struct, so in that case the answer rests on that struct's
        /// IsPresent.
        /// </summary>
        public bool IsGPUActive(NvPhysicalGpuHandle gpuHandle)
        {
            PerformanceStates20Info info = NvAPI_GPU_GetPstates20(gpuHandle);

            if (info.IsPresent)
            {
                LOG.Debug(String.Format("IsGPUActive: {0}.", NvStatus.OK));
                return true;
            }

            return false;
        }

        /// <summary>
        /// -1 stands for a failed call.
        /// </summary>
        public int NvAPI_GPU_GetBusId(NvPhysicalGpuHandle gpuHandle)
        {
            int busId = 0;
            NvStatus result = NVAPI.NvAPI_GPU_GetBusId(gpuHandle, out busId);
            LOG.Debug(String.Format("NvAPI_GPU_GetBusId: {0}.", result));

            if (result == NvStatus.OK)
                return busId;

            return -1;
        }

        /// <summary>
        /// One call fetches all four identifiers, and field picks which one is formatted. A failed
        /// call or an unlisted field gives an empty string.
        /// </summary>
        public string NvAPI_GPU_GetPCIIdentifiers(NvPhysicalGpuHandle gpuHandle, PCIInfoField field)
        {
            int deviceId, subSystemId, revisionId, extDeviceId;

            NvStatus result = NVAPI.NvAPI_GPU_GetPCIIdentifiers(gpuHandle, out deviceId, out subSystemId, out revisionId, out extDeviceId);
            LOG.Debug(String.Format("NvAPI_GPU_GetPCIIdentifiers: {0}.", result));

            if (result == NvStatus.OK)
            {
                switch (field)
                {
                    case PCIInfoField.DeviceId:
                        // X8 pads to eight hex digits before the first four are taken, so the high
                        // 16 bits are kept: 0x12345678 gives "1234".
                        return deviceId.ToString("X8").Substring(0, 4); // returns value in Hex.

                    case PCIInfoField.SubSystemId:
                        string subSystemIdHex = subSystemId.ToString("X8");
                        // The padded eight digits are split into two halves joined by a dash:
                        // 0x12345678 gives "1234-5678".
                        return subSystemIdHex.Substring(0, 4) + "-" + subSystemIdHex.Substring(4, 4);

                    case PCIInfoField.RevisionId:
                        // X2 pads to at least two digits, so 10 gives "0A". Larger values give
                        // more digits.
                        return revisionId.ToString("X2"); // returns value in Hex.

                    case PCIInfoField.ExtDeviceId:
                        // X4 pads to at least four digits, so 255 gives "00FF".
                        return extDeviceId.ToString("X4"); // returns value in Hex.

                    default:
                        break;
                }
            }

            return string.Empty;
        }

        public string NvAPI_GPU_GetFullName(NvPhysicalGpuHandle gpuHandle)
        {
            // The builder's 64-character capacity is the buffer the marshalled call writes the
            // name into.
            StringBuilder fullName = new StringBuilder(64);

            NvStatus result = NVAPI.NvAPI_GPU_GetFullName(gpuHandle, fullName);
            LOG.Debug(String.Format("NvAPI_GPU_GetFullName: {0}.", result));

            if (result == NvStatus.OK)
                return fullName.ToString();

            return string.Empty;
        }

        public string NvAPI_GPU_GetShortName(NvPhysicalGpuHandle gpuHandle)
        {
            // Same 64-character buffer as the full name. An empty string means the call failed.
            StringBuilder gpuName = new StringBuilder(64);

            NvStatus result = NVAPI.NvAPI_GPU_GetShortName(gpuHandle, gpuName);
            LOG.Debug(String.Format("NvAPI_GPU_GetShortName: {0}.", result));

            if (result == NvStatus.OK)
                return gpuName.ToString();

            return string.Empty;
        }

        /// <summary>
        /// Returns the enum name of the bus type. A value with no name comes back as its digits,
        /// and failure gives an empty string.
        /// </summary>
        public string NvAPI_GPU_GetBusType(NvPhysicalGpuHandle gpuHandle)
        {
            NvBusType type = NvBusType.UNDEFINED;

            NvStatus result = NVAPI.NvAPI_GPU_GetBusType(gpuHandle, out type);
            LOG.Debug(String.Format("NvAPI_GPU_GetBusType: {0}.", result));

            if (result == NvStatus.OK)
                return type.ToString();

            return string.Empty;
        }

        /// <summary>
        /// The returned dynamic's runtime type depends on field. Transfer rate and generation give
        /// a double, lane count gives an int, and version gives the raw Version field. A failed
        /// call, an unlisted field or an unmapped generation gives null. Only entry 0 of the 10
        /// allocated performance-state slots is read.
        /// </summary>
        public dynamic NvAPI_GPU_GetPCIEInfo<T>(NvPhysicalGpuHandle gpuHandle, PCIeInfoField field)
        {
            PCIeInfo deviceInfo = new PCIeInfo();
            deviceInfo.Version = NVAPI.GPU_PCIE_INFO_VER;
            deviceInfo.PCIePerformanceStateInfos = new PCIePerformanceStateInfo[10];

            NvStatus result = NVAPI.NvAPI_GPU_GetPCIEInfo(gpuHandle, ref deviceInfo);
            LOG.Debug(String.Format("NvAPI_GPU_GetPCIEInfo: {0}.", result));

            if (result == NvStatus.OK)
            {
                switch (field)
                {
                    case PCIeInfoField.TransferRate:
                        // Dividing by 1000.0 yields a double, so a reported 8000 becomes 8.0.
                        return deviceInfo.PCIePerformanceStateInfos[0].TransferRate / 1000.0;

                    case PCIeInfoField.Version:
                        return deviceInfo.PCIePerformanceStateInfos[0].Version;

                    case PCIeInfoField.LanesNumber:
                        return (int)deviceInfo.PCIePerformanceStateInfos[0].LanesNumber;

                    case PCIeInfoField.Generation:
                        // Only the four listed generations map to numbers. Any other generation
                        // yields null, the same as a failed call.
                        switch (deviceInfo.PCIePerformanceStateInfos[0].Generation)
                        {
                            case PCIeGeneration.PCIe1:
                                return 1.0;
                            case PCIeGeneration.PCIe1Minor1:
                                return 1.1;
                            case PCIeGeneration.PCIe2:
                                return 2.0;
                            case PCIeGeneration.PCIe3:
                                return 3.0;
                            default:
                                return null;
                        }

                    default:
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// Only sensor 0 is read. A failed call, a Count that the driver sets to 0, or an unlisted
        /// field gives -1, which callers must tell apart from real readings.
        /// </summary>
        public double NvAPI_GPU_GetThermalSettings(NvPhysicalGpuHandle gpuHandle, NvThermalTarget thermalTarget, ThermalSensorField field)
        {
            NvGPUThermalSettings thermalSettings = new NvGPUThermalSettings();
            thermalSettings.Version = NVAPI.GPU_THERMAL_SETTINGS_VER;
            thermalSettings.Count = 3; // MAX sensors per GPU
            thermalSettings.Sensor = new NvSensor[3]; // MAX sensors per GPU

            NvStatus result = NVAPI.NvAPI_GPU_GetThermalSettings(gpuHandle, thermalTarget, ref thermalSettings);
            LOG.Debug(String.Format("NvAPI_GPU_GetThermalSettings: {0}.", result));

            // The Count test keeps Sensor[0] from being read when the driver reports no sensors.
            if (result == NvStatus.OK && thermalSettings.Count > 0)
            {
                switch (field)
                {
                    case ThermalSensorField.Controller:
                        return thermalSettings.Sensor[0].Controller;

                    case ThermalSensorField.CurrentTemperature:
                        return thermalSettings.Sensor[0].CurrentTemperature;

                    case ThermalSensorField.DefaultMinTemperature:
                        return thermalSettings.Sensor[0].DefaultMinTemperature;

                    case ThermalSensorField.DefaultMaxTemperature:
                        return thermalSettings.Sensor[0].DefaultMaxTemperature;

                    case ThermalSensorField.Target:
                        // Target is cast to int before being widened to the double return type.
                        return (int)thermalSettings.Sensor[0].Target;

                    default:
                        break;
                }
            }

            return -1;
        }

        /// <summary>
        /// Unlike most string probes here, failure yields null rather than an empty string, so
        /// callers must check for null.
        /// </summary>
        public string NvAPI_GPU_GetGPUType(NvPhysicalGpuHandle gpuHandle)
        {
            NvGpuType gpuType = NvGpuType.UNKNOWN;

            NvStatus result = NVAPI.NvAPI_GPU_GetGPUType(gpuHandle, out gpuType);
            LOG.Debug(String.Format("NvAPI_GPU_GetGPUType: {0}.", result));

            if (result == NvStatus.OK)
                return gpuType.ToString();

            return null;
        }

        /// <summary>
        /// The numeric value of clockDomain indexes the 32-entry Clocks array, so it must be below
        /// 32. The result is the frequency divided by 1000 as a double, so 1,750,000 becomes 1750.
        /// A failed call, an absent domain or a non-positive value gives the int 0, whatever the
        /// type argument.
        /// </summary>
        public dynamic NvAPI_GPU_GetAllClockFrequencies<T>(NvPhysicalGpuHandle gpuHandle, NvClockType clockType, NvClockDomain clockDomain)
        {
            ClockFrequencies clockFrequencies = new ClockFrequencies();
            clockFrequencies.Version = NVAPI.GPU_CLOCKS_FREQUENCIES_VER;
            // The clock type goes into the struct, so a single call returns every domain for that
            // type.
            clockFrequencies.ClockType = (uint)clockType;
            clockFrequencies.Clocks = new ClockDomainInfo[32];

            NvStatus result = NVAPI.NvAPI_GPU_GetAllClockFrequencies(gpuHandle, ref clockFrequencies);
            LOG.Debug(String.Format("NvAPI_GPU_GetAllClockFrequencies: {0}.", result));

            // IsPresent is checked first so that a slot the driver did not fill is not read as a
            // frequency.
            if (result == NvStatus.OK && clockFrequencies.Clocks[(int)clockDomain].IsPresent)
            {
                double frequency = clockFrequencies.Clocks[(int)clockDomain].Frequency / 1000.0;
                if (frequency > 0)
                {
                    return frequency;
                }
            }

            return 0;
        }

        /// <summary>
        /// Converts the chosen field from KB to MB by integer division, so 8,388,608 becomes 8192
        /// and 1,500 becomes 1. Zero or negative values are returned unchanged. A failed call or an
        /// unlisted field gives null.
        /// </summary>
        public int? NvAPI_GPU_GetMemoryInfo(NvPhysicalGpuHandle gpuHandle, MemoryInfoField field)
        {
            NvMemoryInfo memoryInfo = new NvMemoryInfo();
            memoryInfo.Version = NVAPI.GPU_MEMORY_INFO_VER;

            NvStatus result = NVAPI.NvAPI_GPU_GetMemoryInfo(gpuHandle, ref memoryInfo);
            LOG.Debug(String.Format("NvAPI_GPU_GetMemoryInfo: {0}.", result));

            int kb = 1024; // For converting from KB to MB.

            if (result == NvStatus.OK)
            {
                switch (field)
                {
                    case MemoryInfoField.DedicatedVideoMemory:
                        int dedicatedVideoMemory = memoryInfo.DedicatedVideoMemory;
                        if (dedicatedVideoMemory > 0)
                            dedicatedVideoMemory = dedicatedVideoMemory / kb;
                        return dedicatedVideoMemory;

                    case MemoryInfoField.AvailableDedicatedVideoMemory:
                        int availableDedicatedVideoMemory = memoryInfo.AvailableDedicatedVideoMemory;
                        if (availableDedicatedVideoMemory > 0)
                            availableDedicatedVideoMemory = availableDedicatedVideoMemory / kb;
                        return availableDedicatedVideoMemory;

                    case MemoryInfoField.SystemVideoMemory:
                        int systemVideoMemory = memoryInfo.SystemVideoMemory;
                        if (systemVideoMemory > 0)
                            systemVideoMemory = systemVideoMemory / kb;
                        return systemVideoMemory;

                    case MemoryInfoField.SharedSystemMemory:
                        int sharedSystemMemory = memoryInfo.SharedSystemMemory;
                        if (sharedSystemMemory > 0)
                            sharedSystemMemory = sharedSystemMemory / kb;
                        return sharedSystemMemory;

                    case MemoryInfoField.CurrentAvailableDedicatedVideoMemory:
                        int currentAvailableDedicatedVideoMemory = memoryInfo.CurrentAvailableDedicatedVideoMemory;
                        if (currentAvailableDedicatedVideoMemory > 0)
                            currentAvailableDedicatedVideoMemory = currentAvailableDedicatedVideoMemory / kb;
                        return currentAvailableDedicatedVideoMemory;

                    default:
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// Enabled is checked before supported, so a GPU that reports both gives 2. A failed call
        /// gives 0, the same as no support.
        /// </summary>
        public int NvAPI_GPU_GetECCStatusInfo(NvPhysicalGpuHandle gpuHandle)
        {
            ECCStatusInfo eccStatusInfo = new ECCStatusInfo();
            eccStatusInfo.Version = NVAPI.ECC_STATUS_INFO_VER;

            NvStatus result = NVAPI.NvAPI_GPU_GetECCStatusInfo(gpuHandle, ref eccStatusInfo);
            LOG.Debug(String.Format("NvAPI_GPU_GetECCStatusInfo: {0}.", result));

            if (result == NvStatus.OK)
            {
                if (eccStatusInfo.IsEnabled)
                    return 2; // Enabled

                if (eccStatusInfo.IsSupported)
                    return 1; // Disabled
            }

            return 0; // Not Supported
        }

        /// <summary>
        /// Gives the aggregated single-bit count. Null means only that the call failed, so 0 is a
        /// reported count of no errors.
        /// </summary>
        public long? GetECCSingleBitErrors(NvPhysicalGpuHandle gpuHandle)
        {
            ECCErrorInfo eccErrorInfo = new ECCErrorInfo();
            eccErrorInfo.Version = NVAPI.ECC_ERROR_INFO_VER;

            NvStatus result = NVAPI.NvAPI_GPU_GetECCErrorInfo(gpuHandle, ref eccErrorInfo);
            LOG.Debug(String.Format("NvAPI_GPU_GetSharedMemorySize: {0}.", result));

            if (result == NvStatus.OK)
                return eccErrorInfo.AggregatedErrors.SingleBitErrors;

            return null;
        }

        /// <summary>
        /// Same as the single-bit query, but returns the aggregated double-bit count.
        /// </summary>
        public long? GetECCDoubleBitErrors(NvPhysicalGpuHandle gpuHandle)
        {
            ECCErrorInfo eccErrorInfo = new ECCErrorInfo();
            eccErrorInfo.Version = NVAPI.ECC_ERROR_INFO_VER;

            NvStatus result = NVAPI.NvAPI_GPU_GetECCErrorInfo(gpuHandle, ref eccErrorInfo);
            LOG.Debug(String.Format("NvAPI_GPU_GetSharedMemorySize: {0}.", result));

            if (result == NvStatus.OK)
                return eccErrorInfo.AggregatedErrors.DoubleBitErrors;

            return null;
        }

        /// <summary>
        /// Builds on the MB value from NvAPI_GPU_GetMemoryInfo. A null, zero or negative value
        /// returns null before any conversion.
        /// </summary>
        public int? NvAPI_GPU_GetSharedMemorySize(NvPhysicalGpuHandle gpuHandle)
        {
            int? sharedSystemMemory = NvAPI_GPU_GetMemoryInfo(gpuHandle, MemoryInfoField.SharedSystemMemory);

            if (sharedSystemMemory != null && sharedSystemMemory > 0)
            {
                LOG.Debug(String.Format("NvAPI_GPU_GetSharedMemorySize: {0}.", NvStatus.OK));
                try
                {
                    // The cast to int drops any fractional part of the converted value, so 7.9
                    // would become 7.
                    sharedSystemMemory = (int)FileSizeConvertor.ConvertMBToGB((double)sharedSystemMemory);
                }
                catch (Exception)
                {
                    // A conversion exception is swallowed after logging and turns the result into
                    // null.
                    LOG.Debug("Conversion error.");
                    sharedSystemMemory = null;

                }
            }
            else
            {
                LOG.Debug(String.Format("NvAPI_GPU_GetSharedMemorySize: {0}.", NvStatus.ERROR));
                return null;
            }

            return sharedSystemMemory;
        }

        /// <summary>
        /// Gives the data transfers per clock for a memory type: 1 for SDRAM and 2 for the listed
        /// double-rate types. Any other type gives 0.
        /// </summary>
        private int GetBitsPerClockByMemoryType(NvRamType ramType)
        {
            switch (ramType)
            {
                case NvRamType.SDRAM:
                    return 1;
                case NvRamType.DDR1:
                case NvRamType.DDR2:
                case NvRamType.GDDR2:
                case NvRamType.GDDR3:
                case NvRamType.GDDR4:
                case NvRamType.DDR3:
                case NvRamType.GDDR5:
                case NvRamType.LPDDR2:
                case NvRamType.GDDR5X:
                case NvRamType.HBM2:
                case NvRamType.GDDR6:
                case NvRamType.GDDR6X:
                    return 2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The returned dynamic varies by path. With memoryBoostClock it is the raw clock for
        /// clockType, including 0, or null when that clock is null or negative. Otherwise it is the
        /// clock divided by the transfers per clock, or the int 0 when the clock is not positive or
        /// the memory type gives no transfers.
        /// </summary>
        public dynamic GetMemoryClock<T>(NvPhysicalGpuHandle gpuHandle, bool memoryBoostClock = false, NvClockType clockType = NvClockType.BaseClock)
        {
            // The returned dynamic can be a double or the int 0. Either one converts into the
            // nullable double.
            double? currentMemoryClock = NvAPI_GPU_GetAllClockFrequencies<double?>(gpuHandle, clockType, NvClockDomain.Memory);


            if (memoryBoostClock)
            {
                if (currentMemoryClock != null && currentMemoryClock >= 0)
                {
                    LOG.Debug(String.Format("GetMemoryClock: {0}.", NvStatus.OK));
                    return currentMemoryClock;
                }
            }
            else
            {
                // The memory type name is parsed back into NvRamType. A null type name parses as
                // Unknown, and a type with no transfers per clock gives 0 as an invalid clock does.
                Enum.TryParse(this.NvAPI_GPU_GetRamType(gpuHandle), out NvRamType ramType);
                int memoryBitsPerClock = GetBitsPerClockByMemoryType(ramType);
                if (currentMemoryClock != null && currentMemoryClock > 0 && memoryBitsPerClock > 0)
                {
                    // The reported memory clock is divided by the bits moved per clock, so 3500 on
                    // a double-rate type becomes 1750. With memoryBoostClock set this division is
                    // skipped and the raw value is returned.
                    currentMemoryClock /= memoryBitsPerClock;

                    LOG.Debug(String.Format("GetMemoryClock: {0}.", NvStatus.OK));
                    return currentMemoryClock;
                }
                // This 0 also covers an unknown or unlisted memory type, so callers cannot tell it
                // apart from a zero clock.
                return 0;
            }

            return null;
        }

        /// <summary>
        /// Computes clock × bus width ÷ 8 × multiplier ÷ 1000. With curBandwidth the current memory
        /// clock is used, otherwise the base clock. For example, 1750 and 256 bits give 448,000,
        /// then 56,000, then 56,000 × m for a multiplier m, which ends as 56 × m.
        /// </summary>
        public dynamic GetMemoryBandwidth<T>(NvPhysicalGpuHandle gpuHandle, bool curBandwidth = false)
        {
            double memoryClock = 0;

            if (curBandwidth)
                memoryClock = this.GetMemoryClock<double>(gpuHandle, false, NvClockType.CurrentClock);
            else
                memoryClock = this.GetMemoryClock<double>(gpuHandle, false, NvClockType.BaseClock);

            // A null bus width makes the product below null. A null product fails the > 0 test,
            // and the method returns 0.
            double? gpuRamBusWidth = NvAPI_GPU_GetRamBusWidth(gpuHandle);

            // The memory type name is parsed as a GDDRMultiplier member; a name with no matching
            // member, or a null type, gives a multiplier of 0 and so a bandwidth of 0. An unnamed
            // type (its number) has a memory clock of 0 above, with the same result.
            int memoryMultiplier = Enum.TryParse(this.NvAPI_GPU_GetRamType(gpuHandle), out GDDRMultiplier multiplier) ? (int)multiplier : 0;
            int bitsPerByte = 8; // To convert bit numbers to byte number.
            int megabytesPerGigabyte = 1000; // To convert from MB to GB.


            // Both the current and base clock paths feed into this product, which is the only
            // place the bus width enters.
            double? memoryBandwidth = memoryClock * gpuRamBusWidth;

            // The two positivity tests split the failures. A zero clock or width skips straight to
            // the final return, while a zero multiplier is logged as an error first. Both give 0.
            if (memoryBandwidth > 0)
            {
                memoryBandwidth = memoryBandwidth / bitsPerByte;
                memoryBandwidth = memoryBandwidth * memoryMultiplier;

                if (memoryBandwidth > 0)
                {
                    memoryBandwidth = memoryBandwidth / megabytesPerGigabyte;

                    LOG.Debug(String.Format("GetMemoryBandwidth: {0}.", NvStatus.OK));
                    return memoryBandwidth;
                }

                LOG.Debug(String.Format("GetMemoryBandwidth: {0}.", NvStatus.ERROR));
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Returns the enum name so callers can parse it by name into other enums, as the memory
        /// clock and bandwidth code does.
        /// </summary>
        public string NvAPI_GPU_GetRamType(NvPhysicalGpuHandle gpuHandle)
        {
            NvRamType ramType = NvRamType.Unknown;

            NvStatus result = NVAPI.NvAPI_GPU_GetRamType(gpuHandle, out ramType);
            LOG.Debug(String.Format("NvAPI_GPU_GetRamType: {0}.", result));

            // A failed query gives null, which the memory clock and bandwidth take as a type with
            // no transfers per clock.
            if (result == NvStatus.OK && !ramType.ToString().Equals("") && !ramType.ToString().Equals("0"))
                return ramType.ToString();

            return null;
        }

        /// <summary>
        /// Null covers both a failed call and a zero or negative count.
        /// </summary>
        public int? NvAPI_GPU_GetGpuCoreCount(NvPhysicalGpuHandle gpuHandle)
        {
            int gpuCoreCount = 0;

            NvStatus result = NVAPI.NvAPI_GPU_GetGpuCoreCount(gpuHandle, out gpuCoreCount);
            LOG.Debug(String.Format("NvAPI_GPU_GetGpuCoreCount: {0}.", result));

            if (result == NvStatus.OK && gpuCoreCount > 0)
                return gpuCoreCount;

            return null;
        }

        /// <summary>
        /// Calls the same core-count entry point as NvAPI_GPU_GetGpuCoreCount, but keeps a zero or
        /// negative count and returns null only on failure.
        /// </summary>
        public int? NvAPI_GPU_GetGpuShaderCount(NvPhysicalGpuHandle gpuHandle)
        {
            int gpuShaderCount = 0;

            NvStatus result = NVAPI.NvAPI_GPU_GetGpuCoreCount(gpuHandle, out gpuShaderCount);
            LOG.Debug(String.Format("NvAPI_GPU_GetGpuShaderCount: {0}.", result));

            if (result == NvStatus.OK)
                return gpuShaderCount;

            return null;
        }

        /// <summary>
        /// Null on failure. The second debug line logs the width value itself, not the status.
        /// </summary>
        public int? NvAPI_GPU_GetRamBusWidth(NvPhysicalGpuHandle gpuHandle)
        {
            int gpuRamBusWidth = 0;

            NvStatus result = NVAPI.NvAPI_GPU_GetRamBusWidth(gpuHandle, out gpuRamBusWidth);
            LOG.Debug(String.Format("NvAPI_GPU_GetRamBusWidth: {0}.", result));

            if (result == NvStatus.OK)
            {
                LOG.Debug(String.Format("Test: NvAPI_GPU_GetRamBusWidth: {0}.", gpuRamBusWidth));
                return gpuRamBusWidth;
            }

            return null;
        }

        /// <summary>
        /// -1 on failure. GetTextureFillRateMax needs a positive count to go on.
        /// </summary>
        public int NvAPI_GPU_GetPartitionCount(NvPhysicalGpuHandle gpuHandle)
        {
            int partitionCount = 0;

            NvStatus result = NVAPI.NvAPI_GPU_GetPartitionCount(gpuHandle, out partitionCount);
            LOG.Debug(String.Format("NvAPI_GPU_GetPartitionCount: {0}.", result));

            if (result == NvStatus.OK)
                return partitionCount;

            return -1;
        }

        /// <summary>
        /// Multiplies the boost graphics clock by partitions × ROPs, then divides by 1000. For
        /// example, 1800 MHz with 4 partitions and 16 ROPs gives 115,200, reported as 115.2.
        /// </summary>
        public double? GetTextureFillRateMax(NvPhysicalGpuHandle gpuHandle)
        {
            // double conversion to convert from MHz to GHz.
            // When NvAPI_GPU_GetAllClockFrequencies gives value in MHz we need to divide with 1000 to get value in GHz.
            double convertMhzToGHz = 1000.0;

            double gpuClockMhz = 0;
            int ropCount;
            int partitionCount = NvAPI_GPU_GetPartitionCount(gpuHandle);

            double? textureFillRate = null;

            if (partitionCount > 0)
            {
                // The clock and ROP count are fetched only after the partition count has passed
                // the positive check.
                gpuClockMhz = this.NvAPI_GPU_GetAllClockFrequencies<double>(gpuHandle, NvClockType.BoostClock, NvClockDomain.Graphics);
                ropCount = GetROPCount(gpuHandle);
                
                // GetROPCount returns -1 on failure, so a failed ROP query gives a negative product
                // and the method returns null through the positive check below.
                int convertPixelsToTexels = partitionCount * ropCount;
                textureFillRate = gpuClockMhz * convertPixelsToTexels;

                if (textureFillRate > 0)
                {
                    textureFillRate = textureFillRate / convertMhzToGHz;
                    LOG.Debug(String.Format("GetTextureFillRateMax: {0}.", NvStatus.OK));
                    return textureFillRate;
                }
            }

            // A non-positive partition count, clock or product all end up here.
            return null;
        }

        /// <summary>
        /// -1 on failure. Both fill-rate methods rely on that negative value to fail their positive
        /// checks.
        /// </summary>
        public int GetROPCount(NvPhysicalGpuHandle gpuHandle)
        {
            int ropCount = 0;

            NvStatus result = NVAPI.NvAPI_GPU_GetROPCount(gpuHandle, out ropCount);
            LOG.Debug(String.Format("NvAPI_GPU_GetROPCount: {0}.", result));

            if (result == NvStatus.OK)
                return ropCount;

            return -1;
        }

        /// <summary>
        /// Uses the ROP count alone: 1800 MHz × 64 ROPs is 115,200, reported as 115.2. A failed ROP
        /// query (-1) or a zero clock makes the product non-positive, and the method returns null.
        /// </summary>
        public double? GetPixelFillRateMax(NvPhysicalGpuHandle gpuHandle)
        {
            // double conversion to convert from MHz to GHz.
            // When NvAPI_GPU_GetAllClockFrequencies gives value in MHz we need to divide with 1000 to get value in GHz.
            double convertMhzToGHz = 1000.0;

            // A failed frequency query comes back as the int 0, which the assignment widens to
            // 0.0, so the product below is 0.
            double gpuClockMhz = this.NvAPI_GPU_GetAllClockFrequencies<double>(gpuHandle, NvClockType.BoostClock, NvClockDomain.Graphics);
            int ropCount = GetROPCount(gpuHandle);

            double? pixelFillRate = gpuClockMhz * ropCount;

            if (pixelFillRate > 0)
            {
                pixelFillRate /= convertMhzToGHz;
                LOG.Debug(String.Format("GetPixelFillRateMax: {0}.", NvStatus.OK));
                return pixelFillRate;
            }

            return null;
        }

        /// <summary>
        /// The branch string is written into a 64-character buffer, but only the numeric driver
        /// version is used. A failed call or a non-positive version gives an empty string.
        /// </summary>
        public string NvAPI_SYS_GetDriverAndBranchVersion()
        {
            int driverVersion = 0;
            StringBuilder branchVersion = new StringBuilder(64);

            NvStatus result = NVAPI.NvAPI_SYS_GetDriverAndBranchVersion(out driverVersion, branchVersion);
            LOG.Debug(String.Format("NvAPI_SYS_GetDriverAndBranchVersion: {0}.", result));

            // The driver version is divided by 100 and written with two decimals, a decimal comma
            // replaced with a point, so 47214 becomes "472.14" and 47210 "472.10".
            if (result == NvStatus.OK && driverVersion > 0)
                return (driverVersion / 100.0).ToString("F2").Replace(",", ".");

            return string.Empty;
        }

        /// <summary>
        /// True only when the caps report more than one GPU in total and more than one SLI GPU. Any
        /// failure gives false.
        /// </summary>
        public bool NvAPI_D3D11_MultiGPU_GetCaps()
        {
            NvMultiGPUCaps multiGpuCaps = new NvMultiGPUCaps();
            NvStatus result = NVAPI.NvAPI_D3D11_MultiGPU_GetCaps(ref multiGpuCaps);
            LOG.Debug(String.Format("NvAPI_D3D11_MultiGPU_GetCaps: {0}.", result));

            if (result == NvStatus.OK && multiGpuCaps.nTotalGPUs > 1 && multiGpuCaps.nSLIGPUs > 1)
                return true;

            return false;
        }

        /// <summary>
        /// Looser than NvAPI_D3D11_MultiGPU_GetCaps: a single SLI GPU is enough. Only true or false
        /// is ever returned, never null.
        /// </summary>
        public bool? GetMultiGPUSupport()
        {
            NvMultiGPUCaps multiGpuCaps = new NvMultiGPUCaps();

            NvStatus result = NVAPI.NvAPI_D3D11_MultiGPU_GetCaps(ref multiGpuCaps);
            LOG.Debug(String.Format("GetMultiGPUSupport: {0}.", result));

            if (result == NvStatus.OK && multiGpuCaps.nSLIGPUs > 0)
                return true;

            return false;
        }

        /// <summary>
        /// The VBIOS version string from a 64-character buffer, or an empty string when the call
        /// fails.
        /// </summary>
        public string NvAPI_GPU_GetVbiosVersionString(NvPhysicalGpuHandle gpuHandle)
        {
            StringBuilder biosVersion = new StringBuilder(64);

            NvStatus result = NVAPI.NvAPI_GPU_GetVbiosVersionString(gpuHandle, biosVersion);
            LOG.Debug(String.Format("NvAPI_D3D11_MultiGPU_GetCaps: {0}.", result));

            if (result == NvStatus.OK)
                return biosVersion.ToString();

            return string.Empty;
        }

        /// <summary>
        /// Shared by GetPStatePowerInfo and IsGPUActive. On failure a new struct is returned
        /// instead of the partly filled one.
        /// </summary>
        public PerformanceStates20Info NvAPI_GPU_GetPstates20(NvPhysicalGpuHandle gpuHandle)
        {
            PerformanceStates20Info pstates20 = new PerformanceStates20Info();
            pstates20.Version = NVAPI.GPU_PSTATES20_VER;

            NvStatus result = NVAPI.NvAPI_GPU_GetPstates20(gpuHandle, ref pstates20);
            LOG.Debug(String.Format("NvAPI_GPU_GetPstates20: {0}.", result));

            if (result == NvStatus.OK)
                return pstates20;

            return new PerformanceStates20Info();
        }

        /// <summary>
        /// Reads the utilization entry indexed by dynamicPStatesType. A failed call and a
        /// non-positive percentage both give 0, so callers cannot tell an idle GPU from an error.
        /// </summary>
        public double NvAPI_GPU_GetDynamicPstatesInfoEx(NvPhysicalGpuHandle gpuHandle, GpuDynamicPStatesType dynamicPStatesType)
        {
            double utilization = 0;

            NvGpuDynamicPStatesInfoEx nvDynamicPStatesInfo = new NvGpuDynamicPStatesInfoEx();
            nvDynamicPStatesInfo.Version = NVAPI.NVAPI_GPU_DYNAMIC_PSTATES_INFO_EX_VER;

            NvStatus result = NVAPI.NvAPI_GPU_GetDynamicPstatesInfoEx(gpuHandle, ref nvDynamicPStatesInfo);
            LOG.Debug(String.Format("NvAPI_GPU_GetDynamicPstatesInfoEx: {0}.", result));

            // The numeric value of dynamicPStatesType must be a valid index into the Utilization
            // array the driver fills.
            if (result == NvStatus.OK)
                utilization = nvDynamicPStatesInfo.Utilization[(int)dynamicPStatesType].Percentage;

            if (utilization > 0)
                return utilization;

            return 0;
        }
        #endregion NvAPI Probing Functions
    }
}
