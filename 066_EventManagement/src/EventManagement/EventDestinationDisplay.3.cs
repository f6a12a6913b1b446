/*
 * Assigner function shown as an event destination that passes incoming configure and test requests
 * to the event manager. Each request carries the event's unique id and the destination's unique
 * id. Value args of any other type are ignored.
 */
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.EventManagement;

namespace EventManagement
{
    internal class EventDestinationDisplay : EventManagerAssignerFunction
    {
        public EventDestinationDisplay(string name, AssignerRegularity regularity, int regular, int parentRoutingId, EventManager eventManager) 
            : base(name, regularity, regular, parentRoutingId, DisplayAs.EVENT_DESTINATION, eventManager)
        {
        }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("EventDestinationDisplay");

        protected override void Input(ValueEventArgs e)
        {
            if (e is ConfigureEventDestinationValueEventArgs)
            {
                var configureArgs = e as ConfigureEventDestinationValueEventArgs;

                // The full configure args are passed along with the two ids.
                m_eventManager.ConfigureEventDestination(configureArgs.UniqueId, configureArgs.DestinationUniqueId, configureArgs);
            }
            else if (e is TestEventDestinationValueEventArgs)
            {
                var testArgs = e as TestEventDestinationValueEventArgs;

                // The test's On flag is passed through unchanged.
                m_eventManager.OpenMethodAndClearServer(testArgs.UniqueId, testArgs.DestinationUniqueId, testArgs.On);
            }
        }
    }
}
