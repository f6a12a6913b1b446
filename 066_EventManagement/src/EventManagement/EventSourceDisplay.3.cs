using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.EventManagement;

namespace EventManagement
{
    /// <summary>
    /// Remote-control handler for event sources: configure requests and test on/off requests,
    /// others ignored.
    /// </summary>
    internal class EventSourceDisplay : EventManagerAssignerFunction
    {
        public EventSourceDisplay(string name, AssignerRegularity regularity, int regular, int parentRoutingId, EventManager eventManager)
                 : base(name, regularity, regular, parentRoutingId, DisplayAs.EVENT_SOURCE, eventManager)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is ConfigureEventSourceValueEventArgs)
            {
                var configureArgs = e as ConfigureEventSourceValueEventArgs;

                m_eventManager.ConfigureEventSource(configureArgs.UniqueId, configureArgs.SourceUniqueId, configureArgs);
            }
            else if (e is TestEventSourceValueEventArgs)
            {
                var testArgs = e as TestEventSourceValueEventArgs;

                // A test request passes the On flag through so the source can be driven by hand.
                m_eventManager.SplitContextAndClearServer(testArgs.UniqueId, testArgs.SourceUniqueId, testArgs.On);
            }
        }
    }
}
