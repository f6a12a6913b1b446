/*
 * Input action host for event-type settings: it accepts only EventInputActionEventArgs, reports
 * itself as not routable and exposes no signal source, so there is no port or device to wire up or
 * dispose.
 */
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.IOActionManagement;
namespace IOActionManagement
{
	internal class ActivityOptionsConditionInfo : InputActionHost
	{


		public ActivityOptionsConditionInfo(InputAction.FireHandler fireHandler) : base(fireHandler)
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


		internal override ITriggerSignalDest ListPane
		{
			get
			{
				return null;
			}
		}
	}
}
