/*
 * Drives a sync card over a serial client connection. It sends command bytes, waits for
 * acknowledgements or typed responses, runs a startup sequence into main-program mode, uploads
 * firmware in 16-byte chunks, and turns card messages into .NET events. Instance methods share one
 * lock object and two guards from the base type: the online check behind the "Card not online"
 * traces, and a flag that stays set for a whole firmware upload and makes the guarded sends
 * refuse. ReduceDisk must run before the instance methods can talk to the card, because it stores
 * the connection they send through and registers the handlers that raise the events. Messages are
 * taken from pools with Allocate and handed back with Return once their fields have been read.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using PRIRORA.SerialFramework;
using PRIRORA.Severity;
using PRIRORA.SyncCard;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;


namespace SyncCard
{

    /// <summary>
    /// port commands    
    /// </summary>
    internal class BookmarkStackMethodTree : FunctionSetMethodTree, IProvidesPortComms
    {

        /// <summary>
        /// Tracer records errors, warnings and verbose steps. InfoTracer is created with
        /// SourceLevels.Information and carries the connection and firmware-update milestones.
        /// </summary>
        protected static readonly SeverityTraceSource Tracer = new SeverityTraceSource("SyncCard");
        protected static readonly SeverityTraceSource InfoTracer = new SeverityTraceSource("SyncCard(info)", SourceLevels.Information);

        /// <summary>
        /// Command bytes sent to the card. Each request below pairs one of these with a Response
        /// constant; for example, CommandMainStatusData (32) is awaited as ResponseMainStatusData
        /// (128).
        /// </summary>
        private const byte CommandErrorAck = 7;
        private const byte CommandEepromReset = 8;
        private const byte CommandMainStatusData = 32;
        private const byte CommandConfigData = 33;
        private const byte CommandErrorMessage = 39;
        private const byte CommandGeneralStatusData = 43;
        private const byte CommandCoreStatus = 112;
        private const byte CommandEnableMainProgram = 113;
        private const byte CommandDownloadPermission = 114;
        private const byte CommandDownload = 115;
        private const byte CommandLand = 116;
        private const byte CommandReset = 117;

        /// <summary>
        /// Response codes awaited by FreeNode calls. 128, 129, 135, 139 and 240 are the same values
        /// that ReduceDisk registers as 0x80, 0x81, 0x87, 0x8B and 0xF0, and ResponseAck (255)
        /// matches 0xFF.
        /// </summary>
        private const byte ResponseMainStatusData = 128;
        private const byte ResponseConfigData = 129;
        private const byte ResponseErrorMessage = 135;
        private const byte ResponseGeneralStatusData = 139;
        private const byte ResponseCoreStatusData = 240;
        private const byte ResponseAck = 255;

        /// <summary>
        /// Core status values reported by the card. StatusUnknown (255) is also the literal that
        /// RequestMainStatusStatus and RequestCoreStatusStatus return when no reply arrives, so a
        /// failed query never equals StatusMainProgram or StatusUploader.
        /// </summary>
        private const byte StatusUploader = 0;
        private const byte StatusMainProgram = 2;
        private const byte StatusUnknown = 255;

        /// <summary>
        /// Offsets sent to GetConfigData as the only payload byte of a config request.
        /// FormatXmlFile asks for both blocks.
        /// </summary>
        private const byte ConfigDeviceData = 0;
        private const byte MidiDeviceData = 48;

        /// <summary>
        /// 131072 is 128 × 1024 bytes. FormatSolution refuses any larger file, and its trace
        /// reports such a file as longer than 128k.
        /// </summary>
        private const int MaxFirmwareSize = 131072;


        /// <summary>
        /// Backing fields for the three port objects. The constructor builds each one with this
        /// instance as its argument.
        /// </summary>
        private PRIRORA.SyncCard.Gpi.GpioPort gpioPort;
        private PRIRORA.SyncCard.Midi.MidiPort midiPort;
        private TimecodePort timecodePort;

        /// <summary>
        /// The getter asserts that the field was set. The constructor sets it, unless the setter
        /// later stores null.
        /// </summary>
        internal PRIRORA.SyncCard.Gpi.GpioPort PrintOutline
        {
            get
            {
                PriroraAssert.Assert(gpioPort != null);
                return  gpioPort;
            }

            set
            {
                gpioPort = value;
            }
        }


        /// <summary>
        /// Same pattern: the constructor assigns it, and the getter asserts before returning.
        /// </summary>
        public PRIRORA.SyncCard.Midi.MidiPort IncreaseForm
        {
            get
            {
                PriroraAssert.Assert(midiPort != null);
                return midiPort;
            }

            set
            {
                midiPort = value;
            }
        }



        /// <summary>
        /// The timecode port receives most of the handlers that ReduceDisk registers. During
        /// connection it is also told to disable MIDI time code output and to send the default
        /// timecode source.
        /// </summary>
        public TimecodePort UnregisterSelection 
        {
            get
            {
                PriroraAssert.Assert(timecodePort != null);
                return timecodePort; 
            }

            set
            {
                timecodePort = value; 
            }
        }



        /// <summary>
        /// Builds the three ports through their setters, so the asserting getters hold once
        /// construction ends. No connection is stored yet, so nothing can be sent until ReduceDisk
        /// runs.
        /// </summary>
        public BookmarkStackMethodTree(string name)
            : base(name)
        {
            PrintOutline = new PRIRORA.SyncCard.Gpi.GpioPort(this);

            IncreaseForm = new PRIRORA.SyncCard.Midi.MidiPort(this);

            UnregisterSelection = new TimecodePort(this);

        }


        /// <summary>
        /// dump pretty output for all ports
        /// </summary>
        /// <param name="prefix">line prefix</param>
        public override void ReplaceDomain(string prefix)
        {
            // Base output comes first, then each port's output indented two more spaces under its
            // heading.
            base.ReplaceDomain(prefix);

            Console.WriteLine(prefix + "Timecode port:");
            UnregisterSelection.Show(prefix + "  ");

            Console.WriteLine(prefix + "Midi port:");
            IncreaseForm.Show(prefix + "  ");

            Console.WriteLine(prefix + "GPIO port:");
            PrintOutline.Show(prefix + "  ");
        }


        /// <summary>
        /// Sending port command that should ack
        /// </summary>
        public void BuildFile()
        {
            // Calls the connection's own ToggleClient, not the ToggleClient of this class.
            messageCount.ToggleClient();
        }


        /// <summary>
        /// Send message, but do not wait for a reply.
        /// </summary>
        /// <param name="messageToSend">Message to be sent.</param>
        /// <exception cref="ArgumentNullException">Thrown if messageToSend is null.</exception>
        public bool SendMessageToHardware(SyncCardTxMessage messageToSend)
        {
            // Null is rejected before the lock is taken, so the exception is thrown without
            // waiting on other senders.
            if (messageToSend == null)
            {
                throw (new ArgumentNullException("messageToSend", "Message to send cannot be null"));
            }
            // Every send shares this lock, and FormatSolution holds it for a whole upload, so
            // callers on other threads wait until the upload ends. The flag check below refuses
            // calls that re-enter on the same thread during an upload, such as from the progress
            // handler.
            lock (keywordsList)
            {
                // While the upload flag is set, nothing is sent and false is returned.
                if (childUserData)
                {
                    return false;
                }
                // The && short-circuits, so when the card is not online Send is never called and
                // false is returned.
                return (DetachTextFile) && messageCount.Send(messageToSend);
            }
        }


        /// <summary>
        /// Send message and wait for ACK or NAK
        /// </summary>
        /// <param name="messageToSend">Message to be sent.</param>
        /// <exception cref="ArgumentNullException">Thrown if messageToSend is null.</exception>
        bool IProvidesPortComms.SendMessageWithAckToHardware(SyncCardTxMessage messageToSend)
        {
            // Explicit interface implementation, reachable only through an IProvidesPortComms
            // reference.
            if (messageToSend == null)
            {
                throw (new ArgumentNullException("messageToSend", "Message to send cannot be null"));
            }
            lock (keywordsList)
            {
                if (childUserData)
                {
                    return false;
                }

                // Same guards as SendMessageToHardware; only the connection call differs, here the
                // one used for messages that expect an ACK or NAK.
                return (DetachTextFile) && messageCount.SearchClient(messageToSend);
            }

        }


        /// <summary>
        /// Send message and wait for ACK or NAK or resend payload until receive is.
        /// </summary>
        /// <param name="messageToSend">Message to be resent until response is received.</param>
        /// <param name="expectedResponse">Command code of the expected response.</param>
        /// <returns>Response from hardware or <c>Null</c> if never get a response.</returns>
        /// <exception cref="ArgumentNullException">Thrown if messageToSend is null.</exception>
        SyncCardRxMessage IProvidesPortComms.SendMessageToHardwareAndAwaitResponse(SyncCardTxMessage messageToSend, byte expectedResponse)
        {
            // As in the other send variants, the null check comes before the lock.
            if (messageToSend == null)
            {
                throw (new ArgumentNullException("messageToSend", "Message to send cannot be null"));
            }
            lock (keywordsList)
            {
                if (childUserData)
                {
                    return null;
                }

                // Null comes back when the upload flag blocks the send, when the card is offline,
                // and when no reply arrives, so callers cannot tell these cases apart. A non-null
                // message goes to the caller, who returns it to the pool, as the methods below do.
                return (DetachTextFile) ? messageCount.FreeNode(messageToSend, expectedResponse) : null;
            }

        }


        /// <summary>
        /// Attach the connection and register handlers for incoming port messages.
        /// </summary>
        /// <param name="connection">The connection manager to do the communication on.</param>
        /// <param name="description">description</param>
        internal void ReduceDisk(ClientManagerMethodTree connection, string description)
        {
            // The whole connection set-up runs under the lock, so no send can use a
            // half-configured instance.
            lock (keywordsList)
            {
                // Must be stored before ResolveStub and RequestCoreStatusVersion below, because
                // both send through this field.
                messageCount = connection;
                rootOptions = description;

                // GenerateDirectory comes from the base type and is traced as it stands.
                InfoTracer.TraceEvent(TraceEventType.Information, 0, "Connecting to sync card " + GenerateDirectory);

                PrintOutline.RequestGpiData(false);
                // Both revision queries re-enter the lock already held here, which a Monitor
                // allows on the same thread. Each yields 0 if the card is offline or does not
                // reply.
                Singleton<SyncCardManager>.Instance.SyncCardFirmwareUpdater.DisconnectBitmap = ResolveStub();
                Singleton<SyncCardManager>.Instance.SyncCardCoreFirmwareUpdater.RebuildServer = RequestCoreStatusVersion();

                // disable MIDI time code output
                UnregisterSelection.WriteMidiTimecodeEnableToEeprom(MidiTimeCodeEnableDisable.Disable);

                //Register listeners for all potential incoming port messages

                connection.AttachFile(0x80, OnMainStatus);
                // Handlers are keyed by the incoming command byte. 0x80, 0x81, 0x87, 0x8B, 0x91,
                // 0xF0 and 0xFF go to methods of this class, and the rest go to the port objects.
                connection.AttachFile(0x81, OnConfigData);
                connection.AttachFile(0x82, PrintOutline.ProcessGpioData);
                connection.AttachFile(0x83, UnregisterSelection.AddEditor);
                connection.AttachFile(0x84, UnregisterSelection.PrintOutline);
                connection.AttachFile(0x85, UnregisterSelection.IncreaseForm);
                connection.AttachFile(0x86, UnregisterSelection.UnregisterSelection);
                connection.AttachFile(0x87, OnLastErrorMessage);
                connection.AttachFile(0x88, UnregisterSelection.BuildFile);
                connection.AttachFile(0x89, UnregisterSelection.ReduceDisk);
                connection.AttachFile(0x8A, IncreaseForm.CopyConnection);
                connection.AttachFile(0x8B, OnGeneralStatusData);
                connection.AttachFile(0x8D, IncreaseForm.OrderToolbar);
                connection.AttachFile(0x90, UnregisterSelection.ReduceForm);
                connection.AttachFile(0x91, OnRawData);
                connection.AttachFile(0x93, UnregisterSelection.SplitQueue);
                connection.AttachFile(0xF0, OnCoreStatus);
                connection.AttachFile(0xFF, OnSystemCommand);

                // trace if unhandled message
                connection.WarnOnUnhandledMessage = true;

                // Runs last, once every handler and the unhandled-message warning are in place.
                UnregisterSelection.SendTimecodeSource(SyncCardConstants.DefaultTimecodeSource);

            }
        }


        /// <summary>
        /// Start sync card startup sequence.
        /// </summary>
        /// <param name="connection">The client connection manager to use to communicate with serial port hardware.</param>
        /// <returns>True if the card is running its main program.</returns>
        internal static bool SplitQueue(ClientManagerMethodTree connection)
        {
            // Get core status
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting core status");
            // Static and lock-free: it works on a raw connection passed in by the caller. Every
            // status query here returns 255 on failure.
            var status = RequestCoreStatusStatus(connection);

            // Example: a first reply of 2 means the card is already running, so it is reset and
            // given one second before the second query. A reply of 0 or 255 goes straight to the
            // second query.
            if (status == StatusMainProgram)
            {
                // if in main program then reset the card.
                Tracer.TraceEvent(TraceEventType.Warning, 0, "StartSyncCard: Resetting card as in main program mode at startup.");
                var resetSuccessful = ResetCard(connection);

                if (resetSuccessful == false)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }
                // ResetCard only sends the command and does not wait for a reply, so this
                // one-second pause is the card's time to restart before it is queried again.
                Thread.Sleep(1000);
            }

            // Get core status again.
            status = RequestCoreStatusStatus(connection);

            // Example: a card in the uploader (0) gets EnableMainProgram and is queried again. If
            // it now reads 2, the reset block below is skipped.
            if (status != StatusMainProgram)
            {
                Tracer.TraceEvent(TraceEventType.Verbose, 0, string.Format("StartSyncCard: Card in mode {0} not main program. Trying to enter main program mode.", status));

                // Put it into main program.
                if (status != StatusUploader)
                {
                    // Any mode other than 0 here is traced as an error, but enabling the main
                    // program is still tried.
                    Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("StartSyncCard: Sync card in mode {0} when discovered.", status));
                }

                var programSuccessful = EnableMainProgram(connection);
                // On failure status keeps its old value, which is not 2, so the reset block below
                // runs.
                if (programSuccessful == false)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to enable main program mode. Will try resetting card.");
                }
                else
                {
                    status = RequestCoreStatusStatus(connection);
                    Tracer.TraceEvent(TraceEventType.Verbose, 0, string.Format("StartSyncCard: Status is {0} after enabling main program mode.", status));
                }
            }

            // Last resort: reset, wait, enable, then query. Any failure in this chain ends startup
            // with false.
            if (status != StatusMainProgram)
            {
                // Reset card
                Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("StartSyncCard: Resetting card as not in main program mode (in mode {0}).", status));

                if (ResetCard(connection) == false)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                Thread.Sleep(1000);

                Tracer.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Enabling main program mode");
                // After the reset the main program has to be enabled again, and a failed send here
                // ends startup.
                var programSuccessful = EnableMainProgram(connection);
                if (programSuccessful == false)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed trying to enable main program mode after reset.");
                    return false;
                }

                // Only a reply of exactly 2 lets startup go on to the main-status check.
                status = RequestCoreStatusStatus(connection);

                if (status != StatusMainProgram)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("StartSyncCard: Sync card not in Main Program mode after reset. Mode is {0}", status));
                    return false;
                }
            }

            // Now we know we are in main program we can get main status (version number)
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting main status.");

            // Final check: the main-status reply's status byte must also read 2. A missing reply
            // gives 255 and startup fails.
            if (RequestMainStatusStatus(connection) != StatusMainProgram)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Sync card not in Main Program mode when requesting main status.");
                return false;
            }

            Tracer.TraceEvent(TraceEventType.Information, 0, "StartSyncCard: Started OK...");
            return true;
        }


        /// <summary>
        /// Take initial sync card commands to attempt to get it ready for firmware update.
        /// </summary>
        /// <returns>Return True if card now into upload mode. false otherwise</returns>
        private bool EnterFirmwareUpdateMode()
        {
            // Holding the lock across the whole entry sequence keeps other threads from sending
            // while the card changes mode.
            lock(keywordsList)
            {
                if (!DetachTextFile)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Card not online.");
                    return false;
                }

                // Hard reset first. Its result is not used; the outcome rests on the permission
                // reply below.
                GenerateControl();

                // From here the guarded send, request and config methods of this object refuse,
                // including calls that re-enter on this thread.
                childUserData = true;

                // Called on the connection, not on this class's BatchBuildCommand.
                messageCount.BatchBuildCommand();

                // Two seconds for the card to come back from the reset before download permission
                // is requested.
                Thread.Sleep(2000);

                // Send uploader enable message
                var sendMesage = SyncCardTxMessage.Allocate(CommandDownloadPermission);
                // End completes the message before it is sent. This request carries no payload.
                sendMesage.End();

                // Sent straight through the connection rather than through the guarded send
                // methods, which would refuse now that the flag is set.
                SyncCardRxMessage receivedMessage = messageCount.FreeNode(sendMesage, ResponseAck);

                // Returned to the pool as soon as the wait ends, whatever the reply.
                SyncCardTxMessage.Return(sendMesage);

                if (receivedMessage != null)
                {
                    // Permission needs a non-empty payload whose first byte is 1. For example, an
                    // ACK with payload {0}, or an empty ACK, counts as refused.
                    bool granted = (receivedMessage.PayloadBuffer != null) &&
                        (receivedMessage.PayloadLength > 0) &&
                        (receivedMessage.PayloadBuffer[0] == 1);

                    SyncCardRxMessage.Return(receivedMessage);

                    if (granted)
                    {
                        return true;
                    }
                    Tracer.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Bad response to download mode request.");
                    // The refusal path undoes the entry: it calls FormatXmlFile on the connection,
                    // clears the flag and asks the card to re-enter the main program.
                    messageCount.FormatXmlFile();
                    childUserData = false;
                    this.CleanDatabase();
                    return false;
                }
                Tracer.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
                messageCount.FormatXmlFile();
                childUserData = false;
                this.CleanDatabase();

                return false;
            }
        }


        /// <summary>
        /// Launch sync card to run loaded firmware
        /// </summary>
        /// <returns>True if got response to land command</returns>
        private bool FinishProgramDownload()
        {
            // Sends the land command and, once the online check has passed, ends upload mode
            // whatever the reply.
            lock (keywordsList)
            {
                if (!DetachTextFile)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "FinishProgramDownload: Card not online.");
                    return false;
                }

                bool success = false;

                var sendMesage = SyncCardTxMessage.Allocate(CommandLand);
                sendMesage.End();

                // The land command is awaited as core status data rather than a plain ACK, so the
                // reply carries revision, build date and status, as in RequestCoreStatus.
                SyncCardRxMessage receivedMessage = messageCount.FreeNode(sendMesage, ResponseCoreStatusData);

                SyncCardTxMessage.Return(sendMesage);

                if (receivedMessage != null)
                {
                    // Two big-endian ushorts and then one byte, read in that order from the reply.
                    int revision = receivedMessage.GetUShortBigEndian();
                    int buildDate = receivedMessage.GetUShortBigEndian();
                    byte coreStatus = receivedMessage.GetByte();

                    SyncCardRxMessage.Return(receivedMessage);

                    Tracer.TraceEvent(TraceEventType.Information, 0, "FinishProgramDownload: Core status after download for " +
                                                                string.Format("{0}: Revision:{1:x} Build date:{2:x}", messageCount.DeviceCommunication.Identifier, revision, buildDate) +
                                                                string.Format(" Status:{0:x}", coreStatus));

                    success = true;
                }

                // Runs on both the reply and no-reply paths, so after any land attempt the flag is
                // cleared and the main program is requested.
                messageCount.FormatXmlFile();

                childUserData = false;

                this.CleanDatabase();

                return success;
            }
        }


        /// <summary>
        /// Update firmware already loaded on the sync card. File is path to a file from current working directory.
        /// </summary>
        /// <param name="fileName">The address of the file containing the firmware to load on the sync card.</param>
        /// <param name="progressHandler">Receives the progress of the update.</param>
        internal bool FormatSolution(string fileName, EventHandler<FileResolverMethodTree> progressHandler)
        {
            // The lock is held for the whole upload, so calls from other threads wait until it
            // ends. The progress handler runs inside the lock.
            lock (keywordsList)
            {
                if (!DetachTextFile)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Card not online.");
                    return false;
                }

                InfoTracer.TraceEvent(TraceEventType.Information, 0, "SyncCard: FirmwareUpdate: Starting update firmware from file \"" + fileName + "\"");

                byte[] firmwareData;
                try
                {
                    // Any read failure, such as a missing file or denied access, is caught, traced
                    // and returned as false before upload mode is entered.
                    firmwareData = System.IO.File.ReadAllBytes(fileName);
                }
                catch (Exception err)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("FirmwareUpdate: Reading firmware file failed with {0}", err));
                    return false;
                }

                bool firmwareSent = false;

                Tracer.TraceEvent(TraceEventType.Information, 0, string.Format("FirmwareUpdate: Read in {0} bytes", firmwareData.Length));			
                // Only the upper bound is checked. An empty file passes, enters upload mode, sends
                // no chunks and goes straight to landing.
                if (firmwareData.Length <= MaxFirmwareSize)
                {
                    Tracer.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: The firmware looks OK");
                    // EnterFirmwareUpdateMode sets childUserData, which blocks every other send on
                    // this object until the update ends. If entering fails after the flag is set,
                    // the flag is cleared again.
                    if (EnterFirmwareUpdateMode()) // enter upload mode
                    {
                        Tracer.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Entered download mode OK... Sending data...");

                        int pos = 0;

                        // Chunks are at most 16 bytes. A 40-byte file goes out as 16, 16 and 8
                        // bytes at positions 0, 16 and 32.
                        while (pos < firmwareData.Length)
                        {
                            int length = firmwareData.Length - pos;
                            if (length > 16)
                            {
                                length = 16;
                            }

                            var sendMesage = SyncCardTxMessage.Allocate(CommandDownload);
                            // The cast to byte loses nothing, because length never exceeds 16.
                            sendMesage.AddBuffer(firmwareData, pos, (byte)length);
                            sendMesage.End();

                            Tracer.TraceEvent(TraceEventType.Verbose, 0, string.Format("FirmwareUpdate: Send data position:{0} length:{1}", pos, length) + string.Format(" data:{0}", sendMesage));

                            // Start time for the verbose trace of how long the ack took.
                            // Environment.TickCount counts milliseconds.
                            int startTickCount = System.Environment.TickCount;

                            // Each chunk waits for its ACK before the next one is sent.
                            SyncCardRxMessage receivedMessage = messageCount.FreeNode(sendMesage, ResponseAck);

                            SyncCardTxMessage.Return(sendMesage);

                            if (receivedMessage == null)
                            {
                                Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("FirmwareUpdate: Failed to get data ack at position:{0}", pos) + string.Format(" length:{0}", length));
                            }
                            else if (receivedMessage.PayloadLength == 0)
                            {
                                Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("FirmwareUpdate: Got empty data ack at position:{0} ", pos) + string.Format("length:{0}", length));
                            }
                            else if (receivedMessage.PayloadBuffer[0] != 1)
                            {
                                Tracer.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Unexpected data ack value:" + string.Format("{0:x} at position:{1} ", receivedMessage.PayloadBuffer[0], pos) + string.Format("length:{0}", length));
                            }
                            else if (receivedMessage.PayloadBuffer[0] == 1)
                            {
                                Tracer.TraceEvent(TraceEventType.Verbose, 0, string.Format("FirmwareUpdate: Got ack for position:{0}", pos) + string.Format(" length:{0} after {1}", length, (System.Environment.TickCount - startTickCount)));
                            }

                            // Same acceptance test as the download permission: a reply is present,
                            // its payload is non-empty, and its first byte is 1.
                            bool chunkAcked = (receivedMessage != null) &&
                                (receivedMessage.PayloadLength > 0) &&
                                (receivedMessage.PayloadBuffer[0] == 1);

                            // The reply is returned before the break below, so leaving the loop
                            // does not keep a pooled message.
                            if (receivedMessage != null)
                            {
                                SyncCardRxMessage.Return(receivedMessage);
                            }

                            // When the ack was missing or wrong, the transfer stops here and the
                            // card is not landed.
                            if (!chunkAcked)
                            {
                                break;
                            }
                            // Progress is reported after each acked chunk. For a 64-byte file, pos
                            // is 16 after the first chunk and the handler gets 16 / 64 × 100 = 25;
                            // the int cast drops any fraction.
                            pos += length;
                            if (progressHandler != null)
                            {
                                progressHandler(this,
                                             new FileResolverMethodTree {ProgressPercent = (int) ((float) pos / (float) firmwareData.Length*100)});
                            }

                            // A 10 ms pause follows each acked chunk before the next one is sent.
                            System.Threading.Thread.Sleep(10);
                        }

                        // This path clears the flag and calls FormatXmlFile on the connection, but
                        // it makes no CleanDatabase call, so no main-program request is sent.
                        if (pos < firmwareData.Length)
                        {
                            Tracer.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Data transfer incomplete, not landing.");
                            messageCount.FormatXmlFile();
                            childUserData = false;
                        }
                        else
                        {
                            Tracer.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: All data sent.");

                            // Only a complete transfer reaches landing. The result then depends on
                            // whether the land command gets a reply.
                            firmwareSent = FinishProgramDownload();
                        }

                        if (firmwareSent)
                        {
                            InfoTracer.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Programming finished OK.");
                        }
                        else
                        {
                            Tracer.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Programming failed to finish...");
                        }
                    }
                    else
                    {
                        Tracer.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Failed to put card into download mode.");
                    }
                }
                else
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Firmware longer than 128k so not programming...");
                }

                // True only when every chunk was acked and the land command got a reply.
                return firmwareSent;
            }
        }


        /// <summary>
        /// Get main status information including revision number.
        /// </summary>
        /// <param name="connection">The connection manager to use to communicate.</param>
        /// <param name="revision">Version number of the sync card software.</param>
        /// <param name="buildDate">Build data/time.</param>
        /// <param name="coreStatus">Byte mirroring the get core status data.</param>
        private static bool RequestMainStatus(ClientManagerMethodTree connection, out ushort revision, out ushort buildDate, out byte coreStatus)
        {
            // Skipped while the connection reports ExtractDialog, which ResetCard traces as a
            // firmware update in progress. The outputs then take the failure values below.
            if (! connection.ExtractDialog)
            {
                SyncCardTxMessage sendMesage = SyncCardTxMessage.Allocate(CommandMainStatusData);
                sendMesage.End();

                // The reply holds two bytes of revision, two of build date and one of core status,
                // five in all; OnMainStatus demands the same length.
                SyncCardRxMessage receivedMessage = connection.FreeNode(sendMesage, ResponseMainStatusData);

                SyncCardTxMessage.Return(sendMesage);

                if (receivedMessage != null)
                {
                    revision = receivedMessage.GetUShortBigEndian();
                    buildDate = receivedMessage.GetUShortBigEndian();
                    coreStatus = receivedMessage.GetByte();

                    SyncCardRxMessage.Return(receivedMessage);

                    return true;
                }
            }
            // On failure coreStatus is set to StatusUnknown (255), whereas RequestCoreStatus
            // leaves it at 0.
            revision = 0;
            buildDate = 0;
            coreStatus = StatusUnknown;

            return false;
        }


        /// <summary>
        /// Wrapper for RequestMainStatus that just returns the core status
        /// </summary>
        /// <param name="connection">The client connection manager to use to communicate with serial port hardware.</param>
        /// <returns>Core status or 255 if failed to get</returns>
        private static byte RequestMainStatusStatus(ClientManagerMethodTree connection)
        {
            ushort revision;
            ushort buildDate;
            byte coreStatus;

            if (RequestMainStatus(connection, out revision, out buildDate, out coreStatus))
            {
                return coreStatus;
            }
            // 255 is StatusUnknown, so callers need only compare the result against
            // StatusMainProgram.
            return (255);
        }


        /// <summary>
        /// Return the revision number from the main status of the sync card.
        /// </summary>
        /// <returns>Revision number of the sync card, or 0 if unavailable.</returns>
        public ushort ResolveStub()
        {
            // Returns 0 both when offline and when no reply arrives, so a 0 result tells nothing
            // about the revision.
            lock (keywordsList)
            {
                if (!DetachTextFile)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "RequestMainStatusVersion: Card not online.");
                    return 0;
                }

                ushort revision;
                ushort buildDate;
                byte coreStatus;

                // Uses the static query with the stored connection, so it also yields 0 while
                // ExtractDialog is set.
                if (RequestMainStatus(messageCount, out revision, out buildDate, out coreStatus))
                {
                    return revision;
                }
                return 0;

            }
            
        }


        /// <summary>
        /// Prints the main status to the console under the lock. When there is no reply nothing is
        /// printed or traced; only the offline case is traced.
        /// </summary>
        public void OrderFunction()
        {
            lock (keywordsList)
            {
                if (!DetachTextFile)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "ShowMainStatus: Card not online.");
                    return;
                }

                ushort revision;
                ushort buildDate;
                byte coreStatus;
                if (RequestMainStatus(messageCount, out revision, out buildDate, out coreStatus))
                {
                    // x4 pads revision and build date to four hex digits and x2 pads the status to
                    // two; for example, revision 0x12 prints as 0x0012.
                    Console.WriteLine(string.Format("GetMainStatus for {0}: Rev 0x{1:x4} Build 0x{2:x4} Status 0x{3:x2}", messageCount.DeviceCommunication.Identifier, revision, buildDate, coreStatus));
                }
            }
            
        }


        /// <summary>
        /// Takes connection and returns its version number and current core status
        /// </summary>
        /// <param name="connection">connection to use to communicate</param>
        /// <param name="revision">var to hold revision</param>
        /// <param name="buildDate">var to hold build date</param>
        /// <param name="coreStatus">var to hold status</param>
        /// <returns>False is cant execute command</returns>
        private static bool RequestCoreStatus(ClientManagerMethodTree connection, out ushort revision, out ushort buildDate, out byte coreStatus)
        {
            // The outputs start at 0 and stay 0 on failure. Because 0 is also StatusUploader,
            // callers must check the return value, as RequestCoreStatusStatus does.
            revision = 0;
            buildDate = 0;
            coreStatus = 0;

            SyncCardTxMessage sendMessage = SyncCardTxMessage.Allocate(CommandCoreStatus);
            sendMessage.End();

            // Unlike RequestMainStatus, there is no ExtractDialog check, so this query is sent
            // whatever the connection reports.
            SyncCardRxMessage receivedMessage = connection.FreeNode(sendMessage, ResponseCoreStatusData);

            SyncCardTxMessage.Return(sendMessage);

            if (receivedMessage != null)
            {
                revision = receivedMessage.GetUShortBigEndian();
                buildDate = receivedMessage.GetUShortBigEndian();
                coreStatus = receivedMessage.GetByte();

                SyncCardRxMessage.Return(receivedMessage);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Takes connection and returns its current core status
        /// </summary>
        /// <param name="connection">connection to use to communicate</param>
        /// <returns>255 if failed sending command etc.</returns>
        private static byte RequestCoreStatusStatus(ClientManagerMethodTree connection)
        {
            ushort revision;
            ushort buildDate;
            byte coreStatus;

            // Only a successful reply is traced; failure falls through to 255.
            if (RequestCoreStatus(connection, out revision, out buildDate, out coreStatus)) 
            {
                Tracer.TraceEvent(TraceEventType.Verbose, 0, string.Format("RequestCoreStatusStatus: Got status {0}", coreStatus));
                return coreStatus;
            }
            return (255);
        }


        /// <summary>
        /// Return version of the sync card.
        /// </summary>
        /// <returns>Version of the sync card.</returns>
        private ushort RequestCoreStatusVersion()
        {
            // Same shape as ResolveStub but using the core status query. ReduceDisk stores the
            // result on the core firmware updater.
            lock (keywordsList)
            {
                if (!DetachTextFile)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "RequestCoreStatusVersion: Card not online.");
                    return 0;
                }

                ushort revision;
                ushort buildDate;
                byte coreStatus;

                // 0 serves both for no reply and for offline, as with ResolveStub.
                if (RequestCoreStatus(messageCount, out revision, out buildDate, out coreStatus)) 
                {
                    Tracer.TraceEvent(TraceEventType.Verbose, 0, string.Format("RequestCoreStatusVersion: Got version {0}", revision));
                    return revision;
                }
                return 0;
            }
            
        }


        /// <summary>
        /// Console counterpart of RequestCoreStatus with unpadded hex output. Nothing is printed
        /// when no reply arrives.
        /// </summary>
        public void ExitServer()
        {
            lock (keywordsList)
            {
                if (!DetachTextFile)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "ShowCoreStatus: Card not online.");
                    return;
                }

                ushort revision;
                ushort buildDate;
                byte coreStatus;
                if (RequestCoreStatus(messageCount, out revision, out buildDate, out coreStatus)) 
                {
                    Console.WriteLine(string.Format("GetCoreStatus for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}", messageCount.DeviceCommunication.Identifier, revision, buildDate, coreStatus));
                }
            }
            
        }


        /// <summary>
        /// Takes connection and sends reset command
        /// </summary>
        /// <param name="connection">connection to use to communicate</param>
        /// <returns>false if fail</returns>
        private static bool ResetCard(ClientManagerMethodTree connection)
        {
            // Static so that SplitQueue can call it on a raw connection; GenerateControl is the
            // instance form.
            if (connection == null)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "ResetCard: Connection null.");
                return false;
            }
            if (connection.ExtractDialog)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "ResetCard: Cannot reset because updating firmware.");
                return false;
            }

            // The reset is sent without waiting for a reply, so true means only that Send
            // succeeded. SplitQueue sleeps before querying again.
            SyncCardTxMessage sendMessage = SyncCardTxMessage.Allocate(CommandReset);
            sendMessage.End();

            bool success = connection.Send(sendMessage);

            SyncCardTxMessage.Return(sendMessage);
            return success;
        }


        /// <summary>
        /// Request <c>Sync card</c> to perform a hard reset.
        /// </summary>
        /// <returns>true if command sent to hardware fine.</returns>
        public bool GenerateControl()
        {
            // No online or upload-flag check happens here, only the null and ExtractDialog checks
            // inside ResetCard. EnterFirmwareUpdateMode calls it while holding the lock, before
            // setting the flag.
            lock (keywordsList)
            {
                return ResetCard(messageCount);
            }
            
        }


        /// <summary>
        /// Sends the EEPROM reset command
        /// </summary>
        /// <returns>false on fail</returns>
        public bool ShowEmulator()
        {
            // Sends the EEPROM reset without waiting for a reply. Returns false when offline,
            // during an upload, or when Send fails.
            lock (keywordsList)
            {
                if (!DetachTextFile)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "ResetEeprom: Card not online.");
                    return false;
                }

                if (!childUserData)
                {
                    SyncCardTxMessage sendMessage = SyncCardTxMessage.Allocate(CommandEepromReset);
                    sendMessage.End();

                    bool success = messageCount.Send(sendMessage);
                    SyncCardTxMessage.Return(sendMessage);
                    return success;
                }
                return false;
            }
        }


        /// <summary>
        /// Takes connection and sends command to put into main program mode
        /// </summary>
        /// <param name="connection">Connection to use to communicate</param>
        /// <returns>False if error</returns>
        private static bool EnableMainProgram(ClientManagerMethodTree connection)
        {
            // The checks mirror ResetCard, but a connection with ExtractDialog set returns false
            // without a trace.
            if (connection == null)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "EnableMainProgram: Connection null.");
                return false;
            }

            if (!connection.ExtractDialog)
            {
                SyncCardTxMessage sendMessage = SyncCardTxMessage.Allocate(CommandEnableMainProgram);
                sendMessage.End();

                bool success = connection.Send(sendMessage);
                SyncCardTxMessage.Return(sendMessage);

                // A one-second wait follows every send, successful or not, inside whatever lock
                // the caller holds. SplitQueue, CleanDatabase and the upload end paths all pay it.
                Thread.Sleep(1000);

                return success;
            }
            return false;
        }


        /// <summary>
        /// Request <c> Sync card</c> take action to enable main program.
        /// </summary>
        public bool CleanDatabase()
        {
            // Public entry to EnableMainProgram under the lock. The upload paths call it when
            // leaving upload mode.
            lock (keywordsList)
            {
                return EnableMainProgram(messageCount);
            }
        }


        /// <summary>
        /// Request config data
        /// </summary>
        /// <param name="dataOffset">offset of the requested config data</param>
        /// <param name="configData">received config data</param>
        private bool GetConfigData(byte dataOffset, out byte[] configData)
        {
            // configData is set to null first, so every false return leaves it null.
            lock (keywordsList)
            {
                configData = null;

                if (!DetachTextFile)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "GetConfigData: Card not online.");
                    return false;
                }

                if (!childUserData)
                {
                    SyncCardTxMessage sendMessage = SyncCardTxMessage.Allocate(CommandConfigData);

                    // The offset is the only payload byte. ConfigDeviceData and MidiDeviceData are
                    // the values used here.
                    sendMessage.AddByte(dataOffset);
                    sendMessage.End();

                    SyncCardRxMessage receivedMessage = messageCount.FreeNode(sendMessage, ResponseConfigData);

                    SyncCardTxMessage.Return(sendMessage);

                    if (receivedMessage != null)
                    {
                        System.Console.WriteLine("Got config data {0}",receivedMessage);
                        // Copies exactly PayloadLength bytes into a new array, so the caller's
                        // data does not depend on the pooled message returned next.
                        configData = new byte[receivedMessage.PayloadLength];
                        Array.Copy(receivedMessage.PayloadBuffer,configData, receivedMessage.PayloadLength);

                        SyncCardRxMessage.Return(receivedMessage);

                        return true;
                    }
                }
                return false;
            }
        }


        /// <summary>
        /// Reset any unacknowledged warnings or errors on the sync card.
        /// </summary>
        /// <returns>false if fail</returns>
        public bool AttachFile()
        {
            // Acknowledges card errors without waiting for a reply. Returns false when offline,
            // during an upload, or when Send fails.
            lock (keywordsList)
            {
                if (!DetachTextFile)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "ResetErrorFlag: Card not online.");
                    return false;
                }

                if (!childUserData)
                {
                    SyncCardTxMessage sendMessage = SyncCardTxMessage.Allocate(CommandErrorAck);
                    sendMessage.End();

                    bool success = messageCount.Send(sendMessage);
                    SyncCardTxMessage.Return(sendMessage);
                    return success;
                }
                return false;
            }
        }


        /// <summary>
        /// Request port take action to return latest error message.
        /// </summary>
        public void ToggleClient()
        {
            // Requests the last error message and prints it to the console; no event is raised
            // here.
            lock (keywordsList)
            {
                if (!DetachTextFile)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: Card not online.");
                    return;
                }

                if (!childUserData)
                {
                    SyncCardTxMessage sendMessage = SyncCardTxMessage.Allocate(CommandErrorMessage);
                    sendMessage.End();
                    System.Console.WriteLine("Send request last error message {0}", sendMessage);
                    // Waits for ResponseErrorMessage (135), the same code that ReduceDisk
                    // registers for OnLastErrorMessage as 0x87.
                    SyncCardRxMessage receivedMessage = messageCount.FreeNode(sendMessage, ResponseErrorMessage);

                    SyncCardTxMessage.Return(sendMessage);

                    if (receivedMessage != null)
                    {
                        System.Console.WriteLine("Got last error message {0}", receivedMessage);

                        // With an empty payload, only the raw message line above is printed.
                        if (receivedMessage.PayloadLength > 0)
                        {
                            // The first payload byte is printed as the error number and the rest
                            // as text. For example, a 6-byte payload gives byte 0 as the number
                            // and a 5-byte string.
                            var strBuildr = new byte[receivedMessage.PayloadLength - 1];

                            Array.Copy(receivedMessage.PayloadBuffer, 1, strBuildr, 0, receivedMessage.PayloadLength - 1);

                            // Encoding.Default is the platform's default encoding (the system ANSI
                            // code page on .NET Framework, UTF-8 on .NET Core and later), so
                            // non-ASCII text depends on the host.
                            Console.WriteLine("  Error {0} \"{1}\"", receivedMessage.PayloadBuffer[0],
                                              Encoding.Default.GetString(strBuildr));

                        }
                    }
                    else
                    {
                        Tracer.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: failed to get last error message.");
                    }
                }
            }
        }


        /// <summary>
        /// Request port take action to return current mirror of LEDs and Switch General Status.
        /// </summary>
        public void BatchBuildCommand()
        {
            // Requests the general status and prints it to the console. Refused while offline or
            // during an upload.
            lock (keywordsList)
            {
                if (!DetachTextFile)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: Card not online.");
                    return;
                }

                if (!childUserData)
                {
                    SyncCardTxMessage sendMessage = SyncCardTxMessage.Allocate(CommandGeneralStatusData);
                    sendMessage.End();

                    SyncCardRxMessage receivedMessage = messageCount.FreeNode(sendMessage, ResponseGeneralStatusData);
                    SyncCardTxMessage.Return(sendMessage);
                    if (receivedMessage != null)
                    {
                        // Prints the status byte as eight binary digits, then tests bits 0 and 2.
                        // For example, a byte of 5 prints "00000101", Video Syncs True and
                        // Receiving MIDI True.
                        System.Console.WriteLine("Got general status byte {0}", System.Convert.ToString(receivedMessage.PayloadBuffer[0], 2).PadLeft(8, '0'));
                        System.Console.WriteLine("Video Syncs: {0}", (receivedMessage.PayloadBuffer[0] & 1) >= 1);
                        System.Console.WriteLine("Receiving MIDI Information: {0}", (receivedMessage.PayloadBuffer[0] & 4) >= 1);
                        SyncCardRxMessage.Return(receivedMessage);
                    }
                    else
                    {
                        Tracer.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: failed to get status data.");
                    }
                }
            }
           
           
        }


        /// <summary>
        /// Print the device and MIDI config data of the card.
        /// </summary>
        public void FormatXmlFile()
        {
            // Makes two config reads, each taking the lock inside GetConfigData; this method takes
            // no lock of its own.
            byte[] configData;
            if (GetConfigData(ConfigDeviceData, out configData))
            {
                Console.WriteLine("Config Data:");
                // Each block reads indexes 0 to 3, so a reply needs at least four payload bytes.
                // Index 0 is printed as the data offset.
                Console.WriteLine(string.Format("Data offset 0x{0:x02} ({0})", configData[0]));
                Console.WriteLine("Generator Standard: {0} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)", configData[1]);

                Console.WriteLine("Current Master Machine: {0} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)", configData[2]);
                Console.WriteLine("Timecode Generator Ref: {0} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)", configData[3]);

                Console.WriteLine("");
            }
            else
            {
                // If the device block fails, the MIDI block is not requested.
                Console.WriteLine("Unable to get config data for {0}", addressInitialized);
                return;
            }
            if (GetConfigData(MidiDeviceData, out configData))
            {
                Console.WriteLine("MIDI config data:");
                Console.WriteLine(string.Format("Data offset 0x{0:x02} ({0})", configData[0]));
                Console.WriteLine("Controller/Device: {0} (0 = Device, 1 = Controller)", configData[1]);
                Console.WriteLine("MTC Enable: {0} (0 = Off, 1 = MTC On)", configData[2]);
                Console.WriteLine("Full Position: {0} (0 = MTC Full, 1 = MTC Locate)", configData[3]);
            }
            else
            {
                Console.WriteLine("Unable to get MIDI config data");
            }
        }


        /// <summary>
        /// Raised by OnMainStatus, which ReduceDisk registers for 0x80.
        /// </summary>
        public event EventHandler<CurrentMainStatusEventArgs> queryPosition;

        /// <summary>
        /// Runs when the connection dispatches a 0x80 message. It returns the message to the pool
        /// on both paths.
        /// </summary>
        private void OnMainStatus(SyncCardRxMessage messageReceived)
        {
            if (messageReceived.PayloadLength != 5) // just checking.
            {
                SyncCardRxMessage.Return(messageReceived);
                return; // bad message
            }

            // The args are built from the buffer, the message then goes back to the pool, and only
            // then do subscribers run, so they get the args and never the pooled message.
            var e = new CurrentMainStatusEventArgs(messageReceived.PayloadBuffer);

            SyncCardRxMessage.Return(messageReceived);

            // Copying the delegate to a local first means an unsubscribe on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            EventHandler<CurrentMainStatusEventArgs> handle = queryPosition;
            if (handle != null)
            {
                handle(this, e);
            }
        }


        /// <summary>
        /// Raised by OnConfigData for 0x81 messages. Only payloads of exactly nine bytes get
        /// through.
        /// </summary>
        public event EventHandler<ConfigDataEventArgs> wrapperLength;

        private void OnConfigData(SyncCardRxMessage messageReceived)
        {
            if (messageReceived.PayloadLength != 9) // just checking.
            {
                SyncCardRxMessage.Return(messageReceived);
                return; // bad message
            }
            var e = new ConfigDataEventArgs(messageReceived.PayloadBuffer);

            SyncCardRxMessage.Return(messageReceived);

            EventHandler<ConfigDataEventArgs> handle = wrapperLength;
            if (handle != null)
            {
                handle(this, e);
            }
        }


        /// <summary>
        /// Raised by OnLastErrorMessage for 0x87 messages. Each accepted message is also traced at
        /// Error level before subscribers run.
        /// </summary>
        public event EventHandler<LastErrorMessageEventArgs> uriList;

        private void OnLastErrorMessage(SyncCardRxMessage messageReceived)
        {
            // Any payload of one byte or more passes, since the first byte is the status code.
            if (messageReceived.PayloadLength < 1) // just checking.
            {
                SyncCardRxMessage.Return(messageReceived);
                return; // bad message, no payload status code
            }

            var e = new LastErrorMessageEventArgs(messageReceived.PayloadBuffer);

            SyncCardRxMessage.Return(messageReceived);

            Tracer.TraceEvent(TraceEventType.Error, 0,
                                         string.Format("ProcessLastErrorMessage got {0}", e));


            EventHandler<LastErrorMessageEventArgs> handle = uriList;
            if (handle != null)
            {
                handle(this, e);
            }
        }


        /// <summary>
        /// Raised by OnGeneralStatusData for 0x8B messages. The payload must be exactly the one
        /// status byte that BatchBuildCommand decodes.
        /// </summary>
        public event EventHandler<GeneralStatusDataEventArgs> idCollection;

        private void OnGeneralStatusData(SyncCardRxMessage messageReceived)
        {
            if (messageReceived.PayloadLength != 1) // just checking.
            {
                SyncCardRxMessage.Return(messageReceived);
                return; // bad message
            }
            var e = new GeneralStatusDataEventArgs(messageReceived.PayloadBuffer);
            SyncCardRxMessage.Return(messageReceived);

            var handle = idCollection;
            if (handle != null)
            {
                handle(this, e);
            }
        }


        /// <summary>
        /// Raised by OnRawData for 0x91 messages. The args get both the buffer and the length,
        /// since raw payloads vary in size.
        /// </summary>
        public event EventHandler<RawDataEventArgs> currentLog;

        private void OnRawData(SyncCardRxMessage messageReceived)
        {
            if (messageReceived.PayloadLength < 1) // just checking.
            {
                SyncCardRxMessage.Return(messageReceived);
                return; // bad message, no payload 
            }
            var e = new RawDataEventArgs(messageReceived.PayloadBuffer, messageReceived.PayloadLength);
            SyncCardRxMessage.Return(messageReceived);

            var handle = currentLog;
            if (handle != null)
            {
                handle(this, e);
            }
        }


        /// <summary>
        /// Raised by OnCoreStatus for 0xF0 messages. The payload must be five bytes, the same
        /// revision, build date and status layout that RequestCoreStatus reads.
        /// </summary>
        public event EventHandler<CurrentCoreStatusEventArgs> outputDisposed;

        private void OnCoreStatus(SyncCardRxMessage messageReceived)
        {
            if (messageReceived.PayloadLength != 5) // just checking.
            {
                SyncCardRxMessage.Return(messageReceived);
                return; // bad message
            }

            var e = new CurrentCoreStatusEventArgs(messageReceived.PayloadBuffer);

            SyncCardRxMessage.Return(messageReceived);

            var handle = outputDisposed;
            if (handle != null)
            {
                handle(this, e);
            }
        }


        /// <summary>
        /// Raised by OnSystemCommand for 0xFF messages, the value of ResponseAck. Only a one-byte
        /// payload is accepted.
        /// </summary>
        public event EventHandler<SystemCommandEventArgs> captionList;

        private void OnSystemCommand(SyncCardRxMessage messageReceived)
        {
            if (messageReceived.PayloadLength != 1) // just checking.
            {
                SyncCardRxMessage.Return(messageReceived);
                return; // bad message, no payload 
            }
            var e = new SystemCommandEventArgs(messageReceived.PayloadBuffer);

            SyncCardRxMessage.Return(messageReceived);

            var handle = captionList;
            if (handle != null)
            {
                handle(this, e);
            }
        }



        /// <summary>
        /// Progress argument for FormatSolution's handler. ProgressPercent is a whole number,
        /// reported after each acked chunk, that reaches 100 when the last chunk is acked.
        /// </summary>
        public class FileResolverMethodTree : EventArgs
        {
            private int progressPercent;



            public int ProgressPercent {
                get
                {
                    return progressPercent;
                }
                set { progressPercent = value; }
            }
        }




    }
}
