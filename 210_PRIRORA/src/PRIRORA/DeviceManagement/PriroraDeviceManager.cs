/*
 * Keeps the set of connected tiles for one process-wide manager and fans settings and commands out
 * to them. The constructor stores itself in Instance. Initialise registers the TILES terminal
 * commands, and StartManaging asks the subclass to register for devices, starts metering and
 * subscribes to flash events. Devices, misconfigured tiles, non-PRIRORA identifiers and pending
 * devices each sit in their own collection behind their own lock object, and most per-tile
 * operations loop over the device list while holding m_syncObject. Surface and screen intensities
 * start at -1, so nothing is pushed to tiles until the UI sends settings, and test mode swaps in a
 * separate surface intensity. Firmware updates pass through an interlocked counter, so only one
 * runs at a time, whether it comes from a terminal command or from the assigner function.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Hibernation;
using PRIRORA.ValdaRio;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.UtilsLib;
using PRIRORA.TelviLor;
using ITileSetsScreenIntensity = PRIRORA.DeviceManagement.IO.Screen.ITileSetsScreenIntensity;

namespace PRIRORA.DeviceManagement
{
  /// <summary>
  /// Abstract base class for managing the connected tiles.
  /// </summary>
  public abstract class PriroraDeviceManager : IDisposable
  {
    #region Public Functions

    /// <summary>
    /// Registers for the device types created by each specific instance of PriroraWin32DeviceManager, i.e. FaderDevice and PotDevice
    /// </summary>
    protected abstract void RegisterForDevices();
    #endregion

    #region Constructor

    /// <summary>
    /// This constructor is protected for use when inheriting.
    /// </summary>
    /// <param name="testModeSurfaceIntensityPercentage">Surface intensity percentage to use if TestMode is turned on</param>
    /// <param name="applicationWasRestarted">True if the application has been restarted</param>
    protected PriroraDeviceManager(double testModeSurfaceIntensityPercentage, bool applicationWasRestarted)
    {
      // Checks Instance before it is overwritten below, so a second manager is reported while the
      // first is still the registered one.
      PriroraAssert.Assert(Instance == null, "Created multiple prirora device managers.");

      Instance = this;

      m_getTileFirmwareVersionsFunction = new TileFirmwareVersionDataFunction();
      // The function gets this manager so its Input can call back into UpdateTileFirmware.
      m_updateFirmwareFunction = new UpdateFirmwareFunction(this);
      m_applicationWasRestarted = applicationWasRestarted;
      // -1 is a sentinel. SetTileSurfaceIntensities returns early on any negative value, so tiles
      // are left alone until SetSurfaceIntensity stores a real percentage.
      SurfaceIntensityPercentage = -1.0;
      // Same sentinel for the screen. SetTileScreenIntensities skips every tile until
      // SetScreenIntensity has run.
      ScreenIntensityPercentage = -1;


      m_testModeSurfaceIntensityPercentage = testModeSurfaceIntensityPercentage;

      // The applicator exists only when this option is true. ApplyInitialHibernationState and
      // RegisterHibernator both check it for null, so with the option off they do nothing.
      if (global::Options.Options.SupportsSurfaceHibernation == true)
      {
        m_hibernationApplicator = new HibernationApplicator();
      }
    }

    #endregion

    #region Terminal Commands

    //
    //  Terminal Commands
    //
    private static readonly SeverityTraceSource s_tracer = new SeverityTraceSource("PriroraDeviceManager", SourceLevels.Information);

    /// <summary>
    /// Every command added in AddTerminalCommands lives under this level, which Initialise then
    /// hands to the interpreter.
    /// </summary>
    private readonly CmdLevel m_commandLevel = new CmdLevel("TILES", "Tile commands");

    public CmdLevel CommandLevel { get { return m_commandLevel; } }

    /// <summary>
    /// The command level is filled before it is registered, so the interpreter receives every
    /// command at once, including any a subclass adds in its override.
    /// </summary>
    public void Initialise()
    {
      // Our sub class might want to add to our terminal commands - allow this to happen
      AddTerminalCommands(CommandLevel);

      Singleton<Interp>.Instance.AddCmd(CommandLevel);
    }

    /// <summary>
    /// An override that does not call this base method leaves out every standard tile command
    /// listed here.
    /// </summary>
    protected virtual void AddTerminalCommands(CmdLevel level)
    {
      level.AddCmd(new Cmd("Show", "Show all information about PriroraDeviceManager", Show));
      level.AddCmd(new Cmd("Search", "Search for Prirora devices.", SearchForDevices));
      level.AddCmd(new Cmd("ShowTiles", "Show all detected Prirora devices.", ShowTiles));

      // Restart Tile
      level.AddCmd(new Cmd("RestartTile", "Restart the tile with the given serial", RestartTile,
        new MandatoryArgument("serial", "Serial number of tile to restart.")));

      // Init Tile
      level.AddCmd(new Cmd("InitTile", "Init the tile with the given serial", InitTile,
        new MandatoryArgument("serial", "Serial number of tile to init.")));

      level.AddCmd(new Cmd("ShowControls", "Show all detected Prirora device controls.", ShowControls));
      level.AddCmd(new Cmd("CAL", "Calibrate faders.", CalibrateFadersCommand));
      level.AddCmd(new Cmd("Lock", "Lock the tiles.", LockTiles));
      level.AddCmd(new Cmd("Unlock", "Unlock the tiles.", UnlockTiles));

      // Update
      level.AddCmd(new Cmd("Update", "Update a tile's firmware.", UpdateFirmware,
        new MandatoryArgument("Tile ID", "Hex ID of the tile in the form 0x1234.")));

      // Disconnect
      level.AddCmd(new Cmd("Disconnect", "Force a tile to disconnect.", Disconnect,
                           new MandatoryArgument("Tile ID", "Hex ID of the tile in the form 0x1234.")));

      // LED Calibration
      level.AddCmd(new Cmd("calLED", "Calibrate RGB LED colours.", CalibrateLedColour,
                           new MandatoryArgument("on", "true or false.")));

      // Soak mode colour change before move
      string soakModeFaderMoveCountCommandString = "SoakModeFaderMoveCount";
      // The count argument is optional, so running the command with no argument just prints the
      // current value.
      level.AddCmd(new Cmd(soakModeFaderMoveCountCommandString, "Sets/gets how many soak mode colour changes before the fader moves.", SoakModeFaderMoveCount,
                           new OptionalArgument("count", "How many soak mode colour changes before the fader moves.")));

      level.AddCmd(new Cmd("GetControlStates", "Requests the current control states for the tile.", RequestTileControlStates));

      // Allows the interval of seconds between logging bytes transfered to be set
      level.AddCmd(new Cmd("SetBytePerSecondInterval", "Set the number of seconds between logging the number of bytes sent and received. Set 0 to disable the logging.", SetBytesPerSecondLogInterval,
                            new MandatoryArgument("Interval", "The interval between logging the number of bytes sent and received.")));

      // Used to see if the right tiles are connected for faders test modes
      level.AddCmd(new Cmd("NumTilesConnected", "Displays the number of tiles connected", DisplayNumTilesConnected));

      // Upload Firmware via tile index
      level.AddCmd(new Cmd("UpdateByIndex", "Update a tile's firmware by the connected index", UpdateFirmwareByIndex,
                            new MandatoryArgument("tileIndex", "Zero based index of the tile that will be updated.")));
    }

    /// <summary>
    /// Looks the tile up by exact serial while holding the device lock, then releases the lock
    /// before talking to the tile, so a slow restart does not block other device operations.
    /// </summary>
    private void RestartTile(UserArgumentValues args)
    {
      string tileSerial;
      if (!args.GetValueForArgument("serial", out tileSerial))
      {
        Console.WriteLine("You must supply a serial number for the tile to restart.");
        return;
      }

      PriroraDevice tile;
      lock (m_syncObject)
      {
        // Find returns the first match or null. A tile whose Serial is null never matches the
        // string argument.
        tile = m_devices.Find(x => x.Serial == tileSerial);
      }

      if (tile == null)
      {
        Console.WriteLine("Could not find tile with serial " + tileSerial);
        return;
      }

      // A disconnected tile can still be found in the list, so connection is checked separately
      // from the lookup.
      if (tile.IsConnected == false)
      {
        Console.WriteLine("Cannot restart a tile which is not connected.");
        return;
      }

      bool result = tile.RestartTile();
      Console.WriteLine(string.Format("Restart tile returned {0}", result));
    }

    /// <summary>
    /// Same lookup and checks as RestartTile, but it asks the tile to run its init sequence.
    /// </summary>
    private void InitTile(UserArgumentValues args)
    {
      string tileSerial;
      if (!args.GetValueForArgument("serial", out tileSerial))
      {
        Console.WriteLine("You must supply a serial number for the tile to init.");
        return;
      }

      PriroraDevice tile;
      lock (m_syncObject)
      {
        tile = m_devices.Find(x => x.Serial == tileSerial);
      }

      if (tile == null)
      {
        Console.WriteLine("Could not find tile with serial " + tileSerial);
        return;
      }

      if (tile.IsConnected == false)
      {
        Console.WriteLine("Cannot init a tile which is not connected.");
        return;
      }

      bool success = tile.InitTile();
      Console.WriteLine(string.Format("Init tile returned {0}", success));
    }

    private void Show()
    {
      // An empty preamble prints the report with no prefix on each line.
      Show("");
    }

    private void DisplayNumTilesConnected()
    {
      // Devices() returns a copy, so the count is taken without holding the device lock.
      Console.WriteLine(Devices().Where(x => x.IsConnected).Count());
    }

    private void RequestTileControlStates()
    {
      lock (m_syncObject)
      {
        foreach (PriroraDevice priroraDevice in m_devices)
        {
          // Only switch states are requested by this command.
          priroraDevice.GetControlStates(PriroraDevice.RequestControlStates.Switches);
        }
      }
    }

    /// <summary>
    /// The interval goes to each tile in the list at the moment of the call, and per the command
    /// help, 0 turns the logging off. A non-integer argument changes nothing.
    /// </summary>
    private void SetBytesPerSecondLogInterval(UserArgumentValues args)
    {
      int logBytesPerInterval;
      if (args.GetInt32ValueForArgument("Interval", out logBytesPerInterval) == false)
      {
        Console.WriteLine("Missing or unable to convert parameter into an integer.");
        return;
      }
      Console.WriteLine(string.Format("Interval to log the number of bytes sent/received set to every {0} seconds", logBytesPerInterval));

      lock (m_syncObject)
      {
        foreach (PriroraDevice priroraDevice in m_devices)
        {
          priroraDevice.SetLogBytesPerInterval(logBytesPerInterval);
        }
      }
    }

    /// <summary>
    /// Accepts an ID with or without a 0x prefix: "0x1a2B" becomes "1a2B" and parses as hex to
    /// 6699. On any failure tileId is left at 0 and false is returned after a console message.
    /// </summary>
    protected static bool FetchTileIdFromArgs(UserArgumentValues args, out int tileId)
    {
      tileId = 0;

      string tileIdHexString;

      if (!args.GetValueForArgument("Tile ID", out tileIdHexString))
      {
        Console.WriteLine("Please specify a tile ID.");
        return false;
      }

      // Only a lowercase "0x" is removed. With an uppercase "0X" prefix the text is not valid hex,
      // so TryParse rejects it.
      tileIdHexString = tileIdHexString.Replace("0x", "");
      if (!Int32.TryParse(tileIdHexString, System.Globalization.NumberStyles.HexNumber,
        System.Globalization.CultureInfo.InvariantCulture, out tileId))
      {
        Console.WriteLine("Please specify a valid tile ID of the form 0x1234.");
        return false;
      }

      return true;
    }

    /// <summary>
    /// Reads the argument named "Tile Serial". No format check is made on the value.
    /// </summary>
    protected static bool FetchTileSerialFromArgs(UserArgumentValues args, out string tileSerial)
    {
      if (!args.GetValueForArgument("Tile Serial", out tileSerial))
      {
        Console.WriteLine("Please specify a tile Serial.");
        return false;
      }

      return true;
    }

    /// <summary>
    /// Both failure paths print their own message and return null, so callers only need a null
    /// check.
    /// </summary>
    protected PriroraDevice GetTileFromArgs(UserArgumentValues args)
    {
      int tileId;
      if (!FetchTileIdFromArgs(args, out tileId))
      {
        return null;
      }

      PriroraDevice tile = GetTileByTileId(tileId);
      if (tile == null)
      {
        // x4 prints the ID as at least four lowercase hex digits, so 26 shows as 0x001a.
        Console.WriteLine(string.Format("Could not find a tile with ID 0x{0:x4}", tileId));
      }

      return tile;
    }

    private void SearchForDevices()
    {
      PriroraDeviceDetector.PromptRedetection("User command");
    }

    /// <summary>
    /// The device lock and the misconfigured lock are taken one after the other, never nested.
    /// </summary>
    private void ShowTiles()
    {
      lock (m_syncObject)
      {
        foreach (PriroraDevice device in m_devices)
        {
          // When the tile has no current serial, its previous serial is printed in its place.
          Console.WriteLine(string.Format("Tile: ID 0x{0:x4}, HW Ver: {1}, FW Ver: [", device.TileId, device.CachedHardwareVersion) +
                            string.Format("Cur: {0}, Req: {1}], UpToDate: {2}, Conn. State: {3},",
                                          device.CurrentSwVersion, device.RequiredSwVersion,
                                          device.IsUpToDate(), device.GetConnectionStateDiagString()) +
                            " " + (device.Serial != null
                                     ? "Serial: " + device.Serial
                                     : "Prev. Serial: " + device.PreviousSerial));
        }
      }
      lock (m_misconfiguredLockObj)
      {
        foreach (MisconfiguredTileData tileData in m_misconfiguredTiles.Values)
        {
          Console.WriteLine(string.Format("Misconfigured Tile: Serial {0}, ID 0x{1:x4}",
                                          tileData.DevIdentifier, tileData.Id));
        }
      }
    }

    private void ShowControls()
    {
      lock (m_syncObject)
      {
        foreach (PriroraDevice priroraDevice in m_devices)
        {
          priroraDevice.ShowControls();
        }
      }
    }

    private void CalibrateFadersCommand()
    {
      CalibrateFaders();
    }

    /// <summary>
    /// Convert.ToBoolean accepts "true" or "false" in any letter case and throws FormatException
    /// for other text.
    /// </summary>
    private void CalibrateLedColour(UserArgumentValues args)
    {
      string arg;
      args.GetValueForArgument("on", out arg);
      bool enableCalibration = Convert.ToBoolean(arg, System.Globalization.CultureInfo.InvariantCulture);
      RebuildTiles(enableCalibration);
    }

    /// <summary>
    /// Any LED status other than Off turns calibration on. Event args that are not LED values are
    /// ignored.
    /// </summary>
    protected void CalibrationStateCtrl_DisplayChanged(object sender, ValueEventArgs e)
    {
      LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;
      if (null == ledValueEventArgs)
      {
        // This is a value we are not interested in.
        return;
      }
      bool enableCalibration = (ledValueEventArgs.LedStatus != LedStatus.Off);
      RebuildTiles(enableCalibration);
    }

    /// <summary>
    /// Sets the mode on every tile while holding the lock, then calls the subclass hook after the
    /// lock is released.
    /// </summary>
    private void RebuildTiles(bool enableCalibration)
    {
      lock (m_syncObject)
      {
        foreach (PriroraDevice priroraDevice in m_devices)
        {
          priroraDevice.SetConfigurationMode(enableCalibration);
        }
      }

      // Allow sub-class to check for extra info.
      DisplayCalibrationStateChanged(enableCalibration);
    }


    /// <summary>
    /// Hook for subclasses. It runs after every tile has received the new configuration mode.
    /// </summary>
    protected virtual void DisplayCalibrationStateChanged(bool isOn)
    {
      // Does nothing in the base.
      // Allow sub-class to check for extra info.
    }

    /// <summary>
    /// The count is stored in a static on TestFaderAndMetersFunction, so it is shared by every user
    /// of that value.
    /// </summary>
    private static void SoakModeFaderMoveCount(UserArgumentValues args)
    {
      int count;
      // A count that is present but not an integer is ignored, and the unchanged value is printed.
      if (args.ArgumentIsPresent("count") && args.GetInt32ValueForArgument("count", out count))
      {
        TestFaderAndMetersFunction.SoakMoveCount = count;
      }

      Console.WriteLine(string.Format("Soak mode fader move count is {0}", TestFaderAndMetersFunction.SoakMoveCount));
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Access to the PriroraDeviceManager singleton.
    /// </summary>
    public static PriroraDeviceManager Instance { get; protected set; }

    /// <summary>
    /// The backlight colour in RGB both static because it is asked for before any instance of PriroraDeviceManager could be created
    /// and could be asked for from lots of places all using the same value.
    /// </summary>
    public static Rgb BacklightColourRgb
    {
      get { return m_backlightColourRgb; }
      // Setting the colour does not raise BacklightColourChanged. That event fires only through
      // OnBacklightColourChanged.
      set { m_backlightColourRgb = value; }
    }

    /// <summary>
    /// Holds -1 until SetSurfaceIntensity is first called, and that value stops any intensity
    /// reaching the tiles.
    /// </summary>
    public double SurfaceIntensityPercentage { get; protected set; }

    public double TestModeSurfaceIntensityPercentage
    {
      get { return m_testModeSurfaceIntensityPercentage; }
    }

    #endregion

    #region Public Events

    // Fires when backlight colour changed
    public static event EventHandler BacklightColourChanged;

    #endregion

    #region Public Constants

    public const LedColourType DefaultColour = LedColourType.White;

    #endregion

    #region Event Handlers

    // Fires when a tile is created
    public event EventHandler<TileValueEventArgs> TileCreated;

    #endregion

    #region Private Static Variables

    /// <summary>
    /// The backlight colour in RGB both static because it is asked for before any instance of PriroraDeviceManager could be created
    /// and could be asked for from lots of places all using the same value.
    /// </summary>
    private static Rgb m_backlightColourRgb = RgbLedColours.ToTileRgb(BacklightColour.White);

    #endregion

    #region Private Variables

    /// <summary>
    /// Backing field for the screen percentage. The wrapper property adds no logic.
    /// </summary>
    private int m_ScreenIntensityPercentage;
    /// <summary>
    /// After SetScreenIntensity this is a whole number from 0 to 100, because the double is
    /// truncated. Before that it is -1.
    /// </summary>
    private int ScreenIntensityPercentage
    {
      get
      {
        return m_ScreenIntensityPercentage;
      }
      set
      {
        m_ScreenIntensityPercentage = value;
      }
    }

    /// <summary>
    /// Started and stopped by StartMetering and StopMetering, and disposed in Dispose(bool).
    /// </summary>
    private readonly PriroraDeviceMeterManager m_appMeterManager = new PriroraDeviceMeterManager();
    /// <summary>
    /// Receives the list of tile details built by SendTileInfoToFunction.
    /// </summary>
    private readonly TileFirmwareStatusFunction m_tileFirmwareStatusFunction = new TileFirmwareStatusFunction("Tile Information", AssignerRegularity.PerConsole, 0, 0);
    /// <summary>
    /// Guards m_devices only. The misconfigured, non-PRIRORA and pending collections each have
    /// their own lock.
    /// </summary>
    private readonly object m_syncObject = new object();
    private readonly List<PriroraDevice> m_devices = new List<PriroraDevice>();
    /// <summary>
    /// Keyed by device identifier. Adding an identifier already present makes Dictionary.Add throw.
    /// </summary>
    private readonly Dictionary<string, MisconfiguredTileData> m_misconfiguredTiles = new Dictionary<string, MisconfiguredTileData>();
    protected readonly object m_misconfiguredLockObj = new object();

    /// <summary>
    /// Identifiers already known not to be PRIRORA devices. HashSet ignores repeats.
    /// </summary>
    private readonly HashSet<string> m_nonPriroraDevices = new HashSet<string>();
    protected readonly object m_nonPriroraDeviceLockObj = new object();

    private readonly object m_pendingDevicesLockObj = new object();
    /// <summary>
    /// Keyed by device identifier. Pending devices also receive flash commands in OnFlash, although
    /// they are not in m_devices.
    /// </summary>
    private readonly Dictionary<string, PendingTileData> m_pendingDevices = new Dictionary<string, PendingTileData>();

    /// <summary>
    /// Environment.TickCount in milliseconds, set in StartManaging and on every AddDevice.
    /// </summary>
    protected long m_lastTileAddTime;

    private readonly TileFirmwareVersionDataFunction m_getTileFirmwareVersionsFunction;
    private readonly UpdateFirmwareFunction m_updateFirmwareFunction;
    protected readonly bool m_applicationWasRestarted;
    /// <summary>
    /// 0 when no firmware update is running and 1 while one is. It changes only through Interlocked
    /// calls in UpdateTileFirmware.
    /// </summary>
    protected long m_tileFirmwareUpdateCount;

    /// <summary>
    /// Read by SetTileSurfaceIntensities to choose between the test and normal surface percentage.
    /// </summary>
    private bool m_TestModeIsOn;

    private readonly double m_testModeSurfaceIntensityPercentage;

    #endregion

    #region Private Functions

    #region Test Mode Handling

    /// <summary>
    ///  Methods to control testing enable/disable.
    /// </summary>
    /// <param name="enable"> Yes/No (from a UI button). </param>
    public void EnableTestMode(bool enable)
    {
      // Compared before overwriting so the surface-intensity steps below run only on a real
      // change, while metering and the per-tile calls happen on every call.
      bool testModeStateChanged = m_TestModeIsOn != enable;
      m_TestModeIsOn = enable;

      // Stop metering while in test mode, restart it afterwards.
      if (enable)
      {
        StopMetering();
      }
      else
      {
        StartMetering();
      }

      // Turn on surface test mode.
      if (testModeStateChanged && enable)
      {
        // Runs after m_TestModeIsOn is set true, so the test percentage is applied before the
        // tiles are told to enter test mode.
        StartSurfaceIntensity();
      }

      // tell each tile about test mode changes.
      lock (m_syncObject)
      {
        foreach (PriroraDevice priroraDevice in m_devices)
        {
          // Each tile is told inside the device lock, so tiles added at the same time cannot be
          // missed by the loop.
          priroraDevice.EnableTestMode(enable);
        }
      }

      // turn off surface test mode.
      if (testModeStateChanged && enable == false)
      {
        // By now m_TestModeIsOn is false, so the deferred reapply restores the normal surface
        // percentage.
        TidyUpTestMode();
      }
    }

    /// <summary>
    /// Tiles that do not implement IHibernates are skipped. So is every tile when no applicator was
    /// created.
    /// </summary>
    protected void ApplyInitialHibernationState(PriroraDevice priroraDevice)
    {
      if (m_hibernationApplicator != null)
      {
        IHibernates hibernationControllable = priroraDevice as IHibernates;
        if (hibernationControllable != null)
        {
          m_hibernationApplicator.ApplyCurrentHibernationState(hibernationControllable);
        }
      }
    }

    /// <summary>
    /// Same guards as ApplyInitialHibernationState, but it registers the tile with the applicator
    /// instead of applying state once.
    /// </summary>
    protected void RegisterHibernator(PriroraDevice priroraDevice)
    {
      if (m_hibernationApplicator != null)
      {
        IHibernates hibernationControllable = priroraDevice as IHibernates;
        if (hibernationControllable != null)
        {
          m_hibernationApplicator.RegisterHibernator(hibernationControllable);
        }
      }
    }

    /// <summary>
    /// This blocks the caller, here EnableTestMode, for 500 ms before the tiles are put into test
    /// mode.
    /// </summary>
    private void StartSurfaceIntensity()
    {
      ApplySurfaceIntensities();

      // Need to wait long enough for the Tiles to register that brightness has been turned up
      // Otherwise the intensity will never be turned back down again
      Thread.Sleep(500);
    }

    /// <summary>
    /// Returns at once. The reapply runs later on a thread-pool thread.
    /// </summary>
    private void TidyUpTestMode()
    {
      // Queue for pooled thread to tidyup test mode
      ThreadPool.QueueUserWorkItem(SetIntensities);
    }

    /// <summary>
    /// Waits one second, then applies whatever test state and percentage are current at that
    /// moment. Exceptions are traced and rethrown only when ProcessUtil says unhandled exceptions
    /// end the process, and the debug name is cleared either way.
    /// </summary>
    private void SetIntensities(object state)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("ApplySurfaceIntensities");
        Thread.Sleep(1000);
        ApplySurfaceIntensities();
      }
      catch (Exception ex)
      {
        s_tracer.TraceEvent(TraceEventType.Information, 0, string.Format("Error applying surface intensities {0}", ex));
        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
        {
          throw;
        }
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    #endregion

    private void StartMetering()
    {
      m_appMeterManager.StartMeters();
    }

    private void StopMetering()
    {
      m_appMeterManager.StopMeters();
    }

    private void OnFlash(object sender, FlashDataEventArgs e)
    {
      // Bit 0 is the fast flash and bit 1 is the normal flash. Both on gives 3, only FlashOn gives
      // 2, and neither gives 0.
      byte flashCmd = (byte)((e.FastFlashOn ? 1 : 0) | (e.FlashOn ? 2 : 0));

      // Connected tiles are sent the flash first, then pending devices, each under its own lock
      // held separately.
      lock (m_syncObject)
      {
        foreach (PriroraDevice device in m_devices)
        {
          device.SendFlash(flashCmd);
        }
      }

      lock (m_pendingDevicesLockObj)
      {
        foreach (PendingTileData pendingDevice in m_pendingDevices.Values)
        {
          pendingDevice.SendFlash(flashCmd);
        }
      }
    }

    /// <summary>
    /// Runs under the device lock, so it also serialises with other loops over m_devices.
    /// </summary>
    private void ApplySurfaceIntensities()
    {
      lock (m_syncObject)
      {
        foreach (PriroraDevice priroraDevice in m_devices)
        {
          SetTileSurfaceIntensities(priroraDevice);
        }
      }
    }

    protected void SetTileSurfaceIntensities(PriroraDevice tile)
    {
      // A negative percentage skips the tile even in test mode, so test intensity is not applied
      // before the UI has sent its first setting.
      if (SurfaceIntensityPercentage < 0)
      {
        // We haven't received the settings from the UI yet
        return;
      }

      // Test mode takes priority. With test mode on, a test percentage of 100 and a surface
      // percentage of 40, the tile gets 100.
      double percentageIntensity = m_TestModeIsOn ? TestModeSurfaceIntensityPercentage : SurfaceIntensityPercentage;
      tile.SetSurfaceIntensityPercentages(percentageIntensity);
    }

    /// <summary>
    /// Maps a percentage onto the tile's own units. With a maximum of 255, 50% gives 127.5, and
    /// Math.Round's default round-to-even makes it 128. With a minimum of 20, 5% gives 12.75,
    /// rounds to 13 and is raised to 20. 0% stays 0.
    /// </summary>
    private ushort ScaleScreenIntensity(ITileSetsScreenIntensity tile, double percentage)
    {
      double unitsPerPercent = tile.MaxScreenIntensity / 100.0;
      double intensity = Math.Round(percentage * unitsPerPercent);
      // Caps values above 100% at the tile maximum.
      intensity = Math.Min(intensity, (double)tile.MaxScreenIntensity);
      // The minimum applies only to nonzero results, so a 0% request still reaches the tile as 0.
      if (intensity > 0)
      {
        intensity = Math.Max(intensity, (double)tile.MinScreenIntensity);
      }
      // The value is already whole and within the tile's range, so the cast loses nothing.
      return (ushort)intensity;
    }

    /// <summary>
    /// Applied to each tile in the list under the device lock. Lock and unlock differ only in this
    /// flag.
    /// </summary>
    private void SetTileLock(bool lockIt)
    {
      lock (m_syncObject)
      {
        foreach (PriroraDevice device in m_devices)
        {
          device.EnableTileLock(lockIt);
        }
      }
    }

    #endregion

    #region Protected Virtual Functions

    /// <summary>
    /// Allows a derived class to add some specialised messages of no interest to other
    /// PriroraDeviceManagers.
    /// </summary>
    /// <param name="tile">Specialised type of PriroraFaderDevice or PriroraKnobDevice</param>
    protected virtual void OnTileCreated(PriroraDevice tile)
    {
      // The event is raised only when it has subscribers. An override that skips the base call
      // stops TileCreated from firing.
      if (TileCreated != null)
      {
        TileCreated(this, tile.GetValueEventArgs());
      }
    }

    /// <summary>
    /// Writes all information about the tile manager to the console.
    /// </summary>
    /// <param name="preamble">Text written at the start of each line</param>
    public virtual void Show(string preamble)
    {
      // The non-PRIRORA list is printed from a copy. Each other collection is printed while its
      // own lock is held.
      Console.WriteLine(preamble + "Tile Manager Info:");
      Console.WriteLine(preamble + "  Non-PRIRORA Devices:");
      foreach (string nonPriroraDevice in NonPriroraDevices())
      {
        Console.WriteLine(preamble + "    Non-PRIRORA Device " + nonPriroraDevice);
      }
      Console.WriteLine(preamble + "  Misconfigured Tiles:");
      lock (m_misconfiguredLockObj)
      {
        foreach (var pair in m_misconfiguredTiles)
        {
          Console.WriteLine(string.Format("{0}    Misconfigured Tile: {1}", preamble, pair.Value));
        }
      }

      Console.WriteLine(preamble + "  Pending Tiles:");
      lock (m_pendingDevicesLockObj)
      {
        foreach (var pair in m_pendingDevices)
        {
          Console.WriteLine(string.Format("{0}    Pending Tile: {1}", preamble, pair.Value));
        }
      }

      // The current TickCount is printed next to the last add time so the elapsed time can be read
      // off. For example, 5000 and 12000 mean 7 seconds since the last tile was added.
      Console.WriteLine(string.Format("{0}  Last add time ticks: {1} (ticks now: {2})",
                                      preamble, m_lastTileAddTime, Environment.TickCount));
      Console.WriteLine(string.Format("{0}  Tile firmware update count: {1}",
                                      preamble, m_tileFirmwareUpdateCount));

      Console.WriteLine(string.Format("{0}  Surface Intensity: {1}%",
                                      preamble, SurfaceIntensityPercentage));

      Console.WriteLine(string.Format("{0}  Screen Intensity Percentage: {1}",
                                      preamble, ScreenIntensityPercentage));

      Console.WriteLine(string.Format("{0}  Test Mode Surface Intensity: {1}%",
                                      preamble, TestModeSurfaceIntensityPercentage));

      Console.WriteLine(string.Format("{0}  Test Mode Is On: {1}",
                                      preamble, m_TestModeIsOn));

      Console.WriteLine(preamble + "  Tiles:");
      lock (m_syncObject)
      {
        foreach (PriroraDevice priroraDevice in m_devices)
        {
          priroraDevice.Show(preamble + "    ");
          Console.WriteLine();
        }
      }
    }
    #endregion

    #region Public Functions

    /// <summary>
    /// Starts managing the tiles.
    /// </summary>
    public void StartManaging()
    {
      // Set before RegisterForDevices so the add time has a starting value even if no tile is ever
      // added.
      m_lastTileAddTime = Environment.TickCount;
      RegisterForDevices();
      StartMetering();
      // This subscription is removed again in Dispose.
      Singleton<FlashThread>.Instance.Event += OnFlash;
      Singleton<TestMode>.Instance.Init();
    }

    /// <summary>
    /// Skips every tile until a screen percentage has been set. Tiles that do not implement
    /// ITileSetsScreenIntensity are left alone.
    /// </summary>
    public void SetTileScreenIntensities(PriroraDevice tile)
    {
      if (ScreenIntensityPercentage < 0)
      {
        // We haven't received the settings from the UI yet
        return;
      }

      ITileSetsScreenIntensity screenTile = tile as ITileSetsScreenIntensity;
      if (screenTile != null)
      {
        ushort intensity = ScaleScreenIntensity(screenTile, ScreenIntensityPercentage);
        screenTile.SetScreenIntensity(intensity);
      }
    }

    public void LockTiles()
    {
      SetTileLock(true);
    }

    public void UnlockTiles()
    {
      SetTileLock(false);
    }

    /// <summary>
    /// Asks the tile to calibrate themselves.
    /// </summary>
    public void CalibrateFaders()
    {
      // Every tile in the list is asked in turn while the device lock is held.
      lock (m_syncObject)
      {
        foreach (PriroraDevice priroraDevice in m_devices)
        {
          priroraDevice.CalibrateFaders(false);
        }
      }
    }

    /// <summary>
    /// Sends a list of all detected tiles and tile information to the TileFirmwareVersionDataFunction.
    /// </summary>
    public void SendUpdateListToFunction()
    {
      // Tiles with an empty or null current version get no row. The rest get one row each: missing
      // file first, then not up to date, else up to date.
      List<VersionData> updateList = new List<VersionData>();

      // Build list
      lock(m_syncObject)
      { 
        foreach (PriroraDevice priroraDevice in m_devices)
        {
          var currentVersion = priroraDevice.CurrentSwVersion;
          var requiredVersion = priroraDevice.RequiredSwVersion;
          // Only get firmware update data if strings not null
          if (!String.IsNullOrEmpty(currentVersion))
          {
            var firmwareUpdateName = priroraDevice.FirmwareUpdateName;
            if (!priroraDevice.IsFirmwarePresentOnDisk())
            {
              updateList.Add(new VersionData(firmwareUpdateName, currentVersion, requiredVersion, "Error: Missing update file", false, "Update", 0, 0, priroraDevice.TileId, priroraDevice.Serial));
            }
            else if (!priroraDevice.IsUpToDate())
            {
              if (!priroraDevice.IsUpdateAllowed(currentVersion))
              {
                // When the update is not allowed, the required column shows the current version,
                // the status reads "Up to date" and the enable flag is false.
                updateList.Add(new VersionData(firmwareUpdateName, currentVersion, currentVersion, "Up to date", false, "Update", 0, 0, priroraDevice.TileId, priroraDevice.Serial));
              }
              else
              {
                // This is the only row built with the enable flag set to true.
                updateList.Add(new VersionData(firmwareUpdateName, currentVersion, requiredVersion, "Press and hold button to start update", true, "Update", 0, 0, priroraDevice.TileId, priroraDevice.Serial));
              }
            }
            else
            {
              updateList.Add(new VersionData(firmwareUpdateName, currentVersion, requiredVersion, "Up to date", false, "Update", 0, 0, priroraDevice.TileId, priroraDevice.Serial));
            }
          }
        }
      }

      // Send it!
      m_getTileFirmwareVersionsFunction.SendToDisplays(new VersionListValueEventArgs(updateList.ToArray()));
    }
    #endregion

    #region Protected Functions

    protected PriroraDevice GetTileByDeviceIdentifier(string deviceIdentifier)
    {
      lock (m_syncObject)
      {
        // Ordinal comparison, so the match is exact and case sensitive. Returns the first match or
        // null.
        return m_devices.FirstOrDefault(x => string.Equals(x.Serial, deviceIdentifier, StringComparison.Ordinal));
      }
    }

    protected void OnBacklightColourChanged()
    {
      // The event is static, so every subscriber is told, with this manager as sender.
      if (BacklightColourChanged != null)
      {
        BacklightColourChanged(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// The stored value is also what SetTileSurfaceIntensities uses for tiles set up later, so both
    /// the store and the apply are needed.
    /// </summary>
    protected void SetSurfaceIntensity(double percentageIntensity)
    {
      SurfaceIntensityPercentage = percentageIntensity;
      ApplySurfaceIntensities();
    }

    protected void SetScreenIntensity(double percentageIntensity)
    {
      // A value of 55.9 is stored as 55, because the cast truncates.
      PriroraAssert.Assert(percentageIntensity >= 0 && percentageIntensity <= 100);
      ScreenIntensityPercentage = (int)percentageIntensity;

      lock (m_syncObject)
      {
        foreach (PriroraDevice priroraDevice in m_devices)
        {
          SetTileScreenIntensities(priroraDevice);
        }
      }
    }

    /// <summary>
    /// A linear scan that returns the first tile with the ID. Returning from inside the lock
    /// releases it.
    /// </summary>
    protected PriroraDevice GetTileByTileId(int tileId)
    {
      lock (m_syncObject)
      {
        foreach (PriroraDevice device in m_devices)
        {
          if (device.TileId == tileId)
          {
            return device;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// The index counts only connected tiles, in list order. An index out of range, including a
    /// negative one, gives null.
    /// </summary>
    protected PriroraDevice GetConnectedTileByTileIndex(int tileIndex)
    {
      lock (m_syncObject)
      {
        return m_devices.Where(x => x.IsConnected).ElementAtOrDefault(tileIndex);
      }
    }

    /// <summary>
    /// Sends all tile information to the tile information function
    /// </summary>
    public void SendTileInfoToFunction()
    {
      // Build list
      List<TileValueEventArgs> tileInfoList = new List<TileValueEventArgs>();
      // Every tile in the list is included, present or not. A present tile is expected to carry a
      // serial, and the assertion checks that.
      lock (m_syncObject)
      {
        foreach (PriroraDevice priroraDevice in m_devices)
        {
          TileValueEventArgs tileValueEventArgs = priroraDevice.GetValueEventArgs();
          // Check that the tile has a valid tile serial number
          if (tileValueEventArgs.IsPresent)
          {
            PriroraAssert.Assert(!string.IsNullOrEmpty(tileValueEventArgs.TileSerial), "If a tile IsPresent, then it must have a valid serial number");
          }
          // Add the tile data to the list
          tileInfoList.Add(tileValueEventArgs);
        }
      }

      // Create the TileListValueEventArgs
      TileListValueEventArgs tileListValueEventArgs = new TileListValueEventArgs(tileInfoList);

      // Send it!
      m_tileFirmwareStatusFunction.SendToDisplays(tileListValueEventArgs);
    }
    #region Hibernation
    /// <summary>
    /// Null when the hibernation option is off. The two hibernation helpers test for that.
    /// </summary>
    protected HibernationApplicator m_hibernationApplicator { get; private set; }
    #endregion

    /// <summary>
    /// Only the meter manager is disposed here. Subclasses can override to release their own
    /// resources.
    /// </summary>
    protected virtual void Dispose(bool canDisposeManagedResources)
    {
      if (canDisposeManagedResources)
      {
        m_appMeterManager.Dispose();
      }
    }

    public void Dispose()
    {
      // Unsubscribes from flash events first, so no flash arrives at a manager that is being
      // disposed.
      Singleton<FlashThread>.Instance.Event -= OnFlash;
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Allows derived classes to know about their devices.
    /// </summary>
    protected List<PriroraDevice> Devices()
    {
      // Returns a copy so callers can iterate without the lock. The device objects themselves are
      // shared, not copied.
      lock (m_syncObject)
      {
        return new List<PriroraDevice>(m_devices);
      }
    }

    protected int NumDevices()
    {
      lock (m_syncObject)
      {
        return m_devices.Count;
      }
    }

    /// <summary>
    /// The list append and the add-time update happen together under the device lock.
    /// </summary>
    protected void AddDevice(PriroraDevice priroraDevice)
    {
      lock (m_syncObject)
      {
        m_devices.Add(priroraDevice);
        m_lastTileAddTime = Environment.TickCount;
      }
    }

    /// <summary>
    /// Both a missing argument and a non-integer argument lead to the same error message.
    /// </summary>
    private void UpdateFirmwareByIndex(UserArgumentValues args)
    {
      int tileIndex;

      if (!args.ArgumentIsPresent("tileIndex") || !args.GetInt32ValueForArgument("tileIndex", out tileIndex))
      {
        Console.WriteLine("ERROR: Either tile index was not provided or was unable to be converted into an integer");
        return;
      }

      PriroraDevice tile = GetConnectedTileByTileIndex(tileIndex);
      if (tile == null)
      {
        Console.WriteLine(string.Format("ERROR: Unable to find tile at index {0}", tileIndex));
        return;
      }

      Console.WriteLine(string.Format("Tile at index {0} has tile id {1}", tileIndex, tile.TileId));
      // Blocks this console command until the update finishes, with progress printed by
      // LogOutProgress.
      if (UpdateTileFirmware(tile.TileId, LogOutProgress))
      {
        Console.WriteLine(string.Format("Successfully updated tile with ID 0x{0:x4}", tile.TileId));
      }
      else
      {
        Console.WriteLine(string.Format("ERROR: Failed to update tile with ID 0x{0:x4}", tile.TileId));
      }
    }

    private void UpdateFirmware(UserArgumentValues args)
    {
      PriroraDevice tile = GetTileFromArgs(args);

      if (tile == null)
      {
        return;
      }

      // Uses the same single-update slot as the assigner function, so this reports failure if
      // another update is already running.
      if (UpdateTileFirmware(tile.TileId, LogOutProgress))
      {
        Console.WriteLine(string.Format("Successfully updated tile with ID 0x{0:x4}", tile.TileId));
      }
      else
      {
        Console.WriteLine(string.Format("ERROR: Failed to update tile with ID 0x{0:x4}", tile.TileId));
      }
    }

    private void Disconnect(UserArgumentValues args)
    {
      var tile = GetTileFromArgs(args);

      if (tile == null)
      {
        return;
      }

      // Acts only on a tile found by hex ID.
      tile.TestDisconnect();
    }

    private static void LogOutProgress(FirmwareUpdateProgress progress)
    {
      Console.WriteLine(string.Format("{0} ({1}%)", progress.Message, progress.PercentageProgress));
    }

    /// <summary>
    /// Returns false when another update holds the slot, when no tile has the ID, or when the
    /// tile's own update fails.
    /// </summary>
    internal bool UpdateTileFirmware(int tileId, Action<FirmwareUpdateProgress> updateProgressAction)
    {
      s_tracer.TraceEvent(TraceEventType.Information, 0,
                          string.Format("User requested tile 0x{0:x4} firmware update.", tileId));

      bool result = false;
      // this atomically sets m_tileFirmwareUpdateCount to 1 iff it was 0 prior to running this command.
      if (Interlocked.CompareExchange(ref m_tileFirmwareUpdateCount, 1, 0) == 0)
      {
        // The counter goes back to 0 in the finally block, so an exception from the lookup or from
        // UpdateFirmware still frees the slot for the next update. Without the finally, one throwing
        // update would block all later ones until restart.
        try
        {
          PriroraDevice priroraDevice = GetTileByTileId(tileId);
          if (priroraDevice != null)
          {
            // UpdateFirmware runs on the caller's thread while the update slot is held. Progress
            // reaches the caller only through updateProgressAction, and the return value is the
            // only success signal.
            result = priroraDevice.UpdateFirmware(updateProgressAction);
          }
        }
        finally
        {
          // this atomically decrements m_tileFirmwareUpdateCount
          Interlocked.Decrement(ref m_tileFirmwareUpdateCount);
        }
      }
      else
      {
        // The rejected caller receives false, with no progress callbacks.
        s_tracer.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
      }

      return result;
    }

    #region Misconfigured Tile Methods
    protected List<MisconfiguredTileData> MisconfiguredTiles()
    {
      lock (m_misconfiguredLockObj)
      {
        // Returns a copy of the values, so callers can iterate without holding the lock.
        return new List<MisconfiguredTileData>(m_misconfiguredTiles.Values);
      }
    }

    protected MisconfiguredTileData GetExistingMisconfiguredTileData(string deviceIdentifier)
    {
      lock (m_misconfiguredLockObj)
      {
        // Returns null when the identifier is not present.
        return DictionaryHelperFunctions.TryGetValueOrDefault(m_misconfiguredTiles, deviceIdentifier, null);
      }
    }

    protected bool RemoveMisconfiguredData(string deviceIdentifier)
    {
      lock (m_misconfiguredLockObj)
      {
        // Returns false when the identifier was not in the dictionary.
        return m_misconfiguredTiles.Remove(deviceIdentifier);
      }
    }

    protected void AddMisconfiguredTileData(string deviceIdentifier, MisconfiguredTileData pendingTileData)
    {
      lock (m_misconfiguredLockObj)
      {
        // Stores a new object holding just the two fields, so later changes to the caller's object
        // do not alter the entry. A duplicate identifier makes Add throw.
        m_misconfiguredTiles.Add(deviceIdentifier, new MisconfiguredTileData { DevIdentifier = pendingTileData.DevIdentifier, Id = pendingTileData.Id });
      }
    }
    #endregion

    #region Non PRIRORA Device Methodss
    protected List<string> NonPriroraDevices()
    {
      lock (m_nonPriroraDeviceLockObj)
      {
        // A copy, so Show and other callers can loop without holding the lock.
        return new List<string>(m_nonPriroraDevices);
      }
    }

    protected bool IsKnownNonPriroraDevice(string deviceIdentifier)
    {
      lock (m_nonPriroraDeviceLockObj)
      {
        return m_nonPriroraDevices.Contains(deviceIdentifier);
      }
    }

    protected bool RemoveDeviceFromNonPriroraDevices(string deviceIdentifier)
    {
      lock (m_nonPriroraDeviceLockObj)
      {
        return m_nonPriroraDevices.Remove(deviceIdentifier);
      }
    }

    protected void AddToNonPriroraDevices(string deviceIdentifier)
    {
      lock (m_nonPriroraDeviceLockObj)
      {
        // Adding an identifier that is already present leaves the set unchanged.
        m_nonPriroraDevices.Add(deviceIdentifier);
      }
    }
    #endregion

    #region Pending Device Methods

    protected List<PendingTileData> PendingDevices()
    {
      lock (m_pendingDevicesLockObj)
      {
        return new List<PendingTileData>(m_pendingDevices.Values);
      }
    }

    protected int NumPendingDevices()
    {
      lock (m_pendingDevicesLockObj)
      {
        return m_pendingDevices.Count;
      }
    }

    protected void ClearPendingDevices()
    {
      lock (m_pendingDevicesLockObj)
      {
        // Removes every pending entry at once under the pending lock.
        m_pendingDevices.Clear();
      }
    }

    protected void AddPendingDevice(string deviceIdentifier, PendingTileData pendingDevice)
    {
      lock (m_pendingDevicesLockObj)
      {
        // The assertion checks that the identifier is new. The indexer then stores the entry,
        // replacing any existing one.
        PriroraAssert.Assert(m_pendingDevices.ContainsKey(deviceIdentifier) == false, "Unexpected pending tile data");

        m_pendingDevices[deviceIdentifier] = pendingDevice;
      }
    }

    protected bool IsDevicePending(string deviceIdentifier)
    {
      lock (m_pendingDevicesLockObj)
      {
        return m_pendingDevices.ContainsKey(deviceIdentifier);
      }
    }
    #endregion
    #endregion

    #region Protected Classes

    /// <summary>
    /// Holds the connection of a device that is not yet in the device list, so it can still receive
    /// flash commands.
    /// </summary>
    protected class PendingTileData
    {
      private static readonly SeverityTraceSource s_tracer = new SeverityTraceSource("PendingTileData", SourceLevels.Warning);

      /// <summary>
      /// Read through Connection on every call, so it works only once Connection has been set.
      /// ToString checks for that case.
      /// </summary>
      public string DevIdentifier { get { return Connection.DeviceCommunication.Identifier; } }
      public int Id { get; set; }
      public PriroraDeviceProtocol Connection { get; set; }
      public TileInitFlags InitFlags { get; private set; }

      public void SetInitFlags(TileInitFlags initFlags)
      {
        InitFlags = initFlags;
      }

      /// <summary>
      /// Builds a one-byte flash message, sends it on this device's connection and hands the
      /// message back through Return.
      /// </summary>
      internal void SendFlash(byte flashCmd)
      {
        TxMessage flashMessage = TxMessage.Allocate(MessageCodes.USB_DO_FLASH);
        flashMessage.AddByte(flashCmd);
        flashMessage.End();

        if (!Connection.Send(flashMessage))
        {
          s_tracer.TraceEvent(TraceEventType.Warning,
                           string.Format("Failed to send Flash message to pending device {0} Tile ID {1:x4}", DevIdentifier, Id));
        }

        // The message is returned whether or not the send succeeded. A failed send is only traced.
        TxMessage.Return(flashMessage);
      }

      public override string ToString()
      {
        if (Connection == null)
        {
          return "PendingTileData: No Connection.";
        }

        return string.Format("PendingTileData Device:{0} Tile ID:{1:x4} Connection Open {2}",
                             DevIdentifier, Id, Connection.DeviceCommunication.IsOpen);
      }
    }

    /// <summary>
    /// A plain pair of identifier and tile ID. AddMisconfiguredTileData stores copies of it.
    /// </summary>
    protected class MisconfiguredTileData
    {
      public string DevIdentifier { get; set; }
      public int Id { get; set; }

      public override string ToString()
      {
        return string.Format("Serial:{0} Tile ID:{1}", DevIdentifier, Id);
      }
    }

    #endregion

    #region Private Classes

    /// <summary>
    /// Output-only function used to send version rows to displays. Its Input does nothing.
    /// </summary>
    internal sealed class TileFirmwareVersionDataFunction : AssignerFunction
    {
      internal TileFirmwareVersionDataFunction()
        : base("TileFirmwareVersionData", AssignerRegularity.PerConsole, 0, 0,
               DisplayAs.DisplayAsVersionData, null,
               InputValidity.InputInvalid, OutputValidity.OutputValid) { }

      protected override void Input(ValueEventArgs e) { }
    }

    /// <summary>
    /// Lets a display start a firmware update and shows its progress in a popup.
    /// </summary>
    internal sealed class UpdateFirmwareFunction : AssignerFunction
    {
      private readonly PriroraDeviceManager m_deviceManager;

      public UpdateFirmwareFunction(PriroraDeviceManager deviceManager)
        : base("TileFirmwareUpdate", AssignerRegularity.PerConsole, 0, 0,
               DisplayAs.DisplayAsUpdateProgress, null, InputValidity.InputValid,
               OutputValidity.OutputValid)
      {
        m_deviceManager = deviceManager;
      }

      /// <summary>
      /// Each progress step is traced and also sent to displays as a progress popup.
      /// </summary>
      private void LogOutProgress(FirmwareUpdateProgress progress)
      {
        s_tracer.TraceEvent(TraceEventType.Information, 0,
                            string.Format("{0} ({1}%)", progress.Message, progress.PercentageProgress));
        SendToDisplays(new ProgressPopupValueEventArgs(progress.InProgress, progress.Message,
                                                    progress.PercentageProgress, progress.HasFailed));
      }

      protected override void Input(ValueEventArgs e)
      {
        IntListValueEventArgs intListValueEventArgs = e as IntListValueEventArgs;
        if (intListValueEventArgs != null)
        {
          // The first element of the list is taken as the tile ID.
          int tileId = intListValueEventArgs.IntListValue[0];
          // The update runs on the thread that delivers this input and blocks it. The boolean
          // result is not used, so displays learn of failure only through the HasFailed progress
          // flag.
          m_deviceManager.UpdateTileFirmware(tileId, LogOutProgress);
        }
      }
    }
    #endregion
  }
}
