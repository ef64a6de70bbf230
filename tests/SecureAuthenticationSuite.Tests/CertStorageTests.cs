/*
 * Exercises the certificate storages through ICertStorage. A storage generates a PEM signing
 * request, the per-test CA from TestCertificates issues a certificate for it, and the storage then
 * imports, exports and signs CMS data with that certificate. A certificate issued from a request
 * carries no private key, so an import only succeeds on the same storage instance that produced
 * the request, and the tests keep that order. Other tests parse the request to check which
 * extensions each certificate type puts into it, load a password-protected PFX into the
 * Windows-backed storages, and check the errors raised when calls come out of order.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using IRP.Common.Enumerator;
using Secure.Auth.Suite.Common.Extensions;
using Secure.Auth.Suite.Common.Interfaces;
using Secure.Auth.Suite.Windows.CertStorage;
using Xunit;

namespace Secure.Auth.Suite.Tests
{
    public class CertStorageTests
    {
        private const string DEVICE_NAME = "4C4C4544-0042.Latitude7420._device.example.com";

        /// <summary>
        /// The request that DeviceViewModel.ActivateDevice makes for a device profile.
        /// </summary>
        private static string GenerateDeviceCsr(ICertStorage storage, CertificateType certificateType = CertificateType.DEV_AUTH)
        {
            // Every argument but the certificate type is fixed, so callers vary only the type. The
            // request uses a 2048-bit key and passes the e-mail, the UPN and DEVICE_NAME as a
            // DNS-type general name; how the storage places these names depends on the type, as
            // the theory below shows.
            return storage.GenerateCSR(subjectName: new X500DistinguishedName("CN=Alice Example, O=Example Ltd"),
                                       keyBits: 2048,
                                       email: "alice@example.com",
                                       upn: "alice@corp.example.com",
                                       generalName: DEVICE_NAME,
                                       nameType: X509NameType.DnsName,
                                       certificateType: certificateType);
        }

        [Fact]
        public void DeviceActivation_IssuedCertificatePairsWithGeneratedKey_ExportsAndSigns()
        {
            // The CA lives for the whole test so that its certificate can be passed to SignCms and
            // then found again in the signed message.
            using (var ca = new TestCertificates())
            {
                ICertStorage storage = new MemoryCertStorage();
                // Generating the request also creates the key pair inside this storage, and the
                // later Import depends on that key.
                var csr = GenerateDeviceCsr(storage);
                Assert.StartsWith("-----BEGIN CERTIFICATE REQUEST-----", csr);

                // Issue returns a certificate without a private key; the storage has to join it to
                // the key it made for the request.
                using (var issued = ca.Issue(csr))
                {
                    // Only the DER bytes are imported, with an empty password. HasPrivateKey and
                    // the matching thumbprint then show that the storage found its own pending key
                    // for this certificate.
                    storage.Import(issued.RawData, "");

                    Assert.True(storage.Cert.HasPrivateKey);
                    Assert.Equal(issued.Thumbprint, storage.Cert.Thumbprint);
                    Assert.Equal("Alice Example", storage.Cert.CommonName());

                    // Export with a password yields PKCS#12 bytes that the platform loader reopens
                    // with the same password, and the private key travels with them.
                    using (var exported = X509CertificateLoader.LoadPkcs12(storage.Export("secret"), "secret"))
                    {
                        Assert.True(exported.HasPrivateKey);
                        Assert.Equal(issued.Thumbprint, exported.Thumbprint);
                    }

                    var signed = new SignedCms();
                    // SignCms returns base64 text, so it is decoded to bytes before SignedCms
                    // parses it.
                    signed.Decode(Convert.FromBase64String(storage.SignCms("device payload", ca.Ca)));
                    // Passing true verifies only the signature, not the signer's chain, so the
                    // test CA need not be trusted on the machine.
                    signed.CheckSignature(true);
                    // The payload is embedded in the message, which is why it can be read back
                    // from ContentInfo.
                    Assert.Equal("device payload", Encoding.UTF8.GetString(signed.ContentInfo.Content));
                    Assert.Equal(issued.Thumbprint, signed.SignerInfos[0].Certificate.Thumbprint);
                    // The CA certificate handed to SignCms must appear in the message's
                    // certificate set next to the signer.
                    Assert.Contains(signed.Certificates.Cast<X509Certificate2>(), c => c.Thumbprint == ca.Ca.Thumbprint);
                }
            }
        }

        /// <summary>
        /// For the first four types DEVICE_NAME is expected back as the UPN and no DNS name
        /// appears. For SmartCardLogon the upn argument becomes the UPN and DEVICE_NAME becomes the
        /// DNS name. Extended usages are compared as OID values joined by single spaces, in the
        /// order the request lists them.
        /// </summary>
        [Theory]
        [InlineData(CertificateType.IdentityDecryption, X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, "1.3.6.1.5.5.7.3.4", DEVICE_NAME, "")]
        [InlineData(CertificateType.IdentitySigning, X509KeyUsageFlags.NonRepudiation | X509KeyUsageFlags.DigitalSignature, "1.3.6.1.5.5.7.3.4", DEVICE_NAME, "")]
        [InlineData(CertificateType.AuthenticationServer, X509KeyUsageFlags.KeyEncipherment, "1.3.6.1.5.5.7.3.4", DEVICE_NAME, "")]
        [InlineData(CertificateType.AccessClient, X509KeyUsageFlags.DigitalSignature, "1.3.6.1.4.1.311.20.2.2 1.3.6.1.5.5.7.3.2", DEVICE_NAME, "")]
        [InlineData(CertificateType.SmartCardLogon, X509KeyUsageFlags.DigitalSignature, "1.3.6.1.4.1.311.20.2.2 1.3.6.1.5.5.7.3.2", "alice@corp.example.com", DEVICE_NAME)]
        public void Csr_CarriesKeyUsageAndNamesOfItsCertificateType(CertificateType certificateType, X509KeyUsageFlags keyUsage,
            string extendedKeyUsages, string upn, string dnsName)
        {
            // This load option copies the request's extensions into CertificateExtensions, and
            // both the assertions below and TestCertificates.Issue rely on that; without it the
            // collection would stay empty.
            var request = CertificateRequest.LoadSigningRequestPem(GenerateDeviceCsr(new MemoryCertStorage(), certificateType),
                HashAlgorithmName.SHA256, CertificateRequestLoadOptions.UnsafeLoadCertificateExtensions, RSASignaturePadding.Pkcs1);

            var usage = request.CertificateExtensions.OfType<X509KeyUsageExtension>().Single();
            // Single fails the test unless exactly one key usage extension exists, and that
            // extension must be marked critical.
            Assert.True(usage.Critical);
            Assert.Equal(keyUsage, usage.KeyUsages);
            Assert.Equal(extendedKeyUsages, string.Join(" ", request.CertificateExtensions.OfType<X509EnhancedKeyUsageExtension>()
                .Single().EnhancedKeyUsages.Cast<Oid>().Select(o => o.Value)));

            // Issuing the request lets the alternative names be read through the shared extension
            // methods instead of parsing the raw extension by hand.
            using (var ca = new TestCertificates())
            using (var issued = ca.Issue(request))
            {
                // The e-mail address is expected for every certificate type.
                Assert.Equal("alice@example.com", issued.RFC822Name());
                Assert.Equal(upn, issued.UPN());
                Assert.Equal(dnsName, issued.DNSName());
            }
        }

        [Fact]
        public void Csr_ForDeviceProfile_CarriesNoUsageAndAnEmptyAlternativeName()
        {
            // Called with the default type, DEV_AUTH.
            var request = CertificateRequest.LoadSigningRequestPem(GenerateDeviceCsr(new MemoryCertStorage()),
                HashAlgorithmName.SHA256, CertificateRequestLoadOptions.UnsafeLoadCertificateExtensions, RSASignaturePadding.Pkcs1);

            Assert.Empty(request.CertificateExtensions.OfType<X509KeyUsageExtension>());
            Assert.Empty(request.CertificateExtensions.OfType<X509EnhancedKeyUsageExtension>());
            // The subject alternative name is still present and critical, but its value is a DER
            // SEQUENCE of length zero, the two bytes checked below.
            var alternativeName = request.CertificateExtensions.Single(e => e.Oid.Value == "2.5.29.17");
            Assert.True(alternativeName.Critical);
            Assert.Equal(new byte[] { 0x30, 0x00 }, alternativeName.RawData);
            // Exactly one subject key identifier extension is expected.
            Assert.Single(request.CertificateExtensions.OfType<X509SubjectKeyIdentifierExtension>());
        }

        [Fact]
        public void InMemoryStorage_ImportsProtectedPfx_AndSignsBeforeInstall()
        {
            using (var ca = new TestCertificates())
            using (var key = RSA.Create(2048))
            using (var issued = ca.Issue(new CertificateRequest("CN=Alice Example", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)))
            using (var withKey = issued.CopyWithPrivateKey(key))
            {
                var pfx = withKey.Export(X509ContentType.Pfx, "secret");
                // Both Windows-backed storages go through the same steps, with InMemory set before
                // Import.
                foreach (var storage in new ICertStorage[] { new OSCertStorage(), new CSPCertStorage() })
                {
                    storage.InMemory = true;
                    // The import password must match the one used for the PFX export.
                    storage.Import(pfx, "secret");

                    var signed = new SignedCms();
                    signed.Decode(Convert.FromBase64String(storage.SignCms("device payload", ca.Ca)));
                    signed.CheckSignature(true);
                    Assert.Equal(issued.Thumbprint, signed.SignerInfos[0].Certificate.Thumbprint);
                }
            }
        }

        [Fact]
        public void Storage_RefusesImportsAndExportsOutOfOrder()
        {
            using (var ca = new TestCertificates())
            {
                // Exporting from a fresh storage that holds no certificate must throw; any
                // exception type is accepted.
                Assert.ThrowsAny<Exception>(() => new MemoryCertStorage().Export(""));

                var withoutKey = new MemoryCertStorage();
                using (var key = RSA.Create(2048))
                using (var bare = ca.Issue(new CertificateRequest("CN=Other", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)))
                {
                    // This storage never generated a request and so has no key to pair with;
                    // importing a bare certificate into it throws InvalidOperationException.
                    Assert.Throws<InvalidOperationException>(() => withoutKey.Import(bare.RawData, ""));
                }

                var storage = new MemoryCertStorage();
                using (var issued = ca.Issue(GenerateDeviceCsr(storage)))
                {
                    storage.Import(issued.RawData, "");
                    // A second import of the same certificate into the same storage is refused,
                    // and the message text is checked exactly.
                    var second = Assert.ThrowsAny<Exception>(() => storage.Import(issued.RawData, ""));
                    Assert.Equal("Certificate already imported", second.Message);
                }
            }
        }
    }
}
