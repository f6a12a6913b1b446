namespace PRIRORA.FrontPanel.Data.Automation.CueDetails
{
    using System.ComponentModel;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.ViewModel.CueAutomation;
    using PRIRORA.ViewModel.Events;
    using PRIRORA.ViewModel.Routing;

    /// <summary>
    /// The cue details' output actions panel: the selected output action of the selected cue, its
    /// type, fire point, armed and one-shot flags, and its editors.
    /// </summary>
    public class OutputActionsViewModel : ActionsViewModel<OutputActionType>, ILoadsInAssignerScope
    {
        public OutputActionsViewModel(EventListDisplayViewModel eventListViewModel, SingleSubjectRoutingViewModel routing, IUpdatesCueInputOutputAction cueOutputActionUpdater)
            : base(eventListViewModel, routing, AutomationOutputActionsListViewModel.Instance)
        {
            SelectableViewControls = new System.Collections.Generic.Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                {
                    "OutputActionsSelected", Selected
                },
            };

            OutViewModel.PropertyChanged += OutViewModel_PropertyChanged;
        }

        public AutomationOutputActionsListViewModel OutViewModel => AutomationOutputActionsListViewModel.Instance;

        public override ActionsListViewModel BaseViewModel => OutViewModel;

        public override IOActions.IoActionViewModel CurrentActionViewModel
        {
            get
            {
                switch (CurrentActionType)
                {
                    case OutputActionType.Gpo:
                        return GpIo;
                    case OutputActionType.Midi:
                        return Midi;
                    case OutputActionType.Event:
                        return Event;
                    default:
                        return null;
                }
            }
        }

        public override bool IsRoutable =>
            CurrentActionType == OutputActionType.Gpo || CurrentActionType == OutputActionType.Midi;

        public CueOutputActionFirePoint CurrentActionFirePoint => OutViewModel.SelectedActionFirePoint;

        private void OutViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CurrentActionType = OutViewModel.SelectedActionType;
            GpIo.UpdateFromOutputActionsListViewModel(OutViewModel);
            Midi.UpdateFromOutputActionsListViewModel(OutViewModel);
            Event.UpdateFromOutputActionsListViewModel(OutViewModel);

            if (e.PropertyName.Equals(nameof(AutomationOutputActionsListViewModel.SelectedCueId)) ||
                e.PropertyName.Equals(nameof(AutomationOutputActionsListViewModel.SelectedActionIndex)))
            {
                UpdateRouting();
            }

            OnPropertyChanged(nameof(OutViewModel));
            OnPropertyChanged(nameof(BaseViewModel));
            OnPropertyChanged(nameof(CurrentActionFirePoint));
        }

        /// <summary>
        /// Toggles the armed flag of the selected output action and sends the action with it.
        /// </summary>
        public void ToggleArmed()
        {
            OutViewModel.ArmOneShot(!OutViewModel.SelectedActionArmed, OutViewModel.SelectedActionOneShot);
        }

        public void ToggleOneShot()
        {
            OutViewModel.ArmOneShot(OutViewModel.SelectedActionArmed, !OutViewModel.SelectedActionOneShot);
        }

        public void SetType(OutputActionType actionType)
        {
            CurrentActionType = actionType;
            OutViewModel.SelectedActionType = CurrentActionType;
        }

        /// <summary>
        /// Sets the selected output action's fire point and sends it to the cue.
        /// </summary>
        public void SetFirePoint(CueOutputActionFirePoint firePoint)
        {
            OutViewModel.SelectedActionFirePoint = firePoint;
            OutViewModel.SendFirePoint();
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            using (AssignerScope newAssignerScope = assignerScope.Extend("Output."))
            {
                base.LoadAllScopedChildren(newAssignerScope);
            }
        }
    }
}
