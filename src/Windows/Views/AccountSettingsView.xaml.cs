/*
 * Code-behind for the account settings user control; its constructor only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Secure.Auth.Suite.Windows.Views
{
    /// <summary>
    /// Interaction logic for AccountSettingsView.xaml
    /// </summary>
    public partial class AccountSettingsView : UserControl
    {
        public AccountSettingsView()
        {
            InitializeComponent();
        }
    }
}
