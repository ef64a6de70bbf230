/*
 * Code-behind for the progress-activation user control; its constructor only loads the XAML
 * markup.
 */
using System.Windows.Controls;

namespace Secure.Auth.Suite.Windows.Views
{
    /// <summary>
    /// Interaction logic for ProgressActivationView.xaml
    /// </summary>
    public partial class ProgressActivationView : UserControl
    {
        public ProgressActivationView()
        {
            InitializeComponent();
        }
    }
}
