/*
 * Constants for building certificate requests: short attribute names for distinguished names, a
 * default RSA key size, extended key usage OIDs and provider type codes. The OID and provider type
 * values repeat those in the public Windows CertStorage Constants class, so changing one set does
 * not change the other.
 */
using System.Security;
using System.Security.Claims;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using IRP.Common.Enumerator;
using System.Windows;
using Secure.Auth.Suite.Windows.CertStorage.Interop;
using Secure.Auth.Suite.Common.Extensions;

namespace Secure.Auth.Suite.Common.Utils
{
    internal static class CertificateConstants
    {
        /// <summary>
        /// Standard X.500 short names; for example "CN=host1, OU=Lab" builds a subject with a
        /// common name and an organizational unit.
        /// </summary>
        internal const string COMMONNAME = "CN";
        internal const string LOCALITY = "L";
        internal const string STATEORPROVINCE = "ST";
        internal const string COUNTRY = "C";
        internal const string EMAIL = "E";
        internal const string USERID = "UID";
        internal const string ORGANIZATION = "O";
        internal const string ORGANIZATIONUNIT = "OU";

        internal const int KEY_BITS = 2048;
        internal const string DEVAUTHPROFILE = "Device Authentication";
        /// <summary>
        /// serverAuth, clientAuth and emailProtection from the PKIX key purpose arc, followed by
        /// Microsoft's smart card logon usage.
        /// </summary>
        internal const string EKU_OID_SERVERAUTH = "1.3.6.1.5.5.7.3.1";
        internal const string EKU_OID_CLIENTAUTH = "1.3.6.1.5.5.7.3.2";
        internal const string EKU_OID_EMAIL = "1.3.6.1.5.5.7.3.4";
        internal const string EKU_OID_SCARDAUTH = "1.3.6.1.4.1.311.20.2.2";
        internal const string P7_OID_TRANSACTIONID = "2.16.840.1.113733.1.9.7";

        /// <summary>
        /// Same codes as CryptoAPI.ProviderType.PROV_RSA_FULL and PROV_RSA_AES.
        /// </summary>
        internal const int PROV_RSA_FULL = 1;
        internal const int PROV_RSA_AES = 24;

        internal const string KEYWORD_IDEVID = "_mDevice";
        internal const string KEYWORD_LDEVID = "_device";
    }
}
