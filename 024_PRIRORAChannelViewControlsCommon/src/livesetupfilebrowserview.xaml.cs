/*
 * Code-behind for LiveSetupFileBrowserView; its constructor only loads the XAML-defined content
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Common
{
    /// <summary>
    /// Interaction logic for LiveSetupFileBrowserView.xaml
    /// </summary>
    public partial class LiveSetupFileBrowserView : UserControl
    {
        public LiveSetupFileBrowserView()
        {
            this.InitializeComponent();
        }
    }
}
