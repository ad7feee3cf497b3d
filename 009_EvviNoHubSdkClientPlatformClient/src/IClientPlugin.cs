using System.Threading.Tasks;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	/// <summary>
	/// A part of a client, started with it.
	/// </summary>
	public interface IClientPlugin
	{
		string Name { get; }

		Task OnStartup(IClient client);
	}
}
