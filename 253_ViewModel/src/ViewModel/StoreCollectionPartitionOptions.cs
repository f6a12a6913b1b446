/*
 * Builds, once and on demand, a menu tree of soft-key functions under a "DAW" root. The tree has
 * one subtree per index that AssignerRegularityHelper.AllRegulars yields for the DAW regularity,
 * followed by a "Master DAW" subtree. The DawControlBranch getter takes the lock, calls
 * BuildDawControlBranch on the first read and returns the cached root after that.
 * BuildDawControlBranch fills each DAW subtree inline. It calls AddTransportKeys and
 * AddNestedFunctions for the groups that both the per-DAW and master subtrees share, passing the
 * regularity, index and group name each leaf item should carry.
 */
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

namespace ViewModel
{
    /// <summary>
    /// Extends FileAttributePartitionOptions with the DAW control menu; the only state this class
    /// adds is the lazily built root and the lock that guards it.
    /// </summary>
    class StoreCollectionPartitionOptions : FileAttributePartitionOptions
    {
        /// <summary>
        /// Per-instance lock used only by the DawControlBranch getter. It makes the null check and
        /// the build one step, so concurrent first readers cannot each build a separate tree.
        /// </summary>
        private readonly object syncLock = new object();
        public StoreCollectionPartitionOptions()
        {
        }

        /// <summary>
        /// Cached root of the DAW menu. It stays null until the first read of DawControlBranch;
        /// after that, every read returns the same node instance.
        /// </summary>
        private MenuListNode dawControlBranch;
        /// <summary>
        /// Returns the DAW root, building it on the first read; later reads from any thread get the
        /// same instance without a rebuild.
        /// </summary>
        public MenuListNode DawControlBranch
        {
            get
            {
                // The lock is held across both the check and the build. A second thread arriving
                // mid-build therefore waits and then sees the finished tree, rather than starting
                // a second build or reading a half-filled one.
                lock (syncLock)
                {
                    if (dawControlBranch == null)
                        BuildDawControlBranch();
                    return dawControlBranch;
                }
            }
        }

        /// <summary>
        /// Runs once, under syncLock. The root is stored in the field first and nodes are appended
        /// to it afterwards, so the field points at a partly populated root during the build; only
        /// the getter's lock keeps other readers from seeing it in that state.
        /// </summary>
        private void BuildDawControlBranch()
        {
            dawControlBranch = DisposeAssembly("DAW");

            // One subtree per value from AllRegulars(DAW); if that sequence is empty, the root
            // gets only the Master DAW child. Every leaf below passes i as its index, so items in
            // different subtrees differ by index and group name even where label and function name
            // match.
            foreach (int i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.DAW))
            {
                // Group name shared by every item in this subtree; for example, i = 2 gives "DAW
                // 2". The Master DAW subtree uses plain "DAW" instead.
                string dawName = "DAW " + i;

                MenuListNode dawNode = DisposeAssembly(dawName);

                // First of the two top-level groups of each DAW node. It collects five sub-groups
                // below: Select - Assign, Global, Misc, Fader Banks and Window, attached in that
                // sequence.
                MenuListNode stripMasterSwitches = DisposeAssembly("Strip Master Switches");

                MenuListNode selectAssign = DisposeAssembly("Select - Assign");

                // Each leaf wraps a SoftKeyFunctionMenuItem built from a display label, a function
                // name string, the DAW regularity, index i and dawName. The other arguments (0,
                // TextZone, false) are the same for every item in this file. Eight items go into
                // this group.
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send A", "SendA", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send B", "SendB", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send C", "SendC", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send D", "SendD", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send E", "SendE", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pan", "Pan", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mute", "Mute", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Flip", "Flip", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));

                // The group is attached only after it is filled, and this AddChild comes before
                // the other four, so Select - Assign is the first sibling added.
                stripMasterSwitches.AddChild(selectAssign);

                MenuListNode globalNode = DisposeAssembly("Global");

                // The label "Suspend" also appears under Status/Group. Here it maps to AutoSuspend
                // and there to GroupSuspend, so the function name string, not the label, tells the
                // two items apart.
                globalNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                globalNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));

                stripMasterSwitches.AddChild(globalNode);

                MenuListNode misc = DisposeAssembly("Misc");

                misc.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Default", "Default", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));

                stripMasterSwitches.AddChild(misc);

                MenuListNode faderBanks = DisposeAssembly("Fader Banks");

                faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Down", "BankDown", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Up", "BankUp", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Down", "ChanDown", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Up", "ChanUp", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));

                stripMasterSwitches.AddChild(faderBanks);

                MenuListNode windowNode = DisposeAssembly("Window");

                windowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Transport", "TransportWindow", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                windowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Edit", "EditWindow", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                windowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mix", "MixWindow", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                windowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt", "AltWindow", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                windowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mem-Loc", "MemWindow", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));

                stripMasterSwitches.AddChild(windowNode);

                // Strip Master Switches is attached after all five of its groups are in place, and
                // it becomes the DAW node's first child.
                dawNode.AddChild(stripMasterSwitches);

                // Second top-level group of each DAW node. It receives Keyboard Shortcuts,
                // Function Keys, Auto Mode, Status/Group, Transport Keys, Automation Write Enable
                // and Keypad, added in that sequence.
                MenuListNode masterSection = DisposeAssembly("Master Section");

                MenuListNode keyboardShortcuts = DisposeAssembly("Keyboard Shortcuts");

                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Undo", "EdUndo", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", "EdSave", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Shift/Add", "EdShift", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Option/All", "EdOption", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Ctrl/Clutch", "EdControl", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("CMD/Alt/Fine", "EdAlt", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));

                masterSection.AddChild(keyboardShortcuts);

                MenuListNode functionKeys = DisposeAssembly("Function Keys");

                functionKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F1", "F1", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                // The label "F8/ESC" maps to function name "F8"; F1 and F8 are the only keys
                // offered in this group.
                functionKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F8/ESC", "F8", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));

                masterSection.AddChild(functionKeys);

                MenuListNode autoMode = DisposeAssembly("Auto Mode");

                autoMode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Read", "AutoRead", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                autoMode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Latch", "AutoLatch", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                autoMode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Trim", "AutoTrim", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                autoMode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Touch", "AutoTouch", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                autoMode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Write", "AutoWrite", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                autoMode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Off", "AutoOff", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));

                masterSection.AddChild(autoMode);

                MenuListNode statusGroup = DisposeAssembly("Status/Group");

                statusGroup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Auto", "AutoStatus", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                statusGroup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Group", "GroupStatus", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                statusGroup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "GroupSuspend", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));

                masterSection.AddChild(statusGroup);

                // Transport Keys comes from the shared helper, with the DAW regularity, index i
                // and dawName. Because of where this call sits, the group lands between
                // Status/Group and Automation Write Enable.
                AddTransportKeys(masterSection, AssignerRegularity.DAW, i, dawName);

                MenuListNode automationWriteEnable = DisposeAssembly("Automation Write Enable");

                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Plugin", "AutoEnablePlugin", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Vol", "AutoEnableFader", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Vol", "AutoEnableSend", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Pan", "AutoEnablePan", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Mute", "AutoEnableMute", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Mute", "AutoEnableSendMute", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));

                masterSection.AddChild(automationWriteEnable);

                MenuListNode keypad = DisposeAssembly("Keypad");

                keypad.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("+", "KeypadPlus", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));
                keypad.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("-", "KeypadMinus", AssignerRegularity.DAW, i, 0, AssignerFunctionLocation.TextZone, false, dawName)));

                masterSection.AddChild(keypad);

                dawNode.AddChild(masterSection);

                // Appended after Master Section. Each DAW node therefore ends with three children
                // in order: Strip Master Switches, Master Section and the nested functions group.
                AddNestedFunctions(dawNode, AssignerRegularity.DAW, i, dawName);

                // The finished subtree is attached last. The root receives DAW nodes in the order
                // AllRegulars yields their indices.
                dawControlBranch.AddChild(dawNode);
            }

            // Added after every per-DAW node, with the Master regularity, index 0 and group name
            // "DAW". Its Master Section holds only the transport keys, and the extra braces below
            // just scope the local variables.
            MenuListNode masterDaw = DisposeAssembly("Master DAW");
            {

                MenuListNode masterDawSection = DisposeAssembly("Master Section");

                // The same twelve transport items as each DAW node, differing only in regularity
                // Master, index 0 and group name "DAW".
                AddTransportKeys(masterDawSection, AssignerRegularity.Master, 0, "DAW");

                masterDaw.AddChild(masterDawSection);

                // Nested functions follow the Master Section here, the same order as in the
                // per-DAW nodes.
                AddNestedFunctions(masterDaw, AssignerRegularity.Master, 0, "DAW");

                dawControlBranch.AddChild(masterDaw);
            }
        }

        /// <summary>
        /// Transport keys - available for all MasterDAW and DAWs
        /// </summary>
        private void AddTransportKeys(MenuListNode parent, AssignerRegularity regularity, int index, string groupName)
        {
            // Items are constructed fresh on each call, so the transport items of different DAW
            // subtrees and of the Master DAW are separate instances.
            MenuListNode transportKeys = DisposeAssembly("Transport Keys");

            // Twelve items built from the caller's regularity, index and groupName. "<" and ">"
            // map to NudgeDown and NudgeUp, and Rewind and Fast Forward map to Rw and Fw.
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz", regularity, index, 0, AssignerFunctionLocation.TextZone, false, groupName)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("END", "End", regularity, index, 0, AssignerFunctionLocation.TextZone, false, groupName)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("On-Line", "Online", regularity, index, 0, AssignerFunctionLocation.TextZone, false, groupName)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop", "Loop", regularity, index, 0, AssignerFunctionLocation.TextZone, false, groupName)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Quick Punch", "QuickPunch", regularity, index, 0, AssignerFunctionLocation.TextZone, false, groupName)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind", "Rw", regularity, index, 0, AssignerFunctionLocation.TextZone, false, groupName)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Forward", "Fw", regularity, index, 0, AssignerFunctionLocation.TextZone, false, groupName)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop", "Stop", regularity, index, 0, AssignerFunctionLocation.TextZone, false, groupName)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play", "Play", regularity, index, 0, AssignerFunctionLocation.TextZone, false, groupName)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec", "Rec", regularity, index, 0, AssignerFunctionLocation.TextZone, false, groupName)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("<", "NudgeDown", regularity, index, 0, AssignerFunctionLocation.TextZone, false, groupName)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(">", "NudgeUp", regularity, index, 0, AssignerFunctionLocation.TextZone, false, groupName)));

            // Appended as the parent's next child, so the group's position among its siblings
            // depends on when the caller invokes this helper.
            parent.AddChild(transportKeys);
        }

        /// <summary>
        /// Adds a "PRIRORA Nested Functions" group as the next child of the parent. It is used both for
        /// each DAW and for the Master DAW, with the caller's regularity, index and group name.
        /// </summary>
        private void AddNestedFunctions(MenuListNode parent, AssignerRegularity regularity, int index, string groupName)
        {
            MenuListNode nestedFunctions = DisposeAssembly("PRIRORA Nested Functions");

            // Three items built from the caller's arguments. For a DAW with i = 3, each carries
            // regularity DAW, index 3 and group "DAW 3"; for the Master DAW, each carries
            // regularity Master, index 0 and group "DAW".
            nestedFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Prev", "Prev", regularity, index, 0, AssignerFunctionLocation.TextZone, false, groupName)));
            nestedFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Next", "Next", regularity, index, 0, AssignerFunctionLocation.TextZone, false, groupName)));
            nestedFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Goto Marker 1", "GotoMarker1", regularity, index, 0, AssignerFunctionLocation.TextZone, false, groupName)));

            parent.AddChild(nestedFunctions);
        }
    }
}
