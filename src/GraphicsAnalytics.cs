using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;

namespace HPGraphicsAnalytics
{
    /// <summary>
    /// Base class for all graphics analytic types
    /// </summary>
    public abstract class GraphicsAnalytics
    {
        /// <summary>
        /// Main method to collect temperature data from all vendors
        /// </summary>
        /// <returns>An array of GraphicsBaseModel</returns>
        protected abstract GraphicsBaseModel[] CollectGraphicsTemperatureData();

        /// <summary>
        /// Main method to collect monitor data from all vendors
        /// </summary>
        /// <returns>An array of GraphicsBaseModel</returns>
        protected abstract GraphicsBaseModel[] CollectGraphicsMonitor();

        /// <summary>
        /// Main method to collect setting data from all vendors
        /// </summary>
        /// <returns>An array of GraphicsBaseModel</returns>
        protected abstract GraphicsBaseModel[] CollectGraphicsSettings();

        /// <summary>
        /// Main method to collect card data from all vendors
        /// </summary>
        /// <returns>An array of GraphicsBaseModel</returns>
        protected abstract GraphicsBaseModel[] CollectGraphicsCard();

        /// <summary>
        /// Entry point for collect graphics data general method
        /// </summary>
        /// <typeparam name="T">The type of data model to query.</typeparam>
        /// <returns>Graphics data model according to wanted type.</returns>
        public GraphicsBaseModel[] CollectGraphicsData<T>()
        {
            // Types are compared exactly, so a class derived from one of the model types falls
            // through to the empty result.
            var type = typeof(T);

            // Only these four model types are routed; a new model needs both a new abstract
            // collector and a branch here.
            if (type == typeof(GraphicsMonitorModel))
            {
                return CollectGraphicsMonitor();
            }

            if (type == typeof(GraphicsTemperaturesModel))
            {
                return CollectGraphicsTemperatureData();
            }

            if (type == typeof(GraphicsSettingsModel))
            {
                return CollectGraphicsSettings();
            }

            if (type == typeof(GraphicsCardModel))
            {
                return CollectGraphicsCard();
            }

            // An unrecognised T yields an empty array, never null, so callers can enumerate the
            // result directly.
            return new GraphicsBaseModel[0];
        }
    }
}
