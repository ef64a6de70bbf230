/*
 * Dialog hosting an embedded browser for an OAuth sign-in. The constructor stores the caller's
 * completion source and navigates to the given address. Once a navigation targets a host
 * containing localhost, the decoded query becomes an authorization code response, the source is
 * completed and the dialog closes.
 */
using Google.Apis.Auth.OAuth2.Responses;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Navigation;

namespace Secure.Auth.Suite.Windows.Views.ExternalAuthViews
{
    /// <summary>
    /// Interaction logic for AuthorizationDialog.xaml
    /// </summary>
    public partial class AuthorizationDialog : Window
    {
        private TaskCompletionSource<AuthorizationCodeResponseUrl> _tcsAuthorizationCodeResponse = null;
        public AuthorizationDialog(Uri browserUri, ref TaskCompletionSource<AuthorizationCodeResponseUrl> tcsAuthorizationCodeResponse)
        {
            InitializeComponent();
            _tcsAuthorizationCodeResponse = tcsAuthorizationCodeResponse;
            authWebBrowser.Navigate(browserUri);
        }

        private void AuthWebBrowser_Navigation(object sender, NavigatingCancelEventArgs e)
        {
            // Reflection reaches the browser's private COM object to set Silent on every
            // navigation; if the field or its value is null, this step is skipped.
            FieldInfo fiComWebBrowser = typeof(System.Windows.Controls.WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fiComWebBrowser != null)
            {
                object objComWebBrowser = fiComWebBrowser.GetValue(authWebBrowser);
                if (objComWebBrowser != null)
                    objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { true });
            }

            if ((e.Uri.Host).Contains("localhost"))
            {
                // Substring(1) drops the leading question mark before decoding.
                string url = e.Uri.Query.Substring(1);
                url = HttpUtility.UrlDecode(url);
                // TrySetResult leaves an already completed source unchanged instead of throwing.
                this._tcsAuthorizationCodeResponse.TrySetResult(new AuthorizationCodeResponseUrl(url));
                this.DialogResult = true;
            }
        }

    }
}
