/*
 * Builds the assigner's control groups and function groups for five effects rack types: a
 * Lissajous phase scope, a listen-mic compressor, a loudness meter, an Lt/Rt decoder and an Lt/Rt
 * down-mixer. They are static members of a partial group-builder class. Each effect has a pair of
 * builders: one creates a ControlGroup whose id comes from the given ControlGroupSpecifier and
 * lists control paths under an "Fx" prefix, and the other creates an EffectFunctionGroup tied to
 * an EffectsRackType and lists function names. Within each pair the two lists have the same length
 * and related names in the same order. Every function entry is placed on the audio server, and
 * every control entry passes null for its three trailing arguments.
 */
using PRIRORA.AssignerGroups;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {



		/// <summary>
		/// Lists nineteen scope controls in a fixed order that LissajousPhaseScopeFunctions follows
		/// entry for entry, so a control added, removed or moved here needs the same change there.
		/// The id is taken from nameToken with the base name "FxLissajousPhaseScope", the same
		/// prefix every control path here begins with.
		/// </summary>
		private static ControlGroup LissajousPhaseScopeControls(ControlGroupSpecifier nameToken)
		{
			return new ControlGroup(nameToken.ToControlGroupId("FxLissajousPhaseScope"))
				.AddControl("FxLissajousPhaseScope.BasicPanel.ReferenceBar", null, null, null)
				.AddControl("FxLissajousPhaseScope.BasicPanel.ReferenceDisplay", null, null, null)
				.AddControl("FxLissajousPhaseScope.BasicPanel.CorrelationMeter", null, null, null)
				.AddControl("FxLissajousPhaseScope.BasicPanel.LeqMeter", null, null, null)
				.AddControl("FxLissajousPhaseScope.BasicPanel.MeterTypeInput", null, null, null)
				.AddControl("FxLissajousPhaseScope.BasicPanel.PeakHoldTimeInput", null, null, null)
				.AddControl("FxLissajousPhaseScope.BasicPanel.LeqIntegrationInput", null, null, null)
				.AddControl("FxLissajousPhaseScope.BasicPanel.ReferenceMarker", null, null, null)
				.AddControl("FxLissajousPhaseScope.BasicPanel.SignalMeter", null, null, null)
				.AddControl("FxLissajousPhaseScope.BasicPanel.SignalMeterAttack", null, null, null)
				.AddControl("FxLissajousPhaseScope.BasicPanel.SignalMeterRelease", null, null, null)
				.AddControl("FxLissajousPhaseScope.BasicPanel.SignalMeterReference", null, null, null)
				.AddControl("FxLissajousPhaseScope.BasicPanel.SignalMeterType", null, null, null)
				.AddControl("FxLissajousPhaseScope.BasicPanel.SignalMeterPeakHoldTime", null, null, null)
				.AddControl("FxLissajousPhaseScope.LissajousGraph.Graph", null, null, null)
				.AddControl("FxLissajousPhaseScope.LissajousGraph.Zoom", null, null, null)
				.AddControl("FxLissajousPhaseScope.YPhaseInvert", null, null, null)
				.AddControl("FxLissajousPhaseScope.XPhaseInvert", null, null, null)
				.AddControl("FxLissajousPhaseScope.ZoomBar", null, null, null)
			;
		}

        /// <summary>
        /// Returns nineteen function entries that line up by position with the controls in
        /// LissajousPhaseScopeControls. Several names repeat, one per matching control.
        /// LissajousPhaseScopeReference appears four times, for ReferenceBar, ReferenceDisplay,
        /// ReferenceMarker and SignalMeterReference. MeterType and PeakHoldTime each appear twice,
        /// once for the basic panel and once for the signal meter. Zoom appears twice, for
        /// LissajousGraph.Zoom and for ZoomBar.
        /// </summary>
        private static FunctionGroup LissajousPhaseScopeFunctions(FunctionGroupSpecifier nameToken)
        {
            // The third argument is null here, as for the listen-mic compressor, while the
            // loudness meter and both Lt/Rt groups pass a string ending in ".Visible" in that
            // position.
            var group = new GraphicsAssignerLib.EffectFunctionGroup(nameToken.ToFunctionGroupId("FxLissajousPhaseScopeFunctions"), NetworkTypes.EffectsRackType.LissajousPhaseScope, null);
			// The two LissajousPhaseScopePhaseInvert entries, for YPhaseInvert and then
			// XPhaseInvert, differ only in the fourth argument, 0 and then 1. That is the only
			// nonzero value in that position anywhere in this file, so it is the sole difference
			// between the two entries and must stay attached to the second one if they are
			// reordered. The signal-meter run maps SignalMeterAttack to AttackRate and
			// SignalMeterRelease to ReleaseRate.
			return group
				.AddFunction("LissajousPhaseScopeReference", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopeReference", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopeCorrelationMeter", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopeLeqMeter", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopeMeterType", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopePeakHoldTime", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopeLeqIntegration", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopeReference", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopeSignalMeter", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopeAttackRate", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopeReleaseRate", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopeReference", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopeMeterType", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopePeakHoldTime", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopeGraph", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopeZoom", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopePhaseInvert", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopePhaseInvert", NetworkTypes.AssignerRegularity.PerRackObject, 0, 1, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LissajousPhaseScopeZoom", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
			;
        }

		/// <summary>
		/// Lists nine compressor controls, where each value control is followed by its display.
		/// Both entries of each pair map to the same function name in ListenMicCompFunctions, in
		/// the same order.
		/// </summary>
		private static ControlGroup ListenMicCompControls(ControlGroupSpecifier nameToken)
		{
			return new ControlGroup(nameToken.ToControlGroupId("FxListenMicComp"))
				.AddControl("FxListenMicComp.SideChainSoloButton", null, null, null)
				.AddControl("FxListenMicComp.UseExternalKeyButton", null, null, null)
				.AddControl("FxListenMicComp.Mix", null, null, null)
				.AddControl("FxListenMicComp.MixDisplay", null, null, null)
				.AddControl("FxListenMicComp.Comp", null, null, null)
				.AddControl("FxListenMicComp.CompDisplay", null, null, null)
				.AddControl("FxListenMicComp.MakeUp", null, null, null)
				.AddControl("FxListenMicComp.MakeUpDisplay", null, null, null)
				.AddControl("FxListenMicComp.EQButton", null, null, null)
			;
		}

        private static FunctionGroup ListenMicCompFunctions(FunctionGroupSpecifier nameToken)
        {
            // Built with the ListenMicComp rack type and a null third argument, like the phase
            // scope group.
            var group = new GraphicsAssignerLib.EffectFunctionGroup(nameToken.ToFunctionGroupId("FxListenMicCompFunctions"), NetworkTypes.EffectsRackType.ListenMicComp, null);
			// Mix, Amount and MakeUp each appear twice back to back, matching the Mix/MixDisplay,
			// Comp/CompDisplay and MakeUp/MakeUpDisplay pairs, so the Comp control corresponds to
			// ListenMicCompAmount. The momentary solo and external-key entries come first to match
			// SideChainSoloButton and UseExternalKeyButton, and EqIn comes last for EQButton.
			return group
				.AddFunction("ListenMicCompMomentaryScSolo", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("ListenMicCompUseExternalKey", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("ListenMicCompMix", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("ListenMicCompMix", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("ListenMicCompAmount", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("ListenMicCompAmount", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("ListenMicCompMakeUp", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("ListenMicCompMakeUp", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("ListenMicCompEqIn", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
			;
        }

		/// <summary>
		/// Lists sixteen loudness controls. The two Timer entries correspond to
		/// LoudnessMeterRunningSamples and SampleRate in the function list. Start, Stop and Reset
		/// map to LoudnessMeterStart, LoudnessMeterStop and LoudnessMeterResetMeters.
		/// </summary>
		private static ControlGroup LoudnessMeterControls(ControlGroupSpecifier nameToken)
		{
			return new ControlGroup(nameToken.ToControlGroupId("FxLoudnessMeter"))
				.AddControl("FxLoudnessMeter.MomentaryPower", null, null, null)
				.AddControl("FxLoudnessMeter.ShortTermPower", null, null, null)
				.AddControl("FxLoudnessMeter.PeakMomentaryPower", null, null, null)
				.AddControl("FxLoudnessMeter.PeakShortTermPower", null, null, null)
				.AddControl("FxLoudnessMeter.IntegratedPower", null, null, null)
				.AddControl("FxLoudnessMeter.LoudnessRange", null, null, null)
				.AddControl("FxLoudnessMeter.LoudnessRangeMin", null, null, null)
				.AddControl("FxLoudnessMeter.LoudnessRangeMax", null, null, null)
				.AddControl("FxLoudnessMeter.Timer.Meter", null, null, null)
				.AddControl("FxLoudnessMeter.Timer.SampleRateEnum", null, null, null)
				.AddControl("FxLoudnessMeter.Mode", null, null, null)
				.AddControl("FxLoudnessMeter.Start", null, null, null)
				.AddControl("FxLoudnessMeter.Stop", null, null, null)
				.AddControl("FxLoudnessMeter.Reset", null, null, null)
				.AddControl("FxLoudnessMeter.Settings", null, null, null)
				.AddControl("FxLoudnessMeter.GlobalControl", null, null, null)
			;
		}

        /// <summary>
        /// Entry order follows LoudnessMeterControls. SampleRate sits tenth, right after
        /// LoudnessMeterRunningSamples, matching Timer.SampleRateEnum after Timer.Meter, so
        /// inserting an entry ahead of it on one side only shifts every later pairing.
        /// </summary>
        private static FunctionGroup LoudnessMeterFunctions(FunctionGroupSpecifier nameToken)
        {
            // Unlike the first two function groups, this one passes "LoudnessMeter.Visible" as the
            // third constructor argument instead of null.
            var group = new GraphicsAssignerLib.EffectFunctionGroup(nameToken.ToFunctionGroupId("FxLoudnessMeterFunctions"), NetworkTypes.EffectsRackType.LoudnessMeter, "LoudnessMeter.Visible");
			// Only the SampleRate entry uses AssignerRegularity.PerConsole, and only it lacks the
			// LoudnessMeter prefix. Every other entry in this file is Normal.
			return group
				.AddFunction("LoudnessMeterMomentaryPower", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LoudnessMeterShortTermPower", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LoudnessMeterPeakMomentaryPower", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LoudnessMeterPeakShortTermPower", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LoudnessMeterIntegratedPower", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LoudnessMeterLoudnessRange", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LoudnessMeterLoudnessRangeMin", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LoudnessMeterLoudnessRangeMax", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LoudnessMeterRunningSamples", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("SampleRate", NetworkTypes.AssignerRegularity.PerConsole, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LoudnessMeterMode", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LoudnessMeterStart", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LoudnessMeterStop", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LoudnessMeterResetMeters", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LoudnessMeterSettings", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
				.AddFunction("LoudnessMeterGlobalControl", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
			;
        }

		/// <summary>
		/// The Lt/Rt decoder exposes a single control, its output meter, paired with the single
		/// entry in LtRtDecoderFunctions.
		/// </summary>
		private static ControlGroup LtRtDecoderControls(ControlGroupSpecifier nameToken)
		{
			return new ControlGroup(nameToken.ToControlGroupId("FxLtRtDecoder"))
				.AddControl("FxLtRtDecoder.OutputMeter", null, null, null)
			;
		}

        private static FunctionGroup LtRtDecoderFunctions(FunctionGroupSpecifier nameToken)
        {
            // Uses the LtRtDecoder rack type with "LtRtDecoder.Visible" as its third argument. Its
            // only function entry is the output meter, placed on the audio server like every other
            // entry here.
            var group = new GraphicsAssignerLib.EffectFunctionGroup(nameToken.ToFunctionGroupId("FxLtRtDecoderFunctions"), NetworkTypes.EffectsRackType.LtRtDecoder, "LtRtDecoder.Visible");
			return group
				.AddFunction("LtRtDecoderOutputMeter", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
			;
        }

		/// <summary>
		/// Has the same one-control shape as the decoder, but the control path ends in
		/// LtRtOutputMeter while its function is named LtRtDownMixerOutputMeter.
		/// </summary>
		private static ControlGroup LtRtDownMixerControls(ControlGroupSpecifier nameToken)
		{
			return new ControlGroup(nameToken.ToControlGroupId("FxLtRtDownMixer"))
				.AddControl("FxLtRtDownMixer.LtRtOutputMeter", null, null, null)
			;
		}

        private static FunctionGroup LtRtDownMixerFunctions(FunctionGroupSpecifier nameToken)
        {
            // Built like the decoder's function group, with the LtRtDownMixer rack type and the
            // "LtRtDownMixer.Visible" string as its third argument.
            var group = new GraphicsAssignerLib.EffectFunctionGroup(nameToken.ToFunctionGroupId("FxLtRtDownMixerFunctions"), NetworkTypes.EffectsRackType.LtRtDownMixer, "LtRtDownMixer.Visible");
			return group
				.AddFunction("LtRtDownMixerOutputMeter", NetworkTypes.AssignerRegularity.PerRackObject, 0, 0, NetworkTypes.AssignerFunctionLocation.AudioServer)
			;
        }

    }
}
