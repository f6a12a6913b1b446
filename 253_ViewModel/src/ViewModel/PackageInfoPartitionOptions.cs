/*
 * Builds and caches a tree of soft-key function menu entries, with one tree for each
 * MenuListsManager.EventMenuType value. CopyRegistry is the entry point: under a lock it returns
 * the cached tree for a type, or builds one through CleanLine and stores it. CleanLine builds a
 * "DAW n" branch for each regularity that AssignerRegularityHelper.AllRegulars yields for
 * AssignerRegularity.DAW, then adds one "Master DAW" branch built with
 * AssignerRegularity.MasterDAW and index 0. CopyDialog and ProcessNetwork are shared helpers that
 * append the "Transport Keys" and "PRIRORA Nested Functions" groups to whatever parent they are
 * given. EventDestination gets extra groups and items at several points; any other type gets a
 * smaller tree.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    /// <summary>
    /// Every group node is created through the base class's static DisposeAssembly with a label
    /// string; this class only fills those nodes and links them together.
    /// </summary>
    internal class PackageInfoPartitionOptions : FileAttributePartitionOptions
    {
        /// <summary>
        /// Cache of finished trees, filled lazily by CopyRegistry, at most one per menu type;
        /// entries are never removed or rebuilt.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> rootCategory =
            new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();

        /// <summary>
        /// Lock object for rootCategory; a plain Dictionary is not safe for concurrent reads and
        /// writes, so every access goes through this lock.
        /// </summary>
        private readonly object nameCount = new object();

        public PackageInfoPartitionOptions()
        {
        }

        /// <summary>
        /// Returns the same node object on every call for a given type after the first, so any
        /// change a caller makes to that tree is seen by all later callers.
        /// </summary>
        public MenuListNode CopyRegistry(MenuListsManager.EventMenuType activeSession)
        {
            lock (nameCount)
            {
                MenuListNode children;
                // On a cache miss the whole tree is built while the lock is held, so two threads
                // asking for the same type at once cannot both build it, and requests for other
                // types wait until the build finishes.
                if (!rootCategory.TryGetValue(activeSession, out children))
                {
                    children = CleanLine(activeSession);
                    // Stored only after CleanLine returns; if CleanLine throws, nothing is cached
                    // and the next call tries again.
                    rootCategory[activeSession] = children;
                }

                return children;
            }
        }

        /// <summary>
        /// Assembles the full tree for one menu type; children are appended in the order the
        /// AddChild calls run, so moving a block changes where its group lands among its siblings.
        /// </summary>
        private MenuListNode CleanLine(MenuListsManager.EventMenuType activeSession)
        {
            // Root of the returned tree; each "DAW n" branch and finally "Master DAW" become its
            // direct children.
            MenuListNode items = FileAttributePartitionOptions.DisposeAssembly("DAW");
            // If AllRegulars yields nothing, the root holds only the "Master DAW" branch.
            foreach (int regularity in AssignerRegularityHelper.AllRegulars(AssignerRegularity.DAW))
            {
                // For example, regularity 2 gives "DAW 2"; this string is passed as the last
                // argument of every item built in this iteration.
                var dawItem = "DAW " + regularity;
                MenuListNode menuListNode = FileAttributePartitionOptions.DisposeAssembly(dawItem);
                MenuListNode node1 = FileAttributePartitionOptions.DisposeAssembly("Strip Master Switches");
                MenuListNode childNode = FileAttributePartitionOptions.DisposeAssembly("Select - Assign");

                // Every item in this file passes 0, AssignerFunctionLocation.Right and false in
                // the same positions; only the label, the key string, the regularity, its index
                // and the final string vary.
                childNode.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Send A", "SendA", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                childNode.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Send B", "SendB", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                childNode.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Send C", "SendC", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                childNode.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Send D", "SendD", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                childNode.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Send E", "SendE", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                childNode.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Pan", "Pan", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                childNode.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Mute", "Mute", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                childNode.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Flip", "Flip", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));

                // "Strip Master Switches" gets up to four groups in this order: Select - Assign (8
                // items), Global (2), Fader Banks (4, EventDestination only) and Window (5).
                node1.AddChild(childNode);

                MenuListNode node2 = FileAttributePartitionOptions.DisposeAssembly("Global");

                // The label "Suspend" appears again under Status/Group; labels need not be unique,
                // and the two items differ only by key, AutoSuspend here and GroupSuspend there.
                node2.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                node2.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));

                node1.AddChild(node2);

                // This EventDestination check is repeated below for Function Keys, Keypad and
                // Misc; other types simply skip those groups rather than getting empty ones.
                if (activeSession == MenuListsManager.EventMenuType.EventDestination)
                {
                    MenuListNode node3 = FileAttributePartitionOptions.DisposeAssembly("Fader Banks");

                    node3.AddChild(new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Bank Down", "BankDown", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                    node3.AddChild(new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Bank Up", "BankUp", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                    node3.AddChild(new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Channel Down", "ChanDown", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                    node3.AddChild(new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Channel Up", "ChanUp", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));

                    node1.AddChild(node3);
                }

                MenuListNode node4 = FileAttributePartitionOptions.DisposeAssembly("Window");

                node4.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Transport", "TransportWindow", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                node4.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Edit", "EditWindow", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                node4.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Mix", "MixWindow", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                node4.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Alt", "AltWindow", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                node4.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Mem-Loc", "MemWindow", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));

                node1.AddChild(node4);
                // Added to the DAW branch only after all its groups are filled; the object is
                // shared, so the order only affects readability.
                menuListNode.AddChild(node1);

                // The per-regularity Master Section holds Keyboard Shortcuts, Function Keys
                // (EventDestination), Status/Group, Transport Keys, Automation Write Enable and
                // Keypad (EventDestination), in that order: four groups for other types, six for
                // EventDestination.
                MenuListNode node5 = FileAttributePartitionOptions.DisposeAssembly("Master Section");
                MenuListNode node6 = FileAttributePartitionOptions.DisposeAssembly("Keyboard Shortcuts");

                node6.AddChild(
                    new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Undo", "EdUndo", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                node6.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Save", "EdSave", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));

                node5.AddChild(node6);

                if (activeSession == MenuListsManager.EventMenuType.EventDestination)
                {
                    // The name node3 is reused here; this is legal because the earlier node3 is
                    // scoped to its own if block.
                    MenuListNode node3 = FileAttributePartitionOptions.DisposeAssembly("Function Keys");

                    node3.AddChild(new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("F1", "F1", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                    node3.AddChild(new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("F8/ESC", "F8", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));

                    node5.AddChild(node3);
                }

                MenuListNode node7 = FileAttributePartitionOptions.DisposeAssembly("Status/Group");

                node7.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Suspend", "GroupSuspend", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));

                node5.AddChild(node7);
                // Transport Keys is appended at this point, so it lands after Status/Group and
                // before Automation Write Enable.
                CopyDialog(activeSession, node5, AssignerRegularity.DAW, regularity, dawItem);
                MenuListNode node8 = FileAttributePartitionOptions.DisposeAssembly("Automation Write Enable");

                node8.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("AE Plugin", "AutoEnablePlugin", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                node8.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("AE Vol", "AutoEnableFader", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                node8.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("AE S Vol", "AutoEnableSend", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                node8.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("AE Pan", "AutoEnablePan", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                node8.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("AE Mute", "AutoEnableMute", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                node8.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("AE S Mute", "AutoEnableSendMute", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));

                node5.AddChild(node8);

                if (activeSession == MenuListsManager.EventMenuType.EventDestination)
                {
                    MenuListNode node9 = FileAttributePartitionOptions.DisposeAssembly("Keypad");

                    node9.AddChild(new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("+", "KeypadPlus", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                    node9.AddChild(new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("-", "KeypadMinus", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));

                    node5.AddChild(node9);
                }

                menuListNode.AddChild(node5);

                // Only EventDestination gives a DAW branch more than its two sections: "Misc" and
                // then the nested-function group follow Master Section.
                if (activeSession == MenuListsManager.EventMenuType.EventDestination)
                {
                    MenuListNode node10 = FileAttributePartitionOptions.DisposeAssembly("Misc");

                    node10.AddChild(new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Foot Switch Stop/Play", "FootStopPlay", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));
                    node10.AddChild(new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Foot Switch Record", "FootRec", AssignerRegularity.DAW, regularity, 0, AssignerFunctionLocation.Right, false, dawItem)));

                    menuListNode.AddChild(node10);
                    // ProcessNetwork checks the type again; here the surrounding block has already
                    // ensured EventDestination, so the group is always added.
                    ProcessNetwork(activeSession, menuListNode, AssignerRegularity.DAW, regularity, dawItem);
                }

                items.AddChild(menuListNode);
            }

            // Built once, after the loop, so it is the last child of the root no matter how many
            // regularities exist.
            MenuListNode child = FileAttributePartitionOptions.DisposeAssembly("Master DAW");
            MenuListNode node = FileAttributePartitionOptions.DisposeAssembly("Master Section");

            // Unlike the per-regularity branches, this Master Section holds only Transport Keys,
            // and its items use MasterDAW, index 0 and the plain string "DAW" instead of "DAW n".
            CopyDialog(activeSession, node, AssignerRegularity.MasterDAW, 0, "DAW");
            child.AddChild(node);
            // Appended to "Master DAW" beside its Master Section, not inside it; for types other
            // than EventDestination this call adds nothing, leaving "Master DAW" with one child.
            ProcessNetwork(activeSession, child, AssignerRegularity.MasterDAW, 0, "DAW");
            items.AddChild(child);
            return items;
        }

        /// <summary>
        /// Appends a filled "Transport Keys" group to parentLock, using the given regularity, index
        /// and string for every item, so the same layout serves both DAW and MasterDAW branches.
        /// </summary>
        private void CopyDialog(MenuListsManager.EventMenuType activeSession, MenuListNode parentLock, AssignerRegularity optionsCache, int managerCollection, string valuesPosition)
        {
            MenuListNode node = FileAttributePartitionOptions.DisposeAssembly("Transport Keys");

            // RTZ and END are added before the common keys, so for EventDestination they come
            // first in the group.
            if (activeSession == MenuListsManager.EventMenuType.EventDestination)
            {
                node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz", optionsCache,
                    managerCollection, 0, AssignerFunctionLocation.Right, false, valuesPosition)));
                node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("END", "End", optionsCache,
                    managerCollection, 0, AssignerFunctionLocation.Right, false, valuesPosition)));
            }

            // These eight keys, from On-Line through Rec, are added for every type;
            // EventDestination brings the group to twelve: RTZ, END, the eight, then < and >.
            node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("On-Line", "Online", optionsCache,
                managerCollection, 0, AssignerFunctionLocation.Right, false, valuesPosition)));
            node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop", "Loop", optionsCache,
                managerCollection, 0, AssignerFunctionLocation.Right, false, valuesPosition)));
            node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Quick Punch", "QuickPunch",
                optionsCache, managerCollection, 0, AssignerFunctionLocation.Right, false, valuesPosition)));
            node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind", "Rw", optionsCache,
                managerCollection, 0, AssignerFunctionLocation.Right, false, valuesPosition)));
            node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Forward", "Fw", optionsCache,
                managerCollection, 0, AssignerFunctionLocation.Right, false, valuesPosition)));
            node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop", "Stop", optionsCache,
                managerCollection, 0, AssignerFunctionLocation.Right, false, valuesPosition)));
            node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play", "Play", optionsCache,
                managerCollection, 0, AssignerFunctionLocation.Right, false, valuesPosition)));
            node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec", "Rec", optionsCache,
                managerCollection, 0, AssignerFunctionLocation.Right, false, valuesPosition)));

            if (activeSession == MenuListsManager.EventMenuType.EventDestination)
            {
                // The nudge keys come last, after Rec, and only for EventDestination.
                node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("<", "NudgeDown", optionsCache,
                    managerCollection, 0, AssignerFunctionLocation.Right, false, valuesPosition)));
                node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(">", "NudgeUp", optionsCache,
                    managerCollection, 0, AssignerFunctionLocation.Right, false, valuesPosition)));
            }

            // The group is attached even when only the eight common keys were added, so every
            // parent passed in always gains exactly one Transport Keys child.
            parentLock.AddChild(node);
        }

        /// <summary>
        /// For any type other than EventDestination, this adds nothing, not even an empty node. For
        /// EventDestination, it appends "PRIRORA Nested Functions" with Prev, Next and Goto Marker 1,
        /// in that order.
        /// </summary>
        private void ProcessNetwork(MenuListsManager.EventMenuType activeSession, MenuListNode parentLock, AssignerRegularity optionsCache, int managerCollection, string valuesPosition)
        {
            if (activeSession == MenuListsManager.EventMenuType.EventDestination)
            {
                // Items here take their regularity, index and string from the caller unchanged, so
                // they carry DAW values under a "DAW n" branch and MasterDAW values with index 0
                // under "Master DAW".
                MenuListNode child = FileAttributePartitionOptions.DisposeAssembly("PRIRORA Nested Functions");

                child.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Prev", "Prev", optionsCache, managerCollection, 0, AssignerFunctionLocation.Right, false, valuesPosition)));
                child.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Next", "Next", optionsCache, managerCollection, 0, AssignerFunctionLocation.Right, false, valuesPosition)));
                child.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Goto Marker 1", "GotoMarker1", optionsCache, managerCollection, 0, AssignerFunctionLocation.Right, false, valuesPosition)));
                parentLock.AddChild(child);
            }
        }
    }
}
