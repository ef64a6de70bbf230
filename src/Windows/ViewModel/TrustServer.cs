/*
 * Judges server trust by whether an X509 chain builds for the certificate under default chain
 * policy; a null certificate is never trusted.
 */
using IRP.Common.Interface;
using System.Security.Cryptography.X509Certificates;

namespace Secure.Auth.Suite.Windows.ViewModel
{
    public class TrustServer : ITrustValidation
    {
        public bool ValidateTrust(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return false;
            }

            using (X509Chain chain = new X509Chain())
            {
                return chain.Build(cert);
            }
        }
    }
}
