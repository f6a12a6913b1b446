/*
 * Builds and caches a tree of DAW soft-key function menus, one tree per EventMenuType value.
 * AllocateToolbar is the entry point. It looks the requested type up in a locked dictionary and,
 * on a miss, calls BuildMenu, which creates one "DAW n" subtree per socket number from
 * AssignerRegularityHelper plus a final "Master DAW" subtree. AddTransportKeys and
 * AddNestedFunctions fill in the sections that the per-socket and master subtrees share. The
 * EventDestination type gets a fuller menu than any other type, because each builder adds its
 * extra groups and items only for that value.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using System.Collections.Generic;
using static PRIRORA.ViewModel.MenuLists.MenuListsManager;

namespace ViewModel
{
    /// <summary>
    /// Menu trees are built from the labels passed to SaveClient, with leaf items wrapped as
    /// FunctionMenuListNode around SoftKeyFunctionMenuItem.
    /// </summary>
    class FunctionServiceViewOptions : XmlFileViewOptions
    {
        /// <summary>
        /// Maps each EventMenuType to its finished root node. Entries are added on first request
        /// and never removed or rebuilt, so a tree lives as long as this object.
        /// </summary>
        private readonly Dictionary<EventMenuType, MenuListNode> menuCache = new Dictionary<EventMenuType, MenuListNode>();
        /// <summary>
        /// Guards menuCache so that lookup, build and insert happen as one step across threads.
        /// </summary>
        private readonly object syncLock = new object();

        public FunctionServiceViewOptions() : base() { }

        /// <summary>
        /// Returns the root "DAW" node for nameToken, building it on first use. Every later call
        /// with the same token returns the same node instance, so any change a caller makes to that
        /// tree is seen by all other callers.
        /// </summary>
        public MenuListNode AllocateToolbar(EventMenuType nameToken)
        {
            // The build runs inside the lock, so a second thread asking for the same token waits
            // and then reuses the first result instead of building a duplicate. Builds for
            // different tokens are also serialized.
            lock (syncLock)
            {
                if (!menuCache.TryGetValue(nameToken, out var node))
                {
                    // On a miss the tree is built in full before it is stored, so the dictionary
                    // never holds a partly built tree.
                    node = BuildMenu(nameToken);
                    menuCache[nameToken] = node;
                }

                return node;
            }
        }

        /// <summary>
        /// Assembles the whole tree for nameToken. The root "DAW" gets one child per socket number
        /// in socket order, then "Master DAW" last. If AllRegulars yields nothing, the root holds
        /// only "Master DAW".
        /// </summary>
        private MenuListNode BuildMenu(EventMenuType nameToken)
        {
            var Root = SaveClient("DAW");

            // Each socket number yields a separate subtree whose items all carry that number and
            // the matching "DAW n" name.
            foreach (var socket_number in AssignerRegularityHelper.AllRegulars(AssignerRegularity.DAW))
            {
                // For socket 1 this gives "DAW 1". The same string labels the subtree and is
                // passed to every item under it as socketName.
                var socketName = "DAW " + socket_number;
                var ChildNode = SaveClient(socketName);

                // "Strip Master Switches" collects the Select - Assign, Global, optional Fader
                // Banks and Window groups, in that order.
                var StripMastersNode = SaveClient("Strip Master Switches");

                var SelectNode = SaveClient("Select - Assign");
                // Each item takes a display label and a separate function identifier, followed by
                // the regularity, the socket number, a fixed 0, the attached-track-or-console
                // location, test mode off and the socket name. Only the label and identifier
                // change between sibling items.
                SelectNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send A", "SendA", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                SelectNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send B", "SendB", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                SelectNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send C", "SendC", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                SelectNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send D", "SendD", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                SelectNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send E", "SendE", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                SelectNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pan", "Pan", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                SelectNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mute", "Mute", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                SelectNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Flip", "Flip", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));

                StripMastersNode.AddChild(SelectNode);

                // "Suspend" here maps to AutoSuspend. The "Suspend" under Status/Group maps to
                // GroupSuspend, so identical labels do not mean identical functions.
                var GlobalNode = SaveClient("Global");
                GlobalNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                GlobalNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));

                StripMastersNode.AddChild(GlobalNode);

                // Fader Banks is added only for EventDestination. Because it is added after Global
                // and before Window, the position of each branch decides the sibling order in the
                // finished menu.
                if (nameToken == EventMenuType.EventDestination)
                {
                    var FaderNode = SaveClient("Fader Banks");
                    FaderNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Down", "BankDown", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                    FaderNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Up", "BankUp", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                    FaderNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Down", "ChanDown", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                    FaderNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Up", "ChanUp", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));

                    StripMastersNode.AddChild(FaderNode);
                }

                // Window is added for every token, so it is the last group under Strip Master
                // Switches whether or not Fader Banks is present.
                var WindowNode = SaveClient("Window");
                WindowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Transport", "TransportWindow", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                WindowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Edit", "EditWindow", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                WindowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mix", "MixWindow", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                WindowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt", "AltWindow", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                WindowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mem-Loc", "MemWindow", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));

                StripMastersNode.AddChild(WindowNode);

                ChildNode.AddChild(StripMastersNode);

                // "Master Section" children in order: Keyboard Shortcuts, Function Keys
                // (EventDestination only), Status/Group, Transport Keys, Automation Write Enable,
                // Keypad (EventDestination only).
                var MasterSectionNode = SaveClient("Master Section");

                var KeyboardShortcutsNode = SaveClient("Keyboard Shortcuts");
                KeyboardShortcutsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Undo", "EdUndo", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                KeyboardShortcutsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", "EdSave", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));

                MasterSectionNode.AddChild(KeyboardShortcutsNode);

                // Function Keys goes between Keyboard Shortcuts and Status/Group. The "F8/ESC"
                // label maps to the identifier "F8".
                if (nameToken == EventMenuType.EventDestination)
                {
                    var FunctionKeysNode = SaveClient("Function Keys");
                    FunctionKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F1", "F1", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                    FunctionKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F8/ESC", "F8", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));

                    MasterSectionNode.AddChild(FunctionKeysNode);
                }

                var StatusGroupNode = SaveClient("Status/Group");
                StatusGroupNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "GroupSuspend", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));

                MasterSectionNode.AddChild(StatusGroupNode);

                // Transport Keys goes under this socket's Master Section with DAW regularity. The
                // Master DAW subtree below builds its own copy with different arguments.
                AddTransportKeys(nameToken, MasterSectionNode, AssignerRegularity.DAW, socket_number, socketName);

                // The six automation write-enable items are added for every token value.
                var AutomationWriteNode = SaveClient("Automation Write Enable");
                AutomationWriteNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Plugin", "AutoEnablePlugin", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                AutomationWriteNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Vol", "AutoEnableFader", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                AutomationWriteNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Vol", "AutoEnableSend", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                AutomationWriteNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Pan", "AutoEnablePan", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                AutomationWriteNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Mute", "AutoEnableMute", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                AutomationWriteNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Mute", "AutoEnableSendMute", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));

                MasterSectionNode.AddChild(AutomationWriteNode);

                // Keypad is the last Master Section group and appears only for EventDestination.
                if (nameToken == EventMenuType.EventDestination)
                {
                    var KeyPadNode = SaveClient("Keypad");
                    KeyPadNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("+", "KeypadPlus", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                    KeyPadNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("-", "KeypadMinus", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));

                    MasterSectionNode.AddChild(KeyPadNode);
                }

                ChildNode.AddChild(MasterSectionNode);

                // Misc (foot switch functions) hangs directly under "DAW n" rather than under
                // Master Section, after Master Section, and only for EventDestination.
                if (nameToken == EventMenuType.EventDestination)
                {
                    var MiscNode = SaveClient("Misc");
                    MiscNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Stop/Play", "FootStopPlay", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                    MiscNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Record", "FootRec", AssignerRegularity.DAW, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));

                    ChildNode.AddChild(MiscNode);
                }

                // For tokens other than EventDestination this call adds nothing, so "DAW n" then
                // ends with Master Section.
                AddNestedFunctions(nameToken, ChildNode, AssignerRegularity.DAW, socket_number, socketName);

                // The finished socket subtree is attached only after all its groups are in place.
                Root.AddChild(ChildNode);
            }

            // The braces below only scope the local MasterSectionNode, so it does not clash with
            // the per-socket variable of the same name.
            var MasterDawNode = SaveClient("Master DAW");
            {
                var MasterSectionNode = SaveClient("Master Section");
                // Master DAW uses DAW_MASTER regularity, socket number 0 and the socket name "DAW"
                // instead of a numbered socket. Its Master Section holds only Transport Keys.
                AddTransportKeys(nameToken, MasterSectionNode, AssignerRegularity.DAW_MASTER, 0, "DAW");
                MasterDawNode.AddChild(MasterSectionNode);

                // Nested functions attach directly under Master DAW, again only for
                // EventDestination.
                AddNestedFunctions(nameToken, MasterDawNode, AssignerRegularity.DAW_MASTER, 0, "DAW");

                Root.AddChild(MasterDawNode);
            }

            return Root;
        }

        /// <summary>
        /// Adds a "Transport Keys" group to parentNode, with every item tagged with the given
        /// regularity, socket number and name. For EventDestination the group holds 12 items in the
        /// order RTZ, END, On-Line, Loop, Quick Punch, Rewind, Fast Forward, Stop, Play, Rec, &lt;,
        /// &gt;. For any other token it holds only the middle 8.
        /// </summary>
        private void AddTransportKeys(EventMenuType nameToken, MenuListNode parentNode, AssignerRegularity regularity, int socket_number, string socketName)
        {
            var TransportKeysNode = SaveClient("Transport Keys");
            // RTZ and END are added before the common keys so that they lead the list.
            if (nameToken == EventMenuType.EventDestination)
            {
                TransportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz", regularity, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                TransportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("END", "End", regularity, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
            }

            TransportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("On-Line", "Online", regularity, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
            TransportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop", "Loop", regularity, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
            TransportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Quick Punch", "QuickPunch", regularity, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
            TransportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind", "Rw", regularity, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
            TransportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Forward", "Fw", regularity, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
            TransportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop", "Stop", regularity, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
            TransportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play", "Play", regularity, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
            TransportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec", "Rec", regularity, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));

            // The nudge keys are added after Rec so that they close the list.
            if (nameToken == EventMenuType.EventDestination)
            {
                TransportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("<", "NudgeDown", regularity, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                TransportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(">", "NudgeUp", regularity, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
            }

            // The group is attached even when it holds only the common keys, so every caller's
            // parent always gets a Transport Keys child.
            parentNode.AddChild(TransportKeysNode);
        }

        /// <summary>
        /// Adds the "PRIRORA Nested Functions" group with Prev, Next and Goto Marker 1 under
        /// parentNode, using the caller's regularity, socket number and name.
        /// </summary>
        private void AddNestedFunctions(EventMenuType nameToken, MenuListNode parentNode, AssignerRegularity regularity, int socket_number, string socketName)
        {
            // For any token other than EventDestination the method returns without adding a node,
            // so parentNode gets no empty group.
            if (nameToken == EventMenuType.EventDestination)
            {
                var NestedFunctionsNode = SaveClient("PRIRORA Nested Functions");
                NestedFunctionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Prev", "Prev", regularity, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                NestedFunctionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Next", "Next", regularity, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));
                NestedFunctionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Goto Marker 1", "GotoMarker1", regularity, socket_number, 0, AssignerFunctionLocation.AttachedTrackOrConsole, privateTestMode: false, socketName)));

                parentNode.AddChild(NestedFunctionsNode);
            }
        }
    }
}
