/*
 * Builds the assigner groups for three tablet effects: the simple delay, the rack gate and the
 * gated reverb. Each Build method creates a new group, fills it through chained Add calls and
 * returns it. None of them touches shared state, so they can be called in any order. Control
 * groups name tablet controls as a prefix plus a dotted field. Function groups are
 * EffectFunctionGroup instances tied to one EffectsRackType, and every function is registered as
 * PerRackObject at AudioServer. The gate and gated reverb function lists have the same length and
 * order as their control lists, with one function name for each control.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
	public partial class TabletEffectsGroups : GroupBuilder
	{
		#region Simple delay parameter groups
		/// <summary>
		/// Returns the function group for a simple delay rack type, and the type passed in decides
		/// both the group id and the function names.
		/// </summary>
		private static FunctionGroup BuildSimpleDelayFunctionGroup(FunctionGroupSpecifier groupSpec, EffectsRackType type)
		{
			// Only ShortSimpleDelay gets the "Short" prefix, and any other type gets an empty
			// prefix. ShortSimpleDelay therefore gives the group "FxShortSimpleDelayFunctions" and
			// functions such as "ShortSimpleDelayMix", while any other type gives
			// "FxSimpleDelayFunctions" and "SimpleDelayMix".
			string tabletInstancePrefix = (type == EffectsRackType.ShortSimpleDelay ? "Short" : "");

			// The group also carries the passed rack type, so the Short and plain variants differ
			// in both their id and their type.
			var functionGroup = new EffectFunctionGroup(groupSpec.ToFunctionGroupId("Fx" + tabletInstancePrefix + "SimpleDelayFunctions"), type);
			// Most names are added twice in a row, the same pattern the gate and reverb lists use,
			// where each pair faces a value control and its Display control. TempoLink and
			// NoteValue are added once, which gives 18 entries in all.
			functionGroup.AddFunction(tabletInstancePrefix + "SimpleDelayMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction(tabletInstancePrefix + "SimpleDelayMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction(tabletInstancePrefix + "SimpleDelayDspDelayTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction(tabletInstancePrefix + "SimpleDelayDspDelayTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction(tabletInstancePrefix + "SimpleDelayFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction(tabletInstancePrefix + "SimpleDelayFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction(tabletInstancePrefix + "SimpleDelayLowPass", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction(tabletInstancePrefix + "SimpleDelayLowPass", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction(tabletInstancePrefix + "SimpleDelayHighPass", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction(tabletInstancePrefix + "SimpleDelayHighPass", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction(tabletInstancePrefix + "SimpleDelayModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction(tabletInstancePrefix + "SimpleDelayModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction(tabletInstancePrefix + "SimpleDelayModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction(tabletInstancePrefix + "SimpleDelayModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction(tabletInstancePrefix + "SimpleDelayTempoLink", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction(tabletInstancePrefix + "SimpleDelayDelayTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction(tabletInstancePrefix + "SimpleDelayDelayTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction(tabletInstancePrefix + "SimpleDelayNoteValue", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
			return functionGroup;
		}
		#endregion

		#region Rack gate parameter groups
		/// <summary>
		/// Builds the gate's control group. The given prefix goes in front of both the group id and
		/// every control name; with an empty prefix, for example, the controls read
		/// "FxRackGate.Threshold" and so on.
		/// </summary>
		private static ControlGroup BuildRackGateControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
		{
			string tabletGatePrefix = tabletInstancePrefix + "FxRackGate";

			// The id comes from the prefix-plus-FxRackGate string alone, without the dotted
			// suffixes the controls carry.
			var group = new ControlGroup(groupSpec.ToControlGroupId(tabletGatePrefix));
			// Most settings appear as a value control followed by its Display control. This order
			// lines up one-to-one with the 23 functions of BuildRackGateFunctionGroup; for
			// example, Threshold and ThresholdDisplay both face RackGateThreshold, and
			// TrafficLightMeterIn faces RackGateIn.
			group.AddControl(tabletGatePrefix + ".RMSMode")
				 .AddControl(tabletGatePrefix + ".PeakMode")
				 .AddControl(tabletGatePrefix + ".TrafficLightMeter")
				 .AddControl(tabletGatePrefix + ".TrafficLightMeterIn")
				 .AddControl(tabletGatePrefix + ".FiltersIn")
				 .AddControl(tabletGatePrefix + ".SideChainSolo")
				 .AddControl(tabletGatePrefix + ".ExternalSideChain")
				 .AddControl(tabletGatePrefix + ".Threshold")
				 .AddControl(tabletGatePrefix + ".ThresholdDisplay")
				 .AddControl(tabletGatePrefix + ".Range")
				 .AddControl(tabletGatePrefix + ".RangeDisplay")
				 .AddControl(tabletGatePrefix + ".HpfFreq")
				 .AddControl(tabletGatePrefix + ".HpfFreqDisplay")
				 .AddControl(tabletGatePrefix + ".LpfFreq")
				 .AddControl(tabletGatePrefix + ".LpfFreqDisplay")
				 .AddControl(tabletGatePrefix + ".Attack")
				 .AddControl(tabletGatePrefix + ".AttackDisplay")
				 .AddControl(tabletGatePrefix + ".Release")
				 .AddControl(tabletGatePrefix + ".ReleaseDisplay")
				 .AddControl(tabletGatePrefix + ".Hold")
				 .AddControl(tabletGatePrefix + ".HoldDisplay")
				 .AddControl(tabletGatePrefix + ".TabletGateMeter")
				 .AddControl(tabletGatePrefix + ".DuckMode");
			return group;
		}

		/// <summary>
		/// Unlike the control group, this takes no prefix, so its id is always built from
		/// "FxRackGateFunctions" and its type is always RackGate, whatever prefix the matching
		/// control group was given.
		/// </summary>
		private static FunctionGroup BuildRackGateFunctionGroup(FunctionGroupSpecifier groupSpec)
		{
			var functionGroup = new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxRackGateFunctions"), EffectsRackType.RackGate);
			// RackGateStatusMeter is listed twice: third, against TrafficLightMeter, and second to
			// last, against TabletGateMeter. Each setting with a Display control has its function
			// name repeated in a row, such as RackGateAttack for Attack and AttackDisplay.
			// Inserting or removing an entry here without the same change in the control list
			// shifts every later pairing.
			functionGroup.AddFunction("RackGateLevelModeRMS", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateLevelModePeak", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateStatusMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateFiltersIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateMomentaryScSolo", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateExternalSidechain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateThreshold", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateThreshold", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateRange", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateRange", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateHpfFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateHpfFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateLpfFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateLpfFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateAttack", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateAttack", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateRelease", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateRelease", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateHold", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateHold", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateStatusMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("RackGateDuckMode", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
			return functionGroup;
		}
		#endregion

		#region Reverb gated parameter groups
		/// <summary>
		/// Has the same shape as the gate control group. The prefix heads both the id built from
		/// prefix plus "FxReverbGated" and each dotted control name.
		/// </summary>
		private static ControlGroup BuildReverbGatedControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
		{
			string tabletVerbPrefix = tabletInstancePrefix + "FxReverbGated";

			var group = new ControlGroup(groupSpec.ToControlGroupId(tabletVerbPrefix));
			// Holds seven settings, each a value control followed by its Display control, for 14
			// entries. These match, in order, the 14 functions of BuildReverbGatedFunctionGroup;
			// GateRelease faces ReverbGatedGateReleaseTime, and Threshold faces
			// ReverbGatedGateThreshold.
			group.AddControl(tabletVerbPrefix + ".Mix")
				 .AddControl(tabletVerbPrefix + ".MixDisplay")
				 .AddControl(tabletVerbPrefix + ".VerbSize")
				 .AddControl(tabletVerbPrefix + ".VerbSizeDisplay")
				 .AddControl(tabletVerbPrefix + ".VerbDiffusion")
				 .AddControl(tabletVerbPrefix + ".VerbDiffusionDisplay")
				 .AddControl(tabletVerbPrefix + ".VerbColour")
				 .AddControl(tabletVerbPrefix + ".VerbColourDisplay")
				 .AddControl(tabletVerbPrefix + ".GateTime")
				 .AddControl(tabletVerbPrefix + ".GateTimeDisplay")
				 .AddControl(tabletVerbPrefix + ".GateRelease")
				 .AddControl(tabletVerbPrefix + ".GateReleaseDisplay")
				 .AddControl(tabletVerbPrefix + ".Threshold")
				 .AddControl(tabletVerbPrefix + ".ThresholdDisplay");
			return group;
		}

		/// <summary>
		/// Takes no prefix, so it always yields the id built from "FxReverbGatedFunctions" and the
		/// ReverbGated rack type.
		/// </summary>
		private static FunctionGroup BuildReverbGatedFunctionGroup(FunctionGroupSpecifier groupSpec)
		{
			var functionGroup = new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxReverbGatedFunctions"), EffectsRackType.ReverbGated);
			// Each function name is added twice in a row, once for each control in a value/Display
			// pair. The order must track BuildReverbGatedControlGroup, or the two lists stop
			// lining up by position.
			functionGroup.AddFunction("ReverbGatedMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("ReverbGatedMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("ReverbGatedVerbSize", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("ReverbGatedVerbSize", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("ReverbGatedVerbDiffusion", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("ReverbGatedVerbDiffusion", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("ReverbGatedVerbColour", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("ReverbGatedVerbColour", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("ReverbGatedGateTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("ReverbGatedGateTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("ReverbGatedGateReleaseTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("ReverbGatedGateReleaseTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("ReverbGatedGateThreshold", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
						 .AddFunction("ReverbGatedGateThreshold", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
			return functionGroup;
		}
		#endregion
	}
}
