namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// The view of an LED switch pressed through a hold button (a LedSwitchAssignerControlViewModel
    /// as DataContext): a short press clicks the button, which sends the switch's press; a held
    /// press raises the hold button's HoldReleased instead, for the screen to handle.
    /// </summary>
    public partial class LedSwitchHoldButtonView : AssignerControlView
    {
        public LedSwitchHoldButtonView()
        {
            InitializeComponent();
            SetDefaultAssignerControlViewModelBindings();
        }
    }
}
