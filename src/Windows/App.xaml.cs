/*
 * Starts the tray application. It exits at once if another process with the same name is running,
 * reads the Windows light or dark setting, and shows a themed splash on a separate UI thread while
 * the view model and main window are built. The main window then starts minimized and transparent
 * near the bottom-right of the primary screen, and a left tray click or a toast activation brings
 * it up. _preLoadedTheme is shared by startup and the preference handler, so later Windows theme
 * switches swap the window's theme dictionary and the tray menu colors.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.Win32;
using Secure.Auth.Suite.Windows.Infrastructure;
using Secure.Auth.Suite.Windows.ViewModel;
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Forms;

namespace Secure.Auth.Suite.Windows
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Last AppsUseLightTheme value read, where 1 means light. The preference handler compares
        /// against it, so the theme is reloaded only when the value actually changed.
        /// </summary>
        private static int _preLoadedTheme = 0;
        /// <summary>
        /// Tray icon that gives access to the window and the Close menu; it is disposed in OnExit.
        /// </summary>
        private readonly NotifyIcon notifyIcon = new NotifyIcon();
        Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        public App()
        {
            notifyIcon = new NotifyIcon();
        }

        [STAThread]
        protected override void OnStartup(StartupEventArgs e)
        {
            var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            // The count includes this process itself, so more than one match means a copy is
            // already running and this instance shuts down before creating any window.
            var hasAnotherProcessPeerRunning = System.Diagnostics.Process.GetProcesses().Where(p => p.ProcessName == currentProcess.ProcessName).Count() > 1;
            if (hasAnotherProcessPeerRunning)
            {
                System.Windows.Application.Current.Shutdown();
                return;
            }
            // Threads created later default to the installed UI culture.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InstalledUICulture;
            // AppsUseLightTheme is 1 for light mode; any other value selects the dark theme here
            // and in the preference handler. Without the key or value Windows shows light mode.
            using (var personalize = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize"))
                _preLoadedTheme = personalize?.GetValue("AppsUseLightTheme") is int lightTheme ? lightTheme : 1;
            var themeUri = _preLoadedTheme == 1 ? "pack://application:,,,/SecureAuthenticationSuite;component/Themes/theme-light.xaml" : "pack://application:,,,/SecureAuthenticationSuite;component/Themes/theme-dark.xaml";
            // The splash gets its own thread and dispatcher loop so it can render while this
            // thread builds the view model and main window; Dispatcher.Run blocks that thread for
            // as long as its dispatcher runs.
            var splashScreenThread = new System.Threading.Thread(new ThreadStart(() =>
            {
                SplashScreenHelper.SplashScreen = new SplashScreen();
                SplashScreenHelper.Show(themeUri);
                System.Windows.Threading.Dispatcher.Run();
            }));
            // WPF windows require a single-threaded apartment, and a background thread does not
            // keep the process alive after shutdown.
            splashScreenThread.SetApartmentState(System.Threading.ApartmentState.STA);
            splashScreenThread.IsBackground = true;
            splashScreenThread.Start();

            var viewModel = new SecureAuthViewModel();

            MainWindow = new MainWindow();
            MainWindow.DataContext = viewModel;
            // Replaces the first merged dictionary of the main window, so its resources must
            // declare one at index 0 for the theme to apply.
            MainWindow.Resources.MergedDictionaries[0].Source = new Uri(themeUri);
            SystemEvents.UserPreferenceChanging += SystemEvents_UserPreferenceChanging;

            SplashScreenHelper.Hide();

            // Turns the packed logo image into an icon handle for the tray icon.
            var stream = System.Windows.Application.GetResourceStream(new System.Uri(@"pack://application:,,,/SecureAuthenticationSuite;component/Icons/logo-square.png")).Stream;
            var icon = new Bitmap(stream).GetHicon();
            notifyIcon.Icon = System.Drawing.Icon.FromHandle(icon);
            notifyIcon.Visible = true;
            notifyIcon.MouseClick += NotifyIcon_MouseClick;
            notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            // Menu colors follow the stored value: black text for 1 and white text otherwise, and
            // the renderer below receives true for any value other than 1.
            notifyIcon.ContextMenuStrip.ForeColor = _preLoadedTheme == 1 ? System.Drawing.Color.Black : System.Drawing.Color.White;
            var closeItem = new ToolStripMenuItem("Close");
            closeItem.Click += CloseItem_Click;
            notifyIcon.ContextMenuStrip.Items.Add(closeItem);
            notifyIcon.ContextMenuStrip.Renderer = new Infrastructure.ContextMenuRenderer(_preLoadedTheme != 1);

            // The window begins minimized and fully transparent, so nothing shows until the tray
            // or a toast opens it. It sits 50 units from the right and bottom of the primary
            // screen: on a 1920 by 1080 screen, Left is 1920 - 390 - 50 = 1480 and Top is 1080 -
            // 670 - 50 = 360.
            MainWindow.WindowState = WindowState.Minimized;
            MainWindow.Opacity = 0;
            MainWindow.Height = 670;
            MainWindow.Width = 390;
            MainWindow.Left = System.Windows.SystemParameters.PrimaryScreenWidth - MainWindow.Width - 50;
            MainWindow.Top = System.Windows.SystemParameters.PrimaryScreenHeight - MainWindow.Height - 50;
            ToastNotificationManagerCompat.OnActivated += ToastNotificationManagerCompat_OnActivated;
            base.OnStartup(e);
        }
        /// <summary>
        /// Toast activation may arrive off the UI thread, so the menu is hidden and the window is
        /// shown through the application dispatcher.
        /// </summary>
        private void ToastNotificationManagerCompat_OnActivated(ToastNotificationActivatedEventArgsCompat e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate ()
            {
                notifyIcon.ContextMenuStrip.Hide();
                MainWindow.Show();
                MainWindow.Opacity = 1;
                MainWindow.WindowState = WindowState.Normal;
                MainWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            });
        }
        /// <summary>
        /// Shutting down also runs OnExit, which disposes the tray icon.
        /// </summary>
        private void CloseItem_Click(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }
        /// <summary>
        /// A left click toggles the window: a normal window is made transparent and minimized, and
        /// a window in any other state is shown at full opacity and restored. Any other button
        /// hides and then reshows the context menu.
        /// </summary>
        private void NotifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                notifyIcon.ContextMenuStrip.Hide();
                if (MainWindow.WindowState == System.Windows.WindowState.Normal)
                {
                    MainWindow.Opacity = 0;
                    MainWindow.WindowState = System.Windows.WindowState.Minimized;
                }
                else
                {
                    MainWindow.Show();
                    MainWindow.Opacity = 1;
                    MainWindow.WindowState = WindowState.Normal;
                    MainWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                }
            }
            else
            {
                notifyIcon.ContextMenuStrip.Hide();
                notifyIcon.ContextMenuStrip.Show();
            }

        }

        /// <summary>
        /// Raised for many kinds of preference change, so the setting is re-read and work is done
        /// only when its value differs from the stored one. Example: switching Windows to dark
        /// writes 0, which differs from 1, so the dark dictionary, a renderer flag of true and
        /// white text are applied, and 0 is stored.
        /// </summary>
        private void SystemEvents_UserPreferenceChanging(object sender, UserPreferenceChangingEventArgs e)
        {
            int newTheme;
            using (var personalize = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize"))
                newTheme = personalize?.GetValue("AppsUseLightTheme") is int lightTheme ? lightTheme : 1;
            if (newTheme != _preLoadedTheme)
            {
                var themeUri = newTheme == 1 ? "pack://application:,,,/SecureAuthenticationSuite;component/Themes/theme-light.xaml" : "pack://application:,,,/SecureAuthenticationSuite;component/Themes/theme-dark.xaml";
                MainWindow.Resources.MergedDictionaries[0].Source = new Uri(themeUri);
                _preLoadedTheme = newTheme;
                notifyIcon.ContextMenuStrip.Renderer = new Infrastructure.ContextMenuRenderer(newTheme != 1);
                notifyIcon.ContextMenuStrip.ForeColor = newTheme == 1 ? System.Drawing.Color.Black : System.Drawing.Color.White;
            }
        }
        /// <summary>
        /// Disposing the tray icon removes it from the notification area when the app exits.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            notifyIcon.Dispose();
            base.OnExit(e);
        }
    }
}
