/*
 * Builds and caches the trees of DAW soft-key functions that an event page offers for selection,
 * one tree per EventMenuType. PageEventActionMenuBranch is the entry point. Under a lock, it
 * returns the cached tree or calls BuildMenu once and stores the result. BuildMenu adds one "DAW
 * n" branch for each per-studio-monitor instance, plus a single "Master DAW" branch bound to the
 * console instance. It uses AddTransportKeys and AddNestedFunctions for the parts both kinds of
 * branch share. EventDestination menus get extra groups and keys that every other menu type leaves
 * out.
 */
using PRIRORA.UIFramework;
using PRIRORA.Utils;
using System.Collections.Generic;
using PRIRORA.ViewModel;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using static PRIRORA.ViewModel.MenuLists.MenuListsManager;
using static PRIRORA.NetworkTypes.AssignerRegularity;
using PRIRORA.NetworkTypes;
using static PRIRORA.NetworkTypes.AssignerFunctionLocation;

namespace ViewModel
{
    internal class PageConfigMenuList : PathSettingsDatabaseEditor
    {
        public PageConfigMenuList()
        {
        }

        /// <summary>
        /// Holds the finished tree for each menu type, so each type is built at most once per
        /// object of this class. Later callers get the same node object back, so any change made to
        /// a returned tree is seen by every later caller of that type.
        /// </summary>
        private readonly Dictionary<EventMenuType, MenuListNode> menuCache = new Dictionary<EventMenuType, MenuListNode>();

        /// <summary>
        /// Guards menuCache, because Dictionary does not support a write running alongside other
        /// reads or writes.
        /// </summary>
        readonly object cacheLock = new object();

        /// <summary>
        /// Returns the tree for outputID and builds it on first request. The build runs inside the
        /// lock, so two threads asking for the same type at once produce one tree, not two. The
        /// cost is that a request for any other type waits until the build in progress finishes.
        /// </summary>
        public MenuListNode PageEventActionMenuBranch(EventMenuType outputID)
        {
            lock (cacheLock)
            {
                if (!menuCache.TryGetValue(outputID, out var menu))
                {
                    menu = BuildMenu(outputID);

                    // Stored before returning so the next call for this type takes the TryGetValue
                    // path and skips the rebuild.
                    menuCache[outputID] = menu;
                }

                return menu;
            }
        }

        /// <summary>
        /// Assembles the whole tree for one menu type. It adds the per-instance DAW branches first
        /// and the Master DAW branch last. Each EventDestination check decides whether a group or
        /// key is added at all, rather than disabling it.
        /// </summary>
        private MenuListNode BuildMenu(EventMenuType menuType)
        {
            // Root node titled "DAW"; every branch built below is attached to it.
            var root = IncreaseAssembly("DAW");

            // One branch for each instance that AllRegulars reports for the per-studio-monitor
            // regularity. If it yields none, the root holds only the Master DAW branch.
            foreach (var i in AssignerRegularityHelper.AllRegulars(PerStudioMonitor))
            {
                // The label is both the branch title and an argument to every item below it. For
                // example, instance 2 gives "DAW 2". Master DAW items get plain "DAW" instead.
                var label = "DAW " + i;

                var dawNode = IncreaseAssembly(label);

                // Groups go under this node in the order Select - Assign, Global, Fader Banks
                // (destination menus only), Window.
                var stripMasterSwitches = IncreaseAssembly("Strip Master Switches");

                var selectAssign = IncreaseAssembly("Select - Assign");
                // Each item passes its display text first and its function name second. Next come
                // the regularity and instance i, which tie the item to this DAW. The remaining
                // arguments are the same for every item in this file, apart from label.
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send A", "SendA", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send B", "SendB", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send C", "SendC", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send D", "SendD", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send E", "SendE", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pan", "Pan", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mute", "Mute", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Flip", "Flip", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                stripMasterSwitches.AddChild(selectAssign);

                var global = IncreaseAssembly("Global");
                global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                stripMasterSwitches.AddChild(global);

                // Fader Banks appears only in destination menus. For any other type, Strip Master
                // Switches holds three groups instead of four.
                if (menuType == EventMenuType.EventDestination)
                {
                    var faderBanks = IncreaseAssembly("Fader Banks");
                    faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Down", "BankDown", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                    faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Up", "BankUp", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                    faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Down", "ChanDown", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                    faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Up", "ChanUp", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                    stripMasterSwitches.AddChild(faderBanks);
                }

                var window = IncreaseAssembly("Window");
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Transport", "TransportWindow", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Edit", "EditWindow", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mix", "MixWindow", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt", "AltWindow", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mem-Loc", "MemWindow", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                stripMasterSwitches.AddChild(window);

                dawNode.AddChild(stripMasterSwitches);

                // Master Section collects Keyboard Shortcuts, Function Keys, Status/Group,
                // Transport Keys, Automation Write Enable and Keypad, with the destination-only
                // groups skipped for other types.
                var masterSection = IncreaseAssembly("Master Section");

                var keyboardShortcuts = IncreaseAssembly("Keyboard Shortcuts");
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Undo", "EdUndo", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", "EdSave", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                masterSection.AddChild(keyboardShortcuts);

                // Function Keys are destination-only, so non-destination menus go straight from
                // Keyboard Shortcuts to Status/Group.
                if (menuType == EventMenuType.EventDestination)
                {
                    var functionKeys = IncreaseAssembly("Function Keys");
                    functionKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F1", "F1", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                    functionKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F8/ESC", "F8", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                    masterSection.AddChild(functionKeys);
                }

                var statusGroup = IncreaseAssembly("Status/Group");
                statusGroup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "GroupSuspend", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                masterSection.AddChild(statusGroup);

                // Called at this point so Transport Keys lands between Status/Group and Automation
                // Write Enable, since AddTransportKeys appends its group to whatever parent it is
                // given. The same helper builds the Master DAW transport group, keeping the two
                // lists identical apart from regularity, instance and label.
                AddTransportKeys(menuType, masterSection, PerStudioMonitor, i, label);

                var automationWriteEnable = IncreaseAssembly("Automation Write Enable");
                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Plugin", "AutoEnablePlugin", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Vol", "AutoEnableFader", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Vol", "AutoEnableSend", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Pan", "AutoEnablePan", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Mute", "AutoEnableMute", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Mute", "AutoEnableSendMute", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                masterSection.AddChild(automationWriteEnable);

                // Keypad is destination-only, like Fader Banks and Function Keys.
                if (menuType == EventMenuType.EventDestination)
                {
                    var keypad = IncreaseAssembly("Keypad");
                    keypad.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("+", "KeypadPlus", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                    keypad.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("-", "KeypadMinus", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                    masterSection.AddChild(keypad);
                }

                dawNode.AddChild(masterSection);

                // Misc is attached to dawNode itself, next to the two sections rather than inside
                // one, and only in destination menus.
                if (menuType == EventMenuType.EventDestination)
                {
                    var misc = IncreaseAssembly("Misc");
                    misc.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Stop/Play", "FootStopPlay", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                    misc.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Record", "FootRec", PerStudioMonitor, i, 0, AudioServer, false, label, null, null)));
                    dawNode.AddChild(misc);
                }

                // Comes last in each DAW branch. For non-destination types it adds nothing, so the
                // branch ends with Master Section.
                AddNestedFunctions(menuType, dawNode, PerStudioMonitor, i, label);

                root.AddChild(dawNode);
            }

            // A single branch, not one per instance, built with the console regularity, instance 0
            // and the label "DAW". It carries only a Master Section with transport keys and, in
            // destination menus, the nested functions, with none of the strip switches or other
            // groups.
            var masterDaw = IncreaseAssembly("Master DAW");

            {
                // The braces only limit the scope of masterDawSection; the code runs as it would
                // without them.
                var masterDawSection = IncreaseAssembly("Master Section");

                // Same transport group as in each DAW branch, but bound to the console instance,
                // so these keys are not tied to any one studio-monitor instance.
                AddTransportKeys(menuType, masterDawSection, PerConsole, 0, "DAW");

                masterDaw.AddChild(masterDawSection);
            }

            AddNestedFunctions(menuType, masterDaw, PerConsole, 0, "DAW");

            root.AddChild(masterDaw);

            return root;
        }

        /// <summary>
        /// Adds one Transport Keys group to parent, with each item tied to the given regularity,
        /// instance and label. A destination menu gets 11 keys: RTZ and END, the seven core keys
        /// from On-Line to Rec, then the two nudge keys. Any other type gets only the seven core
        /// keys.
        /// </summary>
        void AddTransportKeys(EventMenuType menuType, MenuListNode parent, AssignerRegularity regularity, int instance, string label)
        {
            var transportKeys = IncreaseAssembly("Transport Keys");
            // RTZ and END are added before the core keys, so in destination menus they lead the
            // group.
            if (menuType == EventMenuType.EventDestination)
            {
                transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz", regularity, instance, 0, AudioServer, false, label, null, null)));
                transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("END", "End", regularity, instance, 0, AudioServer, false, label, null, null)));
            }
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("On-Line", "Online", regularity, instance, 0, AudioServer, false, label, null, null)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop", "Loop", regularity, instance, 0, AudioServer, false, label, null, null)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Quick Punch", "QuickPunch", regularity, instance, 0, AudioServer, false, label, null, null)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind", "Rw", regularity, instance, 0, AudioServer, false, label, null, null)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Forward", "Fw", regularity, instance, 0, AudioServer, false, label, null, null)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop", "Stop", regularity, instance, 0, AudioServer, false, label, null, null)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play", "Play", regularity, instance, 0, AudioServer, false, label, null, null)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec", "Rec", regularity, instance, 0, AudioServer, false, label, null, null)));
            // The nudge keys are added after Rec, so in destination menus they close the group.
            if (menuType == EventMenuType.EventDestination)
            {
                transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("<", "NudgeDown", regularity, instance, 0, AudioServer, false, label, null, null)));
                transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(">", "NudgeUp", regularity, instance, 0, AudioServer, false, label, null, null)));
            }

            parent.AddChild(transportKeys);
        }

        /// <summary>
        /// Adds the nested Prev/Next group for destination menus only. For any other type, parent
        /// is left unchanged rather than given an empty group.
        /// </summary>
        void AddNestedFunctions(EventMenuType menuType, MenuListNode parent, AssignerRegularity regularity, int instance, string label)
        {
            if (menuType == EventMenuType.EventDestination)
            {
                var nestedFunctions = IncreaseAssembly("PRIRORA Nested Functions");
                nestedFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Prev", "Prev", regularity, instance, 0, AudioServer, false, label, null, null)));
                nestedFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Next", "Next", regularity, instance, 0, AudioServer, false, label, null, null)));
                parent.AddChild(nestedFunctions);
            }
        }
    }
}
