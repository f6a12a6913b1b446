/*
 * Builds the "Console Functions" soft-key menu tree and the cue-list "Fire Scene" submenu that it
 * includes. ExitIcon rebuilds the Fire Scene node from a cue list and stores it under a lock.
 * ShowForm builds a fresh Console Functions tree on each call, reads the stored node under the
 * same lock and attaches it to the Automation branch only if ExitIcon has already run. Many
 * branches appear only when the matching Options feature flag is set. RebuildBookmark registers
 * talkback-group path-label monitoring, which ShowForm relies on to name the talkback groups.
 */
using System;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes.RemoteDsp;
using PRIRORA.UFCommon.Platform;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.NavigationInterface;
using PRIRORA.UtilsLib;

using Options;
using OptionsInterface;

namespace ViewModel
{
    class MenuItemProviderViewOptions : XmlFileViewOptions
    {
        /// <summary>
        /// Guards fireSceneMenu, which ExitIcon writes and ShowForm reads, possibly from different
        /// threads.
        /// </summary>
        readonly object LOCK = new Object();
        /// <summary>
        /// The three FunctionId values hold the name, regularity, regular and index that the
        /// matching Create*Node helpers copy into their soft-key items.
        /// </summary>
        readonly FunctionId surfaceLockFunction = new FunctionId("SurfaceLockSwitch", AssignerRegularity.Unique, 0, 0);
        readonly FunctionId showfileSaveFunction = new FunctionId("ShowfileSaveSwitch", AssignerRegularity.Show, 0, 0);
        readonly FunctionId clearQueryFunction = new FunctionId("QueryManager.ClearQuery", AssignerRegularity.Unique, 0, 0);

        public MenuItemProviderViewOptions()
        {
        }

        /// <summary>
        /// Monitoring is registered only when talkback groups are enabled, which is the same
        /// condition under which ShowForm asks PathLabelsMonitor for group labels.
        /// </summary>
        public void RebuildBookmark()
        {
            if (Options.Options.HasTalkbackGroups)
            {
                PathLabelsMonitor.MonitorRegularities(new[] { AssignerRegularity.TalkbackGroup });
            }
        }

        /// <summary>
        /// Null until ExitIcon first runs; after that it holds the most recently built Fire Scene
        /// tree.
        /// </summary>
        MenuListNode fireSceneMenu;

        /// <summary>
        /// The order of the AddChild calls on consoleFunctions sets the order of entries in the
        /// resulting menu. The only return is deep inside the nested blocks, so every entry must be
        /// added before that point.
        /// </summary>
        internal MenuListNode ShowForm()
        {
            const string consoleFunctionsPlate = "Console Functions";
            const string soloSetupTitle = "Solo Setup";
            var consoleFunctions = SaveClient(consoleFunctionsPlate);
            var soloSetupBranch = SaveClient(soloSetupTitle);

            soloSetupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("SIP", "SoloInPlaceEnable", AssignerRegularity.Show, 0, 0, AssignerFunctionLocation.Unit2)));
            // The two additive-solo entries share one function name and differ only in the
            // SoloChannel regular (1 for A, 2 for B).
            soloSetupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo A", "AdditiveSolo", AssignerRegularity.SoloChannel, 1, 0, AssignerFunctionLocation.Unit2)));
            soloSetupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo B", "AdditiveSolo", AssignerRegularity.SoloChannel, 2, 0, AssignerFunctionLocation.Unit2)));
            // Adds one default-feed-point branch for every SoloChannel regular, each holding four
            // feed-point entries bound to that regular.
            foreach (var soloIndex in AssignerRegularity.SoloChannel.AllRegulars())
            {

                // Maps the regular to a letter: regular 1 gives 'A' and 2 gives 'B', and the
                // modulo wraps regular 27 back to 'A'.
                var soloLetter = (char)('A' + (soloIndex - 1) % 26);
                var soloTitle = "Solo " + soloLetter;
                var defaultFeedPointTitle = soloTitle + " Default Feed Point";
                var soloDefaultFeedPointMenuBranch = SaveClient(defaultFeedPointTitle);
                soloDefaultFeedPointMenuBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("None", "MainSoloFeedNone", AssignerRegularity.SoloChannel, soloIndex, 0, AssignerFunctionLocation.Unit2, false, soloTitle)));
                soloDefaultFeedPointMenuBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pre Fader", "MainSoloFeedPreFader", AssignerRegularity.SoloChannel, soloIndex, 0, AssignerFunctionLocation.Unit2, false, soloTitle)));
                soloDefaultFeedPointMenuBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Post All", "MainSoloFeedPostAll", AssignerRegularity.SoloChannel, soloIndex, 0, AssignerFunctionLocation.Unit2, false, soloTitle)));
                soloDefaultFeedPointMenuBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Toggle Pre/Post", "MainSoloFeedTogglePostAll", AssignerRegularity.SoloChannel, soloIndex, 0, AssignerFunctionLocation.Unit2, false, soloTitle)));
                soloSetupBranch.AddChild(soloDefaultFeedPointMenuBranch);
            }

            // The solo branch is attached only after all its feed-point branches have been filled.
            consoleFunctions.AddChild(soloSetupBranch);
            const string tilePlate = "Tile Setup";
            var tileBranch = SaveClient(tilePlate);

            //screen follow select
            tileBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Follow Select", "ScreenFollowSelectMode", AssignerRegularity.Unique, 0, 0, AssignerFunctionLocation.Unit1)));
            //focus follows user selection 
            tileBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Link Channel Control Tile", "FocusLockMode", AssignerRegularity.Unique, 0, 0, AssignerFunctionLocation.Unit1)));
            //Show Query on Focus Fader
            tileBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Query To Focus Fader", "ShowQueryOnFocusFader", AssignerRegularity.Unique, 0, 0, AssignerFunctionLocation.Unit1)));
            tileBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Lock To User Keys", "KeypadLockMode", AssignerRegularity.Unique, 0, 0, AssignerFunctionLocation.Unit1)));
            const string lcdTitle = "Path Label LCD";
            var lcdBranch = SaveClient(lcdTitle);
            // The two LCD display switches form a sub-branch of Tile Setup rather than sitting
            // directly under it.
            lcdBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Info", "LcdShowTypeInfoSwitch", AssignerRegularity.Unique, 0, 0, AssignerFunctionLocation.Unit1)));
            lcdBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Solo", "LcdShowTypeSoloSwitch", AssignerRegularity.Unique, 0, 0, AssignerFunctionLocation.Unit1)));
            tileBranch.AddChild(lcdBranch);
            consoleFunctions.AddChild(tileBranch);

            //Show Channel view if Kvm enabled
            if (Options.Options.HasKvmCard)
            {
                // This branch exists only when a KVM card is present, so its entry is placed
                // between Tile Setup and Follow Setup only then.
                const string channelViewTitle = "Channel View Options";
                var channelView = SaveClient(channelViewTitle);
                channelView.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Anchor Channel View", "AnchorChannelViewFunction", AssignerRegularity.Unique, 0, 0, AssignerFunctionLocation.Unit1)));
                consoleFunctions.AddChild(channelView);
            }

            const string followTitle = "Follow Setup";
            var followBranch = SaveClient(followTitle);
            followBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Follow Mode On/Off", "SwitchFollowingActive", AssignerRegularity.Unique, 0, 0, AssignerFunctionLocation.Unit1)));
            consoleFunctions.AddChild(followBranch);

            //External Screen
            const string externalTitle = "External Screen";
            var externalScreen = SaveClient(externalTitle);
            // The function name depends on the product family: the Live family uses
            // "SelectOverview" and every other family uses "SelectOverviewScreen". The Automation
            // entry below follows the same pattern.
            externalScreen.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", Options.Options.IsLiveFamily ?
                "SelectOverview" : "SelectOverviewScreen", AssignerRegularity.Show, 0, 0, AssignerFunctionLocation.Unit1)));
            externalScreen.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", Options.Options.IsLiveFamily ?
                "SelectAutomation" : "SelectAutomationScreen", AssignerRegularity.Show, 0, 0, AssignerFunctionLocation.Unit1)));

            consoleFunctions.AddChild(externalScreen);
            consoleFunctions.AddChild(ActionConverterViewOptions.UnregisterEmulator());

            // The nested braces that follow only open scopes for local names; they do not change
            // which steps run or in what order.
            consoleFunctions.AddChild(CreateSurfaceLockNode());
            {
                const string effectsPlate = "Effects";
                var effects = SaveClient(effectsPlate);
                {
                    const string tapTempoPlate = "Tempo Link";
                    var tapTempoBranch = SaveClient(tapTempoPlate);
                    // Adds one tap-tempo entry per Insert regular, using the rack number as the
                    // regular, over the same range that AddinCollectionViewOptions uses for its
                    // racks.
                    for (int rack = AssignerRegularity.Insert.Min(); rack <= AssignerRegularity.Insert.Max(); rack++)
                    {
                        tapTempoBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rack " + rack + " Tap Tempo", "TapTempoFunction.TempoDelay", AssignerRegularity.Insert, rack, 0, AssignerFunctionLocation.Unit1)));
                    }
                    effects.AddChild(tapTempoBranch);
                    if (Options.Options.HasLoudnessMeters)
                    {
                        const string loudnessMetersPlate = "Loudness Meters";
                        var loudnessMetersBranch = SaveClient(loudnessMetersPlate);
                        {
                            // Each entry pairs a display name with a function name, and the loop
                            // below turns both into Show-regularity items labelled with the
                            // Loudness Meters title.
                            var options = new[]
                            {
                                new ConnectionInvokerViewOptions<string, string>("Global Start", "LoudnessMeterGlobalStart"),
                                new ConnectionInvokerViewOptions<string, string>("Global Stop", "LoudnessMeterGlobalStop"),
                                new ConnectionInvokerViewOptions<string, string>("Global Reset", "LoudnessMeterGlobalReset.PressHold")
                            };
                            foreach (var option in options)
                            {
                                loudnessMetersBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(option.DisplayName, option.FnName, AssignerRegularity.Show, 0, 0, AssignerFunctionLocation.Unit2, false, loudnessMetersPlate)));
                            }
                        }
                        effects.AddChild(loudnessMetersBranch);
                    }
                    consoleFunctions.AddChild(effects);
                    {
                        const string automationTitle = "Automation";
                        var automationBranch = SaveClient(automationTitle);
                        consoleFunctions.AddChild(automationBranch);
                        MenuListNode fireScene;
                        // Copying the reference under the lock means a concurrent ExitIcon can
                        // only swap in a complete tree, and ShowForm sees either the old tree or
                        // the new one.
                        lock (LOCK)
                        {
                            fireScene = fireSceneMenu;
                        }
                        // Null when no cue list has arrived yet; in that case Automation holds
                        // only the Scene Name and Group Mode entries.
                        if (fireScene != null)
                        {
                            automationBranch.AddChild(fireScene);
                        }
                        automationBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Scene Name", "RenameScene", AssignerRegularity.Show, 0, 0, AssignerFunctionLocation.Unit1)));
                        //cue group mode
                        automationBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Group Mode", "Cue Navigator Group Mode", AssignerRegularity.Show, 0, 0, AssignerFunctionLocation.Unit2)));
                    }
                    {
                        const string showfileTitle = "Showfile";

                        var fileBranch = SaveClient(showfileTitle);
                        consoleFunctions.AddChild(fileBranch);
                        fileBranch.AddChild(CreateSaveNode());
                        fileBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save As", "ShowfileSaveAs", AssignerRegularity.Show, 0, 0, AssignerFunctionLocation.Unit1)));
                        if (Options.Options.HasChannelNameOptionSetting)
                        {
                            const string channelTitle = "Channel Name";
                            var channelNameMenuItem = SaveClient(channelTitle);
                            consoleFunctions.AddChild(channelNameMenuItem);
                            // Adds entries in the helper's priority order and skips
                            // ChannelNameOption.None. Each entry also passes the option's
                            // description as an extra argument.
                            foreach (var idx in ChannelNameOptionHelper.PriorityOrder)
                            {
                                if (idx != ChannelNameOption.None)
                                {
                                    channelNameMenuItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem ( idx.GetSoftKeyFunctionMenuItemName (), idx.GetSettingFunctionName (), AssignerRegularity.Unique, 0, 0, AssignerFunctionLocation.Unit2, false, null, idx.ToDescription () )));
                                }
                            }
                        }


                        // Both mute-safe entries are added directly to Console Functions instead
                        // of to a branch of their own.
                        if (Options.Options.HasMuteSafe)
                        {
                            consoleFunctions.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Auto Mute Safe",
                                "AutoMuteSafe", AssignerRegularity.Show, 0, 0, AssignerFunctionLocation.Unit2)));

                            consoleFunctions.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Temporary Auto Mute Safe",
                                "TempAutoMuteSafe", AssignerRegularity.Show, 0, 0, AssignerFunctionLocation.Unit2)));
                        }
                        consoleFunctions.AddChild(CreateClearQueryNode());
                        if (Options.Options.HasSignalSwitchers)
                        {
                            consoleFunctions.AddChild(TextFileTreeViewOptions.BatchBuildTeltanex());
                        }
                        // Either redundancy flag is enough to add the branch, and it is added only
                        // once even when both flags are set.
                        if (Options.Options.SupportsRedundantDsp || Options.Options.SupportsBackupAudioServer)
                        {
                            consoleFunctions.AddChild(MenuItemTypeViewOptions.BatchBuildTeltanex());
                        }
                    }
                    if (Options.Options.HasTalkbackGroups)
                    {
                        const string name = "Talkback Groups";
                        var talkbackNode = SaveClient(name);
                        // Labels each group with its monitored path label and falls back to "Group
                        // n" when the monitor returns null, for example if RebuildBookmark has not
                        // registered the regularity.
                        foreach (var talkbackGroup in AssignerRegularity.TalkbackGroup.AllRegulars())
                        {
                            var groupName = PathLabelsMonitor.GetPathLabel(AssignerRegularity.TalkbackGroup, talkbackGroup) ??
                                            string.Format("Group {0}", talkbackGroup);
                            talkbackNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(groupName + " IN", "Momentary.TalkbackGroupIn", AssignerRegularity.TalkbackGroup, talkbackGroup, 0, AssignerFunctionLocation.Unit2, true, groupName, null, "TB IN")));
                        }
                        consoleFunctions.AddChild(talkbackNode);
                    }
                    // A single entry added directly under Console Functions, present only when
                    // recall-protect mode is supported.
                    if (Options.Options.HasAutomationRecallProtectMode)
                    {
                        consoleFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel View Edit Safe Mode", "AutomationRecallProtectMode", AssignerRegularity.Unique, 0, 0, AssignerFunctionLocation.Unit1)));
                    }
                    {
                        const string ioTitle = "I/O Functions";
                        var ioFunctions = SaveClient(ioTitle);
                        ioFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Recalibrate All", "RecalibrateAllOwned.PressHold", AssignerRegularity.Show, 0, 0, AssignerFunctionLocation.Unit2, false, null, null, "Recalibrate all Owned Mic Inputs")));
                        consoleFunctions.AddChild(ioFunctions);
                        // I/O Functions is always the last entry of Console Functions, because
                        // this return ends the method.
                        return consoleFunctions;
                    }
                }
            }

        }



        /// <summary>
        /// This helper and the two below wrap a stored FunctionId in a Unit1 soft-key node, so each
        /// call returns a new node carrying the same function.
        /// </summary>
        MenuListNode CreateSurfaceLockNode()
        {
            return
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface Lock", surfaceLockFunction.Name,
                    surfaceLockFunction.Regularity, surfaceLockFunction.Regular, surfaceLockFunction.Index, AssignerFunctionLocation.Unit1));
        }
        MenuListNode CreateClearQueryNode()
        {
            return
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Clear Query", clearQueryFunction.Name,
                    clearQueryFunction.Regularity, clearQueryFunction.Regular, clearQueryFunction.Index, AssignerFunctionLocation.Unit1));
        }

        MenuListNode CreateSaveNode()
        {
            return
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", showfileSaveFunction.Name,
                    showfileSaveFunction.Regularity, showfileSaveFunction.Regular, showfileSaveFunction.Index, AssignerFunctionLocation.Unit1));
        }
        /// <summary>
        /// Chunk size for the Fire Scene menu: each divider submenu holds at most this many cues.
        /// </summary>
        public const int ITEMS_PER_DIVIDER = 12;
        /// <summary>
        /// Generates menu items for the cue list itself, based on the known scene name map
        /// </summary>
        public void ExitIcon(CueNavigatorValueEventArgs cues)
        {
            // The lock keeps two cue-list updates from interleaving; the new menu is built in a
            // local and stored in fireSceneMenu only once it is complete.
            lock (LOCK)
            {
                // ExitIcon builds a new root on every call, so scenes from a previous cue list
                // never carry over.
                var fireScene = XmlFileViewOptions.SaveClient("Fire Scene");
                
                
                // Chunk starts step 0, 12, 24 and so on; an empty cue list runs no iterations and
                // leaves Fire Scene with no children.
                for (var chunk = 0; chunk < cues.CueList.Count; chunk += ITEMS_PER_DIVIDER)
                {
                    var end = chunk + ITEMS_PER_DIVIDER;
                    // begin is 1-based, so the chunk starting at 0 covers cue numbers 1 to 12.
                    var begin = chunk + 1;
                    // Clamps the last cue number to the list size: with 30 cues the third chunk
                    // runs from 25 to 30.
                    var last = cues.CueList.Count > end ? end : cues.CueList.Count;
                    var fromChunkMenu = XmlFileViewOptions.SaveClient(begin + "-" + end);

                    for (var i = begin; i <= last; ++i)
                    {
                        // Cue numbers are 1-based, so the list index is i - 1.
                        var sceneName = cues.CueList[i-1].SceneName;
                        var itemTitle = i + ":" + sceneName;
                        // Each item fires its scene by using the cue's RoutingId as the SceneFire
                        // regular, and its label prefixes the scene name with the cue number.
                        fromChunkMenu.AddChild(new FunctionMenuListNode(
                            new SoftKeyFunctionMenuItem(itemTitle, "FireScene",AssignerRegularity.SceneFire,cues.CueList[i - 1].RoutingId, 0, AssignerFunctionLocation.Unit1, false, sceneName)));
                    }

                    fireScene.AddChild(fromChunkMenu);
                }
                // An empty cue list still stores a non-null node, so ShowForm attaches an empty
                // Fire Scene entry in that case.
                fireSceneMenu = fireScene;
            }
        }
    }
}
