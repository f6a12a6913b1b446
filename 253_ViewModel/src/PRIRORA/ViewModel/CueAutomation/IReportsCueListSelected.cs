using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    /// Tells the cue view models which cue of the cue list is selected, and when that changes.
    /// </summary>
    public interface IReportsCueListSelected
    {
        CueValueEventArgs SelectedCue { get; }

        event EventHandler SelectedCueChanged;
    }
}
