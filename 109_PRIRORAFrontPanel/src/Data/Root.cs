/*
 * Builds the front panel's top-level view model: it creates the child view models for strips,
 * setup, routing, automation, showfiles, status displays and overview screen controls, and
 * registers them as children. It then wires their events together. During Load it opens a
 * per-console assigner scope, loads the scoped children and binds each control to a named assigner
 * control. At run time it reacts to LED and integer control changes to pick the active overview
 * view set, rebuild or update paging through OverviewNavigation, and track the strip count per
 * page and the selected output legend. It also shortens the selected cue name to fit one or two
 * display lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.FrontPanel.Data.EventManagement;
using PRIRORA.FrontPanel.Data.TalkbackGroups;
using PRIRORA.FrontPanel.Data.Automation;
using PRIRORA.Matrix.ViewModels.Live;
using PRIRORA.NetworkTypes;
using PRIRORA.FrontPanel.ScreenPage;
using PRIRORA.FrontPanel.Shared.ViewModel;
using PRIRORA.Routing.ViewModels;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.SetupMenu.ViewModels.Live.FunctionPanel;
using PRIRORA.UI.FFTOverlay;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Clock;
using PRIRORA.ViewModel.Connectivity;
using PRIRORA.ViewModel.SignalSwitcher;
using PRIRORA.ViewModel.StatusMessage;
using PRIRORA.ViewModel.StatusBar;
using static PRIRORA.GUIUtils.OverviewGuiUtils;
using PRIRORA.MelleNor.ViewModels.Live;
using PRIRORA.ViewModel.SoloMeters;
using PRIRORA.FrontPanel.Data.LayerManager;

namespace PRIRORA.FrontPanel.Data
{
	public class Root : ContainerViewModel
	{
		public ChannelStripsViewModel Strips { get; }
		public SignalSwitchersViewModel SignalSwitchers { get; }
		public FunctionPanelLegendViewModel FunctionPanelLegendViewModel { get; }
		public FftOverlayGlobalSettingsViewModel FftOverlayGlobalSettings { get; }
		public VcaControlGlobalSettingsViewModel VcaControlGlobalSettings { get; }
		/// <summary>
		/// Holds eight rehearse-mode status LEDs, filled in the constructor; during Load, list
		/// index 0 to 7 binds to the control names "Group1RehearseModeDisplay" to
		/// "Group8RehearseModeDisplay".
		/// </summary>
		public List<LedAssignerControlViewModel> GroupRehearseModeStatusList { get; }
		public ConnectivityStatusViewModel ConnectivityStatus { get; }
		/// <summary>
		/// Combines two connection statuses: the console's own and the tablet controller list's. It
		/// is built after the child array so that both sources exist.
		/// </summary>
		public CombinedConnectionStatusViewModel CombinedConnectivityStatus { get; }
		public SoloMetersViewModel SoloMetersViewModel { get; }
		public LedAssignerControlViewModel NetworkConfigErrorStatus { get; }
		public AutomationViewModel Automation { get; }
		public MelleNorViewModel MelleNor { get; }
		public SystemSetup SystemSetup { get; }
		public IoSetupViewModel IOSetup { get; }
		public LiveConsoleConfigViewModel ConsoleConfigurationViewModel { get; }
		public MatrixPanelVm MatrixPanelVm { get; }
		public LayerManagerViewModel LayerManagerViewModel { get; }
		public LiveShowfileManagerViewModel Showfiles { get; }
		public PresetsFileManagerViewModel Presets { get; }
		public RecallableRoutingViewModel PatchRouting { get; }
		public ClockSetupViewModel ClockSetupViewModel { get; }
		public TalkbackGroupsViewModel TalkbackGroups { get; }
		public EventManagerViewModel EventManager { get; }
		public Bay Bay { get; }
		public ScreenPageMenuViewModel ScreenPageMenu { get; }
		public LedSwitchAssignerControlViewModel FollowChannelButton { get; }
		public LedSwitchAssignerControlViewModel SelectNoneScreen { get; }
		public LedSwitchAssignerControlViewModel ZoomModeButton { get; }
		public LedSwitchAssignerControlViewModel OverviewViewNoPadding { get; }
		public LedSwitchAssignerControlViewModel InputView { get; }
		public LedSwitchAssignerControlViewModel OutputView { get; }
		public LedSwitchAssignerControlViewModel TileView { get; }
		public LedSwitchAssignerControlViewModel RemoteTileView { get; }
		public LedSwitchAssignerControlViewModel OutputAll { get; }
		public LedSwitchAssignerControlViewModel OutputPerAux { get; }
		public LedSwitchAssignerControlViewModel OutputPerMaster { get; }
		public LedSwitchAssignerControlViewModel OutputPerStem { get; }
		public LedSwitchAssignerControlViewModel OutputPerVca { get; }
		public LedSwitchAssignerControlViewModel OutputPerMatrixChan { get; }
		public LedSwitchAssignerControlViewModel OutputPerSoloChan { get; }
		public LedAssignerControlViewModel NoneScreenSelection { get; }
		public LedAssignerControlViewModel OverviewScreenSelection { get; }
		public LedAssignerControlViewModel AutomationScreenSelection { get; }
		public LedAssignerControlViewModel EffectsScreenSelection { get; }
		public StatusBarViewModel CurrentStatusMessageDisplay { get; }
		public ShowfileStatusViewModel ShowfileStatus { get; }
		public LabelDisplayViewModel SelectedCueText { get; }
		public UriStringViewModel ShowfileName { get; }
		public LabelDisplayViewModel TimecodeDisplay { get; }
		public LabelDisplayViewModel SelectedChannelType { get; }
		public LabelDisplayViewModel SelectedChannelDisplay { get; }
        public LedAssignerControlViewModel ExpiredLicencesStatus { get; }

        /// <summary>
        /// Each view has a triplet of current page, minimum and maximum controls. A change to the
        /// minimum or maximum rebuilds that view's paging set, while a change to the current page
        /// only refreshes the active page value.
        /// </summary>
        public IntAssignerControlViewModel OverviewNoPaddingPaging { get; }
        public IntAssignerControlViewModel OverviewNoPaddingPagingMin { get; }
        public IntAssignerControlViewModel OverviewNoPaddingPagingMax { get; }

        public IntAssignerControlViewModel InputPaging { get; }
        public IntAssignerControlViewModel InputPagingMin { get; }
        public IntAssignerControlViewModel InputPagingMax { get; }

        public IntAssignerControlViewModel OutputPaging { get; }
        public IntAssignerControlViewModel OutputPagingMin { get; }
        public IntAssignerControlViewModel OutputPagingMax { get; }

        public IntAssignerControlViewModel TilePaging { get; }
        public IntAssignerControlViewModel TilePagingMin { get; }
        public IntAssignerControlViewModel TilePagingMax { get; }

        public IntAssignerControlViewModel RemoteTilePaging { get; }
        public IntAssignerControlViewModel RemoteTilePagingMin { get; }
        public IntAssignerControlViewModel RemoteTilePagingMax { get; }

        /// <summary>
        /// Not added as a child view model. It is constructed in the constructor before any handler
        /// that uses it is subscribed.
        /// </summary>
        public OverviewNavigationViewModel OverviewNavigation { get; private set; }

        /// <summary>
        /// Page size passed to input and output paging. It starts at 240, the value the zoom
        /// handler gives when zoom is off (20 × 12). With zoom on it becomes 48 (4 × 12).
        /// </summary>
        private int m_stripsPerPage;
        /// <summary>
        /// Multiplier that turns a bank count into a strip count in the zoom handler.
        /// </summary>
        private const int StripsPerBank = 12;

        /// <summary>
        /// Set only when an output-type button turns on, so turning a button off leaves the last
        /// legend in place.
        /// </summary>
        public string SelectedOutputTypeLegend { get; private set; }

        public Root()
		{
			// Matches the zoom-off result of ZoomModeButton_BoolLedStateChanged, so paging is
			// consistent before the zoom button ever changes.
			m_stripsPerPage = 240;

            // Bay must be created before Strips because the strips view model takes
            // Bay.BaySectionSelector. The two singleton instances are registered as children here
            // but are not stored in properties of this class.
            AddChildren(new UIFramework.ViewModel[]
			{
				Bay = new Bay(),
				Strips = new ChannelStripsViewModel(Bay.BaySectionSelector),
                FollowChannelButton = new LedSwitchAssignerControlViewModel(),
                SoloMetersViewModel = new SoloMetersViewModel(),
			    ConnectivityStatus = new ConnectivityStatusViewModel(),
				NetworkConfigErrorStatus = new LedAssignerControlViewModel(),
				SystemSetup = new SystemSetup(),
				IOSetup = new IoSetupViewModel(),
				ConsoleConfigurationViewModel = new LiveConsoleConfigViewModel(),
				MatrixPanelVm = new MatrixPanelVm(),
				LayerManagerViewModel = new LayerManagerViewModel(), 
                ClockSetupViewModel = new ClockSetupViewModel(), 
                ScreenPageMenu = new ScreenPageMenuViewModel(), 
                Automation = new AutomationViewModel(),
                ConnectivitySettingsViewModel.Instance,
                MelleNor = new MelleNorViewModel(),
                Showfiles = new LiveShowfileManagerViewModel(),
                Presets = new PresetsFileManagerViewModel(),
                PatchRouting = new RecallableRoutingViewModel(),
                SystemDriveSpaceViewModel.Instance,
                SelectNoneScreen = new LedSwitchAssignerControlViewModel(),
                NoneScreenSelection = new LedAssignerControlViewModel(),
                OverviewScreenSelection = new LedAssignerControlViewModel(),
                AutomationScreenSelection = new LedAssignerControlViewModel(),
                EffectsScreenSelection = new LedAssignerControlViewModel(),
                FunctionPanelLegendViewModel = new FunctionPanelLegendViewModel(),
                CurrentStatusMessageDisplay = new StatusBarViewModel(),
                ShowfileStatus = new ShowfileStatusViewModel(),
                SelectedCueText = new LabelDisplayViewModel(),
                ShowfileName = new UriStringViewModel(""),
                TimecodeDisplay = new LabelDisplayViewModel(),
                SelectedChannelType = new LabelDisplayViewModel(),
                SelectedChannelDisplay = new LabelDisplayViewModel(),
                TalkbackGroups = new TalkbackGroupsViewModel(),
                SignalSwitchers = new SignalSwitchersViewModel(),
                EventManager = new EventManagerViewModel(),
                FftOverlayGlobalSettings = new FftOverlayGlobalSettingsViewModel(),
                VcaControlGlobalSettings = new VcaControlGlobalSettingsViewModel(),
                ZoomModeButton = new LedSwitchAssignerControlViewModel(), 
                OverviewViewNoPadding = new LedSwitchAssignerControlViewModel(),
                InputView = new LedSwitchAssignerControlViewModel(),
                OutputView = new LedSwitchAssignerControlViewModel(),
                TileView = new LedSwitchAssignerControlViewModel(),
                RemoteTileView = new LedSwitchAssignerControlViewModel(), 
                OutputAll = new LedSwitchAssignerControlViewModel(),
                OutputPerAux = new LedSwitchAssignerControlViewModel(),
                OutputPerMaster = new LedSwitchAssignerControlViewModel(),
                OutputPerStem = new LedSwitchAssignerControlViewModel(),
                OutputPerVca = new LedSwitchAssignerControlViewModel(),
                OutputPerMatrixChan = new LedSwitchAssignerControlViewModel(),
                OutputPerSoloChan = new LedSwitchAssignerControlViewModel(),
                ExpiredLicencesStatus = new LedAssignerControlViewModel(),

                OverviewNoPaddingPaging = new IntAssignerControlViewModel(0),
                OverviewNoPaddingPagingMin = new IntAssignerControlViewModel(0),
                OverviewNoPaddingPagingMax = new IntAssignerControlViewModel(0),

                InputPaging = new IntAssignerControlViewModel(0),
                InputPagingMin = new IntAssignerControlViewModel(0),
                InputPagingMax = new IntAssignerControlViewModel(0),

                OutputPaging = new IntAssignerControlViewModel(0),
                OutputPagingMin = new IntAssignerControlViewModel(0),
                OutputPagingMax = new IntAssignerControlViewModel(0),

                TilePaging = new IntAssignerControlViewModel(0),
                TilePagingMin = new IntAssignerControlViewModel(0),
                TilePagingMax = new IntAssignerControlViewModel(0),

                RemoteTilePaging = new IntAssignerControlViewModel(0),
                RemoteTilePagingMin = new IntAssignerControlViewModel(0),
                RemoteTilePagingMax = new IntAssignerControlViewModel(0)
			});


			// The range value is not used; the lambda only adds one new LED per iteration, giving
			// eight, which are then registered as children in a second AddChildren call.
			GroupRehearseModeStatusList = new List<LedAssignerControlViewModel>();
            Enumerable.Range(1, 8).ForEach((group) =>
			{ 
				GroupRehearseModeStatusList.Add(new LedAssignerControlViewModel());
			});
			AddChildren(GroupRehearseModeStatusList);

			// SystemSetup.Connectivity must already be constructed here, which is why this follows
			// the child array.
			CombinedConnectivityStatus = new CombinedConnectionStatusViewModel(new ClientConnectionStatusViewModel[] 
			{
				ConnectivityStatus.CurrentConnectionStatus,
                SystemSetup.Connectivity.TabletConnections.TabletControllerListVm.CurrentConnectionStatus
			});
            
			// One drive space change fans out to the presets, patch routing and showfile managers,
			// all of which were created in the child array above.
			SystemDriveSpaceViewModel.Instance.DriveSpacedChanged += Presets.OnDriveSpaceChanged;
			SystemDriveSpaceViewModel.Instance.DriveSpacedChanged += PatchRouting.DriveSpaceChanged;
			SystemDriveSpaceViewModel.Instance.DriveSpacedChanged += Showfiles.OnDriveSpaceChanged;

			// The handler removes itself on first call, so the initial assignments run at most
			// once per subscription.
			App.MakeInitialAssignments += MakeInitialAssignmentsEventHandler;

			// Either a preview mode toggle or a new cue text raises a property change for
			// SelectedCueShortName. That property depends on both values and has no backing field.
			Automation.PreviewModeEnabled.BoolValueChanged += UpdateSelectedCueNameHandler;
			SelectedCueText.ValueChanged += UpdateSelectedCueNameHandler;

            // Must exist before the view and paging handlers below are subscribed, since every one
            // of them calls into it.
            OverviewNavigation = new OverviewNavigationViewModel(8);

            // All five view buttons share one handler, which re-derives the active view set from
            // all their LED states rather than from the sender.
            OverviewViewNoPadding.BoolLedStateChanged += View_OnBoolStateChanged;
            InputView.BoolLedStateChanged += View_OnBoolStateChanged;
            OutputView.BoolLedStateChanged += View_OnBoolStateChanged;
            TileView.BoolLedStateChanged += View_OnBoolStateChanged;
            RemoteTileView.BoolLedStateChanged += View_OnBoolStateChanged;

            // Zoom changes only update m_stripsPerPage; the new page size is used the next time an
            // input or output minimum or maximum changes and rebuilds its paging set.
            ZoomModeButton.BoolLedStateChanged += ZoomModeButton_BoolLedStateChanged;

            // Minimum and maximum changes rebuild the paging set for their view; the current page
            // controls are wired separately below.
            OverviewNoPaddingPagingMin.IntValueChanged += OverviewNoPaddingPaging_IntValueChanged;
            OverviewNoPaddingPagingMax.IntValueChanged += OverviewNoPaddingPaging_IntValueChanged;

            InputPagingMin.IntValueChanged += InputPaging_IntValueChanged;
            InputPagingMax.IntValueChanged += InputPaging_IntValueChanged;

            OutputPagingMin.IntValueChanged += OutputPaging_IntValueChanged;
            OutputPagingMax.IntValueChanged += OutputPaging_IntValueChanged;

            TilePagingMin.IntValueChanged += TilePaging_IntValueChanged;
            TilePagingMax.IntValueChanged += TilePaging_IntValueChanged;

            RemoteTilePagingMin.IntValueChanged += RemoteTilePaging_IntValueChanged;
            RemoteTilePagingMax.IntValueChanged += RemoteTilePaging_IntValueChanged;

            OverviewNoPaddingPaging.IntValueChanged += Paging_OnIntValueChanged;
            InputPaging.IntValueChanged += Paging_OnIntValueChanged;
            OutputPaging.IntValueChanged += Paging_OnIntValueChanged;
            TilePaging.IntValueChanged += Paging_OnIntValueChanged;
            RemoteTilePaging.IntValueChanged += Paging_OnIntValueChanged;

            // All seven output-type buttons share one handler that reads the legend from whichever
            // button raised the event.
            OutputAll.BoolLedStateChanged += ZoomOutputsSelectionChanged;
            OutputPerAux.BoolLedStateChanged += ZoomOutputsSelectionChanged;
            OutputPerMaster.BoolLedStateChanged += ZoomOutputsSelectionChanged;
            OutputPerStem.BoolLedStateChanged += ZoomOutputsSelectionChanged;
            OutputPerVca.BoolLedStateChanged += ZoomOutputsSelectionChanged;
            OutputPerMatrixChan.BoolLedStateChanged += ZoomOutputsSelectionChanged;
            OutputPerSoloChan.BoolLedStateChanged += ZoomOutputsSelectionChanged;
        }

        /// <summary>
        /// Worked numbers: zoom on gives 4 × 12 = 48 strips per page, zoom off gives 20 × 12 = 240.
        /// </summary>
        private void ZoomModeButton_BoolLedStateChanged(object sender, EventArgs e)
        {
		    m_stripsPerPage = (ZoomModeButton.BoolLedState ? 4 : 20) * StripsPerBank;
        }

        /// <summary>
        /// Raises the change for the computed name rather than storing a new value; the getter
        /// recomputes from the current preview state and cue text.
        /// </summary>
        private void UpdateSelectedCueNameHandler(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(SelectedCueShortName));
		}

		/// <summary>
		/// Computes the shortened cue name on every read. If the text fits the limit for the
		/// current mode, it is returned as is; otherwise a character count is chosen and the ending
		/// is appended after StringHelperFunctions.Truncate.
		/// </summary>
		public string SelectedCueShortName
		{
			get
			{
				const int singleLineEllipsesCharCount = 3;
				const int singleLineMaxChars = 51;
				// Evaluates to 48, leaving room for the extra " -" that follows the ellipses in
				// the hyphen case.
				const int singleLineMaxCharsEndingHyphen = 51 - singleLineEllipsesCharCount;
				const int twoLineMaxChars = 43;
				// Evaluates to 39, built from 42 rather than twoLineMaxChars (43).
				const int twoLineMaxCharsEndingHyphen = 42 - singleLineEllipsesCharCount;
				const string ellipses = "...";
				// Zero means no truncation, and the final return uses that to pass the text
				// through unchanged.
				int charCountToDisplay = 0;
				string endingToDisplay = ellipses;
				if (Automation.PreviewModeEnabled.BoolValue)
				{
					// Preview mode allows two lines, so the limit is 43 characters. For example, a
					// 50-character text not ending in a hyphen gets a count of 38 plus "...".
					if (SelectedCueText.Value.Length > twoLineMaxChars)
					{
						// A text ending in a hyphen keeps a visible hyphen after the ellipses. For
						// example, a 50-character text ending in "-" gets a count of 39 followed
						// by "... -".
						if (SelectedCueText.Value.EndsWith("-"))
						{
							charCountToDisplay = twoLineMaxCharsEndingHyphen;
							endingToDisplay = ellipses + " -"; //leave a space for the modest hyphen
						}
						else
						{
							// Evaluates to 43 − 3 − 2 = 38.
							charCountToDisplay = twoLineMaxChars - singleLineEllipsesCharCount - 2;
						}
					}
				}
				else
				{
					// we are not in two line preview mode but we need to make sure it shows on a single line
					if (SelectedCueText.Value.Length > singleLineMaxChars)
					{
						// Outside preview mode the limit is 51. A 60-character text ending in "-"
						// gets a count of 48 followed by "... -".
						if (SelectedCueText.Value.EndsWith("-"))
						{
							charCountToDisplay = singleLineMaxCharsEndingHyphen;
							endingToDisplay = ellipses + " -"; //leave a space for the modest hyphen
						}
						else
						{
							// Evaluates to 51 − 3 − 1 = 47. A 60-character text without a trailing
							// hyphen becomes the truncated text plus "...".
							charCountToDisplay = singleLineMaxChars - singleLineEllipsesCharCount - 1;
						}
					}
				}

				// Texts at or under the limit never change charCountToDisplay from zero, so they
				// are returned without an ending.
				return charCountToDisplay > 0
					? StringHelperFunctions.Truncate(SelectedCueText.Value, charCountToDisplay) + endingToDisplay
					: SelectedCueText.Value;
			}
		}

		/// <summary>
		/// Runs the base load first, then does all scoped work inside one per-console assigner
		/// scope that is disposed when the using block ends.
		/// </summary>
		public override void Load() 
		{
			base.Load();
			// The scope's Regular value is the minimum for AssignerRegularity.PerConsole, taken
			// from AssignerRegularityHelper.
			using (var surfaceScope = new AssignerScope() { Regularity = AssignerRegularity.PerConsole, Regular = AssignerRegularityHelper.Min(AssignerRegularity.PerConsole) })
			{
				// Scoped children are loaded before this class builds its own assigner controls in
				// the same scope.
				LoadAllScopedChildren(surfaceScope);
				
				// Each entry binds a control to an assigner control name. Several names differ
				// from the property names, so a rename must change the string here, not the
				// property.
				surfaceScope.BuildAssignerControls(
					new Dictionary<IBuildsAssignerControl, string>
					{
						{ FollowChannelButton, "FollowChannelButton" },
						
						{ ConnectivityStatus, "ConnectivityStatus" },
						{ NetworkConfigErrorStatus, "NetworkConfigurationErrorStatus" },

						{ Showfiles, "ShowfilesSetupControl" },
						{ Presets, "PresetsSetupControl" },
						{ SystemDriveSpaceViewModel.Instance, "DrivespaceControl" },
						// Screen Selection
						{ SelectNoneScreen, "SelectNoneScreen" },
                        { NoneScreenSelection, "NoneScreenSelection" },
						{ OverviewScreenSelection, "OverviewScreenSelection" },
						{ AutomationScreenSelection, "AutomationScreenSelection" },
						{ EffectsScreenSelection, "EffectsScreenSelection" },

						{ CurrentStatusMessageDisplay, "CurrentStatusMessageDisplay" },

						{ ShowfileStatus, "ShowfileStatus" },
						{ SelectedCueText, "SelectedCueText" },
						{ ShowfileName, "ShowfileName"},
                        { TimecodeDisplay, "TimecodeDisplay"},
						{ SelectedChannelType, "SelectedChannelType" },
						{ SelectedChannelDisplay, "SelectedChannelDisplay" },

						{ ZoomModeButton,   "ZoomModeFunctionControl" },
                        { OverviewViewNoPadding,   "OverviewViewNoPaddingSelectedControl" },
                        { InputView,   "SelectOverviewInputViewControl" },
                        { OutputView,   "SelectOverviewOutputViewControl" },
                        { TileView,   "SelectOverviewTileViewControl" },
                        { RemoteTileView,   "SelectOverviewRemoteTileViewControl" },

                        { OverviewNoPaddingPaging,   "OverviewNoPaddingPaging" },
                        { OverviewNoPaddingPagingMin,   "OverviewNoPaddingPagingMin" },
                        { OverviewNoPaddingPagingMax,   "OverviewNoPaddingPagingMax" },

                        { InputPaging,   "InputPaging" },
                        { InputPagingMin,   "InputPagingMin" },
                        { InputPagingMax,   "InputPagingMax" },

                        { OutputPaging,   "OutputPaging" },
                        { OutputPagingMin,   "OutputPagingMin" },
                        { OutputPagingMax,   "OutputPagingMax" },

                        { TilePaging,   "TilePaging" },
                        { TilePagingMin,   "TilePagingMin" },
                        { TilePagingMax,   "TilePagingMax" },

                        { RemoteTilePaging,   "RemoteTilePaging" },
                        { RemoteTilePagingMin,   "RemoteTilePagingMin" },
                        { RemoteTilePagingMax,   "RemoteTilePagingMax" },
                        { OutputAll,   "DisplayOutputAll" },
                        { OutputPerAux,   "DisplayOutputPerAux" },
                        { OutputPerMaster,   "DisplayOutputPerMaster" },
                        { OutputPerStem,   "DisplayOutputPerStem" },
                        { OutputPerVca,   "DisplayOutputPerVca" },
                        { OutputPerMatrixChan,   "DisplayOutputPerMatrixChan" },
                        { OutputPerSoloChan,   "DisplayOutputPerSoloChan" },
                        
                        { ExpiredLicencesStatus, "ExpiredLicencesStatus" },
				});

				// ForEach with an index gives zero-based positions, hence the + 1 to produce
				// Group1 to Group8.
				GroupRehearseModeStatusList.ForEach((groupObj, groupIdx) => groupObj.BuildAssignerControl(surfaceScope, $"Group{groupIdx + 1}RehearseModeDisplay"));
			}
		}
	    /// <summary>
	    /// Unsubscribes before doing the work, so a later raise of App.MakeInitialAssignments does
	    /// not run the assignments again.
	    /// </summary>
	    private void MakeInitialAssignmentsEventHandler(object sender, EventArgs eventArgs)
	    {
	        App.MakeInitialAssignments -= MakeInitialAssignmentsEventHandler;

            // The bay assignments run before the console configuration assignments.
            Bay.HandleMakeInitialAssignments();
            ConsoleConfigurationViewModel.ConsoleConfig.MakeInitialAssignments();
	    }
        /// <summary>
        /// Checks the buttons in a fixed priority: no-padding overview, inputs, outputs, tiles,
        /// then remote tiles. The first lit one wins. If none is lit, the active view set is left
        /// unchanged.
        /// </summary>
        private void View_OnBoolStateChanged(object sender, EventArgs eventArgs)
        {
            
            if (OverviewViewNoPadding.BoolLedState)
            {
                OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.OverviewNoPadding);
            }
            else if (InputView.BoolLedState)
            {
                OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.Inputs);
            }
            else if (OutputView.BoolLedState)
            {
                OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.Outputs);
            }
            else if (TileView.BoolLedState)
            {
                OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.Tiles);
            }
            else if (RemoteTileView.BoolLedState)
            {
                OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.RemoteTiles);
            }
        }

        /// <summary>
        /// Uses the page format with no strip count, so zoom does not affect this view's paging.
        /// </summary>
        private void OverviewNoPaddingPaging_IntValueChanged(object sender, EventArgs e)
        {
            OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.OverviewNoPadding, OverviewNoPaddingPaging, OverviewNoPaddingPagingMin, OverviewNoPaddingPagingMax, OverviewScreenPageFormat.Page);
            OnPropertyChanged(nameof(OverviewNavigation));
        }
        
        /// <summary>
        /// Inputs use the item format with the current strips per page, 240 or 48 depending on
        /// zoom.
        /// </summary>
        private void InputPaging_IntValueChanged(object sender, EventArgs e)
        {
            OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.Inputs, InputPaging, InputPagingMin, InputPagingMax, OverviewScreenPageFormat.Item, m_stripsPerPage);
            OnPropertyChanged(nameof(OverviewNavigation));
        }
        
        /// <summary>
        /// Outputs page by item only when zoom is on and the "all outputs" button is not lit. For
        /// example, zoom on with a per-aux selection gives Item, while zoom on with OutputAll lit
        /// gives Page.
        /// </summary>
        private void OutputPaging_IntValueChanged(object sender, EventArgs e)
        {
            var pageType = ZoomModeButton.BoolLedState && !OutputAll.BoolLedState
                ? OverviewScreenPageFormat.Item
                : OverviewScreenPageFormat.Page;
            
            OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.Outputs, OutputPaging, OutputPagingMin, OutputPagingMax, pageType, m_stripsPerPage);
            OnPropertyChanged(nameof(OverviewNavigation));
        }

        /// <summary>
        /// Tiles page by page and take no strip count, so zoom does not change them.
        /// </summary>
        private void TilePaging_IntValueChanged(object sender, EventArgs e)
        {
            OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.Tiles, TilePaging, TilePagingMin, TilePagingMax, OverviewScreenPageFormat.Page);
            OnPropertyChanged(nameof(OverviewNavigation));
        }
        
        /// <summary>
        /// Same as tiles but for the remote tile view set.
        /// </summary>
        private void RemoteTilePaging_IntValueChanged(object sender, EventArgs e)
        {
            OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.RemoteTiles, RemoteTilePaging, RemoteTilePagingMin, RemoteTilePagingMax, OverviewScreenPageFormat.Page);
            OnPropertyChanged(nameof(OverviewNavigation));
        }

        /// <summary>
        /// Shared by all five current-page controls. It only updates the active page value and does
        /// not rebuild any paging set.
        /// </summary>
        private void Paging_OnIntValueChanged(object sender, EventArgs eventArgs)
        {
            OverviewNavigation.UpdateActivePageValue();
            OnPropertyChanged(nameof(OverviewNavigation));
        }
        
        /// <summary>
        /// Ignores senders of any other type and any button turning off, so only a newly lit button
        /// changes the legend.
        /// </summary>
        private void ZoomOutputsSelectionChanged(object sender, EventArgs e)
        {
            LedSwitchAssignerControlViewModel clickedBtn = sender as LedSwitchAssignerControlViewModel;
            if (clickedBtn != null && clickedBtn.BoolLedState)
            {
                SelectedOutputTypeLegend = clickedBtn.LongFunctionLegend;
                OnPropertyChanged(nameof(SelectedOutputTypeLegend));
            }
        }
    }
}
