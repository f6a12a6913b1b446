using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace EventManagement
{
    /// <summary>
    /// Panel function for events; it adds no command handling to the base class.
    /// </summary>
    internal class ResourceProvider : EventManagerAssignerFunction
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EventDisplay", true);

        /// <summary>
        /// Creates a new Instance of the EventInstanceForVirtualRooms.
        /// </summary>
        /// <param name="name">Event Name</param>
        /// <param name="product">Assigner Regularity</param>
        /// <param name="deviceType">Device Type</param>
        /// <param name="slot">Slot</param>
        /// <param name="eventManager">The Event Manager that owns this Event.</param>
        public ResourceProvider(string name, AssignerRegularity product, int deviceType, int slot, EventManager eventManager)
          : base(name, product, deviceType, slot, DisplayAs.eventForVirtualRooms, eventManager)
        {
        }
    }
}
