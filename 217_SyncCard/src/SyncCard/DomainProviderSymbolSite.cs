#region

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

#endregion

namespace SyncCard
{
    internal class DomainProviderSymbolSite : ConfigConverterSymbolSite, IProvidesPortComms
    {
        protected static readonly SeverityTraceSource activeSession = new SeverityTraceSource("SyncCard");

        // We always want info about this turned on
        protected static readonly SeverityTraceSource parentLock = new SeverityTraceSource("SyncCard(info)",
            SourceLevels.Information);

        private GpioPort gpioPort;
        private MidiPort midiPort;
        private TimecodePort timecodePort;

        // Constructors
        public DomainProviderSymbolSite(string name) : base(name)
        {
            // All three ports are created here, so the asserting getters hold for the life of the
            // object unless a setter stores null.
            RebuildPartition = new GpioPort(this);
            BatchBuildComponent = new MidiPort(this);
            JoinEditor = new TimecodePort(this);
        }

        // Public.
        internal GpioPort RebuildPartition
        {
            get
            {
                PriroraAssert.Assert(gpioPort != null);
                return gpioPort;
            }

            set => gpioPort = value;
        }

        public MidiPort BatchBuildComponent
        {
            get
            {
                PriroraAssert.Assert(midiPort != null);
                return midiPort;
            }

            set => midiPort = value;
        }

        public TimecodePort JoinEditor
        {
            get
            {
                PriroraAssert.Assert(timecodePort != null);
                return timecodePort;
            }

            set => timecodePort = value;
        }

        public override void CleanProcess(string indent)
        {
            base.CleanProcess(indent);

            Console.WriteLine(indent + "Timecode port:");
            JoinEditor.Show(indent + "  ");
            Console.WriteLine(indent + "Midi port:");
            BatchBuildComponent.Show(indent + "  ");
            Console.WriteLine(indent + "GPIO port:");
            RebuildPartition.Show(indent + "  ");
        }

        public void FormatAssistant()
        {
            valuesID.ToggleAspect();
        }

        // Send any message to the sync card serial port.
        public bool SendMessageToHardware(SyncCardTxMessage messageToSend)
        {
            if (messageToSend == null) throw new ArgumentNullException("messageToSend", "Message to send cannot be null");

            // The lock on namesMap serialises all traffic to the card. lastUrl blocks sends during
            // a firmware download, and RemoveOutline blocks them when the card is offline. In both
            // cases this returns false without sending.
            lock (namesMap)
            {
                if (lastUrl)
                {
                    return false;
                }

                return RemoveOutline && valuesID.Send(messageToSend);
            }
        }

        // Part of IProvidesPortComms.
        bool IProvidesPortComms.SendMessageWithAckToHardware(SyncCardTxMessage messageToSend)
        {
            if (messageToSend == null) throw new ArgumentNullException("messageToSend", "Message to send cannot be null");

            lock (namesMap)
            {
                if (lastUrl)
                {
                    return false;
                }

                // SortStream is used for messages that need an acknowledgement, while plain Send
                // does not wait for one.
                return RemoveOutline && valuesID.SortStream(messageToSend);
            }
        }

        #region Message requests / responses


        // Send any message to the sync card serial port
        SyncCardRxMessage IProvidesPortComms.SendMessageToHardwareAndAwaitResponse(SyncCardTxMessage messageToSend,
            byte responseId)
        {
            if (messageToSend == null) throw new ArgumentNullException("messageToSend", "Message to send cannot be null");

            lock (namesMap)
            {
                if (lastUrl)
                {
                    return null;
                }

                // This returns null when sending is blocked, offline or unanswered. A non-null
                // reply is the caller's to return to the pool.
                return !RemoveOutline ? null : valuesID.ExitResource(messageToSend, responseId);
            }
        }

        // Change the underlying comms device when we disconnect/ reconnect
        internal void ChangeBuilder(ContextSerializerSymbolSite connection, string connectionName)
        {
            // This runs under the same lock as all sends, so no command can use a half-swapped
            // connection.
            lock (namesMap)
            {
                valuesID = connection;
                sessionMap = connectionName;

                parentLock.TraceEvent(TraceEventType.Information, 0, "Connecting to sync card " + DetachTemplate);

                RebuildPartition.RequestGpiData(false);

                // The firmware updaters are given the main and core revisions read from the newly
                // connected card. Either value is 0 if the card did not answer.
                Singleton<SyncCardManager>.Instance.SyncCardFirmwareUpdater.ConnectNode = DisconnectContext();
                Singleton<SyncCardManager>.Instance.SyncCardCoreFirmwareUpdater.ChangeMemory = RequestCoreStatusVersion();

                // Set MTC to disabled by default.
                JoinEditor.WriteMidiTimecodeEnableToEeprom(MidiTimeCodeEnableDisable.Disable);

                // Hook up to incoming messages..
                connection.DisablePlugin((byte)SyncCardMessages.MainStatus,
                    ProcessMainStatus);
                connection.DisablePlugin((byte)SyncCardMessages.ConfigData,
                    ProcessConfigData);
                connection.DisablePlugin((byte)SyncCardMessages.GpiSettings,
                    RebuildPartition.ProcessGpioData);
                connection.DisablePlugin((byte)SyncCardMessages.TimecodeTimeData,
                    JoinEditor.NavigateDomain);
                connection.DisablePlugin((byte)SyncCardMessages.TimecodeSource,
                    JoinEditor.RebuildPartition);
                connection.DisablePlugin((byte)SyncCardMessages.MidiTimecodeEnableDisable,
                    JoinEditor.BatchBuildComponent);
                connection.DisablePlugin((byte)SyncCardMessages.MidiPortSelect,
                    JoinEditor.JoinEditor);
                connection.DisablePlugin((byte)SyncCardMessages.LastErrorMessage,
                    ProcessLastErrorMessage);
                connection.DisablePlugin((byte)SyncCardMessages.MidiTimecodeSource,
                    JoinEditor.FormatAssistant);
                connection.DisablePlugin((byte)SyncCardMessages.PTSourceSelect,
                    JoinEditor.ChangeBuilder);
                connection.DisablePlugin((byte)SyncCardMessages.ControllerFilteringState,
                    BatchBuildComponent.UncheckAssembly);
                connection.DisablePlugin((byte)SyncCardMessages.GeneralStatusData,
                    ProcessGeneralStatusData);
                connection.DisablePlugin((byte)SyncCardMessages.GpiRateLimit, BatchBuildComponent.ChangeCommand);
                connection.DisablePlugin((byte)SyncCardMessages.SetCoincidenceMatchSettings,
                    JoinEditor.CloseProject);
                connection.DisablePlugin((byte)SyncCardMessages.Debug, ProcessDebug);
                connection.DisablePlugin((byte)SyncCardMessages.TimecodeMidiConfig,
                    JoinEditor.FindDockingPane);
                connection.DisablePlugin((byte)SyncCardMessages.ReturnCoreStatus, ProcessCoreStatus);
                // Message id 255 carries system commands. These handlers are registered before
                // WarnOnUnhandledMessage is turned on.
                connection.DisablePlugin(255, ProcessSystemCommand);

                connection.WarnOnUnhandledMessage = true;

                // kick off timecode status (so we can find out timecode format)
                JoinEditor.SendTimecodeSource(SyncCardConstants.DefaultTimecodeSource);
            }
        }

        /// <summary>
        /// This brings the card into main program mode at startup. A card that is already running
        /// its main program is reset first, so it always starts from a known state. Any mode other
        /// than main program gets one enable attempt, and then a reset followed by a second enable.
        /// The method returns true only if main status finally reports MainProgramMode.
        /// </summary>
        internal static bool FindDockingPane(ContextSerializerSymbolSite connection)
        {
            activeSession.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting core status");
            var status = RequestCoreStatusStatus(connection);
            if (status == (byte) SyncCardConstants.CoreUpdateMode.MainProgram)
            {
                activeSession.TraceEvent(TraceEventType.Warning, 0,
                    "StartSyncCard: Resetting card as in main program mode at startup.");

                // Reset card.
                if (!ResetCard(connection))
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                // This gives the card time to restart after the reset before its status is queried
                // again.
                Thread.Sleep(1000);
            }

            status = RequestCoreStatusStatus(connection);
            if (status != (byte) SyncCardConstants.CoreUpdateMode.MainProgram)
            {
                activeSession.TraceEvent(TraceEventType.Verbose, 0,
                    string.Format("StartSyncCard: Card in mode {0} not main program. Trying to enter main program mode.",
                        status));

                // A card found in Exception mode is expected here and only logged at verbose
                // level. Any other non-main mode is logged as an error.
                if (status != (byte) SyncCardConstants.CoreUpdateMode.Exception)
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0,
                        string.Format("StartSyncCard: Sync card in mode {0} when discovered.", status));
                }

                // Try enabling main program.
                if (!EnableMainProgram(connection))
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0,
                        "StartSyncCard: Failed to enable main program mode. Will try resetting card.");
                }
                else
                {
                    // Check status again.
                    status = RequestCoreStatusStatus(connection);
                    activeSession.TraceEvent(TraceEventType.Verbose, 0,
                        string.Format("StartSyncCard: Status is {0} after enabling main program mode.", status));
                }
            }

            // If not ok, start routine to reset the card and re-enable main part.
            if (status != (byte) SyncCardConstants.CoreUpdateMode.MainProgram)
            {
                activeSession.TraceEvent(TraceEventType.Error, 0,
                    string.Format("StartSyncCard: Resetting card as not in main program mode (in mode {0}).", status));

                // Reset card.
                if (!ResetCard(connection))
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                Thread.Sleep(1000);

                // Reenable main program.
                activeSession.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Enabling main program mode");
                if (!EnableMainProgram(connection))
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0,
                        "StartSyncCard: Failed trying to enable main program mode after reset.");
                    return false;
                }

                // Check if running main program.
                status = RequestCoreStatusStatus(connection);
                if (status != (byte) SyncCardConstants.CoreUpdateMode.MainProgram)
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0,
                        string.Format("StartSyncCard: Sync card not in Main Program mode after reset. Mode is {0}",
                            status));
                    return false;
                }
            }

            // kick off our status.

            activeSession.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting main status.");
            // The main status must also confirm main program mode. The 255 failure value from
            // RequestMainStatusStatus counts as a failure here.
            if (RequestMainStatusStatus(connection) != (byte) SyncCardConstants.MainProgramMode)
            {
                activeSession.TraceEvent(TraceEventType.Error, 0,
                    "StartSyncCard: Sync card not in Main Program mode when requesting main status.");
                return false;
            }

            activeSession.TraceEvent(TraceEventType.Information, 0, "StartSyncCard: Started OK...");
            return true;
        }

        /// <summary>
        ///     The EnterFirmwareUpdateMode: method will disable all normal operation and put the
        ///     sync card into a mode where it reverts to the EEPROM to put the firmware.
        /// </summary>
        /// <returns>
        ///     TRUE - Function succeeded, the card is in the ready mode
        ///     FALSE - Failed to change the card mode to 1
        /// </returns>
        private bool EnterFirmwareUpdateMode()
        {
            lock (namesMap)
            {
                if (!RemoveOutline)
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0,
                        "EnterFirmwareUpdateMode: Card not online.");
                    return false;
                }

                // Send message to card to reset.
                AttachControl();

                // Disable resource.
                lastUrl = true;

                // Flush all buffered serial communications.
                valuesID.UpdateEditor();

                // Wait for a time
                Thread.Sleep(2000);

                // Send a message to request download mode
                var send = SyncCardTxMessage.Allocate((byte) SyncCardMessages.FirmwarePrepMessage);
                send.End();

                var reply = valuesID.ExitResource(send, (byte) SyncCardMessages.FirmwarePrepReply);
                SyncCardTxMessage.Return(send);

                if (reply != null)
                {
                    // Only a first payload byte of 1 counts as acceptance. A missing reply or any
                    // other value leaves download mode again before returning false.
                    if (reply.PayloadBuffer != null &&
                        reply.PayloadLength > 0 &&
                        reply.PayloadBuffer[0] == 1)
                    {
                        SyncCardRxMessage.Return(reply);
                        return true;
                    }

                    SyncCardRxMessage.Return(reply);
                    activeSession.TraceEvent(TraceEventType.Error, 0,
                        "EnterFirmwareUpdateMode: Bad response to download mode request.");
                }
                else
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0,
                        "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
                }

                valuesID.CloseTextFile();
                lastUrl = false;

                ReduceDatabase();
            }

            return false;
        }


        /// <summary>
        ///     The FinishProgramDownload method completes the firmware update by sending the
        ///     message to close the file and verify that everything has been downloaded properly.
        /// </summary>
        /// <returns>
        ///     True - Function finshed without error, the message accepting the firmware
        ///     was verified.
        ///     False - Something failed during this process; the update may have failed.
        /// </returns>
        private bool FinishProgramDownload()
        {
            // Transfers are complete. Verify that the part has been updated.
            lock (namesMap)
            {
                if (!RemoveOutline)
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0,
                        "FinishProgramDownload: Card not online.");
                    return false;
                }

                var bReturn = false;

                //Transfers are complete.  Verify that the part has been updated.
                var send = SyncCardTxMessage.Allocate((byte) SyncCardMessages.FirmwareCompleteMessage);
                send.End();

                var reply = valuesID.ExitResource(send, (byte) SyncCardMessages.ReturnCoreStatus);
                SyncCardTxMessage.Return(send);

                if (reply != null)
                {
                    // Parse the identification message.
                    var revision = reply.GetUShortBigEndian();
                    var buildDate = reply.GetUShortBigEndian();
                    // The core status payload is two big-endian ushorts followed by one status
                    // byte, five bytes in all.
                    var status = reply.GetByte();

                    SyncCardRxMessage.Return(reply);

                    activeSession.TraceEvent(TraceEventType.Information, 0,
                        "FinishProgramDownload: Core status after download for " +
                        string.Format("{0}: Revision:{1:x} Build date:{2:x}",
                            valuesID.DeviceCommunication.Identifier,
                            revision, buildDate) +
                        string.Format(" Status:{0:x}", status));

                    bReturn = true;
                }

                // The comms device is closed and normal sending re-enabled whether or not a core
                // status reply arrived. After that the card is switched back to main program mode.
                valuesID.CloseTextFile();
                lastUrl = false;

                ReduceDatabase();

                return bReturn;
            }
        }

        /// <summary>
        ///     The FirmwareUpdate method will open the specified file and copy the contents
        ///     to the sync card in 16 byte blocks. After the download has ended the card is
        ///     asked for its core status.
        /// </summary>
        /// <param name="firmwareFile">
        ///     The full path and filename of the file to be downloaded. The file must be
        ///     smaller than 128k or it will be ignored.
        /// </param>
        /// <param name="progressHandler">Receives the progress percent while sending.</param>
        /// <returns>
        ///     True - Function ran without error and the firmware was verified OK
        ///     False - The firmware update failed, there may or may not be errors
        /// </returns>
        internal bool IncreaseProject(string firmwareFile,
            EventHandler<TreeNodeTreeSymbolSite> progressHandler)
        {
            // The lock is held for the whole upload. EnterFirmwareUpdateMode and
            // FinishProgramDownload take the same lock again, which works because Monitor locks
            // are re-entrant on the same thread.
            lock (namesMap)
            {
                if (!RemoveOutline)
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0,
                        "FirmwareUpdate: Card not online.");
                    return false;
                }

                parentLock.TraceEvent(TraceEventType.Information, 0,
                    "SyncCard: FirmwareUpdate: Starting update firmware from file " + "\"" +
                    firmwareFile + "\"");

                // Read in file.
                byte[] fileData;
                try
                {
                    fileData = File.ReadAllBytes(firmwareFile);
                }
                catch (Exception e)
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0,
                        string.Format("FirmwareUpdate: Reading firmware file failed with {0}", e));
                    return false;
                }

                var bResult = false;

                activeSession.TraceEvent(TraceEventType.Information, 0,
                    string.Format("FirmwareUpdate: Read in {0} bytes", fileData.Length));

                // Check size of file
                if (fileData.Length <= 128 * 1024)
                {
                    activeSession.TraceEvent(TraceEventType.Information, 0,
                        "FirmwareUpdate: The firmware looks OK");

                    // Firmware file looks ok.
                    // Put the unit into download mode.
                    // This will disable the unit and prevent any normal
                    // operation taking place until the unit is reset.
                    if (EnterFirmwareUpdateMode())
                    {
                        // Download data one line at a time.
                        activeSession.TraceEvent(TraceEventType.Information, 0,
                            "FirmwareUpdate: Entered download mode OK... Sending data...");

                        // The file is sent in blocks of at most 16 bytes, so the length always
                        // fits the byte cast below. For example, a 40 byte file goes as 16, 16 and
                        // then 8 bytes.
                        var filePos = 0;
                        var blocksOk = true;
                        while (filePos < fileData.Length)
                        {
                            var dataLength = fileData.Length - filePos;
                            if (dataLength > 16)
                            {
                                dataLength = 16;
                            }

                            // Send a message to the card.
                            var send = SyncCardTxMessage.Allocate((byte) SyncCardMessages.DataToFirmware);
                            send.AddBuffer(fileData, filePos, (byte) dataLength);
                            send.End();

                            activeSession.TraceEvent(TraceEventType.Verbose, 0,
                                string.Format("FirmwareUpdate: Send data position:{0} length:{1}", filePos,
                                    dataLength) +
                                string.Format(" data:{0}", send));

                            // Wait for reply
                            var tick = Environment.TickCount;
                            var reply =
                                valuesID.ExitResource(send, (byte) SyncCardMessages.FirmwareReply);
                            SyncCardTxMessage.Return(send);

                            // A missing or bad ack is logged and stops the upload once the reply
                            // has been returned below, so the update then reports failure.
                            if (reply == null)
                            {
                                blocksOk = false;
                                activeSession.TraceEvent(TraceEventType.Error, 0,
                                    string.Format("FirmwareUpdate: Failed to get data ack at position:{0}",
                                        filePos) +
                                    string.Format(" length:{0}", dataLength));
                            }
                            else if (reply.PayloadLength == 0)
                            {
                                blocksOk = false;
                                activeSession.TraceEvent(TraceEventType.Error, 0,
                                    string.Format(
                                        "FirmwareUpdate: Got empty data ack at position:{0} ", filePos) +
                                    string.Format("length:{0}", dataLength));
                            }
                            else if (reply.PayloadBuffer[0] != 1)
                            {
                                blocksOk = false;
                                activeSession.TraceEvent(TraceEventType.Error, 0,
                                    "FirmwareUpdate: Unexpected data ack value:" +
                                    string.Format("{0:x} at position:{1} ", reply.PayloadBuffer[0], filePos) +
                                    string.Format("length:{0}", dataLength));
                            }
                            else if (reply.PayloadBuffer[0] == 1)
                            {
                                activeSession.TraceEvent(TraceEventType.Verbose, 0,
                                    string.Format("FirmwareUpdate: Got ack for position:{0}", filePos) +
                                    string.Format(" length:{0} after {1}", dataLength,
                                        Environment.TickCount - tick));
                            }

                            // Each reply is returned to its pool here, whichever branch logged it,
                            // so the branches above must not return it themselves.
                            if (reply != null) SyncCardRxMessage.Return(reply);

                            if (!blocksOk) break;

                            filePos += dataLength;

                            // Send progress percent byte to the setup dialog box
                            if (progressHandler != null)
                            {
                                // Progress is computed after advancing filePos, so the last block
                                // always reports 100. For example, after 16 of 40 bytes it reports
                                // (int)(0.4 * 100) = 40.
                                progressHandler(this,
                                    new TreeNodeTreeSymbolSite
                                    {
                                        ProgressPercent = (int) (filePos / (float) fileData.Length * 100)
                                    });
                            }

                            // Short pause between blocks
                            Thread.Sleep(10);
                        }

                        activeSession.TraceEvent(TraceEventType.Information, 0,
                            "FirmwareUpdate: All data sent.");

                        bResult = FinishProgramDownload() && blocksOk;
                        if (bResult)
                        {
                            parentLock.TraceEvent(TraceEventType.Information, 0,
                                "FirmwareUpdate: Programming finished OK.");
                        }
                        else
                        {
                            activeSession.TraceEvent(TraceEventType.Error, 0,
                                "FirmwareUpdate: Programming failed to finish...");
                        }
                    }
                    else
                    {
                        activeSession.TraceEvent(TraceEventType.Error, 0,
                            "FirmwareUpdate: Failed to put card into download mode.");
                    }
                }
                else
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0,
                        "FirmwareUpdate: Firmware longer than 128k so not programming...");
                }

                return bResult;
            }
        }

        #endregion

        #region [Synchronous request] methods (eg GetMainStatus())

        /// <summary>
        ///     Get the main program status
        ///     Note: this may be called even when card is in mode 1/2.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="revision"></param>
        /// <param name="buildDate"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        private static bool GetMainStatus(ContextSerializerSymbolSite connection, out ushort revision,
            out ushort buildDate, out byte status)
        {
            // PublishAspect being true blocks the request, and GetMainStatus then reports failure
            // with status 255 and zero version values. ResetCard treats the same flag as meaning a
            // firmware update is in progress.
            if (!connection.PublishAspect)
            {
                var send = SyncCardTxMessage.Allocate((byte) SyncCardMessages.RequestMainStatus);
                send.End();

                var reply = connection.ExitResource(send,
                    (byte) SyncCardMessages.MainStatus);
                SyncCardTxMessage.Return(send);

                if (reply != null)
                {
                    revision = reply.GetUShortBigEndian();
                    buildDate = reply.GetUShortBigEndian();
                    status = reply.GetByte();

                    SyncCardRxMessage.Return(reply);
                    return true;
                }
            }

            revision = 0;
            buildDate = 0;
            // 255 marks "no status" for main status. GetCoreStatus instead leaves its status at 0
            // on failure, and RequestCoreStatusStatus maps that failure to 255.
            status = 255;
            return false;
        }

        private static byte RequestMainStatusStatus(ContextSerializerSymbolSite connection)
        {
            ushort revision, buildDate;
            byte status;

            if (GetMainStatus(connection, out revision,
                out buildDate, out status))
            {
                return status;
            }

            return 255;
        }

        public ushort DisconnectContext()
        {
            lock (namesMap)
            {
                if (!RemoveOutline)
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0,
                        "RequestMainStatusVersion: Card not online.");
                    return 0;
                }

                ushort revision, buildDate;
                byte status;

                return GetMainStatus(valuesID, out revision,
                    out buildDate, out status)
                    ? revision
                    : (ushort) 0;
            }
        }

        /// <summary>
        ///     Called to display the main status. Just acalls GetMainStatus() and writes output to console.
        /// </summary>
        public void DetachReference()
        {
            lock (namesMap)
            {
                if (!RemoveOutline)
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0, "ShowMainStatus: Card not online.");
                    return;
                }

                ushort revision, buildDate;
                byte status;

                if (GetMainStatus(valuesID, out revision,
                    out buildDate, out status))
                {
                    Console.WriteLine(
                        string.Format("GetMainStatus for {0}: Rev 0x{1:x4} Build 0x{2:x4} Status 0x{3:x2}",
                            valuesID.DeviceCommunication.Identifier, revision, buildDate, status));
                }
            }
        }

        /// <summary>
        ///     Get the system-specific version of the generic CoreStatus message.
        ///     This is generally called at power-up, but may be called by a background
        ///     thread to check if the core status has changed.
        /// </summary>
        /// <param name="connection">ContextSerializerSymbolSite to use for communications.</param>
        /// <param name="revision">Returned value : core status revision</param>
        /// <param name="buildDate">Returned value: date of build of core status.</param>
        /// <param name="status">Returned value : current status state.</param>
        /// <returns></returns>
        private static bool GetCoreStatus(ContextSerializerSymbolSite connection,
            out ushort revision,
            out ushort buildDate, out byte status)
        {
            revision = 0;
            buildDate = 0;
            status = 0;

            // Send a message to the card, then wait for a response.
            var send = SyncCardTxMessage.Allocate((byte) SyncCardMessages.GetCoreStatus);
            send.End();

            var reply = connection.ExitResource(send, (byte) SyncCardMessages.ReturnCoreStatus);
            SyncCardTxMessage.Return(send);

            if (reply != null)
            {
                revision = reply.GetUShortBigEndian();
                buildDate = reply.GetUShortBigEndian();
                status = reply.GetByte();

                SyncCardRxMessage.Return(reply);
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Get the system-specific version of the generic CoreStatus message.
        ///     This is generally called at power-up, but may be called by a background
        ///     thread to check if the core status has changed.
        ///     We only want the status, so we'll return an error if core status doesn't
        ///     return this.
        /// </summary>
        /// <returns>Core status state. 255 = failed to get value.</returns>
        private static byte RequestCoreStatusStatus(ContextSerializerSymbolSite connection)
        {
            ushort revision, buildDate;
            byte status;

            // Get the core status revision
            if (GetCoreStatus(connection, out revision, out buildDate,
                out status))
            {
                activeSession.TraceEvent(TraceEventType.Verbose, 0,
                    string.Format("RequestCoreStatusStatus: Got status {0}", status));
                return status;
            }

            return 255;
        }

        /// <summary>
        ///     Get the system-specific version of the generic CoreStatus message
        ///     This is generally called at power-up, but may be called by a background
        ///     thread to check if the core status has changed
        /// </summary>
        /// <returns>
        ///     Core status revision or 0 if couldn't get a reply
        /// </returns>
        private ushort RequestCoreStatusVersion()
        {
            lock (namesMap)
            {
                if (!RemoveOutline)
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0,
                        "RequestCoreStatusVersion: Card not online.");
                    return 0;
                }

                ushort revision, buildDate;
                byte status;

                // Get the core status revision
                if (GetCoreStatus(valuesID, out revision,
                    out buildDate, out status))
                {
                    activeSession.TraceEvent(TraceEventType.Verbose, 0,
                        string.Format("RequestCoreStatusVersion: Got version {0}", revision));
                    return revision;
                }

                return 0;
            }
        }

        /// <summary>
        ///     Called to display the core status. Just calls GetCoreStatus and writes output to console.
        /// </summary>
        public void SelectMemory()
        {
            lock (namesMap)
            {
                if (!RemoveOutline)
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0,
                        "ShowCoreStatus: Card not online.");
                    return;
                }

                ushort revision, buildDate;
                byte status;

                if (GetCoreStatus(valuesID, out revision,
                    out buildDate, out status))
                {
                    Console.WriteLine(
                        string.Format(
                            "GetCoreStatus for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}",
                            valuesID.DeviceCommunication.Identifier, revision, buildDate,
                            status));
                }
            }
        }

        private static bool ResetCard(ContextSerializerSymbolSite connection)
        {
            if (connection == null)
            {
                activeSession.TraceEvent(TraceEventType.Error, 0,
                    "ResetCard: Connection null.");
                return false;
            }

            // A reset is refused while PublishAspect is set. The reset is sent without waiting for
            // an ack, so true only means the send succeeded.
            if (connection.PublishAspect)
            {
                activeSession.TraceEvent(TraceEventType.Error, 0,
                    "ResetCard: Cannot reset because updating firmware.");
                return false;
            }

            // Send a message to the card, then wait for a response.
            var send = SyncCardTxMessage.Allocate((byte) SyncCardMessages.ResetCard);
            send.End();

            var bReturn = connection.Send(send);
            SyncCardTxMessage.Return(send);

            return bReturn;
        }

        /// <summary>
        ///     Reset the sync card. This simulates it being power cycled.
        /// </summary>
        /// <returns>
        ///     True - Function completed without error.
        ///     False - Function failed to execute.
        /// </returns>
        public bool AttachControl()
        {
            lock (namesMap)
            {
                return ResetCard(valuesID);
            }
        }

        /// <summary>
        ///     Reset the EEPROM storage on the device.
        /// </summary>
        /// <returns>
        ///     True - Function completed without error.
        ///     False - Function issued an error.
        /// </returns>
        public bool HideResource()
        {
            lock (namesMap)
            {
                if (!RemoveOutline)
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0,
                        "ResetEeprom: Card not online.");
                    return false;
                }

                if (!lastUrl)
                {
                    var send = SyncCardTxMessage.Allocate((byte) SyncCardMessages.ClearEeprom);
                    send.End();

                    var bReturn = valuesID.Send(send);
                    SyncCardTxMessage.Return(send);

                    return bReturn;
                }

                return false;
            }
        }

        /// <summary>
        ///     Instruct the card to enter Main Program mode. This is automatically
        ///     done on startup if all is ok, but can also be called by the main
        ///     program should there by serious errors etc..
        /// </summary>
        /// <returns>
        ///     True - Function completed without error.
        ///     False - Function failed to execute correctly.
        /// </returns>
        private static bool EnableMainProgram(ContextSerializerSymbolSite connection)
        {
            if (connection == null)
            {
                activeSession.TraceEvent(TraceEventType.Error, 0,
                    "EnableMainProgram: Connection null.");
                return false;
            }

            if (!connection.PublishAspect)
            {
                var send = SyncCardTxMessage.Allocate((byte) SyncCardMessages.EnableMainProgramMode);
                send.End();

                var bReturn = connection.Send(send);
                SyncCardTxMessage.Return(send);

                // The wait gives the card time to switch modes before the next request. It happens
                // even if the send failed.
                Thread.Sleep(1000);
                return bReturn;
            }

            return false;
        }

        public bool ReduceDatabase()
        {
            lock (namesMap)
            {
                return EnableMainProgram(valuesID);
            }
        }

        private bool GetConfigData(byte offset, out byte[] data)
        {
            lock (namesMap)
            {
                // Every exit below leaves data null unless a ConfigData reply arrives, so callers
                // must check the return value before indexing into data.
                data = null;
                if (!RemoveOutline)
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0, "GetConfigData: Card not online.");
                    return false;
                }

                if (!lastUrl)
                {
                    var send = SyncCardTxMessage.Allocate((byte) SyncCardMessages.RequestConfigData);
                    send.AddByte(offset);
                    send.End();

                    var reply = valuesID.ExitResource(send, (byte) SyncCardMessages.ConfigData);
                    SyncCardTxMessage.Return(send);

                    if (reply != null)
                    {
                        Console.WriteLine("Got config data {0}", reply);
                        // The copy uses PayloadLength rather than the buffer's length, because the
                        // buffer may be longer than the payload the card actually sent.
                        data = new byte[reply.PayloadLength];
                        Array.Copy(reply.PayloadBuffer, data, reply.PayloadLength);

                        SyncCardRxMessage.Return(reply);
                        return true;
                    }
                }

                return false;
            }
        }

        public bool DetachControl()
        {
            lock (namesMap)
            {
                if (!RemoveOutline)
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0, "ResetErrorFlag: Card not online.");
                    return false;
                }

                if (!lastUrl)
                {
                    var buf = SyncCardTxMessage.Allocate((byte) SyncCardMessages.ClearErrorFlag);
                    buf.End();
                    var bReturn = valuesID.Send(buf);
                    SyncCardTxMessage.Return(buf);

                    return bReturn;
                }

                return false;
            }
        }

        /// <summary>
        ///     Get the last error message from the card.
        /// </summary>
        public void CleanDisk()
        {
            lock (namesMap)
            {
                if (!RemoveOutline)
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0,
                        "RequestErrorMessage: Card not online.");
                    return;
                }

                if (!lastUrl)
                {
                    var send = SyncCardTxMessage.Allocate((byte) SyncCardMessages.RequestLastError);
                    send.End();

                    Console.WriteLine("Send request last error message {0}", send);
                    var reply = valuesID.ExitResource(send,
                        (byte) SyncCardMessages.LastErrorMessage);
                    SyncCardTxMessage.Return(send);

                    if (reply != null)
                    {
                        Console.WriteLine("Got last error message {0}", reply);
                        if (reply.PayloadLength > 0)
                        {
                            // The first payload byte is the error number and the rest is the
                            // message text. A one-byte payload gives an empty string.
                            var messageData = new byte[reply.PayloadLength - 1];
                            Array.Copy(reply.PayloadBuffer, 1, messageData, 0, reply.PayloadLength - 1);
                            Console.WriteLine("  Error {0} \"{1}\"", reply.PayloadBuffer[0],
                                Encoding.Default.GetString(messageData));
                        }

                        SyncCardRxMessage.Return(reply);
                    }
                    else
                    {
                        activeSession.TraceEvent(TraceEventType.Error, 0,
                            "RequestErrorMessage: failed to get last error message.");
                    }
                }
            }
        }

        public void CleanServer()
        {
            lock (namesMap)
            {
                if (!RemoveOutline)
                {
                    activeSession.TraceEvent(TraceEventType.Error, 0,
                        "RequestGeneralStatusData: Card not online.");
                    return;
                }

                if (!lastUrl)
                {
                    var send = SyncCardTxMessage.Allocate((byte) SyncCardMessages.RequestGeneralStatusData);
                    send.End();

                    // The reply is returned to the pool after use. The code reads
                    // PayloadBuffer[0] without checking the payload length.
                    var reply = valuesID.ExitResource(send, (byte) SyncCardMessages.GeneralStatusData);
                    SyncCardTxMessage.Return(send);

                    if (reply != null)
                    {
                        Console.WriteLine("Got general status byte {0}",
                            Convert.ToString(reply.PayloadBuffer[0], 2).PadLeft(8, '0'));
                        // Bit 0 of the general status byte is printed as video sync and bit 2 as
                        // MIDI receive.
                        Console.WriteLine("Video Syncs: {0}", (reply.PayloadBuffer[0] & (1 << 0)) >= 1);
                        Console.WriteLine("Receiving MIDI Information: {0}",
                            (reply.PayloadBuffer[0] & (1 << 2)) >= 1);
                        SyncCardRxMessage.Return(reply);
                    }
                    else
                    {
                        activeSession.TraceEvent(TraceEventType.Error, 0,
                            "RequestGeneralStatusData: failed to get status data.");
                    }
                }
            }
        }

        public void CheckWindow()
        {
            byte[] data;
            // Offset 0 is the general config block. The printout assumes the reply holds at least
            // four bytes, with the first byte echoing the requested offset.
            if (!GetConfigData(0, out data))
            {
                Console.WriteLine("Unable to get config data for {0}", dataHandle);
                return;
            }

            Console.WriteLine("Config Data:");
            Console.WriteLine(string.Format("Data offset 0x{0:x02} ({1})", data[0], data[0]));
            Console.WriteLine("Generator Standard: {0} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)", data[1]);
            Console.WriteLine(
                "Current Master Machine: {0} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)", data[2]);
            Console.WriteLine("Timecode Generator Ref: {0} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)", data[3]);
            Console.WriteLine();

            // Offset 48 is the MIDI config block. It is read the same way as offset 0, and data[0]
            // again echoes the offset.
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

        #endregion

        #region Events

        /// <summary>
        ///     Raised when a MainStatus message is received
        /// </summary>
        public event EventHandler<CurrentMainStatusEventArgs> firstPath;

        /// <summary>
        ///     Handler for incoming serial messages - MainStatus.
        /// </summary>
        /// <param name="message">Received message.</param>
        private void ProcessMainStatus(SyncCardRxMessage message)
        {
            // Lengths of message payload.
            if (message.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new CurrentMainStatusEventArgs(message.PayloadBuffer);

            // The args are built before the message goes back to the pool. Any args type that
            // keeps a reference to the buffer rather than copying it would then see reused data.
            SyncCardRxMessage.Return(message);

            // Notify event handlers.
            var onProcErrorSeen = firstPath;
            onProcErrorSeen?.Invoke(this, args);
        }

        /// <summary>
        ///     Raised when a ConfigData message is received
        /// </summary>
        public event EventHandler<ConfigDataEventArgs> timerDisposed;

        /// <summary>
        ///     Handler for incoming serial messages - ConfigData.
        /// </summary>
        /// <param name="message">Received message.</param>
        private void ProcessConfigData(SyncCardRxMessage message)
        {
            // Lengths of message payload.
            if (message.PayloadLength != 9)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new ConfigDataEventArgs(message.PayloadBuffer);

            SyncCardRxMessage.Return(message);

            // Notify event handlers.
            var onProcErrorSeen = timerDisposed;
            onProcErrorSeen?.Invoke(this, args);
        }

        /// <summary>
        ///     Raised when the last error message is recieved.
        /// </summary>
        public event EventHandler<LastErrorMessageEventArgs> rootCategory;

        /// <summary>
        ///     Handler for incoming serial messages - ProcLastErrorMessage.
        /// </summary>
        /// <param name="message">Payload for the last error message.</param>
        private void ProcessLastErrorMessage(SyncCardRxMessage message)
        {
            // An error message needs at least one byte, the error code. Any following bytes are
            // text.
            if (message.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new LastErrorMessageEventArgs(message.PayloadBuffer);

            SyncCardRxMessage.Return(message);

            activeSession.TraceEvent(TraceEventType.Error, 0,
                string.Format("ProcessLastErrorMessage got {0}", args));

            // Notify event handlers.
            var onProcFirmwareStatusRqst = rootCategory;
            onProcFirmwareStatusRqst?.Invoke(this, args);
        }

        /// <summary>
        ///     Raised when general status data is recieved.
        /// </summary>
        public event EventHandler<GeneralStatusDataEventArgs> nameCount;

        /// <summary>
        ///     Handler for incoming serial messages - ProcGeneralStatusData.
        /// </summary>
        /// <param name="message">Payload for the general status data.</param>
        private void ProcessGeneralStatusData(SyncCardRxMessage message)
        {
            // General status and system command payloads must be exactly one byte.
            if (message.PayloadLength != 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new GeneralStatusDataEventArgs(message.PayloadBuffer);

            SyncCardRxMessage.Return(message);

            // Notify event handlers.
            var onProcFirmwareStatusRqst = nameCount;
            onProcFirmwareStatusRqst?.Invoke(this, args);
        }

        /// <summary>
        ///     OnProcDebug event is raised when debug messages is recieved.
        /// </summary>
        public event EventHandler<RawDataEventArgs> logCache;

        /// <summary>
        ///     Handler for incoming serial messages - Debug.
        /// </summary>
        /// <param name="message">Received message.</param>
        private void ProcessDebug(SyncCardRxMessage message)
        {
            if (message.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new RawDataEventArgs(message.PayloadBuffer, message.PayloadLength);

            SyncCardRxMessage.Return(message);

            // Notify event handlers.
            var onProcFirmwareStatusRqst = logCache;
            onProcFirmwareStatusRqst?.Invoke(this, args);
        }

        /// <summary>
        ///     Raised when a core status message is received
        /// </summary>
        public event EventHandler<CurrentCoreStatusEventArgs> currentCaption;

        /// <summary>
        ///     Handler for incoming serial messages - ProcCoreStatus.
        /// </summary>
        /// <param name="message">Received message.</param>
        private void ProcessCoreStatus(SyncCardRxMessage message)
        {
            // Lengths of message payload.
            if (message.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new CurrentCoreStatusEventArgs(message.PayloadBuffer);

            SyncCardRxMessage.Return(message);

            // Notify event handlers.
            var onProcErrorSeen = currentCaption;
            onProcErrorSeen?.Invoke(this, args);
        }

        /// <summary>
        ///     Raised when a system command message is recieved.
        /// </summary>
        public event EventHandler<SystemCommandEventArgs> propStoreList;

        /// <summary>
        ///     Handler for incoming serial messages - system command.
        /// </summary>
        /// <param name="message">Payload for the system command.</param>
        private void ProcessSystemCommand(SyncCardRxMessage message)
        {
            if (message.PayloadLength != 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            var args = new SystemCommandEventArgs(message.PayloadBuffer);

            SyncCardRxMessage.Return(message);

            // Notify event handlers.
            var onProcFirmwareStatusRqst = propStoreList;
            onProcFirmwareStatusRqst?.Invoke(this, args);
        }

        /// <summary>
        ///     Used to send progress percent messages to the setup dialog box
        /// </summary>
        public class TreeNodeTreeSymbolSite : EventArgs
        {
            private int _mProgressPercent;

            public int ProgressPercent
            {
                get => _mProgressPercent;
                set => _mProgressPercent = value;
            }
        }

        #endregion
    }
}
