/*
 * Declares an event-manager assigner function whose base is built with the EventDisplay display
 * kind. It adds no input handling and passes name, regularity, index, routing id and event manager
 * straight to the base constructor.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;

namespace EventManagement
{
    internal class ReferenceTreeMemoryResolver : EventManagerAssignerFunction
    {
        public ReferenceTreeMemoryResolver(
            string name,
            AssignerRegularity regularity,
            int index,
            int routingId,
            EventManager eventManager) :
            base(
            name,
            regularity,
            index,
            routingId,
            DisplayAs.EventDisplay,
            eventManager)
        {
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("EventDisplay");
    }
}
