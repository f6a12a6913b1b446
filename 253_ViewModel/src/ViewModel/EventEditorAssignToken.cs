/*
 * Builds the menu trees an event editor offers for assigning console functions. Each class yields
 * one branch of MenuListNode items whose leaves are SoftKeyFunctionMenuItem entries, each naming a
 * function, its regularity and regular, and where it is placed. Branches that depend on changing
 * data are built lazily and cached: one console menu per event menu type, an event select branch
 * that is dropped when labels change, and a KVM branch. Event labels flow from an assigner control
 * into FileDesignerReferenceToken.AllLabels, through its previousLine event into
 * ComponentStackReferenceToken, which raises wrapperLength so listeners reread the branch.
 * ToggleClient must be called once to start that flow.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using System;
using System.Collections.Generic;

namespace ViewModel {
    internal class VectorCollectionReferenceToken : ConditionEditorReferenceToken {
        /// <summary>
        /// Builds a fresh branch on every call, with no caching. It holds one submenu per
        /// SignalSwicherRouting regular, and each submenu holds a single Input B item bound to that
        /// regular.
        /// </summary>
        public static MenuListNode RebuildFunction() {
            MenuListNode rootMenuList = SaveIcon("Signal Switchers");
            foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.SignalSwicherRouting)) {
                // The same text is both the submenu title and the item's parent name argument, so
                // regular 2 gives "Signal Switcher 2" for both.
                string sigSwitcherName = $"Signal Switcher {regular}";
                MenuListNode SignalSwitcherMenu = SaveIcon(sigSwitcherName);
                SignalSwitcherMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Input B", "SignalSwitcherInputB", AssignerRegularity.SignalSwicherRouting, regular, 0, AssignerFunctionLocation.EffectRack,
                    false, sigSwitcherName)));
                rootMenuList.AddChild(SignalSwitcherMenu);
            }
            return rootMenuList;
        }
    }

    internal sealed class MenuQueueReferenceToken : ConditionEditorReferenceToken {
        /// <summary>
        /// Holds one console menu per event menu type. Each is filled on its first request and is
        /// never rebuilt or removed, so Options flags are read only at that first build.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> menusByType = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
        /// <summary>
        /// Guards menusByType. RegisterVector holds this lock for the whole build, so a second
        /// caller asking for the same type waits and then gets the finished menu rather than a
        /// partly built one.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Returns the cached console menu for the type, building it first under the lock if it is
        /// absent. Repeated calls with the same type return the same node instance.
        /// </summary>
        public MenuListNode RegisterVector(MenuListsManager.EventMenuType outputCollection) {
            lock (syncRoot) {
                if (!menusByType.ContainsKey(outputCollection)) {
                    BuildConsoleMenu(outputCollection);
                }
                return menusByType[outputCollection];
            }
        }

        /// <summary>
        /// Adds two items, Fire Next and Fire Prev, both bound to the ConsoleManager regular passed
        /// in, so each console regular gets its own Automation submenu.
        /// </summary>
        private MenuListNode BuildAutomationMenu(MenuListsManager.EventMenuType menuType, string parentMenuName, int regular) {
            MenuListNode controllerListNode = SaveIcon("Automation");
            SoftKeyFunctionMenuItem functionItem = new SoftKeyFunctionMenuItem("Fire Next", "Cue Navigator Fire Next",
                                                                                 AssignerRegularity.ConsoleManager, regular, 0,
                                                                                 AssignerFunctionLocation.EffectRack, false, parentMenuName);
            controllerListNode.AddChild(new FunctionMenuListNode(functionItem));

            SoftKeyFunctionMenuItem fnPrevItem = new SoftKeyFunctionMenuItem("Fire Prev", "Cue Navigator Fire Prev",
                                                                        AssignerRegularity.ConsoleManager, regular, 0,
                                                                        AssignerFunctionLocation.EffectRack, false, parentMenuName);
            controllerListNode.AddChild(new FunctionMenuListNode(fnPrevItem));

            return controllerListNode;
        }

        /// <summary>
        /// Runs only under syncRoot from RegisterVector. The map entry is stored before the
        /// sections are added. Other callers cannot see the partial menu because the lock is held
        /// for the whole build.
        /// </summary>
        private void BuildConsoleMenu(MenuListsManager.EventMenuType menuType) {
            if (!menusByType.ContainsKey(menuType)) {
                MenuListNode consoleListNode = SaveIcon("Console Functions");
                menusByType[menuType] = consoleListNode;

                // Every section below but Tempo Link and Loudness Meters is added once per
                // ConsoleManager regular, so with more than one regular the console menu holds
                // repeated sections, each tied to its own regular.
                bool firstRegular = true;
                foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.ConsoleManager)) {
                    string parentMenuName = "Console";
                    // addSharedMenus is true only on the first pass. It gates the sections that
                    // must appear once, whatever the number of console regulars.
                    bool addSharedMenus = firstRegular;
                    firstRegular = false;
                    if (Options.Options.HasPerRecorderRehearseMode) {
                        // The extra null arguments select the longer constructor overload, which
                        // takes the short name "Console: Rehearse".
                        SoftKeyFunctionMenuItem functionItem = new SoftKeyFunctionMenuItem("Rehearse Mode", "GlobalRehearseMode", AssignerRegularity.ConsoleManager, regular,
                                                                                        0, AssignerFunctionLocation.EffectRack, false, null, null, parentMenuName + ": Rehearse");
                        consoleListNode.AddChild(new FunctionMenuListNode(functionItem));
                    }

                    if (Options.Options.HasGlobalRecordReturnInSwitching) {
                        MenuListNode rehearseModeListNode = SaveIcon("Rehearse Mode");
                        // Five fixed display-name and function-name pairs, each becoming an item
                        // bound to the current console regular.
                        foreach (WindowReferenceToken<string, string> recReturnItem in new[] {
                                                                                                      new WindowReferenceToken<string, string>("Global Reh Enabled", "RehearseMode"),
                                                                                                      new WindowReferenceToken<string, string>("Reh Group 1 Enabled", "Group1RehearseMode"),
                                                                                                      new WindowReferenceToken<string, string>("Reh Group 2 Enabled", "Group2RehearseMode"),
                                                                                                      new WindowReferenceToken<string, string>("Reh Group 3 Enabled", "Group3RehearseMode"),
                                                                                                      new WindowReferenceToken<string, string>("Reh Group 4 Enabled", "Group4RehearseMode")
                                                                                              }) {
                            rehearseModeListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(recReturnItem.DisplayName, recReturnItem.FnName,
                                                                                                               AssignerRegularity.ConsoleManager, regular, 0, AssignerFunctionLocation.EffectRack, false, parentMenuName)));
                        }
                        consoleListNode.AddChild(rehearseModeListNode);
                    }

                    if (Options.Options.HasProductionAutomation) {
                        SoftKeyFunctionMenuItem functionItem = new SoftKeyFunctionMenuItem("Production Auto Enable", "ProductionAutomationEnable", AssignerRegularity.ConsoleManager, regular,
                            0, AssignerFunctionLocation.EffectRack, false, parentMenuName);
                        consoleListNode.AddChild(new FunctionMenuListNode(functionItem));
                    }

                    MenuListNode muteGroupListNode = SaveIcon("Mute Group Masters");
                    // The list is driven by visible display numbers, not raw regulars. Each
                    // display number is looked up in the display-to-regular map. The regular found
                    // becomes the item's second parameter, while the display number names the
                    // item. For example, display 3 mapped to regular 7 gives "MG Master 3" with
                    // parameter 7 and short name "Console: MG3". A visible number with no map
                    // entry makes the indexer throw KeyNotFoundException.
                    Dictionary<int, int> muteGrps = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.MuteGroupMaster);
                    foreach (int idx in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.MuteGroupMaster)) {
                        int reg = muteGrps[idx];
                        SoftKeyFunctionMenuItem functionItem = new SoftKeyFunctionMenuItem("MG Master " + idx, "MuteGroupingMasterSwitch", AssignerRegularity.ConsoleManager, regular,
                        reg, AssignerFunctionLocation.EffectRack, false, null, null, parentMenuName + ": MG" + idx);
                        muteGroupListNode.AddChild(new FunctionMenuListNode(functionItem));
                    }
                    consoleListNode.AddChild(muteGroupListNode);

                    if (Options.Options.HasTalkbackGroups) {
                        MenuListNode talkbackListNode = SaveIcon("Talkback Groups");
                        // Talkback items use MomentaryManager regulars rather than the console
                        // regular, so each console pass adds an identical Talkback Groups section.
                        // When no path label is known the name falls back to "Group n", so regular
                        // 2 without a label gives "Group 2 IN".
                        foreach (int regularParam in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MomentaryManager)) {
                            string defaultName = PathLabelsMonitor.GetPathLabel(AssignerRegularity.MomentaryManager, regularParam)
                                                 ?? string.Format("Group {0}", regularParam);
                            talkbackListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(defaultName + " IN", "Momentary.TalkbackGroupIn", AssignerRegularity.MomentaryManager,
                                                                                                           regularParam, 0, AssignerFunctionLocation.EffectRack, true, defaultName, null,
                                                                                                           "TB IN")));
                        }
                        consoleListNode.AddChild(talkbackListNode);
                    }

                    // Tempo Link appears only in EventDestination menus and only once. It holds
                    // one Tap Tempo item per EffectRackManager regular, from Min to Max inclusive.
                    if (addSharedMenus && menuType == MenuListsManager.EventMenuType.EventDestination) {
                        MenuListNode tempoDelayListNode = SaveIcon("Tempo Link");
                        for (int tempoRegular = AssignerRegularityHelper.Min(AssignerRegularity.EffectRackManager);
                            tempoRegular <= AssignerRegularityHelper.Max(AssignerRegularity.EffectRackManager); tempoRegular++) {
                            SoftKeyFunctionMenuItem tapTempoItem = new SoftKeyFunctionMenuItem("Rack " + tempoRegular + " Tap Tempo", "TempoDelay.TapTempo", AssignerRegularity.EffectRackManager,
                                                                                            tempoRegular, 0, AssignerFunctionLocation.EffectRack, false, parentMenuName);
                            tempoDelayListNode.AddChild(new FunctionMenuListNode(tapTempoItem));
                        }
                        consoleListNode.AddChild(tempoDelayListNode);
                    }

                    if (addSharedMenus && Options.Options.HasLoudnessMeters) {
                        MenuListNode loudnessMetersListNode = SaveIcon("Loudness Meters");
                        foreach (WindowReferenceToken<string, string> loudnessMeterItem in new[] {
                                                                                                    new WindowReferenceToken<string, string>("Global Start", "LoudnessMeterGlobalStart"),
                                                                                                    new WindowReferenceToken<string, string>("Global Stop", "LoudnessMeterGlobalStop"),
                                                                                                    new WindowReferenceToken<string, string>("Global Reset", "LoudnessMeterGlobalReset")
                                                                                            }) {
                            // These items always use regular 0, whatever the loop regular is, so
                            // they are added on the first pass only.
                            loudnessMetersListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(loudnessMeterItem.DisplayName, loudnessMeterItem.FnName,
                                                                                                                 AssignerRegularity.ConsoleManager, 0, 0, AssignerFunctionLocation.EffectRack, false, "Loudness Meters")));
                        }
                        consoleListNode.AddChild(loudnessMetersListNode);
                    }

                    MenuListNode soloSetupListNode = SaveIcon("Solo Setup");
                    // Each Solo Setup tuple carries its own regularity and regular, so these items
                    // ignore the loop regular. Additive Solo A and B share one function name and
                    // differ only by PfadSuiteProcessing regular, 1 or 2.
                    foreach (StreamAttributeReferenceToken<string, string, AssignerRegularity, int, AssignerFunctionLocation> soloSetupItem in
                        new[] {
                                  new StreamAttributeReferenceToken<string, string, AssignerRegularity, int, AssignerFunctionLocation>("SIP", "SoloInPlaceEnable",
                                                                                                                                       AssignerRegularity.ConsoleManager, 0,
                                                                                                                                       AssignerFunctionLocation.EffectRack),
                                  new StreamAttributeReferenceToken<string, string, AssignerRegularity, int, AssignerFunctionLocation>("Additive Solo A", "AdditiveSolo",
                                                                                                                                       AssignerRegularity.PfadSuiteProcessing, 1,
                                                                                                                                       AssignerFunctionLocation.EffectRack),
                                  new StreamAttributeReferenceToken<string, string, AssignerRegularity, int, AssignerFunctionLocation>("Additive Solo B", "AdditiveSolo",
                                                                                                                                       AssignerRegularity.PfadSuiteProcessing, 2,
                                                                                                                                       AssignerFunctionLocation.EffectRack)
                              }) {
                        soloSetupListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(soloSetupItem.DisplayName, soloSetupItem.FnName, soloSetupItem.Regularity,
                                                                                                         soloSetupItem.Regular, 0, soloSetupItem.FunctionLocation, false, "Solo Setup")));
                    }
                    consoleListNode.AddChild(soloSetupListNode);

                    if (Options.Options.HasSignalSwitchers) {
                        // This branch and the redundancy branch below are built by other token
                        // classes; only the signal switcher one receives the menu type.
                        consoleListNode.AddChild(ConditionStreamReferenceToken.RebuildFunction(menuType));
                    }

                    if (Options.Options.SupportsRedundantDsp || Options.Options.SupportsBackupAudioServer) {
                        consoleListNode.AddChild(ConditionSettingsReferenceToken.RebuildFunction());
                    }

                    // Like Tempo Link, the Automation submenu appears only in EventDestination
                    // menus, but it is built once per console regular.
                    if (menuType == MenuListsManager.EventMenuType.EventDestination) {
                        consoleListNode.AddChild(BuildAutomationMenu(menuType, parentMenuName, regular));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds the event labels reported by one assigner control. AllLabels maps routing id to event
    /// name. The dictionary itself is the lock object shared with
    /// ComponentStackReferenceToken.RegisterPane.
    /// </summary>
    internal sealed class FileDesignerReferenceToken {
        private bool controlsBuilt;
        public Dictionary<int, string> AllLabels { get; } = new Dictionary<int, string>();

        /// <summary>
        /// May succeed only once; a later call throws. The handler is attached before AssignById,
        /// so any DisplayChanged raised while the assignment runs already reaches it. controlsBuilt
        /// is set only after AssignById returns, so if that call throws, the flag stays false and
        /// another call is allowed.
        /// </summary>
        public void CheckDatabase() {
            if (controlsBuilt) {
                throw new InvalidOperationException("Assigner controls already built");
            }

            EventAssignerControl userKeysControl = new EventAssignerControl("EventManagerUserKeysControl", AssignerRegularity.ConsoleManager, 0, 0);
            userKeysControl.DisplayChanged += OnDisplayChanged;
            FunctionId functionId = new FunctionId("EventManagerUserKeys", AssignerRegularity.ConsoleManager, 0, 0);
            Assigner.TheAssigner.AssignById(userKeysControl, functionId, AssignerFunctionLocation.EffectRack);
            controlsBuilt = true;
        }

        /// <summary>
        /// Ignores other ValueEventArgs types. The map is replaced wholesale, so events missing
        /// from the new list disappear, and a routing id repeated in the list keeps its last name.
        /// The event is raised after the lock is released, so handlers do not run while AllLabels
        /// is held.
        /// </summary>
        private void OnDisplayChanged(object sender, ValueEventArgs e) {
            if (e is EventListValueEventArgs eventListValueEventArgs) {
                lock (AllLabels) {
                    AllLabels.Clear();
                    foreach (EventValueEventArgs v in eventListValueEventArgs.EventList) {
                        AllLabels[v.RoutingId] = v.Name;
                    }
                }
                RaiseLabelsChanged();
            }
        }

        public event EventHandler previousLine;

        private void RaiseLabelsChanged() {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a NullReferenceException.
            EventHandler handler = previousLine;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }
    }

    internal class ComponentStackReferenceToken : ConditionEditorReferenceToken {
        private readonly FileDesignerReferenceToken labelsSource;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Null means one of three things: not built yet, dropped after a label change, or last
        /// built while no labels existed.
        /// </summary>
        private MenuListNode eventSelectBranch;

        public ComponentStackReferenceToken() {
            labelsSource = new FileDesignerReferenceToken();
            labelsSource.previousLine += OnLabelsChanged;
        }

        /// <summary>
        /// On the first read the branch is built under syncRoot. If no labels have arrived,
        /// RegisterPane leaves the field null and this getter returns null; every later read tries
        /// again.
        /// </summary>
        public MenuListNode EventSelectBranch {
            get {
                lock (syncRoot) {
                    if (eventSelectBranch == null) {
                        RegisterPane();
                    }
                    return eventSelectBranch;
                }
            }
        }

        /// <summary>
        /// Dropping the cached branch makes the next EventSelectBranch read rebuild it from the new
        /// labels. This write happens under syncRoot.
        /// </summary>
        private void OnLabelsChanged(object sender, EventArgs e) {
            lock (syncRoot) {
                eventSelectBranch = null;
            }
            RaiseBranchChanged();
        }

        /// <summary>
        /// Forwards to CheckDatabase, so it may succeed only once per instance; a second call
        /// throws InvalidOperationException.
        /// </summary>
        public void ToggleClient() {
            labelsSource.CheckDatabase();
        }

        /// <summary>
        /// Fills the branch while holding the AllLabels lock, the same lock OnDisplayChanged holds
        /// while replacing the labels, so it never reads a half-rewritten map. It takes no syncRoot
        /// itself; the EventSelectBranch getter calls it with syncRoot held. The getter takes
        /// syncRoot then the dictionary, while the label path releases the dictionary before
        /// OnLabelsChanged takes syncRoot, so the two locks are never taken in opposite order.
        /// </summary>
        public void RegisterPane() {
            Dictionary<int, string> names = labelsSource.AllLabels;
            lock (names)
            if (names is { Count: > 0 }) {
                // An existing branch is reused when one is already cached, for example when
                // RegisterPane is called directly rather than through the getter.
                if (eventSelectBranch == null) { eventSelectBranch = SaveIcon("Event Select"); }
                foreach (KeyValuePair<int, string> nameInfo in names) {
                    bool eventManagerItemEnabled = false;
                    // Items are matched by regular. A label whose routing id already has an item
                    // only renames that item; otherwise a TriggerEvent item for that id is added.
                    // For example, label {5: "Intro"} on a branch already holding regular 5
                    // renames that item to "Intro" without adding a duplicate.
                    SoftKeyFunctionMenuItem functionItem = eventSelectBranch.FindMenuItemWithRegular(nameInfo.Key);
                    if (functionItem != null) {
                        functionItem.DisplayName = nameInfo.Value;
                        eventManagerItemEnabled = true;
                    }

                    if (!eventManagerItemEnabled) {
                        eventSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(nameInfo.Value, "TriggerEvent", AssignerRegularity.EventManagerKeys,
                                                                                                nameInfo.Key, 0, AssignerFunctionLocation.EffectRack, false, nameInfo.Value)));
                    }
                }
                // The field is replaced with the node FragmentNodeItems returns, so later reads
                // and later RegisterPane calls see that result rather than the flat list built
                // above.
                eventSelectBranch = eventSelectBranch.FragmentNodeItems(new List<int>(), 12);
            }
        }

        /// <summary>
        /// Raised after a label change has dropped the cached branch. Listeners should read
        /// EventSelectBranch again to get the rebuilt one.
        /// </summary>
        public event EventHandler wrapperLength;

        private void RaiseBranchChanged() {
            EventHandler handler = wrapperLength;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }
    }

    internal class XmlFileTokenReferenceToken : ConditionEditorReferenceToken {
        public XmlFileTokenReferenceToken() {
            InitRackLayout();
        }

        public int NRacks { get; private set; }

        public int NSlotsPerRack { get; private set; }

        /// <summary>
        /// Sets the layout from the product family. If both flags are set, the broadcast values win
        /// because they are assigned last. If neither is set, both values stay 0, which gives racks
        /// with no slot items.
        /// </summary>
        private void InitRackLayout() {
            if (Options.Options.IsLiveFamily) {
                NRacks = 6;
                NSlotsPerRack = 16;
            }
            if (Options.Options.IsBroadcastFamily) {
                NRacks = 8;
                NSlotsPerRack = 12;
            }
        }

        public MenuListNode CopyDeployment() {
            MenuListNode effectRackArrayNode = SaveIcon("FX Slot Select");
            // The rack range comes from the EffectRackManager Min and Max, independent of NRacks.
            for (int rack = AssignerRegularityHelper.Min(AssignerRegularity.EffectRackManager);
                rack <= AssignerRegularityHelper.Max(AssignerRegularity.EffectRackManager); rack++) {
                MenuListNode effectRackNode = SaveIcon("Rack " + rack);
                for (int slot = 1; slot <= NSlotsPerRack; slot++) {
                    // Slot numbers interleave across racks: slot n of rack r maps to r +
                    // NRacks*(n-1). With the live layout of 6 racks, rack 1 slot 1 gives 1 and
                    // rack 2 slot 3 gives 2 + 6*2 = 14.
                    int slotSelect = rack + (NRacks * (slot - 1));
                    effectRackNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(("Slot " + slot), "GoToEffectRacksAndSelectSlot", AssignerRegularity.EffectManager,
                                                                                                 slotSelect, 0, AssignerFunctionLocation.TouchControl, false, ("Rack " + rack))));
                }
                effectRackArrayNode.AddChild(effectRackNode);
            }
            return effectRackArrayNode;
        }
    }

    internal class ConnectionInvokerReferenceToken : ConditionEditorReferenceToken {
        private readonly object syncRoot = new object();
        private MenuListNode kvmFunctionsBranch;

        public ConnectionInvokerReferenceToken() {
        }

        /// <summary>
        /// Built once under syncRoot on the first read and kept for the object's lifetime; nothing
        /// clears it.
        /// </summary>
        public MenuListNode KvmFunctionsBranch {
            get {
                lock (syncRoot) {
                    if (kvmFunctionsBranch == null) {
                        BuildKvmFunctions();
                    }
                    return kvmFunctionsBranch;
                }
            }
        }

        /// <summary>
        /// The field is assigned before the AddChild calls, which go through the property. Monitor
        /// locks are reentrant for the same thread and the field is already non-null, so the getter
        /// returns at once instead of rebuilding.
        /// </summary>
        private void BuildKvmFunctions() {
            kvmFunctionsBranch = SaveIcon("KVM Functions");

            KvmFunctionsBranch.AddChild(BuildUserMenu("User 1", AssignerRegularity.VirtualKvmManager, 1));

            KvmFunctionsBranch.AddChild(BuildUserMenu("User 2", AssignerRegularity.VirtualKvmManager, 2));

            KvmFunctionsBranch.AddChild(BuildUserMenu("User 3", AssignerRegularity.VirtualKvmManager, 3));
        }

        /// <summary>
        /// Adds seven items per user, all bound to the given regularity and regular, with display
        /// names prefixed by the user name, for example "User 2: PC1 to L".
        /// </summary>
        private MenuListNode BuildUserMenu(string userName, AssignerRegularity regularity, int regular) {
            MenuListNode userListNode = SaveIcon(userName);
            userListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": PC1 to L", "CallUserPc1ToLeft", regularity, regular, 0,
                                                                                       AssignerFunctionLocation.EffectRack)));
            userListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": PC1 to R", "CallUserPc1ToRight", regularity, regular, 0,
                                                                                       AssignerFunctionLocation.EffectRack)));
            userListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": PC2 to L", "CallUserPc2ToLeft", regularity, regular, 0,
                                                                                       AssignerFunctionLocation.EffectRack)));
            userListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": PC2 to R", "CallUserPc2ToRight", regularity, regular, 0,
                                                                                       AssignerFunctionLocation.EffectRack)));
            userListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": Aux to L", "CallAuxInputToLeft", regularity, regular, 0,
                                                                                       AssignerFunctionLocation.EffectRack)));
            userListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": Aux to R", "CallAuxInputToRight", regularity, regular, 0,
                                                                                       AssignerFunctionLocation.EffectRack)));
            userListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": Ext KB & M to PC1", "CallKeyboardAndMouseToUserPc1", regularity, regular,
                0,
                AssignerFunctionLocation.EffectRack)));
            return userListNode;
        }
    }
}
