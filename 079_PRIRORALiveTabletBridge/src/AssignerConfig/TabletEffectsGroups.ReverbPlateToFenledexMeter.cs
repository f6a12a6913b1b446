/*
 * Builds the control groups and effect function groups that tablets use for the plate reverb, the
 * degen reverb, stereo monitoring and the FENLEDEX meter. Each control group name joins a
 * per-tablet prefix to a fixed effect name, and every control in it is named as that group name, a
 * dot and a fixed suffix. Each function group gets a fixed id from its specifier, is tagged with
 * one EffectsRackType, and registers every function as PerRackObject with AudioServer as its
 * location. All methods are static and keep no shared state, so each call builds fresh objects and
 * the builders can run in any order.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using static PRIRORA.AssignerGroups.GroupBuilderNetworkLocationHelpers;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
    /// <summary>
    /// This class contains definitions of the control and function groups indicated by tablets in the live environment.
    /// </summary>
    public partial class TabletEffectsGroups : GroupBuilder
    {
        #region FxReverbPlate

        /// <summary>
        /// Builds the plate reverb controls for one tablet as eight parameter and display pairs,
        /// sixteen controls in all, added in the order the calls appear.
        /// </summary>
        private static ControlGroup BuildReverbPlateControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // A tablet prefix of "T2" gives "T2FxReverbPlate", and the first control becomes
            // "T2FxReverbPlate.Mix". A null prefix is treated as an empty string by C# string
            // concatenation, so the name would be just "FxReverbPlate".
            string cGrpName = tabletInstancePrefix +
                "FxReverbPlate";

            // The group id comes from the specifier combined with the prefixed name, so two
            // tablets with different prefixes get different control group ids from the same
            // specifier.
            var ctrlGroup = new ControlGroup(groupSpec.ToControlGroupId(cGrpName));

            // The value AddControl returns is discarded, and ctrlGroup itself is returned at the
            // end. These calls therefore depend on AddControl adding to the group it is called on
            // rather than handing back a changed copy.
            ctrlGroup.AddControl(cGrpName + ".Mix");
            ctrlGroup.AddControl(cGrpName + ".MixDisplay");
            ctrlGroup.AddControl(cGrpName + ".ErVerbMix");
            ctrlGroup.AddControl(cGrpName + ".ErVerbMixDisplay");
            ctrlGroup.AddControl(cGrpName + ".VerbSize");
            ctrlGroup.AddControl(cGrpName + ".VerbSizeDisplay");
            ctrlGroup.AddControl(cGrpName + ".VerbDecay");
            ctrlGroup.AddControl(cGrpName + ".VerbDecayDisplay");
            ctrlGroup.AddControl(cGrpName + ".VerbDiffusion");
            ctrlGroup.AddControl(cGrpName + ".VerbDiffusionDisplay");
            ctrlGroup.AddControl(cGrpName + ".VerbDampLow");
            ctrlGroup.AddControl(cGrpName + ".VerbDampLowDisplay");
            ctrlGroup.AddControl(cGrpName + ".VerbDampHigh");
            ctrlGroup.AddControl(cGrpName + ".VerbDampHighDisplay");
            ctrlGroup.AddControl(cGrpName + ".VerbColour");
            ctrlGroup.AddControl(cGrpName + ".VerbColourDisplay");

            return ctrlGroup;
        }

        /// <summary>
        /// Takes no tablet prefix, so the id and the function names are the same for every tablet
        /// that uses the same specifier.
        /// </summary>
        private static FunctionGroup BuildReverbPlateFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            // The rack type passed here ties the group to plate reverb objects. Every function
            // below is PerRackObject, so its regularity follows that rack type.
            var funcGrp = new EffectFunctionGroup(
                groupSpec.ToFunctionGroupId(
                    "FxReverbPlateFunctions"),
                EffectsRackType.ReverbPlate);

            // The chain makes sixteen AddFunction calls, matching the sixteen controls in the
            // control group, and each of the eight names appears twice in a row. The names are
            // literal strings, not built from the control suffixes, and their spelling differs
            // ("ERVerbMix" against "ErVerbMix", "DampingLow" against "DampLow"). Renaming one side
            // never updates the other. The result is the return value of the last call, which must
            // convert to FunctionGroup.
            return funcGrp.AddFunction(
                "ReverbPlateMix",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbPlateMix",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbPlateERVerbMix",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbPlateERVerbMix",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbPlateVerbSize",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbPlateVerbSize",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbPlateVerbDecay",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbPlateVerbDecay",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbPlateVerbDiffusion",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbPlateVerbDiffusion",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbPlateVerbDampingLow",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbPlateVerbDampingLow",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbPlateVerbDampingHigh",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbPlateVerbDampingHigh",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbPlateVerbColour",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbPlateVerbColour",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer);
        }

        #endregion
        #region FxReverbDegen

        /// <summary>
        /// Builds the degen reverb controls for one tablet as eight parameter and display pairs,
        /// sixteen controls, using the same naming scheme as the plate reverb.
        /// </summary>
        private static ControlGroup BuildReverbDegenControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // A prefix of "T1" gives "T1FxReverbDegen" and controls such as
            // "T1FxReverbDegen.HpfFreqDisplay".
            string cGrpName = tabletInstancePrefix +
                "FxReverbDegen";

            var ctrlGroup = new ControlGroup(groupSpec.ToControlGroupId(cGrpName));

            // As in the plate builder, the return values are ignored and the group object is
            // returned, so adding relies on AddControl changing ctrlGroup in place.
            ctrlGroup.AddControl(cGrpName + ".Mix");
            ctrlGroup.AddControl(cGrpName + ".MixDisplay");
            ctrlGroup.AddControl(cGrpName + ".PreDelay");
            ctrlGroup.AddControl(cGrpName + ".PreDelayDisplay");
            ctrlGroup.AddControl(cGrpName + ".Size");
            ctrlGroup.AddControl(cGrpName + ".SizeDisplay");
            ctrlGroup.AddControl(cGrpName + ".Damping");
            ctrlGroup.AddControl(cGrpName + ".DampingDisplay");
            ctrlGroup.AddControl(cGrpName + ".Texture");
            ctrlGroup.AddControl(cGrpName + ".TextureDisplay");
            ctrlGroup.AddControl(cGrpName + ".Amount");
            ctrlGroup.AddControl(cGrpName + ".AmountDisplay");
            ctrlGroup.AddControl(cGrpName + ".HpfFreq");
            ctrlGroup.AddControl(cGrpName + ".HpfFreqDisplay");
            ctrlGroup.AddControl(cGrpName + ".LpfFreq");
            ctrlGroup.AddControl(cGrpName + ".LpfFreqDisplay");

            return ctrlGroup;
        }

        /// <summary>
        /// Like the plate function group, this ignores the tablet and depends only on the
        /// specifier, with the fixed id name "FxReverbDegenFunctions".
        /// </summary>
        private static FunctionGroup BuildReverbDegenFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            // EffectsRackType.ReverbDegen marks these functions as belonging to degen reverb rack
            // objects.
            var funcGrp = new EffectFunctionGroup(
                groupSpec.ToFunctionGroupId(
                    "FxReverbDegenFunctions"),
                EffectsRackType.ReverbDegen);

            // Sixteen calls register eight names, each twice in succession, matching the sixteen
            // degen controls. The function names do not mirror the control suffixes: the "Size"
            // control sits beside "ReverbDegenRoomSizeFunction". A name edit on either side has to
            // be matched by hand.
            return funcGrp.AddFunction(
                "ReverbDegenMixFunction",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbDegenMixFunction",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbDegenPreDelayFunction",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbDegenPreDelayFunction",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbDegenRoomSizeFunction",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbDegenRoomSizeFunction",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbDegenDampingFunction",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbDegenDampingFunction",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbDegenTextureFunction",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbDegenTextureFunction",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbDegenAmountFunction",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbDegenAmountFunction",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbDegenHpfFreqFunction",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbDegenHpfFreqFunction",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbDegenLpfFreqFunction",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "ReverbDegenLpfFreqFunction",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer);
        }

        #endregion
        #region FxStereoMonitoring

        /// <summary>
        /// Builds nine stereo monitoring controls. None of them has a display partner, unlike the
        /// reverb groups.
        /// </summary>
        private static ControlGroup BuildStereoMonitoringControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // For a prefix of "T3" the controls are named from "T3FxStereoMonitoring.MonoState"
            // through "T3FxStereoMonitoring.LeftRightReverse".
            string cGrpName = tabletInstancePrefix +
                "FxStereoMonitoring";

            // ctrlGroup is kept in its own variable and returned, while the chained result below
            // is discarded. The chain only works if each AddControl call returns a group that
            // accepts the next AddControl call.
            ControlGroup ctrlGroup = new ControlGroup(groupSpec.ToControlGroupId(cGrpName));
            // The order is mono state, left inversion, three mono sources, three mono
            // destinations, then left-right reverse. The function group below lists its functions
            // in this same order.
            ctrlGroup.AddControl(cGrpName + ".MonoState")
             .AddControl(cGrpName + ".InvertLeft")
             .AddControl(cGrpName + ".MonoFromLeft")
             .AddControl(cGrpName + ".MonoFromRight")
             .AddControl(cGrpName + ".MonoFromLeftAndRight")
             .AddControl(cGrpName + ".MonoToLeft")
             .AddControl(cGrpName + ".MonoToRight")
             .AddControl(cGrpName + ".MonoToLeftAndRight")
             .AddControl(cGrpName + ".LeftRightReverse");

            return ctrlGroup;
        }

        /// <summary>
        /// Uses the fixed id name "FxStereoMonitoringFunctions" and the StereoMonitoring rack type,
        /// independent of any tablet prefix.
        /// </summary>
        private static FunctionGroup BuildStereoMonitoringFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            var funcGrp = new EffectFunctionGroup(
                groupSpec.ToFunctionGroupId(
                    "FxStereoMonitoringFunctions"),
                EffectsRackType.StereoMonitoring);

            // Nine calls with nine distinct names, one for each control. Each name is
            // "StereoMonitoring" followed by the matching control suffix, so a control rename here
            // needs the same change in the function name.
            return funcGrp.AddFunction(
                "StereoMonitoringMonoState",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "StereoMonitoringInvertLeft",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "StereoMonitoringMonoFromLeft",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "StereoMonitoringMonoFromRight",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "StereoMonitoringMonoFromLeftAndRight",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "StereoMonitoringMonoToLeft",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "StereoMonitoringMonoToRight",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "StereoMonitoringMonoToLeftAndRight",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer).
                    AddFunction(
                "StereoMonitoringLeftRightReverse",
                AssignerRegularity.PerRackObject, location: AssignerFunctionLocation.AudioServer);
        }

        #endregion
        #region FxFenledexMeter

        /// <summary>
        /// Builds the FENLEDEX meter controls for one tablet instance, 18 controls chained in one
        /// expression. A prefix of "T1" gives names such as "T1FxFenledexMeter.AutoCalibLevel".
        /// </summary>
        private static ControlGroup BuildFenledexMeterControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // The effect part of the name is "FxFenledexMeter", while two control suffixes spell
            // it in capitals as "TabFENLEDEXMeter". Code that searches by name must use each
            // spelling exactly as written.
            string cGrpName = tabletInstancePrefix +
                "FxFenledexMeter";

            // The whole chain is assigned to a variable typed ControlGroup. AddControl must
            // therefore return a ControlGroup, and ctrlGroup holds whatever the last call returns.
            ControlGroup ctrlGroup = new ControlGroup(groupSpec.ToControlGroupId(cGrpName)).
                AddControl(cGrpName + ".Auto").
                AddControl(cGrpName + ".AutoCalib").
                AddControl(cGrpName + ".AutoCalibLevel").
                AddControl(cGrpName + ".Sens").
                AddControl(cGrpName + ".MicSensitivity").
                AddControl(cGrpName + ".CalibrationGain").
                AddControl(cGrpName + ".UnCal").
                AddControl(cGrpName + ".Fast").
                AddControl(cGrpName + ".Slow").
                AddControl(cGrpName + ".Impulse").
                AddControl(cGrpName + ".Z").
                AddControl(cGrpName + ".A").
                AddControl(cGrpName + ".C").
                AddControl(cGrpName + ".Meter").
                AddControl(cGrpName + ".MeterText").
                AddControl(cGrpName + ".FsMeterText").
                AddControl(cGrpName + ".TabFENLEDEXMeter").
                AddControl(cGrpName + ".TabFENLEDEXMeterReadout");

            // Returns the result of the last AddControl call, not the object created by new. This
            // matches the reverb builders only if AddControl returns the same group it was called
            // on.
            return ctrlGroup;
        }

        #endregion
    }
}
