/*
 * Builds the assigner function-group layouts for channel-tile bay testing and for the master
 * tile's selection controls. BuildChanTileBayTestFunctionGroups loops over the per-bay group
 * specifiers. For each bay it fills one top-level group with side-panel LED, display and
 * push-switch entries, and attaches nested quick-scroll, swap-switch and strip groups.
 * BuildMasterTileSelectionFunctions constructs console-wide selector, mode-switch and swapper
 * objects without keeping any reference to them. The two methods share no state here beyond
 * inherited members such as GetFunctionGroupSpecifiers and NoFunctionId.
 */
using System.Collections.Generic;
using System.Text;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerGroups.GenericFunction;
using PRIRORA.NetworkTypes;
using static PRIRORA.AssignerGroups.RadioGroupSelectionFunctions;
using PRIRORA.AssignerLib;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    partial class TilesGroups : GroupBuilder
    {
        /// <summary>
        /// Entries are added in a fixed sequence, with NoFunctionId used as filler, so changing the
        /// order of any AddFunction call moves every later entry in the bay layout.
        /// </summary>
        private void BuildChanTileBayTestFunctionGroups()
        {
            const AssignerRegularity regularityType = AssignerRegularity.PerBay;

            // One pass of the loop runs per specifier returned for PerBay, and each pass builds a
            // complete, independent bay tree from that specifier's Regular.
            var functionGroups = GetFunctionGroupSpecifiers(regularityType);
            foreach (var functionGroupRegularity in functionGroups)
            {
                var functionGroup = new AssignerGroups.FunctionGroup(functionGroupRegularity.ToFunctionGroupId("ChanTileBayTestFunctions"));

                functionGroup.AddFunction("ChanTile.TestSideDisplaySwitchFunction.LED1", index: 0);
                functionGroup.AddFunction("ChanTile.TestSideDisplaySwitchFunction.LED2", index: 0);
                // These four NoFunctionId entries keep a run of empty positions between the first
                // LED pair and the quick-scroll subgroup.
                functionGroup.AddFunction(NoFunctionId);
                functionGroup.AddFunction(NoFunctionId);
                functionGroup.AddFunction(NoFunctionId);
                functionGroup.AddFunction(NoFunctionId);

                // The quick-scroll subgroup takes the same PerBay regularity and bay Regular as
                // its parent, and is attached under the "QuickScrollSelector" key before its five
                // entries are added.
                var functionGroup2 = new AssignerGroups.FunctionGroup("QuickScrollSelectorGroup.Test", regularityType, functionGroupRegularity.Regular, 0);
                functionGroup.AddFunctionGroup(functionGroup2, "QuickScrollSelector");
                functionGroup2.AddFunction("ChanTile.TestSideDisplaySwitchFunction", index: 0);
                functionGroup2.AddFunction("ChanTile.TestSidePushSwitchFunction", index: 0);
                functionGroup2.AddFunction("ChanTile.TestSideDisplaySwitchFunction", index: 0);
                functionGroup2.AddFunction("ChanTile.TestSidePushSwitchFunction", index: 0);
                functionGroup2.AddFunction("ChanTile.TestSidePushSwitchFunction", index: 1);

                // Push-switch indices 2 to 4 continue after the 0 and 1 used inside the
                // quick-scroll subgroup; index 4 is added twice, giving it two consecutive
                // entries.
                functionGroup.AddFunction("ChanTile.TestSidePushSwitchFunction", index: 2);
                functionGroup.AddFunction("ChanTile.TestSidePushSwitchFunction", index: 3);
                functionGroup.AddFunction("ChanTile.TestSidePushSwitchFunction", index: 4);
                functionGroup.AddFunction("ChanTile.TestSidePushSwitchFunction", index: 4);

                // Index 1 gives the second side display its LED1, LED2 and display entries,
                // mirroring index 0 at the top of the group.
                functionGroup.AddFunction("ChanTile.TestSideDisplaySwitchFunction.LED1", index: 1);
                functionGroup.AddFunction("ChanTile.TestSideDisplaySwitchFunction.LED2", index: 1);
                functionGroup.AddFunction("ChanTile.TestSideDisplaySwitchFunction", index: 1);

                // Index 6 is added twice, as index 4 is above, so these three calls produce three
                // entries.
                functionGroup.AddFunction("ChanTile.TestSidePushSwitchFunction", index: 5);
                functionGroup.AddFunction("ChanTile.TestSidePushSwitchFunction", index: 6);
                functionGroup.AddFunction("ChanTile.TestSidePushSwitchFunction", index: 6);

                // This loop runs over every PerBay regular, not just the current bay, so each bay
                // group holds a label block for all bays.
                foreach (var individualRegularity in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBay))
                {
                    // The offset keeps the label indices clear of side-display indices 0 and 1
                    // used above; for example a regular of 1 gives index 2 and a regular of 2
                    // gives index 3.
                    int displayValueWhenNullMargin = individualRegularity + 1;

                    functionGroup.AddFunction("ChanTile.TestSideDisplaySwitchFunction.LED1", index: displayValueWhenNullMargin); // Chan Tile Bay side label
                    functionGroup.AddFunction("ChanTile.TestSideDisplaySwitchFunction.LED2", index: displayValueWhenNullMargin); // Chan Tile Bay side label

                    // Each label block is four entries: LED1, LED2, an empty filler, then the
                    // display.
                    functionGroup.AddFunction(NoFunctionId);

                    functionGroup.AddFunction("ChanTile.TestSideDisplaySwitchFunction", index: displayValueWhenNullMargin);
                }

                {
                    // The inner braces only scope these locals; the swap-switch subgroup is keyed
                    // "SwapSwitchSwapPoint" and uses the same bay regularity and Regular as the
                    // quick-scroll subgroup.
                    var functionGroup2A = new AssignerGroups.FunctionGroup("SwapSwitchGroup.Test", regularityType, functionGroupRegularity.Regular, 0);
                    functionGroup.AddFunctionGroup(functionGroup2A, "SwapSwitchSwapPoint");
                    // Push-switch index 7 appears twice here and nowhere else in the bay group, so
                    // the swap point owns that switch.
                    functionGroup2A.AddFunction("ChanTile.TestSidePushSwitchFunction", index: 7);
                    functionGroup2A.AddFunction("ChanTile.TestSidePushSwitchFunction", index: 7);
                    foreach (var individualRegularity in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBay))
                    {
                        // Same offset as the label loop above, so the swap group's display indices
                        // line up with the label indices for the same bay.
                        int displayValueWhenNullMargin = individualRegularity + 1;

                        functionGroup2A.AddFunction("ChanTile.TestSideDisplaySwitchFunction", index: displayValueWhenNullMargin); // Chan Tile Bay side label
                    }

                    {
                        // The strips group is added without a key, unlike the quick-scroll and
                        // swap subgroups.
                        var functionGroup3 = new AssignerGroups.FunctionGroup(functionGroupRegularity.ToFunctionGroupId("ChanTileBayTestFunctions.Strips"));

                        functionGroup.AddFunctionGroup(functionGroup3);
                        const int tilesPerBay = 12;
                        // The loop is 1-based so bayTileNumber runs 1 to 12, matching the
                        // numbering used in the tileNumber formula.
                        for (int bayTileNumber = 1; bayTileNumber <= tilesPerBay; bayTileNumber++)
                        {
                            // Converts a tile position within the bay into a console-wide strip
                            // number; for example bay Regular 1 gives tiles 1 to 12 and Regular 2
                            // gives 13 to 24, because (2 − 1) × 12 + 1 = 13.
                            var tileNumber = bayTileNumber + (functionGroupRegularity.Regular - 1) * tilesPerBay;

                            // Each strip subgroup is PerStrip with the console-wide tile number,
                            // unlike its PerBay parents.
                            var functionGroup4 = new AssignerGroups.FunctionGroup("ChanTileBayTestFunctions.Strip", AssignerRegularity.PerStrip, tileNumber, 0);

                            functionGroup3.AddFunctionGroup(functionGroup4);
                            // Three empty entries lead each strip's layout before the first push
                            // switch.
                            functionGroup4.AddFunction(NoFunctionId);
                            functionGroup4.AddFunction(NoFunctionId);
                            functionGroup4.AddFunction(NoFunctionId);

                            // Push switch 1-3
                            functionGroup4.AddFunction("ChanTile.TestPushSwitchFunction", index: 0);
                            functionGroup4.AddFunction(NoFunctionId);

                            // Encoder
                            functionGroup4.AddFunction("ChanTile.TestEncoderFunction", index: 0);
                            // The encoder's rotation, switch and touch entries share index 0, so
                            // they are told apart by function id rather than index.
                            functionGroup4.AddFunction("ChanTile.TestEncoderFunction.Switch", index: 0);
                            functionGroup4.AddFunction("ChanTile.TestEncoderFunction.Touch", index: 0);

                            // Push switch 4-9
                            functionGroup4.AddFunction("ChanTile.TestPushSwitchFunction", index: 1);
                            // The empty entries after push switches 1 and 2 leave gaps in the
                            // strip layout between the switches.
                            functionGroup4.AddFunction(NoFunctionId);
                            functionGroup4.AddFunction("ChanTile.TestPushSwitchFunction", index: 2);
                            functionGroup4.AddFunction(NoFunctionId);

                            // Fader
                            functionGroup4.AddFunction("ChanTile.TestFaderFunction", index: 0);
                            // The fader entry is added twice with index 0, so it fills two
                            // consecutive positions at the end of each strip.
                            functionGroup4.AddFunction("ChanTile.TestFaderFunction", index: 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// None of the objects constructed here is stored or returned, so each call's effect comes
        /// only from what its constructor does with the arguments.
        /// </summary>
        private void BuildMasterTileSelectionFunctions()
        {
            // A console-wide radio selector in the "SoloOutputFunctions" slot of
            // "MasterTileFunctions"; both options point at the same
            // "MasterTile.SoloOutputFunctions" group and differ only in the PerSoloBus regular, 1
            // for bus A and 2 for bus B, with yellow as the base colour.
            new RadioGroupSelectionFunctions(AssignerRegularity.PerConsole, 0, 0,
                    "MasterTileFunctions", "SoloOutputFunctions",
                    new FunctionGroupSpecifier[]
                    {
                        new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0),
                    },
                new FunctionDetails[]
                {
                    new FunctionDetails("SelectSoloBusAOutputFunctions", new[] { "SoloA" }, "MasterTile.SoloOutputFunctions", new FunctionGroupSpecifier(AssignerRegularity.PerSoloBus, 1, 0), default(LedColourType)),
                    new FunctionDetails("SelectSoloBusBOutputFunctions", new[] { "SoloB" }, "MasterTile.SoloOutputFunctions", new FunctionGroupSpecifier(AssignerRegularity.PerSoloBus, 2, 0), default(LedColourType)),
                },
                baseColour: LedColourType.Yellow);

            // The mode values and group names are parallel arrays: Mute selects
            // "MasterTile.MuteSwitchesFunctions" and User selects
            // "MasterTile.UserSwitchesFunctions", with Mute as the starting value. The two-element
            // specifier array holds only default entries, and the storage type is None.
            new GroupSelectionEnumGenericFunction<MasterTileMuteUserMode>("MasterTile.MuteUserMode", AssignerRegularity.PerConsole, 0, 0,
                    new[] { "Mode", "Mute/User Mode" },
                    MasterTileMuteUserMode.Mute,
                    "MasterTile.MuteUserFunctions", "MuteUserSwitches",
                    new FunctionGroupSpecifier[]
                    {
                        new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0)
                    },
                    new[] { MasterTileMuteUserMode.Mute, MasterTileMuteUserMode.User },
                    new[] { "MasterTile.MuteSwitchesFunctions", "MasterTile.UserSwitchesFunctions" },
                    new FunctionGroupSpecifier[2],
                    GroupSelectionEnumGenericFunctionStorageType.None,
                    default(AutoSection));

            // Shares the "MasterTile.MuteUserMode" id with the selector above; listing both values
            // makes this switch the cycle control, with the LED red for Mute and orange for User.
            new EnumToSwitch<MasterTileMuteUserMode>("MasterTile.MuteUserMode", AssignerRegularity.PerConsole, 0, 0,
                    "MasterTile.MuteUserMode.Cycle",
                    new[] { "Mode", "Mute/User Mode" },
                    new List<MasterTileMuteUserMode> { MasterTileMuteUserMode.Mute, MasterTileMuteUserMode.User },
                    new Dictionary<MasterTileMuteUserMode, LedValueEventArgs>
                    {
                        { MasterTileMuteUserMode.Mute, LedValueEventArgs.Create(LedStatus.On, LedColourType.Red, default(LedColourType)) },
                        { MasterTileMuteUserMode.User, LedValueEventArgs.Create(LedStatus.On, LedColourType.Orange, default(LedColourType)) },
                    },
                    AssignerFunctionLocation.Here, null, null, null, true);

            // A single-value switch for Mute only, using the same red LED as the cycle switch so
            // both controls show the mode the same way.
            new EnumToSwitch<MasterTileMuteUserMode>("MasterTile.MuteUserMode", AssignerRegularity.PerConsole, 0, 0,
                    "MasterTile.MuteUserMode.Mute",
                    new[] { "Mute" },
                    new List<MasterTileMuteUserMode> { MasterTileMuteUserMode.Mute },
                    new Dictionary<MasterTileMuteUserMode, LedValueEventArgs>
                    {
                        { MasterTileMuteUserMode.Mute, LedValueEventArgs.Create(LedStatus.On, LedColourType.Red, default(LedColourType)) },
                    },
                    AssignerFunctionLocation.Here, null, null, null, true);

            // A single-value switch for User, with the orange LED that matches the User state of
            // the cycle switch.
            new EnumToSwitch<MasterTileMuteUserMode>("MasterTile.MuteUserMode", AssignerRegularity.PerConsole, 0, 0,
                    "MasterTile.MuteUserMode.User",
                    new[] { "User" },
                    new List<MasterTileMuteUserMode> { MasterTileMuteUserMode.User },
                    new Dictionary<MasterTileMuteUserMode, LedValueEventArgs>
                    {
                        { MasterTileMuteUserMode.User, LedValueEventArgs.Create(LedStatus.On, LedColourType.Orange, default(LedColourType)) },
                    },
                    AssignerFunctionLocation.Here, null, null, null, true);

            // A console-wide on/off radio selector in the "MasterFaderSetup" slot. Neither option
            // has a group specifier, and only the Off entry passes the extra true argument.
            new RadioGroupSelectionFunctions(AssignerRegularity.PerConsole, 0, 0,
                "MasterTile.MasterFaderSetupFunctions", "MasterFaderSetup",
                new FunctionGroupSpecifier[] {
                    new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0),
                },
                new FunctionDetails[]
                {
                    new FunctionDetails("SelectMasterFaderSetupModeOff", new[] { "SetupOff" }, "MasterTile.MasterFaderSetupFunctions.Off", null, default(LedColourType), true),
                    new FunctionDetails("SelectMasterFaderSetupModeOn", new[] { "SetupOn" }, "MasterTile.MasterFaderSetupFunctions.On", null, default(LedColourType)),
                },
                baseColour: default(LedColourType));

            // Built the same way as the master-fader selector, but for the "FocusFaderSetup" slot
            // and the focus-fader Off and On groups.
            new RadioGroupSelectionFunctions(AssignerRegularity.PerConsole, 0, 0,
                "MasterTile.FocusFaderSetupFunctions", "FocusFaderSetup",
                new FunctionGroupSpecifier[]
                {
                    new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0),
                },
                new FunctionDetails[]
                {
                    new FunctionDetails("SelectFocusFaderSetupModeOff", new[] { "SetupOff" }, "MasterTile.FocusFaderSetupFunctions.Off", null, default(LedColourType), true),
                    new FunctionDetails("SelectFocusFaderSetupModeOn", new[] { "SetupOn" }, "MasterTile.FocusFaderSetupFunctions.On", null, default(LedColourType)),
                },
                baseColour: default(LedColourType));

            // Swaps the "CueNavEnabledSwap" slot of "MasterTileFunctions" between the enabled and
            // disabled groups. Only the disabled entry carries a network function id, which is
            // console-wide and located on the audio server.
            new LedDrivenGroupSwapper(".CueNavEnabled", "MasterTileFunctions", "CueNavEnabledSwap", new FunctionGroupSpecifier[]
                {
                    new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0),
                },
                new LedDrivenGroupSwapper.FunctionDetails[]
                {
                    new LedDrivenGroupSwapper.FunctionDetails(null, "MasterTileFunctions.CueNavEnabled", null),
                    new LedDrivenGroupSwapper.FunctionDetails(new NetworkFunctionId("Cue Navigator Disable Tile Navigation", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer), "MasterTileFunctions.CueNavDisabled", null),
                });
        }
    }
}
