/*
 * Builds a menu tree of assignable soft-key functions once, on first read of DawControlBranch, and
 * keeps it in lockHeader for every later read. The getter holds a lock while TestMethod builds the
 * tree. TestMethod adds one container per number that AssignerRegularityHelper.AllRegulars yields
 * for UnitControlStreamReportBroadcast, then one last container built with
 * UnitChannelFaderGainControl, index 0 and zone "DAW". Both paths call the same two helpers:
 * JoinAddin adds the transport group and InsertQueue adds the Prev/Next group. Each helper passes
 * its caller's regularity, index and zone into every item it creates.
 */
using System.Threading;
using System.Timers;
using PRIRORA.AttachedCommandBehavior;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.Utils.GUIUtils.ViewModels.Commands;
using PRIRORA.Utils.GUIUtils.ViewModels.Input;
using PRIRORA.Utils.GUIUtils.ViewModels.Input.Controls;
using PRIRORA.Utils.GUIUtils.ViewModels.Input.Controls.EncoderControl;
using Timer = System.Timers.Timer;


namespace ViewModel
{
    /// <summary>
    /// Builds the "DAW" branch of assignable soft-key functions (<see cref="FunctionMenuListNode"/>) as a tree of <see cref="MenuListNode"/>s. <para/>
    /// 
    /// One "DAW #" node per available DAW consists of: <para/>
    /// -  Strip Master Switches: Select - Assign, Global, Misc, Fader Banks, Window<para/>
    /// -  Master Section: Keyboard Shortcuts, Function Keys, Auto Mode, Status/Group, Transport Keys, Automation Write Enable, Keypad<para/>
    /// -  PRIRORA Nested Functions: "Prev", "Next"<para/>
    /// 
    /// A "Master DAW" node holds the Master Section transport keys and the PRIRORA Nested Functions.
    /// </summary>
    internal class AssistantStreamConditionSet : FunctionCollectionConditionSet
    {
        /// <summary>
        /// Lock object for DawControlBranch. It guards the check and the build of lockHeader so
        /// that two threads reading at once cannot both run TestMethod.
        /// </summary>
        private readonly object childWindow = new object();

        /// <summary>
        /// Root of the built tree. It stays null until the first read of DawControlBranch and is
        /// not replaced afterwards, so every caller gets the same instance.
        /// </summary>
        private MenuListNode lockHeader;

        /// <summary>
        /// Does no work. The tree is built only on the first read of DawControlBranch, not at
        /// construction.
        /// </summary>
        public AssistantStreamConditionSet()
        {

        }

      
        /// <summary>
        /// Gives back the whole tree and builds it lazily. Readers that arrive while the first
        /// build is running wait on the lock and then take the cached value.
        /// </summary>
        public MenuListNode DawControlBranch
        {
            // Both the null test and the build run inside the lock. A reader therefore never sees
            // lockHeader before TestMethod has returned, even though TestMethod assigns it before
            // adding any children.
            get { lock (childWindow)
            {
                // Fast path for every read after the first. The tree is returned as is, so
                // anything a caller does to it is seen by all later callers.
                if (lockHeader != null)
                    return lockHeader;
                // TestMethod sets lockHeader itself instead of returning a node, which is why the
                // getter reads the field again on the next line.
                TestMethod();
                return lockHeader;
            } }
        }

        /// <summary>
        /// Fills lockHeader in a fixed sequence: one "DAW n" container per regular number, in the
        /// order AllRegulars yields them, then "Master DAW". For example, if AllRegulars yields 1
        /// and 2, the root's children are added as "DAW 1", "DAW 2", "Master DAW". If it yields
        /// nothing, only "Master DAW" is added.
        /// </summary>
        private void TestMethod()
        {
            // The root is assigned first so that each per-DAW node and the master node can be
            // attached to it as it is finished.
            lockHeader =  AttachStub("DAW");  // parent

            // Every item inside this loop uses UnitControlStreamReportBroadcast as its regularity
            // and the loop value as its index. These are the same regularity and number that the
            // loop was enumerated with.
            foreach (int regularAvailableRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.UnitControlStreamReportBroadcast))
            {
                    // Zone text for every item under this DAW and the label of its container. With
                    // a loop value of 3 it becomes "DAW 3", so each item records which DAW
                    // container it belongs to.
                    string n_zone = "DAW " + regularAvailableRegular;
                    // Container for one DAW. Its three groups are added to it below, and the
                    // container itself is attached to the root only at the end of the iteration.
                    var node1 = AttachStub(n_zone);
                    // The first of the three groups under each DAW node. The other two are "Master
                    // Section" and, added last by InsertQueue, "PRIRORA Nested Functions".
                    var node1_1 = AttachStub("Strip Master Switches");

                    // Eight items: Sends A to E, Pan, Mute and Flip. Each subgroup is filled
                    // completely before it is added to its parent, and subgroups are added in the
                    // same sequence as they are built.
                    var node1_1_1 = AttachStub("Select - Assign");

                    // Every item in this file shares the same fifth argument (0), sixth argument
                    // (AssignerFunctionLocation.Dante) and seventh argument (false). Only the two
                    // strings, the regularity, the index and the zone change from item to item.
                    // The first string is the display text, and the second string is a separate
                    // identifier that does not always match it.
                    node1_1_1.AddChild(
                        new FunctionMenuListNode (new SoftKeyFunctionMenuItem("Send A", "SendA", AssignerRegularity.UnitControlStreamReportBroadcast,
                            regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                    node1_1_1.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send B", "SendB", AssignerRegularity.UnitControlStreamReportBroadcast,
                            regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                    node1_1_1.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send C", "SendC", AssignerRegularity.UnitControlStreamReportBroadcast,
                            regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                    node1_1_1.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send D", "SendD", AssignerRegularity.UnitControlStreamReportBroadcast,
                            regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                    node1_1_1.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send E", "SendE", AssignerRegularity.UnitControlStreamReportBroadcast,
                            regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                    node1_1_1.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pan", "Pan", AssignerRegularity.UnitControlStreamReportBroadcast,
                            regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                    node1_1_1.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mute", "Mute", AssignerRegularity.UnitControlStreamReportBroadcast,
                            regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                    node1_1_1.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Flip", "Flip", AssignerRegularity.UnitControlStreamReportBroadcast,
                            regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                    // "Select - Assign" is the first of the five subgroups of "Strip Master
                    // Switches".
                    node1_1.AddChild(node1_1_1);

                    // Two items. The label "Suspend" used here also appears under "Status/Group",
                    // but the identifier here is "AutoSuspend" and there it is "GroupSuspend", so
                    // the two items are told apart by their second string.
                    var node1_1_1_1 = AttachStub("Global");
                    node1_1_1_1.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend" , "AutoSuspend", AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));
                    node1_1_1_1.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec/Rdy All" ,  "AllRecord", AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                    // Next come "Misc", with a single "Default" item, and "Fader Banks", with bank
                    // and channel steps in both directions.
                    node1_1.AddChild(node1_1_1_1);
                    var node1_1_1_1_1 = AttachStub("Misc");

                    node1_1_1_1_1.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Default", "Default", AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                    node1_1.AddChild(node1_1_1_1_1);
                    // Four items. Each direction pairs its Down and Up identifiers:
                    // BankDown/BankUp and ChanDown/ChanUp.
                    var node1_1_1_1_2 = AttachStub("Fader Banks");

                    node1_1_1_1_2.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem( "Bank Down",    "BankDown",   AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                    node1_1_1_1_2.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Up", "BankUp" , AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                    node1_1_1_1_2.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Down" , "ChanDown" , AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                    node1_1_1_1_2.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Up", "ChanUp" , AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                    node1_1.AddChild(node1_1_1_1_2);
                    // Five window items. Each identifier adds "Window" to a base name, except
                    // Mem-Loc, which maps to "MemWindow".
                    var node1_1_1_1_3 = AttachStub("Window");
                    node1_1_1_1_3.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Transport", "TransportWindow", AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));
                    node1_1_1_1_3.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Edit",  "EditWindow",  AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                    node1_1_1_1_3.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mix",   "MixWindow" ,   AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));
                    node1_1_1_1_3.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt" , "AltWindow" , AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));
                    node1_1_1_1_3.AddChild(
                        new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mem-Loc" , "MemWindow" , AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                    node1_1.AddChild(node1_1_1_1_3);

                    // "Strip Master Switches" is attached here, when complete, with 20 items in
                    // five subgroups.
                    node1.AddChild(node1_1);

                    // The braces below only limit the scope of the node1_2_* variables. They do
                    // not change what is built.
                    var node1_2 = AttachStub("Master Section");
                    {
                        // Six modifier items. Several labels combine two names with a slash, while
                        // each identifier is a single "Ed" name.
                        var node1_2_1 = AttachStub("Keyboard Shortcuts");
                        node1_2_1.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Undo" ,  "EdUndo" ,   AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));
                        node1_2_1.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save" , "EdSave" ,   AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));
                        node1_2_1.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Shift/Add", "EdShift",AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));
                        node1_2_1.AddChild(
                           new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Option/All" ,"EdOption", AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));
                        node1_2_1.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Ctrl/Clutch", "EdControl", AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));
                        node1_2_1.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("CMD/Alt/Fine" , "EdAlt" , AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false,  n_zone)));
                        node1_2.AddChild(node1_2_1);
                        // Only two function keys are added: F1, and F8 labelled "F8/ESC".
                        var node1_2_2 = AttachStub("Function Keys");
                        node1_2_2.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F1" , "F1" , AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));
                        node1_2_2.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F8/ESC" , "F8" , AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false,  n_zone)));

                        node1_2.AddChild(node1_2_2);
                        // Six automation mode items, from Read through Off.
                        var node1_2_3 = AttachStub("Auto Mode");

                        node1_2_3.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Read" ,  "AutoRead" ,  AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                        node1_2_3.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Latch", "AutoLatch", AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                        node1_2_3.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Trim" , "AutoTrim", AssignerRegularity.UnitControlStreamReportBroadcast,  regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                        node1_2_3.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Touch" ,"AutoTouch" , AssignerRegularity.UnitControlStreamReportBroadcast,regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false,  n_zone)));

                        node1_2_3.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Write" ,"AutoWrite" , AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));

                        node1_2_3.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Off" , "AutoOff" , AssignerRegularity.UnitControlStreamReportBroadcast,regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));
                        node1_2.AddChild(node1_2_3);
                        // Three items. This group is followed by the transport group, which
                        // JoinAddin inserts into the same parent.
                        var node1_2_4 = AttachStub("Status/Group");

                        node1_2_4.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Auto" , "AutoStatus", AssignerRegularity.UnitControlStreamReportBroadcast,regularAvailableRegular, 0, AssignerFunctionLocation.Dante,false,  n_zone)));

                        node1_2_4.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Group" ,"GroupStatus", AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante,false,  n_zone)));

                        // This item has the same label as the Global "Suspend" item. Only its
                        // identifier, "GroupSuspend", is different.
                        node1_2_4.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend" ,"GroupSuspend", AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false,  n_zone)));

                        node1_2.AddChild(node1_2_4);
                        // Because this call comes after "Status/Group" and before "Automation
                        // Write Enable", the 12 transport items sit between those two groups in
                        // this DAW's Master Section. The DAW's own regularity, index and zone go
                        // into every transport item.
                        JoinAddin(node1_2, AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular,n_zone);

                        // Six items. Each identifier starts with "AutoEnable" and names the
                        // target, for example "AutoEnableSendMute" for "AE S Mute".
                        var node1_2_5 = AttachStub("Automation Write Enable");

                        node1_2_5.AddChild(
                            new FunctionMenuListNode (new SoftKeyFunctionMenuItem("AE Plugin" ,  "AutoEnablePlugin" ,AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));
                        node1_2_5.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Vol" ,    "AutoEnableFader" , AssignerRegularity.UnitControlStreamReportBroadcast,regularAvailableRegular, 0,  AssignerFunctionLocation.Dante,false, n_zone)));
                        node1_2_5.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Vol" ,   "AutoEnableSend", AssignerRegularity.UnitControlStreamReportBroadcast,regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));
                        node1_2_5.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Pan" ,   "AutoEnablePan",   AssignerRegularity.UnitControlStreamReportBroadcast,regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));
                        node1_2_5.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Mute"   ,"AutoEnableMute",  AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false, n_zone)));
                        node1_2_5.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Mute" ,"AutoEnableSendMute",AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, 0, AssignerFunctionLocation.Dante,false,  n_zone)));

                        node1_2.AddChild(node1_2_5);

                        // Two items, plus and minus. This is the last group of the per-DAW Master
                        // Section.
                        var node1_2_6 = AttachStub("Keypad");

                        node1_2_6.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem( "+" ,  "KeypadPlus",  AssignerRegularity.UnitControlStreamReportBroadcast,  regularAvailableRegular,0 ,  AssignerFunctionLocation.Dante, false, n_zone)));
                        node1_2_6.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem( "-" ,  "KeypadMinus" , AssignerRegularity.UnitControlStreamReportBroadcast,  regularAvailableRegular, 0, AssignerFunctionLocation.Dante, false,  n_zone)));


                        node1_2.AddChild(node1_2_6);

                        // The per-DAW Master Section is complete at this point with seven groups
                        // and 37 items.
                        node1.AddChild(node1_2);

                    }

                    // Added after the other two groups, so Prev/Next comes last in each DAW
                    // container. With it, each "DAW n" container holds 59 items in all.
                    InsertQueue(node1, AssignerRegularity.UnitControlStreamReportBroadcast, regularAvailableRegular, n_zone);

                    // The DAW container is attached only once it is fully built.
                    lockHeader.AddChild(node1);
            }

            // Built once, after the loop, even when AllRegulars yields nothing. Its regularity,
            // index and zone differ from the per-DAW values.
            var node2 = AttachStub("Master DAW");
            {
                var node2_1 = AttachStub("Master Section");
                // The master "Master Section" gets only the transport group. Its items use
                // UnitChannelFaderGainControl, index 0 and zone "DAW", unlike any per-DAW item.
                JoinAddin(node2_1, AssignerRegularity.UnitChannelFaderGainControl, 0,"DAW");

                node2.AddChild(node2_1);

                // Same Prev/Next group as in each DAW, but with the master values, so "Master DAW"
                // holds 14 items in all.
                InsertQueue(node2, AssignerRegularity.UnitChannelFaderGainControl, 0, "DAW");
                lockHeader.AddChild(node2);
            }
            
        }
        /// <summary>
        /// Adds a "Transport Keys" group of 12 items to buflen. The regularity, index and zone
        /// passed in are copied into every item unchanged. It is called once per DAW with that
        /// DAW's values and once for the master section with UnitChannelFaderGainControl, 0 and
        /// "DAW".
        /// </summary>
        private void JoinAddin(MenuListNode buflen, AssignerRegularity availableRegular, int x, string n)
        {
            // A new group is made on every call. Each parent therefore owns its own transport
            // group, and no item object is shared between DAWs.
            var node1 = AttachStub("Transport Keys");
            node1.AddChild(
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz", availableRegular, x, 0, AssignerFunctionLocation.Dante, false, n)));
            node1.AddChild(
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem( "END" ,"End",   availableRegular, x, 0, AssignerFunctionLocation.Dante, false, n)));
            node1.AddChild(
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem( "On-Line" ,"Online", availableRegular, x,  0, AssignerFunctionLocation.Dante, false, n)));
            node1.AddChild(
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop"  ,"Loop",    availableRegular, x, 0, AssignerFunctionLocation.Dante, false, n)));

            node1.AddChild(
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem( "Quick Punch" , "QuickPunch",   availableRegular, x, 0, AssignerFunctionLocation.Dante, false,n)));

            node1.AddChild(
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind" , "Rw"  , availableRegular, x, 0, AssignerFunctionLocation.Dante, false,  n)));
            node1.AddChild(
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Forward", "Fw", availableRegular, x , 0, AssignerFunctionLocation.Dante, false, n)));
            node1.AddChild(
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop" , "Stop", availableRegular,x, 0,  AssignerFunctionLocation.Dante, false,  n)));
            node1.AddChild(
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play" , "Play", availableRegular,x, 0, AssignerFunctionLocation.Dante,  false, n)));
            node1.AddChild(
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec"  , "Rec",  availableRegular, x ,0, AssignerFunctionLocation.Dante, false,n)));

            node1.AddChild(
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem(  "<"   ,  "NudgeDown" ,   availableRegular, x, 0, AssignerFunctionLocation.Dante, false, n)));

            node1.AddChild(
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem(  ">"  , "NudgeUp",   availableRegular, x, 0, AssignerFunctionLocation.Dante, false, n)));

            // The group is attached last, after all 12 items, so buflen never holds a partly
            // filled transport group.
            buflen.AddChild(node1);
        }

        /// <summary>
        /// Adds a "PRIRORA Nested Functions" sub-node with Prev and Next to buflen, using the
        /// caller's regularity, index and zone. A fresh node is made on each call, just as in
        /// JoinAddin.
        /// </summary>
        private void InsertQueue( MenuListNode buflen, AssignerRegularity availableRegular, int x, string n)
        {
            // Both items carry the caller's regularity, index and zone, so a Prev or Next item
            // under "DAW 2" differs from the one under "Master DAW" only in those three values.
            var node1 = AttachStub("PRIRORA Nested Functions");
            node1.AddChild(
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Prev" , "Prev",   availableRegular, x ,0, AssignerFunctionLocation.Dante, false, n)));

            node1.AddChild(
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Next" ,  "Next", availableRegular,  x, 0, AssignerFunctionLocation.Dante, false, n)));

            // Attached as buflen's last child at the time of the call. This is why both callers
            // call it after adding their other groups.
            buflen.AddChild(node1);
        }



    }
}
