using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details.Banners
{
    /// <summary>
    ///     Interaction logic for SingleBlacklightVerticalPortBannerView.xaml.
    /// </summary>
    public partial class SingleBlacklightVerticalPortBannerView : Image
    {
        /// <summary>
        ///     Initialize a new instance of the SingleBlacklightVerticalPortBannerView class.
        /// </summary>
        public SingleBlacklightVerticalPortBannerView()
        {
            // Loads the paired XAML markup; the source and layout set there stay unset on this
            // Image until this call returns.
            InitializeComponent();
        }
    }
}
