/*
 * Routes destination-related input values to the event manager. A configure message passes the
 * module unique id, the destination unique id and the whole args to ConfigureEventDestination. A
 * test message passes both ids and its On flag to HideDatabaseAndJoinDirectory. The base is built
 * with the EventDestinationDisplay display kind, and any other value type reaching Input is
 * ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace EventManagement
{
    internal class ComponentTypeMemoryResolver : EventManagerAssignerFunction
    {
        public ComponentTypeMemoryResolver(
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
            DisplayAs.EventDestinationDisplay,
            eventManager)
        {
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("EventDestinationDisplay");

        protected override void Input(ValueEventArgs e)
        {
            // The checks run in order and only the first matching type is handled; because the is
            // check succeeds first, the following as cast cannot give null.
            if (e is ConfigureEventDestinationValueEventArgs)
            {
                ConfigureEventDestinationValueEventArgs args = e as ConfigureEventDestinationValueEventArgs;
                m_eventManager.ConfigureEventDestination(args.UniqueId, args.DestinationUniqueId, args);
            }
            else if (e is TestEventDestinationValueEventArgs)
            {
                TestEventDestinationValueEventArgs args = e as TestEventDestinationValueEventArgs;
                m_eventManager.HideDatabaseAndJoinDirectory(args.UniqueId, args.DestinationUniqueId, args.On);
            }
        }
    }
}
