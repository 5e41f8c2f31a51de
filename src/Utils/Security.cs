/*
 * Decides whether a file on disk carries a valid Authenticode signature. IsFileSigned first checks
 * that the file exists, then has WinVerifyTrust confirm only that the file's hash matches its
 * signature. It then extracts the signer certificate and passes it to VerifyCertificate, which
 * builds the X509 chain with online revocation checking. VerifyCertificate reruns itself offline
 * when the only chain problems are missing revocation data. Any exception inside IsFileSigned is
 * logged, recorded through EventLogUtils and returned as false, so callers get a plain yes or no.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace HPGraphicsAnalytics.Utils
{
    internal class Security
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(Security));

        /// <summary>
        /// Source name handed to EventLogUtils when a signature check fails.
        /// </summary>
        private static string SecurityName { get { return "Security"; } }

        /// <summary>
        /// Policy identifier that makes WinVerifyTrust apply the generic Authenticode verification.
        /// </summary>
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Flag values for WINTRUST_DATA: no UI, no revocation checking in this call, a union
        /// holding a file pointer, and hash-only checking so the certificate chain is left to
        /// X509Chain.
        /// </summary>
        private const uint WTD_UI_NONE = 2;
        private const uint WTD_REVOKE_NONE = 0;
        private const uint WTD_CHOICE_FILE = 1;
        private const uint WTD_HASH_ONLY_FLAG = 0x200;

        /// <summary>
        /// Mirrors the native file-info struct; the Unicode charset makes pcwszFilePath marshal as
        /// a wide string that StructureToPtr allocates and DestroyStructure frees.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Field order and sizes must match the native WINTRUST_DATA exactly, because cbStruct
        /// tells the API how much of it to read; the pointers and dwStateAction left at zero pass
        /// no callback, no client data and no saved state.
        /// </summary>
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

        /// <summary>
        /// Marshalling the Guid as LPStruct passes a pointer to it; a return of 0 means the check
        /// passed, and any other value is an error code.
        /// </summary>
        [DllImport("wintrust.dll")]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        /// <summary>
        /// Returns true only when the file exists, its hash matches its signature and the signer's
        /// chain validates; every other outcome, including exceptions, ends as false.
        /// </summary>
        public static bool IsFileSigned(string filePath)
        {
            try
            {
                LOG.Debug("Loading file info and certificate : " + filePath);
                FileInfo fi = new FileInfo(filePath);
                // A missing file returns false before the catch is reached, so nothing goes to the
                // event log in that case.
                if (!fi.Exists)
                {
                    LOG.Debug("File not found.");
                    return false;
                }

                // The signature must match the file's contents before its certificate is checked;
                // revocation is requested online, and VerifyCertificate reruns offline only when
                // the revocation status could not be had.
                VerifyFileHash(fi.FullName);
                // CreateFromSignedFile throws for a file with no embedded signature, and
                // VerifyFileHash throws on a hash mismatch; both land in the catch below.
                return Security.VerifyCertificate(X509Certificate.CreateFromSignedFile(fi.FullName), true);
            }
            catch (Exception)
            {
                var text = string.Format("No digital signature found or it is invalid.");

                LOG.Warn(text);
                // The failure is recorded through EventLogUtils with SecurityName and a fixed
                // error code before false is returned.
                EventLogUtils.WriteEntryInEvents(text, EventLogEntryType.Information, WindowsEventCodes.ERR_INTEL_VALIDATING_LIBRARY_SIGNATURE, SecurityName, EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Throws unless the file's Authenticode signature is intact, i.e. the file's hash is the
        /// signed one; the certificate chain is left to VerifyCertificate.
        /// </summary>
        private static void VerifyFileHash(string filePath)
        {
            // The struct is copied into unmanaged memory because WINTRUST_DATA.pFile needs a
            // pointer to it, and cbStruct must hold its marshalled size.
            var fileInfo = new WINTRUST_FILE_INFO { cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)), pcwszFilePath = filePath };
            IntPtr file = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            // fDeleteOld is false because the block was just allocated and holds no earlier
            // structure to free.
            Marshal.StructureToPtr(fileInfo, file, false);
            try
            {
                var data = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    dwUIChoice = WTD_UI_NONE,
                    fdwRevocationChecks = WTD_REVOKE_NONE,
                    dwUnionChoice = WTD_CHOICE_FILE,
                    pFile = file,
                    dwProvFlags = WTD_HASH_ONLY_FLAG
                };
                // A nonzero result is thrown as a CryptographicException that carries the code,
                // which IsFileSigned's catch turns into false.
                int result = WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, ref data);
                if (result != 0)
                {
                    throw new CryptographicException(result);
                }
            }
            finally
            {
                // DestroyStructure must run before FreeHGlobal so that the path string
                // StructureToPtr allocated is freed while its pointer can still be read.
                Marshal.DestroyStructure(file, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(file);
            }
        }

        /// <summary>
        /// Check if certificate is valid
        /// </summary>
        /// <param name="certificate">Certificate with information about the file</param>
        /// <param name="online">Indicates whether certificate revocation checks should be run online</param>
        /// <returns></returns>
        public static bool VerifyCertificate(X509Certificate certificate, bool? online)
        {
            // Starts true, so a chain that builds, or that fails only with NoError or NotTimeValid
            // statuses, is reported valid.
            bool isValid = true;
            bool revocationUnknown = false;
            X509Chain chain = new X509Chain();

            // Revocation is checked for every certificate in the chain, not only the signer's.
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
            Version OSVersion = Environment.OSVersion.Version;
            // OS version 6.1 forces offline revocation whatever online says; the offline rerun
            // further down can still happen there, and it is offline too.
            if (OSVersion.Major == 6 && OSVersion.Minor == 1)
            {
                LOG.Debug(string.Format("Windows 7 version detected. OSVersion {0}. Using X509RevocationMode.Offline", OSVersion));
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
            }
            else if (online.HasValue)
            {
                chain.ChainPolicy.RevocationMode = online.Value ? X509RevocationMode.Online : X509RevocationMode.Offline;
            }
            else
            {
                // A null online skips revocation entirely, and the rerun below never happens.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            }
            //Using default timeout of 1 min
            chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
            //Using no verification flags
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
            //Using the current time for validation
            chain.ChainPolicy.VerificationTime = DateTime.Now;

            try
            {
                // X509Chain.Build takes an X509Certificate2, so the certificate is wrapped first.
                X509Certificate2 certificateToValidate = new X509Certificate2(certificate);
                if (!chain.Build(certificateToValidate))
                {
                    // Chain-level and per-element statuses are gathered together, so a flag can
                    // appear twice; only whether any remain after filtering matters.
                    var statuses = new List<X509ChainStatus>(chain.ChainStatus);
                    foreach (X509ChainElement chainElement in chain.ChainElements)
                    {
                        statuses.AddRange(chainElement.ChainElementStatus);
                    }
                    //Filter valid statuses
                    statuses = statuses.Where(error => error.Status != X509ChainStatusFlags.NoError && error.Status != X509ChainStatusFlags.NotTimeValid).ToList();

                    // Because NotTimeValid is filtered out, a chain whose only fault is an expired
                    // certificate leaves this list empty and stays valid.
                    if (statuses.Count > 0)
                    {
                        if (online.HasValue)
                        {
                            LOG.ErrorFormat("The chain of trust for the certificate is invalid. Revocation check was done {0}", online.Value ? "online" : "offline");
                        }
                        else
                        {
                            LOG.ErrorFormat("The chain of trust for the certificate is invalid. No revocation check was done");
                        }
                        statuses.ForEach(e => LOG.ErrorFormat("Certificate element status: [{0}]; Error message: [{1}]", e.Status, e.StatusInformation));
                        isValid = false;
                        // True only when every remaining status concerns missing revocation data.
                        // For example, [RevocationStatusUnknown, OfflineRevocation] gives true and
                        // triggers the offline rerun, while adding UntrustedRoot gives false and
                        // the result stays invalid.
                        revocationUnknown = statuses.All(e => e.Status == X509ChainStatusFlags.RevocationStatusUnknown || e.Status == X509ChainStatusFlags.OfflineRevocation);
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.ErrorFormat("Failed to build chain of trust for certificate", ex);
                // revocationUnknown stays false on this path, so an exception is never retried
                // offline.
                isValid = false;
            }
            //If CRL is not available, re-run check without online to validate the certificate
            if (revocationUnknown && online.HasValue && online.Value)
            {
                // Only an online check that failed for want of revocation data is rerun, so a
                // revocation or any other fault found online stands; the rerun passes false, which
                // ends the recursion.
                isValid = VerifyCertificate(certificate, false);
            }

            return isValid;
        }
    }
}
