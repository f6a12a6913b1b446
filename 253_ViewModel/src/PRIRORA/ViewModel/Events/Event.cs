/*
 * Holds the view-model state of one event: its scalar settings, an ordered list of source modules,
 * an ordered list of destination modules, and two LED assigner controls for its state and tally
 * state. UpdateFromEventArgs copies an incoming event value into the properties. It then
 * reconciles both module lists against the incoming order, reusing existing module objects by
 * unique id, creating missing ones and disposing any surplus at the end. Load builds and assigns
 * the two LED controls, and Dispose tears down the modules and those controls. List changes go
 * through private observable collections that are exposed only as read-only wrappers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Events
{
    public class Event : ContainerViewModel
    {
        /// <summary>
        /// Every value of EventType in declaration order, for binding to a selector; the LINQ cast
        /// is lazy, so it runs again each time the sequence is enumerated.
        /// </summary>
        public static readonly IEnumerable<EventType> EventTypeValues =
            Enum.GetValues(typeof(EventType)).Cast<EventType>();

        /// <summary>
        /// Only Any and All are offered, unlike EventTypeValues, which lists every member of its
        /// enum.
        /// </summary>
        public static readonly IEnumerable<EventTriggerType> EventTriggerTypeValues =
            new[] { EventTriggerType.Any, EventTriggerType.All };

        public int UniqueId => m_uniqueId;

        public int RoutingId => m_routingId;

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged; Type, TriggerType
        /// and EventTallySourceId raise it only on an actual change.
        /// </summary>
        public string Name
        {
            get => m_name;
            set
            {
                m_name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public EventType Type
        {
            get => m_type;
            set
            {
                if (value != m_type)
                {
                    m_type = value;
                    OnPropertyChanged(nameof(Type));
                }
            }
        }

        public EventTriggerType TriggerType
        {
            get => m_triggerType;
            set
            {
                if (value != m_triggerType)
                {
                    m_triggerType = value;
                    OnPropertyChanged(nameof(TriggerType));
                }
            }
        }

        public bool IsEnabled
        {
            get => m_isEnabled;
            set
            {
                m_isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Read-only view over m_sourceCollection, so bound views see inserts, moves and removals
        /// while only this class can make them.
        /// </summary>
        public ReadOnlyObservableCollection<EventSource> Sources => m_sources;

        public ReadOnlyObservableCollection<EventDestination> Destinations => m_destinations;

        public bool CanAlterSources
        {
            get => m_canAlterSources;
            set
            {
                m_canAlterSources = value;
                OnPropertyChanged(nameof(CanAlterSources));
            }
        }

        public bool CanAlterDestinations
        {
            get => m_canAlterDestinations;
            set
            {
                m_canAlterDestinations = value;
                OnPropertyChanged(nameof(CanAlterDestinations));
            }
        }

        public IEnumerable<EventSourceType> AvailableSourceTypes
        {
            get => m_availableSourceTypes;
            set
            {
                m_availableSourceTypes = value;
                OnPropertyChanged(nameof(AvailableSourceTypes));
            }
        }

        public IEnumerable<EventDestinationType> AvailableDestinationTypes
        {
            get => m_availableDestinationTypes;
            set
            {
                m_availableDestinationTypes = value;
                OnPropertyChanged(nameof(AvailableDestinationTypes));
            }
        }

        public int EventTallySourceId
        {
            get => m_eventTallySourceId;
            set
            {
                if (value != m_eventTallySourceId)
                {
                    m_eventTallySourceId = value;
                    OnPropertyChanged(nameof(EventTallySourceId));
                }
            }
        }

        public LedAssignerControlViewModel EventState => m_eventState;

        public LedAssignerControlViewModel EventTallyState => m_eventTallyState;

        /// <summary>
        /// UpdateFromEventArgs ignores values whose id differs from uniqueId, and routingId is the
        /// per-event regular index used when building and assigning the LED controls. A null suffix
        /// becomes empty, so the control names are then just EventState and EventTallyState.
        /// </summary>
        public Event(int uniqueId, int routingId, string assignerControlSuffix = null)
        {
            m_uniqueId = uniqueId;
            m_routingId = routingId;
            // The backing collections come from field initializers, which run before this
            // constructor body, so they already exist when they are wrapped here.
            m_sources = new ReadOnlyObservableCollection<EventSource>(m_sourceCollection);
            m_destinations = new ReadOnlyObservableCollection<EventDestination>(m_destinationCollection);
            m_assignerControlSuffix = assignerControlSuffix ?? string.Empty;
            m_eventState = new LedAssignerControlViewModel();
            m_eventTallyState = new LedAssignerControlViewModel();
        }

        /// <summary>
        /// Builds the two LED controls inside a per-event scope keyed by RoutingId with index 0,
        /// then assigns each one to the audio-server function of the same base name. The suffix
        /// only distinguishes the control names: a suffix of "A" gives EventStateA, while the
        /// assigned function id stays EventState.
        /// </summary>
        public override void Load()
        {
            base.Load();

            TraceEvent(TraceEventType.Verbose, 0, "Building State Controls ({0})", m_assignerControlSuffix);
            using (var scope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerEvent,
                Regular = RoutingId,
                Index = 0,
            })
            {
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {EventState, $"{nameof(EventState)}{m_assignerControlSuffix}"},
                    {EventTallyState, $"{nameof(EventTallyState)}{m_assignerControlSuffix}"}
                });
            }

            // Assignment follows the scope block, so it uses the ControlId of a control that has
            // already been built.
            TraceEvent(TraceEventType.Verbose, 0, "Assigning State Control ({0})", m_assignerControlSuffix);
            AssignerLib.Assigner.TheAssigner.AssignById(
                EventState.ControlId,
                new NetworkFunctionId(
                    nameof(EventState),
                    AssignerRegularity.PerEvent,
                    RoutingId,
                    0,
                    AssignerFunctionLocation.AudioServer));

            TraceEvent(TraceEventType.Verbose, 0, "Assigning TallyState Control ({0})", m_assignerControlSuffix);
            AssignerLib.Assigner.TheAssigner.AssignById(
                EventTallyState.ControlId,
                new NetworkFunctionId(
                    nameof(EventTallyState),
                    AssignerRegularity.PerEvent,
                    RoutingId,
                    0,
                    AssignerFunctionLocation.AudioServer));
        }

        /// <summary>
        /// Children and LED controls are released only on explicit disposal, when disposing is
        /// true; the finally block makes base.Dispose run even if a child's Dispose throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                TraceEvent(TraceEventType.Verbose, 0, "Disposing: {0}", disposing);
                if (disposing)
                {
                    // Dispose all children
                    foreach (var source in Sources)
                    {
                        TraceEvent(TraceEventType.Verbose, 0, "Event {0} Disposing Source {0}",
                            source.Settings?.ModuleRoutingId);
                        source.Dispose();
                    }

                    foreach (var destination in Destinations)
                    {
                        TraceEvent(TraceEventType.Verbose, 0, "Disposing Destination {0}",
                            destination.Settings?.ModuleRoutingId);
                        destination.Dispose();
                    }

                    TraceEvent(TraceEventType.Verbose, 0, "Destroying State Control ({0})", m_assignerControlSuffix);
                    EventState.DestroyAssignerControl();
                    TraceEvent(TraceEventType.Verbose, 0, "Destroying TallyState Control ({0})",
                        m_assignerControlSuffix);
                    EventTallyState.DestroyAssignerControl();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Linear search by unique id that returns the first matching position, or -1 when none
        /// matches; PlaceEventSource treats -1 as a request to create.
        /// </summary>
        public int IndexOfEventSourceWithUniqueId(int uniqueId)
        {
            var newIndex = -1;

            for (int i = 0; i < Sources.Count; i++)
            {
                if (Sources[i].UniqueId == uniqueId)
                {
                    newIndex = i;
                    break;
                }
            }

            return newIndex;
        }

        /// <summary>
        /// Puts the source with uniqueId at targetIndex and returns it: -1 creates a new source, an
        /// equal index leaves it in place, and any other index moves it by remove-then-insert.
        /// targetIndex must not exceed the list count; UpdateFromEventArgs keeps this rule because
        /// positions 0 to targetIndex-1 are already filled when it calls.
        /// </summary>
        private EventSource PlaceEventSource(
            int currentIndex,
            int targetIndex,
            int uniqueId)
        {
            EventSource eventSourceObj = null;

            lock (writeLock)
            {
                // Create
                if (currentIndex == -1)
                {
                    // The new source starts without content; the caller fills it through
                    // UpdateFromEventArgs right after.
                    eventSourceObj = new EventSource(uniqueId, false, m_assignerControlSuffix);
                    m_sourceCollection.Insert(targetIndex, eventSourceObj);

                }
                // No-op (points to where it should be already)
                else if (currentIndex == targetIndex)
                {
                    eventSourceObj = Sources[currentIndex];
                }
                // Fix points to wrong place
                else
                {
                    // With distinct incoming ids, the found index here lies past targetIndex
                    // because earlier slots already hold earlier ids, so removing first does not
                    // shift the target position.
                    eventSourceObj = Sources[currentIndex];
                    m_sourceCollection.RemoveAt(currentIndex);
                    m_sourceCollection.Insert(targetIndex, eventSourceObj);
                }
            }

            return eventSourceObj;
        }

        /// <summary>
        /// Same search as for sources, over Destinations; returns -1 when no destination has the
        /// id.
        /// </summary>
        public int IndexOfEventDestinationWithUniqueId(int uniqueId)
        {
            var newIndex = -1;

            for (int i = 0; i < Destinations.Count; i++)
            {
                if (Destinations[i].UniqueId == uniqueId)
                {
                    newIndex = i;
                    break;
                }
            }

            return newIndex;
        }

        /// <summary>
        /// Destination counterpart of PlaceEventSource with the same create, keep and move cases; a
        /// new destination takes only the unique id and no control suffix.
        /// </summary>
        private EventDestination PlaceEventDestination(
            int currentIndex,
            int targetIndex,
            int uniqueId)
        {
            EventDestination eventDestinationObj = null;

            lock (writeLock)
            {
                // Create
                if (currentIndex == -1)
                {
                    eventDestinationObj = new EventDestination(uniqueId);
                    m_destinationCollection.Insert(targetIndex, eventDestinationObj);

                }
                // No-op (points to where it should be already)
                else if (currentIndex == targetIndex)
                {
                    eventDestinationObj = Destinations[currentIndex];
                }
                // Fix points to wrong place
                else
                {
                    eventDestinationObj = Destinations[currentIndex];
                    m_destinationCollection.RemoveAt(currentIndex);
                    m_destinationCollection.Insert(targetIndex, eventDestinationObj);
                }
            }

            return eventDestinationObj;
        }

        /// <summary>
        /// Ignores null values and values for another event id. Otherwise it copies every scalar
        /// property, which raises their change notifications, then reconciles sources and
        /// destinations, and finally builds state controls for the resulting sources.
        /// </summary>
        public void UpdateFromEventArgs(EventValueEventArgs eventArgs)
        {
            if (eventArgs == null || eventArgs.UniqueId != UniqueId)
            {
                return;
            }

            Name = eventArgs.Name;
            Type = eventArgs.Type;
            TriggerType = eventArgs.TriggerType;
            IsEnabled = eventArgs.IsEnabled;
            CanAlterSources = eventArgs.CanAlterSources;
            CanAlterDestinations = eventArgs.CanAlterDestinations;
            AvailableSourceTypes = eventArgs.AvailableEventSourceTypes;
            AvailableDestinationTypes = eventArgs.AvailableEventDestinationTypes;
            EventTallySourceId = eventArgs.EventTallySourceId;

            // We iterate through Sources and Destinations in lock-step.
            // If the list is the same order and length as in eventArgs.Sources and eventArgs.Destinations, we preserve the objects.

            var maxModules = Math.Max(eventArgs.Sources.Count, eventArgs.Destinations.Count);
            // Example: the list holds [A, B, C] and the incoming value is [B, A]. At i=0, B is
            // found at 1 and moved to 0, giving [B, A, C]; at i=1, A is already at 1. The purge
            // below then removes and disposes C, and A and B keep their object identity.
            for (int i = 0; i < maxModules; i++)
            {
                if (i < eventArgs.Sources.Count)
                {
                    var sourceArg = eventArgs.Sources[i];

                    var sourceIndex = IndexOfEventSourceWithUniqueId(sourceArg.UniqueId);
                    var eventSource = PlaceEventSource(sourceIndex, i, sourceArg.UniqueId);

                    // Each reused or new source is refreshed from its own incoming value, and that
                    // method checks the id again.
                    eventSource?.UpdateFromEventArgs(sourceArg);
                }

                if (i < eventArgs.Destinations.Count)
                {
                    var destinationArg = eventArgs.Destinations[i];

                    var destinationIndex = IndexOfEventDestinationWithUniqueId(destinationArg.UniqueId);
                    var eventDestination = PlaceEventDestination(destinationIndex, i, destinationArg.UniqueId);

                    eventDestination?.UpdateFromEventArgs(destinationArg);
                }
            }

            // After the loop the first N entries match the N incoming items, so anything beyond N
            // is stale. Removing at index N repeatedly drops those entries one by one, and each is
            // disposed after it leaves the list.
            lock (writeLock)
            {
                // All modules after i in collection should get purged
                while (Sources.Count > eventArgs.Sources.Count)
                {
                    var deadSource = m_sourceCollection.ElementAt(eventArgs.Sources.Count);
                    m_sourceCollection.RemoveAt(eventArgs.Sources.Count);
                    deadSource.Dispose();
                }

                // All modules after i in collection should get purged
                while (Destinations.Count > eventArgs.Destinations.Count)
                {
                    var deadDestination = m_destinationCollection.ElementAt(eventArgs.Destinations.Count);
                    m_destinationCollection.RemoveAt(eventArgs.Destinations.Count);
                    deadDestination.Dispose();
                }
            }

            // Runs for every source once the lists are final, including sources that were reused
            // unchanged.
            foreach (var source in Sources)
            {
                source.BuildStateControl();
            }
        }

        /// <summary>
        /// Wraps source settings with this event's UniqueId and the source's id; the compiler picks
        /// this overload or the destination one by the type of the settings argument.
        /// </summary>
        public ConfigureEventSourceValueEventArgs BuildConfigureModuleEventArgs(
            int sourceUniqueId,
            EventSourceSettingsValueEventArgs settingsArgs)
        {
            return new ConfigureEventSourceValueEventArgs(
                UniqueId,
                sourceUniqueId,
                settingsArgs);
        }

        /// <summary>
        /// Destination overload of the same wrapper, pairing this event's UniqueId with the
        /// destination's id.
        /// </summary>
        public ConfigureEventDestinationValueEventArgs BuildConfigureModuleEventArgs(
            int destinationUniqueId,
            EventDestinationSettingsValueEventArgs settingsArgs)
        {
            return new ConfigureEventDestinationValueEventArgs(
                UniqueId,
                destinationUniqueId,
                settingsArgs);
        }

        /// <summary>
        /// Prefixes the runtime type name and the ids; RoutingId 3 and UniqueId 7 give "Event
        /// (3;7): " before format. Only the ids go through string.Format here, so the placeholders
        /// in format stay intact for TraceEvent to fill from its args.
        /// </summary>
        protected string BuildTraceString(string format)
        {
            var message = new StringBuilder();
            message.Append(GetType().Name ?? "");
            message.Append(string.Format(" ({0};{1}): ", RoutingId, UniqueId));
            message.Append(format);
            return message.ToString();
        }

        /// <summary>
        /// Checks the switch first, so the prefixed message is built only when this level would be
        /// traced.
        /// </summary>
        protected void TraceEvent(TraceEventType eventType, int id, string format, params object[] args)
        {
            if (s_trace.Switch.ShouldTrace(eventType))
            {
                s_trace.TraceEvent(eventType, id, BuildTraceString(format), args);
            }
        }

        private readonly int m_uniqueId;
        private readonly int m_routingId;
        private string m_name;
        private EventType m_type;
        private EventTriggerType m_triggerType;
        private bool m_isEnabled;
        private readonly ReadOnlyObservableCollection<EventSource> m_sources;
        private readonly ReadOnlyObservableCollection<EventDestination> m_destinations;
        private bool m_canAlterSources;
        private bool m_canAlterDestinations;
        private IEnumerable<EventSourceType> m_availableSourceTypes;
        private IEnumerable<EventDestinationType> m_availableDestinationTypes;
        public int m_eventTallySourceId;
        private readonly string m_assignerControlSuffix;
        private readonly LedAssignerControlViewModel m_eventState;
        private readonly LedAssignerControlViewModel m_eventTallyState;
        /// <summary>
        /// Serialises every change to m_sourceCollection and m_destinationCollection, both in the
        /// Place methods and in the purge step.
        /// </summary>
        private readonly object writeLock = new object();
        private readonly ObservableCollection<EventSource> m_sourceCollection = new ObservableCollection<EventSource>();
        private readonly ObservableCollection<EventDestination> m_destinationCollection = new ObservableCollection<EventDestination>();

        /// <summary>
        /// One trace source shared by all Event instances, created with SourceLevels.Warning as its
        /// level.
        /// </summary>
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("EventManagerVM.Event", SourceLevels.Warning);
    }
}
