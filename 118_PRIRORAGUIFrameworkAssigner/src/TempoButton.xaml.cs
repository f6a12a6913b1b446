namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// The view of a tap tempo button (a TempoButtonViewModel as DataContext): on load it builds
    /// its control in the inherited scope (AssignerControlView); each press taps the tempo as the
    /// button goes down.
    /// </summary>
    public partial class TempoButton : AssignerControlView
    {
        public TempoButton()
        {
            InitializeComponent();
            SetDefaultAssignerControlViewModelBindings();
        }
    }
}
