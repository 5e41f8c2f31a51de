using System;
using System.IO;

namespace HPGraphicsAnalytics.Utils
{
    /// <summary>
    /// Holds library paths used by the graphics analytics
    /// </summary>
    public static class GraphicsConstants
    {
        /// <summary>
        /// ADL DLL path
        /// </summary>
        public static string AdlDllPath { get; internal set; } = SystemLibrary(Environment.Is64BitProcess ? "atiadlxx.dll" : "atiadlxy.dll");

        /// <summary>
        /// DXGI DLL path
        /// </summary>
        public static string DxgiPath { get; internal set; } = SystemLibrary("dxgi.dll");

        /// <summary>
        /// NVAPI path
        /// </summary>
        public static string NvapiPath { get; internal set; } = SystemLibrary(Environment.Is64BitProcess ? "nvapi64.dll" : "nvapi.dll");

        /// <summary>
        /// NVML DLL path
        /// </summary>
        public static string NvmlPath { get; internal set; } = SystemLibrary("nvml.dll");

        /// <summary>
        /// The path of a library in the Windows system folder, found as OpenCL finds opencl.dll.
        /// </summary>
        private static string SystemLibrary(string fileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), fileName);
        }
    }
}
