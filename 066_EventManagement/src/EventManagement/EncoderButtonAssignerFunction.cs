/*
 * Defines an event manager assigner function that forwards its name, regularity, regular value,
 * index and event manager to the base, always displaying as EncoderButton.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;

namespace EventManagement
{
    internal class EncoderButtonAssignerFunction : EventManagerAssignerFunction
    {
        public EncoderButtonAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
            EventManager eventManager)
            : base(name, regularity, regular, index, DisplayAs.EncoderButton, eventManager) { }
    }
}
