/*
 * Builds and caches the toolbox's automation function tree, keeping one tree for each event menu
 * type. QuoteGroup is the entry point: under a lock it looks up the requested type in a dictionary
 * and, on a miss, calls DisconnectStub to build the tree and stores it, so later calls for that
 * type return the same node instance. DisconnectStub assembles a "Global commands" branch, whose
 * contents depend on the menu type, and a "Modes" branch crossing eight automation blocks with six
 * modes plus a Snap/Rollback entry. The trees are built from branch nodes returned by the
 * inherited ToggleDomain and function leaves wrapping SoftKeyFunctionMenuItem arguments.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    /// <summary>
    ///     The Dynamic Automation tree in the toolbox.
    /// </summary>
    sealed class PathSiteToolboxSite : DeviceTableToolboxSite
    {
        /// <summary>
        /// Holds one built tree per event menu type; each entry is written once, on the first
        /// request for that type, and never replaced or removed.
        /// </summary>
        readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> childNode =
            new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
        /// <summary>
        /// Private lock object that guards every read and write of childNode.
        /// </summary>
        readonly object categoryHeader = new object();

        public PathSiteToolboxSite()
        {
        }

        /// <summary>
        /// Returns the cached tree for the given menu type and builds it only on the first request,
        /// so every caller asking for the same type shares one node instance and must not expect a
        /// fresh tree.
        /// </summary>
        public MenuListNode QuoteGroup(MenuListsManager.EventMenuType queryHeader)
        {
            MenuListNode node;

            // The lookup and the build both happen inside the lock, so two threads asking for a
            // missing type cannot both build it; the second waits and then finds the stored node.
            lock (categoryHeader)
            {
                if (!this.childNode.TryGetValue(queryHeader, out node))
                {
                    // The build runs while the lock is held, so requests for other menu types also
                    // wait until it finishes.
                    node = this.DisconnectStub(queryHeader);
                    this.childNode[queryHeader] = node;
                }
            }

            return node;
        }

        /// <summary>
        /// Creates a new "Dynamic Automation" tree with a "Global commands" branch followed by a
        /// "Modes" branch; the menu type only changes the global commands.
        /// </summary>
        MenuListNode DisconnectStub(MenuListsManager.EventMenuType queryHeader)
        {
            // Automation.
            var root = ToggleDomain("Dynamic Automation");
            // Passed as the final argument of each global command item; in the modes items it only
            // appears as the prefix of the description path.
            const string domainName = "Automation";
            {
                var custom = ToggleDomain("Global commands");
                {
                    {
                        // For menu types other than EventDestination, the global commands branch
                        // holds three items: Auto Enable, Autoglide and Write on Touch.
                        var commandArgs = new SoftKeyFunctionMenuItem("Auto Enable", "AutomationEnable",
                            AssignerRegularity.OneBank, 0, 0, AssignerFunctionLocation.FrontPanel, false, domainName);
                        custom.AddChild(new FunctionMenuListNode(commandArgs));
                    }
                    {
                        var commandArgs = new SoftKeyFunctionMenuItem("Autoglide", "AutoglideEnabled",
                            AssignerRegularity.OneBank, 0, 0, AssignerFunctionLocation.FrontPanel, false, domainName);
                        custom.AddChild(new FunctionMenuListNode(commandArgs));
                    }

                    // Only the EventDestination type inserts these seven mix and section commands
                    // between Autoglide and Write on Touch, which gives that tree ten global
                    // commands.
                    if (queryHeader == MenuListsManager.EventMenuType.EventDestination)
                    {
                        {
                            var commandArgs = new SoftKeyFunctionMenuItem("New Mix", "AutomationNewMix",
                                AssignerRegularity.OneBank, 0, 0, AssignerFunctionLocation.FrontPanel, false, domainName);
                            custom.AddChild(new FunctionMenuListNode(commandArgs));
                        }
                        {
                            var commandArgs = new SoftKeyFunctionMenuItem("All Replay", "AllReplay",
                                AssignerRegularity.OneBank, 0, 0, AssignerFunctionLocation.FrontPanel, false, domainName);
                            custom.AddChild(new FunctionMenuListNode(commandArgs));
                        }
                        {
                            var commandArgs = new SoftKeyFunctionMenuItem("Store Mix", "StoreMix",
                                AssignerRegularity.OneBank, 0, 0, AssignerFunctionLocation.FrontPanel, false, domainName);
                            custom.AddChild(new FunctionMenuListNode(commandArgs));
                        }
                        {
                            var commandArgs = new SoftKeyFunctionMenuItem("Set Section Start", "SetSectionStart",
                                AssignerRegularity.OneBank, 0, 0, AssignerFunctionLocation.FrontPanel, false, domainName);
                            custom.AddChild(new FunctionMenuListNode(commandArgs));
                        }
                        {
                            var commandArgs = new SoftKeyFunctionMenuItem("Clear Section Start", "ClearSectionStart",
                                AssignerRegularity.OneBank, 0, 0, AssignerFunctionLocation.FrontPanel, false, domainName);
                            custom.AddChild(new FunctionMenuListNode(commandArgs));
                        }
						{
							var commandArgs = new SoftKeyFunctionMenuItem("Discard", "Discard",
								AssignerRegularity.OneBank, 0, 0, AssignerFunctionLocation.FrontPanel, false, domainName);
							custom.AddChild(new FunctionMenuListNode(commandArgs));
						}
                        {
                            var commandArgs = new SoftKeyFunctionMenuItem("Revert", "LoadRevertMixPass",
                                AssignerRegularity.OneBank, 0, 0, AssignerFunctionLocation.FrontPanel, false, domainName);
                            custom.AddChild(new FunctionMenuListNode(commandArgs));
                        }
                    }

                    {
                        // Added after the conditional block, so Write on Touch always comes last
                        // in the global commands for every menu type.
                        var commandArgs = new SoftKeyFunctionMenuItem("Write on Touch", "WriteOnTouch",
                            AssignerRegularity.OneBank, 0, 0, AssignerFunctionLocation.FrontPanel, false,
                            domainName);
                        custom.AddChild(new FunctionMenuListNode(commandArgs));
                    }
                }
                root.AddChild(custom);
            }
            {
                var group = ToggleDomain("Modes");
                {
                    // Each block becomes its own submenu, in this order, labelled with its
                    // description text.
                    var items = new[]
                    {
                        AutoBlock.FaderLevel, 
                        AutoBlock.Cut, 
                        AutoBlock.InputGain, 
                        AutoBlock.Pan,
                        AutoBlock.FilterHfGain, 
                        AutoBlock.FilterLfGain,
                        AutoBlock.InputPad, 
                        AutoBlock.Phase,
                    };
                    // Each mode becomes one leaf under every block submenu, so the modes branch
                    // has 8 × 6 = 48 mode leaves plus 8 Snap/Rollback leaves.
                    var what = new[]
                    {
                        AutomationMode.Write, 
                        AutomationMode.Read,
                        AutomationMode.Compare, 
                        AutomationMode.Update,
                        AutomationMode.Snap, 
                        AutomationMode.Schedule,
                    };

                    foreach (var type in items)
                    {
                        string typeDesc = type.ToDescription();
                        var subMenu = ToggleDomain(typeDesc);
                        string descPath = domainName + ": " + typeDesc + " ";

                        foreach (var what1 in what)
                        {
                            // The function id is built from enum names, not descriptions, because
                            // string concatenation calls ToString on the enum: AutoBlock.Pan with
                            // AutomationMode.Write gives "AutomationModePan.Write", while the
                            // visible label uses the mode's description.
                            var commandArgs = new SoftKeyFunctionMenuItem(what1.ToDescription(),
                                    "AutomationMode" + type + "." + what1.ToString(),
                                    AssignerRegularity.OneBank, 0, 0, AssignerFunctionLocation.FrontPanel, false, null, null,
                                    descPath + what1.ToDescription());

                            subMenu.AddChild(new FunctionMenuListNode(commandArgs));
                        }

                        {
                            // An extra leaf outside the mode array, added last in each block
                            // submenu; its id uses the literal suffix "Snap/Rollback", for example
                            // "AutomationModeCut.Snap/Rollback".
                            var commandArgs = new SoftKeyFunctionMenuItem("Snap/Rollback",
                                "AutomationMode" + type + ".Snap/Rollback",
                                AssignerRegularity.OneBank, 0, 0, AssignerFunctionLocation.FrontPanel, false, null, null,
                                    descPath + "Snap/Rollback");

                            subMenu.AddChild(new FunctionMenuListNode(commandArgs));
                        }

                        group.AddChild(subMenu);
                    }
                }
                root.AddChild(group);
            }
            // Each call returns a newly built tree, and QuoteGroup is what makes it shared per
            // menu type.
            return root;
        }
    }
}
