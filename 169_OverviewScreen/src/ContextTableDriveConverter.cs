/*
 * Keeps a set of 53 on-screen banks in step with whichever overview view is lit, telling each bank
 * which layer to show and where its page starts. The constructor adds every control as a child and
 * subscribes all handlers. Load binds those controls to assigner names, and MakeInitialAssignments
 * pairs control groups with function groups and requests the layer metadata. A change to a view,
 * page, output type or screen size runs through the handlers into updateNumberOfPages. That method
 * resets a page maximum and re-applies the current page through
 * overviewPagingCache_IntValueChanged, which either sets a bank offset or, for tile views,
 * rebuilds each slot from the metadata. The layout fields (banks to fit, banks per row, regulars
 * per page, wrapVertical) are shared by every path and are recomputed only by updateBanksToFit or
 * setDefaultBanksToFit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;

using PRIRORA.Severity;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.ViewModel;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Layers;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using static PRIRORA.GUIUtils.OverviewGuiUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

using static PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager;

namespace OverviewScreen
{
    /// <summary>
    /// Container view model for the overview screen's bank grid; it also implements
    /// IMakesInitialAssignments so that MakeInitialAssignments can make its default group pairings.
    /// </summary>
    public class ContextTableDriveConverter : ContainerViewModel, IMakesInitialAssignments
    {
        #region variables

        /// <summary>
        /// Shared by every instance; it logs an error when a layer lookup fails or no output type
        /// is lit, and verbose detail about page maxima.
        /// </summary>
        private static readonly SeverityTraceSource seeverityTraceSource =
            new SeverityTraceSource("Root", SourceLevels.Information);

        /// <summary>
        /// One of five view-select LEDs. Handlers test them in a fixed order (overview, input,
        /// output, tile, remote tile), so if several are lit the first in that order wins.
        /// </summary>
        public LedSwitchAssignerControlViewModel OverviewViewNoPadding { get; } =
            new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel InputView { get; } = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel OutputView { get; } = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel TileView { get; } = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel RemoteTileView { get; } =
            new LedSwitchAssignerControlViewModel();

        /// <summary>
        /// OutputAll and the six per-regularity buttons below are the output type selectors;
        /// OutputAll maps to AssignerRegularity.NotSet in OutputRegularityButtonsConfiguration and
        /// has the lowest priority when several are lit.
        /// </summary>
        public LedSwitchAssignerControlViewModel OutputAll { get; } = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel OutputPerAux { get; } =
            new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel OutputPerMaster { get; } =
            new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel OutputPerStem { get; } =
            new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel OutputPerVca { get; } =
            new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel OutputPerMatrixChan { get; } =
            new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel OutputPerSoloChan { get; } =
            new LedSwitchAssignerControlViewModel();

        /// <summary>
        /// When lit and ScreenBanksSizeNumber has a non-zero width and height, the number of banks
        /// to fit is taken from that size instead of the defaults.
        /// </summary>
        public LedSwitchAssignerControlViewModel ExternalWindowSelectOverview { get; } =
            new LedSwitchAssignerControlViewModel();

        /// <summary>
        /// Banks numbered 1 to 53; only the first numberOfBanksToFit of them are flagged as fitted
        /// on screen, but page offsets and output layer codes are sent to all of them.
        /// </summary>
        public ReadOnlyObservableCollection<MemoryLayoutDriveConverter> Banks { get; private set; }

        /// <summary>
        /// A value of PathLinkMode.Copy releases the bank select switches from the "PathLink"
        /// group, and any other value assigns them to it.
        /// </summary>
        public EnumAssignerControlViewModel<PathLinkMode> OverviewScreenControlsLinkMode { get; private set; }

        /// <summary>
        /// Chooses between the zoom defaults (2 per row, 4 banks) and the normal ones (4 per row,
        /// 20 banks) when the layout is recomputed, and switches the output page format to items.
        /// </summary>
        public LedSwitchAssignerControlViewModel ZoomModeButton { get; private set; }

        /// <summary>
        /// The setter skips only a reference-equal dictionary. Changing an entry's IsSelected or
        /// Visibility raises nothing, so the code that changes entries raises the property change
        /// itself.
        /// </summary>
        public Dictionary<AssignerRegularity, OutputRegularityButtonConfiguration>
            OutputRegularityButtonsConfiguration
        {
            get { return outputRegularityButtonsConfiguration; }
            set
            {
                if (value == outputRegularityButtonsConfiguration)
                {
                    return;
                }

                outputRegularityButtonsConfiguration = value;
                OnPropertyChanged(nameof(OutputRegularityButtonsConfiguration));
            }
        }

        /// <summary>
        /// Width is the number of banks per row and Height the number of rows. A different value
        /// recomputes the banks to fit, the fitted flags and the paging. No property change is
        /// raised here.
        /// </summary>
        public Size ScreenBanksSizeNumber
        {
            get { return screenBanksSizeNumber; }
            set
            {
                if (screenBanksSizeNumber == value)
                {
                    return;
                }

                screenBanksSizeNumber = value;
                updateScreenLayout();
            }
        }

        /// <summary>
        /// Set only by outputRegularityChanged from the lit button's long legend, followed by an
        /// explicit property change.
        /// </summary>
        public string SelectedOutputTypeLegend { get; private set; }

        /// <summary>
        /// Rebuilt per view through BuildPagingSet whenever a paging minimum or maximum changes,
        /// and its active page is refreshed whenever a page value changes.
        /// </summary>
        public OverviewNavigationViewModel OverviewNavigation { get; private set; }

        /// <summary>
        /// Each view has a page value plus a minimum and maximum. Page values are 1-based, and 0
        /// means not yet assigned. Limit changes rebuild the navigation set, and value changes
        /// re-apply the page to the banks.
        /// </summary>
        public IntAssignerControlViewModel OverviewNoPaddingPaging { get; } =
            new IntAssignerControlViewModel(0);

        public IntAssignerControlViewModel OverviewNoPaddingPagingMin { get; } =
            new IntAssignerControlViewModel(0);

        public IntAssignerControlViewModel OverviewNoPaddingPagingMax { get; } =
            new IntAssignerControlViewModel(0);

        public IntAssignerControlViewModel InputPaging { get; } = new IntAssignerControlViewModel(0);

        public IntAssignerControlViewModel InputPagingMin { get; } = new IntAssignerControlViewModel(0);

        public IntAssignerControlViewModel InputPagingMax { get; } = new IntAssignerControlViewModel(0);

        public IntAssignerControlViewModel OutputPaging { get; } = new IntAssignerControlViewModel(0);

        public IntAssignerControlViewModel OutputPagingMin { get; } = new IntAssignerControlViewModel(0);

        public IntAssignerControlViewModel OutputPagingMax { get; } = new IntAssignerControlViewModel(0);

        public IntAssignerControlViewModel TilePaging { get; } = new IntAssignerControlViewModel(0);

        public IntAssignerControlViewModel TilePagingMin { get; } = new IntAssignerControlViewModel(0);

        public IntAssignerControlViewModel TilePagingMax { get; } = new IntAssignerControlViewModel(0);

        public IntAssignerControlViewModel RemoteTilePaging { get; } = new IntAssignerControlViewModel(0);

        public IntAssignerControlViewModel RemoteTilePagingMin { get; } = new IntAssignerControlViewModel(0);

        public IntAssignerControlViewModel RemoteTilePagingMax { get; } = new IntAssignerControlViewModel(0);

        /// <summary>
        /// Stops the select switches from being assigned to "PathLink" again while the link mode
        /// moves between non-Copy values.
        /// </summary>
        private bool isPathLinkAssigned;

        /// <summary>
        /// Created once on the first MakeInitialAssignments; its DisplayChanged event delivers the
        /// layer metadata to metadataAssigned.
        /// </summary>
        private AutoEventAssignerControl layerMetadataHelper;

        /// <summary>
        /// A copy of the last metadata list received; null until the first delivery, in which case
        /// the tile paths leave the page maximum alone and empty the slots.
        /// </summary>
        private List<LayerMetadata> layerMetadata;

        /// <summary>
        /// True only when the number of banks to fit equals the default for the current zoom state
        /// (20, or 4 in zoom). Tile slots are then laid out tile-per-column in rows of
        /// numberOfBanksPerRow instead of spreading across all tiles.
        /// </summary>
        private bool wrapVertical;

        /// <summary>
        /// Lowest valid page number; a page value below it has not been assigned yet and is not
        /// re-applied.
        /// </summary>
        private const int packageCount = 1;

        /// <summary>
        /// Default grid of 4 banks per row by 5 rows, which is 20 banks.
        /// </summary>
        private Size screenBanksSizeNumber = new Size(4, 5);

        /// <summary>
        /// Regulars per bank; a page holds banks to fit × 12 regulars, so 20 banks give 240 and the
        /// 4 zoom banks give 48.
        /// </summary>
        private const int stackSize = 12;

        private int numberOfBanksToFit;

        private int numberOfBanksPerRow;

        private int numberOfRegularsPerPage;

        private OverviewLayer overviewLayer;

        private InputLayer inputLayer;

        private OutputLayer outputLayer;

        /// <summary>
        /// Configuration code of the selected output type, passed to LayerManager.GetLayer as a
        /// layer name and sent to every bank as its layer code.
        /// </summary>
        private string currentOutputLayerCode;

        private Dictionary<AssignerRegularity, OutputRegularityButtonConfiguration>
            outputRegularityButtonsConfiguration;

        /// <summary>
        /// Key is (tile id, tile name) and value is the tile's row. Tiles whose row is 3 are listed
        /// for the remote tile view, and all other channel tiles for the tile view. Filled once
        /// from the hardware configuration.
        /// </summary>
        private Dictionary<Tuple<int, string>, int> channelTileRows;

        #endregion

        #region constructors

        /// <summary>
        /// Order matters here: the layout fields must be set before banks are flagged as fitted,
        /// and every handler is attached only after all controls and the layer references exist.
        /// </summary>
        public ContextTableDriveConverter()
        {
            // Starts with the non-zoom defaults: 4 per row, 20 banks to fit and 240 regulars per
            // page.
            setDefaultBanksToFit(false);

            // Always true at this point, since the defaults just set 20 banks to fit.
            wrapVertical = this.numberOfBanksToFit == 20;

            // Setup banks
            AddChildren(
                Banks = Enumerable.Range(1, 53).Select(i => new MemoryLayoutDriveConverter(i))
                    .BuildReadOnlyObservableCollection());
            // Flags banks 1 to 20 as fitted; updateScreenLayout later recomputes these flags from
            // each bank's Number.
            Banks.Take(this.numberOfBanksToFit).ForEach(b => b.IsBankFittedOnScreen = true);

            // Setup output view select related functionality
            AddChildren(
                OverviewViewNoPadding,
                InputView,
                OutputView,
                TileView,
                RemoteTileView,
                OutputAll,
                OutputPerAux,
                OutputPerMaster,
                OutputPerStem,
                OutputPerVca,
                OutputPerMatrixChan,
                OutputPerSoloChan,
                ExternalWindowSelectOverview,
                OverviewNoPaddingPaging,
                OverviewNoPaddingPagingMin,
                OverviewNoPaddingPagingMax,
                InputPaging,
                InputPagingMin,
                InputPagingMax,
                OutputPaging,
                OutputPagingMin,
                OutputPagingMax,
                TilePaging,
                TilePagingMin,
                TilePagingMax,
                RemoteTilePaging,
                RemoteTilePagingMin,
                RemoteTilePagingMax,
                OverviewScreenControlsLinkMode = new EnumAssignerControlViewModel<PathLinkMode>(),
                ZoomModeButton = new LedSwitchAssignerControlViewModel());

            // Nothing assigns the path link at start; the first value delivered for the link mode
            // control does it.
            OverviewScreenControlsLinkMode.ValueChanged +=
                overviewScreenControlsLinkModeChangedAfterMetadataSet;

            // Configure output regularity selection
            OutputRegularityButtonsConfiguration =
                new Dictionary<AssignerRegularity, OutputRegularityButtonConfiguration>
                {
                    {
                        AssignerRegularity.NotSet,
                        new OutputRegularityButtonConfiguration(OutputAll.BoolLedState, Visibility.Visible, true, "Output")
                    },
                    {
                        AssignerRegularity.PerAux,
                        new OutputRegularityButtonConfiguration(OutputPerAux.BoolLedState, Visibility.Visible, true, "OutputPerAux")
                    },
                    {
                        AssignerRegularity.PerMaster,
                        new OutputRegularityButtonConfiguration(OutputPerMaster.BoolLedState, Visibility.Visible, true, "OutputPerMaster")
                    },
                    {
                        AssignerRegularity.PerStem,
                        new OutputRegularityButtonConfiguration(OutputPerStem.BoolLedState, Visibility.Visible, true, "OutputPerStem")
                    },
                    {
                        AssignerRegularity.PerVca,
                        new OutputRegularityButtonConfiguration(OutputPerVca.BoolLedState, Visibility.Visible, true, "OutputPerVca")
                    },
                    {
                        AssignerRegularity.PerMatrixChan,
                        new OutputRegularityButtonConfiguration(OutputPerMatrixChan.BoolLedState, Visibility.Visible, true, "OutputPerMatrixChan")
                    },
                    {
                        AssignerRegularity.PerSoloChan,
                        new OutputRegularityButtonConfiguration(OutputPerSoloChan.BoolLedState, Visibility.Visible, true, "OutputPerSoloChan")
                    }
                };

            // Store the initial process layer code and subscribe to changes
            currentOutputLayerCode =
                OutputRegularityButtonsConfiguration[AssignerRegularity.NotSet].ConfigurationCode;
            // If a layer is missing, the error is logged and its change handler is not attached.
            // Later paging for that view then finds a null layer, logs it and leaves its maximum
            // unchanged.
            overviewLayer = LayerManager.Instance.GetLayer("OverviewNoPadding") as OverviewLayer;
            if (overviewLayer != null)
            {
                overviewLayer.OnLayerChanged += overviewLayerChangedAfterValueChange;
            }
            else
            {
                seeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "Root: Overview layer not found!");
            }

            inputLayer = LayerManager.Instance.GetLayer("Input") as InputLayer;
            if (inputLayer != null)
            {
                inputLayer.OnLayerChanged += inputLayerChangedAfterValueChange;
            }
            else
            {
                seeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "Root: Input layer not found!");
            }

            outputLayer = LayerManager.Instance.GetLayer("Output") as OutputLayer;
            if (outputLayer != null)
            {
                outputLayer.OnLayerChanged += outputLayerChangedAfterValueChange;
                // Run once now, so that per-regularity buttons without any paths on the output
                // layer start collapsed; after this it runs on every output layer change.
                updateOutputRegularityButtonVisibility();
            }
            else
            {
                seeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "Root: Output layer not found!");
            }

            // Init overview navigation object
            OverviewNavigation = new OverviewNavigationViewModel(8);

            // Setup output view select related functionality
            ExternalWindowSelectOverview.BoolLedStateChanged += externalWindowSelectOverviewChanged;
            // All five view LEDs share one handler, which looks at which LED is lit rather than at
            // the sender.
            OverviewViewNoPadding.BoolLedStateChanged += processLayoutSelectionAfterContainerChange;
            InputView.BoolLedStateChanged += processLayoutSelectionAfterContainerChange;
            OutputView.BoolLedStateChanged += processLayoutSelectionAfterContainerChange;
            TileView.BoolLedStateChanged += processLayoutSelectionAfterContainerChange;
            RemoteTileView.BoolLedStateChanged += processLayoutSelectionAfterContainerChange;

            // Update paging when min or max values change
            OverviewNoPaddingPagingMin.IntValueChanged += overviewNoPaddingPagingLimitsChanged;
            // The minimum and maximum of a view share one handler, which rebuilds that view's page
            // set in the navigation object.
            OverviewNoPaddingPagingMax.IntValueChanged += overviewNoPaddingPagingLimitsChanged;
            InputPagingMin.IntValueChanged += inputPagingLimitsChanged;
            InputPagingMax.IntValueChanged += inputPagingLimitsChanged;
            OutputPagingMin.IntValueChanged += outputPagingLimitsChanged;
            OutputPagingMax.IntValueChanged += outputPagingLimitsChanged;
            TilePagingMin.IntValueChanged += tilePagingLimitsChanged;
            TilePagingMax.IntValueChanged += tilePagingLimitsChanged;
            RemoteTilePagingMin.IntValueChanged += remoteTilePagingLimitsChanged;
            RemoteTilePagingMax.IntValueChanged += remoteTilePagingLimitsChanged;

            // Update overview object and property when paging values change
            OverviewNoPaddingPaging.IntValueChanged += overviewPagingCache_IntValueChanged;
            // All five page values share one handler. It reads the page from whichever control
            // fired, unless a tile view is lit, in which case it rebuilds the tile slots from the
            // tile paging instead.
            InputPaging.IntValueChanged += overviewPagingCache_IntValueChanged;
            OutputPaging.IntValueChanged += overviewPagingCache_IntValueChanged;
            TilePaging.IntValueChanged += overviewPagingCache_IntValueChanged;
            RemoteTilePaging.IntValueChanged += overviewPagingCache_IntValueChanged;

            // Setup output select related functionality
            OutputAll.BoolLedStateChanged += outputRegularityChanged;
            // All seven output type buttons share one handler, which only acts while the output
            // view is lit.
            OutputPerAux.BoolLedStateChanged += outputRegularityChanged;
            OutputPerMaster.BoolLedStateChanged += outputRegularityChanged;
            OutputPerStem.BoolLedStateChanged += outputRegularityChanged;
            OutputPerVca.BoolLedStateChanged += outputRegularityChanged;
            OutputPerMatrixChan.BoolLedStateChanged += outputRegularityChanged;
            OutputPerSoloChan.BoolLedStateChanged += outputRegularityChanged;

            // Setup zoom control related functionality
            ZoomModeButton.BoolLedStateChanged += zoomModeButtonChangedAfterMetadataSet;
        }

        #endregion

        #region methods

        /// <summary>
        /// Binds the controls to assigner function names in three scopes: per console with regular
        /// 0, per console with regular 2, and per surface with regular 0. base.Load runs first.
        /// </summary>
        public override void Load()
        {
            base.Load();

            // Assign root parameters
            using (var assigner =
                new AssignerScope
                {
                    Regularity = AssignerRegularity.PerConsole, Regular = 0
                })
            {
                // The external window selector is the only control bound in this scope.
                assigner.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>
                        {{ExternalWindowSelectOverview, "ExternalWindowSelectOverview"}});
            }

            // Assign Overview parameters
            using (var assigner =
                new AssignerScope {Regularity = AssignerRegularity.PerConsole, Regular = 2})
            {
                // The link mode control is bound with regular 2; its first value triggers the path
                // link assignment through its ValueChanged handler.
                assigner.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>
                        {{OverviewScreenControlsLinkMode, "OverviewScreenControls.LinkMode"}});
            }

            // Assign surface parameters
            using (var assigner =
                new AssignerScope {Regularity = AssignerRegularity.PerSurface, Regular = 0})
            {
                // The zoom control is bound directly in the surface scope and not under either
                // prefix below.
                assigner.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string> {{ZoomModeButton, "ZoomModeControl"}});
                // The view selects and all fifteen paging controls are bound in a sub-scope
                // extended with "OverviewRootButtons.".
                using (var subAssigner = assigner.Extend("OverviewRootButtons."))
                {
                    subAssigner.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                    {
                        {OverviewViewNoPadding, "OverviewViewNoPaddingSelectedControl"},
                        {InputView, "InputViewSelectedControl"},
                        {OutputView, "OutputViewSelectedControl"},
                        {TileView, "TileViewSelectedControl"},
                        {RemoteTileView, "RemoteTileViewSelectedControl"},
                        {OverviewNoPaddingPaging, "OverviewNoPaddingPaging"},
                        {OverviewNoPaddingPagingMin, "OverviewNoPaddingPagingMin"},
                        {OverviewNoPaddingPagingMax, "OverviewNoPaddingPagingMax"},
                        {InputPaging, "InputPaging"},
                        {InputPagingMin, "InputPagingMin"},
                        {InputPagingMax, "InputPagingMax"},
                        {OutputPaging, "OutputPaging"},
                        {OutputPagingMin, "OutputPagingMin"},
                        {OutputPagingMax, "OutputPagingMax"},
                        {TilePaging, "TilePaging"},
                        {TilePagingMin, "TilePagingMin"},
                        {TilePagingMax, "TilePagingMax"},
                        {RemoteTilePaging, "RemoteTilePaging"},
                        {RemoteTilePagingMin, "RemoteTilePagingMin"},
                        {RemoteTilePagingMax, "RemoteTilePagingMax"}
                    });
                }

                // The seven output type buttons are bound in a sub-scope extended with
                // "OverviewZoomOutputTypeButtons.".
                using (var subAssigner = assigner.Extend("OverviewZoomOutputTypeButtons."))
                {
                    subAssigner.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                    {
                        {OutputAll, "DisplayOutputAll"},
                        {OutputPerAux, "DisplayOutputPerAux"},
                        {OutputPerMaster, "DisplayOutputPerMaster"},
                        {OutputPerStem, "DisplayOutputPerStem"},
                        {OutputPerVca, "DisplayOutputPerVca"},
                        {OutputPerMatrixChan, "DisplayOutputPerMatrixChan"},
                        {OutputPerSoloChan, "DisplayOutputPerSoloChan"}
                    });
                }
            }
        }

        /// <summary>
        /// Makes the assignments that are in the context table by default.
        /// </summary>
        public void MakeInitialAssignments()
        {
            // The banks make their group assigners first, as Load loads them before the root's own
            // controls: the tree makes a parent's assignments before its children's, and a view,
            // page or metadata value that the groups below bring swaps every bank's layer.
            foreach (var bank in Banks)
            {
                bank.MakeInitialAssignments();
            }

            // Assign Overview controls to overview select function group
            var controlGroupId = new ControlGroupId(
                "OverviewBay",
                AssignerRegularity.PerConsole,
                2,
                0);

            // Each pair below assigns a control group to a function group with the same
            // regularity; every index pair except the first matches between control group and
            // function group.
            var functionGroupId = new FunctionGroupId(
                "OverviewBayFunctions",
                AssignerRegularity.PerConsole,
                0,
                0);
            // This pairing is the only one whose control group and function group use different
            // index pairs: (2, 0) against (0, 0).
            GroupManager.Instance.Assign(controlGroupId, functionGroupId);

            // Assign all controls on the surface itself
            controlGroupId = new ControlGroupId(
                "OverviewSurface",
                AssignerRegularity.PerConsole,
                0,
                1);

            functionGroupId = new FunctionGroupId(
                "OverviewSurfaceFunctions",
                AssignerRegularity.PerConsole,
                0,
                1);
            // The surface pair uses the index pair (0, 1) on both sides, unlike the others.
            GroupManager.Instance.Assign(controlGroupId, functionGroupId);

            // Assign all of the select switches to the overview select function group
            controlGroupId = new ControlGroupId(
                "OverviewRootControlGroup",
                AssignerRegularity.PerSurface,
                0,
                0);

            functionGroupId = new FunctionGroupId(
                "OverviewRootFunctionGroup",
                AssignerRegularity.PerSurface,
                0,
                0);
            // The per-surface root pair covers the view select and paging controls bound in Load
            // under the root buttons prefix.
            GroupManager.Instance.Assign(controlGroupId, functionGroupId);

            // Assign all of the zoom controls to the zoom function group
            controlGroupId = new ControlGroupId(
                "OverviewZoomControlGroup",
                AssignerRegularity.PerSurface,
                0,
                0);

            functionGroupId = new FunctionGroupId(
                "OverviewZoomFunctionGroup",
                AssignerRegularity.PerSurface,
                0,
                0);
            // The zoom pair is per surface; the external window pair that follows is per console.
            GroupManager.Instance.Assign(controlGroupId, functionGroupId);
            controlGroupId = new ControlGroupId(
                "ExternalWindowInfoControlGroup",
                AssignerRegularity.PerConsole,
                0,
                0);

            functionGroupId = new FunctionGroupId(
                "ExternalWindowInfoFunctionGroup",
                AssignerRegularity.PerConsole,
                0,
                0);
            GroupManager.Instance.Assign(controlGroupId, functionGroupId);

            // Create the control for fetching the layer metadata
            if (layerMetadataHelper == null)
            {
                // Guarded by the null check, so a repeated call neither subscribes
                // metadataAssigned a second time nor assigns the helper control again.
                layerMetadataHelper = new AutoEventAssignerControl(
                    "LayerMetadata_HelperCtrl",
                    AssignerRegularity.PerConsole,
                    0,
                    0);
                // The metadata reaches this class only through this event, once the helper is
                // assigned to "LayerManager.Metadata" just below.
                layerMetadataHelper.DisplayChanged += metadataAssigned;

                // Assign the control to the metadata function
                Assigner.TheAssigner.AssignByName(
                    layerMetadataHelper,
                    "LayerManager.Metadata",
                    AssignerRegularity.PerConsole,
                    0,
                    0,
                    AssignerFunctionLocation.Here);
            }
        }

        /// <summary>
        /// When zoom is switched off while the output view shows a per-regularity type, OutputAll
        /// is pressed so the view falls back to all outputs. The layout itself is not recomputed
        /// here.
        /// </summary>
        private void zoomModeButtonChangedAfterMetadataSet(object sender, EventArgs e)
        {
            if (!ZoomModeButton.BoolLedState)
            {
                if (OutputView.BoolLedState && !OutputAll.BoolLedState)
                {
                    OutputAll.SendPress();
                }
            }
        }

        /// <summary>
        /// A Copy value always calls DeAssign, even if nothing was assigned, and clears the flag.
        /// The flag makes any other value assign only on the first change after Copy or after
        /// start.
        /// </summary>
        private void overviewScreenControlsLinkModeChangedAfterMetadataSet(object sender, EventArgs e)
        {
            if (OverviewScreenControlsLinkMode.Value == PathLinkMode.Copy)
            {
                ((SelectSwitchManager) OverviewBankSelectSwitchManager.Instance).DeAssign("PathLink", 0);
                this.isPathLinkAssigned = false;
            }
            else
            {
                if (!this.isPathLinkAssigned)
                {
                    // Assign the overview bank select switches to the path link select switch group
                    ((SelectSwitchManager) OverviewBankSelectSwitchManager.Instance).Assign(
                        "PathLink",
                        0,
                        false,
                        SelectSwitchMode.MultiSelectWithRange,
                        AssignerFunctionLocation.Here,
                        null,
                        null,
                        null);
                    // Set only after the Assign call returns, so an exception there leaves the
                    // flag false and a later value tries again.
                    this.isPathLinkAssigned = true;
                }
            }
        }

        /// <summary>
        /// Ignores event args of any other type. Only the tile views use the metadata at once, and
        /// the other views read nothing from it.
        /// </summary>
        private void metadataAssigned(object sender, ValueEventArgs e)
        {
            if (e is LayerMetadataValueEventArgs metadataValueEventArgs)
            {
                // Copied into a new list, so later changes to the event's collection do not reach
                // the stored metadata.
                this.layerMetadata = new List<LayerMetadata>(metadataValueEventArgs.Metdata);

                // First collect the channel tiles and update the tile paging
                if (TileView.BoolLedState || RemoteTileView.BoolLedState)
                {
                    // Fills the tile cache on first use and sets the lit tile view's page maximum
                    // from the new metadata.
                    handleActivePaging();
                }

                if (TileView.BoolLedState)
                {
                    // Both tile views take the same path; generateMetadataForTileConfig reads
                    // RemoteTileView itself to choose tiles and paging.
                    generateMetadataForTileConfig();
                }
                else if (RemoteTileView.BoolLedState)
                {
                    generateMetadataForTileConfig();
                }
            }
        }

        /// <summary>
        /// Maps each on-screen bank slot to one bank of one tile's layer for the current tile page,
        /// and sends the layer id, bank regular and a description to that slot. Slots without a
        /// match are emptied.
        /// </summary>
        private void generateMetadataForTileConfig()
        {
            // On the first call this creates and fills the tile cache and sets the page maximum.
            // Later calls only recompute the maximum from the current tile list and metadata.
            if (this.channelTileRows == null)
            {
                handleActivePaging();
            }
            else
            {
                this.updateTileConfigBankLayers();
            }

            if (this.channelTileRows != null)
            {
                // These are the requested layer tiles
                var layerTileIds =
                    RemoteTileView.BoolLedState
                        ? this.channelTileRows.Where(p => p.Value == 3).Select(p => p.Key).ToList()
                        : this.channelTileRows.Where(p => p.Value != 3).Select(p => p.Key).ToList();

                // The bank count of the first tile is used for every tile. Without a tile in the
                // chosen list, or without its metadata yet, the slots are emptied.
                var firstTileLayer = this.layerMetadata != null && layerTileIds.Count > 0
                    ? this.layerMetadata.FirstOrDefault(layer => layer.TileId == layerTileIds[0].Item1)
                    : null;
                if (firstTileLayer == null || firstTileLayer.Banks.Count == 0)
                {
                    // Only the on-screen banks are emptied and unhidden; banks past
                    // numberOfBanksToFit keep their last layer code.
                    Banks.Take(this.numberOfBanksToFit).ForEach(b =>
                    {
                        b.ShouldBankBeHiddenWhenNotVisible = false;
                        b.EnableIconAndAddCommand("");
                    });
                    return;
                }
                // Layers of other tiles are assumed to have this many banks; a layer with fewer
                // gives empty slots past its end.
                var numberOfBanksPerLayer = firstTileLayer.Banks.Count;

                var numberOfTileConfigs = layerTileIds.Count;

                // Assign metadata for each bank on the current page
                var j = 0;
                // Slot number on the whole tile grid: for page 2 with 20 banks to fit, slot 0
                // becomes 20 and slot 19 becomes 39.
                for (var bank_i = 0; bank_i < this.numberOfBanksToFit; bank_i++)
                {
                    var bankNumberToLookFor =
                        bank_i + ((RemoteTileView.BoolLedState ? RemoteTilePaging.IntValue : TilePaging.IntValue) - 1) *
                        this.numberOfBanksToFit;
                    var tileConfig = Banks[bank_i];

                    int outputTileIndex;
                    int bankIndex;
                    // Without wrapping, slots go across all tiles first: with 6 tiles, slot 7 is
                    // tile 1, bank 1. With wrapping, the first banksPerLayer × perRow slots take
                    // tiles as columns: with 4 per row and 5 banks, slot 9 is tile 1, bank 2.
                    if (!this.wrapVertical || this.numberOfBanksPerRow >= numberOfTileConfigs ||
                        bankNumberToLookFor < numberOfBanksPerLayer * this.numberOfBanksPerRow)
                    {
                        var divisor = this.wrapVertical ? this.numberOfBanksPerRow : numberOfTileConfigs;
                        outputTileIndex = bankNumberToLookFor % divisor;
                        bankIndex = (int) Math.Floor((double) bankNumberToLookFor / divisor);
                    }
                    else
                    {
                        // Later row blocks move on by whole rows of tiles. With 4 per row and 5
                        // banks per layer, slot 21 gives tile 1 + 4 × 1 = 5 and bank (21 / 4 = 5)
                        // % 5 = 0; slot 22 gives tile 6, past the 6 tiles.
                        outputTileIndex = bankNumberToLookFor % this.numberOfBanksPerRow +
                                          this.numberOfBanksPerRow *
                                          (int) Math.Floor((double) bankNumberToLookFor /
                                                           (numberOfBanksPerLayer * this.numberOfBanksPerRow));
                        bankIndex = (int) Math.Floor((double) bankNumberToLookFor / this.numberOfBanksPerRow) %
                                    numberOfBanksPerLayer;
                    }

                    // An index past the tile list, as in the padding slots of a partly filled row,
                    // gives no request and so an empty slot.
                    var tileRequest = layerTileIds.Count > outputTileIndex ? layerTileIds[outputTileIndex] : null;
                    // Matches the tile id and takes only a layer flagged LayerOnTile; if none
                    // matches, the slot is emptied.
                    var layer = tileRequest != null
                        ? this.layerMetadata.FirstOrDefault(p =>
                            p.TileId.Equals(tileRequest.Item1) && p.LayerOnTile)
                        : null;
                    // No bank when the layer has fewer banks than bankIndex, which covers layers
                    // shorter than the first tile's.
                    var bank = layer != null && layer.Banks.Count > bankIndex
                        ? layer.Banks[bankIndex]
                        : null;
                    // The text is passed on only when tile, layer and bank were all found, so
                    // partial strings are never sent; a full one reads tile name, quoted layer
                    // name with its regular, then quoted bank name with its regular.
                    var propertyString = "";
                    if (tileRequest != null)
                    {
                        propertyString += tileRequest.Item2 + ", ";
                    }

                    if (layer != null)
                    {
                        propertyString +=
                            "'" + layer.LayerName + "' (Layer " + layer.LayerRegular.ToString() + "), ";
                    }

                    if (bank != null)
                    {
                        propertyString +=
                            "'" + bank.BankName + "' (Bank " + bank.BankRegular.ToString() + ")";
                    }

                    if (tileRequest != null && layer != null && bank != null)
                    {
                        tileConfig.EnableIconAndAddCommand(layer.LayerId);
                        tileConfig.DeleteComponentAndAddCommand(bank.BankRegular);
                        tileConfig.ExtractDialogAndAddCommand(propertyString);
                        // Counts the slots filled so far on this page, which the empty-slot branch
                        // compares against the total.
                        j++;
                    }
                    else
                    {
                        // An empty slot is marked to be hidden when not visible only while
                        // wrapping and while fewer slots on this page are filled than tiles ×
                        // banks per layer. For example, 6 tiles × 5 banks gives 30.
                        tileConfig.ShouldBankBeHiddenWhenNotVisible =
                            this.wrapVertical && j < numberOfTileConfigs * numberOfBanksPerLayer;
                        tileConfig.EnableIconAndAddCommand("");
                    }
                }
            }
        }

        /// <summary>
        /// Creates the tile cache on demand and then always recomputes the page maximum for the lit
        /// tile view.
        /// </summary>
        private void handleActivePaging()
        {
            if (this.channelTileRows == null)
            {
                this.channelTileRows = new Dictionary<Tuple<int, string>, int>();
            }

            // Filled only while empty, so tiles added to the hardware configuration later are not
            // picked up. Two channel tiles with the same id and name would make Add throw.
            if (this.channelTileRows.Count == 0)
            {
                // Empty dictionary, populate it with the channel tiles from the hardware configuration
                foreach (var tileConfig in ConsoleHardwareConfigStore.GetTileConfigs().Where(tileConfig =>
                    tileConfig.TileType.IsChannelTileType()))
                {
                    this.channelTileRows.Add(new Tuple<int, string>(tileConfig.Id, tileConfig.Name), tileConfig.Row);
                }
            }

            // Needs the cache to be non-null, which the lines above guarantee.
            this.updateTileConfigBankLayers();
        }

        /// <summary>
        /// Sets TilePagingMax or RemoteTilePagingMax, whichever view is lit, from the number of
        /// tiles shown and the banks per layer of the first tile. The caller must have created
        /// channelTileRows.
        /// </summary>
        private void updateTileConfigBankLayers()
        {
            // These are the requested layer tiles
            var layerTileIds =
                RemoteTileView.BoolLedState
                    ? this.channelTileRows.Where(p => p.Value == 3).Select(p => p.Key).ToList()
                    : this.channelTileRows.Where(p => p.Value != 3).Select(p => p.Key).ToList();

            var numberOfTileConfigs = layerTileIds.Count;
            var totalNumberOfOutputs = 0;

            // Without a tile in the chosen list, or without its metadata yet, the maximum stays.
            var firstTileLayer = this.layerMetadata != null && numberOfTileConfigs > 0
                ? this.layerMetadata.FirstOrDefault(layer => layer.TileId == layerTileIds[0].Item1)
                : null;
            // Returns before any page maximum is set, so the last maximum stays.
            if (firstTileLayer == null)
            {
                return;
            }
            var numberOfBanksPerLayer = firstTileLayer.Banks.Count;

            // When 4 per row exceeds 2 tiles, the grid still holds a full row: 4 × 5 = 20 outputs,
            // which gives 1 page of 20.
            if (this.wrapVertical)
            {
                // While wrapping, the total is rounded out to whole rows of the grid. Example: 4
                // per row, 6 tiles and 5 banks per layer give (6 + 2) * 5 = 40 outputs, so 40
                // / 20 gives 2 pages. Without wrapping, 6 tiles give 6 * 5 = 30 outputs, so 2
                // pages.
                totalNumberOfOutputs = (numberOfBanksPerRow > numberOfTileConfigs
                                           ? numberOfBanksPerRow
                                           : numberOfTileConfigs + (numberOfBanksPerRow - numberOfTileConfigs % numberOfBanksPerRow) % numberOfBanksPerRow) *
                                       numberOfBanksPerLayer;
            }
            else
            {
                // Without wrapping, empty padding slots are not counted, so 5 tiles × 5 banks
                // gives 25 outputs.
                totalNumberOfOutputs = numberOfTileConfigs * numberOfBanksPerLayer;
            }

            // Rounds up to whole pages of banks to fit. A first tile whose layer has no banks
            // gives 0 outputs and a maximum of 0.
            var numberOfSurfacePages = (int) Math.Ceiling((double) totalNumberOfOutputs / numberOfBanksToFit);

            // If neither tile view is lit, the count is worked out but not stored.
            if (TileView.BoolLedState)
            {
                TilePagingMax.RequestSetValue(numberOfSurfacePages);
            }
            else if (RemoteTileView.BoolLedState)
            {
                RemoteTilePagingMax.RequestSetValue(numberOfSurfacePages);
            }
        }

        /// <summary>
        /// Both arguments are unused; paging is recomputed from the layer only while the overview
        /// view is lit.
        /// </summary>
        private void overviewLayerChangedAfterValueChange(int i, int numberOfBanksOnLayer)
        {
            // Overview paging
            if (OverviewViewNoPadding.BoolLedState)
            {
                updateNumberOfPages(overviewLayer, OverviewNoPaddingPaging,
                    OverviewNoPaddingPagingMax);
            }
        }

        /// <summary>
        /// The same as the overview handler, but for the input view and its paging controls.
        /// </summary>
        private void inputLayerChangedAfterValueChange(int i, int numberOfBanksOnLayer)
        {
            // Input paging
            if (InputView.BoolLedState)
            {
                updateNumberOfPages(inputLayer, InputPaging, InputPagingMax);
            }
        }

        /// <summary>
        /// Button visibility is refreshed on every output layer change, but the banks and paging
        /// only while the output view is lit.
        /// </summary>
        private void outputLayerChangedAfterValueChange(int i, int numberOfBanksOnLayer)
        {
            // Update the visibility of the output type buttons
            updateOutputRegularityButtonVisibility();

            // Setup output view related functionality
            if (OutputView.BoolLedState)
            {
                outputRegularityChanged(null, null);
            }
        }

        /// <summary>
        /// Used after the layout changes: recomputes the page maximum of whichever view is lit, or
        /// rebuilds the tile slots for a tile view.
        /// </summary>
        private void updateNumberOfPages()
        {
            // The paging changes if the number of banks to fit changes
            if (OverviewViewNoPadding.BoolLedState)
            {
                updateNumberOfPages(overviewLayer, OverviewNoPaddingPaging,
                    OverviewNoPaddingPagingMax);
            }
            else if (InputView.BoolLedState)
            {
                updateNumberOfPages(inputLayer, InputPaging, InputPagingMax);
            }
            else if (OutputView.BoolLedState)
            {
                // The output view reads its layer by the current output code each time, not from
                // the outputLayer field.
                updateNumberOfPages(
                    (BaseOverviewLayer) LayerManager.Instance.GetLayer(currentOutputLayerCode),
                    OutputPaging, OutputPagingMax);
            }
            else if (TileView.BoolLedState || RemoteTileView.BoolLedState)
            {
                generateMetadataForTileConfig();
            }
        }

        /// <summary>
        /// Sets the page maximum to at least 1: 500 regulars at 240 per page gives ceil(2.08) = 3,
        /// and 0 regulars still gives 1. A null layer is logged and leaves the maximum and banks
        /// unchanged.
        /// </summary>
        private void updateNumberOfPages(IAssignerLayer layer, IntAssignerControlViewModel pagingActive,
            IntAssignerControlViewModel pagingMaximum)
        {
            if (layer == null)
            {
                seeverityTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "UpdatePagingAfterViewSelectChanged: layer null");
                return;
            }

            var numRegulars = layer.GetNumberOfRegulars();
            var maxPagingValue = Math.Max((int) Math.Ceiling((double) numRegulars / this.numberOfRegularsPerPage), 1);
            seeverityTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                $"UpdatePagingAfterViewSelectChanged: Setting {pagingMaximum.LongFunctionLegend} to {maxPagingValue} numRegulars was {numRegulars}");
            // The maximum is requested; any limit change then fires its own IntValueChanged
            // handler, which rebuilds the navigation set.
            pagingMaximum.RequestSetValue(maxPagingValue);
            // This re-applies the current page, so the banks pick up the new page size even when
            // the page number itself did not change. Pages are 1-based: a page value of 0 has not
            // been assigned yet (at the start the view's LED comes first), and its handler applies
            // the page when it comes.
            if (pagingActive.IntValue >= packageCount)
            {
                overviewPagingCache_IntValueChanged(pagingActive, null);
            }
        }

        /// <summary>
        /// Only an IntAssignerControlViewModel sender is handled, so a direct call with any other
        /// sender does nothing.
        /// </summary>
        private void overviewPagingCache_IntValueChanged(object sender, EventArgs e)
        {
            if (!(sender is IntAssignerControlViewModel cache))
            {
                return;
            }

            // The tile views ignore the sender's value and use TilePaging or RemoteTilePaging
            // inside generateMetadataForTileConfig.
            if (TileView.BoolLedState || RemoteTileView.BoolLedState)
            {
                this.generateMetadataForTileConfig();
            }
            else
            {
                // Active paging value has changed so we need to update the banks each tile config is displaying
                foreach (var tileConfig in Banks)
                {
                    // Every bank gets the same first index of the page: page 3 with 20 banks to
                    // fit gives (3 − 1) × 20 = 40, and page 1 gives 0.
                    tileConfig.AttachControlAndAddCommand(
                        (cache.IntValue - 1) * this.numberOfBanksToFit);
                }
            }

            // Update overview navigation page set
            OverviewNavigation.UpdateActivePageValue();
            // Raised on every page change, so the view re-reads the navigation object after its
            // active page is updated.
            OnPropertyChanged(nameof(OverviewNavigation));
        }

        /// <summary>
        /// Selects one output type from the lit buttons, sends its layer code to every bank and
        /// resets the output paging. It is also called with null arguments from other handlers, as
        /// sender and e are unused.
        /// </summary>
        private void outputRegularityChanged(object sender, EventArgs e)
        {
            // Acts only while the output view is lit; the null checks cover calls before the
            // constructor has set the configuration.
            if (this.OutputRegularityButtonsConfiguration == null || Banks == null ||
                !OutputView.BoolLedState)
            {
                return;
            }

            // Clears every selection first, so that exactly one entry is selected after the chain
            // below and the Single lookup cannot fail.
            foreach (var key in OutputRegularityButtonsConfiguration.Keys.ToList())
            {
                OutputRegularityButtonsConfiguration[key].IsSelected = false;
            }

            // Set new output type
            if (OutputPerAux.BoolLedState)
            {
                OutputRegularityButtonsConfiguration[AssignerRegularity.PerAux].IsSelected = true;
                SelectedOutputTypeLegend = OutputPerAux.LongFunctionLegend;
            }
            else if (OutputPerMaster.BoolLedState)
            {
                OutputRegularityButtonsConfiguration[AssignerRegularity.PerMaster].IsSelected = true;
                SelectedOutputTypeLegend = OutputPerMaster.LongFunctionLegend;
            }
            else if (OutputPerStem.BoolLedState)
            {
                OutputRegularityButtonsConfiguration[AssignerRegularity.PerStem].IsSelected = true;
                SelectedOutputTypeLegend = OutputPerStem.LongFunctionLegend;
            }
            else if (OutputPerVca.BoolLedState)
            {
                OutputRegularityButtonsConfiguration[AssignerRegularity.PerVca].IsSelected = true;
                SelectedOutputTypeLegend = OutputPerVca.LongFunctionLegend;
            }
            else if (OutputPerMatrixChan.BoolLedState)
            {
                OutputRegularityButtonsConfiguration[AssignerRegularity.PerMatrixChan].IsSelected = true;
                SelectedOutputTypeLegend = OutputPerMatrixChan.LongFunctionLegend;
            }
            else if (OutputPerSoloChan.BoolLedState)
            {
                OutputRegularityButtonsConfiguration[AssignerRegularity.PerSoloChan].IsSelected = true;
                SelectedOutputTypeLegend = OutputPerSoloChan.LongFunctionLegend;
            }
            else if (OutputAll.BoolLedState)
            {
                OutputRegularityButtonsConfiguration[AssignerRegularity.NotSet].IsSelected = true;
                SelectedOutputTypeLegend = OutputAll.LongFunctionLegend;
            }
            else
            {
                // With nothing lit, all entries stay deselected and the method returns, leaving
                // the legend, the layer code and the banks as they were.
                seeverityTraceSource.TraceEvent(TraceEventType.Error, 0,
                    "Root: OutputTypeSelectionChanged no option selected.");

                return;
            }

            // Raised here because SelectedOutputTypeLegend has a private setter that raises
            // nothing itself.
            OnPropertyChanged(nameof(SelectedOutputTypeLegend));

            // Update the active process layer code
            currentOutputLayerCode = OutputRegularityButtonsConfiguration
                .Single(pair => { return pair.Value.IsSelected; }).Value.ConfigurationCode;

            // Sent to all 53 banks, including those not fitted on screen.
            Banks.ForEach(b => b.EnableIconAndAddCommand(currentOutputLayerCode));

            // Update paging
            updateNumberOfPages((BaseOverviewLayer) LayerManager.Instance.GetLayer(currentOutputLayerCode),
                OutputPaging, OutputPagingMax);
        }

        /// <summary>
        /// Updates the banks, the navigation and the paging for the selected overview view.
        /// </summary>
        private void processLayoutSelectionAfterContainerChange(object sender,
            EventArgs e)
        {
            // Overview and input set every bank's layer code and clear the hidden flag that the
            // tile views may have set, then pick the navigation set and recompute the paging.
            if (OverviewViewNoPadding.BoolLedState)
            {
                Banks.ForEach(p =>
                {
                    p.ShouldBankBeHiddenWhenNotVisible = false;
                    p.EnableIconAndAddCommand("OverviewNoPadding");
                });
                OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.OverviewNoPadding);
                updateNumberOfPages(overviewLayer, OverviewNoPaddingPaging, OverviewNoPaddingPagingMax);
            }
            else if (InputView.BoolLedState)
            {
                Banks.ForEach(tileConfig =>
                {
                    tileConfig.ShouldBankBeHiddenWhenNotVisible = false;
                    tileConfig.EnableIconAndAddCommand("Input");
                });
                OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.Inputs);
                updateNumberOfPages(inputLayer, InputPaging, InputPagingMax);
            }
            else if (OutputView.BoolLedState)
            {
                // Outside zoom mode the output view always shows all outputs, so OutputAll is
                // pressed if it is not already lit.
                if (!ZoomModeButton.BoolLedState)
                {
                    if(!OutputAll.BoolLedState)
                    {
                        OutputAll.SendPress();
                    }
                }
                OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.Outputs);
                // Runs even if the press above has not yet come back as a lit LED; then the
                // previous selection, or the no-option error, applies.
                outputRegularityChanged(null, null);
            }
            else if (TileView.BoolLedState)
            {
                // The tile views leave the layer codes to generateMetadataForTileConfig, which
                // sets them per slot from the metadata.
                OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.Tiles);
                generateMetadataForTileConfig();
            }
            else if (RemoteTileView.BoolLedState)
            {
                OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.RemoteTiles);
                generateMetadataForTileConfig();
            }
            else
            {
                // With no view lit, every bank is given an empty layer code.
                Banks.ForEach(p => p.EnableIconAndAddCommand(string.Empty));
            }
        }

        /// <summary>
        /// Shows a per-regularity button only when the layer named by OutputAll's configuration
        /// code has paths of that regularity. A button hidden while selected presses OutputAll.
        /// </summary>
        private void updateOutputRegularityButtonVisibility()
        {
            var outputAllLayer = (OutputLayer) LayerManager.Instance.GetLayer(
                OutputRegularityButtonsConfiguration[AssignerRegularity.NotSet].ConfigurationCode);
            // The keys are copied before the loop, so the loop does not run over the dictionary's
            // live key collection.
            var keys = new List<AssignerRegularity>(this.OutputRegularityButtonsConfiguration.Keys);
            // Don't modify the output all button visibility
            foreach (var key in keys)
            {
                if (key == AssignerRegularity.NotSet)
                {
                    continue;
                }

                // Update the visibility based on the paths of the output layer
                if (outputAllLayer.GetPathsOfRegularity(key).Any())
                {
                    this.OutputRegularityButtonsConfiguration[key].Visibility = Visibility.Visible;
                }
                else
                {
                    this.OutputRegularityButtonsConfiguration[key].Visibility = Visibility.Collapsed;
                    if (OutputRegularityButtonsConfiguration[key].IsSelected)
                    {
                        // Select AllOut button
                        OutputAll.SendPress();
                    }
                }
            }

            // Raised once after the loop, because changing the entries does not raise anything
            // through the property setter.
            OnPropertyChanged(nameof(OutputRegularityButtonsConfiguration));
        }

        /// <summary>
        /// The order is needed: the counts are recomputed first, then banks with Number up to the
        /// new count are flagged, so with 20 to fit, banks 1 to 20 are flagged; then paging.
        /// </summary>
        private void updateScreenLayout()
        {
            updateBanksToFit();
            Banks.ForEach(b => b.IsBankFittedOnScreen = b.Number <= this.numberOfBanksToFit);
            updateNumberOfPages();
        }

        private void updateBanksToFit()
        {
            // A null zoom button counts as zoom off.
            var isZoomMode = ZoomModeButton?.BoolLedState ?? false;
            var width = (int) this.screenBanksSizeNumber.Width;
            var height = (int) this.screenBanksSizeNumber.Height;

            if (ExternalWindowSelectOverview.BoolLedState && height != 0 && width != 0)
            {
                // Capped at the 53 banks that exist: a 5 by 4 window gives 20 and a 10 by 6 window
                // gives 53. Banks per row follows the window's width.
                this.numberOfBanksToFit = Math.Min(width * height, 53);
                this.numberOfRegularsPerPage = this.numberOfBanksToFit * stackSize;
                this.numberOfBanksPerRow = width;
            }
            else
            {
                // A zero width or height, or the external window being unlit, falls back to the
                // defaults for the current zoom state.
                setDefaultBanksToFit(isZoomMode);
            }

            // Wrapping holds only when the count equals the current default. An external 4 by 5 or
            // 5 by 4 grid with zoom off wraps, but a 3 by 3 grid does not.
            this.wrapVertical = this.numberOfBanksToFit == (isZoomMode ? 4 : 20);
        }

        private void setDefaultBanksToFit(bool isZoomMode)
        {
            // Zoom shows 2 per row and 4 banks (48 regulars per page); normal shows 4 per row and
            // 20 banks (240 regulars).
            this.numberOfBanksPerRow = isZoomMode ? 2 : 4;
            this.numberOfBanksToFit = isZoomMode ? 4 : 20;
            this.numberOfRegularsPerPage = this.numberOfBanksToFit * stackSize;
        }

        /// <summary>
        /// The overview and tile views use the Page format with no item count; the input and output
        /// views pass regulars per page.
        /// </summary>
        private void overviewNoPaddingPagingLimitsChanged(object sender, EventArgs e)
        {
            OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.OverviewNoPadding, OverviewNoPaddingPaging,
                OverviewNoPaddingPagingMin, OverviewNoPaddingPagingMax, OverviewScreenPageFormat.Page, null);
            OnPropertyChanged(nameof(OverviewNavigation));
        }

        private void inputPagingLimitsChanged(object sender, EventArgs e)
        {
            // Inputs always use the Item format, with the current regulars per page for the item
            // numbering.
            OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.Inputs, InputPaging, InputPagingMin,
                InputPagingMax, OverviewScreenPageFormat.Item, this.numberOfRegularsPerPage);
            OnPropertyChanged(nameof(OverviewNavigation));
        }

        private void outputPagingLimitsChanged(object sender, EventArgs e)
        {
            // Items are shown only in zoom mode with a per-regularity type selected; otherwise
            // outputs use pages. For example, zoom with OutputPerAux lit gives Item.
            var pageFormat = ZoomModeButton.BoolLedState && !OutputAll.BoolLedState
                ? OverviewScreenPageFormat.Item
                : OverviewScreenPageFormat.Page;
            OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.Outputs, OutputPaging, OutputPagingMin,
                OutputPagingMax, pageFormat, this.numberOfRegularsPerPage);
            OnPropertyChanged(nameof(OverviewNavigation));
        }

        private void tilePagingLimitsChanged(object sender, EventArgs e)
        {
            OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.Tiles, TilePaging, TilePagingMin,
                TilePagingMax, OverviewScreenPageFormat.Page, null);
            OnPropertyChanged(nameof(OverviewNavigation));
        }

        private void remoteTilePagingLimitsChanged(object sender, EventArgs e)
        {
            // The same as the tile view, but for the remote tile page controls.
            OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.RemoteTiles, RemoteTilePaging,
                RemoteTilePagingMin, RemoteTilePagingMax, OverviewScreenPageFormat.Page, null);
            OnPropertyChanged(nameof(OverviewNavigation));
        }

        private void externalWindowSelectOverviewChanged(object sender, EventArgs e)
        {
            // Switching the external window on or off changes which size rule updateBanksToFit
            // uses, so the whole layout is recomputed.
            updateScreenLayout();
        }

        #endregion
    }
}
