/*
 * Builds and caches, for each menu type, a tree of soft-key function menu items under a root
 * labelled "DAW". FreeLine checks the cache under a lock and, the first time a type is asked for,
 * has RemoveComponent build the tree. RemoveComponent builds one "DAW n" subtree for each value
 * from AssignerRegularityHelper.AllRegulars(DawN), then one "Master DAW" subtree, using
 * ConnectMemory for the transport keys and UpdateVector for the nested functions. Every
 * conditional branch adds items only when the menu type is EventDestination, so the destination
 * tree holds every item of the other trees plus extra groups and keys. Each item passes
 * MasterPage, 0 and false, and ends with the label of the subtree it belongs to.
 */
namespace ViewModel
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework;
    using PRIRORA.ViewModel.MenuLists;
    using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

    internal class WindowStreamToolboxSite : DeviceTableToolboxSite
    {
        /// <summary>
        /// Cache of built trees keyed by menu type; entries are only ever added, never replaced or
        /// removed, so every later call for a type returns the same node instance.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<MenuListsManager.EventMenuType, MenuListNode> outputID
            = new System.Collections.Generic.Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
        /// <summary>
        /// Lock object that serialises all access to outputID, since Dictionary is not safe for
        /// concurrent reads and writes.
        /// </summary>
        private readonly object namesSet = new object();
        public WindowStreamToolboxSite()
        {
        }
        /// <summary>
        /// Returns the tree for queryHeader, building it on first use; because the build runs
        /// inside the lock, two threads asking for the same type at once get one shared instance
        /// and the tree is built only once, but requests for other types wait while a build runs.
        /// </summary>
        public MenuListNode FreeLine(MenuListsManager.EventMenuType queryHeader)
        {
            lock (namesSet)
            {
                if (!this.outputID.TryGetValue(queryHeader, out MenuListNode categoryPattern))
                {
                    // If the build throws, nothing is stored and the next call for this type tries
                    // again.
                    categoryPattern = this.RemoveComponent(queryHeader);
                    this.outputID[queryHeader] = categoryPattern;
                }
                return categoryPattern;
            }
        }
        /// <summary>
        /// Builds a new tree every time it is called, so callers should go through FreeLine to
        /// reuse it; the order of the AddChild calls is the order the groups appear in the menu.
        /// </summary>
        private MenuListNode RemoveComponent(MenuListsManager.EventMenuType queryHeader)
        {
            // Root node; each "DAW n" subtree is appended in the order AllRegulars yields its
            // values, and "Master DAW" is always the last child.
            var stu = ToggleDomain("DAW");

            // If AllRegulars yields no values, the root ends up with "Master DAW" as its only
            // child.
            foreach (var deviceTags in AssignerRegularityHelper.AllRegulars(AssignerRegularity.DawN))
            {
                // For example, a value of 2 gives "DAW 2"; this label is the node name and is also
                // the last argument of every item in the subtree.
                var scratchNumber = $"DAW {deviceTags}";

                // dom0 is the per-DAW node; mtr collects the strip-level groups and is added to
                // dom0 once all its children are in place.
                var dom0 = ToggleDomain(scratchNumber);
                var mtr = ToggleDomain("Strip Master Switches");
                var ssa = ToggleDomain("Select - Assign");
                // Every item in this loop passes DawN together with the current deviceTags, which
                // is what ties each item to one DAW number.
                ssa.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send A", "SendA", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                ssa.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send B", "SendB", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                ssa.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send C", "SendC", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                ssa.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send D", "SendD", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                ssa.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Send E", "SendE", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                ssa.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pan", "Pan", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                ssa.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mute", "Mute", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                ssa.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Flip", "Flip", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                mtr.AddChild(ssa);
                var ato = ToggleDomain("Global");
                ato.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "AutoSuspend", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                ato.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec/Rdy All", "AllRecord", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                mtr.AddChild(ato);
                // Fader Banks is only built for destination menus, so mtr has four groups for
                // EventDestination (Select - Assign, Global, Fader Banks, Window) and three for
                // any other type.
                if (queryHeader == MenuListsManager.EventMenuType.EventDestination)
                {
                    var tag11 = ToggleDomain("Fader Banks");
                    tag11.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Down", "BankDown", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                    tag11.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Bank Up", "BankUp", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                    tag11.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Down", "ChanDown", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                    tag11.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel Up", "ChanUp", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                    mtr.AddChild(tag11);
                }
                // Window is added after the optional Fader Banks, so it is always the last group
                // under Strip Master Switches.
                var windowDom = ToggleDomain("Window");
                windowDom.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Transport", "TransportWindow", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                windowDom.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Edit", "EditWindow", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                windowDom.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mix", "MixWindow", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                windowDom.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt", "AltWindow", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                windowDom.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Mem-Loc", "MemWindow", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                mtr.AddChild(windowDom);
                dom0.AddChild(mtr);
                // Master Section comes second under each DAW node, after Strip Master Switches.
                var dom2 = ToggleDomain("Master Section");
                var kbd = ToggleDomain("Keyboard Shortcuts");
                kbd.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Undo", "EdUndo", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                kbd.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", "EdSave", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                dom2.AddChild(kbd);
                // Function Keys goes between Keyboard Shortcuts and Status/Group, and only for
                // destination menus.
                if (queryHeader == MenuListsManager.EventMenuType.EventDestination)
                {
                    var dom3 = ToggleDomain("Function Keys");
                    dom3.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F1", "F1", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                    dom3.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("F8/ESC", "F8", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                    dom2.AddChild(dom3);
                }
                var dom5 = ToggleDomain("Status/Group");
                dom5.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Suspend", "GroupSuspend", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                dom2.AddChild(dom5);
                // Transport Keys is added here so that it follows Status/Group and comes before
                // Automation Write Enable in the Master Section.
                this.ConnectMemory(queryHeader, dom2, AssignerRegularity.DawN, deviceTags, scratchNumber);
                // The six automation write-enable items are added for every menu type.
                var tag22 = ToggleDomain("Automation Write Enable");
                tag22.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Plugin", "AutoEnablePlugin", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                tag22.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Vol", "AutoEnableFader", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                tag22.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Vol", "AutoEnableSend", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                tag22.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Pan", "AutoEnablePan", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                tag22.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE Mute", "AutoEnableMute", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                tag22.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("AE S Mute", "AutoEnableSendMute", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                dom2.AddChild(tag22);
                // Keypad, when present, is the last group in the Master Section, because it is
                // added after Automation Write Enable.
                if (queryHeader == MenuListsManager.EventMenuType.EventDestination)
                {
                    var dom7 = ToggleDomain("Keypad");
                    dom7.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("+", "KeypadPlus", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                    dom7.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("-", "KeypadMinus", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                    dom2.AddChild(dom7);
                }
                dom0.AddChild(dom2);
                // Misc hangs directly off the DAW node rather than off the Master Section, so for
                // destination menus it follows Master Section at the top level.
                if (queryHeader == MenuListsManager.EventMenuType.EventDestination)
                {
                    var dom8 = ToggleDomain("Misc");
                    dom8.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Stop/Play", "FootStopPlay", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                    dom8.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Foot Switch Record", "FootRec", AssignerRegularity.DawN, deviceTags, 0, AssignerFunctionLocation.MasterPage, false, scratchNumber)));
                    dom0.AddChild(dom8);
                }
                // Called after every other group so that the nested-functions group, which only
                // destination menus get, is the last child of the DAW node.
                this.UpdateVector(queryHeader, dom0, AssignerRegularity.DawN, deviceTags, scratchNumber);
                stu.AddChild(dom0);
            }

            // Unlike the loop, this subtree passes Dme, number 0 and the label "DAW", and only
            // gets a Master Section holding Transport Keys, plus the nested-functions group for
            // destination menus.
            var dom9 = ToggleDomain("Master DAW");
            {
                var dom10 = ToggleDomain("Master Section");
                this.ConnectMemory(queryHeader, dom10, AssignerRegularity.Dme, 0, "DAW");
                dom9.AddChild(dom10);
                this.UpdateVector(queryHeader, dom9, AssignerRegularity.Dme, 0, "DAW");
                stu.AddChild(dom9);
                // The finished root is returned to FreeLine, which stores it in the cache.
                return stu;
            }
        }
        /// <summary>
        /// Builds a Transport Keys group from the given regularity, number and label and appends it
        /// to currentKeywords; destination menus get 12 keys (RTZ and END, the eight common keys,
        /// then the two nudge keys) and every other type gets the eight common keys.
        /// </summary>
        private void ConnectMemory(MenuListsManager.EventMenuType queryHeader, MenuListNode currentKeywords, AssignerRegularity firstUserData, int timerMap, string nodeLength)
        {
            var tag = ToggleDomain("Transport Keys");
            // RTZ and END are only for destination menus and are inserted first, so they come
            // before On-Line.
            if (queryHeader == MenuListsManager.EventMenuType.EventDestination)
            {
                tag.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("RTZ", "Rtz", firstUserData, timerMap, 0, AssignerFunctionLocation.MasterPage, false, nodeLength)));
                tag.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("END", "End", firstUserData, timerMap, 0, AssignerFunctionLocation.MasterPage, false, nodeLength)));
            }
            tag.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("On-Line", "Online", firstUserData, timerMap, 0, AssignerFunctionLocation.MasterPage, false, nodeLength)));
            tag.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Loop", "Loop", firstUserData, timerMap, 0, AssignerFunctionLocation.MasterPage, false, nodeLength)));
            tag.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Quick Punch", "QuickPunch", firstUserData, timerMap, 0, AssignerFunctionLocation.MasterPage, false, nodeLength)));
            tag.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rewind", "Rw", firstUserData, timerMap, 0, AssignerFunctionLocation.MasterPage, false, nodeLength)));
            tag.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Forward", "Fw", firstUserData, timerMap, 0, AssignerFunctionLocation.MasterPage, false, nodeLength)));
            tag.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Stop", "Stop", firstUserData, timerMap, 0, AssignerFunctionLocation.MasterPage, false, nodeLength)));
            tag.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Play", "Play", firstUserData, timerMap, 0, AssignerFunctionLocation.MasterPage, false, nodeLength)));
            tag.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rec", "Rec", firstUserData, timerMap, 0, AssignerFunctionLocation.MasterPage, false, nodeLength)));
            // The nudge keys are only for destination menus and are added last, after Rec.
            if (queryHeader == MenuListsManager.EventMenuType.EventDestination)
            {
                tag.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("<", "NudgeDown", firstUserData, timerMap, 0, AssignerFunctionLocation.MasterPage, false, nodeLength)));
                tag.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(">", "NudgeUp", firstUserData, timerMap, 0, AssignerFunctionLocation.MasterPage, false, nodeLength)));
            }
            // The group is appended for every menu type, since the eight common keys are always
            // present.
            currentKeywords.AddChild(tag);
        }
        /// <summary>
        /// Appends the "PRIRORA Nested Functions" group only for destination menus; for any other menu
        /// type the node is left unchanged.
        /// </summary>
        private void UpdateVector(MenuListsManager.EventMenuType queryHeader, MenuListNode currentKeywords, AssignerRegularity firstUserData, int timerMap, string nodeLength)
        {
            if (queryHeader == MenuListsManager.EventMenuType.EventDestination)
            {
                // No node is created for other menu types, so non-destination trees get no empty
                // group here; the destination group holds three items, Prev, Next and Goto Marker
                // 1.
                var tag = ToggleDomain("PRIRORA Nested Functions");
                tag.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Prev", "Prev", firstUserData, timerMap, 0, AssignerFunctionLocation.MasterPage, false, nodeLength)));
                tag.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Next", "Next", firstUserData, timerMap, 0, AssignerFunctionLocation.MasterPage, false, nodeLength)));
                tag.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Goto Marker 1", "GotoMarker1", firstUserData, timerMap, 0, AssignerFunctionLocation.MasterPage, false, nodeLength)));
                currentKeywords.AddChild(tag);
            }
        }
    }
}
