/*
 * String and byte helpers for hashing, Base64, null-or-empty tests, Unix-millisecond time
 * conversion, enum descriptions, mail domains and entity-to-newline replacement, plus a
 * random-token generator and a byte-array SHA-256 hash. The internal StringExtensions class is
 * visible only inside this assembly, while CryptoExtensions is public. The methods share no state,
 * and none depends on another being called first. The shared Digest method works for all three
 * string hashes, and CertificateExtensions builds its PEM labels with GetEnumDescription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;

namespace Secure.Auth.Suite.Common.Extensions
{
    internal static class StringExtensions
    {
        #region Hash
        /// <summary>
        /// Hashes the UTF-8 bytes of the string, so "é" is hashed as two bytes. The caller owns the
        /// algorithm instance and disposes of it.
        /// </summary>
        public static byte[] Digest(this string inputString, HashAlgorithm algorithm)
        {
            var data = Encoding.UTF8.GetBytes(inputString);
            return algorithm.ComputeHash(data);
        }

        public static byte[] SHA1Digest(this string inputString)
        {
            // Each call creates and disposes of its own algorithm instance. The result is 20 bytes
            // here, 32 for SHA-256 and 64 for SHA-512.
            using (var sha1 = SHA1.Create())
                return inputString.Digest(sha1);
        }

        public static byte[] SHA256Digest(this string inputString)
        {
            using (var sha256 = SHA256.Create())
                return inputString.Digest(sha256);
        }

        public static byte[] SHA512Digest(this string inputString)
        {
            using (var sha512 = SHA512.Create())
                return inputString.Digest(sha512);
        }
        #endregion

        #region base64
        /// <summary>
        /// Deocodes Base64 encoded data.
        /// </summary>
        public static string Base64Decode(this string base64EncodedData)
        {
            // A null input comes back as null and an empty one as empty, with no decoding.
            if (string.IsNullOrEmpty(base64EncodedData)) return base64EncodedData;
            try
            {
                var data = Convert.FromBase64String(base64EncodedData);
                // Trailing NUL characters left by padded binary data are trimmed from the decoded
                // text.
                var res = Encoding.UTF8.GetString(data).TrimEnd('\0');
                return res;
            }
            catch (FormatException)
            {
                // Text that is not valid Base64 comes back unchanged, so callers cannot tell
                // decoded text from raw input.
                return base64EncodedData;
            }
        }

        /// <summary>
        /// Converts string to Base64 encoded string.
        /// </summary>
        public static string Base64Encode(this string plainText)
        {
            // Unlike Base64Decode, a null input gives an empty string here, not null.
            return string.IsNullOrEmpty(plainText) ? "" : Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }
        #endregion

        #region string
        /// <summary>
        /// Check if the string is null or empty.
        /// </summary>
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Check if the string is neither null nor empty.
        /// </summary>
        public static bool IsNotNullNorEmpty(this string value) { return !string.IsNullOrEmpty(value); }

        /// <summary>
        /// Check if the list is null or empty.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this ICollection<T> list) { return list == null || list.Count == 0; }

        /// <summary>
        /// Check if the list is neither null nor empty.
        /// </summary>
        public static bool IsNotNullNorEmpty<T>(this ICollection<T> list) { return !list.IsNullOrEmpty(); }

        /// <summary>
        /// Check if the queue is null or empty.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this Queue<T> list) { return list == null || list.Count == 0; }

        /// <summary>
        /// Check if the queue is neither null nor empty.
        /// </summary>
        public static bool IsNotNullNorEmpty<T>(this Queue<T> list) { return !list.IsNullOrEmpty(); }

        public static DateTime ToDateTime(this long timestamp)
        {
            // The offset from FromUnixTimeMilliseconds is zero, and its DateTime has unspecified
            // kind, which ToLocalTime treats as UTC. So 0 becomes midnight on 1 January 1970 UTC,
            // shown in the machine's local zone.
            return DateTimeOffset.FromUnixTimeMilliseconds(timestamp).DateTime.ToLocalTime();
        }
        public static long ToUnixTimestamp(this DateTime dateTime)
        {
            // The cast applies the local offset to Local or Unspecified values and zero to UTC
            // values, so a result from ToDateTime maps back to the same milliseconds.
            return ((DateTimeOffset) dateTime).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Get the string enum attribute if provided
        /// </summary>
        /// <param name="enumObj">enum type</param>
        /// <returns></returns>
        public static string GetEnumDescription(this Enum enumObj)
        {
            var type = enumObj.GetType();
            // GetField returns null when the value is not a single named member, for example an
            // int cast to the enum, and then an empty string is returned.
            var field = type.GetField(enumObj.ToString());
            if (field != null)
            {
                var objs = (DescriptionAttribute[]) field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                // A named member with no Description, or with an empty one, falls back to its
                // member name.
                if(objs.Length == 0 || string.IsNullOrEmpty(objs[0].Description))
                    return enumObj.ToString();

                return objs[0].Description;
            }

            return string.Empty;
        }
        
        public static string GetDomainName(this string address)
        {
            // MailAddress throws FormatException on an address it cannot parse. Host is the part
            // after the @.
            var mailObj = new MailAddress(address);
            return mailObj.Host;
        }

        /// <summary>
        /// Replaces all &#13 and &#10
        /// </summary>
        /// <param name="certStr"></param>
        /// <returns></returns>
        public static string ReplaceLineFeedCharacters(this string certStr)
        {
            return certStr.Replace("&#13", "\r").Replace("&#10", "\n");
        }

        #endregion
    }

    public static class CryptoExtensions
    {
        /// <summary>
        /// Fills size bytes from the cryptographic generator and Base64-encodes them. The default
        /// of 24 bytes gives 32 characters, and a size of 0 gives an empty string.
        /// </summary>
        public static string GenerateSecureRandom(int size = 24)
        {
            var randomBytes = new byte[size];
            using (var crypto = new RNGCryptoServiceProvider())
                crypto.GetBytes(randomBytes);
            return Convert.ToBase64String(randomBytes);
        }
        
        public static byte[] SHA256Hash(this byte[] data)
        {
            using (var sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(data);
            }
        }
    }
}
