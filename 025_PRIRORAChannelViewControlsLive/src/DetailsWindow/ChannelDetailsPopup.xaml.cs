using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// The channel details area under the strips; a plain page, as the window that places it binds none of its members.
    /// </summary>
    public partial class ChannelDetailsPopup : UserControl
    {
        public ChannelDetailsPopup()
        {
            InitializeComponent();
        }
    }
}
