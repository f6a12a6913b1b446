namespace PRIRORA.FrontPanel.Data.Automation.CueDetails.IOActions
{
    using PRIRORA.ViewModel.CueAutomation;

    /// <summary>
    /// Base of the editors of one kind of cue action (GPIO, MIDI, event) on an input or output
    /// actions list; the editor shows and edits the list's selected action.
    /// </summary>
    public abstract class IoActionViewModel : UIFramework.ViewModel
    {
        protected IoActionViewModel(ActionsListViewModel actionsViewModel, bool isInput)
        {
            ActionsViewModel = actionsViewModel;
            IsInput = isInput;
        }

        /// <summary>
        /// The actions list whose selected action this editor edits.
        /// </summary>
        public ActionsListViewModel ActionsViewModel { get; }

        public bool IsInput { get; }

        /// <summary>
        /// The input list changed: the editor shows its selected action anew.
        /// </summary>
        public void UpdateFromInputActionsListViewModel(AutomationInputActionsListViewModel inputActionsListViewModel)
        {
            OnPropertyChanged(nameof(ActionsViewModel));
        }

        /// <summary>
        /// The output list changed: the editor shows its selected action anew.
        /// </summary>
        public void UpdateFromOutputActionsListViewModel(AutomationOutputActionsListViewModel outputActionsListViewModel)
        {
            OnPropertyChanged(nameof(ActionsViewModel));
        }

        /// <summary>
        /// Called before the list sends the edited action.
        /// </summary>
        public virtual void ActionWillBeApplied()
        {
        }

        /// <summary>
        /// Called after the list sent the edited action: the editor shows the list again.
        /// </summary>
        public virtual void ActionWasApplied()
        {
            OnPropertyChanged(nameof(ActionsViewModel));
        }
    }
}
