namespace IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper
{
    /// <summary>
    /// The logging calls the library makes; LogManager hands them on to log4net.
    /// </summary>
    public interface ILog
    {
        void Debug(object message);

        void Info(object message);

        void Warn(object message);

        void Error(object message);

        void ErrorFormat(string format, params object[] args);
    }
}
