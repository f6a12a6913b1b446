/*
 * User control defined entirely by its XAML; the constructor just calls InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    public partial class LowerContextDisplayView : UserControl
    {
        public LowerContextDisplayView()
        {
            InitializeComponent();
        }
    }
}
