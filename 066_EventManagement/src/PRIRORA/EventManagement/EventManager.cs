/*
 * Keeps the project's list of events, each with sources and destinations, and tracks which event,
 * source and destination are selected through clamped indices. Every change runs between
 * BeginSourceStatusChange and EndSourceStatusChange and records the display areas it touched in a
 * shared pending set through RequestDisplayUpdate. When the outermost batch closes, displaySignal
 * wakes the Event Display thread, which takes the whole pending set and pushes fresh values to the
 * assigner functions built in CreateFunctions. Those functions' callbacks call the same mutation
 * methods. Save and Load move the list through a protobuf memento, and StartThreads must run
 * before any display update reaches a panel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;

using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.EventManagement.Functions;
using PRIRORA.EventManagement.Hosts.AudioServerInterfaces;
using PRIRORA.EventManagement.Hosts;
using PRIRORA.EventManagement.Hosts.SourceHosts;

using EventManagement;
using System.Threading.Tasks;

namespace PRIRORA.EventManagement
{
    /// <summary>
    /// This class holds the list of events that currently exist in the project
    /// and provides an interface to manipulate them.
    /// </summary>
    public class EventManager : Singleton<EventManager>, IProjectItem
    {
        /// <summary>
        /// Diagnostic source for list operations and display traffic. Its default level is
        /// Information, so the Verbose traces, and the function dumps guarded by
        /// ShouldTrace(Verbose), only appear when the switch is raised.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("EventManager",
        SourceLevels.Information);

        /// <summary>
        /// Command group registered with the interpreter in RegisterCommands. It holds the
        /// DebugTriggerFunctions command, which prints the trigger function cache.
        /// </summary>
        private static readonly CmdLevel commands = new EventDictionaryDriveConverter("EventManager", "Commands relating to the EventManagement namespace.");
        /// <summary>
        /// Separate source for save, load and clear timing and errors, so persistence logging can
        /// be tuned apart from the main trace.
        /// </summary>
        private static readonly SeverityTraceSource projectTrace = new SeverityTraceSource("EventManager.Project");

        /// <summary>
        /// Guards eventList and the three raw selection indices. Recursion is required:
        /// write-locked operations such as SortOptions and ReduceImage call SelectedEventIndex,
        /// OrderView and AllocateImage, which take the read lock again on the same thread, and
        /// nested setters take the write lock again.
        /// </summary>
        private readonly ReaderWriterLockSlim eventListLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Collects every assigner function built in CreateFunctions, including the MIDI reset and
        /// file browser functions, which have no field of their own.
        /// </summary>
        private readonly List<AssignerFunction> functions = new List<AssignerFunction>();

        /// <summary>
        /// Zero, used as the first event index, the batch depth that means "no batch open", the
        /// trace event id, and the regularity and index arguments of the per-console functions.
        /// </summary>
        private const int DefaultIndex = 0;
        /// <summary>
        /// Cap on the list size. OnNewEvent and OnDuplicateEvent refuse once OrderView reaches
        /// 1024, and UpdateFunctionValidity marks New and Duplicate invalid at that point.
        /// EnableQueue and JoinView do not check it themselves.
        /// </summary>
        private const int MaxEvents = 1024;
        /// <summary>
        /// Sent as a short warning by the New and Duplicate handlers when the list has MaxEvents
        /// entries.
        /// </summary>
        private const string EventListFullMessage = "The Event List is full. You must delete some Events before you can create new ones.";
        /// <summary>
        /// Sent as a short warning by the Duplicate and Delete handlers when OrderView is zero.
        /// </summary>
        private const string EventListEmptyMessage = "The Event List is empty. Nothing to work on.";
        /// <summary>
        /// Returned by DataMajorVersion. CheckValidDataVersion accepts any version up to this
        /// number.
        /// </summary>
        private const int CurrentIProjectItemMajorVersion = 3;
        /// <summary>
        /// Ordered list of events. List position is display order, and it is what the selection
        /// indices refer to. It is replaced as a whole by ResetEventList and must only be touched
        /// under eventListLock.
        /// </summary>
        private List<Event> eventList;
        /// <summary>
        /// Unclamped selected event index, written by the setter, by SortOptions and by Load. It
        /// can point past the end after a delete or load, so readers go through SelectedEventIndex,
        /// which clamps it. For example, with 3 events a raw value of 7 reads as 2.
        /// </summary>
        private int rawSelectedEventIndex;
        /// <summary>
        /// Unclamped index of the selected source inside the selected event, clamped on read
        /// against that event's source count.
        /// </summary>
        private int rawSelectedEventSourceIndex;
        /// <summary>
        /// Unclamped index of the selected destination inside the selected event, clamped on read
        /// against that event's destination count.
        /// </summary>
        private int rawSelectedEventDestinationIndex;
        /// <summary>
        /// Count of command-mode transitions into BusyLoadingOrClearing, less returns from there to
        /// Idle. AllowEventModuleUpdates is true only while it is zero.
        /// </summary>
        private uint sceneModeCount;
        /// <summary>
        /// One generator shared by the three unique-id methods for events, sources and
        /// destinations.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// Set from outside through the IOActionProvider property. It is read only by code inside
        /// this assembly.
        /// </summary>
        private IIOActionProvider ioActionProvider;
        /// <summary>
        /// Set from outside through the PathAccessor property. It is read only by code inside this
        /// assembly.
        /// </summary>
        private IEventManagerPathAccessor pathAccessor;

        /// <summary>
        /// Lazily filled cache of trigger functions, keyed first by source type and then by event
        /// id. EnableAddin returns the same instance for the same event and type on every call.
        /// </summary>
        private readonly Dictionary<EventSourceType, Dictionary<int, EventTriggerAssignerFunction>> eventTriggerFunctions = new Dictionary<EventSourceType, Dictionary<int, EventTriggerAssignerFunction>>();

        /// <summary>
        /// Guards eventTriggerFunctions and its inner dictionaries.
        /// </summary>
        private readonly object eventTriggerFunctionsLock = new object();
        /// <summary>
        /// Lazily filled cache of event state LED functions keyed by event id, served by
        /// GetLedAssignerForEvent.
        /// </summary>
        private readonly Dictionary<int, ReadonlyLedAssignerFunction> eventStateFunctions = new Dictionary<int, ReadonlyLedAssignerFunction>();

        /// <summary>
        /// Guards eventStateFunctions.
        /// </summary>
        private readonly object eventStateFunctionsLock = new object();
        /// <summary>
        /// Cache of source state LED functions keyed by an (event id, source id) tuple. Tuple
        /// compares by value, so a freshly built key with the same two numbers finds the existing
        /// entry.
        /// </summary>
        private readonly Dictionary<Tuple<int, int>, ReadonlyLedAssignerFunction> eventSourceStateFunctions = new Dictionary<Tuple<int, int>, ReadonlyLedAssignerFunction>();

        /// <summary>
        /// Guards eventSourceStateFunctions.
        /// </summary>
        private readonly object eventSourceStateFunctionsLock = new object();
        /// <summary>
        /// Lazily filled cache of tally state functions keyed by event id, served by
        /// GetEventTallyLedAssignerForEvent.
        /// </summary>
        private readonly Dictionary<int, EventTallyStateAssignerFunction> eventTallyStateFunctions = new Dictionary<int, EventTallyStateAssignerFunction>();

        /// <summary>
        /// Receives the whole list of collated event values from UpdateEventList.
        /// </summary>
        private EventListDisplayAssignerFunction eventListFunction;

        /// <summary>
        /// Guards eventTallyStateFunctions.
        /// </summary>
        private readonly object eventTallyStateFunctionsLock = new object();
        /// <summary>
        /// Event, source and destination state changes queued by the Request*StatusDisplayUpdate
        /// methods in arrival order. UpdateEventStateList drains it completely on each display
        /// pass.
        /// </summary>
        private readonly List<EventStateValueEventArgs> pendingStates = new List<EventStateValueEventArgs>();
        /// <summary>
        /// Guards pendingStates so queuing and draining cannot interleave.
        /// </summary>
        private readonly object pendingStatesLock = new object();
        /// <summary>
        /// Receives the drained pendingStates batch on each pass that includes EventStateList.
        /// </summary>
        private EventStateListDisplayAssignerFunction eventStateListFunction;

        /// <summary>
        /// Wait handle polled by EventActionThread with a 20 ms timeout.
        /// </summary>
        private readonly AutoResetEvent actionSignal = new AutoResetEvent(false);
        /// <summary>
        /// Auto-reset wake signal for the display thread, set by RequestDisplayUpdate outside a
        /// batch or by the EndSourceStatusChange that closes the outermost batch. Several Sets
        /// before the thread waits collapse into one wake. That is enough, because the thread takes
        /// the whole pending set at once.
        /// </summary>
        private readonly AutoResetEvent displaySignal = new AutoResetEvent(false);
        /// <summary>
        /// Display areas waiting to be refreshed. Because it is a set, repeated requests collapse.
        /// It is not readonly because the display thread swaps in a new set under
        /// pendingUpdatesLock, so every access must go through the field while holding that lock.
        /// </summary>
        private HashSet<ItemsToUpdate> pendingUpdates = new HashSet<ItemsToUpdate>();

        /// <summary>
        /// Display areas that can be refreshed. Each value maps to one Update method in
        /// UpdateDisplays, and SelectedEvent also forces the selected source and destination
        /// displays to refresh.
        /// </summary>
        private enum ItemsToUpdate
        {
            /// <summary>
            /// The full event list sent to eventListFunction.
            /// </summary>
            EventList,
            /// <summary>
            /// The selected event's details. This also refreshes the selected source and
            /// destination.
            /// </summary>
            SelectedEvent,
            /// <summary>
            /// Only the selected source's details.
            /// </summary>
            SelectedEventSource,
            /// <summary>
            /// Only the selected destination's details.
            /// </summary>
            SelectedEventDestination,
            /// <summary>
            /// List of AutomationInput destinations and their cue assignments.
            /// </summary>
            CueInputActions,
            /// <summary>
            /// List of AutomationOutput sources and their cue assignments.
            /// </summary>
            CueOutputActions,
            /// <summary>
            /// Events that have a UserKey source.
            /// </summary>
            UserKeys,
            /// <summary>
            /// Both the FaderStartOpen and FaderStartClose path lists.
            /// </summary>
            FaderStarts,
            /// <summary>
            /// AudioFollowVideo destinations and their paths.
            /// </summary>
            AudioFollowVideos,
            /// <summary>
            /// PathControl sources and their first path assignment.
            /// </summary>
            PathControls,
            /// <summary>
            /// Queued state changes from pendingStates. It is requested only by the status update
            /// methods.
            /// </summary>
            EventStateList
        }


        /// <summary>
        /// Guards pendingUpdates and updatesPending together, so the display thread sees both
        /// change at once.
        /// </summary>
        private readonly object pendingUpdatesLock = new object();
        /// <summary>
        /// Guards batchDepth.
        /// </summary>
        private readonly object batchLock = new object();

        /// <summary>
        /// Shows the selected event, or receives BoolValueEventArgs.False when the list is empty.
        /// </summary>
        private SelectionResolverDriveConverter selectedEventFunction;
        /// <summary>
        /// Shows the selected source, or False when the selected event has no valid source at the
        /// clamped index.
        /// </summary>
        private QueueContextDriveConverter selectedEventSourceFunction;
        /// <summary>
        /// Shows the selected destination, or False when there is none at the clamped index.
        /// </summary>
        private BitmapStreamDriveConverter selectedEventDestinationFunction;

        /// <summary>
        /// Same type as cueOutputActionsFunction. ConfigureEventCueActionFromFunction tells the two
        /// apart only by reference.
        /// </summary>
        private EventCueActionListAssignerFunction cueInputActionsFunction;
        private EventCueActionListAssignerFunction cueOutputActionsFunction;
        /// <summary>
        /// Receives the events that hold UserKey sources.
        /// </summary>
        private StoreDictionaryDriveConverter userKeysFunction;

        /// <summary>
        /// Its callback, OnFaderStartOpensValue, routes single or list path changes into the fader
        /// start configuration methods.
        /// </summary>
        private EventModulePathListAssignerFunction faderStartOpensFunction;
        private EventModulePathListAssignerFunction faderStartClosesFunction;
        /// <summary>
        /// Its callback, OnAfvsValue, routes path changes to the AudioFollowVideo configuration
        /// methods.
        /// </summary>
        private EventModulePathListAssignerFunction afvsFunction;
        /// <summary>
        /// Its callback, OnPathControlsValue, routes path changes to the PathControl configuration
        /// methods.
        /// </summary>
        private EventModulePathListAssignerFunction pathControlsFunction;

        /// <summary>
        /// Button functions whose input validity is recomputed by UpdateFunctionValidity at the end
        /// of every display pass.
        /// </summary>
        private AssignerFunction newEventFunction;
        private AssignerFunction duplicateEventFunction;
        private AssignerFunction deleteEventFunction;
        private AssignerFunction addSourceFunction;
        private AssignerFunction removeSourceFunction;
        private AssignerFunction addDestinationFunction;
        private AssignerFunction removeDestinationFunction;

        /// <summary>
        /// The index of the first event that can be modified by the user.
        /// </summary>
        private int FirstEditableEventIndex { get { return DefaultIndex; } }

        /// <summary>
        /// The highest index of events that can be modified by the user.
        /// </summary>
        private int LastEditableEventIndex { get { return OrderView - 1; } }

        /// <summary>
        /// Constructor - Initialise the single instance of the EventManager class.
        /// </summary>
        public EventManager()
        {
            // Registration with the project client comes first, so save, load and command mode
            // changes reach this manager. The protobuf scheme is the primary one, and an LZ4
            // data-contract serializer is also registered for EventManagerMemento.
            Client client = Singleton<Project>.Instance.Client;
            client.CommandModeChanged += OnCommandModeChanged;
            client.AddProjectItem(this, MementoSerializationScheme.ProtocolBuffers);
            client.AddProtoBufSerialization(this, CreateTypeModel());
            client.AddDataContractLz4Serialization(this, new List<Type> { typeof(EventManagerMemento) });
            client.RegisterItemSerializationSchemeCallback(this, GetSerializationScheme);

            // Adds the debug command group to the global interpreter.
            RegisterCommands();

            // Must run before anything that can reach UpdateDisplays or UpdateFunctionValidity,
            // because those dereference the function fields without null checks.
            CreateFunctions();

            // Opens a batch so the display requests made by NewEventList are held until the list
            // is fully initialised.
            BeginSourceStatusChange();

            // Builds an empty list and selects index 0. The selection setters this calls also mark
            // the item as having unsaved data.
            NewEventList();

            // Passing false is the same as the default: depth returns to zero with updates
            // pending, so displaySignal is set. The auto-reset event stays signalled until the
            // display thread started by StartThreads consumes it, so the first pass still happens.
            EndSourceStatusChange(false); 
        }

        /// <summary>
        /// Property for the singleton Event Manager to manage updates to event module ipetrocs and connections
        /// </summary>
        public IIOActionProvider IOActionProvider
        {
            // Read only inside this assembly. It returns whatever was last assigned, which may be
            // null.
            internal get
            {
                return ioActionProvider;
            }
            set
            {
                // No validation; null is stored as given.
                ioActionProvider = value;
            }
        }

        /// <summary>
        /// Property for accessing the path storage of the audio server
        /// </summary>
        public IEventManagerPathAccessor PathAccessor
        {
            // Read only inside this assembly, with no default value.
            internal get
            {
                return pathAccessor;
            }
            set
            {
                // No validation; null is stored as given.
                pathAccessor = value;
            }
        }

        /// <summary>
        /// The index of the currently selected event. If no events exist, this clamps to 0.
        /// </summary>
        private int SelectedEventIndex
        {
            // Clamps the raw value into the list bounds under the read lock.
            get
            {
                using (eventListLock.Read("SelectedEventIndex"))
                {
                    // Example: with 5 events, raw 9 gives Min(4, 9) = 4 and raw -2 gives Max(0,
                    // -2) = 0. With no events the upper bound is -1, and the outer Max still
                    // returns 0, so callers must check OrderView before indexing.
                    return Math.Max(FirstEditableEventIndex, Math.Min(LastEditableEventIndex, rawSelectedEventIndex));
                }
            }
            // The value is stored unvalidated, and clamping happens on read. The nested source and
            // destination setters re-enter the write lock recursively.
            set
            {
                using (eventListLock.Write("SelectedEventIndex"))
                {
                    rawSelectedEventIndex = value;
                    // Changing the selected event always restarts the source and destination
                    // selection at 0. Callers that want a particular module, such as RemoveAction,
                    // must set it after selecting the event.
                    SelectedEventSourceIndex = 0;
                    SelectedEventDestinationIndex = 0;
                }
                // Flagging unsaved data and requesting the refresh happen after the lock is
                // released, so selection changes count as project edits.
                SetUnsavedData();
                RequestDisplayUpdate(ItemsToUpdate.SelectedEvent);
            }
        }

        /// <summary>
        /// The index of the selected event source within the selected event using the SelectedEventIndex.
        /// </summary>
        private int SelectedEventSourceIndex
        {
            // Clamps the raw source index against the selected event's current source count.
            get
            {
                using (eventListLock.Read("SelectedEventSourceIndex"))
                {
                    // Calls SelectedEvent, which re-enters the read lock on the same thread.
                    Event newEvent = SelectedEvent;
                    if (newEvent == null)
                        return 0;
                    else
                        return Math.Max(0, Math.Min(newEvent.EventSourceCount() - 1, rawSelectedEventSourceIndex));
                }
            }
            // Stores the value unvalidated. It requests both SelectedEvent and
            // SelectedEventSource, and UpdateDisplays refreshes the source display for either one.
            set
            {
                using (eventListLock.Write("SelectedEventSourceIndex"))
                {
                    rawSelectedEventSourceIndex = value;
                }
                SetUnsavedData();
                RequestDisplayUpdate(ItemsToUpdate.SelectedEvent, ItemsToUpdate.SelectedEventSource);
            }
        }

        /// <summary>
        /// The index of the selected event destination within the selected event using the SelectedEventIndex.
        /// </summary>
        private int SelectedEventDestinationIndex
        {
            // Clamps the raw destination index against the selected event's current destination
            // count, the same way as the source index.
            get
            {
                using (eventListLock.Read("SelectedEventDestinationIndex"))
                {
                    Event newEvent = SelectedEvent;
                    if (newEvent == null)
                        return 0;
                    else
                        return Math.Max(0, Math.Min(newEvent.EventDestinationCount() - 1, rawSelectedEventDestinationIndex));
                }
            }
            // Stores the value unvalidated and requests the selected event and destination
            // displays.
            set
            {
                SetUnsavedData();

                using (eventListLock.Write("SelectedEventDestinationIndex"))
                {
                    rawSelectedEventDestinationIndex = value;
                }
                SetUnsavedData();
                RequestDisplayUpdate(ItemsToUpdate.SelectedEvent, ItemsToUpdate.SelectedEventDestination);
            }
        }

        /// <summary>
        /// Gets the selected event (this is the event that is being edited/shown in the UI).
        /// </summary>
        public Event SelectedEvent
        {
            // Returns null only when the list is empty. Several methods below read
            // SelectedEvent.UniqueId directly, so they require at least one event to exist.
            get
            {
                using (eventListLock.Read("SelectedEvent"))
                {
                    // Indexes with the clamped SelectedEventIndex, so a stale raw index still
                    // yields a valid event.
                    return OrderView > DefaultIndex ? eventList[SelectedEventIndex] : null;
                }
            }
        }

        /// <summary>
        /// Gets the selected event source
        /// </summary>
        public EventSource SelectedEventSource
        {
            // Returns null when no event is selected. Otherwise it returns the source at the
            // clamped index.
            get
            {
                using (eventListLock.Read("SelectedEventSource"))
                {
                    Event activeEvent = SelectedEvent;
                    return activeEvent != null ? activeEvent.GetEventSourceAtIndex(SelectedEventSourceIndex) : null;
                }
            }
        }

        /// <summary>
        /// Gets the selected event destination
        /// </summary>
        public EventDestination SelectedEventDestination
        {
            // Returns null when no event is selected. Otherwise it returns the destination at the
            // clamped index.
            get
            {
                using (eventListLock.Read("SelectedEventDestination"))
                {
                    Event activeEvent = SelectedEvent;
                    return activeEvent != null ? activeEvent.GetEventDestinationAtIndex(SelectedEventDestinationIndex) : null;
                }
            }
        }

        /// <summary>
        /// Indicates whether event modules are allowed to add/remove paths or ipetrocs from the IOAction management
        /// </summary>
        public bool AllowEventModuleUpdates
        {
            // True only when no load or clear is in progress, according to the mode count kept by
            // OnCommandModeChanged.
            get { return sceneModeCount == 0; }
        }

        /// <summary>
        /// Is the selected event index outside the valid range
        /// </summary>
        /// <param name="eventIndex">The sel event index being tested</param>
        /// <returns>True if invalid</returns>
        private bool IsEventIndexInvalid(int eventIndex)
        {
            // With no events the upper bound is -1, so every index, including 0, is invalid.
            return eventIndex < FirstEditableEventIndex || eventIndex > LastEditableEventIndex;
        }

        /// <summary>
        /// Is the selected event or source invalid
        /// </summary>
        /// <param name="eventIndex"></param>
        /// <param name="sourceIndex"></param>
        /// <returns>True if invalid</returns>
        private bool IsEventSourceIndexInvalid(int eventIndex, int sourceIndex)
        {
            // Resolves the event only when its index is in range, then checks the source index
            // against that event's count.
            Event actEvent = IsEventIndexInvalid(eventIndex) ? null : eventList[eventIndex];

            // Example: an event with 2 sources accepts source indices 0 and 1 and rejects 2 and
            // -1.
            return actEvent == null || sourceIndex < 0 || !(sourceIndex < actEvent.EventSourceCount());
        }

        /// <summary>
        /// Is the selected event or destination invalid
        /// </summary>
        /// <param name="eventIndex"></param>
        /// <param name="destinationIndex"></param>
        /// <returns>True if invalid</returns>
        private bool IsEventDestinationIndexInvalid(int eventIndex, int destinationIndex)
        {
            Event actEvent = IsEventIndexInvalid(eventIndex) ? null : eventList[eventIndex];
            // Same check as for sources, against the event's destination count.
            return actEvent == null || destinationIndex < 0 || !(destinationIndex < actEvent.EventDestinationCount());
        }

        /// <summary>
        /// Creates an event named by BuildIncrementedName from "New Event", inserts it below the
        /// current selection through ReduceImage, which also selects it, and returns its unique id.
        /// </summary>
        internal int EnableQueue()
        {
            Event evt = CreateEvent();
            ReduceImage(evt);
            return evt.UniqueId;
        }

        /// <summary>
        /// Requires a selected event. OnDuplicateEvent checks for an empty list before calling
        /// this.
        /// </summary>
        private void DuplicateSelectedEvent()
        {
            JoinView(SelectedEvent.UniqueId);
        }

        /// <summary>
        /// Requires a selected event. OnDeleteEvent checks for an empty list before calling this.
        /// </summary>
        private void DeleteSelectedEvent()
        {
            SortOptions(SelectedEvent.UniqueId);
        }

        /// <summary>
        /// Inserts an event and makes it the selection, under the write lock and inside its own
        /// batch.
        /// </summary>
        internal void ReduceImage(Event newEvent)
        {
            using (eventListLock.Write("InsertEvent"))
            {
                BeginSourceStatusChange();
                try
                {
                    // An empty list takes the first branch: the event is appended and index 0 is
                    // selected.
                    if (OrderView <= FirstEditableEventIndex)
                    {
                        eventList.Add(newEvent);

                        RequestDisplayUpdate(ItemsToUpdate.SelectedEvent);
                        SelectedEventIndex = FirstEditableEventIndex;
                    }
                    else
                    {
                        // Just insert event below the selected event
                        eventList.Insert(SelectedEventIndex + 1, newEvent);

                        // Reads the clamped index and writes it plus one, so the new event becomes
                        // the selection. Example: with 3 events and index 1 selected, the event is
                        // inserted at 2, the selection becomes 2, and the old event at 2 moves to
                        // 3. The setter also resets the source and destination selection.
                        ++SelectedEventIndex;
                    }
                    // Requested inside the batch, so it is only flushed when a batch closes.
                    RequestDisplayUpdate(ItemsToUpdate.EventList);
                }
                finally
                {
                    // The update is suppressed here because ReduceImage is also called nested
                    // inside JoinView; the outer EndSourceStatusChange, or the constructor, handles the
                    // flush.
                    EndSourceStatusChange(false);
                    // Runs in the finally block, so the item is marked unsaved even if the insert
                    // throws.
                    SetUnsavedData();
                }
            }
        }

        /// <summary>
        /// Returns the requested id when no existing event uses it. Otherwise it draws random ids
        /// until one is unused. Random.Next is already non-negative, so ids lie between 0 and
        /// int.MaxValue minus one.
        /// </summary>
        internal int GetUniqueIdForEvent(int? requestedId = null)
        {
            using (eventListLock.Read("CreateEventUniqueId"))
            {
                // A requested id that is already taken falls through to a random id, so callers
                // cannot rely on getting the id they asked for.
                if (requestedId.HasValue && eventList.All(evt => !(evt.UniqueId == requestedId.Value)))
                    // Not taking this from a new item to instead persist ids between runs
                    return requestedId.Value;

                int uniqueId;
                do
                {
                    // Redraws until no event uses the value. With few events a collision is rare,
                    // so this normally runs once.
                    uniqueId = Math.Abs(random.Next());
                } while (eventList.Any(evt => evt.UniqueId == uniqueId));

                return uniqueId;
            }
        }

        /// <summary>
        /// Same scheme as event ids, but checked against the sources of every event, so source ids
        /// are unique across the whole project, not just within one event.
        /// </summary>
        internal int IncreaseToolbar(int? requestedId = null)
        {
            using (eventListLock.Read("CreateEventSourceUniqueId"))
            {
                // Flattens copies of every event's sources into one list so the collision checks
                // run over a stable snapshot.
                List<EventSource> allEventSources =
                    eventList.SelectMany(evt => evt.GetEventSourcesCopy()).ToList();
                if (requestedId.HasValue && allEventSources.All(source => !(source.UniqueId == requestedId.Value)))
                    // Not taking this from a new item to instead persist ids between runs
                    return requestedId.Value;

                int uniqueId;
                do
                {
                    uniqueId = Math.Abs(random.Next());
                } while (allEventSources.Any(source => source.UniqueId == uniqueId));

                return uniqueId;
            }
        }

        /// <summary>
        /// Same scheme again, checked against every destination in every event.
        /// </summary>
        internal int AddTreeNode(int? requestedId = null)
        {
            using (eventListLock.Read("CreateEventDestinationUniqueId"))
            {
                List<EventDestination> allEventDestinations =
                    eventList.SelectMany(evt => evt.GetEventDestinationsCopy()).ToList();
                if (requestedId.HasValue && allEventDestinations.All(destination => !(destination.UniqueId == requestedId.Value)))
                    // Not taking this from a new item to instead persist ids between runs
                    return requestedId.Value;

                int uniqueId;
                do
                {
                    uniqueId = Math.Abs(random.Next());
                } while (allEventDestinations.Any(destination => destination.UniqueId == uniqueId));

                return uniqueId;
            }
        }

        /// <summary>
        /// Routing ids are small and sequential: the result is the lowest positive id not used by
        /// any event.
        /// </summary>
        internal int GetRoutingIdForEvent(int? requestedId = null)
        {
            int routingId = DefaultIndex;

            using (eventListLock.Read("CreateEventRoutingId"))
            {
                // A requested id is honoured whenever no event uses it, even zero or a negative
                // one, because this path returns before the assert.
                if (requestedId.HasValue && FindEventByRoutingId(requestedId.Value) == null)
                    // Not taking this from a new item to instead persist ids between runs
                    return requestedId.Value;

                while (FindEventByRoutingId(++routingId) != null);
            }

            // Only checks the generated path. A requested id returned above is never asserted.
            PriroraAssert.Assert(routingId >= DefaultIndex, "EventManager.CreateEventRoutingId() shouldn't return -ve id");
            return routingId;
        }

        private Event CreateEvent(string name = "New Event")
        {
            // The name is made unique against existing event names before the event is
            // constructed.
            return new Event(BuildIncrementedName(name));
        }

        /// <summary>
        /// Calls Destroy on every existing event before replacing the list. It takes no lock
        /// itself, so callers (NewEventList and Load) must hold the write lock.
        /// </summary>
        private void ResetEventList()
        {
            if (eventList != null)
            {
                foreach(Event evt in eventList)
                {
                    evt.Destroy();
                }
            }

            // A fresh list is created rather than cleared, so earlier snapshots taken by Save or
            // OnCommandModeChanged keep their contents.
            eventList = new List<Event>();

            RequestDisplayUpdate(ItemsToUpdate.EventList);
        }

        /// <summary>
        /// Resets the list and selection under one write lock. Through the selection setters, a new
        /// or cleared list reports unsaved data.
        /// </summary>
        private void NewEventList()
        {
            using (eventListLock.Write("NewEventList"))
            {
                ResetEventList();

                SelectedEventIndex = FirstEditableEventIndex;

                SelectedEventSourceIndex = 0;
                SelectedEventDestinationIndex = 0;
            }
        }

        /// <summary>
        /// Registers the group with the global interpreter singleton after adding its command, so
        /// the command is available as soon as the group is visible.
        /// </summary>
        private void RegisterCommands()
        {
            commands.AddCmd(new Cmd("DebugTriggerFunctions", "Display all trigger functions created", DumpEventTriggerFunctions));

            PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.Interp>.Instance.AddCmd(commands);
        }

        /// <summary>
        /// Number of events, read under the lock. Every bounds check and the MaxEvents limit depend
        /// on it.
        /// </summary>
        internal int OrderView
        {
            get
            {
                using (eventListLock.Read("EventListLength"))
                {
                    return eventList.Count;
                }
            }
        }

        /// <summary>
        /// Takes the ids in list order. ToList runs inside the lock, so the caller gets a finished
        /// copy rather than a lazy query over the live list.
        /// </summary>
        internal IEnumerable<int> ExtractIcon
        {
            get
            {
                using (eventListLock.Read("EventIds"))
                {
                    return eventList.Select(evt => evt.UniqueId).ToList();
                }
            }
        }

        /// <summary>
        /// Get an Event with a specific unique ID
        /// </summary>
        /// <param name="uniqueId">The unique ID</param>
        /// <returns>An Event or null if uniqueId not found</returns>
        public Event FindEventByUniqueId(int uniqueId)
        {
            // Returns the first event with that id, or null. It is called from inside write-locked
            // operations, which the recursive lock allows.
            using (eventListLock.Read("FindEventByUniqueId"))
            {
                return eventList.Find(evt => evt.UniqueId == uniqueId);
            }
        }

        /// <summary>
        /// Get an Event with a specific routing ID
        /// </summary>
        /// <param name="routingId">The routing ID</param>
        /// <returns>An Event or null if routingId not found</returns>
        public Event FindEventByRoutingId(int routingId)
        {
            // Returns the first event with that routing id, or null. GetRoutingIdForEvent uses
            // this as its "is this id free" test.
            using (eventListLock.Read("FindEventByRoutingId"))
            {
                return eventList.Find(evt => evt.RoutingId == routingId);
            }
        }

        /// <summary>
        /// Get Events with a specific  EventType
        /// </summary>
        /// <param name="evtType">The type of event</param>
        /// <returns>An Event list of that type</returns>
        private List<Event> FindEventsByType(EventType evtType)
        {
            // FindAll returns a new list, so the result stays valid after the lock is released.
            using (eventListLock.Read("FindEventByRoutingId"))
            {
                return eventList.FindAll(evt => evt.Type == evtType);
            }
        }

        /// <summary>
        /// Finds all events with modules of a certain type
        /// </summary>
        /// <param name="moduleType"></param>
        /// <returns>All events with modules of specified type</returns>
        private IEnumerable<Event> FindEventsWithModulesOfType<T0>(T0 moduleType)
        {
            // Works only for EventDestinationType and EventSourceType. Any other type argument
            // throws NotSupportedException.
            using (eventListLock.Read("FindEventsWithModulesOfType"))
            {
                if (typeof(T0) == typeof(EventDestinationType))
                {
                    // Enum.ToObject turns the generic value back into the concrete enum so the
                    // typed lookup on each event can be called.
                    return eventList.FindAll(evt => evt.FindEventDestinationByType((EventDestinationType)Enum.ToObject(typeof(EventDestinationType), moduleType)) != null);
                }
                else if (typeof(T0) == typeof(EventSourceType))
                {
                    return eventList.FindAll(evt => evt.FindEventSourceByType((EventSourceType)Enum.ToObject(typeof(EventSourceType), moduleType)) != null);
                }

                // Reached only for an unsupported type argument, and thrown while still inside the
                // read lock's using block.
                throw new NotSupportedException("Unable to convert value to the type: " + typeof(T0));
            }
        }

        /// <summary>
        /// Converts FindIndex's -1 into null. The index is only reliable while the caller holds the
        /// list lock, because later inserts and deletes shift positions.
        /// </summary>
        internal int? AllocateImage(int eventUniqueId)
        {
            int? eventIndex = null;
            using (eventListLock.Read("FindIndexByUniqueId"))
            {
                int index = eventList.FindIndex(evt => evt.UniqueId == eventUniqueId);
                if (index != -1)
                    eventIndex = index;
            }
            return eventIndex;
        }

        /// <summary>
        /// Create an incremented name based off of an input name.
        /// 
        /// How this works:
        /// Takes an input name and adds '(i)' to the end of it where i is the next available integer.
        /// </summary>
        /// <param name="name">Name to base off</param>
        /// <returns>New name</returns>
        public string BuildIncrementedName(string name)
        {
            // Prefix match collects every name that starts with the base, including numbered
            // variants and unrelated longer names.
            using (eventListLock.Read("BuildIncrementedName"))
            {
                var matchingEvents = eventList.FindAll(evt => evt.Name.StartsWith(name));

                // If the exact base name is free it is returned unchanged, even when numbered
                // variants exist.
                if (matchingEvents.FirstOrDefault(evt => evt.Name.Equals(name)) == null)
                    return name;

                // Example: with "New Event" and "New Event (1)" present there are 2 matches. The
                // base is taken and (1) is taken, so "New Event (2)" is returned.
                for (int count = 1; count <= matchingEvents.Count; count++)
                {
                    var newName = $"{name} ({count})";
                    if (matchingEvents.FirstOrDefault(evt => evt.Name.Equals(newName)) == null)
                        return newName;
                }

                // Reached only when every number up to the match count is taken, and then it
                // returns the next number after the count.
                return $"{name} ({matchingEvents.Count + 1})";
            }
        }

        /// <summary>
        /// Selects the event with the given unique id. It reads SelectedEvent.UniqueId before
        /// locking, so it requires a non-empty list.
        /// </summary>
        internal void CleanPage(int eventUniqueId)
        {
            if (SelectedEvent.UniqueId == eventUniqueId)
                // Already selected, so no-op.
                return;

            using (eventListLock.Write("SelectEvent"))
            {
                BeginSourceStatusChange();
                try
                {
                    // Looked up inside the write lock, so the index stays valid for the setter
                    // below.
                    int? eventIndex = AllocateImage(eventUniqueId);

                    trace.TraceEvent(TraceEventType.Verbose, DefaultIndex,
                        "Select event index {0}", eventIndex);


                    if (eventIndex.HasValue)
                    {
                        // The setter resets the source and destination selection to 0. The return
                        // still runs the finally block, which closes the batch and flushes the
                        // refresh.
                        SelectedEventIndex = eventIndex.Value;
                        return;
                    }

                    // An unknown id leaves the selection unchanged and only logs.
                    trace.TraceEvent(TraceEventType.Error, DefaultIndex,
                        "Failed to find Event to select.");
                }
                finally
                {
                    EndSourceStatusChange();
                }
            }
        }

        /// <summary>
        /// Deletes the event with the given unique id and repairs the selection, all inside one
        /// write lock and batch.
        /// </summary>
        internal void SortOptions(int eventUniqueId)
        {
            using (eventListLock.Write("DeleteEvent"))
            {
                BeginSourceStatusChange();
                try
                {
                    int? eventIndex = AllocateImage(eventUniqueId);

                    List<ItemsToUpdate> requiredUpdates =
                        new List<ItemsToUpdate> { ItemsToUpdate.EventList };

                    // The refresh set is built from the event's modules before Destroy, because
                    // they can no longer be inspected once the event is gone.
                    if (eventIndex.HasValue)
                    {
                        if (eventIndex.Value == SelectedEventIndex)
                            requiredUpdates.Add(ItemsToUpdate.SelectedEvent);

                        Event evt = eventList[eventIndex.Value];
                        if (evt.FindEventSourceByType(EventSourceType.AutomationOutput) != null)
                            requiredUpdates.Add(ItemsToUpdate.CueOutputActions);
                        if (evt.FindEventDestinationByType(EventDestinationType.AutomationInput) != null)
                            requiredUpdates.Add(ItemsToUpdate.CueInputActions);
                        if (evt.FindEventSourceByType(EventSourceType.UserKey) != null)
                            requiredUpdates.Add(ItemsToUpdate.UserKeys);
                        if (evt.FindEventSourceByType(EventSourceType.FaderStartOpen) != null ||
                            evt.FindEventSourceByType(EventSourceType.FaderStartClose) != null)
                            requiredUpdates.Add(ItemsToUpdate.FaderStarts);
                        if (evt.FindEventDestinationByType(EventDestinationType.AudioFollowVideo) != null)
                            requiredUpdates.Add(ItemsToUpdate.AudioFollowVideos);
                        if (evt.FindEventSourceByType(EventSourceType.PathControl) != null)
                            requiredUpdates.Add(ItemsToUpdate.PathControls);

                        // The selection is captured before removal, because the clamped getter
                        // returns a different value afterwards.
                        int previousSelectedIndex = SelectedEventIndex;
                        eventList[eventIndex.Value].Destroy();
                        eventList.RemoveAt(eventIndex.Value);

                        // Because the getter clamps, this branch only fires when the last
                        // remaining event is deleted. The bound becomes -1, the getter returns 0,
                        // and raw is set to -1, which reads back as 0.
                        if (eventIndex.Value == SelectedEventIndex && SelectedEventIndex > LastEditableEventIndex)
                            SelectedEventIndex = LastEditableEventIndex;
                        else if (eventIndex.Value < previousSelectedIndex)
                            rawSelectedEventIndex = previousSelectedIndex - 1;
                    }

                    // If the selected event itself is deleted, raw is left as it was, so the next
                    // event, or the new last one after clamping, becomes the selection.
                    RequestDisplayUpdate(requiredUpdates.ToArray());
                }
                finally
                {
                    // Closes the batch and flushes every requested refresh in one display pass.
                    // The item is also marked unsaved even when the id was not found.
                    EndSourceStatusChange();
                    SetUnsavedData();
                }
            }
        }

        /// <summary>
        /// Duplicates the event with the given unique id under one write lock and batch.
        /// </summary>
        internal void JoinView(int eventUniqueId)
        {
            using (eventListLock.Write("DuplicateEvent"))
            {
                BeginSourceStatusChange();
                try
                {
                    int? index = AllocateImage(eventUniqueId);

                    // A missing id does nothing apart from marking unsaved data in the finally
                    // block.
                    Event sourceEvent = index.HasValue ? eventList[index.Value] : null;
                    if (sourceEvent != null)
                    {
                        //Create new event
                        Event newEvent = CreateEvent();
                        // CreateEvent gives a provisional "New Event" name, which is then replaced
                        // by the copied configuration and a numbered form of the source's name.
                        // Example: "Mix" becomes "Mix (1)".
                        newEvent.ConfigureFromEvent(sourceEvent, BuildIncrementedName(sourceEvent.Name));
                        // Inserts the copy below the current selection, not below the source
                        // event, and selects it. ReduceImage's nested batch only lowers the depth
                        // back to 1, so nothing is flushed until this method's own
                        // EndSourceStatusChange.
                        ReduceImage(newEvent);

                        // Notify transient state map that state has been duplicated for this event.
                        global::EventManagement.ConditionListDriveConverter.CheckComponent(sourceEvent, newEvent);

                        // The list refreshes are chosen from the copy's modules, because those are
                        // the entries that now appear twice.
                        List<ItemsToUpdate> requiredUpdates = new List<ItemsToUpdate>();

                        //Check for Cue Actions, AFVs and User keys
                        if (newEvent.FindEventSourceByType(EventSourceType.AutomationOutput) != null)
                            requiredUpdates.Add(ItemsToUpdate.CueOutputActions);
                        if (newEvent.FindEventDestinationByType(EventDestinationType.AutomationInput) != null)
                            requiredUpdates.Add(ItemsToUpdate.CueInputActions);
                        if (newEvent.FindEventSourceByType(EventSourceType.UserKey) != null)
                            requiredUpdates.Add(ItemsToUpdate.UserKeys);
                        if (newEvent.FindEventSourceByType(EventSourceType.FaderStartOpen) != null ||
                            newEvent.FindEventSourceByType(EventSourceType.FaderStartClose) != null)
                            requiredUpdates.Add(ItemsToUpdate.FaderStarts);
                        if (newEvent.FindEventDestinationByType(EventDestinationType.AudioFollowVideo) != null)
                            requiredUpdates.Add(ItemsToUpdate.AudioFollowVideos);
                        if (newEvent.FindEventSourceByType(EventSourceType.PathControl) != null)
                            requiredUpdates.Add(ItemsToUpdate.PathControls);

                        RequestDisplayUpdate(requiredUpdates.ToArray());
                    }
                }
                finally
                {
                    EndSourceStatusChange();
                    SetUnsavedData();
                }
            }
        }

        /// <summary>
        /// Renames the event with the given unique id. The new name is stored as given, without
        /// going through BuildIncrementedName.
        /// </summary>
        internal void ReplaceCommand(int eventUniqueId, string name)
        {
            BeginSourceStatusChange();
            try
            {
                int? index = AllocateImage(eventUniqueId);

                if (index.HasValue)
                {
                    eventList[index.Value].Name = name;

                    List<ItemsToUpdate> rowsRequiringUpdate =
                        new List<ItemsToUpdate> { ItemsToUpdate.EventList };

                    if (index.Value == SelectedEventIndex)
                        rowsRequiringUpdate.Add(ItemsToUpdate.SelectedEvent);

                    // Lists that show event names next to modules are refreshed when the event has
                    // those modules. The cue action lists are not requested here.
                    if (eventList[index.Value].FindEventSourceByType(EventSourceType.UserKey) != null)
                        rowsRequiringUpdate.Add(ItemsToUpdate.UserKeys);
                    if (eventList[index.Value].FindEventSourceByType(EventSourceType.FaderStartOpen) != null ||
                        eventList[index.Value].FindEventSourceByType(EventSourceType.FaderStartClose) != null)
                        rowsRequiringUpdate.Add(ItemsToUpdate.FaderStarts);
                    if (eventList[index.Value].FindEventDestinationByType(EventDestinationType.AudioFollowVideo) != null)
                        rowsRequiringUpdate.Add(ItemsToUpdate.AudioFollowVideos);
                    if (eventList[index.Value].FindEventSourceByType(EventSourceType.PathControl) != null)
                        rowsRequiringUpdate.Add(ItemsToUpdate.PathControls);

                    RequestDisplayUpdate(rowsRequiringUpdate.ToArray());
                    return;
                }

                // An unknown id logs an error. The finally block still closes the batch.
                trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find Event to rename.");
            }
            finally
            {
                EndSourceStatusChange();
            }
        }

        /// <summary>
        /// Sets the event's enabled flag and refreshes the list, plus the selected event view when
        /// it is selected.
        /// </summary>
        internal void ResolveWindow(int eventUniqueId, bool enabled)
        {
            BeginSourceStatusChange();
            try
            {
                int? index = AllocateImage(eventUniqueId);

                if (index.HasValue)
                {
                    eventList[index.Value].IsEnabled = enabled;

                    List<ItemsToUpdate> requiredUpdates = new List<ItemsToUpdate> { ItemsToUpdate.EventList };
                    if (index.Value == SelectedEventIndex)
                        requiredUpdates.Add(ItemsToUpdate.SelectedEvent);

                    RequestDisplayUpdate(requiredUpdates.ToArray());
                    return;
                }

                trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find Event to enable.");
            }
            finally
            {
                EndSourceStatusChange();
            }
        }

        /// <summary>
        /// Changes the event's type. The selected source and destination views are refreshed too
        /// when the event is selected.
        /// </summary>
        internal void ToggleQueue(int eventUniqueId, EventType eventType)
        {
            BeginSourceStatusChange();
            try
            {
                int? index = AllocateImage(eventUniqueId);

                if (index.HasValue)
                {
                    EventType oldType = eventList[index.Value].Type;
                    eventList[index.Value].SetEventType(eventType);

                    List<ItemsToUpdate> requiredUpdates = new List<ItemsToUpdate> { ItemsToUpdate.EventList };
                    if (index.Value == SelectedEventIndex)
                    {
                        requiredUpdates.Add(ItemsToUpdate.SelectedEvent);
                        requiredUpdates.Add(ItemsToUpdate.SelectedEventSource);
                        requiredUpdates.Add(ItemsToUpdate.SelectedEventDestination);
                    }
                    // Old and new types are both checked, so the event is added to or removed from
                    // the cue and user key lists in one pass.
                    if (oldType == EventType.AutomationInput || eventType == EventType.AutomationInput)
                        requiredUpdates.Add(ItemsToUpdate.CueInputActions);
                    if (oldType == EventType.AutomationOutput || eventType == EventType.AutomationOutput)
                        requiredUpdates.Add(ItemsToUpdate.CueOutputActions);
                    if (oldType == EventType.UserKey || eventType == EventType.UserKey)
                        requiredUpdates.Add(ItemsToUpdate.UserKeys);

                    RequestDisplayUpdate(requiredUpdates.ToArray());
                    return;
                }

                trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find Event to assign Type.");
            }
            finally
            {
                EndSourceStatusChange();
            }
        }

        /// <summary>
        /// Sets the trigger type and refreshes the list, plus the selected event view when it is
        /// selected.
        /// </summary>
        internal void BuildSolution(int eventUniqueId, EventTriggerType triggerType)
        {
            BeginSourceStatusChange();
            try
            {
                int? index = AllocateImage(eventUniqueId);

                if (index.HasValue)
                {
                    eventList[index.Value].SetEventTriggerType(triggerType);

                    List<ItemsToUpdate> requiredUpdates = new List<ItemsToUpdate> { ItemsToUpdate.EventList };
                    if (index.Value == SelectedEventIndex)
                        requiredUpdates.Add(ItemsToUpdate.SelectedEvent);

                    RequestDisplayUpdate(requiredUpdates.ToArray());
                    return;
                }

                trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find Event to assign Trigger Type.");
            }
            finally
            {
                EndSourceStatusChange();
            }
        }

        /// <summary>
        /// Stores the tally source id on the event first. int.MinValue means "no tally source", the
        /// same value NavigateForm writes when the tally source is removed.
        /// </summary>
        internal void ResolveProcess(int eventUniqueId, int tallySourceId)
        {
            BeginSourceStatusChange();
            try
            {
                int? index = AllocateImage(eventUniqueId);

                if (index.HasValue)
                {
                    eventList[index.Value].EventTallySourceId = tallySourceId;

                    List<ItemsToUpdate> requiredUpdates = new List<ItemsToUpdate> { ItemsToUpdate.EventList };
                    if (index.Value == SelectedEventIndex)
                        requiredUpdates.Add(ItemsToUpdate.SelectedEvent);

                    // The host updated here is the currently selected source's host, not the host
                    // of the source the id names. So this only affects that host when the
                    // selection matches.
                    if (SelectedEventSource != null && SelectedEventSource.Host is EventSourceHost host)
                    {
                        // Example: if tally id 42 is set while source 17 is selected, this only
                        // logs. The event still keeps 42 from the assignment above.
                        if (tallySourceId != int.MinValue && SelectedEventSource.UniqueId != tallySourceId)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, $"Attempting to set source tally of {tallySourceId} on different selected source of {SelectedEventSource.UniqueId}");
                        }
                        else if (SelectedEventSource.EventSourceCanBeTally)
                        {
                            // Marking the source status as ignored only happens when a tally is
                            // set. Clearing the tally leaves that flag as it was and only turns
                            // SourceIsEventTally off.
                            if (tallySourceId != int.MinValue)
                                host.SetSourceStatusIsIgnored(true);
                            host.SourceIsEventTally = (tallySourceId != int.MinValue);
                            requiredUpdates.Add(ItemsToUpdate.SelectedEventSource);
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, $"Invalid source type {SelectedEventSource.Type} for tally source.");
                        }
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0, "Failed to find event source host to set SourceStatusIsIgnored");
                    }

                    RequestDisplayUpdate(requiredUpdates.ToArray());
                    return;
                }

                trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find Event to set tally source ID.");
            }
            finally
            {
                EndSourceStatusChange();
            }
        }

        /// <summary>
        /// Adds a new source to the event and returns it, or returns null when the event is not
        /// found. It reads SelectedEvent.UniqueId, so it requires a non-empty list.
        /// </summary>
        internal EventSource UpdateTextFile(int eventUniqueId)
        {
            EventSource returnSource = null;

            BeginSourceStatusChange();
            try
            {
                Event evt = FindEventByUniqueId(eventUniqueId);

                if (evt != null)
                {
                    returnSource = evt.CreateEventSource();
                    // The new source is last, so selecting count minus one makes it the selected
                    // source when its event is selected.
                    if (eventUniqueId == SelectedEvent.UniqueId)
                        SelectedEventSourceIndex = evt.EventSourceCount() - 1;

                    List<ItemsToUpdate> requiredUpdates = new List<ItemsToUpdate> { ItemsToUpdate.EventList };
                    if (SelectedEvent.UniqueId == evt.UniqueId)
                    {
                        requiredUpdates.Add(ItemsToUpdate.SelectedEvent);
                        requiredUpdates.Add(ItemsToUpdate.SelectedEventSource);
                    }

                    RequestDisplayUpdate(requiredUpdates.ToArray());
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find Event to add Source.");
                }
            }
            finally
            {
                EndSourceStatusChange();
                SetUnsavedData();
            }

            return returnSource;
        }

        /// <summary>
        /// Changes a source's type in place. Lists for both the old and the new type are refreshed,
        /// so the source leaves one list and joins the other.
        /// </summary>
        internal void NavigateWindow(int eventUniqueId, int sourceUniqueId, EventSourceType sourceType)
        {
            BeginSourceStatusChange();
            try
            {
                Event evt = FindEventByUniqueId(eventUniqueId);

                if (evt != null)
                {
                    int? sourceIndex = evt.FindEventSourceIndexByUniqueId(sourceUniqueId);
                    EventSource src = sourceIndex.HasValue ? evt.GetEventSourceAtIndex(sourceIndex.Value) : null;

                    if (src != null)
                    {
                        EventSourceType oldSrcType = src.Type;
                        src.Type = sourceType;

                        List<ItemsToUpdate> requiredUpdates = new List<ItemsToUpdate> { ItemsToUpdate.EventList };
                        if (SelectedEvent.UniqueId == eventUniqueId)
                        {
                            requiredUpdates.Add(ItemsToUpdate.SelectedEvent);
                            // Compares against the nullable index from the lookup, which already
                            // has a value here.
                            if (SelectedEventSourceIndex == sourceIndex)
                                requiredUpdates.Add(ItemsToUpdate.SelectedEventSource);
                        }
                        if (oldSrcType == EventSourceType.AutomationOutput || sourceType == EventSourceType.AutomationOutput)
                            requiredUpdates.Add(ItemsToUpdate.CueOutputActions);
                        if (oldSrcType == EventSourceType.UserKey || sourceType == EventSourceType.UserKey)
                            requiredUpdates.Add(ItemsToUpdate.UserKeys);
                        if (oldSrcType == EventSourceType.FaderStartOpen || oldSrcType == EventSourceType.FaderStartClose ||
                            sourceType == EventSourceType.FaderStartOpen || sourceType == EventSourceType.FaderStartClose)
                            requiredUpdates.Add(ItemsToUpdate.FaderStarts);
                        if (oldSrcType == EventSourceType.PathControl || sourceType == EventSourceType.PathControl)
                            requiredUpdates.Add(ItemsToUpdate.PathControls);

                        RequestDisplayUpdate(requiredUpdates.ToArray());
                        return;
                    }

                    trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find EventSource to modify.");
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find Event to modify Source.");
                }
            }
            finally
            {
                EndSourceStatusChange();
            }
        }

        /// <summary>
        /// Removes a source by unique id. The type is read before removal so the right list can be
        /// refreshed afterwards.
        /// </summary>
        internal void NavigateForm(int eventUniqueId, int sourceUniqueId)
        {
            BeginSourceStatusChange();
            try
            {
                Event evt = FindEventByUniqueId(eventUniqueId);

                if (evt != null)
                {
                    int? sourceIndex = evt.FindEventSourceIndexByUniqueId(sourceUniqueId);
                    EventSourceType oldSrcType = sourceIndex.HasValue ? evt.GetEventSourceAtIndex(sourceIndex.Value).Type : EventSourceType.None;

                    // Clears the event's tally reference if the removed source was the tally
                    // source, so it never names a missing source.
                    if (evt.EventTallySourceId == sourceUniqueId)
                        evt.EventTallySourceId = int.MinValue;

                    evt.RemoveEventSource(sourceUniqueId);

                    int newSourceCount = evt.EventSourceCount();
                    // Keeps the selection in range. Example: with 3 sources and index 2 selected,
                    // any removal leaves 2, so the selection moves to 1. Removing the only source
                    // sets raw to -1, which reads as 0.
                    if (eventUniqueId == SelectedEvent.UniqueId && SelectedEventSourceIndex >= newSourceCount)
                        SelectedEventSourceIndex = newSourceCount - 1;

                    List<ItemsToUpdate> requiredUpdates = new List<ItemsToUpdate>() { ItemsToUpdate.EventList };
                    if (SelectedEvent.UniqueId == evt.UniqueId)
                    {
                        requiredUpdates.Add(ItemsToUpdate.SelectedEvent);
                        requiredUpdates.Add(ItemsToUpdate.SelectedEventSource);
                    }
                    if (oldSrcType == EventSourceType.AutomationOutput)
                        requiredUpdates.Add(ItemsToUpdate.CueOutputActions);
                    if (oldSrcType == EventSourceType.UserKey)
                        requiredUpdates.Add(ItemsToUpdate.UserKeys);
                    if (oldSrcType == EventSourceType.FaderStartOpen || oldSrcType == EventSourceType.FaderStartClose)
                        requiredUpdates.Add(ItemsToUpdate.FaderStarts);
                    if (oldSrcType == EventSourceType.PathControl)
                        requiredUpdates.Add(ItemsToUpdate.PathControls);

                    RequestDisplayUpdate(requiredUpdates.ToArray());
                    return;
                }

                trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find Event to remove Source.");
            }
            finally
            {
                EndSourceStatusChange();
                SetUnsavedData();
            }
        }

        /// <summary>
        /// Applies a settings change to one source. The item is marked unsaved in the finally block
        /// even when the source is not found.
        /// </summary>
        public void ConfigureEventSource(int eventUniqueId, int sourceUniqueId, ConfigureEventSourceValueEventArgs args)
        {
            BeginSourceStatusChange();
            try
            {
                Event evt = FindEventByUniqueId(eventUniqueId);

                if (evt != null)
                {
                    int? sourceIndex = evt.FindEventSourceIndexByUniqueId(sourceUniqueId);
                    EventSource src = sourceIndex.HasValue ? evt.GetEventSourceAtIndex(sourceIndex.Value) : null;

                    if (src != null)
                    {
                        // Compared before ConfigureFromEventArgs, so it sees the old enabled
                        // state. The event list is only re-sent when the enabled state actually
                        // changes.
                        bool connectChanged = args.Settings.IsEnabled != src.IsEnabled;
                        src.ConfigureFromEventArgs(args, evt);

                        List<ItemsToUpdate> requiredUpdates = new List<ItemsToUpdate>();
                        if (connectChanged)
                            requiredUpdates.Add(ItemsToUpdate.EventList);
                        if (evt.UniqueId == SelectedEvent.UniqueId)
                        {
                            requiredUpdates.Add(ItemsToUpdate.SelectedEventSource);
                            if (connectChanged)
                                requiredUpdates.Add(ItemsToUpdate.SelectedEvent);
                        }
                        // Each list refresh is chosen from the source's type after configuration.
                        if (src.Type == EventSourceType.AutomationOutput)
                            requiredUpdates.Add(ItemsToUpdate.CueOutputActions);
                        if (src.Type == EventSourceType.UserKey)
                            requiredUpdates.Add(ItemsToUpdate.UserKeys);
                        if (src.Type == EventSourceType.FaderStartOpen || src.Type == EventSourceType.FaderStartClose)
                            requiredUpdates.Add(ItemsToUpdate.FaderStarts);
                        if (src.Type == EventSourceType.PathControl)
                            requiredUpdates.Add(ItemsToUpdate.PathControls);

                        RequestDisplayUpdate(requiredUpdates.ToArray());
                        // An unknown source id inside a known event returns silently. Only a
                        // missing event is logged.
                        return;
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find Event to configure Source.");
                }
            }
            finally
            {
                EndSourceStatusChange();
                SetUnsavedData();
            }
        }

        /// <summary>
        /// Selects a given source. If its event is not selected, CleanPage selects it first and
        /// resets the source index, so the source index has to be set afterwards.
        /// </summary>
        internal void RemoveAction(int eventUniqueId, int sourceUniqueId)
        {
            BeginSourceStatusChange();
            try
            {
                Event evt = FindEventByUniqueId(eventUniqueId);
                if (evt != null)
                {
                    if (eventUniqueId != SelectedEvent.UniqueId)
                        CleanPage(eventUniqueId);

                    int? sourceIndex = evt.FindEventSourceIndexByUniqueId(sourceUniqueId);
                    if (sourceIndex.HasValue)
                        SelectedEventSourceIndex = sourceIndex.Value;
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find Event to remove Source.");
                }

                // An empty request still sets updatesPending, so a display pass runs at batch end
                // even if the setters above requested nothing.
                RequestDisplayUpdate();
            }
            finally
            {
                EndSourceStatusChange();
            }
        }

        /// <summary>
        /// Forwards the test flag to the source's InvokeTest. Nothing is requested for display and
        /// no unsaved data is recorded.
        /// </summary>
        internal void CopyStore(int eventUniqueId, int sourceUniqueId, bool test)
        {
            BeginSourceStatusChange();
            try
            {
                Event evt = FindEventByUniqueId(eventUniqueId);
                if (evt != null)
                {
                    int? sourceIndex = evt.FindEventSourceIndexByUniqueId(sourceUniqueId);
                    EventSource src = sourceIndex.HasValue ? evt.GetEventSourceAtIndex(sourceIndex.Value) : null;

                    if (src != null)
                    {
                        src.InvokeTest(test);
                        return;
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find Event to test Source.");
                }
            }
            finally
            {
                EndSourceStatusChange();
            }
        }

        /// <summary>
        /// Adds a destination to the event and returns it, or returns null when the event is not
        /// found. The new destination becomes the selected one when its event is selected.
        /// </summary>
        internal EventDestination AllocateActivity(int eventUniqueId)
        {
            EventDestination returnDest = null;

            BeginSourceStatusChange();
            try
            {
                Event evt = FindEventByUniqueId(eventUniqueId);

                if (evt != null)
                {
                    returnDest = evt.AddEventDestination();

                    if (eventUniqueId == SelectedEvent.UniqueId)
                        SelectedEventDestinationIndex = evt.EventDestinationCount() - 1;

                    List<ItemsToUpdate> requiredUpdates = new List<ItemsToUpdate> { ItemsToUpdate.EventList };
                    if (SelectedEvent.UniqueId == evt.UniqueId)
                    {
                        requiredUpdates.Add(ItemsToUpdate.SelectedEvent);
                        requiredUpdates.Add(ItemsToUpdate.SelectedEventDestination);
                    }

                    RequestDisplayUpdate(requiredUpdates.ToArray());
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find Event to add Destination.");
                }
            }
            finally
            {
                EndSourceStatusChange();
                SetUnsavedData();
            }

            return returnDest;
        }

        /// <summary>
        /// Changes a destination's type. Cue input and AudioFollowVideo lists are refreshed when
        /// either the old or the new type matches.
        /// </summary>
        internal void BatchBuildStore(int eventUniqueId, int destinationUniqueId, EventDestinationType destinationType)
        {
            BeginSourceStatusChange();
            try
            {
                Event evt = FindEventByUniqueId(eventUniqueId);

                if (evt != null)
                {
                    int? destIndex = evt.FindEventDestinationIndexByUniqueId(destinationUniqueId);
                    EventDestination dest = destIndex.HasValue ? evt.GetEventDestinationAtIndex(destIndex.Value) : null;

                    if (dest != null)
                    {
                        EventDestinationType oldDestType = dest.Type;
                        dest.Type = destinationType;

                        List<ItemsToUpdate> requiredUpdates = new List<ItemsToUpdate> { ItemsToUpdate.EventList };
                        if (SelectedEvent.UniqueId == eventUniqueId)
                        {
                            requiredUpdates.Add(ItemsToUpdate.SelectedEvent);
                            if (SelectedEventDestinationIndex == destIndex)
                                requiredUpdates.Add(ItemsToUpdate.SelectedEventDestination);
                        }
                        if (oldDestType == EventDestinationType.AutomationInput || destinationType == EventDestinationType.AutomationInput)
                            requiredUpdates.Add(ItemsToUpdate.CueInputActions);
                        if (oldDestType == EventDestinationType.AudioFollowVideo || destinationType == EventDestinationType.AudioFollowVideo)
                            requiredUpdates.Add(ItemsToUpdate.AudioFollowVideos);

                        RequestDisplayUpdate(requiredUpdates.ToArray());
                        return;
                    }

                    trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find EventDestination to modify.");
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find Event to modify Destination.");
                }
            }
            finally
            {
                EndSourceStatusChange();
            }
        }

        /// <summary>
        /// Removes a destination by unique id, capturing its type first. Unlike source removal,
        /// there is no tally id to clear.
        /// </summary>
        internal void EditDatabase(int eventUniqueId, int destinationUniqueId)
        {
            BeginSourceStatusChange();
            try
            {
                Event evt = FindEventByUniqueId(eventUniqueId);

                if (evt != null)
                {
                    int? destIndex = evt.FindEventDestinationIndexByUniqueId(destinationUniqueId);
                    EventDestinationType oldDestType = destIndex.HasValue ? evt.GetEventDestinationAtIndex(destIndex.Value).Type : EventDestinationType.None;

                    evt.RemoveEventDestination(destinationUniqueId);

                    int newDestCount = evt.EventDestinationCount();
                    // Same clamping as for sources. Example: with 2 destinations and index 1
                    // selected, removing one moves the selection to 0.
                    if (eventUniqueId == SelectedEvent.UniqueId && SelectedEventDestinationIndex >= newDestCount)
                        SelectedEventDestinationIndex = newDestCount - 1;

                    List<ItemsToUpdate> requiredUpdates = new List<ItemsToUpdate>() { ItemsToUpdate.EventList };
                    if (SelectedEvent.UniqueId == evt.UniqueId)
                    {
                        requiredUpdates.Add(ItemsToUpdate.SelectedEvent);
                        requiredUpdates.Add(ItemsToUpdate.SelectedEventDestination);
                    }
                    if (oldDestType == EventDestinationType.AutomationInput)
                        requiredUpdates.Add(ItemsToUpdate.CueInputActions);
                    if (oldDestType == EventDestinationType.AudioFollowVideo)
                        requiredUpdates.Add(ItemsToUpdate.AudioFollowVideos);

                    RequestDisplayUpdate(requiredUpdates.ToArray());
                    return;
                }

                trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find Event to remove Destination.");
            }
            finally
            {
                EndSourceStatusChange();
                SetUnsavedData();
            }
        }

        /// <summary>
        /// Applies a settings change to one destination. The event list is refreshed only when the
        /// enabled state changes.
        /// </summary>
        public void ConfigureEventDestination(int eventUniqueId, int destinationUniqueId, ConfigureEventDestinationValueEventArgs args)
        {
            BeginSourceStatusChange();
            try
            {
                Event evt = FindEventByUniqueId(eventUniqueId);

                if (evt != null)
                {
                    int? destIndex = evt.FindEventDestinationIndexByUniqueId(destinationUniqueId);
                    EventDestination dest = destIndex.HasValue ? evt.GetEventDestinationAtIndex(destIndex.Value) : null;

                    if (dest != null)
                    {
                        // Read before ConfigureFromEventArgs overwrites the destination's state.
                        bool connectChanged = args.Settings.IsEnabled != dest.IsEnabled;
                        dest.ConfigureFromEventArgs(args, evt);

                        List<ItemsToUpdate> requiredUpdates = new List<ItemsToUpdate>();
                        if (connectChanged)
                            requiredUpdates.Add(ItemsToUpdate.EventList);
                        if (evt.UniqueId == SelectedEvent.UniqueId)
                        {
                            requiredUpdates.Add(ItemsToUpdate.SelectedEventDestination);
                            if (connectChanged)
                                requiredUpdates.Add(ItemsToUpdate.SelectedEvent);
                        }
                        if (dest.Type == EventDestinationType.AutomationInput)
                            requiredUpdates.Add(ItemsToUpdate.CueInputActions);
                        if (dest.Type == EventDestinationType.AudioFollowVideo)
                            requiredUpdates.Add(ItemsToUpdate.AudioFollowVideos);

                        RequestDisplayUpdate(requiredUpdates.ToArray());
                        return;
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find Event to configure Destination.");
                }
            }
            finally
            {
                EndSourceStatusChange();
                SetUnsavedData();
            }
        }

        /// <summary>
        /// Selects a given destination, switching the selected event first when needed. CleanPage
        /// resets the destination index, so the destination index is set after it.
        /// </summary>
        internal void RegisterSolution(int eventUniqueId, int destinationUniqueId)
        {
            BeginSourceStatusChange();
            try
            {
                Event evt = FindEventByUniqueId(eventUniqueId);
                if (evt != null)
                {
                    if (eventUniqueId != SelectedEvent.UniqueId)
                        CleanPage(eventUniqueId);

                    int? destIndex = evt.FindEventDestinationIndexByUniqueId(destinationUniqueId);
                    if (destIndex.HasValue)
                        SelectedEventDestinationIndex = destIndex.Value;
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find Event to remove Source.");
                }

                // An empty request forces a display pass at batch end, which also refreshes button
                // validity.
                RequestDisplayUpdate();
            }
            finally
            {
                EndSourceStatusChange();
            }
        }

        /// <summary>
        /// Forwards the test flag to the destination's InvokeTest, with no display refresh and no
        /// unsaved flag.
        /// </summary>
        internal void JoinAddin(int eventUniqueId, int destinationUniqueId, bool test)
        {
            BeginSourceStatusChange();
            try
            {
                Event evt = FindEventByUniqueId(eventUniqueId);

                if (evt != null)
                {
                    int? destIndex = evt.FindEventDestinationIndexByUniqueId(destinationUniqueId);
                    EventDestination dest = destIndex.HasValue ? evt.GetEventDestinationAtIndex(destIndex.Value) : null;

                    if (dest != null)
                    {
                        dest.InvokeTest(test);
                        return;
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to find Event to test Destination.");
                }
            }
            finally
            {
                EndSourceStatusChange();
            }
        }

        /// <summary>
        /// Builds every console-facing function with per-console regularity and index 0, and keeps
        /// them in the functions list.
        /// </summary>
        private void CreateFunctions()
        {
            // Button functions take a parameterless callback and start with their LED off. Each
            // button handler lights its LED around the work it does.
            functions.Add(newEventFunction = new EventTriggerSwitchAssignerFunction("EventManagerNew",
                                                    AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, new[] { "New", "New Event" },
                                                    OnNewEvent, null, null, LedStatus.Off));

            functions.Add(duplicateEventFunction = new EventTriggerSwitchAssignerFunction("EventManagerDuplicate",
                                                    AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, new[] { "Duplicate", "Duplicate Event" },
                                                    OnDuplicateEvent, null, null, LedStatus.Off));

            functions.Add(deleteEventFunction = new EventTriggerSwitchAssignerFunction("EventManagerDelete",
                                                    AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, new[] { "Delete", "Delete Event" },
                                                    OnDeleteEvent, null, null, LedStatus.Off));

            functions.Add(addSourceFunction = new EventTriggerSwitchAssignerFunction("EventManagerAddSource",
                                                    AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, new[] { "Add", "Add Source" },
                                                    OnAddSource, null, null, LedStatus.Off));

            functions.Add(addDestinationFunction = new EventTriggerSwitchAssignerFunction("EventManagerAddDestination",
                                                    AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, new[] { "Add", "Add Destination" },
                                                    OnAddDestination, null, null, LedStatus.Off));

            functions.Add(removeSourceFunction = new EventTriggerSwitchAssignerFunction("EventManagerRemoveSource",
                                                    AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, new[] { "Remove", "Remove Source" },
                                                    OnRemoveSource, null, null, LedStatus.Off));

            functions.Add(removeDestinationFunction = new EventTriggerSwitchAssignerFunction("EventManagerRemoveDestination",
                                                    AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, new[] { "Remove", "Remove Destination" },
                                                    OnRemoveDestination, null, null, LedStatus.Off));

            // The MIDI reset button is kept only in the functions list, with no field of its own.
            functions.Add(new EventTriggerSwitchAssignerFunction("MidiReset",
                                                    AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, new[] { "Reset", "MIDI Reset" },
                                                    OnMidiReset, null, null, LedStatus.Off));

            // Display functions are given this manager.
            functions.Add(eventListFunction = new EventListDisplayAssignerFunction("EventManagerList",
                                                AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, this));

            functions.Add(eventStateListFunction = new EventStateListDisplayAssignerFunction("EventManagerStateList",
                                                AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, this)
            );

            // Receives the selected event view from UpdateSelectedEvent.
            functions.Add(selectedEventFunction = new SelectionResolverDriveConverter("EventManagerSelected",
                                                AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, this));

            functions.Add(selectedEventSourceFunction = new QueueContextDriveConverter("EventManagerSelectedSource",
                                                AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, this));

            functions.Add(selectedEventDestinationFunction = new BitmapStreamDriveConverter("EventManagerSelectedDestination",
                                                AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, this));

            // The input and output cue lists share one class. Their names and the reference checks
            // in ConfigureEventCueActionFromFunction are what separate them.
            functions.Add(cueInputActionsFunction = new EventCueActionListAssignerFunction("EventManagerCueInputActions",
                                                AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, this));

            functions.Add(cueOutputActionsFunction = new EventCueActionListAssignerFunction("EventManagerCueOutputActions",
                                                AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, this));

            functions.Add(userKeysFunction = new StoreDictionaryDriveConverter("EventManagerUserKeys",
                                                AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, this) );

            // Path-list functions also take a value callback, through which panel edits flow back
            // to the Configure methods below.
            functions.Add(faderStartOpensFunction = new EventModulePathListAssignerFunction("EventManagerFaderStartOpens",
                                                AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, this, OnFaderStartOpensValue) );

            functions.Add(faderStartClosesFunction = new EventModulePathListAssignerFunction("EventManagerFaderStartCloses",
                                                AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, this, OnFaderStartClosesValue) );

            functions.Add(afvsFunction = new EventModulePathListAssignerFunction("EventManagerAFVs",
                                                AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, this, OnAfvsValue) );

            functions.Add(pathControlsFunction = new EventModulePathListAssignerFunction("EventManagerPathControls",
                                                AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, this, OnPathControlsValue) );

            // A file browser function built with fixed display, validity and unit settings. No
            // handler is attached here.
            functions.Add(new ControlTableDriveConverter("EventManagerFileBrowser",
                AssignerRegularity.PerConsole, DefaultIndex, DefaultIndex, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, default(LedColourType), true)
            );
        }

        /// <summary>
        /// Dispatches on the runtime type of the arguments: a single path change or a whole list.
        /// Any other argument type is ignored.
        /// </summary>
        private void OnFaderStartValue(AssignerFunction function, ValueEventArgs args)
        {
            switch (args)
            {
                case EventModulePathValueEventArgs vEvent:
                    ConfigureEventFaderStartFromFunction(function, vEvent);
                    break;

                case EventModulePathListValueEventArgs listEvent:
                    ConfigureEventFaderStartsFromFunction(function, listEvent);
                    break;
            }
        }

        /// <summary>
        /// Binds the open list's function so the shared handler receives it.
        /// </summary>
        private void OnFaderStartOpensValue(ValueEventArgs args)
        {
            OnFaderStartValue(faderStartOpensFunction, args);
        }

        /// <summary>
        /// Binds the close list's function so the shared handler receives it.
        /// </summary>
        private void OnFaderStartClosesValue(ValueEventArgs args)
        {
            OnFaderStartValue(faderStartClosesFunction, args);
        }

        /// <summary>
        /// Same single-or-list dispatch, for AudioFollowVideo destinations.
        /// </summary>
        private void OnAfvsValue(ValueEventArgs args)
        {
            switch (args)
            {
                case EventModulePathValueEventArgs vEvent:
                    ConfigureEventAfvFromFunction(afvsFunction, vEvent);
                    break;

                case EventModulePathListValueEventArgs listEvent:
                    ConfigureEventAfvsFromFunction(afvsFunction, listEvent);
                    break;
            }
        }

        /// <summary>
        /// Same single-or-list dispatch, for PathControl sources.
        /// </summary>
        private void OnPathControlsValue(ValueEventArgs args)
        {
            switch (args)
            {
                case EventModulePathValueEventArgs vEvent:
                    ConfigurePathEventFromFunction(pathControlsFunction, vEvent);
                    break;

                case EventModulePathListValueEventArgs listEvent:
                    ConfigurePathEventsFromFunction(pathControlsFunction, listEvent);
                    break;
            }
        }

        /// <summary>
        /// Only UserKey and PathControl sources get a trigger function. Every other source type
        /// returns null.
        /// </summary>
        internal EventTriggerAssignerFunction EnableAddin(int eventId, EventSourceType sourceType, int index = DefaultIndex)
        {
            string functionName;
            switch (sourceType)
            {
                case EventSourceType.UserKey:
                    functionName = "TriggerEvent";
                    break;

                case EventSourceType.PathControl:   // For "Path Activated/Deactivated"
                    functionName = "TriggerPathControlEvent";
                    break;

                default:
                    return null;    // No function required
            }

            lock (eventTriggerFunctionsLock)
            {
                // Creates the inner dictionary for a source type on its first request.
                if (!eventTriggerFunctions.TryGetValue(sourceType, out Dictionary<int, EventTriggerAssignerFunction> dict))
                {
                    dict = new Dictionary<int, EventTriggerAssignerFunction>();
                    eventTriggerFunctions.Add(sourceType, dict);
                }

                // The index argument is only used when the function is first created. Later calls
                // for the same event and type return the existing function, whatever index they
                // pass.
                if (!dict.ContainsKey(eventId))
                    dict[eventId] = new EventTriggerAssignerFunction(functionName, AssignerRegularity.PerEvent, eventId, index);

                // Dumps the cache while still holding the lock, so the log shows a consistent
                // snapshot.
                if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
                    DumpEventTriggerFunctions();   // Dump the Event Trigger Functions dictionary to the log.

                return dict[eventId];
            }
        }

        /// <summary>
        /// Returns one cached state LED function per event id, creating it with index 0 on first
        /// use.
        /// </summary>
        internal ReadonlyLedAssignerFunction GetLedAssignerForEvent(int eventId)  // Event state
        {
            ReadonlyLedAssignerFunction returnFunction;
            lock (eventStateFunctionsLock)
            {
                if (!eventStateFunctions.TryGetValue(eventId, out returnFunction))
                    eventStateFunctions[eventId] = new ReadonlyLedAssignerFunction("EventState", AssignerRegularity.PerEvent, eventId, DefaultIndex);

                returnFunction = eventStateFunctions[eventId];
            }
            return returnFunction;
        }

        /// <summary>
        /// Returns one cached state LED function per event and source pair. The source id is passed
        /// as the function's index.
        /// </summary>
        internal ReadonlyLedAssignerFunction PublishRegistry(int eventId, int sourceId)  // Event source state
        {
            Tuple<int, int> key;
            ReadonlyLedAssignerFunction returnFunction;
            lock (eventSourceStateFunctionsLock)
            {
                key = new Tuple<int, int>(eventId, sourceId);
                if (!eventSourceStateFunctions.TryGetValue(key, out returnFunction))
                    eventSourceStateFunctions[key] = new ReadonlyLedAssignerFunction("EventSourceState", AssignerRegularity.PerEvent, eventId, sourceId);

                returnFunction = eventSourceStateFunctions[key];
            }
            return returnFunction;
        }

        /// <summary>
        /// Returns one cached tally function per event id, creating it on first use and dumping the
        /// cache when Verbose tracing is on.
        /// </summary>
        internal EventTallyStateAssignerFunction GetEventTallyLedAssignerForEvent(int eventId)  // Event tally state
        {
            EventTallyStateAssignerFunction returnFunction;
            lock (eventTallyStateFunctionsLock)
            {
                if (!eventTallyStateFunctions.TryGetValue(eventId, out returnFunction))
                    eventTallyStateFunctions[eventId] = new EventTallyStateAssignerFunction("EventTallyState", AssignerRegularity.PerEvent, eventId, DefaultIndex);

                if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
                    DumpEventTallyStateFunctions();   // Dump the Event Tally State Functions dictionary to the log.

                returnFunction = eventTallyStateFunctions[eventId];
            }
            return returnFunction;
        }

        /// <summary>
        /// Logs each source type, then each event id under it, with the function's regularity,
        /// Regular value and index. It is reachable from the DebugTriggerFunctions command.
        /// </summary>
        private void DumpEventTriggerFunctions()
        {
            trace.TraceEvent(TraceEventType.Verbose, DefaultIndex, "Dumping Event Trigger Functions");
            foreach (var keyValuePair in eventTriggerFunctions)
            {
                trace.TraceEvent(TraceEventType.Verbose, DefaultIndex, $"\tEvent Source Type: '{keyValuePair.Key}'");
                foreach (var eventIdToFunction in keyValuePair.Value)
                {
                    EventTriggerAssignerFunction function = eventIdToFunction.Value;
                    trace.TraceEvent(TraceEventType.Verbose, DefaultIndex, $"\t\tEvent Id: '{eventIdToFunction.Key}'");
                    trace.TraceEvent(TraceEventType.Verbose, DefaultIndex, $"\t\tFunction: '{function.Regularity}' '{function.Regular}' '{function.Index}'");
                }
            }
        }

        /// <summary>
        /// Logs each event id in the tally cache with its function's regularity, Regular value and
        /// index.
        /// </summary>
        private void DumpEventTallyStateFunctions()
        {
            trace.TraceEvent(TraceEventType.Verbose, DefaultIndex, "Dumping Event Trigger Functions");
            foreach (var evtIdToFunction in eventTallyStateFunctions)
            {
                EventTallyStateAssignerFunction function = evtIdToFunction.Value;
                trace.TraceEvent(TraceEventType.Verbose, DefaultIndex, $"\t\tEvent Id: '{evtIdToFunction.Key}'");
                trace.TraceEvent(TraceEventType.Verbose, DefaultIndex, $"\t\tFunction: '{function.Regularity}' '{function.Regular}' '{function.Index}'");
            }
        }

        /// <summary>
        /// The size check comes first. Once the list holds MaxEvents entries, the button only shows
        /// a warning.
        /// </summary>
        private void OnNewEvent()
        {
            if (OrderView >= MaxEvents)
            {
                newEventFunction.SendMessage(new WarningMsgEventArgs(EventListFullMessage,
                    NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short));
                return;
            }

            // The LED stays on for the duration of the synchronous EnableQueue call and is turned
            // off afterwards.
            newEventFunction.SendToDisplays(LedValueEventArgs.On);
            trace.TraceEvent(TraceEventType.Verbose, DefaultIndex, "EventManager new function actioned");
            EnableQueue();
            newEventFunction.SendToDisplays(LedValueEventArgs.Off);
        }

        /// <summary>
        /// Checks both the full and the empty case. The empty check matters because
        /// DuplicateSelectedEvent dereferences SelectedEvent.
        /// </summary>
        private void OnDuplicateEvent()
        {
            if (OrderView >= MaxEvents)
            {
                duplicateEventFunction.SendMessage(new WarningMsgEventArgs(EventListFullMessage,
                    NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short));
                return;
            }
            if (OrderView <= 0)
            {
                duplicateEventFunction.SendMessage(new WarningMsgEventArgs(EventListEmptyMessage,
                    NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short));
                return;
            }

            duplicateEventFunction.SendToDisplays(LedValueEventArgs.On);
            trace.TraceEvent(TraceEventType.Verbose, DefaultIndex, "EventManager duplicate function actioned");
            DuplicateSelectedEvent();
            duplicateEventFunction.SendToDisplays(LedValueEventArgs.Off);
        }

        /// <summary>
        /// The empty check protects DeleteSelectedEvent, which dereferences SelectedEvent.
        /// </summary>
        private void OnDeleteEvent()
        {
            if (OrderView <= 0)
            {
                deleteEventFunction.SendMessage(new WarningMsgEventArgs(EventListEmptyMessage,
                    NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short));
                return;
            }

            deleteEventFunction.SendToDisplays(LedValueEventArgs.On);
            trace.TraceEvent(TraceEventType.Verbose, DefaultIndex, "EventManager delete function actioned");
            DeleteSelectedEvent();
            deleteEventFunction.SendToDisplays(LedValueEventArgs.Off);
        }

        /// <summary>
        /// A null selection makes this do nothing.
        /// </summary>
        private void OnAddSource()
        {
            Event selectedEvent = SelectedEvent;
            if (selectedEvent != null)
                UpdateTextFile(selectedEvent.UniqueId);
        }

        /// <summary>
        /// Requires a selected event. UpdateFunctionValidity reports Add Destination invalid when
        /// there is none.
        /// </summary>
        private void OnAddDestination()
        {
            AllocateActivity(SelectedEvent.UniqueId);
        }

        private void OnRemoveSource()
        {
            // This needs a selected event with at least one source. UpdateFunctionValidity marks
            // the function Bad otherwise, and the call is skipped here.
            Event selectedEvent = SelectedEvent;
            // Uses the clamped source index, so the removed source is the one currently shown.
            if (selectedEvent != null && selectedEvent.EventSourceCount() > 0)
                NavigateForm(selectedEvent.UniqueId, selectedEvent.GetEventSourceAtIndex(SelectedEventSourceIndex).UniqueId);
        }

        /// <summary>
        /// Requires a selected event with at least one destination. Validity reports Remove
        /// Destination invalid otherwise.
        /// </summary>
        private void OnRemoveDestination()
        {
            EditDatabase(SelectedEvent.UniqueId, SelectedEvent.GetEventDestinationAtIndex(SelectedEventDestinationIndex).UniqueId);
        }

        /// <summary>
        /// Finds events with a MidiInput source. ToArray fixes the set before the hosts are
        /// touched.
        /// </summary>
        private void OnMidiReset()
        {
            var midiEvents = FindEventsWithModulesOfType(EventSourceType.MidiInput).ToArray();
            if (!midiEvents.Any())
                return;

            foreach (var midiSource in midiEvents.SelectMany(evt => evt.FindEventSourcesByType(EventSourceType.MidiInput)))
            {
                // Only hosts of type ResourceInfoDriveConverter are reset. Other hosts are
                // skipped.
                if (midiSource.Host is ResourceInfoDriveConverter midiHost)
                    midiHost.JoinPartition();
            }
        }

        /// <summary>
        /// Runs at the end of every display pass, so button availability always reflects the list
        /// after the latest changes.
        /// </summary>
        private void UpdateFunctionValidity()
        {
            newEventFunction.SetInputValidity(OrderView < MaxEvents ? InputValidity.InputValid : InputValidity.InputInvalid);
            // Duplicate needs a selected event and room for one more event.
            duplicateEventFunction.SetInputValidity(SelectedEvent != null && OrderView < MaxEvents ? InputValidity.InputValid : InputValidity.InputInvalid);
            deleteEventFunction.SetInputValidity(SelectedEvent != null ? InputValidity.InputValid : InputValidity.InputInvalid);
            // Add Source and Add Destination also defer to the event's own capacity checks.
            addSourceFunction.SetInputValidity(SelectedEvent != null && SelectedEvent.CanAddEventSource() ? InputValidity.InputValid : InputValidity.InputInvalid);
            addDestinationFunction.SetInputValidity(SelectedEvent != null && SelectedEvent.CanAddEventDestination() ? InputValidity.InputValid : InputValidity.InputInvalid);
            removeSourceFunction.SetInputValidity(SelectedEvent != null && SelectedEvent.EventSourceCount() > 0 ? InputValidity.InputValid : InputValidity.InputInvalid);
            removeDestinationFunction.SetInputValidity(SelectedEvent != null && SelectedEvent.EventDestinationCount() > 0 ? InputValidity.InputValid : InputValidity.InputInvalid);
        }

        /// <summary>
        /// Builds the display values under the read lock and sends them after releasing it, so
        /// writers only wait for the collation.
        /// </summary>
        private void UpdateEventList()
        {
            List<EventValueEventArgs> output = new List<EventValueEventArgs>();
            using (eventListLock.Read("UpdateEventList"))
            {
                output.AddRange(eventList.Select(evt => evt.CollateEventValueEventArgs()));
            }

            EventListValueEventArgs sentEvent = new EventListValueEventArgs(output);
            eventListFunction.SendToDisplays(sentEvent);
        }

        /// <summary>
        /// Copies and clears the queue in one locked step, so a state added between the two cannot
        /// be lost. The list is sent even when it is empty.
        /// </summary>
        private void UpdateEventStateList()
        {
            EventStateListValueEventArgs eventSent;
            lock (pendingStatesLock)
            {
                eventSent = new EventStateListValueEventArgs(pendingStates.ToList());
                pendingStates.Clear();
            }

            if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                trace.TraceEvent(TraceEventType.Verbose, DefaultIndex, "EventManager sending states list:");

                foreach (var state in eventSent.States)
                {
                    // Module states carry both the event id and the module id. Plain event states
                    // carry only the event id.
                    if (state is EventModuleStateValueEventArgs moduleEventSent)
                        trace.TraceEvent(TraceEventType.Verbose, DefaultIndex, "Event {0} Module {1} State: {2}", moduleEventSent.EventUniqueId, moduleEventSent.ModuleUniqueId, moduleEventSent.State);
                    else if (state != null)
                        trace.TraceEvent(TraceEventType.Verbose, DefaultIndex, "Event {0} State: {1}", state.EventUniqueId, state.State);
                }
            }

            eventStateListFunction.SendToDisplays(eventSent);
        }

        /// <summary>
        /// The index is invalid only when the list is empty. In that case the display receives
        /// False.
        /// </summary>
        private void UpdateSelectedEvent()
        {
            int newIndex = SelectedEventIndex;

            if (!IsEventIndexInvalid(newIndex))
            {
                EventValueEventArgs eventSent = eventList[newIndex].CollateEventValueEventArgs();

                selectedEventFunction.SendToDisplays(eventSent);
                return;
            }

            selectedEventFunction.SendToDisplays(BoolValueEventArgs.False);
        }

        /// <summary>
        /// Sends False when the selected event has no source at the clamped index, for example when
        /// it has no sources at all.
        /// </summary>
        private void UpdateSelectedEventSource()
        {
            int newEventIndex = SelectedEventIndex;
            int newIndex = SelectedEventSourceIndex;

            if (!IsEventSourceIndexInvalid(newEventIndex, newIndex))
            {
                EventSourceValueEventArgs eventSent = eventList[newEventIndex].GetEventSourceAtIndex(newIndex).CollateEventSourceValueEventArgs();

                selectedEventSourceFunction.SendToDisplays(eventSent);
                return;
            }

            selectedEventSourceFunction.SendToDisplays(BoolValueEventArgs.False);
        }

        /// <summary>
        /// Sends False when the selected event has no destination at the clamped index.
        /// </summary>
        private void UpdateSelectedEventDestination()
        {
            int newEventIndex = SelectedEventIndex;
            int newIndex = SelectedEventDestinationIndex;

            if (!IsEventDestinationIndexInvalid(newEventIndex, newIndex))
            {
                EventDestinationValueEventArgs eventSent = eventList[newEventIndex].GetEventDestinationAtIndex(newIndex).CollateEventDestinationValueEventArgs();

                selectedEventDestinationFunction.SendToDisplays(eventSent);
                return;
            }

            selectedEventDestinationFunction.SendToDisplays(BoolValueEventArgs.False);
        }

        /// <summary>
        /// Builds one entry for each AutomationInput destination whose host is a
        /// SelectionScopeDriveConverter, holding the event id, destination id, cue id and action
        /// index.
        /// </summary>
        private void UpdateCueInputActionsList()
        {
            var args = new List<EventCueActionValueEventArgs>();
            EventCueActionListValueEventArgs eventSent;

            using (eventListLock.Read("UpdateCueInputActionsList"))
            {
                // The nested call takes the read lock again on the same thread, which the
                // recursive lock allows.
                var cueEvents = FindEventsWithModulesOfType(EventDestinationType.AutomationInput);
                foreach (Event evt in cueEvents)
                {
                    foreach (EventDestination destination in evt.FindEventDestinationsByType(EventDestinationType.AutomationInput))
                    {
                        if (destination?.Host is SelectionScopeDriveConverter cueHost)
                            args.Add(new EventCueActionValueEventArgs(evt.UniqueId, destination.UniqueId, cueHost.CueUniqueId, cueHost.CueInputActionIndex));
                    }
                }
            }

            eventSent = new EventCueActionListValueEventArgs(args);
            cueInputActionsFunction.SendToDisplays(eventSent);
        }

        /// <summary>
        /// Builds one entry for each AutomationOutput source whose host is a
        /// DiskScopeDriveConverter. ShowForm and UpdateXmlFile fill the positions the input list
        /// uses for cue id and action index.
        /// </summary>
        private void UpdateCueOutputActionsList()
        {
            var args = new List<EventCueActionValueEventArgs>();
            EventCueActionListValueEventArgs eventSent;

            using (eventListLock.Read("UpdateCueOutputActionsList"))
            {
                var cueEvents = FindEventsWithModulesOfType(EventSourceType.AutomationOutput);
                foreach (Event evt in cueEvents)
                {
                    foreach (EventSource source in evt.FindEventSourcesByType(EventSourceType.AutomationOutput))
                    {
                        if (source?.Host is DiskScopeDriveConverter cueHost)
                            args.Add(new EventCueActionValueEventArgs(evt.UniqueId, source.UniqueId, cueHost.ShowForm, cueHost.UpdateXmlFile));
                    }
                }
            }

            eventSent = new EventCueActionListValueEventArgs(args);
            cueOutputActionsFunction.SendToDisplays(eventSent);
        }

        /// <summary>
        /// Sends whole event values, one per event with a UserKey source, however many such sources
        /// the event has.
        /// </summary>
        private void UpdateUserKeysList()
        {
            List<EventValueEventArgs> args = new List<EventValueEventArgs>();
            EventListValueEventArgs eventSent;

            using (eventListLock.Read("UpdateUserKeysList"))
            {
                var userKeyEvents = FindEventsWithModulesOfType(EventSourceType.UserKey);
                foreach (Event evt in userKeyEvents)
                {
                    args.Add(evt.CollateEventValueEventArgs());
                }
            }

            eventSent = new EventListValueEventArgs(args);
            userKeysFunction.SendToDisplays(eventSent);
        }

        /// <summary>
        /// Builds the open and close lists in one read lock and sends them as two separate
        /// messages, one entry per source.
        /// </summary>
        private void UpdateFaderStartLists()
        {
            var opens = new List<EventModulePathValueEventArgs>();
            var closes = new List<EventModulePathValueEventArgs>();
            EventModulePathListValueEventArgs openEventSent, closeEventSent;

            using (eventListLock.Read("UpdateFaderStartLists"))
            {
                var openEvents = FindEventsWithModulesOfType(EventSourceType.FaderStartOpen);
                var closeEvents = FindEventsWithModulesOfType(EventSourceType.FaderStartClose);

                foreach (Event evt in openEvents)
                {
                    foreach (EventSource source in evt.FindEventSourcesByType(EventSourceType.FaderStartOpen))
                    {
                        if (source.Host is FaderStartEventSourceHost assignmentHost)
                            opens.Add(new EventModulePathValueEventArgs(evt.UniqueId, source.UniqueId, assignmentHost.Regularity, assignmentHost.Regular));
                    }
                }

                foreach (Event evt in closeEvents)
                {
                    foreach (EventSource source in evt.FindEventSourcesByType(EventSourceType.FaderStartClose))
                    {
                        if (source.Host is FaderStartEventSourceHost assignmentHost)
                            closes.Add(new EventModulePathValueEventArgs(evt.UniqueId, source.UniqueId, assignmentHost.Regularity, assignmentHost.Regular));
                    }
                }
            }

            openEventSent = new EventModulePathListValueEventArgs(opens);
            closeEventSent = new EventModulePathListValueEventArgs(closes);
            faderStartOpensFunction.SendToDisplays(openEventSent);
            faderStartClosesFunction.SendToDisplays(closeEventSent);
        }

        /// <summary>
        /// One entry per AudioFollowVideo destination. The host's Index, not a Regular value, goes
        /// into the path field.
        /// </summary>
        private void UpdateAudioFollowVideoList()
        {
            var visuals = new List<EventModulePathValueEventArgs>();
            EventModulePathListValueEventArgs eventSent;

            using (eventListLock.Read("UpdateAudioFollowVideoList"))
            {
                var afvEvents = FindEventsWithModulesOfType(EventDestinationType.AudioFollowVideo);
                foreach (Event evt in afvEvents)
                {
                    foreach (EventDestination destination in evt.FindEventDestinationsByType(EventDestinationType.AudioFollowVideo))
                    {
                        if (destination.Host is OutlineInfoDriveConverter assignmentHost)
                            visuals.Add(new EventModulePathValueEventArgs(evt.UniqueId, destination.UniqueId, assignmentHost.Regularity, assignmentHost.Index));
                    }
                }
            }

            eventSent = new EventModulePathListValueEventArgs(visuals);
            afvsFunction.SendToDisplays(eventSent);
        }

        /// <summary>
        /// One entry per PathControl source, carrying the event id, source id and one path
        /// assignment.
        /// </summary>
        private void UpdatePathEventList()
        {
            var paths = new List<EventModulePathValueEventArgs>();
            EventModulePathListValueEventArgs eventSent;

            using (eventListLock.Read("UpdatePathEventList"))
            {
                var pathControlEvents = FindEventsWithModulesOfType(EventSourceType.PathControl);
                foreach (Event evt in pathControlEvents)
                {
                    foreach (EventSource source in evt.FindEventSourcesByType(EventSourceType.PathControl))
                    {
                        if (source.Host is PathControlEventSourceHost pathHost)
                        {
                            // Uses the first assignment, or PathControlUnassigned when the host
                            // has none. Any further assignments are not sent.
                            var dummyAssignment = pathHost.PathControlPathAssignments.DefaultIfEmpty(EventsConstants.PathControlUnassigned).First();   // Panel can currently only handle one assignment.
                            paths.Add(new EventModulePathValueEventArgs(evt.UniqueId, source.UniqueId, dummyAssignment.Regularity, dummyAssignment.Regular, dummyAssignment.PathControlIndex));
                        }
                    }
                }
            }

            eventSent = new EventModulePathListValueEventArgs(paths);
            pathControlsFunction.SendToDisplays(eventSent);
        }

        /// <summary>
        /// Refreshes each requested area in a fixed order, with the event list first. A
        /// SelectedEvent request also refreshes the selected source and destination, because the
        /// shown modules change with the event.
        /// </summary>
        private void UpdateDisplays(HashSet<ItemsToUpdate> itemsToUpdate)
        {
            if (itemsToUpdate.Contains(ItemsToUpdate.EventList))
                UpdateEventList();
            if (itemsToUpdate.Contains(ItemsToUpdate.EventStateList))
                UpdateEventStateList();
            if (itemsToUpdate.Contains(ItemsToUpdate.SelectedEvent))
                UpdateSelectedEvent();
            if (itemsToUpdate.Contains(ItemsToUpdate.SelectedEvent) || itemsToUpdate.Contains(ItemsToUpdate.SelectedEventSource))
                UpdateSelectedEventSource();
            if (itemsToUpdate.Contains(ItemsToUpdate.SelectedEvent) || itemsToUpdate.Contains(ItemsToUpdate.SelectedEventDestination))
                UpdateSelectedEventDestination();
            if (itemsToUpdate.Contains(ItemsToUpdate.CueInputActions))
                UpdateCueInputActionsList();
            if (itemsToUpdate.Contains(ItemsToUpdate.CueOutputActions))
                UpdateCueOutputActionsList();
            if (itemsToUpdate.Contains(ItemsToUpdate.UserKeys))
                UpdateUserKeysList();
            if (itemsToUpdate.Contains((ItemsToUpdate.FaderStarts)))
                UpdateFaderStartLists();
            if (itemsToUpdate.Contains((ItemsToUpdate.AudioFollowVideos)))
                UpdateAudioFollowVideoList();
            if (itemsToUpdate.Contains((ItemsToUpdate.PathControls)))
                UpdatePathEventList();

            // Runs on every pass, even when the set is empty, which is why empty
            // RequestDisplayUpdate calls are useful.
            UpdateFunctionValidity();
        }

        /// <summary>
        /// Send all event-based displays an update notification.
        /// </summary>
        private void UpdateAllDisplays()
        {
            // Builds a set of every enum value and refreshes synchronously on the calling thread.
            // Load and Clear use it while holding the write lock.
            UpdateDisplays(new HashSet<ItemsToUpdate>(Enum.GetValues(typeof(ItemsToUpdate)).Cast<ItemsToUpdate>()));
        }

        /// <summary>
        /// Records the items which need updating and signals the display thread unless a batch operation is in progress.
        /// </summary>
        /// <param name="itemsToUpdate">Items to update</param>
        private void RequestDisplayUpdate(params ItemsToUpdate[] itemsToUpdate)
        {
            // IsBatchInProgress takes batchLock just to produce this trace value.
            trace.TraceEvent(TraceEventType.Verbose, DefaultIndex, "Request update displays: inhibited{0}", IsBatchInProgress());

            // The set and the pending flag change together under one lock, so the display thread
            // sees a consistent pair.
            lock (pendingUpdatesLock)
            {
                // Store the requested updates
                pendingUpdates.UnionWith(itemsToUpdate);
                // The updatesPending flag lets EndSourceStatusChange know whether closing the outermost
                // batch must wake the display thread; without it, a batch that requested nothing
                // would still trigger a pass.
                updatesPending = true;
            }

            // If we're not in a Batch Operation, send off the display update signal
            if (!IsBatchInProgress()) 
                displaySignal.Set();
        }

        /// <summary>
        /// Updates a displays list of events entering/leaving.
        /// </summary>
        public void RequestEventStatusDisplayUpdate(int routingId, bool state)
        {
            // An unknown routing id is dropped without logging. Known ones queue an event state
            // and request the state list.
            Event evt = FindEventByRoutingId(routingId);
            if (evt != null)
            {
                lock (pendingStatesLock)
                {
                    // States are queued rather than merged, so an on followed by an off for the
                    // same event are both sent, in order.
                    pendingStates.Add(new EventStateValueEventArgs(evt.UniqueId, state));
                }

                RequestDisplayUpdate(ItemsToUpdate.EventStateList);
            }
        }

        /// <summary>
        /// Updates a displays list of event sources entering/leaving.
        /// </summary>
        public void RequestEventSourceStatusDisplayUpdate(int eventRoutingId, int sourceRoutingId, bool state)
        {
            // The null-conditional call means a missing event and a missing source both end with
            // nothing queued.
            Event evt = FindEventByRoutingId(eventRoutingId);
            EventSource src = evt?.FindEventSourceByRoutingId(sourceRoutingId);
            if (src != null)
            {
                lock (pendingStatesLock)
                {
                    pendingStates.Add(new EventSourceStateValueEventArgs(evt.UniqueId, src.UniqueId, state));
                }

                RequestDisplayUpdate(ItemsToUpdate.EventStateList);
            }
        }

        /// <summary>
        /// Updates a displays list of event destinations entering/leaving.
        /// </summary>
        public void RequestEventDestinationStatusDisplayUpdate(int eventRoutingId, int destinationRoutingId, bool state)
        {
            // A missing event or destination routing id means nothing is queued.
            Event evt = FindEventByRoutingId(eventRoutingId);
            EventDestination dest = evt?.FindEventDestinationByRoutingId(destinationRoutingId);
            if (dest != null)
            {
                lock (pendingStatesLock)
                {
                    pendingStates.Add(new EventDestinationStateValueEventArgs(evt.UniqueId, dest.UniqueId, state));
                }

                RequestDisplayUpdate(ItemsToUpdate.EventStateList);
            }
        }

        /// <summary>
        /// Assigns a cue action to one destination and clears it from any other. Example: if
        /// destination A holds cue 5 action 2 and B is assigned 5/2, B gets 5/2 and A is reset to
        /// 0/0, so each cue action sits on at most one destination.
        /// </summary>
        private IEnumerable<ItemsToUpdate> UpdateCueInputActions(EventCueActionValueEventArgs args)
        {
            var requiredUpdates = new List<ItemsToUpdate>();

            var cueEvents = FindEventsWithModulesOfType(EventDestinationType.AutomationInput);
            foreach (Event evt in cueEvents)
            {
                foreach (EventDestination destination in evt.FindEventDestinationsByType(EventDestinationType.AutomationInput))
                {
                    if (destination?.Host is SelectionScopeDriveConverter cueHost)
                    {
                        if (evt.UniqueId == args.EventUniqueId && destination.UniqueId == args.EventModuleUniqueId)
                            cueHost.SetCue(args.CueUniqueId, args.ActionIndex);
                        else if (cueHost.CueUniqueId == args.CueUniqueId && cueHost.CueInputActionIndex == args.ActionIndex)
                            cueHost.SetCue(0, 0);

                        // Requires a selected event. A touched event that is selected refreshes
                        // its view, plus the destination view when that destination is the
                        // selected one.
                        if (evt.UniqueId == SelectedEvent.UniqueId)
                        {
                            requiredUpdates.Add(ItemsToUpdate.SelectedEvent);
                            if (SelectedEventDestinationIndex == evt.FindEventDestinationIndexByUniqueId(destination.UniqueId))
                                requiredUpdates.Add(ItemsToUpdate.SelectedEventDestination);
                        }
                    }
                }
            }

            // Always requested, so the panel list is re-sent even if no destination matched.
            requiredUpdates.Add(ItemsToUpdate.CueInputActions);

            return requiredUpdates;
        }

        /// <summary>
        /// Same one-owner rule for AutomationOutput sources, applied through CloseTemplate. A
        /// matching pair on any other source is reset to 0/0.
        /// </summary>
        private IEnumerable<ItemsToUpdate> UpdateCueOutputActions(EventCueActionValueEventArgs args)
        {
            var requiredUpdates = new List<ItemsToUpdate>();

            var cueEvents = FindEventsWithModulesOfType(EventSourceType.AutomationOutput);
            foreach (Event evt in cueEvents)
            {
                foreach (EventSource source in evt.FindEventSourcesByType(EventSourceType.AutomationOutput))
                {
                    if (source?.Host is DiskScopeDriveConverter cueHost)
                    {
                        if (evt.UniqueId == args.EventUniqueId && source.UniqueId == args.EventModuleUniqueId)
                            cueHost.CloseTemplate(args.CueUniqueId, args.ActionIndex);
                        else if (cueHost.ShowForm == args.CueUniqueId && cueHost.UpdateXmlFile == args.ActionIndex)
                            cueHost.CloseTemplate(0, 0);

                        if (evt.UniqueId == SelectedEvent.UniqueId)
                        {
                            requiredUpdates.Add(ItemsToUpdate.SelectedEvent);
                            if (SelectedEventSourceIndex == evt.FindEventSourceIndexByUniqueId(source.UniqueId))
                                requiredUpdates.Add(ItemsToUpdate.SelectedEventSource);
                        }
                    }
                }
            }

            requiredUpdates.Add(ItemsToUpdate.CueOutputActions);

            return requiredUpdates;
        }

        /// <summary>
        /// Chooses input or output handling by reference to the two list functions. Any other
        /// function adds nothing, but the empty request still sets the pending flag.
        /// </summary>
        public void ConfigureEventCueActionFromFunction(AssignerFunction assignerFunction, EventCueActionValueEventArgs args)
        {
            // The batch keeps the display pass from starting until the end of this method.
            BeginSourceStatusChange();
            var requiredUpdates = new List<ItemsToUpdate>();

            if (assignerFunction == cueInputActionsFunction)
                requiredUpdates.AddRange(UpdateCueInputActions(args));

            if (assignerFunction == cueOutputActionsFunction)
                requiredUpdates.AddRange(UpdateCueOutputActions(args));

            RequestDisplayUpdate(requiredUpdates.ToArray());

            EndSourceStatusChange();
        }

        /// <summary>
        /// Applies a path to a fader start source. If the source or host is not found nothing
        /// changes, but FaderStarts is still requested, so the panel receives the current list
        /// again.
        /// </summary>
        public void ConfigureEventFaderStartFromFunction(AssignerFunction assignerFunction, EventModulePathValueEventArgs args)
        {
            BeginSourceStatusChange();
            List<ItemsToUpdate> requiredUpdates = new List<ItemsToUpdate>();

            Event evt = FindEventByUniqueId(args.EventUniqueId);
            EventSource source = evt?.FindEventSourceByUniqueId(args.ModuleUniqueId);
            if (source != null)
            {
                if (source.Host is FaderStartEventSourceHost assignmentHost)
                {
                    assignmentHost.SetMixingModulesForFunction(args.PathRegularity, args.PathRegular);
                    if (args.EventUniqueId == SelectedEvent.UniqueId)
                    {
                        requiredUpdates.Add(ItemsToUpdate.SelectedEvent);
                        // The module id is checked against both the source and the destination
                        // positions of the selected event. A null index from the lookup never
                        // equals an int.
                        if (SelectedEventSourceIndex == evt.FindEventSourceIndexByUniqueId(args.ModuleUniqueId))
                            requiredUpdates.Add(ItemsToUpdate.SelectedEventSource);
                        if (SelectedEventDestinationIndex == evt.FindEventDestinationIndexByUniqueId(args.ModuleUniqueId))
                            requiredUpdates.Add(ItemsToUpdate.SelectedEventDestination);
                    }
                }
            }

            requiredUpdates.Add(ItemsToUpdate.FaderStarts);

            RequestDisplayUpdate(requiredUpdates.ToArray());

            EndSourceStatusChange();
        }

        /// <summary>
        /// The outer batch makes the per-path calls nest. Example: with 3 paths the depth goes 1,
        /// 2, 1 three times, and a single display pass runs at the final EndSourceStatusChange.
        /// </summary>
        public void ConfigureEventFaderStartsFromFunction(AssignerFunction assignerFunction, EventModulePathListValueEventArgs args)
        {
            BeginSourceStatusChange();

            foreach (EventModulePathValueEventArgs path in args.ModulePathList)
            {
                ConfigureEventFaderStartFromFunction(assignerFunction, path);
            }

            EndSourceStatusChange();
        }

        /// <summary>
        /// Applies a path to an AudioFollowVideo destination host with SetFunction. The list is
        /// always requested, even when nothing matched.
        /// </summary>
        public void ConfigureEventAfvFromFunction(AssignerFunction assignerFunction, EventModulePathValueEventArgs args)
        {
            BeginSourceStatusChange();
            List<ItemsToUpdate> requiredUpdates = new List<ItemsToUpdate>();

            Event evt = FindEventByUniqueId(args.EventUniqueId);
            EventDestination dest = evt?.FindEventDestinationByUniqueId(args.ModuleUniqueId);
            if (dest != null)
            {
                if (dest.Host is OutlineInfoDriveConverter assignmentHost)
                {
                    assignmentHost.SetFunction(args.PathRegularity, args.PathRegular);
                    if (args.EventUniqueId == SelectedEvent.UniqueId)
                    {
                        requiredUpdates.Add(ItemsToUpdate.SelectedEvent);
                        if (SelectedEventSourceIndex == evt.FindEventSourceIndexByUniqueId(args.ModuleUniqueId))
                            requiredUpdates.Add(ItemsToUpdate.SelectedEventSource);
                        if (SelectedEventDestinationIndex == evt.FindEventDestinationIndexByUniqueId(args.ModuleUniqueId))
                            requiredUpdates.Add(ItemsToUpdate.SelectedEventDestination);
                    }
                }
            }

            requiredUpdates.Add(ItemsToUpdate.AudioFollowVideos);

            RequestDisplayUpdate(requiredUpdates.ToArray());

            EndSourceStatusChange();
        }

        /// <summary>
        /// Nests the per-path calls in one batch so a list of changes produces one display pass.
        /// </summary>
        public void ConfigureEventAfvsFromFunction(AssignerFunction assignerFunction, EventModulePathListValueEventArgs args)
        {
            BeginSourceStatusChange();

            foreach (EventModulePathValueEventArgs path in args.ModulePathList)
            {
                ConfigureEventAfvFromFunction(assignerFunction, path);
            }

            EndSourceStatusChange();
        }

        /// <summary>
        /// Replaces the PathControl host's configuration with a one-element assignment list built
        /// from the arguments.
        /// </summary>
        public void ConfigurePathEventFromFunction(AssignerFunction assignerFunction, EventModulePathValueEventArgs args)
        {
            BeginSourceStatusChange();
            List<ItemsToUpdate> requiredUpdates = new List<ItemsToUpdate>();

            Event evt = FindEventByUniqueId(args.EventUniqueId);
            EventSource source = evt?.FindEventSourceByUniqueId(args.ModuleUniqueId);
            if (source != null)
            {
                if (source.Host is PathControlEventSourceHost host)
                {
                    List<PathControlPathAssignment> assignments = new List<PathControlPathAssignment>() { new PathControlPathAssignment() { Regularity = args.PathRegularity, Regular = args.PathRegular, PathControlIndex = args.PathControlIndex} };
                    host.Configure(assignments, evt);
                    if (args.EventUniqueId == SelectedEvent.UniqueId)
                    {
                        requiredUpdates.Add(ItemsToUpdate.SelectedEvent);
                        if (SelectedEventSourceIndex == evt.FindEventSourceIndexByUniqueId(args.ModuleUniqueId))
                            requiredUpdates.Add(ItemsToUpdate.SelectedEventSource);
                        if (SelectedEventDestinationIndex == evt.FindEventDestinationIndexByUniqueId(args.ModuleUniqueId))
                            requiredUpdates.Add(ItemsToUpdate.SelectedEventDestination);
                    }
                }
            }

            requiredUpdates.Add(ItemsToUpdate.PathControls);

            RequestDisplayUpdate(requiredUpdates.ToArray());

            EndSourceStatusChange();
        }

        /// <summary>
        /// Nests the per-path calls in one batch, so one pass follows the whole list.
        /// </summary>
        public void ConfigurePathEventsFromFunction(AssignerFunction assignerFunction, EventModulePathListValueEventArgs args)
        {
            BeginSourceStatusChange();

            foreach (EventModulePathValueEventArgs path in args.ModulePathList)
            {
                ConfigurePathEventFromFunction(assignerFunction, path);
            }

            EndSourceStatusChange();
        }

        /// <summary>
        /// Acts only when the routed event is the selected one. The module routing id is tried as
        /// both a source and a destination routing id.
        /// </summary>
        public void RequestUpdateSelectedModule(int eventRoutingId, int moduleRoutingId)
        {
            BeginSourceStatusChange();

            Event evt = FindEventByRoutingId(eventRoutingId);
            if (evt != null && evt.UniqueId == SelectedEvent.UniqueId)
            {
                EventSource source = evt.FindEventSourceByRoutingId(moduleRoutingId);
                if (source != null && source.UniqueId == SelectedEventSource.UniqueId)
                    RequestDisplayUpdate(ItemsToUpdate.SelectedEventSource);

                EventDestination destination = evt.FindEventDestinationByRoutingId(moduleRoutingId);
                if (destination != null && destination.UniqueId == SelectedEventDestination.UniqueId)
                    RequestDisplayUpdate(ItemsToUpdate.SelectedEventDestination);

                // The path lists are refreshed whenever the event has such modules, whichever
                // module changed.
                if (evt.FindEventSourceByType(EventSourceType.FaderStartOpen) != null ||
                    evt.FindEventSourceByType(EventSourceType.FaderStartClose) != null)
                    RequestDisplayUpdate(ItemsToUpdate.FaderStarts);

                if (evt.FindEventDestinationByType(EventDestinationType.AudioFollowVideo) != null)
                    RequestDisplayUpdate(ItemsToUpdate.AudioFollowVideos);

                if (evt.FindEventSourceByType(EventSourceType.PathControl) != null)
                    RequestDisplayUpdate(ItemsToUpdate.PathControls);
            }

            // Several separate requests inside the batch still lead to one pass when it closes.
            EndSourceStatusChange();
        }

        string IProjectItem.Name()
        {
            // Used in traces and passed into the saved memento wrapper.
            return "Event List";
        }

        string IProjectItem.FileName()
        {
            return "EventList";
        }

        int IProjectItem.DataMajorVersion()
        {
            return CurrentIProjectItemMajorVersion;
        }

        int IProjectItem.DataMinorVersion()
        {
            // Minor version 3. Load logs an information message for data saved with a lower minor
            // version.
            return CurrentIProjectItemMinorVersion;
        }

        public const int CurrentIProjectItemMinorVersion = 3;

        /// <summary>
        /// A plain flag with no lock. It is cleared only through ClearUnsavedDataFlag.
        /// </summary>
        void SetUnsavedData()
        {
            unsavedData = true;
        }

        private bool unsavedData;
        /// <summary>
        /// True while Load is running. WaitForLoadCompletion polls it.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// Nesting count of open batches, changed only under batchLock. Zero means updates may be
        /// sent.
        /// </summary>
        private int batchDepth;
        /// <summary>
        /// Set by RequestDisplayUpdate and cleared by the display thread. It lets
        /// EndSourceStatusChange skip signalling when nothing was requested.
        /// </summary>
        private bool updatesPending;

        bool IProjectItem.UnsavedData()
        {
            projectTrace.TraceEvent(TraceEventType.Verbose, DefaultIndex,
                "EventManager need to save returns {0}", unsavedData);
            // Logs at Verbose on each call, including the call Save makes while building its
            // wrapper.
            return unsavedData;
        }

        void IProjectItem.ClearUnsavedDataFlag()
        {
            unsavedData = false;
        }

        /// <summary>
        /// Save only copies under the read lock. Building the mementos happens afterwards, on the
        /// same event objects the live list holds, because only the list itself is copied.
        /// </summary>
        void IProjectItem.Save(out ProjectItemMemento projectItemMemento)
        {
            try
            {
                projectTrace.TraceEvent(TraceEventType.Information, DefaultIndex, "Beginning save of {0}...", ((IProjectItem)this).Name());
                long startTick = Environment.TickCount;

                long fullTick;
                long lockedEndTick;

                int selectedEventIndex;
                int selectedEventSourceIndex;
                int selectedEventDestinationIndex;

                List<Event> eventListCopy;

                using (eventListLock.Read("Save"))
                {
                    fullTick = Environment.TickCount;
                    // The saved selection is taken from the clamped getters, not the raw fields,
                    // so a stale raw index is saved in range.
                    selectedEventIndex = SelectedEventIndex;
                    selectedEventSourceIndex = SelectedEventSourceIndex;
                    selectedEventDestinationIndex = SelectedEventDestinationIndex;

                    // Copies the list of references. The events themselves stay shared with the
                    // live list.
                    eventListCopy = new List<Event>(eventList);
                    lockedEndTick = Environment.TickCount;
                }
                long memStartTick = Environment.TickCount;

                EventManagerMemento memento = new EventManagerMemento(eventListCopy, selectedEventIndex, selectedEventSourceIndex, selectedEventDestinationIndex);
                long memEndTick = Environment.TickCount;

                long startWrapperTick = Environment.TickCount;
                IProjectItem item = this;
                projectItemMemento = new ProjectItemMemento(memento, item.Name(), item.FileName(), item.DataMajorVersion(), item.DataMinorVersion(), item.UnsavedData());
                long endWrapperTick = Environment.TickCount;

                long endTick = Environment.TickCount;
                // Durations are differences of Environment.TickCount, so they are in milliseconds.
                // The console lines appear only when Information tracing is on.
                projectTrace.TraceEvent(TraceEventType.Information, DefaultIndex, "Saving {0} took {1} ticks ({2} within locks)", ((IProjectItem)this).Name(), endTick - startTick, lockedEndTick - fullTick);
                if (projectTrace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    Console.WriteLine("Saving {0} took {1} ticks.", ((IProjectItem)this).Name(), endTick - startTick);
                    Console.WriteLine("  Creating memento took {0}", memEndTick - memStartTick);
                    Console.WriteLine("  Creating wrapper took {0}", endWrapperTick - startWrapperTick);
                }
            }
            catch (Exception e)
            {
                projectTrace.TraceEvent(TraceEventType.Error, DefaultIndex, "IProjectItem.Save: problem saving {0}", e);
                // Rethrows after logging, so the caller sees the failure.
                throw;
            }
        }

        void IProjectItem.Load(ProjectItemMemento projectItemMemento)
        {
            projectTrace.TraceEvent(TraceEventType.Verbose, DefaultIndex, "Beginning load of {0}", ((IProjectItem)this).Name());

            // A null memento logs a warning and leaves the current list untouched.
            if (projectItemMemento == null)
            {
                trace.TraceEvent(TraceEventType.Warning, DefaultIndex, "No project data for project item {0}", ((IProjectItem)this).Name());
                return;
            }

            long startTick = Environment.TickCount;
            long lockedTick1;
            long lockedTick2;
            long lockedEnd;

            long encode = 0L;
            long event_fade = 0L;

            long loadStart = Environment.TickCount;
            long loadEnd = Environment.TickCount;

            // The batch and the loading flag are set before the write lock is taken. The finally
            // block below closes the batch and triggers one display pass for everything the load
            // requested.
            BeginSourceStatusChange();
            isLoading = true;

            using (eventListLock.Write("Load"))
            {
                lockedTick1 = Environment.TickCount;
                try
                {
                    // If the wrapped memento has another type, the current list is kept and an
                    // error is shown on the status bar.
                    if (projectItemMemento.Memento is EventManagerMemento memento)
                    {
                        if (projectItemMemento.MementoMinorVersion < 3)
                        {
                            trace.TraceEvent(TraceEventType.Information, DefaultIndex, "Loading event data with old version number {0}", projectItemMemento.MementoMinorVersion);
                        }

                        encode = Environment.TickCount;
                        // The old events are destroyed before the saved ones are rebuilt.
                        ResetEventList();
                        // The memento's event list can be null, for example after loading an empty
                        // list. In that case the result is an empty event list.
                        if (memento.EventMementos != null)
                        {
                            foreach (Event.EventMemento eventMemento in memento.EventMementos)
                            {
                                // Each event is rebuilt from its memento, then UpdateData receives
                                // the saved major and minor versions so older data can be
                                // adjusted.
                                Event newEvent = new Event(eventMemento, null);
                                newEvent.UpdateData(projectItemMemento.MementoMajorVersion, projectItemMemento.MementoMinorVersion);

                                eventList.Add(newEvent);
                            }
                        }
                        event_fade = Environment.TickCount;

                        // The raw indices are restored directly, without the setters, so loading
                        // does not mark unsaved data, and out-of-range values are clamped on read.
                        rawSelectedEventIndex = memento.SelectedEventIndex;

                        rawSelectedEventSourceIndex = memento.SelectedEventSourceIndex;
                        rawSelectedEventDestinationIndex = memento.SelectedEventDestinationIndex;
                    }
                    else
                    {
                        projectTrace.TraceEvent(TraceEventType.Error, DefaultIndex, "Failed to load event manager project data.");
                        StatusBar.SendMessage(new ErrorMsgEventArgs("Failed to load event manager project data.",
                            NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short));
                    }

                    // Runs synchronously while the write lock is held, so displays show the loaded
                    // state before other writers can continue.
                    UpdateAllDisplays();
                }
                catch (Exception e)
                {
                    projectTrace.TraceEvent(TraceEventType.Error, DefaultIndex, "IProjectItem.Load: Problem loading {0}", e);
                    throw;
                }
                finally
                {
                    // Cleared in the finally block, so waiters are released even when the load
                    // throws.
                    isLoading = false;

                    EndSourceStatusChange();
                }
                lockedEnd = lockedTick2 = Environment.TickCount;
            }

            projectTrace.TraceEvent(TraceEventType.Information, DefaultIndex, "Load of {0} took {1} ticks ({2} within locks)", ((IProjectItem)this).Name(), lockedEnd - startTick, lockedTick2 - lockedTick1);
            if (projectTrace.Switch.ShouldTrace(TraceEventType.Information))
            {
                Console.WriteLine("Loading {0} took {1}", ((IProjectItem)this).Name(), lockedEnd - startTick);
                Console.WriteLine("  Deserialisation took {0}", loadEnd - loadStart);
                Console.WriteLine("  Recreate Events took {0}", event_fade - encode);
            }
        }

        /// <summary>
        /// Busy-waits in 1 ms sleeps while isLoading is set. Load runs synchronously, so this only
        /// waits when another thread is inside Load.
        /// </summary>
        void IProjectItem.WaitForLoadCompletion()
        {
            while (isLoading)
                Thread.Sleep(1);
        }

        /// <summary>
        /// Does nothing. The two worker threads are background threads that loop until
        /// ApplicationIsShuttingDown.
        /// </summary>
        void IProjectItem.WaitForSafeShutdownCompletion()
        {
        }

        /// <summary>
        /// Destroys all events and rebuilds an empty, selected-at-0 list under the write lock, then
        /// refreshes every display synchronously.
        /// </summary>
        void IProjectItem.Clear()
        {
            int startTick = Environment.TickCount;
            trace.TraceEvent(TraceEventType.Verbose, DefaultIndex, "Clear: Clear {0} begins", ((IProjectItem)this).Name());

            BeginSourceStatusChange();
            try
            {
                using (eventListLock.Write("Clear"))
                {
                    NewEventList();
                    UpdateAllDisplays();
                }
            }
            catch (Exception e)
            {
                projectTrace.TraceEvent(TraceEventType.Error, DefaultIndex, "IProjectItem.Clear: Problem clearing {0}", e);
                throw;
            }
            finally
            {
                EndSourceStatusChange();
            }

            int endTick = Environment.TickCount;
            trace.TraceEvent(TraceEventType.Verbose, DefaultIndex, "Clear: Clear of {0} took {1}", ((IProjectItem)this).Name(), endTick - startTick);
        }

        void IProjectItem.SafeShutdown()
        {
        }

        /// <summary>
        /// Accepts every major version up to the current one, older ones included, and rejects
        /// newer ones.
        /// </summary>
        bool IProjectItem.CheckValidDataVersion(int version)
        {
            return version <= ((IProjectItem)this).DataMajorVersion();
        }

        /// <summary>
        /// The protobuf tags 1 to 4 identify the fields in saved files. Changing them would stop
        /// existing files from loading.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class EventManagerMemento : ProjectMemento
        {
            [ProtoBuf.ProtoMember(1)]
            private readonly List<Event.EventMemento> eventMementos;

            [ProtoBuf.ProtoMember(2)]
            private readonly int selectedEventIndex;

            [ProtoBuf.ProtoMember(3)]
            private readonly int selectedEventSourceIndex;

            [ProtoBuf.ProtoMember(4)]
            private readonly int selectedEventDestinationIndex;

            /// <summary>
            /// Parameterless constructor used when the memento is deserialised.
            /// </summary>
            public EventManagerMemento()
                :
                base()
            {
            }

            /// <summary>
            /// Builds one event memento per event, in list order, so the order on load matches the
            /// saved list.
            /// </summary>
            public EventManagerMemento(IEnumerable<Event> eventList, int selectedEventIndex, int selectedEventSourceIndex, int selectedEventDestinationIndex)
                :
                this()
            {
                eventMementos = new List<Event.EventMemento>();
                foreach (Event evt in eventList)
                {
                    eventMementos.Add(evt.CreateMemento());
                }

                this.selectedEventIndex = selectedEventIndex;

                this.selectedEventSourceIndex = selectedEventSourceIndex;
                this.selectedEventDestinationIndex = selectedEventDestinationIndex;
            }

            public List<Event.EventMemento> EventMementos
            {
                get
                {
                    return eventMementos;
                }
            }

            public int SelectedEventIndex
            {
                get
                {
                    return selectedEventIndex;
                }
            }

            public int SelectedEventSourceIndex
            {
                get
                {
                    return selectedEventSourceIndex;
                }
            }

            public int SelectedEventDestinationIndex
            {
                get
                {
                    return selectedEventDestinationIndex;
                }
            }
        }

        /// <summary>
        /// Public hook for adding extra types to the serialisation model. CreateTypeModel calls it
        /// with the model it builds.
        /// </summary>
        public static void AddSpecialTypesToModel(ProtoBuf.Meta.RuntimeTypeModel model)
        {
        }

        private ProtoBuf.Meta.RuntimeTypeModel CreateTypeModel()
        {
            var model = ProtoBuf.Meta.RuntimeTypeModel.Create();
            // Registers the memento as subtype 100 of ProjectMemento, so a memento typed as the
            // base carries its event data. The number must stay stable for saved files to load.
            model[typeof(ProjectMemento)].AddSubType(100, typeof(EventManagerMemento));
            AddSpecialTypesToModel(model);

            return model;
        }

        /// <summary>
        /// Returns ProtocolBuffers for every version.
        /// </summary>
        private MementoSerializationScheme GetSerializationScheme(int version)
        {
            return MementoSerializationScheme.ProtocolBuffers;
        }

        /// <summary>
        /// Entering BusyLoadingOrClearing from any mode increments the count. Only the Busy to Idle
        /// transition decrements it, and other transitions leave it unchanged.
        /// </summary>
        private void OnCommandModeChanged(object sender, CommandModeChangedEventArgs args)
        {
            if (args.NewMode == CommandMode.BusyLoadingOrClearing)
            {
                sceneModeCount++;
                return;
            }

            if (args.OldMode == CommandMode.BusyLoadingOrClearing && args.NewMode == CommandMode.Idle)
            {
                sceneModeCount--;

                // Example: one load moves the count 0, 1, 0. Back at zero, every source and
                // destination host gets an UpdateIfAllowed call.
                if (AllowEventModuleUpdates)
                {
                    // The list is copied under the event list lock; hosts are updated outside it.
                    List<Event> eventsCopy;
                    // Snapshot of the list under the read lock. The hosts are called later without
                    // the lock.
                    using (eventListLock.Read("OnCommandModeChanged"))
                    {
                        eventsCopy = new List<Event>(eventList);
                    }
                    eventsCopy.SelectMany(evt => evt.GetEventSourcesCopy()).ForEach(source => source?.Host?.UpdateIfAllowed());
                    eventsCopy.SelectMany(evt => evt.GetEventDestinationsCopy()).ForEach(destination => destination?.Host?.UpdateIfAllowed());
                }
            }
        }

        /// <summary>
        /// Thread method for the event action loop.
        /// </summary>
        private void EventActionThread()
        {
            // Registers with ThreadManager, then wakes at least every 20 ms, which lets the loop
            // notice ApplicationIsShuttingDown.
            ThreadManager.Add();

            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    // Wait for signal to send event
                    actionSignal.WaitOne(20);
                }
                catch (Exception e)
                {
                    trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Unhandled exception: {0}", e);
                    // Exceptions are logged. If the process setting says so they are rethrown,
                    // which ends this thread.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
            }
        }

        /// <summary>
        /// BeginSourceStatusChange and EndSourceStatusChange must always be called in pairs, normally with EndSourceStatusChange
        /// in a finally block; a missing EndSourceStatusChange leaves batchDepth above zero and display
        /// updates are never sent again.
        /// </summary>
        internal void BeginSourceStatusChange()
        {
            // Batches nest. Example: SortOptions takes depth 1, and a nested ReduceImage call
            // would raise it to 2 and drop it back to 1. Only the outermost close can signal the
            // display thread.
            lock (batchLock)
            {
                batchDepth++;
            }
        }

        /// <summary>
        /// Signals only when this close brings the depth to zero, updates are pending and
        /// suppressUpdate is false. A suppressed close leaves the pending updates queued for the
        /// next close or unbatched request.
        /// </summary>
        internal void EndSourceStatusChange(bool suppressUpdate = false)
        {
            lock (batchLock)
            {
                batchDepth--;
                if (!suppressUpdate && batchDepth == DefaultIndex && updatesPending)
                    displaySignal.Set();
            }
        }

        /// <summary>
        /// True while any batch is open. RequestDisplayUpdate and the display thread use it to hold
        /// refreshes back.
        /// </summary>
        private bool IsBatchInProgress()
        {
            lock (batchLock)
            {
                return batchDepth > DefaultIndex;
            }
        }

        /// <summary>
        /// Waits without a timeout, so the shutdown flag is only checked again after a signal
        /// arrives.
        /// </summary>
        private void EventDisplayThread()
        {
            ThreadManager.Add();

            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    // Wait for signal to send event
                    displaySignal.WaitOne();

                    // The display thread re-checks the batch depth after waking because a batch
                    // may have started between the signal and this point; pending items stay
                    // queued and are flushed by the EndSourceStatusChange call that brings the depth back to
                    // zero.
                    if (!IsBatchInProgress())
                    {
                        // The pending set is taken and replaced under the lock. Requests that
                        // arrive during UpdateDisplays go into the new set and wait for the next
                        // signal.
                        HashSet<ItemsToUpdate> itemsToProcess = null;
                        bool hasUpdates = false;

                        lock (pendingUpdatesLock)
                        {
                            hasUpdates = updatesPending;
                            updatesPending = false;

                            itemsToProcess = pendingUpdates;
                            pendingUpdates = new HashSet<ItemsToUpdate>();
                        }

                        // A wake without a pending flag, for example a second signal after the set
                        // was already taken, does nothing.
                        if (hasUpdates)
                            UpdateDisplays(itemsToProcess);
                    }
                }
                catch (Exception e)
                {
                    trace.TraceEvent(TraceEventType.Error, DefaultIndex, "Unhandled exception: {0}", e);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
            }
        }

        /// <summary>
        /// Starts any internal threads for the EventManager. 
        /// </summary>
        public void StartThreads()
        {
            // Returns immediately. Both threads are created on a thread pool task, and startup
            // failures are only logged.
            Task.Run(StartThreadsTask);
        }

        private void StartThreadsTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Start EventManager Threads");
                // Background threads do not keep the process alive. Each one is registered with
                // ThreadManager before it starts.
                Thread updateDisplaysThread = new Thread(EventActionThread)
                {
                    IsBackground = true,
                    Name = "Event Action",
                    Priority = ThreadPriority.Normal
                };

                ThreadManager.Add(updateDisplaysThread);

                updateDisplaysThread.Start();

                Thread threadObject = new Thread(EventDisplayThread)
                {
                    IsBackground = true,
                    Name = "Event Display",
                    Priority = ThreadPriority.Normal
                };
                ThreadManager.Add(threadObject);
                threadObject.Start();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, DefaultIndex, "StartThreads: {0}", e);
            }
            finally
            {
                // Clears the debug name set for this task, even if starting a thread threw.
                ThreadManager.ClearDebugName();
            }
        }
    }
}
