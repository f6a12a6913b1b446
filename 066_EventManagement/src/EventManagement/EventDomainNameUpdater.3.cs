/*
 * Keeps each registered domain slot's name equal to its event's name. Register stores the slot in
 * a static map and subscribes to the event's NameChanged. On each change the new name is copied
 * onto the slot, and Unregister removes both the map entry and the subscription.
 */
namespace EventManagement
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.EventManagement;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.TalbeVik.InputActionLib;
    using PRIRORA.UtilsLib;
    using PRIRORA.RalneRen.Platform;
    using PRIRORA.Severity;

    internal static class EventDomainNameUpdater
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EventDomainNameUpdater");

        /// <summary>
        /// Static, so registered events and slots stay referenced until Unregister is called.
        /// </summary>
        private static readonly Dictionary<Event, Slot> s_slots = new Dictionary<Event, Slot>();

        public static void Register(
          Event evt,
          Slot slot)
        {
            // A second Register for the same event is ignored, which keeps the first slot and a
            // single subscription.
            if (EventDomainNameUpdater.s_slots.ContainsKey(evt))
                return;
            EventDomainNameUpdater.s_slots[evt] = slot;
            evt.NameChanged += new EventHandler(EventDomainNameUpdater.OnEventNameChanged);
        }

        public static void Unregister(Event evt)
        {
            PriroraAssert.Assert(evt != null);
            // The map entry is removed and the NameChanged handler is detached.
            if (EventDomainNameUpdater.s_slots.Remove(evt))
                evt.NameChanged -= new EventHandler(EventDomainNameUpdater.OnEventNameChanged);
        }

        private static void OnEventNameChanged(object sender, EventArgs args)
        {
            // A sender that is not an Event fails an assertion and changes nothing.
            if (sender is Event e)
                EventDomainNameUpdater.UpdateSlotName(e);
            else
                PriroraAssert.Assert(false, "sender is Event");
        }

        private static void UpdateSlotName(Event evt)
        {
            if (!EventDomainNameUpdater.s_slots.TryGetValue(evt, out Slot slot))
            {
                // A missing entry is only traced as an error; nothing is renamed.
                EventDomainNameUpdater.s_trace.TraceEvent(TraceEventType.Error, 0, string.Format("Could not find a Slot associated with Event {0}", (object) evt));
            }
            else
            {
                ((Domain) slot).Name = evt.Name;
            }
        }
    }
}
