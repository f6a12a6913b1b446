/*
 * Code-behind for the bass monitoring panel; it adds no logic and only loads the XAML layout on
 * construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Tools
{
    /// <summary>
    /// Interaction logic for MultiFormatMonitoringBassPanel.xaml
    /// </summary>
    public partial class MultiFormatMonitoringBassPanel : UserControl
    {
        public MultiFormatMonitoringBassPanel()
        {
            InitializeComponent();
        }
    }
}
