/*
 * Obtains an HMAC token for a requesting app ID from a local hub host reached over a named pipe.
 * ProcessHmacTokenRequest calls GetSettingsAsync, which in turn calls GetCertAsync. GetCertAsync
 * sends an IPC request for client settings with certificates and, on a true reply, reads the
 * serialized settings from a registry value, deletes that value and returns the certificates.
 * Those certificates go into the named-pipe ClientSettings, the client connects, and a RequestHmac
 * request is published; any failure makes ProcessHmacTokenRequest return an empty string.
 */
using System;
using Microsoft.Win32;
using System.Threading;
using System.Threading.Tasks;
using EvviNo.Hub.Sdk.ClientPlatform.Api;
using EvviNo.Hub.HubApi.Hmac;
using EvviNo.Hub.Sdk.ClientPlatform.Client;
using VPNCommon.Hmac;
using EvviNo.Hub.HubApi.Common;
using Newtonsoft.Json;

namespace VPNCommon
{
    public class HmacHelper
    {
        private static readonly Log4Net Logger = Log4Net.GetLogger();
        public static async Task<string> ProcessHmacTokenRequest(string requestorAppId)
        {
            // This empty string is returned unchanged on every failure path, so callers get
            // string.Empty rather than null or an exception.
            string hmacToken = string.Empty;

            try
            {
                var settings = await GetSettingsAsync().ConfigureAwait(false);
                // Null settings mean GetCertAsync returned no certificate, and that case is logged
                // as a certificate validation failure.
                if (settings != null)
                {
                    Logger.DebugLog("settings obtained from Hub {0}", settings.HasClientCert());
                    var hubClient = new HubCommunicationClient();

                    // The connection must succeed before hubClient.Client is used to publish.
                    if (!await hubClient.ConnectAsync(settings))
                    {
                        Logger.ErrorLog("Unable to connect to Hub Host");
                        return hmacToken;
                    }

                    var payload = new HmacRequest
                    {
                        RequestorAppId = requestorAppId
                    };

                    // The token is returned only when StatusCode is HmacSuccess; any other status
                    // is logged and the empty string is returned.
                    var response = await hubClient.Client.PublishRequestAsync<HmacRequest, HmacResponse>("RequestHmac", payload, null);
                    Logger.DebugLog("response obtained from Hub {0}", response != null);
                    if (response.StatusCode == HmacResponseStatusCode.HmacSuccess)
                    {
                        Logger.DebugLog("Token obtained from Hub");
                        return response.Token;
                    }

                    Logger.ErrorLog($"Failed with error {response}");
                    return hmacToken;
                }

                Logger.ErrorLog("Failed to validate the certificate.");
                return hmacToken;
            }
            catch (Exception ex)
            {
                // This catches exceptions from the IPC, registry and hub calls alike, including
                // those raised inside GetCertAsync and GetSettingsAsync.
                Logger.ErrorLog($"Failed to communicate with Hub Host : {ex}");
                return hmacToken;
            }
        }

        public static async Task<ClientSettings> GetSettingsAsync()
        {
            var tunnelCert = await GetCertAsync().ConfigureAwait(false);
            if(tunnelCert != null)
            {
                // Location uses the same "TunnelClient" value that GetCertAsync sends in its
                // certificate request.
                return new ClientSettings
                {
                    Protocol =
                    new ProtocolSettings
                    {
                        NamedPipes = new NamedPipesProtocolSettings
                        {
                            PipeName = "EvteTo.Hub.HubHostPipe"
                        }
                    },
                    Location = "TunnelClient",
                    Security = new ClientSecurity
                    {
                        Certs = tunnelCert
                    }
                };
            }

            return null;
        }

        public static async Task<HubCertificate> GetCertAsync()
        {
            var logger = new CommonFileLogger("TunnelClientLogs.log", null);
            var ipcHelper = new IpcHelperLite(logger);
            var source = new CancellationTokenSource();

            // The reply carries only a success flag; the settings themselves are passed back
            // through the registry value read below.
            var response = await ipcHelper.SendIpcMessageAsync<IpcResponse>("TaskSchedulerIpcProcessor", new IpcEntity()
            {
                IpcTypes = IpcTypes.DeviceSystemIpc,
                RequestObject = JsonConvert.SerializeObject(new ClientSettingsRequest()
                {
                    IncludeCerts = true,
                    ProtocolType = IpcProtocol.NamedPipesProtocol,
                    Location = "TunnelClient"
                    
                })
            }, source.Token, 5000, true).ConfigureAwait(false);
            Logger.DebugLog($"Response received from Hub Host for certificate request: {(response != null ? response.ToString() : "null")}");
            if (response != null && !response.IsFailed && !response.IsCancelled)
            {
                var result = response.Response;
                // Only a boxed true goes on to the registry read; false, null or any non-bool
                // result falls through to the failure log.
                if(result is bool && (bool)result)
                {
                    // The 64-bit registry view is opened explicitly so a 32-bit process reads the
                    // same key. The subkey is opened writable because the value is deleted after
                    // it is read.
                    using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    {
                        using (RegistryKey hubCommunicationKey = key.OpenSubKey(@"SOFTWARE\EvviNo Tunnel\Tunnel\HubCommunication", true))
                        {
                            var settingsBytes = hubCommunicationKey.GetValue("HubClientSettings");              
                                                    
                            // The stored value is cast to a byte array and parsed as a Protocol
                            // Buffers ClientSettingsResponse message.
                            var settingsResponse = ClientSettingsResponse.Parser.ParseFrom((byte[])settingsBytes);                           
                            // Deleting the value after parsing consumes it, so a later read finds
                            // nothing until another IPC request writes it again.
                            hubCommunicationKey.DeleteValue("HubClientSettings");
                            return settingsResponse.Certs;                            
                        }
                    }
                }                
            }

            Logger.ErrorLog("Request to Hub Host for certificate failed.");
            return null;
        }
    }
}
