/*
 * Code-behind for a WPF user control that only builds its layout from its markup.
 */
using System.Windows.Controls;
using GUIUtils;
using UApplication = System.Windows.Application;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for RoutedDomainsListView.xaml
    /// </summary>
    public partial class RoutedDomainsListView : UserControl
    {
        public RoutedDomainsListView()
        {
            // Elements named in the markup exist only after this returns.
            this.InitializeComponent();
        }
    }
}
