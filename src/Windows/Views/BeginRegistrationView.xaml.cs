/*
 * Code-behind for the begin-registration user control; its constructor only loads the XAML markup.
 */
using System.Windows.Controls;

namespace Secure.Auth.Suite.Windows.Views
{
    /// <summary>
    /// Interaction logic for BeginRegistrationView.xaml
    /// </summary>
    public partial class BeginRegistrationView : UserControl
    {
        public BeginRegistrationView()
        {
            InitializeComponent();
        }
    }
}
