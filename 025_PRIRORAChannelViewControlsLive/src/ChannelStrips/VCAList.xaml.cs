/*
 * Code-behind with no logic; the list's content is defined in XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    public partial class VCAList : UserControl
    {
        public VCAList()
        {
            InitializeComponent();
        }
    }
}
