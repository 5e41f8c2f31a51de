/*
 * Collects Nvidia GPU data for four kinds of report: card facts, settings, live monitoring and
 * temperatures. It does this by pairing each GPU's NVAPI handle with the NVML handle at the same
 * index. Setup creates both wrappers and reorders the static NVML handle array so that index i in
 * both handle lists has the same bus id, and every Collect method re-runs that setup through
 * CheckWrappersAreValid whenever a wrapper is missing. A static flag, set from monitor on/off
 * events, marks the device as suspended; collection is skipped while it is set, and each native
 * query re-checks it so a collection already running stops querying once the monitor turns off. A
 * failure on one GPU leaves a null slot in the returned array instead of ending the whole
 * collection.
 */
using System;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;
using HPGraphicsAnalytics.Nvidia.NVAPI;
using HPGraphicsAnalytics.Nvidia.NVML;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Helper;

namespace HPGraphicsAnalytics.Nvidia
{
    /// <summary>
    /// Overrides the four Collect methods of GraphicsAnalytics. Each returns an empty array when
    /// the wrappers cannot be set up or the device is suspended, and otherwise an array with one
    /// slot per GPU counted by NVAPIWrapper.NumberOfGpus.
    /// </summary>
    public class Nvidia : GraphicsAnalytics
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(Nvidia));
        /// <summary>
        /// Both wrappers are null until Initialize succeeds, and are set back to null when the GPU
        /// counts disagree; CheckWrappersAreValid treats either one being null as a reason to run
        /// Initialize again.
        /// </summary>
        private NVMLWrapper nvmlWrapper;
        private NVAPIWrapper nvapiWrapper;

        /// <summary>
        /// Static, so every Nvidia instance shares it, and only the monitor event handler writes
        /// it. It starts false and stays false if the static constructor found no monitor helper to
        /// subscribe to.
        /// </summary>
        private static bool IsDeviceInSuspendedState { get; set; } = false;
        /// <summary>
        /// Runs once for the type, before its first use. The subscription is made only if
        /// GPUInfoPowerForm.Instance and its MonitorStateEventsHelper already exist at that moment;
        /// the null-conditional prevents a NullReferenceException when the form is absent, and no
        /// later attempt to subscribe is made.
        /// </summary>
        static Nvidia()
        {
            if (GPUInfoPowerForm.Instance?.MonitorStateEventsHelper!=null)
            {               
                // A static handler updates a static flag, so this one subscription serves every
                // instance; it is never removed.
                GPUInfoPowerForm.Instance.MonitorStateEventsHelper.MonitorStateChanged += MonitorStateChangedEventHandler;
            }
        }

        /// <summary>
        /// MONITOR_OFF sets the suspended flag and MONITOR_ON clears it; any other state leaves the
        /// flag unchanged. Exceptions are logged and swallowed, so none escapes into the code that
        /// raises the event.
        /// </summary>
        private static void MonitorStateChangedEventHandler(object sender, MonitorStateEventArgs e)
        {
            try
            {
                LOG.Debug("Into monitor state change event capture - ");
                LOG.Debug("Monitor state - " + e.MonitorState);

                switch (e.MonitorState)
                {
                    case MonitorStates.MONITOR_OFF:
                        {
                            LOG.Debug("Monitor is OFF. Assuming device in suspended state");                            
                            IsDeviceInSuspendedState = true;
                        }
                        break;
                    case MonitorStates.MONITOR_ON:
                        {
                            LOG.Debug("Monitor is ON. Assuming device in active state");                           
                            IsDeviceInSuspendedState = false;
                        }
                        break;
                    default:
                        {
                            LOG.Debug("No valid value for monitor state change event.");
                        }
                        break;

                }
            }
            catch (Exception ex)
            {

                LOG.Error("Error while handling monitor state change event - " + ex.Message);
            }
        }

        /// <summary>
        /// The bool from Initialize is discarded here. A failed setup leaves the wrappers null, and
        /// the next collection call retries it through CheckWrappersAreValid.
        /// </summary>
        public Nvidia()
        {
            Initialize();
        }

        /// <summary>
        /// Returns true only when both wrappers were created and the NVAPI GPU count equals the
        /// NVML handle count. The suspension check comes first so that no wrapper is created while
        /// the monitor is off. If the NVML wrapper is created but the NVAPI constructor throws,
        /// nvmlWrapper stays set while nvapiWrapper stays null, which still makes
        /// CheckWrappersAreValid call Initialize again.
        /// </summary>
        private bool Initialize()
        {
            if (IsDeviceInSuspendedState)
            {
                LOG.Debug("Device is in suspended state, skipping Instantiating NVML and NVAPI wrappers");
                return false;
            }
            LOG.Debug("Instantiating NVML and NVAPI wrappers.");
            try
            {
                nvmlWrapper = new NVMLWrapper();
                nvapiWrapper = new NVAPIWrapper();
            }
            catch (Exception e)
            {
                LOG.Warn("Failed to create Nvidia data sources.");
                LOG.Debug(e.Message);
                return false;
            }

            // Pairing NVML and NVAPI handles by index is only possible when both lists have the
            // same length. On a mismatch no handles are linked, the wrappers are dropped so that
            // the next collection tries again, and false is returned.
            if (NVAPIWrapper.NumberOfGpus == NVMLWrapper.NVMLHandles.Length)
            {
                // Need to find the proper link between NVML and NVAPI handles
                LinkHandles();
                LOG.Debug($"Found [{NVAPIWrapper.NumberOfGpus}] Nvidia graphics card in the system.");
            }
            else
            {
                LOG.Warn("Number of GPUs do not match");
                nvmlWrapper = null;
                nvapiWrapper = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Short-circuits: when both wrappers already exist, Initialize is not called, so handle
        /// linking runs once per successful setup. When either wrapper is null, the full setup
        /// runs, including its suspension check and count comparison, and its result is returned.
        /// </summary>
        private bool CheckWrappersAreValid()
        {
            return (nvapiWrapper != null && nvmlWrapper != null) || Initialize();
        }

        /// <summary>
        /// Reorders the static NVMLWrapper.NVMLHandles array in place so that the NVML handle at
        /// index i has the same bus id as NVAPIWrapper.NVAPIHandles[i]; the NVAPI order is the
        /// reference. Because the array is static, the new order holds for every later reader.
        /// Example: NVAPI bus ids [1, 3] and NVML bus ids [3, 1]. At i = 0 the ids 1 and 3 differ,
        /// so the inner loop finds bus id 1 at j = 1 and swaps, giving NVML [1, 3]. At i = 1 both
        /// ids are 3 and nothing moves.
        /// </summary>
        private void LinkHandles()
        {
            for (int i = 0; i < NVAPIWrapper.NumberOfGpus; i++)
            {
                // Both wrappers return the bus id as an int, so the values from the two libraries
                // can be compared directly.
                int busIdFromNvApi = nvapiWrapper.NvAPI_GPU_GetBusId(NVAPIWrapper.NVAPIHandles[i]);
                int busIdFromNvMl = nvmlWrapper.nvmlDeviceGetPciInfo(NVMLWrapper.NVMLHandles[i]);

                if (busIdFromNvApi == busIdFromNvMl)
                {
                    // No need to link anything. NVML device at index i is already linked to the NVAPI device at index i.
                    continue;
                }

                // Need to find a different NVML device to replace the handle at index i with.
                for (int j = i; j < NVAPIWrapper.NumberOfGpus; j++)
                {
                    // The search starts at i rather than 0, so positions before i that are already
                    // matched are never swapped away. If no NVML handle matches, index i keeps its
                    // current handle and that pair stays mismatched.
                    int tempBusIdFromNvMl = nvmlWrapper.nvmlDeviceGetPciInfo(NVMLWrapper.NVMLHandles[j]);

                    if (busIdFromNvApi != tempBusIdFromNvMl) continue;

                    // Found that the NVML device with bus Id j has the same bus Id as the NVAPI device with bus Id
                    // i, therefore swap the current i handle with the j handle.
                    var tempHandle = NVMLWrapper.NVMLHandles[i];
                    NVMLWrapper.NVMLHandles[i] = NVMLWrapper.NVMLHandles[j];
                    NVMLWrapper.NVMLHandles[j] = tempHandle;

                    break;
                }
            }
        }

        /// <summary>
        /// Produces one GraphicsCardModel per GPU. Mandatory fields are read first because that
        /// helper rethrows: a failure there skips the NVAPI and NVML helpers and leaves this GPU's
        /// slot null. The two other helpers swallow their own exceptions, so a card whose later
        /// queries fail is still stored, with whatever fields were set before the failure.
        /// </summary>
        protected override GraphicsBaseModel[] CollectGraphicsCard()
        {
            if (!CheckWrappersAreValid())
            {
                LOG.Debug("Nvidia wrappers are invalid. Skipping data collection for GraphicsCard provider.");
                return new GraphicsBaseModel[] { };
            }

            // Needed even after a successful validity check, because when both wrappers already
            // exist, CheckWrappersAreValid never reaches the suspension check inside Initialize.
            if (IsDeviceInSuspendedState)
            {
                LOG.Debug("Device is in suspended state, Skipping data collection for GraphicsCard provider.");
                return new GraphicsBaseModel[] { };
            }

            // Sized from the NVAPI count, which Initialize matched to the NVML handle count, so
            // indexing both handle arrays with i stays in range. Slots for GPUs whose collection
            // throws remain null, and the logged length counts those null slots too.
            GraphicsBaseModel[] graphicsCardModel = new GraphicsBaseModel[NVAPIWrapper.NumberOfGpus];

            LOG.Debug("Collecting Nvidia graphics card data for GraphicsCard provider.");

            for (int i = 0; i < NVAPIWrapper.NumberOfGpus; i++)
            {
                GraphicsCardModel currentCard = new GraphicsCardModel();

                try
                {
                    // The same index is used for both static arrays; LinkHandles is what makes
                    // these two handles refer to the same GPU.
                    NvPhysicalGpuHandle nvapiGpuHandle = NVAPIWrapper.NVAPIHandles[i];
                    nvmlDevice_t nvmlDeviceHandle = NVMLWrapper.NVMLHandles[i];

                    GetCardDataMandatoryFields(currentCard, nvmlDeviceHandle, nvapiGpuHandle);
                    GetCardDataFromNvapi(currentCard, nvapiGpuHandle);
                    GetCardDataFromNvml(currentCard, nvmlDeviceHandle);
                    graphicsCardModel[i] = currentCard;
                }
                catch (Exception e)
                {
                    LOG.Warn("An error occurred while collecting Nvidia GraphicsCard data for the current device. Skipping");
                    LOG.Debug(e.Message);
                }
            }

            LOG.Debug("GraphicsCard collection for Nvidia finished.");
            LOG.Debug($"Collected data for [{graphicsCardModel.Length}] Nvidia graphics card.");

            return graphicsCardModel;
        }

        /// <summary>
        /// Fills the identity fields: NVML UUID as the serial number, bus id, PCI device and
        /// subsystem ids, full and short names, and bus interface. The manufacturer id and name
        /// constants are set unconditionally, while every native query has its own suspension
        /// check. Unlike the other two helpers, this one logs and rethrows, so the caller drops the
        /// whole card.
        /// </summary>
        private void GetCardDataMandatoryFields(GraphicsCardModel graphicsCard, nvmlDevice_t nvmlDeviceHandle, NvPhysicalGpuHandle nvapiGpuHandle)
        {
            try
            {
                graphicsCard.ManufacturerId = NVIDIA_GPU_MANUFACTURER_ID;
                graphicsCard.GraphicsName = NVIDIA_GPU_MANUFACTURER_NAME;

                // Each query re-reads the static flag because the monitor handler can set it while
                // collection is running. Once it is set, the remaining native calls are skipped
                // and their fields keep their default values.
                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.GraphicsCardSN = nvmlWrapper.nvmlDeviceGetUUID(nvmlDeviceHandle);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.BusId = nvapiWrapper.NvAPI_GPU_GetBusId(nvapiGpuHandle);

                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.DeviceId = nvapiWrapper.NvAPI_GPU_GetPCIIdentifiers(nvapiGpuHandle, PCIInfoField.DeviceId);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.SubsystemId = nvapiWrapper.NvAPI_GPU_GetPCIIdentifiers(nvapiGpuHandle, PCIInfoField.SubSystemId);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.CardName = nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.ChipName = nvapiWrapper.NvAPI_GPU_GetShortName(nvapiGpuHandle);
                }
                graphicsCard.Manufacturer = NVIDIA_GPU_MANUFACTURER_NAME;

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.BusInterface = nvapiWrapper.NvAPI_GPU_GetBusType(nvapiGpuHandle);
                }
            }
            catch (Exception e)
            {
                LOG.Info("Cannot collect card data : " + e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Reads the CUDA capability and three temperature thresholds (GPU max, slowdown and
        /// shutdown) through NVML. The first exception stops the remaining reads and is logged at
        /// Info level and swallowed, so the card keeps the fields read so far.
        /// </summary>
        private void GetCardDataFromNvml(GraphicsCardModel graphicsCard, nvmlDevice_t nvmlDeviceHandle)
        {
            try
            {
                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.CUDACapability = nvmlWrapper.nvmlDeviceGetCudaComputeCapability(nvmlDeviceHandle);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.MaxTemperature = nvmlWrapper.nvmlDeviceGetTemperatureThreshold(nvmlDeviceHandle,
                        nvmlTemperatureThresholds_t.NVML_TEMPERATURE_THRESHOLD_GPU_MAX);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.TemperatureSlowdown = nvmlWrapper.nvmlDeviceGetTemperatureThreshold(nvmlDeviceHandle,
                        nvmlTemperatureThresholds_t.NVML_TEMPERATURE_THRESHOLD_SLOWDOWN);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.TemperatureShutdown = nvmlWrapper.nvmlDeviceGetTemperatureThreshold(nvmlDeviceHandle,
                        nvmlTemperatureThresholds_t.NVML_TEMPERATURE_THRESHOLD_SHUTDOWN);
                }
            }
            catch (Exception e)
            {
                LOG.Info("Exception collecting data using Nvml wrapper. Continue");
                LOG.Info(e.Message);
            }
        }

        /// <summary>
        /// Reads PCIe link data, fill rates, GPU type, clocks, memory details, and core and shader
        /// counts through NVAPI. Base and boost clocks come from the graphics domain. The memory
        /// clock is read twice with BaseClock, first with memoryBoostClock false and then true.
        /// Bandwidth is requested with curBandwidth false, the counterpart of the current-bandwidth
        /// read in CollectGraphicsMonitor. The first exception ends the method and is swallowed.
        /// </summary>
        private void GetCardDataFromNvapi(GraphicsCardModel graphicsCard, NvPhysicalGpuHandle nvapiGpuHandle)
        {
            try
            {
                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.PCIeGeneration = nvapiWrapper.NvAPI_GPU_GetPCIEInfo<double?>(nvapiGpuHandle, PCIeInfoField.Generation);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.PCITransferRate = nvapiWrapper.NvAPI_GPU_GetPCIEInfo<double?>(nvapiGpuHandle, PCIeInfoField.TransferRate);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.PCILanes = nvapiWrapper.NvAPI_GPU_GetPCIEInfo<int?>(nvapiGpuHandle, PCIeInfoField.LanesNumber);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.PixelFillRate = nvapiWrapper.GetPixelFillRateMax(nvapiGpuHandle);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.TextureFillRate = nvapiWrapper.GetTextureFillRateMax(nvapiGpuHandle);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.GPUType = nvapiWrapper.NvAPI_GPU_GetGPUType(nvapiGpuHandle);
                }

                if (!IsDeviceInSuspendedState)
                {
                    // Takes no GPU handle, so this value is not tied to the card being filled.
                    graphicsCard.MultiGPUSupport = nvapiWrapper.GetMultiGPUSupport();
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.GPUClockMax = nvapiWrapper.NvAPI_GPU_GetAllClockFrequencies<double>(nvapiGpuHandle,
                        NvClockType.BaseClock, NvClockDomain.Graphics);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.GPUBoostClock = nvapiWrapper.NvAPI_GPU_GetAllClockFrequencies<double>(nvapiGpuHandle,
                        NvClockType.BoostClock, NvClockDomain.Graphics);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.MemoryClockMax =
                        nvapiWrapper.GetMemoryClock<double>(nvapiGpuHandle, memoryBoostClock: false, NvClockType.BaseClock);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.MemoryBoostClock = nvapiWrapper.GetMemoryClock<double?>(nvapiGpuHandle,
                        memoryBoostClock: true, NvClockType.BaseClock);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.MemorySize = nvapiWrapper.NvAPI_GPU_GetMemoryInfo(nvapiGpuHandle, MemoryInfoField.DedicatedVideoMemory);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.MemorySharedSize = nvapiWrapper.NvAPI_GPU_GetSharedMemorySize(nvapiGpuHandle);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.MemoryType = nvapiWrapper.NvAPI_GPU_GetRamType(nvapiGpuHandle);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.MemoryBandwidth = nvapiWrapper.GetMemoryBandwidth<double?>(nvapiGpuHandle, curBandwidth: false);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.MemoryBusWidth = nvapiWrapper.NvAPI_GPU_GetRamBusWidth(nvapiGpuHandle);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.Cores = nvapiWrapper.NvAPI_GPU_GetGpuCoreCount(nvapiGpuHandle);
                }

                if (!IsDeviceInSuspendedState)
                {
                    graphicsCard.Shaders = nvapiWrapper.NvAPI_GPU_GetGpuShaderCount(nvapiGpuHandle);
                }
            }
            catch (Exception e)
            {
                LOG.Info("Exception collecting data using NvApi wrapper. Continue");
                LOG.Info(e.Message);
            }
        }

        /// <summary>
        /// Builds one GraphicsSettingsModel per GPU with identity, driver and BIOS versions, SLI
        /// and ECC data, and display state. All of it runs inside one try per GPU, so the first
        /// failing query discards that GPU's model and leaves its slot null; in the card
        /// collection, by contrast, only a mandatory field failure drops the card.
        /// </summary>
        protected override GraphicsBaseModel[] CollectGraphicsSettings()
        {
            if (!CheckWrappersAreValid())
            {
                LOG.Debug("Nvidia wrappers are invalid. Skipping data collection for GraphicsSettings provider.");
                return new GraphicsBaseModel[] { };
            }

            if (IsDeviceInSuspendedState)
            {
                LOG.Debug("Device is in suspended state, Skipping data collection for GraphicsSettings provider.");
                return new GraphicsBaseModel[] { };
            }

            GraphicsBaseModel[] graphicsSettingsModel = new GraphicsBaseModel[NVAPIWrapper.NumberOfGpus];

            LOG.Debug("Collecting Nvidia graphics card data for GraphicsSettings provider.");

            for (int i = 0; i < NVAPIWrapper.NumberOfGpus; i++)
            {
                try
                {
                    GraphicsSettingsModel currentCard = new GraphicsSettingsModel();

                    NvPhysicalGpuHandle nvapiGpuHandle = NVAPIWrapper.NVAPIHandles[i];
                    nvmlDevice_t nvmlDeviceHandle = NVMLWrapper.NVMLHandles[i];

                    currentCard.ManufacturerId = NVIDIA_GPU_MANUFACTURER_ID;
                    currentCard.GraphicsName = NVIDIA_GPU_MANUFACTURER_NAME;

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.CardName = nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.GraphicsCardSN = nvmlWrapper.nvmlDeviceGetUUID(nvmlDeviceHandle);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.BusId = nvapiWrapper.NvAPI_GPU_GetBusId(nvapiGpuHandle);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        // Takes no GPU handle, so this value is not tied to the card being filled.
                        currentCard.DriverVersion = nvapiWrapper.NvAPI_SYS_GetDriverAndBranchVersion();
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        // The driver release date comes from the registry rather than from either
                        // native library. It is looked up by the manufacturer id constant and the
                        // PCI device id read from NVAPI.
                        currentCard.DriverReleaseDate = Utils.WinRegistry.GetRegistryVideoInfo<DateTime?>("DriverDate",
                            NVIDIA_GPU_MANUFACTURER_ID, nvapiWrapper.NvAPI_GPU_GetPCIIdentifiers(nvapiGpuHandle, PCIInfoField.DeviceId));
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.BIOSVersion = nvapiWrapper.NvAPI_GPU_GetVbiosVersionString(nvapiGpuHandle);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        // Takes no GPU handle, so this value is not tied to the card being filled.
                        currentCard.NvidiaSLI = nvapiWrapper.NvAPI_D3D11_MultiGPU_GetCaps();
                    }

                    // Set to false for every card built here; only the SLI field is queried.
                    currentCard.AMDCrossfire = false;

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.ECCStatus = nvapiWrapper.NvAPI_GPU_GetECCStatusInfo(nvapiGpuHandle);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.ECCSingleBitErrors = nvapiWrapper.GetECCSingleBitErrors(nvapiGpuHandle);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.ECCDoubleBitErrors = nvapiWrapper.GetECCDoubleBitErrors(nvapiGpuHandle);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        // Each WMI lookup identifies the adapter by full name plus PCI device id,
                        // and both are queried from NVAPI again on each call instead of reusing
                        // CardName.
                        currentCard.Status = Utils.WMI.GetGPUStatus(nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle), nvapiWrapper.NvAPI_GPU_GetPCIIdentifiers(nvapiGpuHandle, PCIInfoField.DeviceId));
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.CurrentResolution = Utils.WMI.GetCurrentResolution(nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle), nvapiWrapper.NvAPI_GPU_GetPCIIdentifiers(nvapiGpuHandle, PCIInfoField.DeviceId));
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.CurrentRefreshRate = Utils.WMI.GetCurrentRefreshRate(nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle), nvapiWrapper.NvAPI_GPU_GetPCIIdentifiers(nvapiGpuHandle, PCIInfoField.DeviceId));
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.ConfigError = Utils.WMI.GetConfigError(nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle), nvapiWrapper.NvAPI_GPU_GetPCIIdentifiers(nvapiGpuHandle, PCIInfoField.DeviceId));
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.UserConfig = Utils.WMI.GetUserConfig(nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle), nvapiWrapper.NvAPI_GPU_GetPCIIdentifiers(nvapiGpuHandle, PCIInfoField.DeviceId));
                    }

                    graphicsSettingsModel[i] = currentCard;
                }
                catch (Exception e)
                {
                    LOG.Warn("An error occurred while collecting Nvidia GraphicsSettings data for the current device.");
                    LOG.Debug(e.Message);
                }

            }

            LOG.Debug("GraphicsSettings collection for Nvidia finished.");
            LOG.Debug($"Collected data for [{graphicsSettingsModel.Length}] Nvidia graphics card.");
            return graphicsSettingsModel;
        }

        /// <summary>
        /// Captures live values for each GPU. Graphics and memory clocks use CurrentClock where the
        /// card collection used BaseClock. Other readings are memory use, current bandwidth,
        /// encoder and decoder utilization, and throttle reasons. A failure in any query leaves
        /// this GPU's slot null.
        /// </summary>
        protected override GraphicsBaseModel[] CollectGraphicsMonitor()
        {
            if (!CheckWrappersAreValid())
            {
                LOG.Debug("Nvidia wrappers are invalid. Skipping data collection for GraphicsMonitor");
                return new GraphicsBaseModel[] { };
            }

            if (IsDeviceInSuspendedState)
            {
                LOG.Debug("Device is in suspended state, Skipping data collection for GraphicsMonitor");
                return new GraphicsBaseModel[] { };
            }

            GraphicsBaseModel[] graphicsMonitorModel = new GraphicsBaseModel[NVAPIWrapper.NumberOfGpus];
            LOG.Debug("GraphicsMonitor collection for Nvidia started.");

            for (int i = 0; i < NVAPIWrapper.NumberOfGpus; i++)
            {
                try
                {
                    GraphicsMonitorModel currentCard = new GraphicsMonitorModel();

                    NvPhysicalGpuHandle nvapiGpuHandle = NVAPIWrapper.NVAPIHandles[i];
                    nvmlDevice_t nvmlDeviceHandle = NVMLWrapper.NVMLHandles[i];

                    currentCard.ManufacturerId = NVIDIA_GPU_MANUFACTURER_ID;
                    currentCard.GraphicsName = NVIDIA_GPU_MANUFACTURER_NAME;

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.CardName = nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.GraphicsCardSN = nvmlWrapper.nvmlDeviceGetUUID(nvmlDeviceHandle);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.BusId = nvapiWrapper.NvAPI_GPU_GetBusId(nvapiGpuHandle);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.GPUClock = nvapiWrapper.NvAPI_GPU_GetAllClockFrequencies<double>(nvapiGpuHandle,
                            NvClockType.CurrentClock, NvClockDomain.Graphics);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        // Overall utilization comes from NVML, while the video engine and memory
                        // controller figures below come from NVAPI dynamic P-state readings, VID
                        // and FB respectively.
                        currentCard.GPUUtilization = nvmlWrapper.nvmlDeviceGetUtilizationRates(nvmlDeviceHandle);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.VideoEngineUtilization = nvapiWrapper.NvAPI_GPU_GetDynamicPstatesInfoEx(nvapiGpuHandle, GpuDynamicPStatesType.VID);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.MemoryClock = nvapiWrapper.GetMemoryClock<double>(nvapiGpuHandle, memoryBoostClock: false,
                            clockType: NvClockType.CurrentClock);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.MemoryUsed = nvmlWrapper.GetMemoryUse(nvmlDeviceHandle);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.MemoryControllerUtilization = nvapiWrapper.NvAPI_GPU_GetDynamicPstatesInfoEx(nvapiGpuHandle, GpuDynamicPStatesType.FB);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        // curBandwidth true selects the current bandwidth, where the card
                        // collection asks for the non-current value.
                        currentCard.MemoryBandwidth = nvapiWrapper.GetMemoryBandwidth<double>(nvapiGpuHandle, curBandwidth: true);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.DecoderUtilization = nvmlWrapper.nvmlDeviceGetDecoderUtilization(nvmlDeviceHandle);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.EncoderUtilization = nvmlWrapper.nvmlDeviceGetEncoderUtilization(nvmlDeviceHandle);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.PerformanceCappedReason = nvmlWrapper.nvmlDeviceGetCurrentClocksThrottleReasons(nvmlDeviceHandle);
                    }

                    graphicsMonitorModel[i] = currentCard;
                }
                catch (Exception e)
                {
                    LOG.Warn("An error occurred while collecting Nvidia GraphicsMonitor data for the current device.");
                    LOG.Debug(e.Message);
                }
            }

            LOG.Debug("GraphicsMonitor collection for Nvidia finished.");
            LOG.Debug($"Collected data for [{graphicsMonitorModel.Length}] Nvidia graphics card.");

            return graphicsMonitorModel;
        }

        /// <summary>
        /// Reads only the name, UUID and current temperatures of each GPU. As in the other Collect
        /// methods, a GPU whose queries throw leaves a null slot in the returned array.
        /// </summary>
        protected override GraphicsBaseModel[] CollectGraphicsTemperatureData()
        {
            if (!CheckWrappersAreValid())
            {
                LOG.Debug("Nvidia wrappers are invalid. Skipping data collection for GraphicsTemperatureData");
                return new GraphicsBaseModel[] { };
            }

            if (IsDeviceInSuspendedState)
            {
                LOG.Debug("Device is in suspended state, Skipping data collection for GraphicsTemperatureData");
                return new GraphicsBaseModel[] { };
            }

            GraphicsBaseModel[] model = new GraphicsBaseModel[NVAPIWrapper.NumberOfGpus];

            LOG.Debug("Collecting Nvidia graphics card data for GraphicsCard provider.");

            for (int i = 0; i < NVAPIWrapper.NumberOfGpus; i++)
            {
                try
                {
                    GraphicsTemperaturesModel currentCard = new GraphicsTemperaturesModel();
                    NvPhysicalGpuHandle nvapiGpuHandle = NVAPIWrapper.NVAPIHandles[i];
                    nvmlDevice_t nvmlDeviceHandle = NVMLWrapper.NVMLHandles[i];

                    currentCard.ManufacturerId = NVIDIA_GPU_MANUFACTURER_ID;
                    currentCard.GraphicsName = NVIDIA_GPU_MANUFACTURER_NAME;

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.CardName = nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        currentCard.GraphicsCardSN = nvmlWrapper.nvmlDeviceGetUUID(nvmlDeviceHandle);
                    }

                    if (!IsDeviceInSuspendedState)
                    {
                        // Filled from NVML alone; no NVAPI temperature data is used here.
                        currentCard.GPUTemperatures = nvmlWrapper.nvmlDeviceGetTemperature(nvmlDeviceHandle);
                    }

                    model[i] = currentCard;
                }
                catch (Exception e)
                {
                    LOG.Warn("An error occurred while collecting Nvidia GraphicsTemperature data for the current device.");
                    LOG.Debug(e.Message);
                }
            }

            return model;
        }


        #region Nvidia constant members

        /// <summary>
        /// Set as ManufacturerId on every model, and passed as the vendor key to the registry
        /// lookup of the driver date.
        /// </summary>
        private const string NVIDIA_GPU_MANUFACTURER_ID = "10DE";
        /// <summary>
        /// Used both as GraphicsName and as Manufacturer on the models.
        /// </summary>
        private const string NVIDIA_GPU_MANUFACTURER_NAME = "Nvidia";

        #endregion
    }
}
