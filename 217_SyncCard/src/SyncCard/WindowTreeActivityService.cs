/*
 * Controls a sync card over a serial connection: the class owns GPIO, MIDI and timecode port
 * objects, sends requests through the connection held in base.userDataCount, and turns messages
 * arriving from the card into events. ConnectCondition must run before the instance methods can
 * reach the card, because it stores the connection and serial, maps each incoming message id to a
 * handler and pushes initial settings. Outgoing exchanges are serialized by locking
 * base.dataCollection, and the generatorHandle flag makes the guarded send methods refuse while
 * firmware download mode is active. The static UnregisterPartition drives a freshly found card
 * into main program mode (status 2) by polling core status, resetting and re-enabling as needed.
 * NavigatePane streams a firmware file in 16-byte chunks, bracketed by EnterFirmwareUpdateMode and
 * FinishProgramDownload, and reports progress through a nested EventArgs type.
 */
namespace SyncCard
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading;
    using PRIRORA.SyncCard.Gpi;
    using PRIRORA.SyncCard.Midi;
    using PRIRORA.Severity;
    using PRIRORA.SerialFramework;
    using PRIRORA.SyncCard;
    using PRIRORA.SyncCardInterface;
    using PRIRORA.UtilsLib;
    using Timecode = PRIRORA.SyncCard.TimecodePort;

    #region Internal Class WindowTreeActivityService: sync card
    /// <summary>
    ///   Service to control sync card
    /// </summary>
    internal class WindowTreeActivityService
        : FormServiceActivityService, IProvidesPortComms
    {
        #region --Constructors and Destructors----------------------------------

        /// <summary>
        ///   Initializes a new instance of the SyncCard.WindowTreeActivityService class.
        /// </summary>
        /// <param name="categoryHeader">Trace category header</param>
        public WindowTreeActivityService(string categoryHeader)
            : base(categoryHeader)
        {
            // Register Gpi port message handlers
            UnregisterReference = new GpioPort(this);

            // Register Midi port message handlers
            UpdateEmulator = new MidiPort(this);

            // Register Timecode port message handlers
            ChangeDomain = new Timecode(this);
        }

        #endregion Constructors and Destructors

        #region --Fields and Variables------------------------------------------

        /// <summary>
        ///   Severity trace source SyncCard
        /// </summary>
        protected static readonly SeverityTraceSource categoryHeader = new SeverityTraceSource("SyncCard");

        /// <summary>
        ///   Severity trace source SyncCard(info)
        /// </summary>
        protected static readonly SeverityTraceSource containerInstance = new SeverityTraceSource("SyncCard(info)", SourceLevels.Information);

        /// <summary>
        ///   GPIO port
        /// </summary>
        private GpioPort gpioPort;

        /// <summary>
        ///   MIDI port
        /// </summary>
        private MidiPort midiPort;

        /// <summary>
        ///   Timecode port
        /// </summary>
        private Timecode timecodePort;

        #endregion Fields and Variables

        #region --Public properties (arrange alphabetically)--------------------

        /// <summary>
        ///   Gets or sets Gpi port
        /// </summary>
        internal GpioPort UnregisterReference
        {
            // Reads through this property check that the backing field is non-null before
            // returning it; the constructor assigns all three port fields, so a null here can only
            // come from a later set.
            get 
            {
                PriroraAssert.Assert(this.gpioPort != null);
                return this.gpioPort; 
            }
            // Setting does no check, so a null stored here is only caught on the next read through
            // the getter.
            set { this.gpioPort = value; }
        }

        /// <summary>
        ///   Gets or sets Midi port
        /// </summary>
        public MidiPort UpdateEmulator
        {
            get 
            {
                PriroraAssert.Assert(this.midiPort != null);
                return this.midiPort; 
            }
            // Same pattern as the GPIO property: the setter stores anything, and the getter
            // asserts on read.
            set { this.midiPort = value; }
        }

        /// <summary>
        ///   Gets or sets Timecode port
        /// </summary>
        public Timecode ChangeDomain
        {
            get 
            {
                PriroraAssert.Assert(this.timecodePort != null);
                return this.timecodePort; 
            }
            // Same pattern as the other two port properties; ConnectCondition and PublishContext
            // read this property many times, so the assert runs on each access.
            set { this.timecodePort = value; }
        }
        #endregion Public properties

        #region --Public methods (arrange alphabetically)-----------------------

        /// <summary>
        ///   Show the values in a service instance
        /// </summary>
        /// <param name="categoryHeader">Prefix to add</param>
        public override void PublishContext(string categoryHeader)
        {
            // Base values print first, then each port under its own heading with two extra spaces
            // of indent; with a prefix of two spaces, the heading starts at two spaces and the
            // port lines at four.
            base.PublishContext(categoryHeader);

            Console.WriteLine(String.Format("{0}Timecode port:", categoryHeader));
            this.ChangeDomain.Show(categoryHeader + "  ");

            Console.WriteLine(String.Format("{0}Midi port:", categoryHeader));
            this.UpdateEmulator.Show(categoryHeader + "  ");

            Console.WriteLine(String.Format("{0}GPIO port:", categoryHeader));
            this.UnregisterReference.Show(categoryHeader + "  ");
        }

        /// <summary>
        ///   Reset the connection
        /// </summary>
        public void RemoveAspect()
        {
            // Delegates straight to the connection object, with no lock, no online check and no
            // download-mode check, unlike the send methods below.
            base.userDataCount.RegisterNetwork();
        }

        /// <summary>
        ///   Send a message to hardware
        /// </summary>
        /// <param name="messageToSend">Message to send</param>
        /// <returns>True if the message was sent, false if not</returns>
        public bool SendMessageToHardware(SyncCardTxMessage messageToSend)
        {
            // The null check runs before the lock is taken, so a null message throws without
            // waiting on other senders.
            if (messageToSend == null)
            {
                throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
            }

            // base.dataCollection is the same object that the other methods lock as
            // this.dataCollection, so every send, request and firmware step in this class is
            // serialized on one monitor.
            lock (base.dataCollection)
            {
                // The result is false while generatorHandle is set (download mode) and false when
                // ListActivity is false; only otherwise is Send called, and its result is
                // returned. The && short-circuits, so Send is never reached for an offline card.
                return this.generatorHandle ? false : this.ListActivity && base.userDataCount.Send(messageToSend);
            }
        }

        /// <summary>
        ///   Send a message to hardware
        /// </summary>
        /// <param name="messageToSend">Message to send</param>
        /// <returns>True if the message was sent, false if not</returns>
        bool IProvidesPortComms.SendMessageWithAckToHardware(SyncCardTxMessage messageToSend)
        {
            if (messageToSend == null)
            {
                throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
            }

            lock (this.dataCollection)
            {
                // Same gating as SendMessageToHardware, but the message goes out through
                // QuoteContext, the acknowledged-send path behind this interface member.
                return this.generatorHandle
                    ? false
                    : this.ListActivity && this.userDataCount.QuoteContext(messageToSend);
            }
        }

        /// <summary>
        ///   Send a message and wait for a response 
        /// </summary>
        /// <param name="messageToSend">Message to send</param>
        /// <param name="expectedResponseId">Expected response id</param>
        /// <returns>Response message if received, null if not</returns>
        SyncCardRxMessage IProvidesPortComms.SendMessageToHardwareAndAwaitResponse(SyncCardTxMessage messageToSend,
                                                                               byte expectedResponseId)
        {
            if (messageToSend == null)
            {
                throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
            }

            lock (this.dataCollection)
            {
                // Returns null instead of throwing during download mode, so a caller cannot tell a
                // blocked request from one that got no response.
                if (this.generatorHandle)
                {
                    return null;
                }

                // DeleteReference gets the request and the id of the reply to match, and returns
                // the reply or null; an offline card also yields null.
                return this.ListActivity ? this.userDataCount.DeleteReference(messageToSend, expectedResponseId) : null;
            }
        }

        #endregion Public methods

        #region --Internal methods (arrange alphabetically)---------------------

        /// <summary>
        ///   Setup connection to a sync card - when a connection is established
        /// </summary>
        /// <param name="connection">Serial connection</param>
        /// <param name="serial">Serial number</param>
        internal void ConnectCondition(NetworkOptionsActivityService connection, string serial)
        {
            // The whole setup runs under the send lock, so no other method can reach the card
            // until the handlers are registered and the default timecode source is sent.
            lock (this.dataCollection)
            {
                // userDataCount must be assigned first because every later request in this method,
                // including the version queries and the EEPROM write, goes through it.
                this.userDataCount = connection;
                this.previousNode = serial;

                ((TraceSource)containerInstance).TraceEvent(TraceEventType.Information, 0, String.Format("Connecting to sync card {0}", this.DisposeProject));

                // Turn off video syncs
                this.UnregisterReference.RequestGpiData(false);

                // Setup firmware updater
                Singleton<SyncCardManager>.Instance.SyncCardFirmwareUpdater.QuoteOptions = this.RegisterNetwork();

                // Setup core firmware updater
                Singleton<SyncCardManager>.Instance.SyncCardCoreFirmwareUpdater.LoadActivity = this.RequestCoreStatusVersion();

                // Turn the MIDI timecode off
                this.ChangeDomain.WriteMidiTimecodeEnableToEeprom(MidiTimeCodeEnableDisable.Disable);
               
                // Register message handlers
                // Main Status is the version information
                connection.DisconnectSolution(0x80, this.ProcessCurrentMainStatus);

                // ConfigData - timcode source, type etc - this is the CONFIGURATION REQUEST message
                connection.DisconnectSolution(0x81, this.ProcessConfigData);

                // GPIO port
                connection.DisconnectSolution(0x82, this.UnregisterReference.ProcessGpioData);

                // Timecode port
                connection.DisconnectSolution(0x83, this.ChangeDomain.ExitTreeNode);
                // Each call binds one incoming message id to a handler: 0x83 to 0x86, 0x88, 0x89,
                // 0x90 and 0x93 go to the timecode port, 0x82 to the GPIO port, 0x8A and 0x8D to
                // the MIDI port, and the rest to this class's Process methods.
                connection.DisconnectSolution(0x84, this.ChangeDomain.UnregisterReference);
                connection.DisconnectSolution(0x85, this.ChangeDomain.UpdateEmulator);
                connection.DisconnectSolution(0x86, this.ChangeDomain.ChangeDomain);
                // 0x87 is also the reply id that TestOptions waits for after sending 0x27.
                connection.DisconnectSolution(0x87, this.ProcessLastErrorMessage);    // LAST_ERROR_MESSAGE
                connection.DisconnectSolution(0x88, this.ChangeDomain.RemoveAspect);
                connection.DisconnectSolution(0x89, this.ChangeDomain.ConnectCondition);
                connection.DisconnectSolution(0x8A, this.UpdateEmulator.IncreaseWindow);
                // 0x8B is also the reply id that ToggleCommand waits for after sending 0x2B.
                connection.DisconnectSolution(0x8B, this.ProcessGeneralStatusData);
                connection.DisconnectSolution(0x8D, this.UpdateEmulator.DeployDockingPane);
                connection.DisconnectSolution(0x90, this.ChangeDomain.QuoteView);
                connection.DisconnectSolution(0x91, this.ProcessRawData);
                connection.DisconnectSolution(0x93, this.ChangeDomain.UnregisterPartition);
                // 0xF0 is the reply id that RequestCoreStatus and FinishProgramDownload wait for,
                // so core status replies share this handler's id.
                connection.DisconnectSolution(0xF0, this.ProcessCurrentCoreStatus);
                // 0xFF is the reply id awaited after the download-mode request and after each
                // firmware chunk; ProcessSystemCommand accepts only a one-byte payload.
                connection.DisconnectSolution(0xFF, this.ProcessSystemCommand);
                // Set only after every handler is registered, so ids with no handler, such as 0x8C
                // or 0x92, fall under this flag.
                connection.WarnOnUnhandledMessage = true;

                // Send default timecode source
                this.ChangeDomain.SendTimecodeSource(SyncCardConstants.DefaultTimecodeSource);
            }
        }

        /// <summary>
        ///   Start the sync card.
        ///   Get status to see that it is OK, reset if needed, then enter main program mode if needed
        /// </summary>
        /// <param name="connection">Serial connection</param>
        /// <returns>True if the sync card started OK</returns>
        internal static bool UnregisterPartition(NetworkOptionsActivityService connection)
        {
            // Make sure we are in main program
            ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting core status");
            // RequestCoreStatusStatus yields 0xFF when no reply arrives, so a silent card is
            // treated as being in an unknown mode from here on.
            byte cardMode = RequestCoreStatusStatus(connection);

            // A card already in mode 2 at startup is reset first and given one second before
            // status is read again, so even a card already in main program mode goes through a
            // reset.
            if (cardMode == 2)
            {
                ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Warning, 0, "StartSyncCard: Resetting card as in main program mode at startup.");

                // A failed reset send ends startup at once; there is no retry on this path.
                if (!ResetCard(connection))
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                Thread.Sleep(1000);
            }

            // Second read after the optional reset; a card that was in mode 2 and was reset is
            // expected to report something other than 2 here.
            cardMode = RequestCoreStatusStatus(connection);

            // Worked paths: mode 0 skips the error trace, sends the enable and re-reads; 0xFF or
            // any other value logs an error and then also tries the enable.
            if (cardMode != 2)
            {
                ((TraceSource)categoryHeader).TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    String.Format("StartSyncCard: Card in mode {0} not main program. Trying to enter main program mode.", cardMode));

                // Only mode 0, the download mode named in the comment below, is treated as normal
                // here; other values are logged as errors but do not stop the attempt.
                if (cardMode != 0)
                {
                    // Card is not in main program or download mode - fault
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, String.Format("StartSyncCard: Sync card in mode {0} when discovered.", cardMode));
                }

                // A failed enable is not fatal here; cardMode keeps its old value, which is not 2,
                // so the block below resets the card.
                if (!EnableMainProgram(connection))
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to enable main program mode. Will try resetting card.");
                }
                else
                {
                    // Status is re-read only after a successful enable, and its value decides
                    // whether the reset block below runs.
                    cardMode = RequestCoreStatusStatus(connection);
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Verbose, 0, String.Format("StartSyncCard: Status is {0} after enabling main program mode.", cardMode));
                }
            }

            // Last recovery pass: reset, wait, enable, then check once more. Any failure in this
            // block returns false with no further retries.
            if (cardMode != 2)
            {
                ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, String.Format("StartSyncCard: Resetting card as not in main program mode (in mode {0}).", cardMode));
                if (!ResetCard(connection))
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                // EnableMainProgram also sleeps one second after sending, so this path waits about
                // two seconds plus the request times before the final check.
                Thread.Sleep(1000);
                ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Enabling main program mode");
                if (!EnableMainProgram(connection))
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed trying to enable main program mode after reset.");
                    return false;
                }

                cardMode = RequestCoreStatusStatus(connection);

                // After a reset and enable, anything but 2 is final.
                if (cardMode != 2)
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, String.Format("StartSyncCard: Sync card not in Main Program mode after reset. Mode is {0}", cardMode));
                    return false;
                }
            }

            ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting main status.");
            // Confirmation uses the main status exchange (0x20, reply 0x80) rather than core
            // status; RequestMainStatusStatus gives 0xFF on no reply, which also fails this check.
            if (RequestMainStatusStatus(connection) != 2)
            {
                ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Sync card not in Main Program mode when requesting main status.");
                return false;
            }

            ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Information, 0, "StartSyncCard: Started OK...");
            // true means both the core status and the main status reported mode 2.
            return true;
        }

        /// <summary>
        ///   Put sync card into download mode
        /// </summary>
        /// <returns>True if successful, false if not</returns>
        private bool EnterFirmwareUpdateMode()
        {
            // Holding the send lock for the whole switch keeps other requests out during the
            // reset, the two-second wait and the mode request.
            lock (this.dataCollection)
            {
                // Check the card is online
                if (!this.ListActivity)
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Card not online.");
                    return false;
                }

                // Disable syncs
                this.DeployComponent();

                // The call just above goes through DeployComponent, which takes the same lock
                // again; C# Monitor locks are re-entrant, so this does not deadlock. Setting
                // generatorHandle here makes the guarded send methods refuse from now until
                // FinishProgramDownload or the failure path below clears it, even after this lock
                // is released.
                this.generatorHandle = true;

                // The connection's AllocateTemplate is followed by a fixed two-second pause before
                // the download request goes out.
                base.userDataCount.AllocateTemplate();     // Reset
                Thread.Sleep(2000);
                // Request 0x72 carries no payload; every outgoing message in this class is
                // finished with End before it is sent.
                SyncCardTxMessage buffer = SyncCardTxMessage.Allocate(0x72);
                buffer.End();

                // The reply is matched on id 0xFF, the same id used for the per-chunk
                // acknowledgements in NavigatePane.
                SyncCardRxMessage response = base.userDataCount.DeleteReference(buffer, 0xFF);

                // The request goes back to its pool right after the exchange, and the response
                // goes back once its first byte has been read; neither is used after Return.
                SyncCardTxMessage.Return(buffer);
                if (response != null)
                {
                    // Acceptance needs a non-null payload, a non-zero length and a first byte of
                    // 1; the checks short-circuit, so an empty payload is never indexed.
                    bool accepted = (response.PayloadBuffer != null) && (response.PayloadLength != 0) && (response.PayloadBuffer[0] == 1);
                    SyncCardRxMessage.Return(response);
                    if (accepted)
                    {
                        return true;
                    }

                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Bad response to download mode request.");
                }
                else
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
                }

                // On failure the card leaves download mode again, as FinishProgramDownload does.
                base.userDataCount.InsertVector();
                // Clearing the flag reopens the guarded send methods; UnregisterResource then
                // sends the main-program enable and sleeps a second, all still inside this lock.
                this.generatorHandle = false;
                this.UnregisterResource();
                // On this path the card has been sent back toward main program mode, so callers do
                // not need to call FinishProgramDownload after a false result.
                return false;
            }
        }

        /// <summary>
        ///   End firmware update mode after download
        /// </summary>
        /// <returns>True if successful, false if not</returns>
        private bool FinishProgramDownload()
        {
            // An offline card returns false without clearing generatorHandle, so the flag stays
            // set until another exit path clears it.
            lock (this.dataCollection)
            {
                // Check the card is online
                if (!this.ListActivity)
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "FinishProgramDownload: Card not online.");
                    return false;
                }

                // retVal becomes true only when a core status reply arrives; the reported status
                // value does not affect the result.
                bool retVal = false;

                // Request 0x74 is answered with id 0xF0, the same reply id the core status request
                // uses.
                SyncCardTxMessage buffer = SyncCardTxMessage.Allocate(0x74);
                buffer.End();

                SyncCardRxMessage response = base.userDataCount.DeleteReference(buffer, 0xF0);

                SyncCardTxMessage.Return(buffer);
                if (response != null)
                {
                    // The reply is read in order as a big-endian 16-bit revision, a big-endian
                    // 16-bit build date and a status byte, the five-byte layout
                    // ProcessCurrentCoreStatus requires.
                    ushort revision = response.GetUShortBigEndian();
                    ushort buildDate = response.GetUShortBigEndian();
                    byte status = response.GetByte();
                    SyncCardRxMessage.Return(response);
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Information, 0,
                        "FinishProgramDownload: Core status after download for " +
                        String.Format("{0}: Revision:{1:x} Build date:{2:x}", base.userDataCount.Serial, revision,
                            buildDate) +
                        String.Format(" Status:{0:x}", status));
                    
                    retVal = true;
                }

                // This cleanup runs whether or not a reply arrived: download mode is left through
                // the connection, the send flag is cleared, and main program mode is enabled.
                base.userDataCount.InsertVector();
                this.generatorHandle = false;
                this.UnregisterResource();

                // The card is sent back toward main program mode even when false is returned here,
                // as long as the online check passed.
                return retVal;
            }
        }

        /// <summary>
        ///   Firmware update sync card
        /// </summary>
        /// <param name="path">Path to firmware file</param>
        /// <param name="progressHandler">Progress event handler</param>
        /// <returns>True if successful, false if not.</returns>
        internal bool NavigatePane(string path, EventHandler<TreeNodeResolverActivityService> progressHandler)
        {
            // The lock is held for the whole update; EnterFirmwareUpdateMode and
            // FinishProgramDownload take it again re-entrantly, so no other request can slip in
            // between chunks.
            lock (this.dataCollection)
            {
                // Check the card is online
                if (!this.ListActivity)
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Card not online.");
                    // An offline card is rejected before the file is read or the card is touched.
                    return false;
                }

                ((TraceSource)containerInstance).TraceEvent(TraceEventType.Information, 0, String.Format("SyncCard: FirmwareUpdate: Starting update firmware from file \"{0}\"", path));

                // Read the file
                byte[] data;

                // Any exception from reading the file, such as a missing path or denied access, is
                // logged and returns false before the card changes mode.
                try
                {
                    data = File.ReadAllBytes(path);
                }
                catch (Exception ex)
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, String.Format("FirmwareUpdate: Reading firmware file failed with {0}", ex));
                    return false;
                }

                // success stays false unless download mode was entered, every chunk was
                // acknowledged and the finish exchange got a reply. The size check below accepts
                // up to 131072 bytes, so a file of exactly 128 KiB is programmed; an empty file
                // also passes, and then the loop sends nothing and only the enter and finish
                // exchanges run.
                bool success = false;

                ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Information, 0, String.Format("FirmwareUpdate: Read in {0} bytes", data.Length));

                // Check the size
                if (data.Length <= 131072)
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: The firmware looks OK");

                    // Put the sync card in download mode
                    if (this.EnterFirmwareUpdateMode())
                    {
                        ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Information, 0,
                            "FirmwareUpdate: Entered download mode OK... Sending data...");

                        // Send the firmware
                        int pos = 0;
                        // acksOk records whether every chunk so far got a positive
                        // acknowledgement; it is also combined into the final result.
                        bool acksOk = true;
                        // Chunks are sent strictly one at a time: each waits for its
                        // acknowledgement before the next is built.
                        while (pos < data.Length)
                        {
                            // Chunk sizing: a 40-byte file goes out as 16 bytes at position 0, 16
                            // at position 16 and 8 at position 32.
                            int len = data.Length - pos;
                            if (len > 16)
                            {
                                len = 16;
                            }

                            SyncCardTxMessage buffer = SyncCardTxMessage.Allocate(0x73);
                            // len is at most 16 here, so the byte cast keeps its value.
                            buffer.AddBuffer(data, pos, (byte)len);
                            buffer.End();
                            ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Verbose, 0,
                                String.Format("FirmwareUpdate: Send data position:{0} length:{1}", pos, len) + String.Format(" data:{0}", buffer));

                            // Environment.TickCount is in milliseconds; the difference is only
                            // used in the verbose acknowledgement trace.
                            int requestStartTime = Environment.TickCount;
                            // The acknowledgement is matched on reply id 0xFF; a null result means
                            // no matching reply came back.
                            SyncCardRxMessage response = base.userDataCount.DeleteReference(buffer, 0xFF);
                            SyncCardTxMessage.Return(buffer);
                            // A missing or negative acknowledgement is logged, fails the update
                            // and stops the transfer.
                            if (response == null)
                            {
                                ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0,
                                        String.Format("FirmwareUpdate: Failed to get data ack at position:{0}", pos) + String.Format(" length:{0}", len));
                                acksOk = false;
                            }
                            else
                            {
                                // Length is checked before PayloadBuffer[0] is read, so an empty
                                // acknowledgement never indexes the buffer.
                                if (response.PayloadLength == 0)
                                {
                                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0,
                                            String.Format("FirmwareUpdate: Got empty data ack at position:{0} ", pos) + String.Format("length:{0}", len));
                                    acksOk = false;
                                }
                                else if (response.PayloadBuffer[0] != 1)
                                {
                                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Unexpected data ack value:" + 
                                        String.Format("{0:x} at position:{1} ", response.PayloadBuffer[0], pos) + String.Format("length:{0}", len));
                                    acksOk = false;
                                }
                                else if (response.PayloadBuffer[0] == 1)
                                {
                                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Verbose, 0,
                                            String.Format("FirmwareUpdate: Got ack for position:{0}", pos) + String.Format(" length:{0} after {1}", len,
                                            Environment.TickCount - requestStartTime));
                                }
                            }

                            // The response goes back to its pool after it is inspected, whichever
                            // of the three outcomes occurred.
                            if (response != null)
                            {
                                SyncCardRxMessage.Return(response);
                            }

                            // The loop stops after the first failed chunk; pos is not advanced and
                            // no progress event fires for it.
                            if (!acksOk)
                            {
                                break;
                            }

                            // pos advances by the bytes just acknowledged, so after the last chunk
                            // it equals data.Length and the loop ends.
                            pos += len;

                            // Progress is raised only when a handler was passed, after each
                            // acknowledged chunk and under the send lock, so handlers run while
                            // other senders wait.
                            if (progressHandler != null)
                            {
                                // The float division avoids integer truncation: for 40 bytes,
                                // progress goes 40, 80, 100 after the three chunks.
                                progressHandler(
                                    this,
                                    new TreeNodeResolverActivityService()
                                    {
                                        ProgressPercent = (int)((((float)pos) / ((float)data.Length)) * 100.0f)
                                    });
                            }

                            // The 10 ms pause adds up with size: 131072 bytes is 8192 chunks, or
                            // about 82 seconds of sleeping alone.
                            Thread.Sleep(10);
                        }

                        ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: All data sent.");

                        // FinishProgramDownload sits on the left of && so it runs even after a
                        // failed acknowledgement, taking the card out of download mode; acksOk
                        // then decides the result.
                        success = this.FinishProgramDownload() && acksOk;

                        if (success)
                        {
                            ((TraceSource)containerInstance).TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Programming finished OK.");
                        }
                        else
                        {
                            ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Programming failed to finish...");
                        }
                    }
                    else
                    {
                        ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Failed to put card into download mode.");
                    }
                }
                else
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Firmware longer than 128k so not programming...");
                }

                // false is returned for an oversized file, a failed mode switch, a failed chunk or
                // a failed finish exchange.
                return success;
            }
        }

        /// <summary>
        ///   Request main status including version and card status
        /// </summary>
        /// <param name="connection">Serial connection</param>
        /// <param name="version">Version</param>
        /// <param name="buildDate">Build date</param>
        /// <param name="status">Status</param>
        /// <returns>True if the request was successful</returns>
        private static bool RequestMainStatus(
            NetworkOptionsActivityService connection, out ushort version, out ushort buildDate, out byte status)
        {
            // When the connection reports DisconnectPath (the state ResetCard logs as updating
            // firmware), no request is sent and the failure values below are returned.
            if (!connection.DisconnectPath)
            {
                // Request 0x20 is answered with id 0x80, the id ConnectCondition also binds to
                // ProcessCurrentMainStatus.
                SyncCardTxMessage buffer = SyncCardTxMessage.Allocate(0x20);
                buffer.End();
                SyncCardRxMessage response = connection.DeleteReference(buffer, 0x80);
                SyncCardTxMessage.Return(buffer);

                if (response != null)
                {
                    // Fields are read in order: big-endian 16-bit version, big-endian 16-bit build
                    // date, then a status byte.
                    version = response.GetUShortBigEndian();
                    buildDate = response.GetUShortBigEndian();
                    status = response.GetByte();
                    SyncCardRxMessage.Return(response);
                    return true;
                }
            }

            // Failure values: version 0, build date 0 and status 0xFF, unlike RequestCoreStatus,
            // which leaves status at 0 on failure.
            version = 0;
            buildDate = 0;
            status = 0xFF;
            return false;
        }

        /// <summary>
        ///   Request just the card status
        /// </summary>
        /// <param name="connection">Serial connection</param>
        /// <returns>Card status, or 0xFF for unknown or not available</returns>
        private static byte RequestMainStatusStatus(NetworkOptionsActivityService connection)
        {
            ushort version, buildDate;
            byte status;
            // The status comes back only when the exchange succeeded; otherwise the caller gets
            // 0xFF, which UnregisterPartition treats as not mode 2.
            return RequestMainStatus(connection, out version, out buildDate, out status) ? status : (byte)0xFF;
        }

        /// <summary>
        ///   Request just the version from the main status
        /// </summary>
        /// <returns>Version, or 0 if not available</returns>
        public ushort RegisterNetwork()
        {
            // ConnectCondition calls this while already holding the same lock, which the
            // re-entrant monitor allows.
            lock (this.dataCollection)
            {
                // Check that the card is there
                if (!this.ListActivity)
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "RequestMainStatusVersion: Card not online.");
                    return 0;
                }

                // Request the card status
                ushort version, buildDate;
                byte status;
                // 0 is returned both when the card does not answer and when it is offline, so 0
                // cannot be told apart from a real version of 0.
                return RequestMainStatus(this.userDataCount, out version, out buildDate, out status) ? version : (ushort)0;
            }
        }

        /// <summary>
        ///   Show the main status for the implicit connection
        /// </summary>
        public void AllocateTemplate()
        {
            // A failed request prints nothing; only the offline case is traced.
            lock (this.dataCollection)
            {
                // Check that the card is there
                if (!this.ListActivity)
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "ShowMainStatus: Card not online.");
                    return;
                }

                // Request the main status
                ushort version, buildDate;
                byte status;
                if (RequestMainStatus(this.userDataCount, out version, out buildDate, out status))
                {
                    // The x4 and x2 formats pad with zeros, so a version of 18 prints as 0x0012
                    // and a status of 2 as 0x02.
                    Console.WriteLine("GetMainStatus for {0}: Rev 0x{1:x4} Build 0x{2:x4} Status 0x{3:x2}", this.userDataCount.Serial, version, buildDate, status);
                }
            }
        }

        /// <summary>
        ///   Request core status including version, build date, and status
        /// </summary>
        /// <param name="connection">Serial connection</param>
        /// <param name="revision">Revision</param>
        /// <param name="buildDate">Build date</param>
        /// <param name="status">Status</param>
        /// <returns>True if the request was successful, false if not</returns>
        private static bool RequestCoreStatus(
            NetworkOptionsActivityService connection, out ushort revision, out ushort buildDate, out byte status)
        {
            // The out values are set first so that the no-reply path returns zeros; unlike
            // RequestMainStatus there is no DisconnectPath check, so this request goes out in any
            // mode.
            revision = 0;
            buildDate = 0;
            status = 0;

            // Request 0x70 is answered with id 0xF0.
            SyncCardTxMessage buffer = SyncCardTxMessage.Allocate(0x70);
            buffer.End();

            SyncCardRxMessage response = connection.DeleteReference(buffer, 0xF0);

            SyncCardTxMessage.Return(buffer);
            if (response != null)
            {
                // Same five-byte layout as the main status: two big-endian 16-bit values, then the
                // status byte.
                revision = response.GetUShortBigEndian();
                buildDate = response.GetUShortBigEndian();
                status = response.GetByte();
                SyncCardRxMessage.Return(response);
                return true;
            }

            return false;
        }

        /// <summary>
        ///   Request just the core status
        /// </summary>
        /// <param name="connection">Serial connection</param>
        /// <returns>Status, 0xFF if no response received</returns>
        private static byte RequestCoreStatusStatus(NetworkOptionsActivityService connection)
        {
            ushort revision, buildDate;
            byte status;

            // The bool from RequestCoreStatus decides the result, so the 0 status left on failure
            // is never returned; callers see 0xFF instead.
            if (RequestCoreStatus(connection, out revision, out buildDate, out status))
            {
                ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Verbose, 0, String.Format("RequestCoreStatusStatus: Got status {0}", status));
                return status;
            }

            return 0xFF;
        }

        /// <summary>
        ///   Request just the version number from the core firmware
        /// </summary>
        /// <returns>Version, 0 if no response was received</returns>
        private ushort RequestCoreStatusVersion()
        {
            // Called from ConnectCondition under the same lock to give the core firmware updater
            // its starting version.
            lock (this.dataCollection)
            {
                // Check that the card is there
                if (!this.ListActivity)
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "RequestCoreStatusVersion: Card not online.");
                    return 0;
                }

                // Request the core status
                ushort version, buildDate;
                byte status;
                // 0 is returned for offline and for no reply alike.
                if (RequestCoreStatus(this.userDataCount, out version, out buildDate, out status))
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Verbose, 0, String.Format("RequestCoreStatusVersion: Got version {0}", version));
                    return version;
                }

                return 0;
            }
        }

        /// <summary>
        ///   Show the core status for the implicit connection
        /// </summary>
        public void DeleteReference()
        {
            // Same shape as AllocateTemplate, but with the core status exchange and unpadded hex
            // in the printout.
            lock (this.dataCollection)
            {
                // Check that the card is there
                if (!this.ListActivity)
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "ShowCoreStatus: Card not online.");
                    return;
                }

                // Request the core status
                ushort version, buildDate;
                byte status;
                if (RequestCoreStatus(this.userDataCount, out version, out buildDate, out status))
                {
                    Console.WriteLine("GetCoreStatus for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}", this.userDataCount.Serial, version, buildDate, status);
                }
            }
        }

        /// <summary>
        ///   Reset the card
        /// </summary>
        /// <param name="connection">Serial connection to card</param>
        /// <returns>True if the card was reset, false if not</returns>
        private static bool ResetCard(NetworkOptionsActivityService connection)
        {
            // A null connection is reported as a failure; DeployComponent relies on this because
            // it passes userDataCount without checking it.
            if (connection == null)
            {
                ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "ResetCard: Connection null.");
                return false;
            }

            // A reset is refused while the connection reports DisconnectPath, which the trace
            // calls updating firmware.
            if (connection.DisconnectPath)
            {
                ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "ResetCard: Cannot reset because updating firmware.");
                return false;
            }

            // Request 0x75 is sent with Send and no reply is awaited, so true only means the send
            // succeeded, not that the card restarted.
            SyncCardTxMessage buffer = SyncCardTxMessage.Allocate(0x75);
            buffer.End();
            bool retVal = connection.Send(buffer);
            SyncCardTxMessage.Return(buffer);
            return retVal;
        }

        /// <summary>
        ///   Reset the card
        /// </summary>
        /// <returns>True if the card was reset, false if not</returns>
        public bool DeployComponent()
        {
            // No online check and no download-mode check happen here; EnterFirmwareUpdateMode
            // calls this before it sets generatorHandle and ignores the result.
            lock (this.dataCollection)
            {
                return ResetCard(this.userDataCount);
            }
        }

        /// <summary>
        ///   Reset eeprom
        /// </summary>
        /// <returns>True if reset, false if not</returns>
        public bool ResolveDatabase()
        {
            // EEPROM reset is sent only when the card is online and not in download mode.
            lock (this.dataCollection)
            {
                if (this.ListActivity == false)
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "ResetEeprom: Card not online.");
                    return false;
                }

                if (this.generatorHandle == false)
                {
                    // Request 0x08 carries no payload and no reply is awaited; the result reflects
                    // Send only.
                    SyncCardTxMessage buffer = SyncCardTxMessage.Allocate(0x08);
                    buffer.End();
                    bool retVal = this.userDataCount.Send(buffer);
                    SyncCardTxMessage.Return(buffer);
                    return retVal;
                }
                // In download mode the request is skipped and false is returned without a trace.
                return false;
            }
        }

        /// <summary>
        ///   Enable main program mode
        /// </summary>
        /// <param name="connection">Serial connection</param>
        /// <returns>True if successful, false if not</returns>
        private static bool EnableMainProgram(NetworkOptionsActivityService connection)
        {
            // A null connection fails with a trace instead of throwing.
            if (connection == null)
            {
                ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "EnableMainProgram: Connection null.");
                return false;
            }

            // The enable is skipped while the connection reports DisconnectPath, and false is
            // returned.
            if (!connection.DisconnectPath)
            {
                SyncCardTxMessage buffer = SyncCardTxMessage.Allocate(0x71);
                buffer.End();
                bool retVal = connection.Send(buffer);
                SyncCardTxMessage.Return(buffer);
                // The one-second sleep runs inside whatever lock the caller holds, so
                // UnregisterResource, FinishProgramDownload and the failure path of
                // EnterFirmwareUpdateMode keep other senders waiting at least that long.
                Thread.Sleep(1000);
                return retVal;
            }

            return false;
        }

        /// <summary>
        ///   Enable main program mode
        /// </summary>
        /// <returns>True if successful, false if not</returns>
        public bool UnregisterResource()
        {
            // Takes the send lock, with no online check; EnableMainProgram handles a null
            // connection.
            lock (this.dataCollection)
            {
                return EnableMainProgram(this.userDataCount);
            }
        }

        /// <summary>
        ///   Get configuration data
        /// </summary>
        /// <param name="configDataOffset">Offset of the configuration data to read</param>
        /// <param name="configData">Configuration data</param>
        /// <returns>True if the data is available, false if not</returns>
        private bool GetConfigData(byte configDataOffset, out byte[] configData)
        {
            // The lock covers the whole request and reply, so the offset sent and the data
            // received belong together.
            lock (this.dataCollection)
            {
                // configData is null on every false return, so callers must check the result
                // before using the array.
                configData = null;

                // Check that the card is there
                if (!this.ListActivity)
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "GetConfigData: Card not online.");
                    return false;
                }

                if (this.generatorHandle == false)
                {
                    // Issue the request
                    SyncCardTxMessage buffer = SyncCardTxMessage.Allocate(0x21);
                    // The one-byte offset is the only payload; DisposeOutline asks for offsets 0
                    // and 0x30.
                    buffer.AddByte(configDataOffset);
                    buffer.End();
                    // The reply is matched on id 0x81, the id ConnectCondition also binds to
                    // ProcessConfigData, which accepts only nine-byte payloads.
                    SyncCardRxMessage response = this.userDataCount.DeleteReference(buffer, 0x81);
                    SyncCardTxMessage.Return(buffer);
                    if (response != null)
                    {
                        Console.WriteLine("Got config data {0}", response);

                        // Exactly PayloadLength bytes are copied, so the returned array stays
                        // valid after the pooled message is returned just below, and it may be any
                        // length.
                        configData = new byte[response.PayloadLength];
                        Array.Copy(response.PayloadBuffer, configData, response.PayloadLength);

                        SyncCardRxMessage.Return(response);
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        ///   Reset error flag
        /// </summary>
        /// <returns>True if the request went out, false if not</returns>
        public bool HideStream()
        {
            // Same guards as ResolveDatabase: online and not in download mode.
            lock (this.dataCollection)
            {
                // Check that the card is there
                if (!this.ListActivity)
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "ResetErrorFlag: Card not online.");
                    return false;
                }

                if (this.generatorHandle == false)
                {
                    // Request 0x07 carries no payload and no reply is awaited; true only means the
                    // send succeeded.
                    SyncCardTxMessage buffer = SyncCardTxMessage.Allocate(0x07);
                    buffer.End();
                    bool retVal = this.userDataCount.Send(buffer);
                    SyncCardTxMessage.Return(buffer);
                    return retVal;
                }

                // In download mode the request is skipped and false is returned without a trace.
                return false;
            }
        }

        /// <summary>
        ///   Request last error message
        /// </summary>
        public void TestOptions()
        {
            // Results go to the console; nothing is returned to the caller.
            lock (this.dataCollection)
            {
                // Check that the card is there
                if (!this.ListActivity)
                {
                    ((TraceSource)categoryHeader).TraceEvent(
                        TraceEventType.Error, 0, "RequestErrorMessage: Card not online.");
                    return;
                }

                if (this.generatorHandle == false)
                {             
                    // Issue the request
                    SyncCardTxMessage buffer = SyncCardTxMessage.Allocate(0x27);
                    buffer.End();
                    Console.WriteLine("Send request last error message {0}", buffer);

                    // The reply is matched on id 0x87.
                    SyncCardRxMessage response = this.userDataCount.DeleteReference(buffer, 0x87);
                    SyncCardTxMessage.Return(buffer);

                    if (response != null)
                    {
                        Console.WriteLine("Got last error message {0}", response);

                        // The payload is read as one error-code byte followed by message text; a
                        // length of 4 gives a code and three text bytes, and a length of 1 gives
                        // empty text.
                        if (response.PayloadLength > 0)
                        {
                            var text = new byte[response.PayloadLength - 1];
                            Array.Copy(response.PayloadBuffer, 1, text, 0, (response.PayloadLength - 1));
                            // Encoding.Default decodes the text, so the printed characters depend
                            // on the platform's default encoding.
                            Console.WriteLine("  Error {0} \"{1}\"", response.PayloadBuffer[0], Encoding.Default.GetString(text));
                        }
                        // The message goes back to its pool only after the text has been copied
                        // out.
                        SyncCardRxMessage.Return(response);
                    }
                    else
                    {
                        ((TraceSource)categoryHeader).TraceEvent(
                            TraceEventType.Error, 0, "RequestErrorMessage: failed to get last error message.");
                    }
                }
            }
        }

        /// <summary>
        ///   Request general status
        /// </summary>
        public void ToggleCommand()
        {
            // Results go to the console; nothing is returned to the caller.
            lock (this.dataCollection)
            {
                // Check that the card is there
                if (!this.ListActivity)
                {
                    ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: Card not online.");
                    return;
                }

                if (this.generatorHandle == false)
                {                
                    SyncCardTxMessage buffer = SyncCardTxMessage.Allocate(0x2B);
                    buffer.End();
                    // The reply is matched on id 0x8B.
                    SyncCardRxMessage response = this.userDataCount.DeleteReference(buffer, 0x8B);
                    SyncCardTxMessage.Return(buffer);

                    if (response != null)
                    {
                        // This reads PayloadBuffer[0] without a length check.
                        Console.WriteLine("Got general status byte {0}", Convert.ToString(response.PayloadBuffer[0], 2).PadLeft(8, '0'));
                        // Bit 0 (mask 0x01) is printed as video syncs and bit 2 (mask 0x04) as
                        // MIDI receive; a status byte of 0x05 prints 00000101 with both True.
                        Console.WriteLine("Video Syncs: {0}", (response.PayloadBuffer[0] & 0x01) >= 1);
                        Console.WriteLine("Receiving MIDI Information: {0}", (response.PayloadBuffer[0] & 0x04) >= 1);
                        SyncCardRxMessage.Return(response);
                    }
                    else
                    {
                        ((TraceSource)categoryHeader).TraceEvent(
                            TraceEventType.Error, 0, "RequestGeneralStatusData: failed to get status data.");
                    }
                }
            }
        
        }

        /// <summary>
        ///  Show the config data
        /// </summary>
        public void DisposeOutline()
        {
            // No lock is taken here; each GetConfigData call locks on its own, so the two reads
            // are separate exchanges.
            byte[] data;
            if (!this.GetConfigData(0, out data))
            {
                // Only the first read reports a failure with an identifier; the second failure
                // message below prints none.
                Console.WriteLine("Unable to get config data for {0}", this.childFilter);
                return;
            }

            Console.WriteLine("Config Data:");
            // The {0} placeholder is used twice, so the echoed offset prints in hex and decimal,
            // for example 0x30 (48). The printout needs a reply of at least four bytes.
            Console.WriteLine("Data offset 0x{0:x02} ({0})", data[0]);
            Console.WriteLine("Generator Standard: {0} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)", data[1]);
            Console.WriteLine("Current Master Machine: {0} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)", data[2]);
            Console.WriteLine("Timecode Generator Ref: {0} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)", data[3]);
            Console.WriteLine();

            // The MIDI block at offset 0x30 is read only when the first read succeeded.
            if (!this.GetConfigData(0x30, out data))
            {
                Console.WriteLine("Unable to get MIDI config data");
                return;
            }

            Console.WriteLine("MIDI config data:");
            Console.WriteLine("Data offset 0x{0:x02} ({0})", data[0]);
            Console.WriteLine("Controller/Device: {0} (0 = Device, 1 = Controller)", data[1]);
            Console.WriteLine("MTC Enable: {0} (0 = Off, 1 = MTC On)", data[2]);
            Console.WriteLine("Full Position: {0} (0 = MTC Full, 1 = MTC Locate)", data[3]);
        }

        #endregion Internal methods

        #region Events

        /// <summary>
        /// Current main status event.
        /// </summary>
        public event EventHandler<CurrentMainStatusEventArgs> dataInitialized;

        /// <summary>
        ///   Handle the current main status from the card
        /// </summary>
        /// <param name="message">Message received from card</param>
        private void ProcessCurrentMainStatus(SyncCardRxMessage message)
        {
            // Main status payloads are exactly 5 bytes: version (2), build date (2), status (1). A
            // wrong length is dropped and the message returned to the pool.
            if (message.PayloadLength != 5)
            {
                // protocol error
                SyncCardRxMessage.Return(message);
                return;
            }

            // The args are built from the payload before Return, which is the last point this
            // method touches the message.
            var e = new CurrentMainStatusEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);

            // The delegate is copied to a local before the null check, so an unsubscribe on
            // another thread between check and call cannot leave a null to invoke.
            EventHandler<CurrentMainStatusEventArgs> handler = this.dataInitialized;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Config data event.
        /// </summary>
        public event EventHandler<ConfigDataEventArgs> currentFilter;

        /// <summary>
        /// Handle incoming config data from the card
        /// </summary>
        /// <param name="message">Message received from card</param>
        private void ProcessConfigData(SyncCardRxMessage message)
        {
            // Config data must be exactly nine bytes here, while GetConfigData's direct reply path
            // accepts any length.
            if (message.PayloadLength != 9)
            {
                // protocol error
                SyncCardRxMessage.Return(message);
                return;
            }

            var e = new ConfigDataEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);

            EventHandler<ConfigDataEventArgs> handler = this.currentFilter;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Last error message event.
        /// </summary>
        public event EventHandler<LastErrorMessageEventArgs> optionsInstance;

        /// <summary>
        /// Trace the last error message and raise the event
        /// </summary>
        /// <param name="message">Message received from card</param>
        private void ProcessLastErrorMessage(SyncCardRxMessage message)
        {
            // Any non-empty payload is accepted, since the error text after the first byte varies
            // in length.
            if (message.PayloadLength < 1)
            {
                // protocol error
                SyncCardRxMessage.Return(message);
                return;
            }

            // Every accepted error message is traced at Error level before the event is raised,
            // whether or not anyone subscribes.
            var e = new LastErrorMessageEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);

            ((TraceSource)categoryHeader).TraceEvent(TraceEventType.Error, 0, String.Format("ProcessLastErrorMessage got {0}", e));

            EventHandler<LastErrorMessageEventArgs> handler = this.optionsInstance;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Event to report general state of device.
        /// </summary>
        public event EventHandler<GeneralStatusDataEventArgs> propStoreCollection;

        /// <summary>
        /// Respond to general status data message
        /// </summary>
        /// <param name="message">Message received from card</param>
        private void ProcessGeneralStatusData(SyncCardRxMessage message)
        {
            // General status must be exactly one byte, the same single byte ToggleCommand decodes
            // bit by bit.
            if (message.PayloadLength != 1)
            {
                // protocol error
                SyncCardRxMessage.Return(message);
                return;
            }

            var e = new GeneralStatusDataEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);

            EventHandler<GeneralStatusDataEventArgs> handler = this.propStoreCollection;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Event for raw port data.
        /// </summary>
        public event EventHandler<RawDataEventArgs> rootWindow;

        /// <summary>
        /// Respond to raw port data
        /// </summary>
        /// <param name="message">Message received from card</param>
        private void ProcessRawData(SyncCardRxMessage message)
        {
            // Raw data varies in length, so any non-empty payload is accepted, and the length is
            // passed to the args because the buffer alone does not carry it.
            if (message.PayloadLength < 1)
            {
                // protocol error
                SyncCardRxMessage.Return(message);
                return;
            }

            var e = new RawDataEventArgs(message.PayloadBuffer, message.PayloadLength);
            SyncCardRxMessage.Return(message);

            EventHandler<RawDataEventArgs> handler = this.rootWindow;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Current core status event.
        /// </summary>
        public event EventHandler<CurrentCoreStatusEventArgs> timerCollection;

        /// <summary>
        /// Handle the current core status from the card
        /// </summary>
        /// <param name="message">Message received from card</param>
        private void ProcessCurrentCoreStatus(SyncCardRxMessage message)
        {
            // Exactly five bytes, matching the revision, build date and status layout that
            // RequestCoreStatus reads.
            if (message.PayloadLength != 5)
            {
                // protocol error
                SyncCardRxMessage.Return(message);
                return;
            }

            var e = new CurrentCoreStatusEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);

            EventHandler<CurrentCoreStatusEventArgs> handler = this.timerCollection;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// OK event
        /// </summary>
        public event EventHandler<SystemCommandEventArgs> valuesCount;

        /// <summary>
        /// Respond to a general OK message from card
        /// </summary>
        /// <param name="message">Message received from card</param>
        private void ProcessSystemCommand(SyncCardRxMessage message)
        {
            // Exactly one byte; the same reply id 0xFF carries the acknowledgement whose first
            // byte is 1.
            if (message.PayloadLength != 1)
            {
                // protocol error
                SyncCardRxMessage.Return(message);
                return;
            }

            var e = new SystemCommandEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);

            EventHandler<SystemCommandEventArgs> handler = this.valuesCount;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion Events

        #region Internal Class TreeNodeResolverActivityService: EventArgs

        /// <summary>
        ///   Progress Event Args
        /// </summary>
        public class TreeNodeResolverActivityService : EventArgs
        {
            /// <summary>
            ///   Backing store for progress percent
            /// </summary>
            private int progressPercent;

            #region --Constructors and Destructor-----------------------------------

            /// <summary>
            ///   Initializes a new instance of the TreeNodeResolverActivityService class.
            /// </summary>
            public TreeNodeResolverActivityService()
            {
            }

            #endregion Constructors and Destructor

            #region --Public Properties---------------------------------------------

            /// <summary>
            ///   Gets or sets progress percent
            /// </summary>
            public int ProgressPercent
            {
                // No range check is applied; NavigatePane only produces values from 0 to 100.
                get
                {
                    return this.progressPercent;
                }

                set
                {
                    this.progressPercent = value;
                }
            }

            #endregion Public Properties
        }

        #endregion Internal class
    }
    #endregion Internal Class WindowTreeActivityService: sync card
}
