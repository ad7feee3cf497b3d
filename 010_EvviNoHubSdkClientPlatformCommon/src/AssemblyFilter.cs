using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities
{
  /// <summary>
  /// The assemblies to search for plugins. Filters are name prefixes; with none, every assembly passes.
  /// </summary>
  public class AssemblyFilter
  {
    public Assembly[] Assemblies { get; set; }

    public string[] Filters { get; set; }

    public IEnumerable<Assembly> FilteredAssemblies
    {
      get
      {
        var assemblies = Assemblies ?? new Assembly[0];
        if ( ( Filters?.Length ?? 0 ) == 0 )
        {
          return assemblies;
        }

        return assemblies.Where ( a => Filters.Any ( f => a.GetName ().Name.StartsWith ( f ) ) );
      }
    }
  }
}
