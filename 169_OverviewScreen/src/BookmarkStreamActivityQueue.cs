/*
 * Drives an overview screen of 53 bank view models, choosing which layer each bank shows and which
 * slice of it from the lit state of switch controls. View switches (overview, input, output, tile,
 * remote tile) pick the layer. Page controls pick the slice, and their min and max controls feed
 * page ranges into an OverviewNavigationViewModel. The constructor builds the controls and wires
 * their change events, Load binds them to assigner function names, and MakeInitialAssignments
 * pairs control and function groups and subscribes to layer metadata. Layout fields
 * (banksOnScreen, banksPerRow, stripsPerPage, isStandardLayout) are shared by paging and tile
 * mapping, so the layout must be recalculated before either uses new screen dimensions.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.ViewModel;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Layers;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.GUIUtils;
using PRIRORA.GUIUtils.OverviewGuiUtils;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using AssignerFunctionLocation = PRIRORA.NetworkTypes.AssignerFunctionLocation;
using AssignerRegularity = PRIRORA.NetworkTypes.AssignerRegularity;
using BankMetadata = PRIRORA.NetworkTypes.BankMetadata;
using ControlGroupId = PRIRORA.NetworkTypes.ControlGroupId;
using FunctionGroupId = PRIRORA.NetworkTypes.FunctionGroupId;
using LayerMetadata = PRIRORA.NetworkTypes.LayerMetadata;
using LayerMetadataValueEventArgs = PRIRORA.NetworkTypes.LayerMetadataValueEventArgs;
using PathLinkMode = PRIRORA.NetworkTypes.Enums.PathLinkMode;
using TileTypeExtensions = PRIRORA.NetworkTypes.TileTypeExtensions;
using ValueEventArgs = PRIRORA.NetworkTypes.ValueEventArgs;

namespace OverviewScreen
{
  /// <summary>
  /// Holds the banks and every switch and paging control as children through AddChildren, and
  /// supplies group and metadata setup through MakeInitialAssignments.
  /// </summary>
  public class BookmarkStreamActivityQueue : ContainerViewModel, IMakesInitialAssignments
  {
    /// <summary>
    /// Shared trace source for errors about missing layers or selections and for verbose paging
    /// messages.
    /// </summary>
    private static readonly SeverityTraceSource trace =
      new SeverityTraceSource("Root", SourceLevels.Information);

    /// <summary>
    /// Tracks whether the PathLink select-switch assignment is in place, so OnLinkModeChanged
    /// assigns it once on leaving Unlinked mode and not again on later linked mode changes.
    /// </summary>
    private bool pathLinkAssigned;
    /// <summary>
    /// Helper control created once in MakeInitialAssignments; its DisplayChanged event delivers
    /// layer metadata to OnLayerMetadataChanged.
    /// </summary>
    private AutoEventAssignerControl layerMetadataControl;
    /// <summary>
    /// Latest layer metadata snapshot, replaced on each metadata event; while null, tile mapping
    /// treats every bank as unassigned.
    /// </summary>
    private List<LayerMetadata> layerMetadata;

    /// <summary>
    /// True when the screen shows the default bank count for the current zoom state (20, or 4 when
    /// zoomed); tile mapping and tile page counts then use the row-based grid instead of one column
    /// per tile.
    /// </summary>
    private bool isStandardLayout;

    private const int SingleStrip = 1;
    /// <summary>
    /// Width and height in banks for the external window; it drives the layout only while
    /// ExternalWindowSelectOverview is lit, and its default of 4 x 5 matches the unzoomed 20-bank
    /// layout.
    /// </summary>
    private Size screenBanksSize;
    /// <summary>
    /// Multiplier from banks to strips: stripsPerPage is banksOnScreen times this, so 20 banks give
    /// 240 strips per page.
    /// </summary>
    private const int StripsPerBank = 12;
    /// <summary>
    /// Set by SetDefaultBankLayout or CalculateBankLayout; also bounds which banks are flagged as
    /// fitted and sets the bank offset per page.
    /// </summary>
    private int banksOnScreen;
    private int banksPerRow;
    private int stripsPerPage;
    private OverviewLayer overviewLayer;
    private InputLayer inputLayer;
    private OutputLayer outputLayer;
    /// <summary>
    /// Configuration code of the selected output regularity, used as the layer name given to the
    /// banks and to LayerManager; it starts as the code of the None entry.
    /// </summary>
    private string selectedOutputLayerName;

    /// <summary>
    /// The five view switches are read in a fixed order by OnViewSelectChanged, and the first lit
    /// one decides the view.
    /// </summary>
    private readonly LedSwitchAssignerControlViewModel overviewViewNoPadding =
      new LedSwitchAssignerControlViewModel();

    private readonly LedSwitchAssignerControlViewModel inputView =
      new LedSwitchAssignerControlViewModel();

    private readonly LedSwitchAssignerControlViewModel outputView =
      new LedSwitchAssignerControlViewModel();

    private readonly LedSwitchAssignerControlViewModel tileView =
      new LedSwitchAssignerControlViewModel();

    private readonly LedSwitchAssignerControlViewModel remoteTileView =
      new LedSwitchAssignerControlViewModel();

    /// <summary>
    /// Output type switches; each pairs with one regularity in
    /// OutputRegularityButtonsConfiguration, and OutputAll is the one pressed when a selected type
    /// goes away or zoom is turned off.
    /// </summary>
    private readonly LedSwitchAssignerControlViewModel outputAll =
      new LedSwitchAssignerControlViewModel();

    private readonly LedSwitchAssignerControlViewModel outputPerAux =
      new LedSwitchAssignerControlViewModel();

    private readonly LedSwitchAssignerControlViewModel outputPerMaster =
      new LedSwitchAssignerControlViewModel();

    private readonly LedSwitchAssignerControlViewModel outputPerStem =
      new LedSwitchAssignerControlViewModel();

    private readonly LedSwitchAssignerControlViewModel outputPerVca =
      new LedSwitchAssignerControlViewModel();

    private readonly LedSwitchAssignerControlViewModel outputPerMatrixChan =
      new LedSwitchAssignerControlViewModel();

    private readonly LedSwitchAssignerControlViewModel outputPerSoloChan =
      new LedSwitchAssignerControlViewModel();

    /// <summary>
    /// While lit, CalculateBankLayout sizes the layout from ScreenBanksSizeNumber instead of the
    /// default.
    /// </summary>
    private readonly LedSwitchAssignerControlViewModel externalWindowSelectOverview =
      new LedSwitchAssignerControlViewModel();

    /// <summary>
    /// Fixed set of bank view models numbered 1 to 53, created once in the constructor; only the
    /// first banksOnScreen are flagged as fitted.
    /// </summary>
    private ReadOnlyObservableCollection<PartitionSetActivityQueue> banks;

    private EnumAssignerControlViewModel<PathLinkMode> overviewScreenControlsLinkMode =
      new EnumAssignerControlViewModel<PathLinkMode>();

    private LedSwitchAssignerControlViewModel zoomModeButton =
      new LedSwitchAssignerControlViewModel();

    /// <summary>
    /// Maps each output regularity to its button's selection, visibility and layer configuration
    /// code; the None key is the all-outputs entry.
    /// </summary>
    private Dictionary<AssignerRegularity, OutputRegularityButtonConfiguration> outputRegularityButtonsConfiguration;

    private string selectedOutputTypeLegend;
    private OverviewNavigationViewModel overviewNavigation;

    /// <summary>
    /// Each view has a page control plus min and max controls; page values are treated as 1-based,
    /// and a page below 1 makes UpdatePagingAfterViewSelectChanged do nothing.
    /// </summary>
    private readonly IntAssignerControlViewModel overviewNoPaddingPaging =
      new IntAssignerControlViewModel(0);

    private readonly IntAssignerControlViewModel overviewNoPaddingPagingMin =
      new IntAssignerControlViewModel(0);

    private readonly IntAssignerControlViewModel overviewNoPaddingPagingMax =
      new IntAssignerControlViewModel(0);

    private readonly IntAssignerControlViewModel inputPaging =
      new IntAssignerControlViewModel(0);

    private readonly IntAssignerControlViewModel inputPagingMin =
      new IntAssignerControlViewModel(0);

    private readonly IntAssignerControlViewModel inputPagingMax =
      new IntAssignerControlViewModel(0);

    private readonly IntAssignerControlViewModel outputPaging =
      new IntAssignerControlViewModel(0);

    private readonly IntAssignerControlViewModel outputPagingMin = new IntAssignerControlViewModel(0);

    private readonly IntAssignerControlViewModel outputPagingMax = new IntAssignerControlViewModel(0);

    private readonly IntAssignerControlViewModel tilePaging = new IntAssignerControlViewModel(0);

    private readonly IntAssignerControlViewModel tilePagingMin = new IntAssignerControlViewModel(0);

    private readonly IntAssignerControlViewModel tilePagingMax = new IntAssignerControlViewModel(0);

    private readonly IntAssignerControlViewModel remoteTilePaging = new IntAssignerControlViewModel(0);

    private readonly IntAssignerControlViewModel remoteTilePagingMin = new IntAssignerControlViewModel(0);

    private readonly IntAssignerControlViewModel remoteTilePagingMax = new IntAssignerControlViewModel(0);

    /// <summary>
    /// Channel tiles keyed by (tile id, tile name), with the tile's configured row as value;
    /// entries with row 3 go to the remote tile view and all others to the local tile view.
    /// </summary>
    private Dictionary<Tuple<int, string>, int> tileNames;

    public BookmarkStreamActivityQueue()
    {
      // Starts with the unzoomed default of 20 banks, 4 per row and 240 strips per page, so
      // isStandardLayout starts true.
      SetDefaultBankLayout(false);
      isStandardLayout = (banksOnScreen == 20);
      // Assigned to the field, not the property, so no layout recalculation runs before the
      // controls exist.
      screenBanksSize = new Size(4, 5);

      // All 53 banks exist from the start; views change what the banks display, not how many there
      // are.
      AddChildren(Banks = Enumerable.Range(1, 53)
        .Select(number => new PartitionSetActivityQueue(number)).BuildReadOnlyObservableCollection());

      // Only the first 20 banks start fitted; UpdateBankFittedOnScreen recomputes this whenever
      // the layout is refreshed.
      Banks
        .Take(banksOnScreen)
        .ForEach(bank => bank.IsBankFittedOnScreen = true);

      AddChildren(new ViewModel[]
      {
        overviewViewNoPadding,
        inputView,
        outputView,
        tileView,
        remoteTileView,
        outputAll,
        outputPerAux,
        outputPerMaster,
        outputPerStem,
        outputPerVca,
        outputPerMatrixChan,
        outputPerSoloChan,
        externalWindowSelectOverview,
        overviewNoPaddingPaging,
        overviewNoPaddingPagingMin,
        overviewNoPaddingPagingMax,
        inputPaging,
        inputPagingMin,
        inputPagingMax,
        outputPaging,
        outputPagingMin,
        outputPagingMax,
        tilePaging,
        tilePagingMin,
        tilePagingMax,
        remoteTilePaging,
        remoteTilePagingMin,
        remoteTilePagingMax,

        OverviewScreenControlsLinkMode,
        ZoomModeButton
      });

      // Link mode changes add or remove the PathLink select-switch assignment.
      OverviewScreenControlsLinkMode.ValueChanged += OnLinkModeChanged;

      // Built before the layer lookups because UpdateOutputButtonVisibility reads it;
      // OnOutputTypeSelectionChanged returns early while it is still null.
      OutputRegularityButtonsConfiguration = new Dictionary<AssignerRegularity, OutputRegularityButtonConfiguration>()
      {
        {
          AssignerRegularity.None,
          new OutputRegularityButtonConfiguration(OutputAll.BoolLedState, Visibility.Visible, true,
            "Output")
        },
        {
          AssignerRegularity.Bus,
          new OutputRegularityButtonConfiguration(OutputPerAux.BoolLedState, Visibility.Visible, true,
            "OutputPerAux")
        },
        {
          AssignerRegularity.MainOutAltSpeaker,
          new OutputRegularityButtonConfiguration(OutputPerMaster.BoolLedState, Visibility.Visible, true,
            "OutputPerMaster")
        },
        {
          AssignerRegularity.GroupOut,
          new OutputRegularityButtonConfiguration(OutputPerStem.BoolLedState, Visibility.Visible, true,
            "OutputPerStem")
        },
        {
          AssignerRegularity.MixMinus,
          new OutputRegularityButtonConfiguration(OutputPerVca.BoolLedState, Visibility.Visible, true,
            "OutputPerVca")
        },
        {
          AssignerRegularity.MatrixChannel,
          new OutputRegularityButtonConfiguration(OutputPerMatrixChan.BoolLedState, Visibility.Visible, true,
            "OutputPerMatrixChan")
        },
        {
          AssignerRegularity.SoloChannel,
          new OutputRegularityButtonConfiguration(OutputPerSoloChan.BoolLedState, Visibility.Visible, true,
            "OutputPerSoloChan")
        }
      };

      // The None entry's code also serves as the name of the full output layer that
      // UpdateOutputButtonVisibility looks up.
      selectedOutputLayerName = OutputRegularityButtonsConfiguration[AssignerRegularity.None].ConfigurationCode;

      // A missing or wrongly typed layer leaves the field null and only logs an error; paging then
      // skips that view, because UpdatePagingAfterViewSelectChanged returns on a null layer.
      var overview = (LayerManager.Instance.GetLayer("OverviewNoPadding")) as OverviewLayer;
      if (overview != null)
      {
        overviewLayer = overview;
        overviewLayer.OnLayerChanged += OnOverviewLayerChanged;
      }
      else
      {
        trace.TraceEvent(TraceEventType.Error, 0, "Root: Overview layer not found!");
      }

      var input = (LayerManager.Instance.GetLayer("Input")) as InputLayer;
      if (input != null)
      {
        inputLayer = input;
        inputLayer.OnLayerChanged += OnInputLayerChanged;
      }
      else
      {
        trace.TraceEvent(TraceEventType.Error, 0, "Root: Input layer not found!");
      }

      var output = (LayerManager.Instance.GetLayer("Output")) as OutputLayer;
      if (output != null)
      {
        outputLayer = output;
        outputLayer.OnLayerChanged += OnOutputLayerChanged;
        // Hides output type buttons whose regularity has no paths in the output layer before any
        // output view is shown.
        UpdateOutputButtonVisibility();
      }
      else
      {
        trace.TraceEvent(TraceEventType.Error, 0, "Root: Output layer not found!");
      }

      // Created before the paging handlers are attached, because every paging and range handler
      // calls into it.
      OverviewNavigation = new OverviewNavigationViewModel(8);

      //Event handlers view selection
      ExternalWindowSelectOverview.BoolLedStateChanged += OnExternalWindowSelectChanged;

      // All five view switches share one handler that works out the whole view again from their
      // lit states.
      OverviewViewNoPadding.BoolLedStateChanged += OnViewSelectChanged;
      InputView.BoolLedStateChanged += OnViewSelectChanged;
      OutputView.BoolLedStateChanged += OnViewSelectChanged;
      TileView.BoolLedStateChanged += OnViewSelectChanged;
      RemoteTileView.BoolLedStateChanged += OnViewSelectChanged;

      // A min or max change rebuilds the navigation paging set for that view only.
      OverviewNoPaddingPagingMin.IntValueChanged += OnOverviewNoPaddingPagingRangeChanged;
      OverviewNoPaddingPagingMax.IntValueChanged += OnOverviewNoPaddingPagingRangeChanged;
      InputPagingMin.IntValueChanged += OnInputPagingRangeChanged;
      InputPagingMax.IntValueChanged += OnInputPagingRangeChanged;
      OutputPagingMin.IntValueChanged += OnOutputPagingRangeChanged;
      OutputPagingMax.IntValueChanged += OnOutputPagingRangeChanged;
      TilePagingMin.IntValueChanged += OnTilePagingRangeChanged;
      TilePagingMax.IntValueChanged += OnTilePagingRangeChanged;
      RemoteTilePagingMin.IntValueChanged += OnRemoteTilePagingRangeChanged;
      RemoteTilePagingMax.IntValueChanged += OnRemoteTilePagingRangeChanged;

      //Event handlers paging selection
      OverviewNoPaddingPaging.IntValueChanged += OnPagingChanged;
      // Every page control shares OnPagingChanged, which reads the new page number from the
      // sender.
      InputPaging.IntValueChanged += OnPagingChanged;
      OutputPaging.IntValueChanged += OnPagingChanged;
      TilePaging.IntValueChanged += OnPagingChanged;
      RemoteTilePaging.IntValueChanged += OnPagingChanged;

      //Event handlers output buttons
      OutputAll.BoolLedStateChanged += OnOutputTypeSelectionChanged;
      // Every output type switch reruns the selection logic, which ignores changes unless the
      // output view is lit.
      OutputPerAux.BoolLedStateChanged += OnOutputTypeSelectionChanged;
      OutputPerMaster.BoolLedStateChanged += OnOutputTypeSelectionChanged;
      OutputPerStem.BoolLedStateChanged += OnOutputTypeSelectionChanged;
      OutputPerVca.BoolLedStateChanged += OnOutputTypeSelectionChanged;
      OutputPerMatrixChan.BoolLedStateChanged += OnOutputTypeSelectionChanged;
      OutputPerSoloChan.BoolLedStateChanged += OnOutputTypeSelectionChanged;
      // This handler only handles the OutputAll fallback; the bank layout reads the zoom state the
      // next time CalculateBankLayout runs.
      ZoomModeButton.BoolLedStateChanged += OnZoomModeChanged;
    }

    public LedSwitchAssignerControlViewModel OverviewViewNoPadding
    {
      get { return overviewViewNoPadding; }
    }

    public LedSwitchAssignerControlViewModel InputView
    {
      get { return inputView; }
    }

    public LedSwitchAssignerControlViewModel OutputView
    {
      get { return outputView; }
    }

    public LedSwitchAssignerControlViewModel TileView
    {
      get { return tileView; }
    }

    public LedSwitchAssignerControlViewModel RemoteTileView
    {
      get { return remoteTileView; }
    }

    public LedSwitchAssignerControlViewModel OutputAll
    {
      get { return outputAll; }
    }

    public LedSwitchAssignerControlViewModel OutputPerAux
    {
      get { return outputPerAux; }
    }

    public LedSwitchAssignerControlViewModel OutputPerMaster
    {
      get { return outputPerMaster; }
    }

    public LedSwitchAssignerControlViewModel OutputPerStem
    {
      get { return outputPerStem; }
    }

    public LedSwitchAssignerControlViewModel OutputPerVca
    {
      get { return outputPerVca; }
    }

    public LedSwitchAssignerControlViewModel OutputPerMatrixChan
    {
      get { return outputPerMatrixChan; }
    }

    public LedSwitchAssignerControlViewModel OutputPerSoloChan
    {
      get { return outputPerSoloChan; }
    }

    public LedSwitchAssignerControlViewModel ExternalWindowSelectOverview
    {
      get { return externalWindowSelectOverview; }
    }

    public ReadOnlyObservableCollection<PartitionSetActivityQueue> Banks
    {
      get
      {
        return banks;
      }
      private set
      {
        banks = value;
      }
    }

    public EnumAssignerControlViewModel<PathLinkMode> OverviewScreenControlsLinkMode
    {
      get
      {
        return overviewScreenControlsLinkMode;
      }
      private set
      {
        overviewScreenControlsLinkMode = value;
      }
    }

    public LedSwitchAssignerControlViewModel ZoomModeButton
    {
      get
      {
        return zoomModeButton;
      }
      private set
      {
        zoomModeButton = value;
      }
    }

    public Dictionary<AssignerRegularity, OutputRegularityButtonConfiguration> OutputRegularityButtonsConfiguration
    {
      get
      {
        return outputRegularityButtonsConfiguration;
      }
      set
      {
        // Reference comparison: changes made inside the current dictionary raise no notification
        // here, so UpdateOutputButtonVisibility raises it itself.
        if (value == outputRegularityButtonsConfiguration)
        {
          return;
        }
        outputRegularityButtonsConfiguration = value;
        OnPropertyChanged("OutputRegularityButtonsConfiguration");
      }
    }

    public Size ScreenBanksSizeNumber
    {
      get
      {
        return screenBanksSize;
      }
      set
      {
        // An equal size is ignored; a new size recalculates the layout, refits the banks and
        // refreshes paging for the active view.
        if (screenBanksSize == value)
        {
          return;
        }
        screenBanksSize = value;
        UpdateScreenBanks();
      }
    }

    public string SelectedOutputTypeLegend
    {
      get
      {
        return selectedOutputTypeLegend;
      }
      // No change notification here; OnOutputTypeSelectionChanged raises it after choosing the
      // legend.
      private set
      {
        selectedOutputTypeLegend = value;
      }
    }

    public OverviewNavigationViewModel OverviewNavigation
    {
      get
      {
        return overviewNavigation;
      }
      private set
      {
        overviewNavigation = value;
      }
    }

    public IntAssignerControlViewModel OverviewNoPaddingPaging
    {
      get { return overviewNoPaddingPaging; }
    }

    public IntAssignerControlViewModel OverviewNoPaddingPagingMin
    {
      get { return overviewNoPaddingPagingMin; }
    }

    public IntAssignerControlViewModel OverviewNoPaddingPagingMax
    {
      get { return overviewNoPaddingPagingMax; }
    }

    public IntAssignerControlViewModel InputPaging
    {
      get { return inputPaging; }
    }

    public IntAssignerControlViewModel InputPagingMin
    {
      get { return inputPagingMin; }
    }

    public IntAssignerControlViewModel InputPagingMax
    {
      get { return inputPagingMax; }
    }

    public IntAssignerControlViewModel OutputPaging
    {
      get { return outputPaging; }
    }

    public IntAssignerControlViewModel OutputPagingMin
    {
      get { return outputPagingMin; }
    }

    public IntAssignerControlViewModel OutputPagingMax
    {
      get { return outputPagingMax; }
    }

    public IntAssignerControlViewModel TilePaging
    {
      get { return tilePaging; }
    }

    public IntAssignerControlViewModel TilePagingMin
    {
      get { return tilePagingMin; }
    }

    public IntAssignerControlViewModel TilePagingMax
    {
      get { return tilePagingMax; }
    }

    public IntAssignerControlViewModel RemoteTilePaging
    {
      get { return remoteTilePaging; }
    }

    public IntAssignerControlViewModel RemoteTilePagingMin
    {
      get { return remoteTilePagingMin; }
    }

    public IntAssignerControlViewModel RemoteTilePagingMax
    {
      get { return remoteTilePagingMax; }
    }

    public override void Load()
    {
      // The base load runs first; each control is then bound by name inside an AssignerScope that
      // gives its regularity and regular number.
      base.Load();

      using (var scope = new AssignerScope { Regularity = AssignerRegularity.System, Regular = 0 })
      {
        scope.BuildAssignerControls(
          new Dictionary<IBuildsAssignerControl, string>
          {
            {ExternalWindowSelectOverview, "ExternalWindowSelectOverview"}
          });
      }

      // Bay scope with regular 2, the same as the OverviewBay control group assigned in
      // MakeInitialAssignments.
      using (var scope = new AssignerScope
      {
        Regularity = AssignerRegularity.Bay,
        Regular = 2
      })
      {
        scope.BuildAssignerControls(
          new Dictionary<IBuildsAssignerControl, string>
          {
            {OverviewScreenControlsLinkMode, "OverviewScreenControls.LinkMode"}
          });
      }

      // Block scope with regular 0 for zoom, plus subscopes for the view, paging and output type
      // controls.
      using (var scope = new AssignerScope { Regularity = AssignerRegularity.Block, Regular = 0 })
      {
        scope.BuildAssignerControls(
          new Dictionary<IBuildsAssignerControl, string>
          {
            {
              ZoomModeButton, "ZoomModeControl"
            }
          });

        // Controls in this subscope are built under the OverviewRootButtons. prefix, so each name
        // below is relative to it.
        using (var subscope = scope.Extend("OverviewRootButtons."))
        {
          subscope.BuildAssignerControls(
            new Dictionary<IBuildsAssignerControl, string>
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

        // Output type buttons are built under their own OverviewZoomOutputTypeButtons. prefix.
        using (var subscope = scope.Extend("OverviewZoomOutputTypeButtons."))
        {
          subscope.BuildAssignerControls(
            new Dictionary<IBuildsAssignerControl, string>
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

    public void MakeInitialAssignments()
    {
      // Pairs five control groups with function groups through GroupManager; this Bay group uses
      // regular 2, the same as the Bay scope in Load.
      var controlGroup = new ControlGroupId("OverviewBay",
        AssignerRegularity.Bay,
        2,
        default(short));
      var functionGroup = new FunctionGroupId("OverviewBayFunctions",
        AssignerRegularity.System,
        default(short),
        default(short));
      GroupManager.Instance.Assign(controlGroup, functionGroup);

      controlGroup = new ControlGroupId("OverviewSurface",
        AssignerRegularity.Block,
        default(short),
        1);
      functionGroup = new FunctionGroupId("OverviewSurfaceFunctions",
        AssignerRegularity.Block,
        default(short),
        1);
      GroupManager.Instance.Assign(controlGroup, functionGroup);

      controlGroup = new ControlGroupId("OverviewRootControlGroup",
        AssignerRegularity.Block,
        default(short),
        default(short));
      functionGroup = new FunctionGroupId("OverviewRootFunctionGroup",
        AssignerRegularity.Block,
        default(short),
        default(short));
      GroupManager.Instance.Assign(controlGroup, functionGroup);

      controlGroup = new ControlGroupId("OverviewZoomControlGroup",
        AssignerRegularity.Block,
        default(short),
        default(short));
      functionGroup = new FunctionGroupId("OverviewZoomFunctionGroup",
        AssignerRegularity.Block,
        default(short),
        default(short));
      GroupManager.Instance.Assign(controlGroup, functionGroup);

      controlGroup = new ControlGroupId("ExternalWindowInfoControlGroup",
        AssignerRegularity.System,
        default(short),
        default(short));
      functionGroup = new FunctionGroupId("ExternalWindowInfoFunctionGroup",
        AssignerRegularity.System,
        default(short),
        default(short));
      GroupManager.Instance.Assign(controlGroup, functionGroup);

      // The null check means repeated calls create the helper and hook DisplayChanged only once,
      // so metadata events are not handled twice.
      if (layerMetadataControl == null)
      {
        layerMetadataControl =
          new AutoEventAssignerControl("LayerMetadata_HelperCtrl", AssignerRegularity.LayerEach, 0, 0);

        layerMetadataControl.DisplayChanged += OnLayerMetadataChanged;

        // Binds the helper to the layer manager's metadata function, whose display changes then
        // reach OnLayerMetadataChanged.
        Assigner.TheAssigner.AssignByName(layerMetadataControl, "LayerManager.Metadata",
          AssignerRegularity.System, 0, 0, AssignerFunctionLocation.Core);
      }
    }

    private void OnZoomModeChanged(object sender, EventArgs e)
    {
      // Acts only when zoom has been turned off while the output view is lit and OutputAll is not;
      // OutputAll is then pressed.
      if (!ZoomModeButton.BoolLedState && OutputView.BoolLedState && !OutputAll.BoolLedState)
      {
        OutputAll.SendPress();
      }
    }

    private void OnLinkModeChanged(object sender, EventArgs e)
    {
      // Unlinked mode always deassigns and clears the flag; any other mode assigns PathLink only
      // if it is not already assigned, so moving between linked modes makes no extra assignment.
      if (OverviewScreenControlsLinkMode.Value == PathLinkMode.Unlinked)
      {
        OverviewBankSelectSwitchManager.Instance.DeAssign("PathLink", 0);
        pathLinkAssigned = false;
      }
      else
      {
        if (!pathLinkAssigned)
        {
          OverviewBankSelectSwitchManager.Instance.Assign("PathLink",
            0, false,
            SelectSwitchManager.SelectSwitchMode.All, AssignerFunctionLocation.Core);
          pathLinkAssigned = true;
        }
      }
    }

    private void OnLayerMetadataChanged(object sender, ValueEventArgs args)
    {
      // Other ValueEventArgs types are ignored.
      LayerMetadataValueEventArgs e = args as LayerMetadataValueEventArgs;

      if (e != null)
      {
        // Copied into a new list, so later reads use this snapshot.
        layerMetadata = new List<LayerMetadata>(e.Metdata);

        // Fills the tile table on first use and refreshes the tile page count; banks are remapped
        // only while a tile view is lit.
        BuildTileNames();

        if (TileView.BoolLedState)
        {
          UpdateTileBanks();
        }
        else if (RemoteTileView.BoolLedState)
        {
          UpdateTileBanks();
        }
      }
    }

    /// <summary>
    /// Maps the visible banks onto (tile, layer, bank) positions for the current tile page. Each
    /// on-screen bank index plus the page offset gives a tile index and a bank index within that
    /// tile. That tile's on-tile layer and bank are then loaded into the bank view model.
    /// </summary>
    private void UpdateTileBanks()
    {
      // The first call builds the tile table, which also updates the page max; later calls only
      // refresh the page max.
      if (tileNames == null)
      {
        BuildTileNames();
      }
      else
      {
        UpdateTilePagingMax();
      }

      if (tileNames != null)
      {
        // Row 3 selects remote-view tiles and any other row selects local ones; the order is the
        // dictionary's enumeration order.
        List<Tuple<int, string>> tiles = RemoteTileView.BoolLedState
          ? tileNames
            .Where(entry => entry.Value == 3).Select(entry => entry.Key).ToList()
          : tileNames
            .Where(entry => entry.Value != 3).Select(entry => entry.Key)
            .ToList();
        // The bank count per tile is read from the first tile's metadata and used for every tile.
        LayerMetadata firstTileMetadata = layerMetadata == null || tiles.Count == 0
          ? null
          : layerMetadata.FirstOrDefault(metadata => metadata.TileId == tiles[0].Item1);
        // With no tiles, no metadata or an empty first tile, every bank is cleared with an empty
        // layer name and is not flagged to hide.
        if (firstTileMetadata == null || firstTileMetadata.Banks.Count == 0)
        {
          Banks.ForEach(bank =>
          {
            bank.ShouldBankBeHiddenWhenNotVisible = false;
            bank.OrderFormAndFindStore(string.Empty);
          });
          return;
        }
        int banksPerTile = firstTileMetadata.Banks.Count;
        int tileCount = tiles.Count();

        int assignedBanks = 0;

        for (int bankIndex = 0; bankIndex < banksOnScreen; bankIndex++)
        {
          // Absolute position across pages with 1-based page values; bankIndex 5 on page 2 with 20
          // banks on screen gives index 25.
          int index = bankIndex + ((RemoteTileView.BoolLedState ? RemoteTilePaging.IntValue : TilePaging.IntValue) - 1) *
                         banksOnScreen;
          PartitionSetActivityQueue bank = Banks[bankIndex];

          int tileIndex;
          int tileBankIndex;

          // Standard layout with more tiles than columns: after the first block of banksPerTile
          // rows, tiles continue in further blocks of banksPerRow columns. With banksPerRow 4,
          // banksPerTile 5 and 6 tiles, index 25 gives tileIndex 1 + 4 * floor(25 / 20) = 5 and
          // tileBankIndex floor(25 / 4) % 5 = 1.
          if (isStandardLayout && banksPerRow < tileCount && index >= (banksPerTile * banksPerRow))
          {
            tileIndex = (index % banksPerRow) +
                      (banksPerRow * (int) Math.Floor(index / (double) (banksPerTile * banksPerRow)));
            tileBankIndex = (int) Math.Floor(index / (double) banksPerRow) % banksPerTile;
          }
          else
          {
            // Otherwise tiles are columns: banksPerRow columns in the standard layout, one column
            // per tile in a custom layout. Standard with banksPerRow 4: index 5 gives tileIndex 1
            // and tileBankIndex 1. Custom with 6 tiles: index 5 gives tileIndex 5 and
            // tileBankIndex 0.
            tileIndex = index % (isStandardLayout ? banksPerRow : tileCount);
            tileBankIndex = (int) Math.Floor(index / (double) (isStandardLayout ? banksPerRow : tileCount));
          }

          // A position past the end of the tile list, a tile with no on-tile layer or a bank index
          // past the layer's banks resolves to null and leaves the slot unassigned.
          Tuple<int, string> tile = tiles.Count > tileIndex
            ? tiles[tileIndex]
            : null;
          // layerMetadata cannot be null here, because the early return above needs metadata for
          // the first tile.
          LayerMetadata layer = tile != null
            ? layerMetadata.FirstOrDefault(metadata => metadata.TileId.Equals(tile.Item1) && metadata.LayerOnTile)
            : null;
          BankMetadata bankMetadata = layer != null && layer.Banks.Count > tileBankIndex
            ? layer.Banks[tileBankIndex]
            : null;

          // Builds a label such as "name, 'layer' (Layer n), 'bank' (Bank m)" from whichever parts
          // were found.
          string description = "";

          if (tile != null)
          {
            description += tile.Item2 + ", ";
          }

          if (layer != null)
          {
            description += "'" + layer.LayerName + "' (Layer " + layer.LayerRegular + "), ";
          }

          if (bankMetadata != null)
          {
            description += "'" + bankMetadata.BankName + "' (Bank " + bankMetadata.BankRegular + ")";
          }

          // Only a full match assigns the slot: the layer id first, then the bank regular, then
          // the label; the slot is then counted.
          if (tile != null && layer != null && bankMetadata != null)
          {
            bank.OrderFormAndFindStore(layer.LayerId);
            bank.ChangeToolbarAndFindStore(bankMetadata.BankRegular);
            bank.HideBitmapAndFindStore(description);
            assignedBanks++;
          }
          else
          {
            // In the standard layout, a gap is flagged to hide when not visible while fewer slots
            // on this page have been assigned than tiles.Count times banksPerTile; with 3 tiles of
            // 5 banks, gaps stay flagged until 15 slots are filled.
            bank.ShouldBankBeHiddenWhenNotVisible = isStandardLayout && assignedBanks < (tiles.Count * banksPerTile);
            bank.OrderFormAndFindStore(string.Empty);
          }
        }
      }
    }

    /// <summary>
    /// Creates the table on first use and fills it only while it is empty, so later calls reuse the
    /// first read of the hardware configuration; only channel tile types are kept.
    /// </summary>
    private void BuildTileNames()
    {
      if (tileNames == null)
      {
        tileNames = new Dictionary<Tuple<int, string>, int>();
      }

      if (tileNames.Count == 0)
      {
        foreach (TileConfig config in ConsoleHardwareConfigStore.GetTileConfigs().Where(
          tileConfig => TileTypeExtensions.IsChannelTileType(tileConfig.TileType)))
        {
          // Dictionary.Add throws if an (id, name) pair repeats.
          tileNames.Add(new Tuple<int, string>(config.Id, config.Name), config.Row);
        }
      }

      // Runs on every call, even when the table was already filled.
      UpdateTilePagingMax();
    }

    /// <summary>
    /// Checks the view switches in the order overview, input, output, tile, remote tile; the first
    /// lit one decides what every bank shows, and with none lit every bank gets an empty layer
    /// name.
    /// </summary>
    private void OnViewSelectChanged(object sender, EventArgs e)
    {
      if (OverviewViewNoPadding.BoolLedState)
      {
        // Fixed-layer views show every bank unhidden with the same layer name; paging then gives
        // each bank its offset.
        Banks.ForEach(bank =>
        {
          bank.ShouldBankBeHiddenWhenNotVisible = false;
          bank.OrderFormAndFindStore("OverviewNoPadding");
        });

        OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.OverviewNoPadding);
        UpdatePagingAfterViewSelectChanged(overviewLayer, OverviewNoPaddingPaging, OverviewNoPaddingPagingMax);
      }
      else if (InputView.BoolLedState)
      {
        Banks.ForEach(bank =>
        {
          bank.ShouldBankBeHiddenWhenNotVisible = false;
          bank.OrderFormAndFindStore("Input");
        });

        OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.Input);
        UpdatePagingAfterViewSelectChanged(inputLayer, InputPaging, InputPagingMax);
      }
      else if (OutputView.BoolLedState)
      {
        // Entering the output view unzoomed with no type lit presses OutputAll; the type handler
        // is then called directly with null arguments, so banks and paging update even if no
        // switch event follows.
        if (!ZoomModeButton.BoolLedState && !OutputAll.BoolLedState)
        {
          OutputAll.SendPress();
        }
        OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.BarControl);
        OnOutputTypeSelectionChanged(null, null);
      }
      else if (TileView.BoolLedState)
      {
        // Tile views map banks tile by tile instead of giving all of them one layer name.
        OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.TileView);
        UpdateTileBanks();
      }
      else if (RemoteTileView.BoolLedState)
      {
        OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.RemoteTileView);
        UpdateTileBanks();
      }
      else
      {
        Banks.ForEach(bank => bank.OrderFormAndFindStore(string.Empty));
      }
    }

    /// <summary>
    /// Shows a specific output type button only when the full output layer has paths of its
    /// regularity; the None button is never hidden. If a hidden button is the selected one,
    /// OutputAll is pressed.
    /// </summary>
    private void UpdateOutputButtonVisibility()
    {
      OutputLayer layer = (OutputLayer) LayerManager.Instance.GetLayer(OutputRegularityButtonsConfiguration[AssignerRegularity.None].ConfigurationCode);

      OutputRegularityButtonsConfiguration.Keys.ToList().ForEach(regularity =>
      {
        if (regularity != AssignerRegularity.None)
        {
          if (layer.GetPathsOfRegularity(regularity).Any())
          {
            OutputRegularityButtonsConfiguration[regularity].Visibility = Visibility.Visible;
          }
          else
          {
            OutputRegularityButtonsConfiguration[regularity].Visibility = Visibility.Hidden;
            if (OutputRegularityButtonsConfiguration[regularity].IsSelected)
            {
              OutputAll.SendPress();
            }
          }
        }
      });

      // Visibility is changed on the dictionary's values, so the notification is raised here by
      // hand.
      OnPropertyChanged("OutputRegularityButtonsConfiguration");
    }

    /// <summary>
    /// Rebuilds the output view from the lit output type switches; does nothing unless the output
    /// view is lit.
    /// </summary>
    private void OnOutputTypeSelectionChanged(object sender, EventArgs e)
    {
      if (OutputRegularityButtonsConfiguration == null || Banks == null || !OutputView.BoolLedState)
      {
        return;
      }

      // Every entry is deselected first so that exactly one is set below, which the Single call
      // further down requires.
      OutputRegularityButtonsConfiguration.Keys.ToList().ForEach(DeselectOutputType);

      // Specific types are checked before OutputAll, so when several are lit the first in this
      // order wins; Aux and All both lit selects Aux.
      if (OutputPerAux.BoolLedState)
      {
        OutputRegularityButtonsConfiguration[AssignerRegularity.Bus].IsSelected = true;
        SelectedOutputTypeLegend = OutputPerAux.LongFunctionLegend;
      }
      else if (OutputPerMaster.BoolLedState)
      {
        OutputRegularityButtonsConfiguration[AssignerRegularity.MainOutAltSpeaker].IsSelected = true;
        SelectedOutputTypeLegend = OutputPerMaster.LongFunctionLegend;
      }
      else if (OutputPerStem.BoolLedState)
      {
        OutputRegularityButtonsConfiguration[AssignerRegularity.GroupOut].IsSelected = true;
        SelectedOutputTypeLegend = OutputPerStem.LongFunctionLegend;
      }
      else if (OutputPerVca.BoolLedState)
      {
        OutputRegularityButtonsConfiguration[AssignerRegularity.MixMinus].IsSelected = true;
        SelectedOutputTypeLegend = OutputPerVca.LongFunctionLegend;
      }
      else if (OutputPerMatrixChan.BoolLedState)
      {
        OutputRegularityButtonsConfiguration[AssignerRegularity.MatrixChannel].IsSelected = true;
        SelectedOutputTypeLegend = OutputPerMatrixChan.LongFunctionLegend;
      }
      else if (OutputPerSoloChan.BoolLedState)
      {
        OutputRegularityButtonsConfiguration[AssignerRegularity.SoloChannel].IsSelected = true;
        SelectedOutputTypeLegend = OutputPerSoloChan.LongFunctionLegend;
      }
      else if (OutputAll.BoolLedState)
      {
        OutputRegularityButtonsConfiguration[AssignerRegularity.None].IsSelected = true;
        SelectedOutputTypeLegend = OutputAll.LongFunctionLegend;
      }
      else
      {
        // With nothing lit, the legend, layer name and banks keep their old values, although every
        // entry was deselected above.
        trace.TraceEvent(TraceEventType.Error, 0, "Root: OutputTypeSelectionChanged no option selected.");
        return;
      }

      OnPropertyChanged("SelectedOutputTypeLegend");

      // The chosen regularity's configuration code becomes the layer name shown by every bank and
      // used to size the output paging.
      selectedOutputLayerName = OutputRegularityButtonsConfiguration.Single(
          kvp => kvp.Value.IsSelected)
        .Value.ConfigurationCode;

      Banks.ForEach(ShowSelectedOutputLayer);

      BaseOverviewLayer layer = (BaseOverviewLayer) LayerManager.Instance.GetLayer(selectedOutputLayerName);
      UpdatePagingAfterViewSelectChanged(layer, OutputPaging, OutputPagingMax);
    }

    /// <summary>
    /// Refreshes the page max and bank offsets for whichever view is lit, in the same order as
    /// OnViewSelectChanged; tile views remap instead.
    /// </summary>
    private void UpdatePagingForActiveView()
    {
      if (OverviewViewNoPadding.BoolLedState)
      {
        UpdatePagingAfterViewSelectChanged(overviewLayer, OverviewNoPaddingPaging, OverviewNoPaddingPagingMax);
      }
      else if (InputView.BoolLedState)
      {
        UpdatePagingAfterViewSelectChanged(inputLayer, InputPaging, InputPagingMax);
      }
      else if (OutputView.BoolLedState)
      {
        BaseOverviewLayer layer = (BaseOverviewLayer) LayerManager.Instance.GetLayer(selectedOutputLayerName);
        UpdatePagingAfterViewSelectChanged(layer, OutputPaging, OutputPagingMax);
      }
      else if (TileView.BoolLedState || RemoteTileView.BoolLedState)
      {
        UpdateTileBanks();
      }
    }

    private void UpdateScreenBanks()
    {
      // Must run first, because fitting the banks and paging both read banksOnScreen and
      // stripsPerPage.
      CalculateBankLayout();
      Banks.ForEach(UpdateBankFittedOnScreen);
      UpdatePagingForActiveView();
    }

    private void CalculateBankLayout()
    {
      // A null zoom button counts as not zoomed.
      bool zoomed = ZoomModeButton?.BoolLedState ?? false;
      int width = (int) screenBanksSize.Width;
      int height = (int) screenBanksSize.Height;

      // The custom size applies only while the external window switch is lit and both dimensions
      // are nonzero, capped at the 53 banks that exist; 6 x 10 gives 53 banks, 636 strips per page
      // and 6 per row.
      if (ExternalWindowSelectOverview.BoolLedState && height != 0 && width != 0)
      {
        banksOnScreen = Math.Min(width * height, 53);
        stripsPerPage = banksOnScreen * StripsPerBank;
        banksPerRow = width;
      }
      else
      {
        SetDefaultBankLayout(zoomed);
      }
      // Standard only when the count equals the default for the zoom state, so an unzoomed 4 x 5
      // external window also counts as standard.
      isStandardLayout = (banksOnScreen == (zoomed ? 4 : 20));
    }

    private void SetDefaultBankLayout(bool zoomed)
    {
      // Unzoomed gives 4 per row, 20 banks and 240 strips; zoomed gives 2 per row, 4 banks and 48
      // strips.
      banksPerRow = zoomed ? 2 : 4;
      banksOnScreen = zoomed ? 4 : 20;
      stripsPerPage = banksOnScreen * StripsPerBank;
    }

    /// <summary>
    /// Computes the tile page count and writes it to the max control of whichever tile view is lit;
    /// returns unchanged when there are no tiles or no metadata for the first tile.
    /// </summary>
    private void UpdateTilePagingMax()
    {
      List<Tuple<int, string>> tiles = RemoteTileView.BoolLedState
        ? tileNames.Where(entry => entry.Value == 3).Select(entry =>
          entry.Key)
          .ToList()
        : tileNames.Where(entry => entry.Value != 3)
          .Select(entry => entry.Key).ToList();

      int tileCount = tiles.Count;
      int totalBanks = 0;
      LayerMetadata firstTileMetadata = layerMetadata == null || tileCount == 0
        ? null
        : layerMetadata.FirstOrDefault(metadata => metadata.TileId == tiles[0].Item1);
      if (firstTileMetadata == null)
      {
        return;
      }
      int banksPerTile = firstTileMetadata.Banks.Count;

      if (isStandardLayout)
      {
        // The standard layout rounds the tile count up to whole rows of banksPerRow, with at least
        // one row. With banksPerRow 4 and 5 banks per tile, 6 tiles give (6 + 2) * 5 = 40 banks,
        // which is 2 pages of 20; 3 tiles give 4 * 5 = 20, which is 1 page.
        totalBanks = (banksPerRow > tileCount ? banksPerRow : tileCount + ((banksPerRow - tileCount % banksPerRow) % banksPerRow)) *
                   banksPerTile;
      }
      else
      {
        // Custom layouts count only real tile banks, so 6 tiles of 5 banks give 30.
        totalBanks = tileCount * banksPerTile;
      }

      int pageCount = (int) Math.Ceiling(totalBanks / (double) banksOnScreen);

      if (TileView.BoolLedState)
      {
        TilePagingMax.RequestSetValue(pageCount);
      }
      else if (RemoteTileView.BoolLedState)
      {
        RemoteTilePagingMax.RequestSetValue(pageCount);
      }
    }

    /// <summary>
    /// The event's arguments are not used; paging is refreshed only while this layer's view is lit.
    /// </summary>
    private void OnOverviewLayerChanged(int first, int second)
    {
      if (OverviewViewNoPadding.BoolLedState)
      {
        UpdatePagingAfterViewSelectChanged(overviewLayer, OverviewNoPaddingPaging, OverviewNoPaddingPagingMax);
      }
    }

    private void OnInputLayerChanged(int first, int second)
    {
      if (InputView.BoolLedState)
      {
        UpdatePagingAfterViewSelectChanged(inputLayer, InputPaging, InputPagingMax);
      }
    }

    private void OnOutputLayerChanged(int first, int second)
    {
      // Button visibility is updated on every output layer change; the bank view is updated only
      // while the output view is lit.
      UpdateOutputButtonVisibility();
      if (OutputView.BoolLedState)
      {
        OnOutputTypeSelectionChanged(null, null);
      }
    }

    /// <summary>
    /// Sets the view's page max from the layer's regular count, then applies the current page
    /// again; skips when the layer is missing or the page is below 1.
    /// </summary>
    private void UpdatePagingAfterViewSelectChanged(IAssignerLayer layer, IntAssignerControlViewModel paging, IntAssignerControlViewModel pagingMax)
    {
      if (layer == null || paging.IntValue < 1)
      {
        trace.TraceEvent(TraceEventType.Verbose, 0, "UpdatePagingAfterViewSelectChanged: layer null or invalid paging value");
        return;
      }

      int numRegulars = layer.GetNumberOfRegulars();
      // At least one page: 500 regulars at 240 strips per page give ceil(2.08) = 3, and 0 regulars
      // give 1.
      int newPageMaxValue = Math.Max((int)Math.Ceiling((double)numRegulars / stripsPerPage), 1);

      trace.TraceEvent(TraceEventType.Verbose, 0,
        string.Format("UpdatePagingAfterViewSelectChanged: Setting {0} to {1} numRegulars was {2}", pagingMax.LongFunctionLegend, newPageMaxValue, numRegulars));
      pagingMax.RequestSetValue(newPageMaxValue);

      // The paging control is passed as sender, so OnPagingChanged reads its page value.
      OnPagingChanged(paging, null);
    }

    /// <summary>
    /// Applies a page: tile views remap through UpdateTileBanks, and other views shift every bank
    /// by whole screens, so page 3 with 20 banks on screen gives offset 40.
    /// </summary>
    private void OnPagingChanged(object sender, EventArgs e)
    {
      IntAssignerControlViewModel vm = sender as IntAssignerControlViewModel;

      // Senders that are not IntAssignerControlViewModel, including null, are ignored.
      if (vm == null)
      {
        return;
      }

      if (TileView.BoolLedState || RemoteTileView.BoolLedState)
      {
        UpdateTileBanks();
      }
      else
      {
        foreach (var bank in Banks)
        {
          bank.AttachDirectoryAndFindStore((vm.IntValue - 1)
                                      * banksOnScreen);
        }
      }

      // Navigation is refreshed after every page change, tile or not.
      OverviewNavigation.UpdateActivePageValue();
      OnPropertyChanged("OverviewNavigation");
    }

    private void OnOverviewNoPaddingPagingRangeChanged(object sender, EventArgs e)
    {
      // Rebuilds the navigation paging set for this view from its page, min and max controls, with
      // two-digit page labels.
      OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.OverviewNoPadding, OverviewNoPaddingPaging, OverviewNoPaddingPagingMin,
        OverviewNoPaddingPagingMax, OverviewScreenPageFormat.TwoDigits);
      OnPropertyChanged("OverviewNavigation");
    }

    private void OnInputPagingRangeChanged(object sender, EventArgs e)
    {
      // The input and output views also pass stripsPerPage to the navigation.
      OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.Input, InputPaging, InputPagingMin, InputPagingMax, OverviewScreenPageFormat.ThreeDigits,
        stripsPerPage);
      OnPropertyChanged("OverviewNavigation");
    }

    private void OnOutputPagingRangeChanged(object sender, EventArgs e)
    {
      // Three-digit page labels only when zoomed with a specific output type lit; otherwise
      // two-digit.
      OverviewScreenPageFormat pageFormat = ZoomModeButton.BoolLedState && !OutputAll.BoolLedState
        ? OverviewScreenPageFormat.ThreeDigits
        : OverviewScreenPageFormat.TwoDigits;
      OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.BarControl, OutputPaging, OutputPagingMin, OutputPagingMax, pageFormat,
        stripsPerPage);
      OnPropertyChanged("OverviewNavigation");
    }

    private void OnTilePagingRangeChanged(object sender, EventArgs e)
    {
      OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.TileView, TilePaging, TilePagingMin, TilePagingMax,
        OverviewScreenPageFormat.TwoDigits);
      OnPropertyChanged("OverviewNavigation");
    }

    private void OnRemoteTilePagingRangeChanged(object sender, EventArgs e)
    {
      OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.RemoteTileView, RemoteTilePaging, RemoteTilePagingMin, RemoteTilePagingMax,
        OverviewScreenPageFormat.TwoDigits);
      OnPropertyChanged("OverviewNavigation");
    }

    private void OnExternalWindowSelectChanged(object sender, EventArgs e)
    {
      // Turning the switch on or off changes between the sized layout and the default one through
      // a full layout refresh.
      UpdateScreenBanks();
    }

    private void DeselectOutputType(AssignerRegularity regularity)
    {
      OutputRegularityButtonsConfiguration[regularity].IsSelected = false;
    }

    private void ShowSelectedOutputLayer(PartitionSetActivityQueue bank)
    {
      bank.OrderFormAndFindStore(selectedOutputLayerName);
    }

    private void UpdateBankFittedOnScreen(PartitionSetActivityQueue bank)
    {
      // Banks are numbered from 1, so with 20 on screen banks 1 to 20 are fitted and 21 to 53 are
      // not.
      bank.IsBankFittedOnScreen = bank.Number <= banksOnScreen;
    }
  }
}
