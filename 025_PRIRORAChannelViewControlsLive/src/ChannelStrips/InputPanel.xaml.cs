/*
 * Code-behind for a user control that only loads its XAML layout and adds nothing else.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    /// <summary>
    /// Interaction logic for InputPanel.xaml
    /// </summary>
    public partial class InputPanel : UserControl
    {
        #region Constructor
        public InputPanel()
        {
            InitializeComponent();
        }
        #endregion Constructor
    }
}
