/*
 * Describes the meter display as assigner groups: five-control groups for fader strips 1 to 12 and
 * for the main unit's master and focus meters, plus the function groups those controls show.
 * Function groups come from every path specifier of every path regularity. Audio paths get live
 * meter functions, other paths get a blank set, and one unassigned blank group is added. The
 * master and focus groups each pair a display function and a select function for their fader path
 * with shared LED on, LED off and no-function entries.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace MetersDisplay
{
  internal class MetersDisplayGroupBuilder : GroupBuilder
  {
    public MetersDisplayGroupBuilder() { }

    /// <summary>
    /// Builds the fader, master and focus control groups in that order, each with the same
    /// five-control layout.
    /// </summary>
    protected override void BuildControlGroups()
    {
      BuildFaderMeterControlGroups();
      BuildMasterMeterControlGroup();
      BuildFocusMeterControlGroup();
    }

    protected override void BuildFunctionGroups()
    {
      BuildPathMeterFunctionGroups();
      BuildMasterMeterFunctionGroup();
      BuildFocusMeterFunctionGroup();
    }

    private void BuildFaderMeterControlGroups()
    {
      // Numbering starts at 1 and includes 12, giving twelve strip groups.
      for (int fader = 1; fader <= 12; ++fader)
      {
        var newControlGroup = new ControlGroup("MetersDisplayControls", AssignerRegularity.FaderStrip, fader, 0);

        newControlGroup.AddControl("MetersDisplay.SignalMeter");
        newControlGroup.AddControl("MetersDisplay.MeterVisibility");
        newControlGroup.AddControl("MetersDisplay.MeterAutoExpand");
        newControlGroup.AddControl("MetersDisplay.ChannelBarSelect");
        newControlGroup.AddControl("MetersDisplay.ToggleExpansion");
      }
    }
    private void BuildMasterMeterControlGroup()
    {
      var newControlGroup = new ControlGroup("MasterMeterDisplayControls",
          AssignerRegularity.MCUMain, 0, 0);

      newControlGroup.AddControl("MasterMeterDisplay.SignalMeter");
      newControlGroup.AddControl("MasterMeterDisplay.MeterVisibility");
      newControlGroup.AddControl("MasterMeterDisplay.MeterAutoExpand");
      newControlGroup.AddControl("MasterMeterDisplay.ChannelBarSelect");
      newControlGroup.AddControl("MasterMeterDisplay.ToggleExpansion");
    }
    private void BuildFocusMeterControlGroup()
    {
      var newControlGroup = new ControlGroup("FocusMeterDisplayControls",
          AssignerRegularity.MCUMain, 0, 0);

      newControlGroup.AddControl("FocusMeterDisplay.SignalMeter");
      newControlGroup.AddControl("FocusMeterDisplay.MeterVisibility");
      newControlGroup.AddControl("FocusMeterDisplay.MeterAutoExpand");
      newControlGroup.AddControl("FocusMeterDisplay.ChannelBarSelect");
      newControlGroup.AddControl("FocusMeterDisplay.ToggleExpansion");
    }
    private void BuildPathMeterFunctionGroups()
    {
      // Flattens the specifiers of every path regularity into one sequence, so a regularity with
      // no specifiers adds no groups.
      foreach (var pair in PathRegularityConfig.AllPathRegularities.SelectMany(regularity => GetFunctionGroupSpecifiers(
            regularity)))
      {
        // Audio paths get meter functions.
        AddMeterFunctionGroup(pair.ToFunctionGroupId("MetersDisplayFunctions"), PathRegularityConfig.IsAudioPath(pair.Regularity));
      }

      // Blank meter display.
      AddMeterFunctionGroup(new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.NoAssignment, 0, 0), false);
    }

    /// <summary>
    /// Both branches add five functions and keep MeterExpanded in the third and fifth slots, so the
    /// layout is the same whichever branch runs. For example, an audio path gets Meter, LED on,
    /// MeterExpanded, IsMasterSelectedPath, MeterExpanded, while a non-audio path gets none, LED
    /// off, MeterExpanded, none, MeterExpanded.
    /// </summary>
    private void AddMeterFunctionGroup(FunctionGroupId groupId, bool isMeterPath)
    {
      var newFunctionGroup = new FunctionGroup(groupId);

      // Meter path.
      if (isMeterPath)
      {
        // Meter is the only function placed at the center location, while the expanded and
        // master-selection entries go to the right.
        newFunctionGroup.AddFunction("Meter", null, null, null, AssignerFunctionLocation.Center);
        newFunctionGroup.AddFunction(LedOnId);
        newFunctionGroup.AddFunction("MeterExpanded",
            AssignerRegularity.NoAssignment, 0, 0, AssignerFunctionLocation.Right);
        newFunctionGroup.AddFunction("IsMasterSelectedPath", null, null, null, AssignerFunctionLocation.Right);
        newFunctionGroup.AddFunction("MeterExpanded",
            AssignerRegularity.NoAssignment, 0, 0, AssignerFunctionLocation.Right);

        // Returning here stops the blank entries below from being appended, which would give the
        // group ten functions instead of five.
        return;
      }

      // Blank meter display.
      newFunctionGroup.AddFunction(NoFunctionId);
      newFunctionGroup.AddFunction(LedOffId);
      newFunctionGroup.AddFunction("MeterExpanded",
          AssignerRegularity.NoAssignment, 0, 0, AssignerFunctionLocation.Right);
      newFunctionGroup.AddFunction(NoFunctionId);
      newFunctionGroup.AddFunction("MeterExpanded",
          AssignerRegularity.NoAssignment, 0, 0, AssignerFunctionLocation.Right);
    }

    private void BuildMasterMeterFunctionGroup()
    {
      var newFunctionGroup = new FunctionGroup("MasterMeterDisplayFunctions",
          AssignerRegularity.MCUMain, 0, 0);

      // Only the Id of the new display function is added; the function is named for
      // MasterFaderPath and has no assignment regularity of its own.
      newFunctionGroup.AddFunction(new MasterMeterDisplayFunction("MasterMeter.MasterFaderPath",
          AssignerRegularity.NoAssignment, 0, 0, "MasterFaderPath").Id);
      newFunctionGroup.AddFunction(LedOnId);
      newFunctionGroup.AddFunction(LedOffId);
      // Unlike the display function, the select function is bound to the main unit, matching this
      // group's regularity.
      newFunctionGroup.AddFunction(new SelectMasterFaderPathFunction("SelectMasterFaderPath",
          AssignerRegularity.MCUMain, 0, 0).Id);
      newFunctionGroup.AddFunction(NoFunctionId);
    }
    private void BuildFocusMeterFunctionGroup()
    {
      var newFunctionGroup = new FunctionGroup("FocusMeterDisplayFunctions",
          AssignerRegularity.MCUMain, 0, 0);

      // Mirrors the master group for the focus fader path, though the display function id still
      // uses the MasterMeter prefix.
      newFunctionGroup.AddFunction(new FocusMeterDisplayFunction("MasterMeter.FocusFaderPath",
          AssignerRegularity.NoAssignment, 0, 0, "FocusFaderPath").Id);
      newFunctionGroup.AddFunction(LedOnId);
      newFunctionGroup.AddFunction(LedOffId);
      newFunctionGroup.AddFunction(new SelectFocusFaderPathFunction("SelectFocusFaderPath",
          AssignerRegularity.MCUMain, 0, 0).Id);
      newFunctionGroup.AddFunction(NoFunctionId);
    }
  }
}
