namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for FGNoiseGraphDisplay.xaml
    /// </summary>
    public partial class FGNoiseGraphDisplay : GraphDisplayView
    {
        /// <summary>
        /// InitializeComponent loads the XAML layout; all other behaviour is inherited from
        /// GraphDisplayView.
        /// </summary>
        public FGNoiseGraphDisplay()
        {
            InitializeComponent();
        }
    }
}
