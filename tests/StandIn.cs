using HPGraphicsAnalytics.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace GraphicsAnalytics.Tests
{
    /// <summary>
    /// The GPU stand-in library (stubs/gpu, built beside the tests) and a fresh application
    /// domain to run the library in before anything is bound.
    /// </summary>
    internal static class StandIn
    {
        public static readonly string Folder = Path.GetDirectoryName(typeof(StandIn).Assembly.Location);

        public static readonly string Library = Path.Combine(Folder, "libgpustandin.so");

        /// <summary>
        /// Points the library's vendor library paths at the stand-in, which the signature check
        /// refuses as it refuses any unsigned library.
        /// </summary>
        public static void PointLibraryPaths()
        {
            GraphicsConstants.NvmlPath = Library;
            GraphicsConstants.NvapiPath = Library;
            GraphicsConstants.AdlDllPath = Library;
            GraphicsConstants.DxgiPath = Library;
        }

        /// <summary>
        /// The static delegate fields of the given classes that bind native functions (a readonly
        /// one is the library's own callback, not a binding).
        /// </summary>
        public static IEnumerable<FieldInfo> DelegateFields(params Type[] types)
        {
            return types.SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                .Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsInitOnly);
        }

        /// <summary>
        /// How many models each collector gives: cards, settings, monitors, temperatures.
        /// </summary>
        public static int[] Counts(HPGraphicsAnalytics.GraphicsAnalytics analytics)
        {
            return new[]
            {
                analytics.CollectGraphicsData<GraphicsCardModel>().Length,
                analytics.CollectGraphicsData<GraphicsSettingsModel>().Length,
                analytics.CollectGraphicsData<GraphicsMonitorModel>().Length,
                analytics.CollectGraphicsData<GraphicsTemperaturesModel>().Length,
            };
        }

        /// <summary>
        /// Runs action in a new application domain, where the library's static state is new and
        /// no delegate is bound, and returns what it passed to Result.
        /// </summary>
        public static object InFreshDomain(CrossAppDomainDelegate action)
        {
            AppDomain domain = AppDomain.CreateDomain("fresh", null, new AppDomainSetup { ApplicationBase = Folder });
            try
            {
                domain.DoCallBack(action);
                return domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// In the fresh domain: hands a serializable value back to InFreshDomain.
        /// </summary>
        public static void Result(object value)
        {
            AppDomain.CurrentDomain.SetData("result", value);
        }
    }
}
