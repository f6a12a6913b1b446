namespace USBTiles
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Management;
    using System.Threading;
    using PRIRORA.CmdInterp;
    using FTD2XX_NET;
    using PRIRORA.FtdiComms;
    using PRIRORA.SerialFramework;
    using PRIRORA.AssignerLib;
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
    using PRIRORA.UtilsLib;
    using PRIRORA.StatusBarLib;
    using PRIRORA.TempestSerialProtocol;
    using Utils;

    using TileList = System.Collections.Generic.List<USBTiles.MenuItemAttributeServerLayout>;

    /// <summary>
    /// Each tile earns a 'slot' entry on the state-machine engine.
    /// These slot definitions are added to the serial communications framework.
    /// 
    /// When the engine scans, a tile 'hit' raises a syncevent.
    /// The state machine engine calls the tile-detected event handler.
    /// Which monitors handles the syncevent.
    /// When scanning is done, the engine provides a list of the tiles it has detected (proxy)
    /// paired with its detection status.
    /// 
    /// One time, tile 'slot ids' are generated and added to the serial communications framework.
    /// 
    /// Tile 'events events' are scanned in a loop by the state machine
    /// and instantiation operations are handled on our behalf.
    /// 
    /// When the monitor has finished, a list of all detected tiles is provided.
    /// 
    /// <see cref="FtdiTileCommander" />
    /// <see cref="PRIRORA.TempestSerialProtocol" />
    /// <see cref="FtdiComms.FtdiCommsStateMachinePublisher" />
    /// 
    /// Summary description for TileManager.
    /// 
    /// The tile manager is a singleton in the global domain, responsible for
    /// managing communications with the USB tiles.
    /// </summary>

    public abstract class ConditionStackServerLayout
    {
        private const string TileDescription = "PRIRORA USB TILE";
        private const int FtdiVendorId = 1027;
        private const int FtdiProductId = 24577;
        private const int ScreenIntensityRange = 132;
        private const double ScreenIntensityScale = 1.32;
        private const int MeterUpdatePeriod = 20;
        private const int MisconfiguredTileErrorId = 15;

        public const LedColourType timerInstance = LedColourType.Amber;

        private static readonly SeverityTraceSource firstKeywords = new SeverityTraceSource("TileManager", SourceLevels.Information, true, false);

        public static ReferenceContextServerLayout outputLength = DiskStreamServerLayout.SearchPartition(BacklightColour.White);

        /// <summary>
        /// Gets the singleton tile manager object.
        /// </summary>
        public static ConditionStackServerLayout Instance
        {
            get { return keywordsMap; }
            protected set { keywordsMap = value; }
        }

        /// <summary>
        /// Key access for all opened tiles.
        /// </summary>
        private readonly Dictionary<string, StreamTableServerLayout> handlerDisposed = new Dictionary<string, StreamTableServerLayout>();

        /// <summary>
        /// Key access for all tiles that are yet to be opened.
        /// </summary>
        private readonly Dictionary<string, LineEventArgsServerLayout> lastUri = new Dictionary<string, LineEventArgsServerLayout>();

        /// <summary>
        /// Opened tiles.
        /// </summary>
        private readonly TileList idHandle = new TileList();

        /// <summary>
        /// Use this handle to access the tile manager repeater collection.
        /// </summary>
        private readonly List<PackageInvokerServerLayout> syncObjectAvailable = new List<PackageInvokerServerLayout>();

        /// <summary>
        /// Provides the main application window instance.
        /// </summary>
        private readonly MenuLayoutServerLayout queryInstance = Singleton<MenuLayoutServerLayout>.Instance;

        /// <summary>
        /// Sentinel for use when locking the repeater collection.
        /// </summary>
        private readonly object userDataToken = new object();

        // Use this lock for all operations on tiles.
        protected readonly object lastReason = new object();

        private readonly EventWaitHandle urlMap = new AutoResetEvent(false);
        private readonly ConnectionTokenServerLayout syncObjectCollection =
            new ConnectionTokenServerLayout("Tile Information", AssignerRegularity.GainFx | AssignerRegularity.Controllable, 0, 0);
        private long nextLock;
        private long line;

        protected bool ShouldGenerateHardwareConfigFile
        {
            get { return idCollection; }
            set { idCollection = value; }
        }

        protected IEnumerable<MenuItemAttributeServerLayout> UnregisterAspect => idHandle;

        protected IEnumerable<StreamTableServerLayout> NavigateMethod => handlerDisposed.Values;

        public int SurfaceIntensity
        {
            get { return filterAvailable; }
            protected set { filterAvailable = value; }
        }

        private int ScreenIntensity
        {
            get { return managerToken; }
            set { managerToken = value; }
        }

        private readonly Timer namesInstance;
        private readonly ConfigSerializerServerLayout lastWrapper;
        private DirectoryLayout querySet;
        private bool valuesID;
        private readonly ResourceConverterServerLayout parentSyncObject;
        private readonly DatabaseHelperServerLayout sessionEnabled;
        private bool idCollection;
        private static ConditionStackServerLayout keywordsMap;
        private int filterAvailable;
        private int managerToken;

        protected abstract void RebuildCondition(IEnumerable<int> nextPropStore);

        protected abstract MenuItemAttributeServerLayout FreeLine(int nextPropStore);

        protected abstract double JoinDomain(double nextPropStore);

        /// <summary>
        /// Constructor leaves the meter timer stopped and both intensities at -1, meaning "not yet
        /// set"; nothing is pushed to tiles until a control sets them.
        /// </summary>
        protected ConditionStackServerLayout()
        {
            // A config file already loaded means bay assignment is known, so found tiles are
            // opened at once instead of being held back for FreeNode.
            ShouldGenerateHardwareConfigFile = !ConsoleHardwareConfigStore.LoadedConfigurationFile;
            // Due time and period of -1 create the timer disabled; CleanView starts it once
            // OpenQueue has run.
            namesInstance = new Timer(DeleteFunction, null, -1, -1);

            // -1 is the sentinel that TestPath and SplitAspect check so no intensity is sent
            // before the first control change.
            SurfaceIntensity = -1;
            ScreenIntensity = -1;

            parentSyncObject = new ResourceConverterServerLayout();
            sessionEnabled = new DatabaseHelperServerLayout(this);

            // Create function to save tile configuration
            if (global::Options.Options.HasTileHibernation)
            {
                lastWrapper = new ConfigSerializerServerLayout();
            }

            AssistantSetServerLayout.UpdateSolution();

            // Only logged here; OpenQueue and FreeNode check the same flag and skip detection and
            // waiting when no driver is present.
            if (!AspectTable.SearchPartition)
            {
                // Off a console a missing driver is reported as an error, on a console only as
                // information.
                var level = ProcessUtil.IsOnAConsole ? TraceEventType.Information : TraceEventType.Error;
                SeverityTraces.SystemEventTrace.TraceEvent(level, 0, "No FTDI driver detected. Fader tiles will not be discovered.");
            }
        }

        /// <summary>
        /// Tile colour changed event.
        /// </summary>
        public event EventHandler<TileValueEventArgs> colorLength;

        public static event EventHandler lockHeader;

        private void ExitComponent(MenuItemAttributeServerLayout nextPropStore)
        {
            EventHandler<TileValueEventArgs> colorChangedHandler = colorLength;
            colorChangedHandler?.Invoke(this, nextPropStore.UpdateServer());
        }

        private void ConnectBitmap()
        {
            // TTP 52546 - Don't discover on a timer, we need this removed untill we can maintain a consistent
            // number of tiles for legacy tiles and FTDI tiles.
        }

        /// <summary>
        /// The finaliser only disposes the meter timer; connections and tile lists are not released
        /// here.
        /// </summary>
        ~ConditionStackServerLayout()
        {
            namesInstance?.Dispose();
        }

        /// <summary>
        /// The base function that creates function-specific cmd interp commands and events
        /// </summary>
        public virtual void ReplaceDisk()
        {
            var tilesStreamBypass = new PartitionSerializer("TILES", "Tile commands");
            NavigateStream(tilesStreamBypass);
            Singleton<PathConverter>.Instance.AddAddin(tilesStreamBypass);

            // transitional build to temporarily provide tile calibration
            // and screen brightness control for new panels
            new DatabaseContextServerLayout("CalibrateFaders", AssignerRegularity.ActionFunction, 0, 0, this);
            new DockingPaneTokenServerLayout(FindStore,
                                                            "SurfaceBrightnessCtrl",
                                                            AssignerRegularity.GainFx | AssignerRegularity.Controllable,
                                                            0,
                                                            0);
            new DockingPaneTokenServerLayout(DetachWindow,
                                                            "SmallScreenBrightnessCtrl",
                                                            AssignerRegularity.GainFx | AssignerRegularity.Controllable,
                                                            0,
                                                            0);
            new ConnectionScopeServerLayout(SearchToolbar,
                                                            "BacklightColourCtrl",
                                                            AssignerRegularity.GainFx | AssignerRegularity.Controllable,
                                                            0,
                                                            0);
        }

        /// <summary>
        /// Starts discovery: stores the FTDI enumerator, stamps the start time used by FreeNode's
        /// wait, starts the detection thread, starts the meter timer and hooks flash and
        /// device-arrival events.
        /// </summary>
        public void OpenQueue(DirectoryLayout nextPropStore)
        {
            querySet = nextPropStore;
            // FreeNode measures its startup wait from this tick count; DisposeMethod and SortPage
            // move it forward each time a tile opens.
            nextLock = Environment.TickCount;

            // Check for presence of FTDI driver before starting tile detection thread
            // as the non-cross compile linux build now starts by default.
            if (!AspectTable.SearchPartition)
            {
                // Without the driver no thread, meter timer, flash handler or device-arrival hook
                // is set up.
                return;
            }

            var startThread = new Thread(DeployWindow)
            {
                IsBackground = true,
                Name = "USB Tile Manager OpenTilesThread",
            };
            // The thread is handed over before Start so it is known before it runs; DeployWindow
            // registers itself again from inside.
            ToolbarEventArgsServerLayout.UncheckMethod(startThread);
            startThread.Start();

            CleanView();

            Singleton<FlashThread>.Instance.Event += ExitToolbox;

            Singleton<StreamTokenServerLayout>.Instance.FormatProcess();
            queryInstance.ReplaceConfig(BuildDomain);
        }

        /// <summary>
        /// Blocks startup until tile discovery settles, then, once only, passes the pending tile
        /// IDs for bay assignment, loads the hardware config and opens the held tiles.
        /// </summary>
        public void FreeNode()
        {
            // Wait for start thread to finish when opening tiles at startup.
            if (AspectTable.SearchPartition)
            {
                // The wait restarts whenever a tile is found, because nextLock is re-read each
                // pass. With no tiles the window is 15 s from the last stamp; once any tile is
                // known it drops to 10 s. Example: a tile found 4 s in gives a wait ending at 14
                // s.
                var start = nextLock;
                var delay = idHandle.Count > 0 || lastUri.Count > 0 ? 10000 : 15000;
                // Environment.TickCount wraps about every 24.9 days, so the elapsed time is taken
                // as a wrapping difference.
                while (unchecked(System.Environment.TickCount - (int)start) < delay)
                {
                    firstKeywords.TraceEvent(TraceEventType.Information, 0, "Waiting for tiles to be found...");
                    Thread.Sleep(1000);
                    start = nextLock;

                    // Use short delay when a tile was found.
                    if (idHandle.Count > 0 || lastUri.Count > 0)
                    {
                        delay = 10000;
                    }
                }

                firstKeywords.TraceEvent(TraceEventType.Information, 0, "Continuing after wait...");
            }

            // lastUri is the lock shared with the detection thread, so no tile can be added to or
            // opened from the pending list while it is being drained here.
            lock (lastUri)
            {
                // Do this only on startup, one time only at configuration load.
                if (!ShouldGenerateHardwareConfigFile)
                {
                    // Later calls return here, so bay assignment and config loading happen only on
                    // the first call after construction.
                    return;
                }

                // Reset - one time only.
                ShouldGenerateHardwareConfigFile = false;

                // Provide tile ID list as config file may not exist
                // allowing For/Aux tiles to be assigned to the correct bays.
                RebuildCondition(lastUri.Values.Select(ClearControl));

                // Load Hardware Config should only be done once
                ConsoleHardwareConfigStore.LoadHardwareConfigFile(null);

                // Now open the tiles.

                foreach (var selectMethod in lastUri.Values)
                {
                    // Setting the panel direction must done after a successful open operation.
                    SortPage(selectMethod);
                }

                // Forget them. They have been officially tagged as opened/misconfigured.
                lastUri.Clear();
            }
        }

        // Rescan for tiles when an FTDI device arrives.
        private void BuildDomain(object nextPropStore, EventArrivedEventArgs syncObjectCache)
        {
            // Only events the window classes as ready are acted on; everything else is ignored.
            if (queryInstance.DisconnectContext(syncObjectCache) != MenuLayoutServerLayout.OutlineAttributeServerLayout.ActReady)
            {
                return;
            }

            // Reads the USB vendor and product IDs of the arriving device.
            queryInstance.SearchPane(syncObjectCache, out var createDrec, out var attributeInfo);

            // Perform our start operation at the correct time

            switch (createDrec)
            {
                // Only the FTDI serial converter ID pair wakes the scan; other USB devices are
                // ignored.
                case FtdiVendorId when attributeInfo == FtdiProductId:
                    ListDeployment();
                    break;
            }
        }

        /// <summary>
        /// Finds an opened tile by tile ID under the tile lock; returns null when none matches.
        /// With duplicate IDs the first entry added wins.
        /// </summary>
        protected MenuItemAttributeServerLayout SaveAssembly(int nextPropStore)
        {
            lock (lastReason)
            {
                for (var i = 0; i < idHandle.Count; ++i)
                {
                    if (idHandle[i].DisconnectFunction == nextPropStore)
                    {
                        return idHandle[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup as SaveAssembly but keyed on the FTDI serial number; null when not found.
        /// </summary>
        private MenuItemAttributeServerLayout CheckIcon(string nextPropStore)
        {
            lock (lastReason)
            {
                for (var i = 0; i < idHandle.Count; ++i)
                {
                    string ftdiSerial = idHandle[i].OpenDockingPane;

                    if (ftdiSerial == nextPropStore)
                    {
                        return idHandle[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Opens, flushes and verifies one FTDI device as a tile. On any failure the connection is
        /// closed here and null returned, so callers never own a half-open connection.
        /// </summary>
        private DomainServiceServerLayout RegisterQueue(string nextPropStore)
        {
            firstKeywords.TraceEvent(TraceEventType.Information, 0,
                                                "OpenTileByFtdiSerial: Attempting to open connection to device {0}", nextPropStore);

            var connection = new DomainServiceServerLayout(nextPropStore, new MemoryFactory());

            if (!connection.SortReference())
            {
                firstKeywords.TraceEvent(TraceEventType.Error, 0,
                                                    "OpenTileByFtdiSerial: Failed to open connection to device {0}", nextPropStore);

                connection.CleanAddin();
                return null;
            }

            // 'Around the world' for all communications is 30ms.
            // Tile reset processing time is measured at 8ms.
            // Wait 1s. TTP 52534.
            // Although lengthy, we have to be sure a reset operation has finished.
            firstKeywords.TraceEvent(TraceEventType.Information, 0,
                                                "OpenTileByFtdiSerial: Opened connection to device {0}", nextPropStore);
            // Gives the tile time to finish the reset that opening the port triggers before the
            // flush; shortening this risks flushing while the tile is still resetting.
            Thread.Sleep(1000);

            if (!connection.UpdateDisk())
            {
                firstKeywords.TraceEvent(TraceEventType.Error, 0,
                                                    "OpenTileByFtdiSerial: Failed to flush connection to device {0}", nextPropStore);
                connection.CleanAddin();
                return null;
            }

            if (!MenuItemAttributeServerLayout.RegisterDialog(connection))
            {
                firstKeywords.TraceEvent(TraceEventType.Error, 0,
                                                    "OpenTileByFtdiSerial: Failed to verify device {0} as tile", nextPropStore);
                connection.CleanAddin();
                return null;
            }

            // Confirmed to be a tile and now connected
            return connection;
        }

        /// <summary>
        /// Sets the flag before signalling so the detection thread sees it on waking and resets its
        /// back-off to an immediate scan.
        /// </summary>
        public void ListDeployment()
        {
            valuesID = true;
            urlMap.Set();
        }

        /// <summary>
        /// Detection thread body; runs forever and never returns.
        /// </summary>
        private void DeployWindow(object nextPropStore)
        {
            ToolbarEventArgsServerLayout.UncheckMethod();

            var retryCount = 0;

            // Endlessly detect tiles
            for (; ; )
            {
                // A requested rescan resets the back-off; otherwise each idle pass increases it.
                if (valuesID)
                {
                    valuesID = false;
                    retryCount = 0;
                }
                else
                {
                    ++retryCount;
                }

                int timeout;
                // Back-off: the first pass after a request does not wait, passes 1 to 4 wait 5 s,
                // later passes 30 s. The event can cut any wait short.
                if (retryCount == 0)
                    timeout = 0;
                else if (retryCount < 5)
                    timeout = 5000;
                else
                    timeout = 30000;

                urlMap.WaitOne(timeout);

                // A non-zero value means ExitBookmark holds the firmware-update lock; scanning is
                // skipped so no new connection touches a tile mid-update.
                var lockTaken = Interlocked.Read(ref line);
                if (lockTaken != 0)
                {
                    // A firmware update is in progress.
                    continue;
                }

                try
                {
                    var result = querySet.SearchPartition(out var deviceInfo);
                    if (result != FTDI.FT_STATUS.FT_OK)
                    {
                        firstKeywords.TraceEvent(TraceEventType.Error, 0,
                                                            "OpenTilesThread: Failed to detect devices with {0}", result);
                        continue;
                    }

                    foreach (var ftdiDeviceInfo in deviceInfo)
                    {
                        // Only devices reporting the tile description string are treated as tiles.
                        if (ftdiDeviceInfo.Description != TileDescription)
                            continue;

                        var ftdiSerial = ftdiDeviceInfo.SerialNumber;
                        // A serial already pending, recorded as misconfigured, or opened is
                        // skipped, so each device is opened at most once.
                        var foundIt = lastUri.ContainsKey(ftdiSerial) || handlerDisposed.ContainsKey(ftdiSerial) ||
                                        CheckIcon(ftdiSerial) != null;
                        if (foundIt)
                        {
                            firstKeywords.TraceEvent(TraceEventType.Verbose, 0,
                                                                "OpenTilesThread: Existing tile {0} found", ftdiSerial);
                            continue;
                        }

                        // This opens a real connection, done outside the lastUri lock so a slow
                        // open does not block FreeNode.
                        var newTile = DisposeMethod(ftdiSerial);
                        if (newTile == null)
                        {
                            firstKeywords.TraceEvent(TraceEventType.Error, 0,
                                                                "OpenTilesThread: Failed to open tile {0}", ftdiSerial);
                            continue;
                        }

                        lock (lastUri)
                        {
                            // Checked under the same lock FreeNode uses, so a tile is either
                            // queued before FreeNode drains the list or opened directly
                            // afterwards, never both.
                            if (ShouldGenerateHardwareConfigFile)
                            {
                                // We can't open the tiles until we have processed all tiles
                                // (ConfigurationLoaded callback method to be exact).
                                // Later we need to allocate tiles to bays.
                                // While the ConfigurationLoaded callback method is executing
                                // we must not send any serial communications messages, so
                                // we need to keep them hanging around in the event 
                                // ConfigurationHasLoaded is not run straight away.
                                lastUri.Add(ftdiSerial, newTile);
                            }
                            else
                            {
                                // Setting the panel direction must done after a successful open operation.
                                SortPage(newTile);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    firstKeywords.TraceEvent(TraceEventType.Error, 0,
                                                        "OpenTilesThread: Exception: {0}", e);
                    // Otherwise exceptions are logged and the loop carries on with the next
                    // back-off wait.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
            }
            // ReSharper disable once FunctionNeverReturns
        }

        /// <summary>
        /// Opens a connection, reads the tile ID and runs first-time setup; returns null and closes
        /// the connection on any failure.
        /// </summary>
        private LineEventArgsServerLayout DisposeMethod(string nextPropStore)
        {
            firstKeywords.TraceEvent(TraceEventType.Information, 0,
                "OpenTile: Tile {0} found. Opening...", nextPropStore);

            var newTile = new LineEventArgsServerLayout { FtdiSerial = nextPropStore };

            newTile.Connection = RegisterQueue(nextPropStore);

            if (newTile.Connection == null)
            {
                firstKeywords.TraceEvent(TraceEventType.Error, 0,
                                                    "OpenTile: OpenTileByFtdiSerial for tile {0} failed", nextPropStore);
                return null;
            }

            firstKeywords.TraceEvent(TraceEventType.Information, 0,
                                                "OpenTile: Connection to tile {0} now open", nextPropStore);

            newTile.Id = MenuItemAttributeServerLayout.PrintEmulator(newTile.Connection);

            // An ID of 0 is taken as a failed read.
            if (newTile.Id == 0)
            {
                firstKeywords.TraceEvent(TraceEventType.Error, 0,
                                                    "OpenTile: Failed to read tile {0} id", nextPropStore);
                newTile.Connection.CleanAddin();
                return null;
            }

            firstKeywords.TraceEvent(TraceEventType.Information, 0,
                                                "OpenTile: Tile {0} identified with id 0x{1:x4}", nextPropStore, newTile.Id);

            // Do one-time connection initialisation
            if (!MenuItemAttributeServerLayout.ExitBookmark(newTile.Connection))
            {
                firstKeywords.TraceEvent(TraceEventType.Error, 0,
                                                    "OpenTile: Failed to initialise tile 0x{0:x4}", newTile.Id);
                newTile.Connection.CleanAddin();
                return null;
            }

            firstKeywords.TraceEvent(TraceEventType.Information, 0,
                                                "OpenTile: Tile 0x{0:x4} initialised", newTile.Id);

            // Pushes back the end of FreeNode's startup wait because a tile was just found.
            nextLock = Environment.TickCount;

            return newTile;
        }

        /// <summary>
        /// Attaches an opened connection to a tile object: reuses an existing tile with this ID if
        /// it is closed, otherwise creates one. An ID that cannot be created is recorded as
        /// misconfigured and its connection closed.
        /// </summary>
        private void SortPage(LineEventArgsServerLayout nextPropStore)
        {
            var previously = SaveAssembly(nextPropStore.Id);
            if (previously != null)
            {
                // Tile already opened by FTDI serial, now add it opened by ID.
                lock (lastReason)
                {
                    // Only a closed tile takes the new connection; if the old one is still open
                    // the new connection is closed.
                    if (!previously.CleanContext())
                    {
                        firstKeywords.TraceEvent(TraceEventType.Information, 0,
                                                            "CreateTile: Reopened closed tile id 0x{0:x4}", previously.DisconnectFunction);
                        previously.RemoveView(nextPropStore.Connection);

                        // false: a reopened tile is restored but not flashed or recalibrated.
                        DisableActivator(previously, false);

                        firstKeywords.TraceEvent(TraceEventType.Information, 0,
                                                            "CreateTile: reporting new update list");
                        InsertOutline();
                    }
                    else
                    {
                        firstKeywords.TraceEvent(TraceEventType.Error, 0,
                                                            "CreateTile: Ignoring already opened tile id 0x{0:x4}",
                                                            previously.DisconnectFunction);
                        nextPropStore.Connection.CleanAddin();
                    }
                }
            }
            else
            {
                firstKeywords.TraceEvent(TraceEventType.Information, 0,
                                                    "CreateTile: No tile with id 0x{0:x4} exists yet. Creating one...", nextPropStore.Id);

                // A null from the derived class means no tile is configured for this ID.
                previously = FreeLine(nextPropStore.Id);
                if (previously == null)
                {
                    firstKeywords.TraceEvent(TraceEventType.Error, 0,
                                                        "CreateTile: Unable to create new tile with id 0x{0:x4}", nextPropStore.Id);

                    // This is a 'misconfigured tile' - remember it so we don't try to open it repeatedly (and set an error up)
                    handlerDisposed.Add(nextPropStore.FtdiSerial,
                        new StreamTableServerLayout { FtdiSerial = nextPropStore.FtdiSerial, Id = nextPropStore.Id });

                    nextPropStore.Connection.CleanAddin();

                    ToolboxScopeServerLayout.UncheckMethod(new ErrorMsgEventArgs("Misconfigured tile detected.", MisconfiguredTileErrorId));
                    return;
                }

                firstKeywords.TraceEvent(TraceEventType.Information, 0,
                                                    "CreateTile: Created new tile id 0x{0:x4}, type {1}", nextPropStore.Id, previously.BatchBuildAction);

                previously.RemoveView(nextPropStore.Connection);
                previously.InsertServer();

                // true: a new tile is flashed and put into production fader mode as well.
                DisableActivator(previously, true);

                firstKeywords.TraceEvent(TraceEventType.Information, 0,
                                                    "CreateTile: Connected and initialised tile id 0x{0:x4}, h/w ver {1}, s/w current ver {2}, required ver {3}",
                                                    nextPropStore.Id, previously.HardwareVersion, previously.CurrentSwVersion, previously.RequiredSwVersion);
                lock (lastReason)
                {
                    idHandle.Add(previously);
                    // Each created tile also pushes back FreeNode's startup wait.
                    nextLock = Environment.TickCount;
                }

                if (lastWrapper != null)
                {
                    if (previously is WindowResolverServerLayout addin)
                    {
                        // Load hibernation state of tile.
                        lastWrapper.GenerateDockingPane(addin);
                    }
                }

                firstKeywords.TraceEvent(TraceEventType.Information, 0,
                                                    "CreateTile: reporting new tile list");
                // Tile list and version list go to the GUI only after the tile is in idHandle, so
                // it appears in both.
                BuildDirectory();

                ExitComponent(previously);

                firstKeywords.TraceEvent(TraceEventType.Information, 0,
                                                    "CreateTile: reporting new update list");
                InsertOutline();
            }
        }

        /// <summary>
        /// Applies restore state to a tile after it gets a connection; the flag chooses the extra
        /// flash and calibration step used for new tiles.
        /// </summary>
        private void DisableActivator(MenuItemAttributeServerLayout nextPropStore, bool syncObjectCache)
        {
            // Make sure the tile emulates a natural tile so that it does not trigger
            // the code to take a snapshot for Console Backup/Restore.
            nextPropStore.FindVector();

            // Put the tile back into its previous brightness mode
            InsertEditor(nextPropStore);

            // This does not show on the screen as we call it during initialisation.
            // Make the tiles flash when communications are established, also reinforce LitZones.
            if (syncObjectCache)
            {
                nextPropStore.DeleteTeltanex(true);
            }
        }

        /// <summary>
        /// Re-applies intensity, panel power and stored colour and hibernation state to one tile.
        /// The order is intensities first, then panel on, then stored state.
        /// </summary>
        protected virtual void InsertEditor(MenuItemAttributeServerLayout nextPropStore)
        {
            TestPath(nextPropStore);
            SplitAspect(nextPropStore);

            // Make sure the front panel is on if it should be
            nextPropStore.CleanImage();

            // If we stored colours and hibernation state of the tile, set them now.
            if (lastWrapper != null)
            {
                // Sparton console have back panel tiles directly connected to the plc and so will not
                // receive the hibernation state from the tile manager.
                // Natural consoles have back panel tiles that connect via a
                // pass-through from the tile manager.
                if (nextPropStore is WindowResolverServerLayout addin)
                {
                    lastWrapper.SortReference(addin);
                }
            }
        }

        // Independent event handling.

        // Set tile intensity
        private void FindStore(double nextPropStore)
        {
            // The derived class maps the control value to the surface range; the result is kept so
            // tiles opened later get the same level.
            SurfaceIntensity = (int)JoinDomain(nextPropStore);

            lock (lastReason)
            {
                foreach (var tile in UnregisterAspect)
                {
                    TestPath(tile);
                }
            }
        }

        protected void TestPath(MenuItemAttributeServerLayout nextPropStore)
        {
            // Skipped until a control has set a value, so the tile keeps its own default.
            if (SurfaceIntensity < 0)
            {
                return;
            }

            // A value above 65535 would wrap in this cast; the derived JoinDomain has to keep it
            // in range.
            nextPropStore.CheckGroup((ushort)SurfaceIntensity);
        }

        // Set Small Fader Screen intensity
        private void DetachWindow(double nextPropStore)
        {
            // Scale to the small screen intensity range
            ScreenIntensity = (int)Math.Round(nextPropStore * ScreenIntensityScale);

            lock (lastReason)
            {
                foreach (var tile in UnregisterAspect)
                {
                    SplitAspect(tile);
                }
            }
        }

        protected void SplitAspect(MenuItemAttributeServerLayout nextPropStore)
        {
            // Only FDR has the small screen
            if (ScreenIntensity < 0 || !nextPropStore.BatchBuildAction.HasSmallScreen())
            {
                return;
            }

            nextPropStore.AttachOptions((ushort)ScreenIntensity);
        }

        private void TestEmulator()
        {
            EventHandler backlightChangedHandler = lockHeader;
            backlightChangedHandler?.Invoke(this, EventArgs.Empty);
        }

        private void SearchToolbar(BacklightColour nextPropStore)
        {
            // Stored statically so tiles and listeners read the current colour; the event just
            // tells them it changed.
            outputLength = DiskStreamServerLayout.SearchPartition(nextPropStore);
            TestEmulator();
        }

        /// <summary>
        /// Sends the global flash phase to every tile, both opened and pending, so they blink in
        /// step.
        /// </summary>
        private void ExitToolbox(FlashThread.FlashData nextPropStore)
        {
            // Packed as bit 0 for fast flash and bit 1 for slow flash. Example: slow only gives
            // 0x2, both give 0x3.
            var packedFlashState = (byte)((nextPropStore.FastFlashOn ? 0x1 : 0x0) | (nextPropStore.SlowFlashOn ? 0x2 : 0x0));

            lock (lastReason)
            {
                foreach (var addin in UnregisterAspect)
                {
                    addin.InsertDialog(packedFlashState);
                }
            }

            // Pending tiles already have a connection but no tile object yet, so the raw flash
            // command is sent over their connection.
            lock (lastUri)
            {
                foreach (var addin in lastUri.Values)
                {
                    addin.DeployIcon(packedFlashState);
                }
            }
        }

        /// <summary>
        /// Repeaters are only ever added; the meter timer serves every one added.
        /// </summary>
        public void ChangeSelection(PackageInvokerServerLayout nextPropStore)
        {
            lock (userDataToken)
            {
                syncObjectAvailable.Add(nextPropStore);
            }
        }

        // Runs every 20 ms to keep meter output at a constant level
        private void DeleteFunction(object nextPropStore)
        {
            try
            {
                ToolbarEventArgsServerLayout.DisableWindow("MeterUpdateTimerCallback");

                lock (userDataToken)
                {
                    foreach (var repeater in syncObjectAvailable)
                    {
                        repeater.ListActivator();
                    }
                }
            }
            catch (Exception ex)
            {
                firstKeywords.TraceEvent(TraceEventType.Error, 0, "MeterUpdateTimerCallback failed with {0}", ex);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                // Always paired with DisableWindow above, even when the callback throws.
                ToolbarEventArgsServerLayout.ExitActivator();
            }
        }

        private void CleanView()
        {
            namesInstance.Change(0, MeterUpdatePeriod);
        }

        private void JoinDialog()
        {
            // -1, -1 stops the timer without disposing it, so CleanView can restart it.
            namesInstance.Change(-1, -1);
        }

        /// <summary>
        /// Lock tile controls.
        /// </summary>
        public void FindVector()
        {
            RebuildPlugin(true);
        }

        /// <summary>
        /// Unlock tile controls.
        /// </summary>
        public void RemoveView()
        {
            RebuildPlugin(false);
        }

        /// <summary>
        /// Like the other per-tile loops this takes the tile lock.
        /// </summary>
        private void RebuildPlugin(bool nextPropStore)
        {
            lock (lastReason)
            {
                foreach (var tile in UnregisterAspect)
                {
                    tile.QuoteCommand(nextPropStore);
                }
            }
        }

        /// <summary>
        /// Emulate tile brightness based on daylight or emergency lighting conditions.
        /// </summary>
        public void DeleteEmulator(bool nextPropStore)
        {
            if (nextPropStore)
            {
                JoinDialog();
            }
            else
            {
                CleanView();
            }

            if (lastWrapper != null)
            {
                // We want to write the config for emergency lighting
                var writeConfig = !nextPropStore;

                lastWrapper.DisableWindow(writeConfig);
            }

            lock (lastReason)
            {
                foreach (var tile in UnregisterAspect)
                {
                    tile.OrderPackage(nextPropStore);
                }
            }
        }

        /// <summary>
        /// Calibrate all tiles.
        /// </summary>
        public void CloseReference()
        {
            lock (lastReason)
            {
                foreach (var tile in UnregisterAspect)
                {
                    // Allow use from menu when in emergency lighting mode - TTP#11557
                    // Now also sets us to production fader mode as required by TTP#20461.
                    tile.DeleteTeltanex(false);
                }
            }
        }

        /// <summary>
        /// Registers the TILES console commands; virtual so a derived manager can add more.
        /// </summary>
        protected virtual void NavigateStream(PartitionSerializer nextPropStore)
        {
            nextPropStore.CheckMenuItem(new TreeNodeSerializer("Search", "Search for tiles.",
                                                        new SymbolOptions(OrderPackage)));

            nextPropStore.CheckMenuItem(new TreeNodeSerializer("ShowTiles", "Show all detected tiles.",
                                              new SymbolOptions(QuoteCommand)));

            nextPropStore.CheckMenuItem(new TreeNodeSerializer("ShowControls", "Show all detected tile controls.",
                                                        new SymbolOptions(DeleteTeltanex)));

            nextPropStore.CheckMenuItem(new TreeNodeSerializer("CAL", "Calibrate faders.",
                                                        new SymbolOptions(CloneConnection)));

            nextPropStore.CheckMenuItem(new TreeNodeSerializer("Lock", "Lock the tiles.",
                                                        new SymbolOptions(FindVector)));

            nextPropStore.CheckMenuItem(new TreeNodeSerializer("Unlock", "Unlock the tiles.",
                                                        new SymbolOptions(RemoveView)));

            nextPropStore.CheckMenuItem(new TreeNodeSerializer("Update", "Update a tile's firmware.",
                                                        RegisterDialog,
                                                        new TextFileManager("Tile ID", "Hex ID of the tile in the form 0x1234.")));

            nextPropStore.CheckMenuItem(new TreeNodeSerializer("calLED", "Calibrate RGB LED colours.",
                                                        DeployActivator,
                                                        new TextFileManager("on", "true or false.")));

            nextPropStore.CheckMenuItem(new TreeNodeSerializer("SoakModeFaderMoveCount",
                                                        "Sets/gets how many soak mode colour changes before the fader moves.",
                                                        QuoteDialog,
                                                        new XmlFileStream("count", "How many soak mode colour changes before the fader moves.")));

            nextPropStore.CheckMenuItem(new TreeNodeSerializer("FakeATile", "Tricks the system into thinking there is a physical tile attached.",
                                                        DeployToolbox,
                                                        new TextFileManager("Tile ID", "Hex ID of the tile in the form 0x1234.")));
        }

        /// <summary>
        /// Parses a tile ID argument. "0x" is removed wherever it appears, then the rest is read as
        /// hex, so "0x1234" and "1234" both give 0x1234. On failure the ID is 0 and a hint is
        /// printed.
        /// </summary>
        private static bool CheckGroup(DriveInfo nextPropStore, out int syncObjectCache)
        {
            syncObjectCache = 0;
            if (!nextPropStore.UncheckMethod("Tile ID", out string id))
            {
                Console.WriteLine("Please specify a tile ID.");
                return false;
            }

            id = id.Replace("0x", "");

            if (!int.TryParse(id, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out syncObjectCache))
            {
                Console.WriteLine("Please specify a valid tile ID of the form 0x1234.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up a tile by the command's ID argument; null, with a printed message, if the ID is
        /// bad or no opened tile has it.
        /// </summary>
        protected MenuItemAttributeServerLayout AttachOptions(DriveInfo nextPropStore)
        {
            if (!CheckGroup(nextPropStore, out var idInt))
            {
                return null;
            }

            var tile = SaveAssembly(idInt);
            if (tile == null)
            {
                Console.WriteLine("Could not find a tile with ID 0x{0:x4}", idInt);
            }

            return tile;
        }

        private void OrderPackage()
        {
            ListDeployment();
        }

        private void QuoteCommand()
        {
            lock (lastReason)
            {
                foreach (var tile in UnregisterAspect)
                {
                    Console.WriteLine("Tile: Type {0}, ID 0x{1:x4}, Hardware Version {2}, Firmware Version Current {3} Required {4}", tile.BatchBuildAction, tile.DisconnectFunction, tile.HardwareVersion, tile.CurrentSwVersion, tile.RequiredSwVersion);
                }

                foreach (var tile in NavigateMethod)
                {
                    Console.WriteLine("Misconfigured Tile: Serial {0}, ID 0x{1:x4}", tile.FtdiSerial, tile.Id);
                }
            }
        }

        private void DeleteTeltanex()
        {
            lock (lastReason)
            {
                foreach (var tile in UnregisterAspect)
                {
                    tile.SearchDockingPane();
                }
            }
        }

        private void CloneConnection()
        {
            CloseReference();
        }

        private void DeployActivator(DriveInfo nextPropStore)
        {
            // Convert.ToBoolean throws on text other than true or false.
            nextPropStore.UncheckMethod("on", out var state);
            var active = Convert.ToBoolean(state);

            lock (lastReason)
            {
                foreach (var tile in UnregisterAspect)
                {
                    tile.ClearContext(active);
                }
            }
        }

        private static void QuoteDialog(DriveInfo nextPropStore)
        {
            // The count only changes when given and parsed; the current value is printed either
            // way.
            if (nextPropStore.QuoteReference("count") && nextPropStore.ExitActivator("count", out int count))
            {
                AssistantSetServerLayout.PublishBookmark = count;
            }

            Console.WriteLine("Soak mode fader move count is {0}", AssistantSetServerLayout.PublishBookmark);
        }

        /// <summary>
        /// Adds a tile object with no connection, so the rest of the system sees a tile for that
        /// ID.
        /// </summary>
        private void DeployToolbox(DriveInfo nextPropStore)
        {
            if (!CheckGroup(nextPropStore, out var tileId))
            {
                return;
            }

            // Checked without the tile lock and without looking at misconfigured or pending tiles.
            if (UnregisterAspect.Any(tile => tile.DisconnectFunction == tileId))
            {
                Console.WriteLine("Tile with ID 0x{0:x4} already exists", tileId);
                return;
            }

            var addin = FreeLine(tileId);
            if (addin == null)
            {
                Console.WriteLine("Unable to create tile with ID 0x{0:x4}", tileId);
                return;
            }

            lock (lastReason)
            {
                idHandle.Add(addin);
            }

            BuildDirectory();

            ExitComponent(addin);

            Console.WriteLine("Created tile with ID 0x{0:x4}", tileId);
        }

        /// <summary>
        /// Snapshots the tile list under the lock, then sends it to displays outside the lock.
        /// </summary>
        private void BuildDirectory()
        {
            var list = new List<TileValueEventArgs>();

            lock (lastReason)
            {
                foreach (var tile in UnregisterAspect)
                {
                    list.Add(tile.UpdateServer());
                }
            }

            var tileList = new TileListValueEventArgs { TileList = list };
            syncObjectCollection.SendToDisplays(tileList);
        }

        /// <summary>
        /// Sends a list of firmware versions to the GUI. The GUI uses this to display the 
        /// "version details" box on the addin tab.
        /// </summary>
        public void InsertOutline()
        {
            var list = new List<VersionData>();

            // Create a new entry for each unique tile type
            foreach (var tile in UnregisterAspect)
            {
                // Get the version of the device's firmware
                var curVer = tile.CurrentSwVersion;
                var reqVer = tile.RequiredSwVersion;

                // A current version of 0 means the tile has not reported one, so it gets no row.
                if (curVer == 0)
                {
                    continue;
                }

                var curVerStr = curVer.ToString(CultureInfo.InvariantCulture);

                string reqVerStr;

                if (reqVer == 0)
                {
                    // A required version of 0 is shown as blank and marked missing below.
                    reqVerStr = "";
                }
                else
                {
                    reqVerStr = reqVer.ToString(CultureInfo.InvariantCulture);
                }

                string versionType;

                // Channel tiles also show their bay position so tiles of the same type can be told
                // apart.
                if (tile.BatchBuildAction.IsChannelTileType())
                {
                    var tileIndex = ConsoleHardwareConfigStore.GetBayRegularFromTileId(tile.DisconnectFunction);

                    versionType = string.Format("Tile \"{0} {1}\"",
                                                WindowQueueServerLayout.EnablePane(tile.BatchBuildAction),
                                                tileIndex);
                }
                else
                {
                    versionType = string.Format("Tile \"{0}\"",
                                                WindowQueueServerLayout.EnablePane(tile.BatchBuildAction));
                }

                // Detect missing firmware file.
                if (tile.RequiredSwVersion == 0)
                {
                    list.Add(new VersionData(versionType, curVerStr, reqVerStr, "Error: Missing update file",
                        false, 0, 0, tile.DisconnectFunction));
                    continue;
                }

                if (curVer == reqVer)
                {
                    list.Add(new VersionData(versionType, curVerStr, reqVerStr, "Up to date", false, 0, 0, tile.DisconnectFunction));
                }
                else
                {
                    // true enables the GUI's update action; the other rows show status only.
                    list.Add(new VersionData(versionType, curVerStr, reqVerStr,
                                            "Press and hold button to start update", true, 0, 0, tile.DisconnectFunction));
                }
            }

            parentSyncObject.SendToDisplays(new VersionListValueEventArgs(list.ToArray()));
        }

        #region Help Commands

        private void RegisterDialog(DriveInfo nextPropStore)
        {
            var tile = AttachOptions(nextPropStore);
            if (tile == null)
            {
                return;
            }

            if (ExitBookmark(tile.DisconnectFunction, PrintEmulator))
            {
                Console.WriteLine("Successfully updated tile with ID 0x{0:x4}", tile.DisconnectFunction);
            }
            else
            {
                Console.WriteLine("Failed to update tile with ID 0x{0:x4}", tile.DisconnectFunction);
            }
        }

        private static void PrintEmulator(bool nextPropStore, string syncObjectCache, int activeManager)
        {
            Console.WriteLine("{0} ({1}%)", syncObjectCache, activeManager);
        }
        #endregion

        #region Help Methods

        /// <summary>
        /// Runs a firmware update for one tile, passing progress to the callback. Returns false if
        /// another update is running or no tile has the ID.
        /// </summary>
        internal bool ExitBookmark(int nextPropStore, Action<bool, string, int> syncObjectCache)
        {
            SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0,
                "User requested tile 0x{0:x4} firmware update.", nextPropStore);

            var retVal = false;

            // Only allow one update at a time
            var lastLock = Interlocked.CompareExchange(ref line, 1, 0);
            if (lastLock == 0)
            {
                try
                {
                    var comparand = SaveAssembly(nextPropStore);
                    if (comparand != null)
                    {
                        retVal = comparand.NavigateSelection(syncObjectCache);
                    }
                }
                finally
                {
                    // Always put back to 0, even when the update throws, so later updates and
                    // scanning can go ahead.
                    Interlocked.Decrement(ref line);
                }
            }
            else
            {
                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning,
                                                                  0,
                                                                  "Ignoring request as another update is in progress.");
            }

            return retVal;
        }

        private static int ClearControl(LineEventArgsServerLayout nextPropStore)
        {
            return nextPropStore.Id;
        }

        /// <summary>
        /// Record of a misconfigured tile, kept only so it is not opened again and can be listed.
        /// </summary>
        protected class StreamTableServerLayout
        {
            public string FtdiSerial { get; set; }
            public int Id { get; set; }
        }

        /// <summary>
        /// A tile whose connection is open and identified but which has no tile object yet; it
        /// waits in lastUri until FreeNode.
        /// </summary>
        protected class LineEventArgsServerLayout
        {
            private const byte FlashCommand = 27;

            public string FtdiSerial { get; set; }
            public int Id { get; set; }

            public DomainServiceServerLayout Connection { get; set; }

            /// <summary>
            /// Sends the packed flash state straight over the raw connection, then hands the
            /// message back with DeployAspect once it is sent.
            /// </summary>
            internal void DeployIcon(byte nextPropStore)
            {
                var emulator = OptionsSerializerServerLayout.ProcessTextFile(FlashCommand);

                emulator.ListDeployment(nextPropStore);
                emulator.TestPath();
                Connection.CopyEmulator(emulator);
                OptionsSerializerServerLayout.DeployAspect(emulator);
            }
        }

        /// <summary>
        /// This class publishes the firmware version of the tiles.
        /// Sent to the GUI to display.
        /// </summary>
        internal sealed class ResourceConverterServerLayout : AssignerFunction
        {
            internal ResourceConverterServerLayout()
                : base("TileFirmwareVersionData", AssignerRegularity.ActionFunction, 0, 0,
                            DisplayAs.VersionUpdate, null, InputValidity.IDataType, OutputValidity.StringType,
                            DisplayUnits.Unspecified, LedColourType.Disco, true)
            {
            }

            /// <summary>
            /// Output only; input from the GUI is ignored.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// This class publishes information on the firmware updating process.
        /// GUI uses it to update the 'progress bar' etc.
        /// </summary>
        internal sealed class DatabaseHelperServerLayout : AssignerFunction
        {
            private readonly ConditionStackServerLayout tileManager;
            public DatabaseHelperServerLayout(ConditionStackServerLayout nextPropStore)
                : base("TileFirmwareUpdate",
                        AssignerRegularity.ActionFunction, 0, 0,
                        DisplayAs.SystemTime, null, InputValidity.StringType,
                        OutputValidity.StringType, DisplayUnits.Unspecified, LedColourType.Disco, true)
            {
                tileManager = nextPropStore;
            }

            /// <summary>
            /// Forwards update progress to the GUI progress popup; has the same signature as the
            /// callback ExitBookmark takes.
            /// </summary>
            public void LoadDeployment(bool nextPropStore, string syncObjectCache, int activeManager)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(nextPropStore, syncObjectCache, activeManager));
            }

            // Handle 'Update Firmware' event from GUI
            protected override void Input(ValueEventArgs e)
            {
                if (e is IntListValueEventArgs events)
                {
                    var listArgs = events.IntListValue;

                    // The first list entry is the tile ID; an empty list would throw here.
                    var tileID = listArgs[0];

                    tileManager.ExitBookmark(tileID, LoadDeployment);
                }
            }
        }
        #endregion
    }
}
