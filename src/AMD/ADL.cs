using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using HPGraphicsAnalytics.Utils;
using System;
using System.Runtime.InteropServices;

namespace HPGraphicsAnalytics.AMD
{
    /// <summary>
    /// Binds the ADL entry points to delegates loaded from the ADL library, then starts ADL.
    /// </summary>
    internal class ADL
    {
        #region Fields

        private static readonly ILog LOG = LogManager.GetLogger(typeof(ADL));

        /// <summary>
        /// Path of the ADL library, set once by the static constructor.
        /// </summary>
        private static readonly string DllPath = string.Empty;

        /// <summary>
        /// ADL keeps the allocation callback for as long as it runs, so the delegate is held here
        /// and never collected.
        /// </summary>
        private static readonly ADL_Main_Memory_Alloc_Delegate MemoryAllocCallback = ADL_Main_Memory_Alloc;

        /// <summary>
        /// The context ADL2_Main_Control_Create returns; every ADL2_ call takes it.
        /// </summary>
        public static ADL_CONTEXT_HANDLE ADLContextHandle;

        #endregion Fields

        #region Delegates

        /// <summary>
        /// Each field is named as the export it binds. All stay null when the library is not
        /// signed or cannot be loaded.
        /// </summary>
        public static ADL_Main_Control_Create_Delegate ADL_Main_Control_Create;
        public static ADL2_Main_Control_Create_Delegate ADL2_Main_Control_Create;

        public static ADL_Adapter_NumberOfAdapters_Get_Delegate ADL_Adapter_NumberOfAdapters_Get;
        public static ADL_Adapter_AdapterInfo_Get_Delegate ADL_Adapter_AdapterInfo_Get;

        public static ADL_Overdrive_Caps_Delegate ADL_Overdrive_Caps;
        public static ADL_Overdrive5_ODParameters_Get_Delegate ADL_Overdrive5_ODParameters_Get;
        public static ADL_Overdrive5_ODPerformanceLevels_Get_Delegate ADL_Overdrive5_ODPerformanceLevels_Get;
        public static ADL2_Adapter_Graphic_Core_Info_Get_Delegate ADL2_Adapter_Graphic_Core_Info_Get;
        public static ADL_Overdrive5_CurrentActivity_Get_Delegate ADL_Overdrive5_CurrentActivity_Get;
        public static ADL_Overdrive6_StateEx_Get_Delegate ADL_Overdrive6_StateEx_Get;

        public static ADL_Adapter_ObservedClockInfo_Get_Delegate ADL_Adapter_ObservedClockInfo_Get;
        public static ADL_Adapter_MemoryInfo_Get_Delegate ADL_Adapter_MemoryInfo_Get;
        public static ADL_Graphics_Versions_Get_Delegate ADL_Graphics_Versions_Get;

        public static ADL2_OverdriveN_Temperature_Get_Delegate ADL2_OverdriveN_Temperature_Get;
        public static ADL_Overdrive5_Temperature_Get_Delegate ADL_Overdrive5_Temperature_Get;

        public static ADL_Adapter_VideoBiosInfo_Get_Delegate ADL_Adapter_VideoBiosInfo_Get;
        public static ADL_Adapter_CrossFire_Get_Delegate ADL_Adapter_CrossFire_Get;

        public static ADL2_Workstation_ECC_Caps_Delegate ADL2_Workstation_ECC_Caps;
        public static ADL2_Workstation_ECC_Get_Delegate ADL2_Workstation_ECC_Get;
        public static ADL2_Workstation_ECCData_Get_Delegate ADL2_Workstation_ECCData_Get;

        #endregion Delegates

        /// <summary>
        /// The static constructor runs once, before the first use of the type, so the delegates
        /// are bound, or left null, and ADL is started before any wrapper call.
        /// </summary>
        static ADL()
        {
            LOG.Debug("Loading ADL dll.");
            DllPath = GraphicsConstants.AdlDllPath;
            CreateDelegates();
        }

        private static void CreateDelegates()
        {
            LOG.Debug("Checking if the dll file is signed.");
            // Nothing is bound unless the file passes the signature check, so every delegate
            // stays null and ADL is not started.
            if (!Security.IsFileSigned(DllPath))
            {
                LOG.Debug("ADL dll is not signed, the file will not be loaded.");
                return;
            }

            LOG.Debug("Getting ADL delegate functions.");
            PInvokeDelegateFactory.GetDelegate(nameof(ADL_Main_Control_Create), out ADL_Main_Control_Create, DllPath);
            PInvokeDelegateFactory.GetDelegate(nameof(ADL2_Main_Control_Create), out ADL2_Main_Control_Create, DllPath);

            PInvokeDelegateFactory.GetDelegate(nameof(ADL_Adapter_NumberOfAdapters_Get), out ADL_Adapter_NumberOfAdapters_Get, DllPath);
            PInvokeDelegateFactory.GetDelegate(nameof(ADL_Adapter_AdapterInfo_Get), out ADL_Adapter_AdapterInfo_Get, DllPath);

            PInvokeDelegateFactory.GetDelegate(nameof(ADL_Overdrive_Caps), out ADL_Overdrive_Caps, DllPath);
            PInvokeDelegateFactory.GetDelegate(nameof(ADL_Overdrive5_ODParameters_Get), out ADL_Overdrive5_ODParameters_Get, DllPath);
            PInvokeDelegateFactory.GetDelegate(nameof(ADL_Overdrive5_ODPerformanceLevels_Get), out ADL_Overdrive5_ODPerformanceLevels_Get, DllPath);
            PInvokeDelegateFactory.GetDelegate(nameof(ADL2_Adapter_Graphic_Core_Info_Get), out ADL2_Adapter_Graphic_Core_Info_Get, DllPath);
            PInvokeDelegateFactory.GetDelegate(nameof(ADL_Overdrive5_CurrentActivity_Get), out ADL_Overdrive5_CurrentActivity_Get, DllPath);
            PInvokeDelegateFactory.GetDelegate(nameof(ADL_Overdrive6_StateEx_Get), out ADL_Overdrive6_StateEx_Get, DllPath);

            PInvokeDelegateFactory.GetDelegate(nameof(ADL_Adapter_ObservedClockInfo_Get), out ADL_Adapter_ObservedClockInfo_Get, DllPath);
            PInvokeDelegateFactory.GetDelegate(nameof(ADL_Adapter_MemoryInfo_Get), out ADL_Adapter_MemoryInfo_Get, DllPath);
            PInvokeDelegateFactory.GetDelegate(nameof(ADL_Graphics_Versions_Get), out ADL_Graphics_Versions_Get, DllPath);

            PInvokeDelegateFactory.GetDelegate(nameof(ADL2_OverdriveN_Temperature_Get), out ADL2_OverdriveN_Temperature_Get, DllPath);
            PInvokeDelegateFactory.GetDelegate(nameof(ADL_Overdrive5_Temperature_Get), out ADL_Overdrive5_Temperature_Get, DllPath);

            PInvokeDelegateFactory.GetDelegate(nameof(ADL_Adapter_VideoBiosInfo_Get), out ADL_Adapter_VideoBiosInfo_Get, DllPath);
            PInvokeDelegateFactory.GetDelegate(nameof(ADL_Adapter_CrossFire_Get), out ADL_Adapter_CrossFire_Get, DllPath);

            PInvokeDelegateFactory.GetDelegate(nameof(ADL2_Workstation_ECC_Caps), out ADL2_Workstation_ECC_Caps, DllPath);
            PInvokeDelegateFactory.GetDelegate(nameof(ADL2_Workstation_ECC_Get), out ADL2_Workstation_ECC_Get, DllPath);
            PInvokeDelegateFactory.GetDelegate(nameof(ADL2_Workstation_ECCData_Get), out ADL2_Workstation_ECCData_Get, DllPath);
            LOG.Debug("All delegate functions created.");

            MainControlCreate();
        }

        /// <summary>
        /// ADL must be started before any other call: ADL_Main_Control_Create for the ADL_
        /// functions and ADL2_Main_Control_Create for the context the ADL2_ functions take. The 1
        /// asks ADL to enumerate only connected adapters.
        /// </summary>
        private static void MainControlCreate()
        {
            try
            {
                if (ADL_Main_Control_Create != null)
                {
                    var result = ADL_Main_Control_Create(MemoryAllocCallback, 1);
                    LOG.Debug(string.Format("ADL_Main_Control_Create: {0}.", result));
                }

                if (ADL2_Main_Control_Create != null)
                {
                    var result = ADL2_Main_Control_Create(MemoryAllocCallback, 1, out ADLContextHandle);
                    LOG.Debug(string.Format("ADL2_Main_Control_Create: {0}.", result));
                }
            }
            catch (Exception ex)
            {
                // A failing start is only logged, so the type still loads; the calls that follow
                // report ADL's own errors.
                LOG.Debug("ADL could not be started.");
                LOG.Debug(ex.Message);
            }
        }

        /// <summary>
        /// Memory allocation callback for ADL: buffers ADL returns through it are the caller's to free
        /// with Marshal.FreeCoTaskMem.
        /// </summary>
        private static IntPtr ADL_Main_Memory_Alloc(int size)
        {
            return Marshal.AllocCoTaskMem(size);
        }
    }
}
