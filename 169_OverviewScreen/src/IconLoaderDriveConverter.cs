/*
 * Lays out the overview screen's assigner wiring as two parallel sets of groups: control groups
 * from BuildControlGroups and function groups from BuildFunctionGroups. Each control-side builder
 * has a function-side partner with the same number of entries in the same order: PrintPlugin with
 * DeleteOptions, DisconnectOptions with NavigateDomain, CleanPane with GenerateDrive, and
 * JoinToolbar with DetachPlugin. Per-bank groups are repeated for banks 01 to 53 and strips 1 to
 * 12. The root, zoom and external-window groups are single PerSurface or PerConsole groups. When
 * editing one list, keep its partner in step.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace OverviewScreen
{
  class IconLoaderDriveConverter : GroupBuilder
  {
    /// <summary>
    /// Banks are named with the D2 format, so 53 gives OverviewBank01 through OverviewBank53, and a
    /// count above 99 would give names such as OverviewBank100. This count also sets how many
    /// AssignGuiBankToScreen entries the surface control and function groups get.
    /// </summary>
    private const int NumBanks = 53;
    /// <summary>
    /// Upper bound passed with lower bound 1 when asking for per-strip specifiers, so each bank gets
    /// one group per strip from 1 to this count.
    /// </summary>
    private const int NavLocationCount = 12;

    public IconLoaderDriveConverter()
    {
    }

    /// <summary>
    /// Runs the four control-side builders. Each one has a function-side partner at the same
    /// position in BuildFunctionGroups, so changes to one list should be mirrored in its partner.
    /// </summary>
    protected override void BuildControlGroups()
    {
      PrintPlugin();
      DisconnectOptions();
      CleanPane();
      JoinToolbar();
    }

    /// <summary>
    /// DeleteOptions fills the 21 slots that PrintPlugin lays out per strip. NavigateDomain matches
    /// the SelectSwitch groups, GenerateDrive matches the 20 root controls, and DetachPlugin
    /// matches the external-window and zoom controls.
    /// </summary>
    protected override void BuildFunctionGroups()
    {
      DeleteOptions();
      NavigateDomain();
      GenerateDrive();
      DetachPlugin();
    }

    private void PrintPlugin()
    {
      /******************ControlGroupSpecifiers*******************/
      for (int path = 1; path <= NumBanks; path++)
      {
        // Example: path 7 gives "OverviewBank07". This prefix forms both the group id and every
        // control name below.
        string bank = "OverviewBank" + path.ToString("D2");
        // Yields one specifier per strip from 1 to NavLocationCount, so the loops produce 53 × 12
        // = 636 per-strip control groups, each listing the same 21 controls.
        foreach (var controlSpecifier in GetControlGroupSpecifiers(AssignerRegularity.PerStrip, minRegular: 1, maxRegular: NavLocationCount))
        {
          var channelBay = new ControlGroup(controlSpecifier.ToControlGroupId(bank));

          // These 21 controls are listed in the same order as the 21 entries each
          // OverviewFunctions group receives in DeleteOptions. Adding, removing or moving one here
          // needs the same change there.
          channelBay.AddControl(bank + ".OverviewDualLeds");
          channelBay.AddControl(bank + ".OverviewSignalMeter");
          channelBay.AddControl(bank + ".OverviewPhantomLed");
          channelBay.AddControl(bank + ".OverviewPhantomLedTB");
          channelBay.AddControl(bank + ".OverviewPhaseLed");
          channelBay.AddControl(bank + ".OverviewPhaseLedTB");
          channelBay.AddControl(bank + ".OverviewChannelShortName");
          channelBay.AddControl(bank + ".OverviewChannelColor");
          channelBay.AddControl(bank + ".OverviewFader");
          channelBay.AddControl(bank + ".OverviewCompressorMeter");
          channelBay.AddControl(bank + ".OverviewGateMeter");
          channelBay.AddControl(bank + ".OverviewGateMeterIn");
          channelBay.AddControl(bank + ".OverviewInsert1");
          channelBay.AddControl(bank + ".OverviewInsert2");
          channelBay.AddControl(bank + ".OverviewSolo");
          channelBay.AddControl(bank + ".OverviewMute");
          channelBay.AddControl(bank + ".OverviewBarVisibility");
          channelBay.AddControl(bank + ".OverviewBarSelect");
          channelBay.AddControl(bank + ".OverviewMeterExpanded");
          channelBay.AddControl(bank + ".DSPDeallocated");
          channelBay.AddControl(bank + ".OverviewBarRecallProtect");
        }
      }

      // A single console-wide group holding the link-mode control. Its function counterpart is
      // OverviewBayFunctions with PathLink.Mode.
      var mainWindowController = new ControlGroup(new ControlGroupId("OverviewBay",
        AssignerRegularity.PerConsole, 2, 0));
      mainWindowController.AddControl("OverviewScreenControls.LinkMode");

      // Gets one AssignGuiBankToScreen control per bank, 53 in all. These match the 53 entries of
      // OverviewSurfaceFunctions, which is built with the same PerConsole, 0, 1 arguments.
      var mainBootController = new ControlGroup(new ControlGroupId("OverviewSurface", AssignerRegularity.PerConsole, 0, 1));
      for (int bank = 1; bank <= NumBanks; bank++)
      {
        mainBootController.AddControl("OverviewBank" + bank.ToString("D2") + ".AssignGuiBankToScreen");
      }
    }

    private void DisconnectOptions()
    {
      for (int path = 1; path <= NumBanks; path++)
      {
        // Unlike in PrintPlugin, the prefix already includes ".GlobalStripControls", so both the
        // group id and the control sit under it, e.g.
        // "OverviewBank01.GlobalStripControls.SelectSwitch".
        string bank = "OverviewBank" + path.ToString("D2") + ".GlobalStripControls";
        foreach (var controlSpecifier in GetControlGroupSpecifiers(AssignerRegularity.PerStrip, minRegular: 1, maxRegular: NavLocationCount))
        {
          // One group per bank and strip, 636 in all, each holding just the select switch.
          // NavigateDomain builds the matching function groups.
          var spillChannel = new ControlGroup(controlSpecifier.ToControlGroupId(bank));
          spillChannel.AddControl(bank + ".SelectSwitch");
        }
      }
    }

    private void CleanPane()
    {
      /*****************Control group specifier *********/
      var drivingPipe = new ControlGroup("OverviewRootControlGroup",
        AssignerRegularity.PerSurface, 0, 0);

      // The root group lists five view-select controls, then a paging control with its Min and Max
      // for each of the five views, 20 controls in all. GenerateDrive adds its 20 functions in
      // this same order.
      drivingPipe.AddControl("OverviewRootButtons.OverviewViewNoPaddingSelectedControl");
      drivingPipe.AddControl("OverviewRootButtons.InputViewSelectedControl");
      drivingPipe.AddControl("OverviewRootButtons.OutputViewSelectedControl");
      drivingPipe.AddControl("OverviewRootButtons.TileViewSelectedControl");
      drivingPipe.AddControl("OverviewRootButtons.RemoteTileViewSelectedControl");

      drivingPipe.AddControl("OverviewRootButtons.OverviewNoPaddingPaging");
      drivingPipe.AddControl("OverviewRootButtons.OverviewNoPaddingPagingMin");
      drivingPipe.AddControl("OverviewRootButtons.OverviewNoPaddingPagingMax");

      drivingPipe.AddControl("OverviewRootButtons.InputPaging");
      drivingPipe.AddControl("OverviewRootButtons.InputPagingMin");
      drivingPipe.AddControl("OverviewRootButtons.InputPagingMax");

      drivingPipe.AddControl("OverviewRootButtons.OutputPaging");
      drivingPipe.AddControl("OverviewRootButtons.OutputPagingMin");
      drivingPipe.AddControl("OverviewRootButtons.OutputPagingMax");

      drivingPipe.AddControl("OverviewRootButtons.TilePaging");
      drivingPipe.AddControl("OverviewRootButtons.TilePagingMin");
      drivingPipe.AddControl("OverviewRootButtons.TilePagingMax");

      drivingPipe.AddControl("OverviewRootButtons.RemoteTilePaging");
      drivingPipe.AddControl("OverviewRootButtons.RemoteTilePagingMin");
      drivingPipe.AddControl("OverviewRootButtons.RemoteTilePagingMax");
    }

    private void JoinToolbar()
    {
      // Built and filled in one chained expression. It pairs with ExternalWindowInfoFunctionGroup
      // and its single SelectOverview function.
      new ControlGroup("ExternalWindowInfoControlGroup", AssignerRegularity.PerConsole, 0, 0).
        AddControl("ExternalWindowSelectOverview");

      // The zoom mode control is followed by seven output-type buttons. DetachPlugin adds eight
      // functions in the same order, from OverviewZoomModeFunction to DisplayOutputPerSoloChan.
      var zoomCap = new ControlGroup("OverviewZoomControlGroup", AssignerRegularity.PerSurface, 0, 0);
      zoomCap.AddControl("ZoomModeControl");
      zoomCap.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputAll");
      zoomCap.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerAux");
      zoomCap.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerMaster");
      zoomCap.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerStem");
      zoomCap.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerVca");
      zoomCap.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerMatrixChan");
      zoomCap.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerSoloChan");
    }

    private void DeleteOptions()
    {
      // A filler group with the same 21-slot length as the path groups: 16 NoFunctionId entries
      // here plus five more below.
      var trashCan = new FunctionGroup("BlankOverviewFunctions", AssignerRegularity.PerConsole, 0, 0);
      for (int i = 0; i < 16; i++)
      {
        trashCan.AddFunction(NoFunctionId);
      }
      // Slots 17 to 21 take LedOff, NoFunction, LedOff, LedOff and NoFunction. A path group holds
      // LedOn, the master-selected flag, meter expansion, DSP state and snapshot protect in those
      // slots.
      trashCan.AddFunction(LedOffId);
      trashCan.AddFunction(NoFunctionId);
      trashCan.AddFunction(LedOffId);
      trashCan.AddFunction(LedOffId);
      trashCan.AddFunction(NoFunctionId);

      //Overview functions
      foreach (var c in PathRegularityConfig.AllPathRegularities.SelectMany(m => GetFunctionGroupSpecifiers(m)))
      {
        // The loop flattens the function-group specifiers of every regularity in
        // PathRegularityConfig.AllPathRegularities. It builds one OverviewFunctions group per
        // specifier, with an id derived from that specifier.
        var mainController = new FunctionGroup(c.ToFunctionGroupId("OverviewFunctions"));
        AssignerRegularity regularity = c.Regularity;
        // The specifier's Regular value. Below, it is used only to build the explicit solo
        // function ids.
        int stride = c.Regular;

        // Slot 1 gets LedOnId only for double-input regularities.
        mainController.AddFunction(PathRegularityConfig.HasDoubleInput(regularity) ? LedOnId : LedOffId);
        if (PathRegularityConfig.HasMeter(regularity, true))
        {
          mainController.AddFunction("Meter", null, null, null, AssignerFunctionLocation.AudioServer);
        }
        else
        {
          mainController.AddFunction(NoFunctionId);
        }

        // Each feature branch adds the same number of entries whichever way it goes, padding with
        // NoFunctionId. This keeps every group at 21 entries and each slot in place against
        // PrintPlugin's controls. Example: a standard-input regularity gets PhantomPower then
        // NoFunctionId in slots 3 and 4, while one with neither input kind gets two NoFunctionId
        // entries.
        if (PathRegularityConfig.HasStandardInput(regularity))
        {
          mainController.AddFunction("PhantomPower", null, null, null, AssignerFunctionLocation.AudioServer);
          mainController.AddFunction(NoFunctionId);
        }
        else if (PathRegularityConfig.HasDoubleInput(regularity))
        {
          // For double input, two PhantomPower entries are added that differ only in the fourth
          // argument, 1 and 2.
          mainController.AddFunction("PhantomPower", null, null, 1, AssignerFunctionLocation.AudioServer);
          mainController.AddFunction("PhantomPower", null, null, 2, AssignerFunctionLocation.AudioServer);
        }
        else
        {
          mainController.AddFunction(NoFunctionId);
          mainController.AddFunction(NoFunctionId);
        }

        // Slots 5 and 6 follow the phantom-power pattern, but only when HasPolarityInvert is true.
        // Otherwise both slots are padding.
        if (PathRegularityConfig.HasPolarityInvert(regularity))
        {
          if (PathRegularityConfig.HasDoubleInput(regularity))
          {
            mainController.AddFunction("InputPolarity", null, null, 1, AssignerFunctionLocation.AudioServer);
            mainController.AddFunction("InputPolarity", null, null, 2, AssignerFunctionLocation.AudioServer);
          }
          else
          {
            mainController.AddFunction("InputPolarity", null, null, null, AssignerFunctionLocation.AudioServer);
            mainController.AddFunction(NoFunctionId);
          }
        }
        else
        {
          mainController.AddFunction(NoFunctionId);
          mainController.AddFunction(NoFunctionId);
        }

        // Slots 7 to 9 are added for every regularity, with no feature check.
        mainController.AddFunction("PathLabel", null, null, null, AssignerFunctionLocation.AudioServer);
        mainController.AddFunction("PathColourLed", null, null, null, AssignerFunctionLocation.AudioServer);
        mainController.AddFunction("FaderGain", null, null, null, AssignerFunctionLocation.AudioServer);

        // Slots 10 to 12 get either three dynamics entries or three padding entries.
        if (PathRegularityConfig.HasDynamics(regularity))
        {
          mainController.AddFunction("CompMeter", null, null, null, AssignerFunctionLocation.AudioServer);
          mainController.AddFunction("GateStatusMeter", null, null, null, AssignerFunctionLocation.AudioServer);
          mainController.AddFunction("GateIn", null, null, null, AssignerFunctionLocation.AudioServer);
        }
        else
        {
          mainController.AddFunction(NoFunctionId);
          mainController.AddFunction(NoFunctionId);
          mainController.AddFunction(NoFunctionId);
        }

        if (PathRegularityConfig.HasTwoInserts(regularity))
        {
          mainController.AddFunction("InsertInA", null, null, null, AssignerFunctionLocation.AudioServer);
          mainController.AddFunction("InsertInB", null, null, null, AssignerFunctionLocation.AudioServer);
        }
        else
        {
          mainController.AddFunction(NoFunctionId);
          mainController.AddFunction(NoFunctionId);
        }

        // Slot 15 gets exactly one entry in all three branches.
        if (PathRegularityConfig.HasSolo(regularity))
        {
          if (PathRegularityConfig.HasSoloInPlace(regularity))
          {
            // Combines the path's Solo and PressHold.SIP functions with the console-wide
            // SoloInPlaceEnable function into one switch with id CombinedSoloSIP. Only the
            // combined function's id goes into the group. These ids pass the regularity and stride
            // explicitly, taken from the current specifier.
            mainController.AddFunction(new TwoToOneSwitch(
              new NetworkFunctionId("Solo", regularity, stride, 0, AssignerFunctionLocation.AudioServer),
              new NetworkFunctionId("PressHold.SIP", regularity, stride, 0, AssignerFunctionLocation.AudioServer),
              new FunctionId("CombinedSoloSIP", regularity, stride, 0),
              new NetworkFunctionId("SoloInPlaceEnable", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer))
              .CombinedSwitchFunction.Id);
          }
          else
          {
            mainController.AddFunction("Solo", null, null, null, AssignerFunctionLocation.AudioServer);
          }
        }
        else
        {
          mainController.AddFunction(NoFunctionId);
        }

        // Slots 16 and 17 hold mute and a fixed LedOnId. BlankOverviewFunctions has LedOffId in
        // slot 17 instead.
        mainController.AddFunction("FaderMute", null, null, null, AssignerFunctionLocation.AudioServer);
        mainController.AddFunction(LedOnId);
        mainController.AddFunction("IsMasterSelectedPath", null, null, null, AssignerFunctionLocation.Here);
        // Passes PerConsole, 0, 0 explicitly, unlike the null arguments of the neighbouring
        // entries. Every path group therefore refers to one console-level meter-expansion function
        // with location Here.
        mainController.AddFunction("OverviewMeterExpanded", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

        // Slots 20 and 21 hold the DSP deallocation state and snapshot protect, each padded when
        // the regularity lacks it.
        if (PathRegularityConfig.HasDspInterop(regularity))
        {
          mainController.AddFunction("DSPDeallocated", null, null, null, AssignerFunctionLocation.AudioServer);
        }
        else
        {
          mainController.AddFunction(NoFunctionId);
        }

        if (PathRegularityConfig.HasSnapshotProtect(regularity))
        {
          mainController.AddFunction("PathSnapshotProtect", null, null, null, AssignerFunctionLocation.AudioServer);
        }
        else
        {
          mainController.AddFunction(NoFunctionId);
        }
      }

      /*****************Function group specifier************/
      var mainWindowAssign = new FunctionGroup(new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.PerConsole, 0, 0));
      // Uses location Here, unlike the FrontPanel root and zoom functions.
      mainWindowAssign.AddFunction("PathLink.Mode", null, null, null, AssignerFunctionLocation.Here);

      // Built with the same PerConsole, 0, 1 arguments as the OverviewSurface control group, with
      // one entry per bank.
      var mainBootAssign = new FunctionGroup(new FunctionGroupId("OverviewSurfaceFunctions", AssignerRegularity.PerConsole, 0, 1));
      for (int bank = 1; bank <= NumBanks; bank++)
      {
        // Each iteration adds the same function name with identical arguments, 53 times, one for
        // each bank control in OverviewSurface.
        mainBootAssign.AddFunction("AssignGuiBankToScreen", null, null, null, AssignerFunctionLocation.FrontPanel);
      }
    }

    private void NavigateDomain()
    {
      for (int path = 1; path <= NumBanks; path++)
      {
        string bank = "OverviewBank" + path.ToString("D2");
        // Uses the function-side specifier helper with the same strip range, 1 to
        // NavLocationCount, as DisconnectOptions, giving 636 groups.
        foreach (var controlSpecifier in GetFunctionGroupSpecifiers(AssignerRegularity.PerStrip, minRegular: 1, maxRegular: NavLocationCount))
        {
          // The group id sits under ".GlobalStripFunctions", while the function name is the bank
          // plus ".SelectSwitch", e.g. "OverviewBank01.SelectSwitch".
          var directionLine = new FunctionGroup(controlSpecifier.ToFunctionGroupId(bank + ".GlobalStripFunctions"));
          directionLine.AddFunction(bank + ".SelectSwitch");
        }
      }
    }

    private void GenerateDrive()
    {
      // A PerSurface group whose entries are all PerConsole FrontPanel functions. Its 20 entries
      // follow the order of CleanPane's root controls: five view selects, then paging, Min and Max
      // for each view.
      var drivingFunctions = new FunctionGroup("OverviewRootFunctionGroup",
        AssignerRegularity.PerSurface, 0, 0);

      drivingFunctions.AddFunction("SelectedOverviewViewNoPadding", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      drivingFunctions.AddFunction("SelectOverviewInputView", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      drivingFunctions.AddFunction("SelectOverviewOutputView", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      drivingFunctions.AddFunction("SelectOverviewTileView", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      drivingFunctions.AddFunction("SelectOverviewRemoteTileView", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);

      drivingFunctions.AddFunction("PagingOverviewNoPadding", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      drivingFunctions.AddFunction("PagingOverviewNoPadding.Min", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      drivingFunctions.AddFunction("PagingOverviewNoPadding.Max", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);

      drivingFunctions.AddFunction("PagingOverviewInputs", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      drivingFunctions.AddFunction("PagingOverviewInputs.Min", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      drivingFunctions.AddFunction("PagingOverviewInputs.Max", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);

      drivingFunctions.AddFunction("PagingOverviewOutputs", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      drivingFunctions.AddFunction("PagingOverviewOutputs.Min", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      drivingFunctions.AddFunction("PagingOverviewOutputs.Max", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);

      drivingFunctions.AddFunction("PagingOverviewTiles", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      drivingFunctions.AddFunction("PagingOverviewTiles.Min", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      drivingFunctions.AddFunction("PagingOverviewTiles.Max", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);

      drivingFunctions.AddFunction("PagingOverviewRemoteTiles", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      drivingFunctions.AddFunction("PagingOverviewRemoteTiles.Min", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      drivingFunctions.AddFunction("PagingOverviewRemoteTiles.Max", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
    }

    private void DetachPlugin()
    {
      //Zoom overview
      new FunctionGroup("ExternalWindowInfoFunctionGroup",
        AssignerRegularity.PerConsole, 0, 0)
        .AddFunction("SelectOverview", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);

      // A PerSurface group of eight PerConsole FrontPanel functions, in the same order as the
      // controls of OverviewZoomControlGroup.
      var zoomConnections = new FunctionGroup("OverviewZoomFunctionGroup",
        AssignerRegularity.PerSurface, 0, 0);
      zoomConnections.AddFunction("OverviewZoomModeFunction", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      zoomConnections.AddFunction("DisplayOutputAll", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      zoomConnections.AddFunction("DisplayOutputPerAux", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      zoomConnections.AddFunction("DisplayOutputPerMaster", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      zoomConnections.AddFunction("DisplayOutputPerStem", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      zoomConnections.AddFunction("DisplayOutputPerVca", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      zoomConnections.AddFunction("DisplayOutputPerMatrixChan", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
      zoomConnections.AddFunction("DisplayOutputPerSoloChan", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
    }
  }
}
