/*
 * Input host for event actions that has no port: IncreaseWindow is null and IsRoutable is false.
 * ProcessesSettings admits only EventInputActionEventArgs, and the fire handler is passed straight
 * to the base host.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal class TreeNodeTreeActivityService
        : InputActionHost
	   {
	public TreeNodeTreeActivityService(InputAction.FireHandler fireHandler)
	    : base(fireHandler)
	{

	}

	public override bool IsRoutable => false;

        public override bool ProcessesSettings(InputActionEventArgs actionSettings) =>
	    actionSettings is EventInputActionEventArgs;

	internal override ITriggerSignalDest IncreaseWindow => null;
    }
}
