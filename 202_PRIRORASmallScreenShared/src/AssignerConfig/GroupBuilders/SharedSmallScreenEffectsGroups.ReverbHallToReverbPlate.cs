/*
 * Builds the paired control and function groups for the reverb effect racks on the small screen.
 * Controls and functions are matched by position, so each value/label control pair is matched by
 * the same function name added twice. The hall builders take the rack type as a parameter and
 * build their ids from its enum name. The gated and plate builders use fixed ids instead.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {

        #region Effects

        /// <summary>
        /// Builds the control group for a reverb rack whose ids are prefixed with "Fx" plus the
        /// rack type name, e.g. "FxEffectsRack5.Mix". The order of controls here must match the
        /// order of functions in BuildReverbHallFunctionGroup, entry for entry.
        /// </summary>
        private static ControlGroup BuildReverbHallControlGroup(ControlGroupSpecifier specifier, EffectsRackType rackType)
        {
            // The enum name feeds both the group id and every control id. For example, ReverbHall
            // gives group id "FxReverbHall" and first control "FxReverbHall.Mix".
            string text = rackType.ToString();

            // Adds 31 controls in this order: seven value/label pairs (14), then five
            // early-reflection type buttons with no labels (indexes 14–18), then six value/label
            // pairs (12).
            return new ControlGroup(specifier.ToControlGroupId("Fx" + text)).AddControl("Fx" + text + ".Mix").AddControl("Fx" + text + ".MixLabel").AddControl("Fx" + text + ".ErVerbMix").AddControl("Fx" + text + ".ErVerbMixLabel").AddControl("Fx" + text + ".PreDelay").AddControl("Fx" + text + ".PreDelayLabel").AddControl("Fx" + text + ".VerbSize").AddControl("Fx" + text + ".VerbSizeLabel").AddControl("Fx" + text + ".VerbDecay").AddControl("Fx" + text + ".VerbDecayLabel").AddControl("Fx" + text + ".VerbDampingLow").AddControl("Fx" + text + ".VerbDampingLowLabel").AddControl("Fx" + text + ".VerbDampingHigh").AddControl("Fx" + text + ".VerbDampingHighLabel").AddControl("Fx" + text + ".ErTypeRecordingRoom").AddControl("Fx" + text + ".ErTypeStadium").AddControl("Fx" + text + ".ErTypeCathedral").AddControl("Fx" + text + ".ErTypeTight").AddControl("Fx" + text + ".ErTypeAmbient").AddControl("Fx" + text + ".ErSize").AddControl("Fx" + text + ".ErSizeLabel").AddControl("Fx" + text + ".ErDensity").AddControl("Fx" + text + ".ErDensityLabel").AddControl("Fx" + text + ".ErLength").AddControl("Fx" + text + ".ErLengthLabel").AddControl("Fx" + text + ".ErCurve").AddControl("Fx" + text + ".ErCurveLabel").AddControl("Fx" + text + ".ErDampingLow").AddControl("Fx" + text + ".ErDampingLowLabel").AddControl("Fx" + text + ".ErDampingHigh").AddControl("Fx" + text + ".ErDampingHighLabel");
        }

        /// <summary>
        /// Builds the function list that lines up one-to-one with the controls from BuildReverbHallControlGroup
        /// for the same rack type. The function names drop the "Fx" prefix, e.g. "EffectsRack5Mix".
        /// </summary>
        private static FunctionGroup BuildReverbHallFunctionGroup(FunctionGroupSpecifier specifier, EffectsRackType rackType)
        {
            string text = rackType.ToString();

            // Each name is added twice, once for the value control and once for its label. The
            // seven pairs here fill indexes 0–13 to match the first 14 controls.
            FunctionGroup functionGroup = new EffectFunctionGroup(specifier.ToFunctionGroupId("Fx" + text + "Functions"), rackType, null).AddFunction(text + "Mix", AssignerRegularity.PerRackObject).AddFunction(text + "Mix", AssignerRegularity.PerRackObject).AddFunction(text + "ERVerbMix", AssignerRegularity.PerRackObject).AddFunction(text + "ERVerbMix", AssignerRegularity.PerRackObject).AddFunction(text + "PreDelay", AssignerRegularity.PerRackObject).AddFunction(text + "PreDelay", AssignerRegularity.PerRackObject).AddFunction(text + "VerbSize", AssignerRegularity.PerRackObject).AddFunction(text + "VerbSize", AssignerRegularity.PerRackObject).AddFunction(text + "VerbDecay", AssignerRegularity.PerRackObject).AddFunction(text + "VerbDecay", AssignerRegularity.PerRackObject).AddFunction(text + "VerbDampingLow", AssignerRegularity.PerRackObject).AddFunction(text + "VerbDampingLow", AssignerRegularity.PerRackObject).AddFunction(text + "VerbDampingHigh", AssignerRegularity.PerRackObject).AddFunction(text + "VerbDampingHigh", AssignerRegularity.PerRackObject);
            // Indexes 14–18 match the five early-reflection type buttons. Those buttons get real
            // functions just for ReverbHall.
            if (rackType == EffectsRackType.ReverbHall)
            {
                // These functions are paired with the buttons by position, not by name. The last
                // control is "ErTypeAmbient", yet the function matched to it is "ERTypeAmbience".
                functionGroup.AddFunction(text + "ERTypeRecordingRoom", AssignerRegularity.PerRackObject).AddFunction(text + "ERTypeStadium", AssignerRegularity.PerRackObject).AddFunction(text + "ERTypeCathedral", AssignerRegularity.PerRackObject).AddFunction(text + "ERTypeTight", AssignerRegularity.PerRackObject).AddFunction(text + "ERTypeAmbience", AssignerRegularity.PerRackObject);
            }
            else
            {
                // For any other rack type, five placeholder entries keep the slots filled. Without
                // them, ErSize's functions would land at index 14 instead of 19, and every later
                // control would be matched to the wrong function.
                for (int i = 0; i < 5; i++)
                {
                    // NoFunctionId is added without a regularity argument, unlike the real
                    // functions.
                    functionGroup.AddFunction(GroupBuilder.NoFunctionId);
                }
            }
            // Six early-reflection parameters, each doubled, fill indexes 19–30. This brings the
            // list to 31 entries, the same count as the control group.
            functionGroup.AddFunction(text + "ERSize", AssignerRegularity.PerRackObject).AddFunction(text + "ERSize", AssignerRegularity.PerRackObject).AddFunction(text + "ERDensity", AssignerRegularity.PerRackObject).AddFunction(text + "ERDensity", AssignerRegularity.PerRackObject).AddFunction(text + "ERLength", AssignerRegularity.PerRackObject).AddFunction(text + "ERLength", AssignerRegularity.PerRackObject).AddFunction(text + "ERCurve", AssignerRegularity.PerRackObject).AddFunction(text + "ERCurve", AssignerRegularity.PerRackObject).AddFunction(text + "ERDampingLow", AssignerRegularity.PerRackObject).AddFunction(text + "ERDampingLow", AssignerRegularity.PerRackObject).AddFunction(text + "ERDampingHigh", AssignerRegularity.PerRackObject).AddFunction(text + "ERDampingHigh", AssignerRegularity.PerRackObject);
            // The list has the same length for every rack type, because the placeholders stand in
            // for the type buttons.
            return functionGroup;
        }

        #region Gated

        /// <summary>
        /// Gated reverb control group with seven value/label pairs (14 controls), paired in order
        /// with the functions from BuildReverbGatedFunctionGroup.
        /// </summary>
        private static ControlGroup BuildReverbGatedControlGroup(ControlGroupSpecifier specifier)
        {
            // Ids are fixed strings here, so this group exists only under the "FxReverbGated"
            // prefix, whatever rack is in use.
            return new ControlGroup(specifier.ToControlGroupId("FxReverbGated")).AddControl("FxReverbGated.Mix").AddControl("FxReverbGated.MixLabel").AddControl("FxReverbGated.VerbSize").AddControl("FxReverbGated.VerbSizeLabel").AddControl("FxReverbGated.VerbDiffusion").AddControl("FxReverbGated.VerbDiffusionLabel").AddControl("FxReverbGated.VerbColour").AddControl("FxReverbGated.VerbColourLabel").AddControl("FxReverbGated.GateTime").AddControl("FxReverbGated.GateTimeLabel").AddControl("FxReverbGated.GateRelease").AddControl("FxReverbGated.GateReleaseLabel").AddControl("FxReverbGated.Threshold").AddControl("FxReverbGated.ThresholdLabel");
        }

        /// <summary>
        /// Builds 14 entries, seven names each added twice, matched by position to the gated
        /// controls. Some names differ from their controls: "GateRelease" pairs with
        /// "ReverbGatedGateReleaseTime", and "Threshold" pairs with "ReverbGatedGateThreshold". The
        /// rack type is fixed to ReverbGated rather than passed in.
        /// </summary>
        private static FunctionGroup BuildReverbGatedFunctionGroup(FunctionGroupSpecifier specifier)
        {
            // The order must track BuildReverbGatedControlGroup entry for entry. Inserting or
            // removing one control without the matching function shifts every later pairing.
            return new EffectFunctionGroup(specifier.ToFunctionGroupId("FxReverbGatedFunctions"), EffectsRackType.ReverbGated, null).AddFunction("ReverbGatedMix", AssignerRegularity.PerRackObject).AddFunction("ReverbGatedMix", AssignerRegularity.PerRackObject).AddFunction("ReverbGatedVerbSize", AssignerRegularity.PerRackObject).AddFunction("ReverbGatedVerbSize", AssignerRegularity.PerRackObject).AddFunction("ReverbGatedVerbDiffusion", AssignerRegularity.PerRackObject).AddFunction("ReverbGatedVerbDiffusion", AssignerRegularity.PerRackObject).AddFunction("ReverbGatedVerbColour", AssignerRegularity.PerRackObject).AddFunction("ReverbGatedVerbColour", AssignerRegularity.PerRackObject).AddFunction("ReverbGatedGateTime", AssignerRegularity.PerRackObject).AddFunction("ReverbGatedGateTime", AssignerRegularity.PerRackObject).AddFunction("ReverbGatedGateReleaseTime", AssignerRegularity.PerRackObject).AddFunction("ReverbGatedGateReleaseTime", AssignerRegularity.PerRackObject).AddFunction("ReverbGatedGateThreshold", AssignerRegularity.PerRackObject).AddFunction("ReverbGatedGateThreshold", AssignerRegularity.PerRackObject);
        }
        #endregion
        #region Plate

        /// <summary>
        /// Builds 16 controls as eight value/display pairs, using the "Display" suffix where the
        /// hall and gated groups use "Label". Unlike the hall group, it includes VerbDiffusion and
        /// VerbColour but no PreDelay or early-reflection parameters.
        /// </summary>
        private static ControlGroup BuildReverbPlateControlGroup(ControlGroupSpecifier specifier)
        {
            // Any function group paired with this one must list its functions in this exact order,
            // with each name doubled to cover both the value control and its display control.
            return new ControlGroup(specifier.ToControlGroupId("FxReverbPlate")).AddControl("FxReverbPlate.Mix").AddControl("FxReverbPlate.MixDisplay").AddControl("FxReverbPlate.ErVerbMix").AddControl("FxReverbPlate.ErVerbMixDisplay").AddControl("FxReverbPlate.VerbSize").AddControl("FxReverbPlate.VerbSizeDisplay").AddControl("FxReverbPlate.VerbDecay").AddControl("FxReverbPlate.VerbDecayDisplay").AddControl("FxReverbPlate.VerbDiffusion").AddControl("FxReverbPlate.VerbDiffusionDisplay").AddControl("FxReverbPlate.VerbDampLow").AddControl("FxReverbPlate.VerbDampLowDisplay").AddControl("FxReverbPlate.VerbDampHigh").AddControl("FxReverbPlate.VerbDampHighDisplay").AddControl("FxReverbPlate.VerbColour").AddControl("FxReverbPlate.VerbColourDisplay");
        }

        #endregion
        #endregion

    }
}
