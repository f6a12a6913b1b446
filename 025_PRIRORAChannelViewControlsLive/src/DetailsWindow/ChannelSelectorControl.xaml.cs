/*
 * Code-behind for a WPF user control that only loads its XAML content, with no logic here.
 */
namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for ChannelSelectorControl.xaml
    /// </summary>
    public partial class ChannelSelectorControl : System.Windows.Controls.UserControl
    {
        public ChannelSelectorControl()
        {
            InitializeComponent();
        }
    }
}
