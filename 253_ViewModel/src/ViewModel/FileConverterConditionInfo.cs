/*
 * Builds, once and on demand, a menu tree rooted at a node titled "DAW" whose leaves are all
 * soft-key function items. The public property takes a lock, calls the builder only while the
 * cached root is null, and hands back the same root on every later read. The builder loops over
 * every regular index of AssignerRegularity.VCACabinet1 and, for each one, assembles a "DAW n"
 * branch with three groups: strip master switches, master section and nested functions. Group
 * nodes come from the base class helper UnregisterRegistry, which returns a new node on each call,
 * so no node is shared between indices.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// Builds the DAW control menu content
    /// </summary>
    internal class FileConverterConditionInfo : SelectionEventArgsConditionInfo
    {
        /// <summary>
        /// Contains the menu content based on which MenuList is selected
        /// </summary>
        private MenuListNode filterSet;

        /// <summary>
        /// Sync object for writing to menu
        /// </summary>
        private readonly object nextHandler = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="FileConverterConditionInfo"/> class.
        /// <para>
        /// The menu content is built by <see cref="DeployActivity"/> on first access
        /// </para>
        /// </summary>
        public FileConverterConditionInfo()
        {
        }

        /// <summary>
        /// Gets the Daw Control Branch
        /// </summary>
        public MenuListNode DawControlBranch
        {
            // Reading this property is the only call site of DeployActivity in this class, so the
            // tree is built lazily by whichever caller reads it first and never by the
            // constructor.
            get
            {
                // The lock covers both the null check and the whole build. Two threads reading at
                // the same moment therefore cannot both build: the second waits until the first
                // releases the lock and then sees a non-null tree.
                lock (this.nextHandler)
                {
                    // If the menu content is not set, this tries to populate the content
                    // before it is accessed by the caller
                    if (this.filterSet == null)
                    {
                        // This fills filterSet in place. UnregisterRegistry always returns a newly
                        // constructed node, so the field is non-null after this call and later
                        // reads skip the build.
                        this.DeployActivity();
                    }

                    // Every caller receives the same root object held in the field. Nodes added to
                    // it later are therefore seen by all readers.
                    return this.filterSet;
                }
            }
        }

        /// <summary>
        /// Deploys the menu Table for the DAW Control Menu
        /// </summary>
        private void DeployActivity()
        {
            #region SSt

            // The root is assigned first so that each per-index branch has a parent to attach to
            // at the end of its loop pass. The field is set before any children exist, but no
            // other reader can observe it until the lock is released.
            this.filterSet = SelectionEventArgsConditionInfo.UnregisterRegistry(
                "DAW");

            // One full branch is built per regular index of VCACabinet1, and that index is passed
            // into every item below. If AllRegulars yields nothing, the root "DAW" node is
            // returned with no children.
            foreach (var index in AssignerRegularity.VCACabinet1.AllRegulars())
            {
                // This label names the branch node and is also passed as the last argument of
                // every item in the branch. For example, index 2 gives "DAW 2".
                var condition = "DAW " + index;

                // This is the branch node for the current index. Its three groups (strip switches,
                // master section, nested functions) are attached to it before the branch itself is
                // added to the root.
                var keyNew = SelectionEventArgsConditionInfo.UnregisterRegistry(condition);
                // This is the first group of the branch. It collects the Select - Assign, Global,
                // Misc, Fader Banks and Window subgroups.
                var strip = SelectionEventArgsConditionInfo.UnregisterRegistry(
                    "Strip Master Switches");

                // This subgroup holds eight entries: Send A to Send E, then Pan, Mute and Flip.
                var selectAssign =
                    SelectionEventArgsConditionInfo.UnregisterRegistry("Select - Assign");
                // Every item in this method uses the same fixed arguments: VCACabinet1, the loop
                // index, 0, AssignerFunctionLocation.Here, false and the branch label. Only the
                // first two strings change from item to item: the display label (here "Send A")
                // and the function name (here "SendA").
                var sendAIDSendA = new SoftKeyFunctionMenuItem(
                    "Send A", "SendA", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                selectAssign.AddChild(
                    new FunctionMenuListNode(sendAIDSendA));
                var sendBIDSendB = new SoftKeyFunctionMenuItem(
                    "Send B", "SendB", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                selectAssign.AddChild(
                    new FunctionMenuListNode(sendBIDSendB));
                var sendCIDSendC = new SoftKeyFunctionMenuItem(
                    "Send C", "SendC", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                selectAssign.AddChild(
                    new FunctionMenuListNode(sendCIDSendC));
                var sendDIDSendD = new SoftKeyFunctionMenuItem(
                    "Send D", "SendD", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                selectAssign.AddChild(
                    new FunctionMenuListNode(sendDIDSendD));
                var sendEIDSendE = new SoftKeyFunctionMenuItem(
                    "Send E", "SendE", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                selectAssign.AddChild(
                    new FunctionMenuListNode(sendEIDSendE));
                // Pan, Mute and Flip follow the five sends in the same subgroup. Their labels and
                // function names are identical strings.
                var panIDPan =
                    new SoftKeyFunctionMenuItem("Pan", "Pan", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                selectAssign.AddChild(
                    new FunctionMenuListNode(panIDPan));
                var muteIDMute =
                    new SoftKeyFunctionMenuItem("Mute", "Mute", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                selectAssign.AddChild(
                    new FunctionMenuListNode(muteIDMute));
                // The variable name mentions Mute, but the strings passed define the Flip item,
                // with both label and function name set to "Flip".
                var muteIDFlip =
                    new SoftKeyFunctionMenuItem("Flip", "Flip", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                selectAssign.AddChild(
                    new FunctionMenuListNode(muteIDFlip));
                strip.AddChild(selectAssign);

                var global = SelectionEventArgsConditionInfo.UnregisterRegistry("Global");
                // The Global subgroup holds two items. This Suspend shares its display label with
                // the Suspend under Status/Group, so the function names AutoSuspend and
                // GroupSuspend are the only strings that tell them apart.
                var autoSuspendIDSuspend =
                    new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                global.AddChild(
                    new FunctionMenuListNode(autoSuspendIDSuspend));
                var allRecordIDRecRdy =
                    new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                global.AddChild(
                    new FunctionMenuListNode(allRecordIDRecRdy));
                strip.AddChild(global);

                var misc = SelectionEventArgsConditionInfo.UnregisterRegistry("Misc");
                var defaultIDDefault =
                    new SoftKeyFunctionMenuItem("Default", "Default", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                misc.AddChild(
                    new FunctionMenuListNode(defaultIDDefault));
                strip.AddChild(misc);

                var faderBanks = SelectionEventArgsConditionInfo.UnregisterRegistry("Fader Banks");
                // In Fader Banks, display labels and function names differ. Bank Left maps to
                // BankDown and Bank Right to BankUp. In the channel pair below, Channel Left maps
                // to ChanDown and Channel Right to ChanUp.
                var bankDownIDBankLeft =
                    new SoftKeyFunctionMenuItem("Bank Left", "BankDown", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                faderBanks.AddChild(
                    new FunctionMenuListNode(bankDownIDBankLeft));
                var bankUpIDBankRight =
                    new SoftKeyFunctionMenuItem("Bank Right", "BankUp", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                faderBanks.AddChild(
                    new FunctionMenuListNode(bankUpIDBankRight));
                var chanDownIDChannel =
                    new SoftKeyFunctionMenuItem(
                        "Channel Left", "ChanDown", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                faderBanks.AddChild(
                    new FunctionMenuListNode(chanDownIDChannel));
                var chanUpIDChannelRight =
                    new SoftKeyFunctionMenuItem(
                        "Channel Right", "ChanUp", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                faderBanks.AddChild(
                    new FunctionMenuListNode(chanUpIDChannelRight));
                // This attaches the four navigation items. Each UnregisterRegistry call above made
                // a fresh group node, so this group belongs only to the current index's strip
                // group.
                strip.AddChild(faderBanks);

                // The Window subgroup holds five items: Transport, Edit, Mix, Alt and Mem-Loc.
                // Their function names end in Window, except Mem-Loc, whose function name is
                // MemWindow.
                var window = SelectionEventArgsConditionInfo.UnregisterRegistry("Window");
                var transportWindowIDTransport =
                    new SoftKeyFunctionMenuItem(
                        "Transport", "TransportWindow", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                window.AddChild(
                    new FunctionMenuListNode(transportWindowIDTransport));
                var editWindowIDEdit =
                    new SoftKeyFunctionMenuItem("Edit", "EditWindow", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                window.AddChild(
                    new FunctionMenuListNode(editWindowIDEdit));
                var mixWindowIDMix =
                    new SoftKeyFunctionMenuItem("Mix", "MixWindow", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                window.AddChild(
                    new FunctionMenuListNode(mixWindowIDMix));
                var altWindowIDAlt =
                    new SoftKeyFunctionMenuItem("Alt", "AltWindow", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                window.AddChild(
                    new FunctionMenuListNode(altWindowIDAlt));
                var memWindowIDMem =
                    new SoftKeyFunctionMenuItem(
                        "Mem-Loc", "MemWindow", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                window.AddChild(
                    new FunctionMenuListNode(memWindowIDMem));
                strip.AddChild(window);

                // This completes the strip-switches group. The master section built next is a
                // sibling of this group under the same branch, not a child of it.
                keyNew.AddChild(strip);

                // This is the second group of the branch. It holds Keyboard Shortcuts, Function
                // Keys, Auto Mode, Status/Group and Transport Keys.
                var masterSwitches = SelectionEventArgsConditionInfo.UnregisterRegistry("Master Section");

                // Keyboard Shortcuts holds six items whose function names all start with Ed. For
                // example, Shift/Add maps to EdShift, Ctrl/Clutch to EdControl and CMD/Alt/Fine to
                // EdAlt.
                var keyboardShortcuts = SelectionEventArgsConditionInfo.UnregisterRegistry("Keyboard Shortcuts");
                var iDUndoIDUndo =
                    new SoftKeyFunctionMenuItem("Undo", "EdUndo", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                keyboardShortcuts.AddChild(
                    new FunctionMenuListNode(iDUndoIDUndo));
                var iDSaveIDSave =
                    new SoftKeyFunctionMenuItem("Save", "EdSave", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                keyboardShortcuts.AddChild(
                    new FunctionMenuListNode(iDSaveIDSave));
                var shiftAdd =
                    new SoftKeyFunctionMenuItem(
                        "Shift/Add", "EdShift", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                keyboardShortcuts.AddChild(
                    new FunctionMenuListNode(shiftAdd));
                var optionAll =
                    new SoftKeyFunctionMenuItem(
                        "Option/All", "EdOption", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                keyboardShortcuts.AddChild(
                    new FunctionMenuListNode(optionAll));
                var ctrlClutch =
                    new SoftKeyFunctionMenuItem(
                        "Ctrl/Clutch", "EdControl", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                keyboardShortcuts.AddChild(
                    new FunctionMenuListNode(ctrlClutch));
                var cmdAltFine =
                    new SoftKeyFunctionMenuItem(
                        "CMD/Alt/Fine", "EdAlt", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                keyboardShortcuts.AddChild(
                    new FunctionMenuListNode(cmdAltFine));
                masterSwitches.AddChild(keyboardShortcuts);

                // Function Keys lists only two keys, F1 and F8/ESC. The F8 item carries the
                // combined label but the plain function name F8.
                var functionKeys = SelectionEventArgsConditionInfo.UnregisterRegistry("Function Keys");
                var iDF1IDF1 =
                    new SoftKeyFunctionMenuItem("F1", "F1", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                functionKeys.AddChild(
                    new FunctionMenuListNode(iDF1IDF1));
                var iDF8escIDF8 =
                    new SoftKeyFunctionMenuItem("F8/ESC", "F8", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                functionKeys.AddChild(
                    new FunctionMenuListNode(iDF8escIDF8));
                masterSwitches.AddChild(functionKeys);

                // Auto Mode holds six modes, Read through Off. Each mode maps to a function name
                // that is its label prefixed with Auto, such as Touch to AutoTouch.
                var autoMode = SelectionEventArgsConditionInfo.UnregisterRegistry("Auto Mode");
                var iDReadIDRead =
                    new SoftKeyFunctionMenuItem("Read", "AutoRead", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                autoMode.AddChild(
                    new FunctionMenuListNode(iDReadIDRead));
                var iDLatchIDLatch =
                    new SoftKeyFunctionMenuItem("Latch", "AutoLatch", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                autoMode.AddChild(
                    new FunctionMenuListNode(iDLatchIDLatch));
                var iDTrimIDTrim =
                    new SoftKeyFunctionMenuItem("Trim", "AutoTrim", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                autoMode.AddChild(
                    new FunctionMenuListNode(iDTrimIDTrim));
                var iDTouchIDTouch =
                    new SoftKeyFunctionMenuItem("Touch", "AutoTouch", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                autoMode.AddChild(
                    new FunctionMenuListNode(iDTouchIDTouch));
                var iDWriteIDWrite =
                    new SoftKeyFunctionMenuItem("Write", "AutoWrite", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                autoMode.AddChild(
                    new FunctionMenuListNode(iDWriteIDWrite));
                var iDOffIDOff =
                    new SoftKeyFunctionMenuItem("Off", "AutoOff", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                autoMode.AddChild(
                    new FunctionMenuListNode(iDOffIDOff));
                masterSwitches.AddChild(autoMode);

                var statusGroup = SelectionEventArgsConditionInfo.UnregisterRegistry("Status/Group");
                // The function name AutoStatue is passed exactly as written here, while the label
                // shown is just "Auto".
                var autoStatueIDAuto =
                    new SoftKeyFunctionMenuItem("Auto", "AutoStatue", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                statusGroup.AddChild(
                    new FunctionMenuListNode(autoStatueIDAuto));
                var groupStatusIDGroup =
                    new SoftKeyFunctionMenuItem(
                        "Group", "GroupStatus", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                statusGroup.AddChild(
                    new FunctionMenuListNode(groupStatusIDGroup));
                // This is the second Suspend label in the branch. The function name GroupSuspend
                // distinguishes it from the AutoSuspend item in the Global subgroup.
                var groupSuspendIDSuspend =
                    new SoftKeyFunctionMenuItem(
                        "Suspend", "GroupSuspend", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                statusGroup.AddChild(
                    new FunctionMenuListNode(groupSuspendIDSuspend));
                masterSwitches.AddChild(statusGroup);

                // Transport Keys holds ten items. Several use short function names that differ
                // from their labels, such as RTZ to Rtz, Rewind to Rw and Fast Forward to Fw.
                var transportKeys = SelectionEventArgsConditionInfo.UnregisterRegistry("Transport Keys");
                var rTZIDRTZ =
                    new SoftKeyFunctionMenuItem("RTZ", "Rtz", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                transportKeys.AddChild(
                    new FunctionMenuListNode(rTZIDRTZ));
                var eNDIDEND =
                    new SoftKeyFunctionMenuItem("END", "End", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                transportKeys.AddChild(
                    new FunctionMenuListNode(eNDIDEND));
                var onLineIDOnline =
                    new SoftKeyFunctionMenuItem("On-Line", "Online", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                transportKeys.AddChild(
                    new FunctionMenuListNode(onLineIDOnline));
                var loopIDLoop =
                    new SoftKeyFunctionMenuItem("Loop", "Loop", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                transportKeys.AddChild(
                    new FunctionMenuListNode(loopIDLoop));
                var quickPunchIDQuickPunch =
                    new SoftKeyFunctionMenuItem(
                        "Quick Punch", "QuickPunch", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                transportKeys.AddChild(
                    new FunctionMenuListNode(quickPunchIDQuickPunch));
                var rewindIDRw =
                    new SoftKeyFunctionMenuItem("Rewind", "Rw", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                transportKeys.AddChild(
                    new FunctionMenuListNode(rewindIDRw));
                var fastForwardIDFw =
                    new SoftKeyFunctionMenuItem(
                        "Fast Forward", "Fw", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                transportKeys.AddChild(
                    new FunctionMenuListNode(fastForwardIDFw));
                var stopIDStop =
                    new SoftKeyFunctionMenuItem("Stop", "Stop", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                transportKeys.AddChild(
                    new FunctionMenuListNode(stopIDStop));
                var playIDPlay =
                    new SoftKeyFunctionMenuItem("Play", "Play", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                transportKeys.AddChild(
                    new FunctionMenuListNode(playIDPlay));
                var recordIDRec =
                    new SoftKeyFunctionMenuItem("Rec", "Rec", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                transportKeys.AddChild(
                    new FunctionMenuListNode(recordIDRec));
                masterSwitches.AddChild(transportKeys);

                // This attaches the master section as the branch's second group, after the strip
                // switches group.
                keyNew.AddChild(masterSwitches);

                // This is the third and last group of the branch. It holds Next and Previous, and
                // Previous maps to the function name Prev.
                var nestedFunction =
                    SelectionEventArgsConditionInfo.UnregisterRegistry("PRIRORA Nested Functions");
                var nextIDNext =
                    new SoftKeyFunctionMenuItem("Next", "Next", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                nestedFunction.AddChild(
                    new FunctionMenuListNode(nextIDNext));
                var prevIDPrevious =
                    new SoftKeyFunctionMenuItem(
                        "Previous", "Prev", AssignerRegularity.VCACabinet1, index, 0, AssignerFunctionLocation.Here, false, condition);
                nestedFunction.AddChild(
                    new FunctionMenuListNode(prevIDPrevious));
                keyNew.AddChild(nestedFunction);

                // A branch joins the root only after all its groups are populated. One "DAW n"
                // child is added per loop pass, so the root ends with as many children as
                // AllRegulars yields.
                this.filterSet.AddChild(keyNew);
            }

            #endregion
        }
    }
}
