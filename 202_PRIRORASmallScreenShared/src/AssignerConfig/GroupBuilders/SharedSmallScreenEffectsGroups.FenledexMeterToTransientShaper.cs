/*
 * Builds the assigner groups for three effects screens: a sound-level meter, a transfer-function
 * analyser and a transient shaper. Each screen gets a ControlGroup whose id comes from the
 * ControlGroupSpecifier, filled by a fluent chain of AddControl calls. The meter and analyser also
 * get an EffectFunctionGroup tied to an EffectsRackType and filled by AddFunction calls. A control
 * and its function are linked only by their position in the two chains, so the order of calls is
 * the contract between the two lists. Every builder is private and static, uses only its specifier
 * argument and returns a new group, so no state is shared between them.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    public partial class SharedSmallScreenEffectsGroups: GroupBuilder
    {
        /// <summary>
        /// Control group for the sound-level meter screen. The order of controls must match
        /// BuildFenledexMeterFunctionGroup entry for entry.
        /// </summary>
        private static ControlGroup BuildFenledexMeterControlGroup(ControlGroupSpecifier nameToken)
        {
            // The id is derived from the specifier with the "FxFenledexMeter" key, so different
            // specifiers yield separate groups for the same screen. Order is the pairing order:
            // Fast is the eighth control here and FENLEDEXMeterTWeightFast is the eighth function,
            // so they pair. Z, A and C in positions 11 to 13 line up with FWeightZ, FWeightA and
            // FWeightC in the same way.
            return new ControlGroup(nameToken.ToControlGroupId("FxFenledexMeter"))
                .AddControl("FxFenledexMeter.Auto")
                .AddControl("FxFenledexMeter.AutoCalib")
                .AddControl("FxFenledexMeter.AutoCalibLevel")
                .AddControl("FxFenledexMeter.Sens")
                .AddControl("FxFenledexMeter.MicSensitivity")
                .AddControl("FxFenledexMeter.CalibrationGain")
                .AddControl("FxFenledexMeter.UnCal")
                .AddControl("FxFenledexMeter.Fast")
                .AddControl("FxFenledexMeter.Slow")
                .AddControl("FxFenledexMeter.Impulse")
                .AddControl("FxFenledexMeter.Z")
                .AddControl("FxFenledexMeter.A")
                .AddControl("FxFenledexMeter.C")
                .AddControl("FxFenledexMeter.Meter")
                .AddControl("FxFenledexMeter.MeterText")
                .AddControl("FxFenledexMeter.FsMeterText");
        }

        /// <summary>
        /// Function group for the sound-level meter, paired by position with the controls in
        /// BuildFenledexMeterControlGroup. Each group has 16 entries, so the i-th control drives the i-th function.
        /// </summary>
        private static FunctionGroup BuildFenledexMeterFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            // FENLEDEXMeterFenledex appears twice because the Meter and MeterText controls both show the
            // same level. Collapsing the duplicate would shift FENLEDEXMeterFs onto MeterText and leave
            // FsMeterText without a function.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxFenledexMeterFunctions"), EffectsRackType.FENLEDEXMeter)
                .AddFunction("FENLEDEXMeterCalibModeAuto", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FENLEDEXMeterAutoCalib", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FENLEDEXMeterAutoCalibLevel", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FENLEDEXMeterCalibModeSensitivity", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FENLEDEXMeterMicSensitivity", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FENLEDEXSensitivityCalibGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FENLEDEXMeterCalibModeUncalibrated", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FENLEDEXMeterTWeightFast", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FENLEDEXMeterTWeightSlow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FENLEDEXMeterTWeightImpulse", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FENLEDEXMeterFWeightZ", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FENLEDEXMeterFWeightA", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FENLEDEXMeterFWeightC", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FENLEDEXMeterFenledex", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FENLEDEXMeterFenledex", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FENLEDEXMeterFs", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        }

        /// <summary>
        /// Control group for the transfer-function analyser screen. Its order is the pairing key
        /// for BuildTransferFunctionAnalyserFunctionGroup: 32 controls against 32 function entries, counting the two NoFunctionId
        /// placeholders.
        /// </summary>
        private static ControlGroup BuildTransferFunctionAnalyserControlGroup(ControlGroupSpecifier nameToken)
        {
            // Controls run as follows: main-view and alternate-view graph toggles, the view
            // switch, play and the two reset buttons, the graph displays, the IR zoom, scroll and
            // centre actions, then delay and threshold settings. Traced by position, ResetIr and
            // ResetTf are the ninth and tenth controls and fall on the two NoFunctionId entries.
            // TfRefDelayStr and CopyToRefDelayStr are the 27th and 29th and both land on
            // TfAnalyser.RefDelay.
            return new ControlGroup(nameToken.ToControlGroupId("FxTfAnalyser"))
                .AddControl("FxTfAnalyser.Main.ShowMag")
                .AddControl("FxTfAnalyser.Main.ShowPhase")
                .AddControl("FxTfAnalyser.Main.ShowIr")
                .AddControl("FxTfAnalyser.Alt.ShowMag")
                .AddControl("FxTfAnalyser.Alt.ShowPhase")
                .AddControl("FxTfAnalyser.Alt.ShowIr")
                .AddControl("FxTfAnalyser.SelectAlt")
                .AddControl("FxTfAnalyser.Play")
                .AddControl("FxTfAnalyser.ResetIr")
                .AddControl("FxTfAnalyser.ResetTf")
                .AddControl("FxTfAnalyser.Graph.Coh")
                .AddControl("FxTfAnalyser.Graph.Mag")
                .AddControl("FxTfAnalyser.Graph.Phase")
                .AddControl("FxTfAnalyser.Graph.Ir")
                .AddControl("FxTfAnalyser.Graph.IrRange")
                .AddControl("FxTfAnalyser.IrZoomInAndScrollMeterVals")
                .AddControl("FxTfAnalyser.IrZoomOutAndScrollMeterVals")
                .AddControl("FxTfAnalyser.IrZoomReset")
                .AddControl("FxTfAnalyser.IrScrollLeft")
                .AddControl("FxTfAnalyser.IrScrollRight")
                .AddControl("FxTfAnalyser.IrScrollMeterVals")
                .AddControl("FxTfAnalyser.IrCentreOnVisiblePeak")
                .AddControl("FxTfAnalyser.IrCentreOnVisiblePeakAndZoomIn")
                .AddControl("FxTfAnalyser.IrCentreOnVisiblePeakAndZoomOut")
                .AddControl("FxTfAnalyser.IrCentreOnVisiblePeakAndResetZoom")
                .AddControl("FxTfAnalyser.IrDisplayMode")
                .AddControl("FxTfAnalyser.TfRefDelayStr")
                .AddControl("FxTfAnalyser.Meter.MeasuredDelay")
                .AddControl("FxTfAnalyser.CopyToRefDelayStr")
                .AddControl("FxTfAnalyser.CohBlankThresh")
                .AddControl("FxTfAnalyser.MeterSlotFreqs");
        }

        /// <summary>
        /// Function group for the transfer-function analyser. Its entries pair by position with the
        /// controls in BuildTransferFunctionAnalyserControlGroup, so the two lists must keep the same length and order.
        /// Adding, removing or reordering an entry here without the matching control shifts every
        /// later control onto the wrong function.
        /// </summary>
        private static FunctionGroup BuildTransferFunctionAnalyserFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            // Pairing is by position only, so function ids need not echo control names; for
            // example the 23rd control, IrCentreOnVisiblePeakAndZoomIn, pairs with
            // FxTfAnalyser.IrCentreOnPeakAndZoomIn. The two NoFunctionId entries hold the slots of
            // the reset controls; dropping them would move TfCoherence from position 11 to 9, onto
            // ResetIr, and shift every later entry by two. Most entries are PerRackObject with 0,
            // 0 and the AudioServer location. SelectAltView instead takes regularity, regular
            // value and index from the specifier and uses the Here location. The four
            // centre-on-peak entries also use Here, and they pass 1 rather than 0 as the first
            // numeric argument. TfAnalyser.RefDelay appears twice on purpose to match the two
            // delay controls.
            FunctionGroup functionGroup = new EffectFunctionGroup(
                nameToken.ToFunctionGroupId("FxTfAnalyserFunctions"),
                    EffectsRackType.TransferFunctionAnalyser)
                 .AddFunction("TfAnalyser.GraphSelect.Main.Mag", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.GraphSelect.Main.Phase", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.GraphSelect.Main.Ir", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.GraphSelect.Alt.Mag", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.GraphSelect.Alt.Phase", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.GraphSelect.Alt.Ir", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.SelectAltView", nameToken.Regularity, nameToken.Regular, nameToken.Index, AssignerFunctionLocation.Here)
                 .AddFunction("TfAnalyser.Play", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction(NoFunctionId).AddFunction(NoFunctionId)
                 .AddFunction("TfAnalyser.Graph.TfCoherence", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.Graph.TfMagDb", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.Graph.TfPhaseDeg", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.Graph.Ir", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.Graph.IrDisplayRangeMs", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.IrZoom.InAndScrollMeterVals", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.IrZoom.OutAndScrollMeterVals", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.IrZoom.Reset", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.IrMeterCentreSample.ScrollL", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.IrMeterCentreSample.ScrollR", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.IrMeterCentreSample.ScrollMeterVals", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("FxTfAnalyser.IrCentreOnVisiblePeak", AssignerRegularity.PerRackObject, 1, 0, AssignerFunctionLocation.Here)
                 .AddFunction("FxTfAnalyser.IrCentreOnPeakAndZoomIn", AssignerRegularity.PerRackObject, 1, 0, AssignerFunctionLocation.Here)
                 .AddFunction("FxTfAnalyser.IrCentreOnPeakAndZoomOut", AssignerRegularity.PerRackObject, 1, 0, AssignerFunctionLocation.Here)
                 .AddFunction("FxTfAnalyser.IrCentreOnPeakAndResetZoom", AssignerRegularity.PerRackObject, 1, 0, AssignerFunctionLocation.Here)
                 .AddFunction("TfAnalyser.IrDisplay", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.RefDelay", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.Meter.IrPeakDelayMs", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.RefDelay", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.CohBlankThresh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 .AddFunction("TfAnalyser.MeterSlotFreqs", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                 ;
            // The chain ends before this line, so the AddFunction calls above make up the whole
            // group and nothing is added after it.
            return functionGroup;
        }

        /// <summary>
        /// Builds the transient-shaper control group under the "FxTransientShaper" id from the
        /// specifier. As with the meter and analyser, the order of these controls is the position
        /// order that a function list would have to follow entry for entry. That makes inserting or
        /// reordering controls a change to the pairing and not just to the layout.
        /// </summary>
        private static ControlGroup BuildTransientShaperControlGroup(ControlGroupSpecifier nameToken)
        {
            // Three of the value controls are each followed directly by their display control:
            // Gain and GainDisplay, Amount and AmountDisplay, OutGain and OutGainDisplay. Speed,
            // Invert and Audition have no display entry and sit between the amount pair and the
            // output-gain pair, giving nine controls in all.
            return new ControlGroup(nameToken.ToControlGroupId("FxTransientShaper"))
                .AddControl("FxTransientShaper.Gain")
                .AddControl("FxTransientShaper.GainDisplay")
                .AddControl("FxTransientShaper.Amount")
                .AddControl("FxTransientShaper.AmountDisplay")
                .AddControl("FxTransientShaper.Speed")
                .AddControl("FxTransientShaper.Invert")
                .AddControl("FxTransientShaper.Audition")
                .AddControl("FxTransientShaper.OutGain")
                .AddControl("FxTransientShaper.OutGainDisplay");
        }
    }
}
