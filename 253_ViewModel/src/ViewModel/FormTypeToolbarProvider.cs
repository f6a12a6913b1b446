/*
 * Builds and caches a tree of soft-key menu entries for a mixer toolbar, with one tree per
 * EventMenuType. BuildRegistry is the entry point: it returns a stored tree, or builds one with
 * ReplaceStream under a lock and stores it. ReplaceStream adds one "DAW n" subtree per number
 * yielded for R0132, then a single "Master DAW" subtree that uses R0005 and module 0.
 * NavigateConnection and EditBuilder are shared helpers called for both kinds of subtree.
 * EventDestination gets extra groups and keys that the other menu types don't.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using System.Collections.Generic;
using PRIRORA.UIFramework.DataContextUtils.ObservableViewModels;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using System.Diagnostics;
using PRIRORA.CmdInterp;

namespace ViewModel
{
    /// <summary>
    /// Inherits UpdateVector from DomainManagerToolbarProvider. Every group node here comes from
    /// that call before leaf entries are attached to it.
    /// </summary>
    internal class FormTypeToolbarProvider : DomainManagerToolbarProvider
    {
        /// <summary>
        /// Holds at most one tree per menu type. The stored node is handed out as is on later
        /// calls, so every caller for a type shares the same tree instance.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> previousName = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
        /// <summary>
        /// A private lock object that guards both reads and writes of previousName. Nothing outside
        /// this class can lock on it.
        /// </summary>
        private readonly object managerSet = new object();

        public FormTypeToolbarProvider() : base()
        {

        }

        /// <summary>
        /// Returns the cached tree for lockCache, building it on the first request. Repeat calls
        /// for the same type return the same node reference, and no rebuild happens.
        /// </summary>
        public MenuListNode BuildRegistry(MenuListsManager.EventMenuType lockCache)
        {
            // The whole lookup-and-build runs inside the lock. Two threads asking for the same
            // type at once can't both build and overwrite each other. A slow first build for one
            // type also holds up requests for every other type.
            lock(this.managerSet)
            {
                // Only a cache miss reaches ReplaceStream. A hit skips the build entirely.
                if(!this.previousName.TryGetValue(lockCache, out MenuListNode node))
                {
                    node = ReplaceStream(lockCache);
                    // The node is stored only after ReplaceStream returns. If the build throws,
                    // nothing is cached and the next call tries again.
                    this.previousName[lockCache] = node;
                }
                return node;
            }
        }

        /// <summary>
        /// Builds the full tree rooted at "DAW". The loop adds one child per module, and "Master
        /// DAW" is appended last. lockCache only switches optional groups on or off; it never
        /// changes the labels or commands of the groups that are always present.
        /// </summary>
        private MenuListNode ReplaceStream(MenuListsManager.EventMenuType lockCache)
        {
            MenuListNode node = UpdateVector("DAW");

            // Each int yielded becomes its own subtree. If the sequence is empty, the root ends up
            // with only "Master DAW".
            foreach(int module in AssignerRegularityHelper.AllRegulars(AssignerRegularity.R0132))
            {
                // The group string labels the subtree and is also passed to every item in it. For
                // example, module 3 gives "DAW 3" for the node and for each entry's last argument.
                string group = "DAW " + module.ToString();

                MenuListNode moduleBase = UpdateVector(group);

                // This is the first child of each module subtree. It ends up holding, in order:
                // Select - Assign, Global, Fader Banks (only for EventDestination) and Window.
                MenuListNode selectAssignBase = UpdateVector("Strip Master Switches");
                {
                    MenuListNode selectAssign = UpdateVector("Select - Assign");

                    {
                        // Every entry in the module loop shares the same R0132 regularity, module
                        // number, 0, UpperRightEdge, false and group. Only the label and command
                        // string vary between them.
                        selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send A", "SendA", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                        selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send B", "SendB", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                        selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send C", "SendC", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                        selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send D", "SendD", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                        selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send E", "SendE", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                        selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pan", "Pan", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                        selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mute", "Mute", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                        selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Flip", "Flip", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                    }

                    selectAssignBase.AddChild(selectAssign);
                }

                MenuListNode global = UpdateVector("Global");
                {
                    // The label "Suspend" also appears under Status/Group. The two entries differ
                    // only in their command string, AutoSuspend here and GroupSuspend there.
                    global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                    global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                }

                // Null marks that the Fader Banks group was not built. The null check before
                // attaching it depends on this.
                MenuListNode faderBankBase = null;
                if (lockCache == MenuListsManager.EventMenuType.EventDestination)
                {
                    faderBankBase = UpdateVector("Fader Banks");
                    {
                        faderBankBase.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Down", "BankDown", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                        faderBankBase.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Up", "BankUp", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                        faderBankBase.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Down", "ChanDown", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                        faderBankBase.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Up", "ChanUp", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                    }
                }

                MenuListNode window = UpdateVector("Window");
                {
                    window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Transport", "TransportWindow", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                    window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Edit", "EditWindow", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                    window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mix", "MixWindow", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                    window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt", "AltWindow", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                    window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mem-Loc", "MemWindow", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                }

                // These AddChild calls fix the sibling order: Select - Assign first, then Global,
                // optional Fader Banks, then Window.
                selectAssignBase.AddChild(global);

                if (faderBankBase != null)
                    selectAssignBase.AddChild(faderBankBase);

                selectAssignBase.AddChild(window);

                {
                    moduleBase.AddChild(selectAssignBase);
                }

                // The second child of each module subtree. It holds Keyboard Shortcuts, optional
                // Function Keys, Status/Group, Transport Keys, Automation Write Enable and
                // optional Keypad, in that order.
                MenuListNode masterSectionBase = UpdateVector("Master Section");

                MenuListNode kbShortutBase = UpdateVector("Keyboard Shortcuts");
                {
                    kbShortutBase.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Undo", "EdUndo", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                    kbShortutBase.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", "EdSave", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                }
                masterSectionBase.AddChild(kbShortutBase);

                // Stays null unless lockCache is EventDestination. Unlike Fader Banks, it is
                // attached inside the branch, so the null value is never read again.
                MenuListNode fKeysBase = null;
                if (lockCache == MenuListsManager.EventMenuType.EventDestination)
                {
                    fKeysBase = UpdateVector("Function Keys");
                    {
                        fKeysBase.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F1", "F1", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                        fKeysBase.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F8/ESC", "F8", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                        // Adding this inside the if keeps Function Keys directly after Keyboard
                        // Shortcuts and before Status/Group.
                        masterSectionBase.AddChild(fKeysBase);
                    }
                }

                // Holds a single entry whose command is GroupSuspend.
                MenuListNode statusGroupBase = UpdateVector("Status/Group");
                statusGroupBase.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "GroupSuspend", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                masterSectionBase.AddChild(statusGroupBase);

                // Transport Keys is added here, after Status/Group and before Automation Write
                // Enable. It is tied to this module's R0132 regularity, number and group.
                NavigateConnection(lockCache, masterSectionBase, AssignerRegularity.R0132, module, group);

                // All six entries are added for every menu type; only their labels and commands
                // differ.
                MenuListNode aeWriteBase = UpdateVector("Automation Write Enable");
                {
                    aeWriteBase.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Plugin", "AutoEnablePlugin", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                    aeWriteBase.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Vol", "AutoEnableFader", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                    aeWriteBase.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Vol", "AutoEnableSend", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                    aeWriteBase.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Pan", "AutoEnablePan", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                    aeWriteBase.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Mute", "AutoEnableMute", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                    aeWriteBase.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Mute", "AutoEnableSendMute", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                }
                masterSectionBase.AddChild(aeWriteBase);

                // Keypad is the last child of Master Section, and it is only added for
                // EventDestination.
                if (lockCache == MenuListsManager.EventMenuType.EventDestination)
                {
                    MenuListNode keypad = UpdateVector("Keypad");
                    {
                        keypad.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("+", "KeypadPlus", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                        keypad.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("-", "KeypadMinus", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                        masterSectionBase.AddChild(keypad);
                    }
                }

                moduleBase.AddChild(masterSectionBase);

                {
                    // Misc is attached straight to the module node, after Master Section. It only
                    // exists for EventDestination.
                    if (lockCache == MenuListsManager.EventMenuType.EventDestination)
                    {
                        MenuListNode misc = UpdateVector("Misc");
                        {
                            misc.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Stop/Play", "FootStopPlay", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                            misc.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Record", "FootRec", AssignerRegularity.R0132, module, 0, AssignerFunctionLocation.UpperRightEdge, false, group)));
                            moduleBase.AddChild(misc);
                        }
                    }
                }

                // The nested-functions group is appended last in each module subtree. It uses the
                // same R0132, module and group as the rest of that module.
                EditBuilder(lockCache, moduleBase, AssignerRegularity.R0132, module, group);
                // The finished module subtree is attached to the root, so modules appear in the
                // order the sequence yields them.
                node.AddChild(moduleBase);
            }

            // Built once, after all modules. Its child is again labelled "Master Section", but it
            // only contains Transport Keys.
            MenuListNode masterDAWBase = UpdateVector("Master DAW");
            MenuListNode masterMasterSectionBase = UpdateVector("Master Section");

            // The master entries use R0005 with module 0 and the group "DAW". This group matches
            // the root's label, not any "DAW n" label.
            NavigateConnection(lockCache, masterMasterSectionBase, AssignerRegularity.R0005, 0, "DAW");

            masterDAWBase.AddChild(masterMasterSectionBase);

            // For EventDestination this adds the nested-functions group after Master Section. For
            // other types, Master DAW has only that one child.
            EditBuilder(lockCache, masterDAWBase, AssignerRegularity.R0005, 0, "DAW");
            node.AddChild(masterDAWBase);

            // The returned root is what BuildRegistry stores and shares for this menu type.
            return node;
        }

        /// <summary>
        /// Builds a "Transport Keys" group and appends it to lastLog. The regularity, module number
        /// and group string given here are passed unchanged to every entry.
        /// </summary>
        private void NavigateConnection(MenuListsManager.EventMenuType lockCache, MenuListNode lastLog, AssignerRegularity userDataMap, int parentPath, string currentTimer)
        {
            MenuListNode transport = UpdateVector("Transport Keys");
            // RTZ and END come first, but only for EventDestination. That type gets 12 entries in
            // total (2 + 8 + 2); every other type gets the 8 entries that are always added.
            if (lockCache == MenuListsManager.EventMenuType.EventDestination)
            {
                transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz", userDataMap, parentPath, 0, AssignerFunctionLocation.UpperRightEdge, false, currentTimer)));
                transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("END", "End", userDataMap, parentPath, 0, AssignerFunctionLocation.UpperRightEdge, false, currentTimer)));
            }

            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("On-Line", "Online", userDataMap, parentPath, 0, AssignerFunctionLocation.UpperRightEdge, false, currentTimer)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop", "Loop", userDataMap, parentPath, 0, AssignerFunctionLocation.UpperRightEdge, false, currentTimer)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Quick Punch", "QuickPunch", userDataMap, parentPath, 0, AssignerFunctionLocation.UpperRightEdge, false, currentTimer)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind", "Rw", userDataMap, parentPath, 0, AssignerFunctionLocation.UpperRightEdge, false, currentTimer)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Forward", "Fw", userDataMap, parentPath, 0, AssignerFunctionLocation.UpperRightEdge, false, currentTimer)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop", "Stop", userDataMap, parentPath, 0, AssignerFunctionLocation.UpperRightEdge, false, currentTimer)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play", "Play", userDataMap, parentPath, 0, AssignerFunctionLocation.UpperRightEdge, false, currentTimer)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec", "Rec", userDataMap, parentPath, 0, AssignerFunctionLocation.UpperRightEdge, false, currentTimer)));

            // The two nudge keys come after Rec, so they are always the last two entries when
            // present.
            if (lockCache == MenuListsManager.EventMenuType.EventDestination)
            {
                transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("<", "NudgeDown", userDataMap, parentPath, 0, AssignerFunctionLocation.UpperRightEdge, false, currentTimer)));
                transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(">", "NudgeUp", userDataMap, parentPath, 0, AssignerFunctionLocation.UpperRightEdge, false, currentTimer)));
            }

            // The group is attached even when it holds only the 8 entries that are always added,
            // so every caller's parent gets a Transport Keys child.
            lastLog.AddChild(transport);
        }

        /// <summary>
        /// Adds the "PRIRORA Nested Functions" group, but only for EventDestination. For any other type
        /// the parent is left unchanged.
        /// </summary>
        private void EditBuilder(MenuListsManager.EventMenuType lockCache, MenuListNode lastLog, AssignerRegularity userDataMap, int parentPath, string currentTimer)
        {
            if (lockCache == MenuListsManager.EventMenuType.EventDestination)
            {
                // Both callers pass their own regularity, module and group. Module subtrees get
                // R0132 with their number, and Master DAW gets R0005 with 0 and "DAW".
                MenuListNode edit = UpdateVector("PRIRORA Nested Functions");

                edit.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Prev", "Prev", userDataMap, parentPath, 0, AssignerFunctionLocation.UpperRightEdge, false, currentTimer)));
                edit.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Next", "Next", userDataMap, parentPath, 0, AssignerFunctionLocation.UpperRightEdge, false, currentTimer)));
                edit.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Goto Marker 1", "GotoMarker1", userDataMap, parentPath, 0, AssignerFunctionLocation.UpperRightEdge, false, currentTimer)));

                // Appended after whatever the caller has already added, so it is always the last
                // child of that parent.
                lastLog.AddChild(edit);
            }
        }
    }
}
