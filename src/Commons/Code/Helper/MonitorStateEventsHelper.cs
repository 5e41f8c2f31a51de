using System;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils;

namespace TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Helper
{
    /// <summary>
    /// Tells subscribers when the monitor turns on or off.
    /// </summary>
    public class MonitorStateEventsHelper
    {
        public event EventHandler<MonitorStateEventArgs> MonitorStateChanged;

        /// <summary>
        /// Raises MonitorStateChanged for the given state, as a power notification does.
        /// </summary>
        public void OnMonitorStateChanged(MonitorStates state)
        {
            MonitorStateChanged?.Invoke(this, new MonitorStateEventArgs(state));
        }
    }
}
