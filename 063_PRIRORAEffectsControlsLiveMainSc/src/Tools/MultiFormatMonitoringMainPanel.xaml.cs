/*
 * Code-behind for the main monitoring panel; construction loads the XAML layout, and the class
 * adds no further behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Tools
{
    /// <summary>
    /// Interaction logic for MultiFormatMonitoringMainPanel.xaml
    /// </summary>
    public partial class MultiFormatMonitoringMainPanel : UserControl
    {
        public MultiFormatMonitoringMainPanel()
        {
            InitializeComponent();
        }
    }
}
