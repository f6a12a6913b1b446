/*
 * An assigner function that registers with DisplayAs.Event and adds no input handling of its own.
 * It holds a trace source named "EventDisplay".
 */
namespace EventManagement
{
    using PRIRORA.EventManagement;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    internal class PaneOptionsActivityService : EventManagerAssignerFunction
    {
        public PaneOptionsActivityService(string name, AssignerRegularity regularity, int regular, int function, EventManager eventManager)
            : base(name, regularity, regular, function, DisplayAs.Event, eventManager)
        {
        }

        private static readonly SeverityTraceSource sts = new SeverityTraceSource("EventDisplay");
    }
}
