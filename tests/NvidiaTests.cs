/*
 * Checks that the Nvidia collector merges the NVAPI and NVML data of the tests' two GPUs, adds
 * per-device Video registry values and WMI settings, and follows the monitor's power state. Each
 * test gets a new instance, whose constructor runs World.Enter and writes both devices' Video
 * subkeys with MatchingDeviceId and DriverDate; Dispose deletes those keys again. StandIn.Counts
 * gives the item count of each of the four model kinds. StandIn.InFreshDomain runs a lambda in a
 * new domain and returns what that lambda passes to StandIn.Result.
 */
using HPGraphicsAnalytics.Nvidia;
using HPGraphicsAnalytics.Nvidia.NVAPI;
using HPGraphicsAnalytics.Nvidia.NVML;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;
using System;
using System.Linq;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Helper;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils;
using Xunit;

namespace GraphicsAnalytics.Tests
{
    /// <summary>
    /// Nvidia data of the tests' two NVIDIA GPUs (data/gpus-nvidia.txt): NVAPI lists the RTX 3070
    /// on bus 2 first, NVML lists it second.
    /// </summary>
    public class NvidiaTests : IDisposable
    {
        /// <summary>
        /// The two keys differ only in their GUID; their values live in the 0000 subkey, and
        /// Dispose removes each key after every test.
        /// </summary>
        private const string Rtx3070Key = World.VideoKey + "{6D7E8F90-0000-4000-8000-0000000010DE}";
        private const string A4000Key = World.VideoKey + "{6D7E8F91-0000-4000-8000-0000000010DE}";

        private const string Rtx3070Uuid = "GPU-3070a1b2-c3d4-e5f6-0718-293a4b5c6d7e";
        private const string A4000Uuid = "GPU-a4000f0e-d1c2-b3a4-9586-77685a4b3c2d";

        public NvidiaTests()
        {
            World.Enter();
            // DEV_2484 ties this key to the RTX 3070, whose DeviceId is 2484, so its DriverDate
            // 10-12-2021 becomes 12 October 2021, month first. The A4000's 9-20-2021 likewise
            // becomes 20 September 2021.
            World.SetValues(Rtx3070Key + @"\0000", "MatchingDeviceId", @"PCI\VEN_10DE&DEV_2484", "DriverDate", "10-12-2021");
            World.SetValues(A4000Key + @"\0000", "MatchingDeviceId", @"PCI\VEN_10DE&DEV_24B0", "DriverDate", "9-20-2021");
        }

        public void Dispose()
        {
            World.DeleteKey(Rtx3070Key);
            World.DeleteKey(A4000Key);
        }

        [Fact]
        public void CardsComeInNvapiOrderWithTheNvmlDataOfTheSameBus()
        {
            var cards = new Nvidia().CollectGraphicsData<GraphicsCardModel>().Cast<GraphicsCardModel>().ToArray();

            // The serial numbers follow NVAPI order even though NVML lists the RTX 3070 second, so
            // the NVML readings are joined by bus (2 and 3), not by list position.
            Assert.Equal(new[] { Rtx3070Uuid, A4000Uuid }, cards.Select(c => c.GraphicsCardSN));
            Assert.Equal(new[] { 2, 3 }, cards.Select(c => c.BusId));
            var card = cards[0];
            Assert.Equal("10DE", card.ManufacturerId);
            Assert.Equal("NVIDIA GeForce RTX 3070", card.CardName);
            Assert.Equal("GA104", card.ChipName);
            // 0x248410DE and 0x88691043.
            Assert.Equal("2484", card.DeviceId);
            Assert.Equal("8869-1043", card.SubsystemId);
            Assert.Equal("PCIE", card.BusInterface);
            Assert.Equal("DGPU", card.GPUType);
            // 8000 MT/s is 8 GT/s.
            Assert.Equal(3.0, card.PCIeGeneration);
            Assert.Equal(8.0, card.PCITransferRate);
            Assert.Equal(16, card.PCILanes);
            // kHz to MHz: 1500000 and 1725000.
            Assert.Equal(1500.0, card.GPUClockMax);
            Assert.Equal(1725.0, card.GPUBoostClock);
            // 1725 MHz * 96 ROPs / 1000 = 165.6; times 4 partitions = 662.4.
            Assert.Equal(165.6, card.PixelFillRate.Value, 6);
            Assert.Equal(662.4, card.TextureFillRate.Value, 6);
            Assert.True(card.MultiGPUSupport);
            // 8 + 6 / 10.
            Assert.Equal(8.6, card.CUDACapability.Value, 6);
            Assert.Equal(93, card.MaxTemperature);
            Assert.Equal(95, card.TemperatureSlowdown);
            Assert.Equal(98, card.TemperatureShutdown);
            // 7000000 kHz is 7000 MHz; GDDR6 moves two words a clock: 3500. The boost value is raw.
            Assert.Equal(3500.0, card.MemoryClockMax);
            Assert.Equal(7000.0, card.MemoryBoostClock);
            // 8388608 KB = 8192 MB; 16707584 KB = 16316 MB = 15.9 GB, truncated.
            Assert.Equal(8192, card.MemorySize);
            Assert.Equal(15, card.MemorySharedSize);
            Assert.Equal("GDDR6", card.MemoryType);
            // 3500 MHz * 256 bits / 8 * 8 (GDDR6) / 1000 = 896.
            Assert.Equal(896.0, card.MemoryBandwidth.Value, 6);
            Assert.Equal(256, card.MemoryBusWidth);
            // Cores and Shaders hold the same count, 5888.
            Assert.Equal(5888, card.Cores);
            Assert.Equal(5888, card.Shaders);
        }

        [Fact]
        public void SettingsComeFromNvapiTheVideoKeyOfTheDeviceAndWmi()
        {
            var settings = new Nvidia().CollectGraphicsData<GraphicsSettingsModel>().Cast<GraphicsSettingsModel>().ToArray();

            Assert.Equal(new[] { Rtx3070Uuid, A4000Uuid }, settings.Select(s => s.GraphicsCardSN));
            Assert.Equal(new DateTime?[] { new DateTime(2021, 10, 12), new DateTime(2021, 9, 20) }, settings.Select(s => s.DriverReleaseDate));
            // 47214 / 100.
            Assert.All(settings, s => Assert.Equal("472.14", s.DriverVersion));
            // The second GPU differs in every WMI field: it is offline, with ConfigError 22 and
            // UserConfig true. This shows that each value is read per device, not once for all.
            Assert.Equal(new[] { "RunningFullPower", "OffLine" }, settings.Select(s => s.Status));
            Assert.Equal(new[] { "3840x2160", "2560x1440" }, settings.Select(s => s.CurrentResolution));
            Assert.Equal(new[] { 144, 60 }, settings.Select(s => s.CurrentRefreshRate));
            Assert.Equal(new[] { 0, 22 }, settings.Select(s => s.ConfigError));
            Assert.Equal(new[] { false, true }, settings.Select(s => s.UserConfig));
            // BIOS version and SLI are checked on the first GPU only.
            Assert.Equal("94.04.3A.00.7D", settings[0].BIOSVersion);
            Assert.True(settings[0].NvidiaSLI);
            // The RTX 3070 has no ECC; the A4000's is enabled, with aggregated errors 3 and 1.
            Assert.Equal(new[] { 0, 2 }, settings.Select(s => s.ECCStatus));
            // With ECC off, the error counts are null rather than zero.
            Assert.Equal(new long?[] { null, 3 }, settings.Select(s => s.ECCSingleBitErrors));
            Assert.Equal(new long?[] { null, 1 }, settings.Select(s => s.ECCDoubleBitErrors));
        }

        [Fact]
        public void MonitorAndTemperaturesCarryTheCurrentReadings()
        {
            var nvidia = new Nvidia();
            // Index 0 is the RTX 3070 because monitors follow NVAPI order too; one Nvidia instance
            // serves both calls.
            var monitor = (GraphicsMonitorModel)nvidia.CollectGraphicsData<GraphicsMonitorModel>()[0];
            var temperatures = nvidia.CollectGraphicsData<GraphicsTemperaturesModel>().Cast<GraphicsTemperaturesModel>();

            Assert.Equal(Rtx3070Uuid, monitor.GraphicsCardSN);
            Assert.Equal(2, monitor.BusId);
            // 1950000 kHz.
            Assert.Equal(1950.0, monitor.GPUClock);
            Assert.Equal(37.0, monitor.GPUUtilization);
            // P-state utilizations: video engine (VID) 12, frame buffer (FB) 21.
            Assert.Equal(12.0, monitor.VideoEngineUtilization);
            Assert.Equal(21.0, monitor.MemoryControllerUtilization);
            // 7001000 kHz / 2 (GDDR6) = 3500.5 MHz; * 256 / 8 * 8 / 1000 = 896.128.
            Assert.Equal(3500.5, monitor.MemoryClock);
            Assert.Equal(896.128, monitor.MemoryBandwidth, 6);
            // 1610612736 bytes / 1024 / 1024.
            Assert.Equal(1536.0, monitor.MemoryUsed);
            Assert.Equal(5.0, monitor.DecoderUtilization);
            Assert.Equal(9.0, monitor.EncoderUtilization);
            // Bit 0x4.
            Assert.Equal("ReasonSwPowerCap", monitor.PerformanceCappedReason);
            Assert.Equal(new[] { Rtx3070Uuid, A4000Uuid }, temperatures.Select(t => t.GraphicsCardSN));
            // Temperatures come one per GPU, in the same order, as longs.
            Assert.Equal(new[] { 61L, 44L }, temperatures.Select(t => t.GPUTemperatures));
        }

        [Fact]
        public void MonitorOffEmptiesEveryCollectorAndMonitorOnBringsTheDataBack()
        {
            // The helper belongs to the shared GPUInfoPowerForm.Instance, so its state reaches
            // every Nvidia object, including one made before the change.
            var helper = GPUInfoPowerForm.Instance.MonitorStateEventsHelper;
            var running = new Nvidia();
            Nvidia createdWhileOff;
            try
            {
                helper.OnMonitorStateChanged(MonitorStates.MONITOR_OFF);
                // An instance made while the monitor is off must still collect once it is back on,
                // as the last asserts show.
                createdWhileOff = new Nvidia();
                Assert.Equal(new[] { 0, 0, 0, 0 }, StandIn.Counts(running));
                Assert.Equal(new[] { 0, 0, 0, 0 }, StandIn.Counts(createdWhileOff));
            }
            finally
            {
                // Restoring MONITOR_ON in finally keeps a failed assert from leaving collection
                // off for the tests that follow.
                helper.OnMonitorStateChanged(MonitorStates.MONITOR_ON);
            }
            // Two GPUs give two items of each of the four model kinds.
            Assert.Equal(new[] { 2, 2, 2, 2 }, StandIn.Counts(running));
            Assert.Equal(new[] { 2, 2, 2, 2 }, StandIn.Counts(createdWhileOff));
        }

        [Fact]
        public void UnsignedLibrariesBindNothingAndNothingIsCollected()
        {
            var counts = (int[])StandIn.InFreshDomain(() =>
            {
                // This call comes before the first Nvidia in the fresh domain; the test then
                // expects all four collections to be empty and none of the delegates to be set.
                StandIn.PointLibraryPaths();
                int[] collected = StandIn.Counts(new Nvidia());
                // GetValue(null) reads the static delegate fields of NVML and NVAPI; the count of
                // non-null ones is appended as the fifth number.
                int bound = StandIn.DelegateFields(typeof(NVML), typeof(NVAPI)).Count(f => f.GetValue(null) != null);
                StandIn.Result(collected.Concat(new[] { bound }).ToArray());
            });

            // Four empty collections, no delegate bound.
            Assert.Equal(new[] { 0, 0, 0, 0, 0 }, counts);
        }
    }
}
