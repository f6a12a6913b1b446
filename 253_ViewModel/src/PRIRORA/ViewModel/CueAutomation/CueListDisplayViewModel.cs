namespace PRIRORA.ViewModel.CueAutomation
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework.Assigner;

    /// <summary>
    /// The display of the console's cue list (written from its caller, 109's EventManagerViewModel,
    /// which shows it as "AutomationCueListDisplay" and hands it to the cue event settings as their
    /// cue list reporter): it takes the cue list that the audio server's "Cue Navigator List"
    /// function sends and reports it.
    /// </summary>
    public class CueListDisplayViewModel : AssignerControlViewModel, IReportsCueList
    {
        private List<CueValueEventArgs> m_cueList = new List<CueValueEventArgs>();

        public List<CueValueEventArgs> CueList
        {
            get { return m_cueList; }
        }

        public event EventHandler CueListChanged;

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is CueListValueEventArgs cueList)
            {
                UpdateUI(() =>
                {
                    m_cueList = cueList.CueList ?? new List<CueValueEventArgs>();
                    OnPropertyChanged(nameof(CueList));
                    CueListChanged?.Invoke(this, EventArgs.Empty);
                });
            }
        }
    }
}
