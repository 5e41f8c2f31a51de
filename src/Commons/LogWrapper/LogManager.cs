using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper
{
    /// <summary>
    /// Gives out loggers backed by log4net, named after the class that logs.
    /// </summary>
    public static class LogManager
    {
        public static ILog GetLogger(Type type)
        {
            return new Log4NetLog(log4net.LogManager.GetLogger(type));
        }

        /// <summary>
        /// Passes each call to the log4net logger of the same name.
        /// </summary>
        private class Log4NetLog : ILog
        {
            private readonly log4net.ILog log;

            public Log4NetLog(log4net.ILog log)
            {
                this.log = log;
            }

            public void Debug(object message)
            {
                log.Debug(message);
            }

            public void Info(object message)
            {
                log.Info(message);
            }

            public void Warn(object message)
            {
                log.Warn(message);
            }

            public void Error(object message)
            {
                log.Error(message);
            }

            public void ErrorFormat(string format, params object[] args)
            {
                log.ErrorFormat(format, args);
            }
        }
    }
}
