/*
 * A HeaderedContentControl whose only code-behind step is loading its XAML markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
    public partial class MadiBufferCardView : HeaderedContentControl
    {
        public MadiBufferCardView()
        {
            InitializeComponent();
        }
    }
}
