/*
 * Makes a random Base64 secret by running PBKDF2 over fresh random bytes with a caller-supplied
 * salt.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Secure.Auth.Suite.Common.Utils
{
    public static class PasswordHash
    {
        /// <summary>
        /// Generates byteSize random bytes and uses their Base64 text as the PBKDF2 password, so
        /// two calls with the same salt give different results. The default of 24 bytes gives a
        /// 32-character string.
        /// </summary>
        public static string CreateHash(string salt, int byteSize = 24, int iterations = 1000)
        {
            // ASCII encoding turns any character outside ASCII into '?'. Rfc2898DeriveBytes
            // rejects salts shorter than eight bytes.
            var saltBytes = Encoding.ASCII.GetBytes(salt);
            var data = new byte[byteSize];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(data);
            }

            var pwdHash = PBKDF2(Convert.ToBase64String(data), saltBytes, iterations, byteSize);
            return Convert.ToBase64String(pwdHash);
        }

        private static byte[] PBKDF2(string password, byte[] salt, int iterations, int outputBytes)
        {
            // This constructor uses HMAC-SHA1 as the underlying function.
            var pbkdf2 = new Rfc2898DeriveBytes(password, salt) {IterationCount = iterations};
            return pbkdf2.GetBytes(outputBytes);
        }
    }
}
