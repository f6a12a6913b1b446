/*
 * HeaderedContentControl whose header and content presentation come from its XAML; the constructor
 * only loads that markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Overview
{
    /// <summary>
    /// Interaction logic for ChainedDevicesDualCellView.xaml
    /// </summary>
    public partial class ChainedDevicesDualCellView : HeaderedContentControl
    {
        public ChainedDevicesDualCellView()
        {
            InitializeComponent();
        }
    }
}
