/*
 * Code-behind for a headered content control; its constructor only loads the matching XAML layout
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
    /// <summary>
    /// Interaction logic for BulkIOConfigurationView.xaml
    /// </summary>
    public partial class BulkIOConfigurationView : HeaderedContentControl
    {
        public BulkIOConfigurationView()
        {
            InitializeComponent();
        }
    }
}
