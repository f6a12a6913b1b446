/*
 * Code-behind for a port label view; the constructor only loads its XAML layout.
 */
using System.Windows.Controls;
using System.Windows;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for PortLabelView.xaml
    /// </summary>
    public partial class PortLabelView : UserControl
    {
        public PortLabelView()
        {
            InitializeComponent();
        }
    }
}
