using HPGraphicsAnalytics.Utils.DXGI;
using HPGraphicsAnalytics.Utils.OpenCL;
using Xunit;

namespace GraphicsAnalytics.Tests
{
    /// <summary>
    /// How OpenCL devices are found by name, vendor id and bus id, and what their errors give; how
    /// DXGI adapters are matched by vendor, device and subsystem.
    /// </summary>
    public class OpenClDxgiTests
    {
        public OpenClDxgiTests()
        {
            World.Enter();
        }

        [Fact]
        public void DeviceIsTheFirstOfTheNameThenOfTheVendorAndOneThatCannotTellIsSkipped()
        {
            string gpus = Device(0, "opencl_name = Card\nopencl_vendor_id = 0x10DE\nopencl_max_clock_frequency = 1000\nopencl_double_fp_config = 0x3F\n")
                + Device(1, "opencl_name = Card\nopencl_max_clock_frequency = 1050\n")
                + Device(2, "opencl_name = Card\nopencl_vendor_id = 0x1002\nopencl_max_clock_frequency = 1100\n")
                + Device(3, "opencl_name = Other\nopencl_vendor_id = 0x1002\n");
            using (World.Use("GPU_STANDIN", gpus))
            {
                Assert.Equal(1000u, OpenCLWrapper.GetInfoFromOpenCL("Card", CLDeviceInfo.MaxClockFrequency));
                // Vendor 0x1002 reads "1002"; device 1 has no vendor id, so its error skips it.
                Assert.Equal(1100u, OpenCLWrapper.GetInfoFromOpenCL("Card", CLDeviceInfo.MaxClockFrequency, "1002"));
                Assert.Equal("Card", OpenCLWrapper.GetInfoFromOpenCL("Card", CLDeviceInfo.Name, "1002"));
                // The matching device has no such value: its error skips it too, and nothing is found.
                Assert.Equal(typeof(object), OpenCLWrapper.GetInfoFromOpenCL("Other", CLDeviceInfo.MaxClockFrequency, "1002").GetType());
                Assert.Equal(typeof(object), OpenCLWrapper.GetInfoFromOpenCL("Card", CLDeviceInfo.Name, "8086").GetType());
                // A value the wrapper does not decode is no value: nothing is found.
                Assert.Equal(typeof(object), OpenCLWrapper.GetInfoFromOpenCL("Card", CLDeviceInfo.DoubleFPConfig).GetType());
            }
        }

        [Fact]
        public void AmdPcieIdTopologyMatchesTheBoardNameAndThatIdAsBusId()
        {
            string gpus = Device(0, "opencl_name = Chip A\nopencl_board_name_amd = Board\nopencl_vendor_id = 0x1002\nopencl_pcie_id_amd = 3\n")
                + Device(1, "opencl_name = Chip B\nopencl_board_name_amd = Board\nopencl_vendor_id = 0x1002\nopencl_pcie_id_amd = 5\n")
                + Device(2, "opencl_name = Chip C\nopencl_board_name_amd = Board\nopencl_vendor_id = 0x1002\nopencl_pcie_id_amd = 0xFFFFFFFF\n");
            using (World.Use("GPU_STANDIN", gpus))
            {
                Assert.Equal("Chip A", OpenCLWrapper.GetInfoFromOpenCL("Board", CLDeviceInfo.Name, "1002", "", CLDeviceInfo.CL_DEVICE_PCIE_ID_AMD));
                Assert.Equal("Chip B", OpenCLWrapper.GetInfoFromOpenCL("Board", CLDeviceInfo.Name, "1002", "5", CLDeviceInfo.CL_DEVICE_PCIE_ID_AMD));
                // A negative id (0xFFFFFFFF read as an int) is no bus id: -1, matching no "4294967295".
                Assert.Equal(-1, OpenCLWrapper.GetDevicePCIBusID(OpenCLWrapper.GetDevices()[2], CLDeviceInfo.CL_DEVICE_PCIE_ID_AMD));
                Assert.Equal(typeof(object), OpenCLWrapper.GetInfoFromOpenCL("Chip A", CLDeviceInfo.Name, "1002", "3", CLDeviceInfo.CL_DEVICE_PCIE_ID_AMD).GetType());
            }
        }

        [Fact]
        public void OpenCLVersionIsThatOfTheDeviceOnTheNvidiaBusId()
        {
            string gpus = Device(0, "opencl_name = Card\nopencl_pci_bus_id_nv = 2\nopencl_c_version = OpenCL C 1.2\n")
                + Device(1, "opencl_name = Card\nopencl_pci_bus_id_nv = 3\nopencl_c_version = OpenCL C 3.0\n");
            using (World.Use("GPU_STANDIN", gpus))
            {
                Assert.Equal("OpenCL C 3.0", OpenCLWrapper.GetOpenCLSupportedVersion(3, CLDeviceInfo.NVIDIA_PCI_BUS_ID, "Card"));
            }
        }

        [Fact]
        public void FailedCallsThrowTheirErrorAndNoGpuOnAnyPlatformFailsTheSearch()
        {
            using (World.Use("GPU_STANDIN", Device(0, "opencl_name = Card\n")))
            {
                CLDeviceID device = Assert.Single(OpenCLWrapper.GetDevices());
                Assert.Equal(CLError.InvalidValue, Assert.Throws<OpenCLException>(() => OpenCLWrapper.GetDeviceInfo(device, CLDeviceInfo.VendorID)).Error);
            }

            using (World.Use("GPU_STANDIN", "[gpu]\nadl_index = 0\n"))
            {
                Assert.Equal(CLError.DeviceNotFound, Assert.Throws<OpenCLException>(() => OpenCLWrapper.GetInfoFromOpenCL("Card", CLDeviceInfo.Name)).Error);
            }

            // Platform 0 has no GPU, as a CPU-only runtime beside the GPU's platform 1.
            using (World.Use("GPU_STANDIN", Device(0, "opencl_platform = 1\nopencl_name = Card\n")))
            {
                Assert.Equal("Card", OpenCLWrapper.GetInfoFromOpenCL("Card", CLDeviceInfo.Name));
            }
        }

        [Fact]
        public void SharedMemoryIsThatOfTheAdapterWithTheSameVendorDeviceAndSubsystem()
        {
            // The world's AMD adapter: 1002, 67DF, E3871DA2, 8552366080 B shared = 7.96 GB -> 7.
            // Ids are hex in any case, the subsystem with or without its dash.
            Assert.Equal(7, DXGIWrapper.GetSharedMemorySize("1002", "67df", "E3871DA2"));
            Assert.Null(DXGIWrapper.GetSharedMemorySize("10DE", "67DF", "E387-1DA2"));
            Assert.Null(DXGIWrapper.GetSharedMemorySize("1002", "67E0", "E387-1DA2"));
            Assert.Null(DXGIWrapper.GetSharedMemorySize("1002", "67DF", "1DA2-E387"));
            Assert.Null(DXGIWrapper.GetSharedMemorySize("1002", "67DF", "not hex"));
        }

        private static string Device(int index, string keys)
        {
            return $"[gpu]\nopencl_index = {index}\n{keys}";
        }
    }
}
