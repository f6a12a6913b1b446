/*
 * Builds menu trees of soft-key functions, where each leaf is a FunctionMenuListNode wrapping a
 * SoftKeyFunctionMenuItem that names a function string, an AssignerRegularity, an index and a
 * location. The branches that appear depend on Options flags, which are read each time a tree is
 * built, except in LineEditorToolbarProvider, which reads them once in its static constructor.
 * MenuItemTypeToolbarProvider keeps a Fire Scene node built from a cue list by UncheckProcess, and
 * OpenQueue picks it up under the same lock, so UncheckProcess must run first for that branch to
 * appear. LineEditorToolbarProvider fills a per-regularity cache in ExtractDomain that
 * UnregisterDomain later reads. TemplateQueueToolbarProvider builds its KVM branch lazily on first
 * access.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    using Options = global::Options.Options;

    /// <summary>
    /// Assembles the main Console Functions tree in OpenQueue and keeps a paged Fire Scene branch
    /// that UncheckProcess rebuilds from cue navigator data.
    /// </summary>
    internal class MenuItemTypeToolbarProvider : DomainManagerToolbarProvider
    {
        /// <summary>
        /// Page size for the Fire Scene branch: each sub-node built by UncheckProcess holds at most
        /// this many scenes. As a public const, its value is compiled into any code that references
        /// it.
        /// </summary>
        public const int sessionDisposed = 12;

        /// <summary>
        /// Asks PathLabelsMonitor to track the TB regularity, under the same HasTalkbackGroups
        /// check that OpenQueue uses before it reads TB labels through
        /// PathLabelsMonitor.GetPathLabel.
        /// </summary>
        public void PublishEditor()
        {
            if (Options.HasTalkbackGroups)
            {
                PathLabelsMonitor.MonitorRegularities(
                    new[]
                    {
                        AssignerRegularity.TB
                    });
            }
        }

        /// <summary>
        /// Builds a fresh root on every call. Sections guarded by an Options flag are left out
        /// completely when the flag is false, so a new optional section needs its flag check around
        /// both its creation and its AddChild. The one shared piece is fireSceneNode, which is
        /// inserted as the same instance into every tree built between two UncheckProcess calls.
        /// </summary>
        internal MenuListNode OpenQueue()
        {
            #region Console functions

            // Every section below is attached to this node. Children are added in the order the
            // AddChild calls run.
            MenuListNode root = UpdateVector("Console Functions");

            #region Solo setup

            var soloSetup = UpdateVector("Solo Setup");

            // Index 0 and the UserKeys location. The three trailing nulls leave the optional
            // string arguments unset.
            soloSetup.AddChild(
                new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "SIP",
                            "SoloInPlaceEnable",
                            AssignerRegularity.SWM,
                            0,
                            0,
                            AssignerFunctionLocation.UserKeys,
                            false,
                            null,
                            null,
                            null)));
            // Additive Solo A and B share one function name and the SS regularity, and differ only
            // in index, 1 versus 2.
            soloSetup.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Additive Solo A",
                        "AdditiveSolo",
                        AssignerRegularity.SS,
                        1,
                        0,
                        AssignerFunctionLocation.UserKeys,
                        false,
                        null,
                        null,
                        null)));
            soloSetup.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Additive Solo B",
                        "AdditiveSolo",
                        AssignerRegularity.SS,
                        2,
                        0,
                        AssignerFunctionLocation.UserKeys,
                        false,
                        null,
                        null,
                        null)));
            // Each index that SS.AllRegulars yields gets its own submenu of four feed-point
            // choices, and every choice carries that index.
            foreach (var index in AssignerRegularity.SS.AllRegulars())
            {
                // Maps the index to a letter, wrapping every 26: index 1 gives (0 % 26) = 0, which
                // is 'A'; index 3 gives 'C'; index 27 gives 'A' again.
                var letter = (char)('A' + (ushort)((index - 1) % 26));
                string name = "Solo " + letter;
                // The caption reads, for example, "Solo C Default Feed Point". The same "Solo C"
                // name is also passed to each child as the later string argument.
                var regIndex = UpdateVector(name + " Default Feed Point");
                regIndex.AddChild(
                    new FunctionMenuListNode(
                            new SoftKeyFunctionMenuItem(
                                "None",
                                "MainSoloFeedNone",
                                AssignerRegularity.SS,
                                index,
                                0,
                                AssignerFunctionLocation.UserKeys,
                                false,
                                name,
                                null,
                                null)));
                regIndex.AddChild(
                    new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Pre Fader",
                            "MainSoloFeedPreFader",
                            AssignerRegularity.SS,
                            index,
                            0,
                            AssignerFunctionLocation.UserKeys,
                            false,
                            name,
                            null,
                            null)));
                regIndex.AddChild(
                    new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Post All",
                            "MainSoloFeedPostAll",
                            AssignerRegularity.SS,
                            index,
                            0,
                            AssignerFunctionLocation.UserKeys,
                            false,
                            name,
                            null,
                            null)));
                regIndex.AddChild(
                    new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Toggle Pre/Post",
                            "MainSoloFeedTogglePostAll",
                            AssignerRegularity.SS,
                            index,
                            0,
                            AssignerFunctionLocation.UserKeys,
                            false,
                            name,
                            null,
                            null)));
                // The submenu is attached only after all four of its children are added, so Solo
                // Setup receives it complete.
                soloSetup.AddChild(regIndex);
            }
            root.AddChild(soloSetup);

            #endregion

            #region Tile Setup

            MenuListNode tileSetup = UpdateVector("Tile Setup");

            // The four Tile Setup items all use SWC, index 0 and the Menu location, and differ
            // only in caption and function name.
            tileSetup.AddChild(
                new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Screen Follow Select",
                            "ScreenFollowSelectMode",
                            AssignerRegularity.SWC,
                            0,
                            0,
                            AssignerFunctionLocation.Menu,
                            false,
                            null,
                            null,
                            null)));

            tileSetup.AddChild(
                new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Link Channel Control Tile",
                            "FocusLockMode",
                            AssignerRegularity.SWC,
                            0,
                            0,
                            AssignerFunctionLocation.Menu,
                            false,
                            null,
                            null,
                            null)));
                
            tileSetup.AddChild(
                new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Query To Focus Fader",
                            "ShowQueryOnFocusFader",
                            AssignerRegularity.SWC,
                            0,
                            0,
                            AssignerFunctionLocation.Menu,
                            false,
                            null,
                            null,
                            null)));
                
            tileSetup.AddChild(
                new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Lock To User Keys",
                            "KeypadLockMode",
                            AssignerRegularity.SWC,
                            0,
                            0,
                            AssignerFunctionLocation.Menu,
                            false,
                            null,
                            null,
                            null)));

            // Path Label LCD is nested inside Tile Setup rather than placed under the root. Its
            // items use the shorter constructor without the optional trailing arguments.
            var pathLabelLcd = UpdateVector("Path Label LCD");

            pathLabelLcd.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Show Info",
                        "LcdShowTypeInfoSwitch",
                        AssignerRegularity.SWC,
                        0,
                        0,
                        AssignerFunctionLocation.Menu)));

            pathLabelLcd.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Show Solo",
                        "LcdShowTypeSoloSwitch",
                        AssignerRegularity.SWC,
                        0,
                        0,
                        AssignerFunctionLocation.Menu)));

            tileSetup.AddChild(pathLabelLcd);

            root.AddChild(tileSetup);

            // Channel View Options exists only when HasKvmCard is set. When it is, the branch is
            // placed after Tile Setup and before Follow Setup.
            if(Options.HasKvmCard)
            {
                var channelViewOptions = UpdateVector("Channel View Options");

                channelViewOptions.AddChild(
                    new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Anchor Channel View",
                            "AnchorChannelViewFunction",
                            AssignerRegularity.SWC,
                            0,
                            0,
                            AssignerFunctionLocation.Menu)));

                root.AddChild(channelViewOptions);
            }

            var followSetup = UpdateVector("Follow Setup");

            followSetup.AddChild(
                new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Follow Mode On/Off",
                            "SwitchFollowingActive",
                            AssignerRegularity.SWC,
                            0,
                            0,
                            AssignerFunctionLocation.Menu,
                            false,
                            null,
                            null,
                            null)));
                
            root.AddChild(followSetup);

            var externalScreen = UpdateVector("External Screen");

            externalScreen.AddChild(
                new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Overview",
                            Options.IsLiveFamily ? "SelectOverview" : "SelectOverviewScreen",
                            AssignerRegularity.SWM,
                            0,
                            0,
                            AssignerFunctionLocation.Menu,
                            false,
                            null,
                            null,
                            null)));
            externalScreen.AddChild(
                new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Automation",
                            Options.IsLiveFamily ? "SelectAutomation" : "SelectAutomationScreen",
                            AssignerRegularity.SWM,
                            0,
                            0,
                            AssignerFunctionLocation.Menu,
                            false,
                            null,
                            null,
                            null)));

            root.AddChild(externalScreen);

            #endregion

            

            // Nodes built by the static NodeTreeToolbarProvider.PublishSelection and by the local
            // surface-lock helper are inserted here, between External Screen and Effects.
            root.AddChild(NodeTreeToolbarProvider.PublishSelection());
            root.AddChild(CreateSurfaceLockNode());

            #region Export

            // The node captioned "Effects" holds Tempo Link and, when the option is on, Loudness
            // Meters.
            MenuListNode exportData = UpdateVector("Effects");

            var tempoSend = UpdateVector("Tempo Link");

            // Both bounds are inclusive. If Min returned 1 and Max returned 4, this would add
            // "Rack 1 Tap Tempo" through "Rack 4 Tap Tempo", each with FX and its own index i.
            for (
                var i = AssignerRegularityHelper.Min(AssignerRegularity.FX);
                i <= AssignerRegularityHelper.Max(AssignerRegularity.FX);
                i++)
            {
                tempoSend.AddChild(
                    new FunctionMenuListNode(
                            new SoftKeyFunctionMenuItem(
                                "Rack " + i + " Tap Tempo",
                                "TapTempoFunction.TempoDelay",
                                AssignerRegularity.FX,
                                i,
                                0,
                                AssignerFunctionLocation.Menu)));
            }

            exportData.AddChild(tempoSend);

            if (Options.HasLoudnessMeters)
            {
                var loudnessMeters = UpdateVector("Loudness Meters");

                // Pairs each caption with its function name. Only Global Reset carries the
                // ".PressHold" suffix. All three items are built identically apart from these two
                // strings, with "Loudness Meters" in the later string slot.
                var meterFunctions = new[]
                {
                    new { DisplayName = "Global Start", FnName = "LoudnessMeterGlobalStart" }, 
                    new { DisplayName = "Global Stop", FnName = "LoudnessMeterGlobalStop" },
                    new { DisplayName = "Global Reset", FnName = "LoudnessMeterGlobalReset.PressHold" }
                };

                foreach (var meterFunction in meterFunctions)
                {
                    loudnessMeters.AddChild(
                        new FunctionMenuListNode(
                                new SoftKeyFunctionMenuItem(
                                    meterFunction.DisplayName,
                                    meterFunction.FnName,
                                    AssignerRegularity.SWM,
                                    0,
                                    0,
                                    AssignerFunctionLocation.UserKeys,
                                    false,
                                    "Loudness Meters",
                                    null,
                                    null)));
                }

                exportData.AddChild(loudnessMeters);
            }

            root.AddChild(exportData);

            #endregion

            #region Psapshots

            var snapshots = UpdateVector("Automation");
            root.AddChild(snapshots);

            // UncheckProcess assigns and fills fireSceneNode while holding this lock, so waiting
            // here means the node is either absent or fully built. When UncheckProcess has not yet
            // run, Automation gets no Fire Scene entry.
            lock (syncRoot)
            {
                if (fireSceneNode != null)
                {
                    // When present, Fire Scene is added before the Scene Name and Group Mode calls
                    // below.
                    snapshots.AddChild(fireSceneNode);
                }
            }

            snapshots.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Scene Name",
                        "RenameScene",
                        AssignerRegularity.SWM,
                        0,
                        0,
                        AssignerFunctionLocation.Menu)));

            // Group Mode is placed on UserKeys, while Scene Name sits on Menu.
            snapshots.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Group Mode",
                        "Cue Navigator Group Mode",
                        AssignerRegularity.SWM,
                        0,
                        0,
                        AssignerFunctionLocation.UserKeys)));
            #endregion

            #region Showfile

            var showfileOps = UpdateVector("Showfile");
            root.AddChild(showfileOps);
            // The Save item comes from showfileSaveFunction and is added before Save As.
            showfileOps.AddChild(CreateShowfileSaveNode());
            

            showfileOps.AddChild(
                new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Save As",
                            "ShowfileSaveAs",
                            AssignerRegularity.SWM,
                            0,
                            0,
                            AssignerFunctionLocation.Menu)));

            #endregion

            #region Channel Name

            if(Options.HasChannelNameOptionSetting)
            {
                var channelNameRoot = UpdateVector("Channel Name");
                root.AddChild(channelNameRoot);

                // Walks ChannelNameOptionHelper.PriorityOrder and skips None. The caption and
                // function name come from the helper, and the option's description fills the later
                // string argument.
                foreach(var option in ChannelNameOptionHelper.PriorityOrder)
                {
                    if(option != ChannelNameOption.None)
                    {
                        channelNameRoot.AddChild(
                            new FunctionMenuListNode(
                                new SoftKeyFunctionMenuItem(
                                    ChannelNameOptionHelper.GetSoftKeyFunctionMenuItemName(option),
                                    ChannelNameOptionHelper.GetSettingFunctionName(option),
                                    AssignerRegularity.SWC,
                                    0,
                                    0,
                                    AssignerFunctionLocation.UserKeys,
                                    false,
                                    null,
                                    option.ToDescription())));
                    }
                }
            }

            #endregion

            #region Mute Safe

            // The two mute-safe items go directly under the root rather than into a submenu.
            if(Options.HasMuteSafe)
            {
                root.AddChild(
                    new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Auto Mute Safe",
                            "AutoMuteSafe",
                            AssignerRegularity.SWM,
                            0,
                            0,
                            AssignerFunctionLocation.UserKeys)));
                root.AddChild(
                    new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Temporary Auto Mute Safe",
                            "TempAutoMuteSafe",
                            AssignerRegularity.SWM,
                            0,
                            0,
                            AssignerFunctionLocation.UserKeys)));
            }

            #endregion

            #region Clear Query

            root.AddChild(CreateClearQueryNode());

            #endregion

            if (Options.HasSignalSwitchers)
            {
                root.AddChild(EmulatorStackToolbarProvider.ChangeActivator());
            }

            // Added when either option is set. Only one node is added even when both are set.
            if(Options.SupportsRedundantDsp || Options.SupportsBackupAudioServer)
            {
                root.AddChild(ViewEventArgsToolbarProvider.ChangeActivator());
            }

            if(Options.HasTalkbackGroups)
            {
                var talkbackRoot = UpdateVector("Talkback Groups");

                // Indices come from TB.AllRegulars. Each item passes the loop index as its index
                // and 0 as the following argument.
                foreach(int index in AssignerRegularity.TB.AllRegulars())
                {
                    const AssignerRegularity regularity = AssignerRegularity.TB;
                    const int regular = 0;
                    // Falls back to "Group N" when the monitor has no label, so index 2 without a
                    // label yields the caption "Group 2 IN".
                    string channelLabel = PathLabelsMonitor.GetPathLabel(regularity, index)
                        ?? string.Format("Group {0}", index);
                    // Unlike most items here, this one passes true for the boolean argument,
                    // repeats the label in the first optional string, and adds "TB IN" in the
                    // last.
                    talkbackRoot.AddChild(
                        new FunctionMenuListNode(
                            new SoftKeyFunctionMenuItem(
                                channelLabel + " IN",
                                "Momentary.TalkbackGroupIn",
                                regularity,
                                index,
                                regular,
                                AssignerFunctionLocation.UserKeys,
                                true,
                                channelLabel,
                                null,
                                "TB IN")));
                }

                root.AddChild(talkbackRoot);
            }

            if(Options.HasAutomationRecallProtectMode)
            {
                root.AddChild(
                    new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Channel View Edit Safe Mode",
                            "AutomationRecallProtectMode",
                            AssignerRegularity.SWC,
                            0,
                            0,
                            AssignerFunctionLocation.Menu)));
            }

            // IO Functions is always added, whatever the options. Its single item uses a
            // ".PressHold" function name.
            var ioFunctions = UpdateVector("IO Functions");

            ioFunctions.AddChild(
                new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Recalibrate All",
                            "RecalibrateAllOwned.PressHold",
                            AssignerRegularity.SWM,
                            0,
                            0,
                            AssignerFunctionLocation.UserKeys,
                            false,
                            null,
                            null,
                            "Recalibrate all owned Mic inputs")));
            root.AddChild(ioFunctions);

            #endregion

            // Sections the options turn off leave no empty placeholder nodes in the returned tree.
            return root;
        }

        /// <summary>
        /// Builds the node from surfaceLockFunction, passing its Regular into the fourth
        /// constructor argument and its Index into the fifth. The two helpers below follow the same
        /// pattern.
        /// </summary>
        private MenuListNode CreateSurfaceLockNode()
        {
            return new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Surface Lock",
                        surfaceLockFunction.Name,
                        surfaceLockFunction.Regularity,
                        surfaceLockFunction.Regular,
                        surfaceLockFunction.Index,
                        AssignerFunctionLocation.Menu));
        }

        private MenuListNode CreateClearQueryNode()
        {
            return new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "Clear Query",
                    clearQueryFunction.Name,
                    clearQueryFunction.Regularity,
                    clearQueryFunction.Regular,
                    clearQueryFunction.Index,
                    AssignerFunctionLocation.Menu));
        }

        private MenuListNode CreateShowfileSaveNode()
        {
            return new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "Save",
                    showfileSaveFunction.Name,
                    showfileSaveFunction.Regularity,
                    showfileSaveFunction.Regular,
                    showfileSaveFunction.Index,
                    AssignerFunctionLocation.Menu));
        }

        /// <summary>
        /// Each FunctionId is created once per provider instance with index values 0 and 0, and
        /// each menu build reads its Name, Regularity, Regular and Index.
        /// </summary>
        private readonly FunctionId surfaceLockFunction = new FunctionId("SurfaceLockSwitch", AssignerRegularity.SWC, 0, 0);

        private readonly FunctionId showfileSaveFunction = new FunctionId("ShowfileSaveSwitch", AssignerRegularity.SWM, 0, 0);

        private readonly FunctionId clearQueryFunction = new FunctionId("QueryManager.ClearQuery", AssignerRegularity.SWC, 0, 0);

        /// <summary>
        /// Stays null until the first UncheckProcess call, and each later call replaces it. Reads
        /// and writes go through syncRoot.
        /// </summary>
        private MenuListNode fireSceneNode;
        private readonly object syncRoot = new object();

        /// <summary>
        /// Rebuilds the Fire Scene branch from the cue list in pages of sessionDisposed scenes. An
        /// empty list still leaves a non-null node with no children, which OpenQueue then adds as
        /// an empty entry.
        /// </summary>
        public void UncheckProcess(CueNavigatorValueEventArgs cueNavigatorArgs)
        {
            lock (syncRoot)
            {
                // The new node is assigned before it is filled. This is safe for readers only
                // because OpenQueue takes the same lock before reading the field.
                fireSceneNode = UpdateVector("Fire Scene");

                // Steps i by 12. With 30 cues, i takes the values 0, 12 and 24, giving pages that
                // hold cues 1–12, 13–24 and 25–30.
                for (var i = 0; i < cueNavigatorArgs.CueList.Count; i += sessionDisposed)
                {
                    var endIndex = i + sessionDisposed;
                    var firstIndex = i + 1;
                    // Clamps the last 1-based position to the list size. With 30 cues and i = 24,
                    // endIndex is 36 and lastIndex is 30.
                    var lastIndex = cueNavigatorArgs.CueList.Count > endIndex ? endIndex : cueNavigatorArgs.CueList.Count;
                    // The page caption joins firstIndex and endIndex, for example "13-24".
                    MenuListNode handle = UpdateVector(firstIndex + "-" + endIndex);
                    for (var index = firstIndex; index <= lastIndex; index++)
                    {
                        // Positions are 1-based for display, so index - 1 reads the list. The
                        // label for the third cue reads "3:" followed by its scene name.
                        var sceneName = cueNavigatorArgs.CueList[index - 1].SceneName;
                        var nameLabel = index + ":" + sceneName;
                        handle.AddChild(
                            new FunctionMenuListNode(
                                new SoftKeyFunctionMenuItem(
                                    nameLabel,
                                    "FireScene",
                                    AssignerRegularity.CUE,
                                    cueNavigatorArgs.CueList[index - 1].RoutingId,
                                    0,
                                    AssignerFunctionLocation.Menu,
                                    false,
                                    sceneName)));
                    }
                    fireSceneNode.AddChild(handle);
                }
            }
        }
    }

    /// <summary>
    /// Builds one fader-gain menu per path regularity from the path number map and caches the
    /// non-empty ones for UnregisterDomain to return.
    /// </summary>
    internal sealed class LineEditorToolbarProvider : DomainManagerToolbarProvider
    {
        /// <summary>
        /// Page size passed to FragmentNodeItems when a regularity node is stored. As a public
        /// const, its value is compiled into referencing code.
        /// </summary>
        public const int currentTimer = 12;

        /// <summary>
        /// Registers every regularity chosen by the static constructor with PathLabelsMonitor, so
        /// GetCaption reads labels for the same set.
        /// </summary>
        public void PublishEditor()
        {
            PathLabelsMonitor.MonitorRegularities(regularities);
        }

        /// <summary>
        /// Fixed once at type initialisation. The Options values read then decide the set for the
        /// life of the process, and later changes to them are not reflected.
        /// </summary>
        private static readonly AssignerRegularity[] regularities;
        static LineEditorToolbarProvider()
        {
            List<AssignerRegularity> list;
            // Without dry paths there are four base regularities. With them, each base one is
            // followed by its DRY counterpart, giving eight.
            if (!Options.HasDryPaths)
            {
                list = new List<AssignerRegularity>
                {
                    AssignerRegularity.MON,
                    AssignerRegularity.AUX,
                    AssignerRegularity.LINE,
                    AssignerRegularity.PC
                };
            }
            else
            {
                list = new List<AssignerRegularity>
                {
                    AssignerRegularity.MON,
                    AssignerRegularity.DRYMON,
                    AssignerRegularity.AUX,
                    AssignerRegularity.DRYAUX,
                    AssignerRegularity.LINE,
                    AssignerRegularity.DRYLINE,
                    AssignerRegularity.PC,
                    AssignerRegularity.DRYPC
                };
            }
            // baseList refers to the same list object, so the optional additions below extend the
            // list chosen above, in a fixed order.
            var baseList = list;
            if (Options.HasMatrices)
            {
                baseList.Add(AssignerRegularity.Mtx);
            }

            if (Options.HasTalkbackPaths)
            {
                baseList.Add(AssignerRegularity.TBOUT);
            }

            if (Options.HasSoloBussesAndChans)
            {
                baseList.Add(AssignerRegularity.SSOUT);
            }

            if (Options.HasTrackBusPaths)
            {
                baseList.Add(AssignerRegularity.TKBUS);
            }

            if (Options.HasMixMinusPaths)
            {
                baseList.Add(AssignerRegularity.MMO);
            }

            // FXRET is always included and always comes last.
            baseList.Add(AssignerRegularity.FXRET);
            regularities = baseList.ToArray();
        }

        /// <summary>
        /// Keyed by regularity. ExtractRegularity sets or removes an entry on each pass, so an
        /// entry is present only for a regularity that produced fader items on its latest
        /// extraction.
        /// </summary>
        private Dictionary<AssignerRegularity, MenuListNode> regularityNodes = new Dictionary<AssignerRegularity, MenuListNode>();

        /// <summary>
        /// Prefers the monitor's label for the regular index. When there is none, it falls back to
        /// the display number formatted with the invariant culture, so 7 becomes "7" under any
        /// locale.
        /// </summary>
        private static string GetCaption(AssignerRegularity regularity, int regular, int displayNumber)
        {
            return PathLabelsMonitor.GetPathLabel(regularity, regular)
                ?? displayNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns cached nodes in the order of the regularities array and skips missing entries
        /// and nodes with no children. Before ExtractDomain has run, the result is an empty list.
        /// </summary>
        public List<MenuListNode> UnregisterDomain()
        {
            var result = new List<MenuListNode>();
            foreach (var regularity in regularities)
            {
                MenuListNode menuItem;
                if (regularityNodes.TryGetValue(regularity, out menuItem) 
                    && menuItem.ReadOnlyChildren.Count > 0)
                {
                    result.Add(menuItem);
                }
            }
            return result;
        }

        /// <summary>
        /// Rebuilds every regularity in array order. A regularity left with no fader items loses
        /// its cached node.
        /// </summary>
        public void ExtractDomain()
        {
            foreach (var regularity in regularities)
            {
                ExtractRegularity(regularity);
            }
        }

        /// <summary>
        /// A new node is built on every call, and the cache entry is replaced or removed at the
        /// end, never merged with an earlier one.
        /// </summary>
        private void ExtractRegularity(AssignerRegularity regularity)
        {
            // Returns at once for a regularity outside the static set. Calls from ExtractDomain
            // always pass a member of the set.
            if(!regularities.Contains(regularity))
            {
                return;
            }

            regularityNodes = regularityNodes ?? new Dictionary<AssignerRegularity, MenuListNode>();

            MenuListNode handle = UpdateVector(regularity.LongLabel());

            // lookup translates a display number into the regular index used for labels and for
            // the function item.
            var lookup = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);

            var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

            // Walks display positions 1..visibleDisplayNumbers.Count; each display number must be
            // a key in lookup.
            for (int numOfItems = visibleDisplayNumbers.Count, regIndex = 1; regIndex <= numOfItems; regIndex++)
            {
                // Visible display numbers need not be contiguous. With [1, 2, 5], this produces
                // items for lookup[1], lookup[2] and lookup[5], and falls back to the captions
                // "1", "2" and "5" when there are no labels.
                var displayNumber = visibleDisplayNumbers[regIndex - 1];
                var dataIndex = lookup[displayNumber];
                var caption = GetCaption(regularity, dataIndex, displayNumber);

                // The fader check depends only on the regularity, so it gives the same answer on
                // every pass of the loop. When it is false, no items are added and the cache entry
                // is removed below.
                if(PathRegularityConfig.HasFader(regularity))
                {
                    // "FaderGain" on UserKeys, passing true and repeating the caption in the first
                    // optional string slot.
                    var fadeInCommand = new SoftKeyFunctionMenuItem(
                        caption,
                        "FaderGain",
                        regularity,
                        dataIndex,
                        0,
                        AssignerFunctionLocation.UserKeys,
                        true,
                        caption);
                    handle.AddChild(
                        new FunctionMenuListNode(
                            fadeInCommand));
                }
            }
            // Stores only nodes that have children, split into pages of currentTimer (12) items. A
            // regularity with no fader items has any node stored for it earlier removed.
            if (handle.HasSubMenu)
            {
                regularityNodes[regularity] = handle.FragmentNodeItems(visibleDisplayNumbers, currentTimer);
            }
            else
            {
                regularityNodes.Remove(regularity);
            }
        }
    }

    /// <summary>
    /// Supplies a KVM Functions branch with one submenu per user. The branch is built lazily and
    /// then kept for later reads.
    /// </summary>
    internal sealed class TemplateQueueToolbarProvider : DomainManagerToolbarProvider
    {
        private MenuListNode kvmFunctionsNode;
        private readonly object syncRoot = new object();
        /// <summary>
        /// The first read builds the branch under syncRoot, and every later read returns the same
        /// node. Concurrent first reads wait on the lock, so the branch is built only once.
        /// </summary>
        public MenuListNode KvmFunctionsBranch
        {
            get
            {
                lock (syncRoot)
                {
                    if (kvmFunctionsNode == null)
                    {
                        BuildKvmFunctionsBranch();
                    }
                    return kvmFunctionsNode;
                }
            }
        }

        /// <summary>
        /// Composes the function name from source and destination. For example, "UserPc2" and
        /// "Right" give "CallUserPc2ToRight". The label is used both as the caption and as the last
        /// string argument.
        /// </summary>
        private FunctionMenuListNode CreateKvmFunctionNode(AssignerRegularity regularity, int regular, string source, string destination, string label)
        {
            return new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        label,
                        "Call" + source + "To" + destination,
                        regularity,
                        regular,
                        0,
                        AssignerFunctionLocation.UserKeys,
                        false,
                        null,
                        null,
                        label));
        }
        /// <summary>
        /// Adds seven items for one user: each of PC1, PC2 and Aux to the left and right, plus the
        /// external keyboard and mouse to PC1. All seven carry the given regularity and regular.
        /// </summary>
        private MenuListNode CreateUserBranch(string userName, AssignerRegularity regularity, int regular)
        {
            MenuListNode handle = UpdateVector(userName);
            handle.AddChild(CreateKvmFunctionNode(regularity, regular, "UserPc1", "Left", userName + ": PC1 to L"));
            handle.AddChild(CreateKvmFunctionNode(regularity, regular, "UserPc1", "Right", userName + ": PC1 to R"));
            handle.AddChild(CreateKvmFunctionNode(regularity, regular, "UserPc2", "Left", userName + ": PC2 to L"));
            handle.AddChild(CreateKvmFunctionNode(regularity, regular, "UserPc2", "Right", userName + ": PC2 to R"));
            handle.AddChild(CreateKvmFunctionNode(regularity, regular, "AuxInput", "Left", userName + ": Aux to L"));
            handle.AddChild(CreateKvmFunctionNode(regularity, regular, "AuxInput", "Right", userName + ": Aux to R"));
            handle.AddChild(CreateKvmFunctionNode(regularity, regular, "KeyboardAndMouse", "UserPc1", userName + ": Ext KB & M to PC1"));
            return handle;
        }
        /// <summary>
        /// Runs inside the property's lock. It reads KvmFunctionsBranch again after setting the
        /// field, and Monitor re-entry on the same thread plus the now non-null field return that
        /// node without building again.
        /// </summary>
        private void BuildKvmFunctionsBranch()
        {
            kvmFunctionsNode = UpdateVector("KVM Functions");
            // Users 1 to 3 use regulars 1 to 3 under KVM, giving three submenus of seven items
            // each.
            KvmFunctionsBranch.AddChild(CreateUserBranch("User 1", AssignerRegularity.KVM, 1));
            KvmFunctionsBranch.AddChild(CreateUserBranch("User 2", AssignerRegularity.KVM, 2));
            KvmFunctionsBranch.AddChild(CreateUserBranch("User 3", AssignerRegularity.KVM, 3));
        }
    }

    internal class AssemblyAttributeToolbarProvider : DomainManagerToolbarProvider
    {
        /// <summary>
        /// Builds a new MIDI Event Reset item on each call, using SWM, index 0 and the UserKeys
        /// location.
        /// </summary>
        public MenuListNode CleanStream()
        {
            return new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "MIDI Event Reset",
                    "MidiReset",
                    AssignerRegularity.SWM,
                    0,
                    0,
                    AssignerFunctionLocation.UserKeys));
        }
    }
}
