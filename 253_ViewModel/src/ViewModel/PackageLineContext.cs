/*
 * Builds and caches DAW control menu trees, one per event menu type. TestAssistant is the entry
 * point: under a lock it returns a cached tree or calls BuildMenu, so each type is built once.
 * BuildMenu creates one "DAW n" node per DawRegular1 regular, then a trailing "Master DAW" node,
 * and fills them with soft-key function items. AddTransportKeys and AddNestedFunctions supply
 * sections that both node kinds share. Trees for EventDestination get extra sections and keys that
 * other menu types lack.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using System.Collections.Generic;
using static PRIRORA.NetworkTypes.AssignerFunctionLocation;
using static PRIRORA.ViewModel.MenuLists.MenuListsManager;
using static PRIRORA.UIFramework.TextFile;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    class PackageLineContext : ConditionServiceLineContext
    {
        /// <summary>
        /// Makes the look-up, build and store sequence in TestAssistant atomic across threads.
        /// </summary>
        private readonly object menuLock = new object();

        /// <summary>
        /// Holds one built tree per menu type. Nothing in this class removes or replaces entries,
        /// so each type is built at most once per instance.
        /// </summary>
        private readonly Dictionary<EventMenuType, MenuListNode> menuCache = new Dictionary<EventMenuType, MenuListNode>();

        public PackageLineContext()
        {
        }

        /// <summary>
        /// Returns the same node instance on every call for a given menuType. Callers therefore
        /// share the tree, and a change made by one caller is seen by all later callers.
        /// </summary>
        public MenuListNode TestAssistant(EventMenuType menuType)
        {
            lock (menuLock)
            {
                if (!menuCache.TryGetValue(menuType, out MenuListNode value))
                {
                    // BuildMenu runs while the lock is held, so concurrent callers for any menu
                    // type wait for it to finish. If it throws, nothing is stored and the next
                    // call builds again.
                    value = BuildMenu(menuType);
                    menuCache[menuType] = value;
                }

                return value;
            }
        }

        /// <summary>
        /// Builds a fresh tree whose root "DAW" holds one node per DawRegular1 regular, in the
        /// order AllRegulars yields them, followed by "Master DAW". Every function item gets the
        /// same StripAutomator, 0 and false arguments. Items differ only in display text, function
        /// name, regularity, index and label.
        /// </summary>
        private MenuListNode BuildMenu(EventMenuType menuType)
        {
            var item2 = RegisterTextFile("DAW");
            // If AllRegulars yields nothing, the root holds only the Master DAW node.
            foreach (var ldxNo in AssignerRegularityHelper.AllRegulars(AssignerRegularity.DawRegular1))
            {
                // Every item under this node gets this label, which includes the DAW index; for
                // example, ldxNo 2 gives "DAW 2".
                string dawString = $"DAW {ldxNo}";
                var dawNode = (MenuListNode)RegisterTextFile(dawString);

                // Strip Master Switches holds Select - Assign, then Global, then Fader Banks
                // (EventDestination only), then Window, in that order.
                var mixDawNode = RegisterTextFile("Strip Master Switches");
                var assignAssignNode = RegisterTextFile("Select - Assign");

                // Each item here passes DawRegular1 and this iteration's ldxNo, so a function name
                // such as "SendA" is bound to this DAW's index.
                assignAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send A", "SendA", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                assignAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send B", "SendB", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                assignAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send C", "SendC", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                assignAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send D", "SendD", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                assignAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send E", "SendE", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                assignAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pan", "Pan", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                assignAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mute", "Mute", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                assignAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Flip", "Flip", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                mixDawNode.AddChild(assignAssignNode);

                var globalAssignNode = RegisterTextFile("Global");

                globalAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                globalAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                mixDawNode.AddChild(globalAssignNode);

                // Fader Banks is added only for EventDestination. For other menu types Window
                // directly follows Global.
                if (menuType == EventMenuType.EventDestination)
                {
                    var faderBanksAssignNode = RegisterTextFile("Fader Banks");
                    faderBanksAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Down", "BankDown", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                    faderBanksAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Up", "BankUp", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                    faderBanksAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Down", "ChanDown", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                    faderBanksAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Up", "ChanUp", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                    mixDawNode.AddChild(faderBanksAssignNode);
                }

                var assignWindowNode = RegisterTextFile("Window");


                assignWindowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Transport", "TransportWindow", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                assignWindowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Edit", "EditWindow", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                assignWindowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mix", "MixWindow", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                assignWindowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt", "AltWindow", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                assignWindowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mem-Loc", "MemWindow", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                mixDawNode.AddChild(assignWindowNode);

                dawNode.AddChild(mixDawNode);

                // Master Section order: Keyboard Shortcuts, Function Keys (EventDestination only),
                // Status/Group, Transport Keys, Automation Write Enable, Keypad (EventDestination
                // only).
                var masterSectionNode = RegisterTextFile("Master Section");

                var shortKeyAssignNode = RegisterTextFile("Keyboard Shortcuts");


                shortKeyAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Undo", "EdUndo", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                shortKeyAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", "EdSave", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                masterSectionNode.AddChild(shortKeyAssignNode);

                if (menuType == EventMenuType.EventDestination)
                {
                    var functionKeyAssignNode = RegisterTextFile("Function Keys");
                    functionKeyAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F1", "F1", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                    functionKeyAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F8/ESC", "F8", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                    masterSectionNode.AddChild(functionKeyAssignNode);
                }

                var statusGroupNode = RegisterTextFile("Status/Group");

                statusGroupNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "GroupSuspend", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                masterSectionNode.AddChild(statusGroupNode);

                // These transport keys use DawRegular1 and ldxNo with this DAW's label, the same
                // binding as the items built inline.
                AddTransportKeys(menuType, masterSectionNode, AssignerRegularity.DawRegular1, ldxNo, dawString);

                var automationWriteEnableNode = RegisterTextFile("Automation Write Enable");
                automationWriteEnableNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Plugin", "AutoEnablePlugin", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                automationWriteEnableNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Vol", "AutoEnableFader", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                automationWriteEnableNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Vol", "AutoEnableSend", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                automationWriteEnableNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Pan", "AutoEnablePan", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                automationWriteEnableNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Mute", "AutoEnableMute", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                automationWriteEnableNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Mute", "AutoEnableSendMute", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                masterSectionNode.AddChild(automationWriteEnableNode);

                if (menuType == EventMenuType.EventDestination)
                {
                    var keyPadNode = RegisterTextFile("Keypad");
                    keyPadNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("+", "KeypadPlus", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                    keyPadNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("-", "KeypadMinus", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                    masterSectionNode.AddChild(keyPadNode);
                }

                dawNode.AddChild(masterSectionNode);

                // Misc is added after Master Section and before the nested functions, and only for
                // EventDestination.
                if (menuType == EventMenuType.EventDestination)
                {
                    var miscellaneousNode = RegisterTextFile("Misc");

                    miscellaneousNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Stop/Play", "FootStopPlay", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                    miscellaneousNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Record", "FootRec", AssignerRegularity.DawRegular1, ldxNo, 0, StripAutomator, false, dawString)));
                    dawNode.AddChild(miscellaneousNode);
                }

                // For EventDestination this adds PRIRORA Nested Functions as the last child of
                // this DAW node. For other menu types the call adds nothing.
                AddNestedFunctions(menuType, dawNode, AssignerRegularity.DawRegular1, ldxNo, dawString);

                item2.AddChild(dawNode);
            }

            // Master DAW is built once, after the loop, so it is always the last child of the
            // root.
            var item3 = RegisterTextFile("Master DAW");
            {
                var masterSectionNode = RegisterTextFile("Master Section");
                // The master entries use regularity MasterSection with index 0 and the plain label
                // "DAW" rather than a DawRegular1 index and a numbered label.
                AddTransportKeys(menuType, masterSectionNode, AssignerRegularity.MasterSection, 0, "DAW");



                item3.AddChild(masterSectionNode);
                // Master DAW holds only Master Section with its Transport Keys, plus nested
                // functions for EventDestination. It gets no Strip Master Switches, Keyboard
                // Shortcuts, Status/Group or Automation Write Enable.
                AddNestedFunctions(menuType, item3, AssignerRegularity.MasterSection, 0, "DAW");

                item2.AddChild(item3);
                return item2;
            }
        }

        /// <summary>
        /// Appends a Transport Keys node as the last child of parentNode. For EventDestination it
        /// holds 12 items: RTZ and END, the eight common keys, then &lt; and &gt;. For any other
        /// menu type it holds only the eight common keys, On-Line through Rec.
        /// </summary>
        private void AddTransportKeys(EventMenuType menuType, MenuListNode parentNode, AssignerRegularity regularity, int regularIndex, string label)
        {
            var transportKeysNode = RegisterTextFile("Transport Keys");

            // RTZ and END are added before the common keys so they come first in the list.
            if (menuType == EventMenuType.EventDestination)
            {
                transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz", regularity, regularIndex, 0, StripAutomator, false, label)));
                transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("END", "End", regularity, regularIndex, 0, StripAutomator, false, label)));
            }

            transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("On-Line", "Online", regularity, regularIndex, 0, StripAutomator, false, label)));
            transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop", "Loop", regularity, regularIndex, 0, StripAutomator, false, label)));
            transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Quick Punch", "QuickPunch", regularity, regularIndex, 0, StripAutomator, false, label)));
            transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind", "Rw", regularity, regularIndex, 0, StripAutomator, false, label)));
            transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Forward", "Fw", regularity, regularIndex, 0, StripAutomator, false, label)));
            transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop", "Stop", regularity, regularIndex, 0, StripAutomator, false, label)));
            transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play", "Play", regularity, regularIndex, 0, StripAutomator, false, label)));
            transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec", "Rec", regularity, regularIndex, 0, StripAutomator, false, label)));
            // The nudge keys are added last, after Rec.
            if (menuType == EventMenuType.EventDestination)
            {
                transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("<", "NudgeDown", regularity, regularIndex, 0, StripAutomator, false, label)));
                transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(">", "NudgeUp", regularity, regularIndex, 0, StripAutomator, false, label)));
            }

            parentNode.AddChild(transportKeysNode);
        }

        /// <summary>
        /// Appends a PRIRORA Nested Functions node with Prev, Next and Goto Marker 1 to parentNode,
        /// but only for EventDestination. For other menu types RegisterTextFile is not called and
        /// parentNode is left unchanged.
        /// </summary>
        private void AddNestedFunctions(EventMenuType menuType, MenuListNode parentNode, AssignerRegularity regularity, int regularIndex, string label)
        {
            if (menuType == EventMenuType.EventDestination)
            {
                var nestedFunctionsNode = RegisterTextFile("PRIRORA Nested Functions");
                nestedFunctionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Prev", "Prev", regularity, regularIndex, 0, StripAutomator, false, label)));
                nestedFunctionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Next", "Next", regularity, regularIndex, 0, StripAutomator, false, label)));
                nestedFunctionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Goto Marker 1", "GotoMarker1", regularity, regularIndex, 0, StripAutomator, false, label)));
                parentNode.AddChild(nestedFunctionsNode);
            }
        }
    }
}
