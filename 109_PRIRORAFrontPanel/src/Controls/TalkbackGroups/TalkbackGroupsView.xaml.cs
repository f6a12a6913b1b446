/*
 * Code-behind for the talkback groups view; it only loads the content defined in XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls.TalkbackGroups
{
    /// <summary>
    /// Interaction logic for TalkbackGroupsView.xaml
    /// </summary>
    public partial class TalkbackGroupsView : UserControl
    {
        public TalkbackGroupsView()
        {
            InitializeComponent();
        }
    }
}
