/*
 * Builds the soft-key assigner menu trees for a console surface and hosts a recorder view model.
 * Three group classes each build one root MenuListNode lazily, under a private lock, the first
 * time their branch property is read, and return that same node on later reads. The
 * console-functions group drops its cached tree when ProcessMethod receives a new cue list, so the
 * next read rebuilds it with a fresh Fire Scene submenu. Each menu leaf is a FunctionMenuListNode
 * wrapping a SoftKeyFunctionMenuItem that pairs a display label with a function name, a regularity
 * and a regular index. The last class links two assigner controls to a RecorderViewModel through
 * change events and registers them by name in an assigner scope.
 */
namespace ViewModel
{
     using System;
     using System.Collections.Generic;
     using System.ComponentModel;
     using System.Diagnostics.CodeAnalysis;
     using System.Linq;
     using Options;
     using PRIRORA.NetworkTypes;
     using PRIRORA.NetworkTypes.MiscAssignerArgs;
     using PRIRORA.UIFramework;
     using PRIRORA.UIFramework.Assigner;
     using PRIRORA.UtilsLib;
     using PRIRORA.ViewModel.IO;

    /// <summary>
    ///     Used for all functions that do not require an instance index.
    /// </summary>
    internal class PluginFactoryGroupAttribute : PageInvokerGroupAttribute
    {
        /// <summary>
        /// Number of scenes placed under each numbered Fire Scene submenu built by ProcessMethod.
        /// Changing it changes both the group size and the range text in each submenu label.
        /// </summary>
        public const int HostsInNavigatorMenu = 12;

        #region Fields

        /// <summary>
        /// Guards rootAssigner and fireSceneMenu, so a lazy build in FunctionSelectBranch and a
        /// reset in ProcessMethod cannot interleave.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Function descriptors used by the small builder methods below. Each has regular 0 and
        /// index 0, and the builders copy these values into the menu item.
        /// </summary>
        private readonly FunctionId surfacelockSwitch = new FunctionId("SurfaceLockSwitch", AssignerRegularity.Null, 0, 0);

        private readonly FunctionId showfileSaveSwitch = new FunctionId("ShowfileSaveSwitch", AssignerRegularity.DSP, 0, 0);
        
        private readonly FunctionId querymanagerClearquerySwitch = new FunctionId("QueryManager.ClearQuery", AssignerRegularity.Null, 0, 0);

        /// <summary>
        /// Cached root of the console-functions tree. A null value means the next
        /// FunctionSelectBranch read must rebuild it.
        /// </summary>
        private MenuListNode rootAssigner;

        /// <summary>
        /// Fire Scene submenu produced by ProcessMethod. It stays null until the first cue list
        /// arrives, and until then the Automation branch is built without it.
        /// </summary>
        private MenuListNode fireSceneMenu;

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the cached tree, building it on first access or after ProcessMethod has cleared
        /// it. The build runs inside the lock, so concurrent readers wait and then receive the same
        /// finished instance.
        /// </summary>
        public MenuListNode FunctionSelectBranch
        {
            get
            {
                lock (this.lockObject)
                {
                    if (this.rootAssigner == null)
                    {
                        this.BuildFunctionSelectBranch();
                    }

                    return this.rootAssigner;
                }
            }
        }

        #endregion

        #region Methods

        private void BuildFunctionSelectBranch()
        {
            // The order of the AddChild calls below sets the order of the entries in the menu.
            // Optional branches are added only when the matching Options flag is set at the time
            // the tree is built.
            rootAssigner = ExtractAction("Console Functions");

            MenuListNode soloSetupMenu = ExtractAction("Solo Setup");

            // SIP switch
            soloSetupMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("SIP", "SoloInPlaceEnable", AssignerRegularity.DSP, 0, 0, AssignerFunctionLocation.DlSoftKeyMenu)));
            // Additive Solo A and B use regulars 1 and 2 of SemanticFourValue, which matches the
            // letter mapping in the loop below.
            soloSetupMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo A", "AdditiveSolo", AssignerRegularity.SemanticFourValue, 1, 0, AssignerFunctionLocation.DlSoftKeyMenu)));
            soloSetupMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo B", "AdditiveSolo", AssignerRegularity.SemanticFourValue, 2, 0, AssignerFunctionLocation.DlSoftKeyMenu)));

            foreach (int soloIndex in AssignerRegularityHelper.AllRegulars(AssignerRegularity.SemanticFourValue))
            {
                // Maps a 1-based regular to a letter. Regular 1 gives (0 % 26) = 0, so "Solo A",
                // and regular 2 gives "Solo B". The modulo wraps back to A after 26 regulars.
                var menuItemName = "Solo " + (char)('A' + ((soloIndex - 1) % 26));
                MenuListNode defaultFeedPoint = ExtractAction(menuItemName + " Default Feed Point");
                // Each solo gets four feed-point choices bound to its own regular. The solo name
                // is passed as the extra text argument of each item.
                defaultFeedPoint.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("None", "MainSoloFeedNone", AssignerRegularity.SemanticFourValue, soloIndex, 0, AssignerFunctionLocation.DlSoftKeyMenu, false, menuItemName)));
                defaultFeedPoint.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pre Fader", "MainSoloFeedPreFader", AssignerRegularity.SemanticFourValue, soloIndex, 0, AssignerFunctionLocation.DlSoftKeyMenu, false, menuItemName)));
                defaultFeedPoint.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Post All", "MainSoloFeedPostAll", AssignerRegularity.SemanticFourValue, soloIndex, 0, AssignerFunctionLocation.DlSoftKeyMenu, false, menuItemName)));
                defaultFeedPoint.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Toggle Pre/Post", "MainSoloFeedTogglePostAll", AssignerRegularity.SemanticFourValue, soloIndex, 0, AssignerFunctionLocation.DlSoftKeyMenu, false, menuItemName)));
                soloSetupMenu.AddChild(defaultFeedPoint);
            }

            rootAssigner.AddChild(soloSetupMenu);

            MenuListNode tileSetting = ExtractAction("Tile Setup");
            tileSetting.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Follow Select", "ScreenFollowSelectMode", AssignerRegularity.Null, 0, 0, AssignerFunctionLocation.PageSoftKeyMenu)));
            tileSetting.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Link Channel Control Tile", "FocusLockMode", AssignerRegularity.Null, 0, 0, AssignerFunctionLocation.PageSoftKeyMenu)));
            tileSetting.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Query To Focus Fader", "ShowQueryOnFocusFader", AssignerRegularity.Null, 0, 0, AssignerFunctionLocation.PageSoftKeyMenu)));
            tileSetting.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Lock To User Keys", "KeypadLockMode", AssignerRegularity.Null, 0, 0, AssignerFunctionLocation.PageSoftKeyMenu)));

            MenuListNode pathLabelLcdNode = ExtractAction("Path Label LCD");
            pathLabelLcdNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Info", "LcdShowTypeInfoSwitch", AssignerRegularity.Null, 0, 0, AssignerFunctionLocation.PageSoftKeyMenu)));
            pathLabelLcdNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Solo", "LcdShowTypeSoloSwitch", AssignerRegularity.Null, 0, 0, AssignerFunctionLocation.PageSoftKeyMenu)));
            // Path Label LCD is nested inside Tile Setup rather than added to the root.
            tileSetting.AddChild(pathLabelLcdNode);

            rootAssigner.AddChild(tileSetting);

            ////KVM assigner
            if (Options.HasKvmCard)
            {
                MenuListNode channelViewOptionsNode = ExtractAction("Channel View Options");
                channelViewOptionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Anchor Channel View", "AnchorChannelViewFunction", AssignerRegularity.Null, 0, 0, AssignerFunctionLocation.PageSoftKeyMenu)));
                rootAssigner.AddChild(channelViewOptionsNode);
            }

            MenuListNode followSetup = ExtractAction("Follow Setup");
            followSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Follow Mode On/Off", "SwitchFollowingActive", AssignerRegularity.Null, 0, 0, AssignerFunctionLocation.PageSoftKeyMenu)));
            rootAssigner.AddChild(followSetup);

            MenuListNode selectExternalScreenNode = ExtractAction("External Screen");
            // Live-family consoles use a different function name for the same Overview and
            // Automation entries.
            selectExternalScreenNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", Options.IsLiveFamily ? "SelectOverview" : "SelectOverviewScreen", AssignerRegularity.DSP, 0, 0, AssignerFunctionLocation.PageSoftKeyMenu)));
            selectExternalScreenNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", Options.IsLiveFamily ? "SelectAutomation" : "SelectAutomationScreen", AssignerRegularity.DSP, 0, 0, AssignerFunctionLocation.PageSoftKeyMenu)));
            rootAssigner.AddChild(selectExternalScreenNode);

            // Branches from the other group classes and the Surface Lock leaf are inserted here,
            // between External Screen and Effects.
            rootAssigner.AddChild(DomainScopeGroupAttribute.DeployBuilder());
            rootAssigner.AddChild(ReduceToolbar());

            {
                MenuListNode effectsMenu = ExtractAction("Effects");
                {
                    MenuListNode tapDelayMenu = ExtractAction("Tempo Link");
                    // Adds one tap-tempo entry for each Global7 regular from Min to Max inclusive,
                    // and labels each entry with its rack number.
                    for (int i = AssignerRegularityHelper.Min(AssignerRegularity.Global7); i <= AssignerRegularityHelper.Max(AssignerRegularity.Global7); i++)
                    {
                        tapDelayMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rack " + i + " Tap Tempo", "TapTempoFunction.TempoDelay", AssignerRegularity.Global7, i, 0, AssignerFunctionLocation.PageSoftKeyMenu)));
                    }

                    effectsMenu.AddChild(tapDelayMenu);
                    if (Options.HasLoudnessMeters)
                    {
                        MenuListNode loudnessMetersNode = ExtractAction("Loudness Meters");
                        List<RegistryLayoutGroupAttribute<string, string>> loudnessAssignerFunctions;
                        loudnessAssignerFunctions = new List<RegistryLayoutGroupAttribute<string, string>>
                        {
                            new RegistryLayoutGroupAttribute<string, string>("Global Start", "LoudnessMeterGlobalStart"),
                            new RegistryLayoutGroupAttribute<string, string>("Global Stop", "LoudnessMeterGlobalStop"),
                            new RegistryLayoutGroupAttribute<string, string>("Global Reset", "LoudnessMeterGlobalReset.PressHold")
                        };
                        // Turns each display-name/function-name pair into a DSP-regular leaf.
                        // Adding a loudness function only needs another pair in the list above.
                        loudnessAssignerFunctions.ForEach(e => loudnessMetersNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(e.DisplayName, e.FnName, AssignerRegularity.DSP, 0, 0, AssignerFunctionLocation.DlSoftKeyMenu, false, "Loudness Meters"))));
                        effectsMenu.AddChild(loudnessMetersNode);
                    }

                    rootAssigner.AddChild(effectsMenu);

                    // Automation is attached to the root before its children are added. The root
                    // holds the node by reference, so the children added later still appear.
                    MenuListNode automationNode = ExtractAction("Automation");
                    rootAssigner.AddChild(automationNode);
                    // Fire Scene is included only after ProcessMethod has run at least once. Until
                    // then, Automation starts with Scene Name.
                    if (this.fireSceneMenu != null)
                    {
                        automationNode.AddChild(this.fireSceneMenu);
                    }

                    automationNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Scene Name", "RenameScene", AssignerRegularity.DSP, 0, 0, AssignerFunctionLocation.PageSoftKeyMenu)));
                    automationNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Group Mode", "Cue Navigator Group Mode", AssignerRegularity.DSP, 0, 0, AssignerFunctionLocation.DlSoftKeyMenu)));

                    MenuListNode showfileNode = ExtractAction("Showfile");
                    rootAssigner.AddChild(showfileNode);
                    showfileNode.AddChild(ReplaceAspect());
                    showfileNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save As", "ShowfileSaveAs", AssignerRegularity.DSP, 0, 0, AssignerFunctionLocation.PageSoftKeyMenu)));
                    
                    if (Options.HasChannelNameOptionSetting)
                    {
                        MenuListNode channelNameAssignerNode = ExtractAction("Channel Name");
                        rootAssigner.AddChild(channelNameAssignerNode);
                        // Skips the Hardware option, so it gets no soft-key entry. Every other
                        // option in use becomes a leaf, with its description as the long text.
                        foreach (ChannelNameOption option in ChannelNameOptionHelper.GetOptionsInUse())
                        {
                            if (option == ChannelNameOption.Hardware)
                            {
                                continue;
                            }

                            channelNameAssignerNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(ChannelNameOptionHelper.GetSoftKeyFunctionMenuItemName(option), ChannelNameOptionHelper.GetSettingFunctionName(option), AssignerRegularity.Null, 0, 0, AssignerFunctionLocation.DlSoftKeyMenu, long_description: option.ToDescription())));
                        }
                    }

                    if (Options.HasMuteSafe)
                    {
                        rootAssigner.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Auto Mute Safe", "AutoMuteSafe", AssignerRegularity.DSP, 0, 0, AssignerFunctionLocation.DlSoftKeyMenu)));
                    }

                    rootAssigner.AddChild(FormatConnection());

                    if (Options.HasSignalSwitchers)
                    {
                        rootAssigner.AddChild(FormContextGroupAttribute.SortImage());
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new Surface Lock leaf built from the surfacelockSwitch descriptor. Each call
        /// creates a separate node.
        /// </summary>
        private MenuListNode ReduceToolbar()
        {
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface Lock", surfacelockSwitch.Name, surfacelockSwitch.Regularity, surfacelockSwitch.Regular, surfacelockSwitch.Index, AssignerFunctionLocation.PageSoftKeyMenu));
        }

        /// <summary>
        /// Returns a new Clear Query leaf built from the querymanagerClearquerySwitch descriptor.
        /// </summary>
        private MenuListNode FormatConnection()
        {
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Clear Query", querymanagerClearquerySwitch.Name, querymanagerClearquerySwitch.Regularity, querymanagerClearquerySwitch.Regular, querymanagerClearquerySwitch.Index, AssignerFunctionLocation.PageSoftKeyMenu));
        }
        
        /// <summary>
        /// Returns a new Save leaf built from the showfileSaveSwitch descriptor. It is placed
        /// before Save As in the Showfile branch.
        /// </summary>
        private MenuListNode ReplaceAspect()
        {
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", showfileSaveSwitch.Name, showfileSaveSwitch.Regularity, showfileSaveSwitch.Regular, showfileSaveSwitch.Index, AssignerFunctionLocation.PageSoftKeyMenu));
        }

        /// <summary>
        /// Replaces the Fire Scene submenu from a new cue list and clears the cached root, so the
        /// next FunctionSelectBranch read rebuilds the tree around the new submenu. Cues are split
        /// into blocks of HostsInNavigatorMenu, and each block becomes a submenu labelled with its
        /// first and last slot.
        /// </summary>
        public void ProcessMethod(CueNavigatorValueEventArgs cueNavigatorValue)
        {
            lock (this.lockObject)
            {
                // Clearing the root under the same lock forces a rebuild. Without this, the cached
                // tree would keep pointing to the previous Fire Scene node.
                this.rootAssigner = null;
                // An empty cue list skips the loop, so Automation then receives a Fire Scene node
                // with no children.
                this.fireSceneMenu = ExtractAction("Fire Scene");

                // Each pass covers one block of slots. With 15 cues, the first pass fills entries
                // 1 to 12. The second pass is labelled "13-24" but fills only entries 13 to 15,
                // because bound caps j at the list count.
                for (int i = 0; i < cueNavigatorValue.CueList.Count; i += HostsInNavigatorMenu)
                {
                    int max = i + HostsInNavigatorMenu;
                    int min = i + 1;
                    int bound = (cueNavigatorValue.CueList.Count > max) ? max : cueNavigatorValue.CueList.Count;
                    MenuListNode fireSceneSubmenu = ExtractAction(min + "-" + max);
                    // j is the 1-based number shown to the user, so the cue is read at j - 1. The
                    // label takes the form "number:scene name", and the item's regular is the
                    // cue's RoutingId.
                    for (int j = min; j <= bound; j++)
                    {
                        string sceneName = cueNavigatorValue.CueList[j - 1].SceneName;
                        string sceneNameToDisplayNd = j + ":" + sceneName;
                        fireSceneSubmenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(sceneNameToDisplayNd, "FireScene", AssignerRegularity.Preferences, cueNavigatorValue.CueList[j - 1].RoutingId, 0, AssignerFunctionLocation.PageSoftKeyMenu, false, sceneName)));
                    }

                    this.fireSceneMenu.AddChild(fireSceneSubmenu);
                }
            }
        }
        #endregion
    }

    /// <summary>
    ///     Used for all functions that do not require an instance index.
    /// </summary>
    internal sealed class SolutionContextGroupAttribute : PageInvokerGroupAttribute
    {
        #region Fields

        /// <summary>
        /// Guards rootAssigner during the lazy build in KvmFunctionsBranch.
        /// </summary>
        private readonly object lockObject = new object();

        private MenuListNode rootAssigner;

        #endregion

        #region Constructors and Destructors

            
        public SolutionContextGroupAttribute()
        {
        }


        #endregion

        #region Public Properties

        /// <summary>
        /// Builds the KVM tree on first access and returns the same cached node afterwards. Nothing
        /// in this class resets it.
        /// </summary>
        public MenuListNode KvmFunctionsBranch
        {
            get
            {
                lock (this.lockObject)
                {
                    if (this.rootAssigner == null)
                    {
                        this.BuildKvmFunctionsBranch();
                    }

                    return this.rootAssigner;
                }
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Builds a KVM routing leaf whose function name is made from its two endpoints. For
        /// example, source UserPc1 and destination Left give "CallUserPc1ToLeft". The label is
        /// passed both as the display name and as the final argument.
        /// </summary>
        private FunctionMenuListNode SetupItem(AssignerRegularity regularity, int regular, string source, string destination, string label)
        {
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem(label, "Call" + source + "To" + destination, regularity, regular, 0, AssignerFunctionLocation.DlSoftKeyMenu, false, null, null, label));
        }

        /// <summary>
        /// Creates one user's submenu with seven routing entries. All entries share the given
        /// regularity and regular, so every entry targets the same user.
        /// </summary>
        private MenuListNode SetupCore(string userName, AssignerRegularity regularity, int regular)
        {
            MenuListNode userNode = ExtractAction(userName);
            userNode.AddChild(this.SetupItem(regularity, regular, "UserPc1", "Left", userName + ": PC1 to L"));
            userNode.AddChild(this.SetupItem(regularity, regular, "UserPc1", "Right", userName + ": PC1 to R"));
            userNode.AddChild(this.SetupItem(regularity, regular, "UserPc2", "Left", userName + ": PC2 to L"));
            userNode.AddChild(this.SetupItem(regularity, regular, "UserPc2", "Right", userName + ": PC2 to R"));
            userNode.AddChild(this.SetupItem(regularity, regular, "AuxInput", "Left", userName + ": Aux to L"));
            userNode.AddChild(this.SetupItem(regularity, regular, "AuxInput", "Right", userName + ": Aux to R"));
            userNode.AddChild(this.SetupItem(regularity, regular, "KeyboardAndMouse", "UserPc1", userName + ": Ext KB & M to PC1"));

            return userNode;
        }

        /// <summary>
        /// Sets rootAssigner before reading KvmFunctionsBranch. The getter then finds a non-null
        /// root and returns it, and because the lock is re-entrant for the thread that already
        /// holds it, no second build starts. Users 1 to 3 map to KvmUser regulars 1 to 3.
        /// </summary>
        private void BuildKvmFunctionsBranch()
        {
            this.rootAssigner = ExtractAction("KVM Functions");
            this.KvmFunctionsBranch.AddChild(this.SetupCore("User 1", AssignerRegularity.KvmUser, 1));
            this.KvmFunctionsBranch.AddChild(this.SetupCore("User 2", AssignerRegularity.KvmUser, 2));
            this.KvmFunctionsBranch.AddChild(this.SetupCore("User 3", AssignerRegularity.KvmUser, 3));
        }
        #endregion
    }

    internal class PackageEditorGroupAttribute : PageInvokerGroupAttribute
    {
        #region Constructors and Destructors

        public PackageEditorGroupAttribute()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a new MIDI Event Reset leaf on each call, so callers that add it to several
        /// menus get distinct nodes.
        /// </summary>
        public MenuListNode InsertMemory()
        {
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("MIDI Event Reset", "MidiReset", AssignerRegularity.DSP, 0, 0, AssignerFunctionLocation.DlSoftKeyMenu));
        }

        #endregion
    }

    /// <summary>
    /// Used for all functions that do not require an instance index.
    /// </summary>
    internal sealed class StoreEventArgsGroupAttribute : PageInvokerGroupAttribute
    {
        #region Fields

        /// <summary>
        /// Guards statusMessagesNode during the lazy build in StatusFunctionsBranch.
        /// </summary>
        private readonly object lockObject = new object();

        private MenuListNode statusMessagesNode;

        #endregion

        #region Constructors and Destructors

        public StoreEventArgsGroupAttribute()
        {
        }



        #endregion

        #region Public Properties

        /// <summary>
        /// Builds the status tree on first access and returns the same cached node afterwards.
        /// </summary>
        public MenuListNode StatusFunctionsBranch
        {
            get
            {
                lock (this.lockObject)
                {
                    if (this.statusMessagesNode == null)
                    {
                        this.BuildStatusFunctionsBranch();
                    }

                    return this.statusMessagesNode;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The null check repeats the getter's test, so a second call leaves the existing node
        /// unchanged.
        /// </summary>
        private void BuildStatusFunctionsBranch()
        {
            if (this.statusMessagesNode == null)
            {
                this.statusMessagesNode = ExtractAction("Status Messages");

                SoftKeyFunctionMenuItem sampleRateMenu = new SoftKeyFunctionMenuItem("Error Status", "StatusBarListenerOutput", AssignerRegularity.DSP, 0, 0, AssignerFunctionLocation.DlSoftKeyMenu, false, null, null, "Error Status Bar Message");
                this.statusMessagesNode.AddChild(new FunctionMenuListNode(sampleRateMenu));

                // The four power-supply entries are added only when this option is set. Otherwise
                // the branch holds the error-status entry alone.
                if (Options.SupportsDspPsuStatusMessages)
                {
                    SoftKeyFunctionMenuItem mainMainPsuMenu = new SoftKeyFunctionMenuItem("T-Engine 1 - PSU A", "MainDspMainPsuOutput", AssignerRegularity.DSP, 0, 0, AssignerFunctionLocation.DlSoftKeyMenu, false, null, null, "Tempest Engine 1 - PSU A");
                    this.statusMessagesNode.AddChild(new FunctionMenuListNode(mainMainPsuMenu));

                    SoftKeyFunctionMenuItem mainBackupPsuMenu = new SoftKeyFunctionMenuItem("T-Engine 1 - PSU B", "MainDspBackupPsuOutput", AssignerRegularity.DSP, 0, 0, AssignerFunctionLocation.DlSoftKeyMenu, false, null, null, "Tempest Engine 1 - PSU B");
                    this.statusMessagesNode.AddChild(new FunctionMenuListNode(mainBackupPsuMenu));

                    SoftKeyFunctionMenuItem backupMainPsuMenu = new SoftKeyFunctionMenuItem("T-Engine 2 - PSU A", "BackupDspMainPsuOutput", AssignerRegularity.DSP, 0, 0, AssignerFunctionLocation.DlSoftKeyMenu, false, null, null, "Tempest Engine 2 - PSU A");
                    this.statusMessagesNode.AddChild(new FunctionMenuListNode(backupMainPsuMenu));

                    SoftKeyFunctionMenuItem backupBackupPsuMenu = new SoftKeyFunctionMenuItem("T-Engine 2 - PSU B", "BackupDspBackupPsuOutput", AssignerRegularity.DSP, 0, 0, AssignerFunctionLocation.DlSoftKeyMenu, false, null, null, "Tempest Engine 2 - PSU B");
                    this.statusMessagesNode.AddChild(new FunctionMenuListNode(backupBackupPsuMenu));
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Hosts a recorder. Its two child controls push the rehearse state and the recorder number
    /// into the RecorderViewModel, and IHostsRecorder requests are routed back through those same
    /// controls.
    /// </summary>
    internal class ClientTypeGroupAttribute : ContainerViewModel, IHostsRecorder, ILoadsInAssignerScope
    {
        #region Fields

        private NameViewModel name;
        private LedSwitchAssignerControlViewModel rehearseModeState;

        private RealAsIntAssignerControlViewModel recorderNumber;

        private RecorderViewModel recorder;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the ClientTypeGroupAttribute class.
        /// </summary>
        public ClientTypeGroupAttribute(string hostName)
        {
            // The fields are assigned inside the array initializer, so all four are set before the
            // event wiring below. The recorder is given this host and the text "Free Route".
            this.AddChildren(
                new PRIRORA.UIFramework.ViewModel[] { name = new NameViewModel(), Recorder = new RecorderViewModel(this, "Free Route"), rehearseModeState = new LedSwitchAssignerControlViewModel(), recorderNumber = new RealAsIntAssignerControlViewModel() });

            // Subscribes to the change event, then pushes the control's current value once
            // directly. The recorder therefore starts with the present value and also follows
            // later changes. The LED state is handled the same way below.
            this.recorderNumber.RealAsIntValueChanged += new EventHandler(this.RecorderNumberValueChanged);
            this.Recorder.DeleteCommandAndAttachConnection(this.recorderNumber.RealAsIntValue);

            this.rehearseModeState.BoolLedStateChanged += new EventHandler(this.RehearseModeStateLedStateChanged);
            this.Recorder.InsertAssemblyAndAttachConnection(this.rehearseModeState.BoolLedState);

            // Shows the host name passed to the constructor in the name view model.
            this.name.Display(hostName);
        }

        #endregion

        #region Public Properties

        public RecorderViewModel Recorder
        {
            get
            {
                return this.recorder;
            }

            private set
            {
                this.recorder = value;
            }
        }

        #endregion

        #region Explicit Interface Properties

        NameViewModel IHostsRecorder.Name
        {
            get
            {
                return this.name;
            }
        }

        #endregion

        #region Explicit Interface Methods

        void IHostsRecorder.RequestSetRehearseModeState(bool state)
        {
            // This executes the control's On command when the state argument asks for on, and
            // sends the control off otherwise.
            if (state)
                this.rehearseModeState.ActualOnCommand.Execute(null);
            else
                this.rehearseModeState.SendOff();
        }

        /// <summary>
        /// Only requests the new value. The recorder receives the number through
        /// RecorderNumberValueChanged when the control reports a change.
        /// </summary>
        void IHostsRecorder.RequestSetRecorderNumber(int number)
        {
            this.recorderNumber.RequestSetValue(number);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Relies on the sender being a RealAsIntAssignerControlViewModel, and forwards that
        /// control's current value to the recorder.
        /// </summary>
        private void RecorderNumberValueChanged(object sender, EventArgs e)
        {
            RealAsIntAssignerControlViewModel source = sender as RealAsIntAssignerControlViewModel;
            this.Recorder.DeleteCommandAndAttachConnection(source.RealAsIntValue);
        }

        /// <summary>
        /// Mirrors the LED's boolean state into the recorder's Rehearse display. Relies on the
        /// sender being a LedSwitchAssignerControlViewModel.
        /// </summary>
        private void RehearseModeStateLedStateChanged(object sender, EventArgs e)
        {
            LedSwitchAssignerControlViewModel source = sender as LedSwitchAssignerControlViewModel;
            this.Recorder.Rehearse.Display(source.BoolLedState);
        }

        /// <summary>
        /// Registers the two assigner controls with the scope, keyed by the names given here.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                {
                        { this.rehearseModeState, "RehearseModeState" }, { this.recorderNumber, "RecorderNumber" }
                });
        }

        /// <summary>
        /// Reads the field once into a local, so the null test and the string use the same value
        /// even if Dispose clears the field. After disposal, it falls back to the base class text.
        /// </summary>
        public override string ToString()
        {
            NameViewModel currentName = this.name;
            return (currentName == null) ? base.ToString() : currentName + " Recorder host";
        }

        /// <summary>
        /// Drops the references to the child controls when disposing. Base disposal runs in the
        /// finally block, so it happens however the try block ends.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.name = null;
                    this.rehearseModeState = null;
                    this.recorderNumber = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
