/*
 * Collects analytics records for Intel integrated graphics adapters, one per entry in the static
 * IntelWrapper.IntelHandles list, for the base class's card, settings, monitor and temperature
 * hooks. The constructor creates the IntelWrapper instance and logs how many handles were found,
 * logging any failure instead of throwing. Each collect method builds an array sized to the handle
 * count and fills each slot inside its own try block, so a handle that fails leaves a null slot.
 * Card records combine fixed values with figures from the wrapper, DXGI, WMI and SMBIOS; settings
 * records add registry driver data.
 */
using System;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;
using HPGraphicsAnalytics.Utils.DXGI;
using HPGraphicsAnalytics.Utils.Smbios;
using HPGraphicsAnalytics.Utils;

namespace HPGraphicsAnalytics.Intel
{
    /// <summary>
    /// More information about fields can be found here: http://intel.ly/2odbtS6
    /// More information about the API can be found here: http://intel.ly/2nBUE4J
    /// </summary>
    public class Intel : GraphicsAnalytics
    {
        /// <summary>
        /// Single logger for the class; every collection step writes progress and swallowed
        /// exception messages here.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(Intel));

        /// <summary>
        /// Instance helper used to parse the GPU name and compute rates, clocks and memory figures
        /// per handle; it stays null when its construction throws.
        /// </summary>
        private readonly IntelWrapper intelWrapper;
        private readonly DXGIWrapper dxgiWrapper;

        /// <summary>
        /// A wrapper creation failure is logged and returns early, so no exception escapes to the
        /// caller; the outer catch guards the count log, which reads the static handle list.
        /// </summary>
        public Intel()
        {
            try
            {
                LOG.Debug("Instantiating Intel wrapper.");
                try
                {
                    intelWrapper = new IntelWrapper();
                }
                catch (Exception e)
                {
                    LOG.Debug("Failed to create Intel data sources.");
                    LOG.Debug(e.Message);
                    return;
                }

                LOG.Debug($"Found [{IntelWrapper.IntelHandles.Length}] Intel graphics card in the system.");
            }
            catch (Exception ex)
            {
                LOG.Debug("Error while fetching values from WMI: " + ex.Message + ".");
            }
        }

        /// <summary>
        /// Index i of the result always matches IntelHandles[i]. A handle whose mandatory fields
        /// fail keeps a null entry rather than shrinking the array.
        /// </summary>
        protected override GraphicsBaseModel[] CollectGraphicsCard()
        {
            var graphicsCards = new GraphicsBaseModel[IntelWrapper.IntelHandles.Length];

            LOG.Debug("Collecting Intel graphics card data for GraphicsCard provider.");

            for (var i = 0; i < IntelWrapper.IntelHandles.Length; i++)
            {
                var graphicsCard = new GraphicsCardModel();
                var intelHandle = IntelWrapper.IntelHandles[i];

                try
                {
                    // Mandatory fields run first and rethrow, so a failure there skips the later
                    // steps and the store below. The handle and WMI steps catch their own
                    // exceptions, so a card can still be stored with some fields unset.
                    GetCardDataMandatoryFields(graphicsCard, intelHandle);
                    GetCardDataConstants(graphicsCard);
                    GetCardDataFromHandle(graphicsCard, intelHandle);
                    GetCardDataFromWmi(graphicsCard, intelHandle);


                    graphicsCards[i] = graphicsCard;
                }
                catch (Exception ex)
                {
                    LOG.Warn("An error occurred while collecting Intel GraphicsCard data for the current device.");
                    LOG.Debug(ex.Message);
                }
            }

            LOG.Debug("GraphicsCard collection for Intel finished.");
            // This counts array slots, including null ones, so two handles with one failure still
            // log 2.
            LOG.Debug($"Collected data for [{graphicsCards.Length}] Intel graphics card.");

            return graphicsCards;
        }

        /// <summary>
        /// Fills the identity fields every card record needs. The serial number comes from a
        /// parameterless WMI call, not from the handle. Any exception is logged and rethrown, which
        /// makes CollectGraphicsCard drop this card.
        /// </summary>
        private void GetCardDataMandatoryFields(GraphicsCardModel graphicsCard, IntelIntegratedGraphics intelHandle)
        {
            try
            {
                graphicsCard.ManufacturerId = "8086";
                graphicsCard.GraphicsName = "Intel";
                graphicsCard.GraphicsCardSN = WMI.GetSerialNumber();
                graphicsCard.BusId = intelHandle.BusId;
                graphicsCard.DeviceId = intelHandle.DeviceId;
                graphicsCard.SubsystemId = intelHandle.SubsystemId;
                graphicsCard.CardName = intelHandle.Name;
                // Chip name is derived by the wrapper from the handle's name, so this needs a
                // constructed intelWrapper.
                graphicsCard.ChipName = intelWrapper.ParseGPUName(intelHandle.Name);
                graphicsCard.Manufacturer = "Intel";
                graphicsCard.BusInterface = null;
            }

            catch (Exception e)
            {
                LOG.Info("Failed to collect card data : " + e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Best-effort lookups: an exception stops the remaining assignments here but is only
        /// logged, so the card is still stored with what was set.
        /// </summary>
        private void GetCardDataFromWmi(GraphicsCardModel graphicsCard, IntelIntegratedGraphics intelHandle)
        {
            try
            {
                graphicsCard.GPUType = WMI.GetGPUType(intelHandle.VendorId);
                graphicsCard.MemorySize = WMI.GetMemorySize(intelHandle.Name, intelHandle.DeviceId);
                // Bus width is the data width of SMBIOS memory device 0; the call takes no GPU
                // handle.
                graphicsCard.MemoryBusWidth = Smbios.GetMemoryDevice(0).GetDataWidth();
            }
            catch (Exception e)
            {
                LOG.Info("Exception collecting data suing using WMI. Continue");
                LOG.Info(e.Message);
            }
        }

        /// <summary>
        /// Assignments run in order, so if one getter throws, the fields before it keep their
        /// values and every field after it stays unset.
        /// </summary>
        private void GetCardDataFromHandle(GraphicsCardModel graphicsCard, IntelIntegratedGraphics intelHandle)
        {
            try
            {
                graphicsCard.PixelFillRate = intelWrapper.GetPixelFillRateMax(intelHandle);
                graphicsCard.TextureFillRate = intelWrapper.GetTextureFillRateMax(intelHandle);
                graphicsCard.Cores = intelWrapper.GetCores(intelHandle);
                graphicsCard.Shaders = intelWrapper.GetShaders(intelHandle);
                graphicsCard.GPUClockMax = intelWrapper.GetGPUClock(intelHandle);
                // Memory clock and memory type take no handle, so every handle gets the same
                // lookup.
                graphicsCard.MemoryClockMax = intelWrapper.GetMemoryClockMax();
                graphicsCard.MemoryBoostClock = intelWrapper.GetMemoryBoostClock(intelHandle);
                graphicsCard.MemoryType = intelWrapper.GetMemoryType();
                graphicsCard.MemoryBandwidth = intelWrapper.GetMemoryBandwidth(intelHandle);
                // Shared memory size comes from DXGI, matched by vendor, device and subsystem ids.
                graphicsCard.MemorySharedSize = DXGIWrapper.GetSharedMemorySize(intelHandle.VendorId, intelHandle.DeviceId, intelHandle.SubsystemId);

            }
            catch (Exception ex)
            {
                LOG.Info("Error collecting data using wrappers. Continue");
                LOG.Info(ex.Message);
            }
        }

        /// <summary>
        /// Sets fields that have no Intel source to null, or false for multi-GPU support, so
        /// records carry explicit empty values; there is no try block because these are plain
        /// assignments.
        /// </summary>
        private void GetCardDataConstants(GraphicsCardModel graphicsCard)
        {
            graphicsCard.PCIeGeneration = null;
            graphicsCard.PCITransferRate = null;
            graphicsCard.PCILanes = null;
            graphicsCard.CUDACapability = null;
            graphicsCard.MaxTemperature = null;
            graphicsCard.TemperatureSlowdown = null;
            graphicsCard.TemperatureShutdown = null;
            graphicsCard.MultiGPUSupport = false;
            graphicsCard.GPUBoostClock = null;
        }

        /// <summary>
        /// Uses the same per-handle layout with null on failure as CollectGraphicsCard, but one try
        /// block covers the whole record, so any failing lookup discards that handle's settings
        /// entirely.
        /// </summary>
        protected override GraphicsBaseModel[] CollectGraphicsSettings()
        {
            var graphicsSettings = new GraphicsBaseModel[IntelWrapper.IntelHandles.Length];

            LOG.Debug("Collecting Intel graphics card data for GraphicsSettings provider.");

            for (var i = 0; i < IntelWrapper.IntelHandles.Length; i++)
            {
                try
                {
                    var graphSettingsModel = new GraphicsSettingsModel();
                    var intelHandle = IntelWrapper.IntelHandles[i];
                    graphSettingsModel.ManufacturerId = "8086";
                    graphSettingsModel.GraphicsName = "Intel";
                    graphSettingsModel.CardName = intelHandle.Name;
                    graphSettingsModel.GraphicsCardSN = WMI.GetSerialNumber();
                    graphSettingsModel.BusId = intelHandle.BusId;
                    // Registry video entries are keyed by vendor and device id; the type argument
                    // picks the conversion, string for the version and BIOS string and nullable
                    // DateTime for the driver date.
                    graphSettingsModel.DriverVersion = WinRegistry.GetRegistryVideoInfo<string>("DriverVersion", intelHandle.VendorId, intelHandle.DeviceId);
                    graphSettingsModel.DriverReleaseDate = WinRegistry.GetRegistryVideoInfo<DateTime?>("DriverDate", intelHandle.VendorId, intelHandle.DeviceId);
                    graphSettingsModel.BIOSVersion = WinRegistry.GetRegistryVideoInfo<string>("HardwareInformation.BiosString", intelHandle.VendorId, intelHandle.DeviceId);
                    // Multi-GPU and ECC fields belonging to other vendors are fixed to off or
                    // empty for every Intel record.
                    graphSettingsModel.NvidiaSLI = false;
                    graphSettingsModel.AMDCrossfire = false;
                    graphSettingsModel.ECCStatus = 0;
                    graphSettingsModel.ECCSingleBitErrors = null;
                    graphSettingsModel.ECCDoubleBitErrors = null;
                    // These WMI lookups are keyed by the adapter name together with its device id.
                    graphSettingsModel.Status = WMI.GetGPUStatus(intelHandle.Name, intelHandle.DeviceId);
                    graphSettingsModel.CurrentResolution = WMI.GetCurrentResolution(intelHandle.Name, intelHandle.DeviceId);
                    graphSettingsModel.CurrentRefreshRate = WMI.GetCurrentRefreshRate(intelHandle.Name, intelHandle.DeviceId);
                    graphSettingsModel.ConfigError = WMI.GetConfigError(intelHandle.Name, intelHandle.DeviceId);
                    graphSettingsModel.UserConfig = WMI.GetUserConfig(intelHandle.Name, intelHandle.DeviceId);
                    graphicsSettings[i] = graphSettingsModel;
                }
                catch (Exception e)
                {
                    LOG.Warn("An error occurred while collecting Intel GraphicsSettings data for the current device.");
                    LOG.Debug(e.Message);
                }
            }

            LOG.Debug("GraphicsSettings collection for Intel finished.");
            LOG.Debug($"Collected data for [{graphicsSettings.Length}] Intel graphics card.");

            return graphicsSettings;
        }

        /// <summary>
        /// Monitor records carry only identity fields and an empty capped reason; no live readings
        /// are gathered.
        /// </summary>
        protected override GraphicsBaseModel[] CollectGraphicsMonitor()
        {
            var graphicsMonitorArray = new GraphicsBaseModel[IntelWrapper.IntelHandles.Length];

            LOG.Debug("GraphicsMonitor collection for Intel started.");

            for (var i = 0; i < IntelWrapper.IntelHandles.Length; i++)
            {
                try
                {
                    var graphicsMonitorObj = new GraphicsMonitorModel();
                    var intelHandle = IntelWrapper.IntelHandles[i];

                    graphicsMonitorObj.ManufacturerId = "8086";
                    graphicsMonitorObj.GraphicsName = "Intel";
                    graphicsMonitorObj.GraphicsCardSN = WMI.GetSerialNumber();
                    graphicsMonitorObj.BusId = intelHandle.BusId;
                    graphicsMonitorObj.CardName = intelHandle.Name;
                    graphicsMonitorObj.PerformanceCappedReason = String.Empty;

                    graphicsMonitorArray[i] = graphicsMonitorObj;
                }
                catch (Exception e)
                {
                    LOG.Warn("An error occurred while collecting Intel GraphicsMonitor data for the current device.");
                    LOG.Debug(e.Message);
                }
            }

            LOG.Debug("GraphicsMonitor collection for Intel finished.");
            LOG.Debug($"Collected data for [{graphicsMonitorArray.Length}] Intel graphics card.");

            return graphicsMonitorArray;
        }

        /// <summary>
        /// Returns an empty array, so callers get zero temperature records rather than null.
        /// </summary>
        protected override GraphicsBaseModel[] CollectGraphicsTemperatureData()
        {
            return new GraphicsBaseModel[0];
        }
    }
}
