/*
 * A HeaderedContentControl whose constructor only loads its XAML markup via InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
    public partial class InternalIOView : HeaderedContentControl
    {
        public InternalIOView()
        {
            InitializeComponent();
        }
    }
}
