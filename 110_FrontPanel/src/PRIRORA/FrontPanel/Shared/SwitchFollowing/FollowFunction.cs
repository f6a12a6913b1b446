/*
 * A boolean switch function, off by default, stored in the showfile as a Sink item with no
 * grouping. Each change calls FollowSetupChanged on the shared SwitchFollowingSetup, the same
 * notice FollowActiveFunction sends.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace PRIRORA.FrontPanel.Shared.SwitchFollowing
{
	class FollowFunction : BoolGenericFunction
	{
		private readonly SwitchFollowingSetup pathSettings;

		/// <summary>
		/// Follow starts off until it is switched or loaded from the showfile.
		/// </summary>
		static readonly BoolValueEventArgs s_defaultValue = BoolValueEventArgs.False;

		public FollowFunction(string defaultHeader, AssignerRegularity regularity, int group, int regular, SwitchFollowingSetup pathSettings)
			: base(s_defaultValue, false)
		{
			SetFunctions(new SwitchGenericAssignerFunction(defaultHeader, regularity, group, regular, s_children, this),
						 new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Sink),
						 new NoGenericGrouping(this));

			this.pathSettings = pathSettings;
		}
		static readonly string[] s_children = { "Flw", "Follow" };

		protected override void UpdateHardware()
		{
			this.pathSettings.FollowSetupChanged();
		}
	}
}
