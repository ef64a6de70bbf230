/*
 * Builds a self-signed CA on construction and signs certificate requests with it, given either as
 * PEM text or as a CertificateRequest. Issued certificates carry no private key, so tests attach
 * one themselves or rely on a storage that made the key. Dispose releases the CA certificate.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Secure.Auth.Suite.Tests
{
    /// <summary>
    /// A CA made for each test, which issues certificates from PEM requests as the IRP server does.
    /// </summary>
    internal sealed class TestCertificates : IDisposable
    {
        public X509Certificate2 Ca { get; }

        public TestCertificates(string caSubject = "CN=Test CA, O=Issuer Org, C=DE")
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest(caSubject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // Marks the certificate as a CA with no path-length limit, in a critical
                // extension, so chain building accepts it as an issuer.
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                Ca = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            }
        }

        public X509Certificate2 Issue(string csrPem)
        {
            var request = CertificateRequest.LoadSigningRequestPem(csrPem, HashAlgorithmName.SHA256,
                CertificateRequestLoadOptions.UnsafeLoadCertificateExtensions, RSASignaturePadding.Pkcs1);
            return Issue(request);
        }

        public X509Certificate2 Issue(CertificateRequest request)
        {
            // Each issued certificate is valid from five minutes ago for 30 days and has a random
            // 8-byte serial.
            return request.Create(Ca, DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(30), RandomNumberGenerator.GetBytes(8));
        }

        public void Dispose()
        {
            Ca.Dispose();
        }
    }
}
