#region using

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.SyncCard;
using PRIRORA.SyncCard.Gpi;
using PRIRORA.SyncCard.Midi;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;

#endregion

namespace SyncCard
{
    /// <summary>
    /// Implement sync card specific functionality here.
    /// </summary>
    ///
    internal class IconOptionsEditorSerializer : BitmapSettingsEditorSerializer, IProvidesPortComms
    {
        /// <summary>
        /// Card status when running the main program.
        /// </summary>
        private const byte MainProgramMode = 2;

        /// <summary>
        /// Card status when in the boot loader.
        /// </summary>
        private const byte BootloaderMode = 0;

        /// <summary>
        /// Status returned when the card did not respond.
        /// </summary>
        private const byte NoStatus = 255;

        /// <summary>
        /// Largest core firmware file that can be programmed (128k).
        /// </summary>
        private const int MaximumFirmwareLength = 131072;

        private GpioPort gpioPort;
        private MidiPort midiPort;
        private TimecodePort timecodePort;

        /// <summary>
        /// Sync card category severity source.
        /// </summary>
        protected static readonly SeverityTraceSource parentUri = new SeverityTraceSource("SyncCard");

        /// <summary>
        /// Sync card information severity source.
        /// </summary>
        protected static readonly SeverityTraceSource cancelAvailable = new SeverityTraceSource("SyncCard(info)", SourceLevels.Information);

        /// <summary>
        /// Holds value of GPIO port.
        /// </summary>
        internal GpioPort CheckWindow
        {
            get
            {
                // Assert that the port exists. The constructor always creates it, but the setter
                // also accepts null.
                PriroraAssert.Assert(gpioPort != null);
                return gpioPort;
            }
            set => gpioPort = value;
        }

        /// <summary>
        /// Holds the value of Midi Port.
        /// </summary>
        public MidiPort AttachSolution
        {
            get
            {
                PriroraAssert.Assert(midiPort != null);
                return midiPort;
            }
            set => midiPort = value;
        }

        /// <summary>
        /// Holds the value of Timecode port.
        /// </summary>
        public TimecodePort CloseActivator
        {
            get
            {
                PriroraAssert.Assert(timecodePort != null);
                return timecodePort;
            }
            set => timecodePort = value;
        }

        public IconOptionsEditorSerializer(string name) : base(name)
        {
            // All three ports are created at construction, so the asserting getters hold unless a
            // setter later assigns null.
            CheckWindow = new GpioPort(this);
            AttachSolution = new MidiPort(this);
            CloseActivator = new TimecodePort(this);
        }

        public override void OrderAssistant(string prefix)
        {
            base.OrderAssistant(prefix);

            Console.WriteLine(string.Concat(prefix, "Timecode port:"));
            CloseActivator.Show(prefix + "  ");

            Console.WriteLine(prefix + "Midi port:");
            AttachSolution.Show(prefix + "  ");

            Console.WriteLine(prefix + "GPIO port:");
            CheckWindow.Show(prefix + "  ");
        }
        #region IProvidesPortComms

        public void AddSelection()
        {
            syncObjectMap.ReplacePath();
        }

        /// <summary>
        /// Send a message to the hardware. Don't wait for an acknowledgment
        /// </summary>
        /// <param name="messageToSend"></param>
        /// <returns>Is the card currently online?</returns>
        public bool SendMessageToHardware(SyncCardTxMessage messageToSend)
        {
            if (messageToSend == null)
            {
                throw new ArgumentNullException(nameof(messageToSend), "Message to send cannot be null");
            }

            lock (reasonInitialized)
            {
                // Nothing is sent while a firmware update is in progress, and the method returns
                // false as if the card were offline.
                if (childOutput)
                {
                    return false;
                }

                // True only when the card is online and the send succeeded. No ack is awaited.
                return (ExitDisk && syncObjectMap.Send(messageToSend));
            }
        }

        /// <summary>
        /// Send a message to the hardware and wait for an acknowledgment (with a timeout)
        /// </summary>
        /// <param name="messageToSend"></param>
        /// <returns>Message sent ok and ack message received ok</returns>
        bool IProvidesPortComms.SendMessageWithAckToHardware(SyncCardTxMessage messageToSend)
        {
            if (messageToSend == null)
            {
                throw new ArgumentNullException(nameof(messageToSend), "Message to send cannot be null");
            }

            lock (reasonInitialized)
            {
                if (childOutput)
                {
                    return false;
                }

                return (ExitDisk && syncObjectMap.FindDeployment(messageToSend));
            }
        }

        /// <summary>
        /// Send a message and wait for an acknowledgment with a message after the ack
        /// </summary>
        /// <param name="messageToSend">Messaeg that is to be sent to the card</param>
        /// <param name="expectedMessageId">The id of the message expected in response. If the id is wrong, this
        /// method will return null.</param>
        /// <returns>The message ack message received ok. Null if any errors.</returns>
        /// <remarks>
        /// Some Sync Card commands like GetDisk1Directory return a message after the acknowledgment.
        /// This function deals with these messages by receiving the ack and then this response message.
        /// </remarks>
        SyncCardRxMessage IProvidesPortComms.SendMessageToHardwareAndAwaitResponse(SyncCardTxMessage messageToSend, byte expectedMessageId)
        {
            if (messageToSend == null)
            {
                throw new ArgumentNullException(nameof(messageToSend), "Message to send cannot be null");
            }

            lock (reasonInitialized)
            {
                if (childOutput)
                {
                    return null;
                }

                if (ExitDisk)
                {
                    // Returns null if the reply has a different message id than expected, if there
                    // is no reply, or if the card is offline.
                    return syncObjectMap.RebuildEditor(messageToSend, expectedMessageId);
                }

                return null;
            }
        }
        #endregion

        /// <summary>
        /// Start the sync card connection - call after constructing new MasterSyncCardConnection
        /// </summary>
        /// <param name="networkEditor">The connection.</param>
        /// <param name="mailSlotName">The mail slot name.</param>
        internal void DetachDockingPane(ActivityStackEditorSerializer networkEditor, string mailSlotName)
        {
            // The connection and mail slot name must be assigned before the port calls below,
            // because they reach the card through syncObjectMap. Everything runs under the same
            // lock as the senders, so no message can go out half-configured.
            lock (reasonInitialized)
            {
                syncObjectMap = networkEditor;
                childLock = mailSlotName;

                cancelAvailable.TraceEvent(TraceEventType.Information, 0, "Connecting to sync card " + TestActivator);

                CheckWindow.RequestGpiData(false);
                // Both version queries run before the handlers below are registered. Their replies
                // come back through RebuildEditor, not through the handler table.
                Singleton<SyncCardManager>.Instance.SyncCardFirmwareUpdater.DisconnectPage = FreeOutline();
                Singleton<SyncCardManager>.Instance.SyncCardCoreFirmwareUpdater.PublishSelection = RequestCoreStatusVersion();
                CloseActivator.WriteMidiTimecodeEnableToEeprom(MidiTimeCodeEnableDisable.Disable);

                // Message handlers
                networkEditor.OpenActivity(128, ProcessCurrentMainStatus); // Main status - returned by RequestMainStatus
                networkEditor.OpenActivity(129, ProcessConfigData); // Config data - returned in response to RequestConfigData
                networkEditor.OpenActivity(130, CheckWindow.ProcessGpioData); // GPI status - returned in response to GPI update order
                networkEditor.OpenActivity(131, CloseActivator.CheckWindow); // Timecode Timestamp - returned in response to NotifyAtTimecode etc.
                networkEditor.OpenActivity(132, CloseActivator.AttachSolution); // Timecode Position - returned by NotifyWhenTimecodeTicks
                networkEditor.OpenActivity(133, CloseActivator.CloseActivator); // Receive MIDI timecode - returned by various "notify at MIDI timecode" orders
                networkEditor.OpenActivity(134, CloseActivator.AddSelection); // Timecode rate data - returned by NotifyOfTimecodeFormatChange
                networkEditor.OpenActivity(135, ProcessLastErrorMessage); // Last error message
                networkEditor.OpenActivity(136, CloseActivator.DetachDockingPane); // Error count - returned in response to ReadErrorCount
                networkEditor.OpenActivity(137, CloseActivator.ClearOptions); // Show status - returned in response to a ShowSyncCardStatus
                networkEditor.OpenActivity(138, AttachSolution.ConnectDatabase); // Midi Timecode status - returned in response to QueryMidiTimecodeStatus
                networkEditor.OpenActivity(139, ProcessGeneralStatusData); // General status returned by a RequestGeneralStatus
                networkEditor.OpenActivity(141, AttachSolution.ViewServer); // Timecode position data returned by a SendMidiPosition or SendMidiTimeCode
                networkEditor.OpenActivity(144, CloseActivator.PublishConnection); // Floating point timecode status returned by RequestTimecodeFloatingPointStatus
                networkEditor.OpenActivity(145, ProcessRawData); // Callback data returned after an Echo command
                networkEditor.OpenActivity(147, CloseActivator.LoadPath); // State returned in response to a RequestCurrentTimecodePlayerState
                networkEditor.OpenActivity(240, ProcessCurrentCoreStatus); // Core status returned in response to RequestCoreStatus
                networkEditor.OpenActivity(255, ProcessGenericAck); // Generic Ack command - returned after a generic ack order
                // Message ids not registered above are reported as warnings, not silently dropped.
                networkEditor.WarnOnUnhandledMessage = true;

                CloseActivator.SendTimecodeSource(SyncCardConstants.DefaultTimecodeSource);
            }
        }

        /// <summary>
        /// Brings the card into main program mode at startup and returns true only if both core
        /// status and main status report mode 2. If the card is already in the main program, it is
        /// reset first. Next, the card is asked to enable the main program. As a last resort it is
        /// reset again and asked once more. Any failed reset, failed enable or wrong final status
        /// returns false.
        /// </summary>
        internal static bool ClearOptions(ActivityStackEditorSerializer networkEditor)
        {
            parentUri.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting core status");
            byte mainStatusResponse = RequestCoreStatusStatus(networkEditor);
            // A card found already in the main program is reset so startup always begins from the
            // boot loader.
            if (mainStatusResponse == MainProgramMode)
            {
                parentUri.TraceEvent(TraceEventType.Warning, 0, "StartSyncCard: Resetting card as in main program mode at startup.");
                if (!ResetCard(networkEditor))
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }
                // One-second wait after the reset command before the card is polled again.
                Thread.Sleep(1000); // Wait for the card to reset
            }

            mainStatusResponse = RequestCoreStatusStatus(networkEditor);
            if (mainStatusResponse != MainProgramMode)
            {
                parentUri.TraceEvent(TraceEventType.Verbose, 0, $"StartSyncCard: Card in mode {mainStatusResponse} not main program. Trying to enter main program mode.");
                // Any status other than boot loader (0) or main program (2), including NoStatus
                // when there is no reply, is logged as an error. The code still goes on to try
                // enabling the main program.
                if (mainStatusResponse != BootloaderMode)
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Sync card in mode {mainStatusResponse} when discovered.");
                }
                // A failed enable is not fatal here. mainStatusResponse keeps its old value, so
                // the next block falls through to the reset-and-retry path.
                if (!EnableMainProgram(networkEditor))
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to enable main program mode. Will try resetting card.");
                }
                else
                {
                    mainStatusResponse = RequestCoreStatusStatus(networkEditor);
                    parentUri.TraceEvent(TraceEventType.Verbose, 0, $"StartSyncCard: Status is {mainStatusResponse} after enabling main program mode.");
                }
            }

            if (mainStatusResponse != MainProgramMode)
            {
                parentUri.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Resetting card as not in main program mode (in mode {mainStatusResponse}).");
                if (!ResetCard(networkEditor))
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }
                Thread.Sleep(1000); // Wait for the card to reset
                parentUri.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Enabling main program mode");

                if (!EnableMainProgram(networkEditor))
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed trying to enable main program mode after reset.");
                    return false;
                }

                mainStatusResponse = RequestCoreStatusStatus(networkEditor);
                if (mainStatusResponse != MainProgramMode)
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Sync card not in Main Program mode after reset. Mode is {mainStatusResponse}");
                    return false;
                }
            }

            // Sync card is in main program mode
            parentUri.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting main status.");
            byte response = RequestMainStatusStatus(networkEditor);
            // The final check uses the main status request (message 128) rather than core status.
            // Its status byte must also be 2.
            if (response != MainProgramMode)
            {
                parentUri.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Sync card not in Main Program mode when requesting main status.");
                return false;
            }

            parentUri.TraceEvent(TraceEventType.Information, 0, "StartSyncCard: Started OK...");
            return true;
        }

        #region Firmware update

        /// <summary>
        /// Enter firmware update mode. This stops the regular firmware on the card and puts
        /// it into download mode so a new core program can be downloaded.
        /// </summary>
        /// <returns>Card online and responded OK.</returns>
        private bool EnterFirmwareUpdateMode()
        {
            lock (reasonInitialized)
            {
                if (!ExitDisk)
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Card not online.");
                    return false;
                }

                // Order matters here. Reset the card first, then set childOutput so other senders
                // in this class refuse to talk to the card while it is in download mode. Only
                // after that is the download-mode request sent.
                SortGroup();

                // While this is true, SendMessageToHardware and the ack variants return false or
                // null, and the EEPROM, error and config requests do nothing.
                // FinishProgramDownload clears it, as does a failed download-mode request below.
                childOutput = true;

                // Allow time for sync card to reset
                syncObjectMap.InsertFunction();
                // Gives the card time to come back from the reset before the download-mode request
                // is sent.
                Thread.Sleep(2000);

                SyncCardTxMessage messageToSend = SyncCardTxMessage.Allocate(114); // Go into firmware update mode
                messageToSend.End();
                SyncCardRxMessage response = syncObjectMap.RebuildEditor(messageToSend, 255);
                SyncCardTxMessage.Return(messageToSend);

                if (response != null)
                {
                    // Only a first payload byte of 1 counts as acceptance. On failure childOutput
                    // is cleared below and the core program is restarted.
                    bool accepted = response.PayloadBuffer != null && response.PayloadLength > 0 && response.PayloadBuffer[0] == 1;
                    SyncCardRxMessage.Return(response);
                    if (accepted)
                    {
                        return true;
                    }
                    parentUri.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Bad response to download mode request.");
                }
                else
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
                }

                syncObjectMap.FormatMenu();
                childOutput = false;
                ClosePackage(); // Leave download mode and start core program

                return false;
            }
        }

        private bool FinishProgramDownload()
        {
            lock (reasonInitialized)
            {
                if (!ExitDisk)
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "FinishProgramDownload: Card not online.");
                    return false;
                }

                bool response = false;

                SyncCardTxMessage messageToSend = SyncCardTxMessage.Allocate(116); // Finish firmware download
                messageToSend.End();
                // The finish command is answered with a core status message (240). Its payload is
                // a 2-byte big-endian revision, then a 2-byte big-endian build date, then a 1-byte
                // status.
                SyncCardRxMessage response1 = syncObjectMap.RebuildEditor(messageToSend, 240);
                SyncCardTxMessage.Return(messageToSend);

                if (response1 != null)
                {
                    int revision = response1.GetUShortBigEndian();
                    int buildDate = response1.GetUShortBigEndian();
                    byte status = response1.GetByte();

                    SyncCardRxMessage.Return(response1);

                    parentUri.TraceEvent(TraceEventType.Information, 0, $"FinishProgramDownload: Core status after download for {syncObjectMap.DeviceCommunication.Identifier}: Revision:{revision:x} Build date:{buildDate:x}" +
                        $" Status:{status:x}");
                    response = true;
                }

                // Clear the update flag and restart the core program even when the finish response
                // was missing, so a failed finish does not leave the connection blocked.
                syncObjectMap.FormatMenu();

                childOutput = false;
                ClosePackage(); // Leave download mode and start core program

                return response;
            }
        }

        /// <summary>
        /// Update the sync card firmware using the firmware in the given file. If progressCallback is not null
        /// it is called after each block is sent to indicate progress so far.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="progressCallback"></param>
        internal bool SearchBookmark(string filePath, EventHandler<GroupSerializerEditorSerializer> progressCallback)
        {
            lock (reasonInitialized)
            {
                if (!ExitDisk)
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Card not online.");
                    return false;
                }

                cancelAvailable.TraceEvent(TraceEventType.Information, 0, "SyncCard: FirmwareUpdate: Starting update firmware from file \"" + filePath + "\"");

                byte[] firmwareData;

                try
                {
                    // Read in the data 
                    firmwareData = File.ReadAllBytes(filePath);
                }
                catch (Exception except)
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Reading firmware file failed with {except}");
                    return false;
                }

                bool success = false;

                parentUri.TraceEvent(TraceEventType.Information, 0, $"FirmwareUpdate: Read in {firmwareData.Length} bytes");

                // Files longer than 128k are rejected before the card is touched, so an oversized
                // file never takes the card out of its main program. An empty file passes this
                // check, sends no blocks and goes straight to finishing the download.
                if (firmwareData.Length <= MaximumFirmwareLength)
                {
                    parentUri.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: The firmware looks OK");

                    // Put the card in download mode
                    if (EnterFirmwareUpdateMode())
                    {
                        parentUri.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Entered download mode OK... Sending data...");

                        // Send the data in blocks
                        int address = 0;
                        bool acksOk = true;
                        while (address < firmwareData.Length)
                        {
                            // Create the memory block
                            int sendSize = firmwareData.Length - address;
                            // Blocks are at most 16 bytes, so the last block carries the
                            // remainder. For example, a 40-byte file goes out as 16, 16 and 8
                            // bytes at addresses 0, 16 and 32. The cast to byte when adding the
                            // buffer is safe only because sendSize never exceeds 16.
                            if (sendSize > 16)
                            {
                                sendSize = 16; // Core firmware sends data in 16 byte blocks
                            }

                            SyncCardTxMessage messageToSend = SyncCardTxMessage.Allocate(115); // Firmware data block
                            messageToSend.AddBuffer(firmwareData, address, (byte)sendSize);
                            messageToSend.End();

                            parentUri.TraceEvent(TraceEventType.Verbose, 0, $"FirmwareUpdate: Send data position:{address} length:{sendSize}" +
                                $" data:{messageToSend}");

                            // Send the block to the card
                            int sendTimeMs = Environment.TickCount;
                            // Blocks until the card acks this block with message id 255 or the
                            // wait times out. A missing, empty or non-1 ack is traced, stops the
                            // loop and fails the update.
                            SyncCardRxMessage response = syncObjectMap.RebuildEditor(messageToSend, 255);
                            SyncCardTxMessage.Return(messageToSend);
                            if (response == null)
                            {
                                parentUri.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Failed to get data ack at position:{address}" +
                                    $" length:{sendSize}");
                                acksOk = false;
                            }
                            else if (response.PayloadLength == 0)
                            {
                                parentUri.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Got empty data ack at position:{address} " +
                                    $"length:{sendSize}");
                                acksOk = false;
                            }
                            else if (response.PayloadBuffer[0] != 0x01)
                            {
                                parentUri.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Unexpected data ack value:" +
                                $"{response.PayloadBuffer[0]:x} at position:{address} " +
                                $"length:{sendSize}");
                                acksOk = false;
                            }
                            else if (response.PayloadBuffer[0] == 0x01)
                            {
                                parentUri.TraceEvent(TraceEventType.Verbose, 0, $"FirmwareUpdate: Got ack for position:{address}" +
                                    $" length:{sendSize} after {Environment.TickCount - sendTimeMs}");
                            }

                            if (response != null)
                            {
                                SyncCardRxMessage.Return(response);
                            }

                            if (!acksOk)
                            {
                                break;
                            }

                            address += sendSize;

                            // Inform the caller of our progress
                            progressCallback?.Invoke(this,
                                new GroupSerializerEditorSerializer { ProgressPercent = (int)((address / (float)firmwareData.Length) * 100) });

                            // Short pause between blocks, so the card is sent blocks at a steady
                            // pace rather than back to back.
                            Thread.Sleep(10);
                        }

                        parentUri.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: All data sent.");
                        // Tell the card that all of the data's been sent.

                        success = FinishProgramDownload() && acksOk;

                        if (success)
                        {
                            cancelAvailable.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Programming finished OK.");
                        }
                        else
                        {
                            parentUri.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Programming failed to finish...");
                        }
                    }
                    else
                    {
                        parentUri.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Failed to put card into download mode.");
                    }
                }
                else
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Firmware longer than 128k so not programming...");
                }

                return success;
            }
        }
        #endregion

        #region Request status/version data

        private static bool RequestMainStatus(ActivityStackEditorSerializer networkEditor,
            out ushort revision, out ushort buildDate, out byte status)
        {
            // No request is sent while BuildConfig is set, and the out values default to 0, 0 and
            // NoStatus. The reply is 2-byte big-endian revision, 2-byte big-endian build date,
            // then 1 status byte.
            if (!networkEditor.BuildConfig)
            {
                SyncCardTxMessage messageToSend = SyncCardTxMessage.Allocate(32); // Request main status
                messageToSend.End();

                SyncCardRxMessage response = networkEditor.RebuildEditor(messageToSend, 128);
                SyncCardTxMessage.Return(messageToSend);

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
            status = NoStatus;

            return false;
        }

        private static byte RequestMainStatusStatus(ActivityStackEditorSerializer networkEditor)
        {
            if (RequestMainStatus(networkEditor, out _, out _, out byte response))
            {
                return response;
            }

            return NoStatus;
        }

        /// <summary>
        /// Request the core firmware revision number and build date.
        /// </summary>
        /// <returns>Firmware revision (0 if a problem).</returns>
        public ushort FreeOutline()
        {
            lock (reasonInitialized)
            {
                if (!ExitDisk)
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "RequestMainStatusVersion: Card not online.");
                    return 0;
                }

                if (RequestMainStatus(syncObjectMap, out ushort response, out _, out _))
                {
                    return response;
                }
            }

            return 0;
        }

        /// <summary>
        /// Request the core firmware status - revision number, build date and status
        /// </summary>
        public void UncheckReference()
        {
            lock (reasonInitialized)
            {
                if (!ExitDisk)
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "ShowMainStatus: Card not online.");
                    return;
                }

                if (RequestMainStatus(syncObjectMap, out ushort revision, out ushort buildDate, out byte status))
                {
                    Console.WriteLine($"GetMainStatus for {syncObjectMap.DeviceCommunication.Identifier}: Rev 0x{revision:x4} Build 0x{buildDate:x4} Status 0x{status:x2}");
                }
            }
        }
        #endregion

        #region Request core status

        private static bool RequestCoreStatus(ActivityStackEditorSerializer networkEditor,
            out ushort revision, out ushort buildDate, out byte status)
        {
            // Unlike RequestMainStatus, this does not check BuildConfig and sends even during a
            // firmware update. On failure the status is 0, but RequestCoreStatusStatus maps
            // failure to NoStatus so callers never see it as boot loader mode.
            revision = 0;
            buildDate = 0;
            status = 0;

            SyncCardTxMessage messageToSend = SyncCardTxMessage.Allocate(112); // Request core status
            messageToSend.End();

            SyncCardRxMessage response = networkEditor.RebuildEditor(messageToSend, 240);
            SyncCardTxMessage.Return(messageToSend);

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

        private static byte RequestCoreStatusStatus(ActivityStackEditorSerializer networkEditor)
        {
            if (RequestCoreStatus(networkEditor, out _, out _, out byte status))
            {
                parentUri.TraceEvent(TraceEventType.Verbose, 0, $"RequestCoreStatusStatus: Got status {status}");
                return status;
            }

            return NoStatus;
        }

        /// <summary>
        /// Request the core firmware revision code.
        /// </summary>
        /// <returns>Fircmware revision code (0 if a problem)</returns>
        private ushort RequestCoreStatusVersion()
        {
            lock (reasonInitialized)
            {
                if (!ExitDisk)
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "RequestCoreStatusVersion: Card not online.");
                    return 0;
                }

                if (RequestCoreStatus(syncObjectMap, out ushort response, out _, out _))
                {
                    parentUri.TraceEvent(TraceEventType.Verbose, 0, $"RequestCoreStatusVersion: Got version {response}");
                    return response;
                }

                return 0;
            }
        }

        /// <summary>
        /// Request the core firmware revision, build date and status
        /// </summary>
        public void FreeServer()
        {
            lock (reasonInitialized)
            {
                if (!ExitDisk)
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "ShowCoreStatus: Card not online.");
                    return;
                }

                if (RequestCoreStatus(syncObjectMap, out ushort revision, out ushort buildDate, out byte status))
                {
                    Console.WriteLine($"GetCoreStatus for {syncObjectMap.DeviceCommunication.Identifier}: Revision:{revision:x} Build date:{buildDate:x} Status:{status:x}");
                }
            }
        }
        #endregion

        #region Card control

        /// <summary>
        /// Reset the sync card and restart the card
        /// </summary>
        /// <param name="networkEditor"></param>
        /// <returns>True if command sent to card OK.</returns>
        private static bool ResetCard(ActivityStackEditorSerializer networkEditor)
        {
            if (networkEditor == null)
            {
                parentUri.TraceEvent(TraceEventType.Error, 0, "ResetCard: Connection null.");
                return false;
            }

            // A reset is refused while BuildConfig is set.
            if (networkEditor.BuildConfig)
            {
                parentUri.TraceEvent(TraceEventType.Error, 0, "ResetCard: Cannot reset because updating firmware.");
                return false;
            }

            SyncCardTxMessage messageToSend = SyncCardTxMessage.Allocate(117); // Reset sync card
            messageToSend.End();
            // This only sends the command and does not wait for an ack, so true means it was sent,
            // not that the card has reset.
            bool success = networkEditor.Send(messageToSend);
            SyncCardTxMessage.Return(messageToSend);
            return success;
        }

        /// <summary>
        /// Reset the sync card
        /// </summary>
        /// <returns>True if command sent to card OK.</returns>
        public bool SortGroup()
        {
            lock (reasonInitialized)
            {
                return ResetCard(syncObjectMap);
            }
        }

        /// <summary>
        /// Erase the parameter and diagnostics data eeprom (keeps firmware) and restarts card. 
        /// </summary>
        /// <returns></returns>
        public bool UpdateActivity()
        {
            lock (reasonInitialized)
            {
                if (!ExitDisk)
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "ResetEeprom: Card not online.");
                    return false;
                }

                if (!childOutput)
                {
                    SyncCardTxMessage messageToSend = SyncCardTxMessage.Allocate(8); // Reset EEPROM data
                    messageToSend.End();
                    bool success = syncObjectMap.Send(messageToSend);
                    SyncCardTxMessage.Return(messageToSend);
                    return success;
                }
            }

            return false;
        }
        #endregion

        #region Main program mode

        /// <summary>
        /// Put the sync card into main program mode
        /// </summary>
        /// <param name="networkEditor"></param>
        /// <returns>True if command sent to card OK.</returns>
        private static bool EnableMainProgram(ActivityStackEditorSerializer networkEditor)
        {
            if (networkEditor == null)
            {
                parentUri.TraceEvent(TraceEventType.Error, 0, "EnableMainProgram: Connection null.");
                return false;
            }

            if (!networkEditor.BuildConfig)
            {
                SyncCardTxMessage messageToSend = SyncCardTxMessage.Allocate(113); // Enable main program
                messageToSend.End();
                bool success = networkEditor.Send(messageToSend);
                SyncCardTxMessage.Return(messageToSend);
                // Every call blocks the caller for one second after sending, including calls made
                // under reasonInitialized through ClosePackage.
                Thread.Sleep(1000);
                return success;
            }

            return false;
        }

        /// <summary>
        /// Put the sync card into main program mode
        /// </summary>
        /// <returns>True if command sent to card OK.</returns>
        public bool ClosePackage()
        {
            lock (reasonInitialized)
            {
                return EnableMainProgram(syncObjectMap);
            }
        }
        #endregion

        #region IProvidesSyncSettings

        private bool GetConfigData(byte offset, out byte[] configData)
        {
            lock (reasonInitialized)
            {
                configData = null;

                if (!ExitDisk)
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "GetConfigData: Card not online.");
                    return false;
                }

                // Config data can only be read outside firmware update mode. The one-byte offset
                // chooses which block is returned, and the reply uses message id 129.
                if (!childOutput)
                {
                    SyncCardTxMessage messageToSend = SyncCardTxMessage.Allocate(33); // Request config data
                    messageToSend.AddByte(offset);
                    messageToSend.End();
                    SyncCardRxMessage response = syncObjectMap.RebuildEditor(messageToSend, 129);
                    SyncCardTxMessage.Return(messageToSend);

                    if (response != null)
                    {
                        Console.WriteLine("Got config data {0}", response);
                        // The payload is copied into a new array, because the received message
                        // goes back to its pool right after.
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
        /// Tell the sync card to clear the error flag.
        /// </summary>
        public bool RemovePartition()
        {
            lock (reasonInitialized)
            {
                if (!ExitDisk)
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "ResetErrorFlag: Card not online.");
                    return false;
                }

                if (!childOutput)
                {
                    SyncCardTxMessage messageToSend = SyncCardTxMessage.Allocate(7); // Reset error status
                    messageToSend.End();
                    bool success = syncObjectMap.Send(messageToSend);
                    SyncCardTxMessage.Return(messageToSend);
                    return success;
                }

                return false;
            }
        }

        /// <summary>
        /// Tell the sync card to resend any error it has stored.
        /// </summary>
        public void OpenActivity()
        {
            lock (reasonInitialized)
            {
                if (!ExitDisk)
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: Card not online.");
                    return;
                }

                if (!childOutput)
                {
                    SyncCardTxMessage messageToSend = SyncCardTxMessage.Allocate(39); // Request last error message
                    messageToSend.End();
                    Console.WriteLine("Send request last error message {0}", messageToSend);

                    SyncCardRxMessage response = syncObjectMap.RebuildEditor(messageToSend, 135);
                    SyncCardTxMessage.Return(messageToSend);

                    if (response != null)
                    {
                        Console.WriteLine("Got last error message {0}", response);
                        // The first payload byte is the error number and the remaining bytes are
                        // the text. With a 1-byte payload the text is empty.
                        if (response.PayloadLength > 0)
                        {
                            byte[] msgData = new byte[response.PayloadLength - 1];
                            Array.Copy(response.PayloadBuffer, 1, msgData, 0, response.PayloadLength - 1);
                            Console.WriteLine("  Error {0} \"{1}\"", response.PayloadBuffer[0],
                            System.Text.Encoding.Default.GetString(msgData));
                        }
                        SyncCardRxMessage.Return(response);
                    }
                    else
                    {
                        parentUri.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: failed to get last error message.");
                    }
                }
            }
        }

        public void ReplacePath()
        {
            lock (reasonInitialized)
            {
                if (!ExitDisk)
                {
                    parentUri.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: Card not online.");
                    return;
                }

                if (!childOutput)
                {
                    SyncCardTxMessage messageToSend = SyncCardTxMessage.Allocate(43); // Request general status data
                    messageToSend.End();

                    SyncCardRxMessage response = syncObjectMap.RebuildEditor(messageToSend, 139);
                    SyncCardTxMessage.Return(messageToSend);

                    if (response != null)
                    {
                        // Reads only the first payload byte. Bit 0 means video syncs are present
                        // and bit 2 means MIDI information is being received.
                        Console.WriteLine("Got general status byte {0}", Convert.ToString(response.PayloadBuffer[0], 2).PadLeft(8, '0'));
                        Console.WriteLine("Video Syncs: {0}", (response.PayloadBuffer[0] & 1) >= 1);
                        Console.WriteLine("Receiving MIDI Information: {0}", (response.PayloadBuffer[0] & 4) >= 1);
                        SyncCardRxMessage.Return(response);
                    }
                    else
                    {
                        parentUri.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: failed to get status data.");
                    }
                }
            }
        }

        /// <summary>
        /// Get the current sync card settings and display them on the console
        /// </summary>
        public void InsertFunction()
        {
            // Index 0 of each reply echoes the requested offset. Indexes 1 to 3 are read without a
            // length check, so the reply must carry at least 4 bytes.
            if (!GetConfigData(0, out byte[] configData))
            {
                Console.WriteLine("Unable to get config data for {0}", parentLog);
                return;
            }

            Console.WriteLine("Config Data:");
            Console.WriteLine($"Data offset 0x{configData[0]:x02} ({configData[0]})");
            Console.WriteLine("Generator Standard: {0} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)", configData[1]);
            Console.WriteLine("Current Master Machine: {0} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)", configData[2]);
            Console.WriteLine("Timecode Generator Ref: {0} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)", configData[3]);
            Console.WriteLine();

            // Offset 48 selects the MIDI configuration block.
            if (!GetConfigData(48, out configData))
            {
                Console.WriteLine("Unable to get MIDI config data");
                return;
            }

            Console.WriteLine("MIDI config data:");
            Console.WriteLine($"Data offset 0x{configData[0]:x02} ({configData[0]})");
            Console.WriteLine("Controller/Device: {0} (0 = Device, 1 = Controller)", configData[1]);
            Console.WriteLine("MTC Enable: {0} (0 = Off, 1 = MTC On)", configData[2]);
            Console.WriteLine("Full Position: {0} (0 = MTC Full, 1 = MTC Locate)", configData[3]);
        }
        #endregion

        #region Events
        public event EventHandler<CurrentMainStatusEventArgs> valuesPosition;

        /// <summary>
        /// Got main status data back from the sync card
        /// </summary>
        /// <param name="syncCardMessage">Structure returned from SyncCardRxMessage</param>
        private void ProcessCurrentMainStatus(SyncCardRxMessage syncCardMessage)
        {
            // Only the 5-byte main status payload is accepted. Messages of any other length are
            // dropped after returning the message to its pool.
            if (syncCardMessage.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(syncCardMessage);
                return;
            }

            CurrentMainStatusEventArgs args = new CurrentMainStatusEventArgs(syncCardMessage.PayloadBuffer);
            // The event args are built before the message is returned to its pool, and handlers
            // are invoked only after that.
            SyncCardRxMessage.Return(syncCardMessage);
            valuesPosition?.Invoke(this, args);
        }

        public event EventHandler<ConfigDataEventArgs> uriCache;

        /// <summary>
        /// Sync card config data has been received
        /// </summary>
        /// <param name="syncCardMessage">Structure to hold response from card</param>
        private void ProcessConfigData(SyncCardRxMessage syncCardMessage)
        {
            // Config data replies must be exactly 9 bytes long.
            if (syncCardMessage.PayloadLength != 9)
            {
                SyncCardRxMessage.Return(syncCardMessage);
                return;
            }

            ConfigDataEventArgs args = new ConfigDataEventArgs(syncCardMessage.PayloadBuffer);
            SyncCardRxMessage.Return(syncCardMessage);
            uriCache?.Invoke(this, args);
        }

        public event EventHandler<LastErrorMessageEventArgs> queryHeader;

        /// <summary>
        /// Handle a message holding the last error message.
        /// </summary>
        /// <param name="syncCardMessage">Command message from the sync card.</param>
        private void ProcessLastErrorMessage(SyncCardRxMessage syncCardMessage)
        {
            // Any non-empty payload is accepted, and every received error is also traced at error
            // level.
            if (syncCardMessage.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(syncCardMessage);
                return;
            }

            LastErrorMessageEventArgs args = new LastErrorMessageEventArgs(syncCardMessage.PayloadBuffer);
            SyncCardRxMessage.Return(syncCardMessage);
            parentUri.TraceEvent(TraceEventType.Error, 0, $"ProcessLastErrorMessage got {args}");
            queryHeader?.Invoke(this, args);
        }

        public event EventHandler<GeneralStatusDataEventArgs> userDataSet;

        /// <summary>
        /// Got general status data back from the sync card
        /// </summary>
        /// <param name="syncCardMessage">Structure returned from SyncCardRxMessage</param>
        private void ProcessGeneralStatusData(SyncCardRxMessage syncCardMessage)
        {
            if (syncCardMessage.PayloadLength != 1)
            {
                SyncCardRxMessage.Return(syncCardMessage);
                return;
            }

            GeneralStatusDataEventArgs args = new GeneralStatusDataEventArgs(syncCardMessage.PayloadBuffer);
            SyncCardRxMessage.Return(syncCardMessage);
            userDataSet?.Invoke(this, args);
        }

        public event EventHandler<RawDataEventArgs> outputList;

        /// <summary>
        /// Handle raw data returned by the card.
        /// </summary>
        /// <param name="syncCardMessage">Message from the sync card.</param>
        private void ProcessRawData(SyncCardRxMessage syncCardMessage)
        {
            if (syncCardMessage.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(syncCardMessage);
                return;
            }

            RawDataEventArgs args = new RawDataEventArgs(syncCardMessage.PayloadBuffer, syncCardMessage.PayloadLength);
            SyncCardRxMessage.Return(syncCardMessage);
            outputList?.Invoke(this, args);
        }

        public event EventHandler<CurrentCoreStatusEventArgs> wrapperPosition;

        /// <summary>
        /// Received the core firmware status
        /// </summary>
        /// <param name="syncCardMessage">Message sent by sync card</param>
        private void ProcessCurrentCoreStatus(SyncCardRxMessage syncCardMessage)
        {
            if (syncCardMessage.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(syncCardMessage);
                return;
            }

            CurrentCoreStatusEventArgs args = new CurrentCoreStatusEventArgs(syncCardMessage.PayloadBuffer);
            SyncCardRxMessage.Return(syncCardMessage);
            wrapperPosition?.Invoke(this, args);
        }
        public event EventHandler<SystemCommandEventArgs> logMap;

        /// <summary>
        /// Handle receiving a generic ack acknowledgment from the sync card (not firmware update mode)
        /// </summary>
        /// <param name="syncCardMessage">Message sent by sync card</param>
        private void ProcessGenericAck(SyncCardRxMessage syncCardMessage)
        {
            // A generic ack is handled only when it carries exactly one payload byte.
            if (syncCardMessage.PayloadLength != 1)
            {
                SyncCardRxMessage.Return(syncCardMessage);
                return;
            }

            SystemCommandEventArgs args = new SystemCommandEventArgs(syncCardMessage.PayloadBuffer);
            SyncCardRxMessage.Return(syncCardMessage);
            logMap?.Invoke(this, args);
        }
        #endregion

        #region Sent Events

        /// <summary>
        /// Event data passed to the firmware update progress callback. ProgressPercent runs from 0
        /// to 100.
        /// </summary>
        public class GroupSerializerEditorSerializer : EventArgs
        {
            /// <summary>
            /// Progress information for long term messages.
            /// </summary>
            private int progressPercent;


            /// <summary>
            /// Progress information for long term messages.
            /// </summary>
            public int ProgressPercent { get => progressPercent; set => progressPercent = value; }
        }

        #endregion
    }
}
