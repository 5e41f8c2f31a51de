using System;

namespace TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Carries the monitor state of a MonitorStateChanged event.
    /// </summary>
    public class MonitorStateEventArgs : EventArgs
    {
        public MonitorStates MonitorState { get; }

        public MonitorStateEventArgs(MonitorStates monitorState)
        {
            MonitorState = monitorState;
        }
    }
}
