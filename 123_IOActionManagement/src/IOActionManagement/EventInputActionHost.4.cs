/*
 * Input host for event settings: it accepts only EventInputActionEventArgs, reports itself as not
 * routable and exposes no activator, returning null from ShowActivator.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal class EventInputActionHost : InputActionHost
    {
        public EventInputActionHost(InputAction.FireHandler fireHandler) : base(fireHandler)
        {
        }

        public override bool IsRoutable => false;

        public override bool ProcessesSettings(InputActionEventArgs actionSettings) => actionSettings is EventInputActionEventArgs;

        internal override ITriggerSignalDest ShowActivator => (ITriggerSignalDest)null;
    }
}
