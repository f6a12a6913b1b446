using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using USBTiles;

namespace GraphicsAssigner
{
    public class CommandManager : Singleton<CommandManager>, IProjectItem
    {
        #region type declarations

        /// <summary>
        /// Stores information about one stream of overview layers.
        /// </summary>
        private struct StreamType
        {
            /// <summary>
            /// Gets or sets the id of the tile these layers are for.
            /// </summary>            
            public int ID { get; set; }
            /// <summary>
            /// Gets or sets the Name displayed in the screen controls for the layer
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// Gets or sets the regularities whose memory locations fill these layers
            /// </summary>
            public AssignerRegularity[] Regularities { get; set; }
            /// <summary>
            /// Gets or sets the suffix to append to the layer name for each layer
            /// </summary>
            public string[] LayerNameSuffix { get; set; }
        }

        # endregion

        #region named constants

        /// <summary>
        /// Tile id shown when the saved tile on screen is not found.
        /// </summary>
        private const int defaultTileId = 256;

        public const int pathID = 1;

        public const int idHeader = 1;

        # endregion

        # region fields
        /// <summary>
        /// Defines the source used for debugging and message logging
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LayerManager",true);
        /// <summary>
        /// List of suffixes used to name the layers of one stream
        /// </summary>
        private static readonly string[] layerSuffixes = { " A", " B", " C", " D", " E" };

        /// <summary>
        /// Called when the list of layer ids changes.
        /// </summary>
        public static ContextInfo lastId;

        /// <summary>
        /// The command settings of each layer, by layer id.
        /// </summary>
        private readonly Dictionary<string, CommandSettings> layerCommands = new Dictionary<string, CommandSettings>();

        /// <summary>
        /// stores information on all user and overview layers
        /// </summary>
        private readonly List<LayerMetadata> allLayers = new List<LayerMetadata>();
        /// <summary>
        /// stores information on the current query layers
        /// </summary>
        private List<LayerMetadata> queryLayers;

        private int tileCount;

        /// <summary>
        /// Stores the swap information of each tile
        /// </summary>
        private readonly Dictionary<int, SwapMetaData> swapMetaData = new Dictionary<int, SwapMetaData>();
        /// <summary>
        /// Provides the memory locations of the overview layers
        /// </summary>
        private readonly LineProvider overviewList;
        /// <summary>
        /// The path options of each tile.
        /// </summary>
        private readonly List<PathOptions> tileOptions = new List<PathOptions>();
        /// <summary>
        /// The assignable that sends the id of the tile called to screen to the displays
        /// </summary>
        private readonly StoreDesigner tileOnScreen = new StoreDesigner();

        /// <summary>
        /// the collection of tiles synchronized for us by the tile control
        /// </summary>
        private readonly List<int> syncedTileIds = new List<int>();

        /// <summary>
        /// Stores the id and name of each tile
        /// </summary>
        private List<Tuple<int, string>> tileNames;

        /// <summary>
        /// The object to lock when working with user layer data.
        /// </summary>
        private readonly object userDataLock = new object();
        /// <summary>
        /// The object to lock when cleaning or loading user layers.
        /// </summary>
        private readonly object userLayerLock = new object();
        /// <summary>
        /// The object to lock when working with the layer list.
        /// </summary>
        private readonly object layerLock = new object();

        private AddinList sourceList;
        private AddinList destList;
        private AddinList popupSourceList;
        private StubType layerStub;
        private readonly AutoEventAssignerControl tileLayersControl;
        private AutoEventAssignerControl tileInfoControl;
        private DomainQueue domainQueue;
        private int queryTileId;

        private readonly AutoEventAssignerControl pathLabelControl;

        private bool cleanUserLayers;
        
        private string pathLabel = string.Empty;
        private volatile bool unsavedData;        
        /// <summary>
        /// The streams shown as overview layers
        /// </summary>
        private static readonly StreamType[] overviewStreams =
            new[] {
			new StreamType
				{ ID = -1, Name = "Channels", Regularities = new[] { AssignerRegularity.chanA, AssignerRegularity.chanB}, LayerNameSuffix = layerSuffixes},
			new StreamType
				{ ID = -2, Name = "Stems", Regularities = new[] { AssignerRegularity.linA, AssignerRegularity.linB}, LayerNameSuffix = layerSuffixes},
			new StreamType
				{ ID = -3, Name = "Auxiliaries", Regularities = new[] { AssignerRegularity.auxA, AssignerRegularity.auxB}, LayerNameSuffix = layerSuffixes },
			new StreamType
				{ ID = -4, Name = "Masters", Regularities = new[] { AssignerRegularity.masA, AssignerRegularity.masB}, LayerNameSuffix = layerSuffixes },
			new StreamType
				{ ID = -5, Name = "VCAs", Regularities = new[] { AssignerRegularity.vca}, LayerNameSuffix = layerSuffixes },
			new StreamType
				{ ID = -6, Name = "Matrix Channels", Regularities = new[] { AssignerRegularity.matrixChanNotApplied}, LayerNameSuffix = layerSuffixes },
			new StreamType
				{ ID = -7, Name = "TB/Solo Channels", Regularities = new[] { AssignerRegularity.soloA, AssignerRegularity.soloB}, LayerNameSuffix = layerSuffixes }
		};

        # endregion

        #region event declarations

        /// <summary>
        /// Gets or sets the features enabled for the assigner.
        /// </summary>
        public static AssemblyType Flags { get; set; }

        /// <summary>
        /// Raised by ReduceCondition.
        /// </summary>
        public static event Action dataID;

        /// <summary>
        /// Method to raise the dataID event
        /// </summary>
        internal void ReduceCondition()
        {
            var handler = dataID;
            if (handler != null)
                handler();
        }

        #endregion

        /// <summary>
        /// Gets the id of the tile the query layers were made for
        /// </summary>
        public int SortMenu
        {
            get
            {
                return queryTileId;
            }
        }

        /// <summary>
        /// Returns the id and name of each tile.
        /// </summary>
        /// <returns>A copy of the tile id and name list</returns>
        public List<Tuple<int, string>> HidePane()
        {
            // Copies each tuple into a new list, so callers cannot change tileNames. Throws if
            // called before InitialiseTiles has set tileNames.
            return tileNames.Select(tile => new Tuple<int, string>(tile.Item1, tile.Item2)).ToList();
        }
        /// <summary>
        /// This method returns the id and name of each overview stream
        /// </summary>
        /// <returns>The list of ids and names of the overview streams</returns>
        public List<Tuple<int, string>> InsertTeltanex()
        {
            // The overview stream ids are negative and are used as TileId of overview layers.
            return overviewStreams.Select(stream => new Tuple<int, string>(stream.ID, stream.Name)).ToList();
        }
        /// <summary>
        /// Gets the tile id of the first tile that we are supporting.
        /// </summary>
        /// <returns>The tile id.</returns>
        internal int RebuildSelection()
        {
            if (tileCount > 0)
            {
                // Returns the first Neutron tile in the order of GetTileConfigs, not the ordered
                // list used by InitUserLayers. It returns 0 before InitialiseTiles has counted any
                // tile.
                var tiles = PRIRORA.RalneRen.ConsoleHardwareConfiguration.ConsoleHardwareConfigStore.GetTileConfigs(Model.Neutron);
                foreach (var tile in tiles)
                {
                    if (TemplateInfoAspectToken.ReduceDomain(tile.Id) == TileType.Neutron)
                        return tile.Id;
                }
            }
            // No supported tile exists...
            return 0;
        }

        /// <summary>
        /// Gets the tile id of the first overview stream
        /// </summary>
        /// <returns>The tile id.</returns>
        internal int PrintBookmark()
        {
            // This is the id of "Channels", -1.
            return overviewStreams[0].ID;
        }

        #region Manager methods
        /// <summary>
        /// Sets the queue used to refresh the query layer
        /// </summary>
        public void FindToolbar(DomainQueue queue)
        {
            domainQueue = queue;
        }

        /// <summary>
        /// Initializes the CommandManager.
        /// </summary>
        public CommandManager()
        {
            // The layer ids added here ("Strips", "Empty", "Formatted…", "Overview", "Matrix…")
            // share one dictionary with the "USER ", "FACT " and "QUERY " ids. Dictionary.Add
            // throws if any id is added twice.
            layerCommands.Add("Strips", new DriveContext(AssignerRegularity.strip));
            var empty = new OptionsResolver();
            // "Empty" holds 12 spillVcaPath entries, the same width as one bank elsewhere.
            for (int i = 0; i < 12; i++)
            {
                empty.RemoveAssembly(new RegularAndRegularity(AssignerRegularity.spillVcaPath, 0));
            }
            layerCommands.Add("Empty", empty);

            // Flags is read in the constructor, so it must be set before the singleton instance is
            // first created. Flags changed later do not add or remove commands.
            if((Flags & AssemblyType.queryID) != 0)
            {
                AddFormattedCommand(AssignerRegularity.auxA);
                AddFormattedCommand(AssignerRegularity.linA);
                AddFormattedCommand(AssignerRegularity.masA);
                AddFormattedCommand(AssignerRegularity.auxB);
                AddFormattedCommand(AssignerRegularity.linB);
                AddFormattedCommand(AssignerRegularity.masB);
                AddFormattedCommand(AssignerRegularity.vca);
                layerCommands.Add("FormattedPerMuteGroup", new DriveContext(AssignerRegularity.muteGroup));
            }

            // Add control for changing the layers of the tiles.
            if((Flags & AssemblyType.uriCache) != 0)
            {
                tileLayersControl = new AutoEventAssignerControl("TileLayersCtrl", AssignerRegularity.uaGeneric, 0, 0);
                tileLayersControl.PrepareChanged += OnTileLayersPrepare;
                tileLayersControl.DisplayChanged += OnTileLayersChanged;
                Assigner.TheAssigner.AssignByName(tileLayersControl,
                                          "LayerPush",
                                          AssignerRegularity.uaLayers,
                                          0,
                                          0,
                                          AssignerFunctionLocation.uaLayers);
            }
            // Add the overview layer as special item
            if((Flags & AssemblyType.activeFont) != 0)
            {
                overviewList = new LineProvider(true);
                // The overview is built from overviewList only when uriHandle is also set.
                // Otherwise "Overview" is registered but no overview layers are made.
                if((Flags & AssemblyType.uriHandle) != 0)
                {
                    var display = new AutoEventAssignerControl("LayerManagerProjectSaveStatusListener", AssignerRegularity.uaGeneric, 0, 0);
                    display.DisplayChanged += OnProjectStatusChanged;
                    Assigner.TheAssigner.AssignByName(display, "Project Server Status", AssignerRegularity.uaTitle, 0, 0, AssignerFunctionLocation.uaProjectStatus);
                    // Both handlers run on every provider change: the overview layers are rebuilt
                    // first, then the query layer is refreshed through domainQueue.
                    overviewList.propStoreSet += OnOverviewLayerChanged;
                    overviewList.propStoreSet += RefreshQueryLayer;
                    // If the provider already holds data, the overview is built at once instead of
                    // waiting for the next change.
                    if(overviewList.AttachRegistry)
                        OnOverviewLayerChanged(0, -1); // reflect previous changes.
                }
                layerCommands.Add("Overview", overviewList);
			}
            if((Flags & AssemblyType.sessionCache) != 0)
            {
                layerCommands.Add("OverviewNoPadding", new LineProvider(false));
            }

            // Add matrix commands.
            if((Flags & AssemblyType.previousHandler) != 0)
            {
                // One "Matrix" + i command is added for every number in the audgenid range, both
                // ends included.
                for(int i = AssignerRegularityHelper.Min(AssignerRegularity.audgenid);
                    i <= AssignerRegularityHelper.Max(AssignerRegularity.audgenid); i++)
                {
                    layerCommands.Add("Matrix" + i, new DriveFactory(i));
                }
            }
            
            //Add control for getting the current path label
            pathLabelControl = new AutoEventAssignerControl("QueryPathLabel", AssignerRegularity.configFunction, 0, 0);
            pathLabelControl.DisplayChanged += OnPathLabelChanged;
        }

        /// <summary>
        /// Method to set up and assign the tile information control and collect the tiles
        /// </summary>
        private void InitialiseTiles()
        {
            tileInfoControl = new AutoEventAssignerControl("TileInfo_HelperCtrl", AssignerRegularity.uaGeneric, 0, 0);
            tileInfoControl.DisplayChanged += OnTileInfoChanged;
            Assigner.TheAssigner.AssignByName(tileInfoControl, "Tile Information", AssignerRegularity.configFunction, 0, 0, AssignerFunctionLocation.uaCustomFile);

            // tileCount and tileNames are rebuilt from the hardware configuration; only Neutron
            // tiles are counted and named.
            tileCount = 0;
            tileNames = new List<Tuple<int, string>>();
            var tiles = PRIRORA.RalneRen.ConsoleHardwareConfiguration.ConsoleHardwareConfigStore.GetTileConfigs(Model.Neutron);
            foreach (var tile in tiles)
            {
                if (TemplateInfoAspectToken.ReduceDomain(tile.Id) == TileType.Neutron)
                {
                    tileNames.Add(new Tuple<int, string>(tile.Id, tile.Name));
                    if((Flags & AssemblyType.pathCache)!= 0)
                    {
                        // Path options exist only with pathCache. Without it, tileOptions stays
                        // empty and every loop over it does nothing.
                        tileOptions.Add(new PathOptions(this, tile.Id));
                    }
                    tileCount += 1;
                }
            }
        }

        /// <summary>
        /// Event handler for the path label
        /// </summary>
        /// <param name="sender">The EventAssignerControl.</param>
        /// <param name="e">The ValueEventArgs.</param>
        private void OnPathLabelChanged(object sender, ValueEventArgs e)
        {
            // A value event that is not NameValueEventArgs leaves the label "Unknown", and that
            // text then appears in the query layer names.
            pathLabel = e is NameValueEventArgs ? ((NameValueEventArgs)e).LongName : "Unknown";
        }

        /// <summary>
        /// Updates the path options of all tiles
        /// </summary>
        /// <param name="tileId">The id of the tile that is excluded from the reset.</param>
        /// <param name="reset">If true, the other tiles are reset.</param>
        public void DisconnectContext(int tileId, bool reset)
        {
            lock(userDataLock)
            {
                foreach(PathOptions options in tileOptions)
                {
                    // Every tile is refreshed with FreeDevice and CloseEmulator; only when reset
                    // is true are the tiles other than tileId reset.
                    var resetTile = reset && !(options.DeployBuilder == tileId);
                    options.FreeDevice(resetTile);
                    options.CloseEmulator(resetTile);
                }
            }
        }

		/// <summary>
		/// Creates or removes the query layers for a path
		/// </summary>
		/// <param name="regularity">The regularity of the path.</param>
		/// <param name="regular">The regular of the path.</param>
		/// <param name="tileId">The tile the query was made on.</param>
		/// <param name="diskInfo">The query data, or null to remove the query layers.</param>
        public void UnregisterStore(AssignerRegularity regularity, int regular, int tileId, DiskInfo diskInfo)
        {
            lock (userDataLock)
            {
                var hasQuery = diskInfo != null;
                if (hasQuery)
                {
                    // The synced ids are copied under their own lock so CreateQueryLayers works on
                    // a stable list. The tile that asked for the query is removed, because it
                    // keeps its own layers.
                    List<int> syncedTileIdsCopy;
                    lock (syncedTileIds)
                    {
                        syncedTileIdsCopy = new List<int>(syncedTileIds);
                    }
                    syncedTileIdsCopy.Remove(tileId);

                    // The label control is assigned before the layers are built, so pathLabel can
                    // be set by the time the layer names are made from it.
                    Assigner.TheAssigner.AssignByName(pathLabelControl, "PathLabel", regularity, regular, 0,
                        AssignerFunctionLocation.uaProjectStatus);

                    var tileMetadataList = CreateQueryLayers(diskInfo, syncedTileIdsCopy);
                    // Commands are published before queryLayers is replaced, so readers of
                    // queryLayers find existing commands for those ids.
                    UpdateLayerCommands(tileMetadataList);
                    queryLayers = tileMetadataList;
                    queryTileId = tileId;
                }
                else
                {
                    // Undo query data
                    queryTileId = 0;
                    // Removing the query drops its commands, so the "QUERY " ids do not stay in
                    // layerCommands.
                    if (queryLayers != null)
                    {
                        RemoveLayerCommands(queryLayers);
                        queryLayers = null;
                    }
                }

                List<int> syncedIds;
                lock (syncedTileIds)
                {
                    syncedIds = new List<int>(syncedTileIds);
                }
                foreach (PathOptions options in tileOptions)
                {
                    // Only synced tiles other than the query tile are refreshed; SaveStub gets
                    // true when the query was removed.
                    if (syncedIds.Contains(options.DeployBuilder) && options.DeployBuilder != queryTileId)
                    {
                        options.DeployIcon();
                        options.currentCaption.SaveStub(!hasQuery);
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for the list of tiles synchronized by the tile control
        /// </summary>
        /// <param name="sender">The EventAssignerControl.</param>
		/// <param name="e">The ValueEventArgs.</param>
        private void OnTileInfoChanged(object sender, ValueEventArgs e)
        {
            var tileList = e as TileListValueEventArgs;

            if (tileList != null)
            {
                // Collect the ids of the configured tiles that the tile control reports, in tile order.
                var tileIds = new List<int>();
                var tileConfigs = PRIRORA.RalneRen.ConsoleHardwareConfiguration.ConsoleHardwareConfigStore.OrderTileConfigs(PRIRORA.RalneRen.ConsoleHardwareConfiguration.ConsoleHardwareConfigStore.GetTileConfigs(Model.Neutron));
                // The outer loop runs over the configured tiles, so synced ids come out in
                // configuration order whatever order the control reports. The break adds each tile
                // at most once.
                for (int index = 0; index < tileConfigs.Length; index++)
                {
                    foreach (var tileArgs in tileList.TileList)
                    {
                        var chanTile = tileArgs as ChanTileValueEventArgs;
                        if (chanTile != null && chanTile.TileId == tileConfigs[index].Id)
                        {
                            tileIds.Add(tileConfigs[index].Id);
                            break;
                        }
                    }
                }
                // The list is replaced in place under its own lock rather than reassigned, because
                // other code locks on this same list object.
                lock (syncedTileIds)
                {
                    syncedTileIds.Clear();
                    syncedTileIds.AddRange(tileIds);
                }
            }
        }

		/// <summary>
		/// Event handler for layer changes from the tile layers control
		/// </summary>
		/// <param name="sender">The EventAssignerControl.</param>
		/// <param name="e">The ValueEventArgs.</param>
        private void OnTileLayersChanged(object sender, ValueEventArgs e)
        {
            var layerArgs = e as TileLayerEventArgs;
            if (layerArgs == null) return;
            lock (layerCommands)
            {
                CommandSettings listobj;

                // An existing id that is not an OptionsResolver is left unchanged by this event.
                if (layerCommands.TryGetValue(layerArgs.LayerId, out listobj))
                {
                    var list = listobj as OptionsResolver;

                    if (list != null)
                    {
                        list.EnableAspect(layerArgs.Regulars);
                    }
                }
                else
                {
                    // new layer, tell the listeners about the new layer list.
                    layerCommands[layerArgs.LayerId] = new OptionsResolver(layerArgs.Regulars);

                    var handler = lastId;
                    if (handler != null)
                        handler(layerCommands.Keys.ToList());
                }
            }
        }

        /// <summary>
        /// Event handler for the prepare of the tile layers control
        /// </summary>
        /// <param name="sender">The EventAssignerControl.</param>
        /// <param name="e">The PrepareEventArgs.</param>
        private void OnTileLayersPrepare(object sender, PrepareEventArgs e)
        {
            // Answers every prepare with an empty text value.
            tileLayersControl.Send(new TextValueEventArgs(string.Empty));
        }

        /// <summary>
        /// Event handler for the project save and load status
        /// </summary>
        /// <param name="sender">The EventAssignerControl.</param>
        /// <param name="e">The ValueEventArgs.</param>
        private void OnProjectStatusChanged(object sender, ValueEventArgs e)
        {
            var status = e as ProjectStatusEventArgs;
            if (status == null) return;
            // Any command other than KeepUserElements enables cleaning of user layers.
            bool clean = status.Command != CurrentCommand.KeepUserElements;
            // Cleaning runs here only on the change from "keep" to "clean". While cleaning stays
            // enabled, later status events do not clean again; OnOverviewLayerChanged does it
            // then.
            if (clean && !cleanUserLayers)
            {
                lock (userLayerLock)
                {
                    var changed = CleanUserLayers(TraceEventType.Error);
                    // The unsaved flag follows whether cleaning actually cleared a path, so a
                    // clean that changes nothing does not mark the project dirty.
                    ListBookmark(true, changed);
                }
            }

            // Stored after the check above, so the test compares against the previous state.
            cleanUserLayers = clean;

            trace.TraceEvent(TraceEventType.Information, 0, "ProjectSaveStatusChanged: SaveOrLoadInProgress={0}, CommandType={1}, cleanUserLayers={2}.",
                status.SaveOrLoadInProgress, status.Command, cleanUserLayers);
        }

        public void DisablePage()
        {
        }

        /// <summary>
        /// Sets up the tiles, the layer lists and the user layers.
        /// </summary>
        public void DisableQueue()
        {
            if((Flags & AssemblyType.uriHandle) != 0)
            {
                InitialiseTiles();

                sourceList = new AddinList("Source.", LayerType.System, this);
                destList = new AddinList("Dest.", LayerType.User, this);
                popupSourceList = new AddinList("PopupSource.", LayerType.System, this);
                layerStub = new StubType(this);

                // The project item is registered only when the project client exists. Without it,
                // Save and Load are never called for the layers.
                if (Singleton<Project.TreeNodeManager>.Instance.Client != null)
                {
                    Singleton<Project.TreeNodeManager>.Instance.Client.AddProjectItem(this);
                }

                // update the user layers now, we may get a project load later overriding these configurations.
                InitUserLayers();
            }
        }

        /// <summary>
        /// Method to set up and initialize empty user layers
        /// </summary>
        private void InitUserLayers()
        {
            trace.TraceEvent(TraceEventType.Information, 0, "InitUserLayers");

            // start with a new LayerMetadata list
            var collection = new List<LayerMetadata>();
            // for each tile create user layers
            var tileConfigs = PRIRORA.RalneRen.ConsoleHardwareConfiguration.ConsoleHardwareConfigStore.OrderTileConfigs(PRIRORA.RalneRen.ConsoleHardwareConfiguration.ConsoleHardwareConfigStore.GetTileConfigs(Model.Neutron));
            foreach (var tileConfig in tileConfigs)
            {
                if (TemplateInfoAspectToken.ReduceDomain(tileConfig.Id) == TileType.Neutron)
                {
                    int tileId = tileConfig.Id;
                    // for each user layer
                    for (int i = AssignerRegularityHelper.Min(AssignerRegularity.loca);
                         i <= AssignerRegularityHelper.Max(AssignerRegularity.loca); i++)
                    {
                        var layer = new LayerMetadata
                        {
                            TileId = tileId,
                            LayerNumber = i,
                            LayerType = LayerType.User,
                            LayerColour = LedColourType.Gray120,
                            LayerId = "USER " + tileId + " " + i,
                            LayerName = "User " + i
                        };
                        layer.Banks = new List<BankMetadata>();
                        // for each bank
                        for (int b = AssignerRegularityHelper.Min(AssignerRegularity.layc);
                             b <= AssignerRegularityHelper.Max(AssignerRegularity.layc); b++)
                        {
                            var bank = new BankMetadata
                            {
                                BankColour = LedColourType.Gray120,
                                BankName = string.Empty,
                                BankNumber = b,
                                Regulars = new List<RegularAndRegularity>()
                            };
                            for (int pathNum = 0; pathNum < 12; pathNum++)
                            {
                                // memory Location
                                bank.Regulars.Add(new RegularAndRegularity(AssignerRegularity.spillVcaPath, 0));
                            }
                            layer.Banks.Add(bank);
                        }
                        collection.Add(layer);
                    }
                }
            }

            lock (layerLock)
            {
                // Existing user layers are replaced as a whole, so calling this again does not
                // duplicate them.
                allLayers.RemoveAll(layer => layer.LayerType == LayerType.User);
                allLayers.AddRange(collection);
            }
            UpdateLayerCommands(collection);
        }

        /// <summary>
        /// Allow getting the current command settings for the layer
        /// </summary>
        /// <param name="layerId">The layer id</param>
        /// <returns>The settings for the layer</returns>
        public CommandSettings FindConnection(string layerId)
        {
            // The lookup is done under the layerCommands lock; null is returned for unknown ids.
            lock (layerCommands)
            {
                CommandSettings layerObj;
                if (layerCommands.TryGetValue(layerId, out layerObj))
                {
                    return layerObj;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the command settings for the layer
        /// </summary>
        /// <param name="layerId">The layer id</param>
        /// <param name="settings">The settings for the layer</param>
        internal void AddToolbox(string layerId, CommandSettings settings)
        {
            lock (layerCommands)
            {
                layerCommands[layerId] = settings;
            }
        }

        /// <summary>
        /// Method to return the formatting settings for a regularity
        /// </summary>
        /// <param name="regularity">The regularity</param>
        /// <returns>The command object</returns>
        public CommandSettings SearchIcon(AssignerRegularity regularity)
        {
            // Looks up the commands added by AddFormattedCommand, which exist only with the
            // queryID flag; otherwise this returns null.
            return FindConnection("Formatted" + regularity);
        }
        #endregion

        #region private method
        /// <summary>
        /// Adds the formatted command for a regularity
        /// </summary>
        /// <param name="regularity">The regularity</param>
        private void AddFormattedCommand(AssignerRegularity regularity)
        {
            layerCommands.Add("Formatted" + regularity, new DirectoryDesigner(regularity));
        }

        /// <summary>
        /// Create OptionsResolver for a list of query memory locations.
        /// </summary>
        /// <param name="list">List of memory locations.</param>
        private OptionsResolver CreateQueryList(SortedList<int, RegularAndRegularity> list)
        {
            var command = new OptionsResolver();
            // An empty list yields an OptionsResolver with no paths at all, and NavigateDirectory
            // is never called on it.
            if (list.Count == 0)
            {
                return command;
            }
            // Up to 12 paths fit in a single group, so they are added as one run and closed with
            // NavigateDirectory(12) without splitting by regularity.
            if (list.Count <= 12)
            {
                command.RemoveAssembly(list.Values);
                command.NavigateDirectory(12);
                return command;
            }
            // spillVcaPath means "no path", so here it marks that no regularity has been seen yet.
            // The first address starts the first group without closing an empty one.
            var previousRegularity = AssignerRegularity.spillVcaPath;
            foreach (var address in list.Values)
            {
                if (previousRegularity == AssignerRegularity.spillVcaPath)
                {
                    previousRegularity = address.Regularity;
                }
                else if (previousRegularity != address.Regularity)
                {
                    command.NavigateDirectory(12);
                    previousRegularity = address.Regularity;
                }
                command.RemoveAssembly(address);
            }
            // Closes the last run. Without this the final group would never get its
            // NavigateDirectory(12) call.
            command.NavigateDirectory(12);

            return command;
        }
        /// <summary>
        /// Creates the query layers from the query data and the active tile IDs
        /// </summary>
        /// <param name="diskInfo">The query data.</param>
        /// <param name="tileIds">The list of active tile ids</param>
        /// <returns>A list of tile layers</returns>
        private List<LayerMetadata> CreateQueryLayers(DiskInfo diskInfo, List<int> tileIds)
        {
            var firstLayer = AssignerRegularityHelper.Min(AssignerRegularity.loca);
            var lastLayer = AssignerRegularityHelper.Max(AssignerRegularity.loca);
            var firstBank = AssignerRegularityHelper.Min(AssignerRegularity.layc);
            var lastBank = AssignerRegularityHelper.Max(AssignerRegularity.layc);

            var result = new List<LayerMetadata>();

            var inputs = CreateQueryList(diskInfo.BatchBuildTemplate);
            OptionsResolver outputs = CreateQueryList(diskInfo.SortPlugin);

            int inputCount = FormResolver.UncheckRegistry(inputs);

            for (int i = 0; i < tileIds.Count; i++)
            {
                int tileid = tileIds[i];
                int index = i + 1;

                for (int layer_i = firstLayer; layer_i <= lastLayer; layer_i++)
                {
                    var newMetadata = new LayerMetadata
                    {
                        TileId = tileid,
                        LayerId = "QUERY " + tileid + " " + layer_i,
                        LayerName = "Q" + layer_i + " " + pathLabel,
                        LayerNumber = layer_i,
                        LayerColour = LedColourType.Gray120,
                        LayerType = LayerType.Temporary,
                        Banks = new List<BankMetadata>()
                    };
					for(int bank_i = firstBank; bank_i <= lastBank; bank_i++)
					{
                        // Banks are dealt round-robin across the synced tiles: index starts at the
                        // tile's position plus one and grows by the tile count per bank. With 3
                        // tiles and 5 input groups, the first tile gets groups 1 and 4 as inputs,
                        // then index 7 becomes output group 2 (7 - 5).
                        bool isInput = index <= inputCount;
                        var source = isInput ? inputs : outputs;
                        // Output groups are numbered from 1 again after the inputs, so the input
                        // count is subtracted rather than indexing one combined list.
                        int sourceIndex = isInput ? index : (index - inputCount);
                        var bankName = FormResolver.BatchBuildTemplate(source, sourceIndex);
                        if (!string.IsNullOrEmpty(bankName))
                        {
                            bankName += isInput ? " input" : " output";
                        }

                        var regulars = FormResolver.ReduceSelection(source, sourceIndex);
                        // A null bank means the source has no group at this index. The bank is
                        // then filled with 12 empty spillVcaPath entries and left unnamed, so
                        // every query bank still holds 12 paths.
                        if (regulars == null)
                        {
                            bankName = string.Empty;
                            regulars = new List<RegularAndRegularity>();
                            for (int r = 0; r < 12; r++)
                            {
                                regulars.Add(new RegularAndRegularity(AssignerRegularity.spillVcaPath, 0));
                            }
                        }
                        var tileBankMetadata = new BankMetadata
                        {
                            BankName = bankName,
                            BankNumber = bank_i,
                            BankColour = FormResolver.SearchComponent(source, sourceIndex),
                            BankOnTile = (
                            layer_i == AssignerRegularityHelper.Min(AssignerRegularity.loca) &&
                            bank_i == AssignerRegularityHelper.Min(AssignerRegularity.layc)),
                            Regulars = regulars
                        };
                        // Only the first bank of a layer gets "Empty" when it has no name; later
                        // unnamed banks stay blank.
                        if(tileBankMetadata.BankNumber == AssignerRegularityHelper.Min(AssignerRegularity.layc) && 
                            string.IsNullOrEmpty(tileBankMetadata.BankName))
                        {
                            tileBankMetadata.BankName = "Empty";
                        }
                        // This step has to happen after the bank is built, so the next bank of
                        // this tile takes the group one full round of tiles further on.
                        index += tileIds.Count;
                        newMetadata.Banks.Add(tileBankMetadata);
					}
                    result.Add(newMetadata);
                }
            }

            return result;
        }

        /// <summary>
        /// Refreshes the query layer
        /// </summary>
        private void RefreshQueryLayer(int id, int value)
        {
            // Nothing is refreshed until FindToolbar has supplied a queue.
            if (domainQueue != null)
            {
                domainQueue.RefreshQueryLayer();
            }
        }

        /// <summary>
        /// Creates the overview layers
        /// </summary>
        private void OnOverviewLayerChanged(int id, int value)
        {
            trace.TraceEvent(TraceEventType.Information, 0,"OnOverviewLayerChanged");

            var result = new List<LayerMetadata>();
            foreach (StreamType listData in overviewStreams)
            {
                // Get list memory locations
                var pathsList = new List<RegularAndRegularity>();
                foreach (AssignerRegularity listType in listData.Regularities)
                {
                    pathsList.AddRange(overviewList.JoinSymbol(listType));
                }
                // index runs across every bank of every layer of this stream, so paths continue
                // from one bank into the next. With 30 paths, bank 1 gets paths 0–11, bank 2 gets
                // 12–23, bank 3 gets six paths plus six empty entries, and every later bank is all
                // empty.
                int index = 0;
                var list = new List<LayerMetadata>();
                
                for (int layer_i = AssignerRegularityHelper.Min(AssignerRegularity.loca);
                         layer_i <= AssignerRegularityHelper.Max(AssignerRegularity.loca);
                         layer_i++)
                {
                    // Overview layers use the stream's negative id as TileId and have ids of the
                    // form "FACT <stream> <layer>".
                    var layer = new LayerMetadata
                    {
                        TileId = listData.ID,
                        LayerNumber = layer_i,
                        LayerType = LayerType.System
                    };
                    layer.LayerId = "FACT " + listData.ID + " " + layer_i;
                    layer.Banks = new List <BankMetadata>();
                    // for each bank
                    for (int bank_i = AssignerRegularityHelper.Min(AssignerRegularity.layc);
                         bank_i <= AssignerRegularityHelper.Max(AssignerRegularity.layc);
                         bank_i++)
                    {
                        List<RegularAndRegularity> regulars;
                        // Once the paths run out, the remaining banks and layers still get 12
                        // empty entries each, so every overview layer keeps a full set of banks.
                        if (pathsList.Count == 0 || index >= pathsList.Count)
                        {
                            // just use all MemoryLocation default values.
                            regulars =
                                Enumerable.Range(1, 12).Select(
                                    i => new RegularAndRegularity(AssignerRegularity.spillVcaPath, 0)).ToList();
                        }
                        else
                        {
                            regulars = new List<RegularAndRegularity>();
                            for (int j = 0; j < 12; j++)
                            {
                                RegularAndRegularity memLoc;
                                if (index < pathsList.Count)
                                {
                                    memLoc = pathsList[index];
                                    index++;
                                }
                                else
                                {
                                    memLoc = new RegularAndRegularity(AssignerRegularity.spillVcaPath, 0);
                                }
                                // A new RegularAndRegularity is built from the provider's entry,
                                // so the bank does not share the provider's list element.
                                regulars.Add(new RegularAndRegularity(memLoc.Regularity, memLoc.Regular));
                            }
                        }
                        var bank = new BankMetadata
                        {
                            BankNumber = bank_i,
                            Regulars = regulars
                        };

                        layer.Banks.Add(bank);
                    }
                    // The layer colour and each bank's name and colour come from an
                    // OptionsResolver built over the finished layer, so they are set only after
                    // all banks are filled.
                    var resolver = new OptionsResolver(layer);
                    layer.LayerColour = FormResolver.SearchComponent(resolver, AssignerRegularityHelper.Min(AssignerRegularity.layc));
                    foreach (var bank in layer.Banks)
                    {
                        bank.BankName = FormResolver.BatchBuildTemplate(resolver, bank.BankNumber);
                        bank.BankColour = FormResolver.SearchComponent(resolver, bank.BankNumber);
                    }
                    list.Add(layer);
                }
                // A suffix (" A", " B", …) is added only when more than one layer of the stream
                // has content. A stream that fits in one layer is shown with its plain name, and
                // empty layers get an empty name.
                var multipleLayers = list.Count(layer => !layer.ExitXmlFile) > 1;
                for (int i = 0; i < list.Count; i++)
                {
                    // The suffix is taken by the layer's position, wrapping around after five. The
                    // sixth layer would reuse " A".
                    list[i].LayerName = list[i].ExitXmlFile ? "" : (listData.Name + (multipleLayers ? listData.LayerNameSuffix[i%listData.LayerNameSuffix.Length] : ""));
                }
                result.AddRange(list);
                // Paths still left after the last bank of the last layer are not shown anywhere,
                // so this is logged as an error.
                if (index < pathsList.Count)
                {
                    trace.TraceEvent(TraceEventType.Error,
                        0,
                        "Ran out of space in layers on factory tile ID={0} Name={1}", listData.ID, listData.Name);
                }
            }
            // Only System layers are replaced, so user layers in allLayers survive a rebuild of
            // the overview.
            lock (layerLock)
            {
                allLayers.RemoveAll(layer => layer.LayerType == LayerType.System);
                allLayers.AddRange(result);
            }
            UpdateLayerCommands(result);

            // After the overview changes, user layers are cleaned only while cleanUserLayers is
            // set, that is, when the project command is not KeepUserElements. All lists are then
            // refreshed and the data is marked unsaved.
            lock (userLayerLock)
            {
                if(cleanUserLayers)
                {
                    CleanUserLayers(TraceEventType.Information);
                }
                ListBookmark(true, true);
            }
        }

        /// <summary>
        /// Cleans the memory locations of all user layers and updates their commands
        /// </summary>
        /// <returns>True if some layer contained a memory location that is not displayed</returns>
        private bool CleanUserLayers(TraceEventType traceLevel = TraceEventType.Information)
        {
            List<LayerMetadata> userMetadataList;
	        lock (layerLock)
	        {
		        // The user layers are copied under layerLock and cleaned outside it; the bank
		        // entries themselves are changed in place.
		        userMetadataList = allLayers.Where(layer => layer.LayerType == LayerType.User).ToList();
	        }
            bool changed = false;
            foreach (var userMetadata in userMetadataList)
            {
                var layerChanged = CleanLayerMetadata(userMetadata, traceLevel);
                // Records whether any layer changed while still cleaning every layer, so the loop
                // never stops early.
                changed = (changed ? true : layerChanged);
            }
            UpdateLayerCommands(userMetadataList);
            return changed;
        }

        /// <summary>
        /// Goes through the layerMetadata and clears memory locations that are not displayed
        /// </summary>
        /// <param name="layerMetadata">The LayerMetadata</param>
        /// <param name="traceLevel">The level to log each cleared memory location at</param>
        private bool CleanLayerMetadata(LayerMetadata layerMetadata, TraceEventType traceLevel)
        {
            bool changed = false;
            foreach (var bankMetadata in layerMetadata.Banks)
            {
                for (int i = 0; i < bankMetadata.Regulars.Count; i++)
                {
                    if (!PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.PathDisplayed(bankMetadata.Regulars[i].Regularity, bankMetadata.Regulars[i].Regular))
                    {
                        trace.TraceEvent(traceLevel,
                                        0,
                                        "CleanLayerMetadata: layer {0}, bank {1}, path {2}, {3} {4} -> NotSet",
                                        layerMetadata.LayerId, bankMetadata.BankName, i, bankMetadata.Regulars[i].Regularity, bankMetadata.Regulars[i].Regular);
                        // A path that is not displayed is replaced with the empty spillVcaPath
                        // entry rather than removed, so each bank keeps its 12 slots.
                        bankMetadata.Regulars[i] = new RegularAndRegularity(AssignerRegularity.spillVcaPath, 0);
                        changed = true;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Publishes the commands of one layer, or of all user and overview layers
        /// </summary>
        /// <param name="layerId">The layer Id, or an empty string for all layers</param>
        internal void ClearBookmark(string layerId)
        {
	        // A null id does nothing. An empty id republishes every layer whose id starts with
	        // "USER " or "FACT ", so renaming those prefixes would drop layers from this refresh.
	        if (layerStub != null && layerId != null)
	        {
		        lock (layerCommands)
		        {
			        if (layerId == string.Empty)
			        {
				        // update all user and overview layers
				        foreach (string id in layerCommands.Keys)
				        {
					        if (id.StartsWith("USER ") || id.StartsWith("FACT "))
					        {
						        var list = layerCommands[id] as OptionsResolver;
						        if (list != null)
						        {
							        layerStub.DisconnectPartition(id, list);
						        }
					        }
				        }
			        }
			        else
			        {
				        // just update the one layer
				        CommandSettings listObj;
				        if (layerCommands.TryGetValue(layerId, out listObj))
				        {
					        var list = listObj as OptionsResolver;
					        if (list != null)
					        {
						        layerStub.DisconnectPartition(layerId, list);
					        }
				        }
			        }
		        }
	        }
        }

        /// <summary>
        /// Returns the LayerMetadata for all layers found in the given tile of the given type. 
        /// </summary>
        /// <param name="tileId">The tile Id.</param>
        /// <param name="type">The LayerType.</param>
        /// <returns>The matching layers.</returns>
        internal List<LayerMetadata> InsertBitmap(int tileId, LayerType type)
        {
            List<LayerMetadata> result;
            lock (layerLock)
            {
                result = allLayers.Where(filterData => filterData.TileId == tileId && filterData.LayerType == type).ToList();
            }
            return (result);
        }

        /// <summary>
        /// Gets the swap meta data of the given tile, creating it if needed.
        /// </summary>        
        /// <returns>The swap meta data of the tile</returns>
        internal SwapMetaData ToggleAction(int tileId)
        {
            SwapMetaData swapData;

            // Swap data is created on first use for each tile id, so this never returns null.
            if (!swapMetaData.TryGetValue(tileId, out swapData))
            {
                swapData = new SwapMetaData();
                swapMetaData.Add(tileId, swapData);
            }
            return swapData;
        }

        /// <summary>
        /// Returns the LayerMetadata for the layers shown on the given tile.
        /// </summary>
        /// <param name="tileId">The tile id.</param>
        /// <returns>A list of matching layer metadata.</returns>
        internal List<LayerMetadata> ProcessCondition(int tileId)
        {
            // Tiles other than the query tile show the query layers while a query is active.
            List<LayerMetadata> layerList;
            // While a query exists, every tile except the query tile gets its layers from
            // queryLayers. Tiles with no query layers then get an empty list, not their user
            // layers.
            if (queryLayers != null && tileId != queryTileId)
            {
                layerList = queryLayers;
            }
            else
            {
                lock (layerLock)
                {
                    layerList = allLayers.Where(filterData => filterData.LayerType == LayerType.User).ToList();
                }
            }

            // Keep only the layers of the tile.
            return layerList.Where(filterObj => filterObj.TileId == tileId).ToList();
        }

        /// <summary>
        /// Handles a colour change for each layer list.
        /// </summary>
        /// <param name="tileId">The tile id.</param>
        /// <param name="type">The type of layer.</param>
        /// <param name="index">The index of the layer.</param>
        /// <param name="colour">The colour.</param>
        internal void OpenMenuItem(int tileId, LayerType type, int index, LedColourType colour)
        {
            // Each edit is forwarded to all three layer lists, then the tile is refreshed and the
            // data marked unsaved.
            sourceList.UnregisterOutline(tileId, type, index, colour);
            destList.UnregisterOutline(tileId, type, index, colour);
            popupSourceList.UnregisterOutline(tileId, type, index, colour);
            UpdateTile(tileId);
            unsavedData = true;
        }

        /// <summary>
        /// Handles a name change for each layer list.
        /// </summary>
        /// <param name="tileId">The tile id.</param>
        /// <param name="type">The type of layer.</param>
        /// <param name="index">The index of the layer.</param>
        /// <param name="name">The new name.</param>
        internal void DisposeBuilder(int tileId, LayerType type, int index, string name)
        {
            sourceList.ClearStore(tileId, type, index, name);
            destList.ClearStore(tileId, type, index, name);
            popupSourceList.ClearStore(tileId, type, index, name);
            UpdateTile(tileId);            
            unsavedData = true;
        }

        /// <summary>
        /// Updates the path options of the tile
        /// </summary>
        /// <param name="tileId">The tile id.</param>
        private void UpdateTile(int tileId)
        {
            foreach (PathOptions options in tileOptions)
            {
                // Only the first option with this tile id is refreshed.
                if (options.DeployBuilder == tileId)
                {
                    options.DeployIcon();
                    break;
                }
            }
        }

        /// <summary>
        /// Handles a bank colour change for each layer list.
        /// </summary>
        /// <param name="tileId">The tile id.</param>
        /// <param name="type">The type of layer.</param>
        /// <param name="index">The index of the layer.</param>
        /// <param name="bankId">The bank id.</param>
        /// <param name="colour">The colour.</param>
        internal void SearchDisk(int tileId, LayerType type, int index, int bankId, LedColourType colour)
        {
            sourceList.CheckForm(tileId, type, index, bankId, colour);
            destList.CheckForm(tileId, type, index, bankId, colour);
            popupSourceList.CheckForm(tileId, type, index, bankId, colour);
            UpdateTile(tileId);
            unsavedData = true;
        }

        /// <summary>
        /// Handles a bank name change for each layer list.
        /// </summary>
        /// <param name="tileId">The tile id.</param>
        /// <param name="type">The type of layer.</param>
        /// <param name="index">The index of the layer.</param>
        /// <param name="bankId">The bank id.</param>
        /// <param name="name">The Name.</param>
        internal void TestWindow(int tileId, LayerType type, int index, int bankId, string name)
        {
            sourceList.TestDockingPane(tileId, type, index, bankId, name);
            destList.TestDockingPane(tileId, type, index, bankId, name);
            popupSourceList.TestDockingPane(tileId, type, index, bankId, name);
            UpdateTile(tileId);
            unsavedData = true;
        }
        /// <summary>
        /// Passes new memory locations from one layer list to the other.
        /// </summary>
        /// <param name="list">The list the memory locations come from.</param>
        /// <param name="bank">The bank.</param>
        /// <param name="regulars">The new memory locations.</param>
        /// <returns>True if the function succeeded.</returns>
        internal bool SaveActivator(AddinList list, int bank, List<RegularAndRegularity> regulars)
        {
            // Paths go from source to dest or back. DeployBuilder returning true aborts the
            // transfer with false before anything changes. A list other than these two changes
            // nothing but still marks the data unsaved.
            if (list == sourceList)
            {
                if (destList.DeployBuilder(list))
                    return false;
                destList.ToggleControl(bank, regulars);
            }
            else if (list == destList)
            {
                if (sourceList.DeployBuilder(list))
                    return false;
                sourceList.ToggleControl(bank, regulars);
            }

            unsavedData = true;

            return true;
        }

        /// <summary>
        /// Updates all layer commands, layer lists and tiles.
        /// </summary>
        internal void ListBookmark(bool refresh, bool changed = true)
        {
            List<LayerMetadata> layers;
            lock (layerLock)
            {
                // allLayers is copied so the layer lock is not held while commands and lists are
                // updated.
                layers = new List<LayerMetadata>(allLayers);
            }
            UpdateLayerCommands(layers);
            if (sourceList != null)
            {
                sourceList.SaveDialog(refresh);
                destList.SaveDialog(refresh);
                popupSourceList.SaveDialog(refresh);
            }
            foreach (PathOptions options in tileOptions)
            {
                options.DeployIcon();
            }
            // The flag is only set when changed is true, so calling this with false keeps
            // unsaved edits made earlier.
            if (changed)
                unsavedData = true;
        }

        /// <summary>
        /// Updates a bank of a layer.
        /// </summary>
        /// <param name="tileId">The tile id.</param>
        /// <param name="layerId">The layer id.</param>
        /// <param name="bank">The bank.</param>
        internal void FindNetwork(int tileId, string layerId, BankMetadata bank)
        {

            lock (layerCommands)
            {
                CommandSettings listObj;
                if (layerCommands.TryGetValue(layerId, out listObj))
                {
                    var list = listObj as OptionsResolver;
                    if (list != null)
                    {
                        list.CloneAddin(bank);
                    }
                    // Publishing happens even when the command is not an OptionsResolver, in which
                    // case a null list is passed.
                    if (layerStub != null)
                    {
                        layerStub.DisconnectPartition(layerId, list);
                    }
                }
            }

            var swapData = ToggleAction(tileId);
            // && binds tighter than ||. Swap data is reset when this bank is the swapped-in bank,
            // or when it is the original bank and is flagged SortPlugin.
            if (swapData.SwappedLayerId == layerId && swapData.SwappedBankIndex == bank.BankNumber
                || swapData.OriginalLayerId == layerId && swapData.OriginalBankIndex == bank.BankNumber && bank.SortPlugin)
            {
                swapData.SortPlugin();
            }

            UpdateTile(tileId);
            unsavedData = true;
        }

        /// <summary>
        /// Copies layers from one layer list to the other.
        /// </summary>
        internal bool CleanServer(AddinList list, List<LayerMetadata> layers, int tileId)
        {
            // Copying fails without refreshing when the other list refuses the layers. A list
            // other than source or dest skips the copy but still refreshes everything.
            if (list == sourceList)
            {
                if (!destList.CloneMenu(layers, tileId))
                    return false;
            }
            else if (list == destList)
            {
                if (!sourceList.CloneMenu(layers, tileId))
                    return false;
            }

            ListBookmark(true, true);
            return true;
        }

        /// <summary>
        /// Copies banks from one layer list to the other.
        /// </summary>
        /// <param name="list">The list the banks come from.</param>
        /// <param name="layerId">The target layer id.</param>
        /// <param name="banks">The banks.</param>
        /// <param name="tileId">The ID of the tile.</param>
        /// <returns>True, if copying was successful.</returns>
        internal bool PublishQueue(AddinList list,
                                   string layerId,
                                   List<BankMetadata> banks,
                                   int tileId)
        {
            if (list == sourceList)
            {
                if (!destList.SaveContext(layerId, banks, tileId))
                    return false;
            }
            else if (list == destList)
            {
                if (!sourceList.SaveContext(layerId, banks, tileId))
                    return false;
            }
            // Bank copies refresh without the refresh flag, unlike layer copies.
            ListBookmark(false, true);
            return true;
        }

        /// <summary>
        /// Calls a tile to screen
        /// </summary>
        /// <param name="tileId">The tile Id.</param>
        internal void FindTemplate(int tileId)
        {
            foreach (PathOptions options in tileOptions)
            {
                // Every tile except the called one gets PrintWindow before the id is sent to the
                // displays.
                if (options.DeployBuilder != tileId)
                {
                    options.PrintWindow();
                }
            }
            tileOnScreen.SendToDisplays(new IntValueEventArgs(tileId));
            unsavedData = true;
        }

        /// <summary>
        /// Updates or creates the command of each layer and publishes it
        /// </summary>
        /// <param name="layerMetadataList">The LayerMetadata list.</param>
        private void UpdateLayerCommands(List<LayerMetadata> layerMetadataList)
        {
            foreach (LayerMetadata tileMetadata in layerMetadataList)
            {
                var id = tileMetadata.LayerId;
                lock (layerCommands)
                {
                    CommandSettings listObj;
                    OptionsResolver list;
                    // An existing command is updated in place, so holders of the object see the
                    // change. A missing id gets a new OptionsResolver. The layer is published in
                    // both cases.
                    if (layerCommands.TryGetValue(id, out listObj))
                    {
                        list = listObj as OptionsResolver;
                        // Entries under a layer id that are not OptionsResolver are not updated,
                        // and the stub is given a null list.
                        if (list != null)
                        {
                            list.DetachView(tileMetadata);
                        }
                    }
                    else
                    {
                        // add the layer command if it doesn't exist.
                        listObj = list = new OptionsResolver(tileMetadata);
                        layerCommands.Add(id, listObj);
                    }

                    if (layerStub != null)
                    {
                        layerStub.DisconnectPartition(id, list);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the commands of the given layers.
        /// </summary>
        /// <param name="layerMetadataList">The LayerMetadata list.</param>
        private void RemoveLayerCommands(List<LayerMetadata> layerMetadataList)
        {
            foreach (LayerMetadata tileMetadata in layerMetadataList)
            {
                lock (layerCommands)
                {
                    // Removing an id that is not present is ignored by Dictionary.Remove.
                    layerCommands.Remove(tileMetadata.LayerId);
                }
            }
        }
        /// <summary>
        /// Marks the data as changed.
        /// </summary>
        internal void JoinGroup()
        {
            unsavedData = true;
        }
        /// <summary>
        /// Makes sure exactly one layer of the tile has a bank on the tile
        /// </summary>
        /// <param name="layers">The layers of one tile.</param>
        private void SelectActiveBank(List<LayerMetadata> layers)
        {
            // An empty list is left untouched; otherwise layers[0] below would throw.
            if (layers.Count == 0)
            {
                return;
            }
            // Find the first non-empty layer with a bank on the tile, clear the banks of the others
	        LayerMetadata tileMetadataWithBank = null;
            foreach (var layerMetadata in layers)
            {
                if (layerMetadata.SearchComponent)
                {
                    if (tileMetadataWithBank == null && !layerMetadata.ExitXmlFile)
                    {
                        tileMetadataWithBank = layerMetadata;
                    }
                    else
                    {
                        foreach (var bank in layerMetadata.Banks)
                            bank.BankOnTile = false;
                    }

                }
            }
            // If no non-empty layer had a bank on the tile, the first non-empty layer is picked.
            // If every layer is empty, the first layer is used, so a layer is always chosen when
            // the list is not empty.
            if (tileMetadataWithBank == null)
            {
                foreach (var headerMetadata in layers)
                {
                    if (!headerMetadata.ExitXmlFile)
                    {
                        tileMetadataWithBank = headerMetadata;
                        break;
                    }
                }
            }
            if (tileMetadataWithBank == null)
            {
                tileMetadataWithBank = layers[0];
            }
            {
                // Keep only the first suitable bank on the tile
	            bool bankFound = false;
                foreach (BankMetadata layerMetadataBank in tileMetadataWithBank.Banks)
                {
                    // Within the chosen layer, only the first on-tile bank that is not SortPlugin
                    // stays selected. Later on-tile banks, and on-tile SortPlugin banks, are
                    // cleared.
                    if (layerMetadataBank.BankOnTile)
                    {
	                    if (!bankFound && !layerMetadataBank.SortPlugin)
	                    {
		                    bankFound = true;
	                    }
	                    else
	                    {
		                    layerMetadataBank.BankOnTile = false;
	                    }
                    }
                }
                // With no selected bank left, the first non-SortPlugin bank is selected.
                if (!bankFound)
                {
                    foreach (BankMetadata layerMetadataBank in tileMetadataWithBank.Banks)
                    {
                        if (!layerMetadataBank.SortPlugin)
                        {
                            layerMetadataBank.BankOnTile = true;
                            bankFound = true;
                            break;
                        }
                    }
                }
                // force select first bank
                if(!bankFound)
                    tileMetadataWithBank.Banks[0].BankOnTile = true;
            }
        }

        /// <summary>
        /// Restores the user layers and swap data from a loaded project
        /// </summary>
        /// <param name="memento">The LayersMemento.</param>
        private void LoadAction(LayersMemento memento)
        {
            // userLayerLock keeps a load from interleaving with the cleaning done on project
            // status or overview changes.
            lock (userLayerLock)
            {
                // The old user layers are captured before the replacement, so commands of layer
                // ids that the project no longer has can be removed afterwards.
                List<LayerMetadata> previousUserLayers;
                lock (layerLock)
                {
                    previousUserLayers = allLayers.Where(layer => layer.LayerType == LayerType.User).ToList();
                }

                // Only User layers from the memento are taken, so any other layer types in it are
                // ignored.
                List<LayerMetadata> loadedUserLayers = memento.Layers.Where(layer => layer.LayerType == LayerType.User).ToList();
                trace.TraceEvent(TraceEventType.Information,
                                 0,
                                 "LoadAction() called with {0} empty user layer(s) and {1} nonempty user layer(s).",
                                 loadedUserLayers.Count(layer => layer.ExitXmlFile),
                                 loadedUserLayers.Count(layer => !layer.ExitXmlFile));

                lock (layerLock)
                {
                    allLayers.RemoveAll(layer => layer.LayerType == LayerType.User);
                    allLayers.AddRange(loadedUserLayers);
                }
                // Commands are updated or created for the loaded layers first. Only ids missing
                // from the loaded set are then removed, so loaded ids keep their command objects.
                UpdateLayerCommands(loadedUserLayers);

                // Remove the commands of user layers that are not in the project.
                foreach (LayerMetadata tileMetadata in previousUserLayers)
                {
                    if (loadedUserLayers.All(filterData => filterData.LayerId != tileMetadata.LayerId))
                    {
                        lock (layerCommands)
                        {
                            layerCommands.Remove(tileMetadata.LayerId);
                        }
                    }
                }
                sourceList.SaveDialog(true);
                destList.SaveDialog(true);
                popupSourceList.SaveDialog(true);

                // then restore the swap data.
                if (memento.SwapMetaDataDictionary != null)
                {
                    foreach (var tileidSwappedMap in memento.SwapMetaDataDictionary)
                    {
                        var swapData = ToggleAction(tileidSwappedMap.Key);
                        swapData.UncheckAction(tileidSwappedMap.Value);
                    }
                    // some tiles may have no project data, reset them.
                    var missingTileIds = swapMetaData.Keys.Except(memento.SwapMetaDataDictionary.Keys).ToList();
                    foreach (var tileid in missingTileIds)
                    {
                        swapMetaData[tileid].SortPlugin();
                    }
                }
                bool tileShown = false;
                foreach (PathOptions options in tileOptions)
                {
                    List<LayerMetadata> tileMetadataList;
                    lock (layerLock)
                    {
                        tileMetadataList = allLayers.Where(filterObj => filterObj.TileId == options.DeployBuilder && filterObj.LayerType == LayerType.User).ToList();
                    }

                    if (tileMetadataList.Count == 0)
                    {
                        trace.TraceEvent(TraceEventType.Error,
                                         0,
                                         "No user layers for tile {0} found",
                                         options.DeployBuilder);
                    }
                    else
                    {
                        SelectActiveBank(tileMetadataList);
                        options.DeployIcon();
                        // Only the first tile option matching the saved on-screen id is called to
                        // screen. A tile without user layers is skipped even if it matches.
                        if (options.DeployBuilder == memento.TileIdOnScreen && !tileShown)
                        {
                            options.DeleteToolbox();
                            tileShown = true;
                        }
                    }
                }
                // When the saved tile was not shown, the tile with defaultTileId is used. If that
                // tile is not among the options, no tile is called to screen.
                if (!tileShown)
                {
                    foreach (PathOptions options in tileOptions)
                    {
                        if (options.DeployBuilder == defaultTileId)
                        {
                            options.DeleteToolbox();
                            break;
                        }
                    }
                }
            }
        }

        #endregion

        # region IProjectItem Methods
        string IProjectItem.Name()
        {
            return "Layers";
        }

        string IProjectItem.FileName()
        {
            return "Layers";
        }

        Int32 IProjectItem.DataMajorVersion()
        {
            return 1;
        }

        Int32 IProjectItem.DataMinorVersion()
        {
            return 1;
        }

	    /// <summary>
	    /// Detects changes since the last load or save
	    /// </summary>
	    /// <returns>Whether there is unsaved data</returns>
	    bool IProjectItem.UnsavedData()
	    {
		    return unsavedData;
	    }

	    /// <summary>
	    /// Returns a byte stream representation of this object for save
	    /// </summary>
	    /// <param name="data">Returns a byte stream containing a serialization for this object.</param>
	    void IProjectItem.Save(out Byte[] data)
        {
            var memento = new LayersMemento();
            var layers = new List<LayerMetadata>();

            lock (layerLock)
            {
                // Only user layers are saved. Overview layers are rebuilt from the LineProvider
                // and query layers are temporary.
                layers.AddRange(allLayers.Where(layer => layer.LayerType == LayerType.User).ToList());
            }

	        // Now save the full list of user layers
            memento.Layers = layers;

            // save the last tile displayed
            var id = tileOnScreen.LastDisplayedValue as IntValueEventArgs;
            // -1 is saved when nothing has been called to screen yet. On load, -1 matches no tile,
            // so defaultTileId is used.
            memento.TileIdOnScreen = id != null ? id.IntValue : -1;

            // save swap information
            memento.SwapMetaDataDictionary = swapMetaData;

            IProjectItem item = this;
            // The memento records item.UnsavedData() as it is at save time; the flag itself is
            // cleared only by ClearUnsavedDataFlag.
            var itemMemento = new ProjectItemMemento(memento, item.Name(), item.FileName(), item.DataMajorVersion(), item.DataMinorVersion(), item.UnsavedData());
            data = item.SerializeData(itemMemento);

            trace.TraceEvent(TraceEventType.Information, 0, "Save {0} empty user layers, {1} non-empty user layers",
                             memento.Layers.Count(layer => layer.ExitXmlFile),
                             memento.Layers.Count(layer => !layer.ExitXmlFile));
        }

        /// <summary>
        /// Resets the unsaved data flag after the Save has been completed.
        /// </summary>
        void IProjectItem.ClearUnsavedDataFlag()
        {
            unsavedData = false;
        }

	    /// <summary>
	    /// Accepts in a data stream previously given out by the Save function and restores the class to its saved state
	    /// </summary>
	    /// <param name="data">The byte stream containing a serialization for this class</param>
	    void IProjectItem.Load(Byte[] data)
	    {
		    // Null data means the project has nothing for this item. The current layers are kept
		    // and only a warning is traced.
		    if (data == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "No project data for project item {0}", ((IProjectItem)this).Name());
                return;
            }

            var loadMementoInfo = ((IProjectItem)this).DeserializeData(data);
            if (loadMementoInfo == null || loadMementoInfo.Memento == null)
            {
                // Corrupt or mistyped project data throws instead of clearing the layers, so a bad
                // file leaves the current state as it was.
                throw new NullReferenceException("Memento is null.");
            }

            var loadMemento = loadMementoInfo.Memento as LayersMemento;
            if (loadMemento == null)
            {
                throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", loadMementoInfo.Memento.GetType(), typeof(LayersMemento)));
            }

            if(loadMemento.Layers == null)
            {
                throw new NullReferenceException("loadMemento.Layers is null.");
            }

            LoadAction(loadMemento);
        }

	    /// <summary>
	    /// Handle loading data that requires the other project items to be loaded before this item.
	    /// This item has no such dependencies.
	    /// </summary>
	    void IProjectItem.WaitForLoadCompletion()
        {
        }

	    // clear all state created in memory
	    void IProjectItem.Clear()
	    {
            trace.TraceEvent(TraceEventType.Information, 0, "Clear all user layers to empty.");

            // reset all the user layers
            InitUserLayers();

            // reset the query
            if (domainQueue != null)
            {
                domainQueue.Unquery();
            }

            // reset cached query layers.
            queryTileId = 0;
            if (queryLayers != null)
            {
                RemoveLayerCommands(queryLayers);
                queryLayers = null;
            }
        }

        /// <summary>
        /// Serializes the project item memento.
        /// </summary>
        /// <param name="memento">The memento.</param>
        /// <returns>The serialized data.</returns>
        byte[] IProjectItem.SerializeData(ProjectItemMemento memento)
        {
            var editor = new Project.Editor();

            // The same type list as in DeserializeData must be kept, so saved data can be read
            // back.
            return editor.AttachFile(memento,
                                     new List<Type>() { typeof (LayersMemento)});
        }

        /// <summary>
        /// Deserializes the project item memento after checking the data version.
        /// </summary>
        /// <param name="data">The serialized data.</param>
        /// <returns>The memento.</returns>
        ProjectItemMemento IProjectItem.DeserializeData(byte[] data)
        {
            if (!((IProjectItem)this).CheckValidDataVersion(data))
            {
                throw new InvalidDataException("Bad data version for " + ((IProjectItem)this).Name());
            }

            var editor = new Project.Editor();

            // Only LayersMemento is listed as a known type for deserialization.
            return editor.ReduceSelection(data,
                                          new List<Type>() { typeof (LayersMemento) });
        }

        /// <summary>
        /// Determines if data is valid by looking at its version number.
        /// </summary>
        /// <param name="data">The serialized data.</param>
        /// <returns>True if the data version is supported.</returns>
        bool IProjectItem.CheckValidDataVersion(byte[] data)
        {
            // The major version is read from the header before any deserialization.
            int dataVersion = ClientDataHeader.GetMajorVersion(data);

            // Any major version up to DataMajorVersion (1) is accepted; newer data is refused by
            // DeserializeData with InvalidDataException.
            return dataVersion <= ((IProjectItem)this).DataMajorVersion();
        }
        #endregion

        /// <summary>
        /// Sends the id of the tile called to screen to the displays.
        /// </summary>
        private class StoreDesigner : AssignerFunction
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="StoreDesigner"/> class.
            /// </summary>
            public StoreDesigner()
                : base("TileIdCalledToScreen", AssignerRegularity.uaLayers, 0, 0,
                       DisplayAs.Basic, null,
                       InputValidity.ValidAlways, OutputValidity.WhenInputChanges,
                       DisplayUnits.InputOnly, LedColourType.Black,
                       true)
            {
            }

            /// <summary>
            /// Input is ignored.
            /// </summary>
            /// <param name="e"></param>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Called with the ids of all layers.
        /// </summary>
        /// <param name="layerNames">The layer ids.</param>
        public delegate void ContextInfo(List<string> layerNames);
    }
}
