/*
 * Code-behind for a view of dual labels for an offline port pair. Its layout and bindings come
 * from the XAML loaded by the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    using System.Windows.Controls;

    using PRIRORA.NetworkTypes.IODevice;

    using ViewModel.IO.Device;

    /// <summary>
    /// Interaction logic for OfflineBlacklightPortPairDualLabelView.xaml
    /// </summary>
    public partial class OfflineBlacklightPortPairDualLabelView : UserControl
    {
        public OfflineBlacklightPortPairDualLabelView()
        {
            InitializeComponent();
        }
    }
}
