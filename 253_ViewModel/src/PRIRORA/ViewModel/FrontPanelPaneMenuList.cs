/*
 * Assembles the front-panel "Console Functions" menu tree: solo, tile, follow, external-screen,
 * effects, automation, showfile and I/O branches, plus branches that appear only when the matching
 * console option is enabled. Each leaf is a soft key that names a function, its regularity and
 * regular number, and whether it runs on the audio server or the front panel. RegisterCueList
 * rebuilds a "Fire Scene" branch from a cue list and stores it under the lock. GetFrontPanelBranch
 * takes that stored branch under the same lock and includes it only if one exists, so a cue list
 * must be registered first for scenes to show. SetupMenu asks PathLabelsMonitor to watch the
 * talkback-group regularity, whose labels the Talkback Groups branch looks up.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;
using static PRIRORA.DisplayUtils.PathLabelsMonitor;
using ViewModel;

namespace PRIRORA.ViewModel
{
    internal class FrontPanelPaneMenuList : FileAttributePartitionOptions
    {
        /// <summary>
        /// Number of cues per sub-branch of the Fire Scene menu; RegisterCueList steps through the
        /// cue list in chunks of this size.
        /// </summary>
        public const int versionMap = 12;
        private MenuListNode versionAvailable = null;
        /// <summary>
        /// Lock object for ChangeFunction, which replaces versionAvailable inside the lock.
        /// ListPane also takes this lock to read versionAvailable.
        /// </summary>
        private readonly object nameCount = new object();
        /// <summary>
        /// Fixed function identities for the Surface Lock, Save and Clear Query soft keys; the
        /// builder methods below copy name, regularity, regular and index from them.
        /// </summary>
        private readonly FunctionId previousOptions = new FunctionId("SurfaceLockSwitch", AssignerRegularity.PerConsole, 0, 0);
        private readonly FunctionId syncObjectCache = new FunctionId("ShowfileSaveSwitch", AssignerRegularity.PerChan, 0, 0);
        private readonly FunctionId caption = new FunctionId("QueryManager.ClearQuery", AssignerRegularity.PerConsole, 0, 0);

        public FrontPanelPaneMenuList()
        {
        }

        public void SetupMenu()
        {
            // Only consoles with talkback groups need these labels monitored; the same option
            // gates the Talkback Groups branch in GetFrontPanelBranch.
            if (Options.Options.HasTalkbackGroups)
            {
                PathLabelsMonitor.MonitorRegularities(new AssignerRegularity[] { TalkbackGroupWindow.TalkbackGroupRegularity });
            }
        }

        internal MenuListNode GetFrontPanelBranch()
        {
            // functionsBranch
            MenuListNode session = DisposeAssembly("Console Functions");
            {
                // soloBranch
                MenuListNode visible = DisposeAssembly("Solo Setup");
                // Solo-in-place is a per-channel function with regular 0, while the two additive
                // solo keys target solo buses 1 and 2.
                visible.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("SIP", "SoloInPlaceEnable", AssignerRegularity.PerChan, 0, 0, AssignerFunctionLocation.AudioServer, false)));
                visible.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo A", "AdditiveSolo", AssignerRegularity.PerSoloBus, 1, 0, AssignerFunctionLocation.AudioServer, false)));
                visible.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo B", "AdditiveSolo", AssignerRegularity.PerSoloBus, 2, 0, AssignerFunctionLocation.AudioServer, false)));
                foreach (int soloNum in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerSoloBus))
                {
                    // Maps the bus number to a letter: 1 gives "A", 2 gives "B", and the modulo
                    // wraps 27 back to "A".
                    var suffix = ((char) ('A' + ((soloNum - 1) % 26))).ToString();
                    string solo = "Solo " + suffix;
                    // Each solo bus gets its own feed-point branch, whose four keys share the bus
                    // number as regular and "Solo X" as short text.
                    MenuListNode soloFeedBranch = DisposeAssembly(solo + " Default Feed Point");
                    soloFeedBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("None", "MainSoloFeedNone", AssignerRegularity.PerSoloBus, soloNum, 0, AssignerFunctionLocation.AudioServer, false, solo)));
                    soloFeedBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pre Fader", "MainSoloFeedPreFader", AssignerRegularity.PerSoloBus, soloNum, 0, AssignerFunctionLocation.AudioServer, false, solo)));
                    soloFeedBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Post All", "MainSoloFeedPostAll", AssignerRegularity.PerSoloBus, soloNum, 0, AssignerFunctionLocation.AudioServer, false, solo)));
                    soloFeedBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Toggle Pre/Post", "MainSoloFeedTogglePostAll", AssignerRegularity.PerSoloBus, soloNum, 0, AssignerFunctionLocation.AudioServer, false, solo)));
                    visible.AddChild(soloFeedBranch);
                }
                session.AddChild(visible);

            }
            // tileBranch
            MenuListNode dryTile = DisposeAssembly("Tile Setup");
            {
                dryTile.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Follow Select", "ScreenFollowSelectMode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false)));
                dryTile.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Link Channel Control Tile", "FocusLockMode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false)));
                dryTile.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Query To Focus Fader", "ShowQueryOnFocusFader", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false)));
                dryTile.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Lock To User Keys", "KeypadLockMode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false)));
                MenuListNode lcdScreenType = DisposeAssembly("Path Label LCD");
                lcdScreenType.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Info", "LcdShowTypeInfoSwitch", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false)));
                lcdScreenType.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Solo", "LcdShowTypeSoloSwitch", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false)));
                dryTile.AddChild(lcdScreenType);

                session.AddChild(dryTile);
            }

            // The Channel View Options branch exists only on consoles with a KVM card.
            if (Options.Options.HasKvmCard)
            {
                MenuListNode context = DisposeAssembly("Channel View Options");
                context.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Anchor Channel View", "AnchorChannelViewFunction", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false)));
                session.AddChild(context);
            }

            MenuListNode focusBranch = DisposeAssembly("Follow Setup");
            {
                focusBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Follow Mode On/Off", "SwitchFollowingActive", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false)));
                session.AddChild(focusBranch);
            }

            MenuListNode exoBranch = DisposeAssembly("External Screen");
            {
                // Live-family consoles use different function names for these same two screen
                // keys.
                exoBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", Options.Options.IsLiveFamily ? "SelectOverview" : "SelectOverviewScreen", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false)));
                exoBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", Options.Options.IsLiveFamily ? "SelectAutomation" : "SelectAutomationScreen", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false)));
                session.AddChild(exoBranch);
            }

            // The rehearse-mode branch comes from a shared factory, and Surface Lock is added as a
            // single key rather than as a branch.
            session.AddChild(RehearseModeMenuList.GetRehearseModeBranch());
            session.AddChild(ViewDeployment());

            // effectsBranch
            MenuListNode repBranch = DisposeAssembly("Effects");
            {
                // tapBranch
                MenuListNode racks = DisposeAssembly("Tempo Link");
                // Both bounds are inclusive, so a rack range of 1 to 4 yields four Tap Tempo keys
                // labelled "Rack 1" through "Rack 4".
                for (int racknum = AssignerRegularityHelper.Min(AssignerRegularity.PerRack); racknum <= AssignerRegularityHelper.Max(AssignerRegularity.PerRack); ++racknum)
                {
                    racks.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rack " + racknum + " Tap Tempo", "TapTempoFunction.TempoDelay", AssignerRegularity.PerRack, racknum, 0, AssignerFunctionLocation.FrontPanel, false)));
                }
                repBranch.AddChild(racks);

                if (Options.Options.HasLoudnessMeters)
                {
                    // loudnessMeterBranch
                    MenuListNode pluginParam = DisposeAssembly("Loudness Meters");
                    // Each entry pairs a display name with a function name; only the reset entry's
                    // function name gets a ".PressHold" suffix, while start and stop keep plain
                    // names.
                    var option = new List<PluginScopePartitionOptions<string, string>>
                    {
                        new PluginScopePartitionOptions<string, string>("Global Start", "LoudnessMeterGlobalStart"),
                        new PluginScopePartitionOptions<string, string>("Global Stop", "LoudnessMeterGlobalStop"),
                        new PluginScopePartitionOptions<string, string>("Global Reset", "LoudnessMeterGlobalReset" + ".PressHold"),
                    };

                    foreach (var def in option)
                    {
                        // All three loudness keys are console-wide, run on the audio server and
                        // carry "Loudness Meters" as short text.
                        pluginParam.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(def.DisplayName, def.FnName, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false, "Loudness Meters")));
                    }
                    repBranch.AddChild(pluginParam);
                }
                session.AddChild(repBranch);
            }

            {
                // autoBranch
                MenuListNode movie = DisposeAssembly("Automation");
                session.AddChild(movie);
                MenuListNode fireScene;
                // Only the reference is copied under the lock, and the stored branch is attached
                // outside it. A null value means RegisterCueList has not run yet, so Automation
                // then starts with Scene Name.
                lock (nameCount)
                {
                    fireScene = versionAvailable;
                }
                if (fireScene != null)
                {
                    movie.AddChild(fireScene);
                }
                movie.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Scene Name", "RenameScene", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false)));
                movie.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Group Mode", "Cue Navigator Group Mode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false)));

                // showfileBranch
                MenuListNode showfile = DisposeAssembly("Showfile");
                session.AddChild(showfile);
                // Save uses the stored ShowfileSaveSwitch identity, which is per-channel with
                // regular 0, whereas Save As is built inline as a console-wide key.
                showfile.AddChild(this.UnregisterServer());
                showfile.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save As", "ShowfileSaveAs", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false)));
            }

            if (Options.Options.HasChannelNameOptionSetting)
            {
                // channelNameBranch
                MenuListNode channelTypeGain = DisposeAssembly("Channel Name");
                session.AddChild(channelTypeGain);
                foreach (ChannelNameOption channelNameOption in ChannelNameOptionHelper.PriorityOrder)
                {
                    // Every priority option except PathNumber gets a key, in the order given by
                    // ChannelNameOptionHelper.PriorityOrder.
                    if (channelNameOption == ChannelNameOption.PathNumber) continue;

                    channelTypeGain.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(ChannelNameOptionHelper.GetSoftKeyFunctionMenuItemName(channelNameOption), ChannelNameOptionHelper.GetSettingFunctionName(channelNameOption), AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false, null, null, channelNameOption.ToDescription())));
                }
            }

            if (Options.Options.HasMuteSafe)
            {
                session.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Auto Mute Safe", "AutoMuteSafe", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false)));
                session.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Temporary Auto Mute Safe", "TempAutoMuteSafe", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false)));
            }

            session.AddChild(this.CleanEditor());
            if (Options.Options.HasSignalSwitchers)
            {
                session.AddChild(SignalSwitcherMenuFactory.GetSignalSwitchersBranch());
            }

            // A single redundancy branch is added when either redundant DSP or a backup audio
            // server is supported, not one branch per feature.
            if (Options.Options.SupportsRedundantDsp || Options.Options.SupportsBackupAudioServer)
            {
                session.AddChild(RedundancySwitchingMenuFactory.GetRedundancySwitchingBranch());
            }

            if (Options.Options.HasTalkbackGroups)
            {
                // talkbackGroupBranch
                MenuListNode talkbackGroup = DisposeAssembly("Talkback Groups");
                foreach (int groupNum in AssignerRegularityHelper.AllRegulars(TalkbackGroupWindow.TalkbackGroupRegularity))
                {
                    // Uses the monitored path label for the group, falling back to text such as
                    // "Group 3" when no label is available.
                    string groupName = PathLabelsMonitor.GetPathLabel(TalkbackGroupWindow.TalkbackGroupRegularity, groupNum) ?? $"Group {groupNum}";
                    // The key label appends " IN" to the group name, and the function name is
                    // "Momentary.TalkbackGroupIn".
                    talkbackGroup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem($"{groupName} IN", "Momentary" + ".TalkbackGroupIn", TalkbackGroupWindow.TalkbackGroupRegularity, groupNum, 0, AssignerFunctionLocation.AudioServer, true, groupName, "TB IN")));
                }
                session.AddChild(talkbackGroup);
            }

            if (Options.Options.HasAutomationRecallProtectMode)
            {
                session.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel View Edit Safe Mode", "AutomationRecallProtectMode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false)));
            }
            MenuListNode ioBranch = DisposeAssembly("IO Functions");
            // Recalibrate All uses a ".PressHold" function name and passes the text "Recalibrate
            // all owned Mic inputs" as an extra argument.
            ioBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Recalibrate All", "RecalibrateAllOwned" + ".PressHold", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false, null, "Recalibrate all owned Mic inputs")));
            session.AddChild(ioBranch);
            return session;
        }

        /// <summary>
        /// Wraps the stored SurfaceLockSwitch identity in a front-panel key labelled "Surface
        /// Lock"; the two methods below do the same for Clear Query and Save.
        /// </summary>
        private MenuListNode ViewDeployment()
        {
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface Lock", previousOptions.Name, previousOptions.Regularity, previousOptions.Regular, previousOptions.Index, AssignerFunctionLocation.FrontPanel, false));
        }

        private MenuListNode CleanEditor()
        {
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Clear Query", caption.Name, caption.Regularity, caption.Regular, caption.Index, AssignerFunctionLocation.FrontPanel, false));
        }

        private MenuListNode UnregisterServer()
        {
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", syncObjectCache.Name, syncObjectCache.Regularity, syncObjectCache.Regular, syncObjectCache.Index, AssignerFunctionLocation.FrontPanel, false));
        }

        /// <summary>
        /// Rebuilds the whole Fire Scene branch from the cue list and stores it, doing all the work
        /// inside the lock so that a reader never gets a half-built branch. Cues are grouped twelve
        /// to a sub-branch, labelled with the first cue number and i + versionMap.
        /// </summary>
        public void RegisterCueList(CueNavigatorValueEventArgs activeSession)
        {
            lock (nameCount)
            {
                // fireBranch
                MenuListNode fireBranch = DisposeAssembly("Fire Scene");

                // With 24 cues, i takes the values 0 and 12, giving sub-branches "1-12" with cues
                // 1 to 12 and "13-24" with cues 13 to 24. An empty cue list skips the loop and
                // stores an empty Fire Scene branch.
                for (int i = 0; i < activeSession.CueList.Count; i += versionMap)
                {
                    int j = i + versionMap;
                    int uniqueName = i + 1;
                    int count = activeSession.CueList.Count;
                    // Caps the last chunk at the list length so the inner loop never indexes past
                    // the end.
                    int num = ((count > j) ? j : count);

                    MenuListNode menuListNode22 = DisposeAssembly($"{uniqueName}-{j}");
                    for (int k = uniqueName; k <= num; ++k)
                    {
                        // k counts cues from 1 for the labels, so k - 1 is the list index.
                        var cueInfo = activeSession.CueList[k - 1];
                        int routingId = cueInfo.RoutingId;
                        string text = cueInfo.SceneName;
                        string text2 = $"{k}:{text}";
                        // The cue's routing id, not its position, becomes the PerAutomationCue
                        // regular, while the label shows the position and scene name, e.g.
                        // "3:Intro".
                        menuListNode22.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(text2, "FireScene", AssignerRegularity.PerAutomationCue, routingId, 0, AssignerFunctionLocation.FrontPanel, false, text)));
                    }

                    fireBranch.AddChild(menuListNode22);
                }

                // The new branch replaces the previous one as a whole; a branch that
                // GetFrontPanelBranch has already added to a menu keeps its old contents.
                this.versionAvailable = fireBranch;
            }
        }
    }
}
