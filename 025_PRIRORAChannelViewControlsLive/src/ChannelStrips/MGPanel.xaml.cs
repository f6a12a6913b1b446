/*
 * Code-behind with no logic; InitializeComponent builds the element tree from the markup.
 */
using System.Windows.Controls;
using System.Windows;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    public partial class MGPanel : UserControl
    {
        public MGPanel()
        {
            InitializeComponent();
        }
    }
}
