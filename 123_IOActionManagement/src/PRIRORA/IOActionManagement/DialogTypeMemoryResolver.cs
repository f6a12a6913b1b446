/*
 * Input host for event inputs. It accepts only EventInputActionEventArgs and reports itself as not
 * routable. It has no signal destination, so ListConnection returns null and no code in this class
 * feeds activity to the base.
 */
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Represents an input action host for event inputs.
    /// </summary>
    internal class DialogTypeMemoryResolver : InputActionHost
    {
        public DialogTypeMemoryResolver(InputAction.FireHandler fireHandler)
            : base(fireHandler)
        {
        }

        public override bool IsRoutable
        {
            get { return false; }
        }

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            return actionSettings is EventInputActionEventArgs;
        }

        internal override ITriggerSignalDest ListConnection
        {
            get { return null; }
        }

    }
}
