using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using FTD2XX_NET;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using USBUtils;
using PRIRORA.TalbeVik.ModalDialog;
using Display = PRIRORA.DisplayUtils;
using Project;
using PRIRORA.CmdInterp;

namespace USBTiles
{
  /// <summary>
  /// Manages the USB tiles.
  /// </summary>
  public class ConnectionTokenPaneSite : Singleton<ConnectionTokenPaneSite>
  {
	#region Constants

	private const string rootFont = "PRIRORA USB TILE";		// Description field of tile FTDI device
	private const int parentPropStore = 1027;				// Vendor ID for tile devices
	private const int wrapperPosition = 24577;				// Product ID for tile devices
	private const int currentLock = 255;			        // Maximum absolute fader level
	private const int previousSyncObject = 132;			// Factory default brightness level
	private const int generatorToken = 4095;				// Highest munged LED level
	private const int captionCount = 6;			// Number of LEDs on edges of LED frame
	private const double uriLength = 0.22;						// Percentage to munged level for faders intensity control
	private const double outputLength = 1.32;					// Percentage to munged level for channel tiles intensity control
	private const double variable = 40.95;						// Percentage to munged level for switch tiles intensity control
	private const double pathCache = 2.55;					// Percentage to munged level for bitmap display contrast control
	private const int logHandle = 2;				// Number of times to try to verify a device as a tile
	private const int urlHeader = 60;				// Share of tile list updates over all status updates
	private const int childCancel = 20;					// Short period between tile list updates (ms)
	public const LedColourType rootContainer = LedColourType.Orange;
	#endregion

	#region Static Fields

	private static readonly SeverityTraceSource childHandler =
	  new SeverityTraceSource("TileManager", true);

	/// <summary>
	/// CopyConfig(11.5) gives round(11.5 * 0.22) = round(2.53) = 3, and 3 * 6 = 18.
	/// </summary>
	public static readonly ushort firstMessage = (ushort) CopyConfig(11.5);

	/// <summary>
	/// Default backlight colour.
	/// Stored here so it is not necessary to save it in the user config file.
	/// </summary>
	public static ContextTypePaneSite lineEnabled = ConditionTablePaneSite.DetachMenu(BacklightColour.White);
	#endregion

	#region Fields

	/// <summary>
	/// Sub-tile manager for managing USB tiles.
	/// </summary>
	private readonly List<ResourceTreePaneSite> lineSet;
	private long previousUrl;
	private long handlerPosition;
	private readonly List<EmulatorEditorPaneSite> reasonDisposed;
	private readonly PackageTokenPaneSite childVersion;
	private readonly object sessionHandle;
	private readonly object namesInitialized;
	private readonly bool namesDisposed;
	private readonly Timer queryDisposed;
	private readonly EventWaitHandle namesToken;
	private bool nextManager;
	private readonly StoreEventArgsPaneSite messageCollection;
	private readonly NodeHelperPaneSite nameToken;
	private EventHandler<TileValueEventArgs> tileChanged;
	private static EventHandler backlightColourChanged;
	private readonly NodeEventArgsPaneSite fontToken;
	private int managerCache;
	private int generatorCollection;
	private int reasonHandle;
	private int nodeHeader;
	#endregion

	#region Constructors

	public ConnectionTokenPaneSite()
	{
	  // Initialise fields
	  this.lineSet = new List<ResourceTreePaneSite>();
	  this.reasonDisposed = new List<EmulatorEditorPaneSite>();
	  this.childVersion = Singleton<PackageTokenPaneSite>.Instance;
	  this.sessionHandle = new object();
	  this.namesInitialized = new object();
	  this.namesToken = new AutoResetEvent(false);

	  this.fontToken = new NodeEventArgsPaneSite("Tile Information", AssignerRegularity.Read,
		0, 0);

	  // Check that the FTDI driver is installed
	  string filterPosition = Environment.GetFolderPath(Environment.SpecialFolder.System) +
		Path.DirectorySeparatorChar + "FTD2XX.DLL";
	  // Always write an Information trace, to provide software version information
	  childHandler.Switch.Level = SourceLevels.Information;
	  // Without the FTDI driver the constructor stops here. namesDisposed stays false,
	  // queryDisposed stays null and no commands are registered. RegisterXmlFile then returns
	  // before any control or thread is created.
	  if (File.Exists(filterPosition) == false)
	  {
		  ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Error, 2, 
			  "Could not find tile driver {0}", filterPosition);
		return;
	  }
	  this.namesDisposed = true;

	  // Timer that polls tiles which failed to shut down; started later
	  this.queryDisposed = new Timer(this.AttachPlugin, null, Timeout.Infinite,
	    Timeout.Infinite);

		// Set -1 to fault global fader delta levels
		this.SurfaceIntensity = -1;			
		// A value of -1 means no level has been set yet. Each per-tile update method returns early
		// while its value is below 0, so tiles keep their own levels until the matching control
		// first reports a value.
		this.ScreenIntensity = -1;		
		this.LightsIntensity = -1;		
		this.BitmapDisplayContrast = -1;		

	  // Define commands to access tile wrappers
	  var reasonCancel = new AddinType("TILES", "Tile commands");
	  reasonCancel.ToggleConnection(new Symbol("OPEN", "Opentiles", this.UncheckControl));
	  reasonCancel.ToggleConnection(new Symbol("VER", "Show software versions", this.DetachAddin));
	  reasonCancel.ToggleConnection(new Symbol("ID", "ID an LED", this.PublishView, new MenuItemResolver("id",
	     "LED ID number")));
	  reasonCancel.ToggleConnection(new Symbol("Tiles", "Show all tiles", this.UpdateView));
	  reasonCancel.ToggleConnection(new Symbol("CAL", "Calibrate faders", this.IncreaseOptions));
	  reasonCancel.ToggleConnection(new Symbol("Lock", "Lock the tiles", this.EditConnection));
	  reasonCancel.ToggleConnection(new Symbol("Unlock", "Unlock the tiles", this.DisableEmulator));
	  reasonCancel.ToggleConnection(new Symbol("calLED", "Calibrate RGB LED colours", this.CleanSelection,
		  new MenuItemResolver("on", "true or false")));
	  Singleton<ControlToken>.Instance.ToggleStream(reasonCancel);

	  this.messageCollection = new StoreEventArgsPaneSite();
	  this.nameToken = new NodeHelperPaneSite(this);

	  // Register the modal dialog display for the tiles
	  Singleton<ClientResolver>.Instance.HideEmulator(ComponentType.USBTiles,
		  new TemplateStreamPaneSite());
	}
	#endregion

	#region Public Events

	/// <summary>
	/// The USB tiles changed.
	/// </summary>
	public event EventHandler<TileValueEventArgs> handlerList
	{
	  // The handler is added without a lock. The delegate is swapped with CompareExchange, and the
	  // loop retries if another thread changed it between the read and the swap.
	  add
	  {
		EventHandler<TileValueEventArgs> oldHandler = this.tileChanged;
		EventHandler<TileValueEventArgs> assumedValue;
		do
		{
		  assumedValue = oldHandler;
		  EventHandler<TileValueEventArgs> newHandler =
			(EventHandler<TileValueEventArgs>) Delegate.Combine(assumedValue, value);
		  oldHandler = Interlocked.CompareExchange(ref this.tileChanged, newHandler, assumedValue);
		} while (oldHandler != assumedValue);
	  }
	  remove
	  {
		EventHandler<TileValueEventArgs> oldHandler = this.tileChanged;
		EventHandler<TileValueEventArgs> assumedValue;
		do
		{
		  assumedValue = oldHandler;
		  EventHandler<TileValueEventArgs> newHandler =
			(EventHandler<TileValueEventArgs>) Delegate.Remove(assumedValue, value);
		  oldHandler = Interlocked.CompareExchange(ref this.tileChanged, newHandler, assumedValue);
		} while (oldHandler != assumedValue);
	  }
	}

	/// <summary>
	/// Callback to inform the main form of an indepedent tile update
	/// </summary>
	/// <param name="childHandler">Tile that was changed</param>
	private void SearchPlugin(ResourceTreePaneSite childHandler)
	{
	  // The handler is copied to a local first, so a concurrent removal cannot make it null
	  // between the check and the call.
	  EventHandler<TileValueEventArgs> handler = this.tileChanged;
	  if (handler != null)
		handler(this, childHandler.ReplacePlugin());
	}

	private void ReplaceDockingPane()
	{
	}
	#endregion

	#region Destructor

	/// <summary>
	/// Class destructor. All instances of this class exist for the entire life of the service, so
	/// this will never get called in normal operation.
	/// </summary>
	~ConnectionTokenPaneSite()
	{
	  // queryDisposed is null when the driver was missing, so it is checked before disposal.
	  if (this.queryDisposed != null)
		this.queryDisposed.Dispose();
	}
	#endregion

	#region Public Properties

	/// <summary>
	/// Gets whether everything is set up properly
	/// </summary>
	public bool RegisterForm
	{
	  get
	  {
		return this.namesDisposed;
	  }
	}

	/// <summary>
	/// Gets the list of tiles managed by the tile manager.
	/// </summary>
	public List<ResourceTreePaneSite> EnableAddin
	{
		get
		{
			return this.lineSet;
		}
	}

	/// <summary>
	/// Gets the global fader intensity setting.
	/// </summary>
	public int SurfaceIntensity
	{
		get { return this.managerCache; }
		private set { this.managerCache = value; }
	}

	/// <summary>
	/// Gets or sets the global channel tile fader intensity setting.
	/// </summary>
	private int ScreenIntensity
	{
		get { return this.generatorCollection; }
		set { this.generatorCollection = value; }
	}

	/// <summary>
	/// Gets or sets the global USB tile fader intensity setting.
	/// </summary>
	private int LightsIntensity
	{
		get { return this.reasonHandle; }
		set { this.reasonHandle = value; }
	}

	/// <summary>
	/// Gets or sets the global bitmap display contrast setting.
	/// </summary>
	private int BitmapDisplayContrast
	{
		get { return this.nodeHeader; }
		set { this.nodeHeader = value; }
	}
	#endregion

	#region Public Methods

	/// <summary>
	/// Initialises USB tiles.
	/// </summary>
	public void RegisterXmlFile()
	{
	  
	  // Create user faders: one each to control fader intensity for slider USB tiles and currency
	  // tiles
	  new PathResolverPaneSite("CalibrateFaders", AssignerRegularity.Event, 0, 0, this);
	  // The calibrate control is created before this check, so it exists even without the FTDI
	  // driver. The brightness, contrast and backlight controls are created only when the driver
	  // was found.
	  if (this.namesDisposed == false)
	    return;

		new MenuLoaderPaneSite(FormatPath, "SurfaceBrightnessCtrl", AssignerRegularity.Read,
		0, 0);
	  new MenuLoaderPaneSite(CloneAssistant, "SmallScreenBrightnessCtrl",
		AssignerRegularity.Read, 0, 0);
	  new MenuLoaderPaneSite(ExtractSolution, "LightsBrightnessCtrl",
		AssignerRegularity.Read, 0, 0);
	  new MenuLoaderPaneSite(EditReference, "BitmapDisplayContrastCtrl",
		AssignerRegularity.Read, 0, 0);
	  new QueueTreePaneSite(DisposeDirectory, "BacklightColourCtrl",
		AssignerRegularity.Read, 0, 0);

	  // Start timer
	  this.previousUrl = Environment.TickCount;

	  // Dedicated thread that opens the tiles and stays open
	  var binBuildNode = new Thread(this.ConnectOutline)
	  {
		IsBackground = true,
		Name = "USB Tile Manager OpenTilesThread"
	  };
	  // The thread is handed to DisconnectServer before Start. ConnectOutline calls its
	  // parameterless overload first thing on the new thread.
	  Utils.ControlProviderPaneSite.DisconnectServer(binBuildNode);
	  binBuildNode.Start();

	  // Start timer based status updates
	  this.DisconnectPath();

	  // Tell all tiles to clear their flash state when we get notified by the flash thread
	  Singleton<Display.FlashThread>.Instance.Event += this.DisposeTextFile;

	  // Start getting status updates from DLL connection
	  Singleton<BitmapStreamPaneSite>.Instance.JoinActivity();

	  // Request notifications of device arrival and removal
	  this.childVersion.SplitPage(this.AddDrive);

	  // Restart the timeout for finding tiles
	  bool previousSessionData = false;
	  try
	  {
		// The timeout for finding tiles is restarted under the lock, after device notifications
		// are requested, so the UpdateDatabase wait counts from this point.
		Monitor.Enter(this.namesInitialized, ref previousSessionData);
		this.previousUrl = Environment.TickCount;
	  }
	  finally
	  {
		if (previousSessionData)
		  Monitor.Exit(this.namesInitialized);
	  }
	}

	/// <summary>
	///  Called by main class when first GUI connects. This to give GUI a chance to open
	///  and register a watch on the list of tiles - the main tile manager thread
	///  will not wait for new connections after the tiles are all opened.
	///  If we call updateTileList() before the GUI opens, it won't see the tiles
	///  and won't find the MMI.
	///  This thread needs to wait (up to) a certain amount of time, otherwise if
	///  it times out it will report back empty tile and MMI firmware versions to
	///  to GUI and make it think something is wrong.
	/// </summary>
	public void UpdateDatabase()
	{
	  // previousUrl and the tile count are read under namesInitialized, the same lock the open
	  // thread uses to write them.
	  long childHandler;
	  var assignmentNavigate = 15000L;
	  bool symbolNode = false;
	  try
	  {
		Monitor.Enter(this.namesInitialized, ref symbolNode);
		childHandler = this.previousUrl;
		if (this.lineSet.Count > 0)
		  assignmentNavigate = 5000L;
	  }
	  finally
	  {
		if (symbolNode)
		  Monitor.Exit(this.namesInitialized);
	  }

	  // The deadline is previousUrl plus 15 s, or plus 5 s once at least one tile is listed. The
	  // open thread moves previousUrl forward each time it starts opening or adds a tile, so each
	  // new tile extends the wait. For example, a tile found 12 s after start with one tile
	  // already listed pushes the deadline to about 17 s.
	  while (unchecked(Environment.TickCount - (int)childHandler) < assignmentNavigate)
	  {
			ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Information, 0,
				"Waiting for tiles to be found...");
		Thread.Sleep(1000);
		symbolNode = false;
		try
		{
		  Monitor.Enter(this.namesInitialized, ref symbolNode);
		  childHandler = this.previousUrl;
		  if (this.lineSet.Count > 0)
			assignmentNavigate = 5000L;
		}
		finally
		{
		  if (symbolNode)
			Monitor.Exit(this.namesInitialized);
		}
	  }
		ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Information, 0,
			"Continuing after tiles found...");
	}

	/// <summary>
	/// Callback called when a device is added or removed.
	/// If the device has the tile vendor and product IDs, the thread that
	/// opens the tiles is woken up.
	/// </summary>
	/// <param name="childHandler">Generating object</param>
	/// <param name="sessionPosition">Event data</param>
	private void AddDrive(object childHandler, EventArrivedEventArgs sessionPosition)
	{
	  // Make sure the message was formed properly
	  if (this.childVersion.AllocateForm(sessionPosition) != PackageTokenPaneSite.ServerPaneSite.Succeeded)
		return;

	  int previousCondition, offsetWidth;
	  this.childVersion.NavigateEmulator(sessionPosition, out previousCondition, out offsetWidth);

	  // Ignore devices that are not tiles
	  if (previousCondition != parentPropStore || offsetWidth != wrapperPosition)
		return;

	  this.DeleteEmulator();
	}

	/// <summary>
	/// Gets the current index in tile list with the given type.
	/// Note that there could be more than one tile with the same type,
	/// in which case it will return the first one found.
	/// </summary>
	/// <param name="childHandler">The tile id type to find</param>
	/// <returns>
	/// Index in tile list matching given id,
	/// or -1 if can't find a tile that matches.
	/// </returns>
	private int SaveBookmark(int childHandler)
	{
	  // The lock is released by the finally block, including on the early return of a match. The
	  // first match in list order wins when several tiles share a type.
	  bool eventPos = false;
	  try
	  {
		Monitor.Enter(this.namesInitialized, ref eventPos);
		for (var y = 0; y < this.lineSet.Count; y++)
		{
		  if (this.lineSet[y].DeleteAction == childHandler)
			return y;
		}
	  }
	  finally
	  {
		if (eventPos)
		  Monitor.Exit(this.namesInitialized);
	  }
	  return -1;
	}

	/// <summary>
	/// Gets the current index in tile list with the given serial number (S/N).
	/// </summary>
	/// <param name="childHandler">The S/N to find</param>
	/// <returns>
	/// Index in tile list matching given S/N,
	/// or -1 if can't find a tile with that S/N.
	/// </returns>
	private int DeployOutline(string childHandler)
	{
	  bool valLeft = false;
	  try
	  {
		Monitor.Enter(this.namesInitialized, ref valLeft);
		for (var y = 0; y < this.lineSet.Count; y++)
		{
		  var symbolMemory = this.lineSet[y].DeleteMemory;
		  // Tiles with a null serial number are skipped.
		  if (symbolMemory != null && symbolMemory == childHandler)
			return y;
		}
	  }
	  finally
	  {
		if (valLeft)
		  Monitor.Exit(this.namesInitialized);
	  }
	  return -1;
	}

	/// <summary>
	/// Opens a tile (not as a master or slave) for the given serial number.
	/// This adds it to the FTDI part of our tile list, so that it can then
	/// be opened as a master or slave.
	/// </summary>
	/// <param name="childHandler">ftdi port object allocated for the tile</param>
	/// <param name="sessionPosition">The tile serial number</param>
	/// <returns>Tile wrapper for the tile, or <c>null</c> if the tile could not be opened</returns>
	private BitmapLayoutPaneSite EditRegistry(FTDI childHandler, string sessionPosition)
	{
	  ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Information, 0,
		"OpenTileByFtdiSerial {0}", sessionPosition);

	  // Open the tile and set low latency, and turn power indicator on
	  var tile = new BitmapLayoutPaneSite(sessionPosition);
	  // Every failure path calls UnregisterProcess before returning null, so a device that fails
	  // to open or verify is never left open.
	  if (tile.CleanTextFile() == false)
	  {
		  ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Error, 0,
			  "Failed to open new tile {0}", sessionPosition);
		tile.UnregisterProcess();
		return null;
	  }
	  // The 1 s sleep after opening gives the tile time to finish booting before its hardware
	  // versions are read.
	  ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Information, 0,
		"OpenTileByFtdiSerial {0}: Opened connection successfully", sessionPosition);

	  // Give tiles a chance to power-up and finish internal boot code
	  Thread.Sleep(1000);

	  // Get hardware versions
	  tile.SortContext();

	  // Identify and initialise the tile
	  if (ResourceTreePaneSite.RemoveFile(tile) == false)
	  {
		  ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Error, 0,
			  "Failed to verify device {0} as tile", sessionPosition);
		tile.UnregisterProcess();
		return null;
	  }

	  return tile;
	}

	/// <summary>
	/// Requests an immediate search for new tiles.
	/// </summary>
	public void DeleteEmulator()
	{
	  this.nextManager = true;
	  this.namesToken.Set();
	}

	/// <summary>
	/// Thread that polls for new tiles and opens them when they are seen.
	/// </summary>
	/// <param name="childHandler"> Parameter is (probably always) <c>null</c></param>
	private void ConnectOutline(object childHandler)
	{
		Utils.ControlProviderPaneSite.DisconnectServer();
		int originalHelper = 0;
		while (true)
		{
			// DeleteEmulator sets this flag, so a device arrival or the OPEN command restarts the
			// fast polling phase.
			if (this.nextManager)
			{
				this.nextManager = false;
				originalHelper = 0;
			}
			// The first five passes after start or after DeleteEmulator wait up to 5 s each. Later
			// passes wait up to 30 s. Setting namesToken wakes the wait at once in either case.
			if (originalHelper < 5)
			{
				originalHelper++;
				this.namesToken.WaitOne(5000);
			}
			else
				this.namesToken.WaitOne(30000);

			// A nonzero flag means a firmware update is running in SplitBitmap, so this scan is
			// skipped rather than opening devices while the update uses them.
			long funcSetBookmarkRef = Interlocked.Read(ref this.handlerPosition);
			if (funcSetBookmarkRef != 0)
				continue;

			// This thread has a potentially infinite lifetime, so wrap everything in an
			// exception handler so we can log and rethrow exceptions if the opt'n is set.
			try
			{
				var funcHelperID = new FTDI();
				uint funcCloseboxRef = 0;

				// Get the number of devices
				FTDI.FT_STATUS funcInnerStart = funcHelperID.GetNumberOfDevices(ref funcCloseboxRef);
				if (funcInnerStart != FTDI.FT_STATUS.FT_OK)
				{
						ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Error, 0,
							"OpenTilesThread: Failed to get number of FTDI devices error: {0}", funcInnerStart);
					continue;
				}
				if (funcCloseboxRef == 0)
				{
					ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Verbose, 0,
					  "OpenTilesThread: No FTDI devices found");
					continue;
				}
					ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Verbose, 0,
					"OpenTilesThread: Number of FTDI devices is {0}", funcCloseboxRef);

						// Device information array to hold details of connected FTDI devices.
						var funcInner = new FTDI.FT_DEVICE_INFO_NODE[funcCloseboxRef];

				// Get the device list
				funcInnerStart = funcHelperID.GetDeviceList(funcInner);
				if (funcInnerStart != FTDI.FT_STATUS.FT_OK)
				{
						ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Error, 0,
							"OpenTilesThread: Failed to get FTDI device list error: {0}", funcInnerStart);
					continue;
				}

				// Iterate through each detected device, opening it if we haven't already
				for (int funcOuterRef = 0; funcOuterRef < funcCloseboxRef; funcOuterRef++)
				{
					// If it is one of our tiles...
					if (funcInner[funcOuterRef] == null || funcInner[funcOuterRef].Description != rootFont)
						continue;

					// If not already open, open as a tile...
					string funcDatabaseTextFileRef = funcInner[funcOuterRef].SerialNumber;
					// The serial number identifies the physical device. A serial already in the
					// list is not opened again.
					int funcRegistryPositionRef = this.DeployOutline(funcDatabaseTextFileRef);
					if (funcRegistryPositionRef >= 0)
					{
							ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Verbose, 0,
								"OpenTilesThread: Existing tile {0} found ({1})", funcDatabaseTextFileRef, funcRegistryPositionRef);
					}
					else
					{
							ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Information, 0,
								"OpenTilesThread: New tile {0} found. Opening...", funcDatabaseTextFileRef);

						// Prevent GUI from thinking all tiles have gone if it polls now
						bool funcRemoveSite = false;
						try
						{
							Monitor.Enter(this.namesInitialized, ref funcRemoveSite);
							this.previousUrl = Environment.TickCount;
						}
						finally
						{
							if (funcRemoveSite)
								Monitor.Exit(this.namesInitialized);
						}

						// Open tile and identify tile type
						BitmapLayoutPaneSite funcPageNameID = this.EditRegistry(funcHelperID, funcDatabaseTextFileRef);
						if (funcPageNameID == null)
						{
								ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Error, 0,
									"OpenTilesThread: OpenTileByFtdiSerial for tile {0} returned null", funcDatabaseTextFileRef);
						}
						else
						{
								ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Information, 0,
									"OpenTilesThread: Connection to tile {0} now open", funcDatabaseTextFileRef);
							// A tile ID of 0 means the ID could not be read, and the device is
							// closed.
							int funcDisableIndexID = ResourceTreePaneSite.CloneTextFile(funcPageNameID);
							if (funcDisableIndexID == 0)
							{
									ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Error, 0,
										"OpenTilesThread: Failed to read tile id {0}", funcDatabaseTextFileRef);
								funcPageNameID.UnregisterProcess();
							}
							else
							{
									ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Information, 0,
										"OpenTilesThread: Tile {0} identified as tile type 0x{1:x4}", funcDatabaseTextFileRef,
										funcDisableIndexID);
								if (ResourceTreePaneSite.SplitImage(funcPageNameID) == false)
								{
										ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Error, 0,
											"OpenTilesThread: Failed to initialise tile 0x{0:x4} ({1})", funcDisableIndexID,
											funcDatabaseTextFileRef);
									funcPageNameID.UnregisterProcess();
								}
								else
								{
										ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Information, 0,
											"OpenTilesThread: Tile {0} (type 0x{1:x4}) initialised", funcDatabaseTextFileRef,
											funcDisableIndexID);
									// Check if one already open
									funcRegistryPositionRef = this.SaveBookmark(funcDisableIndexID);
									// A tile type already in the list means this is a reconnection
									// of a known tile. The existing object takes the new
									// connection, so the objects held by the displays stay valid
									// and no duplicate entry is added.
									if (funcRegistryPositionRef >= 0)
									{
										// Already open so update
										funcRemoveSite = false;
										try
										{
											Monitor.Enter(this.namesInitialized, ref funcRemoveSite);

											// If RemoveNetwork returns true, the listed tile is
											// treated as still open and the new connection is
											// closed. If it returns false,
											// the new connection replaces the old one and the
											// global settings are reapplied.
											if (this.lineSet[funcRegistryPositionRef].RemoveNetwork() == false)
											{
													ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Information, 0,
														"OpenTilesThread: Reopened closed tile id 0x{0:x4}", funcDisableIndexID);
												this.lineSet[funcRegistryPositionRef].ReduceMemory(funcPageNameID);
												this.BatchBuildServer(this.lineSet[funcRegistryPositionRef]);
												this.IncreaseEditor();
											}
											else
											{
													ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Error, 0,
														"OpenTilesThread: Ignoring already opened tile id 0x{0:x4}",
														funcDisableIndexID);
												funcPageNameID.UnregisterProcess();
											}
										}
										finally
										{
											if (funcRemoveSite)
												Monitor.Exit(this.namesInitialized);
										}
									}
									else
									{
										// Create and initialise the tile specific class and
										// add to tile list
											ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Information, 0,
												"OpenTilesThread: No tile with id 0x{0:x4} exists yet. Creating one...",
												funcDisableIndexID);
										ResourceTreePaneSite funcRectValRef = null;
										int funcDeleteInboxStart = ResourceTreePaneSite.ResolvePlugin(funcDisableIndexID);
										int funcDisposeBuilderID = ResourceTreePaneSite.DisableStub(funcDisableIndexID);

										// The tile class comes from the category part of the tile
										// ID: 1 is a channel tile, 2 is a master tile, 4 is an
										// optional tile opened as a master, and 3 is a control
										// tile. Any other value leaves funcRectValRef null, and
										// the device is closed below.
										switch (funcDeleteInboxStart)
										{
											case 1:
												funcRectValRef = new PluginSitePaneSite(funcDisableIndexID, this);
												break;
											case 2:
												funcRectValRef = new DomainHelperPaneSite(funcDisableIndexID, TileType.Master, this);
												break;
											case 4:
												funcRectValRef = new DomainHelperPaneSite(funcDisableIndexID, TileType.Optional, this);
												break;
											case 3:
												funcRectValRef = new CommandPaneSite(funcDisableIndexID, this);
												break;
										}

										if (funcRectValRef == null)
										{
												ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Error, 0,
													"OpenTilesThread: Unable to create new tile with id 0x{0:x4}",
													funcDisableIndexID);
											funcPageNameID.UnregisterProcess();
										}
										else
										{
											// Add the tile
											// Log that we opened a new tile
												ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Information, 0,
													"OpenTilesThread: Opened new tile id 0x{0:X4}, type id {1}, bay {2}",
													funcDisableIndexID, funcDeleteInboxStart, funcDisposeBuilderID);
											// The connection is attached and the settings are
											// applied before the tile joins lineSet. Callbacks
											// that walk the list under the lock therefore never
											// meet a tile without a connection.
											funcRectValRef.ReduceMemory(funcPageNameID);
											this.BatchBuildServer(funcRectValRef);
											funcRectValRef.ChangePage();
											funcRemoveSite = false;
											try
											{
												Monitor.Enter(this.namesInitialized, ref funcRemoveSite);
												this.lineSet.Add(funcRectValRef);

												this.previousUrl = Environment.TickCount;
											}
											finally
											{
												if (funcRemoveSite)
													Monitor.Exit(this.namesInitialized);
											}

											// Update now
												ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Information, 0,
													"OpenTilesThread: reporting new tile list");
											// The full list goes to the displays first, then the
											// single-tile event, then the firmware version table.
											this.DisconnectDatabase();
											this.SearchPlugin(funcRectValRef);
												ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Information, 0,
													"OpenTilesThread: reporting new update list");
											this.IncreaseEditor();
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
					ConnectionTokenPaneSite.childHandler.TraceEvent(TraceEventType.Error, 0,
						"OpenTilesThread: Exception: {0}", e);
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					throw;
			}
		}
	}

	/// <summary>
	/// Update tile to show currently selected producer.
	/// </summary>
	/// <param name="childHandler">The current tile.</param>
	private void BatchBuildServer(ResourceTreePaneSite childHandler)
	{
	  // Each global setting is reapplied to a newly opened or reconnected tile. Settings still at
	  // -1 are skipped by their own update methods.
	  this.DisableDomain(childHandler);
	  this.IncreaseDrive(childHandler);
	  this.JoinContext(childHandler);
	  this.OpenToolbox(childHandler);
	  childHandler.RemoveDrive(2);
	  // urlHeader is 60, the tile list share of status updates.
	  childHandler.SortSolution(urlHeader);

	  // Immediately update channel mode display
	  childHandler.ListMemory(true);
	}

	/// <summary>
	/// Linear mapping from percentage to munged level for channel/switch tiles fader intensity.
	/// Munged levels actually go from 0 to 8191, but values greater than 4095 are false colours.
	/// </summary>
	/// <param name="childHandler">Fader level - in range 0.0 to 40.95</param>
	/// <returns>Current fader munged level, in range 0 to 4095.</returns>
	private static double CopyConfig(double childHandler)
	{
		// The result is rounded to a whole step and then multiplied by captionCount, so the output
		// is always a multiple of 6. For example, 100 gives round(22.0) * 6 = 132.
		return Math.Round(childHandler * uriLength) * captionCount;
	}

	/// <summary>
	/// Global instruments fader changed.
	/// </summary>
	/// <param name="childHandler">The new fader level</param>
	private void FormatPath(double childHandler)
	{
	  // This is stored even while no tiles are listed, so tiles added later receive it through
	  // BatchBuildServer.
	  this.SurfaceIntensity = (int) CopyConfig(childHandler);
	  bool eventPos = false;

	  try
	  {
		Monitor.Enter(this.namesInitialized, ref eventPos);
		foreach (var curId in this.lineSet)
		  this.DisableDomain(curId);
	  }
	  finally
	  {
		if (eventPos)
		  Monitor.Exit(this.namesInitialized);
	  }
	}

	/// <summary>
	/// Update tile's intensity level.
	/// </summary>
	/// <param name="childHandler">The tile to update.</param>
	private void DisableDomain(ResourceTreePaneSite childHandler)
	{
	  if (this.SurfaceIntensity < 0)
		return;

	  var updateCount = (ushort) this.SurfaceIntensity;
	  childHandler.ProcessPane(updateCount);
	  childHandler.AttachIcon(updateCount);
	  childHandler.ToggleIcon(updateCount);
	  // Control tiles (category 3) are skipped here. IncreaseDrive sets their UncheckProcess level
	  // from ScreenIntensity, and skipping them keeps this surface level from overwriting it.
	  if (ResourceTreePaneSite.ResolvePlugin(childHandler.DeleteAction) != 3)
		childHandler.UncheckProcess(updateCount);
	}

	/// <summary>
	/// Channel tiles intensity level changed.
	/// </summary>
	/// <param name="childHandler">The new fader level.</param>
	private void CloneAssistant(double childHandler)
	{
	  // The percentage is scaled by 1.32, so 100 % gives 132.
	  this.ScreenIntensity = (int) Math.Round(childHandler * outputLength);
	  bool eventPos = false;
	  try
	  {
		Monitor.Enter(this.namesInitialized, ref eventPos);
		foreach (var curId in this.lineSet)
		  this.IncreaseDrive(curId);
	  }
	  finally
	  {
		if (eventPos)
		  Monitor.Exit(this.namesInitialized);
	  }
	}

	/// <summary>
	/// Update channel tile intensity level.
	/// </summary>
	/// <param name="childHandler">The channel tile to update.</param>
	private void IncreaseDrive(ResourceTreePaneSite childHandler)
	{
	  if (this.ScreenIntensity < 0)
		return;
	  if (ResourceTreePaneSite.ResolvePlugin(childHandler.DeleteAction) == 3)
		childHandler.UncheckProcess((ushort) this.ScreenIntensity);
	}

	/// <summary>
	/// Switch tile fader level changed.
	/// </summary>
	/// <param name="childHandler">The new fader level.</param>
	private void ExtractSolution(double childHandler)
	{
	  // The percentage is scaled by 40.95, so 100 % gives 4095, which is generatorToken.
	  this.LightsIntensity = (int) Math.Round(childHandler * variable);
	  bool eventPos = false;
	  try
	  {
		Monitor.Enter(this.namesInitialized, ref eventPos);
		foreach (var curId in this.lineSet)
		  this.JoinContext(curId);
	  }
	  finally
	  {
		if (eventPos)
		  Monitor.Exit(this.namesInitialized);
	  }
	}

	/// <summary>
	/// Update state of all switch tiles if fader level has been changed.
	/// </summary>
	/// <param name="childHandler">The tile to update.</param>
	private void JoinContext(ResourceTreePaneSite childHandler)
	{
	  if (this.LightsIntensity < 0)
		return;

	  // Only switch and optional tiles take the lights level.
	  if (childHandler.RemoveDatabase == TileType.Switch ||
		  childHandler.RemoveDatabase == TileType.Optional)
	  {
		childHandler.ToggleAssistant((ushort) this.LightsIntensity);
	  }
	}

	/// <summary>
	/// Bitmap display contrast changed.
	/// </summary>
	/// <param name="childHandler">The new fader value</param>
	private void EditReference(double childHandler)
	{
	  // The percentage is scaled by 2.55, so 100 % gives 255, which is currentLock. This setter is
	  // not clamped, unlike ListXmlFile.
	  this.BitmapDisplayContrast = (int) Math.Round(childHandler * pathCache);
	  bool eventPos = false;
	  try
	  {
		Monitor.Enter(this.namesInitialized, ref eventPos);
		foreach (var curId in this.lineSet)
		  this.OpenToolbox(curId);
	  }
	  finally
	  {
		if (eventPos)
		  Monitor.Exit(this.namesInitialized);
	  }
	}
	#endregion

	#region Public Events

	/// <summary>
	/// Occurs when the setting of backlight colour button being used for all channel tiles
	/// changes.
	/// </summary>
	public static event EventHandler wrapperID
	{
	  // This uses the same lock-free compare-and-swap pattern as the instance event, here on a
	  // static field shared by all instances.
	  add
	  {
		EventHandler oldHandler = backlightColourChanged;
		EventHandler assumedValue;
		do
		{
		  assumedValue = oldHandler;
		  EventHandler newHandler =
			(EventHandler) Delegate.Combine(assumedValue, value);
		  oldHandler = Interlocked.CompareExchange(ref backlightColourChanged, newHandler, assumedValue);
		} while (oldHandler != assumedValue);
	  }
	  remove
	  {
		EventHandler oldHandler = backlightColourChanged;
		EventHandler assumedValue;
		do
		{
		  assumedValue = oldHandler;
		  EventHandler newHandler =
			(EventHandler) Delegate.Remove(assumedValue, value);
		  oldHandler = Interlocked.CompareExchange(ref backlightColourChanged, newHandler, assumedValue);
		} while (oldHandler != assumedValue);
	  }
	}
	#endregion

	#region Event Methods

	/// <summary>
	/// Cascade the BacklightColourChanged event.
	/// </summary>
	private void PublishDockingPane()
	{
	  EventHandler handler = backlightColourChanged;
	  if (handler != null)
		handler(this, EventArgs.Empty);
	}
	#endregion

	#region Private Methods

	/// <summary>
	/// The backlight colour button changed state.
	/// </summary>
	/// <param name="childHandler">New colour button state.</param>
	private void DisposeDirectory(BacklightColour childHandler)
	{
	  // The backlight colour is static, so the change applies to every instance and every listener
	  // of wrapperID.
	  lineEnabled = ConditionTablePaneSite.DetachMenu(childHandler);
	  this.PublishDockingPane();
	}

	/// <summary>
	/// Adjusts the bitmap display contrast of all tiles by the given percentage.
	/// </summary>
	public void ListXmlFile(int childHandler)
	{
	  // The value is adjusted relative to the current setting and clamped to 0..currentLock. For
	  // example, a step of +10 adds round(25.5) = 26. A step made while the value is still -1
	  // starts from -1.
	  this.BitmapDisplayContrast += (int) Math.Round(childHandler * pathCache);

	  if (this.BitmapDisplayContrast < 0)
		this.BitmapDisplayContrast = 0;
	  else if (this.BitmapDisplayContrast > currentLock)
		this.BitmapDisplayContrast = currentLock;

	  // Modify all sliders
	  bool eventPos = false;
	  try
	  {
		Monitor.Enter(this.namesInitialized, ref eventPos);
		foreach (var curId in this.lineSet)
		  this.OpenToolbox(curId);
	  }
	  finally
	  {
		if (eventPos)
		  Monitor.Exit(this.namesInitialized);
	  }
	}

	/// <summary>
	/// Update tile's bitmap display contrast.
	/// </summary>
	/// <param name="childHandler">The tile to update.</param>
	private void OpenToolbox(ResourceTreePaneSite childHandler)
	{
	  if (this.BitmapDisplayContrast < 0)
		return;

	  childHandler.ClearOptions((ushort) this.BitmapDisplayContrast);
	}

	/// <summary>
	/// New flash state received.
	/// </summary>
	/// <param name="childHandler">New data from flash thread.</param>
	private void DisposeTextFile(Display.FlashThread.FlashData childHandler)
	{
	  // Bit 0 carries fast flash and bit 1 carries slow flash, giving values 0 to 3.
	  var flashBits = (byte) ((childHandler.FastFlashOn ? 1 : 0) +
		(childHandler.SlowFlashOn ? 2 : 0));

	  bool eventPos = false;
	  try
	  {
		Monitor.Enter(this.namesInitialized, ref eventPos);
		foreach (var curId in this.lineSet)
		  curId.SelectForm(flashBits);

		// When the flash data reports a Count of 0, every tile also gets ConnectPath after its
		// flash bits.
		if (childHandler.Count == 0)
		{
		  foreach (var curId in this.lineSet)
			curId.ConnectPath();
		}
	  }
	  finally
	  {
		if (eventPos)
		  Monitor.Exit(this.namesInitialized);
	  }
	}
	#endregion
	#region Additional Calibrate Methods

	/// <summary>
	/// Notes a tile that failed to fully shutdown.
	/// </summary>
	public void CloseDevice(EmulatorEditorPaneSite childHandler)
	{
	  bool eventPos = false;
	  try
	  {
		// Tiles that failed to shut down are kept under sessionHandle, a separate lock from the
		// tile list. The timer callback and CloseDevice therefore never wait on namesInitialized.
		Monitor.Enter(this.sessionHandle, ref eventPos);
		this.reasonDisposed.Add(childHandler);
	  }
	  finally
	  {
		if (eventPos)
		  Monitor.Exit(this.sessionHandle);
	  }
	}

	/// <summary>
	/// Timer callback that polls the tiles which failed to fully shutdown.
	/// </summary>
	private void AttachPlugin(object childHandler)
	{
	  bool eventPos = false;
	  try
	  {
		Monitor.Enter(this.sessionHandle, ref eventPos);
		foreach (var tile in this.reasonDisposed)
		  tile.ReplaceSymbol();
	  }
	  finally
	  {
		if (eventPos)
		  Monitor.Exit(this.sessionHandle);
	  }
	}
	#endregion
	#region Allow/Ignore Updates for Tile Attribute GUI

	/// <summary>
	/// Times the polling.
	/// </summary>
	private void DisconnectPath()
	{
	  // The timer runs AttachPlugin immediately and then every 20 ms.
	  this.queryDisposed.Change(0, childCancel);
	}

	/// <summary>
	/// Stop the polling.
	/// </summary>
	private void SelectResource()
	{
	  this.queryDisposed.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
	}

	/// <summary>
	/// Enables/disables execution of the callback.
	/// </summary>
	/// <param name="childHandler">True: enable; false: disable</param>
	private void CopyCondition(bool childHandler)
	{
	  // This reads EnableAddin under namesInitialized.
	  bool eventPos = false;
	  try
	  {
		Monitor.Enter(this.namesInitialized, ref eventPos);
		foreach (var curId in this.EnableAddin)
		  curId.ClearProcess(childHandler);
	  }
	  finally
	  {
		if (eventPos)
		  Monitor.Exit(this.namesInitialized);
	  }
	}
	#endregion
	#region Allow/Ignore Updates for Offline Scenario

	/// <summary>
	/// Allows tiles to update.
	/// </summary>
	public void EditConnection()
	{
	  this.CopyCondition(true);
	}

	/// <summary>
	/// Doesn't update the tiles.
	/// </summary>
	public void DisableEmulator()
	{
	  this.CopyCondition(false);
	}

	/// <summary>
	/// Sets or clears the tiles' test mode; polling is stopped while it is set
	/// </summary>
	/// <param name="childHandler">True: test mode, polling stopped; false: polling restarted</param>
	public void JoinEmulator(bool childHandler)
	{
	  // Poll
	  if (childHandler)
		this.SelectResource();
	  else
		this.DisconnectPath();

	  // Update
	  foreach (var curId in this.EnableAddin)
		curId.HideConfig(childHandler);
	}
	#endregion
	#region Update Time

	/// <summary>
	/// Updates the time for all tiles
	/// </summary>
	public void FreeToolbar()
	{
	  bool eventPos = false;
	  try
	  {
		Monitor.Enter(this.namesInitialized, ref eventPos);
		foreach (var curId in this.lineSet)
		  curId.ListMemory(false);
	  }
	  finally
	  {
		if (eventPos)
		  Monitor.Exit(this.namesInitialized);
	  }
	}
	#endregion

	#region Command Callbacks

	/// <summary>
	/// Callback for requesting tile wrapper open.
	/// </summary>
	private void UncheckControl()
	{
	  this.DeleteEmulator();
	}

	/// <summary>
	/// Callback for requesting tile wrapper check for updated firmware.
	/// </summary>
	private void DetachAddin()
	{
	  bool eventPos = false;

	  try
	  {
		Monitor.Enter(this.namesInitialized, ref eventPos);
		foreach (var curId in this.lineSet)
		  curId.CheckStore();
	  }
	  finally
	  {
		if (eventPos)
		  Monitor.Exit(this.namesInitialized);
	  }
	}

	/// <summary>
	/// Request update of all tiles.
	/// </summary>
	private void UpdateView()
	{
	  bool eventPos = false;
	  try
	  {
		Monitor.Enter(this.namesInitialized, ref eventPos);
		foreach (var curId in this.lineSet)
		  curId.DisconnectAction();
	  }
	  finally
	  {
		if (eventPos)
		  Monitor.Exit(this.namesInitialized);
	  }
	}

	/// <summary>
	/// Request fader calibation.
	/// </summary>
	private void IncreaseOptions()
	{
	  // Fader calibration only re-sends ListMemory(false) to every tile, the same as FreeToolbar.
	  this.FreeToolbar();
	}

	// Request tile wrapper ID the addressed tile, its brightness and row colour
	private void PublishView(StreamStream childHandler)
	{
		string ideaStream;
		childHandler.DisconnectServer("id", out ideaStream);
		// Convert.ToByte throws if the argument is not a number from 0 to 255.
		var rectValRef = System.Convert.ToByte(ideaStream);
		var buildSession = new ContextTypePaneSite(15, 15, 15);

		bool eventPos = false;
		try
		{
			Monitor.Enter(this.namesInitialized, ref eventPos);
			foreach (ResourceTreePaneSite curEmulatorID in this.lineSet)
			{
				// For each tile, this sends command 0x1A with each LED index from 0 to 159 and a
				// second byte of 0. It then sends 0x18 with the requested ID and the colour (15,
				// 15, 15), and finally 0x1A with the requested ID and a second byte of 1.
				for (byte emulatorID = 0; emulatorID < 160; emulatorID++)
				{
					USBUtils.StubSitePaneSite launcherID = USBUtils.StubSitePaneSite.ShowDockingPane(0x1A);
					// The first byte after the command is the LED index from the loop.
					launcherID.CloseSelection(emulatorID);
					launcherID.CloseSelection(0x00);
					launcherID.SearchPackage();
					curEmulatorID.NavigateAddin("TileMgrRgbLed", launcherID, false);
				}
				USBUtils.StubSitePaneSite serverID = USBUtils.StubSitePaneSite.ShowDockingPane(0x18);
				serverID.CloseSelection(rectValRef);
				serverID.UpdateMethod(buildSession.CloseConfig());
				serverID.SearchPackage();
				curEmulatorID.NavigateAddin("TileMgrRgbMainColour", serverID, false);
				USBUtils.StubSitePaneSite resolverID = USBUtils.StubSitePaneSite.ShowDockingPane(0x1A);
				resolverID.CloseSelection(rectValRef);
				resolverID.CloseSelection(0x01);
				resolverID.SearchPackage();
				curEmulatorID.NavigateAddin("TileMgrRgbLed", resolverID, false);
			}
		}
		finally
		{
			if (eventPos)
			  Monitor.Exit(this.namesInitialized);
		}
	}

	/// <summary>
	/// Callback for requesting tile wrapper LED calibration change.
	/// </summary>
	private void CleanSelection(StreamStream childHandler)
	{
		string ideaStream;
		childHandler.DisconnectServer("on", out ideaStream);
		// Convert.ToBoolean accepts only "true" or "false" in any letter case, and throws on other
		// text.
		var funcGhostIcon = Convert.ToBoolean(ideaStream);
		bool funcGhostName = false;
		try
		{
			Monitor.Enter(this.namesInitialized, ref funcGhostName);
			foreach (var funcHideLibrary in this.EnableAddin)
				funcHideLibrary.CalibrateLeds = funcGhostIcon;
		}
		finally
		{
			if (funcGhostName)
				Monitor.Exit(this.namesInitialized);
		}
	}
	#endregion



	#region Broadcasting tile list changes
	/// <summary>
	/// Creates the AllDevicesValueEventArgs object containing the details of
	/// all the currently open tiles. This is a helper method for the main tile manager
	/// thread when it needs to send a TileValueEventArgs to the GUI.
	/// This method does not change any states, hence why it doesn't need
	/// to lock the main tile manager thread.
	/// </summary>
	private void DisconnectDatabase()
	{
		// The per-tile event data is collected under the lock. The send to the displays happens
		// after the lock is released, so display handlers never run while the lock is held.
		var funcDispositionRef = new List<TileValueEventArgs>();
		bool iconName1 = false;
		try
		{
			Monitor.Enter(this.namesInitialized, ref iconName1);
			foreach (ResourceTreePaneSite curEmulatorID in this.EnableAddin)
				funcDispositionRef.Add(curEmulatorID.ReplacePlugin());
		}
		finally
		{
			if (iconName1)
				Monitor.Exit(this.namesInitialized);
		}

		// Cascade the resulting list
		var funcCheckCondition = new TileListValueEventArgs { TileList = funcDispositionRef };
		this.fontToken.SendToDisplays(funcCheckCondition);
	}
	#endregion

	#region Broadcasting firmware version updates
	/// <summary>
	/// Broadcast on XmlToken service output pin to spread message to all displays.
	/// When XmlToken receives a broadcast of this message, it forwards it to GUI.
	/// </summary>
	public void IncreaseEditor()
	{
		var childHandler = new List<VersionData>();
		foreach (ResourceTreePaneSite childRequest in this.lineSet)
		{
			uint queryFactoryRef = childRequest.UpdateMethod;
			uint searchRef = childRequest.UncheckBuilder;
			// Tiles reporting a firmware version of 0 get no row in the table.
			if (queryFactoryRef != 0)
			{
			  string queryMemoryField = queryFactoryRef.ToString();
			  string queryNetwork;
			  if (searchRef == 0)
				queryNetwork = "";
			  else
				queryNetwork = searchRef.ToString();
			  string queryPosition;
			  switch (ResourceTreePaneSite.ResolvePlugin(childRequest.DeleteAction))
			  {
				case 1:	// Channel tile
				  // The displayed number is the bay plus one, so bay 0 shows as "Channel Tile 1".
				  // Unknown categories show the raw tile ID instead.
				  queryPosition = "Channel Tile " + (ResourceTreePaneSite.DisableStub(childRequest.DeleteAction) + 1);
				  break;
				case 2:	// Master tile
				case 4:	// Optional tile
				  queryPosition = "Master Tile " + (ResourceTreePaneSite.DisableStub(childRequest.DeleteAction) + 1);
				  break;
				case 3:	// Control tile
				  queryPosition = "Control Tile " + (ResourceTreePaneSite.DisableStub(childRequest.DeleteAction) + 1);
				  break;
				default:
				  queryPosition = "Unknown Tile " + childRequest.DeleteAction;
				  break;
			  }
		  
			  // An available version of 0 means no update file was found. Matching versions mean
			  // the tile is up to date. Any other difference offers the update, and only that row
			  // passes true.
			  if (childRequest.UncheckBuilder == 0)
				childHandler.Add(new VersionData(queryPosition, queryMemoryField, queryNetwork, "Error: Missing update file", false, 0, 0,
				  childRequest.DeleteAction));
			  else if (queryFactoryRef == searchRef)
				childHandler.Add(new VersionData(queryPosition, queryMemoryField, queryNetwork, "Up to date", false, 0, 0,
				  childRequest.DeleteAction));
			  else
				childHandler.Add(new VersionData(queryPosition, queryMemoryField, queryNetwork, "Press and hold button to start update",
				  true, 0, 0, childRequest.DeleteAction));
		    }
		}

		// Cascade the resulting list
		this.messageCollection.SendToDisplays(
		  new VersionListValueEventArgs(childHandler.ToArray()));
	}
	#endregion

	#region Tile Firmware Update Methods
	/// <summary>
	/// Forward an event based status update notification to the MMI.
	/// </summary>
	/// <param name="childHandler">Different sorts of status indicators</param>
	/// <param name="sessionPosition">Status message/filename.</param>
	/// <param name="idInstance">Tile ID.</param>
	internal void UpdateServer(bool childHandler, string sessionPosition, int idInstance)
	{
	  this.nameToken.UpdateServer(childHandler, sessionPosition, idInstance);
	}

	/// <summary>
	/// Initiate firmware update of the given tile.
	/// </summary>
	/// <param name="childHandler">The tile ID.</param>
	internal void SplitBitmap(int childHandler)
	{
	  SeverityTraceSource userActionTrace = SeverityTraces.UserActionTrace;
	  userActionTrace.TraceEvent(TraceEventType.Information, 0,
		"User requested tile 0x{0:x4} firmware update.", childHandler);

	  // Only one firmware update may run at a time. The exchange sets the flag from 0 to 1 only if
	  // it was 0, so a second request sees 1 and is ignored. The decrement in the finally block
	  // always returns it to 0, even if ClearAction throws.
	  long workspaceCode = Interlocked.CompareExchange(
		ref this.handlerPosition, 1L, 0L);
	  if (workspaceCode == 0L)
	  {
		try
		{
		  int typeComparison = this.SaveBookmark(childHandler);
		  if (typeComparison >= 0)
			this.lineSet[typeComparison].ClearAction();
		}
		finally
		{
		  // End critical code section.
		  Interlocked.Decrement(ref this.handlerPosition);
		}
	  }
	  else	

		{
		  SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0,
				  "Ignoring request as another update is in progress.");
		}
	  
	}

	#endregion
	internal sealed class StoreEventArgsPaneSite : PRIRORA.AssignerLib.AssignerFunction
	{
		internal StoreEventArgsPaneSite()
		  : base("TileFirmwareVersionData", AssignerRegularity.Event,
			0, 0, DisplayAs.TableOfVersionData, null, InputValidity.None, OutputValidity.Normal,
			DisplayUnits.None, LedColourType.Off, true)
		{
		}

		/// <summary>
		/// This function only sends output to the displays. Input is ignored.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
			// No inputs expected...
		}
	}
	internal sealed class NodeHelperPaneSite : PRIRORA.AssignerLib.AssignerFunction
	{
		private readonly ConnectionTokenPaneSite windowInitialized;
		public NodeHelperPaneSite(ConnectionTokenPaneSite childHandler)
		  : base("TileFirmwareUpdate", AssignerRegularity.Event,
			0, 0, DisplayAs.ProgressPopup, null, InputValidity.Required, OutputValidity.Normal,
			DisplayUnits.None, LedColourType.Off, true)
		{
		  this.windowInitialized = childHandler;
		}

		/// <summary>
		/// Send status update notification to all connected MMIs.
		/// </summary>
		public void UpdateServer(bool childHandler, string sessionPosition, int idInstance)
		{
		  this.SendToDisplays(new ProgressPopupValueEventArgs(childHandler, sessionPosition, idInstance));
		}

		protected override void Input(ValueEventArgs e)
		{
		  var symbolInstance = e as IntListValueEventArgs;
		  if (symbolInstance != null)
		  {
			List<int> intList = symbolInstance.IntListValue;
			// The first int in the list is taken as the tile ID, so the list must not be empty.
			int id = intList[0];

			// Initiate the firmware update
			this.windowInitialized.SplitBitmap(id);
		  }
		}
	}
  }
}
