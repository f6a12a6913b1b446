/*
 * Constructor loads the XAML; the panel defines nothing else in code.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    public partial class VCAPanel : UserControl
    {
        public VCAPanel()
        {
            InitializeComponent();
        }
    }
}
