/*
 * P/Invoke declarations for the legacy CryptoAPI in advapi32, with the numeric enums these calls
 * take. The usual order is: acquire a provider context for a key container, get a key handle with
 * CryptGetUserKey or CryptImportKey, read or set provider and key properties, then destroy the key
 * handle and release the context. Handles are plain IntPtr values, so callers own their release.
 * Every import sets SetLastError, so after a false return Marshal.GetLastWin32Error gives the
 * failure code.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Secure.Auth.Suite.Windows.CertStorage.Interop
{
    // PCW Based Interop calls to advapi32.dll
    // https://docs.microsoft.com/en-us/windows/win32/api/wincrypt/

    internal  class CryptoAPI
    {
        #region CryptGetProvParam
        //BOOL CryptGetProvParam(
        //          HCRYPTPROV hProv,
        //          DWORD dwParam,
        //          BYTE * pbData,
        //          DWORD*pdwDataLen,
        //          DWORD dwFlags
        //);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CryptAcquireContext(
            ref IntPtr hProv,
            string pszContainer,
            string pszProvider,
            ProviderType dwProvType,
            ContextFlags dwFlags);

        /// <summary>
        /// Ansi, because string parameters such as PP_CONTAINER come back as null-terminated ANSI
        /// text. pdwDataLen carries the buffer size in and the written length out; a buffer that is
        /// too small makes the call fail with ERROR_MORE_DATA.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern bool CryptGetProvParam(
            IntPtr hProv,
            ProviderParamType dwParam,
            StringBuilder pbData,
            ref uint pdwDataLen,
            uint dwFlags);
        #endregion

        /// <summary>
        /// dwDataLen must equal the BLOB length, and hPubKey is IntPtr.Zero for an unencrypted
        /// BLOB. The returned key handle must later be passed to CryptDestroyKey.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CryptImportKey(
            IntPtr hProv,
            Byte[] pbKeyData,
            uint dwDataLen,
            IntPtr hPubKey,
            uint dwFlags,
            ref IntPtr hKey);


        /// <summary>
        /// The layout of pbData depends on dwParam; for KP_CERTIFICATE it is a DER-encoded
        /// certificate, which smart card providers write into the key container.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CryptSetKeyParam(
            IntPtr hKey,
            KeyParameter dwParam,
            Byte[] pbData,
            uint dwFlags);

        /// <summary>
        /// Frees only the handle; the key stays in its container.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CryptDestroyKey(IntPtr phKey);


        /// <summary>
        /// dwFlags is reserved and must be zero; the context handle is invalid afterwards.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CryptReleaseContext(
            IntPtr hProv,
            uint dwFlags);

        /// <summary>
        /// dwKey selects the key pair: 1 for AT_KEYEXCHANGE or 2 for AT_SIGNATURE. The call fails
        /// if the container holds no such key.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CryptGetUserKey(
            IntPtr hProv,
            uint dwKey,
            ref IntPtr hKey);

        #region Enumerations
        #region ProviderType
        /// <summary>
        /// The numbering skips 7 to 11 and 19. The enhanced RSA and AES provider is type 24 and the
        /// smart card base provider is type 1.
        /// </summary>
        public enum ProviderType : uint
        {
            PROV_RSA_FULL = 1,
            PROV_RSA_SIG = 2,
            PROV_DSS = 3,
            PROV_FORTEZZA = 4,
            PROV_MS_EXCHANGE = 5,
            PROV_SSL = 6,
            PROV_RSA_SCHANNEL = 12,
            PROV_DSS_DH = 13,
            PROV_EC_ECDSA_SIG = 14,
            PROV_EC_ECNRA_SIG = 15,
            PROV_EC_ECDSA_FULL = 16,
            PROV_EC_ECNRA_FULL = 17,
            PROV_DH_SCHANNEL = 18,
            PROV_SPYRUS_LYNKS = 20,
            PROV_RNG = 21,
            PROV_INTEL_SEC = 22,
            PROV_REPLACE_OWF = 23,
            PROV_RSA_AES = 24
        }
        #endregion

        #region ProviderParamType
        public enum ProviderParamType : uint  //DWORD
        {
            /// <summary>
            /// PP_CLIENT_HWND and PP_ENUMALGS share the value 1, one being a set parameter and the
            /// other a get parameter; ToString on 1 may return either name.
            /// </summary>
            PP_CLIENT_HWND = 1,
            PP_ENUMALGS = 1,
            /// <summary>
            /// Enumerating parameters take CRYPT_FIRST in dwFlags on the first call and CRYPT_NEXT
            /// after that, until the call fails with ERROR_NO_MORE_ITEMS.
            /// </summary>
            PP_ENUMCONTAINERS = 2,
            PP_IMPTYPE = 3,
            PP_NAME = 4,
            PP_VERSION = 5,

            PP_CONTAINER = 6,
            PP_CHANGE_PASSWORD = 7,

            PP_KEYSET_SEC_DESCR = 8,   // get/set security descriptor of keyset

            PP_CERTCHAIN = 9,     // for retrieving certificates from tokens
            PP_KEY_TYPE_SUBTYPE = 10,
            PP_CONTEXT_INFO = 11,
            PP_KEYEXCHANGE_KEYSIZE = 12,
            PP_SIGNATURE_KEYSIZE = 13,
            PP_KEYEXCHANGE_ALG = 14,
            PP_SIGNATURE_ALG = 15,
            PP_PROVTYPE = 16,
            PP_KEYSTORAGE = 17,
            PP_APPLI_CERT = 18,
            PP_SYM_KEYSIZE = 19,
            PP_SESSION_KEYSIZE = 20,
            PP_UI_PROMPT = 21,
            PP_ENUMALGS_EX = 22,
            PP_DELETEKEY = 24,
            PP_ENUMMANDROOTS = 25,
            PP_ENUMELECTROOTS = 26,
            PP_KEYSET_TYPE = 27,
            PP_ADMIN_PIN = 31,
            PP_KEYEXCHANGE_PIN = 32,
            PP_SIGNATURE_PIN = 33,
            PP_SIG_KEYSIZE_INC = 34,
            PP_KEYX_KEYSIZE_INC = 35,
            PP_UNIQUE_CONTAINER = 36,
            PP_SGC_INFO = 37,
            PP_USE_HARDWARE_RNG = 38,
            PP_KEYSPEC = 39,
            PP_ENUMEX_SIGNING_PROT = 40,
            PP_CRYPT_COUNT_KEY_USE = 41
        }
        #endregion

        #region ContextFlags
        /// <summary>
        /// Bit flags combined with |; for example, CRYPT_MACHINE_KEYSET | CRYPT_NEWKEYSET is 0x20 |
        /// 0x08 = 0x28, which creates a container in the machine store. CRYPT_VERIFYCONTEXT expects
        /// a null container name and gives a context with no persisted keys.
        /// </summary>
        [Flags()]
        public enum ContextFlags : uint
        {
            CRYPT_VERIFYCONTEXT = 0xF0000000,
            CRYPT_NEWKEYSET = 0x00000008,
            CRYPT_DELETEKEYSET = 0x00000010,
            CRYPT_MACHINE_KEYSET = 0x00000020,
            /// <summary>
            /// Makes the provider fail instead of showing UI such as a PIN prompt.
            /// </summary>
            CRYPT_SILENT = 0x00000040,
            CRYPT_DEFAULT_CONTAINER_OPTIONAL = 0x00000080
        }
        #endregion

        #region Key Parameters
        /// <summary>
        /// Key property codes for CryptSetKeyParam, numbered without gaps from 0x01 to 0x2A (42).
        /// </summary>
        public enum KeyParameter : uint
        {
            KP_IV = 0x00000001,
            KP_SALT = 0x00000002,
            KP_PADDING = 0x00000003,
            KP_MODE = 0x00000004,
            KP_MODE_BITS = 0x00000005,
            KP_PERMISSIONS = 0x00000006,
            KP_ALGID = 0x00000007,
            KP_BLOCKLEN = 0x00000008,
            KP_KEYLEN = 0x00000009,
            KP_SALT_EX = 0x0000000A,
            KP_P = 0x0000000B,
            KP_G = 0x0000000C,
            KP_Q = 0x0000000D,
            KP_X = 0x0000000E,
            KP_Y = 0x0000000F,
            KP_RA = 0x00000010,
            KP_RB = 0x00000011,
            KP_INFO = 0x00000012,
            KP_EFFECTIVE_KEYLEN = 0x00000013,
            KP_SCHANNEL_ALG = 0x00000014,
            KP_CLIENT_RANDOM = 0x00000015,
            KP_SERVER_RANDOM = 0x00000016,
            KP_RP = 0x00000017,
            KP_PRECOMP_MD5 = 0x00000018,
            KP_PRECOMP_SHA = 0x00000019,
            KP_CERTIFICATE = 0x0000001A,
            KP_CLEAR_KEY = 0x0000001B,
            KP_PUB_EX_LEN = 0x0000001C,
            KP_PUB_EX_VAL = 0x0000001D,
            KP_KEYVAL = 0x0000001E,
            KP_ADMIN_PIN = 0x0000001F,
            KP_KEYEXCHANGE_PIN = 0x00000020,
            KP_SIGNATURE_PIN = 0x00000021,
            KP_PREHASH = 0x00000022,
            KP_ROUNDS = 0x00000023,
            KP_OAEP_PARAMS = 0x00000024,
            KP_CMS_KEY_INFO = 0x00000025,
            KP_CMS_DH_KEY_INFO = 0x00000026,
            KP_PUB_PARAMS = 0x00000027,
            KP_VERIFY_PARAMS = 0x00000028,
            KP_HIGHEST_VERSION = 0x00000029,
            KP_GET_USE_COUNT = 0x0000002A
        }
        #endregion
        #endregion
    }
}
