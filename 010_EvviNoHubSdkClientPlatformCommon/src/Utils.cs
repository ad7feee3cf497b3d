/*
 * Static helpers shared by the client platform: one-time setup of the logger and plugin resolver,
 * a JSON debug context gated by a bitmask of modes, host address-family checks, default-value
 * helpers, directory copy and cleanup, and plugin discovery. Discovery builds an AssemblyFilter
 * over the loaded assemblies, drops assemblies by trust, name and prefix in CheckAssembly, then
 * collects concrete types assignable to T in AddDerrivedTypes. Logger is used without null checks,
 * so Initialize must have set it before any path that logs. The setters other than
 * DebugContextSetUnsafe serialize their writes to Context on ContextSync.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities
{
  public static class Utils
  {
    /// <summary>
    /// CheckAssembly matches these prefixes against an assembly's full name. An assembly whose name
    /// starts with any of them is skipped during plugin discovery.
    /// </summary>
    static readonly string[] IgnoreAssemblyStartingWith = new[] { "System", "Microsoft", "Google", "Xnit", "Serilog", "Newtonsoft", "LivingDoc", "xunit", "TechTalk", "BouncyCastle", "WireMock", "Unit", "NuGet", "testhost", "WinRT", "Telerik", "mscorlib", "WindowsBase", "netstandard" };
    /// <summary>
    /// Backing field for Name; while it is null, the next read of Name looks the name up.
    /// </summary>
    static string _name = null;

    public static bool ThrowExceptions
    {
      get;
      set;
    } = false;

    /// <summary>
    /// Defaults to the simple name of the assembly that contains Utils, read once and cached.
    /// Assigning any value replaces the cache, and assigning null makes the next read look it up
    /// again.
    /// </summary>
    public static string Name
    {
      get
      {
        if ( _name == null )
        {
          Assembly assembly = Assembly.GetExecutingAssembly ();
          if ( assembly != null )
          {
            _name = assembly.GetName ().Name;
          }
        }

        return _name;
      }
      set => _name = value;
    }

    /// <summary>
    /// CallerMemberName fills in the caller's member name at the call site. The calls in this class
    /// pass a name explicitly, so that argument is what gets logged.
    /// </summary>
    public static string GetCurrentMethod ( [CallerMemberName] string callerName = "" )
    {
      return callerName;
    }

    public static IPluginResolver PluginResolver { get; private set; } = null;

    public static ILogger Logger { get; private set; } = null;

    /// <exception cref="Exception"></exception>
    public static void Initialize(ILogger logger, IPluginResolver pluginResolver, string logsPath = null)
    {
      // The resolver can be set only once. Passing null keeps the current one, and passing the
      // same instance again is allowed, but a different non-null instance after one is set throws.
      if (PluginResolver != null && pluginResolver != null && PluginResolver != pluginResolver)
      {
        throw new Exception("Cannot change PluginResolver once initialized.");
      }

      if (pluginResolver != null)
      {
        PluginResolver = pluginResolver;
      }

      // A supplied logger wins and ends setup here, so HubLogger is neither consulted nor created.
      if (logger != null)
      {
        Logger = logger;
        return;
      }

      // Without a supplied logger, an existing HubLogger logger is reused. Only when that is null
      // is a new one created, writing under the "Logs" folder of the app base directory unless
      // logsPath is given.
      Logger = HubLogger.Logger;

      if (Logger == null)
      {
        if (logsPath == null)
        {
          logsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
        }

        Logger = HubLogger.Initialize( Name, logsPath, 60, Logger );
      }
    }

    /// <summary>
    /// Bit flags that are combined into DebugContextValue. Each mode takes one bit, so modes can be
    /// OR'ed; for example, Default|DataCache is 0b0101.
    /// </summary>
    public enum DebugContextModes : int
    {
      None =        0b0000_0000,
      Default =     0b0000_0001,
      Connections = 0b0000_0010,
      DataCache =   0b0000_0100,
      PluginResolution =   0b0000_1000,
      MessagingProtocol =  0b0001_0000
    }

    public static int DebugValue { get; set; } = 0;

    /// <summary>
    /// Bitmask of the enabled DebugContextModes. With the default of 0, every debug-context log and
    /// every guarded write is skipped.
    /// </summary>
    public static uint DebugContextValue { get; set; } = 0;

    /// <summary>
    /// Logs only when the mode is enabled, but always stores the value in Context, and it does so
    /// without taking ContextSync.
    /// </summary>
    public static void DebugContextSetUnsafe ( string label, JToken value, DebugContextModes debugContextModes = DebugContextModes.Default)
    {
      DebugContextCommon ( label, value.ValueOrDefault<string>(), debugContextModes );
      Context[label] = value;
    }

    /// <summary>
    /// Stores the value only when DebugContextCommon reports the mode as enabled. It holds
    /// ContextSync during the write, so callers of this method and its async twin write to Context
    /// one at a time.
    /// </summary>
    public static void DebugContextSet ( string label, JToken value, DebugContextModes debugContextModes = DebugContextModes.Default )
    {
      if ( !DebugContextCommon ( label, value.ValueOrDefault<string> (), debugContextModes ) )
      {
        return;
      }

      ContextSync.Wait ();
      try
      {
        Context[label] = value;
      }
      finally
      {
        ContextSync.Release ();
      }
    }


    /// <summary>
    /// Same as DebugContextSet, but waits for ContextSync asynchronously. ConfigureAwait(false)
    /// lets the write continue on any thread.
    /// </summary>
    public static async Task DebugContextSetAsync ( string label, JToken value, DebugContextModes debugContextModes = DebugContextModes.Default )
    {
      if ( !DebugContextCommon ( label, value.ValueOrDefault<string> (), debugContextModes ) )
      {
        return;
      }

      await ContextSync.WaitAsync ().ConfigureAwait ( continueOnCapturedContext: false );
      try
      {
        Context[label] = value;
      }
      finally
      {
        ContextSync.Release ();
      }
    }

    /// <summary>
    /// Gate shared by the setters. With DebugContextValue 0b0011 and mode DataCache (0b0100), the
    /// AND is 0, so nothing is logged and the result is false. With mode Connections (0b0010), the
    /// label and value are logged at Debug and the result is true.
    /// </summary>
    private static bool DebugContextCommon ( string label, string value, DebugContextModes debugContextModes = DebugContextModes.Default )
    {
      if ( ( DebugContextValue & (uint)debugContextModes ) == 0 )
      {
        return false;
      }

      Logger.LogDebug ( "DebugContext | {label} | {value}", label, value );
      return true;
    }

    /// <summary>
    /// True when any bit of modes is enabled. Because modes is a raw uint, several
    /// DebugContextModes can be OR'ed and checked at once.
    /// </summary>
    public static bool CheckDebugContext ( uint modes )
    {
      return ( DebugContextValue & modes ) != 0;
    }

    /// <summary>
    /// Shared JSON bag of debug values keyed by label. The setters, LogContextScope and plugin
    /// discovery read or write it.
    /// </summary>
    public static JObject Context { get; set; } = new JObject ();

    /// <summary>
    /// A semaphore with an initial and maximum count of 1, acting as the lock for Context in the
    /// setters that are not Unsafe.
    /// </summary>
    public static SemaphoreSlim ContextSync { get; set; } = new SemaphoreSlim ( 1, 1 );

    /// <summary>
    /// Picks Debug when any requested mode is enabled and Trace otherwise. Callers can use it to
    /// raise a message's level only for enabled modes.
    /// </summary>
    public static LogLevel DebugContextToLogLevel ( uint modes )
    {
      return CheckDebugContext ( modes ) ? LogLevel.Debug : LogLevel.Trace;
    }

    /// <summary>
    /// Resolves this machine's host name and returns true at the first IPv6 address. DNS failures
    /// are not caught here and reach the caller.
    /// </summary>
    public static bool IsIpv6Supported ()
    {
      var hostIPAddresses = Dns.GetHostAddresses ( Dns.GetHostName () );

      foreach ( var ipAddress in hostIPAddresses )
      {
        if ( ipAddress.AddressFamily == AddressFamily.InterNetworkV6 )
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Same lookup as IsIpv6Supported, but it looks for an IPv4 address instead.
    /// </summary>
    public static bool IsIpv4Supported ()
    {
      var hostIPAddresses = Dns.GetHostAddresses ( Dns.GetHostName () );

      foreach ( var ipAddress in hostIPAddresses )
      {
        if ( ipAddress.AddressFamily == AddressFamily.InterNetwork )
        {
          return true;
        }
      }

      return false;
    }


    /// <summary>
    /// Keeps the first two comma-separated parts of the assembly-qualified name. For example,
    /// "Ns.Foo, Lib, Version=..., Culture=..., PublicKeyToken=..." becomes "Ns.Foo, Lib", which
    /// drops the version, culture and key token.
    /// </summary>
    public static string GetFullTypeName ( Type t )
    {
      var pieces = t.AssemblyQualifiedName.Split ( ',' );
      return string.Join ( ",", pieces.Take ( 2 ).ToArray () );
    }

    public static string GetFullTypeName<T> ()
    {
      return GetFullTypeName ( typeof ( T ) );
    }

    /// <summary>
    /// A plain cast: a mismatched type throws InvalidCastException, and null cast to a non-nullable
    /// value type throws NullReferenceException.
    /// </summary>
    public static T CastType<T> ( this object value )
    {
      return (T)value;
    }

    /// <summary>
    /// Retrieves the default value for a given Type
    /// </summary>
    /// <param name="type">The Type for which to get the default value</param>
    /// <returns>The default value for <paramref name="type" /></returns>
    /// <remarks>
    /// If a null Type, a reference Type, or a System.Void Type is supplied, this method always returns null.  If a value type 
    /// is supplied which is not publicly visible or which contains generic parameters, this method will fail with an 
    /// exception.
    /// </remarks>
    public static object GetDefault ( this Type type )
    {
      if ( type == null || !type.IsValueType || type == typeof ( void ) )
      {
        return null;
      }

      if ( type.ContainsGenericParameters )
      {
        throw new ArgumentException (
          "Error:\n\n" + "The supplied value type <" + type + "> contains generic parameters, so the default value cannot be retrieved" );
      }

      if ( !type.IsPrimitive && type.IsNotPublic )
      {
        throw new ArgumentException ( "Error:\n\n" +
          "The supplied value type <" + type + "> is not a publicly-visible type, so the default value cannot be retrieved" );
      }

      // Any failure from Activator is rewrapped as an ArgumentException that keeps the original as
      // its inner exception.
      try
      {
        return Activator.CreateInstance ( type );
      }
      catch ( Exception ex )
      {
        throw new ArgumentException ( "Error:\n\n" +
          "The Activator.CreateInstance method could not " +
          "create a default instance of the supplied value type <" + type +
          "> (Inner Exception message: \"" + ex.Message + "\")", ex );
      }
    }

    /// <summary>
    /// For a reference type T, the non-generic call returns null, so the result is null. For int, a
    /// boxed 0 is unboxed to 0.
    /// </summary>
    public static T GetDefault<T> ()
    {
      return (T)typeof ( T ).GetDefault ();
    }

    /// <summary>
    /// Create a default instance of a type using the .NET 8
    /// patterns for default values.
    /// </summary>
    /// <param name="maybeNullable">If a nullable value type, this will be the underlying type.
    /// If not, it will be the supplied type itself.</param>
    public static object DefaultValue(Type maybeNullable)
    {
      // Unwraps Nullable<T>, so int? yields a boxed 0 rather than null. A reference type without a
      // public parameterless constructor makes Activator.CreateInstance throw.
      var underlyingType = Nullable.GetUnderlyingType(maybeNullable);

      return underlyingType != null
          ? Activator.CreateInstance(underlyingType)
          : Activator.CreateInstance(maybeNullable);
    }

    /// <param name="refresh">Pull the complete list of assemblies fresh from the app domain</param>
    public static IEnumerable<Type> GetTypesFromAssemblies<T>( IEnumerable<(string pluginName, object plugin)> existingPlugins, bool refresh = false )
    {
      // Builds a filter over the current assemblies, re-read when refresh is true, and delegates
      // to the filter overload.
      return GetTypesFromAssemblies<T>(existingPlugins, InitializeAssemblyFilter(null, refresh));
    }

    /// <summary>
    /// Collects concrete types assignable to T from each assembly the filter yields, skipping names
    /// already in existingPlugins. A failure in one assembly is logged as a warning, and the
    /// remaining assemblies are still scanned. A failure outside the loop is logged as an error,
    /// and the types gathered so far are returned. Either way the caller gets a list, possibly
    /// empty, rather than an exception.
    /// </summary>
    public static IEnumerable<Type> GetTypesFromAssemblies<T> ( IEnumerable<(string pluginName, object plugin)> existingPlugins, AssemblyFilter assemblyFilter )
    {
      List<Type> types = new List<Type> ();
      
      // Fills Assemblies only when the caller's filter has none, so a filter that brings its own
      // assemblies keeps them.
      assemblyFilter = InitializeAssemblyFilter ( assemblyFilter );

      try
      {
        // The context flag "logPluginLoads" raises the per-assembly messages from Trace to Debug.
        bool logPluginLoads = ( Context[ "logPluginLoads" ] ).ValueOrDefault<bool>();

        foreach ( Assembly assembly in assemblyFilter.FilteredAssemblies )
        {
          try
          {
            if ( !CheckAssembly<T> ( assembly, logPluginLoads ) )
            {
              continue;
            }

            if ( logPluginLoads )
            {
              Logger.LogDebug ( "{pluginName} | {currentMethod} | {pluginName} | Looking for plugins in: {assemblyFullName}", typeof ( T ).Name, GetCurrentMethod ( "GetTypesFromAssemblies" ), typeof ( T ).Name, assembly.FullName );
            }
            else
            {
              Logger.LogTrace ( "{pluginName} | {currentMethod} | {pluginName} | Looking for plugins in: {assemblyFullName}", typeof ( T ).Name, GetCurrentMethod ( "GetTypesFromAssemblies" ), typeof ( T ).Name, assembly.FullName );
            }

            //
            // Include derrived types.
            //
            AddDerrivedTypes<T> ( assembly, existingPlugins, types );
          }
          catch ( Exception exception )
          {
            Logger.LogWarning ( "{pluginName} | {currentMethod} | {pluginName} | Exception: {exception} ", typeof ( T ).Name, GetCurrentMethod ( "GetTypesFromAssemblies" ), typeof ( T ).Name, exception.Message );
          }
        }

        Logger.LogDebug ( "{pluginName} | {currentMethod} | {pluginName} | Type count | {resultCount} ", typeof ( T ).Name, GetCurrentMethod ( "GetTypesFromAssemblies" ), typeof ( T ).Name, types.Count );
      }
      catch ( Exception exception )
      {
        Logger.LogError ( exception, "{pluginName} | {currentMethod} | {currentMethod} | {pluginName}", typeof ( T ).Name, GetCurrentMethod ( "GetTypesFromAssemblies" ), GetCurrentMethod ( "GetTypesFromAssemblies" ), typeof ( T ).Name );
      }

      return types;
    }

    /// <summary>
    /// Copies the files of source into dest, then recurses into subdirectories when deepCopy is
    /// set. It returns false if source is missing or dest cannot be created. Files are copied
    /// without overwrite, so an existing file in dest makes CopyTo throw out of this method.
    /// </summary>
    public static bool CopyDirectory ( string source, string dest, bool deepCopy = true, string pattern = null )
    {
      DirectoryInfo directory = new DirectoryInfo ( source );

      if ( !directory.Exists )
      {
        return false;
      }

      // Subdirectories are listed before dest is created. A dest inside source that does not exist
      // yet is therefore not picked up as a subdirectory to copy.
      var subDirs = directory.GetDirectories ();

      Directory.CreateDirectory ( dest );
      if ( !Directory.Exists ( dest ) )
      {
        return false;
      }

      foreach ( FileInfo sourceFile in directory.GetFiles () )
      {
        string destFile = Path.Combine ( dest, sourceFile.Name );
        sourceFile.CopyTo ( destFile, false );
      }

      if ( deepCopy )
      {
        foreach ( DirectoryInfo subdir in subDirs )
        {
          string destSubdir = Path.Combine ( dest, subdir.Name );
          // A false from any subdirectory stops the copy and returns false at once, leaving what
          // was already copied in place.
          if ( !CopyDirectory ( subdir.FullName, destSubdir, deepCopy ) )
          {
            return false;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Deletes every file and subdirectory under path, then polls while files and subdirectories
    /// both remain.
    /// </summary>
    public static bool DeleteDirectoryContents ( string path )
    {
      var directory = new DirectoryInfo ( path );
      
      foreach ( var currentFile in directory.GetFiles () )
      {
        currentFile.Delete ();
      }

      foreach ( var subDirectory in directory.GetDirectories () )
      {
        subDirectory.Delete ( true );
      }

      // While both files and subdirectories remain, each check decrements retries. After ten 50 ms
      // waits, the check sees 0, sets retries to -1 and ends the loop, so the result is false. If
      // either list is empty at the first check, retries stays 10 and the result is true.
      var retries = 10;
      while ( Directory.GetFiles(path).Any() && Directory.GetDirectories ( path ).Any () && retries-- > 0 )
      {
        Logger.LogWarning ( "Waiting for temp folder to be deleted: {path}", path );
        Thread.Sleep ( 50 );
      }

      return( retries > 0 );
    }

    /// <summary>
    /// In this variant, only top-level files that match pattern are deleted, while every
    /// subdirectory is removed whatever its name. The waits are 500 ms, and any exception turns
    /// into false instead of propagating.
    /// </summary>
    public static bool DeleteDirectoryContents ( string path, string pattern )
    {
      try
      {
        var directory = new DirectoryInfo ( path );

        foreach ( var currentFile in directory.GetFiles ( pattern ) )
        {
          currentFile.Delete ();
        }

        foreach ( var subDirectory in directory.GetDirectories () )
        {
          subDirectory.Delete ( true );
        }

        var retries = 10;
        while ( Directory.GetFiles ( path ).Any () && Directory.GetDirectories ( path ).Any () && retries-- > 0 )
        {
          Logger.LogWarning ( "Waiting for temp folder to be deleted: {path}", path );
          Thread.Sleep ( 500 );
        }

        return ( retries > 0 );

      }
      catch ( Exception )
      {
        return( false );
      }
    }

    /// <summary>
    /// Creates a filter when none is given, and fills its Assemblies only when they are empty. It
    /// uses loadedAssemblies when that is set and refresh is false, and otherwise reads the current
    /// AppDomain.
    /// </summary>
    private static AssemblyFilter InitializeAssemblyFilter ( AssemblyFilter assemblyFilter = null, bool refresh = false )
    {
      assemblyFilter ??= new AssemblyFilter ();

      if ( ( assemblyFilter.Assemblies?.Length ?? 0 ) == 0 )
      {
        assemblyFilter.Assemblies = ( ( ( loadedAssemblies == null ) || refresh ) ? AppDomain.CurrentDomain.GetAssemblies () : loadedAssemblies ).ToArray ();
      }

      return assemblyFilter;
    }

    /// <summary>
    /// Rejects assemblies in this order: dynamic or not fully trusted, then names containing
    /// "Hidden" or "System.Private.", then names starting with any IgnoreAssemblyStartingWith
    /// prefix. An exception while checking is logged and also rejects the assembly.
    /// </summary>
    private static bool CheckAssembly<T> ( Assembly assembly, bool logPluginLoads )
    {
      try
      {
        if ( assembly.IsDynamic || !assembly.IsFullyTrusted )
        {
          //
          // Ignore these assemblies.
          //
          return false;

        }

        if ( assembly.FullName.Contains ( "Hidden" ) || assembly.FullName.Contains ( "System.Private." ) )
        {
          return false;
        }

        string assemblyName = assembly.FullName;
        if ( IgnoreAssemblyStartingWith.Any ( x => assemblyName.StartsWith ( x ) ) )
        {
          if ( logPluginLoads )
          {
            Logger.LogDebug ( "{pluginName} | {currentMethod} | {pluginName} | Ignoring assembly: {assemblyFullName}", typeof ( T ).Name, GetCurrentMethod ( "CheckAssembly" ), typeof ( T ).Name, assembly.FullName );
          }
          else
          {
            Logger.LogTrace ( "{pluginName} | {currentMethod} | {pluginName} | Ignoring assembly: {assemblyFullName}", typeof ( T ).Name, GetCurrentMethod ( "CheckAssembly" ), typeof ( T ).Name, assembly.FullName );
          }

          return false;
        }

        return true;

      }
      catch ( Exception exception )
      {
        Logger.LogError ( "{pluginName} | {currentMethod} | {pluginName} | Ignoring assembly: {assemblyFullName} Exception: {exception}", typeof ( T ).Name, GetCurrentMethod ( "CheckAssembly" ), typeof ( T ).Name, assembly.FullName, exception.Message );
        return false;
      }
    }

    /// <summary>
    /// Adds each exported non-abstract class that is assignable to T, unless an existing plugin has
    /// the same simple type Name. Names are matched only against existingPlugins, so two assemblies
    /// exporting a class of the same name both get added. Per-type exceptions are logged and
    /// skipped. An exception thrown while enumerating ExportedTypes reaches the per-assembly catch
    /// in the caller.
    /// </summary>
    private static void AddDerrivedTypes<T> ( Assembly assembly, IEnumerable<(string pluginName, object plugin)> existingPlugins, List<Type> types )
    {
      foreach ( var type in assembly.ExportedTypes )
      {
        try
        {
          if ( !type.IsClass || type.IsAbstract )
          {
            continue;
          }

          if ( typeof ( T ).IsAssignableFrom ( type ) && ( existingPlugins == null || !existingPlugins.Any ( p => p.pluginName == type.Name ) ) )
          {
            types.Add ( type );
          }
        }
        catch ( Exception exception )
        {
          Logger.LogWarning ( exception, "{pluginName} | {currentMethod} | {pluginName} | Exception checking type {type}", typeof ( T ).Name, GetCurrentMethod ( "AddDerrivedTypes" ), typeof ( T ).Name, type );
        }
      }
    }

    /// <summary>
    /// InitializeAssemblyFilter reads this as a cached assembly list; while it is null, the
    /// AppDomain is queried each time.
    /// </summary>
    private static Assembly[] loadedAssemblies = null;
  }
}
