/*
 * A HeaderedContentControl whose code-behind only loads its XAML markup in the constructor.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
    public partial class DanteView : HeaderedContentControl
    {
        public DanteView()
        {
            InitializeComponent();
        }
    }
}
