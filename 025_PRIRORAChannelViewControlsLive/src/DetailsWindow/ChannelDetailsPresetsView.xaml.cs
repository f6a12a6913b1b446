/*
 * Code-behind for a WPF user control that only loads its XAML content and holds no logic or state.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for ChannelDetailsPresetsView.xaml
    /// </summary>
    public partial class ChannelDetailsPresetsView : System.Windows.Controls.UserControl
    {
        public ChannelDetailsPresetsView()
        {
            InitializeComponent();
        }
    }
}
