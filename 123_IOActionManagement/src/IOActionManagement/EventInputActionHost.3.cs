/*
 * An input host for event settings: it accepts only EventInputActionEventArgs, reports that it is
 * not routable and exposes no copy connection, so no signal source is attached to it.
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

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            return actionSettings is EventInputActionEventArgs;
        }

        internal override ITriggerSignalDest CopyConnection => null;
    }
}
