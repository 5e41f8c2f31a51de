using HPGraphicsAnalytics.Nvidia;
using HPGraphicsAnalytics.Nvidia.NVAPI;
using HPGraphicsAnalytics.Nvidia.NVML;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;
using System;
using System.Linq;
using Xunit;

namespace GraphicsAnalytics.Tests
{
    /// <summary>
    /// The rules the Nvidia collectors rest on: pairing NVML handles with NVAPI handles by bus,
    /// GPU counts that differ, NVAPIWrapper's conversions and formulas, NVMLWrapper's answers when
    /// a call fails. Each test describes its own GPUs.
    /// </summary>
    public class NvidiaRulesTests
    {
        public NvidiaRulesTests()
        {
            World.Enter();
        }

        [Theory]
        // NVML lists buses 3, 1, 2: two swaps put each NVML handle beside the NVAPI one of its bus.
        [InlineData("1 2 3", "3 1 2", "GPU-1 GPU-2 GPU-3")]
        // No NVML GPU on bus 1: index 0 keeps bus 2's handle; at index 1 the search starts at 1,
        // past bus 2's handle, so bus 9's stays.
        [InlineData("1 2", "2 9", "GPU-2 GPU-9")]
        public void NvmlHandlesAreMovedBesideTheNvapiHandleOfTheSameBus(string nvapiBuses, string nvmlBuses, string serials)
        {
            Assert.Equal(serials, Serials<GraphicsTemperaturesModel>(nvapiBuses, nvmlBuses));
        }

        [Fact]
        public void WhenTheCountsDifferNothingIsCollectedUntilTheyAgree()
        {
            Nvidia nvidia;
            // NVAPI lists one GPU (bus 1), NVML two (buses 2 and 1).
            using (World.Use("GPU_STANDIN", Gpus("1", "2 1")))
            {
                nvidia = new Nvidia();
                Assert.Equal(new[] { 0, 0, 0, 0 }, StandIn.Counts(nvidia));
            }
            // The tests' machine, two GPUs in both lists: the next collection initializes again.
            Assert.Equal(new[] { 2, 2, 2, 2 }, StandIn.Counts(nvidia));
        }

        [Fact]
        public void SdramMemoryClockIsNotDividedAndAnUnknownMemoryTypeGivesZero()
        {
            var nvapi = Nvapi("ram_type = 1\nram_bus_width_bits = 128\nclock_base_memory_khz = 3500000", out var gpu);
            // SDRAM moves one word a clock and multiplies by 1: 3500 MHz; 3500 * 128 / 8 * 1 / 1000 = 56.
            Assert.Equal(3500.0, (double)nvapi.GetMemoryClock<double>(gpu));
            Assert.Equal(56.0, (double)nvapi.GetMemoryBandwidth<double>(gpu), 6);

            // NV_GPU_RAM_TYPE 11 has no name in NvRamType; without ram_type the query fails.
            foreach (string ramType in new[] { "ram_type = 11\n", "" })
            {
                nvapi = Nvapi(ramType + "ram_bus_width_bits = 128\nclock_base_memory_khz = 3500000", out gpu);
                Assert.Equal(0.0, (double)nvapi.GetMemoryClock<double>(gpu));
                Assert.Equal(0.0, (double)nvapi.GetMemoryBandwidth<double>(gpu));
            }
        }

        [Fact]
        public void FillRatesNeedTheRopCountAndTheTextureFillRateAlsoThePartitions()
        {
            // No ROP count: -1 ROPs make both products negative.
            var nvapi = Nvapi("clock_boost_graphics_khz = 1500000\npartition_count = 4", out var gpu);
            Assert.Null(nvapi.GetPixelFillRateMax(gpu));
            Assert.Null(nvapi.GetTextureFillRateMax(gpu));

            // No partitions: 1500 MHz * 64 ROPs / 1000 = 96 for pixels, nothing for texels.
            nvapi = Nvapi("clock_boost_graphics_khz = 1500000\nrop_count = 64", out gpu);
            Assert.Equal(96.0, nvapi.GetPixelFillRateMax(gpu).Value, 6);
            Assert.Null(nvapi.GetTextureFillRateMax(gpu));
        }

        [Fact]
        public void ConversionsGiveNeutralValuesForAbsentOrUnlistedAnswers()
        {
            var nvapi = Nvapi("clock_base_graphics_khz = 1500000\n"
                + "pcie_transfer_rate_mts = 16000\npcie_version = 1\npcie_lanes = 16\npcie_generation = 4\n"
                + "memory_dedicated_kb = 0\nmemory_available_dedicated_kb = 0\nmemory_system_kb = 0\nmemory_shared_system_kb = 0\n"
                + "memory_current_available_dedicated_kb = 0\nmemory_evictions_size_kb = 0\nmemory_eviction_count = 0\n"
                + "driver_version = 0\ndriver_branch = r0", out var gpu);

            // The memory clock domain is not present: 0 MHz.
            Assert.Equal(0.0, (double)nvapi.NvAPI_GPU_GetAllClockFrequencies<double>(gpu, NvClockType.BaseClock, NvClockDomain.Memory));
            // PCIe 4 is not among the generations the wrapper names.
            Assert.Null(nvapi.NvAPI_GPU_GetPCIEInfo<double?>(gpu, PCIeInfoField.Generation));
            // 0 KB of dedicated memory stays 0 MB; no shared memory is no size at all.
            Assert.Equal(0, nvapi.NvAPI_GPU_GetMemoryInfo(gpu, MemoryInfoField.DedicatedVideoMemory));
            Assert.Null(nvapi.NvAPI_GPU_GetSharedMemorySize(gpu));
            Assert.Equal(string.Empty, nvapi.NvAPI_SYS_GetDriverAndBranchVersion());
        }

        [Fact]
        public void NvmlCallsThatFailGiveEmptyZeroOrNull()
        {
            // A GPU that reports nothing.
            NVMLWrapper nvml = Nvml(string.Empty, out nvmlDevice_t gpu);

            Assert.Equal(string.Empty, nvml.nvmlDeviceGetUUID(gpu));
            Assert.Null(nvml.nvmlDeviceGetCudaComputeCapability(gpu));
            Assert.Null(nvml.nvmlDeviceGetTemperatureThreshold(gpu, nvmlTemperatureThresholds_t.NVML_TEMPERATURE_THRESHOLD_GPU_MAX));
            Assert.Equal(0, nvml.nvmlDeviceGetTemperature(gpu));
            Assert.Equal(0.0, nvml.nvmlDeviceGetUtilizationRates(gpu));
            Assert.Equal(0.0, nvml.GetMemoryUse(gpu));
            Assert.Equal(0.0, nvml.nvmlDeviceGetEncoderUtilization(gpu));
            Assert.Equal(0.0, nvml.nvmlDeviceGetDecoderUtilization(gpu));
            Assert.Equal(string.Empty, nvml.nvmlDeviceGetCurrentClocksThrottleReasons(gpu));

            // A UUID call that throws gives way to the BIOS serial number from WMI.
            var getUuid = NVML.nvmlDeviceGetUUID;
            NVML.nvmlDeviceGetUUID = null;
            try
            {
                Assert.Equal("TESTSERIAL42", nvml.nvmlDeviceGetUUID(gpu));
            }
            finally
            {
                NVML.nvmlDeviceGetUUID = getUuid;
            }
        }

        [Fact]
        public void NvmlNamesEveryThrottleReasonAndGivesThePcieReadThroughput()
        {
            var nvml = Nvml("clocks_throttle_reasons = 0x5\npcie_tx_kb_s = 300\npcie_rx_kb_s = 700", out var gpu);

            // Two reasons at once: 0x1 | 0x4.
            Assert.Equal("ReasonGpuIdle, ReasonSwPowerCap", nvml.nvmlDeviceGetCurrentClocksThrottleReasons(gpu));
            // Read is RX; TX is write.
            Assert.Equal(700, nvml.nvmlDeviceGetPcieThroughput(gpu));
        }

        /// <summary>
        /// Describes GPUs on the given buses, listed by NVAPI and NVML in the given bus orders, each
        /// named after its bus (UUID "GPU-bus").
        /// </summary>
        private static string Gpus(string nvapiBuses, string nvmlBuses)
        {
            string[] nvapi = nvapiBuses.Split(' '), nvml = nvmlBuses.Split(' ');
            return string.Concat(nvapi.Union(nvml).Select(bus => "[gpu]\nbus = " + bus + "\nname = GPU on bus " + bus
                + "\nuuid = GPU-" + bus + "\npci_domain = 0\npci_device = 0\npci_device_id = 0x1\npci_subsystem_id = 0x1\n"
                + (nvapi.Contains(bus) ? "nvapi_index = " + Array.IndexOf(nvapi, bus) + "\n" : "")
                + (nvml.Contains(bus) ? "nvml_index = " + Array.IndexOf(nvml, bus) + "\n" : "")));
        }

        /// <summary>
        /// Collects the models of the given type on the GPUs Gpus describes and returns their UUIDs
        /// in order ("null" for an empty slot).
        /// </summary>
        private static string Serials<TModel>(string nvapiBuses, string nvmlBuses)
        {
            using (World.Use("GPU_STANDIN", Gpus(nvapiBuses, nvmlBuses)))
            {
                var models = new Nvidia().CollectGraphicsData<TModel>();
                return string.Join(" ", models.Select(m => m?.GraphicsCardSN ?? "null"));
            }
        }

        /// <summary>
        /// Describes one GPU that only NVML lists, with the given keys, and enumerates it.
        /// </summary>
        private static NVMLWrapper Nvml(string keys, out nvmlDevice_t gpu)
        {
            using (World.Use("GPU_STANDIN", "[gpu]\nnvml_index = 0\n" + keys + "\n"))
            {
                var nvml = new NVMLWrapper();
                gpu = NVMLWrapper.NVMLHandles[0];
                return nvml;
            }
        }

        /// <summary>
        /// Describes one GPU that only NVAPI lists, with the given keys, and enumerates it.
        /// </summary>
        private static NVAPIWrapper Nvapi(string keys, out NvPhysicalGpuHandle gpu)
        {
            using (World.Use("GPU_STANDIN", "[gpu]\nnvapi_index = 0\n" + keys + "\n"))
            {
                var nvapi = new NVAPIWrapper();
                gpu = NVAPIWrapper.NVAPIHandles[0];
                return nvapi;
            }
        }
    }
}
