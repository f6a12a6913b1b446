/*
 * Builds and caches one tree of menu nodes per event menu type, listing soft-key functions for
 * each numbered DAW and for a master DAW. DetachVector is the entry point. Under a lock it looks
 * up the requested type in a dictionary and, only on the first request for that type, builds the
 * tree with GenerateDirectory and stores it. GenerateDirectory builds most per-DAW groups itself
 * and hands the Transport Keys group to ListIcon and the nested-functions group to CopyRegistry,
 * reusing both for the master DAW branch. Every conditional adds nodes only when the type is
 * EventDestination, so that tree holds everything any other type's tree holds, plus more.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using MenuListsManager = PRIRORA.ViewModel.MenuLists.MenuListsManager;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

namespace ViewModel
{
    /// <summary>
    /// Trees are built lazily, one per EventMenuType, and then shared: later calls for the same
    /// type return the same node instance, so any change a caller makes to a returned tree is seen
    /// by every later caller of that type.
    /// </summary>
    internal class PartitionSiteReferenceToken : ConditionEditorReferenceToken
    {

        /// <summary>
        /// Maps a menu type to its finished root node. It is written only inside the lock on
        /// idCollection, and an entry is added only after a failed lookup, so once a type is cached
        /// its tree is never replaced.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> uriList = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
        /// <summary>
        /// Lock object for uriList. Dictionary does not support concurrent writers, so the lookup
        /// and the insert must run under the same lock.
        /// </summary>
        private readonly object idCollection = new object();



        /// <summary>
        /// Does no work; no tree is built here, only on the first DetachVector call for each menu
        /// type.
        /// </summary>
        public PartitionSiteReferenceToken() { }



        /// <summary>
        /// Returns the root node for the given type, building it at most once per type. The whole
        /// check, build and store sequence runs under one lock, so two threads asking for the same
        /// uncached type cannot both build; the second waits and then finds the first one's result.
        /// The build runs while the lock is held, so a first request for one type also blocks
        /// requests for types that are already cached until building finishes.
        /// </summary>
        public MenuListNode DetachVector(MenuListsManager.EventMenuType outputCollection)
        {
            lock (idCollection)
            {
                if (!uriList.TryGetValue(outputCollection, out var endOfPlayback))
                {
                    // Cache miss: build the full tree now. If GenerateDirectory throws, nothing is
                    // stored and the next call for this type tries again.
                    endOfPlayback = GenerateDirectory(outputCollection);
                    uriList[outputCollection] = endOfPlayback;
                }
                return (endOfPlayback);
            }
        }



        #region Build Tree data



        /// <summary>
        /// Builds the whole tree for one menu type. The root "DAW" gets one child per number
        /// yielded by AllRegulars(AlphaChannelLink), then a final "Master DAW" child. For example,
        /// if the numbers are 1 and 2, the children are added as "DAW 1", "DAW 2", "Master DAW". If
        /// no numbers are yielded, the root holds only "Master DAW".
        /// </summary>
        private MenuListNode GenerateDirectory(MenuListsManager.EventMenuType outputCollection)
        {
            MenuListNode finishTime = SaveIcon("DAW");
            foreach (int num in AssignerRegularityHelper.AllRegulars(AssignerRegularity.AlphaChannelLink))
            {
                // This label names the per-DAW node and is also passed as a text argument to every
                // item under it. Every item under "DAW 3" therefore carries num 3 and the text
                // "DAW 3".
                string message = "DAW " + num;
                MenuListNode collection = SaveIcon(message);

                // Strip Master Switches collects Select - Assign (8 items), Global (2), Fader
                // Banks (4, EventDestination only) and Window (5), in that order.
                MenuListNode masterSwitchNode = SaveIcon("Strip Master Switches");
                MenuListNode selectAssignNode = SaveIcon("Select - Assign");
                // Every item built in this loop passes AlphaChannelLink, the current num, 0,
                // MemoryLocationSoftKeyTable, false, the DAW label and two nulls; only the first
                // two strings differ from one item to the next.
                selectAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send A", "SendA", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                selectAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send B", "SendB", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                selectAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send C", "SendC", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                selectAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send D", "SendD", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                selectAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send E", "SendE", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                selectAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pan", "Pan", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                selectAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mute", "Mute", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                selectAssignNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Flip", "Flip", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                masterSwitchNode.AddChild(selectAssignNode);


                MenuListNode globalNode = SaveIcon("Global");
                globalNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                globalNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                masterSwitchNode.AddChild(globalNode);

                // Fader Banks exists only in the EventDestination tree. For other types, Strip
                // Master Switches holds three groups instead of four, and Window directly follows
                // Global.
                if (outputCollection == MenuListsManager.EventMenuType.EventDestination)
                {
                    MenuListNode faderBanksNode = SaveIcon("Fader Banks");
                    faderBanksNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Down", "BankDown", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                    faderBanksNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Up", "BankUp", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                    faderBanksNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Down", "ChanDown", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                    faderBanksNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Up", "ChanUp", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                    masterSwitchNode.AddChild(faderBanksNode);
                }

                MenuListNode windowNode = SaveIcon("Window");
                windowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Transport", "TransportWindow", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                windowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Edit", "EditWindow", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                windowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mix", "MixWindow", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                windowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt", "AltWindow", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                windowNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mem-Loc", "MemWindow", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                masterSwitchNode.AddChild(windowNode);


                // Strip Master Switches is attached only after all its groups are filled, and
                // before Master Section, so it is the DAW node's first child.
                collection.AddChild(masterSwitchNode);

                // Each DAW's Master Section receives, in call order: Keyboard Shortcuts, Function
                // Keys (EventDestination only), Status/Group, Transport Keys, Automation Write
                // Enable and Keypad (EventDestination only).
                MenuListNode masterSection = SaveIcon("Master Section");


                MenuListNode keyboardNode = SaveIcon("Keyboard Shortcuts");
                keyboardNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Undo", "EdUndo", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                keyboardNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", "EdSave", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                masterSection.AddChild(keyboardNode);

                // F1 and F8/ESC are offered only in the EventDestination tree.
                if (outputCollection == MenuListsManager.EventMenuType.EventDestination)
                {
                    MenuListNode functionNode = SaveIcon("Function Keys");
                    functionNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F1", "F1", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                    functionNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F8/ESC", "F8", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                    masterSection.AddChild(functionNode);
                }

                MenuListNode statusGroup = SaveIcon("Status/Group");
                statusGroup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "GroupSuspend", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                masterSection.AddChild(statusGroup);

                // Transport Keys comes from ListIcon with this DAW's number and label, the same
                // builder the Master DAW branch calls with Master and 0. Because of where it is
                // called, it lands between Status/Group and Automation Write Enable. It holds 12
                // items for EventDestination and 8 otherwise.
                ListIcon(outputCollection, masterSection, AssignerRegularity.AlphaChannelLink, num, message);

                // Six items, the same for every menu type.
                MenuListNode automationEnable = SaveIcon("Automation Write Enable");
                automationEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Plugin", "AutoEnablePlugin", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                automationEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Vol", "AutoEnableFader", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                automationEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Vol", "AutoEnableSend", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                automationEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Pan", "AutoEnablePan", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                automationEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Mute", "AutoEnableMute", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                automationEnable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Mute", "AutoEnableSendMute", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                masterSection.AddChild(automationEnable);


                // Keypad is the last group added to Master Section, and only for EventDestination.
                if (outputCollection == MenuListsManager.EventMenuType.EventDestination)
                {
                    MenuListNode keypadNode = SaveIcon("Keypad");
                    keypadNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("+", "KeypadPlus", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                    keypadNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("-", "KeypadMinus", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                    masterSection.AddChild(keypadNode);
                }
                // Master Section is attached after Strip Master Switches, making it the DAW node's
                // second child.
                collection.AddChild(masterSection);

                // Misc sits directly under the DAW node, after Master Section, not inside it.
                if (outputCollection == MenuListsManager.EventMenuType.EventDestination)
                {
                    MenuListNode miscellaneousNode = SaveIcon("Misc");
                    miscellaneousNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Stop/Play", "FootStopPlay", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                    miscellaneousNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Record", "FootRec", AssignerRegularity.AlphaChannelLink, num, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, message, null, null)));
                    collection.AddChild(miscellaneousNode);
                }

                // The nested functions are appended last. For EventDestination, the DAW node's
                // children are therefore Strip Master Switches, Master Section, Misc and PRIRORA
                // Nested Functions. Other types get only the first two.
                CopyRegistry(outputCollection, collection, AssignerRegularity.AlphaChannelLink, num, message);
                // Each DAW node is attached to the root only after it is complete, so the root's
                // children follow the order of the numbers from AllRegulars.
                finishTime.AddChild(collection);
            }


            // The Master DAW branch holds only Transport Keys (inside its own Master Section) and
            // the nested functions. It uses Master, 0 and "DAW" in place of a DAW number and
            // label, and none of the other per-DAW groups appear in it.
            MenuListNode masterDawNode = SaveIcon("Master DAW");

            MenuListNode masterSectionNode = SaveIcon("Master Section");
            ListIcon(outputCollection, masterSectionNode, AssignerRegularity.Master, 0, "DAW");
            masterDawNode.AddChild(masterSectionNode);
            // CopyRegistry adds to masterDawNode itself, so the nested functions become a sibling
            // of Master Section, as they are in each per-DAW branch.
            CopyRegistry(outputCollection, masterDawNode, AssignerRegularity.Master, 0, "DAW");
            finishTime.AddChild(masterDawNode);
            return (finishTime);
        }

        /// <summary>
        /// Adds one "Transport Keys" group to childWrapper. previousLine, logCollection and
        /// cancelDisposed go unchanged into every item, which is how one list serves both a
        /// numbered DAW and the master. With EventDestination the items are RTZ, END, the eight
        /// common keys from On-Line to Rec, then &lt; and &gt;, 12 in total. Any other type gets
        /// just the eight common keys.
        /// </summary>
        private void ListIcon(MenuListsManager.EventMenuType outputCollection, MenuListNode childWrapper, AssignerRegularity previousLine, int logCollection, string cancelDisposed)
        {
            MenuListNode transportKeysNode = SaveIcon("Transport Keys");
            // RTZ and END are added before the common keys, so in the EventDestination tree they
            // lead the list.
            if (outputCollection == MenuListsManager.EventMenuType.EventDestination)
            {
                transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz", previousLine, logCollection, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, cancelDisposed, null, null)));
                transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("END", "End", previousLine, logCollection, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, cancelDisposed, null, null)));
            }
            transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("On-Line", "Online", previousLine, logCollection, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, cancelDisposed, null, null)));
            transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop", "Loop", previousLine, logCollection, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, cancelDisposed, null, null)));
            transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Quick Punch", "QuickPunch", previousLine, logCollection, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, cancelDisposed, null, null)));
            transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind", "Rw", previousLine, logCollection, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, cancelDisposed, null, null)));
            transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Forward", "Fw", previousLine, logCollection, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, cancelDisposed, null, null)));
            transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop", "Stop", previousLine, logCollection, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, cancelDisposed, null, null)));
            transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play", "Play", previousLine, logCollection, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, cancelDisposed, null, null)));
            transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec", "Rec", previousLine, logCollection, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, cancelDisposed, null, null)));
            // The nudge keys are added after Rec, so they close the EventDestination list.
            if (outputCollection == MenuListsManager.EventMenuType.EventDestination)
            {
                transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("<", "NudgeDown", previousLine, logCollection, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, cancelDisposed, null, null)));
                transportKeysNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(">", "NudgeUp", previousLine, logCollection, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, cancelDisposed, null, null)));
            }
            // The group is attached only after it is filled, following whatever children
            // childWrapper already has.
            childWrapper.AddChild(transportKeysNode);
        }

        /// <summary>
        /// Appends "PRIRORA Nested Functions" to childWrapper only for event destinations. For any
        /// other menu type childWrapper is left unchanged.
        /// </summary>
        private void CopyRegistry(MenuListsManager.EventMenuType outputCollection, MenuListNode childWrapper, AssignerRegularity previousLine, int logCollection, string cancelDisposed)
        {
            // For EventDestination the group holds three items: Prev, Next and Goto Marker 1. They
            // are built with the caller's regularity, number and text, so a per-DAW call yields
            // items tied to that DAW, and the master call yields items with Master, 0 and "DAW".
            if (outputCollection == MenuListsManager.EventMenuType.EventDestination)
            {
                MenuListNode masterWrapper = SaveIcon("PRIRORA Nested Functions");
                masterWrapper.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Prev", "Prev", previousLine, logCollection, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, cancelDisposed, null, null)));
                masterWrapper.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Next", "Next", previousLine, logCollection, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, cancelDisposed, null, null)));
                masterWrapper.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Goto Marker 1", "GotoMarker1", previousLine, logCollection, 0, AssignerFunctionLocation.MemoryLocationSoftKeyTable, false, cancelDisposed, null, null)));
                childWrapper.AddChild(masterWrapper);
            }
        }

        #endregion
    }
}
