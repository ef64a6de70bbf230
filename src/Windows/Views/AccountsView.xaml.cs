using System.Windows.Controls;

namespace Secure.Auth.Suite.Windows.Views
{
    /// <summary>
    /// Interaction logic for AccountsView.xaml
    /// </summary>
    public partial class AccountsView : UserControl
    {
        public AccountsView()
        {
            // Accounts view; all behaviour lives in XAML and bindings.
            InitializeComponent();
        }
    }
}
