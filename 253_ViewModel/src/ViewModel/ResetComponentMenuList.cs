/*
 * Builds a menu tree of function items that can be assigned to soft keys, with one branch per
 * studio-monitor DAW instance and one console-wide Master DAW branch. The DawControlBranch getter
 * takes a lock and calls GenerateDawControlBranch only while the stored root is still null. Every
 * later read returns that same root without rebuilding it. GenerateDawControlBranch fills each
 * per-instance branch inline and calls GenerateStub and InsertToolbar for the transport keys and
 * the Prev/Next group. Both kinds of branch reuse those two helpers, each passing its own
 * regularity, instance number and ID text. Every leaf is a SoftKeyFunctionMenuItem wrapped in a
 * FunctionMenuListNode with location AudioServer.
 */
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

namespace ViewModel
{
    /// <summary>
    /// This class helps generating the tree of macroable functions. Each DAW has its own branch.
    /// </summary>
    class ResetComponentMenuList : PathSettingsDatabaseEditor
    {
        #region private variables

        /// <summary>
        /// Root of the generated tree. It stays null until the first read of DawControlBranch and
        /// is then kept for the life of the object. It is read and assigned only while
        /// dawControlBranchLock is held.
        /// </summary>
        private MenuListNode dawControlBranch = null;
        /// <summary>
        /// Private lock object used only by the DawControlBranch getter, so no outside code can
        /// take the same lock.
        /// </summary>
        private readonly object dawControlBranchLock = new object();

        #endregion

        /// <summary>
        /// Returns the tree of all functions available in the DAW
        /// </summary>
        public MenuListNode DawControlBranch
        {
            get
            {
                // The null check and the build happen inside one lock. Two threads reading at once
                // therefore cannot both build a tree: the second one waits, then finds the field
                // set and returns the first one's result.
                lock (dawControlBranchLock)
                {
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
            // The root is stored before any children are added. Other threads still only see the
            // finished tree, because they wait on the lock the getter holds for the whole build.
            // Below, each submenu is filled first and then added to its parent, and each DAW node
            // is attached to the root last.
            dawControlBranch = IncreaseAssembly("DAW");

            // Studio mode
            foreach (int i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerStudioMonitor))
            {
                // idText names the branch and is also passed to every item built for this
                // instance, together with the instance number i. For example, instance 2 yields a
                // branch "DAW 2" whose items all carry instance 2 and the text "DAW 2".
                string idText = "DAW " + i;
                MenuListNode daw = IncreaseAssembly(idText);

                // Strip master switches
                MenuListNode masterswitches = IncreaseAssembly("Strip Master Switches");
                //SelectAssign Menu
                MenuListNode selectAssign = IncreaseAssembly("Select - Assign");
                // Each item gets a display label, a function name, the per-studio-monitor
                // regularity with this loop's instance number, the AudioServer location and
                // idText. The remaining 0, false, null and null arguments are identical for every
                // item in this class.
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send A", "SendA", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send B", "SendB", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send C", "SendC", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send D", "SendD", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send E", "SendE", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pan", "Pan", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mute", "Mute", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Flip", "Flip", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                //Global Menu
                MenuListNode global = IncreaseAssembly("Global");
                // The label "Suspend" also appears under Status/Group, with function name
                // GroupSuspend instead of AutoSuspend. Labels are therefore not unique within a
                // DAW branch; only the function name tells the two items apart.
                global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                //Misc menu
                MenuListNode misc = IncreaseAssembly("Misc");
                misc.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Default", "Default", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                //FaderBanks Menu
                MenuListNode faderBanks = IncreaseAssembly("Fader Banks");
                // Fader Banks holds four items: bank down/up and channel down/up. Their function
                // names are shortened to BankDown, BankUp, ChanDown and ChanUp.
                faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Down", "BankDown", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Up", "BankUp", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Down", "ChanDown", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Up", "ChanUp", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                //Window Menu
                MenuListNode window = IncreaseAssembly("Window");
                // Window items use labels that differ from their function names, e.g. "Mem-Loc"
                // maps to MemWindow.
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Transport", "TransportWindow", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Edit", "EditWindow", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mix", "MixWindow", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt", "AltWindow", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                window.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mem-Loc", "MemWindow", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));

                // These AddChild calls run in this order: Select - Assign (8 items), Global (2),
                // Misc (1), Fader Banks (4) and Window (5). Each submenu is attached only after it
                // has been filled.
                masterswitches.AddChild(selectAssign);
                masterswitches.AddChild(global);
                masterswitches.AddChild(misc);
                masterswitches.AddChild(faderBanks);
                masterswitches.AddChild(window);

                daw.AddChild(masterswitches);

                // Master Section
                MenuListNode masterSection = IncreaseAssembly("Master Section");
                // Keboard Shortcuts Menu
                MenuListNode keyboardShortcuts = IncreaseAssembly("Keyboard Shortcuts");
                // Function names for the keyboard shortcuts all start with "Ed", while the labels
                // describe modifier keys, e.g. "Ctrl/Clutch" maps to EdControl.
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Undo", "EdUndo", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", "EdSave", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Shift/Add", "EdShift", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Option/All", "EdOption", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Ctrl/Clutch", "EdControl", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("CMD/Alt/Fine", "EdAlt", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));

                masterSection.AddChild(keyboardShortcuts);

                // Function Keys Menu
                MenuListNode functionKeys = IncreaseAssembly("Function Keys");
                // Only two function keys are listed. The second shows "F8/ESC" but its function
                // name is plain F8.
                functionKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F1", "F1", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                functionKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F8/ESC", "F8", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));

                masterSection.AddChild(functionKeys);

                // Automation Menu
                MenuListNode automation = IncreaseAssembly("Auto Mode");
                // Auto Mode holds six items whose function names add an "Auto" prefix to the
                // label, e.g. "Read" maps to AutoRead.
                automation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Read", "AutoRead", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                automation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Latch", "AutoLatch", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                automation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Trim", "AutoTrim", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                automation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Touch", "AutoTouch", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                automation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Write", "AutoWrite", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                automation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Off", "AutoOff", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));

                masterSection.AddChild(automation);


                // Status/Group Menu
                MenuListNode statusGroup = IncreaseAssembly("Status/Group");
                statusGroup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Auto", "AutoStatus", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                statusGroup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Group", "GroupStatus", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                statusGroup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "GroupSuspend", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));

                // The GenerateStub call that follows adds Transport Keys right after Status/Group
                // and before Automation Write Enable. The transport list is shared with the Master
                // DAW branch, so it is built by a helper instead of inline.
                masterSection.AddChild(statusGroup);

                // Transport
                GenerateStub(masterSection, AssignerRegularity.PerStudioMonitor, i, idText);

                // Automation Write Enable
                MenuListNode ae = IncreaseAssembly("Automation Write Enable");
                // Labels here are abbreviated with "AE", while the function names spell out
                // AutoEnable. "AE Vol" maps to AutoEnableFader, and the "S" labels map to the send
                // functions.
                ae.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Plugin", "AutoEnablePlugin", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                ae.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Vol", "AutoEnableFader", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                ae.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Vol", "AutoEnableSend", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                ae.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Pan", "AutoEnablePan", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                ae.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Mute", "AutoEnableMute", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                ae.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Mute", "AutoEnableSendMute", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));

                masterSection.AddChild(ae);

                // Keypad
                MenuListNode keypad = IncreaseAssembly("Keypad");
                // The keypad offers only plus and minus, with function names KeypadPlus and
                // KeypadMinus.
                keypad.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("+", "KeypadPlus", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
                keypad.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("-", "KeypadMinus", AssignerRegularity.PerStudioMonitor, i, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));

                masterSection.AddChild(keypad);

                // By this point Master Section has received seven submenus, in this order:
                // Keyboard Shortcuts, Function Keys, Auto Mode, Status/Group, Transport Keys,
                // Automation Write Enable and Keypad.
                daw.AddChild(masterSection);

                // Toolbar
                InsertToolbar(daw, AssignerRegularity.PerStudioMonitor, i, idText);

                // The DAW node is attached to the root only after the toolbar group is added to
                // it. Each per-instance DAW therefore has three children: Strip Master Switches,
                // Master Section and the Prev/Next group. If AllRegulars yields 1 and 2, the root
                // receives DAW 1, DAW 2 and then Master DAW.
                dawControlBranch.AddChild(daw);
            }
            // Master daw
            {
                // The Master DAW branch is built once, after the loop, with console-wide
                // regularity, instance 0 and ID text "DAW". Its Master Section holds only the
                // transport keys, none of the per-instance submenus, and it gets the same
                // Prev/Next group.
                MenuListNode masterDaw = IncreaseAssembly("Master DAW");
                MenuListNode masterSection = IncreaseAssembly("Master Section");

                // Transport
                GenerateStub(masterSection, AssignerRegularity.PerConsole, 0, "DAW");

                masterDaw.AddChild(masterSection);

                // Toolbar
                InsertToolbar(masterDaw, AssignerRegularity.PerConsole, 0, "DAW");

                dawControlBranch.AddChild(masterDaw);
            }
        }

        /// <summary>
        /// Builds the twelve-item Transport Keys submenu and adds it to the given parent node.
        /// Regularity, instance and idText pass unchanged to every item, which lets the
        /// per-studio-monitor and console-wide branches share one list. Each call creates its own
        /// item objects.
        /// </summary>
        private void GenerateStub(MenuListNode masterSection, AssignerRegularity assignerRegularity, int instance, string idText)
        {
            MenuListNode transport = IncreaseAssembly("Transport Keys");
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz", assignerRegularity, instance, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("END", "End", assignerRegularity, instance, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("On-Line", "Online", assignerRegularity, instance, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop", "Loop", assignerRegularity, instance, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Quick Punch", "QuickPunch", assignerRegularity, instance, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind", "Rw", assignerRegularity, instance, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Forward", "Fw", assignerRegularity, instance, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop", "Stop", assignerRegularity, instance, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play", "Play", assignerRegularity, instance, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec", "Rec", assignerRegularity, instance, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
            // The "<" and ">" labels map to NudgeDown and NudgeUp. They are the last two of the
            // twelve transport items.
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("<", "NudgeDown", assignerRegularity, instance, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(">", "NudgeUp", assignerRegularity, instance, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
            masterSection.AddChild(transport);
        }

        // DAW ToolBar
        private void InsertToolbar(MenuListNode daw, AssignerRegularity assignerRegularity, int instance, string idText)
        {
            // Adds a two-item group, Prev and Next, to the given DAW node. Like GenerateStub, it
            // uses the caller's regularity, instance and idText for both items. Both callers
            // invoke it after Master Section is attached, so the group is the node's last child.
            MenuListNode toolbar = IncreaseAssembly("PRIRORA Nested Functions");
            toolbar.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Prev", "Prev", assignerRegularity, instance, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
            toolbar.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Next", "Next", assignerRegularity, instance, 0, AssignerFunctionLocation.AudioServer, false, idText, null, null)));
            daw.AddChild(toolbar);
        }
    }
}
