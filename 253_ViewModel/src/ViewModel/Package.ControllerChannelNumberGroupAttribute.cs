/*
 * Builds a menu tree once, on first request, and keeps it for every later request. The
 * DawControlBranch getter takes a private lock and calls CloneGroup only while the cached root
 * field is null, so callers that arrive together on the first read share one build. CloneGroup
 * stores the node ExtractAction returns for "DAW" as the root. Then, for each value that
 * AssignerRegularityHelper.AllRegulars yields for regularity 73, it builds a "DAW n" node holding
 * three sections of soft-key function items and attaches that node to the root. Within one pass
 * every item gets the same fixed arguments apart from its two strings, the current value as an int
 * and the "DAW n" name.
 */
using System;
using Assigner.Geometry;
using AttachedCommandBehavior;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes.NetworkArgs;
using PRIRORA.UIFramework;

using GroupName = System.String;

using KeyName = System.String;

namespace ViewModel
{
    /// <summary>
    /// Menu group whose single public entry point is DawControlBranch; every node it does not
    /// construct itself comes from ExtractAction, inherited through PageInvokerGroupAttribute, and
    /// it adds FunctionMenuListNode children to those nodes.
    /// </summary>
    internal class PackageFactoryGroupAttribute : PageInvokerGroupAttribute
    {



        /// <summary>
        /// Private lock object guarding previousPropStore; being readonly, it stays the same
        /// instance for the life of this group, so every caller locks on the same object.
        /// </summary>
        private readonly object variablePosition = new object();
        /// <summary>
        /// Cached root of the tree; null until the first DawControlBranch read, then set by
        /// CloneGroup and never assigned again in this class.
        /// </summary>
        private MenuListNode previousPropStore;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public PackageFactoryGroupAttribute()
        {

        }

        /// <summary>
        ///     Top level menu group.
        /// </summary>
        public MenuListNode DawControlBranch
        {
            // Lazy getter: the first read pays for building the whole tree, and later reads return
            // the same node without rebuilding it.
            get
            {
                // The null check and the build both sit inside the lock, so two threads reading at
                // once cannot both see null and build two trees; the second waits and then finds
                // the field already set.
                lock (variablePosition)
                {
                    // Checking inside the lock, not before it, keeps this read of the field
                    // ordered after the write that CloneGroup makes on whichever thread built the
                    // tree first.
                    if (previousPropStore == null)
                    {
                        // CloneGroup assigns previousPropStore itself instead of returning a node,
                        // so this call has to finish before the field is returned below.
                        CloneGroup();
                    }

                    // Every call after the first returns the same node instance that the first
                    // build produced.
                    return previousPropStore;
                }
            }
        }

        /// <summary>
        /// Called from the DawControlBranch getter while its lock is held, and takes no lock of its
        /// own. It runs one pass per value from AllRegulars. Each pass builds the subtree for one
        /// "DAW n" node bottom-up, filling each leaf group before attaching it to its parent, and
        /// attaches the finished node to the root last. If AllRegulars yields nothing, the root
        /// keeps no children.
        /// </summary>
        private void CloneGroup()
        {
            // The root is stored first so that the end of each pass can attach its node to it; its
            // label "DAW" carries no number, unlike the per-value nodes below it.
            previousPropStore = ExtractAction("DAW");
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (uint prirora in AssignerRegularityHelper.AllRegulars((AssignerRegularity)73)) 
            {
                // Per-value group name; for example, a value of 3 gives "DAW 3". The same string
                // labels the node below and is passed to every item of this pass, so each item
                // carries the name of the node it ends up under.
                GroupName name = $"DAW {prirora}";

                // This label and every section label below are requested again on each pass, so
                // ExtractAction receives the same section strings once per value from AllRegulars.
                MenuListNode dawNode               = ExtractAction(name);
                // First of the three sections attached to dawNode; it gathers five subgroups:
                // Select - Assign, Global, Misc, Fader Banks and Window.
                MenuListNode stripMasterSwitches   = ExtractAction("Strip Master Switches");
                // The variable is named for sends, but the node is labeled "Select - Assign" and
                // also receives Pan, Mute and Flip, for eight items in all.
                MenuListNode sendsWindow           = ExtractAction("Select - Assign");

                // Argument pattern used by every item in this method: a label, a second string,
                // regularity 73 (the same value passed to AllRegulars), the current value cast to
                // int, 0, location 2, false, the group name and two nulls. Only the two strings
                // change from item to item. In an unchecked context, a value above int.MaxValue
                // would turn negative in the cast.
                sendsWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Send A"
                            , "SendA"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Send B through Send E, this call and the next three, repeat the Send A item with
                // only the letter changed in both strings; the second string drops the space.
                sendsWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Send B"
                            , "SendB"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                sendsWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Send C"
                            , "SendC"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                sendsWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Send D"
                            , "SendD"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                sendsWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Send E"
                            , "SendE"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Pan is the first non-send item in this group; its label and second string are
                // identical, as they are for the Mute and Flip items that follow.
                sendsWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Pan"
                            , "Pan"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Mute comes seventh of the eight; the items are added in the order written, with
                // Send A first and Flip last.
                sendsWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Mute"
                            , "Mute"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );
            
                // Flip completes the eight children; no further item is added to this node after
                // the attach below.
                sendsWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Flip"
                            , "Flip"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Attached only after all eight children are in place, and first among the five
                // subgroups, so it is added ahead of Global, Misc, Fader Banks and Window under
                // stripMasterSwitches.
                stripMasterSwitches.AddChild(sendsWindow);

                // Second subgroup of the strip section, holding two items whose second strings
                // differ from their labels.
                MenuListNode globalSwitches = ExtractAction("Global");

                // The label "Suspend" also appears under Status/Group; the two items differ only
                // in their second strings, "AutoSuspend" here and "GroupSuspend" there, so within
                // one DAW node the label alone does not pick out a single item.
                globalSwitches.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Suspend"
                            , "AutoSuspend"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );


                // The slash is part of the label text; the second string "AllRecord" does not
                // reuse it.
                globalSwitches.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Rec/Rdy All"
                            , "AllRecord"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Global is attached second, directly after Select - Assign.
                stripMasterSwitches.AddChild(globalSwitches);

                // Misc gets a single child, the fewest of any group in the tree.
                MenuListNode miscSwitches = ExtractAction("Misc");

                miscSwitches.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Default"
                            , "Default"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Third subgroup attached to the strip section.
                stripMasterSwitches.AddChild(miscSwitches);

                // Four navigation items follow in pairs, and each pair adds its down item before
                // its up item.
                MenuListNode faderWindow = ExtractAction("Fader Banks");

                faderWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Bank Down"
                            , "BankDown"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Up partner of Bank Down; both of their second strings are the label with its
                // space removed.
                faderWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Bank Up"
                            , "BankUp"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Unlike the bank pair, the channel pair shortens its second strings to "ChanDown"
                // and "ChanUp".
                faderWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Channel Down"
                            , "ChanDown"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Last of the four; the group is attached right after it as the fourth subgroup.
                faderWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Channel Up"
                            , "ChanUp"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Fader Banks is attached fourth, leaving Window as the last subgroup of the strip
                // section.
                stripMasterSwitches.AddChild(faderWindow);

                // Window group: five items, each with a second string ending in "Window", so the
                // label text and the second string never match here.
                MenuListNode windowSwitches = ExtractAction("Window");
                windowSwitches.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Transport"
                            , "TransportWindow"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "Edit" becomes "EditWindow"; the label is used unchanged as the prefix.
                windowSwitches.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Edit"
                            , "EditWindow"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "Mix" follows the same label-plus-"Window" rule as Transport and Edit.
                windowSwitches.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Mix"
                            , "MixWindow"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "Alt" also follows that rule, giving "AltWindow".
                windowSwitches.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Alt"
                            , "AltWindow"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "Mem-Loc" breaks the rule: only its first part, "Mem", reaches the second string
                // "MemWindow".
                windowSwitches.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Mem-Loc"
                            , "MemWindow"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Fifth and last subgroup of the strip section.
                stripMasterSwitches.AddChild(windowSwitches);


                // stripMasterSwitches is attached to dawNode only after its five subgroups are
                // complete, making it the first of dawNode's three children.
                dawNode.AddChild(stripMasterSwitches);

                // Second section of dawNode; it collects seven subgroups: Keyboard Shortcuts,
                // Function Keys, Auto Mode, Status/Group, Transport Keys, Automation Write Enable
                // and Keypad.
                MenuListNode masterSection = ExtractAction("Master Section");

                // Six items, all with second strings that start with "Ed".
                MenuListNode keyboardWindow = ExtractAction("Keyboard Shortcuts");

                keyboardWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Undo"
                            , "EdUndo"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "Save" maps directly to "EdSave", like "Undo" to "EdUndo" before it.
                keyboardWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Save"
                            , "EdSave"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Labels with slashes map to one-word second strings: "EdShift" here, then
                // "EdOption", and "EdControl" for "Ctrl/Clutch".
                keyboardWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Shift/Add"
                            , "EdShift"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // The second string keeps "Option" and drops "All".
                keyboardWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Option/All"
                            , "EdOption"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // The label says "Ctrl" while the second string spells "Control", so the label's
                // spelling does not carry over unchanged.
                keyboardWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Ctrl/Clutch"
                            , "EdControl"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Here the second string "EdAlt" takes the label's middle part, not its first, so
                // no fixed rule turns these labels into their second strings.
                keyboardWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "CMD/Alt/Fine"
                            , "EdAlt"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Keyboard Shortcuts becomes the first subgroup of the master section.
                masterSection.AddChild(keyboardWindow);

                // Holds exactly two items, F1 and F8/ESC; no other function keys are added.
                MenuListNode functionKeys = ExtractAction("Function Keys");

                functionKeys.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "F1"
                            , "F1"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // The label includes "/ESC", while the second string is just "F8".
                functionKeys.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "F8/ESC"
                            , "F8"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Function Keys is attached second within the master section.
                masterSection.AddChild(functionKeys);

                // Six automation mode items, each second string formed as "Auto" plus the label,
                // with "Off" added last.
                MenuListNode autoMode = ExtractAction("Auto Mode");

                autoMode.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Read"
                            , "AutoRead"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Latch follows Read; the six are added in the order Read, Latch, Trim, Touch,
                // Write, Off.
                autoMode.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Latch"
                            , "AutoLatch"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "Trim" gives "AutoTrim" by the same prefix rule.
                autoMode.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Trim"
                            , "AutoTrim"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "Touch" gives "AutoTouch".
                autoMode.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Touch"
                            , "AutoTouch"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "Write" gives "AutoWrite", the fifth of the six.
                autoMode.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Write"
                            , "AutoWrite"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "Off" gives "AutoOff" and is the last item before the group is attached.
                autoMode.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Off"
                            , "AutoOff"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Auto Mode is the third subgroup of the master section.
                masterSection.AddChild(autoMode);

                // Three items: the first two second strings join the label with "Status", and the
                // third carries "GroupSuspend".
                MenuListNode status = ExtractAction("Status/Group");

                status.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Auto"
                            , "AutoStatus"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "Group" becomes "GroupStatus", matching the "Auto" to "AutoStatus" pattern of
                // the item before it.
                status.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Group"
                            , "GroupStatus"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Only the second string separates this item from the Suspend item in the Global
                // group of the same DAW node.
                status.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Suspend"
                            , "GroupSuspend"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Status/Group is attached fourth.
                masterSection.AddChild(status);

                // Largest group in the tree, with ten items added in the order written.
                MenuListNode transportKeys = ExtractAction("Transport Keys");

                // Second strings here can differ from labels in case ("RTZ" to "Rtz", "END" to
                // "End") as well as in spelling, so comparing a label with its second string
                // cannot assume they match.
                transportKeys.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "RTZ"
                            , "Rtz"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "END" becomes "End", the same case change as RTZ.
                transportKeys.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "END"
                            , "End"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "On-Line" loses its hyphen in "Online".
                transportKeys.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "On-Line"
                            , "Online"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "Loop" is one of the items whose label and second string are identical.
                transportKeys.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Loop"
                            , "Loop"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "Quick Punch" drops only the space, giving "QuickPunch".
                transportKeys.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Quick Punch"
                            , "QuickPunch"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Rewind and Fast Forward, this item and the next, use two-letter second strings,
                // "Rw" and "Fw".
                transportKeys.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Rewind"
                            , "Rw"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                transportKeys.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Fast Forward"
                            , "Fw"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Stop, Play and Rec, this item and the next two, keep their labels unchanged as
                // second strings.
                transportKeys.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Stop"
                            , "Stop"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                transportKeys.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Play"
                            , "Play"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Rec is the tenth and last transport item.
                transportKeys.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Rec"
                            , "Rec"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Transport Keys is attached fifth.
                masterSection.AddChild(transportKeys);

                // Six items; each label starts with "AE" and each second string starts with
                // "AutoEnable".
                MenuListNode automationWindow = ExtractAction("Automation Write Enable");
                automationWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "AE Plugin"
                            , "AutoEnablePlugin"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // The label says "Vol", but the second string ends in "Fader"; likewise, "AE S
                // Vol" maps to "AutoEnableSend", so the label words do not carry over directly.
                automationWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "AE Vol"
                            , "AutoEnableFader"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // The "S" in the label becomes "Send" in the second string.
                automationWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "AE S Vol"
                            , "AutoEnableSend"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "AE Pan" maps plainly to "AutoEnablePan".
                automationWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "AE Pan"
                            , "AutoEnablePan"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "AE Mute" maps to "AutoEnableMute"; its send counterpart follows.
                automationWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "AE Mute"
                            , "AutoEnableMute"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "AE S Mute" becomes "AutoEnableSendMute", the longest second string in the tree.
                automationWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "AE S Mute"
                            , "AutoEnableSendMute"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Automation Write Enable is attached sixth.
                masterSection.AddChild(automationWindow);

                // Keypad: two items whose labels are single symbols and whose second strings spell
                // those symbols out.
                MenuListNode keypadWindow = ExtractAction("Keypad");

                keypadWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "+"
                            , "KeypadPlus"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // The minus key mirrors the plus item above it.
                keypadWindow.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "-"
                            , "KeypadMinus"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Seventh and last subgroup of the master section.
                masterSection.AddChild(keypadWindow);

                // masterSection joins dawNode second, after the strip section.
                dawNode.AddChild(masterSection);

                // Third section; unlike the other two, it holds its two items directly, with no
                // subgroup level between it and them.
                MenuListNode nestedFunctions = ExtractAction("PRIRORA Nested Functions");

                // "Next" keeps its label as its second string.
                nestedFunctions.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Next"
                            , "Next"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // "Previous" shortens to "Prev"; this is the last item built in the pass.
                nestedFunctions.AddChild
                (
                    new FunctionMenuListNode
                    (
                        new SoftKeyFunctionMenuItem
                        (
                              "Previous"
                            , "Prev"
                            , (AssignerRegularity)73
                            , (int)prirora
                            , 0
                            , (AssignerFunctionLocation)2
                            , false
                            , name
                            , null
                            , null
                        ) 
                    )
                );

                // Last of dawNode's three children.
                dawNode.AddChild(nestedFunctions);

                // The finished DAW node is attached to the root as the final step of the pass, so
                // the root's children are added in the order in which AllRegulars yields its
                // values.
                previousPropStore.AddChild(dawNode);
            }
        }
    }
}
