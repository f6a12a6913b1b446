/*
 * Code-behind whose constructor only runs InitializeComponent, building the control from its XAML
 * markup.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    public partial class StripInputOutputRoutesContextView : UserControl
    {
        public StripInputOutputRoutesContextView()
        {
            InitializeComponent();
        }
    }
}
