// OpenCL - OpenCL Wrapper class.
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace HPGraphicsAnalytics.Utils.OpenCL
{
    /// <summary>
    /// Binds the OpenCL entry points in the system-folder opencl.dll to static delegate fields,
    /// once, when the class is first used. The static constructor builds the library path and then
    /// calls CreateDelegates. That method binds every delegate only after Security.IsFileSigned
    /// accepts the file. Two entry points are bound twice, once with a raw-pointer signature and
    /// once with a managed-array signature, so callers can choose either form.
    /// </summary>
    internal class OpenCL
    {
        #region Global Declaration
        #region Delegates
        
        /// <summary>
        /// Set once by the static constructor before CreateDelegates runs. It is both the file
        /// whose signature is checked and the library the delegates are bound from.
        /// </summary>
        internal static string dll;

        private static readonly ILog LOG = LogManager.GetLogger(typeof(OpenCL));

        /// <summary>
        /// These fields keep their default null when the signature check fails, so callers must
        /// test them before invoking.
        /// </summary>
        public static OpenCL.clGetPlatformIDs_Delegate clGetPlatformIDs;
        /// <summary>
        /// Bound to the same export as clGetPlatformIDs, but through a signature whose results are
        /// marshaled into a caller-supplied array instead of written through an IntPtr.
        /// </summary>
        public static OpenCL.clGetPlatformIDs_Delegate2 clGetPlatformIDs2;
        
        public static OpenCL.clGetPlatformInfo_Delegate clGetPlatformInfo;
        public static OpenCL.clGetDeviceIDs_Delegate clGetDeviceIDs;
        public static OpenCL.clGetDeviceIDs_Delegate2 clGetDeviceIDs2;
        public static OpenCL.clGetDeviceInfo_Delegate clGetDeviceInfo;

        /// <summary>
        /// The runtime runs this once, before the first access to any static member, so dll is
        /// assigned before CreateDelegates reads it.
        /// </summary>
        static OpenCL()
        {
            // Path of the OpenCL dll in the system folder
            dll = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "opencl.dll");
            LOG.Debug("Loading OpenCL dll.");
            CreateDelegates();
        }

        /// <summary>
        /// Creates all the specified delegates using the PInvokeDelegate.
        /// </summary>
        private static void CreateDelegates()
        {
            LOG.Debug("Checking if the dll file is signed.");
            // If the check fails, nothing is bound and only a debug message records it.
            if (!Security.IsFileSigned(dll))
            {
                LOG.Debug("OpenCl dll is not signed, the file will not be loaded.");
            }
            else
            {
                LOG.Debug("Gettig OpenCL delegate functions.");
                PInvokeDelegateFactory.GetDelegate<clGetPlatformIDs_Delegate>("clGetPlatformIDs", out clGetPlatformIDs, dll);
                PInvokeDelegateFactory.GetDelegate<clGetPlatformIDs_Delegate2>("clGetPlatformIDs", out clGetPlatformIDs2, dll);

                PInvokeDelegateFactory.GetDelegate<clGetPlatformInfo_Delegate>("clGetPlatformInfo", out clGetPlatformInfo, dll);
                PInvokeDelegateFactory.GetDelegate<clGetDeviceIDs_Delegate>("clGetDeviceIDs", out clGetDeviceIDs, dll);
                PInvokeDelegateFactory.GetDelegate<clGetDeviceIDs_Delegate2>("clGetDeviceIDs", out clGetDeviceIDs2, dll);
                PInvokeDelegateFactory.GetDelegate<clGetDeviceInfo_Delegate>("clGetDeviceInfo", out clGetDeviceInfo, dll);
                LOG.Debug("All delegate functions created.");

            }
        }

        #endregion
        #endregion
        // cl_int   
        public delegate CLError clGetDeviceIDs_Delegate(
                   CLPlatformID platform_id,
                   CLDeviceType device_type,
                   UInt32 num_entries,
                   IntPtr devices,
                   ref UInt32 num_devices);

        /// <summary>
        /// The devices array is filled in place through [Out]. num_entries should not exceed its
        /// length, since the native call writes up to that many IDs.
        /// </summary>
        public delegate CLError clGetDeviceIDs_Delegate2(
                   CLPlatformID platform_id,
                   CLDeviceType device_type,
                   UInt32 num_entries,
                   [Out] CLDeviceID[] devices,
                   ref UInt32 num_devices);

        // cl_int  
        public delegate CLError clGetDeviceInfo_Delegate(
                   CLDeviceID device,
                   CLDeviceInfo param_name,
                   SizeT param_value_size,
                   IntPtr param_value,
                   ref SizeT param_value_size_ret);

        // cl_int   
        public delegate CLError clGetPlatformIDs_Delegate(
                   UInt32 num_entries,
                   IntPtr platforms,
                   ref UInt32 num_platforms);

        public delegate CLError clGetPlatformIDs_Delegate2(
                    UInt32 num_entries,
                    [Out] CLPlatformID[] platforms,
                    ref UInt32 num_platforms);

        // cl_int  
        public delegate CLError clGetPlatformInfo_Delegate(
                    CLPlatformID platform,
                    CLPlatformInfo param_name,
                    SizeT param_value_size,
                    IntPtr param_value,
                    ref SizeT param_value_size_ret);
    }

}
