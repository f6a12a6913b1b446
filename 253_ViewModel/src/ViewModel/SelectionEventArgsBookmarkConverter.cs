/*
 * Builds, on first request, a menu tree of soft-key functions for DAW control, then hands out that
 * same tree on every later request. The DawControlBranch getter takes a lock and calls
 * BuildDawControlBranch only while the cached root is null. The builder creates a root node and
 * adds one branch for each index that AssignerRegularityHelper.AllRegulars returns for DawGO. It
 * then adds one master branch built with DafMaster and index 0. Two helpers, AddTransportKeys and
 * AddNestedFunctions, fill the parts both kinds of branch share, so the regularity, index and
 * parent id passed to them decide the target of each leaf item they create.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// Menu tree used for the Virtual MCU's on-screen soft keys 
    /// </summary>
    class SelectionEventArgsBookmarkConverter : ContextFactoryBookmarkConverter
    {
        /// <summary>
        /// Root of the tree; null until the first get of DawControlBranch, after which it holds the
        /// same node for the life of the instance.
        /// </summary>
        private MenuListNode _dawControlBranch;
        /// <summary>
        /// Private lock object guarding the null check and the build together, so two threads can't
        /// both see null and build two separate trees.
        /// </summary>
        private readonly object _branchLock = new object();

        /// <summary>
        /// Builds nothing; the tree is made lazily by DawControlBranch, so constructing an instance
        /// does no menu work up front.
        /// </summary>
        public SelectionEventArgsBookmarkConverter()
        {
        }

        /// <summary>
        /// After the first call, callers receive the same root node each time; the tree is not
        /// rebuilt on later gets.
        /// </summary>
        public MenuListNode DawControlBranch
        {
            get
            {
                // The check and the build sit inside one lock, so a second caller waits until the
                // first has finished filling the tree and then finds the field non-null.
                lock (_branchLock)
                {
                    if (_dawControlBranch == null)
                        BuildDawControlBranch();

                    return _dawControlBranch;
                }
            }
        }

        /// <summary>
        /// Fills _dawControlBranch and is called only from the getter while _branchLock is held.
        /// The root's children come in this order: one branch per DawGO index, then a final Master
        /// DAW branch.
        /// </summary>
        private void BuildDawControlBranch()
        {
            // The root is assigned before any children are added, and each child branch is
            // attached to it only at the end of its own loop pass.
            _dawControlBranch = PublishAssembly("DAW");

            // Each int from AllRegulars becomes one DAW branch; if the sequence is empty, the root
            // ends up holding only the Master DAW branch.
            foreach (int index in AssignerRegularityHelper.AllRegulars(AssignerRegularity.DawGO))
            {
                // Serves both as the branch text and as the parent id passed to every item in this
                // pass; for example, index 2 gives "DAW 2".
                string dawId = "DAW " + index;

                // Per-index branch that receives Strip Master Switches, Master Section and the
                // nested functions, in that order.
                var dawBranch = PublishAssembly(dawId);

                // Receives five groups, attached in the order Select - Assign, Global, Misc, Fader
                // Banks, Window.
                var stripMastersBranch = PublishAssembly("Strip Master Switches");

                #region Strip Masters
                #region Assign
                var assignNode = PublishAssembly("Select - Assign");

                // Every item built in this loop passes DawGO, the loop index, dawId and the same
                // remaining arguments, so items differ only in their two leading strings.
                assignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send A", "SendA",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                assignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send B", "SendB",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                assignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send C", "SendC",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                assignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send D", "SendD",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                assignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send E", "SendE",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                assignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pan", "Pan",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                assignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mute", "Mute",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                assignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Flip", "Flip",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));

                stripMastersBranch.AddChild(assignNode);
                #endregion

                #region Global
                var globalNode = PublishAssembly("Global");

                // The text Suspend also appears under Status/Group; the two leaves are told apart
                // only by their second string, AutoSuspend versus GroupSuspend.
                globalNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                globalNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));

                stripMastersBranch.AddChild(globalNode);
                #endregion

                #region Misc
                var miscNode = PublishAssembly("Misc");

                miscNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Default", "Default",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));

                stripMastersBranch.AddChild(miscNode);
                #endregion

                #region Fader Banks
                var faderBankNode = PublishAssembly("Fader Banks");

                faderBankNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Down", "BankDown",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                faderBankNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Up", "BankUp",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                faderBankNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Down", "ChanDown",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                faderBankNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Up", "ChanUp",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));

                stripMastersBranch.AddChild(faderBankNode);
                #endregion

                #region Window

                var windowNode = PublishAssembly("Window");

                windowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Transport", "TransportWindow",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                windowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Edit", "EditWindow",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                windowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mix", "MixWindow",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                windowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt", "AltWindow",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                windowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mem-Loc", "MemWindow",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));

                stripMastersBranch.AddChild(windowNode);
                #endregion
                #endregion

                // The finished Strip Master Switches group is attached first, so it comes before
                // Master Section under each DAW branch.
                dawBranch.AddChild(stripMastersBranch);


                // Master Section ends up with seven groups in this order: Keyboard Shortcuts,
                // Function Keys, Auto Mode, Status/Group, Transport Keys, Automation Write Enable,
                // Keypad.
                var masterSectionBranch = PublishAssembly("Master Section");

                #region Keyboard Shortcuts
                // Six modifier and editing keys for this DAW index, attached as the first Master
                // Section group.
                var keyboardShortcutsNode = PublishAssembly("Keyboard Shortcuts");

                keyboardShortcutsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Undo", "EdUndo",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                keyboardShortcutsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", "EdSave",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                keyboardShortcutsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Shift/Add", "EdShift",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                keyboardShortcutsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Option/All", "EdOption",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                keyboardShortcutsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Ctrl/Clutch", "EdControl",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                keyboardShortcutsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("CMD/Alt/Fine", "EdAlt",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));

                masterSectionBranch.AddChild(keyboardShortcutsNode);
                #endregion

                #region Function Keys
                var functionKeyNode = PublishAssembly("Function Keys");

                functionKeyNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F1", "F1",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                functionKeyNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F8/ESC", "F8",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));

                masterSectionBranch.AddChild(functionKeyNode);
                #endregion

                #region Auto Mode
                var autoModeNode = PublishAssembly("Auto Mode");

                // Six automation modes, attached as the third Master Section group, after Function
                // Keys.
                autoModeNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Read", "AutoRead",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                autoModeNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Latch", "AutoLatch",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                autoModeNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Trim", "AutoTrim",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                autoModeNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Touch", "AutoTouch",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                autoModeNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Write", "AutoWrite",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                autoModeNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Off", "AutoOff",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));

                masterSectionBranch.AddChild(autoModeNode);
                #endregion

                #region Group Status
                var groupStatusNode = PublishAssembly("Status/Group");

                groupStatusNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Auto", "AutoStatus",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                groupStatusNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Group", "GroupStatus",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                groupStatusNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "GroupSuspend",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));

                masterSectionBranch.AddChild(groupStatusNode);
                #endregion

                // Transport Keys is attached here, before Automation Write Enable and Keypad.
                // Those two are built next but attached later, so Transport Keys sits fifth among
                // the Master Section groups.
                AddTransportKeys(masterSectionBranch, AssignerRegularity.DawGO, index, dawId);

                #region Automation WriteEnable
                // This node is filled here but not attached until after Keypad is built; its
                // position under Master Section comes from the AddChild calls further down, not
                // from where it is created.
                var autoEnableNode = PublishAssembly("Automation Write Enable");

                autoEnableNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Plugin", "AutoEnablePlugin",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                autoEnableNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Vol", "AutoEnableFader",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                autoEnableNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Vol", "AutoEnableSend",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                autoEnableNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Pan", "AutoEnablePan",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                autoEnableNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Mute", "AutoEnableMute",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                autoEnableNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Mute",
                    "AutoEnableSendMute", AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false,
                    dawId)));

                #endregion

                #region Keypad

                var keyPadNode = PublishAssembly("Keypad");

                keyPadNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("+", "KeypadPlus",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));
                keyPadNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("-", "KeypadMinus",
                    AssignerRegularity.DawGO, index, 0, AssignerFunctionLocation.SlaveDomain, false, dawId)));

                #endregion

                // Attaching these two here, after AddTransportKeys has already attached Transport
                // Keys, makes them the last two Master Section groups.
                masterSectionBranch.AddChild(autoEnableNode);
                masterSectionBranch.AddChild(keyPadNode);

                dawBranch.AddChild(masterSectionBranch);

                // The nested functions become the third and last child of each DAW branch, after
                // Master Section.
                AddNestedFunctions(dawBranch, AssignerRegularity.DawGO, index, dawId);

                // Each branch joins the root only when complete, so the root's children follow the
                // order in which AllRegulars yields indexes.
                _dawControlBranch.AddChild(dawBranch);
            } //DAW loop

            // Built once after the loop and attached last, so it comes after every per-index DAW
            // branch.
            var dafMasterBranch = PublishAssembly("Master DAW");
            {
                #region Master Section DAW
                var masterSectionBranch = PublishAssembly("Master Section");

                // Passes DafMaster, index 0 and parent id "DAW" instead of a loop index and "DAW
                // n", so these leaves carry a different target from the numbered branches. This
                // Master Section holds only transport keys, and the branch has no strip master
                // switches.
                AddTransportKeys(masterSectionBranch, AssignerRegularity.DafMaster, 0, "DAW");

                dafMasterBranch.AddChild(masterSectionBranch);
                // Nested functions go straight under Master DAW, after its Master Section,
                // following the same layout as the per-index branches.
                AddNestedFunctions(dafMasterBranch, AssignerRegularity.DafMaster, 0, "DAW");
                _dawControlBranch.AddChild(dafMasterBranch);
                #endregion
            }
        }

        /// <summary>
        /// Shared by the per-index and master branches: regularity, index and parentId are passed
        /// unchanged into each of the twelve items, so the caller decides their target. The group
        /// is attached to parentNode only after all its items have been added.
        /// </summary>
        private void AddTransportKeys(MenuListNode parentNode, AssignerRegularity regularity,
            int index, string parentId)
        {
            var transportNode = PublishAssembly("Transport Keys");

            transportNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz", regularity,
                index, 0, AssignerFunctionLocation.SlaveDomain, false, parentId)));
            transportNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("END", "End", regularity,
                index, 0, AssignerFunctionLocation.SlaveDomain, false, parentId)));
            transportNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("On-Line", "Online", regularity,
                index, 0, AssignerFunctionLocation.SlaveDomain, false, parentId)));
            transportNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop", "Loop", regularity,
                index, 0, AssignerFunctionLocation.SlaveDomain, false, parentId)));
            transportNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Quick Punch", "QuickPunch",
                regularity, index, 0, AssignerFunctionLocation.SlaveDomain, false, parentId)));
            transportNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind", "Rw", regularity,
                index, 0, AssignerFunctionLocation.SlaveDomain, false, parentId)));
            transportNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Forward", "Fw", regularity,
                index, 0, AssignerFunctionLocation.SlaveDomain, false, parentId)));
            transportNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop", "Stop", regularity,
                index, 0, AssignerFunctionLocation.SlaveDomain, false, parentId)));
            transportNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play", "Play", regularity,
                index, 0, AssignerFunctionLocation.SlaveDomain, false, parentId)));
            transportNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec", "Rec", regularity,
                index, 0, AssignerFunctionLocation.SlaveDomain, false, parentId)));
            // The two arrow keys map to NudgeDown and NudgeUp and are the last two items in the
            // group.
            transportNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("<", "NudgeDown", regularity,
                index, 0, AssignerFunctionLocation.SlaveDomain, false, parentId)));
            transportNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(">", "NudgeUp", regularity,
                index, 0, AssignerFunctionLocation.SlaveDomain, false, parentId)));

            parentNode.AddChild(transportNode);
        }

        /// <summary>
        /// Adds three items, Prev, Next and Goto Marker 1, under one group that is attached to
        /// parentNode after it is filled. Like AddTransportKeys, it takes every item's regularity,
        /// index and parent id from its parameters.
        /// </summary>
        private void AddNestedFunctions(MenuListNode parentNode, AssignerRegularity regularity, int index,
            string parentId)
        {
            var genericFunctionsNode = PublishAssembly("Northwind Nested Functions");

            genericFunctionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Prev", "Prev", regularity,
                index, 0, AssignerFunctionLocation.SlaveDomain, false, parentId)));
            genericFunctionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Next", "Next", regularity,
                index, 0, AssignerFunctionLocation.SlaveDomain, false, parentId)));
            genericFunctionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Goto Marker 1", "GotoMarker1",
                regularity, index, 0, AssignerFunctionLocation.SlaveDomain, false, parentId)));

            parentNode.AddChild(genericFunctionsNode);
        }
    }
}
