namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    /// Takes the cue list's request to select a cue (the automation screen passes it on to the navigator).
    /// </summary>
    public interface IUpdatesCueListSelected
    {
        void SetCueSelected(int cueId);
    }
}
