using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips.DawControl
{
    /// <summary>
    /// Interaction logic for HuiPopoutView.xaml
    /// </summary>
    public partial class HuiPopoutView
    {
        /// <summary>
        /// Creates the popout view from its XAML; this class has no code-behind logic of its own.
        /// </summary>
        public HuiPopoutView()
        {
            InitializeComponent();
        }
    }
}
