/*
 * Drives one sync card over a connection object. It brings the card into its main program mode,
 * registers the handlers that turn unsolicited replies into events, and runs the firmware upload
 * in 16-byte chunks. Outgoing requests pass through guarded methods that take the nextHandler
 * lock, check the DisconnectDomain flag and refuse to send while messageHandle is set.
 * EnableDialog must run first, since it stores the connection in fontPosition, which every
 * instance request uses afterwards. During a firmware upload, messageHandle stays set from the
 * download request until FinishProgramDownload, so port traffic and most requests return false or
 * null meanwhile. Every allocated tx and rx message is handed back with Return once its data has
 * been read.
 */
using System;
using PRIRORA.Severity;
using PRIRORA.SyncCard.Gpi;
using PRIRORA.SyncCard.Midi;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using System.IO;
using System.Timers;
using PRIRORA.SyncCard;

namespace SyncCard
{
    class ViewSerializerMemoryResolver : OutlineTokenMemoryResolver, IProvidesPortComms
    {
        #region Fields

        /// <summary>
        /// Trace source named "SyncCard", used for errors, warnings and verbose protocol steps
        /// throughout the class.
        /// </summary>
        protected static readonly SeverityTraceSource Logger = new SeverityTraceSource(
            nameof(SyncCard));

        /// <summary>
        /// Second trace source, "SyncCard(info)", created with SourceLevels.Information so that
        /// connection and firmware milestones can be traced apart from the verbose source.
        /// </summary>
        protected static readonly SeverityTraceSource LoggerInformation = new SeverityTraceSource(nameof(SyncCard) + "(info)", SourceLevels.Information);

        #endregion

        /// <summary>
        /// Backing field for OpenWindow; the constructor sets it, so the getter's assert fires only
        /// if null is assigned later.
        /// </summary>
        private GpioPort gpioPort;

        /// <summary>
        /// The getter asserts the port is set before handing it out; EnableDialog and FindCondition
        /// both read this property.
        /// </summary>
        internal GpioPort OpenWindow
        {
            get
            {
                PriroraAssert.Assert(gpioPort != null);
                return  gpioPort;
            }
            set => gpioPort = value;
        }

        /// <summary>
        /// Backing field for CloneStub, set in the constructor.
        /// </summary>
        private MidiPort midiPort;

        /// <summary>
        /// The getter asserts non-null like the other port properties; EnableDialog wires two of
        /// this port's methods to opcodes 0x8A and 0x8D.
        /// </summary>
        public MidiPort CloneStub
        {
            get
            {
                PriroraAssert.Assert(midiPort!=null);
                return midiPort;
            }
            set => midiPort = value;
        }
        /// <summary>
        /// Backing field for ResolveDomain, set in the constructor.
        /// </summary>
        private TimecodePort timecodePort;

        /// <summary>
        /// The getter asserts non-null; most of the opcode handlers registered in EnableDialog
        /// belong to this port.
        /// </summary>
        public TimecodePort ResolveDomain
        {
            get
            {
                PriroraAssert.Assert(timecodePort!=null);
                return timecodePort;
            }
            set => timecodePort = value;
        }

        /// <summary>
        /// Each port receives this instance, so all three ports exist before any connection is
        /// attached; fontPosition stays unset until EnableDialog.
        /// </summary>
        public ViewSerializerMemoryResolver(string name) : base(name)
        {
            OpenWindow = new GpioPort(this);
            CloneStub = new MidiPort(this);
            ResolveDomain = new TimecodePort(this);
        }

        /// <summary>
        /// Prints the base state and then each port, each port's lines indented two spaces more
        /// than its heading; with indent "  " the port details start at four spaces.
        /// </summary>
        public override void FindCondition(string indent)
        {
            base.FindCondition(indent);
            Console.WriteLine($"{indent}Timecode port:");
            ResolveDomain.Show((indent + "  "));
            Console.WriteLine($"{indent}Midi port:");
            CloneStub.Show((indent + "  "));
            Console.WriteLine($"{indent}GPIO port:");
            OpenWindow.Show((indent + "  "));
        }

        /// <summary>
        /// Forwards straight to the connection, without taking the nextHandler lock or checking the
        /// card is online.
        /// </summary>
        public void RemoveVector()
        {
            fontPosition.FreeEmulator();
        }

        /// <summary>
        /// A null message throws before the lock is taken. Afterwards the method returns false
        /// while a firmware download holds messageHandle, and Send is reached only when
        /// DisconnectDomain is true.
        /// </summary>
        public bool SendMessageToHardware(SyncCardTxMessage messageToSend)
        {
            if (messageToSend == null) { throw new ArgumentNullException(nameof(messageToSend), "Message to send cannot be null"); }
            // Sharing nextHandler with EnableDialog and the firmware methods means a send cannot
            // interleave with a connection swap or an upload in progress.
            lock (nextHandler)
            {
                // messageHandle is set by EnterFirmwareUpdateMode, so normal traffic is refused
                // for the whole download.
                if (messageHandle) { return false; }
                return DisconnectDomain && fontPosition.Send(messageToSend);
            }
        }

        /// <summary>
        /// Explicit interface implementation, reachable only through an IProvidesPortComms
        /// reference; it follows the same null, download and online rules as SendMessageToHardware
        /// but uses the connection's DetachDisk.
        /// </summary>
        bool IProvidesPortComms.SendMessageWithAckToHardware(SyncCardTxMessage messageToSend)
        {
            if (messageToSend == null) { throw new ArgumentNullException(nameof(messageToSend), "Message to send cannot be null"); }
            lock (nextHandler)
            {
                if (messageHandle) { return false; }
                return DisconnectDomain && fontPosition.DetachDisk(messageToSend);
            }
        }

        /// <summary>
        /// Returns the reply whose opcode matches responseOpCode, or null when the message is
        /// refused, the card is offline or no reply comes back; the caller then owns the returned
        /// rx message.
        /// </summary>
        SyncCardRxMessage IProvidesPortComms.SendMessageToHardwareAndAwaitResponse(SyncCardTxMessage messageToSend, byte responseOpCode)
        {
            if (messageToSend == null) { throw new ArgumentNullException(nameof(messageToSend), "Message to send cannot be null"); }
            lock (nextHandler)
            {
                if (messageHandle) { return null; }
                return DisconnectDomain ? fontPosition.SortControl(messageToSend, responseOpCode) : null;
            }
        }

        /// <summary>
        /// Attaches a connection and brings the card into a known state. The whole sequence runs
        /// under nextHandler, and the nested locks taken by ReduceMethod and
        /// RequestCoreStatusVersion are allowed because C# locks are re-entrant on the same thread.
        /// </summary>
        internal void EnableDialog(BitmapEventArgsMemoryResolver connection, string name)
        {
            lock (nextHandler)
            {
                // This assignment must come first: every call below that talks to the card goes
                // through fontPosition.
                fontPosition = connection;
                nameInstance = name;
                LoggerInformation.TraceEvent(TraceEventType.Information, 0, $"Connecting to sync card {BuildCondition}");
                OpenWindow.RequestGpiData(false);
                // Both firmware updaters are given the card's current revisions here. Either value
                // is 0 when the card is offline or does not reply.
                Singleton<SyncCardManager>.Instance.SyncCardFirmwareUpdater.ListProcess = ReduceMethod();
                Singleton<SyncCardManager>.Instance.SyncCardCoreFirmwareUpdater.LoadEditor = RequestCoreStatusVersion();
                // MIDI timecode is written as disabled to EEPROM on every connect, before the
                // handlers are registered.
                ResolveDomain.WriteMidiTimecodeEnableToEeprom(MidiTimeCodeEnableDisable.Disable);
                // Maps each reply opcode to the method that processes it. The unsolicited-reply
                // handlers defined in this class sit at 0x80, 0x81, 0x87, 0x8B, 0x91, 0xF0 and
                // 0xFF, and the rest go to the ports.
                connection.ReduceMethod(0x80, ProcessCurrentMainStatus);
                connection.ReduceMethod(0x81, ProcessConfigData);
                connection.ReduceMethod(0x82, OpenWindow.ProcessGpioData);
                connection.ReduceMethod(0x83, ResolveDomain.TestEmulator);
                connection.ReduceMethod(0x84, ResolveDomain.OpenWindow);
                connection.ReduceMethod(0x85, ResolveDomain.CloneStub);
                connection.ReduceMethod(0x86, ResolveDomain.ResolveDomain);
                connection.ReduceMethod(0x87, ProcessLastErrorMessage);
                connection.ReduceMethod(0x88, ResolveDomain.RemoveVector);
                connection.ReduceMethod(0x89, ResolveDomain.EnableDialog);
                connection.ReduceMethod(0x8A, CloneStub.ListConnection);
                connection.ReduceMethod(0x8B, ProcessGeneralStatusData);
                connection.ReduceMethod(0x8D, CloneStub.JoinVector);
                connection.ReduceMethod(0x90, ResolveDomain.DisposeSelection);
                connection.ReduceMethod(0x91, ProcessRawData);
                connection.ReduceMethod(0x93, ResolveDomain.ViewAction);
                connection.ReduceMethod(0xF0, ProcessCurrentCoreStatus);
                connection.ReduceMethod(0xFF, ProcessSystemCommand);
                // Set only after every handler is registered, so a warning for an unhandled
                // message names an opcode that really has no handler.
                connection.WarnOnUnhandledMessage = true;
                // The default timecode source is sent last, once replies to it can already be
                // dispatched.
                ResolveDomain.SendTimecodeSource(SyncCardConstants.DefaultTimecodeSource);
            }
        }

        /// <summary>
        /// Static, so it works on a bare connection rather than fontPosition. It returns true only
        /// when both the core status and the main status report 0x02, which the log text calls main
        /// program mode. Trace: card reports 0x02, is reset and then reports 0x00;
        /// EnableMainProgram runs and the status becomes 0x02; the third block is skipped, the main
        /// status is 0x02, and the method returns true.
        /// </summary>
        internal static bool ViewAction(BitmapEventArgsMemoryResolver connection)
        {
            Logger.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting core status");
            // RequestCoreStatusStatus returns 0xff when no reply arrives, so a silent card takes
            // the same path as one in an unexpected mode.
            var status = RequestCoreStatusStatus(connection);
            // A card already in main program mode at startup is still reset, so every start goes
            // through the enable step below.
            if (status == 0x02)
            {
                Logger.TraceEvent(TraceEventType.Warning, 0, "StartSyncCard: Resetting card as in main program mode at startup.");
                if (!ResetCard(connection))
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }
                // The one-second pause gives the reset card time before it is queried again.
                System.Threading.Thread.Sleep(1000);
            }
            status = RequestCoreStatusStatus(connection);
            if (status != 0x02)
            {
                Logger.TraceEvent(TraceEventType.Verbose, 0, $"StartSyncCard: Card in mode {status} not main program. Trying to enter main program mode.");
                // Status 0x00 is the one non-main mode this step expects; any other value is
                // logged as an error, but the enable attempt still runs.
                if (status != 0x00)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Sync card in mode {status} when discovered.");
                }
                // A failed enable is not fatal here: status stays non-0x02, and the block below
                // then resets and retries once.
                if (!EnableMainProgram(connection))
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to enable main program mode. Will try resetting card.");
                }
                else
                {
                    status = RequestCoreStatusStatus(connection);
                    Logger.TraceEvent(TraceEventType.Verbose, 0, $"StartSyncCard: Status is {status} after enabling main program mode.");
                }
            }
            // Last attempt: reset, wait, enable, and re-read. Any failure in this block ends the
            // start with false.
            if (status != 0x02)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Resetting card as not in main program mode (in mode {status}).");
                if (!ResetCard(connection))
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Failed to reset sync card");
                    return false;
                }
                System.Threading.Thread.Sleep(1000);
                Logger.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Enabling main program mode");
                if (!EnableMainProgram(connection))
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed trying to enable main program mode after reset.");
                    return false;
                }
                status = RequestCoreStatusStatus(connection);
                if (status != 0x02)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Sync card not in Main Program mode after reset. Mode is " + $"{status}");
                    return false;
                }
            }
            Logger.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting main status.");
            // The main program must also answer its own status request with 0x02.
            // RequestMainStatusStatus gives 0xff when there is no reply or the connection's
            // ReduceDomain is set.
            status = RequestMainStatusStatus(connection);
            if (status != 0x02)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Sync card not in Main Program mode when requesting main status.");
                return false;
            }
            Logger.TraceEvent(TraceEventType.Information, 0, "StartSyncCard: Started OK...");
            return true;
        }

        /// <summary>
        /// Switches the card into download mode for a firmware upload. From this point
        /// messageHandle blocks all normal sends until FinishProgramDownload clears it, or until
        /// the download request fails here.
        /// </summary>
        private bool EnterFirmwareUpdateMode()
        {
            // The lock is held for the whole switch, and AttachIcon already holds it when it calls
            // this method; the nested SortControl and ShowPackage calls re-enter the same lock.
            lock (nextHandler)
            {
                if (!DisconnectDomain)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Card not online.");
                    return false;
                }

                // SortControl resets the card through ResetCard, which sends only while the
                // connection's ReduceDomain is false; its result is not used here.
                this.SortControl();

                // Set before the connection changes mode, so port sends arriving from this point
                // on are refused instead of reaching the card mid-download.
                messageHandle = true;

                fontPosition.ChangeGroup();
                // A fixed two-second pause after ChangeGroup comes before the download request is
                // sent.
                System.Threading.Thread.Sleep(2000);

                // Opcode 0x72 requests download mode; the card's acceptance comes back under
                // opcode 0xFF.
                var tx = SyncCardTxMessage.Allocate(0x72);
                tx.End();
                var rx = fontPosition.SortControl(tx, 0xFF);
                SyncCardTxMessage.Return(tx);

                if (rx != null)
                {

                    // Only a non-empty reply whose first byte is 0x01 counts as acceptance. The rx
                    // message is returned before either outcome is acted on.
                    bool accepted = rx.PayloadBuffer != null && rx.PayloadLength > 0 && rx.PayloadBuffer[0] == 0x01;
                    SyncCardRxMessage.Return(rx);
                    if (accepted) { return true; }

                    Logger.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Bad response to download mode request.");
                }
                else
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
                }

                // Failure path: close the connection's download state and clear messageHandle
                // before re-enabling the main program. EnableMainProgram sends nothing while the
                // connection's ReduceDomain is true.
                fontPosition.CloseStub();
                messageHandle = false;

                this.ShowPackage();

                return false;
            }
        }

        /// <summary>
        /// Ends a download. Past the online check, CloseStub runs, messageHandle is cleared and the
        /// main program is re-enabled, whether or not the card replied. The return value reports
        /// only whether a reply arrived.
        /// </summary>
        private bool FinishProgramDownload()
        {
            lock (nextHandler)
            {
                if (!DisconnectDomain)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "FinishProgramDownload: Card not online.");
                    return false;
                }

                bool responseOk = false;

                // Opcode 0x74 ends the download, and the card answers with a core status frame
                // (0xF0), read in the same layout as RequestCoreStatus.
                var tx = SyncCardTxMessage.Allocate(0x74);
                tx.End();
                var rx = fontPosition.SortControl(tx, 0xF0);
                SyncCardTxMessage.Return(tx);
                if (rx != null)
                {
                    // The reply is read in order: two big-endian ushorts and then a byte, so a
                    // 5-byte payload gives revision, build date and status.
                    int buildRevision = rx.GetUShortBigEndian();
                    int buildDateRevision = rx.GetUShortBigEndian();
                    byte status = rx.GetByte();
                    SyncCardRxMessage.Return(rx);

                    Logger.TraceEvent(TraceEventType.Information, 0, $"FinishProgramDownload: Core status after download for {fontPosition.Serial}: Revision:{buildRevision:x} Build date:{buildDateRevision:x} Status:{status:x}");
                    responseOk = true;
                }

                fontPosition.CloseStub();

                // messageHandle is cleared under the same lock that set it, so no send can see a
                // half-finished change.
                messageHandle = false;

                this.ShowPackage();

                return responseOk;
            }
        }

        /// <summary>
        /// Uploads a firmware file in 16-byte chunks, each sent as opcode 0x73 and acknowledged
        /// with 0xFF. A chunk with a missing or bad ack is logged, stops the upload and fails the
        /// update. It returns false when the card is offline, the file can't be
        /// read, or the file is larger than 128 KiB.
        /// </summary>
        internal bool AttachIcon(string firmwareFile, EventHandler<ConfigInfoMemoryResolver> progressHandler)
        {
            // The lock is held for the entire upload, so every other caller that locks nextHandler
            // waits until the update finishes or fails.
            lock (nextHandler)
            {
                if (!DisconnectDomain)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Card not online.");
                    return false;
                }
                LoggerInformation.TraceEvent(TraceEventType.Information, 0, $"SyncCard: FirmwareUpdate: Starting update firmware from file \"{firmwareFile}\"");
                byte[] firmwareData;
                // Any read failure, such as a missing file or denied access, is caught and logged,
                // and the method returns false without touching the card.
                try
                {
                    firmwareData = System.IO.File.ReadAllBytes(firmwareFile);
                }
                catch (System.Exception ex)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Reading firmware file failed with {ex}");
                    return false;
                }
                bool programmingSuccessful = false;
                Logger.TraceEvent(TraceEventType.Information, 0, $"FirmwareUpdate: Read in {firmwareData.Length} bytes");
                // The limit is 128 * 1024 = 131072 bytes; a file of exactly that size is still
                // programmed.
                if (firmwareData.Length <= (128 * 1024))
                {
                    Logger.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: The firmware looks OK");
                    if (EnterFirmwareUpdateMode())
                    {
                        Logger.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Entered download mode OK... Sending data...");
                        int position = 0;
                        bool acksOk = true;

                        // Each pass sends at most 16 bytes. A 48-byte file goes out as three
                        // chunks at positions 0, 16 and 32.
                        while (position < firmwareData.Length)
                        {
                            // The last chunk takes whatever remains: a 40-byte file ends with an
                            // 8-byte chunk at position 32. Since len never exceeds 16, the byte
                            // cast below cannot overflow.
                            int len = firmwareData.Length - position;
                            if (len > 16) { len = 16; }
                            var tx = SyncCardTxMessage.Allocate(0x73);
                            tx.AddBuffer(firmwareData, position, (byte)len);
                            tx.End();
                            Logger.TraceEvent(TraceEventType.Verbose, 0, $"FirmwareUpdate: Send data position:{position} length:{len} data:{tx}");
                            // The tick count taken before the send is used only to log how long
                            // the ack took.
                            int time = Environment.TickCount;
                            // Each chunk waits for a 0xFF reply, and a first payload byte of 0x01
                            // counts as a good ack.
                            var rx = fontPosition.SortControl(tx, 0xFF);
                            SyncCardTxMessage.Return(tx);

                            if (rx == null)
                            {
                                Logger.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Failed to get data ack at position:{position}" +
                                                                              $" length:{len}");
                                acksOk = false;
                            }
                            else if (rx.PayloadLength == 0)
                            {
                                Logger.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Got empty data ack at position:{position} " +
                                                                              $"length:{len}");
                                acksOk = false;
                            }
                            else if (rx.PayloadBuffer[0] != 0x01)
                            {
                                Logger.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Unexpected data ack value:" +
                                                                              $"{rx.PayloadBuffer[0]:x} at position:{position} " +
                                                                              $"length:{len}");
                                acksOk = false;
                            }
                            else if (rx.PayloadBuffer[0] == 0x01)
                            {
                                Logger.TraceEvent(TraceEventType.Verbose, 0, $"FirmwareUpdate: Got ack for position:{position}" +
                                                                                $" length:{len} after {Environment.TickCount - time}");
                            }

                            // The reply goes back to the pool on every outcome, before the loop
                            // decides whether to stop.
                            if (rx != null)
                            {
                                SyncCardRxMessage.Return(rx);
                            }

                            // The first bad ack ends the loop, and the remaining data is not sent;
                            // acksOk stays false and fails the result below.
                            if (!acksOk)
                            {
                                break;
                            }

                            // Progress is reported only after an acknowledged chunk. The
                            // percentage is truncated: with a 48-byte file, 16/48 gives 33, 32/48
                            // gives 66 and 48/48 gives 100.
                            position += len;
                            if (progressHandler != null)
                            {
                                // The handler runs on the uploading thread while nextHandler is
                                // still held.
                                progressHandler(this, new ConfigInfoMemoryResolver {ProgressPercent = (int) ((float)position / (float)firmwareData.Length * 100f)});
                            }
                            // Ten milliseconds separate consecutive chunks.
                            System.Threading.Thread.Sleep(10);
                        }
                        Logger.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: All data sent.");
                        // FinishProgramDownload runs even after a broken upload, so the card
                        // leaves download mode and messageHandle is cleared; success needs both a
                        // finish reply and every ack.
                        programmingSuccessful = FinishProgramDownload() && acksOk;
                        if (programmingSuccessful)
                        {
                            LoggerInformation.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Programming finished OK.");
                        }
                        else
                        {
                            Logger.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Programming failed to finish...");
                        }
                    }
                    else
                    {
                        Logger.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Failed to put card into download mode.");
                    }
                }
                else
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Firmware longer than 128k so not programming...");
                }
                return programmingSuccessful;
            }
        }

        /// <summary>
        /// Sends opcode 0x20 and reads the 0x80 reply as two big-endian ushorts and a byte. Nothing
        /// is sent while the connection's ReduceDomain is set.
        /// </summary>
        private static bool RequestMainStatus(BitmapEventArgsMemoryResolver connection, out ushort revision, out ushort buildDate, out byte status)
        {
            if (!connection.ReduceDomain)
            {
                var tx = SyncCardTxMessage.Allocate(0x20);
                tx.End();
                var rx = connection.SortControl(tx, 0x80);
                SyncCardTxMessage.Return(tx);
                if (rx != null)
                {
                    revision = rx.GetUShortBigEndian();
                    buildDate = rx.GetUShortBigEndian();
                    status = rx.GetByte();
                    SyncCardRxMessage.Return(rx);
                    return true;
                }
            }

            // On failure the outputs are 0, 0 and 0xff, so a status check against 0x02 cannot pass
            // by accident.
            revision = 0; buildDate = 0; status = 0xff;
            return false;
        }

        /// <summary>
        /// Reduces RequestMainStatus to its status byte; 0xff stands for no reply or a connection
        /// that would not send.
        /// </summary>
        private static byte RequestMainStatusStatus(BitmapEventArgsMemoryResolver connection)
        {
            ushort version, buildDate;
            byte status;
            if (RequestMainStatus(connection, out version, out buildDate, out status)) { return status; }
            return 0xff;
        }

        /// <summary>
        /// Returns the main program revision, or 0 when the card is offline or gives no status
        /// reply; EnableDialog passes this value to the firmware updater.
        /// </summary>
        public ushort ReduceMethod()
        {
            lock (nextHandler)
            {
                if (!DisconnectDomain)
                {
                    Logger.TraceEvent (TraceEventType.Error, 0, "RequestMainStatusVersion: Card not online.");
                    return 0;
                }

                ushort revision, buildDate;
                byte status;
                if (RequestMainStatus(fontPosition, out revision, out buildDate, out status)) { return revision; }
                return 0;
            }
        }

        /// <summary>
        /// Console diagnostic that prints the main status with four-digit revision and build fields
        /// and a two-digit status; it prints nothing when the request fails.
        /// </summary>
        public void  FreeEmulator()
        {
            lock (nextHandler)
            {
                if (!DisconnectDomain)
                {
                    Logger.TraceEvent (TraceEventType.Error, 0, "ShowMainStatus: Card not online.");
                    return;
                }

                ushort revision, buildDate;
                byte status;
                if (RequestMainStatus(fontPosition, out revision, out buildDate, out status))
                {
                    Console.WriteLine($"GetMainStatus for {fontPosition.Serial}: Rev 0x{revision:x4} Build 0x{buildDate:x4} Status 0x{status:x2}");
                }
            }
        }

        /// <summary>
        /// Sends opcode 0x70 and reads the 0xF0 reply in the same layout as the main status. Unlike
        /// RequestMainStatus it does not check ReduceDomain, and on failure its status output is 0,
        /// not 0xff.
        /// </summary>
        private static bool RequestCoreStatus(BitmapEventArgsMemoryResolver connection, out ushort revision, out ushort buildDate, out byte status)
        {
            // The outputs are cleared first, because the out parameters must be assigned on both
            // paths.
            revision = 0; buildDate = 0; status = 0;
            var tx = SyncCardTxMessage.Allocate(0x70);
            tx.End();
            var rx = connection.SortControl(tx, 0xF0);
            SyncCardTxMessage.Return(tx);
            if (rx != null)
            {
                revision = rx.GetUShortBigEndian();
                buildDate = rx.GetUShortBigEndian();
                status = rx.GetByte();
                SyncCardRxMessage.Return(rx);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts a failed core status request into 0xff, which ViewAction treats like any mode
        /// other than 0x02.
        /// </summary>
        private static byte RequestCoreStatusStatus(BitmapEventArgsMemoryResolver connection)
        {
            ushort version, buildDate;
            byte status;
            if (RequestCoreStatus(connection, out version, out buildDate, out status))
            {
                Logger.TraceEvent(TraceEventType.Verbose, 0, $"RequestCoreStatusStatus: Got status {status}");
                return status;
            }

            return 0xff;
        }

        /// <summary>
        /// Core firmware revision under the lock, or 0 when the card is offline or silent;
        /// EnableDialog passes this to the core firmware updater.
        /// </summary>
        private ushort RequestCoreStatusVersion()
        {
            lock (nextHandler)
            {
                if (!DisconnectDomain)
                {
                    Logger.TraceEvent (TraceEventType.Error, 0, "RequestCoreStatusVersion: Card not online.");
                    return 0;
                }

                ushort revision, buildDate;
                byte status;
                if (RequestCoreStatus(fontPosition, out revision, out buildDate, out status))
                {
                    Logger.TraceEvent (TraceEventType.Verbose, 0, $"RequestCoreStatusVersion: Got version {revision}");
                    return revision;
                }

                return 0;
            }
        }

        /// <summary>
        /// Prints the core status in unpadded hexadecimal, unlike FreeEmulator's fixed-width
        /// fields.
        /// </summary>
        public void  DetachDisk()
        {
            lock (nextHandler)
            {
                if (!DisconnectDomain)
                {
                    Logger.TraceEvent (TraceEventType.Error, 0, "ShowCoreStatus: Card not online.");
                    return;
                }

                ushort revision, buildDate;
                byte status;
                if (RequestCoreStatus(fontPosition, out revision, out buildDate, out status))
                {
                    Console.WriteLine($"GetCoreStatus for {fontPosition.Serial}: Revision:{revision:x} Build date:{buildDate:x} Status:{status:x}");
                }
            }
        }

        /// <summary>
        /// Sends opcode 0x75 and does not wait for a reply; the result only says whether Send
        /// succeeded. It refuses a null connection and a connection whose ReduceDomain is set.
        /// </summary>
        private static bool ResetCard(BitmapEventArgsMemoryResolver connection)
        {
            if (connection == null)
            {
                Logger.TraceEvent (TraceEventType.Error, 0, "ResetCard: Connection null.");
                return false;
            }
            if (connection.ReduceDomain)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "ResetCard: Cannot reset because updating firmware.");
                return false;
            }

            var tx = SyncCardTxMessage.Allocate(0x75);
            tx.End();
            bool ok = connection.Send(tx);
            SyncCardTxMessage.Return(tx);
            return ok;
        }

        /// <summary>
        /// Reset under the lock without the online check that other requests make; before
        /// EnableDialog, fontPosition is null, and ResetCard then returns false.
        /// </summary>
        public bool  SortControl()
        {
            lock (nextHandler)
            {
                return ResetCard(fontPosition);
            }
        }

        /// <summary>
        /// Sends opcode 0x08 with no reply expected; refused while offline or during a firmware
        /// download.
        /// </summary>
        public bool  HideEmulator()
        {
            lock (nextHandler)
            {
                if (!DisconnectDomain)
                {
                    Logger.TraceEvent (TraceEventType.Error, 0, "ResetEeprom: Card not online.");
                    return false;
                }
                if (!messageHandle)
                {
                    var tx = SyncCardTxMessage.Allocate(0x08);
                    tx.End();
                    bool ok = fontPosition.Send(tx);
                    SyncCardTxMessage.Return(tx);
                    return ok;
                }
                return false;
            }
        }

        /// <summary>
        /// Sends opcode 0x71. After the send it always sleeps one second, even when Send fails, so
        /// a status query made right after the call gives the card that time.
        /// </summary>
        private static bool EnableMainProgram(BitmapEventArgsMemoryResolver connection)
        {
            if (connection == null)
            {
                Logger.TraceEvent (TraceEventType.Error, 0, "EnableMainProgram: Connection null.");
                return false;
            }

            // While the connection's ReduceDomain is set, nothing is sent and there is no pause.
            if (!connection.ReduceDomain)
            {
                var tx = SyncCardTxMessage.Allocate(0x71);
                tx.End();
                bool ok = connection.Send(tx);
                SyncCardTxMessage.Return(tx);
                System.Threading.Thread.Sleep(1000);
                return ok;
            }

            return false;
        }

        /// <summary>
        /// Locked wrapper over EnableMainProgram on the current connection; it is also the last
        /// step of both firmware mode exits.
        /// </summary>
        public bool ShowPackage()
        {
            lock (nextHandler)
            {
                return EnableMainProgram(fontPosition);
            }
        }

        /// <summary>
        /// Reads one config block: opcode 0x21 carries the offset byte, and the 0x81 reply's
        /// payload becomes configData. configData is null whenever the method returns false.
        /// </summary>
        private bool  GetConfigData(byte offset, out byte[] configData)
        {
            lock (nextHandler)
            {
                configData = null;
                if (!DisconnectDomain)
                {
                    Logger.TraceEvent (TraceEventType.Error, 0, "GetConfigData: Card not online.");
                    return false;
                }
                if (!messageHandle)
                {
                    var tx = SyncCardTxMessage.Allocate(0x21);
                    tx.AddByte(offset);
                    tx.End();
                    var rx = fontPosition.SortControl(tx, 0x81);
                    SyncCardTxMessage.Return(tx);
                    if (rx != null)
                    {
                        System.Console.WriteLine("Got config data {0}", rx);
                        // The payload is copied into an array of exactly PayloadLength bytes,
                        // because the rx message goes back to the pool immediately afterwards.
                        configData = new byte[rx.PayloadLength];
                        Array.Copy(rx.PayloadBuffer, configData, rx.PayloadLength);
                        SyncCardRxMessage.Return(rx);
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Sends opcode 0x07 and returns only whether the send went out; the card's reply is not
        /// awaited.
        /// </summary>
        public bool FindTemplate()
        {
            lock (nextHandler)
            {
                if (!DisconnectDomain)
                {
                    Logger.TraceEvent (TraceEventType.Error, 0, "ResetErrorFlag: Card not online.");
                    return false;
                }
                if (!messageHandle)
                {
                    var tx = SyncCardTxMessage.Allocate(0x07);
                    tx.End();
                    bool ok = fontPosition.Send(tx);
                    SyncCardTxMessage.Return(tx);
                    return ok;
                }
                return false;
            }
        }

        /// <summary>
        /// Asks for the last error with opcode 0x27 and prints the 0x87 reply. The first payload
        /// byte is the error number, and the rest is text.
        /// </summary>
        public void FreeNetwork()
        {
            lock (nextHandler)
            {
                if (!DisconnectDomain)
                {
                    Logger.TraceEvent (TraceEventType.Error, 0, "RequestErrorMessage: Card not online.");
                    return;
                }
                if (!messageHandle)
                {
                    var tx = SyncCardTxMessage.Allocate(0x27);
                    tx.End();
                    System.Console.WriteLine("Send request last error message {0}", tx);
                    var rx = fontPosition.SortControl(tx, 0x87);
                    SyncCardTxMessage.Return(tx);
                    if (rx != null)
                    {
                        System.Console.WriteLine("Got last error message {0}", rx);
                        if (rx.PayloadLength > 0)
                        {
                            // A 4-byte payload gives the error number plus 3 characters; a 1-byte
                            // payload prints an empty string.
                            byte[] chars = new byte[rx.PayloadLength - 1];
                            Array.Copy(rx.PayloadBuffer, 1, chars, 0, rx.PayloadLength - 1);
                            System.Console.WriteLine("  Error {0} \"{1}\"", rx.PayloadBuffer[0], System.Text.Encoding.Default.GetString(chars));
                        }
                        SyncCardRxMessage.Return(rx);
                    }
                    else
                    {
                        Logger.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: failed to get last error message.");
                    }
                }
            }
        }

        /// <summary>
        /// Requests the general status byte with opcode 0x2B and prints it, its reply arriving as
        /// 0x8B.
        /// </summary>
        public void DisconnectTextFile()
        {
            lock (nextHandler)
            {
                if (!DisconnectDomain)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: Card not online.");
                    return;
                }
                if (!messageHandle)
                {
                    var tx = SyncCardTxMessage.Allocate(0x2B);
                    tx.End();
                    // The tx message is returned to the pool once the request is done, as in the
                    // other requests.
                    var rx = fontPosition.SortControl(tx, 0x8B);
                    SyncCardTxMessage.Return(tx);

                    if (rx != null)
                    {
                        // The status byte is printed as eight binary digits; for example, 5 prints
                        // "00000101".
                        System.Console.WriteLine("Got general status byte {0}",  System.Convert.ToString(rx.PayloadBuffer[0], 2).PadLeft(8, '0'));
                        // Bit 0 is reported as video syncs and bit 2 as MIDI reception; for 0x05
                        // both print True.
                        System.Console.WriteLine("Video Syncs: {0}", (rx.PayloadBuffer[0] & 0x01) >= 0x01);
                        System.Console.WriteLine("Receiving MIDI Information: {0}", (rx.PayloadBuffer[0] & 0x04) >= 0x04);
                        SyncCardRxMessage.Return(rx);
                    }
                    else
                    {
                        Logger.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: failed to get status data.");
                    }
                }
            }
        }

        /// <summary>
        /// Prints two config blocks, the general one at offset 0x00 and the MIDI one at 0x30. In
        /// each, byte 0 is printed as the data offset and bytes 1 to 3 as settings, and the second
        /// read happens only if the first succeeds.
        /// </summary>
        public void RemoveBuilder()
        {
            byte[] configData;
            if (!GetConfigData(0x00, out configData))
            {
                System.Console.WriteLine("Unable to get config data for {0}", nodeID);
                return;
            }

            System.Console.WriteLine("Config Data:");
            System.Console.WriteLine($"Data offset 0x{configData[0]:x02} ({configData[0]})");
            System.Console.WriteLine("Generator Standard: {0} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)", configData[1]);
            System.Console.WriteLine("Current Master Machine: {0} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)", configData[2]);
            System.Console.WriteLine("Timecode Generator Ref: {0} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)", configData[3]);
            System.Console.WriteLine();

            // configData is overwritten with the MIDI block; a failure here still leaves the
            // general block already printed.
            if (!GetConfigData(0x30, out configData))
            {
                System.Console.WriteLine("Unable to get MIDI config data");
                return;
            }

            System.Console.WriteLine("MIDI config data:");
            System.Console.WriteLine($"Data offset 0x{configData[0]:x02} ({configData[0]})");
            System.Console.WriteLine("Controller/Device: {0} (0 = Device, 1 = Controller)", configData[1]);
            System.Console.WriteLine("MTC Enable: {0} (0 = Off, 1 = MTC On)", configData[2]);
            System.Console.WriteLine("Full Position: {0} (0 = MTC Full, 1 = MTC Locate)", configData[3]);
        }

        /// <summary>
        /// Raised by ProcessCurrentMainStatus for each valid 0x80 frame.
        /// </summary>
        public event EventHandler<CurrentMainStatusEventArgs> rootGenerator;
        /// <summary>
        /// Each handler returns replies of the wrong size to the pool and drops them. Valid
        /// replies are returned once the event args have been built from them.
        /// </summary>
        void ProcessCurrentMainStatus(SyncCardRxMessage message)
        {
            // Five bytes matches the main status layout: 2 for the revision, 2 for the build date
            // and 1 for the status.
            if (message.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            // The message goes back to the pool before the event is raised, so subscribers only
            // ever see the event args.
            var args = new CurrentMainStatusEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);
            rootGenerator?.Invoke(this, args);
        }

        /// <summary>
        /// Raised by ProcessConfigData for each 0x81 frame of exactly 9 bytes.
        /// </summary>
        public event EventHandler<ConfigDataEventArgs> currentNode;

        void ProcessConfigData(SyncCardRxMessage message)
        {
            // Only a 9-byte payload is accepted here, while GetConfigData copies any length; a
            // reply of another size is dropped.
            if (message.PayloadLength != 9)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new ConfigDataEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);
            currentNode?.Invoke(this, args);
        }

        /// <summary>
        /// Raised for each 0x87 frame; the error is also traced at Error level before subscribers
        /// run.
        /// </summary>
        public event EventHandler<LastErrorMessageEventArgs> variableToken;
        void ProcessLastErrorMessage(SyncCardRxMessage message)
        {
            // Any non-empty payload is accepted, since the error text after the first byte can
            // have any length.
            if (message.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new LastErrorMessageEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);
            Logger.TraceEvent (TraceEventType.Error, 0, $"ProcessLastErrorMessage got {args}");
            variableToken?.Invoke(this, args);
        }

        /// <summary>
        /// Raised for each 0x8B frame carrying exactly one status byte.
        /// </summary>
        public event EventHandler<GeneralStatusDataEventArgs> activeCancel;
        void ProcessGeneralStatusData(SyncCardRxMessage message)
        {
            if (message.PayloadLength != 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new GeneralStatusDataEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);
            activeCancel?.Invoke(this, args);
        }

        /// <summary>
        /// Raised for each non-empty 0x91 frame.
        /// </summary>
        public event EventHandler<RawDataEventArgs> uriInitialized;
        void ProcessRawData(SyncCardRxMessage message)
        {
            if (message.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            // PayloadLength is passed alongside the buffer so the args know how many bytes count,
            // as GetConfigData does when copying.
            var args = new RawDataEventArgs(message.PayloadBuffer, message.PayloadLength);
            SyncCardRxMessage.Return(message);
            uriInitialized?.Invoke(this, args);
        }

        /// <summary>
        /// Raised for each 0xF0 frame of 5 bytes, the core status layout.
        /// </summary>
        public event EventHandler<CurrentCoreStatusEventArgs> dataEnabled;
        void ProcessCurrentCoreStatus(SyncCardRxMessage message)
        {
            // Same 5-byte rule as the main status, matching the fields RequestCoreStatus reads.
            if (message.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new CurrentCoreStatusEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);
            dataEnabled?.Invoke(this, args);
        }

        /// <summary>
        /// Raised for each 0xFF frame whose payload is a single byte.
        /// </summary>
        public event EventHandler<SystemCommandEventArgs> syncObjectCache;
        void ProcessSystemCommand(SyncCardRxMessage message)
        {
            if (message.PayloadLength != 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new SystemCommandEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);
            syncObjectCache?.Invoke(this, args);
        }

        /// <summary>
        /// Progress event args passed to AttachIcon's progressHandler; ProgressPercent runs from 0
        /// up to 100 when every chunk is acknowledged.
        /// </summary>
        public class ConfigInfoMemoryResolver : EventArgs
        {
            private int progressPercent;

            public int ProgressPercent
            {
                get => progressPercent;
                set => progressPercent = value;
            }
        }
    }
}
