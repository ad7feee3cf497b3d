/*
 * PluginContainer.StopPlugins calls StopAsync on started plugins that implement this.
 */
using System.Threading.Tasks;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	public interface IStoppable
	{
		Task StopAsync();
	}
}
