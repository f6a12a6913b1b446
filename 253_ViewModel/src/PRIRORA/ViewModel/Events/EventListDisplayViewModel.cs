/*
 * Mirrors an incoming EventListValueEventArgs as an ordered list of Event view models, reusing
 * existing entries by UniqueId instead of rebuilding them. HandleDisplay optionally traces the
 * list and then calls UpdateFromEventArgs. That method first moves or creates entries so that
 * their positions match the incoming order, then removes and disposes any surplus at the tail. It
 * then loads and updates each entry, raising EventEnabledStateChanged for each whose IsEnabled
 * value flipped. Callers see only the read-only EventList wrapper, while all changes go through
 * the backing collection under one reentrant lock. The command methods send messages by event id
 * through EventAssignerControl and do nothing when it is null.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.AssignerLib;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Events
{
    public class EventListDisplayViewModel : AssignerControlViewModel
    {
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("EventManagerVM.EventListDisplayViewModel", System.Diagnostics.SourceLevels.Warning);

        /// <summary>
        /// Passed to every Event this list creates; when the constructor gets null, a fixed default
        /// is used.
        /// </summary>
        private readonly string _assignerControlSuffix;
        private readonly object _syncObject = new object();
        /// <summary>
        /// The only collection that is ever modified; _eventList wraps it so that its change
        /// notifications reach the UI while outside callers cannot edit it.
        /// </summary>
        private readonly ObservableCollection<Event> _backingEventList = new ObservableCollection<Event>();
        private readonly ReadOnlyObservableCollection<Event> _eventList;

        public EventListDisplayViewModel(string assignerControlSuffix = null)
        {
            _assignerControlSuffix = assignerControlSuffix ?? "_ELVDM";
            _eventList = new ReadOnlyObservableCollection<Event>(_backingEventList);
        }

        public ReadOnlyObservableCollection<Event> EventList
        {
            get { return _eventList; }
        }

        /// <summary>
        /// Linear search by UniqueId; returns the index of the first match, or null when no entry
        /// has that id.
        /// </summary>
        private int? LocateMatchingEvent(int uniqueId)
        {
            int? foundIndex = null;
            lock (_syncObject)
            {
                for (var i = 0; i < EventList.Count; i++)
                {
                    if (EventList[i].UniqueId == uniqueId)
                    {
                        foundIndex = i;
                        break;
                    }
                }
            }
            return foundIndex;
        }

        /// <summary>
        /// Makes the entry for uniqueId sit at newIndex, either by inserting a new Event or by
        /// moving the existing one. Insert at newIndex is valid because the caller has already
        /// filled positions 0 to newIndex-1, so Count is at least newIndex.
        /// </summary>
        private Event LocateOrCreateEvent(int? existingIndex, int newIndex, int uniqueId, int routingId)
        {
            Event locatedEvent;
            lock (_syncObject)
            {
                if (existingIndex == null)
                {
                    // We don't have an existing event with this ID. Create one and plop it in the list.
                    locatedEvent = new Event(uniqueId, routingId, _assignerControlSuffix);
                    _backingEventList.Insert(newIndex, locatedEvent);
                }
                else
                {
                    // We already have an event with this ID.
                    if (existingIndex.Value == newIndex)
                    {
                        // The existing index is correct; no need to move it around.
                        locatedEvent = EventList[existingIndex.Value];
                    }
                    else
                    {
                        // The Event exists but the Index needs to change.
                        locatedEvent = EventList[existingIndex.Value];
                        // Removing before inserting keeps the list free of a second reference to
                        // the same Event.
                        _backingEventList.RemoveAt(existingIndex.Value);
                        _backingEventList.Insert(newIndex, locatedEvent);
                    }
                }
            }
            return locatedEvent;
        }

        /// <summary>
        /// Two passes. First each incoming item is positioned; then the tail is trimmed and every
        /// entry is updated. Example: list [A(1), B(2), C(3)] and incoming ids [3, 1]. At i=0, id 3
        /// is found at 2 and moved to 0, giving [C, A, B]. At i=1, id 1 is already at 1. The trim
        /// then removes and disposes B, leaving [C, A].
        /// </summary>
        public void UpdateFromEventArgs(EventListValueEventArgs mngArgs)
        {
            if (mngArgs == null)
            {
                return;
            }

            var eventArgsList = mngArgs.EventList;

            var reconstructedList = new System.Collections.Generic.List<Tuple<Event, EventValueEventArgs>>();
            for (var i = 0; i < eventArgsList.Count; i++)
            {
                var args = eventArgsList[i];
                
                // LocateMatchingEvent and LocateOrCreateEvent each take the lock, which the caller
                // from HandleDisplay already holds; reentrancy makes that work.
                var loc = LocateMatchingEvent(args.UniqueId);

                var eEvent = LocateOrCreateEvent(loc, i, args.UniqueId, args.RoutingId);

                reconstructedList.Add(new Tuple<Event, EventValueEventArgs>(eEvent, args));
            }

            lock (_syncObject)
            {
                // Entries past the incoming count were not matched by any incoming id, so they are
                // removed from the end and disposed; an empty incoming list clears and disposes
                // everything.
                while (EventList.Count > eventArgsList.Count)
                {
                    var removeEvent = _backingEventList[eventArgsList.Count];
                    _backingEventList.RemoveAt(eventArgsList.Count);
                    removeEvent?.Dispose();
                }

                foreach (var tuple in reconstructedList)
                {
                    var storedEvent = tuple.Item1;
                    var recEvent = tuple.Item2;
                    if (storedEvent == null)
                    {
                        continue;
                    }
                    storedEvent.Load();
                    // Read before UpdateFromEventArgs so that the comparison uses the value held
                    // before this update.
                    var enabledChanged = (storedEvent.IsEnabled != recEvent.IsEnabled);
                    storedEvent.UpdateFromEventArgs(recEvent);

                    if (enabledChanged)
                    {
                        // Handlers run inside the lock, after this entry has been updated but
                        // possibly before later entries have been.
                        OnEventEnabledStateChanged(recEvent.UniqueId);
                    }
                }
            }
        }

        public Event EventWithUniqueId(int uniqueId)
        {
            // Returns the first entry with this UniqueId, or null when none matches; it reads the
            // list without taking the lock.
            return EventList?.FirstOrDefault(ev => ev.UniqueId == uniqueId);
        }

        public EventSource EventSourceWithUniqueIds(int eventUniqueId, int sourceUniqueId)
        {
            // Null when either the event or the source is missing, so callers need no separate
            // existence check.
            return EventWithUniqueId(eventUniqueId)?.Sources?.FirstOrDefault(source => source.UniqueId == sourceUniqueId);
        }

        public EventDestination EventDestinationWithUniqueIds(int eventUniqueId, int destinationUniqueId)
        {
            return EventWithUniqueId(eventUniqueId)?.Destinations?.FirstOrDefault(destination => destination.UniqueId == destinationUniqueId);
        }

        /// <summary>
        /// These commands address events by id alone and do not check the local list, so ids
        /// unknown here are still sent.
        /// </summary>
        public void SetSelectedEvent(int eventId)
        {
            EventAssignerControl?.Send(new SelectEventValueEventArgs(eventId));
        }

        public void DeleteEvent(int eventId)
        {
            EventAssignerControl?.Send(new DeleteEventValueEventArgs(eventId));
        }

        public void DuplicateEvent(int eventId)
        {
            EventAssignerControl?.Send(new DuplicateEventValueEventArgs(eventId));
        }

        public void SetEventEnabled(int eventId, bool enabled)
        {
            EventAssignerControl?.Send(new SetEventEnabledValueEventArgs(eventId, enabled));
        }

        public void SetSelectedEventSource(int eventUid, int sourceUid)
        {
            EventAssignerControl?.Send(new SelectEventSourceValueEventArgs(eventUid, sourceUid));
        }

        public void SetSelectedEventDestination(int eventUid, int destinationUid)
        {
            EventAssignerControl?.Send(new SelectEventDestinationValueEventArgs(eventUid, destinationUid));
        }

        public event EventHandler<IntValueEventArgs> EventEnabledStateChanged;

        private void OnEventEnabledStateChanged(int uniqueId)
        {
            EventEnabledStateChanged?.Invoke(this, new IntValueEventArgs(uniqueId));
        }

        /// <summary>
        /// Unlike the single-event view model, any argument that is not an EventListValueEventArgs
        /// is ignored here and the list stays as it is.
        /// </summary>
        protected override void HandleDisplay(ValueEventArgs e)
        {
            lock (_syncObject)
            {
                var eEventListValueEventArgs = e as EventListValueEventArgs;
                if (eEventListValueEventArgs != null)
                {
                    // The dump of every event, source and destination runs only at Verbose level;
                    // the trace source is created at Warning.
                    if (Trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
                    {
                        Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                            "EventManager received event list:");
                        foreach (var eventArgs in eEventListValueEventArgs.EventList)
                        {
                            if (eventArgs != null)
                            {
                                var eEventValueEventArgs = eventArgs;
                                Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Event {0}: {1}",
                                    eEventValueEventArgs.RoutingId, eEventValueEventArgs.Name);
                                foreach (var sourceArgs in eEventValueEventArgs.Sources)
                                {
                                    var settings = sourceArgs?.Settings;
                                    if (settings != null)
                                    {
                                        Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                                            "Event {0} Source {1}: {2}", settings.EventRoutingId,
                                            settings.ModuleRoutingId, "sourceArgs");
                                    }
                                }
                                foreach (var destinationArgs in eEventValueEventArgs.Destinations)
                                {
                                    var settings = destinationArgs?.Settings;
                                    if (settings != null)
                                    {
                                        Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                                            "Event {0} Destination {1}: {2}", settings.EventRoutingId,
                                            settings.ModuleRoutingId, "destinationArgs");
                                    }
                                }
                            }
                        }
                    }

                    // Called while holding the lock, so the reorder, trim and update steps cannot
                    // interleave with PurgeList.
                    UpdateFromEventArgs(eEventListValueEventArgs);
                }
            }
        }

        /// <summary>
        /// Disposes every entry before clearing, so no Event outlives its removal;
        /// EventEnabledStateChanged is not raised.
        /// </summary>
        public void PurgeList()
        {
            lock (_syncObject)
            {
                foreach (var eevent in _backingEventList)
                {
                    eevent.Dispose();
                }
                _backingEventList.Clear();
            }
        }
    }
}
