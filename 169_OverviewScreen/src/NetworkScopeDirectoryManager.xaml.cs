using System.Windows.Controls;

namespace OverviewScreen {
    /// <summary>
    /// Interaction logic for OverviewMeterView.xaml
    /// </summary>
    public partial class NetworkScopeDirectoryManager : UserControl {
        public NetworkScopeDirectoryManager() {
            // Loads the XAML whose x:Class names this type; call before using its content.
            InitializeComponent();
        }
    }
}
