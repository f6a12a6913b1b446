/*
 * Manages one sync card over a connection object. It owns GPIO, MIDI and timecode port objects
 * that are each given this instance, and it offers three hardware paths: plain send, send with
 * acknowledgement, and send that awaits a reply with a given id. IncreaseSolution must run first:
 * it stores the connection in idLength and registers a handler for each incoming message id. Each
 * handler checks the payload length, hands the message back and raises an event. Most instance
 * methods lock captionList and check CheckDisk, and many refuse to send while versionCount is set;
 * firmware updating sets that flag between EnterFirmwareUpdateMode and FinishProgramDownload. The
 * static FormatActivator brings a card into main program mode at startup by resetting it and
 * re-reading its core status.
 */
using PRIRORA.Severity;
using PRIRORA.SyncCard;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace SyncCard
{
    /// <summary>
    /// Wrapper around the port and associated ports.
    /// </summary>
    internal class ImageDictionaryDirectoryManager : DiskResolverDirectoryManager, PRIRORA.SyncCard.IProvidesPortComms
    {
        /// <summary>
        /// Trace source.
        /// </summary>
        protected static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SyncCard");

        /// <summary>
        /// Trace source.
        /// </summary>
        protected static readonly SeverityTraceSource infoTraceSource =
            new SeverityTraceSource("SyncCard(info)", SourceLevels.Information);

        /// <summary>
        /// Private backing field.
        /// </summary>
        private PRIRORA.SyncCard.Gpi.GpioPort gpioPort;

        /// <summary>
        /// Gets the GPIO port manager.
        /// </summary>
        /// <value>The GPIO port.</value>
        internal PRIRORA.SyncCard.Gpi.GpioPort CleanForm
        {
            // The getter asserts before returning. The constructor always sets this property, so
            // the assert can only fire if a caller later assigns null.
            get
            {
                PriroraAssert.Assert(gpioPort != null);
                return gpioPort;
            }
            set
            {
                gpioPort = value;
            }
        }

        /// <summary>
        /// Private backing field.
        /// </summary>
        private PRIRORA.SyncCard.Midi.MidiPort midiPort;

        /// <summary>
        /// Gets the MIDI port manager.
        /// </summary>
        /// <value>The MIDI port.</value>
        public PRIRORA.SyncCard.Midi.MidiPort CopyMenuItem
        {
            // Same guarded getter as CleanForm. The constructor sets midiPort, so the assert fires
            // only after an explicit null assignment.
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
        /// Private backing field.
        /// </summary>
        private PRIRORA.SyncCard.TimecodePort timecodePort;

        /// <summary>
        /// Gets the timecode port.
        /// </summary>
        /// <value>The timecode port.</value>
        public PRIRORA.SyncCard.TimecodePort ConnectConfig
        {
            // Guarded like the other two ports. The timecode port is also used by IncreaseSolution
            // to write the EEPROM and to reset the timecode source.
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
        /// Creates all three ports right after the base constructor and hands each of them this
        /// instance, so the non-null asserts in the getters hold from construction onward.
        /// </summary>
        public ImageDictionaryDirectoryManager(string name) : base(name)
        {
            CleanForm = new PRIRORA.SyncCard.Gpi.GpioPort(this);
            CopyMenuItem = new PRIRORA.SyncCard.Midi.MidiPort(this);
            ConnectConfig = new PRIRORA.SyncCard.TimecodePort(this);
        }

        /// <summary>
        /// Shows the details of the card and its ports.
        /// </summary>
        public override void RebuildAssembly(string indent)
        {
            // Prints the base details first, then each port under its heading with two extra
            // spaces of indent, in the order timecode, MIDI, GPIO.
            base.RebuildAssembly(indent);

            Console.WriteLine(indent + "Timecode port:");
            ConnectConfig.Show(indent + "  ");

            Console.WriteLine(indent + "Midi port:");
            CopyMenuItem.Show(indent + "  ");

            Console.WriteLine(indent + "GPIO port:");
            CleanForm.Show(indent + "  ");
        }

        public void DeploySolution()
        {
            // Forwards to the connection's SplitIcon without taking captionList or checking
            // CheckDisk, so idLength must already have been assigned by IncreaseSolution.
            idLength.SplitIcon();
        }

        /// <summary>
        /// Sends a message to the hardware.
        /// </summary>
        public bool SendMessageToHardware(PRIRORA.SyncCard.SyncCardTxMessage messageToSend)
        {
            // The argument is checked before the lock is taken, so a null message throws without
            // blocking on captionList.
            if (messageToSend == null)
            {
                throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
            }

            lock (captionList)
            {
                // While versionCount is set, the card is being reprogrammed and nothing from the
                // port objects is allowed through. The caller just sees false.
                if (versionCount)
                {
                    // We're updating the firmware.
                    return false;
                }

                // Because of short-circuit evaluation, the connection is never touched when
                // CheckDisk is false. Otherwise the result is whatever the connection's Send
                // reports; no reply is awaited.
                return CheckDisk && idLength.Send(messageToSend);
            }
        }

        /// <summary>
        /// Sends a message to the hardware and waits for the acknowledgement.
        /// </summary>
        bool PRIRORA.SyncCard.IProvidesPortComms.SendMessageWithAckToHardware(PRIRORA.SyncCard.SyncCardTxMessage messageToSend)
        {
            // Same null check, lock and update-mode refusal as SendMessageToHardware. Only the
            // connection call differs.
            if (messageToSend == null)
            {
                throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
            }

            lock (captionList)
            {
                if (versionCount)
                {
                    // We're updating the firmware.
                    return false;
                }

                // EnableOutline is the acknowledged send. As above, an offline card returns false
                // without calling it.
                return CheckDisk && idLength.EnableOutline(messageToSend);
            }
        }

        /// <summary>
        /// Sends a message to the hardware and waits for the response.
        /// </summary>
        SyncCardRxMessage PRIRORA.SyncCard.IProvidesPortComms.SendMessageToHardwareAndAwaitResponse(SyncCardTxMessage messageToSend, byte responseId)
        {
            // Returns null, not false, for every refusal: update in progress, offline card, or no
            // response from the connection.
            if (messageToSend == null)
            {
                throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
            }

            lock (captionList)
            {
                if (versionCount)
                {
                    // We're updating the firmware.
                    return null;
                }

                // The response is passed straight back and is not handed back to the pool here.
                // The internal callers in this class call SyncCardRxMessage.Return themselves
                // after reading, so callers of this method must do the same.
                if (CheckDisk)
                {
                    return idLength.BatchBuildDisk(messageToSend, responseId);
                }

                return null;
            }
        }

        internal void IncreaseSolution(AssistantTokenDirectoryManager connection, string name)
        {
            // The whole connect sequence runs under captionList. OrderConfig and SelectProject
            // lock it again, which works because C# locks are re-entrant on the same thread.
            lock (captionList)
            {
                // The connection and name are stored first because OrderConfig and SelectProject,
                // called just below, send through idLength and check CheckDisk.
                idLength = connection;
                filterID = name;

                // Goes to infoTraceSource, which is created with SourceLevels.Information, so
                // connect events are logged at that level.
                infoTraceSource.TraceEvent(TraceEventType.Information, 0, "Connecting to sync card " + RemoveToolbox);

                CleanForm.RequestGpiData(false);

                // Request full refresh of firmware version data
                Singleton<SyncCardManager>.Instance.SyncCardFirmwareUpdater.SaveReference = OrderConfig();

                // Request full refresh of core version data
                Singleton<SyncCardManager>.Instance.SyncCardCoreFirmwareUpdater.ConnectToolbox = SelectProject();

                // Always turn off MIDI timecode output.
                ConnectConfig.WriteMidiTimecodeEnableToEeprom(MidiTimeCodeEnableDisable.Disable);

                // Connect all local message events to their handlers
                connection.EditSelection(128, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(ProcessCurrentMainStatus));
                // Each EditSelection call binds an incoming message id to a handler. Ids 128, 129,
                // 135, 139, 240 and 255 are also the reply ids that the request methods in this
                // class wait for through BatchBuildDisk.
                connection.EditSelection(129, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(ProcessConfigData));
                connection.EditSelection(130, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(CleanForm.ProcessGpioData));
                connection.EditSelection(131, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(ConnectConfig.SortDevice));
                connection.EditSelection(132, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(ConnectConfig.CleanForm));
                connection.EditSelection(133, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(ConnectConfig.CopyMenuItem));
                connection.EditSelection(134, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(ConnectConfig.ConnectConfig));
                connection.EditSelection(135, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(ProcessLastErrorMessage));
                connection.EditSelection(136, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(ConnectConfig.DeploySolution));
                connection.EditSelection(137, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(ConnectConfig.IncreaseSolution));
                connection.EditSelection(138, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(CopyMenuItem.ShowSymbol));
                connection.EditSelection(139, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(ProcessGeneralStatusData));
                connection.EditSelection(141, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(CopyMenuItem.DetachPackage));
                connection.EditSelection(144, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(ConnectConfig.QuoteGroup));
                connection.EditSelection(145, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(ProcessRawData));
                connection.EditSelection(147, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(ConnectConfig.FormatActivator));
                connection.EditSelection(240, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(ProcessCurrentCoreStatus));
                connection.EditSelection(255, new AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager(ProcessSystemCommand));
                // Warnings for unhandled messages are switched on only after every handler above
                // is in place.
                connection.WarnOnUnhandledMessage = true;

                // Reset the timecode status.
                ConnectConfig.SendTimecodeSource(PRIRORA.SyncCardInterface.SyncCardConstants.DefaultTimecodeSource);
            }
        }

        /// <summary>
        /// Brings a card into main program mode at startup. It works on the connection passed in,
        /// is static, takes no lock and does not use CheckDisk or versionCount. It returns true
        /// only when the final main status check reports CoreMode.MainProgram. Every failed reset,
        /// failed enable or wrong final mode returns false.
        /// </summary>
        internal static bool FormatActivator(AssistantTokenDirectoryManager connection)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting core status");

            // Get the core status
            byte form = RequestCoreStatusStatus(connection);
            // A card already running its main program is reset and given 1000 ms to restart. The
            // checks below then start from a freshly restarted card.
            if (form == (byte)CoreMode.MainProgram)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "StartSyncCard: Resetting card as in main program mode at startup.");

                // Reset the card.
                if (!ResetCard(connection))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                // Wait for it to restart
                Thread.Sleep(1000);
            }

            // The status is read again after the possible reset. Any mode other than main program,
            // including Unknown from a failed query, leads to an enable attempt.
            form = RequestCoreStatusStatus(connection);
            if (form != (byte)CoreMode.MainProgram)
            {
                // Enable main program
                traceSource.TraceEvent(TraceEventType.Verbose, 0,
                    string.Format("StartSyncCard: Card in mode {0} not main program. Trying to enter main program mode.", form));
                // Only the bootloader is an expected non-main mode here. Any other mode is logged
                // as an error, but the enable is still tried.
                if (form != (byte)CoreMode.Bootloader)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        string.Format("StartSyncCard: Sync card in mode {0} when discovered.", form));
                }

                // A failed enable is not fatal at this point. form keeps its old value, so the
                // reset path below takes over.
                if (!EnableMainProgram(connection))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "StartSyncCard: Failed to enable main program mode. Will try resetting card.");
                }
                else
                {
                    // Check the mode after the reset.
                    form = RequestCoreStatusStatus(connection);
                    traceSource.TraceEvent(TraceEventType.Verbose, 0,
                        string.Format("StartSyncCard: Status is {0} after enabling main program mode.", form));
                }
            }

            // Second chance: reset, wait 1000 ms, enable (which sleeps another 1000 ms itself),
            // then check again. For example, a card found in Bootloader whose first enable works
            // reads MainProgram here and skips this block.
            if (form != (byte) CoreMode.MainProgram)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    string.Format("StartSyncCard: Resetting card as not in main program mode (in mode {0}).", form));

                // Reset the card.
                if (!ResetCard(connection))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                Thread.Sleep(1000);

                traceSource.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Enabling main program mode");

                if (!EnableMainProgram(connection))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "StartSyncCard: Failed trying to enable main program mode after reset.");
                    return false;
                }

                // Any mode other than main program after the full reset sequence ends startup with
                // false.
                form = RequestCoreStatusStatus(connection);
                if (form != (byte) CoreMode.MainProgram)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        string.Format("StartSyncCard: Sync card not in Main Program mode after reset. Mode is {0}", form));
                    return false;
                }
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting main status.");

            // The final check compares the status byte from the main program's own status reply
            // (request 32, reply id 128) with CoreMode.MainProgram. A failed query yields Unknown
            // and so fails startup.
            if (RequestMainStatusStatus(connection) != (byte)CoreMode.MainProgram)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "StartSyncCard: Sync card not in Main Program mode when requesting main status.");
                return false;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "StartSyncCard: Started OK...");
            return true;
        }

        /// <summary>
        /// Enter firmware update mode.
        /// </summary>
        /// <returns><c>true</c>, if firmware update mode was entered, <c>false</c> otherwise.</returns>
        private bool EnterFirmwareUpdateMode()
        {
            // Holds captionList for the whole switch, including the 2000 ms wait. EnableFunction
            // and ToggleImage lock it again on the same thread.
            lock (captionList)
            {
                if (!CheckDisk)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                  "EnterFirmwareUpdateMode: Card not online.");
                    return false;
                }

                // The card is reset first. The result of the reset is not checked, and the steps
                // below run either way.
                EnableFunction();

                // From here on, sends through the port interface and the EEPROM, config, error and
                // status requests are refused. On success the flag stays set after return, until
                // FinishProgramDownload clears it.
                versionCount = true;

                // The connection's ExtractMemory is paired with ResolveEditor on every path that
                // leaves update mode, both in the failure path below and in FinishProgramDownload.
                idLength.ExtractMemory();

                // Wait for it to restart in firmware update mode.
                Thread.Sleep(2000);

                // Request 114 carries no payload. Its reply is awaited on id 255, the same id the
                // data chunk acks use.
                SyncCardTxMessage request = SyncCardTxMessage.Allocate(114);
                request.End();
                SyncCardRxMessage response = idLength.BatchBuildDisk(request, 255);
                SyncCardTxMessage.Return(request);

                // On failure the connection leaves update mode, versionCount is cleared and the
                // main program is enabled again, so later sends are not refused.
                if (response != null)
                {
                    // Acceptance needs a non-null buffer, at least one payload byte, and a first
                    // byte of 1. Any other reply counts as a refusal. The response is handed back
                    // before the branch, so both outcomes return it.
                    bool accepted = response.PayloadBuffer != null && response.PayloadLength > 0 &&
                        response.PayloadBuffer[0] == 1;
                    SyncCardRxMessage.Return(response);
                    if (accepted)
                    {
                        return true;
                    }
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                  "EnterFirmwareUpdateMode: Bad response to download mode request.");
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                  "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
                }
                // The cleanup mirrors the end of FinishProgramDownload.
                idLength.ResolveEditor();
                versionCount = false;
                ToggleImage();
                return false;
            }
        }

        /// <summary>
        /// Finish downloading the program.
        /// </summary>
        /// <returns><c>true</c>, if the core status was read after the download, <c>false</c> otherwise.</returns>
        private bool FinishProgramDownload()
        {
            // Has to run after every download attempt, successful or not, to take the card out of
            // update mode.
            lock (captionList)
            {
                if (!CheckDisk)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                  "FinishProgramDownload: Card not online.");
                    return false;
                }

                bool success = false;

                // Request the core status
                SyncCardTxMessage request = SyncCardTxMessage.Allocate(116);
                request.End();
                // Request 116 is answered on id 240, the core status reply id. It is parsed the
                // same way: two big-endian ushorts, then a status byte. For example, leading bytes
                // 0x01 0x02 give revision 0x0102.
                SyncCardRxMessage response = idLength.BatchBuildDisk(request, 240);
                SyncCardTxMessage.Return(request);
                if (response != null)
                {
                    ushort revision = response.GetUShortBigEndian();
                    ushort buildDate = response.GetUShortBigEndian();
                    byte status = response.GetByte();

                    SyncCardRxMessage.Return(response);

                    traceSource.TraceEvent(TraceEventType.Information, 0,
                                                  "FinishProgramDownload: Core status after download for " + String.Format("{0}: Revision:{1:x} Build date:{2:x}",
                                                      idLength.DeviceCommunication.Identifier, revision, buildDate) + String.Format(" Status:{0:x}", status));
                    success = true;
                }

                // The cleanup runs whether or not a reply came, so the card always leaves update
                // mode here. The return value only reports whether the status was read.
                idLength.ResolveEditor();

                // Leave firmware update mode.
                versionCount = false;

                // Enable normal operation again.
                ToggleImage();

                return success;
            }
        }

        /// <summary>
        /// Update the current firmware.
        /// </summary>
        /// <param name="fileName">Firmware file.</param>
        /// <param name="progressHandler">Progress handler.</param>
        internal bool DisableEditor(string fileName, EventHandler<ImageDictionaryDirectoryManager.MethodInvokerDirectoryManager> progressHandler)
        {
            // The lock is held for the whole update, including the file read, every chunk round
            // trip and every sleep. Any other caller that locks captionList waits until the update
            // ends.
            lock (captionList)
            {
                if (!CheckDisk)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                  "FirmwareUpdate: Card not online.");
                    return false;
                }

                infoTraceSource.TraceEvent(TraceEventType.Information, 0,
                                              "SyncCard: FirmwareUpdate: Starting update firmware from file \"" + fileName + "\"");

                byte[] data;

                try
                {
                    // Any read failure is logged and returns false before the card is touched. The
                    // card stays in normal mode.
                    data = File.ReadAllBytes(fileName);
                }
                catch (Exception ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        string.Format("FirmwareUpdate: Reading firmware file failed with {0}", ex));
                    return false;
                }

                bool success = false;

                traceSource.TraceEvent(TraceEventType.Information, 0,
                                     string.Format("FirmwareUpdate: Read in {0} bytes", data.Length));

                // The limit is 128 * 1024 = 131072 bytes: a 131072-byte file is programmed, a
                // 131073-byte file is refused. An empty file passes, sends no chunks, reports no
                // progress, and still enters and finishes download mode.
                if (data.Length <= 128 * 1024)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        "FirmwareUpdate: The firmware looks OK");

                    if (EnterFirmwareUpdateMode())
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0,
                            "FirmwareUpdate: Entered download mode OK... Sending data...");

                        int position = 0;
                        bool acksOk = true;

                        // The file is sent in chunks of at most 16 bytes. For example, a 40-byte
                        // file goes out as 16, 16 and 8 bytes at positions 0, 16 and 32. A full
                        // 131072-byte file takes 8192 chunks, so at least about 82 seconds of the
                        // 10 ms sleeps alone.
                        while (position < data.Length)
                        {
                            int length = data.Length - position;

                            if (length > 16)
                            {
                                length = 16;
                            }

                            SyncCardTxMessage message = SyncCardTxMessage.Allocate(115);

                            // The cast to byte cannot truncate, because length has just been
                            // capped at 16.
                            message.AddBuffer(data, position, (byte)length);
                            message.End();

                            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                 String.Format("FirmwareUpdate: Send data position:{0} length:{1}", position, length) + String.Format(" data:{0}", message));

                            // The start time is used only to log how long each ack took.
                            int startTime = Environment.TickCount;
                            // Each chunk (message 115) waits for its reply on id 255 before the
                            // next chunk is built, so chunks reach the card strictly in order.
                            SyncCardRxMessage ack = idLength.BatchBuildDisk(message, 255);
                            SyncCardTxMessage.Return(message);

                            // A missing or bad acknowledgement is logged, stops the loop and
                            // fails the update.
                            if (ack == null)
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0,
                                                      String.Format("FirmwareUpdate: Failed to get data ack at position:{0}", position)
                                                         + String.Format(" length:{0}", length));
                                acksOk = false;
                            }
                            else if (ack.PayloadLength == 0)
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0,
                                                       String.Format("FirmwareUpdate: Got empty data ack at position:{0} ", position)
                                                          + String.Format("length:{0}", length));
                                acksOk = false;
                            }
                            else if (ack.PayloadBuffer[0] != 1)
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0,
                                        "FirmwareUpdate: Unexpected data ack value:" +
                                        String.Format("{0:x} at position:{1} ", ack.PayloadBuffer[0], position)
                                        + String.Format("length:{0}", length));
                                acksOk = false;
                            }
                            else if (ack.PayloadBuffer[0] == 1)
                            {
                                traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                       String.Format("FirmwareUpdate: Got ack for position:{0}", position)
                                                          + String.Format(" length:{0} after {1}", length, Environment.TickCount - startTime));
                            }

                            // The ack is handed back on every branch, including the failure
                            // branches, before deciding whether to stop.
                            if (ack != null)
                            {
                                SyncCardRxMessage.Return(ack);
                            }

                            if (!acksOk)
                            {
                                break;
                            }

                            // position advances only after a good ack, so after a break it still
                            // counts only acknowledged bytes.
                            position += length;

                            // The percentage uses float division so it does not truncate to 0
                            // before the multiply. With a 40-byte file, 32/40*100 gives 80 after
                            // the second chunk and 100 after the last. A first 16-byte chunk of a
                            // 131072-byte file still reports 0.
                            if (progressHandler != null)
                            {
                                progressHandler.Invoke(this, new MethodInvokerDirectoryManager
                                {
                                    ProgressPercent =
                                                (int)(((float)position / data.Length) * 100)
                                });
                            }

                            // Slow the data down to not overwhelm the processor.
                            Thread.Sleep(10);
                        }

                        traceSource.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: All data sent.");

                        // FinishProgramDownload comes first in the expression, so it always runs
                        // and takes the card out of update mode, even when a chunk failed. With
                        // the operands swapped, a failed ack would skip it.
                        success = FinishProgramDownload() && acksOk;

                        if (success)
                        {
                            infoTraceSource.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Programming finished OK.");
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Programming failed to finish...");
                        }
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            "FirmwareUpdate: Failed to put card into download mode.");
                    }
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "FirmwareUpdate: Firmware longer than 128k so not programming...");
                }
                return success;
            }
        }

        /// <summary>
        /// Gets the status of the sync card main program.
        /// </summary>
        /// <param name="connection">Connection to the card.</param>
        /// <param name="revision">Revision.</param>
        /// <param name="buildDate">Build date.</param>
        /// <param name="status">Status.</param>
        private static bool RequestMainStatus(AssistantTokenDirectoryManager connection, out ushort revision, out ushort buildDate, out byte status)
        {
            // No request is sent while the connection's AllocateServer is set. That case, and a
            // missing reply, fall through to zero outputs and a status of CoreMode.Unknown.
            if (!connection.AllocateServer)
            {
                SyncCardTxMessage request = SyncCardTxMessage.Allocate(32);
                request.End();
                SyncCardRxMessage response = connection.BatchBuildDisk(request, 128);
                SyncCardTxMessage.Return(request);

                if (response != null)
                {
                    // The reply layout is two big-endian ushorts (revision, then build date)
                    // followed by one status byte.
                    revision = response.GetUShortBigEndian();
                    buildDate = response.GetUShortBigEndian();
                    status = response.GetByte();

                    SyncCardRxMessage.Return(response);

                    return true;
                }
            }

            revision = 0;
            buildDate = 0;
            status = (byte)CoreMode.Unknown;

            return false;
        }

        /// <summary>
        /// Gets the main program status for a sync card.
        /// </summary>
        /// <returns>The status.</returns>
        /// <param name="connection">Connection to the card.</param>
        private static byte RequestMainStatusStatus(AssistantTokenDirectoryManager connection)
        {
            ushort revision;
            ushort buildDate;
            byte status;

            // Turns the full query into just its status byte, or Unknown on failure.
            // FormatActivator compares this value with CoreMode.MainProgram.
            return RequestMainStatus(connection, out revision, out buildDate, out status)
                                                        ? status : (byte)CoreMode.Unknown;
        }

        /// <summary>
        /// Gets the firmware version.
        /// </summary>
        /// <returns>The firmware version.</returns>
        public ushort OrderConfig()
        {
            // IncreaseSolution stores the result in the firmware updater's SaveReference.
            lock (captionList)
            {
                if (!CheckDisk)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                  "RequestMainStatusVersion: Card not online.");
                    return 0;
                }

                ushort revision, buildDate;
                byte status;

                // Returns 0 both when the card is offline and when the query fails.
                return RequestMainStatus(idLength, out revision, out buildDate, out status)
                                                            ? revision : (ushort)0;
            }
        }

        /// <summary>
        /// Shows the main status.
        /// </summary>
        public void ListNode()
        {
            lock (captionList)
            {
                if (!CheckDisk)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                  "ShowMainStatus: Card not online.");
                    return;
                }

                ushort revision, buildDate;
                byte status;

                if (RequestMainStatus(idLength, out revision, out buildDate, out status))
                {
                    // x4 and x2 pad with zeros. For example, revision 0x12 prints as 0x0012 and
                    // status 3 prints as 0x03.
                    Console.WriteLine(String.Format("GetMainStatus for {0}: Rev 0x{1:x4} Build 0x{2:x4} Status 0x{3:x2}",
                                                    idLength.DeviceCommunication.Identifier, revision, buildDate, status));
                }
            }
        }

        /// <summary>
        /// Gets the core status of a Sync Card.
        /// </summary>
        /// <returns><c>true</c>, if core status was obtained, <c>false</c> otherwise.</returns>
        /// <param name="connection">Connection to the card.</param>
        /// <param name="revision">Program version.</param>
        /// <param name="buildDate">Program build date.</param>
        /// <param name="status">Program status.</param>
        private static bool RequestCoreStatus(AssistantTokenDirectoryManager connection, out ushort revision, out ushort buildDate, out byte status)
        {
            // Initialize outputs
            revision = 0;
            // The outputs are set before sending so they are defined on every path. Failure leaves
            // status at 0, not Unknown. Unlike RequestMainStatus, this query does not consult
            // AllocateServer.
            buildDate = 0;
            status = 0;

            SyncCardTxMessage request = SyncCardTxMessage.Allocate(112);
            request.End();

            // Request 112 is answered on id 240, the same id that ProcessCurrentCoreStatus is
            // registered for.
            SyncCardRxMessage response = connection.BatchBuildDisk(request, 240);
            SyncCardTxMessage.Return(request);

            if (response != null)
            {
                revision = response.GetUShortBigEndian(); // Program Version
                buildDate = response.GetUShortBigEndian(); // Program build date
                status = response.GetByte(); // Program status

                SyncCardRxMessage.Return(response);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Provides status of sync card.
        /// </summary>
        /// <returns>The core status.</returns>
        /// <param name="connection">Connection to the card.</param>
        private static byte RequestCoreStatusStatus(AssistantTokenDirectoryManager connection)
        {
            ushort revision, buildDate;
            byte status;

            // Get the core status
            bool result = RequestCoreStatus(connection, out revision, out buildDate, out status);

            // Failure is mapped to CoreMode.Unknown here, which is what the mode comparisons in
            // FormatActivator expect.
            if (result)
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, 
                    string.Format("RequestCoreStatusStatus: Got status {0}", status));
                return status;
            }
            return (byte) CoreMode.Unknown;
        }

        /// <summary>
        /// Gets the firmware version of the core in a Sync Card.
        /// </summary>
        /// <returns>The core status version.</returns>
        private ushort SelectProject()
        {
            // IncreaseSolution stores the result in the core firmware updater's ConnectToolbox. It
            // returns 0 when offline or when the query fails.
            lock (captionList)
            {
                if (!CheckDisk)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                  "RequestCoreStatusVersion: Card not online.");
                    return 0;
                }

                // Get the core status
                ushort revision, buildDate;
                byte status;

                if (RequestCoreStatus(idLength, out revision, out buildDate, out status))
                {
                    traceSource.TraceEvent(TraceEventType.Verbose, 0,
                        string.Format("RequestCoreStatusVersion: Got version {0}", revision));
                    return revision;
                }
                return 0;
            }
        }

        /// <summary>
        /// Shows the status of the core of the sync card.
        /// </summary>
        public void ReduceView()
        {
            lock (captionList)
            {
                if (!CheckDisk)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                  "ShowCoreStatus: Card not online.");
                    return;
                }

                // Get the core status
                ushort revision, buildDate;
                byte status;

                if (RequestCoreStatus(idLength, out revision, out buildDate, out status))
                {
                    // Unlike ListNode, this uses unpadded hex, so revision 0x12 prints as 12.
                    Console.WriteLine(string.Format("GetCoreStatus for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}",
                            idLength.DeviceCommunication.Identifier, revision, buildDate, status));
                }
            }
        }

        /// <summary>
        /// Resets the sync card.
        /// </summary>
        private static bool ResetCard(AssistantTokenDirectoryManager connection)
        {
            // Fire-and-forget: message 117 is sent and nothing is awaited. true means only that
            // the send succeeded, not that the card restarted. Callers wait on their own, 1000 ms
            // in FormatActivator and 2000 ms in EnterFirmwareUpdateMode.
            if (connection == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ResetCard: Connection null.");
                return false;
            }

            // Refused while the connection's AllocateServer is set. The log message ties that
            // state to a firmware update.
            if (connection.AllocateServer)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ResetCard: Cannot reset because updating firmware.");
                return false;
            }

            SyncCardTxMessage request = SyncCardTxMessage.Allocate(117);
            request.End();

            bool sent = connection.Send(request);
            SyncCardTxMessage.Return(request);

            return sent;
        }

        /// <summary>
        /// Resets the sync card.
        /// </summary>
        public bool EnableFunction()
        {
            lock (captionList)
            {
                // Takes the lock and delegates, but does not check CheckDisk, unlike most public
                // commands. The null and AllocateServer checks in ResetCard apply instead.
                return ResetCard(idLength);
            }
        }

        /// <summary>
        /// Resets the EEPROM back to default.
        /// </summary>
        public bool UpdateView()
        {
            lock (captionList)
            {
                if (!CheckDisk)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                  "ResetEeprom: Card not online.");
                    return false;
                }

                // Refused during a firmware update. Message 8 is sent without waiting for a reply.
                if (!versionCount)
                {
                    SyncCardTxMessage request = SyncCardTxMessage.Allocate(8);
                    request.End();

                    var sent = idLength.Send(request);
                    SyncCardTxMessage.Return(request);

                    return sent;
                }
                return false;
            }
        }

        /// <summary>
        /// Enable main program.
        /// </summary>
        /// <returns><c>true</c>, if main program was enabled, <c>false</c> otherwise.</returns>
        private static bool EnableMainProgram(AssistantTokenDirectoryManager connection)
        {
            if (connection == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "EnableMainProgram: Connection null.");
                return false;
            }

            // Message 113 is sent only when AllocateServer is clear. The 1000 ms sleep follows
            // even when the send fails. When called through ToggleImage, captionList stays held
            // during that sleep.
            if (!connection.AllocateServer)
            {
                SyncCardTxMessage request = SyncCardTxMessage.Allocate(113);
                request.End();

                bool sent = connection.Send(request);
                SyncCardTxMessage.Return(request);

                //Give it time to begin its restart.
                Thread.Sleep(1000);

                return sent;
            }
            return false;
        }

        /// <summary>
        /// Enable main program.
        /// </summary>
        /// <returns><c>true</c>, if main program was enabled, <c>false</c> otherwise.</returns>
        public bool ToggleImage()
        {
            lock (captionList)
            {
                // Used to return the card to normal running after a firmware update, whether it
                // succeeded or failed.
                return EnableMainProgram(idLength);
            }
        }

        /// <summary>
        /// Requests the configuration data from the configuration structure.
        /// </summary>
        /// <returns><c>true</c>, if config data was got, <c>false</c> otherwise.</returns>
        /// <param name="item">Item number.</param>
        /// <param name="data">Config data.</param>
        private bool GetConfigData(byte item, out byte[] data)
        {
            lock (captionList)
            {
                // data is set to null first, so the out value is defined on every return path.
                data = null;

                if (!CheckDisk)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                  "GetConfigData: Card not online.");
                    return false;
                }

                if (!versionCount)
                {
                    // The item number is the one-byte payload of request 33. The reply is awaited
                    // on id 129.
                    SyncCardTxMessage request = SyncCardTxMessage.Allocate(33);
                    request.AddByte(item);
                    request.End();

                    var response = idLength.BatchBuildDisk(request, 129);
                    SyncCardTxMessage.Return(request);

                    if (response != null)
                    {
                        Console.WriteLine("Got config data {0}", response);

                        // The copy has exactly PayloadLength bytes and is taken before the message
                        // is handed back, so the caller's array does not depend on the returned
                        // message.
                        data = new byte[response.PayloadLength];

                        Array.Copy(response.PayloadBuffer, data, response.PayloadLength);

                        SyncCardRxMessage.Return(response);

                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Reset an error flag.
        /// </summary>
        public bool CleanDeployment()
        {
            lock (captionList)
            {
                if (!CheckDisk)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                  "ResetErrorFlag: Card not online.");
                    return false;
                }

                // Refused during a firmware update. Message 7 is sent without waiting for a reply.
                if (!versionCount)
                {
                    SyncCardTxMessage request = SyncCardTxMessage.Allocate(7);
                    request.End();

                    var sent = idLength.Send(request);
                    SyncCardTxMessage.Return(request);

                    return sent;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the last error message.
        /// </summary>
        public void EditSelection()
        {
            lock (captionList)
            {
                if (!CheckDisk)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                  "RequestErrorMessage: Card not online.");
                    return;
                }

                if (!versionCount)
                {
                    SyncCardTxMessage request = SyncCardTxMessage.Allocate(39);
                    request.End();

                    Console.WriteLine("Send request last error message {0}", request);

                    // Request 39 is answered on id 135, the same id ProcessLastErrorMessage
                    // handles.
                    SyncCardRxMessage response = idLength.BatchBuildDisk(request, 135);
                    SyncCardTxMessage.Return(request);

                    if (response != null)
                    {
                        Console.WriteLine("Got last error message {0}", response);

                        // The first payload byte is the error code, and the rest is text decoded
                        // with Encoding.Default. A 6-byte payload gives a code plus 5 bytes of
                        // text. A 1-byte payload prints empty quotes, and an empty payload prints
                        // nothing.
                        if (response.PayloadLength > 0)
                        {
                            byte[] message = new byte[response.PayloadLength - 1];

                            Array.Copy(
                                response.PayloadBuffer, 1, message, 0, response.PayloadLength - 1);

                            Console.WriteLine(
                                "  Error {0} \"{1}\"", response.PayloadBuffer[0], System.Text.Encoding.Default.GetString(message));
                            SyncCardRxMessage.Return(response);
                            return;
                        }
                        SyncCardRxMessage.Return(response);
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                                                      "RequestErrorMessage: failed to get last error message.");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the general status data e.g. video syncs etc.
        /// </summary>
        public void SplitIcon()
        {
            lock (captionList)
            {
                if (!CheckDisk)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                  "RequestGeneralStatusData: Card not online.");
                    return;
                }

                if (!versionCount)
                {
                    // Request 43 is answered on id 139, the id ProcessGeneralStatusData handles.
                    SyncCardTxMessage request = SyncCardTxMessage.Allocate(43);
                    request.End();

                    // The request is handed back with SyncCardTxMessage.Return, like the other
                    // requests.
                    SyncCardRxMessage response = idLength.BatchBuildDisk(request, 139);
                    SyncCardTxMessage.Return(request);

                    if (response != null)
                    {
                        // The status byte is printed as 8 binary digits. For example, 5 prints as
                        // 00000101.
                        Console.WriteLine("Got general status byte {0}",
                            Convert.ToString(response.PayloadBuffer[0], 2).PadLeft(8, '0'));

                        // Mask 1 tests bit 0 and mask 4 tests bit 2. Comparing with >= 1 just
                        // means nonzero. A byte of 5 prints True for both lines, and a byte of 2
                        // prints False for both.
                        Console.WriteLine("Video Syncs: {0}", (response.PayloadBuffer[0] & 1) >= 1);
                        Console.WriteLine("Receiving MIDI Information: {0}", (response.PayloadBuffer[0] & 4) >= 1);
                        SyncCardRxMessage.Return(response);
                        return;
                    }
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                  "RequestGeneralStatusData: failed to get status data.");
                }
            }
        }

        /// <summary>
        /// Shows the configuration data from the configuration structure.
        /// </summary>
        public void ExtractMemory()
        {
            byte[] data;
            // Reads config items 0 and 48 through GetConfigData and stops at the first failure.
            // Each dump prints bytes 0 to 3 with the labels written in the strings.
            if (!GetConfigData(0, out data))
            {
                Console.WriteLine("Unable to get config data for {0}", rootData);
                return;
            }

            Console.WriteLine("Config Data:");
            Console.WriteLine(string.Format("Data offset 0x{0:x02} ({1})", data[0], data[0]));
            Console.WriteLine("Generator Standard: {0} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)", data[1]);
            Console.WriteLine("Current Master Machine: {0} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)", data[2]);
            Console.WriteLine("Timecode Generator Ref: {0} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)", data[3]);
            Console.WriteLine();

            if (!GetConfigData(48, out data))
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
        /// Raised once for each 5-byte message on id 128.
        /// </summary>
        public event EventHandler<PRIRORA.SyncCard.CurrentMainStatusEventArgs> timerLength;

        /// <summary>
        /// Registered for id 128. The event arguments are built from the buffer before the message
        /// is handed back, and the message is not touched afterwards. The event is raised last, and
        /// the null-conditional invoke makes having no subscribers harmless.
        /// </summary>
        private void ProcessCurrentMainStatus(SyncCardRxMessage message)
        {
            // Replies of any other length are handed back to the pool and dropped. Only
            // a 5-byte status payload is turned into event arguments.
            if (message.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new PRIRORA.SyncCard.CurrentMainStatusEventArgs(message.PayloadBuffer);

            SyncCardRxMessage.Return(message);

            timerLength?.Invoke(this, args);
        }

        /// <summary>
        /// Raised once for each 9-byte message on id 129.
        /// </summary>
        public event EventHandler<PRIRORA.SyncCard.ConfigDataEventArgs> parentUri;

        /// <summary>
        /// Same pattern as ProcessCurrentMainStatus, but requires exactly 9 payload bytes.
        /// </summary>
        private void ProcessConfigData(SyncCardRxMessage message)
        {
            if (message.PayloadLength != 9)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new PRIRORA.SyncCard.ConfigDataEventArgs(message.PayloadBuffer);

            SyncCardRxMessage.Return(message);

            parentUri?.Invoke(this, args);
        }

        /// <summary>
        /// Raised for any message on id 135 with at least one payload byte.
        /// </summary>
        public event EventHandler<PRIRORA.SyncCard.LastErrorMessageEventArgs> rootVersion;

        /// <summary>
        /// Any non-empty payload is accepted. The trace after Return formats the event arguments,
        /// not the message that has already been handed back.
        /// </summary>
        private void ProcessLastErrorMessage(SyncCardRxMessage message)
        {
            if (message.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new PRIRORA.SyncCard.LastErrorMessageEventArgs(message.PayloadBuffer);

            SyncCardRxMessage.Return(message);

            traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("ProcessLastErrorMessage got {0}", args));

            rootVersion?.Invoke(this, args);
        }

        /// <summary>
        /// Raised once for each 1-byte message on id 139.
        /// </summary>
        public event EventHandler<PRIRORA.SyncCard.GeneralStatusDataEventArgs> valuesList;

        /// <summary>
        /// Requires exactly one payload byte, the same status byte that SplitIcon decodes bit by
        /// bit.
        /// </summary>
        private void ProcessGeneralStatusData(SyncCardRxMessage message)
        {
            if (message.PayloadLength != 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new PRIRORA.SyncCard.GeneralStatusDataEventArgs(message.PayloadBuffer);

            SyncCardRxMessage.Return(message);

            valuesList?.Invoke(this, args);
        }

        /// <summary>
        /// Raised for each non-empty message on id 145.
        /// </summary>
        public event EventHandler<PRIRORA.SyncCard.RawDataEventArgs> lastManager;

        /// <summary>
        /// Unlike the other handlers, this passes PayloadLength along with the buffer, so the
        /// arguments get the valid length of a payload of any size.
        /// </summary>
        private void ProcessRawData(SyncCardRxMessage message)
        {
            if (message.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new PRIRORA.SyncCard.RawDataEventArgs(message.PayloadBuffer, message.PayloadLength);

            SyncCardRxMessage.Return(message);

            lastManager?.Invoke(this, args);
        }

        /// <summary>
        /// Raised once for each 5-byte message on id 240.
        /// </summary>
        public event EventHandler<PRIRORA.SyncCard.CurrentCoreStatusEventArgs> childColor;

        /// <summary>
        /// Id 240 is also the reply id for the core status requests (112 and 116). Here only a
        /// 5-byte payload becomes an event.
        /// </summary>
        private void ProcessCurrentCoreStatus(SyncCardRxMessage message)
        {
            if (message.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new PRIRORA.SyncCard.CurrentCoreStatusEventArgs(message.PayloadBuffer);

            SyncCardRxMessage.Return(message);

            childColor?.Invoke(this, args);
        }

	/// <summary>
	/// Raised once for each 1-byte message on id 255.
	/// </summary>
	public event EventHandler<PRIRORA.SyncCard.SystemCommandEventArgs> rootQuery;

	/// <summary>
	/// Id 255 is also the reply id awaited for the download mode request and for each firmware
	/// chunk ack. This handler accepts only a 1-byte payload.
	/// </summary>
	private void ProcessSystemCommand(SyncCardRxMessage message)
	{
	    if (message.PayloadLength != 1)
	    {
		SyncCardRxMessage.Return(message);
		return;
	    }

	    var args = new PRIRORA.SyncCard.SystemCommandEventArgs(message.PayloadBuffer);

	    SyncCardRxMessage.Return(message);

	    rootQuery?.Invoke(this, args);
	}

        /// <summary>
        /// Progress arguments raised by DisableEditor after each acknowledged chunk. From there
        /// ProgressPercent runs from 0 to 100, and it reaches 100 after the last chunk.
        /// </summary>
        public class MethodInvokerDirectoryManager : EventArgs
        {
            private int progressPercent;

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
        }
    }
}
