/*
 * Manages tiles that arrive through a USB device detector and keeps their fader calibration in an
 * XML file. Each detection runs DeviceDetectedCallback, which opens the connection, checks that
 * the device is a tile, reads its id and initialises it. If no hardware config file was loaded,
 * the tile is then held as pending; otherwise CreateTile builds, connects and registers it at
 * once. WaitForTilesToBeFound blocks until detections settle, builds the hardware config file from
 * the pending ids, loads it, and creates the held tiles. m_pendingTilesLock makes the
 * pending-or-create choice and that hand-over happen one at a time.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.DeviceManagement;
using PRIRORA.DeviceManagement.IO.Faders;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.NetworkTypes;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Hibernation;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.ValdaRio;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace PRIRORA.USBTiles
{
    /// <summary>
    /// Subclasses supply GenerateHardwareConfigFile and CreateTileFromTileId, and can extend
    /// SetInitialTileParameters and WaitedForAllTilesToBeDetected.
    /// </summary>
    public abstract class TileManager : PriroraDeviceManager
    {
        #region Fields
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TileManager", SourceLevels.Information);
        /// <summary>
        /// Static, so every instance reads and writes the same per-serial tile configuration file.
        /// </summary>
        private static readonly string s_tileConfigurationFilePath = Path.Combine(SystemFilePaths.ConfigFileDir, "TileConfiguration.xml");
        /// <summary>
        /// Static lock that puts every deserialise and serialise of the configuration file in turn,
        /// across all instances.
        /// </summary>
        private static readonly object s_tileConfigurationLock = new object();
        /// <summary>
        /// Held by DeviceDetectedCallback while it chooses between pending and creating, and by
        /// WaitForTilesToBeFound while it turns pending tiles into real ones, so no tile is lost
        /// between the two.
        /// </summary>
        private readonly object m_pendingTilesLock;
        /// <summary>
        /// While true, detected tiles are kept pending instead of created, because the hardware
        /// config they need has not been generated yet.
        /// </summary>
        private bool m_shouldGenerateHardwareConfigFile;
        /// <summary>
        /// After the constructor this is never null, because LoadTileConfiguration falls back to a
        /// blank configuration.
        /// </summary>
        private DeviceManagement.TileConfiguration m_tileConfigurationData;
        /// <summary>
        /// Detector name passed to RegisterForDeviceInfo in RegisterForDevices.
        /// </summary>
        private const string UsbTileDetectorName = "PRIRORA USB TILE";
        #endregion

        #region Constructors        
        protected TileManager(double testModeIntensityPercentage, bool applicationWasRestarted) : base(testModeIntensityPercentage, applicationWasRestarted)
        {
            m_pendingTilesLock = new object();
            // If the store loaded a file at startup, tiles can be created the moment they are
            // detected; otherwise they wait for WaitForTilesToBeFound to generate one.
            ShouldGenerateHardwareConfigFile = !ConsoleHardwareConfigStore.LoadedConfigurationFile;

            // should only have one of these per console
            TestFaderAndMetersFunction.CreateSoakModeFaderMoveCountFunction();

            // There should only be one of these per console because it is globally scoped
            AutoEventAssignerControl tileCalibrationPrompt = new AutoEventAssignerControl("TileCalibrationStateCtrl", AssignerRegularity.PerConsole, 0, 0);
            // Binds the calibration-state control to the function named by
            // TileCalibratorStateMsgs, so its display changes reach
            // CalibrationStateCtrl_DisplayChanged through the handler added next.
            Assigner.TheAssigner.AssignById(tileCalibrationPrompt, TileCalibratorStateMsgs.FunctionToAssignTo);
            tileCalibrationPrompt.DisplayChanged += CalibrationStateCtrl_DisplayChanged;

            // The instance is not stored; it is handed this manager so it can call back into it.
            new global::USBTiles.CalibrateFadersSwitchFunction("CalibrateFaders", AssignerRegularity.PerConsole, 0, 0, this);
            new PromptTileDetectionAssignerFunction("PromptTileDetection", AssignerRegularity.PerConsole, 0, 0);

            // Each brightness control is given the setter it drives, so surface and small-screen
            // intensity are adjusted separately.
            new BrightnessAssignerControl(SetSurfaceIntensity, "SurfaceBrightnessCtrl", AssignerRegularity.PerConsole, 0, 0);
            new BrightnessAssignerControl(SetScreenIntensity, "SmallScreenBrightnessCtrl", AssignerRegularity.PerConsole, 0, 0);
            // Colour changes come back through SetBacklightColour, which converts and stores the
            // colour.
            new BacklightColourAssignerControl(SetBacklightColour, "BacklightColourCtrl", AssignerRegularity.PerConsole, 0, 0);

            // Given this manager so its switch can call RebuildHardwareConfigFile.
            new RebuildHardwareConfigFunction(this);

            // Runs last, so TileConfigurationData exists before any caller can use the manager.
            LoadTileConfiguration();
        }
        #endregion

        #region Properties
        protected bool ShouldGenerateHardwareConfigFile { get { return m_shouldGenerateHardwareConfigFile; } set { m_shouldGenerateHardwareConfigFile = value; } }

        public DeviceManagement.TileConfiguration TileConfigurationData
        {
            get { return m_tileConfigurationData; }
            private set{ m_tileConfigurationData = value; }
        }
        #endregion

        #region Serialised Tile Config
        /// <summary>
        /// Reads the configuration file if it exists; on a missing or unreadable file the property
        /// stays null and a blank configuration is created and saved instead.
        /// </summary>
        private void LoadTileConfiguration()
        {
            if (File.Exists(s_tileConfigurationFilePath))
            {
                lock (s_tileConfigurationLock)
                {
                    try
                    {
                        // Deserialised under the static lock so a concurrent SaveTileConfiguration
                        // cannot write the file half-way through the read.
                        TileConfigurationData = FileSerializableObject<DeviceManagement.TileConfiguration>.DeserializeViaXmlSerializer(s_tileConfigurationFilePath);
                    }
                    catch (Exception e)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, (int)SeverityMessageType.None, "Failed to deserialize TileConfigurationData because {0}", e);
                        // When the process policy does not terminate on unhandled exceptions, the
                        // error is only traced and the blank-configuration path below takes over.
                        if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw e;
                    }
                }
            }

            if (TileConfigurationData != null)
            {
                s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, "Loaded tile configuration");

                // After a restart the WasPreviouslyDetected flags are kept, so
                // WaitForTilesToBeFound can stop as soon as those serials reappear.
                if (m_applicationWasRestarted)
                {
                    // Just a trace to say how many tiles were previously detected
                    int numberOfPreviouslyDetectedTiles = TileConfigurationData.Tiles.Count(x => x.WasPreviouslyDetected);
                    s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, $"There were {numberOfPreviouslyDetectedTiles} previously detected tiles");
                }
                else // console hasn't just restarted, so no tile has been previously detected, and that information is meaningless to the console so it shouldn't be "able" to query it
                {
                    s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, "Clearing the previously detected tiles");
                    // Flags are cleared only in memory here; the file keeps them until the next
                    // save.
                    foreach (DeviceManagement.Tile tile in TileConfigurationData.Tiles)
                    {
                        tile.WasPreviouslyDetected = false;
                    }
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Warning, (int)SeverityMessageType.None, "Unable to load tile configuration - creating default settings");
                // Also writes the blank configuration to disk, replacing an unreadable file.
                CreateBlankTileConfiguration();
            }
        }

        /// <summary>
        /// Serialises the whole configuration under the file lock; a failure is traced but not
        /// rethrown, so callers carry on with the in-memory data.
        /// </summary>
        protected void SaveTileConfiguration()
        {
            try
            {
                lock (s_tileConfigurationLock)
                {
                    FileSerializableObject<DeviceManagement.TileConfiguration>.SerializeViaXmlSerializer(TileConfigurationData, s_tileConfigurationFilePath);
                }

                s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, "Saved tile configuration file");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, (int)SeverityMessageType.None, "Error saving {0} file {1}", s_tileConfigurationFilePath, e);
            }
        }

        private void CreateBlankTileConfiguration()
        {
            // Replaces any partly loaded data with an empty configuration.
            TileConfigurationData = new DeviceManagement.TileConfiguration();
            SaveTileConfiguration();

            s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, "Created a blank configuration");
        }

        /// <summary>
        /// Finds or adds the entry for the serial, marks it detected so a restart will wait for it,
        /// and copies each controller's range into the slot for its fader index. For example,
        /// FaderIndex 2 reporting min 100 and max 900 stores 100 and 900 in slot 2. The whole file
        /// is then saved once.
        /// </summary>
        public void StoreFaderCalibrationForTile(string tileSerial, List<FaderController> faderControllers)
        {
            DeviceManagement.Tile tile = TileConfigurationData.GetOrCreateTileConfigFromSerial(tileSerial);
            tile.WasPreviouslyDetected = true;

            foreach (FaderController faderController in faderControllers)
            {
                FaderCalibrationConfiguration fcc = tile.GetFaderCalibrationConfiguration(faderController.FaderIndex);

                int min, max;
                faderController.GetFaderMinMax(out min, out max);

                fcc.MinPhysicalPositionToUse = min;
                fcc.MaxPhysicalPositionToUse = max;
            }

            SaveTileConfiguration();
        }
        #endregion

        #region Public Functions
        public override void Show(string preamble)
        {
            Console.WriteLine(preamble + "Tile Manager Info:");
            Console.WriteLine(String.Format("{0}  ShouldGenerateHardwareConfigFile: {1}", preamble, ShouldGenerateHardwareConfigFile));
            // The preamble is indented by two spaces so base output nests under the tile heading.
            base.Show(preamble + "  ");
        }

        /// <summary>
        /// Blocks the calling thread while detection callbacks add tiles, then hands pending tiles
        /// over and calls the WaitedForAllTilesToBeDetected hook.
        /// </summary>
        public void WaitForTilesToBeFound()
        {
            // Without registered detectors and their library no tile can arrive, so waiting is
            // skipped but pending hand-over still runs.
            if (PriroraDeviceDetector.DeviceDetectorsRegisteredAndHasLibrary())
            {
                // m_lastTileAddTime is set from Environment.TickCount at each detection, so the
                // window is measured from the latest tile and every new tile extends it.
                long startOfWaitForTilesTimestamp = m_lastTileAddTime;

                // 15 seconds: length of time to wait if no devices are detected at all
                // 10 seconds: length of time to wait from last detected device
                long lengthOfTimeToWaitForTilesToBeDetected = NumDevices() > 0 || NumPendingDevices() > 0 ? 10000 : 15000;

                // Snapshot of serials expected back after a restart, taken once before polling.
                DeviceManagement.Tile[] previouslyDetectedTiles = TileConfigurationData.Tiles.Where(x => x.WasPreviouslyDetected).ToArray();

                // Used only to log the total time spent waiting.
                long tickCountAtStartOfWaitForTilesDetected = Stopwatch.GetTimestamp();

                // The unchecked int subtraction keeps the elapsed time right across a TickCount
                // wrap. For example, with the last add at tick 5000 and tiles already seen, the
                // loop ends on its first check at or past tick 15000, which is a 10 s window
                // checked once a second.
                while (unchecked(Environment.TickCount - (int)startOfWaitForTilesTimestamp) < lengthOfTimeToWaitForTilesToBeDetected)
                {
                    var detectedDevices = Devices();
                    var pendingDevices = PendingDevices();
                    // Early exit applies only after a restart; with no previously detected tiles,
                    // All is true and the loop breaks on its first pass.
                    if (m_applicationWasRestarted && previouslyDetectedTiles.All(x => detectedDevices.Any(d => d.Serial == x.Serial)))
                    {
                        s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, "Found all the tiles that were previously detected");
                        break;
                    }
                    
                    s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, "Waiting for tiles to be found...");
                    Thread.Sleep(1000);
                    // Re-read after sleeping, so a tile added during the sleep restarts the
                    // window.
                    startOfWaitForTilesTimestamp = m_lastTileAddTime;

                    // Once any tile is seen, the window drops from 15 s to 10 s.
                    if (detectedDevices.Count > 0 || pendingDevices.Count > 0) lengthOfTimeToWaitForTilesToBeDetected = 10000;
                }

                float elapsedTime = StopwatchHelperFunctions.TimestampTicksToMilliseconds(Stopwatch.GetTimestamp() - tickCountAtStartOfWaitForTilesDetected);
                s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, $"Continuing after waiting {elapsedTime}ms...");
            }

            lock (this.m_pendingTilesLock)
            {
                if (ShouldGenerateHardwareConfigFile)
                {
                    // Cleared under the lock, so any callback waiting on the lock takes the
                    // CreateTile path afterwards and cannot add a tile that would never be
                    // processed.
                    ShouldGenerateHardwareConfigFile = false;
                    List<PendingTileData> pendingTiles = PendingDevices();
                    // The file is generated from the pending ids and loaded before any pending
                    // tile is created.
                    GenerateHardwareConfigFile(pendingTiles.Select(x => x.Id));

                    ConsoleHardwareConfigStore.LoadHardwareConfigFile();

                    foreach (PendingTileData pendingTileData in pendingTiles)
                    {
                        CreateTile(pendingTileData);
                    }

                    // Emptied only after every pending entry has gone through CreateTile.
                    ClearPendingDevices();
                }
            }

            // Runs whether or not any waiting or generation happened.
            WaitedForAllTilesToBeDetected();
        }

        protected virtual void WaitedForAllTilesToBeDetected()
        {
        }

        #endregion

        #region Helper Functions
        /// <summary>
        /// Opens, waits, flushes, then checks the device answers as a tile. Each failure closes the
        /// connection and returns null, so callers only test for null; on success the caller owns
        /// the open connection.
        /// </summary>
        private PriroraDeviceProtocol OpenTileConnectionToDevice(PriroraDeviceCommunication deviceCommunication)
        {
            s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, "OpenTileConnectionToDevice: Attempting to open connection to device " + deviceCommunication.Description);
            PriroraDeviceProtocol rj45ConnectionToDevice = new PriroraDeviceProtocol(deviceCommunication);
            if (!rj45ConnectionToDevice.Open())
            {
                s_trace.TraceEvent(TraceEventType.Error, (int)SeverityMessageType.None, string.Format("OpenTileConnectionToDevice: Failed to open connection to device {0}", deviceCommunication));
                rj45ConnectionToDevice.Close();	// must close here to release resource
                return null;
            }
            s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, string.Format("OpenTileConnectionToDevice: Opened connection to device {0}", deviceCommunication));

            // must be a delay here before attempting anything further on the tile
            Thread.Sleep(1000);

            // Flushed after the delay so stale data does not disturb the tile check and the reads
            // that follow.
            if (!rj45ConnectionToDevice.Flush())
            {
                s_trace.TraceEvent(TraceEventType.Error, (int)SeverityMessageType.None, string.Format("OpenTileConnectionToDevice: Failed to flush connection to device {0}", deviceCommunication));
                rj45ConnectionToDevice.Close();
                return null;
            }

            if (!PriroraDevice.GetIsTile(rj45ConnectionToDevice))
            {
                s_trace.TraceEvent(TraceEventType.Error, (int)SeverityMessageType.None, string.Format("OpenTileConnectionToDevice: Failed to verify device {0} as tile", deviceCommunication));
                rj45ConnectionToDevice.Close();
                return null;
            }

            return rj45ConnectionToDevice;
        }

        protected override void RegisterForDevices()
        {
            PriroraDeviceDetector.RegisterForDeviceInfo(UsbTileDetectorName, DeviceDetectedCallback);
        }

        /// <summary>
        /// A non-zero count means a firmware update is running; Interlocked.Read gives an atomic
        /// read of the 64-bit counter.
        /// </summary>
        private bool IsFirmwareUpdateInProgress()
        {
            return Interlocked.Read(ref m_tileFirmwareUpdateCount) != 0;
        }

        /// <summary>
        /// Runs for each detected device. It skips the device during firmware updates and for
        /// serials already pending or created, opens the tile, checks misconfiguration records,
        /// then queues or creates it under m_pendingTilesLock. Exceptions are traced and rethrown
        /// only when the process policy says so.
        /// </summary>
        private void DeviceDetectedCallback(PriroraDeviceCommunication deviceCommunication)
        {
            string serialNumber = deviceCommunication.Identifier;

            if (IsFirmwareUpdateInProgress())
            {
                s_trace.TraceEvent(TraceEventType.Warning, (int)SeverityMessageType.None, "DeviceDetectedCallback: Not adding tile " + serialNumber + " because firmware update is in progress");
                return;
            }

            try
            {
                // Checked before opening, so a device that is already known never gets a second
                // connection.
                if (IsDevicePending(serialNumber) || GetTileByDeviceIdentifier(serialNumber) != null)
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, (int)SeverityMessageType.None, "DeviceDetectedCallback: Existing tile " + serialNumber + " found");
                    return;
                }

                PendingTileData pendingTileData = OpenTile(deviceCommunication);

                if (pendingTileData == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, (int)SeverityMessageType.None, "DeviceDetectedCallback: Failed to open tile " + serialNumber);
                    return;
                }

                // A serial recorded as misconfigured with the same id is closed again without
                // another error. A different id means the tile now reports something new, so the
                // old record is dropped and the tile is tried again.
                MisconfiguredTileData existingMisconfiguredData = GetExistingMisconfiguredTileData(serialNumber);
                if (existingMisconfiguredData != null)
                {
                    if (existingMisconfiguredData.Id == pendingTileData.Id)
                    {
                        s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, $"DeviceDetectedCallback: Tile {serialNumber} is known as misconfigured. Closing.");
                        pendingTileData.Connection.Close();
                        return;
                    }
                    RemoveMisconfiguredData(serialNumber);
                }

                lock (this.m_pendingTilesLock)
                {
                    if (ShouldGenerateHardwareConfigFile)
                    {
                        AddPendingDevice(serialNumber, pendingTileData);
                    }
                    else
                    {
                        CreateTile(pendingTileData);
                    }

                    // Stamped inside the lock so WaitForTilesToBeFound sees the add time no
                    // earlier than the tile itself.
                    m_lastTileAddTime = Environment.TickCount;
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, (int)SeverityMessageType.None, $"DeviceDetectedCallback: Exception: {e}");
                // Plain throw keeps the original stack trace.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
            }
        }

        /// <summary>
        /// Returns pending data holding the open connection and tile id, or null with the
        /// connection already closed.
        /// </summary>
        private PendingTileData OpenTile(PriroraDeviceCommunication deviceCommunication)
        {
            string serialNumber = deviceCommunication.Identifier;

            s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, "OpenTile: Tile " + serialNumber + " found. Opening...");

            PendingTileData pendingTileData = new PendingTileData();
            pendingTileData.Connection = OpenTileConnectionToDevice(deviceCommunication);
            if (pendingTileData.Connection == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, (int)SeverityMessageType.None, "OpenTile: OpenTileConnectionToDevice for tile " + serialNumber + " failed");
                return null;
            }

            s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, "OpenTile: Connection to tile " + serialNumber + " now open");

            // Retrieve tile Id.
            pendingTileData.Id = PriroraDevice.ReadTileId(pendingTileData.Connection);

            // An id of zero is treated as unreadable, and the tile is rejected.
            if (pendingTileData.Id == 0) // May not have been programmed with software that contains a TileId
            {
                s_trace.TraceEvent(TraceEventType.Error, (int)SeverityMessageType.None, "OpenTile: Failed to read tile " + serialNumber + " id");
                pendingTileData.Connection.Close();
                return null;
            }

            // x4 prints the id as four lower-case hex digits, so id 26 appears as 0x001a.
            s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, String.Format("OpenTile: Tile {0} identified with id 0x{1:x4}", serialNumber, pendingTileData.Id));

            // Set blink mode to slow blink down and LCD colour so we know it's the tile we are trying to initialise.
            if (!PriroraDevice.InitTile(pendingTileData.Connection))
            {
                s_trace.TraceEvent(TraceEventType.Error, (int)SeverityMessageType.None, String.Format("OpenTile: Failed to initialise tile 0x{0:x4}", pendingTileData.Id));
                pendingTileData.Connection.Close();
                return null;
            }

            s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, String.Format("OpenTile: Tile 0x{0:x4} initialised", pendingTileData.Id));
            return pendingTileData;
        }

        /// <summary>
        /// Looks the tile up by id. A known but disconnected tile gets the new connection; a known
        /// connected tile is a duplicate and its new connection is closed; an unknown id has a tile
        /// built by the subclass. If the subclass cannot build one, the tile is recorded as
        /// misconfigured.
        /// </summary>
        private void CreateTile(PendingTileData pendingTileData)
        {
            PriroraDevice existingPriroraDevice = GetTileByTileId(pendingTileData.Id);
            Tile tile = existingPriroraDevice as Tile;
            if (tile != null)
            {
                // need to check it's not already opened, because this can happen if Activate was called multiple times for a given tile, possibly by different add-ins.
                if (!existingPriroraDevice.IsConnected)
                {
                    s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, $"CreateTile: Reopened closed tile id 0x{tile.TileId:x4}");
                    // The existing Tile object is reused, so registrations made when it was first
                    // created still hold.
                    tile.Connect(pendingTileData.Connection);
                    // isNewTile is false here, so stored fader calibration is applied when present
                    // instead of recalibrating.
                    InitialiseTile(tile, false);

                    s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, "CreateTile: reporting new update list");
                    SendUpdateListToFunction(); // need to send whether or not active; the updated firmware tile becomes inactive
                    SendTileInfoToFunction(); // need to send since some hardware version info is only moving about upon tile opening
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, (int)SeverityMessageType.None, $"CreateTile: Ignoring already opened tile id 0x{tile.TileId:x4}");
                    pendingTileData.Connection.Close();
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, $"CreateTile: No tile with id 0x{pendingTileData.Id:x4} exists yet. Creating one...");

                tile = CreateTileFromTileId(pendingTileData.Id);
                if (tile == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, (int)SeverityMessageType.None, String.Format("CreateTile: Unable to create new tile with id 0x{0:x4}", pendingTileData.Id));
                    // The record lets DeviceDetectedCallback ignore this device while its id is
                    // unchanged, and adds its id to RebuildHardwareConfigFile.
                    AddMisconfiguredTileData(pendingTileData.DevIdentifier, new MisconfiguredTileData { DevIdentifier = pendingTileData.DevIdentifier, Id = pendingTileData.Id
                    });
                    pendingTileData.Connection.Close();
                    // Persistent duration keeps the message on the status bar rather than letting
                    // it time out.
                    StatusBar.SendErrorMessage(new ErrorMsgEventArgs("Misconfigured tile detected.", MsgAssignerArgs.StatusMessageDuration.Persistent));
                    return;
                }

                s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, string.Format("CreateTile: Created new tile id 0x{0:x4}, type {1}", pendingTileData.Id, tile.TileType));
                tile.Connect(pendingTileData.Connection);
                // isNewTile true means calibration is reused only after an application restart.
                InitialiseTile(tile, true);
                s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, string.Format("CreateTile: Connected and initialised tile id 0x{0:x4}, h/w ver {1}, s/w current ver {2}, required ver {3}", pendingTileData.Id, tile.CachedHardwareVersion, tile.CurrentSwVersion, tile.RequiredSwVersion));

                // add tile to list of devices; this should send device list notification to all that care
                AddDevice(tile);

                // everything in place; register for hibernation events
                if (m_hibernationApplicator != null)
                {
                    // Registration happens only after AddDevice, so hibernation never reaches a
                    // tile that is not in the device list.
                    IHibernates eachHibernator = tile as IHibernates;
                    if (eachHibernator != null)
                    {
                        m_hibernationApplicator.RegisterHibernator(eachHibernator);
                    }
                }

                // Subclass notification comes before the tile and update lists are sent.
                OnTileCreated(tile);

                s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, "CreateTile: reporting new tile list");
                SendTileInfoToFunction();

                s_trace.TraceEvent(TraceEventType.Information, (int)SeverityMessageType.None, "CreateTile: reporting new update list");
                SendUpdateListToFunction();
            }
        }

        /// <summary>
        /// Starts the tile's threads, resends state, applies intensities, then picks calibration
        /// before the tile-specific init and announcement. Stored calibration is used when it
        /// exists and either the app restarted or the tile is reconnecting; otherwise faders are
        /// calibrated afresh. For example, a new tile on a fresh start always calibrates, even with
        /// stored data.
        /// </summary>
        private void InitialiseTile(Tile deviceTile, bool isNewTile)
        {
            // caller MUST flush the communications before calling CallTileSpecificInit.
            deviceTile.StartCommunicationThreads();
            deviceTile.Resend();

            SetInitialTileParameters(deviceTile);

            // Adds an entry for an unseen serial, so the FaderCalibration check below never sees a
            // missing tile.
            DeviceManagement.Tile tile = TileConfigurationData.GetOrCreateTileConfigFromSerial(deviceTile.Serial);
            bool faderCalibrationExists = tile.FaderCalibration.Any();
            if ((m_applicationWasRestarted || !isNewTile) && faderCalibrationExists)
            {
                deviceTile.ApplyExistingFaderCalibration(tile.FaderCalibration);
            }
            else
            {
                deviceTile.CalibrateFaders(true);
            }

            // Tile-specific init runs only after calibration is settled, and the announcement
            // comes last.
            deviceTile.CallTileSpecificInit();
            deviceTile.AnnounceInitComplete();
        }

        /// <summary>
        /// Sets both intensities and the fader move threshold, then applies the current hibernation
        /// state when an applicator exists and the tile supports it.
        /// </summary>
        protected virtual void SetInitialTileParameters(Tile tile)
        {
            SetTileSurfaceIntensities(tile);
            SetTileScreenIntensities(tile);
            tile.SetFaderMoveThreshold();

            // Null check for this as we may be runnning on an console: shouldn't have hibernation
            if (m_hibernationApplicator != null)
            {
                IHibernates tileAsHibernates = tile as IHibernates;
                if (tileAsHibernates != null) // Null check for this as we don't know what device type this is applied to: force it to obey hibernation
                {
                    m_hibernationApplicator.ApplyCurrentHibernationState(tileAsHibernates);
                }
            }
        }

        /// <summary>
        /// Stores the colour in tile RGB form before raising the change, so handlers read the new
        /// value.
        /// </summary>
        private void SetBacklightColour(BacklightColour colour)
        {
            BacklightColourRgb = RgbLedColours.ToTileRgb(colour);
            OnBacklightColourChanged();
        }

        protected abstract void GenerateHardwareConfigFile(IEnumerable<int> tileIds);

        protected abstract Tile CreateTileFromTileId(int tileId);

        /// <summary>
        /// Does nothing while generation is already pending, since WaitForTilesToBeFound will do
        /// it. Otherwise it builds the file from connected device ids plus misconfigured ids. It
        /// does not reload the store or recreate tiles here.
        /// </summary>
        internal void RebuildHardwareConfigFile()
        {
            if (ShouldGenerateHardwareConfigFile)
            {
                s_trace.TraceInformation("Requested rebuilding hardware configuration file, but we're already set to do it.");
                return;
            }
            s_trace.TraceInformation("Rebuilding hardware configuration file.");

            List<int> tileIds = Devices().Where(x => x.IsConnected).Select(x => x.TileId).ToList();
            tileIds.AddRange(MisconfiguredTiles().Select(m => m.Id));

            GenerateHardwareConfigFile(tileIds);
        }

        /// <summary>
        /// Switch function that rebuilds the hardware config; only an On switch event acts, and Off
        /// or non-switch input is ignored.
        /// </summary>
        class RebuildHardwareConfigFunction : AssignerFunction
        {
            private readonly TileManager m_tileManager;

            public RebuildHardwareConfigFunction(TileManager tileManager) : base("GenerateHardwareConfigFile", AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole), 0, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                // Short and long legends for the switch.
                AddLegends(new string[] { "Rebuild", "Rebuild Hardware Config" });
                m_tileManager = tileManager;
            }

            protected override void Input(ValueEventArgs e)
            {
                SwitchValueEventArgs switchEvent = e as SwitchValueEventArgs;
                if (switchEvent != null)
                {
                    if (switchEvent.SwitchValue == SwitchEventType.On)
                    {
                        m_tileManager.RebuildHardwareConfigFile();
                    }
                }
            }
        }

        /// <summary>
        /// Add a tile into the device manager.
        /// </summary>
        /// <param name="argsValueObject"></param>
        private void FakeATile(UserArgumentValues argsValueObject)
        {
            // Creates and registers a tile object with no connection, so no Connect,
            // InitialiseTile or hibernation registration happens for it.
            int tileId;
            if (!PriroraDeviceManager.FetchTileIdFromArgs(argsValueObject, out tileId))
            {
                return;
            }

            // check for already added tiles
            if (Devices().Any(x => x.TileId == tileId))
            {
                Console.WriteLine(String.Format("Tile with ID 0x{0:x4} already exists", tileId));
                return;
            }

            Tile newTile = CreateTileFromTileId(tileId);
            if (newTile == null)
            {
                Console.WriteLine(String.Format("Unable to create tile with ID 0x{0:x4}", tileId));
                return; // tile not supported maybe?
            }

            // Added and announced like a detected tile, so listeners see it in the device and tile
            // lists.
            AddDevice(newTile);
            OnTileCreated(newTile);
            SendTileInfoToFunction();
            Console.WriteLine(String.Format("Created tile with ID 0x{0:x4}", tileId));
        }

        protected override void AddTerminalCommands(CmdLevel level)
        {
            // call base class default commands
            base.AddTerminalCommands(level);

            // add tile specific commands
            level.AddCmd(new Cmd("FakeATile", "Tricks the system into thinking there is a physical tile attached.",
                new CmdArgsDelegate(this.FakeATile),
                new MandatoryArgument("Tile ID", "Hex ID of the tile in the form 0x1234.")));

            // Same entry point as the rebuild switch, so the already-pending check applies here
            // too.
            level.AddCmd(new Cmd("RegenHwConfig", "Regenerates the hardware config file.", RebuildHardwareConfigFile));

            level.AddCmd(new Cmd("SetTileBitmapDisplayDelay", "Sets a delay in milliseconds that the tile display thread will wait after queuing an image to the tile.",
                SetTileBitmapDisplayDelay,
                new MandatoryArgument("ThreadDelay", "Number of milliseconds that the tile displays.")));
        }

        /// <summary>
        /// Non-integer input is rejected with a warning, and a negative value is clamped, so -50
        /// becomes 0 before it is passed to TileBitmapDisplay.
        /// </summary>
        private void SetTileBitmapDisplayDelay(UserArgumentValues argsValueObject)
        {
            int milliseconds;
            if (!argsValueObject.GetInt32ValueForArgument("ThreadDelay", out milliseconds))
            {
                s_trace.TraceEvent(TraceEventType.Warning, (int)SeverityMessageType.None, "SetTileBitmapDisplayDelay: You must supply a integer value for the delay in milliseconds.");
                return;
            }

            if (milliseconds < 0)
            {
                milliseconds = 0;
                s_trace.TraceEvent(TraceEventType.Warning, (int)SeverityMessageType.None, string.Format("SetTileBitmapDisplayDelay: Receieved negative value for milliseconds. Defaulting to {0}ms.", milliseconds));
            }

            s_trace.TraceEvent(TraceEventType.Warning, (int)SeverityMessageType.None, string.Format("SetTileBitmapDisplayDelay: Setting bitmap display thread delay value to {0}ms.", milliseconds));
            TileBitmapDisplay.SetUpdateThreadDelay(milliseconds);
        }
        #endregion
    }
}
