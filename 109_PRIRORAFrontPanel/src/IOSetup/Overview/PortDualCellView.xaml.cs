/*
 * ContentControl whose dual-cell presentation is declared in XAML; the constructor only calls
 * InitializeComponent, with no further setup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PRIRORA.FrontPanel.IOSetup.Overview
{
    /// <summary>
    /// Interaction logic for PortDualCellView.xaml
    /// </summary>
    public partial class PortDualCellView : ContentControl
    {
        public PortDualCellView()
        {
            InitializeComponent();
        }
    }
}
