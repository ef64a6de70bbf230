using System;
using System.Threading;
using System.Windows;

namespace Secure.Auth.Suite.Windows.Infrastructure
{
    /// <summary>
    /// Shows and hides the splash window that App runs on its own STA thread.
    /// </summary>
    public static class SplashScreenHelper
    {
        public static SplashScreen SplashScreen { get; set; }

        /// <summary>
        /// Called on the splash thread: applies the theme to the splash window and shows it.
        /// </summary>
        public static void Show(string themeUri)
        {
            SplashScreen.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(themeUri) });
            SplashScreen.Show();
        }

        /// <summary>
        /// Closes the splash window on its own dispatcher and ends that thread's dispatcher loop.
        /// The splash thread may still be creating the window, so it is waited for briefly.
        /// </summary>
        public static void Hide()
        {
            SpinWait.SpinUntil(() => SplashScreen != null, TimeSpan.FromSeconds(10));
            SplashScreen?.Dispatcher.Invoke(() =>
            {
                SplashScreen.Close();
                SplashScreen.Dispatcher.InvokeShutdown();
            });
        }
    }
}
