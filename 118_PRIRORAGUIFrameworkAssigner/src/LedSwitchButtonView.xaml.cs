namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// The view of an LED switch (a LedSwitchAssignerControlViewModel as DataContext): on load it
    /// builds its control in the inherited scope (AssignerControlView), its button shows the
    /// function's legend and LED and sends a press when clicked.
    /// </summary>
    public partial class LedSwitchButtonView : AssignerControlView
    {
        public LedSwitchButtonView()
        {
            InitializeComponent();
            // InputValid and OutputValid follow the view model, so OnInputValidChanged runs for
            // derived switches (RegularButton tells its parents).
            SetDefaultAssignerControlViewModelBindings();
        }
    }
}
