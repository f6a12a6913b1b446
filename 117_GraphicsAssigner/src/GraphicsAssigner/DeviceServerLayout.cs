/*
 * Keeps the layer and name data behind the graphics assigner and hands it to the layer manager and
 * displays. A single string-keyed cache holds fixed name caches, per-matrix caches, formatted
 * path-type caches and one entry per layer id. The constructor fills the cache according to the
 * static Flags bits and registers assigner controls. CopyCondition must run afterwards to create
 * the display windows, the three image loaders and the layer manager, and to build empty user
 * layers. Server callbacks and editing calls rebuild user, factory and temporary query layers, and
 * UpdateLayerCache pushes each one to the cache and the layer manager. As a project item it saves
 * user layers and swap data, and on load it maps saved user layers onto the tiles that exist now.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.GraphicsAssignerLib;

namespace GraphicsAssigner
{
    // DeviceServerLayout is the singleton AssignerDevice for the graphics assigner
    //
    // Why singleton? It has a list of controls that can subscribe to server notifications from AssignerServer.
    // It needs to create the AssignByName functions to listen to the controls.
    //
    // The AssignByName functions are created when the singleton is created the first time.
    // After that all server notifications to the controls are redirected to the singleton before forwarded to the controls.
    // This way the singleton has every chance to re-calculate the values before sending them to the displays.

    public class DeviceServerLayout : Singleton<DeviceServerLayout>, IProjectItem
    {
        public const int firstSession = 1;
        public const int variableDisposed = 2;

        /// <summary>
        /// Created once in the static constructor under the name "LayerManager" and shared by every
        /// instance.
        /// </summary>
        private static readonly SeverityTraceSource traceSource;
        /// <summary>
        /// Fixed table of seven factory tiles with IDs -1 to -7; OnOverviewLayerChanged turns each
        /// entry into one set of system layers filled with the overview paths of its regularities.
        /// </summary>
        private static readonly LayerCacheForTile[] factoryTiles;
        /// <summary>
        /// Called while the namesCache lock is held, with the full key list (fixed cache names
        /// included), whenever OnLayerPositionChanged adds a layer id the cache did not yet have.
        /// </summary>
        public static StoreContextServerLayout colorCache;
        /// <summary>
        /// Called with the layer id after every layer change that OnLayerPositionChanged handles,
        /// whether that id was new or already cached.
        /// </summary>
        public static ActivatorHelperServerLayout previousFont;
        /// <summary>
        /// Set only when the syncObjectCache bit is on; OnOverviewLayerChanged reads it, so that
        /// handler is valid only with that bit set.
        /// </summary>
        private readonly QueueOptions layerCacheCtrl;
        /// <summary>
        /// The three loaders stay null until CopyCondition runs with the wrapperDisposed bit;
        /// EnableMethod checks for null, but the edit-forwarding methods call them directly.
        /// </summary>
        private ImageLoader systemLayersLayerComponent;
        private ImageLoader userLayersLayerComponent;
        private ImageLoader templateLayersLayerComponent;
        /// <summary>
        /// Volatile because editing calls and server notifications set it from different threads;
        /// IProjectItem.UnsavedData reports it and EnableMethod overwrites it with its isUndoable
        /// argument.
        /// </summary>
        private volatile bool isProjectDirty;
        /// <summary>
        /// Null until CopyCondition; while it is null, UpdateLayerCache and DisableForm only update
        /// the cache and push nothing.
        /// </summary>
        private PluginManagerServerLayout layerManager;
        /// <summary>
        /// Assigned only when the filterInitialized bit is set; OnLayerPushPrepare replies through
        /// it.
        /// </summary>
        private readonly AutoEventAssignerControl layerValueAssigner;
        private AutoEventAssignerControl tileInformationAssigner;
        /// <summary>
        /// The temporary query layers built by the last EnableFile call that had query data; null
        /// when no query is active, which QuoteRegistry uses to decide between user layers and
        /// query layers.
        /// </summary>
        private List<LayerMetadata> lastKnownQueryData;
        /// <summary>
        /// Tile id of the display being queried, 0 when no query is active.
        /// </summary>
        private int currentTileIdOnScreen;
        private readonly AutoEventAssignerControl permanentNotSetAssigner;
        /// <summary>
        /// True while a project command other than a load is in progress, as last reported to
        /// OnProjectSaveStatusChanged; OnOverviewLayerChanged then also cleans the user layers.
        /// </summary>
        private bool cleanUserLayers;
        /// <summary>
        /// Built by InitDisplays from the channel tiles in store order; ClearPackage fails if
        /// called before that.
        /// </summary>
        private List<Tuple<int, string>> displayIdAndName;
        private MenuTable lastLayerManager;
        /// <summary>
        /// Static and created only by the first instance that is constructed; later constructions
        /// reuse it.
        /// </summary>
        private static SelectionQueue currentTileIdControl;
        /// <summary>
        /// Static and created only by the first construction; AllocateTreeNode sends layer
        /// positions through it.
        /// </summary>
        private static PaneTree tileConfigData;
        /// <summary>
        /// Keys are the fixed names added by the constructor, "Formatted" plus a path type,
        /// "Matrix" plus an index, and layer ids of the forms "USER t r", "FACT t r" and "QUERY t
        /// r", plus any id that LayerPush reports. Every accessor after the constructor locks on
        /// this dictionary.
        /// </summary>
        private readonly Dictionary<string, TeltanexEventArgs> namesCache = new Dictionary<string, TeltanexEventArgs>();
        /// <summary>
        /// Holds both user layers and factory (system) layers, guarded by layerInstanceLock;
        /// temporary query layers are kept only in lastKnownQueryData and the cache.
        /// </summary>
        private readonly List<LayerMetadata> templateLayers = new List<LayerMetadata>();
        /// <summary>
        /// One swap/copy/move record per tile id, created on demand by ClearCommand; accessed
        /// without a lock.
        /// </summary>
        private readonly Dictionary<int, SwapMetaData> swapMetaDataByTile = new Dictionary<int, SwapMetaData>();
        /// <summary>
        /// One window per channel tile, added by InitDisplays only when the firstName bit is set.
        /// </summary>
        private readonly List<ConnectionEditor> windows = new List<ConnectionEditor>();
        /// <summary>
        /// Save reads the last tile id sent through this function to store which tile was on
        /// screen.
        /// </summary>
        private readonly TileIdCalledToScreenFunction tileCalledToScreen = new TileIdCalledToScreenFunction();
        /// <summary>
        /// Channel tile ids of the current query tile list in physical order; replaced by
        /// UpdateQueriedTiles and always read as a copy taken under a lock on the list itself.
        /// </summary>
        private readonly List<int> queriedTilesConfigOds = new List<int>();
        /// <summary>
        /// Serializes ExtractClient and EnableFile so a query change and a query-tab change never
        /// interleave over the windows.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Set from the path label and used in the names of query layers; "Unknown" when the label
        /// value is not a name value.
        /// </summary>
        private string tileName = string.Empty;
        /// <summary>
        /// Serializes user-layer cleaning plus EnableMethod against RestoreLayers, so a project
        /// restore and an overview rebuild do not overlap.
        /// </summary>
        private readonly object myLock = new object();
        /// <summary>
        /// Guards templateLayers; it is never held while calling the layer manager except where the
        /// caller holds it around UpdateLayerCache.
        /// </summary>
        private readonly object layerInstanceLock = new object();

        /// <summary>
        /// Flags is read here, so it must be set before the singleton is first created; each block
        /// adds its cache entries or controls only when its bit is on. Adding a key twice would
        /// make Dictionary.Add throw.
        /// </summary>
        public DeviceServerLayout()
        {
			namesCache.Add("Strips", new AspectSiteServerLayout(AssignerRegularity.ChannelStrip));
			// The "Empty" entry holds twelve empty paths, the bank width used everywhere in this
			// class.
			ServerLayoutServerLayout emptyNames = new ServerLayoutServerLayout();
			for (int path = 0; path < 12; path++)
			{
				emptyNames.JoinDialog(RegularAndRegularity.Empty);
			}
			namesCache.Add("Empty", emptyNames);

			// Each formatted cache is stored as "Formatted" plus the path type name, the same key
			// CheckDatabase builds; the dry-path, track-bus and mix-minus options add their extra
			// types.
			if ((Flags & ResourceInfoServerLayout.nextPropStore) != 0)
            {
                AddFormattedCache(AssignerRegularity.PTPSummingAuxIndex);
                AddFormattedCache(AssignerRegularity.PTPSummingStemIndex);
                AddFormattedCache(AssignerRegularity.PTPSummingMainIndex);
                if (Options.Options.HasDryPaths)
                {
                    AddFormattedCache(AssignerRegularity.MTPSummingAuxIndex);
                    AddFormattedCache(AssignerRegularity.MTPSummingStemIndex);
                    AddFormattedCache(AssignerRegularity.MTPSummingMainIndex);
                }
                if (Options.Options.HasTrackBusPaths)
                {
                    AddFormattedCache(AssignerRegularity.DTPFormatMetering);
                }
                if (Options.Options.HasMixMinusPaths)
                {
                    AddFormattedCache(AssignerRegularity.XTPFormatMetering);
                }
                AddFormattedCache(AssignerRegularity.VCASummingChannelIndex);
                // Stored under a fixed key rather than the "Formatted" plus type name pattern used
                // by AddFormattedCache.
                namesCache.Add("FormattedPerMuteGroup", new AspectSiteServerLayout(AssignerRegularity.MuteFormatMetering));
            }

            if ((Flags & ResourceInfoServerLayout.filterInitialized) != 0)
            {
                // Readonly, so it can only be created here; the two handlers answer LayerPush
                // prepare requests and forward layer changes.
                layerValueAssigner = new AutoEventAssignerControl("TileLayersCtrl", AssignerRegularity.General, 0, 0);
                layerValueAssigner.PrepareChanged += OnLayerPushPrepare;
                layerValueAssigner.DisplayChanged += OnLayerPositionChanged;
                Assigner.TheAssigner.AssignByName(layerValueAssigner, "LayerPush", AssignerRegularity.PanelPatch, 0, 0, AssignerFunctionLocation.ControlWindow);
            }

			// One layer cache control per display
			if ((Flags & ResourceInfoServerLayout.syncObjectCache) != 0)
			{
				{
					// Only the padded overview cache gets the project-status listener and the
					// overview-changed handlers.
					layerCacheCtrl = new QueueOptions(true);
					if ((Flags & ResourceInfoServerLayout.wrapperDisposed) != 0)
					{
						AutoEventAssignerControl layerKeys = new AutoEventAssignerControl("LayerManagerProjectSaveStatusListener", AssignerRegularity.General, 0, 0);
						layerKeys.DisplayChanged += OnProjectSaveStatusChanged;
						Assigner.TheAssigner.AssignByName(layerKeys, "Project Server Status", AssignerRegularity.ProjectStatus, 0, 0, AssignerFunctionLocation.Internal);

						// Multicast handlers run in subscription order, so the factory layers are
						// rebuilt before the on-screen layer manager is told to refresh.
						layerCacheCtrl.handlerDisposed += OnOverviewLayerChanged;
						layerCacheCtrl.handlerDisposed += RefreshLayerManager;
						// When the overview already has data at construction, the factory layers
						// are built at once; layerManager, the loaders and the windows do not
						// exist yet, so this only fills templateLayers and the cache. Both handler
						// arguments are ignored.
						if (layerCacheCtrl.InsertEditor)
						{
							OnOverviewLayerChanged(0, -1);
						}
					}
					// Added whether or not the wrapperDisposed bit is set.
					namesCache.Add("Overview", layerCacheCtrl);
				}
			}

			// The layer cache without padding
			if ((Flags & ResourceInfoServerLayout.activeManager) != 0)
			{
				namesCache.Add("OverviewNoPadding", new QueueOptions(false));
			}

			// The Tile Input control per display
			if ((Flags & ResourceInfoServerLayout.firstKeywords) != 0)
			{
				namesCache.Add("Input", new ConditionEventArgs(true));
			}

			// The Tile Output control per display
			if ((Flags & ResourceInfoServerLayout.outputLength) != 0)
			{
				namesCache.Add("Output", new StreamList(true));
			}

			// One cache per matrix
			if ((Flags & ResourceInfoServerLayout.timerInstance) != 0)
			{
				// One entry per matrix index from the minimum to the maximum inclusive, keyed
				// "Matrix" plus the index.
				for (int matrix = AssignerRegularityHelper.Min(AssignerRegularity.MatrixIndex); matrix <= AssignerRegularityHelper.Max(AssignerRegularity.MatrixIndex); matrix++)
				{
					namesCache.Add("Matrix" + matrix, new StubContext(matrix));
				}
			}

            // Created on every construction; it is only bound to a path by EnableFile, and its
            // handler keeps tileName current.
            permanentNotSetAssigner = new AutoEventAssignerControl("QueryPathLabel", AssignerRegularity.PathLabel, 0, 0);
            permanentNotSetAssigner.DisplayChanged += UpdateQueryPathLabel;
			if (tileConfigData == null)
			{
				tileConfigData = new PaneTree(1);
			}

			if(currentTileIdControl == null)
			{
				currentTileIdControl = new SelectionQueue(1, this);
			}
		}

		/// <summary>
		/// Builds the factory tile table once; BitmapOptionsServerLayout reads the dry-path option
		/// at this point, so changing that option later does not change the table.
		/// </summary>
		static DeviceServerLayout()
		{
			traceSource = new SeverityTraceSource("LayerManager", true);
			LayerCacheForTile[] types =
			{
				// TileId = -<TileType cast to int>;
				new LayerCacheForTile{ ID=-1, Name="Channels", Regularities=new BitmapOptionsServerLayout(
					 AssignerRegularity.PTPSummingChannelIndex, AssignerRegularity.MTPSummingChannelIndex).All },
				new LayerCacheForTile{ ID=-2, Name="Stems", Regularities=new BitmapOptionsServerLayout(
                    AssignerRegularity.PTPSummingStemIndex, AssignerRegularity.MTPSummingStemIndex).All },
				new LayerCacheForTile{ ID=-3, Name="Auxiliaries", Regularities=new BitmapOptionsServerLayout(
                    AssignerRegularity.PTPSummingAuxIndex, AssignerRegularity.MTPSummingAuxIndex).All },
				new LayerCacheForTile{ ID=-4, Name="Masters", Regularities=new BitmapOptionsServerLayout(
                    AssignerRegularity.PTPSummingMainIndex, AssignerRegularity.MTPSummingMainIndex).All },
				new LayerCacheForTile{ ID=-5, Name="VCAs", Regularities=new []{AssignerRegularity.VCASummingChannelIndex} },
                new LayerCacheForTile{ ID=-6, Name="Matrix Channels", Regularities=new []{AssignerRegularity.XtpMatInputChanIndex} },
                new LayerCacheForTile{ ID=-7, Name="TB/Solo Channels", Regularities=new []{AssignerRegularity.DTPSummingChannelIndex, AssignerRegularity.DTPSummingChannelIndex2} },
			};
			factoryTiles = types;
		}

		/// <summary>
		/// Bit set that selects which caches, controls and windows exist; read by the constructor,
		/// CopyCondition and InitDisplays.
		/// </summary>
		public static ResourceInfoServerLayout Flags { get; set; }

        private struct LayerCacheForTile
        {
            public int ID { get; set; }
            public string Name { get; set; }
            public AssignerRegularity[] Regularities { get; set; }
        }

		/// <summary>
		/// Gives one regularity, or two when dry paths exist, for a factory tile entry.
		/// </summary>
		public struct BitmapOptionsServerLayout
		{
			public BitmapOptionsServerLayout(AssignerRegularity ptp, AssignerRegularity mtp)
				: this()
			{
				// Example: with dry paths the Channels tile gets both PTP and MTP channel
				// regularities; without them only the PTP one.
				All = Options.Options.HasDryPaths ? new[] { ptp, mtp } : new[] { ptp };
			}

			public AssignerRegularity[] All { get; private set; }
		}

        /// <summary>
        /// Raised by PrintDrive; the event is copied to a local first so an unsubscribe between the
        /// null check and the call cannot cause a null call.
        /// </summary>
        public static event Action lockAvailable;
		internal void PrintDrive()
		{
			var queryRefreshFct = lockAvailable;
			if (queryRefreshFct != null)
			{
				queryRefreshFct();
			}
		}

		public int SearchXmlFile { get { return currentTileIdOnScreen; } }		// Id of the queried tile on screen

		/// <summary>
		/// Returns fresh tuples in a new list, so callers cannot change the stored display list;
		/// throws if InitDisplays has not run and the list is still null.
		/// </summary>
		public List<Tuple<int, string>> ClearPackage()						// List of display IDs and names
		{
			var displays = displayIdAndName;
			return displays.Select(display => new Tuple<int, string>(display.Item1, display.Item2)).ToList();
		}

        /// <summary>
        /// Returns the seven factory tiles in table order, IDs -1 to -7.
        /// </summary>
        public List<Tuple<int, string>> CloseEditor()							// List of tile IDs and names
        {
            var tiles = factoryTiles;
            return tiles.Select(tile => new Tuple<int, string>(tile.ID, tile.Name)).ToList();
        }

        /// <summary>
        /// Picks the channel tile with the smallest Regular. The start value is one above the
        /// largest port-colour regular, so tiles at or above that are never chosen, and 0 is
        /// returned when no tile qualifies. Because the test is strict, ties keep the first tile
        /// found: regulars 3, 1, 1 give the first tile with 1.
        /// </summary>
        internal int ResolveVector()
        {
            var displays = ConsoleHardwareConfigStore.GetTileConfigs().Where(tileConfig => tileConfig.TileType.IsChannelTileType());

            int tileId = 0;
			int shortestRegular = AssignerRegularityHelper.Max(AssignerRegularity.PortColor) + 1;
			foreach (var tileConfig in displays)
            {
                if (tileConfig.Regular < shortestRegular)
                {
                    shortestRegular = tileConfig.Regular;
                    tileId = tileConfig.Id;
                }
            }

            return tileId;
        }

        /// <summary>
        /// Always the first factory tile's ID, -1 for "Channels".
        /// </summary>
        internal int GenerateStream()
        {
			return factoryTiles[0].ID;  
        }

		// Keeps track of the layer manager that is on screen.
		public void ProcessPane(MenuTable layerManager) { lastLayerManager = layerManager; }

        // Create AssignByName control linking to tile id.
        private void InitDisplays()
        {
			// Called from CopyCondition; the tile-information helper feeds UpdateQueriedTiles with
			// the tile list.
			tileInformationAssigner = new AutoEventAssignerControl("TileInfo_HelperCtrl", AssignerRegularity.General, 0, 0);
			tileInformationAssigner.DisplayChanged += UpdateQueriedTiles;
			Assigner.TheAssigner.AssignByName(tileInformationAssigner, "Tile Information", AssignerRegularity.PathLabel, 0, 0, AssignerFunctionLocation.TileInformationHelper);

			// The windows list is only appended to here, so a second call would add a second
			// window for each tile.
			displayIdAndName = new List<Tuple<int, string>>();
            foreach (var displayConfig in ConsoleHardwareConfigStore.GetTileConfigs().Where(tileConfig => tileConfig.TileType.IsChannelTileType()))
            {
                displayIdAndName.Add(new Tuple<int, string>(displayConfig.Id, displayConfig.Name));
                if ((Flags & ResourceInfoServerLayout.firstName) != 0)
                {
                    windows.Add(new ConnectionEditor(this, displayConfig.Id));
                }
            }
        }

		// Receives the query path label, not an assignable function
		private void UpdateQueryPathLabel(object sender, ValueEventArgs e)
		{
			NameDisplayValueEventArgs text = e as NameDisplayValueEventArgs;
			tileName = text == null ? "Unknown" : text.LongName;
		}

		// This is called by the server when a display should be queried
		public void ExtractClient(int queriedTileId, bool inQueryHasChanged)
		{
			// Holds lockObject so EnableFile cannot change the query state while the windows are
			// being reset.
			lock (lockObject)
			{
				foreach (var layerwindow in windows)
				{
					// True only when the query changed and this window is not the queried tile;
					// when the query did not change every window gets false.
					bool doNotQuery = inQueryHasChanged && layerwindow.QuoteAddin != queriedTileId;
					layerwindow.UnregisterAspect(doNotQuery);
					layerwindow.NavigateMethod(doNotQuery);
				}
			}
		}

		// This is called by the server when the query tab is selected
		public void EnableFile(AssignerRegularity newQueryPathType, int newQueryPath, int queriedLayer, TextFileTree queryData)
		{
			// The whole query-tab change runs under lockObject, including the cache updates and
			// the window resets.
			lock (lockObject)
			{
				bool haveQueryData;
				List<int> disabledDisplays;

				// Without query data the else branch tears down the previous query layers instead
				// of building new ones.
				haveQueryData = queryData != null;
                if (haveQueryData)
				{
					lock (queriedTilesConfigOds)
					{
						// Copied under the list lock so UpdateQueriedTiles can replace the list
						// meanwhile; the copy becomes the tiles that get temporary query layers.
						disabledDisplays = new List<int>(queriedTilesConfigOds);
					}
					// List.Remove drops only the first match and does nothing if the queried tile
					// is absent, so the queried tile itself gets no query layers.
					disabledDisplays.Remove(queriedLayer);		// Don't disable all available layers
					// Rebinds the path label control to the new query path so UpdateQueryPathLabel
					// receives its name.
					Assigner.TheAssigner.AssignByName(permanentNotSetAssigner, "PathLabel", newQueryPathType, newQueryPath, 0, AssignerFunctionLocation.Internal);
					var allLayers = CreateQueryLayers(queryData, disabledDisplays);
					// Adds or updates the "QUERY" entries in the cache and pushes them to the
					// layer manager; they are kept so that a later call without query data can
					// remove them.
					UpdateLayerCache(allLayers);
					lastKnownQueryData = allLayers;
					currentTileIdOnScreen = queriedLayer;
				}
				else
				{
					currentTileIdOnScreen = 0;
					if (lastKnownQueryData != null)
					{
						// Removes the previous query layers from the cache only; nothing is pushed
						// to the layer manager here.
						RemoveFromLayerCache(lastKnownQueryData);
						lastKnownQueryData = null;
					}
				}

				List<int> queriedTiles;
				lock (queriedTilesConfigOds)
				{
					// Takes another copy because the list may have changed since the first copy.
					queriedTiles = new List<int>(queriedTilesConfigOds);
				}
				foreach (var layerwindow in windows)
				{
					// With no query data currentTileIdOnScreen is 0 here, so every queried tile's
					// window is cleared and passed true; with query data the queried tile is
					// skipped and the others are passed false.
					if (queriedTiles.Contains(layerwindow.QuoteAddin) && (layerwindow.QuoteAddin != currentTileIdOnScreen))
					{
						layerwindow.ClearFile(); 					// Clear summing stems and channels when querying
						layerwindow.namesInstance.DisableWindow(!haveQueryData);
					}
				}
			}
		}

		// Called with the list of tiles; keeps the channel tiles in physical order as the queried tiles
		private void UpdateQueriedTiles(object currentTileSender, ValueEventArgs e)
		{
			// Any other value type leaves the previous queried-tile list in place.
			TileListValueEventArgs tileList = e as TileListValueEventArgs;
			if (tileList != null)
			{
				List<int> enabledDisplays = new List<int>();
				// The outer loop runs over the physically ordered tiles, so the result follows
				// physical order, not the order of the tile list; for example sorted tiles 5, 3, 8
				// and a list holding 8 and 5 give 5, 8. Entries that are not channel tiles are
				// ignored.
				var sortedTiles = ConsoleHardwareConfigStore.OrderTileConfigs(ConsoleHardwareConfigStore.GetTileConfigs());
				for (int i = 0; i < sortedTiles.Length; ++i)
				{
					foreach (TileValueEventArgs tv in tileList.TileList)
					{
						var ctv = tv as ChanTileValueEventArgs;
						if (ctv != null && ctv.TileId == sortedTiles[i].Id)
						{
							enabledDisplays.Add(sortedTiles[i].Id);
							break;
						}
					}
				}
				lock (queriedTilesConfigOds)
				{
					// Cleared and refilled under the lock so readers copy either the old list or
					// the new one.
					queriedTilesConfigOds.Clear();
					queriedTilesConfigOds.AddRange(enabledDisplays);
				}
			}
		}

        // Called when a layer was changed in LayerPush
        // Updates the cached layer, or adds it and notifies about the new list of layers,
        // then notifies about the changed layer.
        private void OnLayerPositionChanged(object currentTileSender, ValueEventArgs e)
        {
			// Values of any other type are ignored.
			TileLayerEventArgs layerPositionValue = e as TileLayerEventArgs;
            if (layerPositionValue == null)
            {
                return;
            }

            // Lookup, update and the colorCache callback all run under the cache lock, so the
            // callback sees a key list that cannot change while it runs.
            lock (namesCache)
            {
                TeltanexEventArgs tilePositionValue;
				// An existing entry is updated only when it is a layer entry; other cache types
				// stored under the same id are left unchanged.
				if (namesCache.TryGetValue(layerPositionValue.LayerId, out tilePositionValue))
				{
					ServerLayoutServerLayout namesSendToServer = tilePositionValue as ServerLayoutServerLayout;
					if (namesSendToServer != null)
					{
						namesSendToServer.SplitAspect(layerPositionValue.Regulars);
					}
				}
				else
				{
					// A new id gets a layer entry, and listeners receive the whole key list, fixed
					// cache names included.
					namesCache[layerPositionValue.LayerId] = new ServerLayoutServerLayout(layerPositionValue.Regulars);
					StoreContextServerLayout refreshLayerListEvent = colorCache;
					if (refreshLayerListEvent != null)
					{
						var names = namesCache.Keys.ToList();
						refreshLayerListEvent(names);
					}
				}
            }
            // Sent outside the lock, for new and existing ids alike.
            ActivatorHelperServerLayout sendLayerPosition = previousFont;
            if (sendLayerPosition != null)
            {
                sendLayerPosition(layerPositionValue.LayerId);
            }
        }

        private void OnLayerPushPrepare(object sender, PrepareEventArgs e)
        {
            // Answers every prepare request with an empty text value.
            layerValueAssigner.Send(new TextValueEventArgs(string.Empty));
        }

		// This resets config for the newly loaded in project.
		// Delayed since the project needs to be fully laoded when the assigner device loads it.
		private void OnProjectSaveStatusChanged(object currentTileSender, ValueEventArgs e)
		{
			// Values of any other type are ignored.
			ProjectStatusEventArgs text = e as ProjectStatusEventArgs;
			if (text == null)
			{
				return;
			}

			// Every command other than a load counts here, so the flag is true for saves and any
			// other non-load command.
			bool isSaveInProgress = text.Command != CurrentCommand.SpLoad;
			// Runs only on the change from false to true, so the cleaning happens once when such a
			// command starts, not on every notification.
			if (isSaveInProgress && !cleanUserLayers)
			{
				bool enableRefreshSteal;
				lock (myLock)
				{
					// Unshown paths are traced at error level; the result becomes EnableMethod's
					// isUndoable, so the dirty flag ends true only if some path was cleaned and is
					// otherwise set to false.
					enableRefreshSteal = CleanUserLayers(TraceEventType.Error);
					EnableMethod(true, enableRefreshSteal);
				}
			}
			// Stored after the check, so repeated notifications with the same state do not clean
			// again.
			cleanUserLayers = isSaveInProgress;
			traceSource.TraceEvent(TraceEventType.Information, 0, "ProjectSaveStatusChanged: SaveOrLoadInProgress={0}, CommandType={1}, cleanUserLayers={2}.", text.SaveOrLoadInProgress, text.Command, cleanUserLayers);
		}

        public void DisposeToolbox() { }

        /// <summary>
        /// Second phase of start-up, which runs only with the wrapperDisposed bit. InitDisplays
        /// runs first so the windows exist, and the loaders and layerManager are created before
        /// InitUserLayers so its layers reach the layer manager. Without this bit the loaders stay
        /// null, and the edit-forwarding methods would throw.
        /// </summary>
        public void CopyCondition()
        {
            if ((Flags & ResourceInfoServerLayout.wrapperDisposed) != 0)
            {
				// This is where the LayerComponents are loaded and registered that can handle ProjectMemento's
                InitDisplays();
                systemLayersLayerComponent = new ImageLoader("Source.", LayerType.System, this);
                userLayersLayerComponent = new ImageLoader("Dest.", LayerType.User, this);
                templateLayersLayerComponent = new ImageLoader("PopupSource.", LayerType.System, this);
				layerManager = new PluginManagerServerLayout(this);

				// Registration as a project item happens only when a project client exists;
				// without one, Save and Load are never reached through the project.
				if (Singleton<Project.StubProviderServerLayout>.Instance.Client != null)
				{
					// Register this singelton as a project item
					Singleton<Project.StubProviderServerLayout>.Instance.Client.AddProjectItem(this, MementoSerializationScheme.Default);

					// LayersMemento is the only type registered for Lz4 data-contract
					// serialization of this item.
					Singleton<Project.StubProviderServerLayout>.Instance.Client.AddDataContractLz4Serialization(this, new List<Type> { typeof(LayersMemento) });
				}

                InitUserLayers();
            }
        }

        // InitUserLayers is very important to the operation of this code since that is where layers are clear at start
        // if we are not loading them from a project, or if a new project is created.
        // This is where the layers in LayerManager are added for all displays
        private void InitUserLayers()
        {
            // Builds one empty user layer per channel tile and panel regular, each with one bank
            // per control-window bank regular and twelve empty paths per bank.
            traceSource.TraceEvent(TraceEventType.Information, 0, "InitUserLayers");

            List<LayerMetadata> all = new List<LayerMetadata>();

            var tiles = ConsoleHardwareConfigStore.GetTileConfigs().Where(tileConfig => tileConfig.TileType.IsChannelTileType());
            // Tiles are taken in physical order, which is the order FindEmptyTileLayers later
            // searches in.
            var orderedTiles = ConsoleHardwareConfigStore.OrderTileConfigs(tiles);

            foreach (var tileConfig in orderedTiles)
            {
                foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PanelRegular))
                {
                    // Layer "Empty"
                    LayerMetadata emptyLayer = new LayerMetadata
                    {
                        TileId = tileConfig.Id,
                        LayerRegular = regular,
                        LayerType = LayerType.User,
                        LayerColour = LedColourType.Black,
                        LayerId = "USER " + tileConfig.Id + ' ' + regular,
                        LayerName = "User " + regular,
                        Banks = new List<BankMetadata>()
                    };

                    foreach (int bankRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.ControlWindowBank))
                    {
                        BankMetadata bank = new BankMetadata
                        {
							BankColour = LedColourType.Black,
							BankName = "",
                            BankRegular = bankRegular,
                            Regulars = new List<RegularAndRegularity>()
                        };
                        for (int path = 0; path < 12; path++)
                        {
                            bank.Regulars.Add(RegularAndRegularity.Empty);
                        }
                        emptyLayer.Banks.Add(bank);
                    }

                    all.Add(emptyLayer);
                }
            }


            // Update internal all lists and send a notification that LayerManager needs to create new layers
            lock (layerInstanceLock)
            {
                // Only user layers are replaced, so factory layers survive a reset; user ids of
                // tiles that no longer exist stay in the cache.
                templateLayers.RemoveAll(layerMetadata => layerMetadata.LayerType == LayerType.User);
                templateLayers.AddRange(all);
            }

            // Update LayerManager by notifications
            UpdateLayerCache(all);
        }

        /// <summary>
        /// Returns the cached entry for any key, or null when the key is absent.
        /// </summary>
        public TeltanexEventArgs DeployStore(string layerId)
        {
            lock (namesCache)
            {
                TeltanexEventArgs g;
                if (namesCache.TryGetValue(layerId, out g))
                {
                    return g;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the entry or replaces whatever is stored under the id.
        /// </summary>
        internal void DisposeReference(string layerCacheId, TeltanexEventArgs layersData)
        {
            lock (namesCache)
            {
                namesCache[layerCacheId] = layersData;
            }
        }

        /// <summary>
        /// Returns null when the constructor did not create that formatted cache because its flag
        /// or option was off.
        /// </summary>
        public TeltanexEventArgs CheckDatabase(AssignerRegularity queryPathType)
        {
            return DeployStore("Formatted" + queryPathType);
        }

        /// <summary>
        /// Used only by the constructor; a repeated path type would make Dictionary.Add throw.
        /// </summary>
        private void AddFormattedCache(AssignerRegularity pathType)
        {
            namesCache.Add("Formatted" + pathType, new ViewConverterServerLayout(pathType));
        }

        /// <summary>
        /// Walks the entries in ascending key order. With no entries an empty object is returned
        /// without RemoveView. With up to twelve, all are joined at once and RemoveView(12) is
        /// called once. With more, RemoveView(12) is called before each path whose Regularity
        /// differs from the previous one, and once at the end; for example types A, A, B give join,
        /// join, RemoveView, join, RemoveView.
        /// </summary>
        private ServerLayoutServerLayout BuildPaddedNames(SortedList<int, RegularAndRegularity> queryPuts)
        {
            var layers = new ServerLayoutServerLayout();

            if (queryPuts.Count == 0)
            {
                return layers;
            }

            if (queryPuts.Count <= 12)
            {
                layers.JoinDialog(queryPuts.Values);
                layers.RemoveView(12);
            }
            else
            {
                AssignerRegularity pathType = AssignerRegularity.Nothing;
                foreach (var path in queryPuts.Values)
                {
                    // A path with Regularity Nothing sets the tracked type back to Nothing, so the
                    // path after it is treated as a first path again.
                    if (pathType == AssignerRegularity.Nothing)			// First iteration
                    {
                        pathType = path.Regularity;
                    }
                    else if (pathType != path.Regularity)				// Reset when type changes
                    {
                        layers.RemoveView(12);
                        pathType = path.Regularity;
                    }
                    layers.JoinDialog(path);
                }
                layers.RemoveView(12);
            }
            return layers;
        }

		// Creates LayerMetadata for all LayerComponents as a reply to a QueryState notification
		// where the display was queried, use the input and output names from QueryState to determine
		// the name and regular of each LayerComponent
		private List<LayerMetadata> CreateQueryLayers(TextFileTree queryData, IReadOnlyList<int> queriedTilesConfigOds)
        {
			List<LayerMetadata> allLayers = new List<LayerMetadata>();

			// Create Path structures for each display -> bank
			ServerLayoutServerLayout inputNames = BuildPaddedNames(queryData.PrintStub);
            // Input and output names form one position sequence: positions up to nameInd come from
            // the input names, later ones from the output names, shifted down by nameInd.
            ServerLayoutServerLayout outputNames = BuildPaddedNames(queryData.DisconnectAspect);
			var names = inputNames;
			int nameInd = PaneLayout.DisableWindow(inputNames);

			// Position starts at the tile index plus one and grows by the tile count after every
			// bank, across all of the tile's layers, so tiles interleave: with two tiles and
			// nameInd 3, tile 0 gets positions 1, 3, 5, 7 (input 1, input 3, output 2, output 4)
			// and tile 1 gets 2, 4, 6, 8.
			for (int tile = 0; tile < queriedTilesConfigOds.Count; ++tile)
            {
				// The display ID
				int tileId = queriedTilesConfigOds[tile];

				// Position of the input and output names used for the banks of this display
				int position = tile + 1;
				
				// Add layers for each bank
				foreach (int layerRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PanelRegular))
				{
					// Example: tile 7, regular 1 and tileName "Aux" give id "QUERY 7 1" and name
					// "Q1 Aux".
					var layerData = new LayerMetadata
					{
						TileId = tileId,
						LayerId = "QUERY " + tileId + ' ' + layerRegular,
						LayerName = "Q" + layerRegular + ' ' + tileName,
						LayerRegular = layerRegular,
						LayerColour = LedColourType.Black,
						LayerType = LayerType.Temporary,
						Banks = new List<BankMetadata>()
					};

					// Add the banks to the layer
					foreach (int bankRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.ControlWindowBank))
					{
						bool firstNames = position <= nameInd;
						names = firstNames ? inputNames : outputNames;
						int adjPosition = firstNames ? position : position - nameInd;
						// The " input" or " output" suffix is added only when the position has a
						// name.
						string bankName = PaneLayout.PrintStub(names, adjPosition);
						if (!string.IsNullOrEmpty(bankName))
						{
							bankName += firstNames ? " input" : " output";
						}

						var events = PaneLayout.SearchPartition(names, adjPosition);
						// A position without paths gets no name and twelve empty paths, keeping
						// every bank twelve wide.
						if (events == null)
						{
							bankName = string.Empty;
							events = new List<RegularAndRegularity>();
							for (int path = 0; path < 12; ++path)
							{
								events.Add(RegularAndRegularity.Empty);
							}
						}

						var bankData = new BankMetadata
						{
							BankName = bankName,
							BankRegular = bankRegular,
							BankColour = PaneLayout.GenerateDockingPane(names, adjPosition),
							BankOnTile = layerRegular == AssignerRegularityHelper.Min(AssignerRegularity.PanelRegular) && bankRegular == AssignerRegularityHelper.Min(AssignerRegularity.ControlWindowBank),
							Regulars = events
						};

						// Only the first bank of a layer is named "Empty"; later unnamed banks
						// keep an empty name.
						if (bankData.BankRegular == AssignerRegularityHelper.Min(AssignerRegularity.ControlWindowBank) && string.IsNullOrEmpty(bankData.BankName))
						{
							bankData.BankName = "Empty";
						}
						position += queriedTilesConfigOds.Count;

						layerData.Banks.Add(bankData);

					}
					allLayers.Add(layerData);
				}
            }

            return allLayers;
        }

		// Lets the layer manager on screen know that the overview layers have changed
		private void RefreshLayerManager(int queriedTileId, int unusedQueryTab)
		{
			// Does nothing when no layer manager is on screen.
			if (lastLayerManager != null)
			{
				lastLayerManager.EditEmulator();
			}
		}

		// The overview layers have changed, rebuild the factory layers
		private void OnOverviewLayerChanged(int queriedTileId, int unusedQueryTab)
		{
			// Rebuilds every factory layer from the overview cache, replaces the system layers,
			// pushes them, then reapplies all layers under myLock.
			traceSource.TraceEvent(TraceEventType.Information, 0, "OnOverviewLayerChanged");

			var all = new List<LayerMetadata>();

			foreach (var layerCacheForTile in factoryTiles)
			{
				// Collect the paths of all regularities of this factory tile
				List<RegularAndRegularity> layerData = new List<RegularAndRegularity>();
				foreach (var regulaty in layerCacheForTile.Regularities)
				{
					// Paths of the tile's regularities are joined in table order, for example PTP
					// channels followed by MTP channels.
					layerData.AddRange(layerCacheCtrl.ReplaceDisk(regulaty));
				}

				// Add layers for each bank
				int count = 0;
				var layers = new List<LayerMetadata>();
				foreach (int layerRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PanelRegular))
				{
					var layerMetadata = new LayerMetadata
					{
						TileId = layerCacheForTile.ID,
						LayerRegular = layerRegular,
						LayerType = LayerType.System,
						LayerId = "FACT " + layerCacheForTile.ID + ' ' + layerRegular,
						Banks = new List<BankMetadata>()
					};

					foreach (int bank in AssignerRegularityHelper.AllRegulars(AssignerRegularity.ControlWindowBank))
					{
						List<RegularAndRegularity> regulars;
						if (layerData.Count == 0 || count >= layerData.Count)
						{
							regulars = Enumerable.Range(1, 12).Select(path => RegularAndRegularity.Empty).ToList();
						}
						else
						{
							regulars = new List<RegularAndRegularity>();
							for (int i = 0; i < 12; ++i)
							{
								RegularAndRegularity eventData;
								if (count < layerData.Count)
								{
									eventData = layerData[count];
									++count;
								}
								else
								{
									eventData = RegularAndRegularity.Empty;
								}
								// Each path is copied into a new value from its regularity and
								// regular.
								regulars.Add(new RegularAndRegularity(eventData.Regularity, eventData.Regular));
							}
						}

						var bankMetadata = new BankMetadata
						{
							BankRegular = bank,
							Regulars = regulars
						};
						layerMetadata.Banks.Add(bankMetadata);
					}
					// The layer colour comes from the first bank, and each bank's name and colour
					// come from a layer object built from the finished metadata.
					ServerLayoutServerLayout layer = new ServerLayoutServerLayout(layerMetadata);
					layerMetadata.LayerColour = PaneLayout.GenerateDockingPane(layer, AssignerRegularityHelper.Min(AssignerRegularity.ControlWindowBank));
					foreach (var bank in layerMetadata.Banks)
					{
						bank.BankName = PaneLayout.PrintStub(layer, bank.BankRegular);
						bank.BankColour = PaneLayout.GenerateDockingPane(layer, bank.BankRegular);
					}

					layers.Add(layerMetadata);
				}

				// Set proper names
				bool loopedLayouts = layers.Count(layer => !layer.GenerateDockingPane) > 1;
				for (int i = 0; i < layers.Count; ++i)
				{
					layers[i].LayerName = layers[i].GenerateDockingPane ? "" : layerCacheForTile.Name + (loopedLayouts ? string.Format(" {0}", (char)('A' + i)) : "");
				}

				// Save computed layers for this tile
				all.AddRange(layers);

				// Paths left after the last bank of the last layer are dropped and only traced.
				if (count < layerData.Count)
				{
					traceSource.TraceEvent(TraceEventType.Error, 0, "Ran out of space in layers on factory tile ID={0} Name={1}", layerCacheForTile.ID, layerCacheForTile.Name);
				}
			}

			// Update internal all lists and send a notification that LayerManager needs to create new layers
			lock (layerInstanceLock)
			{
				// Only system layers are replaced; user layers keep their contents.
				templateLayers.RemoveAll(layerMetadata => layerMetadata.LayerType == LayerType.System);
				templateLayers.AddRange(all);
			}

			// Update Layer Manager by notifications
			UpdateLayerCache(all);

			// Update query bitmaps for the Layer Components
			lock (myLock)
			{
				// While a project command is in progress, user paths that are no longer shown are
				// cleared before everything is reapplied; the project is then always marked dirty.
				if (cleanUserLayers)
				{
					CleanUserLayers(TraceEventType.Information);
				}
				EnableMethod(true, true);
			}
		}

		// Called by notifications, dfault for forced is true
		private bool CleanUserLayers(TraceEventType eventType = TraceEventType.Information)
		{
			List<LayerMetadata> queries;
			lock (layerInstanceLock)
			{
				// ToList copies references, so the stored layer objects are changed by the
				// cleaning below outside layerInstanceLock.
				queries = templateLayers.Where(layerMetadata => layerMetadata.LayerType == LayerType.User).ToList();
			}

			// True if something changed and LayerManager needs to know.
			bool layersWereCleaned = false;
			foreach (var lm in queries)
			{
				bool layerWasCleaned = CleanLayerMetadata(lm, eventType);
				// Works as an OR: every layer is still cleaned, and the result stays true once any
				// layer changed.
				layersWereCleaned = layersWereCleaned ? layersWereCleaned : layerWasCleaned;
			}

			// All user layers are pushed, whether or not any of them changed.
			UpdateLayerCache(queries);

			return layersWereCleaned;
		}

		// Go through all paths of all banks, paths that are not displayed are set to NotSet
		private bool CleanLayerMetadata(LayerMetadata query, TraceEventType eventType)
		{
			bool changed = false;
			foreach (var bank in query.Banks)
			{
				for (int i = 0; i < bank.Regulars.Count; i++)
				{
					// Any path the path-number viewer does not report as displayed is replaced by
					// an empty path and traced at the given level.
					if (!PathNumMapViewer.TheViewer.PathDisplayed(bank.Regulars[i].Regularity, bank.Regulars[i].Regular))
					{
						traceSource.TraceEvent(eventType, 0, "CleanLayerMetadata: layer {0}, bank {1}, path {2}, {3} {4} -> NotSet", query.LayerId, bank.BankName, i, bank.Regulars[i].Regularity, bank.Regulars[i].Regular);
						bank.Regulars[i] = RegularAndRegularity.Empty;
						changed = true;
					}
				}
			}
			return changed;
		}

        // If layer id is given, the assigner extracts it from the list
        // and sends it to LayerManager. If layer id is empty, then all
        // user and factory layers are extracted and sent to the LayerManager.
        internal void DisableForm(string layerId)
        {
            // Without a layer manager or with a null id nothing is sent.
            if (layerManager == null || layerId == null)
            {
                return;
            }

            lock (namesCache)
            {
                // The empty id sends only user and factory layers; query layers and the fixed
                // caches are skipped.
                if (layerId == "")
                {
                    foreach (var layerCacheKey in namesCache.Keys)
                    {
                        if (layerCacheKey.StartsWith("USER ") || layerCacheKey.StartsWith("FACT "))
                        {
                            ServerLayoutServerLayout layersData = namesCache[layerCacheKey] as ServerLayoutServerLayout;
                            if (layersData != null)
                            {
                                layerManager.AttachDisk(layerCacheKey, layersData);
                            }
                        }
                    }
                }
                else
                {
                    // id != "", get the particular layer in question
                    TeltanexEventArgs layers;
                    if (namesCache.TryGetValue(layerId, out layers))
                    {
                        ServerLayoutServerLayout layersData = layers as ServerLayoutServerLayout;
                        if (layersData != null)
                        {
                            layerManager.AttachDisk(layerId, layersData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads templateLayers only, so temporary query layers never match.
        /// </summary>
        internal List<LayerMetadata> ExtractNode(int tileId, LayerType layerType)
        {
            List<LayerMetadata> layers;
            lock (layerInstanceLock)
            {
                layers = templateLayers.Where(delegate(LayerMetadata layerMetadata) { return layerMetadata.TileId == tileId && layerMetadata.LayerType == layerType; }).ToList();
            }
            return layers;
        }

        /// <summary>
        /// Returns the tile's record, creating and storing an empty one when none exists; no lock
        /// is taken.
        /// </summary>
        internal SwapMetaData ClearCommand(int tilId)
        {
            SwapMetaData loadedLayer;
            if (!swapMetaDataByTile.TryGetValue(tilId, out loadedLayer))
            {
                loadedLayer = new SwapMetaData();
                swapMetaDataByTile.Add(tilId, loadedLayer);
            }
            return loadedLayer;
        }

		internal List<LayerMetadata> QuoteRegistry(int tileId)
		{
			List<LayerMetadata> layers;
			// User layers are returned when no query is active or when the tile is the one being
			// queried; otherwise the tile's query layers, which is an empty list for a tile
			// outside the query.
			if (lastKnownQueryData == null || tileId == currentTileIdOnScreen)
			{
				lock (layerInstanceLock)
				{
					layers = templateLayers.Where(layerMetadata => layerMetadata.LayerType == LayerType.User).ToList();
				}
			}
			else
			{
				layers = lastKnownQueryData;
			}

			return layers.Where(layerMetadata => layerMetadata.TileId == tileId).ToList();
		}

		/// <summary>
		/// Each edit is forwarded to all three loaders, then only that tile's window is cleared and
		/// the project is marked dirty; before CopyCondition the loaders are null and this throws.
		/// </summary>
		internal void GenerateServer(int currentTile, LayerType currentLayerType, int index, LedColourType layers)
		{
			systemLayersLayerComponent.ChangeGroup(currentTile, currentLayerType, index, layers);
			userLayersLayerComponent.ChangeGroup(currentTile, currentLayerType, index, layers);
			templateLayersLayerComponent.ChangeGroup(currentTile, currentLayerType, index, layers);
			ClearWindowForTile(currentTile);
			isProjectDirty = true;
		}

		internal void DisconnectConfig(int currentTile, LayerType currentLayerType, int index, string names)
		{
			systemLayersLayerComponent.ProcessTextFile(currentTile, currentLayerType, index, names);
			userLayersLayerComponent.ProcessTextFile(currentTile, currentLayerType, index, names);
			templateLayersLayerComponent.ProcessTextFile(currentTile, currentLayerType, index, names);
			ClearWindowForTile(currentTile);
			isProjectDirty = true;
		}

		private void ClearWindowForTile(int currentTile)
		{
			// Stops at the first window for the tile.
			foreach (var window in windows)
			{
				if (window.QuoteAddin == currentTile)
				{
					window.ClearFile(); 		// Clear summing stems and channels on edit
					break;
				}
			}
		}

		internal void SelectCondition(int currentTile, LayerType layerType, int index, int names, LedColourType paths)
		{
			systemLayersLayerComponent.EditDrive(currentTile, layerType, index, names, paths);
			userLayersLayerComponent.EditDrive(currentTile, layerType, index, names, paths);
			templateLayersLayerComponent.EditDrive(currentTile, layerType, index, names, paths);
			ClearWindowForTile(currentTile);
			isProjectDirty = true;
		}

		internal void IncreaseDomain(int currentTile, LayerType layerType, int queryTab, int event_, string layerRegular)
		{
			systemLayersLayerComponent.CloseFunction(currentTile, layerType, queryTab, event_, layerRegular);
			userLayersLayerComponent.CloseFunction(currentTile, layerType, queryTab, event_, layerRegular);
			templateLayersLayerComponent.CloseFunction(currentTile, layerType, queryTab, event_, layerRegular);
			ClearWindowForTile(currentTile);
			isProjectDirty = true;
		}

		// Function to copy & paste events between banks in the same or different layers
		internal bool ChangeFile(ImageLoader layerFrom, int bankRegulat, List<RegularAndRegularity> events)
		{
			// Copying runs from the system loader into the user loader or the other way round;
			// when FormatDialog on the target returns true nothing is copied and false is
			// returned. Any other source copies nothing, yet still marks the project dirty and
			// returns true.
			if (layerFrom == systemLayersLayerComponent)
			{
				if (userLayersLayerComponent.FormatDialog(layerFrom))
				{
					return false;
				}

				userLayersLayerComponent.UnregisterTextFile(bankRegulat, events);
			}
			else if (layerFrom == userLayersLayerComponent)
			{
				if (systemLayersLayerComponent.FormatDialog(layerFrom))
				{
					return false;
				}
				systemLayersLayerComponent.UnregisterTextFile(bankRegulat, events);
			}
			isProjectDirty = true;
			return true;
		}

		// Called when LayerManager sends notisfications or before setting new layer data from the assigner
		internal void EnableMethod(bool forced, bool isUndoable = true)
		{
			// Pushes every stored layer, refreshes each loader that exists, clears every window,
			// and then sets the dirty flag to isUndoable, which can also clear it.
			List<LayerMetadata> all;
			lock (layerInstanceLock)
			{
				all = templateLayers.ToList();
			}
			UpdateLayerCache(all);

			if (systemLayersLayerComponent != null)
			{
				systemLayersLayerComponent.RemoveResource(forced);
			}

			if (userLayersLayerComponent != null)
			{
				userLayersLayerComponent.RemoveResource(forced);
			}

			if (templateLayersLayerComponent != null)
			{
				templateLayersLayerComponent.RemoveResource(forced);
			}

			foreach (ConnectionEditor lm in windows)
			{
				lm.ClearFile();
			}

			isProjectDirty = isUndoable;
		}

		internal void AddContext(int queriedTileId, string layerId, BankMetadata bankOd)
		{
			// Save names back, to send back to Layer Manager
			TeltanexEventArgs namesToSave;
			// The bank is saved into the cached layer entry and that entry is pushed to the layer
			// manager.
			lock (namesCache)
			{
				if (namesCache.TryGetValue(layerId, out namesToSave))
				{
					ServerLayoutServerLayout l = namesToSave as ServerLayoutServerLayout;
					if (l != null)
					{
						l.ChangeSelection(bankOd);
					}
					if (layerManager != null)
					{
						layerManager.AttachDisk(layerId, l);
					}
				}
			}

			// Check layers that if the current bank/layer has been used by swap/copy/move, then the operation needs to be cleared.
			var layerMetadata = ClearCommand(queriedTileId);
			// A pending swap/copy/move is dropped when the edited bank is its source or target
			// bank and the bank's DisconnectAspect is true.
			if ((layerMetadata.SwappedLayerId == layerId && layerMetadata.SwappedBankRegular == bankOd.BankRegular && bankOd.DisconnectAspect) ||
				(layerMetadata.OriginalLayerId == layerId && layerMetadata.OriginalBankRegular == bankOd.BankRegular && bankOd.DisconnectAspect))
				layerMetadata.DisconnectAspect();

			ClearWindowForTile(queriedTileId);
			isProjectDirty = true;
		}

		// Function to copy & paste stuff between different displays
		internal bool SelectBookmark(ImageLoader layerFrom, List<LayerMetadata> layerListTo, int forceBankOn)
        {
			// Between displays, data also goes from the system loader to the user loader or back;
			// a failed TestClient returns false without reapplying. EnableMethod marks the project
			// dirty through its default.
			if (layerFrom == systemLayersLayerComponent)
			{
				if (!userLayersLayerComponent.TestClient(layerListTo, forceBankOn))
				{
					return false;
				}
			}
			else if (layerFrom == userLayersLayerComponent)
			{
				if (!systemLayersLayerComponent.TestClient(layerListTo, forceBankOn))
				{
					return false;
				}
			}
			EnableMethod(true);
            return true;
        }

		// Function to copy & paste stems, channels and aux's between displays
		internal bool AttachActivator(ImageLoader layerFrom, string tileIdList, List<BankMetadata> banksTo, int maxTileRegularsToAttach)
		{
			// Same pattern as SelectBookmark, but EnableMethod is called with forced false.
			if (layerFrom == systemLayersLayerComponent)
			{
				if (!userLayersLayerComponent.RebuildNetwork(tileIdList, banksTo, maxTileRegularsToAttach))
				{
					return false;
				}
			}
			else if (layerFrom == userLayersLayerComponent)
			{
				if (!systemLayersLayerComponent.RebuildNetwork(tileIdList, banksTo, maxTileRegularsToAttach))
				{
					return false;
				}
			}
			EnableMethod(false);
			return true;
		}

		// Update enable lights
		public void UncheckDirectory(int queriedTileId)
		{
			// Clear summing stems and channels on recall
			foreach (var window in windows)
			{
				// Every window except the recalled tile's is updated.
				if (window.QuoteAddin != queriedTileId)
				{
					window.GenerateOutline();
				}
			}

			// Notify Tile Output and Tile Input
			tileCalledToScreen.SendToDisplays(new IntValueEventArgs(queriedTileId));
			// Also marks the project dirty; the id just sent becomes the tile on screen that Save
			// stores.
			isProjectDirty = true;
		}

		// Forward the layer position to the displays.
		public void AllocateTreeNode(LayerPositionValueEventArgs targetTile)
		{
			// Uses the static object made by the first construction.
			tileConfigData.SendToDisplays(targetTile);
		}

		/// <summary>
		/// Adds or updates one cache entry per layer and pushes it to the layer manager. The lock
		/// is taken per layer, so other threads can reach the cache between layers.
		/// </summary>
		private void UpdateLayerCache(IEnumerable<LayerMetadata> all)
		{
			foreach (var query in all)
			{
				string id = query.LayerId;
				lock (namesCache)
				{
					TeltanexEventArgs cachedEvent;
					ServerLayoutServerLayout cachedEvents;
					if (namesCache.TryGetValue(id, out cachedEvent))
					{
						cachedEvents = cachedEvent as ServerLayoutServerLayout;
						if (cachedEvents != null)
						{
							// Existing entries are updated in place, so holders of the same object
							// see the new data.
							cachedEvents.DetachWindow(query);
						}
					}
					else
					{
						cachedEvents = new ServerLayoutServerLayout(query);
						namesCache.Add(id, cachedEvents);
					}
					if (layerManager != null)
					{
						layerManager.AttachDisk(id, cachedEvents);
					}
				}
			}
		}

		/// <summary>
		/// Ids that are no longer cached are skipped without error.
		/// </summary>
		private void RemoveFromLayerCache(IEnumerable<LayerMetadata> all)
		{
			foreach (var query in all)
			{
				lock (namesCache)
				{
					namesCache.Remove(query.LayerId);
				}
			}
		}

		// Called from query disk button in UserLayers
		internal void DisableMemory() { isProjectDirty = true; }

		// Counts the set paths of a bank of the given layer.
		public int HideConnection(string displayId, int currentTile)
		{
			// Counts the paths that are set in the twelve-path block of the given 1-based bank;
			// bank 2 covers positions 12 to 23. Returns 0 when the id is unknown or is not a layer
			// entry.
			lock (namesCache)
			{
				TeltanexEventArgs layers;
				if (namesCache.TryGetValue(displayId, out layers))
				{
					ServerLayoutServerLayout panelSelection = layers as ServerLayoutServerLayout;
					if (panelSelection != null)
					{
						int count = 0;
						int adjTileId = (currentTile - 1) * 12;
						for (int position = adjTileId; position < adjTileId + 12; position++)
						{
							count += (panelSelection.Regulars[position].Regularity == AssignerRegularity.Nothing) ? 0 : 1;
						}
						return count;
					}
				}
			}

			return 0;
		}

		/// <summary>
		/// Leaves exactly one layer that can hold the bank on the tile. Enabled layers other than
		/// the chosen one lose all their BankOnTile flags, while layers that are not enabled keep
		/// theirs. Without an enabled non-empty layer, the first non-empty layer is used, and
		/// failing that the first layer.
		/// </summary>
		private static void SelectEnabledBank(IReadOnlyList<LayerMetadata> layers)
		{
			if (layers.Count == 0)
			{
				return;
			}

			// Use the first enabled layer that is not empty, the other enabled layers get
			// no bank on the tile.
			LayerMetadata layerToUse = null;
			foreach (var layerMetadata in layers)
			{
				if (layerMetadata.DisableWindow)
				{
					if (layerToUse == null && !layerMetadata.GenerateDockingPane)
					{
						layerToUse = layerMetadata;
					}
					else
					{
						foreach (var bank in layerMetadata.Banks)
						{
							bank.BankOnTile = false;
						}
					}
				}
			}

			if (layerToUse == null)
			{
				foreach (var layerMetadata in layers)
				{
					if (!layerMetadata.GenerateDockingPane)
					{
						layerToUse = layerMetadata;
						break;
					}
				}
			}

			if (layerToUse == null)
			{
				layerToUse = layers[0];
			}

			// Go throug the layer and if there are more than one bank that is marked as enabled,
			// then keep the first one that is not load-on-recall.
			{
				bool found = false;
				foreach (BankMetadata bank in layerToUse.Banks)
				{
					if (bank.BankOnTile)
					{
						// A marked bank whose DisconnectAspect is true loses its mark even when it
						// is the only marked bank.
						if (!found && !bank.DisconnectAspect)
						{
							found = true;
						}
						else
						{
							bank.BankOnTile = false;
						}
					}
				}
				if (!found)
				{
					// Pick the first non-recall bank and make it the enabled bank.
					foreach (
						var bank in
						layerToUse.Banks.Where(bank => !bank.DisconnectAspect))
					{
						bank.BankOnTile = true;
						found = true;
						break;
					}
				}

				// When no bank was kept or marked above, the first bank is marked. This throws if
				// the layer has no banks.
				if (!found)
				{
					layerToUse.Banks[0].BankOnTile = true;
				}
			}
		}

		/// <summary>
		/// Groups empty user layers by tile in templateLayers order and returns the first tile on
		/// which every panel-regular layer is empty. It reads templateLayers without locking, so
		/// callers must hold layerInstanceLock as RestoreLayers does.
		/// </summary>
		private IEnumerable<LayerMetadata> FindEmptyTileLayers()
		{
			var layerMetadata0s = templateLayers.Where(layer => layer.LayerType == LayerType.User && layer.GenerateDockingPane).ToList();
			int layerCount = AssignerRegularityHelper.AllRegulars(AssignerRegularity.PanelRegular).Count();
			while (layerMetadata0s.Any())
			{
				int tileId = layerMetadata0s.First().TileId;
				var retVal = layerMetadata0s.Where(layerMetadata => layerMetadata.TileId == tileId).ToList();
				if (retVal.Count() == layerCount)
				{
					return retVal;
				}

				layerMetadata0s = layerMetadata0s.Except(retVal).ToList();
			}
			return Enumerable.Empty<LayerMetadata>();
		}

		/// <summary>
		/// First restores loaded user layers whose id still exists, so they keep their tile and
		/// regular. Then it maps the remaining ones, one saved tile at a time, onto fully empty
		/// tiles. After that it pushes all layers, merges swap data and tells the windows which
		/// tile is on screen.
		/// </summary>
		private void RestoreLayers(LayersMemento loadMemento)
        {
            lock (myLock)
			{
				// User layers of the saved project
				List<LayerMetadata> userLayersFromLoadedProject = loadMemento.Layers.Where(delegate(LayerMetadata layerMetadata) { return layerMetadata.LayerType == LayerType.User; }).ToList();

				lock (layerInstanceLock)
				{
					// Create a list of the project layers that are restored to the layers
					// of the displays currently on the screen.
					List<LayerMetadata> userLayersForRestore = new List<LayerMetadata>();

					// Go though all layers and copy layers that are still applicable.
					foreach (var layer in templateLayers.Where(l => l.LayerType == LayerType.User))
					{
						// Current layers with no saved counterpart are reset through
						// ExitActivator.
						LayerMetadata sameLayerOd = userLayersFromLoadedProject.Find(l => l.LayerId == layer.LayerId);
						if (sameLayerOd != null)
						{
							// Keep the same layer Ids, and replace names in list of project layers
							layer.SortReference(sameLayerOd);
							userLayersForRestore.Add(sameLayerOd);
						}
						else
						{
							layer.ExitActivator();
						}
					}
					PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceInformation("Loaded {0} user layers into the current hardware configuration", userLayersForRestore.Count());

					// Next, restore project layers to other display positions
					userLayersFromLoadedProject = userLayersFromLoadedProject.Except(userLayersForRestore).ToList();
					// Each pass removes at least the layers of one saved tile, so the loop ends
					// even if the same empty tile is found again; when no empty tile is left, the
					// remaining saved layers are dropped.
					while (userLayersFromLoadedProject.Any())
					{
						PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceInformation("{0} user layers need mapping to the current hardware configuration.", userLayersFromLoadedProject.Count());

						// Get an empty tile, i.e. loop through the tiles on screen (physically) and find one that
						// doesn't have any user layers
						List<LayerMetadata> graphicsTobeMapped = FindEmptyTileLayers().ToList();
						if (graphicsTobeMapped.Any())
						{
							// Map the layers of one project tile onto the empty tile by layer regular
							var appliableLayers = userLayersFromLoadedProject.Where(delegate(LayerMetadata layerMetadata) { return layerMetadata.TileId == userLayersFromLoadedProject.First().TileId; }).ToList();
							foreach (LayerMetadata layers in appliableLayers)
							{
								LayerMetadata currentLayer = graphicsTobeMapped.FirstOrDefault(l => l.LayerRegular == layers.LayerRegular);
								if (currentLayer != null)
								{
									PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceInformation("Mapping new layer (Id: {0}, TileId: 0x{1:x4}) to current layer (Id: {2}, TileId: 0x{3:x4})", layers.LayerId, layers.TileId, currentLayer.LayerId, currentLayer.TileId);
									currentLayer.SortReference(layers);
								}
							}
							// All of that saved tile's layers are removed, including those whose
							// regular had no match, which are dropped.
							userLayersFromLoadedProject = userLayersFromLoadedProject.Except(appliableLayers).ToList();
						}
						else
						{
							PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceInformation("No more empty tiles to map loaded user layers onto.");
							break;
						}
					}
				}

				List<LayerMetadata> allLayers;
				lock (layerInstanceLock)
				{
					allLayers = templateLayers.ToList();
				}
				UpdateLayerCache(allLayers);
				// The loaders are called directly here, so loading a project requires that
				// CopyCondition has run.
				systemLayersLayerComponent.RemoveResource(true);
				userLayersLayerComponent.RemoveResource(true);
				templateLayersLayerComponent.RemoveResource(true);

				// Copy swap data from project
				if (loadMemento.SwapMetaDataDictionary != null)
				{
					foreach (KeyValuePair<int, SwapMetaData> sm in loadMemento.SwapMetaDataDictionary)
					{
                        SwapMetaData loaded = ClearCommand(sm.Key);
						loaded.QuoteReference(sm.Value);
					}

					// Clear all caches so that copy/move/swap operations are
					// not applicable to new tiles with same ID references as
					// old tiles.
                    List<int> notFound = swapMetaDataByTile.Keys.Except(loadMemento.SwapMetaDataDictionary.Keys).ToList();
					foreach (int current in notFound)
					{
						swapMetaDataByTile[current].DisconnectAspect();
					}
				}

				// Send notification about current tile on screen to windows so LayerManager knows about it. Otherwise, it will change
				// tile if a layer is clicked that doesn't match the LayerManagers current tile.
				bool setCurrentTile = false;
				foreach (ConnectionEditor layerTile in windows)
				{
                    List<LayerMetadata> layers;
                    lock (layerInstanceLock)
                    {
                        layers = templateLayers.Where(delegate(LayerMetadata layerMetadata) { return layerMetadata.TileId == layerTile.QuoteAddin && layerMetadata.LayerType == LayerType.User; }).ToList();
                    }
					// A window tile without user layers is traced and skipped.
					if (0 == layers.Count)
					{
						traceSource.TraceEvent(TraceEventType.Error, 0, "No user layers for tile {0} found", layerTile.QuoteAddin);
						continue;
					}

					// Exactly one bank per tile is marked before the window is refreshed.
					SelectEnabledBank(layers);
					layerTile.ClearFile();
					// Only the first window for the saved tile on screen gets the window control.
					if ((layerTile.QuoteAddin == loadMemento.TileIdOnScreen) && !setCurrentTile)
					{
						// enable window control for loaded tile id
						layerTile.NavigateStream();
						setCurrentTile = true;
					}
					layerTile.FreeLine();
				}


				// When the saved tile is not present, the follow-detail tile gets the window
				// control instead, if a window exists for it.
				if (!setCurrentTile)
				{
					var layerTile = windows.Find(w => w.QuoteAddin == ConsoleHardwareConfigStore.GetFollowDetailTileId());
					if (layerTile != null)
						layerTile.NavigateStream();
				}

			}
        }

        #region "IProjectItem methods"
        /// <summary>
        /// The same fixed name is used for the item name and its file name.
        /// </summary>
        string IProjectItem.Name()
        {
				return "Layers";
        }

        string IProjectItem.FileName()
        {
				return "Layers";
        }

        int IProjectItem.DataMajorVersion()
        {
            // The major and minor numbers identify the saved layout as data version 1.2.
            return 1;
		}

		int IProjectItem.DataMinorVersion()
        {
            return 2;
        }

        bool IProjectItem.UnsavedData()
        {
            // Set by edits, restores and overview rebuilds, cleared after a save by
            // ClearUnsavedDataFlag.
            return isProjectDirty;
        }

        void IProjectItem.Save(out ProjectItemMemento memento)
        {
            // Saves only user layers; factory layers are rebuilt from the overview and query
            // layers are temporary.
            LayersMemento saveMemento = new LayersMemento();

            // Save the user layers as they are
            List<LayerMetadata> layerMetadata = new List<LayerMetadata>();
            lock (layerInstanceLock)
            {
                layerMetadata.AddRange(templateLayers.Where(delegate(LayerMetadata layerMetadata0) { return layerMetadata0.LayerType == LayerType.User; }));
            }
            saveMemento.Layers = layerMetadata;

            IntValueEventArgs id = tileCalledToScreen.LastDisplayedValue as IntValueEventArgs;
            // -1 when no tile id has been sent to the displays yet.
            saveMemento.TileIdOnScreen = id != null ? id.IntValue : -1;

            saveMemento.TileIdToRegular = new Dictionary<int, int>();

            // Records each channel tile's Regular at save time, keyed by tile id.
            foreach (TileConfig tileConfig in ConsoleHardwareConfigStore.GetTileConfigs().Where(tileConfig => tileConfig.TileType.IsChannelTileType()))
            {
                saveMemento.TileIdToRegular.Add(tileConfig.Id, tileConfig.Regular);
            }

            saveMemento.SwapMetaDataDictionary = swapMetaDataByTile;

            IProjectItem item = this;
            // The memento also carries the dirty flag as it was at save time.
            memento = new ProjectItemMemento(saveMemento, item.Name(), item.FileName(), item.DataMajorVersion(), item.DataMinorVersion(), item.UnsavedData());
            // Layers whose GenerateDockingPane is true are counted in the trace as empty.
            traceSource.TraceEvent(TraceEventType.Information, 0, "Save {0} empty user layers, {1} non-empty user layers", saveMemento.Layers.Count(delegate(LayerMetadata layer) { return layer.GenerateDockingPane; }), saveMemento.Layers.Count(delegate(LayerMetadata layer) { return !layer.GenerateDockingPane; }));
        }

        void IProjectItem.ClearUnsavedDataFlag()
        {
			isProjectDirty = false;
        }

        void IProjectItem.Load(ProjectItemMemento memento)
        {
            // Missing or wrongly typed data throws before any state changes, so a bad memento
            // leaves the layers as they were.
            if (memento == null || memento.Memento == null)
            {
                throw new NullReferenceException("Memento is null.");
            }

            // Decode the loadMemento.
            LayersMemento loadMemento = memento.Memento as LayersMemento;
            if (loadMemento == null)
            {
                throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", memento.Memento.GetType(), typeof(LayersMemento)));
            }
            if (loadMemento.Layers == null)
            {
                throw new NullReferenceException("loadMemento.Layers is null.");
            }

            // Re-create layers in project
            RestoreLayers(loadMemento);
        }

        void IProjectItem.WaitForLoadCompletion()
        {
        }

        // Called when New project is selected resets all user layers to empty
        void IProjectItem.Clear()
        {
			// Resets user layers to empty, tells the on-screen layer manager, and discards any
			// active query and its cache entries.
			traceSource.TraceEvent(TraceEventType.Information, 0, "Clear all user layers to empty.");
			InitUserLayers();
			if (lastLayerManager != null) lastLayerManager.CleanAction();
			currentTileIdOnScreen = 0;
			if (lastKnownQueryData != null)
			{
				RemoveFromLayerCache(lastKnownQueryData);
				lastKnownQueryData = null;
			}
		}

        bool IProjectItem.CheckValidDataVersion(int dataVersion)
        {
            // Accepts every data version up to the major version 1 and rejects higher ones.
            return (dataVersion <= ((IProjectItem)this).DataMajorVersion());
        }
        #endregion

		/// <summary>
		/// Assigner function used only to send the recalled tile id to the displays; incoming input
		/// is ignored.
		/// </summary>
		private class TileIdCalledToScreenFunction : AssignerFunction
		{
			public TileIdCalledToScreenFunction()
				: base("TileIdCalledToScreen", AssignerRegularity.PanelPatch, 0, 0, DisplayAs.HexNumber,
					null, InputValidity.EnabledNow, OutputValidity.Inactive, DisplayUnits.Number, LedColourType.Off, true)
			{ }
			protected override void Input(ValueEventArgs e) { }
		}

		/// <summary>
		/// Signature of the previousFont callback, which receives one layer id.
		/// </summary>
		public delegate void ActivatorHelperServerLayout(string layerId);
		/// <summary>
		/// Signature of the colorCache callback, which receives all cache keys.
		/// </summary>
		public delegate void StoreContextServerLayout(List<string> layerNames);
    }
}
