/*
 * Supplies AMD GPU data to the GraphicsAnalytics base through four collectors: temperatures,
 * monitoring, card facts and settings. The constructor creates one ADLWrapper. Each collector
 * sizes its result by the static ADLWrapper.NumberOfGPUs and takes the AMDGpu at each index from
 * the static ADLWrapper.ADLHandles. It then fills a model from instance calls on adlWrapper
 * together with the WMI, WinRegistry and DXGIWrapper helpers. Failures while filling a model are
 * caught per device, leaving a null slot in the returned array before the loop moves on to the
 * next index.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;
using HPGraphicsAnalytics.Utils;
using HPGraphicsAnalytics.Utils.DXGI;
using HPGraphicsAnalytics.Utils.OpenCL;
using System;
using System.Management;

namespace HPGraphicsAnalytics.AMD
{

    public class AMD : GraphicsAnalytics
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(AMD));
        /// <summary>
        /// Assigned only in the constructor, and left null when ADLWrapper construction throws. In
        /// that case every instance call in the collectors throws NullReferenceException, which the
        /// per-device catch blocks turn into null slots.
        /// </summary>
        private readonly ADLWrapper adlWrapper;
        private readonly DXGIWrapper dxgiWrapper;

        public AMD()
        {
            LOG.Debug("Instantiating ADL wrapper.");
            try
            {
                adlWrapper = new ADLWrapper();
            }
            catch (Exception e)
            {
                LOG.Debug("Failed to create AMD data sources.");
                LOG.Debug(e.Message);
                // Leaving here skips only the count log; the object is still constructed and
                // usable, with a null wrapper.
                return;
            }

            LOG.Debug(string.Format("Found [{0}] AMD graphics card in the system.", ADLWrapper.NumberOfGPUs));
        }

        protected override GraphicsBaseModel[] CollectGraphicsTemperatureData()
        {
            // Sized before any work, so with zero GPUs the loop never runs and an empty array
            // comes back. A device whose try block throws keeps the null the slot started with.
            var graphicsTemperaturesList = new GraphicsBaseModel[ADLWrapper.NumberOfGPUs];

            LOG.Debug("Collecting AMD graphics Temperature data for Thermal provider.");
            for (int index = 0; index < ADLWrapper.NumberOfGPUs; index++)
            {
                try
                {
                    var graphicsTemperatures = new GraphicsTemperaturesModel();
                    AMDGpu adlDeviceHandle = ADLWrapper.ADLHandles[index];

                    // The same manufacturer and graphics name constants are written by every
                    // collector in this class.
                    graphicsTemperatures.ManufacturerId = "1002";
                    graphicsTemperatures.GraphicsName = "AMD";
                    graphicsTemperatures.CardName = adlDeviceHandle.AdapterName;
                    // Called with no per-device argument, unlike the handle-based calls around it.
                    graphicsTemperatures.GraphicsCardSN = WMI.GetSerialNumber();
                    graphicsTemperatures.GPUTemperatures = adlWrapper.GetGPUTemperature(adlDeviceHandle);
                    // The store is the last statement in the try, so a throw from any earlier line
                    // leaves the slot null rather than half filled.
                    graphicsTemperaturesList[index] = graphicsTemperatures;

                }
                catch (Exception exception)
                {
                    LOG.Warn("An error occurred while collecting AMD GraphicsTemperature data for the current device.");
                    LOG.Debug(exception.Message);
                }
            }

            LOG.Debug("GraphicsTemperature collection for AMD finished.");
            // Length is NumberOfGPUs, so this count includes slots left null by failures.
            LOG.Debug(string.Format("Collected data for [{0}] AMD GraphicsTemperature.", graphicsTemperaturesList.Length));
            return graphicsTemperaturesList;
        }

        protected override GraphicsBaseModel[] CollectGraphicsMonitor()
        {
            // Typed GraphicsMonitorModel[] but returned as GraphicsBaseModel[] through array
            // covariance. Only GraphicsMonitorModel values are stored, so no
            // ArrayTypeMismatchException arises.
            var graphicsMonitor = new GraphicsMonitorModel[ADLWrapper.NumberOfGPUs];

            LOG.Debug("GraphicsMonitor collection for AMD started.");
            for (int index = 0; index < ADLWrapper.NumberOfGPUs; index++)
            {
                try
                {
                    var monitor = new GraphicsMonitorModel();
                    AMDGpu adlDeviceHandle = ADLWrapper.ADLHandles[index];

                    monitor.ManufacturerId = "1002";
                    monitor.GraphicsName = "AMD";
                    monitor.CardName = adlDeviceHandle.AdapterName;
                    monitor.GraphicsCardSN = WMI.GetSerialNumber();
                    monitor.BusId = adlDeviceHandle.BusId;
                    // Six separate wrapper calls; a throw from any one of them drops the whole
                    // monitor entry for this device.
                    monitor.GPUClock = adlWrapper.GPUClock(adlDeviceHandle);
                    monitor.GPUUtilization = adlWrapper.GPUUtilization(adlDeviceHandle);
                    monitor.VideoEngineUtilization = adlWrapper.GetVideoEngineUtilization(adlDeviceHandle);
                    monitor.MemoryClock = adlWrapper.MemoryClock(adlDeviceHandle);
                    monitor.MemoryControllerUtilization = adlWrapper.GetMemoryControllerUtilization(adlDeviceHandle);
                    monitor.MemoryBandwidth = adlWrapper.GetMemoryBandwidthMonitor(adlDeviceHandle);
                    monitor.PerformanceCappedReason = string.Empty;
                    graphicsMonitor[index] = monitor;
                }
                catch (Exception exception)
                {
                    LOG.Warn("An error occurred while collecting AMD GraphicsMonitor data for the current device.");
                    LOG.Debug(exception.Message);
                }
            }

            LOG.Debug("GraphicsMonitor collection for AMD finished.");
            LOG.Debug(string.Format("Collected data for [{0}] AMD graphics card.", graphicsMonitor.Length));
            return graphicsMonitor;
        }

        protected override GraphicsBaseModel[] CollectGraphicsCard()
        {
            var graphicsCard = new GraphicsBaseModel[ADLWrapper.NumberOfGPUs];

            LOG.Debug("Collecting AMD graphics card data for GraphicsCard provider.");
            for (int index = 0; index < ADLWrapper.NumberOfGPUs; index++)
            {
                var graphicsCardModel = new GraphicsCardModel();
                AMDGpu adlDeviceHandle = ADLWrapper.ADLHandles[index];

                try
                {
                    // The order matters. GetCardDataMandatoryFields rethrows, so a failure there
                    // skips the next two calls and the slot stays null. GetCardDataFromHandle
                    // catches its own errors, so a failure there still stores the card with
                    // whatever fields were set before the throw.
                    GetCardDataMandatoryFields(graphicsCardModel, adlDeviceHandle);
                    GetCardDataConstants(graphicsCardModel);
                    GetCardDataFromHandle(graphicsCardModel, adlDeviceHandle);

                    graphicsCard[index] = graphicsCardModel;
                }
                catch (Exception exception)
                {
                    LOG.Warn("An error occurred while collecting AMD GraphicsCard data for the current device. Skipping");
                    LOG.Debug(exception.Message);
                }
            }

            LOG.Debug("GraphicsCard collection for AMD finished.");
            LOG.Debug(string.Format("Collected data for [{0}] AMD graphics card.", graphicsCard.Length));
            return graphicsCard;
        }

        private void GetCardDataMandatoryFields(GraphicsCardModel graphicsCard, AMDGpu adlDeviceHandle)
        {
            try
            {
                graphicsCard.ManufacturerId = "1002";
                graphicsCard.GraphicsName = "AMD";
                graphicsCard.GraphicsCardSN = WMI.GetSerialNumber();
                graphicsCard.BusId = adlDeviceHandle.BusId;
                graphicsCard.DeviceId = adlDeviceHandle.DeviceId;
                graphicsCard.SubsystemId = adlDeviceHandle.SubsystemId;
                graphicsCard.CardName = adlDeviceHandle.AdapterName;
                // This is the only adlWrapper call in the mandatory step, so a null wrapper makes
                // every card fail here.
                graphicsCard.ChipName = adlWrapper.GetInfoFromOpenCL(adlDeviceHandle, CLDeviceInfo.Name);
                graphicsCard.Manufacturer = "AMD";
                graphicsCard.BusInterface = null;
            }
            catch (Exception exception)
            {
                LOG.Info("Unable to collect card data : " + exception.Message);
                // The rethrow reaches the catch in CollectGraphicsCard, which logs it and leaves
                // that index null.
                throw exception;
            }
        }

        private void GetCardDataFromHandle(GraphicsCardModel graphicsCard, AMDGpu adlDeviceHandle)
        {
            try
            {
                // A static call keyed by the three string ids; it does not go through adlWrapper.
                graphicsCard.MemorySharedSize = DXGIWrapper.GetSharedMemorySize(adlDeviceHandle.VendorId, adlDeviceHandle.DeviceId, adlDeviceHandle.SubsystemId);
                graphicsCard.MemorySize = adlWrapper.GetMemorySize(adlDeviceHandle);
                graphicsCard.MemoryType = adlWrapper.GetMemoryType(adlDeviceHandle);
                graphicsCard.MemoryBandwidth = adlWrapper.GetMemoryBandwidth(adlDeviceHandle);
                graphicsCard.PCILanes = adlWrapper.GetPCILanes(adlDeviceHandle);
                graphicsCard.PixelFillRate = adlWrapper.GetPixelFillRate(adlDeviceHandle);
                graphicsCard.GPUClockMax = adlWrapper.GetGPUClock(adlDeviceHandle);
                graphicsCard.MemoryClockMax = adlWrapper.GetMemoryClock(adlDeviceHandle);
                // Cores and Shaders both come from GetNumberOfCores, through two separate calls.
                graphicsCard.Cores = adlWrapper.GetNumberOfCores(adlDeviceHandle);
                graphicsCard.Shaders = adlWrapper.GetNumberOfCores(adlDeviceHandle);
            }
            catch (Exception exception)
            {
                LOG.Info("Exception while collecting data using AMD wrapper. Continue");
                LOG.Info(exception.Message);
            }
        }

        /// <summary>
        /// Sets the card fields this class does not collect to null, except MultiGPUSupport, which
        /// gets false. None of these fields is written by the other two steps, so this step's place
        /// in the sequence has no effect on them.
        /// </summary>
        private void GetCardDataConstants(GraphicsCardModel graphicsCard)
        {
            graphicsCard.PCIeGeneration = null;
            graphicsCard.PCITransferRate = null;
            graphicsCard.TextureFillRate = null;
            graphicsCard.CUDACapability = null;
            graphicsCard.MaxTemperature = null;
            graphicsCard.TemperatureSlowdown = null;
            graphicsCard.TemperatureShutdown = null;
            graphicsCard.GPUType = null;
            graphicsCard.MultiGPUSupport = false;
            graphicsCard.GPUBoostClock = null;
            graphicsCard.MemoryBoostClock = null;
            graphicsCard.MemoryBusWidth = null;
        }

        protected override GraphicsBaseModel[] CollectGraphicsSettings()
        {
            // As in the other collectors: empty with zero GPUs, and a null slot for each device
            // that throws.
            var graphicsSettings = new GraphicsBaseModel[ADLWrapper.NumberOfGPUs];

            LOG.Debug("Collecting AMD graphics card data for GraphicsSettings provider.");
            for (int index = 0; index < ADLWrapper.NumberOfGPUs; index++)
            {
                try
                {
                    var settings = new GraphicsSettingsModel();
                    AMDGpu adlDeviceHandle = ADLWrapper.ADLHandles[index];

                    settings.ManufacturerId = "1002";
                    settings.GraphicsName = "AMD";
                    settings.GraphicsCardSN = WMI.GetSerialNumber();
                    settings.CardName = adlDeviceHandle.AdapterName;
                    settings.BusId = adlDeviceHandle.BusId;
                    // Takes no handle, so every entry gets the result of the same kind of call.
                    settings.DriverVersion = adlWrapper.GetDriverVersion();
                    // Registry lookup keyed by VendorId and DeviceId, read as DateTime? to match
                    // the model field.
                    settings.DriverReleaseDate = WinRegistry.GetRegistryVideoInfo<DateTime?>("DriverDate", adlDeviceHandle.VendorId, adlDeviceHandle.DeviceId);
                    settings.BIOSVersion = adlWrapper.GetBiosVersion(adlDeviceHandle);
                    // Constant false; CrossFire state comes from the wrapper on the next line.
                    settings.NvidiaSLI = false;
                    settings.AMDCrossfire = adlWrapper.GetCrossfire(adlDeviceHandle);
                    // ECC status and the single-bit and double-bit counts are three separate
                    // wrapper calls, so any one of them can abandon the entry.
                    settings.ECCStatus = adlWrapper.GetECCSupport(adlDeviceHandle);
                    settings.ECCSingleBitErrors = adlWrapper.GetECCSingleBitErrors(adlDeviceHandle);
                    settings.ECCDoubleBitErrors = adlWrapper.GetECCDoubleBitErrors(adlDeviceHandle);
                    // The WMI lookups match the card by AdapterName and DeviceId rather than by
                    // bus.
                    settings.Status = WMI.GetGPUStatus(adlDeviceHandle.AdapterName, adlDeviceHandle.DeviceId);
                    settings.CurrentResolution = WMI.GetCurrentResolution(adlDeviceHandle.AdapterName, adlDeviceHandle.DeviceId);
                    settings.CurrentRefreshRate = WMI.GetCurrentRefreshRate(adlDeviceHandle.AdapterName, adlDeviceHandle.DeviceId);
                    settings.ConfigError = WMI.GetConfigError(adlDeviceHandle.AdapterName, adlDeviceHandle.DeviceId);
                    settings.UserConfig = WMI.GetUserConfig(adlDeviceHandle.AdapterName, adlDeviceHandle.DeviceId);
                    graphicsSettings[index] = settings;
                }
                catch (Exception exception)
                {
                    LOG.Warn("An error occurred while collecting AMD GraphicsSettings data for the current device.");
                    LOG.Debug(exception.Message);
                }
            }

            LOG.Debug("GraphicsSettings collection for AMD finished.");
            LOG.Debug(string.Format("Collected data for [{0}] AMD graphics card.", graphicsSettings.Length));
            return graphicsSettings;
        }
    }
}
