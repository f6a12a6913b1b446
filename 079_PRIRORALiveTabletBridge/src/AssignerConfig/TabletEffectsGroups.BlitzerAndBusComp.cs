/*
 * Builds, for one tablet instance, the named control groups for the Blitzer and Bus Comp effects
 * and the function group for the Blitzer rack effect. Each builder is a private static member of
 * this partial class. It turns a raw id string into a group id through the given specifier, then
 * chains fluent Add calls and returns the end of that chain. Control names are built from the
 * tablet prefix plus a fixed effect name, so each tablet instance gets its own control names. The
 * Blitzer function group id takes no prefix, so every caller gets the same id.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
	public partial class TabletEffectsGroups : GroupBuilder
	{
		/// <summary>
		/// Returns a control group whose control names all begin with the prefixed group name and
		/// differ only in a dot-separated suffix, so several tablets can carry the same set of
		/// controls without their names clashing.
		/// </summary>
		private static ControlGroup BuildBlitzerControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
		{
			// The prefix is joined directly to "FxBlitzer" with no separator. For example, "Tab1"
			// gives "Tab1FxBlitzer", and the ratio control becomes "Tab1FxBlitzer.RatioTwo". An
			// empty or null prefix gives plain "FxBlitzer", because C# string concatenation treats
			// null as empty.
			var controlGroupId = tabletInstancePrefix + "FxBlitzer";
			// Only the group id goes through ToControlGroupId; the control names below use the raw
			// unconverted string. Most parameters add a base control plus a companion with the
			// "Str" suffix. Ratio choices get one control each, and meters use a ".Meter."
			// sub-name or a "Tab...Meter" name.
			var ctrlGroup = new ControlGroup(groupSpec.ToControlGroupId(controlGroupId))
			//_______________________________________________________________________________________________
			// Blitzer (BlzState)
			.AddControl(controlGroupId + ".InState")
			//Blitzer   Ratio
			.AddControl(controlGroupId + ".RatioOne")
			.AddControl(controlGroupId + ".RatioOneFive")
			.AddControl(controlGroupId + ".RatioTwo")
			.AddControl(controlGroupId + ".RatioThree")
			.AddControl(controlGroupId + ".RatioFour")
			.AddControl(controlGroupId + ".RatioSix")
			.AddControl(controlGroupId + ".RatioEight")
			.AddControl(controlGroupId + ".RatioTen")
			.AddControl(controlGroupId + ".RatioTwenty")
			.AddControl(controlGroupId + ".RatioBlitz")
			//Blitzer   Input Gain
			.AddControl(controlGroupId + ".InputGain")	
			.AddControl(controlGroupId + ".InputGainStr")
			//Blitzer   Output Gain
			.AddControl(controlGroupId + ".OutputGain")
			.AddControl(controlGroupId + ".OutputGainStr")
			//Blitzer   Attack
			.AddControl(controlGroupId + ".Attack")
			.AddControl(controlGroupId + ".AttackStr")
			//Blitzer   Release
			.AddControl(controlGroupId + ".Release")
			.AddControl(controlGroupId + ".ReleaseStr")
			//Blitzer   Attack Mod
			.AddControl(controlGroupId + ".AttackMod")
			.AddControl(controlGroupId + ".AttackModStr")
			//Blitzer   Saturation
			.AddControl(controlGroupId + ".Saturation")
			.AddControl(controlGroupId + ".SaturationStr")
			//Blitzer   HPF Freq
			.AddControl(controlGroupId + ".HpfFreq")
			.AddControl(controlGroupId + ".HpfFreqStr")
			//Blitzer   Bell Freq
			.AddControl(controlGroupId + ".BellFreq")
			.AddControl(controlGroupId + ".BellFreqStr")
			//Blitzer   Bell Gain
			.AddControl(controlGroupId + ".BellGain")
			.AddControl(controlGroupId + ".BellGainStr")
			//Blitzer   Bell Q
			.AddControl(controlGroupId + ".BellQ")
			.AddControl(controlGroupId + ".BellQStr")
			//Blitzer   Dry Trim
			.AddControl(controlGroupId + ".DryTrim")
			.AddControl(controlGroupId + ".DryTrimStr")
			//Blitzer   Wet Mix
			.AddControl(controlGroupId + ".WetMix")
			.AddControl(controlGroupId + ".WetMixStr")

			.AddControl(controlGroupId + ".Meter.CompGain")
			.AddControl(controlGroupId + ".Meter.AttackMod")
			.AddControl(controlGroupId + ".Meter.Saturation")
			.AddControl(controlGroupId + ".TabGainReductionMeter")
			.AddControl(controlGroupId + ".TabAttackModMeter")
			.AddControl(controlGroupId + ".TabSaturationMeter")
			.AddControl(controlGroupId + ".AutoOutputGain")
			;
			// The whole chain is a single expression whose result is assigned to ctrlGroup. Any
			// new control must be chained before the closing semicolon above, or it will not be
			// part of the returned group.
			return ctrlGroup;
		}

		/// <summary>
		/// Unlike the control group builders, this one takes no tablet prefix. The function group
		/// id is always derived from the fixed string "FxBlitzerFunctions", whichever tablet asks
		/// for it.
		/// </summary>
		private static FunctionGroup BuildBlitzerFunctionGroup(FunctionGroupSpecifier groupSpec)
		{
			// The group is created as an EffectFunctionGroup tied to EffectsRackType.Blitzer and
			// returned as its FunctionGroup base. Every AddFunction call here passes
			// PerRackObject, two zeros and AudioServer, so only the name string varies from one
			// entry to the next. Ratio and meter entries use dotted names such as
			// "BlitzerRatio.Two", while the rest use single words such as "BlitzerAttack".
			return new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxBlitzerFunctions"), EffectsRackType.Blitzer)
				
				//Blitzer Enables
				.AddFunction("BlitzerIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerRatio.One", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerRatio.OneFive", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerRatio.Two", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerRatio.Three", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerRatio.Four", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerRatio.Six", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerRatio.Eight", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerRatio.Ten", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerRatio.Twenty", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerRatio.Blitz", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				
				// Blitzer Input Gain and Output Gain
				.AddFunction("BlitzerInputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerInputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerOutputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerOutputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				
				//Blitzer Attack and Release Controls
				.AddFunction("BlitzerAttack", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerAttack", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerRelease", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerRelease", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				
				//Blitzer Effect Controls		
				.AddFunction("BlitzerAttackMod", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerAttackMod", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerSaturation", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerSaturation", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerHpfFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerHpfFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerBellFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerBellFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerBellGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerBellGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerBellQ", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerBellQ", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerDryTrim", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerDryTrim", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerWetMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerWetMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

				//Blitzer Meters
				.AddFunction("BlitzerMeter.CompGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerMeter.AttackMod", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerMeter.Saturation", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerMeter.CompGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerMeter.AttackMod", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerMeter.Saturation", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BlitzerAutoOutputGainEnable", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				;
		}

		
		/// <summary>
		/// Builds the Bus Comp control group in the same way as the Blitzer one. Here the text
		/// companions carry the suffix "Label" rather than "Str". Attack, release and ratio are
		/// each given as one control per selectable step, for example AttackTenMs or ReleaseAuto,
		/// rather than one continuous control.
		/// </summary>
		private static ControlGroup BuildBusCompControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
		{
			// The prefix is again joined directly to the effect name. For example, "Tab1" gives
			// "Tab1FxBusComp", and the threshold control becomes "Tab1FxBusComp.Threshold". An
			// empty or null prefix gives plain "FxBusComp".
			var controlGroupId = tabletInstancePrefix + "FxBusComp";
			// The chain ends with ".EffectIn", and its semicolon closes the whole expression, so
			// any control added later must be inserted before that call's semicolon. The state and
			// mix controls come first, then the per-parameter controls, then the meters.
			var ctrlGroup = new ControlGroup(groupSpec.ToControlGroupId(controlGroupId))
			//_______________________________________________________________________________________________
			// Bus Comp (CompState)
			.AddControl(controlGroupId + ".Solo")
			.AddControl(controlGroupId + ".UseExternalKey")
			.AddControl(controlGroupId + ".Mix")
			.AddControl(controlGroupId + ".MixLabel")
			// Bus Comp   Input Gain
			.AddControl(controlGroupId + ".InputGain")
			.AddControl(controlGroupId + ".InputGainLabel")
			// Bus Comp   Threshold
			.AddControl(controlGroupId + ".Threshold")
			.AddControl(controlGroupId + ".ThresholdLabel")
			// Bus Comp   Make-up gain
			.AddControl(controlGroupId + ".MakeUp")
			.AddControl(controlGroupId + ".MakeUpLabel")
			// Bus Comp   Attack
			.AddControl(controlGroupId + ".AttackPointOneMs")
			.AddControl(controlGroupId + ".AttackPointThreeMs")
			.AddControl(controlGroupId + ".AttackOneMs")
			.AddControl(controlGroupId + ".AttackThreeMs")
			.AddControl(controlGroupId + ".AttackTenMs")
			.AddControl(controlGroupId + ".AttackThirtyMs")
			// Bus Comp   Release
			.AddControl(controlGroupId + ".ReleasePointOneSec")
			.AddControl(controlGroupId + ".ReleasePointThreeSec")
			.AddControl(controlGroupId + ".ReleasePointSixSec")
			.AddControl(controlGroupId + ".ReleaseOnePointTwoSec")
			.AddControl(controlGroupId + ".ReleaseAuto")
			// Bus Comp   Ratio
			.AddControl(controlGroupId + ".RatioTwo")
			.AddControl(controlGroupId + ".RatioFour")
			.AddControl(controlGroupId + ".RatioTwenty")
			// Bus Comp   SC  HPF Freq
			.AddControl(controlGroupId + ".ScHpfFreq")
			.AddControl(controlGroupId + ".ScHpfFreqLabel")
			// Bus Comp   Comp Meter
			.AddControl(controlGroupId + ".CompressionMeter")
			.AddControl(controlGroupId + ".TabCompressionMeter")

			.AddControl(controlGroupId + ".EffectIn");
			// Returns the group exactly as the chain built it; nothing else is added or checked
			// after construction.
			return ctrlGroup;	
		}
	}
}
