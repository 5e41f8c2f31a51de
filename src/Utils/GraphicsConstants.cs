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
        public static string AdlDllPath { get; internal set; }

        /// <summary>
        /// DXGI DLL path
        /// </summary>
        public static string DxgiPath { get; internal set; }

        /// <summary>
        /// NVAPI path
        /// </summary>
        public static string NvapiPath { get; internal set; }

        /// <summary>
        /// NVML DLL path
        /// </summary>
        public static string NvmlPath { get; internal set; }
    }
}
