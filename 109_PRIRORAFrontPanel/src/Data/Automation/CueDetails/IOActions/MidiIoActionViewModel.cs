namespace PRIRORA.FrontPanel.Data.Automation.CueDetails.IOActions
{
    using PRIRORA.ViewModel.CueAutomation;

    /// <summary>
    /// Edits the MIDI message of the selected MIDI action.
    /// </summary>
    public class MidiIoActionViewModel : IoActionViewModel
    {
        public MidiIoActionViewModel(ActionsListViewModel actionsViewModel, bool isInput) : base(actionsViewModel, isInput)
        {
        }
    }
}
