/*
 * Builds the tree of console-wide soft key functions and keeps a separately refreshed list of
 * scenes that can be fired from it. JoinToolbox creates a fresh Console Functions tree on every
 * call, with solo, tile, screen, effects, automation, showfile and other groups; several groups
 * appear only when the matching Options flag is set. SplitToolbox rebuilds the Fire Scene branch
 * from a cue list and stores it in childValues. The next JoinToolbox call attaches that branch
 * under Automation, so scenes appear only after SplitToolbox has run at least once.
 * RegisterEmulator registers the talkback group regularity with PathLabelsMonitor, from which
 * JoinToolbox later reads talkback group names.
 */
namespace ViewModel
{
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using System.Linq;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

    /// <summary>
    /// Root node handler for all functions (soft keys) available on the Live Console
    /// </summary>
    internal class GroupTableDatabaseEditor : PathSettingsDatabaseEditor
    {
        /// <summary>
        /// Guards the rebuild of childValues in SplitToolbox. JoinToolbox reads childValues without
        /// taking this lock, so the new branch is assigned to childValues only once it is complete.
        /// </summary>
        private readonly object colorLength = new object();

        /// <summary>
        /// Identity of the surface lock function, with a fixed name, system-wide regularity and
        /// zero regular and index; FreeDevice builds its menu item from it.
        /// </summary>
        private readonly FunctionId rootWindow = new FunctionId("SurfaceLockSwitch", AssignerRegularity.SystemAny, 0, 0);

        /// <summary>
        /// Number of cues per Fire Scene sub-branch in SplitToolbox; changing it changes every
        /// group label as well as the group size. Being a public constant, its value is compiled
        /// into any other assembly that reads it.
        /// </summary>
        public const int caption = 12;

        /// <summary>
        /// Identity of the showfile save function, used by FormatAssembly for the Save item.
        /// </summary>
        private readonly FunctionId cancelPosition = new FunctionId("ShowfileSaveSwitch", AssignerRegularity.ShowFile, 0, 0);

        /// <summary>
        /// Identity of the clear query function, used by JoinActivator for the Clear Query item.
        /// </summary>
        private readonly FunctionId wrapperList = new FunctionId("QueryManager.ClearQuery", AssignerRegularity.SystemAny, 0, 0);

        /// <summary>
        /// Latest Fire Scene branch built by SplitToolbox; null until it first runs. The same node
        /// instance is attached to every tree JoinToolbox builds afterwards, until SplitToolbox
        /// replaces it.
        /// </summary>
        private MenuListNode childValues;

        public GroupTableDatabaseEditor()
        {
        }

        /// <summary>
        /// Registers the per-talkback-group regularity with PathLabelsMonitor only when talkback
        /// groups exist. JoinToolbox reads talkback names from the same monitor and falls back to a
        /// numbered name when none comes back.
        /// </summary>
        public void RegisterEmulator()
        {
            if (Options.Options.HasTalkbackGroups)
            {
                PathLabelsMonitor.MonitorRegularities(new[]
                {
                    AssignerRegularity.PerTalkbackGroup
                });
            }
        }

        /// <summary>
        /// Builds a new Console Functions tree on every call and returns its root. Nothing is
        /// cached, so option flags and talkback labels are read afresh each time. Children are
        /// appended in the order below, and a conditional group is simply left out when its flag is
        /// false.
        /// </summary>
        internal MenuListNode JoinToolbox()
        {
            MenuListNode validStream = IncreaseAssembly("Console Functions");

            // The two additive solo items are fixed to solo bus regulars 1 and 2. The feed point
            // sub-branches below cover every solo bus regular reported by
            // AssignerRegularityHelper.
            MenuListNode target = IncreaseAssembly("Solo Setup");
            target.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem("SIP", "SoloInPlaceEnable", AssignerRegularity.ShowFile, 0, 0)
            ));

            target.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem("Additive Solo A", "AdditiveSolo", AssignerRegularity.SoloBus, 1, 0)
            ));

            target.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem("Additive Solo B", "AdditiveSolo", AssignerRegularity.SoloBus, 2, 0)
            ));

            foreach (int validSt in AssignerRegularityHelper.AllRegulars(AssignerRegularity.SoloBus))
            {
                // Maps the 1-based bus regular to a letter, wrapping after 26: regular 1 gives A,
                // 2 gives B and 27 gives A again.
                char timerHandle = (char)('A' + (validSt - 1) % 26);
                string namesInstance = "Solo " + timerHandle;


                // Four feed point choices per bus, each tagged with the bus name as its category
                // and addressed to the bus through its regular.
                MenuListNode callSum = IncreaseAssembly(namesInstance + " Default Feed Point");

                callSum.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "None",
                        "MainSoloFeedNone",
                        AssignerRegularity.SoloBus,
                        validSt,
                        0,
                        AssignerFunctionLocation.AudioServer,
                        false,
                        namesInstance)));
                callSum.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Pre Fader",
                        "MainSoloFeedPreFader",
                        AssignerRegularity.SoloBus,
                        validSt,
                        0,
                        AssignerFunctionLocation.AudioServer,
                        false,
                        namesInstance)));

                callSum.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Post All",
                        "MainSoloFeedPostAll",
                        AssignerRegularity.SoloBus,
                        validSt,
                        0,
                        AssignerFunctionLocation.AudioServer,
                        false,
                        namesInstance)));

                callSum.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Toggle Pre/Post",
                        "MainSoloFeedTogglePostAll",
                        AssignerRegularity.SoloBus,
                        validSt,
                        0,
                        AssignerFunctionLocation.AudioServer,
                        false,
                        namesInstance)));
                target.AddChild(callSum);
            }

            // The solo setup group is attached only after all its per-bus sub-branches have been
            // added.
            validStream.AddChild(target);

            MenuListNode identifier = IncreaseAssembly("Tile Setup");
            identifier.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "Screen Follow Select",
                    "ScreenFollowSelectMode",
                    AssignerRegularity.SystemAny,
                    0,
                    0,
                    AssignerFunctionLocation.ScreenSoftKeyboard)));

            identifier.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "Link Channel Control Tile",
                    "FocusLockMode",
                    AssignerRegularity.SystemAny,
                    0,
                    0,
                    AssignerFunctionLocation.ScreenSoftKeyboard)));

            identifier.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "Query To Focus Fader",
                    "ShowQueryOnFocusFader",
                    AssignerRegularity.SystemAny,
                    0,
                    0,
                    AssignerFunctionLocation.ScreenSoftKeyboard)));

            identifier.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "Lock To User Keys",
                    "KeypadLockMode",
                    AssignerRegularity.SystemAny,
                    0,
                    0,
                    AssignerFunctionLocation.ScreenSoftKeyboard)));

            // Path Label LCD is nested inside Tile Setup rather than added at the top level.
            MenuListNode batch = IncreaseAssembly("Path Label LCD");
            batch.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "Show Info",
                    "LcdShowTypeInfoSwitch",
                    AssignerRegularity.SystemAny,
                    0,
                    0,
                    AssignerFunctionLocation.ScreenSoftKeyboard)));
            batch.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "Show Solo",
                    "LcdShowTypeSoloSwitch",
                    AssignerRegularity.SystemAny,
                    0,
                    0,
                    AssignerFunctionLocation.ScreenSoftKeyboard)));
            identifier.AddChild(batch);

            validStream.AddChild(identifier);

            // Channel view options are offered only when the options report a KVM card.
            if (Options.Options.HasKvmCard)
            {
                MenuListNode castType = IncreaseAssembly("Channel View Options");
                castType.AddChild(new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            "Anchor Channel View",
                            "AnchorChannelViewFunction",
                            AssignerRegularity.SystemAny,
                            0,
                            0,
                            AssignerFunctionLocation.ScreenSoftKeyboard)));
                validStream.AddChild(castType);
            }

            MenuListNode assembleArguments = IncreaseAssembly("Follow Setup");
            assembleArguments.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Follow Mode On/Off",
                        "SwitchFollowingActive",
                        AssignerRegularity.SystemAny,
                        0,
                        0,
                        AssignerFunctionLocation.ScreenSoftKeyboard)));
            validStream.AddChild(assembleArguments);

            MenuListNode timbre = IncreaseAssembly("External Screen");
            // Function names for both screen items depend on the product family. Live family
            // consoles use SelectOverview and SelectAutomation; others use the names ending in
            // Screen.
            timbre.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "Overview",
                        Options.Options.IsLiveFamily ? "SelectOverview" : "SelectOverviewScreen",
                        AssignerRegularity.ShowFile,
                        0,
                        0,
                        AssignerFunctionLocation.ScreenSoftKeyboard)));

            timbre.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "Automation",
                    Options.Options.IsLiveFamily ? "SelectAutomation" : "SelectAutomationScreen",
                    AssignerRegularity.ShowFile,
                    0,
                    0,
                    AssignerFunctionLocation.ScreenSoftKeyboard)));

            validStream.AddChild(timbre);
            // Adds the branch returned by MethodTokenDatabaseEditor.SortWindow, followed by the
            // single Surface Lock item.
            validStream.AddChild(MethodTokenDatabaseEditor.SortWindow());
            validStream.AddChild(FreeDevice());

            MenuListNode authenticateParam = IncreaseAssembly("Effects");

            MenuListNode squeeze = IncreaseAssembly("Tempo Link");
            // Adds one tap tempo item per rack, from the lowest to the highest rack regular
            // inclusive. All items share one function name and differ only in the regular, so
            // racks 1 to 3 would give three items labelled Rack 1 to Rack 3 Tap Tempo.
            for (int i = AssignerRegularityHelper.Min(AssignerRegularity.Rack); i <= AssignerRegularityHelper.Max(AssignerRegularity.Rack); i++)
            {
                squeeze.AddChild(new FunctionMenuListNode(
                      new SoftKeyFunctionMenuItem(
                          "Rack " + i + " Tap Tempo",
                          "TapTempoFunction.TempoDelay",
                          AssignerRegularity.Rack,
                          i,
                          0,
                          AssignerFunctionLocation.ScreenSoftKeyboard)));
            }

            authenticateParam.AddChild(squeeze);
            if (Options.Options.HasLoudnessMeters)
            {
                MenuListNode cstParam = IncreaseAssembly("Loudness Meters");
                // Each entry pairs a display name with a function name. All three become show-file
                // items on the audio server, grouped under the Loudness Meters category.
                FunctionInfoDatabaseEditor<string, string>[] block = new[]
                {
                    new FunctionInfoDatabaseEditor<string, string>("Global Start", "LoudnessMeterGlobalStart"),
                    new FunctionInfoDatabaseEditor<string, string>("Global Stop", "LoudnessMeterGlobalStop"),
                    new FunctionInfoDatabaseEditor<string, string>("Global Reset", "LoudnessMeterGlobalReset.PressHold"),
                };
                foreach (var k in block)
                {
                    cstParam.AddChild(new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            k.DisplayName,
                            k.FnName,
                            AssignerRegularity.ShowFile,
                            0,
                            0,
                            AssignerFunctionLocation.AudioServer,
                            false,
                            "Loudness Meters")));
                }
                authenticateParam.AddChild(cstParam);
            }
            validStream.AddChild(authenticateParam);
            // Add the manually generated fire scene list
            MenuListNode data = IncreaseAssembly("Automation");
            validStream.AddChild(data);
            // Without a prior SplitToolbox call there is no Fire Scene list, and Automation holds
            // only the two items below.
            if (childValues != null)
            {
                data.AddChild(childValues);
            }
            data.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "Scene Name",
                    "RenameScene",
                    AssignerRegularity.ShowFile,
                    0,
                    0,
                    AssignerFunctionLocation.ScreenSoftKeyboard)));

            data.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "Group Mode",
                    "Cue Navigator Group Mode",
                    AssignerRegularity.ShowFile,
                    0,
                    0,
                    AssignerFunctionLocation.AudioServer)));

            MenuListNode function = IncreaseAssembly("Showfile");
            validStream.AddChild(function);
            // Save comes first, built from the stored showfile save identity, followed by Save As.
            function.AddChild(FormatAssembly());
            function.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "Save As",
                    "ShowfileSaveAs",
                    AssignerRegularity.ShowFile,
                    0,
                    0,
                    AssignerFunctionLocation.ScreenSoftKeyboard)));

            if (Options.Options.HasChannelNameOptionSetting)
            {
                MenuListNode castFile = IncreaseAssembly("Channel Name");
                validStream.AddChild(castFile);

                // Every channel name option in use becomes a setting item except ShowDefault,
                // which is skipped. The option's description is passed as the item's last
                // argument.
                foreach (ChannelNameOption length in ChannelNameOptionHelper.GetOptionsInUse())
                {
                    if (length != ChannelNameOption.ShowDefault)
                    {
                        castFile.AddChild(new FunctionMenuListNode(
                            new SoftKeyFunctionMenuItem(
                            ChannelNameOptionHelper.GetSoftKeyFunctionMenuItemName(length),
                            ChannelNameOptionHelper.GetSettingFunctionName(length),
                            AssignerRegularity.SystemAny,
                            0,
                            0,
                            AssignerFunctionLocation.AudioServer,
                            false,
                            null,
                            length.ToDescription())));
                    }
                }
            }
            // Both mute safe items are added directly to the root, not inside a group.
            if (Options.Options.HasMuteSafe)
            {
                validStream.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Auto Mute Safe", "AutoMuteSafe", AssignerRegularity.ShowFile, 0, 0, AssignerFunctionLocation.AudioServer)));
                validStream.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Temporary Auto Mute Safe", "TempAutoMuteSafe", AssignerRegularity.ShowFile, 0, 0, AssignerFunctionLocation.AudioServer)));
            }
            validStream.AddChild(JoinActivator());
            if (Options.Options.HasSignalSwitchers)
            {
                validStream.AddChild(MenuItemSerializerDatabaseEditor.ExitDomain());
            }

            if (Options.Options.HasTalkbackGroups)
            {
                MenuListNode schedulerType = IncreaseAssembly("Talkback Groups");

                // Adds one momentary talkback IN item per talkback group regular. The name falls
                // back to Group n, for example Group 3, when the monitor has no label for that
                // group.
                foreach (int i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerTalkbackGroup))
                {
                    string status = PathLabelsMonitor.GetPathLabel(AssignerRegularity.PerTalkbackGroup, i)
                        ?? string.Format("Group {0}", i);

                    schedulerType.AddChild(new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            status + " IN",
                            "Momentary.TalkbackGroupIn",
                            AssignerRegularity.PerTalkbackGroup,
                            i,
                            0,
                            AssignerFunctionLocation.AudioServer,
                            true,
                            status,
                            null,
                            "TB IN")));
                }

                validStream.AddChild(schedulerType);
            }

            return validStream;
        }

        /// <summary>
        /// FreeDevice, JoinActivator and FormatAssembly each build a new single-item node on the
        /// screen soft keyboard from one of the stored function identities.
        /// </summary>
        private MenuListNode FreeDevice()
        {
            return new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "Surface Lock",
                    rootWindow.Name,
                    rootWindow.Regularity,
                    rootWindow.Regular,
                    rootWindow.Index,
                    AssignerFunctionLocation.ScreenSoftKeyboard));
        }

        private MenuListNode JoinActivator()
        {
            return (new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "Clear Query",
                    wrapperList.Name,
                    wrapperList.Regularity,
                    wrapperList.Regular,
                    wrapperList.Index,
                    AssignerFunctionLocation.ScreenSoftKeyboard)));
        }

        private MenuListNode FormatAssembly()
        {
            return (new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "Save",
                    cancelPosition.Name,
                    cancelPosition.Regularity,
                    cancelPosition.Regular,
                    cancelPosition.Index,
                    AssignerFunctionLocation.ScreenSoftKeyboard)));
        }

        /// <summary>
        /// Rebuilds the Fire Scene branch from the cue list in groups of caption cues and publishes
        /// it in childValues under the lock. Each group label uses the nominal end, so 30 cues give
        /// groups labelled 1-12, 13-24 and 25-36, the last holding cues 25 to 30. An empty cue list
        /// still publishes an empty Fire Scene branch.
        /// </summary>
        public void SplitToolbox(CueNavigatorValueEventArgs outputID)
        {
            lock (colorLength)
            {
                MenuListNode fireScene = IncreaseAssembly("Fire Scene");

                for (int i = 0; i < outputID.CueList.Count; i += caption)
                {
                    int num = i + caption;
                    int num2 = i + 1;
                    // Clamps the group's last cue to the list length so the inner loop never reads
                    // past the end.
                    int num3 = outputID.CueList.Count > num ? num : outputID.CueList.Count;
                    MenuListNode callValue = IncreaseAssembly(num2 + "-" + num);

                    // i2 is a 1-based cue number, hence the i2 - 1 index into CueList.
                    for (int i2 = num2; i2 <= num3; i2++)
                    {
                        string typeNumber = outputID.CueList[i2 - 1].SceneName;
                        string source = i2 + ":" + typeNumber;

                        // The display text uses the cue position and scene name, but the function
                        // is addressed by the cue's RoutingId, not by its position.
                        callValue.AddChild(new FunctionMenuListNode(
                            new SoftKeyFunctionMenuItem(
                                displayName: source,
                                fnName: "FireScene",
                                regularity: AssignerRegularity.ReMixScene,
                                regular: outputID.CueList[i2 - 1].RoutingId,
                                index: 0,
                                location: AssignerFunctionLocation.ScreenSoftKeyboard,
                                dang: false,
                                category:  typeNumber)));
                    }
                    fireScene.AddChild(callValue);
                }
                // Replaces any earlier branch; trees already returned by JoinToolbox keep the old
                // node.
                this.childValues = fireScene;
            }
        }
    }
}
