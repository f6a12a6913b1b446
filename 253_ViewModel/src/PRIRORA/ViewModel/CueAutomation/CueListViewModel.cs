namespace PRIRORA.ViewModel.CueAutomation
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework.Assigner;

    /// <summary>
    /// The automation screen's cue list panel ("SceneViewSelected"): the navigator's cues as cue view
    /// models, the selected cue, the cues marked for editing and the current cue's progress. A cue chosen
    /// in the list is handed to the cue selection updater.
    /// </summary>
    public class CueListViewModel : SelectablePanelViewModel
    {
        private readonly IUpdatesCueListSelected m_cueSelectedUpdater;
        private readonly IReportsAutomationFilters m_automationFilterReporter;
        private CueViewModel m_selectedCue;

        public CueListViewModel(IUpdatesCueListSelected cueSelectedUpdater,
                                IUpdatesCueInformation cueInformationUpdater,
                                IUpdatesCueAutoTransition cueTransitionUpdater,
                                IReportsCueList cueListReporter,
                                IReportsCueListBypasses bypassReporter,
                                IReportsAutomationModifiers automationModifierReporter,
                                IReportsAutomationFilters automationFilterReporter)
        {
            m_cueSelectedUpdater = cueSelectedUpdater;
            m_automationFilterReporter = automationFilterReporter;
            CueInformationUpdater = cueInformationUpdater;
            CueTransitionUpdater = cueTransitionUpdater;
            CueListReporter = cueListReporter;
            BypassReporter = bypassReporter;
            AutomationModifierReporter = automationModifierReporter;

            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                { "SceneViewSelected", Selected = new LedSwitchAssignerControlViewModel() }
            };
        }

        public LedSwitchAssignerControlViewModel Selected { get; private set; }

        /// <summary>What the list's views edit and show through (the navigator and the screen).</summary>
        public IUpdatesCueInformation CueInformationUpdater { get; }
        public IUpdatesCueAutoTransition CueTransitionUpdater { get; }
        public IReportsCueList CueListReporter { get; }
        public IReportsCueListBypasses BypassReporter { get; }
        public IReportsAutomationModifiers AutomationModifierReporter { get; }

        /// <summary>Every cue, in the navigator's order.</summary>
        public ObservableCollection<CueViewModel> CueList { get; } = new ObservableCollection<CueViewModel>();

        /// <summary>The cues that are not skipped, as the list shows them.</summary>
        public List<CueViewModel> NonSkippedCueList { get; private set; } = new List<CueViewModel>();

        /// <summary>Null while the navigator's selected cue is not in the list.</summary>
        public CueViewModel SelectedCue
        {
            get { return m_selectedCue; }
            private set
            {
                m_selectedCue = value;
                OnPropertyChanged(nameof(SelectedCue));
            }
        }

        /// <summary>The selected cue's place among the cues shown; -1 when it is not shown.</summary>
        public int SelectedCueIndex => SelectedCue == null ? -1 : NonSkippedCueList.IndexOf(SelectedCue);

        public int SelectedCueUniqueId => SelectedCue?.UniqueId ?? -1;

        /// <summary>Asks for the cue to be selected; the list follows once the navigator shows it.</summary>
        public void RequestSelectCue(int uniqueId)
        {
            m_cueSelectedUpdater.SetCueSelected(uniqueId);
        }

        /// <summary>
        /// Takes the navigator's cue list: a cue already listed keeps its view model (its edit mark and
        /// notes shown), the others are made, and those gone are dropped.
        /// </summary>
        public void UpdateCueListFromEventArgs(CueNavigatorValueEventArgs cueListParams)
        {
            var previous = CueList.ToDictionary(cue => cue.UniqueId);
            CueList.Clear();
            foreach (var cue in cueListParams.CueList ?? new List<CueValueEventArgs>())
            {
                CueViewModel cueViewModel;
                if (previous.TryGetValue(cue.UniqueId, out cueViewModel))
                    cueViewModel.Cue = cue;
                else
                    cueViewModel = new CueViewModel(cue);

                cueViewModel.IsSelected = cue.UniqueId == cueListParams.SelectedCueId;
                cueViewModel.IsLocked = IsLocked(cue, m_automationFilterReporter.LockMode);
                CueList.Add(cueViewModel);
            }

            NonSkippedCueList = CueList.Where(cue => !cue.Cue.Skip).ToList();
            OnPropertyChanged(nameof(NonSkippedCueList));
            SelectedCue = CueList.FirstOrDefault(cue => cue.IsSelected);
        }

        /// <summary>The cue's lock: the cue's own, unless the lock mode locks or unlocks every cue.</summary>
        private bool IsLocked(CueValueEventArgs cue, CueLockMode lockMode)
        {
            switch (lockMode)
            {
                case CueLockMode.AllLocked:
                    return true;
                case CueLockMode.AllUnlocked:
                    return false;
                default:
                    return cue.Locked;
            }
        }

        /// <summary>Shows the progress on the cue it belongs to; every other cue shows none.</summary>
        public void UpdateCueListProgressValues(int cueId, double crossfadeProgress, double transitionProgress)
        {
            foreach (var cue in CueList)
            {
                var isProgressCue = cue.UniqueId == cueId;
                cue.CrossfadeProgress = isProgressCue ? crossfadeProgress : 0;
                cue.TransitionProgress = isProgressCue ? transitionProgress : 0;
            }
        }

        /// <summary>Clears every cue's edit mark (edit mode left).</summary>
        public void ResetEditCell()
        {
            foreach (var cue in CueList)
                cue.IsEditing = false;
        }
    }
}
