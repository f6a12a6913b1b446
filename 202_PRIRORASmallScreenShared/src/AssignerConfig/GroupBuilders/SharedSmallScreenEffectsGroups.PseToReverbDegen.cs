/*
 * Builds the function groups and control groups for three small-screen effects: a primary source
 * expander, a rack gate and a reverb degen. Each builder takes a specifier token and derives the
 * group id from it with a fixed base name. It then chains AddFunction or AddControl calls, so the
 * listing order is the order of entries in the returned group. For the gate and the reverb degen,
 * the function list and the control template have the same length and line up by position, so a
 * function listed twice faces a control and its Display control. The expander has only a function
 * group here.
 */
using System;

using PRIRORA.GraphicsAssignerLib;

using PRIRORA.NetworkTypes;

using PRIRORA.AssignerGroups;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
  /// <summary>
  /// Groups for the common effects on small screen: presence send expander, gate and reverb degen.
  /// </summary>
  public partial class SharedSmallScreenEffectsGroups : GroupBuilder
  {
    #region FxPresenceSend

    /// <summary>
    /// Returns a new expander group of 24 entries on each call. A NoFunctionId entry follows each
    /// doubled parameter (threshold, depth, low-pass and high-pass), making four triples. This
    /// keeps the meter, time constant and detect mode entries at fixed positions after them,
    /// starting at position 16.
    /// </summary>
    static private FunctionGroup FxPresenceSend(FunctionGroupSpecifier nameToken)
    {
      return
        new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxPSEFunctions"), EffectsRackType.PrimarySourceExpander)
          .AddFunction("PrimarySourceExpanderIn")
          .AddFunction("PSEUseExtKey")
          .AddFunction("PSEExpScSolo")
          .AddFunction("PSEThresh")
          .AddFunction("PSEThresh")
          .AddFunction(NoFunctionId)
          .AddFunction("PSEDepth")
          .AddFunction("PSEDepth")
          .AddFunction(NoFunctionId)
          .AddFunction("PSELpfFreq")
          .AddFunction("PSELpfFreq")
          .AddFunction(NoFunctionId)
          .AddFunction("PSEHpfFreq")
          .AddFunction("PSEHpfFreq")
          .AddFunction(NoFunctionId)
          .AddFunction("PSEMeter.ExpanderLevelLn")
          .AddFunction("PSEMeter.ExpanderGain")
          .AddFunction("PSETimeConst.Slowest")
          .AddFunction("PSETimeConst.Slow")
          .AddFunction("PSETimeConst.Medium")
          .AddFunction("PSETimeConst.Fast")
          .AddFunction("PSETimeConst.Fastest")
          .AddFunction("PSEDetectMode.Peak")
          .AddFunction("PSEDetectMode.Rms");
    }

    #endregion FxPresenceSend

    #region FxGate

    /// <summary>
    /// Returns a gate function group of 22 entries that matches FxGateControlTemplate position by
    /// position. For example, RackGateStatusMeter sits third against TrafficLightMeter, and
    /// RackGateIn sits fourth against TrafficLightMeterIn. Reordering, adding or removing an entry
    /// here without the same change in the template breaks that pairing.
    /// </summary>
    static private FunctionGroup FxGate(FunctionGroupSpecifier nameToken)
    {
      return
        new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxRackGateFunctions"), EffectsRackType.RackGate)
          .AddFunction("RackGateLevelModeRMS")
          .AddFunction("RackGateLevelModePeak")
          .AddFunction("RackGateStatusMeter")
          .AddFunction("RackGateIn")
          .AddFunction("RackGateFiltersIn")
          .AddFunction("RackGateMomentaryScSolo")
          .AddFunction("RackGateExternalSidechain")
          .AddFunction("RackGateThreshold")
          .AddFunction("RackGateThreshold")
          .AddFunction("RackGateRange")
          .AddFunction("RackGateRange")
          .AddFunction("RackGateHpfFreq")
          .AddFunction("RackGateHpfFreq")
          .AddFunction("RackGateLpfFreq")
          .AddFunction("RackGateLpfFreq")
          .AddFunction("RackGateAttack")
          .AddFunction("RackGateAttack")
          .AddFunction("RackGateRelease")
          .AddFunction("RackGateRelease")
          .AddFunction("RackGateHold")
          .AddFunction("RackGateHold")
          .AddFunction("RackGateDuckMode");
    }

    /// <summary>
    /// Returns the gate control template, named from the specifier with the base FxRackGate. Each
    /// adjustable parameter is followed by its Display control, matching the doubled entries in
    /// FxGate.
    /// </summary>
    static private ControlGroup FxGateControlTemplate(ControlGroupSpecifier nameToken)
    {
      return
        new ControlGroup(nameToken.ToControlGroupId("FxRackGate"))
          .AddControl("FxRackGate.RMSMode")
          .AddControl("FxRackGate.PeakMode")
          .AddControl("FxRackGate.TrafficLightMeter")
          .AddControl("FxRackGate.TrafficLightMeterIn")
          .AddControl("FxRackGate.FiltersIn")
          .AddControl("FxRackGate.SideChainSolo")
          .AddControl("FxRackGate.ExternalSideChain")
          .AddControl("FxRackGate.Threshold")
          .AddControl("FxRackGate.ThresholdDisplay")
          .AddControl("FxRackGate.Range")
          .AddControl("FxRackGate.RangeDisplay")
          .AddControl("FxRackGate.HpfFreq")
          .AddControl("FxRackGate.HpfFreqDisplay")
          .AddControl("FxRackGate.LpfFreq")
          .AddControl("FxRackGate.LpfFreqDisplay")
          .AddControl("FxRackGate.Attack")
          .AddControl("FxRackGate.AttackDisplay")
          .AddControl("FxRackGate.Release")
          .AddControl("FxRackGate.ReleaseDisplay")
          .AddControl("FxRackGate.Hold")
          .AddControl("FxRackGate.HoldDisplay")
          .AddControl("FxRackGate.DuckMode");
    }

    #endregion FxGate

    #region FxReverbDegen

    /// <summary>
    /// Returns a reverb degen function group of 16 entries. Each of the eight parameters is listed
    /// twice in a row, lining up with a control and its Display control in
    /// FxReverbDegenControlTemplate.
    /// </summary>
    static private FunctionGroup FxReverbDegen(FunctionGroupSpecifier nameToken)
    {
      return
        new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxReverbDegenFunctions"), EffectsRackType.ReverbDegen)
          .AddFunction("ReverbDegenMixFunction")
          .AddFunction("ReverbDegenMixFunction")
          .AddFunction("ReverbDegenPreDelayFunction")
          .AddFunction("ReverbDegenPreDelayFunction")
          .AddFunction("ReverbDegenRoomSizeFunction")
          .AddFunction("ReverbDegenRoomSizeFunction")
          .AddFunction("ReverbDegenDampingFunction")
          .AddFunction("ReverbDegenDampingFunction")
          .AddFunction("ReverbDegenTextureFunction")
          .AddFunction("ReverbDegenTextureFunction")
          .AddFunction("ReverbDegenAmountFunction")
          .AddFunction("ReverbDegenAmountFunction")
          .AddFunction("ReverbDegenHpfFreqFunction")
          .AddFunction("ReverbDegenHpfFreqFunction")
          .AddFunction("ReverbDegenLpfFreqFunction")
          .AddFunction("ReverbDegenLpfFreqFunction");
    }

    /// <summary>
    /// Returns a reverb degen template of 16 controls that alternates each parameter with its
    /// Display control. Its order matches FxReverbDegen entry for entry even where the names
    /// differ, as with ReverbDegenRoomSizeFunction against Size.
    /// </summary>
    static private ControlGroup FxReverbDegenControlTemplate(ControlGroupSpecifier nameToken)
    {
      return
        new ControlGroup(nameToken.ToControlGroupId("FxReverbDegen"))
          .AddControl("FxReverbDegen.Mix")
	      .AddControl("FxReverbDegen.MixDisplay")
          .AddControl("FxReverbDegen.PreDelay")
	      .AddControl("FxReverbDegen.PreDelayDisplay")
          .AddControl("FxReverbDegen.Size")
	      .AddControl("FxReverbDegen.SizeDisplay")
          .AddControl("FxReverbDegen.Damping")
	      .AddControl("FxReverbDegen.DampingDisplay")
          .AddControl("FxReverbDegen.Texture")
	      .AddControl("FxReverbDegen.TextureDisplay")
          .AddControl("FxReverbDegen.Amount")
	      .AddControl("FxReverbDegen.AmountDisplay")
          .AddControl("FxReverbDegen.HpfFreq")
	      .AddControl("FxReverbDegen.HpfFreqDisplay")
          .AddControl("FxReverbDegen.LpfFreq")
	      .AddControl("FxReverbDegen.LpfFreqDisplay");
    }

    #endregion FxReverbDegen
  }
}
