namespace IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel
{
    /// <summary>
    /// The identity every graphics record carries: vendor and card.
    /// </summary>
    public class GraphicsBaseModel
    {
        public string ManufacturerId { get; set; }

        public string GraphicsName { get; set; }

        public string CardName { get; set; }

        public string GraphicsCardSN { get; set; }
    }
}
