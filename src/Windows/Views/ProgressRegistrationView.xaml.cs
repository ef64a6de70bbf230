/*
 * Code-behind for the progress-registration user control; its constructor only loads the XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Secure.Auth.Suite.Windows.Views
{
    /// <summary>
    /// Interaction logic for ProgressRegistrationView.xaml
    /// </summary>
    public partial class ProgressRegistrationView : UserControl
    {
        public ProgressRegistrationView()
        {
            InitializeComponent();
        }
    }
}
