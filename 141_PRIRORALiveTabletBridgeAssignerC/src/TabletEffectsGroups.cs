/*
 * Builds the assigner group trees for two effect racks: a function group for the multiband
 * compressor and a control group for the multi-tap delays. Both methods chain fluent Add calls on
 * one root group and nest child groups beneath it. Every group ID comes from the caller's
 * specifier, so the same layout can be repeated under different parents. Control and function
 * names are built by joining strings, so the spelling of each fragment decides the final
 * identifiers.
 */
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
	public partial class TabletEffectsGroups
		: GroupBuilder
	{
		/// <summary>
		/// Returns the root compressor function group. Its entries use the PerRackObject regularity
		/// and the AudioServer location, and per-band entries carry the band index as the fourth
		/// argument.
		/// </summary>
		private static FunctionGroup BuildMultiBandCompFunctionGroup(FunctionGroupSpecifier groupSpec)
		{
			// The order of this array sets the band index used below (Low is 0, Mid is 1, High is
			// 2) and the names of the per-band sub-groups.
			var bands = new string[] { "Low", "Mid", "High" };

			var multiBandCompGroup = new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxMultiBandCompFunctions"), EffectsRackType.MultiBandComp)
				.AddFunction("MultiBandCompLowFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("MultiBandCompLowFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("MultiBandCompHighFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("MultiBandCompHighFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("MultiBandCompMomentaryScSolo", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("MultiBandCompUseExternalKey", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);

			// Adds one button sub-group per band. For example, when i is 1 the sub-group ID ends
			// in "MidButtonFunctions", it selects "SelectMultiBandCompMid", and its reset entry
			// gets index 1.
			for (int i = 0; i < bands.Length; i++)
			{
				multiBandCompGroup
					.AddFunctionGroup(new EffectFunctionGroup(groupSpec.ToFunctionGroupId(bands[i] + "ButtonFunctions"), EffectsRackType.MultiBandComp
						)
						.AddFunction("SelectMultiBandComp" + bands[i])
						.AddFunction("MultiBandCompResetBand", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer));

			}
			// Meter entries are added in pairs whose band index goes 0, 0, 1, 1, 2, 2, after the
			// button sub-groups, so they follow them in the group's order.
			multiBandCompGroup
				.AddFunction("MultiBandCompMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("MultiBandCompMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("MultiBandCompMeter", AssignerRegularity.PerRackObject, 0, 1, AssignerFunctionLocation.AudioServer)
				.AddFunction("MultiBandCompMeter", AssignerRegularity.PerRackObject, 0, 1, AssignerFunctionLocation.AudioServer)
				.AddFunction("MultiBandCompMeter", AssignerRegularity.PerRackObject, 0, 2, AssignerFunctionLocation.AudioServer)
				.AddFunction("MultiBandCompMeter", AssignerRegularity.PerRackObject, 0, 2, AssignerFunctionLocation.AudioServer)
				.AddBlankFunctionGroup("PerBandPanelFunctions");

			// The panel counter is 1-based, giving ID suffixes "1" to "3", while the band index
			// passed is perBandPanel minus 1, so panel "1" is tied to band index 0 (Low).
			for (int perBandPanel = 1; perBandPanel <= bands.Length; perBandPanel++)
			{
				new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxMultiBandCompPerBandPanelFunctions." + perBandPanel.ToString()), EffectsRackType.MultiBandComp)
						.AddFunction("MultiBandCompThreshold", AssignerRegularity.PerRackObject, 0, perBandPanel - 1, AssignerFunctionLocation.AudioServer)
						.AddFunction("MultiBandCompThreshold", AssignerRegularity.PerRackObject, 0, perBandPanel - 1, AssignerFunctionLocation.AudioServer)
						.AddFunction("MultiBandCompRatio", AssignerRegularity.PerRackObject, 0, perBandPanel - 1, AssignerFunctionLocation.AudioServer)
						.AddFunction("MultiBandCompRatio", AssignerRegularity.PerRackObject, 0, perBandPanel - 1, AssignerFunctionLocation.AudioServer)
						.AddFunction("MultiBandCompAttack", AssignerRegularity.PerRackObject, 0, perBandPanel - 1, AssignerFunctionLocation.AudioServer)
						.AddFunction("MultiBandCompAttack", AssignerRegularity.PerRackObject, 0, perBandPanel - 1, AssignerFunctionLocation.AudioServer)
						.AddFunction("MultiBandCompRelease", AssignerRegularity.PerRackObject, 0, perBandPanel - 1, AssignerFunctionLocation.AudioServer)
						.AddFunction("MultiBandCompRelease", AssignerRegularity.PerRackObject, 0, perBandPanel - 1, AssignerFunctionLocation.AudioServer)
						.AddFunction("MultiBandCompKnee", AssignerRegularity.PerRackObject, 0, perBandPanel - 1, AssignerFunctionLocation.AudioServer)
						.AddFunction("MultiBandCompKnee", AssignerRegularity.PerRackObject, 0, perBandPanel - 1, AssignerFunctionLocation.AudioServer)
						.AddFunction("MultiBandCompMaxGR", AssignerRegularity.PerRackObject, 0, perBandPanel - 1, AssignerFunctionLocation.AudioServer)
						.AddFunction("MultiBandCompMaxGR", AssignerRegularity.PerRackObject, 0, perBandPanel - 1, AssignerFunctionLocation.AudioServer)
						.AddFunction("MultiBandCompMakeUp", AssignerRegularity.PerRackObject, 0, perBandPanel - 1, AssignerFunctionLocation.AudioServer)
						.AddFunction("MultiBandCompMakeUp", AssignerRegularity.PerRackObject, 0, perBandPanel - 1, AssignerFunctionLocation.AudioServer);
			}
			return multiBandCompGroup;
		}

		/// <summary>
		/// Returns a control group named from the tablet prefix and the tap count of the given
		/// delay type.
		/// </summary>
		private static ControlGroup BuildMultiTapDelayControlGroup(ControlGroupSpecifier groupSpec, EffectsRackType type, string tabletInstancePrefix)
		{
			int numTaps = 0;
			// Maps the rack type to a tap count. A type not listed here leaves numTaps at 0, which
			// gives a name containing "FxMulti0TapDelay".
			switch (type)
			{
				case EffectsRackType.MultiTapDelay:
					numTaps = 6;
					break;
				case EffectsRackType.Multi4TapDelay:
					numTaps = 4;
					break;
				case EffectsRackType.Multi2TapDelay:
					numTaps = 2;
					break;
			}
			// For example, the prefix "A" with Multi4TapDelay gives "AFxMulti4TapDelay".
			var multiTapDelayControlGroupName = tabletInstancePrefix + "FxMulti" + numTaps.ToString() + "TapDelay";

			// The top-level controls are named with the group name plus a dot and a suffix, such
			// as "AFxMulti4TapDelay.Mix".
			var multiTapDelayControlGroup = new ControlGroup(groupSpec.ToControlGroupId(multiTapDelayControlGroupName))
			   .AddControl(multiTapDelayControlGroupName + ".SelectPage1")
			   .AddControl(multiTapDelayControlGroupName + ".SelectPage2")
			   .AddControl(multiTapDelayControlGroupName + ".SelectPage3")
			   .AddControl(multiTapDelayControlGroupName + ".Mix")
			   .AddControl(multiTapDelayControlGroupName + ".MixDisplay");

			var taps = new string[] { "Left", "Right" };
			// The page sub-group's ID is the group name plus ".Page". It is attached as a child of
			// the root group and filled afterwards.
			var pages = new ControlGroup(groupSpec.ToControlGroupId(multiTapDelayControlGroupName + ".Page"));

			multiTapDelayControlGroup.AddControlGroup(pages);

			// Page controls have only the tap name as a prefix, such as "LeftGain", not the group
			// name. Each of the two fixed taps adds 20 controls, for 40 in total, whatever the
			// value of numTaps.
			foreach (var tap in taps.Select(tap => tap.ToString()))
			{
				pages
				   .AddControl(tap + "TempoLink")
				   .AddControl(tap + "DelayTimeTempo")
				   .AddControl(tap + "BPM")
				   .AddControl(tap + "NoteValue")
				   .AddControl(tap + "Gain")
				   .AddControl(tap + "GainDisplay")
				   .AddControl(tap + "Delay")
				   .AddControl(tap + "DelayDisplay")
				   .AddControl(tap + "Feedback")
				   .AddControl(tap + "FeedbackDisplay")
				   .AddControl(tap + "FilterFrequency")
				   .AddControl(tap + "FilterFrequencyDisplay")
				   .AddControl(tap + "ModRate")
				   .AddControl(tap + "ModRateDisplay")
				   .AddControl(tap + "ModDepth")
				   .AddControl(tap + "ModDepthDisplay")
				   .AddControl(tap + "FilterTypeOff")
				   .AddControl(tap + "FilterTypeLowPass")
				   .AddControl(tap + "FilterTypeHighPass")
				   .AddControl(tap + "FilterTypeBandPass");
			}


			// The returned root holds the five top-level controls, followed by the page sub-group.
			return multiTapDelayControlGroup;
		}
	}
}
