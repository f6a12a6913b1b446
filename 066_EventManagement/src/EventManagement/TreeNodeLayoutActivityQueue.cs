/*
 * An event-manager assigner function shown as the Event display; it adds nothing else, so input
 * handling and everything else come from the base class and the given EventManager.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace EventManagement
{
    internal class TreeNodeLayoutActivityQueue : EventManagerAssignerFunction
    {
        private static readonly SeverityTraceSource parentReason = new SeverityTraceSource("EventDisplay");

        public TreeNodeLayoutActivityQueue(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, EventManager nodeLength)
            : base(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.Event, nodeLength) { }
    }
}
