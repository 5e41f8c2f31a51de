namespace TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Helper
{
    /// <summary>
    /// The host's power-notification form. Receiving the Windows power notifications is the
    /// host's part; here the form is a plain class whose helper raises the monitor state events.
    /// Creating it makes it the Instance that collectors subscribe to.
    /// </summary>
    public class GPUInfoPowerForm
    {
        public static GPUInfoPowerForm Instance { get; private set; }

        public MonitorStateEventsHelper MonitorStateEventsHelper { get; } = new MonitorStateEventsHelper();

        public GPUInfoPowerForm()
        {
            Instance = this;
        }
    }
}
