/*
 * Builds the console functions menu tree from menu nodes and soft-key function items. CleanDomain
 * assembles a fresh tree on every call, and several sections appear only when the matching Options
 * flag is set. ViewDisk rebuilds the Fire Scene branch from a cue list and stores it under
 * syncLock; CleanDomain reads that stored branch under the same lock, so the Fire Scene entry
 * appears only once ViewDisk has run. OpenActivity registers the Path regularity with the label
 * monitor when talkback groups exist; CleanDomain later uses those labels to name the groups.
 * Three FunctionId fields supply the name, regularity, regular and index for the surface lock,
 * showfile save and clear query items.
 */
namespace ViewModel
{
    using System;
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework;
    using PRIRORA.UtilsLib;
    using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

    /// <summary>
    /// Builds the console functions menu tree.
    /// </summary>
    internal class PathServiceBookmarkConverter : ContextFactoryBookmarkConverter
    {
        /// <summary>
        /// Number of cues in each range sub-branch of Fire Scene; ViewDisk steps through the cue
        /// list by this amount.
        /// </summary>
        public const int firstVersion = 12;

        /// <summary>
        /// Guards fireSceneBranch, which ViewDisk writes and CleanDomain reads.
        /// </summary>
        private readonly object syncLock = new object();
        /// <summary>
        /// Supplies every field except the label for the Surface Lock item built in
        /// CreateSurfaceLockNode.
        /// </summary>
        private readonly FunctionId surfaceLockFunction = new FunctionId("SurfaceLockSwitch", AssignerRegularity.Global, 0, 0);
        /// <summary>
        /// Used only by CreateShowfileSaveNode; unlike the other two, its regularity is UserSwitch.
        /// </summary>
        private readonly FunctionId showfileSaveFunction = new FunctionId("ShowfileSaveSwitch", AssignerRegularity.UserSwitch, 0, 0);
        /// <summary>
        /// Used only by CreateClearQueryNode.
        /// </summary>
        private readonly FunctionId clearQueryFunction = new FunctionId("QueryManager.ClearQuery", AssignerRegularity.Global, 0, 0);

        /// <summary>
        /// Stays null until the first ViewDisk call; after that, each call replaces it with a
        /// complete new branch.
        /// </summary>
        private MenuListNode fireSceneBranch;

        public void OpenActivity()
        {
            //Monitor talkback group labels when the console has talkback groups.
            if (Options.Options.HasTalkbackGroups)
            {
                // Path is the regularity the talkback group loop in CleanDomain reads labels for.
                PathLabelsMonitor.MonitorRegularities(new[] { AssignerRegularity.Path });
            }
        }

        //Builds the console functions menu.
        internal MenuListNode CleanDomain()
        {
            // Root of the returned tree; each section below is built and then added to it as a
            // child.
            var consoleFunctionsBranch = PublishAssembly("Console Functions");

            //Solo Setup
            var soloSetupBranch = PublishAssembly("Solo Setup");
            // SIP uses regular 0 and the ControlRoom location, like the two additive solo items
            // that follow.
            soloSetupBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "SIP",
                        "SoloInPlaceEnable",
                        AssignerRegularity.UserSwitch,
                        0,
                        0,
                        AssignerFunctionLocation.ControlRoom,
                        false)));

            // The two additive solo items use fixed regulars 1 and 2, while the feed point loop
            // below covers every additive solo regular.
            soloSetupBranch.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Additive Solo A",
                        "AdditiveSolo",
                        AssignerRegularity.AdditiveSolo,
                        1,
                        0,
                        AssignerFunctionLocation.ControlRoom,
                        false)));

            soloSetupBranch.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Additive Solo B",
                        "AdditiveSolo",
                        AssignerRegularity.AdditiveSolo,
                        2,
                        0,
                        AssignerFunctionLocation.ControlRoom,
                        false)));

            // Adds one feed point sub-branch per additive solo regular, each with the same four
            // items aimed at that regular.
            foreach (int soloRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.AdditiveSolo))
            {
                // Maps the regular to a capital letter counting from 'A': regular 1 gives 'A', 2
                // gives 'B', and 27 wraps back to 'A' because of the modulo 26.
                char soloLetter = (char)(0x41 + (soloRegular - 1) % 26);
                string soloName = "Solo " + soloLetter;
                // For regular 2 this branch is titled "Solo B Default Feed Point", and each of its
                // items carries "Solo B" as the last argument.
                var feedPointBranch = PublishAssembly(soloName + " Default Feed Point");
                feedPointBranch.AddChild(
                    new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "None",
                            "MainSoloFeedNone",
                            AssignerRegularity.AdditiveSolo,
                            soloRegular,
                            0,
                            AssignerFunctionLocation.ControlRoom,
                            false,
                            soloName)));

                feedPointBranch.AddChild(
                    new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Pre Fader",
                            "MainSoloFeedPreFader",
                            AssignerRegularity.AdditiveSolo,
                            soloRegular,
                            0,
                            AssignerFunctionLocation.ControlRoom,
                            false,
                            soloName)));

                feedPointBranch.AddChild(
                    new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Post All",
                            "MainSoloFeedPostAll",
                            AssignerRegularity.AdditiveSolo,
                            soloRegular,
                            0,
                            AssignerFunctionLocation.ControlRoom,
                            false,
                            soloName)));

                feedPointBranch.AddChild(
                    new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Toggle Pre/Post",
                            "MainSoloFeedTogglePostAll",
                            AssignerRegularity.AdditiveSolo,
                            soloRegular,
                            0,
                            AssignerFunctionLocation.ControlRoom,
                            false,
                            soloName)));

                // Each feed point branch becomes a child of Solo Setup, after the three fixed
                // items.
                soloSetupBranch.AddChild(feedPointBranch);
            }

            // Solo Setup is added after its loop has finished, so the branch is complete when it
            // is attached.
            consoleFunctionsBranch.AddChild(soloSetupBranch);

            //Tile Setup
            var tileSetupBranch = PublishAssembly("Tile Setup");

            // All four tile items use the Global regularity and the Local location.
            tileSetupBranch.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Screen Follow Select",
                        "ScreenFollowSelectMode",
                        AssignerRegularity.Global,
                        0,
                        0,
                        AssignerFunctionLocation.Local)));

            tileSetupBranch.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Link Channel Control Tile",
                        "FocusLockMode",
                        AssignerRegularity.Global,
                        0,
                        0,
                        AssignerFunctionLocation.Local)));

            tileSetupBranch.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Query To Focus Fader",
                        "ShowQueryOnFocusFader",
                        AssignerRegularity.Global,
                        0,
                        0,
                        AssignerFunctionLocation.Local)));

            tileSetupBranch.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Lock To User Keys",
                        "KeypadLockMode",
                        AssignerRegularity.Global,
                        0,
                        0,
                        AssignerFunctionLocation.Local)));

            // Path Label LCD is nested inside Tile Setup rather than attached to the root.
            var pathLabelBranch = PublishAssembly("Path Label LCD");

            pathLabelBranch.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Show Info",
                        "LcdShowTypeInfoSwitch",
                        AssignerRegularity.Global,
                        0,
                        0,
                        AssignerFunctionLocation.Local)));

            pathLabelBranch.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Show Solo",
                        "LcdShowTypeSoloSwitch",
                        AssignerRegularity.Global,
                        0,
                        0,
                        AssignerFunctionLocation.Local)));

            // Added after the four tile items, so it is the last child of Tile Setup.
            tileSetupBranch.AddChild(pathLabelBranch);
            consoleFunctionsBranch.AddChild(tileSetupBranch);

            // Channel View Options exists only on consoles with the KVM card option, and it sits
            // between Tile Setup and Follow Setup.
            if (Options.Options.HasKvmCard)
            {
                var channelViewBranch = PublishAssembly("Channel View Options");
                channelViewBranch.AddChild(new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Anchor Channel View",
                            "AnchorChannelViewFunction",
                            AssignerRegularity.Global,
                            0,
                            0,
                            AssignerFunctionLocation.Local)));

                consoleFunctionsBranch.AddChild(channelViewBranch);
            }

            //Follow Setup
            var followSetupBranch = PublishAssembly("Follow Setup");
            // Follow Setup holds only this one item.
            followSetupBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Follow Mode On/Off",
                        "SwitchFollowingActive",
                        AssignerRegularity.Global,
                        0,
                        0,
                        AssignerFunctionLocation.Local)));

            consoleFunctionsBranch.AddChild(followSetupBranch);

            var externalScreenBranch = PublishAssembly("External Screen");

            // The item text stays "Overview", but the function name it triggers depends on
            // IsLiveFamily.
            externalScreenBranch.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Overview",
                        Options.Options.IsLiveFamily ? "SelectOverview" : "SelectOverviewScreen",
                        AssignerRegularity.UserSwitch,
                        0,
                        0,
                        AssignerFunctionLocation.Local)));

            // The same IsLiveFamily choice sets the function name for the Automation screen item.
            externalScreenBranch.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Automation",
                        Options.Options.IsLiveFamily ? "SelectAutomation" : "SelectAutomationScreen",
                        AssignerRegularity.UserSwitch,
                        0,
                        0,
                        AssignerFunctionLocation.Local)));

            consoleFunctionsBranch.AddChild(externalScreenBranch);
            // These two children come from helpers outside the tree built here: a branch from
            // another converter, then the surface lock item.
            consoleFunctionsBranch.AddChild(ConnectionStreamBookmarkConverter.ExtractVector());
            consoleFunctionsBranch.AddChild(CreateSurfaceLockNode());

            //Effects
            var effectsBranch = PublishAssembly("Effects");
            {
                // One tap tempo item per effects rack regular.
                var tempoBranch = PublishAssembly("Tempo Link");
                // The bounds are inclusive at both ends, so Min 1 and Max 4 would give four items,
                // "Rack 1 Tap Tempo" through "Rack 4 Tap Tempo".
                for (int i = AssignerRegularityHelper.Min(AssignerRegularity.EffectsRack); i <= AssignerRegularityHelper.Max(AssignerRegularity.EffectsRack); i++)
                {
                    tempoBranch.AddChild(
                        new FunctionMenuListNode(
                            new SoftKeyFunctionMenuItem(
                                $"Rack {i} Tap Tempo",
                                "TapTempoFunction.TempoDelay",
                                AssignerRegularity.EffectsRack,
                                i,
                                0,
                                AssignerFunctionLocation.Local)));
                }

                effectsBranch.AddChild(tempoBranch);

                if (Options.Options.HasLoudnessMeters)
                {
                    var loudnessMetersBranch = PublishAssembly("Loudness Meters");

                    // Each entry pairs the text shown on the item with the function name it
                    // triggers.
                    var globalFunctions = new[]
                        {
                            new ProcessContextBookmarkConverter<string, string>("Global Start", "LoudnessMeterGlobalStart"),
                            new ProcessContextBookmarkConverter<string, string>("Global Stop", "LoudnessMeterGlobalStop"),
                            new ProcessContextBookmarkConverter<string, string>("Global Reset", "LoudnessMeterGlobalReset.PressHold")
                        };

                    // The three global items share the UserSwitch regularity, regular 0 and the
                    // same "Loudness Meters" last argument.
                    foreach (var loudnessFunction in globalFunctions)
                    {
                        loudnessMetersBranch.AddChild(
                            new FunctionMenuListNode(
                                new SoftKeyFunctionMenuItem(
                                    loudnessFunction.DisplayName,
                                    loudnessFunction.FnName,
                                    AssignerRegularity.UserSwitch,
                                    0,
                                    0,
                                    AssignerFunctionLocation.ControlRoom,
                                    false,
                                    "Loudness Meters")));
                    }

                    effectsBranch.AddChild(loudnessMetersBranch);
                }

                // Effects is attached even when only Tempo Link is inside it.
                consoleFunctionsBranch.AddChild(effectsBranch);
            }

            var automationBranch = PublishAssembly("Automation");
            // The Automation branch is attached before it is filled, and the children added below
            // still land in it.
            consoleFunctionsBranch.AddChild(automationBranch);

            MenuListNode fireScene;
            // Takes a snapshot under the lock, so a ViewDisk call running at the same moment
            // cannot swap the branch while it is being read.
            lock (syncLock)
            {
                fireScene = fireSceneBranch;
            }
            // Before ViewDisk has run, Automation holds only the rename and group mode items.
            if (fireScene != null)
            {
                //Fire Scene
                automationBranch.AddChild(fireScene);
            }

            //Rename
            automationBranch.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Scene Name",
                        "RenameScene",
                        AssignerRegularity.UserSwitch,
                        0,
                        0,
                        AssignerFunctionLocation.Local)));

            //Group Mode
            automationBranch.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Group Mode",
                        "Cue Navigator Group Mode",
                        AssignerRegularity.UserSwitch,
                        0,
                        0,
                        AssignerFunctionLocation.ControlRoom)));

            //Save/Save As
            var showfileBranch = PublishAssembly("Showfile");
            // Showfile is attached first and filled afterwards, with Save placed before Save As.
            consoleFunctionsBranch.AddChild(showfileBranch);
            showfileBranch.AddChild(CreateShowfileSaveNode());

            showfileBranch.AddChild(
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Save As",
                        "ShowfileSaveAs",
                        AssignerRegularity.UserSwitch,
                        0,
                        0,
                        AssignerFunctionLocation.Local)));

            // Channel Name Options
            if (Options.Options.HasChannelNameOptionSetting)
            {
                var channelNameBranch = PublishAssembly("Channel Name");
                consoleFunctionsBranch.AddChild(channelNameBranch);

                // Items follow the PriorityOrder sequence, and the None option never gets an item.
                foreach (ChannelNameOption priMode in ChannelNameOptionHelper.PriorityOrder)
                {
                    if (priMode != ChannelNameOption.None)
                    {
                        // Both the item label and the function name come from the helper for this
                        // option, and the option's description is passed as an extra argument.
                        channelNameBranch.AddChild(
                            new FunctionMenuListNode(
                                new SoftKeyFunctionMenuItem(
                                    ChannelNameOptionHelper.GetSoftKeyFunctionMenuItemName(priMode),
                                    ChannelNameOptionHelper.GetSettingFunctionName(priMode),
                                    AssignerRegularity.Global,
                                    0,
                                    0,
                                    AssignerFunctionLocation.ControlRoom,
                                    false,
                                    null,
                                    priMode.ToDescription())));
                    }
                }
            }

            if (Options.Options.HasMuteSafe)
            {
                // The two mute safe items are added straight to the root rather than to a
                // sub-branch.
                consoleFunctionsBranch.AddChild(
                    new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Auto Mute Safe",
                            "AutoMuteSafe",
                            AssignerRegularity.UserSwitch,
                            0,
                            0,
                            AssignerFunctionLocation.ControlRoom)));

                consoleFunctionsBranch.AddChild(
                    new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Temporary Auto Mute Safe",
                            "TempAutoMuteSafe",
                            AssignerRegularity.UserSwitch,
                            0,
                            0,
                            AssignerFunctionLocation.ControlRoom)));
            }

            // Add clear query function
            consoleFunctionsBranch.AddChild(this.CreateClearQueryNode());

            // Add signal switchers branch
            if (Options.Options.HasSignalSwitchers)
            {
                // Both of these branches come from static builders on other converters, each
                // chosen by its own option flag.
                consoleFunctionsBranch.AddChild(
                    SolutionAttributeBookmarkConverter.CleanAddin());
            }

            // One branch covers both redundant DSP and backup audio server support.
            if (Options.Options.SupportsRedundantDsp || Options.Options.SupportsBackupAudioServer)
            {
                consoleFunctionsBranch.AddChild(
                    TextFileTypeBookmarkConverter.CleanAddin());
            }

            // Add Talkback TB IN branch.
            if (Options.Options.HasTalkbackGroups)
            {
                var talkbackGroupBranch = PublishAssembly("Talkback Groups");

                // One item per Path regular; talkback groups use the Path regularity.
                foreach (int reg in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Path))
                {
                    // Uses the monitored label when there is one, otherwise a name like "Group 3"
                    // for regular 3.
                    var groupName = PathLabelsMonitor.GetPathLabel(AssignerRegularity.Path, reg)
                        ?? string.Format("Group {0}", reg);

                    // The item text adds " IN" to the group name, and the plain group name is
                    // passed as a separate argument.
                    talkbackGroupBranch.AddChild(
                        new FunctionMenuListNode(
                            new SoftKeyFunctionMenuItem(
                                groupName + " IN",
                                "Momentary.TalkbackGroupIn",
                                AssignerRegularity.Path,
                                reg,
                                0,
                                AssignerFunctionLocation.ControlRoom,
                                true,
                                groupName,
                                null,
                                "TB IN")));
                }

                consoleFunctionsBranch.AddChild(talkbackGroupBranch);
            }

            // The tree is new on every call, except for the Fire Scene branch read from the stored
            // field.
            return consoleFunctionsBranch;
        }

        // Provides the access to the Surface Lock function.
        private MenuListNode CreateSurfaceLockNode()
        {
            // Every argument except the label comes from surfaceLockFunction, so changing that
            // field changes this item.
            return new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Surface Lock",
                        surfaceLockFunction.Name,
                        surfaceLockFunction.Regularity,
                        surfaceLockFunction.Regular,
                        surfaceLockFunction.Index,
                        AssignerFunctionLocation.Local));
        }

        private MenuListNode CreateClearQueryNode()
        {
            // The item is built only from the clearQueryFunction fields, using the Local location.
            return new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "Clear Query",
                    clearQueryFunction.Name,
                    clearQueryFunction.Regularity,
                    clearQueryFunction.Regular,
                    clearQueryFunction.Index,
                    AssignerFunctionLocation.Local));
        }

        private MenuListNode CreateShowfileSaveNode()
        {   // Showfile Save
            // The item is built from showfileSaveFunction, whose regularity is UserSwitch.
            return new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "Save",
                    showfileSaveFunction.Name,
                    showfileSaveFunction.Regularity,
                    showfileSaveFunction.Regular,
                    showfileSaveFunction.Index,
                    AssignerFunctionLocation.Local));
        }

        /// <summary>
        /// Rebuilds the Fire Scene branch from the cue list. CleanDomain only shows the result the
        /// next time it builds the menu.
        /// </summary>
        public void ViewDisk(CueNavigatorValueEventArgs parentUri)
        {
            // Add fire scene menu
            lock (syncLock)
            {
                // A fresh branch replaces the old one entirely, so cues that have been removed do
                // not linger in the menu; it is stored only once it is complete.
                var fireScene = PublishAssembly("Fire Scene");

                // Walks the cue list in steps of twelve. With 30 cues, start takes the values 0,
                // 12 and 24, giving three range sub-branches.
                for (int start = 0; start < parentUri.CueList.Count; start += firstVersion)
                {
                    int end = start + firstVersion;
                    int first = start + 1;
                    // Caps the last cue at the list size. With 30 cues, the third group holds cues
                    // 25 to 30.
                    int last = parentUri.CueList.Count > end ? end : parentUri.CueList.Count;
                    var rangeBranch = PublishAssembly(first + "-" + end);

                    for (int cueNumber = first; cueNumber <= last; ++cueNumber)
                    {
                        // Cue numbers start at 1, so the list is read at cueNumber - 1. The label
                        // looks like "5:Intro" for cue 5.
                        string sceneName = parentUri.CueList[cueNumber - 1].SceneName;
                        string label = cueNumber + ":" + sceneName;
                        rangeBranch.AddChild(
                            new FunctionMenuListNode(
                                new SoftKeyFunctionMenuItem(
                                label,
                                "FireScene",
                                AssignerRegularity.CueEvent,
                                parentUri.CueList[cueNumber - 1].RoutingId,
                                0,
                                AssignerFunctionLocation.Local,
                                false,
                                sceneName)));
                    }

                    fireScene.AddChild(rangeBranch);
                }

                // Assigned only after every range has been added, so a reader holding the lock
                // never sees a half-built branch.
                fireSceneBranch = fireScene;
            }
        }
    }
}
