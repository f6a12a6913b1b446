using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Shared.Controls.FFTOverlay
{
    /// <summary>
    /// Interaction logic for FftOverlaySettingsPopup.xaml
    /// </summary>
    public partial class FftOverlaySettingsPopup : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FftOverlaySettingsPopup"/> class.
        /// </summary>
        public FftOverlaySettingsPopup()
        {
            // InitializeComponent builds the layout from XAML; named elements stay null until it
            // returns, so later constructor code must follow it.
            InitializeComponent();
        }
    }
}
