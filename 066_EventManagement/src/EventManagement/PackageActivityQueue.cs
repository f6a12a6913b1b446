/*
 * An event-manager assigner function shown as the EventDestination display. Configure-destination
 * input is passed to ConfigureEventDestination with the event and destination ids. Test input
 * calls ChangePath with those ids and its On flag. Any other input is ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace EventManagement
{
    internal class PackageActivityQueue : EventManagerAssignerFunction
    {
        private static readonly SeverityTraceSource parentReason = new SeverityTraceSource("EventDestinationDisplay");

        public PackageActivityQueue(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, EventManager nodeLength)
            : base(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.EventDestination, nodeLength) { }

        protected override void Input(ValueEventArgs e)
        {
            // The configure args are passed whole as the third argument, along with their two ids.
            if (e is ConfigureEventDestinationValueEventArgs i)
            {
                m_eventManager.ConfigureEventDestination(i.UniqueId, i.DestinationUniqueId, i);
                return;
            }

            if (e is TestEventDestinationValueEventArgs j)
            {
                m_eventManager.ChangePath(j.UniqueId, j.DestinationUniqueId, j.On);
            }
        }
    }
}
