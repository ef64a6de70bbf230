using Secure.Auth.Suite.Windows.ViewModel;
using System.Windows;

namespace Secure.Auth.Suite.Windows
{
    /// <summary>
    /// Interaction logic for the main window
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Main window; its DataContext and theme are set by App during startup.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
