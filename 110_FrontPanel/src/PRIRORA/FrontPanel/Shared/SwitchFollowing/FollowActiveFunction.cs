/*
 * A boolean switch function, on by default, stored in the showfile as a Sink item with no
 * grouping. Any change of state only notifies the shared SwitchFollowingSetup through
 * FollowSetupChanged, so that setup has to read the value itself.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace PRIRORA.FrontPanel.Shared.SwitchFollowing
{
	class FollowActiveFunction : BoolGenericFunction
	{
		#region Constructor

		public FollowActiveFunction(string objectName, AssignerRegularity projectItemType, int group, int regular, SwitchFollowingSetup pathSettings)
			: base(s_defaultValue, false)
		{
			SetFunctions(new SwitchGenericAssignerFunction(objectName, projectItemType, group, regular, s_children, this),
						 new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Sink),
						 new NoGenericGrouping(this));

			m_pathSettings = pathSettings;
		}

		#endregion Constructor

		#region Statics

		/// <summary>
		/// Starts as true, unlike FollowFunction, which starts as false.
		/// </summary>
		static readonly BoolValueEventArgs s_defaultValue = BoolValueEventArgs.True;
		static readonly string[] s_children = { "FwAc", "FollowActive" };

		#endregion

		#region Overridden methods

		protected override void UpdateHardware()
		{
			m_pathSettings.FollowSetupChanged();
		}

		#endregion

		/// <summary>
		/// Set once in the constructor and used by UpdateHardware.
		/// </summary>
		private readonly SwitchFollowingSetup m_pathSettings;
	}
}
