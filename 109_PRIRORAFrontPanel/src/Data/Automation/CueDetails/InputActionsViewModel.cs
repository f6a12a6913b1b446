/*
 * Connects the cue details panel to the shared automation input actions list, which is the single
 * AutomationInputActionsListViewModel.Instance, and to the GPI, MIDI and event sub-view models.
 * Whenever the list reports any property change, the handler copies the list's selected action
 * type, refreshes all three sub-view models from the list and re-raises change notifications for
 * the list properties. User actions run the other way: toggles and type changes are written into
 * the list first, and the arm and one-shot toggles are then pushed to the cue updater together
 * with the selected action index.
 */
namespace PRIRORA.FrontPanel.Data.Automation.CueDetails
{
    using System.ComponentModel;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.ViewModel.CueAutomation;
    using PRIRORA.ViewModel.Events;
    using PRIRORA.ViewModel.Routing;
    using InputActionType = PRIRORA.IOActionManagement.InputActionManager.InputActionType;

    /// <inheritdoc />
    public class InputActionsViewModel : ActionsViewModel<InputActionType>, ILoadsInAssignerScope
    {
        private readonly IUpdatesCueInputOutputAction m_cueInputActionUpdater;

        /// <summary>
        /// Initializes a new instance of the <see cref="InputActionsViewModel"/> class.
        /// </summary>
        /// <param name="eventListViewModel">The event list view model for eventAction.</param>
        /// <param name="routing">The routing view model for gpi and midi actions.</param>
        /// <param name="cueInputActionUpdater">The cue input action updater.</param>
        public InputActionsViewModel(EventListDisplayViewModel eventListViewModel, SingleSubjectRoutingViewModel routing, IUpdatesCueInputOutputAction cueInputActionUpdater) : base(eventListViewModel, routing, AutomationInputActionsListViewModel.Instance)
        {
            m_cueInputActionUpdater = cueInputActionUpdater;
            // The panel registers under the key "InputActionsSelected", so it is identified by
            // that key rather than by one of its own keys.
            SelectableViewControls = new System.Collections.Generic.Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                {
                    "InputActionsSelected", Selected
                },
            };

            // This subscription is what keeps CurrentActionType and the sub-view models in step
            // with the shared list.
            InViewModel.PropertyChanged += InViewModel_PropertyChanged;
        }

        /// <summary>
        /// Gets the list of the input actions.
        /// </summary>
        public AutomationInputActionsListViewModel InViewModel => AutomationInputActionsListViewModel.Instance;

        /// <inheritdoc />
        public override ActionsListViewModel BaseViewModel => InViewModel;

        /// <inheritdoc />
        public override IOActions.IoActionViewModel CurrentActionViewModel
        {
            get
            {
                // Only GPI, MIDI and event types have a sub-view model, and any other type yields
                // null, which the callers handle with null-conditional calls.
                switch (CurrentActionType)
                {
                    case InputActionType.GpiInputAction:
                        return GpIo;
                    case InputActionType.MidiInputAction:
                        return Midi;
                    case InputActionType.EventInputAction:
                        return Event;
                    default:
                        return null;
                }
            }
        }

        /// <inheritdoc />
        public override bool IsRoutable =>
            CurrentActionType == InputActionType.GpiInputAction || CurrentActionType == InputActionType.MidiInputAction;

        private void InViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CurrentActionType = InViewModel.SelectedActionType;
            GpIo.UpdateFromInputActionsListViewModel(InViewModel);
            Midi.UpdateFromInputActionsListViewModel(InViewModel);
            Event.UpdateFromInputActionsListViewModel(InViewModel);

            // Routing is rebuilt only when a different cue or action becomes selected, not on
            // every other property change of the list.
            if (e.PropertyName.Equals(nameof(AutomationInputActionsListViewModel.SelectedCueId)) ||
                e.PropertyName.Equals(nameof(AutomationInputActionsListViewModel.SelectedActionIndex)))
            {
                UpdateRouting();
            }

            OnPropertyChanged(nameof(InViewModel));
            OnPropertyChanged(nameof(BaseViewModel));
        }

        /// <summary>
        /// Toggles the armed status of the currently selected input action.
        /// </summary>
        public void ToggleArmed()
        {
            // The flag is flipped in the list and then read back, so the updater receives the new
            // value for the same selected index.
            InViewModel.SelectedActionArmed = !InViewModel.SelectedActionArmed;
            m_cueInputActionUpdater.SetInputActionEnable(InViewModel.SelectedActionArmed, InViewModel.SelectedActionIndex);
        }

        /// <summary>
        /// Toggles the OneShot status of the currently selected input action.
        /// </summary>
        public void ToggleOneShot()
        {
            // Follows the same order as ToggleArmed: flip the flag in the list, then send the new
            // value with the selected index.
            InViewModel.SelectedActionOneShot = !InViewModel.SelectedActionOneShot;
            m_cueInputActionUpdater.SetInputActionOneShot(InViewModel.SelectedActionOneShot, InViewModel.SelectedActionIndex);
        }

        /// <summary>
        /// Sets the current input action type.
        /// </summary>
        /// <param name="actionType">The type to set the input action.</param>
        public void SetType(InputActionType actionType)
        {
            // The local type is set before the list's type, so CurrentActionViewModel already
            // matches the new type by the time the list is updated.
            CurrentActionType = actionType;
            InViewModel.SelectedActionType = CurrentActionType;
        }

        /// <inheritdoc />
        public override void ApplySettings()
        {
            // The current sub-view model is notified before and after the list applies its
            // settings. With no sub-view model, only the list's apply runs.
            CurrentActionViewModel?.ActionWillBeApplied();
            InViewModel.ApplyCurrentSettings();
            CurrentActionViewModel?.ActionWasApplied();
        }

        /// <inheritdoc />
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Child controls load under the given scope extended by "Input.", and the extended
            // scope is disposed once loading ends.
            using (AssignerScope newAssignerScope = assignerScope.Extend("Input."))
            {
                base.LoadAllScopedChildren(newAssignerScope);
            }
        }
    }
}
