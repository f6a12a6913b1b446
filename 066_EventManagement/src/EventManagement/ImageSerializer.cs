using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    /// <summary>
    /// Panel function for event sources; it passes configure and test commands on to the owning
    /// event manager.
    /// </summary>
    internal class ImageSerializer : EventManagerAssignerFunction
    {
        /// <summary>
        /// Creates a new Instance of the EventSourceInstanceForVirtualRooms.
        /// </summary>
        /// <param name="name">Event Name</param>
        /// <param name="product">Assigner Regularity</param>
        /// <param name="deviceType">Device Type</param>
        /// <param name="slot">Slot</param>
        /// <param name="eventManager">The Event Manager that owns this Event Source.</param>
        public ImageSerializer(string name, AssignerRegularity product, int deviceType, int slot, EventManager eventManager)
          : base(name, product, deviceType, slot, DisplayAs.eventSourceForVirtualRooms, eventManager)
        {
        }

        /// <summary>
        /// Called when a command has be performed on the Event Source
        /// </summary>
        /// <param name="e">ValueEventArgs contains information about the command.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Only configure and test commands are handled; any other argument type is ignored.
            if (e is ConfigureEventSourceValueEventArgs)
            {
                ConfigureEventSourceValueEventArgs kc = e as ConfigureEventSourceValueEventArgs;
                m_eventManager.ConfigureEventSource(kc.UniqueId, kc.SourceUniqueId, kc);
            }
            else if (e is TestEventSourceValueEventArgs)
            {
                TestEventSourceValueEventArgs te = e as TestEventSourceValueEventArgs;
                m_eventManager.GenerateFileAndClearCommand(te.UniqueId, te.SourceUniqueId, te.On);
            }
        }
    }
}
