/*
 * Public provider names, extended key usage OIDs and provider type codes for certificate storage;
 * the OID and type values match the internal CertificateConstants.
 */
namespace Secure.Auth.Suite.Windows.CertStorage
{
    public static class Constants
    {
        #region Constant

        /// <summary>
        /// Names of Windows cryptographic service providers: the enhanced RSA and AES software
        /// provider and the smart card base provider.
        /// </summary>
        public const string WINDOWSSTORE = "Microsoft Enhanced RSA and AES Cryptographic Provider";
        public const string SMARTCARDSTORE = "Microsoft Base Smart Card Crypto Provider";

        public const string EKU_OID_SERVERAUTH = "1.3.6.1.5.5.7.3.1";
        public const string EKU_OID_CLIENTAUTH = "1.3.6.1.5.5.7.3.2";
        public const string EKU_OID_EMAIL = "1.3.6.1.5.5.7.3.4";
        public const string EKU_OID_SCARDAUTH = "1.3.6.1.4.1.311.20.2.2";
        public const string P7_OID_TRANSACTIONID = "2.16.840.1.113733.1.9.7";

        public const int PROV_RSA_FULL = 1;
        public const int PROV_RSA_AES = 24;
        #endregion
    }

}
