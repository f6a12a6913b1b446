/*
 * Keeps a Slot's name equal to its Event's name. Register stores the pair in a static map and
 * subscribes to the event's NameChanged. Each change then copies Event.Name to the stored Slot.
 * Unregister removes both the pair and the subscription.
 */
using System;
using System.Diagnostics;
using PRIRORA.EventManagement;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    internal static class EventDomainNameUpdater
    {
        private static readonly SeverityTraceSource sLogger = new SeverityTraceSource("EventDomainNameUpdater");

        /// <summary>
        /// The static map keeps each registered Event and Slot referenced until Unregister removes
        /// them.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<Event, Slot> Slots =
            new System.Collections.Generic.Dictionary<Event, Slot>();

        public static void Register(Event evt, Slot slot)
        {
            // A second Register for the same event is ignored, which keeps the first slot and a
            // single handler.
            if (Slots.ContainsKey(evt))
                return;
            Slots[evt] = slot;
            evt.NameChanged += OnNameChanged;
        }

        /// <summary>
        /// The map entry is removed and the NameChanged handler is detached.
        /// </summary>
        public static void Unregister(Event evt)
        {
            PriroraAssert.Assert(evt != null);
            // The handler is detached only when the event was in the map, so a second Unregister
            // does nothing.
            if (Slots.Remove(evt))
                evt.NameChanged -= OnNameChanged;
        }

        static void OnNameChanged(object sender, EventArgs e)
        {
            /* If the Name is changed, also update the Slot (so that the Slot will be renamed). */
            switch (sender)
            {
                case Event evt:
                    UpdateSlotName(evt);
                    break;
                default:
                    PriroraAssert.Assert(false, "sender is Event");
                    break;
            }
        }

        static void UpdateSlotName(Event evt)
        {
            if (!Slots.TryGetValue(evt, out var slot))
            {
                // An event with no stored slot is logged as an error, and no name is changed.
                sLogger.TraceEvent(TraceEventType.Error, 0, $"Could not find a Slot associated with Event {evt}");
                return;
            }

            slot.Name = evt.Name;
        }
    }
}
