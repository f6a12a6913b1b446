/*
 * Receives values sent to an event destination display and passes the two recognised kinds on to
 * the event manager.
 */
namespace EventManagement
{
    using PRIRORA.EventManagement;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.TalbeVik.InputActionLib;
    using PRIRORA.UtilsLib;
    using PRIRORA.RalneRen.Platform;
    using PRIRORA.Severity;

    internal class EventDestinationDisplay : EventManagerAssignerFunction
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EventDestinationDisplay");

        public EventDestinationDisplay(string name, AssignerRegularity regularity, int regular, int index, EventManager eventManager) : base(name, regularity, regular, index, DisplayAs.EventDestination, eventManager)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is ConfigureEventDestinationValueEventArgs e2)
            {
                // A configure request carries the event id and the destination id, plus the whole
                // args object for the manager to read.
                m_eventManager.ConfigureEventDestination(e2.UniqueId, e2.DestinationUniqueId, (ConfigureEventDestinationValueEventArgs)e);
                return;
            }
            if (e is TestEventDestinationValueEventArgs e3)
            {
                // A test request is forwarded with its On flag; values of any other type are
                // ignored.
                m_eventManager.ReduceToolbox(e3.UniqueId, e3.DestinationUniqueId, (bool)((TestEventDestinationValueEventArgs)e).On);
            }
        }
    }
}
