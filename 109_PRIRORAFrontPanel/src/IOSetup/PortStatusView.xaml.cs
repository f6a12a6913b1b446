/*
 * Code-behind for a single port's status view; the constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PortStatusView.xaml
    /// </summary>
    public partial class PortStatusView : UserControl
    {
        public PortStatusView()
        {
            InitializeComponent();
        }
    }
}
