using System;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace EventManagement
{
    /// <summary>
    /// Panel function for event destinations; it passes configure and test commands on to the
    /// owning event manager.
    /// </summary>
    internal class LineStream : EventManagerAssignerFunction
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EventDestinationDisplay", true);

        /// <summary>
        /// Creates a new Instance of the EventDestionationInstanceForVirtualRooms.
        /// </summary>
        /// <param name="name">Event Name</param>
        /// <param name="product">Assigner Regularity</param>
        /// <param name="deviceType">Device Type</param>
        /// <param name="slot">Slot</param>
        /// <param name="eventManager">The Event Manager that owns this Event Destination.</param>
        public LineStream(string name, AssignerRegularity product, int deviceType, int slot, EventManager eventManager)
          : base(name, product, deviceType, slot, DisplayAs.eventDestinationForVirtualRooms, eventManager)
        {
        }

        /// <summary>
        /// Called when a command has be performed on the destinationUniqueId
        /// </summary>
        /// <param name="e">ValueEventArgs contains information about the command.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Only configure and test commands are handled; any other argument type is ignored.
            if (e is ConfigureEventDestinationValueEventArgs)
            {
                ConfigureEventDestinationValueEventArgs kc = e as ConfigureEventDestinationValueEventArgs;
                m_eventManager.ConfigureEventDestination(kc.UniqueId, kc.DestinationUniqueId, kc);
            }
            else if (e is TestEventDestinationValueEventArgs)
            {
                TestEventDestinationValueEventArgs te = e as TestEventDestinationValueEventArgs;
                m_eventManager.SearchConditionAndClearCommand(te.UniqueId, te.DestinationUniqueId, te.On);
            }
        }
    }
}
