// Stand-in for the managed front of the native tunnel runtime (the driver, the kernel tracer, the
// ACL and user-session helpers), which can't be had here. It does the nearest work on this
// machine: the tracer's state is kept, a path is expanded with this process's environment, ACLs
// are left as they are, a process is started with Process.Start (its id stands for its handle,
// see Win32ApiHelper), and the tunnel is a TCP connection to the gateway speaking lines of
// "<VPN_OP_CODE name> <data>":
//   runtime -> gateway   AW_CLIENT_INFO <device udid>
//   gateway -> runtime   AW_MULTI_AUTH_MODE <SAML redirect URL>   (the gateway asks for SAML)
//   runtime -> gateway   AW_MULTI_AUTH <base64 of the assertion>
//   gateway -> runtime   AW_PUSH_COMPLETE (the tunnel is up) or AW_MULTI_AUTH_FAILED
// Every line from the gateway is handed to the tunnel's callback, and AW_DISCONNECT when the
// connection ends. No application traffic is carried: there is no driver to catch it.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using VPNCommon;

namespace TunnelClient
{
    public delegate void TunnelEventCallback(VPN_OP_CODE opCode, string data);

    public static class ClientRunTimeAdapter
    {
        public const int TRUE = 1;
        public const int FALSE = 0;

        private static readonly Log4Net Logger = Log4Net.GetLogger();
        private static readonly object tunnelLock = new object();
        private static KERNEL_TRACE_STATE kernelTraceState = KERNEL_TRACE_STATE.KERNEL_TRACE_STOPPED;
        private static TcpClient gateway;
        private static StreamWriter gatewayWriter;

        public static KERNEL_TRACE_STATE StartStopKernelTracer(bool start)
        {
            kernelTraceState = start ? KERNEL_TRACE_STATE.KERNEL_TRACE_STRATED : KERNEL_TRACE_STATE.KERNEL_TRACE_STOPPED;
            return kernelTraceState;
        }

        public static KERNEL_TRACE_STATE GetKernelTracerSessionState()
        {
            return kernelTraceState;
        }

        public static bool GetExpandedPath(string path, StringBuilder output, int capacity, IntPtr userToken)
        {
            var expanded = Environment.ExpandEnvironmentVariables(path);
            if (expanded.Length >= capacity)
            {
                return false;
            }
            output.Clear().Append(expanded);
            return true;
        }

        public static void SetACL(string directory)
        {
        }

        /// <summary>
        /// cmdLine is a whole command line, as CreateProcess takes it: the program, quoted or not,
        /// then its arguments.
        /// </summary>
        public static int StartInteractiveProcess(IntPtr userToken, string appPath, string cmdLine, ref ProcessInfo pi)
        {
            var arguments = cmdLine.StartsWith("\"" + appPath + "\"") ? cmdLine.Substring(appPath.Length + 2) :
                            cmdLine.StartsWith(appPath) ? cmdLine.Substring(appPath.Length) : cmdLine;
            try
            {
                // A Windows path names a file under the working directory here: "C:\A\b.exe" is "C:/A/b.exe".
                var program = Path.GetFullPath(appPath.Replace('\\', Path.DirectorySeparatorChar));
                var process = Process.Start(new ProcessStartInfo(program, arguments.Trim()) { UseShellExecute = false });
                pi.PInfo.HProcess = new IntPtr(process.Id);
                pi.PInfo.DwProcessId = process.Id;
                return TRUE;
            }
            catch (Exception e)
            {
                Logger.LogException(e, "StartInteractiveProcess " + appPath);
                return FALSE;
            }
        }

        /// <summary>
        /// Connects to the gateway and introduces the device; the callback then gets each line the
        /// gateway sends. VPN_ERROR when the gateway can't be reached.
        /// </summary>
        public static VPN_RESULT StartTunnel(string host, int port, string deviceUdid, TunnelEventCallback callback)
        {
            StopTunnel();
            var client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(host, port).Wait(TimeSpan.FromSeconds(Constants.CONNECT_TIMEOUT)))
                {
                    throw new TimeoutException("The gateway did not answer.");
                }
                var stream = client.GetStream();
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                lock (tunnelLock)
                {
                    gateway = client;
                    gatewayWriter = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                }
                SendToGateway(VPN_OP_CODE.AW_CLIENT_INFO, deviceUdid);
                new Thread(() => ReadGateway(reader, callback)) { IsBackground = true }.Start();
                return VPN_RESULT.VPN_OK;
            }
            catch (Exception e)
            {
                Logger.ErrorLog("Gateway {0}:{1} not reachable: {2}", host, port, e.GetBaseException().Message);
                client.Close();
                return VPN_RESULT.VPN_ERROR;
            }
        }

        public static VPN_RESULT SendToGateway(VPN_OP_CODE opCode, string data)
        {
            lock (tunnelLock)
            {
                try
                {
                    gatewayWriter.WriteLine(opCode + " " + data);
                    return VPN_RESULT.VPN_OK;
                }
                catch (Exception e)
                {
                    Logger.ErrorLog("Sending {0} to the gateway failed: {1}", opCode, e.Message);
                    return VPN_RESULT.VPN_ERROR;
                }
            }
        }

        public static void StopTunnel()
        {
            lock (tunnelLock)
            {
                gateway?.Close();
                gateway = null;
                gatewayWriter = null;
            }
        }

        private static void ReadGateway(StreamReader reader, TunnelEventCallback callback)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.Split(new[] { ' ' }, 2);
                    if (Enum.TryParse(parts[0], out VPN_OP_CODE opCode))
                    {
                        callback(opCode, parts.Length > 1 ? parts[1] : string.Empty);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.DebugLog("Gateway connection ended: {0}", e.Message);
            }
            callback(VPN_OP_CODE.AW_DISCONNECT, string.Empty);
        }
    }
}
