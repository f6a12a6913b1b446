/*
 * Keeps one Event view model in step with the EventValueEventArgs passed to HandleDisplay, and
 * turns edits made on it into request messages sent through EventAssignerControl. Each request
 * carries the current Event.UniqueId and is dropped when there is no EventAssignerControl or no
 * Event. The Set methods never change Event themselves: the shown code changes Event only in
 * HandleDisplay and PurgeEvent. HandleDisplay either replaces the Event and raises EventChanged,
 * or updates it in place and raises EventUpdated. Those steps and the property setter share one
 * lock, so a replacement is never seen half done.
 */
using System;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.AssignerLib;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Events
{
    public class EventDisplayViewModel : AssignerControlViewModel
    {
        /// <summary>
        /// Created at Warning level, so the Verbose dump in HandleDisplay is skipped unless the
        /// switch is raised elsewhere.
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("EventManagerVM.EventDisplayViewModel", System.Diagnostics.SourceLevels.Warning);

        private Event _event;
        /// <summary>
        /// Guards _event and the dispose, rebuild and notify sequence in HandleDisplay and
        /// PurgeEvent; C# locks are reentrant, so the setter may lock again inside those methods.
        /// </summary>
        private readonly object _syncObject = new object();

        public EventDisplayViewModel()
        {

        }

        #region Event

        public Event Event
        {
            get { return _event; }
            // PropertyChanged is raised on every set, even when the same instance or null is set
            // again, and its handlers run while the lock is held.
            set
            {
                lock (_syncObject)
                {
                    _event = value;
                    OnPropertyChanged("Event");
                }
            }
        }

        #endregion

        public void SetEventEnabled(bool enabled)
        {
            if (EventAssignerControl != null && Event != null)
            {
                // True only when the request differs from the current state; for example,
                // IsEnabled true and enabled true sends nothing.
                var temp = enabled != Event.IsEnabled;
                if (temp)
                {
                    EventAssignerControl.Send(new SetEventEnabledValueEventArgs(Event.UniqueId, enabled));
                }
            }
        }

        public void SetEventName(string name)
        {
            if (EventAssignerControl != null && Event != null)
            {
                // Ordinal, case-sensitive comparison, so "Cam" and "cam" count as different and
                // are sent; two null names compare equal and send nothing.
                if (string.CompareOrdinal(name, Event.Name) != 0)
                {
                    EventAssignerControl.Send(new SetEventNameValueEventArgs(Event.UniqueId, name));
                }
            }
        }

        public void SetEventType(EventType type)
        {
            if (EventAssignerControl != null && Event != null)
            {
                if (type != Event.Type)
                {
                    EventAssignerControl.Send(new SetEventTypeValueEventArgs(Event.UniqueId, type));
                }
            }
        }

        public void SetEventTriggerType(EventTriggerType triggerType)
        {
            if (EventAssignerControl != null && Event != null)
            {
                if (triggerType != Event.TriggerType)
                {
                    EventAssignerControl.Send(new SetEventTriggerTypeValueEventArgs(Event.UniqueId, triggerType));
                }
            }
        }

        /// <summary>
        /// The add, delete and select methods below send without comparing against the current
        /// Event, so repeated calls send repeated messages.
        /// </summary>
        public void AddEventSource()
        {
            if (EventAssignerControl != null && Event != null)
            {
                EventAssignerControl.Send(new AddEventSourceValueEventArgs(Event.UniqueId));
            }
        }

        public void SetEventSourceType(int destinationUid, EventSourceType newType)
        {
            if (EventAssignerControl != null && Event != null)
            {
                EventAssignerControl.Send(new SetEventSourceTypeValueEventArgs(Event.UniqueId, destinationUid, newType));
            }
        }

        public void DeleteEventSource(int sourceUid)
        {
            if (EventAssignerControl != null && Event != null)
            {
                EventAssignerControl.Send(new DeleteEventSourceValueEventArgs(Event.UniqueId, sourceUid));
            }
        }

        public void AddEventDestination()
        {
            if (EventAssignerControl != null && Event != null)
            {
                EventAssignerControl.Send(new AddEventDestinationValueEventArgs(Event.UniqueId));
            }
        }

        public void SetEventDestinationType(int destinationUid, EventDestinationType newType)
        {
            if (EventAssignerControl != null && Event != null)
            {
                EventAssignerControl.Send(new SetEventDestinationTypeValueEventArgs(Event.UniqueId, destinationUid, newType));
            }
        }

        public void DeleteEventDestination(int destinationUid)
        {
            if (EventAssignerControl != null && Event != null)
            {
                EventAssignerControl.Send(new DeleteEventDestinationValueEventArgs(Event.UniqueId, destinationUid));
            }
        }

        public void SetSelectedEventSource(int sourceUid)
        {
            if (EventAssignerControl != null && Event != null)
            {
                EventAssignerControl.Send(new SelectEventSourceValueEventArgs(Event.UniqueId, sourceUid));
            }
        }

        public void SetSelectedEventDestination(int destinationUid)
        {
            if (EventAssignerControl != null && Event != null)
            {
                EventAssignerControl.Send(new SelectEventDestinationValueEventArgs(Event.UniqueId, destinationUid));
            }
        }

        public void SetEventTallySourceId(int eventTallySourceId)
        {
            if (EventAssignerControl != null && Event != null)
            {
                // Like the other setters, this sends only when the requested id differs from the
                // one the current Event holds.
                if (Event.EventTallySourceId != eventTallySourceId)
                {
                    EventAssignerControl.Send(new SetEventTallySourceIdValueEventArgs(Event.UniqueId, eventTallySourceId));
                }
            }
        }

        #region EventUpdated Event

        public event EventHandler EventUpdated;

        /// <summary>
        /// Raised when the same Event is refreshed in place; EventChanged below is raised when the
        /// Event instance is replaced or cleared.
        /// </summary>
        private void OnEventUpdated()
        {
            EventUpdated?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region EventChanged Event

        public event EventHandler EventChanged;

        private void OnEventChanged()
        {
            EventChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Replaces the Event when the incoming UniqueId differs, updates it in place when it
        /// matches, and clears it for any other argument type, all under the lock.
        /// </summary>
        protected override void HandleDisplay(ValueEventArgs e)
        {
            lock (_syncObject)
            {
                var eEventValueEventArgs = e as EventValueEventArgs;
                if (eEventValueEventArgs != null)
                {
                    // The whole trace dump, including both loops, runs only at Verbose level, so
                    // normal operation skips it.
                    if (Trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
                    {
                        Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "EventManager received event:");
                        Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Event {0}: {1}",
                            eEventValueEventArgs.RoutingId, eEventValueEventArgs.Name);
                        foreach (var sourceArgs in eEventValueEventArgs.Sources)
                        {
                            var settings = sourceArgs?.Settings;
                            if (settings != null)
                            {
                                Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Event {0} Source {1}: {2}",
                                    settings.EventRoutingId, settings.ModuleRoutingId, "sourceArgs");
                            }
                        }
                        foreach (var destinationArgs in eEventValueEventArgs.Destinations)
                        {
                            var settings = destinationArgs?.Settings;
                            if (settings != null)
                            {
                                Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Event {0} Destination {1}: {2}",
                                    settings.EventRoutingId, settings.ModuleRoutingId, "destinationArgs");
                            }
                        }
                    }

                    // Example: current UniqueId 5 and incoming 5 take the update branch; incoming
                    // 7, or no current Event, builds a new one.
                    if (Event == null || Event.UniqueId != eEventValueEventArgs.UniqueId)
                    {
                        // The old Event is disposed before the new one is built, so at most one of
                        // them is live at a time.
                        Event?.Dispose();

                        var newEvent = new Event(eEventValueEventArgs.UniqueId, eEventValueEventArgs.RoutingId, "_EDVM");
                        // Data is applied and Load is called before the Event is assigned, so
                        // PropertyChanged and EventChanged subscribers only ever see a loaded
                        // Event.
                        newEvent.UpdateFromEventArgs(eEventValueEventArgs);
                        // When all child viewmodels have been created, initialise the ViewModel.
                        newEvent.Load();
                        Event = newEvent;

                        // Raised after the assignment so that handlers reading Event get the new
                        // instance.
                        OnEventChanged();
                    }
                    else
                    {
                        Event.UpdateFromEventArgs(eEventValueEventArgs);

                        OnEventUpdated();
                    }
                }
                else
                {
                    // Any argument that is not an EventValueEventArgs, null included, since "as"
                    // then yields null, empties the view and reports it as a change.
                    Event?.Dispose();
                    Event = null;

                    OnEventChanged();
                }
            }
        }

        /// <summary>
        /// Disposes and clears the Event without raising EventChanged; only the PropertyChanged
        /// from the Event setter goes out.
        /// </summary>
        public void PurgeEvent()
        {
            lock (_syncObject)
            {
                Event?.Dispose();
                Event = null;
            }
        }
    }
}
