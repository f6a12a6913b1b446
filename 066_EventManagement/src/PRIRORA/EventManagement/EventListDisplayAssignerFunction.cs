/*
 * Defines a display-only panel function for the event list. It fixes the DisplayAs kind to
 * DisplayAsEventList and inherits the empty Input, so values sent to it are discarded.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.EventManagement.Display;

using PRIRORA.Severity;

namespace PRIRORA.EventManagement
{
    public class EventListDisplayAssignerFunction : EventManagerAssignerFunction
    {
        private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("EventListDisplay");

        public EventListDisplayAssignerFunction(string name, AssignerRegularity regularity, int regular,
            int index, EventManager eventManager)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsEventList, eventManager)
        { }
    }
}
