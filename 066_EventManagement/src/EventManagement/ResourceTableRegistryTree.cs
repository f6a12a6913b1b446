/*
 * Assigner function shown as an event display that only configures its base with the EventManager
 * and display mode, adds no input handling, and holds a static trace source named for the display.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace EventManagement
{
    internal class ResourceTableRegistryTree : ConnectionEventArgsRegistryTree
    {
        #region Constructors

        public ResourceTableRegistryTree(string name, AssignerRegularity regularity, int groupIndex, int functionIndex, EventManager eventManager)
            : base(name, regularity, groupIndex, functionIndex, DisplayAs.EvtDisplay, eventManager)
        {

        }

        #endregion

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("EventDisplay", true);
    }
}
