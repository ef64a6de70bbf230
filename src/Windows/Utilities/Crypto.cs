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
  }
}
