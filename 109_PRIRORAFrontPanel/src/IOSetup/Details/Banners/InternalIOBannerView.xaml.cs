using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details.Banners
{
    /// <summary>
    ///     Interaction logic for InternalIOBannerView.xaml.
    /// </summary>
    public partial class InternalIOBannerView : Control
    {
        /// <summary>
        ///     Initialize a new instance of the InternalIOBannerView class.
        /// </summary>
        public InternalIOBannerView()
        {
            // Loads the paired XAML markup; template and properties declared there take effect
            // only after this call.
            InitializeComponent();
        }
    }
}
