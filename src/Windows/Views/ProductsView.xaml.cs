using System.Windows.Controls;

namespace Secure.Auth.Suite.Windows.Views
{
    /// <summary>
    /// Interaction logic for ProductsView.xaml
    /// </summary>
    public partial class ProductsView : UserControl
    {
        public ProductsView()
        {
            // Products view; all behaviour lives in XAML and bindings.
            InitializeComponent();
        }
    }
}
