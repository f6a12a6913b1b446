/*
 * Declares the front panel's setup, surface, service, bus-navigation, soft-key, bay-section,
 * preset-browser and menu-page assignments twice: once as named control groups and once as
 * function groups with matching names. Each control builder and its function builder list entries
 * in the same order, with subgroups inserted at the same points, so a control and a function line
 * up by position. Repeated function names and NoFunctionId placeholders exist to keep that
 * alignment. The three overridden entry points are the only callers of the private builders.
 * BuildHelperFunctions must run before BuildFunctionGroups, because the bus-navigation function
 * groups read m_zeroFunctionId and only the helper step assigns it.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.GraphicsAssignerLib.SoftKeys;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using static PRIRORA.AssignerGroups.GroupBuilderNetworkLocationHelpers;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// Keeps no state except m_zeroFunctionId. Each group is created inside a builder method and
    /// held only in locals, so nothing here keeps a reference to it after the method returns. The
    /// exceptions are the soft-key function groups, which are handed to
    /// SoftKeyFunctionGroupManager.
    /// </summary>
    internal class SurfaceGroups : GroupBuilder
    {
        /// <summary>
        /// Aliases for the two regularities whose groups repeat once per controlled DAW and once
        /// per DAW control MIDI port. The setup controls and the setup functions both use them, so
        /// the two sides enumerate the same set of regulars.
        /// </summary>
        private const AssignerRegularity PerControlledDawRegularity = AssignerRegularity.PerControlledDaw;
        private const AssignerRegularity PerDawControlMidiPortRegularity = AssignerRegularity.PerDawControlMidiPort;

        /// <summary>
        /// The bay-section selector uses one control group id and one function group id with the
        /// same name. Both are per console with regular 0 and index 0, and both are public so other
        /// code can refer to the same groups.
        /// </summary>
        public static readonly ControlGroupId SelectChannelViewSectionIntoBayCtrlGrpId = new ControlGroupId("SelectCVSectionIntoBay", AssignerRegularity.PerConsole, 0, 0);
        public static readonly FunctionGroupId SelectChannelViewSectionIntoBayFnGrpId = new FunctionGroupId("SelectCVSectionIntoBay", AssignerRegularity.PerConsole, 0, 0);
        /// <summary>
        /// Name prefix for the per-section stub function groups. It ends in a dot, so appending a
        /// section gives names such as SelectBaySection.EQ. Besides the name, only its regularity,
        /// regular and index are read, and they are copied onto every stub.
        /// </summary>
        public static readonly FunctionGroupId SelectBaySectionStubFnGrpId = new FunctionGroupId("SelectBaySection.", AssignerRegularity.PerConsole, 0, 0);
        /// <summary>
        /// Suffix used on both sides. On the control side it names the child group
        /// SelectCVSectionIntoBay.Section. On the function side it names the blank group added
        /// inside the bay function group.
        /// </summary>
        public static readonly string SelectSectionIntoBaySwapPoint = "Section";

        /// <summary>
        /// Paired ids for the preset browser. BuildPresetsBrowserControlGroup and
        /// BuildPresetsBrowserFunctionGroup each nest one three-entry PresetBrowser group under
        /// them.
        /// </summary>
        public static readonly ControlGroupId PresetNavigatorControlGroupId = new ControlGroupId("EffectPresetNavigatorControls", AssignerRegularity.PerConsole, 0, 0);
        public static readonly FunctionGroupId PresetNavigatorFunctionGroupId = new FunctionGroupId("EffectPresetNavigatorFunctions", AssignerRegularity.PerConsole, 0, 0);

        /// <summary>
        /// Paired ids for the menu-page state groups. Each side holds one entry: the
        /// IsEffectsPageOpen control and the ScreenPageRootItem.Effects function.
        /// </summary>
        public static readonly ControlGroupId SelectedMenuPagesControlGroupId = new ControlGroupId("SelectedMenuPagesControls", AssignerRegularity.PerConsole, 0, 0);
        public static readonly FunctionGroupId SelectedMenuPagesFunctionGroupId = new FunctionGroupId("SelectedMenuPagesFunctions",
            AssignerRegularity.PerConsole, 0, 0);

        /// <summary>
        /// Takes no arguments and does nothing; all building happens in the three overrides.
        /// </summary>
        public SurfaceGroups()
        {
        }

        // ReSharper disable once FunctionComplexityOverflow
        protected override void BuildControlGroups()
        {
            // Each call here has a counterpart at the same position in BuildFunctionGroups, and
            // each pair builds the same groups from the control and function sides. Keep the two
            // lists in step when a group is added or removed.
            BuildSetupControlGroup();
            BuildSurfaceControlGroup();
            BuildServiceConfigControlGroup();
            BuildBusNavigationControlsGroup();
            BuildSoftKeySelectionControlGroups();
            BuildSelectChannelViewSectionIntoBayControlGroup();
            BuildPresetsBrowserControlGroup();
            BuildSelectedMenuPagesControlGroup();
        }

        // ReSharper disable once FunctionComplexityOverflow
        protected override void BuildFunctionGroups()
        {
            // Mirrors BuildControlGroups call for call. BuildBusNavigationFunctionsGroup depends
            // on m_zeroFunctionId, so BuildHelperFunctions has to have run first.
            BuildSetupFunctionGroups();
            BuildSurfaceFunctionGroups();
            BuildServiceConfigFunctionGroup();
            BuildBusNavigationFunctionsGroup();
            BuildSoftKeySelectionFunctionGroups();
            BuildSelectChannelViewSectionIntoBayFunctionGroups();
            BuildPresetsBrowserFunctionGroup();
            BuildSelectedMenuPagesFunctionGroup();
        }

        protected override void BuildHelperFunctions()
        {
            // First creates the two LCD show-type switch helpers, whose switch names the setup
            // function group adds by name. Then it assigns m_zeroFunctionId, which
            // BuildBusNavigationFunctionsGroup reads.
            BuildSetupHelperFunctions();
            BuildMiscHelperFunctions();
        }

        /// <summary>
        /// Lays out every setup-menu control in one per-console group. BuildSetupFunctionGroups
        /// adds its functions in exactly this order, and inserts the external-screen, DAW protocol
        /// and DAW port subgroups at the same points.
        /// </summary>
        private void BuildSetupControlGroup()
        {
            var surface = new ControlGroup("SetupOptionControls", AssignerRegularity.PerConsole, 0, 0);

            // Each brightness block has a level control plus a recall and a store control. They
            // pair with the DefaultX, RecallDefaultX and StoreDefaultX functions, which are
            // explicitly per console.
            surface.AddControl("DefaultScreenBrightness");
            surface.AddControl("ScreenBrightnessPresetRecall");
            surface.AddControl("ScreenBrightnessPresetStore");

            surface.AddControl("DefaultSurfaceBrightness");
            surface.AddControl("SurfaceBrightnessPresetRecall");
            surface.AddControl("SurfaceBrightnessPresetStore");

            surface.AddControl("DefaultLightsBrightness");
            surface.AddControl("LightsBrightnessPresetRecall");
            surface.AddControl("LightsBrightnessPresetStore");

            // Two meter-scale choices pair with the two SignalMeterScale sensitivity functions.
            surface.AddControl("Minus42MeterScale");
            surface.AddControl("Minus60MeterScale");

            // Value and text controls come in pairs here and for overload, attack and release. The
            // function side adds each meter function twice, so the adjuster and its text readout
            // both sit opposite the same function.
            surface.AddControl("PeakHoldDuration");
            surface.AddControl("PeakHoldDurationText");

            surface.AddControl("OverloadDuration");
            surface.AddControl("OverloadDurationText");

            surface.AddControl("AttackRatio");
            surface.AddControl("AttackRatioText");

            surface.AddControl("ReleaseRatio");
            surface.AddControl("ReleaseRatioText");

            // Channel, aux, bus and solo meters each get four feed points; talkback gets three,
            // with no input point. The function list follows the same four, four, four, four,
            // three pattern.
            surface.AddControl("ChanMeterSourceInputCtrl");
            surface.AddControl("ChanMeterSourcePostTrimCtrl");
            surface.AddControl("ChanMeterSourcePreFaderCtrl");
            surface.AddControl("ChanMeterSourcePostProcCtrl");

            surface.AddControl("AuxMeterSourceInputCtrl");
            surface.AddControl("AuxMeterSourcePostTrimCtrl");
            surface.AddControl("AuxMeterSourcePreFaderCtrl");
            surface.AddControl("AuxMeterSourcePostProcCtrl");

            surface.AddControl("BusMeterSourceInputCtrl");
            surface.AddControl("BusMeterSourcePostTrimCtrl");
            surface.AddControl("BusMeterSourcePreFaderCtrl");
            surface.AddControl("BusMeterSourcePostProcCtrl");

            surface.AddControl("SoloChanMeterSourceInputCtrl");
            surface.AddControl("SoloChanMeterSourcePostTrimCtrl");
            surface.AddControl("SoloChanMeterSourcePreFaderCtrl");
            surface.AddControl("SoloChanMeterSourcePostProcCtrl");

            surface.AddControl("TalkbackMeterSourcePostTrimCtrl");
            surface.AddControl("TalkbackMeterSourcePreFaderCtrl");
            surface.AddControl("TalkbackMeterSourcePostProcCtrl");

            // Runs twice, with the prefixes Default. and Alternative., adding nine controls per
            // pass. The function loop runs over SystemDefaultFolddown and AlternateFolddown and
            // adds nine functions per pass in the same order, so the first pass on each side pairs
            // with the other's first pass.
            foreach (string folddownType in new[] { "Default.", "Alternative." })
            {
                surface.AddControl(folddownType + "CentreGain");
                surface.AddControl(folddownType + "CentreGainText");

                surface.AddControl(folddownType + "SurroundGain");
                surface.AddControl(folddownType + "SurroundGainText");

                surface.AddControl(folddownType + "SurroundFolddownOverallGain");
                surface.AddControl(folddownType + "SurroundFolddownOverallGainText");

                // The 0 dB, -3 dB and -6 dB stereo choices are separate controls, each with its
                // own function. This differs from the gain controls above, which share one
                // function with their text control.
                surface.AddControl(folddownType + "StereoFolddownOverallGain0dB");
                surface.AddControl(folddownType + "StereoFolddownOverallGainMinus3dB");
                surface.AddControl(folddownType + "StereoFolddownOverallGainMinus6dB");
            }

            // Another value and text pair; both controls pair with one PressHoldDuration function.
            surface.AddControl("PressHoldDuration");
            surface.AddControl("PressHoldDurationText");

            // Pairs with the TimecodeSource function on the function side.
            surface.AddControl("ClockingSetup.InputSelectButton");

            surface.AddControl("CalibrateFadersButton");

            surface.AddControl("DoTileDetectionButton");

            surface.AddControl("OperatingLevel");

            // Solo A and B map to the same AdditiveSolo function with per-solo-bus regulars 1 and
            // 2. SoloADefaultFeedPoint and SoloBDefaultFeedPoint below map to DefaultMainSoloFeed
            // the same way.
            surface.AddControl("AdditiveSoloA");
            surface.AddControl("AdditiveSoloB");

            surface.AddControl("InputSoloPriority");

            surface.AddControl("BroadcastSoloMode");

            surface.AddControl("PreFaderSoloFollowsPan");
            surface.AddControl("PostFaderSoloFollowsPan");

            surface.AddControl("SoloADefaultFeedPoint");
            surface.AddControl("SoloBDefaultFeedPoint");

            surface.AddControl("SoloInPlace");

            // The focus, screen-follow, focus-fader-query and keypad-lock controls pair with
            // functions tagged Here.
            surface.AddControl("FocusLockMode");
            surface.AddControl("ScreenFollowSelectCtrl");
            surface.AddControl("FocusFaderQueryModeCtrl");

            surface.AddControl("KeypadLockModeCtrl");

            // Pairs with the two switch functions created in BuildSetupHelperFunctions.
            surface.AddControl("LcdShowTypeInfo");
            surface.AddControl("LcdShowTypeSolo");

            // This nested group sits at this point in the list. The function side inserts
            // ExternalScreenSetupFunctions at the same point, right after the two LCD show-type
            // switches.
            var externalScreens = new ControlGroup("ExternalScreenSetupControls", AssignerRegularity.PerConsole, 0, 0);
            externalScreens.AddControl("NoneScreen");
            externalScreens.AddControl("OverviewScreen");
            externalScreens.AddControl("AutomationScreen");
            externalScreens.AddControl("EffectsScreen");
            surface.AddControlGroup(externalScreens);

            surface.AddControl("KeyboardInputLanguageCulture");

            surface.AddControl("StatusBarTimeIsTimeOfDay");

            surface.AddControl("TileCalibrationState");

            surface.AddControl("ConsoleNameSetting");
            // Pairs with NetworkDeviceName, which is per network IO card with regular 1.
            surface.AddControl("DanteBrooklynName");

            surface.AddControl("GlobalRehearseModeCtrl");
            // Covers eight recorder slots, numbered 1 to 8, each adding a name control and a mode
            // control. On the function side, each slot adds its own name function and then
            // RecorderSlotRehearseEngaged with its index set to the slot number.
            for (int recorderSlot = 1; recorderSlot <= 8; ++recorderSlot)
            {
                surface.AddControl(String.Format("Group{0}RehearseModeName", recorderSlot));
                surface.AddControl(String.Format("Group{0}RehearseModeCtrl", recorderSlot));
            }

            // The group is per controlled DAW. One Daw.Protocol.Hui control is added for each
            // regular that AllRegulars returns, so the group has one control per DAW.
            var dawProtocols = new ControlGroup("dawControlProtocolSetupControls", PerControlledDawRegularity, 0, 0);
            surface.AddControlGroup(dawProtocols);

            AssignerRegularityHelper.AllRegulars(PerControlledDawRegularity).ForEach(reg =>
                dawProtocols.AddControl("Daw.Protocol.Hui", regular: reg));

            // Same scheme per DAW control MIDI port: one Daw.PortSetup.DawNumber control for each
            // port regular.
            var dawPorts = new ControlGroup("dawControlPortSetupControls", PerDawControlMidiPortRegularity, 0, 0);
            surface.AddControlGroup(dawPorts);

            AssignerRegularityHelper.AllRegulars(PerDawControlMidiPortRegularity).ForEach(reg =>
                dawPorts.AddControl("Daw.PortSetup.DawNumber", regular: reg));

            // Added whether or not DAW control is enabled. The function side fills this slot with
            // MasterDaw or a NoFunctionId placeholder.
            surface.AddControl("Daw.MasterDaw");

            // The SNMP controls pass per-console regularity, regular 0 and index 0 explicitly.
            // These seven controls pair with the seven Snmp functions.
            surface.AddControl("Snmp.Enabled", AssignerRegularity.PerConsole, 0, 0);
            surface.AddControl("Snmp.Username", AssignerRegularity.PerConsole, 0, 0);
            surface.AddControl("Snmp.Privacy", AssignerRegularity.PerConsole, 0, 0);
            surface.AddControl("Snmp.Authentication", AssignerRegularity.PerConsole, 0, 0);
            surface.AddControl("Snmp.PrivProtocol", AssignerRegularity.PerConsole, 0, 0);
            surface.AddControl("Snmp.AuthProtocol", AssignerRegularity.PerConsole, 0, 0);
            surface.AddControl("Snmp.ExportMibFile", AssignerRegularity.PerConsole, 0, 0);

            surface.AddControl("ChannelOutputDefaultFeedPoint");

            // The ten Dante domain controls pair in order with the ten DanteDomains functions.
            surface.AddControl("DanteDomains.DdmNameOrIpAddress");
            surface.AddControl("DanteDomains.DdmPort");
            surface.AddControl("DanteDomains.DomainHandlerState");
            surface.AddControl("DanteDomains.DomainHandlerStateDescription");
            surface.AddControl("DanteDomains.UserName");
            surface.AddControl("DanteDomains.UserPassword");
            surface.AddControl("DanteDomains.AvailableDomains");
            surface.AddControl("DanteDomains.SelectedDomain");
            surface.AddControl("DanteDomains.CurrentDomain");
            surface.AddControl("DanteDomains.AttemptReconnection");

            // The eleven external-control settings pair in order with the eleven Osc functions,
            // even though their names differ from the control names.
            surface.AddControl("ExternalControl.OscDevicesIpSettings");
            surface.AddControl("ExternalControl.ConsoleOscIpAddress");
            surface.AddControl("ExternalControl.SelectedDeviceIndex");
            surface.AddControl("ExternalControl.SelectedDeviceRealParameters");
            surface.AddControl("ExternalControl.SelectedDeviceSwitchParameters");
            surface.AddControl("ExternalControl.SelectedDeviceIpAddress");
            surface.AddControl("ExternalControl.SelectedDeviceIncomingPort");
            surface.AddControl("ExternalControl.SelectedDeviceHostRxPort");
            surface.AddControl("ExternalControl.SelectedDeviceName");
            surface.AddControl("ExternalControl.SelectedDeviceParameterEcho");
            surface.AddControl("ExternalControl.SelectedDeviceEnabled");

            // The two FFT controls pair with FftOverlayEnable and FftOverlayFollowSelectedOn.
            surface.AddControl("FftGlobalEnable");
            surface.AddControl("FftFollowSelectedPath");

            // The last setup entry, paired with LockBusSendMasterInput.
            surface.AddControl("MasterBusSendInputLocked");
        }

        // ReSharper disable once FunctionComplexityOverflow
        private void BuildSurfaceControlGroup()
        {
            // Status and navigation controls for the main surface. BuildSurfaceFunctionGroups
            // fills StatusFunctions in the same sequence, so the thirteen leading status controls
            // pair with the thirteen status functions before the PathLink subgroup.
            var surface = new ControlGroup("SurfaceControls", AssignerRegularity.PerConsole, 0, 0);

            surface.AddControl("CurrentStatusMessageDisplay");
            surface.AddControl("SelectedCueText");
            surface.AddControl("SelectedChannelType");
            surface.AddControl("SelectedChannelDisplay");
            surface.AddControl("SoloInPlaceModeDisplay");
            surface.AddControl("ConnectivityStatus");
            surface.AddControl("NetworkConfigurationErrorStatus");
            surface.AddControl("ImportExportFileBrowserControl");
            surface.AddControl("ImportExportShowfilePath");
            surface.AddControl("PathNumberingSchemeControl");
            surface.AddControl("ShowfilesSetupControl");
            surface.AddControl("PresetsSetupControl");
            surface.AddControl("DrivespaceControl");

            // Six path-link controls; PathLinkFunctions adds six functions in the same order.
            var pathLink = new ControlGroup("PathLinkControls", AssignerRegularity.PerConsole, 0, 0);

            pathLink.AddControl("PathLink.LinkMode");
            pathLink.AddControl("PathLink.SelectMode");
            pathLink.AddControl("PathLink.ChannelCopy");
            pathLink.AddControl("PathLink.BusFeedCopy");
            pathLink.AddControl("PathLink.SourcePath");
            pathLink.AddControl("PathLink.LinkSuspend");

            surface.AddControlGroup(pathLink);

            // Five screen-selection controls. The function side lists SelectNone twice, so both
            // SelectNoneScreen and NoneScreenSelection map to it.
            var screenSelection = new ControlGroup("ExternalScreenSelectionControls", AssignerRegularity.PerConsole, 0, 0);

            screenSelection.AddControl("SelectNoneScreen");
            screenSelection.AddControl("NoneScreenSelection");
            screenSelection.AddControl("OverviewScreenSelection");
            screenSelection.AddControl("AutomationScreenSelection");
            screenSelection.AddControl("EffectsScreenSelection");

            surface.AddControlGroup(screenSelection);

            // The group is attached before its one control is added. The function side attaches
            // StatusBarTimeCodeFunctions to the status group under the swap point
            // StatusTimeSwapPoint.
            var timeGroup = new ControlGroup("StatusTimeControls", AssignerRegularity.PerConsole, 0, 0);
            surface.AddControlGroup(timeGroup);

            timeGroup.AddControl("TimecodeDisplay");

            // These pair with CombinedFollowChannel, with SpillEnabled at index 1, and with
            // OverviewZoomModeFunction.
            surface.AddControl("FollowChannelButton");
            surface.AddControl("SpillButton");
            surface.AddControl("ZoomModeFunctionControl");

            // Twenty controls: five view selectors, then a value, a Min and a Max control for each
            // of five pagers. They mirror the twenty functions in the function-side
            // OverviewRootButtons group, which has the same name.
            var overviewSubviewSelection = new ControlGroup("OverviewRootButtons", AssignerRegularity.PerConsole, 0, 0);
            surface.AddControlGroup(overviewSubviewSelection);
            overviewSubviewSelection.AddControl("OverviewViewNoPaddingSelectedControl");
            overviewSubviewSelection.AddControl("SelectOverviewInputViewControl");
            overviewSubviewSelection.AddControl("SelectOverviewOutputViewControl");
            overviewSubviewSelection.AddControl("SelectOverviewTileViewControl");
            overviewSubviewSelection.AddControl("SelectOverviewRemoteTileViewControl");

            overviewSubviewSelection.AddControl("OverviewNoPaddingPaging");
            overviewSubviewSelection.AddControl("OverviewNoPaddingPagingMin");
            overviewSubviewSelection.AddControl("OverviewNoPaddingPagingMax");

            overviewSubviewSelection.AddControl("InputPaging");
            overviewSubviewSelection.AddControl("InputPagingMin");
            overviewSubviewSelection.AddControl("InputPagingMax");

            overviewSubviewSelection.AddControl("OutputPaging");
            overviewSubviewSelection.AddControl("OutputPagingMin");
            overviewSubviewSelection.AddControl("OutputPagingMax");

            overviewSubviewSelection.AddControl("TilePaging");
            overviewSubviewSelection.AddControl("TilePagingMin");
            overviewSubviewSelection.AddControl("TilePagingMax");

            overviewSubviewSelection.AddControl("RemoteTilePaging");
            overviewSubviewSelection.AddControl("RemoteTilePagingMin");
            overviewSubviewSelection.AddControl("RemoteTilePagingMax");

            // Seven output-type buttons pair with seven DisplayOutput functions of the same names.
            var zoomOutputTypes = new ControlGroup("OverviewZoomOutputTypeButtons", AssignerRegularity.PerConsole, 0, 0);
            surface.AddControlGroup(zoomOutputTypes);

            zoomOutputTypes.AddControl("DisplayOutputAll");
            zoomOutputTypes.AddControl("DisplayOutputPerAux");
            zoomOutputTypes.AddControl("DisplayOutputPerMaster");
            zoomOutputTypes.AddControl("DisplayOutputPerStem");
            zoomOutputTypes.AddControl("DisplayOutputPerVca");
            zoomOutputTypes.AddControl("DisplayOutputPerMatrixChan");
            zoomOutputTypes.AddControl("DisplayOutputPerSoloChan");

            // The last surface control, paired with the ExpiredLicencesStatus function.
            surface.AddControl("ExpiredLicencesStatus");
        }

        private void BuildServiceConfigControlGroup()
        {
            // Four tile-test mode controls, pairing with the TileTestOff, TileTestOn, TileTestSoak
            // and TileTestMole functions.
            var surface = new ControlGroup("ServiceConfigControls", AssignerRegularity.PerConsole, 0, 0);

            surface.AddControl("TileTestOffCtrl");
            surface.AddControl("TileTestOnCtrl");
            surface.AddControl("TileTestSoakCtrl");
            surface.AddControl("TileTestMoleCtrl");
        }

        private void BuildBusNavigationControlsGroup()
        {
            // The outer group holds one panel subgroup of seven controls. Each NavPanelFunctions
            // group on the function side supplies seven functions for these seven slots.
            var busNav = new ControlGroup("BusNavigationControls", AssignerRegularity.PerConsole, 0, 0);

            var panel = new ControlGroup("BusNavigationPanel", AssignerRegularity.PerConsole, 0, 0);

            panel.AddControl("BusNavigationPanel.NavigationLabels");
            panel.AddControl("BusNavigationPanel.LockButton");

            // The full and dry variants each have a page selector and a path-count control. One
            // paging control for both follows them.
            panel.AddControl("BusNavigationPanel.FullPagesSelectable");
            panel.AddControl("BusNavigationPanel.FullNumRegulars");

            panel.AddControl("BusNavigationPanel.DryPagesSelectable");
            panel.AddControl("BusNavigationPanel.DryNumRegulars");

            panel.AddControl("BusNavigationPanel.FullAndDryPaging");

            busNav.AddControlGroup(panel);
        }

        private void BuildSoftKeySelectionControlGroups()
        {
            // The ten menu keys all use one control name, taken from the Menu soft-key group, and
            // differ only by index 1 to 10.
            var buildMenuKeyPadGroup = new ControlGroup("MenuKeyPadSoftKeySelectionControls", AssignerRegularity.PerConsole, 0, 0);

            //add controls
            string controlName = SoftKeyGroupIdUtils.GetGroupName(SoftKeyGroupId.Menu);
            for (int index = 1; index <= 10; ++index)
            {
                buildMenuKeyPadGroup.AddControl(controlName + "_DisplayName", index: index);
            }

            // Builds ten nested groups, one per bank. Each has the bank number as its index and
            // holds one control whose index is also the bank number.
            var userBoardGroup = new ControlGroup("UserSoftKeySelectionControls", AssignerRegularity.PerConsole, 0, 0);
            string userBoardControlName = SoftKeyGroupIdUtils.GetGroupName(SoftKeyGroupId.MasterUser);

            for (int bank = 1; bank <= 10; ++bank)
            {
                var bankGroup = new ControlGroup("UserSoftKeySelectionControls", AssignerRegularity.PerConsole, 0, bank);
                bankGroup.AddControl(userBoardControlName + "_DisplayName", index: bank);
                userBoardGroup.AddControlGroup(bankGroup);
            }

            // Sixteen channel-view user key controls, indexed 1 to 16, matching the sixteen label
            // functions.
            var buildChannelViewKeyPadGroup = new ControlGroup("ChannelViewUserKeySoftKeySelectionControls", AssignerRegularity.PerConsole, 0, 0);

            //add controls
            string chanViewControlName = SoftKeyGroupIdUtils.GetGroupName(SoftKeyGroupId.ChannelViewUserKeys);
            for (int index = 1; index <= 16; ++index)
            {
                buildChannelViewKeyPadGroup.AddControl(chanViewControlName + "_DisplayName", index: index);
            }
        }

        private void BuildSelectChannelViewSectionIntoBayControlGroup()
        {
            // The outer group uses the shared id. Its child is named by joining the id's name and
            // the suffix with a dot, and copies the id's regularity, regular and index, so both
            // stay per console with 0 and 0.
            var swapPointGrp = new ControlGroup(SelectChannelViewSectionIntoBayCtrlGrpId);
            var sectionGrp = new ControlGroup($"{SelectChannelViewSectionIntoBayCtrlGrpId.Name}.{SelectSectionIntoBaySwapPoint}",
                SelectChannelViewSectionIntoBayCtrlGrpId.Regularity,
                SelectChannelViewSectionIntoBayCtrlGrpId.Regular,
                SelectChannelViewSectionIntoBayCtrlGrpId.Index);

            // The one control id comes from BaySectionSelectorViewModel, so the view model and
            // this group use the same name.
            sectionGrp.AddControl(BaySectionSelectorViewModel.SelectChannelViewSectionIntoBayCtrlId);

            swapPointGrp.AddControlGroup(sectionGrp);
        }

        private void BuildPresetsBrowserControlGroup()
        {
            // AddControl returns the group, so the three browser controls are chained onto the
            // inner group before it is nested.
            var presetNavigatorControls = new ControlGroup(PresetNavigatorControlGroupId);
            presetNavigatorControls.AddControlGroup(new ControlGroup("PresetBrowserControls", AssignerRegularity.PerConsole, 0, 0)
                .AddControl("EffectsRack.FxPresetsBrowser")
                .AddControl("DetailsWindow.FxPresetsBrowser")
                .AddControl("PathPresetsBrowser"));
        }

        private void BuildSelectedMenuPagesControlGroup()
        {
            // Holds a single control that pairs with ScreenPageRootItem.Effects.
            var selectedMenuPages = new ControlGroup(SelectedMenuPagesControlGroupId);
            selectedMenuPages.AddControl("IsEffectsPageOpen");
        }


        // ReSharper disable once FunctionComplexityOverflow
        private void BuildSetupFunctionGroups()
        {
            // The function-side twin of BuildSetupControlGroup. Every entry, duplicate or
            // placeholder, holds a position in the control list, so removing one shifts every
            // later pairing.
            var functionGroup = new FunctionGroup("SetupOptionFunctions", AssignerRegularity.PerConsole, 0, 0);

            // Default screen brightness controls
            AddFunction(functionGroup, "DefaultScreenBrightness", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "RecallDefaultScreenBrightness", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "StoreDefaultScreenBrightness", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);

            // Default surface brightness
            AddFunction(functionGroup, "DefaultSurfaceBrightness", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "RecallDefaultSurfaceBrightness", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "StoreDefaultSurfaceBrightness", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);

            // Default lights brightness controls
            AddFunction(functionGroup, "DefaultLightsBrightness", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "RecallDefaultLightsBrightness", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "StoreDefaultLightsBrightness", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);

            // Calls without a regularity argument, unlike the brightness calls above, take
            // whatever default AddFunction has for it.
            AddFunction(functionGroup, "SignalMeterScale.LiveSignalMinus42Sensitivity", functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "SignalMeterScale.LiveSignalMinus60Sensitivity", functionLocation: AssignerFunctionLocation.Here);

            // Each meter timing function is added twice: once for the value control and once for
            // its text control.
            AddFunction(functionGroup, "MeterPeakHoldDuration", functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "MeterPeakHoldDuration", functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "MeterOverloadHoldDuration", functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "MeterOverloadHoldDuration", functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "MeterAttackRate", functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "MeterAttackRate", functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "MeterReleaseRate", functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "MeterReleaseRate", functionLocation: AssignerFunctionLocation.Here);

            // Meter source functions are tagged AudioServer, while the brightness and meter timing
            // options above are tagged Here.
            AddFunction(functionGroup, "ChanMeterSourceInput", functionLocation: AssignerFunctionLocation.AudioServer);
            AddFunction(functionGroup, "ChanMeterSourcePostTrim", functionLocation: AssignerFunctionLocation.AudioServer);
            AddFunction(functionGroup, "ChanMeterSourcePreFader", functionLocation: AssignerFunctionLocation.AudioServer);
            AddFunction(functionGroup, "ChanMeterSourcePostProc", functionLocation: AssignerFunctionLocation.AudioServer);

            AddFunction(functionGroup, "AuxMeterSourceInput", functionLocation: AssignerFunctionLocation.AudioServer);
            AddFunction(functionGroup, "AuxMeterSourcePostTrim", functionLocation: AssignerFunctionLocation.AudioServer);
            AddFunction(functionGroup, "AuxMeterSourcePreFader", functionLocation: AssignerFunctionLocation.AudioServer);
            AddFunction(functionGroup, "AuxMeterSourcePostProc", functionLocation: AssignerFunctionLocation.AudioServer);

            AddFunction(functionGroup, "BusMeterSourceInput", functionLocation: AssignerFunctionLocation.AudioServer);
            AddFunction(functionGroup, "BusMeterSourcePostTrim", functionLocation: AssignerFunctionLocation.AudioServer);
            AddFunction(functionGroup, "BusMeterSourcePreFader", functionLocation: AssignerFunctionLocation.AudioServer);
            AddFunction(functionGroup, "BusMeterSourcePostProc", functionLocation: AssignerFunctionLocation.AudioServer);

            AddFunction(functionGroup, "SoloChanMeterSourceInput", functionLocation: AssignerFunctionLocation.AudioServer);
            AddFunction(functionGroup, "SoloChanMeterSourcePostTrim", functionLocation: AssignerFunctionLocation.AudioServer);
            AddFunction(functionGroup, "SoloChanMeterSourcePreFader", functionLocation: AssignerFunctionLocation.AudioServer);
            AddFunction(functionGroup, "SoloChanMeterSourcePostProc", functionLocation: AssignerFunctionLocation.AudioServer);

            AddFunction(functionGroup, "TalkbackMeterSourcePostTrim", functionLocation: AssignerFunctionLocation.AudioServer);
            AddFunction(functionGroup, "TalkbackMeterSourcePreFader", functionLocation: AssignerFunctionLocation.AudioServer);
            AddFunction(functionGroup, "TalkbackMeterSourcePostProc", functionLocation: AssignerFunctionLocation.AudioServer);

            foreach (string folddownType in new[] { "SystemDefaultFolddown", "AlternateFolddown" })
            {
                // Each gain function appears twice, for its control and text pair; the three
                // stereo folddown levels get one function each. On the first pass this gives
                // SystemDefaultFolddownCentreToLR twice, then SystemDefaultFolddownSurroundToFront
                // twice.
                AddFunction(functionGroup, folddownType + "CentreToLR", functionLocation: AssignerFunctionLocation.AudioServer);
                AddFunction(functionGroup, folddownType + "CentreToLR", functionLocation: AssignerFunctionLocation.AudioServer);

                AddFunction(functionGroup, folddownType + "SurroundToFront", functionLocation: AssignerFunctionLocation.AudioServer);
                AddFunction(functionGroup, folddownType + "SurroundToFront", functionLocation: AssignerFunctionLocation.AudioServer);

                AddFunction(functionGroup, folddownType + "SurroundFolddownOverallGain", functionLocation: AssignerFunctionLocation.AudioServer);
                AddFunction(functionGroup, folddownType + "SurroundFolddownOverallGain", functionLocation: AssignerFunctionLocation.AudioServer);

                AddFunction(functionGroup, folddownType + "StereoFolddownOverallGain.0dB", functionLocation: AssignerFunctionLocation.AudioServer);
                AddFunction(functionGroup, folddownType + "StereoFolddownOverallGain.-3dB", functionLocation: AssignerFunctionLocation.AudioServer);
                AddFunction(functionGroup, folddownType + "StereoFolddownOverallGain.-6dB", functionLocation: AssignerFunctionLocation.AudioServer);
            }

            AddFunction(functionGroup, "PressHoldDuration", functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "PressHoldDuration", functionLocation: AssignerFunctionLocation.Here);

            AddFunction(functionGroup, "TimecodeSource", functionLocation: AssignerFunctionLocation.AudioServer);

            // Fader calibration and tile detection are the only setup entries tagged
            // ControlSurface.
            AddFunction(functionGroup, "CalibrateFaders", functionLocation: AssignerFunctionLocation.ControlSurface);

            AddFunction(functionGroup, "PromptTileDetection", functionLocation: AssignerFunctionLocation.ControlSurface);

            AddFunction(functionGroup, "OperatingLevel", functionLocation: AssignerFunctionLocation.AudioServer);

            // One function name with solo-bus regulars 1 and 2, one for each of the AdditiveSoloA
            // and AdditiveSoloB controls.
            AddFunction(functionGroup, "AdditiveSolo", AssignerRegularity.PerSoloBus, 1, functionLocation: AssignerFunctionLocation.AudioServer);
            AddFunction(functionGroup, "AdditiveSolo", AssignerRegularity.PerSoloBus, 2, functionLocation: AssignerFunctionLocation.AudioServer);

            AddFunction(functionGroup, "InputSoloPriority", functionLocation: AssignerFunctionLocation.AudioServer);

            AddFunction(functionGroup, "BroadcastSoloMode", functionLocation: AssignerFunctionLocation.AudioServer);

            AddFunction(functionGroup, "PreFaderSoloFollowsPan", functionLocation: AssignerFunctionLocation.AudioServer);
            AddFunction(functionGroup, "PostFaderSoloFollowsPan", functionLocation: AssignerFunctionLocation.AudioServer);

            AddFunction(functionGroup, "DefaultMainSoloFeed", AssignerRegularity.PerSoloBus, 1, functionLocation: AssignerFunctionLocation.AudioServer);
            AddFunction(functionGroup, "DefaultMainSoloFeed", AssignerRegularity.PerSoloBus, 2, functionLocation: AssignerFunctionLocation.AudioServer);

            AddFunction(functionGroup, "SoloInPlaceEnable", functionLocation: AssignerFunctionLocation.AudioServer);

            AddFunction(functionGroup, "FocusLockMode", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "ScreenFollowSelectMode", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "ShowQueryOnFocusFader", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);

            AddFunction(functionGroup, "KeypadLockMode", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);

            AddFunction(functionGroup, "LcdShowTypeInfoSwitch", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "LcdShowTypeSoloSwitch", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);

            // This nested group is inserted after the LCD switches, matching where
            // ExternalScreenSetupControls sits among the controls.
            var externalScreenSetupGroup = new FunctionGroup("ExternalScreenSetupFunctions", AssignerRegularity.PerConsole, 0, 0);

            AddFunction(externalScreenSetupGroup, "SelectNone", functionLocation: AssignerFunctionLocation.Here);
            AddFunction(externalScreenSetupGroup, "SelectOverview", functionLocation: AssignerFunctionLocation.Here);
            AddFunction(externalScreenSetupGroup, "SelectAutomation", functionLocation: AssignerFunctionLocation.Here);
            AddFunction(externalScreenSetupGroup, "SelectEffects", functionLocation: AssignerFunctionLocation.Here);

            functionGroup.AddFunctionGroup(externalScreenSetupGroup);

            AddFunction(functionGroup, "KeyboardInputLanguage", functionLocation: AssignerFunctionLocation.Here);

            AddFunction(functionGroup, "StatusBarTimeIsTimeOfDay", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);

            AddFunction(functionGroup, "TileCalibrationState", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);

            AddFunction(functionGroup, "ConsoleNameSetting", functionLocation: AssignerFunctionLocation.AudioServer);
            // Per network IO card with regular 1; pairs with the DanteBrooklynName control.
            AddFunction(functionGroup, "NetworkDeviceName", AssignerRegularity.PerNetworkIOCard, 1, functionLocation: AssignerFunctionLocation.AudioServer);

            AddFunction(functionGroup, "GlobalRehearseMode", functionLocation: AssignerFunctionLocation.AudioServer);
            // For each slot from 1 to 8, adds the slot's name function and then one shared
            // function name, told apart by an index equal to the slot number.
            for (int recorderSlot = 1; recorderSlot <= 8; ++recorderSlot)
            {
                AddFunction(functionGroup, String.Format("Group{0}RehearseModeName", recorderSlot), functionLocation: AssignerFunctionLocation.AudioServer);
                AddFunction(functionGroup, "RecorderSlotRehearseEngaged", index: recorderSlot, functionLocation: AssignerFunctionLocation.AudioServer);
            }

            var dawProtocol = new FunctionGroup("dawControlProtocolSetupFunctions", PerControlledDawRegularity, 0, 0);
            functionGroup.AddFunctionGroup(dawProtocol);

            // For each controlled-DAW regular, adds DawTypeHui for that regular when the DAW
            // control option is on; otherwise it adds NoFunctionId. Either way the group keeps one
            // entry for each Daw.Protocol.Hui control. Regularity and index are passed as null.
            AssignerRegularityHelper.AllRegulars(PerControlledDawRegularity).ForEach(regular =>
            {
                if (Options.Options.HasDawControl)
                {
                    AddFunction(dawProtocol, "DawTypeHui", null, regular, null);
                }
                else
                {
                    dawProtocol.AddFunction(NoFunctionId);
                }
            });

            var dawPort = new FunctionGroup("dawControlPortSetupFunctions", PerDawControlMidiPortRegularity, 0, 0);
            functionGroup.AddFunctionGroup(dawPort);

            // Same pattern per MIDI port regular, with PortDawAssignment or a NoFunctionId
            // placeholder.
            AssignerRegularityHelper.AllRegulars(PerDawControlMidiPortRegularity).ForEach(regular =>
            {
                if (Options.Options.HasDawControl)
                {
                    AddFunction(dawPort, "PortDawAssignment", null, regular, null);
                }
                else
                {
                    dawPort.AddFunction(NoFunctionId);
                }
            });

            // Adds MasterDaw or a NoFunctionId placeholder, so the Daw.MasterDaw control always
            // keeps its slot.
            if (Options.Options.HasDawControl)
            {
                AddFunction(functionGroup, "MasterDaw");
            }
            else
            {
                functionGroup.AddFunction(NoFunctionId);
            }

            // Six of the SNMP functions are tagged Here. Snmp.ExportMibFile passes no location, so
            // it takes AddFunction's default.
            AddFunction(functionGroup, "Snmp.Enabled", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "Snmp.Username", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "Snmp.Privacy", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "Snmp.Authentication", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "Snmp.PrivProtocol", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "Snmp.AuthProtocol", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "Snmp.ExportMibFile", AssignerRegularity.PerConsole, 0, 0);

            AddFunction(functionGroup, "ChanOutputDefaultFeedPoint");

            // Every Dante domain function uses the lowest PerConsole regular from
            // AssignerRegularityHelper.Min, not a literal 0.
            AddFunction(functionGroup, "DanteDomains.DdmNameOrIpAddress", AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole));
            AddFunction(functionGroup, "DanteDomains.DdmPort", AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole));
            AddFunction(functionGroup, "DanteDomains.DomainHandlerState", AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole));
            AddFunction(functionGroup, "DanteDomains.DomainHandlerStateDescription", AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole));
            AddFunction(functionGroup, "DanteDomains.UserName", AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole));
            AddFunction(functionGroup, "DanteDomains.UserPassword", AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole));
            AddFunction(functionGroup, "DanteDomains.AvailableDomains", AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole));
            AddFunction(functionGroup, "DanteDomains.SelectedDomain", AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole));
            AddFunction(functionGroup, "DanteDomains.CurrentDomain", AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole));
            AddFunction(functionGroup, "DanteDomains.AttemptReconnection", AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole));

            // Plain names with default regularity and location, one for each ExternalControl
            // control, in order.
            AddFunction(functionGroup, "OscDevicesIpSettings");
            AddFunction(functionGroup, "ConsoleOscIpAddress");
            AddFunction(functionGroup, "OscDeviceSelection");
            AddFunction(functionGroup, "OscDeviceRealParameters");
            AddFunction(functionGroup, "OscDeviceSwitchParameters");
            AddFunction(functionGroup, "OscDeviceIpAddress");
            AddFunction(functionGroup, "OscDeviceIncomingPort");
            AddFunction(functionGroup, "OscDeviceHostRxPort");
            AddFunction(functionGroup, "OscDeviceName");
            AddFunction(functionGroup, "OscParameterEcho");
            AddFunction(functionGroup, "OscDeviceEnabled");

            // Both FFT overlay functions are per console with regular 0, index 0 and location
            // Here.
            AddFunction(functionGroup, "FftOverlayEnable", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            AddFunction(functionGroup, "FftOverlayFollowSelectedOn", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

            AddFunction(functionGroup, "LockBusSendMasterInput");
        }

        // ReSharper disable once FunctionComplexityOverflow
        // ReSharper disable once TooLongMethod
        private void BuildSurfaceFunctionGroups()
        {
            // The function-side twin of SurfaceControls. Entries mix the group's own AddFunction
            // with the builder's AddFunction helper; the helper calls carry a regularity and
            // location where one is given.
            var statusControlGroup = new FunctionGroup("StatusFunctions", AssignerRegularity.PerConsole, 0, 0);
            // Combined Status pairs with CurrentStatusMessageDisplay. The two MasterSelectedPath
            // functions below pair with SelectedChannelType and SelectedChannelDisplay.
            statusControlGroup.AddFunction("Combined Status");
            AddFunction(statusControlGroup, "Selected Cue Text");
            AddFunction(statusControlGroup, "MasterSelectedPathShortFormatRegularity", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(statusControlGroup, "MasterSelectedPathLongFormatRegular", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(statusControlGroup, "SoloInPlaceEnable");
            AddFunction(statusControlGroup, "AudioServerClientsStatus");
            AddFunction(statusControlGroup, "NetworkIpSubnetClashStatus", functionLocation: AssignerFunctionLocation.Here);
            statusControlGroup.AddFunction("ImportExportFileBrowserFunction", AssignerRegularity.PerConsole, 0, 0);
            AddFunction(statusControlGroup, "CurrentShowfilePath");
            AddFunction(statusControlGroup, "PathNumberingScheme");
            AddFunction(statusControlGroup, "ShowfilesNavigator");
            AddFunction(statusControlGroup, "Setup Menu Presets Navigator");
            AddFunction(statusControlGroup, "System Drive Space");

            // Six path-link functions, matching the six PathLinkControls in order.
            var pathLinkControlGroup = new FunctionGroup("PathLinkFunctions", AssignerRegularity.PerConsole, 0, 0);

            pathLinkControlGroup.AddFunction("PathLink.Mode", AssignerRegularity.PerConsole, 0, 0);
            pathLinkControlGroup.AddFunction("PathLink.Select", AssignerRegularity.PerConsole, 0, 0);
            pathLinkControlGroup.AddFunction("PathLink.ChannelCopy", AssignerRegularity.PerConsole, 0, 0);
            pathLinkControlGroup.AddFunction("PathLink.BusFeedCopy", AssignerRegularity.PerConsole, 0, 0);
            pathLinkControlGroup.AddFunction("PathLink.SourcePath", AssignerRegularity.PerConsole, 0, 0);
            pathLinkControlGroup.AddFunction("PathLink.SuspendLink", AssignerRegularity.PerConsole, 0, 0);

            statusControlGroup.AddFunctionGroup(pathLinkControlGroup);

            var screenSelectionGroup = new FunctionGroup("ExternalScreenSelectionFunctions", AssignerRegularity.PerConsole, 0, 0);
            statusControlGroup.AddFunctionGroup(screenSelectionGroup);

            // SelectNone is added twice, so the two none-screen controls map to one function.
            screenSelectionGroup.AddFunction("SelectNone", AssignerRegularity.PerConsole, 0, 0);
            screenSelectionGroup.AddFunction("SelectNone", AssignerRegularity.PerConsole, 0, 0);
            screenSelectionGroup.AddFunction("SelectOverview", AssignerRegularity.PerConsole, 0, 0);
            screenSelectionGroup.AddFunction("SelectAutomation", AssignerRegularity.PerConsole, 0, 0);
            screenSelectionGroup.AddFunction("SelectEffects", AssignerRegularity.PerConsole, 0, 0);

            var cueTimeGroup = new FunctionGroup("StatusBarTimeCodeFunctions", AssignerRegularity.PerConsole, 0, 0);
            // Attached under the swap point StatusTimeSwapPoint rather than plainly. It holds
            // CurrentTimecode for the TimecodeDisplay slot.
            statusControlGroup.AddFunctionGroup(cueTimeGroup, "StatusTimeSwapPoint");
            AddFunction(cueTimeGroup, "CurrentTimecode");

            // A second one-function group, holding TimeOfDay, with the same single-slot shape as
            // StatusBarTimeCodeFunctions.
            AddFunction(new FunctionGroup("StatusBarTimeOfDayFunctions", AssignerRegularity.PerConsole, 0, 0), "TimeOfDay", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);

            AddFunction(statusControlGroup, "CombinedFollowChannel", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            // SpillEnabled is added with regular 0 and index 1, unlike the index-0 entries around
            // it.
            AddFunction(statusControlGroup, "SpillEnabled", AssignerRegularity.PerConsole, 0, 1, AssignerFunctionLocation.Here);

            AddFunction(statusControlGroup, "OverviewZoomModeFunction", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);

            // Five view selectors, then a paging function with its .Min and .Max companions for
            // each of five pagers: twenty entries in all, matching the OverviewRootButtons
            // controls.
            var overviewSubviewSelection = new FunctionGroup("OverviewRootButtons", AssignerRegularity.PerConsole, 0, 0);
            statusControlGroup.AddFunctionGroup(overviewSubviewSelection);

            AddFunction(overviewSubviewSelection, "SelectedOverviewViewNoPadding", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(overviewSubviewSelection, "SelectOverviewInputView", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(overviewSubviewSelection, "SelectOverviewOutputView", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(overviewSubviewSelection, "SelectOverviewTileView", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(overviewSubviewSelection, "SelectOverviewRemoteTileView", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);

            AddFunction(overviewSubviewSelection, "PagingOverviewNoPadding", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(overviewSubviewSelection, "PagingOverviewNoPadding.Min", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(overviewSubviewSelection, "PagingOverviewNoPadding.Max", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);

            AddFunction(overviewSubviewSelection, "PagingOverviewInputs", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(overviewSubviewSelection, "PagingOverviewInputs.Min", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(overviewSubviewSelection, "PagingOverviewInputs.Max", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);

            AddFunction(overviewSubviewSelection, "PagingOverviewOutputs", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(overviewSubviewSelection, "PagingOverviewOutputs.Min", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(overviewSubviewSelection, "PagingOverviewOutputs.Max", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);

            AddFunction(overviewSubviewSelection, "PagingOverviewTiles", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(overviewSubviewSelection, "PagingOverviewTiles.Min", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(overviewSubviewSelection, "PagingOverviewTiles.Max", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);

            AddFunction(overviewSubviewSelection, "PagingOverviewRemoteTiles", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(overviewSubviewSelection, "PagingOverviewRemoteTiles.Min", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(overviewSubviewSelection, "PagingOverviewRemoteTiles.Max", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);

            // Seven display-output functions, one for each OverviewZoomOutputTypeButtons control.
            var zoomOutputTypes = new FunctionGroup("OverviewZoomOutputTypeButtons", AssignerRegularity.PerConsole, 0, 0);
            statusControlGroup.AddFunctionGroup(zoomOutputTypes);

            AddFunction(zoomOutputTypes, "DisplayOutputAll", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(zoomOutputTypes, "DisplayOutputPerAux", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(zoomOutputTypes, "DisplayOutputPerMaster", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(zoomOutputTypes, "DisplayOutputPerStem", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(zoomOutputTypes, "DisplayOutputPerVca", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(zoomOutputTypes, "DisplayOutputPerMatrixChan", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);
            AddFunction(zoomOutputTypes, "DisplayOutputPerSoloChan", AssignerRegularity.PerConsole, functionLocation: AssignerFunctionLocation.Here);

            AddFunction(statusControlGroup, "ExpiredLicencesStatus");
        }

        private void BuildServiceConfigFunctionGroup()
        {
            // Uses the group's own AddFunction with names only, one for each tile-test control.
            var serviceConfigFuncGroup = new FunctionGroup("ServiceConfigFunctions", AssignerRegularity.PerConsole, 0, 0);
            serviceConfigFuncGroup.AddFunction("TileTestOff");
            serviceConfigFuncGroup.AddFunction("TileTestOn");
            serviceConfigFuncGroup.AddFunction("TileTestSoak");
            serviceConfigFuncGroup.AddFunction("TileTestMole");
        }

        private void BuildBusNavigationFunctionsGroup()
        {
            // The blank NavPanelFunctions group comes first. Then come six groups whose names
            // extend it with .Aux, .Stem, .Master, .Vca, .MuteGroup and .Fader. Each has seven
            // entries in panel order: display, lock, full pages, full path count, dry pages, dry
            // path count, upper-panel paging.
            var busNavGroup = new FunctionGroup("BusNavigationFunctions", AssignerRegularity.PerConsole, 0, 0);

            busNavGroup.AddBlankFunctionGroup("NavPanelFunctions");

            var aux = new FunctionGroup("NavPanelFunctions.Aux", AssignerRegularity.PerConsole, 0, 0);

            // The display function comes from CommonFunctionStore for the label Aux in red, and
            // the lock slot uses the shared disabled-lock function.
            aux.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Aux", LedColourType.Red));
            aux.AddFunction(GroupSharedFunctions.LockDisabledFunction.Id);
            // The BusPagesFunction itself is per console with regular 0 and index 0. It is given
            // PerAux, 8 and red, and only its Id is added. The dry variant below does the same
            // with PerDryAux.
            aux.AddFunction(new BusPagesFunction("BusPages.PerAux.8", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerAux, 8, LedColourType.Red).Id);
            aux.AddFunction(GroupSharedFunctions.GetMaxPathCountFunctionId(AssignerRegularity.PerAux));
            aux.AddFunction(new BusPagesFunction("BusPages.PerDryAux.8", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerDryAux, 8, LedColourType.Red).Id);
            aux.AddFunction(GroupSharedFunctions.GetMaxPathCountFunctionId(AssignerRegularity.PerDryAux));
            aux.AddFunction(GroupSharedFunctions.AuxUpperPanelPagingFunction.Id);

            var stem = new FunctionGroup("NavPanelFunctions.Stem", AssignerRegularity.PerConsole, 0, 0);

            stem.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Stem", LedColourType.Red));
            stem.AddFunction(GroupSharedFunctions.LockDisabledFunction.Id);
            // Same seven-entry layout for stems, using PerStem and PerDryStem.
            stem.AddFunction(new BusPagesFunction("BusPages.PerStem.8", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerStem, 8, LedColourType.Red).Id);
            stem.AddFunction(GroupSharedFunctions.GetMaxPathCountFunctionId(AssignerRegularity.PerStem));
            stem.AddFunction(new BusPagesFunction("BusPages.PerDryStem.8", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerDryStem, 8, LedColourType.Red).Id);
            stem.AddFunction(GroupSharedFunctions.GetMaxPathCountFunctionId(AssignerRegularity.PerDryStem));
            stem.AddFunction(GroupSharedFunctions.StemUpperPanelPagingFunction.Id);

            var master = new FunctionGroup("NavPanelFunctions.Master", AssignerRegularity.PerConsole, 0, 0);

            master.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Master", LedColourType.Red));
            master.AddFunction(GroupSharedFunctions.LockDisabledFunction.Id);
            // Master pages use PerMonitorSection for the full variant but PerDryMaster for the dry
            // variant, and the path counts follow the same two regularities.
            master.AddFunction(new BusPagesFunction("BusPages.PerMaster.8", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerMonitorSection, 8, LedColourType.Red).Id);
            master.AddFunction(GroupSharedFunctions.GetMaxPathCountFunctionId(AssignerRegularity.PerMonitorSection));
            master.AddFunction(new BusPagesFunction("BusPages.PerDryMaster.8", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerDryMaster, 8, LedColourType.Red).Id);
            master.AddFunction(GroupSharedFunctions.GetMaxPathCountFunctionId(AssignerRegularity.PerDryMaster));
            master.AddFunction(GroupSharedFunctions.MasterUpperPanelPagingFunction.Id);

            var vca = new FunctionGroup("NavPanelFunctions.Vca", AssignerRegularity.PerConsole, 0, 0);

            vca.AddFunction(CommonFunctionStore.GetDisplayFunctionId("VCA", LedColourType.Red));
            vca.AddFunction(GroupSharedFunctions.LockDisabledFunction.Id);
            vca.AddFunction(new BusPagesFunction("BusPages.PerVca.8", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerVca, 8, LedColourType.Red).Id);
            vca.AddFunction(GroupSharedFunctions.GetMaxPathCountFunctionId(AssignerRegularity.PerVca));
            // VCA has no dry variant, so the dry page slot gets NoFunctionId and the dry count
            // slot gets the shared Zero function. If helper functions have not been built yet,
            // m_zeroFunctionId is still unassigned here.
            vca.AddFunction(NoFunctionId);
            vca.AddFunction(m_zeroFunctionId);
            vca.AddFunction(GroupSharedFunctions.VcaUpperPanelPagingFunction.Id);

            var mute = new FunctionGroup("NavPanelFunctions.MuteGroup", AssignerRegularity.PerConsole, 0, 0);

            mute.AddFunction(CommonFunctionStore.GetDisplayFunctionId("MG", LedColourType.Red));
            mute.AddFunction(GroupSharedFunctions.LockDisabledFunction.Id);
            // Mute groups have no page or count functions. The page slots and the paging slot hold
            // NoFunctionId, and the count slots hold Zero, so the group still has seven entries.
            mute.AddFunction(NoFunctionId);
            mute.AddFunction(m_zeroFunctionId);
            mute.AddFunction(NoFunctionId);
            mute.AddFunction(m_zeroFunctionId);
            mute.AddFunction(NoFunctionId);

            var fader = new FunctionGroup("NavPanelFunctions.Fader", AssignerRegularity.PerConsole, 0, 0);

            // The fader group follows the same placeholder layout as the mute group.
            fader.AddFunction(CommonFunctionStore.GetDisplayFunctionId("Fader", LedColourType.Red));
            fader.AddFunction(GroupSharedFunctions.LockDisabledFunction.Id);
            fader.AddFunction(NoFunctionId);
            fader.AddFunction(m_zeroFunctionId);
            fader.AddFunction(NoFunctionId);
            fader.AddFunction(m_zeroFunctionId);
            fader.AddFunction(NoFunctionId);
        }

        // ReSharper disable once FunctionComplexityOverflow
        private void BuildSoftKeySelectionFunctionGroups()
        {
            // Ten menu soft-key labels. Loop values 1 to 9 pass through unchanged, and i equal to
            // 10 passes 11, so the tenth key uses label 11 and label 10 is skipped.
            var setupMenuSoftKeyGroup = new SoftKeyFunctionGroup("MenuKeyPadSoftKeySelectionFunctions", AssignerRegularity.PerConsole, 0, 0);

            for (int i = 1; i <= 10; ++i)
            {
                setupMenuSoftKeyGroup.AddSoftKeyLabelFunction(i == 10 ? 11 : i);
            }

            // Registers the filled group with the shared manager under the Menu soft-key id.
            SoftKeyFunctionGroupManager.TheInstance.AddSoftKeyFunctionGroups(SoftKeyGroupId.Menu, setupMenuSoftKeyGroup);

            var masterUserKeyFunctionGroup = new SoftKeyFunctionGroup("masterUserKeySelectionFunctions", AssignerRegularity.PerConsole, 0, 0);

            // Builds ten per-switch groups. Each takes its switch number as index, is attached to
            // the parent under a swap point named UserSwitch1 to UserSwitch10, gets one label with
            // the same number, and is registered with the manager under MuteUser.
            for (int switchCount = 1; switchCount <= 10; ++switchCount)
            {
                var individualMasterUserKeyGroup = new SoftKeyFunctionGroup("SwitchFunctionGroup", AssignerRegularity.PerConsole, 0, switchCount);
                masterUserKeyFunctionGroup.AddFunctionGroup(individualMasterUserKeyGroup, "UserSwitch" + switchCount);
                individualMasterUserKeyGroup.AddSoftKeyLabelFunction(switchCount);
                SoftKeyFunctionGroupManager.TheInstance.AddSoftKeyFunctionGroups(SoftKeyGroupId.MuteUser, individualMasterUserKeyGroup);
            }

            var channelViewUserKeyFunctionGroup = new SoftKeyFunctionGroup("ChannelViewUserKeySoftKeySelectionFunctions", AssignerRegularity.PerConsole, 0, 0);

            // Labels 1 to 16 in order, one for each channel-view user key control, registered
            // under ChannelViewUserKeys.
            for (int i = 1; i <= 16; ++i)
            {
                channelViewUserKeyFunctionGroup.AddSoftKeyLabelFunction(i);
            }

            SoftKeyFunctionGroupManager.TheInstance.AddSoftKeyFunctionGroups(SoftKeyGroupId.ChannelViewUserKeys, channelViewUserKeyFunctionGroup);
        }

        private void BuildSelectChannelViewSectionIntoBayFunctionGroups()
        {
            // The function twin of the bay-section controls. A blank group named Section goes
            // under the shared id, and one stub group is built for each listed section.
            var swapFnGrp = new FunctionGroup(SelectChannelViewSectionIntoBayFnGrpId);
            swapFnGrp.AddBlankFunctionGroup(SelectSectionIntoBaySwapPoint);

            // Fifteen section names. Adding a name here adds both a stub group and its Bay.Select
            // function.
            foreach (var sect in new[]
            {
                // main processing
                "EQ", "AllPassDelay", "Panner", "Dynamics",
                // stage box
                "Input",
                // right section
                "InsertA", "InsertB", "Fader",
                // buttons
                "Aux", "Stem", "Master", "VCA", "MG",
                // LCD
                "Config", "ExternalControl",
            })
            {
                // For EQ this builds the group SelectBaySection.EQ, with regularity, regular and
                // index copied from the stub id, holding the function Bay.SelectEQ.
                var sectionStub = new FunctionGroup($"{SelectBaySectionStubFnGrpId.Name}{sect}",
                    SelectBaySectionStubFnGrpId.Regularity,
                    SelectBaySectionStubFnGrpId.Regular,
                    SelectBaySectionStubFnGrpId.Index);

                sectionStub.AddFunction($"Bay.Select{sect}", AssignerRegularity.PerConsole, 0, 0);
            }
        }

        private void BuildPresetsBrowserFunctionGroup()
        {
            // Each AddFunction result is passed back in as the group, so the innermost call runs
            // first. This adds the Effects Page, Chan Insert Effects and Chan Details presets
            // navigators in that order, three entries for the three browser controls. The result
            // is then nested in the preset navigator group.
            var presetNavigatorFunctions = new FunctionGroup(PresetNavigatorFunctionGroupId);
            presetNavigatorFunctions.AddFunctionGroup(
                AddFunction(
                    AddFunction(
                        AddFunction(new FunctionGroup("PresetBrowserFunctions", AssignerRegularity.PerConsole, 0, 0), "Effects Page Presets Navigator"),
                        "Chan Insert Effects Presets Navigator"),
                    "Chan Details Presets Navigator"));
        }

        private void BuildSelectedMenuPagesFunctionGroup()
        {
            // One function, matching the IsEffectsPageOpen control.
            var selectedMenuPages = new FunctionGroup(SelectedMenuPagesFunctionGroupId);
            selectedMenuPages.AddFunction("ScreenPageRootItem.Effects");
        }

        private void BuildMiscHelperFunctions()
        {
            // The only assignment of m_zeroFunctionId: a per-console function id named Zero, used
            // as filler in the bus-navigation groups.
            m_zeroFunctionId = new FunctionId("Zero", AssignerRegularity.PerConsole);
        }

        /// <summary>
        /// Set by BuildMiscHelperFunctions and read by BuildBusNavigationFunctionsGroup; it stays
        /// unassigned until helper functions are built.
        /// </summary>
        private FunctionId m_zeroFunctionId;


        private void BuildSetupHelperFunctions()
        {
            // Both helpers wrap the same ChanTileLcdShowType enum function, per console with
            // regular 0 and index 0. This one exposes PathLabelLcd.ShowInfo as
            // LcdShowTypeInfoSwitch, maps that value to LedValueEventArgs.On, and allows switching
            // on and off.
            new EnumToSwitch<PathLabelLcd>(
                    "ChanTileLcdShowType", AssignerRegularity.PerConsole, 0, 0, switchFunctionName: "LcdShowTypeInfoSwitch", switchFunctionLegends: new[] { "Info", "Show Info" },
                    enumValues: new List<PathLabelLcd>
                            {
                                PathLabelLcd.ShowInfo
                            }, switchLedValues: new Dictionary<PathLabelLcd, LedValueEventArgs>
                                    {
                                        { PathLabelLcd.ShowInfo, LedValueEventArgs.On }
                                    },
                    allowSwitchOnOff: true);

            // The solo counterpart: ShowSolo maps to LcdShowTypeSoloSwitch with the legends Solo
            // and Show Solo and an On LED value. This is the name BuildSetupFunctionGroups adds
            // after the info switch.
            new EnumToSwitch<PathLabelLcd>(
                    "ChanTileLcdShowType", AssignerRegularity.PerConsole, 0, 0, switchFunctionName: "LcdShowTypeSoloSwitch", switchFunctionLegends: new[] { "Solo", "Show Solo" },
                    enumValues: new List<PathLabelLcd>
                            {
                                PathLabelLcd.ShowSolo
                            }, switchLedValues: new Dictionary<PathLabelLcd, LedValueEventArgs>
                                    {
                                        { PathLabelLcd.ShowSolo, LedValueEventArgs.On }
                                    },
                    allowSwitchOnOff: true);
        }
    }
}
