/*
 * Sets up the assigner's effects configuration: control groups that name front-panel controls,
 * function groups, helper functions and selection functions, each built through a GroupBuilder
 * override. BuildControlGroups runs the overall DSP, screen and global FX bay label builders once
 * for each of the two prefixes "Effects" and "ChannelDetails", so both views get matching groups
 * that differ only by name prefix; slot and strip control groups are then built once. Rack object
 * helper functions are not built straight away but registered as a callback for the first time a
 * rack object is used. Static utilities map each effect rack family to its variants, display
 * names, band or tap counts and page counts.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.GraphicsAssignerLib;
using static PRIRORA.GraphicsAssignerLib.EffectFunctionGroup;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace PRIRORA.FrontPanel.AssignerConfig
{
	/// <summary>
	/// Defines assigner control groups, functions and related other stuff for Effects related functionality.
	/// </summary>
	internal partial class FxGroups : GroupBuilder
	{
		/// <summary>
		/// Static, so one table is shared by every FxGroups instance and lives for the whole
		/// process rather than being rebuilt per builder.
		/// </summary>
		private static readonly Dictionary<int, FunctionPanelLabelAdaptor> s_fxLabelFunctionPanelLabelAdaptors = new Dictionary<int, FunctionPanelLabelAdaptor>();

		/// <summary>
		/// Static and keyed by FunctionGroupSpecifier, so each specifier maps to at most one
		/// intercancel set; a second entry under the same key needs the indexer, since
		/// Dictionary.Add throws on a duplicate key.
		/// </summary>
		private static readonly Dictionary<FunctionGroupSpecifier, GroupSelectionFunctionIntercancelSet> s_paramsSelectionIntercancelSets = new Dictionary<FunctionGroupSpecifier, GroupSelectionFunctionIntercancelSet>();

		/// <summary>
		/// Holds a single legend string.
		/// </summary>
		private static readonly string[] s_fxParamsSelectLegends = new[]
			{
				"FXParamsSelect"
			};

		/// <summary>
		/// Fixed sizes for effects whose count does not depend on the rack variant; MEQ, multi-tap
		/// delay, parametric EQ, dynamic EQ and AutoGain sizes instead come from the per-type
		/// helpers below.
		/// </summary>
		public const int NumGraphicEQBands = 32;
		public const int NumMEQBands = 32;
		public const int NumDrawEQBands = 32;
		public const int NumDeNoiserGains = 6;
		public const int NumMultiBandCompBands = 3;
		public const int NumJellyfishPhaseScopeLegs = 8;
		public const int NumSubSynthBands = 4;
		public const int DynamicEQNumPagedCtrls = 8; // number of controls presented per paged view

		public FxGroups()
			: base()
		{
		}

		#region Overrides

		/// <summary>
		/// Prefix groups come first, then slot and strip groups; with "Effects" the overall DSP
		/// group is named "EffectsFXOverallDsp", and with "ChannelDetails" it is
		/// "ChannelDetailsFXOverallDsp".
		/// </summary>
		protected override void BuildControlGroups()
		{
			foreach (string controlIdPrefix in new[] { "Effects", "ChannelDetails" })
			{
				BuildOverallDspControlGroups(controlIdPrefix);
				BuildScreenControlGroups(controlIdPrefix);
				BuildGlobalFxBayLabelControlGroups(controlIdPrefix);
			}

			BuildFxSlotControlGroups();
			BuildFxStripControlGroups();
		}

		/// <summary>
		/// Builds in the order overall DSP, screen, strip, slot, which differs from the control
		/// group order where slots come before strips.
		/// </summary>
		protected override void BuildFunctionGroups()
		{
			BuildOverallDspFunctionGroups();
			BuildScreenFunctionGroups();
			BuildFxStripFunctionGroups();
			BuildFxSlotFunctionGroups();
		}

		protected override void BuildHelperFunctions()
		{
			// the rack object builder needs to make a function group when the Scene is switched, but it gets invoked when an EffectsRack is made, at which point the function group can no longer be added to the Scene
			// so the call is registered for the first time it's used
			RackObjectBuilder.RegisterCallbackWhenRackObjectUsedForFirstTime(BuildEffectsRackObjectHelperFunctions);
			BuildControlHelperFunctions();
		}

		/// <summary>
		/// Only global selection functions are built here.
		/// </summary>
		protected override void BuildSelectionFunctions()
		{
			BuildGlobalSelectionFunctions();
		}

		#endregion Overrides

		private ControlGroupId GetControlGroupId(string controlGroupName, int index = 0)
		{
			// Every group id built through this helper has AssignerRegularity.PerChan and a count
			// of 1; only the name and index vary.
			return new ControlGroupId(controlGroupName, AssignerRegularity.PerChan, 1, index);
		}

		/// <summary>
		/// Every control name takes the same prefix as the group, so the "Effects" pass adds
		/// controls such as "EffectsNumFxSlotsInUse" and "EffectsOverallDspUsage", five in all.
		/// </summary>
		private void BuildOverallDspControlGroups(string prefix)
		{
			ControlGroup overallDspGroup = new ControlGroup(GetControlGroupId(prefix + "FXOverallDsp"));
			overallDspGroup.AddControl(prefix + "MaxFxSlotsAllowedInUse");
			overallDspGroup.AddControl(prefix + "MaxFxSlotsAllowedDsp");
			overallDspGroup.AddControl(prefix + "NumFxSlotsInUse");
			overallDspGroup.AddControl(prefix + "NumFxSlotsWithDsp");
			overallDspGroup.AddControl(prefix + "OverallDspUsage");
		}

		#region Utilities

		/// <summary>
		/// An iterator: each enumeration yields the three MEQ variants afresh in the order 8, 16,
		/// 24, with no collection stored.
		/// </summary>
		public static IEnumerable<EffectsRackType> MEQEffectsRackTypes
		{
			get
			{
				yield return EffectsRackType.MEQ8;
				yield return EffectsRackType.MEQ16;
				yield return EffectsRackType.MEQ24;
			}
		}

		/// <summary>
		/// Returns the enum member's own name for the three MEQ variants; any other rack type gives
		/// an empty string.
		/// </summary>
		public static string GetMEQTypeName(EffectsRackType meqType)
		{
			switch (meqType)
			{
				case EffectsRackType.MEQ8:
					return "MEQ8";
				case EffectsRackType.MEQ16:
					return "MEQ16";
				case EffectsRackType.MEQ24:
					return "MEQ24";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// The size matches the number in the variant name; a non-MEQ type gives 0.
		/// </summary>
		public static int GetMEQSize(EffectsRackType meqType)
		{
			switch (meqType)
			{
				case EffectsRackType.MEQ8:
					return 8;
				case EffectsRackType.MEQ16:
					return 16;
				case EffectsRackType.MEQ24:
					return 24;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Yields the unnumbered MultiTapDelay first, then the 4-tap and 2-tap variants.
		/// </summary>
		public static IEnumerable<EffectsRackType> MultiTapDelayEffectsRackTypes
		{
			get
			{
				yield return EffectsRackType.MultiTapDelay;
				yield return EffectsRackType.Multi4TapDelay;
				yield return EffectsRackType.Multi2TapDelay;
			}
		}

		public static string GetMultiTapDelayTypeName(EffectsRackType multiTapType)
		{
			switch (multiTapType)
			{
				case EffectsRackType.MultiTapDelay:
					return "MultiTapDelay";
				case EffectsRackType.Multi4TapDelay:
					return "Multi4TapDelay";
				case EffectsRackType.Multi2TapDelay:
					return "Multi2TapDelay";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// The unnumbered MultiTapDelay has 6 taps, Multi4TapDelay 4 and Multi2TapDelay 2; any
		/// other type gives 0.
		/// </summary>
		public static int GetMultiTapDelayNumTaps(EffectsRackType multiTapType)
		{
			switch (multiTapType)
			{
				case EffectsRackType.MultiTapDelay:
					return 6;
				case EffectsRackType.Multi4TapDelay:
					return 4;
				case EffectsRackType.Multi2TapDelay:
					return 2;
				default:
					return 0;
			}
		}

		public static IEnumerable<EffectsRackType> ParametricEQEffectsRackTypes
		{
			get
			{
				yield return EffectsRackType.ParametricEQ;
				yield return EffectsRackType.Parametric6EQ;
			}
		}

		public static string GetParametricEQTypeName(EffectsRackType parametricEQType)
		{
			switch (parametricEQType)
			{
				case EffectsRackType.ParametricEQ:
					return "ParametricEQ";
				case EffectsRackType.Parametric6EQ:
					return "Parametric6EQ";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// The unnumbered ParametricEQ has 10 bands and Parametric6EQ 6; other types give 0.
		/// </summary>
		public static int GetParametricEQNumBands(EffectsRackType parametricEQType)
		{
			switch (parametricEQType)
			{
				case EffectsRackType.ParametricEQ:
					return 10;
				case EffectsRackType.Parametric6EQ:
					return 6;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Yield order is DynamicEQ, DynamicEQ2, DynamicEQ1, which is not in ascending band count.
		/// </summary>
		public static IEnumerable<EffectsRackType> DynamicEQEffectsRackTypes
		{
			get
			{
				yield return EffectsRackType.DynamicEQ;
				yield return EffectsRackType.DynamicEQ2;
				yield return EffectsRackType.DynamicEQ1;
			}
		}

		public static string GetDynamicEQTypeName(EffectsRackType dynamicEQType)
		{
			switch (dynamicEQType)
			{
				case EffectsRackType.DynamicEQ:
					return "DynamicEQ";
				case EffectsRackType.DynamicEQ2:
					return "DynamicEQ2";
				case EffectsRackType.DynamicEQ1:
					return "DynamicEQ1";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// The unnumbered DynamicEQ has 4 bands; the numbered variants have the band count in their
		/// name; other types give 0.
		/// </summary>
		public static int GetDynamicEQNumBands(EffectsRackType dynamicEQType)
		{
			switch (dynamicEQType)
			{
				case EffectsRackType.DynamicEQ:
					return 4;
				case EffectsRackType.DynamicEQ2:
					return 2;
				case EffectsRackType.DynamicEQ1:
					return 1;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Six reverb hall variants; unlike the other families there is no size helper, only a name
		/// lookup.
		/// </summary>
		public static IEnumerable<EffectsRackType> ReverbHallEffectsRackTypes
		{
			get
			{
				yield return EffectsRackType.ReverbHall;
				yield return EffectsRackType.ReverbHallRecordingRoom;
				yield return EffectsRackType.ReverbHallStadium;
				yield return EffectsRackType.ReverbHallCathedral;
				yield return EffectsRackType.ReverbHallTight;
				yield return EffectsRackType.ReverbHallAmbient;
			}
		}

		public static string GetReverbHallTypeName(EffectsRackType reverbHallType)
		{
			switch (reverbHallType)
			{
				case EffectsRackType.ReverbHall:
					return "ReverbHall";
				case EffectsRackType.ReverbHallRecordingRoom:
					return "ReverbHallRecordingRoom";
				case EffectsRackType.ReverbHallStadium:
					return "ReverbHallStadium";
				case EffectsRackType.ReverbHallCathedral:
					return "ReverbHallCathedral";
				case EffectsRackType.ReverbHallTight:
					return "ReverbHallTight";
				case EffectsRackType.ReverbHallAmbient:
					return "ReverbHallAmbient";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Variants are yielded in ascending size from 4 to 24.
		/// </summary>
		public static IEnumerable<EffectsRackType> AutoGainEffectsRackTypes
		{
			get
			{
				yield return EffectsRackType.AutoGain4;
				yield return EffectsRackType.AutoGain8;
				yield return EffectsRackType.AutoGain12;
				yield return EffectsRackType.AutoGain16;
				yield return EffectsRackType.AutoGain24;
			}
		}

		public static string GetAutoGainTypeName(EffectsRackType autoGainType)
		{
			switch (autoGainType)
			{
				case EffectsRackType.AutoGain4:
					return "AutoGain4";
				case EffectsRackType.AutoGain8:
					return "AutoGain8";
				case EffectsRackType.AutoGain12:
					return "AutoGain12";
				case EffectsRackType.AutoGain16:
					return "AutoGain16";
				case EffectsRackType.AutoGain24:
					return "AutoGain24";
				default:
					return string.Empty;
			}
		}

		public static int GetAutoGainSize(EffectsRackType autoGainType)
		{
			switch (autoGainType)
			{
				case EffectsRackType.AutoGain4:
					return 4;
				case EffectsRackType.AutoGain8:
					return 8;
				case EffectsRackType.AutoGain12:
					return 12;
				case EffectsRackType.AutoGain16:
					return 16;
				case EffectsRackType.AutoGain24:
					return 24;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Rounds the size up to whole pages of 8: AutoGain12 gives 12 / 8 = 1 with remainder 4, so
		/// 2 pages, AutoGain24 gives exactly 3, and AutoGain4 gives 0 plus one partial page, so 1.
		/// A non-AutoGain type has size 0, so it yields 0 pages.
		/// </summary>
		public static int GetAutoGainPages(EffectsRackType autoGainType)
		{
			int numPages = GetAutoGainSize(autoGainType) / 8;
			// Looks the size up a second time instead of reusing a local; the result is the same
			// because GetAutoGainSize depends only on its argument.
			return GetAutoGainSize(autoGainType) % 8 == 0 ? numPages : numPages + 1;
		}
		#endregion Utilities
	}
}
