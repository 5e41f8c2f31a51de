namespace TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Monitor power states, numbered as the Windows console display state notification reports
    /// them.
    /// </summary>
    public enum MonitorStates
    {
        MONITOR_OFF = 0,
        MONITOR_ON = 1
    }
}
