using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details.Banners
{
    /// <summary>
    ///     Interaction logic for MadiOnBlacklightBannerView.xaml.
    /// </summary>
    public partial class MadiOnBlacklightBannerView : UserControl
    {
        /// <summary>
        ///     Initialize a new instance of the MadiOnBlacklightBannerView class.
        /// </summary>
        public MadiOnBlacklightBannerView()
        {
            // Loads the paired XAML markup; named child elements are null until this call has run.
            InitializeComponent();
        }
    }
}
