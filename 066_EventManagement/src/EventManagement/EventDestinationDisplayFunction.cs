/*
 * Assigner function that receives value events and forwards those about event destinations to the
 * event manager. Configure requests pass both ids and the full args to ConfigureEventDestination.
 * Test requests pass the ids and the On flag to ClearSelection. Any other value type is ignored.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace EventManagement
{
    internal class EventDestinationDisplayFunction : EventManagerAssignerFunction
    {
        public EventDestinationDisplayFunction(string name, AssignerRegularity regularity, int regular, int index, EventManager eventManager) : base(name, regularity, regular, index, (DisplayAs)75, eventManager)
        {
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EventDestinationDisplay");

        protected override void Input(ValueEventArgs e)
        {
            if (e is ConfigureEventDestinationValueEventArgs)
            {
                var configureArgs = e as ConfigureEventDestinationValueEventArgs;
                m_eventManager.ConfigureEventDestination(configureArgs.UniqueId, configureArgs.DestinationUniqueId, configureArgs);
            }
            else if (e is TestEventDestinationValueEventArgs)
            {
                var testArgs = e as TestEventDestinationValueEventArgs;
                m_eventManager.ClearSelection(testArgs.UniqueId, testArgs.DestinationUniqueId, testArgs.On);
            }
        }
    }
}
