/*
 * UserControl with no code of its own beyond the constructor, which loads the layout declared in
 * XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Overview
{
    /// <summary>
    /// Interaction logic for ChainedDevicesStackOnPortPairView.xaml
    /// </summary>
    public partial class ChainedDevicesStackOnPortView : UserControl
    {
        public ChainedDevicesStackOnPortView()
        {
            InitializeComponent();
        }
    }
}
