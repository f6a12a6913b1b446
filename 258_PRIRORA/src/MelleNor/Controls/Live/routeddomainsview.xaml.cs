using System.Windows.Controls;

namespace PRIRORA.MelleNor.Controls.Live
{
    /// <summary>
    /// Interaction logic for RoutedDomainsView.xaml
    /// </summary>
    public partial class RoutedDomainsView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML markup, so any named element stays null until this
        /// call returns.
        /// </summary>
        public RoutedDomainsView()
        {
            InitializeComponent();
        }
    }
}
