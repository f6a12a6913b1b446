/*
 * Assigner function for events that passes its name, regularity, regular, index and a fixed
 * display kind to the base class, and adds no input handling of its own.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace EventManagement
{
    internal class EventDisplayFunction : EventManagerAssignerFunction
    {
        public EventDisplayFunction(string name, AssignerRegularity regularity, int regular, int index, EventManager eventManager) : base(name, regularity, regular, index, (DisplayAs)73, eventManager)
        {
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EventDisplay");
    }
}
