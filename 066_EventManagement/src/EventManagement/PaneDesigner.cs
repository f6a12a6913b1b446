using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;

namespace EventManagement
{
    /// <summary>
    /// Panel function for event panels; it adds no command handling to the base class.
    /// </summary>
    internal class PaneDesigner : EventManagerAssignerFunction
    {
        /// <summary>
        /// Creates a new Instance of the EventPanelInstancesForVirtualRooms.
        /// </summary>
        /// <param name="name">Event Name</param>
        /// <param name="product">Assigner Regularity</param>
        /// <param name="deviceType">Device Type</param>
        /// <param name="slot">Slot</param>
        /// <param name="eventManager">The Event Manager that owns this Event Panel.</param>
        public PaneDesigner(string name, AssignerRegularity product, int deviceType, int slot, EventManager eventManager)
          : base(name, product, deviceType, slot, DisplayAs.eventPanelForVirtualRooms, eventManager)
        {
        }
    }
}
