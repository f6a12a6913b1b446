/*
 * Builds the per-master function groups that drive the master tile hardware tests, all from one
 * FunctionGroupSpecifier of AssignerRegularity.PerMaster with both numeric arguments 0. Each group
 * is identified by a name passed through that specifier, filled by calls to the builder's
 * AddFunction with a test function name and usually an index, and in some cases nested inside
 * another group. Keypad, encoder, solo, cue nav, mute user switch and fader tests are built as
 * separate groups within the one method. The nesting is set only through AddFunctionGroup calls,
 * so the tree's shape follows which group each child is added to.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using static PRIRORA.AssignerGroups.GroupBuilderNetworkLocationHelpers;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    internal partial class TilesGroups : GroupBuilder
    {
        #region master tile tests

        /// <summary>
        /// Creates every group as a local variable and connects children to parents with
        /// AddFunctionGroup; groups not added to another group here remain top-level roots of their
        /// own tree.
        /// </summary>
        private void BuildMasterTileTestFunctionGroups()
        {
            // Every group below except the per-switch mute groups gets its ID from this one
            // specifier, so changing its regularity or numbers changes the ID of all of them at
            // once.
            FunctionGroupSpecifier masterTileTestFunctionGroupSpecifier = new FunctionGroupSpecifier(AssignerRegularity.PerMaster, 0, 0);

            // The Keypad test functions - trigger for Keypad LED ring colour cycle test.
            FunctionGroup keypadTestFunctionGroup = new FunctionGroup(
                masterTileTestFunctionGroupSpecifier.ToFunctionGroupId(
                    "MasterTile.KeypadTestFunctions"));
            // Adds push switch test functions with indices 0 to 11, twelve in all; the next push
            // switch index used is 12, in the encoder group below.
            for (int i = 0; i < 12; ++i)
                AddFunction(keypadTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: i);

            // The SoloSelector Functions.
            FunctionGroup masterTileTestFunctionGroup = new FunctionGroup(
                masterTileTestFunctionGroupSpecifier.ToFunctionGroupId(
                    "MasterTileTestFunctions"));
            // Solo Selector In Functions.
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestEncoderFunction");
            // Each encoder index from 0 to 3 gets the plain, Switch and Touch functions in turn,
            // and its Switch function is then added once more straight after, under the next
            // section's heading, so every Switch entry appears twice.
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestEncoderFunction.Switch");
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestEncoderFunction.Touch");
            // Solo Selector Mute Functions.
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestEncoderFunction.Switch");
            // The encoder index rises by one per section, from 1 for Mute up to 3 for Listen and
            // Break; the Solo section adds only the repeated Switch of index 3.
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestEncoderFunction", index: 1);
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestEncoderFunction.Switch", index: 1);
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestEncoderFunction.Touch", index: 1);
            // Solo Selector Listen Functions.
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestEncoderFunction.Switch", index: 1);
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestEncoderFunction", index: 2);
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestEncoderFunction.Switch", index: 2);
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestEncoderFunction.Touch", index: 2);
            // Solo Selector Break Functions.
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestEncoderFunction.Switch", index: 2);
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestEncoderFunction", index: 3);
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestEncoderFunction.Switch", index: 3);
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestEncoderFunction.Touch", index: 3);
            // Solo Selector Solo Functions.
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestEncoderFunction.Switch", index: 3);
            // Move onto next set of colour funcitons for SoloSelectors.
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 12);
            // Then re-trigger the SSC states to reinit all the firmware colour settings
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 13);
            // Push switch indices 13, 14 and 15 continue the numbering in order from 12, with no
            // gap.
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 14);
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 15);

            // "Solo" colours.
            FunctionGroup soloTestFunctionGroup = new FunctionGroup(
                masterTileTestFunctionGroupSpecifier.ToFunctionGroupId(
                    "MasterTileSoloSelectorsTestFunctions"));
            // The solo group is nested inside the main test group at this point, after the direct
            // functions up to index 15 and before the later direct functions from index 21.
            masterTileTestFunctionGroup.AddFunctionGroup(soloTestFunctionGroup);
            // Indices 16 and 17 belong to the nested solo group, not to the main group.
            AddFunction(soloTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 16);
            AddFunction(soloTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 17);
            // Move to solo overlay colors.
            FunctionGroup soloGreenTestFunctionGroup = new FunctionGroup(
                masterTileTestFunctionGroupSpecifier.ToFunctionGroupId(
                    "MasterTile.SoloTestFunctions"));
            masterTileTestFunctionGroup.AddFunctionGroup(soloGreenTestFunctionGroup);
            // The bound is inclusive, so indices 18, 19 and 20 go into this second nested group,
            // three functions.
            for (int i = 18; i <= 20; ++i)
                AddFunction(soloGreenTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: i);

            // Now reapply the solo ssc states so that the SoloSelector colors go back to normal.
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 21);
            // Index 21 is added twice in a row to the main group; the same name and index can
            // appear more than once in one group.
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 21);
            // Restart the grey test routine.
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 22);
            // Indices 22 through 29 are added one by one to the main group, ending just before 30,
            // which is used by the cue nav group.
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 23);
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 24);
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 25);
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 26);
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 27);
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 28);
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 29);

            // The Cue nav test functions.
            FunctionGroup cueNavTestFunctionGroup = new FunctionGroup(masterTileTestFunctionGroupSpecifier.ToFunctionGroupId("MasterTileTestFunctions.CueNavEnabled"));
            // The mute group select button.
            AddFunction(cueNavTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 30);
            // The mute display button.
            AddFunction(cueNavTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 31);
            // The display functions.
            AddFunction(cueNavTestFunctionGroup, "MasterTile.TestPushSwitchFunctionWithDisplay");
            // The cue nav group is attached only after its own three functions are added, and the
            // two LED functions that follow go to the main group, not to the cue nav group.
            masterTileTestFunctionGroup.AddFunctionGroup(cueNavTestFunctionGroup);
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestPushSwitchFunctionWithDisplay.LED1");
            AddFunction(masterTileTestFunctionGroup, "MasterTile.TestPushSwitchFunctionWithDisplay.LED2");

            // The Mute user switch functions.
            FunctionGroup muteUserFunctionGroup = new FunctionGroup(
                masterTileTestFunctionGroupSpecifier.ToFunctionGroupId(
                    "MasterTile.MuteUserTestFunctions"));
            // The mute user group holds these three functions directly, with no index given, and
            // then holds the nested group of all mute user switches.
            AddFunction(muteUserFunctionGroup, "MasterTile.MuteUserTestPushSwitchFunction");
            AddFunction(muteUserFunctionGroup, "MasterTile.MuteUserTestPushSwitchFunction.LED1");
            AddFunction(muteUserFunctionGroup, "MasterTile.MuteUserTestPushSwitchFunction.LED2");
            
            // The Mute User Switches.
            FunctionGroup muteUserSwitchesTestFunctionGroup = new FunctionGroup(
                masterTileTestFunctionGroupSpecifier.ToFunctionGroupId(
                    "MasterTile.MuteUserSwitchesTestFunctions"));
            // Each per-switch group created in the loop goes into this container group, which in
            // turn sits under the mute user group.
            muteUserFunctionGroup.AddFunctionGroup(muteUserSwitchesTestFunctionGroup);
            // The loop counter is 1-based because it also serves as the per-switch group's number;
            // with NumMuteUserSwitches at zero no per-switch groups are made and the container
            // stays empty.
            for (int i = 1; i <= NumMuteUserSwitches; ++i)
            {
                // Converts the 1-based counter to a 0-based switch position, so i of 1 gives 0.
                int switchIndex = i - 1;
                // Offsets the switch position past push switch indices 30 and 31 used above: i of
                // 1 gives 32, i of 3 gives 34; with more than ten switches the index would reach
                // 42, which the master fader setup group also uses.
                int uxMuteSwitchIndex = switchIndex + 32;
                // Unlike the other groups, this one is built from a fixed name plus PerMaster, 0
                // and the 1-based counter instead of the shared specifier, so each switch gets its
                // own group number.
                FunctionGroup muteUserSwitchTestFunctionGroup = new FunctionGroup(
                    "MuteGroupMasterTestFunction",
                    AssignerRegularity.PerMaster,
                    0,
                    i);
                // Both functions below pass the regularity, 0 and the computed index explicitly,
                // and both use the same index for one switch.
                muteUserSwitchesTestFunctionGroup.AddFunctionGroup(muteUserSwitchTestFunctionGroup);
                // The switch colour and push functions.
                AddFunction(muteUserSwitchTestFunctionGroup, "MasterTile.TestPushSwitchFunction", AssignerRegularity.PerMaster, 0, uxMuteSwitchIndex);
                // The input connected and hold status indicator colour and flash functions.
                AddFunction(muteUserSwitchTestFunctionGroup, "MasterTile.TestPushSwitchFunction", AssignerRegularity.PerMaster, 0, uxMuteSwitchIndex);
            }

            // Master channel group test functions.
            FunctionGroup masterFaderSetupTestFunctionGroup = new FunctionGroup(
                masterTileTestFunctionGroupSpecifier.ToFunctionGroupId(
                    "MasterTile.MasterFaderSetupTestFunctions"));
            // Puts NoFunctionId into the group through the group's own AddFunction, not the
            // builder helper, ahead of the nested per-mode group.
            masterFaderSetupTestFunctionGroup.AddFunction(NoFunctionId);
            FunctionGroup masterFaderSetupTestPerModeFunctionGroup = new FunctionGroup(
                masterTileTestFunctionGroupSpecifier.ToFunctionGroupId(
                    "MasterTile.MasterFaderSetupTestPerModeFunctions"));
            // The per-mode group, holding index 42 twice, is the only child of the setup group
            // besides the NoFunctionId entry.
            masterFaderSetupTestFunctionGroup.AddFunctionGroup(masterFaderSetupTestPerModeFunctionGroup);
            // The Master channel setup button.
            AddFunction(masterFaderSetupTestPerModeFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 42);
            AddFunction(masterFaderSetupTestPerModeFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 42);

            // Focus to a Master channel setup test functions.
            FunctionGroup focusFaderSetupTestFunctionGroup = new FunctionGroup(
                masterTileTestFunctionGroupSpecifier.ToFunctionGroupId(
                    "MasterTile.FocusFaderSetupTestFunctions"));
            // Same layout as the master fader setup group above: a NoFunctionId entry first, then
            // a nested per-mode group.
            focusFaderSetupTestFunctionGroup.AddFunction(NoFunctionId);
            FunctionGroup focusFaderSetupTestPerModeFunctionGroup = new FunctionGroup(
                masterTileTestFunctionGroupSpecifier.ToFunctionGroupId(
                    "MasterTile.FocusFaderSetupTestPerModeFunctions"));
            focusFaderSetupTestFunctionGroup.AddFunctionGroup(focusFaderSetupTestPerModeFunctionGroup);
            // The Master channel setup button.
            AddFunction(focusFaderSetupTestPerModeFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 46); // Focus button.
            // The focus, setup and listen entries all use push switch index 46, so the three
            // differ only in their position in the group.
            AddFunction(focusFaderSetupTestPerModeFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 46); // Setup button.
            AddFunction(focusFaderSetupTestPerModeFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 46); // Listen button.

            // Master fader control test functions.
            FunctionGroup masterFaderTestFunctionGroup = new FunctionGroup(masterTileTestFunctionGroupSpecifier.ToFunctionGroupId("MasterTile.MasterFaderTestFunctions"));
            // Selection switch.
            AddFunction(masterFaderTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 43);
            // Content.
            FunctionGroup queryFunctionGroup = new FunctionGroup(
                masterTileTestFunctionGroupSpecifier.ToFunctionGroupId(
                    "MasterTile.MasterFaderTestFunctions.Query"));
            // The query group sits under the master fader group and contains only the nested
            // content group, which holds index 44 twice.
            masterFaderTestFunctionGroup.AddFunctionGroup(queryFunctionGroup);
            FunctionGroup queryContentFunctionGroup = new FunctionGroup(
                masterTileTestFunctionGroupSpecifier.ToFunctionGroupId(
                    "MasterTile.MasterFaderTestFunctions.Query.Content"));
            queryFunctionGroup.AddFunctionGroup(queryContentFunctionGroup);
            AddFunction(queryContentFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 44);
            AddFunction(queryContentFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 44);
            // Index 45 goes straight into the master fader group, after the query group was
            // attached, not into the query or content group.
            AddFunction(masterFaderTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 45);
            // Gain fader.
            AddFunction(masterFaderTestFunctionGroup, "MasterTile.TestFaderFunction", index: 1);
            // The master fader group uses fader index 1 for every fader function, with the plain
            // fader function added twice before the Signal, Gate and Comp variants.
            AddFunction(masterFaderTestFunctionGroup, "MasterTile.TestFaderFunction", index: 1);
            AddFunction(masterFaderTestFunctionGroup, "MasterTile.TestFaderFunction.Signal", index: 1);
            AddFunction(masterFaderTestFunctionGroup, "MasterTile.TestFaderFunction.Gate", index: 1);
            AddFunction(masterFaderTestFunctionGroup, "MasterTile.TestFaderFunction.Comp", index: 1);

            // Focus to a Master channel fader control test functions.
            FunctionGroup focusFaderTestFunctionGroup = new FunctionGroup(
                masterTileTestFunctionGroupSpecifier.ToFunctionGroupId(
                    "MasterTile.FocusFaderTestFunctions"));
            // The focus fader group repeats the master fader layout with push switch indices 47,
            // 48 and 49 in place of 43, 44 and 45.
            AddFunction(focusFaderTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 47);
            FunctionGroup focusFaderQueryFunctionGroup = new FunctionGroup(
                masterTileTestFunctionGroupSpecifier.ToFunctionGroupId(
                    "MasterTile.FocusFaderTestFunctions.Query"));
            focusFaderTestFunctionGroup.AddFunctionGroup(focusFaderQueryFunctionGroup);
            FunctionGroup focusFaderQueryContentFunctionGroup = new FunctionGroup(
                masterTileTestFunctionGroupSpecifier.ToFunctionGroupId(
                    "MasterTile.FocusFaderTestFunctions.Query.Content"));
            focusFaderQueryFunctionGroup.AddFunctionGroup(focusFaderQueryContentFunctionGroup);
            AddFunction(focusFaderQueryContentFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 48);
            AddFunction(focusFaderQueryContentFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 48);
            AddFunction(focusFaderTestFunctionGroup, "MasterTile.TestPushSwitchFunction", index: 49);
            // This first fader function is added without an index, and the four after it pass
            // index 0, where the master fader group used index 1.
            AddFunction(focusFaderTestFunctionGroup, "MasterTile.TestFaderFunction");
            AddFunction(focusFaderTestFunctionGroup, "MasterTile.TestFaderFunction", index: 0);
            AddFunction(focusFaderTestFunctionGroup, "MasterTile.TestFaderFunction.Signal", index: 0);
            AddFunction(focusFaderTestFunctionGroup, "MasterTile.TestFaderFunction.Gate", index: 0);
            AddFunction(focusFaderTestFunctionGroup, "MasterTile.TestFaderFunction.Comp", index: 0);
        }
        #endregion
    }
}
