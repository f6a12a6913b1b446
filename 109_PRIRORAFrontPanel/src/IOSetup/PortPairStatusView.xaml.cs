/*
 * Code-behind for a view of a port pair's status; all content comes from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PortPairStatusView.xaml
    /// </summary>
    public partial class PortPairStatusView : UserControl
    {
        public PortPairStatusView()
        {
            InitializeComponent();
        }
    }
}
