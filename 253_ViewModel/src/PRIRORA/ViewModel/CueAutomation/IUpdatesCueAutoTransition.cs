using PRIRORA.NetworkTypes.TimecodeLib;

namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    /// Sends the selected cue's auto transition time to the cue list.
    /// </summary>
    public interface IUpdatesCueAutoTransition
    {
        void SetAutoTransitionTime(Timecode autoTransitionTime);
    }
}
