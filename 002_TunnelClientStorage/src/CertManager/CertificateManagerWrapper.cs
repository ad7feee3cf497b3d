/*
 * Looks up the device's certificate records in storage, keyed by the device UDID from that same
 * storage and an empty OG UUID, and passes them to CertificateManager for removal. Server
 * certificates come as a list; the client certificate is one record.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace TunnelClient.Storage.CertManager
{
    public static class CertificateManagerWrapper
    {
        public static bool RemoveTunnelServerCertificate(IStorage storage)
        {
            List<global::TunnelClient.Entity.CertificateEntity> serverCertificateEntity = storage.GetServerCertificateEntity(storage.GetDeviceUdId(),string.Empty);

            foreach (global::TunnelClient.Entity.CertificateEntity item in serverCertificateEntity)
            {
                // Each removal's result is discarded, so the true returned below does not report
                // individual failures.
                CertificateManager.RemoveTunnelServerCertificate(item);
            }

            return true;
        }

        public static bool RemoveClientCertificate(IStorage storage)
        {
            global::TunnelClient.Entity.CertificateEntity clientCertificateEntity = storage.GetClientCertificateEntity(storage.GetDeviceUdId(),string.Empty);

            return CertificateManager.RemoveClientCertificate(clientCertificateEntity);
        }
    }
}
