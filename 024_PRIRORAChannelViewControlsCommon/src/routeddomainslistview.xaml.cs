/*
 * Code-behind for RoutedDomainsListView; the constructor only loads its XAML content via
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Common
{
    /// <summary>
    /// Interaction logic for RoutedDomainsListView.xaml
    /// </summary>
    public partial class RoutedDomainsListView : UserControl
    {
        public RoutedDomainsListView()
        {
            InitializeComponent();
        }
    }
}
