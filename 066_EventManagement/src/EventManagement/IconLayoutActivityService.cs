/*
 * Keeps each registered slot's name equal to its event's name. LoadActivity records the slot for
 * an event once and subscribes to NameChanged. The handler copies the new event name to that slot.
 * IncreaseAction removes the mapping and the subscription. The map is a static dictionary shared
 * by all callers, with no locking.
 */
namespace EventManagement
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.EventManagement;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    // RFD Io's don't have IDs, which request Source/Display Name updates.
    internal static class IconLayoutActivityService
    {
        private static readonly SeverityTraceSource m_sts = new SeverityTraceSource("EventDomainNameUpdater");

        private static readonly Dictionary<Event, Slot> m_managers = new Dictionary<Event, Slot>();

        public static void LoadActivity(Event evt, Slot slot)
        {
            // A second call for the same event keeps the first slot and does not subscribe twice.
            if (!m_managers.ContainsKey(evt))
            {
                m_managers[evt] = slot;
                evt.NameChanged += OnEventNameChanged;
            }
        }

        public static void IncreaseAction(Event evt)
        {
            PriroraAssert.Assert(evt != null);
            // Drops the slot mapping and detaches the NameChanged handler.
            if (m_managers.Remove(evt))
            {
                // Unsubscribes only when a mapping was actually removed, which matches the single
                // subscription made in LoadActivity.
                evt.NameChanged -= OnEventNameChanged;
            }
        }

        private static void OnEventNameChanged(object sender, EventArgs e)
        {
            var evt = sender as Event;
            if (evt == null)
            {
                return;
            }

            Slot slot;
            // A name change from an event with no mapping is traced as an error and leaves every
            // slot unchanged.
            if (!m_managers.TryGetValue(evt, out slot))
            {
                m_sts.TraceEvent(TraceEventType.Error, 0, $"Could not find a Slot associated with Event {evt}");
                return;
            }
            slot.Name = evt.Name;
        }
    }
}
