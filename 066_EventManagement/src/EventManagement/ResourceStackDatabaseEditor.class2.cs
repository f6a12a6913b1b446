/*
 * Display function registered with DisplayAs.Event. It adds only a constructor, which passes the
 * name, regularity, display number, routing ID and event manager to the base unchanged.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace EventManagement
{
    /// <summary>
    /// Event Display
    /// </summary>
    internal class EventDisplay : EventManagerAssignerFunction
    {
        #region Private Members
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EventDisplay");
        #endregion Private Members

        #region Constructor
        public EventDisplay(string name, AssignerRegularity regularity, int displayNumber, int eventRoutingId, EventManager eventManager)
            : base(name, regularity, displayNumber, eventRoutingId, DisplayAs.Event, eventManager)
        {
        }
        #endregion Constructor
    }
}
