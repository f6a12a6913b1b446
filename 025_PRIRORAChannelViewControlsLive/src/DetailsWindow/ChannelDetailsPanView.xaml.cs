/*
 * Code-behind for a WPF user control that only loads its XAML content and adds no logic or state.
 */
using System.Windows.Controls;
using PRIRORA.Severity;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for ChannelDetailsAllPassDelayView.xaml
    /// </summary>
    public partial class ChannelDetailsAllPassDelayView : System.Windows.Controls.UserControl
    {
        public ChannelDetailsAllPassDelayView()
        {
            InitializeComponent();
        }
    }
}
