using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace HPGraphicsAnalytics.Utils
{
    /// <summary>
    /// Binds exports of native libraries to delegates: LoadLibrary and GetProcAddress on Windows,
    /// dlopen and dlsym elsewhere. Each library is loaded once and stays loaded.
    /// </summary>
    internal static class PInvokeDelegateFactory
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(PInvokeDelegateFactory));

        private static readonly Dictionary<string, IntPtr> Libraries = new Dictionary<string, IntPtr>();

        private static readonly bool IsWindows = Path.DirectorySeparatorChar == '\\';

        private const int RTLD_NOW = 2;

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        /// <summary>
        /// Sets function to the export named entryPoint of the library at libraryPath, or to null
        /// when the library or the export cannot be found.
        /// </summary>
        public static void GetDelegate<T>(string entryPoint, out T function, string libraryPath) where T : class
        {
            function = null;
            IntPtr library = LoadLibraryOnce(libraryPath);
            if (library == IntPtr.Zero)
            {
                return;
            }

            IntPtr address = IsWindows ? GetProcAddress(library, entryPoint) : dlsym(library, entryPoint);
            if (address == IntPtr.Zero)
            {
                LOG.Debug("Export not found: " + entryPoint + ".");
                return;
            }

            function = Marshal.GetDelegateForFunctionPointer(address, typeof(T)) as T;
        }

        private static IntPtr LoadLibraryOnce(string libraryPath)
        {
            if (string.IsNullOrEmpty(libraryPath))
            {
                return IntPtr.Zero;
            }

            IntPtr library;
            if (!Libraries.TryGetValue(libraryPath, out library))
            {
                library = IsWindows ? LoadLibrary(libraryPath) : dlopen(libraryPath, RTLD_NOW);
                if (library == IntPtr.Zero)
                {
                    LOG.Debug("Library could not be loaded: " + libraryPath + ".");
                }
                Libraries[libraryPath] = library;
            }
            return library;
        }
    }
}
