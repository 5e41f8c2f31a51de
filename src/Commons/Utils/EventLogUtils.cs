using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using System;
using System.Diagnostics;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Writes entries to the Windows event log.
    /// </summary>
    public static class EventLogUtils
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(EventLogUtils));

        /// <summary>
        /// Writes the message under the given source as an entry of entryType with eventId, and
        /// logs it at logLevel in this library's own log. A failure to write is only logged.
        /// </summary>
        public static void WriteEntryInEvents(string message, EventLogEntryType entryType, int eventId, string source, EventLogEntryType logLevel)
        {
            if (logLevel == EventLogEntryType.Error)
            {
                LOG.Error(message);
            }
            else
            {
                LOG.Info(message);
            }

            try
            {
                EventLog.WriteEntry(source, message, entryType, eventId);
            }
            catch (Exception ex)
            {
                LOG.Debug("Could not write to the event log: " + ex.Message);
            }
        }
    }
}
