/*
 * Runs every vendor collector in turn, asks each for card, settings, monitor and temperature
 * models, and writes each non-null model to the console as XML under a header line naming the
 * vendor class, such as "== AMD".
 */
using HPGraphicsAnalytics;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;
using System;
using System.Xml.Serialization;

namespace Example
{
    /// <summary>
    /// Collects every kind of graphics data from each vendor and prints the models as XML.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // Typed as the GraphicsAnalytics base so that one loop drives all three vendors
            // through the same generic CollectGraphicsData.
            var vendors = new GraphicsAnalytics[]
            {
                new HPGraphicsAnalytics.Nvidia.Nvidia(),
                new HPGraphicsAnalytics.AMD.AMD(),
                new HPGraphicsAnalytics.Intel.Intel()
            };

            foreach (var vendor in vendors)
            {
                Console.WriteLine("== " + vendor.GetType().Name);
                Print(vendor.CollectGraphicsData<GraphicsCardModel>());
                Print(vendor.CollectGraphicsData<GraphicsSettingsModel>());
                Print(vendor.CollectGraphicsData<GraphicsMonitorModel>());
                Print(vendor.CollectGraphicsData<GraphicsTemperaturesModel>());
            }
        }

        private static void Print(GraphicsBaseModel[] models)
        {
            foreach (var model in models)
            {
                // A card whose collection failed leaves its slot null.
                if (model != null)
                {
                    // The serializer is built for the model's runtime type, so the derived class's
                    // properties are written and not only GraphicsBaseModel's; WriteLine then
                    // separates one XML document from the next.
                    new XmlSerializer(model.GetType()).Serialize(Console.Out, model);
                    Console.WriteLine();
                }
            }
        }
    }
}
