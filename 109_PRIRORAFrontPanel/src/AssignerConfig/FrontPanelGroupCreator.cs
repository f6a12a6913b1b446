/*
 * Sets up the front panel's assigner groups in one pass. A single static method creates each group
 * builder in turn, holds it as the GroupBuilder base type and calls its BuildGroups before moving
 * on to the next. The builders are locals that are dropped after use, so their work lasts only
 * through side effects outside this class. Call order is the contract here: several builders rely
 * on others having run first, one builder runs only when an option allows it, and initial
 * selections are made last.
 */
using GUIFramework;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerGroups.GenericFunction;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.AssignerConfig;
using PRIRORA.FrontPanel.AssignerConfig.GroupBuilders;
using ViewModel;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    /// <summary>
    /// Static holder for the build sequence. It keeps no fields, so a second call to BuildGroups
    /// runs every builder again, and nothing here stops or merges that second pass.
    /// </summary>
    public static class FrontPanelGroupCreator
    {
        /// <summary>
        /// Runs the builders in a fixed order and then sets the initial selections. Reordering
        /// these calls is not neutral: the marked pairs must keep their relative order. Overview
        /// root groups, FX params groups and tiles groups come ahead of the channel tile groups,
        /// and strip groups come ahead of bay groups.
        /// </summary>
        public static void BuildGroups()
        {

            // ***************************
            // FP & Bay Specific
            // ***************************

            GroupBuilder groupBuilders = new GroupSharedFunctions();
            // The shared-function groups come first, before the FP, label and overview builders
            // that follow.
            groupBuilders.BuildGroups();

            GroupBuilder fpGroupBuilders = new FPGroupSharedFunctions();   // it should really be group SharedFunctions, but simultaneously works with scrolling assigner
            fpGroupBuilders.BuildGroups();


            GroupBuilder labelsGroupBuilders = new ScreenStripFunctionPanelLabelAdaptors();
            labelsGroupBuilders.BuildGroups();

            GroupBuilder overviewRootGroups = new OverviewRootGroups();         // MUST BE BEFORE CHAN TILE FUNCTION PANEL GROUPS
            overviewRootGroups.BuildGroups();

            GroupBuilder fxParamsFunctionGroups = new FxParamsFunctionGroups();      // MUST BE BEFORE CHAN TILE FUNCTION PANEL LABELS GROUPS
            fxParamsFunctionGroups.BuildGroups();

            GroupBuilder tilesGroups = new TilesGroups(); // MUST BE BEFORE CHAN TILE FUNCTION PANEL LABELS GROUPS
            tilesGroups.BuildGroups();

            // Strip groups start here. Bay groups follow only after the strip FP, bay FP and FX
            // builders, which keeps the strip-before-bay rule.
            GroupBuilder stripGroups = new StripGroups();    // note: strip must be created before bay so fader level can be strip fader level
            stripGroups.BuildGroups();

            GroupBuilder stripFPFunctionsGroups = new StripFPFunctionsGroups();
            stripFPFunctionsGroups.BuildGroups();

            GroupBuilder bayFPFunctionsGroups = new BayFPFunctionsGroups();
            bayFPFunctionsGroups.BuildGroups();

            GroupBuilder FxFPFunctionsGroups = new FXFPFunctionsGroups();
            FxFPFunctionsGroups.BuildGroups();

            GroupBuilder fxGroupBuilders = new FXGroupSharedFunctions();
            fxGroupBuilders.BuildGroups();

            GroupBuilder bayGroups = new BayGroups();    // note: strip must be created before bay so fader level can be strip fader level
            bayGroups.BuildGroups();

            // Knob and screen param mappings are built right after the bay groups, so both follow
            // everything the bay groups rely on.
            GroupBuilder bayKnobsFunctionGroups = new BayKnobsFunctionGroups(); // knobs mapped to channel functions by flip and bay mode
            bayKnobsFunctionGroups.BuildGroups();

            GroupBuilder bayParamFunctionGroups = new BayParamFunctionGroups(); // screen params mapped to channel functions by bay mode
            bayParamFunctionGroups.BuildGroups();

            GroupBuilder fxGroups = new FxGroups();
            fxGroups.BuildGroups();

            // Solo meters come after the bay groups, which are already built by this point.
            GroupBuilder soloMetersGroups = new SoloMetersGroups();    // note: bay and solo line amp are mutually exclusive and must share the client
            soloMetersGroups.BuildGroups();

            GroupBuilder rehearseModeGroups = new RehearseModeGroups();
            rehearseModeGroups.BuildGroups();

            GroupBuilder consoleConfigGroups = new ConsoleConfigurationGroups();
            consoleConfigGroups.BuildGroups();

            GroupBuilder surfaceGroups = new SurfaceGroups();
            surfaceGroups.BuildGroups();

            GroupBuilder ioSetupGroups = new IOSetupGroups();
            ioSetupGroups.BuildGroups();

            GroupBuilder danteIoSetupGroups = new DanteIoSetupGroups();
            danteIoSetupGroups.BuildGroups();

            GroupBuilder ioVersioningGroups = new IOVersioningGroups();
            ioVersioningGroups.BuildGroups();

            GroupBuilder screenPageMenuGroups = new ScreenPageMenuGroups();
            screenPageMenuGroups.BuildGroups();

            GroupBuilder matrixMenuGroups = new MatrixMenuGroups();
            matrixMenuGroups.BuildGroups();

            GroupBuilder matrixGroups = new MatrixGroups();
            matrixGroups.BuildGroups();

            GroupBuilder connectivityGroups = new ConnectivityGroups();
            connectivityGroups.BuildGroups();

            GroupBuilder layerManagerGroups = new LayerManagerGroups();
            layerManagerGroups.BuildGroups();

            GroupBuilder bankSelectorPopupGroups = new BankSelectorPopupGroups();
            bankSelectorPopupGroups.BuildGroups();

            GroupBuilder automationScreenGroups = new AutomationScreenGroups();
            automationScreenGroups.BuildGroups();

            GroupBuilder contextGroups = new ContextGroups();
            contextGroups.BuildGroups();

            GroupBuilder monitorModeGroups = new MonitorModeGroups();
            monitorModeGroups.BuildGroups();

            // Channel tile labels are built here, well after the overview root, FX params and
            // tiles builders that must precede them. Moving this call above any of those would
            // break that rule.
            GroupBuilder channelTileFunctionPanelLabelsGroups = new ChanTileFunctionPanelLabelsGroups();
            channelTileFunctionPanelLabelsGroups.BuildGroups();

            GroupBuilder screenQueryGroups = new ScreenQueryGroups();
            screenQueryGroups.BuildGroups();

            GroupBuilder snmpTransferCredentialsGroup = new SnmpTransferCredentialsGroup();
            snmpTransferCredentialsGroup.BuildGroups();

            GroupBuilder talkbackSettingsGroup = new TalkbackGroupsSettingsGroups();
            talkbackSettingsGroup.BuildGroups();

            GroupBuilder signalSwitcherGroups = new SignalSwitcherGroups();
            signalSwitcherGroups.BuildGroups();

            GroupBuilder eventManagementGroups = new EventManagementGroups();
            eventManagementGroups.BuildGroups();

            GroupBuilder chanViewUserKeysGroup = new ChannelViewPopoutUserKeysGroup();
            chanViewUserKeysGroup.BuildGroups();

            GroupBuilder selectionFunctionCombining = new SelectionFunctionCombining();
            selectionFunctionCombining.BuildGroups();

            // DAW control groups are built only when the HasDawControl option is set. When it is
            // off, only this one builder is skipped and every other step still runs.
            if (Options.Options.HasDawControl)
            {
                GroupBuilder dawControlGroup = new DawControlGroups();
                dawControlGroup.BuildGroups();
            }

            // Initial selections are made first for selection functions and then for the enum
            // generic function collections. Both run after every builder, including the optional
            // DAW one. Moving either call above a builder would make selections before that
            // builder's groups exist.
            GroupSelectionFunction.MakeInitialSelections();
            GroupSelectionEnumGenericFunctionCollection.MakeInitialSelections();
        }
    }
}
