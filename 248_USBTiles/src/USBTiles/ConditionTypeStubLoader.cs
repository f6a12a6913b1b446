/*
 * Discovers USB tiles, opens them and keeps the set of live tile objects that the rest of the
 * console drives. After RegisterSymbol, a background thread enumerates FTDI devices with a backoff
 * delay and filters them by description. It opens and verifies each new serial and then either
 * builds a tile through the derived class's CloneDevice or, while a hardware config file is still
 * to be generated, parks it in pendingTiles until UpdateStream drains them. Brightness, backlight,
 * flash, lock, LED calibration and hibernation changes are fanned out to every tile under
 * rootWindow, a 20 ms timer refreshes registered meters, and updateInProgress admits one firmware
 * update at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Threading;
using System.Diagnostics;

using PRIRORA.CmdInterp;
using PRIRORA.FtdiComms;
using FTD2XX_NET;
using PRIRORA.NetworkTypes;

using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;

using PRIRORA.StatusBarLib;
using PRIRORA.TempestSerialProtocol;

namespace USBTiles
{

    public abstract class ConditionTypeStubLoader
    {
        /// <summary>
        /// Discovery keeps only devices whose FTDI description equals this text exactly.
        /// </summary>
        private const string TileDeviceDescription = "PRIRORA USB TILE";
        /// <summary>
        /// Vendor and product ids are checked only for watcher events; enumeration itself filters
        /// by description.
        /// </summary>
        private const int UsbTileVendorId = 0x0403;
        private const int UsbTileProductId = 0x6001;

        private static readonly SeverityTraceSource TileTrace = new SeverityTraceSource("TileManager", SourceLevels.Information, true, false);

        private const int ChannelFlashCommand = 132;
        private const int MeterUpdatePeriodMs = 20;                 // Period of the meter update timer
        private const double SmallScreenIntensityScale = 1.32;      // Scales the small screen brightness into a tile intensity

        public const LedColourType keywordsCount = LedColourType.C3000K;

        /// <summary>
        /// Holds Environment.TickCount widened to long; it is refreshed whenever a tile is opened
        /// or added, and UpdateStream waits until it has been quiet for its wait period.
        /// </summary>
        private long lastTileActivityTicks;                   // Atomic ms count when request made
        /// <summary>
        /// 0 when idle and 1 while EnableOptions runs an update; the discovery thread skips
        /// enumeration while it is nonzero.
        /// </summary>
        private long updateInProgress;                   // Atomic guard against multiple threads processing requests (used from member methods only)

        /// <summary>
        /// Keyed by FTDI serial; a serial listed here counts as already known, so the discovery
        /// thread does not reopen it.
        /// </summary>
        private readonly Dictionary<string, ConditionResolverStubLoader> misconfiguredTiles =
            new Dictionary<string, ConditionResolverStubLoader>();

        /// <summary>
        /// Opened and initialised devices held while ShouldGenerateHardwareConfigFile is true; the
        /// dictionary is also the lock for its own contents.
        /// </summary>
        private readonly Dictionary<string, ConfigEditorStubLoader> pendingTiles =
            new Dictionary<string, ConfigEditorStubLoader>();

        /// <summary>
        /// Live tile objects, guarded by rootWindow.
        /// </summary>
        private readonly List<ComponentTableStubLoader> tiles =
            new List<ComponentTableStubLoader>();

        private readonly List<DomainTokenStubLoader> meters =
            new List<DomainTokenStubLoader>();

        private readonly PartitionListStubLoader usbDeviceWatcher = Singleton<PartitionListStubLoader>.Instance;

        /// <summary>
        /// Created stopped in the constructor; RegisterSymbol and PrintVector(false) start it,
        /// PrintVector(true) stops it.
        /// </summary>
        private readonly Timer meterTimer; // Fires every n ms to update any tile meters
        private readonly object meterLock = new object();

        /// <summary>
        /// Lock object for the tiles list.
        /// </summary>
        protected readonly object rootWindow = new object();

        /// <summary>
        /// Auto-reset, so one Set releases one wait of the discovery thread and cuts its backoff
        /// delay short.
        /// </summary>
        private readonly EventWaitHandle searchEvent = new AutoResetEvent(false);
        /// <summary>
        /// Null unless tile hibernation is enabled in options; every use checks for null first.
        /// </summary>
        private readonly ControlStubLoader hibernationManager;

        /// <summary>
        /// Used by ReportTileList to send the snapshot of tile descriptions.
        /// </summary>
        private readonly AddinDesignerStubLoader tileInformationFunction = new AddinDesignerStubLoader("Tile Information", AssignerRegularity.InputOnly,
            0, 0);

        /// <summary>
        /// Assigned in RegisterSymbol before the discovery thread starts, because that thread
        /// enumerates through it.
        /// </summary>
        private PRIRORA.FtdiComms.ActivatorSetRegistryTree ftdiDevices;
        /// <summary>
        /// Set by OrderLine; the discovery thread clears it and resets its backoff to zero.
        /// </summary>
        private bool searchRequested;

        private readonly AddinOptionsStubLoader firmwareVersionFunction;
        private readonly ProjectStackStubLoader firmwareUpdateFunction;

        /// <summary>
        /// Receives the ids of all pending tiles in UpdateStream, before the hardware config file
        /// is loaded.
        /// </summary>
        protected abstract void ExitIcon(IEnumerable<int> tileIds);

        /// <summary>
        /// A null result makes CreateTile record the device as misconfigured, and makes
        /// FakeATileCommand print a failure.
        /// </summary>
        protected abstract ComponentTableStubLoader CloneDevice(int tileId);

        /// <summary>
        /// Maps the surface brightness value; OnSurfaceBrightnessChanged truncates the result to an
        /// int.
        /// </summary>
        protected abstract double ResolveDirectory(double value);

        protected ConditionTypeStubLoader()
        {
            // Config file generation is needed only when no hardware config file was loaded; while
            // true, discovered tiles are held in pendingTiles instead of being created.
            ShouldGenerateHardwareConfigFile = !ConsoleHardwareConfigStore.LoadedConfigurationFile;

            // Infinite due time and period keep the callback from firing until StartMeterTimer
            // runs.
            meterTimer = new Timer(MeterUpdateTimerCallback, null, Timeout.Infinite, Timeout.Infinite); // Fader manager timer instance

            // -1 means no brightness has been received yet; SearchComponent and UncheckReference
            // leave tiles untouched while a value is negative.
            SurfaceIntensity = -1;
            ScreenIntensity = -1;

            firmwareVersionFunction = new AddinOptionsStubLoader();
            firmwareUpdateFunction = new ProjectStackStubLoader(this);

            if (Options.Options.HasTileHibernation)
                hibernationManager = new ControlStubLoader();

            DatabaseManagerStubLoader.DetachTextFileAndTestStream();

            // RegisterSymbol returns early on the same condition, so without the driver no
            // discovery thread, meter timer or device watcher is started.
            if (!AssistantListRegistryTree.DetachBookmark)
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(ProcessUtil.IsOnAConsole
                    ? TraceEventType.Critical
                    : TraceEventType.Information, 0, "No FTDI driver detected. Fader tiles will not be discovered.");

            // Changes on this control reach OnTileCalibrationStateCtrlOnDisplayChanged and then
            // SetLedCalibration.
            var tileCalibrationStateCtrl = new AutoEventAssignerControl("TileCalibrationStateCtrl", AssignerRegularity.InputOnly, 0, 0);
            Assigner.TheAssigner.AssignByName(tileCalibrationStateCtrl, "TileCalibrationState", AssignerRegularity.InputOnly, 0,
                0, AssignerFunctionLocation.CoreNormal);
            tileCalibrationStateCtrl.DisplayChanged += OnTileCalibrationStateCtrlOnDisplayChanged;
        }

        /// <summary>
        /// Starts from the white backlight colour and is replaced by OnBacklightColourChanged.
        /// </summary>
        public static AspectDesignerStubLoader containerCollection = ViewOptionsStubLoader.DetachBookmark(BacklightColour.Backlight_White);

        protected bool ShouldGenerateHardwareConfigFile { get; set; }

        /// <summary>
        /// Only derived classes can set this; the base constructor does not.
        /// </summary>
        public static ConditionTypeStubLoader Instance { get; protected set; }

        // Returns all active tiles currently registered
        protected IEnumerable<ComponentTableStubLoader> DeleteSolution => tiles;
        // Returns all tiles currently in the misconfigured list
        protected IEnumerable<ConditionResolverStubLoader> OpenActivator => misconfiguredTiles.Values;

        public int SurfaceIntensity { get; protected set; }
        private int ScreenIntensity { get; set; }

        /// <summary>
        /// Raised by TileCreated with the new tile's AddResource result.
        /// </summary>
        public event EventHandler<TileValueEventArgs> nextFont;

        // Triggered whenever a tile is sucessfully created
        private void TileCreated(ComponentTableStubLoader tile)
        {
            // Copying the delegate to a local keeps an unsubscribe on another thread between the
            // null check and the call from causing a NullReferenceException.
            var evt = nextFont;
            evt?.Invoke(this, tile.AddResource());
        }

        // Triggered whenever a tile closed (removed or USB connection removed)
        private void TileClosed()
        {
        }

        /// <summary>
        /// The finalizer disposes the meter timer if one exists.
        /// </summary>
        ~ConditionTypeStubLoader()
        {
            if (meterTimer != null)
                meterTimer.Dispose();
        }

        // ReSharper disable ObjectCreationAsStatement
        public virtual void ExtractQueue()
        {
            // FindMenu is overridable, so derived classes can add commands before the group is
            // handed to DriveSerializer.
            var tileGroup = new SymbolScope("TILES", "Tile commands");
            FindMenu(tileGroup);

            Singleton<DriveSerializer>.Instance.InsertConditionAndTestStream(tileGroup);

            // Create calibrate faders assigner
            new IconProviderStubLoader("CalibrateFaders", AssignerRegularity.OutputOnly, 0, 0, this);
            // The brightness and backlight objects are built and not kept; what ties them to this
            // class is the handler each one is given.
            new ImageAttributeStubLoader(OnSurfaceBrightnessChanged, "SurfaceBrightnessCtrl", AssignerRegularity.InputOnly, 0, 0);
            new ImageAttributeStubLoader(OnSmallScreenBrightnessChanged, "SmallScreenBrightnessCtrl", AssignerRegularity.InputOnly, 0, 0);
            new EmulatorSerializerStubLoader(OnBacklightColourChanged, "BacklightColourCtrl", AssignerRegularity.InputOnly, 0, 0);
        }
        // ReSharper restore ObjectCreationAsStatement

        public void RegisterSymbol(ActivatorSetRegistryTree devices)
        {
            // The thread reads ftdiDevices, so it is assigned before the thread is started.
            ftdiDevices = devices;
            // Resets the activity clock so UpdateStream's quiet period counts from registration.
            lastTileActivityTicks = (long)Environment.TickCount;

            if (!AssistantListRegistryTree.DetachBookmark)
                return;

            // A background thread does not keep the process alive when the foreground threads
            // exit.
            var tileManagerThread = new Thread(OpenTilesThread) { IsBackground = true, Name = "USB Tile Manager OpenTilesThread" };
            StoreEventArgsStubLoader.QuoteOptions(tileManagerThread);
            tileManagerThread.Start();

            StartMeterTimer();      //setting up tile & meter timer

            Singleton<FlashThread>.Instance.Event += OnFlash;
            Singleton<NetworkInfoStubLoader>.Instance.InsertConfigAndTestStream();

            // Device change events go to OnUsbTileDeviceChangedEvent, which can only trigger a new
            // search.
            usbDeviceWatcher.DisposeDriveAndTestStream(OnUsbTileDeviceChangedEvent);
        }
        
        /// <summary>
        /// Blocks until discovery has been quiet, then creates any parked tiles. For example, with
        /// no tiles the clock starts at T and the loop would exit near T+15000; if a tile opens at
        /// T+8000, starting moves to T+8000 and the period drops to 10000, so the loop exits near
        /// T+18000.
        /// </summary>
        public void UpdateStream ()
        {

            if (AssistantListRegistryTree.DetachBookmark)
            {

                long starting = lastTileActivityTicks;
                // A shorter quiet period (10 s) applies once any tile is active or pending;
                // otherwise the period is 15 s.
                long waitPeriod = tiles.Count > 0 || pendingTiles.Count > 0 ? 10000L : 15000L;

                // Environment.TickCount is a signed millisecond count that wraps after about 24.9
                // days, so the elapsed time is taken as a wrapping difference.
                while (unchecked(Environment.TickCount - (int)starting) < waitPeriod)
                {
                    TileTrace.TraceEvent(TraceEventType.Information, 0, "Waiting for tiles to be found...");
                    Thread.Sleep(1000);
                    // Re-reading the activity time every second extends the wait each time another
                    // tile is opened.
                    starting = lastTileActivityTicks;
                    if (tiles.Count > 0 || pendingTiles.Count > 0)
                        waitPeriod = 10000L;
                }
                TileTrace.TraceEvent(TraceEventType.Information, 0, "Continuing after wait...");
            }
            // Holding the pendingTiles lock keeps the discovery thread from adding entries or
            // creating tiles while the parked set is drained.
            lock (pendingTiles)
            {
                if (ShouldGenerateHardwareConfigFile)
                {
                    // The flag is cleared inside the lock, so tiles found afterwards go straight
                    // to CreateTile instead of waiting in pendingTiles.
                    ShouldGenerateHardwareConfigFile = false;
                    // Order matters: the derived class receives the pending ids, then the config
                    // file is loaded, and only then are the tiles created.
                    ExitIcon(pendingTiles.Values.Select(GetId));
                    ConsoleHardwareConfigStore.LoadHardwareConfigFile(null);
                    foreach (ConfigEditorStubLoader configEditor in pendingTiles.Values)
                        CreateTile(configEditor);
                    pendingTiles.Clear();
                }
            }

        }

        /// <summary>
        /// Only poll-changed events for vendor 0x0403 and product 0x6001 request a search; all
        /// other events are ignored.
        /// </summary>
        void OnUsbTileDeviceChangedEvent(object sender, EventArrivedEventArgs args)
        {
            // Need to rebuild the entire list of tiles
            if (usbDeviceWatcher.RegisterAspectAndTestStream(args) != PartitionListStubLoader.WindowTypeStubLoader.PollChanged) return;
            int vendorId;
            int productId;
            usbDeviceWatcher.BatchBuildComponentAndTestStream(args, out vendorId, out productId);
            if (vendorId != UsbTileVendorId ||
                productId != UsbTileProductId) return;
            // No enumeration happens on the watcher's thread; the discovery thread is only woken.
            OrderLine();
        }

        /// <summary>
        /// Linear search by tile id under rootWindow; returns the first match or null.
        /// </summary>
        protected ComponentTableStubLoader ExitTreeNode(int tileId)
        {
            lock (rootWindow)
            {
                for (var i = 0; i < tiles.Count; ++i)
                    if (tiles[i].BatchBuildRegistry == tileId)
                        return tiles[i];
            }

            return null;
        }

        /// <summary>
        /// Same search as ExitTreeNode but keyed on the tile's FTDI serial, using an ordinal string
        /// comparison.
        /// </summary>
        private ComponentTableStubLoader FindTileByFtdiSerial(string serial)
        {
            lock(rootWindow)
            {
                for (var i = 0; i < tiles.Count; ++i)
                {
                    var ftdiSerial = tiles[i].UpdatePane;
                    if (ftdiSerial == serial)
                        return tiles[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Runs three steps in order: open, flush, verify as a tile. Any failure closes the
        /// connection with RebuildImage and returns null, so a caller never holds a half-open
        /// connection.
        /// </summary>
        private ToolbarScopeStubLoader OpenTileByFtdiSerial(string ftdiSerial)
        {
            TileTrace.TraceEvent(TraceEventType.Information, 0, "OpenTileByFtdiSerial: Attempting to open connection to device {0}", ftdiSerial);

            var tileConnection = new ToolbarScopeStubLoader(ftdiSerial, new FtdiCommsDriver());

            if (!tileConnection.QuoteSymbol())
            {
                TileTrace.TraceEvent(TraceEventType.Error, 0, "OpenTileByFtdiSerial: Failed to open connection to device {0}", ftdiSerial);
                tileConnection.RebuildImage();
                return null;
            }

            TileTrace.TraceEvent(TraceEventType.Information, 0, "OpenTileByFtdiSerial: Opened connection to device {0}", ftdiSerial);

            // Blocks the discovery thread for one second for each device being opened.
            Thread.Sleep(1000);

            if (!tileConnection.ProcessNetwork())
            {
                TileTrace.TraceEvent(TraceEventType.Error, 0, "OpenTileByFtdiSerial: Failed to flush connection to device {0}", ftdiSerial);
                tileConnection.RebuildImage();
                return null;
            }

            if (!ComponentTableStubLoader.ReplaceProject(tileConnection))
            {
                TileTrace.TraceEvent(TraceEventType.Error, 0, "OpenTileByFtdiSerial: Failed to verify device {0} as tile", ftdiSerial);
                tileConnection.RebuildImage();
                return null;
            }

            return tileConnection;
        }


        public void OrderLine()
        {
            // The flag is set before the event, so the woken thread sees the request and resets
            // its backoff.
            searchRequested = true;
            searchEvent.Set();
        }

        // ReSharper disable FunctionNeverReturns
        private void OpenTilesThread(object state)
        {
            // Runs the loop that polls and opens tiles for the life of the process.
            StoreEventArgsStubLoader.QuoteOptions();
            
            // Backoff counter. Right after a request wait is 0, so WaitOne(0) returns at once and
            // enumeration runs. The next four passes (wait 1 to 4) wait 5 s each, and from wait 5
            // onward each pass waits 30 s. OrderLine can end any wait early.
            var wait = 0;
            while (true)
            {
                if (searchRequested)
                {
                    searchRequested = false;
                    wait = 0;
                }
                else
                {
                    wait++;
                }

                int waitms;
                if (wait == 0)
                    waitms = 0;
                else if (wait < 5)
                    waitms = 5000;
                else
                    waitms = 30000;

                // The return value is ignored; a timeout and a signal both lead to an enumeration
                // pass.
                searchEvent.WaitOne(waitms);

                // While a firmware update holds updateInProgress, the whole pass is skipped and
                // the backoff keeps growing.
                var hibernate = Interlocked.Read(ref updateInProgress);
                if (hibernate == 0)
                {
                    try
                    {
                        FTDI.FT_DEVICE_INFO_NODE[] deviceInfoNodes;
                        var ftStatus = ftdiDevices.DetachBookmark(out deviceInfoNodes);
                        if (ftStatus != FTDI.FT_STATUS.FT_OK)
                        {
                            TileTrace.TraceEvent(TraceEventType.Error, 0, "OpenTilesThread: Failed to detect devices with {0}", ftStatus);
                        }
                        else
                        {
                            foreach (var deviceInfoNode in deviceInfoNodes)
                            {
                                if (deviceInfoNode == null || deviceInfoNode.Description != TileDeviceDescription) continue;

                                var serial = deviceInfoNode.SerialNumber;
                                // A serial counts as known if it is pending, misconfigured or
                                // already an active tile; only unknown serials are opened.
                                var alreadyKnown = pendingTiles.ContainsKey(serial) || misconfiguredTiles.ContainsKey(serial) || FindTileByFtdiSerial(serial) != null;
                                if (alreadyKnown)
                                    TileTrace.TraceEvent(TraceEventType.Verbose, 0, "OpenTilesThread: Existing tile {0} found", serial);
                                else
                                {
                                    // We need to open it then
                                    // If we have already opened this one e.g. it is in the init list, the open will
                                    // fail which is OK
                                    var configEditor = OpenTile(serial);
                                    if (configEditor == null)
                                    {
                                        TileTrace.TraceEvent(TraceEventType.Error, 0, "OpenTilesThread: Failed to open tile {0}", serial);
                                    }
                                    else
                                    {
                                        // The lock makes the choice between parking and creating
                                        // agree with UpdateStream, which clears the flag under the
                                        // same lock.
                                        lock (pendingTiles)
                                        {
                                            if (ShouldGenerateHardwareConfigFile)
                                                pendingTiles.Add(serial, configEditor);
                                            else
                                                CreateTile(configEditor);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        TileTrace.TraceEvent(TraceEventType.Error, 0, "OpenTilesThread: Exception: {0}", exception);
                        // Rethrowing ends the discovery thread; otherwise the error is only logged
                        // and the loop carries on.
                        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                            throw;
                    }
                }
            }
        }
        // ReSharper restore FunctionNeverReturns

        private ConfigEditorStubLoader OpenTile(string ftdiSerial)
        {
            TileTrace.TraceEvent(TraceEventType.Information, 0, "OpenTile: Tile {0} found. Opening...", ftdiSerial);
            // The serial is recorded first so that CreateTile can file the device under it if it
            // turns out to be misconfigured.
            var configEditor = new ConfigEditorStubLoader { FtdiSerial = ftdiSerial };

            configEditor.Connection = OpenTileByFtdiSerial(ftdiSerial);

            if (configEditor.Connection == null)
            {
                TileTrace.TraceEvent(TraceEventType.Error, 0, "OpenTile: OpenTileByFtdiSerial for tile {0} failed", ftdiSerial);
                return null;
            }
            TileTrace.TraceEvent(TraceEventType.Information, 0, "OpenTile: Connection to tile {0} now open", ftdiSerial);

            // An id of 0 counts as a failed read, and the connection is closed.
            configEditor.Id = ComponentTableStubLoader.TestOutline(configEditor.Connection);
            if (configEditor.Id == 0)
            {
                TileTrace.TraceEvent(TraceEventType.Error, 0, "OpenTile: Failed to read tile {0} id", ftdiSerial);
                configEditor.Connection.RebuildImage();
                return null;
            }
            TileTrace.TraceEvent(TraceEventType.Information, 0, "OpenTile: Tile {0} identified with id 0x{1:x4}", ftdiSerial, configEditor.Id);

            var bResult = ComponentTableStubLoader.EnableOptions(configEditor.Connection);

            if (!bResult)
            {
                TileTrace.TraceEvent(TraceEventType.Error, 0, "OpenTile: Failed to initialise tile 0x{0:x4}", configEditor.Id);
                configEditor.Connection.RebuildImage();
                return null;
            }
            TileTrace.TraceEvent(TraceEventType.Information, 0, "OpenTile: Tile 0x{0:x4} initialised", configEditor.Id);

            // Marks activity so that UpdateStream keeps waiting while tiles are still being
            // opened.
            lastTileActivityTicks = (long)Environment.TickCount;
            return configEditor;
        }

        /// <summary>
        /// When a tile with this id already exists, CreateTile reattaches the new connection if the
        /// tile no longer reports itself open, and otherwise closes the new connection. An unknown
        /// id is passed to CloneDevice, and a null result records the device as misconfigured.
        /// </summary>
        private void CreateTile(ConfigEditorStubLoader configEditor)
        {
            var tile = ExitTreeNode(configEditor.Id);
            if (tile != null)
            {
                lock (rootWindow)
                {
                    // If the existing tile still reports itself open, the new connection is closed
                    // and the duplicate is only logged.
                    if (!tile.AllocatePath())
                    {
                        // Something that was previously in existence has come back
                        TileTrace.TraceEvent(TraceEventType.Information, 0, "CreateTile: Reopened closed tile id 0x{0:x4}", tile.BatchBuildRegistry);
                        // Transfer over the connection object
                        tile.PrintVector(configEditor.Connection);
                        // A reopened tile is configured with isNew false, so DeleteAssembly(true)
                        // is not repeated.
                        ConfigureTile(tile, false);
                        TileTrace.TraceEvent(TraceEventType.Information, 0, "CreateTile: reporting new update list");
                        AllocateOptions();
                    }
                    else
                    {
                        TileTrace.TraceEvent(TraceEventType.Error, 0, "CreateTile: Ignoring already opened tile id 0x{0:x4}", tile.BatchBuildRegistry);
                        configEditor.Connection.RebuildImage();
                    }
                }
            }
            else
            {
                TileTrace.TraceEvent(TraceEventType.Information, 0, "CreateTile: No tile with id 0x{0:x4} exists yet. Creating one...", configEditor.Id);
                tile = CloneDevice(configEditor.Id);
                if (tile == null)
                {
                    TileTrace.TraceEvent(TraceEventType.Error, 0, "CreateTile: Unable to create new tile with id 0x{0:x4}", configEditor.Id);
                    // Dictionary.Add throws on a duplicate serial; the discovery thread's
                    // alreadyKnown check keeps a misconfigured serial from coming back here.
                    misconfiguredTiles.Add(configEditor.FtdiSerial,
                        new ConditionResolverStubLoader { FtdiSerial = configEditor.FtdiSerial, Id = configEditor.Id });
                    // The connection is closed because the misconfigured record keeps only the
                    // serial and id.
                    configEditor.Connection.RebuildImage();
                    ServerDictionaryRegistryTree.BuildGroupAndTestStream(new ErrorMsgEventArgs("Misconfigured tile detected.", 15));
                    return;
                }
                TileTrace.TraceEvent(TraceEventType.Information, 0, "CreateTile: Created new tile id 0x{0:x4}, type {1}", configEditor.Id, tile.AttachNode);

                // Transfer over the connection object
                tile.PrintVector(configEditor.Connection);
                // CleanOptions runs only for newly built tiles, after the connection is attached
                // and before configuration.
                tile.CleanOptions(); 

                ConfigureTile(tile, true);
                TileTrace.TraceEvent(TraceEventType.Information, 0, "CreateTile: Connected and initialised tile id 0x{0:x4}, h/w ver {1}, s/w current ver {2}, required ver {3}",
                    configEditor.Id, tile.HardwareVersion, tile.CurrentSwVersion, tile.RequiredSwVersion);
                // Adding the tile and marking activity together under rootWindow keeps lookups and
                // UpdateStream's wait consistent with the list.
                lock (rootWindow)
                {
                    tiles.Add(tile);
                    lastTileActivityTicks = (long)Environment.TickCount;
                }

                // Only tiles that are PluginInvokerStubLoader instances are passed to the
                // hibernation manager.
                if (hibernationManager != null)
                {
                    var hardware = tile as PluginInvokerStubLoader;
                    if (hardware != null)
                        hibernationManager.DisconnectDialog(hardware);
                }

                TileTrace.TraceEvent(TraceEventType.Information, 0, "CreateTile: reporting new tile list");
                // The tile list goes to displays first, then nextFont fires, then the firmware
                // version list is refreshed.
                ReportTileList();
                TileCreated(tile);
                TileTrace.TraceEvent(TraceEventType.Information, 0, "CreateTile: reporting new update list");
                AllocateOptions();
            }

        }

        private void ConfigureTile(ComponentTableStubLoader tile, bool isNew)
        {
            // RebuildToolbar runs first, then CloneServer applies the stored settings;
            // DeleteAssembly(true) is called only for new tiles.
            tile.RebuildToolbar();
            CloneServer(tile);
            if (isNew)
                tile.DeleteAssembly(true);
        }

        protected virtual void CloneServer(ComponentTableStubLoader tile)
        {
            // Applies the stored surface and small screen intensities, skipping either one while
            // it is still -1, then calls FreeDevice. Tiles that are PluginInvokerStubLoader
            // instances are also handed to the hibernation manager.
            SearchComponent(tile);
            UncheckReference(tile);
            tile.FreeDevice();

            if (hibernationManager != null)
            {
                if (tile is PluginInvokerStubLoader)
                    hibernationManager.QuoteSymbol((PluginInvokerStubLoader)tile);
            }
        }

        private void OnSurfaceBrightnessChanged(double value)
        {
            // Storing the value lets tiles created later receive it through CloneServer.
            SurfaceIntensity = (int) ResolveDirectory(value);
            lock (rootWindow)
            {
                foreach (var  tile in DeleteSolution)
                    SearchComponent(tile);
            }
        }

        protected void SearchComponent(ComponentTableStubLoader tile)
        {
            if (SurfaceIntensity < 0) return;
            // The cast keeps only the low 16 bits, so a value above 65535 wraps.
            tile.EditSelection((ushort) SurfaceIntensity);
        }


        private void OnSmallScreenBrightnessChanged(double value)
        {
            // For example, a value of 50 gives 66.0, which rounds to 66; a value of 10 gives 13.2,
            // which rounds to 13.
            ScreenIntensity = (int) Math.Round(value * SmallScreenIntensityScale);
            lock (rootWindow)
            {
                foreach (var tile in DeleteSolution)
                    UncheckReference(tile);
            }
        }

        protected void UncheckReference(ComponentTableStubLoader tile)
        {
            // Only tiles whose type has a small screen are given the screen intensity.
            if (ScreenIntensity >= 0 && tile.AttachNode.HasSmallScreen())
                tile.OpenPage((ushort) ScreenIntensity);
        }

        /// <summary>
        /// Static, so subscribers need no manager instance; it is raised after containerCollection
        /// has been replaced.
        /// </summary>
        public static event EventHandler syncObjectInitialized;
        private void RaiseBacklightColourChanged()
        {
            var ev = syncObjectInitialized;
            ev?.Invoke(this, EventArgs.Empty);
        }

        private void OnBacklightColourChanged(BacklightColour colour)
        {
            // The new colour data is stored before the event fires, so handlers read the updated
            // value.
            containerCollection = ViewOptionsStubLoader.DetachBookmark(colour);
            RaiseBacklightColourChanged();
        }

        private void OnFlash(FlashThread.FlashData flashData)
        {
            // Bit 0 carries the fast flash and bit 1 the slow flash; fast on with slow off gives
            // 1, and both on give 3.
            byte flash = (byte)((flashData.FastFlashOn ? 1 : 0) | (flashData.SlowFlashOn ? 2 : 0));

            lock(rootWindow)
            {
                foreach (var toolbar in DeleteSolution)
                    toolbar.CopyReference(flash);
            }
            lock (pendingTiles)
            {
                // Pending tiles have no tile object yet, so the flash state is sent straight over
                // their open connection.
                foreach (var configEditor in pendingTiles.Values)
                    configEditor.JoinAspect(flash);
            }
        }

        public void BatchBuildProject(DomainTokenStubLoader meter)
        {
            // Meters are only ever added; each one is refreshed by every timer tick.
            lock(meterLock)
                meters.Add(meter);
        }
        
        /// <summary>
        /// Runs on a thread-pool timer every 20 ms. Ticks can overlap, and meterLock makes them
        /// take turns walking the meter list.
        /// </summary>
        private void MeterUpdateTimerCallback(Object state)
        {
            try
            {
                StoreEventArgsStubLoader.SplitStore("MeterUpdateTimerCallback");
                lock (meterLock)
                {
                    foreach (var meter in meters)
                        meter.EditReference();
                }
            }
            catch (Exception exception)
            {
                TileTrace.TraceEvent(TraceEventType.Error, 0, "MeterUpdateTimerCallback failed with {0}", exception);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                // In finally, so the SplitStore call is paired with DisconnectDialog even when a
                // meter throws.
                StoreEventArgsStubLoader.DisconnectDialog();
            }
        }

        private void StartMeterTimer()
        {
            // A due time of 0 fires the first refresh immediately, then every MeterUpdatePeriodMs.
            meterTimer.Change(0, MeterUpdatePeriodMs);
        }

        private void StopMeterTimer()
        {
            meterTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        // Start lock (enable) remote control of tile faders
        public void DisposeDatabase()
        {
            SetTilesLocked(true);
        }

        // Stop lock (enable) remote control of tile faders
        public void ToggleConfig()
        {
            SetTilesLocked(false);
        }

        private void SetTilesLocked(bool locked)
        {
            // EnableResource is applied to each tile under rootWindow.
            lock (rootWindow)
            {
                foreach (var tile in DeleteSolution)
                    tile.EnableResource(locked);
            }
        }

        /// <summary>
        /// True stops the meter timer, tells the hibernation manager SortForm(false) and puts each
        /// tile into SplitBuilder(true); false reverses all three.
        /// </summary>
        public void PrintVector(bool hibernate)
        {
            if (hibernate) StopMeterTimer();
            else StartMeterTimer();
            if (hibernationManager != null) hibernationManager.SortForm(!hibernate);
            foreach (var tile in DeleteSolution)
                tile.SplitBuilder(hibernate);
        }

        public void GenerateReference()
        {
            lock(rootWindow)
            {
                // Used by the CAL command; each tile gets DeleteAssembly(false), whereas only new
                // tiles get DeleteAssembly(true) in ConfigureTile.
                foreach (var tile in DeleteSolution)
                    tile.DeleteAssembly(false);
            }
        }

        // Derived classes overriding this should call the base class implementation first
        protected virtual void FindMenu(SymbolScope tileGroup)
        {
            // Each command pairs a name, help text, handler and optional argument descriptor;
            // Update and FakeATile take "Tile ID", calLED takes "on" and SoakModeFaderMoveCount
            // takes "count".
            tileGroup.HideMethod(new TeltanexScope("Search", "Search for tiles.", SearchCommand));
            tileGroup.HideMethod(new TeltanexScope("ShowTiles", "Show all detected tiles.", ShowTilesCommand));
            tileGroup.HideMethod(new TeltanexScope("ShowControls", "Show all detected tile controls.", ShowControlsCommand));
            tileGroup.HideMethod(new TeltanexScope("CAL", "Calibrate faders.", CalibrateCommand));
            tileGroup.HideMethod(new TeltanexScope("Lock", "Lock the tiles.", DisposeDatabase));
            tileGroup.HideMethod(new TeltanexScope("Unlock", "Unlock the tiles.", ToggleConfig));
            tileGroup.HideMethod(new TeltanexScope("Update", "Update a tile's firmware.", UpdateCommand, 
                new ComponentCollection ("Tile ID", "Hex ID of the tile in the form 0x1234.")));
            tileGroup.HideMethod(new TeltanexScope("calLED", "Calibrate RGB LED colours.", CalibrateLedsCommand,
                new ComponentCollection("on", "true or false.")));
            tileGroup.HideMethod(new TeltanexScope("SoakModeFaderMoveCount", "Sets/gets how many soak mode colour changes before the fader moves.",
                SoakModeFaderMoveCountCommand, new PathHelper("count", "How many soak mode colour changes before the fader moves.")));
            tileGroup.HideMethod(new TeltanexScope("FakeATile", "Tricks the system into thinking there is a physical tile attached.", FakeATileCommand,
                new ComponentCollection("Tile ID", "Hex ID of the tile in the form 0x1234.")));
        }

        /// <summary>
        /// Strips every "0x" and parses the rest as hex, so "0x1A2B" becomes "1A2B" and then 6699.
        /// An uppercase "0X" is not stripped, and HexNumber rejects it. The out value is 0 on any
        /// failure.
        /// </summary>
        private static bool TryParseTileId(IconDesigner args, out int tileIdValue)
        {
            tileIdValue = 0;
            string tileId;
            if (!args.QuoteOptions("Tile ID", out tileId))
            {
                Console.WriteLine(@"Please specify a tile ID.");
                return false;
            }

            tileId = tileId.Replace("0x", "");
            if (!int.TryParse(tileId, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out tileIdValue))
            {
                Console.WriteLine(@"Please specify a valid tile ID of the form 0x1234.");
                return false;
            }

            return true;
        }


        /// <summary>
        /// A console message is printed for a parse failure or a missing tile, and the result is
        /// null in both cases.
        /// </summary>
        protected ComponentTableStubLoader OrderIcon(IconDesigner args)
        {
            int tileId;
            if (!TryParseTileId(args, out tileId))
                return null;

            var tile = ExitTreeNode(tileId);

            if (tile == null)
                Console.WriteLine(@"Could not find a tile with ID 0x{0:x4}", tileId);

            return tile;
        }

        private void SearchCommand()
        {
            OrderLine();
        }

        private void ShowTilesCommand()
        {
            lock (rootWindow)
            {
                // The misconfigured tiles are listed after the active ones, with only their serial
                // and id.
                foreach (var tile in DeleteSolution)
                    Console.WriteLine(@"Tile: Type {0}, ID 0x{1:x4}, Hardware Version {2}, Firmware Version Current {3} Required {4}",
                    tile.AttachNode, tile.BatchBuildRegistry, tile.HardwareVersion, tile.CurrentSwVersion, tile.RequiredSwVersion);
                foreach (var tile in OpenActivator)
                    Console.WriteLine(@"Misconfigured Tile: Serial {0}, ID 0x{1:x4}", tile.FtdiSerial, tile.Id);
            }
        }

        private void ShowControlsCommand()
        {
            lock(rootWindow)
            {
                foreach (var tile in DeleteSolution)
                    tile.ReplaceMenuItem();
            }
        }

        private void CalibrateCommand()
        {
            GenerateReference();
        }

        private void CalibrateLedsCommand(IconDesigner args)
        {
            string onoff;
            args.QuoteOptions("on", out onoff);
            // Convert.ToBoolean accepts "true" or "false" in any case, returns false for null and
            // throws FormatException for any other text.
            bool on = Convert.ToBoolean(onoff);
            SetLedCalibration(on);
        }

        private void OnTileCalibrationStateCtrlOnDisplayChanged(object sender, ValueEventArgs e)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null) return;
            // Any LED status other than Off turns calibration on; arguments that are not
            // LedValueEventArgs are ignored.
            var calibrate = ledValueEventArgs.LedStatus != LedStatus.Off;
            SetLedCalibration(calibrate);
        }

        private void SetLedCalibration(bool calibrate)
        {
            lock(rootWindow)
            {
                foreach (var tile in DeleteSolution)
                    tile.AttachOutline(calibrate);
            }
            // The derived-class hook runs after the rootWindow lock is released.
            DetachDrive(calibrate);
        }

        protected virtual void DetachDrive(bool calibrate)
        {
            // noop
        }

        private static void SoakModeFaderMoveCountCommand(IconDesigner args)
        {
            // The value is set only when a count is supplied and parses; the current value is
            // printed either way.
            if (args.LoadControl("count"))
            {
                int iPwmp;
                if (args.DisconnectDialog("count", out iPwmp))
                    DatabaseManagerStubLoader.ProcessAndTestStream = iPwmp;
            }

            Console.WriteLine(@"Soak mode fader move count is {0}", DatabaseManagerStubLoader.ProcessAndTestStream);
        }

        /// <summary>
        /// The id is a field, not a property, so TryParseTileId can fill it as an out argument, and
        /// Matches can serve as the predicate for Any.
        /// </summary>
        private sealed class TileIdMatcher
        {
            public int TileId;

            public bool Matches(ComponentTableStubLoader tile)
            {
                return tile.BatchBuildRegistry == TileId;
            }
        }

        private void FakeATileCommand(IconDesigner args)
        {
            var matcher = new TileIdMatcher();
            if (!TryParseTileId(args, out matcher.TileId))
                return;
            // Don't add it if it already exists
            if (DeleteSolution.Any(matcher.Matches))
            {
                Console.WriteLine(@"Tile with ID 0x{0:x4} already exists", matcher.TileId);
                return;
            }
            // A faked tile gets no connection, no ConfigureTile and no activity time stamp; it is
            // only added to the list and reported.
            var tile = CloneDevice(matcher.TileId);
            if (tile == null)
            {
                Console.WriteLine(@"Unable to create tile with ID 0x{0:x4}", matcher.TileId);
                return;
            }
            lock(rootWindow) 
                tiles.Add(tile);
            ReportTileList();
            TileCreated(tile);
            Console.WriteLine(@"Created tile with ID 0x{0:x4}", matcher.TileId);
        }



        private void ReportTileList()
        {
            var tileValues = new List<TileValueEventArgs>();
            // The snapshot is built under rootWindow and sent to displays after the lock is
            // released.
            lock(rootWindow)
            {
                foreach (var tile in DeleteSolution)
                    tileValues.Add(tile.AddResource());
            }
            var tileList = new TileListValueEventArgs{ TileList = tileValues};
            tileInformationFunction.SendToDisplays(tileList);
        }

        public void AllocateOptions()
        {
            var udl = new List<VersionData>();
            // Tiles reporting a current version of 0 are left out. A required version of 0 gives
            // an empty new-version text and a missing-file status, equal versions give "Up to
            // date", and any other pair (for example current 12, required 14) is marked updatable.
            foreach (var tile in DeleteSolution)
            {
                var currentVer = tile.CurrentSwVersion;
                var requiredVer = tile.RequiredSwVersion;
                if (currentVer == 0) continue;
                var sVer = currentVer.ToString(CultureInfo.InvariantCulture);
                string sNewVer = requiredVer == 0 ? "" : requiredVer.ToString(CultureInfo.InvariantCulture);

                string name;
                if (tile.AttachNode.IsChannelTileType())
                {
                    // Channel tiles also show the bay that the config store maps to their tile id.
                    var globalBay = ConsoleHardwareConfigStore.GetBayRegularFromTileId(tile.BatchBuildRegistry);
                    name = $"Tile \"{PackageSiteStubLoader.ConnectWindow(tile.AttachNode)} {globalBay}\"";
                }
                else
                    name = $"Tile \"{PackageSiteStubLoader.ConnectWindow(tile.AttachNode)}\"";

                if (tile.RequiredSwVersion == 0) udl.Add(new VersionData(name, sVer, sNewVer, "Error: Missing update file", false, 0, 0, tile.BatchBuildRegistry));
                else if (currentVer == requiredVer) udl.Add(new VersionData(name, sVer, sNewVer, "Up to date", false, 0, 0, tile.BatchBuildRegistry));
                else udl.Add(new VersionData(name, sVer, sNewVer, "Press and hold button to start update", true, 0, 0, tile.BatchBuildRegistry));
            }

            firmwareVersionFunction.SendToDisplays(new VersionListValueEventArgs(udl.ToArray()));
        }

        private void UpdateCommand(IconDesigner args)
        {
            var tile = OrderIcon(args);
            if (tile == null)
                return;
            // Runs the update on the console thread and prints progress lines until it finishes.
            if (EnableOptions(tile.BatchBuildRegistry, ReportUpdateProgress))
                Console.WriteLine(@"Successfully updated tile with ID 0x{0:x4}", tile.BatchBuildRegistry);
            else
                Console.WriteLine(@"Failed to update tile with ID 0x{0:x4}", tile.BatchBuildRegistry);
        }

        private static void ReportUpdateProgress(bool visible, string message, int progress)
        {
            Console.WriteLine(@"{0} ({1}%)", message, progress);
        }

        internal bool EnableOptions(int tileId, Action<bool, string, int> progress)
        {
            PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "User requested tile 0x{0:x4} firmware update.", tileId);
            bool result = false;
            // Only a caller that moves the flag from 0 to 1 runs the update; others get false at
            // once with a warning. The result is also false when no tile has that id.
            var hibernate = Interlocked.CompareExchange(ref updateInProgress, 1, 0);
            if (hibernate == 0)
            {
                try
                {
                    var tile = ExitTreeNode(tileId);
                    if (tile != null)
                        result = tile.AttachPath(progress);
                }
                finally
                {
                    // The flag is reset in finally, so an exception in AttachPath does not block
                    // later updates or discovery.
                    Interlocked.Decrement(ref updateInProgress);
                }
            }
            else
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
            return result;
        }

        private static int GetId(ConfigEditorStubLoader configEditor)
        {
            return configEditor.Id;
        }

        /// <summary>
        /// Record of a device whose id CloneDevice could not map; it keeps only the serial and id,
        /// because its connection has been closed.
        /// </summary>
        protected class ConditionResolverStubLoader
        {
            private string serial;
            private int id;

            public string FtdiSerial
            {
                get => serial;
                set => serial = value;
            }

            public int Id
            {
                get => id;
                set => id = value;
            }
        }

        /// <summary>
        /// Holds an opened and initialised connection between OpenTile and CreateTile, or while the
        /// device waits in pendingTiles; CreateTile hands the connection to the tile through
        /// PrintVector.
        /// </summary>
        protected class ConfigEditorStubLoader
        {
            private string serial;
            private int id;
            private ToolbarScopeStubLoader connection;

            public string FtdiSerial
            {
                get => serial;
                set => serial = value;
            }

            public int Id
            {
                get => id;
                set => id = value;
            }

            public ToolbarScopeStubLoader Connection
            {
                get => connection;
                set => connection = value;
            }

            internal void JoinAspect(byte flash)
            {
                // The buffer is obtained from PluginTokenStubLoader.ListMemory, filled with the
                // flash byte, sent over the connection and passed back to
                // PluginTokenStubLoader.SplitStub.
                var delegateList = PluginTokenStubLoader.ListMemory(27);
                delegateList.OrderLine(flash);
                delegateList.SearchComponent();
                Connection.DisposeDirectory(delegateList);
                PluginTokenStubLoader.SplitStub(delegateList);
            }
        }

        /// <summary>
        /// Output-only function that AllocateOptions uses to send the firmware version list; input
        /// to it is ignored.
        /// </summary>
        internal sealed class AddinOptionsStubLoader : AssignerFunction
        {
            internal AddinOptionsStubLoader() : base("TileFirmwareVersionData", AssignerRegularity.OutputOnly, 0, 0,
                DisplayAs.VersionList, null, InputValidity.Unknown, OutputValidity.Unknown, DisplayUnits.None,
                LedColourType.Off, true)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Function that starts firmware updates from displays, with progress shown as popup
        /// values.
        /// </summary>
        internal sealed class ProjectStackStubLoader : AssignerFunction
        {
            private readonly ConditionTypeStubLoader tileManager;

            public ProjectStackStubLoader(ConditionTypeStubLoader manager) :
                base("TileFirmwareUpdate", AssignerRegularity.OutputOnly, 0, 0, DisplayAs.Description, null,
                    InputValidity.OptionalInput, OutputValidity.Unknown, DisplayUnits.None, LedColourType.Off, true)
            {
                tileManager = manager;
            }

            public void SortStoreAndTestStream(bool visible, string message, int progress)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(visible, message, progress));
            }

            protected override void Input(ValueEventArgs e)
            {
                // The first entry of the int list is taken as the tile id, and the update runs on
                // the thread that delivered the input.
                var intv = e as IntListValueEventArgs;
                if (intv != null)
                {
                    var intList = intv.IntListValue;
                    var id = intList[0];
                    tileManager.EnableOptions(id, SortStoreAndTestStream);
                }
            }
        }

    }

}
