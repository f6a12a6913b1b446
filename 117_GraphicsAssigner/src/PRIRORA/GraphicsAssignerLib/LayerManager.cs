using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.GraphicsAssignerLib.Layers;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.GraphicsAssignerLib.Swap;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using GraphicsAssigner;

namespace PRIRORA.GraphicsAssignerLib
{
	/// <summary>
	/// Manages the different layers of the GRAPHICS system. This is a Singleton class. Graphics layers are of
	/// four types: Input, Output, Overview, and Tile.
	/// </summary>
	public class LayerManager : Singleton<LayerManager>, IProjectItem
	{
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("LayerManager", SourceLevels.Information);

		public static readonly string s_systemLayerMetadataName = @"FACT";

		public static readonly string s_userLayerMetadataName = @"USER";

		public const int InvalidBayRegular = -1;

		/// <summary>
		/// All layers known to the layer manager, keyed by layer ID.
		/// </summary>
		private readonly Dictionary<string, IAssignerLayer> m_layers = new Dictionary<string, IAssignerLayer>();

		/// <summary>
		/// The layer memory: the metadata of all factory, user and query layers.
		/// </summary>
		private readonly List<LayerMetadata> m_layerMemory = new List<LayerMetadata>();

		private readonly Dictionary<int, SwapMetaData> m_swapMetaDataMap = new Dictionary<int, SwapMetaData>();

		private readonly Dictionary<string, int> m_layerIdToBayRegularMap = new Dictionary<string, int>();

		/// <summary>
		/// The list of TileConfigurationBlocks.
		/// </summary>
		private readonly List<TileConfigurationBlock> m_tileConfigurationBlockList = new List<TileConfigurationBlock>();

		/// <summary>
		/// The list of LayerSelectionBlocks.
		/// </summary>
		private readonly List<LayerSelectionBlock> m_layerSelectionBlockList = new List<LayerSelectionBlock>();

		/// <summary>
		/// The tile IDs of the connected channel tiles, in tile order.
		/// </summary>
		private readonly List<int> m_activeTileIds = new List<int>();

		/// <summary>
		/// Tile history of the source and destination tiles.
		/// </summary>
		private TileConfigurationBlock m_sourceTileHistory;

		private TileConfigurationBlock m_destTileHistory;

		/// <summary>
		/// Factory data seems to be immutable so we use static data so we know it will not change during
		/// the process lifetime.
		/// </summary>
		private static readonly FactoryNode[] s_baseFactoryNodes = new[]
		{
			new FactoryNode
			{
				// Factory IDs are negative, so they never clash with real tile IDs. They also act
				// as the TileId of factory layers.
				ID = -1,
				Name = @"Channels",
				Regularities = new RegularityPair(AssignerRegularity.PerChan, AssignerRegularity.PerDryChan).All,
			},
			new FactoryNode
			{
				ID = -2,
				Name = @"Stems",
				Regularities = new RegularityPair(AssignerRegularity.PerStem, AssignerRegularity.PerDryStem).All,
			},
			new FactoryNode
			{
				ID = -3,
				Name = @"Auxiliaries",
				Regularities = new RegularityPair(AssignerRegularity.PerAux, AssignerRegularity.PerDryAux).All
			},
			new FactoryNode
			{
				ID = -4,
				Name = @"Masters",
				Regularities = new RegularityPair(AssignerRegularity.PerMaster, AssignerRegularity.PerDryMaster).All
			},
			new FactoryNode
			{
				ID = -5,
				Name = @"VCAs",
				Regularities = new[]
				{
					AssignerRegularity.PerVca
				}
			},
			new FactoryNode
			{
				ID = -6,
				Name = @"Matrix Channels",
				Regularities = new[]
				{
					AssignerRegularity.PerMatrixChan
				}
			},
			new FactoryNode
			{
				ID = -7,
				Name = @"TB/Solo Channels",
				Regularities = new[]
				{
					AssignerRegularity.PerTalkbackChan,
					AssignerRegularity.PerSoloChan
				}
			}
		};

		/// <summary>
		/// The DAW node is added only when DAW control is on. This is decided once, when the class
		/// is first used.
		/// </summary>
		private static readonly FactoryNode[] s_defaultFactoryNodes = s_baseFactoryNodes.Concat(Options.Options.HasDawControl
				? new[]
				{
					new FactoryNode
					{
						ID = -8,
						Name = @"DAW",
						Regularities = new[]
						{
							AssignerRegularity.PerDawChan
						}
					}
				}
				: new FactoryNode[0])
			.ToArray();

		private static readonly FactoryNode s_oscFactoryNode = new FactoryNode
		{
			ID = -9,
			Name = @"OSC",
			Regularities = new[]
			{
				AssignerRegularity.PerOscControlPath
			}
		};

		/// <summary>
		/// Control receiving the tile layers sent by the client.
		/// </summary>
		private readonly AutoEventAssignerControl m_tileLayersControl;

		/// <summary>
		/// Event raised when the actual tile is called to a screen.
		/// </summary>
		public static event Action ActualTileCalledToScreen;

		public const int CurrentIProjectItemMajorVersion = 2;

		public const int CurrentIProjectItemMinorVersion = 2;

		public delegate void TileLayerReceivedDelegate(List<string> layerNames);

		public static TileLayerReceivedDelegate OnTileLayerReceived;

		public delegate void TileLayerUpdatedDelegate(string layerId);

		public static TileLayerUpdatedDelegate OnTileLayerUpdated;

		private static LayerManagerFlags s_flags;

		private LayerMetadataFunction m_layerMetadataFunction;

		private readonly OverviewLayer m_overviewLayer;

		/// <summary>
		/// Track whether the layer memory has been changed by user action.
		/// </summary>
		private volatile bool m_unsavedData;

		/// <summary>
		/// (Can be null).
		/// </summary>
		private GraphicsAssigner.AssistantQueueDriveConverter m_layerAssistant;

		private AutoEventAssignerControl m_tileInfoControl;

		/// <summary>
		/// The query layers currently in use. Can be null.
		/// </summary>
		private List<LayerMetadata> m_queryLayers;

		/// <summary>
		/// Control receiving the path label of the path being queried.
		/// </summary>
		private readonly AutoEventAssignerControl m_queryPathLabelControl;

		/// <summary>
		/// Control of the "Restrict to One Channel View" button.
		/// </summary>
		private readonly AutoEventAssignerControl m_restrictToOneChannelViewControl;

		/// <summary>
		/// Whether the output of the "Restrict to One Channel View" control was valid when last prepared.
		/// </summary>
		private bool m_restrictOutputValid;

		private bool m_inQueryMode;

		/// <summary>
		/// Copy of the LCD channel name displayed in the query layer.
		/// </summary>
		private string m_queryChannelName = string.Empty;

		/// <summary>
		/// The tile ID we are querying, or null if not querying.
		/// </summary>
		private int? m_queriedTileId;

		private bool m_cleanUserLayers;

		private readonly object m_queryLock = new object();

		private readonly object m_userLayerLock = new object();

		private readonly object m_layerMemoryLock = new object();

		private List<Tuple<int, string>> m_configuredChanTiles;

		private IUsesQueryFunctions m_queryFunctions;

		private static bool s_perScreenFunctionsCreated;

		private static readonly int s_maxChannelViews;

		/// <summary>
		/// Key is ChannelView Number.
		/// </summary>
		private static readonly Dictionary<int, AssignGuiBankToScreen> s_guiBankToScreenFunctions;

		/// <summary>
		/// Key is ChannelView Number. One per channel view.
		/// </summary>
		private static readonly Dictionary<int, AssignBankToScreenFunction> s_bankToScreenFunctions;

		/// <summary>
		/// Key is ChannelView Number "TileIdCalledToScreen" functions.  One per channel view.
		/// Use this function to report back which tile is called to channel view n.
		/// </summary>
		private static readonly Dictionary<int, ReadonlyIntAssignerFunction> s_tileIdCalledToScreenFunctions;

		/// <summary>
		/// Key is ChannelView Number, value is the tile ID shown on it.
		/// </summary>
		private static readonly Dictionary<int, int> s_tileIdOnChannelView;

		/// <summary>
		/// Whether we are restricted to only one channel view.
		/// </summary>
		private bool m_restrictedToOneChannelView;

		static LayerManager()
		{
			s_maxChannelViews = UISizes.MaxChannelViews;
			s_guiBankToScreenFunctions = new Dictionary<int, AssignGuiBankToScreen>();
			s_bankToScreenFunctions = new Dictionary<int, AssignBankToScreenFunction>();
			s_tileIdCalledToScreenFunctions = new Dictionary<int, ReadonlyIntAssignerFunction>();
			s_tileIdOnChannelView = new Dictionary<int, int>();
		}

		/// <summary>
		/// Contains the set of flags controlling the creation of various layers.
		/// </summary>
		public static LayerManagerFlags Flags
		{
			get { return s_flags; }
			set { s_flags = value; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public LayerManager()
		{
			m_layers.Add(@"Strips", new HomogeneousLayer(AssignerRegularity.PerStrip));
			HeterogeneousLayer emptyLayer = new HeterogeneousLayer();
			// Twelve Empty slots make one full bank.
			for (int i = 0; i < 12; i++)
			{
				emptyLayer.Add(RegularAndRegularity.Empty);
			}
			m_layers.Add(@"Empty", emptyLayer);


			// Formatted layers are keyed as "Formatted" plus the regularity name, and
			// GetFormattedLayer depends on that form. m_layers.Add throws if a key repeats.
			if ((Flags & LayerManagerFlags.CreateFormattedLayers) != 0)
			{
				if ((Flags & LayerManagerFlags.CreateFormattedLayerForChannels) != 0)
				{
					AddFormattedLayer(AssignerRegularity.PerChan);
					AddFormattedLayer(AssignerRegularity.PerDryChan);
				}
				AddFormattedLayer(AssignerRegularity.PerAux);
				AddFormattedLayer(AssignerRegularity.PerStem);
				AddFormattedLayer(AssignerRegularity.PerMaster);
				if (Options.Options.HasDryPaths)
				{
					AddFormattedLayer(AssignerRegularity.PerDryAux);
					AddFormattedLayer(AssignerRegularity.PerDryStem);
					AddFormattedLayer(AssignerRegularity.PerDryMaster);
				}
				if (Options.Options.HasTrackBusPaths)
				{
					AddFormattedLayer(AssignerRegularity.PerTrackBus);
				}
				if (Options.Options.HasMixMinusPaths)
				{
					AddFormattedLayer(AssignerRegularity.PerMixMinus);
				}
				if (Options.Options.SupportsOscControl)
				{
					AddFormattedLayer(AssignerRegularity.PerOscControlPath);
				}
				AddFormattedLayer(AssignerRegularity.PerVca);
				m_layers.Add(@"FormattedPerMuteGroup", new HomogeneousLayer(AssignerRegularity.PerMuteGroup));
			}

			if ((Flags & LayerManagerFlags.CreateTileLayersControl) != 0)
			{
				m_tileLayersControl = new AutoEventAssignerControl(@"TileLayersCtrl", AssignerRegularity.PerConsole);
				m_tileLayersControl.PrepareChanged += OnTileLayersPrepareChanged;
				m_tileLayersControl.DisplayChanged += OnTileLayersDisplayChanged;
				Assigner.TheAssigner.AssignByName(m_tileLayersControl, @"LayerPush", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
			}

			if ((Flags & LayerManagerFlags.CreateOverviewLayer) != 0)
			{
				m_overviewLayer = new OverviewLayer(true);
				if ((Flags & LayerManagerFlags.CreateTileLayers) != 0)
				{
					AutoEventAssignerControl commandListener = new AutoEventAssignerControl("LayerManagerShowfileCommandStatusListener", AssignerRegularity.PerConsole);
					commandListener.DisplayChanged += OnShowfileCommandStatusChanged;
					Assigner.TheAssigner.AssignByName(commandListener, @"ShowfileCommandDetails", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
					m_overviewLayer.OnLayerChanged += OnOverviewLayerChanged;
					m_overviewLayer.OnLayerChanged += RefreshQueryLayer;
					// If the overview is already populated, the handler is run once now so that
					// factory layers exist without waiting for a change.
					if (m_overviewLayer.IsPopulated)
					{
						OnOverviewLayerChanged(0, InvalidBayRegular);
					}
				}
				m_layers.Add(@"Overview", m_overviewLayer);
			}

			if ((Flags & LayerManagerFlags.CreateOverviewLayerNoPadding) != 0)
			{
				m_layers.Add(@"OverviewNoPadding", new OverviewLayer(false));
			}


			if ((Flags & LayerManagerFlags.CreateInputLayer) != 0)
			{
				m_layers.Add(@"Input", new InputLayer(false));
			}


			if ((Flags & LayerManagerFlags.CreateOutputLayers) != 0)
			{
				m_layers.Add(@"Output", new OutputLayer(false));

				m_layers.Add(@"OutputPerVca", new OutputLayerPerRegularity(AssignerRegularity.PerVca));
				m_layers.Add(@"OutputPerAux", new OutputLayerAllAuxRegularities());
				m_layers.Add(@"OutputPerMaster", new OutputLayerAllMasterRegularities());
				m_layers.Add(@"OutputPerStem", new OutputLayerAllStemRegularities());
				m_layers.Add(@"OutputPerMatrixChan", new OutputLayerPerRegularity(AssignerRegularity.PerMatrixChan));
				m_layers.Add(@"OutputPerSoloChan", new OutputLayerPerRegularity(AssignerRegularity.PerSoloChan));
			}

			if ((Flags & LayerManagerFlags.CreateMatrixLayers) != 0)
			{
				for (int no = AssignerRegularityHelper.Min(AssignerRegularity.PerMatrix); no <= AssignerRegularityHelper.Max(AssignerRegularity.PerMatrix); ++no)
				{
					m_layers.Add(@"Matrix" + no.ToString(), new MatrixLayer(no));
				}
			}

			m_queryPathLabelControl = new AutoEventAssignerControl(@"QueryPathLabel", AssignerRegularity.PerConsole);
			m_queryPathLabelControl.DisplayChanged += OnQueryPathLabelChanged;

			m_restrictToOneChannelViewControl = new AutoEventAssignerControl(@"LayerManagerRestrictToSingleChannelViewCtrl", AssignerRegularity.PerConsole);


			// Start off restricted to one channel view.
			m_restrictedToOneChannelView = true;

			// Clear the tile IDs shown on each channel view.
			for (int chanViewNum = 1; chanViewNum <= s_maxChannelViews; chanViewNum++)
			{
				// Every view starts with no tile (-1). This must run before
				// CreatePerScreenFunctions reads these entries.
				s_tileIdOnChannelView[chanViewNum] = InvalidBayRegular;
			}
			CreatePerScreenFunctions();
			RegisterCommands();
		}

		internal void ViewTeltanex()
		{
			ActualTileCalledToScreen?.Invoke();
		}

		public int? QueriedTileId
		{
			get { return m_queriedTileId; }
			private set { m_queriedTileId = value; }
		}

		public List<Tuple<int, string>> GetConfiguredChanTileIdAndNames()
		{
			return m_configuredChanTiles != null
				? m_configuredChanTiles.Select(tile => new Tuple<int, string>(tile.Item1, tile.Item2)).ToList()
				: new List<Tuple<int, string>>();
		}

		public List<Tuple<int, string>> GetFactoryTileIdAndNames()
		{
			return GetFactoryNodes()
				.Select(node => new Tuple<int, string>(node.ID, node.Name))
				.ToList();
		}

		/// <summary>
		/// Find the tile ID of the channel tile with the lowest bay regular.
		/// </summary>
		/// <returns>The ID of the tile found, or 0 if there is none.</returns>
		internal int NavigateDialog()
		{
			IEnumerable<TileConfig> configuredChanTiles = (from tileConfig in ConsoleHardwareConfigStore.GetTileConfigs() where tileConfig.TileType.IsChannelTileType() select tileConfig);
			int detectedTileId = 0;
			// The start value is one above the largest bay regular, so any configured channel tile
			// with a valid regular replaces it. The method returns 0 when no tile is found.
			int maxBayRegular = AssignerRegularityHelper.Max(AssignerRegularity.PerBay) + 1;

			foreach (TileConfig tc in configuredChanTiles)
			{
				if (tc.Regular < maxBayRegular)
				{
					maxBayRegular = tc.Regular;
					detectedTileId = tc.Id;
				}
			}

			return detectedTileId;
		}

		/// <summary>
		/// Find the tile ID of the first factory tile.
		/// </summary>
		/// <returns>The ID of the first factory tile.</returns>
		internal int CopyActivity()
		{
			return GetFactoryNodes()[0].ID;
		}

		/// <summary>
		/// Register an IUsesQueryFunctions object (in fact, the object that implements the query function).
		/// </summary>
		/// <param name="queryFunctions">The IUsesQueryFunctions object. Can be set to null to unregister the
		/// current value.</param>
		public void RegisterQueryManager(IUsesQueryFunctions queryFunctions)
		{
			m_queryFunctions = queryFunctions;
		}

		/// <summary>
		/// Set up layer selection blocks
		/// </summary>
		private void CreateLayerSelectionBlocks()
		{
			m_tileInfoControl = new AutoEventAssignerControl(@"TileInfo_HelperCtrl", AssignerRegularity.PerConsole);
			m_tileInfoControl.DisplayChanged += OnTileInfoChanged;
			Assigner.TheAssigner.AssignByName(m_tileInfoControl, @"Tile Information", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

			m_configuredChanTiles = new List<Tuple<int, string>>();

			foreach (TileConfig tileConfig in
				ConsoleHardwareConfigStore.GetTileConfigs().Where(tc => tc.TileType.IsChannelTileType()))
			{
				m_configuredChanTiles.Add(new Tuple<int, string>(tileConfig.Id, tileConfig.Name));

				if ((Flags & LayerManagerFlags.CreateLayerSelectionBlocks) != 0)
				{
					m_layerSelectionBlockList.Add(new LayerSelectionBlock(this, tileConfig.Id));
				}
			}
		}

		/// <summary>
		/// Gets the array of default factory nodes
		/// </summary>
		/// <returns></returns>
		private FactoryNode[] GetFactoryNodes()
		{
			FactoryNode[] defaultFactoryGroups = s_defaultFactoryNodes;

			// Add Open Sound Control paths if OSC is supported.
			if (Options.Options.SupportsOscControl)
			{
				// OSC is added last, after DAW, and a new array is built on every call.
				defaultFactoryGroups = defaultFactoryGroups.Append(s_oscFactoryNode)
					.ToArray();
			}

			return defaultFactoryGroups;
		}

		/// <summary>
		/// Copy Label value onto LCD channel name on query layer.
		/// </summary>
		private void OnQueryPathLabelChanged(object sender, ValueEventArgs e)
		{
			NameDisplayValueEventArgs valueArgs = e as NameDisplayValueEventArgs;
			m_queryChannelName = (valueArgs == null) ? @"Unknown" : valueArgs.LongName;
			RenameQueryLayers(m_queryChannelName);
		}

		/// <summary>
		/// Need the concept of query mode within the layers to make the tick boxes for banks work.
		/// </summary>
		/// <param name="queryingTileId">The tile ID being queried, or null if entering/exiting query mode.</param>
		/// <param name="inQueryMode"></param>
		public void SetLayerAndBankQueryMode(int? queryingTileId, bool inQueryMode)
		{
			lock (m_queryLock)
			{
				m_inQueryMode = inQueryMode;
				QueriedTileId = queryingTileId;
				foreach (LayerSelectionBlock layerBlock in m_layerSelectionBlockList)
				{
					UpdateQueryInversion(layerBlock);
				}
			}
		}

		/// <summary>
		/// Create the qlayers from the query result.
		/// </summary>
		/// <param name="regularity">The regularity we are querying in this query.</param>
		/// <param name="regular">The regular in <paramref name="regularity"/> that we are querying in this query.</param>
		/// <param name="tileId">The tile ID of the tile that initiated the query.  Null if the query was initiated by
		/// function.</param>
		/// <param name="queryResult">The result of the query, or null if there is no result.</param>
		public void CreateQueryLayers(AssignerRegularity regularity, int regular, int? tileId, QueryResult queryResult)
		{
			lock (m_queryLock)
			{
				bool isValidQuery = queryResult != null;

				if (isValidQuery)
				{
					List<int> copiedTileIdCopy;
					lock (m_activeTileIds)
					{
						// The active tile list is copied under its own lock, so the query does not
						// hold that lock while it builds layers.
						copiedTileIdCopy = new List<int>(m_activeTileIds);
					}

					// Exclude the query tile ID from the list of tile IDs
					if (tileId.HasValue)
					{
						// The tile that started the query keeps its own layers and gets no query
						// layer.
						copiedTileIdCopy.Remove(tileId.Value);
					}

					// Binding the label control triggers OnQueryPathLabelChanged, which renames
					// any existing query layers.
					Assigner.TheAssigner.AssignByName(m_queryPathLabelControl, @"PathLabel", regularity, regular, 0, AssignerFunctionLocation.Here);

					// Convert the query result into a list of LayerMetadata objects.
					List<LayerMetadata> queryLayers = CreateQueryLayerMetadata(queryResult, copiedTileIdCopy);
					SetLayerMemory(queryLayers);
					m_queryLayers = queryLayers;
				}
				else
				{
					// A null result removes the previous query layers from m_layers. Swap buttons
					// are enabled again only in this case.
					if (m_queryLayers != null)
					{
						RemoveLayers(m_queryLayers);
						m_queryLayers = null;
					}
				}

				// Invalidate on-screen tile layers
				foreach (LayerSelectionBlock layerBlock in m_layerSelectionBlockList)
				{
					layerBlock.UpdateFromLayerLibrary(true);
					layerBlock.m_swapBlock.SetSwapButtonState(!isValidQuery);
				}
			}
		}

		/// <summary>
		/// Whether one of the query layers has the given layer ID.
		/// </summary>
		/// <param name="layerId">The layer ID.</param>
		internal bool CopyPartition(string layerId)
		{
			return m_queryLayers != null && m_queryLayers.Any(l => l.LayerId == layerId);
		}

		/// <summary>
		/// Handles tile information changes, recording which channel tiles are connected.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTileInfoChanged(object sender, ValueEventArgs e)
		{
			TileListValueEventArgs grp = e as TileListValueEventArgs;
			if (grp != null)
			{
				var activeTileIdCopy = new List<int>();

				TileConfig[] orderedTileConfigs =
					ConsoleHardwareConfigStore.OrderTileConfigs(ConsoleHardwareConfigStore.GetTileConfigs());

				// The outer loop runs over the ordered tile configurations, so m_activeTileIds
				// keeps tile order and not the order of the event list. Connected tiles with no
				// configuration are left out.
				for (var i = 0; i < orderedTileConfigs.Length; ++i)
				{
					foreach (TileValueEventArgs tileValueEventArgs in grp.TileList.Where(tile => tile.IsConnected))
					{
						var chanTileValueEventArgs = tileValueEventArgs as ChanTileValueEventArgs;
						if (chanTileValueEventArgs != null && chanTileValueEventArgs.TileId == orderedTileConfigs[i].Id)
						{
							activeTileIdCopy.Add(orderedTileConfigs[i].Id);
							break;
						}
					}
				}

				lock (m_activeTileIds)
				{
					m_activeTileIds.Clear();
					m_activeTileIds.AddRange(activeTileIdCopy); // Save a copy
				}
			}
		}

		/// <summary>
		/// Responds to the arrival of a new tile layer, and creates a new HeterogeneousLayer for it.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTileLayersDisplayChanged(object sender, ValueEventArgs e)
		{
			TileLayerEventArgs args = e as TileLayerEventArgs;
			if (args == null)
			{
				return;
			}

			SetBayRegular(args.BayRegular, args.LayerId);

			lock (m_layers)
			{
				IAssignerLayer existingLayer;
				// A layer ID seen before has its regulars updated in place. OnTileLayerReceived
				// fires only when a new layer ID is added, and it gets a snapshot of all keys.
				if (m_layers.TryGetValue(args.LayerId, out existingLayer))
				{
					// Update existing layer with correct regularities
					var hlayer = existingLayer as HeterogeneousLayer;
					hlayer?.SetRegulars(args.Regulars);
				}
				else
				{
					// Create a new layer  since we didn't find it in the collection.
					m_layers[args.LayerId] = new HeterogeneousLayer(args.Regulars);
					TileLayerReceivedDelegate delegateCopy = OnTileLayerReceived;
					if (delegateCopy != null)
					{
						var renamedLayers = m_layers.Keys.ToList();
						delegateCopy(renamedLayers);
					}
				}
			}
			OnTileLayerUpdated?.Invoke(args.LayerId);
		}

		/// <summary>
		/// Invalidates the tile layers control.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTileLayersPrepareChanged(object sender, PrepareEventArgs e)
		{
			// The content sent is not used. The send only invalidates the control.
			m_tileLayersControl.Send(new TextValueEventArgs(string.Empty)); // Not used, but we just need to invalidate the layer.
		}

		/// <summary>
		/// Create one tile ID called to screen function per possible channel view.
		/// </summary>
		private void CreatePerScreenFunctions()
		{
			// The per-view functions are static, so only the first instance creates them. A second
			// instance logs a warning and shares them.
			if (s_perScreenFunctionsCreated)
			{
				s_trace.TraceEvent(TraceEventType.Warning, 0, @"CreatePerScreenFunctions called twice for this instance!");
			}
			else
			{
				s_perScreenFunctionsCreated = true;
				for (int chanViewNum = 1; chanViewNum <= s_maxChannelViews; chanViewNum++)
				{
					s_bankToScreenFunctions[chanViewNum] = new AssignBankToScreenFunction(chanViewNum);
					s_guiBankToScreenFunctions[chanViewNum] = new AssignGuiBankToScreen(chanViewNum, this);
					s_tileIdCalledToScreenFunctions[chanViewNum] = new ReadonlyIntAssignerFunction(@"TileIdCalledToScreen",
						AssignerRegularity.PerConsole, 0, chanViewNum, s_tileIdOnChannelView[chanViewNum]);
				}
			}
		}

		/// <summary>
		/// Clean the user layers when commands other than wait for self are sent by the client.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnShowfileCommandStatusChanged(object sender, ValueEventArgs e)
		{
			CommandDetailsValueEventArgs args = e as CommandDetailsValueEventArgs;
			if (args == null)
			{
				return;
			}

			bool cleanUserLayers = args.CmdType != CommandType.WaitForConsoleConfig;

			// User layers are cleaned only as the status changes from WaitForSelf to another
			// command. A repeat of a non-wait command does nothing more.
			if (cleanUserLayers && !m_cleanUserLayers)
			{
				lock (m_userLayerLock)
				{
					// At this point, paths that cannot be mapped are logged at Error level, unlike
					// the Information default.
					bool tileToRemove = CleanUserLayers(TraceEventType.Error);
					UpdateAction(true, tileToRemove);
				}
			}

			m_cleanUserLayers = cleanUserLayers;
			s_trace.TraceEvent(TraceEventType.Verbose, 0, @"OnShowfileCommandStatusChanged:  CommandType={0}, cleanUserLayers={1}.", args.CmdType,
				m_cleanUserLayers);
		}

		/// <summary>
		/// Exists to make sure that the layers (and their associated assigner functions) are created beforehand.
		/// </summary>
		public void EnsureCreation()
		{
		}

		/// <summary>
		/// This is needed because the assigner name server might not have been opened when the singleton
		/// is created so the tile layers are set up at a later point.
		/// </summary>
		public void SetupTileLayers()
		{
			if ((Flags & LayerManagerFlags.CreateTileLayers) != 0)
			{
				CreateLayerSelectionBlocks();

				// Create TileLayerHistory for both source and dest
				m_tileConfigurationBlockList.Add(m_sourceTileHistory = new TileConfigurationBlock(@"Source.", 1, LayerType.System, this, true));
				m_tileConfigurationBlockList.Add(m_destTileHistory = new TileConfigurationBlock(@"Dest.", 1, LayerType.User, this, true));

				// Popup source history for each screen
				for (int screenNum = 1; screenNum <= s_maxChannelViews; screenNum++)
				{
					m_tileConfigurationBlockList.Add(new TileConfigurationBlock(@"PopupSource" + screenNum.ToString() + @".", screenNum, LayerType.System, this, false));
				}

				m_layerAssistant = new GraphicsAssigner.AssistantQueueDriveConverter(this);

				// Registration with the project client happens only when a client exists. Without
				// one, the layers are never saved or loaded.
				if (Singleton<Project>.Instance.Client != null)
				{
					Singleton<Project>.Instance.Client.AddProjectItem(this, MementoSerializationScheme.DataContractLz4);
					Singleton<Project>.Instance.Client.AddDataContractLz4Serialization(this, new List<Type> { typeof(LayersMemento) }, new LayerManagerDataContractResolver());
				}

				// create the layer metadata function if needed
				if ((Flags & LayerManagerFlags.CreateLayerMetadataFunction) == LayerManagerFlags.CreateLayerMetadataFunction)
				{
					m_layerMetadataFunction = new LayerMetadataFunction(@"LayerManager.Metadata", AssignerRegularity.PerConsole, 0, 0);
				}

				m_restrictToOneChannelViewControl.PrepareChanged += RestrictToOneChannelView_OnPrepareChanged;
				m_restrictToOneChannelViewControl.DisplayChanged += RestrictToOneChannelView_OnDisplayChanged;

				// This runs last so that the history blocks and the metadata function exist before
				// the user layers are first pushed.
				InitUserLayers();
			}
		}

		/// <summary>
		/// Set the new value in the TileIdCalledToScreen function for the tile ID to show on the given channel view.
		/// </summary>
		/// <param name="channelViewNum">The channel view number to show the tile on, in the range
		/// 1..<see cref="s_maxChannelViews"/>.</param>
		/// <param name="tileId">The tile to show on the given channel view. To show no tile, use -1.</param>
		private void SetTileIdCalledToScreen(int channelViewNum, int tileId)
		{
			s_tileIdOnChannelView[channelViewNum] = tileId;
			s_tileIdCalledToScreenFunctions[channelViewNum].SendValue(tileId);
		}

		/// <summary>
		/// Called before the "Restrict to One Channel View" button changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RestrictToOneChannelView_OnPrepareChanged(object sender, PrepareEventArgs e)
		{
			// When the control's output is not valid, the restriction is dropped. Display changes
			// are then ignored until a valid prepare arrives.
			m_restrictOutputValid = e.OutputValid == OutputValidity.OutputValid;
			if (!m_restrictOutputValid)
			{
				SetRestrictToOneChannelView(false);
			}
		}

		/// <summary>
		/// Called when the "Restrict to One Channel View" button changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RestrictToOneChannelView_OnDisplayChanged(object sender, ValueEventArgs e)
		{
			if (m_restrictOutputValid)
			{
				LedValueEventArgs args = e as LedValueEventArgs;
				if (args != null)
				{
					bool restrict = args.LedStatus == LedStatus.On;
					s_trace.TraceEvent(TraceEventType.Verbose, 0, string.Format(@"RestrictToOneChannelView_OnDisplayChanged called with {0}", restrict));
					SetRestrictToOneChannelView(restrict);
				}
			}
		}

		/// <summary>
		/// Restrict to one channel view, or allow more than one.
		/// </summary>
		/// <param name="newState"></param>
		private void SetRestrictToOneChannelView(bool newState)
		{
			// this doesn't work if numChannelviews grows larger than 2
			int numChannelViews = s_tileIdOnChannelView.Count;
			// Only one or two channel views are handled. More than two throws, and fewer than two
			// makes this a no-op.
			if (numChannelViews > 2)
			{
				throw new InvalidOperationException(@"Invalid ChannelView count");
			}
			if (numChannelViews < 2)
			{
				// if there is only 1 channel view there is no point doing anything here
				return;
			}

			// we only want to do something if the state has changed.
			if (newState != m_restrictedToOneChannelView)
			{
				if (newState)
				{
					// Restrict to one Channel View (locked)
					// the second channel view is to be cleared
					int tileIdToRemove = s_tileIdOnChannelView[2];
					// Locking clears channel view 2 both on the display and in the recorded tile
					// ID. The block that was showing that tile is then deselected.
					s_bankToScreenFunctions[2].SendToDisplays(new LayerPositionValueEventArgs(@"Empty", 1));
					SetTileIdCalledToScreen(2, InvalidBayRegular);

					s_trace.TraceEvent(TraceEventType.Verbose, 0, string.Format(@"RestrictToOneChannelView_OnDisplayChanged: deselecting tile {0}", tileIdToRemove));
					// we have to remove the LayerSelectionBlock for the things current on the second channel view
					if (tileIdToRemove > 0)
					{
						LayerSelectionBlock layersToRemove = m_layerSelectionBlockList.FirstOrDefault(l => l.TileId.Equals(tileIdToRemove));

						layersToRemove?.DeselectBankToScreenFunction();
					}
				}
				else
				{
					// Allow more than one channel view. (unlocked)
					int existingTileId = s_tileIdOnChannelView[1];
					ScreenType screenType;

					var found = ConsoleHardwareConfigStore.GetScreenTypeForTileId(existingTileId, out screenType);
					if (ConsoleHardwareConfigStore.GetTileConfigFromTileId(existingTileId) != null)
					{
						// Unlocking moves view 1's tile to view 2 only on a split screen. The last
						// layer position moves with it, and view 1 is sent the Empty layer.
						if (found && screenType == ScreenType.Main)
						{
							// the second channel view now needs to be shown
							// the channel view 1 needs to be cleared
							SetTileIdCalledToScreen(1, InvalidBayRegular);
							SetTileIdCalledToScreen(2, existingTileId);

							object lastValue = s_bankToScreenFunctions[1].LastDisplayedValue;
							LayerPositionValueEventArgs layerPosition = lastValue as LayerPositionValueEventArgs;
							if (layerPosition != null)
							{
								s_bankToScreenFunctions[1].SendToDisplays(new LayerPositionValueEventArgs(@"Empty", 1));
								s_bankToScreenFunctions[2].SendToDisplays(layerPosition);
							}
						}
					}
				}

				// The restriction state is stored in the project, so a change marks the data as
				// unsaved. This happens only when the state actually changes.
				m_unsavedData = true;
				// keep track on what it was before
				m_restrictedToOneChannelView = newState;
			}
		}

		/// <summary>
		/// Send the layer memory to the layer metadata function.
		/// </summary>
		internal void SaveMemory()
		{
			lock (m_layerMemoryLock)
			{
				LayerMetadataFunction mappedFuncCopy = m_layerMetadataFunction;
				if (mappedFuncCopy == null)
					return;

				mappedFuncCopy.SendMetadata(m_layerMemory);
			}
		}


		/// <summary>
		/// Show empty user layers.
		/// </summary>
		private void InitUserLayers()
		{
			s_trace.TraceEvent(TraceEventType.Verbose, 0, @"InitUserLayers");

			var tilesToUse = new List<LayerMetadata>();

			foreach (TileConfig tileConfig in
				ConsoleHardwareConfigStore.OrderTileConfigs(ConsoleHardwareConfigStore.GetTileConfigs().Where(tc => tc.TileType.IsChannelTileType())))
			{
				// Default user layers for each channel tile
				foreach (int userLayerRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerLayer))
				{
					LayerMetadata userLayer = new LayerMetadata
					{
						TileId = tileConfig.Id,
						LayerRegular = userLayerRegular,
						LayerType = LayerType.User,
						LayerColour = LedColourType.NotSet,
						LayerId = s_userLayerMetadataName + @" " + tileConfig.Id.ToString() + @" " + userLayerRegular.ToString(),
						LayerName = @"User " + userLayerRegular.ToString(),
						Banks = new List<BankMetadata>()
					};
					SetBayRegular(tileConfig.Regular, userLayer.LayerId);

					foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBank))
					{
						BankMetadata bank = new BankMetadata
						{
							BankColour = LedColourType.NotSet,
							BankName = string.Empty,
							BankRegular = regular,
							Regulars = new List<RegularAndRegularity>()
						};

						for (int i = 0; i < 12; i++)
						{
							bank.Regulars.Add(RegularAndRegularity.Empty);
						}
						userLayer.Banks.Add(bank);
					}
					tilesToUse.Add(userLayer);
				}
			}

			lock (m_layerMemoryLock)
			{
				// Existing user layers are all replaced by empty defaults. Factory and query
				// layers are kept.
				m_layerMemory.RemoveAll(l => l.LayerType == LayerType.User);
				m_layerMemory.AddRange(tilesToUse);
				SaveMemory();
			}

			SetLayerMemory(tilesToUse);
		}

		/// <summary>
		/// Gets a layer by name. This may return null if the specified layer name doesn't refer to
		/// a valid layer.
		/// </summary>
		/// <param name="name">The name of the layer to get.</param>
		/// <returns></returns>
		public IAssignerLayer GetLayer(string name)
		{
			lock (m_layers)
			{
				IAssignerLayer layer;
				if (m_layers.TryGetValue(name, out layer))
				{
					return layer;
				}
			}

			return null;
		}

		/// <summary>
		/// Put a layer into the layer collection.
		/// </summary>
		/// <param name="name">The name of the layer to register.</param>
		/// <param name="layer">The layer to register.</param>
		internal void OrderOutline(string name, IAssignerLayer layer)
		{
			lock (m_layers)
			{
				m_layers[name] = layer;
			}
		}

		/// <summary>
		/// Get the formatted layer for the given regularity.
		/// </summary>
		/// <param name="regularity"></param>
		/// <returns>The layer, or null if the requested regularity is not supported by LayerManager.</returns>
		public IAssignerLayer GetFormattedLayer(AssignerRegularity regularity)
		{
			return GetLayer(@"Formatted" + regularity.ToString());
		}

		/// <summary>
		/// Adds the formatted layer for the given regularity.
		/// </summary>
		/// <param name="regularity"></param>
		private void AddFormattedLayer(AssignerRegularity regularity)
		{
			m_layers.Add(@"Formatted" + regularity.ToString(), new FormattedRegularityLayer(regularity));
		}

		/// <summary>
		/// Converts a SortedList of RegularAndRegularity objects into a HeterogeneousLayer object.
		/// </summary>
		/// <param name="sortedRegularsAndRegularities"></param>
		/// <returns>The HeterogeneousLayer object.</returns>
		private HeterogeneousLayer CreateLayerFromRegulars(SortedList<int, RegularAndRegularity> sortedRegularsAndRegularities)
		{
			HeterogeneousLayer layer = new HeterogeneousLayer();

			if (sortedRegularsAndRegularities.Count == 0)
			{
				// This will go out as an empty layer
			}
			else if (sortedRegularsAndRegularities.Count <= 12)
			{
				layer.Add(sortedRegularsAndRegularities.Values);
				layer.FillToNextBank(12);
			}
			else
			{
				// With more than 12 paths, each change of regularity starts a new bank, so one
				// bank never holds two regularities. This relies on the SortedList order grouping
				// each regularity together.
				AssignerRegularity lastRegularity = AssignerRegularity.NotSet;
				foreach (RegularAndRegularity rr in sortedRegularsAndRegularities.Values)
				{
					if (lastRegularity == AssignerRegularity.NotSet)
					{
						lastRegularity = rr.Regularity;
					}
					else if (lastRegularity != rr.Regularity)
					{
						layer.FillToNextBank(12);
						lastRegularity = rr.Regularity;
					}

					layer.Add(rr);
				}

				// Pads the last bank so the layer is always a whole number of 12-slot banks.
				layer.FillToNextBank(12);
			}

			return layer;
		}

		/// <summary>
		/// Format the name of a query layer.
		/// </summary>
		/// <param name="layerRegular"></param>
		/// <param name="channelName"></param>
		/// <returns></returns>
		private string FormatQueryLayerName(int layerRegular, string channelName)
		{
			return String.Format(@"Q{0} {1}", layerRegular, channelName);
		}

		/// <summary>
		/// Rename the query layers with the channel name.
		/// </summary>
		/// <param name="channelName"></param>
		private void RenameQueryLayers(string channelName)
		{
			lock (m_queryLock)
			{
				if (m_queryLayers == null)
				{
					return;
				}

				foreach (LayerMetadata layerMetadata in m_queryLayers)
				{
					layerMetadata.LayerName = FormatQueryLayerName(layerMetadata.LayerRegular, channelName);
				}

				foreach (LayerSelectionBlock layerBlock in m_layerSelectionBlockList)
				{
					layerBlock.UpdateFromLayerLibrary(true);
				}
			}
		}

		/// <summary>
		/// Convert the QueryResult into a list of LayerMetadata objects.
		/// </summary>
		/// <param name="queryResult">The query result to convert.</param>
		/// <param name="channelViewUsedTileIds">Which tile IDs were added to the channel view.</param>
		/// <returns>References to the newly created LayerMetadata objects.</returns>
		private List<LayerMetadata> CreateQueryLayerMetadata(QueryResult queryResult, IReadOnlyList<int> channelViewUsedTileIds)
		{
			// Temporary structure for storing the created LayerMetadata objects before addition to
			// the layer memory and assignment.
			List<LayerMetadata> outputList = new List<LayerMetadata>();

			// Build a layer of the input regulars
			HeterogeneousLayer inputRegulars = CreateLayerFromRegulars(queryResult.RoutedPathsIn);

			// Build a layer of the output regulars
			HeterogeneousLayer outputRegulars = CreateLayerFromRegulars(queryResult.RoutedPathsOut);

			// Work out how many banks there are in the input.
			int noOfBanks = inputRegulars.NoOfBanks();

			// Create a LayerMetadata object per tile ID that was added to the channel view
			for (int i = 0; i < channelViewUsedTileIds.Count; i++)
			{
				int tileId = channelViewUsedTileIds[i];

				// Next starting bank index
				int nextStartingBankIndex = i + 1;

				// Create a metadata object for each regularity and for each bank in that regularity.
				foreach (int regularity in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerLayer))
				{
					// Create metadata object for the query regular
					LayerMetadata metadata = new LayerMetadata
					{
						TileId = tileId,
						LayerId = @"QUERY " + tileId.ToString() + @" " + regularity.ToString(),
						LayerName = FormatQueryLayerName(regularity, m_queryChannelName),
						LayerRegular = regularity,
						LayerColour = LedColourType.NotSet,
						LayerType = LayerType.Temporary,
						Banks = new List<BankMetadata>()

					};

					// Create bank metadata for each bank of the query regularity.
					foreach (int bankRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBank))
					{
						// Combined bank indices 1..noOfBanks come from the input layer, and later
						// ones come from the output layer. With 2 input banks, combined index 3
						// becomes output bank 1.
						bool isInputBank = nextStartingBankIndex <= noOfBanks;
						HeterogeneousLayer layerToUse = isInputBank ? inputRegulars : outputRegulars;

						// Work out what bank to use: in the input or output
						int bankIndex = isInputBank ? nextStartingBankIndex : nextStartingBankIndex - noOfBanks;

						// Get the bank's default name and append io detail if needed
						string defaultBankName = layerToUse.DefaultBankName(bankIndex);

						if (!string.IsNullOrEmpty(defaultBankName))
						{
							defaultBankName += isInputBank ? @" input" : @" output";
						}

						// Get the content of the bank
						List<RegularAndRegularity> bankContent = layerToUse.BankContent(bankIndex);

						// There may be no content for the bank, so fill it with empty paths.
						if (bankContent == null)
						{
							defaultBankName = string.Empty;
							bankContent = new List<RegularAndRegularity>();
							for (int i1 = 0; i1 < 12; i1++)
								bankContent.Add(RegularAndRegularity.Empty);
						}

						// Create the metadata with the just-constructed data.
						BankMetadata bank = new BankMetadata
						{
							BankName = defaultBankName,
							BankRegular = bankRegular,
							BankColour = layerToUse.DefaultBankColour(bankIndex),
							BankOnTile = (regularity == AssignerRegularityHelper.Min(AssignerRegularity.PerLayer) && bankRegular == AssignerRegularityHelper.Min(AssignerRegularity.PerBank)), // hardcoded to show banks on tile for Q_Regular at creation,
							Regulars = bankContent
						};

						// if the bank name is empty then check for an empty bank and assign an
						// appropriate name.
						if (bank.BankRegular == AssignerRegularityHelper.Min(AssignerRegularity.PerBank) && string.IsNullOrEmpty(bank.BankName))
						{
							bank.BankName = @"Empty";
						}

						// Banks are handed out round-robin across the tiles. With 3 tiles, tile 0
						// takes combined banks 1, 4, 7 and so on, and tile 1 takes banks 2, 5, 8.
						nextStartingBankIndex += channelViewUsedTileIds.Count;

						// Add the populated bank to the metadata
						metadata.Banks.Add(bank);
					}

					outputList.Add(metadata);
				}
			}

			return outputList;
		}

		/// <summary>
		/// Refreshes the query layer when the overview layer changes.
		/// </summary>
		/// <param name="first"></param>
		/// <param name="second"></param>
		private void RefreshQueryLayer(int first, int second)
		{
			m_queryFunctions?.RefreshQueryLayer();
		}

		/// <summary>
		/// Create the factory layers from the OverviewLayer.
		/// </summary>
		/// <param name="first"></param>
		/// <param name="second"></param>
		private void OnOverviewLayerChanged(int first, int second)
		{
			s_trace.TraceEvent(TraceEventType.Verbose, 0, @"OnOverviewLayerChanged");

			// Create layers for each factory node
			List<LayerMetadata> systemLayers = new List<LayerMetadata>();
			foreach (FactoryNode node in GetFactoryNodes())
			{
				// Collate all the regularities for this node
				List<RegularAndRegularity> regularsAndRegularities = new List<RegularAndRegularity>();
				foreach (AssignerRegularity regularity in node.Regularities)
				{
					regularsAndRegularities.AddRange(m_overviewLayer.GetPathsOfRegularity(regularity));
				}

				int j = 0;
				List<LayerMetadata> layers = new List<LayerMetadata>();

				// Create all the Tile layers for this particular factory layer
				foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerLayer))
				{
					LayerMetadata layer = new LayerMetadata
					{
						TileId = node.ID,
						LayerRegular = regular,
						LayerType = LayerType.System,
						LayerId = s_systemLayerMetadataName + @" " + node.ID + @" " + regular,
						Banks = new List<BankMetadata>()
					};

					// Populate each layer with banks
					foreach (int bankRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBank))
					{
						// When the paths are used up, the rest of the banks become 12 Empty slots,
						// and nothing is read from the list.
						bool noMorePaths = regularsAndRegularities.Count == 0 || j >= regularsAndRegularities.Count;
						List<RegularAndRegularity> bankContents;
						if (noMorePaths)
						{
							bankContents = Enumerable.Range(1, 12).Select(_ => RegularAndRegularity.Empty).ToList();
						}
						else
						{
							// Fill up the layer with the required number of programs
							bankContents = new List<RegularAndRegularity>();
							for (int i = 0; i < 12; i++)
							{
								RegularAndRegularity program;
								if (j < regularsAndRegularities.Count)
								{
									// j is shared across every layer and bank of this node, so
									// paths fill banks in order and continue from one layer to the
									// next.
									program = regularsAndRegularities[j++];
								}
								else
								{
									program = RegularAndRegularity.Empty;
								}
								// The bank gets a new RegularAndRegularity built from the path's
								// values, not the path instance from the overview layer.
								bankContents.Add(new RegularAndRegularity(program.Regularity, program.Regular));
							}
						}

						// Create the bank metadata
						BankMetadata bank = new BankMetadata
						{
							BankRegular = bankRegular,
							Regulars = bankContents
						};

						// Add it to the layer metadata
						layer.Banks.Add(bank);
					}
					// The bank names and colours are worked out from a layer built from the filled
					// banks, which is why they are set only after all banks have been added.
					HeterogeneousLayer virtLayer = new HeterogeneousLayer(layer);

					// Set the layer and bank *names* based on which ones are filled with programs.
					layer.LayerColour = virtLayer.DefaultBankColour(AssignerRegularityHelper.Min(AssignerRegularity.PerBank));
					foreach (BankMetadata bankMetadata in layer.Banks)
					{
						bankMetadata.BankName = virtLayer.DefaultBankName(bankMetadata.BankRegular);
						bankMetadata.BankColour = virtLayer.DefaultBankColour(bankMetadata.BankRegular);
					}

					// Add this layer to the collection
					layers.Add(layer);
				}

				// Set the layer names
				// How many layers were created, is it more than 1?
				bool createMultipleLayers = layers.Count(l => !l.IsEmpty) > 1;
				for (int i = 0; i < layers.Count; i++)
				{
					layers[i].LayerName = layers[i].IsEmpty
						? ""
						: node.Name + (createMultipleLayers ? string.Format(" {0}", ((char)(65 + i))) : "");
				}

				// Add them to the collection of layers to be loaded into memory.
				systemLayers.AddRange(layers);

				// Work out if we managed to fit all regularities appropriately into banks
				if (j < regularsAndRegularities.Count)
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, @"Ran out of space in layers on factory tile ID={0} Name={1}", node.ID, node.Name);
				}
			}

			// Add these layers to the memory so that we can save them out.
			lock (m_layerMemoryLock)
			{
				m_layerMemory.RemoveAll(layer => layer.LayerType == LayerType.System);
				m_layerMemory.AddRange(systemLayers);

				SaveMemory();
			}

			// Refresh the layers now the system ones are in place
			SetLayerMemory(systemLayers);

			// Refresh the user layers
			lock (m_userLayerLock)
			{
				// After the factory layers are rebuilt, the user layers are cleaned only while a
				// non-wait showfile command is active.
				if (m_cleanUserLayers)
				{
					CleanUserLayers();
				}

				UpdateAction(true, true);
			}
		}

		/// <summary>
		/// Clean the user layers of unmappable information.
		/// </summary>
		/// <param name="tileLoggingLevel"></param>
		/// <returns></returns>
		private bool CleanUserLayers(TraceEventType tileLoggingLevel = TraceEventType.Information)
		{
			List<LayerMetadata> userLayers;

			lock (m_layerMemoryLock)
			{
				userLayers = m_layerMemory.Where(layer => layer.LayerType == LayerType.User).ToList();
			}

			bool cleaned = false;
			foreach (LayerMetadata layerToClean in userLayers)
			{
				bool layerCleaned = CleanLayerMetadata(layerToClean, tileLoggingLevel);
				cleaned |= layerCleaned;
			}

			SetLayerMemory(userLayers);

			if (cleaned)
			{
				SaveMemory();
			}

			return cleaned;
		}

		/// <summary>
		/// Clean the layer and returns a flag indicating whether it was modified.
		/// </summary>
		/// <param name="layerToClean">The layer to clean.</param>
		/// <param name="tileLoggingLevel"></param>
		/// <returns></returns>
		private bool CleanLayerMetadata(LayerMetadata layerToClean, TraceEventType tileLoggingLevel)
		{
			bool modified = false;
			foreach (BankMetadata bankMetadata in layerToClean.Banks)
			{
				for (int i = 0; i < bankMetadata.Regulars.Count; i++)
				{
					RegularAndRegularity regularAndRegularity = bankMetadata.Regulars[i];

					// The user layer may have values that are not appropriate for the currently loaded
					// hardware configuration.
					if (!PathNumMapViewer.TheViewer.PathDisplayed(regularAndRegularity.Regularity, regularAndRegularity.Regular))
					{
						s_trace.TraceEvent(tileLoggingLevel, 0, @"CleanLayerMetadata: layer {0}, bank {1}, path {2}, {3} {4} -> NotSet",
							layerToClean.LayerId, bankMetadata.BankName, i, regularAndRegularity.Regularity, regularAndRegularity.Regular);
						bankMetadata.Regulars[i] = RegularAndRegularity.Empty;
						modified = true;
					}
				}
			}

			return modified;
		}

		/// <summary>
		/// Passes the given layer, or all user and factory layers if the ID is empty, on to the layer assistant.
		/// </summary>
		/// <param name="layerId">The layer's ID.</param>
		internal void DisposeTreeNode(string layerId)
		{
			if (m_layerAssistant == null || layerId == null)
				return;


			lock (m_layers)
			{
				// An empty ID pushes every USER and FACT layer. A null ID does nothing.
				if (layerId == String.Empty)
				{
					foreach (string key in m_layers.Keys)
					{
						if (key.StartsWith(s_userLayerMetadataName + @" ") || key.StartsWith(s_systemLayerMetadataName + @" "))
						{
							HeterogeneousLayer heteroLayer = m_layers[key] as HeterogeneousLayer;
							if (heteroLayer != null)
							{
								m_layerAssistant.DisposeTreeNode(key, heteroLayer);
							}
						}
					}
				}
				else
				{
					IAssignerLayer layer;
					if (m_layers.TryGetValue(layerId, out layer))
					{
						HeterogeneousLayer heteroLayer = layer as HeterogeneousLayer;
						if (heteroLayer != null)
						{
							m_layerAssistant.DisposeTreeNode(layerId, heteroLayer);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the layers of the given tile and layer type.
		/// </summary>
		/// <param name="tileId">The Tile.Id.</param>
		/// <param name="layerType">Layer type.</param>
		/// <returns></returns>
		internal List<LayerMetadata> FormatOutline(int tileId, LayerType layerType)
		{
			List<LayerMetadata> matchingLayers;

			lock (m_layerMemoryLock)
			{
				matchingLayers = m_layerMemory.Where(m => (m.TileId == tileId && m.LayerType == layerType)).ToList();
			}

			return matchingLayers;
		}

		/// <summary>
		/// Get the SwapMetaData object for the specified tile ID
		/// </summary>
		/// <param name="tileId"></param>
		/// <returns></returns>
		internal SwapMetaData GetSwappedLayerMetaData(int tileId)
		{
			SwapMetaData swapMetaDataObj;
			if (!m_swapMetaDataMap.TryGetValue(tileId, out swapMetaDataObj))
			{
				// Create an empty one
				swapMetaDataObj = new SwapMetaData();
				m_swapMetaDataMap.Add(tileId, swapMetaDataObj);
			}

			return swapMetaDataObj;
		}

		/// <summary>
		/// Get the LayerMetadata for the specified tile ID: the query layers while another tile is being
		/// queried, otherwise the user layers.
		/// </summary>
		/// <param name="tileId"></param>
		/// <returns></returns>
		internal List<LayerMetadata> UpdateLayerLibrary(int tileId)
		{
			// Query layers are returned for every tile except the tile that started the query,
			// which keeps its user layers. With no query active, the user layers are returned.
			bool useQueryLayers = m_queryLayers != null
				&& tileId != QueriedTileId;

			List<LayerMetadata> layerMetadata;
			if (useQueryLayers)
			{
				layerMetadata = m_queryLayers;
			}
			else
			{
				lock (m_layerMemoryLock)
				{
					layerMetadata = m_layerMemory.Where(l => l.LayerType == LayerType.User).ToList();
				}
			}
			return layerMetadata.Where(l => l.TileId == tileId).ToList();
		}

		/// <summary>
		/// Update the tile histories for the tile that was called.
		/// </summary>
		/// <param name="channelTileId">The Tile id</param>
		/// <param name="layerType">Layer type</param>
		/// <param name="screenNumber">The screen number the tile was called to.</param>
		/// <param name="layerColour">The colour.</param>
		internal void FindConnection(int channelTileId, LayerType layerType, int screenNumber, LedColourType layerColour)
		{
			foreach (TileConfigurationBlock tileHistoryBlock in m_tileConfigurationBlockList)
			{
				tileHistoryBlock.ViewControl(channelTileId, layerType, screenNumber, layerColour);
			}

			RefreshLayerSelectionBlocks(channelTileId);

			SaveMemory();

			m_unsavedData = true;
		}

		/// <summary>
		/// Update the tile histories for the tile that was called.
		/// </summary>
		/// <param name="channelTileId">The Tile id</param>
		/// <param name="layerType">Layer type</param>
		/// <param name="screenNumber">The screen number the tile was called to.</param>
		/// <param name="screenConfigurationName">The screen configuration name.</param>
		internal void DeployTreeNode(int channelTileId, LayerType layerType, int screenNumber, string screenConfigurationName)
		{
			foreach (TileConfigurationBlock tileHistoryBlock in m_tileConfigurationBlockList)
			{
				tileHistoryBlock.EditProject(channelTileId, layerType, screenNumber, screenConfigurationName);
			}

			RefreshLayerSelectionBlocks(channelTileId);

			SaveMemory();

			m_unsavedData = true;
		}

		private void RefreshLayerSelectionBlocks(int channelTileId)
		{
			// Update any layer selection blocks that were using this tile.
			foreach (LayerSelectionBlock layerBlock in m_layerSelectionBlockList.Where(l => l.TileId == channelTileId))
			{
				layerBlock.UpdateFromLayerLibrary(true);
			}
		}

		/// <summary>
		/// Update the tile histories for the tile being called to screen.
		/// </summary>
		/// <param name="channelTileId">The channelTileId</param>
		/// <param name="layerType">Layer type</param>
		/// <param name="screenNumber">The screen number the tile was called to.</param>
		/// <param name="screenBitness">IHardwareConfig.HbfDisplayBitness for the screen the tile is on.</param>
		/// <param name="screenConfiguration">The colour.</param>
		internal void ExtractClient(int channelTileId, LayerType layerType, int screenNumber, int screenBitness, LedColourType screenConfiguration)
		{
			foreach (TileConfigurationBlock tileHistoryBlock in m_tileConfigurationBlockList)
			{
				tileHistoryBlock.AddTemplate(channelTileId, layerType, screenNumber, screenBitness, screenConfiguration);
			}

			RefreshLayerSelectionBlocks(channelTileId);

			SaveMemory();

			m_unsavedData = true;
		}

		/// <summary>
		/// Update the tile histories for the tile being called to screen.
		/// </summary>
		/// <param name="channelTileId">The tile id</param>
		/// <param name="layerType">Layer type</param>
		/// <param name="screenNumber">The screen number the tile was called to.</param>
		/// <param name="screenBitness">IHardwareConfig.HbfDisplayBitness for the screen the tile is on.</param>
		/// <param name="screenConfiguration">The screen configuration.</param>
		internal void PrintProject(int channelTileId, LayerType layerType, int screenNumber, int screenBitness, string screenConfiguration)
		{
			foreach (TileConfigurationBlock tileHistoryBlock in m_tileConfigurationBlockList)
			{
				tileHistoryBlock.ReplaceVector(channelTileId, layerType, screenNumber, screenBitness, screenConfiguration);
			}

			RefreshLayerSelectionBlocks(channelTileId);

			SaveMemory();

			m_unsavedData = true;
		}

		/// <summary>
		/// Pass a history change of the source or destination history on to the other one.
		/// </summary>
		/// <param name="previousTile">The TileLayerHistory object recording the history for the pressed button.</param>
		/// <param name="eventArgs">The value provided by the calling event.</param>
		/// <param name="layerMetadata">The regulars to use.</param>
		/// <returns>Always true.</returns>
		internal bool TestAddin(TileConfigurationBlock previousTile, int eventArgs, List<RegularAndRegularity> layerMetadata)
		{
			// A change in the source history is mirrored into the destination history, and a
			// change in the destination is mirrored into the source. Any other block is only
			// marked unsaved.
			if (previousTile == m_sourceTileHistory)
			{
				m_destTileHistory.FindToolbox(eventArgs, layerMetadata);

				bool refresh = m_destTileHistory.UncheckBitmap(previousTile);
				if (refresh)
				{
					previousTile.Refresh(true);
				}
			}
			else if (previousTile == m_destTileHistory)
			{
				m_sourceTileHistory.FindToolbox(eventArgs, layerMetadata);

				bool refresh = m_sourceTileHistory.UncheckBitmap(previousTile);
				if (refresh)
				{
					previousTile.Refresh(true);
				}
			}

			m_unsavedData = true;
			return true;
		}

		/// <summary>
		/// Refresh all the tile layers with the current history information.
		/// </summary>
		internal void UpdateAction(bool forceRebuild, bool informLayerBlocks = true)
		{
			List<LayerMetadata> userLayers;

			lock (m_layerMemoryLock)
			{
				userLayers = m_layerMemory.ToList();
			}

			SetLayerMemory(userLayers);

			foreach (TileConfigurationBlock tileHistoryBlock in m_tileConfigurationBlockList)
			{
				tileHistoryBlock.Refresh(forceRebuild);
			}

			foreach (LayerSelectionBlock layerBlock in m_layerSelectionBlockList)
			{
				layerBlock.UpdateFromLayerLibrary(true);
			}

			// The unsaved flag is only set when informLayerBlocks is true, so passing false keeps
			// unsaved edits made earlier.
			if (informLayerBlocks)
				m_unsavedData = true;
		}

		/// <summary>
		/// Called by the LayerSelectionBlock classes when a bank of a layer has changed.
		/// </summary>
		/// <param name="tileId">The tile ID.</param>
		/// <param name="layerIdentifier">The current layer's LayerMetadata.</param>
		/// <param name="bank">The relevant bank.</param>
		internal void FreeAddin(int tileId, LayerMetadata layerIdentifier, BankMetadata bank)
		{
			string layerId = layerIdentifier.LayerId;
			lock (m_layers)
			{
				IAssignerLayer layer;
				if (m_layers.TryGetValue(layerId, out layer))
				{
					HeterogeneousLayer hl = layer as HeterogeneousLayer;
					hl?.SetBank(bank);
					m_layerAssistant?.DisposeTreeNode(layerId, hl);
				}
			}

			// Get the info for the specified tile
			SwapMetaData swapMetaDataObj = GetSwappedLayerMetaData(tileId);

			// If current layer is first swapped layer, then invalidate
			if ((swapMetaDataObj.SwappedLayerId == layerId && swapMetaDataObj.SwappedBankRegular == bank.BankRegular && bank.IsEmpty) ||
				(swapMetaDataObj.OriginalLayerId == layerId && swapMetaDataObj.OriginalBankRegular == bank.BankRegular && bank.IsEmpty))
			{
				swapMetaDataObj.ClearMetaData();
			}

			// Do it for all tiles to show which one the current bank is on
			foreach (TileConfigurationBlock tileHistoryBlock in m_tileConfigurationBlockList)
			{
				if (tileHistoryBlock.UncheckBitmap(tileId, layerIdentifier.LayerType, layerIdentifier.LayerRegular, bank.BankRegular))
				{
					tileHistoryBlock.Refresh(true);
				}
			}

			RefreshLayerSelectionBlocks(tileId);

			SaveMemory();

			m_unsavedData = true;
		}

		/// <summary>
		/// Shows a TileLayerHistory object newly set into showing a particular layer.
		/// </summary>
		/// <param name="previousTile">The TileLayerHistory object that has just been changed.</param>
		/// <param name="LayerList">The information about the new layer being shown.</param>
		/// <param name="tileConfiguration"></param>
		/// <returns>true if the other history was updated.</returns>
		internal bool UncheckPackage(TileConfigurationBlock previousTile, List<LayerMetadata> LayerList, int tileConfiguration)
		{
			if (previousTile == m_sourceTileHistory)
			{
				if (!m_destTileHistory.SearchPath(LayerList, tileConfiguration))
				{
					return false;
				}
			}
			else if (previousTile == m_destTileHistory)
			{
				if (!m_sourceTileHistory.SearchPath(LayerList, tileConfiguration))
				{
					return false;
				}
			}
			UpdateAction(true);
			return true;
		}

		/// <summary>
		/// Called by the LayerSelectionBlock classes to update the history buttons.
		/// </summary>
		/// <param name="previousTile">The TileLayerHistory object that has just been changed.</param>
		/// <param name="layerId">The unique layer ID</param>
		/// <param name="banks">The banks of the layer.</param>
		/// <param name="tileConfiguration"></param>
		internal bool EditBitmap(TileConfigurationBlock previousTile, string layerId, List<BankMetadata> banks, int tileConfiguration)
		{
			if (previousTile == m_sourceTileHistory)
			{
				if (!m_destTileHistory.RemoveXmlFile(layerId, banks, tileConfiguration))
				{
					return false;
				}
			}
			else if (previousTile == m_destTileHistory)
			{
				if (!m_sourceTileHistory.RemoveXmlFile(layerId, banks, tileConfiguration))
				{
					return false;
				}
			}

			UpdateAction(false, true);
			return true;
		}

		/// <summary>
		/// Get the channel view number to use for the screen number, limiting it to the range of channel
		/// views and asserting on failure.
		/// </summary>
		private int ChannelViewNumToUseForScreenNumber(int chanViewNum)
		{
			int viewNum;
			// While restricted, every screen maps to channel view 1.
			if (m_restrictedToOneChannelView)
			{
				viewNum = 1;
			}
			else
			{
				viewNum = chanViewNum;
			}

			// A view number outside 1..s_maxChannelViews falls back to 1 and asserts, so the
			// dictionaries indexed by view number are never missed.
			if ((viewNum < 1) || (viewNum > s_maxChannelViews))
			{
				viewNum = 1;
				PriroraAssert.Assert(false, @"LayerManager.ChannelViewNumToUseForScreenNumber no valid channel view for screenNum " + chanViewNum);
			}

			return viewNum;
		}

		/// <summary>
		/// Called each time a tile is called to a screen; passes on the appropriate channel view number.
		/// </summary>
		public void TileCalledToScreen(int screenNum, int tileId)
		{
			int channelViewNum = ChannelViewNumToUseForScreenNumber(screenNum);
			TileCalledToChannelView(channelViewNum, tileId);
		}


		/// <summary>
		/// Indicates that a particular tile has been called to a particular channel view.
		/// </summary>
		/// <param name="channelViewNum">The channel view.</param>
		/// <param name="tileId">The Tile id.</param>
		public void TileCalledToChannelView(int channelViewNum, int tileId)
		{
			// A new tile is being called to the channel view, so any other LayerSelectionBlock
			// on that channel view becomes invalid.
			foreach (LayerSelectionBlock layerBlock in m_layerSelectionBlockList)
			{
				// Is it showing the new tile?
				if (layerBlock.TileId == tileId)
				{
					continue;
				}

				// Does it have the channel view corresponding to the new tile?
				if (channelViewNum == ChannelViewNumToUseForScreenNumber(layerBlock.ScreenNum))
				{
					layerBlock.DeselectBankToScreenFunction();
				}
			}

			SetTileIdCalledToScreen(channelViewNum, tileId);

			m_unsavedData = true;
		}

		/// <summary>
		/// Binds channel views to screens.
		/// </summary>
		/// <param name="bayRegular"></param>
		/// <param name="layerArgs"></param>
		public void AssignBankToScreen(int bayRegular, LayerPositionValueEventArgs layerArgs)
		{
			// The ChannelViewNumToUseForScreenNumber call will fix the channel view number if it is unreasonable.
			int screenNumber = ConsoleHardwareConfigStore.GetScreenGroupFromTileBayAsInt(bayRegular);
			// The bank is sent to every function whose ChannelViewNumber matches, after the screen
			// group has been mapped through the restriction rule.
			int channelViewNum = ChannelViewNumToUseForScreenNumber(screenNumber);
			foreach (AssignBankToScreenFunction screenFunction in s_bankToScreenFunctions.Values)
			{
				if (screenFunction.ChannelViewNumber == channelViewNum)
				{
					screenFunction.SendToDisplays(layerArgs);
				}
			}
		}

		/// <summary>
		/// Set some new memory for the layer manager's layers.
		/// </summary>
		/// <param name="layerMetadatas">The new layers.</param>
		private void SetLayerMemory(IEnumerable<LayerMetadata> layerMetadatas)
		{
			foreach (LayerMetadata layerMetadata in layerMetadatas)
			{
				string layerId = layerMetadata.LayerId;

				lock (m_layers)
				{
					IAssignerLayer layer;
					HeterogeneousLayer heteroLayer;
					if (m_layers.TryGetValue(layerId, out layer))
					{
						heteroLayer = layer as HeterogeneousLayer;
						heteroLayer?.SetFromMetadata(layerMetadata);
					}
					else
					{
						// Layer IDs not seen before become new HeterogeneousLayers. Existing
						// non-heterogeneous layers are left alone, but null is still passed on to
						// the assistant.
						heteroLayer = new HeterogeneousLayer(layerMetadata);
						m_layers.Add(layerId, heteroLayer);
					}

					m_layerAssistant?.DisposeTreeNode(layerId, heteroLayer);

					TileLayerUpdatedDelegate delegateCopy = OnTileLayerUpdated;
					if (delegateCopy == null)
						continue;

					delegateCopy(layerId);
				}
			}
		}

		/// <summary>
		/// Sets the bay regular for a layer.
		/// </summary>
		/// <param name="bayRegular"></param>
		/// <param name="layerId"></param>
		private void SetBayRegular(int bayRegular, string layerId)
		{
			m_layerIdToBayRegularMap[layerId] = bayRegular;
		}

		/// <summary>
		/// Gets the bay regular for a layer, or <see cref="InvalidBayRegular"/> if it is not known.
		/// </summary>
		/// <param name="layerId"></param>
		/// <returns></returns>
		internal int SearchActivity(string layerId)
		{
			int regular;
			if (m_layerIdToBayRegularMap.TryGetValue(layerId, out regular))
			{
				return regular;
			}
			return InvalidBayRegular;
		}

		/// <summary>
		/// Removes the layers of the given LayerMetadata objects from the layer collection.
		/// </summary>
		/// <param name="layerMetadatas">The objects to remove the layers for.</param>
		private void RemoveLayers(IEnumerable<LayerMetadata> layerMetadatas)
		{
			foreach (LayerMetadata layerMetadata in layerMetadatas)
			{
				lock (m_layers)
				{
					m_layers.Remove(layerMetadata.LayerId);
				}
			}
		}

		#region Layer selection blocks

		/// <summary>
		/// Marks the layer data as unsaved.
		/// </summary>
		internal void CleanGroup()
		{
			m_unsavedData = true;
		}

		/// <summary>
		/// Sort out the LCD inversion for the given block depending on the query mode.
		/// </summary>
		/// <param name="layerBlock">The LayerSelectionBlock to sort.</param>
		private void UpdateQueryInversion(LayerSelectionBlock layerBlock)
		{
			int tileId = Singleton<SwapManager>.Instance.GetSwappedTileId(layerBlock.TileId);

			if (!m_inQueryMode || // Not in query mode OR
				(QueriedTileId == tileId)) // The tile whose query button was pressed
			{
				layerBlock.InvertBankLcdDisplays(false);
				layerBlock.InvertLcdDisplay(false);
			}
			else
			{
				layerBlock.InvertBankLcdDisplays(true);
				layerBlock.InvertLcdDisplay(true);
			}
		}

		/// <summary>
		/// Called when there is a swap event to update all the layers.
		/// </summary>
		public void OnSwapEvent()
		{
			foreach (LayerSelectionBlock layerBlock in m_layerSelectionBlockList)
			{
				// Check colours in case of swap
				UpdateQueryInversion(layerBlock);
				layerBlock.UpdateFromLayerLibrary(false);
			}
		}
		#endregion


		/// <summary>
		/// Returns the number of paths set up in the current layer for the given bank.
		/// </summary>
		/// <param name="layerId">The Layer ID</param>
		/// <param name="bankNum">The bank number.</param>
		/// <returns>The number of paths set up for the layer and bank number.</returns>
		public int GetNumberOfConfiguredPathsInBank(string layerId, int bankNum)
		{
			lock (m_layers)
			{
				IAssignerLayer layer;
				if (m_layers.TryGetValue(layerId, out layer))
				{
					HeterogeneousLayer hLayer = layer as HeterogeneousLayer;
					if (hLayer != null)
					{
						int configuredPaths = 0;
						int startBankIndex = (bankNum - 1) * 12;
						for (int regNum = startBankIndex; regNum < startBankIndex + 12; regNum++)
						{
							// Counts the slots of bank bankNum (1-based) that hold a path. Bank 1
							// covers slots 0..11, bank 3 covers slots 24..35. The layer must hold
							// at least bankNum * 12 regulars, otherwise the index goes out of
							// range.
							configuredPaths += (hLayer.Regulars[regNum].Regularity == AssignerRegularity.NotSet) ? 0 : 1;
						}
						return configuredPaths;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Decide which layer is the one we're using to drive the tile.
		/// <para/>
		/// If all else fails, we'll use the default (0th) layer. This function modifies the layers it
		/// references.
		/// </summary>
		private static void ChooseLayerOnTile(IReadOnlyList<LayerMetadata> layersList)
		{
			if (layersList.Count == 0)
				return;

			// Firstly make sure only 1 layer is considered 'on tile'
			LayerMetadata firstLayerOnTile = null;
			foreach (LayerMetadata currentLayer in layersList)
			{
				if (!currentLayer.LayerOnTile)
					continue;

				// This is an 'on tile' layer so make sure this is the first one
				if (firstLayerOnTile == null && !currentLayer.IsEmpty)
				{
					firstLayerOnTile = currentLayer;
				}
				else
				{
					// Make all banks on this layer off tile
					foreach (BankMetadata bm in currentLayer.Banks)
					{
						bm.BankOnTile = false;
					}
				}
			}

			// Take the first non-empty layer if there is one
			if (firstLayerOnTile == null)
			{
				foreach (LayerMetadata currentLayer in layersList)
				{
					if (!currentLayer.IsEmpty)
					{
						firstLayerOnTile = currentLayer;
						break;
					}
				}
			}

			// default to first layer
			if (firstLayerOnTile == null)
			{
				firstLayerOnTile = layersList[0];
			}

			// Make firstLayerOnTile the chosen layer
			bool firstBeingUsed = false;

			// Within the chosen layer, only the first non-empty on-tile bank stays on. Every other
			// bank is cleared.
			foreach (BankMetadata bm in firstLayerOnTile.Banks)
			{
				if (bm.BankOnTile)
				{
					if (!firstBeingUsed && !bm.IsEmpty)
					{
						firstBeingUsed = true;
					}
					else
					{
						bm.BankOnTile = false;
					}
				}
			}

			if (!firstBeingUsed)
			{
				// Make first non-empty bank on
				foreach (BankMetadata bm in firstLayerOnTile.Banks)
				{
					if (!bm.IsEmpty)
					{
						bm.BankOnTile = true;
						firstBeingUsed = true;
						break;
					}
				}
			}

			// otherwise take the first bank
			if (!firstBeingUsed)
			{
				firstLayerOnTile.Banks[0].BankOnTile = true;
			}
		}

		/// <summary>
		/// Find the empty user layers of a tile that has a complete set of them.
		/// </summary>
		/// <returns></returns>
		private IEnumerable<LayerMetadata> FindEmptyUserLayers()
		{
			lock (m_layerMemoryLock)
			{
				List<LayerMetadata> unmappedLayers = m_layerMemory.Where(layer => layer.LayerType == LayerType.User && layer.IsEmpty).ToList();

				while (unmappedLayers.Count > 0)
				{
					int tileId = unmappedLayers.First().TileId;
					List<LayerMetadata> sameTileLayers = unmappedLayers.Where(l => l.TileId == tileId).ToList();

					// A tile counts only when all of its user layers, one per QueryRegular, are
					// empty. A tile with some of its layers filled is never used as a target.
					if (sameTileLayers.Count == AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerLayer))
					{
						return sameTileLayers;
					}

					// Drops this tile's layers and tries the next tile. The loop ends because each
					// pass removes at least one layer.
					unmappedLayers = unmappedLayers.Except(sameTileLayers).ToList();
				}

				return Enumerable.Empty<LayerMetadata>();
			}
		}

		/// <summary>
		/// Resolve loaded project into metadata objects where possible.
		/// </summary>
		/// <param name="storedMetadata"></param>
		private void LoadAction(LayersMemento storedMetadata)
		{
			lock (m_userLayerLock)
			{
				// Take the list of user layers and find the possible matches in the current hardware
				// configuration
				List<LayerMetadata> layerMetadatas = storedMetadata.Layers
					.Where(layer => layer.LayerType == LayerType.User)
					.ToList();

				lock (m_layerMemoryLock)
				{
					List<LayerMetadata> mappedLayerMetadatas = new List<LayerMetadata>();

					// Exact match on ID first
					foreach (LayerMetadata userLayer in m_layerMemory.Where(layer => layer.LayerType == LayerType.User))
					{
						// Add information to the layers currently there
						LayerMetadata storedMetadataFromPreviousRun = layerMetadatas.Find(lm => lm.LayerId == userLayer.LayerId);

						// if null then the hardware configuration has more user layers in than this one.
						if (storedMetadataFromPreviousRun != null)
						{
							// The memento has it, so put it in.
							userLayer.CopyUserEditableData(storedMetadataFromPreviousRun, LedColourType.NotSet);
							mappedLayerMetadatas.Add(storedMetadataFromPreviousRun); // mark it as mapped
						}
						else
						{
							// this user layer isn't stored in the project file, so clear it out (use the
							// defaults).
							userLayer.ResetUserEditableData(LedColourType.NotSet,
								LedColourType.NotSet);
						}
					}

					s_trace.TraceInformation(@"Loaded {0} user layers into the current hardware configuration", mappedLayerMetadatas.Count);

					// Work out which ones havent been mapped
					layerMetadatas = layerMetadatas.Except(mappedLayerMetadatas).ToList();

					// Map the remaining loaded layers onto empty tiles
					while (layerMetadatas.Count > 0)
					{
						s_trace.TraceInformation(@"{0} user layers need mapping to the current hardware configuration.", layerMetadatas.Count);

						List<LayerMetadata> transplantLayers = FindEmptyUserLayers().ToList();

						// Transplant the first of the unmapped layers onto these layers.
						if (transplantLayers.Count > 0)
						{
							int tileIdToMapTo = layerMetadatas.First().TileId;

							// Transplant layers mapped to the first tile ID onto these layers.
							List<LayerMetadata> layersToMap = layerMetadatas.Where(l => l.TileId == tileIdToMapTo).ToList();
							foreach (LayerMetadata layerToMap in layersToMap)
							{
								LayerMetadata similarLayerFromPreviousRun =
									transplantLayers.FirstOrDefault(l => l.LayerRegular == layerToMap.LayerRegular);
								if (similarLayerFromPreviousRun != null)
								{
									s_trace.TraceInformation(
										@"Mapping new layer (Id: {0}, TileId: 0x{1:x4}) to current layer (Id: {2}, TileId: 0x{3:x4})",
										layerToMap.LayerId,
										layerToMap.TileId,
										similarLayerFromPreviousRun.LayerId,
										similarLayerFromPreviousRun.TileId);

									similarLayerFromPreviousRun.CopyUserEditableData(layerToMap,
										LedColourType.NotSet);
								}
							}
							// remove the mapped ones from the list.
							layerMetadatas = layerMetadatas.Except(layersToMap).ToList();
						}
						else
						{
							s_trace.TraceInformation(@"No more empty tiles to map loaded user layers onto.");
							break;
						}
					}

					SetLayerMemory(m_layerMemory);
				}

				// Update the histories of the banks.
				foreach (TileConfigurationBlock tileHistoryBlock in m_tileConfigurationBlockList)
				{
					tileHistoryBlock.Refresh(true);
				}

				if (storedMetadata.SwapMetaDataDictionary != null)
				{
					// Pass SwapMetaData onto the appropriate holder
					foreach (KeyValuePair<int, SwapMetaData> kvp in storedMetadata.SwapMetaDataDictionary)
					{
						SwapMetaData metaDataObj = GetSwappedLayerMetaData(kvp.Key);
						metaDataObj.SetMetadata(kvp.Value);
					}

					// Clear unloaded ones
					List<int> unmappedIdKeys = m_swapMetaDataMap.Keys.Except(storedMetadata.SwapMetaDataDictionary.Keys).ToList();
					foreach (int id in unmappedIdKeys)
					{
						m_swapMetaDataMap[id].ClearMetaData();
					}
				}

				// Now handle the layer selection blocks
				bool oneToOneScreenUsed = false;
				foreach (LayerSelectionBlock layerBlock in m_layerSelectionBlockList)
				{
					List<LayerMetadata> metadata;

					lock (m_layerMemoryLock)
					{
						// Get the user layer metadata for the current tile
						metadata = m_layerMemory.Where(l => l.TileId == layerBlock.TileId && l.LayerType == LayerType.User).ToList();
					}

					if (metadata.Count == 0)
					{
						s_trace.TraceEvent(TraceEventType.Error, 0, @"No user layers for tile {0} found", layerBlock.TileId);
					}
					else
					{
						ChooseLayerOnTile(metadata);

						// Make sure the LayerSelectionBlock is up to date
						layerBlock.UpdateFromLayerLibrary(true);

						// Try to set the default screen buttons
						if (m_restrictedToOneChannelView)
						{
							if (layerBlock.TileId == storedMetadata.GetTileIdOnFirstScreen())
							{
								if (!oneToOneScreenUsed)
								{
									layerBlock.ForceBankToScreenStateTrue();
									oneToOneScreenUsed = true;
								}
							}
						}
						else
						{
							if (storedMetadata.OnScreenIdsContains(layerBlock.TileId))
							{
								layerBlock.ForceBankToScreenStateTrue();
								oneToOneScreenUsed = true;
							}
						}

						layerBlock.ReapplyLastLayerBankSelectionCtrlValue();
					}
				}

				// Otherwise put the follow detail tile on screen
				if (!oneToOneScreenUsed)
				{
					foreach (LayerSelectionBlock layerBlock in m_layerSelectionBlockList)
					{
						s_trace.TraceEvent(TraceEventType.Verbose, 0, string.Format(@"LoadAction: looking at tile ID {0} (pass 2).", layerBlock.TileId));
						if (layerBlock.TileId ==
							ConsoleHardwareConfigStore.GetFollowDetailTileId())
						{
							s_trace.TraceEvent(TraceEventType.Verbose, 0, string.Format(@"LoadAction: forcing follow detail tile {0} to screen.", layerBlock.TileId));
							layerBlock.ForceBankToScreenStateTrue();
							break;
						}
					}
				}

				SaveMemory();
			}
		}

		#region Diagnostic commands
		/// <summary>
		/// Registers the layer diagnostic commands.
		/// </summary>
		private void RegisterCommands()
		{
			CmdLevel layerLevel = new CmdLevel(@"Layer", @"Layer Manager diagnostics");
			Interp.Instance.AddCmd(layerLevel);

			layerLevel.AddCmd(new Cmd(@"List", @"List all the layers the Layer Manager has.", ListLayers));
			layerLevel.AddCmd(new Cmd(@"Show", @"<Layer ID> Show the layer with the given ID.", ShowLayer));
		}

		/// <summary>
		/// Lists all the layers.
		/// </summary>
		private void ListLayers()
		{
			System.Console.WriteLine(@"Available layers:");
			lock (m_layers)
			{
				foreach (KeyValuePair<string, IAssignerLayer> kvp in m_layers)
				{
					System.Console.WriteLine(String.Format(@"  ""{0}"" {1}", kvp.Key, kvp.Value));
				}
			}
		}

		/// <summary>
		/// Shows the layer with the given ID.
		/// </summary>
		private void ShowLayer()
		{
			string layerId = Interp.Instance.RestOfLine();
			System.Console.WriteLine(@"Showing layer with Layer ID """ + layerId + @"""");

			IAssignerLayer layer = null;

			lock (m_layers)
			{
				m_layers.TryGetValue(layerId, out layer);
			}

			if (layer == null)
			{
				System.Console.WriteLine(@"  No layer with Layer ID """ + layerId + @""" found.");
				return;
			}
			else
			{
				System.Console.WriteLine(String.Format(@"  Number of Regulars: {0}", layer.GetNumberOfRegulars()));
				// GetNumberOfRegulars is called again on every pass of the loop.
				for (int regular = 0; regular < layer.GetNumberOfRegulars(); ++regular)
				{
					int r;
					AssignerRegularity rr;
					LayerElementFlagEnum lef;
					layer.GetElementAt(regular, out r, out rr, out lef);

					System.Console.WriteLine(String.Format(@"    {0:D3} Regular:{1} Regularity:{2} Flags[{3}]", regular, r, rr, lef));
				}

				foreach (KeyValuePair<int, AssignBankToScreenFunction> screenFunction in s_bankToScreenFunctions)
				{
					System.Console.WriteLine(@"Screen {0} has tile {1} assigned", screenFunction.Key, screenFunction.Value.LastDisplayedValue?.ToDisplayString());
				}
			}
		}
		#endregion

		#region IProjectItem methods

		string IProjectItem.Name()
		{
			return @"Layers";
		}

		string IProjectItem.FileName()
		{
			return @"Layers";
		}

		int IProjectItem.DataMajorVersion()
		{
			return CurrentIProjectItemMajorVersion;
		}

		int IProjectItem.DataMinorVersion()
		{
			return CurrentIProjectItemMinorVersion;
		}

		bool IProjectItem.UnsavedData()
		{
			return m_unsavedData;
		}

		void IProjectItem.Save(out ProjectItemMemento memento)
		{
			LayersMemento layers = new LayersMemento();

			// Need to be careful as these layers will be used in the GUI later
			List<LayerMetadata> copiedUserLayers = new List<LayerMetadata>();
			lock (m_layerMemoryLock)
			{
				copiedUserLayers.AddRange(m_layerMemory.Where(lm => lm.LayerType == LayerType.User).ToList());
			}

			layers.Layers = copiedUserLayers;

			// Also save off which tiles are currently on screen
			layers.TileIdsCurrentlyOnScreen = new int[s_tileIdOnChannelView.Count];
			int idx = 0;
			foreach (int value in s_tileIdOnChannelView.Values)
			{
				layers.TileIdsCurrentlyOnScreen[idx] = value;
				++idx;
			}

			// Also save off the currently known regulars for new hardware configs that are loaded.
			layers.TileIdToRegular = new Dictionary<int, int>();
			foreach (TileConfig config in
				ConsoleHardwareConfigStore.GetTileConfigs().Where(t => t.TileType.IsChannelTileType()))
			{
				layers.TileIdToRegular.Add(config.Id, config.Regular);
			}


			// Also save the swap metadata of each tile.
			layers.SwapMetaDataDictionary = m_swapMetaDataMap;
			IProjectItem self = this;
			memento = new ProjectItemMemento(layers, self.Name(), self.FileName(), self.DataMajorVersion(),
				self.DataMinorVersion(), self.UnsavedData());

			s_trace.TraceEvent(TraceEventType.Verbose, 0, string.Format(@"Save {0} empty user layers, {1} non-empty user layers",
				layers.Layers.Count(m => m.IsEmpty), layers.Layers.Count(m => !m.IsEmpty)));
		}

		/// <summary>
		/// Clear the unsaved data flag.
		/// </summary>
		void IProjectItem.ClearUnsavedDataFlag()
		{
			m_unsavedData = false;
		}

		void IProjectItem.Load(ProjectItemMemento memento)
		{
			if (memento == null || memento.Memento == null)
			{
				// A bad memento throws before any state is touched.
				throw new NullReferenceException(@"Memento is null.");
			}
			LayersMemento layersMemento = memento.Memento as LayersMemento;
			if (layersMemento == null)
			{
				throw new InvalidCastException(string.Format(@"Memento is of type {0}, but expected {1}.",
					memento.Memento.GetType(), typeof(LayersMemento)));
			}
			if (layersMemento.Layers == null)
			{
				throw new NullReferenceException(@"loadMemento.Layers is null.");
			}

			LoadAction(layersMemento);
		}

		void IProjectItem.WaitForLoadCompletion()
		{
			// Nothing to wait for, return immediately.
		}

		void IProjectItem.Clear()
		{
			s_trace.TraceEvent(TraceEventType.Verbose, 0, @"Clear all user layers to empty.");

			InitUserLayers();

			m_queryFunctions?.Unquery();
			QueriedTileId = null;
			m_inQueryMode = false;

			if (m_queryLayers != null)
			{
				RemoveLayers(m_queryLayers);
				m_queryLayers = null;
			}
		}

		void IProjectItem.SafeShutdown()
		{
			// Nothing to do.
		}

		void IProjectItem.WaitForSafeShutdownCompletion()
		{
			// Nothing to wait for, return immediately.
		}

		bool IProjectItem.CheckValidDataVersion(int dataMajorVersion)
		{
			// Older and current major versions are accepted. Newer ones are rejected.
			return dataMajorVersion <= (this as IProjectItem).DataMajorVersion();
		}

		#endregion


		#region Factory node structs

		private struct FactoryNode
		{
			/// <summary>
			/// The tile ID of the pseudo factory tile. We use negative numbers to avoid clashes with real
			/// tile IDs.
			/// </summary>
			public int ID { get; set; }

			/// <summary>
			/// Gets or sets the name for the factory node.
			/// </summary>
			public string Name { get; set; }

			/// <summary>
			/// A list of the regularities that this tile calls to in order.
			/// </summary>
			public AssignerRegularity[] Regularities { get; set; }
		}

		private struct RegularityPair
		{
			private readonly AssignerRegularity[] regularities;

			public RegularityPair(AssignerRegularity inputRegularity, AssignerRegularity outputRegularity)
				: this()
			{
				// Without dry paths, only the input regularity is used.
				regularities =
					(Options.Options.HasDryPaths ? new[] { inputRegularity, outputRegularity } : new[] { inputRegularity });
			}

			public AssignerRegularity[] All => regularities;
		}
		#endregion
	}
}
