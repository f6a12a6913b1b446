/*
 * User control whose constructor only loads its markup-defined layout and adds no behavior.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    public partial class ChannelConfigControl : UserControl
    {
        public ChannelConfigControl()
        {
            InitializeComponent();
        }
    }
}
