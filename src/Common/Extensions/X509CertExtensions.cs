/*
 * Classifies an X509 certificate as VALID, INVALID or REVOKED by building its chain and reading
 * the chain status flags. Validate makes a single pass with online or offline revocation checking.
 * ValidateComplete runs an online pass first and an offline pass only when the online pass is
 * VALID. In both methods the ref parameter receives the chain status that was examined last.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Secure.Auth.Suite.Common.Models.Data;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace Secure.Auth.Suite.Common.Extensions
{
    public static class X509CertExtensions
    {
        /// <summary>
        /// Validates X509 certificate
        /// </summary>
        /// <param name="certificate">X509Certificate instance</param>
        /// <param name="chainStatus">X509 Certificate validation status</param>
        /// <param name="offline">Indicates whether validation should be done offline or include revocation check through internet</param>
        /// <returns></returns>
        public static CertificateStatus Validate(this X509Certificate2 certificate,
            ref X509ChainStatus chainStatus, bool offline = false)
        {
            // Revocation is checked for every certificate in the chain. Retrieval can wait up to
            // 1000 seconds, and validity is judged at the current local time.
            var x509Chain = new X509Chain
            {
                ChainPolicy =
                {
                    RevocationMode = offline ? X509RevocationMode.Offline : X509RevocationMode.Online,
                    RevocationFlag = X509RevocationFlag.EntireChain,
                    UrlRetrievalTimeout = TimeSpan.FromSeconds(1000),
                    VerificationTime = DateTime.Now
                }
            };

            // The bool returned by Build is not used. The verdict comes only from the ChainStatus
            // entries below.
            x509Chain.Build(certificate);

            // A chain that builds with no problems has no status entries, so the loop is skipped
            // and the result is VALID.
            foreach (var statusFlag in x509Chain.ChainStatus)
            {
                // The ref value is overwritten on each pass. When the loop skips every entry, it
                // holds the last skipped entry, and with no entries the caller's value is left as
                // it was.
                chainStatus = statusFlag;

                if (statusFlag.Status == X509ChainStatusFlags.Revoked)
                    return CertificateStatus.REVOKED;

                // Each entry is compared for equality with a single flag. An entry carrying a
                // combination of flags matches none of these tests and ends in the INVALID return
                // below.
                if (statusFlag.Status == X509ChainStatusFlags.NotTimeValid ||
                    statusFlag.Status == X509ChainStatusFlags.ExplicitDistrust)
                    return CertificateStatus.INVALID;

                if (statusFlag.Status == X509ChainStatusFlags.UntrustedRoot ||
                    statusFlag.Status == X509ChainStatusFlags.PartialChain)
                    return CertificateStatus.INVALID;

                // When revocation status cannot be found, that entry alone does not fail the
                // certificate. The loop moves on to the next entry.
                if (statusFlag.Status == X509ChainStatusFlags.OfflineRevocation ||
                    statusFlag.Status == X509ChainStatusFlags.RevocationStatusUnknown)
                    continue;

                // Any other flag, such as a bad signature, usage or constraint, fails the chain.
                return CertificateStatus.INVALID;
            }
            return CertificateStatus.VALID;
        }

        public static CertificateStatus ValidateComplete(this X509Certificate2 certificate,
            ref X509ChainStatus chainStatus)
        {
            // A REVOKED or INVALID result from the online pass is returned without running the
            // offline pass.
            var result = Validate(certificate, ref chainStatus);

            if (result == CertificateStatus.VALID)
            {
                // The offline pass overwrites both the result and chainStatus.
                result = Validate(certificate, ref chainStatus, true);
            }

            return result;
        }
    }
}
