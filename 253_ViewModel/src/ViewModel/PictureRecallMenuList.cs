/*
 * Builds and caches one "Console Functions" menu tree per EventMenuType. RecallMenu holds a lock,
 * builds a type's tree on its first request and returns the cached node after that. The build
 * loops over every PerConsole regular and appends the same run of sections to one node on each
 * pass: rehearse, production automation, mute group masters, solo setup and signal switchers, each
 * gated by Options flags where checked. Tempo Link (EventDestination only) and Loudness Meters are
 * added on the first pass only.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    /// <summary>
    /// Console functions menu listing. Shared between Editor and Event Manager.
    /// </summary>
    internal sealed class PictureRecallMenuList : PathSettingsDatabaseEditor
    {
        /// <summary>
        /// Options flags and the mute group map are read only when a type's tree is first built.
        /// Later calls return the cached tree.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> consoleNodes = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
        private readonly object syncRoot = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        public PictureRecallMenuList()
        {
        }

        /// <summary>
        /// Gets the console functions menu node for the given EventMenuType.
        /// </summary>
        /// <param name="menuType">Console or Event Manager</param>
        /// <returns>The node of the console functions menu</returns>
        public MenuListNode RecallMenu(MenuListsManager.EventMenuType menuType)
        {
            // The lock keeps two threads that request the same type from both building and
            // overwriting its tree.
            lock (syncRoot)
            {
                if (!consoleNodes.ContainsKey(menuType))
                {
                    BuildConsoleNode(menuType);
                }

                // The key is guaranteed to be present here, because BuildConsoleNode stores the
                // node before it fills it.
                return consoleNodes[menuType];
            }
        }

        /// <summary>
        /// Builds four cue navigator items (fire, next, previous, undo) with PerConsole regularity
        /// at the given regular. eventName goes in the argument position that other builders fill
        /// with a section name.
        /// </summary>
        private MenuListNode BuildAutomationNode(string eventName, int regular)
        {
            const AssignerRegularity ass = AssignerRegularity.PerConsole;

            MenuListNode autoNode = IncreaseAssembly("Automation");

            var playCue = new SoftKeyFunctionMenuItem("Fire Cue", "Cue Navigator Fire", ass, regular,
                0, AssignerFunctionLocation.AudioServer, false, eventName, null, null);
            autoNode.AddChild(new FunctionMenuListNode(playCue));

            var playNext = new SoftKeyFunctionMenuItem("Fire Next", "Cue Navigator Fire Next", ass, regular,
                0, AssignerFunctionLocation.AudioServer, false, eventName, null, null);
            autoNode.AddChild(new FunctionMenuListNode(playNext));

            var playPrev = new SoftKeyFunctionMenuItem("Fire Prev", "Cue Navigator Fire Prev", ass, regular,
                0, AssignerFunctionLocation.AudioServer, false, eventName, null, null);
            autoNode.AddChild(new FunctionMenuListNode(playPrev));

            var playUndo = new SoftKeyFunctionMenuItem("Undo Fire", "Cue Navigator Undo Fire", ass, regular,
                0, AssignerFunctionLocation.AudioServer, false, eventName, null, null);
            autoNode.AddChild(new FunctionMenuListNode(playUndo));

            return autoNode;
        }

        private void BuildConsoleNode(MenuListsManager.EventMenuType menuType)
        {
            // The repeated check lets this method be called directly without replacing an existing
            // tree.
            if (!consoleNodes.ContainsKey(menuType))
            {
                MenuListNode consoleNode = IncreaseAssembly("Console Functions");
                // The node is stored before its sections are added. If a later step throws, the
                // partly filled node stays cached for this type.
                consoleNodes[menuType] = consoleNode;

                // Every section below but Tempo Link and Loudness Meters is added once per
                // GlobalState regular, so with two regulars the tree holds two "Mute Group Masters"
                // nodes, two "Solo Setup" nodes and so on, side by side.
                bool firstRegular = true;
                foreach (int consFuncRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerConsole))
                {
                    // Fixed to "Console" for both menu types. It is used as a label prefix, as in
                    // "Console: MG3", and as an item argument.
                    string consoleOrEvent = "Console";
                    // True only on the first pass, which limits the shared sections to a single
                    // copy.
                    bool addSharedMenus = firstRegular;
                    firstRegular = false;

                    //
                    // Rehearse Modes
                    //

                    if (Options.Options.HasPerRecorderRehearseMode)
                    {
                        var GlobalRehModeMiFunc = new SoftKeyFunctionMenuItem("Rehearse Mode", "GlobalRehearseMode",
                            AssignerRegularity.PerConsole, consFuncRegular, 0, AssignerFunctionLocation.AudioServer, false, null, null,
                            consoleOrEvent + ": Rehearse");
                        consoleNode.AddChild(new FunctionMenuListNode(GlobalRehModeMiFunc));
                    }
                    // This check is independent of the per-recorder flag, so with both flags set
                    // the menu gets both the single rehearse item and this node.
                    if (Options.Options.HasGlobalRecordReturnInSwitching)
                    {
                        MenuListNode rehGlobalMode = IncreaseAssembly("Rehearse Mode");
                        // Each pair gives a display name and a function name. All five are added
                        // at the current console regular.
                        var rehSettings = new[]
                        {
                            new PageProviderStubLoader<string, string>("Global Reh Enabled", "RehearseMode"),
                            new PageProviderStubLoader<string, string>("Reh Group 1 Enabled", "Group1RehearseMode"),
                            new PageProviderStubLoader<string, string>("Reh Group 2 Enabled", "Group2RehearseMode"),
                            new PageProviderStubLoader<string, string>("Reh Group 3 Enabled", "Group3RehearseMode"),
                            new PageProviderStubLoader<string, string>("Reh Group 4 Enabled", "Group4RehearseMode"),
                        };
                        foreach (var rehSetting in rehSettings)
                        {
                            rehGlobalMode.AddChild(new FunctionMenuListNode(
                                new SoftKeyFunctionMenuItem(rehSetting.DisplayName, rehSetting.FnName,
                                                            AssignerRegularity.PerConsole, consFuncRegular, 0,
                                                            AssignerFunctionLocation.AudioServer, false, consoleOrEvent, null, null)));
                        }
                        consoleNode.AddChild(rehGlobalMode);
                    }

                    //
                    // Production automation
                    //

                    if (Options.Options.HasProductionAutomation)
                    {
                        var prodAutoSetup = new SoftKeyFunctionMenuItem("Production Auto Enable", "ProductionAutomationEnable",
                            AssignerRegularity.PerConsole, consFuncRegular, 0, AssignerFunctionLocation.AudioServer, false, consoleOrEvent, null, null);
                        consoleNode.AddChild(new FunctionMenuListNode(prodAutoSetup));
                    }

                    //
                    // MG Master
                    //

                    {
                        MenuListNode mgMastersNode = IncreaseAssembly("Mute Group Masters");
                        {
                            // Every visible display number must be a key here. The lookup below
                            // throws if one is missing.
                            Dictionary<int, int> displayToRegMgMaster =
                                PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.PerMuteGroup);

                            foreach (int mgMasterDisp in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.PerMuteGroup))
                            {
                                int mgMasterReg = displayToRegMgMaster[mgMasterDisp];
                                // The display number names the item, and the mapped regular
                                // addresses it. For example, if display 3 maps to regular 7, the
                                // item is "MG Master 3" with second index 7 and label "Console:
                                // MG3".
                                var mgMasterFunc = new SoftKeyFunctionMenuItem("MG Master " + mgMasterDisp, "MuteGroupingMasterSwitch",
                                    AssignerRegularity.PerConsole, consFuncRegular, mgMasterReg, AssignerFunctionLocation.AudioServer,
                                    false, null, null, consoleOrEvent + ": MG" + mgMasterDisp);
                                mgMastersNode.AddChild(new FunctionMenuListNode(mgMasterFunc));
                            }
                            // Added even when no mute groups are visible, in which case it is an
                            // empty node.
                            consoleNode.AddChild(mgMastersNode);
                        }
                    }

                    //
                    // Tempo Delay Tap Tempo
                    //

                    if (addSharedMenus && menuType == MenuListsManager.EventMenuType.EventDestination)
                    {
                        MenuListNode tempoNode = IncreaseAssembly("Tempo Link");

                        // One tap tempo item per rack. Each uses PerRack with the rack as its
                        // regular, so these items do not depend on consFuncRegular.
                        for (int rack = AssignerRegularityHelper.Min(AssignerRegularity.PerRack);
                             rack <= AssignerRegularityHelper.Max(AssignerRegularity.PerRack);
                             rack++)
                        {
                            var mgMasterFunc = new SoftKeyFunctionMenuItem("Rack " + rack + " Tap Tempo", "TempoDelay.TapTempo",
                                AssignerRegularity.PerRack, rack, 0, AssignerFunctionLocation.AudioServer,
                                false, consoleOrEvent, null, null);
                            tempoNode.AddChild(new FunctionMenuListNode(mgMasterFunc));
                        }
                        consoleNode.AddChild(tempoNode);
                    }

                    //
                    // Loudness Meters
                    //
                    if (addSharedMenus && Options.Options.HasLoudnessMeters)
                    {
                        MenuListNode loudnessNode = IncreaseAssembly("Loudness Meters");
                        // These items are built from name pairs in the same way as the rehearse
                        // settings.
                        var loudnessFuncs = new[]
                        {
                            new PageProviderStubLoader<string, string>("Global Start", "LoudnessMeterGlobalStart"),
                            new PageProviderStubLoader<string, string>("Global Stop", "LoudnessMeterGlobalStop"),
                            new PageProviderStubLoader<string, string>("Global Reset", "LoudnessMeterGlobalReset"),
                        };
                        foreach (var loudnessFunc in loudnessFuncs)
                        {
                            // Loudness items use regular 0 rather than consFuncRegular, so they
                            // are added on the first outer pass only.
                            loudnessNode.AddChild(new FunctionMenuListNode(
                                new SoftKeyFunctionMenuItem(loudnessFunc.DisplayName, loudnessFunc.FnName,
                                                            AssignerRegularity.PerConsole, 0, 0,
                                                            AssignerFunctionLocation.AudioServer, false, "Loudness Meters", null, null)));
                        }
                        consoleNode.AddChild(loudnessNode);
                    }

                    //
                    // Solo
                    //

                    {
                        MenuListNode soloNode = IncreaseAssembly("Solo Setup");
                        // Each entry carries its own regularity and regular, so SIP and backstop
                        // use PerConsole regular 0, and the additive entries address AFL or PFL
                        // buses 1 and 2. Because none of the entries uses consFuncRegular, every
                        // pass adds an identical Solo Setup node.
                        var soloSettings = new[]
                        {
                            new SymbolTokenViewOptions<string, string, AssignerRegularity, int, AssignerFunctionLocation>(
                                "SIP", "SoloInPlaceEnable", AssignerRegularity.PerConsole, 0, AssignerFunctionLocation.AudioServer),

                            new SymbolTokenViewOptions<string, string, AssignerRegularity, int, AssignerFunctionLocation>(
                                "Additive AFL 1", "AdditiveSolo", AssignerRegularity.PerAflBus, 1, AssignerFunctionLocation.AudioServer),
                            new SymbolTokenViewOptions<string, string, AssignerRegularity, int, AssignerFunctionLocation>(
                                "Additive PFL 1", "AdditiveSolo", AssignerRegularity.PerPflBus, 1, AssignerFunctionLocation.AudioServer),

                            new SymbolTokenViewOptions<string, string, AssignerRegularity, int, AssignerFunctionLocation>(
                                "Additive AFL 2", "AdditiveSolo", AssignerRegularity.PerAflBus, 2, AssignerFunctionLocation.AudioServer),
                            new SymbolTokenViewOptions<string, string, AssignerRegularity, int, AssignerFunctionLocation>(
                                "Additive PFL 2", "AdditiveSolo", AssignerRegularity.PerPflBus, 2, AssignerFunctionLocation.AudioServer),

                            new SymbolTokenViewOptions<string, string, AssignerRegularity, int, AssignerFunctionLocation>(
                                "Backstop PFL Enable", "BackstopPflEnable", AssignerRegularity.PerConsole, 0, AssignerFunctionLocation.AudioServer),
                        };
                        foreach (var soloSetting in soloSettings)
                        {
                            soloNode.AddChild(new FunctionMenuListNode(
                                new SoftKeyFunctionMenuItem(soloSetting.DisplayName, soloSetting.FnName,
                                                            soloSetting.Regularity, soloSetting.Regular, 0,
                                                            soloSetting.FunctionLocation, false, "Solo Setup", null, null)));
                        }
                        consoleNode.AddChild(soloNode);
                    }

                    if (Options.Options.HasSignalSwitchers)
                    {
                        // The branch comes from a static builder and is called once per pass, with
                        // the same menuType each time.
                        consoleNode.AddChild(SignalSwitchersMenuList.GetSignalSwitchersBranch(menuType));
                    }
                }
            }
        }
    }
}
