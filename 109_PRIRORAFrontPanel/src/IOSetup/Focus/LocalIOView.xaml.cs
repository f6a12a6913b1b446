/*
 * Code-behind for a HeaderedContentControl; all content comes from its XAML, loaded here.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
    public partial class LocalIOView : HeaderedContentControl
    {
        public LocalIOView()
        {
            InitializeComponent();
        }
    }
}
