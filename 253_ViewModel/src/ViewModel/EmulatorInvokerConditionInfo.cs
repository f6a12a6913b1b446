/*
 * Builds and caches, per menu type, a tree of soft-key menu nodes for DAW control functions.
 * CloseDrive is the entry point: under a lock it returns the stored root for the requested type,
 * or calls BuildMenu once and stores what it returns. BuildMenu walks every regular yielded for
 * AssignerRegularity.A and, under a single DAW root, adds one labeled subtree per regular that
 * groups function items into a strip section and a master section. The EventDestination type gets
 * extra groups and items that other types omit, so the two kinds of tree differ in size.
 */
namespace ViewModel
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.MiscAssignerArgs;
    using PRIRORA.ViewModel.MenuLists;

    using System.Diagnostics;

    using UIFramework = PRIRORA.UIFramework;

    /// <summary>
    /// Menu list builder for the DAW control soft keys.
    /// </summary>
    internal class EmulatorInvokerConditionInfo : SelectionEventArgsConditionInfo
    {
        /// <summary>
        /// The built menu lists.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<MenuListsManager.EventMenuType, UIFramework.MenuListNode>
            menus = new System.Collections.Generic.Dictionary<MenuListsManager.EventMenuType, UIFramework.MenuListNode>();

        /// <summary>
        /// For thread safety.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Gets the root node of a specific menu list.
        /// </summary>
        /// <param name="menuType">
        /// The menu list identifier.
        /// </param>
        /// <returns>
        /// The root menu list node.
        /// </returns>
        public UIFramework.MenuListNode CloseDrive(MenuListsManager.EventMenuType menuType)
        {
            // The lock spans both the lookup and the build, so two threads asking for the same
            // uncached type cannot both build it; the second waits and then finds the stored tree.
            // Because the build runs while the lock is held, a slow build also blocks callers
            // asking for any other type.
            lock (this.syncRoot)
            {
                UIFramework.MenuListNode result;
                // Entries are never removed, so each type is built at most once per instance and
                // every later call returns the same node object; any change a caller makes to that
                // tree is visible to all later callers.
                if (!this.menus.TryGetValue(menuType, out result))
                {
                    result = this.BuildMenu(menuType);
                    // The tree is stored only after BuildMenu returns, so if the build throws,
                    // nothing is cached and the next call for that type tries again.
                    this.menus[menuType] = result;
                }

                return result;
            }
        }

        /// <summary>
        /// Build the root node of a specific menu list.
        /// Called from <see cref="CloseDrive"/> if the menu list root is not built.
        /// </summary>
        /// <param name="menuType">
        /// The type of menu list to build.
        /// </param>
        /// <returns>
        /// The menu list's root node.
        /// </returns>
        private UIFramework.MenuListNode BuildMenu(MenuListsManager.EventMenuType menuType)
        {
            // All per-regular subtrees hang off this one root. If AllRegulars yields no values,
            // the root is returned with no children and CloseDrive still caches it.
            var root = UnregisterRegistry("DAW");
            foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.A))
            {
                // This label names the per-regular node and is also passed as the last argument of
                // every item built in this iteration, which ties each item to its DAW entry; for a
                // regular whose text form is 3, the label is DAW 3.
                var label = "DAW " + regular;
                var dawNode = UnregisterRegistry(label);
                var stripSwitches = UnregisterRegistry("Strip Master Switches");
                var selectAssign = UnregisterRegistry("Select - Assign");
                // Every item in the tree shares the same fixed arguments (AssignerRegularity.A, 0,
                // AssignerFunctionLocation.Omega and false). Items differ only in their display
                // text and function identifier, plus the regular and label of the current
                // iteration.
                selectAssign.AddChild(
                    new UIFramework.FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Send A", "SendA", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                selectAssign.AddChild(
                    new UIFramework.FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Send B", "SendB", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                selectAssign.AddChild(
                    new UIFramework.FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Send C", "SendC", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                selectAssign.AddChild(
                    new UIFramework.FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Send D", "SendD", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                selectAssign.AddChild(
                    new UIFramework.FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Send E", "SendE", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                selectAssign.AddChild(
                    new UIFramework.FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Pan", "Pan", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                selectAssign.AddChild(
                    new UIFramework.FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Mute", "Mute", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                selectAssign.AddChild(
                    new UIFramework.FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Flip", "Flip", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                stripSwitches.AddChild(selectAssign);
                var global = UnregisterRegistry("Global");
                // The display text Suspend appears twice in each subtree: here with identifier
                // AutoSuspend, and under Status/Group with GroupSuspend. The identifier, not the
                // text, tells them apart.
                global.AddChild(
                    new UIFramework.FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                global.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                stripSwitches.AddChild(global);
                // Fader Banks exists only in the EventDestination tree. That tree holds 37
                // function items per regular: 19 under Strip Master Switches, 14 under Master
                // Section, 2 in Misc and 2 in the nested-function group. Any other type holds 25
                // per regular (15 strip and 10 master) and has no Misc or nested group.
                if (menuType == MenuListsManager.EventMenuType.EventDestination)
                {
                    var faderBanks = UnregisterRegistry("Fader Banks");
                    faderBanks.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Left", "BankDown", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                    faderBanks.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Right", "BankUp", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                    faderBanks.AddChild(
                        new UIFramework.FunctionMenuListNode(
                            new SoftKeyFunctionMenuItem("Channel Left", "ChanDown", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                    faderBanks.AddChild(
                        new UIFramework.FunctionMenuListNode(
                            new SoftKeyFunctionMenuItem("Channel Right", "ChanUp", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                    stripSwitches.AddChild(faderBanks);
                }

                var window = UnregisterRegistry("Window");
                window.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("Transport", "TransportWindow", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                window.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("Edit", "EditWindow", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                window.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mix", "MixWindow", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                window.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt", "AltWindow", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                window.AddChild(
                    new UIFramework.FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Mem-Loc", "MemWindow", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                stripSwitches.AddChild(window);
                // The strip section is attached to the per-regular node before the master section
                // is built, so it comes first among that node's children.
                dawNode.AddChild(stripSwitches);
                var masterSection = UnregisterRegistry("Master Section");
                var shortcuts = UnregisterRegistry("Keyboard Shortcuts");
                shortcuts.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("Undo", "EdUndo", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                shortcuts.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", "EdSave", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                masterSection.AddChild(shortcuts);
                // Function Keys, like Fader Banks, is added only for EventDestination; for other
                // types, Master Section goes straight from Keyboard Shortcuts to Status/Group.
                if (menuType == MenuListsManager.EventMenuType.EventDestination)
                {
                    var functionKeys = UnregisterRegistry("Function Keys");
                    functionKeys.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("F1", "F1", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                    functionKeys.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("F8/ESC", "F8", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                    masterSection.AddChild(functionKeys);
                }

                var statusGroup = UnregisterRegistry("Status/Group");
                statusGroup.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "GroupSuspend", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                masterSection.AddChild(statusGroup);
                // The Transport Keys node is created for every menu type; only its first two items
                // depend on the type.
                var transport = UnregisterRegistry("Transport Keys");
                if (menuType == MenuListsManager.EventMenuType.EventDestination)
                {
                    // RTZ and END are added before On-Line, so for EventDestination they come
                    // ahead of the seven transport items that every type shares; other types get
                    // just those seven.
                    transport.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                    transport.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("END", "End", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                }

                transport.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("On-Line", "Online", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                transport.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop", "Loop", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                transport.AddChild(
                    new UIFramework.FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Quick Punch", "QuickPunch", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                transport.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind", "Rw", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                transport.AddChild(
                    new UIFramework.FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Fast Forward", "Fw", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                transport.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop", "Stop", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                transport.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play", "Play", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                transport.AddChild(new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec", "Rec", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                masterSection.AddChild(transport);
                // Master Section is attached only after its groups are filled: four groups for
                // EventDestination, or three for other types, which lack Function Keys.
                dawNode.AddChild(masterSection);
                // Misc and the nested-function group that follows are both direct children of the
                // per-regular node. They exist only for EventDestination and both test the same
                // condition, so either both appear or neither does.
                if (menuType == MenuListsManager.EventMenuType.EventDestination)
                {
                    var misc = UnregisterRegistry("Misc");
                    misc.AddChild(
                        new UIFramework.FunctionMenuListNode(
                            new SoftKeyFunctionMenuItem(
                                "Foot Switch Stop/Play", "FootStopPlay", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                    misc.AddChild(
                        new UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Record", "FootRec", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                    dawNode.AddChild(misc);
                }

                if (menuType == MenuListsManager.EventMenuType.EventDestination)
                {
                    var nested = UnregisterRegistry("PRIRORA Nested Functions");
                    nested.AddChild(
                        new UIFramework.FunctionMenuListNode(
                            new SoftKeyFunctionMenuItem("Next", "Next", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                    nested.AddChild(
                        new UIFramework.FunctionMenuListNode(
                            new SoftKeyFunctionMenuItem("Previous", "Prev", AssignerRegularity.A, regular, 0, AssignerFunctionLocation.Omega, false, label)));
                    dawNode.AddChild(nested);
                }

                // Each per-regular node joins the root only after all its sections are complete,
                // so the root's children follow the order in which AllRegulars yields the
                // regulars.
                root.AddChild(dawNode);
            }

            // CloseDrive caches this root under the requested menu type, so the same object is
            // handed out on every later request for that type.
            return root;
        }
    }
}
