/*
 * Checks how LicenseModel derives its status from a licence token. Null, empty text and an expired
 * token give INVALID, text that is not a token gives UNKNOWN, and a token that expires in the
 * future gives VALID.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using Secure.Auth.Suite.Windows.Models;
using Xunit;

namespace Secure.Auth.Suite.Tests
{
    public class LicenseModelTests
    {
        private static string Token(DateTime expires)
        {
            // The token carries only an issuer and an expiry, so the expiry alone separates the
            // valid case from the expired one.
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(issuer: "irp", expires: expires));
        }

        [Fact]
        public void ProductStatus_FollowsTheLicenceToken()
        {
            Assert.Equal(LicenseStatus.INVALID, new LicenseModel(null).Status);
            Assert.Equal(LicenseStatus.INVALID, new LicenseModel(string.Empty).Status);
            Assert.Equal(LicenseStatus.UNKNOWN, new LicenseModel("not-a-licence-token").Status);
            Assert.Equal(LicenseStatus.INVALID, new LicenseModel(Token(DateTime.UtcNow.AddDays(-1))).Status);
            Assert.Equal(LicenseStatus.VALID, new LicenseModel(Token(DateTime.UtcNow.AddDays(30))).Status);
        }
    }
}
