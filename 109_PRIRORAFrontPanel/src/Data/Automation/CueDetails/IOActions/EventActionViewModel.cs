namespace PRIRORA.FrontPanel.Data.Automation.CueDetails.IOActions
{
    using PRIRORA.ViewModel.CueAutomation;
    using PRIRORA.ViewModel.Events;

    /// <summary>
    /// Picks the event (and its module) of the selected event action from the event list.
    /// </summary>
    public class EventActionViewModel : IoActionViewModel
    {
        public EventActionViewModel(ActionsListViewModel actionsViewModel, EventListDisplayViewModel eventListViewModel, bool isInput)
            : base(actionsViewModel, isInput)
        {
            EventList = eventListViewModel;
        }

        public EventListDisplayViewModel EventList { get; }

        /// <summary>
        /// Makes the given event and module the selected action's, to be sent when applied.
        /// </summary>
        public void SetEventAndEventModuleUniqueId(int eventUniqueId, int eventModuleUniqueId)
        {
            ActionsViewModel.SelectedActionEventUniqueId = eventUniqueId;
            ActionsViewModel.SelectedActionEventModuleUniqueId = eventModuleUniqueId;
            OnPropertyChanged(nameof(ActionsViewModel));
        }
    }
}
