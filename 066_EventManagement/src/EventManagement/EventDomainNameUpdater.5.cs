/*
 * Keeps each registered slot's name equal to its event's name. Register stores the event-to-slot
 * pairing and subscribes to the event's NameChanged. The handler copies the new name onto the
 * slot, and Unregister removes both the pairing and the subscription.
 */
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.EventManagement;

using PRIRORA.SolraLor.Domains;

namespace EventManagement
{
    internal static class EventDomainNameUpdater
    {
        static readonly SeverityTraceSource trace = new SeverityTraceSource("EventDomainNameUpdater");
        /// <summary>
        /// Keyed by event; the dictionary holds a reference to each registered event until
        /// Unregister is called.
        /// </summary>
        static readonly Dictionary<Event, Slot> eventSlots = new Dictionary<Event, Slot>();

        public static void Register(Event evt, Slot slot)
        {
            // A second Register for the same event is ignored, keeping its first slot, and the
            // handler stays attached only once.
            if (eventSlots.ContainsKey(evt)) return;
            eventSlots[evt] = slot;
            evt.NameChanged += OnEventNameChanged;
        }

        public static void Unregister(Event evt)
        {
            PriroraAssert.Assert(evt != null);
            // Removes the mapping and detaches the NameChanged handler.
            if (eventSlots.Remove(evt)) evt.NameChanged -= OnEventNameChanged;
        }

        static void OnEventNameChanged(object sender, System.EventArgs e)
        {
            if (sender is Event evt)
            {
                UpdateSlotName(evt);
            }
            else
            {
                // Reached only if a non-Event object raises the event through this handler.
                PriroraAssert.Assert(false, "sender is Event");
            }
        }

        static void UpdateSlotName(Event evt)
        {
            if (!eventSlots.TryGetValue(evt, out Slot slot))
            {
                // Traces an error and returns, leaving the slot name unchanged.
                trace.TraceEvent(TraceEventType.Error, 0, $"Could not find a Slot associated with Event {evt}");
                return;
            }

            slot.Name = evt.Name;
        }

    }
}
