/*
 * Code-behind for a WPF user control; the constructor only loads its XAML-defined layout and keeps
 * no state.
 */
using System.Windows.Controls;
using PRIRORA.FrontPanel.Shared.Fx.StereoMonitoring;

namespace PRIRORA.SmallScreen.Controls.FX.Tools
{
    /// <summary>
    /// Interaction logic for StereoMonitoringControl.xaml
    /// </summary>
    public partial class StereoMonitoringControl : UserControl
    {
        public StereoMonitoringControl()
        {
            // Builds the element tree from the markup before the control is used.
            InitializeComponent();
        }
    }
}
