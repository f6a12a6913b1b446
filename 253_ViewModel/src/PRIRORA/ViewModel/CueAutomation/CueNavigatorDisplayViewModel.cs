namespace PRIRORA.ViewModel.CueAutomation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.InputActionLib;
    using PRIRORA.NetworkTypes.TimecodeLib;
    using PRIRORA.UIFramework.Assigner;

    /// <summary>
    /// The automation screen's cue navigator display ("Cue Navigator Display"): keeps the cue list the
    /// audio server shows and the progress of the current cue, and sends the cue commands (select, fire,
    /// delete, copy, move, rename, renumber, group, notes, auto transition, trigger time) to the function.
    /// </summary>
    public class CueNavigatorDisplayViewModel : AssignerControlViewModel, IUpdatesCueInformation, IUpdatesCueAutoTransition, IReportsCueList,
                                               IUpdatesCueTriggerTime, IUpdatesCueInputOutputAction
    {
        private CueNavigatorValueEventArgs m_cueListParams;
        private int m_currentProgressCueId;
        private double m_currentCueCrossfadeProgress;
        private double m_currentCueTransitionProgress;

        /// <summary>The navigator's last cue list and its settings; null until the first arrives.</summary>
        public CueNavigatorValueEventArgs CueListParams
        {
            get { return m_cueListParams; }
            private set
            {
                m_cueListParams = value;
                OnPropertyChanged(nameof(CueListParams));
                OnPropertyChanged(nameof(SelectedCueCanBeEdited));
                CueListChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The navigator's cues; empty until the first cue list arrives.</summary>
        public List<CueValueEventArgs> CueList
        {
            get { return m_cueListParams?.CueList ?? new List<CueValueEventArgs>(); }
        }

        public event EventHandler CueListChanged;

        /// <summary>The cue whose cross-fade and transition progress are shown.</summary>
        public int CurrentProgressCueId
        {
            get { return m_currentProgressCueId; }
        }

        public double CurrentCueCrossfadeProgress
        {
            get { return m_currentCueCrossfadeProgress; }
        }

        public double CurrentCueTransitionProgress
        {
            get { return m_currentCueTransitionProgress; }
        }

        /// <summary>
        /// The selected cue may be edited unless every cue is locked, or, where each cue has its own
        /// lock, it is locked; false while no cue is selected.
        /// </summary>
        public bool SelectedCueCanBeEdited
        {
            get
            {
                var selectedCue = SelectedCue;
                if (selectedCue == null)
                    return false;

                switch (m_cueListParams.LockMode)
                {
                    case CueLockMode.AllLocked:
                        return false;
                    case CueLockMode.AllUnlocked:
                        return true;
                    default:
                        return !selectedCue.Locked;
                }
            }
        }

        private CueValueEventArgs SelectedCue
        {
            get
            {
                var cueListParams = m_cueListParams;
                return cueListParams?.CueList?.FirstOrDefault(cue => cue.UniqueId == cueListParams.SelectedCueId);
            }
        }

        private int? SelectedCueId
        {
            get { return m_cueListParams?.SelectedCueId; }
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            var cueListParams = valueEventArgs as CueNavigatorValueEventArgs;
            if (cueListParams != null)
            {
                UpdateUI(() => CueListParams = cueListParams);
                return;
            }

            var progress = valueEventArgs as CueNavigatorCrossfadeTransitionProgressValueEventArgs;
            if (progress != null)
            {
                UpdateUI(() =>
                {
                    m_currentProgressCueId = progress.UniqueId;
                    m_currentCueCrossfadeProgress = progress.CrossfadeProgress;
                    m_currentCueTransitionProgress = progress.TransitionProgress;
                    OnPropertyChanged(nameof(CurrentProgressCueId));
                    OnPropertyChanged(nameof(CurrentCueCrossfadeProgress));
                    OnPropertyChanged(nameof(CurrentCueTransitionProgress));
                });
            }
        }

        private void Send(ValueEventArgs command)
        {
            EventAssignerControl?.Send(command);
        }

        public void SetCueSelected(int cueId)
        {
            Send(new SelectCueValueEventArgs(cueId));
        }

        public void FireCue(int cueId)
        {
            Send(new FireCueValueEventArgs(cueId));
        }

        /// <summary>Deletes each cue of the list; an empty list sends nothing.</summary>
        public void DeleteCue(List<int> cueIds)
        {
            foreach (var cueId in cueIds)
                Send(new DeleteCueValueEventArgs(cueId));
        }

        /// <summary>Copies the cues of the list to the selected cue's place.</summary>
        public void CopyCue(List<int> cueIds)
        {
            Send(new DuplicateCueValueEventArgs(SelectedCueId, cueIds));
        }

        /// <summary>Moves the cues of the list to the selected cue's place.</summary>
        public void MoveCue(List<int> cueIds)
        {
            Send(new MoveCueValueEventArgs(SelectedCueId, cueIds));
        }

        /// <summary>The edits below apply to the selected cue; with none selected they send nothing.</summary>
        public void SetCueNewName(string newName)
        {
            if (SelectedCueId.HasValue)
                Send(new SetCueNameValueEventArgs(SelectedCueId.Value, newName));
        }

        public void SetCueNewNumber(string newNumber)
        {
            if (SelectedCueId.HasValue)
                Send(new SetCueNumberValueEventArgs(SelectedCueId.Value, newNumber));
        }

        public void SetCueNewNotes(string newNotes)
        {
            if (SelectedCueId.HasValue)
                Send(new SetCueNotesValueEventArgs(SelectedCueId.Value, newNotes));
        }

        public void SetGroupValue(int groupId)
        {
            if (SelectedCueId.HasValue)
                Send(new SetCueGroupValueEventArgs(SelectedCueId.Value, new CueGroupId(groupId)));
        }

        public void SetAutoTransitionTime(Timecode autoTransitionTime)
        {
            if (SelectedCueId.HasValue)
                Send(new SetCueTransitionTimeValueEventArgs(SelectedCueId.Value, autoTransitionTime));
        }

        /// <summary>The trigger time is the selected cue's input action 0.</summary>
        private const int TriggerTimeInputActionIndex = 0;

        public void SetTriggerTime(TimecodeInputActionEventArgs triggerTime)
        {
            if (SelectedCueId.HasValue)
                Send(new InputActionCmdEventArgs(SelectedCueId.Value, TriggerTimeInputActionIndex, new InputActionCmdDataSet(triggerTime)));
        }

        public void SetTriggerTimeOneShot(bool oneShot)
        {
            if (SelectedCueId.HasValue)
                Send(new InputActionCmdEventArgs(SelectedCueId.Value, TriggerTimeInputActionIndex, new InputActionCmdDataSetOneShot(oneShot)));
        }

        public void SetTriggerTimeEnable(bool enable)
        {
            if (SelectedCueId.HasValue)
                Send(new InputActionCmdEventArgs(SelectedCueId.Value, TriggerTimeInputActionIndex, new InputActionCmdDataSetEnabled(enable)));
        }

        public void SetInputActionEnable(bool enable, int inputActionIndex)
        {
            if (SelectedCueId.HasValue)
                Send(new InputActionCmdEventArgs(SelectedCueId.Value, inputActionIndex, new InputActionCmdDataSetEnabled(enable)));
        }

        public void SetInputActionOneShot(bool oneShot, int inputActionIndex)
        {
            if (SelectedCueId.HasValue)
                Send(new InputActionCmdEventArgs(SelectedCueId.Value, inputActionIndex, new InputActionCmdDataSetOneShot(oneShot)));
        }
    }
}
