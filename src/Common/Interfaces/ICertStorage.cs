/*
 * Defines a certificate store built around one current certificate. It builds a certificate
 * signing request, imports and exports certificate bytes with a passphrase, installs the
 * certificate under a friendly name, and signs data as CMS.
 */
using IRP.Common.Enumerator;
using System.Security.Cryptography.X509Certificates;

namespace Secure.Auth.Suite.Common.Interfaces
{
    public interface ICertStorage
    {
        X509Certificate2 Cert { get; }
        bool InMemory { get; set; }
        string GenerateCSR(X500DistinguishedName subjectName, int keyBits, string email, string upn, string generalName, X509NameType nameType, CertificateType certificateType);
        void Import(byte[] certBytes, string passphrase = "");
        byte[] Export(string passphrase);
        void Install(string friendlyName, bool exportable = false);
        string SignCms(string inputData, X509Certificate2 extraCert);
    }
}
