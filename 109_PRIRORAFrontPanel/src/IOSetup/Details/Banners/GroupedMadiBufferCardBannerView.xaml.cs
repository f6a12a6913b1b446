using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details.Banners
{
    /// <summary>
    ///     Interaction logic for GroupedMadiBufferCardBannerView.xaml.
    /// </summary>
    public partial class GroupedMadiBufferCardBannerView : Image
    {
        /// <summary>
        ///     Initialize a new instance of the GroupedMadiBufferCardBannerView class.
        /// </summary>
        public GroupedMadiBufferCardBannerView()
        {
            // Loads the paired XAML markup; properties set there stay unset on this Image until
            // this call returns.
            InitializeComponent();
        }
    }
}
