using System.Windows.Controls;

namespace Secure.Auth.Suite.Windows.Views
{
    /// <summary>
    /// Interaction logic for AwaitApprovalView.xaml
    /// </summary>
    public partial class AwaitApprovalView : UserControl
    {
        /// <summary>
        /// AwaitApprovalView
        /// </summary>
        public AwaitApprovalView()
        {
            // Shown while waiting for approval; behaviour lives in XAML and bindings.
            InitializeComponent();
        }
    }
}
