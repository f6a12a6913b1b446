/*
 * Code-behind for a XAML-defined user control; its constructor only loads the markup and adds no
 * other logic.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for DeviceSelectorAndStatusIconView.xaml
    /// </summary>
    public partial class DeviceSelectorAndStatusIconView : UserControl
    {
        public DeviceSelectorAndStatusIconView()
        {
            InitializeComponent();
        }
    }
}
