/*
 * Builds the assigner's function and control groups for three effects: tape echo, the simple delay
 * (short and standard variants) and the stereo downmixer. Each static method derives a group id
 * from the specifier it is given, creates the group and appends entries with one fluent chain. It
 * then returns the group or the chain's result. The methods share no state and need no call order;
 * the simple delay builders choose their naming prefix from the rack type passed in.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using static PRIRORA.AssignerGroups.GroupBuilderNetworkLocationHelpers;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
	/// <summary>
	/// Group builder for effects functions and controls.
	/// </summary>
	public partial class SharedSmallScreenEffectsGroups : GroupBuilder
	{
		/// <summary>
		/// Tape echo effect functions.
		/// </summary>
		static FunctionGroup BuildTapeEchoFunctionGroup (FunctionGroupSpecifier nameToken)
		{
			// The cast makes the chain resolve AddFunction on FunctionGroup, and the value of the
			// last AddFunction call is what the method returns. Every entry here is registered
			// with PerRackObject regularity.
			return
			((FunctionGroup) new
				EffectFunctionGroup (nameToken.ToFunctionGroupId ("FxTapeEchoFunctions"), EffectsRackType.TapeEcho)).AddFunction ("TapeEchoTempoLink", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoTime", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoMix", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoMix", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoDspDelayTime", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoDspDelayTime", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoRepeats", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoRepeats", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoWowAndFlutter", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoWowAndFlutter", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoDrive", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoDrive", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoBass", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoBass", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoTreble", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoTreble", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoOutputGain", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoOutputGain", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoTime", AssignerRegularity.PerRackObject).AddFunction ("TapeEchoNoteValue", AssignerRegularity.PerRackObject);
		}

		/// <summary>
		/// Template for the controls of a generic delay effect.
		/// </summary>
		static ControlGroup BuildSimpleDelayControlGroup (ControlGroupSpecifier nameToken, EffectsRackType rackType)
		{
			// Only ShortSimpleDelay selects the short prefix; any other rack type, including one
			// that is not a delay, falls through to "FxSimpleDelay". For example, ShortSimpleDelay
			// yields control names such as "FxShortSimpleDelay.Mix" and a group id built from
			// "FxShortSimpleDelay".
			var effectType = (rackType == EffectsRackType.ShortSimpleDelay) ? "FxShortSimpleDelay" : "FxSimpleDelay";

			// The first fourteen controls come in pairs, a value control followed by its "Display"
			// partner. The last four, the tempo link, tempo-based delay time, BPM and note value
			// controls, have no display partner.
			var group = new ControlGroup (nameToken.ToControlGroupId (effectType))
				.AddControl (effectType + ".Mix")
				.AddControl (effectType + ".MixDisplay")
				.AddControl (effectType + ".DelayTime")
				.AddControl (effectType + ".DelayTimeDisplay")
				.AddControl (effectType + ".Feedback")
				.AddControl (effectType + ".FeedbackDisplay")
				.AddControl (effectType + ".LowPass")
				.AddControl (effectType + ".LowPassDisplay")
				.AddControl (effectType + ".HighPass")
				.AddControl (effectType + ".HighPassDisplay")
				.AddControl (effectType + ".ModRate")
				.AddControl (effectType + ".ModRateDisplay")
				.AddControl (effectType + ".ModDepth")
				.AddControl (effectType + ".ModDepthDisplay")
				.AddControl (effectType + ".TempoLink")
				.AddControl (effectType + ".DelayTimeTempo")
				.AddControl (effectType + ".BPM")
				.AddControl (effectType + ".NoteValue");

			return group;
		}

		/// <summary>
		/// Template for the functions of a generic delay effect.
		/// </summary>
		static FunctionGroup BuildSimpleDelayFunctionGroup (FunctionGroupSpecifier nameToken, EffectsRackType rackType)
		{
			// The prefix is "Short" or empty, so the id is "FxShortSimpleDelayFunctions" or
			// "FxSimpleDelayFunctions", and the names become, for instance, "ShortSimpleDelayMix"
			// or "SimpleDelayMix". Unlike the control group, the rackType itself is also handed to
			// EffectFunctionGroup. Seven names, Mix through ModDepth, are each added twice: once
			// with the default regularity and once with PerRackObject.
			var format = (rackType == EffectsRackType.ShortSimpleDelay) ? "Short" : "";
			return
			((FunctionGroup) new
				EffectFunctionGroup (nameToken.ToFunctionGroupId ("Fx" + format + "SimpleDelayFunctions"), rackType))
				.AddFunction (format + "SimpleDelayMix")
				.AddFunction (format + "SimpleDelayMix", AssignerRegularity.PerRackObject)
				.AddFunction (format + "SimpleDelayDspDelayTime")
				.AddFunction (format + "SimpleDelayDspDelayTime", AssignerRegularity.PerRackObject)
				.AddFunction (format + "SimpleDelayFeedback")
				.AddFunction (format + "SimpleDelayFeedback", AssignerRegularity.PerRackObject)
				.AddFunction (format + "SimpleDelayLowPass")
				.AddFunction (format + "SimpleDelayLowPass", AssignerRegularity.PerRackObject)
				.AddFunction (format + "SimpleDelayHighPass")
				.AddFunction (format + "SimpleDelayHighPass", AssignerRegularity.PerRackObject)
				.AddFunction (format + "SimpleDelayModRate")
				.AddFunction (format + "SimpleDelayModRate", AssignerRegularity.PerRackObject)
				.AddFunction (format + "SimpleDelayModDepth")
				.AddFunction (format + "SimpleDelayModDepth", AssignerRegularity.PerRackObject)
				.AddFunction (format + "SimpleDelayTempoLink")
				.AddFunction (format + "SimpleDelayDelayTime", AssignerRegularity.PerRackObject)
				.AddFunction (format + "SimpleDelayDelayTime", AssignerRegularity.PerRackObject)
				.AddFunction (format + "SimpleDelayNoteValue");
		}

		/// <summary>
		/// Template for the controls of the Stereo Downmixer effect.
		/// </summary>
		static ControlGroup BuildStereoDownMixerControlGroup (ControlGroupSpecifier nameToken)
		{
			// Concatenating a string with an enum value uses the enum member's name, giving
			// "FxDownMixerStereo". This differs from the "FxStereoDownMixer" id used by the
			// function group.
			var effectType = "Fx" + EffectsRackType.DownMixerStereo;
			// Each level setting has a ".Real" and a ".Label" control, as does the talkback dim
			// setting. There are two meter controls, Meter1 and Meter2, and the switch-like
			// entries (talkback to output, tone, both fold-downs and solo) have a single control
			// each.
			var group = new ControlGroup (nameToken.ToControlGroupId (effectType))
				.AddControl (effectType + ".LeftRightLevel.Real")
				.AddControl (effectType + ".LeftRightLevel.Label")
				.AddControl (effectType + ".CentreLevel.Real")
				.AddControl (effectType + ".CentreLevel.Label")
				.AddControl (effectType + ".SurroundLevel.Real")
				.AddControl (effectType + ".SurroundLevel.Label")
				.AddControl (effectType + ".OutputLevel.Real")
				.AddControl (effectType + ".OutputLevel.Label")
				.AddControl (effectType + ".Meter1")
				.AddControl (effectType + ".Meter2")
				.AddControl (effectType + ".TbDim.Real")
				.AddControl (effectType + ".TbDim.Label")
				.AddControl (effectType + ".TbToOutput")
				.AddControl (effectType + ".Tone")
				.AddControl (effectType + ".DefaultFoldDown")
				.AddControl (effectType + ".AlternateFoldDown")
				.AddControl (effectType + ".Solo");
			return group;
		}

		/// <summary>
		/// Template for the functions of the Stereo Downmixer effect.
		/// </summary>
		static FunctionGroup BuildStereoDownMixerFunctionGroup (FunctionGroupSpecifier nameToken)
		{
			// The third constructor argument is the rack type's name followed by ".Visible", which
			// is "DownMixerStereo.Visible". The two simple delay builders do not pass such an
			// argument.
			var function = (FunctionGroup) new EffectFunctionGroup (nameToken.ToFunctionGroupId ("FxStereoDownMixer"), EffectsRackType.DownMixerStereo, EffectsRackType.DownMixerStereo + ".Visible");
			// The trims, output level, meter and talkback dim are each added with the default
			// regularity and again with PerRackObject. The meter's per-rack entry is the only one
			// that passes an explicit index of 1. The enable, fold-down and solo functions are
			// added once, with the default regularity only.
			return function.AddFunction ("DownMixerStereoFrontTrim")
				.AddFunction ("DownMixerStereoFrontTrim", AssignerRegularity.PerRackObject)
				.AddFunction ("DownMixerStereoCentreTrim")
				.AddFunction ("DownMixerStereoCentreTrim", AssignerRegularity.PerRackObject)
				.AddFunction ("DownMixerStereoSurroundTrim")
				.AddFunction ("DownMixerStereoSurroundTrim", AssignerRegularity.PerRackObject)
				.AddFunction ("DownMixerStereoOutputLevel")
				.AddFunction ("DownMixerStereoOutputLevel", AssignerRegularity.PerRackObject)
				.AddFunction ("DownMixerStereoMeter")
				.AddFunction ("DownMixerStereoMeter", AssignerRegularity.PerRackObject, index: 1)
				.AddFunction ("DownMixerStereoTalkbackDim")
				.AddFunction ("DownMixerStereoTalkbackDim", AssignerRegularity.PerRackObject)
				.AddFunction ("DownMixerStereoTalkbackEnable")
				.AddFunction ("DownMixerStereoToneEnable")
				.AddFunction ("DownMixerStereoDefaultFolddown")
				.AddFunction ("DownMixerStereoAlternateFolddown")
				.AddFunction ("DownMixerStereoSoloEnable");
		}
	}
}
