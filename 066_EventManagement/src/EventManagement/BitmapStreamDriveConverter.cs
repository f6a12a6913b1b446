/*
 * Forwards incoming values from a panel function, shown as an event destination, to the shared
 * EventManager. Configure requests go to ConfigureEventDestination and test requests go to
 * JoinAddin. Any other argument type is ignored.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace EventManagement
{
    internal class BitmapStreamDriveConverter : PRIRORA.EventManagement.EventManagerAssignerFunction
    {
        private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("EventDestinationDisplay");

        public BitmapStreamDriveConverter(string name, AssignerRegularity regularity, int regular,
            int index, EventManager eventManager)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsEventDestination,
                eventManager)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            // The two type checks run in order, and args matching neither fall through with no
            // effect. The configure branch also passes the whole args object along with its two
            // ids.
            if (e is ConfigureEventDestinationValueEventArgs)
            {
                ConfigureEventDestinationValueEventArgs args = e as ConfigureEventDestinationValueEventArgs;
                m_eventManager.ConfigureEventDestination(args.UniqueId, args.DestinationUniqueId, args);
            }
            else if (e is TestEventDestinationValueEventArgs)
            {
                TestEventDestinationValueEventArgs args = e as TestEventDestinationValueEventArgs;
                m_eventManager.JoinAddin(args.UniqueId, args.DestinationUniqueId, args.On);
            }
        }
    }
}
