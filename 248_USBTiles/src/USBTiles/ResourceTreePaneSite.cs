/*
 * Represents one tile reached over USB: it holds per-index parameter objects, decodes incoming
 * tile packets into them, and queues outgoing request packets for a transmitter thread.
 * ReduceMemory attaches a connection (nextWrapper), and ChangePage starts two threads. The
 * receiver thread reads packets, dispatches on their code byte and detaches when a read times out.
 * The transmitter thread drains the request queues. Setters and intensity methods build packets
 * and pass them to NavigateAddin, which keeps at most one pending packet per key; the parameter
 * lists are guarded by currentOptions and the queues by nextQuery. Static helpers query a
 * connection directly and pack or unpack tile ids, and ClearAction pushes a firmware file to the
 * tile.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Linq.Expressions;

using USBUtils;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

#endregion Using

namespace USBTiles
{
	/// <summary>
	/// Base class for a tile connected on the USB.  It holds the parameter objects of
	/// each display group (intensity, flags, faders, etc.), runs the receive and transmit
	/// threads for the tile traffic, and updates the tile firmware.
	/// </summary>
	public abstract class ResourceTreePaneSite
	{
		#region Private declarations

		/// <summary>
		/// Shared trace source for every tile instance; all diagnostics in this class go through
		/// it.
		/// </summary>
		static readonly SeverityTraceSource _severity = new SeverityTraceSource("Tile", true);

		/// <summary>
		/// Value that RemoveFile compares against the id returned by a code-1 query to decide
		/// whether the connected device is the expected tile.
		/// </summary>
		private const ushort childHandler = 0x1234;

		/// <summary>
		/// Firmware file path relative to the executable's directory; its leading backslash lets
		/// RemoveCondition join it by plain concatenation.
		/// </summary>
		private const string sessionPosition = @"\TileFirmware\CLiveFaderTile.bin";

		/// <summary>
		/// Marker text searched for inside the firmware file; the version number is read from the
		/// bytes right after it, including its trailing space.
		/// </summary>
		private const string idInstance = "This is the software version ";

		/// <summary>
		/// Default red channel factor, copied into handlerDisposed by the constructor.
		/// </summary>
		private const double userDataAvailable = 0.8;

		/// <summary>
		/// Default green channel factor, also the upper clamp limit used by EditAssembly.
		/// </summary>
		private const double containerInstance = 1.0;

		/// <summary>
		/// Default blue channel factor, copied into valuesHeader by the constructor.
		/// </summary>
		private const double nameHandle = 0.88;

		/// <summary>
		/// Lowest non-zero flag intensity AttachIcon will send; smaller non-zero levels are raised
		/// to it.
		/// </summary>
		private const ushort firstVersion = 6;

		/// <summary>
		/// Packed tile id: bay in the low byte, tile type in bits 8 to 14 (see
		/// DisconnectConnection).
		/// </summary>
		private readonly int urlList;

		private readonly TileType colorInstance;

		/// <summary>
		/// Software version reported by the attached tile, in thousandths; set by ReduceMemory and
		/// reset to 0 when the connection is dropped.
		/// </summary>
		private uint namesList;

		/// <summary>
		/// Version read from the bundled firmware file at construction, in thousandths, or 0 if it
		/// could not be read.
		/// </summary>
		private uint firstOptions;

		/// <summary>
		/// Red channel factor, kept in the range 0.0 to 1.0 by the EnableConnection setter.
		/// </summary>
		private double handlerDisposed;

		private double fontDisposed;

		private double valuesHeader;

		public enum RegistryServicePaneSite
		{
			childHandler,
			sessionPosition,
			idInstance,
			userDataAvailable
		}

		/// <summary>
		/// Fader objects built by ResolveOptions from matching handlerSet and reasonPosition
		/// entries; code 0x20 and 0x21 packets and the calibration thread work on them.
		/// </summary>
		protected readonly List<ConnectionHelperPaneSite> idInitialized = new List<ConnectionHelperPaneSite>();

		/// <summary>
		/// Slots filled from code 0x22 packets, indexed by the id carried in the packet.
		/// </summary>
		protected List<SolutionPaneSite> activeCancel = new List<SolutionPaneSite>();

		/// <summary>
		/// Slots filled from code 0x23 packets.
		/// </summary>
		protected List<SolutionPaneSite> idMap = new List<SolutionPaneSite>();

		/// <summary>
		/// Slots filled from code 0x24 packets when LED calibration is off, or for ids 4 and up.
		/// </summary>
		protected List<SolutionPaneSite> dataMap = new List<SolutionPaneSite>();

		/// <summary>
		/// Slots filled from code 0x20 packets alongside idInitialized.
		/// </summary>
		protected List<SolutionPaneSite> lastCategory = new List<SolutionPaneSite>();

		protected List<EditorEditorPaneSite> previousUserData = new List<EditorEditorPaneSite>();

		protected List<ControlTablePaneSite> syncObjectCount = new List<ControlTablePaneSite>();

		protected List<ComponentQueuePaneSite> parentWindow = new List<ComponentQueuePaneSite>();

		protected List<ImageTreePaneSite> activeOptions = new List<ImageTreePaneSite>();

		protected List<PaneInvokerPaneSite> handlerSet = new List<PaneInvokerPaneSite>();

		protected List<FormManagerPaneSite> reasonPosition = new List<FormManagerPaneSite>();

		/// <summary>
		/// Controls registered through OpenRegistry; ReplacePlugin copies their ids and
		/// DisconnectAction prints them.
		/// </summary>
		private readonly List<AssignerControl> addressAvailable = new List<AssignerControl>();

		/// <summary>
		/// Lock guarding the parameter lists against the receiver thread and the UI-side callers.
		/// </summary>
		private readonly object currentOptions = new object();

		/// <summary>
		/// Device name of the attached connection, or null while detached.
		/// </summary>
		private string windowLength;

		/// <summary>
		/// Rediscover mode flag set by ClearProcess; while true, the receiver ignores packets with
		/// codes 0x20, 0x22, 0x23 and 0x24.
		/// </summary>
		private bool parentQuery;

		/// <summary>
		/// LED calibration flag; when set, code 0x24 packets for ids 0 to 3 adjust the LED channels
		/// instead of dataMap.
		/// </summary>
		private bool outputCount;

		private ConnectionTokenPaneSite firstSession;

		/// <summary>
		/// Keys of normal-priority pending requests, in arrival order.
		/// </summary>
		private Queue<string> activeSession = new Queue<string>();

		/// <summary>
		/// Keys of fast pending requests.
		/// </summary>
		private Queue<string> nameDisposed = new Queue<string>();

		/// <summary>
		/// Pending packet for each queued key; a key sits in exactly one queue while it has an
		/// entry here.
		/// </summary>
		private Dictionary<string, StubSitePaneSite> keywordsInitialized = new Dictionary<string, StubSitePaneSite>();

		/// <summary>
		/// Lock guarding both queues and the pending-packet dictionary.
		/// </summary>
		private readonly object nextQuery = new object();

		/// <summary>
		/// Auto-reset signal that wakes the transmitter thread when NavigateAddin queues work; a
		/// Set raised before the wait still releases it once.
		/// </summary>
		private AutoResetEvent captionCache = new AutoResetEvent(false);

		/// <summary>
		/// Active connection to the tile; null means detached, which makes the receiver sleep and
		/// the transmitter skip sends.
		/// </summary>
		private BitmapLayoutPaneSite nextWrapper;

		/// <summary>
		/// Reused result object filled by ReplacePlugin.
		/// </summary>
		protected TileValueEventArgs dataCache;

		#endregion Private declarations

		#region Construct/Dispose

		protected ResourceTreePaneSite(
			int childHandler,
			TileType sessionPosition,
			ConnectionTokenPaneSite idInstance)
		{
			urlList = childHandler;

			colorInstance = sessionPosition;

			// Each tile starts with the default channel factors 0.8, 1.0 and 0.88.
			handlerDisposed = userDataAvailable;
			fontDisposed = containerInstance;
			valuesHeader = nameHandle;

			// Reads the firmware file during construction, so a missing file only leaves the
			// required version at 0 and does not stop construction.
			firstOptions = SortDatabase();

			firstSession = idInstance;

			parentQuery = false;
		}

		#endregion Construct/Dispose

		#region TileId helpers

		/// <summary>
		/// Sends a request with the given code and then polls the connection for up to 3 seconds
		/// for a packet with the same code, handing every other packet to ClearTextFile. Returns
		/// null if the send fails or no match arrives. The caller owns the returned packet and must
		/// pass it to ClearTextFile.
		/// </summary>
		private static DriveListPaneSite UncheckDisk(
			BitmapLayoutPaneSite childHandler,
			byte sessionPosition)
		{
			var requestInstance = StubSitePaneSite.ShowDockingPane(sessionPosition);

			requestInstance.SearchPackage();

			// The request packet is handed to ClearTextFile on both paths, whether or not the send
			// succeeded.
			if (!childHandler.ExtractFunction(requestInstance))
			{
				StubSitePaneSite.ClearTextFile(requestInstance);

				return null;
			}

			StubSitePaneSite.ClearTextFile(requestInstance);

			// How long we wait for the response to our query.

			const int TIMEOUT_SEC = 3;

			var responseEnd = DateTime.UtcNow.AddSeconds(TIMEOUT_SEC);

			DriveListPaneSite rxU = null;

			do
			{
				// Each read waits with argument 1, so the loop keeps checking the deadline between
				// reads instead of blocking on one.
				rxU = childHandler.RebuildMethod(1);

				// Need to loop until we get the info we're looking for,
				// and discard all other traffic.

				var latest = rxU;
				if (latest != null && latest.ExtractFunction == sessionPosition)
				{
					return latest;
				}

				if (latest != null)
				{
					DriveListPaneSite.ClearTextFile(latest);
				}
			}
			while (DateTime.UtcNow < responseEnd);

			return null;
		}

		/// <summary>
		/// Asks the connection for its id with code 1 and reports whether the answer equals the
		/// expected id constant; false also when no answer arrives in time.
		/// </summary>
		public static bool RemoveFile(BitmapLayoutPaneSite childHandler)
		{
			var rxU = UncheckDisk(childHandler, 1);

			if (rxU == null)
			{
				return false;
			}

			var tileId = rxU.DisconnectConnection();

			USBUtils.DriveListPaneSite.ClearTextFile(rxU);

			return tileId == ResourceTreePaneSite.childHandler;
		}

		/// <summary>
		/// Queries the software version string with code 3 and converts it to thousandths, for
		/// example "2.5" becomes 2500. Returns 0 when there is no answer or the text is not a
		/// number.
		/// </summary>
		public static uint FreeDrive(BitmapLayoutPaneSite childHandler)
		{
			var rxU = UncheckDisk(childHandler, 3);

			if (rxU == null)
			{
				return 0;
			}

			var version = rxU.DeployDisk();

			USBUtils.DriveListPaneSite.ClearTextFile(rxU);

			uint versionInt = 0;

			try
			{
				versionInt = (uint)(Convert.ToDouble(version, CultureInfo.InvariantCulture) * 1000.0);
			}
			catch (Exception e)
			{
				_severity.TraceEvent(TraceEventType.Error, 0, "GetSoftwareVersion error: " + e.Message);

				return 0;
			}

			return versionInt;
		}

		/// <summary>
		/// Queries with code 2 and returns the id the device reports, or 0 when there is no answer.
		/// </summary>
		public static int CloneTextFile(BitmapLayoutPaneSite childHandler)
		{
			var rxU = UncheckDisk(childHandler, 2);

			if (rxU == null)
			{
				return 0;
			}

			var tileId = (int)rxU.DisconnectConnection();

			USBUtils.DriveListPaneSite.ClearTextFile(rxU);

			return tileId;
		}

		/// <summary>
		/// Succeeds when a code 5 query gets any matching reply; the reply content is not used.
		/// </summary>
		public static bool SplitImage(BitmapLayoutPaneSite childHandler)
		{
			var tileId = UncheckDisk(childHandler, 5);

			if (tileId != null)
			{
				DriveListPaneSite.ClearTextFile(tileId);
			}

			// We don't care about the TileId result,
			// just that we found the enumeration tile.

			return (tileId == null ? false : true);
		}

		/// <summary>
		/// Extracts the tile type from bits 8 to 14 of a packed id, for example 0x0312 gives 3; bit
		/// 15 is masked off.
		/// </summary>
		public static int ResolvePlugin(
			int childHandler)
		{
			return ((childHandler >> 8) & 0x7F);
		}

		/// <summary>
		/// Extracts the bay from the low byte of a packed id, for example 0x0312 gives 0x12.
		/// </summary>
		public static int DisableStub(
			int childHandler)
		{
			return (childHandler & 0xFF);
		}

		/// <summary>
		/// Packs a bay (first argument) and a type (second argument) into one id, the reverse of
		/// the two helpers above: bay 0x12 and type 3 give 0x0312. Types above 0x7F lose their high
		/// bit.
		/// </summary>
		public static int DisconnectConnection(
			int childHandler,
			int sessionPosition)
		{
			return ((sessionPosition & 0x7F) << 8) | (childHandler & 0xFF);
		}

		/// <summary>
		/// Maps the type field of a packed id to a TileType, with Unknown for any other value;
		/// NavigateCondition below is its reverse, giving 0 for Unknown.
		/// </summary>
		public static TileType SplitDevice(
			int childHandler)
		{
			switch (ResolvePlugin(childHandler))
			{
				case 0x01: return TileType.Mono;
				case 0x03: return TileType.MonoSeries2;
				case 0x02: return TileType.Tri;
			}

			return TileType.Unknown;
		}

		public static int NavigateCondition(TileType childHandler)
		{
			switch (childHandler)
			{
				case TileType.Mono: return 0x01;
				case TileType.MonoSeries2: return 0x03;
				case TileType.Tri: return 0x02;
			}

			return 0x00;
		}

		#endregion TileId helpers

		/// <summary>
		/// Running software version of the attached tile in thousandths, 0 while detached.
		/// </summary>
		public uint UpdateMethod
		{
			get
			{
				return namesList;
			}
		}

		/// <summary>
		/// Version expected from the bundled firmware file, in thousandths; comparing it with
		/// UpdateMethod tells whether the tile needs ClearAction.
		/// </summary>
		public uint UncheckBuilder
		{
			get
			{
				return firstOptions;
			}
		}

		#region Gets and sets

		public int DeleteAction
		{
			get
			{
				return urlList;
			}
		}

		public TileType RemoveDatabase
		{
			get
			{
				return colorInstance;
			}
		}

		#endregion Gets and sets

		/// <summary>
		/// Calls NavigateActivator on every parameter object and flags every handlerSet entry for a
		/// value reset, all under the list lock, so the receiver cannot update a list halfway
		/// through.
		/// </summary>
		public void FreeRegistry()
		{
			lock (currentOptions)
			{
				foreach (var p in previousUserData)
				{
					p.NavigateActivator();
				}

				foreach (var i in syncObjectCount)
				{
					i.NavigateActivator();
				}

				foreach (var f in parentWindow)
				{
					f.NavigateActivator();
				}

				foreach (var m in activeOptions)
				{
					m.NavigateActivator();
				}

				foreach (var t in reasonPosition)
				{
					t.NavigateActivator();
				}

				// Request a reset of parameter values.

				foreach (var h in handlerSet)
				{
					h.SearchPath = true;
				}
			}
		}

		/// <summary>
		/// Attaches a connection. The version query runs before nextWrapper is set, so the receiver
		/// thread, which sleeps while nextWrapper is null, is not yet reading packets from the same
		/// connection.
		/// </summary>
		public void ReduceMemory(BitmapLayoutPaneSite childHandler)
		{
			namesList = FreeDrive(childHandler);

			windowLength = childHandler.ShowStub;

			nextWrapper = childHandler;

			FreeRegistry();
		}

		/// <summary>
		/// Detaches the tile: closes the connection, ignoring errors from a connection that is
		/// already broken, clears the device name and running version, and then notifies the
		/// session object. The argument only names the caller in the log.
		/// </summary>
		private void ProcessOutline(string childHandler)
		{
			var severity = _severity;

			severity.TraceEvent(TraceEventType.Error, 0,
				"Disconnect() called by {0} for Tile ID 0x{1:x4}", childHandler, urlList);

			try
			{
				nextWrapper.UnregisterProcess();
			}
			catch (Exception) { }

			nextWrapper = null;
			windowLength = null;
			namesList = 0;

			firstSession.IncreaseEditor();
		}

		/// <summary>
		/// True while a connection is attached.
		/// </summary>
		public bool RemoveNetwork()
		{
			return (nextWrapper != null ? true : false);
		}

		public string DeleteMemory
		{
			get
			{
				return windowLength;
			}
		}

		#region UI Model construction methods

		/// <summary>
		/// The builders below append count new objects, each given this tile and its index; calling
		/// a builder again appends more entries after the existing ones.
		/// </summary>
		protected void ClearPane(
			int childHandler)
		{
			lock (currentOptions)
			{
				for (var i = 0; i < childHandler; i++)
				{
					previousUserData.Add(new EditorEditorPaneSite(this, i));
				}
			}
		}

		protected void TestMenuItem(
			int childHandler)
		{
			lock (currentOptions)
			{
				for (var i = 0; i < childHandler; i++)
				{
					syncObjectCount.Add(new ControlTablePaneSite(this, i));
				}
			}
		}

		protected void CloneDirectory(
			int childHandler)
		{
			lock (currentOptions)
			{
				for (var i = 0; i < childHandler; i++)
				{
					parentWindow.Add(new ComponentQueuePaneSite(this, i));
				}
			}
		}

		protected void CleanPath(
			int childHandler)
		{
			lock (currentOptions)
			{
				for (var i = 0; i < childHandler; i++)
				{
					activeOptions.Add(new ImageTreePaneSite(this, i));
				}
			}
		}

		/// <summary>
		/// Plain slots with no back reference to the tile; the receive handlers write values into
		/// them by index.
		/// </summary>
		protected void CopyDatabase(
			int childHandler)
		{
			lock (currentOptions)
			{
				for (var i = 0; i < childHandler; i++)
				{
					activeCancel.Add(new SolutionPaneSite());
					// Not ParamObject
				}
			}
		}

		protected void SearchPartition(
			int childHandler)
		{
			lock (currentOptions)
			{
				for (var i = 0; i < childHandler; i++)
				{
					idMap.Add(new SolutionPaneSite());
					// Not ParamObject

					dataMap.Add(new SolutionPaneSite());
					// Not ParamObject
				}
			}
		}

		/// <summary>
		/// Builds faders for indices start to start+count-1, for example count 4 and start 2 give
		/// indices 2 to 5. Each fader pairs the handlerSet and reasonPosition entries at the same
		/// index, and each index also gets a lastCategory slot.
		/// </summary>
		protected void ResolveOptions(
			int childHandler,
			int sessionPosition = 0)
		{
			lock (currentOptions)
			{
				for (var i = sessionPosition; i < (childHandler + sessionPosition); i++)
				{
					handlerSet.Add(new PaneInvokerPaneSite(this, i));

					reasonPosition.Add(new FormManagerPaneSite(this, i));

					idInitialized.Add(new ConnectionHelperPaneSite(handlerSet[i], reasonPosition[i]));

					lastCategory.Add(new SolutionPaneSite());
					// Not ParamObject
				}
			}
		}

		protected void PublishDatabase(
			int childHandler,
			int sessionPosition = 0)
		{
			lock (currentOptions)
			{
				for (var i = sessionPosition; i < childHandler + sessionPosition; i++)
				{
					reasonPosition.Add(new FormManagerPaneSite(this, i));
				}
			}
		}

		#endregion UI Model construction methods

		/// <summary>
		/// Handles code 0x22 packets, which carry a slot index and one byte value.
		/// </summary>
		private void EnableOutline(
			DriveListPaneSite childHandler)
		{
			int tileId;
			byte data;

			lock (currentOptions)
			{
				tileId = childHandler.DisconnectConnection();

				data = childHandler.EditConfig();

				// An id outside a list is ignored, so the number of entries created at
				// construction limits which ids are stored. Ids are read unsigned, so they are
				// never negative.
				if (tileId < activeCancel.Count)
				{
					// Get swV and hwV

					activeCancel[tileId].DetachMenu(data);
				}
			}
		}

		/// <summary>
		/// Handles code 0x23 packets; the first byte read is the index and the next is the value.
		/// </summary>
		private void TestMethod(
			DriveListPaneSite childHandler)
		{
			int tileId;
			byte data;

			lock (currentOptions)
			{
				tileId = childHandler.EditConfig();

				data = childHandler.EditConfig();

				if (tileId < idMap.Count)
				{
					idMap[tileId].DetachMenu(data);
				}
			}
		}

		/// <summary>
		/// Calls ShowDockingPane on every handlerSet entry while holding the list lock.
		/// </summary>
		public void ConnectPath()
		{
			lock (currentOptions)
			{
				foreach (var procedureUtils in handlerSet)
				{
					procedureUtils.ShowDockingPane();
				}
			}
		}

		/// <summary>
		/// Only the setter is public; the getter is private and read by AddActivator.
		/// </summary>
		public bool CalibrateLeds
		{
			private get
			{
				return outputCount;
			}

			set
			{
				outputCount = value;
			}
		}

		/// <summary>
		/// Clamps a channel factor to the range 0.0 to 1.0, for example 1.3 becomes 1.0 and -0.2
		/// becomes 0.0.
		/// </summary>
		private static double EditAssembly(
			double childHandler)
		{
			if (childHandler > containerInstance)
			{
				return containerInstance;
			}
			else if (childHandler < 0.0)
			{
				return 0.0;
			}

			return childHandler;
		}

		/// <summary>
		/// Resends both the global and the flag intensity with the current channel factors, using
		/// the level held by the shared session singleton. A negative level means none is set yet,
		/// so nothing is sent.
		/// </summary>
		private void FreeDirectory()
		{
			var level = Singleton<ConnectionTokenPaneSite>.Instance.SurfaceIntensity;

			if (level < 0)
			{
				return;
			}

			var width = (ushort)level;

			ProcessPane(width);
			AttachIcon(width);
		}

		/// <summary>
		/// Red channel intensity, from 0.0 to 1.0.
		/// </summary>
		public double EnableConnection
		{
			get
			{
				return handlerDisposed;
			}

			set
			{
				// Setting a channel clamps the value and queues new intensity packets at once, so
				// each change reaches the tile.
				handlerDisposed = EditAssembly(value);

				FreeDirectory();
			}
		}

		/// <summary>
		/// Green channel intensity, from 0.0 to 1.0.
		/// </summary>
		public double ConnectAddin
		{
			get
			{
				return fontDisposed;
			}

			set
			{
				fontDisposed = EditAssembly(value);

				FreeDirectory();
			}
		}

		/// <summary>
		/// Blue channel intensity, from 0.0 to 1.0.
		/// </summary>
		public double FormatStore
		{
			get
			{
				return valuesHeader;
			}

			set
			{
				valuesHeader = EditAssembly(value);

				FreeDirectory();
			}
		}

		/// <summary>
		/// Handles code 0x24 packets, which carry an index and a control value. Values 0x20 and
		/// above have 0x40 subtracted, so 0x3F becomes -1, 0x21 becomes -31 and 0x1F stays 31.
		/// </summary>
		private void AddActivator(
			DriveListPaneSite childHandler)
		{
			int tileId, controlId;

			lock (currentOptions)
			{
				tileId = childHandler.EditConfig();

				controlId = childHandler.ResolvePlugin();
				if (controlId >= 0x20)
				{
					controlId -= 0x40;
				}

				// In calibration mode, ids 0 to 2 shift a channel by value/100; for example -5
				// lowers red by 0.05, and the setter then clamps the result and resends the
				// intensities. Id 3 is passed to the session singleton; ids 4 and up fall through
				// to dataMap.
				if (CalibrateLeds && tileId < 4)
				{
					switch (tileId)
					{
						case 0:
							EnableConnection += (double)controlId / 100.0;
							break;
						case 1:
							ConnectAddin += (double)controlId / 100.0;
							break;
						case 2:
							FormatStore += (double)controlId / 100.0;
							break;
						case 3:
							Singleton<ConnectionTokenPaneSite>.Instance.ListXmlFile(controlId);
							break;
					}
				}
				else
				{
					if (tileId < dataMap.Count)
					{
						dataMap[tileId].DetachMenu(controlId);
					}
				}
			}
		}

		/// <summary>
		/// Handles code 0x20 packets: the byte value goes both to the fader at that index and to
		/// its lastCategory slot.
		/// </summary>
		private void NavigateCommand(
			DriveListPaneSite childHandler)
		{
			int tileId;
			byte data;

			lock (currentOptions)
			{
				tileId = childHandler.EditConfig();

				data = childHandler.EditConfig();

				if (tileId < idInitialized.Count)
				{
					idInitialized[tileId].ExtractToolbar(data);
				}

				if (tileId < lastCategory.Count)
				{
					lastCategory[tileId].DetachMenu(data);
				}
			}
		}

		/// <summary>
		/// Handles code 0x21 packets, passing a wider value to the fader at the index.
		/// </summary>
		private void UpdateToolbar(
			DriveListPaneSite childHandler)
		{
			int tileId, iconLength;

			lock (currentOptions)
			{
				tileId = childHandler.EditConfig();

				iconLength = childHandler.DisconnectConnection();

				if (tileId < idInitialized.Count)
				{
					idInitialized[tileId].OrderTreeNode(iconLength);
				}
			}
		}

		/// <summary>
		/// Logs the result code of a programming step: 0x0E for success and 0x0D for failure.
		/// </summary>
		private static void EditDisk(
			DriveListPaneSite childHandler)
		{
			if (childHandler.ExtractFunction == 0x0E)
			{
				_severity.TraceEvent(TraceEventType.Verbose, 0, "Program done");
			}
			if (childHandler.ExtractFunction == 0x0D)
			{
				_severity.TraceEvent(TraceEventType.Error, 0, "Program error");
			}
		}

		private void ShowLine(
			DriveListPaneSite childHandler)
		{
			// Communcation error from the tile,
			// and the error code.
			//
			// This is where all received traffic ends up
			// that byte 0 == 0x04.

			_severity.TraceEvent(TraceEventType.Error, 0,
				"Message from Tile ID 0x{0:x4}: Error code {1}", urlList, childHandler.DisconnectConnection());

			// Report the error, and carry on.
		}

		/// <summary>
		/// Handles code 0x06: detaches the tile and asks the session singleton to start the
		/// reconnect.
		/// </summary>
		private void QuoteDatabase()
		{
			_severity.TraceEvent(TraceEventType.Error, 0,
				"Connection with tile 0x{0:x4} lost. Reconnecting...", urlList);

			ProcessOutline("Reconnect");

			Singleton<ConnectionTokenPaneSite>.Instance.DeleteEmulator();
		}

		/// <summary>
		/// Handles code 0x03, the reply to the request queued by CheckStore, and prints its text to
		/// the console.
		/// </summary>
		private static void DisablePath(
			DriveListPaneSite childHandler)
		{
			// This response is unique, because it is sent from the
			// USB GPIO.  It is the only response not sent from an LED Tile.

			Console.WriteLine(childHandler.DeployDisk());
		}

		/// <summary>
		/// Starts the receiver and transmitter threads.
		/// </summary>
		public void ChangePage()
		{
			// Both threads are background threads, so they do not keep the process alive; each
			// runs forever and copes with detached periods.
			Thread usbRx =
				new Thread(UnregisterSolution)
				{
					IsBackground = true,
					Name = "USB Tile Receiver Thread",
				};

			usbRx.Start();

			ControlProviderPaneSite.DisconnectServer(usbRx);

			Thread usbTx =
				new Thread(CopyNetwork)
				{
					IsBackground = true,
					Name = "USB Tile Transmitter Thread",
				};

			usbTx.Start();

			ControlProviderPaneSite.DisconnectServer(usbTx);
		}

		/// <summary>
		/// Evaluate if not to process a response message with a timestamp parse.
		/// </summary>
		private static bool UnregisterPlugin(byte childHandler)
		{
			if (childHandler == 0x22 ||
				childHandler == 0x23 ||
				childHandler == 0x24 ||
				childHandler == 0x20)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// This is the thread loop that processes responses from the tiles.
		/// </summary>
		private void UnregisterSolution()
		{
			// Runs on the receiver thread; exceptions are logged and the loop continues, so a bad
			// packet does not end reception.
			ControlProviderPaneSite.DisconnectServer();

			while (true)
			{
				try
				{
					// While detached, checks again every 3 seconds for a new connection.
					if (nextWrapper == null)
					{
						Thread.Sleep(3000);

						continue;
					}

					// Wait the appropriate amount of time to receive the next
					// message, or a whole packet.

					var tileTraffic = nextWrapper.RebuildMethod(0);

					// A read that returns nothing counts as a lost tile and detaches it, so the
					// next passes sleep until ReduceMemory attaches a connection again.
					if (tileTraffic == null)
					{
						// Transmit tile sent no response in the specified time.

						ProcessOutline("Receiver");
					}
					else
					{
						var bTimeStart = Stopwatch.GetTimestamp();

						// Tile Receiver packets either contain:
						//
						// A) parseable response (status, file info, tile button activity, IP header?)
						//		which should be evaluated below
						//
						// B) a response that is not worth disecting, whilst it is in the way
						// of active and relevant responses.

						bool evaluated = UnregisterPlugin(tileTraffic.ExtractFunction);
						// Same as "not in rediscover mode, or a code other than the four
						// control-value codes".
						if (!parentQuery ||
							(parentQuery && evaluated != false))
						{
							switch (tileTraffic.ExtractFunction)
							{
								case 0x22:
									{
										EnableOutline(tileTraffic);
										break;
									}

								case 0x23:
									{
										TestMethod(tileTraffic);

										break;
									}

								case 0x24:
									{
										AddActivator(tileTraffic);
										break;
									}

								case 0x20:
									{
										NavigateCommand(tileTraffic);
										break;
									}

								case 0x21:
									{
										UpdateToolbar(tileTraffic);
										break;
									}

								case 0x03:
									{
										DisablePath(tileTraffic);
										break;
									}

								case 0x0E:
									{
										EditDisk(tileTraffic);
										break;
									}

								case 0x0D:
									{
										EditDisk(tileTraffic);
										break;
									}

								case 0x04:
									{
										ShowLine(tileTraffic);
										break;
									}

								case 0x06:
									{
										QuoteDatabase();
										break;
									}

								// Code 0x05 has no handler and is logged as unknown, like every
								// other unlisted code.
								case 0x05:
								default:
									{
										_severity.TraceEvent(TraceEventType.Error, 0,
											"Unknown code: {0}",
											tileTraffic.ExtractFunction);
										break;
									};
							}
						}

						// The timing covers only the dispatch above, from after the read until
						// just before the packet is handed to ClearTextFile.
						var aTimeStart = Stopwatch.GetTimestamp();
						DriveListPaneSite.ClearTextFile(tileTraffic);

						if (ProcessUtil.IsInDevelopmentMode)
						{
							// The tick difference is converted by LoadMenuItem, and values over 40
							// are reported only in development mode.
							var debugTime = DeviceConverterPaneSite.LoadMenuItem(aTimeStart - bTimeStart);
							if (debugTime > 40)
							{
								//To see if LimitSend affects packets colliding on USB
								NetworkConverterPaneSite.AttachAssistant(new DebugErrorMsgEventArgs(
									String.Format("USB RX took {0} to process {1}", debugTime, tileTraffic.ExtractFunction), 15));
							}
						}
					}
				}
				catch (Exception e)
				{
					_severity.TraceEvent(
						TraceEventType.Error,
						0,
						"Tile: ReceiverThread: Unhandled exception: {0}",
						e);

					// Don't cause the thread to go out of existence.
				}
			}
		}

		/// <summary>
		/// Enqueue a request from a prism thread to be sent to a tile.
		/// </summary>
		/// <remarks>(This is called by prism threads.)</remarks>
		/// <param name="idInstance">TRUE if this command should go on the fast queue.</param>
		public void NavigateAddin(
			string childHandler,
			StubSitePaneSite sessionPosition,
			bool idInstance = false)
		{
			// Coalesces by key: a newer packet for a key that is already pending replaces the
			// older one, which is handed to ClearTextFile, and the key keeps its place in its
			// original queue. The fast flag only matters the first time a key is queued.
			lock (nextQuery)
			{
				if (keywordsInitialized.ContainsKey(childHandler))
				{
					//We already have one of these requests queued.
					//Dispose of the old one and queue up the new one.
					StubSitePaneSite.ClearTextFile(keywordsInitialized[childHandler]);
				}
				else
				{
					if (idInstance)
					{
						//Add this command to the front of the line.
						nameDisposed.Enqueue(childHandler);
					}
					else
					{
						//Queue this command at the end.
						activeSession.Enqueue(childHandler);
					}
				}

				keywordsInitialized[childHandler] = sessionPosition;
			}

			// Signalled after the lock is released; one Set wakes the transmitter even if several
			// calls arrive before it waits.
			captionCache.Set();
			//Signal the transmit thread to send the queued traffic.
		}

		/// <summary>
		/// Sends one packet on the active connection; a failed send detaches the tile, and a
		/// detached tile drops the packet.
		/// </summary>
		private void ExtractAssistant(
			StubSitePaneSite childHandler)
		{
			if (nextWrapper != null)
			{
				try
				{
					if (!nextWrapper.ExtractFunction(childHandler))
					{
						ProcessOutline("Transmitter");
					}
				}
				catch (Exception e)
				{
					_severity.TraceEvent(
						TraceEventType.Error,
						0,
						"Tile: TransmitterThread: Unhandled exception: {0}",
						e);
					// Don't cause the thread to go out of existence.
				}
			}
		}

		/// <summary>
		/// Transmitter loop. Each pass reads both queue counts under the lock, sends that many
		/// normal entries, then at most one fast entry, and repeats. Dequeuing happens under the
		/// lock but sending happens outside it, so callers of NavigateAddin are not blocked during
		/// USB writes.
		/// </summary>
		private void CopyNetwork()
		{
			ControlProviderPaneSite.DisconnectServer();

			while (true)
			{
				int normalTrafficCount, fastTrafficCount;

				lock (nextQuery)
				{
					normalTrafficCount = activeSession.Count;
					fastTrafficCount = nameDisposed.Count;
				}

				if ((normalTrafficCount + fastTrafficCount) == 0)
				{
					//Wait until there is something to process.
					captionCache.WaitOne();
				}
				else
				{
					for (var i = 0; i < normalTrafficCount; i++)
					{
						string sendTraffic;
						StubSitePaneSite encoderApp;

						lock (nextQuery)
						{
							sendTraffic = activeSession.Dequeue();
							// Every queued key has a dictionary entry, because NavigateAddin only
							// enqueues a key when it adds the entry, and only this loop removes
							// it.
							encoderApp = keywordsInitialized[sendTraffic];
							keywordsInitialized.Remove(sendTraffic);
						}

						ExtractAssistant(encoderApp);

						StubSitePaneSite.ClearTextFile(encoderApp);
					}

					if (fastTrafficCount > 0)
					{
						string sendFastTraffic;
						StubSitePaneSite encoderApp;

						lock (nextQuery)
						{
							sendFastTraffic = nameDisposed.Dequeue();
							encoderApp = keywordsInitialized[sendFastTraffic];
							keywordsInitialized.Remove(sendFastTraffic);
						}

						ExtractAssistant(encoderApp);

						StubSitePaneSite.ClearTextFile(encoderApp);
					}
				}
			}
		}

		/// <summary>
		/// Queues the global intensity as code 0x17 with one value per channel, level times factor.
		/// For example level 1000 with the defaults 0.8, 1.0 and 0.88 sends 800, 1000 and 880.
		/// </summary>
		public void ProcessPane(
			ushort childHandler)
		{
			var prismResponse = StubSitePaneSite.ShowDockingPane(0x17);

			prismResponse.UpdateMethod(
				(ushort)Math.Round((childHandler * handlerDisposed)));

			prismResponse.UpdateMethod(
				(ushort)Math.Round((childHandler * fontDisposed)));

			prismResponse.UpdateMethod(
				(ushort)Math.Round((childHandler * valuesHeader)));

			prismResponse.SearchPackage();

			_severity.TraceEvent(TraceEventType.Information, 0,
				"Setting LED intensity for Tile 0x{4:x4} to {0} (Red {1} Green {2} Blue {3})",
				childHandler, handlerDisposed, fontDisposed, valuesHeader, urlList);

			NavigateAddin("TileGlobalIntensity", prismResponse);
		}

		/// <summary>
		/// Queues the flag intensity as code 0x25 at half the level, raised to at least 6 unless it
		/// is 0. For example level 8 gives 4, raised to 6; with the defaults this sends 5, 6 and 5
		/// after rounding 4.8, 6 and 5.28.
		/// </summary>
		public void AttachIcon(
			ushort childHandler)
		{
			var flagLevel = (ushort)(childHandler / 2);

			if (flagLevel > 0 && flagLevel < firstVersion)
			{
				flagLevel = firstVersion;
			}

			var prismResponse = StubSitePaneSite.ShowDockingPane(0x25);

			prismResponse.UpdateMethod(
				(ushort)Math.Round((flagLevel * handlerDisposed)));

			prismResponse.UpdateMethod(
				(ushort)Math.Round((flagLevel * fontDisposed)));

			prismResponse.UpdateMethod(
				(ushort)Math.Round((flagLevel * valuesHeader)));

			prismResponse.SearchPackage();

			NavigateAddin("TileFlagIntensity", prismResponse);
		}

		/// <summary>
		/// Queues a single mono intensity value under its own key, so only the latest pending value
		/// is sent.
		/// </summary>
		public void ToggleIcon(
			ushort childHandler)
		{
			var prismResponse = StubSitePaneSite.ShowDockingPane(0x14);

			prismResponse.UpdateMethod(childHandler);

			prismResponse.SearchPackage();

			NavigateAddin("TileMonoGlobalIntensity", prismResponse);
		}

		/// <summary>
		/// Non-zero values below the session class's minimum are raised to that minimum; 0 passes
		/// through unchanged.
		/// </summary>
		public void UncheckProcess(
			ushort childHandler)
		{
			if (childHandler > 0 && childHandler < ConnectionTokenPaneSite.firstMessage)
			{
				childHandler = ConnectionTokenPaneSite.firstMessage;
			}

			var prismResponse = StubSitePaneSite.ShowDockingPane(0x26);

			prismResponse.UpdateMethod(childHandler);

			prismResponse.SearchPackage();

			NavigateAddin("TileBitmapIntensity", prismResponse);
		}

		public void ClearOptions(
			ushort childHandler)
		{
			var intensityK = StubSitePaneSite.ShowDockingPane(0x27);

			intensityK.UpdateMethod(childHandler);

			intensityK.SearchPackage();

			NavigateAddin("TileBitmapContrast", intensityK);
		}

		/// <summary>
		/// Empty by default; derived tile types can override it.
		/// </summary>
		public virtual void ToggleAssistant(
			ushort childHandler)
		{
		}

		/// <summary>
		/// Format fader threshold.
		/// </summary>
		internal void RemoveDrive(
			ushort childHandler)
		{
			var prismResponse = StubSitePaneSite.ShowDockingPane(0x1F);

			prismResponse.UpdateMethod(childHandler);

			prismResponse.SearchPackage();

			NavigateAddin("TileFaderThreshold", prismResponse);
		}

		public void SortSolution(
			ushort childHandler)
		{
			var prismResponse = StubSitePaneSite.ShowDockingPane(0x28);

			prismResponse.UpdateMethod(childHandler);

			prismResponse.SearchPackage();

			NavigateAddin("TileTransitionTime", prismResponse);
		}

		public void SelectForm(
			byte childHandler)
		{
			var prismResponse = StubSitePaneSite.ShowDockingPane(0x1B);

			prismResponse.CloseSelection(childHandler);

			prismResponse.SearchPackage();

			NavigateAddin("TileFlash", prismResponse);
		}

		/// <summary>
		/// Hide tile configuration menu during a suspend on the ISCP.
		/// </summary>
		public void HideConfig(
			bool childHandler)
		{
			// Only entries with an output handler are changed; the others are skipped.
			foreach (var windowApp in parentWindow.Where(par => par.AssignerOutputHandler != null))
			{
				windowApp.AssignerOutputHandler.SelectNetwork = childHandler;
			}
		}

		/// <summary>
		/// Process device rediscover mode from the ISCP.
		/// </summary>
		public void ClearProcess(
			bool childHandler)
		{
			// Besides updating the output handlers, the flag makes the receiver ignore
			// control-value packets until it is cleared.
			parentQuery = childHandler;

			foreach (var windowApp in parentWindow.Where(ProcessDisk))
			{
				windowApp.AssignerOutputHandler.NavigateComponent = childHandler;
			}
		}

		/// <summary>
		/// Starts the fader calibration thread, unless a calibration is still running.
		/// </summary>
		public void ListMemory(
			bool childHandler = false)
		{
			try
			{
				// Only one calibration may run at a time; a fader still in calibration mode makes
				// this call log and return.
				if (idInitialized.Exists(tileFader => tileFader.InCalibrationMode == true))
				{
					_severity.TraceEvent(TraceEventType.Error, 0,
						"Still running last calibration.");

					return;
				}

				var calibrateThread =
					new Thread(new ParameterizedThreadStart(OrderNode))
					{
						IsBackground = true,
						Name = "Tile Fader Calibrate Thread",
					};

				ControlProviderPaneSite.DisconnectServer(calibrateThread);

				// The flag is boxed and unpacked by OrderNode, where true selects the longer 3
				// second settle time instead of 750 ms.
				calibrateThread.Start(childHandler);
			}
			catch (Exception exception)
			{
				_severity.TraceEvent(TraceEventType.Error, 0,
					"CalibrateFaders error: {0}",
					exception.Message);

				// Consume
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Fader height calibrate.
		/// </summary>
		private void OrderNode(
			object childHandler)
		{
			ControlProviderPaneSite.DisconnectServer();

			try
			{
				// This local shadows the rediscover field and only selects the settle time.
				var parentQuery = (bool)childHandler;

				foreach (var tileFader in idInitialized)
				{
					tileFader.CleanReference();
				}

				Thread
					.Sleep(millisecondsTimeout: parentQuery ? 3000 : 750);

				var intervalInput = 0;

				for (intervalInput = 0; intervalInput < ConnectionHelperPaneSite.syncObjectCount; intervalInput++)
				{
					foreach (var faderTile in idInitialized)
					{
						faderTile.NavigateActivator(intervalInput);
					}

					Thread
						.Sleep(millisecondsTimeout: 750);

					foreach (var tileFader in idInitialized)
					{
						tileFader.ResolveConfig(intervalInput);
					}
				}

				foreach (var faderTile in idInitialized)
				{
					faderTile.ShowDockingPane();
				}
			}
			catch (Exception exception)
			{
				_severity.TraceEvent(TraceEventType.Error, 0,
					"CalibrateThread error: {0}",
					exception.Message);

				// Consume
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Requests the software version text; the code 0x03 reply is printed by DisablePath.
		/// </summary>
		public void CheckStore()
		{
			var prismResponse = StubSitePaneSite.ShowDockingPane(0x03);

			prismResponse.SearchPackage();

			NavigateAddin("TileSwVersion", prismResponse);
		}

		/// <summary>
		/// Update the current storage input copy of the class object,
		/// and return it to be bubbled up the hierarchy.
		/// </summary>
		public virtual TileValueEventArgs ReplacePlugin()
		{
			// The same object is reused on every call, so an earlier result changes when this runs
			// again.
			if (dataCache == null)
			{
				dataCache = new TileValueEventArgs();
			}

			dataCache.TileId = urlList;
			dataCache.TileType = colorInstance;
			// The bay comes from the low byte of the id, for example 0x0312 gives index 18 and
			// offset 19.
			dataCache.BayIndex = DisableStub(urlList);
			dataCache.BayOffset = DisableStub(urlList) + 1;

			// A new list on each call, filled from the registered controls in registration order.
			dataCache.ControlList = new List<ControlId>();
			foreach (var i in addressAvailable)
			{
				dataCache.ControlList.Add(i.Id);
			}

			return dataCache;
		}

		/// <summary>
		/// Tile IDs that we know we are associated to that we want to signal
		/// tile online/offline events.
		/// </summary>
		public void OpenRegistry(
			AssignerControl childHandler)
		{
			// No duplicate check; registering a control twice lists it twice.
			addressAvailable.Add(childHandler);
		}

		/// <summary>
		/// Console.WriteLine()
		/// </summary>
		public void DisconnectAction()
		{
			Console.WriteLine("");
			Console.WriteLine("Tile Id 0x{0:x4}", urlList);

			foreach (var i in addressAvailable)
			{
				Console.WriteLine("  {0}", i);
			}

			Console.WriteLine();
		}

		/// <summary>
		/// Pushes the bundled firmware to the tile in the order start (0x0A), data blocks (0x0B),
		/// end with length and MD5 (0x0C), wait for the result, then reboot (0x0F), reporting
		/// progress at 0, 25, 50, 75 and 100. Any failure throws into the catch, which closes the
		/// private connection and reports an error.
		/// </summary>
		public void ClearAction()
		{
			BitmapLayoutPaneSite sourceSite = null;

			try
			{
				var firmware = DisconnectBuilder(RemoveCondition(sessionPosition));

				if (firmware == null)
				{
					throw new Exception();
				}

				var charCount = firmware.Length;

				int idx = 0;
				int sequenceNumber = 0;
				// Rounds up to whole 128-byte blocks, for example 300 bytes give 3 blocks of 128,
				// 128 and 44.
				int numBlocks = (charCount + 127) / 128;

				firstSession.UpdateServer(true, "Updating tile firmware", 0);

				// The device name must be read before ProcessOutline, which sets nextWrapper to
				// null.
				var tileDevice = nextWrapper.ShowStub;

				// Detaching the shared connection stops the receiver and transmitter from using
				// it, so this method can open a private connection to the same device.
				ProcessOutline("Update");

				// Allow the receive thread the time to start waiting again.

				Thread.Sleep(7000);

				sourceSite = new BitmapLayoutPaneSite(tileDevice);

				if (!sourceSite.CleanTextFile())
				{
					_severity.TraceEvent(TraceEventType.Error, 0,
						"Update failed to open connection to tile " + tileDevice);

					throw new Exception();
				}

				_severity.TraceEvent(TraceEventType.Verbose, 0,
					"Updating tile {0}",
					sourceSite.ShowStub);

				firstSession.UpdateServer(true, "Sending tile firmware", 25);

				// Start the download
				var doToolRequest = StubSitePaneSite.ShowDockingPane(0x0A);

				doToolRequest.SearchPackage();

				if (!sourceSite.ExtractFunction(doToolRequest))
				{
					_severity.TraceEvent(TraceEventType.Error, 0,
						"Unable to send start firmware download command to tile {0}.",
						sourceSite.ShowStub);

					StubSitePaneSite.ClearTextFile(doToolRequest);

					throw new Exception();
				}

				StubSitePaneSite.ClearTextFile(doToolRequest);

				// Send the data

				while (charCount > 0)
				{
					doToolRequest = StubSitePaneSite.ShowDockingPane(0x0B);

					var blockLength = (charCount < 128) ? charCount : 128;

					// Load the sequence number, followed by the block length.

					doToolRequest.HideXmlFile(idx);
					doToolRequest.HideXmlFile(blockLength);

					for (var i = 0; i < blockLength; i++)
					{
						doToolRequest.CloseSelection(firmware[idx++]);
						charCount--;
					}

					doToolRequest.SearchPackage();

					if (!sourceSite.ExtractFunction(doToolRequest))
					{
						_severity.TraceEvent(TraceEventType.Error, 0,
							"Unable to send firmware block {0} of {1} to tile {2}",
							sequenceNumber, numBlocks, sourceSite.ShowStub);

						StubSitePaneSite.ClearTextFile(doToolRequest);

						throw new Exception();
					}

					StubSitePaneSite.ClearTextFile(doToolRequest);

					sequenceNumber += 1;
				}

				firstSession.UpdateServer(true, "Processing tile firmware", 50);

				// Transmit an end transmit packet
				doToolRequest = StubSitePaneSite.ShowDockingPane(0x0C);

				// The end packet carries the total length and the 16-byte MD5 of the whole file,
				// computed from the same bytes that were sent.
				doToolRequest.HideXmlFile(firmware.Length);

				var md5 = System.Security.Cryptography.MD5.Create();
				var md5Hash = md5.ComputeHash(firmware);
				foreach (var b in md5Hash)
				{
					doToolRequest.CloseSelection(b);
				}

				doToolRequest.SearchPackage();

				if (!sourceSite.ExtractFunction(doToolRequest))
				{
					_severity.TraceEvent(TraceEventType.Error, 0,
						"Unable to send save firmware command to tile {0}.",
						sourceSite.ShowStub);

					StubSitePaneSite.ClearTextFile(doToolRequest);

					throw new Exception();
				}

				StubSitePaneSite.ClearTextFile(doToolRequest);

				Thread.Sleep(1000);

				var ackFromTile = new List<byte>()
				{
					0x0E,
					0x0D,
					0x04
				};

				// Waits up to 60 seconds for a success (0x0E), failure (0x0D) or error (0x04)
				// packet.
				var batchStart = DateTime.UtcNow.AddSeconds(60);

				DriveListPaneSite receive = null;

				do
				{
					if (receive != null)
					{
						DriveListPaneSite.ClearTextFile(receive);
					}

					receive = sourceSite.RebuildMethod(1);

					// When the loop times out, receive can still hold the last unrelated packet,
					// which the default case below then reports as unverified. Non-matching
					// packets met on earlier passes are released through ClearTextFile.
					if (receive != null && ackFromTile.Contains(receive.ExtractFunction))
					{
						break;
					}
				}
				while (DateTime.UtcNow < batchStart);

				if (receive != null)
				{
					var receiveResult = receive.ExtractFunction;

					DriveListPaneSite.ClearTextFile(receive);

					switch (receiveResult)
					{
						case 0x0E:
							{
								_severity.TraceEvent(TraceEventType.Verbose, 0,
									"Updating tile {0} succeeded",
									sourceSite.ShowStub);
								break;
							}

						case 0x04:
						case 0x0D:
							{
								_severity.TraceEvent(TraceEventType.Error, 0,
									"Error updating tile {0}",
									sourceSite.ShowStub);
								break;
							}

						default:
							{
								_severity.TraceEvent(TraceEventType.Error, 0,
									"Unable to verify receipt of save firmware command to tile {0}",
									sourceSite.ShowStub);
								break;
							}
					}
				}

				firstSession.UpdateServer(true, "Restarting tile firmware", 75);

				// Reboot the connected tile ...

				_severity.TraceEvent(TraceEventType.Verbose, 0,
					"Rebooting tile {0}", sourceSite.ShowStub);

				doToolRequest = StubSitePaneSite.ShowDockingPane(0x0F);

				doToolRequest.SearchPackage();

				if (!sourceSite.ExtractFunction(doToolRequest))
				{
					_severity.TraceEvent(TraceEventType.Error, 0,
						"Unable to reboot tile {0}", sourceSite.ShowStub);

					StubSitePaneSite.ClearTextFile(doToolRequest);

					throw new Exception();
				}

				StubSitePaneSite.ClearTextFile(doToolRequest);

				// The private connection is closed after the reboot, and nextWrapper stays null
				// until a later ReduceMemory call.
				sourceSite.UnregisterProcess();

				Thread
					.Sleep(millisecondsTimeout: 7000);

				firstSession.UpdateServer(false, "Tile firmware update complete", 100);
			}
			catch (Exception)
			{
				if (sourceSite != null)
				{
					sourceSite.UnregisterProcess();
				}

				firstSession.UpdateServer(false, "Tile firmware update error", 0);
			}
		}

		/// <summary>
		/// Reads the version expected by the bundled firmware file, returning 0 when the file is
		/// missing, the marker is absent, or no number follows it.
		/// </summary>
		private uint SortDatabase()
		{
			byte[] firmware;

			try
			{
				// A read failure comes back as null from DisconnectBuilder rather than as an
				// exception, and a null buffer makes CheckDomain return -1, which leads to 0
				// below.
				firmware = DisconnectBuilder(RemoveCondition(sessionPosition));

			}
			catch (Exception e)
			{
				_severity.TraceEvent(TraceEventType.Error, 0,
					"ReadRequiredVersion error: Failed to read firmware file: " + e.Message);

				return 0;
			}

			var idx = CheckDomain(firmware, FormatActivity(idInstance));

			// A marker found at offset 0 is treated the same as not found.
			if (idx <= 0)
			{
				return 0;
			}

			// Reads a fixed 16-byte window after the marker text and keeps only what comes before
			// the first space, so the version must be followed by a space within those 16 bytes.
			// If fewer than 16 bytes follow the marker, only those bytes are read.
			var versionString = System.Text.Encoding.ASCII.GetString(firmware, idx + idInstance.Length, Math.Min(16, firmware.Length - idx - idInstance.Length));
			var whiteSpace = versionString.IndexOf(' ');

			if (whiteSpace <= 0)
			{
				return 0;
			}

			versionString = versionString.Substring(0, whiteSpace);
			uint version = 0;

			try
			{
				// The version is kept as thousandths, so "1.25" becomes 1250. The conversion uses
				// the invariant culture, so '.' is the decimal separator whatever the host culture.
				version = (uint)(Convert.ToDouble(versionString, CultureInfo.InvariantCulture) * 1000.0);
			}
			catch (Exception e)
			{
				_severity.TraceEvent(TraceEventType.Error, 0,
					"ReadRequiredVersion error: " + e.Message);

				return 0;
			}

			return version;
		}

		/// <summary>
		/// Joins the directory of the running executable with the given relative path.
		/// </summary>
		private string RemoveCondition(
			string childHandler)
		{
			return Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + childHandler;
		}

		/// <summary>
		/// Returns the file bytes, or null after logging if reading fails.
		/// </summary>
		private byte[] DisconnectBuilder(
			string childHandler)
		{
			try
			{
				return DeploymentTreePaneSite.LoadMenuItem(childHandler);
			}
			catch (Exception e)
			{
				_severity.TraceEvent(TraceEventType.Error, 0,
					"ReadFile: file '{0}' failed with '{1}'", childHandler, e.Message);

				return null;
			}
		}

		/// <summary>
		/// Converts the text to ASCII bytes for the byte search below.
		/// </summary>
		private byte[] FormatActivity(
			string childHandler)
		{
			var formatActivity = new System.Text.ASCIIEncoding();

			return formatActivity.GetBytes(childHandler);
		}

		/// <summary>
		/// Denied conditions that prevent checkstring visibilities.
		/// </summary>
		private Boolean CloneStream(
			byte[] childHandler,
			byte[] sessionPosition)
		{
			// True when the search cannot run: either array is null or empty, or the pattern is
			// longer than the buffer.
			return
				(
				(childHandler == null) ||
				(sessionPosition == null) ||
				(childHandler.Length <= 0) ||
				(sessionPosition.Length <= 0) ||
				(sessionPosition.Length > childHandler.Length)
				);
		}

		/// <summary>
		/// Check specified location[offset] for specified check.
		/// </summary>
		/// <returns>found == true</returns>
		private Boolean ViewNetwork(
		 byte[] childHandler,
		 int sessionPosition,
		 byte[] idInstance)
		{
			// Is the check larger than the remaining buffer space?

			if ((idInstance.Length) > (childHandler.Length - sessionPosition))
			{
				return false;
			}

			var idx = 0;

			while (idx < idInstance.Length)
			{
				if (childHandler[sessionPosition + idx] != idInstance[idx])
				{
					return false;
				}

				idx++;
			}

			return true;
		}

		/// <summary>
		/// Find the index[offset] of specified check in specified data[buffer].
		/// </summary>
		/// <returns>(-1) for unfound</returns>
		private int CheckDomain(
			byte[] childHandler,
			byte[] sessionPosition)
		{
			// Linear scan that returns the first offset where the pattern matches, for example
			// pattern "ab" in "xxab" gives 2.
			if (CloneStream(childHandler, sessionPosition))
			{
				return -1;
			}

			int idx = 0;

			while (idx < childHandler.Length)
			{
				if (ViewNetwork(childHandler, idx, sessionPosition))
				{
					return idx;
				}

				idx++;
			}

			return -1;
		}

		#region Helpers

		/// <summary>
		/// Predicate for entries that have an output handler; ProcessDisk below applies the same
		/// test.
		/// </summary>
		private static bool BatchBuildWindow(
			ComponentQueuePaneSite childHandler)
		{
			return (childHandler.AssignerOutputHandler != null ? true : false);
		}

		private static bool ProcessDisk(
			ComponentQueuePaneSite childHandler)
		{
			return (childHandler.AssignerOutputHandler != null ? true : false);
		}

		/// <summary>
		/// Predicate that is true for a fader still in calibration mode.
		/// </summary>
		private static bool Print(
			ConnectionHelperPaneSite childHandler)
		{
			return childHandler.InCalibrationMode;
		}

		#endregion Helpers
	}
}
