/*
 * Registers the Overview screen's control groups and their function groups through the two
 * overrides BuildControlGroups and BuildFunctionGroups. Each of the 41 banks, named OverviewBank01
 * to OverviewBank41, gets a control group of 21 controls for each stream specifier and a Global
 * Strip group holding a select switch. One bay group and one surface group span all banks.
 * Function lists are built so their entry counts and order follow those control lists:
 * per-path-regularity OverviewFunctions lists padded with NoFunctionId or LED constants where a
 * path lacks a feature, a blank list of the same 21 entries, and bay, surface and select-switch
 * lists of matching length.
 */
using System;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace OverviewScreen
{
    /// <summary>
    /// Assignment routines to link Control and Function groups
    /// </summary>
    internal class GroupBuilder : PRIRORA.AssignerGroups.GroupBuilder
    {
        /// <summary>
        /// Maximum number of Overview Banks
        /// </summary>
        private const int MaxOverviewBanks = 41;
        /// <summary>
        /// Maximum number of Streams per Bank
        /// </summary>
        private const int StreamsPerBank = 12;

        /// <summary>
        /// Adds the per-bank stream groups and the bay and surface groups first, then the Global
        /// Strip select-switch groups.
        /// </summary>
        protected override void BuildControlGroups()
        {
            MasterControlGroup();
            UnusedControlGroup();
        }

        /// <summary>
        /// Builds the function lists in the same order as the control groups: per-stream, blank,
        /// bay and surface lists first, then the select-switch lists.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            MasterFunctionGroup();
            UnusedFunctionGroup();
        }

        /// <summary>
        /// Build the Control Groups for each individual bank, The main streams
        /// and the input meter, and the Bank selector pixel.
        /// </summary>
        private static void MasterControlGroup()
        {
            // Runs over banks 1 to 41 inclusive; "D2" pads the number to two digits, so bank 7
            // gives OverviewBank07 and bank 41 gives OverviewBank41, the same prefix the bay and
            // surface loops below build.
            for (int overviewBank = 1; overviewBank <= MaxOverviewBanks; ++overviewBank)
            {
                var controlGroupId = "OverviewBank" + overviewBank.ToString("D2");
                // One control group per specifier returned for Strip regularity, Regular1 and a
                // count of StreamsPerBank, each id derived from the bank name; every group in a
                // bank lists the same bank-level control names, so only the specifier tells them
                // apart.
                foreach (var controlGroupSpecifier in GetControlGroupSpecifiers(
                    AssignerRegularity.Strip,
                    (int)AssignerRegular.Regular1,
                    StreamsPerBank))
                {
                    var controlGroup = new ControlGroup(controlGroupSpecifier.ToControlGroupId(controlGroupId));
                    // The 21 controls below are added in a fixed order that the OverviewFunctions
                    // and BlankOverviewFunctions lists follow entry for entry, e.g. the ninth
                    // control, OverviewFader, sits at the same position as FaderGain; adding or
                    // moving a control here needs the same change in both function lists.
                    controlGroup.AddControl(controlGroupId + ".OverviewDualLeds");
                    controlGroup.AddControl(controlGroupId + ".OverviewSignalMeter");
                    controlGroup.AddControl(controlGroupId + ".OverviewPhantomLed");
                    controlGroup.AddControl(controlGroupId + ".OverviewPhantomLedTB");
                    controlGroup.AddControl(controlGroupId + ".OverviewPhaseLed");
                    controlGroup.AddControl(controlGroupId + ".OverviewPhaseLedTB");
                    controlGroup.AddControl(controlGroupId + ".OverviewChannelShortName");
                    controlGroup.AddControl(controlGroupId + ".OverviewChannelColor");
                    controlGroup.AddControl(controlGroupId + ".OverviewFader");
                    controlGroup.AddControl(controlGroupId + ".OverviewCompressorMeter");
                    controlGroup.AddControl(controlGroupId + ".OverviewGateMeter");
                    controlGroup.AddControl(controlGroupId + ".OverviewGateMeterIn");
                    controlGroup.AddControl(controlGroupId + ".OverviewInsert1");
                    controlGroup.AddControl(controlGroupId + ".OverviewInsert2");
                    controlGroup.AddControl(controlGroupId + ".OverviewSolo");
                    controlGroup.AddControl(controlGroupId + ".OverviewMute");
                    controlGroup.AddControl(controlGroupId + ".OverviewBarVisibility");
                    controlGroup.AddControl(controlGroupId + ".OverviewBarSelect");
                    controlGroup.AddControl(controlGroupId + ".OverviewMeterExpanded");
                    controlGroup.AddControl(controlGroupId + ".DSPDeallocated");
                    controlGroup.AddControl(controlGroupId + ".OverviewBarRecallProtect");
                }
            }

            { // Overview Bank (Surface, ScreenControls)
                // Bay group for Regular2: the link-mode control first, then one group-name control
                // per bank, 42 entries in all, matching the 42 entries of OverviewBayFunctions and
                // the id the view model assigns.
                var controlGroup = new ControlGroup(
                    new ControlGroupId(
                        "OverviewBay", 
                        AssignerRegularity.Regular, 
                        (int)AssignerRegular.Regular2));
                controlGroup.AddControl("OverviewScreenControls.LinkMode");
                for (int index = 1; index <= MaxOverviewBanks; ++index)
                {
                    controlGroup.AddControl("OverviewBank" + index.ToString("D2") + ".OverviewGroupName");
                }
            }

            { // Overview Mixer (Screen, ScreenControls)
                // Surface group under the Parent regularity with the Console parent, holding one
                // AssignGuiBankToScreen control per bank, 41 entries matching
                // OverviewSurfaceFunctions.
                var controlGroup = new ControlGroup(
                    new ControlGroupId(
                        "OverviewSurface", 
                        AssignerRegularity.Parent, 
                        (int)AssignerParent.Parent, 
                        (int)AssignerParent.Console));
                for (int index = 1; index <= MaxOverviewBanks; ++index)
                {
                    controlGroup.AddControl("OverviewBank" + index.ToString("D2") + ".AssignGuiBankToScreen");
                }
            }
        }

        /// <summary>
        /// Build the Control Groups for the selected channel selection to allow
        /// the highlight graphic to be inserted at that point in the z-index
        /// 
        /// This prevents the need to hide the graphic when the mouse moves off
        /// a control that has no highlight definition itself.
        /// </summary>
        private static void UnusedControlGroup()
        {
            // Global Strip
            for (int overviewBank = 1; overviewBank <= MaxOverviewBanks; ++overviewBank)
            {
                // Control names carry the Global Strip id as prefix, so bank 3 adds
                // OverviewBank03.GlobalStripControls.SelectSwitch to each of its stream groups.
                var controlGroupId = "OverviewBank" + overviewBank.ToString("D2") + ".GlobalStripControls";
                foreach (var controlGroupSpecifier in GetControlGroupSpecifiers(
                    AssignerRegularity.Strip,
                    (int)AssignerRegular.Regular1,
                    StreamsPerBank))
                {
                    var controlGroup = new ControlGroup(controlGroupSpecifier.ToControlGroupId(controlGroupId));
                    controlGroup.AddControl(controlGroupId + ".SelectSwitch");
                }
            }
        }

        /// <summary>
        /// Build the Function Lists for the Main Function Group
        /// 
        /// These are used to provide the LED, Colour, text names, meters and fader controls
        /// for each stream.
        /// </summary>
        private static void MasterFunctionGroup()
        {
            { // Blank list used to hide GUI elements, by using NoFunction in a group that has no controls
                // Controller-regularity list of 21 entries, the same length as the per-stream
                // control list: sixteen NoFunctionId entries cover controls one to sixteen, then
                // LedOffId, NoFunctionId, LedOffId, LedOffId and NoFunctionId fill positions 17 to
                // 21 (bar visibility, bar select, meter expanded, DSP deallocated, recall
                // protect).
                var functionGroup = new FunctionGroup(
                    "BlankOverviewFunctions",
                    AssignerRegularity.Controller,
                    (int)AssignerController.Controller);
                for(int value = 0; value < 16; ++value)
                    functionGroup.AddFunction(NoFunctionId);
                functionGroup.AddFunction(LedOffId);
                functionGroup.AddFunction(NoFunctionId);
                functionGroup.AddFunction(LedOffId);
                functionGroup.AddFunction(LedOffId);
                functionGroup.AddFunction(NoFunctionId);
            }

            // Expands every path regularity from PathRegularityConfig into its function group
            // specifiers and builds one OverviewFunctions list per specifier; each feature test
            // below adds the same number of entries in every branch, so each list stays at 21
            // entries and each function keeps its position whatever the regularity.
            foreach (var pathRegularity in PathRegularityConfig.AllPathRegularities.SelectMany(
                regularity => GetFunctionGroupSpecifiers(regularity)))
            {
                var functionGroup = new FunctionGroup(pathRegularity.ToFunctionGroupId("OverviewFunctions"));

                var regularity = pathRegularity.Regularity;
                var regular = pathRegularity.Regular;

                // Position 1, in line with OverviewDualLeds: lit only for double-input
                // regularities.
                functionGroup.AddFunction(PathRegularityConfig.HasDoubleInput(regularity) ? GroupBuilder.LedOnId : GroupBuilder.LedOffId);
                // Position 2, in line with OverviewSignalMeter: non-audio paths get NoFunctionId
                // instead of a meter.
                if (PathRegularityConfig.IsAudioPath(regularity))
                {
                    functionGroup.AddFunction("Meter", functionLocation: AssignerFunctionLocation.Master);
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                }
                //----------------------------------------------------------
                if (PathRegularityConfig.HasStandardInput(regularity))
                {
                    // Positions 3 and 4 go with the two phantom LEDs: a standard-input path fills
                    // only the first; because this test comes first, a regularity reporting both
                    // standard and double input is treated as standard.
                    functionGroup.AddFunction("PhantomPower", functionLocation: AssignerFunctionLocation.Master);
                    functionGroup.AddFunction(GroupBuilder.NoFunctionId);
                }
                else if (PathRegularityConfig.HasDoubleInput(regularity))
                {
                    // Double-input paths pass 1 and 2 as the fourth argument, so the two phantom
                    // entries differ only by that value.
                    functionGroup.AddFunction("PhantomPower", null, null, 1, functionLocation: AssignerFunctionLocation.Master);
                    functionGroup.AddFunction("PhantomPower", null, null, 2, functionLocation: AssignerFunctionLocation.Master);
                }
                else
                {
                    functionGroup.AddFunction(GroupBuilder.NoFunctionId);
                    functionGroup.AddFunction(GroupBuilder.NoFunctionId);
                }
                //----------------------------------------------------------
                if (PathRegularityConfig.HasPolarityInvert(regularity))
                {
                    // Positions 5 and 6 follow the same single versus double input split for
                    // polarity, but only when the path supports polarity invert; otherwise both
                    // are NoFunctionId.
                    if (PathRegularityConfig.HasDoubleInput(regularity))
                    {
                        functionGroup.AddFunction("InputPolarity", null, null, 1, functionLocation: AssignerFunctionLocation.Master);
                        functionGroup.AddFunction("InputPolarity", null, null, 2, functionLocation: AssignerFunctionLocation.Master);
                    }
                    else
                    {
                        functionGroup.AddFunction("InputPolarity", functionLocation: AssignerFunctionLocation.Master);
                        functionGroup.AddFunction(NoFunctionId);
                    }
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                    functionGroup.AddFunction(NoFunctionId);
                }
                //----------------------------------------------------------
                functionGroup.AddFunction("PathLabel", functionLocation: AssignerFunctionLocation.Master);
                //----------------------------------------------------------
                functionGroup.AddFunction("PathColourLed", functionLocation: AssignerFunctionLocation.Master);
                //----------------------------------------------------------
                functionGroup.AddFunction("FaderGain", functionLocation: AssignerFunctionLocation.Master);
                //----------------------------------------------------------
                if (PathRegularityConfig.HasDynamics(regularity))
                {
                    // Positions 10 to 12 go with the compressor meter, gate meter and gate input
                    // controls; paths without dynamics get three NoFunctionId entries.
                    functionGroup.AddFunction("CompMeter", functionLocation: AssignerFunctionLocation.Master);
                    functionGroup.AddFunction("GateStatusMeter", functionLocation: AssignerFunctionLocation.Master);
                    functionGroup.AddFunction("GateIn", functionLocation: AssignerFunctionLocation.Master);
                }
                else
                {
                    functionGroup.AddFunction(GroupBuilder.NoFunctionId);
                    functionGroup.AddFunction(GroupBuilder.NoFunctionId);
                    functionGroup.AddFunction(GroupBuilder.NoFunctionId);
                }
                //----------------------------------------------------------
                if (PathRegularityConfig.HasTwoInserts(regularity))
                {
                    // Positions 13 and 14, one per insert control; a path not reporting two
                    // inserts fills both with NoFunctionId.
                    functionGroup.AddFunction("InsertInA", functionLocation: AssignerFunctionLocation.Master);
                    functionGroup.AddFunction("InsertInB", functionLocation: AssignerFunctionLocation.Master);
                }
                else
                {
                    functionGroup.AddFunction(GroupBuilder.NoFunctionId);
                    functionGroup.AddFunction(GroupBuilder.NoFunctionId);
                }
                //----------------------------------------------------------
                if (PathRegularityConfig.HasSolo(regularity))
                {
                    // Position 15: with solo in place, the entry is the combined function of a
                    // TwoToOneSwitch built from this path's Solo and PressHold.SIP functions, with
                    // the controller's SoloInPlaceEnable passed as the fourth argument; otherwise
                    // plain Solo is added.
                    if(PathRegularityConfig.HasSoloInPlace(regularity))
                    {
                        functionGroup.AddFunction(
                            new TwoToOneSwitch(
                                new NetworkFunctionId("Solo", regularity, regular, 0, AssignerFunctionLocation.Master),
                                new NetworkFunctionId("PressHold.SIP", regularity, regular, 0, AssignerFunctionLocation.Master),
                                new FunctionId("CombinedSoloSIP", regularity, regular),
                                new NetworkFunctionId("SoloInPlaceEnable", AssignerRegularity.Controller, 0, 0, AssignerFunctionLocation.Master),
                                null).CombinedSwitchFunction.Id);
                    }
                    else
                    {
                        functionGroup.AddFunction("Solo", functionLocation: AssignerFunctionLocation.Master);
                    }
                }
                else
                {
                    functionGroup.AddFunction(GroupBuilder.NoFunctionId);
                }
                //----------------------------------------------------------
                functionGroup.AddFunction("FaderMute", functionLocation: AssignerFunctionLocation.Master);
                //----------------------------------------------------------
                functionGroup.AddFunction(GroupBuilder.LedOnId);
                //----------------------------------------------------------
                functionGroup.AddFunction("IsMasterSelectedPath", functionLocation: AssignerFunctionLocation.Controller);
                //----------------------------------------------------------
                // Meter expanded flag
                functionGroup.AddFunction("OverviewMeterExpanded", AssignerRegularity.Controller, 0, 0, functionLocation: AssignerFunctionLocation.Overview);
                //----------------------------------------------------------
                if (PathRegularityConfig.IsAudioPath(regularity))
                {
                    // Position 20 goes with the DSPDeallocated control; non-audio paths get
                    // NoFunctionId.
                    functionGroup.AddFunction(
                        "DSPDeallocated",
                        functionLocation: AssignerFunctionLocation.Master);
                }
                else
                {
                    functionGroup.AddFunction(GroupBuilder.NoFunctionId);
                }

				// Position 21, the last entry, goes with OverviewBarRecallProtect; paths without
				// snapshot protect get NoFunctionId.
				if ( PathRegularityConfig.HasSnapshotProtect(regularity) )
				{
					functionGroup.AddFunction("PathSnapshotProtect",functionLocation:AssignerFunctionLocation.Master);
				}
				else
				{
					functionGroup.AddFunction( GroupBuilder.NoFunctionId );
				}
            }

            {   // Global Strip Mode-Controls
                // Counterpart of the OverviewBay control group: PathLink.Mode first, at the
                // position of the link-mode control, then one BankName entry per bank.
                var functionGroup = new FunctionGroup(
                    new FunctionGroupId(
                        "OverviewBayFunctions", 
                        AssignerRegularity.Controller, 
                        (int)AssignerController.Controller));
                functionGroup.AddFunction("PathLink.Mode", functionLocation: AssignerFunctionLocation.Controller);
                for (int index = 1; index <= MaxOverviewBanks; ++index)
                {
                    // Bank index 1 to 41 is passed as the fourth argument with Overview regularity
                    // and regular 0, so entry n+1 carries bank n, at the position of that bank's
                    // OverviewGroupName control.
                    functionGroup.AddFunction(
                        "OverviewNoPadding.BankName",
                        AssignerRegularity.Overview,
                        0,
                        index,
                        functionLocation: AssignerFunctionLocation.Console);
                }
            }

            { // Display Surface (ScreenControls)
                // Counterpart of the OverviewSurface control group: the same AssignGuiBankToScreen
                // function is added 41 times, one entry per bank control.
                var functionGroup = new FunctionGroup(
                    new FunctionGroupId(
                        "OverviewSurfaceFunctions",
                        AssignerRegularity.Parent,
                        (int)AssignerParent.Parent,
                        (int)AssignerParent.Console));
                for (int index = 1; index <= MaxOverviewBanks; ++index)
                {
                    functionGroup.AddFunction("AssignGuiBankToScreen", functionLocation: AssignerFunctionLocation.Controller);
                }
            }
        }

        /// <summary>
        /// Build the Function Groups for the select switch of each stream in each bank,
        /// matching the Global Strip control groups.
        /// </summary>
        private static void UnusedFunctionGroup()
        {
            // Repeats UnusedControlGroup's loop and specifier arguments, so each Global Strip
            // control group has a function group built from the same specifier.
            for (int overviewBank = 1; overviewBank <= MaxOverviewBanks; ++overviewBank)
            {
                var bankName = "OverviewBank" + overviewBank.ToString("D2");
                foreach (var functionGroupSpecifier in GetFunctionGroupSpecifiers(
                    AssignerRegularity.Strip,
                    (int)AssignerRegular.Regular1,
                    StreamsPerBank))
                {
                    var functionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(bankName + ".GlobalStripFunctions"));
                    // Bank-level select switch at the console location, e.g.
                    // OverviewBank03.SelectSwitch for bank 3.
                    functionGroup.AddFunction(bankName + ".SelectSwitch", functionLocation: AssignerFunctionLocation.Console);
                }
            }
        }
    }
}
