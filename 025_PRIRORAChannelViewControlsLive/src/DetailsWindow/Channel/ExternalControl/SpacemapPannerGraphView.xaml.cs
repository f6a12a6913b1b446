/*
 * Code-behind that only runs InitializeComponent to build the control from its XAML, with no event
 * handlers or state.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow.Channel.ExternalControl
{
    /// <summary>
    /// Interaction logic for SpacemapPannerGraphView.xaml
    /// </summary>
    public partial class SpacemapPannerGraphView : UserControl
    {
        public SpacemapPannerGraphView()
        {
            InitializeComponent();
        }
    }
}
