/*
 * Builds and caches a toolbar menu tree of soft-key function entries. The DawControlBranch getter
 * takes a lock, builds the tree through ReplaceStream on the first read, and returns that same
 * root on later reads. ReplaceStream adds one branch for each index yielded for
 * AssignerRegularity.DAW_Strip, then a final "Master DAW" branch. NavigateConnection and
 * EditBuilder fill the "Transport Keys" and "PRIRORA Nested Functions" groups, so the per-index
 * branches and the master branch share those item lists and differ only in regularity, index and
 * path. Every leaf is a FunctionMenuListNode wrapping a SoftKeyFunctionMenuItem placed at
 * AssignerFunctionLocation.SoftKey.
 */
namespace ViewModel
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.MiscAssignerArgs;
    using PRIRORA.UIFramework;

    /// <summary>
    /// Creates the toolbar tree.
    /// </summary>
    internal class DriveListToolbarProvider : DomainManagerToolbarProvider
    {
        /// <summary>
        /// Guards creation of the root node.
        /// </summary>
        private readonly object managerSet = new object();
        
        /// <summary>
        /// The cached root node.
        /// </summary>
        private PRIRORA.UIFramework.MenuListNode nextValues;

        /// <summary>
        /// Initializes a new instance of the DriveListToolbarProvider class.
        /// </summary>
        public DriveListToolbarProvider()
        {
        }

        /// <summary>
        /// Gets the present root node.
        /// </summary>
        public PRIRORA.UIFramework.MenuListNode DawControlBranch
        {
            // Builds the tree lazily. nextValues is assigned only inside ReplaceStream and is
            // never cleared in this class, so every read after the first returns the same root
            // rather than a rebuilt one.
            get
            {
                // Holding managerSet across both the null check and the build stops two
                // simultaneous readers from both seeing null and building two separate trees. A
                // second reader waits until the first build has finished.
                lock (this.managerSet)
                {
                    // ReplaceStream sets nextValues before adding children, so an exception
                    // partway through leaves a non-null, partly filled root. This check will not
                    // retry it, and later reads return that root as it is.
                    if (this.nextValues == null)
                    {
                        this.ReplaceStream();
                    }

                    // Returned while the lock is still held, but the lock covers only the build,
                    // not what callers do with the node afterwards.
                    return this.nextValues;
                }
            }
        }

        /// <summary>
        /// Causes the tree to be rebuild.
        /// </summary>
        private void ReplaceStream()
        {
            // The "DAW" root is stored before any children are added. This is only seen by other
            // readers after the build, because the getter is the only caller and it holds
            // managerSet for the whole build.
            this.nextValues = UpdateVector("DAW");

            // Builds one branch per value yielded for DAW_Strip, and each value i is passed
            // unchanged as the index of every item in its branch. If the sequence is empty, the
            // root ends up holding only the "Master DAW" branch added after the loop.
            foreach (int i in
                AssignerRegularityHelper.AllRegulars (AssignerRegularity.DAW_Strip))
            {
                // Labels this branch and is passed to each of its items as the parent path. For i
                // = 3 this gives "DAW 3", while the master branch after the loop uses plain "DAW".
                string parentPath = "DAW " + i.ToString();

                // Receives three children in this order: the strip switches group, the master
                // section, and the nested functions group added by EditBuilder.
                PRIRORA.UIFramework.MenuListNode stripControlBranch =
                    UpdateVector(parentPath);

                // Holds five groups, attached in this order: "Select - Assign", "Global", "Misc",
                // "Fader Banks" and "Window".
                PRIRORA.UIFramework.MenuListNode selectMasterBranch =
                    UpdateVector("Strip Master Switches");

                // Eight items: five sends lettered A to E, then Pan, Mute and Flip.
                PRIRORA.UIFramework.MenuListNode sendAssignBranch =
                    UpdateVector("Select - Assign");

                // Every item in the loop follows the same argument pattern: a label, a key,
                // DAW_Strip, the index i, 0, SoftKey, false, the parent path and two nulls. Only
                // the first two strings change; here the label "Send A" pairs with the key
                // "SendA".
                sendAssignBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Send A", "SendA", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                sendAssignBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Send B", "SendB", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                sendAssignBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Send C", "SendC", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                sendAssignBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Send D", "SendD", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                sendAssignBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Send E", "SendE", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                sendAssignBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Pan", "Pan", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                sendAssignBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Mute", "Mute", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                sendAssignBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Flip", "Flip", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                // Each group is attached only after all its items are in place; every other group
                // below follows the same fill-then-attach order.
                selectMasterBranch.AddChild(sendAssignBranch);

                // Two items whose labels differ from their keys: "Suspend" uses "AutoSuspend" and
                // "Rec/Rdy All" uses "AllRecord".
                PRIRORA.UIFramework.MenuListNode globalBranch =
                    UpdateVector("Global");

                // The label "Suspend" appears again under "Status/Group" with the key
                // "GroupSuspend", so the two entries share a label and differ only by key.
                globalBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Suspend", "AutoSuspend", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                globalBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Rec/Rdy All", "AllRecord", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                selectMasterBranch.AddChild(globalBranch);

                // Holds a single item, "Default", keyed the same as its label.
                PRIRORA.UIFramework.MenuListNode miscBranch =
                    UpdateVector("Misc");

                miscBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Default", "Default", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                selectMasterBranch.AddChild(miscBranch);

                // Four items in down/up pairs, banks first and then single channels. "Channel
                // Down" and "Channel Up" use the shorter keys "ChanDown" and "ChanUp".
                PRIRORA.UIFramework.MenuListNode faderBankBranch =
                    UpdateVector("Fader Banks");

                faderBankBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Bank Down", "BankDown", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                faderBankBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Bank Up", "BankUp", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                faderBankBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Channel Down", "ChanDown", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                faderBankBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Channel Up", "ChanUp", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                selectMasterBranch.AddChild(faderBankBranch);

                // Five items, each keyed by its label plus "Window", except "Mem-Loc", whose key
                // is "MemWindow".
                PRIRORA.UIFramework.MenuListNode windowBranch =
                    UpdateVector("Window");

                windowBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Transport", "TransportWindow", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                windowBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Edit", "EditWindow", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                windowBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Mix", "MixWindow", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                windowBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Alt", "AltWindow", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                windowBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Mem-Loc", "MemWindow", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                selectMasterBranch.AddChild(windowBranch);

                // The strip switches group is added before the master section, so it is the first
                // child of every per-index branch.
                stripControlBranch.AddChild(selectMasterBranch);

                // Has the same label as the node built under "Master DAW" after the loop. This one
                // holds seven groups for index i; that one holds only the transport keys.
                PRIRORA.UIFramework.MenuListNode masterSectionBranch =
                    UpdateVector("Master Section");

                // Six items whose keys all start with "Ed". The slashes in labels such as
                // "Shift/Add" do not appear in the keys, for example "EdShift".
                PRIRORA.UIFramework.MenuListNode keyboardBranch =
                    UpdateVector("Keyboard Shortcuts");

                keyboardBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Undo", "EdUndo", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                keyboardBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Save", "EdSave", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                keyboardBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Shift/Add", "EdShift", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                keyboardBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Option/All", "EdOption", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                keyboardBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Ctrl/Clutch", "EdControl", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                // The label carries three names, but the key is just "EdAlt".
                keyboardBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("CMD/Alt/Fine", "EdAlt", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                masterSectionBranch.AddChild(keyboardBranch);

                // Holds only two keys: "F1", and "F8/ESC", whose key is "F8".
                PRIRORA.UIFramework.MenuListNode functionKeyBranch =
                    UpdateVector("Function Keys");

                functionKeyBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("F1", "F1", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                functionKeyBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("F8/ESC", "F8", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                masterSectionBranch.AddChild(functionKeyBranch);

                // Six items, each keyed by its label prefixed with "Auto", for example "Touch"
                // becomes "AutoTouch".
                PRIRORA.UIFramework.MenuListNode autoModeBranch =
                    UpdateVector("Auto Mode");

                autoModeBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Read", "AutoRead", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                autoModeBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Latch", "AutoLatch", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                autoModeBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Trim", "AutoTrim", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                autoModeBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Touch", "AutoTouch", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                autoModeBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Write", "AutoWrite", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                autoModeBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Off", "AutoOff", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                masterSectionBranch.AddChild(autoModeBranch);

                // Three items. Here "Suspend" is keyed "GroupSuspend", unlike the "Suspend" under
                // "Global".
                PRIRORA.UIFramework.MenuListNode statusGroupBranch =
                    UpdateVector("Status/Group");

                statusGroupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Auto", "AutoStatus", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                statusGroupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Group", "GroupStatus", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                statusGroupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("Suspend", "GroupSuspend", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                masterSectionBranch.AddChild(statusGroupBranch);

                // Inserts the twelve-item "Transport Keys" group at this point, after
                // "Status/Group" and before "Automation Write Enable". Its items carry DAW_Strip,
                // i and "DAW i", just like their siblings.
                NavigateConnection(masterSectionBranch, AssignerRegularity.DAW_Strip, i, parentPath);

                // Six items with "AE" labels, each keyed with the prefix "AutoEnable", for example
                // "AE Vol" becomes "AutoEnableFader".
                PRIRORA.UIFramework.MenuListNode enableBranch =
                    UpdateVector("Automation Write Enable");

                enableBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("AE Plugin", "AutoEnablePlugin", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                enableBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("AE Vol", "AutoEnableFader", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                enableBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("AE S Vol", "AutoEnableSend", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                enableBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("AE Pan", "AutoEnablePan", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                enableBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("AE Mute", "AutoEnableMute", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                enableBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("AE S Mute", "AutoEnableSendMute", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                masterSectionBranch.AddChild(enableBranch);

                // Two items, with "+" and "-" as labels and "KeypadPlus" and "KeypadMinus" as
                // keys.
                PRIRORA.UIFramework.MenuListNode keypadBranch =
                    UpdateVector("Keypad");

                keypadBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("+", "KeypadPlus", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                keypadBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                    ("-", "KeypadMinus", AssignerRegularity.DAW_Strip, i,
                    0, AssignerFunctionLocation.SoftKey, false,
                    parentPath, null, null)));

                masterSectionBranch.AddChild(keypadBranch);

                // Attached only once all seven of its groups are filled, as the second child of
                // the per-index branch.
                stripControlBranch.AddChild(masterSectionBranch);

                // Adds the nested functions group as the third and last child, using the same
                // regularity, index and path as the items above.
                EditBuilder(stripControlBranch, AssignerRegularity.DAW_Strip, i, parentPath);

                // Attaches the finished per-index branch to the root. The root's children follow
                // the order in which the indices are yielded, with "Master DAW" last.
                this.nextValues.AddChild(stripControlBranch);
            }

            // Built once after the loop, whatever number of indices was yielded.
            PRIRORA.UIFramework.MenuListNode masterSection =
                UpdateVector("Master DAW");

            // Despite the variable name, this node is labelled "Master Section" and receives only
            // the transport keys group.
            PRIRORA.UIFramework.MenuListNode transportBranch =
                UpdateVector("Master Section");

            // Passes SingleStrip, index 0 and path "DAW" instead of DAW_Strip, i and "DAW i", so
            // these twelve items are set apart from the per-index copies of the same keys.
            this.NavigateConnection(transportBranch, AssignerRegularity.SingleStrip, 0, "DAW");

            masterSection.AddChild(transportBranch);

            // Attaches the nested functions directly to "Master DAW" beside its "Master Section",
            // which mirrors where they sit in each per-index branch.
            this.EditBuilder(masterSection, AssignerRegularity.SingleStrip, 0, "DAW");

            // Added last, so it always follows every per-index branch in the root.
            this.nextValues.AddChild(masterSection);
        }

        /// <summary>
        /// Adds a "Transport Keys" group of twelve items to lockCache. lastLog, userDataMap and
        /// parentPath are placed into each item unchanged, which lets one list serve both the
        /// per-index master sections and the "Master DAW" branch.
        /// </summary>
        private void NavigateConnection(PRIRORA.UIFramework.MenuListNode lockCache, AssignerRegularity lastLog, int userDataMap, string parentPath)
        {
            // Filled with all twelve items before being attached in the last step.
            PRIRORA.UIFramework.MenuListNode transportKeysBranch =
                UpdateVector("Transport Keys");

            // Labels and keys differ in several entries here, such as "RTZ" keyed "Rtz", "Rewind"
            // keyed "Rw" and "Fast Forward" keyed "Fw".
            transportKeysBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                ("RTZ", "Rtz", lastLog, userDataMap,
                0, AssignerFunctionLocation.SoftKey, false,
                parentPath, null, null)));

            transportKeysBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                ("END", "End", lastLog, userDataMap,
                0, AssignerFunctionLocation.SoftKey, false,
                parentPath, null, null)));

            transportKeysBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                ("On-Line", "Online", lastLog, userDataMap,
                0, AssignerFunctionLocation.SoftKey, false,
                parentPath, null, null)));

            transportKeysBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                ("Loop", "Loop", lastLog, userDataMap,
                0, AssignerFunctionLocation.SoftKey, false,
                parentPath, null, null)));

            transportKeysBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                ("Quick Punch", "QuickPunch", lastLog, userDataMap,
                0, AssignerFunctionLocation.SoftKey, false,
                parentPath, null, null)));

            transportKeysBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                ("Rewind", "Rw", lastLog, userDataMap,
                0, AssignerFunctionLocation.SoftKey, false,
                parentPath, null, null)));

            transportKeysBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                ("Fast Forward", "Fw", lastLog, userDataMap,
                0, AssignerFunctionLocation.SoftKey, false,
                parentPath, null, null)));

            transportKeysBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                ("Stop", "Stop", lastLog, userDataMap,
                0, AssignerFunctionLocation.SoftKey, false,
                parentPath, null, null)));

            transportKeysBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                ("Play", "Play", lastLog, userDataMap,
                0, AssignerFunctionLocation.SoftKey, false,
                parentPath, null, null)));

            transportKeysBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                ("Rec", "Rec", lastLog, userDataMap,
                0, AssignerFunctionLocation.SoftKey, false,
                parentPath, null, null)));

            // The two last items use "<" and ">" as labels, keyed "NudgeDown" and "NudgeUp".
            transportKeysBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                ("<", "NudgeDown", lastLog, userDataMap,
                0, AssignerFunctionLocation.SoftKey, false,
                parentPath, null, null)));

            transportKeysBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                (">", "NudgeUp", lastLog, userDataMap,
                0, AssignerFunctionLocation.SoftKey, false,
                parentPath, null, null)));

            // Attached last, so any children lockCache already holds come before it. In the
            // per-index master section that places it right after "Status/Group".
            lockCache.AddChild(transportKeysBranch);
        }

        /// <summary>
        /// Adds a three-item "PRIRORA Nested Functions" group to lockCache, placing the given
        /// regularity, index and path into each item. It is called once per branch from the loop
        /// with DAW_Strip, i and "DAW i", and once for "Master DAW" with SingleStrip, 0 and "DAW".
        /// </summary>
        private void EditBuilder(PRIRORA.UIFramework.MenuListNode lockCache, AssignerRegularity lastLog, int userDataMap, string parentPath)
        {
            PRIRORA.UIFramework.MenuListNode priroraEditorSection =
                UpdateVector("PRIRORA Nested Functions");

            // "Prev" and "Next" use keys identical to their labels.
            priroraEditorSection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                ("Prev", "Prev", lastLog, userDataMap,
                0, AssignerFunctionLocation.SoftKey, false,
                parentPath, null, null)));

            priroraEditorSection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                ("Next", "Next", lastLog, userDataMap,
                0, AssignerFunctionLocation.SoftKey, false,
                parentPath, null, null)));

            // Marker 1 is the only marker with an entry; its key drops the space, giving
            // "GotoMarker1".
            priroraEditorSection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem
                ("Goto Marker 1", "GotoMarker1", lastLog, userDataMap,
                0, AssignerFunctionLocation.SoftKey, false,
                parentPath, null, null)));

            // Attached once all three items are in, following the same fill-then-attach order as
            // every other group.
            lockCache.AddChild(priroraEditorSection);
        }
    }
}
