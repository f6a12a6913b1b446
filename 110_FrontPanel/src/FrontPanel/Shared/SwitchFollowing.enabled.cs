/*
 * Boolean switch, false by default, registered through an assigner switch function with showfile
 * storage and no grouping. It has no behaviour of its own: every hardware update just notifies the
 * given SwitchFollowingSetup, so the value only matters to that setup.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using BoolValueEventArgs = PRIRORA.NetworkTypes.BoolValueEventArgs;

namespace FrontPanel.Shared
{
	/// <summary>
	/// Switch that indicates whether state should follow active system or display.
	/// </summary>
	class FollowFunction : BoolGenericFunction
	{
		readonly SwitchFollowingSetup m_switchFollowingSetup;

		/// <summary>
		/// Initial value handed to the base: false here, whereas FollowActiveFunction starts true.
		/// </summary>
		private static readonly BoolValueEventArgs defaultValve = BoolValueEventArgs.False;
		private static readonly string[] root = new[] { "Flw", "Follow" };

		#region Construction

		public FollowFunction(string handlerName, AssignerRegularity priority, int order, int ordinal, SwitchFollowingSetup switchFollowingSetup)
			: base(defaultValve, false)
		{
			SetFunctions(new SwitchGenericAssignerFunction(handlerName, priority, order, ordinal, root, this),
						 new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.When),
						 new NoGenericGrouping(this));

			m_switchFollowingSetup = switchFollowingSetup;
		}

		#endregion

		/// <summary>
		/// Runs for each update that reaches hardware; the new value itself is not passed along.
		/// </summary>
		protected override void UpdateHardware()
		{
			m_switchFollowingSetup.FollowSetupChanged();
		}
	}
}
