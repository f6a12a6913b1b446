namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    /// An automation panel that edits its filter: told when the screen's edit mode changes, and given the sidebar's edit commands.
    /// </summary>
    public interface IEditsAutomation
    {
        void EditModeEnabledChanged();

        void ApplyEditCommand(EditType editType);
    }
}
