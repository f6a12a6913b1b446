/*
 * Declares an assigner function shown as an event display, with no input handling of its own.
 */
namespace EventManagement
{
    using PRIRORA.EventManagement;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.TalbeVik.InputActionLib;
    using PRIRORA.UtilsLib;
    using PRIRORA.RalneRen.Platform;
    using PRIRORA.Severity;

    internal class EventDisplay : EventManagerAssignerFunction
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EventDisplay");

        /// <summary>
        /// Passes the name and position values straight to the base, together with
        /// DisplayAs.EventDisplay.
        /// </summary>
        public EventDisplay(string name, AssignerRegularity regularity, int regular, int index, EventManager eventManager) : base(name, regularity, regular, index, DisplayAs.EventDisplay, eventManager)
        {
        }
    }
}
