/*
 * Plain value type holding one Intel adapter's name, vendor, device and subsystem ids, and bus
 * number.
 */
namespace HPGraphicsAnalytics.Intel
{
    public struct IntelIntegratedGraphics
    {
        public string Name { get; set; }
        public string VendorId { get; set; }
        public string DeviceId { get; set; }
        public string SubsystemId { get; set; }
        public int BusId { get; set; }
    };
}
