namespace PRIRORA.FrontPanel.IOSetup.Details.Options
{
    /// <summary>
    /// Interaction logic for SampleAndFrameRatesView.xaml
    /// </summary>
    public partial class SampleAndFrameRatesView
    {
        /// <summary>
        /// InitializeComponent loads the XAML; named elements stay null until it runs.
        /// </summary>
        public SampleAndFrameRatesView()
        {
            InitializeComponent();
        }
    }
}
