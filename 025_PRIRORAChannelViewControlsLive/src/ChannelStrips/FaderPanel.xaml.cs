/*
 * Code-behind for a user control that only loads its XAML layout and adds nothing else.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    /// <summary>
    /// Interaction logic for FaderPanel.xaml
    /// </summary>
    public partial class FaderPanel : UserControl
    {
        #region Constructor
        public FaderPanel()
        {
            InitializeComponent();
        }
        #endregion Constructor
    }
}
