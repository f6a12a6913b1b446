/*
 * Code-behind only; layout and behaviour come from XAML loaded at construction.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    public partial class ProcessingView : UserControl
    {
        public ProcessingView()
        {
            InitializeComponent();
        }
    }
}
