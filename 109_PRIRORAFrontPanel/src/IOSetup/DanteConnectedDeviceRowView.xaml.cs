/*
 * Code-behind for a XAML-defined user control; its constructor only loads the markup and adds no
 * other logic.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for DanteConnectedDeviceRowView.xaml
    /// </summary>
    public partial class DanteConnectedDeviceRowView : UserControl
    {
        public DanteConnectedDeviceRowView()
        {
            InitializeComponent();
        }
    }
}
