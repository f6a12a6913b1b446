/*
 * Builds and caches a "DAW" menu tree for the DAW regularity, with one sub-branch per value that
 * AssignerRegularityHelper.AllRegulars returns for it. Callers read DawControlBranch, which runs
 * UpdateView under a lock only while the cached root is null. The tree is therefore built once per
 * instance and then shared. Each per-DAW sub-branch holds a "Strip Master Switches" group, a
 * "Master Section" group and a nested-functions group. Every leaf is a soft-key function item that
 * carries the DAW number both as its variety argument and inside its "DAW n" string argument.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// Unlike the other resolvers here, this class is not sealed and builds its tree through an
    /// instance method. The tree is held per instance, so separate instances each build and keep
    /// their own copy.
    /// </summary>
    internal class ToolbarScopeMemoryResolver : MenuItemAttributeMemoryResolver
    {
        /// <summary>
        /// Serialises the null check and the build in DawControlBranch. Concurrent first reads
        /// therefore cannot build two trees or obtain the root while UpdateView is still adding
        /// children to it.
        /// </summary>
        readonly object activeCancel = new object();
        /// <summary>
        /// Root of the built tree. It is null until the first read of DawControlBranch, and only
        /// UpdateView assigns it.
        /// </summary>
        MenuListNode messageHandle;

        public ToolbarScopeMemoryResolver()
            : base()
        {
        }

        /// <summary>
        /// Lazy accessor: the first read builds the tree, and every later read returns the same
        /// root object, including on other threads once the lock is released.
        /// </summary>
        public MenuListNode DawControlBranch
        {
            get
            {
                lock (this.activeCancel)
                {
                    if (this.messageHandle is null)
                    {
                        // UpdateView assigns the field itself instead of returning a value, so the
                        // return below reads what it just stored.
                        UpdateView();
                    }

                    return messageHandle;
                }
            }
        }

        /// <summary>
        /// Always starts a new root and overwrites messageHandle, so it depends on the caller's
        /// null check and lock to run only once. The loop body repeats the same construction for
        /// every DAW number. A leaf added to the body therefore appears once under each DAW branch.
        /// </summary>
        void UpdateView()
        {
            // The root is stored before any children are added. Readers obtain it only through the
            // locked property, after this method has finished the whole loop.
            messageHandle = DisposeBitmap("DAW");

            var dawRules = AssignerRegularityHelper.AllRegulars(AssignerRegularity.DAW);
            // Iterates every DAW number that AllRegulars returns for the DAW regularity. If it
            // yields none, the root keeps no children, and callers still receive a non-null node.
            foreach (int dawRule in dawRules)
            {
                // Built straight from the integer, so dawRule 1 gives "DAW 1". The string is used
                // as this branch's label and as the last argument of every leaf created below.
                string dawNumber = "DAW " + dawRule;
                // Group nodes are created fresh on each iteration so that each DAW number owns its
                // own sub-tree. Reusing one node would make the same node object a child of
                // several DAW branches.
                var dawBranch = DisposeBitmap(dawNumber);
                // First of the three per-DAW groups. Its five subgroups are each built and
                // attached one at a time below before it joins dawBranch.
                var opBranch = DisposeBitmap("Strip Master Switches");
                // Holds the strip send, pan, mute and flip functions. It is added to opBranch only
                // after all eight of its leaves are attached.
                var stripSendToSubbranch = DisposeBitmap("Select - Assign");

                // Specifies that the regularity should always be 73 (DAW) as these are DAW-only buttons
                AssignerRegularity dawRegularity = AssignerRegularity.DAW;

                // Every leaf in this method passes the same trailing arguments: the DAW
                // regularity, dawRule as variety, zero, the soft-key location, false and
                // dawNumber. Only the label and the function name vary between leaves.
                stripSendToSubbranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Send A",
                        "SendA",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                // Sends B to E follow the same pattern as Send A: each function name is the label
                // with its space removed.
                stripSendToSubbranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Send B",
                        "SendB",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                stripSendToSubbranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Send C",
                        "SendC",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                stripSendToSubbranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Send D",
                        "SendD",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                stripSendToSubbranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Send E",
                        "SendE",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                // Pan, Mute and Flip sit in the same group as the sends, and each uses its label
                // as the function name.
                stripSendToSubbranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Pan",
                        "Pan",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                stripSendToSubbranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Mute",
                        "Mute",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                // Flip is the last of the eight leaves added under Select - Assign.
                stripSendToSubbranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Flip",
                        "Flip",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                // Attached first, so Select - Assign is the first child added under Strip Master
                // Switches, followed by Global, Misc, Fader Banks and Window.
                opBranch.AddChild(stripSendToSubbranch);

                // Holds Suspend, mapped to AutoSuspend, and Rec/Rdy All, mapped to AllRecord. This
                // group is separate from the Auto Mode group under Master Section.
                var AutoBranch = DisposeBitmap("Global");

                AutoBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Suspend",
                        "AutoSuspend",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                AutoBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Rec/Rdy All",
                        "AllRecord",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                opBranch.AddChild(AutoBranch);

                // Single-leaf group whose label and function name are both Default.
                var miscBranch = DisposeBitmap("Misc");
                miscBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Default",
                        "Default",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));
                opBranch.AddChild(miscBranch);

                // Bank moves and channel moves are separate leaves, and for each pair the down
                // leaf is added before the up leaf.
                var fadeBankBranch = DisposeBitmap("Fader Banks");

                fadeBankBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Bank Down",
                        "BankDown",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                fadeBankBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Bank Up",
                        "BankUp",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                fadeBankBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Channel Down",
                        "ChanDown",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                fadeBankBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Channel Up",
                        "ChanUp",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                // Fader Banks is the fourth of the five subgroups attached to Strip Master
                // Switches; Window follows it.
                opBranch.AddChild(fadeBankBranch);

                // Five window leaves whose function names add a Window suffix to the label, except
                // Mem-Loc, which maps to MemWindow.
                var windowBranch = DisposeBitmap("Window");
                windowBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Transport",
                        "TransportWindow",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                windowBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Edit",
                        "EditWindow",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                windowBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Mix",
                        "MixWindow",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                windowBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Alt",
                        "AltWindow",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                windowBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Mem-Loc",
                        "MemWindow",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                opBranch.AddChild(windowBranch);
                // Strip Master Switches is complete here and is attached before Master Section is
                // built. This gives the per-DAW child order: Strip Master Switches, Master
                // Section, then the nested-functions group.
                dawBranch.AddChild(opBranch);
                // Second per-DAW group. Its five subgroups (keyboard shortcuts, function keys,
                // auto mode, status/group and transport keys) are each filled before being
                // attached.
                var MasterSectionBranch = DisposeBitmap("Master Section");

                // Modifier and edit keys whose function names use an Ed prefix but do not follow
                // the labels exactly; for example "CMD/Alt/Fine" maps to EdAlt and "Ctrl/Clutch"
                // to EdControl.
                var ShortBranch = DisposeBitmap("Keyboard Shortcuts");

                ShortBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Undo",
                        "EdUndo",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                ShortBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Save",
                        "EdSave",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                ShortBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Shift/Add",
                        "EdShift",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                ShortBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Option/All",
                        "EdOption",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                ShortBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Ctrl/Clutch",
                        "EdControl",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                ShortBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "CMD/Alt/Fine",
                        "EdAlt",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                // Keyboard Shortcuts is the first child added under Master Section, ahead of
                // Function Keys, Auto Mode, Status/Group and Transport Keys.
                MasterSectionBranch.AddChild(ShortBranch);

                // Only two function keys are listed, and the "F8/ESC" label maps to the function
                // name F8.
                var FuncBranch = DisposeBitmap("Function Keys");

                FuncBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "F1",
                        "F1",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                FuncBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "F8/ESC",
                        "F8",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                MasterSectionBranch.AddChild(FuncBranch);

                // Six automation modes, each mapped to an Auto-prefixed function name, added in
                // the order Read, Latch, Trim, Touch, Write, Off.
                var AutoBranchTwo = DisposeBitmap("Auto Mode");

                AutoBranchTwo.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Read",
                        "AutoRead",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                AutoBranchTwo.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Latch",
                        "AutoLatch",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                AutoBranchTwo.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Trim",
                        "AutoTrim",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                AutoBranchTwo.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Touch",
                        "AutoTouch",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                AutoBranchTwo.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Write",
                        "AutoWrite",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                AutoBranchTwo.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Off",
                        "AutoOff",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                MasterSectionBranch.AddChild(AutoBranchTwo);

                var StatusGroupSelect = DisposeBitmap("Status/Group");

                StatusGroupSelect.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Auto",
                        "AutoStatus",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                StatusGroupSelect.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Group",
                        "GroupStatus",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                // Has the same label as the Suspend leaf under Global but a different function
                // name, GroupSuspend. Labels alone therefore do not identify a function within one
                // DAW tree.
                StatusGroupSelect.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Suspend",
                        "GroupSuspend",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                MasterSectionBranch.AddChild(StatusGroupSelect);

                // Ten transport leaves added in this order. Several function names shorten the
                // label, for example "Rewind" is Rw, "Fast Forward" is Fw and "RTZ" is Rtz.
                var TransKeys = DisposeBitmap("Transport Keys");

                TransKeys.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "RTZ",
                        "Rtz",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                TransKeys.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "END",
                        "End",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                // The hyphen appears only in the label; the function name is Online.
                TransKeys.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "On-Line",
                        "Online",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                TransKeys.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Loop",
                        "Loop",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                TransKeys.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Quick Punch",
                        "QuickPunch",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                TransKeys.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Rewind",
                        "Rw",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                TransKeys.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Fast Forward",
                        "Fw",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                // Stop, Play and Rec close the transport list, and each uses its label as the
                // function name.
                TransKeys.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Stop",
                        "Stop",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                TransKeys.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Play",
                        "Play",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                TransKeys.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Rec",
                        "Rec",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                // Master Section is attached only after all five of its groups are filled.
                MasterSectionBranch.AddChild(TransKeys);
                dawBranch.AddChild(MasterSectionBranch);
                // Third and last group under each DAW branch, holding Next and Previous; Previous
                // maps to the function name Prev.
                var nestedFunctions = DisposeBitmap("PRIRORA Nested Functions");

                nestedFunctions.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Next",
                        "Next",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                nestedFunctions.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Previous",
                        "Prev",
                        dawRegularity,
                        dawRule,
                        0,
                        AssignerFunctionLocation.SoftKeyFunction,
                        false,
                        dawNumber)));

                // Attached after Master Section, so this is the last of the three children added
                // to each DAW branch.
                dawBranch.AddChild(nestedFunctions);

                // Added last in the iteration, so each DAW branch is complete before it joins the
                // root. Branches join in the order AllRegulars yields them.
                this.messageHandle.AddChild(dawBranch);
            }
        }
    }
}
