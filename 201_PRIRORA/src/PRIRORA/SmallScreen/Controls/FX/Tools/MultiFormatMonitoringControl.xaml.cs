/*
 * Code-behind whose sole job is building the XAML-defined layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls.FX.Tools
{
    public partial class MultiFormatMonitoringControl : UserControl
    {
        public MultiFormatMonitoringControl()
        {
            InitializeComponent();
        }
    }
}
