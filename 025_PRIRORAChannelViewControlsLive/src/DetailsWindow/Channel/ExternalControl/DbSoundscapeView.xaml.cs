/*
 * Code-behind that only runs InitializeComponent to load the control from its XAML, with no
 * handlers or state.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow.Channel.ExternalControl
{
	/// <summary>
    /// Interaction logic for DbSoundscapeView.xaml
    /// </summary>
    public partial class DbSoundscapeView : UserControl
    {
        public DbSoundscapeView()
        {
            InitializeComponent();
        }
    }
}
