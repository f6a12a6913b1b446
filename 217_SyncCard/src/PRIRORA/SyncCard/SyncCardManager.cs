using System;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.ValdaRio;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;
using SyncCard;

namespace PRIRORA.SyncCard
{
    #region Class
    /******************************************************************
     ** C l a s s
     ******************************************************************/
    /// <summary>
    /// Provides access to a PRIRORA Sync Card. Call Initialise() at application start up to begin automatic detection and
    /// maintenance of a connected PRIRORA Sync Card.
    /// 
    /// Methods in this class are not guaranteed to be thread safe.
    /// </summary>
    public class SyncCardManager : Singleton<SyncCardManager>, ISyncCard
    {
        #region Fields
        /******************************************************************
         ** F i e l d s
         ******************************************************************/
        private static readonly SeverityTraceSource           traceSource = new SeverityTraceSource( "SyncCardManager" );
        private readonly        SyncCardFirmwareUpdater syncCardFirmwareUpdater;
        private readonly        SyncCardCoreFirmwareUpdater syncCardCoreFirmwareUpdater;
        #endregion Fields

        #region Properties
        /******************************************************************
         ** P r o p e r t i e s
         ******************************************************************/
        internal SyncCardFirmwareUpdater SyncCardFirmwareUpdater
        {
            get { return syncCardFirmwareUpdater; }
        }

        internal SyncCardCoreFirmwareUpdater SyncCardCoreFirmwareUpdater
        {
            get { return syncCardCoreFirmwareUpdater; }
        }
		
		#endregion Properties

		#region Events and Delegates

		public event EventHandler<RawMidiDataEventArgs>  RawMidiDataArrived;
		public event EventHandler<GpiInputDataEventArgs> GpiInputDataArrived;
		public event EventHandler<TimecodeDataEventArgs> TimecodeDataArrived;
		public event EventHandler                        SyncCardDetected;
		#endregion Events and Delegates
		#region Public Properties

		// Returns true when a Sync Card has been detected, even if it is offline.
		public bool SyncCardIsDetected { get; private set; } = false;

		#endregion // Public Properties

		#region Constructors
		/******************************************************************
         ** C o n s t r u c t o r s
         ******************************************************************/
		public SyncCardManager()
		{
			syncCardFirmwareUpdater = new SyncCardFirmwareUpdater();
			syncCardCoreFirmwareUpdater = new SyncCardCoreFirmwareUpdater();

			// A null-op if the device detectors are good to go
			if (!PriroraDeviceDetector.DeviceDetectorsRegisteredAndHasLibrary())
			{
				traceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Could not find FTDI library");
				return;
			}

			// The instance is not kept; it is passed this manager so it can later register a
			// detected card through RegisterSyncCard. It is skipped entirely when the
			// detectors or library are missing, so no card is ever registered.
			new NodeStackDriveConverter(this);
		}

		/// <summary>
		/// Called when a card is found. Replaces any previously registered card without unhooking
		/// its handlers, so calling this again for the same object subscribes the handlers twice.
		/// </summary>
		internal void RegisterSyncCard(FileTableDriveConverter syncCard)
		{
			registeredSyncCard = syncCard;

			registeredSyncCard.DetachAction.ReceivedRawMidiData += OnReceivedRawMidiData;
			registeredSyncCard.GpioPort.ReceivedGpiInputData += OnReceivedGpiInputData;
			registeredSyncCard.TimecodePort.ReceivedOncePerFrameData += OnReceivedOncePerFrameData;

			// Raised last so listeners see the card already registered and its data events already
			// wired.
			OnSyncCardDetected();
		}

		/// <summary>
		/// Repackages only frame rate and timecode from the once-per-frame data; any other fields
		/// are dropped.
		/// </summary>
		private void OnReceivedOncePerFrameData(object sender, OncePerFrameDataEventArgs e)
		{
			if (TimecodeDataArrived != null)
			{
				var args = new TimecodeDataEventArgs
				{
					FrameRate = e.FrameRate,
					Timecode = e.Timecode,
				};

				TimecodeDataArrived(sender, args);
			}
		}

		private void OnReceivedGpiInputData(object sender, GpiInputDataEventArgs e)
		{
			if (GpiInputDataArrived != null)
			{
				GpiInputDataArrived(sender, e);
			}
		}

		private void OnReceivedRawMidiData(object sender, RawDataEventArgs e)
		{
			// Raise an event to report the raw data arrived for those interested in pumping that information elsewhere
			if (RawMidiDataArrived != null)
			{
				var args = new RawMidiDataEventArgs
				{
					RawMidiData = e.Data
				};

				RawMidiDataArrived(sender, args);
			}
		}

		private void OnSyncCardDetected()
		{
			// Stays true from here on; nothing in this class clears it when the card goes offline.
			SyncCardIsDetected = true;
			SyncCardDetected?.Invoke(this, EventArgs.Empty);
		}
		#endregion Constructors

		#region Private Properties

		internal FileTableDriveConverter IncreaseMenuItemAndAddCommand { get { return registeredSyncCard; } }
		#endregion Private Properties

		#region Public Methods

		/// <summary>
		/// Sends the given midi message to the detected PRIRORA Sync Card. Note that this function may be safely
		/// called even if no Sync Card is detected or if the Sync Card appears offline.
		/// </summary>
		/// <param name="midiMessage"></param>
		/// <returns></returns>
		public bool SendMidiMessage(MidiMessage midiMessage)
		{
			var syncCard = IncreaseMenuItemAndAddCommand;

			// With no card or an offline card the method reports success, so a true result does
			// not mean the message reached hardware.
			if (syncCard == null || !syncCard.Connected)
			{
				return true;
			}

			// We have a connected Sync Card. Try to send the message.
			return syncCard.DetachAction.SendMidiMessage(midiMessage);
		}

		private GpioCollection lastGpiOutputStates;

		/// <summary>
		/// Send a collection of GPI output states to the PRIRORA Sync Card. Note that this function may be safely
		/// called even if no Sync Card is detected or if the Sync Card appears offline.
		/// </summary>
		/// <param name="gpiOuputStates"></param>
		/// <returns></returns>
		public bool SendGpiOutputStates(GpioCollection gpiOuputStates)
		{
			// Stored before the online check so ResendValues can replay it once the card is
			// reachable again.
			lastGpiOutputStates = gpiOuputStates;

			var syncCard = IncreaseMenuItemAndAddCommand;

			if (syncCard == null || !syncCard.Connected)
			{
				return true;
			}

			// We have a connected Sync Card. Try to send the message.
			return syncCard.GpioPort.SendGpiOutputStates(gpiOuputStates);
		}

		/// <summary>
		/// Sends a single GPI output state to the Sync Card, keeping the remaining GPI states the same as the last collection sent.
		/// Useful for responding to some external event whilst not trampling on all the settings sent from somewhere else.
		/// All GPI outputs are initialised to OpenDrain when no prior Collection has been sent.
		/// Note that this function may be safely called even if no Sync Card is detected or if the Sync Card appears offline.
		/// </summary>
		/// <param name="gpio"></param>
		/// <returns>Whether the message was sent</returns>
		public bool SendSingleGpiOututState(Gpio gpio)
		{
			GpioCollection collection;

			if (lastGpiOutputStates != null)
			{
				// The stored collection is reused, not copied, so the AddGpio below also changes
				// the state kept for ResendValues and any caller holding that collection.
				collection = lastGpiOutputStates;
			}
			else
			{
				// We can't safely send a single GPI output without knowing the current state of all the others.
				// We know this because this object hasn't been asked to send any GPI Outputs yet.
				// In the absence of this information we'll send a collection of all outputs in the default state.
				collection = new GpioCollection();

				// 12 open drain outputs it is.
				for (var i = 1; i <= 12; ++i)
				{
					// Outputs are numbered 1 to 12.
					collection.AddGpio(new Gpio(i, Gpio.State.NotSet));
				}
			}

			// Set the GPI output as requested.
			collection.AddGpio(gpio);

			// Hand off the full collection to the Sync Card send method.
			return SendGpiOutputStates(collection);
		}

		private eFrameRate? lastFrameRate;

		/// <summary>
		/// Sends the given frame rate to the detected Sync Card. Note that this function may be safely
		/// called even if no Sync Card is detected or if the Sync Card appears offline.
		/// </summary>
		/// <param name="requested"></param>
		/// <returns></returns>
		public bool SendFrameRate(eFrameRate requested)
		{
			// Stored before the online check, as with the GPI states, so it can be replayed by
			// ResendValues.
			lastFrameRate = requested;

			var syncCard = IncreaseMenuItemAndAddCommand;

			if (syncCard == null || !syncCard.Connected)
			{
				return true;
			}

			// We have a connected Sync Card. Try to send the message.
			return syncCard.TimecodePort.SendFrameRate(requested);
		}

		private TimecodeSourceNames? lastTimecodeSource;

		/// <summary>
		/// Sends the given timecode source to the detected Sync Card. Note that this function may be safely
		/// called even if no Sync Card is detected or if the Sync Card appears offline.
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public bool SendTimecodeSource(TimecodeSourceNames source)
		{
			// A rejected source is neither stored nor sent, so the previous source remains the one
			// ResendValues replays.
			if (!TimecodeSourceNamesHelper.ValidSourceToSet(source, SyncCardConstants.SupportedSourceNames))
			{
				traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					string.Format("SendTimecodeSource: Attempt to send bad timecode source value: {0}", source));
				return false;
			}

			lastTimecodeSource = source;

			var syncCard = IncreaseMenuItemAndAddCommand;

			if (syncCard == null || !syncCard.Connected)
			{
				return true;
			}

			// We have a connected Sync Card. Try to send the message.
			return syncCard.TimecodePort.SendTimecodeSource(source);
		}

		private FileTableDriveConverter registeredSyncCard;

		/// <summary>
		/// Reapplies the last GPI Output, Timecode source and Frame Rate values sent to a Sync Card. Safe to call even when
		/// no card is detected or when a Sync Card has been detected but appears offline. In the latter case nothing will
		/// be sent until the Sync Card comes back online, at which time all the most recent values will be sent.
		/// </summary>
		public void ResendValues()
		{
			// Unlike the Send methods, this logs an error when there is no card or it is offline,
			// and sends nothing.
			var syncCard = IncreaseMenuItemAndAddCommand;

			// Do nothing if the Sync Card is not detected.
			if (syncCard == null)
			{ 
				traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					"ResendValues: Asked to resend values but no Sync Card registered.");
				return;
			}

			// Or if offline
			if (!syncCard.Connected)
			{ 
				traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					"ResendValues: Asked to resend values but Sync Card is offline.");
				return;
			}

			// Each value is resent through its public Send method, which stores it again and
			// checks Connected again. A failure is logged and the remaining values are still
			// sent.
			if (lastGpiOutputStates != null && !SendGpiOutputStates(lastGpiOutputStates))
			{
				traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					"ResendValues: Failed to resend GPI Output states. " + (lastGpiOutputStates?.ToString() ?? "No states."));
			}

			// Frame rate is resent before timecode source; only values that were ever set are
			// sent.
			if (lastFrameRate != null && !SendFrameRate(lastFrameRate.Value))
			{
				traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					"ResendValues: Failed to resend frame rate. " + (lastFrameRate.HasValue ? lastFrameRate.ToString() : "No value"));
			}

			if (lastTimecodeSource != null && !SendTimecodeSource(lastTimecodeSource.Value))
			{
				traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					"ResendValues: Failed to resend timecode source " + (lastTimecodeSource.HasValue ? lastTimecodeSource.ToString() : "No value") + ".");
			}
		}

		#endregion // Public Methods
	}
	#endregion Class
}
