/*
 * Issues an HMAC token only when the process that launched this one is signed as expected. Main
 * finds the parent, GetCertificateFromProcess checks the Authenticode signature of the parent's
 * executable and extracts its signer certificate, and VerifySignature builds a chain for it and
 * matches the subject name. After that, Main requests a token for a fixed bundle id and writes it
 * to stdout. Each failure prints a message and exits with code 1.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using VPNCommon;

namespace TunnelHmacHelper
{
    internal class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // A null parent, such as one that has already exited, counts as a failure rather
                // than being skipped.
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

                // .Result blocks until the asynchronous request finishes, and a fault there
                // surfaces as an exception caught below. A null or empty token is rejected here.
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

        /// <summary>
        /// Returns true only when an X509Chain builds for the certificate under the policy below
        /// and its simple name equals the expected subject under an ordinal, case-sensitive
        /// comparison. A null certificate or any exception gives false.
        /// </summary>
        static bool VerifySignature(X509Certificate2 cert2)
        {
            String EXPECTED_RENVIVAN_SUBJECT = "Renvivan, LLC";

            bool ret = false;
            if (cert2 == null) return ret;

            try
            {
                using (var chain = new X509Chain())
                {
                    // Revocation is checked online, but expired or not-yet-valid certificates
                    // pass, and unknown revocation status is ignored for the end and CA
                    // certificates. So on this count only a certificate known to be revoked fails.
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.VerificationFlags =
                        X509VerificationFlags.IgnoreNotTimeValid |
                        X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown |
                        X509VerificationFlags.IgnoreEndRevocationUnknown;
                    // The chain must also be valid for the code-signing extended key usage.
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
                    // MainModule supplies the path of the parent's executable; reading it can
                    // throw, which lands in the catch and yields null.
                    string filePath = process.MainModule.FileName;
                    // The file hash is verified first, because CreateFromSignedFile only extracts
                    // the signer certificate and does not check that the file still matches its
                    // signature.
                    if (!IsFileSignatureValid(filePath))
                        return null;
                    return new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"HMAC Helper parent process GetCertificateFromProcess.", ex);
                return null;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        /// <summary>
        /// Verifies the Authenticode signature of the file, including the file hash.
        /// </summary>
        private static bool IsFileSignatureValid(string filePath)
        {
            var fileInfo = new WINTRUST_FILE_INFO { cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)), pcwszFilePath = filePath };
            // WINTRUST_DATA holds the file info as a raw pointer, so it is copied into unmanaged
            // memory. DestroyStructure frees the native copy of the path string made by
            // StructureToPtr before the block itself is released.
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            try
            {
                Marshal.StructureToPtr(fileInfo, pFile, false);
                // dwUIChoice 2 suppresses any UI, and dwUnionChoice 1 tells WinVerifyTrust that
                // pFile points to a WINTRUST_FILE_INFO. Revocation checks and state action stay 0.
                var data = new WINTRUST_DATA { cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)), dwUIChoice = 2, dwUnionChoice = 1, pFile = pFile };
                // Only a return of 0 counts as a valid signature; every nonzero code maps to
                // false.
                return WinVerifyTrust(IntPtr.Zero, new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"), ref data) == 0;
            }
            finally
            {
                Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pFile);
            }
        }

    }
}
