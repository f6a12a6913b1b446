/*
 * Builds and caches a tree of DAW soft-key menu nodes, with one tree for each event menu type.
 * BuildAction takes a lock and checks the cache. On a miss it calls CreateMenuList, which builds a
 * subtree for each DAW group number and then appends a single master-group subtree. JoinAddin and
 * InsertQueue are shared helpers that append their nodes to whatever parent they are given. Every
 * optional branch tests whether the type is EventDestination, and any other type gets a smaller
 * tree with those entries left out. The cache dictionary is the only shared state, and it is read
 * and written only while the lock is held.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

namespace ViewModel
{
    /// Contains a dictionary of DAW menu lists, where the key is the type of the event menu they are loaded in.
    /// Each menu list is built the first time it is requested for its event menu type and reused afterwards.
    internal class DialogLoaderConditionSet : FunctionCollectionConditionSet
    {
        /// <summary>
        /// Entries are added once and never removed or rebuilt. Every caller asking for the same
        /// type gets the same node instance, so a caller that changes the returned tree also
        /// changes what later callers receive.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> _menuLists = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
        /// <summary>
        /// Private lock object for _menuLists. Dictionary is not safe for concurrent writers, so
        /// every lookup and insert goes through this lock.
        /// </summary>
        private readonly object _accessRoot = new object();

        public DialogLoaderConditionSet()
        {
        }

        /// Returns the DAW menu list for the given event menu type, building it on first use.
        public MenuListNode BuildAction(MenuListsManager.EventMenuType type)
        {
            //use existing menu if it exists; otherwise create new menu and store for caching
            lock (_accessRoot)
            {
                MenuListNode menuList;
                // The lookup and the insert share one lock so that two threads asking for the same
                // type cannot both build a tree and have one overwrite the other. The whole build
                // also runs under the lock, so requests for other types wait until it finishes.
                if (!_menuLists.TryGetValue(type, out menuList))
                {
                    // If CreateMenuList throws, nothing is stored, and the next call for this type
                    // tries the build again.
                    menuList = CreateMenuList(type);
                    // The indexer is safe to use here because TryGetValue has just shown that the
                    // key is absent.
                    _menuLists[type] = menuList;
                }
                // A cached tree is returned without being rebuilt, even if the event menu type is
                // requested in a different context.
                return menuList;
            }
        }

        /// <summary>
        /// Returns a root stub labelled "DAW". Its children are one group node for each number from
        /// AllRegulars, in the order they are yielded, followed by a "Master DAW" node. Each group
        /// node holds Strip Master Switches, Master Section and, for destination menus, Misc and
        /// the nested-functions node.
        /// </summary>
        private MenuListNode CreateMenuList(MenuListsManager.EventMenuType menuListType)
        {
            // iterate once for each group in sequence
            MenuListNode daw = AttachStub("DAW"); // everything goes in here sequentially

            // The groups are added in the order the helper yields their numbers, and that order is
            // the order the user sees.
            foreach (int groupNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.DawGroup))
            {
                // local members of loop
                const AssignerRegularity type = AssignerRegularity.DawGroup;
                // For group number 3 this gives "DAW 3". The string labels the group node and is
                // also passed as the last argument to every function item in that group.
                string activeOutput = string.Concat("DAW ", groupNumber);

                // create UI menu items
                MenuListNode dawGroupList = AttachStub(activeOutput);
                MenuListNode stripMasterSwitches = AttachStub("Strip Master Switches");
                MenuListNode selectAssign = AttachStub("Select - Assign");
                // Every leaf in this method follows the same pattern, and only the display label
                // and the function-name string change. Regularity, group number, the 0, the
                // location flag, the false flag and the output string are the same for all items
                // in a group.
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send A", "SendA", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send B", "SendB", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send C", "SendC", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send D", "SendD", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send E", "SendE", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                // Pan, Mute and Flip sit under Select - Assign together with the five sends,
                // giving eight items in this node.
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pan", "Pan", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mute", "Mute", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Flip", "Flip", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                stripMasterSwitches.AddChild(selectAssign);
                MenuListNode global = AttachStub("Global");
                // The display label "Suspend" also appears under Status/Group, but that item uses
                // a different function string ("GroupSuspend"), so the two entries are separate
                // functions.
                global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                stripMasterSwitches.AddChild(global);
                // Fader Banks appears only in destination menus. With it, Strip Master Switches
                // holds Select - Assign, Global, Fader Banks and Window, in that order. Without
                // it, Window directly follows Global.
                if (menuListType == MenuListsManager.EventMenuType.EventDestination)
                {
                    MenuListNode faderBanks = AttachStub("Fader Banks");
                    faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Down", "BankDown", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                    faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Up", "BankUp", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                    faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Down", "ChanDown", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                    faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Up", "ChanUp", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                    stripMasterSwitches.AddChild(faderBanks);
                }
                // Window is appended after the optional Fader Banks node, so it stays the last
                // child of Strip Master Switches whichever type is built.
                MenuListNode window = AttachStub("Window");
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Transport", "TransportWindow", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Edit", "EditWindow", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mix", "MixWindow", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt", "AltWindow", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mem-Loc", "MemWindow", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                stripMasterSwitches.AddChild(window);
                // Strip Master Switches is filled in completely before it is attached, so the
                // group's first child always holds all of its items.
                dawGroupList.AddChild(stripMasterSwitches);

                // For destination menus, Master Section's children are Keyboard Shortcuts,
                // Function Keys, Status/Group, Transport Keys, Automation Write Enable and Keypad.
                // Other types get only Keyboard Shortcuts, Status/Group, Transport Keys and
                // Automation Write Enable.
                MenuListNode masterSection = AttachStub("Master Section");
                MenuListNode keyboardShortcuts = AttachStub("Keyboard Shortcuts");
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Undo", "EdUndo", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", "EdSave", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                masterSection.AddChild(keyboardShortcuts);
                if (menuListType == MenuListsManager.EventMenuType.EventDestination)
                {
                    MenuListNode functionKeys = AttachStub("Function Keys");
                    functionKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F1", "F1", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                    // The display label and the function string differ here: "F8/ESC" is shown,
                    // but the item is named "F8".
                    functionKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F8/ESC", "F8", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                    masterSection.AddChild(functionKeys);
                }
                MenuListNode statusGroup = AttachStub("Status/Group");
                statusGroup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "GroupSuspend", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                masterSection.AddChild(statusGroup);
                // Transport Keys is built by the shared helper so that the master group can reuse
                // it. Calling it at this point places it between Status/Group and Automation Write
                // Enable.
                JoinAddin(menuListType, masterSection, type, groupNumber, activeOutput);
                MenuListNode automationWriteEnable = AttachStub("Automation Write Enable");
                // Six automation-enable items are added in a fixed order, and none of them depends
                // on the event menu type.
                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Plugin", "AutoEnablePlugin", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Vol", "AutoEnableFader", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Vol", "AutoEnableSend", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Pan", "AutoEnablePan", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Mute", "AutoEnableMute", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Mute", "AutoEnableSendMute", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                masterSection.AddChild(automationWriteEnable);
                if (menuListType == MenuListsManager.EventMenuType.EventDestination)
                {
                    MenuListNode keypad = AttachStub("Keypad");
                    keypad.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("+", "KeypadPlus", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                    keypad.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("-", "KeypadMinus", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                    masterSection.AddChild(keypad);
                }
                dawGroupList.AddChild(masterSection);

                // Misc is a direct child of the group node, not of Master Section, and exists only
                // in destination menus.
                if (menuListType == MenuListsManager.EventMenuType.EventDestination)
                {
                    MenuListNode misc = AttachStub("Misc");
                    misc.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Stop/Play", "FootStopPlay", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                    misc.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Record", "FootRec", type, groupNumber, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                    dawGroupList.AddChild(misc);
                }

                // The helper appends its node last, after Misc. For types other than
                // EventDestination it adds nothing.
                InsertQueue(menuListType, dawGroupList, type, groupNumber, activeOutput); // group queue gets inserted into group item at the end.

                // The group node is attached only after all of its children are built, so the root
                // never holds a partly filled group.
                daw.AddChild(dawGroupList);
            }

            // construct separate stub for the master group
            MenuListNode masterDawOutputStub = AttachStub("Master DAW");
            // The master group uses the DawMasterGroup regularity with number 0 and the fixed
            // output text "DAW" instead of "DAW n". Its Master Section receives only the Transport
            // Keys node from JoinAddin.
            const AssignerRegularity masterType = AssignerRegularity.DawMasterGroup;
            const int number = 0;
            MenuListNode masterSectionList = AttachStub("Master Section");
            JoinAddin(menuListType, masterSectionList, masterType, number, "DAW");
            masterDawOutputStub.AddChild(masterSectionList);

            // The nested-functions node goes directly under "Master DAW", after its Master
            // Section, and only for destination menus.
            InsertQueue(menuListType, masterDawOutputStub, masterType, number, "DAW");

            // "Master DAW" is appended after the loop, so it is always the last child of the root,
            // after every numbered group.
            daw.AddChild(masterDawOutputStub);
            return daw;
        }

        /// Join addin
        private void JoinAddin(MenuListsManager.EventMenuType type, MenuListNode menuStore, AssignerRegularity nextHandler, int nextMessage, string activeOutput)
        {
            // Builds one Transport Keys node and appends it to menuStore. A destination menu gets
            // twelve items: RTZ, END, the eight common keys, then "<" and ">". Any other type gets
            // only the eight common keys, from On-Line to Rec.
            MenuListNode tK = AttachStub("Transport Keys");
            // This check comes before the common keys so that RTZ and END are listed first.
            if (type == MenuListsManager.EventMenuType.EventDestination)
            {
                tK.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz", nextHandler, nextMessage, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                tK.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("END", "End", nextHandler, nextMessage, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
            }
            // These eight items are added for every type, using the caller's regularity, number
            // and output text. Group callers pass DawGroup and the group number, and the master
            // caller passes DawMasterGroup and 0.
            tK.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("On-Line", "Online", nextHandler, nextMessage, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
            tK.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop", "Loop", nextHandler, nextMessage, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
            tK.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Quick Punch", "QuickPunch", nextHandler, nextMessage, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
            tK.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind", "Rw", nextHandler, nextMessage, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
            tK.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Forward", "Fw", nextHandler, nextMessage, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
            tK.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop", "Stop", nextHandler, nextMessage, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
            tK.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play", "Play", nextHandler, nextMessage, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
            tK.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec", "Rec", nextHandler, nextMessage, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
            // The nudge items are appended after Rec, so for destination menus they are the last
            // two entries.
            if (type == MenuListsManager.EventMenuType.EventDestination)
            {
                tK.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("<", "NudgeDown", nextHandler, nextMessage, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                tK.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(">", "NudgeUp", nextHandler, nextMessage, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
            }
            // The node is attached after it is filled, and it goes after any children menuStore
            // already has.
            menuStore.AddChild(tK);
        }

        /// Insert queue
        private void InsertQueue(MenuListsManager.EventMenuType type, MenuListNode menuStore, AssignerRegularity nextHandler, int nextMessage, string activeOutput)
        {
            // For types other than EventDestination the method returns without changing menuStore.
            // Otherwise it appends one node holding Prev and Next, built with the caller's
            // regularity, number and output text.
            if (type == MenuListsManager.EventMenuType.EventDestination)
            {
                MenuListNode nF = AttachStub("PRIRORA Nested Functions");
                nF.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Prev", "Prev", nextHandler, nextMessage, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                nF.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Next", "Next", nextHandler, nextMessage, 0, AssignerFunctionLocation.OnlyIncludeMenuHierarchy, false, activeOutput)));
                // Because the node is appended, the caller's ordering decides where it lands. Both
                // callers call this after their other children, so it ends up last.
                menuStore.AddChild(nF);
            }
        }
    }
}
