using System;
using System.Diagnostics;

namespace VPNCommon
{
    /// <summary>
    /// Writes errors to the Windows event log under the service's source, for failures that
    /// happen before or outside the file log.
    /// </summary>
    public static class EventLogger
    {
        private const string Source = "EvviNo Tunnel";

        public static void LogError(string message)
        {
            Write(message);
        }

        public static void LogException(Exception exception)
        {
            Write(exception.ToString());
        }

        private static void Write(string message)
        {
            try
            {
                EventLog.WriteEntry(Source, message, EventLogEntryType.Error);
            }
            catch (Exception)
            {
                // The event log is the last resort; there is nowhere left to report its failure.
            }
        }
    }
}
