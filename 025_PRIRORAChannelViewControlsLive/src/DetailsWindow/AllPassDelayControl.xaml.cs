/*
 * Code-behind for a WPF user control that only loads its XAML content and has no logic or state of
 * its own.
 */
using PRIRORA.ViewModel;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for AllPassDelayControl.xaml
    /// </summary>
    public partial class AllPassDelayControl : System.Windows.Controls.UserControl
    {
        public AllPassDelayControl()
        {
            InitializeComponent();
        }
    }
}
