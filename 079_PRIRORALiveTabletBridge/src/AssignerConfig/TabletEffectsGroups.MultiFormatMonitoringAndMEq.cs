/*
 * Declares the assigner groups for two kinds of effect racks on the tablet bridge: one function
 * group for the multi-format monitoring rack, and a matching control group and function group for
 * an MEq-style rack of any given EffectsRackType. The MEq control and function builders produce
 * lists of equal length whose entries sit at matching positions: fourteen header entries followed
 * by five entries for each of 32 bands, 174 in each list. For example, DspUsageBar and
 * DspUsageLabel sit opposite the two BiquadUsage functions, and SelectGainFader and GainLabel sit
 * opposite the two NoFunctionId entries.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
    public partial class TabletEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// Every effect function in this class is asked per rack object, at the audio server.
        /// </summary>
        private const AssignerRegularity EffectRegularity = AssignerRegularity.PerRackObject;
        private const AssignerFunctionLocation EffectLocation = AssignerFunctionLocation.AudioServer;

        /// <summary>
        /// Builds the function group for the multi-format monitoring rack under the id
        /// "FxMultiFormatMonitoringFunctions". The rack type is fixed here rather than passed in as
        /// it is for MEq.
        /// </summary>
        private static FunctionGroup BuildMultiFormatMonitoringFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            // Twenty-five named functions are chained in order, all with zero for both numeric
            // arguments. Some names appear twice in a row, so the group holds more entries than
            // distinct names.
            FunctionGroup multiFormatMonitoringFunctionGroup =
                new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxMultiFormatMonitoringFunctions"), EffectsRackType.MultiFormatMonitoring, null)
                .AddFunction("MultiFormatMonitoringMonoState", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringInvertLeft", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringMonoFromLeft", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringMonoFromRight", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringMonoFromLeftAndRight", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringMonoToLeft", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringMonoToRight", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringMonoToLeftAndRight", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringLeftRightReverse", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringMainFolddown", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringAlternateFolddown", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringFolddownIn", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringBassMgmtIn", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringBassMgmtCrossover", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringBassMgmtCrossover", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringBassMgmtLevel", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringBassMgmtLevel", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringBassMgmtHPOrderTwo", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringBassMgmtHPOrderThree", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringBassMgmtHPOrderFour", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringBassMgmtLPOrderTwo", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringBassMgmtLPOrderThree", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringBassMgmtLPOrderFour", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringMuteMode", EffectRegularity, 0, 0, EffectLocation).
                AddFunction("MultiFormatMonitoringSoloMode", EffectRegularity, 0, 0, EffectLocation);

            // Adds six mute functions whose fourth argument takes the loop index 0 through 5,
            // unlike the chained entries above, which use 0. The group ends with 31 functions in
            // total.
            for (int i = 0; i < 6; ++i)
            {
                multiFormatMonitoringFunctionGroup.AddFunction("MultiFormatMonitoringMute", EffectRegularity, 0, i, EffectLocation);
            }

            return multiFormatMonitoringFunctionGroup;
        }

        /// <summary>
        /// Builds the tablet control group for an MEq-style rack; every control name is the shared
        /// prefix plus a dotted suffix.
        /// </summary>
        private static ControlGroup BuildMEqControlGroup(ControlGroupSpecifier groupSpec, EffectsRackType type, string tabletInstancePrefix)
        {
            // The prefix joins the instance prefix, "Fx" and the enum's name. An instance prefix
            // "A" with a type named "B" gives "AFxB", so controls are named like "AFxB.GainFader"
            // and the group id is built from "AFxB".
            var prefix = tabletInstancePrefix + "Fx" + type;
            ControlGroup ret = new ControlGroup(groupSpec.ToControlGroupId(prefix))
                .AddControl(prefix + ".DspUsageBar")
                .AddControl(prefix + ".DspUsageLabel")
                .AddControl(prefix + ".ConstButton")
                .AddControl(prefix + ".PropButton")
                .AddControl(prefix + ".6dBButton")
                .AddControl(prefix + ".12dBButton")
                .AddControl(prefix + ".18dBButton")
                .AddControl(prefix + ".GainFader")
                .AddControl(prefix + ".GainFaderDisplay")
                .AddControl(prefix + ".SelectGainFader")
                .AddControl(prefix + ".GainLabel")
                .AddControl(prefix + ".Group1Select")
                .AddControl(prefix + ".Group2Select")
                .AddControl(prefix + ".Group3Select");

            // Bands are numbered 1 to 32 rather than from 0, so the first band's controls end in
            // "1", such as "AFxB.EQGainFader1". Each band adds five controls, giving 14 + 160 =
            // 174 controls.
            for (int band = 1; band <= 32; ++band)
            {
                ret.AddControl(prefix + ".EQGainFader" + band);
                ret.AddControl(prefix + ".EQGainLabel" + band);
                ret.AddControl(prefix + ".EQFrequencyLabel" + band);
                ret.AddControl(prefix + ".SelectEQGainFader" + band);
                ret.AddControl(prefix + ".BandIsNode" + band);
            }

            return ret;
        }

        /// <summary>
        /// Builds the function list for the same rack type, in the same order as
        /// BuildMEqControlGroup. Its group id is "Fx&lt;type&gt;Functions" and the type is passed
        /// through to EffectFunctionGroup.
        /// </summary>
        private static FunctionGroup BuildMEqFunctionGroup(FunctionGroupSpecifier groupSpec, EffectsRackType type)
        {
            FunctionGroup ret = new EffectFunctionGroup(groupSpec.ToFunctionGroupId("Fx" + type + "Functions"), type, null);

            new SelectionGroup("SelectSSFx" + type + "Thumb", 32, groupSpec.Regularity, groupSpec.Regular);

            // These fourteen header entries line up with the fourteen header controls. BiquadUsage
            // and InputGain appear twice to face a bar and label or a fader and its display. Two
            // NoFunctionId entries face SelectGainFader and GainLabel. The three page selectors
            // face the three group-select buttons.
            ret.AddFunction(type + "BiquadUsage", EffectRegularity, 0, 0, EffectLocation)
            .AddFunction(type + "BiquadUsage", EffectRegularity, 0, 0, EffectLocation)
            .AddFunction(type + "TypeConstantQ", EffectRegularity, 0, 0, EffectLocation)
            .AddFunction(type + "TypeProportionalQ", EffectRegularity, 0, 0, EffectLocation)
            .AddFunction(type + "GainRange6dB", EffectRegularity, 0, 0, EffectLocation)
            .AddFunction(type + "GainRange12dB", EffectRegularity, 0, 0, EffectLocation)
            .AddFunction(type + "GainRange18dB", EffectRegularity, 0, 0, EffectLocation)
            .AddFunction(type + "InputGain", EffectRegularity, 0, 0, EffectLocation)
            .AddFunction(type + "InputGain", EffectRegularity, 0, 0, EffectLocation)
            .AddFunction(GroupBuilder.NoFunctionId)
            .AddFunction(GroupBuilder.NoFunctionId)
            .AddFunction("SelectSSFx" + type + "Page1")
                .AddFunction("SelectSSFx" + type + "Page2")
                    .AddFunction("SelectSSFx" + type + "Page3");


            // Each band adds five functions whose fourth argument is the band number, 1 to 32,
            // facing the five per-band controls.
            for (int band = 1; band <= 32; ++band)
            {
                // Gain appears twice to face the gain fader and its label. The thumb selection
                // entry passes null for regularity and location instead of the per-rack-object,
                // audio-server constants used by the other four.
                ret.AddFunction(type + "Gain", EffectRegularity, 0, band, EffectLocation).
                    AddFunction(type + "Gain", EffectRegularity, 0, band, EffectLocation).
                    AddFunction(type + "FreqLabel", EffectRegularity, 0, band, EffectLocation).
                    AddFunction("SelectSSFx" + type + "Thumb", null, null, band).
                    AddFunction(type + "BandSwitch", EffectRegularity, 0, band, EffectLocation);
            }

            // Returns the group with 174 functions, matching the control count from
            // BuildMEqControlGroup.
            return ret;
        }
    }
}
