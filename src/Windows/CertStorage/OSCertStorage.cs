/*
 * Extends the in-memory storage with a mode switch. When InMemory is true, the key lives in a CSP
 * container with a random name and the base class paths are used. When it is false, a
 * non-exportable key is made in a named container of the Windows provider, and only a public copy
 * of the certificate is kept in _osCert. Install places the certificate in the current user's
 * personal store, first opening the key's container, or recreating it from a CSP blob through
 * CryptoAPI if it cannot be opened. It then re-reads the store to confirm the certificate has a
 * private key.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using IRP.Common.Enumerator;
using Secure.Auth.Suite.Windows.CertStorage.Interop;

namespace Secure.Auth.Suite.Windows.CertStorage;

public class OSCertStorage : MemoryCertStorage
{
    /// <summary>
    /// The provider name used for every container here and for CryptAcquireContext.
    /// </summary>
    private const string providerName = Constants.WINDOWSSTORE;

    /// <summary>
    /// Defaults to false, so unless it is set, keys go into the named provider's containers.
    /// </summary>
    protected bool _inMemory;

    /// <summary>
    /// A public-only copy of the certificate, replaced after Install by the store's own instance;
    /// Cert prefers it over _certInternal.
    /// </summary>
    protected X509Certificate2 _osCert;

    public override bool InMemory
    {
        get => _inMemory;
        set => _inMemory = value;
    }

    public override X509Certificate2 Cert => _osCert ?? _certInternal;

    public override byte[] Export(string passphrase)
    {
        // Keys made outside memory mode are non-exportable, so export is refused; in memory mode
        // the base class still requires an Import first.
        if (!InMemory)
            throw new InvalidOperationException("Export of certs/keys not allowed");

        return base.Export(passphrase);
    }

    public override string GenerateCSR(X500DistinguishedName subjectName, int keyBits, string email, string upn,
        string generalName, X509NameType nameType, CertificateType certType)
    {
        if (_keyInternal == null)
        {
            // A fresh GUID gives each key its own container instead of a shared default one.
            var cspParameters = new CspParameters { KeyContainerName = Guid.NewGuid().ToString() };
            // Outside memory mode, GenerateKeys puts the key in the named provider with export
            // disabled.
            _keyInternal = InMemory ? new RSACryptoServiceProvider(keyBits, cspParameters) : GenerateKeys(keyBits);
        }

        return GenerateCSR(subjectName, _keyInternal, email, upn, generalName, nameType, certType);
    }

    public override void Import(byte[] certBytes, string passphrase = "")
    {
        if (InMemory)
        {
            base.Import(certBytes, passphrase);
            // The key stays with _certInternal, while _osCert gets a public-only copy.
            _osCert = new X509Certificate2(_certInternal.RawData);
        }
        else
        {
            var cert = new X509Certificate2(certBytes, passphrase, X509KeyStorageFlags.Exportable);

            if (cert.HasPrivateKey)
            {
                // Only the public part is kept here; the PFX key replaces any CSR key in
                // _keyInternal.
                _osCert = new X509Certificate2(cert.RawData, "");
                _keyInternal = cert.PrivateKey as RSACryptoServiceProvider;
            }
            else
            {
                if (_keyInternal == null)
                    throw new InvalidOperationException("Generate a new key pair before re-associating certificate");

                // The certificate and _keyInternal are joined only later, when Install sets
                // PrivateKey.
                _osCert = new X509Certificate2(cert.RawData);
            }
        }
    }

    public override void Install(string friendlyName, bool exportable = false)
    {
        // Both fields are set only after GenerateCSR or Import has run.
        if (_osCert == null || _keyInternal == null)
            throw new InvalidOperationException("Cert invalid");

        if (InMemory)
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);

            _certInternal.FriendlyName = friendlyName;

            // Round-trips through a PFX with PersistKeySet so the key is written to a persisted
            // container when the certificate is added to the store.
            var cert = new X509Certificate2(Export(string.Empty), string.Empty,
                X509KeyStorageFlags.PersistKeySet);

            cert.FriendlyName = friendlyName;
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            store.Close();
        }
        else
        {
            // Uses the key's own container name so the stored certificate points at the same
            // container.
            var containerName = _keyInternal.CspKeyContainerInfo.KeyContainerName;
            var provider = GetKeyContainer(containerName, true);

            if (provider != null)
            {
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);

                // Links the certificate to the container key before it is stored.
                _osCert.PrivateKey = provider;
                _osCert.FriendlyName = friendlyName;

                store.Open(OpenFlags.ReadWrite);
                store.Add(_osCert);
                store.Close();
            }
        }

        // Confirms by thumbprint that the store now holds the certificate with a private key; if
        // nothing was added, this throws.
        var osCert = SearchCertificate(_osCert.Thumbprint);
        if (osCert == null || !osCert.HasPrivateKey)
            throw new Exception("Failed to install certificate to key store");

        // From here on, Cert returns the instance read back from the store.
        _osCert = osCert;
    }

    /// <summary>
    /// In memory the key is bound to the imported certificate, not to the public copy.
    /// </summary>
    public override string SignCms(string inputData, X509Certificate2 extraCert)
    {
        return SignCms(InMemory ? _certInternal : _osCert, inputData, extraCert);
    }

    private RSACryptoServiceProvider GenerateKeys(int keyBits)
    {
        var keyContainerName = Guid.NewGuid().ToString();
        var cspParameters = new CspParameters();
        cspParameters.ProviderName = providerName;
        cspParameters.KeyContainerName = keyContainerName;
        // PROV_RSA_AES matches the type used when the container is created in ImportKeyContainer.
        cspParameters.ProviderType = Constants.PROV_RSA_AES;
        // The key cannot be exported out of this container.
        cspParameters.Flags = CspProviderFlags.UseNonExportableKey;
        return new RSACryptoServiceProvider(keyBits, cspParameters);
    }

    private RSACryptoServiceProvider GetKeyContainer(string containerName, bool create = false)
    {
        var cspParameters = new CspParameters
        {
            ProviderName = providerName,
            ProviderType = Constants.PROV_RSA_AES,
            Flags = CspProviderFlags.UseExistingKey,
            KeyContainerName = containerName
        };

        // UseExistingKey makes this succeed only if the container already exists.
        try
        {
            return new RSACryptoServiceProvider(cspParameters);
        }
        catch (Exception ex)
        {
            // With create set, the key is exported as a private CSP blob, imported into a new
            // container of that name, and opened again with create false, so a second failure
            // throws.
            if (create)
            {
                var keyBlob = _keyInternal.ExportCspBlob(true);
                ImportKeyContainer(containerName, keyBlob);
                return GetKeyContainer(containerName);
            }

            throw ex;
        }
    }

    private void ImportKeyContainer(string containerName, byte[] keyBlob)
    {
        var hCryptProv = IntPtr.Zero;

        // CRYPT_NEWKEYSET makes the call fail if a container with this name already exists.
        if (!CryptoAPI.CryptAcquireContext(ref hCryptProv, containerName, providerName,
                CryptoAPI.ProviderType.PROV_RSA_AES, CryptoAPI.ContextFlags.CRYPT_NEWKEYSET))
        {
            var exception = new Win32Exception();
            throw new Exception("Failed to acquire key container. Error: 0x" + exception.NativeErrorCode.ToString("X8") +
                                "\n\tDescription: " + exception.Message);
        }

        var hImpKey = IntPtr.Zero;
        // The blob is imported with no wrapping key and no flags.
        if (!CryptoAPI.CryptImportKey(hCryptProv, keyBlob, (uint)keyBlob.Length, IntPtr.Zero, 0u, ref hImpKey))
        {
            var exception = new Win32Exception();
            throw new Exception("Failed to import key. Error: 0x" + exception.NativeErrorCode.ToString("X8") +
                                " \n\tDescription: " + exception.Message);
        }

        // Releases the provider handle; the imported key remains in the named container.
        CryptoAPI.CryptReleaseContext(hCryptProv, 0u);
    }
}
