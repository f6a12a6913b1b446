/*
 * Code-behind that only loads the upper context display's XAML layout and adds no behaviour of its
 * own.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    /// <summary>
    /// Interaction logic for UpperContextDisplayView.xaml
    /// </summary>
    public partial class UpperContextDisplayView : UserControl
    {
        public UpperContextDisplayView()
        {
            this.InitializeComponent();
        }
    }
}
