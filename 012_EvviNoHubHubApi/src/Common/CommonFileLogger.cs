/*
 * Appends timestamped, level-tagged lines to one log file whose path the constructor fixes once;
 * each Log call opens the file, appends a line and closes it again, and any failure is swallowed
 * so logging never throws.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Reflection;

namespace EvviNo.Hub.HubApi.Common
{
    public class CommonFileLogger : ICommonLogger
    {
        private readonly string logFile;

        public CommonFileLogger(string logFileName, string filePath = null)
        {
            // A null or empty name falls back to one built from the executing assembly's name and
            // version.
            if (string.IsNullOrEmpty(logFileName))
            {
                logFileName = DefaultFileName;
            }

            try
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    // An empty path means the Logs folder under the expanded ProgramData variable.
                    filePath = Environment.ExpandEnvironmentVariables(@"%programdata%\Airwatch\UnifiedAgent\Logs");
                }

                Directory.CreateDirectory(filePath);

                logFile = Path.Combine(filePath, logFileName);
            }
            catch
            {
                // If creating the folder fails, the bare file name is used, so it resolves against
                // the process's current directory.
                this.logFile = logFileName;
            }
        }

        public void Log(LogLevel logLevel, string logMessage)
        {
            try
            {
                DateTime created = DateTime.UtcNow;
                using (FileStream logStream = new FileStream(logFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.Asynchronous))
                {
                    // OpenOrCreate starts at position zero, so seeking to the end makes each write
                    // an append instead of an overwrite.
                    logStream.Seek(0, SeekOrigin.End);

                    using (StreamWriter streamWriter = new StreamWriter(logStream))
                    {
                        string logLine = $"{created,-24} {logLevel,-14} {logMessage}";
                        streamWriter.WriteLine(logLine);
                    }
                }
            }
            catch (Exception) { }
        }

        private string DefaultFileName => $"{Assembly.GetExecutingAssembly().GetName()}_{Assembly.GetExecutingAssembly().GetName().Version}.log";
    }
}
