/*
 * Builds the assigner group definitions for several effects racks. Each effect gets a
 * ControlGroup, which lists control names prefixed with the effect's object name and a dot, and/or
 * a FunctionGroup, which is an EffectFunctionGroup bound to an EffectsRackType and lists function
 * names. Every builder is static, shares no state, and turns its base name into a group id through
 * the specifier passed in. Where both builders exist for an effect, the function list runs entry
 * for entry beside the control list. A function name is repeated wherever the controls pair a
 * value with its label or bar.
 */
using System.Collections.Generic;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// Eight reverb parameters are each added twice in a row, giving sixteen entries, with no
        /// path extension. The chain works because each AddFunction returns a group that can be
        /// returned as a FunctionGroup.
        /// </summary>
        private static FunctionGroup BuildReverbPlateFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            var rackType = EffectsRackType.ReverbPlate;
            var assignerFunctionGroup = nameToken.ToFunctionGroupId("FxReverbPlateFunctions");
            string pathExtension = null;
            var rackType1 = rackType;
            var functionGroup = new EffectFunctionGroup(assignerFunctionGroup, rackType1, pathExtension);
            return functionGroup
                .AddFunction("ReverbPlateMix")
                .AddFunction("ReverbPlateMix")
                .AddFunction("ReverbPlateERVerbMix")
                .AddFunction("ReverbPlateERVerbMix")
                .AddFunction("ReverbPlateVerbSize")
                .AddFunction("ReverbPlateVerbSize")
                .AddFunction("ReverbPlateVerbDecay")
                .AddFunction("ReverbPlateVerbDecay")
                .AddFunction("ReverbPlateVerbDiffusion")
                .AddFunction("ReverbPlateVerbDiffusion")
                .AddFunction("ReverbPlateVerbDampingLow")
                .AddFunction("ReverbPlateVerbDampingLow")
                .AddFunction("ReverbPlateVerbDampingHigh")
                .AddFunction("ReverbPlateVerbDampingHigh")
                .AddFunction("ReverbPlateVerbColour")
                .AddFunction("ReverbPlateVerbColour");
        }

        /// <summary>
        /// Every control name is the object name, a dot and a suffix, for example
        /// "FxSignalDetector.Bypass", giving six controls in this order.
        /// </summary>
        private static ControlGroup BuildSignalDetectorControlGroup(ControlGroupSpecifier nameToken)
        {
            var objectName = "FxSignalDetector";

            var controlGroup = new ControlGroup(nameToken.ToControlGroupId(objectName));

            controlGroup.AddControl(objectName + ".Bypass");
            controlGroup.AddControl(objectName + ".Meter");
            controlGroup.AddControl(objectName + ".ThresholdMarker");
            controlGroup.AddControl(objectName + ".SignalIsPresentLed");
            controlGroup.AddControl(objectName + ".Threshold");
            controlGroup.AddControl(objectName + ".ThresholdLabel");

            return controlGroup;
        }

        /// <summary>
        /// The id here uses the same base name as the control group, with no "Functions" suffix.
        /// The six names line up with the six signal detector controls. The three Threshold entries
        /// sit opposite ThresholdMarker, Threshold and ThresholdLabel.
        /// </summary>
        private static FunctionGroup BuildSignalDetectorFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            var objectName = "FxSignalDetector";

            var assignerFunctionGroup = nameToken.ToFunctionGroupId(objectName);

            string pathExtension = null;
            var rackType = EffectsRackType.SignalDetector;
            var rackType1 = rackType;
            // The path extension is null here, whereas the Summer, SubSynth and
            // StereoIdentGenerator function groups pass a ".Visible" path.
            var functionGroup = new EffectFunctionGroup(assignerFunctionGroup, rackType1, pathExtension);
            functionGroup.AddFunction("SignalDetectorBypass");
            functionGroup.AddFunction("SignalDetectorMeter");
            functionGroup.AddFunction("SignalDetectorThreshold");
            functionGroup.AddFunction("SignalDetectorSignalIsPresentLed");
            functionGroup.AddFunction("SignalDetectorThreshold");
            functionGroup.AddFunction("SignalDetectorThreshold");

            return functionGroup;
        }

        /// <summary>
        /// Seven controls. IdentType and GainOption each expose two option controls, and AlignLevel
        /// has a Real control and a Label control.
        /// </summary>
        private static ControlGroup BuildStereoIdentGeneratorControlGroup(ControlGroupSpecifier nameToken)
        {
            var controlGroup = new ControlGroup(nameToken.ToControlGroupId("FxStereoIdentGenerator"));
            controlGroup.AddControl("FxStereoIdentGenerator.IdentType.GLITS");
            controlGroup.AddControl("FxStereoIdentGenerator.IdentType.EBU");
            controlGroup.AddControl("FxStereoIdentGenerator.AlignLevel.Real");
            controlGroup.AddControl("FxStereoIdentGenerator.AlignLevel.Label");
            controlGroup.AddControl("FxStereoIdentGenerator.GainOption.MS");
            controlGroup.AddControl("FxStereoIdentGenerator.GainOption.PMS");
            controlGroup.AddControl("FxStereoIdentGenerator.Generate");
            return controlGroup;
        }

        /// <summary>
        /// This group shares its base name with the control group and lists seven functions in the
        /// same order as its controls. The option functions keep their dotted suffixes, for example
        /// "StereoIdentGeneratorIdentType.EBU" opposite "FxStereoIdentGenerator.IdentType.EBU".
        /// AlignLevel appears twice, opposite Real and Label.
        /// </summary>
        private static FunctionGroup BuildStereoIdentGeneratorFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            FunctionGroupId assignerFunctionGroup1 = nameToken.ToFunctionGroupId("FxStereoIdentGenerator");
            string pathExtension = "StereoIdentGenerator.Visible";
            EffectsRackType rackType = EffectsRackType.StereoIdentGenerator;
            EffectsRackType rackType1 = rackType;
            EffectFunctionGroup functionGroup = new EffectFunctionGroup(assignerFunctionGroup1, rackType1, pathExtension);
            functionGroup.AddFunction("StereoIdentGeneratorIdentType.GLITS");
            functionGroup.AddFunction("StereoIdentGeneratorIdentType.EBU");
            functionGroup.AddFunction("StereoIdentGeneratorAlignLevel");
            functionGroup.AddFunction("StereoIdentGeneratorAlignLevel");
            functionGroup.AddFunction("StereoIdentGeneratorGainOption.MS");
            functionGroup.AddFunction("StereoIdentGeneratorGainOption.PMS");
            functionGroup.AddFunction("StereoIdentGeneratorGenerate");
            return functionGroup;
        }

        /// <summary>
        /// Nine stereo monitoring controls, covering the mono state, left inversion, mono source
        /// and destination choices, and left/right reverse.
        /// </summary>
        private static ControlGroup BuildStereoMonitoringControlGroup(ControlGroupSpecifier nameToken)
        {
            var controlGroup = new ControlGroup(nameToken.ToControlGroupId("FxStereoMonitoring"));
            controlGroup.AddControl("FxStereoMonitoring.MonoState");
            controlGroup.AddControl("FxStereoMonitoring.InvertLeft");
            controlGroup.AddControl("FxStereoMonitoring.MonoFromLeft");
            controlGroup.AddControl("FxStereoMonitoring.MonoFromRight");
            controlGroup.AddControl("FxStereoMonitoring.MonoFromLeftAndRight");
            controlGroup.AddControl("FxStereoMonitoring.MonoToLeft");
            controlGroup.AddControl("FxStereoMonitoring.MonoToRight");
            controlGroup.AddControl("FxStereoMonitoring.MonoToLeftAndRight");
            controlGroup.AddControl("FxStereoMonitoring.LeftRightReverse");
            return controlGroup;
        }

        /// <summary>
        /// Each function name is "StereoMonitoring" followed by the matching control's suffix, in
        /// the same nine-entry order as the control group. For example,
        /// "FxStereoMonitoring.MonoToRight" pairs with "StereoMonitoringMonoToRight".
        /// </summary>
        private static FunctionGroup BuildStereoMonitoringFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            var rackType = EffectsRackType.StereoMonitoring;
            var assignerFunctionGroup = nameToken.ToFunctionGroupId("FxStereoMonitoringFunctions");
            string pathExtension = null;
            var rackType1 = rackType;
            var functionGroup = new EffectFunctionGroup(assignerFunctionGroup, rackType1, pathExtension);
            return functionGroup
                .AddFunction("StereoMonitoringMonoState")
                .AddFunction("StereoMonitoringInvertLeft")
                .AddFunction("StereoMonitoringMonoFromLeft")
                .AddFunction("StereoMonitoringMonoFromRight")
                .AddFunction("StereoMonitoringMonoFromLeftAndRight")
                .AddFunction("StereoMonitoringMonoToLeft")
                .AddFunction("StereoMonitoringMonoToRight")
                .AddFunction("StereoMonitoringMonoToLeftAndRight")
                .AddFunction("StereoMonitoringLeftRightReverse");
        }

        /// <summary>
        /// The summer has a single Solo control, so the result of AddControl is returned directly.
        /// </summary>
        private static ControlGroup BuildSummerControlGroup(ControlGroupSpecifier nameToken)
        {
            var controlGroup = new ControlGroup(nameToken.ToControlGroupId("FxSummer"));
            return controlGroup.AddControl("FxSummer.Solo");
        }

        /// <summary>
        /// This group has one function, opposite the single Solo control, and the visibility path
        /// "Summer.Visible".
        /// </summary>
        private static FunctionGroup BuildSummerFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            string pathExtension = "Summer.Visible";
            var rackType = EffectsRackType.Summer;
            var assignerFunctionGroup = nameToken.ToFunctionGroupId("FxSummerFunctions");
            var rackType1 = rackType;
            var functionGroup = new EffectFunctionGroup(assignerFunctionGroup, rackType1, pathExtension);
            return functionGroup.AddFunction("SummerSolo");
        }

        /// <summary>
        /// Builds 40 controls: four rack-wide ones, then nine per band for four bands.
        /// </summary>
        private static ControlGroup BuildSubSynthControlGroup(ControlGroupSpecifier nameToken)
        {
            var controlGroup = new ControlGroup(nameToken.ToControlGroupId("FxSubSynth"));
            var numberList = new List<string>
            {
                "SubGain",
                "SubGainLabel",
                "LfBoost",
                "LfBoostLabel"
            };

            // The rack-wide controls are named "FxSubSynth." plus the entry, for example
            // "FxSubSynth.LfBoostLabel".
            foreach (var subeffect in numberList)
            {
                controlGroup.AddControl("FxSubSynth." + subeffect);
            }

            // Bands are numbered 1 to 4 in control names. The band number goes last, so index 3
            // with "Gain" gives "FxSubSynth.Gain.Band3".
            for (var index = 1; index <= 4; ++index)
            {
                var numberList2 = new List<string>
                {
                    "In",
                    "Reset",
                    "Gain",
                    "GainLabel",
                    "CentreFreq",
                    "CentreFreqLabel",
                    "Bandwidth",
                    "BandwidthLabel",
                    "Meter"
                };
                foreach (var sub in numberList2)
                {
                    // Controls are added band by band, so all nine controls of Band1 come before
                    // any control of Band2.
                    controlGroup.AddControl("FxSubSynth." + sub + ".Band" + index);
                }
            }

            return controlGroup;
        }

        /// <summary>
        /// Builds 40 functions in the same order as BuildSubSynthControlGroup's 40 controls. Each
        /// value/label pair of controls is matched by one function name listed twice.
        /// </summary>
        private static FunctionGroup BuildSubSynthFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            FunctionGroupId assignerFunctionGroup1 = nameToken.ToFunctionGroupId("FxSubSynthFunctions");
            string pathExtension = "SubSynth.Visible";
            EffectsRackType rackType = EffectsRackType.SubSynth;
            EffectsRackType rackType1 = rackType;
            EffectFunctionGroup functionGroup = new EffectFunctionGroup(assignerFunctionGroup1, rackType1, pathExtension);
            // These four are added through the plain overload with no band index, opposite
            // SubGain, SubGainLabel, LfBoost and LfBoostLabel.
            var strList1 = new List<string> { "SubGain", "SubGain", "LfBoost", "LfBoost" };

            foreach (var str in strList1)
            {
                functionGroup.AddFunction("SubSynth" + str);
            }

            for (var index = 1; index <= 4; ++index)
            {
                // Band numbers in control names start at 1, but the index passed to AddFunction
                // starts at 0. So the fourth band's controls ("...Band4") pair with functions
                // carrying 3.
                var num = index - 1;
                // Nine entries per band, opposite the nine band controls. Gain, CentreFreq and
                // Bandwidth each appear twice to face a control and its label, and "BandWidth"
                // stands opposite "Bandwidth".
                var strList2 = new List<string>
                {
                    "BandInState",
                    "ResetBand",
                    "BandGain",
                    "BandGain",
                    "BandCentreFreq",
                    "BandCentreFreq",
                    "BandWidth",
                    "BandWidth",
                    "BandMeter"
                };

                foreach (var str in strList2)
                {
                    // Each band function uses the PerRackObject regularity with the zero-based
                    // band index as its last argument. The function name itself carries no band
                    // number. For example, band 2 adds "SubSynthBandGain" with 1, twice.
                    functionGroup.AddFunction("SubSynth" + str, AssignerRegularity.PerRackObject, 0, num);
                }
            }

            return functionGroup;
        }

        /// <summary>
        /// Twenty tape echo controls. Seven parameters (Mix, Time, Repeats, WowAndFlutter, Drive,
        /// Bass, Treble) plus OutputGain each have a Bar control and a Display control, added in
        /// adjacent pairs. TempoLink and DelayTimeTempo come first, and BPM and NoteValue come
        /// last.
        /// </summary>
        private static ControlGroup BuildTapeEchoControlGroup(ControlGroupSpecifier nameToken)
        {
            var controlGroup = new ControlGroup(nameToken.ToControlGroupId("FxTapeEcho"));
            controlGroup.AddControl("FxTapeEcho.TempoLink");
            controlGroup.AddControl("FxTapeEcho.DelayTimeTempo");
            controlGroup.AddControl("FxTapeEcho.MixBar");
            controlGroup.AddControl("FxTapeEcho.MixDisplay");
            controlGroup.AddControl("FxTapeEcho.TimeBar");
            controlGroup.AddControl("FxTapeEcho.TimeDisplay");
            controlGroup.AddControl("FxTapeEcho.RepeatsBar");
            controlGroup.AddControl("FxTapeEcho.RepeatsDisplay");
            controlGroup.AddControl("FxTapeEcho.WowAndFlutterBar");
            controlGroup.AddControl("FxTapeEcho.WowAndFlutterDisplay");
            controlGroup.AddControl("FxTapeEcho.DriveBar");
            controlGroup.AddControl("FxTapeEcho.DriveDisplay");
            controlGroup.AddControl("FxTapeEcho.BassBar");
            controlGroup.AddControl("FxTapeEcho.BassDisplay");
            controlGroup.AddControl("FxTapeEcho.TrebleBar");
            controlGroup.AddControl("FxTapeEcho.TrebleDisplay");
            controlGroup.AddControl("FxTapeEcho.OutputGainBar");
            controlGroup.AddControl("FxTapeEcho.OutputGainDisplay");
            controlGroup.AddControl("FxTapeEcho.BPM");
            controlGroup.AddControl("FxTapeEcho.NoteValue");
            return controlGroup;
        }

    }
}
