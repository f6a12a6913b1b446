namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Project;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
    using PRIRORA.RalneRen.PathNumberMapViewer;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using System.Diagnostics;
    using PRIRORA.UtilsLib;
    using PRIRORA.GraphicsAssignerLib;

    /// <content>
    /// Registry of all graphics line providers, and helper classes.
    /// </content>
    public class LineProviderRegistryTree : Singleton<LineProviderRegistryTree>, IProjectItem
    {
        public const int propStoreDisposed = 1;

        public const int valuesID = 2;

        /// <summary>
        /// The number of paths in a bank.
        /// </summary>
        private const int PathsPerBank = 12;

        /// <summary>
        /// The trace source to send trace messages to.
        /// </summary>
        private static readonly SeverityTraceSource LayerTrace = new SeverityTraceSource("LayerManager", true);

        /// <summary>
        /// Information for registered line factory tiles.
        /// </summary>
        private static readonly LineFactoryInfo[] LineFactories =
        {
            new LineFactoryInfo
            {
                ID = -1,
                Name = "Channels",
                Regularities = new OptionsTypeRegistryTree(AssignerRegularity.ChannelPath, AssignerRegularity.DryChannelPath).All
            },
            new LineFactoryInfo
            {
                ID = -2,
                Name = "Stems",
                Regularities = new OptionsTypeRegistryTree(AssignerRegularity.StemPath, AssignerRegularity.DryStemPath).All
            },
            new LineFactoryInfo
            {
                ID = -3,
                Name = "Auxiliaries",
                Regularities = new OptionsTypeRegistryTree(AssignerRegularity.AuxPath, AssignerRegularity.DryAuxPath).All
            },
            new LineFactoryInfo
            {
                ID = -4,
                Name = "Masters",
                Regularities = new OptionsTypeRegistryTree(AssignerRegularity.MasterPath, AssignerRegularity.DryMasterPath).All
            },
            new LineFactoryInfo
            {
                ID = -5,
                Name = "VCAs",
                Regularities = new[] {AssignerRegularity.VCAPath}
            },
            new LineFactoryInfo
            {
                ID = -6,
                Name = "Matrix Channels",
                Regularities = new[] { AssignerRegularity.MatrixChannelPath }
            },
            new LineFactoryInfo
            {
                ID = -7,
                Name = "TB/Solo Channels",
                Regularities = new[] { AssignerRegularity.AutomixPath, AssignerRegularity.SoloAudioPath }
            },
        };

        public static ContextStreamRegistryTree propStoreIDAndcancelInitialized;

        public static MethodHelperRegistryTree firstLineAndcancelInitialized;

        private static MenuHelperRegistryTree menuHelper;

        private static EmulatorStreamRegistryTree layerPositionFunction;

        private readonly Dictionary<string, DomainStreamRegistryTree> lineProviders = new Dictionary<string, DomainStreamRegistryTree>();

        private readonly List<LayerMetadata> knownLayers = new List<LayerMetadata>();

        private readonly Dictionary<int, SwapMetaData> swapMetaData = new Dictionary<int, SwapMetaData>();

        private readonly List<BookmarkEventArgsRegistryTree> tileBookmarks = new List<BookmarkEventArgsRegistryTree>();

        private readonly TileIdOnScreenFunction tileIdOnScreenFunction = new TileIdOnScreenFunction();

        private readonly List<int> labelledTiles = new List<int>();

        private readonly object displayLock = new object();

        private readonly object projectLock = new object();

        private readonly object layersLock = new object();

        private readonly LineStreamRegistryTree overviewLineProvider;

        private readonly AutoEventAssignerControl tileLayersControl;

        private readonly AutoEventAssignerControl queryPathLabelControl;

        private AutoEventAssignerControl tileInfoControl;

        private AspectDesignerRegistryTree metadataFunction;

        private DeploymentEditorRegistryTree sourceEditor;

        private DeploymentEditorRegistryTree destEditor;

        private DeploymentEditorRegistryTree popupSourceEditor;

        private volatile bool unsavedData;

        private StoreStackRegistryTree layerNameStore;

        private List<LayerMetadata> queryLayers;

        private bool autoShow;

        private bool projectLoading;

        private List<Tuple<int, string>> channelTiles;

        private DockingPaneHelperRegistryTree dockingPaneHelper;

        private string queryPathName = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="LineProviderRegistryTree"/> class.
        /// </summary>
        public LineProviderRegistryTree()
        {
            // Providers are added here without taking the lineProviders lock. That works only
            // because no other thread can reach the instance until the constructor returns.
            this.lineProviders.Add("Strips", new AspectTokenRegistryTree(AssignerRegularity.Strip));

            // The "Empty" provider is a single bank of PathsPerBank empty paths, giving blank
            // tiles something to show.
            var emptyProvider = new BuilderLoaderRegistryTree();
            for (int i = 0; i < PathsPerBank; i++)
            {
                emptyProvider.DisposeDatabase(RegularAndRegularity.Empty);
            }

            this.lineProviders.Add("Empty", emptyProvider);

            // Each block below registers providers only for the features enabled in Flags, so a
            // lookup by these names can return null when a feature is off.
            if ((Flags & DeviceSerializerRegistryTree.urlList) != 0)
            {
                this.AddFormattedLineProvider(AssignerRegularity.AuxPath);
                this.AddFormattedLineProvider(AssignerRegularity.StemPath);
                this.AddFormattedLineProvider(AssignerRegularity.MasterPath);

                if (Options.Options.HasDryPaths)
                {
                    this.AddFormattedLineProvider(AssignerRegularity.DryAuxPath);
                    this.AddFormattedLineProvider(AssignerRegularity.DryStemPath);
                    this.AddFormattedLineProvider(AssignerRegularity.DryMasterPath);
                }

                if (Options.Options.HasTrackBusPaths)
                {
                    this.AddFormattedLineProvider(AssignerRegularity.TrackBusPath);
                }

                if (Options.Options.HasMixMinusPaths)
                {
                    this.AddFormattedLineProvider(AssignerRegularity.MixMinusPath);
                }

                this.AddFormattedLineProvider(AssignerRegularity.VCAPath);
                // The key is built by hand with the same "Formatted" prefix that
                // NavigateWindowAndTestStream uses, but it is backed by a different provider type
                // from the other formatted entries.
                this.lineProviders.Add("FormattedPerMuteGroup", new AspectTokenRegistryTree(AssignerRegularity.MuteGroup));
            }

            if ((Flags & DeviceSerializerRegistryTree.categoryID) != 0)
            {
                this.tileLayersControl = new AutoEventAssignerControl("TileLayersCtrl", AssignerRegularity.Internal, 0, 0);
                this.tileLayersControl.PrepareChanged += this.OnPrepareChanged;
                this.tileLayersControl.DisplayChanged += this.OnTileLayerChanged;
                Assigner.TheAssigner.AssignByName(this.tileLayersControl, "LayerPush", AssignerRegularity.Layer, 0, 0, AssignerFunctionLocation.LayerManager);
            }

            if ((Flags & DeviceSerializerRegistryTree.cancelInitialized) != 0)
            {
                // overviewLineProvider stays null when the cancelInitialized flag is clear.
                // OnOverviewLayerChanged dereferences it, but it is only subscribed inside this
                // block.
                this.overviewLineProvider = new LineStreamRegistryTree(true);

                if ((Flags & DeviceSerializerRegistryTree.childUrl) != 0)
                {
                    var projectStatusListener = new AutoEventAssignerControl("LayerManagerProjectSaveStatusListener", AssignerRegularity.Internal, 0, 0);
                    projectStatusListener.DisplayChanged += this.OnProjectStatusChanged;
                    Assigner.TheAssigner.AssignByName(projectStatusListener, "Project Server Status", AssignerRegularity.Project, 0, 0, AssignerFunctionLocation.LayerManagerOutline);

                    // OnOverviewLayerChanged is subscribed before RefreshDockingPane, so the
                    // factory layers are rebuilt before the pane refresh that follows each
                    // overview change.
                    this.overviewLineProvider.categoryEnabled += this.OnOverviewLayerChanged;
                    this.overviewLineProvider.categoryEnabled += this.RefreshDockingPane;

                    // When the overview data is already available, the factory layers are built
                    // straight away instead of waiting for the first change event. The arguments
                    // are ignored.
                    if (this.overviewLineProvider.CloneServer)
                    {
                        this.OnOverviewLayerChanged(0, -1);
                    }
                }

                this.lineProviders.Add("Overview", this.overviewLineProvider);
            }

            if ((Flags & DeviceSerializerRegistryTree.parentVersion) != 0)
            {
                this.lineProviders.Add("OverviewNoPadding", new LineStreamRegistryTree(false));
            }

            if ((Flags & DeviceSerializerRegistryTree.queryCache) != 0)
            {
                this.lineProviders.Add("Input", new DatabaseConverterRegistryTree(true));
            }

            if ((Flags & DeviceSerializerRegistryTree.containerCollection) != 0)
            {
                this.lineProviders.Add("Output", new ToolbarSerializerRegistryTree(true));
            }

            if ((Flags & DeviceSerializerRegistryTree.keywordsCount) != 0)
            {
                // One provider is added per matrix, from the minimum to the maximum matrix regular
                // inclusive, under keys such as "Matrix" followed by the number.
                for (int matrix = AssignerRegularityHelper.Min(AssignerRegularity.MatrixPath); matrix <= AssignerRegularityHelper.Max(AssignerRegularity.MatrixPath); matrix++)
                {
                    this.lineProviders.Add("Matrix" + matrix, new PaneDesignerRegistryTree(matrix));
                }
            }

            this.queryPathLabelControl = new AutoEventAssignerControl("QueryPathLabel", AssignerRegularity.Console, 0, 0);
            this.queryPathLabelControl.DisplayChanged += this.OnQueryPathLabelChanged;

            // These two functions are static, so only the first instance creates them and later
            // instances share them.
            if (layerPositionFunction == null)
            {
                layerPositionFunction = new EmulatorStreamRegistryTree(1);
            }

            if (menuHelper == null)
            {
                menuHelper = new MenuHelperRegistryTree(1, this);
            }
        }

        public static event Action sessionEnabledAndcancelInitialized;

        public static DeviceSerializerRegistryTree Flags { get; set; }

        /// <summary>
        /// Gets the tile ID of the last queried tile. Used by the LayerManager for comparison.
        /// </summary>
        public int QueriedTileId { get; private set; }

        internal void OpenFormAndTestStream()
        {
            sessionEnabledAndcancelInitialized?.Invoke();
        }

        public List<Tuple<int, string>> PublishDeviceAndTestStream()
        {
            if (this.channelTiles != null)
            {
                // Returns fresh tuples in a new list, so callers cannot change the stored tile
                // list. The list is empty until InitTileInformation has run.
                return this.channelTiles.Select(e => new Tuple<int, string>(e.Item1, e.Item2)).ToList();
            }

            return new List<Tuple<int, string>>();
        }

        /// <summary>
        /// Helper for finding all channels
        /// </summary>
        /// <returns>The IDs and names of the line factory tiles.</returns>
        public List<Tuple<int, string>> CopyDriveAndTestStream()
        {
            return LineFactories.Select(e => new Tuple<int, string>(e.ID, e.Name)).ToList();
        }

        /// <summary>
        /// Helper for determining the best tile ID to set the layer manager to from a given tile.
        /// </summary>
        /// <returns>The best tile ID.</returns>
        internal int CopyXmlFileAndTestStream()
        {
            var allTiles = ConsoleHardwareConfigStore.GetTileConfigs();
            var allButtons = allTiles.Where(s => s.TileType.IsChannelTileType());

            TileConfig bestTile = null;
            // The search starts one past the highest regular, so any channel tile beats it. When
            // several tiles share the lowest regular, the first one found wins. With no channel
            // tiles the result is 0.
            var lessImportantLevelExclusive = AssignerRegularityHelper.Max(AssignerRegularity.VeryVeryImportant) + 1;

            foreach (var button in allButtons)
            {
                if (button.Regular < lessImportantLevelExclusive)
                {
                    lessImportantLevelExclusive = button.Regular;
                    bestTile = button;
                }
            }

            return bestTile?.Id ?? 0;
        }

        /// <summary>
        /// Helper for determining the best tile ID to set the layer manager during assign tile mode entry.
        /// </summary>
        /// <returns>The best tile ID.</returns>
        internal int CopyAssemblyAndTestStream()
        {
            // This is the ID of the "Channels" factory tile, -1, because it sits first in
            // LineFactories.
            return LineFactories[0].ID;
        }

        /// <summary>
        /// Sets the docking pane helper that is refreshed when layers change.
        /// </summary>
        /// <param name="helper">The docking pane helper.</param>
        public void CloseAddinAndTestStream(DockingPaneHelperRegistryTree helper)
        {
            this.dockingPaneHelper = helper;
        }

        /// <summary>
        /// Registers for tile information and creates the bookmarks for all channel tiles.
        /// </summary>
        private void InitTileInformation()
        {
            this.tileInfoControl = new AutoEventAssignerControl("TileInfo_HelperCtrl", AssignerRegularity.Internal, 0, 0);
            this.tileInfoControl.DisplayChanged += this.OnTileListChanged;
            Assigner.TheAssigner.AssignByName(this.tileInfoControl, "Tile Information", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.TileInformation);

            // channelTiles is rebuilt from the hardware config. Bookmarks are added as well only
            // when the userDataID flag is set, and a second call would add duplicate bookmarks.
            this.channelTiles = new List<Tuple<int, string>>();

            var allTiles = ConsoleHardwareConfigStore.GetTileConfigs();
            var allButtons = allTiles.Where(s => s.TileType.IsChannelTileType());

            foreach (var button in allButtons)
            {
                this.channelTiles.Add(new Tuple<int, string>(button.Id, button.Name));

                if ((Flags & DeviceSerializerRegistryTree.userDataID) != 0)
                {
                    this.tileBookmarks.Add(new BookmarkEventArgsRegistryTree(this, button.Id));
                }
            }
        }

        /// <summary>
        /// Keeps the name of the queried path for naming the query layers.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">The event args containing the path name.</param>
        private void OnQueryPathLabelChanged(object sender, ValueEventArgs e)
        {
            var nameArgs = e as NameDisplayValueEventArgs;
            // Any other args type gives the fixed name "Unknown". The name feeds into query layer
            // names as "Q<layer> <name>".
            this.queryPathName = nameArgs == null ? "Unknown" : nameArgs.LongName;
        }

        /// <summary>
        /// Initialise the display on the specified tile.
        /// </summary>
        /// <param name="tileId">The tile ID.</param>
        /// <param name="autoShow">True if this tile is being set for channels/aux outlines.</param>
        public void BatchBuildIconAndTestStream(int tileId, bool autoShow)
        {
            lock (this.displayLock)
            {
                this.autoShow = autoShow;
                this.QueriedTileId = tileId;

                // Every bookmark's LEDs are re-evaluated because autoShow and QueriedTileId have
                // just changed.
                foreach (var displayInfo in this.tileBookmarks)
                {
                    this.UpdateLeds(displayInfo);
                }
            }
        }

        /// <summary>
        /// Sets the regularity and, also, optionally updates the layout visualization.
        /// </summary>
        /// <param name="regularity">The regularity to focus the layout on.</param>
        /// <param name="regular">The bank of layers to focus on.</param>
        /// <param name="buttonId">The deck that the button is on.</param>
        /// <param name="binding">The binding of the layout control.</param>
        public void ReplacePartitionAndTestStream(AssignerRegularity regularity, int regular, int buttonId, MemoryDictionaryRegistryTree binding)
        {
            lock (this.displayLock)
            {
                // A non-null binding means a new query: query layers are built for every labelled
                // tile except the one clicked. A null binding removes any existing query layers
                // instead.
                bool shouldClean = binding != null;

                if (shouldClean)
                {
                    List<int> tileIds;

                    // Create a copy of label tiles that we've seen.
                    // Don't include the tile we have clicked on so that the layout visualisation updates correctly.
                    lock (this.labelledTiles)
                    {
                        // The list is copied under its own lock so OnTileListChanged can replace
                        // it while the query is being built.
                        tileIds = new List<int>(this.labelledTiles);
                    }

                    // The clicked tile is left out, so it keeps showing its own user layers.
                    // FormatResourceAndTestStream uses QueriedTileId to make the same split.
                    tileIds.Remove(buttonId);

                    Assigner.TheAssigner.AssignByName(this.queryPathLabelControl, "PathLabel", regularity, regular, 0, AssignerFunctionLocation.LayerManagerOutline);

                    var layersMetadata = this.BuildQueryLayers(binding, tileIds);

                    this.UpdateLineProviders(layersMetadata);
                    // queryLayers is stored only after its providers are registered, so readers
                    // never see layers whose providers are missing.
                    this.queryLayers = layersMetadata;
                }
                else if (this.queryLayers != null)
                {
                    // The old query providers are removed so their "QUERY ..." IDs no longer
                    // resolve.
                    this.RemoveLineProviders(this.queryLayers);
                    this.queryLayers = null;
                }

                foreach (var displayInfo in this.tileBookmarks)
                {
                    displayInfo.TestMethod(true);

                    // Clean up the layout.
                    displayInfo.keywordsPosition.SortForm(!shouldClean);
                }
            }
        }

        /// <summary>
        /// Handle a tile list change event to keep track of normal tiles that we have labelled
        /// using the correct regularity.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">The event args containing the tile list.</param>
        private void OnTileListChanged(object sender, ValueEventArgs e)
        {
            if (e is TileListValueEventArgs tileListValueEventArgs)
            {
                var tilesOnDisplay = new List<int>();
                var allButtons = ConsoleHardwareConfigStore.OrderTileConfigs(ConsoleHardwareConfigStore.GetTileConfigs());
                // The outer loop runs in hardware tile order, so tilesOnDisplay comes out in that
                // order whatever order the event used. Only channel tiles reported in the event
                // are kept.
                for (int i = 0; i < allButtons.Length; i++)
                {
                    foreach (var tileValueEventArgs in tileListValueEventArgs.TileList)
                    {
                        if (tileValueEventArgs is ChanTileValueEventArgs && tileValueEventArgs.TileId == allButtons[i].Id)
                        {
                            tilesOnDisplay.Add(allButtons[i].Id);
                            break;
                        }
                    }
                }

                // The list is replaced as a whole under its lock, so ReplacePartitionAndTestStream
                // never copies a half-built list.
                lock (this.labelledTiles)
                {
                    this.labelledTiles.Clear();
                    this.labelledTiles.AddRange(tilesOnDisplay);
                }
            }
        }

        /// <summary>
        /// Event handler for a tile's layer changing.
        /// </summary>
        /// <param name="sender">The event tile.</param>
        /// <param name="e">The event args of the event.</param>
        private void OnTileLayerChanged(object sender, ValueEventArgs e)
        {
            if (!(e is TileLayerEventArgs tileLayerEventArgs))
            {
                return;
            }

            lock (this.lineProviders)
            {
                // A known layer ID updates the existing provider only when it is a
                // BuilderLoaderRegistryTree. Other provider kinds under that ID are left
                // unchanged.
                if (this.lineProviders.TryGetValue(tileLayerEventArgs.LayerId, out var displayInfo))
                {
                    if (displayInfo is BuilderLoaderRegistryTree displayInfoForNormalLayer)
                    {
                        displayInfoForNormalLayer.UnregisterDomain(tileLayerEventArgs.Regulars);
                    }
                }
                else
                {
                    // An unknown ID creates a new provider, and listeners get a snapshot of every
                    // key. The snapshot is taken while the lock is still held, so it is
                    // consistent.
                    this.lineProviders[tileLayerEventArgs.LayerId] = new BuilderLoaderRegistryTree(tileLayerEventArgs.Regulars);

                    // The event is copied into a local so a concurrent unsubscribe cannot null it
                    // between the check and the call.
                    var handler = propStoreIDAndcancelInitialized;
                    if (handler != null)
                    {
                        var records = this.lineProviders.Keys.ToList();
                        handler(records);
                    }
                }
            }

            // This is raised outside the lock, and for every layer change, whether the layer is
            // new or not.
            firstLineAndcancelInitialized?.Invoke(tileLayerEventArgs.LayerId);
        }

        /// <summary>
        /// Clears the tile layers control when it is being prepared.
        /// </summary>
        /// <param name="sender">Unused.</param>
        /// <param name="e">Unused.</param>
        private void OnPrepareChanged(object sender, PrepareEventArgs e)
        {
            this.tileLayersControl.Send(new TextValueEventArgs(string.Empty));
        }

        /// <summary>
        /// Save or Load status changed.
        /// </summary>
        /// <param name="sender">Unused.</param>
        /// <param name="e">ProjectStatusEventArgs .</param>
        private void OnProjectStatusChanged(object sender, ValueEventArgs e)
        {
            if (!(e is ProjectStatusEventArgs projectStatusEventArgs))
            {
                return;
            }

            // Any command other than Save counts as a load.
            bool cleanUserLayers = projectStatusEventArgs.Command != CurrentCommand.Save;

            // If this is a load other than during start-up, clear all user layers first.
            if (cleanUserLayers && !this.projectLoading)
            {
                lock (this.projectLock)
                {
                    var isModified = this.CleanUserLayers(TraceEventType.Error);
                    this.CloneMenuAndTestStream(true, isModified);
                }
            }

            // This is set after the check above, so the check sees the previous status. A Save
            // clears the flag.
            this.projectLoading = cleanUserLayers;

            LayerTrace.TraceEvent(
                TraceEventType.Information,
                0,
                "ProjectSaveStatusChanged: SaveOrLoadInProgress={0}, CommandType={1}, cleanUserLayers={2}.",
                projectStatusEventArgs.SaveOrLoadInProgress,
                projectStatusEventArgs.Command,
                this.projectLoading);
        }

        public void ReplaceCommandAndTestStream()
        {
        }

        /// <summary>
        /// Initialise the line providers.
        /// </summary>
        public void JoinImageAndTestStream()
        {
            if ((Flags & DeviceSerializerRegistryTree.childUrl) != 0)
            {
                // These editors are created only when the childUrl flag is set. The edit and paste
                // methods dereference them without null checks, so they require that flag.
                this.InitTileInformation();

                this.sourceEditor = new DeploymentEditorRegistryTree("Source.", LayerType.Factory, this);
                this.destEditor = new DeploymentEditorRegistryTree("Dest.", LayerType.Normal, this);

                this.popupSourceEditor = new DeploymentEditorRegistryTree("PopupSource.", LayerType.Factory, this);
                this.layerNameStore = new StoreStackRegistryTree(this);

                if (Singleton<NodeRegistryTree>.Instance.Client != null)
                {
                    Singleton<NodeRegistryTree>.Instance.Client.AddProjectItem(this, MementoSerializationScheme.Binary);
                    // The extra serializer is given the LayersMemento type so it can read and
                    // write the Layers item.
                    Singleton<NodeRegistryTree>.Instance.Client.AddDataContractLz4Serialization(this, new List<Type> { typeof(LayersMemento) });
                }

                // All bits of categoryEnabled must be set, not just any of them. When they are
                // not, metadataFunction stays null and ChangeMenuAndTestStream does nothing.
                if ((Flags & DeviceSerializerRegistryTree.categoryEnabled) == DeviceSerializerRegistryTree.categoryEnabled)
                {
                    this.metadataFunction = new AspectDesignerRegistryTree("LayerManager.Metadata", AssignerRegularity.Project, 0, 0);
                }

                this.InitUserLayers();
            }
        }

        /// <summary>
        /// Sends the current layer metadata to the metadata function, if there is one.
        /// </summary>
        internal void ChangeMenuAndTestStream()
        {
            // This is also called while layersLock is already held (for example from
            // InitUserLayers and LoadLayers). Monitor locks are re-entrant, so it does not
            // deadlock.
            lock (this.layersLock)
            {
                if (this.metadataFunction != null)
                {
                    this.metadataFunction.BuildPartitionAndTestStream(this.knownLayers);
                }
            }
        }

        /// <summary>
        /// Initialise the user layer information to blank.
        /// </summary>
        private void InitUserLayers()
        {
            LayerTrace.TraceEvent(TraceEventType.Information, 0, "InitUserLayers");

            var layersMetadata = new List<LayerMetadata>();

            // Get all tiles we know about at present and work out how many regularities we have.
            var allTiles = ConsoleHardwareConfigStore.GetTileConfigs();
            var allButtons = allTiles.Where(s => s.TileType.IsChannelTileType());
            var allButtonsOrdered = ConsoleHardwareConfigStore.OrderTileConfigs(allButtons);

            foreach (var button in allButtonsOrdered)
            {
                foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.UserLayer))
                {
                    var layerMetadata = new LayerMetadata()
                    {
                        TileId = button.Id,
                        LayerRegular = regular,
                        LayerType = LayerType.Normal,
                        LayerColour = LedColourType.off,
                        LayerId = "USER " + button.Id + " " + regular,
                        LayerName = "User " + regular,
                        Banks = new List<BankMetadata>()
                    };

                    foreach (var bank in AssignerRegularityHelper.AllRegulars(AssignerRegularity.UserBank))
                    {
                        var bankMetadata = new BankMetadata()
                        {
                            BankColour = LedColourType.off,
                            BankName = string.Empty,
                            BankRegular = bank,
                            Regulars = new List<RegularAndRegularity>()
                        };

                        for (int i = 0; i < PathsPerBank; ++i)
                        {
                            bankMetadata.Regulars.Add(RegularAndRegularity.Empty);
                        }

                        layerMetadata.Banks.Add(bankMetadata);
                    }

                    layersMetadata.Add(layerMetadata);
                }
            }

            lock (this.layersLock)
            {
                // Only Normal layers are replaced. Factory and query layers in knownLayers are
                // kept.
                this.knownLayers.RemoveAll(e => e.LayerType == LayerType.Normal);
                this.knownLayers.AddRange(layersMetadata);
                this.ChangeMenuAndTestStream();
            }

            // This runs outside layersLock, because UpdateLineProviders takes the lineProviders
            // lock for each layer.
            this.UpdateLineProviders(layersMetadata);
        }

        /// <summary>
        /// Helper to find a line provider by its name.
        /// </summary>
        /// <param name="name">The name to search for.</param>
        /// <returns>The line provider, or null if not found.</returns>
        public DomainStreamRegistryTree DisconnectTeltanexAndTestStream(string name)
        {
            // Returns null both for an unknown name and for a name whose feature flag was off in
            // the constructor.
            lock (this.lineProviders)
            {
                if (this.lineProviders.TryGetValue(name, out DomainStreamRegistryTree userData))
                {
                    return userData;
                }
            }

            return null;
        }

        internal void ExtractAndTestStream(string name, DomainStreamRegistryTree lineProvider)
        {
            lock (this.lineProviders)
            {
                // This overwrites any provider already registered under the name.
                this.lineProviders[name] = lineProvider;
            }
        }

        public DomainStreamRegistryTree NavigateWindowAndTestStream(AssignerRegularity regularity)
        {
            return this.DisconnectTeltanexAndTestStream("Formatted" + regularity);
        }

        /// <summary>
        /// Initialise a formatted line provider for the specified regularity.
        /// </summary>
        /// <param name="regularity">The regularity to initialise a specialist line provider for.</param>
        private void AddFormattedLineProvider(AssignerRegularity regularity)
        {
            this.lineProviders.Add("Formatted" + regularity, new StoreEventArgsRegistryTree(regularity));
        }

        /// <summary>
        /// Helper to convert assignment regularities, paths and banks to a build line provider.
        /// </summary>
        /// <param name="regularPathAndBank">A dictionary of levels to paths on the outline.</param>
        /// <returns>A build line provider with those paths and banks on it.</returns>
        private BuilderLoaderRegistryTree BuildLineProvider(SortedList<int, RegularAndRegularity> regularPathAndBank)
        {
            var toReturn = new BuilderLoaderRegistryTree();

            // An empty button.
            if (regularPathAndBank.Count == 0)
            {
                return toReturn;
            }

            // If this is an ordinary button with a set of paths (used on Bar Panels that have hardware buttons
            // with paths assigned to them).
            if (regularPathAndBank.Count <= PathsPerBank)
            {
                toReturn.DisposeDatabase(regularPathAndBank.Values);
                toReturn.RebuildToolbar(PathsPerBank);
            }
            else
            {
                // Otherwise this is an aux outline with an unknown set of paths.
                var type = AssignerRegularity.NotSet;

                // List of non-empty paths.
                foreach (var path in regularPathAndBank.Values)
                {
                    if (type == AssignerRegularity.NotSet)
                    {
                        type = path.Regularity;
                    }
                    else if (type != path.Regularity)
                    {
                        toReturn.RebuildToolbar(PathsPerBank);
                        type = path.Regularity;
                    }

                    toReturn.DisposeDatabase(path);
                }

                toReturn.RebuildToolbar(PathsPerBank);
            }

            return toReturn;
        }

        /// <summary>
        /// Helper to build the query layers from the path name, number of decks and assignment regularities available.
        /// </summary>
        /// <param name="regularAndCachedPath">The assignment levels and paths from the server.</param>
        /// <param name="tileIds">A sorted list of the other regular tiles we are using.</param>
        /// <returns>A list of layer metadata for the query layers.</returns>
        private List<LayerMetadata> BuildQueryLayers(MemoryDictionaryRegistryTree regularAndCachedPath, IReadOnlyList<int> tileIds)
        {
            var layers = new List<LayerMetadata>();

            var inputBuildSequence = this.BuildLineProvider(regularAndCachedPath.UnregisterEditor);
            var outputBuildSequence = this.BuildLineProvider(regularAndCachedPath.InsertPane);

            // Build sequences are numbered from 1. The first numberOfInputTiles of them come from
            // the input provider, and the rest are numbered on from the output provider.
            var numberOfInputTiles = AddinDictionaryRegistryTree.SplitStore(inputBuildSequence);

            // For each other tile supplied.
            for (int tileIndex = 0; tileIndex < tileIds.Count; tileIndex++)
            {
                // Register layers for that tile.
                var tileId = tileIds[tileIndex];
                // Sequence numbers are spread across tiles, bank by bank. With 3 tiles, tile 0
                // takes sequences 1, 4, 7..., tile 1 takes 2, 5, 8..., and tile 2 takes 3, 6,
                // 9.... The index goes up by tileIds.Count for each bank, and it keeps counting
                // across layers, because it is not reset per layer.
                var bankTileIndex = tileIndex + 1;

                // For each layer.
                foreach (var layerRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.UserLayer))
                {
                    var layerMetadata = new LayerMetadata
                    {
                        TileId = tileId,
                        LayerId = $"QUERY {tileId} {layerRegular}",
                        LayerName = $"Q{layerRegular} {this.queryPathName}",
                        LayerRegular = layerRegular,
                        LayerColour = LedColourType.off,
                        LayerType = LayerType.Query,
                        Banks = new List<BankMetadata>()
                    };

                    // For each bank
                    foreach (var bankRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.UserBank))
                    {
                        // With numberOfInputTiles = 4, sequence 4 is input sequence 4, and
                        // sequence 7 is output sequence 7 - 4 = 3.
                        var isBankTileInput = bankTileIndex <= numberOfInputTiles;
                        var buildSequence = isBankTileInput ? inputBuildSequence : outputBuildSequence;
                        var buildSequenceId = isBankTileInput ? bankTileIndex : bankTileIndex - numberOfInputTiles;

                        var name = AddinDictionaryRegistryTree.UnregisterEditor(buildSequence, buildSequenceId);
                        if (!string.IsNullOrEmpty(name))
                        {
                            name += isBankTileInput ? " input" : " output";
                        }

                        var paths = AddinDictionaryRegistryTree.DetachBookmark(buildSequence, buildSequenceId);

                        // The linemap may not have any banks in it for this bank regularity.
                        if (paths == null)
                        {
                            name = string.Empty;
                            paths = new List<RegularAndRegularity>();
                            for (int i = 0; i < PathsPerBank; ++i)
                            {
                                paths.Add(RegularAndRegularity.Empty);
                            }
                        }

                        var bank = new BankMetadata
                        {
                            BankName = name,
                            BankRegular = bankRegular,
                            BankColour = AddinDictionaryRegistryTree.NavigateSolution(buildSequence, buildSequenceId),
                            BankOnTile = (layerRegular == AssignerRegularityHelper.Min(AssignerRegularity.UserLayer)) && (bankRegular == AssignerRegularityHelper.Min(AssignerRegularity.UserBank)),
                            Regulars = paths
                        };

                        // The lowest bank is never left unnamed. An empty name there becomes
                        // "Empty".
                        if (bank.BankRegular == AssignerRegularityHelper.Min(AssignerRegularity.UserBank) && (string.IsNullOrEmpty(bank.BankName)))
                        {
                            bank.BankName = "Empty";
                        }

                        // The index moves on for every bank, even when the sequence for that bank
                        // had no paths.
                        bankTileIndex += tileIds.Count;
                        layerMetadata.Banks.Add(bank);
                    }

                    layers.Add(layerMetadata);
                }
            }

            return layers;
        }

        /// <summary>
        /// Called when the overview layer has changed, to refresh the docking pane.
        /// </summary>
        /// <param name="regular">Not used.</param>
        /// <param name="bank">Not used.</param>
        private void RefreshDockingPane(int regular, int bank)
        {
            this.dockingPaneHelper?.AttachDatabase();
        }

        /// <summary>
        /// Helper method to rebuild the factory layers on overview layer change.
        /// </summary>
        /// <param name="regular">The regularity of the layer.</param>
        /// <param name="bank">The bank of the layer.</param>
        private void OnOverviewLayerChanged(int regular, int bank)
        {
            LayerTrace.TraceEvent(TraceEventType.Information, 0, "OnOverviewLayerChanged");

            var layersMetadata = new List<LayerMetadata>();

            // Factory tiles.
            foreach (var tileRegularity in LineFactories)
            {
                // Find the paths from the line provider, in the assigners' levels.
                var aspects = new List<RegularAndRegularity>();
                // The paths of every regularity for this factory tile are joined into one list,
                // main paths first and then dry paths, following the order of Regularities.
                foreach (var regularity in tileRegularity.Regularities)
                {
                    aspects.AddRange(this.overviewLineProvider.ExtractQueue(regularity));
                }

                // pathIndex is shared by all layers and banks of this factory tile, so the paths
                // flow on in order. With 30 paths and 12 slots per bank, bank 1 gets paths 0-11,
                // bank 2 gets 12-23, bank 3 gets 24-29 plus 6 empty slots, and every later bank is
                // all empty.
                int pathIndex = 0;

                var channelLayers = new List<LayerMetadata>();

                // For each layer.
                foreach (var layerRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.UserLayer))
                {
                    var layerMetadata = new LayerMetadata
                    {
                        TileId = tileRegularity.ID,
                        LayerRegular = layerRegular,
                        LayerType = LayerType.Factory,
                        LayerId = $"FACT {tileRegularity.ID} {layerRegular}",
                        Banks = new List<BankMetadata>()
                    };

                    // For each bank
                    foreach (var bankRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.UserBank))
                    {
                        List<RegularAndRegularity> paths;

                        // Special case: If we don't have 12 paths or enough regularities, this may be an aux wing with no regularities...
                        if (aspects.Count == 0 || pathIndex >= aspects.Count)
                        {
                            paths = Enumerable.Range(1, PathsPerBank).Select(_ => RegularAndRegularity.Empty).ToList();
                        }
                        else
                        {
                            paths = new List<RegularAndRegularity>();

                            for (int i = 0; i < PathsPerBank; ++i)
                            {
                                RegularAndRegularity path;
                                if (pathIndex < aspects.Count)
                                {
                                    path = aspects[pathIndex];
                                    ++pathIndex;
                                }
                                else
                                {
                                    path = RegularAndRegularity.Empty;
                                }

                                // A new RegularAndRegularity is made for each slot, so later edits
                                // to a bank do not reach the aspects list.
                                paths.Add(new RegularAndRegularity(path.Regularity, path.Regular));
                            }
                        }

                        var bankMetadata = new BankMetadata
                        {
                            BankRegular = bankRegular,
                            Regulars = paths
                        };

                        layerMetadata.Banks.Add(bankMetadata);
                    }

                    // Add the layer and its banks.
                    var displayInfo = new BuilderLoaderRegistryTree(layerMetadata);
                    layerMetadata.LayerColour = AddinDictionaryRegistryTree.NavigateSolution(displayInfo, AssignerRegularityHelper.Min(AssignerRegularity.UserBank));

                    foreach (var bankMetadata in layerMetadata.Banks)
                    {
                        bankMetadata.BankName = AddinDictionaryRegistryTree.UnregisterEditor(displayInfo, bankMetadata.BankRegular);
                        bankMetadata.BankColour = AddinDictionaryRegistryTree.NavigateSolution(displayInfo, bankMetadata.BankRegular);
                    }

                    channelLayers.Add(layerMetadata);
                }

                // Letter suffixes are added only when more than one layer has paths. The letter
                // comes from the layer's position, 'A' + i, so if a middle layer is empty the
                // letters skip, for example "Channels A" then "Channels C". Empty layers get an
                // empty name.
                var countLayers = channelLayers.Count(e => !e.IsEmpty);
                var suffixName = countLayers > 1;
                for (int i = 0; i < channelLayers.Count; i++)
                {
                    channelLayers[i].LayerName = channelLayers[i].IsEmpty ? "" : tileRegularity.Name + (suffixName ? $" {(char)(65 + i)}" : "");
                }

                layersMetadata.AddRange(channelLayers);

                // Paths are left over once every layer and bank of the tile is full. They are not
                // shown, so this is logged as an error.
                if (pathIndex < aspects.Count)
                {
                    LayerTrace.TraceEvent(TraceEventType.Error, 0, "Ran out of space in layers on factory tile ID={0} Name={1}", tileRegularity.ID, tileRegularity.Name);
                }
            }

            lock (this.layersLock)
            {
                // Only Factory layers are replaced. User and query layers are kept.
                this.knownLayers.RemoveAll(e => e.LayerType == LayerType.Factory);
                this.knownLayers.AddRange(layersMetadata);
                this.ChangeMenuAndTestStream();
            }

            // Tell the LayerManager to redraw itself based on the new factory layer data.
            this.UpdateLineProviders(layersMetadata);

            // The project lock keeps this clean-and-refresh from running alongside a load in
            // LoadLayers or the clean in OnProjectStatusChanged.
            lock (this.projectLock)
            {
                // If we were loading a project, ensure all layers are in sync.
                if (this.projectLoading == true)
                {
                    this.CleanUserLayers();
                }

                // This always marks the data as unsaved, even when no user layer changed.
                this.CloneMenuAndTestStream(true, true);
            }
        }

        /// <summary>
        /// Ensures all user layers are filled with valid data.
        /// </summary>
        /// <param name="traceLevel">The trace level of the messages about cleaned paths.</param>
        /// <returns>True if any layer was modified.</returns>
        private bool CleanUserLayers(TraceEventType traceLevel = TraceEventType.Information)
        {
            bool isModified = false;

            List<LayerMetadata> layers;
            lock (this.layersLock)
            {
                // The layers are snapshotted under the lock and then changed outside it. The
                // LayerMetadata objects are the same ones held in knownLayers, so the changes
                // reach the stored layers.
                layers = this.knownLayers.Where(e => e.LayerType == LayerType.Normal).ToList();
            }

            foreach (var layer in layers)
            {
                var cleanedWarnings = this.CleanLayerMetadata(layer, traceLevel);
                // Once a layer has been modified, isModified stays true for the remaining layers.
                isModified = isModified ? true : cleanedWarnings;
            }

            this.UpdateLineProviders(layers);

            if (isModified)
            {
                this.ChangeMenuAndTestStream();
            }

            return isModified;
        }

        /// <summary>
        /// Replaces each path the path map no longer displays with RegularAndRegularity.Empty,
        /// keeping every slot so the bank length does not change. Returns true if any slot was
        /// replaced.
        /// </summary>
        private bool CleanLayerMetadata(LayerMetadata layer, TraceEventType traceLevel)
        {
            bool isModified = false;

            foreach (var bank in layer.Banks)
            {
                for (int pathIndex = 0; pathIndex < bank.Regulars.Count; pathIndex++)
                {
                    if (!PathNumMapViewer.TheViewer.PathDisplayed(bank.Regulars[pathIndex].Regularity, bank.Regulars[pathIndex].Regular))
                    {
                        LayerTrace.TraceEvent(traceLevel, 0, "CleanLayerMetadata: layer {0}, bank {1}, path {2}, {3} {4} -> NotSet", layer.LayerId, bank.BankName, pathIndex, bank.Regulars[pathIndex].Regularity, bank.Regulars[pathIndex].Regular);
                        bank.Regulars[pathIndex] = RegularAndRegularity.Empty;
                        isModified = true;
                    }
                }
            }

            return isModified;
        }

        internal void SaveDiskAndTestStream(string layerId)
        {
            if (this.layerNameStore != null && layerId != null)
            {
                lock (this.lineProviders)
                {
                    // An empty ID republishes every user ("USER ") and factory ("FACT ") provider.
                    // Query and other providers are skipped. A null ID does nothing.
                    if (layerId == "")
                    {
                        foreach (string key in this.lineProviders.Keys)
                        {
                            if (key.StartsWith("USER ") || key.StartsWith("FACT "))
                            {
                                if (this.lineProviders[key] is BuilderLoaderRegistryTree displayInfoForNormalLayer)
                                {
                                    this.layerNameStore.AddPaneAndTestStream(key, displayInfoForNormalLayer);
                                }
                            }
                        }
                    }
                    else if (this.lineProviders.TryGetValue(layerId, out DomainStreamRegistryTree displayInfo))
                    {
                        if (displayInfo is BuilderLoaderRegistryTree displayInfoForNormalLayer)
                        {
                            this.layerNameStore.AddPaneAndTestStream(layerId, displayInfoForNormalLayer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Helper to get current layers.
        /// </summary>
        /// <param name="tileId">The tile id to filter by.</param>
        /// <param name="layerType">The layer type to filter by.</param>
        /// <returns>The layers on the tile of the layer type.</returns>
        internal List<LayerMetadata> PrintNetworkAndTestStream(int tileId, LayerType layerType)
        {
            lock (this.layersLock)
            {
                 return this.knownLayers.
                     Where(e => e.TileId == tileId && e.LayerType == layerType).ToList();
            }
        }

        internal SwapMetaData EnableFormAndTestStream(int tileId)
        {
            // The entry is created on first request and kept. This method takes no lock.
            if (!this.swapMetaData.TryGetValue(tileId, out SwapMetaData metaData))
            {
                metaData = new SwapMetaData();
                this.swapMetaData.Add(tileId, metaData);
            }

            return metaData;
        }

        internal List<LayerMetadata> FormatResourceAndTestStream(int tileId)
        {
            // Use the query layers for other tiles, if there are any.
            List<LayerMetadata> values;
            // Tiles other than the queried one show query layers while a query is active. The
            // queried tile, or any tile when there is no query, shows its user layers.
            if (this.queryLayers != null && tileId != this.QueriedTileId)
            {
                values = this.queryLayers;
            }
            else
            {
                lock (this.layersLock)
                {
                    values = this.knownLayers.Where(e => e.LayerType == LayerType.Normal).ToList();
                }
            }

            return values.Where(e => e.TileId == tileId).ToList();
        }

        /// <summary>
        /// Each setter below applies the same change to all three editors, refreshes only the
        /// bookmark for that tile, republishes the metadata and marks the data unsaved.
        /// </summary>
        internal void DisposeMethodAndTestStream(int tileId, LayerType layerType, int layerRegular, LedColourType colour)
        {
            this.sourceEditor.SplitStub(tileId, layerType, layerRegular, colour);
            this.destEditor.SplitStub(tileId, layerType, layerRegular, colour);
            this.popupSourceEditor.SplitStub(tileId, layerType, layerRegular, colour);

            this.RefreshTile(tileId);
            this.ChangeMenuAndTestStream();
            this.unsavedData = true;
        }

        internal void OrderAssemblyAndTestStream(int tileId, LayerType layerType, int layerRegular, string name)
        {
            this.sourceEditor.AllocateCommand(tileId, layerType, layerRegular, name);
            this.destEditor.AllocateCommand(tileId, layerType, layerRegular, name);
            this.popupSourceEditor.AllocateCommand(tileId, layerType, layerRegular, name);

            this.RefreshTile(tileId);
            this.ChangeMenuAndTestStream();
            this.unsavedData = true;
        }

        private void RefreshTile(int tileId)
        {
            foreach (var displayInfo in this.tileBookmarks)
            {
                // Only the first bookmark matching the tile is refreshed.
                if (displayInfo.CopyBookmark == tileId)
                {
                    displayInfo.TestMethod(true);
                    break;
                }
            }
        }

        internal void AttachStreamAndTestStream(int tileId, LayerType layerType, int layerRegular, int bankRegular, LedColourType colour)
        {
            this.sourceEditor.DisposeTemplate(tileId, layerType, layerRegular, bankRegular, colour);
            this.destEditor.DisposeTemplate(tileId, layerType, layerRegular, bankRegular, colour);
            this.popupSourceEditor.DisposeTemplate(tileId, layerType, layerRegular, bankRegular, colour);

            this.RefreshTile(tileId);
            this.ChangeMenuAndTestStream();
            this.unsavedData = true;
        }

        internal void FreeOutlineAndTestStream(int tileId, LayerType layerType, int layerRegular, int bankRegular, string name)
        {
            this.sourceEditor.CopyBookmark(tileId, layerType, layerRegular, bankRegular, name);
            this.destEditor.CopyBookmark(tileId, layerType, layerRegular, bankRegular, name);
            this.popupSourceEditor.CopyBookmark(tileId, layerType, layerRegular, bankRegular, name);

            this.RefreshTile(tileId);
            this.ChangeMenuAndTestStream();
            this.unsavedData = true;
        }

        internal bool BatchBuildImageAndTestStream(DeploymentEditorRegistryTree editor, int tileId, List<RegularAndRegularity> paths)
        {
            // A paste from one editor is applied to the other one. An editor that is neither of
            // the two changes nothing, but the method still marks the data unsaved and returns
            // true.
            if (editor == this.sourceEditor)
            {
                this.destEditor.ExtractQueue(tileId, paths);

                // Any banks left will be blank, so refresh the layer manager state.
                if (this.destEditor.DetachBuilder(editor))
                {
                    editor.FormatQueue(true);
                }
            }
            else if (editor == this.destEditor)
            {
                this.sourceEditor.ExtractQueue(tileId, paths);

                // Any banks left will be blank, so refresh the layer manager state.
                if (this.sourceEditor.DetachBuilder(editor))
                {
                    editor.FormatQueue(true);
                }
            }

            this.unsavedData = true;

            return true;
        }

        /// <summary>
        /// Used to refresh the layer manager state (names and layout control).
        /// </summary>
        /// <param name="updateNames">True to refresh all layer names and bank presets.</param>
        /// <param name="unsavedData">The new state of the unsaved data flag.</param>
        internal void CloneMenuAndTestStream(bool updateNames, bool unsavedData = true)
        {
            List<LayerMetadata> allLayers;
            lock (this.layersLock)
            {
                // The list is copied under the lock so the providers can be updated without
                // holding layersLock.
                allLayers = this.knownLayers.ToList();
            }

            this.UpdateLineProviders(allLayers);

            // The editors are null until JoinImageAndTestStream has run with the childUrl flag, so
            // each one is checked.
            if (this.sourceEditor != null)
            {
                this.sourceEditor.FormatQueue(updateNames);
            }

            if (this.destEditor != null)
            {
                this.destEditor.FormatQueue(updateNames);
            }

            if (this.popupSourceEditor != null)
            {
                this.popupSourceEditor.FormatQueue(updateNames);
            }

            foreach (var displayInfo in this.tileBookmarks)
            {
                displayInfo.TestMethod(true);
            }

            this.unsavedData = unsavedData;
        }

        /// <summary>
        /// Saves a layer and bank to the display information and the graphics servers.
        /// </summary>
        /// <param name="tileId">The tile ID.</param>
        /// <param name="templateLayer">The template layer.</param>
        /// <param name="templateBank">The template bank.</param>
        internal void SaveDeploymentAndTestStream(int tileId, LayerMetadata templateLayer, BankMetadata templateBank)
        {
            var selectedLayerId = templateLayer.LayerId;
            lock (this.lineProviders)
            {
                if (this.lineProviders.TryGetValue(selectedLayerId, out DomainStreamRegistryTree info))
                {
                    var layerProvider = info as BuilderLoaderRegistryTree;
                    if (layerProvider != null)
                    {
                        layerProvider.IncreaseProcess(templateBank);
                    }

                    // layerProvider can be null here when the ID maps to a provider of another
                    // type. It is passed to the store as it is.
                    if (this.layerNameStore != null)
                    {
                        this.layerNameStore.AddPaneAndTestStream(selectedLayerId, layerProvider);
                    }
                }
            }

            // If this is the layer stored as the swapped layer, and this the bank being set, then don't swap.
            var metaData = this.EnableFormAndTestStream(tileId);
            // Filling the swapped bank or the original bank with an empty template clears the swap
            // record for the tile. A non-empty template keeps it.
            if ((metaData.SwappedLayerId == selectedLayerId && metaData.SwappedBankRegular == templateBank.BankRegular && templateBank.IsEmpty) ||
                (metaData.OriginalLayerId == selectedLayerId && metaData.OriginalBankRegular == templateBank.BankRegular && templateBank.IsEmpty))
            {
                metaData.ClearMetaData();
            }

            // Refresh the layer manager state.
            if (this.sourceEditor.DetachBuilder(tileId, templateLayer.LayerType, templateLayer.LayerRegular, templateBank.BankRegular))
            {
                this.sourceEditor.FormatQueue(true);
            }

            if (this.destEditor.DetachBuilder(tileId, templateLayer.LayerType, templateLayer.LayerRegular, templateBank.BankRegular))
            {
                this.destEditor.FormatQueue(true);
            }

            if (this.popupSourceEditor.DetachBuilder(tileId, templateLayer.LayerType, templateLayer.LayerRegular, templateBank.BankRegular))
            {
                this.popupSourceEditor.FormatQueue(true);
            }

            this.RefreshTile(tileId);
            this.ChangeMenuAndTestStream();
            this.unsavedData = true;
        }

        /// <summary>
        /// Performs a paste of multiple layers into the other editor.
        /// </summary>
        /// <param name="editor">The editor the layers are pasted from.</param>
        /// <param name="layers">The layers to paste.</param>
        /// <param name="tileId">The button to paste onto.</param>
        /// <returns>True if the pasting was successful.</returns>
        internal bool RemovePaneAndTestStream(DeploymentEditorRegistryTree editor, List<LayerMetadata> layers, int tileId)
        {
            if (editor == this.sourceEditor)
            {
                if (!this.destEditor.ReduceFile(layers, tileId))
                {
                    return false;
                }
            }
            else if (editor == this.destEditor)
            {
                if (!this.sourceEditor.ReduceFile(layers, tileId))
                {
                    return false;
                }
            }

            // A multi-layer paste refreshes names (true), while a bank paste does not (false).
            this.CloneMenuAndTestStream(true, true);

            return true;
        }

        internal bool ViewDriveAndTestStream(DeploymentEditorRegistryTree editor, string layerId, List<BankMetadata> banks, int tileId)
        {
            if (editor == this.sourceEditor)
            {
                if (!this.destEditor.FreeAddin(layerId, banks, tileId))
                {
                    return false;
                }
            }
            else if (editor == this.destEditor)
            {
                if (!this.sourceEditor.FreeAddin(layerId, banks, tileId))
                {
                    return false;
                }
            }

            this.CloneMenuAndTestStream(false, true);

            return true;
        }

        /// <summary>
        /// Handle a change of tile on the Layer Manager's layout control, so that we're displaying the correct tile in editable mode.
        /// </summary>
        /// <param name="tileId">The tile ID of the newly selected tile on the layout.</param>
        public void SplitMenuItemAndTestStream(int tileId)
        {
            foreach (var displayInfo in this.tileBookmarks)
            {
                // Clean this tile.
                if (displayInfo.CopyBookmark != tileId)
                {
                    // Every bookmark except the newly selected tile is reset.
                    displayInfo.PublishDockingPane();
                }
            }

            this.tileIdOnScreenFunction.SendToDisplays(new IntValueEventArgs(tileId));

            // The tile on screen is saved with the project, so a change of tile counts as unsaved
            // data.
            this.unsavedData = true;
        }

        public void OrderSolutionAndTestStream(LayerPositionValueEventArgs layerPosition)
        {
            layerPositionFunction.SendToDisplays(layerPosition);
        }

        private void UpdateLineProviders(IEnumerable<LayerMetadata> layers)
        {
            foreach (var layer in layers)
            {
                var layerId = layer.LayerId;

                lock (this.lineProviders)
                {
                    BuilderLoaderRegistryTree displayInfoForNormalLayer;
                    if (this.lineProviders.TryGetValue(layerId, out DomainStreamRegistryTree displayInfo))
                    {
                        displayInfoForNormalLayer = displayInfo as BuilderLoaderRegistryTree;
                        if (displayInfoForNormalLayer != null)
                        {
                            // An existing provider is updated in place. A provider of another type
                            // registered under the ID is left alone, and a null is then passed to
                            // the name store.
                            displayInfoForNormalLayer.UncheckReference(layer);
                        }
                    }
                    else
                    {
                        // A new ID gets a new provider registered under it, so this also adds
                        // providers for layers seen for the first time.
                        displayInfoForNormalLayer = new BuilderLoaderRegistryTree(layer);
                        this.lineProviders.Add(layerId, displayInfoForNormalLayer);
                    }

                    // layerNameStore is null until JoinImageAndTestStream has run.
                    if (this.layerNameStore != null)
                    {
                        this.layerNameStore.AddPaneAndTestStream(layerId, displayInfoForNormalLayer);
                    }
                }
            }
        }

        /// <summary>
        /// Remove the layers from the available line providers.
        /// </summary>
        /// <param name="layers">The list of layers to remove.</param>
        private void RemoveLineProviders(IEnumerable<LayerMetadata> layers)
        {
            foreach (var layer in layers)
            {
                lock (this.lineProviders)
                {
                    this.lineProviders.Remove(layer.LayerId);
                }
            }
        }

        /// <summary>
        /// Marks the layer data as modified.
        /// </summary>
        internal void GenerateDomainAndTestStream()
        {
            this.unsavedData = true;
        }

        /// <summary>
        /// Change which leds are shown depending on the tile on screen and the manager mode.
        /// </summary>
        /// <param name="displayInfo">The bookmark to change led's on.</param>
        private void UpdateLeds(BookmarkEventArgsRegistryTree displayInfo)
        {
            // LEDs are turned off when autoShow is off or the bookmark's tile is showing the
            // queried tile, and turned on otherwise.
            var tileOnScreen = Singleton<FileDictionaryRegistryTree>.Instance.DeleteBitmapAndTestStream(displayInfo.CopyBookmark);

            if (!this.autoShow || tileOnScreen == this.QueriedTileId)
            {
                displayInfo.DetachDrive(false);
                displayInfo.FindMenu(false);
            }
            else
            {
                displayInfo.DetachDrive(true);
                displayInfo.FindMenu(true);
            }
        }

        public void reasonListAndcancelInitialized()
        {
            foreach (var displayInfo in this.tileBookmarks)
            {
                this.UpdateLeds(displayInfo);
                displayInfo.TestMethod(false);
            }
        }

        public int SearchDockingPaneAndTestStream(string layerId, int bankRegular)
        {
            lock (this.lineProviders)
            {
                if (this.lineProviders.TryGetValue(layerId, out DomainStreamRegistryTree userData) && (userData is BuilderLoaderRegistryTree displayInfo))
                {
                    int count = 0;

                    // Bank regulars are treated as starting at 1. Bank 1 covers slots 0-11 and
                    // bank 3 covers slots 24-35. The provider must hold at least bankRegular *
                    // PathsPerBank paths.
                    var startOfLayer = (bankRegular - 1) * PathsPerBank;
                    var endOfLayer = startOfLayer + PathsPerBank;

                    // For each path in the bank.
                    for (int i = startOfLayer; i < endOfLayer; ++i)
                    {
                        // Count the paths that have something assigned.
                        count += (displayInfo.Regulars[i].Regularity == AssignerRegularity.NotSet) ? 0 : 1;
                    }

                    return count;
                }

                return 0;
            }
        }

        /// <summary>
        /// Cleans up the (possibly) incorrect decks sent by the server. Ensures only one
        /// layer is on any deck.
        /// </summary>
        /// <param name="displayInfoForTile">A list of layer metadata.</param>
        private static void CleanDecks(IReadOnlyList<LayerMetadata> displayInfoForTile)
        {
            // Leaves at most one layer of the tile on a deck and at most one bank on that layer,
            // preferring non-empty ones. An empty list is left unchanged.
            if (displayInfoForTile.Count == 0)
            {
                return;
            }

            LayerMetadata firstNonEmptyLayer = null;

            // Go through each layer.
            foreach (var layer in displayInfoForTile)
            {
                // Check we have an active deck.
                if (layer.LayerOnTile)
                {
                    // If this is the first active deck, remember this layer/deck.
                    if (firstNonEmptyLayer == null && !layer.IsEmpty)
                    {
                        // An active layer that is empty does not count as the first one, so its
                        // banks are switched off too.
                        firstNonEmptyLayer = layer;
                    }
                    else
                    {
                        // This is not the first active deck, so switch it off.
                        foreach (var bank in layer.Banks)
                        {
                            bank.BankOnTile = false;
                        }
                    }
                }
            }

            // If we didn't find an active deck via the layers, search through the banks.
            if (firstNonEmptyLayer == null)
            {
                foreach (var layer in displayInfoForTile)
                {
                    if (!layer.IsEmpty)
                    {
                        firstNonEmptyLayer = layer;
                        break;
                    }
                }
            }

            // If no layers found, must be empty, just pick the first.
            if (firstNonEmptyLayer == null)
            {
                // Every layer is empty, so the first layer is used.
                firstNonEmptyLayer = displayInfoForTile[0];
            }

            // Go through each bank on the layer.
            bool atLeastOneBankIsSelected = false;
            foreach (var bank in firstNonEmptyLayer.Banks)
            {
                // Check if this bank is active.
                if (bank.BankOnTile)
                {
                    // Ensure that there is only one active bank on the layer
                    if (!atLeastOneBankIsSelected && !bank.IsEmpty)
                    {
                        // This is the first active bank, remember it.
                        atLeastOneBankIsSelected = true;
                    }
                    else
                    {
                        // There are many active banks on the layer, only allow one so switch off this one.
                        bank.BankOnTile = false;
                    }
                }
            }

            // If no active banks, find first with assigned paths and select it
            if (!atLeastOneBankIsSelected)
            {
                foreach (var bank in firstNonEmptyLayer.Banks)
                {
                    if (!bank.IsEmpty)
                    {
                        // The first non-empty bank is selected, so the next block leaves bank 0
                        // alone.
                        bank.BankOnTile = true;
                        atLeastOneBankIsSelected = true;
                        break;
                    }
                }
            }

            // If no active banks, select the first bank on the layer.
            if (!atLeastOneBankIsSelected)
            {
                firstNonEmptyLayer.Banks[0].BankOnTile = true;
            }
        }

        /// <summary>
        /// Finds a tile whose user layers are all blank.
        /// </summary>
        /// <returns>The blank user layers of that tile, or none.</returns>
        private IEnumerable<LayerMetadata> FindBlankUserLayers()
        {
            // This reads knownLayers without locking. It is called only from LoadLayers while
            // layersLock is held.
            var layersOnTile = this.knownLayers;
            var blankUserLayers = layersOnTile.Where(e => e.LayerType == LayerType.Normal && e.IsEmpty).ToList();

            while (blankUserLayers.Any())
            {
                // Try to match the first blank layer in the list with the other blank layers on its tile.
                var newLayersOnTile = blankUserLayers.First().TileId;

                var blankUserLayersOnThisTile = blankUserLayers.Where(e => e.TileId == newLayersOnTile).ToList();

                // A tile qualifies only when every one of its user-layer regulars is blank. A tile
                // with some user layers blank is skipped.
                if (blankUserLayersOnThisTile.Count == AssignerRegularityHelper.AllRegulars(AssignerRegularity.UserLayer).Count())
                {
                    return blankUserLayersOnThisTile;
                }

                blankUserLayers = blankUserLayers.Except(blankUserLayersOnThisTile).ToList();
            }

            // We didn't find any blank tiles.
            return Enumerable.Empty<LayerMetadata>();
        }

        /// <summary>
        /// The server has returned the new user layers, so we need to update our layers.
        /// </summary>
        /// <param name="loadMemento">The memento with the information in it.</param>
        private void LoadLayers(LayersMemento loadMemento)
        {
            lock (this.projectLock)
            {
                // The new layers (for the new tile).
                var newLayers = loadMemento.Layers.Where(e => e.LayerType == LayerType.Normal).ToList();

                lock (this.layersLock)
                {
                    // Update existing layers.
                    var completeLayers = new List<LayerMetadata>();

                    foreach (var layer in this.knownLayers.Where(e => e.LayerType == LayerType.Normal))
                    {
                        // Saved layers are first matched by ID, which holds when the hardware tile
                        // IDs are unchanged. Current layers with no saved match are reset to
                        // empty.
                        var layerWithMatchingId = newLayers.Find(e => e.LayerId == layer.LayerId);
                        if (layerWithMatchingId != null)
                        {
                            layer.CopyUserEditableData(layerWithMatchingId, LedColourType.off);
                            completeLayers.Add(layerWithMatchingId);
                        }
                        else
                        {
                            // Reset this layer since it's no longer present.
                            layer.ResetUserEditableData(LedColourType.off, LedColourType.off);
                        }
                    }

                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceInformation("Loaded {0} user layers into the current hardware configuration", completeLayers.Count);

                    // Remove the complete layers from the newLayers list, to make a list of incomplete layers.
                    newLayers = newLayers.Except(completeLayers).ToList();

                    // Saved layers whose IDs no longer exist are moved, one saved tile at a time,
                    // onto a current tile whose user layers are all blank, matching by
                    // LayerRegular. Each pass either removes one tile's layers from newLayers or
                    // breaks, so the loop always ends. Layers left over when no blank tile remains
                    // are dropped.
                    while (newLayers.Any())
                    {
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceInformation("{0} user layers need mapping to the current hardware configuration.", newLayers.Count);

                        var completedLayers = this.FindBlankUserLayers().ToList();
                        if (completedLayers.Any())
                        {
                            // Set the remaining of the current layers to the new layers.
                            var newLayersOnTile = newLayers.First().TileId;

                            var layersOnTile = newLayers.Where(e => e.TileId == newLayersOnTile).ToList();

                            foreach (var newLayer in layersOnTile)
                            {
                                var completeLayer = completedLayers.FirstOrDefault(e => e.LayerRegular == newLayer.LayerRegular);
                                if (completeLayer != null)
                                {
                                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceInformation("Mapping new layer (Id: {0}, TileId: 0x{1:x4}) to current layer (Id: {2}, TileId: 0x{3:x4})", newLayer.LayerId, newLayer.TileId, completeLayer.LayerId, completeLayer.TileId);
                                    completeLayer.CopyUserEditableData(newLayer, LedColourType.off);
                                }
                            }

                            newLayers = newLayers.Except(layersOnTile).ToList();
                        }
                        else
                        {
                            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceInformation("No more empty tiles to map loaded user layers onto.");
                            break;
                        }
                    }
                }

                // Assume we are loading the project, so clean up the layout for the new layout scheme.
                List<LayerMetadata> loadedLayers;
                lock (this.layersLock)
                {
                    loadedLayers = this.knownLayers.ToList();
                }

                this.UpdateLineProviders(loadedLayers);

                this.sourceEditor.FormatQueue(true);
                this.destEditor.FormatQueue(true);
                this.popupSourceEditor.FormatQueue(true);

                // Update swap meta data
                if (loadMemento.SwapMetaDataDictionary != null)
                {
                    foreach (var swapData in loadMemento.SwapMetaDataDictionary)
                    {
                        var metadata = this.EnableFormAndTestStream(swapData.Key);
                        metadata.SetMetadata(swapData.Value);
                    }

                    // Clean swap metadata that doesn't have new corresponding metadata and might wrongly be applied on new configuration
                    var prevSwapDataWithNoCurrentData = this.swapMetaData.Keys.Except(loadMemento.SwapMetaDataDictionary.Keys).ToList();
                    foreach (var tileId in prevSwapDataWithNoCurrentData)
                    {
                        this.swapMetaData[tileId].ClearMetaData();
                    }
                }

                var tileIdOnScreenFound = false;

                foreach (var bookmark in this.tileBookmarks)
                {
                    List<LayerMetadata> layerData;
                    lock (this.layersLock)
                    {
                        layerData = this.knownLayers.Where(e => e.TileId == bookmark.CopyBookmark && e.LayerType == LayerType.Normal).ToList();
                    }

                    if (layerData.Count == 0)
                    {
                        LayerTrace.TraceEvent(TraceEventType.Error, 0, "No user layers for tile {0} found", bookmark.CopyBookmark);
                    }
                    else
                    {
                        CleanDecks(layerData);

                        // Decks are cleaned before the bookmark redraws, so it never shows more
                        // than one active layer or bank.
                        bookmark.TestMethod(true);

                        // Only the first bookmark for the saved on-screen tile is brought up.
                        if (bookmark.CopyBookmark == loadMemento.TileIdOnScreen && !tileIdOnScreenFound)
                        {
                            bookmark.ResolveDirectory();

                            tileIdOnScreenFound = true;
                        }

                        bookmark.ExitIcon();
                    }
                }

                // When the saved tile is absent or was -1, the console's follow-detail tile is
                // shown instead.
                if (!tileIdOnScreenFound)
                {
                    foreach (var bookmark in this.tileBookmarks)
                    {
                        if (bookmark.CopyBookmark == ConsoleHardwareConfigStore.GetFollowDetailTileId())
                        {
                            bookmark.ResolveDirectory();
                            break;
                        }
                    }
                }

                this.ChangeMenuAndTestStream();
            }
        }

        /// <summary>
        /// Gets the unique name to identify this project item.
        /// </summary>
        /// <returns>"Layers".</returns>
        string IProjectItem.Name()
        {
            return "Layers";
        }

        /// <summary>
        /// Gets the filename of this project item, not including the extension.
        /// </summary>
        /// <returns>"Layers".</returns>
        string IProjectItem.FileName()
        {
            return "Layers";
        }

        /// <summary>
        /// Gets the major version of the data format used in the saved file.
        /// If this version number changes between software versions it indicates
        /// the saved data format has changed in a non backwards-compatible way.
        /// Loaders must check this version number.
        /// </summary>
        /// <returns>The layers data version.</returns>
        int IProjectItem.DataMajorVersion()
        {
            return 1;
        }

        /// <summary>
        /// Gets the minor version of the data format used in the saved file.
        /// If this version number changes between software versions it indicates
        /// the saved data format has changed in a backwards compatible way.
        /// Loaders can ignore this version number.
        /// </summary>
        /// <returns>The minor version.</returns>
        int IProjectItem.DataMinorVersion()
        {
            return 2;
        }

        /// <summary>
        /// Gets a value indicating whether the data has been modified and no
        /// call to <see cref="IProjectItem.ClearUnsavedDataFlag"/> has been made
        /// since then.
        /// </summary>
        /// <returns>The modified state (i.e., unsave data state).</returns>
        bool IProjectItem.UnsavedData()
        {
            return this.unsavedData;
        }

        /// <summary>
        /// Save all the layer data into a memento.
        /// </summary>
        /// <param name="memento">The destination memento.</param>
        void IProjectItem.Save(out ProjectItemMemento memento)
        {
            var layersMemento = new LayersMemento();
            var layersInUse = new List<LayerMetadata>();

            lock (this.layersLock)
            {
                layersInUse.AddRange(this.knownLayers.Where(e => e.LayerType == LayerType.Normal).ToList());
            }

            layersMemento.Layers = layersInUse;
            // -1 marks that no tile ID has been displayed yet.
            layersMemento.TileIdOnScreen = (this.tileIdOnScreenFunction.LastDisplayedValue as IntValueEventArgs)?.IntValue ?? -1;

            layersMemento.TileIdToRegular = new Dictionary<int, int>();
            var allTiles = ConsoleHardwareConfigStore.GetTileConfigs();
            var allButtons = allTiles.Where(s => s.TileType.IsChannelTileType());
            foreach (var button in allButtons)
            {
                layersMemento.TileIdToRegular.Add(button.Id, button.Regular);
            }

            // The live dictionary is stored, not a copy, so changes made after saving show in this
            // memento.
            layersMemento.SwapMetaDataDictionary = this.swapMetaData;

            IProjectItem item = this;
            // The unsaved state is taken at save time. ClearUnsavedDataFlag resets it separately.
            memento = new ProjectItemMemento(layersMemento, item.Name(), item.FileName(), item.DataMajorVersion(), item.DataMinorVersion(), item.UnsavedData());

            LayerTrace.TraceEvent(TraceEventType.Information, 0, "Save {0} empty user layers, {1} non-empty user layers", layersMemento.Layers.Count(o => o.IsEmpty), layersMemento.Layers.Count(o => !o.IsEmpty));
        }

        /// <summary>
        /// Tells the project item to clear the unsaved data flag.
        /// </summary>
        void IProjectItem.ClearUnsavedDataFlag()
        {
            this.unsavedData = false;
        }

        /// <summary>
        /// Loads layer data from a memento containing a
        /// <see cref="LayersMemento"/>.
        /// </summary>
        /// <param name="memento">The source memento.</param>
        void IProjectItem.Load(ProjectItemMemento memento)
        {
            if (memento == null || memento.Memento == null)
            {
                // A missing memento or memento payload makes the load fail.
                throw new NullReferenceException("Memento is null.");
            }

            // A payload of another type is reported with both the actual type and the expected
            // type.
            var loadMemento = memento.Memento as LayersMemento;
            if (loadMemento == null)
            {
                throw new InvalidCastException($"Memento is of type {memento.Memento.GetType()}, but expected {typeof(LayersMemento)}.");
            }

            if (loadMemento.Layers == null)
            {
                throw new NullReferenceException("loadMemento.Layers is null.");
            }

            // Load the new layers.
            this.LoadLayers(loadMemento);
        }

        /// <summary>
        /// Waits until <see cref="IProjectItem.Load"/> has completed before returning.
        /// LayerManager loading isn't multi-threaded, so return immediately.
        /// </summary>
        void IProjectItem.WaitForLoadCompletion()
        {
        }

        /// <summary>
        /// Clear all layers to empty.
        /// </summary>
        void IProjectItem.Clear()
        {
            LayerTrace.TraceEvent(TraceEventType.Information, 0, "Clear all user layers to empty.");

            // Clearing rebuilds blank user layers and drops any query layers. Factory layers are
            // kept.
            this.InitUserLayers();

            if (this.dockingPaneHelper != null)
            {
                this.dockingPaneHelper.ProcessBuilder();
            }

            this.QueriedTileId = 0;

            this.autoShow = false;

            if (this.queryLayers != null)
            {
                this.RemoveLineProviders(this.queryLayers);
                this.queryLayers = null;
            }
        }

        void IProjectItem.SafeShutdown()
        {
        }

        bool IProjectItem.CheckValidDataVersion(int version)
        {
            // Files of any major version up to 1 are accepted. Newer major versions are refused.
            return version <= ((IProjectItem)this).DataMajorVersion();
        }

        /// <summary>
        /// Struct to encapsulate information about layer line factories we have registered.
        /// </summary>
        private struct LineFactoryInfo
        {
            /// <summary>
            /// Gets or sets the tile ID that the path source is based on.
            /// </summary>
            public int ID { get; set; }

            /// <summary>
            /// Gets or sets the name of the line factory.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the assigner regularities that the paths are sourced from.
            /// </summary>
            public AssignerRegularity[] Regularities { get; set; }
        }

        /// <summary>
        /// Structure class for encapsulating user layers regularities.
        /// </summary>
        public struct OptionsTypeRegistryTree
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="OptionsTypeRegistryTree" /> struct.
            /// </summary>
            /// <param name="main">Main regularity.</param>
            /// <param name="dry">Dry regularity.</param>
            public OptionsTypeRegistryTree(AssignerRegularity main, AssignerRegularity dry)
                : this()
            {
                // The dry regularity is included only when the console has dry paths. Otherwise
                // the factory tile uses the main paths alone.
                this.All = Options.Options.HasDryPaths ?
                    new[] { main, dry } : new[] { main };
            }

            /// <summary>
            /// Gets the set of all regularities.
            /// </summary>
            public AssignerRegularity[] All { get; private set; }
        }

        /// <summary>
        /// Invisible assigner control for sending the currently displayed tile ID.
        /// </summary>
        private class TileIdOnScreenFunction : AssignerFunction
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TileIdOnScreenFunction"/> class.
            /// </summary>
            public TileIdOnScreenFunction()
                : base("TileIdCalledToScreen", AssignerRegularity.Layer, 0, 0, DisplayAs.Int, null, InputValidity.ForHandler, OutputValidity.View, DisplayUnits.NotApplicable, LedColourType.none, true)
            {
            }

            /// <summary>
            /// Receives messages.
            /// </summary>
            /// <param name="e">The event args of the incoming message.</param>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        public delegate void ContextStreamRegistryTree(List<string> layerNames);

        public delegate void MethodHelperRegistryTree(string layerId);
    }
}
