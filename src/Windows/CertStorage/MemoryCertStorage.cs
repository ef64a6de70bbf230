/*
 * Holds one certificate and its RSA key in process memory so the program can request, import,
 * export and sign with them. The key is made on the first GenerateCSR and kept in _keyInternal. A
 * later Import either takes a PFX with its own private key or joins a bare certificate to that
 * earlier key, so the usual order is GenerateCSR, Import of the issued certificate, then Export or
 * SignCms. Install does nothing at this level, and SearchCertificate looks up the current user's
 * personal store by thumbprint.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using IRP.Common.Enumerator;
using Secure.Auth.Suite.Common.Interfaces;

namespace Secure.Auth.Suite.Windows.CertStorage;

public class MemoryCertStorage : ICertStorage
{
    /// <summary>
    /// The certificate that carries the private key; Import sets it once, and Export and SignCms
    /// read it.
    /// </summary>
    protected X509Certificate2 _certInternal;

    /// <summary>
    /// Key pair made by GenerateCSR or taken from an imported PFX; importing a certificate without
    /// a key needs this already set.
    /// </summary>
    protected RSACryptoServiceProvider _keyInternal;

    protected bool _inMemoryDefault = true;

    public virtual X509Certificate2 Cert => _certInternal;

    public virtual bool InMemory
    {
        get => _inMemoryDefault;
        set { _inMemoryDefault = true; }
    }

    public virtual byte[] Export(string passphrase)
    {
        // Both fields must be set, so Export works only after Import; a key made for a CSR is not
        // enough on its own.
        if (_certInternal == null || _keyInternal == null)
            throw new Exception("Export of certs/keys not allowed");

        // Writes a PFX holding the private key, protected by the passphrase.
        return _certInternal.Export(X509ContentType.Pfx, passphrase);
    }

    public virtual string GenerateCSR(X500DistinguishedName subjectName, int keyBits, string email, string upn,
        string generalName, X509NameType nameType, CertificateType certType)
    {
        // The key is made once; later calls reuse it and ignore keyBits, so every CSR from one
        // instance carries the same public key.
        if (_keyInternal == null) _keyInternal = new RSACryptoServiceProvider(keyBits);
        return GenerateCSR(subjectName, _keyInternal, email, upn, generalName, nameType, certType);
    }

    public string GenerateCSR(X500DistinguishedName subjectName, RSACryptoServiceProvider rsa, string email, string upn,
        string generalName, X509NameType nameType, CertificateType certificateType)
    {
        // The request is signed by rsa using SHA-256 with PKCS#1 v1.5 padding.
        var certRequest =
            new CertificateRequest(subjectName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

        X509KeyUsageExtension keyUsage = null;
        X509EnhancedKeyUsageExtension enhancedKeyUsage = null;
        var altNameBuilder = new SubjectAlternativeNameBuilder();

        // Each case picks a key usage marked critical, an extended key usage marked non-critical,
        // and the subject alternative names; a type with no case leaves both usages null and the
        // name builder empty.
        switch (certificateType)
        {
            case CertificateType.IdentityDecryption:
                keyUsage = new X509KeyUsageExtension(
                    X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, true);
                // EKU_OID_EMAIL is the secure email (email protection) purpose.
                enhancedKeyUsage = new X509EnhancedKeyUsageExtension(new OidCollection { new(Constants.EKU_OID_EMAIL) }, false);
                altNameBuilder.AddEmailAddress(email);
                // generalName, not upn, becomes the UPN here and in the two cases that follow;
                // only SmartCardLogon uses upn.
                altNameBuilder.AddUserPrincipalName(generalName);
                break;

            case CertificateType.IdentitySigning:
                keyUsage = new X509KeyUsageExtension(
                    X509KeyUsageFlags.NonRepudiation | X509KeyUsageFlags.DigitalSignature, true);
                enhancedKeyUsage = new X509EnhancedKeyUsageExtension(new OidCollection { new(Constants.EKU_OID_EMAIL) }, false);
                altNameBuilder.AddEmailAddress(email);
                altNameBuilder.AddUserPrincipalName(generalName);
                break;

            case CertificateType.AuthenticationServer:
                keyUsage = new X509KeyUsageExtension(X509KeyUsageFlags.KeyEncipherment, true);
                enhancedKeyUsage = new X509EnhancedKeyUsageExtension(new OidCollection { new(Constants.EKU_OID_EMAIL) }, false);
                altNameBuilder.AddEmailAddress(email);
                altNameBuilder.AddUserPrincipalName(generalName);
                break;

            case CertificateType.AccessClient:
                keyUsage = new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true);
                enhancedKeyUsage = new X509EnhancedKeyUsageExtension(new OidCollection
                {
                    new(Constants.EKU_OID_SCARDAUTH),
                    new(Constants.EKU_OID_CLIENTAUTH)
                }, false);
                altNameBuilder.AddEmailAddress(email);
                altNameBuilder.AddUserPrincipalName(generalName);
                break;

            case CertificateType.SmartCardLogon:
                keyUsage = new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true);
                enhancedKeyUsage = new X509EnhancedKeyUsageExtension(new OidCollection
                {
                    new(Constants.EKU_OID_SCARDAUTH),
                    new(Constants.EKU_OID_CLIENTAUTH)
                }, false);
                altNameBuilder.AddEmailAddress(email);
                altNameBuilder.AddUserPrincipalName(upn);
                // In this case generalName goes in as a DNS name, and upn supplies the UPN.
                altNameBuilder.AddDnsName(generalName);
                break;
        }

        // These null checks cover a type that matched no case, which adds neither usage extension.
        if (keyUsage != null) certRequest.CertificateExtensions.Add(keyUsage);
        if (enhancedKeyUsage != null) certRequest.CertificateExtensions.Add(enhancedKeyUsage);

        // The subject alternative name extension is added for every type and marked critical, even
        // when no name was added.
        certRequest.CertificateExtensions.Add(altNameBuilder.Build(true));
        // The key identifier is derived from the request's own public key.
        certRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(certRequest.PublicKey, false));

        // The DER request bytes go through ToPemEncodeBase64 to produce the returned text.
        return certRequest.CreateSigningRequest().ToPemEncodeBase64();
    }

    public virtual void Import(byte[] certBytes, string passphrase = "")
    {
        // The blob is parsed before the duplicate check, so a bad blob or passphrase throws first;
        // Exportable lets Export write the key out later.
        var cert = new X509Certificate2(certBytes, passphrase, X509KeyStorageFlags.Exportable);

        // Each instance holds one certificate, and a second Import throws.
        if (_certInternal != null)
            throw new Exception("Certificate already imported");

        if (cert.HasPrivateKey)
        {
            _certInternal = cert;
            // A key from the PFX replaces any key made for a CSR; the "as" cast gives null when
            // the key is not an RSACryptoServiceProvider.
            _keyInternal = cert.PrivateKey as RSACryptoServiceProvider;
        }
        else
        {
            if (_keyInternal == null)
                throw new InvalidOperationException("Generate a new key pair before re-associating certificate");

            // Only the public DER is re-read; CopyWithPrivateKey then binds the CSR key and throws
            // if it does not match the certificate's public key.
            var publicCert = new X509Certificate2(cert.RawData, "");
            publicCert = publicCert.CopyWithPrivateKey(_keyInternal);
            _certInternal = publicCert;
        }
    }

    /// <summary>
    /// No store is written at this level; OSCertStorage overrides this.
    /// </summary>
    public virtual void Install(string friendlyName, bool exportable = false)
    {
    }

    public virtual string SignCms(string inputData, X509Certificate2 extraCert)
    {
        // Signs with the imported certificate, so Import must come first.
        return SignCms(_certInternal, inputData, extraCert);
    }

    public string SignCms(X509Certificate2 signingCert, string inputData, X509Certificate2 extraCert)
    {
        return Extensions.SignCms(signingCert, inputData, extraCert);
    }

    public X509Certificate2 SearchCertificate(string thumbprint)
    {
        // The current user's personal store is opened read-only and closed before the result is
        // returned.
        var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);
        // validOnly is false, so expired or untrusted certificates also match.
        var certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
        store.Close();
        return certificates.OfType<X509Certificate2>().FirstOrDefault();
    }
}
