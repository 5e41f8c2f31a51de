namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// Event ids written to the Windows event log.
    /// </summary>
    public static class WindowsEventCodes
    {
        /// <summary>
        /// A vendor library failed the signature check and was not loaded.
        /// </summary>
        public const int ERR_INTEL_VALIDATING_LIBRARY_SIGNATURE = 1001;
    }
}
