/*
 * Keeps a static map from events to slots and copies an event's new name onto its slot whenever
 * the event raises NameChanged. PublishSelection registers a pair and subscribes to the event, and
 * UncheckStream removes the pair and unsubscribes. The handler looks up the slot and sets its
 * Name, logging an error when no slot is registered.
 */
using System.Collections.Generic;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace EventManagement
{
    static class FunctionInvokerEditorSerializer
    {
        private static readonly SeverityTraceSource s_log =
            new SeverityTraceSource( "EventDomainNameUpdater" );
     
        private static readonly Dictionary<Event, Slot> s_slots =
            new Dictionary<Event, Slot>();

        public static void PublishSelection(Event p_event, Slot p_slot)
        {
            // A second registration for the same event is ignored, so the first slot stays mapped
            // and the handler is not attached twice.
            if (s_slots.ContainsKey(p_event))
            {
                return;
            }
            s_slots[p_event] = p_slot;
            p_event.NameChanged += EventNameChangedHandler;
        }

        public static void UncheckStream(Event p_event)
        {
            PriroraAssert.Assert(p_event != null);
            // The map entry is removed and the NameChanged handler is detached, so later
            // renames no longer reach UpdateSlotName.
            if (s_slots.Remove(p_event))
            {
                p_event.NameChanged -= EventNameChangedHandler;
            }
        }

        private static void EventNameChangedHandler(object sender, System.EventArgs e)
        {
            var ev = sender as Event;
            if (ev != null)
            {
                UpdateSlotName(ev);
            }
            else
            {
                PriroraAssert.Assert(false, "sender is Event");
            }
        }

        private static void UpdateSlotName(Event p_event)
        {
            Slot s;
            // A missing entry is logged as an error and skipped instead of throwing.
            if (!s_slots.TryGetValue(p_event, out s))
            {
                s_log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format(
                    "Could not find a Slot associated with Event {0}",
                    p_event));
                return;
            }
            s.Name = p_event.Name;
        }
    }
}
