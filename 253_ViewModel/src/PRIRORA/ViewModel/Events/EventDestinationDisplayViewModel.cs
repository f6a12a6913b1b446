/*
 * Shows one event destination in an assigner control and keeps it in step with incoming display
 * values. HandleDisplay picks or creates the destination for a value's unique id from a dictionary
 * supplied by the caller, updates it, and swaps it in as EventDestination, disposing the one it
 * replaces. The property setter moves the SettingsChanged subscription to the new destination and
 * raises EventDestinationChanged and EventDestinationSettingsChanged. Listeners therefore hear
 * both of a new destination and of later settings changes. Configure and Test forward requests
 * through EventAssignerControl when it is present.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Events
{
    public class EventDestinationDisplayViewModel : AssignerControlViewModel
    {
        public event EventHandler EventDestinationChanged;
        public event EventHandler EventDestinationSettingsChanged;

        /// <summary>
        /// Setting the same reference does nothing. Otherwise the handler is detached from the old
        /// destination before it is attached to the new one, so only the current destination's
        /// settings changes are forwarded. Both events are raised even when the new value is null.
        /// </summary>
        public EventDestination EventDestination
        {
            get => m_eventDestination;
            set
            {
                if (value != m_eventDestination)
                {
                    if (m_eventDestination != null)
                    {
                        m_eventDestination.SettingsChanged -= OnDestinationSettingsChanged;
                    }

                    m_eventDestination = value;

                    if (m_eventDestination != null)
                    {
                        m_eventDestination.SettingsChanged += OnDestinationSettingsChanged;
                    }

                    RaiseEventDestinationChanged();

                    RaiseEventDestinationSettingsChanged();

                    OnPropertyChanged(nameof(EventDestination));
                }
            }
        }

        private void OnDestinationSettingsChanged(object sender, EventArgs e)
        {
            RaiseEventDestinationSettingsChanged();
        }

        /// <summary>
        /// The dictionary is shared with the caller and changed by HandleDisplay, which adds new
        /// destinations and removes replaced ones.
        /// </summary>
        public EventDestinationDisplayViewModel(
            Dictionary<int, EventDestination> destinationsByUniqueId)
        {
            m_destinationsByUniqueId = destinationsByUniqueId;
        }

        private void RaiseEventDestinationChanged()
        {
            var handler = EventDestinationChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseEventDestinationSettingsChanged()
        {
            var handler = EventDestinationSettingsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void Configure(ConfigureEventDestinationValueEventArgs e)
        {
            EventAssignerControl?.Send(e);
        }

        public void Test(TestEventDestinationValueEventArgs e)
        {
            EventAssignerControl?.Send(e);
        }

        /// <summary>
        /// Does nothing when there is no destination or when its Settings is not an
        /// EventDestinationSettings.
        /// </summary>
        public void SetEventDestinationDisabled(bool eventSourceDisabled)
        {
            if (EventDestination == null)
            {
                return;
            }

            (EventDestination.Settings as EventDestinationSettings)?.SendNewSettingsAfterDisabledChanged(
                eventSourceDisabled);
        }

        /// <summary>
        /// Any value that is not a destination value disposes the current destination and clears
        /// it.
        /// </summary>
        protected override void HandleDisplay(ValueEventArgs e)
        {
            if (e is EventDestinationValueEventArgs eventDestinationArgs)
            {
                if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0,
                        $"EventManager received event destination:");
                    var destinationSettingsArgs = eventDestinationArgs.Settings;
                    if (destinationSettingsArgs != null)
                    {
                        s_trace.TraceEvent(TraceEventType.Verbose, 0,
                            "Event {0} Destination {1}: {2}",
                            destinationSettingsArgs.EventRoutingId,
                            destinationSettingsArgs.ModuleRoutingId,
                            nameof(destinationSettingsArgs));
                    }
                }

                var uniqueId = eventDestinationArgs.UniqueId;
                // A missing destination or a different id means switching objects; the same id
                // updates the current object in place.
                if (EventDestination == null || EventDestination.UniqueId != uniqueId)
                {
                    EventDestination eventDestination;
                    if (!m_destinationsByUniqueId.TryGetValue(uniqueId, out eventDestination))
                    {
                        eventDestination = new EventDestination(uniqueId);
                        m_destinationsByUniqueId[uniqueId] = eventDestination;
                    }

                    // The new object is updated before it replaces the old one, so the change
                    // events raised by the setter already see its settings. This branch runs only
                    // when the ids differ, so removing the old id never drops the entry just
                    // added.
                    eventDestination.UpdateFromEventArgs(eventDestinationArgs);
                    // The old destination is disposed and removed from the dictionary, so
                    // a later value for that id gets a new object.
                    if (EventDestination != null)
                    {
                        m_destinationsByUniqueId.Remove(EventDestination.UniqueId);
                    }
                    EventDestination?.Dispose();
                    EventDestination = eventDestination;
                }
                else
                {
                    EventDestination.UpdateFromEventArgs(eventDestinationArgs);
                }
            }
            else
            {
                EventDestination?.Dispose();
                EventDestination = null;
            }
        }

        /// <summary>
        /// Disposes the current destination and sets it to null, which unsubscribes its handler and
        /// raises both change events.
        /// </summary>
        public void PurgeDestination()
        {
            EventDestination?.Dispose();
            EventDestination = null;
        }

        private EventDestination m_eventDestination;
        private readonly Dictionary<int, EventDestination> m_destinationsByUniqueId;

        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("EventManagerVM.EventDestinationDisplayViewModel", SourceLevels.Warning);
    }
}
