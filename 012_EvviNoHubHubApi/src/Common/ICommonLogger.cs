using Microsoft.Extensions.Logging;

namespace EvviNo.Hub.HubApi.Common
{
    /// <summary>
    /// Writes one log message at a level.
    /// </summary>
    public interface ICommonLogger
    {
        void Log(LogLevel logLevel, string logMessage);
    }
}
