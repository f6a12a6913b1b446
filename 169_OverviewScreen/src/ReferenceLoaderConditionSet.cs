/*
 * Builds the assigner groups for an overview screen of 41 banks named OverviewBank01 to
 * OverviewBank41, using the base GroupBuilder's two build steps. BuildControlGroups registers each
 * bank's 21 overview controls, a bay group and a surface group, and each bank's SelectSwitch.
 * BuildFunctionGroups registers the function lists for the same layouts. Each function list has
 * the same length and slot order as its control group. Every conditional branch pads with
 * NoFunctionId, so the slot count never changes with the path's features.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;

namespace OverviewScreen
{
    internal class ReferenceLoaderConditionSet : GroupBuilder
    {
        /// <summary>
        /// Number of overview banks; every loop here runs from 1 to this value (or adds this many
        /// entries), so the control and function sides stay the same size.
        /// </summary>
        private const int queryToken = 41;
        /// <summary>
        /// Passed as the same argument to every GetControlGroupSpecifiers and
        /// GetFunctionGroupSpecifiers call here, so the control and function specifiers come from
        /// identical inputs.
        /// </summary>
        private const int windowHandle = 12;

        public ReferenceLoaderConditionSet()
        {
        }

        #region GroupBuilder Members

        /// <summary>
        /// Adds the per-bank overview controls with the global bay and surface groups, then the
        /// per-bank select switch groups.
        /// </summary>
        protected override void BuildControlGroups()
        {
            DisconnectOptions();
            UncheckEmulator();
        }

        protected override void BuildFunctionGroups()
        {
            AllocateRegistry();
            SelectBookmark();
        }
        #endregion GroupBuilder Members

        #region private methods

        private void DisconnectOptions()
        {
            // Control groups for data from Pathctrler

            for (var index = 1; index <= queryToken; index++)
            {
                // "D2" zero-pads the index, so 1 gives "OverviewBank01" and 41 gives
                // "OverviewBank41"; the same naming is rebuilt in every loop and must stay
                // identical.
                var controlBank = "OverviewBank" + index.ToString("D2");

                // Each specifier yields one control group per bank, whose id is built from the
                // bank name.
                foreach (var specifier in GetControlGroupSpecifiers(AssignerRegularity.PRIRORA4000, 1, windowHandle, 0, null))
                {
                    var cg = new ControlGroup(specifier.ToControlGroupId(controlBank), AssignerControlLocation.Primary);
                    // These 21 controls are in the order of the slots that AllocateRegistry fills,
                    // starting with DualLeds at slot 1 and ending with BarRecallProtect at slot
                    // 21.
                    cg.AddControl(controlBank + ".OverviewDualLeds");
                    cg.AddControl(controlBank + ".OverviewSignalMeter");
                    cg.AddControl(controlBank + ".OverviewPhantomLed");
                    cg.AddControl(controlBank + ".OverviewPhantomLedTB");
                    cg.AddControl(controlBank + ".OverviewPhaseLed");
                    cg.AddControl(controlBank + ".OverviewPhaseLedTB");
                    cg.AddControl(controlBank + ".OverviewChannelShortName");
                    cg.AddControl(controlBank + ".OverviewChannelColor");
                    cg.AddControl(controlBank + ".OverviewFader");
                    cg.AddControl(controlBank + ".OverviewCompressorMeter");
                    cg.AddControl(controlBank + ".OverviewGateMeter");
                    cg.AddControl(controlBank + ".OverviewGateMeterIn");
                    cg.AddControl(controlBank + ".OverviewInsert1");
                    cg.AddControl(controlBank + ".OverviewInsert2");
                    cg.AddControl(controlBank + ".OverviewSolo");
                    cg.AddControl(controlBank + ".OverviewMute");
                    cg.AddControl(controlBank + ".OverviewBarVisibility");
                    cg.AddControl(controlBank + ".OverviewBarSelect");
                    cg.AddControl(controlBank + ".OverviewMeterExpanded");
                    cg.AddControl(controlBank + ".DSPDeallocated");
                    cg.AddControl(controlBank + ".OverviewBarRecallProtect");
                }
            }

            // Control group for main window to watch the configuration
            var mainCg = new ControlGroup(new ControlGroupId("OverviewBay", AssignerRegularity.GlobalControl, 2, 0), AssignerControlLocation.Primary);
            // LinkMode comes first, followed by one group-name control per bank, 42 controls in
            // all; OverviewBayFunctions lists PathLink.Mode and then the 41 bank names in the same
            // order.
            mainCg.AddControl("OverviewScreenControls.LinkMode");
            for (int bank = 1; bank <= queryToken; bank++)
            {
                mainCg.AddControl("OverviewBank" + bank.ToString("D2") + ".OverviewGroupName");
            }

            // Control group to request screen availability
            var assignCg = new ControlGroup(new ControlGroupId("OverviewSurface", AssignerRegularity.GlobalProgramming, 0, 1), AssignerControlLocation.Primary);
            for (int bank = 1; bank <= queryToken; bank++)
            {
                // One control per bank, 41 in all, matching the 41 entries of
                // OverviewSurfaceFunctions.
                assignCg.AddControl("OverviewBank" + bank.ToString("D2") + ".AssignGuiBankToScreen");
            }
        }

        private void UncheckEmulator()
        {
            // Control groups for data from Pathctrler

            for (var index = 1; index <= queryToken; index++)
            {
                var controlBank = "OverviewBank" + index.ToString("D2");
                // Controls live under "GlobalStripControls", while the matching functions in
                // SelectBookmark use "GlobalStripFunctions".
                var bankNamespace = controlBank + ".GlobalStripControls";
                foreach (var specifier in GetControlGroupSpecifiers(AssignerRegularity.PRIRORA4000, 1, windowHandle, 0, null))
                {
                    var cg = new ControlGroup(specifier.ToControlGroupId(bankNamespace), AssignerControlLocation.Primary);
                    cg.AddControl(bankNamespace + ".SelectSwitch");
                }
            }
        }

        /// <summary>
        /// Builds three kinds of function list. The first is a blank list for an unassigned
        /// location. The second is one OverviewFunctions list per path regularity specifier. The
        /// third is the bay and surface lists that mirror the global control groups.
        /// </summary>
        private void AllocateRegistry()
        {
            // Blank functions used if there is nothing assigned to the registry location
            var blankFunctions = new FunctionGroup("BlankOverviewFunctions", AssignerRegularity.LocalSettings, 0, 0);
            // The first 16 slots are empty, and the five entries after them fill slots 17 to 21.
            // That makes 21 entries, one per overview control. Slots 17, 19 and 20 become LedOff
            // rather than NoFunction.
            for (int index = 0; index < 16; index++)
            {
                blankFunctions.AddFunction(NoFunctionId);
            }
            blankFunctions.AddFunction(LedOffId);
            blankFunctions.AddFunction(NoFunctionId);
            blankFunctions.AddFunction(LedOffId);
            blankFunctions.AddFunction(LedOffId);
            blankFunctions.AddFunction(NoFunctionId);

            // SelectMany flattens the specifiers of every path regularity into one sequence, so
            // each specifier gets its own OverviewFunctions group.
            foreach (var specifier in PathRegularityConfig.AllPathRegularities.SelectMany(pathRegularity => GetFunctionGroupSpecifiers(pathRegularity)))
            {
                var functionGroup = new FunctionGroup(specifier.ToFunctionGroupId("OverviewFunctions"));
                var regularity = specifier.Regularity;
                var regular = specifier.Regular;

                // Slot 1 (DualLeds) is on only for double-input paths.
                functionGroup.AddFunction(PathRegularityConfig.HasDoubleInput(regularity) ? LedOnId : LedOffId );

                //  - SIGNAL_METER
                if (PathRegularityConfig.IsAudioPath(regularity))
                {
                    functionGroup.AddFunction("Meter", locationFlags: AssignerFunctionLocation.Bank);
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                }

                //  Phantom power
                if (PathRegularityConfig.HasStandardInput(regularity))
                {
                    functionGroup.AddFunction("PhantomPower", locationFlags: AssignerFunctionLocation.Bank);
                    functionGroup.AddFunction(NoFunctionId);
                }
                else if (PathRegularityConfig.HasDoubleInput(regularity))
                {
                    functionGroup.AddFunction("PhantomPower", index: 1, locationFlags: AssignerFunctionLocation.Bank);
                    functionGroup.AddFunction("PhantomPower", index: 2, locationFlags: AssignerFunctionLocation.Bank);
                }
                else
                {
                    functionGroup.AddFunction( NoFunctionId);
                    functionGroup.AddFunction( NoFunctionId);
                }

                //  Polarity invert
                if (PathRegularityConfig.HasPolarityInvert(regularity))
                {
                    if (PathRegularityConfig.HasDoubleInput(regularity))
                    {
                        functionGroup.AddFunction("InputPolarity", index: 1, locationFlags: AssignerFunctionLocation.Bank);
                        functionGroup.AddFunction("InputPolarity", index: 2, locationFlags: AssignerFunctionLocation.Bank);
                    }
                    else
                    {
                        functionGroup.AddFunction("InputPolarity", locationFlags: AssignerFunctionLocation.Bank);
                        functionGroup.AddFunction(NoFunctionId);
                    }
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                    functionGroup.AddFunction(NoFunctionId);
                }




                // Label, colour and fader are added for every path and take slots 7 to 9.
                functionGroup.AddFunction("PathLabel", locationFlags: AssignerFunctionLocation.Bank);
                functionGroup.AddFunction("PathColourLed", locationFlags: AssignerFunctionLocation.Bank);
                functionGroup.AddFunction("FaderGain", locationFlags: AssignerFunctionLocation.Bank);

                // Dynamics fill slots 10 to 12 (compressor meter, gate status and gate in), or
                // three blanks if the path has no dynamics.
                if (PathRegularityConfig.HasDynamics(regularity))
                {
                    functionGroup.AddFunction("CompMeter", locationFlags: AssignerFunctionLocation.Bank);
                    functionGroup.AddFunction("GateStatusMeter", locationFlags: AssignerFunctionLocation.Bank);
                    functionGroup.AddFunction("GateIn", locationFlags: AssignerFunctionLocation.Bank);
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                    functionGroup.AddFunction(NoFunctionId);
                    functionGroup.AddFunction(NoFunctionId);
                }
                // Slots 13 and 14 hold the two inserts, or two blanks.
                if (PathRegularityConfig.HasTwoInserts(regularity))
                {
                    functionGroup.AddFunction("InsertInA", locationFlags: AssignerFunctionLocation.Bank);
                    functionGroup.AddFunction("InsertInB", locationFlags: AssignerFunctionLocation.Bank);
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                    functionGroup.AddFunction(NoFunctionId);
                }

                if (PathRegularityConfig.HasSolo(regularity))
                {
                    // Slot 15 holds a path with solo-in-place. It gets the Id of a
                    // TwoToOneSwitch's combined function, named CombinedSoloSIP, instead of plain
                    // Solo. The switch is built from Solo, PressHold.SIP and the LocalSettings
                    // SoloInPlaceEnable function.
                    if (PathRegularityConfig.HasSoloInPlace(regularity))
                    {
                        functionGroup.AddFunction(new TwoToOneSwitch(new NetworkFunctionId("Solo", regularity, regular, 0, AssignerFunctionLocation.Bank), new NetworkFunctionId("PressHold.SIP", regularity, regular, 0, AssignerFunctionLocation.Bank), new FunctionId("CombinedSoloSIP", regularity, regular, 0), new NetworkFunctionId("SoloInPlaceEnable", AssignerRegularity.LocalSettings, 0, 0, AssignerFunctionLocation.Bank)).CombinedSwitchFunction.Id);
                    }
                    else
                    {
                        functionGroup.AddFunction("Solo", locationFlags: AssignerFunctionLocation.Bank);
                    }
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                }
                // Mute is added for every path and takes slot 16.
                functionGroup.AddFunction("FaderMute", locationFlags: AssignerFunctionLocation.Bank);

                // Slot 17 (BarVisibility) is fixed on for assigned paths; the blank list has
                // LedOff at this slot.
                functionGroup.AddFunction(LedOnId);

                // Slot 18 feeds BarSelect and uses Flash location, unlike the Bank-located
                // functions around it.
                functionGroup.AddFunction("IsMasterSelectedPath", locationFlags: AssignerFunctionLocation.Flash);

                // Slot 19 refers to one LocalSettings function (0, 0) at Global location, so every
                // path's list points at the same function.
                functionGroup.AddFunction("OverviewMeterExpanded", AssignerRegularity.LocalSettings, 0, 0, AssignerFunctionLocation.Global);

                // Slot 20 (DSPDeallocated) applies only to audio paths; others get a blank.
                if (PathRegularityConfig.IsAudioPath(regularity))
                {
                    functionGroup.AddFunction("DSPDeallocated", locationFlags: AssignerFunctionLocation.Bank);
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                }

                // Slot 21 (BarRecallProtect) gets PathSnapshotProtect when the path supports it.
                if (PathRegularityConfig.HasSnapshotProtect(regularity))
                {
                    functionGroup.AddFunction("PathSnapshotProtect", locationFlags: AssignerFunctionLocation.Bank);
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                }

            }

            // second group is the variables from the configuration; bank names
            var bankNames = new FunctionGroup(new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.LocalSettings, 0, 0));
            // PathLink.Mode comes first to line up with the LinkMode control at the head of the
            // OverviewBay group.
            bankNames.AddFunction("PathLink.Mode", locationFlags: AssignerFunctionLocation.Flash);

            for (int bank = 1; bank <= queryToken; bank++)
            {
                // The bank number goes in as the last argument under BankSettings, so bank 3
                // refers to the BankSettings BankName with argument 3, matching
                // OverviewBank03.OverviewGroupName.
                bankNames.AddFunction("OverviewNoPadding.BankName", AssignerRegularity.BankSettings, 0, bank);
            }

            // functions to enable in the third layer, for each surface separately
            var screenFunctions = new FunctionGroup(new FunctionGroupId("OverviewSurfaceFunctions", AssignerRegularity.GlobalProgramming, 0, 1));
            // Adds 41 entries with the same function name, one for each AssignGuiBankToScreen
            // control in the OverviewSurface group.
            for (int index = 1; index <= queryToken; index++)
            {
                screenFunctions.AddFunction("AssignGuiBankToScreen", locationFlags: AssignerFunctionLocation.Flash);
            }
        }

        /// <summary>
        /// Mirrors UncheckEmulator. It creates one single-function group per bank specifier,
        /// holding the bank's SelectSwitch for the bank's one SelectSwitch control.
        /// </summary>
        private void SelectBookmark()
        {
            for (var index = 1; index <= queryToken; index++)
            {
                var bank = "OverviewBank" + index.ToString("D2");

                // Uses the same arguments as the control-side specifier call, so each function
                // group has a control group built from the same inputs.
                foreach (var specifier in GetFunctionGroupSpecifiers(AssignerRegularity.PRIRORA4000, 1, windowHandle, 0, null))
                {
                    var simpleFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId(bank + ".GlobalStripFunctions"));
                    simpleFunctionGroup.AddFunction(bank + ".SelectSwitch");
                }
            }
        }

        #endregion
    };
}
