/*
 * Builds the "Console Functions" toolbox menu tree and keeps a separately built "Fire Scene"
 * branch for it. SearchPartition creates a fresh tree on each call, adds branches only when the
 * matching Options flags are set, and splices in the Fire Scene branch that DeletePage last
 * stored. DeletePage rebuilds that branch from a cue list and groups the cues into pages of
 * CuesPerPage items. Both methods share syncRoot, so the stored branch is read and replaced as a
 * whole. When talkback groups exist, FindContext registers their regularity with
 * PathLabelsMonitor, whose labels SearchPartition later reads for the talkback items.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.DisplayUtils;
using PRIRORA.UtilsLib;

namespace ViewModel
{
	/// <summary>
	/// These provide/define lists of AssignerTargFunction's used in toolboxes.
	/// </summary>
	internal class DomainContextToolboxSite : DeviceTableToolboxSite
	{

        /// <summary>
        /// This is the largest number of cues in one page branch in DeletePage; the page loop also
        /// steps its start index by this amount.
        /// </summary>
        public const int CuesPerPage = 12;

		public DomainContextToolboxSite()
		{
		}

        /// <summary>
        /// Acts only when the options report talkback groups, which is the same condition under
        /// which SearchPartition builds the talkback branch that calls
        /// PathLabelsMonitor.GetPathLabel.
        /// </summary>
        public void FindContext()
        {
            if (Options.Options.HasTalkbackGroups)
            {
                PathLabelsMonitor.MonitorRegularities(new[] { AssignerRegularity.PerTalkbackGroup });
            }
        }

		#region Toolbox landmarks
        /// <summary>
        /// Guards fireSceneBranch, which DeletePage writes and SearchPartition reads.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Each of the three FunctionId fields holds a name, regularity, regular and index.
        /// SurfaceLockNode, SaveNode and ClearQueryNode copy these parts into a new menu item on
        /// every call.
        /// </summary>
        private readonly FunctionId surfaceLockFunction = new FunctionId("SurfaceLockSwitch", AssignerRegularity.GlobalToggleGroup, 0, 0);

        private readonly FunctionId showfileSaveFunction = new FunctionId("ShowfileSaveSwitch", AssignerRegularity.GlobalControls, 0, 0);

        private readonly FunctionId clearQueryFunction = new FunctionId("QueryManager.ClearQuery", AssignerRegularity.GlobalToggleGroup, 0, 0);

        /// <summary>
        /// Null until DeletePage first runs; until then SearchPartition adds no Fire Scene branch
        /// under Automation.
        /// </summary>
        private MenuListNode fireSceneBranch;

        /// <summary>
        /// Every call creates new nodes, so the returned tree reflects the options and the stored
        /// Fire Scene branch at the time of the call. The order of the AddChild calls sets the
        /// order of the branches under the root.
        /// </summary>
        internal MenuListNode SearchPartition()
        {
            MenuListNode sourcePage = ToggleDomain("Console Functions");
            MenuListNode soloToolbox = ToggleDomain("Solo Setup");
            // The SIP item passes no regular, while the two additive items pass regulars 1 and 2
            // of SecondarySoloGroup.
            soloToolbox.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("SIP", "SoloInPlaceEnable", AssignerRegularity.GlobalControls)));
            soloToolbox.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo A", "AdditiveSolo", AssignerRegularity.SecondarySoloGroup, 1)));
            soloToolbox.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo B", "AdditiveSolo", AssignerRegularity.SecondarySoloGroup, 2)));
            // Adds one feed-point branch per secondary solo group. Each of its four items carries
            // the group number as the regular and the "Solo X" text as an extra argument.
            foreach (var soloChannel in AssignerRegularityHelper.AllRegulars(AssignerRegularity.SecondarySoloGroup))
            {
                // Maps group 1 to 'A' (65 is ASCII 'A') and group 2 to 'B', wrapping every 26, so
                // group 27 maps back to 'A'.
                char letter = (char)(65 + ((soloChannel - 1) % 26));
                string solo = "Solo " + letter;
                MenuListNode secondaryFeedToolbox = ToggleDomain(solo + " Default Feed Point");
                secondaryFeedToolbox.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("None", "MainSoloFeedNone", AssignerRegularity.SecondarySoloGroup, soloChannel, 0, AssignerFunctionLocation.SoftKey, false, solo)));
                secondaryFeedToolbox.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pre Fader", "MainSoloFeedPreFader", AssignerRegularity.SecondarySoloGroup, soloChannel, 0, AssignerFunctionLocation.SoftKey, false, solo)));
                secondaryFeedToolbox.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Post All", "MainSoloFeedPostAll", AssignerRegularity.SecondarySoloGroup, soloChannel, 0, AssignerFunctionLocation.SoftKey, false, solo)));
                secondaryFeedToolbox.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Toggle Pre/Post", "MainSoloFeedTogglePostAll", AssignerRegularity.SecondarySoloGroup, soloChannel, 0, AssignerFunctionLocation.SoftKey, false, solo)));
                soloToolbox.AddChild(secondaryFeedToolbox);
            }
            sourcePage.AddChild(soloToolbox);
            MenuListNode kvmBranch = ToggleDomain("Tile Setup");
            // Tile Setup items pass regular and index 0 with AssignerFunctionLocation.Here, as
            // most global items below do.
            kvmBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Follow Select", "ScreenFollowSelectMode", AssignerRegularity.GlobalToggleGroup, 0, 0, AssignerFunctionLocation.Here)));
            kvmBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Link Channel Control Tile", "FocusLockMode", AssignerRegularity.GlobalToggleGroup, 0, 0, AssignerFunctionLocation.Here)));
            kvmBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Query To Focus Fader", "ShowQueryOnFocusFader", AssignerRegularity.GlobalToggleGroup, 0, 0, AssignerFunctionLocation.Here)));
            kvmBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Lock To User Keys", "KeypadLockMode", AssignerRegularity.GlobalToggleGroup, 0, 0, AssignerFunctionLocation.Here)));
            MenuListNode meterPageLabelBranch = ToggleDomain("Path Label LCD");
            meterPageLabelBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Info", "LcdShowTypeInfoSwitch", AssignerRegularity.GlobalToggleGroup, 0, 0, AssignerFunctionLocation.Here)));
            meterPageLabelBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Solo", "LcdShowTypeSoloSwitch", AssignerRegularity.GlobalToggleGroup, 0, 0, AssignerFunctionLocation.Here)));
            kvmBranch.AddChild(meterPageLabelBranch);
            sourcePage.AddChild(kvmBranch);
            // Channel View Options is present only when a KVM card is fitted.
            if (Options.Options.HasKvmCard)
            {
                MenuListNode sceneLinkBranch = ToggleDomain("Channel View Options");
                sceneLinkBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Anchor Channel View", "AnchorChannelViewFunction", AssignerRegularity.GlobalToggleGroup, 0, 0, AssignerFunctionLocation.Here)));
                sourcePage.AddChild(sceneLinkBranch);
            }
            MenuListNode followBranch = ToggleDomain("Follow Setup");
            followBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Follow Mode On/Off", "SwitchFollowingActive", AssignerRegularity.GlobalToggleGroup, 0, 0, AssignerFunctionLocation.Here)));
            sourcePage.AddChild(followBranch);
            MenuListNode sceneBranch = ToggleDomain("External Screen");
            // Live-family consoles use different function names for these two screen items.
            sceneBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", Options.Options.IsLiveFamily ? "SelectOverview" : "SelectOverviewScreen", AssignerRegularity.GlobalControls, 0, 0, AssignerFunctionLocation.Here)));
            sceneBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", Options.Options.IsLiveFamily ? "SelectAutomation" : "SelectAutomationScreen", AssignerRegularity.GlobalControls, 0, 0, AssignerFunctionLocation.Here)));
            sourcePage.AddChild(sceneBranch);
            // Branches built by other toolbox sites are placed at fixed positions among the local
            // branches.
            sourcePage.AddChild(MethodQueueToolboxSite.PrintAspect());
            sourcePage.AddChild(SurfaceLockNode());
            {
                MenuListNode fxBranch = ToggleDomain( "Effects");
                {
                    MenuListNode taplinkBranch = ToggleDomain( "Tempo Link");
                    // Adds one tap-tempo item per effect rack, from the regularity's Min to its
                    // Max inclusive, with the rack number as the regular.
                    for (int rackIndex = AssignerRegularityHelper.Min(AssignerRegularity.EffectRack); rackIndex <= AssignerRegularityHelper.Max(AssignerRegularity.EffectRack); ++rackIndex)
                    {
                        taplinkBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rack " + rackIndex + " Tap Tempo", "TapTempoFunction.TempoDelay", AssignerRegularity.EffectRack, rackIndex, 0, AssignerFunctionLocation.Here)));
                    }
                    fxBranch.AddChild(taplinkBranch);
                    #region Loudness meters
                    if (Options.Options.HasLoudnessMeters)
                    {
                        MenuListNode branch = ToggleDomain("Loudness Meters");
                        // Each pair is a display name followed by a function name, which the loop
                        // below reads back as DisplayName and FnName.
                        var items = new[]
                            {
                                new DeploymentToolboxSite<string, string>("Global Start", "LoudnessMeterGlobalStart"),
                                new DeploymentToolboxSite<string, string>("Global Stop", "LoudnessMeterGlobalStop"),
                                new DeploymentToolboxSite<string, string>("Global Reset", "LoudnessMeterGlobalReset.PressHold"), // Press Hold is associated with Reset to prevent random triggering.
                            };
                        foreach (var item in items)
                        {
                            // All three items share GlobalControls with regular 0 and pass
                            // "Loudness Meters" as an extra argument.
                            branch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(item.DisplayName, item.FnName, AssignerRegularity.GlobalControls, 0, 0, AssignerFunctionLocation.SoftKey, false, "Loudness Meters")));
                        }
                        fxBranch.AddChild(branch);
                    }
                    #endregion //Loudness meters
                    sourcePage.AddChild(fxBranch);
                    MenuListNode automationBranch = ToggleDomain( "Automation");
                    sourcePage.AddChild(automationBranch);

                    // The field is copied inside the lock so the value read is the one DeletePage
                    // last stored; adding the node happens after the lock is released.
                    MenuListNode fireScene;
                    lock (syncRoot)
                    {
                        fireScene = fireSceneBranch;
                    }
                    // If no cue list has been processed yet, the Automation branch holds only the
                    // two items below.
                    if (fireScene != null)
                    {
                        automationBranch.AddChild(fireScene);
                    }
                    automationBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Scene Name", "RenameScene", AssignerRegularity.GlobalControls, 0, 0, AssignerFunctionLocation.Here)));
                    automationBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Group Mode", "Cue Navigator Group Mode", AssignerRegularity.GlobalControls)));
                    MenuListNode managementBranch = ToggleDomain( "Showfile");
                    sourcePage.AddChild(managementBranch);
                    managementBranch.AddChild(SaveNode());
                    managementBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save As", "ShowfileSaveAs", AssignerRegularity.GlobalControls, 0, 0, AssignerFunctionLocation.Here)));
                    // The Channel Name branch is added to the root before its items are filled in;
                    // the order does not change the result, because the same node object is
                    // filled.
                    if (Options.Options.HasChannelNameOptionSetting)
                    {
                        MenuListNode channelNamesBranch = ToggleDomain("Channel Name");
                        sourcePage.AddChild(channelNamesBranch);
                        // Adds one setting item per option in PriorityOrder except ConsoleDefault,
                        // and passes the option's description as an extra argument.
                        foreach (ChannelNameOption option in ChannelNameOptionHelper.PriorityOrder)
                        {
                            if (option != ChannelNameOption.ConsoleDefault)
                            {
                                channelNamesBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                                    ChannelNameOptionHelper.GetSoftKeyFunctionMenuItemName(option),
                                    ChannelNameOptionHelper.GetSettingFunctionName(option), AssignerRegularity.GlobalToggleGroup,
                                    0, 0, AssignerFunctionLocation.SoftKey, false, null, option.ToDescription())));
                            }
                        }
                    }

                    if (Options.Options.HasMuteSafe)
                    {
                        sourcePage.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Auto Mute Safe", "AutoMuteSafe", AssignerRegularity.GlobalControls, 0, 0, AssignerFunctionLocation.SoftKey)));
                        sourcePage.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Temporary Auto Mute Safe", "TempAutoMuteSafe", AssignerRegularity.GlobalControls, 0, 0, AssignerFunctionLocation.SoftKey)));
                    }
                    sourcePage.AddChild(ClearQueryNode());
                    if (Options.Options.HasSignalSwitchers)
                    {
                        sourcePage.AddChild(CommandSiteToolboxSite.AttachVector());
                    }
                    // A single branch serves both redundant DSP and backup audio server setups,
                    // and it is added once if either is supported.
                    if (Options.Options.SupportsRedundantDsp || Options.Options.SupportsBackupAudioServer)
                    {
                        sourcePage.AddChild(SelectionLayoutToolboxSite.AttachVector());
                    }
                    #region Talkback Groups
                    if (Options.Options.HasTalkbackGroups)
                    {
                        MenuListNode branch = ToggleDomain("Talkback Groups");
                        // Adds one momentary item per talkback group. The label is the group's
                        // path label; when GetPathLabel returns null it falls back to "Group 3"
                        // for group 3. That label is also passed as an extra argument, with the
                        // short text "TB IN".
                        foreach (var casValue in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerTalkbackGroup))
                        {
                            string item = PathLabelsMonitor.GetPathLabel(AssignerRegularity.PerTalkbackGroup, casValue) ?? string.Format("Group {0}", casValue);
                            branch.AddChild(
                                new FunctionMenuListNode(
                                    new SoftKeyFunctionMenuItem(item + " IN", "Momentary.TalkbackGroupIn", AssignerRegularity.PerTalkbackGroup, casValue, 0, 
                                        AssignerFunctionLocation.SoftKey, true, item, null, "TB IN")));
                        }

                        sourcePage.AddChild(branch);
                    }
                    #endregion //Talkback Groups
                    #region Other
                    if (Options.Options.HasAutomationRecallProtectMode)
                    {
                        sourcePage.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel View Edit Safe Mode", "AutomationRecallProtectMode", AssignerRegularity.GlobalToggleGroup, 0, 0, AssignerFunctionLocation.Here)));
                    }
                    #endregion
                    #region IO functions
                    {
                        MenuListNode ioFunctionsPage = ToggleDomain( "I/O Functions");
                        // This uses the same PressHold suffix as the loudness Global Reset item
                        // and also supplies a longer description string.
                        ioFunctionsPage.AddChild(
                            new FunctionMenuListNode(
                                new SoftKeyFunctionMenuItem("Recalibrate All", "RecalibrateAllOwned.PressHold",
                                    AssignerRegularity.GlobalControls, 0, 0, 
                                    AssignerFunctionLocation.SoftKey, false, null, null, "Recalibrate all Owned Mic Inputs")));
                        sourcePage.AddChild(ioFunctionsPage);
                    }
                    #endregion
                    return sourcePage;
                }
            }
        }

		/// <summary>
		/// Builds a new Surface Lock item from surfaceLockFunction on each call; ClearQueryNode and
		/// SaveNode below follow the same pattern with their own fields.
		/// </summary>
		private MenuListNode SurfaceLockNode()
		{
			return new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Surface Lock", surfaceLockFunction.Name, surfaceLockFunction.Regularity, surfaceLockFunction.Regular, surfaceLockFunction.Index, AssignerFunctionLocation.Here ) );
		}

		private MenuListNode ClearQueryNode()
		{
			return new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Clear Query", clearQueryFunction.Name, clearQueryFunction.Regularity, clearQueryFunction.Regular, clearQueryFunction.Index, AssignerFunctionLocation.Here ) );
		}

		private MenuListNode SaveNode()
		{
			return new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Save", showfileSaveFunction.Name, showfileSaveFunction.Regularity, showfileSaveFunction.Regular, showfileSaveFunction.Index, AssignerFunctionLocation.Here ) );
		}

		#endregion //Toolbox landmarks

        #region Update

        /// <summary>
        /// Rebuilds the Fire Scene branch from queryHeader.CueList. Each page branch holds item
        /// nodes whose regular is the cue's RoutingId and whose text is the one-based cue number
        /// followed by the scene name.
        /// </summary>
        public void DeletePage(CueNavigatorValueEventArgs queryHeader)
        {
            // Locks against other calls to this method and against SearchPartition reading the
            // field; the new branch is stored only once it is complete.
            lock (syncRoot)
            {
                var fireScene = ToggleDomain("Fire Scene");
                // Example with 30 cues: index takes the values 0, 12 and 24, so the pages hold
                // cues 1-12, 13-24 and 25-30, because end is capped at the list count. An empty
                // list adds no pages but still stores an empty Fire Scene branch.
                for (var index = 0; index < queryHeader.CueList.Count; index += CuesPerPage)
                {
                    var page = index + CuesPerPage;
                    var start = index + 1;
                    var end = queryHeader.CueList.Count > page ? page : queryHeader.CueList.Count;
                    var branch = ToggleDomain(start.ToString() + "-" + page);
                    // cueIndex is one-based so the item text shows 1 for the first cue, which is
                    // why the list is read at cueIndex - 1.
                    for (int cueIndex = start; cueIndex <= end; ++cueIndex)
                    {
                        var sceneName = queryHeader.CueList[cueIndex - 1].SceneName;
                        var item = cueIndex + ":" + sceneName;
                        branch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem( item,
                                "FireScene",
                                AssignerRegularity.CueNavigatorCue,
                                queryHeader.CueList[cueIndex - 1].RoutingId, 0, AssignerFunctionLocation.Here, false,
                                sceneName)));
                    }
                    fireScene.AddChild(branch);
                }
                fireSceneBranch = fireScene;
            }
        }
        #endregion

    }
}
