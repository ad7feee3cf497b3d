/*
 * Checks plugin type discovery and directory copying in Utils. The static constructor initializes
 * Utils with a no-op logger once, before either test calls it. One test limits discovery to this
 * test assembly and passes types to leave out. The other copies from a folder that does not exist.
 */
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace TunnelClient.Tests
{
  public interface ISamplePlugin { }

  public class SamplePluginA : ISamplePlugin { }

  public class SamplePluginB : ISamplePlugin { }

  public abstract class SamplePluginAbstract : ISamplePlugin { }

  public class CommonUtilitiesTests
  {
    static CommonUtilitiesTests ()
    {
      Utils.Initialize ( NullLogger.Instance, null );
    }

    [Fact]
    public void PluginTypesAreFoundByAssemblyPrefixAndSkipExistingOnes ()
    {
      var filter = new AssemblyFilter { Assemblies = AppDomain.CurrentDomain.GetAssemblies (), Filters = new[] { "TunnelClient.Tests" } };

      // SamplePluginB is passed as already present, so only SamplePluginA is expected;
      // SamplePluginAbstract is expected to be left out too.
      var types = Utils.GetTypesFromAssemblies<ISamplePlugin> ( new[] { ( "SamplePluginB", (object)null ) }, filter ).ToList ();

      Assert.Equal ( new[] { typeof ( SamplePluginA ) }, types );
      // A filter that matches no assembly gives an empty result, and null is accepted as the list
      // of present types.
      Assert.Empty ( Utils.GetTypesFromAssemblies<ISamplePlugin> ( null, new AssemblyFilter { Assemblies = AppDomain.CurrentDomain.GetAssemblies (), Filters = new[] { "Nothing" } } ) );
    }

    [Fact]
    public void CopyDirectoryAnswersFalseForAMissingSource ()
    {
      // A new GUID under the temp folder names a directory that cannot exist yet.
      var missing = Path.Combine ( Path.GetTempPath (), Guid.NewGuid ().ToString () );

      Assert.False ( Utils.CopyDirectory ( missing, missing + "-copy" ) );
    }
  }
}
