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
    /// Builds the transient shaper function group. It passes a null visibility name, unlike the
    /// true peak meter and upmixer groups, which name a visibility binding.
    /// </summary>
    private static FunctionGroup BuildTransientShaperFunctions(FunctionGroupSpecifier nameToken)
    {
        // Some names are added twice in a row (gain, amount, output gain). Each AddFunction call
        // appends one entry, so the repeats seem to be matched by position to a control pair.
        // Removing or reordering one would shift every later function against its control.
        FunctionGroup functionGroup = new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxTransientShaperFunctions"), (EffectsRackType) 29, (string) null).AddFunction("TransientShaperGain", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("TransientShaperGain", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("TransientShaperAmount", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("TransientShaperAmount", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("TransientShaperSpeed", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("TransientShaperInvert", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("TransientShaperMomentarySolo", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("TransientShaperOutGain", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("TransientShaperOutGain", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2);
        return functionGroup;
    }

    /// <summary>
    /// The true peak meter controls are five fixed controls followed by six signal and peak hold
    /// meter pairs. The total is 5 + 6 × 2 = 17 controls, in that order.
    /// </summary>
    private static ControlGroup BuildTruePeakMeterControls(ControlGroupSpecifier nameToken)
    {
        ControlGroup group = new ControlGroup(nameToken.ToControlGroupId("FxTruePeakMeter")).AddControl("FxTruePeakMeter.ResetPeakHold").AddControl("FxTruePeakMeter.TargetReal").AddControl("FxTruePeakMeter.TargetLabel").AddControl("FxTruePeakMeter.ReleaseReal").AddControl("FxTruePeakMeter.ReleaseLabel");
        // This count of 6 must match the loop in BuildTruePeakMeterFunctions. Otherwise the meter
        // controls and meter functions drift out of step.
        for (int index = 0; index < 6; ++index)
        {
            // Meter names are suffixed 0 to 5. Signal and peak hold alternate, so meter 2's pair
            // sits at positions 9 and 10 after the five fixed controls.
            group.AddControl("FxTruePeakMeter.SignalMeter" + index.ToString());
            group.AddControl("FxTruePeakMeter.PeakHoldMeter" + index.ToString());
        }
        return group;
    }

    private static FunctionGroup BuildTruePeakMeterFunctions(FunctionGroupSpecifier nameToken)
    {
        // Target and release are each added twice, mirroring the Real and Label controls that
        // follow ResetPeakHold in the control group.
        FunctionGroup group = new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxTruePeakMeterFunctions"), (EffectsRackType) 72, "TruePeakMeter.Visible").AddFunction("TruePeakMeterResetPeakHold", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("TruePeakMeterTarget", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("TruePeakMeterTarget", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("TruePeakMeterRelease", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("TruePeakMeterRelease", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2);
        // The same loop order as the control group keeps each meter function level with its
        // control.
        for (int index = 0; index < 6; ++index)
        {
            // Unlike the other functions, the meter functions pass the loop index in the fourth
            // argument. This separates the six meters, which share one name.
            group.AddFunction("TruePeakMeterSignalMeter", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(index), (AssignerFunctionLocation) 2);
            group.AddFunction("TruePeakMeterPeakHoldMeter", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(index), (AssignerFunctionLocation) 2);
        }
        return group;
    }

    /// <summary>
    /// Each upmixer parameter has a Real and a Label control, in the same order as the paired
    /// functions in BuildUpMixerFunctions.
    /// </summary>
    private static ControlGroup BuildUpMixerControls(ControlGroupSpecifier nameToken) => new ControlGroup(nameToken.ToControlGroupId("FxUpMixer")).AddControl("FxUpMixer.Bias.Real").AddControl("FxUpMixer.Bias.Label").AddControl("FxUpMixer.Divergence.Real").AddControl("FxUpMixer.Divergence.Label").AddControl("FxUpMixer.CentreLevel.Real").AddControl("FxUpMixer.CentreLevel.Label").AddControl("FxUpMixer.SurroundLevel.Real").AddControl("FxUpMixer.SurroundLevel.Label").AddControl("FxUpMixer.LfeLevel.Real").AddControl("FxUpMixer.LfeLevel.Label");

    private static FunctionGroup BuildUpMixerFunctions(FunctionGroupSpecifier nameToken)
    {
        // Every parameter is added twice, matching the Real and Label control pair for it. Ten
        // functions line up with ten controls.
        FunctionGroup functionGroup = new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxUpMixerFunctions"), (EffectsRackType) 66, "UpMixer.Visible").AddFunction("UpMixerBias", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("UpMixerBias", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("UpMixerDivergence", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("UpMixerDivergence", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("UpMixerCentreLevel", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("UpMixerCentreLevel", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("UpMixerSurroundLevel", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("UpMixerSurroundLevel", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("UpMixerLfeLevel", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("UpMixerLfeLevel", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2);

        return functionGroup;
    }

    /// <summary>
    /// The twelve Vhd controls line up one for one with the twelve functions in BuildVhdFunctions.
    /// The single entries are InputMeter and Clip, and the rest come as value and display pairs.
    /// </summary>
    private static ControlGroup BuildVhdControls(ControlGroupSpecifier nameToken) => new ControlGroup(nameToken.ToControlGroupId("FxVhd")).AddControl("FxVhd.Input").AddControl("FxVhd.InputDisplay").AddControl("FxVhd.InputMeter").AddControl("FxVhd.Clip").AddControl("FxVhd.Effect").AddControl("FxVhd.EffectDisplay").AddControl("FxVhd.Curve").AddControl("FxVhd.CurveDisplay").AddControl("FxVhd.Order").AddControl("FxVhd.OrderDisplay").AddControl("FxVhd.Output").AddControl("FxVhd.OutputDisplay");

    /// <summary>
    /// Only VhdInputMeter and VhdClip appear once, matching their single controls. Keep the pair
    /// order aligned with BuildVhdControls.
    /// </summary>
    private static FunctionGroup BuildVhdFunctions(FunctionGroupSpecifier nameToken) => new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxVhdFunctions"), (EffectsRackType) 28, (string) null).AddFunction("VhdInGain", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("VhdInGain", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("VhdInputMeter", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("VhdClip", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("VhdEffect", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("VhdEffect", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("VhdCurve", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("VhdCurve", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("VhdOrder", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("VhdOrder", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("VhdOutGain", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2).AddFunction("VhdOutGain", new AssignerRegularity?((AssignerRegularity) 24), new int?(0), new int?(0), (AssignerFunctionLocation) 2);
}
}
