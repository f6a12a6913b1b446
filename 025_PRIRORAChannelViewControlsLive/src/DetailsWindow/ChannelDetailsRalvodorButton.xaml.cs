/*
 * Code-behind that only loads this button control's XAML-defined content through
 * InitializeComponent and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for ChannelDetailsRalvodorButton.xaml
    /// </summary>
    public partial class ChannelDetailsRalvodorButton : UserControl
    {
        public ChannelDetailsRalvodorButton()
        {
            InitializeComponent();
        }
    }
}
