/*
 * Code-behind for a group box whose content comes entirely from its XAML, loaded by
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Interaction logic for DualNetworkSettingsGroupBoxView.xaml
    /// </summary>
    public partial class PageOptionsRegistryTree : GroupBox
    {
        public PageOptionsRegistryTree()
        {
            InitializeComponent();
        }
    }
}
