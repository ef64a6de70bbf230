/*
 * Startup splash window that binds to itself: DataContext is set to the window before its XAML
 * loads.
 */
using Secure.Auth.Suite.Windows.Infrastructure;
using System.Windows;

namespace Secure.Auth.Suite.Windows
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            this.DataContext = this;
            InitializeComponent();
        }
    }
}
