namespace IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel
{
    /// <summary>
    /// The current GPU temperature of a graphics card, in degrees Celsius.
    /// </summary>
    public class GraphicsTemperaturesModel : GraphicsBaseModel
    {
        public long GPUTemperatures { get; set; }
    }
}
