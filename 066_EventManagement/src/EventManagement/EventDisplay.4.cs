/*
 * Assigner function shown as an event (DisplayAs.EVENT) that adds no input handling of its own,
 * passing its name, regularity, regular and parent routing id straight to the base.
 */
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.EventManagement;

namespace EventManagement
{
    internal class EventDisplay : EventManagerAssignerFunction
    {
        public EventDisplay(string name, AssignerRegularity regularity, int regular, int parentRoutingId, EventManager eventManager)
            : base(name, regularity, regular, parentRoutingId, DisplayAs.EVENT, eventManager)
        {
        }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("EventDisplay");
    }
}
