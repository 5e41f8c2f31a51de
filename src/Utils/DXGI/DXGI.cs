using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using System;
using System.Runtime.InteropServices;

namespace HPGraphicsAnalytics.Utils.DXGI
{
    /// <summary>
    /// Exposes functions and definitions from the DXGI shared library.
    /// </summary>
    public class DXGI
    {
        /// <summary>
        /// Marshalling of the functions in the API.
        /// </summary>
        /// <param name="riid">Interface identifier.</param>
        /// <param name="factory">Pointer to DXGI factory.</param>
        /// <returns>Result of the operation.</returns>
        internal delegate DXGIReturn CreateDXGIFactory_Delegate(Guid riid, [MarshalAs(UnmanagedType.Interface)] out IDXGIFactory factory);

        // The DXGI library path.
        public static readonly string dll = string.Empty;

        // The logger for the class
        private static readonly ILog LOG = LogManager.GetLogger(typeof(DXGI));

        #region Delegates

        /// <summary>
        /// Stays null when the library is not signed or the lookup fails; calling it then throws a
        /// NullReferenceException.
        /// </summary>
        internal static CreateDXGIFactory_Delegate CreateDXGIFactory;

        #endregion Delegates

        /// <summary>
        /// Initialize with some defaults.
        /// </summary>
        static DXGI()
        {
            LOG.Debug("Loading DXGI dll.");

            // Get the path for the DXGI shared library in the manifest.
            dll = GraphicsConstants.DxgiPath;

            // Create all function pointers
            CreateDelegates();
        }

        /// <summary>
        /// The DXGI delegates.
        /// </summary>
        private static void CreateDelegates()
        {
            LOG.Debug("Checking if the dll file is signed.");
            // Loading is refused unless the signature check passes; CreateDXGIFactory is then
            // never assigned.
            if (!Security.IsFileSigned(dll))
            {
                LOG.Debug("DXGI dll is not signed, the file will not be loaded.");
                return;
            }

            LOG.Debug("Getting DXGI delegate functions.");

            // GetDelegate binds the named export from the library at the path in dll.
            PInvokeDelegateFactory.GetDelegate<CreateDXGIFactory_Delegate>(
                "CreateDXGIFactory",
                out CreateDXGIFactory,
            dll);

            LOG.Debug("All delegate functions created.");
        }
    }
}
