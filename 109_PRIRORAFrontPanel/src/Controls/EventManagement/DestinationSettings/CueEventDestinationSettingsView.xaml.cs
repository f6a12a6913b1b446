/*
 * Code-behind for a WPF user control that only loads its XAML-defined layout on construction.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls.EventManagement.DestinationSettings
{
    public partial class CueEventDestinationSettingsView : UserControl
    {
        public CueEventDestinationSettingsView()
        {
            InitializeComponent();
        }
    }
}
