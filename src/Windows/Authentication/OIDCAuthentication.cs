/*
 * Signs a user in to an OpenID Connect provider through IdentityModel's OidcClient with an
 * embedded WPF browser, and keeps the returned identity token. The authority arrives
 * Base64-encoded and is decoded once in the constructor; the client ID is used as given. Each
 * SignInAsync call builds a new client, forces a login prompt, and throws with the provider's
 * error text on failure. SignOutAsync only clears the held token.
 */
using IdentityModel.OidcClient;
using Secure.Auth.Suite.Common.Extensions;
using Secure.Auth.Suite.Common.Interfaces;
using Secure.Auth.Suite.Windows.Infrastructure;
using Secure.Auth.Suite.Windows.Properties;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Secure.Auth.Suite.Windows.Authentication
{
    internal class OIDCAuthentication : IExternalAuthentication
    {
        private readonly string authority;
        private readonly string clientId;

        private OidcClient _oidcClient;
        private string _tokenID = string.Empty;

        public string Token { get => _tokenID; set => _tokenID = value; }

        public OIDCAuthentication(string authority, string clientId)
        {
            this.authority = authority.Base64Decode();
            this.clientId = clientId;
        }

        public string GetToken()
        {
            return Token;
        }

        public async Task<bool> SignOutAsync()
        {
            Token = string.Empty;
            return true;
        }

        public async Task<bool> SignInAsync()
        {
            // Requests the openid, profile and email scopes, using the redirect URI from
            // resources.
            OidcClientOptions options = new OidcClientOptions
            {
                Authority = this.authority,
                ClientId = this.clientId,
                Scope = "openid profile email",
                RedirectUri = Resources.OpenIDRedirectUri,
                Browser = new WpfEmbeddedBrowser()
            };
            LoginRequest loginRequest = new LoginRequest();
            loginRequest.FrontChannelExtraParameters.Add("prompt", "login"); // force an authentication prompt
            _oidcClient = new OidcClient(options);
            if (_oidcClient == null)
            {
                return false;
            }
            LoginResult loginResult = await _oidcClient.LoginAsync(loginRequest, CancellationToken.None);

            if (loginResult.IsError)
            {
                throw new Exception(loginResult.Error);
            }
            // The identity token, not an access token, is what GetToken returns afterwards.
            Token = loginResult.IdentityToken;
            return true;
        }
    }
}
