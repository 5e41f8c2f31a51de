/*
 * Checks WinRegistry against keys written for each test: two Video keys whose MatchingDeviceId
 * names a vendor and device and which hold values of several registry kinds, and a PCI device key
 * whose LocationInformation is set within the test. The constructor runs World.Enter and writes
 * the Video keys; Dispose deletes all three keys, so each test starts from the same registry.
 */
using HPGraphicsAnalytics.Utils;
using Microsoft.Win32;
using System;
using System.Text;
using Xunit;

namespace GraphicsAnalytics.Tests
{
    /// <summary>
    /// The registry readers: Video keys filtered by vendor and device, DriverDate, value kinds and
    /// the PCI location.
    /// </summary>
    public class WinRegistryTests : IDisposable
    {
        private const string AmdKey = World.VideoKey + "{0D1C3E2F-0000-4000-8000-000000001002}";
        private const string IntelKey = World.VideoKey + "{0D1C3E2F-0000-4000-8000-000000008087}";
        private const string PciDevice = World.PciKey + "VEN_1234&DEV_5678&SUBSYS_00000000&REV_00";

        public WinRegistryTests()
        {
            World.Enter();
            // The AMD date is written year first, which the month-day-year parse turns into null.
            World.SetValues(AmdKey + @"\0000", "MatchingDeviceId", @"PCI\VEN_1002&DEV_67DF&SUBSYS_E3871DA2",
                "TestField", "amd", "DriverDate", "2019/12/01");
            // The mixed value kinds below are read by ValueKindsBecomeLatinOneStrings.
            World.SetValues(IntelKey + @"\0000", "MatchingDeviceId", @"pci\ven_8087&dev_0a0b",
                "TestField", "intel", "DriverDate", "12-1-2019",
                "TestMulti", new[] { "first", "second" },
                "TestBinary", Encoding.Unicode.GetBytes("bios\0junk"),
                "TestText", "Ünï€",
                "TestNumber", 42);
        }

        public void Dispose()
        {
            World.DeleteKey(AmdKey);
            World.DeleteKey(IntelKey);
            World.DeleteKey(PciDevice);
        }

        [Fact]
        public void VideoInfoIsTakenFromTheKeyOfTheAskedVendorAndDevice()
        {
            // Vendor and, when given, device must match MatchingDeviceId: 1002 with 67DF finds the
            // AMD key, 8087 alone finds the Intel one, and 8087 with FFFF finds nothing.
            Assert.Equal("amd", (string)WinRegistry.GetRegistryVideoInfo<string>("TestField", "1002", "67DF"));
            Assert.Equal("intel", (string)WinRegistry.GetRegistryVideoInfo<string>("TestField", "8087"));
            Assert.Null(WinRegistry.GetRegistryVideoInfo<string>("TestField", "8087", "FFFF"));
            // No key in the tests' registry carries vendor 10DE, and with no vendor given, a value
            // name that no key holds still gives null.
            Assert.Null(WinRegistry.GetRegistryVideoInfo<string>("TestField", "10DE"));
            Assert.Null(WinRegistry.GetRegistryVideoInfo<string>("NoSuchField"));
        }

        [Fact]
        public void DriverDateParsesMonthDayYearOrGivesNull()
        {
            // 12-1-2019 is month, day, year: 1 December 2019.
            Assert.Equal(new DateTime(2019, 12, 1), (DateTime?)WinRegistry.GetRegistryVideoInfo<DateTime?>("DriverDate", "8087"));
            Assert.Null(WinRegistry.GetRegistryVideoInfo<DateTime?>("DriverDate", "1002"));
        }

        [Fact]
        public void ValueKindsBecomeLatinOneStrings()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(IntelKey + @"\0000"))
            {
                // A multi-string gives its first element, and binary data written as UTF-16 comes
                // back up to its embedded NUL. Text loses the euro sign, which Latin-1 lacks, and
                // a DWORD becomes its decimal text.
                Assert.Equal("first", WinRegistry.GetRegistryValueString(key, "TestMulti"));
                Assert.Equal("bios", WinRegistry.GetRegistryValueString(key, "TestBinary"));
                Assert.Equal("Ünï", WinRegistry.GetRegistryValueString(key, "TestText"));
                Assert.Equal("42", WinRegistry.GetRegistryValueString(key, "TestNumber"));
                // A missing value gives null here, whereas GetDeviceLocation gives an empty string
                // for a device it cannot find.
                Assert.Null(WinRegistry.GetRegistryValueString(key, "Missing"));
            }
        }

        [Fact]
        public void DeviceLocationKeepsTheBusOfTheTriple()
        {
            // Mono keeps registry key names in lower case, so the ids here are digits only.
            World.SetValues(PciDevice + @"\4&1", "LocationInformation", "PCI bus %1, device %2, function %3;(16,0,0)");
            // Only the first number of the (bus, device, function) triple, 16, is kept.
            Assert.Equal("16", WinRegistry.GetDeviceLocation("1234", "5678"));

            World.SetValues(PciDevice + @"\4&1", "LocationInformation", "PCI bus 3");
            // Without a triple, the whole text comes back.
            Assert.Equal("PCI bus 3", WinRegistry.GetDeviceLocation("1234", "5678"));
            Assert.Equal(string.Empty, WinRegistry.GetDeviceLocation("1234", "9999"));
        }
    }
}
