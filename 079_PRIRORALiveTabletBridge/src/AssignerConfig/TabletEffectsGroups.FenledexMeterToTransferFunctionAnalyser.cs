/*
 * Builds the assigner's group definitions for several tablet effects. Control groups list tablet
 * UI control names, and function groups list audio-server functions for an effects rack type.
 * Control group ids and control names start with the tablet instance prefix, so each tablet
 * instance gets its own set. Function group ids are built from fixed strings and never take the
 * prefix. Where one effect has both a control group and a function group here, the two hold the
 * same number of entries and their orders line up, so adding or moving an entry in one means doing
 * the same in the other. Every builder is static and keeps no state between calls.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
    public partial class TabletEffectsGroups : GroupBuilder
	{
        /// <summary>
        /// Builds the FENLEDEXMeter function group from 18 entries; every entry is per rack object,
        /// located on the audio server, and passes zero for both numeric arguments.
        /// </summary>
        private static FunctionGroup BuildFenledexMeterFunctionGroup(FunctionGroupSpecifier groupSpec)
		{
			// The group id comes from the fixed base "FxFenledexMeterFunctions" through the
			// specifier, not from any tablet prefix.
			return new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxFenledexMeterFunctions"), EffectsRackType.FENLEDEXMeter).
				AddFunction("FENLEDEXMeterCalibModeAuto", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("FENLEDEXMeterAutoCalib", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("FENLEDEXMeterAutoCalibLevel", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("FENLEDEXMeterCalibModeSensitivity", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("FENLEDEXMeterMicSensitivity", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("FENLEDEXSensitivityCalibGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("FENLEDEXMeterCalibModeUncalibrated", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("FENLEDEXMeterTWeightFast", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("FENLEDEXMeterTWeightSlow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("FENLEDEXMeterTWeightImpulse", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("FENLEDEXMeterFWeightZ", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("FENLEDEXMeterFWeightA", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("FENLEDEXMeterFWeightC", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("FENLEDEXMeterFenledex", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("FENLEDEXMeterFenledex", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("FENLEDEXMeterFs", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("FENLEDEXMeterFenledex", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("FENLEDEXMeterFenledex", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
		}

		/// <summary>
		/// Builds the SubSynth control group in three passes: four global gain and boost controls
		/// with their labels, four band meters, then nine controls for each of bands 1 to 4, giving
		/// 4 + 4 + 36 = 44 names. The pass order fixes the order of controls in the group, and
		/// BuildSubSynthFunctionGroup follows the same order.
		/// </summary>
		private static ControlGroup BuildSubSynthControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
		{
			// With prefix "T1" the base is "T1FxSubSynth", which is both the input for the group
			// id and the start of every control name.
			var controlGroupBase = tabletInstancePrefix + "FxSubSynth";

			var controlGroup = new ControlGroup(groupSpec.ToControlGroupId(controlGroupBase));

			foreach (var title in new[] { "SubGain", "SubGainLabel", "LfBoost", "LfBoostLabel" })
				controlGroup.AddControl($"{controlGroupBase}.{title}");

			foreach (var title in new[] { "Band1Meter", "Band2Meter", "Band3Meter", "Band4Meter" })
				controlGroup.AddControl($"{controlGroupBase}.{title}");

			// Per-band names put the band last, so band 2's gain becomes
			// "T1FxSubSynth.Gain.Band2"; all nine controls of band 1 are added before any of band
			// 2.
			for (var band = 1; band <= 4; band++)
				foreach (var title in new[] { "In", "Reset", "Gain", "GainLabel", "CentreFreq", "CentreFreqLabel", "Bandwidth", "BandwidthLabel", "Meter" })
					controlGroup.AddControl($"{controlGroupBase}.{title}.Band{band}");

			return controlGroup;
		}

		/// <summary>
		/// Builds the 44-entry SubSynth function group in the same three passes as the control
		/// group. The band index is passed as groupNumber, so entries for different bands differ by
		/// that argument rather than by name.
		/// </summary>
		private static FunctionGroup BuildSubSynthFunctionGroup(FunctionGroupSpecifier groupSpec)
		{
			// Only this group in the file passes a third constructor argument, the string
			// "SubSynth.Visible".
			var functionGroup = new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxSubSynthFunctions"), EffectsRackType.SubSynth, "SubSynth.Visible");

			// Each name appears twice, so the four entries line up with SubGain, SubGainLabel,
			// LfBoost and LfBoostLabel in the control group.
			foreach (var title in new[] { "SubGain", "SubGain", "LfBoost", "LfBoost" })
				functionGroup.AddFunction($"SubSynth{title}", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);

			for (var band = 1; band <= 4; band++)
			{
				// Bands are numbered 1 to 4 but groupNumber runs 0 to 3, so Band1Meter lines up
				// with SubSynthBandMeter at groupNumber 0.
				var groupNumber = band - 1;
				functionGroup.AddFunction($"SubSynthBandMeter", AssignerRegularity.PerRackObject, 0, groupNumber, AssignerFunctionLocation.AudioServer);
			}

			for (var band = 1; band <= 4; band++)
			{
				var groupNumber = band - 1;
				// The nine names per band mirror the nine per-band controls; BandGain,
				// BandCentreFreq and BandWidth appear twice to line up with each control and its
				// label. For example, band 3 gives SubSynthBandGain twice, both with groupNumber
				// 2.
				foreach (var title in new[] { "BandInState", "ResetBand", "BandGain", "BandGain", "BandCentreFreq", "BandCentreFreq", "BandWidth", "BandWidth", "BandMeter" })
					functionGroup.AddFunction($"SubSynth{title}", AssignerRegularity.PerRackObject, 0, groupNumber, AssignerFunctionLocation.AudioServer);
			}

			return functionGroup;
		}

		/// <summary>
		/// Builds the tape echo control group of 20 names under the prefixed "FxTapeEcho" base.
		/// Most settings come as a Bar and Display pair, while TempoLink, DelayTimeTempo, BPM and
		/// NoteValue are single controls.
		/// </summary>
		private static ControlGroup BuildTapeEchoControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
		{
			var controlGroupBase = tabletInstancePrefix + "FxTapeEcho";

			return new ControlGroup(groupSpec.ToControlGroupId(controlGroupBase)).
				AddControl($"{controlGroupBase}.TempoLink").
				AddControl($"{controlGroupBase}.DelayTimeTempo").
				AddControl($"{controlGroupBase}.MixBar").
				AddControl($"{controlGroupBase}.MixDisplay").
				AddControl($"{controlGroupBase}.TimeBar").
				AddControl($"{controlGroupBase}.TimeDisplay").
				AddControl($"{controlGroupBase}.RepeatsBar").
				AddControl($"{controlGroupBase}.RepeatsDisplay").
				AddControl($"{controlGroupBase}.WowAndFlutterBar").
				AddControl($"{controlGroupBase}.WowAndFlutterDisplay").
				AddControl($"{controlGroupBase}.DriveBar").
				AddControl($"{controlGroupBase}.DriveDisplay").
				AddControl($"{controlGroupBase}.BassBar").
				AddControl($"{controlGroupBase}.BassDisplay").
				AddControl($"{controlGroupBase}.TrebleBar").
				AddControl($"{controlGroupBase}.TrebleDisplay").
				AddControl($"{controlGroupBase}.OutputGainBar").
				AddControl($"{controlGroupBase}.OutputGainDisplay").
				AddControl($"{controlGroupBase}.BPM").
				AddControl($"{controlGroupBase}.NoteValue");
		}

		/// <summary>
		/// Builds the TapeEcho function group of 20 entries, each per rack object on the audio
		/// server with zero numeric arguments. The order follows BuildTapeEchoControlGroup, so each
		/// setting with a Bar and a Display control gets its function name twice in a row.
		/// TapeEchoTime appears once near the start, against DelayTimeTempo, and again just before
		/// TapeEchoNoteValue, against BPM.
		/// </summary>
		private static FunctionGroup BuildTapeEchoFunctionGroup(FunctionGroupSpecifier groupSpec)
		{
			// The positions of TimeBar and TimeDisplay line up with the two TapeEchoDspDelayTime
			// entries, not with TapeEchoTime.
			return new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxTapeEchoFunctions"), EffectsRackType.TapeEcho).
				AddFunction("TapeEchoTempoLink", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoDspDelayTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoDspDelayTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoRepeats", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoRepeats", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoWowAndFlutter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoWowAndFlutter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoDrive", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoDrive", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoBass", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoBass", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoTreble", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoTreble", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoOutputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoOutputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).
				AddFunction("TapeEchoNoteValue", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        }

        /// <summary>
        /// Builds the transfer function analyser control group of 30 names under the prefixed
        /// "FxTfAnalyser" base. Dotted segments such as Main, Alt, Graph and Meter nest names below
        /// the base, for example "T1FxTfAnalyser.Graph.Mag".
        /// </summary>
        private static ControlGroup BuildTransferFunctionAnalyserControlGroup(
            ControlGroupSpecifier groupSpec,
            string tabletInstancePrefix)
        {
            var controlGroupBase = tabletInstancePrefix + "FxTfAnalyser";

            // The Show toggles come first, for Main and then Alt, followed by the selection, play
            // and reset controls and the five Graph entries. The Ir zoom, scroll and centring
            // controls come next, and the five settings from Meter.MeasuredDelay to IrDisplayMode
            // close the list.
            return new ControlGroup(groupSpec.ToControlGroupId(controlGroupBase)).
                AddControl($"{controlGroupBase}.Main.ShowMag").
                AddControl($"{controlGroupBase}.Main.ShowPhase").
                AddControl($"{controlGroupBase}.Main.ShowIr").
                AddControl($"{controlGroupBase}.Alt.ShowMag").
                AddControl($"{controlGroupBase}.Alt.ShowPhase").
                AddControl($"{controlGroupBase}.Alt.ShowIr").
                AddControl($"{controlGroupBase}.SelectAlt").
                AddControl($"{controlGroupBase}.Play").
                AddControl($"{controlGroupBase}.ResetIr").
                AddControl($"{controlGroupBase}.ResetTf").
                AddControl($"{controlGroupBase}.Graph.Coh").
                AddControl($"{controlGroupBase}.Graph.Mag").
                AddControl($"{controlGroupBase}.Graph.Phase").
                AddControl($"{controlGroupBase}.Graph.Ir").
                AddControl($"{controlGroupBase}.Graph.IrRange").
                AddControl($"{controlGroupBase}.IrZoomInAndScrollMeterVals").
                AddControl($"{controlGroupBase}.IrZoomOutAndScrollMeterVals").
                AddControl($"{controlGroupBase}.IrZoomReset").
                AddControl($"{controlGroupBase}.IrScrollLeft").
                AddControl($"{controlGroupBase}.IrScrollRight").
                AddControl($"{controlGroupBase}.IrScrollMeterVals").
                AddControl($"{controlGroupBase}.IrCentreOnVisiblePeak").
                AddControl($"{controlGroupBase}.IrCentreOnVisiblePeakAndZoomIn").
                AddControl($"{controlGroupBase}.IrCentreOnVisiblePeakAndZoomOut").
                AddControl($"{controlGroupBase}.IrCentreOnVisiblePeakAndResetZoom").
                AddControl($"{controlGroupBase}.Meter.MeasuredDelay").
                AddControl($"{controlGroupBase}.CopyToRefDelayStr").
                AddControl($"{controlGroupBase}.CohBlankThresh").
                AddControl($"{controlGroupBase}.MeterSlotFreqs").
                AddControl($"{controlGroupBase}.IrDisplayMode");
        }
    }
}
