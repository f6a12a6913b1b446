/*
 * Lazily builds a menu tree of DAW control functions, once per instance, and returns it through
 * the DawControlBranch property. The first read takes a lock, finds the root unset and calls
 * RemoveToolbox. That method fills a "DAW" root with one branch per location that
 * AssignerRegularityHelper.AllRegulars returns for the DAW regularity, then adds a final "Master
 * DAW" branch. IncreaseEmulator and EnableTemplate add shared groups, so the location branches and
 * the master branch get the same item lists with different regularity, location and map-string
 * arguments. Later reads return the same root reference without rebuilding.
 */
using System;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    /// <summary>
    /// Extends ConditionServiceLineContext, whose RegisterTextFile supplies every group node used
    /// here; the only state added is the lazily built root and the object used to lock it.
    /// </summary>
    class DialogFactoryLineContext : ConditionServiceLineContext
    {
        /// <summary>
        /// Root of the DAW menu tree. It is null until the first DawControlBranch read, is then
        /// assigned by RemoveToolbox, and nothing in this class sets it back to null.
        /// </summary>
        MenuListNode captionList;
        /// <summary>
        /// Private lock target for the lazy build of captionList. Because it is private and used
        /// only here, the lock serializes just this build and no code outside the class can take
        /// the same monitor.
        /// </summary>
        readonly object valuesList = new object();

        /// <summary>
        /// Builds nothing, so an instance that never reads DawControlBranch never pays for the
        /// tree.
        /// </summary>
        public DialogFactoryLineContext(): base()
        {
            
        }

        public MenuListNode DawControlBranch
        {
            get
            {
                // The null check and the build both run inside the lock, so two threads reading at
                // the same time cannot both run RemoveToolbox. The second thread waits, then finds
                // captionList set and returns it.
                lock (valuesList)
                {
                    if (captionList == null)
                    {
                        // RemoveToolbox assigns captionList itself instead of returning a value,
                        // so the return below depends on that assignment having happened.
                        RemoveToolbox();
                    }
                    // After the first build this returns the same root object on every read;
                    // callers share one tree.
                    return captionList;
                }
            }
        }

        void RemoveToolbox()
        {
            // The root is assigned before any children are added. RemoveToolbox is only reached
            // from the getter while it holds the lock, so another reader cannot get the root until
            // the whole tree is built.
            captionList = RegisterTextFile("DAW");

            // Builds one branch per returned location. If the sequence is empty, the root holds
            // only the Master DAW branch added after the loop. Each location goes both into the
            // caption string and into the location argument of every item in its branch.
            foreach (var location in AssignerRegularityHelper.AllRegulars(AssignerRegularity.DAW))
            {
                // Example: a location of 2 gives "DAW 2". That string is the branch caption and
                // also the last argument of every item in the branch, including those added
                // through IncreaseEmulator and EnableTemplate.
                var mapsCoefficient = $"DAW {location}";
                var masterSectionBeadCenter = RegisterTextFile(mapsCoefficient);
                // Strip Master Switches collects five groups: Select - Assign, Global, Misc, Fader
                // Banks and Window. Each group is filled first and then attached to it.
                var masterSectionKeyboard = RegisterTextFile("Strip Master Switches");

                // Select - Assign gets eight items: five sends, then Pan, Mute and Flip.
                var commander = RegisterTextFile("Select - Assign");

                // Every item built in this file passes 0, AssignerFunctionLocation.RightKnob and
                // false in the same positions. Only the two leading strings, the regularity, the
                // location and the map string vary between items.
                commander.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Send A", "SendA", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));

                commander.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Send B", "SendB", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));

                commander.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Send C", "SendC", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                commander.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Send D", "SendD", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                commander.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Send E", "SendE", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                commander.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Pan", "Pan", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                commander.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Mute", "Mute", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                commander.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Flip", "Flip", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));

                // The group is attached only after all eight items are added, so the structure is
                // complete before it joins the parent.
                masterSectionKeyboard.AddChild(commander);

                // Global has two items. Its first string, "Suspend", also appears in Status/Group,
                // but the two items are told apart by their second strings, AutoSuspend and
                // GroupSuspend.
                var global = RegisterTextFile("Global");
                global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Suspend", "AutoSuspend", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Rec/Rdy All", "AllRecord", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));

                masterSectionKeyboard.AddChild(global);

                // Misc holds a single item whose two strings are both "Default".
                var misc = RegisterTextFile("Misc");
                misc.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Default", "Default", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));

                masterSectionKeyboard.AddChild(misc);

                // Fader Banks has four items: bank and channel steps, down and up.
                var navigator = RegisterTextFile("Fader Banks");
                navigator.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Bank Down", "BankDown", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                navigator.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Bank Up", "BankUp", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                navigator.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Channel Down", "ChanDown", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                navigator.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Channel Up", "ChanUp", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));

                masterSectionKeyboard.AddChild(navigator);

                // Window has five items. Their second strings all end in "Window" except the last,
                // MemWindow, which still follows the pattern.
                var windowGester = RegisterTextFile("Window");
                windowGester.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Transport", "TransportWindow", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                windowGester.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Edit", "EditWindow", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                windowGester.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Mix", "MixWindow", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                windowGester.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Alt", "AltWindow", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                windowGester.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Mem-Loc", "MemWindow", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));

                masterSectionKeyboard.AddChild(windowGester);

                // Strip Master Switches is added to the location branch before Master Section and
                // the nested-function group, which come later in this iteration.
                masterSectionBeadCenter.AddChild(masterSectionKeyboard);

                // The Master Section of each location gets seven groups. The Master DAW branch
                // built after the loop gets only the transport group.
                var masterSection = RegisterTextFile("Master Section");
                            
                // Keyboard Shortcuts has six items, all with second strings prefixed "Ed".
                var keyboardShortcuts = RegisterTextFile("Keyboard Shortcuts");
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Undo", "EdUndo", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));

                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Save", "EdSave", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Shift/Add", "EdShift", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Option/All", "EdOption", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Ctrl/Clutch", "EdControl", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                keyboardShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "CMD/Alt/Fine", "EdAlt", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                masterSection.AddChild(keyboardShortcuts);


                // Function Keys has two items. The second is shown as "F8/ESC", but its second
                // string is just "F8".
                var flooring = RegisterTextFile("Function Keys");
                flooring.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "F1", "F1", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                flooring.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "F8/ESC", "F8", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                masterSection.AddChild(flooring);

                // Auto Mode has six items, from Read through Off, each with second string "Auto"
                // plus the first string.
                var autoMode = RegisterTextFile("Auto Mode");
                autoMode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Read", "AutoRead", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                autoMode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Latch", "AutoLatch", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                autoMode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Trim", "AutoTrim", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                autoMode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Touch", "AutoTouch", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                autoMode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Write", "AutoWrite", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                autoMode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Off", "AutoOff", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                masterSection.AddChild(autoMode);

                // Status/Group has three items with second strings AutoStatus, GroupStatus and
                // GroupSuspend.
                var statusGrouping = RegisterTextFile("Status/Group");
                statusGrouping.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Auto", "AutoStatus", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                statusGrouping.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Group", "GroupStatus", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                statusGrouping.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Suspend", "GroupSuspend", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                masterSection.AddChild(statusGrouping);

                // Transport Keys is inserted between Status/Group and Automation Write Enable. It
                // uses the DAW regularity and this location, so its twelve items carry the same
                // arguments as the groups written out around it.
                IncreaseEmulator(masterSection, AssignerRegularity.DAW, location, mapsCoefficient);

                // Automation Write Enable has six items. Their first strings are short "AE" forms
                // and their second strings are prefixed AutoEnable.
                var recordEnable = RegisterTextFile("Automation Write Enable");
                recordEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "AE Plugin", "AutoEnablePlugin", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                recordEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "AE Vol", "AutoEnableFader", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                recordEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "AE S Vol", "AutoEnableSend", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                recordEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "AE Pan", "AutoEnablePan", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                recordEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "AE Mute", "AutoEnableMute", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                recordEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "AE S Mute", "AutoEnableSendMute", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                masterSection.AddChild(recordEnable);

                // Keypad has two items, "+" and "-", with second strings KeypadPlus and
                // KeypadMinus.
                var keypad = RegisterTextFile("Keypad");
                keypad.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "+", "KeypadPlus", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                keypad.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "-", "KeypadMinus", AssignerRegularity.DAW, location, 0, AssignerFunctionLocation.RightKnob, false, mapsCoefficient)));
                masterSection.AddChild(keypad);

                masterSectionBeadCenter.AddChild(masterSection);
               
                // The nested-function group goes directly on the location branch, after Master
                // Section, not inside Master Section.
                EnableTemplate(masterSectionBeadCenter, AssignerRegularity.DAW, location, mapsCoefficient);  
                // The branch is attached to the root only after it is fully built, so the root
                // gains one child per location, in the order AllRegulars yields them.
                captionList.AddChild(masterSectionBeadCenter);
            }

            // Built once after the loop, apart from any location. It uses
            // AssignerRegularity.Console, location 0 and the fixed string "DAW" instead of
            // per-location values.
            var master = RegisterTextFile("Master DAW");
            {
                var masterSectionExecute = RegisterTextFile("Master Section");
                
                // Unlike the Master Section of each location, this one receives only the twelve
                // transport items.
                IncreaseEmulator(masterSectionExecute, AssignerRegularity.Console, 0, "DAW");
                master.AddChild(masterSectionExecute);
                // The nested functions go on master itself, beside its Master Section, the same
                // layout as each location branch.
                EnableTemplate(master, AssignerRegularity.Console, 0, "DAW");
                captionList.AddChild(master);
            }
        }

        /// <summary>
        /// Adds a twelve-item Transport Keys group to captionID. firstAddress, rootLog and namesMap
        /// are passed unchanged into every item, which lets one list serve both the DAW-regularity
        /// location branches and the Console-regularity Master DAW branch.
        /// </summary>
        void IncreaseEmulator(MenuListNode captionID, AssignerRegularity firstAddress, int rootLog, string namesMap)
        {
            var transport = RegisterTextFile("Transport Keys");
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                            "RTZ", "Rtz", firstAddress, rootLog, 0, AssignerFunctionLocation.RightKnob, false, namesMap)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "END", "End", firstAddress, rootLog, 0, AssignerFunctionLocation.RightKnob, false, namesMap)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "On-Line", "Online", firstAddress, rootLog, 0, AssignerFunctionLocation.RightKnob, false, namesMap)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Loop", "Loop", firstAddress, rootLog, 0, AssignerFunctionLocation.RightKnob, false, namesMap)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Quick Punch", "QuickPunch", firstAddress, rootLog, 0, AssignerFunctionLocation.RightKnob, false, namesMap)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Rewind", "Rw", firstAddress, rootLog, 0, AssignerFunctionLocation.RightKnob, false, namesMap)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Fast Forward", "Fw", firstAddress, rootLog, 0, AssignerFunctionLocation.RightKnob, false, namesMap)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Stop", "Stop", firstAddress, rootLog, 0, AssignerFunctionLocation.RightKnob, false, namesMap)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Play", "Play", firstAddress, rootLog, 0, AssignerFunctionLocation.RightKnob, false, namesMap)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Rec", "Rec", firstAddress, rootLog, 0, AssignerFunctionLocation.RightKnob, false, namesMap)));
            // The last two items use "<" and ">" as their first strings, with NudgeDown and
            // NudgeUp as their second strings.
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "<", "NudgeDown", firstAddress, rootLog, 0, AssignerFunctionLocation.RightKnob, false, namesMap)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        ">", "NudgeUp", firstAddress, rootLog, 0, AssignerFunctionLocation.RightKnob, false, namesMap)));
            // The group is attached only after all twelve items are added.
            captionID.AddChild(transport);
        }

        /// <summary>
        /// Adds a three-item "PRIRORA Nested Functions" group to captionID, with the same argument
        /// passing as IncreaseEmulator; a new node is made on each call.
        /// </summary>
        void EnableTemplate(MenuListNode captionID, AssignerRegularity firstAddress, int rootLog, string namesMap)
        {
            // The local reuses the name transport from IncreaseEmulator but holds the
            // nested-function group, so changes here leave the transport keys untouched.
            var transport = RegisterTextFile("PRIRORA Nested Functions");
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Prev", "Prev", firstAddress, rootLog, 0, AssignerFunctionLocation.RightKnob, false, namesMap)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Next", "Next", firstAddress, rootLog, 0, AssignerFunctionLocation.RightKnob, false, namesMap)));
            transport.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Goto Marker 1", "GotoMarker1", firstAddress, rootLog, 0, AssignerFunctionLocation.RightKnob, false, namesMap)));
            // Callers attach this group to the branch node itself, either a DAW location branch or
            // Master DAW, and not to that branch's Master Section.
            captionID.AddChild(transport);
        }
    }
}
