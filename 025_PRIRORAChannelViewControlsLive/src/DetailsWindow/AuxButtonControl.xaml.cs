/*
 * Code-behind that only loads this control's XAML-defined content through InitializeComponent and
 * adds no behaviour.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for AuxButtonControl.xaml
    /// </summary>
    public partial class AuxButtonControl : UserControl
    {
        public AuxButtonControl()
        {
            InitializeComponent();
        }
    }
}
