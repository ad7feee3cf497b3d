using System;
using System.Security.Cryptography.X509Certificates;
using TunnelClient.Entity;
using VPNCommon;

namespace TunnelClient.Storage
{
    /// <summary>
    /// Static helpers that install or remove certificates in LocalMachine stores. Failures are
    /// logged rather than thrown.
    /// </summary>
    public class CertificateManager
    {
        private static readonly Log4Net Log = Log4Net.GetLogger();

        /// <summary>
        /// Insall the passed cert entity into its specific location.
        /// </summary>
        /// <param name="certEntity"></param>
        public static void InstallCertAtStoreLocation(CertificateEntity certEntity)
        {
            var exceptionMsg = string.Empty;
            X509Store xstore = null;
            try
            {
                //Get the decoded certificate from the entity.
                var bytecert = Convert.FromBase64String(certEntity.CertificateData);
                string subjectName;
                // The certificate is loaded here only to read its subject and is disposed right
                // away. The collection import below performs the actual installation and is
                // matched against this subject.
                using (var cert = new X509Certificate2(bytecert, certEntity.CertificatePassword))
                {
                    subjectName = cert.Subject;
                }

                // The entity's StoreLocation is only logged. Installation always targets
                // LocalMachine with machine-level key storage.
                var certLocation = StoreLocation.LocalMachine;
                var keyStorage = X509KeyStorageFlags.MachineKeySet;
                Log.DebugLog("Store Location :{0} ", certEntity.StoreLocation);

                // Most certificates, save for some very special instances, will contain only one cert that represents the certificate itself, so the CertificateCollection above will only ever contain one object.
                // But in cases involving S/MIME messages or certain types of Authenticode™ code-signing signatures, the collection will contain one instance for each of the certificate authority's in the chain back to the certificate's trusted root (inclusive, but no guarantee on the completeness of the chain). 
                // http://www.barebonescms.com/documentation/x509certificate2/
          
                var importedCollection = new X509Certificate2Collection();
                // Import all certificates from byte array as X509Certificate2 cert collection.
                importedCollection.Import(
                    rawData:bytecert,
                    password: certEntity.CertificatePassword,
                    keyStorageFlags: X509KeyStorageFlags.Exportable |
                                     X509KeyStorageFlags.PersistKeySet |
                                     keyStorage);

                // Check if any of certificate has subject name similar to the subject name of entity cert.
                foreach (var cert in importedCollection)
                {
                    // if certificate has same subject name then install the certificate into entity cert.certificatestore.
                    if (string.Compare(subjectName, cert.Subject, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Certificates whose subject matches, compared ordinally and ignoring
                        // case, go to the entity's store via GetStore. Every other certificate in
                        // the bundle goes to Root. If several certificates share the subject, all
                        // of them land in the entity store.
                        xstore = new X509Store(GetStore(certEntity.CertificateStore), certLocation);
                        // ReadWrite too: Mono opens a store asked only for MaxAllowed read-only.
                        xstore.Open(OpenFlags.ReadWrite | OpenFlags.MaxAllowed);
                        xstore.Add(cert);
                        // A new store is opened and closed for each certificate. The finally block
                        // closes the last one again, which has no further effect.
                        xstore.Close();
                    }
                    else
                    {
                        // if certificate has different subject name then install certificate in Root certificate store.
                        xstore = new X509Store(StoreName.Root, certLocation);
                        xstore.Open(OpenFlags.ReadWrite | OpenFlags.MaxAllowed);
                        xstore.Add(cert);
                        xstore.Close();
                    }
                    Log.DebugLog("Subject Name: {0} Certificate Thumbprint: {1}", cert.Subject, cert.Thumbprint);
                }
            }
            catch (Exception exception)
            {
                Log.LogException(exception, "Installation of certificate failed.");
                // The exception is not rethrown, so the caller cannot tell success from failure.
                // It is only logged, here and again in the finally block.
                exceptionMsg += exception;
            }
            finally
            {
                if (!string.IsNullOrEmpty(exceptionMsg))
                {
                    Log.DebugLog(exceptionMsg);
                }
                xstore?.Close();
            }
        }
        /// <summary>
        /// Remove the server certificate from the Root store.
        /// </summary>
        /// <param name="certEntity">The certificate entity object for the thumbprint.</param>
        /// <returns>True if a matching certificate was found and removed, false otherwise.</returns>
        public static bool RemoveTunnelServerCertificate(CertificateEntity certEntity)
        {
            var result = false;
            X509Store xstore = null;
            try
            {
                Log.DebugLog("RemoveTunnelServerCertificate");
                if (certEntity == null)
                {
                    Log.WarnLog("Null server certificate entity");
                    // A null entity returns false before any store is opened.
                    return result;
                }

                // Remove certificates from respective store locations.
                xstore = new X509Store(StoreName.Root, StoreLocation.LocalMachine);

                xstore.Open(OpenFlags.ReadWrite);
                // X509Store.Certificates returns a separate collection, so removing from the store
                // inside this loop does not disturb the enumeration.
                foreach (var cert in xstore.Certificates)
                {
                    // The thumbprint must match exactly, ignoring case. Every matching certificate
                    // is removed, not just the first. A null entity thumbprint throws inside the
                    // try, and the method returns false.
                    if (cert.Thumbprint.ToUpper().Equals(certEntity.CertificateThumbprint.ToUpper()))
                    {
                        Log.InfoLog("Removing server certificate with thumbprint: {0} subjectname: {1} NotBefore:{2} NotAfter: {3}",
                            certEntity.CertificateThumbprint,
                            cert.SubjectName.Name,
                            cert.NotBefore,
                            cert.NotAfter);
                        xstore.Remove(cert);
                        result = true;
                    }
                }
                xstore.Close();
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "DeleteTunnelServerCertificate");
            }
            finally
            {
                xstore?.Close();
            }
            return result;
        }
        /// <summary>
        /// Remove the matching client certificate from My store.
        /// </summary>
        /// <param name="certEntity">The certificate entity to remove.</param>
        /// <returns>True if the certificate was found and removed, false otherwise.</returns>
        public static bool RemoveClientCertificate(CertificateEntity certEntity)
        {
            var result = false;
            X509Store xstore = null;
            try
            {
                Log.DebugLog("RemoveClientCertificate");
                if (certEntity == null)
                {
                    Log.WarnLog("Null client certificate entity");
                    return result;
                }

                // Remove certificates from respective store locations.
                xstore = new X509Store(StoreName.My, StoreLocation.LocalMachine);

                xstore.Open(OpenFlags.ReadWrite);
                foreach (var cert in xstore.Certificates)
                {
                    // This is a substring match rather than equality, and only the first matching
                    // certificate is removed before the loop stops.
                    if (cert.Thumbprint.ToUpper().Contains(certEntity.CertificateThumbprint.ToUpper()))
                    {
                        Log.TraceLog("Removing matching client certificate with thumbprint: {0} NotBefore: {1} NotAfter:{2} SubjectName: {3}",
                            cert.Thumbprint,
                            cert.NotBefore,
                            cert.NotAfter,
                            cert.SubjectName.Name);
                        xstore.Remove(cert);
                        result = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, nameof(RemoveClientCertificate));
            }
            finally
            {
                xstore?.Close();

            }
            return result;
        }
        /// <summary>
        /// Maps the entity's store enum to the platform StoreName. Any value not listed, including
        /// personal, falls back to My.
        /// </summary>
        private static StoreName GetStore(CertificateStore certificateStore)
        {
            StoreName storeType;
            switch (certificateStore)
            {
                case CertificateStore.TrustedPeople:
                    storeType = StoreName.TrustedPeople;
                    break;
                case CertificateStore.TrustedPublishers:
                    storeType = StoreName.TrustedPublisher;
                    break;
                case CertificateStore.TrustedRoot:
                    storeType = StoreName.Root;
                    break;
                case CertificateStore.UnTrustedCertificates:
                    storeType = StoreName.Disallowed;
                    break;
                default:
                    storeType = StoreName.My;
                    break;
            }
            return storeType;
        }
    }
}
