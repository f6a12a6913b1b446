/*
 * Shows up to 53 bank view models on an overview screen and switches them between overview, input,
 * output, tile and remote-tile views, paging each view through its layer. The constructor creates
 * the banks, the assigner control view models and the output type selection functions, looks up
 * three named layers, and wires every button and paging control to a handler. Load then binds the
 * controls by name in assigner scopes. MakeInitialAssignments assigns the control groups and hooks
 * up the layer metadata feed. The fields banksPerPage, banksPerRow, pathsPerPage and
 * isDefaultLayout are shared by the paging and tile mapping code, and are recomputed from the zoom
 * state and the external window size.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.ViewModel;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.GraphicsAssignerLib.Layers;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.GUIUtils.OverviewGuiUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace OverviewScreen
{
	/// <summary>
	/// Root ViewModel of complete Screen
	/// </summary>
    public class FunctionScopeOutlineAttribute : ContainerViewModel, IMakesInitialAssignments
    {
        #region Constructors

        /// <summary>
        /// Order matters here. The default layout is set before the banks exist, so that the first
        /// banksPerPage banks can be flagged as fitted. The selection functions are created before
        /// the mapping that stores them. With the unzoomed default, banksPerRow is 4, banksPerPage
        /// is 20 and pathsPerPage is 240.
        /// </summary>
        public FunctionScopeOutlineAttribute()
        {
            SetDefaultLayout(false);
            // The default layout means the page holds exactly the unzoomed default of 20 banks.
            // UpdateBanksPerPage later repeats this check, comparing against 4 when zoomed.
            isDefaultLayout = banksPerPage == 20;
            // Assigned to the field, not to ScreenBanksSizeNumber, so RecalculateLayout does not
            // run before the controls and layers are set up.
            screenBanksSize = new Size(4, 5);
            // Banks are numbered from 1 to MaxBankCount. UpdateBankFittedOnScreen relies on this
            // 1-based number when it compares it with banksPerPage.
            AddChildren(Banks = Enumerable.Range(1, MaxBankCount).Select(number => new ResourceSerializerOutlineAttribute(number)).BuildReadOnlyObservableCollection());
            // Only the first 20 banks fit the default page. The rest stay flagged as off-screen
            // until RecalculateLayout changes banksPerPage.
            Banks.Take(banksPerPage).ForEach(bank => bank.IsBankFittedOnScreen = true);
            AddChildren(OverviewViewNoPadding = new LedSwitchAssignerControlViewModel(), InputView = new LedSwitchAssignerControlViewModel(), OutputView = new LedSwitchAssignerControlViewModel(), TileView = new LedSwitchAssignerControlViewModel(), RemoteTileView = new LedSwitchAssignerControlViewModel(), OutputAll = new LedSwitchAssignerControlViewModel(), OutputPerAux = new LedSwitchAssignerControlViewModel(), OutputPerMaster = new LedSwitchAssignerControlViewModel(), OutputPerStem = new LedSwitchAssignerControlViewModel(), OutputPerVca = new LedSwitchAssignerControlViewModel(), OutputPerMatrixChan = new LedSwitchAssignerControlViewModel(), OutputPerSoloChan = new LedSwitchAssignerControlViewModel(), ExternalWindowSelectOverview = new LedSwitchAssignerControlViewModel(), OverviewNoPaddingPaging = new IntAssignerControlViewModel(), OverviewNoPaddingPagingMin = new IntAssignerControlViewModel(), OverviewNoPaddingPagingMax = new IntAssignerControlViewModel(), InputPaging = new IntAssignerControlViewModel(), InputPagingMin = new IntAssignerControlViewModel(), InputPagingMax = new IntAssignerControlViewModel(), OutputPaging = new IntAssignerControlViewModel(), OutputPagingMin = new IntAssignerControlViewModel(), OutputPagingMax = new IntAssignerControlViewModel(), TilePaging = new IntAssignerControlViewModel(), TilePagingMin = new IntAssignerControlViewModel(), TilePagingMax = new IntAssignerControlViewModel(), RemoteTilePaging = new IntAssignerControlViewModel(), RemoteTilePagingMin = new IntAssignerControlViewModel(), RemoteTilePagingMax = new IntAssignerControlViewModel(), OverviewScreenControlsLinkMode = new EnumAssignerControlViewModel<PathLinkMode>(), ZoomModeButton = new LedSwitchAssignerControlViewModel());
            OverviewScreenControlsLinkMode.ValueChanged += LinkModeValueChanged;
            // Each output type button gets its selection function from this group. The out values
            // are kept in zoomModeOutputTypeMapping, so the handlers can read which type is
            // selected and change a button's input validity.
            NamedSwitchSelectionGroup selectionGroup = new NamedSwitchSelectionGroup(NamedSwitchSelectionGroup.FunctionStorageType.FunctionWithAutoSyncToValue, false);
            selectionGroup.AddSelectionFunction("DisplayOutputAll", AssignerRegularity.QuickControls, 0, 0, new string[] { "All", "All Outs" }, out BoolGenericFunction allOutputsRegoBank, true, LedColourType.Red);
            selectionGroup.AddSelectionFunction("DisplayOutputPerAux", AssignerRegularity.QuickControls, 0, 0, new string[] { "Aux", "Aux" }, out BoolGenericFunction perAuxOutputsRegoBank);
            selectionGroup.AddSelectionFunction("DisplayOutputPerMaster", AssignerRegularity.QuickControls, 0, 0, new string[] { "Mst", "Master" }, out BoolGenericFunction perMasterOutputsRegoBank);
            selectionGroup.AddSelectionFunction("DisplayOutputPerStem", AssignerRegularity.QuickControls, 0, 0, new string[] { "Stem", "Stem" }, out BoolGenericFunction perMacroOutputsRegoBank);
            selectionGroup.AddSelectionFunction("DisplayOutputPerVca", AssignerRegularity.QuickControls, 0, 0, new string[] { "VCA", "VCA" }, out BoolGenericFunction perVoltageControlledAmplifierRegoBank);
            selectionGroup.AddSelectionFunction("DisplayOutputPerMatrixChan", AssignerRegularity.QuickControls, 0, 0, new string[] { "Mtrx", "Matrix" }, out BoolGenericFunction perMatrixChanOutputsRegoBank);
            selectionGroup.AddSelectionFunction("DisplayOutputPerSoloChan", AssignerRegularity.QuickControls, 0, 0, new string[] { "Solo", "Solo" }, out BoolGenericFunction perSoloChanOutputsRegoBank);

            // Maps each output regularity to the layer code its banks show and to its button's
            // selection function. The RegularTypeOutput entry, with layer code "Output", is the
            // fallback layer when no type is selected. SetRegularityViewVisibility skips that
            // entry, so it is never marked invalid.
            zoomModeOutputTypeMapping = new Dictionary<AssignerRegularity, DatabaseInfoOutlineAttribute>
            {
                { AssignerRegularity.RegularTypeOutput, new DatabaseInfoOutlineAttribute("Output", allOutputsRegoBank) },
                { AssignerRegularity.RegularTypeOutputAuxiliaries, new DatabaseInfoOutlineAttribute("OutputPerAux", perAuxOutputsRegoBank) },
                { AssignerRegularity.RegularTypeOutputMasters, new DatabaseInfoOutlineAttribute("OutputPerMaster", perMasterOutputsRegoBank) },
                { AssignerRegularity.RegularTypeOutputStem, new DatabaseInfoOutlineAttribute("OutputPerStem", perMacroOutputsRegoBank) },
                { AssignerRegularity.RegularTypeVcaMaster, new DatabaseInfoOutlineAttribute("OutputPerVca", perVoltageControlledAmplifierRegoBank) },
                { AssignerRegularity.RegularTypeMatrixChan, new DatabaseInfoOutlineAttribute("OutputPerMatrixChan", perMatrixChanOutputsRegoBank) },
                { AssignerRegularity.RegularTypeSoloChan, new DatabaseInfoOutlineAttribute("OutputPerSoloChan", perSoloChanOutputsRegoBank) } };
            // Each layer is fetched by name and must have the expected type. Otherwise its field
            // stays null and only an error is logged. The paging code then does nothing for that
            // view, because UpdatePagingAfterViewSelectChanged returns on a null layer.
            if (Singleton<LayerManager>.Instance.GetLayer("OverviewNoPadding") is OverviewLayer layer)
            {
                overviewLayer = layer;
                overviewLayer.OnLayerChanged += OverviewLayerChanged;
            }
            else
                log.TraceEvent(TraceEventType.Error, 0, "Root: Overview layer not found!");
            if (Singleton<LayerManager>.Instance.GetLayer("Input") is InputLayer lLayer)
            {
                inputLayer = lLayer;
                inputLayer.OnLayerChanged += InputLayerChanged;
            }
            else
                log.TraceEvent(TraceEventType.Error, 0, "Root: Input layer not found!");
            if (Singleton<LayerManager>.Instance.GetLayer("Output") is OutputLayer tLayer)
            {
                outputLayer = tLayer;
                outputLayer.OnLayerChanged += OutputLayerChanged;
                // Button validity is computed only when the output layer was found, since
                // SetRegularityViewVisibility reads outputLayer without a null check.
                UpdateOutputTypeValidity();
            }
            else
                log.TraceEvent(TraceEventType.Error, 0, "Root: Output layer not found!");
            OverviewNavigation = new OverviewNavigationViewModel(8);
            ExternalWindowSelectOverview.BoolLedStateChanged += ExternalWindowSelectChanged;
            // All five view buttons share one handler. It picks the view from whichever button is
            // lit, checking overview, input, output, tile and remote tile in that order.
            OverviewViewNoPadding.BoolLedStateChanged += ViewButtonChanged;
            InputView.BoolLedStateChanged += ViewButtonChanged;
            OutputView.BoolLedStateChanged += ViewButtonChanged;
            TileView.BoolLedStateChanged += ViewButtonChanged;
            RemoteTileView.BoolLedStateChanged += ViewButtonChanged;
            // A change to a view's paging minimum or maximum rebuilds that view's paging set in
            // OverviewNavigation. Page number changes go to PageNumberValueChanged instead.
            OverviewNoPaddingPagingMin.IntValueChanged += OverviewBankGroupPagingMinMaxValueChanged;
            OverviewNoPaddingPagingMax.IntValueChanged += OverviewBankGroupPagingMinMaxValueChanged;
            InputPagingMin.IntValueChanged += InputPagingMinMaxValueChanged;
            InputPagingMax.IntValueChanged += InputPagingMinMaxValueChanged;
            OutputPagingMin.IntValueChanged += OutputPagingMaxMinValueChanged;
            OutputPagingMax.IntValueChanged += OutputPagingMaxMinValueChanged;
            TilePagingMin.IntValueChanged += TileViewPagingMinMaxValueChanged;
            TilePagingMax.IntValueChanged += TileViewPagingMinMaxValueChanged;
            RemoteTilePagingMin.IntValueChanged += RemoteTileViewPagingMinMaxValueChanged;
            RemoteTilePagingMax.IntValueChanged += RemoteTileViewPagingMinMaxValueChanged;
            // The five page controls share this handler. It gets the control as sender and uses
            // its value for the bank offset, except in the tile views, where RefreshTileView reads
            // the tile page controls itself.
            OverviewNoPaddingPaging.IntValueChanged += PageNumberValueChanged;
            InputPaging.IntValueChanged += PageNumberValueChanged;
            OutputPaging.IntValueChanged += PageNumberValueChanged;
            TilePaging.IntValueChanged += PageNumberValueChanged;
            RemoteTilePaging.IntValueChanged += PageNumberValueChanged;
            // All seven output type buttons share one handler. It works out the layer code from
            // the selection functions' values rather than from the pressed button, which lets
            // other methods call it with a null sender.
            OutputAll.BoolLedStateChanged += OutputTypeButtonChanged;
            OutputPerAux.BoolLedStateChanged += OutputTypeButtonChanged;
            OutputPerMaster.BoolLedStateChanged += OutputTypeButtonChanged;
            OutputPerStem.BoolLedStateChanged += OutputTypeButtonChanged;
            OutputPerVca.BoolLedStateChanged += OutputTypeButtonChanged;
            OutputPerMatrixChan.BoolLedStateChanged += OutputTypeButtonChanged;
            OutputPerSoloChan.BoolLedStateChanged += OutputTypeButtonChanged;
        }

        #endregion Constructors 

        #region Fields

        /// <summary>
        /// Upper bound on the banks created and on banksPerPage for an external window. For
        /// example, an 8 by 7 window asks for 56 banks and is capped to 53.
        /// </summary>
        private const int MaxBankCount = 53;
        /// <summary>
        /// pathsPerPage is banksPerPage times this value, so a default page of 20 banks covers 240
        /// paths. That figure sets the page counts in UpdatePagingAfterViewSelectChanged.
        /// </summary>
        private const int PathsPerBank = 12;
        /// <summary>
        /// Tiles whose configured row equals this value belong to the remote tile view. All other
        /// channel tiles belong to the tile view.
        /// </summary>
        private const int RemoteTileRow = 3;

        private static readonly SeverityTraceSource log = new SeverityTraceSource("Root", SourceLevels.Information);

        /// <summary>
        /// Records whether the path link select switches are currently assigned.
        /// LinkModeValueChanged uses it to assign them once and to reassign them after they were
        /// released in link-path-fader mode.
        /// </summary>
        private bool pathLinkAssigned;
        /// <summary>
        /// Created on the first MakeInitialAssignments call. Its null check stops later calls from
        /// adding a second control and handler.
        /// </summary>
        private AutoEventAssignerControl layerMetadataHelperControl;
        /// <summary>
        /// Copy of the last metadata received in LayerMetadataChanged. Until that event arrives it
        /// is null, the tile views show empty banks and no tile page maximum is written.
        /// </summary>
        private List<LayerMetadata> layerMetadata;
        /// <summary>
        /// True when banksPerPage equals the default for the current zoom state. The tile mapping
        /// and tile page count then arrange tiles in rows of banksPerRow, instead of putting all
        /// tiles side by side in one row.
        /// </summary>
        private bool isDefaultLayout;
        /// <summary>
        /// Width and height of the page in banks. UpdateBanksPerPage uses it only while the
        /// external window button is lit.
        /// </summary>
        private Size screenBanksSize;
        private int banksPerPage;
        private int banksPerRow;
        private int pathsPerPage;
        private OverviewLayer overviewLayer;
        private InputLayer inputLayer;
        private OutputLayer outputLayer;
        private readonly Dictionary<AssignerRegularity, DatabaseInfoOutlineAttribute> zoomModeOutputTypeMapping;
        /// <summary>
        /// The key is the tile id and name; the value is the tile's configured row. It is filled
        /// once from the hardware configuration, and an empty result is retried on the next
        /// RefreshTiles call.
        /// </summary>
        private Dictionary<Tuple<int, string>, int> tilesDictionary;

        #endregion Fields 
        #region Properties

        /// <summary>
        /// Button used to select the overview view
        /// </summary>
        public LedSwitchAssignerControlViewModel OverviewViewNoPadding { get; }

        /// <summary>
        /// Button used to select the input view
        /// </summary>
        public LedSwitchAssignerControlViewModel InputView { get; }

        /// <summary>
        /// Button used to select the output view
        /// </summary>
        public LedSwitchAssignerControlViewModel OutputView { get; }

        /// <summary>
        /// Button used to select the tile view
        /// </summary>
        public LedSwitchAssignerControlViewModel TileView { get; }

        /// <summary>
        /// Button used to select the remote tile view
        /// </summary>
        public LedSwitchAssignerControlViewModel RemoteTileView { get; }

        /// <summary>
        /// Button used to define that all outputregularity should be shown (In output-view)
        /// </summary>
        public LedSwitchAssignerControlViewModel OutputAll { get; }

        /// <summary>
        /// Button used to define that only the auxregularity outputs should be shown
        /// </summary>
        public LedSwitchAssignerControlViewModel OutputPerAux { get; }

        /// <summary>
        /// Button used to define that only the masterregularity outputs should be shown
        /// </summary>
        public LedSwitchAssignerControlViewModel OutputPerMaster { get; }

        /// <summary>
        /// Button used to define that only the stemregularity outputs should be shown
        /// </summary>
        public LedSwitchAssignerControlViewModel OutputPerStem { get; }

        /// <summary>
        /// Button used to define that only the vcaregularity master outputs should be shown
        /// </summary>
        public LedSwitchAssignerControlViewModel OutputPerVca { get; }

        /// <summary>
        /// Button used to define that only the matrixchan outputs should be shown
        /// </summary>
        public LedSwitchAssignerControlViewModel OutputPerMatrixChan { get; }

        /// <summary>
        /// Button used to define that only the solo chans should be shown
        /// </summary>
        public LedSwitchAssignerControlViewModel OutputPerSoloChan { get; }

        /// <summary>
        /// Button used to select the external window
        /// </summary>
        public LedSwitchAssignerControlViewModel ExternalWindowSelectOverview { get; }

        /// <summary>
        /// The banks shown on the overview screen
        /// </summary>
        public ReadOnlyObservableCollection<ResourceSerializerOutlineAttribute> Banks { get;
            private set; }

        /// <summary>
        /// The path link mode
        /// </summary>
        public EnumAssignerControlViewModel<PathLinkMode> OverviewScreenControlsLinkMode { get;
            private set; }

        /// <summary>
        /// Button used to toggle the zoom mode
        /// </summary>
        public LedSwitchAssignerControlViewModel ZoomModeButton { get;
            private set; }

        /// <summary>
        /// Width and height of the screen in banks
        /// </summary>
        public Size ScreenBanksSizeNumber
        {
            get { return screenBanksSize; }
            set
            {
                // Setting the same size returns early. Any other size recomputes the banks per
                // page and refreshes the paging of the active view.
                if (screenBanksSize == value)
                    return;
                screenBanksSize = value;
                RecalculateLayout();
            }
        }

        /// <summary>
        /// Text for button with currently selected outputtype
        /// </summary>
        public string SelectedOutputTypeLegend { get;
			private set; }

        /// <summary>
        /// Model governing all navigation
        /// </summary>
        public OverviewNavigationViewModel OverviewNavigation { get;
			private set; }

        /// <summary>
        /// Pageing in overview window
        /// </summary>
        public IntAssignerControlViewModel OverviewNoPaddingPaging { get; }

        /// <summary>
        /// Minimum pageing number
        /// </summary>
        public IntAssignerControlViewModel OverviewNoPaddingPagingMin { get; }

        /// <summary>
        /// Maximum pageing number
        /// </summary>
        public IntAssignerControlViewModel OverviewNoPaddingPagingMax { get; }

        /// <summary>
        /// Pageing in input window
        /// </summary>
        public IntAssignerControlViewModel InputPaging { get; }

        /// <summary>
        /// Minimum input pagenumber
        /// </summary>
        public IntAssignerControlViewModel InputPagingMin { get; }

        /// <summary>
        /// Maximum input pagenumber
        /// </summary>
        public IntAssignerControlViewModel InputPagingMax { get; }

        /// <summary>
        /// Pageing in output window
        /// </summary>
        public IntAssignerControlViewModel OutputPaging { get; }

        /// <summary>
        /// Minimum pageing in output window
        /// </summary>
        public IntAssignerControlViewModel OutputPagingMin { get; }

        /// <summary>
        /// Maximum pageing in output window
        /// </summary>
        public IntAssignerControlViewModel OutputPagingMax { get; }

        /// <summary>
        /// Pageing in tile window
        /// </summary>
        public IntAssignerControlViewModel TilePaging { get; }

        /// <summary>
        /// Minimum pageing in tile window
        /// </summary>
        public IntAssignerControlViewModel TilePagingMin { get; }

        /// <summary>
        /// Maximum pageing in tile window
        /// </summary>
        public IntAssignerControlViewModel TilePagingMax { get; }

        /// <summary>
        /// Pageing in remote tile window
        /// </summary>
        public IntAssignerControlViewModel RemoteTilePaging { get; }

        /// <summary>
        /// Minimum pageing in remote tile window
        /// </summary>
        public IntAssignerControlViewModel RemoteTilePagingMin { get; }

        /// <summary>
        /// Maximum pageing in remote tile window
        /// </summary>
        public IntAssignerControlViewModel RemoteTilePagingMax { get; }
        #endregion Properties 

        #region Methods


        /// <summary>
        /// Builds the assigner controls of the screen
        /// </summary>
        public override void Load()
        {
            base.Load();

            // Each control is built under its scope's regularity and regular number, and bound by
            // the string it is paired with.
            using (AssignerScope scope = new AssignerScope { Regularity = AssignerRegularity.LayerManagerMetadataSelect, Regular = 0 })
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { ExternalWindowSelectOverview, "ExternalWindowSelectOverview" }
                });

            using (AssignerScope scope = new AssignerScope { Regularity = AssignerRegularity.ScreenControls, Regular = 2 })
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { OverviewScreenControlsLinkMode, "OverviewScreenControls.LinkMode" }
                });
            // The zoom button, view buttons, paging controls and output type buttons all share
            // regularity QuickControls with regular 0. The two nested scopes only extend their
            // names.
            using (AssignerScope scope = new AssignerScope { Regularity = AssignerRegularity.QuickControls, Regular = 0 })
            {
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { ZoomModeButton, "ZoomModeControl" }
                });
                using (AssignerScope zoomScope = scope.Extend("OverviewRootButtons."))
                    zoomScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                    {
                        { OverviewViewNoPadding, "OverviewViewNoPaddingSelectedControl" },
                        { InputView, "InputViewSelectedControl" },
                        { OutputView, "OutputViewSelectedControl" },
                        { TileView, "TileViewSelectedControl" },
                        { RemoteTileView, "RemoteTileViewSelectedControl" },
                        { OverviewNoPaddingPaging, "OverviewNoPaddingPaging" },
                        { OverviewNoPaddingPagingMin, "OverviewNoPaddingPagingMin" },
                        { OverviewNoPaddingPagingMax, "OverviewNoPaddingPagingMax" },
                        { InputPaging, "InputPaging" },
                        { InputPagingMin, "InputPagingMin" },
                        { InputPagingMax, "InputPagingMax" },
                        { OutputPaging, "OutputPaging" },
                        { OutputPagingMin, "OutputPagingMin" },
                        { OutputPagingMax, "OutputPagingMax" },
                        { TilePaging, "TilePaging" },
                        { TilePagingMin, "TilePagingMin" },
                        { TilePagingMax, "TilePagingMax" },
                        { RemoteTilePaging, "RemoteTilePaging" },
                        { RemoteTilePagingMin, "RemoteTilePagingMin" },
                        { RemoteTilePagingMax, "RemoteTilePagingMax" }
                    });
                // These names match the selection function names given in the constructor, such as
                // "DisplayOutputAll".
                using (AssignerScope zoomScope = scope.Extend("OverviewZoomOutputTypeButtons."))
                    zoomScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { OutputAll, "DisplayOutputAll" },
                    { OutputPerAux, "DisplayOutputPerAux" },
                    { OutputPerMaster, "DisplayOutputPerMaster" },
                    { OutputPerStem, "DisplayOutputPerStem" },
                    { OutputPerVca, "DisplayOutputPerVca" },
                    { OutputPerMatrixChan, "DisplayOutputPerMatrixChan" },
                    { OutputPerSoloChan, "DisplayOutputPerSoloChan" },
                });
            }
        }

        /// <summary>
        /// Pairs five control groups with their function groups through GroupManager. On the first
        /// call it also creates the layer metadata helper control and binds it by name, so that
        /// metadata updates reach LayerMetadataChanged.
        /// </summary>
        public void MakeInitialAssignments()
        {
            var groupControl = new ControlGroupId("OverviewBay", AssignerRegularity.ScreenControls, 2, 0);
            var functionGroup = new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.LayerManagerMetadataSelect, 0, 0);
            Singleton<GroupManager>.Instance.Assign(groupControl, functionGroup);
            groupControl = new ControlGroupId("OverviewSurface", AssignerRegularity.QuickControls, 0, 1);
            functionGroup = new FunctionGroupId("OverviewSurfaceFunctions", AssignerRegularity.QuickControls, 0, 1);
            Singleton<GroupManager>.Instance.Assign(groupControl, functionGroup);
            groupControl = new ControlGroupId("OverviewRootControlGroup", AssignerRegularity.QuickControls, 0, 0);
            functionGroup = new FunctionGroupId("OverviewRootFunctionGroup", AssignerRegularity.QuickControls, 0, 0);
            Singleton<GroupManager>.Instance.Assign(groupControl, functionGroup);
            groupControl = new ControlGroupId("OverviewZoomControlGroup", AssignerRegularity.QuickControls, 0, 0);
            functionGroup = new FunctionGroupId("OverviewZoomFunctionGroup", AssignerRegularity.QuickControls, 0, 0);
            Singleton<GroupManager>.Instance.Assign(groupControl, functionGroup);
            groupControl = new ControlGroupId("ExternalWindowInfoControlGroup", AssignerRegularity.LayerManagerMetadataSelect, 0, 0);
            functionGroup = new FunctionGroupId("ExternalWindowInfoFunctionGroup", AssignerRegularity.LayerManagerMetadataSelect, 0, 0);
            Singleton<GroupManager>.Instance.Assign(groupControl, functionGroup);

            // Later calls reuse the existing helper, so the metadata handler is attached only
            // once.
            if (layerMetadataHelperControl == null)
            {
                layerMetadataHelperControl = new AutoEventAssignerControl( "LayerMetadata_HelperCtrl", AssignerRegularity.LayerManagerMetadata, 0, 0);
                layerMetadataHelperControl.DisplayChanged += LayerMetadataChanged;
                Assigner.TheAssigner.AssignByName(layerMetadataHelperControl,
                    "LayerManager.Metadata", AssignerRegularity.LayerManagerMetadataSelect, 0, 0, AssignerFunctionLocation.QuickControls);
            }
            // Subscribed here rather than in the constructor. It is removed first so that it is
            // attached only once however often this method runs.
            ZoomModeButton.BoolLedStateChanged -= ZoomModeChanged;
            ZoomModeButton.BoolLedStateChanged += ZoomModeChanged;
        }
        /// <summary>
        /// Link mode changed, assign or release the path link select switches
        /// </summary>
        private void LinkModeValueChanged(object sender, EventArgs e)
        {
            // In link-path-fader mode the switches are released and the flag is cleared, so the
            // next change to another mode assigns them again.
            if (OverviewScreenControlsLinkMode.Value == PathLinkMode.LinkPathFader)
            {
                OverviewBankSelectSwitchManager.Instance.DeAssign("PathLink", 0);
                pathLinkAssigned = false;
                return;
            }
            // In any other mode the switches are assigned only once. Moving between two non-fader
            // modes leaves them as they are.
            if (pathLinkAssigned)
                return;
            OverviewBankSelectSwitchManager.Instance.Assign("PathLink", 0, false, PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.SelectSwitchMode.AssignerControlsInMaintainedMode, AssignerFunctionLocation.QuickControls, null);
            pathLinkAssigned = true;
        }
        /// <summary>
        /// Metadata changed, rebuild the views
        /// </summary>
        private void LayerMetadataChanged(object sender, ValueEventArgs e)
        {
            // Event arguments of any other type are ignored.
            if (e is LayerMetadataValueEventArgs metadataArgs)
            {
                // The metadata is stored as a new list before the tiles are refreshed, because
                // RefreshTiles goes on to UpdateTilePagingMax, which reads it.
                layerMetadata = new List<LayerMetadata>(metadataArgs.Metdata);
                // Runs even when no tile view is lit, so the tile dictionary gets filled. The page
                // maximum is only written for a lit tile view.
                RefreshTiles();

                // Both tile views use RefreshTileView, which chooses its tile set from the state
                // of RemoteTileView.
                if (TileView.BoolLedState)
	                RefreshTileView();
                else if (RemoteTileView.BoolLedState)
	                RefreshTileView();
            }
        }
        /// <summary>
        /// Shows the banks of the layers on the tiles for the current tile page
        /// </summary>
        private void RefreshTileView()
        {
            // Makes sure the dictionary exists and the page maximum matches the current metadata
            // before the banks are mapped.
            if (tilesDictionary == null)
                RefreshTiles();
            else
                UpdateTilePagingMax();
            if (tilesDictionary == null)
                return;
            // The remote view takes the tiles on RemoteTileRow; the normal view takes all others.
            // Tile index positions follow the order in which the dictionary yields its entries.
            List<Tuple<int, string>> tiles = RemoteTileView.BoolLedState
                ? tilesDictionary.Where(entry => entry.Value == RemoteTileRow).Select(entry => entry.Key).ToList()
                : tilesDictionary.Where(entry => entry.Value != RemoteTileRow).Select(entry => entry.Key).ToList();
            // Every tile is assumed to carry as many banks as the first tile's metadata. Without
            // tiles or metadata for the first tile the banks are cleared.
            LayerMetadata firstLayer = tiles.Count > 0 ? layerMetadata?.FirstOrDefault(metadata => metadata.TileId == tiles[0].Item1) : null;
            if (firstLayer == null)
            {
                Banks.ForEach(bank => bank.RemoveBuilderAndReplacePage(string.Empty));
                return;
            }
            // This count sets how many bank rows each tile occupies in the mapping and in the
            // paging totals.
            int banksPerLayer = firstLayer.Banks.Count;
            int tileCount = tiles.Count();
            int filledBanks = 0;
            for (int i = 0; i < banksPerPage; i++)
            {
                // number is the slot's position across all pages. For example, slot 3 on page 2
                // with 20 banks per page gives 3 + 1 × 20 = 23.
                int number = i + (((RemoteTileView.BoolLedState ? RemoteTilePaging.IntValue : TilePaging.IntValue) - 1) * banksPerPage);
                ResourceSerializerOutlineAttribute bank = Banks[i];
                int tileIndex;
                int bankIndex;
                // In the default layout with more tiles than fit in one row, positions past the
                // first band of banksPerLayer rows move to the next group of banksPerRow tiles.
                // Example: 4 per row, 3 banks per layer, 6 tiles. Number 12 gives tile 0 + 4 × 1 =
                // 4 and bank (12 / 4) % 3 = 0. Number 13 gives tile 5, bank 0. Number 14 gives
                // tile 6, which has no tile.
                if (isDefaultLayout && banksPerRow < tileCount && number >= banksPerLayer * banksPerRow)
                {
                    tileIndex = (number % banksPerRow) + (banksPerRow * (int)Math.Floor(number / (double)(banksPerLayer * banksPerRow)));
                    bankIndex = ((int)Math.Floor(number / (double)banksPerRow)) % banksPerLayer;
                }
                else
                {
                    // Otherwise the tiles sit side by side. With 4 per row, number 5 maps to tile
                    // 1, bank 1. In a non-default layout with 6 tiles, number 7 maps to tile 1,
                    // bank 1.
                    tileIndex = number % (isDefaultLayout ? banksPerRow : tileCount);
                    bankIndex = (int)Math.Floor(number / (double)(isDefaultLayout ? banksPerRow : tileCount));
                }
                // A tile index past the tile list, or a bank index past the layer's banks, gives
                // null and leaves the slot empty.
                Tuple<int, string> tile = tiles.Count > tileIndex ? tiles[tileIndex] : null;
                // The layer taken is the one on that tile with LayerOnTile set. A tile with no
                // such layer leaves its slots empty.
                LayerMetadata layer = tile != null ? layerMetadata.FirstOrDefault(metadata => metadata.TileId.Equals(tile.Item1) && metadata.LayerOnTile) : null;
                BankMetadata banks = layer != null && layer.Banks.Count > bankIndex ? layer.Banks[bankIndex] : null;
                // A complete entry reads like "TileName, 'LayerName' (Layer 2), 'BankName' (Bank
                // 5)". A partial text is built but used only when all three parts exist.
                string entryText = "";
                if (tile != null)
                    entryText = entryText + tile.Item2 + ", ";
                if (layer != null)
                    entryText = entryText + $"'{layer.LayerName}' (Layer {layer.LayerRegular}), ";
                if (banks != null)
                    entryText = entryText + $"'{banks.BankName}' (Bank {banks.BankRegular})";
                if (tile != null && layer != null && banks != null)
                {
                    // The page is set to the layer first, then to the bank regular, then to the
                    // caption text.
                    bank.RemoveBuilderAndReplacePage(layer.LayerId);
                    bank.ListEmulatorAndReplacePage(banks.BankRegular);
                    bank.CleanProcessAndReplacePage(entryText);
                    filledBanks++;
                }
                else
                {
                    // In the default layout, empty slots are flagged to be hidden while fewer
                    // slots have been filled on this page than the tiles hold in total. For
                    // example, with 2 tiles × 3 banks, empty slots are flagged until 6 slots are
                    // filled.
                    bank.ShouldBankBeHiddenWhenNotVisible = isDefaultLayout && filledBanks < (tiles.Count * banksPerLayer);
                    bank.RemoveBuilderAndReplacePage("");
                }
            }
        }

        private void RefreshTiles()
        {
            if (tilesDictionary == null)
                tilesDictionary = new Dictionary<Tuple<int, string>, int>();
            if (tilesDictionary.Count == 0)
            {
                // Only channel tile types are added. Add throws if two configs share both id and
                // name.
                foreach (TileConfig tile in ConsoleHardwareConfigStore.GetTileConfigs().Where(config => config.TileType.IsChannelTileType()))
                {
                    tilesDictionary.Add(new Tuple<int, string>(tile.Id, tile.Name), tile.Row);
                }
            }
            // Runs on every call, even when the dictionary was already filled, so that new
            // metadata updates the page count.
            UpdateTilePagingMax();
        }

        /// <summary>
        /// Sets the number of pages of the active tile view
        /// </summary>
        private void UpdateTilePagingMax()
        {
            List<Tuple<int, string>> tiles = RemoteTileView.BoolLedState
                ? tilesDictionary.Where(entry => entry.Value == RemoteTileRow).Select(entry => entry.Key).ToList()
                : tilesDictionary.Where(entry => entry.Value != RemoteTileRow).Select(entry => entry.Key).ToList();
            int tileCount = tiles.Count;
            int bankTotal;
            // Without tiles or metadata for the first tile nothing is written. The max is set once
            // the metadata event has arrived.
            LayerMetadata firstLayer = tileCount > 0 ? layerMetadata?.FirstOrDefault(metadata => metadata.TileId == tiles[0].Item1) : null;
            if (firstLayer == null)
                return;
            int banksPerLayer = firstLayer.Banks.Count;
            // For example: default layout, 4 per row, 6 tiles and 3 banks per layer. The tile
            // count rounds up to (6 + 3) / 4 × 4 = 8, giving 24 banks. With fewer tiles than a
            // row, a full row of 4 is counted.
            if (isDefaultLayout)
                bankTotal = (banksPerRow > tileCount ? banksPerRow : (tileCount + banksPerRow - 1) / banksPerRow * banksPerRow) * banksPerLayer;
            else
                bankTotal = tileCount * banksPerLayer;
            // Continuing the example, 24 banks at 20 per page gives Ceiling(1.2) = 2 pages.
            int pageCount = (int)Math.Ceiling(bankTotal / (double)banksPerPage);
            // Only the maximum of the lit tile view is written. When neither tile view is lit, the
            // count is discarded.
            if (TileView.BoolLedState)
                TilePagingMax.RequestSetValue(pageCount);
            else if (RemoteTileView.BoolLedState)
                RemoteTilePagingMax.RequestSetValue(pageCount);
        }

        /// <summary>
        /// View button pressed, show the selected view and refresh its paging
        /// </summary>
        private void ViewButtonChanged(object sender, EventArgs e)
        {
            if (OverviewViewNoPadding.BoolLedState)
            {
                Banks.ForEach(bank =>
                {
                    // Clears the hide flag that RefreshTileView may have set, before the banks
                    // switch to the overview layer.
                    bank.ShouldBankBeHiddenWhenNotVisible = false;
                    bank.RemoveBuilderAndReplacePage("OverviewNoPadding");
                });
                OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.Overview);
                UpdatePagingAfterViewSelectChanged(overviewLayer, OverviewNoPaddingPaging, OverviewNoPaddingPagingMax);
            }
            else if (InputView.BoolLedState)
            {
                Banks.ForEach(bank =>
                {
                    bank.ShouldBankBeHiddenWhenNotVisible = false;
                    bank.RemoveBuilderAndReplacePage("Input");
                });
                OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.Input);
                UpdatePagingAfterViewSelectChanged(inputLayer, InputPaging, InputPagingMax);
            }
            else if (OutputView.BoolLedState)
            {
                // Entering output view unzoomed selects All when it is not already lit. In zoom
                // mode the currently selected type is kept.
                if (!ZoomModeButton.BoolLedState && !OutputAll.BoolLedState)
                    OutputAll.SendPress();
                // Called with a null sender so the banks move to the selected type's layer and the
                // paging is reset. The legend is left as it is.
                OutputTypeButtonChanged(null, null);
                OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.Output);
            }
            else if (TileView.BoolLedState)
            {
                // A tile view opens on page 1. The page change may also reach
                // PageNumberValueChanged, and RefreshTileView runs here in any case.
                if (TilePaging.IntValue != 1)
                    TilePaging.RequestSetValue(1);
                OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.Tile);
                RefreshTileView();
            }
            else if (RemoteTileView.BoolLedState)
            {
                if (RemoteTilePaging.IntValue != 1)
                    RemoteTilePaging.RequestSetValue(1);
                OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.RemoteTile);
                RefreshTileView();
            }
            else
                Banks.ForEach(bank => bank.RemoveBuilderAndReplacePage(string.Empty));
        }
        
        /// <summary>
        /// Leaving zoom mode while the output view shows a single type presses All, matching what
        /// ViewButtonChanged does for the unzoomed output view.
        /// </summary>
        private void ZoomModeChanged(object sender, EventArgs e)
        {
            if (!ZoomModeButton.BoolLedState && !OutputAll.BoolLedState && OutputView.BoolLedState)
                OutputAll.SendPress();
        }

        /// <summary>
        /// Enable only the output type buttons that have paths on the output layer
        /// </summary>
	    private void UpdateOutputTypeValidity()
	    {
		    foreach( KeyValuePair<AssignerRegularity, DatabaseInfoOutlineAttribute> regularity 
			    in zoomModeOutputTypeMapping.ToList())
		    {
			    // Each entry in the mapping is checked, and the All entry returns at once.
			    SetRegularityViewVisibility(regularity.Key);
		    }
	    }

        /// <summary>
        /// Output type changed, show the layer of the selected output type
        /// </summary>
        private void OutputTypeButtonChanged(object sender, EventArgs e)
        {
            // Returns early if the mapping or the banks have not been assigned yet.
            if (zoomModeOutputTypeMapping == null || Banks == null)
                return;
            // The legend changes only when a lit button sends the event. Releases and direct calls
            // with a null sender keep the old legend.
            if (sender is LedSwitchAssignerControlViewModel button && button.BoolLedState)
            {
                SelectedOutputTypeLegend = button.LongFunctionLegend;
                OnPropertyChanged("SelectedOutputTypeLegend");
            }
            string layerCode = zoomModeOutputTypeMapping[AssignerRegularity.RegularTypeOutput].LayerCode;
            // The first selected entry, in the order the dictionary yields them, decides the
            // layer. With none selected, the "Output" layer code is kept.
            IEnumerable<KeyValuePair<AssignerRegularity, DatabaseInfoOutlineAttribute>> selectedTypes = zoomModeOutputTypeMapping.Where(entry => entry.Value.OutputTypeSelectionFunction.CurrentBoolValue.BoolValue);
            if (selectedTypes.Any())
                layerCode = selectedTypes.First().Value.LayerCode;
            // Outside the output view the banks keep their current layer, even though the legend
            // may have changed.
            if (OutputView.BoolLedState)
            {
                Banks.ForEach(bank => bank.RemoveBuilderAndReplacePage(layerCode));
                // The page count comes from the chosen type's layer, so switching type also
                // returns to page 1.
                UpdatePagingAfterViewSelectChanged((BaseOverviewLayer)Singleton<LayerManager>.Instance.GetLayer(layerCode), OutputPaging, OutputPagingMax);
            }
        }

        /// <summary>
        /// Refresh the paging of the active view
        /// </summary>
        private void RefreshActiveView()
        {
            if (OverviewViewNoPadding.BoolLedState)
            {
                UpdatePagingAfterViewSelectChanged(overviewLayer, OverviewNoPaddingPaging, OverviewNoPaddingPagingMax);
                return;
            }
            if (InputView.BoolLedState)
            {
                UpdatePagingAfterViewSelectChanged(inputLayer, InputPaging, InputPagingMax);
                return;
            }
            // Here the output view takes its page count from the output layer found in the
            // constructor.
            if (OutputView.BoolLedState)
            {
                UpdatePagingAfterViewSelectChanged(outputLayer, OutputPaging, OutputPagingMax);
                return;
            }
            // The tile views go back to page 1 and then remap their banks.
            if (TileView.BoolLedState && TilePaging.IntValue != 1)
                TilePaging.RequestSetValue(1);
            else if (RemoteTileView.BoolLedState && RemoteTilePaging.IntValue != 1)
                RemoteTilePaging.RequestSetValue(1);
            if (TileView.BoolLedState || RemoteTileView.BoolLedState)
                RefreshTileView();
        }

        /// <summary>
        /// Screen size or window changed, recalculate the banks per page
        /// </summary>
        private void RecalculateLayout()
        {
            // The order matters. banksPerPage must be updated before the fitted flags and the
            // paging use it.
            UpdateBanksPerPage();
            Banks.ForEach(UpdateBankFittedOnScreen);
            RefreshActiveView();
        }

        private void UpdateBanksPerPage()
        {
            // A missing zoom button counts as not zoomed.
            bool zoomed = ZoomModeButton?.BoolLedState ?? false;
            int width = (int)screenBanksSize.Width;
            int height = (int)screenBanksSize.Height;
            // The size is used only with the external window lit and both dimensions nonzero.
            // Otherwise the default layout for the zoom state applies.
            if (ExternalWindowSelectOverview.BoolLedState && height != 0 && width != 0)
            {
                // For example, a 6 by 3 window gives 18 banks per page, 216 paths per page and 6
                // banks per row.
                banksPerPage = Math.Min(width * height, MaxBankCount);
                pathsPerPage = banksPerPage * PathsPerBank;
                banksPerRow = width;
            }
            else
                SetDefaultLayout(zoomed);
            // An external window of 4 by 5 while unzoomed also gives 20 and counts as the default
            // layout.
            isDefaultLayout = banksPerPage == (zoomed ? 4 : 20);
        }

        private void SetDefaultLayout(bool zoomed)
        {
            // Zoomed: 2 per row, 4 per page, 48 paths. Unzoomed: 4 per row, 20 per page, 240
            // paths.
            banksPerRow = zoomed ? 2 : 4;
            banksPerPage = zoomed ? 4 : 20;
            pathsPerPage = banksPerPage * PathsPerBank;
        }

        private void OverviewLayerChanged(int firstValue, int secondValue)
        {
            // The arguments are not used. The paging is refreshed only while this layer's view is
            // shown.
            if (OverviewViewNoPadding.BoolLedState)
                UpdatePagingAfterViewSelectChanged(overviewLayer, OverviewNoPaddingPaging, OverviewNoPaddingPagingMax);
        }

        private void InputLayerChanged(int firstValue, int secondValue)
        {
            if (InputView.BoolLedState)
                UpdatePagingAfterViewSelectChanged(inputLayer, InputPaging, InputPagingMax);
        }

        private void OutputLayerChanged(int firstValue, int secondValue)
        {
            // Validity is refreshed even when the output view is hidden, so a type whose paths are
            // all gone is marked invalid, and All is pressed if that type was selected.
            UpdateOutputTypeValidity();
            if (OutputView.BoolLedState)
                OutputTypeButtonChanged(null, null);
        }

        /// <summary>
        /// Set the number of pages for the layer and go back to page 1
        /// </summary>
        private void UpdatePagingAfterViewSelectChanged(IAssignerLayer layer, IntAssignerControlViewModel paging, IntAssignerControlViewModel pagingMax)
        {
            if (layer == null)
                return;
            int numRegulars = layer.GetNumberOfRegulars();
            // For example, 500 regulars at 240 paths per page gives Ceiling(2.08) = 3 pages. A
            // layer with 0 regulars still gets 1 page.
            int pageCount = Math.Max((int)Math.Ceiling(numRegulars / (double)pathsPerPage), 1);
            log.TraceEvent(TraceEventType.Verbose, 0, string.Format("UpdatePagingAfterViewSelectChanged: Setting {0} to {1} numRegulars was {2}", pagingMax.LongFunctionLegend, pageCount, numRegulars));
            pagingMax.RequestSetValue(pageCount);
            // When the page is not 1, the requested change is left to move the banks through the
            // page handler.
            if (paging.IntValue != 1)
            {
                paging.RequestSetValue(1);
                return;
            }
            // Already on page 1, no change is requested, so the handler is called directly to
            // reposition the banks.
            PageNumberValueChanged(paging, null);
        }

        /// <summary>
        /// Page number changed, move the banks to the new page
        /// </summary>
        private void PageNumberValueChanged(object sender, EventArgs e)
        {
            IntAssignerControlViewModel paging = sender as IntAssignerControlViewModel;
            // Any sender that is not a paging control is ignored.
            if (paging == null)
                return;
            if (TileView.BoolLedState || RemoteTileView.BoolLedState)
                RefreshTileView();
            else
            {
                foreach (ResourceSerializerOutlineAttribute bank in Banks)
                    bank.ProcessDirectoryAndReplacePage((paging.IntValue - 1) * banksPerPage);
            }
            OverviewNavigation.UpdateActivePageValue();
            // Raised after the active page value changes, so bindings on OverviewNavigation
            // refresh.
            OnPropertyChanged("OverviewNavigation");
        }

        private void OverviewBankGroupPagingMinMaxValueChanged(object sender, EventArgs e)
        {
            OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.Overview, OverviewNoPaddingPaging, OverviewNoPaddingPagingMin, OverviewNoPaddingPagingMax, OverviewScreenPageFormat.Banks, null);
            OnPropertyChanged("OverviewNavigation");
        }

        private void InputPagingMinMaxValueChanged(object sender, EventArgs e)
        {
            // Input pages are presented as ranges of paths, using pathsPerPage.
            OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.Input, InputPaging, InputPagingMin, InputPagingMax, OverviewScreenPageFormat.Paths, pathsPerPage);
            OnPropertyChanged("OverviewNavigation");
        }

        private void OutputPagingMaxMinValueChanged(object sender, EventArgs e)
        {
            // Zoomed output showing a single type is paged in paths. All and unzoomed output are
            // paged in banks.
            OverviewScreenPageFormat pageFormat = ZoomModeButton.BoolLedState && !OutputAll.BoolLedState ? OverviewScreenPageFormat.Paths : OverviewScreenPageFormat.Banks;
            OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.Output, OutputPaging, OutputPagingMin, OutputPagingMax, pageFormat, pathsPerPage);
            OnPropertyChanged("OverviewNavigation");
        }

        private void TileViewPagingMinMaxValueChanged(object sender, EventArgs e)
        {
            // Tile pages are presented as bank ranges, with no path count.
            OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.Tile, TilePaging, TilePagingMin, TilePagingMax, OverviewScreenPageFormat.Banks, null);
            OnPropertyChanged("OverviewNavigation");
        }

        private void RemoteTileViewPagingMinMaxValueChanged(object sender, EventArgs e)
        {
            OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.RemoteTile, RemoteTilePaging, RemoteTilePagingMin, RemoteTilePagingMax, OverviewScreenPageFormat.Banks, null);
            OnPropertyChanged("OverviewNavigation");
        }

        private void ExternalWindowSelectChanged(object sender, EventArgs e)
        {
            // Toggling the external window switches between its size and the default layout.
            RecalculateLayout();
        }

	    private void SetRegularityViewVisibility(AssignerRegularity regularity)
	    {
		    if (regularity == AssignerRegularity.RegularTypeOutput)
			    return;
		    // A type stays valid if the output layer has paths of its regularity or of that
		    // regularity's ToDry counterpart.
		    if (outputLayer.GetPathsOfRegularity(regularity).Any() || outputLayer.GetPathsOfRegularity(regularity.ToDry()).Any())
		    {
			    zoomModeOutputTypeMapping[regularity].OutputTypeSelectionFunction.GenericAssignerFunction.SetInputValidity(InputValidity.FullyValid, true);
		    }
		    else
		    {
			    zoomModeOutputTypeMapping[regularity].OutputTypeSelectionFunction.GenericAssignerFunction.SetInputValidity(InputValidity.Invalid,
				    true);
			    // An invalid type that is still selected would show no paths, so All is pressed to
			    // move off it.
			    if (zoomModeOutputTypeMapping[regularity].OutputTypeSelectionFunction.CurrentBoolValue.BoolValue)
				    OutputAll.SendPress();
		    }
	    }

	    /// <summary>
	    /// Set whether bank is on screen
	    /// </summary>
	    /// <param name="bank"></param>
	    private void UpdateBankFittedOnScreen(ResourceSerializerOutlineAttribute bank)
        {
            // Bank numbers start at 1. For example, with 4 banks per page only banks 1 to 4 are
            // fitted.
            bank.IsBankFittedOnScreen = bank.Number <= banksPerPage;
        }
        #endregion Methods 
    }

}
