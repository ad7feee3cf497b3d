/*
 * Initialize sets the shared Logger. A logger given by the caller wins, and the folder is left
 * untouched. Otherwise the folder is created, its stale .log files are deleted, and a FileLogger
 * appends to name.log.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;

namespace EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities
{
  /// <summary>
  /// The SDK's own file logger: one file per name under the logs folder, files older than the
  /// retention days removed when it starts.
  /// </summary>
  public static class HubLogger
  {
    public static ILogger Logger { get; private set; }

    public static ILogger Initialize ( string name, string logsPath, int retentionDays, ILogger logger )
    {
      if ( logger != null )
      {
        Logger = logger;
        return Logger;
      }

      Directory.CreateDirectory ( logsPath );
      foreach ( var file in new DirectoryInfo ( logsPath ).GetFiles ( "*.log" ) )
      {
        // The cutoff is counted back from now. With retentionDays 7, a file last written 8 days
        // ago is deleted and one from 6 days ago is kept.
        if ( file.LastWriteTimeUtc < DateTime.UtcNow.AddDays ( -retentionDays ) )
        {
          file.Delete ();
        }
      }

      Logger = new FileLogger ( Path.Combine ( logsPath, name + ".log" ) );
      return Logger;
    }

    private class FileLogger : ILogger
    {
      private readonly string _path;
      private readonly object _sync = new object ();

      public FileLogger ( string path )
      {
        _path = path;
      }

      /// <summary>
      /// Scopes are ignored; C# allows a using block on the null this returns.
      /// </summary>
      public IDisposable BeginScope<TState> ( TState state ) => null;

      public bool IsEnabled ( LogLevel logLevel ) => logLevel != LogLevel.None;

      public void Log<TState> ( LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter )
      {
        if ( !IsEnabled ( logLevel ) )
        {
          return;
        }

        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logLevel}] {formatter ( state, exception )}";
        if ( exception != null )
        {
          line += Environment.NewLine + exception;
        }

        // The lock serializes appends from threads sharing this logger; each append opens and
        // closes the file.
        lock ( _sync )
        {
          File.AppendAllText ( _path, line + Environment.NewLine );
        }
      }
    }
  }
}
