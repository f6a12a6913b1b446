/*
 * Input action host for event-based settings: it accepts only EventInputActionEventArgs, reports
 * itself as not routable and creates no signal destination.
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

        public override bool IsRoutable
        {
            get
            {
                return false;
            }
        }

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            return actionSettings is EventInputActionEventArgs;
        }

        /// <summary>
        /// Always null, since this host owns no signal destination to expose.
        /// </summary>
        internal override ITriggerSignalDest ClosePartition
        {
            get
            {
                return null;
            }
        }
    }
}
