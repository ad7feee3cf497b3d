using System;
using System.Threading;
using EvviNo.Hub.Sdk.ClientPlatform.Api;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities.Security;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client.Core
{
    /// <summary>
    /// The state of one run of the connection loop.
    /// </summary>
    public interface IConnectionHandlerContext
    {
        string ConnectionId { get; set; }

        string NewErrorMessage { get; set; }

        HostConnectionState NewConnectionState { get; set; }

        HostConnectionState LastConnectionState { get; }

        CancellationTokenSource ClientCancellation { get; }

        bool ClientStopped { get; set; }

        AuthenticationStatus AuthStatus { get; }

        DateTime LastConnectionErrorTime { get; set; }

        /// <summary>
        /// Cancelled when this run's connection ends.
        /// </summary>
        CancellationTokenSource ConnectionCancellation { get; }

        bool SettingsChanged(ClientSettings settings);

        void UpdateSettings(ClientSettings settings);
    }
}
