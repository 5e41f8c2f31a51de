/*
 * These tests check how the WMI lookups filter instance rows and what they return when nothing
 * matches or the wrong device matches. Each test passes rows written as XML to World.UseWmi and
 * calls WMI only inside that using block. The constructor calls World.Enter first. The tests
 * compare results with the property values in the rows, or with the null, empty, zero or minus-one
 * answers for missing data.
 */
using HPGraphicsAnalytics.Utils;
using Xunit;

namespace GraphicsAnalytics.Tests
{
    /// <summary>
    /// The WMI queries' filters and their answers when nothing or the wrong device matches.
    /// </summary>
    public class WmiTests
    {
        /// <summary>
        /// There is one controller row and two display driver rows. The driver rows share a
        /// DeviceName but differ in device (AB01/AB02), bus (1/2) and version (1.0/2.0). Ampersands
        /// are written as &amp;amp; because the rows are XML. The controller Name holds a quote and
        /// a backslash, so lookups by that name need escaping.
        /// </summary>
        private const string Controllers = @"
<instance class='Win32_VideoController'>
  <property name='Name'>ACME O'Brien\Pro GPU 7</property>
  <property name='PNPDeviceID'>PCI\VEN_1234&amp;DEV_AB01&amp;SUBSYS_00011234&amp;REV_01\0</property>
  <property name='AdapterRAM' type='uint32'>2147483648</property>
  <property name='CurrentRefreshRate' type='uint32'>144</property>
  <property name='CurrentHorizontalResolution' type='uint32'>3840</property>
  <property name='CurrentVerticalResolution' type='uint32'>2160</property>
</instance>
<instance class='Win32_PnPSignedDriver'>
  <property name='DeviceClass'>DISPLAY</property>
  <property name='DeviceName'>ACME Pro GPU 7</property>
  <property name='DeviceId'>PCI\VEN_1234&amp;DEV_AB01&amp;SUBSYS_00011234&amp;REV_01\0</property>
  <property name='Location'>PCI bus 1, device 0, function 0</property>
  <property name='DriverVersion'>1.0</property>
</instance>
<instance class='Win32_PnPSignedDriver'>
  <property name='DeviceClass'>DISPLAY</property>
  <property name='DeviceName'>ACME Pro GPU 7</property>
  <property name='DeviceId'>PCI\VEN_1234&amp;DEV_AB02&amp;SUBSYS_00021234&amp;REV_01\0</property>
  <property name='Location'>PCI bus 2, device 0, function 0</property>
  <property name='DriverVersion'>2.0</property>
</instance>";

        /// <summary>
        /// xUnit builds a new instance for every test, so World.Enter runs before each one.
        /// </summary>
        public WmiTests()
        {
            World.Enter();
        }

        [Fact]
        public void NamesMatchAsSubstringsWithQuotesAndBackslashesEscaped()
        {
            using (World.UseWmi(Controllers))
            {
                // AdapterRAM 2147483648 / 1024 / 1024 = 2048. The filter O'Brien\Pro is only part
                // of the Name, so names match as substrings.
                Assert.Equal(2048, WMI.GetMemorySize(@"O'Brien\Pro"));
                // The answer is width x height, from 3840 and 2160. AB01 appears in the
                // controller's PNPDeviceID.
                Assert.Equal("3840x2160", WMI.GetCurrentResolution("GPU 7", "AB01"));
                Assert.Null(WMI.GetMemorySize("Other GPU"));
            }
        }

        [Fact]
        public void BusIdPicksTheDriverRowAndDeviceIdValidatesIt()
        {
            using (World.UseWmi(Controllers))
            {
                // Without a bus, both driver rows match the name, and the expected answer is the
                // AB02 row's version.
                Assert.Equal("2.0", WMI.GetDriverVersion("ACME Pro GPU 7"));
                Assert.Equal("1.0", WMI.GetDriverVersion("ACME Pro GPU 7", "", "1"));
                Assert.Equal("1.0", WMI.GetDriverVersion("ACME Pro GPU 7", "AB01", "1"));
                // The bus 1 row has device AB01, so asking for AB02 there gives null rather than
                // the empty string.
                Assert.Null(WMI.GetDriverVersion("ACME Pro GPU 7", "AB02", "1"));
                // No driver row is on bus 3, so the answer is empty, not null.
                Assert.Equal(string.Empty, WMI.GetDriverVersion("ACME Pro GPU 7", "", "3"));
                // The id is passed as vendor-device "1234-AB02". The PCI\ prefix is cut from the
                // returned PNP device id.
                Assert.Equal(@"VEN_1234&DEV_AB02&SUBSYS_00021234&REV_01\0", WMI.GetPNPDeviceId("ACME Pro GPU 7", "1234-AB02", "2"));
                Assert.Null(WMI.GetPNPDeviceId("ACME Pro GPU 7", "1234-AB01", "2"));
            }
        }

        [Fact]
        public void ManufacturerIsTakenFromTheRowAtTheIndexOnTheBus()
        {
            const string driver = "<instance class='Win32_PnPSignedDriver'><property name='DeviceClass'>DISPLAY</property>"
                + "<property name='Location'>PCI bus 1, device 0, function {0}</property><property name='Manufacturer'>{1}</property></instance>";
            // Both rows are on PCI bus 1 and differ only in function number and Manufacturer.
            using (World.UseWmi(string.Format(driver, 0, "First") + string.Format(driver, 1, "Second")))
            {
                Assert.Equal("First", WMI.GetManufacturer(1));
                Assert.Equal("Second", WMI.GetManufacturer(1, resultIndex: 1));
            }
        }

        [Fact]
        public void AnotherDeviceIdGivesNullOrTheEmptyDefault()
        {
            using (World.UseWmi(Controllers))
            {
                Assert.Null(WMI.GetMemorySize("GPU 7", "FFFF"));
                Assert.Null(WMI.GetCurrentResolution("GPU 7", "FFFF"));
                // A device id that doesn't match gives 0 here. With no rows at all, the refresh
                // rate is -1.
                Assert.Equal(0, WMI.GetCurrentRefreshRate("GPU 7", "FFFF"));
                Assert.Equal(144, WMI.GetCurrentRefreshRate("GPU 7", "AB01"));
                Assert.Equal(string.Empty, WMI.GetGPUStatus("GPU 7", "FFFF"));
            }
        }

        [Fact]
        public void NoRowsGiveEmptyNullOrMinusOne()
        {
            // An empty answer means the query returns no rows. Resolution is empty here, but null
            // when the device id doesn't match.
            using (World.UseWmi(string.Empty))
            {
                Assert.Equal(string.Empty, WMI.GetSerialNumber());
                Assert.Equal(string.Empty, WMI.GetDriverVersion("GPU"));
                Assert.Null(WMI.GetMemorySize("GPU"));
                Assert.Null(WMI.GetDriverReleaseDate("GPU"));
                Assert.Equal(string.Empty, WMI.GetCurrentResolution("GPU"));
                Assert.Equal(-1, WMI.GetCurrentRefreshRate("GPU"));
                Assert.Equal(-1, WMI.GetConfigError("GPU"));
                Assert.False(WMI.GetUserConfig("GPU"));
                Assert.Equal(string.Empty, WMI.GetPNPDeviceId("GPU"));
                Assert.Equal(string.Empty, WMI.GetManufacturer(0));
                Assert.Null(WMI.GetGPUType("8086"));
            }
        }
    }
}
