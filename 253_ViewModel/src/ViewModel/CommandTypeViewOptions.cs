/*
 * Builds, on first request and once per instance, a menu tree of assignable soft-key functions
 * grouped under a "DAW" heading. DawControlBranch is the only way in: it takes a lock, and if no
 * tree exists yet it calls BuildDawBranch, which stores the root in the dawBranch field before
 * filling it. BuildDawBranch creates one subtree per number that
 * AssignerRegularityHelper.AllRegulars returns for the DAW regularity, then one "Master DAW"
 * subtree. AddTransportKeys and AddNestedFunctions add groups that both kinds of subtree share, so
 * those groups differ only in the regularity, index and name passed in. Every group node comes
 * from SaveClient, and every leaf wraps a SoftKeyFunctionMenuItem in a FunctionMenuListNode.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// SaveClient is not declared here, so it comes from the base classes; besides the cached root
    /// and its lock, the class keeps no state of its own.
    /// </summary>
    internal class CommandTypeViewOptions : XmlFileViewOptions
    {
        /// <summary>
        /// Root of the tree, null until the first read of DawControlBranch; once set it is never
        /// replaced, so every later read returns the same node.
        /// </summary>
        private MenuListNode dawBranch;
        /// <summary>
        /// Lock object guarding the check-and-build of dawBranch; because it is private and
        /// readonly, no outside code can take the same lock.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Does no work: the tree is built on the first read of DawControlBranch rather than here,
        /// so creating an instance stays cheap.
        /// </summary>
        public CommandTypeViewOptions()
        {
        }

        /// <summary>
        /// Returns the cached tree, building it first if needed; concurrent first reads all receive
        /// the same root.
        /// </summary>
        public MenuListNode DawControlBranch
        {
            get
            {
                // The null check and the whole build run under one lock, so a second thread
                // arriving mid-build waits and then sees the finished tree instead of starting a
                // second build or reading a half-filled one.
                lock (syncRoot)
                {
                    // Null means no build has stored a root yet; once BuildDawBranch has run,
                    // later reads skip straight to the return.
                    if (dawBranch == null)
                    {
                        BuildDawBranch();
                    }
                    return dawBranch;
                }
            }
        }

        /// <summary>
        /// Fills dawBranch in two phases: first one "DAW n" subtree per number from AllRegulars, in
        /// the order they are returned, then a single "Master DAW" subtree appended last. It relies
        /// on the lock held by DawControlBranch, because it writes the field before the tree's
        /// children are complete.
        /// </summary>
        private void BuildDawBranch()
        {
            // The root is stored before any child is added; every later child attaches to this
            // same object, so the field holds the complete tree once the method returns.
            dawBranch = SaveClient("DAW");

            // Each number n drives one subtree. If the sequence is empty, the root holds only
            // "Master DAW". Nothing here checks for duplicates, so a repeated number would yield a
            // repeated subtree.
            foreach (int n in AssignerRegularityHelper.AllRegulars(AssignerRegularity.DAW))
            {
                // For n = 2 this gives "DAW 2"; the same string is both the subtree heading and
                // the last argument of every item created in this pass, tying each item to its
                // numbered subtree.
                string dawName = "DAW " + n;
                var dawNode = SaveClient(dawName);
                // Group nodes are created first, filled with items, and only then attached to
                // their parent, so each group is complete by the time it joins the tree.
                var stripMasterSwitches = SaveClient("Strip Master Switches");
                var selectAssign = SaveClient("Select - Assign");
                // Every item in this loop passes the display label first and a function identifier
                // second. These are followed by the DAW regularity, the loop number n, a fixed 0,
                // NestedChannelFunctions, false and dawName, and only the first two arguments
                // change from item to item. The label and identifier can differ, as with "Mem-Loc"
                // and "MemWindow" further down.
                selectAssign.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Send A",
                    "SendA", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                selectAssign.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Send B",
                    "SendB", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                selectAssign.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Send C",
                    "SendC", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                selectAssign.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Send D",
                    "SendD", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                selectAssign.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Send E",
                    "SendE", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                // Items are added in the order written: five sends, then Pan, Mute and Flip, eight
                // in all.
                selectAssign.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Pan", "Pan",
                    AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                selectAssign.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Mute", "Mute",
                    AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                selectAssign.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Flip", "Flip",
                    AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));

                // Strip Master Switches collects five groups in this order: Select - Assign,
                // Global, Misc, Fader Banks and Window, holding 8 + 2 + 1 + 4 + 5 = 20 items.
                stripMasterSwitches.AddChild(selectAssign);
                var global = SaveClient("Global");
                // The label "Suspend" appears again under Status/Group. The two items differ by
                // identifier, "AutoSuspend" here and "GroupSuspend" there, so the identifier and
                // not the label tells them apart.
                global.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Suspend",
                    "AutoSuspend", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                global.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                    "Rec/Rdy All",
                    "AllRecord", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                stripMasterSwitches.AddChild(global);
                // Misc holds a single item, so this group has exactly one entry in each numbered
                // subtree.
                var misc = SaveClient("Misc");
                misc.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Default",
                    "Default", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                stripMasterSwitches.AddChild(misc);
                // Fader Banks holds bank and channel steps in both directions, four items whose
                // identifiers are shortened forms such as "ChanDown" rather than copies of the
                // labels.
                var faderBanks = SaveClient("Fader Banks");
                faderBanks.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Bank Down",
                    "BankDown", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                faderBanks.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Bank Up",
                    "BankUp", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                faderBanks.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Channel Down",
                    "ChanDown", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                faderBanks.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Channel Up",
                    "ChanUp", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));

                stripMasterSwitches.AddChild(faderBanks);
                var window = SaveClient("Window");
                window.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Transport",
                    "TransportWindow", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions,
                    false, dawName)));
                window.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Edit",
                    "EditWindow", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                window.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Mix",
                    "MixWindow", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                window.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Alt",
                    "AltWindow", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                window.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Mem-Loc",
                    "MemWindow", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                stripMasterSwitches.AddChild(window);
                // Strip Master Switches is attached only after all five of its groups are filled,
                // making it the first child of the numbered subtree; Master Section follows and
                // Console Nested Functions comes last.
                dawNode.AddChild(stripMasterSwitches);
                // Master Section gathers seven groups: Keyboard Shortcuts, Function Keys, Auto
                // Mode, Status/Group, the shared Transport Keys, Automation Write Enable and
                // Keypad, for 6 + 2 + 6 + 3 + 12 + 6 + 2 = 37 items.
                var masterSection = SaveClient("Master Section");
                var keyboardShortcuts = SaveClient("Keyboard Shortcuts");
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Undo",
                    "EdUndo", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Save",
                    "EdSave", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                    "Shift/Add", "EdShift", AssignerRegularity.DAW, n, 0,
                    AssignerFunctionLocation.NestedChannelFunctions, false, dawName)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                    "Option/All", "EdOption", AssignerRegularity.DAW, n, 0,
                    AssignerFunctionLocation.NestedChannelFunctions, false, dawName)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                    "Ctrl/Clutch", "EdControl", AssignerRegularity.DAW, n, 0,
                    AssignerFunctionLocation.NestedChannelFunctions, false, dawName)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                    "CMD/Alt/Fine", "EdAlt", AssignerRegularity.DAW, n, 0,
                    AssignerFunctionLocation.NestedChannelFunctions, false, dawName)));
                masterSection.AddChild(keyboardShortcuts);
                var functionKeys = SaveClient("Function Keys");
                functionKeys.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("F1", "F1",
                    AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                // Only two function-key items are created, F1 and the one labelled "F8/ESC", whose
                // identifier is just "F8".
                functionKeys.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("F8/ESC", "F8",
                    AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                masterSection.AddChild(functionKeys);
                // Auto Mode holds six items, and each identifier is "Auto" plus the label, from
                // "AutoRead" to "AutoOff".
                var autoMode = SaveClient("Auto Mode");
                autoMode.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Read", "AutoRead",
                    AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                autoMode.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Latch",
                    "AutoLatch", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                autoMode.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Trim", "AutoTrim",
                    AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                autoMode.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Touch",
                    "AutoTouch", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                autoMode.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Write",
                    "AutoWrite", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                autoMode.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Off", "AutoOff",
                    AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                masterSection.AddChild(autoMode);
                var statusGroup = SaveClient("Status/Group");
                statusGroup.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Auto",
                    "AutoStatus", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                statusGroup.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Group",
                    "GroupStatus", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions,
                    false, dawName)));
                statusGroup.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Suspend",
                    "GroupSuspend", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions,
                    false, dawName)));
                masterSection.AddChild(statusGroup);
                // Transport Keys comes from the shared helper, so the numbered subtrees and Master
                // DAW get the same twelve items. Here it receives the DAW regularity, n and
                // dawName, and it lands between Status/Group and Automation Write Enable because
                // of where this call sits.
                AddTransportKeys(masterSection, AssignerRegularity.DAW, n, dawName);
                // The six labels in this group start with "AE", while their identifiers start with
                // "AutoEnable"; for example, "AE Vol" pairs with "AutoEnableFader".
                var automationWriteEnable = SaveClient("Automation Write Enable");
                automationWriteEnable.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("AE Plugin",
                    "AutoEnablePlugin", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions,
                    false, dawName)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("AE Vol",
                    "AutoEnableFader", AssignerRegularity.DAW, n, 0,
                    AssignerFunctionLocation.NestedChannelFunctions, false, dawName)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("AE S Vol",
                    "AutoEnableSend", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions,
                    false, dawName)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("AE Pan",
                    "AutoEnablePan", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions,
                    false, dawName)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("AE Mute",
                    "AutoEnableMute", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions,
                    false, dawName)));
                automationWriteEnable.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("AE S Mute",
                    "AutoEnableSendMute", AssignerRegularity.DAW, n, 0,
                    AssignerFunctionLocation.NestedChannelFunctions, false, dawName)));
                masterSection.AddChild(automationWriteEnable);
                // Keypad holds two items, "+" and "-", whose identifiers are the spelled-out
                // "KeypadPlus" and "KeypadMinus".
                var keypad = SaveClient("Keypad");
                keypad.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("+",
                    "KeypadPlus", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                keypad.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("-",
                    "KeypadMinus", AssignerRegularity.DAW, n, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                    dawName)));
                masterSection.AddChild(keypad);
                dawNode.AddChild(masterSection);
                // Console Nested Functions is appended after Master Section, bringing each
                // numbered subtree to 20 + 37 + 3 = 60 items.
                AddNestedFunctions(dawNode, AssignerRegularity.DAW, n, dawName);
                // A numbered subtree joins the root only when complete, and the subtrees follow
                // the order of the numbers from AllRegulars.
                dawBranch.AddChild(dawNode);
            }

            // The braces after this line only scope the local masterSection, which reuses the name
            // from the loop body without conflict.
            var masterDaw = SaveClient("Master DAW");
            {
                var masterSection = SaveClient("Master Section");
                // Master DAW uses the Master regularity with index 0 and the plain name "DAW"
                // instead of a numbered name; its Master Section holds only the twelve transport
                // items and none of the other six groups.
                AddTransportKeys(masterSection, AssignerRegularity.Master, 0, "DAW");
                masterDaw.AddChild(masterSection);
                // With Console Nested Functions added, Master DAW holds 12 + 3 = 15 items. It is
                // appended after all numbered subtrees, so it is always the root's last child.
                AddNestedFunctions(masterDaw, AssignerRegularity.Master, 0, "DAW");
                dawBranch.AddChild(masterDaw);
            }
        }

        /// <summary>
        /// Adds a "Transport Keys" group of twelve items under parent; regularity, index and name
        /// pass straight to every item, so the same code serves a numbered subtree and the Master
        /// DAW subtree.
        /// </summary>
        private void AddTransportKeys(MenuListNode parent,
            AssignerRegularity regularity, int index, string name)
        {
            var transportKeys = SaveClient("Transport Keys");
            transportKeys.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("RTZ", "Rtz",
                regularity, index, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                name)));
            transportKeys.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("END", "End",
                regularity, index, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                name)));
            transportKeys.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("On-Line", "Online",
                regularity, index, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                name)));
            transportKeys.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Loop", "Loop",
                regularity, index, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                name)));
            transportKeys.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                "Quick Punch", "QuickPunch", regularity, index, 0,
                AssignerFunctionLocation.NestedChannelFunctions, false, name)));
            // Labels and identifiers differ in several entries here: "Rewind" pairs with "Rw" and
            // "Fast Forward" with "Fw".
            transportKeys.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Rewind", "Rw",
                regularity, index, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                name)));
            transportKeys.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Fast Forward",
                "Fw", regularity, index, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                name)));
            transportKeys.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Stop", "Stop",
                regularity, index, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                name)));
            transportKeys.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Play", "Play",
                regularity, index, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                name)));
            transportKeys.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Rec", "Rec",
                regularity, index, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                name)));
            // The two symbol labels "<" and ">" pair with "NudgeDown" and "NudgeUp" and are the
            // last two items in the group.
            transportKeys.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("<", "NudgeDown",
                regularity, index, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                name)));
            transportKeys.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem(">", "NudgeUp",
                regularity, index, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                name)));
            // The group is filled before it is attached, and it goes after whatever parent already
            // holds, so its position depends on when the caller invokes this helper.
            parent.AddChild(transportKeys);
        }

        /// <summary>
        /// Adds a "Console Nested Functions" group of three items under parent, passing regularity,
        /// index and name through unchanged; both subtree kinds call it as their final step.
        /// </summary>
        private void AddNestedFunctions(MenuListNode parent,
            AssignerRegularity regularity, int index, string name)
        {
            var nestedFunctions = SaveClient("Console Nested Functions");
            nestedFunctions.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Prev", "Prev",
                regularity, index, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                name)));
            nestedFunctions.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Next", "Next",
                regularity, index, 0, AssignerFunctionLocation.NestedChannelFunctions, false,
                name)));
            // The only marker item targets marker 1 by identifier; no item for any other marker is
            // created here.
            nestedFunctions.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                "Goto Marker 1", "GotoMarker1", regularity, index, 0,
                AssignerFunctionLocation.NestedChannelFunctions, false, name)));
            // Both callers invoke this helper last, so this group is always the final child of its
            // parent subtree.
            parent.AddChild(nestedFunctions);
        }
    }
}
