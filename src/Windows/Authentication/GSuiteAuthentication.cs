/*
 * Signs a user in with Google OAuth for a given account ID and keeps the returned ID token. The
 * class is also its own code receiver: the Google authorization broker calls ReceiveCodeAsync.
 * That method rewrites the authorization URL to pin the hosted domain and the user, shows a modal
 * dialog, and waits on a completion source shared with that dialog. SignInAsync refreshes an
 * expired token before storing it.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Secure.Auth.Suite.Common.Extensions;
using Secure.Auth.Suite.Common.Interfaces;
using Secure.Auth.Suite.Windows.Properties;
using Secure.Auth.Suite.Windows.Views.ExternalAuthViews;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Secure.Auth.Suite.Windows.Authentication
{
    internal class GSuiteAuthentication : ICodeReceiver, IExternalAuthentication
    {

        private static string GoogleAPIClientID = Resources.GoogleAPIClientID ?? "<GOOGLE_API_CLIENT_ID>";
        private static string GoogleAPIClientSecret = Resources.GoogleAPIClientSecret ?? "<GOOGLE_API_CLIENT_SECRET>"; // This is not secret for desktop and mobile applications

        /// <summary>
        /// Replaced on every ReceiveCodeAsync call and handed to the dialog by reference; the code
        /// receiver returns whatever result is set on it.
        /// </summary>
        private TaskCompletionSource<AuthorizationCodeResponseUrl> _tcsAuthorizationCodeResponse;
        private string _tokenID = string.Empty;
        public string Token { get => _tokenID; set => _tokenID = value; }
        /// <summary>
        /// Redirect URI that the authorization flow reads from this receiver; a fixed loopback
        /// address.
        /// </summary>
        public string RedirectUri { get => "http://localhost"; }
        public string CredentialID { get; private set; }
        public GSuiteAuthentication(string credID)
        {
            CredentialID = credID;
        }

        public async Task<AuthorizationCodeResponseUrl> ReceiveCodeAsync(AuthorizationCodeRequestUrl url, CancellationToken taskCancellationToken)
        {
            string domain = CredentialID.GetDomainName();
            string oauthUrl = url.Build().AbsoluteUri;
            oauthUrl = oauthUrl.Replace("/v2", "");
            // hd and user_id are added after the built query with their values URI-escaped; for
            // example, an @ in the credential ID becomes %40.
            string modifiedOauthUrl = $"{oauthUrl}&hd={Uri.EscapeDataString(domain)}&user_id={Uri.EscapeDataString(CredentialID)}";
            _tcsAuthorizationCodeResponse = new TaskCompletionSource<AuthorizationCodeResponseUrl>();
            AuthorizationDialog authDialog = new AuthorizationDialog(new Uri(modifiedOauthUrl), ref _tcsAuthorizationCodeResponse);
            // ShowDialog blocks until the dialog closes; the following await finishes only once
            // the shared completion source holds a result.
            authDialog.ShowDialog();
            return await _tcsAuthorizationCodeResponse.Task;
        }

        public string GetToken()
        {
            return Token;
        }

        public async Task<bool> SignInAsync()
        {
            // Authenticate device with specific user email
            var userCredential = await GoogleWebAuthorizationBroker.AuthorizeAsync(new ClientSecrets
            {
                ClientId = GoogleAPIClientID,
                ClientSecret = GoogleAPIClientSecret
            },
            new string[] { "openid", "profile", "email" },
            CredentialID,
            CancellationToken.None,
            null,
            this);
            // A null credential returns false and leaves Token unchanged.
            if (userCredential != null)
            {
                // Expiry is checked against the flow's own clock; a refresh that reports false
                // throws instead of returning false.
                if (userCredential.Token.IsExpired(userCredential.Flow.Clock))
                {
                    // expired, try to refresh
                    if(userCredential.RefreshTokenAsync(CancellationToken.None).Result == false)
                    {
                        throw new Exception("User access token has expired but we cannot refresh it.");
                    }
                }
                // Stores the OpenID ID token, not the access token; this is the value GetToken
                // returns.
                Token = userCredential.Token.IdToken;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the held token is cleared. Tokens stored by the broker under CredentialID stay in
        /// place.
        /// </summary>
        public async Task<bool> SignOutAsync()
        {
            Token = string.Empty;
            return true;
        }
    }
}
