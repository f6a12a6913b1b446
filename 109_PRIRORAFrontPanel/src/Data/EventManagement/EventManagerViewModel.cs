using System;
using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.CueAutomation;
using PRIRORA.ViewModel.Events;
using PRIRORA.ViewModel.Routing;

namespace PRIRORA.FrontPanel.Data.EventManagement {
    /// <summary>
    /// Coordinates the event list, the selected event with its source and destination, cues and
    /// routing queries, and commits module settings changes for the selected source or destination.
    /// </summary>
    public class EventManagerViewModel : ContainerViewModel, PRIRORA.ViewModel.Events.ICommitsEventModuleSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventManagerViewModel" /> class.
        /// </summary>
        public EventManagerViewModel() {
            m_cueListViewModel = new CueListDisplayViewModel();
            m_editingEventIds = new List<int>();

            // One context provider is shared by both routing views and both routed-domain queries.
            var serviceClientQueryProvider = new PRIRORA.Routing.ViewModels.ServiceClientContextProvider(GetType().ToString());
            AddChildren(
                ListViewModel = new EventListDisplayViewModel(null),
                SelectedEventViewModel = new EventDisplayViewModel(),
                SelectedEventSourceViewModel = new EventSourceDisplayViewModel(new Dictionary<int, EventSource>()),
                SelectedEventDestinationViewModel = new EventDestinationDisplayViewModel(new Dictionary<int, EventDestination>()),
                StatesViewModel = new EventStatesDisplayViewModel(ListViewModel, SelectedEventViewModel, SelectedEventSourceViewModel, SelectedEventDestinationViewModel),

                SourceRouting = new SingleSubjectRoutingViewModel(serviceClientQueryProvider, GroupingMode.Logical),
                DestinationRouting = new SingleSubjectRoutingViewModel(serviceClientQueryProvider, GroupingMode.Logical),
                SourceRoutedQueryViewModel = new RoutedDomainsQueryViewModel(serviceClientQueryProvider),
                DestRoutedQueryViewModel = new RoutedDomainsQueryViewModel(serviceClientQueryProvider),
                
                m_cueListViewModel,
                New = new LedSwitchAssignerControlViewModel(),
                Duplicate = new LedSwitchAssignerControlViewModel(),
                Delete = new LedSwitchAssignerControlViewModel(),
                AddSource = new LedSwitchAssignerControlViewModel(),
                AddDestination = new LedSwitchAssignerControlViewModel(),
                RemoveSource = new LedSwitchAssignerControlViewModel(),
                RemoveDestination = new LedSwitchAssignerControlViewModel(),

                ExtendedLabels = new ExtendedLabelGroupViewModel(12, "EventManagerLabel.")
            );

            // Cue source and destination settings report to this instance's cue list; a later
            // EventManagerViewModel replaces the reporter.
            CueEventSourceSettings.CueListReporter = m_cueListViewModel;
            CueEventDestinationSettings.CueListReporter = m_cueListViewModel;

            ListViewModel.EventEnabledStateChanged += EventList_EventEnabledStateChanged;
            SelectedEventSourceViewModel.EventSourceSettingsChanged += SelectedEventSource_SettingsChanged;
            SelectedEventDestinationViewModel.EventDestinationSettingsChanged += SelectedEventDestination_SettingsChanged;
            // On losing the connection, every displayed event, source and destination is cleared.
            if (s_connectionSubscriber != null) {
                Singleton<Connectivity>.Instance.ActiveConnectionChanged -= s_connectionSubscriber.OnActiveConnectionChanged;
            }
            s_connectionSubscriber = this;
            Singleton<Connectivity>.Instance.ActiveConnectionChanged += OnActiveConnectionChanged;
        }

        /// <summary>
        /// Gets the list view model.
        /// </summary>
        /// <value>The list view model.</value>
        public EventListDisplayViewModel ListViewModel { get; }

        /// <summary>
        /// Gets the states view model.
        /// </summary>
        /// <value>The states view model.</value>
        public EventStatesDisplayViewModel StatesViewModel { get; }

        /// <summary>
        /// Gets the selected event view model.
        /// </summary>
        /// <value>The selected event view model.</value>
        public EventDisplayViewModel SelectedEventViewModel { get; }

        /// <summary>
        /// Gets the selected event source view model.
        /// </summary>
        /// <value>The selected event source view model.</value>
        public EventSourceDisplayViewModel SelectedEventSourceViewModel { get; }

        /// <summary>
        /// Gets the selected event destination view model.
        /// </summary>
        /// <value>The selected event destination view model.</value>
        public EventDestinationDisplayViewModel SelectedEventDestinationViewModel { get; }


        /// <summary>
        /// Gets the NEW button.
        /// </summary>
        /// <value>The new.</value>
        public LedSwitchAssignerControlViewModel New { get; }

        /// <summary>
        /// Gets the duplicate button.
        /// </summary>
        /// <value>The duplicate.</value>
        public LedSwitchAssignerControlViewModel Duplicate { get; }

        /// <summary>
        /// Gets the DELETE button.
        /// </summary>
        /// <value>The delete.</value>
        public LedSwitchAssignerControlViewModel Delete { get; }

        /// <summary>
        /// Gets the Add Source button.
        /// </summary>
        /// <value>The Add Source.</value>
        public LedSwitchAssignerControlViewModel AddSource { get; }

        /// <summary>
        /// Gets the Add Destination button.
        /// </summary>
        /// <value>The Add Destination.</value>
        public LedSwitchAssignerControlViewModel AddDestination { get; }

        /// <summary>
        /// Gets the Add REMOVE SOURCE.
        /// </summary>
        /// <value>The REMOVE SOURCE.</value>
        public LedSwitchAssignerControlViewModel RemoveSource { get; }

        /// <summary>
        /// Gets the REMOVE DESTINATION.
        /// </summary>
        /// <value>The REMOVE DESTINATION.</value>
        public LedSwitchAssignerControlViewModel RemoveDestination { get; }

        /// <summary>
        /// Gets or sets the source routing.
        /// </summary>
        /// <value>
        /// The source routing.
        /// </value>
        public SingleSubjectRoutingViewModel SourceRouting { get; internal set; }


        /// <summary>
        /// Gets or sets the destination routing.
        /// </summary>
        /// <value>
        /// The destination routing.
        /// </value>
        public SingleSubjectRoutingViewModel DestinationRouting { get; internal set; }

        /// <summary>
        /// Gets or sets the source routed query.
        /// </summary>
        /// <value>
        /// The source routed query.
        /// </value>
        public RoutedDomainsQueryViewModel SourceRoutedQueryViewModel { get; internal set; }

        /// <summary>
        /// Gets or sets the destination routed query.
        /// </summary>
        /// <value>
        /// The destination routed query.
        /// </value>
        public RoutedDomainsQueryViewModel DestRoutedQueryViewModel { get; internal set; }

        public ExtendedLabelGroupViewModel ExtendedLabels { get; }

        /// <summary>
        /// Returns the live list, not a copy, so callers see later changes but should change it
        /// only through SetIsEditingEvent or ToggleEditingEvent, which raise the change notices.
        /// </summary>
        public List<int> EditingEventIds => m_editingEventIds;


        /// <summary>
        /// Occurs when [editing event ids changed].
        /// </summary>
        public event EventHandler EditingEventIdsChanged;

        /// <summary>
        /// Called when [editing event ids changed].
        /// </summary>
        private void OnEditingEventIdsChanged() {
            EditingEventIdsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [event enabled state changed].
        /// </summary>
        public event EventHandler<IntValueEventArgs> EventEnabledStateChanged;

        /// <summary>
        /// Called when [event enabled state changed].
        /// </summary>
        /// <param name="eventUniqueId">The event unique id.</param>
        private void OnEventEnabledStateChanged(int eventUniqueId) {
            EventEnabledStateChanged?.Invoke(this, new IntValueEventArgs(eventUniqueId));
        }

        /// <summary>
        /// Sets the is editing event.
        /// </summary>
        /// <param name="eventId">The event id.</param>
        /// <param name="isEditing">if set to <c>true</c> [is editing].</param>
        public void SetIsEditingEvent(int eventId, bool isEditing = true) {
            // Toggles only when the current state differs, so repeating the same request raises no
            // change notice.
            if (m_editingEventIds.Contains(eventId) != isEditing) {
                ToggleEditingEvent(eventId);
            }
        }

        /// <summary>
        /// Toggles the editing event.
        /// </summary>
        /// <param name="eventId">The event id.</param>
        public void ToggleEditingEvent(int eventId) {
            // The ID is added at most once, since only absent IDs are added.
            if (m_editingEventIds.Contains(eventId)) {
                m_editingEventIds.Remove(eventId);
            }
            else {
                m_editingEventIds.Add(eventId);
            }
            // Both the property change and the event are raised, because bound views and plain
            // event subscribers each listen to only one of them.
            OnPropertyChanged(nameof(EditingEventIds));
            OnEditingEventIdsChanged();
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is edit mode on.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is edit mode on; otherwise, <c>false</c>.
        /// </value>
        public bool IsEditModeOn {
            get => m_isEditModeOn;
            set {
                if (m_isEditModeOn != value) {
                    m_isEditModeOn = value;
                    // Switching edit mode either way clears all editing IDs, so no event stays
                    // marked as being edited across a mode change.
                    m_editingEventIds.Clear();
                    OnPropertyChanged(nameof(IsEditModeOn));
                    OnPropertyChanged(nameof(EditingEventIds));
                    OnEditingEventIdsChanged();
                }
            }
        }

        /// <summary>
        /// Called when [active connection changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ConnectivitySetter.ActiveConnectionStateEventArgs" /> instance containing the event
        /// data.</param>
        private void OnActiveConnectionChanged(object sender, ConnectivitySetter.ActiveConnectionStateEventArgs e) {
            // Only a lost connection acts; regaining one leaves the purged displays to be refilled
            // elsewhere.
            if (!e.ActiveConnection) {
                UpdateUI(() => {
                    ListViewModel.PurgeList();
                    SelectedEventSourceViewModel.PurgeSource();
                    SelectedEventDestinationViewModel.PurgeDestination();
                    SelectedEventViewModel.PurgeEvent();
                }, false);
            }
        }

        /// <summary>
        /// Queries start or stop only on a real change; repeating the same value does nothing.
        /// </summary>
        public void UpdateRoutingAllowed(bool routingAllowed) {
            if (routingAllowed != m_routingAllowed) {
                m_routingAllowed = routingAllowed;
                if (m_routingAllowed) {
                    (SelectedEventSourceViewModel?.EventSource?.Settings as IRoutableEventModuleSettings)?.StartQuery();
                    (SelectedEventDestinationViewModel?.EventDestination?.Settings as IRoutableEventModuleSettings)?.StartQuery();
                }
                else {
                    (SelectedEventSourceViewModel?.EventSource?.Settings as IRoutableEventModuleSettings)?.StopQuery();
                    (SelectedEventDestinationViewModel?.EventDestination?.Settings as IRoutableEventModuleSettings)?.StopQuery();
                }
                
            }
        }
        
        /// <summary>
        /// Passes a list event on under this view model; a null argument is dropped.
        /// </summary>
        private void EventList_EventEnabledStateChanged(object sender, IntValueEventArgs e) {
            if (e != null) {
                OnEventEnabledStateChanged(e.IntValue);
            }
        }

        private void SelectedEventDestination_SettingsChanged(object sender, EventArgs eventArgs) {
            // Newly selected destination settings commit changes through this instance, which adds
            // the current event and destination IDs.
            SelectedEventDestinationViewModel?.EventDestination?.Settings?.SetModuleSettingsCommitter(this);
            // The shared destination query is stopped before it is handed to new settings, so
            // results for the previous destination cannot reach them.
            DestRoutedQueryViewModel.Stop();
            if (SelectedEventDestinationViewModel?.EventDestination?.Settings is IRoutableEventModuleSettings settings) {
                // The same routing and query instances are reused for each selected destination
                // rather than created anew.
                settings.Routing = DestinationRouting;
                settings.RoutedDomainsQueryViewModel = DestRoutedQueryViewModel;

                if (!m_routingAllowed) {
                    DestRoutedQueryViewModel.Stop();
                }
            }
        }

        
        private void SelectedEventSource_SettingsChanged(object sender, EventArgs eventArgs) {
            // Newly selected source settings commit changes through this instance, which adds the
            // current event and source IDs.
            SelectedEventSourceViewModel?.EventSource?.Settings?.SetModuleSettingsCommitter(this);
            // The shared source query is stopped before it is handed to new settings, so results
            // for the previous source cannot reach them.
            SourceRoutedQueryViewModel.Stop();
            if (SelectedEventSourceViewModel?.EventSource?.Settings is IRoutableEventModuleSettings settings) {
                settings.Routing = SourceRouting;
                settings.RoutedDomainsQueryViewModel = SourceRoutedQueryViewModel;

                if (!m_routingAllowed) {
                    SourceRoutedQueryViewModel.Stop();
                }
            }
        }

        public override void Load() {
            base.Load();

            // All controls bind to event list 1, index 0.
            using (var scope = new AssignerScope() {
                Regularity = AssignerRegularity.PerEvent,
                Regular = 1,
                Index = 0
            }) {
                // extended labels are loaded in a special way
                LoadAllScopedChildren(scope);

                // Parameter names below are prefixed with "Manager." within the event list scope.
                scope.Extend("Manager.").BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        {ListViewModel, "EventListDisplay"},
                        {StatesViewModel, "EventStateListDisplay"},
                        {SelectedEventViewModel, "SelectedEventDisplay"},
                        {SelectedEventSourceViewModel, "SelectedEventSourceDisplay"},
                        {SelectedEventDestinationViewModel, "SelectedEventDestinationDisplay"},
                        {m_cueListViewModel, "AutomationCueListDisplay"},
                        {New, "New"},
                        {Duplicate, "Duplicate"},
                        {Delete, "Delete"},
                        {AddSource, "AddSource"},
                        {AddDestination, "AddDestination"},
                        {RemoveSource, "RemoveSource"},
                        {RemoveDestination, "RemoveDestination"}
                    }
                );
            }
        }

        /// <summary>
        /// Only one commit is sent, to the source or destination matching the args type, and only
        /// when both an event and that module are selected; otherwise the change is dropped.
        /// </summary>
        void ICommitsEventModuleSettings.CommitEventModuleSettings(EventModuleSettingsValueEventArgs moduleSettingsArgs)
        {
            if (moduleSettingsArgs is EventSourceSettingsValueEventArgs sourceSettingsArgs)
            {
                if (SelectedEventViewModel?.Event != null && SelectedEventSourceViewModel?.EventSource != null)
                {
                    var e = new ConfigureEventSourceValueEventArgs(SelectedEventViewModel.Event.UniqueId,
                        SelectedEventSourceViewModel.EventSource.UniqueId, sourceSettingsArgs);

                    SelectedEventSourceViewModel.Configure(e);
                }
            }
            if (moduleSettingsArgs is EventDestinationSettingsValueEventArgs destinationSettingsArgs)
            {
                if (SelectedEventViewModel?.Event != null && SelectedEventDestinationViewModel?.EventDestination != null)
                {
                    var e = new ConfigureEventDestinationValueEventArgs(SelectedEventViewModel.Event.UniqueId,
                        SelectedEventDestinationViewModel.EventDestination.UniqueId, destinationSettingsArgs);

                    SelectedEventDestinationViewModel.Configure(e);
                }
            }
        }

        private static EventManagerViewModel s_connectionSubscriber;
        private readonly CueListDisplayViewModel m_cueListViewModel;
        private bool m_routingAllowed;

        private readonly List<int> m_editingEventIds;
        private bool m_isEditModeOn;
    }
}
