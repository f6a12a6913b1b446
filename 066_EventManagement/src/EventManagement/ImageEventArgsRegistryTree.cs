/*
 * Assigner function shown as an event list display that only configures its base, adds no input
 * handling of its own, and holds a static trace source named for the list display.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace EventManagement
{
    public class ImageEventArgsRegistryTree : ConnectionEventArgsRegistryTree
    {
        #region Constructors

        public ImageEventArgsRegistryTree(string name, AssignerRegularity regularity, int groupIndex, int functionIndex, EventManager eventManager)
            : base(name, regularity, groupIndex, functionIndex, DisplayAs.EvtListDisplay, eventManager)
        {

        }

        #endregion

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("EventListDisplay", true);
    }
}
