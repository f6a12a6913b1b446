using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details.Banners
{
    /// <summary>
    ///     Interaction logic for XLightBannerView.xaml.
    /// </summary>
    public partial class XLightBannerView : UserControl
    {
        /// <summary>
        ///     Initialize a new instance of the XLightBannerView class.
        /// </summary>
        public XLightBannerView()
        {
            // Loads the paired XAML markup; named child elements are null until this call has run.
            InitializeComponent();
        }
    }
}
