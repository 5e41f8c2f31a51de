using HPGraphicsAnalytics.Utils;
using System;
using System.IO;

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
