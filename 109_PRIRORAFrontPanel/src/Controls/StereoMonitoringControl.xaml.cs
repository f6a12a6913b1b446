/*
 * Code-behind for a user control whose constructor only loads its XAML content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for StereoMonitoringControl.xaml
    /// </summary>
    public partial class StereoMonitoringControl : UserControl
    {
        public StereoMonitoringControl()
        {
            InitializeComponent();
        }
    }
}
