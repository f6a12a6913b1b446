using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details.Banners
{
    /// <summary>
    ///     Interaction logic for SingleBlacklightHorizontalPortBannerView.xaml.
    /// </summary>
    public partial class SingleBlacklightHorizontalPortBannerView : Image
    {
        /// <summary>
        ///     Initialize a new instance of the SingleBlacklightHorizontalPortBannerView class.
        /// </summary>
        public SingleBlacklightHorizontalPortBannerView()
        {
            // Loads the paired XAML markup; the source and layout set there stay unset on this
            // Image until this call returns.
            InitializeComponent();
        }
    }
}
