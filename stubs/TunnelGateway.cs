// Stand-in for the tunnel gateway, which can't be had here: a TCP listener on 127.0.0.1 at the
// GatewayPort of the device-management server's settings (standins.json), the port that the
// tunnel profile names. It speaks the line protocol of the tunnel runtime's front
// (stubs/TunnelRuntime/ClientRunTimeAdapter.cs): a device introduces itself with AW_CLIENT_INFO;
// when the profile's authentication type is SAML, the gateway asks for it with
// AW_MULTI_AUTH_MODE and the IdpUrl of the profile's authentication properties, and takes a
// non-empty AW_MULTI_AUTH assertion (AW_MULTI_AUTH_FAILED otherwise); then AW_PUSH_COMPLETE: the
// tunnel is up until either side closes it. No traffic is relayed.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TunnelClient.Entity;
using VPNCommon;

namespace StandIns
{
    public sealed class TunnelGateway : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string samlRedirectUrl;
        private readonly ConcurrentDictionary<TcpClient, bool> tunnels = new ConcurrentDictionary<TcpClient, bool>();

        public TunnelGateway(DeviceManagementServer.Settings settings)
        {
            var authentication = settings.Profile.ToObject<TunnelPaylodRoot>().authentication;
            if (string.Equals(authentication?.type, "SAML", StringComparison.OrdinalIgnoreCase))
            {
                samlRedirectUrl = authentication.properties.First(p => p.key == "IdpUrl").value;
            }
            listener = new TcpListener(IPAddress.Loopback, settings.GatewayPort);
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            listener.Stop();
            foreach (var tunnel in tunnels.Keys)
            {
                tunnel.Close();
            }
        }

        private async Task Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Tunnel(client));
            }
        }

        private void Tunnel(TcpClient client)
        {
            tunnels[client] = true;
            try
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                var hello = reader.ReadLine()?.Split(new[] { ' ' }, 2);
                if (hello?[0] != nameof(VPN_OP_CODE.AW_CLIENT_INFO) || hello.Length < 2 || hello[1].Length == 0)
                {
                    return;
                }
                if (samlRedirectUrl != null)
                {
                    writer.WriteLine(VPN_OP_CODE.AW_MULTI_AUTH_MODE + " " + samlRedirectUrl);
                    var assertion = reader.ReadLine()?.Split(new[] { ' ' }, 2);
                    if (assertion?[0] != nameof(VPN_OP_CODE.AW_MULTI_AUTH) || assertion.Length < 2 || Convert.FromBase64String(assertion[1]).Length == 0)
                    {
                        writer.WriteLine(VPN_OP_CODE.AW_MULTI_AUTH_FAILED);
                        return;
                    }
                }
                writer.WriteLine(VPN_OP_CODE.AW_PUSH_COMPLETE);
                while (reader.ReadLine() != null)
                {
                }
            }
            catch (IOException)
            {
                // The device or the gateway closed the tunnel.
            }
            catch (Exception e)
            {
                Console.WriteLine("TunnelGateway: {0}", e.Message);
            }
            finally
            {
                tunnels.TryRemove(client, out _);
                client.Close();
            }
        }
    }
}
