/*
 * Connects the UI to the tunnel service over a .NET Remoting IPC channel and exposes its calls as
 * typed methods. Construction creates and registers the client channel and obtains a proxy for the
 * controller. Each private Execute helper first re-runs InitializeIpcClient, then finds the
 * controller method by its string name through reflection, invokes it on the proxy and casts the
 * result to T. The stored key is passed to ProtectionHelper to encrypt the string arguments that
 * the encrypting helpers send.
 */
using IPCInterface;
using System;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using VPNCommon;

namespace TunnelUI.IPC
{
    public partial class TunnelIpcClient
    {
        private const string TunnelIpcUrl = "ipc://TunnelClientPort/TunnelClientServiceControl";

        /// <summary>
        /// Encryption key for outgoing strings; it stays null when the parameterless constructor is
        /// used.
        /// </summary>
        private string key;
        public TunnelIpcClient()
        {
            Logger = Log4Net.GetLogger();
            IpcClientChannelRegistered = false;
            IpcClientChannel = new IpcClientChannel();
            InitializeIpcClient();
        }

        public TunnelIpcClient(string key)
        {
            Logger = Log4Net.GetLogger();
            IpcClientChannelRegistered = false;
            IpcClientChannel = new IpcClientChannel();
            InitializeIpcClient();
            // The key is assigned after InitializeIpcClient, so it is not yet set while the first
            // proxy is being obtained.
            this.key = key;
        }

        private static Log4Net Logger { get; set; }
        private IpcClientChannel IpcClientChannel { get; set; }

        private bool IpcClientChannelRegistered { get; set; }

        private IIPCController IpcController { get; set; }

        public void InitializeIpcClient()
        {
            // Registration is retried on every call until it succeeds, because failures leave the
            // flag false.
            if (!IpcClientChannelRegistered)
            {
                RegisterIpcClientChannel();
            }

            try
            {
                // Activator.GetObject only builds a proxy; whether the server is reachable shows
                // up on the first remote call.
                IpcController = (IIPCController)Activator.GetObject(typeof(IIPCController), TunnelIpcUrl);
            }
            catch(Exception e)
            {
                Logger.LogException(e);
            }
        }

        public IIPCController GetIPCController()
        {
            // The proxy receives InitializeIpcClient as a callback and the key, so it can
            // reconnect and encrypt in the same way as the helpers below.
            return TunnelIpcControllerProxy.CreateProxy(IpcController, InitializeIpcClient, key);
        }

        private T ExecuteTunnelIpcApi<T>(string ipcApi)
        {
            InitializeIpcClient();

            // The name must match exactly one public method on IIPCController. Overloads make
            // GetMethod throw, and exceptions thrown by the server arrive wrapped in
            // TargetInvocationException.
            return (T)typeof(IIPCController).GetMethod(ipcApi).Invoke(IpcController, new object[] { });
        }
        private T ExecuteTunnelIpcApi<T>(string ipcApi, out string statusMessage)
        {
            InitializeIpcClient();
            statusMessage = string.Empty;
            object[] args = new object[] { statusMessage };
            // Reflection writes out-parameter values back into args, so args[0] holds the server's
            // message after the call.
            T result = (T)typeof(IIPCController).GetMethod(ipcApi).Invoke(IpcController, args);
            statusMessage = args[0] as string ?? string.Empty;
            return result;
        }

        private T ExecuteTunnelIpcSetApi<T>(string ipcApi, int value)
        {
            InitializeIpcClient();

            return (T)typeof(IIPCController).GetMethod(ipcApi).Invoke(IpcController, new object[] { value });
        }

        private T ExecuteTunnelIpcSetStringApi<T>(string ipcApi, string settings)
        {
            InitializeIpcClient();

            return (T)typeof(IIPCController).GetMethod(ipcApi).Invoke(IpcController, new object[] { settings });
        }

        private T EncryptAndExecuteTunnelIpcSetStringApi<T>(string ipcApi, string settings)
        {
            InitializeIpcClient();

            MethodInfo ipcApiMethod = typeof(IIPCController).GetMethod(ipcApi);
            string encryptedSettings = ProtectionHelper.EncryptString(key, settings);
            return (T)ipcApiMethod.Invoke(IpcController, new object[] { encryptedSettings });
        }

        /// <summary>
        /// For ZipFiles, the string[] of two paths binds directly as settings, so the remote method
        /// gets two arguments. GetProfileFriendlyNames passes none and gets an empty array.
        /// </summary>
        private T ExecuteTunnelIpcSetParamStringApi<T>(string ipcApi, params object[] settings)
        {
            InitializeIpcClient();
            MethodInfo ipcApiMethod = typeof(IIPCController).GetMethod(ipcApi);
            object[] paramsMethod = new object[settings.Length];
            for (int i = 0; i < settings.Length; i++)
            {
                paramsMethod[i] = settings[i];
            }

            return (T)ipcApiMethod.Invoke(IpcController, paramsMethod);
        }
        private T ExecuteTunnelIpcSetParamStringApi<T>(string ipcApi, ref string settings)
        {
            InitializeIpcClient();

            return (T)typeof(IIPCController).GetMethod(ipcApi).Invoke(IpcController, new object[] { settings });
        }

        /// <summary>
        /// Only the last argument is encrypted; the URL, group, email and UDID go in plain text.
        /// </summary>
        private T ExecuteTunnelIpcSetStringApi<T>(string ipcApi, string serverUrl, string groupId, string emailId, string deviceUdid, string settings)
        {
            InitializeIpcClient();
            MethodInfo ipcApiMethod = typeof(IIPCController).GetMethod(ipcApi);
            string encryptedSettings = ProtectionHelper.EncryptString(key, settings);
            return (T)ipcApiMethod.Invoke(IpcController, new object[] { serverUrl, groupId, emailId, deviceUdid, encryptedSettings });
        }

        public void UnRegisterIpcClientChannel()
        {
            try
            {
                ChannelServices.UnregisterChannel(IpcClientChannel);
                // Clearing the flag makes the next call register the channel again.
                IpcClientChannelRegistered = false;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        private void RegisterIpcClientChannel()
        {
            try
            {
                ChannelServices.RegisterChannel(IpcClientChannel, false);
                RemotingConfiguration.RegisterWellKnownClientType(
                    typeof(IIPCController),
                    TunnelIpcUrl);
                IpcClientChannelRegistered = true;
            }
            catch (RemotingException remotingException)
            {
                // A RemotingException here is logged as a second registration, such as a UI
                // instance already running.
                Logger.LogException(remotingException, $"IPC Channel has already been registered, ensure there is only one Tunnel UI application running.");
                IpcClientChannelRegistered = false;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                IpcClientChannelRegistered = false;
            }
        }
    }
}
