// Stand-ins for the outside hosts that the tunnel client talks to and that can't be had here:
// one program, so that one command starts them all. Each stand-in is a class of its own in this
// folder, started here and stopped when the program is interrupted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using VPNCommon;

namespace StandIns
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var running = new List<IDisposable>();
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            var settingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standins.json");

            var settings = DeviceManagementServer.Load(settingsFile);
            var server = new DeviceManagementServer(settings);
            running.Add(server);
            // The client finds the discovery service through this setting.
            Util.UpdateRegistryKeyStringValue(Constants.REGISTRY_LOCATION, Constants.REG_DISCOVERYSERVICEURL, server.Url);
            Console.WriteLine("Device-management server: {0}", server.Url);

            var hubSettings = HubHost.Load(settingsFile);
            running.Add(new HubHost(hubSettings));
            // The service asks the Hub for an HMAC token only while the agent reports itself started.
            Util.UpdateRegistryKeyStringValue(Constants.HUB_UEM_REGISTRY_KEY, Constants.HUB_UEM_AGENT_STATUS, Constants.Started);
            Console.WriteLine("Hub: pipes {0} and {1}", hubSettings.HostPipe, hubSettings.SystemIpcPipe);

            running.Add(new TunnelGateway(settings));
            Console.WriteLine("Tunnel gateway: 127.0.0.1:{0}", settings.GatewayPort);

            Console.WriteLine("Stand-ins running: {0}", running.Count);
            stop.WaitOne();
            for (int i = running.Count - 1; i >= 0; i--)
            {
                running[i].Dispose();
            }
            return 0;
        }
    }
}
