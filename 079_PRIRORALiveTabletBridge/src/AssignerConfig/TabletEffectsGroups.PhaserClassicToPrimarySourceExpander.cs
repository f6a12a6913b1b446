/*
 * Builds, for three tablet effect panels (classic phaser, pitch shifter and primary source
 * expander), a control group naming the tablet's controls and a function group naming audio-server
 * functions for the matching effects rack type. Each control group id comes from the caller's
 * specifier plus a name built from the tablet instance prefix, while each function group id uses a
 * fixed name with no prefix. Within each pair, the control list and function list have the same
 * length and order, so a function lines up by position with a control. The builders are private
 * static, keep no state, and each call starts from a new group object.
 */
namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
	using PRIRORA.AssignerGroups;
	using PRIRORA.GraphicsAssignerLib;
	using PRIRORA.NetworkTypes;

	public partial class TabletEffectsGroups : GroupBuilder
	{
		/// <summary>
		/// Control names are the group name plus a dotted suffix, so with prefix "Tab1" the first
		/// control is "Tab1FxPhaserClassic.Mix". Each setting has a value control followed by its
		/// Display control, giving 12 controls in six pairs.
		/// </summary>
		private static ControlGroup BuildPhaserClassicControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
		{
			string groupName = tabletInstancePrefix + "FxPhaserClassic";

			// The same string seeds both the group id and every control name, so two tablet
			// instances with different prefixes get distinct ids and distinct control names.
			return new ControlGroup(groupSpec.ToControlGroupId(groupName))
				.AddControl(groupName + ".Mix")
				.AddControl(groupName + ".MixDisplay")
				.AddControl(groupName + ".Poles")
				.AddControl(groupName + ".PolesDisplay")
				.AddControl(groupName + ".Freq")
				.AddControl(groupName + ".FreqDisplay")
				.AddControl(groupName + ".Feedback")
				.AddControl(groupName + ".FeedbackDisplay")
				.AddControl(groupName + ".ModRate")
				.AddControl(groupName + ".ModRateDisplay")
				.AddControl(groupName + ".ModDepth")
				.AddControl(groupName + ".ModDepthDisplay")
				;

		}

		/// <summary>
		/// Takes no tablet prefix, so the id built from "FxPhaserClassicFunctions" is the same for
		/// every tablet instance. The group is tied to the PhaserClassic rack type.
		/// </summary>
		private static FunctionGroup BuildPhaserClassicFunctionGroup(FunctionGroupSpecifier groupSpec)
		{
			FunctionGroup groupOfEffectFunctions = new EffectFunctionGroup(
				groupSpec.ToFunctionGroupId(
					"FxPhaserClassicFunctions"),
				EffectsRackType.PhaserClassic);

			// Each function name appears twice, once at the position of a value control and once
			// at its Display control. For example, entries 1 and 2 are PhaserClassicMix, beside
			// Mix and MixDisplay. All 12 entries are per rack object and located on the audio
			// server, with both numeric arguments at 0.
			return groupOfEffectFunctions
				.AddFunction("PhaserClassicMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PhaserClassicMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

				.AddFunction("PhaserClassicPoles", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PhaserClassicPoles", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

				.AddFunction("PhaserClassicFrequency", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PhaserClassicFrequency", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

				.AddFunction("PhaserClassicFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PhaserClassicFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

				.AddFunction("PhaserClassicModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PhaserClassicModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

				.AddFunction("PhaserClassicModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PhaserClassicModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				;

		}

		/// <summary>
		/// Same layout as the phaser group, except each value control is followed by a Label
		/// control. The last two entries are single semitone step controls rather than a
		/// value/label pair, for 12 controls in all.
		/// </summary>
		private static ControlGroup BuildPitchShifterControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
		{
			string groupName = tabletInstancePrefix + "FxPitchShifter";

			return new ControlGroup(groupSpec.ToControlGroupId(groupName))
				.AddControl(groupName + ".Mix")
				.AddControl(groupName + ".MixLabel")
				.AddControl(groupName + ".Pitch")
				.AddControl(groupName + ".PitchLabel")
				.AddControl(groupName + ".PitchFine")
				.AddControl(groupName + ".PitchFineLabel")
				.AddControl(groupName + ".Delay")
				.AddControl(groupName + ".DelayLabel")
				.AddControl(groupName + ".Feedback")
				.AddControl(groupName + ".FeedbackLabel")
				.AddControl(groupName + ".PitchDecSemiTone")
				.AddControl(groupName + ".PitchIncSemiTone")
				;
		}

		/// <summary>
		/// Tied to the PitchShifter rack type under a fixed id name with no tablet prefix, so it
		/// matches every instance of the pitch shifter control group.
		/// </summary>
		private static FunctionGroup BuildPitchShifterFunctionGroup(FunctionGroupSpecifier groupSpec)
		{
			FunctionGroup groupOfEffectFunctions = new EffectFunctionGroup(
				groupSpec.ToFunctionGroupId(
					"FxPitchShifterFunctions"),
				EffectsRackType.PitchShifter);

			// The first ten entries are five names each listed twice, matching a value control and
			// its Label. The fine pitch function keeps its dotted name "PitchShifterPitch.Fine".
			// The last two are distinct functions, SemiToneDec and SemiToneInc, at the positions
			// of PitchDecSemiTone and PitchIncSemiTone, keeping the count at 12.
			return groupOfEffectFunctions
				.AddFunction("PitchShifterMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PitchShifterMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

				.AddFunction("PitchShifterPitch", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PitchShifterPitch", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

				.AddFunction("PitchShifterPitch.Fine", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PitchShifterPitch.Fine", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

				.AddFunction("PitchShifterDelay", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PitchShifterDelay", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

				.AddFunction("PitchShifterFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PitchShifterFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

				.AddFunction("PitchShifterSemiToneDec", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PitchShifterSemiToneInc", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				;
		}

		/// <summary>
		/// The expander panel has 26 controls: three switches; four parameters, each with a string
		/// control, a value control and a Select control; two meters; five time-constant choices;
		/// two detector-mode choices; and two tab meters.
		/// </summary>
		private static ControlGroup BuildPrimarySourcerExpanderControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
		{
			string groupName = tabletInstancePrefix + "FxPSE";

			// Unlike the other two panels, the time-constant and detector-mode choices get one
			// control each, so every choice is its own named control rather than a value/display
			// pair.
			return new ControlGroup(groupSpec.ToControlGroupId(groupName))
				.AddControl(groupName + ".InState")
				.AddControl(groupName + ".UseExternalKey")
				.AddControl(groupName + ".ExpanderSidechainSolo")
				.AddControl(groupName + ".ThresholdStr")
				.AddControl(groupName + ".Threshold")
				.AddControl(groupName + ".SelectThreshold")
				.AddControl(groupName + ".DepthStr")
				.AddControl(groupName + ".Depth")
				.AddControl(groupName + ".SelectDepth")
				.AddControl(groupName + ".LpfFreqStr")
				.AddControl(groupName + ".LpfFreq")
				.AddControl(groupName + ".SelectLpfFreq")
				.AddControl(groupName + ".HpfFreqStr")
				.AddControl(groupName + ".HpfFreq")
				.AddControl(groupName + ".SelectHpfFreq")
				.AddControl(groupName + ".MeterExpanderLevel")
				.AddControl(groupName + ".MeterExpanderGain")
				.AddControl(groupName + ".TimeConst.Slowest")
				.AddControl(groupName + ".TimeConst.Slow")
				.AddControl(groupName + ".TimeConst.Medium")
				.AddControl(groupName + ".TimeConst.Fast")
				.AddControl(groupName + ".TimeConst.Fastest")
				.AddControl(groupName + ".DetectorMode.Peak")
				.AddControl(groupName + ".DetectorMode.RMS")
				.AddControl(groupName + ".TabSidechainLevelMeter")
				.AddControl(groupName + ".TabGainReductionMeter")
				;
		}

		/// <summary>
		/// Tied to the PrimarySourceExpander rack type under the fixed id name "FxPSEFunctions".
		/// Its 26 entries line up by position with the 26 controls of
		/// BuildPrimarySourcerExpanderControlGroup.
		/// </summary>
		private static FunctionGroup BuildPrimarySourceExpanderFunctionGroup(FunctionGroupSpecifier groupSpec)
		{
			FunctionGroup groupOfEffectFunctions = new EffectFunctionGroup(
				groupSpec.ToFunctionGroupId(
					"FxPSEFunctions"),
				EffectsRackType.PrimarySourceExpander);

			// Threshold, depth, LPF frequency and HPF frequency each list their function name for
			// the string and value controls, and NoFunctionId fills the Select control's slot. For
			// example, threshold entries 4 to 6 match ThresholdStr, Threshold and SelectThreshold.
			// The two meter functions appear twice: at 16 and 17 beside MeterExpanderLevel and
			// MeterExpanderGain, and again at 25 and 26 beside TabSidechainLevelMeter and
			// TabGainReductionMeter. Each time-constant and detector-mode choice has its own
			// function name.
			return groupOfEffectFunctions
				.AddFunction("PrimarySourceExpanderIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PSEUseExtKey", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PSEExpScSolo", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PSEThresh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PSEThresh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
					.AddFunction(NoFunctionId) // Select threshold
				.AddFunction("PSEDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PSEDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
					.AddFunction(NoFunctionId) // Select depth
				.AddFunction("PSELpfFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PSELpfFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
					.AddFunction(NoFunctionId) // Select LPF freq
				.AddFunction("PSEHpfFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PSEHpfFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
					.AddFunction(NoFunctionId) // Select HPF freq
				.AddFunction("PSEMeter.ExpanderLevelLn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PSEMeter.ExpanderGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

				.AddFunction("PSETimeConst.Slowest",AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PSETimeConst.Slow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PSETimeConst.Medium", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PSETimeConst.Fast", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PSETimeConst.Fastest", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PSEDetectMode.Peak", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PSEDetectMode.Rms", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)


				.AddFunction("PSEMeter.ExpanderLevelLn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("PSEMeter.ExpanderGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				;
		}
	}
}
