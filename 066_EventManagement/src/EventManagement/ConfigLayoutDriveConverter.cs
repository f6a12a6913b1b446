using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.EventManagement;
using PRIRORA.Severity;

namespace EventManagement
{
    /// <summary>
    /// Helper class for the EventManager. Keeps the name of the Event and its Slot in sync.
    /// </summary>
    internal static class ConfigLayoutDriveConverter
    {
        private static readonly SeverityTraceSource traceSource;

        /// <summary>
        /// One Slot per Event; the Event instance is the key, so lookups follow its Equals and
        /// GetHashCode.
        /// </summary>
        private static readonly Dictionary<PRIRORA.EventManagement.Event, Slot> eventSlots =
            new Dictionary<PRIRORA.EventManagement.Event, Slot>();

        static ConfigLayoutDriveConverter()
        {
            traceSource = new SeverityTraceSource("EventDomainNameUpdater");
        }

        /// <summary>
        /// Only the first registration for an event counts: a later call with a different slot is
        /// ignored, which also keeps the NameChanged handler from being attached twice.
        /// </summary>
        public static void CheckComponent(PRIRORA.EventManagement.Event @event, Slot slot)
        {
            if (eventSlots.ContainsKey(@event))
            {
                // Already contains the name
                return;
            }
            
            eventSlots[@event] = slot;
            @event.NameChanged += OnEventNameChanged;
        }

        /// <summary>
        /// Removes the mapping and detaches the NameChanged handler.
        /// </summary>
        public static void CleanAspect(PRIRORA.EventManagement.Event @event)
        {
            PriroraAssert.Assert(@event != null);
            if (eventSlots.Remove(@event))
                @event.NameChanged -= OnEventNameChanged;
        }

        /// <summary>
        /// Callback that is called when the name of an Event changes.
        /// Syncs the name on the slot attached to the Event
        /// </summary>
        /// <param name="sender">the Event</param>
        /// <param name="e">the args</param>
        private static void OnEventNameChanged(object sender, EventArgs e)
        {
            var @event = sender as PRIRORA.EventManagement.Event;
            if (@event != null)
            {
                UpdateSlotName(@event);
            }
            else
            {
                PriroraAssert.Assert(false, "sender is Event");
            }
        }

        /// <summary>
        /// If the event has a Slot it will update the name of that Slot to reflect
        /// the name of the provided Event
        /// </summary>
        /// <param name="event">the event to use as the source of the name</param>
        private static void UpdateSlotName(PRIRORA.EventManagement.Event @event)
        {
            Slot slot;

            // A missing mapping is traced and the rename is dropped rather than thrown, since this
            // runs inside an event callback.
            if (!eventSlots.TryGetValue(@event, out slot))
            {
                traceSource.TraceEvent(
                        TraceEventType.Error, 0,
                        string.Format("Could not find a Slot associated with Event {0}", @event));
                return;
            }

            slot.Name = @event.Name;
        }
    }
}
