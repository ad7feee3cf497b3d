/*
 * Adapts between ILogger and ICommonLogger in both directions. ToICommonLogger sends level-tagged
 * plain strings to the matching ILogger method. ToILogger wraps an ICommonLogger in an ILogger<T>
 * that formats each entry with the supplied formatter and forwards only the text and the level.
 * Scopes begun on that adapter are kept in a per-adapter list that logging never reads. Event ids
 * are dropped, and exception details appear only if the formatter puts them in the text.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace EvviNo.Hub.HubApi.Common.Logger
{
    public static class LoggerExtensions
    {
        public static ICommonLogger ToICommonLogger<T>(this ILogger<T> logger)
        {
            return new CommonLogger(logger);
        }

        public static ILogger<T> ToILogger<T>(this ICommonLogger logger)
        {
            return new CommonILogger<T>(logger);
        }

        /// <summary>
        /// Passes a message through to ILogger at the matching level. Trace and None both
        /// fall to the default branch and are logged as Trace.
        /// </summary>
        private class CommonLogger : ICommonLogger
        {
            private readonly ILogger logger;

            public CommonLogger(ILogger logger)
            {
                this.logger = logger;
            }

            /// <summary>
            /// The message is passed as a template, so braces in already-formatted text are parsed
            /// again as placeholders with no arguments.
            /// </summary>
            public void Log(LogLevel logLevel, string logMessage)
            {
                switch (logLevel)
                {
                    case LogLevel.Debug:
                        logger.LogDebug(logMessage);
                        break;
                    case LogLevel.Information:
                        logger.LogInformation(logMessage);

                        break;
                    case LogLevel.Warning:
                        logger.LogWarning(logMessage);

                        break;
                    case LogLevel.Error:
                        logger.LogError(logMessage);

                        break;
                    case LogLevel.Critical:
                        logger.LogCritical(logMessage);
                        break;
                    default:
                        logger.LogTrace(logMessage);
                        break;
                }
            }
        }

        private class CommonILogger<T> : ILogger<T>
        {
            private readonly ICommonLogger logger;
            /// <summary>
            /// Holds the states of open scopes. Log never reads this list, so scopes do not show in
            /// the output.
            /// </summary>
            private readonly List<object> scopes = new List<object>();

            public CommonILogger(ICommonLogger logger)
            {
                this.logger = logger;
            }

            public IDisposable BeginScope<TState>(TState state)
            {
                return new LogScope(this.scopes, state);
            }

            /// <summary>
            /// Always returning true means every message is formatted; any level filtering is left
            /// to the wrapped ICommonLogger.
            /// </summary>
            public bool IsEnabled(LogLevel logLevel)
            {
                return true;
            }

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
                Func<TState, Exception, string> formatter)
            {
                // Only the formatted string moves on; eventId is discarded, and the exception
                // reaches the text only if the formatter includes it.
                var logMessage = formatter(state, exception);
                logger.Log(logLevel, logMessage);
            }
        }

        /// <summary>
        /// Adds its state to the shared list when created and removes it on disposal. List.Remove
        /// removes the first equal entry, so when two scopes hold equal states, the earliest one is
        /// removed.
        /// </summary>
        private class LogScope : IDisposable
        {
            private readonly IList<object> scopes;

            private readonly object scope;

            /// <summary>
            /// Set on the first dispose, so a second Dispose cannot remove another equal entry from
            /// the list.
            /// </summary>
            private bool disposing;

            public LogScope(IList<object> scopes, object scope)
            {
                this.scope = scope;
                this.scopes = scopes;

                this.scopes.Add(scope);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected void Dispose(bool disposing)
            {
                if (this.disposing)
                {
                    return;
                }

                if (disposing)
                {
                    this.scopes.Remove(this.scope);
                }

                this.disposing = true;
            }
        }
    }
}
