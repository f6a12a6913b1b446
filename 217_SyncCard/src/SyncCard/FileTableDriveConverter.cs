/*
 * Drives one sync card over a serial connection. It brings the card into main program mode at
 * startup, attaches a connection, routes hardware messages by id to its own handlers and to the
 * GPIO, timecode and MIDI port objects, and uploads firmware in 16-byte chunks. Requests are built
 * as pooled SyncCardTxMessage objects and sent either with Send, which expects no reply, or with
 * IncreaseStore, which waits for a reply of a given type byte. Messages go back to their pools
 * once read. Instance members take the shared activeKeywords lock and most check Connected and the
 * download flag reasonCount before talking to the card. A firmware update must run CloneStub, then
 * the chunk loop, then ReplaceVector, all inside a single hold of that lock.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using PRIRORA.SerialFramework;
using PRIRORA.Severity;
using PRIRORA.SyncCard;
using PRIRORA.SyncCard.Gpi;
using PRIRORA.SyncCard.Midi;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    /// <summary>
    /// The GPIO, timecode and MIDI port objects are given this instance when they are built. The
    /// three IProvidesPortComms send members refuse to send while reasonCount, the firmware
    /// download flag, is set.
    /// </summary>
    internal class FileTableDriveConverter : SyncCardCommonBase, IProvidesPortComms
    {
        /// <summary>
        /// Backing fields for the three port properties. Each getter asserts that its field is not
        /// null.
        /// </summary>
        private GpioPort gpioPort;
        private TimecodePort timecodePort;
        private MidiPort midiPort;
        /// <summary>
        /// Trace source for errors and verbose progress. Inside methods whose parameter is also
        /// called nameToken, it has to be written as FileTableDriveConverter.nameToken.
        /// </summary>
        protected static readonly SeverityTraceSource nameToken = new SeverityTraceSource("SyncCard");

        /// <summary>
        /// Separate trace source created at Information level, used for milestone messages such as
        /// connecting and a finished firmware update.
        /// </summary>
        protected static readonly SeverityTraceSource
            reasonInstance = new SeverityTraceSource("SyncCard(info)", SourceLevels.Information);

        /// <summary>
        /// All three ports are created here, so the asserting getters hold as long as no setter
        /// later assigns null. The MIDI port is stored through the DetachAction property.
        /// </summary>
        public FileTableDriveConverter(string nameToken)
            : base(nameToken)
        {
            GpioPort = new GpioPort(this);
            DetachAction = new MidiPort(this);
            TimecodePort = new TimecodePort(this);
        }

        /// <summary>
        /// The getter asserts that the port exists. The setter accepts any value, including null.
        /// </summary>
        internal GpioPort GpioPort
        {
            get
            {
                PriroraAssert.Assert(gpioPort != null);
                return gpioPort;
            }
            set { gpioPort = value; }
        }

        /// <summary>
        /// Exposes the MIDI port under the name DetachAction. This property has no connection to
        /// TimecodePort.DetachAction, which ToggleDirectory registers as handler 137.
        /// </summary>
        public MidiPort DetachAction
        {
            get
            {
                PriroraAssert.Assert(midiPort != null);
                return midiPort;
            }
            set { midiPort = value; }
        }

        /// <summary>
        /// The timecode port. ToggleDirectory uses it to disable MIDI timecode in EEPROM, register
        /// most of the timecode handler ids and send the default timecode source.
        /// </summary>
        public TimecodePort TimecodePort
        {
            get
            {
                PriroraAssert.Assert(timecodePort != null);
                return timecodePort;
            }
            set { timecodePort = value; }
        }

        /// <summary>
        /// Prints the base information first, then the timecode, MIDI and GPIO ports in that order.
        /// Each port gets the caller's prefix plus two spaces, so its output is indented one level
        /// under its heading.
        /// </summary>
        public override void InsertControl(string nameToken)
        {
            base.InsertControl(nameToken);
            Console.WriteLine(nameToken + "Timecode port:");
            TimecodePort.Show(nameToken + "  ");
            Console.WriteLine(nameToken + "Midi port:");
            DetachAction.Show(nameToken + "  ");
            Console.WriteLine(nameToken + "GPIO port:");
            GpioPort.Show(nameToken + "  ");
        }

        /// <summary>
        /// Forwards straight to the current connection. It takes no lock and checks neither
        /// Connected nor the download flag, so ToggleDirectory must already have set
        /// syncObjectLength.
        /// </summary>
        public void CheckEmulator()
        {
            syncObjectLength.UncheckGroup();
        }

        /// <summary>
        /// Fire-and-forget send. A null message throws. Otherwise the &amp;&amp; chain returns
        /// false without sending while a download is in progress or the card is offline, and Send
        /// is reached only when both checks pass.
        /// </summary>
        public bool SendMessageToHardware(SyncCardTxMessage messageToSend)
        {
            if (messageToSend == null)
            {
                throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
            }

            // Holding the lock keeps the checks and the send together, so ToggleDirectory cannot
            // swap the connection and a firmware update cannot set the flag between them.
            lock (activeKeywords)
            {
                return !reasonCount && Connected && syncObjectLength.Send(messageToSend);
            }
        }

        /// <summary>
        /// Same null check and gating as SendMessageToHardware, but the message goes to the
        /// connection's SaveClient instead of Send.
        /// </summary>
        bool IProvidesPortComms.SendMessageWithAckToHardware(SyncCardTxMessage nameToken)
        {
            if (nameToken == null)
            {
                throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
            }

            lock (activeKeywords)
            {
                return !reasonCount && Connected && syncObjectLength.SaveClient(nameToken);
            }
        }

        /// <summary>
        /// Returns the reply, or null when a download is in progress, the card is offline or
        /// IncreaseStore yields nothing. The byte parameter has the same name as the download flag
        /// field, which is why the flag is read as this.reasonCount.
        /// </summary>
        SyncCardRxMessage IProvidesPortComms.SendMessageToHardwareAndAwaitResponse(SyncCardTxMessage nameToken, byte reasonCount)
        {
            if (nameToken == null)
            {
                throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
            }

            lock (activeKeywords)
            {
                if (this.reasonCount)
                {
                    return null;
                }

                // The byte parameter becomes IncreaseStore's second argument. Elsewhere in this
                // class that argument is a reply type such as 129 for config data or 240 for core
                // status.
                return Connected ? syncObjectLength.IncreaseStore(nameToken, reasonCount) : null;
            }
        }


        /// <summary>
        /// Attaches a new connection and its description, then prepares the card: it reads the
        /// version numbers, disables MIDI timecode, registers a handler for each incoming message
        /// id and sends the default timecode source. The whole setup runs inside the lock, so no
        /// other locked member sees the new connection half set up.
        /// </summary>
        internal void
            ToggleDirectory(SyncCardPriroraConnection nameToken,
                            string reasonCount)
        {
            lock (activeKeywords)
            {
                // Stored before any request below, because CloseReference and UncheckBitmap reach
                // the card through this field.
                syncObjectLength = nameToken;
                ftdiDescription = reasonCount;
                reasonInstance.TraceEvent(TraceEventType.Information, 0,
                                          "Connecting to sync card " + Name);
                GpioPort.RequestGpiData(false);
                // Hands the main status version and the core status version to the two firmware
                // updaters. Each value is 0 when the card is offline or gives no reply. Both calls
                // take the lock again, which works because the C# lock is reentrant for the thread
                // that already holds it.
                SyncCardManager.Instance.SyncCardFirmwareUpdater.QuoteActivity
                    = CloseReference();
                SyncCardManager.Instance.SyncCardCoreFirmwareUpdater.CheckComponent
                    = UncheckBitmap();

                //
                // Disable the MIDI so that MIDI
                // messages from the System don't cause run around
                //
                TimecodePort
                    .WriteMidiTimecodeEnableToEeprom(MidiTimeCodeEnableDisable.Disable);

                //
                // Assign callbacks for events from hardware
                //
                nameToken.CloneAction(128, SaveStub);
                // The ids 128, 129, 135, 139 and 240 are the same bytes that the main status,
                // config data, error message, general status and core status requests pass to
                // IncreaseStore. Their handlers follow the same order.
                nameToken.CloneAction(129, FindToolbox);
                nameToken.CloneAction(130, GpioPort.ProcessGpioData);
                nameToken.CloneAction(131, TimecodePort.ExtractControl);
                nameToken.CloneAction(132, TimecodePort.ConnectPath);
                nameToken.CloneAction(133, TimecodePort.SearchVector);
                nameToken.CloneAction(134, TimecodePort.EditSymbol);
                nameToken.CloneAction(135, ViewBuilder);
                nameToken.CloneAction(136, TimecodePort.DeploySymbol);
                nameToken.CloneAction(137, TimecodePort.DetachAction);
                nameToken.CloneAction(138, DetachAction.ProcessTrackArmRxData);
                nameToken.CloneAction(139, TestRegistry);
                nameToken.CloneAction(141, DetachAction.ProcessRawMidiRxData);
                nameToken.CloneAction(144, TimecodePort.FormatStream);
                nameToken.CloneAction(145, ListXmlFile);
                nameToken.CloneAction(147, TimecodePort.DisconnectFunction);
                nameToken.CloneAction(240, NavigateTextFile);
                nameToken.CloneAction(255, DisableIcon);
                // Set only after the whole handler table above has been registered on the
                // connection.
                nameToken.WarnOnUnhandledMessage = true;

                // Sent last, after MIDI timecode has been disabled in EEPROM and every handler is
                // in place.
                TimecodePort.SendTimecodeSource(SyncCardConstants.DefaultTimecodeSource);
            }
        }

        /// <summary>
        /// Static startup sequence on a raw connection. It returns true only if the core status
        /// byte ends up as 2 and the main status byte is then also 2. For example, if the first
        /// core status read gives 2, the card is reset and given a second, and the status is read
        /// again. If it now reads 0, main program mode is enabled, which waits another second, and
        /// the status is re-read. A 2 on that read and a main status of 2 give true. The worst path
        /// waits through two resets and two enables, about four seconds.
        /// </summary>
        internal static bool AddTemplate(SyncCardPriroraConnection nameToken)
        {
            //
            // Get status byte
            //
            FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Verbose, 0,
                                                         "StartSyncCard: Getting core status");
            // ViewActivator returns 0xff when no reply arrives, so a silent card fails every
            // comparison with 2 below.
            var status = ViewActivator(nameToken);

            // A card that already reports 2 at startup is reset first. After the reset it is
            // expected to report a different status and goes through the enable path below.
            if (status == 2)
            {
                //
                // We shouldn"t be in main program mode already.
                //
                FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Warning, 0,
                                                             "StartSyncCard: Resetting card as in main program mode at startup.");
                if (!CloseBookmark(nameToken))
                {
                    FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                                 "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                //
                // Give the card plenty of time to reset.
                //
                Thread.Sleep(1000);
            }

            //
            // Get status byte again because we want to make sure the card is in the
            // main program mode.
            //
            status = ViewActivator(nameToken);

            //
            // If the card isn't in main program mode then put it in main program mode.
            //
            if (status != 2)
            {
                FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Verbose, 0,
                                                             string.Format("StartSyncCard: Card in mode {0} not main program. Trying to enter main program mode.",
                                                                           status));
                // Any status other than 0, including the 0xff no-reply value, is logged as an
                // error. The method still tries to enable main program mode anyway.
                if (status != 0)
                {
                    FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                                 string.Format("StartSyncCard: Sync card in mode {0} when discovered.",
                                                                               status));
                }

                // When enabling fails, the status is not read again. It keeps its old value, which
                // is not 2, so the reset block below runs.
                if (!RemoveResource(nameToken))
                {
                    FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                                 "StartSyncCard: Failed to enable main program mode. Will try resetting card.");
                }
                else
                {
                    status = ViewActivator(nameToken);
                    FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Verbose, 0,
                                                                 string.Format("StartSyncCard: Status is {0} after enabling main program mode.",
                                                                               status));
                }
            }

            // Last attempt: reset, wait, enable, then verify. A failure at any of these steps
            // returns false.
            if (status != 2)
            {
                FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                             string.Format("StartSyncCard: Resetting card as not in main program mode (in mode {0}).",
                                                                           status));

                if (!CloseBookmark(nameToken))
                {
                    FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                                 "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                //
                // Give the card plenty of time to reset.
                //
                Thread.Sleep(1000);

                FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Verbose, 0,
                                                             "StartSyncCard: Enabling main program mode");
                if (!RemoveResource(nameToken))
                {
                    FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                                 "StartSyncCard: Failed trying to enable main program mode after reset.");
                    return false;
                }

                status = ViewActivator(nameToken);
                if (status != 2)
                {
                    FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                                 string.Format("StartSyncCard: Sync card not in Main Program mode after reset. Mode is {0}",
                                                                               status));
                    return false;
                }
            }


            FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Verbose, 0,
                                                         "StartSyncCard: Getting main status.");
            // The main status, read with request 32, must also report 2. Otherwise the card counts
            // as not started even though its core status said 2.
            status = ViewControl(nameToken);
            if (status != 2)
            {
                FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                             "StartSyncCard: Sync card not in Main Program mode when requesting main status.");
                return false;
            }

            FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Information, 0,
                                                         "StartSyncCard: Started OK...");

            return true;
        }

        /// <summary>
        /// Puts the card into firmware download mode. It resets the card, sets reasonCount, calls
        /// AddSolution on the connection, waits two seconds for the reboot and sends command 114.
        /// Success requires a reply whose first payload byte is 1. Any other outcome undoes the
        /// mode before returning false: it calls AllocateDevice, clears the flag and calls
        /// RemoveResource.
        /// </summary>
        private bool CloneStub()
        {
            lock (activeKeywords)
            {
                if (!Connected)
                {
                    nameToken.TraceEvent(TraceEventType.Error, 0,
                                         "EnterFirmwareUpdateMode: Card not online.");
                    return false;
                }

                //
                // Issue a reset to enter boot mode
                //
                CloseBookmark();
                // While reasonCount is true, the gated members (the sends, config, error and
                // general status requests, and the EEPROM and error flag resets) refuse to talk to
                // the card.
                reasonCount = true;
                syncObjectLength.AddSolution();

                //
                // Wait for the reboot
                //
                Thread.Sleep(2000);

                //
                // Send the start update command
                // 
                var txMessage
                    = SyncCardTxMessage.Allocate(114);
                txMessage.End();
                // Waits for reply type 255, the same type that acknowledges each firmware data
                // chunk.
                var message = syncObjectLength.IncreaseStore(txMessage, 255);
                SyncCardTxMessage.Return(txMessage);
                if (message != null)
                {
                    // The reply counts as success only if its first payload byte is 1. A null or
                    // empty payload is rejected before that byte is read. When this method returns
                    // false, the download state is cleared again before it returns.
                    var accepted = message.PayloadBuffer != null
                        && message.PayloadLength != 0
                        && message.PayloadBuffer[0] == 1;
                    SyncCardRxMessage.Return(message);
                    if (accepted)
                    {
                        return true;
                    }

                    nameToken.TraceEvent(TraceEventType.Error, 0,
                                         "EnterFirmwareUpdateMode: Bad response to download mode request.");
                }
                else
                {
                    nameToken.TraceEvent(TraceEventType.Error, 0,
                                         "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
                }
                // The same teardown that ReplaceVector runs after a download: reconnect, clear the
                // flag, then RemoveResource, which waits one more second.
                syncObjectLength.AllocateDevice();
                reasonCount = false;
                RemoveResource();
                return false;
            }
        }

        //
        // The last phase in firmware update.
        // 
        private bool ReplaceVector()
        {
            lock (activeKeywords)
            {
                if (!Connected)
                {
                    nameToken.TraceEvent(TraceEventType.Error, 0,
                                         "FinishProgramDownload: Card not online.");
                    return false;
                }

                // ret becomes true only when the core status reply arrives. The reconnect, the
                // flag clear and RemoveResource below run whether or not it did. If the card is
                // offline, the method returns at the check above and leaves reasonCount unchanged.
                var ret = false;

                //
                // Request core status
                // 
                var txMessage
                    = SyncCardTxMessage.Allocate(116);
                txMessage.End();
                var message
                    = syncObjectLength.IncreaseStore(txMessage, 240);
                SyncCardTxMessage.Return(txMessage);
                if (message != null)
                {
                    // Reads the same 5-byte layout as ExitGroup: two big-endian ushorts and a
                    // status byte. The values are only logged in hex, so a revision of 258 appears
                    // as 102.
                    var revision = message.GetUShortBigEndian();
                    var builddata = message.GetUShortBigEndian();
                    var status = message.GetByte();
                    SyncCardRxMessage.Return(message);

                    nameToken.TraceEvent(TraceEventType.Information, 0,
                                         "FinishProgramDownload: Core status after download for " +
                                         string.Format("{0}: Revision:{1:x} Build date:{2:x}",
                                                       syncObjectLength.DeviceCommunication
                                                           .Identifier,
                                                       revision, builddata) +
                                         string.Format(" Status:{0:x}", status));

                    ret = true;
                }

                //
                // Reconnect
                //
                syncObjectLength.AllocateDevice();

                //
                // Clear in download state
                //
                reasonCount = false;

                //
                // Get out of main program programming mode.
                //
                RemoveResource();

                return ret;
            }
        }

        /// <summary>
        /// Uploads a firmware file, using handler for progress reports. The whole upload runs under
        /// the instance lock, so every other call on this card waits until it finishes. It returns
        /// true only if download mode was entered, every chunk was acknowledged and the finishing
        /// step got a core status reply.
        /// </summary>
        internal bool ExtractSolution(string nameToken, EventHandler<SyncCardFirmwareUpdateProgressEventArgs> handler)
        {
            lock (activeKeywords)
            {
                if (!Connected)
                {
                    FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                                 "FirmwareUpdate: Card not online.");
                    return false;
                }

                reasonInstance.TraceEvent(TraceEventType.Information, 0,
                                          "SyncCard: FirmwareUpdate: Starting update firmware from file \"" +
                                          nameToken + "\"");

                byte[] arr;

                try
                {
                    // The whole file is read into memory. Any exception, such as a missing file or
                    // denied access, is logged and returns false before anything is sent to the
                    // card.
                    arr = File.ReadAllBytes(nameToken);
                }
                catch (Exception e)
                {
                    FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                                 string.Format(
                                                                               "FirmwareUpdate: Reading firmware file failed with {0}",
                                                                               e));
                    return false;
                }

                //
                // Update program update result.
                //
                bool ret = false;

                FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Information, 0,
                                                             string.Format("FirmwareUpdate: Read in {0} bytes",
                                                                           arr.Length));

                // 131072 is 128 × 1024, so a file of exactly 131072 bytes is accepted and one of
                // 131073 bytes is rejected. An empty file also passes: the chunk loop never runs,
                // and the result depends only on ReplaceVector.
                if (arr.Length <= 131072)
                {
                    FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Information, 0,
                                                                 "FirmwareUpdate: The firmware looks OK");

                    if (CloneStub())
                    {
                        FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Information, 0,
                                                                     "FirmwareUpdate: Entered download mode OK... Sending data...");

                        //
                        // Save the data
                        // 
                        var done = 0;
                        var ackFailed = false;
                        // Example: a 100000-byte file goes out as 6250 full 16-byte chunks. The 10
                        // ms pause after each chunk adds at least 62.5 seconds to the total on top
                        // of waiting for the acks.
                        while (done < arr.Length)
                        {
                            //
                            // We pack 16 bytes of data into each message.
                            //
                            var sendLen = arr.Length - done;
                            if (sendLen > 16)
                            {
                                sendLen = 16;
                            }

                            var txMessage
                                = SyncCardTxMessage.Allocate(115);
                            // sendLen has been capped at 16 just above, so the byte cast never
                            // truncates it.
                            txMessage.AddBuffer(arr, done, (byte)sendLen);
                            txMessage.End();

                            FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Verbose, 0,
                                                                         string.Format(
                                                                                       "FirmwareUpdate: Send data position:{0} length:{1}",
                                                                                       done,
                                                                                       sendLen) +
                                                                         string.Format(" data:{0}",
                                                                                       txMessage));

                            // Start time in milliseconds, used only to log how long the chunk's
                            // ack took to arrive.
                            var ticks = Environment.TickCount;
                            var message
                                = syncObjectLength.IncreaseStore(txMessage, 255);
                            SyncCardTxMessage.Return(txMessage);

                            // Each of these ack outcomes is logged. A chunk that is not
                            // acknowledged with 1 stops the upload, and the update is then
                            // reported as failed.
                            if (message == null)
                            {
                                FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                                             string.Format(
                                                                                           "FirmwareUpdate: Failed to get data ack at position:{0}",
                                                                                           done) +
                                                                             string.Format(" length:{0}",
                                                                                           sendLen));
                            }
                            else if (message.PayloadLength == 0)
                            {
                                FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                                             string.Format(
                                                                                           "FirmwareUpdate: Got empty data ack at position:{0} ",
                                                                                           done) +
                                                                             string.Format("length:{0}",
                                                                                           sendLen));
                            }
                            else if (message.PayloadBuffer[0] != 1)
                            {
                                FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                                             "FirmwareUpdate: Unexpected data ack value:" +
                                                                             string.Format(
                                                                                           "{0:x} at position:{1} ",
                                                                                           message
                                                                                               .PayloadBuffer[0],
                                                                                           done) +
                                                                             string.Format("length:{0}",
                                                                                           sendLen));
                            }
                            else if (message.PayloadBuffer[0] == 1)
                            {
                                FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Verbose, 0,
                                                                             string.Format(
                                                                                           "FirmwareUpdate: Got ack for position:{0}",
                                                                                           done) +
                                                                             string.Format(" length:{0} after {1}",
                                                                                           sendLen,
                                                                                           Environment.TickCount -
                                                                                           ticks));
                            }

                            // Recomputed for every chunk, so ackFailed can be true after the loop
                            // only when the loop ended through the break below.
                            ackFailed = message == null || message.PayloadLength == 0
                                        || message.PayloadBuffer[0] != 1;
                            if (message != null)
                            {
                                SyncCardRxMessage.Return(message);
                            }

                            if (ackFailed)
                            {
                                break;
                            }

                            // done moves forward only after a chunk is acknowledged. After a break
                            // it still holds the offset of the rejected chunk, which is what the
                            // error log reports.
                            done += sendLen;

                            //
                            // Fire progress event
                            //
                            if (handler != null)
                            {
                                // The progress value is truncated to an int. For a 40-byte file
                                // the reports are 40, 80 and 100. The final report is 100 once
                                // every chunk has been acknowledged.
                                handler(this,
                                        new SyncCardFirmwareUpdateProgressEventArgs
                                            {
                                                ProgressPercent = (int)((float)done / arr.Length *
                                                                        100.0f)
                                            });
                            }

                            // Short pause between chunks after each acknowledged one.
                            Thread.Sleep(10);
                        }
                        FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Information, 0,
                                                                     "FirmwareUpdate: All data sent.");
                        // ReplaceVector is evaluated first, so the finishing step runs even after
                        // a chunk was rejected. It reconnects, clears reasonCount and leaves
                        // download mode. Putting !ackFailed first would skip all of that whenever
                        // an ack failed.
                        ret = ReplaceVector() && !ackFailed;
                        if (ret)
                        {
                            reasonInstance.TraceEvent(TraceEventType.Information, 0,
                                                      "FirmwareUpdate: Programming finished OK.");
                        }
                        else
                        {
                            FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                                         "FirmwareUpdate: Programming failed to finish...");
                        }
                    }
                    else
                    {
                        FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                                     "FirmwareUpdate: Failed to put card into download mode.");
                    }
                }
                else
                {
                    FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                                 "FirmwareUpdate: Firmware longer than 128k so not programming...");
                }

                return ret;
            }
        }

        //
        // Low level functions
        //
        private static bool ReplaceResource(SyncCardPriroraConnection nameToken,
                                           out ushort reasonCount, out ushort syncObjectLength,
                                           out byte activeKeywords)
        {
            //
            // Firmware update mode
            //
            if (!nameToken.BatchBuildTeltanex)
            {
                // Main status request: command 32, waiting for reply type 128. While the
                // connection's BatchBuildTeltanex is true, nothing is sent and the defaults below
                // are returned.
                var txMessage
                    = SyncCardTxMessage.Allocate(32);
                txMessage.End();
                var rxMessage = nameToken.IncreaseStore(txMessage, 128);
                SyncCardTxMessage.Return(txMessage);
                if (rxMessage != null)
                {
                    reasonCount = rxMessage.GetUShortBigEndian();
                    syncObjectLength = rxMessage.GetUShortBigEndian();
                    activeKeywords = rxMessage.GetByte();
                    SyncCardRxMessage.Return(rxMessage);
                    return true;
                }
            }

            //
            // Failed to get a response or in firmware update mode.
            //
            reasonCount = 0;
            syncObjectLength = 0;
            activeKeywords = 0xff;
            return false;
        }

        /// <summary>
        /// Returns the main status byte, or 0xff when ReplaceResource fails.
        /// </summary>
        private static byte ViewControl(SyncCardPriroraConnection nameToken)
        {
            ushort version, build;
            byte status;

            if (ReplaceResource(nameToken, out version, out build, out status))
            {
                return status;
            }
            return 0xff;
        }

        /// <summary>
        /// Returns the main status version. Both an offline card and a missing reply give 0, so
        /// callers cannot tell those cases apart from a real version 0.
        /// </summary>
        public ushort CloseReference()
        {
            lock (activeKeywords)
            {
                if (!Connected)
                {
                    nameToken.TraceEvent(TraceEventType.Error, 0,
                                         "RequestMainStatusVersion: Card not online.");
                    return 0;
                }

                ushort version, build;
                byte status;

                if (ReplaceResource(syncObjectLength, out version,
                                       out build, out status))
                {
                    return version;
                }
                return 0;
            }
        }

        /// <summary>
        /// Prints the main status with fixed hex widths. A version of 258, a build of 17 and a
        /// status of 2 print as Rev 0x0102 Build 0x0011 Status 0x02. When there is no reply,
        /// nothing is printed.
        /// </summary>
        public void EditProject()
        {
            lock (activeKeywords)
            {
                if (!Connected)
                {
                    nameToken.TraceEvent(TraceEventType.Error, 0,
                                         "ShowMainStatus: Card not online.");
                    return;
                }

                ushort version, build;
                byte status;
                if (ReplaceResource(syncObjectLength, out version, out build,
                                       out status))
                {
                    Console.WriteLine(
                                   string.Format(
                                                 "GetMainStatus for {0}: Rev 0x{1:x4} Build 0x{2:x4} Status 0x{3:x2}",
                                                 syncObjectLength.DeviceCommunication.Identifier,
                                                 version, build,
                                                 status));
                }
            }
        }

        //
        // Low level functions
        //
        private static bool ExitGroup(SyncCardPriroraConnection nameToken, out ushort version,
                                     out ushort build, out byte flags)
        {
            // All three outputs are zeroed first, so they are defined on the false path. Unlike
            // ReplaceResource, this sends command 112 without checking BatchBuildTeltanex and
            // waits for reply type 240.
            version = 0;
            build = 0;
            flags = 0;

            var txMessage = SyncCardTxMessage.Allocate(112);
            txMessage.End();
            var message = nameToken.IncreaseStore(txMessage, 240);
            SyncCardTxMessage.Return(txMessage);
            if (message != null)
            {
                version = message.GetUShortBigEndian();
                build = message.GetUShortBigEndian();
                flags = message.GetByte();
                SyncCardRxMessage.Return(message);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the core status flags byte, or 0xff when there is no reply. ExitGroup's zeroed
        /// default for the flags never reaches the caller.
        /// </summary>
        private static byte ViewActivator(SyncCardPriroraConnection nameToken)
        {
            ushort version, build;
            byte flags;

            if (ExitGroup(nameToken, out version, out build, out flags))
            {
                FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Verbose, 0,
                                                             string.Format("RequestCoreStatusStatus: Got status {0}", flags));
                return flags;
            }
            return 0xff;
        }

        /// <summary>
        /// Returns the core status version, or 0 when the card is offline or does not reply.
        /// ToggleDirectory hands this value to the core firmware updater.
        /// </summary>
        private ushort UncheckBitmap()
        {
            lock (activeKeywords)
            {
                if (!Connected)
                {
                    nameToken.TraceEvent(TraceEventType.Error, 0,
                                         "RequestCoreStatusVersion: Card not online.");
                    return 0;
                }

                ushort version, build;
                byte flags;
                if (ExitGroup(syncObjectLength, out version, out build, out flags))
                {
                    nameToken.TraceEvent(TraceEventType.Verbose, 0,
                                         string.Format("RequestCoreStatusVersion: Got version {0}", version));
                    return version;
                }
                return 0;
            }
        }

        /// <summary>
        /// Prints the core status in hex without padding. Nothing is printed when there is no
        /// reply.
        /// </summary>
        public void HideTreeNode()
        {
            lock (activeKeywords)
            {
                if (!Connected)
                {
                    nameToken.TraceEvent(TraceEventType.Error, 0,
                                         "ShowCoreStatus: Card not online.");
                    return;
                }

                ushort version, build;
                byte flags;
                if (ExitGroup(syncObjectLength, out version, out build, out flags))
                {
                    Console.WriteLine(
                                   string.Format(
                                                 "GetCoreStatus for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}",
                                                 syncObjectLength.DeviceCommunication
                                                     .Identifier,
                                                 version, build, flags));
                }
            }
        }

        //
        // Reset card code
        //
        private static bool CloseBookmark(SyncCardPriroraConnection nameToken)
        {
            // Sends reset command 117 with Send and returns as soon as it is sent. It refuses a
            // null connection and a connection whose BatchBuildTeltanex is true. Callers wait for
            // the reboot themselves: AddTemplate sleeps one second and CloneStub two.
            if (nameToken == null)
            {
                FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                             "ResetCard: Connection null.");
                return false;
            }

            if (nameToken.BatchBuildTeltanex)
            {
                FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                             "ResetCard: Cannot reset because updating firmware.");
                return false;
            }

            var txMessage = SyncCardTxMessage.Allocate(117);
            txMessage.End();
            var ret = nameToken.Send(txMessage);
            SyncCardTxMessage.Return(txMessage);
            return ret;
        }

        /// <summary>
        /// Locked overload for the current connection. It checks neither Connected nor reasonCount
        /// and relies on the null check in the static version.
        /// </summary>
        public bool CloseBookmark()
        {
            lock (activeKeywords)
            {
                return CloseBookmark(syncObjectLength);
            }
        }


        /// <summary>
        /// Sends command 8, which is logged under ResetEeprom. It returns false without sending
        /// when the card is offline or a download is in progress, and otherwise returns the result
        /// of Send.
        /// </summary>
        public bool ShowBitmap()
        {
            lock (activeKeywords)
            {
                if (!Connected)
                {
                    nameToken.TraceEvent(TraceEventType.Error, 0,
                                         "ResetEeprom: Card not online.");
                    return false;
                }

                if (!reasonCount)
                {
                    var txMessage
                        = SyncCardTxMessage.Allocate(8);
                    txMessage.End();
                    var ret = syncObjectLength.Send(txMessage);
                    SyncCardTxMessage.Return(txMessage);
                    return ret;
                }
            }
            return false;
        }

        //
        // Enable main program mode.
        //
        private static bool RemoveResource(SyncCardPriroraConnection nameToken)
        {
            // Sends command 113 and then always sleeps one second, even when Send failed. The
            // caller's lock, if any, stays held for that second. The return value is only the send
            // result, which is why AddTemplate reads the status again afterwards.
            if (nameToken == null)
            {
                FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                             "EnableMainProgram: Connection null.");
                return false;
            }

            if (!nameToken.BatchBuildTeltanex)
            {
                var txMessage
                    = SyncCardTxMessage.Allocate(113);
                txMessage.End();
                var ret = nameToken.Send(txMessage);
                SyncCardTxMessage.Return(txMessage);
                Thread.Sleep(1000);
                return ret;
            }
            return false;
        }

        /// <summary>
        /// Locked overload for the current connection. It has no Connected check, so an offline or
        /// null connection is handled only by the static version's checks.
        /// </summary>
        public bool RemoveResource()
        {
            lock (activeKeywords)
            {
                return RemoveResource(syncObjectLength);
            }
        }

        /// <summary>
        /// Sends command 33 with the given byte and waits for reply type 129. BatchBuildGroup
        /// passes 0 and 48 as that byte. The payload is copied into a new array before the message
        /// goes back to the pool, so the caller's array stays valid after the pooled message is
        /// reused.
        /// </summary>
        private bool RebuildBookmark(byte nameToken, out byte[] reasonCount)
        {
            lock (activeKeywords)
            {
                reasonCount = null;

                if (!Connected)
                {
                    FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                                 "GetConfigData: Card not online.");
                    return false;
                }

                //
                // Send the request for config data
                //

                if (!this.reasonCount)
                {
                    var txMessage = SyncCardTxMessage.Allocate(33);
                    txMessage.AddByte(nameToken);
                    txMessage.End();
                    var rxMessage = syncObjectLength.IncreaseStore(txMessage, 129);
                    SyncCardTxMessage.Return(txMessage);
                    if (rxMessage != null)
                    {
                        Console.WriteLine("Got config data {0}", rxMessage);
                        reasonCount = new byte[rxMessage.PayloadLength];
                        Array.Copy(rxMessage.PayloadBuffer, reasonCount, rxMessage.PayloadLength);
                        SyncCardRxMessage.Return(rxMessage);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Sends command 7, which is logged under ResetErrorFlag. It uses the same offline and
        /// download gating as ShowBitmap.
        /// </summary>
        public bool SearchPath()
        {
            lock (activeKeywords)
            {
                if (!Connected)
                {
                    nameToken.TraceEvent(TraceEventType.Error, 0,
                                         "ResetErrorFlag: Card not online.");
                    return false;
                }

                if (!reasonCount)
                {
                    var txMessage = SyncCardTxMessage.Allocate(7);
                    txMessage.End();
                    var ret = syncObjectLength.Send(txMessage);
                    SyncCardTxMessage.Return(txMessage);
                    return ret;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends command 39 and waits for reply type 135. The first payload byte is printed as the
        /// error number and the remaining bytes as text. A 4-byte payload, for example, gives one
        /// code byte and three text bytes. Encoding.Default is the system ANSI code page on .NET
        /// Framework and UTF-8 on .NET Core.
        /// </summary>
        public void RemoveXmlFile()
        {
            lock (activeKeywords)
            {
                if (!Connected)
                {
                    nameToken.TraceEvent(TraceEventType.Error, 0,
                                         "RequestErrorMessage: Card not online.");
                    return;
                }

                if (!reasonCount)
                {
                    var txMessage = SyncCardTxMessage.Allocate(39);
                    txMessage.End();
                    Console.WriteLine("Send request last error message {0}", txMessage);
                    var rxMessage = syncObjectLength.IncreaseStore(txMessage, 135);
                    SyncCardTxMessage.Return(txMessage);
                    if (rxMessage != null)
                    {
                        Console.WriteLine("Got last error message {0}", rxMessage);
                        if (rxMessage.PayloadLength > 0)
                        {
                            var text = new byte[rxMessage.PayloadLength - 1];
                            Array.Copy(rxMessage.PayloadBuffer, 1, text, 0, rxMessage.PayloadLength - 1);
                            Console.WriteLine("  Error {0} \"{1}\"", rxMessage.PayloadBuffer[0],
                                              Encoding.Default.GetString(text));
                        }
                        SyncCardRxMessage.Return(rxMessage);
                    }
                    else
                    {
                        nameToken.TraceEvent(TraceEventType.Error, 0,
                                             "RequestErrorMessage: failed to get last error message.");
                    }
                }
            }
        }

        /// <summary>
        /// Sends command 43, waits for reply type 139 and decodes bits 0 and 2 of the first payload
        /// byte. A byte of 0x05 prints as 00000101, with both Video Syncs and Receiving MIDI
        /// Information true. A byte of 0x04 gives false and true.
        /// </summary>
        public void ReduceProcess()
        {
            lock (activeKeywords)
            {
                if (!Connected)
                {
                    nameToken.TraceEvent(TraceEventType.Error, 0,
                                         "RequestGeneralStatusData: Card not online.");
                    return;
                }

                if (!reasonCount)
                {
                    var txMessage = SyncCardTxMessage.Allocate(43);
                    txMessage.End();
                    var rxMessage = syncObjectLength.IncreaseStore(txMessage, 139);
                    SyncCardTxMessage.Return(txMessage);
                    if (rxMessage != null)
                    {
                        Console.WriteLine("Got general status byte {0}",
                                          Convert.ToString(rxMessage.PayloadBuffer[0], 2).PadLeft(8, '0'));
                        Console.WriteLine("Video Syncs: {0}", (rxMessage.PayloadBuffer[0] & 1) >= 1);
                        Console.WriteLine("Receiving MIDI Information: {0}", (rxMessage.PayloadBuffer[0] & 4) >= 1);
                        SyncCardRxMessage.Return(rxMessage);
                        return;
                    }

                    nameToken.TraceEvent(TraceEventType.Error, 0,
                                         "RequestGeneralStatusData: failed to get status data.");
                }
            }
        }

        /// <summary>
        /// Takes no lock itself. Each RebuildBookmark call locks separately, so another call can
        /// run between the general and the MIDI read. Byte 0 of each block is printed as both hex
        /// and decimal. The legends for the other bytes are the text printed here.
        /// </summary>
        public void BatchBuildGroup()
        {
            byte[] data;
            if (!RebuildBookmark(0, out data))
            {
                Console.WriteLine("Unable to get config data for {0}", cardName);
                return;
            }

            Console.WriteLine("Config Data:");
            Console.WriteLine(string.Format("Data offset 0x{0:x02} ({1})", data[0], data[0]));
            Console.WriteLine("Generator Standard: {0} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)", data[1]);
            Console.WriteLine("Current Master Machine: {0} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)", data[2]);
            Console.WriteLine("Timecode Generator Ref: {0} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)", data[3]);
            Console.WriteLine();

            if (!RebuildBookmark(48, out data))
            {
                Console.WriteLine("Unable to get MIDI config data");
                return;
            }

            Console.WriteLine("MIDI config data:");
            Console.WriteLine(string.Format("Data offset 0x{0:x02} ({1})", data[0], data[0]));
            Console.WriteLine("Controller/Device: {0} (0 = Device, 1 = Controller)", data[1]);
            Console.WriteLine("MTC Enable: {0} (0 = Off, 1 = MTC On)", data[2]);
            Console.WriteLine("Full Position: {0} (0 = MTC Full, 1 = MTC Locate)", data[3]);
        }

        /// <summary>
        /// Raised by SaveStub for each unsolicited 5-byte main status message (id 128).
        /// </summary>
        public event EventHandler<CurrentMainStatusEventArgs> wrapperCache;

        /// <summary>
        /// Handles an unsolicited main status message. Only 5-byte payloads are accepted. Any other
        /// length is returned to the pool and dropped.
        /// </summary>
        private void SaveStub(SyncCardRxMessage nameToken)
        {
            if (nameToken.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(nameToken);
                return;
            }

            // The event args are built before the message goes back to the pool, and subscribers
            // only ever see the args.
            var ev = new CurrentMainStatusEventArgs(nameToken.PayloadBuffer);
            SyncCardRxMessage.Return(nameToken);

            //
            // Handle non-threaded events:
            // 
            var _dash = wrapperCache;
            // The subscriber list is copied to a local first, so if another thread unsubscribes
            // between the check and the call, the local copy still cannot become null.
            if (_dash != null)
            {
                _dash(this, ev);
            }
        }

        /// <summary>
        /// Raised by FindToolbox for each 9-byte config data message (id 129).
        /// </summary>
        public event EventHandler<ConfigDataEventArgs> handlerAvailable;

        /// <summary>
        /// Accepts only a 9-byte payload and drops any other length after returning it to the pool.
        /// RebuildBookmark, by contrast, accepts a config reply of any length.
        /// </summary>
        private void FindToolbox(SyncCardRxMessage nameToken)
        {
            if (nameToken.PayloadLength != 9)
            {
                SyncCardRxMessage.Return(nameToken);
                return;
            }

            var ev = new ConfigDataEventArgs(nameToken.PayloadBuffer);
            SyncCardRxMessage.Return(nameToken);

            //
            // Handle non-threaded events:
            // 
            var _dash = handlerAvailable;
            if (_dash != null)
            {
                _dash(this, ev);
            }
        }

        /// <summary>
        /// Raised by ViewBuilder for each non-empty last error message (id 135).
        /// </summary>
        public event EventHandler<LastErrorMessageEventArgs> wrapperLength;

        /// <summary>
        /// Accepts any non-empty payload, builds its args before pooling, and logs them at Error
        /// level before notifying subscribers.
        /// </summary>
        private void ViewBuilder(SyncCardRxMessage nameToken)
        {
            if (nameToken.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(nameToken);
                return;
            }

            var ev = new LastErrorMessageEventArgs(nameToken.PayloadBuffer);
            SyncCardRxMessage.Return(nameToken);

            FileTableDriveConverter.nameToken.TraceEvent(TraceEventType.Error, 0,
                                                         string.Format("ProcessLastErrorMessage got {0}", ev));

            //
            // Handle non-threaded events:
            // 
            var _dash = wrapperLength;
            _dash?.Invoke(this, ev);
        }

        /// <summary>
        /// Raised by TestRegistry for each 1-byte general status message (id 139).
        /// </summary>
        public event EventHandler<GeneralStatusDataEventArgs> optionsCache;

        /// <summary>
        /// Accepts only a single-byte payload. That byte is the same status byte whose bits
        /// ReduceProcess prints.
        /// </summary>
        private void TestRegistry(SyncCardRxMessage nameToken)
        {
            if (nameToken.PayloadLength != 1)
            {
                SyncCardRxMessage.Return(nameToken);
                return;
            }

            var ev = new GeneralStatusDataEventArgs(nameToken.PayloadBuffer);
            SyncCardRxMessage.Return(nameToken);

            //
            // Handle non-threaded events:
            // 
            var _dash = optionsCache;
            if (_dash != null)
            {
                _dash(this, ev);
            }
        }

        /// <summary>
        /// Raised by ListXmlFile for each non-empty raw data message (id 145).
        /// </summary>
        public event EventHandler<RawDataEventArgs> nextKeywords;

        /// <summary>
        /// Passes PayloadLength along with the buffer, since only that many bytes of the buffer are
        /// payload.
        /// </summary>
        private void ListXmlFile(SyncCardRxMessage nameToken)
        {
            if (nameToken.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(nameToken);
                return;
            }

            var ev = new RawDataEventArgs(nameToken.PayloadBuffer, nameToken.PayloadLength);
            SyncCardRxMessage.Return(nameToken);

            //
            // Handle non-threaded events:
            // 
            var _dash = nextKeywords;
            _dash?.Invoke(this, ev);
        }

        /// <summary>
        /// Raised by NavigateTextFile for each 5-byte core status message (id 240).
        /// </summary>
        public event EventHandler<CurrentCoreStatusEventArgs> nameInstance;

        /// <summary>
        /// Accepts only a 5-byte payload, the same size that ExitGroup reads from a core status
        /// reply: two ushorts and a flags byte.
        /// </summary>
        private void NavigateTextFile(SyncCardRxMessage nameToken)
        {
            if (nameToken.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(nameToken);
                return;
            }

            var ev = new CurrentCoreStatusEventArgs(nameToken.PayloadBuffer);
            SyncCardRxMessage.Return(nameToken);

            //
            // Handle non-threaded events:
            // 
            var _dash = nameInstance;
            if (_dash != null)
            {
                _dash(this, ev);
            }
        }

        /// <summary>
        /// Raised by DisableIcon for each 1-byte system command message (id 255).
        /// </summary>
        public event EventHandler<SystemCommandEventArgs> windowCollection;

        /// <summary>
        /// Accepts only a single-byte payload. Id 255 is also the reply type awaited for the
        /// download mode request and for each firmware chunk ack.
        /// </summary>
        private void DisableIcon(SyncCardRxMessage nameToken)
        {
            if (nameToken.PayloadLength != 1)
            {
                SyncCardRxMessage.Return(nameToken);
                return;
            }

            var ev = new SystemCommandEventArgs(nameToken.PayloadBuffer);
            SyncCardRxMessage.Return(nameToken);

            //
            // Handle non-threaded events:
            // 
            var _dash = windowCollection;
            if (_dash != null)
            {
                _dash(this, ev);
            }
        }

        /// <summary>
        /// Progress passed to the ExtractSolution handler after each acknowledged chunk.
        /// ProgressPercent is the truncated percentage of file bytes sent so far, from 0 to 100.
        /// </summary>
        public class SyncCardFirmwareUpdateProgressEventArgs : EventArgs
        {
            private int nameToken;

            public int ProgressPercent
            {
                get { return nameToken; }
                set { nameToken = value; }
            }
        }
    }
}
