using System;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace VPNCommon
{
    /// <summary>
    /// Process-wide logger over log4net. Init writes to a rolling file named by Configuration;
    /// the level methods write only when their level is at or below LogLevel, and never throw.
    /// </summary>
    public class Log4Net
    {
        private static readonly Log4Net Instance = new Log4Net();
        private readonly ILog logger = LogManager.GetLogger(typeof(Log4Net));

        private Log4Net()
        {
        }

        /// <summary>
        /// Messages above this level are dropped; ALWAYS (-1) passes any level.
        /// </summary>
        public LOG_LEVEL LogLevel { get; set; } = LOG_LEVEL.LOG_LVL_NONE;

        public static Log4Net GetLogger()
        {
            return Instance;
        }

        /// <summary>
        /// The UI logs to ui_log_file and the service to log_file; size (MB), append and backup
        /// count come from Configuration as well, and so does the level.
        /// </summary>
        public void Init(bool isUi)
        {
            var config = Configuration.GetInstance();
            var layout = new PatternLayout("%date [%thread] %-5level %message%newline");
            layout.ActivateOptions();
            var appender = new RollingFileAppender
            {
                File = config[isUi ? Configuration.C_UI_LOG_FILE : Configuration.C_LOG_FILE],
                AppendToFile = bool.Parse(config[Configuration.C_LOG_FILE_APPEND]),
                MaximumFileSize = config[Configuration.C_LOG_FILE_SIZE] + "MB",
                MaxSizeRollBackups = int.Parse(config[Configuration.C_LOG_FILE_BACKUP_COUNT]),
                RollingStyle = RollingFileAppender.RollingMode.Size,
                StaticLogFileName = true,
                Layout = layout
            };
            appender.ActivateOptions();

            var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(Log4Net).Assembly);
            hierarchy.Root.RemoveAllAppenders();
            hierarchy.Root.AddAppender(appender);
            hierarchy.Root.Level = Level.All;
            hierarchy.Configured = true;
            LogLevel = (LOG_LEVEL)int.Parse(config[Configuration.C_LOG_LEVEL]);
        }

        public void AlwaysLog(string format, params object[] args) => Write(LOG_LEVEL.LOG_LVL_ALWAYS, Level.Notice, format, args, null);
        public void ErrorLog(string format, params object[] args) => Write(LOG_LEVEL.LOG_LVL_ERROR, Level.Error, format, args, null);
        public void WarnLog(string format, params object[] args) => Write(LOG_LEVEL.LOG_LVL_WARNING, Level.Warn, format, args, null);
        public void InfoLog(string format, params object[] args) => Write(LOG_LEVEL.LOG_LVL_INFO, Level.Info, format, args, null);
        public void DebugLog(string format, params object[] args) => Write(LOG_LEVEL.LOG_LVL_DEBUG, Level.Debug, format, args, null);
        public void TraceLog(string format, params object[] args) => Write(LOG_LEVEL.LOG_LVL_TRACE, Level.Trace, format, args, null);
        public void DumpLog(string format, params object[] args) => Write(LOG_LEVEL.LOG_LVL_DUMP, Level.Verbose, format, args, null);

        public void LogException(Exception exception) => LogException(exception, string.Empty);

        public void LogException(Exception exception, string message) => Write(LOG_LEVEL.LOG_LVL_ERROR, Level.Error, message, null, exception);

        /// <summary>
        /// Formats only when the level passes; a message without arguments is written as it is,
        /// so braces in it need no escaping.
        /// </summary>
        private void Write(LOG_LEVEL level, Level logLevel, string format, object[] args, Exception exception)
        {
            if (level > LogLevel)
            {
                return;
            }

            try
            {
                var message = args == null || args.Length == 0 ? format : string.Format(format, args);
                logger.Logger.Log(typeof(Log4Net), logLevel, message, exception);
            }
            catch (Exception)
            {
                // A log call must not break its caller.
            }
        }
    }
}
