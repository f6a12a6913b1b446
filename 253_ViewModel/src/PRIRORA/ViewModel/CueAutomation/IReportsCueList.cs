using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    /// Tells the view models what the cue list is, and when it changes.
    /// </summary>
    public interface IReportsCueList
    {
        List<CueValueEventArgs> CueList { get; }

        event EventHandler CueListChanged;
    }
}
