/*
 * Checks the certificate extension methods and status helpers against certificates issued by the
 * per-test CA from TestCertificates. One test reads subject, issuer and alternative-name fields
 * and round-trips the DER through PEM. Two tests drive ValidateComplete with the CA trusted, with
 * the CA untrusted, and with a corrupted signature. The last test also pins the EnumMapping
 * lookups that turn node states and certificate validity into device and certificate states.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using IRP.Common.Enumerator;
using Secure.Auth.Suite.Common.Extensions;
using Secure.Auth.Suite.Common.Models.Data;
using Secure.Auth.Suite.Windows.Models;
using Secure.Auth.Suite.Windows.Utilities;
using Xunit;

namespace Secure.Auth.Suite.Tests
{
    public class CertificateTests
    {
        [Fact]
        public void CertificateDetails_ReadSubjectIssuerAndAlternativeNames_AndRoundTripPem()
        {
            using (var ca = new TestCertificates())
            using (var key = RSA.Create(2048))
            {
                // Each subject attribute has a matching getter below; E carries the e-mail
                // address.
                var request = new CertificateRequest(
                    new X500DistinguishedName("CN=Alice Example, E=alice@example.com, O=Example Ltd, OU=Engineering, L=London, C=GB"),
                    key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // The alternative names hold one DNS name, one e-mail address and one UPN, and
                // each is read back by its own getter.
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName("device.example.com");
                names.AddEmailAddress("alice@example.com");
                names.AddUserPrincipalName("alice@corp.example.com");
                request.CertificateExtensions.Add(names.Build());

                using (var certificate = ca.Issue(request))
                {
                    Assert.Equal("Alice Example", certificate.CommonName());
                    Assert.Equal("alice@example.com", certificate.Email());
                    Assert.Equal("Example Ltd", certificate.Organization());
                    Assert.Equal("Engineering", certificate.OrganizationUnit());
                    Assert.Equal("London", certificate.Locality());
                    Assert.Equal("GB", certificate.Country());
                    // Passing true reads the issuer instead of the subject, so these values come
                    // from the CA subject set in TestCertificates.
                    Assert.Equal("Test CA", certificate.CommonName(true));
                    Assert.Equal("Issuer Org", certificate.Organization(true));
                    Assert.Equal("DE", certificate.Country(true));
                    // The CA subject has no OU attribute, and a missing field comes back as an
                    // empty string, not null.
                    Assert.Equal(string.Empty, certificate.OrganizationUnit(true));
                    Assert.Equal("device.example.com", certificate.DNSName());
                    Assert.Equal("alice@example.com", certificate.RFC822Name());
                    Assert.Equal("alice@corp.example.com", certificate.UPN());

                    // The DER bytes are wrapped as PEM under the certificate header, unwrapped
                    // back to identical bytes, and parsed again to the same thumbprint.
                    var pem = certificate.RawData.DerToPem(PemHeader.Certificate);
                    Assert.StartsWith("-----BEGIN CERTIFICATE-----", pem);
                    Assert.Equal(certificate.RawData, pem.PemToDer(PemHeader.Certificate));
                    Assert.Equal(certificate.Thumbprint, pem.ParseCertificate().Thumbprint);
                }
            }
        }

        [Fact]
        public void CertificateStatus_TrustedChainIsValid_UnlessItsSignatureIsBroken()
        {
            using (var ca = new TestCertificates())
            using (var key = RSA.Create(2048))
            using (var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                // The CA is added to the current user's Root store so the chain can end at a
                // trusted root; the finally block removes it again even when an assertion fails.
                root.Open(OpenFlags.ReadWrite);
                root.Add(ca.Ca);
                try
                {
                    using (var certificate = ca.Issue(new CertificateRequest("CN=Device", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)))
                    {
                        // ValidateComplete takes the chain status by reference, but its contents
                        // are not checked here.
                        X509ChainStatus chainStatus = default;
                        Assert.Equal(CertificateStatus.VALID, certificate.ValidateComplete(ref chainStatus));

                        // The last byte of a DER certificate belongs to its signature value.
                        // Flipping its bits leaves a parseable certificate whose signature no
                        // longer verifies, so the status is INVALID even though the CA is trusted.
                        var forged = certificate.RawData;
                        forged[forged.Length - 1] ^= 0xFF;
                        using (var forgedCertificate = X509CertificateLoader.LoadCertificate(forged))
                        {
                            Assert.Equal(CertificateStatus.INVALID, forgedCertificate.ValidateComplete(ref chainStatus));
                        }
                    }
                }
                finally
                {
                    root.Remove(ca.Ca);
                }
            }
        }

        [Fact]
        public void CertificateStatus_UnbuildableChainIsInvalid_AndStatesMapToDeviceStates()
        {
            using (var ca = new TestCertificates())
            using (var key = RSA.Create(2048))
            using (var certificate = ca.Issue(new CertificateRequest("CN=Device", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)))
            {
                X509ChainStatus chainStatus = default;
                // Here the CA is in no trust store, so the chain cannot end at a trusted root and
                // the result is INVALID.
                Assert.Equal(CertificateStatus.INVALID, certificate.ValidateComplete(ref chainStatus));
            }

            // GetDevice reads node states, SyncDevice reads the certificate's validity.
            Assert.Equal(DeviceStatus.PENDING, EnumMapping.ToDeviceStatus[NodeStatus.PENDING]);
            Assert.Equal(DeviceStatus.APPROVED, EnumMapping.ToDeviceStatus[NodeStatus.APPROVED]);
            Assert.Equal(DeviceStatus.REJECTED, EnumMapping.ToDeviceStatus[NodeStatus.REJECTED]);
            Assert.Equal(DeviceStatus.ACTIVE, EnumMapping.ToDeviceStatus[NodeStatus.ACTIVE]);
            Assert.Equal(DeviceStatus.BLOCKED, EnumMapping.ToDeviceStatus[NodeStatus.BLOCKED]);
            // Certificate validity goes through the same ToDeviceStatus lookup, and a valid
            // certificate means an active device.
            Assert.Equal(DeviceStatus.ACTIVE, EnumMapping.ToDeviceStatus[CertificateValidity.VALID]);
            Assert.Equal(DeviceStatus.EXPIRING, EnumMapping.ToDeviceStatus[CertificateValidity.EXPIRING]);
            Assert.Equal(DeviceStatus.EXPIRED, EnumMapping.ToDeviceStatus[CertificateValidity.EXPIRED]);
            // A revoked certificate maps the device back to APPROVED, and INVALID has no device
            // state at all, so the lookup gives null.
            Assert.Equal(DeviceStatus.APPROVED, EnumMapping.ToDeviceStatus[CertificateValidity.REVOKED]);
            Assert.Null(EnumMapping.ToDeviceStatus[CertificateValidity.INVALID]);
            // ToCertificateStatus keeps REVOKED but has no certificate status for EXPIRING.
            Assert.Equal(CertificateStatus.REVOKED, EnumMapping.ToCertificateStatus[CertificateValidity.REVOKED]);
            Assert.Null(EnumMapping.ToCertificateStatus[CertificateValidity.EXPIRING]);
        }
    }
}
