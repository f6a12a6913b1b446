namespace PRIRORA.FrontPanel.Shared.Controls.FFTOverlay
{
    /// <summary>
    /// Interaction logic for FftOverlayLedSwitchSelectButtonView.xaml
    /// </summary>
    public partial class FftOverlayLedSwitchSelectButtonView : PRIRORA.GUIFramework.Assigner.ButtonView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FftOverlayLedSwitchSelectButtonView"/> class.
        /// </summary>
        public FftOverlayLedSwitchSelectButtonView()
        {
            // InitializeComponent loads the XAML layout; it must run before any code in this
            // constructor touches a named element, since those fields are null until then.
            InitializeComponent();
        }

    }
}
