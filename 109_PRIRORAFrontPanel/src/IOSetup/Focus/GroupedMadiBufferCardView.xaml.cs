/*
 * A HeaderedContentControl whose code-behind does nothing beyond loading its XAML-defined layout.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
    public partial class GroupedMadiBufferCardView : HeaderedContentControl
    {
        public GroupedMadiBufferCardView()
        {
            InitializeComponent();
        }
    }
}
