/*
 * Checks the AMD collector end to end and ADLWrapper's rules one at a time. xUnit builds a new
 * instance for each test, so the constructor writes the driver's Video key values before every
 * test and Dispose deletes them afterwards. The rule tests describe their own adapters as text
 * built by Adapter and hand them to ADL inside a World.Use scope. They then read ADLWrapper's
 * static handle list, its getters or the collected models.
 */
using HPGraphicsAnalytics.AMD;
using HPGraphicsAnalytics.Utils.DXGI;
using HPGraphicsAnalytics.Utils.OpenCL;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

namespace GraphicsAnalytics.Tests
{
    /// <summary>
    /// AMD data from the stand-in's ADL, OpenCL and DXGI (data/gpus-amd.txt: a Radeon RX 580 on
    /// bus 3 that ADL lists twice), WMI (data/wmi-amd.xml) and the driver's Video key; then the
    /// ADL rules on GPUs described per test.
    /// </summary>
    public class AmdTests : IDisposable
    {
        /// <summary>
        /// Placed under World.VideoKey; the constructor writes its \0000 subkey and Dispose removes
        /// the whole key.
        /// </summary>
        private const string VideoKey = World.VideoKey + "{7E3A51C0-0000-4000-8000-000000001002}";

        /// <summary>
        /// Default PnP id for Adapter entries; it yields device id 1234 and subsystem 0000-1002, as
        /// the identity test asserts.
        /// </summary>
        private const string Pnp = @"PCI\VEN_1002&DEV_1234&SUBSYS_00001002&REV_00\0";

        public AmdTests()
        {
            World.Enter();
            // MatchingDeviceId names DEV_67DF, the test card's device. DriverDate 4-6-2021 is read
            // month first, which gives 6 April 2021.
            World.SetValues(VideoKey + @"\0000", "MatchingDeviceId", @"PCI\VEN_1002&DEV_67DF", "DriverDate", "4-6-2021");
        }

        public void Dispose()
        {
            World.DeleteKey(VideoKey);
        }

        [Fact]
        public void CardIsComputedFromAdlOpenClAndDxgiOncePerBus()
        {
            var card = (GraphicsCardModel)Assert.Single(new AMD().CollectGraphicsData<GraphicsCardModel>());

            Assert.Equal("1002", card.ManufacturerId);
            Assert.Equal("Radeon RX 580 Series", card.CardName);
            Assert.Equal("TESTSERIAL42", card.GraphicsCardSN);
            Assert.Equal(3, card.BusId);
            Assert.Equal("67DF", card.DeviceId);
            Assert.Equal("E387-1DA2", card.SubsystemId);
            // The OpenCL device whose AMD board name is the adapter name.
            Assert.Equal("Ellesmere", card.ChipName);
            // 8552366080 B / 2^30 = 7.96 GB, truncated.
            Assert.Equal(7, card.MemorySharedSize);
            // 8589934592 B / 2^20 = 8192 MB; 256000 MB/s / 1024 = 250 GB/s.
            Assert.Equal(8192, card.MemorySize);
            Assert.Equal("GDDR5", card.MemoryType);
            Assert.Equal(250, card.MemoryBandwidth);
            Assert.Equal(16, card.PCILanes);
            // Observed clocks in MHz; 1366 MHz * 32 ROPs = 43.712 GPixel/s.
            Assert.Equal(1366, card.GPUClockMax);
            Assert.Equal(2000, card.MemoryClockMax);
            // Compared to 9 decimal places, because 1366 * 32 / 1000 is not exact in binary
            // floating point.
            Assert.Equal(43.712, card.PixelFillRate.Value, 9);
            // 36 compute units * 64 processing elements.
            Assert.Equal(2304, card.Cores);
            Assert.Equal(2304, card.Shaders);
        }

        [Fact]
        public void SettingsMonitorAndTemperatureComeFromAdlTheVideoKeyAndWmi()
        {
            var settings = (GraphicsSettingsModel)Assert.Single(new AMD().CollectGraphicsData<GraphicsSettingsModel>());
            var monitor = (GraphicsMonitorModel)Assert.Single(new AMD().CollectGraphicsData<GraphicsMonitorModel>());
            var temperatures = (GraphicsTemperaturesModel)Assert.Single(new AMD().CollectGraphicsData<GraphicsTemperaturesModel>());

            Assert.Equal("27.20.21034.37", settings.DriverVersion);
            Assert.Equal(new DateTime(2021, 4, 6), settings.DriverReleaseDate);
            Assert.Equal("113-1E3871U-O4E", settings.BIOSVersion);
            Assert.True(settings.AMDCrossfire);
            // ECC supported and its current mode 2: enabled.
            Assert.Equal(2, settings.ECCStatus);
            Assert.Equal(3, settings.ECCSingleBitErrors);
            Assert.Equal(1, settings.ECCDoubleBitErrors);
            Assert.Equal("RunningFullPower", settings.Status);
            Assert.Equal("1920x1080", settings.CurrentResolution);
            Assert.Equal(144, settings.CurrentRefreshRate);
            Assert.False(settings.UserConfig);

            Assert.Equal(3, monitor.BusId);
            // Activity clocks in 10 kHz: 130000 -> 1300 MHz, 175000 -> 1750 MHz; 45 % -> 0.45.
            Assert.Equal(1300, monitor.GPUClock);
            Assert.Equal(1750, monitor.MemoryClock);
            Assert.Equal(0.45, monitor.GPUUtilization);
            // Video engine and memory controller figures keep their raw values, unlike
            // GPUUtilization.
            Assert.Equal(30, monitor.VideoEngineUtilization);
            Assert.Equal(20, monitor.MemoryControllerUtilization);
            Assert.Equal(250, monitor.MemoryBandwidth);

            // Overdrive version 7 reads OverdriveN: 65000 millidegrees (Overdrive 5 would say 58).
            Assert.Equal("Radeon RX 580 Series", temperatures.CardName);
            Assert.Equal(65, temperatures.GPUTemperatures);
        }

        [Fact]
        public void UnsignedLibrariesAreRefusedAndAmdCollectsNothing()
        {
            // Static constructors run once per application domain, so the refusal is seen in a new
            // domain where earlier tests have not yet initialized ADL, OpenCL or DXGI. The
            // lambda's result comes back as a string array.
            var result = (string[])StandIn.InFreshDomain(() =>
            {
                StandIn.PointLibraryPaths();
                int models = StandIn.Counts(new AMD()).Sum();
                int? shared = DXGIWrapper.GetSharedMemorySize("1002", "67DF", "E387-1DA2");
                // Forces OpenCL's static constructor to run, so its delegate fields are settled
                // before they are read.
                RuntimeHelpers.RunClassConstructor(typeof(OpenCL).TypeHandle);
                var bound = StandIn.DelegateFields(typeof(ADL), typeof(OpenCL), typeof(DXGI))
                    .Where(f => f.GetValue(null) != null).Select(f => f.Name);
                StandIn.Result(new[] { "models " + models, "shared " + shared }.Concat(bound).ToArray());
            });

            // Concatenating a null int? adds nothing, so "shared " means no shared size was found.
            // With no names after it, no delegate field of ADL, OpenCL or DXGI was bound.
            Assert.Equal(new[] { "models 0", "shared " }, result);
        }

        [Fact]
        public void OnlyVendor1002IsKeptAndAnEntryOnTheBusOfTheLastKeptOneIsDropped()
        {
            // 4098 is 0x1002 printed in decimal: not "1002". Entry 2 follows entry 0 once entry 1
            // is dropped, so it is a duplicate; entry 4 follows entry 3, on another bus.
            string gpus = Adapter(0, 5) + Adapter(1, 7, 4098) + Adapter(2, 5) + Adapter(3, 6) + Adapter(4, 5);
            using (World.Use("GPU_STANDIN", gpus))
            {
                // Constructing the wrapper fills the static ADLHandles list and NumberOfGPUs from
                // the adapters in scope; the instance itself is not kept.
                new ADLWrapper();

                // Trace: entry 0 on bus 5 is kept, entry 1 is dropped for its vendor, entry 2 on
                // bus 5 is dropped, entry 3 on bus 6 is kept, and entry 4 on bus 5 is kept because
                // the last kept entry is on bus 6.
                Assert.Equal(new[] { 0, 3, 4 }, ADLWrapper.ADLHandles.Select(h => h.AdapterIndex));
                Assert.Equal(3, ADLWrapper.NumberOfGPUs);
            }
        }

        [Fact]
        public void PnpStringGivesDeviceAndSubsystemAndAFailedParseKeepsBusAndIndex()
        {
            // SUBSYS_E3871DA2 splits into E387-1DA2, and the device id is the four characters
            // after DEV_.
            string gpus = Adapter(0, 1, pnp: @"PCI\VEN_1002&DEV_67DF&SUBSYS_E3871DA2&REV_E7\4&1CF2F0C2&0&0008")
                + Adapter(1, 2, pnp: @"ROOT\BasicDisplay\0000")
                + Adapter(2, 3, pnp: @"PCI\VEN_1002&DEV_6FDF");
            using (World.Use("GPU_STANDIN", gpus))
            {
                new ADLWrapper();
                var handles = ADLWrapper.ADLHandles.Select(h => new object[] { h.DeviceId, h.SubsystemId, h.BusId, h.AdapterIndex });

                Assert.Equal(new[]
                {
                    new object[] { "67DF", "E387-1DA2", 1, 0 },
                    // Not a PCI id: empty ids.
                    new object[] { "", "", 2, 1 },
                    // No SUBSYS part: parsing throws after the device id; bus and index are kept.
                    new object[] { "6FDF", null, 3, 2 },
                }, handles);
            }
        }

        [Fact]
        public void OverdriveVersion7AndUpReadsOverdriveNAndOthersOrNoneReadOverdrive5()
        {
            // Both values are in millidegrees: 71000 reads as 71 and 52000 as 52.
            const string Temperatures = "adl_odn_temperature = 71000\nadl_od5_temperature = 52000\n";
            // Entry 0 (version 6) and entry 2 (no version) read Overdrive 5. Entry 1 (version 8)
            // reads OverdriveN. Entry 3 (version 7) has no OverdriveN value to read.
            string gpus = Adapter(0, 1, more: "adl_od_version = 6\n" + Temperatures)
                + Adapter(1, 2, more: "adl_od_version = 8\n" + Temperatures)
                + Adapter(2, 3, more: Temperatures)
                + Adapter(3, 4, more: "adl_od_version = 7\nadl_od5_temperature = 52000\n");
            using (World.Use("GPU_STANDIN", gpus))
            {
                var temperatures = new AMD().CollectGraphicsData<GraphicsTemperaturesModel>();

                // No version: Overdrive_Caps fails and the version is -1. A failed read gives 0.
                Assert.Equal(new[] { 6, 8, -1, 7 }, ADLWrapper.ADLHandles.Select(h => h.OverDriveVersion));
                Assert.Equal(new long[] { 52, 71, 52, 0 }, temperatures.Select(t => ((GraphicsTemperaturesModel)t).GPUTemperatures));
            }
        }

        [Fact]
        public void EccStatusIsNoneDisabledEnabledOrTheCapsValue()
        {
            // Entries in order: no ECC keys; caps 0; caps 1 without a mode; caps 1 with mode 0;
            // caps 1 with mode 2; caps 3 with mode 1, which is neither 0 nor 2, so the result is
            // 3.
            string gpus = Adapter(0, 1)
                + Adapter(1, 2, more: "adl_ecc_supported = 0\n")
                + Adapter(2, 3, more: "adl_ecc_supported = 1\n")
                + Adapter(3, 4, more: "adl_ecc_supported = 1\nadl_ecc_current_mode = 0\n")
                + Adapter(4, 5, more: "adl_ecc_supported = 1\nadl_ecc_current_mode = 2\n")
                + Adapter(5, 6, more: "adl_ecc_supported = 3\nadl_ecc_current_mode = 1\n");
            using (World.Use("GPU_STANDIN", gpus))
            {
                var adl = new ADLWrapper();

                // No caps or caps 0: 0. Caps without a mode, or mode 0: 1 (disabled). Mode 2: 2
                // (enabled). Any other mode: the caps value as it is.
                Assert.Equal(new[] { 0, 0, 1, 1, 2, 3 }, ADLWrapper.ADLHandles.Select(adl.GetECCSupport));
            }
        }

        [Fact]
        public void AdlUnitsAreConvertedAndTruncatedOrRounded()
        {
            // adl_memory_size is one byte short of 3 GiB, which makes the truncation visible: 3071
            // MB, not 3072.
            string gpus = Adapter(0, 1, more: @"adl_memory_size = 3221225471
adl_memory_type = HBM2
adl_memory_bandwidth = 130047
adl_engine_clock = 134050
adl_memory_clock = 50
adl_activity_percent = 7
adl_max_bus_lanes = 8
adl_observed_core_clock = 1000
adl_observed_memory_clock = 500
adl_num_cus = 0
adl_num_pes_per_cu = 64
adl_num_rops = 64
adl_od5_temperature = 64700
");
            using (World.Use("GPU_STANDIN", gpus))
            {
                var adl = new ADLWrapper();
                // The only adapter; each getter below reads one value for it.
                var gpu = ADLWrapper.ADLHandles[0];

                // 3221225471 B / 2^20 = 3071.99 MB, truncated; 130047 MB/s / 1024 = 126.999 GB/s.
                Assert.Equal(3071, adl.GetMemorySize(gpu));
                Assert.Equal(126.999, adl.GetMemoryBandwidth(gpu).Value, 3);
                // 134050 * 10 kHz = 1340.5 MHz; 50 * 10 kHz = 0.5 MHz; 7 % = 0.07.
                Assert.Equal(1340.5, adl.GPUClock(gpu));
                Assert.Equal(0.5, adl.MemoryClock(gpu));
                Assert.Equal(0.07, adl.GPUUtilization(gpu));
                // 1000 MHz * 64 ROPs = 64 GPixel/s; 0 compute units give no core count.
                Assert.Equal(64, adl.GetPixelFillRate(gpu));
                Assert.Null(adl.GetNumberOfCores(gpu));
                // 64700 millidegrees = 64.7 degrees, rounded.
                Assert.Equal(65, adl.GetGPUTemperature(gpu));
            }
        }

        [Fact]
        public void AnAdapterAdlTellsNothingElseAboutKeepsItsIdentityAndNothingMore()
        {
            using (World.Use("GPU_STANDIN", Adapter(0, 9)))
            {
                var card = (GraphicsCardModel)Assert.Single(new AMD().CollectGraphicsData<GraphicsCardModel>());
                var settings = (GraphicsSettingsModel)Assert.Single(new AMD().CollectGraphicsData<GraphicsSettingsModel>());
                var monitor = (GraphicsMonitorModel)Assert.Single(new AMD().CollectGraphicsData<GraphicsMonitorModel>());

                // The name comes from Adapter's index 0 and the bus is 9; the device and subsystem
                // ids come from the default Pnp string.
                Assert.Equal(new object[] { "Card 0", 9, "1234", "0000-1002" }, new object[] { card.CardName, card.BusId, card.DeviceId, card.SubsystemId });
                // No OpenCL GPU: no chip name; no DXGI adapter with these ids: no shared memory.
                Assert.Equal(string.Empty, card.ChipName);
                Assert.Equal(new object[] { null, null, null, null, null, null, null, null, null, null },
                    new object[] { card.MemorySharedSize, card.MemorySize, card.MemoryType, card.MemoryBandwidth, card.PCILanes,
                        card.PixelFillRate, card.GPUClockMax, card.MemoryClockMax, card.Cores, card.Shaders });
                // With no ADL ECC keys the status is 0, as in the ECC test; the driver version and
                // BIOS are empty and the date is null.
                Assert.Equal(new object[] { "", null, "", false, 0, null, null },
                    new object[] { settings.DriverVersion, settings.DriverReleaseDate, settings.BIOSVersion, settings.AMDCrossfire,
                        settings.ECCStatus, settings.ECCSingleBitErrors, settings.ECCDoubleBitErrors });
                // GraphicsMonitorModel has no nullable readings, so every missing reading is 0.
                Assert.Equal(new double[] { 0, 0, 0, 0, 0, 0 }, new[] { monitor.GPUClock, monitor.GPUUtilization, monitor.VideoEngineUtilization,
                    monitor.MemoryClock, monitor.MemoryControllerUtilization, monitor.MemoryBandwidth });
            }
        }

        /// <summary>
        /// One ADL adapter entry named "Card index", with more keys.
        /// </summary>
        private static string Adapter(int index, int bus, int vendor = 1002, string pnp = Pnp, string more = "")
        {
            // Keys follow the [gpu] header one per line as key = value. more must end in a
            // newline, because the next entry's [gpu] header is appended straight after it. vendor
            // is printed in decimal, so the default 1002 becomes the text 1002.
            return $"[gpu]\nadl_index = {index}\nadl_vendor_id = {vendor}\nadl_bus = {bus}\nadl_adapter_name = Card {index}\nadl_pnp = {pnp}\n{more}";
        }
    }
}
