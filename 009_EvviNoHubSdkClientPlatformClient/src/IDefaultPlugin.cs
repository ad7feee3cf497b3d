namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	/// <summary>
	/// The plugin a client starts before all others, taken from the client's own assembly.
	/// </summary>
	public interface IDefaultPlugin : IClientPlugin
	{
	}
}
