/*
 * Signs a user in through the Microsoft identity platform with MSAL and keeps the returned access
 * token for GetToken. The client is built once per instance from resource settings. SignInAsync
 * always opens the interactive prompt. SignOutAsync removes every cached account before clearing
 * the token. MSAL failures reach the caller as exceptions, not as a false result.
 */
using Microsoft.Identity.Client;
using Secure.Auth.Suite.Common.Interfaces;
using Secure.Auth.Suite.Windows.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Secure.Auth.Suite.Windows.Authentication
{
    public class AADAuthentication : IExternalAuthentication
    {
        private PublicClientApplication _pca;
        private string _tokenID = string.Empty;
        public string Token { get => _tokenID; set => _tokenID = value; }

        public AADAuthentication()
        {
            // Client ID, redirect URI and authority come from resources; the true argument tells
            // MSAL to validate the authority.
            _pca = (PublicClientApplication)PublicClientApplicationBuilder.Create(Resources.AADClientID)
                                                                            .WithRedirectUri(Resources.MSRedirectURI)
                                                                            .WithAuthority(Resources.MSLoginURL, true)
                                                                            .Build();
        }

        public string GetToken()
        {
            return Token;
        }

        public async Task<bool> SignInAsync()
        {
            var scopes = new List<string>() { Resources.AADScopes };
            try
            {
                var accounts = await _pca.GetAccountsAsync();
                var account = accounts.FirstOrDefault();
                // Interactive acquisition shows the sign-in UI on every call; a null result would
                // leave Token null, not empty.
                AuthenticationResult authenticationResult = await _pca.AcquireTokenInteractive(scopes).ExecuteAsync();
                Token = authenticationResult?.AccessToken;
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<bool> SignOutAsync()
        {
            try
            {
                IEnumerable<IAccount> accounts = await _pca.GetAccountsAsync();
                // Removes the first account and re-reads the cache until it is empty, so every
                // cached account is removed before the token is cleared.
                while (accounts.Any())
                {
                    await _pca.RemoveAsync(accounts.FirstOrDefault());
                    accounts = await _pca.GetAccountsAsync();
                }
                Token = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
