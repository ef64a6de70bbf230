using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using Secure.Auth.Suite.Common.Extensions;

namespace Secure.Auth.Suite.Windows.Models
{
    /// <summary>
    /// Reads a product's licence token, a JWT whose "exp" claim gives its expiry. No token, or an
    /// expired one, is INVALID; a token that cannot be read is UNKNOWN.
    /// </summary>
    public class LicenseModel
    {
        public LicenseStatus Status { get; }

        public LicenseModel(string token)
        {
            if (token.IsNullOrEmpty())
            {
                Status = LicenseStatus.INVALID;
                return;
            }

            try
            {
                var jwtSecurityToken = new JwtSecurityTokenHandler().ReadJwtToken(token);
                var expiration = jwtSecurityToken.Claims.First(claim => claim.Type.Equals("exp")).Value;
                var expirationUtcTime = DateTimeOffset.FromUnixTimeSeconds(long.Parse(expiration)).UtcDateTime;
                Status = expirationUtcTime >= DateTime.UtcNow ? LicenseStatus.VALID : LicenseStatus.INVALID;
            }
            catch (Exception)
            {
                Status = LicenseStatus.UNKNOWN;
            }
        }
    }
}
