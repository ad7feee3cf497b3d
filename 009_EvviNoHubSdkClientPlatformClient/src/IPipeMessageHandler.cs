namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	/// <summary>
	/// The remote message plugin that speaks to the Hub over its named pipe.
	/// </summary>
	public interface IPipeMessageHandler : IRemoteMessagePlugin
	{
	}
}
