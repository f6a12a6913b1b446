/*
 * A HeaderedContentControl whose constructor only loads the markup that defines it.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
    public partial class FXLoopView : HeaderedContentControl
    {
        public FXLoopView()
        {
            InitializeComponent();
        }
    }
}
