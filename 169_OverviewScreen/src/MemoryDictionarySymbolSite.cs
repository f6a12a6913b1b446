/*
 * Drives an overview screen built from 53 bank view models, switching them between overview,
 * input, output, tile and remote-tile views and paging through each view's content. The
 * constructor creates the banks and the switch and paging controls, looks up the overview, input
 * and output layers, and wires every control event. Load then builds the assigner controls, and
 * MakeInitialAssignments pairs control groups with function groups and hooks layer metadata and
 * zoom. A view switch change hands each bank a layer code, recomputes the page range and goes to
 * page 1, and a page change then offsets every bank. numberOfBanks, banksPerRow, elementsPerPage
 * and isDefaultBankLayout are shared by all of these paths and are recomputed together by
 * CalculateNumberOfBanks.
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
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.GraphicsAssignerLib.Layers;
using PRIRORA.GUIUtils.OverviewGuiUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace OverviewScreen
{
	public class MemoryDictionarySymbolSite : ContainerViewModel, IMakesInitialAssignments
	{
		#region Logging

		/// <summary>
		/// Static, so it is shared by every instance; it logs failed layer lookups as errors and
		/// page-range results at Verbose level.
		/// </summary>
		private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("Root", SourceLevels.Information);

		#endregion

		#region Fields

		/// <summary>
		/// Multiplied by the bank count to get elementsPerPage; for example, 20 banks give 240
		/// elements per page, which is the divisor for overview, input and output page counts.
		/// </summary>
		private const int ElementsPerBank = 12;
		/// <summary>
		/// A tile whose hardware row equals this value goes to the remote tile view, and every
		/// other tile goes to the local tile view.
		/// </summary>
		private const int RemoteTileRow = 3;

		/// <summary>
		/// Records whether PathLink is currently assigned, so that a switch between two
		/// non-disabled link modes does not assign it a second time.
		/// </summary>
		private bool isPathLinkAssigned;
		/// <summary>
		/// Created once in MakeInitialAssignments; its DisplayChanged event delivers layer metadata
		/// to OnLayerMetadataChanged.
		/// </summary>
		private AutoEventAssignerControl layerMetadataHelperControl;
		/// <summary>
		/// Copy of the most recent metadata list, read by the tile layout and by the tile page
		/// count; it stays null until the first metadata event arrives.
		/// </summary>
		private List<LayerMetadata> layerMetadata;
		/// <summary>
		/// True when the bank count equals the fixed default for the current zoom state (20, or 4
		/// when zoomed); it selects the tile layout formulas and the tile page-count formula.
		/// </summary>
		private bool isDefaultBankLayout;
		/// <summary>
		/// Grid size in banks (width by height); only the external-window path of
		/// CalculateNumberOfBanks reads it.
		/// </summary>
		private Size screenBanksSizeNumber;
		/// <summary>
		/// Number of bank slots shown on one page, at most 53; it is also the step between pages
		/// when offsets are computed.
		/// </summary>
		private int numberOfBanks;
		/// <summary>
		/// Bank slots in one row of the grid; the tile layout uses it to place tiles across a row.
		/// </summary>
		private int banksPerRow;
		/// <summary>
		/// numberOfBanks times ElementsPerBank; it divides a layer's regular count to get that
		/// layer's page count.
		/// </summary>
		private int elementsPerPage;
		/// <summary>
		/// Set only when the constructor's lookup finds a layer of the right type; otherwise it
		/// stays null, and UpdatePagingAfterViewSelectChanged ignores it.
		/// </summary>
		private OverviewLayer currentOverviewLayer;
		private InputLayer currentInputLayer;
		private OutputLayer currentOutputLayer;

		/// <summary>
		/// Five view switches; OnViewSelectChanged tests them in the order overview, input, output,
		/// tile, remote tile, so the first lit one decides the view.
		/// </summary>
		private readonly LedSwitchAssignerControlViewModel overviewViewNoPadding;
		private readonly LedSwitchAssignerControlViewModel inputView;
		private readonly LedSwitchAssignerControlViewModel outputView;
		private readonly LedSwitchAssignerControlViewModel tileView;
		private readonly LedSwitchAssignerControlViewModel remoteTileView;
		/// <summary>
		/// Output type switches, each bound by name in Load to one of the selection functions that
		/// outputTypeLayers holds.
		/// </summary>
		private readonly LedSwitchAssignerControlViewModel outputAll;
		private readonly LedSwitchAssignerControlViewModel outputPerAux;
		private readonly LedSwitchAssignerControlViewModel outputPerMaster;
		private readonly LedSwitchAssignerControlViewModel outputPerStem;
		private readonly LedSwitchAssignerControlViewModel outputPerVca;
		private readonly LedSwitchAssignerControlViewModel outputPerMatrixChan;
		private readonly LedSwitchAssignerControlViewModel outputPerSoloChan;
		private readonly LedSwitchAssignerControlViewModel externalWindowSelectOverview;

		/// <summary>
		/// Maps an output path regularity to a layer code and its selection function; the Bay0
		/// entry is "all outputs" and supplies the fallback layer code.
		/// </summary>
		private readonly Dictionary<AssignerRegularity, ProjectTableSymbolSite> outputTypeLayers;
		/// <summary>
		/// Long legend of the output type switch that was most recently turned on.
		/// </summary>
		private string selectedOutputTypeLegend;
		private OverviewNavigationViewModel overviewNavigation;

		/// <summary>
		/// Each view has a current page (starting at 1), a min and a max; a change of min or max
		/// rebuilds that view's navigation set, and a change of the current page goes to
		/// OnPageChanged.
		/// </summary>
		private readonly IntAssignerControlViewModel overviewNoPaddingPaging;
		private readonly IntAssignerControlViewModel overviewNoPaddingPagingMin;
		private readonly IntAssignerControlViewModel overviewNoPaddingPagingMax;
		private readonly IntAssignerControlViewModel inputPaging;
		private readonly IntAssignerControlViewModel inputPagingMin;
		private readonly IntAssignerControlViewModel inputPagingMax;
		private readonly IntAssignerControlViewModel outputPaging;
		private readonly IntAssignerControlViewModel outputPagingMin;
		private readonly IntAssignerControlViewModel outputPagingMax;
		private readonly IntAssignerControlViewModel tilePaging;
		private readonly IntAssignerControlViewModel tilePagingMin;
		private readonly IntAssignerControlViewModel tilePagingMax;
		private readonly IntAssignerControlViewModel remoteTilePaging;
		private readonly IntAssignerControlViewModel remoteTilePagingMin;
		private readonly IntAssignerControlViewModel remoteTilePagingMax;

		/// <summary>
		/// Maps (tile id, tile name) to the tile's hardware row; it is filled from the console tile
		/// configs the first time it is empty.
		/// </summary>
		private Dictionary<Tuple<int, string>, int> tileRows;

		#endregion Fields
		
		#region Constructor
		
		public MemoryDictionarySymbolSite()
		{
			// Sets up the default counts before the banks exist; not zoomed, this gives 20 banks,
			// 4 per row and 240 elements per page.
			this.CalculateDefaultNumberOfBanks(false);
			this.isDefaultBankLayout = this.numberOfBanks == 20;

			// 4 by 5 gives the same 20 banks; the field is written directly, so UpdateScreenBanks
			// does not run before the controls exist.
			this.screenBanksSizeNumber = new Size(4, 5);

			// Banks are numbered 1 to 53, and 53 is also the cap in CalculateNumberOfBanks; a page
			// never shows more banks than exist.
			this.AddChildren(this.Banks = Enumerable.Range(1, 53).Select(number => new AddinStackSymbolSite(number)).BuildReadOnlyObservableCollection());

			// Only the first numberOfBanks banks (20 here) start out marked as fitted;
			// UpdateBankFittedOnScreen recomputes this later from each bank's Number.
			this.Banks.Take(this.numberOfBanks).ForEach(bank => bank.IsBankFittedOnScreen = true);

			// The controls are created inline into readonly fields and registered as children; the
			// event wiring further down needs them to exist first.
			this.AddChildren(
				// buttons
				this.overviewViewNoPadding = new LedSwitchAssignerControlViewModel(),
				this.inputView = new LedSwitchAssignerControlViewModel(),
				this.outputView = new LedSwitchAssignerControlViewModel(),
				this.tileView = new LedSwitchAssignerControlViewModel(),
				this.remoteTileView = new LedSwitchAssignerControlViewModel(),
				this.outputAll = new LedSwitchAssignerControlViewModel(),
				this.outputPerAux = new LedSwitchAssignerControlViewModel(),
				this.outputPerMaster = new LedSwitchAssignerControlViewModel(),
				this.outputPerStem = new LedSwitchAssignerControlViewModel(),
				this.outputPerVca = new LedSwitchAssignerControlViewModel(),
				this.outputPerMatrixChan = new LedSwitchAssignerControlViewModel(),
				this.outputPerSoloChan = new LedSwitchAssignerControlViewModel(),
				this.externalWindowSelectOverview = new LedSwitchAssignerControlViewModel(),
				// pages
				this.overviewNoPaddingPaging = new IntAssignerControlViewModel(),
				this.overviewNoPaddingPagingMin = new IntAssignerControlViewModel(),
				this.overviewNoPaddingPagingMax = new IntAssignerControlViewModel(),
				this.inputPaging = new IntAssignerControlViewModel(),
				this.inputPagingMin = new IntAssignerControlViewModel(),
				this.inputPagingMax = new IntAssignerControlViewModel(),
				this.outputPaging = new IntAssignerControlViewModel(),
				this.outputPagingMin = new IntAssignerControlViewModel(),
				this.outputPagingMax = new IntAssignerControlViewModel(),
				this.tilePaging = new IntAssignerControlViewModel(),
				this.tilePagingMin = new IntAssignerControlViewModel(),
				this.tilePagingMax = new IntAssignerControlViewModel(),
				this.remoteTilePaging = new IntAssignerControlViewModel(),
				this.remoteTilePagingMin = new IntAssignerControlViewModel(),
				this.remoteTilePagingMax = new IntAssignerControlViewModel(),
				// other
				this.OverviewScreenControlsLinkMode = new EnumAssignerControlViewModel<PathLinkMode>(),
				this.ZoomModeButton = new LedSwitchAssignerControlViewModel());

			// Link mode changes go to OnLinkModeChanged, which assigns or removes PathLink.
			this.OverviewScreenControlsLinkMode.ValueChanged += this.OnLinkModeChanged;

			// Every selection function below is added under Bay3 with this manager, and each call
			// returns its BoolGenericFunction through the out parameter; only the "All" call
			// passes the extra true argument.
			var switchManager = new NamedSwitchSelectionGroup(NamedSwitchSelectionGroup.FunctionStorageType.PerControlGroup);

			switchManager.AddSelectionFunction("DisplayOutputAll", AssignerRegularity.Bay3, 0, 0, new[] { "All", "All Outs" }, out BoolGenericFunction outputAllFunction, true);
			switchManager.AddSelectionFunction("DisplayOutputPerAux", AssignerRegularity.Bay3, 0, 0, new[] { "Aux", @"Aux" }, out BoolGenericFunction outputPerAuxFunction);
			switchManager.AddSelectionFunction("DisplayOutputPerMaster", AssignerRegularity.Bay3, 0, 0, new[] { "Mst", "Master" }, out BoolGenericFunction outputPerMasterFunction);
			switchManager.AddSelectionFunction("DisplayOutputPerStem", AssignerRegularity.Bay3, 0, 0, new[] { "Stem", @"Stem" }, out BoolGenericFunction outputPerStemFunction);
			switchManager.AddSelectionFunction("DisplayOutputPerVca", AssignerRegularity.Bay3, 0, 0, new[] { "VCA", @"VCA" }, out BoolGenericFunction outputPerVcaFunction);
			switchManager.AddSelectionFunction("DisplayOutputPerMatrixChan", AssignerRegularity.Bay3, 0, 0, new[] { "Mtrx", "Matrix" }, out BoolGenericFunction outputPerMatrixChFunction);
			switchManager.AddSelectionFunction("DisplayOutputPerSoloChan", AssignerRegularity.Bay3, 0, 0, new[] { "Solo", @"Solo" }, out BoolGenericFunction outputPerSoloChFunction);

			// The layer code strings are looked up through LayerManager in OnOutputTypeChanged;
			// the keys are the regularities that UpdateOutputTypeValidity queries for paths.
			this.outputTypeLayers = new Dictionary<AssignerRegularity, ProjectTableSymbolSite> {
				 { AssignerRegularity.Bay0, new ProjectTableSymbolSite("Output", outputAllFunction) },
				 { AssignerRegularity.Bay8, new ProjectTableSymbolSite("OutputPerAux", outputPerAuxFunction) },
				 { AssignerRegularity.Bay12, new ProjectTableSymbolSite("OutputPerMaster", outputPerMasterFunction) },
				 { AssignerRegularity.Bay10, new ProjectTableSymbolSite("OutputPerStem", outputPerStemFunction) },
				 { AssignerRegularity.Bay30, new ProjectTableSymbolSite("OutputPerVca", outputPerVcaFunction) },
				 { AssignerRegularity.Bay38, new ProjectTableSymbolSite("OutputPerMatrixChan", outputPerMatrixChFunction) },
				 { AssignerRegularity.Bay36, new ProjectTableSymbolSite("OutputPerSoloChan", outputPerSoloChFunction) }
			};

			// A missing layer, or one of the wrong type, leaves its field null and is logged;
			// paging for that view is then skipped.
			if (Singleton<LayerManager>.Instance.GetLayer("OverviewNoPadding") is OverviewLayer overviewNoPaddingLayer)
			{
				this.currentOverviewLayer = overviewNoPaddingLayer;
				this.currentOverviewLayer.OnLayerChanged += this.OnOverviewLayerChanged;
			}
			else
			{
				TraceSource.TraceEvent(TraceEventType.Error, 0, "Root: Overview layer not found!");
			}

			if (Singleton<LayerManager>.Instance.GetLayer("Input") is InputLayer inputLayer)
			{
				this.currentInputLayer = inputLayer;
				this.currentInputLayer.OnLayerChanged += this.OnInputLayerChanged;
			}
			else
			{
				TraceSource.TraceEvent(TraceEventType.Error, 0, "Root: Input layer not found!");
			}

			if (Singleton<LayerManager>.Instance.GetLayer("Output") is OutputLayer outputLayer)
			{
				this.currentOutputLayer = outputLayer;
				this.currentOutputLayer.OnLayerChanged += this.OnOutputLayerChanged;
				// Called only here, where currentOutputLayer is known to be set, because
				// UpdateOutputTypeValidity reads it.
				this.UpdateOutputTypeValidities();
			}
			else
			{
				TraceSource.TraceEvent(TraceEventType.Error, 0, "Root: Output layer not found!");
			}

			// Created before the button handlers are wired, because those handlers call into it.
			this.OverviewNavigation = new OverviewNavigationViewModel(8);

			// Button events
			this.ExternalWindowSelectOverview.BoolLedStateChanged += this.OnExternalWindowSelectChanged;

			// All five view switches share one handler, which reads every switch state again
			// rather than using the sender.
			this.OverviewViewNoPadding.BoolLedStateChanged += this.OnViewSelectChanged;
			this.InputView.BoolLedStateChanged += this.OnViewSelectChanged;
			this.OutputView.BoolLedStateChanged += this.OnViewSelectChanged;
			this.TileView.BoolLedStateChanged += this.OnViewSelectChanged;
			this.RemoteTileView.BoolLedStateChanged += this.OnViewSelectChanged;

			// Page events
			this.OverviewNoPaddingPagingMin.IntValueChanged += this.OnOverviewNoPaddingPagingRangeChanged;
			this.OverviewNoPaddingPagingMax.IntValueChanged += this.OnOverviewNoPaddingPagingRangeChanged;

			this.InputPagingMin.IntValueChanged += this.OnInputPagingRangeChanged;
			this.InputPagingMax.IntValueChanged += this.OnInputPagingRangeChanged;

			this.OutputPagingMin.IntValueChanged += this.OnOutputPagingRangeChanged;
			this.OutputPagingMax.IntValueChanged += this.OnOutputPagingRangeChanged;

			this.TilePagingMin.IntValueChanged += this.OnTilePagingRangeChanged;
			this.TilePagingMax.IntValueChanged += this.OnTilePagingRangeChanged;

			this.RemoteTilePagingMin.IntValueChanged += this.OnRemoteTilePagingRangeChanged;
			this.RemoteTilePagingMax.IntValueChanged += this.OnRemoteTilePagingRangeChanged;

			this.OverviewNoPaddingPaging.IntValueChanged += this.OnPageChanged;
			this.InputPaging.IntValueChanged += this.OnPageChanged;
			this.OutputPaging.IntValueChanged += this.OnPageChanged;
			this.TilePaging.IntValueChanged += this.OnPageChanged;
			this.RemoteTilePaging.IntValueChanged += this.OnPageChanged;

			// Output Type Events
			this.OutputAll.BoolLedStateChanged += this.OnOutputTypeChanged;
			this.OutputPerAux.BoolLedStateChanged += this.OnOutputTypeChanged;
			this.OutputPerMaster.BoolLedStateChanged += this.OnOutputTypeChanged;
			this.OutputPerStem.BoolLedStateChanged += this.OnOutputTypeChanged;
			this.OutputPerVca.BoolLedStateChanged += this.OnOutputTypeChanged;
			this.OutputPerMatrixChan.BoolLedStateChanged += this.OnOutputTypeChanged;
			this.OutputPerSoloChan.BoolLedStateChanged += this.OnOutputTypeChanged;
		}
		
		#endregion Constructor

		#region Control Group Assignments
		public LedSwitchAssignerControlViewModel OverviewViewNoPadding { get { return overviewViewNoPadding; } }
		public LedSwitchAssignerControlViewModel InputView { get { return inputView; } }
		public LedSwitchAssignerControlViewModel OutputView { get { return outputView; } }
		public LedSwitchAssignerControlViewModel TileView { get { return tileView; } }
		public LedSwitchAssignerControlViewModel RemoteTileView { get { return remoteTileView; } }

		public LedSwitchAssignerControlViewModel OutputAll { get { return outputAll; } }
		public LedSwitchAssignerControlViewModel OutputPerAux { get { return outputPerAux; } }
		public LedSwitchAssignerControlViewModel OutputPerMaster { get { return outputPerMaster; } }
		public LedSwitchAssignerControlViewModel OutputPerStem { get { return outputPerStem; } }
		public LedSwitchAssignerControlViewModel OutputPerVca { get { return outputPerVca; } }
		public LedSwitchAssignerControlViewModel OutputPerMatrixChan { get { return outputPerMatrixChan; } }
		public LedSwitchAssignerControlViewModel OutputPerSoloChan { get { return outputPerSoloChan; } }

		public LedSwitchAssignerControlViewModel ExternalWindowSelectOverview { get { return externalWindowSelectOverview; } }

		public ReadOnlyObservableCollection<AddinStackSymbolSite> Banks { get; private set; }
		public EnumAssignerControlViewModel<PathLinkMode> OverviewScreenControlsLinkMode { get; private set; }
		public LedSwitchAssignerControlViewModel ZoomModeButton { get; private set; }
		/// <summary>
		/// Setting a different size recomputes the bank count, the fitted flags and paging; setting
		/// an equal size does nothing. With the external window on, a 3 by 2 size gives 6 banks.
		/// </summary>
		public Size ScreenBanksSizeNumber
		{
			get { return this.screenBanksSizeNumber; }
			set
			{
				if (this.screenBanksSizeNumber == value)
				{
					return;
				}

				this.screenBanksSizeNumber = value;
				this.UpdateScreenBanks();
			}
		}
		/// <summary>
		/// The setter raises no notification of its own; OnOutputTypeChanged raises PropertyChanged
		/// after it sets the value.
		/// </summary>
		public string SelectedOutputTypeLegend { get { return this.selectedOutputTypeLegend; } private set { this.selectedOutputTypeLegend = value; } }

		#endregion Control Group Assignments

		#region Function Group Assignments
		public OverviewNavigationViewModel OverviewNavigation { get { return this.overviewNavigation; } private set { this.overviewNavigation = value; } }

		public IntAssignerControlViewModel OverviewNoPaddingPaging { get { return overviewNoPaddingPaging; } }
		public IntAssignerControlViewModel OverviewNoPaddingPagingMin { get { return overviewNoPaddingPagingMin; } }
		public IntAssignerControlViewModel OverviewNoPaddingPagingMax { get { return overviewNoPaddingPagingMax; } }

		public IntAssignerControlViewModel InputPaging { get { return inputPaging; } }
		public IntAssignerControlViewModel InputPagingMin { get { return inputPagingMin; } }
		public IntAssignerControlViewModel InputPagingMax { get { return inputPagingMax; } }

		public IntAssignerControlViewModel OutputPaging { get { return outputPaging; } }
		public IntAssignerControlViewModel OutputPagingMin { get { return outputPagingMin; } }
		public IntAssignerControlViewModel OutputPagingMax { get { return outputPagingMax; } }

		public IntAssignerControlViewModel TilePaging { get { return tilePaging; } }
		public IntAssignerControlViewModel TilePagingMin { get { return tilePagingMin; } }
		public IntAssignerControlViewModel TilePagingMax { get { return tilePagingMax; } }

		public IntAssignerControlViewModel RemoteTilePaging { get { return remoteTilePaging; } }
		public IntAssignerControlViewModel RemoteTilePagingMin { get { return remoteTilePagingMin; } }
		public IntAssignerControlViewModel RemoteTilePagingMax { get { return remoteTilePagingMax; } }
		#endregion Function Group Assignments

		#region AssignerControlFactory
		/// <summary>
		/// base.Load runs first; each using block disposes its AssignerScope, and the controls
		/// built inside a scope take that scope's regularity.
		/// </summary>
		public override void Load()
		{
			base.Load();

			using (var overviewBayScope = new AssignerScope { Regularity = AssignerRegularity.Bay5 })
			{
				overviewBayScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
						{
							{ this.ExternalWindowSelectOverview, "ExternalWindowSelectOverview" }
						});
			}

			// Regular 2 matches the Bay2, 2 control group id that MakeInitialAssignments uses for
			// OverviewBay.
			using (var overviewRootBayScope = new AssignerScope { Regularity = AssignerRegularity.Bay2, Regular = 2 })
			{
				overviewRootBayScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
					{
						{ this.OverviewScreenControlsLinkMode, "OverviewScreenControls.LinkMode" }
					});
			}

			using (var overviewZoomBayScope = new AssignerScope { Regularity = AssignerRegularity.Bay3 })
			{
				overviewZoomBayScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
					{
						{ this.ZoomModeButton, "ZoomModeControl" }
					});

				/* root bay controls */
				using (var rootScope = overviewZoomBayScope.Extend("OverviewRootButtons."))
				{
					rootScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
					{
						{ this.OverviewViewNoPadding, "OverviewViewNoPaddingSelectedControl" },
						{ this.InputView, "InputViewSelectedControl" },
						{ this.OutputView, "OutputViewSelectedControl" },
						{ this.TileView, "TileViewSelectedControl" },
						{ this.RemoteTileView, "RemoteTileViewSelectedControl" },
						{ this.OverviewNoPaddingPaging, "OverviewNoPaddingPaging" },
						{ this.OverviewNoPaddingPagingMin, "OverviewNoPaddingPagingMin" },
						{ this.OverviewNoPaddingPagingMax, "OverviewNoPaddingPagingMax" },
						{ this.InputPaging, "InputPaging" },
						{ this.InputPagingMin, "InputPagingMin" },
						{ this.InputPagingMax, "InputPagingMax" },
						{ this.OutputPaging, "OutputPaging" },
						{ this.OutputPagingMin, "OutputPagingMin" },
						{ this.OutputPagingMax, "OutputPagingMax" },
						{ this.TilePaging, "TilePaging" },
						{ this.TilePagingMin, "TilePagingMin" },
						{ this.TilePagingMax, "TilePagingMax" },
						{ this.RemoteTilePaging, "RemoteTilePaging" },
						{ this.RemoteTilePagingMin, "RemoteTilePagingMin" },
						{ this.RemoteTilePagingMax, "RemoteTilePagingMax" }
					});
				}

				/* sub bay controls */
				using (var subscope = overviewZoomBayScope.Extend("OverviewZoomOutputTypeButtons."))
				{
					subscope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
					{
						{ this.OutputAll, "DisplayOutputAll" },
						{ this.OutputPerAux , "DisplayOutputPerAux" },
						{ this.OutputPerMaster , "DisplayOutputPerMaster" },
						{ this.OutputPerStem , "DisplayOutputPerStem" },
						{ this.OutputPerVca , "DisplayOutputPerVca" },
						{ this.OutputPerMatrixChan , "DisplayOutputPerMatrixChan" },
						{ this.OutputPerSoloChan , "DisplayOutputPerSoloChan" }
					});
				}
			}
		}
		#endregion AssignerControlFactory

		#region MakeInitialAssignments
		/// <summary>
		/// Pairs five control groups with their function groups through GroupManager; OverviewBay
		/// joins Bay2 regular 2 controls to Bay5 functions, and the other pairs use matching
		/// regularities.
		/// </summary>
		public void MakeInitialAssignments()
		{
			var controlGroupId = new ControlGroupId("OverviewBay", AssignerRegularity.Bay2, 2, 0);
			var functionGroupId = new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.Bay5, 0, 0);

			Singleton<GroupManager>.Instance.Assign(controlGroupId, functionGroupId);

			controlGroupId = new ControlGroupId("OverviewSurface", AssignerRegularity.Bay3, 0, 1);
			functionGroupId = new FunctionGroupId("OverviewSurfaceFunctions", AssignerRegularity.Bay3, 0, 1);

			Singleton<GroupManager>.Instance.Assign(controlGroupId, functionGroupId);

			controlGroupId = new ControlGroupId("OverviewRootControlGroup", AssignerRegularity.Bay3, 0, 0);
			functionGroupId = new FunctionGroupId("OverviewRootFunctionGroup", AssignerRegularity.Bay3, 0, 0);

			Singleton<GroupManager>.Instance.Assign(controlGroupId, functionGroupId);

			controlGroupId = new ControlGroupId("OverviewZoomControlGroup", AssignerRegularity.Bay3, 0, 0);
			functionGroupId = new FunctionGroupId("OverviewZoomFunctionGroup", AssignerRegularity.Bay3, 0, 0);

			Singleton<GroupManager>.Instance.Assign(controlGroupId, functionGroupId);

			controlGroupId = new ControlGroupId("ExternalWindowInfoControlGroup", AssignerRegularity.Bay5, 0, 0);
			functionGroupId = new FunctionGroupId("ExternalWindowInfoFunctionGroup", AssignerRegularity.Bay5, 0, 0);

			Singleton<GroupManager>.Instance.Assign(controlGroupId, functionGroupId);

			// helper controls
			if (this.layerMetadataHelperControl == null)
			{
				this.layerMetadataHelperControl = new AutoEventAssignerControl("LayerMetadata_HelperCtrl", AssignerRegularity.Bay22, 0, 0);
				this.layerMetadataHelperControl.DisplayChanged += this.OnLayerMetadataChanged;
				
				// Binds the helper to the "LayerManager.Metadata" function in the root bay, which
				// is what feeds it metadata.
				Assigner.TheAssigner.AssignByName(this.layerMetadataHelperControl, "LayerManager.Metadata", AssignerRegularity.Bay5, 0, 0, AssignerFunctionLocation.RootBay);
			}

			// Other make assignments
			this.ZoomModeButton.BoolLedStateChanged += this.OnZoomModeChanged;
		}
		#endregion MakeInitialAssignments

		#region Private Methods
		/// <summary>
		/// DISABLED always removes PathLink and clears the flag; any other mode assigns PathLink
		/// with Increase8 only if it is not already assigned.
		/// </summary>
		private void OnLinkModeChanged(object triggeringControl, EventArgs eventArgs)
		{
			if (this.OverviewScreenControlsLinkMode.Value == PathLinkMode.DISABLED)
			{
				OverviewBankSelectSwitchManager.Instance.DeAssign("PathLink", 0);
				this.isPathLinkAssigned = false;
			}
			else if (!this.isPathLinkAssigned)
			{
				OverviewBankSelectSwitchManager.Instance.Assign("PathLink", 0, false, SelectSwitchManager.SelectSwitchMode.Increase8);
				this.isPathLinkAssigned = true;
			}
		}

		/// <summary>
		/// Only LayerMetadataValueEventArgs carries metadata, and other argument types are ignored.
		/// The list is copied, then UpdateTiles recomputes the tile page max, and the banks are
		/// redrawn only while one of the two tile views is lit.
		/// </summary>
		private void OnLayerMetadataChanged(object triggeringControl, ValueEventArgs valueEventArgs)
		{
			if (valueEventArgs is LayerMetadataValueEventArgs layerMetadataValueEventArgs)
			{
				this.layerMetadata = new List<LayerMetadata>(layerMetadataValueEventArgs.Metdata);
				this.UpdateTiles();

				if (this.TileView.BoolLedState)
				{
					this.UpdateTileBanks();
				}
				else if (this.RemoteTileView.BoolLedState)
				{
					this.UpdateTileBanks();
				}
			}
		}

		/// <summary>
		/// Fills each visible bank slot from the tile rows and the layer metadata; the layout
		/// depends on the active tile view, its page, banksPerRow and isDefaultBankLayout. It needs
		/// layerMetadata to be set.
		/// </summary>
		private void UpdateTileBanks()
		{
			// On the first call this builds tileRows; later calls only recount the page max.
			if (this.tileRows == null)
			{
				this.UpdateTiles();
			}
			else
			{
				// Re-count the available spots
				this.UpdateTilePagingMax();
			}

			if (this.tileRows != null)
			{
				// The remote view keeps tiles on RemoteTileRow and the local view keeps all
				// others, in the map's enumeration order.
				var tileIdsToDisplay = this.RemoteTileView.BoolLedState
					? this.tileRows.Where(entry => entry.Value == RemoteTileRow).Select(entry => entry.Key).ToList()
					: this.tileRows.Where(entry => entry.Value != RemoteTileRow).Select(entry => entry.Key).ToList();

				// The bank count of the first tile's metadata sets tileWidth for every tile, and
				// also bounds the row count in layout V2.
				var tileWidth = this.layerMetadata.First(metadata => metadata.TileId == tileIdsToDisplay[0].Item1).Banks.Count;
				var numberOfRegulars = tileIdsToDisplay.Count();
				var bankRegularity = 0;

				for (var i = 0; i < this.numberOfBanks; i++)
				{
					// Get the matching layer and bank metadata.
					var offsetIndex = i + ((this.RemoteTileView.BoolLedState ? this.RemoteTilePaging.IntValue : this.TilePaging.IntValue) - 1) * this.numberOfBanks;

					int globalTileRegularity, globalBankRegularity;

					// V0 is used when the layout is not the default, when all tiles fit in one
					// row, or when the offset lies within the first tileWidth rows; otherwise V2
					// is used.
					if (!this.isDefaultBankLayout || this.banksPerRow >= numberOfRegulars || offsetIndex < tileWidth * this.banksPerRow)
					{
						// Tile Layout V0 - All Tiles and Banks displayed on each row
						// This layout ignores positions, similar to 'Paging' over all the tiles, so remote tiles are interspersed with local
						// tiles in the display.  You can get fewer tiles in the first rows too as no attempt is made to spread the tiles out
						// in a more uniform way.
						globalTileRegularity = offsetIndex % (this.isDefaultBankLayout ? this.banksPerRow : numberOfRegulars);
						globalBankRegularity = (int)Math.Floor((double)offsetIndex / (this.isDefaultBankLayout ? this.banksPerRow : numberOfRegulars));
					}
					else
					{
						// Tile Layout V2 - All Tiles and Banks displayed on each row
						// This layout ignores positions, similar to layout V0, but wraps so all the tiles appear at the beginning of the list
						// You see '5' cells instead of 4 at the end of the rows - this is correct, as all the tiles are shown at the
						// beginning of the rows, not evenly distributed.
						globalTileRegularity = offsetIndex % this.banksPerRow + this.banksPerRow * (int)Math.Floor((double)offsetIndex / (tileWidth * this.banksPerRow));
						globalBankRegularity = (int)Math.Floor((double)offsetIndex / this.banksPerRow) % tileWidth;
					}

					// Any index past the end gives null; the layer is the first metadata entry for
					// that tile with LayerOnTile set.
					var tile = tileIdsToDisplay.Count > globalTileRegularity ? tileIdsToDisplay[globalTileRegularity] : null;
					var layer = tile != null ? this.layerMetadata.FirstOrDefault(metadata => metadata.TileId.Equals(tile.Item1) && metadata.LayerOnTile) : null;
					var bank = layer != null && layer.Banks.Count > globalBankRegularity ? layer.Banks[globalBankRegularity] : null;
					// Builds the bank's display text, for example "Name, 'L' (Layer 1), 'B' (Bank
					// 2)", leaving out any part that is null.
					var itemTraceString = "";

					if (tile != null)
					{
						itemTraceString += tile.Item2 + ", ";
					}

					if (layer != null)
					{
						itemTraceString += "\'" + layer.LayerName + "\' (Layer " + layer.LayerRegular + "), ";
					}

					if (bank != null)
					{
						itemTraceString += "\'" + bank.BankName + "\' (Bank " + bank.BankRegular + ")";
					}

					if (tile != null && layer != null && bank != null)
					{
						// A slot with a tile, layer and bank gets the layer id, the bank regular
						// and the text; bankRegularity counts the filled slots in this pass.
						this.Banks[i].ReduceTeltanexAndSaveStream(layer.LayerId);
						this.Banks[i].CloneComponentAndSaveStream(bank.BankRegular);
						this.Banks[i].ReduceTextFileAndSaveStream(itemTraceString);

						bankRegularity++;
					}
					else
					{
						// We do not want to hide banks if option "tile" or "remote tile" is not selected with 4 banks, because the screen shows empty space if it is not full with banks.
						this.Banks[i].ShouldBankBeHiddenWhenNotVisible = this.isDefaultBankLayout && bankRegularity < tileIdsToDisplay.Count * tileWidth;
						this.Banks[i].ReduceTeltanexAndSaveStream("");
					}
				}
			}
		}

		/// <summary>
		/// Fills tileRows only when it is empty, so the hardware tile configs are read once until
		/// it is cleared. The page max is recomputed on every call.
		/// </summary>
		private void UpdateTiles()
		{
			if (this.tileRows == null)
			{
				this.tileRows = new Dictionary<Tuple<int, string>, int>();
			}

			if (this.tileRows.Count == 0)
			{
				// Re-count the available spots. Only get Tiles, not graph or debugger
				foreach (var tile in ConsoleHardwareConfigStore.GetTileConfigs().Where(config => TileTypeExtensions.IsChannelTileType(config.TileType)))
				{
					// Dictionary.Add throws if two configs have the same id and name, because
					// Tuple keys compare by value.
					this.tileRows.Add(new Tuple<int, string>(tile.Id, tile.Name), tile.Row);
				}
			}

			this.UpdateTilePagingMax();
		}

		/// <summary>
		/// Applies the first lit view switch. Overview and input unhide every bank, give it the
		/// layer name and reset paging; output defers to OnOutputTypeChanged; the tile views reset
		/// to page 1 and redraw; with no view lit, each bank's layer code is cleared.
		/// </summary>
		private void OnViewSelectChanged(object triggeringControl, EventArgs eventArgs)
		{
			if (this.OverviewViewNoPadding.BoolLedState)
			{
				this.Banks.ForEach(bank =>
				{
					bank.ShouldBankBeHiddenWhenNotVisible = false;
					bank.ReduceTeltanexAndSaveStream("OverviewNoPadding");
				});
				this.OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.OverviewNoPadding);
				this.UpdatePagingAfterViewSelectChanged(this.currentOverviewLayer, this.OverviewNoPaddingPaging, this.OverviewNoPaddingPagingMax);
			}
			else if(this.InputView.BoolLedState)
			{
				this.Banks.ForEach(bank =>
				{
					bank.ShouldBankBeHiddenWhenNotVisible = false;
					bank.ReduceTeltanexAndSaveStream("Input");
				});

				this.OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.Input);
				this.UpdatePagingAfterViewSelectChanged(this.currentInputLayer, this.InputPaging, this.InputPagingMax);
			}
			else if (this.OutputView.BoolLedState)
			{
				if (!this.ZoomModeButton.BoolLedState && !this.OutputAll.BoolLedState)
				{
					// Outside zoom mode the All output type is pressed whenever it is not already
					// lit, before the layer is chosen.
					this.OutputAll.SendPress();
				}

				// The null sender leaves the legend unchanged but still chooses the layer and
				// resets paging.
				this.OnOutputTypeChanged(null, null);

				this.OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.Output);
			}
			else if (this.TileView.BoolLedState)
			{
				// Requested only when the page differs; UpdateTileBanks then redraws whether or
				// not the page changed.
				if(this.TilePaging.IntValue != 1)
				{
					this.TilePaging.RequestSetValue(1);
				}

				this.OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.Tile);
				this.UpdateTileBanks();
			}
			else if(this.RemoteTileView.BoolLedState)
			{
				if(this.RemoteTilePaging.IntValue != 1)
				{
					this.RemoteTilePaging.RequestSetValue(1);
				}

				this.OverviewNavigation.ChangeActiveViewSet(OverviewScreenViewOptions.RemoteTile);
				this.UpdateTileBanks();
			}
			else
			{
				this.Banks.ForEach(bank => { bank.ReduceTeltanexAndSaveStream(string.Empty); });
			}
		}

		/// <summary>
		/// Leaving zoom mode while the output view shows a partial output type switches back to all
		/// outputs.
		/// </summary>
		private void OnZoomModeChanged(object triggeringControl, EventArgs eventArgs)
		{
			if (!this.ZoomModeButton.BoolLedState && !this.OutputAll.BoolLedState && this.OutputView.BoolLedState)
			{
				// Change partition to All outputs
				this.OutputAll.SendPress();
			}
		}

		private void UpdateOutputTypeValidities()
		{
			// Runs for every key; the Bay0 key is skipped inside UpdateOutputTypeValidity.
			this.outputTypeLayers.Keys.ToList().ForEach(this.UpdateOutputTypeValidity);
		}

		private void OnOutputTypeChanged(object triggeringControl, EventArgs eventArgs)
		{
			// Returns early while outputTypeLayers or Banks is not yet assigned.
			if (this.outputTypeLayers == null || this.Banks == null)
			{
				return;
			}

			// The legend changes only when a switch sends the event and is now on; internal calls
			// with a null sender skip this step.
			if (triggeringControl is LedSwitchAssignerControlViewModel ledSwitchCtrl && ledSwitchCtrl.BoolLedState)
			{
				this.SelectedOutputTypeLegend = ledSwitchCtrl.LongFunctionLegend;
				this.OnPropertyChanged("SelectedOutputTypeLegend");
			}

			// Defaults to the Bay0 layer code and is replaced by the first entry whose selection
			// function is currently true.
			var layerId = this.outputTypeLayers[AssignerRegularity.Bay0].LayerCode;

			// Find first checked function group
			var updateLayer = this.outputTypeLayers.Where(entry => entry.Value.OutputTypeSelectionFunction.CurrentBoolValue.BoolValue);

			if (updateLayer.Any())
			{
				layerId = updateLayer.First().Value.LayerCode;
			}


			if (this.OutputView.BoolLedState)
			{
				this.Banks.ForEach(bank => bank.ReduceTeltanexAndSaveStream(layerId));
				// GetLayer is asked for the selected code; a null result makes
				// UpdatePagingAfterViewSelectChanged return without changing paging.
				this.UpdatePagingAfterViewSelectChanged((BaseOverviewLayer)Singleton<LayerManager>.Instance.GetLayer(layerId), this.OutputPaging, this.OutputPagingMax);
			}
		}

		/// <summary>
		/// Overview, input and output reset their paging and return; output counts pages from
		/// currentOutputLayer whatever output type is selected. A tile view resets its page to 1 if
		/// needed and then redraws, and with no view lit nothing happens.
		/// </summary>
		private void UpdatePagingForActiveView()
		{
			if (this.OverviewViewNoPadding.BoolLedState)
			{
				this.UpdatePagingAfterViewSelectChanged(this.currentOverviewLayer, this.OverviewNoPaddingPaging, this.OverviewNoPaddingPagingMax);
				return;
			}
			else if (this.InputView.BoolLedState)
			{
				this.UpdatePagingAfterViewSelectChanged(this.currentInputLayer, this.InputPaging, this.InputPagingMax);
				return;
			}
			else if (this.OutputView.BoolLedState)
			{
				this.UpdatePagingAfterViewSelectChanged(this.currentOutputLayer, this.OutputPaging, this.OutputPagingMax);
				return;
			}
			else if (this.TileView.BoolLedState && this.TilePaging.IntValue != 1)
			{
				this.TilePaging.RequestSetValue(1);
			}
			else if (this.RemoteTileView.BoolLedState && this.RemoteTilePaging.IntValue != 1)
			{
				this.RemoteTilePaging.RequestSetValue(1);
			}
			else if (!this.TileView.BoolLedState && !this.RemoteTileView.BoolLedState)
			{
				return;
			}

			this.UpdateTileBanks();
		}

		private void UpdateScreenBanks()
		{
			// Order matters: the bank count must be recomputed before the fitted flags and the
			// paging that read it.
			this.CalculateNumberOfBanks();
			// Update engine bay states.
			this.Banks.ForEach(this.UpdateBankFittedOnScreen);
			this.UpdatePagingForActiveView();
		}

		private void CalculateNumberOfBanks()
		{
			// A null zoom button counts as not zoomed.
			var isOutputView = this.ZoomModeButton?.BoolLedState ?? false;

			var guiWidth  = (int)this.screenBanksSizeNumber.Width;
			var guiHeight = (int)this.screenBanksSizeNumber.Height;

			if (this.ExternalWindowSelectOverview.BoolLedState && guiHeight != 0 && guiWidth != 0)
			{
				// For example, an 8 by 7 window gives min(56, 53) = 53 banks, 636 elements per
				// page and 8 banks per row. A zero width or height falls back to the defaults.
				this.numberOfBanks = Math.Min(guiWidth * guiHeight, 53);

				// The number of overview elements that can be displayed on each screen.
				// This is pretty much hardcoded to the previous values...
				this.elementsPerPage = this.numberOfBanks * ElementsPerBank;
				this.banksPerRow = guiWidth;
			}
			else
			{
				// Use previous V1 values to keep user's layout
				this.CalculateDefaultNumberOfBanks(isOutputView);
			}

			// For example, a 4 by 5 external window when not zoomed gives 20 banks and so keeps
			// the default tile layout.
			this.isDefaultBankLayout = this.numberOfBanks == (isOutputView ? 4 : 20);
		}

		/// <summary>
		/// Zoomed, this gives 2 per row, 4 banks and 48 elements; otherwise it gives 4 per row, 20
		/// banks and 240 elements.
		/// </summary>
		private void CalculateDefaultNumberOfBanks(bool isOutputView)
		{
			// Use previous V1 values on startup.  If they are not in V1 mode, they will change the GUI size when the control groups are assigned
			this.banksPerRow = isOutputView ? 2 : 4;
			this.numberOfBanks = isOutputView ? 4 : 20;

			// The number of overview elements that can be displayed on each screen.
			// This is pretty much hardcoded to the previous values...
			this.elementsPerPage = this.numberOfBanks * ElementsPerBank;
		}

		private void UpdateTilePagingMax()
		{
			var tileIdsToDisplay = this.RemoteTileView.BoolLedState
				? this.tileRows.Where(entry => entry.Value == RemoteTileRow).Select(entry => entry.Key).ToList()
				: this.tileRows.Where(entry => entry.Value != RemoteTileRow).Select(entry => entry.Key).ToList();

			var count = tileIdsToDisplay.Count;
			var numberOfRegulars = 0;

			// As in UpdateTileBanks, the first tile's bank count stands for the width of every
			// tile, and layerMetadata must be set.
			var maxWidth = this.layerMetadata.First(metadata => metadata.TileId == tileIdsToDisplay[0].Item1).Banks.Count;

			if (this.isDefaultBankLayout)
			{
				// The default layout rounds the tile count up by count % banksPerRow; for example,
				// 6 tiles, 4 per row and width 3 give (6 + 2) * 3 = 24 slots, or 2 pages of 20.
				numberOfRegulars = (this.banksPerRow > count ? this.banksPerRow : count + count % this.banksPerRow) * maxWidth;
			}
			else
			{
				numberOfRegulars = count * maxWidth;
			}

			// Only the max of the tile view that is lit is updated.
			var numberOfPages = (int)Math.Ceiling((double)numberOfRegulars / this.numberOfBanks);

			if (this.TileView.BoolLedState)
			{
				this.TilePagingMax.RequestSetValue(numberOfPages);
			}
			else if (this.RemoteTileView.BoolLedState)
			{
				this.RemoteTilePagingMax.RequestSetValue(numberOfPages);
			}
		}

		/// <summary>
		/// A change in the overview layer re-pages only while the overview view is lit.
		/// </summary>
		private void OnOverviewLayerChanged(int argA, int argB)
		{
			if (this.OverviewViewNoPadding.BoolLedState)
			{
				this.UpdatePagingAfterViewSelectChanged(this.currentOverviewLayer, this.OverviewNoPaddingPaging, this.OverviewNoPaddingPagingMax);
			}
		}

		/// <summary>
		/// A change in the input layer re-pages only while the input view is lit.
		/// </summary>
		private void OnInputLayerChanged(int argA, int argB)
		{
			if (this.InputView.BoolLedState)
			{
				this.UpdatePagingAfterViewSelectChanged(this.currentInputLayer, this.InputPaging, this.InputPagingMax);
			}
		}

		private void OnOutputLayerChanged(int argA, int argB)
		{
			// Validities are refreshed on every change, which may press OutputAll; the layer is
			// applied again only while the output view is lit.
			this.UpdateOutputTypeValidities();

			if (this.OutputView.BoolLedState)
			{
				this.OnOutputTypeChanged(null, null);
			}
		}

		private void UpdatePagingAfterViewSelectChanged(IAssignerLayer layer, IntAssignerControlViewModel paging, IntAssignerControlViewModel pagingMax)
		{
			if (layer == null)
			{
				return;
			}

			var numberOfRegulars = layer.GetNumberOfRegulars();
			// The page count is at least 1; for example, 500 regulars at 240 per page give 3
			// pages, and 0 regulars give 1.
			var maxPage = Math.Max((int)Math.Ceiling(((double)numberOfRegulars / this.elementsPerPage)), 1);

			TraceSource.TraceEvent(TraceEventType.Verbose, 0, $"UpdatePagingAfterViewSelectChanged: Setting {pagingMax.LongFunctionLegend} to {maxPage} numRegulars was {numberOfRegulars}");

			pagingMax.RequestSetValue(maxPage);

			// Moving to page 1 triggers OnPageChanged through the paging event. If the page is
			// already 1, OnPageChanged is called directly so the banks are still offset again.
			if (paging.IntValue != 1)
			{
				paging.RequestSetValue(1);
			}
			else
			{
				this.OnPageChanged(paging, null);
			}
		}

		private void OnPageChanged(object triggeringControl, EventArgs eventArgs)
		{
			// Only paging controls are handled, and any other sender returns at once.
			if (!(triggeringControl is IntAssignerControlViewModel pagingControl))
			{
				return;
			}

			if (this.TileView.BoolLedState || this.RemoteTileView.BoolLedState)
			{
				this.UpdateTileBanks();
			}
			else {
				foreach (var item in this.Banks)
				{
					// Each bank gets the first offset of the page; for example, page 3 with 20
					// banks gives 40.
					item.DetachActivatorAndSaveStream((pagingControl.IntValue - 1) * this.numberOfBanks);
				}
			}

			// The navigation's active page is updated and change notification raised for every
			// handled page change, whatever the view.
			this.OverviewNavigation.UpdateActivePageValue();
			this.OnPropertyChanged("OverviewNavigation");
		}

		private void OnOverviewNoPaddingPagingRangeChanged(object triggeringControl, EventArgs eventArgs)
		{
			this.OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.OverviewNoPadding, this.OverviewNoPaddingPaging, this.OverviewNoPaddingPagingMin, this.OverviewNoPaddingPagingMax);
			this.OnPropertyChanged("OverviewNavigation");
		}

		private void OnInputPagingRangeChanged(object triggeringControl, EventArgs eventArgs)
		{
			// Input passes elementsPerPage and the Normal format, unlike the overview and tile
			// paging sets.
			this.OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.Input, this.InputPaging, this.InputPagingMin, this.InputPagingMax, OverviewScreenPageFormat.Normal, this.elementsPerPage);
			this.OnPropertyChanged("OverviewNavigation");
		}

		private void OnOutputPagingRangeChanged(object triggeringControl, EventArgs eventArgs)
		{
			// The Normal format is used only when zoomed with a partial output type; all outputs,
			// or no zoom, use Short.
			var pageFormat = this.ZoomModeButton.BoolLedState && !this.OutputAll.BoolLedState
				? OverviewScreenPageFormat.Normal
				: OverviewScreenPageFormat.Short;

			this.OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.Output, this.OutputPaging, this.OutputPagingMin, this.OutputPagingMax, pageFormat, this.elementsPerPage);
			this.OnPropertyChanged("OverviewNavigation");
		}

		private void OnTilePagingRangeChanged(object triggeringControl, EventArgs eventArgs)
		{
			this.OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.Tile, this.TilePaging, this.TilePagingMin, this.TilePagingMax);
			this.OnPropertyChanged("OverviewNavigation");
		}

		private void OnRemoteTilePagingRangeChanged(object triggeringControl, EventArgs eventArgs)
		{
			this.OverviewNavigation.BuildPagingSet(OverviewScreenViewOptions.RemoteTile, this.RemoteTilePaging, this.RemoteTilePagingMin, this.RemoteTilePagingMax);
			this.OnPropertyChanged("OverviewNavigation");
		}

		private void OnExternalWindowSelectChanged(object triggeringControl, EventArgs eventArgs)
		{
			// Turning the external window switch on or off moves between the window-sized bank
			// count and the defaults.
			this.UpdateScreenBanks();
		}

		private void UpdateOutputTypeValidity(AssignerRegularity regularity)
		{
			// Bay0 (all outputs) is never made invalid or changed here.
			if (regularity != AssignerRegularity.Bay0)
			{
				// only enabled outputs can change...
				if (this.currentOutputLayer.GetPathsOfRegularity(regularity).Any() || this.currentOutputLayer.GetPathsOfRegularity(regularity.ToDry()).Any())
				{
					this.outputTypeLayers[regularity].OutputTypeSelectionFunction.GenericAssignerFunction.SetInputValidity(InputValidity.Valid);
				}
				else
				{
					this.outputTypeLayers[regularity].OutputTypeSelectionFunction.GenericAssignerFunction.SetInputValidity(InputValidity.Invalid);

					// If there are no other valid selectors that are checked, check all outputs as there will be no outputs otherwise.
					if (this.outputTypeLayers[regularity].OutputTypeSelectionFunction.CurrentBoolValue.BoolValue)
					{
						this.OutputAll.SendPress();
					}
				}
			}
		}

		private void UpdateBankFittedOnScreen(AddinStackSymbolSite bank)
		{
			// Bank numbers start at 1, so with 6 banks, banks 1 to 6 are fitted and banks 7 to 53
			// are not.
			bank.IsBankFittedOnScreen = bank.Number <= this.numberOfBanks;
		}
		#endregion Private Methods
	}
}
