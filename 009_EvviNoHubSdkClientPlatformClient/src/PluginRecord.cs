namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	/// <summary>
	/// A plugin loaded into a client, by its type name.
	/// </summary>
	public class PluginRecord
	{
		public string Name { get; set; }

		public IClientPlugin Plugin { get; set; }

		public bool Started { get; set; }
	}
}
