/*
 * Loads the NVML native library from a configured path, binds its exports to static delegates, and
 * wraps them in instance methods that read GPU properties and counters. NVML's static constructor
 * sets the path and then runs CreateDelegates, which fills the delegate fields only if the file
 * passes a signature check; otherwise every field stays null. NVMLWrapper's constructor calls
 * nvmlInit and then enumerates device handles into the static NVMLHandles array, and callers pass
 * those handles to the query methods. Each query logs the NVML return code, and most return 0, an
 * empty string or null when the call does not report NVML_SUCCESS. Both classes call nvmlShutdown
 * from their finalizers.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using HPGraphicsAnalytics.Utils;
using System;
using System.Text;

namespace HPGraphicsAnalytics.Nvidia.NVML
{
        /// <summary>
        /// Static holder of one delegate per bound export. The first access to any member of this
        /// type runs the static constructor, so the signature check and binding happen before the
        /// first native call made through a field.
        /// </summary>
        internal class NVML
        {
            #region PInvoke delegates
            /// <summary>
            /// Every delegate returns the NVML status code, and each ref parameter is a native
            /// output written by the callee. The wrapper checks the status before trusting that
            /// output in some methods but not in others.
            /// </summary>
            public delegate nvmlReturn_t nvmlDeviceGetCount_Delegate(ref int deviceCount);
            public delegate nvmlReturn_t nvmlDeviceGetCudaComputeCapability_Delegate(nvmlDevice_t device, ref int major, ref int minor);
            public delegate nvmlReturn_t nvmlDeviceGetCurrentClocksThrottleReasons_Delegate(nvmlDevice_t device, ref nvmlClocksThrottleReason clocksThrottleReasons);
            public delegate nvmlReturn_t nvmlDeviceGetDecoderUtilization_Delegate(nvmlDevice_t device, ref int utilization, ref int samplePeriod);
            public delegate nvmlReturn_t nvmlDeviceGetEncoderUtilization_Delegate(nvmlDevice_t device, ref int utilization, ref int samplePeriod);
            public delegate nvmlReturn_t nvmlDeviceGetHandleByIndex_Delegate(int index, ref nvmlDevice_t device);
            /// <summary>
            /// The bus id is passed as text in a StringBuilder, and the device handle comes back
            /// through the ref parameter.
            /// </summary>
            public delegate nvmlReturn_t nvmlDeviceGetHandleByPciBusId_Delegate(StringBuilder pciBusId, ref nvmlDevice_t device);
            public delegate nvmlReturn_t nvmlDeviceGetIndex_Delegate(nvmlDevice_t device, ref int index);
            public delegate nvmlReturn_t nvmlDeviceGetMaxClockInfo_Delegate(nvmlDevice_t device, nvmlClockType_t type, ref int clock);
            public delegate nvmlReturn_t nvmlDeviceGetMaxPcieLinkGeneration_Delegate(nvmlDevice_t device, ref int maxLinkGen);
            public delegate nvmlReturn_t nvmlDeviceGetMaxPcieLinkWidth_Delegate(nvmlDevice_t device, ref int maxLinkWidth);
            public delegate nvmlReturn_t nvmlDeviceGetMemoryInfo_Delegate(nvmlDevice_t device, ref nvmlMemory_t memory);
            /// <summary>
            /// The caller owns the byte array and passes its length alongside it, and the library
            /// writes a zero-terminated ASCII string into it. The serial and UUID delegates below
            /// follow the same buffer pattern.
            /// </summary>
            public delegate nvmlReturn_t nvmlDeviceGetName_Delegate(nvmlDevice_t device, byte[] name, int length);
            public delegate nvmlReturn_t nvmlDeviceGetPciInfo_Delegate(nvmlDevice_t device, ref nvmlPciInfo_t pci);
            public delegate nvmlReturn_t nvmlDeviceGetPcieThroughput_Delegate(nvmlDevice_t device, nvmlPcieUtilCounter_t counter, ref int value);
            public delegate nvmlReturn_t nvmlDeviceGetSerial_Delegate(nvmlDevice_t device, byte[] serial, int length);
            public delegate nvmlReturn_t nvmlDeviceGetTemperatureThreshold_Delegate(nvmlDevice_t device, nvmlTemperatureThresholds_t thresholdType, ref int temp);
            public delegate nvmlReturn_t nvmlDeviceGetTemperature_Delegate(nvmlDevice_t device, nvmlTemperatureSensors_t sensorType, ref int temperature);
            public delegate nvmlReturn_t nvmlDeviceGetUUID_Delegate(nvmlDevice_t device, byte[] uuid, int length);
            public delegate nvmlReturn_t nvmlDeviceGetUtilizationRates_Delegate(nvmlDevice_t device, ref nvmlUtilization_t utilization);
            public delegate nvmlReturn_t nvmlInit_Delegate();
            public delegate nvmlReturn_t nvmlShutdown_Delegate();
            #endregion

            /// <summary>
            /// Being static readonly, this can still be assigned in the static constructor, which
            /// overwrites it with the configured path before CreateDelegates reads it.
            /// </summary>
            private static readonly string DllPath = string.Empty;
            /// <summary>
            /// One logger is shared by the static constructor, CreateDelegates and the finalizer of
            /// this class.
            /// </summary>
            private static readonly ILog LOG = LogManager.GetLogger(typeof(NVML));
            #region Declaring fields so PInvoke won't cause a crash
            /// <summary>
            /// These fields stay null until CreateDelegates assigns them. If the signature check
            /// fails they remain null, and invoking one then throws NullReferenceException.
            /// </summary>
            public static nvmlInit_Delegate nvmlInit;
            public static nvmlShutdown_Delegate nvmlShutdown;
            public static nvmlDeviceGetCount_Delegate nvmlDeviceGetCount;
            public static nvmlDeviceGetIndex_Delegate nvmlDeviceGetIndex;
            public static nvmlDeviceGetHandleByIndex_Delegate nvmlDeviceGetHandleByIndex;
            public static nvmlDeviceGetHandleByPciBusId_Delegate nvmlDeviceGetHandleByPciBusId;

            public static nvmlDeviceGetSerial_Delegate nvmlDeviceGetSerial;
            public static nvmlDeviceGetUUID_Delegate nvmlDeviceGetUUID;
            public static nvmlDeviceGetName_Delegate nvmlDeviceGetName;

            public static nvmlDeviceGetTemperature_Delegate nvmlDeviceGetTemperature;
            public static nvmlDeviceGetTemperatureThreshold_Delegate nvmlDeviceGetTemperatureThreshold;

            public static nvmlDeviceGetMaxClockInfo_Delegate nvmlDeviceGetMaxClockInfo;
            public static nvmlDeviceGetMemoryInfo_Delegate nvmlDeviceGetMemoryInfo;
            public static nvmlDeviceGetPciInfo_Delegate nvmlDeviceGetPciInfo;
            public static nvmlDeviceGetMaxPcieLinkGeneration_Delegate nvmlDeviceGetMaxPcieLinkGeneration;
            public static nvmlDeviceGetMaxPcieLinkWidth_Delegate nvmlDeviceGetMaxPcieLinkWidth;
            public static nvmlDeviceGetPcieThroughput_Delegate nvmlDeviceGetPcieThroughput;

            public static nvmlDeviceGetCudaComputeCapability_Delegate nvmlDeviceGetCudaComputeCapability;
            public static nvmlDeviceGetUtilizationRates_Delegate nvmlDeviceGetUtilizationRates;
            public static nvmlDeviceGetEncoderUtilization_Delegate nvmlDeviceGetEncoderUtilization;
            public static nvmlDeviceGetDecoderUtilization_Delegate nvmlDeviceGetDecoderUtilization;
            public static nvmlDeviceGetCurrentClocksThrottleReasons_Delegate nvmlDeviceGetCurrentClocksThrottleReasons;
            
            #endregion

            /// <summary>
            /// The order matters because CreateDelegates reads DllPath, so the path must be
            /// assigned before binding starts.
            /// </summary>
            static NVML()
            {
                LOG.Debug("Loading NVML dll.");
                DllPath = GraphicsConstants.NvmlPath;
                CreateDelegates();
            }

            private static void CreateDelegates()
            {
                LOG.Debug("Checking if the dll file is signed.");
                // This check gates all binding. Returning here leaves every delegate null, and
                // later calls through the wrapper then throw unless a catch around them handles
                // the exception.
                if (!HPGraphicsAnalytics.Utils.Security.IsFileSigned(DllPath))
                {
                    LOG.Debug("NVML dll is not signed, the file will not be loaded.");
                    return;
                }
                LOG.Debug("Gettig NVML delegate functions.");
                // Each call is given the export name, the field to fill as an out argument, and
                // the library path. The strings must match the native export names exactly.
                PInvokeDelegateFactory.GetDelegate("nvmlInit", out nvmlInit, DllPath);
                PInvokeDelegateFactory.GetDelegate("nvmlShutdown", out nvmlShutdown, DllPath);

                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetCount", out nvmlDeviceGetCount, DllPath);
                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetIndex", out nvmlDeviceGetIndex, DllPath);
                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetHandleByIndex", out nvmlDeviceGetHandleByIndex, DllPath);
                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetHandleByPciBusId", out nvmlDeviceGetHandleByPciBusId, DllPath);

                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetSerial", out nvmlDeviceGetSerial, DllPath);
                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetUUID", out nvmlDeviceGetUUID, DllPath);
                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetName", out nvmlDeviceGetName, DllPath);

                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetTemperature", out nvmlDeviceGetTemperature, DllPath);
                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetTemperatureThreshold", out nvmlDeviceGetTemperatureThreshold, DllPath);

                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetMaxClockInfo", out nvmlDeviceGetMaxClockInfo, DllPath);
                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetMemoryInfo", out nvmlDeviceGetMemoryInfo, DllPath);
                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetPciInfo", out nvmlDeviceGetPciInfo, DllPath);
                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetMaxPcieLinkGeneration", out nvmlDeviceGetMaxPcieLinkGeneration, DllPath);
                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetMaxPcieLinkWidth", out nvmlDeviceGetMaxPcieLinkWidth, DllPath);
                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetPcieThroughput", out nvmlDeviceGetPcieThroughput, DllPath);

                // The wrapper wraps its call through this compute-capability delegate in a catch
                // for EntryPointNotFoundException and returns null in that case.
                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetCudaComputeCapability", out nvmlDeviceGetCudaComputeCapability, DllPath);
                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetUtilizationRates", out nvmlDeviceGetUtilizationRates, DllPath);
                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetEncoderUtilization", out nvmlDeviceGetEncoderUtilization, DllPath);
                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetDecoderUtilization", out nvmlDeviceGetDecoderUtilization, DllPath);
                PInvokeDelegateFactory.GetDelegate("nvmlDeviceGetCurrentClocksThrottleReasons", out nvmlDeviceGetCurrentClocksThrottleReasons, DllPath);
                // This message is reached only when the signature check passed and every
                // GetDelegate call returned without throwing.
                LOG.Debug("All delegate functions created.");
            }

            /// <summary>
            /// A finalizer runs only for instances that are created and then collected; it does not
            /// run for static use of the class. Any exception, including the one raised by a null
            /// delegate when nothing was bound, is logged and swallowed so that it does not escape
            /// on the finalizer thread.
            /// </summary>
            ~NVML()
            {
                try
                {
                    LOG.Debug("Unloading NVML dll.");
                    // If binding was skipped, nvmlShutdown is null here, and the resulting
                    // NullReferenceException is handled by the catch below.
                    nvmlShutdown.Invoke();
                }
                catch (Exception ex)
                {
                    LOG.Debug("NVML dll throwed and exception during shutdown.");
                    LOG.Debug(ex.Message);
                }
            }
        }

        /// <summary>
        /// Instance API over the static NVML delegates. Constructing it initializes the library and
        /// fills NVMLHandles, and each query method takes one of those handles.
        /// </summary>
        internal class NVMLWrapper
        {
            /// <summary>
            /// This logger is separate from the one in NVML, so messages from the wrapper are
            /// logged under the wrapper's type.
            /// </summary>
            private static readonly ILog LOG = LogManager.GetLogger(typeof(NVMLWrapper));

            //Exposing NVML device handles in the first level
            public static nvmlDevice_t[] NVMLHandles;
            
            /// <summary>
            /// Initialization must come before enumeration because device queries need an
            /// initialized library. Each new instance calls nvmlInit again and replaces the shared
            /// static NVMLHandles array.
            /// </summary>
            public NVMLWrapper()
            {
                nvmlInit();
                GetDevices();
            }

            /// <summary>
            /// Each instance initialized NVML once, so each shuts it down once when it is
            /// collected; NVML counts the two and shuts down at the last. The catch keeps a
            /// library that did not load from throwing out of the finalizer thread.
            /// </summary>
            ~NVMLWrapper()
            {
                try
                {
                    nvmlShutdown();
                }
                catch (Exception ex)
                {
                    LOG.Debug(ex.Message);
                }
            }

            /// <summary>
            /// Initialize NVML, but don't initialize any GPUs yet.
            /// </summary>
            static void nvmlInit()
            {
                // The status is only logged, so construction goes on even when initialization
                // fails, and later calls report their own error codes. If binding was skipped,
                // this call throws NullReferenceException out of the constructor.
                nvmlReturn_t nvmlReturn = NVML.nvmlInit();
                LOG.Debug(string.Format("nvmlInit: {0}.",nvmlReturn));
            }

            /// <summary>
            /// A call to nvmlShutdown should be the last NVML call a program makes before exiting.
            /// </summary>
            void nvmlShutdown()
            {
                // The finalizer calls this method, and its try/catch absorbs a throw from a null
                // delegate.
                nvmlReturn_t nvmlReturn = NVML.nvmlShutdown();
                LOG.Debug(string.Format("nvmlShutdown: {0}.", nvmlReturn));
            }

            /// <summary>
            /// Get GPU handlers and store them in NVMLHandles.
            /// </summary>
            static nvmlDevice_t[] GetDevices()
            {
                // deviceCount starts at 0, so if the native call leaves it unwritten, the array is
                // empty and the loop does not run.
                LOG.Debug("Getting NVAPI device handles.");
                int deviceCount = 0;
                // The status is not inspected here; the count alone determines how many slots are
                // allocated.
                NVML.nvmlDeviceGetCount(ref deviceCount);
                // A new array replaces any earlier one, so every wrapper instance reads the set of
                // handles from the most recent enumeration.
                NVMLHandles = new nvmlDevice_t[deviceCount];
                for (int deviceIndex = 0; deviceIndex < deviceCount; deviceIndex++)
                {
                    // A fresh handle is created for each index. If the native call fails, that
                    // slot keeps the default-constructed handle, and its status is not logged.
                    nvmlDevice_t nvmlHandle = new nvmlDevice_t();
                    NVML.nvmlDeviceGetHandleByIndex(deviceIndex, ref nvmlHandle);
                    NVMLHandles[deviceIndex] = nvmlHandle;
                }
                // The constructor ignores this return value and relies on the static field
                // instead.
                return NVMLHandles;
            }

            /// <summary>
            /// Gets the number of compute devices in the system. A compute device is a single GPU.
            /// </summary>
            /// <param name="deviceCount"></param>
            public void nvmlDeviceGetCount(ref int deviceCount)
            {
                // This passes the caller's variable straight through, so on failure it keeps
                // whatever value the caller put in it.
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetCount(ref deviceCount);
                LOG.Debug(string.Format("nvmlDeviceGetCount: {0}.", nvmlReturn));
            }

            /// <summary>
            /// Get device index
            /// </summary>
            /// <param name="device"></param>
            /// <param name="index"></param>
            public void nvmlDeviceGetIndex(nvmlDevice_t device, ref int index)
            {
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetIndex(device, ref index);
                LOG.Debug(string.Format("nvmlDeviceGetIndex: {0}.", nvmlReturn));
            }

            /// <summary>
            /// Gets index(handler) of NVML device.
            /// </summary>
            /// <param name="index"></param>
            /// <param name="device"></param>
            public void nvmlDeviceGetHandleByIndex(int index, ref nvmlDevice_t device)
            {
                // The handle is written into the caller's variable, and only the status code is
                // logged.
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetHandleByIndex(index, ref device);
                LOG.Debug(string.Format("nvmlDeviceGetHandleByIndex: {0}.", nvmlReturn));
            }

            /// <summary>
            /// Retrieves index(handler) of NVML device.
            /// </summary>
            /// <param name="pciBusId"></param>
            /// <param name="device"></param>
            public nvmlDevice_t nvmlDeviceGetHandleByPciBusId(StringBuilder pciBusId, ref nvmlDevice_t device)
            {
                // The handle is both written through the ref argument and returned, so callers may
                // use either one. On failure it keeps its previous value.
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetHandleByPciBusId(pciBusId, ref device);
                LOG.Debug(string.Format("nvmlDeviceGetHandleByPciBusId: {0}.", nvmlReturn));
                return device;
            }

            /// <summary>
            /// Gets the board serial for this device. (Not Supported on NVML_DEVICE_ALL).
            /// </summary>
            /// <param name="device">the device handle</param>
            /// <returns>Serial of the GPU</returns>
            public string nvmlDeviceGetSerial(nvmlDevice_t device)
            {
                string serial = string.Empty;
                // The same constant sizes the array and is passed as its length, so the library is
                // never told a larger size than the buffer has.
                byte[] serialByte = new byte[NVMLConstants.NVML_DEVICE_SERIAL_BUFFER_SIZE];
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetSerial(device, serialByte, NVMLConstants.NVML_DEVICE_SERIAL_BUFFER_SIZE);
                if (nvmlReturn == nvmlReturn_t.NVML_SUCCESS)
                {
                    // GetString decodes the whole buffer, including the zero padding after the
                    // terminator, and Replace removes every zero character. For example, a
                    // 12-character serial in a 30-byte buffer leaves 18 trailing zeros, and those
                    // are stripped.
                    serial = Encoding.ASCII.GetString(serialByte).Replace("\0", "");
                }
                LOG.Debug(string.Format("nvmlDeviceGetSerial: {0}.", nvmlReturn));
                return serial;
            }

            /// <summary>
            /// Gets Universal Unique Identifier(UUID)  for this device. 
            /// </summary>
            /// <param name="device"></param>
            public string nvmlDeviceGetUUID(nvmlDevice_t device)
            {
                string uuid = string.Empty;
                // The try covers throws from the native call, such as a null delegate when the
                // library was not loaded.
                try
                {
                    byte[] uuidByte = new byte[NVMLConstants.NVML_DEVICE_UUID_BUFFER_SIZE];
                    nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetUUID(device, uuidByte, NVMLConstants.NVML_DEVICE_UUID_BUFFER_SIZE);
                    if (nvmlReturn == nvmlReturn_t.NVML_SUCCESS)
                    {
                        uuid = Encoding.ASCII.GetString(uuidByte).Replace("\0", "");
                    }
                    LOG.Debug(string.Format("nvmlDeviceGetUUID: {0}.", nvmlReturn));
                }
                catch (Exception)
                {
                    LOG.Debug("Failed to obtain Nvidia GPU serial number");
                    // The fallback value comes from WMI, not from NVML, so in this case the
                    // returned string is that WMI serial number rather than a GPU UUID.
                    uuid = Utils.WMI.GetSerialNumber();
                }
                return uuid;
            }

            /// <summary>
            /// Retrieves the name of this device.
            /// </summary>
            /// <param name="device"></param>
            public string nvmlDeviceGetName(nvmlDevice_t device)
            {
                string name = string.Empty;
                byte[] nameByte = new byte[NVMLConstants.NVML_DEVICE_NAME_BUFFER_SIZE];
                // On failure name stays empty, and callers such as GetComputingTechnologies pass
                // that empty string on.
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetName(device, nameByte, NVMLConstants.NVML_DEVICE_NAME_BUFFER_SIZE);
                if (nvmlReturn == nvmlReturn_t.NVML_SUCCESS)
                {
                    // The conversion and zero stripping work as they do for the serial, here
                    // within a 64-byte buffer.
                    name = Encoding.ASCII.GetString(nameByte).Replace("\0", "");
                }
                LOG.Debug(string.Format("nvmlDeviceGetName: {0}.", nvmlReturn));
                return name;
            }

            /// <summary>
            /// Retrieves the current temperature readings for the device.
            /// </summary>
            /// <param name="device"></param>
            /// <returns>GPU chip temperature (in centigrade).</returns>
            public int nvmlDeviceGetTemperature(nvmlDevice_t device)
            {
                int pTemperature = 0;
                // Only the GPU sensor is queried. The status is only logged, so a failed call
                // returns 0 unless the library wrote a value.
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetTemperature(device, nvmlTemperatureSensors_t.NVML_TEMPERATURE_GPU, ref pTemperature);
                LOG.Debug(string.Format("nvmlDeviceGetTemperature: {0}.", nvmlReturn));
                return pTemperature;
            }

            /// <summary>
            /// Retrieves the requested threshold temperature for the device.
            /// </summary>
            /// <param name="device"></param>
            /// <param name="thresholdType"></param>
            /// <returns>Max limit for GPU chip temperature (in centigrade).</returns>
            public int? nvmlDeviceGetTemperatureThreshold(nvmlDevice_t device, nvmlTemperatureThresholds_t thresholdType)
            {
                int pTemperature = 0;
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetTemperatureThreshold(device, thresholdType, ref pTemperature);
                LOG.Debug(string.Format("nvmlDeviceGetTemperatureThreshold: {0}.", nvmlReturn));
                // The nullable return lets callers tell a failed query apart from a real reading
                // of 0.
                if (nvmlReturn == nvmlReturn_t.NVML_SUCCESS)
                {
                    return pTemperature;
                }
                return null;
            }

            /// <summary>
            /// Gets maximum clock speeds for the GPU. 
            /// </summary>
            /// <param name="device"></param>
            /// <returns>GPU's max clockspeed (MHz).</returns>
            public int nvmlGPUMaxClock(nvmlDevice_t device)
            {
                int maxClock = 0;
                // This requests the graphics clock domain. nvmlMemoryMaxClock uses the same export
                // with the memory domain.
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetMaxClockInfo(device, nvmlClockType_t.NVML_CLOCK_GRAPHICS, ref maxClock);
                LOG.Debug(string.Format("nvmlGPUMaxClock: {0}.", nvmlReturn));
                return maxClock;
            }

            /// <summary>
            /// Gets maximum clock speeds for memory.
            /// </summary>
            /// <param name="device"></param>
            /// <returns>GPU memory's max clockspeed (MHz).</returns>
            public int nvmlMemoryMaxClock(nvmlDevice_t device)
            {
                int maxClock = 0;
                // The status is not checked, so a failure returns 0 unless the library wrote a
                // value.
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetMaxClockInfo(device, nvmlClockType_t.NVML_CLOCK_MEM, ref maxClock);
                LOG.Debug(string.Format("nvmlMemoryMaxClock: {0}.", nvmlReturn));
                return maxClock;
            }

            /// <summary>
            /// Retrieves the amount of used, free and total memory available on the device, in bytes.
            /// </summary>
            /// <param name="device"></param>
            public long nvmlDeviceGetMemoryInfo(nvmlDevice_t device)
            {
                nvmlMemory_t nvmlMemoryStruct = new nvmlMemory_t();
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetMemoryInfo(device, ref nvmlMemoryStruct);
                LOG.Debug(string.Format("nvmlDeviceGetMemoryInfo: {0}.", nvmlReturn));
                // Only the total field, in bytes, is returned; used and free are dropped here.
                // GetMemoryUse reads used with its own call.
                return nvmlMemoryStruct.total;
            }

            /// <summary>
            /// Retrieves the PCI attributes of this device 
            /// </summary>
            /// <param name="device"></param>
            /// <returns></returns>
            public int nvmlDeviceGetPciInfo(nvmlDevice_t device)
            {
                nvmlPciInfo_t nvmlPciStruct = new nvmlPciInfo_t();
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetPciInfo(device, ref nvmlPciStruct);
                LOG.Debug(string.Format("nvmlDeviceGetPciInfo: {0}.", nvmlReturn));
                // Only the bus number field of the PCI struct is returned.
                // GetComputingTechnologies passes it to the OpenCL lookup to find the same device.
                return nvmlPciStruct.bus;
            }

            /// <summary>
            /// Retrieves the maximum PCIe link generation possible with this device and system.
            /// </summary>
            /// <param name="device"></param>
            public int nvmlDeviceGetMaxPcieLinkGeneration(nvmlDevice_t device)
            {
                int nvmlLinkGeneration = 0;
                // The value starts at 0, so a failed call that writes nothing returns 0.
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetMaxPcieLinkGeneration(device, ref nvmlLinkGeneration);
                LOG.Debug(string.Format("nvmlDeviceGetMaxPcieLinkGeneration: {0}.", nvmlReturn));
                return nvmlLinkGeneration;
            }

            /// <summary>
            /// Retrieves the maximum PCIe link width possible with this device and system.
            /// </summary>
            /// <param name="device"></param>
            public int nvmlDeviceGetMaxPcieLinkWidth(nvmlDevice_t device)
            {
                int nvmlLinkWidth = 0;
                // The value starts at 0, so a failed call that writes nothing returns 0.
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetMaxPcieLinkWidth(device, ref nvmlLinkWidth);
                LOG.Debug(string.Format("nvmlDeviceGetMaxPcieLinkWidth: {0}.", nvmlReturn));
                return nvmlLinkWidth;
            }

            /// <summary>
            /// Retrieve PCIe utilization information.
            /// 
            /// The function allows getting the PCIe bytes per second consumed by the GPU on PCIe bus.
            /// 
            /// The possbile counter values are:
            ///     NVML_PCIE_UTIL_TX_BYTES maximum possible PCIe write,
            ///     NVML_PCIE_UTIL_RX_BYTES maximum possible PCIe read.
            /// </summary>
            /// <param name="device"></param>
            /// <returns>PCI Express read bandwidth (kbps).</returns>
            public int nvmlDeviceGetPcieThroughput(nvmlDevice_t device)
            {
                // The same variable receives both counters, TX first, so the RX reading, the read
                // bandwidth, is the one returned. Only the return code of the RX call is logged.
                int throughput = 0;
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetPcieThroughput(device, 
                    nvmlPcieUtilCounter_t.NVML_PCIE_UTIL_TX_BYTES, 
                    ref throughput);
                // The TX status from the previous call is overwritten, so only a failure of the RX
                // call is visible in the log.
                nvmlReturn = NVML.nvmlDeviceGetPcieThroughput(device,
                    nvmlPcieUtilCounter_t.NVML_PCIE_UTIL_RX_BYTES,
                    ref throughput);

                LOG.Debug(string.Format("nvmlDeviceGetPcieThroughput: {0}.", nvmlReturn));
                return throughput;
            }

            /// <summary>
            /// Retrieves the GPU's maximum PCIe link's generation and widht.
            /// </summary>
            /// <param name="device"></param>
            /// <returns>A format string: "PCIe x16 3.0"</returns>
            public string nvmlDeviceGetBusInterface(nvmlDevice_t device)
            {
                // Two separate native calls feed this string, so each one is logged. For example,
                // width 16 and generation 3 produce "PCIe x16 3.0", and two failed calls that
                // write nothing produce "PCIe x0 0.0".
                return string.Format("PCIe x{0} {1}.0",
                    nvmlDeviceGetMaxPcieLinkWidth(device).ToString(),
                    nvmlDeviceGetMaxPcieLinkGeneration(device).ToString());
            }

            /// <summary>
            /// Retrieves the width in bits(bus width) of this device.
            /// </summary>
            /// <param name="device"></param>
            /// <returns></returns>
            public int nvmlBusWidth(nvmlDevice_t device)
            {
                int nvmlBusWidth = 0;
                // This calls the same export as nvmlDeviceGetMaxPcieLinkWidth and logs under that
                // name, so it returns the same link-width number.
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetMaxPcieLinkWidth(device, ref nvmlBusWidth);
                LOG.Debug(string.Format("nvmlDeviceGetMaxPcieLinkWidth: {0}.", nvmlReturn));
                return nvmlBusWidth;
            }

            /// <summary>
            /// Retrieves the CUDA compute capability of the device
            /// </summary>
            /// <param name="device"></param>
            /// <returns></returns>
            public double? nvmlDeviceGetCudaComputeCapability(nvmlDevice_t device)
            {
                try
                {
                    int major = 0;
                    int minor = 0;
                    // A library without this export throws EntryPointNotFoundException at the
                    // call, which the catch below handles.
                    nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetCudaComputeCapability(device, ref major, ref minor);
                    LOG.Debug(string.Format("nvmlDeviceGetCudaComputeCapability: {0}.", nvmlReturn));
                    if (nvmlReturn == nvmlReturn_t.NVML_SUCCESS)
                    {
                        // Minor is divided by 10 and added to major. For example, major 8 and
                        // minor 6 give 8 + 0.6 = 8.6.
                        return (Convert.ToDouble(major) + Convert.ToDouble(minor) / 10);
                    }
                }
                catch (EntryPointNotFoundException)
                {
                    // A missing export is logged as NVML_ERROR_NOT_FOUND, and the method falls
                    // through to return null.
                    LOG.Debug(string.Format("nvmlDeviceGetCudaComputeCapability: {0}.", nvmlReturn_t.NVML_ERROR_NOT_FOUND));
                }
                return null;
            }


            /// <summary>
            /// Returns the PCI device id as two 4-digit hex halves with the low 16 bits first, or
            /// an empty string on failure.
            /// </summary>
            public string nvmlDeviceGetGPUDeviceID(nvmlDevice_t device)
            {
                nvmlPciInfo_t nvmlPciStruct = new nvmlPciInfo_t();
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetPciInfo(device, ref nvmlPciStruct);
                string deviceId = string.Empty;
                if (nvmlReturn == nvmlReturn_t.NVML_SUCCESS)
                {
                    // X8 pads to exactly eight hex digits, which is what the fixed Substring
                    // offsets below rely on.
                    deviceId = nvmlPciStruct.pciDeviceId.ToString("X8");
                    // The halves are swapped. For example, 0x12345678 formats as "12345678", which
                    // becomes "5678-1234".
                    deviceId = deviceId.Substring(4, 4) + "-" + deviceId.Substring(0, 4);
                }
                LOG.Debug(string.Format("nvmlDeviceGetGPUDeviceID: {0}.", nvmlReturn));
                return deviceId;
            }

            /// <summary>
            /// Builds a list of compute APIs, each ending in a semicolon: "CUDA;", "OpenCL;", both
            /// as "CUDA;OpenCL;", or an empty string.
            /// </summary>
            public string GetComputingTechnologies(nvmlDevice_t device)
            {
                string computingTechnology = string.Empty; //return ','' seperated values
                // The bus number is looked up once and used only to match this GPU in the OpenCL
                // query.
                int busId = nvmlDeviceGetPciInfo(device);

                //CUDA
                try
                {
                    double? computeCapability = nvmlDeviceGetCudaComputeCapability(device);
                    // The lifted comparison is false for null, so a missing export, a failed query
                    // or a capability of 0 adds no CUDA entry.
                    if (computeCapability > 0)
                    {
                        computingTechnology = "CUDA;";
                    }
                }
                catch (Exception) { }

                //OpenCL
                try
                {
                    string name = nvmlDeviceGetName(device);
                    // The OpenCL device is matched by bus id and by name, and a non-empty version
                    // string counts as support. Only OpenCLException is caught here, so other
                    // exceptions propagate to the caller.
                    string openCLVersion = Utils.OpenCL.OpenCLWrapper.GetOpenCLSupportedVersion(busId, Utils.OpenCL.CLDeviceInfo.NVIDIA_PCI_BUS_ID, name, "");
                    if (openCLVersion.Length > 0)
                    {
                        // Appending keeps the CUDA entry first when both technologies are found.
                        computingTechnology = computingTechnology + "OpenCL;";
                    }
                }
                catch (Utils.OpenCL.OpenCLException) { }
                return computingTechnology;
            }

            /// <summary>
            /// Retrieves the current utilization rates for the device's major subsystems. 
            /// </summary>
            /// <param name="device"></param>
            public double nvmlDeviceGetUtilizationRates(nvmlDevice_t device)
            {
                double pUtilizationRates = 0;
                nvmlUtilization_t nvmlUtilizationRateStruct = new nvmlUtilization_t();
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetUtilizationRates(device, ref nvmlUtilizationRateStruct);
                LOG.Debug(string.Format("nvmlDeviceGetUtilizationRates: {0}.", nvmlReturn));
                if (nvmlReturn == nvmlReturn_t.NVML_SUCCESS)
                {
                    // Only the gpu field is used; the struct's other fields are ignored.
                    pUtilizationRates = nvmlUtilizationRateStruct.gpu;
                }
                // Any value that is not above 0 returns 0, as does a failed call.
                if (pUtilizationRates > 0)
                {
                    return pUtilizationRates;
                }
                else
                {
                    return 0;
                }
            }

            public double GetMemoryUse(nvmlDevice_t device)
            {
                double result = 0;
                nvmlMemory_t memoryInfo = new nvmlMemory_t();
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetMemoryInfo(device, ref memoryInfo);
                LOG.Debug(string.Format("GetMemoryUse: {0}.", nvmlReturn));
                // A failed call or zero usage returns 0.
                if (nvmlReturn == nvmlReturn_t.NVML_SUCCESS && memoryInfo.used > 0)
                {
                    // Dividing twice by 1024f turns bytes into MiB in floating point before
                    // rounding to two places. For example, 1572864 bytes gives 1.5.
                    result = Math.Round(memoryInfo.used / 1024f / 1024f, 2);
                }
                return result;
            }

            /// <summary>
            /// Retrieves the current utilization and sampling for the Encoder.
            /// This function queries the encoder for more fine grained information. 
            /// For calls that include sampling value, sampling period can be adjusted by NVENCSetSamplingPeriod.
            /// </summary>
            /// <param name="device"></param>
            /// <returns>Encoder utilization (%%).</returns>
            public double nvmlDeviceGetEncoderUtilization(nvmlDevice_t device)
            {
                int pUtilization = 0;
                int samplePeriod = 0;
                // The sample period is read but discarded.
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetEncoderUtilization(device, ref pUtilization, ref samplePeriod);
                LOG.Debug(string.Format("nvmlDeviceGetEncoderUtilization: {0}.", nvmlReturn));
                if (nvmlReturn == nvmlReturn_t.NVML_SUCCESS)
                {
                    // The success branch returns 0 for any value that is not above 0, so a
                    // negative reading comes out as 0, the same as a failure.
                    if (pUtilization > 0)
                    {
                        return pUtilization;
                    }
                    return 0;
                }
                return 0;
            }
            /// <summary>
            /// Retrieves the current utilization and sampling for the Decoder.
            /// This function queries the encoder for more fine grained information. 
            /// "For calls that include sampling value, sampling period can be adjusted by NVENCSetSamplingPeriod.
            /// </summary>
            /// <param name="device"></param>
            public double nvmlDeviceGetDecoderUtilization(nvmlDevice_t device)
            {
                int pUtilization = 0;
                int samplePeriod = 0;
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetDecoderUtilization(device, ref pUtilization, ref samplePeriod);
                LOG.Debug(string.Format("nvmlDeviceGetDecoderUtilization: {0}.", nvmlReturn));
                if (nvmlReturn == nvmlReturn_t.NVML_SUCCESS)
                {
                    // Unlike the encoder method, the value is returned without clamping.
                    return pUtilization;
                }
                return 0;
            }

            /// <summary>
            /// Retrieves current clocks event reasons. Bitmask of reasons affecting clocks once.
            /// </summary>
            /// <param name="device"></param>
            public string nvmlDeviceGetCurrentClocksThrottleReasons(nvmlDevice_t device)
            {
                string result = string.Empty;
                // Starting from ReasonNone means an unwritten output formats as that name.
                nvmlClocksThrottleReason pClocksThrottleReasons = nvmlClocksThrottleReason.ReasonNone;
                nvmlReturn_t nvmlReturn = NVML.nvmlDeviceGetCurrentClocksThrottleReasons(device, ref pClocksThrottleReasons);
                LOG.Debug(string.Format("nvmlDeviceGetCurrentClocksThrottleReasons: {0}.", nvmlReturn));
                if (nvmlReturn == nvmlReturn_t.NVML_SUCCESS)
                {
                    // reading bits
                    result = pClocksThrottleReasons.ToString();
                    // Trim removes surrounding spaces before the pattern is tested.
                    result = result.Trim();
                    // The pattern needs a letter first and at least two characters in total, using
                    // only letters, digits, spaces and the commas between several reasons.
                    if (System.Text.RegularExpressions.Regex.Match(result, @"^[a-zA-Z][a-zA-Z0-9, ]{1,}$").Success)
                    {
                        return result;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                return string.Empty;
            }

            }
        }
