/*
 * Builds and caches one "Console Functions" menu tree for each MenuListsManager.EventMenuType.
 * CheckContext takes syncLock, builds the tree for a type the first time that type is requested,
 * and returns the cached node after that. Option flags and display maps are therefore read only at
 * that first build. The build walks every Regular26 value and adds rehearse, production automation
 * and mute group items on each pass; the Tempo Link and Loudness Meters submenus are added on the
 * first pass only.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Slates;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal sealed class ConnectionTokenMemoryResolver : MenuItemAttributeMemoryResolver
    {
        /// <summary>
        /// Holds one root per event menu type. Entries are added and never removed, so each type is
        /// built at most once per instance.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> consoleFunctionsBranches = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
        private readonly object syncLock = new object();


        public ConnectionTokenMemoryResolver()
        {
        }


        public MenuListNode CheckContext(MenuListsManager.EventMenuType eventMenuType)
        {
            lock (syncLock)
            {
                // Checking and building under one lock keeps two threads from building the same
                // type twice.
                if (!consoleFunctionsBranches.ContainsKey(eventMenuType))
                    BuildConsoleFunctionsBranch(eventMenuType);

                return consoleFunctionsBranches[eventMenuType];
            }
        }


        /// <summary>
        /// Returns an "Automation" node with four cue items: Fire Cue, Fire Next, Fire Prev and
        /// Undo Fire. Each item is bound to Regular26, with the given regular as its first index
        /// and the category as its final argument.
        /// </summary>
        private MenuListNode BuildAutomationBranch(string category, int regular)
        {
            MenuListNode menu = DisposeBitmap("Automation");

            var fireCueMenuItem = new SoftKeyFunctionMenuItem("Fire Cue", "Cue Navigator Fire", AssignerRegularity.Regular26, regular, 0, AssignerFunctionLocation.Console, false, category);
            menu.AddChild(new FunctionMenuListNode(fireCueMenuItem));

            var fireNextMenuItem = new SoftKeyFunctionMenuItem("Fire Next", "Cue Navigator Fire Next", AssignerRegularity.Regular26, regular, 0, AssignerFunctionLocation.Console, false, category);
            menu.AddChild(new FunctionMenuListNode(fireNextMenuItem));

            var firePrevMenuItem = new SoftKeyFunctionMenuItem("Fire Prev", "Cue Navigator Fire Prev", AssignerRegularity.Regular26, regular, 0, AssignerFunctionLocation.Console, false, category);
            menu.AddChild(new FunctionMenuListNode(firePrevMenuItem));

            var undoFireMenuItem = new SoftKeyFunctionMenuItem("Undo Fire", "Cue Navigator Undo Fire", AssignerRegularity.Regular26, regular, 0, AssignerFunctionLocation.Console, false, category);
            menu.AddChild(new FunctionMenuListNode(undoFireMenuItem));
           
            return menu;
        }


        private void BuildConsoleFunctionsBranch(MenuListsManager.EventMenuType eventMenuType)
        {
            // Repeating the check keeps a direct call from overwriting a tree that is already
            // cached.
            if (!consoleFunctionsBranches.ContainsKey(eventMenuType))
            {
                MenuListNode menu = DisposeBitmap("Console Functions");
                // The node is stored before its children are added. Callers reach it only through
                // CheckContext, which still holds the lock while this runs.
                consoleFunctionsBranches[eventMenuType] = menu;

                // Every switch item below is added once per Regular26 value, so with N regulars the tree
                // holds N copies of each switch, each bound to its own regular i.
                bool firstRegular = true;
                foreach (int i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Regular26))
                {
                    string console = "Console";
                    // addSharedMenus is true only on the first iteration, because it copies
                    // firstRegular before that flag is cleared.
                    bool addSharedMenus = firstRegular;
                    firstRegular = false;

                    // The two rehearse flags are checked independently. With both set, each pass
                    // adds two "Rehearse Mode" items: one for GlobalRehearseMode, labelled
                    // "Console: Rehearse", and one for RehearseMode.
                    if (Options.Options.HasPerRecorderRehearseMode)
                    {
                        var console1RehearseMenuItem = new SoftKeyFunctionMenuItem("Rehearse Mode", "GlobalRehearseMode", AssignerRegularity.Regular26, i, 0, AssignerFunctionLocation.Console, displayName: console + ": Rehearse");
                        menu.AddChild(new FunctionMenuListNode(console1RehearseMenuItem));
                    }

                    if (Options.Options.HasGlobalRecordReturnInSwitching)
                    {
                        var console2RehearseMenuItem = new SoftKeyFunctionMenuItem("Rehearse Mode", "RehearseMode", AssignerRegularity.Regular26, i, 0, AssignerFunctionLocation.Console, false, console);
                        menu.AddChild(new FunctionMenuListNode(console2RehearseMenuItem));
                    }

                    if (Options.Options.HasProductionAutomation)
                    {
                        var productionAutomationMenuItem = new SoftKeyFunctionMenuItem("Production Auto Enable", "ProductionAutomationEnable", AssignerRegularity.Regular26, i, 0, AssignerFunctionLocation.Console, false, console);
                        menu.AddChild(new FunctionMenuListNode(productionAutomationMenuItem));
                    }

                    // The display-to-group map and the list of visible displays, both for
                    // Regular24, are fetched again on every pass of the outer loop.
                    var map = PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.Regular24);

                    foreach (int display in PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.Regular24))
                    {
                        // The group looked up for a display becomes the second index and part of
                        // both labels. For example, if display 3 maps to group 5, the item reads
                        // "Mute Group 5" with display name "Console: MG5".
                        int group = map[display];
                        var muteGroupMenuItem = new SoftKeyFunctionMenuItem("Mute Group " + group, "MuteGroupingMasterSwitch", AssignerRegularity.Regular26, i, group, AssignerFunctionLocation.Console, false, displayName: console + ": MG" + group);
                        menu.AddChild(new FunctionMenuListNode(muteGroupMenuItem));
                    }

                    // Tempo Link appears only for EventDestination and only on the first pass, so
                    // other types get no tap-tempo items.
                    if (addSharedMenus && eventMenuType == MenuListsManager.EventMenuType.EventDestination)
                    {
                        MenuListNode tempoLinkMenu = DisposeBitmap("Tempo Link");

                        // Adds one Tap Tempo item for each Regular23 value from Min to Max
                        // inclusive, with the rack number as the first index. If Min exceeds Max,
                        // the submenu stays empty but is still added.
                        for (int rack = AssignerRegularityHelper.Min(AssignerRegularity.Regular23); rack <= AssignerRegularityHelper.Max(AssignerRegularity.Regular23); rack++)
                        {
                            var menuItem = new SoftKeyFunctionMenuItem("Rack " + rack + " Tap Tempo", "TempoDelay.TapTempo", AssignerRegularity.Regular23, rack, 0, AssignerFunctionLocation.Console, false, console);
                            tempoLinkMenu.AddChild(new FunctionMenuListNode(menuItem));
                        }

                        menu.AddChild(tempoLinkMenu);
                    }

                    // Unlike the items above, these loudness items use regular 0 rather than i, so
                    // the Loudness Meters submenu is added only on the first pass of the outer loop.
                    if (addSharedMenus && Options.Options.HasLoudnessMeters)
                    {
                        MenuListNode loudnessMetersMenu = DisposeBitmap("Loudness Meters");

                        foreach (var pair in new[]
                                                 {
                                                     new { Name = "Global Start", Fn = "LoudnessMeterGlobalStart" },
                                                     new { Name = "Global Stop", Fn = "LoudnessMeterGlobalStop" },
                                                     new { Name = "Global Reset", Fn = "LoudnessMeterGlobalReset" }
                                                 })
                        {
                            loudnessMetersMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(pair.Name, pair.Fn, AssignerRegularity.Regular26, 0, 0, AssignerFunctionLocation.Console, false, "Loudness Meters")));
                        }

                        menu.AddChild(loudnessMetersMenu);
                    }
                }
            }
        }
    }
}
