/*
 * Code-behind for the user keys control popout view; its constructor only loads the XAML-defined
 * layout.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips.UserKeysControl
{
    /// <summary>
    /// Interaction logic for UserKeysControlPopoutView.xaml
    /// </summary>
    public partial class UserKeysControlPopoutView
    {
        public UserKeysControlPopoutView()
        {
            InitializeComponent();
        }

    }
}
