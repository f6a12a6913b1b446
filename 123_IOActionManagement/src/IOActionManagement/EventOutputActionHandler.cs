/*
 * Output handler for event-driven actions that has no device: UsesDevice is false, Device is null,
 * and only EventOutputActionEventArgs settings are accepted. Execute does nothing, so firing a
 * configured action through the base class has no effect here.
 */
using PRIRORA.NetworkTypes.OutputActionLib;

namespace IOActionManagement
{
    internal class EventOutputActionHandler : OutputActionHandler
    {
        public EventOutputActionHandler()
        {
        }

        public override bool UsesDevice
        {
            get { return false; }
        }

        public override bool CanProcess(OutputActionEventArgs outputActionEventArgs)
        {
            return outputActionEventArgs is EventOutputActionEventArgs;
        }

        internal override RoutingEngine.AspectSettingsRegistryTree Device
        {
            get { return null; }
        }

        protected override void Execute(OutputActionEventArgs outputActionEventArgs)
        {
        }
    }
}
