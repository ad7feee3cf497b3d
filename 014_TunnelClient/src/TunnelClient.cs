using System;
using System.Threading.Tasks;
using VPNCommon;

namespace TunnelClient
{
    /// <summary>
    /// The tunnel engine: connects through the runtime (ClientRunTimeAdapter) to the gateway that
    /// Configuration names (tunnel_server_address, port, device_id, as ConfigurationManager loads
    /// them from the stored profile) while tunnel_state is on, and keeps the state the UI shows.
    /// </summary>
    public class TunnelClient
    {
        private static readonly Log4Net Logger = Log4Net.GetLogger();
        private readonly object stateLock = new object();
        // Each connection gets a number; reports from the runtime about an older one are dropped.
        private int connection;
        private string server;
        private bool shutDown;
        private Task connectTask = Task.CompletedTask;

        public TunnelClient()
        {
            SamlAuthHandler = new SamlAuthHandler(this);
            RecentActivity = new RecentActivity();
        }

        public VPN_STATE VpnState { get; private set; } = VPN_STATE.VPN_DISCONNECTED;

        public VPN_DISCONNECTED_REASON VpnDisconnectedReason { get; internal set; } = VPN_DISCONNECTED_REASON.VPN_TUNNEL_DISCONNECT_REASON_UNKNOWN;

        public DateTime ConnectedSinceUtc { get; private set; } = DateTime.MinValue;

        public RecentActivity RecentActivity { get; }

        public bool EnableDesktopNotification { get; internal set; }

        public bool UseDeviceCertAuth { get; set; }

        public SamlAuthHandler SamlAuthHandler { get; }

        /// <summary>
        /// Connects anew to the gateway of the stored profile; false when there is none to
        /// connect to, or the tunnel is off or shutting down.
        /// </summary>
        public bool DoReconnectTunnel()
        {
            lock (stateLock)
            {
                server = null;
            }
            return StartClient();
        }

        /// <summary>
        /// With true the tunnel connects no more until it is called with false.
        /// </summary>
        public void SignalShutDown(bool shutDown)
        {
            this.shutDown = shutDown;
        }

        public void StopClient(bool serviceStopping, bool waitForExit)
        {
            Disconnect(serviceStopping ? VPN_DISCONNECTED_REASON.VPN_TUNNEL_SYSTEM_SERVICE_NOT_RUNNING : VPN_DISCONNECTED_REASON.VPN_TUNNEL_DISCONNECT_REASON_UNKNOWN);
            if (waitForExit)
            {
                connectTask.Wait(TimeSpan.FromSeconds(Constants.CONNECT_TIMEOUT));
            }
        }

        /// <summary>
        /// Connects to the profile's gateway unless the tunnel is already up or connecting to it;
        /// with the tunnel toggled off it is disconnected with VPN_TUNNEL_DISABLED instead.
        /// </summary>
        internal bool StartClient()
        {
            var config = Configuration.GetInstance();
            var host = config[Configuration.C_TUNNEL_SERVER_ADDRESS];
            var port = int.Parse(config[Configuration.C_PORT]);
            var deviceUdid = config[Configuration.C_DEVICE_ID];
            int number;
            lock (stateLock)
            {
                if (shutDown || port <= 0)
                {
                    return false;
                }
                if (string.Equals(config[Configuration.C_TUNNEL_STATE], Constants.TUNNEL_BOOL_FALSE, StringComparison.OrdinalIgnoreCase))
                {
                    Disconnect(VPN_DISCONNECTED_REASON.VPN_TUNNEL_DISABLED);
                    return false;
                }
                if (VpnState != VPN_STATE.VPN_DISCONNECTED && server == host + ":" + port)
                {
                    return true;
                }
                ClientRunTimeAdapter.StopTunnel();
                SamlAuthHandler.ResetSAMLRedirectURLandURLFlag();
                server = host + ":" + port;
                number = ++connection;
                VpnState = VPN_STATE.VPN_CONNECTING;
            }
            Logger.InfoLog("Tunnel:: connecting to {0}:{1}", host, port);
            connectTask = Task.Run(() =>
            {
                if (ClientRunTimeAdapter.StartTunnel(host, port, deviceUdid, (opCode, data) => OnTunnelEvent(number, opCode, data)) != VPN_RESULT.VPN_OK)
                {
                    OnTunnelEvent(number, VPN_OP_CODE.AW_DISCONNECT, string.Empty);
                }
            });
            return true;
        }

        /// <summary>
        /// Follows the tunnel_state that Configuration holds: off disconnects, on again reconnects
        /// a tunnel that was switched off.
        /// </summary>
        internal void ApplyTunnelState()
        {
            if (VpnDisconnectedReason == VPN_DISCONNECTED_REASON.VPN_TUNNEL_DISABLED ||
                string.Equals(Configuration.GetInstance()[Configuration.C_TUNNEL_STATE], Constants.TUNNEL_BOOL_FALSE, StringComparison.OrdinalIgnoreCase))
            {
                StartClient();
            }
        }

        internal void Disconnect(VPN_DISCONNECTED_REASON reason)
        {
            lock (stateLock)
            {
                connection++;
                ClientRunTimeAdapter.StopTunnel();
                SamlAuthHandler.ResetSAMLRedirectURLandURLFlag();
                server = null;
                VpnState = VPN_STATE.VPN_DISCONNECTED;
                VpnDisconnectedReason = reason;
                ConnectedSinceUtc = DateTime.MinValue;
            }
            Logger.InfoLog("Tunnel:: disconnected, reason {0}", reason);
        }

        private void OnTunnelEvent(int number, VPN_OP_CODE opCode, string data)
        {
            lock (stateLock)
            {
                if (number != connection)
                {
                    return;
                }
                switch (opCode)
                {
                    case VPN_OP_CODE.AW_MULTI_AUTH_MODE:
                        SamlAuthHandler.OnSamlRedirect(data);
                        break;
                    case VPN_OP_CODE.AW_PUSH_COMPLETE:
                        SamlAuthHandler.ResetSAMLRedirectURLandURLFlag();
                        VpnState = VPN_STATE.VPN_CONNECTED;
                        ConnectedSinceUtc = DateTime.UtcNow;
                        Logger.InfoLog("Tunnel:: connected to {0}", server);
                        break;
                    case VPN_OP_CODE.AW_MULTI_AUTH_FAILED:
                        Disconnect(VPN_DISCONNECTED_REASON.VPN_SAML_AUTH_FAILED);
                        break;
                    case VPN_OP_CODE.AW_SOCKS5_DATA:
                        AddActivity(data);
                        break;
                    case VPN_OP_CODE.AW_DISCONNECT:
                        Disconnect(VPN_DISCONNECTED_REASON.VPN_SERVER_NOT_REACHABLE);
                        break;
                }
            }
        }

        /// <summary>
        /// A flow that the runtime carried: "application destination"; the newest come first.
        /// </summary>
        private void AddActivity(string data)
        {
            var parts = data.Split(new[] { ' ' }, 2);
            var list = RecentActivity.RecentActivityList;
            lock (list)
            {
                list.Insert(0, new RecentActivityItem { Time = DateTime.Now.ToString(), Application = parts[0], Tunnel = server, Destination = parts.Length > 1 ? parts[1] : string.Empty });
                if (list.Count > Constants.MaxRecentActivityItems)
                {
                    list.RemoveAt(list.Count - 1);
                }
            }
        }
    }
}
