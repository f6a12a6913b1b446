/*
 * Code-behind for a user control whose whole content and behaviour live in its XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    public partial class InputSectionContextView : UserControl
    {
        public InputSectionContextView()
        {
            InitializeComponent();
        }
    }
}
