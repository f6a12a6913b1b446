/*
 * Defines a panel function shown as an event display. It only fixes the DisplayAs kind to
 * DisplayAsEvent and keeps the base class's empty Input, so every value sent to it is dropped.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.EventManagement.Display;

using PRIRORA.Severity;

using PRIRORA.EventManagement;

namespace EventManagement
{
    using PRIRORA.AssignerLib;

    internal class SelectionResolverDriveConverter : EventManagerAssignerFunction
    {
        private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("EventDisplay");

        public SelectionResolverDriveConverter(string name, AssignerRegularity regularity, int regular,
            int index, EventManager eventManager)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsEvent, eventManager)
        {
        }
    }
}
