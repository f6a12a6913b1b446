using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    /// Tells the cue list how the cues' locks apply (each cue its own, or all locked or unlocked).
    /// </summary>
    public interface IReportsAutomationFilters
    {
        CueLockMode LockMode { get; }
    }
}
