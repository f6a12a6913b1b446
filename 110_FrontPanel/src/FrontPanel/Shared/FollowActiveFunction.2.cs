/*
 * Boolean switch, true by default, exposed through an assigner switch function, saved in the
 * showfile and left ungrouped. Each hardware update only tells the supplied SwitchFollowingSetup
 * that the follow setup changed, so any effect of the value comes from that setup.
 */
using System.Diagnostics;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using BoolValueEventArgs = PRIRORA.NetworkTypes.BoolValueEventArgs;

namespace FrontPanel.Shared
{
	/// <summary>
	/// Switch that indicates whether state should follow active system or display.
	/// </summary>
	class FollowActiveFunction : BoolGenericFunction
	{
		readonly SwitchFollowingSetup m_switchFollowingSetup;

		/// <summary>
		/// Initial value handed to the base: true here, whereas FollowFunction starts false.
		/// </summary>
		private static readonly BoolValueEventArgs defaultValve = BoolValueEventArgs.True;
		private static readonly string[] root = new[] { "FwAc", "FollowActive" };

		#region Construction

		public FollowActiveFunction(string handlerName, AssignerRegularity priority, int order, int ordinal, SwitchFollowingSetup switchFollowingSetup)
			: base(defaultValve, false)
		{
			SetFunctions(new SwitchGenericAssignerFunction(handlerName, priority, order, ordinal, root, this),
						 new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.When),
						 new NoGenericGrouping(this));

			m_switchFollowingSetup = switchFollowingSetup;
		}

		#endregion

		/// <summary>
		/// No value is passed on; FollowSetupChanged is called on every update, whatever the new
		/// state is.
		/// </summary>
		protected override void UpdateHardware()
		{
			m_switchFollowingSetup.FollowSetupChanged();
		}
	}
}
