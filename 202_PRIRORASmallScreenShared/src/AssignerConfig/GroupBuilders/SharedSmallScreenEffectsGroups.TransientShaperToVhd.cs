/*
 * Builds the assigner control groups and effect function groups for four effects rack types: a
 * transient shaper, a true peak meter, an up mixer and VHD. Each builder turns the given specifier
 * into a group id and fills the group through chained AddControl or AddFunction calls. Every
 * function here is PerRackObject and located on AudioServer. Where a control group and a function
 * group exist for the same effect, the function list follows the control list entry for entry, so
 * both lists must be edited together.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using AssignerRegularity = PRIRORA.NetworkTypes.AssignerRegularity;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
public partial class SharedSmallScreenEffectsGroups : GroupBuilder
{
    /// <summary>
    /// The nine entries list gain, amount and output gain twice each in a row, and speed, invert
    /// and momentary solo once. The third constructor argument is null, as in the VHD group, where
    /// the true peak meter and up mixer groups pass a "…Visible" string.
    /// </summary>
    private static FunctionGroup BuildTransientShaperFunctions(FunctionGroupSpecifier nameToken)
    {
        FunctionGroup functionGroup = new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxTransientShaperFunctions"), EffectsRackType.TransientShaper, (string) null).AddFunction("TransientShaperGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("TransientShaperGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("TransientShaperAmount", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("TransientShaperAmount", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("TransientShaperSpeed", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("TransientShaperInvert", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("TransientShaperMomentarySolo", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("TransientShaperOutGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("TransientShaperOutGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        return functionGroup;
    }

    /// <summary>
    /// Produces 17 controls in all: five fixed ones, then six numbered meter pairs.
    /// </summary>
    private static ControlGroup BuildTruePeakMeterControls(ControlGroupSpecifier nameToken)
    {
        ControlGroup group = new ControlGroup(nameToken.ToControlGroupId("FxTruePeakMeter")).AddControl("FxTruePeakMeter.ResetPeakHold").AddControl("FxTruePeakMeter.TargetReal").AddControl("FxTruePeakMeter.TargetLabel").AddControl("FxTruePeakMeter.ReleaseReal").AddControl("FxTruePeakMeter.ReleaseLabel");
        // Indices run 0 to 5 and the two meters are interleaved: SignalMeter0, PeakHoldMeter0,
        // SignalMeter1 and so on up to PeakHoldMeter5. This numbering starts at 0, while the user
        // button groups count from 1.
        for (int index = 0; index < 6; ++index)
        {
            group.AddControl("FxTruePeakMeter.SignalMeter" + index.ToString());
            group.AddControl("FxTruePeakMeter.PeakHoldMeter" + index.ToString());
        }
        return group;
    }

    private static FunctionGroup BuildTruePeakMeterFunctions(FunctionGroupSpecifier nameToken)
    {
        // Reset comes once, then target and release twice each, lining up with ResetPeakHold and
        // the Real/Label control pairs; with the loop the total is 17, the same as the control
        // group.
        FunctionGroup group = new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxTruePeakMeterFunctions"), EffectsRackType.TruePeakMeter, "TruePeakMeter.Visible").AddFunction("TruePeakMeterResetPeakHold", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("TruePeakMeterTarget", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("TruePeakMeterTarget", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("TruePeakMeterRelease", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("TruePeakMeterRelease", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        for (int index = 0; index < 6; ++index)
        {
            // The meter number goes in the fourth argument and not in the name, so six entries
            // share each name and differ only there; the fixed entries pass 0 in that slot.
            group.AddFunction("TruePeakMeterSignalMeter", AssignerRegularity.PerRackObject, 0, index, AssignerFunctionLocation.AudioServer);
            group.AddFunction("TruePeakMeterPeakHoldMeter", AssignerRegularity.PerRackObject, 0, index, AssignerFunctionLocation.AudioServer);
        }
        return group;
    }

    /// <summary>
    /// Ten controls: a Real and a Label for each of bias, divergence, centre, surround and LFE
    /// level.
    /// </summary>
    private static ControlGroup BuildUpMixerControls(ControlGroupSpecifier nameToken) => new ControlGroup(nameToken.ToControlGroupId("FxUpMixer")).AddControl("FxUpMixer.Bias.Real").AddControl("FxUpMixer.Bias.Label").AddControl("FxUpMixer.Divergence.Real").AddControl("FxUpMixer.Divergence.Label").AddControl("FxUpMixer.CentreLevel.Real").AddControl("FxUpMixer.CentreLevel.Label").AddControl("FxUpMixer.SurroundLevel.Real").AddControl("FxUpMixer.SurroundLevel.Label").AddControl("FxUpMixer.LfeLevel.Real").AddControl("FxUpMixer.LfeLevel.Label");

    private static FunctionGroup BuildUpMixerFunctions(FunctionGroupSpecifier nameToken)
    {
        // Each parameter is listed twice, once for its Real control and once for its Label
        // control, in the control group's order, giving ten entries.
        FunctionGroup functionGroup = new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxUpMixerFunctions"), EffectsRackType.UpMixer, "UpMixer.Visible").AddFunction("UpMixerBias", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("UpMixerBias", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("UpMixerDivergence", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("UpMixerDivergence", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("UpMixerCentreLevel", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("UpMixerCentreLevel", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("UpMixerSurroundLevel", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("UpMixerSurroundLevel", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("UpMixerLfeLevel", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("UpMixerLfeLevel", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);

        return functionGroup;
    }

    /// <summary>
    /// Twelve controls, in which InputMeter and Clip stand alone while the other parameters come as
    /// a value and a Display pair.
    /// </summary>
    private static ControlGroup BuildVhdControls(ControlGroupSpecifier nameToken) => new ControlGroup(nameToken.ToControlGroupId("FxVhd")).AddControl("FxVhd.Input").AddControl("FxVhd.InputDisplay").AddControl("FxVhd.InputMeter").AddControl("FxVhd.Clip").AddControl("FxVhd.Effect").AddControl("FxVhd.EffectDisplay").AddControl("FxVhd.Curve").AddControl("FxVhd.CurveDisplay").AddControl("FxVhd.Order").AddControl("FxVhd.OrderDisplay").AddControl("FxVhd.Output").AddControl("FxVhd.OutputDisplay");

    /// <summary>
    /// The twelve functions mirror the controls: in gain twice for Input and InputDisplay, the
    /// input meter and clip once each, then effect, curve, order and out gain twice each.
    /// </summary>
    private static FunctionGroup BuildVhdFunctions(FunctionGroupSpecifier nameToken) => new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxVhdFunctions"), EffectsRackType.VHD, (string) null).AddFunction("VhdInGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("VhdInGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("VhdInputMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("VhdClip", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("VhdEffect", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("VhdEffect", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("VhdCurve", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("VhdCurve", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("VhdOrder", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("VhdOrder", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("VhdOutGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("VhdOutGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
}
}
