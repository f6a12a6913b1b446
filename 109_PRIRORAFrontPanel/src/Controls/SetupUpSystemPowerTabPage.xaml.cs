/*
 * Hosts the system power tab page's XAML content.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    public partial class SetupUpSystemPowerTabPage : UserControl
    {
        public SetupUpSystemPowerTabPage()
        {
            InitializeComponent();
        }
    }
}
