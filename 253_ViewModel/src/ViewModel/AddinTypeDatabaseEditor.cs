using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

namespace ViewModel
{
    /// <summary>
    /// This class helps generating the tree of macroable functions. Each DAW has its own branch.
    /// </summary>
    class AddinTypeDatabaseEditor : PathSettingsDatabaseEditor
    {
        #region private variables

        private MenuListNode dawControlBranch = null;
        private readonly object dawControlBranchLock = new object();

        #endregion

        /// <summary>
        /// Returns the tree of all functions available in the DAW
        /// </summary>
        public MenuListNode DawControlBranch
        {
            get
            {
                // The build runs inside the lock, so a second caller waits and then gets the
                // finished tree. The field is assigned at the start of the build and filled
                // afterwards, so any read that skipped this lock could see a half-built tree.
                lock (dawControlBranchLock)
                {
                    // The tree is built only on the first call. Later calls return the same
                    // instance, so changes a caller makes to it are seen by every other caller.
                    if (dawControlBranch == null)
                        GenerateDawControlBranch();
                    return dawControlBranch;
                }
            }
        }
        
        /// <summary>
        /// Creates all functions available in the DAW. Each DAW gets its own branch.
        /// </summary>
        private void GenerateDawControlBranch()
        {
            // This is assigned before any children are added, which is only safe because the only
            // read is through the locked getter. Leave this assignment first, because the loop and
            // the master block below append to this field.
            dawControlBranch = MenuListInit("DAW");

            // Studio mode
            foreach (int i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Studio))
            {
                // This one string is both the branch label and the text passed to every item in
                // the branch. For example, i = 2 gives "DAW 2" on the node and on each of its
                // functions.
                string idText = "DAW " + i;
                MenuListNode daw = MenuListInit(idText);

                // Strip master switches
                MenuListNode masterswitches = MenuListInit("Strip Master Switches");
                //SelectAssign Menu
                MenuListNode selectAssign = MenuListInit("Select - Assign");
                // Every studio item passes the loop's i as its instance, together with 0, AreaB,
                // false, idText, null and null. Keep these the same across items, because only the
                // label, the second string and i differ between them.
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send A", "SendA", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send B", "SendB", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send C", "SendC", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send D", "SendD", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send E", "SendE", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pan", "Pan", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mute", "Mute", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Flip", "Flip", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                //Global Menu
                MenuListNode global = MenuListInit("Global");
                // The label and the second string can differ, and equal labels do not mean equal
                // functions. "Suspend" here goes with AutoSuspend, while "Suspend" under
                // "Status/Group" goes with GroupSuspend.
                global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                //Misc menu
                MenuListNode misc = MenuListInit("Misc");
                misc.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Default", "Default", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                //FaderBanks Menu
                MenuListNode faderBanks = MenuListInit("Fader Banks");
                faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Down", "BankDown", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Up", "BankUp", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Down", "ChanDown", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Up", "ChanUp", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                //Window Menu
                MenuListNode window = MenuListInit("Window");
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Transport", "TransportWindow", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Edit", "EditWindow", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mix", "MixWindow", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt", "AltWindow", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mem-Loc", "MemWindow", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));

                // The submenus are created and filled first, then attached here in this order:
                // Select - Assign, Global, Misc, Fader Banks, Window.
                masterswitches.AddChild(selectAssign);
                masterswitches.AddChild(global);
                masterswitches.AddChild(misc);
                masterswitches.AddChild(faderBanks);
                masterswitches.AddChild(window);

                // "Strip Master Switches" is added to the DAW node before "Master Section", and
                // the toolbar is added after both.
                daw.AddChild(masterswitches);

                // Master Section
                MenuListNode masterSection = MenuListInit("Master Section");
                // Keboard Shortcuts Menu
                MenuListNode keyboardShortcuts = MenuListInit("Keyboard Shortcuts");
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Undo", "EdUndo", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", "EdSave", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Shift/Add", "EdShift", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Option/All", "EdOption", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Ctrl/Clutch", "EdControl", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("CMD/Alt/Fine", "EdAlt", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));

                masterSection.AddChild(keyboardShortcuts);

                // Function Keys Menu
                MenuListNode functionKeys = MenuListInit("Function Keys");
                functionKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F1", "F1", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                functionKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F8/ESC", "F8", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));

                masterSection.AddChild(functionKeys);

                // Automation Menu
                MenuListNode automation = MenuListInit("Auto Mode");
                automation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Read", "AutoRead", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                automation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Latch", "AutoLatch", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                automation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Trim", "AutoTrim", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                automation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Touch", "AutoTouch", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                automation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Write", "AutoWrite", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                automation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Off", "AutoOff", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));

                masterSection.AddChild(automation);


                // Status/Group Menu
                MenuListNode statusGroup = MenuListInit("Status/Group");
                statusGroup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Auto", "AutoStatus", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                statusGroup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Group", "GroupStatus", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                statusGroup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "GroupSuspend", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));

                masterSection.AddChild(statusGroup);

                // Transport
                GenerateStub(masterSection, AssignerRegularity.Studio, i, idText);

                // Automation Write Enable
                MenuListNode ae = MenuListInit("Automation Write Enable");
                ae.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Plugin", "AutoEnablePlugin", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                ae.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Vol", "AutoEnableFader", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                ae.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Vol", "AutoEnableSend", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                ae.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Pan", "AutoEnablePan", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                ae.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Mute", "AutoEnableMute", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                ae.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Mute", "AutoEnableSendMute", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));

                masterSection.AddChild(ae);

                // Keypad
                MenuListNode keypad = MenuListInit("Keypad");
                keypad.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("+", "KeypadPlus", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
                keypad.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("-", "KeypadMinus", AssignerRegularity.Studio, i, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));

                masterSection.AddChild(keypad);

                daw.AddChild(masterSection);

                // Toolbar
                InsertToolbar(daw, AssignerRegularity.Studio, i, idText);

                // The DAW node is appended to the root only once all its submenus are attached. If
                // AllRegulars yields no numbers, the root holds only "Master DAW".
                dawControlBranch.AddChild(daw);
            }
            // Master daw
            {
                // The master branch uses MasteringStudio, instance 0 and the plain text "DAW" in
                // place of "DAW " plus a number. It gets only transport keys and the toolbar, none
                // of the studio submenus.
                MenuListNode masterDaw = MenuListInit("Master DAW");
                MenuListNode masterSection = MenuListInit("Master Section");

                // Transport
                GenerateStub(masterSection, AssignerRegularity.MasteringStudio, 0, "DAW");

                masterDaw.AddChild(masterSection);

                // Toolbar
                InsertToolbar(masterDaw, AssignerRegularity.MasteringStudio, 0, "DAW");

                // The master branch is always added last, after every studio DAW node.
                dawControlBranch.AddChild(masterDaw);
            }
        }

        /// <summary>
        /// This adds the same twelve "Transport Keys" items under the given node. It is shared by
        /// every studio instance and the master instance, so a key added here appears in all of
        /// them.
        /// </summary>
        private void GenerateStub(MenuListNode masterSection, AssignerRegularity assignerRegularity, int instance, string idText)
        {
            MenuListNode transport = MenuListInit("Transport Keys");
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz", assignerRegularity, instance, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("END", "End", assignerRegularity, instance, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("On-Line", "Online", assignerRegularity, instance, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop", "Loop", assignerRegularity, instance, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Quick Punch", "QuickPunch", assignerRegularity, instance, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind", "Rw", assignerRegularity, instance, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Forward", "Fw", assignerRegularity, instance, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop", "Stop", assignerRegularity, instance, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play", "Play", assignerRegularity, instance, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec", "Rec", assignerRegularity, instance, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("<", "NudgeDown", assignerRegularity, instance, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(">", "NudgeUp", assignerRegularity, instance, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
            masterSection.AddChild(transport);
        }

        // DAW ToolBar
        private void InsertToolbar(MenuListNode daw, AssignerRegularity assignerRegularity, int instance, string idText)
        {
            // The toolbar goes straight under the DAW node, as a sibling of "Master Section", not
            // inside it.
            MenuListNode toolbar = MenuListInit("PRIRORA Nested Functions");
            toolbar.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Prev", "Prev", assignerRegularity, instance, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
            toolbar.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Next", "Next", assignerRegularity, instance, 0, AssignerFunctionLocation.AreaB, false, idText, null, null)));
            daw.AddChild(toolbar);
        }
    }
}
