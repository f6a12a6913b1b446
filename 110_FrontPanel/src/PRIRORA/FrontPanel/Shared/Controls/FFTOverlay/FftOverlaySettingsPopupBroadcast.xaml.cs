using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Shared.Controls.FFTOverlay
{
    /// <summary>
    /// Interaction logic for FftOverlaySettingsPopupBroadcast.xaml
    /// </summary>
    public partial class FftOverlaySettingsPopupBroadcast : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FftOverlaySettingsPopupBroadcast"/> class.
        /// </summary>
        public FftOverlaySettingsPopupBroadcast()
        {
            // InitializeComponent loads the broadcast layout from XAML; anything added to this
            // constructor that uses named elements must come after it.
            InitializeComponent();
        }
    }
}
