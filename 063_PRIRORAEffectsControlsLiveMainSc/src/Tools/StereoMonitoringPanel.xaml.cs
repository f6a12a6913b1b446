/*
 * Code-behind for the stereo monitoring panel, whose constructor only loads the layout defined in
 * its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Tools
{
    /// <summary>
    /// Interaction logic for StereoMonitoringPanel.xaml
    /// </summary>
    public partial class StereoMonitoringPanel : UserControl
    {
        public StereoMonitoringPanel()
        {
            InitializeComponent();
        }
    }
}
