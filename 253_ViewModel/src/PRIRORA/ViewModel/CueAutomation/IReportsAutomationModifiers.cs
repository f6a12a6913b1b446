namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    /// Tells the automation filters whether the screen's edit mode is on and whether the selected cue may be edited.
    /// </summary>
    public interface IReportsAutomationModifiers
    {
        bool EditModeEnabled { get; }

        bool SelectedCueCanBeEdited { get; }
    }
}
