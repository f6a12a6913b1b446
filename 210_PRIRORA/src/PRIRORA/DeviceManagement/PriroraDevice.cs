/*
 * Runs one USB tile: it holds the connection, a background receiver thread that dispatches
 * incoming messages, and a background transmitter thread that drains two keyed send queues. It
 * also checks firmware versions and updates firmware one module at a time. Both threads start in
 * the constructor but park on m_enableThreadOperationEvent until StartCommunicationThreads opens
 * it, and Disconnect closes it again. QueueForSend keeps only the newest message per key, and
 * every pooled TxMessage and RxMessage is returned after use. Derived tiles supply version
 * readers, message and error handlers and firmware-file steps through abstract members, and build
 * their controls with the protected Add methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.DeviceManagement.AssignerControls;
using PRIRORA.DeviceManagement.IO;
using PRIRORA.DeviceManagement.IO.AnalogueMeter;
using PRIRORA.DeviceManagement.IO.Faders;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ValdaRio;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.UtilsLib;
using PRIRORA.TelviLor;

namespace PRIRORA.DeviceManagement
{
	public abstract class PriroraDevice : IDisposable
	{
		/// <summary>
		/// Flags sent as the payload of GetControlStates; combining Switches and EncoderTouch sends
		/// the value 3 to ask for both kinds of state.
		/// </summary>
		[Flags]
		public enum RequestControlStates : ushort
		{
			Switches = 1,
			EncoderTouch = 2,
		}

		/// <summary>
		/// The receiver and transmitter sources start at Warning so per-message tracing stays quiet
		/// unless their switch level is raised.
		/// </summary>
		private static readonly SeverityTraceSource s_traceReceive = 
			new SeverityTraceSource("DeviceReceiver", SourceLevels.Warning);
		private static readonly SeverityTraceSource s_traceTransmit = 
			new SeverityTraceSource("DeviceTransmitter", SourceLevels.Warning);
		private static readonly SeverityTraceSource s_traceGeneral = 
			new SeverityTraceSource("PriroraDevice", SourceLevels.Information);

		protected static readonly SeverityTraceSource s_firmwareTrace = 
			new SeverityTraceSource("PriroraDeviceFirmware", SourceLevels.Information);

		private static readonly ASCIIEncoding s_asciiEncoder = new ASCIIEncoding();

		/// <summary>
		/// The send queues hold only message keys; the message body for each key lives in
		/// m_keyToAssocMessages, so a pending key sits in one queue once.
		/// </summary>
		private readonly Queue<string> m_sendMessageLowPriorityQueue = new Queue<string>(); 
		private readonly Queue<string> m_sendMessageQueue = new Queue<string>();
		/// <summary>
		/// Latest pending message per key: QueueForSend replaces the entry and pools the old
		/// message, and the transmitter removes the entry when it dequeues the key.
		/// </summary>
		private readonly Dictionary<string, TxMessage> m_keyToAssocMessages = new Dictionary<string, TxMessage>();
		/// <summary>
		/// Guards both queues and the dictionary together, so a key and its message are always
		/// added and removed as a pair.
		/// </summary>
		private readonly object m_queueLockObj = new object();
		/// <summary>
		/// Auto-reset, so one Set wakes the transmitter once; set by QueueForSend, and by
		/// Disconnect to make a blocked transmitter re-check the gate.
		/// </summary>
		private readonly AutoResetEvent m_queueNotEmptyEvent = new AutoResetEvent(false);
		private readonly Thread m_tileReceiverThread;
		private readonly Thread m_tileTransmitterThread;
		/// <summary>
		/// Manual-reset gate for both worker threads: while it is reset each thread parks, and
		/// Start/StopCommunicationThreads set and reset it.
		/// </summary>
		private readonly ManualResetEvent m_enableThreadOperationEvent = new ManualResetEvent(false);
		/// <summary>
		/// Each worker sets its event only while parked on the gate; Disconnect waits on both to
		/// know the threads are idle, and Show reports a set event as Stopped.
		/// </summary>
		private readonly ManualResetEvent m_receiverIsWaitingEvent = new ManualResetEvent(false);
		private readonly ManualResetEvent m_transmitterIsWaitingEvent = new ManualResetEvent(false);
		/// <summary>
		/// Signalled when the tile acknowledges a disconnect request; DisconnectAndReopen resets it
		/// before asking and then waits on it.
		/// </summary>
		private readonly AutoResetEvent m_disconnectAckEvent = new AutoResetEvent(false);
		/// <summary>
		/// Guards changes to Connection and the reads that need a consistent connection.
		/// </summary>
		private readonly object m_deviceLock = new object();
		/// <summary>
		/// Receive counter per message code, indexed by the code byte, cleared on construction and
		/// on each Connect, and printed by Show.
		/// </summary>
		private readonly long[] m_messageReceived = new long[255];
		private readonly List<AssignerControl> m_controlsList = new List<AssignerControl>();
		private readonly List<PressModesAssignerControlCreator> m_pressModesAssignerControlCreators = new List<PressModesAssignerControlCreator>();
		/// <summary>
		/// Guards the control lists filled by the Add methods and the fine-adjust list.
		/// </summary>
		protected readonly object m_controlLockObj = new object();
		/// <summary>
		/// Hashes firmware images in GetFirmwareSaveDownloadMessage; disposed in Dispose.
		/// </summary>
		private readonly MD5 m_md5 = MD5.Create();
		protected readonly List<TileInput> m_pushSwitches = new List<TileInput>();
		protected readonly List<TileInput> m_encoderTouches = new List<TileInput>();
		protected readonly List<TileInput> m_encoderDeltas = new List<TileInput>();
		protected readonly List<TileInput> m_faderTouches = new List<TileInput>();
		protected readonly List<FaderBackstopSwitchController> m_faderBackstops = new List<FaderBackstopSwitchController>();
		protected readonly List<TileInput> m_absoluteEncoderTouches = new List<TileInput>();
		protected readonly List<TileInput> m_absoluteEncoders = new List<TileInput>();
		protected readonly List<MonoLed> m_monoLeds = new List<MonoLed>();
		protected readonly List<MonoLedWord> m_monoLedWords = new List<MonoLedWord>();
		protected readonly List<RgbLed> m_rgbLeds = new List<RgbLed>();
		protected readonly List<FaderMotorEnable> m_faderMotorEnables = new List<FaderMotorEnable>();
		protected readonly List<FaderPositionOutput> m_faderPositionOutputs = new List<FaderPositionOutput>();
		protected readonly List<FaderController> m_faderControllers = new List<FaderController>();
		protected readonly List<AnalogueMeter> m_analogueMeters = new List<AnalogueMeter>();
		protected readonly List<FaderPositionOutput> m_dacOutputs = new List<FaderPositionOutput>();
		protected readonly List<ISupportsFineAdjust> m_tileFineAdjustableControls = new List<ISupportsFineAdjust>();

		public event EventHandler ConnectionChanged;
		/// <summary>
		/// Flags from the tile's init reply; only the fader touch calibration flag is read here.
		/// </summary>
		private TileInitFlags m_tileInitFlags;
		private readonly int m_tileId;
		/// <summary>
		/// Installed firmware version per module index, read from the tile on each Connect.
		/// </summary>
		private readonly SortedDictionary<byte, uint> m_currentSwVersion = new SortedDictionary<byte, uint>();
		/// <summary>
		/// Expected firmware version per module index as returned by GetFirmwareVersions;
		/// IsUpToDate compares it with the installed table.
		/// </summary>
		private readonly SortedDictionary<byte, uint> m_requiredSwVersion = new SortedDictionary<byte, uint>();

		/// <summary>
		/// Per-colour scaling factors: the properties clamp them to 0..1, but the constructor takes
		/// its defaults unclamped.
		/// </summary>
		private double m_redScalingFactor;
		private double m_greenScalingFactor;
		private double m_blueScalingFactor;
		private bool m_isLocked;
		/// <summary>
		/// GetIsTile accepts a device only if the first word of its reply to code 1 equals this
		/// value.
		/// </summary>
		private const ushort c_tileSerialCode = 4660;
		private readonly PriroraDeviceManager m_deviceManager;
		private uint m_cachedHardwareVersion;
		private bool m_configurationMode;
		private ICalibratesFaders m_faderCalibrator;
		public event EventHandler InitComplete;
		private readonly CmdLevel m_commandLevel;

		/// <summary>
		/// Stores the tile id first, because the worker thread names and the command level use
		/// TileId. Then starts both workers, which park until StartCommunicationThreads is called,
		/// and registers this tile's debug commands under the manager's command level.
		/// </summary>
		protected PriroraDevice(
			int tileId,
			PriroraDeviceManager tileManager,
			double defaultRedScalingFactor = 1.0,
			double defaultGreenScalingFactor = 1.0,
			double defaultBlueScalingFactor = 1.0)
		{
			m_tileId = tileId;
			m_redScalingFactor = defaultRedScalingFactor;
			m_greenScalingFactor = defaultGreenScalingFactor;
			m_blueScalingFactor = defaultBlueScalingFactor;
			m_deviceManager = tileManager;
			IsLocked = false;
			clearStatistics();
			m_tileReceiverThread = new Thread(receiverWorker)
			{
				IsBackground = true, 
				Name = $"USB Tile 0x{TileId:x4} Receiver Thread"
			};
			m_tileReceiverThread.Start();
			ThreadManager.Add(m_tileReceiverThread);

			m_tileTransmitterThread = new Thread(transmitterWorker)
			{
				IsBackground = true, 
				Name = $"USB Tile 0x{TileId:x4} Transmitter Thread"
			};
			m_tileTransmitterThread.Start();
			ThreadManager.Add(m_tileTransmitterThread);
			// The level name uses the tile id as four hex digits, e.g. tile id 0x1A gives
			// "Tile001a".
			m_commandLevel = new CmdLevel($"Tile{TileId:x4}", $"{TileId:x4} Tile commands");
			m_commandLevel.AddCmd(new Cmd("Show", "Show all information about PriroraDeviceManager", Show));
			m_commandLevel.AddCmd(new Cmd("Disconnect", "Force a tile to disconnect.", DisconnectRequest));
			m_commandLevel.AddCmd(new Cmd("SendInit", "Sends an init tile message", SendCmdDebugInitMessage));
			m_commandLevel.AddCmd(new Cmd("SendAck", "Sends an Ack message", SendCmdDebugAckMessage));
			m_commandLevel.AddCmd(new Cmd("SetBytePerSecondInterval", "Set the number of seconds between logging the number of bytes sent and received. Set 0 to disable the logging.", SetLogBytesPerInterval, new MandatoryArgument("Interval", "The interval between logging the number of bytes sent and received.")));
			tileManager.CommandLevel.AddCmd(m_commandLevel);
		}

		/// <summary>
		/// Null while disconnected; IsConnected tests only this, and Connect sets it only at the
		/// end.
		/// </summary>
		protected PriroraDeviceProtocol Connection { get; private set; }

		public string Serial { get; private set; }
		private uint DisconnectionCount { get; set; }

		/// <summary>
		/// Serial of the last connection, kept after Disconnect clears Serial so logs and Show can
		/// still name the tile.
		/// </summary>
		public string PreviousSerial { get; private set; }

		private void clearStatistics()
		{
			Array.Clear(m_messageReceived, 0, m_messageReceived.Length);
		}

		public bool IsConnected => Connection != null;

		public bool IsInitFlagsFaderTouchCalibrationComplete()
		{
			return m_tileInitFlags.HasFlag(TileInitFlags.FaderTouchCalibrationCompleted);
		}

		public void SetTileInitFlags(TileInitFlags tileInitFlags)
		{
			s_traceGeneral.TraceEvent(TraceEventType.Verbose, 0, $"Setting tileInitFlags to {tileInitFlags}");
			m_tileInitFlags = tileInitFlags;
		}

		/// <summary>
		/// Sends code 1 and waits for a reply with a 10000 timeout. No reply, or a first word other
		/// than c_tileSerialCode, means the device is not a tile. A received reply goes back to the
		/// RxMessage pool.
		/// </summary>
		public static bool GetIsTile(PriroraDeviceProtocol priroraDeviceConnection)
		{
			RxMessage response = priroraDeviceConnection.SendMessageWaitForReply(1, 10000);

			if (response == null)
			{
				return false;
			}

			ushort tileSerial = response.GetUShort();
			RxMessage.Return(response);
			return tileSerial == c_tileSerialCode;
		}

		/// <summary>
		/// Asks the tile to report the states selected by the flags. The message is queued under a
		/// fixed key only when the transmitter thread's ThreadState is Running at that instant.
		/// Otherwise it goes straight to Connection.Send, and a null connection or a failed send is
		/// only traced.
		/// </summary>
		public void GetControlStates(RequestControlStates controlStates)
		{
			s_traceGeneral.TraceEvent(TraceEventType.Verbose, 0, $"Requesting control states for tile 0x{this.TileId:x4}");

			TxMessage message = TxMessage.Allocate(43);
			message.AddUShort((ushort) controlStates);
			message.End();

			if (m_tileTransmitterThread?.ThreadState == System.Threading.ThreadState.Running)
			{
				QueueForSend("RequestControlStates", message);
			}
			else if (Connection?.Send(message) != true)
			{
				s_traceGeneral.TraceEvent(TraceEventType.Warning, 0, "Failed to send USB_REQUEST_CONTROL_STATES message");
			}
		}

		/// <summary>
		/// Moves the high byte of the high word into bits 16 to 23 above the 16-bit low word and
		/// drops the high word's low byte, e.g. low 0x0102 and high 0x0300 give 0x030102; a high
		/// word of 0 leaves just the low word.
		/// </summary>
		private static int CombineHardwareVersion(ushort hardwareVersionLow, ushort hardwareVersionHigh)
		{
			return ((hardwareVersionHigh & 0xff00) >> 8) << 16 | hardwareVersionLow;
		}

		// Get the tile type
		public static int ReadTileId(PriroraDeviceProtocol priroraDeviceConnection)
		{
			// Sends code 2 and waits up to 3000 for the reply; with no reply the method returns 0.
			RxMessage response = priroraDeviceConnection.SendMessageWaitForReply(2, 3000);

			if (response == null)
			{
				return 0;
			}

			// A 2-byte payload carries only the low word; a 4-byte payload adds a second word
			// whose high byte holds the device category. Any other length trips the assert.
			bool devicehasLegacyCategoryData = (response.PayloadLength == 2);
			bool devicehasCategoryData = (response.PayloadLength == 4);

			PriroraAssert.Assert(devicehasLegacyCategoryData || devicehasCategoryData, "Received an invalid TileId payload length.");

			// Read the low word of the hardware version
			ushort hardwareVersionLow = response.GetUShort();

			// Legacy replies use 0 as the high word, so the result is just the low word.
			ushort hardwareVersionHigh = devicehasCategoryData ? response.GetUShort() : (ushort) 0;

			// Combine the device category from the high word with the hardware version.
			int hardwareVersion = CombineHardwareVersion(hardwareVersionLow, hardwareVersionHigh);

			RxMessage.Return(response);
			return hardwareVersion;
		}

		/// <summary>
		/// Sends code 5 and treats any reply as success. The first payload byte, if there is one,
		/// becomes the init flags; an empty payload or no reply leaves the flags at 0.
		/// </summary>
		public static bool InitTile(PriroraDeviceProtocol priroraDeviceConnection, out TileInitFlags initFlags)
		{
			RxMessage response = priroraDeviceConnection.SendMessageWaitForReply(5, 3000);

			initFlags = 0;
			bool result = false;
			if (response != null)
			{
				s_traceGeneral.TraceEvent(TraceEventType.Verbose, 0, $"InitTile replay payload size is {response.PayloadLength}");
				if (response.PayloadLength > 0)
				{
					initFlags = (TileInitFlags) response.GetByte();
				}
				RxMessage.Return(response);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Overload for callers that only need to know whether the tile replied.
		/// </summary>
		public static bool InitTile(PriroraDeviceProtocol priroraDeviceConnection)
		{
			TileInitFlags ignoredInitFlags;
			return InitTile(priroraDeviceConnection, out ignoredInitFlags);
		}

		/// <summary>
		/// Reads the software and hardware versions over the new connection before publishing it in
		/// Connection, so the version data is in place by the time IsConnected turns true. It does
		/// not open the worker gate; StartCommunicationThreads must follow before queued sends and
		/// receives run.
		/// </summary>
		public virtual void Connect(PriroraDeviceProtocol priroraDeviceConnection)
		{
			lock (m_deviceLock)
			{
				clearStatistics();

				ReadVersions(priroraDeviceConnection);

				CachedHardwareVersion = this.GetHardwareVersion(priroraDeviceConnection);

				Serial = priroraDeviceConnection.DeviceCommunication.Identifier;
				Connection = priroraDeviceConnection;

				s_traceGeneral.TraceEvent(TraceEventType.Information, 0,
					$"Connect: Connected to tile ID 0x{TileId:x4} Serial {this.Serial} {(PreviousSerial != null ? ("PreviousSerial " + PreviousSerial) : "No Previous Serial")}");
			}
			// Raised outside m_deviceLock, so handlers do not run while that lock is held.
			ConnectionChanged?.Invoke(this, EventArgs.Empty);
		}

		protected abstract uint GetHardwareVersion(PriroraDeviceProtocol priroraDeviceConnection);

		/// <summary>
		/// Tells every fader controller, press-mode creator, disconnect-aware control and the
		/// calibrator that the tile has gone, then raises ConnectionChanged. It leaves Connection
		/// alone; Disconnect closes it.
		/// </summary>
		public void HandleTileDisconnect()
		{
			foreach (FaderController faderController in m_faderControllers)
			{
				faderController.HandleTileDisconnect();
			}

			foreach (PressModesAssignerControlCreator pressModesAssignerControlCreator in m_pressModesAssignerControlCreators)
			{
				pressModesAssignerControlCreator.HandleTileDisconnect();
			}

			s_traceGeneral.TraceEvent(TraceEventType.Verbose, 0, $"HandleTileDisconnect: Calling HandleTileDisconnect for controls.");
			foreach (AssignerControl control in m_controlsList)
			{
				IHandlesTileDisconnect handler = control as IHandlesTileDisconnect;
				if (handler != null)
				{
					s_traceGeneral.TraceEvent(TraceEventType.Verbose, 0, $"HandleTileDisconnect: Handle disconnect for control {control}");
					handler.HandleTileDisconnect();
				}
			}
			FaderCalibrator?.HandleTileDisconnect();
			ConnectionChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Closes the connection, parks both workers, then clears serial and version state and asks
		/// for redetection. With a positive timeout it also waits up to that many milliseconds for
		/// both workers to report they are parked. It returns false only when that wait times out,
		/// so without a timeout it returns true. Exceptions are traced, and the cleanup after the
		/// try still runs.
		/// </summary>
		private bool Disconnect(string reason, int timeout = 0)
		{
			bool timedOut = false;
			s_traceGeneral.TraceEvent(TraceEventType.Error, 0,
				$"Disconnect: Asked to disconnect by \"{reason}\" for Tile ID 0x{TileId:x4} Serial {Serial}");
			try
			{
				lock (m_deviceLock)
				{
					// Closing an already closed tile only logs a warning; the rest still runs, so
					// the count and state are reset the same way.
					if (!IsConnected)
					{
						s_traceGeneral.TraceEvent(TraceEventType.Warning, 0,
							$"Disconnect: \"{reason}\" asked to close already closed Tile ID 0x{TileId:x4} Previous serial {PreviousSerial}");
					}
					// Closing the gate first makes each worker park on its next loop pass instead
					// of using the connection being closed.
					StopCommunicationThreads();
					Connection?.Close();
					Connection = null;
					DisconnectionCount++;
				}
				if (timeout > 0)
				{
					// Wakes a transmitter blocked on an empty queue, so it loops back, finds the
					// gate closed and sets its waiting event.
					m_queueNotEmptyEvent.Set();
					s_traceGeneral.TraceEvent(TraceEventType.Information,
						$"Disconnect for Tile ID 0x{TileId:x4} waiting for comms threads to stop");
					ManualResetEvent[] waits = new[]
					{
						m_transmitterIsWaitingEvent,
						m_receiverIsWaitingEvent
					};
					timedOut = !WaitHandle.WaitAll(waits, timeout);
					s_traceGeneral.TraceEvent(timedOut ? TraceEventType.Error : TraceEventType.Information,
						$"Disconnect for Tile ID 0x{TileId:x4} {(timedOut ? "timed out waiting for comms threads to stop" : "comms threads successfully stopped")}");
				}
			}
			catch (Exception e)
			{
				s_traceGeneral.TraceEvent(TraceEventType.Error, 0,
					$"Disconnect: Failed with {e} for Tile ID 0x{TileId:x4}");
			}
			// Runs outside the lock and even after an exception: controls are told first, then
			// Serial moves to PreviousSerial and the manager is updated.
			HandleTileDisconnect();
			// Only a real serial overwrites PreviousSerial, so a second disconnect keeps the last
			// known one.
			if (Serial != null)
			{
				PreviousSerial = Serial;
			}
			Serial = null;
			ClearVersions();
			DeviceManager.SendUpdateListToFunction();
			DeviceManager.SendTileInfoToFunction();
			PriroraDeviceDetector.PromptRedetection("Communication disconnect by " + reason);
			return !timedOut;
		}

		/// <summary>
		/// Forwards to the current connection under m_deviceLock; does nothing while disconnected.
		/// </summary>
		public void SetLogBytesPerInterval(int intervalSeconds)
		{
			lock (m_deviceLock)
			{
				PriroraDeviceProtocol node = Connection;

				if (node == null)
				{
					return;
				}

				node.SetLogBytesPerInterval(intervalSeconds);
			}
		}

		public void TestDisconnect()
		{
			Disconnect("Diagnostic");
		}

		/// <summary>
		/// "Invalid" when there is no connection object; otherwise whether the connection reports
		/// itself open.
		/// </summary>
		public string GetConnectionStateDiagString()
		{
			lock (m_deviceLock)
			{
				if (!IsConnected)
				{
					return "Invalid";
				}

				return Connection.ConnectionOpen ? "Open" : "Closed";
			}
		}

		/// <summary>
		/// Reads the error word from the tile and logs it with a fixed name for the listed codes.
		/// Any other code is first offered to HandleErrorCodeEvent, and is logged as unknown only
		/// when that returns false.
		/// </summary>
		private void HandleErrorMessage(RxMessage tileRxMessage)
		{
			ushort errorCode = tileRxMessage.GetUShort();

			string errorString;
			switch (errorCode)
			{
			case 404:
				errorString = "Invalid USB Command";
				break;
			case 405:
				errorString = "Invalid RGB LED Number";
				break;
			case 406:
				errorString = "Invalid Mono LED Number";
				break;
			case 407:
				errorString = "Invalid Display Number";
				break;
			case 408:
				errorString = "Invalid Fader Number";
				break;
			case 409:
				errorString = "Invalid Page Number";
				break;
			case 410:
				errorString = "Cannot Open Flash Device";
				break;
			case 411:
				errorString = "Cannot Get Flash Info";
				break;
			case 412:
				errorString = "Program Error";
				break;
			case 413:
				errorString = "Rx Packet Error";
				break;
			case 416:
				errorString = "Connection Error";
				break;
			case 418:
				errorString = "Invalid resistance saturation";
				break;
			default:
				// A true return means the derived tile dealt with the code, so nothing is logged
				// here.
				if (HandleErrorCodeEvent(tileRxMessage, errorCode))
				{
					return;
				}
				errorString = "unknown";
				break;
			}
			s_traceGeneral.TraceEvent(TraceEventType.Error, 0,
				$"Message from tile 0x{TileId:x4}: Error code {errorCode}, string '{errorString}'");
		}

		/// <summary>
		/// A first payload byte of 1 is a disconnect acknowledgement and wakes DisconnectAndReopen;
		/// any other value is only logged.
		/// </summary>
		private void HandleDisconnectMessage(RxMessage tileRxMessage)
		{
			if (tileRxMessage.GetByte() == 1)
			{
				s_traceGeneral.TraceEvent(TraceEventType.Verbose, "Disconnect Ack received from Tile 0x{0:x4}.", TileId);
				m_disconnectAckEvent.Set();
			}
			else
			{
				s_traceGeneral.TraceEvent(TraceEventType.Error, "Unsupported disconnect request received from Tile 0x{0:x4}.", TileId);
			}
		}

		/// <summary>
		/// Queues code 9 with payload byte 0 under a fixed key; the tile answers with code 9 and
		/// byte 1, handled by HandleDisconnectMessage. Because it goes through QueueForSend, the
		/// request is dropped while the worker gate is closed.
		/// </summary>
		private void DisconnectRequest()
		{
			TxMessage msg = TxMessage.Allocate(9);
			msg.AddByte(0x00);
			msg.End();
			QueueForSend("DisconnectRequest", msg);
		}

		/// <summary>
		/// Debug command: sends code 5 straight on the connection, bypassing the queue, so it works
		/// even while the workers are parked.
		/// </summary>
		private void SendCmdDebugInitMessage()
		{
			if (IsConnected)
			{
				TxMessage message = TxMessage.Allocate(5);
				message.End();
				if (!Connection.Send(message))
				{
					Console.WriteLine("SendCmdDebugInitMessage failed to send init tile message");
				}
			}
		}

		/// <summary>
		/// Debug command: sends code 99 with a zero word straight on the connection, bypassing the
		/// queue.
		/// </summary>
		private void SendCmdDebugAckMessage()
		{
			if (IsConnected)
			{
				TxMessage message = TxMessage.Allocate(99);
				message.AddUShort(0);
				message.End();
				if (!Connection.Send(message))
				{
					Console.WriteLine("SendCmdDebugAckMessage failed to send Ack message");
				}
			}
		}

		/// <summary>
		/// Disconnect already prompts redetection; this adds a second prompt with its own reason.
		/// </summary>
		private void HandleReconnectRequiredMessage()
		{
			s_traceGeneral.TraceEvent(TraceEventType.Error, 0, $"Reconnect required message received from tile 0x{TileId:x4}.");
			Disconnect("Reconnect Required");
			PriroraDeviceDetector.PromptRedetection("Reconnect required");
		}

		/// <summary>
		/// Opens the gate both workers wait on; call it after Connect so the workers find a
		/// connection.
		/// </summary>
		public void StartCommunicationThreads()
		{
			s_traceGeneral.TraceEvent(TraceEventType.Information, 0, $"Starting communication threads for tile ID 0x{TileId:x4} Serial {Serial}");
			m_enableThreadOperationEvent.Set();
		}
		/// <summary>
		/// Closes the gate: each worker parks at the top of its next loop pass, and QueueForSend
		/// starts dropping messages.
		/// </summary>
		public void StopCommunicationThreads()
		{
			s_traceGeneral.TraceEvent(TraceEventType.Information, 0, $"Stopping communication threads for tile ID 0x{TileId:x4} Serial {Serial}");
			m_enableThreadOperationEvent.Reset();
		}
		/// <summary>
		/// A zero timeout makes this a non-blocking test of the gate.
		/// </summary>
		public bool AreCommunicationThreadsRunning()
		{
			return m_enableThreadOperationEvent.WaitOne(0);
		}

		/// <summary>
		/// Derived tiles return true for codes to ignore while IsLocked; the base blocks no code.
		/// </summary>
		protected virtual bool BlockMessageWhenLocked(byte code)
		{
			return false;
		}

		/// <summary>
		/// Loops until shutdown begins. When there is no connection it checks again every 3 s;
		/// otherwise it receives one message, counts it, dispatches it unless the lock blocks it,
		/// and returns it to the pool. A failed receive disconnects the tile, and exceptions are
		/// traced so the loop keeps going.
		/// </summary>
		private void receiverWorker()
		{
			s_traceReceive.TraceEvent(TraceEventType.Information, 0, $"ReceiverThread 0x{TileId:X4}: Started");
			ThreadManager.Add();
			int emptyConnctionCount = 0;
			while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
			{
				try
				{
					// The waiting event is set only while the thread is parked, which is what
					// Disconnect and Show observe.
					if (!m_enableThreadOperationEvent.WaitOne(0))
					{
						m_receiverIsWaitingEvent.Set();
						m_enableThreadOperationEvent.WaitOne();
						m_receiverIsWaitingEvent.Reset();
					}

					if (!IsConnected)
					{
						// Warns on the first empty pass and every tenth after it, about once every
						// 30 s given the 3 s sleep.
						if (emptyConnctionCount % 10 == 0)
						{
							s_traceReceive.TraceEvent(TraceEventType.Warning, 0, $"ReceiverThread 0x{TileId:X4}: connection is null retrying after 3 seconds...");
						}
						Thread.Sleep(3000);
						emptyConnctionCount++;
						continue;
					}

					emptyConnctionCount = 0;
					s_traceReceive.TraceEvent(TraceEventType.Information, 0, $"ReceiverThread 0x{TileId:X4}: Calls receive...");
					RxMessage incomingMessage = Connection.Receive(0);
					s_traceReceive.TraceEvent(TraceEventType.Information, 0, $"ReceiverThread 0x{TileId:X4}: Gets a message [{incomingMessage}]");
					// A null message means the receive failed; Disconnect clears Connection, so
					// only the first failure while connected disconnects.
					if (incomingMessage == null)
					{
						s_traceReceive.TraceEvent(TraceEventType.Warning, 0, $"ReceiverThread 0x{TileId:X4}: Tile receive failed.");
						if (IsConnected)
						{
							Disconnect("Receiver");
						}
						continue;
					}

					long receiverStartTime = Stopwatch.GetTimestamp();

					// Counted even when the lock later blocks the message.
					m_messageReceived[incomingMessage.Code]++;

					bool isMessageBlockedWhenLocked = BlockMessageWhenLocked(incomingMessage.Code);

					if (s_traceReceive.Switch.ShouldTrace(TraceEventType.Information))
					{
						s_traceReceive.TraceEvent(TraceEventType.Information, 0, 
							$"ReceiverThread 0x{TileId:X4}: " + $" Received Message" +
							$" {incomingMessage.Code}, is blocked {isMessageBlockedWhenLocked}, is locked {IsLocked}");
					}

					// A message is dropped only when the tile is locked and the derived class
					// blocks its code. Everything else goes first to HandleTileSpecificMessage,
					// and falls through to the common codes below when that returns false.
					if (!(IsLocked && isMessageBlockedWhenLocked))
					{	
						if (!HandleTileSpecificMessage(incomingMessage))
						{
							switch (incomingMessage.Code)
							{
								// Codes 13 and 14 are the program error and program done replies
								// that HandleProgramMessage logs.
								case 13:
								case 14:
									HandleProgramMessage(incomingMessage);
									break;
								case 4:
									HandleErrorMessage(incomingMessage);
									break;
								case 6:
									HandleReconnectRequiredMessage();
									break;
								case 9:
									HandleDisconnectMessage(incomingMessage);
									break;
								default:
									s_traceReceive.TraceEvent(TraceEventType.Error, 0, $"ReceiverThread 0x{TileId:X4}: Unhandled message: {incomingMessage.Code}");
									break;
							}
						}
						else
						{
							if (s_traceReceive.Switch.ShouldTrace(TraceEventType.Verbose))
							{
								s_traceReceive.TraceEvent(TraceEventType.Verbose, 0, $"ReceiverThread 0x{TileId:X4}: Message was handled by child class");
							}
						}
					}

					long receiverStopTime = Stopwatch.GetTimestamp();

					RxMessage.Return(incomingMessage);

					bool isVerboseTracingEnabled = s_traceReceive.Switch.ShouldTrace(TraceEventType.Verbose);

					// Timing is checked only when verbose tracing or development mode is on;
					// handling that took over 40 ms is reported on the status bar.
					if (isVerboseTracingEnabled || ProcessUtil.IsInDevelopmentMode)
					{
						float readMessageDuration = StopwatchHelperFunctions.TimestampTicksToMilliseconds(receiverStopTime - receiverStartTime);

						// If message has been processed too long, we issue status bar warning
						const float m_receiverAlertThresholdMillis = 40.0f;
						if (readMessageDuration > m_receiverAlertThresholdMillis)
						{
							if (isVerboseTracingEnabled)
							{
								s_traceReceive.TraceEvent(TraceEventType.Verbose, 0,
									$"ReceiverThread 0x{TileId:X4}: " +
									$"Took {readMessageDuration} to receive {incomingMessage.Code}");
							}

							StatusBar.SendMessage(new DebugErrorMsgEventArgs($"USB RX took {readMessageDuration} to process {incomingMessage.Code}", NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short) );
						}
					}
				}
				catch (Exception e)
				{
					s_traceReceive.TraceEvent(TraceEventType.Error, 0, $"ReceiverThread 0x{TileId:X4}: Unhandled exception: {e}");
				}
			}
			s_traceReceive.TraceEvent(TraceEventType.Information, 0, $"ReceiverThread 0x{TileId:X4}: Ended");
		}

		/// <summary>
		/// Adds a message for the transmitter under a key and coalesces repeats. If the key is
		/// already pending, the old message goes back to the pool and is replaced, and the key
		/// keeps its place in the queue it first joined, even if this call names the other
		/// priority. When the worker gate is closed the message is returned to the pool and
		/// dropped. Either way the caller must not use tileTxMessage after the call.
		/// </summary>
		public void QueueForSend(string msgKey, TxMessage tileTxMessage, bool isLowPriority = false)
		{
			if (!AreCommunicationThreadsRunning())
			{
				s_traceTransmit.TraceEvent(TraceEventType.Verbose, "Call to QueueForSend but comms threads aren't running. Ignoring send request.");

				TxMessage.Return(tileTxMessage);
				return;
			}

			long t0 = Stopwatch.GetTimestamp();

			// Stays 0 when the key was already pending, so the trace then shows a queue count of
			// 0.
			int queueSize = 0;
			lock (m_queueLockObj)
			{
				// this prevents the same message from being queued multiple times
				// the queued message will contain the latest data
				if (m_keyToAssocMessages.ContainsKey(msgKey))
				{
					// Message replace in dictionary. The "old" message needs to be returned to the MessagePoll
					TxMessage.Return(m_keyToAssocMessages[msgKey]);
				}
				else
				{
					// new message - add message key to queue
					if (isLowPriority)
					{
						m_sendMessageLowPriorityQueue.Enqueue(msgKey);
						queueSize = m_sendMessageLowPriorityQueue.Count;
					}
					else
					{
						m_sendMessageQueue.Enqueue(msgKey);
						queueSize = m_sendMessageQueue.Count;
					}
				}
				// update the dictionary with the latest message
				m_keyToAssocMessages[msgKey] = tileTxMessage;
			}

			float transmitterQueueDuration = StopwatchHelperFunctions.TimestampTicksToMilliseconds(Stopwatch.GetTimestamp() - t0);

			s_traceGeneral.TraceEvent(TraceEventType.Verbose, 0, $"Tile {TileId} queued message to transmit {msgKey}");
			string queueName = isLowPriority ? "Low" : "Normal";

			s_traceTransmit.TraceEvent(TraceEventType.Verbose, 0,
				$"Tile {TileId} queued message to transmit {msgKey} took {transmitterQueueDuration}ms. {queueName} queue count is {queueSize}");

			// One Set wakes the transmitter once, and it then drains everything it counts at that
			// moment.
			m_queueNotEmptyEvent.Set();
		}

		/// <summary>
		/// Sends one message on the live connection. A false return from Send disconnects the tile,
		/// while an exception is only traced. The caller keeps the message and returns it to the
		/// pool.
		/// </summary>
		protected void SendTileTxMessageToTile(TxMessage tileTxMessage)
		{
			if (!IsConnected)
			{
				s_traceTransmit.TraceEvent(TraceEventType.Verbose, 0, $"Tile 0x{TileId:x4} : TransmitterThread: Connection invalid. Not sending message");
				return;
			}

			// Messages whose second buffer byte is 27 are left out of verbose tracing.
			if (s_traceTransmit.Switch.ShouldTrace(TraceEventType.Verbose) && tileTxMessage.Buffer[1] != 27)
			{
				s_traceTransmit.TraceEvent(TraceEventType.Verbose, 0, $"Tile 0x{TileId:x4} : TransmitterThread: Sending Message: {tileTxMessage.Buffer[1]}");
			}

			try
			{
				if (!Connection.Send(tileTxMessage))
				{
					s_traceGeneral.TraceEvent(TraceEventType.Warning, 0, $"Tile 0x{TileId:x4} : TransmitterThread: Failed to send message : {tileTxMessage}");
					Disconnect("Transmitter");
				}
			}
			catch (Exception e)
			{
				s_traceGeneral.TraceEvent(TraceEventType.Error, 0, $"Tile 0x{TileId:x4} : TransmitterThread: Unhandled exception: {e}");
			}
		}

		/// <summary>
		/// Warns when a timed step took longer than ms milliseconds.
		/// </summary>
		private void printLockDuration(long durationMs, string actionName, int ms = 40)
		{
			if (durationMs > ms)
			{
				s_traceTransmit.TraceEvent(TraceEventType.Warning, 0, $"Tile 0x{TileId:x4} Lock {actionName} took {durationMs} elapsedMilliseconds");
			}
		}

		/// <summary>
		/// Each pass snapshots both queue counts under the lock, sends that many normal messages,
		/// then at most one low-priority message. For example, with 3 normal and 2 low queued, one
		/// pass sends the 3 and 1 low, and the next pass sends the other low. When both queues are
		/// empty it blocks on m_queueNotEmptyEvent. Only this thread dequeues, so every counted key
		/// is still there when it is taken.
		/// </summary>
		private void transmitterWorker()
		{
			s_traceTransmit.TraceEvent(TraceEventType.Information, 0, $"Transmitter Thread 0x{TileId:X4}: Started");
			Stopwatch sw = new Stopwatch();
			ThreadManager.Add();
			while (!LifetimeManagement.ApplicationIsShuttingDown)
			{
				if (!m_enableThreadOperationEvent.WaitOne(0))
				{
					m_transmitterIsWaitingEvent.Set();
					m_enableThreadOperationEvent.WaitOne();
					m_transmitterIsWaitingEvent.Reset();
				}

				sw.Restart();

				int sendQueueSize;
				int sendLowPriorityQueueSize;
				lock (m_queueLockObj)
				{
					sendQueueSize = m_sendMessageQueue.Count;
					sendLowPriorityQueueSize = m_sendMessageLowPriorityQueue.Count;
				}

				sw.Stop();

				printLockDuration(sw.ElapsedMilliseconds, "Initial lock delay", 1000);

				// Messages queued after the snapshot wait for the next pass; their Set has already
				// signalled the event, so that wait returns at once.
				if (sendQueueSize + sendLowPriorityQueueSize == 0)
				{
					m_queueNotEmptyEvent.WaitOne();
				}
				else
				{
					for (int i = 0; i < sendQueueSize; i++)
					{
						TxMessage tileTxMessage;
						sw.Restart();

						lock (m_queueLockObj)
						{
							// Taking the key and removing its entry together lets a later
							// QueueForSend with the same key start a fresh queue entry.
							string msgKey = m_sendMessageQueue.Dequeue();
							tileTxMessage = m_keyToAssocMessages[msgKey];
							m_keyToAssocMessages.Remove(msgKey); // remove this message key since the message below will be handled
						}

						sw.Stop();
						printLockDuration(sw.ElapsedMilliseconds, "Normal priority message lock", 1000);

						sw.Restart();

						// The buffer stays pinned only for the duration of the send.
						GCHandle gch = GCHandle.Alloc(tileTxMessage.Buffer, GCHandleType.Pinned);

						SendTileTxMessageToTile(tileTxMessage);

						gch.Free();

						sw.Stop();

						printLockDuration(sw.ElapsedMilliseconds, "Normal priority message send", 5000);

						// Returned to the pool whether or not the send worked.
						TxMessage.Return(tileTxMessage);
					}
					if (sendLowPriorityQueueSize > 0)
					{
						TxMessage tileTxMessage;

						sw.Restart();

						lock (m_queueLockObj)
						{
							string msgKey = m_sendMessageLowPriorityQueue.Dequeue();
							tileTxMessage = m_keyToAssocMessages[msgKey];
							m_keyToAssocMessages.Remove(msgKey); // remove this message key since the message below will be handled
						}

						sw.Stop();

						printLockDuration(sw.ElapsedMilliseconds, "Low priority message lock", 1000);

						sw.Restart();

						GCHandle gch = GCHandle.Alloc(tileTxMessage.Buffer, GCHandleType.Pinned);

						SendTileTxMessageToTile(tileTxMessage);

						gch.Free();

						sw.Stop();

						printLockDuration(sw.ElapsedMilliseconds, "Low priority message send", 5000);

						TxMessage.Return(tileTxMessage);
					}
				}
			}
			s_traceTransmit.TraceEvent(TraceEventType.Information, 0, $"Transmitter Thread 0x{TileId:X4}: Finished");
		}

		/// <summary>
		/// Fixed key: repeated calls before the transmitter runs leave only the last intensity to
		/// send.
		/// </summary>
		protected void SetBitmapDisplayGlobalIntensity(ushort intensity)
		{
			TxMessage tileTxMessage =
				TxMessage.Allocate(38);
			tileTxMessage.AddUShort(intensity);
			tileTxMessage.End();
			QueueForSend("TileBitmapIntensity", tileTxMessage);
		}

		/// <summary>
		/// Fixed key: only the threshold value current at the last call is sent if several calls
		/// are pending.
		/// </summary>
		public void SetFaderMoveThreshold()
		{
			TxMessage tileTxMessage =
				TxMessage.Allocate(31);
			tileTxMessage.AddUShort((ushort) FaderController.FaderMoveThreshold);
			tileTxMessage.End();
			QueueForSend("TileFaderMoveThreshold", tileTxMessage);
		}

		/// <summary>
		/// All flash codes share one key, so a later code replaces an earlier one not yet sent.
		/// </summary>
		public void SendFlash(byte code)
		{
			TxMessage tileTxMessage = TxMessage.Allocate(27);
			tileTxMessage.AddByte(code);
			tileTxMessage.End();
			QueueForSend("TileFlash", tileTxMessage);
		}

		public int TileId => m_tileId;

		/// <summary>
		/// Read by the receiver thread to decide whether to drop blocked codes; EnableTileLock sets
		/// it.
		/// </summary>
		protected bool IsLocked { get; set; }

		protected PriroraDeviceManager DeviceManager => m_deviceManager;

		public bool ConfigurationMode
		{
			get { return m_configurationMode; }
			private set { m_configurationMode = value; }
		}

		/// <summary>
		/// Public entry to the derived PerformTileSpecificInit hook.
		/// </summary>
		public void CallTileSpecificInit()
		{
			PerformTileSpecificInit();
		}

		public void AnnounceInitComplete()
		{
			InitComplete?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void PerformTileSpecificInit()
		{
		}

		/// <summary>
		/// Prints tile state for the debug Show command, then the connection's own details when one
		/// is open.
		/// </summary>
		public virtual void Show(string preamble)
		{
			Console.WriteLine($"{preamble}  Tile ID: 0x{TileId:X} (decimal {TileId}) {(Serial != null ? "Serial " + Serial : "PreviousSerial " + PreviousSerial)}");
			Console.WriteLine($"{preamble}  Red Scaling Factor: {m_redScalingFactor} Green Scaling Factor: {m_greenScalingFactor} Blue Scaling Factor: {m_blueScalingFactor}");
			Console.WriteLine($"{preamble}  Is Locked: {IsLocked}");
			Console.WriteLine($"{preamble}  Hardware Version: {m_cachedHardwareVersion}");
			Console.WriteLine($"{preamble}  Number of controls: {m_controlsList.Count}");
			Console.WriteLine($"{preamble}  Send queue depth: {m_sendMessageQueue.Count}");
			Console.WriteLine($"{preamble}  Lower priority queue depth: {m_sendMessageLowPriorityQueue.Count}");
			Console.WriteLine($"{preamble}  Send dictionary size: {m_keyToAssocMessages.Count}");
			Console.WriteLine(preamble + "  Current Software Version: " + CurrentSwVersion + " Required Software Version: " + RequiredSwVersion );
			
			Console.WriteLine(preamble + "  Installed software versions:" );
			foreach (KeyValuePair<byte, uint> kvp in m_currentSwVersion.OrderBy( f => f.Key) )
			{
				Console.WriteLine($"{preamble}   Module {kvp.Key} version is {kvp.Value}");
			}

			Console.WriteLine(preamble + "  Required software version:");
			foreach (KeyValuePair<byte, uint> kvp in m_requiredSwVersion.OrderBy(f => f.Key))
			{
				Console.WriteLine($"{preamble}   Module {kvp.Key} version is {kvp.Value}");
			}
			Console.WriteLine($"{preamble}  UpToDate: {IsUpToDate()}");

			// A set waiting event means the thread is parked on the gate, shown as Stopped.
			string transmitterState = m_transmitterIsWaitingEvent.WaitOne(0) ? "Stopped" : "Running";
			string receiverState = m_receiverIsWaitingEvent.WaitOne(0) ? "Stopped" : "Running";

			Console.WriteLine(preamble + "  Transmitter Thread is " + transmitterState);
			Console.WriteLine(preamble + "  Receiver Thread is " + receiverState);
			Console.WriteLine($"{preamble}  Disconnection Count : {DisconnectionCount}");

			Console.WriteLine($"{preamble}  Messages per code:");
			// Lists only the codes received at least once.
			for (int i = 0; i < m_messageReceived.Length; i++)
			{
				if (m_messageReceived[i] != 0)
				{
					Console.WriteLine($"{preamble}   Code {i} received {m_messageReceived[i]} time(s)");
				}
			}

			// The connection part is printed under m_deviceLock, so Disconnect cannot clear
			// Connection part way through.
			lock (m_deviceLock)
			{
				if (Connection != null)
				{
					if (Connection.ConnectionOpen)
					{
						Console.WriteLine(preamble + "  Connection:");
						Connection.Show(preamble + "    ");
					}
					else
					{
						Console.WriteLine(preamble + "  Connection was valid but not open. Previous serial was " + PreviousSerial);
					}
				}
				else
				{
					Console.WriteLine(preamble + "  Connection was invalid. Previous serial was " + PreviousSerial);
				}
			}
		}

		/// <summary>
		/// Command handler: parses the Interval argument and passes it on; the command help says 0
		/// turns the logging off.
		/// </summary>
		private void SetLogBytesPerInterval(UserArgumentValues argumentValues)
		{
			int intervalSeconds;

			if (!argumentValues.GetInt32ValueForArgument("Interval", out intervalSeconds))
			{
				Console.WriteLine("Missing or unable to convert parameter into an integer.");
				return;
			}

			Console.WriteLine($"Interval to log the number of bytes sent/received set to every {intervalSeconds} seconds");
			this.SetLogBytesPerInterval(intervalSeconds);
		}

		/// <summary>
		/// Stores the mode, then calls the ConfigurationModeUpdated hook with it.
		/// </summary>
		public void SetConfigurationMode(bool configurationMode)
		{
			ConfigurationMode = configurationMode;
			ConfigurationModeUpdated(ConfigurationMode);
		}
		protected virtual void ConfigurationModeUpdated(bool configurationMode)
		{
		}

		/// <summary>
		/// Limits a value to 0..1, e.g. 1.4 gives 1 and -0.2 gives 0; NaN passes through because
		/// both comparisons are false.
		/// </summary>
		private static double ClampValue(double val)
		{
			if (val > 1)
			{
				return 1;
			}

			if (val < 0)
			{
				return 0;
			}

			return val;
		}

		/// <summary>
		/// A negative manager percentage is treated as no value yet, so nothing is sent; otherwise
		/// the current percentage goes to SetSurfaceIntensityPercentages.
		/// </summary>
		private void SendSurfaceIntensityPercentage()
		{
			double factor = PriroraDeviceManager.Instance.SurfaceIntensityPercentage;
			if (factor < 0)
			{
				return;
			}
			SetSurfaceIntensityPercentages(factor);
		}

		/// <summary>
		/// Each colour setter clamps the value and then resends the surface intensity at once.
		/// </summary>
		public double RedScalingFactor
		{
			get
			{
				return m_redScalingFactor;
			}
			set
			{
				m_redScalingFactor = ClampValue(value);
				SendSurfaceIntensityPercentage();
			}
		}

		public double GreenScalingFactor
		{
			get { return m_greenScalingFactor; }
			set
			{
				m_greenScalingFactor = ClampValue(value);
				SendSurfaceIntensityPercentage();
			}
		}

		public double BlueScalingFactor
		{
			get
			{
				return m_blueScalingFactor;
			}
			set
			{
				m_blueScalingFactor = ClampValue(value);
				SendSurfaceIntensityPercentage();
			}
		}

		public abstract void Resend();

		public abstract void SetSurfaceIntensityPercentages(double surfaceIntensityPercentage);

		/// <summary>
		/// Passes test mode to every RGB LED, mono LED and analogue meter; mono LED words and
		/// faders are left alone.
		/// </summary>
		public virtual void EnableTestMode(bool enable)
		{
			s_traceGeneral.TraceEvent(TraceEventType.Verbose, 0, $"EnableTestMode set to {enable}");
			foreach (RgbLed led in m_rgbLeds)
			{
				led.SetTestMode(enable);
			}
			foreach (MonoLed monoLed in m_monoLeds)
			{
				monoLed.SetTestMode(enable);
			}
			foreach (AnalogueMeter meter in m_analogueMeters)
			{
				meter.SetTestMode(enable);
			}
		}

		/// <summary>
		/// Sets IsLocked before updating the LEDs, so the receiver starts dropping blocked codes
		/// straight away. On unlock, each fader controller reapplies its position.
		/// </summary>
		public virtual void EnableTileLock(bool enable)
		{
			s_traceGeneral.TraceEvent(TraceEventType.Verbose, 0, $"EnableTileLock set to {enable}");
			IsLocked = enable;

			foreach (RgbLed led in m_rgbLeds)
			{
				led.SetLockMode(enable);
			}
			foreach (MonoLed monoLed in m_monoLeds)
			{
				monoLed.SetLockMode(enable);
			}

			if (IsLocked == false)
			{
				foreach (FaderController faderControl in m_faderControllers)
				{
					faderControl.ReapplyFaderPosition();
				}
			}
		}

		/// <summary>
		/// Template for tile info: derived classes override CreateTileValueEventArgs to return a
		/// subtype and FillTileValueEventArgs to add fields, calling the base fill for the common
		/// ones.
		/// </summary>
		public TileValueEventArgs GetValueEventArgs()
		{
			TileValueEventArgs tvea = CreateTileValueEventArgs();
			FillTileValueEventArgs(tvea);
			return tvea;
		}
		protected virtual TileValueEventArgs CreateTileValueEventArgs()
		{
			return new TileValueEventArgs();
		}
		protected virtual void FillTileValueEventArgs(TileValueEventArgs tvea)
		{
			tvea.TileId = TileId;
			tvea.IsConnected = IsConnected;
			tvea.ControlList = new List<ControlId>();
			// While a firmware update runs, Serial holds the value set by
			// NotifyFirmwareUpdateUnderway.
			tvea.TileSerial = Serial;
			tvea.IsDoingFirmwareUpdate = IsDoingFirmwareUpdate;
			// ControlList is rebuilt on each call, in the order the controls were added.
			List<ControlId> controlIds = ListOfAssignerControlIds();
			foreach (ControlId controlId in controlIds)
			{
				tvea.ControlList.Add(controlId);
			}
		}

		/// <summary>
		/// No duplicate check: a control added twice gets the disconnect notice twice.
		/// </summary>
		public void AddControl(AssignerControl control)
		{
			m_controlsList.Add(control);
		}

		public void AddPressModesAssignerControlCreator(PressModesAssignerControlCreator pressModesAssignerControlCreator)
		{
			m_pressModesAssignerControlCreators.Add(pressModesAssignerControlCreator);
		}


		protected List<ControlId> ListOfAssignerControlIds()
		{
			List<ControlId> currentControls = new List<ControlId>();
			foreach (AssignerControl item in m_controlsList)
			{
				currentControls.Add(item.Id);
			}
			return currentControls;
		}

		public void ShowControls()
		{
			Console.WriteLine("");
			Console.WriteLine($"Tile Id 0x{TileId:x4}");
			foreach (AssignerControl control in m_controlsList)
			{
				Console.WriteLine($"  {control}");
			}
			Console.WriteLine();
		}

		public override string ToString()
		{
			return "PriroraDevice " + Serial;
		}

		protected virtual void Dispose(bool canDisposeManagedResources)
		{
			if (canDisposeManagedResources)
			{
				m_queueNotEmptyEvent.Dispose();
				m_md5.Dispose();
				m_enableThreadOperationEvent.Dispose();
				m_receiverIsWaitingEvent.Dispose();
				m_transmitterIsWaitingEvent.Dispose();
				m_disconnectAckEvent.Dispose();
				(this.FaderCalibrator as IDisposable)?.Dispose();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}


		/// <summary>
		/// True only for indexes the derived tile lists in FirmwareModuleIndexes.
		/// </summary>
		protected bool IsValidModuleIndex(byte moduleIndex)
		{
			return this.FirmwareModuleIndexes.Contains(moduleIndex);
		}

		private bool IsDoingFirmwareUpdate { get; set; }

		/// <summary>
		/// Serial carries progressMessage while an update runs and is set to null when it ends; the
		/// manager is told each time so the tile info shows the change.
		/// </summary>
		private void NotifyFirmwareUpdateUnderway( bool underway, string progressMessage )
		{
			this.IsDoingFirmwareUpdate = underway;
			this.Serial = progressMessage;

			this.DeviceManager.SendTileInfoToFunction();
		}

		/// <summary>
		/// Builds a map from module index to firmware payload for every listed module. It throws if
		/// a file name or file is missing, so UpdateFirmware fails before touching the tile. Each
		/// file passes through GetFirmwareDataFromFirmwareFile, and that result is what gets sent
		/// and hashed.
		/// </summary>
		private Dictionary<byte, byte[]> ReadSlaveTilesFromTileFirmwareFile()
		{
			Dictionary<byte, byte[]> slaveTileFirmwareContents = new Dictionary<byte, byte[]>();
			foreach (byte moduleIndex in this.FirmwareModuleIndexes)
			{
				string tileFirmwareFilename;
				if (!TryGetTileFirmwareFilename(moduleIndex, out tileFirmwareFilename))
				{
					throw new InvalidOperationException($"Could not get tile firmware file name for module {moduleIndex}.");
				}

				byte[] firmwareContents = ReadFile(tileFirmwareFilename);
				if (firmwareContents == null)
				{
					throw new InvalidOperationException("Could not read tile firmware file '" + tileFirmwareFilename + "'.");
				}

				firmwareContents = this.GetFirmwareDataFromFirmwareFile(firmwareContents);

				slaveTileFirmwareContents.Add(moduleIndex, firmwareContents);
			}
			return slaveTileFirmwareContents;
		}

		/// <summary>
		/// Reads all firmware first, then disconnects the tile and opens a private connection to
		/// the same serial. Each module is then prepared, sent its data, saved with length and MD5,
		/// checked for a result and restarted. Each module takes an equal share of the 0..100
		/// progress. A failed step marks the update failed, but later modules still run. The
		/// finally block closes the private connection, clears the update state and prompts
		/// redetection.
		/// </summary>
		internal bool UpdateFirmware(Action<FirmwareUpdateProgress> progressCallback)
		{
			PriroraDeviceProtocol deviceConnection = null;
			// Becomes true once any module step fails; passed as isInError in the progress
			// reports.
			bool deviceFwUpdateResult = false;
			try 
			{
				// Read the firmware files for all modules
				var slaveTileFirmwareContents = ReadSlaveTilesFromTileFirmwareFile();

				// Report that the update is starting
				progressCallback( new FirmwareUpdateProgress( "Updating tile firmware", 0, isInProgress: true, isInError: deviceFwUpdateResult) );

				// Throws into the outer catch if the tile is not connected.
				string deviceSerial = Connection.DeviceCommunication.Identifier;
				deviceConnection = DisconnectAndReopen(deviceSerial);

				this.NotifyFirmwareUpdateUnderway( underway: true, progressMessage: deviceSerial );

				int moduleCounter = 0;
				int moduleCount = slaveTileFirmwareContents.Count;
				// With 4 modules each gets 25 points; the third module starts at 50, and its 0.5
				// step reports 62.
				float moduleProgressFraction = 100.0f / moduleCount;

				// For each firmware module, update with its image
				foreach (KeyValuePair<byte, byte[]> firmwarePair in slaveTileFirmwareContents)
				{
					bool moduleFwUpdateResult = false;
					byte moduleIndex = firmwarePair.Key;
					byte[] firmwareData = firmwarePair.Value;
					float percentageOffset = moduleCounter * moduleProgressFraction;

					s_firmwareTrace.TraceEvent(TraceEventType.Verbose, 0, "Updating tile with device ID " + deviceSerial);

					int percentageComplete = GetProgressPercentage(0.25f, percentageOffset, moduleProgressFraction);
					progressCallback( new FirmwareUpdateProgress($"Sending tile firmware for module {moduleIndex}", percentageComplete, isInProgress: true, isInError: deviceFwUpdateResult) );

					// Save, wait and restart sit in the finally, so they run even when prepare or
					// transmit failed.
					try
					{
						if (!PrepareTileForFirmwareUpdate(deviceConnection, moduleIndex))
						{
							throw new InvalidOperationException("TransmitFirmwareStartToTile failed when firmware download command to tile with device ID " + deviceSerial);
						}
						this.TransmitFirmwareDataToDevice(deviceConnection, firmwareData);
						s_firmwareTrace.TraceEvent(TraceEventType.Verbose, 0, "TransmitFirmwareDataToDevice finished sending firmware");
					}
					catch (Exception ex)
					{
						deviceFwUpdateResult = moduleFwUpdateResult = true;
						s_firmwareTrace.TraceEvent(TraceEventType.Error, 0, $"Failed to update tile firmware for module {moduleIndex} for device ID {deviceSerial}. Exception: {ex}");
					}
					finally
					{
						percentageComplete = GetProgressPercentage(0.5f, percentageOffset, moduleProgressFraction);
						progressCallback( new FirmwareUpdateProgress($"Processing tile firmware for module {moduleIndex}", percentageComplete, isInProgress: true, isInError: deviceFwUpdateResult) );

						s_firmwareTrace.TraceEvent(TraceEventType.Information, 0, $"Transmitting firmware checksum for {deviceSerial}, module {moduleIndex}");
						if (!SendSaveFirmwareCommandToDevice(deviceConnection, firmwareData))
						{
							deviceFwUpdateResult = moduleFwUpdateResult = true;
						}
						s_firmwareTrace.TraceEvent(TraceEventType.Information, 0, $"Waiting for update response for device {deviceSerial}, module {moduleIndex}");
						if (!WaitForFirmwareUpdateResponse(deviceConnection))
						{
							deviceFwUpdateResult = moduleFwUpdateResult = true;
						}
						percentageComplete = GetProgressPercentage(0.75f, percentageOffset, moduleProgressFraction);
						progressCallback(new FirmwareUpdateProgress($"Restarting tile module {moduleIndex}", percentageComplete, isInProgress: true, isInError: deviceFwUpdateResult) );

						s_firmwareTrace.TraceEvent(TraceEventType.Information, 0, $"Restarting tile firmware {deviceSerial}, module {moduleIndex}");
						if (!RequestFirmwareRestart(deviceConnection))
						{
							deviceFwUpdateResult = moduleFwUpdateResult = true;
						}

						// Tile will take some time to reboot after main module fw update.
						if (this.ModuleIndexIsMainModule(moduleIndex))
						{
							Thread.Sleep(10000);
						}
					}
					if (moduleFwUpdateResult)
					{
						s_firmwareTrace.TraceEvent(TraceEventType.Error, 0, $"Failed to update tile firmware for module {moduleIndex} for device ID {deviceSerial}");
						deviceFwUpdateResult = true;
					}
					else
					{
						percentageComplete = GetProgressPercentage(1.0f, percentageOffset, moduleProgressFraction);
						progressCallback( new FirmwareUpdateProgress($"Tile firmware for module {moduleIndex} complete.", percentageComplete, isInProgress: true, isInError: deviceFwUpdateResult) );
					}

					moduleCounter++;
				}
				// Throwing here routes an overall failure through the same catch as exceptions, so
				// the final report is in error.
				if (deviceFwUpdateResult)
				{
					throw new InvalidOperationException("Device " + deviceSerial + " failed to update one or more modules.");
				}

				// Completion
				int completePercentage = 100;
				progressCallback( new FirmwareUpdateProgress($"Tile firmware update complete", completePercentage, isInProgress: false, isInError: false) );

				return true;
			}
			catch (Exception ex)
			{
				// Not-in-progress, error state
				int progressPercentage = 0;
				progressCallback( new FirmwareUpdateProgress("Tile firmware update error", progressPercentage, isInProgress: false, isInError: true) );
				s_firmwareTrace.TraceEvent(TraceEventType.Error, 0, $"UpdateFirmware failed with {ex}");
				return false;
			}
			finally
			{
				// Only the private connection from DisconnectAndReopen is closed here; this method
				// does not restore Connection.
				deviceConnection?.Close();
				deviceConnection?.Dispose();

				// Remove progress indication and continue with normal device operation
				this.NotifyFirmwareUpdateUnderway( underway: false, progressMessage: null );

				PriroraDeviceDetector.PromptRedetection("Firmware update attempt complete");
			}
		}

		/// <summary>
		/// Asks the tile to disconnect and waits up to 2 s for its acknowledgement, then
		/// disconnects locally, waiting up to 10 s for both workers to park. Without an
		/// acknowledgement it allows the tile another 7 s to go away. It then tries up to 6 times,
		/// 1 s apart, to detect the same serial and open a new connection. It throws if none opens
		/// or if the opened device reports a different serial.
		/// </summary>
		private PriroraDeviceProtocol DisconnectAndReopen(string serialNumber)
		{
			// Reset before sending, so an acknowledgement left over from an earlier request is not
			// counted.
			m_disconnectAckEvent.Reset();
			// Goes through the queue, so the workers must still be running when this is called.
			DisconnectRequest();

			bool disconnectAck = m_disconnectAckEvent.WaitOne(2000);

			s_firmwareTrace.TraceEvent(TraceEventType.Information, "Disconnect request to tile with serial {0} {1} by device", serialNumber, disconnectAck ? "accepted" : "ignored");

			// A false result means the workers did not park in time, and the update is abandoned.
			if (!Disconnect( "Update", 10000 ))
			{
				throw new InvalidOperationException("DisconnectAndReopen failed to Disconnect from tile with serial " + serialNumber);
			}

			if (!disconnectAck)
			{
				s_firmwareTrace.TraceEvent(TraceEventType.Information, "Waiting for tile with serial {0} to disconnect", serialNumber);
				Thread.Sleep(7000);
			}

			PriroraDeviceProtocol deviceConnection = null;
			bool deviceConnectionOpenedOK = false;

			const int maxReconnectAttempts = 6;

			for (int attemptNumber = 1; attemptNumber <= maxReconnectAttempts; ++attemptNumber)
			{
				PriroraDeviceCommunication deviceCommunication = PriroraDeviceDetector.DetectSpecificDevice(serialNumber);
				if (deviceCommunication == null)
				{
					s_firmwareTrace.TraceEvent(TraceEventType.Information, "Reopen device attempt {0} failed to rediscover to tile with serial {1}", attemptNumber, serialNumber);
				}
				else
				{
					deviceConnection = new PriroraDeviceProtocol(deviceCommunication);
					if (!deviceConnection.Open())
					{
						s_firmwareTrace.TraceEvent(TraceEventType.Information, "Reopen device attempt {0} failed to open connection to tile with serial {1}", attemptNumber, serialNumber);
					}
					else
					{
						deviceConnectionOpenedOK = true;
						break;
					}
				}

				// Delay for a second before trying to detect and open again
				Thread.Sleep(1000);
			}

			if (!deviceConnectionOpenedOK)
			{
				throw new InvalidOperationException("DisconnectAndReopen failed to rediscover and open connection to tile with serial " + serialNumber);
			}

			if (serialNumber != deviceConnection.DeviceCommunication.Identifier)
			{
				throw new InvalidOperationException("DisconnectAndReopen opened connection to incorrect tile with serial " + deviceConnection.DeviceCommunication.Identifier + ". Expected " + serialNumber + ".");
			}

			return deviceConnection;
		}

		/// <summary>
		/// Sends the save command built from the whole image and returns false on a send failure or
		/// exception. The message always goes back to the pool, and a 1 s pause follows whatever
		/// the outcome.
		/// </summary>
		private bool SendSaveFirmwareCommandToDevice(PriroraDeviceProtocol deviceConnection, byte[] buffer)
		{
			string deviceSerial = deviceConnection.DeviceCommunication.Identifier;

			TxMessage saveDownloadRequest = null;
			try
			{
				saveDownloadRequest = GetFirmwareSaveDownloadMessage(buffer);

				if (!deviceConnection.Send(saveDownloadRequest))
				{
					s_firmwareTrace.TraceEvent(TraceEventType.Error, 0, "Unable to send save firmware command to tile with device ID " + deviceSerial + ".");
					return false;
				}
			}
			catch (Exception ex)
			{
				s_firmwareTrace.TraceEvent(TraceEventType.Error, 0, $"FinaliseFirmwareUpdate threw exception trying to send firmware checksum for {deviceSerial}. Exception {ex}");
				return false;
			}
			finally
			{
				if (saveDownloadRequest != null)
				{
					TxMessage.Return(saveDownloadRequest);
				}
				Thread.Sleep(1000);
			}
			return true;
		}

		/// <summary>
		/// Waits up to 60 s for a code 14, 13 or 4 reply and succeeds only on 14; 13 and 4 are
		/// logged as failures. Timeouts just loop, and other receive errors sleep 1 s and end the
		/// wait after 5. Any other message is logged, returned to the pool and ignored.
		/// </summary>
		private bool WaitForFirmwareUpdateResponse(PriroraDeviceProtocol deviceConnection)
		{
			string deviceSerial = deviceConnection.DeviceCommunication.Identifier;

			bool result = false;

			// Wait for response
			try
			{
				HashSet<byte> validCodes = new HashSet<byte>()
				{
					14,
					13,
					4
				};

				int startTimestamp = Environment.TickCount;
				int badCounter = 0;

				RxMessage responseMessage = null;
				s_firmwareTrace.TraceEvent(TraceEventType.Information, 0, "Device " + deviceSerial + " waiting for firmware result.");
				do
				{
					PriroraDeviceProtocol.ReceiveStatus receiveStatus = deviceConnection.Receive(1000, out responseMessage);

					// Throw away WaitForCriteria match errors which trigger a resend, but doesn't count against our loop counter
					if (receiveStatus != PriroraDeviceProtocol.ReceiveStatus.Successful
						&& receiveStatus != PriroraDeviceProtocol.ReceiveStatus.TimeOut)
					{
						s_traceGeneral.TraceEvent(TraceEventType.Warning, 0, $"WaitForFirmwareUpdateResponse: Receive error: {receiveStatus.ToDescription()}.");
						Thread.Sleep(1000);
						badCounter++;
					}

					if (responseMessage != null)
					{
						if (validCodes.Contains(responseMessage.Code))
						{
							s_firmwareTrace.TraceEvent(TraceEventType.Information, 0, "Device " + deviceSerial + " received firmware update response.");
							break;
						}

						s_firmwareTrace.TraceEvent(TraceEventType.Error, 0, $"Device {deviceSerial} Received unexpected message after firmware update: {responseMessage}");
						RxMessage.Return(responseMessage);
						responseMessage = null;
					}
				} while ((Environment.TickCount - startTimestamp < 60000) && badCounter < 5);

				// Non-null only when the loop broke on a valid code; discarded or missing messages
				// leave it null.
				if (responseMessage != null)
				{
					byte responseCode = responseMessage.Code;
					RxMessage.Return(responseMessage);
					switch (responseCode)
					{
						case 13:
							s_firmwareTrace.TraceEvent(TraceEventType.Error, 0, "Program error updating tile " + deviceSerial);
							break;
						case 4:
							s_firmwareTrace.TraceEvent(TraceEventType.Error, 0, "Error updating tile " + deviceSerial);
							break;
						case 14:
							s_firmwareTrace.TraceEvent(TraceEventType.Information, 0, "Updating tile " + deviceSerial + " succeeded");
							result = true;
							break;
						default:
							s_firmwareTrace.TraceEvent(TraceEventType.Error, 0, "Unable to verify receipt of save firmware command to tile " + deviceSerial);
							break;
					}
				}
				else
				{
					s_firmwareTrace.TraceEvent(TraceEventType.Error, 0, "Timed out waiting for firmware update response for " + deviceSerial);
				}
			}
			catch (Exception ex)
			{
				s_firmwareTrace.TraceEvent(TraceEventType.Error, 0, $"WaitForFirmwareUpdateResponse for device {deviceSerial} threw {ex}");
			}
			return result;
		}

		/// <summary>
		/// Sends code 15 with no payload and returns true only when Send accepts it; the message
		/// always goes back to the pool.
		/// </summary>
		private bool RequestFirmwareRestart(PriroraDeviceProtocol deviceConnection)
		{
			string deviceSerial = deviceConnection.DeviceCommunication.Identifier;
			TxMessage firmwareRestartMessage = null;
			try
			{
				// Firmware download command and data has been sent. Send restart message.
				firmwareRestartMessage = TxMessage.Allocate(15);
				firmwareRestartMessage.End();

				if (!deviceConnection.Send(firmwareRestartMessage))
				{
					s_firmwareTrace.TraceEvent(TraceEventType.Error, 0, "Unable to send firmware restart message to tile with device ID " + deviceSerial);
					return false;
				}
			}
			catch (Exception ex)
			{
				s_firmwareTrace.TraceEvent(TraceEventType.Error, 0, $"RequestFirmwareRestart threw exception trying to send firmware checksum for {deviceSerial}. Exception {ex}");
				return false;
			}
			finally
			{
				if (firmwareRestartMessage != null)
				{
					TxMessage.Return(firmwareRestartMessage);
				}
			}
			return true;
		}

		/// <summary>
		/// The payload is the image length as an int followed by the 16-byte MD5 of those same
		/// bytes; the caller returns the message to the pool.
		/// </summary>
		protected TxMessage GetFirmwareSaveDownloadMessage(byte[] buffer)
		{
			TxMessage message = TxMessage.Allocate(12);
			message.AddInt(buffer.Length);

			byte[] hash = m_md5.ComputeHash(buffer);
			message.AddBuffer(hash);
			message.End();

			return message;
		}

		/// <summary>
		/// Clamps fraction to 0..1, then adds that share of the module's range to its offset and
		/// truncates, e.g. offset 50, range 25 and fraction 0.75 give 68.
		/// </summary>
		private int GetProgressPercentage(float fraction, float downloadPercentageOffset, float downloadPercentageMax)
		{
			if (fraction > 1.0f)
			{
				s_firmwareTrace.TraceEvent(TraceEventType.Warning, 0, "GetProgressPercentage fraction was invalid. Setting progress fraction to 1.0");
				fraction = 1.0f;
			}
			if (fraction < 0.0f)
			{
				s_firmwareTrace.TraceEvent(TraceEventType.Warning, 0, "GetProgressPercentage fraction was invalid. Setting progress fraction to 0");
				fraction = 0.0f;
			}
			return (int) (downloadPercentageOffset + fraction * downloadPercentageMax);
		}

		/// <summary>
		/// Only logs; codes other than 13 and 14 are ignored.
		/// </summary>
		private void HandleProgramMessage(RxMessage tileRxMessage)
		{
			byte code = tileRxMessage.Code;
			switch (code)
			{
			case 13:
				s_firmwareTrace.TraceEvent(TraceEventType.Error, 0, $"Tile 0x{TileId:x4} Program error");
				break;
			case 14:
				s_firmwareTrace.TraceEvent(TraceEventType.Information, 0, $"Tile 0x{TileId:x4} Program done");
				break;
			}
		}

		/// <summary>
		/// Finds FirmwareVersionSearchKey in the file and parses the text right after it, up to the
		/// first space within 16 bytes, through ToVersionNumber. Returns 0 in five cases: an empty
		/// name, an unreadable file, a key that is missing or at offset 0, or no space ending the
		/// number inside that window.
		/// </summary>
		protected uint ReadRequiredVersion(string tileFirmwareFilename)
		{
			if (string.IsNullOrEmpty(tileFirmwareFilename))
			{
				s_traceGeneral.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: Failed to find firmware file name.");
				return 0;
			}
			byte[] fileContent;
			try
			{
				// ReadFile traces and returns null on failure, and null content then makes Locate
				// return -1.
				fileContent = ReadFile(tileFirmwareFilename);
			}
			catch (Exception e)
			{
				s_traceGeneral.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: Failed to read firmware file: " + e.Message);
				return 0;
			}

			int versionOffset = Locate(fileContent, StrToByteArray(FirmwareVersionSearchKey));
			if (versionOffset <= 0)
			{
				return 0;
			}

			// A 4-byte key found at offset 100 makes the number start at 104; text '123 ...' there
			// yields '123'.
			int versionStart = versionOffset + FirmwareVersionSearchKey.Length;
			int bytesLeftInFile = fileContent.Length - versionStart;

			// Fewer than 16 bytes left shrinks the window; 0 bytes left gives an empty string and
			// so a result of 0.
			int numberLength = Math.Min( 16 , bytesLeftInFile );
			string numberString = Encoding.ASCII.GetString(fileContent, versionStart, numberLength);

			int endOfNumber = numberString.IndexOf(' ');
			// A space at index 0 means an empty number, and -1 means no space within the window.
			if (endOfNumber <= 0)
			{
				// Version number is empty or not terminated by a space
				return 0;
			}

			numberString = numberString.Substring(0, endOfNumber);
			return this.ToVersionNumber(numberString);
		}

		/// <summary>
		/// Scans every offset and returns the first where candidate matches. Returns -1 when there
		/// is no match, either array is null or empty, or the candidate is longer.
		/// </summary>
		protected static int Locate(byte[] self, byte[] candidate)
		{
			if (IsEmptyLocate(self, candidate))
			{
				return -1;
			}

			for (int sliceHead = 0; sliceHead < self.Length; sliceHead++)
			{
				if (IsMatch(self, sliceHead, candidate))
				{
					return sliceHead;
				}
			}

			return -1;
		}

		private static bool IsEmptyLocate(byte[] array, byte[] candidate)
		{
			return
				array == null
					   || candidate == null
					   || array.Length == 0
					   || candidate.Length == 0
					   || candidate.Length > array.Length;
		}

		/// <summary>
		/// Fails at once when the candidate would run past the end of the array from position.
		/// </summary>
		private static bool IsMatch(byte[] array, int position, byte[] candidate)
		{
			if (candidate.Length > (array.Length - position))
			{
				return false;
			}

			for (int i = 0; i < candidate.Length; i++)
			{
				if (array[position + i] != candidate[i])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// ASCII encoding, so any non-ASCII character becomes '?'.
		/// </summary>
		protected static byte[] StrToByteArray(string str)
		{
			return s_asciiEncoder.GetBytes(str);
		}

		/// <summary>
		/// Returns null instead of throwing on any read failure, so callers must check for null.
		/// </summary>
		protected static byte[] ReadFile(string filePath)
		{
			try
			{
				return File.ReadAllBytes(filePath);
			}
			catch (Exception e)
			{
				s_traceGeneral.TraceEvent(TraceEventType.Error, 0, "ReadFile: file '" + filePath + "' failed with '" + e.Message + "'");
				return null;
			}
		}

		/// <summary>
		/// Appends n inputs under m_controlLockObj; an input's position in m_pushSwitches is its
		/// switch number.
		/// </summary>
		protected void AddSwitches(int n)
		{
			lock (m_controlLockObj)
			{
				for (int switchNum = 0; switchNum < n; switchNum++)
				{
					m_pushSwitches.Add(new TileInput());
				}
			}
		}

		/// <summary>
		/// The touch and delta lists grow together, so index i in each belongs to encoder i.
		/// </summary>
		protected void AddEncoders(int numEncoders)
		{
			lock (m_controlLockObj)
			{
				for (int index = 0; index < numEncoders; index++)
				{
					m_encoderTouches.Add(new TileInput());
					m_encoderDeltas.Add(new TileInput());
				}
			}
		}

		/// <summary>
		/// The value and touch lists grow together, so index i in each belongs to absolute encoder
		/// i.
		/// </summary>
		protected void AddAbsoluteEncoders(int numEncoders)
		{
			lock (m_controlLockObj)
			{
				for (int index = 0; index < numEncoders; index++)
				{
					m_absoluteEncoders.Add(new TileInput());
					m_absoluteEncoderTouches.Add(new TileInput());
				}
			}
		}

		/// <summary>
		/// The index passed to each LED restarts at 0 on every call, so calling this twice repeats
		/// indexes.
		/// </summary>
		protected void AddMonoLeds(int n)
		{
			lock (m_controlLockObj)
			{
				for (int ledIndex = 0; ledIndex < n; ledIndex++)
				{
					m_monoLeds.Add(new MonoLed(this, ledIndex));
				}
			}
		}

		/// <summary>
		/// Like AddMonoLeds, numbering from 0 on every call.
		/// </summary>
		protected void AddMonoLedWords(int n)
		{
			lock (m_controlLockObj)
			{
				for (int ledIndex = 0; ledIndex < n; ledIndex++)
				{
					m_monoLedWords.Add(new MonoLedWord(this, ledIndex));
				}
			}
		}


		/// <summary>
		/// Output indexes run from offset to offset+n-1, e.g. n 2 and offset 4 give 4 and 5.
		/// </summary>
		protected void AddDacs(int n, int offset = 0)
		{
			lock (m_controlLockObj)
			{
				for (int index = offset; index < n+offset; index++)
				{
					m_dacOutputs.Add(new FaderPositionOutput(this, index));
				}
			}
		}

		/// <summary>
		/// Adds n motorised faders numbered from 0: each has its touch input, its position output and
		/// motor enable, and the controller that joins them.
		/// </summary>
		protected void AddFaders(int n)
		{
			lock (m_controlLockObj)
			{
				for (int faderIndex = 0; faderIndex < n; faderIndex++)
				{
					var faderMotorEnable = new FaderMotorEnable(this, faderIndex);
					var faderPositionOutput = new FaderPositionOutput(this, faderIndex);
					m_faderMotorEnables.Add(faderMotorEnable);
					m_faderPositionOutputs.Add(faderPositionOutput);
					m_faderTouches.Add(new TileInput());
					// The controller gets the same enable and output objects stored in the lists,
					// so both act on one motor and output.
					m_faderControllers.Add(new FaderController(faderIndex, faderMotorEnable, faderPositionOutput));
				}
			}
		}

		/// <summary>
		/// Meters are numbered 0..n-1 in the order added.
		/// </summary>
		protected void AddAnalogueMeters(int n)
		{
			lock (m_controlLockObj)
			{
				for (int analogueMeterIndex = 0; analogueMeterIndex < n; analogueMeterIndex++)
				{
					m_analogueMeters.Add(new AnalogueMeter(this, analogueMeterIndex));
				}
			}
		}

		protected ICalibratesFaders FaderCalibrator
		{
			get { return m_faderCalibrator; }
			private set { m_faderCalibrator = value; }
		}

		/// <summary>
		/// False when no calibrator has been set.
		/// </summary>
		public bool InFaderCalibrationMode => this.FaderCalibrator != null && this.FaderCalibrator.InFaderCalibrationMode;

		/// <summary>
		/// Without a calibrator, CalibrateFaders, touch-calibration completion and the calibrator's
		/// disconnect notice do nothing.
		/// </summary>
		protected void SetFaderCalibrator(ICalibratesFaders faderCalibrator)
		{
			FaderCalibrator = faderCalibrator;
		}

		/// <summary>
		/// Registers a control to follow the trigger built by MakeTileFineAdjustTriggerControl.
		/// </summary>
		public void StoreForTileFineAdjust(ISupportsFineAdjust fineAdjustable)
		{
			lock (m_controlLockObj)
			{
				m_tileFineAdjustableControls.Add(fineAdjustable);
			}
		}

		/// <summary>
		/// Builds a trigger control whose LED state drives fine mode: any status other than Off
		/// turns it on for every stored control, and Off turns it off. The list is copied under the
		/// lock and SetFineMode runs outside it. Other event-arg types are traced as errors, and
		/// null args are ignored.
		/// </summary>
		protected void MakeTileFineAdjustTriggerControl(string controlName, AssignerRegularity controlRegularity, int controlRegular)
		{
			DisplayIfValidEventAssignerControl triggerControl =
				new DisplayIfValidEventAssignerControl(new ControlId(controlName, controlRegularity, controlRegular, 0));
			triggerControl.DisplayIfValidChanged += (sender, args) =>
			{
				LedValueEventArgs fineAdjustCommandArgs = args as LedValueEventArgs;
				if (fineAdjustCommandArgs != null)
				{
					ISupportsFineAdjust[] itemsCopy;
					lock (m_controlLockObj)
					{
						itemsCopy = m_tileFineAdjustableControls.ToArray();
					}
					bool fine = fineAdjustCommandArgs.LedStatus != LedStatus.Off;
					foreach (ISupportsFineAdjust supportsFineAdjust in itemsCopy)
					{
						supportsFineAdjust.SetFineMode(fine);
					}
				}
				else if (args != null)
				{
					s_traceGeneral.TraceEvent(TraceEventType.Error, $"HandleFineAdjustControlInput received invalid input of type {args.GetType()}");
				}
			};
		}

		/// <summary>
		/// Code 85 tells the calibrator that touch calibration is done and counts as handled even
		/// when there is no calibrator. Overrides return true for the codes they handle, so the
		/// receiver's common switch is skipped; an override that does not call this loses the code
		/// 85 handling.
		/// </summary>
		protected virtual bool HandleTileSpecificMessage(RxMessage tileRxMessage)
		{
			if (tileRxMessage.Code == 85)
			{
				// All touch calibration complete now
				m_faderCalibrator?.TouchCalibrationComplete();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Does nothing when no calibrator has been set.
		/// </summary>
		public void CalibrateFaders(bool longInitialPause = false)
		{
			m_faderCalibrator?.CalibrateFaders(longInitialPause);
		}

		/// <summary>
		/// Matches configs to faders by index. A fader with no entry keeps its current limits and
		/// makes the result false, while the others are still applied; with duplicate entries the
		/// first one is used.
		/// </summary>
		public bool ApplyExistingFaderCalibration(List<FaderCalibrationConfiguration> tileConfigurationFaderCalibration)
		{
			bool result = true;
			foreach (FaderController faderController in this.m_faderControllers)
			{
				int faderIndex = faderController.FaderIndex;
				FaderCalibrationConfiguration faderConfiguration = tileConfigurationFaderCalibration.FirstOrDefault(c => c.Index == faderIndex);
				if (faderConfiguration == null)
				{
					s_traceGeneral.TraceEvent(TraceEventType.Warning, 0, $"Unable to find calibration values for Fader {faderIndex}");
					result = false;
					continue;
				}
				s_traceGeneral.TraceEvent(TraceEventType.Verbose, 0,
					$"Applying min {faderConfiguration.MinPhysicalPositionToUse}, max {faderConfiguration.MaxPhysicalPositionToUse} to fader {faderIndex}");

				faderController.SetFaderMinMax(faderConfiguration.MinPhysicalPositionToUse, faderConfiguration.MaxPhysicalPositionToUse);
			}

			return result;
		}

		/// <summary>
		/// Sends the restart request straight on the live connection, outside the queue.
		/// </summary>
		public bool RestartTile()
		{
			return this.RequestFirmwareRestart( this.Connection );
		}

		/// <summary>
		/// Sends the init request on the live connection and reports whether the tile replied.
		/// </summary>
		public bool InitTile()
		{
			return InitTile(Connection);
		}

		public uint CachedHardwareVersion
		{
			get { return m_cachedHardwareVersion; }
			private set { m_cachedHardwareVersion = value; }
		}

		public string CurrentSwVersion => BuildVersionString(m_currentSwVersion);
		public string RequiredSwVersion => BuildVersionString(m_requiredSwVersion);

		protected bool GetModuleVersion(byte moduleIndex, out uint firmwareVersion)
		{
			return m_currentSwVersion.TryGetValue(moduleIndex, out firmwareVersion);
		}

		/// <summary>
		/// Concatenates module versions in ascending module index with no separator, e.g. {1: 12,
		/// 2: 3} gives "123"; a null or empty table gives an empty string.
		/// </summary>
		private string BuildVersionString(SortedDictionary<byte, uint> tileVersion)
		{
			if ((tileVersion == null) || tileVersion.Count <= 0)
			{
				return string.Empty;
			}

			// Concatenate the versions of all modules into one string.
			uint[] versionArray = tileVersion.Values.ToArray();
			StringBuilder builder = new StringBuilder();
			foreach (uint version in versionArray)
			{
				builder.Append(version);
			}

			return builder.ToString();
		}

		/// <summary>
		/// Called on disconnect, so IsUpToDate returns false until the next Connect reads the
		/// versions again.
		/// </summary>
		private void ClearVersions()
		{
			m_currentSwVersion.Clear();
			m_requiredSwVersion.Clear();
			m_cachedHardwareVersion = 0;
		}

		/// <summary>
		/// Copies into the existing tables rather than replacing them; a null result from either
		/// reader leaves that table empty.
		/// </summary>
		private void ReadVersions(PriroraDeviceProtocol DeviceProtocol)
		{
			SortedDictionary<byte, uint> moduleVersions = GetSoftwareVersion(DeviceProtocol);
			m_currentSwVersion.Clear();
			if (moduleVersions != null)
			{
				moduleVersions.ForEach(ver => m_currentSwVersion[ver.Key] = ver.Value);
			}

			SortedDictionary<byte, uint> firmwareVersions = GetFirmwareVersions();
			m_requiredSwVersion.Clear();
			if (firmwareVersions != null)
			{
				firmwareVersions.ForEach(ver => m_requiredSwVersion[ver.Key] = ver.Value);
			}
		}

		protected abstract SortedDictionary<byte, uint> GetSoftwareVersion(PriroraDeviceProtocol priroraDeviceConnection);
		protected abstract SortedDictionary<byte, uint> GetFirmwareVersions();

		/// <summary>
		/// False when either version table is empty; otherwise each listed module's installed
		/// version must equal its required one. A module missing from a table trips the assert and
		/// then reads as 0.
		/// </summary>
		public bool IsUpToDate()
		{
			bool haveAllData = false;

			if (m_currentSwVersion.Count == 0)
			{
				s_traceGeneral.TraceEvent(TraceEventType.Warning, 0, "No data for installed version for device.");
				haveAllData = true;
			}
			if (m_requiredSwVersion.Count == 0)
			{
				s_traceGeneral.TraceEvent(TraceEventType.Warning, 0, "No data for firmware version for device.");
				haveAllData = true;
			}
			// if the data is empty return false
			if (haveAllData)
			{
				return false;
			}

			foreach (byte moduleIndex in this.FirmwareModuleIndexes)
			{
				uint currentVersion, requiredVersion;
				bool gotCurrentVer = m_currentSwVersion.TryGetValue( moduleIndex, out currentVersion);
				bool gotRequiredVer = m_requiredSwVersion.TryGetValue( moduleIndex, out requiredVersion);

				PriroraAssert.Assert( gotCurrentVer, $"Unable to determine installed version for module {moduleIndex}.");
				PriroraAssert.Assert( gotRequiredVer, $"Unable to determine firmware version for module {moduleIndex}.");

				if (currentVersion != requiredVersion)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The base allows every update; derived tiles can refuse based on the version string.
		/// </summary>
		public virtual bool IsUpdateAllowed(string currentVersion)
		{
			return true;
		}

		/// <summary>
		/// True only when every module has a file name, that file exists, and a required version
		/// was read for it.
		/// </summary>
		public bool IsFirmwarePresentOnDisk()
		{
			foreach (byte moduleIndex in this.FirmwareModuleIndexes)
			{
				string tileFirmwareFilename;
				if (!this.TryGetTileFirmwareFilename(moduleIndex, out tileFirmwareFilename))
				{
					return false;
				}
				if (!File.Exists(tileFirmwareFilename))
				{
					return false;
				}
				if (!m_requiredSwVersion.ContainsKey(moduleIndex))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Parameterless form bound to the Show debug command.
		/// </summary>
		private void Show()
		{
			Show("");
		}

		/// <summary>
		/// The search key is what ReadRequiredVersion looks for in a firmware file. The members
		/// after it supply per-module file names, the module list for every per-module loop, the
		/// main-module test for the post-restart pause, and the UpdateFirmware steps.
		/// </summary>
		protected abstract string FirmwareVersionSearchKey { get; }
		protected abstract bool TryGetTileFirmwareFilename(byte moduleIndex, out string firmwareFilename);
		protected abstract List<byte> FirmwareModuleIndexes { get; }
		protected abstract bool ModuleIndexIsMainModule(byte moduleIndex);
		public abstract string FirmwareUpdateName { get; }
		protected abstract bool PrepareTileForFirmwareUpdate(PriroraDeviceProtocol priroraDeviceConnection, byte moduleIndex);
		protected abstract void TransmitFirmwareDataToDevice(PriroraDeviceProtocol priroraDeviceConnection, byte[] firmwareData);
		protected abstract byte[] GetFirmwareDataFromFirmwareFile(byte[] firmwareData);

		/// <summary>
		/// Turns the text found after the search key into a version number.
		/// </summary>
		protected abstract uint ToVersionNumber(string versionString);

		/// <summary>
		/// Receives error codes the base switch does not name; a true return stops the 'unknown'
		/// log.
		/// </summary>
		protected abstract bool HandleErrorCodeEvent(RxMessage tileRxMessage, ushort errorCode);
	}
}
