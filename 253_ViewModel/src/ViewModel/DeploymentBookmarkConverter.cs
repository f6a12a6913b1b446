/*
 * Builds and caches, for each EventMenuType value, a tree of menu nodes that lists the soft-key
 * functions that can be assigned to each DAW index and to one master DAW entry. BatchBuildXmlFile
 * is the entry point. Under a lock it returns a cached tree, or it calls GetNavs to build one and
 * stores it. GetNavs walks every index that AllRegulars yields for DawAssignOut and builds a "DAW
 * n" subtree of groups and function items for each. It finishes with a "Master DAW" subtree.
 * AddComponent adds the transport group and SaveEditor adds the nested-functions group, and both
 * are used for both kinds of subtree. Several groups and items are added only when the menu type
 * is EventDestination, so trees built for other types are smaller.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIConfig;
using PRIRORA.UIConfig.ImportExport;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.ViewModel.MenuLists.MenuListsManager;

namespace ViewModel
{
    /// <summary>
    /// Every group node here comes from the inherited PublishAssembly, called with the group's name
    /// string; function items are wrapped in FunctionMenuListNode before being added to a group.
    /// </summary>
    internal class DeploymentBookmarkConverter : ContextFactoryBookmarkConverter
    {
        /// <summary>
        /// Caches one tree per menu type. Within this class an entry is built at most once and is
        /// never removed or rebuilt. Every caller asking for the same type gets the same node
        /// instance, so a change one caller makes to it is seen by all others.
        /// </summary>
        private readonly Dictionary<EventMenuType, MenuListNode> queryHeader = new Dictionary<EventMenuType, MenuListNode>();
        /// <summary>
        /// Private lock object, used only by BatchBuildXmlFile to serialize lookups and builds.
        /// </summary>
        private readonly object userDataSet = new object();

        public DeploymentBookmarkConverter()
        {
        }

        /// <summary>
        /// Returns the tree for parentUri and builds it on the first request for that value. The
        /// lookup and the build both run inside the lock. A thread asking for any menu type waits
        /// while another thread's build is running, and two simultaneous first requests for the
        /// same type cannot both build.
        /// </summary>
        public MenuListNode BatchBuildXmlFile(EventMenuType parentUri)
        {
                lock (userDataSet)
                {
                    MenuListNode menu;
                    if (!this.queryHeader.TryGetValue(parentUri, out menu))
                    {
                        menu = GetNavs(parentUri);
                        // Stored only after GetNavs returns. If the build throws, no entry is left
                        // behind and the next call tries again.
                        queryHeader[parentUri] = menu;
                    }

                    return menu;
                }
        }

        /// <summary>
        /// Builds the whole tree for one menu type. The root holds one "DAW n" subtree per DAW
        /// index, followed by a single "Master DAW" subtree. Each DAW subtree holds Strip Master
        /// Switches, Master Section, and, for EventDestination only, Misc and PRIRORA Nested
        /// Functions.
        /// </summary>
        private MenuListNode GetNavs(EventMenuType parentUri)
        {
            // Root of the returned tree. If AllRegulars yields no indices, this root ends up
            // holding only "Master DAW".
            var daws = PublishAssembly("DAW");

            // Each yielded int is a DAW index. It is passed as the index argument of every item in
            // this iteration and is also used to form the instance name.
            foreach (int daw in PRIRORA.NetworkTypes.AssignerRegularityHelper.AllRegulars(PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut))
            {

                // For daw = 2 this gives "DAW 2". string.Concat(object, object) turns the int into
                // text with its ToString.
                string dawInstance = string.Concat("DAW ", daw);

                var dawNav = PublishAssembly(dawInstance);

                // Requested inside the loop, so this call is made once per DAW index.
                var masterDaw = PublishAssembly("Strip Master Switches");

                var sendsOnFader = PublishAssembly("Select - Assign");

                // Every item in this method follows the same argument shape: two strings, then
                // DawAssignOut, the current daw, 0, AssignerFunctionLocation.None, false,
                // dawInstance, null, null. Only the two leading strings vary, for example "Send A"
                // and "SendA". Select - Assign receives eight items: Send A to E, Pan, Mute and
                // Flip.
                sendsOnFader.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send A", "SendA", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                sendsOnFader.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send B", "SendB", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                sendsOnFader.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send C", "SendC", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                sendsOnFader.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send D", "SendD", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                sendsOnFader.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send E", "SendE", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                sendsOnFader.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pan", "Pan", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                sendsOnFader.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mute", "Mute", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                sendsOnFader.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Flip", "Flip", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));

                // Select - Assign sits one level down, under Strip Master Switches, and not
                // directly under the DAW node.
                masterDaw.AddChild(sendsOnFader);

                var globalMenu = PublishAssembly("Global");
                // The first string "Suspend" also appears later under Status/Group, with
                // "GroupSuspend" as its second string. The two items are told apart only by their
                // second strings, so keep those distinct when adding items.
                globalMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                globalMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));

                masterDaw.AddChild(globalMenu);

                // For any type other than EventDestination, Fader Banks is never requested or
                // added, so no empty group is left behind. Strip Master Switches then holds three
                // groups instead of four: Select - Assign, Global and Window.
                if (parentUri == EventMenuType.EventDestination)
                {
                    var faderBanks = PublishAssembly("Fader Banks");

                    faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Down", "BankDown", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                    faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Up", "BankUp", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                    faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Down", "ChanDown", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                    faderBanks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Up", "ChanUp", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));

                    masterDaw.AddChild(faderBanks);
                }

                var windows = PublishAssembly("Window");

                windows.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Transport", "TransportWindow", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                windows.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Edit", "EditWindow", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                windows.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mix", "MixWindow", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                windows.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt", "AltWindow", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                windows.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mem-Loc", "MemWindow", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));

                masterDaw.AddChild(windows);

                // Strip Master Switches is attached to the DAW node only after all its groups have
                // been filled.
                dawNav.AddChild(masterDaw);

                #region Master Section

                #region Master Section

                // Per-DAW Master Section children are added in this sequence: Keyboard Shortcuts,
                // Function Keys, Status/Group, Transport Keys, Automation Write Enable, Keypad.
                // Function Keys and Keypad are added for EventDestination only. Moving the
                // AddComponent call moves where Transport Keys lands in this sequence.
                var masterSection = PublishAssembly("Master Section");

                var keyShortcuts = PublishAssembly("Keyboard Shortcuts");
                keyShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Undo", "EdUndo", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                keyShortcuts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", "EdSave", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));

                masterSection.AddChild(keyShortcuts);

                if (parentUri == EventMenuType.EventDestination)
                {
                    var functionKeys = PublishAssembly("Function Keys");
                    functionKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F1", "F1", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                    // The first string is "F8/ESC" while the second is just "F8"; the two strings
                    // are not always the same text.
                    functionKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F8/ESC", "F8", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));

                    masterSection.AddChild(functionKeys);
                }


                var statusGroupList = PublishAssembly("Status/Group");
                statusGroupList.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "GroupSuspend", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                masterSection.AddChild(statusGroupList);

                // Passes DawAssignOut, the current daw and dawInstance, so the transport items
                // target the same DAW index as the other items in this subtree.
                AddComponent(parentUri, masterSection, PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, dawInstance);

                var automationSoftKeys = PublishAssembly("Automation Write Enable");
                // Six write-enable items, added for every menu type.
                automationSoftKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Plugin", "AutoEnablePlugin", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                automationSoftKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Vol", "AutoEnableFader", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                automationSoftKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Vol", "AutoEnableSend", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                automationSoftKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Pan", "AutoEnablePan", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                automationSoftKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Mute", "AutoEnableMute", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                automationSoftKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Mute", "AutoEnableSendMute", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));

                masterSection.AddChild(automationSoftKeys);

                if (parentUri == EventMenuType.EventDestination)
                {
                    var keypad = PublishAssembly("Keypad");
                    keypad.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("+", "KeypadPlus", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                    keypad.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("-", "KeypadMinus", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                    
                    masterSection.AddChild(keypad);
                }

                // Master Section becomes the DAW node's second child, after Strip Master Switches.
                dawNav.AddChild(masterSection);

                #endregion

                #region Missed

                // Misc is attached directly to the DAW node, as a sibling of Master Section, and
                // only for EventDestination.
                if (parentUri == EventMenuType.EventDestination)
                {
                    var misc = PublishAssembly("Misc");
                    misc.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Stop/Play", "FootStopPlay", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));
                    misc.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Record", "FootRec", PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, dawInstance, null, null)));

                    dawNav.AddChild(misc);
                }

                #endregion

                #endregion

                // Called last in the iteration, so for EventDestination the nested-functions group
                // follows Misc. For other types this call adds nothing.
                SaveEditor(parentUri, dawNav, PRIRORA.NetworkTypes.AssignerRegularity.DawAssignOut, daw, dawInstance);

                // The DAW subtree is attached to the root only once it is complete.
                daws.AddChild(dawNav);
            }

            // Built once after the loop, however many DAW indices there were.
            var masterDaw2 = PublishAssembly("Master DAW");

            var masterSection2 = PublishAssembly("Master Section");

            // Uses the Master regularity, index 0 and the instance name "DAW" rather than "DAW n".
            // Its Master Section receives only Transport Keys, with none of the per-DAW Keyboard
            // Shortcuts, Status/Group or Automation Write Enable groups.
            AddComponent(parentUri, masterSection2, PRIRORA.NetworkTypes.AssignerRegularity.Master, 0, "DAW");

            masterDaw2.AddChild(masterSection2);

            // For EventDestination, Master DAW gains the nested-functions group after Master
            // Section. Otherwise Master Section is its only child.
            SaveEditor(parentUri, masterDaw2, PRIRORA.NetworkTypes.AssignerRegularity.Master, 0, "DAW");

            daws.AddChild(masterDaw2);

            return daws;
        }

        /// <summary>
        /// Builds a Transport Keys group and appends it to masterSection. The regularity, index and
        /// instance name passed in are copied into every item. For EventDestination the group has
        /// 12 items: RTZ, END, eight common items, then "&lt;" and "&gt;". For other types it has
        /// only the eight common items, On-Line through Rec. The group itself is added in both
        /// cases.
        /// </summary>
        private void AddComponent(EventMenuType parentUri, MenuListNode masterSection, PRIRORA.NetworkTypes.AssignerRegularity containerDisposed, int sessionPosition, string generatorInstance)
        {
            var transportKeys = PublishAssembly("Transport Keys");
            if (parentUri == EventMenuType.EventDestination)
            {
                // RTZ and END come before the common items, and only for EventDestination.
                transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz", containerDisposed, sessionPosition, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, generatorInstance, null, null)));
                transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("END", "End", containerDisposed, sessionPosition, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, generatorInstance, null, null)));
            }
            // These eight items, On-Line through Rec, are added for every menu type.
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("On-Line", "Online", containerDisposed, sessionPosition, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, generatorInstance, null, null)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop", "Loop", containerDisposed, sessionPosition, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, generatorInstance, null, null)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Quick Punch", "QuickPunch", containerDisposed, sessionPosition, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, generatorInstance, null, null)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind", "Rw", containerDisposed, sessionPosition, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, generatorInstance, null, null)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Forward", "Fw", containerDisposed, sessionPosition, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, generatorInstance, null, null)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop", "Stop", containerDisposed, sessionPosition, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, generatorInstance, null, null)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play", "Play", containerDisposed, sessionPosition, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, generatorInstance, null, null)));
            transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec", "Rec", containerDisposed, sessionPosition, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, generatorInstance, null, null)));
            if (parentUri == EventMenuType.EventDestination)
            {
                // The nudge items "<" and ">" go after Rec, again only for EventDestination.
                transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("<", "NudgeDown", containerDisposed, sessionPosition, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, generatorInstance, null, null)));
                transportKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(">", "NudgeUp", containerDisposed, sessionPosition, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, generatorInstance, null, null)));
            }

            masterSection.AddChild(transportKeys);
        }

        /// <summary>
        /// Adds the "PRIRORA Nested Functions" group (Prev, Next, Goto Marker 1) to dawNav only
        /// for event destinations. For every other menu type it adds nothing and dawNav is left
        /// unchanged.
        /// </summary>
        private void SaveEditor(EventMenuType parentUri, MenuListNode dawNav, PRIRORA.NetworkTypes.AssignerRegularity containerDisposed, int sessionPosition, string generatorInstance)
        {
            if (parentUri == EventMenuType.EventDestination)
            {
                var priroraNestedFunctions = PublishAssembly("PRIRORA Nested Functions");
                priroraNestedFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Prev", "Prev", containerDisposed, sessionPosition, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, generatorInstance, null, null)));
                priroraNestedFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Next", "Next", containerDisposed, sessionPosition, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, generatorInstance, null, null)));
                priroraNestedFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Goto Marker 1", "GotoMarker1", containerDisposed, sessionPosition, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.None, false, generatorInstance, null, null)));
            
                // Lands as the last child of dawNav, because both callers call SaveEditor after
                // adding every other group.
                dawNav.AddChild(priroraNestedFunctions);
            }
        }
    }
}
