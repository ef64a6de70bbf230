/*
 * Code-behind for the complete-activation user control; its constructor only loads the XAML
 * markup.
 */
using System.Windows.Controls;

namespace Secure.Auth.Suite.Windows.Views
{
    /// <summary>
    /// Interaction logic for CompleteActivationView.xaml
    /// </summary>
    public partial class CompleteActivationView : UserControl
    {
        public CompleteActivationView()
        {
            InitializeComponent();
        }
    }
}
