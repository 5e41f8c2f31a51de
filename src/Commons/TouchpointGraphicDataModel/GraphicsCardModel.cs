/*
 * Carries one card's fixed description from a vendor collector to the caller. BusId, which the
 * settings and monitor models also hold, is the field that ties the three models to one card. Most
 * numbers are nullable, and a collector leaves a value null when it cannot read it, as an AMD
 * adapter that ADL tells nothing else about shows.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel
{
    /// <summary>
    /// Static description of a graphics card: identity, bus, clocks, memory and compute units.
    /// </summary>
    public class GraphicsCardModel : GraphicsBaseModel
    {
        public int BusId { get; set; }

        public string DeviceId { get; set; }

        public string SubsystemId { get; set; }

        public string ChipName { get; set; }

        public string Manufacturer { get; set; }

        public string BusInterface { get; set; }

        public string GPUType { get; set; }

        public double? PCIeGeneration { get; set; }

        public double? PCITransferRate { get; set; }

        public int? PCILanes { get; set; }

        public double? PixelFillRate { get; set; }

        public double? TextureFillRate { get; set; }

        public bool? MultiGPUSupport { get; set; }

        public double? CUDACapability { get; set; }

        public int? MaxTemperature { get; set; }

        public int? TemperatureSlowdown { get; set; }

        public int? TemperatureShutdown { get; set; }

        public double? GPUClockMax { get; set; }

        public double? GPUBoostClock { get; set; }

        public double? MemoryClockMax { get; set; }

        public double? MemoryBoostClock { get; set; }

        /// <summary>
        /// Units differ between these fields: AMD fills MemorySize in MB but MemorySharedSize in
        /// whole GB, truncated.
        /// </summary>
        public int? MemorySize { get; set; }

        public int? MemorySharedSize { get; set; }

        public string MemoryType { get; set; }

        public double? MemoryBandwidth { get; set; }

        public int? MemoryBusWidth { get; set; }

        public int? Cores { get; set; }

        public int? Shaders { get; set; }
    }
}
