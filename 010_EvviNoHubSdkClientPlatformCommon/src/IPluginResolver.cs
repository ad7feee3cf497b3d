using System;

namespace EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities
{
  /// <summary>
  /// Creates the instance of a plugin type found by the plugin container.
  /// </summary>
  public interface IPluginResolver
  {
    object Resolve ( Type pluginType );
  }
}
