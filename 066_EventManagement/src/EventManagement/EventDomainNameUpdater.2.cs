/*
 * Keeps each registered Slot's name in step with its Event. Register stores the pair in a static
 * map and subscribes to the event's NameChanged, and the handler copies the event's new Name onto
 * the slot it finds. Unregister removes the pair and unsubscribes. The map is static and shared by
 * every caller, and no locking is done around it.
 */
using PRIRORA.EventManagement;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace EventManagement
{
    internal static class EventDomainNameUpdater
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EventDomainNameUpdater");

        private static readonly Dictionary<Event, Slot> s_eventSlots = new Dictionary<Event, Slot>();

        /// <summary>
        /// A second Register for the same event is ignored: the first slot is kept and the handler
        /// is not attached twice.
        /// </summary>
        public static void Register(Event evt, Slot slot)
        {
            if (s_eventSlots.ContainsKey(evt))
            {
                return;
            }
            s_eventSlots[evt] = slot;
            evt.NameChanged += OnEventNameChanged;
        }

        public static void Unregister(Event evt)
        {
            PriroraAssert.Assert(evt != null);
            // The map entry is removed and the NameChanged handler is detached.
            if (s_eventSlots.Remove(evt))
            {
                evt.NameChanged -= OnEventNameChanged;
            }
        }

        private static void OnEventNameChanged(object sender, EventArgs e)
        {
            var evt = sender as Event;
            if (evt != null)
            {
                UpdateSlotName(evt);
            }
            else
            {
                PriroraAssert.Assert(false, "sender is Event");
            }
        }

        /// <summary>
        /// An event missing from the map is traced as an error and not thrown, and no slot is
        /// renamed.
        /// </summary>
        private static void UpdateSlotName(Event evt)
        {
            Slot slot;
            if (!s_eventSlots.TryGetValue(evt, out slot))
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, string.Format("Could not find a Slot associated with Event {0}", (object)evt));
            }
            else
            {
                slot.Name = evt.Name;
            }
        }
    }
}
