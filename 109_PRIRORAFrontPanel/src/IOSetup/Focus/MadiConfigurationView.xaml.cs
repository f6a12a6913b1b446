/*
 * A HeaderedContentControl whose constructor does nothing except load its XAML-defined content.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
    public partial class MadiConfigurationView : HeaderedContentControl
    {
        public MadiConfigurationView()
        {
            InitializeComponent();
        }
    }
}
