using System;
using System.Threading.Tasks;
using EvviNo.Hub.Sdk.ClientPlatform.Api;
using EvviNo.Hub.Sdk.ClientPlatform.Client;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities;

namespace VPNCommon.Hmac
{
    /// <summary>
    /// The tunnel's client of the Hub: a Hub SDK client that reaches the Hub over the named pipe of
    /// its settings. The SDK logs through its own logger (Utils.Logger).
    /// </summary>
    public class HubCommunicationClient : HubClientCore<IClientPlugin, IPipeMessageHandler>
    {
        private const int ConnectTimeout = 10000;
        private static readonly Log4Net Logger = Log4Net.GetLogger();

        static HubCommunicationClient()
        {
            Utils.Initialize(null, Utils.PluginResolver ?? new PluginResolver());
        }

        public HubCommunicationClient() : base(Utils.Logger, Utils.PluginResolver)
        {
        }

        public IClient Client => this;

        /// <summary>
        /// Starts the client with the settings and waits for its connection. When none comes in
        /// time, the client is stopped again and the result is false.
        /// </summary>
        public async Task<bool> ConnectAsync(ClientSettings settings)
        {
            await StartAsync(settings).ConfigureAwait(false);
            if (await ConnectedEvent.WaitOneAsync(ConnectTimeout, Cancellation.Token).ConfigureAwait(false))
            {
                return true;
            }

            Logger.ErrorLog("No connection to the Hub at {0}", settings.Protocol?.NamedPipes?.PipeName);
            await StopAsync().ConfigureAwait(false);
            return false;
        }

        /// <summary>
        /// Creates the plugins that the client finds.
        /// </summary>
        private class PluginResolver : IPluginResolver
        {
            public object Resolve(Type pluginType)
            {
                return Activator.CreateInstance(pluginType);
            }
        }
    }
}
