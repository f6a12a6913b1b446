/*
 * Code-behind for a user control that shows two port labels and their status; the constructor only
 * loads its XAML.
 */
using System.Windows.Controls;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.ViewModel.IO.Device;

namespace PRIRORA.FrontPanel.IOSetup
{

    /// <summary>
    /// Interaction logic for DualPortLabelsAndStatusView.xaml
    /// </summary>
    public partial class DualPortLabelsAndStatusView : UserControl
    {
        public DualPortLabelsAndStatusView()
        {
            this.InitializeComponent();
        }
    }
}
