using System;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using VPNCommon;

namespace TunnelHmacHelper
{
    internal class Program
    {
        static void Main(string[] args)
        {
            try
            {
                var parentProcess = ParentProcessFinder.GetParentProcess();
                if (parentProcess != null)
                {
                    var parentCert = GetCertificateFromProcess(parentProcess.Id);

                    if (parentCert == null || !VerifySignature(parentCert))
                    {
                        Console.WriteLine($"Parent process certificate verification failed.");
                        System.Environment.Exit(1);
                        return;
                    }
                }
                else
                {
                    Console.WriteLine($"HMAC Helper parent process not found.");
                    System.Environment.Exit(1);
                    return;
                }

                string bundle = "com.ws1.windows-tunnel";

                // Process message and generate HMAC token
                string tokenStr = VPNCommon.HmacHelper.ProcessHmacTokenRequest(bundle).Result;

                if (string.IsNullOrEmpty(tokenStr))
                {
                    Console.WriteLine("HMAC Helper failed to process HMAC token request or returned an empty result.");
                    System.Environment.Exit(1);
                    return;
                }

                // Write token to stdout
                Console.WriteLine(tokenStr);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"HMAC Helper Main method exception.", ex);
                System.Environment.Exit(1);
            }
        }

        static bool VerifySignature(X509Certificate2 cert2)
        {
            String EXPECTED_RENVIVAN_SUBJECT = "Renvivan, LLC";

            bool ret = false;
            if (cert2 == null) return ret;

            try
            {
                using (var chain = new X509Chain())
                {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.VerificationFlags =
                        X509VerificationFlags.IgnoreNotTimeValid |
                        X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown |
                        X509VerificationFlags.IgnoreEndRevocationUnknown;
                    chain.ChainPolicy.ApplicationPolicy.Add(new Oid("1.3.6.1.5.5.7.3.3"));

                    if (chain.Build(cert2) &&
                        string.Equals(cert2.GetNameInfo(X509NameType.SimpleName, false), EXPECTED_RENVIVAN_SUBJECT, StringComparison.Ordinal))
                        ret = true; 
                    else
                        ret = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"HMAC Helper parent process VerifySignature.", ex);
            }
            return ret; 
        }


        /// <summary>
        /// Retrieves the X509Certificate2 for the specified process by reading its signed executable.
        /// </summary>
        /// <param name="processId">The process ID of the target process.</param>
        /// <returns>The X509Certificate2 if found; otherwise, null.</returns>
        static X509Certificate2 GetCertificateFromProcess(int processId)
        {
            try
            {
                // Get the process and its main module
                using (var process = Process.GetProcessById(processId))
                {
                    string filePath = process.MainModule.FileName;
                    return new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"HMAC Helper parent process GetCertificateFromProcess.", ex);
                return null;
            }
        }

    }
}
