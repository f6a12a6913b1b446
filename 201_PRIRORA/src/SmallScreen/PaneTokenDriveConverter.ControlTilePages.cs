/*
 * Builds the function-group trees for five control-tile encoder pages: home, mute group masters,
 * user buttons, menu buttons and automation. Each page is a chain of page, subpage and slot group.
 * The slot group gets its children in slot order, and AddBlankFunctionGroup fills the slots that
 * carry nothing. Every filled slot holds four function entries: one real or placeholder function
 * and three NoFunctionId fillers. User and menu button slots are also passed to the shared
 * SlaveSoftKeyFunctionGroups instance under their SoftKeyGroupId. Four pages pad from slot 13 up
 * to NumberOfPaneTokenDriveParamDials, and the automation page does not.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.SoftKeys;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.ProjectLib;
using PRIRORA.ControlSurfaceInfo;

namespace SmallScreen
{
    internal partial class PaneTokenDriveConverter : GroupBuilder
    {
        /// <summary>
        /// Builds the five pages one after another. A slot's number comes only from how many
        /// children were added to its group before it. Inserting, removing or reordering any
        /// AddFunctionGroup or AddBlankFunctionGroup call therefore shifts every later slot on that
        /// group. The only outside inputs are NumberOfPaneTokenDriveParamDials, the shared soft-key
        /// instance and the soft-key index lookup.
        /// </summary>
        private void JoinPartition()
        {
            // Each page and subpage holds exactly one child, so the slots sit two levels below the
            // page object. The chain here is controlTilesPages, then controlTilesSubpage, then
            // home.
            FunctionGroup controlTilesPages = new FunctionGroup("ControlTilePathEncodersFunctions.HomePage", AssignerRegularity.PerConsole, 0, 0);
            FunctionGroup controlTilesSubpage = new FunctionGroup("ControlTilePathEncodersFunctions.HomeSubPage", AssignerRegularity.PerConsole, 0, 0);
            controlTilesPages.AddFunctionGroup(controlTilesSubpage);

            FunctionGroup home = new FunctionGroup("ControlTilePathEncodersFunctions.HomeGroup", AssignerRegularity.PerConsole, 0, 0);
            controlTilesSubpage.AddFunctionGroup(home);

            // The loop runs seven times, for index 1 to 7, so home slots 1 to 7 are blank. The
            // index is only a counter and is not passed to anything.
            for (int index = 1; index <= 7; index++)
            {
                home.AddBlankFunctionGroup();
            }

            // Seven blanks come before this group, so R2 takes slot 8. R3 to R6 then follow in
            // slots 9 to 12.
            FunctionGroup functionGroup = new FunctionGroup("CTPEFuncs.Home.R2", AssignerRegularity.PerConsole, 0, 0);
            home.AddFunctionGroup(functionGroup);
            // The real function goes in the first of the slot's four entries, with configuration
            // index 0 and location Here. Each of R2 to R6 on this page follows the same shape and
            // differs only in the function name.
            functionGroup.AddFunction("SelectControlTileEQ", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            // The three NoFunctionId entries keep this slot at four entries, the same as every
            // other filled slot in the method.
            functionGroup.AddFunction(NoFunctionId);
            functionGroup.AddFunction(NoFunctionId);
            functionGroup.AddFunction(NoFunctionId);

            functionGroup = new FunctionGroup("CTPEFuncs.Home.R3", AssignerRegularity.PerConsole, 0, 0);
            home.AddFunctionGroup(functionGroup);
            functionGroup.AddFunction("SelectControlTileMuteGroupMasters", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            functionGroup.AddFunction(NoFunctionId);
            functionGroup.AddFunction(NoFunctionId);
            functionGroup.AddFunction(NoFunctionId);

            functionGroup = new FunctionGroup("CTPEFuncs.Home.R4", AssignerRegularity.PerConsole, 0, 0);
            home.AddFunctionGroup(functionGroup);
            functionGroup.AddFunction("SelectControlTileUserButtons", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            functionGroup.AddFunction(NoFunctionId);
            functionGroup.AddFunction(NoFunctionId);
            functionGroup.AddFunction(NoFunctionId);

            functionGroup = new FunctionGroup("CTPEFuncs.Home.R5", AssignerRegularity.PerConsole, 0, 0);
            home.AddFunctionGroup(functionGroup);
            functionGroup.AddFunction("SelectControlTileMenuButtons", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            functionGroup.AddFunction(NoFunctionId);
            functionGroup.AddFunction(NoFunctionId);
            functionGroup.AddFunction(NoFunctionId);

            functionGroup = new FunctionGroup("CTPEFuncs.Home.R6", AssignerRegularity.PerConsole, 0, 0);
            home.AddFunctionGroup(functionGroup);
            functionGroup.AddFunction("SelectControlTileAutomation", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            functionGroup.AddFunction(NoFunctionId);
            functionGroup.AddFunction(NoFunctionId);
            functionGroup.AddFunction(NoFunctionId);

            // Slots 8 to 12 are R2 to R6, so blank padding starts at 13. It runs up to
            // NumberOfPaneTokenDriveParamDials inclusive. If NumberOfPaneTokenDriveParamDials is below 13, the loop adds nothing
            // and the group ends at slot 12. The same padding closes the mute, user and menu
            // groups.
            for (int index = 13; index <= NumberOfPaneTokenDriveParamDials; index++)
            {
                home.AddBlankFunctionGroup();
            }

            FunctionGroup muteGroupsPage = new FunctionGroup("ControlTilePathEncodersFunctions.MuteGroupMastersPage", AssignerRegularity.PerConsole, 0, 0);
            FunctionGroup muteGroupsSubPage = new FunctionGroup("ControlTilePathEncodersFunctions.MuteGroupMastersSubPage", AssignerRegularity.PerConsole, 0, 0);
            muteGroupsPage.AddFunctionGroup(muteGroupsSubPage);

            FunctionGroup muteGroupsMasterGroup = new FunctionGroup("ControlTilePathEncodersFunctions.MuteGroupsMasterGroup", AssignerRegularity.PerConsole, 0, 0);
            muteGroupsSubPage.AddFunctionGroup(muteGroupsMasterGroup);

            // Slot 1 is left blank, so the first mute group lands in slot 2 and lines up with the
            // L2 label.
            muteGroupsMasterGroup.AddBlankFunctionGroup();

            // Fills the left column, slots 2 to 6. The row label is muteIndex + 1. For example,
            // muteIndex 1 gives L2 in slot 2, and muteIndex 5 gives L6 in slot 6.
            for (int muteIndex = 1; muteIndex <= 5; muteIndex++)
            {
                int row = muteIndex + 1;
                FunctionGroup muteGroup = new FunctionGroup("CTPEFuncs.MuteGroups.L" + row, AssignerRegularity.PerConsole, 0, 0);
                muteGroupsMasterGroup.AddFunctionGroup(muteGroup);
                // muteIndex goes in as the fourth argument. Each slot's MuteGroupingMasterSwitch
                // therefore gets its own index, 1 to 5 on the left and 6 to 10 on the right, with
                // location AudioServer rather than Here.
                muteGroup.AddFunction("MuteGroupingMasterSwitch", AssignerRegularity.PerConsole, 0, muteIndex, AssignerFunctionLocation.AudioServer);
                muteGroup.AddFunction(NoFunctionId);
                muteGroup.AddFunction(NoFunctionId);
                muteGroup.AddFunction(NoFunctionId);
            }

            // This blank takes slot 7 and separates the two columns. Without it, R2 would fall
            // into slot 7 and the right column would shift by one against the home page's R2 to R6
            // in slots 8 to 12.
            muteGroupsMasterGroup.AddBlankFunctionGroup();

            // Fills the right column with mute indices 6 to 10, which continue the numbering from
            // the left column.
            for (int muteIndex = 6; muteIndex <= 10; muteIndex++)
            {
                // The label number is muteIndex - 4. For example, muteIndex 6 gives R2 in slot 8,
                // and muteIndex 10 gives R6 in slot 12.
                int button = muteIndex - 4;
                FunctionGroup muteGroup = new FunctionGroup("CTPEFuncs.MuteGroups.R" + button, AssignerRegularity.PerConsole, 0, 0);
                muteGroupsMasterGroup.AddFunctionGroup(muteGroup);
                muteGroup.AddFunction("MuteGroupingMasterSwitch", AssignerRegularity.PerConsole, 0, muteIndex, AssignerFunctionLocation.AudioServer);
                muteGroup.AddFunction(NoFunctionId);
                muteGroup.AddFunction(NoFunctionId);
                muteGroup.AddFunction(NoFunctionId);
            }

            // Same padding as on the home page: blanks from slot 13 up to
            // NumberOfPaneTokenDriveParamDials inclusive. Nothing is added when the dial count is
            // 12 or less.
            for (int index = 13; index <= NumberOfPaneTokenDriveParamDials; index++)
            {
                muteGroupsMasterGroup.AddBlankFunctionGroup();
            }

            FunctionGroup functionButtonsPage = new FunctionGroup("ControlTilePathEncodersFunctions.UserButtonsPage", AssignerRegularity.PerConsole, 0, 0);
            FunctionGroup functionButtonsSubPage = new FunctionGroup("ControlTilePathEncodersFunctions.UserButtonsSubPage", AssignerRegularity.PerConsole, 0, 0);
            functionButtonsPage.AddFunctionGroup(functionButtonsSubPage);

            FunctionGroup functionButtons = new FunctionGroup("ControlTilePathEncodersFunctions.UserButtonsGroup", AssignerRegularity.PerConsole, 0, 0);
            functionButtonsSubPage.AddFunctionGroup(functionButtons);

            // Reads the shared instance and discards the result, so the property getter runs
            // before any user-button group is built. Each registration below reads TheInstance
            // again rather than keeping this value.
            _ = SlaveSoftKeyFunctionGroups.TheInstance;
            // MuteUser applies to all ten user-button slots. This variable is reassigned to Menu
            // further down, so every user-button call must come before that reassignment.
            SoftKeyGroupId softKeyGroupId = SoftKeyGroupId.MuteUser;
            // Slot 1 blank, so L2 lands in slot 2, as on the mute page.
            functionButtons.AddBlankFunctionGroup();

            // SoftKeyFunctionGroup is used here instead of FunctionGroup. Its first entry is a
            // placeholder built from a soft-key index rather than a named function. The
            // configuration index goes up by one per filled slot across both columns: L2 to L6 use
            // 1 to 5, and R2 to R6 use 6 to 10.
            SoftKeyFunctionGroup userButtonGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.L2", AssignerRegularity.PerConsole, 0, 0);
            functionButtons.AddFunctionGroup(userButtonGroup);
            // The placeholder's value comes from GetSoftKeyIndexForConfigurationIndex with
            // MuteUser and this slot's configuration index, here 1 for L2.
            userButtonGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 1));
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            // The same group object is now attached to functionButtons and registered with the
            // shared instance under MuteUser. The slot is added to the page before it is
            // registered.
            SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(softKeyGroupId, userButtonGroup);

            userButtonGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.L3", AssignerRegularity.PerConsole, 0, 0);
            functionButtons.AddFunctionGroup(userButtonGroup);
            userButtonGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 2));
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(softKeyGroupId, userButtonGroup);

            userButtonGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.L4", AssignerRegularity.PerConsole, 0, 0);
            functionButtons.AddFunctionGroup(userButtonGroup);
            userButtonGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 3));
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(softKeyGroupId, userButtonGroup);

            userButtonGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.L5", AssignerRegularity.PerConsole, 0, 0);
            functionButtons.AddFunctionGroup(userButtonGroup);
            userButtonGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 4));
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(softKeyGroupId, userButtonGroup);

            userButtonGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.L6", AssignerRegularity.PerConsole, 0, 0);
            functionButtons.AddFunctionGroup(userButtonGroup);
            userButtonGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 5));
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(softKeyGroupId, userButtonGroup);

            // Blank slot 7 between the columns, so R2 takes slot 8.
            functionButtons.AddBlankFunctionGroup();

            userButtonGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.R2", AssignerRegularity.PerConsole, 0, 0);
            functionButtons.AddFunctionGroup(userButtonGroup);
            // The right column carries on the configuration count from the left, so R2 uses 6.
            // Tracing forward, R4 in slot 10 uses 8 and R6 in slot 12 uses 10.
            userButtonGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 6));
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(softKeyGroupId, userButtonGroup);

            userButtonGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.R3", AssignerRegularity.PerConsole, 0, 0);
            functionButtons.AddFunctionGroup(userButtonGroup);
            userButtonGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 7));
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(softKeyGroupId, userButtonGroup);

            userButtonGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.R4", AssignerRegularity.PerConsole, 0, 0);
            functionButtons.AddFunctionGroup(userButtonGroup);
            userButtonGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 8));
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(softKeyGroupId, userButtonGroup);

            userButtonGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.R5", AssignerRegularity.PerConsole, 0, 0);
            functionButtons.AddFunctionGroup(userButtonGroup);
            userButtonGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 9));
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(softKeyGroupId, userButtonGroup);

            userButtonGroup = new SoftKeyFunctionGroup("CTPEFuncs.UserButtons.R6", AssignerRegularity.PerConsole, 0, 0);
            functionButtons.AddFunctionGroup(userButtonGroup);
            userButtonGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 10));
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            userButtonGroup.AddFunction(NoFunctionId);
            // Last user-button registration; ten groups in all go to the shared instance under
            // MuteUser.
            SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(softKeyGroupId, userButtonGroup);

            // Pads the user-button group from slot 13 up to NumberOfPaneTokenDriveParamDials,
            // matching the home and mute pages.
            for (int index = 13; index <= NumberOfPaneTokenDriveParamDials; index++)
            {
                functionButtons.AddBlankFunctionGroup();
            }

            FunctionGroup menuPage = new FunctionGroup("ControlTilePathEncodersFunctions.MenuButtonsPage", AssignerRegularity.PerConsole, 0, 0);
            FunctionGroup menuSubPage = new FunctionGroup("ControlTilePathEncodersFunctions.MenuButtonsSubPage", AssignerRegularity.PerConsole, 0, 0);
            menuPage.AddFunctionGroup(menuSubPage);

            FunctionGroup menuButtons = new FunctionGroup("ControlTilePathEncodersFunctions.MenuButtonsGroup", AssignerRegularity.PerConsole, 0, 0);
            menuSubPage.AddFunctionGroup(menuButtons);

            // The menu section keeps the shared instance in a local and registers through it,
            // where the user-button section read TheInstance on each call.
            SlaveSoftKeyFunctionGroups softKeyGroup = SlaveSoftKeyFunctionGroups.TheInstance;
            // From here on, every index lookup and registration uses Menu. The menu slots
            // therefore take their soft-key indices and registrations from a different group than
            // the user buttons, even though both use configuration indices 1 to 10.
            softKeyGroupId = SoftKeyGroupId.Menu;
            // Slot 1 blank, so menu L2 lands in slot 2.
            menuButtons.AddBlankFunctionGroup();

            SoftKeyFunctionGroup menuSoftKeyGroup = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.L2", AssignerRegularity.PerConsole, 0, 0);
            menuButtons.AddFunctionGroup(menuSoftKeyGroup);
            // Configuration index 1 under Menu. As with the user buttons, the index rises by one
            // per filled slot, 1 to 5 for L2 to L6.
            menuSoftKeyGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 1));
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            // Registers the menu group under Menu with the same shared instance, after it has been
            // attached to menuButtons.
            softKeyGroup.AddSoftKeyFunctionGroups(softKeyGroupId, menuSoftKeyGroup);

            menuSoftKeyGroup = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.L3", AssignerRegularity.PerConsole, 0, 0);
            menuButtons.AddFunctionGroup(menuSoftKeyGroup);
            menuSoftKeyGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 2));
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            softKeyGroup.AddSoftKeyFunctionGroups(softKeyGroupId, menuSoftKeyGroup);

            menuSoftKeyGroup = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.L4", AssignerRegularity.PerConsole, 0, 0);
            menuButtons.AddFunctionGroup(menuSoftKeyGroup);
            menuSoftKeyGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 3));
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            softKeyGroup.AddSoftKeyFunctionGroups(softKeyGroupId, menuSoftKeyGroup);

            menuSoftKeyGroup = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.L5", AssignerRegularity.PerConsole, 0, 0);
            menuButtons.AddFunctionGroup(menuSoftKeyGroup);
            menuSoftKeyGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 4));
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            softKeyGroup.AddSoftKeyFunctionGroups(softKeyGroupId, menuSoftKeyGroup);

            menuSoftKeyGroup = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.L6", AssignerRegularity.PerConsole, 0, 0);
            menuButtons.AddFunctionGroup(menuSoftKeyGroup);
            menuSoftKeyGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 5));
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            softKeyGroup.AddSoftKeyFunctionGroups(softKeyGroupId, menuSoftKeyGroup);

            // Blank slot 7, so menu R2 lands in slot 8 like the other pages' R2.
            menuButtons.AddBlankFunctionGroup();

            menuSoftKeyGroup = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.R2", AssignerRegularity.PerConsole, 0, 0);
            menuButtons.AddFunctionGroup(menuSoftKeyGroup);
            // The right column continues at configuration index 6. R6 at slot 12 ends at 10.
            menuSoftKeyGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 6));
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            softKeyGroup.AddSoftKeyFunctionGroups(softKeyGroupId, menuSoftKeyGroup);

            menuSoftKeyGroup = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.R3", AssignerRegularity.PerConsole, 0, 0);
            menuButtons.AddFunctionGroup(menuSoftKeyGroup);
            menuSoftKeyGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 7));
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            softKeyGroup.AddSoftKeyFunctionGroups(softKeyGroupId, menuSoftKeyGroup);

            menuSoftKeyGroup = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.R4", AssignerRegularity.PerConsole, 0, 0);
            menuButtons.AddFunctionGroup(menuSoftKeyGroup);
            menuSoftKeyGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 8));
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            softKeyGroup.AddSoftKeyFunctionGroups(softKeyGroupId, menuSoftKeyGroup);

            menuSoftKeyGroup = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.R5", AssignerRegularity.PerConsole, 0, 0);
            menuButtons.AddFunctionGroup(menuSoftKeyGroup);
            menuSoftKeyGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 9));
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            softKeyGroup.AddSoftKeyFunctionGroups(softKeyGroupId, menuSoftKeyGroup);

            menuSoftKeyGroup = new SoftKeyFunctionGroup("CTPEFuncs.MenuButtons.R6", AssignerRegularity.PerConsole, 0, 0);
            menuButtons.AddFunctionGroup(menuSoftKeyGroup);
            menuSoftKeyGroup.AddPlaceholderFunction(SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(softKeyGroupId, 10));
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            menuSoftKeyGroup.AddFunction(NoFunctionId);
            softKeyGroup.AddSoftKeyFunctionGroups(softKeyGroupId, menuSoftKeyGroup);

            // Same trailing padding as the other three grid pages. If
            // NumberOfPaneTokenDriveParamDials is 16, for example, slots 13 to 16 are blank.
            for (int index = 13; index <= NumberOfPaneTokenDriveParamDials; index++)
            {
                menuButtons.AddBlankFunctionGroup();
            }

            // The automation group follows its own layout. It fills slots 1 to 15 and ends with a
            // fixed blank, with no padding up to NumberOfPaneTokenDriveParamDials.
            FunctionGroup automationPage = new FunctionGroup("ControlTilePathEncodersFunctions.AutomationPage", AssignerRegularity.PerConsole, 0, 0);
            FunctionGroup automationSubPage = new FunctionGroup("ControlTilePathEncodersFunctions.AutomationSubPage", AssignerRegularity.PerConsole, 0, 0);
            automationPage.AddFunctionGroup(automationSubPage);

            FunctionGroup automationGroup = new FunctionGroup("ControlTilePathEncodersFunctions.AutomationGroup", AssignerRegularity.PerConsole, 0, 0);
            automationSubPage.AddFunctionGroup(automationGroup);

            // Unlike the other pages, slot 1 is filled rather than blank. L1 holds the Cue
            // Navigator Fire function at location AudioServer. The variable cueNavigatorGroup is
            // reused for R1 and B2, and each reuse is attached before its functions are added.
            FunctionGroup cueNavigatorGroup = new FunctionGroup("CTPEFuncs.Automation.L1", AssignerRegularity.PerConsole, 0, 0);
            automationGroup.AddFunctionGroup(cueNavigatorGroup);
            cueNavigatorGroup.AddFunction("Cue Navigator Fire", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            cueNavigatorGroup.AddFunction(NoFunctionId);
            cueNavigatorGroup.AddFunction(NoFunctionId);
            cueNavigatorGroup.AddFunction(NoFunctionId);

            // Five blanks, for index 2 to 6, fill slots 2 to 6.
            for (int index = 2; index <= 6; index++)
            {
                automationGroup.AddBlankFunctionGroup();
            }

            // R1 takes slot 7, the slot the other pages leave blank between their columns.
            cueNavigatorGroup = new FunctionGroup("CTPEFuncs.Automation.R1", AssignerRegularity.PerConsole, 0, 0);
            automationGroup.AddFunctionGroup(cueNavigatorGroup);
            // SceneListToggle uses location Here, while the two cue navigator functions on this
            // page use AudioServer.
            cueNavigatorGroup.AddFunction("SceneListToggle", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            cueNavigatorGroup.AddFunction(NoFunctionId);
            cueNavigatorGroup.AddFunction(NoFunctionId);
            cueNavigatorGroup.AddFunction(NoFunctionId);

            // Five more blanks, for index 8 to 12, fill slots 8 to 12. The loop bounds only count
            // and do not set slot numbers.
            for (int index = 8; index <= 12; index++)
            {
                automationGroup.AddBlankFunctionGroup();
            }

            // One blank for slot 13. It is a single fixed call, so changing
            // NumberOfPaneTokenDriveParamDials does not move B2.
            automationGroup.AddBlankFunctionGroup();

            // B2 takes slot 14. This is the only slot in the method where the real function is the
            // fourth entry, after three NoFunctionId fillers, instead of the first.
            cueNavigatorGroup = new FunctionGroup("CTPEFuncs.Automation.B2", AssignerRegularity.PerConsole, 0, 0);
            automationGroup.AddFunctionGroup(cueNavigatorGroup);
            cueNavigatorGroup.AddFunction(NoFunctionId);
            cueNavigatorGroup.AddFunction(NoFunctionId);
            cueNavigatorGroup.AddFunction(NoFunctionId);
            cueNavigatorGroup.AddFunction("Cue Navigator Scroll", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);

            // The blank at slot 15 is the group's last child, so the automation group always has
            // 15 slots.
            automationGroup.AddBlankFunctionGroup();
        }
    }
}
