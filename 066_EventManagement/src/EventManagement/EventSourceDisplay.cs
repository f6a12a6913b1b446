/*
 * Receives values sent to an event source display and hands the two recognised kinds to the event
 * manager.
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

    internal class EventSourceDisplay : EventManagerAssignerFunction
    {
        public EventSourceDisplay(string name, AssignerRegularity regularity, int regular, int index, EventManager eventManager) : base(name, regularity, regular, index, DisplayAs.EventSource, eventManager)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is ConfigureEventSourceValueEventArgs e2)
            {
                // A configure request passes the event and source ids, plus the whole args object.
                m_eventManager.ConfigureEventSource(e2.UniqueId, e2.SourceUniqueId, (ConfigureEventSourceValueEventArgs)e);
                return;
            }
            if (e is TestEventSourceValueEventArgs e3)
            {
                // A test request is passed on with its On flag; other value types are ignored.
                m_eventManager.SelectAssistant(e3.UniqueId, e3.SourceUniqueId, (bool)((TestEventSourceValueEventArgs)e).On);
            }
        }
    }
}
