/*
 * Models one configurable event: up to twelve trigger sources and twelve destinations, a trigger
 * rule that folds the sources' latest on/off states into one event state, and a tally state that
 * follows either that event state or one chosen source. Source hosts report status through
 * handlers that update a per-source cache under setLock and recompute the event state. Outside the
 * lock, the result then goes to destinations, LED displays and tally subscribers. Adding or
 * removing modules changes the lists under the lock first, then hooks handlers, reseeds state and
 * refreshes the event's slot domain. EventMemento carries the persisted state through protobuf and
 * back in through the second constructor.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement.Functions;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace
namespace PRIRORA.EventManagement
{

    public class Event
    {
        #region Static Components

        /// <summary>
        /// The trace source for this class.
        /// </summary>
        static readonly SeverityTraceSource Trace = new SeverityTraceSource("EventManager.Event", SourceLevels.Information);

        #endregion Static Components

        #region Constants

        /// <summary>
        /// The maximum number of sources per event.
        /// </summary>
        private const int MaxEventSources = 12;

        /// <summary>
        /// The maximum number of destinations per event.
        /// </summary>
        private const int MaxEventDestinations = 12;

        /// <summary>
        /// The device type id of the event slot domain.
        /// </summary>
        private const ushort SlotTypeId = 32;

        #endregion Constants

        #region Member Variables

        /// <summary>
        /// Provides a unique id for this event.
        /// </summary>
        readonly int eventTallySourceId;

        /// <summary>
        /// This event's slot device id.
        /// </summary>
        readonly int slotDeviceId;

        /// <summary>
        /// Whether this event is enabled or not.
        /// </summary>
        bool isEnabled;

        /// <summary>
        /// The name of this event.
        /// </summary>
        string name;

        /// <summary>
        /// The event changed delegate.
        /// </summary>
        EventHandler nameChanged;

        /// <summary>
        /// The type of this event.
        /// </summary>
        EventType type;

        /// <summary>
        /// The trigger type for this event.
        /// </summary>
        EventTriggerType triggerType = EventTriggerType.Any;

        /// <summary>
        /// The state changed delegate.
        /// </summary>
        EventHandler tallyStateChanged;

        /// <summary>
        /// The unique id of the source that drives the tally of this event.
        /// </summary>
        int tallyId;

        /// <summary>
        /// The current tally state.
        /// </summary>
        bool firstId;

        /// <summary>
        /// Whether the parent is on or not.
        /// </summary>
        bool parentData;

        /// <summary>
        /// The child sources.
        /// </summary>
        readonly List<EventSource> eventSources = new List<EventSource>();

        /// <summary>
        /// The child destinations.
        /// </summary>
        readonly List<EventDestination> destinations = new List<EventDestination>();

        /// <summary>
        /// The internal cached state of the associated sources.
        /// </summary>
        readonly Dictionary<int, bool> cachedSourceState = new Dictionary<int, bool>();

        /// <summary>
        /// Guards the source and destination lists, cachedSourceState, parentData and firstId.
        /// Monitor locks are reentrant, so the public helpers that lock again can be called from
        /// code that already holds it. Destination, LED and tally notifications from status
        /// handling are made after release, from values copied while it was held.
        /// </summary>
        private object setLock = new object();

        /// <summary>
        /// Drives the LEDs that show the event's own on/off state. It is fetched from the manager
        /// by RoutingId, so it depends on the routing id already being assigned.
        /// </summary>
        private readonly ReadonlyLedAssignerFunction stateAssignerFunction;

        /// <summary>
        /// Drives the LEDs that show the tally state. OnTallyStateChange only uses it while a
        /// dedicated tally source is set, whereas Destroy turns it off regardless.
        /// </summary>
        private readonly EventTallyStateAssignerFunction tallyStateAssignerFunction;

        #endregion Member Variables

        #region Constructor(s)

        /// <summary>
        /// Builds an enabled event with no sources or destinations and the default type and
        /// trigger. Null is passed to the manager where the memento constructor passes the stored
        /// ids.
        /// </summary>
        public Event(string defaultName)
        {
            eventTallySourceId = Singleton<EventManager>.Instance.GetUniqueIdForEvent(null);
            slotDeviceId = Singleton<EventManager>.Instance.GetRoutingIdForEvent(null);
            name = defaultName;
            isEnabled = true;
            // Int32.MinValue marks "no dedicated tally source". UpdateParentState and
            // OnTallyStateChange test for it, so a new event's tally follows its own state.
            EventTallySourceId = Int32.MinValue;
            // Both assigner functions are looked up by RoutingId, so slotDeviceId has to be
            // assigned before these calls.
            stateAssignerFunction = Singleton<EventManager>.Instance.GetLedAssignerForEvent(RoutingId);
            tallyStateAssignerFunction = Singleton<EventManager>.Instance.GetEventTallyLedAssignerForEvent(RoutingId);
        }

        /// <summary>
        /// Rebuilds an event from saved state. The manager's BuildIncrementedName derives the name
        /// from overridingName when one is given, otherwise from the saved name. A file import
        /// always starts the event disabled and passes isFromFileImport on to every rebuilt source
        /// and destination.
        /// </summary>
        public Event(EventMemento memento, string overridingName = null, bool isFromFileImport = false)
        {
            eventTallySourceId = Singleton<EventManager>.Instance.GetUniqueIdForEvent(memento.UniqueId);
            slotDeviceId = Singleton<EventManager>.Instance.GetRoutingIdForEvent(memento.RoutingId);

            name = Singleton<EventManager>.Instance.BuildIncrementedName(overridingName ?? memento.Name);
            type = memento.Type;

            triggerType = memento.TriggerType;
            isEnabled = !isFromFileImport && memento.IsEnabled;

            EventTallySourceId = memento.EventTallySourceId;

            stateAssignerFunction = Singleton<EventManager>.Instance.GetLedAssignerForEvent(RoutingId);
            tallyStateAssignerFunction = Singleton<EventManager>.Instance.GetEventTallyLedAssignerForEvent(RoutingId);

            // Modules are collected while the lists are filled under the lock, then hooked up and
            // seeded afterwards. Anything past the twelve-module limit is refused by the add
            // helpers and never reaches these arrays.
            var sourceParams = new List<EventSource>();
            var destParams = new List<EventDestination>();
            lock (setLock)
            {
                // A memento made by the parameterless constructor and never filled has null lists,
                // so each list is checked before use.
                if (memento.Sources != null)
                {
                    foreach (var sMemento in memento.Sources)
                    {
                        // Each rebuilt source gets this event as its owner. Adding it can still be
                        // refused once twelve sources are held.
                        var source = new EventSource(sMemento, this, isFromFileImport);
                        sourceParams.AddRange(ConstructEventSourceList(source));
                    }
                }

                if (memento.Destinations != null)
                {
                    foreach (var dMemento in memento.Destinations)
                    {
                        var dest = new EventDestination(dMemento, this, isFromFileImport);
                        destParams.AddRange(NewEventDestination(dest));
                    }
                }
            }

            // Runs after the lock is released. It subscribes to each source's status events and
            // feeds in the host's current status, which fills cachedSourceState and can switch the
            // event on straight away; then it refreshes slot data.
            ConfigureEventSourceAssignerFunctions(sourceParams.ToArray());
            SetUpEventDestinations(destParams.ToArray());
        }

        #endregion Constructor(s)

        #region Properties

        /// <summary>
        /// Gets the id of this event.
        /// </summary>
        public int UniqueId => eventTallySourceId;

        /// <summary>
        /// Gets the slot device id for this event.
        /// </summary>
        public int RoutingId => slotDeviceId;

        /// <summary>
        /// Gets the enabled status of this event.
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            // Setting this raises nothing and recomputes nothing. The flag only gates whether
            // destinations are driven, while each source's own enabled flag is what the status
            // handlers check.
            set { isEnabled = value; }
        }

        /// <summary>
        /// Gets or sets the name of this event.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                // string.Equals is an ordinal, case-sensitive comparison, so renaming "Mic" to
                // "mic" raises NameChanged while assigning "Mic" again does not.
                if (!name.Equals(value))
                {
                    name = value;
                    OnNameChanged();
                }
            }
        }

        /// <summary>
        /// The name changed event.
        /// </summary>
        public event EventHandler NameChanged
        {
            // Lock-free subscription: Delegate.Combine builds a new invocation list from a
            // snapshot, and CompareExchange stores it only if the field still holds that snapshot.
            // If another thread changed the field in between, the loop retries with the value it
            // found, so concurrent subscriptions are not lost.
            add
            {
                var initial = nameChanged;
                EventHandler assumed;
                do
                {
                    assumed = initial;
                    EventHandler newHand = (EventHandler)Delegate.Combine(assumed, value);
                    initial = System.Threading.Interlocked.CompareExchange(ref nameChanged, newHand, assumed);
                } while (initial != assumed);
            }

            // Same retry loop as add, using Delegate.Remove; removing a handler that is not
            // subscribed leaves the list unchanged.
            remove
            {
                var initial = nameChanged;
                EventHandler assumed;
                do
                {
                    assumed = initial;
                    EventHandler newHand = (EventHandler)Delegate.Remove(assumed, value);
                    initial = System.Threading.Interlocked.CompareExchange(ref nameChanged, newHand, assumed);
                } while (initial != assumed);
            }
        }

        private void OnNameChanged()
        {
            // The null-conditional call reads the field once and invokes that value, so a
            // concurrent unsubscribe between check and call does not matter.
            nameChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the event type of this event.
        /// </summary>
        public EventType Type
        {
            get { return type; }
            private set { type = value; }
        }

        /// <summary>
        /// Gets the trigger type for this event.
        /// </summary>
        public EventTriggerType TriggerType
        {
            get { return triggerType; }
            private set { triggerType = value; }
        }

        /// <summary>
        /// The tally state changed event.
        /// </summary>
        public event EventHandler EventTallyStateChanged
        {
            // Uses the same compare-and-swap retry loop as NameChanged, here for tally
            // subscribers.
            add
            {
                var initial = tallyStateChanged;
                EventHandler assumed;
                do
                {
                    assumed = initial;
                    EventHandler newHand = (EventHandler)Delegate.Combine(assumed, value);
                    initial = System.Threading.Interlocked.CompareExchange(ref tallyStateChanged, newHand, assumed);
                } while (initial != assumed);
            }

            remove
            {
                var initial = tallyStateChanged;
                EventHandler assumed;
                do
                {
                    assumed = initial;
                    EventHandler newHand = (EventHandler)Delegate.Remove(assumed, value);
                    initial = System.Threading.Interlocked.CompareExchange(ref tallyStateChanged, newHand, assumed);
                } while (initial != assumed);
            }
        }

        private void OnTallyStateChange(bool isOn)
        {
            // Subscribers always hear the new tally value; GetBoolValueEventArgs supplies the args
            // for the given bool.
            tallyStateChanged?.Invoke(this, BoolValueEventArgs.GetBoolValueEventArgs(isOn));
            // The tally LEDs are driven only while a dedicated tally source is set. With the
            // Int32.MinValue marker the tally mirrors the event state, which stateAssignerFunction
            // already shows.
            if (EventTallySourceId != Int32.MinValue)
            {
                tallyStateAssignerFunction.SendToDisplays(isOn ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }
        }

        /// <summary>
        /// The unique id of the source that drives the tally of this event.
        /// </summary>
        public int EventTallySourceId
        {
            get { return tallyId; }
            set { tallyId = value; }
        }

        /// <summary>
        /// Provides a safe method for logging message (messages are not logged when the this class
        /// is in a invalid state, nulls, etc).
        /// </summary>
        /// <param name="eventType">Trace event type</param>
        /// <param name="id">Trace event id</param>
        /// <param name="format">Trace message format string</param>
        /// <param name="args">Trace message format args</param>
        protected void TraceEvent(TraceEventType eventType, int id, string format, params object[] args)
        {
            var sb = new StringBuilder();
            // The prefix, for example "Mic Live (Event 5): ", has any braces from Name doubled so
            // they stay literal in the format string.
            sb.Append(string.Format("{0} ({1} {2}): ", Name, GetType().Name, RoutingId).Replace("{", "{{").Replace("}", "}}"));
            sb.Append(format);
            // The trace source formats args into the combined string, so the placeholders in
            // format keep their indexes behind the escaped prefix.
            Trace.TraceEvent(eventType, id, sb.ToString(), args);
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Destroys this instance.
        /// </summary>
        public void Destroy()
        {
            // Collects the ids of modules actually removed. Each module's own Destroy runs under
            // the lock, and the follow-up work runs after release.
            var removedSourceIds = new List<int>();
            var removedDestinationIds = new List<int>();
            lock (setLock)
            {
                removedSourceIds.AddRange(
                    RemoveEventSources(GetEventSourcesCopy().Select(p => p.UniqueId).ToArray()));
                removedDestinationIds.AddRange(
                    RemoveEventDestinations(GetEventDestinationsCopy().Select(p => p.UniqueId).ToArray()));
            }

            DestroyEventDestinationsForUniqueIds(removedDestinationIds.ToArray());
            // The destination list is already empty here, so the event state recomputed for each
            // removed source reaches no destination and only updates LEDs and tally subscribers.
            DestroyEventSourcesForUniqueIds(removedSourceIds.ToArray());
            // Both LED groups are forced off after the per-source updates so the displays end dark
            // whatever state those updates left. The null-conditional calls skip an assigner the
            // manager did not supply.
            stateAssignerFunction?.SendLedStatusToDisplays(LedStatus.Off);
            tallyStateAssignerFunction?.SendLedStatusToDisplays(LedStatus.Off);

            // With no modules left, nothing is routable, so this call unregisters the event from
            // the domain name updater.
            SendEventSlotData();
        }

        /// <summary>
        /// Sets the event type for this event.
        /// </summary>
        /// <param name="type">The event type to set.</param>
        public void SetEventType(EventType type)
        {
            List<EventSource> eventSourcesToSend = new List<EventSource>();
            var destinationsToSend = new List<EventDestination>();
            List<int> eventSourcesToRemove = new List<int>();
            var destinationsToRemove = new List<int>();
            // For the four handled types one side is rebuilt. AutomationInput and ConsoleFunction
            // replace every destination with one new destination of the matching type.
            // AutomationOutput and UserKey replace every source with one new source. Any other
            // type only changes Type and leaves the modules alone.
            lock (setLock)
            {
                Type = type;
                switch (type)
                {
                    case EventType.AutomationInput:
                        destinationsToRemove.AddRange(
                            RemoveEventDestinations(GetEventDestinationsCopy().Select(p => p.UniqueId).ToArray()));
                        // Casting null passes a one-element array holding null rather than a null
                        // array, so the helper creates a fresh destination with the next free
                        // routing id. The list was just emptied, so there is room.
                        var newEventDestination = NewEventDestination((EventDestination)null).FirstOrDefault();
                        if (newEventDestination != null)
                        {
                            newEventDestination.Type = EventDestinationType.AutomationInput;
                            destinationsToSend.Add(newEventDestination);
                        }
                        break;
                    case EventType.AutomationOutput:
                        eventSourcesToRemove.AddRange(
                            RemoveEventSources(GetEventSourcesCopy().Select(p => p.UniqueId).ToArray()));
                        // As for destinations: after clearing, the fresh source gets routing id 1,
                        // because GetFreeIndex returns 1 for an empty list.
                        var newEventSourceTallyIn = ConstructEventSourceList((EventSource)null).FirstOrDefault();
                        if (newEventSourceTallyIn != null)
                        {
                            newEventSourceTallyIn.Type = EventSourceType.AutomationOutput;
                            eventSourcesToSend.Add(newEventSourceTallyIn);
                        }
                        break;
                    case EventType.UserKey:
                        eventSourcesToRemove.AddRange(
                            RemoveEventSources(GetEventSourcesCopy().Select(p => p.UniqueId).ToArray()));
                        var newEventSourceProtocol = ConstructEventSourceList((EventSource)null).FirstOrDefault();
                        if (newEventSourceProtocol != null)
                        {
                            newEventSourceProtocol.Type = EventSourceType.UserKey;
                            eventSourcesToSend.Add(newEventSourceProtocol);
                        }
                        break;
                    case EventType.ConsoleFunction:
                        destinationsToRemove.AddRange(
                            RemoveEventDestinations(GetEventDestinationsCopy().Select(p => p.UniqueId).ToArray()));
                        var newEventDestinationMixed = NewEventDestination((EventDestination)null).FirstOrDefault();
                        if (newEventDestinationMixed != null)
                        {
                            newEventDestinationMixed.Type = EventDestinationType.Function;
                            destinationsToSend.Add(newEventDestinationMixed);
                        }
                        break;
                }
            }
            // Teardown and setup run after the lock is released. Removed sources leave the cache
            // and the state is recomputed, then the new source is hooked and seeded, and slot data
            // is resent.
            DestroyEventSourcesForUniqueIds(eventSourcesToRemove.ToArray());
            DestroyEventDestinationsForUniqueIds(destinationsToRemove.ToArray());
            ConfigureEventSourceAssignerFunctions(eventSourcesToSend.ToArray());
            SetUpEventDestinations(destinationsToSend.ToArray());
        }

        /// <summary>
        /// Sets the event trigger type for this event.
        /// </summary>
        /// <param name="triggerType">The event trigger type to set.</param>
        public void SetEventTriggerType(EventTriggerType triggerType)
        {
            // Only stores the rule. The event state is not recomputed until the next source status
            // report, ignored-flag change or removal.
            TriggerType = triggerType;
        }

        /// <summary>
        /// Configures this instance from another event.
        /// </summary>
        /// <param name="oldEvent">The old event.</param>
        public void ConfigureFromEvent(Event oldEvent, string amendedName = null)
        {
            // Copies settings through the private setters, so Type is taken without SetEventType's
            // module replacement, and the tally source id is copied as stored.
            Name = amendedName ?? oldEvent.Name;
            Type = oldEvent.Type;
            TriggerType = oldEvent.TriggerType;
            EventTallySourceId = oldEvent.EventTallySourceId;
            // Walks both lists by index up to the longer one. For example, 3 sources and 1
            // destination give three passes, creating sources at indexes 0 to 2 and a destination
            // only at index 0.
            for (int i = 0; i < Math.Max(oldEvent.EventSourceCount(), oldEvent.EventDestinationCount()); i++)
            {
                var eventSource = oldEvent.GetEventSourceAtIndex(i);
                var dest = oldEvent.GetEventDestinationAtIndex(i);
                // CreateEventSource with no argument makes a new source with its own free routing
                // id. It returns null once twelve sources exist, which skips the copy.
                var newEvent = eventSource != null ? CreateEventSource() : null;
                if (newEvent != null)
                {
                    newEvent.Type = eventSource.Type;
                    newEvent.ConfigureFromEventSource(eventSource, this);
                }
                // Likewise for destinations. Each added module is hooked up and resends slot data
                // on its own, so slot data is sent once per added module.
                var newDest = dest != null ? AddEventDestination() : null;
                if (newDest != null)
                {
                    newDest.Type = dest.Type;
                    newDest.ConfigureFromEventDestination(dest, this);
                }
            }
            // Marks the hosts of the copied MIDI input sources and MIDI output destinations as
            // created by duplication.
            SortEventName(ModuleCreationType.Duplication);
        }

        /// <summary>
        /// Marks the hosts of MIDI input sources and MIDI output destinations with the given creation
        /// type.
        /// </summary>
        private void SortEventName(ModuleCreationType type)
        {
            List<EventSource> sources;
            List<EventDestination> destinations;
            lock (setLock)
            {
                // ToList runs the deferred type filters while the lock is held, so the host
                // updates below iterate over fixed copies.
                sources = FindEventSourcesByType(EventSourceType.MidiInput).ToList();
                destinations = FindEventDestinationsByType(EventDestinationType.MidiOutput).ToList();
            }
            foreach (EventSource source in sources)
            {
                // Modules without a host are skipped.
                EventModuleHost host = source.Host;
                if (host != null)
                {
                    host.CreationType = type;
                }
            }
            foreach (EventDestination dest in destinations)
            {
                EventModuleHost host = dest.Host;
                if (host != null)
                {
                    host.CreationType = type;
                }
            }
        }

        private void SendEventSlotData()
        {
            bool hasProtocolTrigger, hasProtocolTally;
            lock (setLock)
            {
                // IsRoutable on any source or destination decides whether the event needs its slot
                // domain at all. The flags are read under the lock and the domain work happens
                // after release.
                hasProtocolTrigger = eventSources.Any(p => p.IsRoutable);
                hasProtocolTally = destinations.Any(p => p.IsRoutable);
            }
            if (!(hasProtocolTrigger || hasProtocolTally))
            {
                // With nothing routable, the event is taken out of the name updater and the slot
                // name is left untouched.
                global::EventManagement.EventDomainNameUpdater.Unregister(this);
                return;
            }
            Slot slot = GetEventSlot();
            if (slot == null)
            {
                // A routable event without its slot domain trips the assertion and stops here, so
                // it is neither registered nor renamed.
                PriroraAssert.Assert(false, $"Event Slot Domain for Event {RoutingId} was null.");
                return;
            }
            // Registration comes before the name is written, and the slot takes the event's
            // current Name.
            global::EventManagement.EventDomainNameUpdater.Register(this, slot);
            slot.Name = Name;
        }

        private Slot GetEventSlot()
        {
            // The slot domain is addressed by the local node id, device type 32 and this event's
            // routing id converted to ushort. The as cast makes a domain of any other type come
            // back as null.
            var address = new Address(NetManager.Instance.LocalId, SlotTypeId, (ushort)RoutingId);
            return NetManager.Instance.Domains.GetDomain(address) as Slot;
        }

        /// <summary>
        /// Pushes the event's on/off state. Destinations are driven only while the event is
        /// enabled, but the state LEDs always follow, so a disabled event still shows its state.
        /// The destination list is copied under the lock and SetStatus is called after release.
        /// </summary>
        private void EventModuleHost_CurrentStatusChanged(bool on)
        {
            if (IsEnabled)
            {
                TraceEvent(TraceEventType.Information, 0, "Changed state to {0}", on);

                List<EventDestination> destinations;
                lock (setLock)
                {
                    destinations = this.destinations.ToList();
                }
                foreach (var destination in destinations)
                {
                    destination.SetStatus(BoolValueEventArgs.GetBoolValueEventArgs(on));
                }
            }

            stateAssignerFunction.SendLedStatusToDisplays(on ? LedStatus.On : LedStatus.Off);
        }

        private void EventModuleUpdated(bool on, bool stateUpdated, bool currentParentState, bool currentFirstState)
        {
            // When the manager disallows module updates, the change is dropped here although the
            // cache, parentData and firstId have already moved. The outputs catch up only on a
            // later change.
            if (!Singleton<EventManager>.Instance.AllowEventModuleUpdates)
            {
                return;
            }

            // Callers pass stateChanged as on and tallyChanged as stateUpdated, so each output is
            // refreshed only when its own value moved.
            if (on)
            {
                EventModuleHost_CurrentStatusChanged(currentParentState);
            }

            if (stateUpdated)
            {
                OnTallyStateChange(currentFirstState);
            }
        }

        /// <summary>
        /// Creates the memento.
        /// </summary>
        /// <returns>The memento</returns>
        public EventMemento CreateMemento()
        {
            EventMemento memento;
            // Builds the memento in one locked section, including the per-module mementos created
            // inside the EventMemento constructor, so the module lists and their mementos are
            // taken together.
            lock (setLock)
            {
                memento = new EventMemento(UniqueId, RoutingId, Name, Type, TriggerType, IsEnabled,
                    GetEventSourcesCopy(), GetEventDestinationsCopy(), EventTallySourceId);
            }

            return memento;
        }

        /// <summary>
        /// Gets the event info.
        /// </summary>
        /// <returns>
        /// The event info
        /// </returns>
        public EventValueEventArgs CollateEventValueEventArgs()
        {
            bool activeState;
            lock (setLock)
            {
                // parentData is copied under the lock and reported as the event's active state.
                activeState = parentData;
            }

            // The two protocol flags, the offered source and destination types, and the tally id
            // describe the event for display. GetEventSourcesType reads the manager's current
            // selection.
            EventValueEventArgs info = new EventValueEventArgs(UniqueId, RoutingId, Name, Type, TriggerType, IsEnabled,
                activeState, IsTallySourceIdNotAProtocolType(), IsTallyInNotAProtocolType(), GetEventSourcesType(),
                GetEventDestinationType(), EventTallySourceId);
            lock (setLock)
            {
                // Each module describes itself with ModuleCreationType.Unknown. The lists are
                // walked under the lock so they do not change mid-iteration.
                foreach (var eventSource in eventSources)
                {
                    info.Sources.Add(eventSource.CollateEventSourceValueEventArgs(ModuleCreationType.Unknown));
                }
                foreach (var destination in destinations)
                {
                    info.Destinations.Add(destination.CollateEventDestinationValueEventArgs(ModuleCreationType.Unknown));
                }
            }
            return info;
        }

        /// <summary>
        /// Updates the event data with the version specified
        /// Used in project import
        /// </summary>
        /// <param name="oldMajorVersion">The old major version</param>
        /// <param name="oldMinorVersion">The old minor version</param>
        public void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            List<EventSource> sendSources;
            List<EventDestination> sendDestinations;
            // Works on copies taken under the lock, so the host upgrades and removals below run
            // without holding it.
            lock (setLock)
            {
                sendSources = GetEventSourcesCopy();
                sendDestinations = GetEventDestinationsCopy();
            }

            foreach (var eventSource in sendSources)
            {
                var host = eventSource.Host;
                if (host != null)
                {
                    // Each source host upgrades its own data for the given old version.
                    host.UpdateData(oldMajorVersion, oldMinorVersion);
                }
            }
            // First we need to get any user key tally event destinations that need to be removed
            var displayEventDestinationIds = new List<int>();
            foreach (var eventDestination in sendDestinations)
            {
                // Projects saved with version 2.2 or earlier have their user key tally destinations
                // removed rather than upgraded; for example 2.2 drops them and 2.3 keeps them.
                if ((oldMajorVersion < 2 || (oldMajorVersion == 2 && oldMinorVersion <= 2)) &&
                    eventDestination.Type == EventDestinationType.UserKeyTally)
                {
                    displayEventDestinationIds.Add(eventDestination.UniqueId);
                    continue;
                }

                var host = eventDestination.Host;
                host?.UpdateData(oldMajorVersion, oldMinorVersion);
            }
            // Removal goes through RemoveEventDestination, which destroys the module and resends
            // slot data, once per id.
            foreach (var displayId in displayEventDestinationIds)
            {
                RemoveEventDestination(displayId);
            }
        }

        /// <summary>
        /// To string override.
        /// </summary>
        /// <returns>String Representation of this ebject</returns>
        public override string ToString()
        {
            // base.ToString gives the full type name, so the output reads like
            // "PRIRORA.EventManagement.Event Name: Mic Id: 5 Type: ...", followed by trigger type,
            // routing id and tally id.
            var sb = new StringBuilder(base.ToString());
            sb.Append(" Name: ");
            sb.Append(Name);
            sb.Append(" Id: ");
            sb.Append(UniqueId);
            sb.Append(" Type: ");
            sb.Append(Type);
            sb.Append(" Trigger Type: ");
            sb.Append(TriggerType);
            sb.Append(" Routing Id: ");
            sb.Append(RoutingId);
            sb.Append(" Tally Id: ");
            sb.Append(EventTallySourceId);
            return sb.ToString();
        }

        /// <summary>
        /// Gets the first routing id that no item uses.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <returns>The free routing id.</returns>
        ushort GetFreeIndex<T>(List<T> items) where T : EventModule
        {
            // Routing ids start at 1 because the loop increments before each probe, so 0 is never
            // returned. For used ids {1, 2, 4} the probes are 1, 2 and 3, and 3 is returned; an
            // empty list gives 1. Callers ask only while fewer than twelve items are held, so the
            // result is at most 12.
            ushort index = 0;
            int? returnedIndex;
            // Continue searching until no index can be found
            do
            {
                index++;
                returnedIndex = GetIndexByRoutingId(items, index);
            } while (returnedIndex != null);

            return index;
        }

        /// <summary>
        /// Gets an item by index.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="index">The index.</param>
        /// <returns>The item at the index or null.</returns>
        T GetEventModuleByIndex<T>(List<T> items, int index) where T : EventModule
        {
            // Indexes that are negative or at or past Count give null instead of throwing; for a
            // list of 12, index 12 returns null.
            if (index < 0 || index >= items.Count)
            {
                return null;
            }

            return items[index];
        }

        /// <summary>
        /// Gets the index for the id.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="routingId">The routh id.</param>
        /// <returns>The unique index or null if not found.</returns>
        int? GetIndexByRoutingId<T>(List<T> items, int routingId) where T : EventModule
        {
            // Linear scan that returns the first position whose routing id matches. With at most
            // twelve items it stays cheap.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].RoutingId == routingId)
                {
                    return i;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the index for the unique id.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="uniqueId">The unique id.</param>
        /// <returns>The unique index or null if not found.</returns>
        int? GetIndexByUniqueId<T>(List<T> items, int uniqueId) where T : EventModule
        {
            // Linear scan that returns the first position whose unique id matches, or null when
            // none does.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].UniqueId == uniqueId)
                {
                    return i;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets an item by routing id.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="routingId">The routing id.</param>
        /// <returns>The item at the routing id or null.</returns>
        T FindEventModuleByRoutingId<T>(List<T> items, int routingId) where T : EventModule
        {
            var index = GetIndexByRoutingId(items, routingId);
            if (index != null)
            {
                return GetEventModuleByIndex(items, index.Value);
            }

            return null;
        }

        /// <summary>
        /// Gets an item by unique id.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="uniqueId">The unique id.</param>
        /// <returns>The item at the unique id or null.</returns>
        T FindEventModuleByUniqueId<T>(List<T> items, int uniqueId) where T : EventModule
        {
            var index = GetIndexByUniqueId(items, uniqueId);
            if (index != null)
            {
                return GetEventModuleByIndex(items, index.Value);
            }

            return null;
        }

        /// <summary>
        /// Gets an item by type.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="sourceType">The source type.</param>
        /// <returns>The item with the type or null if not found.</returns>
        T FindEventModuleByType<K, T>(List<T> items, K sourceType) where T : EventModule<K>
        {
            // Returns the first module in list order whose Type equals the requested value. Equals
            // is used because == is not available on the unconstrained type parameter K.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Type.Equals(sourceType))
                {
                    return items[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the items by type.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="sourceType">The source type.</param>
        /// <returns>The items with the type.</returns>
        IEnumerable<T> FindEventModulesByType<K, T>(List<T> items, K sourceType) where T : EventModule<K>
        {
            // Returns a deferred Where sequence over the live list, evaluated only when the caller
            // enumerates it.
            return items.Where(p => p.Type.Equals(sourceType));
        }

        #endregion Methods

        #region Event Sources

        /// <summary>
        /// Whether another source can be added.
        /// </summary>
        public bool CanAddEventSource()
        {
            bool canAdd;
            lock (setLock)
            {
                // True while fewer than twelve sources are held. The add helper checks it per
                // item, so a batch stops adding at the limit.
                canAdd = eventSources.Count < MaxEventSources;
            }
            return canAdd;
        }

        /// <summary>
        /// Gets the number of sources.
        /// </summary>
        public int EventSourceCount()
        {
            int count;
            lock (setLock)
            {
                count = eventSources.Count;
            }
            return count;
        }

        /// <summary>
        /// Gets a copy of the sources.
        /// </summary>
        public List<EventSource> GetEventSourcesCopy()
        {
            List<EventSource> copy;
            lock (setLock)
            {
                // ToList copies the list of references, so callers can iterate while the event
                // keeps changing; the source objects themselves are shared.
                copy = eventSources.ToList();
            }
            return copy;
        }

        public EventSource GetEventSourceAtIndex(int index)
        {
            EventSource source;
            lock (setLock)
            {
                source = GetEventModuleByIndex(eventSources, index);
            }
            return source;
        }

        public int? FindEventSourceIndexByRoutingId(int routingId)
        {
            int? index;
            lock (setLock)
            {
                index = GetIndexByRoutingId(eventSources, routingId);
            }
            return index;
        }

        public int? FindEventSourceIndexByUniqueId(int uniqueId)
        {
            int? index;
            lock (setLock)
            {
                index = GetIndexByUniqueId(eventSources, uniqueId);
            }
            return index;
        }

        public EventSource FindEventSourceByRoutingId(int routingId)
        {
            EventSource source;
            lock (setLock)
            {
                source = FindEventModuleByRoutingId(eventSources, routingId);
            }
            return source;
        }

        public EventSource FindEventSourceByUniqueId(int routingId)
        {
            EventSource source;
            lock (setLock)
            {
                source = FindEventModuleByUniqueId(eventSources, routingId);
            }
            return source;
        }

        public EventSource FindEventSourceByType(EventSourceType sourceType)
        {
            EventSource source;
            lock (setLock)
            {
                source = FindEventModuleByType(eventSources, sourceType);
            }
            return source;
        }

        public IEnumerable<EventSource> FindEventSourcesByType(EventSourceType sourceType)
        {
            IEnumerable<EventSource> sources;
            lock (setLock)
            {
                sources = FindEventModulesByType(eventSources, sourceType);
            }
            return sources;
        }

        private bool IsTallySourceIdNotAProtocolType()
        {
            // False for the two types whose setup gives the event one dedicated source
            // (AutomationOutput and UserKey), true for all others.
            return Type != EventType.AutomationOutput && Type != EventType.UserKey;
        }

        private int GetFreeEventSourceRoutingId()
        {
            ushort routingId;
            lock (setLock)
            {
                routingId = GetFreeIndex(eventSources);
            }
            return routingId;
        }

        /// <summary>
        /// Adds the given sources (a new one for each null) while there is room.
        /// </summary>
        /// <returns>The added sources.</returns>
        private EventSource[] ConstructEventSourceList(params EventSource[] sources)
        {
            // Each null entry gets this event's routing id and the next free source routing id,
            // computed before the previous entry is added. So two nulls on an empty list get ids 1
            // and 2. Refused entries are skipped without error, so the result can be shorter than
            // the input. Only TypeChanged is hooked here; status handlers are attached later,
            // outside the lock.
            var added = new List<EventSource>();
            lock (setLock)
            {
                foreach (var source in sources)
                {
                    if (CanAddEventSource())
                    {
                        var newSource = source;
                        if (newSource == null)
                        {
                            newSource = new EventSource(RoutingId, GetFreeEventSourceRoutingId());
                        }
                        eventSources.Add(newSource);
                        newSource.TypeChanged += EventModule_TypeChanged;
                        added.Add(newSource);
                    }
                }
            }
            return added.ToArray();
        }

        /// <summary>
        /// Attaches three handlers per source. IsEnabledChanged goes to the same handler as
        /// SourceStatusIgnoredChanged, so disabling a source removes its cached state and enabling
        /// it re-reads its host status. The status handler is then called once with the host's
        /// current status (false when there is no host) to seed the cache. Null entries are
        /// skipped.
        /// </summary>
        private void ConfigureEventSourceAssignerFunctions(params EventSource[] sources)
        {
            foreach (var source in sources)
            {
                if (source != null)
                {
                    source.StatusChanged += EventSource_StatusChanged;
                    source.SourceStatusIgnoredChanged += EventSource_StatusIgnoredChanged;
                    source.IsEnabledChanged += EventSource_StatusIgnoredChanged;
                    EventSource_StatusChanged(source,
                        BoolValueEventArgs.GetBoolValueEventArgs(source.Host?.CurrentStatusBool ?? false));
                }
            }
            if (sources.Length != 0)
            {
                SendEventSlotData();
            }
        }

        /// <summary>
        /// Adds one source (a new one when null), hooks and seeds it after the lock is released,
        /// and returns it. When twelve sources are already held, the array is empty, nothing is
        /// configured and null is returned.
        /// </summary>
        internal EventSource CreateEventSource(EventSource eventSource = null)
        {
            EventSource[] added;
            lock (setLock)
            {
                added = ConstructEventSourceList(eventSource);
            }
            ConfigureEventSourceAssignerFunctions(added);
            return added.FirstOrDefault();
        }

        /// <summary>
        /// Removes and destroys the sources with the given unique ids.
        /// </summary>
        /// <returns>The unique ids of the removed sources.</returns>
        private int[] RemoveEventSources(params int[] uniqueIds)
        {
            // Each id is looked up by unique id. Unknown ids are skipped, and a repeated id is
            // removed only once because the second lookup finds nothing. TypeChanged is unhooked
            // before the source is destroyed and dropped. cachedSourceState is left alone here;
            // DestroyEventSourcesForUniqueIds clears it after the lock is released.
            var removed = new List<int>();
            lock (setLock)
            {
                foreach (var uniqueId in uniqueIds)
                {
                    var index = FindEventSourceIndexByUniqueId(uniqueId);
                    if (index.HasValue)
                    {
                        var source = GetEventSourceAtIndex(index.Value);
                        if (source != null)
                        {
                            source.TypeChanged -= EventModule_TypeChanged;
                            source.Destroy();
                            eventSources.RemoveAt(index.Value);
                            removed.Add(uniqueId);
                        }
                    }
                }
            }
            return removed.ToArray();
        }

        /// <summary>
        /// For each removed id, drops its cached status and recomputes the event state with no
        /// triggering args, so an Active trigger falls to off and Any or All are re-evaluated over
        /// the remaining sources. Results are copied under the lock and passed on after release,
        /// one update per id.
        /// </summary>
        private void DestroyEventSourcesForUniqueIds(params int[] uniqueIds)
        {
            foreach (var uniqueId in uniqueIds)
            {
                bool stateChanged, tallyChanged, currentParentState, currentFirstState;
                lock (setLock)
                {
                    cachedSourceState.Remove(uniqueId);
                    UpdateParentState(null, out stateChanged, out tallyChanged);
                    currentParentState = parentData;
                    currentFirstState = firstId;
                }
                EventModuleUpdated(stateChanged, tallyChanged, currentParentState, currentFirstState);
            }
            if (uniqueIds.Length != 0)
            {
                SendEventSlotData();
            }
        }

        internal void RemoveEventSource(int uniqueId)
        {
            int[] removed;
            lock (setLock)
            {
                removed = RemoveEventSources(uniqueId);
            }
            DestroyEventSourcesForUniqueIds(removed);
        }

        internal void RemoveAllEventSources()
        {
            int[] removed;
            lock (setLock)
            {
                // The ids are read and removed in one locked section, so no source added
                // concurrently is half-handled; the state follow-up runs after release.
                int[] uniqueIds = eventSources.Select(p => p.UniqueId).ToArray();
                removed = RemoveEventSources(uniqueIds);
            }
            DestroyEventSourcesForUniqueIds(removed);
        }

        private List<EventSourceType> GetEventSourcesType()
        {
            var manager = Singleton<EventManager>.Instance;
            var selectedEvent = manager.SelectedEvent;
            bool isSelected = selectedEvent != null && selectedEvent.UniqueId == UniqueId;
            var selectedSource = manager.SelectedEventSource;
            var selectedType = selectedSource != null ? selectedSource.Type : default(EventSourceType);
            // Starts from every value of the enum, so later enum members are offered without
            // changes here.
            var types = new List<EventSourceType>(Enum.GetValues(typeof(EventSourceType)).Cast<EventSourceType>());
            // UserKey is withheld when the event already has a UserKey source, unless this event
            // is the selected one and the selected source is itself a UserKey. For example, an
            // unselected event holding a UserKey source is offered every type except UserKey and
            // None.
            if (!isSelected || selectedType != EventSourceType.UserKey)
            {
                if (FindEventSourceByType(EventSourceType.UserKey) != null)
                {
                    types.Remove(EventSourceType.UserKey);
                }
            }
            // None is never offered as a choice.
            types.Remove(EventSourceType.None);
            return types;
        }

        #endregion Event Sources

        #region Event Destinations

        /// <summary>
        /// Whether another destination can be added.
        /// </summary>
        public bool CanAddEventDestination()
        {
            bool canAdd;
            lock (setLock)
            {
                // True while fewer than twelve destinations are held. The add helper checks it per
                // item.
                canAdd = destinations.Count < MaxEventDestinations;
            }
            return canAdd;
        }

        /// <summary>
        /// Gets the number of destinations.
        /// </summary>
        public int EventDestinationCount()
        {
            int count;
            lock (setLock)
            {
                count = destinations.Count;
            }
            return count;
        }

        /// <summary>
        /// Gets a copy of the destinations.
        /// </summary>
        public List<EventDestination> GetEventDestinationsCopy()
        {
            List<EventDestination> copy;
            lock (setLock)
            {
                copy = destinations.ToList();
            }
            return copy;
        }

        public EventDestination GetEventDestinationAtIndex(int index)
        {
            EventDestination destination;
            lock (setLock)
            {
                destination = GetEventModuleByIndex(destinations, index);
            }
            return destination;
        }

        public int? FindEventDestinationIndexByRoutingId(int routingId)
        {
            int? index;
            lock (setLock)
            {
                index = GetIndexByRoutingId(destinations, routingId);
            }
            return index;
        }

        public int? FindEventDestinationIndexByUniqueId(int uniqueId)
        {
            int? index;
            lock (setLock)
            {
                index = GetIndexByUniqueId(destinations, uniqueId);
            }
            return index;
        }

        public EventDestination FindEventDestinationByRoutingId(int routingId)
        {
            EventDestination destination;
            lock (setLock)
            {
                destination = FindEventModuleByRoutingId(destinations, routingId);
            }
            return destination;
        }

        public EventDestination FindEventDestinationByUniqueId(int routingId)
        {
            EventDestination destination;
            lock (setLock)
            {
                destination = FindEventModuleByUniqueId(destinations, routingId);
            }
            return destination;
        }

        public EventDestination FindEventDestinationByType(EventDestinationType destinationType)
        {
            EventDestination destination;
            lock (setLock)
            {
                destination = FindEventModuleByType(destinations, destinationType);
            }
            return destination;
        }

        public IEnumerable<EventDestination> FindEventDestinationsByType(EventDestinationType destinationType)
        {
            IEnumerable<EventDestination> found;
            lock (setLock)
            {
                found = FindEventModulesByType(destinations, destinationType);
            }
            return found;
        }

        private bool IsTallyInNotAProtocolType()
        {
            // False for AutomationInput and ConsoleFunction, the types that SetEventType gives a
            // single dedicated destination; true for all others.
            return Type != EventType.AutomationInput && Type != EventType.ConsoleFunction;
        }

        private int GetFreeEventDestinationRoutingId()
        {
            ushort routingId;
            lock (setLock)
            {
                routingId = GetFreeIndex(destinations);
            }
            return routingId;
        }

        /// <summary>
        /// Adds the given destinations (a new one for each null) while there is room.
        /// </summary>
        /// <returns>The added destinations.</returns>
        private EventDestination[] NewEventDestination(params EventDestination[] newDestinations)
        {
            // Mirrors the source add helper. New destinations get this event's routing id and the
            // next free destination routing id, which is counted over the destination list only,
            // apart from source routing ids.
            var added = new List<EventDestination>();
            lock (setLock)
            {
                foreach (var destination in newDestinations)
                {
                    if (CanAddEventDestination())
                    {
                        var newDestination = destination;
                        if (newDestination == null)
                        {
                            newDestination = new EventDestination(RoutingId, GetFreeEventDestinationRoutingId());
                        }
                        destinations.Add(newDestination);
                        newDestination.TypeChanged += EventModule_TypeChanged;
                        added.Add(newDestination);
                    }
                }
            }
            return added.ToArray();
        }

        /// <summary>
        /// Destinations need no status hooks, so setup only resends slot data when something was
        /// added.
        /// </summary>
        private void SetUpEventDestinations(params EventDestination[] newDestinations)
        {
            if (newDestinations.Length != 0)
            {
                SendEventSlotData();
            }
        }

        internal EventDestination AddEventDestination(EventDestination eventDestination = null)
        {
            EventDestination[] added;
            lock (setLock)
            {
                added = NewEventDestination(eventDestination);
            }
            SetUpEventDestinations(added);
            return added.FirstOrDefault();
        }

        /// <summary>
        /// Removes and destroys the destinations with the given unique ids.
        /// </summary>
        /// <returns>The unique ids of the removed destinations.</returns>
        private int[] RemoveEventDestinations(params int[] uniqueIds)
        {
            // Same lookup, destroy and remove sequence as for sources, with TypeChanged unhooked
            // first. Unknown and repeated ids are skipped.
            var removed = new List<int>();
            lock (setLock)
            {
                foreach (var uniqueId in uniqueIds)
                {
                    var index = FindEventDestinationIndexByUniqueId(uniqueId);
                    if (index.HasValue)
                    {
                        var destination = GetEventDestinationAtIndex(index.Value);
                        if (destination != null)
                        {
                            destination.TypeChanged -= EventModule_TypeChanged;
                            destination.Destroy();
                            destinations.RemoveAt(index.Value);
                            removed.Add(uniqueId);
                        }
                    }
                }
            }
            return removed.ToArray();
        }

        private void DestroyEventDestinationsForUniqueIds(params int[] uniqueIds)
        {
            // Destinations keep no cached state, so the follow-up is only a slot data refresh,
            // skipped for an empty array.
            if (uniqueIds.Length != 0)
            {
                SendEventSlotData();
            }
        }

        internal void RemoveEventDestination(int uniqueId)
        {
            int[] removed;
            lock (setLock)
            {
                removed = RemoveEventDestinations(uniqueId);
            }
            DestroyEventDestinationsForUniqueIds(removed);
        }

        internal void RemoveAllEventDestinations()
        {
            int[] removed;
            lock (setLock)
            {
                int[] uniqueIds = destinations.Select(p => p.UniqueId).ToArray();
                removed = RemoveEventDestinations(uniqueIds);
            }
            DestroyEventDestinationsForUniqueIds(removed);
        }

        /// <summary>
        /// UserKeyTally (no longer used) and None are never offered as destination choices.
        /// </summary>
        private List<EventDestinationType> GetEventDestinationType()
        {
            var types = new List<EventDestinationType>(
                Enum.GetValues(typeof(EventDestinationType)).Cast<EventDestinationType>());
            types.Remove(EventDestinationType.UserKeyTally);
            types.Remove(EventDestinationType.None);
            return types;
        }

        #endregion Event Destinations

        #region State Handling

        /// <summary>
        /// Works out the state of this event from the cached source states.
        /// </summary>
        /// <param name="args">The status of the changed source.</param>
        /// <param name="stateChanged">Whether the event state changed.</param>
        /// <param name="tallyChanged">Whether the tally state changed.</param>
        private void UpdateParentState(BoolValueEventArgs args, out bool stateChanged, out bool tallyChanged)
        {
            // Recomputes parentData from the trigger rule. Active takes the value of the
            // triggering source and goes false when args is null, as on a removal or an ignored
            // source. All and Any fold every cached value: for a cache {3: true, 7: false}, Any
            // gives true and All false. On an empty cache, Any gives false and All gives true, as
            // LINQ defines them.
            stateChanged = false;
            tallyChanged = false;
            lock (setLock)
            {
                bool newState = false;
                switch (TriggerType)
                {
                    // Trigger values not listed leave newState false.
                    case EventTriggerType.Active:
                        if (args != null)
                        {
                            newState = args.BoolValue;
                        }
                        break;
                    case EventTriggerType.All:
                        newState = cachedSourceState.Values.All(p => p);
                        break;
                    case EventTriggerType.Any:
                        newState = cachedSourceState.Values.Any(p => p);
                        break;
                }

                // Only a real change reports stateChanged. Without a dedicated tally source, the
                // tally copies the new state and reports its own change as well.
                if (newState != parentData)
                {
                    if (EventTallySourceId == Int32.MinValue)
                    {
                        firstId = newState;
                        tallyChanged = true;
                    }
                    parentData = newState;
                    stateChanged = true;
                }
            }
        }

        /// <summary>
        /// Reports from disabled sources, from non-bool args and from sources without an
        /// EventSourceHost are not cached. An ignored host's status stays out of the cache and the
        /// event state, yet it can still move the tally when that source is the dedicated tally
        /// source.
        /// </summary>
        private void EventSource_StatusChanged(object sender, EventArgs e)
        {
            bool stateChanged = false;
            bool tallyChanged = false;
            bool currentParentState, currentFirstState;
            lock (setLock)
            {
                // The Begin and End calls to the manager bracket the whole update, and both are
                // made while the lock is held.
                Singleton<EventManager>.Instance.BeginSourceStatusChange();
                var source = sender as EventSource;
                if (source != null)
                {
                    var args = e as BoolValueEventArgs;
                    if (args != null && source.IsEnabled)
                    {
                        var host = source.Host as EventSourceHost;
                        if (host != null)
                        {
                            if (!host.SourceStatusIsIgnored)
                            {
                                // The indexer adds or overwrites, so repeated reports from one
                                // source keep a single entry.
                                cachedSourceState[source.UniqueId] = args.BoolValue;
                                UpdateParentState(args, out stateChanged, out tallyChanged);
                            }

                            // This check is independent of the trigger rule: the tally copies this
                            // source's value directly. For example, tally source 7 reporting true
                            // while firstId is false sets firstId to true and flags a tally
                            // change.
                            if (source.UniqueId == EventTallySourceId && firstId != args.BoolValue)
                            {
                                firstId = args.BoolValue;
                                tallyChanged = true;
                            }
                        }
                        else
                        {
                            TraceEvent(TraceEventType.Error, 0,
                                string.Format("Source status changed for source without a source host. Current Source {0}",
                                    source.UniqueId));
                        }
                    }
                }
                // Values are copied before release so EventModuleUpdated sees the state this
                // update produced.
                currentParentState = parentData;
                currentFirstState = firstId;
                Singleton<EventManager>.Instance.EndSourceStatusChange(false);
            }
            EventModuleUpdated(stateChanged, tallyChanged, currentParentState, currentFirstState);
        }

        /// <summary>
        /// Handles a change to a source's ignored flag or enabled flag. Ignored or disabled sources
        /// are removed from the cache and the state is recomputed with null args. Otherwise the
        /// host's current status is cached again and used as the triggering value. This path does
        /// not touch the dedicated tally.
        /// </summary>
        private void EventSource_StatusIgnoredChanged(object sender, EventArgs e)
        {
            bool stateChanged = false;
            bool tallyChanged = false;
            bool currentParentState, currentFirstState;
            lock (setLock)
            {
                var source = sender as EventSource;
                var host = source?.Host as EventSourceHost;
                if (host == null)
                {
                    TraceEvent(TraceEventType.Error, 0,
                        "Source status ignored changed but not for an event source or source host");
                }
                else if (host.SourceStatusIsIgnored || !source.IsEnabled)
                {
                    cachedSourceState.Remove(source.UniqueId);
                    UpdateParentState(null, out stateChanged, out tallyChanged);
                }
                else
                {
                    // CurrentStatus has to be a BoolValueEventArgs; any other value is logged and
                    // leaves the cache untouched.
                    var status = host.CurrentStatus as BoolValueEventArgs;
                    if (status != null)
                    {
                        cachedSourceState[source.UniqueId] = status.BoolValue;
                        UpdateParentState(status, out stateChanged, out tallyChanged);
                    }
                    else
                    {
                        TraceEvent(TraceEventType.Error, 0,
                            string.Format("Source status ignored changed but source host CurrentStatus is the correct type. Current Source {0}",
                                source.UniqueId));
                    }
                }
                currentParentState = parentData;
                currentFirstState = firstId;
            }
            EventModuleUpdated(stateChanged, tallyChanged, currentParentState, currentFirstState);
        }

        /// <summary>
        /// A type change can alter routability, so slot data is resent. Only sources are compared
        /// with the tally id. If the changed source is the dedicated tally source, the tally falls
        /// back to following the event state, and firstId keeps its last value until the next event
        /// state change.
        /// </summary>
        private void EventModule_TypeChanged(object sender, EventArgs e)
        {
            SendEventSlotData();
            var source = sender as EventSource;
            if (source != null && EventTallySourceId == source.UniqueId)
            {
                EventTallySourceId = Int32.MinValue;
            }
        }

        #endregion State Handling

        #region Memento

        /// <summary>
        /// The persisted state of an event.
        /// </summary>
        [ProtoContract]
        public class EventMemento : ProjectMemento
        {
            /// <summary>
            /// Protobuf field numbers identify each stored value, so they must stay unique and
            /// unchanged for saved projects to load.
            /// </summary>
            [ProtoMember(1)]
            private readonly int uniqueId;

            [ProtoMember(2)]
            private readonly int routingId;

            [ProtoMember(3)]
            private readonly string name;

            [ProtoMember(4)]
            private readonly EventType type;

            [ProtoMember(5)]
            private readonly List<EventSource.EventSourceMemento> sources;

            [ProtoMember(6)]
            private readonly List<EventDestination.EventDestinationMemento> destinations;

            [ProtoMember(7)]
            private readonly EventTriggerType triggerType;

            /// <summary>
            /// The initializer gives Int32.MinValue, meaning no tally source, when the stored data
            /// has no value for field 8.
            /// </summary>
            [ProtoMember(8)]
            private readonly int eventTallySourceId = Int32.MinValue;

            /// <summary>
            /// IsRequired makes the value always written. Without it, a false would be skipped as
            /// the default, and on load the initializer would turn it back to true.
            /// </summary>
            [ProtoMember(9, IsRequired = true)]
            private readonly bool isEnabled = true;

            /// <summary>
            /// Used by the serializer. Field initializers run here, so the MinValue and true
            /// defaults apply before stored fields are read, and the lists stay null until data
            /// fills them.
            /// </summary>
            public EventMemento()
            {
            }

            /// <summary>
            /// Builds the per-module mementos immediately from the given sources and destinations,
            /// so the memento keeps saved state rather than the live modules.
            /// </summary>
            public EventMemento(int uniqueId, int routingId, string name, EventType type, EventTriggerType triggerType,
                bool isEnabled, IEnumerable<EventSource> sources, IEnumerable<EventDestination> destinations,
                int eventTallySourceId)
            {
                this.sources = new List<EventSource.EventSourceMemento>();
                foreach (var source in sources)
                {
                    this.sources.Add(source.CreateMemento());
                }
                this.destinations = new List<EventDestination.EventDestinationMemento>();
                foreach (var destination in destinations)
                {
                    this.destinations.Add(destination.CreateMemento());
                }
                this.uniqueId = uniqueId;
                this.routingId = routingId;
                this.name = name;
                this.type = type;
                this.triggerType = triggerType;
                this.isEnabled = isEnabled;
                this.eventTallySourceId = eventTallySourceId;
            }

            public int UniqueId => uniqueId;

            public int RoutingId => routingId;

            public string Name => name;

            public EventType Type => type;

            public EventTriggerType TriggerType => triggerType;

            /// <summary>
            /// Can be null for a memento with no stored sources; the Event constructor checks for
            /// that, and likewise for Destinations.
            /// </summary>
            public List<EventSource.EventSourceMemento> Sources => sources;

            public List<EventDestination.EventDestinationMemento> Destinations => destinations;

            public int EventTallySourceId => eventTallySourceId;

            public bool IsEnabled => isEnabled;
        }

        #endregion Memento
    }
}
