namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    /// Sends the selected cue's edit group and notes to the cue list.
    /// </summary>
    public interface IUpdatesCueInformation
    {
        void SetGroupValue(int groupId);

        void SetCueNewNotes(string newNotes);
    }
}
