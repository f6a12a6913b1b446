/*
 * Builds the console-wide function groups for the master tile, all within one private method of
 * the partial builder class. The groups cover a keypad, a soft-key menu keypad, fader and solo-bus
 * controls, cue navigator controls, mute/user switches, and master and focus fader setup modes.
 * Every group id made from the shared specifier is per-console with column and row zero, while
 * each function added carries its own regularity, column and row. Groups are nested by calling
 * AddFunctionGroup on a parent, sometimes with a name. The soft-key group is instead handed to the
 * soft-key manager singleton. The method runs top to bottom, branching only inside its loops, so
 * entries reach each group in the order written.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.GraphicsAssignerLib.SoftKeys;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig;

internal partial class TilesGroups : PRIRORA.AssignerGroups.GroupBuilder
{
    /// <summary>
    /// Create master tile functon groups
    /// </summary>
    private void BuildMasterTileGlobalFunctionGroups()
    {
        // One specifier, per-console with column 0 and row 0, is reused to turn each name below
        // into a group id, so all those groups share that regularity. Groups that need a per-bus
        // or per-switch index use the four-argument FunctionGroup constructor instead of this
        // specifier.
        FunctionGroupSpecifier functionGroupSpecifier = new FunctionGroupSpecifier(
            AssignerRegularity.PerConsole,
            0,
            0
        );

        // Master Tile Keypad functions
        FunctionGroup masterTileKeypadFunctionGroup = new(
            functionGroupSpecifier.ToFunctionGroupId("MasterTile.KeypadFunctions")
        );
        // The twelve keypad entries pass null for regularity, column and row and are located on
        // the control surface, unlike the rest of the method, which targets the audio server.
        // Digits one to nine come first, then Hash, Zero and Enter, in that order.
        masterTileKeypadFunctionGroup.AddFunction(
            "MasterTile.KeyOne",
            null,
            null,
            null,
            AssignerFunctionLocation.ControlSurface
        );
        masterTileKeypadFunctionGroup.AddFunction(
            "MasterTile.KeyTwo",
            null,
            null,
            null,
            AssignerFunctionLocation.ControlSurface
        );
        masterTileKeypadFunctionGroup.AddFunction(
            "MasterTile.KeyThree",
            null,
            null,
            null,
            AssignerFunctionLocation.ControlSurface
        );
        masterTileKeypadFunctionGroup.AddFunction(
            "MasterTile.KeyFour",
            null,
            null,
            null,
            AssignerFunctionLocation.ControlSurface
        );
        masterTileKeypadFunctionGroup.AddFunction(
            "MasterTile.KeyFive",
            null,
            null,
            null,
            AssignerFunctionLocation.ControlSurface
        );
        masterTileKeypadFunctionGroup.AddFunction(
            "MasterTile.KeySix",
            null,
            null,
            null,
            AssignerFunctionLocation.ControlSurface
        );
        masterTileKeypadFunctionGroup.AddFunction(
            "MasterTile.KeySeven",
            null,
            null,
            null,
            AssignerFunctionLocation.ControlSurface
        );
        masterTileKeypadFunctionGroup.AddFunction(
            "MasterTile.KeyEight",
            null,
            null,
            null,
            AssignerFunctionLocation.ControlSurface
        );
        masterTileKeypadFunctionGroup.AddFunction(
            "MasterTile.KeyNine",
            null,
            null,
            null,
            AssignerFunctionLocation.ControlSurface
        );
        masterTileKeypadFunctionGroup.AddFunction(
            "MasterTile.KeyHash",
            null,
            null,
            null,
            AssignerFunctionLocation.ControlSurface
        );
        masterTileKeypadFunctionGroup.AddFunction(
            "MasterTile.KeyZero",
            null,
            null,
            null,
            AssignerFunctionLocation.ControlSurface
        );
        masterTileKeypadFunctionGroup.AddFunction(
            "MasterTile.KeyEnter",
            null,
            null,
            null,
            AssignerFunctionLocation.ControlSurface
        );

        // Counting additions, this group also ends up with twelve entries like the keypad group.
        // Positions 1 to 9 and 11 are placeholders numbered by their own position, and positions
        // 10 and 12 hold no function, which is where the keypad group has KeyHash and KeyEnter.
        SoftKeyFunctionGroup userKeysKeypadFunctionGroup = new(
            functionGroupSpecifier.ToFunctionGroupId(
                "MasterTile.UserKeysKeypadFunctions"
            )
        );

        // The placeholder argument equals the loop column, so position n receives placeholder n
        // for n from 1 to 9.
        for (int column = 1; column <= 9; column++)
        {
            userKeysKeypadFunctionGroup.AddPlaceholderFunction(column);
        }
        userKeysKeypadFunctionGroup.AddFunction(NoFunctionId);
        // Placeholder 11 lands at the eleventh position only because exactly one NoFunctionId
        // follows the nine loop placeholders. Adding or removing an entry above it would put
        // placeholder 11 at a different position from its number.
        userKeysKeypadFunctionGroup.AddPlaceholderFunction(11);
        userKeysKeypadFunctionGroup.AddFunction(NoFunctionId);

        // The soft-key group is registered with the manager singleton under the Menu group id,
        // rather than nested under a parent function group like the others.
        SoftKeyFunctionGroupManager.TheInstance.AddSoftKeyFunctionGroups(
            SoftKeyGroupId.Menu,
            userKeysKeypadFunctionGroup
        );

        // Main master tile group. The first sixteen entries form four blocks of four: gain, mute,
        // an empty entry, then the same mute again. The blocks are written for the master at
        // column 1 and column 2, then for solo bus 1 and 2 in the same shape. Example: entries 1
        // to 4 are FaderGain, FaderMute, none, FaderMute with column 1, and entries 5 to 8 repeat
        // that with column 2.
        FunctionGroup masterTileFunctionGroup = new(
            functionGroupSpecifier.ToFunctionGroupId("MasterTileFunctions")
        );
        masterTileFunctionGroup.AddFunction(
            "FaderGain",
            AssignerRegularity.PerMaster,
            1,
            0,
            AssignerFunctionLocation.AudioServer
        ); // out set volume 0
        masterTileFunctionGroup.AddFunction(
            "FaderMute",
            AssignerRegularity.PerMaster,
            1,
            0,
            AssignerFunctionLocation.AudioServer
        ); // out toggle mute 1
        masterTileFunctionGroup.AddFunction(NoFunctionId); // out toggle mute 2
        // The same FaderMute with column 1 is added a second time after the empty entry, so that
        // mute appears at both the second and fourth position of its block.
        masterTileFunctionGroup.AddFunction(
            "FaderMute",
            AssignerRegularity.PerMaster,
            1,
            0,
            AssignerFunctionLocation.AudioServer
        );
        // Column 2 selects the second master. Row stays 0 in all of these fader and solo entries.
        masterTileFunctionGroup.AddFunction(
            "FaderGain",
            AssignerRegularity.PerMaster,
            2,
            0,
            AssignerFunctionLocation.AudioServer
        );
        masterTileFunctionGroup.AddFunction(
            "FaderMute",
            AssignerRegularity.PerMaster,
            2,
            0,
            AssignerFunctionLocation.AudioServer
        );
        masterTileFunctionGroup.AddFunction(NoFunctionId);
        masterTileFunctionGroup.AddFunction(
            "FaderMute",
            AssignerRegularity.PerMaster,
            2,
            0,
            AssignerFunctionLocation.AudioServer
        );
        // Solo entries use per-solo-bus regularity, with column 1 or 2 selecting the bus,
        // mirroring the two master blocks above.
        masterTileFunctionGroup.AddFunction(
            "SoloGain",
            AssignerRegularity.PerSoloBus,
            1,
            0,
            AssignerFunctionLocation.AudioServer
        );
        masterTileFunctionGroup.AddFunction(
            "SoloMute",
            AssignerRegularity.PerSoloBus,
            1,
            0,
            AssignerFunctionLocation.AudioServer
        ); // out toggle solo 1
        masterTileFunctionGroup.AddFunction(NoFunctionId); // out toggle solo 2
        masterTileFunctionGroup.AddFunction(
            "SoloMute",
            AssignerRegularity.PerSoloBus,
            1,
            0,
            AssignerFunctionLocation.AudioServer
        );
        masterTileFunctionGroup.AddFunction(
            "SoloGain",
            AssignerRegularity.PerSoloBus,
            2,
            0,
            AssignerFunctionLocation.AudioServer
        );
        masterTileFunctionGroup.AddFunction(
            "SoloMute",
            AssignerRegularity.PerSoloBus,
            2,
            0,
            AssignerFunctionLocation.AudioServer
        );
        // Empty third entry of the solo bus 2 block, keeping it the same four-entry shape as the
        // other three blocks.
        masterTileFunctionGroup.AddFunction(NoFunctionId);
        masterTileFunctionGroup.AddFunction(
            "SoloMute",
            AssignerRegularity.PerSoloBus,
            2,
            0,
            AssignerFunctionLocation.AudioServer
        );
        // After the four blocks come paired entries by index: momentary output for columns 1 and 2
        // per master, then SIP clear for solo buses 1 and 2.
        masterTileFunctionGroup.AddFunction(
            "MomentaryOutputOn",
            AssignerRegularity.PerMaster,
            1,
            0,
            AssignerFunctionLocation.AudioServer
        ); // out momentary mute 1
        masterTileFunctionGroup.AddFunction(
            "MomentaryOutputOn",
            AssignerRegularity.PerMaster,
            2,
            0,
            AssignerFunctionLocation.AudioServer
        ); // out momentary mute 2
        masterTileFunctionGroup.AddFunction(
            "SoloSIPClear",
            AssignerRegularity.PerSoloBus,
            1,
            0,
            AssignerFunctionLocation.AudioServer
        );
        masterTileFunctionGroup.AddFunction(
            "SoloSIPClear",
            AssignerRegularity.PerSoloBus,
            2,
            0,
            AssignerFunctionLocation.AudioServer
        );

        // The selector subgroup is attached to the main group before its two entries are added.
        // Unlike the named subgroups further down, it is attached without a name.
        FunctionGroup masterTileSoloSelectorsFunctionGroup = new(
            functionGroupSpecifier.ToFunctionGroupId("MasterTileSoloSelectors")
        );
        masterTileFunctionGroup.AddFunctionGroup(masterTileSoloSelectorsFunctionGroup);

        // The bus A and bus B selectors pass null for regularity, column and row, so neither is
        // tied to a solo bus index in its own arguments.
        masterTileSoloSelectorsFunctionGroup.AddFunction(
            "SelectSoloBusAOutputFunctions",
            null,
            null,
            null,
            AssignerFunctionLocation.AudioServer
        );
        masterTileSoloSelectorsFunctionGroup.AddFunction(
            "SelectSoloBusBOutputFunctions",
            null,
            null,
            null,
            AssignerFunctionLocation.AudioServer
        );

        // Builds one output-selector group per solo bus, at columns 1 and 2. The four-argument
        // constructor gives each group the per-solo-bus regularity and the bus column directly,
        // instead of the shared per-console specifier.
        for (int column = 1; column <= 2; column++)
        {
            FunctionGroup masterTileSoloOutputSelectorsFunctionGroup =
                new FunctionGroup(
                    "MasterTile.SoloOutputFunctions",
                    AssignerRegularity.PerSoloBus,
                    column,
                    0
                );

            if (column == 1)
            {
                //add the output group for the first item only.
                masterTileFunctionGroup.AddFunctionGroup(
                    masterTileSoloOutputSelectorsFunctionGroup,
                    "SoloOutputFunctions"
                );
            }

            // Each bus gets three OutputSelect entries, using the bus as column and rows 1 to 3,
            // for six OutputSelect entries across both buses. Example: the last one added is
            // OutputSelect with column 2, row 3.
            for (int row = 1; row <= 3; row++)
            {
                // The entry repeats the group's regularity and column, so each function carries
                // the same bus index as the group that holds it.
                masterTileSoloOutputSelectorsFunctionGroup.AddFunction(
                    "OutputSelect",
                    AssignerRegularity.PerSoloBus,
                    column,
                    row,
                    AssignerFunctionLocation.AudioServer
                );
            }
        }

        //Cue Navigator
        masterTileFunctionGroup.AddFunction(
            "Cue Navigator Group Edit From Press",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer
        );
        // Every cue navigator entry is per-console with column and row zero, and these entries are
        // appended to the main group after the solo output subgroup.
        masterTileFunctionGroup.AddFunction(
            "Cue Navigator Group Edit",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer
        );
        masterTileFunctionGroup.AddFunction(
            "Cue Navigator Abs",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer
        );
        masterTileFunctionGroup.AddFunction(
            "Cue Navigator Rel",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer
        );

        // The press/hold switch takes a base name, a second name ending in .PH, and two
        // short-press flags; Preview sets shortPressOn true and shortPressOff false.
        PressHoldSwitch cueNavigatorPreview = new(
            "Cue Navigator Preview",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer,
            "Cue Navigator Preview.PH",
            shortPressOn: true,
            shortPressOff: false)
;
        // Only the switch's HoldAssignerFunction id is added, so the group holds that hold
        // function rather than an entry added under the base name.
        masterTileFunctionGroup.AddFunction(cueNavigatorPreview.HoldAssignerFunction.Id);

        masterTileFunctionGroup.AddFunction(
            "Cue Navigator New",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer
        );

        // Auto Store follows the same pattern as Preview, but with both short-press flags false.
        // Again, only the hold function id goes into the group.
        PressHoldSwitch cueNavigatorStore = new(
            "Cue Navigator Auto Store",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer,
            "Cue Navigator Auto Store.PH",
            shortPressOn: false,
            shortPressOff: false);
        masterTileFunctionGroup.AddFunction(
            cueNavigatorStore.HoldAssignerFunction.Id);

        masterTileFunctionGroup.AddFunction(
            "Cue Navigator Home",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer
        );

        masterTileFunctionGroup.AddFunction(
            "Cue Navigator Store",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer
        );
        masterTileFunctionGroup.AddFunction(
            "Cue Navigator Undo Fire",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer
        );

        // Up, Down and Fire are held in their own subgroup, attached to the main group under the
        // name CueNavEnabledSwap. It is attached after Undo Fire and before the Group and Display
        // entries.
        FunctionGroup cueNavigatorWhenEnabledFunctionGroup = new(
            functionGroupSpecifier.ToFunctionGroupId("MasterTileFunctions.CueNavEnabled")
        );
        cueNavigatorWhenEnabledFunctionGroup.AddFunction(
            "Cue Navigator Up",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer
        );
        cueNavigatorWhenEnabledFunctionGroup.AddFunction(
            "Cue Navigator Down",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer
        );
        cueNavigatorWhenEnabledFunctionGroup.AddFunction(
            "Cue Navigator Fire",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer
        );
        masterTileFunctionGroup.AddFunctionGroup(
            cueNavigatorWhenEnabledFunctionGroup,
            "CueNavEnabledSwap"
        );

        // Companion to the enabled subgroup, with the same count of three entries, each
        // NoFunctionId, so Up, Down and Fire each have an empty counterpart by position.
        FunctionGroup cueNavigatorWhenDisabledFunctionGroup = new(
            functionGroupSpecifier.ToFunctionGroupId(
                "MasterTileFunctions.CueNavDisabled"
            )
        );
        cueNavigatorWhenDisabledFunctionGroup.AddFunction(NoFunctionId);
        cueNavigatorWhenDisabledFunctionGroup.AddFunction(NoFunctionId);
        cueNavigatorWhenDisabledFunctionGroup.AddFunction(NoFunctionId);

        // Group and Display are added to the main group only after the enabled subgroup has been
        // attached, so they follow it in the main group's sequence.
        masterTileFunctionGroup.AddFunction(
            "Cue Navigator Group",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer
        );
        masterTileFunctionGroup.AddFunction(
            "Cue Navigator Display",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer
        );

        // Holds the Cycle, Mute and User mode entries, followed by a named subgroup that collects
        // the per-switch groups.
        FunctionGroup muteUserFunctionGroup = new(
            functionGroupSpecifier.ToFunctionGroupId(
                "MasterTile.MuteUserFunctions"
            )
        );
        muteUserFunctionGroup.AddFunction(
            "MasterTile.MuteUserMode.Cycle",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer
        );
        muteUserFunctionGroup.AddFunction(
            "MasterTile.MuteUserMode.Mute",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer
        );
        muteUserFunctionGroup.AddFunction(
            "MasterTile.MuteUserMode.User",
            AssignerRegularity.PerConsole,
            0,
            0,
            AssignerFunctionLocation.AudioServer
        );

        // The switch container is attached under the name MuteUserSwitches before any switch group
        // is added to it.
        FunctionGroup muteUserFunctionsFunctionGroup = new(
            functionGroupSpecifier.ToFunctionGroupId(
                "MasterTile.MuteUserSwitchesFunctions"
            )
        );
        muteUserFunctionGroup.AddFunctionGroup(muteUserFunctionsFunctionGroup, "MuteUserSwitches");

        // Adds one switch group per index from 1 to NumMuteUserSwitches, passing the switch number
        // as the row. If that count is zero or negative, the loop does not run and the container
        // stays empty. Example: a count of 4 gives rows 1 to 4 and eight empty entries in total.
        for (int switchNumber = 1; switchNumber <= NumMuteUserSwitches; switchNumber++)
        {
            FunctionGroup switchFunctionGroup = new(
                        "MasterTile.MuteUserSwitchFunctions",
                        AssignerRegularity.PerConsole,
                        0,
                        switchNumber);

            muteUserFunctionsFunctionGroup.AddFunctionGroup(switchFunctionGroup);
            // Each switch group gets two NoFunctionId entries, so every switch starts with two
            // positions and no function in either.
            switchFunctionGroup.AddFunction(NoFunctionId);
            switchFunctionGroup.AddFunction(NoFunctionId);
        }

        // Master fader setup is split three ways: a top group with the mode-on selector, an Off
        // subgroup attached under the name MasterFaderSetup, and a separate On group. Every entry
        // in the three passes null for regularity, column and row.
        FunctionGroup masterFaderSetupFunctionGroup = new(
            functionGroupSpecifier.ToFunctionGroupId(
                "MasterTile.MasterFaderSetupFunctions"
            )
        );
        masterFaderSetupFunctionGroup.AddFunction(
            "SelectMasterFaderSetupModeOn",
            null,
            null,
            null,
            AssignerFunctionLocation.AudioServer
        );

        FunctionGroup masterFaderSetupOffFunctionGroup = new(
            functionGroupSpecifier.ToFunctionGroupId(
                "MasterTile.MasterFaderSetupFunctions.Off"
            )
        );
        masterFaderSetupFunctionGroup.AddFunctionGroup(
            masterFaderSetupOffFunctionGroup,
            "MasterFaderSetup");
        // The Off subgroup has two entries: call path first, then setup.
        masterFaderSetupOffFunctionGroup.AddFunction(
            "MasterFaderCallPath",
            null,
            null,
            null,
            AssignerFunctionLocation.AudioServer
        );
        masterFaderSetupOffFunctionGroup.AddFunction(
            "MasterFaderSetup",
            null,
            null,
            null,
            AssignerFunctionLocation.AudioServer
        );

        // The On group also has two entries, both MasterFaderSetup, matching the Off subgroup's
        // count of two.
        FunctionGroup masterFaderSetupOnFunctionGroup = new(
            functionGroupSpecifier.ToFunctionGroupId("MasterTile.MasterFaderSetupFunctions.On"));
        masterFaderSetupOnFunctionGroup.AddFunction(
            "MasterFaderSetup",
            null,
            null,
            null,
            AssignerFunctionLocation.AudioServer
        );
        masterFaderSetupOnFunctionGroup.AddFunction(
            "MasterFaderSetup",
            null,
            null,
            null,
            AssignerFunctionLocation.AudioServer
        );

        // Focus fader setup repeats the master fader structure: a mode-on selector in the top
        // group, an Off subgroup attached beneath it, and a separate On group.
        FunctionGroup focusFaderSetupFunctionGroup = new(
            functionGroupSpecifier.ToFunctionGroupId(
                "MasterTile.FocusFaderSetupFunctions"
            )
        );
        focusFaderSetupFunctionGroup.AddFunction(
            "SelectFocusFaderSetupModeOn",
            null,
            null,
            null,
            AssignerFunctionLocation.AudioServer
        );

        FunctionGroup focusFaderSetupOffFunctionGroup = new FunctionGroup(
            functionGroupSpecifier.ToFunctionGroupId(
                "MasterTile.FocusFaderSetupFunctions.Off"
            )
        );
        // The Off subgroup is attached under the name FocusFaderSetup and holds three entries:
        // combined focus call, setup and lock state.
        focusFaderSetupFunctionGroup.AddFunctionGroup(focusFaderSetupOffFunctionGroup, "FocusFaderSetup");
        focusFaderSetupOffFunctionGroup.AddFunction(
            "CombinedFocusCallFunction",
            null,
            null,
            null,
            AssignerFunctionLocation.AudioServer
        );
        focusFaderSetupOffFunctionGroup.AddFunction(
            "FocusFaderSetup",
            null,
            null,
            null,
            AssignerFunctionLocation.AudioServer
        );
        focusFaderSetupOffFunctionGroup.AddFunction(
            "FocusFaderLockState",
            null,
            null,
            null,
            AssignerFunctionLocation.AudioServer
        );

        // The On group has three entries to match the Off subgroup. They are FocusFaderSetup
        // twice, then an empty entry in the third position, where the Off subgroup has
        // FocusFaderLockState.
        FunctionGroup focusFaderSetupOnFunctionGroup = new(
            functionGroupSpecifier.ToFunctionGroupId(
                "MasterTile.FocusFaderSetupFunctions.On"));
        focusFaderSetupOnFunctionGroup.AddFunction(
            "FocusFaderSetup",
            null,
            null,
            null,
            AssignerFunctionLocation.AudioServer
        );
        focusFaderSetupOnFunctionGroup.AddFunction(
            "FocusFaderSetup",
            null,
            null,
            null,
            AssignerFunctionLocation.AudioServer
        );
        focusFaderSetupOnFunctionGroup.AddFunction(NoFunctionId);
    }
}
