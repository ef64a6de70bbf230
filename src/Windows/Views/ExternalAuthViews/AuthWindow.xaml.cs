using System.Windows;

namespace Secure.Auth.Suite.Windows.Views.ExternalAuthViews
{
    /// <summary>
    /// Interaction logic for AuthWindow.xaml
    /// </summary>
    public partial class AuthWindow : Window
    {
        public AuthWindow()
        {
            // Authentication window; behaviour lives in XAML and bindings.
            InitializeComponent();
        }
    }
}
