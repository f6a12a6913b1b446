/*
 * Builds the "Console Functions" soft key menu tree from option flags, and rebuilds a paged "Fire
 * Scene" subtree from cue data. ReplaceNetwork stores that subtree in fireSceneNode under
 * syncRoot, and OrderSelection adds the latest one to its Automation branch only if ReplaceNetwork
 * has already run. CloseSymbol asks PathLabelsMonitor to monitor GpiIo when talkback groups are
 * enabled, and OrderSelection reads those path labels to name the talkback buttons.
 */
using System;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using System.Threading;
using PRIRORA.UIFramework;
using NetworkTypes = PRIRORA.NetworkTypes;

using UI = PRIRORA.UIConfig;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.GUIUtils.Appearance;
using PRIRORA.UtilsLib;
using Options;



namespace ViewModel
{
    /// <summary>
    /// Stub editor condition set
    /// </summary>
    internal class StubEditorConditionSet : FunctionCollectionConditionSet
    {
        /// <summary>
        /// Number of cues per Fire Scene page; with 30 cues ReplaceNetwork makes three pages,
        /// holding cues 1-12, 13-24 and 25-30.
        /// </summary>
        public const int lastMessage = 12;

        /// <summary>
        /// Last subtree built by ReplaceNetwork; it is null until that method first runs, so menus
        /// built before then have no Fire Scene entry.
        /// </summary>
        MenuListNode fireSceneNode;
        /// <summary>
        /// Guards the build and store of fireSceneNode in ReplaceNetwork.
        /// </summary>
        readonly object syncRoot = new object();

        /// <summary>
        /// Identities of the surface lock, showfile save and clear query functions; the
        /// Create...Node methods read name, regularity, regular and index from these fields instead
        /// of repeating literals.
        /// </summary>
        readonly FunctionId surfaceLockFunction = new FunctionId("SurfaceLockSwitch", AssignerRegularity.SignalPath);
        readonly FunctionId showfileSaveFunction = new FunctionId("ShowfileSaveSwitch", AssignerRegularity.Fixed);
        readonly FunctionId clearQueryFunction = new FunctionId("QueryManager.ClearQuery", AssignerRegularity.SignalPath);

        public StubEditorConditionSet()
        {
        }

        public void CloseSymbol()
        {
            // Only the GpiIo regularity is registered, and only when talkback groups exist, the
            // same condition under which OrderSelection calls GetPathLabel for GpiIo.
            if (Options.Options.HasTalkbackGroups)
            {
                PathLabelsMonitor.MonitorRegularities(new AssignerRegularity[] { AssignerRegularity.GpiIo });
            }
        }

        /// <summary>
        /// Returns a new tree on every call, so option flags are read afresh each time; only the
        /// fireSceneNode subtree is reused, so one instance can end up attached to several returned
        /// trees.
        /// </summary>
        internal MenuListNode OrderSelection()
        {
            MenuListNode sim =FunctionCollectionConditionSet.AttachStub("Console Functions");

            MenuListNode soloSetup = FunctionCollectionConditionSet.AttachStub("Solo Setup");

            // SIP and the two fixed Additive Solo items come first and use AddSolo regulars 1 and
            // 2; the loop below adds a feed point stub for every AddSolo regular.
            soloSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("SIP", "SoloInPlaceEnable", AssignerRegularity.Fixed, 0, 0, AssignerFunctionLocation.SoftKeyFunction)));
            soloSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo A", "AdditiveSolo", AssignerRegularity.AddSolo, 1, 0, AssignerFunctionLocation.SoftKeyFunction)));
            soloSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo B", "AdditiveSolo", AssignerRegularity.AddSolo, 2, 0, AssignerFunctionLocation.SoftKeyFunction)));

            foreach (int r in AssignerRegularityHelper.AllRegulars(AssignerRegularity.AddSolo))
            {
                // Maps a 1-based regular to a letter: 65 is 'A', so regular 1 gives 'A', 2 gives
                // 'B', and 27 wraps back to 'A' through the modulo 26.
                char c = (char)(65 + ((r - 1) % 26));
                string s = string.Format("Solo {0}", c);
                MenuListNode child = FunctionCollectionConditionSet.AttachStub(s + " Default Feed Point");
                // All four feed choices for one solo bus share regular r and pass the label s,
                // such as "Solo B", as the eighth argument.
                child.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("None", "MainSoloFeedNone", AssignerRegularity.AddSolo, r, 0, AssignerFunctionLocation.SoftKeyFunction, false, s)));
                child.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pre Fader", "MainSoloFeedPreFader", AssignerRegularity.AddSolo, r, 0, AssignerFunctionLocation.SoftKeyFunction, false, s)));
                child.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Post All", "MainSoloFeedPostAll", AssignerRegularity.AddSolo, r, 0, AssignerFunctionLocation.SoftKeyFunction, false, s)));
                child.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Toggle Pre/Post", "MainSoloFeedTogglePostAll", AssignerRegularity.AddSolo, r, 0, AssignerFunctionLocation.SoftKeyFunction, false, s)));
                soloSetup.AddChild(child);
            }
            sim.AddChild(soloSetup);

            MenuListNode tileSetup = FunctionCollectionConditionSet.AttachStub("Tile Setup");
            tileSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Follow Select", "ScreenFollowSelectMode", AssignerRegularity.SignalPath, 0, 0, AssignerFunctionLocation.ConsoleFunction)));
            tileSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Link Channel Control Tile", "FocusLockMode", AssignerRegularity.SignalPath, 0, 0, AssignerFunctionLocation.ConsoleFunction)));

            tileSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Query To Focus Fader", "ShowQueryOnFocusFader", AssignerRegularity.SignalPath, 0, 0, AssignerFunctionLocation.ConsoleFunction)));
            tileSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Lock To User Keys", "KeypadLockMode", AssignerRegularity.SignalPath, 0, 0, AssignerFunctionLocation.ConsoleFunction)));

            MenuListNode screenPsLabels = FunctionCollectionConditionSet.AttachStub("Path Label LCD");
            screenPsLabels.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Info", "LcdShowTypeInfoSwitch", AssignerRegularity.SignalPath, 0, 0, AssignerFunctionLocation.ConsoleFunction)));
            screenPsLabels.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Solo", "LcdShowTypeSoloSwitch", AssignerRegularity.SignalPath, 0, 0, AssignerFunctionLocation.ConsoleFunction)));
            tileSetup.AddChild(screenPsLabels);
            
            sim.AddChild(tileSetup);

            // The Channel View Options stub is added only with the KVM card option; the optional
            // branches below follow the same pattern with their own flags.
            if (Options.Options.HasKvmCard)
            {
                MenuListNode channelViewSetup = FunctionCollectionConditionSet.AttachStub("Channel View Options");
                channelViewSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Anchor Channel View", "AnchorChannelViewFunction", AssignerRegularity.SignalPath, 0, 0, AssignerFunctionLocation.ConsoleFunction)));
                sim.AddChild(channelViewSetup);
            }

            MenuListNode followSetup = FunctionCollectionConditionSet.AttachStub("Follow Setup");
            followSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Follow Mode On/Off", "SwitchFollowingActive", AssignerRegularity.SignalPath, 0, 0, AssignerFunctionLocation.ConsoleFunction)));
            sim.AddChild(followSetup);

            MenuListNode listViewSetup = FunctionCollectionConditionSet.AttachStub("External Screen");
            // The same Overview and Automation labels map to different function names depending on
            // IsLiveFamily.
            listViewSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", Options.Options.IsLiveFamily ? "SelectOverview" : "SelectOverviewScreen", AssignerRegularity.Fixed, 0, 0, AssignerFunctionLocation.ConsoleFunction)));
            listViewSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", Options.Options.IsLiveFamily ? "SelectAutomation" : "SelectAutomationScreen", AssignerRegularity.Fixed, 0, 0, AssignerFunctionLocation.ConsoleFunction)));
            sim.AddChild(listViewSetup);

            sim.AddChild(XmlFileFactoryConditionSet.SortImage());

            sim.AddChild(CreateSurfaceLockNode());


            MenuListNode effectsConsoleFunctions = FunctionCollectionConditionSet.AttachStub("Effects");

            MenuListNode tempoLinkConsoleFunctions = FunctionCollectionConditionSet.AttachStub("Tempo Link");
            // Inclusive range from the first to the last ReverbEffectHw regular, one Tap Tempo
            // item per rack; if Min equals Max a single item is added.
            for (int i = AssignerRegularityHelper.Min(AssignerRegularity.ReverbEffectHw); i <= AssignerRegularityHelper.Max(AssignerRegularity.ReverbEffectHw); ++i)
            {
                tempoLinkConsoleFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rack " + i + " Tap Tempo", "TapTempoFunction.TempoDelay", AssignerRegularity.ReverbEffectHw, i, 0, AssignerFunctionLocation.ConsoleFunction)));
            }
            effectsConsoleFunctions.AddChild(tempoLinkConsoleFunctions);

            if (Options.Options.HasLoudnessMeters)
            {
                MenuListNode loudnessMeterConsoleFunctions = FunctionCollectionConditionSet.AttachStub("Loudness Meters");
                // The anonymous-typed array pairs display names with function names, so the three
                // items come from one constructor call that differs only in those two fields.
                foreach (var consolefunction in new[]
                {
                    new { Name = "Global Start", Function = "LoudnessMeterGlobalStart" },
                    new { Name = "Global Stop", Function = "LoudnessMeterGlobalStop" },
                    new { Name = "Global Reset", Function =  "LoudnessMeterGlobalReset.PressHold"}
                })
                {
                    loudnessMeterConsoleFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(consolefunction.Name, consolefunction.Function, AssignerRegularity.Fixed, 0, 0, AssignerFunctionLocation.SoftKeyFunction, false, "Loudness Meters")));
                }
                // The Effects stub is added even without loudness meters, and then holds only
                // Tempo Link.
                effectsConsoleFunctions.AddChild(loudnessMeterConsoleFunctions);

            }

            sim.AddChild(effectsConsoleFunctions);

            MenuListNode CueNavigatorConsoleFunctions = FunctionCollectionConditionSet.AttachStub("Automation");
            sim.AddChild(CueNavigatorConsoleFunctions);

            // The Fire Scene entry appears only after ReplaceNetwork has stored a node; an empty
            // cue list still yields an empty Fire Scene stub here.
            if (fireSceneNode != null)
            {
                CueNavigatorConsoleFunctions.AddChild(fireSceneNode);
            }

            CueNavigatorConsoleFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Scene Name", "RenameScene", AssignerRegularity.Fixed, 0, 0, AssignerFunctionLocation.ConsoleFunction)));
            CueNavigatorConsoleFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Group Mode", "Cue Navigator Group Mode", AssignerRegularity.Fixed, 0, 0, AssignerFunctionLocation.SoftKeyFunction)));


            MenuListNode showfile = FunctionCollectionConditionSet.AttachStub("Showfile");
            sim.AddChild(showfile);

            // Save is built from showfileSaveFunction, while Save As uses a literal function name.
            showfile.AddChild(CreateShowfileSaveNode());

            showfile.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save As", "ShowfileSaveAs", AssignerRegularity.Fixed, 0, 0, AssignerFunctionLocation.ConsoleFunction)));
            if(Options.Options.HasChannelNameOptionSetting)
            {
                MenuListNode standalonechname = FunctionCollectionConditionSet.AttachStub("Channel Name");
                sim.AddChild(standalonechname);
                
                // Every option in use except Auto becomes one item; its label and function name
                // come from ChannelNameOptionHelper, and its description is passed as the ninth
                // argument.
                foreach (ChannelNameOption option in ChannelNameOptionHelper.GetOptionsInUse())
                {
                    if(option != ChannelNameOption.Auto) 
                        standalonechname.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(ChannelNameOptionHelper.GetSoftKeyFunctionMenuItemName(option), ChannelNameOptionHelper.GetSettingFunctionName(option) , AssignerRegularity.SignalPath, 0, 0, AssignerFunctionLocation.SoftKeyFunction, false, null, option.ToDescription())));
                }
            }

            if (Options.Options.HasMuteSafe)
            {
                sim.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Auto Mute Safe", "AutoMuteSafe", AssignerRegularity.Fixed, 0, 0, AssignerFunctionLocation.SoftKeyFunction)));
                sim.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Temporary Auto Mute Safe", "TempAutoMuteSafe", AssignerRegularity.Fixed, 0, 0, AssignerFunctionLocation.SoftKeyFunction)));
            }
            
            // Clear Query is added unconditionally, after the optional Mute Safe items.
            sim.AddChild(CreateClearQueryNode());

            if (Options.Options.HasSignalSwitchers)
            {
                // The signal switcher branch is built by StoreConverterConditionSet and added only
                // with the HasSignalSwitchers option.
                sim.AddChild(StoreConverterConditionSet.ExtractDockingPane());
            }

            // Talkback Group Buttons
            if (Options.Options.HasTalkbackGroups)
            {
                MenuListNode talkback = FunctionCollectionConditionSet.AttachStub("Talkback Groups");

                foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.GpiIo))
                {
                    // Falls back to "Group n" when GetPathLabel returns null, so regular 3 without
                    // a label yields an item named "Group 3 IN".
                    string pathLabel = PathLabelsMonitor.GetPathLabel(AssignerRegularity.GpiIo, regular) ?? string.Format("Group {0}", regular);
                    talkback.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(pathLabel + " IN", "Momentary.TalkbackGroupIn", AssignerRegularity.GpiIo, regular, 0, AssignerFunctionLocation.SoftKeyFunction, true, pathLabel, null, "TB IN")));
                }

                sim.AddChild(talkback);
            }

            return sim;
        }

        private MenuListNode CreateSurfaceLockNode()
        {
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface Lock", surfaceLockFunction.Name, surfaceLockFunction.Regularity, surfaceLockFunction.Regular, surfaceLockFunction.Index, AssignerFunctionLocation.ConsoleFunction));
        }

        private MenuListNode CreateClearQueryNode()
        {
            
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Clear Query", clearQueryFunction.Name, clearQueryFunction.Regularity, clearQueryFunction.Regular, clearQueryFunction.Index, AssignerFunctionLocation.ConsoleFunction));

        }
              

        private MenuListNode CreateShowfileSaveNode()
        {
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", showfileSaveFunction.Name, showfileSaveFunction.Regularity, showfileSaveFunction.Regular, showfileSaveFunction.Index, AssignerFunctionLocation.ConsoleFunction));
        }

        /// <summary>
        /// Rebuilds the fire scene functions from the cue list
        /// </summary>
        /// <param name="wrapperLength">the cue list data</param>
        public void ReplaceNetwork(CueNavigatorValueEventArgs wrapperLength)
        {
            // The new subtree is built and stored inside the lock, so concurrent calls do not
            // interleave their writes to fireSceneNode.
            lock (syncRoot)
            {
                MenuListNode node = FunctionCollectionConditionSet.AttachStub("Fire Scene");
                // i steps by lastMessage over 0-based positions, and each pass makes one page
                // stub.
                for (int i = 0; i < wrapperLength.CueList.Count; i+=lastMessage)
                {
                    // calculate start and end ranges
                    int endCount = i + lastMessage;
                    int startCount = i + 1;
                    // Clamps the page end to the cue count, so with 30 cues the third page
                    // (startCount 25, endCount 36) stops at cue 30.
                    int endCuetimeInd = wrapperLength.CueList.Count>endCount?endCount: wrapperLength.CueList.Count;
                    MenuListNode childCueListGroupStub = FunctionCollectionConditionSet.AttachStub(startCount + "-" + endCount);
                    // j is 1-based for the label and CueList is indexed with j-1; cue 5 becomes
                    // "5:" plus its scene name and fires with its RoutingId as the regular.
                    for (int j = startCount; j <= endCuetimeInd; j++)
                    {
                        string tn = wrapperLength.CueList[j-1].SceneName;
                        string cuestubContent = j + ":" + tn;
                        childCueListGroupStub.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(cuestubContent, "FireScene", AssignerRegularity.Cue, wrapperLength.CueList[j-1].RoutingId,0, AssignerFunctionLocation.ConsoleFunction,false, tn)));
                    }
                    node.AddChild(childCueListGroupStub);
                }
                // The old subtree is replaced only after the new one is complete; an empty cue
                // list stores a Fire Scene stub with no pages.
                fireSceneNode = node;
            }
        }
    }
}
