/*
 * Checks that the Intel collector builds each of its four model kinds from the WMI, registry and
 * SMBIOS data World.Enter sets up for the test machine, and that derived values follow the worked
 * arithmetic in the comments. Tests that alter the WMI text do so inside a using block on
 * World.Use or World.UseWmi. They collect inside StandIn.InFreshDomain, which returns whatever the
 * lambda passes to StandIn.Result, so the caller casts it back. The other tests call
 * CollectGraphicsData on a new Intel directly and cast its items to the model type they asked for.
 */
using HPGraphicsAnalytics.Intel;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;
using System;
using System.IO;
using Xunit;

namespace GraphicsAnalytics.Tests
{
    /// <summary>
    /// Intel data from WMI, the registry and the SMBIOS tables of the tests' machine (World).
    /// </summary>
    public class IntelTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so World.Enter runs before each one.
        /// </summary>
        public IntelTests()
        {
            World.Enter();
        }

        [Fact]
        public void CardHasIdentityFromWmiAndRegistryAndMemoryFromSmbios()
        {
            // Assert.Single fails unless exactly one card is collected and returns it; the cast
            // gives access to the card fields.
            var card = (GraphicsCardModel)Assert.Single(new Intel().CollectGraphicsData<GraphicsCardModel>());

            Assert.Equal("8086", card.ManufacturerId);
            Assert.Equal("Intel(R) HD Graphics 530", card.CardName);
            Assert.Equal("1912", card.DeviceId);
            Assert.Equal("2212-8086", card.SubsystemId);
            Assert.Equal(1, card.BusId);
            Assert.Equal("HD Graphics 530", card.ChipName);
            Assert.Equal("TESTSERIAL42", card.GraphicsCardSN);
            Assert.Equal("Internal", card.GPUType);
            Assert.Equal(1024, card.MemorySize);
            Assert.Equal(64, card.MemoryBusWidth);
            // This clock and the 64-bit width from SMBIOS are the inputs of the bandwidth checked
            // below.
            Assert.Equal(1066.5, card.MemoryClockMax);
            Assert.Equal("DDR4", card.MemoryType);
            // 1066.5 MHz * 64 bits / 8 * 2 transfers per clock = 17064 MB/s.
            Assert.Equal(17.064, card.MemoryBandwidth.Value, 6);
        }

        [Theory]
        [InlineData("18", "DDR3")]
        [InlineData("22", "DDR5")]
        public void OtherDdrMemoryMovesTwoWordsAClockAsDdr4Does(string type, string name)
        {
            // The tests' SODIMM with another SMBIOS memory type in place of 0x1A (DDR4).
            string wmi = File.ReadAllText(Path.Combine(StandIn.Folder, "data", "wmi-intel.xml"));
            // The InlineData values are SMBIOS memory type codes in hex: 0x18 for DDR3 and 0x22
            // for DDR5. Only that byte changes, so width and clock, and with them the bandwidth of
            // 17.064, stay as they are for DDR4. If the pattern were not found, Replace would
            // leave the text as it is and the name check would fail on DDR4.
            using (World.Use("WMI_STANDIN", wmi.Replace("01 02 1A 80", "01 02 " + type + " 80")))
            {
                // A fresh domain, so that the SMBIOS tables are read from this repository.
                var card = (object[])StandIn.InFreshDomain(() =>
                {
                    // Index 0 is read directly here, and the pair goes back through StandIn.Result
                    // as an object array, which InFreshDomain returns below.
                    var model = (GraphicsCardModel)new Intel().CollectGraphicsData<GraphicsCardModel>()[0];
                    StandIn.Result(new object[] { model.MemoryType, model.MemoryBandwidth });
                });

                Assert.Equal(name, card[0]);
                // 1066.5 MHz * 64 bits / 8 * 2 transfers per clock = 17064 MB/s.
                Assert.Equal(17.064, (double)card[1], 6);
            }
        }

        [Fact]
        public void CardTakesFillRatesCoresAndClocksFromOpenClAndSharedMemoryFromDxgi()
        {
            var card = (GraphicsCardModel)Assert.Single(new Intel().CollectGraphicsData<GraphicsCardModel>());

            // OpenCL: 1150 MHz, 24 compute units, 8 constant args; SMBIOS: 64-bit DDR4. Pixel pipes
            // 64 / 8 = 8: 1150 MHz * 8 = 9.2 GPixel/s; texels twice that (DDR4: 2 per clock).
            Assert.Equal(9.2, card.PixelFillRate.Value, 9);
            Assert.Equal(18.4, card.TextureFillRate.Value, 9);
            // Cores and Shaders both take the 24 OpenCL compute units.
            Assert.Equal(24, card.Cores);
            Assert.Equal(24, card.Shaders);
            // The OpenCL clock of 1150 MHz fills both GPUClockMax and MemoryBoostClock.
            Assert.Equal(1150, card.GPUClockMax);
            Assert.Equal(1150, card.MemoryBoostClock);
            // DXGI: 4240809984 B shared = 3.95 GB, truncated.
            Assert.Equal(3, card.MemorySharedSize);
        }

        [Fact]
        public void SettingsComeFromTheVideoKeyAndWmi()
        {
            var settings = (GraphicsSettingsModel)Assert.Single(new Intel().CollectGraphicsData<GraphicsSettingsModel>());

            Assert.Equal("27.20.100.8681", settings.DriverVersion);
            Assert.Equal(new DateTime(2020, 9, 15), settings.DriverReleaseDate);
            Assert.Equal("Intel Video BIOS", settings.BIOSVersion);
            Assert.Equal("RunningFullPower", settings.Status);
            Assert.Equal("2560x1440", settings.CurrentResolution);
            Assert.Equal(75, settings.CurrentRefreshRate);
            Assert.Equal(0, settings.ConfigError);
            Assert.True(settings.UserConfig);
        }

        [Fact]
        public void MonitorHasIdentityAndNoCappedReasonAndThereAreNoTemperatures()
        {
            var monitor = (GraphicsMonitorModel)Assert.Single(new Intel().CollectGraphicsData<GraphicsMonitorModel>());

            Assert.Equal("Intel(R) HD Graphics 530", monitor.CardName);
            Assert.Equal(1, monitor.BusId);
            // The capped reason is an empty string, not null, and the Intel collector yields no
            // temperature model at all.
            Assert.Equal(string.Empty, monitor.PerformanceCappedReason);
            Assert.Empty(new Intel().CollectGraphicsData<GraphicsTemperaturesModel>());
        }

        [Fact]
        public void NoIntelAdapterGivesEmptyArrays()
        {
            // With an empty WMI text there is no adapter until the using block ends.
            using (World.UseWmi(string.Empty))
            {
                // A fresh domain, so that IntelWrapper looks for adapters in the empty repository.
                var counts = (int[])StandIn.InFreshDomain(() => StandIn.Result(StandIn.Counts(new Intel())));

                // All four counts are zero: with no adapter every model kind comes back as an
                // empty array rather than throwing.
                Assert.Equal(new[] { 0, 0, 0, 0 }, counts);
            }
        }

        [Fact]
        public void ModelTypeOtherThanTheFourGivesAnEmptyArray()
        {
            // The model type must be one of the four exactly: both the base model and a subclass
            // of GraphicsCardModel give an empty array.
            Assert.Empty(new Intel().CollectGraphicsData<GraphicsBaseModel>());
            Assert.Empty(new Intel().CollectGraphicsData<DerivedCardModel>());
        }

        [Theory]
        [InlineData("Intel(R) UHD Graphics 620", "UHD Graphics 620")]
        [InlineData("INTEL HD Graphics 4000", "HD Graphics 4000")]
        [InlineData("Intel(R) Iris(R) Xe Graphics", "Intel(R) Iris(R) Xe Graphics")]
        public void GpuNameLosesTheVendorWordsOnlyWhenItEndsInANumber(string name, string chip)
        {
            // The vendor prefix, "Intel(R) " or "INTEL ", is dropped only when the name ends in a
            // digit; the Iris Xe name ends in "Graphics" and comes back whole.
            Assert.Equal(chip, new IntelWrapper().ParseGPUName(name));
        }

        /// <summary>
        /// Exists only to show that a subclass of a supported model is not collected.
        /// </summary>
        private class DerivedCardModel : GraphicsCardModel
        {
        }
    }
}
