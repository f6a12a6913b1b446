/*
 * Builds the overview screen's assignment layout as control groups, which name on-screen controls,
 * and function groups, which list the functions that drive them. Each override runs a bank part
 * and then a strip part. The bank part repeats one 21-control list for each of 41 bank screens and
 * each Wide specifier. One function group per path-regularity specifier lists functions in that
 * same 21-slot order, and NoFunctionId or LED constants fill the slots for features a path lacks.
 * A blank group fills the same 21 slots with placeholders, and a bay pair lines up a link-mode
 * entry with one name entry per bank.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using static PRIRORA.AssignerGroups.GroupBuilder;
using static PRIRORA.NetworkTypes.AssignerRegularity;

namespace OverviewScreen
{
    internal class ConditionLayoutActivityService : GroupBuilder
    {
        /// <summary>
        /// Number of bank screens, OverviewBank01 through OverviewBank41; every per-bank loop and
        /// both bay groups run from 1 to this value inclusive.
        /// </summary>
        private const int   bankCount = 41;
        /// <summary>
        /// Passed as the third argument to every GetControlGroupSpecifiers and
        /// GetFunctionGroupSpecifiers call, so bank and strip groups are built from specifier calls
        /// with identical arguments.
        /// </summary>
        private const int   specifierCount = 12;

        public ConditionLayoutActivityService()
        {
        }

        protected override void BuildControlGroups()
        {
            // Bank groups are built before strip groups; both use the same bank numbering and
            // specifier arguments.
            BuildBankControlGroups();
            BuildStripControlGroups();
        }

        protected override void BuildFunctionGroups()
        {
            // The overview function groups come first, then the per-bank strip functions that pair
            // with the strip control groups.
            BuildOverviewFunctionGroups();
            BuildStripFunctionGroups();
        }

        private void BuildBankControlGroups()
        {
            for (int bank = 1; bank <= bankCount; bank++)
            {
                // D2 pads to two digits, so bank 7 gives OverviewBank07 and bank 41 gives
                // OverviewBank41; the strip loops format the name the same way, so the names line
                // up across methods.
                string bankScreen = $"OverviewBank{bank:D2}";

                foreach (var specifier in GetControlGroupSpecifiers(Wide, 1, specifierCount, 0, null))
                {
                    // One control group per bank and specifier, with its id made from the
                    // specifier and the bank screen name.
                    var controlGroup = new ControlGroup(specifier.ToControlGroupId(bankScreen), AssignerControlLocation.Screen);

                    // The 21 controls below are added in a fixed order that OverviewFunctions and
                    // BlankOverviewFunctions follow entry for entry, so adding, removing or
                    // reordering a control here needs the same change in
                    // BuildOverviewFunctionGroups.
                    controlGroup.AddControl($"{bankScreen}.OverviewDualLeds");
                    controlGroup.AddControl($"{bankScreen}.OverviewSignalMeter");
                    controlGroup.AddControl($"{bankScreen}.OverviewPhantomLed");
                    controlGroup.AddControl($"{bankScreen}.OverviewPhantomLedTB");
                    controlGroup.AddControl($"{bankScreen}.OverviewPhaseLed");
                    controlGroup.AddControl($"{bankScreen}.OverviewPhaseLedTB");
                    controlGroup.AddControl($"{bankScreen}.OverviewChannelShortName");
                    controlGroup.AddControl($"{bankScreen}.OverviewChannelColor");
                    controlGroup.AddControl($"{bankScreen}.OverviewFader");
                    controlGroup.AddControl($"{bankScreen}.OverviewCompressorMeter");
                    controlGroup.AddControl($"{bankScreen}.OverviewGateMeter");
                    controlGroup.AddControl($"{bankScreen}.OverviewGateMeterIn");
                    controlGroup.AddControl($"{bankScreen}.OverviewInsert1");
                    controlGroup.AddControl($"{bankScreen}.OverviewInsert2");
                    controlGroup.AddControl($"{bankScreen}.OverviewSolo");
                    controlGroup.AddControl($"{bankScreen}.OverviewMute");
                    controlGroup.AddControl($"{bankScreen}.OverviewBarVisibility");
                    controlGroup.AddControl($"{bankScreen}.OverviewBarSelect");
                    controlGroup.AddControl($"{bankScreen}.OverviewMeterExpanded");
                    controlGroup.AddControl($"{bankScreen}.DSPDeallocated");
                    controlGroup.AddControl($"{bankScreen}.OverviewBarRecallProtect");
                }
            }

            // A single bay group holds the link-mode control first and then one group-name control
            // per bank in bank order, 42 entries in all, matching the order of
            // OverviewBayFunctions.
            var bayControlGroup = new ControlGroup(new ControlGroupId("OverviewBay", Bay, 2, 0), AssignerControlLocation.Screen);
            bayControlGroup.AddControl("OverviewScreenControls.LinkMode");

            for (var bank = 1; bank <= bankCount; bank++)
            {
                bayControlGroup.AddControl($"OverviewBank{bank:D2}.OverviewGroupName");
            }
        }

        private void BuildStripControlGroups()
        {
            for (var bank = 1; bank <= bankCount; bank++)
            {
                // Strip controls live under a GlobalStripControls child of each bank screen, for
                // example OverviewBank03.GlobalStripControls.SelectSwitch.
                var bankControlStrip = $"OverviewBank{bank:D2}.GlobalStripControls";

                foreach (var specifier in GetControlGroupSpecifiers(Wide, 1, specifierCount, 0, null))
                {
                    var controlGroup = new ControlGroup(specifier.ToControlGroupId(bankControlStrip), AssignerControlLocation.Screen);
                    // Each strip group holds only the select switch, which pairs with the single
                    // SelectSwitch function added in BuildStripFunctionGroups.
                    controlGroup.AddControl($"{bankControlStrip}.SelectSwitch");
                }
            }
        }

        private void BuildOverviewFunctionGroups()
        {
            // The blank group fills all 21 bank slots with placeholders under the Common
            // regularity.
            var blankFunctions = new FunctionGroup("BlankOverviewFunctions", Common, 0, 0);

            // Sixteen placeholders cover the slots from the dual LED through mute. The five
            // entries after them fill bar visibility (off), bar select (none), meter expanded
            // (off), DSP deallocated (off) and recall protect (none), for 21 in total.
            for (var i = 0; i < 16; i++)
            {
                blankFunctions.AddFunction(NoFunctionId);
            }

            blankFunctions.AddFunction(LedOffId);
            blankFunctions.AddFunction(NoFunctionId);
            blankFunctions.AddFunction(LedOffId);
            blankFunctions.AddFunction(LedOffId);
            blankFunctions.AddFunction(NoFunctionId);

            // SelectSwitch flattens the specifiers of every path regularity into one sequence, and
            // each specifier gets its own group. Each branch below adds the same number of entries
            // whichever way it goes, so every later function keeps its slot position.
            foreach (var specifier in PathRegularityConfig.AllPathRegularities.SelectMany(pathRegularity => GetFunctionGroupSpecifiers(pathRegularity, null, null, 0, null)))
            {
                var activeUnit = new FunctionGroup(specifier.ToFunctionGroupId("OverviewFunctions"));

                // Regularity drives every feature test below, and both values are reused in the
                // solo switch ids.
                var regularity = specifier.Regularity;
                var flag = specifier.Regular;

                // Dual input status LED.
                activeUnit.AddFunction(PathRegularityConfig.HasDoubleInput(regularity) ? LedOnId : LedOffId);

                // Signal meter.
                if (PathRegularityConfig.IsAudioPath(regularity))
                {
                    activeUnit.AddFunction("Meter", null, null, null, AssignerFunctionLocation.Path);
                }
                else
                {
                    activeUnit.AddFunction(NoFunctionId);
                }

                // Phantom power LEDs.
                if (PathRegularityConfig.HasStandardInput(regularity))
                {
                    // HasStandardInput is tested first, so a regularity for which both tests hold
                    // gets the single unindexed PhantomPower and a blank second slot.
                    activeUnit.AddFunction("PhantomPower", null, null, null, AssignerFunctionLocation.Path);
                    activeUnit.AddFunction(NoFunctionId);
                }
                else if (PathRegularityConfig.HasDoubleInput(regularity))
                {
                    // Double-input paths address each input by index, 1 and 2, filling both
                    // phantom LED slots.
                    activeUnit.AddFunction("PhantomPower", null, null, 1, AssignerFunctionLocation.Path);
                    activeUnit.AddFunction("PhantomPower", null, null, 2, AssignerFunctionLocation.Path);
                }
                else
                {
                    activeUnit.AddFunction(NoFunctionId);
                    activeUnit.AddFunction(NoFunctionId);
                }

                // Phase invert LEDs.
                if (PathRegularityConfig.HasPolarityInvert(regularity))
                {
                    // Polarity invert takes two slots either way: indices 1 and 2 for double
                    // input, otherwise one unindexed entry and a blank.
                    if (PathRegularityConfig.HasDoubleInput(regularity))
                    {
                        activeUnit.AddFunction("InputPolarity", null, null, 1, AssignerFunctionLocation.Path);
                        activeUnit.AddFunction("InputPolarity", null, null, 2, AssignerFunctionLocation.Path);
                    }
                    else
                    {
                        activeUnit.AddFunction("InputPolarity", null, null, null, AssignerFunctionLocation.Path);
                        activeUnit.AddFunction(NoFunctionId);
                    }
                }
                else
                {
                    activeUnit.AddFunction(NoFunctionId);
                    activeUnit.AddFunction(NoFunctionId);
                }

                // Channel name.
                activeUnit.AddFunction("PathLabel", null, null, null, AssignerFunctionLocation.Path);

                // Channel colour.
                activeUnit.AddFunction("PathColourLed", null, null, null, AssignerFunctionLocation.Path);

                // Fader level.
                activeUnit.AddFunction("FaderGain", null, null, null, AssignerFunctionLocation.Path);

                // Dynamics fill the compressor meter, gate meter and gate-in slots; without
                // dynamics all three are blank.
                if (PathRegularityConfig.HasDynamics(regularity))
                {
                    activeUnit.AddFunction("CompMeter", null, null, null, AssignerFunctionLocation.Path);
                    activeUnit.AddFunction("GateStatusMeter", null, null, null, AssignerFunctionLocation.Path);
                    activeUnit.AddFunction("GateIn", null, null, null, AssignerFunctionLocation.Path);
                }
                else
                {
                    activeUnit.AddFunction(NoFunctionId);
                    activeUnit.AddFunction(NoFunctionId);
                    activeUnit.AddFunction(NoFunctionId);
                }
                // The two insert slots are filled only when the path has two inserts; otherwise
                // both are blank.
                if (PathRegularityConfig.HasTwoInserts(regularity))
                {
                    activeUnit.AddFunction("InsertInA", null, null, null, AssignerFunctionLocation.Path);
                    activeUnit.AddFunction("InsertInB", null, null, null, AssignerFunctionLocation.Path);
                }
                else
                {
                    activeUnit.AddFunction(NoFunctionId);
                    activeUnit.AddFunction(NoFunctionId);
                }

                // Solo LEDs.
                if (PathRegularityConfig.HasSolo(regularity))
                {
                    if (PathRegularityConfig.HasSoloInPlace(regularity))
                    {
                        // Solo-in-place paths get one combined function, built by TwoToOneSwitch
                        // from the path's Solo and PressHold.SIP functions with the Common
                        // SoloInPlaceEnable function as its fourth input. Only the combined
                        // function's id goes into the slot.
                        activeUnit.AddFunction(new TwoToOneSwitch(
                            new NetworkFunctionId("Solo", regularity, flag, 0, AssignerFunctionLocation.Path),
                            new NetworkFunctionId("PressHold.SIP", regularity, flag, 0, AssignerFunctionLocation.Path),
                            new FunctionId("CombinedSoloSIP", regularity, flag, 0),
                            new NetworkFunctionId("SoloInPlaceEnable", Common, 0, 0, AssignerFunctionLocation.Path)).CombinedSwitchFunction.Id);
                    }
                    else
                    {
                        // Paths with solo but no solo-in-place use the plain Solo function in the
                        // same slot.
                        activeUnit.AddFunction("Solo", null, null, null, AssignerFunctionLocation.Path);
                    }
                }
                else
                {
                    activeUnit.AddFunction(NoFunctionId);
                }

                // Mute LED.
                activeUnit.AddFunction("FaderMute", null, null, null, AssignerFunctionLocation.Path);

                // Bar visibility.
                activeUnit.AddFunction(LedOnId);

                // Bar select.
                activeUnit.AddFunction("IsMasterSelectedPath", null, null, null, AssignerFunctionLocation.Master);

                // Meter view state for Fader level.
                activeUnit.AddFunction("OverviewMeterExpanded", Common, 0, 0, AssignerFunctionLocation.Shared);

                // DSP deallocated.
                if (PathRegularityConfig.IsAudioPath(regularity))
                {
                    // Only audio paths report DSP deallocation; other paths leave the slot blank,
                    // as with the signal meter.
                    activeUnit.AddFunction("DSPDeallocated", null, null, null, AssignerFunctionLocation.Path);
                }
                else
                {
                    activeUnit.AddFunction(NoFunctionId);
                }

                //Path Snapshot Protect.
                if (PathRegularityConfig.HasSnapshotProtect(regularity))
                {
                    activeUnit.AddFunction("PathSnapshotProtect", null, null, null, AssignerFunctionLocation.Path);
                }
                else
                {
                    activeUnit.AddFunction(NoFunctionId);
                }
            }

            // One bay function group pairs with the single OverviewBay control group, entry for
            // entry.
            var bayFunctions = new FunctionGroup(new FunctionGroupId("OverviewBayFunctions", Common, 0, 0));

            // Link mode is read from the master location and matches the first bay control,
            // OverviewScreenControls.LinkMode.
            bayFunctions.AddFunction("PathLink.Mode", null, null, null, AssignerFunctionLocation.Master);

            for (var bank = 1; bank <= bankCount; bank++)
            {
                // The bank number goes in as the fourth argument with Small regularity, so entry n
                // matches the OverviewBank group-name control at the same position in the bay
                // control group.
                bayFunctions.AddFunction("OverviewNoPadding.BankName", Small, 0, bank, AssignerFunctionLocation.Local);
            }
        }

        private void BuildStripFunctionGroups()
        {
            for (var bank = 1; bank <= bankCount; bank++)
            {
                var bankScreen = $"OverviewBank{bank:D2}";

                // The arguments match BuildStripControlGroups, so each strip control group has a
                // function group built from the same specifier.
                foreach (var specifier in GetFunctionGroupSpecifiers(Wide, 1, specifierCount, 0, null))
                {
                    var activeUnit = new FunctionGroup(specifier.ToFunctionGroupId($"{bankScreen}.GlobalStripFunctions"));

                    // The select switch function is local and named after the bank screen, for
                    // example OverviewBank12.SelectSwitch.
                    activeUnit.AddFunction($"{bankScreen}.SelectSwitch", null, null, null, AssignerFunctionLocation.Local);
                }
            }
        }
    }
}
