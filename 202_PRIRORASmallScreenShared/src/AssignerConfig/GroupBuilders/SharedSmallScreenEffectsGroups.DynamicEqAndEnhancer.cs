/*
 * Builds the control groups and function groups for a dynamic EQ effects rack, plus the control
 * group for an enhancer, as static helpers of a partial group builder. Both dynamic EQ builders
 * pick a band count from the rack type, add four rack-wide entries, and then walk bands from 1
 * upward adding the same 39-entry sequence for each band. Control names take the "Fx" prefix and
 * dot-separated segments, while function names join the bare enum name straight onto a suffix.
 * Because the two lists are built in matching order and length, entry n of the control group lines
 * up with entry n of the function group. No state is shared, and each call returns a newly built
 * group.
 */
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;


namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
  public partial class SharedSmallScreenEffectsGroups: GroupBuilder
  {
    // *******************
    // Helper functions
    // *******************
    private static ControlGroup BuildDynamicEqControlGroup(ControlGroupSpecifier nameToken, EffectsRackType rackType)
    {
      // Band count per rack: RackF has 2 bands, RackG has 4, every other rack type has 1.
      // BuildDynamicEqFunctionGroup repeats this table, so a change here must be made there too.
      int bandCount;
      // Going by the cases, DynamicEQ2 gets 2 bands, DynamicEQ gets 4, and any other value gets 1,
      // so the band loop always runs at least once.
      switch (rackType)
      {
        case EffectsRackType.DynamicEQ2:
          bandCount = 2;
          break;
        case EffectsRackType.DynamicEQ:
          bandCount = 4;
          break;
        default:
          bandCount = 1;
          break;
      }
      // The enum name with "Fx" in front serves as both the group id and the first segment of
      // every control name, so DynamicEQ2 gives "FxDynamicEQ2" and controls such as
      // "FxDynamicEQ2.ScSolo".
      string rackTypeString = "Fx" + rackType.ToString();
      // These four rack-wide controls are added once and come before any band controls, whatever
      // the band count.
      ControlGroup group = new ControlGroup(nameToken.ToControlGroupId(rackTypeString))
        .AddControl(rackTypeString + ".ScSolo")
        .AddControl(rackTypeString + ".UseExternalKey")
        .AddControl(rackTypeString + ".ScListenPreEQ")
        .AddControl(rackTypeString + ".ScListenCycle");
      // Each band adds 15 single controls plus 8 triples, or 39 controls, so DynamicEQ ends with 4
      // + 4 × 39 = 160 controls and a one-band rack ends with 43.
      for (int bandIndex = 1; bandIndex <= bandCount; ++bandIndex)
      {
        // The graph controls use the same name for every band and are told apart only by the
        // trailing index bandIndex - 1, which is zero-based, so band 1 uses index 0; the other
        // controls carry the band number in their names instead.
        group = group.AddControl(rackTypeString + ".Band" + bandIndex + ".IsSelected")
          .AddControl(rackTypeString + ".BelowThresh.BandGraph", null, null, bandIndex - 1)
          .AddControl(rackTypeString + ".AboveThresh.BandGraph", null, null, bandIndex - 1)
          .AddControl(rackTypeString + ".StaticGain.BandGraph", null, null, bandIndex - 1)
          .AddControl(rackTypeString + ".MaxDynamicGain.BandGraph", null, null, bandIndex - 1)
          .AddControl(rackTypeString + ".MeteredGraph", null, null, bandIndex - 1)

          .AddControl(rackTypeString + ".Band" + bandIndex + ".TypeBell")
          .AddControl(rackTypeString + ".Band" + bandIndex + ".TypeLowShelf")
          .AddControl(rackTypeString + ".Band" + bandIndex + ".TypeHighShelf")

          .AddControl(rackTypeString + ".Band" + bandIndex + ".TriggerMode")
          .AddControl(rackTypeString + ".Band" + bandIndex + ".TriggerBelow")
          .AddControl(rackTypeString + ".Band" + bandIndex + ".TriggerAbove")
          .AddControl(rackTypeString + ".Band" + bandIndex + ".TriggerAuto")
          .AddControl(rackTypeString + ".Band" + bandIndex + ".Reset")
          .AddControl(rackTypeString + ".Band" + bandIndex + ".ScListen");
        // Each parameter adds three controls in a fixed order: the value, its Select button, then
        // its ".Str" text. BuildDynamicEqFunctionGroup adds functions in the same three-per-parameter order.
        foreach (string controlName in new[] { "StaticGain", "GainRange" })
          group = group.AddControl(rackTypeString + ".Band" + bandIndex + "." + controlName)
            .AddControl(rackTypeString + ".Band" + bandIndex + ".Select" + controlName)
            .AddControl(rackTypeString + ".Band" + bandIndex + "." + controlName + ".Str");
        // For DynamicEQ band 3, "Freq" gives "FxDynamicEQ.Band3.Freq",
        // "FxDynamicEQ.Band3.SelectFreq" and "FxDynamicEQ.Band3.Freq.Str".
        foreach (string controlName in new[] { "Freq", "Q", "Threshold", "Ratio", "Attack", "Release" })
          group = group.AddControl(rackTypeString + ".Band" + bandIndex + "." + controlName)
            .AddControl(rackTypeString + ".Band" + bandIndex + ".Select" + controlName)
            .AddControl(rackTypeString + ".Band" + bandIndex + "." + controlName + ".Str");
      }
      return group;
    }

    /// <summary>
    /// Builds the function group that pairs with BuildDynamicEqControlGroup. Function names use the bare enum name
    /// with no "Fx" prefix and no dot, e.g. "RackGTriggerMode", while the group id keeps the "Fx"
    /// prefix.
    /// </summary>
    private static FunctionGroup BuildDynamicEqFunctionGroup(FunctionGroupSpecifier nameToken, EffectsRackType rackType)
    {
      // This table must match the one in the control builder, or the function list length will
      // drift from the control list; with 4 bands, both lists hold 160 entries.
      int bandCount;
      switch (rackType)
      {
        case EffectsRackType.DynamicEQ2:
          bandCount = 2;
          break;
        case EffectsRackType.DynamicEQ:
          bandCount = 4;
          break;
        default:
          bandCount = 1;
          break;
      }
      // The group id uses the same "Fx" form as the control group, and EffectFunctionGroup also
      // receives rackType; the rack-wide functions pass 0 in the band position, whereas per-band
      // functions pass bandIndex.
      FunctionGroup group =
        new EffectFunctionGroup(nameToken.ToFunctionGroupId("Fx" + rackType.ToString()), rackType)
        .AddFunction(rackType + "ScSolo", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
        .AddFunction(rackType + "UseExternalKey", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
        .AddFunction(rackType + "ScListen", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
        .AddFunction(rackType + "ScListenCycle", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
      // Each band adds the same number of entries, in the same order, as BuildDynamicEqControlGroup adds controls
      // for that band, so that the two lists stay in step.
      for (int bandIndex = 1; bandIndex <= bandCount; ++bandIndex)
      {
        // This first per-band slot lines up with the IsSelected control: a one-band rack gets
        // LedOnId, and a multi-band rack gets a name such as "SelectDynamicEQ2Band2".
        if (bandCount == 1)
          group.AddFunction(LedOnId);
        else
        group.AddFunction("Select" + rackType + "Band" + bandIndex);
        // These functions take the one-based bandIndex, while the matching graph controls take
        // bandIndex - 1, so band 1 pairs control index 0 with function band 1.
        group = group
          .AddFunction(rackType + "BelowThreshGraph", AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer)
          .AddFunction(rackType + "AboveThreshGraph", AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer)
          .AddFunction(rackType + "StaticGainGraph", AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer)
          .AddFunction(rackType + "MaxDynamicGainGraph", AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer)
          .AddFunction(rackType + "BiqCoeffsMeter", AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer)

          .AddFunction(rackType + "TypeBell", AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer)
          .AddFunction(rackType + "TypeLShelf", AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer)
          .AddFunction(rackType + "TypeHShelf", AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer)

          .AddFunction(rackType + "TriggerMode", AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer)
          .AddFunction(rackType + "TriggerMode.Below", AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer)
          .AddFunction(rackType + "TriggerMode.Above", AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer)
          .AddFunction(rackType + "TriggerMode.Auto", AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer)
          .AddFunction(rackType + "ResetBand", AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer)
          .AddFunction(rackType + "ScListen", AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer);
        // Each name gives three entries that match the value, Select and ".Str" controls; the
        // value and text slots both map to the same function, and the middle slot gets a dotted
        // name such as "DynamicEQ.Band1.SelectStaticGain".
        foreach (string controlName in new[] {"StaticGain", "Gain"})
          group = group
            .AddFunction(rackType + controlName, AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer)
            .AddFunction(rackType + ".Band" + bandIndex + ".Select" + controlName)
            .AddFunction(rackType + controlName, AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer);
        // Here the middle slot is NoFunctionId, so the Select buttons for these six parameters get
        // no function; for DynamicEQ band 2, "Q" gives "DynamicEQQ", NoFunctionId, "DynamicEQQ",
        // all for band 2.
        foreach (string controlName in new[] {"Freq", "Q", "Threshold", "Ratio", "Attack", "Release"})
          group = group
            .AddFunction(rackType + controlName, AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer)
            .AddFunction(NoFunctionId)
            .AddFunction(rackType + controlName, AssignerRegularity.PerRackObject, 0, bandIndex, AssignerFunctionLocation.AudioServer);
      }
      return group;
    }

    /// <summary>
    /// The enhancer group has fixed names that do not depend on rack type: 16 controls, eight
    /// parameters each followed at once by its Display control, in the order Input, LF cut-off,
    /// drive and amount, HF cut-off, drive and amount, then Output.
    /// </summary>
    private static ControlGroup BuildEnhancerControlGroup(
      ControlGroupSpecifier nameToken)
    {
      return new ControlGroup(nameToken.ToControlGroupId("FxEnhancer"))
      .AddControl("FxEnhancer.Input")
      .AddControl("FxEnhancer.InputDisplay")
      .AddControl("FxEnhancer.LfCutOff")
      .AddControl("FxEnhancer.LfCutOffDisplay")
      .AddControl("FxEnhancer.LfDrive")
      .AddControl("FxEnhancer.LfDriveDisplay")
      .AddControl("FxEnhancer.LfAmount")
      .AddControl("FxEnhancer.LfAmountDisplay")
      .AddControl("FxEnhancer.HfCutOff")
      .AddControl("FxEnhancer.HfCutOffDisplay")
      .AddControl("FxEnhancer.HfDrive")
      .AddControl("FxEnhancer.HfDriveDisplay")
      .AddControl("FxEnhancer.HfAmount")
      .AddControl("FxEnhancer.HfAmountDisplay")
      .AddControl("FxEnhancer.Output")
      .AddControl("FxEnhancer.OutputDisplay");
    }

  }
}
