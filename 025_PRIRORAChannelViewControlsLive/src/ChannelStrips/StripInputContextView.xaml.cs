/*
 * Constructor loads the XAML markup; the control adds no code of its own.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    public partial class StripInputContextView : UserControl
    {
        public StripInputContextView()
        {
            InitializeComponent();
        }
    }
}
