/*
 * Code-behind only; the constructor loads the control's XAML markup and adds nothing further.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    public partial class InsertContextControl : UserControl
    {
        public InsertContextControl()
        {
            InitializeComponent();
        }
    }
}
