namespace PRIRORA.FrontPanel.Data.Automation.CueDetails.IOActions
{
    using PRIRORA.ViewModel.CueAutomation;

    /// <summary>
    /// Edits the GPIOs of the selected GPI (input) or GPO (output) action.
    /// </summary>
    public class GpIoActionViewModel : IoActionViewModel
    {
        public GpIoActionViewModel(ActionsListViewModel actionsViewModel, bool isInput) : base(actionsViewModel, isInput)
        {
        }
    }
}
