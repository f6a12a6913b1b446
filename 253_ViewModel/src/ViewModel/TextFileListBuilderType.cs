/*
 * Builds a "Console Functions" menu tree the first time ConsoleFunctionsBranch is read. It holds
 * one submenu per single-controller interface regular. Depending on option flags, each submenu
 * gets rehearse-mode soft keys, then one mute-group master switch per visible mute group, then an
 * optional Loudness Meters submenu. The tree is cached in a private field that this class never
 * clears, so later option or path map changes do not reach an already built tree. CloseVector
 * separately builds a four-item Automation menu for one interface.
 */
using Options;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal sealed class TextFileListBuilderType : MenuProviderBuilderType
    {
        /// <summary>
        /// Stays null until the first read of ConsoleFunctionsBranch.
        /// </summary>
        private MenuListNode consoleFunctionsBranch;

        public MenuListNode ConsoleFunctionsBranch
        {
            get
            {
                if (consoleFunctionsBranch == null)
                {
                    BuildConsoleFunctionsBranch();
                }
                return consoleFunctionsBranch;
            }
        }

        /// <summary>
        /// Each of the four cue items targets interfaceName as its regular with a second number of
        /// 0. Its label is prefixed with parentName, so "Console 2" gives "Console 2: Fire Cue".
        /// </summary>
        private MenuListNode CloseVector(string parentName, int interfaceName)
        {
            var automationMenu = MenuProviderBuilderType.SortCondition("Automation");

            var fireCueMenuItem = new SoftKeyFunctionMenuItem("Fire Cue", "Cue Navigator Fire", AssignerRegularity.SingleControllerInterface,
                interfaceName, 0, AssignerFunctionLocation.EveryWhere, false, parentName + ": Fire Cue","");
            automationMenu.AddChild(new FunctionMenuListNode(fireCueMenuItem));

            var fireNextMenuItem = new SoftKeyFunctionMenuItem("Fire Next", "Cue Navigator Fire Next", AssignerRegularity.SingleControllerInterface,
            interfaceName, 0, AssignerFunctionLocation.EveryWhere, false, parentName + ": Fire Next","");
            automationMenu.AddChild(new FunctionMenuListNode(fireNextMenuItem));

            var firePrevMenuItem = new SoftKeyFunctionMenuItem("Fire Prev", "Cue Navigator Fire Prev", AssignerRegularity.SingleControllerInterface,
            interfaceName, 0, AssignerFunctionLocation.EveryWhere, false, parentName + ": Fire Prev","");
            automationMenu.AddChild(new FunctionMenuListNode(firePrevMenuItem));

            var undoFireMenuItem = new SoftKeyFunctionMenuItem("Undo Fire", "Cue Navigator Undo Fire", AssignerRegularity.SingleControllerInterface,
            interfaceName, 0, AssignerFunctionLocation.EveryWhere, false, parentName + ": Undo Fire","");
            automationMenu.AddChild(new FunctionMenuListNode(undoFireMenuItem));

            return automationMenu;
        }

        private void BuildConsoleFunctionsBranch()
        {
            // This second null check makes a direct call harmless once the branch exists.
            if (this.consoleFunctionsBranch == null)
            {
                this.consoleFunctionsBranch = MenuProviderBuilderType.SortCondition("Console Functions");
                // Build Console Functions menu.

                foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.SingleControllerInterface))
                {
                    var consoleName = "Console " + regular;
                    var consoleMenu = MenuProviderBuilderType.SortCondition(consoleName);

                    // The two flags are independent. With both set, a console gets two items shown
                    // as "Rehearse Mode", bound to GlobalRehearseMode and RehearseMode, with
                    // labels ending in "Rehearse" and "Rehearse Mode".
                    if (Options.Options.HasPerRecorderRehearseMode)
                    {
                        var rehearseModeMenuItem = new SoftKeyFunctionMenuItem("Rehearse Mode", "GlobalRehearseMode", AssignerRegularity.SingleControllerInterface,
                            regular, 0, AssignerFunctionLocation.EveryWhere, false, consoleName + ": Rehearse","");
                        consoleMenu.AddChild(new FunctionMenuListNode(rehearseModeMenuItem));
                    }
                    if (Options.Options.HasGlobalRecordReturnInSwitching)
                    {
                        var rehearseModeMenuItem = new SoftKeyFunctionMenuItem("Rehearse Mode", "RehearseMode", AssignerRegularity.SingleControllerInterface,
                            regular, 0, AssignerFunctionLocation.EveryWhere, false, consoleName + ": Rehearse Mode", "");
                        consoleMenu.AddChild(new FunctionMenuListNode(rehearseModeMenuItem));
                    }

                    // Add Console Functions>Console {regular}>Mute Group {regular path}
                    var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.MuteGrouping);

                    // Order by the path's displayed number not the regular number
                    var displayedPaths = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.MuteGrouping);
                    // The mute group map is read again for each console, so every console lists
                    // the same groups in displayed-number order.
                    foreach (var displayedPath in displayedPaths)
                    {
                        var regularPath = displayToRegular[displayedPath];

                        // The item shows the regular path, not the displayed number. For example,
                        // display 1 mapped to regular 4 on console 2 gives "Mute Group 4" with the
                        // label "Console 2: MG4", and the second number of the item is 4.
                        var mgControlMenuItem = new SoftKeyFunctionMenuItem("Mute Group " + regularPath, "MuteGroupingMasterSwitch", AssignerRegularity.SingleControllerInterface,
                            regular, regularPath, AssignerFunctionLocation.EveryWhere, false, consoleName + ": MG" + regularPath,"");
                        consoleMenu.AddChild(new FunctionMenuListNode(mgControlMenuItem));
                    }

                    // If HasLoudnessMeters, Add Console Functions>Console {regular}>Loudness Meters menu
                    if (Options.Options.HasLoudnessMeters)
                    {
                        // Added after the mute group items, so it is the last child of each
                        // console submenu.
                        var loudnessControlsMenu = MenuProviderBuilderType.SortCondition("Loudness Meters");
                        var globalFunctions = new[] {
                            new { DisplayName = "Global Start", FnName = "LoudnessMeterGlobalStart" },
                            new { DisplayName = "Global Stop",  FnName = "LoudnessMeterGlobalStop" },
                            new { DisplayName = "Global Reset", FnName = "LoudnessMeterGlobalReset" }
                        };
                        foreach (var f in globalFunctions)
                        {
                            // These items use regular 0, and their labels lack the console prefix,
                            // so every console submenu carries identical global loudness keys.
                            loudnessControlsMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                                f.DisplayName, f.FnName, AssignerRegularity.SingleControllerInterface,
                                0, 0, AssignerFunctionLocation.EveryWhere,
                                false, "Loudness Meters: " + f.DisplayName,"")));
                        }
                        consoleMenu.AddChild(loudnessControlsMenu);
                    }
                    // Console submenus are appended in the order AllRegulars returns them.
                    this.consoleFunctionsBranch.AddChild(consoleMenu);
                }
            }
        }
    }
}
