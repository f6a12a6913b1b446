/*
 * Drives one sync card over the connection stored in m_connection. It sends commands and requests,
 * brings a newly found card into a running state, uploads firmware in 16-byte blocks, and turns
 * messages that arrive from the card into .NET events. The instance methods that use the stored
 * connection take m_connectionLock, and most of them refuse to talk to the card while
 * m_updatingFirmware is set. ConnectToCard must run before the request methods can do anything: it
 * stores the connection, pulls the GPI state, reapplies GPO states and registers one callback per
 * response tag. Pooled messages from Allocate, and responses, are handed back with Return once
 * they have been read.
 */
#region Namespaces

using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Timers;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SerialFramework;
using PRIRORA.SyncLib;
using PRIRORA.SyncCard.Midi;
using PRIRORA.SyncCard.Gpi;
using PRIRORA.UtilsLib;
using PRIRORA.Options;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.GpiIO;
using PRIRORA.MidiIO;
using PRIRORA.SolraLor;

#endregion


namespace PRIRORA.SyncCard
{
	/// <summary>
	/// Class representing the sync card.
	/// </summary>
	public abstract class SyncCard : MultiFormatIoCard, EmulatorBuilderType, ImageHelperBuilderType, MemoryHelperBuilderType, IProvidesPortComms
	{
		/// <summary>
		/// The number of GPI bits supported on the sync cards.
		/// </summary>
		public const int NumGpis = 12;

		/// <summary>
		/// The number of GPO bits supported on the sync cards.
		/// </summary>
		public const int NumGpos = 12;

		internal const string  _FirmwareResourceName = "Internal";

		/// <summary>
		/// Set until the first connection to the card has been made.
		/// </summary>
		bool firstConnection = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="SyncCard"/> class.
		/// </summary>
		/// <param name="serial">The serial number of the card.</param>
		protected SyncCard(string serial) : base(serial)
		{
		}

		/// <summary>
		/// Defines the trace source.
		/// </summary>
		protected static readonly SeverityTraceSource	s_trace = new SeverityTraceSource("SyncCard", true);

		/// <summary>
		/// Returns the single static source, so every card instance and the static helpers such as
		/// StartSyncCard log to the same "SyncCard" trace source.
		/// </summary>
		public override SeverityTraceSource Trace
    {
      get { return s_trace; }
    }

		/// <summary>
		/// Gets the current connection as a sync card connection.
		/// </summary>
		SymbolTableBuilderType SyncConnection
		{
			get
			{
				// The as-cast gives null when no connection is stored or when the stored
				// connection is not a SymbolTableBuilderType, and callers treat both cases as
				// having no connection.
				return m_connection as SymbolTableBuilderType;
			}
		}

		/// <summary>
		/// This one object backs both GpioPort, which is public and read-only, and GpioIo, which is
		/// internal and settable. Show, ConnectToCard, ClearAllGpos and BuildAndRegisterGpiIO
		/// dereference it without a null check, so it must be assigned before any of them run.
		/// </summary>
		StreamEditorBuilderType gpioIo;

		/// <summary>
		/// Gets the GPIO port.
		/// </summary>
		/// <value>The GPIO port.</value>
    public GpioPort GpioPort
		{
			get
			{
				return gpioIo;
			}
		}

		/// <summary>
		/// Gets the GPI/O port.
		/// </summary>
		/// <value>The GP io.</value>
		internal StreamEditorBuilderType GpioIo
		{
			get
			{
				return gpioIo;
			}
			set
			{
				gpioIo = value;
			}
		}

		/// <summary>
		/// Dereferenced without a null check by Show, through Uid, and by ConnectToCard, through
		/// InputDriver, so it must be set before the card is connected or shown.
		/// </summary>
		MidiPort midiPort;

		/// <summary>
		/// Gets or sets the MIDI port.
		/// </summary>
		/// <value>The MIDI port.</value>
		public MidiPort MidiPort
		{
			get
			{
				return midiPort;
			}
			set
			{
				midiPort = value;
			}
		}


		/// <summary>
		/// Used heavily by ConnectToCard, which registers several of its handlers and sets
		/// CurrentSource, and by Show. It must be assigned before either of them runs.
		/// </summary>
		TimecodePort timecodePort;

		/// <summary>
		/// Gets or sets the timecode port.
		/// </summary>
		/// <value>The timecode port.</value>
		public TimecodePort TimecodePort
		{
			get
			{
				return timecodePort;
			}
			set
			{
				timecodePort = value;
			}
		}

    public void BuildAndRegisterGpiIO(IEnvironment environment, SubHost gpiSubHostDomain)
    {
      // Forwards to the GPIO object, which therefore has to be assigned before this call.
      GpioIo.RegisterRoutableIO(environment, gpiSubHostDomain);
    }

    public void BuildAndRegisterMidiIO(IEnvironment environment, SubHost midiSubHostDomain)
    {
      MidiPort.RegisterRoutableIO(environment, midiSubHostDomain);
    }

		/// <summary>
		/// Resets the GPI/O to all zeroes.
		/// </summary>
    public void ClearAllGpos()
    {
      // Acts on AllocateTemplate, the same object whose BoolStates Show prints as the GPO states
      // and whose ReapplyStates ConnectToCard calls after every connection.
      this.GpioIo.AllocateTemplate.ResetAll();
    }

		/// <summary>
		/// Shows all details in the console.
		/// </summary>
		/// <param name="preamble">The string to preceed every line of console output.</param>
		public override void Show(string preamble)
		{
			// Prints the base card details first, then the state of every port. TimecodePort,
			// MidiPort and GpioIo must all be set before this runs.
			base.Show(preamble);
			Console.WriteLine("{0}Internal Frame Rates: {1}", preamble, TimecodePort.InternalFrameRates);
			Console.WriteLine("{0}Timecode Port UID: {1}", preamble, TimecodePort.TimecodePortUid);
			Console.WriteLine("{0}MIDI Port UID: {1}", preamble, midiPort.Uid);
			Console.WriteLine("{0}Last Time: {1}", preamble, TimecodePort.LastTime);
			Console.WriteLine("{0}Current Frame Rate: {1}", preamble, TimecodePort.CurrentFrameRate);
			Console.WriteLine("{0}Current Source: {1}", preamble, TimecodePort.CurrentSource);
			Console.WriteLine("{0}GPI States:", preamble);
			// SearchDevice holds the GPI side. It is the object whose SortProcess consumes both
			// the 0x82 replies requested by RequestGpiData and the 0x82 messages that
			// ConnectToCard routes to it.
			MultiFormatIoCard.ShowStates(preamble + "  ", GpioIo.SearchDevice.BoolStates);
			Console.WriteLine("{0}GPO States:", preamble);
			MultiFormatIoCard.ShowStates(preamble + "  ", GpioIo.AllocateTemplate.BoolStates);
		}

		/// <summary>
		/// Sends the message without expecting a response.
		/// </summary>
		/// <param name="messageToSend">Message to send.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">messageToSend</exception>
		bool IProvidesPortComms.SendMessageToHardware(SyncCardTxMessage messageToSend)
		{
			// The argument check runs before the lock is taken, so a null message throws instead
			// of returning false.
			if (messageToSend == null)
			{
				throw new ArgumentNullException("messageToSend");
			}

			lock (m_connectionLock)
			{
				// While a firmware download is running, plain sends are refused and the caller
				// gets false.
				if (m_updatingFirmware)
				{
					return false;
				}

        // Uses m_connection directly, so any connection type works here, unlike the methods that
        // go through SyncConnection. The result is false when there is no connection or when Send
        // reports failure.
        return m_connection != null && m_connection.Send(messageToSend);
			}
		}

		/// <summary>
		/// Sends an SSX message without expecting a response, but waits until a response is received from the card before returning.
		/// </summary>
		/// <param name="messageToSend">Message to send.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">messageToSend</exception>
		bool IProvidesPortComms.SendMessageWithAckToHardware(SyncCardTxMessage messageToSend)
		{
			if (messageToSend == null)
			{
				throw new ArgumentNullException("messageToSend");
			}

      lock (m_connectionLock)
			{
				if (m_updatingFirmware)
				{
					return false;
				}

        // Goes through SyncConnection because ChangeNode belongs to SymbolTableBuilderType. A
        // stored connection of another type makes this method return false.
        SymbolTableBuilderType cm = this.SyncConnection;

        return cm != null &&
            cm.ChangeNode(messageToSend);
      }
    }

    /// <summary>
    /// Sends the message and waits for a response.
    /// </summary>
    /// <param name="messageToSend">Message to send.</param>
    /// <param name="responseTagType">Type of the response tag.</param>
    /// <returns></returns>
    /// <exception cref="System.ArgumentNullException">messageToSend</exception>
    SyncCardRxMessage IProvidesPortComms.SendMessageToHardwareAndAwaitResponse(SyncCardTxMessage messageToSend, byte responseTagType)
		{
			if (messageToSend == null)
			{
				throw new ArgumentNullException("messageToSend");
			}

      lock (m_connectionLock)
			{
				if (m_updatingFirmware)
				{
					return null;
				}

        SymbolTableBuilderType cm = this.SyncConnection;
        // Returns null when there is no suitable connection, and also when the update check above
        // fails. Whatever ViewGroup returns, including null, is passed straight to the caller, who
        // then owns the returned message.
        return cm == null ? null : cm.ViewGroup(messageToSend, responseTagType);
      }
    }

    internal void ConnectToCard(SymbolTableBuilderType connection, string description)
    {
      // The whole connect sequence runs under the lock, including the one-second wait on the first
      // connection, so every other user of the card blocks until it finishes.
      lock (m_connectionLock)
			{
				// The connection is stored first because every request below reads it back through
				// SyncConnection.
				m_connection = connection;
				m_description = description;

				SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Connecting to sync card {0}", OrderDirectoryAndClearCommand);
				Trace.TraceEvent(TraceEventType.Verbose, 0, "Connecting to sync card {0}", OrderDirectoryAndClearCommand);

				// Runs after the connection is stored, so the request goes out on the new
				// connection. The reply is fed to SearchDevice straight away, before any handler
				// is registered further down.
				RequestGpiData();

				GpioIo.AllocateTemplate.ReapplyStates();

				// The result is 0 when there is no suitable connection or no reply. Otherwise it
				// is the revision field of the main status, and that value is stored on the
				// firmware updater singleton.
				Singleton<SyncCardManager>.Instance.SyncCardFirmwareUpdater.ReduceBuilder = RequestMainStatusVersion();

				// firstConnection is cleared only at the end of this method. A reconnection of the
				// same instance therefore skips this EEPROM write, the one-second wait and the
				// source change.
				if (this.firstConnection)
				{
					TimecodePort.WriteMidiTimecodeEnableToEeprom(MidiTimeCodeEnableDisable.Disable);
				}

				// Registers one callback for each incoming tag. The tags are the same ones the
				// request methods wait for with ViewGroup: 0x80 main status, 0x81 config, 0x82
				// GPI, 0x87 last error, 0x8B general status and 0xF0 core status. The remaining
				// tags go directly to port objects.
				connection.BuildImage(0x80, OnMainStatus);
				connection.BuildImage(0x81, OnConfigData);
				// This is the same SortProcess that RequestGpiData calls, so solicited and
				// unsolicited GPI data update the same state.
				connection.BuildImage(0x82, GpioIo.SearchDevice.SortProcess);
				connection.BuildImage(0x83, TimecodePort.CleanStore);
				connection.BuildImage(0x84, TimecodePort.DetachTeltanex);
				connection.BuildImage(0x85, TimecodePort.HideContext);
				connection.BuildImage(0x86, TimecodePort.ConnectDeployment);
				connection.BuildImage(0x87, OnLastErrorMessage);
				connection.BuildImage(0x88, TimecodePort.EnableDomain);
				connection.BuildImage(0x89, TimecodePort.DeleteActivity);
				connection.BuildImage(0x8A, OnMidiTrackArmData);
				connection.BuildImage(0x8B, OnGeneralStatusData);
				connection.BuildImage(0x8D, MidiPort.InputDriver.ChangeAssembly);
				connection.BuildImage(0x90, TimecodePort.LoadActivity);
				connection.BuildImage(0x91, OnRawRs422Data);
				connection.BuildImage(0x93, OnQuarterFrameTimingData);
				connection.BuildImage(0xF0, OnCoreStatus);
				connection.BuildImage(0xFF, OnSystemCommand);

        if (this.firstConnection)
				{
					// Thread.Sleep runs while m_connectionLock is held, so every caller is delayed
					// by one second before CurrentSource is set.
					System.Threading.Thread.Sleep(1000);

					TimecodePort.CurrentSource = TimecodeSourceNames.MidiHostImmediate;
				}

				firstConnection = false;
			}
		}

		/// <summary>
		/// Starts the sync card.
		/// </summary>
		/// <param name="connection">The serial connection.</param>
		/// <returns></returns>
    internal static bool StartSyncCard(SymbolTableBuilderType connection)
    {
			s_trace.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting core status");
			
			// Traces through the method. If the card first reports 2, it is reset, given 1 s, and
			// queried again. If the second read gives 0, the main program is enabled and the
			// status is read again after 1 s. A result of 2 then skips the reset block, and the
			// main status check below must also give 2. A missing reply reads as 0xFF.
			byte StatusByteCalc = RequestCoreStatusStatus(connection);
			// Only a card that already reports 2 at this point is reset before the second read.
			// Any other value, including 0xFF for no reply, goes straight to the second read.
			if (StatusByteCalc == 2)
			{
				s_trace.TraceEvent(TraceEventType.Warning, 0, "StartSyncCard: Resetting card as in main program mode at statup.");
				if (!SendResetCard(connection))
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
					return false;
				}
				System.Threading.Thread.Sleep(1000);
			}

			StatusByteCalc = RequestCoreStatusStatus(connection);
			if (StatusByteCalc != 2)
			{
				s_trace.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Card in mode {0} not main program. Trying to enter main program mode.", StatusByteCalc);
				// Status 0 is the only value other than 2 that is not logged as an error here.
				// Both cases still try to enable the main program.
				if (StatusByteCalc != 0)
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Sync card in mode {0} when discovered.", StatusByteCalc);
				}

				// A failed enable does not return. The status is left as it was, which is not 2,
				// so the reset block below gets a try.
				if (!SendEnableMainProgram(connection))
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to enable main program mode. Will try resetting card.");
				}
				else
				{
					System.Threading.Thread.Sleep(1000);
					StatusByteCalc = RequestCoreStatusStatus(connection);
					s_trace.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Status is {0} after enabling main program mode.", StatusByteCalc);
				}
			}

			// This is the last recovery step: reset, wait, enable, wait, then read again. A
			// failure at any point returns false, because nothing runs after this block to make up
			// for it.
			if (StatusByteCalc != 2)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Resetting card as not in main program mode (in mode {0}).", StatusByteCalc);
				if (!SendResetCard(connection))
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
					return false;
				}

				System.Threading.Thread.Sleep(1000);

				s_trace.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Enabling main program mode");

				if (!SendEnableMainProgram(connection))
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed trying to enable main program mode after reset.");
					return false;
				}

				System.Threading.Thread.Sleep(1000);
				StatusByteCalc = RequestCoreStatusStatus(connection);

				if (StatusByteCalc != 2)
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Sync card not in Main Program mode after reset. Mode is {0}", StatusByteCalc);
					return false;
				}
			}
					
			s_trace.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting main status.");
			// The final check uses the main status request (0x20, reply 0x80) instead of the core
			// status. A missing reply or a set PrintPage gives 0xFF, which fails the check.
			if (RequestMainStatusStatus(connection) != 2)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Sync card not in Main Program mode when requesting main status.");
				return false;
			}

			s_trace.TraceEvent(TraceEventType.Information, 0, "StartSyncCard: Started OK...");

			return true;
		}
			
		bool EnterFirmwareUpdateMode()
		{
			lock (m_connectionLock)
			{
        SymbolTableBuilderType cm = this.SyncConnection;

        if (cm == null)
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Connection null.");
					return false;
				}

				// The reset is sent before m_updatingFirmware is set. The lock is re-entrant for
				// this thread, so the nested lock in ResetCard does not block. Once the flag is
				// set, the public send methods return false or null.
				ResetCard();
				m_updatingFirmware = true;

        // RegisterReference is paired with PublishQueue. PublishQueue is called here when the card
        // rejects the request and in FinishProgramDownload after a download. After
        // RegisterReference, the method waits 2 s before sending request 0x72.
        cm.RegisterReference();
				Thread.Sleep(2000);

				SyncCardTxMessage sendMessage    = SyncCardTxMessage.Allocate(0x72);
				sendMessage.End();

				// The request goes to the card directly through ViewGroup, because the send
				// methods now refuse to work while m_updatingFirmware is set. The reply is
				// expected under tag 0xFF.
				SyncCardRxMessage recvMessage    = cm.ViewGroup(sendMessage, 0xFF);
				SyncCardTxMessage.Return(sendMessage);

				if (recvMessage != null)
				{
					// Only a first payload byte of 1 counts as acceptance. On failure the
					// connection is released, m_updatingFirmware is cleared and the main program
					// is enabled again, so normal sends are not left blocked.
					bool accepted = (recvMessage.PayloadBuffer != null) && (recvMessage.PayloadLength > 0) && (recvMessage.PayloadBuffer[0] == 1);
					SyncCardRxMessage.Return(recvMessage);
					if (accepted)
					{
						return true;
					}
					Trace.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Bad response to download mode request.");
				}
				else
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
				}
				cm.PublishQueue();
				m_updatingFirmware = false;
				EnableMainProgram();
				return false;
			}
		}

    /// <summary>
    /// Finishes the program download.
    /// </summary>
    /// <returns></returns>
    bool FinishProgramDownload()
    {
			lock (m_connectionLock)
			{
        SymbolTableBuilderType cm = this.SyncConnection;

        if (cm == null)
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "FinishProgramDownload: Connection null.");
					return false;
				}

				// true here means only that a reply arrived. Its revision, build date and status
				// are traced but not checked.
				bool coreStatus = false;
				SyncCardTxMessage sendMessage	= SyncCardTxMessage.Allocate(0x74);
				sendMessage.End();

				// The reply is expected under tag 0xf0, the same tag RequestCoreStatus waits for,
				// and it is read the same way: two big-endian ushorts followed by one status byte.
				SyncCardRxMessage recvMessage    = cm.ViewGroup(sendMessage, 0xf0);
				SyncCardTxMessage.Return(sendMessage);

				if (recvMessage != null)
				{
					int revision = recvMessage.GetUShortBigEndian();
					int buildDate = recvMessage.GetUShortBigEndian();
					byte status = recvMessage.GetByte();
					SyncCardRxMessage.Return(recvMessage);

					Trace.TraceEvent(TraceEventType.Information, 0, "FinishProgramDownload: Core status after download for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}",
						cm.Serial, revision, buildDate, status);
					coreStatus = true;
				}

				// Runs whether or not a reply arrived, so download mode is always left and normal
				// traffic is allowed again. The main program is then enabled.
				cm.PublishQueue();
				m_updatingFirmware = false;

				EnableMainProgram();

				return coreStatus;
			}
		}

    /// <summary>
    /// Updates the firmware from the named file.
    /// </summary>
    /// <param name="filename">The filename.</param>
    /// <returns></returns>
    internal bool FirmwareUpdate(string filename, EventHandler<SyncCardFirmwareUpdateProgressEventArgs> progressHandler)
    {

      // The lock is held for the entire upload, so every other user of the card waits until it
      // ends. The nested locks in EnterFirmwareUpdateMode and FinishProgramDownload are re-entrant
      // on this thread.
      lock (m_connectionLock)
      {
        SymbolTableBuilderType cm = this.SyncConnection;

        if (cm == null)
        {
          Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Connection null.");
          return false;
        }

        SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "SyncCard: FirmwareUpdate: Starting update firmware from file \"{0}\"", filename);

        byte[] firmwareImage;
        try
        {
          // The whole file is read into memory. Any exception, such as a missing file or a denied
          // read, is traced and the method returns false before the card is touched.
          firmwareImage = File.ReadAllBytes(filename);
        }
        catch (Exception e)
        {
          Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Reading firmware file failed with {0}", e);
          return false;
        }

        bool updateSucceeded = false;
        bool dataAcked = true;

        Trace.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Read in {0} bytes", firmwareImage.Length);

        // 0x20000 is 131072 bytes, and an image of exactly that size is allowed. A 0-byte file
        // also passes: the loop sends nothing, and the result then depends only on
        // FinishProgramDownload.
        if (firmwareImage.Length > 0x20000 /* 128k */)
        {
          Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Firmware longer than 128k so not programming...");
          return false;
        }

        Trace.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: The firmware looks OK");

        // On failure, EnterFirmwareUpdateMode has already cleared m_updatingFirmware and
        // re-enabled the main program, so nothing needs undoing here.
        if (!EnterFirmwareUpdateMode())
        {
          Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Failed to put card into download mode.");
          return false;
        }

        Trace.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Entered download mode OK... Sending data...");

        // Write in 16 byte packets until done
        for (int position=0; position < firmwareImage.Length; )
        {
          // Each block is the remaining size, capped at 16. For example, a 40-byte image is sent
          // as 16, 16 and 8 bytes at positions 0, 16 and 32. The count never exceeds 16, so the
          // cast to byte keeps its value.
          int length = firmwareImage.Length - position;
          if (length > 0x10)
          {
            length = 0x10;
          }

          SyncCardTxMessage sendMessage    = SyncCardTxMessage.Allocate(0x73);
          sendMessage.AddBuffer(firmwareImage, position, (byte)length);
          sendMessage.End();

          Trace.TraceEvent(TraceEventType.Verbose, 0, "FirmwareUpdate: Send data position:{0} length:{1} data:{2}", position, length, sendMessage);

          // The tick count is used only to trace how long each acknowledgement took.
          int sendTime = Environment.TickCount;
          // Every block waits for a reply with tag 0xFF. A first payload byte of 0x01 is the only
          // reply that lets the loop continue.
          SyncCardRxMessage recvMessage    = cm.ViewGroup(sendMessage, 0xFF);
          SyncCardTxMessage.Return(sendMessage);

          // A missing or bad acknowledgement stops sending further blocks, and the update is
          // then reported as failed after FinishProgramDownload.
          if (recvMessage == null)
          {
            Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Failed to get data ack at position:{0} length:{1}", position, length);
            dataAcked = false;
          }
          else if (recvMessage.PayloadLength == 0)
          {
            Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Got empty data ack at position:{0} length:{1}", position, length);
            dataAcked = false;
          }
          else if (recvMessage.PayloadBuffer[0] != 0x01)
          {
            Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Unexpected data ack value:{0:x} at position:{1} length:{2}", recvMessage.PayloadBuffer[0], position, length);
            dataAcked = false;
          }
          else if (recvMessage.PayloadBuffer[0] == 0x01)
          {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "FirmwareUpdate: Got ack for position:{0} length:{1} after {2}", position, length, Environment.TickCount-sendTime);
          }

          if (recvMessage != null)
          {
            SyncCardRxMessage.Return(recvMessage);
          }

          // After a break, position stays at the block that failed. The loop is left, but the code
          // below still runs FinishProgramDownload, so the card is taken out of download mode.
          if (!dataAcked)
          {
            break;
          }

          position += length;
          if (progressHandler != null)
          {
            // Progress is the share of bytes sent so far. For example, 48 of 100 bytes reports 48,
            // and the last block reports 100.
            progressHandler(this, new SyncCardFirmwareUpdateProgressEventArgs() { ProgressPercent = (int)((float)position/(float)firmwareImage.Length * 100.0f)});
          }

          // There is a 10 ms pause after every acknowledged block. For a full 131072-byte image
          // that is 8192 blocks, or at least about 82 s of sleeping alone.
          Thread.Sleep(10);
        }

        Trace.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: All data sent.");

        // FinishProgramDownload is on the left of &&, so it always runs, even when dataAcked is
        // false. The update succeeds only if both the data and the finish step succeed.
        updateSucceeded = FinishProgramDownload() && dataAcked;

        if (updateSucceeded)
        {
          SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "SyncCard: FirmwareUpdate: Programming finished OK.");
        }
        else
        {
          Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Programming failed to finish...");
        }

        return updateSucceeded;
      }

    }

		/// <summary>
		/// Skipped entirely while connection.PrintPage is true. In that case, and when no reply
		/// arrives, the outputs are revision 0, build date 0 and status 0xFF. A reply supplies two
		/// big-endian ushorts and then a status byte; for example, leading bytes 0x01 0x02 give
		/// revision 0x0102.
		/// </summary>
		static bool RequestMainStatus(SymbolTableBuilderType connection, out ushort coreRevision, out ushort coreBuildDate, out byte coreStatus)
		{
			if (!connection.PrintPage)
			{
				SyncCardTxMessage message;
				message   = SyncCardTxMessage.Allocate(0x20);
				message.End();
				SyncCardRxMessage response = connection.ViewGroup(message, 0x80);
				SyncCardTxMessage.Return(message);
				if (response != null)
				{
					coreRevision = response.GetUShortBigEndian();
					coreBuildDate = response.GetUShortBigEndian();
					coreStatus = response.GetByte();
					SyncCardRxMessage.Return(response);
					return true;
				}
			}
			coreRevision = 0;
			coreBuildDate = 0;
			coreStatus = 0xFF;
			return false;
		}

		static byte RequestMainStatusStatus(SymbolTableBuilderType connection)
		{
			ushort coreRevision;
			ushort coreBuildDate;
			byte coreStatus;
			if (RequestMainStatus(connection, out coreRevision, out coreBuildDate, out coreStatus))
			{
				return coreStatus;
			}

			// Failure maps to 0xFF, the same value RequestMainStatus writes into coreStatus on
			// failure. Callers therefore cannot tell a missing reply from a card that reports
			// 0xFF.
			return 0xff;
		}

		/// <summary>
		/// Only the revision is returned, and 0 stands for no connection or no reply. ConnectToCard
		/// stores this value on the firmware updater.
		/// </summary>
		ushort RequestMainStatusVersion()
		{
			lock (m_connectionLock)
			{
        SymbolTableBuilderType cm = this.SyncConnection;

        if (cm == null)
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "RequestMainStatusVersion: Connection null.");
					return 0;
				}

        ushort retVersion;
				ushort retDate;
				byte retStatus;

				if (RequestMainStatus(cm, out retVersion, out retDate, out retStatus))
				{
					return retVersion;
				}
				return 0;
			}
		}

		/// <summary>
		/// Requests the main version.
		/// </summary>
		public void ShowMainStatus()
    {
			lock (m_connectionLock)
			{
        SymbolTableBuilderType cm = this.SyncConnection;

        if (cm == null)
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "ShowMainStatus: Connection null.");
					return;
				}

        ushort coreRevision;
				ushort coreBuildDate;
				byte coreStatus;

				// A failed request prints nothing. Only a missing connection is traced.
				if (RequestMainStatus(cm, out coreRevision, out coreBuildDate, out coreStatus))
				{
					String result = String.Format("GetMainStatus for {0}: Rev 0x{1:x4} Build 0x{2:x4} Status 0x{3:x2}",
						cm.Serial, coreRevision, coreBuildDate, coreStatus);
					System.Console.WriteLine(result);
				}
			}
		}

		/// <summary>
		/// Unlike RequestMainStatus, this method does not check PrintPage, and on failure it leaves
		/// the status at 0 rather than 0xFF. StartSyncCard calls it through RequestCoreStatusStatus
		/// before any card instance exists.
		/// </summary>
		static bool RequestCoreStatus(SymbolTableBuilderType connection, out ushort coreRevision, out ushort coreBuildDate, out byte coreStatus)
		{
			coreRevision = 0;
			coreBuildDate = 0;
			coreStatus = 0;

			SyncCardTxMessage message;
			message   = SyncCardTxMessage.Allocate(0x70);
			message.End();
			SyncCardRxMessage response = connection.ViewGroup(message, 0xf0);
			SyncCardTxMessage.Return(message);

			if (response != null)
			{
				coreRevision = response.GetUShortBigEndian();
				coreBuildDate = response.GetUShortBigEndian();
				coreStatus = response.GetByte();
				SyncCardRxMessage.Return(response);
				return true;
			}

			return false;
		}

		static byte RequestCoreStatusStatus(SymbolTableBuilderType connection)
		{
			ushort coreRevision;
			ushort coreBuildDate;
			byte coreStatus;
			if (RequestCoreStatus(connection, out coreRevision, out coreBuildDate, out coreStatus))
			{
				s_trace.TraceEvent(TraceEventType.Verbose, 0, "RequestCoreStatusStatus: Got status {0}", coreStatus);
				return coreStatus;
			}
			// A missing reply becomes 0xFF, and StartSyncCard treats that value like any other
			// status that is not 2.
			return 0xff;
		}

		/// <summary>
		/// Requests the status.
		/// </summary>
		public void ShowCoreStatus()
    {
			lock (m_connectionLock)
			{
        SymbolTableBuilderType cm = this.SyncConnection;

        if (cm == null)
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "ShowCoreStatus: Connection null.");
					return;
				}

        ushort coreRevision;
				ushort coreBuildDate;
				byte coreStatus;

				if (RequestCoreStatus(cm, out coreRevision, out coreBuildDate, out coreStatus))
				{
					Console.WriteLine("GetCoreStatus for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}", cm.Serial, coreRevision, coreBuildDate, coreStatus);
				}
			}
		}

		/// <summary>
		/// The reset command 0x75 is sent without waiting for a reply, so the result only tells
		/// whether Send succeeded. StartSyncCard adds its own one-second waits after each reset.
		/// </summary>
		static bool SendResetCard(SymbolTableBuilderType connection)
		{
			if (connection == null)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "ResetCard: Connection null.");
				return false;
			}

			// Refuses to send while PrintPage is set, and traces the refusal as a firmware update
			// in progress.
			if (connection.PrintPage)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "ResetCard: Cannot reset because updating firmware.");
				return false;
			}

			SyncCardTxMessage message;
			message   = SyncCardTxMessage.Allocate(0x75);
			message.End();
			bool res = connection.Send(message);
			SyncCardTxMessage.Return(message);	
			return res;
		}

    /// <summary>
    /// Resets the card and waits for the card to return.
    /// </summary>
    /// <returns></returns>
    public bool ResetCard()
    {
      bool res;
      lock (m_connectionLock)
      {
        // Does not check m_updatingFirmware. EnterFirmwareUpdateMode relies on this when it calls
        // ResetCard just before setting that flag.
        res = SendResetCard(this.SyncConnection);
      }

			return res;
		}

    public bool ResetEeprom()
		{
			lock (m_connectionLock)
			{
        // Uses m_connection directly, like SendMessageToHardware, so any connection type can be
        // used. Command 0x08 is sent only while no firmware download is running; otherwise the
        // method returns false.
        if (m_connection == null)
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "ResetEeprom: Connection null.");
					return false;
				}

				if (!m_updatingFirmware)
				{
					SyncCardTxMessage sendMessage    = SyncCardTxMessage.Allocate(0x08);
					sendMessage.End();
          bool	sendStatus = m_connection.Send(sendMessage);
					SyncCardTxMessage.Return(sendMessage);
					return sendStatus;
				}
			}
			return false;
		}

		static bool SendEnableMainProgram(SymbolTableBuilderType connection)
		{
			if (connection == null)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "EnableMainProgram: Connection null.");
				return false;
			}

			// Nothing is sent while PrintPage is set, and the method returns false. Otherwise
			// command 0x71 is sent without waiting for a reply.
			if (!connection.PrintPage)
			{
				SyncCardTxMessage message;
				message   = SyncCardTxMessage.Allocate(0x71);
				message.End();
				bool res = connection.Send(message);
				SyncCardTxMessage.Return(message);	
				return res;
			}
			return false;
		}

    /// <summary>
    /// Enables the main program.
    /// </summary>
    /// <returns></returns>
    public bool EnableMainProgram()
    {
      bool res;
      lock (m_connectionLock)
      {
        res = SendEnableMainProgram(this.SyncConnection);
      }

			return res;
		}

    /// <summary>
    /// Gets the configuration data.
    /// </summary>
    /// <returns></returns>
    bool GetConfigData( byte menuId, out byte[] menuData )
    {
			lock (m_connectionLock)
			{
				// menuData stays null on every failure path: no connection, a download in
				// progress, or no reply.
				menuData = null;

        SymbolTableBuilderType cm = this.SyncConnection;

        if (cm == null)
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "GetConfigData: Connection null.");
					return false;
				}

				if (!m_updatingFirmware)
				{
					SyncCardTxMessage message;
					message  = SyncCardTxMessage.Allocate(0x21);

					message.AddByte(menuId);

					message.End();

					SyncCardRxMessage response    = cm.ViewGroup(message, 0x81);
					SyncCardTxMessage.Return(message);

					if (response != null)
					{
						Console.WriteLine("Got config data {0}", response);
						// The payload is copied into a new array so the data stays valid after the
						// response goes back to the pool.
						menuData = new byte[response.PayloadLength];
						Array.Copy(response.PayloadBuffer, menuData, response.PayloadLength);
						SyncCardRxMessage.Return(response);
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Resets the error flag.
		/// </summary>
    public bool ResetErrorFlag()
    {
			lock (m_connectionLock)
			{
        if (m_connection == null)
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "ResetErrorFlag: Connection null.");
					return false;
				}

				if (!m_updatingFirmware)
				{
					// Command 0x07 is sent without a reply. As with ResetEeprom, it is used only
					// when there is a connection and no download is running.
					SyncCardTxMessage sendMessage    = SyncCardTxMessage.Allocate(0x07);
					sendMessage.End();
          bool	sendStatus = m_connection.Send(sendMessage);
					SyncCardTxMessage.Return(sendMessage);
					return sendStatus;
				}
			}
			return false;
		}

    /// <summary>
    /// Requests the GPI/O data.
    /// </summary>
    /// <param name="show">if set to <c>true</c> [show].</param>
    public void RequestGpiData(bool show = false)
    {
			lock (m_connectionLock)
			{
        SymbolTableBuilderType cm = this.SyncConnection;

        if (cm == null)
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "RequestGpiData: Connection null.");
					return;
				}

				if (!m_updatingFirmware)
				{
					SyncCardTxMessage sendMessage    = SyncCardTxMessage.Allocate(0x22);
					sendMessage.End();
						// show only adds console output of the request and of the resulting GPI
						// state. It does not change what is sent or stored.
						if (show)
						{
							Console.WriteLine("Send request GPI {0}", sendMessage);
						}
					SyncCardRxMessage recvMessage    = cm.ViewGroup(sendMessage, 0x82);
					SyncCardTxMessage.Return(sendMessage);

					if (recvMessage != null)
					{
						// The reply is processed here, while the lock is held, by the same
						// SortProcess that handles unsolicited 0x82 messages.
						GpioIo.SearchDevice.SortProcess(recvMessage);

						if (show)
						{
							Console.WriteLine(GpioIo.SearchDevice);
						}

						SyncCardRxMessage.Return(recvMessage);
					}
					else
					{
						Trace.TraceEvent(TraceEventType.Error, 0, "RequestGpiData: failed to get GPI data.");
					}
				}
			}
		}

		/// <summary>
		/// Requests the error message.
		/// </summary>
    public void RequestErrorMessage()
    {
			lock (m_connectionLock)
			{
        SymbolTableBuilderType cm = this.SyncConnection;

        if (cm == null)
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: Connection null.");
					return;
				}

				if (!m_updatingFirmware)
				{
					SyncCardTxMessage sendMessage    = SyncCardTxMessage.Allocate(0x27);
					sendMessage.End();
					Console.WriteLine("Send request last error message {0}", sendMessage);
					SyncCardRxMessage recvMessage    = cm.ViewGroup(sendMessage, 0x87);
					SyncCardTxMessage.Return(sendMessage);

					if (recvMessage != null)
					{
						Console.WriteLine("Got last error message {0}", recvMessage);
						if (recvMessage.PayloadLength  > 0)
						{
							// The first payload byte is printed as the error number, and the rest
							// is decoded as text with Encoding.Default. For example, a 6-byte
							// payload gives a code plus 5 bytes of text. A 1-byte payload gives an
							// empty string.
							byte[] errorString = new byte[recvMessage.PayloadLength - 1];
							Array.Copy(recvMessage.PayloadBuffer, 1, errorString, 0, recvMessage.PayloadLength - 1);
							Console.WriteLine("  Error {0} \"{1}\"", recvMessage.PayloadBuffer[0], Encoding.Default.GetString(errorString));
						}
						SyncCardRxMessage.Return(recvMessage);
					}
					else
					{
						Trace.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: failed to get last error message.");
					}
				}
			}
		}

    /// <summary>
    /// Requests the general status data.
    /// </summary>
    public void RequestGeneralStatusData()
    {
			lock (m_connectionLock)
			{
        SymbolTableBuilderType cm = this.SyncConnection;

        if (cm == null)
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: Connection null.");
					return;
				}

				if (!m_updatingFirmware)
				{
					SyncCardTxMessage sendMessage    = SyncCardTxMessage.Allocate(0x2B);
					sendMessage.End();
					SyncCardRxMessage recvMessage    = cm.ViewGroup(sendMessage, 0x8B);
					SyncCardTxMessage.Return(sendMessage);
					if (recvMessage != null)
					{
						// The byte is printed as 8 binary digits. Bit 0 (0x01) is reported as
						// video syncs and bit 2 (0x04) as MIDI reception. The >= 0x01 comparison
						// makes any set bit true, so a byte of 0x05 prints true for both.
						Console.WriteLine("Gor general staus byte {0}", Convert.ToString(recvMessage.PayloadBuffer[0], 2).PadLeft(8, '0'));
						Console.WriteLine("Video Syncs: {0}", (recvMessage.PayloadBuffer[0] & 0x01) >= 0x01);
						Console.WriteLine("Receiving MIDI Information: {0}", (recvMessage.PayloadBuffer[0] & 0x04) >= 0x01);
						SyncCardRxMessage.Return(recvMessage);
					}
					else
					{
						Trace.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: failed to get status data.");
					}
				}
			}
		} // requestgeneralstatusdata

		/// <summary>
		/// Prints the configuration data.
		/// </summary>
    public void PrintConfigData()
    {
			byte[] configData;
			// Menu 0 is requested first and then menu 48. Byte 0 of each reply is not printed. If
			// the second request fails, the first section has already been written to the console.
			if (!GetConfigData(0, out configData))
			{
				Console.WriteLine("Unable to get config data for {0}", m_serial);
				return;
			}

			Console.WriteLine("Config Data:");
			Console.WriteLine("Generator Standard: {0} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)", configData[1]);
			Console.WriteLine("Current Master Machine: {0} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)", configData[2]);
			Console.WriteLine("Timecode Generator Ref: {0} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)", configData[3]);

			if (!GetConfigData(48, out configData))
			{
				Console.WriteLine("Unable to get MIDI config data");
				return;
			}

			Console.WriteLine();

			Console.WriteLine("MIDI config data:");
			Console.WriteLine("Controller/Device: {0} (0 = Device, 1 = Controller)", configData[1]);
			Console.WriteLine("MTC Enable: {0} (0 = Off, 1 = MTC On)", configData[2]);
			Console.WriteLine("Full Position: {0} (0 = MTC Full, 1 = MTC Locate)", configData[3]);
		} // printconfigdata

    #region Callbacks

    /// <summary>
    /// The <code>CurrentMainStatusEventArgs</code> event is spawned when the requested main status is received.
    /// </summary>
    public event EventHandler<CurrentMainStatusEventArgs> ReceivedCurrentMainStatus;
    void OnMainStatus(SyncCardRxMessage message)
    {
      // Messages with an unexpected length are returned to the pool and dropped. Otherwise the
      // message is returned before the event is raised, so the event args must not rely on the
      // pooled buffer staying unchanged.
      if (message.PayloadLength != 5)
      {
        // discard message
        SyncCardRxMessage.Return(message);
        return;
      }
      CurrentMainStatusEventArgs obj = new CurrentMainStatusEventArgs(message.PayloadBuffer);
      SyncCardRxMessage.Return(message);
      // The delegate is copied to a local, so a handler that is removed on another thread between
      // the null check and the call cannot cause a null dereference.
      var evt = ReceivedCurrentMainStatus;
      if (evt != null)
      {
        evt(this, obj);
      }
    }

    /// <summary>
    /// The <code>ConfigDataEventArgs</code> event is spawned when the requested cofing data is received.
    /// </summary>
    public event EventHandler<ConfigDataEventArgs> ReceivedConfigData;
    void OnConfigData(SyncCardRxMessage message)
    {
      // Same pattern as OnMainStatus, except that the payload must be exactly 9 bytes.
      if (message.PayloadLength != 9)
      {
        // discard message
        SyncCardRxMessage.Return(message);
        return;
      }
      ConfigDataEventArgs obj = new ConfigDataEventArgs(message.PayloadBuffer);
      SyncCardRxMessage.Return(message);
      var evt = ReceivedConfigData;
      if (evt != null)
      {
        evt(this, obj);
      }
    }

    /// <summary>
    /// The <code>LastErrorMessageEventArgs</code> event is spawned when the requested last error message is received.
    /// </summary>
    public event EventHandler<LastErrorMessageEventArgs> ReceivedLastErrorMessage;
    void OnLastErrorMessage(SyncCardRxMessage message)
    {
      // Any non-empty payload is accepted here, because the error message has a variable length.
      if (message.PayloadLength < 1)
      {
        // discard message
        SyncCardRxMessage.Return(message);
        return;
      }
      LastErrorMessageEventArgs obj = new LastErrorMessageEventArgs(message.PayloadBuffer);
      SyncCardRxMessage.Return(message);
      var evt = ReceivedLastErrorMessage;
      if (evt != null)
      {
        evt(this, obj);
      }
    }

    /// <summary>
    /// The <code>TrackArmDataEventArgs</code> event is spawned when the requested MIDI track arm data is received.
    /// </summary>
    public event EventHandler<TrackArmDataEventArgs> ReceivedMidiTrackArmData;
    void OnMidiTrackArmData(SyncCardRxMessage message)
    {
      // Any payload of at least one byte is accepted and passed to TrackArmDataEventArgs.
      if (message.PayloadLength < 1)
      {
        // discard message
        SyncCardRxMessage.Return(message);
        return;
      }
      TrackArmDataEventArgs obj = new TrackArmDataEventArgs(message.PayloadBuffer);
      SyncCardRxMessage.Return(message);
      var evt = ReceivedMidiTrackArmData;
      if (evt != null)
      {
        evt(this, obj);
      }
    }

    /// <summary>
    /// The <code>GeneralStatusDataEventArgs</code> event is spawned when the requested general status data is received.
    /// </summary>
    public event EventHandler<GeneralStatusDataEventArgs> ReceivedGeneralStatusData;
    void OnGeneralStatusData(SyncCardRxMessage message)
    {
      // Exactly one byte is accepted, matching the single status byte that
      // RequestGeneralStatusData decodes.
      if (message.PayloadLength != 1)
      {
        // discard message
        SyncCardRxMessage.Return(message);
        return;
      }
      GeneralStatusDataEventArgs obj = new GeneralStatusDataEventArgs(message.PayloadBuffer);
      SyncCardRxMessage.Return(message);
      var evt = ReceivedGeneralStatusData;
      if (evt != null)
      {
        evt(this, obj);
      }
    }

    /// <summary>
    /// The <code>RawDataEventArgs</code> event is spawned when the requested RS422 data is received.
    /// </summary>
    public event EventHandler<RawDataEventArgs> ReceivedRawRs422Data;
    void OnRawRs422Data(SyncCardRxMessage message)
    {
      // Raw RS422 data is accepted at any length of one byte or more.
      if (message.PayloadLength < 1)
      {
        // discard message
        SyncCardRxMessage.Return(message);
        return;
      }
      RawDataEventArgs obj = new RawDataEventArgs(message.PayloadBuffer);
      SyncCardRxMessage.Return(message);
      var evt = ReceivedRawRs422Data;
      if (evt != null)
      {
        evt(this, obj);
      }
    }

    /// <summary>
    /// The <code>QuarterFrameTimingEventArgs</code> event is spawned when the requested quarter frame timing is received.
    /// </summary>
    public event EventHandler<QuarterFrameTimingEventArgs> ReceivedQuarterFrameTimingData;
    void OnQuarterFrameTimingData(SyncCardRxMessage message)
    {
      // Quarter-frame timing must be exactly one byte; anything else is returned to the pool and
      // dropped.
      if (message.PayloadLength != 1)
      {
        // discard message
        SyncCardRxMessage.Return(message);
        return;
      }
      QuarterFrameTimingEventArgs obj = new QuarterFrameTimingEventArgs(message.PayloadBuffer);
      SyncCardRxMessage.Return(message);
      var evt = ReceivedQuarterFrameTimingData;
      if (evt != null)
      {
        evt(this, obj);
      }
    }

    /// <summary>
    /// The <code>CurrentCoreStatusEventArgs</code> event is spawned when the requested core status is received.
    /// </summary>
    public event EventHandler<CurrentCoreStatusEventArgs> ReceivedCurrentCoreStatus;
    void OnCoreStatus(SyncCardRxMessage message)
    {
      // Core status must be exactly 5 bytes, the same layout RequestCoreStatus reads: two
      // big-endian ushorts followed by a status byte.
      if (message.PayloadLength != 5)
      {
        // discard message
        SyncCardRxMessage.Return(message);
        return;
      }
      CurrentCoreStatusEventArgs obj = new CurrentCoreStatusEventArgs(message.PayloadBuffer);
      SyncCardRxMessage.Return(message);
      var evt = ReceivedCurrentCoreStatus;
      if (evt != null)
      {
        evt(this, obj);
      }
    }

    /// <summary>
    /// The <code>SystemCommandEventArgs</code> event is spawned when the requested raw system command is received.
    /// </summary>
    public event EventHandler<SystemCommandEventArgs> ReceivedSystemCommand;
    void OnSystemCommand(SyncCardRxMessage message)
    {
      // A system command must be exactly one byte; other lengths are dropped.
      if (message.PayloadLength != 1)
      {
        // discard message
        SyncCardRxMessage.Return(message);
        return;
      }
      SystemCommandEventArgs obj = new SystemCommandEventArgs(message.PayloadBuffer);
      SyncCardRxMessage.Return(message);
      var evt = ReceivedSystemCommand;
      if (evt != null)
      {
        evt(this, obj);
      }
    }

    /// <summary>
    /// FirmwareUpdate creates a new instance after each acknowledged block. ProgressPercent runs
    /// from 0 to 100, and 100 is reported only after the last block. A 16-byte block of a
    /// 131072-byte image rounds down to 0.
    /// </summary>
    public class SyncCardFirmwareUpdateProgressEventArgs : EventArgs
    {
      int progressPercent;
      public SyncCardFirmwareUpdateProgressEventArgs()
      {
      }

      public int ProgressPercent
      {
        get { return progressPercent; }
        set { progressPercent = value; }
      }
    }



    #endregion Callbacks
  } // class syncCard
}
