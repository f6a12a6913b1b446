/*
 * Input handler for event-driven actions that has no device: UsesDevice is false, Device is null,
 * and it accepts only EventInputActionEventArgs settings, leaving action setup and firing to the
 * InputActionHandler base.
 */
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal class EventInputActionHandler : InputActionHandler
    {
        public EventInputActionHandler(InputAction.FireHandler fireHandler) :
            base(fireHandler)
        {
        }

        public override bool UsesDevice
        {
            get {return false;}
        }

        public override bool CanProcess(InputActionEventArgs inputActionSettings)
        {
            return inputActionSettings is EventInputActionEventArgs;
        }

        internal override RoutingEngine.ProcessDesignerRegistryTree Device
        {
            get {return null;}
        }
    }
}
