/*
 * A toggle for one talkback group, belonging to an intercancelling set shared with the other group
 * toggles. When it turns on, UpdateHardware registers a multi-select select-switch assignment for
 * its group on the tile select-switch manager. When it turns off, it removes that assignment. The
 * manager receives Deassign to turn the toggle off and IsInvalidSelectRegularityRegular to reject
 * targets.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.UIConfig;

namespace PRIRORA.FrontPanel
{
	internal class TalkbackGroupingSetupFunction : IntercancellingBoolGenericFunction
	{
		private const string SelectSwitchFunctionName = "TalkbackGrouping";

		private readonly int m_talkbackGroupRegular;
		/// <summary>
		/// The two legend formats are shared by all instances, and the legends for each group are
		/// taken from the cache by its regular.
		/// </summary>
		private static readonly FormattedLegendCache s_legendCache = new FormattedLegendCache(new[] { "TB{0}", "TB Group {0} Assign" });
		private static readonly LedValueEventArgs s_groupAssignedLedArgs = LedValueEventArgs.Flash;
		
		public TalkbackGroupingSetupFunction(string functionName, AssignerRegularity regularity, int regular, int index, IntercancelSet intercancelSet)
			: base(intercancelSet, BoolValueEventArgs.False)
		{
			// The same regular keys both Assign and DeAssign, so the removal matches the earlier
			// registration.
			m_talkbackGroupRegular = regular;
			SetFunctions(new SwitchGenericAssignerFunction(functionName, regularity, regular, index, s_legendCache.GetLegends(regular), this),
				new ClearOnlyShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
				new NoGenericGrouping(this));
        }

		protected override void UpdateHardware()
		{
			if (CurrentBoolValue.BoolValue)
			{
				TileSelectSwitchManager.Instance.Assign( SelectSwitchFunctionName, m_talkbackGroupRegular, false, SelectSwitchManager.SelectSwitchMode.MultiSelect, AssignerFunctionLocation.AudioServer, s_groupAssignedLedArgs, Deassign, IsInvalidSelectRegularityRegular );
			}
			else
			{
				TileSelectSwitchManager.Instance.DeAssign( SelectSwitchFunctionName, m_talkbackGroupRegular );
			}
		}

		/// <summary>
		/// Passed to Assign as the callback, so the select-switch side can turn this toggle off.
		/// </summary>
		private void Deassign()
		{
			SetValue(BoolValueEventArgs.False);
		}

		private bool IsInvalidSelectRegularityRegular(AssignerRegularity regularity, int regular)
		{
			// A target is valid only when its regularity has talkback inject, the option enables
			// talkback groups, and the regular lies in Min to Max inclusive; with a range of 1 to
			// 48, regular 49 is rejected.
			if (PathRegularityConfig.HasTalkbackInject(regularity)
				&& Options.Options.HasTalkbackGroups
				&& regular >= regularity.Min() && regular <= regularity.Max())
			{
				return false;
			}

			return true;
		}
	}
}
