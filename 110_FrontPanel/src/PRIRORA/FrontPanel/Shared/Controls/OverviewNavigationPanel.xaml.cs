/*
 * Code-behind for a user control whose constructor only calls InitializeComponent, so its content
 * and behavior come from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Shared.Controls
{
    /// <summary>
    /// Interaction logic for OverviewNavigationPanel.xaml
    /// </summary>
    public partial class OverviewNavigationPanel : UserControl
    {
        public OverviewNavigationPanel()
        {
            InitializeComponent();
        }
    }
}
