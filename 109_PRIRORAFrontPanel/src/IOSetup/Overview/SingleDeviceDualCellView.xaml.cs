/*
 * HeaderedContentControl with header and body presentation supplied by XAML; construction only
 * loads that markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Overview
{
    /// <summary>
    /// Interaction logic for SingleDeviceDualCellView.xaml
    /// </summary>
    public partial class SingleDeviceDualCellView : HeaderedContentControl
    {
        public SingleDeviceDualCellView()
        {
            InitializeComponent();
        }
    }
}
