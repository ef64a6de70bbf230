using System;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient.Browser;
using Secure.Auth.Suite.Windows.Views.ExternalAuthViews;

namespace Secure.Auth.Suite.Windows.Infrastructure
{
    /// <summary>
    /// Runs the OpenID Connect front channel in AuthWindow's browser. The sign-in succeeds when the
    /// browser reaches the end URL and is cancelled when the window is closed first.
    /// </summary>
    public class WpfEmbeddedBrowser : IBrowser
    {
        public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            var result = new TaskCompletionSource<BrowserResult>();
            var window = new AuthWindow();

            window.authBrowser.Navigating += (sender, e) =>
            {
                if (e.Uri.AbsoluteUri.StartsWith(options.EndUrl, StringComparison.OrdinalIgnoreCase))
                {
                    e.Cancel = true;
                    result.TrySetResult(new BrowserResult { ResultType = BrowserResultType.Success, Response = e.Uri.AbsoluteUri });
                    window.Close();
                }
            };
            window.Closed += (sender, e) => result.TrySetResult(new BrowserResult { ResultType = BrowserResultType.UserCancel });

            window.Show();
            window.authBrowser.Navigate(new Uri(options.StartUrl));
            return result.Task;
        }
    }
}
