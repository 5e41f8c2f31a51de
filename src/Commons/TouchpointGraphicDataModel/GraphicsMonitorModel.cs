/*
 * Holds one card's current readings, tied to the card by BusId. Every reading is a non-nullable
 * double, so a reading the collector cannot get shows as 0 rather than null.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel
{
    /// <summary>
    /// Live readings of a graphics card: clocks, utilizations, memory use and throttling.
    /// </summary>
    public class GraphicsMonitorModel : GraphicsBaseModel
    {
        public int BusId { get; set; }

        public double GPUClock { get; set; }

        /// <summary>
        /// AMD stores this as a fraction, so 45 % becomes 0.45.
        /// </summary>
        public double GPUUtilization { get; set; }

        public double VideoEngineUtilization { get; set; }

        public double MemoryClock { get; set; }

        public double MemoryUsed { get; set; }

        public double MemoryControllerUtilization { get; set; }

        public double MemoryBandwidth { get; set; }

        public double DecoderUtilization { get; set; }

        public double EncoderUtilization { get; set; }

        public string PerformanceCappedReason { get; set; }
    }
}
