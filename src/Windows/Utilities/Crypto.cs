using System;
using System.Security.Cryptography;
using System.Text;

namespace Secure.Auth.Suite.Windows.Utilities
{
  public class Crypto
  {
    /// <summary>
    /// Rfc2898DeriveBytes with this constructor uses HMAC-SHA1; iterations must be positive and
    /// outputBytes above zero.
    /// </summary>
    public static byte[] PBKDF2(string password, byte[] salt, int iterations, int outputBytes)
    {
      Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt);
      pbkdf2.IterationCount = iterations;
      return pbkdf2.GetBytes(outputBytes);
    }

    public static string GetRandomSalt()
    {
      // 24 random bytes encode to a 32-character Base64 salt string.
      byte[] buffer = new byte[24];
      new RNGCryptoServiceProvider().GetBytes(buffer);
      return Convert.ToBase64String(buffer);
    }

    /// <summary>
    /// Encrypts a secret for the current Windows user, for keeping it in the local database.
    /// </summary>
    public static byte[] Protect(string secret)
    {
      return ProtectedData.Protect(Encoding.UTF8.GetBytes(secret), null, DataProtectionScope.CurrentUser);
    }

    /// <summary>
    /// Reverses Protect. Bytes that this user cannot decrypt, such as an empty token, give an
    /// empty string.
    /// </summary>
    public static string Unprotect(byte[] data)
    {
      try
      {
        return Encoding.UTF8.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
      }
      catch (CryptographicException)
      {
        return string.Empty;
      }
    }
  }
}
