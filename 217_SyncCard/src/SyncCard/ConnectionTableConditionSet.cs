/*
 * Wraps one sync card link: it owns the GPIO, MIDI and timecode port objects, sends commands
 * through the connection stored in logCount, and turns the card's reply codes into .NET events.
 * EditFile has to run before most instance calls, because it stores the connection, reads the
 * firmware revisions and registers a handler for each reply code. Most instance methods take
 * lockHeader and return a failure value when DeleteAddin is false. They also refuse to send while
 * parentNode is true, which the firmware path sets while the bus is yielded for programming. The
 * static helpers, QuotePartition and the Request, Reset and Enable helpers, work on whatever
 * connection is passed in, so they can run before an instance is attached. Outgoing messages come
 * from the SyncCardTxMessage pool and are handed back after each send, and every received message
 * is handed back with SyncCardRxMessage.Return once its bytes have been read.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.SyncCard;
using PRIRORA.SyncCard.Gpi;
using PRIRORA.SyncCard.Midi;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;
using System.Text;

namespace SyncCard
{
    internal class ConnectionTableConditionSet : FileProviderConditionSet, IProvidesPortComms
    {
        // For logging purposes.
        protected static readonly SeverityTraceSource wrapperLength = new SeverityTraceSource("SyncCard");

        // Write informational messages in this tracesource to make sync card communications logging more readable.
        protected static readonly SeverityTraceSource wrapperAvailable = new SeverityTraceSource("SyncCard(info)", System.Diagnostics.SourceLevels.Information);

        // The GPI port object.
        internal GpioPort AddAspect
        {
            get
            {
                // The getter asserts that the backing field is set. The constructor assigns it, so
                // the assert only trips if the setter is later given null.
                PriroraAssert.Assert(gpioPort != null);
                return gpioPort;
            }
            set
            {
                // The setter has no null check. A null value is only caught by the assert on the
                // next read.
                gpioPort = value;
            }
        }
        private GpioPort gpioPort;
        
        // The Midi port object.
        public MidiPort BatchBuildPackage
        {
            get
            {
                // This getter uses the same assert pattern as the GPI port, and it holds once the
                // constructor has run.
                PriroraAssert.Assert(midiPort != null);
                return midiPort;
            }
            set
            {
                midiPort = value;
            }
        }
        private MidiPort midiPort;

        // The active timecode port for output.
        public TimecodePort AttachResource
        {
            get
            {
                // This is the timecode port that EditFile and many of the registered reply
                // handlers use, so it must stay non-null after construction.
                PriroraAssert.Assert(activeOutput != null);
                return activeOutput;
            }
            set
            {
                activeOutput = value;
            }
        }
        private TimecodePort activeOutput;

        /// <summary> Construct an instance. </summary>
        /// <param name="portName"> Serial port name to use. </param>

        // The constructor.
        public ConnectionTableConditionSet(string portName) : base(portName)
        {
            // Each port is handed this instance. After these three lines, every port getter's
            // assert holds.
            AddAspect = new GpioPort(this);
            BatchBuildPackage = new MidiPort(this);
            AttachResource = new TimecodePort(this);
        }

        // Utility to display this object in a human readable format.
        public override void DisableClient(string indent)
        {
            // Prints the base object first, then each port indented two more spaces. The getters
            // assert, so this fails if a port was later set to null.
            base.DisableClient(indent);
            System.Console.WriteLine(indent + "Timecode port:");
            AttachResource.Show(indent + "  ");
            System.Console.WriteLine(indent + "Midi port:");
            BatchBuildPackage.Show(indent + "  ");
            System.Console.WriteLine(indent + "GPIO port:");
            AddAspect.Show(indent + "  ");
        }

        // Request general status data.  Response is the Notify_GeneralStatusData event.
        public void GenerateSymbol()
        {
            // Passes straight to logCount.PublishMenuItem. Unlike the send methods below, it takes
            // no lockHeader and checks neither DeleteAddin nor parentNode.
            logCount.PublishMenuItem();
        }

        /// <summary>
        /// Send a message to the sync card with no response.
        /// </summary>
        /// <param name="messageToSend"> message to send. </param>
        /// <returns> true if message was sent to the hardware. </returns>

        // Send a message on this connection.
        public bool SendMessageToHardware(SyncCardTxMessage messageToSend)
        {
            // Null is rejected before the lock is taken, so a null argument throws even when the
            // card is offline or the bus is yielded.
            if (messageToSend == null)
            {
                throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
            }
            lock (lockHeader)
            {
                // While parentNode is true, the bus is yielded for firmware programming (see
                // EnterFirmwareUpdateMode). Normal traffic is refused with false rather than held
                // back.
                if (parentNode)
                {
                    return false;
                }
                // The && short-circuits, so when DeleteAddin is false, logCount.Send is never
                // called and false comes back.
                return DeleteAddin && logCount.Send(messageToSend);
            }
        }

        /// <summary>
        /// Send a message and await an ACK response.
        /// </summary>
        /// <param name="messageToSend"> message to send. </param>
        /// <returns> true if OK and a ACK received. </returns>

        bool IProvidesPortComms.SendMessageWithAckToHardware(SyncCardTxMessage messageToSend)
        {
            // This is an explicit interface implementation, so it can only be called through an
            // IProvidesPortComms reference, not on the class type.
            if (messageToSend == null)
            {
                throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
            }
            lock (lockHeader)
            {
                if (parentNode)
                {
                    return false;
                }
                // QuoteMenuItem is the acknowledged send, and both gates above return false before
                // it is reached.
                return DeleteAddin && logCount.QuoteMenuItem(messageToSend);
            }
        }

        /// <summary>
        /// Send a message and await any response.
        /// </summary>
        /// <param name="messageToSend"> The message to send. </param>
        /// <returns> A reponse message, or null if none. </returns>

        SyncCardRxMessage IProvidesPortComms.SendMessageToHardwareAndAwaitResponse(SyncCardTxMessage messageToSend, byte awaitedResponseCommand)
        {
            // Null throws before locking, the same as in the plain send.
            if (messageToSend == null)
            {
                throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
            }
            lock (lockHeader)
            {
                if (parentNode)
                {
                    return null;
                }
                // Null is returned in three cases: the bus is yielded, the card is offline, or
                // EnableLine gets no reply for awaitedResponseCommand. Callers in this class hand
                // every non-null EnableLine result back with SyncCardRxMessage.Return.
                if (DeleteAddin)
                {
                    return logCount.EnableLine(messageToSend, awaitedResponseCommand);
                }
                return null;
            }
        }

        // Start a given connection to a port.
        internal void EditFile(TemplateHelperConditionSet connection, string name)
        {
            // The whole setup runs under lockHeader, so sends from other threads cannot interleave
            // with a partly configured connection.
            lock (lockHeader)
            {
                // logCount must be set before ViewPage and RequestCoreStatusVersion below, because
                // both query whatever connection logCount holds. Both also take lockHeader again,
                // which C# lock allows on the same thread.
                logCount = connection;
                activeCategory = name;
                wrapperAvailable.TraceEvent(TraceEventType.Information, 0, "Connecting to sync card " + UnregisterSelection);
                AddAspect.RequestGpiData(false);

                // Both updaters receive revisions read at this moment. Each call returns 0 when
                // DeleteAddin is false or no reply arrives, so in those cases the updaters are
                // given 0.
                Singleton<SyncCardManager>.Instance.SyncCardFirmwareUpdater.InsertBuilder = ViewPage();
                Singleton<SyncCardManager>.Instance.SyncCardCoreFirmwareUpdater.DeleteStore = RequestCoreStatusVersion();
                AttachResource.WriteMidiTimecodeEnableToEeprom(MidiTimeCodeEnableDisable.Disable); // Override default

                // Each reply code is bound to one handler. The codes match the replies awaited
                // elsewhere in this class: 128 main status, 129 config data, 135 last error, 139
                // general status, 240 core status and 255 ACK.
                connection.RegisterRegistry(128, ProcessCurrentMainStatus);
                connection.RegisterRegistry(129, ProcessConfigData);
                connection.RegisterRegistry(130, AddAspect.ProcessGpioData);
                connection.RegisterRegistry(131, AttachResource.ListPackage);
                connection.RegisterRegistry(132, AttachResource.NavigateDomain);
                connection.RegisterRegistry(133, AttachResource.AddAspect);
                connection.RegisterRegistry(134, AttachResource.BatchBuildPackage);
                connection.RegisterRegistry(135, ProcessLastErrorMessage);
                connection.RegisterRegistry(136, AttachResource.AttachResource);
                connection.RegisterRegistry(137, AttachResource.GenerateSymbol);
                connection.RegisterRegistry(138, BatchBuildPackage.ResolveSymbol);
                connection.RegisterRegistry(139, ProcessGeneralStatusData);
                connection.RegisterRegistry(141, BatchBuildPackage.GenerateProject);
                connection.RegisterRegistry(144, AttachResource.DisableClient);
                connection.RegisterRegistry(145, ProcessRawData);
                connection.RegisterRegistry(147, AttachResource.EditFile);
                connection.RegisterRegistry(240, ProcessCurrentCoreStatus);
                connection.RegisterRegistry(255, ProcessAck);

                // This is switched on only after every handler above has been registered.
                connection.WarnOnUnhandledMessage = true;
                // The default timecode source is sent last, after every timecode port handler has
                // been registered.
                AttachResource.SendTimecodeSource(SyncCardConstants.DefaultTimecodeSource);
            }
        }

        // Try to make sure the sync card is in communications mode and firmware is running to respond to commands.
        internal static bool QuotePartition(TemplateHelperConditionSet connection)
        {
            // Every check in this method treats status 2 as main program mode.
            // RequestCoreStatusStatus returns 255 when no reply arrives, so a silent card never
            // passes a check.
            wrapperLength.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting core status");
            byte status = RequestCoreStatusStatus(connection);
            // A card already in main program mode at startup is still reset, then given one second
            // before its status is read again.
            if (status == 2)
            {
                wrapperLength.TraceEvent(TraceEventType.Warning, 0, "StartSyncCard: Resetting card as in main program mode at startup.");
                if (!ResetCard(connection))
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }
                System.Threading.Thread.Sleep(1000);
            }
            // The status is read again so the decision below reflects the card after any reset.
            // For example, a card that answered 2 above and was reset may now report another mode.
            status = RequestCoreStatusStatus(connection);
            if (status != 2)
            {
                wrapperLength.TraceEvent(TraceEventType.Verbose, 0, string.Format("StartSyncCard: Card in mode {0} not main program. Trying to enter main program mode.", status));
                // Only a mode other than 0 and 2 is logged as an error. A 255 from a missing reply
                // also lands in that error branch.
                if (status != 0)
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, string.Format("StartSyncCard: Sync card in mode {0} when discovered.", status));
                }
                // A failed enable is not fatal here. status keeps its old value, which is not 2,
                // so the reset path below runs.
                if (!EnableMainProgram(connection))
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to enable main program mode. Will try resetting card.");
                }
                else 
                {
                    // EnableMainProgram has already slept for one second, so the card has had time
                    // to start before this read.
                    status = RequestCoreStatusStatus(connection);
                    wrapperLength.TraceEvent(TraceEventType.Verbose, 0, string.Format("StartSyncCard: Status is {0} after enabling main program mode.", status));                    
                }
            }
            // This is the last resort: reset, wait, enable, then read. Any failure in that chain
            // returns false. Example: the card answers 0 and the enable succeeds, but the status
            // stays 0, so the card is reset and enabled again and must then report 2.
            if (status != 2)
            {
                wrapperLength.TraceEvent(TraceEventType.Error, 0, string.Format("StartSyncCard: Resetting card as not in main program mode (in mode {0}).", status));
                if (!ResetCard(connection))
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                System.Threading.Thread.Sleep(1000);    // Give it time to restart, just being safe

                wrapperLength.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Enabling main program mode");
                if (!EnableMainProgram(connection))
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed trying to enable main program mode after reset.");
                    return false;
                }
                status = RequestCoreStatusStatus(connection);
                if (status != 2)
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, string.Format("StartSyncCard: Sync card not in Main Program mode after reset. Mode is {0}", status));
                    return false;
                }
            }
            // Check that we can actually talk to the firmware.
            wrapperLength.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting main status.");
            // Core status alone does not settle it. Main status uses a separate request and reply
            // pair (32 and 128) and must also report 2. RequestMainStatusStatus returns 255 when
            // connection.GenerateAspect is true or nothing answers.
            var foo = RequestMainStatusStatus(connection);
            if (foo != 2)
            {
                wrapperLength.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Sync card not in Main Program mode when requesting main status.");
                return false;
            }
            wrapperLength.TraceEvent(TraceEventType.Information, 0, "StartSyncCard: Started OK...");
            return true;
        }

        // Make sure we're in firmware mode so we can program a new firmware.
        private bool EnterFirmwareUpdateMode()
        {
            // The sequence is: reset the card, yield the bus, wait, then request download mode.
            // Any step after the bus is yielded that fails is undone before returning false.
            lock (lockHeader)
            {
                if (!DeleteAddin)
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Card not online.");
                    return false;
                }
                // SelectActivity resets the card, and its result is ignored. It also takes
                // lockHeader again, which the reentrant lock allows.
                SelectActivity();
                // Yield control of the bus we use to communicate with the sync card to allow firmware programming to happen.
                parentNode = true;
                // Once parentNode is set, the instance methods that check it refuse to send, but
                // this method and SortResource keep calling logCount.EnableLine directly.
                logCount.CloseSymbol();
                System.Threading.Thread.Sleep(2000);    // Give it time to go away and be ready

                // Now put the card into download mode and wait for the ACK.
                SyncCardTxMessage m = SyncCardTxMessage.Allocate(114);
                m.End();

                // 255 is the ACK reply code, the same one ProcessAck is registered for in
                // EditFile.
                SyncCardRxMessage lblResponse = logCount.EnableLine(m, 255);
                // The outgoing message goes back to the pool as soon as EnableLine returns,
                // whatever the reply was.
                SyncCardTxMessage.Return(m);
                if (lblResponse != null)
                {
                    // Only an ACK whose first payload byte is 1 counts as acceptance. A null
                    // buffer or an empty payload counts as a refusal. The response is returned to
                    // the pool before the result is acted on, so nothing below reads it.
                    bool accepted = (lblResponse.PayloadBuffer != null) &&
                         (lblResponse.PayloadLength > 0) &&
                         (lblResponse.PayloadBuffer[0] == 1);
                    SyncCardRxMessage.Return(lblResponse);
                    if (accepted)
                    {
                        // On success, parentNode stays true and the bus stays yielded.
                        // FinishProgramDownload is what restores it, so any caller that gets true
                        // has to reach that call.
                        return true;
                    }
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Bad response to download mode request.");
                }
                else
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
                }
                // The failure path undoes the steps above in reverse order: SplitBookmark on the
                // connection, clear parentNode, then AttachDisk to switch main program mode back
                // on.
                logCount.SplitBookmark();
                parentNode = false;
                AttachDisk();
                return false;
            }
        }

        // Tell the sync card the download is done and verification can be done, and we want to reboot with the new firmware.
        private bool FinishProgramDownload()
        {
            lock (lockHeader)
            {
                // This runs while parentNode is still true from EnterFirmwareUpdateMode, which is
                // why it sends through logCount directly instead of through the gated send
                // methods.
                if (!DeleteAddin)
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, "FinishProgramDownload: Card not online.");
                    return false;
                }
                bool success = false;

                SyncCardTxMessage m = SyncCardTxMessage.Allocate(116);
                m.End();
                // The awaited reply is 240, the core status code. It is read in the same layout
                // RequestCoreStatus uses: two big-endian ushorts, then one byte.
                SyncCardRxMessage response = logCount.EnableLine(m, 240);
                SyncCardTxMessage.Return(m);
                if (response != null)
                {
                    var revision = response.GetUShortBigEndian();
                    var buildDate = response.GetUShortBigEndian();
                    var status = response.GetByte();
                    SyncCardRxMessage.Return(response);

                    wrapperLength.TraceEvent(TraceEventType.Information, 0, "FinishProgramDownload: Core status after download for " + string.Format("{0}: Revision:{1:x} Build date:{2:x}", logCount.Serial, revision, buildDate) + string.Format(
                                                   " Status:{0:x}", status));
                    // success depends only on a reply arriving. The status byte is logged but not
                    // checked.
                    success = true;
                }

                // The bus is restored whether or not a reply came.
                logCount.SplitBookmark();
                parentNode = false;
                AttachDisk();

                return success;
            }
        }

        // Send firmware to the sync card.
        internal bool SortResource(string fileName, EventHandler<QueueInfoConditionSet> progressHandler)
        {
            lock (lockHeader)
            {
                // The offline check comes before the file is read, so a missing card fails without
                // touching the disk.
                if (!DeleteAddin)
                {
                    ConnectionTableConditionSet.wrapperLength.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Card not online.");
                    return false;
                }

                ConnectionTableConditionSet.wrapperAvailable.TraceEvent(TraceEventType.Information, 0, "SyncCard: FirmwareUpdate: Starting update firmware from file \"" + fileName + "\"");

                // The download format for the sync card firmware is a dumb byte array.
                byte[] buffer;
                try
                {
                    // Any read failure, such as a missing file or denied access, is logged and
                    // turned into false. The exception does not leave this method.
                    buffer = File.ReadAllBytes(fileName);
                }
                catch (Exception e)
                {
                    ConnectionTableConditionSet.wrapperLength.TraceEvent(TraceEventType.Error, 0, string.Format("FirmwareUpdate: Reading firmware file failed with {0}", e));
                    return false;
                }

                bool success = false;
                ConnectionTableConditionSet.wrapperLength.TraceEvent(TraceEventType.Information, 0, string.Format("FirmwareUpdate: Read in {0} bytes",
                                                                             buffer.Length));
                // Check that it's reasonable to program it into the boot mem.
                if (buffer.Length <= 131072)
                {
                    // 131072 bytes is the 128k limit named in the rejection log. A file of exactly
                    // that size is accepted. An empty file also passes, in which case the loop
                    // sends nothing and only FinishProgramDownload talks to the card.
                    ConnectionTableConditionSet.wrapperLength.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: The firmware looks OK");

                    // EnterFirmwareUpdateMode takes lockHeader again. When it returns true, the
                    // bus stays yielded until FinishProgramDownload runs below.
                    if (EnterFirmwareUpdateMode())
                    {
                        ConnectionTableConditionSet.wrapperLength.TraceEvent(TraceEventType.Information,
                                                                0, "FirmwareUpdate: Entered download mode OK... Sending data...");

                        // Download 16 bytes at a time.
                        int position = 0;
                        bool ackFailed = false;
                        // Chunking example: a 40-byte file is sent as 16 bytes at position 0, 16
                        // bytes at 16, then 8 bytes at 32. position then equals 40 and the loop
                        // ends.
                        while (position < buffer.Length)
                        {
                            int length = buffer.Length - position;
                            if (length > 16)
                            {
                                length = 16;
                            }
                            SyncCardTxMessage m = SyncCardTxMessage.Allocate(115);
                            // The byte cast never truncates, because length is at most 16 here.
                            m.AddBuffer(buffer, position, (byte)length);
                            m.End();
                            ConnectionTableConditionSet.wrapperLength.TraceEvent(TraceEventType.Verbose,
                                                                    0, string.Format("FirmwareUpdate: Send data position:{0} length:{1}",
                                                                                     position, length) + string.Format(" data:{0}", m));
                            // The tick count is used only for the verbose log of how long each ACK
                            // took.
                            int startTick = Environment.TickCount;
                            // Each chunk waits for its own 255 ACK before the next one is built,
                            // so only one chunk is ever awaiting a reply.
                            SyncCardRxMessage response = logCount.EnableLine(m, 255);
                            SyncCardTxMessage.Return(m);
                            // A missing or bad ACK is logged and stops the loop. FinishProgramDownload
                            // still runs, but the update is then reported as failed.
                            if (response == null)
                            {
                                ConnectionTableConditionSet.wrapperLength.TraceEvent(TraceEventType.Error,
                                                                        0, string.Format("FirmwareUpdate: Failed to get data ack at position:{0}", position) + string.Format(" length:{0}",
                                                                                                                                                            length));
                            }
                            else
                            {
                                if (response.PayloadLength == 0)
                                {
                                    ConnectionTableConditionSet.wrapperLength.TraceEvent(TraceEventType.Error, 0, string.Format("FirmwareUpdate: Got empty data ack at position:{0} ", position) + string.Format("length:{0}", length));
                                }
                                else if (response.PayloadBuffer[0] != 1)
                                {
                                    ConnectionTableConditionSet.wrapperLength.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Unexpected data ack value:" + string.Format("{0:x} at position:{1} ", response.PayloadBuffer[0],
                                                                        position) + string.Format("length:{0}", length));
                                }
                                else if (response.PayloadBuffer[0] == 1)
                                {
                                    ConnectionTableConditionSet.wrapperLength.TraceEvent(TraceEventType.Verbose, 0, string.Format("FirmwareUpdate: Got ack for position:{0}", position) + string.Format(
                                                                 " length:{0} after {1}", length,
                                                                 Environment.TickCount - startTick));
                                }
                            }
                            // The three failure tests from the logging branches are recomputed
                            // here, before the response goes back to the pool, so the buffer is
                            // read while it is still held.
                            ackFailed = response == null || response.PayloadLength == 0 || response.PayloadBuffer[0] != 1;
                            if (response != null)
                            {
                                SyncCardRxMessage.Return(response);
                            }
                            if (ackFailed)
                            {
                                break;
                            }
                            // position advances only after a good ACK, so after a break it still
                            // points at the chunk that failed.
                            position += length;

                            // Tell caller about progress.
                            if (progressHandler != null)
                            {
                                // Float division gives the percentage. For a 100-byte file, the
                                // first call reports (16 / 100) * 100 = 16 and the last reports
                                // 100. The handler runs on this thread while lockHeader is held.
                                progressHandler(this, new QueueInfoConditionSet { ProgressPercent = (int)(((float)position / (float)buffer.Length) * 100) });
                            }

                            // A 10 ms pause follows every acknowledged chunk. A 131072-byte file
                            // is 8192 chunks, so it spends about 82 seconds in these sleeps alone.
                            System.Threading.Thread.Sleep(10);
                        }
                        ConnectionTableConditionSet.wrapperLength.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: All data sent.");
                        // FinishProgramDownload is the left operand, so it runs even after a
                        // failed ACK. Swapping the operands would skip it on failure and leave
                        // parentNode true.
                        success = FinishProgramDownload() && !ackFailed;
                        if (success)
                        {
                            ConnectionTableConditionSet.wrapperAvailable.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Programming finished OK.");
                        }
                        else
                        {
                            ConnectionTableConditionSet.wrapperLength.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Programming failed to finish...");
                        }
                    }
                    else
                    {
                        ConnectionTableConditionSet.wrapperLength.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Failed to put card into download mode.");
                    }
                }
                else
                {
                    ConnectionTableConditionSet.wrapperLength.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Firmware longer than 128k so not programming...");
                }
                return success;
            }
        }

        // Send request for main status and get a response.
        private static bool RequestMainStatus(TemplateHelperConditionSet connection, out ushort revision, out ushort buildDate, out byte status)
        {
            // No request is sent while connection.GenerateAspect is true. That case and a missing
            // reply both give revision 0, build date 0 and status 255.
            if (!connection.GenerateAspect)
            {
                SyncCardTxMessage m = SyncCardTxMessage.Allocate(32);
                m.End();
                // Command 32 goes out and reply 128 is awaited. The reply is read as a big-endian
                // revision, a big-endian build date and one status byte, and only then handed back
                // to the pool.
                SyncCardRxMessage response = connection.EnableLine(m, 128);
                SyncCardTxMessage.Return(m);
                if (response != null)
                {
                    revision = response.GetUShortBigEndian();
                    buildDate = response.GetUShortBigEndian();
                    status = response.GetByte();
                    SyncCardRxMessage.Return(response);
                    return true;
                }
            }
            revision = 0;
            buildDate = 0;
            status = 255;
            return false;
        }
        /// <summary>
        /// Reduces RequestMainStatus to its status byte, with 255 on failure. QuotePartition
        /// compares this value against 2.
        /// </summary>
        private static byte RequestMainStatusStatus(TemplateHelperConditionSet connection)
        {
            ushort revision;
            ushort buildDate;
            byte status;
            if (RequestMainStatus(connection, out revision, out buildDate, out status))
            {
                return status;
            }
            return 255;
        }

        // Used outside this class.
        // Request main status and get a version.
        public ushort ViewPage()
        {
            // Returns the main firmware revision. It returns 0 both when the card is offline and
            // when no reply comes.
            lock (lockHeader)
            {
                if (!DeleteAddin)
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, "RequestMainStatusVersion: Card not online.");
                    return 0;
                }
                ushort revision;
                ushort buildDate;
                byte status;
                if (RequestMainStatus(logCount, out revision, out buildDate, out status))
                {
                    return revision;
                }
                return 0;
            }
        }

        // Used outside this class.
        // Request main status and show it.
        public void SplitPackage()
        {
            // Only the offline case is traced. When no reply arrives, nothing is printed. The
            // revision and build date are printed as four hex digits and the status as two.
            lock (lockHeader)
            {
                if (!DeleteAddin)
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, "ShowMainStatus: Card not online.");
                    return;
                }
                ushort revision;
                ushort buildDate;
                byte status;
                if (RequestMainStatus(logCount, out revision, out buildDate, out status))
                {
                    System.Console.WriteLine(string.Format("GetMainStatus for {0}: Rev 0x{1:x4} Build 0x{2:x4} Status 0x{3:x2}",
                                                         logCount.Serial, revision, buildDate, status));
                }
            }
        }

        // Request core status and get a response.
        private static bool RequestCoreStatus(TemplateHelperConditionSet connection, out ushort revision, out ushort buildDate, out byte status)
        {
            // Unlike RequestMainStatus, this sends without checking connection.GenerateAspect. On
            // failure, status is left at 0 here, and the wrapper below reports 255 instead.
            revision = 0;
            buildDate = 0;
            status = 0;
            // Command 112 goes out and reply 240 comes back, with the same three fields as main
            // status.
            SyncCardTxMessage m = SyncCardTxMessage.Allocate(112);
            m.End();
            SyncCardRxMessage response = connection.EnableLine(m, 240);
            SyncCardTxMessage.Return(m);
            if (response != null)
            {
                revision = response.GetUShortBigEndian();
                buildDate = response.GetUShortBigEndian();
                status = response.GetByte();
                SyncCardRxMessage.Return(response);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Turns a failed request into 255, so callers see 255 rather than the 0 that
        /// RequestCoreStatus leaves in status on failure.
        /// </summary>
        private static byte RequestCoreStatusStatus(TemplateHelperConditionSet connection)
        {
            ushort revision;
            ushort buildDate;
            byte status;
            if (RequestCoreStatus(connection, out revision, out buildDate, out status))
            {
                wrapperLength.TraceEvent(TraceEventType.Verbose, 0, string.Format("RequestCoreStatusStatus: Got status {0}", status));
                return status;
            }
            return 255;
        }

        // Request core status and get a version.
        private ushort RequestCoreStatusVersion()
        {
            // EditFile calls this to pass the core revision to the core firmware updater. It logs
            // the revision at Verbose level and returns 0 when the card is offline or does not
            // answer.
            lock (lockHeader)
            {
                if (!DeleteAddin)
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, "RequestCoreStatusVersion: Card not online.");
                    return 0;
                }
                ushort revision;
                ushort buildDate;
                byte status;
                if (RequestCoreStatus(logCount, out revision, out buildDate, out status))
                {
                    wrapperLength.TraceEvent(TraceEventType.Verbose, 0, string.Format("RequestCoreStatusVersion: Got version {0}", revision));
                    return revision;
                }
                return 0;
            }
        }

        // Request core status and show it.
        public void DisposeNode()
        {
            // Writes to the console only. It prints the core revision, build date and status in
            // unpadded hex, and prints nothing when no reply comes.
            lock (lockHeader)
            {
                if (!DeleteAddin)
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, "ShowCoreStatus: Card not online.");
                    return;
                }
                ushort revision;
                ushort buildDate;
                byte status;
                if (RequestCoreStatus(logCount, out revision, out buildDate, out status))
                {
                    System.Console.WriteLine(string.Format("GetCoreStatus for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}",
                                                             logCount.Serial, revision, buildDate, status));
                }
            }
        }

        // Allow the card to reset after a second.
        private static bool ResetCard(TemplateHelperConditionSet connection)
        {
            // Because this is static, the connection has to be passed in. A null connection and a
            // true GenerateAspect each refuse with a logged error and false.
            if (connection == null)
            {
                wrapperLength.TraceEvent(TraceEventType.Error, 0, "ResetCard: Connection null.");
                return false;
            }
            if (connection.GenerateAspect)
            {
                wrapperLength.TraceEvent(TraceEventType.Error, 0, "ResetCard: Cannot reset because updating firmware.");
                return false;
            }
            SyncCardTxMessage m = SyncCardTxMessage.Allocate(117);
            m.End();
            // The message is sent without waiting for a reply, so true only means it was sent.
            // QuotePartition sleeps for one second after a successful reset so the card can
            // restart.
            bool result = connection.Send(m);
            SyncCardTxMessage.Return(m);
            return result;
        }

        // Used outside this class.
        // Allow the card to reset after a second.
        public bool SelectActivity()
        {
            lock (lockHeader)
            {
                // This does not check DeleteAddin or parentNode. ResetCard's own null and
                // GenerateAspect checks are the only gates.
                return ResetCard(logCount);
            }
        }

        // Used outside this class.
        // Clear the sync card eeprom.
        public bool ConnectPane()
        {
            lock (lockHeader)
            {
                // false means one of three things: the card is offline, the bus is yielded, or
                // Send failed. Command 8 is sent without waiting for a reply.
                if (!DeleteAddin)
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, "ResetEeprom: Card not online.");
                    return false;
                }
                if (!parentNode)
                {
                    SyncCardTxMessage m = SyncCardTxMessage.Allocate(8);
                    m.End();
                    bool success = logCount.Send(m);
                    SyncCardTxMessage.Return(m);
                    return success;
                }
                return false;
            }
        }

        // Enable firmware main operation instead of boot loader operation.
        private static bool EnableMainProgram(TemplateHelperConditionSet connection)
        {
            // A null connection is refused before anything else.
            if (connection == null)
            {
                wrapperLength.TraceEvent(TraceEventType.Error, 0, "EnableMainProgram: Connection null.");
                return false;
            }
            // When GenerateAspect is true, this returns false without sending.
            if (!connection.GenerateAspect)
            {
                SyncCardTxMessage m = SyncCardTxMessage.Allocate(113);
                m.End();
                bool result = connection.Send(m);
                SyncCardTxMessage.Return(m);
                // The sleep happens even when Send failed. It also runs inside whatever lock the
                // caller holds, so AttachDisk keeps other lockHeader callers waiting for a full
                // second.
                System.Threading.Thread.Sleep(1000);    // Wait for it to startup, normally firmware responds in 120mSec
                return result;
            }
            return false;
        }

        // Used outside this class.
        public bool AttachDisk()
        {
            lock (lockHeader)
            {
                // Both exits from firmware update mode call this to get back to main program mode.
                // Like SelectActivity, it skips the DeleteAddin and parentNode checks.
                return EnableMainProgram(logCount);
            }
        }

        // Get some kind of sync card config data.  Args are: 
        // Offset 0 is generator standard, can set to 0 = 25, 1 = 30, 2 = 24, 3 = 30df.
        // Offset 1 is current master machine is read only 0 = RS422, 1 = MIDI, 2 = reader, 3 = generator.
        // Offset 2 is timecode generator ref, read/write, 0 = xtal, 1 = video, 3 = MTC
        // In GetConfigData case, specify offset to get an individual item. Avoids writing a config command.
        private bool GetConfigData(byte offset, out byte[] data)
        {
            lock (lockHeader)
            {
                // data is set to null first, so every false return leaves it null.
                data = null;
                if (!DeleteAddin)
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, "GetConfigData: Card not online.");
                    return false;
                }
                if (!parentNode)
                {
                    SyncCardTxMessage m = SyncCardTxMessage.Allocate(33);
                    // The single payload byte selects which block the card returns. CloseSymbol
                    // asks for offsets 0 and 48.
                    m.AddByte(offset);
                    m.End();
                    SyncCardRxMessage response = logCount.EnableLine(m, 129);
                    SyncCardTxMessage.Return(m);
                    if (response != null)
                    {
                        System.Console.WriteLine("Got config data {0}", response);
                        // The reply is copied into a new array sized to PayloadLength before the
                        // message goes back to the pool. An empty reply gives a zero-length array
                        // and still returns true.
                        data = new byte[response.PayloadLength];
                        Array.Copy(response.PayloadBuffer, data, response.PayloadLength);
                        SyncCardRxMessage.Return(response);
                        return true;
                    }
                }
                return false;
            }
        }

        // Reset the error flag, so we receive new error messages.
        public bool IncreaseMethod()
        {
            lock (lockHeader)
            {
                if (!DeleteAddin)
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, "ResetErrorFlag: Card not online.");
                    return false;
                }
                if (!parentNode)
                {
                    // Command 7 is sent without waiting for a reply. It fails in the same three
                    // cases as ConnectPane.
                    SyncCardTxMessage m = SyncCardTxMessage.Allocate(7);
                    m.End();
                    bool success = logCount.Send(m);
                    SyncCardTxMessage.Return(m);
                    return success;
                }
                return false;
            }
        }

        /// <summary> Used outside this class. Poll for last cached error message and show it. </summary>
        public void RegisterRegistry()
        {
            // This is not the connection's RegisterRegistry used in EditFile. This one polls by
            // sending command 39 and waiting for reply 135.
            lock (lockHeader)
            {
                if (!DeleteAddin)
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: Card not online.");
                    return;
                }
                if (!parentNode)
                {
                    SyncCardTxMessage m = SyncCardTxMessage.Allocate(39);
                    m.End();
                    System.Console.WriteLine("Send request last error message {0}", m);
                    SyncCardRxMessage response = logCount.EnableLine(m, 135);
                    SyncCardTxMessage.Return(m);
                    if (response != null)
                    {
                        System.Console.WriteLine("Got last error message {0}", response);
                        // First byte is error number, rest if optional error string
                        if (response.PayloadLength > 0)
                        {
                            // The bytes after the first are the message text. For a 6-byte
                            // payload, byte 0 is the error number and bytes 1 to 5 are decoded
                            // with Encoding.Default, whose code page depends on the platform.
                            var errMsg = new byte[response.PayloadLength - 1];
                            Array.Copy(response.PayloadBuffer, 1, errMsg, 0, response.PayloadLength - 1);
                            System.Console.WriteLine("  Error {0} \"{1}\"", response.PayloadBuffer[0], Encoding.Default.GetString(errMsg));
                        }
                        // The response is handed back once, after both the length check and the
                        // printing.
                        SyncCardRxMessage.Return(response);
                    }
                    else
                    {
                        wrapperLength.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: failed to get last error message.");
                    }
                }
            }
        }

        /// <summary>
        /// Used outside this class.
        /// Request general status data and show it.
        /// </summary>
        public void PublishMenuItem()
        {
            lock (lockHeader)
            {
                if (!DeleteAddin)
                {
                    wrapperLength.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: Card not online.");
                    return;
                }
                if (!parentNode)
                {
                    SyncCardTxMessage m = SyncCardTxMessage.Allocate(43);
                    m.End();
                    SyncCardRxMessage response = logCount.EnableLine(m, 139);
                    SyncCardTxMessage.Return(m);
                    if (response != null)
                    {
                        // Bit 0 is printed as video syncs and bit 2 as MIDI reception. For a
                        // status byte of 0x05, the first line shows 00000101 and both flags print
                        // True. The test (b & 4) >= 1 is simply a check that the bit is set.
                        System.Console.WriteLine("Got general status byte {0}", Convert.ToString(response.PayloadBuffer[0], 2).PadLeft(8, '0'));
                        System.Console.WriteLine("Video Syncs: {0}", (response.PayloadBuffer[0] & 1) >= 1);
                        System.Console.WriteLine("Receiving MIDI Information: {0}", (response.PayloadBuffer[0] & 4) >= 1);
                        SyncCardRxMessage.Return(response);
                    }
                    else
                    {
                        wrapperLength.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: failed to get status data.");
                    }
                }
            }
        }

        // Request sync card config data summary and show it.
        public void CloseSymbol()
        {
            // No lock is taken here. Each GetConfigData call locks on its own, so the two reads
            // are not one consistent snapshot.
            byte[] payload;
            if (!GetConfigData(0, out payload))
            {
                System.Console.WriteLine("Unable to get config data for {0}", idPosition);
                return;
            }
            System.Console.WriteLine("Config Data:");
            // The first payload byte is printed as the data offset, so the items start at index 1.
            // Because the code indexes up to 3, the payload needs at least four bytes.
            System.Console.WriteLine(string.Format("Data offset 0x{0:x02} ({1})", payload[0], payload[0]));
            System.Console.WriteLine("Generator Standard: {0} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)", payload[1]);
            System.Console.WriteLine("Current Master Machine: {0} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)", payload[2]);
            System.Console.WriteLine("Timecode Generator Ref: {0} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)", payload[3]);

            System.Console.WriteLine();
            // If this second read fails, it prints its own message, but the first block has
            // already been shown.
            if (!GetConfigData(48, out payload))
            {
                System.Console.WriteLine("Unable to get MIDI config data");
                return;
            }
            System.Console.WriteLine("MIDI config data:");
            System.Console.WriteLine(string.Format("Data offset 0x{0:x02} ({1})", payload[0], payload[0]));
            System.Console.WriteLine("Controller/Device: {0} (0 = Device, 1 = Controller)", payload[1]);
            System.Console.WriteLine("MTC Enable: {0} (0 = Off, 1 = MTC On)", payload[2]);
            System.Console.WriteLine("Full Position: {0} (0 = MTC Full, 1 = MTC Locate)", payload[3]);
        }

        // This event is fired when a CurrentMainStatus message is received.
        public event EventHandler<CurrentMainStatusEventArgs> childContainer;
        /// <summary>
        /// Messages with any payload length other than 5 are returned to the pool and dropped. The
        /// event args are built before Return, so they read the buffer while this handler
        /// still holds it.
        /// </summary>
        private void ProcessCurrentMainStatus(SyncCardRxMessage message)
        {
            // Every path hands the message back exactly once, and any new early exit must keep
            // that rule.
            if (message.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(message);
                return;
            }
            var args = new CurrentMainStatusEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);
            childContainer?.Invoke(this, args);
        }

        // This event is fired when a Config message is received.
        public event EventHandler<ConfigDataEventArgs> currentPropStore;
        private void ProcessConfigData(SyncCardRxMessage message)
        {
            // This has the same shape as the main status handler, but a config message must be
            // exactly 9 bytes. GetConfigData copies a polled reply of any length.
            if (message.PayloadLength != 9)
            {
                SyncCardRxMessage.Return(message);
                return;
            }
            var args = new ConfigDataEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);
            currentPropStore?.Invoke(this, args);
        }

        // This event is fired when a LastErrorMessage message is received.
        public event EventHandler<LastErrorMessageEventArgs> variable;
        private void ProcessLastErrorMessage(SyncCardRxMessage message)
        {
            // Any non-empty payload is accepted, because the text after the first byte is
            // optional. The args are traced at Error level before subscribers see them.
            if (message.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }
            var args = new LastErrorMessageEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);
            wrapperLength.TraceEvent(TraceEventType.Error, 0, string.Format("ProcessLastErrorMessage got {0}", args));
            variable?.Invoke(this, args);
        }

        // This event is fired when a GeneralStatus message is received.
        public event EventHandler<GeneralStatusDataEventArgs> childWindow;
        private void ProcessGeneralStatusData(SyncCardRxMessage message)
        {
            // The payload is exactly one status byte, the same byte PublishMenuItem decodes bit by
            // bit.
            if (message.PayloadLength != 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }
            var args = new GeneralStatusDataEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);
            childWindow?.Invoke(this, args);
        }

        // This event is fired when a RawData message is received for testing debug.
        public event EventHandler<RawDataEventArgs> nameHeader;
        private void ProcessRawData(SyncCardRxMessage message)
        {
            // Any non-zero length is accepted here, and PayloadLength is passed to the args
            // explicitly, unlike the other handlers.
            if (message.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new RawDataEventArgs(message.PayloadBuffer, message.PayloadLength);
            SyncCardRxMessage.Return(message);
            nameHeader?.Invoke(this, args);
        }

        // This event is fired when a CurrentCoreStatus message is received.
        public event EventHandler<CurrentCoreStatusEventArgs> queryToken;
        private void ProcessCurrentCoreStatus(SyncCardRxMessage message)
        {
            // The payload must be five bytes, matching the 2 + 2 + 1 bytes that RequestCoreStatus
            // reads from the same reply code.
            if (message.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(message);
                return;
            }
            var args = new CurrentCoreStatusEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);
            queryToken?.Invoke(this, args);
        }

        // This event is fired when a Ack message is received.
        public event EventHandler<SystemCommandEventArgs> windowHandle;
        private void ProcessAck(SyncCardRxMessage message)
        {
            // An ACK carries a single byte. The firmware paths above treat 1 in that byte as
            // acceptance.
            if (message.PayloadLength != 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }
            var args = new SystemCommandEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);
            windowHandle?.Invoke(this, args);
        }

        /// <summary>
        /// This is the argument type for SortResource's progressHandler. SortResource sets
        /// ProgressPercent after each acknowledged chunk, rising to 100 after the last one.
        /// </summary>
        public class QueueInfoConditionSet : EventArgs
        {
            public QueueInfoConditionSet()
            {

            }
            // Progress percentage for a firmware update.
            public int ProgressPercent
            {
                get
                {
                    return progressPercent;
                }
                set
                {
                    progressPercent = value;
                }
            }
            private int progressPercent; // progress percent
        }
    }
}
