/*
 * Finds, opens and drives USB tile modules through the FTDI driver. A background search thread
 * polls the device list and opens each new device whose description matches. It verifies and
 * identifies the device, builds the tile object for its type, restores the stored brightness and
 * contrast settings and adds the tile to a shared list. Control callbacks, flash events, console
 * commands and firmware update requests all walk that list under the generatorToken lock. The
 * constructor must find the driver DLL before anything else is set up, and ReduceConnection must
 * then be called once to create the controls, start the search thread and start the periodic
 * timer. IncreaseImage lets a caller block until discovery has settled, and device removal events
 * wake the search thread early.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using PRIRORA.CmdInterp;
using FTD2XX_NET;
using Project;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.ModalDialog;
using PRIRORA.UtilsLib;
using USBUtils;
using Object = System.Object;

namespace USBTiles
{
    /// <summary>
    /// One shared instance through Singleton owns the open tile list, the search thread, the
    /// periodic timer and the stored user settings that are pushed to every tile.
    /// </summary>
    public class BuilderSettingsAspectToken : Singleton<BuilderSettingsAspectToken>
    {
        /// <summary>
        /// Raised once for each newly created tile, carrying that tile's JoinXmlFile value. A
        /// closed tile that is reopened does not raise it.
        /// </summary>
        public event EventHandler<TileValueEventArgs> generatorDisposed;

        /// <summary>
        /// Copies the delegate to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot cause a null reference.
        /// </summary>
        private void PrintOutline(TemplateInfoAspectToken queryID)
        {
            EventHandler<TileValueEventArgs> tileAdded =
                generatorDisposed;

            tileAdded?.Invoke(this, queryID.JoinXmlFile());
        }

        #region Finaliser
        /// <summary>
        /// The timer is null when the constructor returned early because the driver was missing,
        /// hence the null-conditional dispose.
        /// </summary>
        ~BuilderSettingsAspectToken()
        {
            fontInstance?.Dispose();
        }
        #endregion

        #region Private and protected
        /// <summary>
        /// Compared exactly against each FTDI device's Description in the search loop. Only devices
        /// with this description are treated as tiles.
        /// </summary>
        private const string propStoreCount = "PRIRORA USB TILE";
        /// <summary>
        /// With wrapperPosition, this forms the id pair that CheckView compares with the two ids
        /// read from a device event. Only when both match does a rescan start.
        /// </summary>
        private const int wrapperCache = 0x0403;
        private const int wrapperPosition = 0x6001;
        /// <summary>
        /// Upper clamp for the contrast value in AllocateMethod, the same top value that
        /// messageList reaches for an input of 100.
        /// </summary>
        private const int valuesHeader = 255;
        private const int activeValues = 66*2;
        private const int currentHandler = 4095;
        private const int wrapperID = 6;
        /// <summary>
        /// Scale factor applied by OrderBitmap before rounding. An input of 100 gives 22, which
        /// becomes 132 after the multiply.
        /// </summary>
        private const double urlList = 0.22;

        /// <summary>
        /// Maps a 0 to 100 control value onto 0 to 132 for the small screen brightness. For
        /// example, 50 gives 66.
        /// </summary>
        private const double variableLength = 132/100.0;
        /// <summary>
        /// Maps 0 to 100 onto 0 to 4095 for the lights brightness. For example, 50 gives 2047.5,
        /// and Math.Round's default round-to-even turns that into 2048.
        /// </summary>
        private const double nextOutput = 4095/100.0;
        /// <summary>
        /// Maps 0 to 100 onto 0 to 255 for the contrast. For example, 50 gives 127.5, which rounds
        /// to 128.
        /// </summary>
        private const double messageList = 255/100.0;
        private const int sessionCollection = 2;
        private const int uriAvailable = 60;
        /// <summary>
        /// Period in milliseconds of the timer that RemoveDatabase starts.
        /// </summary>
        private const int userDataInstance = 20;
        public const LedColourType captionSet = LedColourType.Rgb;
        /// <summary>
        /// Current backlight colour, starting from the dim setting. OrderProcess replaces it and
        /// then raises versionHeader, so handlers can read the new value from here.
        /// </summary>
        public static ControlDesignerAspectToken userDataHeader = PartitionSiteAspectToken.ReduceSelection(BacklightColour.Dim);

        /// <summary>
        /// Scales the input, rounds it and then multiplies by wrapperID, so every result is a
        /// multiple of 6. For example, 50 gives 11 × 6 = 66 and 100 gives 22 × 6 = 132.
        /// </summary>
        private static double OrderBitmap(double queryID)
        {
            return Math.Round(queryID*urlList)*wrapperID;
        }

        /// <summary>
        ///   Trace TraceSource
        /// </summary>
        private static readonly SeverityTraceSource queryID =
            new SeverityTraceSource("TileManager", true);

        /// <summary>
        /// Evaluated once at type initialisation: 11.5 × 0.22 = 2.53, which rounds to 3, and 3 × 6
        /// gives 18.
        /// </summary>
        public static readonly ushort previousCategory = (ushort) (OrderBitmap(11.5));

        /// <summary>
        ///   List of open tiles
        /// </summary>
        private readonly List<TemplateInfoAspectToken> previousFilter = new List<TemplateInfoAspectToken>();

        /// <summary>
        ///   Time when a tile was last found or opened
        /// </summary>
        private long messageSet;

        /// <summary>
        /// While true, the search thread still wakes on schedule but skips enumeration. CheckNode
        /// sets it for the length of a firmware update.
        /// </summary>
        private bool nextOptions;

        /// <summary>
        /// Entries registered through ShowMenuItem. Each timer tick calls ChangeToolbar on every
        /// entry, and colorInstance guards the list.
        /// </summary>
        private readonly List<ConnectionDictionaryAspectToken> lockLength = new List<ConnectionDictionaryAspectToken>();

        /// <summary>
        /// Source of device events. ReduceConnection registers CheckView with it, and CheckView
        /// asks it to classify each event and read its ids.
        /// </summary>
        private readonly ConditionTokenAspectToken valuesAvailable = Singleton<ConditionTokenAspectToken>.Instance;

        /// <summary>
        /// colorInstance guards lockLength. generatorToken guards the tile list and messageSet, and
        /// nearly every loop over the tiles holds it.
        /// </summary>
        private readonly Object colorInstance = new Object();
        private readonly Object generatorToken = new Object();

        /// <summary>
        ///   True if the tile driver is present
        /// </summary>
        private readonly bool container;

        /// <summary>
        /// Created disabled in the constructor. RemoveDatabase starts it with no delay and a 20 ms
        /// period, and RegisterDomain stops it. Each tick runs GenerateVector.
        /// </summary>
        private readonly Timer fontInstance;
        /// <summary>
        /// DetachProject sets this to end the search thread's current wait early. Because it is
        /// auto-reset, one Set releases one wait and then clears itself.
        /// </summary>
        private readonly EventWaitHandle colorLength = new AutoResetEvent(false);
        /// <summary>
        /// Set by DetachProject and cleared by the search thread, which then restarts its fast
        /// polling phase.
        /// </summary>
        private bool activeSyncObject;
        private readonly TemplateTokenAspectToken previousQuery;
        private readonly OptionsLayoutAspectToken wrapperAvailable;

        /// <summary>
        /// Publishes the full tile list built in OrderVector.
        /// </summary>
        private readonly DirectoryProviderAspectToken versionCache =
            new DirectoryProviderAspectToken("Tile Information", AssignerRegularity.Regular, 0, 0);

        /// <summary>
        ///   Brightness and contrast settings, -1 if not set.
        /// </summary>
        private int firstId;

        /// <summary>
        /// Backing fields for the screen brightness, lights brightness and contrast. Like firstId,
        /// -1 means not set yet, and the restore methods skip a value while it is -1.
        /// </summary>
        private int lockInstance;
        private int firstSession;
        private int rootManager;
        #endregion

        /// <summary>
        ///   Constructor
        /// </summary>
        public BuilderSettingsAspectToken()
        {
            // Check that the driver file for the tile modules is on board
            string deleteAttachment = Environment.GetFolderPath(Environment.SpecialFolder.System)
                                      + Path.DirectorySeparatorChar + "FTD2XX.DLL";

            // The level is set before the first trace, so the missing driver error below is
            // recorded.
            queryID.Switch.Level = SourceLevels.Information;
            // Without the DLL the constructor returns here. container stays false, the timer and
            // both assigner functions stay null, no commands are registered, and the four settings
            // stay 0 rather than -1.
            if (!File.Exists(deleteAttachment))
            {
                queryID.TraceEvent(TraceEventType.Error, 0, "Could not find tile driver {0}", deleteAttachment);
                return;
            }

            container = true;
            // The timer is created with an infinite due time and period, so it does not fire until
            // RemoveDatabase changes it.
            fontInstance = new Timer(GenerateVector, null, Timeout.Infinite, Timeout.Infinite);

            // -1 marks each setting as not set, so a tile opened before any control callback has
            // run gets no brightness or contrast pushed to it.
            SurfaceIntensity = -1;
            ScreenIntensity = -1;
            LightsIntensity = -1;
            BitmapDisplayContrast = -1;

            //
            // Tiles collection control commands
            //
            DatabaseSite method = new DatabaseSite("TILES", "Tile commands");
            // Registers the console commands of the TILES group, each mapping a name to a handler.
            // ID and calLED take one argument, named by their StubInfo, which the handler reads
            // back by that name.
            method.SelectIcon(
                new ToolbarOptions("OPEN", "Opentiles", EnableDialog));
            method.SelectIcon(
                new ToolbarOptions("VER", "Show software versions", NavigatePackage));
            method.SelectIcon(
                new ToolbarOptions("ID", "ID an LED", ClonePartition, new StubInfo("id", "LED ID number")));
            method.SelectIcon(
                new ToolbarOptions("Tiles", "Show all tiles", DetachPlugin));
            method.SelectIcon(
                new ToolbarOptions("CAL", "Calibrate faders", PublishStub));
            method.SelectIcon(
                new ToolbarOptions("Lock", "Lock the tiles", Unregister));
            method.SelectIcon(
                new ToolbarOptions("Unlock", "Unlock the tiles", ShowDisk));
            method.SelectIcon(
                new ToolbarOptions("calLED", "Calibrate RGB LED colours", AllocateSymbol,
                                   new StubInfo("on", "true or false")));

            Singleton<DatabaseScope>.Instance.ConnectStore(method);

            previousQuery = new TemplateTokenAspectToken();
            // Receives this manager so firmware update requests coming in through its Input reach
            // CheckNode.
            wrapperAvailable = new OptionsLayoutAspectToken(this);

            Singleton<TreeNodeManager>.Instance.ExitReference(ComponentType.HubTileColourControl, new ComponentScopeAspectToken());
        }

        /// <summary>
        /// Reports whether the constructor found the driver DLL.
        /// </summary>
        public bool RebuildDevice => container;

        /// <summary>
        ///   Open tiles have an entry
        /// </summary>
        public List<TemplateInfoAspectToken> BuildToolbox => previousFilter;

        /// <summary>
        /// Holds the OrderBitmap-scaled surface brightness. It can only be changed inside this
        /// class, through FindTreeNode.
        /// </summary>
        public int SurfaceIntensity
        {
            get { return firstId; }
            private set { firstId = value; }
        }

        private int ScreenIntensity
        {
            get { return lockInstance; }
            set { lockInstance = value; }
        }

        private int LightsIntensity
        {
            get { return firstSession; }
            set { firstSession = value; }
        }

        private int BitmapDisplayContrast
        {
            get { return rootManager; }
            set { rootManager = value; }
        }

        /// <summary>
        ///   Called at program start
        /// </summary>
        public void ReduceConnection()
        {
            // Created before the driver check, so this function exists even when no driver is
            // installed.
            new ToolbarEventArgsAspectToken("CalibrateFaders", AssignerRegularity.On, 0, 0, this);

            // Without the driver, no controls, thread, timer or event subscriptions are set up.
            if (!container)
            {
                return;
            }

            // Create brightness and colour controls
            new SolutionServiceAspectToken(FindTreeNode, 
                                           "SurfaceBrightnessCtrl",
                                           AssignerRegularity.Regular, 0, 0);
            // Each brightness control routes its 0 to 100 value to a callback. The callback stores
            // the scaled setting and pushes it to every open tile.
            new SolutionServiceAspectToken(SplitControl,
                                           "SmallScreenBrightnessCtrl",
                                           AssignerRegularity.Regular, 0, 0);
            new SolutionServiceAspectToken(SelectConnection,
                                           "LightsBrightnessCtrl",
                                           AssignerRegularity.Regular, 0, 0);
            new SolutionServiceAspectToken(OpenPage,
                                           "BitmapDisplayContrastCtrl",
                                           AssignerRegularity.Regular, 0, 0);
            // The colour control hands its BacklightColour to OrderProcess rather than a number.
            new ConfigTokenAspectToken(OrderProcess,
                                       "BacklightColourCtrl",
                                       AssignerRegularity.Regular, 0, 0);

            // Set before the search thread starts, so IncreaseImage measures its wait from
            // start-up even if no tile is ever found.
            messageSet = Environment.TickCount;

            // A background thread, so the endless search loop does not keep the process alive on
            // exit.
            var tileSearchThread = new Thread(ResolveForm)
                {
                    IsBackground = true,
                    Name = "USB Tile Manager OpenTilesThread"
                };

            CommandTableAspectToken.ExitXmlFile(tileSearchThread);
            tileSearchThread.Start();

            // Starts the 20 ms timer that drives the registered entries.
            RemoveDatabase();

            Singleton<FlashThread>.Instance.Event += PrintActivator;

            Singleton<DeploymentInfoAspectToken>.Instance.ReduceGroup();

            // From here on, device events reach CheckView, which can wake the search thread early.
            valuesAvailable.RebuildXmlFile(CheckView);

            // Refreshed under the lock once setup is finished, so the wait in IncreaseImage counts
            // from the end of setup.
            lock (generatorToken)
            {
                messageSet = Environment.TickCount;
            }

        }

        /// <summary>
        ///   Waits until no new tiles have been found for a while
        /// </summary>
        public void IncreaseImage()
        {
            // Waits 15 s after the last tile find or open. Once at least one tile is in the list,
            // the wait drops to 5 s. Each new find moves messageSet forward and extends the wait.
            // TickCount wraps after about 24.9 days, so the elapsed time is taken as a wrapping
            // difference.
            long now = Environment.TickCount;
            // Up to 15 s with no tile yet. The value drops to 5 s once the list has an entry.
            long wait = 15000;
            lock (generatorToken)
            {
                // The TickCount read above is replaced by the last find or open time, which
                // becomes the start of the wait.
                now = messageSet;
                if (previousFilter.Count > 0)
                {
                    wait = 5000;
                }
            }
            // messageSet holds an int TickCount widened to long. Casting it back and subtracting
            // unchecked gives the elapsed time across a wrap. For example, if messageSet is
            // int.MaxValue − 1000 and TickCount has wrapped to int.MinValue + 1000, the difference
            // comes out as 2001.
            while (unchecked(Environment.TickCount - (int)now) < wait)
            {
                queryID.TraceEvent(TraceEventType.Information, 0, "Waiting for tiles to be found...");
                // The condition is checked once a second, so the method can return up to about a
                // second after the wait has actually passed.
                Thread.Sleep(1000);
                lock (generatorToken)
                {
                    now = messageSet;
                    if (previousFilter.Count > 0)
                    {
                        wait = 5000;
                    }
                }
            }
            queryID.TraceEvent(TraceEventType.Information, 0, "Continuing after tiles found...");
        }

        private void CheckView(object queryID, EventArrivedEventArgs activeFont)
        {
            // Events that AddClient does not classify as Deleted are ignored.
            if (valuesAvailable.AddClient(activeFont) != ConditionTokenAspectToken.PaneTokenAspectToken.Deleted)
            {
                return;
            }

            int interfaceName;
            int build;

            // Reads two ids from the event, which are then compared with the wrapperCache and
            // wrapperPosition pair.
            valuesAvailable.ChangeLine(activeFont, out interfaceName, out build);

            if (interfaceName != wrapperCache || build != wrapperPosition)
            {
                return;
            }

            // Wakes the search thread at once and restarts its fast polling phase, so the change
            // in devices is picked up quickly.
            DetachProject();
        }

        /// <summary>
        ///   Search for tile entry with required ID
        /// </summary>
        /// <param name = "queryID">
        ///   Requested tile id
        /// </param>
        /// <returns> Index of the tile, -1 if not found </returns>
        private int DisableFile(int queryID)
        {
            // Linear search under the lock that returns the first entry with this tile id. An
            // empty list returns -1.
            lock (generatorToken)
            {
                for (int i = 0; i < previousFilter.Count; i++)
                {
                    if (previousFilter[i].ExtractGroup == queryID)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        ///   Search for tile entry with required serial number
        /// </summary>
        /// <param name="queryID">
        ///   Serial number
        /// </param>
        /// <returns>-1 if not found</returns>
        private int OrderAddin(string queryID)
        {
            // Entries whose HideView is null are skipped, so a null serial never matches anything.
            lock (generatorToken)
            {
                for (int i = 0; i < previousFilter.Count; i++)
                {
                    String connectionString = previousFilter[i].HideView;
                    if (connectionString != null && connectionString == queryID)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        ///   Open a connection to a tile by its FTDI serial number
        /// </summary>
        /// <param name = "ftdi">
        ///   FTDI driver
        /// </param>
        /// <param name = "activeFont">
        ///   Serial number
        /// </param>
        /// <returns>The connection, or null on failure</returns>
        private TemplateHelperAspectToken FindSolution(FTDI ftdi, string activeFont)
        {
            // The ftdi argument is not read here. The connection is built from the serial number
            // alone.
            queryID.TraceEvent(TraceEventType.Information, 0, "OpenTileByFtdiSerial {0}", activeFont);

            var tileConnection = new TemplateHelperAspectToken(activeFont);
            // If ClearPlugin fails to open the device, the connection is closed with QuoteStub and
            // null is returned.
            if (!tileConnection.ClearPlugin())
            {
                queryID.TraceEvent(TraceEventType.Error, 0,
                              "Failed to open new tile {0}", activeFont);
                tileConnection.QuoteStub();
                return null;
            }
            queryID.TraceEvent(TraceEventType.Information, 0,
                              "OpenTileByFtdiSerial {0}: Opened connection successfully", activeFont);

            // Waits one second after opening before PrintWindow and verification. The search
            // thread blocks for that time, so each new tile costs at least a second.
            Thread.Sleep(1000);

            tileConnection.PrintWindow();

            // A device that opens but fails the tile check is closed too, so the caller only ever
            // gets a verified connection or null.
            if (!TemplateInfoAspectToken.EditSolution(tileConnection))
            {
                queryID.TraceEvent(TraceEventType.Error, 0, "Failed to verify device {0} as tile", activeFont);
                tileConnection.QuoteStub();
                return null;
            }

            return tileConnection;
        }

        public void DetachProject()
        {
            // The flag is set before the event, so the woken search thread sees it at the top of
            // its loop and resets its poll count.
            activeSyncObject = true;
            colorLength.Set();
        }

        /// <summary>
        ///   Thread that searches for and opens tiles.
        ///
        ///   Parameter is not used
        /// </summary>
        /// <param name="state">
        ///   thread parameter
        /// </param>
        private void ResolveForm(object state)
        {
            CommandTableAspectToken.ExitXmlFile();
            // Counts the short waits since start or since the last DetachProject. The first five
            // waits are 5 s and later ones are 30 s.
            int pollCount = 0;

            while (true)
            {
                if (activeSyncObject)
                {
                    activeSyncObject = false;
                    pollCount = 0;
                }

                // After a start or reset, scans run at about 5, 10, 15, 20 and 25 s, then every 30
                // s. A Set ends either kind of wait early.
                if (pollCount < 5)
                {
                    // Poll aggressively immediately after reset, to avoid clients
                    // thinking we have no tiles after a reset
                    pollCount++;
                    colorLength.WaitOne(5000);
                }
                else
                {
                    // Poll slower in steady state operation
                    //In this case the timeout causes us to initiate a poll.
                    colorLength.WaitOne(30000);
                }

                //
                // Suspend tile opening if required
                //
                if (nextOptions)
                {
                    // While a firmware update runs, passes still count toward pollCount but no
                    // device is enumerated or opened.
                    continue;
                }

                try
                {
                    // A fresh FTDI object is made for each pass and is only used to count and list
                    // devices.
                    var connection = new FTDI();
                    uint deviceCount = 0;

                    FTDI.FT_STATUS checker = connection.GetNumberOfDevices(ref deviceCount);
                    if (checker != FTDI.FT_STATUS.FT_OK)
                    {
                        queryID.TraceEvent(TraceEventType.Error, 0, "OpenTilesThread: Failed to get number of FTDI devices error: {0}", checker);
                        continue;

                    }

                    // With no devices, the pass ends. If the first call fails, the error is traced
                    // and the pass ends as well.
                    if (deviceCount == 0)
                    {
                        queryID.TraceEvent(TraceEventType.Verbose, 0, "OpenTilesThread: No FTDI devices found");
                        continue;
                    }

                    queryID.TraceEvent(TraceEventType.Verbose, 0, "OpenTilesThread: Number of FTDI devices is {0}", deviceCount);

                    // Room for one node per device, so the loop below stays inside the array.
                    var deviceList = new FTDI.FT_DEVICE_INFO_NODE[deviceCount];

                    checker = connection.GetDeviceList(deviceList);
                    if (checker != FTDI.FT_STATUS.FT_OK)
                    {
                        queryID.TraceEvent(TraceEventType.Error, 0,
                                      "OpenTilesThread: Failed to get FTDI device list error: {0}", checker);
                        continue;

                    }

                    // The list was filled for exactly deviceCount nodes. Nodes that are null or
                    // carry another description are skipped.
                    for (int i = 0; i < deviceCount; i++)
                    {
                        if (deviceList[i] == null || deviceList[i].Description != propStoreCount)
                        {
                            continue;
                        }
                        string serial = deviceList[i].SerialNumber;
                        // A serial number already held by a tile entry is not opened a second
                        // time.
                        int index = OrderAddin(serial);
                        if (index >= 0)
                        {
                            queryID.TraceEvent(TraceEventType.Verbose, 0,
                                          "OpenTilesThread: Existing tile {0} found ({1})",
                                          serial, index);
                            continue;
                        }

                        queryID.TraceEvent(TraceEventType.Information, 0,
                                      "OpenTilesThread: New tile {0} found. Opening...", serial);

                        // Moved forward before the slow open, so IncreaseImage keeps waiting while
                        // this device is being set up.
                        lock (generatorToken)
                        {
                            messageSet = Environment.TickCount;
                        }

                        TemplateHelperAspectToken tileConnection = FindSolution(connection, serial);
                        if (tileConnection == null)
                        {
                            queryID.TraceEvent(TraceEventType.Error, 0,
                                          "OpenTilesThread: OpenTileByFtdiSerial for tile {0} returned null", serial);
                            continue;
                        }

                        queryID.TraceEvent(TraceEventType.Information, 0,
                                      "OpenTilesThread: Connection to tile {0} now open", serial);

                        // A returned id of 0 means the id could not be read, and the connection is
                        // closed.
                        int id = TemplateInfoAspectToken.RemoveAssembly(tileConnection);

                        if (id == 0)
                        {
                            queryID.TraceEvent(TraceEventType.Error, 0,
                                          "OpenTilesThread: Failed to read tile id {0}", serial);
                            tileConnection.QuoteStub();
                            continue;
                        }

                        queryID.TraceEvent(TraceEventType.Information, 0,
                                      "OpenTilesThread: Tile {0} identified as tile type 0x{1:x4}", serial, id);
                        if (!TemplateInfoAspectToken.ConnectTreeNode(tileConnection))
                        {
                            queryID.TraceEvent(TraceEventType.Error, 0,
                                          "OpenTilesThread: Failed to initialise tile 0x{0:x4} ({1})", id, serial);
                            tileConnection.QuoteStub();
                            continue;
                        }

                        queryID.TraceEvent(TraceEventType.Information, 0,
                                      "OpenTilesThread: Tile {0} (type 0x{1:x4}) initialised", serial, id);
                        // The tile id is already known. When that entry is closed, the new
                        // connection is attached to it and the user settings are re-applied. When
                        // it is still open, the duplicate connection is closed and not used.
                        int found = DisableFile(id);
                        if (found >= 0)
                        {
                            lock (generatorToken)
                            {
                                // An entry whose EditFile returns false is treated as closed and
                                // gets the new connection. The whole reattach, including
                                // SelectPath, runs under the lock.
                                if (!previousFilter[found].EditFile())
                                {
                                    queryID.TraceEvent(TraceEventType.Information, 0,
                                                  "OpenTilesThread: Reopened closed tile id 0x{0:x4}", id);
                                    previousFilter[found].SearchClient(tileConnection);
                                    AttachXmlFile(previousFilter[found]);
                                    SelectPath();
                                }
                                else
                                {
                                    queryID.TraceEvent(TraceEventType.Error, 0,
                                                  "OpenTilesThread: Ignoring already opened tile id 0x{0:x4}", id);
                                    tileConnection.QuoteStub();
                                }
                            }
                            continue;
                        }

                        queryID.TraceEvent(TraceEventType.Information, 0,
                                      "OpenTilesThread: No tile with id 0x{0:x4} exists yet. Creating one...", id);
                        TemplateInfoAspectToken newTile = null;

                        // Type and bay are both derived from the id. Here the bay only goes into
                        // the trace.
                        int tileType = TemplateInfoAspectToken.NavigateDirectory(id);
                        int tileBay = TemplateInfoAspectToken.ReplaceWindow(id);

                        // Types 1, 2, 3 and 4 each map to a tile class, and types 2 and 4 share
                        // one class with different TileType values. Any other type leaves newTile
                        // null, and its connection is closed below.
                        switch (tileType)
                        {
                            case 1:
                                newTile = new DockingPaneConverterAspectToken(id, this);
                                break;
                            case 2:
                                newTile = new ComponentStackAspectToken(id, TileType.Amplifier, this);
                                break;
                            case 4:
                                newTile = new ComponentStackAspectToken(id, TileType.HubTileControl, this);
                                break;
                            case 3:
                                newTile = new ControlLayoutAspectToken(id, this);
                                break;
                        }

                        if (newTile == null)
                        {
                            queryID.TraceEvent(TraceEventType.Error, 0,
                                          "OpenTilesThread: Unable to create new tile with id 0x{0:x4}", id);
                            tileConnection.QuoteStub();
                            continue;
                        }

                        queryID.TraceEvent(TraceEventType.Information, 0,
                                      "OpenTilesThread: Opened new tile id 0x{0:X4}, type id {1}, bay {2}", id, tileType, tileBay);

                        // The connection is attached, settings are restored and GenerateAssistant
                        // runs before the tile is added. The loops over the list only reach tiles
                        // already in it, so callbacks never see a half-set-up tile.
                        newTile.SearchClient(tileConnection);
                        AttachXmlFile(newTile);
                        newTile.GenerateAssistant();

                        lock (generatorToken)
                        {
                            // Adding the tile and refreshing messageSet under the same lock means
                            // IncreaseImage sees the count above zero and the refreshed time
                            // together, so its wait drops to 5 s.
                            previousFilter.Add(newTile);
                            messageSet = Environment.TickCount;
                        }

                        queryID.TraceEvent(TraceEventType.Information, 0,
                                      "OpenTilesThread: reporting new tile list");
                        // Publishes the whole list first, then raises the per-tile event, then
                        // publishes the firmware versions.
                        OrderVector();

                        PrintOutline(newTile);

                        queryID.TraceEvent(TraceEventType.Information, 0,
                                      "OpenTilesThread: reporting new update list");
                        SelectPath();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends only the current pass and is traced. If the process
                    // setting asks for it, the exception is rethrown, which ends the search
                    // thread.
                    queryID.TraceEvent(TraceEventType.Error, 0,
                                  "OpenTilesThread: Exception: {0}", ex);

                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
            }
        }

        /// <summary>
        /// Pushes every stored setting to one tile, each skipped while it is -1. The three fixed
        /// calls after that run every time.
        /// </summary>
        private void AttachXmlFile(TemplateInfoAspectToken queryID)
        {
            // Restore to last user settings
            PublishBitmap(queryID);
            HideServer(queryID);
            UnregisterDockingPane(queryID);
            HideTemplate(queryID);

            queryID.DisableWindow(2);

            queryID.UncheckContext(60);

            queryID.ClearIcon(true);
        }

        /// <summary>
        ///   Callback to set overall LED brightness
        /// </summary>
        /// <param name="queryID">Brightness</param>
        private void FindTreeNode(double queryID)
        {
            // The value is scaled through OrderBitmap. For example, 50 gives 66, and it is stored
            // before being pushed to every tile.
            SurfaceIntensity = (int) OrderBitmap(queryID);

            lock (generatorToken)
            {
                foreach (TemplateInfoAspectToken tile in previousFilter)
                {
                    PublishBitmap(tile);
                }
            }
        }

        private void PublishBitmap(TemplateInfoAspectToken queryID)
        {
            // -1 means no surface brightness has been set, so nothing is sent.
            if (SurfaceIntensity < 0)
            {
                return;
            }

            var activeFont = (ushort) SurfaceIntensity;

            queryID.CleanConfig(activeFont);
            queryID.DeleteEmulator(activeFont);
            queryID.ConnectToolbar(activeFont);
            // Type 3 tiles are excluded here because HideServer gives them the screen brightness
            // through the same DisposeOutline call instead.
            if (TemplateInfoAspectToken.NavigateDirectory(queryID.ExtractGroup) != 3)
            {
                queryID.DisposeOutline(activeFont);
            }
        }

        private void SplitControl(double queryID)
        {
            // 100 gives 132, which matches the top of the surface brightness range.
            ScreenIntensity = (int) Math.Round(queryID*variableLength);
            lock (generatorToken)
            {
                foreach (TemplateInfoAspectToken tile in previousFilter)
                {
                    HideServer(tile);
                }
            }
        }

        private void HideServer(TemplateInfoAspectToken queryID)
        {
            if (ScreenIntensity < 0)
            {
                return;
            }
            // Only type 3 tiles receive the screen brightness.
            if (TemplateInfoAspectToken.NavigateDirectory(queryID.ExtractGroup) == 3)
            {
                queryID.DisposeOutline((ushort) ScreenIntensity);
            }
        }

        private void SelectConnection(double queryID)
        {
            // 100 gives 4095, the top of the lights range.
            LightsIntensity = (int) Math.Round(queryID*nextOutput);
            lock (generatorToken)
            {
                foreach (TemplateInfoAspectToken tile in previousFilter)
                {
                    UnregisterDockingPane(tile);
                }
            }
        }

        private void UnregisterDockingPane(TemplateInfoAspectToken queryID)
        {
            if (LightsIntensity < 0)
            {
                return;
            }
            // The tile's ConnectView decides this. Only Master and HubTileControl tiles receive
            // the lights brightness.
            if (queryID.ConnectView == TileType.Master ||
                queryID.ConnectView == TileType.HubTileControl)
            {
                queryID.UpdatePath((ushort) LightsIntensity);
            }
        }

        private void OpenPage(double queryID)
        {
            // Maps 0 to 100 onto 0 to 255. Unlike AllocateMethod, this value is not clamped.
            BitmapDisplayContrast = (int) Math.Round(queryID*messageList);
            lock (generatorToken)
            {
                foreach (TemplateInfoAspectToken tile in previousFilter)
                {
                    HideTemplate(tile);
                }
            }
        }

        /// <summary>
        /// Static event raised each time the backlight colour changes.
        /// </summary>
        public static event EventHandler versionHeader;

        private void PublishSolution()
        {
            EventHandler colourUpdate = versionHeader;
            colourUpdate?.Invoke(this, EventArgs.Empty);
        }

        private void OrderProcess(BacklightColour queryID)
        {
            // The static field is updated before the event is raised, so handlers read the new
            // colour.
            userDataHeader = PartitionSiteAspectToken.ReduceSelection(queryID);
            PublishSolution();
        }

        /// <summary>
        ///   Reduce/increase bitmap display contrast
        /// </summary>
        /// <param name="queryID">amount to adjust by</param>
        public void AllocateMethod(int queryID)
        {
            // A relative adjustment that is then clamped to 0 to 255. For example, 100 plus an
            // input of -50 gives 100 − 128 = -28, which clamps to 0. If contrast was never set
            // (-1), even an input of 0 yields 0, so after this call the value is never -1 and is
            // applied.
            BitmapDisplayContrast += (int) Math.Round(queryID*messageList);

            if (BitmapDisplayContrast < 0)
            {
                BitmapDisplayContrast = 0;
            }
            else if (BitmapDisplayContrast > valuesHeader)
            {
                BitmapDisplayContrast = valuesHeader;
            }

            lock (generatorToken)
            {
                foreach (TemplateInfoAspectToken tile in previousFilter)
                {
                    HideTemplate(tile);
                }
            }
        }

        private void HideTemplate(TemplateInfoAspectToken queryID)
        {
            // -1 means the contrast has not been set, so nothing is sent.
            if (BitmapDisplayContrast < 0)
            {
                return;
            }
            queryID.SearchStream((ushort) BitmapDisplayContrast);
        }

        private void PrintActivator(FlashThread.FlashData queryID)
        {
            byte activeFont;

            // Bit 0 is fast flash and bit 1 is slow flash, so both on gives 3 and neither gives 0.
            activeFont = (byte) ((queryID.FastFlashOn ? 1 : 0) | (queryID.SlowFlashOn ? 2 : 0));

            lock (generatorToken)
            {
                foreach (TemplateInfoAspectToken tile in previousFilter)
                {
                    tile.FormatBookmark(activeFont);
                }

                // When Count is zero, each tile also gets DetachTeltanex, after the flash state
                // has been sent to all tiles.
                if (queryID.Count == 0)
                {
                    foreach (TemplateInfoAspectToken tile in previousFilter)
                    {
                        tile.DetachTeltanex();
                    }
                }
            }
        }

        public void ShowMenuItem(ConnectionDictionaryAspectToken queryID)
        {
            // Holding colorInstance keeps an add from changing the list while the timer callback
            // is iterating it.
            lock (colorInstance)
            {
                lockLength.Add(queryID);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every 20 ms. If a pass takes longer than that, the next
        /// callback waits on the lock.
        /// </summary>
        private void GenerateVector(object queryID)
        {
            lock (colorInstance)
            {
                foreach (ConnectionDictionaryAspectToken entry in lockLength)
                {
                    entry.ChangeToolbar();
                }
            }
        }

        private void RemoveDatabase()
        {
            // A due time of 0 makes the first tick immediate, followed by one every 20 ms.
            fontInstance.Change(0, userDataInstance);
        }

        private void RegisterDomain()
        {
            // -1 for both values is the same as Timeout.Infinite, which stops further ticks.
            fontInstance.Change(-1, -1);
        }

        /// <summary>
        /// Iterates while holding generatorToken, like the other loops over the tile list.
        /// </summary>
        private void SearchDockingPane(bool queryID)
        {
            lock (generatorToken)
            {
                foreach (TemplateInfoAspectToken template in BuildToolbox)
                {
                    template.LoadActivator(queryID);
                }
            }
        }

        #region Tile Commands

        public void Unregister()
        {
            // The Lock command passes true to every tile's LoadActivator, and Unlock passes false.
            SearchDockingPane(true);
        }

        public void ShowDisk()
        {
            SearchDockingPane(false);
        }

        public void FormatActivity(bool queryID)
        {
            // True stops the timer and false restarts it, so the registered entries tick only
            // while the flag is false. The flag is then passed to each tile's ListActivity.
            if (queryID)
            {
                RegisterDomain();
            }
            else
            {
                RemoveDatabase();
            }

            lock (generatorToken)
            {
                foreach (TemplateInfoAspectToken tile in BuildToolbox)
                {
                    tile.ListActivity(queryID);
                }
            }
        }

        public void SaveAspect()
        {
            lock (generatorToken)
            {
                foreach (TemplateInfoAspectToken tile in previousFilter)
                {
                    // This is the same call AttachXmlFile makes with true. The CAL command reaches
                    // it through PublishStub.
                    tile.ClearIcon(false);
                }
            }
        }

        private void EnableDialog()
        {
            // The OPEN command only wakes the search thread early and restarts its fast polling
            // phase.
            DetachProject();
        }

        private void NavigatePackage()
        {
            lock (generatorToken)
            {
                foreach (TemplateInfoAspectToken tile in previousFilter)
                {
                    tile.ViewLine();
                }
            }
        }

        private void DetachPlugin()
        {
            lock (generatorToken)
            {
                foreach (TemplateInfoAspectToken tile in previousFilter)
                {
                    tile.CloneAspect();
                }
            }
        }

        private void PublishStub()
        {
            SaveAspect();
        }

        private void ClonePartition(PluginTable queryID)
        {
            string idString;
            queryID.ExitXmlFile("id", out idString);
            // Convert.ToByte throws FormatException for text that is not a number and
            // OverflowException above 255, and turns a null string into 0.
            byte interfaceID = Convert.ToByte(idString);

            var colour =
                new ControlDesignerAspectToken(15, 15, 15);

            lock (generatorToken)
            {
                foreach (TemplateInfoAspectToken tile in previousFilter)
                {
                    // For each tile, sends 160 messages built with code 26, one for each index
                    // from 0 to 159 with 0 as the second value. It then sends one code 24 message
                    // with the requested id and the colour 15, 15, 15, and finally one code 26
                    // message with the id and 1.
                    for (byte i = 0; i < 10*16; i++)
                    {
                        EmulatorOptionsAspectToken emulatorOptions =
                            EmulatorOptionsAspectToken.ReplaceDeployment(26);
                        emulatorOptions.GenerateReference(i);
                        emulatorOptions.GenerateReference(0);
                        emulatorOptions.CloseEmulator();
                        tile.SearchConfig("TileMgrRgbLed", emulatorOptions, false);
                    }

                    EmulatorOptionsAspectToken mainColour =
                        EmulatorOptionsAspectToken.ReplaceDeployment(24);
                    mainColour.GenerateReference(interfaceID);
                    mainColour.IncreaseStore(colour.UncheckRegistry());
                    mainColour.CloseEmulator();
                    tile.SearchConfig("TileMgrRgbMainColour", mainColour, false);
                    EmulatorOptionsAspectToken ledCommand =
                        EmulatorOptionsAspectToken.ReplaceDeployment(26);
                    ledCommand.GenerateReference(interfaceID);
                    ledCommand.GenerateReference(1);
                    ledCommand.CloseEmulator();
                    tile.SearchConfig("TileMgrRgbLed", ledCommand, false);
                }
            }
        }

        private void AllocateSymbol(PluginTable queryID)
        {
            string onString;
            queryID.ExitXmlFile("on", out onString);

            // Convert.ToBoolean accepts true or false in any case, turns null into false and
            // throws FormatException for other text.
            bool calibrateLeds = Convert.ToBoolean(onString);

            lock (generatorToken)
            {
                foreach (TemplateInfoAspectToken template in BuildToolbox)
                {
                    template.CalibrateLeds = calibrateLeds;
                }
            }
        }

        #endregion

        /// <summary>
        ///   Report to assigner list of tiles
        /// </summary>
        private void OrderVector()
        {
            var tileList = new List<TileValueEventArgs>();

            // The list is copied under the lock and sent after it is released, so SendToDisplays
            // runs without holding generatorToken.
            lock (generatorToken)
            {
                foreach (TemplateInfoAspectToken template in BuildToolbox)
                {
                    tileList.Add(template.JoinXmlFile());
                }
            }

            var newTileList =
                new TileListValueEventArgs
                    {
                        TileList = tileList
                    };

            versionCache.SendToDisplays(newTileList);
        }

        /// <summary>
        ///   Report to assigner of firmware updates list
        /// </summary>
        public void SelectPath()
        {
            var receiverArgs = new List<VersionData>();

            foreach (TemplateInfoAspectToken template in previousFilter)
            {
                uint installedVersion = template.IncreaseStore;
                uint updateVersion = template.ExitBuilder;

                // Tiles reporting an installed version of 0 are left out of the list.
                if (installedVersion == 0)
                {
                    continue;
                }

                string installedVersionName = installedVersion.ToString();
                string updateVersionName = (updateVersion == 0) ? "" : updateVersion.ToString();
                string tileName;

                // The name comes from the tile type and the bay plus one. For example, type 1 in
                // bay 0 becomes Channel Tile 1. An unknown type shows the raw id instead.
                switch (TemplateInfoAspectToken.NavigateDirectory(template.ExtractGroup))
                {
                    case 1:
                        tileName = "Channel Tile " + (TemplateInfoAspectToken.ReplaceWindow(template.ExtractGroup) + 1);
                        break;
                    case 2:
                    case 4:
                        tileName = "Master Tile " + (TemplateInfoAspectToken.ReplaceWindow(template.ExtractGroup) + 1);
                        break;
                    case 3:
                        tileName = "Control Tile " + (TemplateInfoAspectToken.ReplaceWindow(template.ExtractGroup) + 1);
                        break;
                    default:
                        tileName = "Unknown Tile " + template.ExtractGroup;
                        break;
                }

                // Three outcomes: no update file when the update version is 0, up to date when the
                // versions are equal, and otherwise an entry with its flag set to true and a
                // prompt to start the update.
                if (template.ExitBuilder == 0)
                {
                    receiverArgs.Add(new VersionData(tileName,
                                                     installedVersionName,
                                                     updateVersionName,
                                                     "Error: Missing update file", false, 0, 0, template.ExtractGroup));
                }
                else if (installedVersion == updateVersion)
                {
                    receiverArgs.Add(new VersionData(tileName,
                                                     installedVersionName,
                                                     updateVersionName,
                                                     "Up to date", false, 0, 0, template.ExtractGroup));
                }
                else
                {
                    receiverArgs.Add(new VersionData(tileName,
                                                     installedVersionName,
                                                     updateVersionName,
                                                     "Press and hold button to start update", true, 0, 0, template.ExtractGroup));
                }
            }

            previousQuery.SendToDisplays(new VersionListValueEventArgs(receiverArgs.ToArray()));
        }

        internal void ConnectMemory(bool queryID, string activeFont, int sessionCache, bool uriHandle)
        {
            // Forwards the four values unchanged into a progress popup through the
            // TileFirmwareDoUpdate function.
            wrapperAvailable.SendToDisplays( new ProgressPopupValueEventArgs(queryID, activeFont,sessionCache, uriHandle));
        }
         
        internal void CheckNode(int queryID)
        {
            PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0,
                                                                "User requested tile 0x{0:x4} firmware update.", queryID);
            int queryID2 = DisableFile(queryID);
            // Ids with no tile entry are ignored after the request has been traced.
            if (queryID2 < 0) return;

            // Pauses the search loop around FindIcon. The flag is a plain bool and it is reset
            // even when FindIcon throws.
            nextOptions = true;
            try
            {
                previousFilter[queryID2].FindIcon();
            }
            finally
            {
                nextOptions = false;
            }
        }

        /// <summary>
        /// Output-only function that carries the firmware version list. Its Input override discards
        /// anything written to it.
        /// </summary>
        internal sealed class TemplateTokenAspectToken : AssignerFunction
        {
            internal TemplateTokenAspectToken()
                : base("TileFirmwareUpdateList", AssignerRegularity.On, 0, 0, DisplayAs.LcdMainText, null,
                       InputValidity.NotValidated, OutputValidity.ValidatedOnce, DisplayUnits.TextString, LedColourType.None, true)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Function that receives firmware update requests and passes the tile id to its owning
        /// manager.
        /// </summary>
        internal sealed class OptionsLayoutAspectToken : AssignerFunction
        {
            private readonly BuilderSettingsAspectToken idID;

            public OptionsLayoutAspectToken(BuilderSettingsAspectToken queryID)
                : base("TileFirmwareDoUpdate", AssignerRegularity.On, 0, 0, DisplayAs.LcdMainText, null,
                       InputValidity.NotValidated, OutputValidity.ValidatedOnce, DisplayUnits.TextString, LedColourType.None, true)
            {
                this.idID = queryID;
            }

            protected override void Input(ValueEventArgs e)
            {
                var intListValue = e as IntListValueEventArgs;
                // Inputs that are not integer lists are ignored.
                if (intListValue == null) return;

                List<int> args = intListValue.IntListValue;

                // The first element is taken as the tile id. An empty list throws
                // ArgumentOutOfRangeException here.
                int tileID = args[0];
                idID.CheckNode(tileID);
            }
        }
    }
}
