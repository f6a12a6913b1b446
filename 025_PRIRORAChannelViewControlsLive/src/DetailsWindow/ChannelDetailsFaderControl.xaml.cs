/*
 * User control whose constructor only loads its markup-defined layout, with no further code-behind
 * logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    public partial class ChannelDetailsFaderControl : UserControl
    {
        public ChannelDetailsFaderControl()
        {
            InitializeComponent();
        }
    }
}
