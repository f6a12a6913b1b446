/*
 * Code-behind for a banner that is itself an Image; its constructor only loads the content defined
 * in its XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details.Banners
{
    /// <summary>
    /// Interaction logic for DualBlacklightPortBannerView.xaml
    /// </summary>
    public partial class DualBlacklightPortBannerView : Image
    {
        public DualBlacklightPortBannerView()
        {
            InitializeComponent();
        }
    }
}
