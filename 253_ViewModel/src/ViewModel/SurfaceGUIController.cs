/*
 * Builds hierarchical menus of switch functions: each class below derives from
 * ConditionServiceLineContext and assembles one tree from RegisterTextFile branch nodes whose
 * leaves are FunctionMenuListNode wrappers around SoftKeyFunctionMenuItem entries. Each entry
 * carries a display caption, a function ID string, an AssignerRegularity, two integers, an
 * AssignerFunctionLocation, a flag and sometimes a caption ID. The monitor and quick-control trees
 * are built once under a lock and then returned from a cache. The automation, Path Live and
 * redundancy trees are built anew on each call. Some branches appear only when the matching
 * Options.Options flag is set.
 */
namespace ViewModel
{
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Supplies the automation menu, with a branch of global automation commands and a branch of
    /// per-block automation modes.
    /// </summary>
    internal sealed class SymbolStackLineContext : ConditionServiceLineContext
    {
        public SymbolStackLineContext()
            : base()
        {
        }

        #region RegisterLiveConfigurationHub
        /// <summary>
        /// Builds a new tree on every call, so callers that need one shared instance must keep the
        /// result themselves. The root gets two children: "Global commands" with eight entries and
        /// "Modes" with one branch per automation block.
        /// </summary>
        internal MenuListNode DisableDrive()
        {
            MenuListNode globalNode = RegisterTextFile("Dynamic Automation");

            #region Global Automation Functions
            MenuListNode automationNode = RegisterTextFile("Global commands");
            globalNode.AddChild(automationNode);
            // Every global command uses AUTOMATIONSYSTEM with both integers zero, so one
            // system-wide target is addressed. Most use SWITCH as the location, and the two
            // store-mix entries below use _SKIP_138 instead.
            var enableFun = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                "Auto Enable",
                "PressHold.AutomationEnable",
                AssignerRegularity.AUTOMATIONSYSTEM, 0, 0,
                AssignerFunctionLocation.SWITCH, false);
            automationNode.AddChild(new FunctionMenuListNode(enableFun));

            var newFun = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                "New Mix",
                "PressHold.AutomationNewMix",
                AssignerRegularity.AUTOMATIONSYSTEM, 0, 0,
                AssignerFunctionLocation.SWITCH, false);
            automationNode.AddChild(new FunctionMenuListNode(newFun));

            var singleswitchglidingFun = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                "Autoglide",
                "AutoglideEnabled",
                AssignerRegularity.AUTOMATIONSYSTEM, 0, 0,
                AssignerFunctionLocation.SWITCH, false);
            automationNode.AddChild(new FunctionMenuListNode(singleswitchglidingFun));

            var allrepeatFun = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                "All Replay",
                "AllReplay",
                AssignerRegularity.AUTOMATIONSYSTEM, 0, 0,
                AssignerFunctionLocation.SWITCH, false);
            automationNode.AddChild(new FunctionMenuListNode(allrepeatFun));

            var storemixFun = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                "Store Mix",
                "StoreMixSwitch",
                AssignerRegularity.AUTOMATIONSYSTEM, 0, 0,
                AssignerFunctionLocation._SKIP_138, false);
            automationNode.AddChild(new FunctionMenuListNode(storemixFun));

            var storeMixAsFun = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                "Store Mix As",
                "MixPassStoreAs",
                AssignerRegularity.AUTOMATIONSYSTEM, 0, 0,
                AssignerFunctionLocation._SKIP_138, false);
            automationNode.AddChild(new FunctionMenuListNode(storeMixAsFun));

            var setsectionstartFun = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                "Set Section Start",
                "SetSectionStart",
                AssignerRegularity.AUTOMATIONSYSTEM, 0, 0,
                AssignerFunctionLocation.SWITCH, false);
            automationNode.AddChild(new FunctionMenuListNode(setsectionstartFun));

            var clearSectionStartFun = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                "Clear Section Start",
                "ClearSectionStart",
                AssignerRegularity.AUTOMATIONSYSTEM, 0, 0,
                AssignerFunctionLocation.SWITCH, false);
            automationNode.AddChild(new FunctionMenuListNode(clearSectionStartFun));

            var writeOnTouchFun = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                "Write on Touch",
                "WriteOnTouch",
                AssignerRegularity.AUTOMATIONSYSTEM, 0, 0,
                AssignerFunctionLocation.SWITCH, false);
            automationNode.AddChild(new FunctionMenuListNode(writeOnTouchFun));
            #endregion

            #region Automation Modes
            MenuListNode modes = RegisterTextFile("Modes");
            globalNode.AddChild(modes);

            // Eight blocks, and each gets six mode entries plus Snap/Rollback, giving seven leaves
            // per block and 56 in total. Adding a block here automatically adds all seven entries
            // for it.
            foreach (var eMode in new AutoBlock[]{AutoBlock.EQ,
                                        AutoBlock.Panner,
                                        AutoBlock.HighPassFilter,
                                        AutoBlock.Dynamics,
                                        AutoBlock.Input,
                                        AutoBlock.Fader,
                                        AutoBlock.Pad,
                                        AutoBlock.GroupSends
                                    })
            {
                // The block's description is both the branch caption and the caption ID passed to
                // every entry under it. Entries with the same mode caption in different blocks
                // therefore still differ by caption ID.
                var modeClass = eMode.ToDescription();
                var modeNode = RegisterTextFile(modeClass);
                var modeNodeCaption = modeClass;

                foreach (var mode in new AutomationMode[] { AutomationMode.Auto,
                                                    AutomationMode.AutoOverwrite,
                                                    AutomationMode.AutoTouch,
                                                    AutomationMode.AutoJournalistic,
                                                    AutomationMode.ManualOnly,
                                                    AutomationMode.Safe
                                                  })
                {
                    // The ID joins the enum member names, so Fader with Safe gives
                    // "AutomationModeFader.Safe". Renaming an enum member changes the ID string it
                    // produces.
                    var modeFun = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        mode.ToDescription(),
                        "AutomationMode" + eMode + "." + mode,
                        AssignerRegularity.AUTOMATIONSYSTEM, 0, 0,
                        AssignerFunctionLocation.SWITCH, false,
                        modeNodeCaption);
                    modeNode.AddChild(new FunctionMenuListNode(modeFun));
                }

                // Built outside the mode loop so it always comes last in each block's list. The
                // literal suffix replaces an AutomationMode name in the ID, for example
                // "AutomationModeEQ.Snap/Rollback".
                var snapRollbackFun = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                    "Snap/Rollback",
                    "AutomationMode" + eMode + ".Snap/Rollback",
                    AssignerRegularity.AUTOMATIONSYSTEM, 0, 0,
                    AssignerFunctionLocation.SWITCH, false,
                    modeNodeCaption);
                modeNode.AddChild(new FunctionMenuListNode(snapRollbackFun));


                modes.AddChild(modeNode);
            }
            #endregion

            return globalNode;
        }
        #endregion
    }

    /// <summary>
    /// Supplies the "Monitor Functions" tree, with one branch per UNISWITCH_6 main monitor and one
    /// per _SKIP_61 studio monitor. The tree is built lazily and then cached.
    /// </summary>
    internal sealed class StubInfoLineContext : ConditionServiceLineContext
    {
        public StubInfoLineContext()
            : base()
        {
        }

        #region SurroundMultiplexers
        /// <summary>
        /// Used only as the lock object that guards the lazy build of rootData.
        /// </summary>
        private readonly object valuesList = new object();

        private MenuListNode rootData = null;
        /// <summary>
        /// The first read builds the tree while holding the lock, so concurrent first readers
        /// cannot build it twice. Every later read returns the same cached node instance.
        /// </summary>
        public MenuListNode MonitorFunctionsBranch
        {
            get
            {
                lock (valuesList)
                {
                    if (rootData == null)
                    {
                        RebuildNetwork();
                    }

                    return rootData;
                }
            }
        }

        /// <summary>
        /// Builds one external-source branch for monitor firstAddress: a single "Ext" + rootLog
        /// entry, then four groups of six numbered entries. For rootLog 2 and index 7 the ID is
        /// "MonitorSectionExternal2Select.7", and the second integer stays zero because the index
        /// lives in the ID.
        /// </summary>
        private MenuListNode NavigateAssistant(string captionID, int firstAddress, int rootLog)
        {
            var extiNode = RegisterTextFile("Ext" + rootLog);

            var ext16mono = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Ext" + rootLog, "MonitorSectionMainMonitorSource.Ext" + rootLog, AssignerRegularity.UNISWITCH_6, firstAddress, 0, AssignerFunctionLocation.SWITCH, true, captionID);
            extiNode.AddChild(new FunctionMenuListNode(ext16mono));

            for (int fouri = 0; fouri < 4; fouri++)
            {
                // The groups cover 1–6, 7–12, 13–18 and 19–24. For fouri = 3, firstIdIndex = 19
                // and lastIdIndex = 24, so the inclusive inner loop adds six entries.
                int firstIdIndex = (fouri * 6) + 1;
                int lastIdIndex = firstIdIndex + 5;
                var extiFourSix = RegisterTextFile("Ext" + rootLog + ": " + firstIdIndex + "-" + lastIdIndex);
                for (int sixi = firstIdIndex; sixi <= lastIdIndex; sixi++)
                {
                    var ext1 = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Ext" + rootLog + ": " + sixi, "MonitorSectionExternal" + rootLog + "Select." + sixi, AssignerRegularity.UNISWITCH_6, firstAddress, 0, AssignerFunctionLocation.SWITCH, true, captionID);
                    extiFourSix.AddChild(new FunctionMenuListNode(ext1));
                }

                extiNode.AddChild(extiFourSix);
            }

            return extiNode;
        }

        /// <summary>
        /// Builds the external-sum branch. Unlike NavigateAssistant, all 24 entries share one ID,
        /// "MonitorSectionExt" + rootLog + "SumSelect", and the index is carried as zero-based in
        /// the second integer. Sum 7, for example, passes 6.
        /// </summary>
        private MenuListNode SaveComponent(string captionID, int firstAddress, int rootLog)
        {
            var mainExt = RegisterTextFile("Ext" + rootLog + " Sum");
            for (int fouri = 0; fouri < 4; fouri++)
            {
                int firstIdIndex = (fouri * 6) + 1;
                int lastIdIndex = firstIdIndex + 5;
                var extiFourSix = RegisterTextFile("Sum: " + firstIdIndex + "-" + lastIdIndex);
                for (int anInt = firstIdIndex; anInt <= lastIdIndex; anInt++)
                {
                    // The caption ID gets " Ext" + rootLog appended, so it differs from the
                    // monitor's plain caption ID used by the other entries.
                    var ext1 = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Sum: " + anInt, "MonitorSectionExt" + rootLog + "SumSelect", AssignerRegularity.UNISWITCH_6, firstAddress, anInt - 1, AssignerFunctionLocation.SWITCH, true, captionID + " Ext" + rootLog);
                    extiFourSix.AddChild(new FunctionMenuListNode(ext1));
                }

                mainExt.AddChild(extiFourSix);
            }

            return mainExt;
        }

        /// <summary>
        /// Builds a "Source" branch of 24 studio source entries in four groups of six, using the
        /// _SKIP_61 regularity. For source 13 the ID is "StudioMonitorMonitorSourceSelect.13".
        /// </summary>
        private MenuListNode SortPage(string captionID, int firstAddress)
        {
            var sourceNode = RegisterTextFile("Source");

            for (int fouri = 0; fouri < 4; fouri++)
            {
                int firstIdIndex = (fouri * 6) + 1;
                int lastIdIndex = firstIdIndex + 5;
                var node = RegisterTextFile("Source: " + firstIdIndex + "-" + lastIdIndex);
                for (int anInt = firstIdIndex; anInt <= lastIdIndex; anInt++)
                {
                    var aName = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Source: " + anInt, "StudioMonitorMonitorSourceSelect." + anInt, AssignerRegularity._SKIP_61, firstAddress, 0, AssignerFunctionLocation.SWITCH, true, captionID);
                    node.AddChild(new FunctionMenuListNode(aName));
                }

                sourceNode.AddChild(node);
            }

            return sourceNode;
        }

        /// <summary>
        /// Called only while the getter holds the lock. The inner null check stops a second call
        /// from discarding an existing tree.
        /// </summary>
        private void RebuildNetwork()
        {
            if (rootData == null)
            {
                rootData = RegisterTextFile("Monitor Functions");

                // Each main monitor branch holds, in order, Cut, Dim, Ext1, Ext2, an optional Ext1
                // Sum branch, Insert A, Insert B, Alt Return, Alt Input and an optional Ext1 Sum
                // switch. The monitor number goes in as the first integer of every entry.
                foreach (var i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.UNISWITCH_6))
                {
                    string captionID = "Main Monitor " + i;
                    var monitorChannel = RegisterTextFile(captionID);

                    var cutmono = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Cut", "MonitorSectionMainCutState", AssignerRegularity.UNISWITCH_6, i, 0, AssignerFunctionLocation.SWITCH, true, captionID);
                    monitorChannel.AddChild(new FunctionMenuListNode(cutmono));

                    var dimmono = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Dim", "MonitorSectionMainDimState", AssignerRegularity.UNISWITCH_6, i, 0, AssignerFunctionLocation.SWITCH, true, captionID);
                    monitorChannel.AddChild(new FunctionMenuListNode(dimmono));

                    monitorChannel.AddChild(NavigateAssistant(captionID, i, 1));
                    monitorChannel.AddChild(NavigateAssistant(captionID, i, 2));

                    // Only the lowest-numbered UNISWITCH_6 monitor gets the Ext1 sum-select
                    // branch. Other monitors never offer it.
                    if (i == AssignerRegularityHelper.Min(AssignerRegularity.UNISWITCH_6))
                    {
                        monitorChannel.AddChild(SaveComponent(captionID, i, 1));
                     }

                    var insertAmono = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Insert A", "MonitorSectionMainInsertA", AssignerRegularity.UNISWITCH_6, i, 0, AssignerFunctionLocation.SWITCH, true, captionID);
                    monitorChannel.AddChild(new FunctionMenuListNode(insertAmono));
                    var insertBmono = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Insert B", "MonitorSectionMainInsertB", AssignerRegularity.UNISWITCH_6, i, 0, AssignerFunctionLocation.SWITCH, true, captionID);
                    monitorChannel.AddChild(new FunctionMenuListNode(insertBmono));

                    var monoOpt = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Alt Return", "MonitorSectionAltStereoReturn", AssignerRegularity.UNISWITCH_6, i, 0, AssignerFunctionLocation.SWITCH, true, captionID);
                    monitorChannel.AddChild(new FunctionMenuListNode(monoOpt));

                    var injectStereoLeftMono = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Alt Input", "MonitorSectionAltMonitor", AssignerRegularity.UNISWITCH_6, i, 0, AssignerFunctionLocation.SWITCH, true, captionID);
                    monitorChannel.AddChild(new FunctionMenuListNode(injectStereoLeftMono));

                    // Also limited to the lowest-numbered monitor. This switch is the one entry
                    // here that passes 1 rather than 0 as the second integer.
                    if (i == AssignerRegularityHelper.Min(AssignerRegularity.UNISWITCH_6))
                    {
                        var injectStereoSumMono = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "Ext1 Sum", "MonitorSectionExternalSumEnable", AssignerRegularity.UNISWITCH_6, i, 1, AssignerFunctionLocation.SWITCH, true, captionID);
                        monitorChannel.AddChild(new FunctionMenuListNode(injectStereoSumMono));
                    }

                    rootData.AddChild(monitorChannel);
                }

                // Studio monitors use _SKIP_61 and get Cut, Dim, Talkback, Solo and a Source
                // branch. Their IDs start with "StudioMonitor" rather than "MonitorSectionMain".
                foreach (var i in AssignerRegularityHelper.AllRegulars(AssignerRegularity._SKIP_61))
                {
                    string captionID = "Studio Monitor " + i;
                    var studioChannel = RegisterTextFile(captionID);

                    var cut = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Cut", "StudioMonitorCutState", AssignerRegularity._SKIP_61, i, 0, AssignerFunctionLocation.SWITCH, true, captionID);
                    studioChannel.AddChild(new FunctionMenuListNode(cut));

                    var dim = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Dim", "StudioMonitorDimState", AssignerRegularity._SKIP_61, i, 0, AssignerFunctionLocation.SWITCH, true, captionID);
                    studioChannel.AddChild(new FunctionMenuListNode(dim));

                    var tb = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Talkback", "StudioMonitorTalkbackState", AssignerRegularity._SKIP_61, i, 0, AssignerFunctionLocation.SWITCH, true, captionID);
                    studioChannel.AddChild(new FunctionMenuListNode(tb));

                    var solo = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                        "Solo", "StudioMonitorSoloState", AssignerRegularity._SKIP_61, i, 0, AssignerFunctionLocation.SWITCH, true, captionID);
                    studioChannel.AddChild(new FunctionMenuListNode(solo));

                    studioChannel.AddChild(SortPage(captionID, i));

                    rootData.AddChild(studioChannel);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Supplies the "Quick Controls" tree, with a Routing branch, a Processing branch and an
    /// optional Path Event Controls entry. Its captions and function IDs come from static
    /// dictionaries.
    /// </summary>
    internal sealed class StoreSetLineContext : ConditionServiceLineContext
    {
        public StoreSetLineContext()
            : base()
        {
        }

        #region InjectAudioServiceCork
        private readonly object valuesList = new object();


        /// <summary>
        /// Maps each caption to a function ID. These entries sit directly under Routing, after the
        /// Input and Fader/TB subgroups.
        /// </summary>
        private static readonly Dictionary<string, string> routingSelect = new Dictionary<string, string>()
        {
                { "Mute Groups", "SelectMG" },
                { "VCA", "SelectVCA" },
                { "Master", "SelectMaster" },
                { "Stem", "SelectStem" },
                { "Aux", "SelectAux" }
        };

        /// <summary>
        /// Static initializers run once per type, so the Input caption is fixed by
        /// Options.Options.IsBroadcastFamily when the type initializes, and later changes to that
        /// option are not seen. It reads "Input Pages" when the flag is set and "Input" otherwise.
        /// </summary>
        private static readonly Dictionary<string, string> inputSelect = new Dictionary<string, string>()
        {
                { Options.Options.IsBroadcastFamily ? "Input Pages" : "Input", "SelectInput" },
                { "Mic Gain", "SelectInputAndMicGain" }
        };

        private static readonly Dictionary<string, string> faderSelect = new Dictionary<string, string>()
        {
                { "Fader/TB", "SelectFader" },
                { "Talkback", "SelectFaderAndTalkback" }
        };

        /// <summary>
        /// Refers to inputSelect and faderSelect, so it must stay declared after them. Static
        /// initializers run in textual order, and moving this earlier would store null values.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> routingGroups = new Dictionary<string, Dictionary<string, string>>()
        {
                { "Input", inputSelect },
                { "Fader/TB", faderSelect }
        };

        private static readonly Dictionary<string, string> processSelect = new Dictionary<string, string>()
        {
                { "EQ", "SelectEQ" },
                { "Dynamics", "SelectDynamics" },
                { "Pan", "SelectPanner" },
                { "Time", "SelectAllPassDelay" },
                { "Insert A", "SelectInsertA" },
                { "Insert B", "SelectInsertB" },
                { "Config", "SelectConfig" }
        };

        /// <summary>
        /// Cached result of GenerateProcess, guarded by valuesList in PrintConfig.
        /// </summary>
        private MenuListNode quickdisplay = null;
        /// <summary>
        /// Builds the quick-control tree on the first call under the lock, and every call returns
        /// that same instance. Because of the cache, the HasPathEvents check inside GenerateProcess
        /// is applied only once.
        /// </summary>
        public MenuListNode PrintConfig()
        {
            lock (valuesList)
            {
                if (quickdisplay == null)
                {
                    quickdisplay = GenerateProcess();
                }

                return quickdisplay;
            }
        }

        /// <summary>
        /// Every entry uses _SKIP_3_, zero for both integers, location _SKIP_138 and a false flag,
        /// so entries differ only in caption and function ID.
        /// </summary>
        private static MenuListNode GenerateProcess()
        {
            MenuListNode insertCust = RegisterTextFile("Quick Controls");
            MenuListNode solutionCust = RegisterTextFile("Routing");

            // Each routing group becomes a subnode captioned with the group key. Its leaves take
            // the caption and function ID from the inner dictionary's key and value.
            foreach (var group in routingGroups)
            {
                MenuListNode groupNode = RegisterTextFile(group.Key);

                foreach (var item in group.Value)
                {
                    groupNode.AddChild(new FunctionMenuListNode(
                      new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                      item.Key, item.Value, AssignerRegularity._SKIP_3_, 0, 0, AssignerFunctionLocation._SKIP_138, false)));
                }

                solutionCust.AddChild(groupNode);
            }

            foreach (var item in routingSelect)
            {
                solutionCust.AddChild(new FunctionMenuListNode(
                  new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                  item.Key, item.Value, AssignerRegularity._SKIP_3_, 0, 0, AssignerFunctionLocation._SKIP_138, false)));
            }

            insertCust.AddChild(solutionCust);

            {
                MenuListNode stubActivity = RegisterTextFile("Processing");

                foreach (var item in processSelect)
                {
                    stubActivity.AddChild(new FunctionMenuListNode(
                      new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                      item.Key, item.Value, AssignerRegularity._SKIP_3_, 0, 0, AssignerFunctionLocation._SKIP_138, false)));
                }

                insertCust.AddChild(stubActivity);
            }
            // The Path Event Controls entry is added only when HasPathEvents is set. It is a
            // direct leaf of the root rather than part of Routing or Processing.
            if (Options.Options.HasPathEvents)
            {
                insertCust.AddChild(new FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                "Path Event Controls", "SelectPathEvents", AssignerRegularity._SKIP_3_, 0, 0,
                AssignerFunctionLocation._SKIP_138, false)));
            }
            return insertCust;
        }
        #endregion
    }

    /// <summary>
    /// Supplies the "Path Live" tree, with a Tx Mode branch for each target of three regularities.
    /// </summary>
    internal sealed class ResourceLoaderLineContext : ConditionServiceLineContext
    {
        public ResourceLoaderLineContext()
            : base()
        {
        }

        #region RegisterLiveConfigurationHub
        /// <summary>
        /// Builds a new tree on every call. Each regularity's targets are added straight under the
        /// root, so the root stays flat rather than grouping targets by section.
        /// </summary>
        internal MenuListNode DisconnectTreeNode()
        {
            MenuListNode globalNode = RegisterTextFile("Path Live");

            // Section names keyed by regularity. A regularity with more than one target gets its
            // number appended below.
            var sectionNamesByType = new Dictionary<AssignerRegularity, string>();
            sectionNamesByType.Add(AssignerRegularity.AUTOMATIONSYSTEM, "Path Live Global");
            sectionNamesByType.Add(AssignerRegularity._SKIP_61, "Studio");
            sectionNamesByType.Add(AssignerRegularity.UNISWITCH_6, "Control Monitor");

            foreach (var T in sectionNamesByType)
            {
                AssignerRegularity regularity = T.Key;
                string sectionName = T.Value;

                // For each regularity
                {
                    foreach (var regular in AssignerRegularityHelper.AllRegulars(regularity))
                    {
                        // Unduplicated ID, different from real name
                        string captionID = sectionName + (AssignerRegularityHelper.NumRegulars(regularity) > 1 ? " " + regular : string.Empty);

                        var seatTree = RegisterTextFile(captionID);

                        var transTree = RegisterTextFile("Tx Mode");

                        // Ends with a trailing space, so the caption ID for target 2 is "Studio 2:
                        // Tx Mode ". Both transmission entries under one target share it.
                        string captionID_reg = captionID + ": Tx Mode ";

                        // The loop's regularity and target number are passed straight through, so
                        // the same two function IDs address a different target in each branch.
                        var trns_rhsl = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "Rehearsal", "PressHold.TransmissionModeRehearsalOnOff", regularity, regular, 0, AssignerFunctionLocation.SWITCH, false, captionID_reg);
                        transTree.AddChild(new FunctionMenuListNode(trns_rhsl));

                        var trns_onair = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            "On Air", "PressHold.TransmissionModeOnAirOnOff", regularity, regular, 0, AssignerFunctionLocation.SWITCH, false, captionID_reg);
                        transTree.AddChild(new FunctionMenuListNode(trns_onair));

                        seatTree.AddChild(transTree);

                        globalNode.AddChild(seatTree);
                    }
                }
            }

            return globalNode;
        }
        #endregion
    }

    /// <summary>
    /// Supplies the "Redundancy Switching" menu, whose entries depend on platform options.
    /// </summary>
    internal class LineLayoutLineContext : ConditionServiceLineContext
    {
        public LineLayoutLineContext()
            : base()
        {
        }

        #region IncorporateLiveRendezvous
        /// <summary>
        /// Static and uncached: both Options flags are read on every call. When neither flag is
        /// set, the returned node has no children.
        /// </summary>
        public static MenuListNode DisconnectActivity()
        {
            MenuListNode transcribeTreeNode = RegisterTextFile("Redundancy Switching");

            if (Options.Options.SupportsBackupAudioServer)
            {
                // Take and Release share the DspConnectionPermitted suffix and differ only by
                // SwitchOn versus SwitchOff in the ID. Both are added or skipped together under
                // SupportsBackupAudioServer.
                transcribeTreeNode.AddChild(new FunctionMenuListNode(
                new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                "Take Active Control", "PressHold.SwitchOn.DspConnectionPermitted", AssignerRegularity.AUTOMATIONSYSTEM, 0, 0,
                AssignerFunctionLocation.SWITCH, false)));

                transcribeTreeNode.AddChild(new FunctionMenuListNode(
                new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                "Release Active Control", "PressHold.SwitchOff.DspConnectionPermitted", AssignerRegularity.AUTOMATIONSYSTEM,
                0, 0, AssignerFunctionLocation.SWITCH, false)));
            }

            // Added only when SupportsRedundantDsp is set, independently of the backup-server
            // pair. With both flags set it comes after them.
            if (Options.Options.SupportsRedundantDsp)
            {
                transcribeTreeNode.AddChild(new FunctionMenuListNode(
                    new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(
                    "Switch T-Engine", "PressHold.ToggleActiveDsp", AssignerRegularity.AUTOMATIONSYSTEM, 0, 0,
                    AssignerFunctionLocation.SWITCH, false)));
            }

            return transcribeTreeNode;
        }
        #endregion
    }
}
