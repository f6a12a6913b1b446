namespace SyncCard
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using PRIRORA.NetworkTypes.TimecodeLib;
	using PRIRORA.Severity;
	using PRIRORA.TalbeVik.InputActionLib;
	using PRIRORA.TalbeVik.TimecodeLib;
	using PRIRORA.UtilsLib;

	/// <summary>
	///     Provides a simple implementation of ITimecodePort with internal timecode generaton and reading.
	/// </summary>
	public sealed class ProcessStreamServerLayout : ITimecodePort
	{
		private const byte FIELD_instrument_gen_ref = 2;

		private const byte FIELD_master_type = 1;

		private const byte FIELD_timecode_freq = 0;

		private const byte SYNCCARD_OP_WRITE_TO_EEPROM = 48;

		private const byte SYNCCARD_OP_READ_FROM_EEPROM = 49;

		private const byte SYNCCARD_OP_DELETE_EEPROM_KEYWORD = 50;

		private const byte SYNCCARD_OP_START_TIMECODE_READER = 1;

		private const byte SYNCCARD_OP_STOP_TIMECODE_READER = 3;

		private const byte SYNCCARD_OP_STOP_TIMECODE_GENERATOR = 4;

		private const int MAX_QUATER_FRAME_SENT_PROMPTLY = 25;

		private TimecodeSourceNames currentValue;

		private CFrameRate frameRateFCValue = new CFrameRate((eFrameRate)2);

		private Timecode lastSentTimecode = new Timecode(CFrameRate.DefaultFrameRate, "00:00:00:00");

		private readonly int portUniqueId;

		private readonly MenuResolverServerLayout syncCardServer;

		private readonly List<eFrameRate> availableRates;

		private readonly eFrameRate availableRatesInCurrentSource;

		private int quarterFrameCount;

		private readonly SeverityTraceSource severityTraceId;

		private readonly TimecodeSourceNames supportedTimecodeSources;

		/// <summary>
		///     Sent when a new timecode is received on the port.
		/// </summary>
		private event EventHandler<PRIRORA.TalbeVik.InputActionLib.TimecodeInputEventArgs> InputReceived;

		/// <summary>
		///     Sent when timecode port timecode updates
		///     reports our internal timecode once per frame.
		/// </summary>
		private event TimecodeChangedListener TimecodeChanged;

		/// <summary>
		///     Sent when timecode port frame rate changes
		/// </summary>
		private event FrameRateChangedListener FrameRateChanged;

		/// <summary>
		///     Sent when timecode port source changes
		/// </summary>
		private event TimecodeSourceChangedListener SourceChanged;

		/// <summary>
		/// </summary>
		/// <param name="eventLogger">
		///     Trace source from which to logging
		/// </param>
		/// <param name="capabilities">
		///     Holds state tables of capabilities
		/// </param>
		/// <param name="server">
		///     Sync card connection used to send requests
		/// </param>
		public ProcessStreamServerLayout(SeverityTraceSource eventLogger, MenuDictionaryServerLayout capabilities, MenuResolverServerLayout server)
		{
			// The id is requested before the port registers itself with the manager at the end of
			// the constructor, so TimecodePortUid is already valid when the manager sees this
			// port.
			portUniqueId = Singleton<TimecodePortManager>.Instance.RequestNewPortUid();
			severityTraceId = eventLogger;
			syncCardServer = server;
			supportedTimecodeSources = capabilities.SupportedSourceNames;
			availableRates = capabilities.SupportedInternalFrameRates.ToList();
			currentValue = capabilities.DefaultSourceName;
			// ORs every supported internal rate into one bitmask, starting from zero, so an empty
			// rate list yields zero and SetFrameRate then refuses every request.
			availableRatesInCurrentSource = availableRates.Aggregate<eFrameRate, eFrameRate>(0, (acc, x) => acc | x);
			// Registration is the last step so the manager never sees a half-initialised port.
			Singleton<TimecodePortManager>.Instance.Add(this, false);
		}

		/// <summary>
		///     Returns the current frame rate of generated timecode
		/// </summary>
		public CFrameRate CurrentFrameRate
		{
			get => frameRateFCValue;

			private set
			{
				// Listeners are told only when the rate really differs, so repeated identical
				// rates from incoming timecode do not flood FrameRateChanged.
				if (value != frameRateFCValue)
				{
					frameRateFCValue = value;
					FrameRateChanged?.Invoke(this, value);
				}
			}
		}

		/// <summary>
		///     Attempts to set the current frame rate of timecode readers and generators.
		///     Fails if a set frame rate is unsupported by the current source.
		/// </summary>
		/// <param name="frameRate">
		///     Required frame rate.
		/// </param>
		public bool SetFrameRate(CFrameRate frameRate)
		{
			if (frameRate == null)
			{
				severityTraceId.TraceEvent(TraceEventType.Error, 0, "SetFrameRate: No FrameRate value available");
				return false;
			}

			// A zero mask means the current source is not Internal, so the rate is fixed by the
			// source and cannot be changed here.
			var availableInCurrentSource = FrameRatesAvailableInCurrentSource();

			if (availableInCurrentSource == 0)
			{
				severityTraceId.TraceEvent(
					TraceEventType.Error,
					0,
					"SetFrameRate: Current source does not allow changes to frame rate");
				return false;
			}

			// eFrameRate is a bitmask, so a single CFrameRate must map to exactly one bit before
			// it can be checked against the available mask.
			var requiredFrameRate = frameRate.ToEnum();

			// Check one and only one frame rate is in the bitmask
			if (!requiredFrameRate.HasSingleValue())
			{
				severityTraceId.TraceEvent(
					TraceEventType.Error,
					0,
					"SetFrameRate: FrameRate variable has multiple rates set");
				return false;
			}

			// Check bitmask contains required frame rate
			if (!availableInCurrentSource.HasValue(requiredFrameRate))
			{
				severityTraceId.TraceEvent(
					TraceEventType.Error,
					0,
					"SetFrameRate: FrameRate requested not available in current source");
				return false;
			}

			// The value written to the card is the position of the rate in the capabilities list,
			// not the enum bit. For example, if the list is {A, B, C} and B is requested, index 1
			// is written. The earlier mask check guarantees the rate is in the list, so FindIndex
			// cannot return -1 here.
			var frameRateIndex = (FunctionDictionaryServerLayout)availableRates.FindIndex(x => x == requiredFrameRate);

			// Set FrameRate in hardware to write to EEPROM
			if (!UnregisterAspect(frameRateIndex))
			{
				severityTraceId.TraceEvent(
					TraceEventType.Error,
					0,
					"SetFrameRate: Failed to set Generator Standard field in EEPROM");
				return false;
			}

			// Update local copy of frame rate
			CurrentFrameRate = frameRate;

			return true;
		}

		/// <summary>
		///     Returns the unique 'ID' of this provider in the system
		/// </summary>
		public int TimecodePortUid => portUniqueId;

		/// <summary>
		///     Returns the 'nice' name of this provider in the system
		/// </summary>
		public string TimecodePortName => "Internal";

		/// <summary>
		///     Attaches an input handler to the 'TimecodeReceived'event
		/// </summary>
		/// <param name="handle">
		///     Called to process a received timecode input
		/// </param>
		public void AttachInputHandler(EventHandler<PRIRORA.TalbeVik.InputActionLib.TimecodeInputEventArgs> handle)
		{
			if (handle == null) return;

			// Duplicate subscriptions are ignored so one handler is never called twice for the
			// same input.
			if (InputReceived == null || !InputReceived.GetInvocationList().Contains(handle))
			{
				InputReceived += handle;
			}
		}

		/// <summary>
		///     Detachs an input handler from the 'TimecodeReceived'event
		/// </summary>
		/// <param name="handle">
		///     Stop calling this method to process a timecode input received
		/// </param>
		public void DetachInputHandler(EventHandler<PRIRORA.TalbeVik.InputActionLib.TimecodeInputEventArgs> handle)
		{
			if (handle != null) InputReceived -= handle;
		}

		/// <summary>
		///     Attach an input handler to the 'TimecodeChanged' event.<para />
		///     This handler will be called back when this provider has updated the channel target with a new timecode.
		/// </summary>
		/// <param name="handle">
		///     Called when a timecode arrives.
		/// </param>
		public void AttachTimecodeChanged(TimecodeChangedListener handle)
		{
			if (handle == null) return;

			if (TimecodeChanged == null || !TimecodeChanged.GetInvocationList().Contains(handle))
			{
				TimecodeChanged += handle;
			}
		}

		/// <summary>
		///     Detachs a Timecode changed input handler from the 'TimecodeChanged'event
		/// </summary>
		/// <param name="handle">
		///     Stop calling this method to process a timecode input received
		/// </param>
		public void DetachTimecodeChanged(TimecodeChangedListener handle)
		{
			if (handle != null) TimecodeChanged -= handle;
		}

		/// <summary>
		///     Attach an input handler to the 'FrameRateChanged' event.<para />
		///     This handler will immediately called back with the ports current frame rate once
		///     the handler is registered.
		/// </summary>
		/// <param name="handle">
		///     Method called with the ports current framerate when attached.
		/// </param>
		public void AttachFrameRateChanged(FrameRateChangedListener handle)
		{
			if (handle == null) return;

			// Only a newly added handler receives the immediate callback with the current rate;
			// re-attaching an existing handler does nothing.
			if (FrameRateChanged == null || !FrameRateChanged.GetInvocationList().Contains(handle))
			{
				FrameRateChanged += handle;
				handle(this, CurrentFrameRate);
			}
		}

		/// <summary>
		///     Detachs a Frame Rate Changed input handler from the 'TimecodeChanged'event<para />
		///     Handler will no longer be called back.
		/// </summary>
		/// <param name="handle">
		///     Stop calling this method with port framerate changes
		/// </param>
		public void DetachFrameRateChanged(FrameRateChangedListener handle)
		{
			// Detaching a handler that was never attached is a silent no-op.
			if (handle == null || FrameRateChanged == null
			    || !FrameRateChanged.GetInvocationList().Contains(handle)) return;

			FrameRateChanged -= handle;
		}

		/// <summary>
		///     Attach an input handler to the 'SourceChanged' event.<para />
		///     This handler will be called back when the ports source changes.
		/// </summary>
		/// <param name="handle">
		///     Method called with the ports new source.
		/// </param>
		public void AttachSourceChanged(TimecodeSourceChangedListener handle)
		{
			if (handle == null || (SourceChanged != null && SourceChanged.GetInvocationList().Contains(handle)))
				return;

			SourceChanged += handle;
		}

		/// <summary>
		///     Detachs a Source changed input handler from the 'SourceChanged'event<para />
		///     This method will no longer be called back on port source changes.
		/// </summary>
		/// <param name="handle">
		///     Handler previously attached to the Source changes.
		/// </param>
		public void DetachSourceChanged(TimecodeSourceChangedListener handle)
		{
			if (handle == null || SourceChanged == null || !SourceChanged.GetInvocationList().Contains(handle))
				return;

			SourceChanged -= handle;
		}

		/// <summary>
		///     Queries the frame rates this port can output with the currently selected source (if changable).
		/// </summary>
		public eFrameRate FrameRatesAvailableInCurrentSource()
		{
			// Only the Internal source lets the frame rate be chosen; every other source reports
			// an empty mask.
			return CurrentSource != TimecodeSourceNames.Internal ? default(eFrameRate) : availableRatesInCurrentSource;
		}

		/// <summary>
		///     Method used to fetch supported source names on this device.
		/// </summary>
		public TimecodeSourceNames ValidSources => supportedTimecodeSources;

		/// <summary>
		///     Queries or sets the timecode source in use by this provider.
		/// </summary>
		public TimecodeSourceNames CurrentSource
		{
			get => currentValue;

			set
			{
				// Setting the same source again does not write to the card or raise SourceChanged.
				if (value != currentValue)
				{
					// The card is written first and currentValue is updated only on success, so a
					// failed write leaves the previous source in place.
					if (SetTimecodeSource(value))
					{
						currentValue = value;

						// Notify source has changed
						SourceChanged?.Invoke(this,
							new TimecodeSourceValueEventArgs(
								new TimecodeSource(TimecodePortUid, TimecodePortName, currentValue))
							{ValidFrameRates = FrameRatesAvailableInCurrentSource()});
					}
					else
						severityTraceId.TraceEvent(
							TraceEventType.Warning,
							0,
							"CurrentSource: failed to set timecode source to '{0}'.",
							value);
				}
			}
		}

		/// <summary>
		///     Returns the last timecode sent by this port.
		/// </summary>
		public Timecode ReplaceDisk => lastSentTimecode;

		/// <summary>
		///     Returns a list of frame rates supported via the currently selected timecode source.
		/// </summary>
		public IEnumerable<eFrameRate> InsertEditor => availableRates;

		private bool SetTimecodeSource(TimecodeSourceNames value)
		{
			// Exactly one source bit may be set, and it must be among the device's supported
			// sources; anything else is rejected without touching the card.
			if (!value.HasSingleValue() || !ValidSources.HasValue(value)) return false;

			IconServerLayout srcSelect;
			OutlineInvokerServerLayout lockState;

			switch (value)
			{
				case TimecodeSourceNames.InternalLTC:
					srcSelect = IconServerLayout.TC_GEN_SRC_SEL_LTC;
					lockState = OutlineInvokerServerLayout.TC_GEN_TC_LOCK_LTC;
					break;

				case TimecodeSourceNames.RP188:
					srcSelect = IconServerLayout.TC_GEN_SRC_SEL_RP188;
					lockState = OutlineInvokerServerLayout.TC_GEN_TC_LOCK_RP188;
					break;

				case TimecodeSourceNames.External:
					srcSelect = IconServerLayout.TC_GEN_SRC_SEL_EXT;
					lockState = OutlineInvokerServerLayout.TC_GEN_TC_LOCK_EXT;
					break;

				// Internal selects its own master type but reuses the external lock reference for
				// the generator reference field.
				case TimecodeSourceNames.Internal:
					srcSelect = IconServerLayout.TC_GEN_SRC_SEL_INT;
					lockState = OutlineInvokerServerLayout.TC_GEN_TC_LOCK_EXT;
					break;

				default:
					severityTraceId.TraceEvent(
						TraceEventType.Warning,
						0,
						"SetTimecodeSource: Invalid source '{0}' for EEPROM config");
					return false;
			}

			// Master Type is written before Generator Reference. If the second write fails, the
			// card keeps the new master type while currentValue stays unchanged.
			if (!NavigateMethod(srcSelect))
			{
				severityTraceId.TraceEvent(
					TraceEventType.Error,
					0,
					"SetTimecodeSource: Failed to set Master Type field in EEPROM");
				return false;
			}

			if (!NavigateStream(lockState))
			{
				severityTraceId.TraceEvent(
					TraceEventType.Error,
					0,
					"SetTimecodeSource: Failed to set Generator Reference field in EEPROM");
				return false;
			}

			return true;
		}

		/// <summary>
		///     Write the Generator Reference field in EEPROM
		/// </summary>
		/// <returns><c>true</c> if field successfully set</returns>
		public bool NavigateStream(OutlineInvokerServerLayout value)
		{
			// Set up Generator Reference in EEPROM
			var valueByte = new byte[1];
			// The field value is written as one byte, so enum values above 255 are truncated by
			// the cast.
			valueByte[0] |= (byte)value;
			return FreeNode(FIELD_instrument_gen_ref, valueByte);
		}

		/// <summary>
		///     Write the frame rate field in EEPROM
		/// </summary>
		/// <returns><c>true</c> if field successfully set</returns>
		public bool UnregisterAspect(FunctionDictionaryServerLayout value)
		{
			var valueByte = new byte[1];
			valueByte[0] |= (byte)value;
			return FreeNode(FIELD_timecode_freq, valueByte);
		}

		/// <summary>
		///     Write the Master Type field in EEPROM
		/// </summary>
		/// <returns><c>true</c> if field successfully set</returns>
		public bool NavigateMethod(IconServerLayout value)
		{
			var valueByte = new byte[1];
			valueByte[0] |= (byte)value;
			return FreeNode(FIELD_master_type, valueByte);
		}

		public bool ExitComponent(PartitionInfoServerLayout value)
		{
			var valueByte = new byte[1];
			valueByte[0] |= (byte)value;
			return FreeNode(SYNCCARD_OP_WRITE_TO_EEPROM, valueByte);
		}

		public bool ConnectBitmap(QueueTokenServerLayout value)
		{
			var valueByte = new byte[1];
			valueByte[0] |= (byte)value;
			return FreeNode(SYNCCARD_OP_READ_FROM_EEPROM, valueByte);
		}

		public bool OpenQueue(TreeNodeLoaderServerLayout value)
		{
			var valueByte = new byte[1];
			valueByte[0] |= (byte)value;
			return FreeNode(SYNCCARD_OP_DELETE_EEPROM_KEYWORD, valueByte);
		}

		/// <summary>
		/// Sends a single control byte with its payload as one request. The caller's byte is used
		/// as the command byte, so FIELD_ and SYNCCARD_OP_ constants share this path. The payload
		/// length is cast to byte, so it must not exceed 255 bytes.
		/// </summary>
		private bool FreeNode(byte controlByte, byte[] data)
		{
			// Fill message struct (except checksum)
			var messageReq = EditorSetServerLayout.ProcessTextFile(6);

			messageReq.ListDeployment(controlByte);
			messageReq.FindStore(data, 0, (byte)data.Count());
			// TestPath is called after all fields are filled, because the checksum must cover the
			// complete message.
			messageReq.TestPath();

			// Send request to FPGA

			severityTraceId.TraceEvent(TraceEventType.Information, 0, "WriteConfigDataToEeprom: {0}", messageReq);

			var rv = syncCardServer.PrintBitmap(messageReq);

			// Release lock
			EditorSetServerLayout.DeployAspect(messageReq);

			return rv;
		}

		/// <summary>
		///     Request timecode reader state from the sync card in a thread safe environment
		/// </summary>
		/// <returns>Timecode representing current reader position.</returns>
		public Timecode BuildDomain()
		{
			var messageReq = EditorSetServerLayout.ProcessTextFile(35);

			// Fill message struct (except checksum)

			messageReq.TestPath();

			// Send request to FPGA
			var messageRes = syncCardServer.CheckSolution(messageReq, 131);
			EditorSetServerLayout.DeployAspect(messageReq);

			// A null reply means no position could be read; the caller receives null rather than a
			// zero timecode.
			if (messageRes == null)
			{
				severityTraceId.TraceEvent(
					TraceEventType.Error,
					0,
					"RequestTimecodeReaderPosition: failed to get reader position.");
				return null;
			}

			// Form timecode from data
			var value = ConnectionServerLayout.EnablePane(CurrentFrameRate, messageRes.UnregisterAspect);

			// Release lock
			LineTreeServerLayout.DeployAspect(messageRes);

			return value;
		}

		/// <summary>
		///     Request timecode generator state from the sync card in a thread safe environment
		/// </summary>
		/// <returns>Timecode representing current generator position.</returns>
		public Timecode SaveAssembly()
		{
			var messageReq = EditorSetServerLayout.ProcessTextFile(36);

			// Fill message struct (except checksum)

			messageReq.TestPath();

			// Send request to FPGA
			var messageRes = syncCardServer.CheckSolution(messageReq, 132);
			EditorSetServerLayout.DeployAspect(messageReq);

			if (messageRes == null)
			{
				severityTraceId.TraceEvent(
					TraceEventType.Error,
					0,
					"RequestTimecodeGeneratorPosition: failed to get generator position.");
				return null;
			}

			// Form timecode from data
			var value = ConnectionServerLayout.EnablePane(CurrentFrameRate, messageRes.UnregisterAspect);

			// Release lock
			LineTreeServerLayout.DeployAspect(messageRes);

			return value;
		}

		private bool CheckIcon(MethodTreeServerLayout message)
		{
			byte dataLength;

			// Each command has a fixed payload size: no data, 1 byte, or 4 bytes. Command 23 sends
			// its whole Data array. Any other command throws before a request is allocated.
			switch (message.Command)
			{
				case 1:
				case 2:
				case 3:
				case 4:
				case 5:
				case 6:
				case 14:
				case 15:
				case 16:
				case 17:
				case 18:
				case 19:
				case 20:
				case 21:
				case 22:
					dataLength = 0;
					break;

				case 7:
				case 8:
				case 9:
				case 10:
					dataLength = 1;
					break;

				case 11:
				case 12:
					dataLength = 4;
					break;

				case 23:
					dataLength = (byte)message.Data.Length;
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}

			var messageReq = EditorSetServerLayout.ProcessTextFile(message.Destination);

			// Fill message struct (except checksum)
			messageReq.ListDeployment(message.Command);

			// A command that expects data but has null Data is sent without a payload rather than
			// failing.
			if (dataLength != 0 && message.Data != null) messageReq.FindStore(message.Data, 0, dataLength);

			messageReq.TestPath();

			// Send request to FPGA
			var rv = syncCardServer.PrintBitmap(messageReq);
			if (!rv)
			{
				severityTraceId.TraceEvent(TraceEventType.Error, 0, "Failed to send generic command");
			}

			// Release lock
			EditorSetServerLayout.DeployAspect(messageReq);

			return rv;
		}

		/// <summary>
		///     Start or stop quarter frames from the sync card in a thread safe environment
		/// </summary>
		/// <returns>Success.</returns>
		public bool RegisterQueue(bool start)
		{
			var messageReq = EditorSetServerLayout.ProcessTextFile(9);

			// Fill message struct (except checksum)
			messageReq.ListDeployment((byte)(start ? 1 : 0));

			messageReq.TestPath();

			// Send request to FPGA
			Console.WriteLine("StartStopQuaterFrame sends {0}", messageReq);

			var rv = syncCardServer.FormatPane(messageReq);

			// Release lock
			EditorSetServerLayout.DeployAspect(messageReq);

			return rv;
		}

		/// <summary>
		///     Stop timecode reader on sync card.
		/// </summary>
		public bool UnregisterTextFile()
		{
			var icon = new MethodTreeServerLayout(SYNCCARD_OP_STOP_TIMECODE_READER, 0);

			return CheckIcon(icon);
		}

		/// <summary>
		///     Start timecode reader on sync card.
		/// </summary>
		public bool RegisterView()
		{
			// Fill message parameters
			var icon = new MethodTreeServerLayout(SYNCCARD_OP_START_TIMECODE_READER, 0);

			return CheckIcon(icon);
		}

		/// <summary>
		///     Stop timecode generator on sync card.
		/// </summary>
		public bool ListDeployment()
		{
			// Fill message parameters
			var icon = new MethodTreeServerLayout(SYNCCARD_OP_STOP_TIMECODE_GENERATOR, 0);

			return CheckIcon(icon);
		}

		/// <summary>
		///     Reset timecode generator to zero on sync card.
		/// </summary>
		public bool DeployWindow()
		{
			var time = new Timecode(CurrentFrameRate, 0, 0, 0, 0);
			return DisposeMethod(time);
		}

		/// <summary>
		///     Set timecode generator on sync card to a specific timecode.
		/// </summary>
		/// <param name="tc">Timecode to set</param>
		public bool DisposeMethod(Timecode tc)
		{
			// Command 11 carries the 4-byte payload built from the timecode at the port's current
			// frame rate.
			var icon = new MethodTreeServerLayout(11, 0)
			{
				Data = ConnectionServerLayout.SearchPartition(new TimeFromTimecode(CurrentFrameRate, tc))
			};

			return CheckIcon(icon);
		}

		/// <summary>
		///     Attaches an input handler to the 'Engaged'event
		/// </summary>
		/// <param name="handle">
		///     Called to process a received timecode input
		/// </param>
		public event EventHandler<ToolboxProviderServerLayout> managerToken;

		private void SortPage(ToolboxProviderServerLayout timecodeSetEventArgs)
		{
			managerToken?.Invoke(this, timecodeSetEventArgs);
		}

		internal void DisableActivator(LineTreeServerLayout syncCardMessage)
		{
			var data = new ToolboxProviderServerLayout(syncCardMessage.UnregisterAspect);
			// The message is released straight after its payload is copied into data, so nothing
			// below reads it.
			LineTreeServerLayout.DeployAspect(syncCardMessage);

			// Check we haven't missed more than 2 frames
			if (data.DisconnectAspect.FrameNumber == lastSentTimecode.FrameNumber + 2 &&
			    quarterFrameCount < MAX_QUATER_FRAME_SENT_PROMPTLY)
			{
				data.DisconnectAspect.BackOneFrame();
				quarterFrameCount++;
			}
			else
			{
				quarterFrameCount = 0;
			}

			// Update current frame rate from timecode received on port.
			CurrentFrameRate = data.QuoteReference;

			// raise the engaged event irrespective of timecode state.
			SortPage(data);

			// only update if the decoded timecode has changed.
			if (data.DisconnectAspect == lastSentTimecode) return;

			// Subscribers and lastSentTimecode share one clone, separate from the message data.
			var newTcvalue = (Timecode)data.DisconnectAspect.Clone();

			// Inform registered UI timecode has changed.
			TimecodeChanged?.Invoke(
				this,
				new TimecodeValueEventArgs(new TimeFromTimecode(data.QuoteReference, newTcvalue)));

			// Clone timecode to current timecode
			InputReceived?.Invoke(this, new PRIRORA.TalbeVik.InputActionLib.TimecodeInputEventArgs(newTcvalue));
			// lastSentTimecode is updated only after both events fire, so handlers still see the
			// previous value through ReplaceDisk.
			lastSentTimecode = newTcvalue;
		}

		/// <summary>
		///     Attaches an input handler to the 'AncillaryDataCompleted' event.<para />
		///     This handler will be called an ancillary data packet is received.
		/// </summary>
		/// <param name="handle">
		///     Called when a timecode arrives.
		/// </param>
		public event EventHandler<ResourceSettingsServerLayout> propStoreCache;

		internal void FindStore(LineTreeServerLayout syncCardMessage)
		{
			// Messages without the expected value 4 are released and dropped.
			if (syncCardMessage.ExitComponent != 4) { LineTreeServerLayout.DeployAspect(syncCardMessage); return; }

			var data = new ResourceSettingsServerLayout(syncCardMessage.UnregisterAspect, CurrentFrameRate);
			LineTreeServerLayout.DeployAspect(syncCardMessage);

			// raise the Ancillary Data Completed event
			propStoreCache?.Invoke(this, data);
		}

		/// <summary>
		///     Attaches an input handler to the 'VitcDataCompleted' event.<para />
		///     This handler will be called when VITC has been successfully received.
		/// </summary>
		/// <param name="handle">
		///     Called when VITC data completes.
		/// </param>
		public event EventHandler<ResourceSettingsServerLayout> messageMap;

		internal void TestPath(LineTreeServerLayout syncCardMessage)
		{
			if (syncCardMessage.ExitComponent != 4) { LineTreeServerLayout.DeployAspect(syncCardMessage); return; }

			var data = new ResourceSettingsServerLayout(syncCardMessage.UnregisterAspect, CurrentFrameRate);
			LineTreeServerLayout.DeployAspect(syncCardMessage);

			// raise the VITC Completed event
			messageMap?.Invoke(this, data);
		}

		/// <summary>
		///     Attaches an input handler to the 'VitcDataCompleted' event that provides frame context.<para />
		///     This handler will be called when VITC has been successfully received.
		/// </summary>
		/// <param name="handle">
		///     Called when VITC data completes. Includes unique identifer of frame with VITC.
		/// </param>
		public event EventHandler<ResourceSettingsServerLayout> containerCollection;

		internal void DetachWindow(LineTreeServerLayout syncCardMessage)
		{
			if (syncCardMessage.ExitComponent != 4) { LineTreeServerLayout.DeployAspect(syncCardMessage); return; }

			var data = new ResourceSettingsServerLayout(syncCardMessage.UnregisterAspect, CurrentFrameRate);
			LineTreeServerLayout.DeployAspect(syncCardMessage);

			// raise the VITC Completed event
			containerCollection?.Invoke(this, data);
		}

		/// <summary>
		///     Attaches an input handler to the 'Ltc4AudioCompleted' event.<para />
		///     This handler will be called when LTC has been successfully received.
		/// </summary>
		/// <param name="handle">
		///     Called when timecode in LTC has been received.
		/// </param>
		public event EventHandler<AssemblyServiceServerLayout> valuesCache;

		internal void SplitAspect(LineTreeServerLayout syncCardMessage)
		{
			// Only messages whose ExitComponent is 8 are handled; other messages are released
			// and dropped.
			if (syncCardMessage.ExitComponent != 8) { LineTreeServerLayout.DeployAspect(syncCardMessage); return; }

			var data = new AssemblyServiceServerLayout(syncCardMessage.UnregisterAspect);
			LineTreeServerLayout.DeployAspect(syncCardMessage);

			valuesCache?.Invoke(this, data);
		}

		/// <summary>
		///     Attaches an input handler to the 'SonyRs422DataCompleted' event.<para />
		///     This handler will be called when data has been successfully received.
		/// </summary>
		/// <param name="handle">
		///     Called when Sony data has been received.
		/// </param>
		public event EventHandler<EmulatorDesignerServerLayout> sessionInitialized;

		internal void TestEmulator(LineTreeServerLayout syncCardMessage)
		{
			// Any non-zero ExitComponent is accepted here, unlike the exact matches used by the
			// other handlers.
			if (syncCardMessage.ExitComponent < 1) { LineTreeServerLayout.DeployAspect(syncCardMessage); return; }

			var data = new EmulatorDesignerServerLayout(syncCardMessage.UnregisterAspect);
			LineTreeServerLayout.DeployAspect(syncCardMessage);

			sessionInitialized?.Invoke(this, data);
		}

		/// <summary>
		///     Attaches an input handler to the 'SonyRs422DataCompleted' event that provides frame context.<para />
		///     This handler will be called when Sony data has been successfully received.
		/// </summary>
		/// <param name="handle">
		///     Called when Sony data has been received. Includes unique identifer of frame with SonyRS422 data.
		/// </param>
		public event EventHandler<EmulatorDesignerServerLayout> cancelToken;

		internal void SearchToolbar(LineTreeServerLayout syncCardMessage)
		{
			if (syncCardMessage.ExitComponent < 1) { LineTreeServerLayout.DeployAspect(syncCardMessage); return; }

			var data = new EmulatorDesignerServerLayout(syncCardMessage.UnregisterAspect);
			LineTreeServerLayout.DeployAspect(syncCardMessage);

			cancelToken?.Invoke(this, data);
		}
	}
}
