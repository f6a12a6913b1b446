/*
 * An event-manager assigner function shown as the EventSource display. Configure-source input is
 * passed to ConfigureEventSource with the event and source ids. Test input calls BatchBuildPackage
 * with those ids and its On flag. Other input is ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    internal class PathQueueActivityQueue : EventManagerAssignerFunction
    {
        public PathQueueActivityQueue(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, EventManager nodeLength)
            : base(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.EventSource, nodeLength) { }

        protected override void Input(ValueEventArgs e)
        {
            if (e is ConfigureEventSourceValueEventArgs i)
            {
                m_eventManager.ConfigureEventSource(i.UniqueId, i.SourceUniqueId, i);
                return;
            }

            if (e is TestEventSourceValueEventArgs j)
            {
                m_eventManager.BatchBuildPackage(j.UniqueId, j.SourceUniqueId, j.On);
            }
        }
    }
}
