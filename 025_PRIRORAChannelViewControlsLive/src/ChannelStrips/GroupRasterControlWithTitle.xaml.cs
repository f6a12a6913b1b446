/*
 * Code-behind for a WPF user control that adds no logic of its own; its constructor only loads the
 * content declared in the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    /// <summary>
    /// Interaction logic for GroupRasterControlWithTitle.xaml
    /// </summary>
    public partial class GroupRasterControlWithTitle : UserControl
    {
        public GroupRasterControlWithTitle()
        {
            this.InitializeComponent();
        }
    }
}
