/*
 * Declares the overview screen's control groups (named GUI controls) and function groups (the
 * functions behind them) through the two GroupBuilder overrides, each of which runs four helpers
 * in a fixed order. The two sides mirror each other in entry count and order: 21 strip controls
 * per bank against 21 function slots per path-regularity specifier, 53 AssignGuiBankToScreen
 * entries on each side, 20 root view and paging entries on each side, and one window entry plus
 * eight zoom entries on each side. Bank names come from managerID, giving OverviewBank01 to
 * OverviewBank53. The helpers share only the two constants and only construct groups and add
 * entries to them.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.UIConfig;

namespace OverviewScreen
{
    internal class PathTreeSymbolSite : GroupBuilder
    {
        /// <summary>
        /// Number of overview banks. Every per-bank loop runs 1 to managerID inclusive, so with 53
        /// the names run OverviewBank01 to OverviewBank53. Changing it changes the bank loops on
        /// both the control side and the function side together.
        /// </summary>
        const int managerID = 53;
        /// <summary>
        /// Passed as the third argument to both specifier lookups for the per-bank Unique groups,
        /// so control and function groups are asked for with the same arguments.
        /// </summary>
        const int versionToken = 12;
        
        /// <summary>
        /// Calls the four control-side helpers. Each one has a function-side counterpart in
        /// BuildFunctionGroups, and the two sides must be kept matching in entry count and order.
        /// </summary>
        protected override void BuildControlGroups()
        {
            UncheckBuilder();
            IncreaseAssistant();
            InsertBookmark();
            CheckEmulator();
        }

        /// <summary>
        /// Builds one strip control group per bank and specifier. It also builds the single-control
        /// bay group and the surface group that holds every bank's AssignGuiBankToScreen control.
        /// </summary>
        private void UncheckBuilder()
        {
            // Starts at 1, not 0, so that the first bank is OverviewBank01.
            for (int bankIndex = 1; bankIndex <= managerID; bankIndex++)
            {
                // "D2" is a minimum width of two digits, so bank 7 gives OverviewBank07 and bank
                // 53 gives OverviewBank53. A count above 99 would give three-digit names such as
                // OverviewBank100.
                string screenName = "OverviewBank" + bankIndex.ToString("D2");
                // A new group is created for every specifier the base returns, so each bank gets
                // as many groups as there are specifiers, each with the same 21 controls.
                foreach (var spec in GetControlGroupSpecifiers(PRIRORA.NetworkTypes.AssignerRegularity.Unique, 1, versionToken))
                {
                    // The group id is made from the bank's screen name, so groups for different
                    // banks get different ids even when they come from the same specifier.
                    ControlGroup managerGroup = new ControlGroup(spec.ToControlGroupId(screenName));

                    //gui controls
                    managerGroup.AddControl(screenName + ".OverviewDualLeds");
                    // These 21 controls are in the same order as the 21 slots added to each
                    // OverviewFunctions group in UncheckSolution (led, meter, two phantom, two
                    // phase, name, colour, fader, three dynamics, two inserts, solo, mute,
                    // visibility, select, meter expanded, DSP, protect). Insert or remove entries
                    // on both sides at the same position.
                    managerGroup.AddControl(screenName + ".OverviewSignalMeter");
                    managerGroup.AddControl(screenName + ".OverviewPhantomLed");
                    managerGroup.AddControl(screenName + ".OverviewPhantomLedTB");
                    managerGroup.AddControl(screenName + ".OverviewPhaseLed");
                    managerGroup.AddControl(screenName + ".OverviewPhaseLedTB");
                    managerGroup.AddControl(screenName + ".OverviewChannelShortName");
                    managerGroup.AddControl(screenName + ".OverviewChannelColor");
                    managerGroup.AddControl(screenName + ".OverviewFader");
                    managerGroup.AddControl(screenName + ".OverviewCompressorMeter");
                    managerGroup.AddControl(screenName + ".OverviewGateMeter");
                    managerGroup.AddControl(screenName + ".OverviewGateMeterIn");
                    managerGroup.AddControl(screenName + ".OverviewInsert1");
                    managerGroup.AddControl(screenName + ".OverviewInsert2");
                    managerGroup.AddControl(screenName + ".OverviewSolo");
                    managerGroup.AddControl(screenName + ".OverviewMute");
                    managerGroup.AddControl(screenName + ".OverviewBarVisibility");
                    managerGroup.AddControl(screenName + ".OverviewBarSelect");
                    managerGroup.AddControl(screenName + ".OverviewMeterExpanded");
                    managerGroup.AddControl(screenName + ".DSPDeallocated");
                    // Last control, at position 21, sitting at the same position as the
                    // PathSnapshotProtect slot or its blank.
                    managerGroup.AddControl(screenName + ".OverviewBarRecallProtect");
                }
            }

            // Built and filled in one expression with no local variable, since no later step adds
            // anything to it. Its ReadOnly 2, 0 arguments differ from the ReadOnlyConsole 0, 0 of
            // the OverviewBayFunctions group that holds the matching PathLink.Mode function.
            new ControlGroup(
                new PRIRORA.NetworkTypes.ControlGroupId("OverviewBay",
                PRIRORA.NetworkTypes.AssignerRegularity.ReadOnly, 2, 0))
                .AddControl("OverviewScreenControls.LinkMode");

            // Uses Locked with 0, 1, the same arguments as OverviewSurfaceFunctions, which
            // receives one AssignGuiBankToScreen function per bank.
            ControlGroup systemReadonlyGroup = new ControlGroup(
                new PRIRORA.NetworkTypes.ControlGroupId(
                    "OverviewSurface",
                    PRIRORA.NetworkTypes.AssignerRegularity.Locked,
                    0, 1));

            // Adds one control per bank to the single surface group, 53 in total, giving names
            // such as OverviewBank01.AssignGuiBankToScreen. The count must stay equal to the 53
            // entries added to OverviewSurfaceFunctions.
            for (int bankIndex = 1; bankIndex <= managerID; bankIndex++)
            {
                systemReadonlyGroup.AddControl("OverviewBank" + bankIndex.ToString("D2") + ".AssignGuiBankToScreen");
            }            
        }

        /// <summary>
        /// Builds one single-control group per bank and specifier for the bank's select switch.
        /// AllocateNode builds the matching function groups with the same loop and the same
        /// specifier arguments.
        /// </summary>
        private void IncreaseAssistant()
        {
            for (int bankIndex = 1; bankIndex <= managerID; bankIndex++)
            {
                // The bank suffix is part of both the group id and the control name. Bank 7 gives
                // group OverviewBank07.GlobalStripControls and control
                // OverviewBank07.GlobalStripControls.SelectSwitch.
                string bankName = "OverviewBank" + bankIndex.ToString("D2") + ".GlobalStripControls";
                foreach (var spec in GetControlGroupSpecifiers(PRIRORA.NetworkTypes.AssignerRegularity.Unique, 1, versionToken))
                {
                    ControlGroup managerGroup = new ControlGroup(spec.ToControlGroupId(bankName));

                    managerGroup.AddControl(bankName + ".SelectSwitch");
                }
            }
        }

        /// <summary>
        /// Creates one Locked 0, 0 group holding the root view-selection and paging controls.
        /// </summary>
        private void InsertBookmark()
        {

            // Uses the constructor that takes name, regularity and two numbers directly, instead
            // of building a ControlGroupId first.
            ControlGroup readOnlyControlGroup = new ControlGroup(
                "OverviewRootControlGroup",
                PRIRORA.NetworkTypes.AssignerRegularity.Locked,
                0, 0);

            // Five view-selection controls come first, followed by a Paging, PagingMin, PagingMax
            // triple for each of the same five views in the same order: 20 in total, the same
            // count and order as OverviewRootFunctionGroup in ConnectEmulator.
            readOnlyControlGroup.AddControl("OverviewRootButtons.OverviewViewNoPaddingSelectedControl");
            readOnlyControlGroup.AddControl("OverviewRootButtons.InputViewSelectedControl");
            readOnlyControlGroup.AddControl("OverviewRootButtons.OutputViewSelectedControl");
            readOnlyControlGroup.AddControl("OverviewRootButtons.TileViewSelectedControl");
            readOnlyControlGroup.AddControl("OverviewRootButtons.RemoteTileViewSelectedControl");
            readOnlyControlGroup.AddControl("OverviewRootButtons.OverviewNoPaddingPaging");
            readOnlyControlGroup.AddControl("OverviewRootButtons.OverviewNoPaddingPagingMin");
            readOnlyControlGroup.AddControl("OverviewRootButtons.OverviewNoPaddingPagingMax");
            readOnlyControlGroup.AddControl("OverviewRootButtons.InputPaging");
            readOnlyControlGroup.AddControl("OverviewRootButtons.InputPagingMin");
            readOnlyControlGroup.AddControl("OverviewRootButtons.InputPagingMax");
            readOnlyControlGroup.AddControl("OverviewRootButtons.OutputPaging");
            readOnlyControlGroup.AddControl("OverviewRootButtons.OutputPagingMin");
            readOnlyControlGroup.AddControl("OverviewRootButtons.OutputPagingMax");
            readOnlyControlGroup.AddControl("OverviewRootButtons.TilePaging");
            readOnlyControlGroup.AddControl("OverviewRootButtons.TilePagingMin");
            readOnlyControlGroup.AddControl("OverviewRootButtons.TilePagingMax");
            readOnlyControlGroup.AddControl("OverviewRootButtons.RemoteTilePaging");
            readOnlyControlGroup.AddControl("OverviewRootButtons.RemoteTilePagingMin");
            readOnlyControlGroup.AddControl("OverviewRootButtons.RemoteTilePagingMax");
        }

        /// <summary>
        /// Creates the external-window group and the zoom group. FreeEmulator mirrors both of them.
        /// </summary>
        private void CheckEmulator()
        {
            // ReadOnlyConsole, matching the regularity of ExternalWindowInfoFunctionGroup, whose
            // single SelectOverview function pairs with this single control.
            ControlGroup readonlyEmulatorGroup = new ControlGroup(
                "ExternalWindowInfoControlGroup",
                PRIRORA.NetworkTypes.AssignerRegularity.ReadOnlyConsole,
                0, 0);

            readonlyEmulatorGroup.AddControl("ExternalWindowSelectOverview");

            ControlGroup systemReadonlyGroup = new ControlGroup(
                "OverviewZoomControlGroup",
                PRIRORA.NetworkTypes.AssignerRegularity.Locked,
                0, 0);

            // The zoom mode control is followed by seven output-type buttons: eight entries, in
            // the same order as the eight functions in OverviewZoomFunctionGroup.
            systemReadonlyGroup.AddControl("ZoomModeControl");
            systemReadonlyGroup.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputAll");
            systemReadonlyGroup.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerAux");
            systemReadonlyGroup.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerMaster");
            systemReadonlyGroup.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerStem");
            systemReadonlyGroup.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerVca");
            systemReadonlyGroup.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerMatrixChan");
            systemReadonlyGroup.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerSoloChan");                          
        }

        #region Function Groups
        /// <summary>
        /// Calls the four function-side helpers in the same order as their control-side
        /// counterparts in BuildControlGroups.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            UncheckSolution();
            AllocateNode();
            ConnectEmulator();
            FreeEmulator();
        }

        /// <summary>
        /// Builds a blank function group, one OverviewFunctions group per path-regularity specifier
        /// with 21 slots each, the bay link-mode group and the surface group with one
        /// AssignGuiBankToScreen per bank.
        /// </summary>
        private void UncheckSolution()
        {
            // Fixed contents for every regularity: 16 NoFunctionId entries followed by five
            // labelled entries, 21 in total.
            FunctionGroup blankOverviewFunctions = new FunctionGroup("BlankOverviewFunctions", PRIRORA.NetworkTypes.AssignerRegularity.ReadOnlyConsole, 0, 0);
            
            for (var i = 0; i < 16; i++) blankOverviewFunctions.AddFunction(NoFunctionId);

            blankOverviewFunctions.AddFunction(LedOffId);               // Single/Dual Led
            blankOverviewFunctions.AddFunction(NoFunctionId);           // Meter
            blankOverviewFunctions.AddFunction(LedOffId);               // Phantom
            blankOverviewFunctions.AddFunction(LedOffId);               // Phase
            blankOverviewFunctions.AddFunction(NoFunctionId);           // Short name

            // Flattens the specifiers of every path regularity into one sequence. Unlike the
            // per-bank groups, these groups are keyed by regularity, not by bank.
            foreach (var spec in PathRegularityConfig.AllPathRegularities
                .SelectMany(pathRegularity => GetFunctionGroupSpecifiers(pathRegularity)))
            {
                // Every group gets the name OverviewFunctions. The specifier is what tells apart
                // the groups made from different specifiers.
                FunctionGroup appearanceGroup = new FunctionGroup(spec.ToFunctionGroupId("OverviewFunctions"));
                // Regularity drives every capability check below. Regularity and regular are also
                // passed into the function ids built for solo-in-place.
                PRIRORA.NetworkTypes.AssignerRegularity regularity = spec.Regularity;
                int regular = spec.Regular;

                // The led slot is a constant indicator, not a live function: on for regularities
                // with double input, off for all others.
                appearanceGroup.AddFunction(
                    PathRegularityConfig.HasDoubleInput(regularity) ? LedOnId : LedOffId);    // Single/Dual Led

                // Every branch below adds the same number of entries (1, 2, 2, 3, 2, 1, 1, 1),
                // padding with NoFunctionId where a capability is missing. This keeps the group at
                // 21 slots whatever the regularity.
                if (PathRegularityConfig.HasMeter(regularity, true))
                {
                    appearanceGroup.AddFunction(
                        "Meter",
                        functionLocation:PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);         // Meter
                }
                else appearanceGroup.AddFunction(NoFunctionId);                                              // Meter
                
                // Standard input is tested before double input, so a regularity that has both gets
                // one PhantomPower plus a blank, not the indexed pair.
                if (PathRegularityConfig.HasStandardInput(regularity))     // Standard mic inputs have this
                {
                    appearanceGroup.AddFunction("PhantomPower", functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);     // Phantom
                    appearanceGroup.AddFunction(NoFunctionId);                                          // Phantom
                }
                else if (PathRegularityConfig.HasDoubleInput(regularity))
                {
                    // The fourth positional argument, 1 and then 2, gives the two entries of a
                    // double input. The two nulls leave the middle parameters unset, and the
                    // layout stays at two slots, the same as the single-input branch.
                    appearanceGroup.AddFunction("PhantomPower", null, null, 1, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);     // Phantom
                    appearanceGroup.AddFunction("PhantomPower", null, null, 2, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);     // Phantom
                }
                else
                {
                    appearanceGroup.AddFunction(NoFunctionId);                                          // Phantom
                    appearanceGroup.AddFunction(NoFunctionId);                                          // Phantom
                }

                // Phase follows the phantom pattern: indexed pair for double input, one function
                // plus a blank otherwise, and two blanks without polarity invert.
                if (PathRegularityConfig.HasPolarityInvert(regularity))
                {
                    if (PathRegularityConfig.HasDoubleInput(regularity))
                    {
                        appearanceGroup.AddFunction("InputPolarity", null, null, 1, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);                 // Phase
                        appearanceGroup.AddFunction("InputPolarity", null, null, 2, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);                  // Phase
                    }
                    else
                    {
                        appearanceGroup.AddFunction("InputPolarity", functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);                   // Phase
                        appearanceGroup.AddFunction(NoFunctionId);          // Phase
                    }
                }
                else
                {
                    appearanceGroup.AddFunction(NoFunctionId);          // Phase
                    appearanceGroup.AddFunction(NoFunctionId);          // Phase
                }

                // These three slots are added for every regularity, with no capability check.
                appearanceGroup.AddFunction("PathLabel", functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);                  // Short name
                appearanceGroup.AddFunction("PathColourLed", functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);               // Colour led
                appearanceGroup.AddFunction("FaderGain", functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);                    // Fader Gain

                // Three slots, in the control order of compressor meter, gate meter and gate meter
                // in, or three blanks.
                if (PathRegularityConfig.HasDynamics(regularity))
                {
                    appearanceGroup.AddFunction("CompMeter", functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);
                    appearanceGroup.AddFunction("GateStatusMeter", functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);
                    appearanceGroup.AddFunction("GateIn", functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);
                }
                else
                {
                    appearanceGroup.AddFunction(NoFunctionId);                                          // Comp Meter
                    appearanceGroup.AddFunction(NoFunctionId);                                          // Gate Status (out)
                    appearanceGroup.AddFunction(NoFunctionId);                                          // Gate In
                }

                // Both inserts are present or neither is. There is no single-insert case.
                if (PathRegularityConfig.HasTwoInserts(regularity))
                {
                    appearanceGroup.AddFunction("InsertInA", functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);
                    appearanceGroup.AddFunction("InsertInB", functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);
                }
                else
                {
                    appearanceGroup.AddFunction(NoFunctionId);      // Insert 1 
                    appearanceGroup.AddFunction(NoFunctionId);      // Insert 2
                }

                if (PathRegularityConfig.HasSolo(regularity))
                {
                    // With solo in place, the slot does not get the plain Solo id. It gets the id
                    // of the adaptor's combined function, built from Solo, PressHold.SIP, a
                    // CombinedSoloSIP id and a console-wide SoloInPlaceEnable id.
                    if (PathRegularityConfig.HasSoloInPlace(regularity))
                    {
                        appearanceGroup.AddFunction(new PRIRORA.AssignerLib.Adaptors.TwoToOneSwitch(
                            new PRIRORA.NetworkTypes.NetworkFunctionId("Solo", regularity, regular, functionLocation:PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath),
                            new PRIRORA.NetworkTypes.NetworkFunctionId("PressHold.SIP", regularity, regular, functionLocation:PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath),
                            new PRIRORA.NetworkTypes.FunctionId("CombinedSoloSIP", regularity, regular),
                            new PRIRORA.NetworkTypes.NetworkFunctionId("SoloInPlaceEnable", PRIRORA.NetworkTypes.AssignerRegularity.ReadOnlyConsole, 0, 0, functionLocation:PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath)).CombinedSwitchFunction.Id);                   // Solo
                    }
                    else appearanceGroup.AddFunction("Solo", functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);
                }
                else appearanceGroup.AddFunction(NoFunctionId);

                // Mute is added for every regularity, with no capability check.
                appearanceGroup.AddFunction("FaderMute", functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);                     // Mute
                // Bar visibility is a constant on indicator for every regularity.
                appearanceGroup.AddFunction(LedOnId);                                               // Bar visibility
                // Uses the System location, unlike the InputPath location of the other live slots.
                appearanceGroup.AddFunction("IsMasterSelectedPath",
                    functionLocation:PRIRORA.NetworkTypes.AssignerFunctionLocation.System);          // Bar select
                // Takes an explicit ReadOnlyConsole 0, 0 regularity and the WindowEnvironment
                // location, unlike the other slots in this group, which pass no regularity.
                appearanceGroup.AddFunction("OverviewMeterExpanded", PRIRORA.NetworkTypes.AssignerRegularity.ReadOnlyConsole, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.WindowEnvironment);
                if (PathRegularityConfig.HasDspInterop(regularity))
                {
                    appearanceGroup.AddFunction("DSPDeallocated", functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath);         // DSP deallocated
                }
                else appearanceGroup.AddFunction(NoFunctionId);                                     // DSP deallocated
                
                // Position 21, lining up with the OverviewBarRecallProtect control.
                if (PathRegularityConfig.HasSnapshotProtect(regularity))
                {
                    appearanceGroup.AddFunction("PathSnapshotProtect", functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.InputPath); 
                }
                else appearanceGroup.AddFunction(NoFunctionId);                                     // PRM
            }
            
            // One PathLink.Mode function, at System location, for the OverviewBay control group's
            // LinkMode control.
            FunctionGroup overviewFunctionGroup = new FunctionGroup(
                new PRIRORA.NetworkTypes.FunctionGroupId("OverviewBayFunctions", PRIRORA.NetworkTypes.AssignerRegularity.ReadOnlyConsole, 0, 0));
            overviewFunctionGroup.AddFunction("PathLink.Mode",
                    functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);

            // Locked with 0, 1, the same arguments as the OverviewSurface control group.
            FunctionGroup systemFunctionGroup = new FunctionGroup(
                new PRIRORA.NetworkTypes.FunctionGroupId(
                    "OverviewSurfaceFunctions",
                    PRIRORA.NetworkTypes.AssignerRegularity.Locked,
                    0, 1));

            // Adds the same AssignGuiBankToScreen function once per bank, 53 entries with no bank
            // index in the name. Each entry's position, not its name, lines up with that bank's
            // control in OverviewSurface.
            for (int bankIndex = 1; bankIndex <= managerID; bankIndex++)
            {
                systemFunctionGroup.AddFunction("AssignGuiBankToScreen", functionLocation:PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            }
        }

        /// <summary>
        /// Function-side counterpart of IncreaseAssistant. It uses the same loop and specifier
        /// arguments, so both sides give each bank the same number of groups.
        /// </summary>
        private void AllocateNode()
        {
            for (var bankIndex = 1; bankIndex <= managerID; bankIndex++)
            {
                var bankName = "OverviewBank" + bankIndex.ToString("D2");
                foreach (var spec in GetFunctionGroupSpecifiers(PRIRORA.NetworkTypes.AssignerRegularity.Unique, 1, versionToken))
                {
                    // The group id uses the suffix GlobalStripFunctions, while the control side
                    // uses GlobalStripControls.
                    var managerFunctions = new FunctionGroup(spec.ToFunctionGroupId(bankName + ".GlobalStripFunctions"));
                    // The function name has no GlobalStripFunctions part: bank 7 gives
                    // OverviewBank07.SelectSwitch, at Global location.
                    managerFunctions.AddFunction(bankName + ".SelectSwitch", functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.Global);
                }
            }
        }

        /// <summary>
        /// Twenty Locked 0, 0 System functions, in the same order as the 20 root controls in
        /// InsertBookmark.
        /// </summary>
        private void ConnectEmulator()
        {
            FunctionGroup readOnlyFunctionGroup = new FunctionGroup(
                "OverviewRootFunctionGroup",
                PRIRORA.NetworkTypes.AssignerRegularity.Locked,
                0, 0);

            // View selections come first: no-padding, input, output, tile, then remote tile.
            readOnlyFunctionGroup.AddFunction("SelectedOverviewViewNoPadding", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("SelectOverviewInputView", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("SelectOverviewOutputView", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("SelectOverviewTileView", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("SelectOverviewRemoteTileView", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            // Each view's paging function is followed by its .Min and .Max functions, lining up
            // with the Paging, PagingMin and PagingMax controls.
            readOnlyFunctionGroup.AddFunction("PagingOverviewNoPadding", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("PagingOverviewNoPadding.Min", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("PagingOverviewNoPadding.Max", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("PagingOverviewInputs", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("PagingOverviewInputs.Min", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("PagingOverviewInputs.Max", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("PagingOverviewOutputs", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("PagingOverviewOutputs.Min", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("PagingOverviewOutputs.Max", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("PagingOverviewTiles", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("PagingOverviewTiles.Min", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("PagingOverviewTiles.Max", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("PagingOverviewRemoteTiles", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("PagingOverviewRemoteTiles.Min", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            readOnlyFunctionGroup.AddFunction("PagingOverviewRemoteTiles.Max", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
        }

        /// <summary>
        /// Function-side counterpart of CheckEmulator: one window function and eight zoom
        /// functions.
        /// </summary>
        private void FreeEmulator()
        {
            FunctionGroup readOnlyFunctionGroup = new FunctionGroup(
                "ExternalWindowInfoFunctionGroup",
                PRIRORA.NetworkTypes.AssignerRegularity.ReadOnlyConsole,
                0, 0);

            // Single entry, at System location, lining up with the ExternalWindowSelectOverview
            // control.
            readOnlyFunctionGroup.AddFunction("SelectOverview", PRIRORA.NetworkTypes.AssignerRegularity.ReadOnlyConsole, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);

            FunctionGroup systemReadOnlyFunctionGroup = new FunctionGroup(
                "OverviewZoomFunctionGroup",
                PRIRORA.NetworkTypes.AssignerRegularity.Locked,
                0, 0);

            // Zoom mode uses System location, while the seven display-output functions below use
            // WindowEnvironment.
            systemReadOnlyFunctionGroup.AddFunction("OverviewZoomModeFunction", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.System);
            // The seven display-output functions follow the same order as the
            // OverviewZoomOutputTypeButtons controls.
            systemReadOnlyFunctionGroup.AddFunction("DisplayOutputAll", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.WindowEnvironment);
            systemReadOnlyFunctionGroup.AddFunction("DisplayOutputPerAux", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.WindowEnvironment);
            systemReadOnlyFunctionGroup.AddFunction("DisplayOutputPerMaster", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.WindowEnvironment);
            systemReadOnlyFunctionGroup.AddFunction("DisplayOutputPerStem", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.WindowEnvironment);
            systemReadOnlyFunctionGroup.AddFunction("DisplayOutputPerVca", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.WindowEnvironment);
            systemReadOnlyFunctionGroup.AddFunction("DisplayOutputPerMatrixChan", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.WindowEnvironment);
            systemReadOnlyFunctionGroup.AddFunction("DisplayOutputPerSoloChan", PRIRORA.NetworkTypes.AssignerRegularity.Locked, 0, 0, functionLocation: PRIRORA.NetworkTypes.AssignerFunctionLocation.WindowEnvironment);
        }

        #endregion
    }
}
