/*
 * Manages one sync card connection. BatchBuild stores the connection in firstCancel and registers
 * a handler for each incoming message id on it. The class then sends requests, waits for typed
 * replies through UncheckAction, and passes incoming messages to its own handlers or to the GPIO,
 * MIDI and timecode port objects its constructor creates. Most instance methods that talk to the
 * card lock lastCaption first. While a firmware download runs, the previousPropStore flag makes
 * the port-facing send methods refuse traffic. Static helpers such as EditClient, ResetCard and
 * EnableMainProgram act only on a connection passed to them, and firmware update runs as three
 * steps: enter download mode, send 16-byte chunks that are each acknowledged, then finish and
 * re-enable the main program.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRORA.SerialFramework;
using PRIRORA.RalneRen;
using PRIRORA.SyncCard;
using PRIRORA.SyncCard.Gpi;
using PRIRORA.SyncCard.Midi;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;
using Severity = PRIRORA.Severity;
using SyncCardManager = PRIRORA.SyncCard.SyncCardManager;

namespace SyncCard
{
    using PRIRORA.SyncCard.Gpi;
	using PRIRORA.SyncCard.Midi;

    /// <summary>
    /// Each instance owns one GpioPort, one MidiPort and one TimecodePort, each built with a
    /// reference to this object. This object implements IProvidesPortComms, so the ports get send
    /// methods that share the lastCaption lock and the download-mode check with the rest of the
    /// class.
    /// </summary>
    internal class TeltanexSettingsGroupAttribute : StreamFactoryGroupAttribute, IProvidesPortComms
    {
        /// <summary>
        /// General trace source for this class; startup steps, errors and the verbose per-chunk
        /// firmware logging all go here.
        /// </summary>
        protected static readonly PRIRORA.Severity.SeverityTraceSource handlerCount =
            new PRIRORA.Severity.SeverityTraceSource("SyncCard");

        /// <summary>
        /// Second trace source, created at SourceLevels.Information, used for milestone messages
        /// such as connecting and the start and successful end of a firmware update.
        /// </summary>
        protected static readonly PRIRORA.Severity.SeverityTraceSource generatorList =
            new PRIRORA.Severity.SeverityTraceSource("SyncCard(info)", System.Diagnostics.SourceLevels.Information);

        private GpioPort gpioPort;
		private MidiPort midiPort;
        private TimecodePort timecodePort;
        

        /// <summary>
        /// The getter asserts the port is set. The constructor always sets it, so the assertion
        /// only fires if a null is assigned later through the setter.
        /// </summary>
        internal GpioPort SelectToolbox
        {
            get
            {
                PriroraAssert.Assert(gpioPort != null);
                return gpioPort;
            }
            set { gpioPort = value; }
        }

        /// <summary>
        /// Same assert-on-read pattern as SelectToolbox; the MIDI port receives message ids 138 and
        /// 141 once BatchBuild has run.
        /// </summary>
        public MidiPort BatchBuildNode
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
        /// Same assert-on-read pattern; the timecode port receives most incoming message ids
        /// registered in BatchBuild and is also written to during BatchBuild.
        /// </summary>
        public TimecodePort RebuildDisk 
        {
            get { 
            
                PriroraAssert.Assert(timecodePort != null); 
			    return timecodePort; 
            }
            set { timecodePort = value; }
        }

        /// <summary>
        /// The ports are created here, before any connection exists. BatchBuild relies on them to
        /// request GPI data, write the MIDI timecode setting and receive messages, so they must
        /// exist before BatchBuild is called.
        /// </summary>
        public TeltanexSettingsGroupAttribute(string name)
            : base(name)
        {
            SelectToolbox = new GpioPort(this);

            BatchBuildNode = new MidiPort(this);

          
            RebuildDisk = new TimecodePort(this);
        }

        /// <summary>
        /// Prints the base description, then each port under a header, with two extra spaces of
        /// indent; for example, indent "  " puts the headers at two spaces and the port lines at
        /// four.
        /// </summary>
        public override void ChangeDevice(string indent)
        {
            base.ChangeDevice(indent);

            Console.WriteLine("{0}Timecode port:", indent);
            RebuildDisk.Show(indent + "  ");

            Console.WriteLine("{0}Midi port:", indent);
            BatchBuildNode.Show(indent + "  ");

            Console.WriteLine("{0}GPIO port:", indent);
            SelectToolbox.Show(indent + "  ");
            
        }

        /// <summary>
        /// Delegates straight to the connection without taking lastCaption or checking ViewProject,
        /// so firstCancel must already have been assigned by BatchBuild.
        /// </summary>
        public void ConnectForm()
        {
            firstCancel.CloseReference();
        }

        /// <summary>
        /// Port-facing send that does not wait for a reply. A null message throws before the lock
        /// is taken. While previousPropStore is set, the method returns false and sends nothing.
        /// Otherwise it returns false when ViewProject is false, and firstCancel.Send's result when
        /// ViewProject is true; the &amp;&amp; keeps Send from being called at all when ViewProject
        /// is false.
        /// </summary>
        public bool SendMessageToHardware(PRIRORA.SyncCard.SyncCardTxMessage messageToSend)
        {
            if (messageToSend == null)
            {
                throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
            }

            // Because CleanPath holds lastCaption for the whole update, a port send from another
            // thread blocks until the update has finished and the flag has been cleared.
            lock (lastCaption)
            {
                if (previousPropStore)
                {
                    return false;
                }

                return (ViewProject && firstCancel.Send(messageToSend));
            }
        }

        /// <summary>
        /// Same null check and gating as SendMessageToHardware, but sends through
        /// firstCancel.PrintDomain. As an explicit interface implementation, it can only be reached
        /// through an IProvidesPortComms reference.
        /// </summary>
        bool IProvidesPortComms.SendMessageWithAckToHardware(PRIRORA.SyncCard.SyncCardTxMessage messageToSend)
        {
            if (messageToSend == null)
            {
                throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
            }

            lock (lastCaption)
            {
                if (previousPropStore)
                {
                    return false;
                }

                return (ViewProject && firstCancel.PrintDomain(messageToSend));
            }
        }

        /// <summary>
        /// Returns the reply that UncheckAction gets for the expected response id. It returns null
        /// when download mode is active, when ViewProject is false, or when UncheckAction returns
        /// null. Elsewhere in this file, each message received from UncheckAction is handed back
        /// with SyncCardRxMessage.Return once it has been read.
        /// </summary>
        PRIRORA.SyncCard.SyncCardRxMessage IProvidesPortComms.SendMessageToHardwareAndAwaitResponse(PRIRORA.SyncCard.SyncCardTxMessage messageToSend, byte expectedResponse)
        {
            if (messageToSend == null)
            {
                throw new ArgumentNullException("messageToSend", "Message to send cannot be null");
            }

            lock (lastCaption)
            {
                if (previousPropStore)
                {
                    return null;
                }

                return ViewProject ? firstCancel.UncheckAction(messageToSend, expectedResponse) : null;
            }
        }

        /// <summary>
        /// Set up Sync card to enable comms with sync card and get sync card messages
        /// </summary>
        internal void BatchBuild(MenuItemTableGroupAttribute connection, string portName)
        {
            // The whole setup runs under lastCaption, so no other locked method of this class can
            // run between assigning the connection and finishing handler registration.
            lock (lastCaption)
            {
                // firstCancel must be assigned first, because CloneAssembly and
                // RequestCoreStatusVersion below send through it.
                firstCancel = connection;
                keywords = portName;

                generatorList.TraceEvent(System.Diagnostics.TraceEventType.Information, (int) 0, String.Format("Connecting to sync card {0}", CloneGroup));

                SelectToolbox.RequestGpiData(false);

                // Set required properties in the SyncCardManager for firmware updating
                Singleton<SyncCardManager>.Instance.SyncCardFirmwareUpdater.RemoveDrive = CloneAssembly();
                // Both version values come from request-reply exchanges made here at connect time.
                // Each falls back to 0 when ViewProject is false or no reply arrives, so the
                // updaters can be given 0.
                Singleton<SyncCardManager>.Instance.SyncCardCoreFirmwareUpdater.AttachConnection =
                    RequestCoreStatusVersion();

                // Disable the midi timecode generator on boot up.
                RebuildDisk.WriteMidiTimecodeEnableToEeprom(MidiTimeCodeEnableDisable.Disable);

                // Registers one handler per incoming message id. Ids 128, 129, 135, 139 and 240
                // are also the reply ids that RequestMainStatus, GetConfigData, LoadDomain,
                // CloseReference and RequestCoreStatus wait for. The Process handlers on this
                // object drop any message whose payload length is not what they expect.
                connection.LoadDomain(128,
                    ProcessCurrentMainStatus);
                connection.LoadDomain(129,
                    ProcessConfigData);
                // Id 130 goes to the GPIO port; ids 131 to 134, 136, 137, 144 and 147 go to the
                // timecode port; ids 138 and 141 go to the MIDI port.
                connection.LoadDomain(
                    130,
                    SelectToolbox.ProcessGpioData);
                connection.LoadDomain(131,
                    RebuildDisk.SortProject);
                connection.LoadDomain(132, RebuildDisk.SelectToolbox);
                connection.LoadDomain(133, RebuildDisk.BatchBuildNode);
                connection.LoadDomain(134,
                    RebuildDisk.RebuildDisk);
                connection.LoadDomain(135, ProcessLastErrorMessage);
                connection.LoadDomain(136, RebuildDisk.ConnectForm);
                connection.LoadDomain(137,
                    RebuildDisk.BatchBuild);
				connection.LoadDomain(138,
				    BatchBuildNode.ShowActivator);
                connection.LoadDomain(139, ProcessGeneralStatusData);
                connection.LoadDomain(141,
                    BatchBuildNode.AllocateXmlFile);
                connection.LoadDomain(144, RebuildDisk.UpdateEditor);
                connection.LoadDomain(145, ProcessRawData);
                
                connection.LoadDomain(147, RebuildDisk.EditClient);
                
                // 0xf0 is 240, the reply id that RequestCoreStatus and FinishProgramDownload wait
                // for. 0xff is 255, the reply id awaited by the download-mode request and by each
                // firmware chunk.
                connection.LoadDomain(0xf0, ProcessCurrentCoreStatus);
                connection.LoadDomain(0xff, ProcessSystemCommand);

                connection.WarnOnUnhandledMessage = true;

                // Just send something so that lower levels know all is OK.
                RebuildDisk.SendTimecodeSource(SyncCardConstants.DefaultTimecodeSource);
            }
        }

        /// <summary>
        /// Brings a card into main program mode using only the connection passed in, so it touches
        /// no instance state and does not need BatchBuild to have run. Status values come from the
        /// core status reply, with 255 meaning no reply; the log text treats 2 as main program
        /// mode. For example, a card first reporting 0 skips the first reset and is sent the enable
        /// command; if it then reports 2, the recovery block is skipped and startup passes when
        /// main status is also 2.
        /// </summary>
        internal static bool EditClient(MenuItemTableGroupAttribute connection)
        {
            TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, (int)0, "StartSyncCard: Getting core status");
            byte cardStatus = RequestCoreStatusStatus(connection);

            // A card that already reports 2 on first contact is reset, then given one second
            // before its status is read again.
            if (cardStatus == 2)
            {
                TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Warning, (int)0, "StartSyncCard: Resetting card as in main program mode at startup.");
                if (!ResetCard(connection))
                {
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
            }

            // Read again after the optional reset, because the reset may have changed the status.
            cardStatus = RequestCoreStatusStatus(connection);
            if (cardStatus != 2)
            {
                TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, (int)0, String.Format("StartSyncCard: Card in mode {0} not main program. Trying to enter main program mode.", cardStatus));
                // Any value other than 0 or 2, including 255 for no reply, is logged as an error
                // but still goes through the enable attempt.
                if (cardStatus != 0)
                {
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, String.Format("StartSyncCard: Sync card in mode {0} when discovered.", cardStatus));
                }

                // A failed enable is only logged. cardStatus keeps its old value, which is not 2,
                // so the recovery block below runs.
                if (!EnableMainProgram(connection))
                {
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "StartSyncCard: Failed to enable main program mode. Will try resetting card.");
                }
                else
                {
                    cardStatus = RequestCoreStatusStatus(connection);
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, (int)0, String.Format("StartSyncCard: Status is {0} after enabling main program mode.", cardStatus));
                }
            }

            // Recovery sequence: reset, wait one second, enable, then require status 2. Any
            // failure in this sequence ends startup with false.
            if (cardStatus != 2)
            {
                TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, String.Format("StartSyncCard: Resetting card as not in main program mode (in mode {0}).", cardStatus));
                if (!ResetCard(connection))
                {
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                System.Threading.Thread.Sleep(1000);

                TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, (int)0, "StartSyncCard: Enabling main program mode");

                if (!EnableMainProgram(connection))
                {
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "StartSyncCard: Failed trying to enable main program mode after reset.");
                    return false;
                }

                cardStatus = RequestCoreStatusStatus(connection);
                if (cardStatus != 2)
                {
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, String.Format("StartSyncCard: Sync card not in Main Program mode after reset. Mode is {0}", cardStatus));
                    return false;
                }
            }

            TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, (int)0, "StartSyncCard: Getting main status.");
            // Main status comes from a separate request with reply id 128. RequestMainStatusStatus
            // returns 255 when the connection reports ClearBitmap or no reply arrives, and 255
            // also fails this check.
            if (RequestMainStatusStatus(connection) != 2)
            {
                TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "StartSyncCard: Sync card not in Main Program mode when requesting main status.");
                return false;
            }

            TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Information, (int)0, "StartSyncCard: Started OK...");
            return true;
        }

        /// <summary>
        /// Takes lastCaption itself. C# Monitor locks are reentrant, so CleanPath can call it while
        /// already holding the lock. The order of steps matters: reset the card, set
        /// previousPropStore so port traffic stops, call firstCancel.CloseAssembly, wait two
        /// seconds, then send request 114 and wait for reply 255. Entry succeeds only when the
        /// reply payload is non-empty and its first byte is 1.
        /// </summary>
        private bool EnterFirmwareUpdateMode()
        {
            lock (lastCaption)
            {
                if (!ViewProject)
                {
                    handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "EnterFirmwareUpdateMode: Card not online.");
                    return false;
                }

                // The reset's return value is not used, so entry continues even if the reset was
                // not sent, for example when the connection reports ClearBitmap.
                this.PublishDialog();
                // Once this is set, SendMessageToHardware and the other port calls return false or
                // null. Only FinishProgramDownload or a failed entry into download mode clears it.
                previousPropStore = true;
                firstCancel.CloseAssembly();
                System.Threading.Thread.Sleep(2000);

                SyncCardTxMessage txMessage = SyncCardTxMessage.Allocate(
                    114);
                txMessage.End();
                SyncCardRxMessage rxMessage = firstCancel.UncheckAction(txMessage,
                    255);
                // The outgoing message goes back to the pool right after the exchange, whatever
                // reply came back.
                SyncCardTxMessage.Return(txMessage);

                if (rxMessage != null)
                {
                    // The verdict is read into a local before Return, because the payload buffer
                    // goes back to the pool after that call.
                    bool accepted = rxMessage.PayloadBuffer != null && rxMessage.PayloadLength > 0 &&
                        rxMessage.PayloadBuffer[0] == 1;
                    SyncCardRxMessage.Return(rxMessage);

                    if (accepted)
                    {
                        return true;
                    }

                    handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "EnterFirmwareUpdateMode: Bad response to download mode request.");
                }
                else
                {
                    handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
                }

                // Failure path undoes the entry: it calls firstCancel.ChangeSolution, clears the
                // flag so port sends work again, and calls ListDisk to send the
                // enable-main-program command.
                firstCancel.ChangeSolution();
                previousPropStore = false;
                ListDisk();

                return false;
            }
        }

        /// <summary>
        /// Sends id 116 and waits for reply id 240, which has the same layout RequestCoreStatus
        /// reads. Any reply counts as success, whatever status byte it carries; no reply gives
        /// false. In both cases, once past the ViewProject check, it calls ChangeSolution, clears
        /// previousPropStore and calls ListDisk, so port traffic resumes after a download even if
        /// the download failed.
        /// </summary>
        private bool FinishProgramDownload()
        {
            lock (lastCaption)
            {
                if (!ViewProject)
                {
                    handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "FinishProgramDownload: Card not online.");
                    return false;
                }

                bool programmingOkay = false;

                // set up TX data
                SyncCardTxMessage txMessage = SyncCardTxMessage.Allocate(116);
                txMessage.End();
                SyncCardRxMessage rxMessage = firstCancel.UncheckAction(txMessage, 240);
                SyncCardTxMessage.Return(txMessage);

                if (rxMessage != null)
                {
                    // The two GetUShortBigEndian calls read successive fields and the status byte
                    // follows them, so the read order must match the reply layout.
                    int coreRevision = rxMessage.GetUShortBigEndian();
                    int coreBuildDateUint = rxMessage.GetUShortBigEndian();
                    byte coreStatus = rxMessage.GetByte();

                    SyncCardRxMessage.Return(rxMessage);

                    handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Information, (int)0, "FinishProgramDownload: Core status after download for " + String.Format("{0}: Revision:{1:x} Build date:{2:x}", firstCancel.Serial, coreRevision, coreBuildDateUint) + String.Format(" Status:{0:x}",
                        coreStatus));
                    programmingOkay = true;
                }

                firstCancel.ChangeSolution();
                previousPropStore = false;
                ListDisk();

                return programmingOkay;
            }
        }

        /// <summary>
        /// Firmware update
        /// </summary>
        /// <param name="mcuFirmwareFile"></param>
        /// <param name="progressUpdateEventHandler"></param>
        /// <returns>True on successful programming</returns>
        internal bool CleanPath(string mcuFirmwareFile, EventHandler<TreeNodeTreeGroupAttribute> progressUpdateEventHandler)
        {
            // Holds lastCaption across the whole update, so no other locked method of this class
            // runs between entering download mode and finishing it. A file read error, an image
            // over the size limit, or a failed entry into download mode returns false without
            // sending any data.
            lock (lastCaption)
            {
                if (!ViewProject)
                {
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "FirmwareUpdate: Card not online.");
                    return false;
                }

                TeltanexSettingsGroupAttribute.generatorList.TraceEvent(System.Diagnostics.TraceEventType.Information, (int)0, String.Format(
                        "SyncCard: FirmwareUpdate: Starting update firmware from file \"{0}\"",
                        mcuFirmwareFile));

                // Read in firmware file
                byte[] firmwareBytes;
                // Any exception from File.ReadAllBytes, such as a missing file or denied access,
                // is logged and turned into a false result.
                try
                {
                    firmwareBytes = File.ReadAllBytes(mcuFirmwareFile);
                }
                catch (Exception ex)
                {
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, String.Format("FirmwareUpdate: Reading firmware file failed with {0}", ex));
                    return false;
                }

                bool downloadFinishedSuccesfully = false;

                TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Information, (int)0, String.Format("FirmwareUpdate: Read in {0} bytes", firmwareBytes.Length));

                // Firmware image must not be longer than 128k
                if (firmwareBytes.Length <= 131072)
                {
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Information, (int)0, "FirmwareUpdate: The firmware looks OK");

                    // Enter debug mode ready to receive the data
                    if (EnterFirmwareUpdateMode())
                    {
                        TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Information, (int)0, "FirmwareUpdate: Entered download mode OK... Sending data...");

                        // dataAcked starts true, so an empty file sends no chunks and the result
                        // depends on FinishProgramDownload alone.
                        int txPosition = 0;
                        bool dataAcked = true;
                        while (txPosition < firmwareBytes.Length)
                        {
                            int remainingLength = firmwareBytes.Length - txPosition;
                            // Chunks are at most 16 bytes, so the (byte) cast below never
                            // truncates. For example, a 40-byte image is sent as 16, 16 and 8
                            // bytes at positions 0, 16 and 32.
                            int txLength = remainingLength > 16 ? 16 : remainingLength;

                            SyncCardTxMessage txMessage = SyncCardTxMessage.Allocate(115);
                            txMessage.AddBuffer(firmwareBytes, txPosition, (byte)txLength);
                            txMessage.End();

                            TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, (int)0, String.Format("FirmwareUpdate: Send data position:{0} length:{1}", txPosition,
                                txLength) + String.Format(" data:{0}", txMessage));

                            int sendDataTimestamp = System.Environment.TickCount;
                            // Each chunk (id 115) waits for reply id 255. A chunk passes only when
                            // a reply arrives with a non-empty payload whose first byte is 1; each
                            // of the three failure cases below sets dataAcked to false.
                            SyncCardRxMessage rxMessage = firstCancel.UncheckAction(txMessage,
                                255);
                            SyncCardTxMessage.Return(txMessage);

                            if (rxMessage == null)
                            {
                                TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, String.Format("FirmwareUpdate: Failed to get data ack at position:{0}", txPosition) + String.Format(" length:{0}", txLength));
                                dataAcked = false;
                            }
                            else if (rxMessage.PayloadLength == 0)
                            {
                                TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, String.Format("FirmwareUpdate: Got empty data ack at position:{0} ", txPosition) + String.Format("length:{0}", txLength));
                                dataAcked = false;
                            }
                            else if (rxMessage.PayloadBuffer[0] != 1)
                            {
                                TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "FirmwareUpdate: Unexpected data ack value:" + String.Format("{0:x} at position:{1} ", rxMessage.PayloadBuffer[0], txPosition) + String.Format("length:{0}", txLength));
                                dataAcked = false;
                            }
                            else if (rxMessage.PayloadBuffer[0] == 1)
                            {
                                // The logged ack time is the Environment.TickCount difference, in
                                // milliseconds, measured from just before the send.
                                TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, (int)0, String.Format("FirmwareUpdate: Got ack for position:{0}", txPosition) + String.Format
                                        (" length:{0} after {1}", txLength,
                                            System.Environment.TickCount -sendDataTimestamp));
                            }

                            // The reply goes back to the pool after the checks, in every branch
                            // that received one.
                            if (rxMessage != null)
                            {
                                SyncCardRxMessage.Return(rxMessage);
                            }

                            // The first failed chunk stops the loop without advancing the
                            // position; the finish step below still runs.
                            if (!dataAcked)
                            {
                                break;
                            }

                            txPosition += txLength;

                            // Progress is reported after each acknowledged chunk. For the 40-byte
                            // example, (int)(16f/40*100) gives 40, then 80, then 100. The handler
                            // runs on this thread while lastCaption is held.
                            if (progressUpdateEventHandler != null)
                            {
                                progressUpdateEventHandler(this, new TreeNodeTreeGroupAttribute
                                {
                                    ProgressPercent = (int) (((float) txPosition/firmwareBytes.Length)*100)
                                });
                            }

                            // A 10 ms pause separates chunks. A full 131072-byte image is 8192
                            // chunks, so the pauses alone add about 82 seconds.
                            System.Threading.Thread.Sleep(10);
                        }

                        TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Information, (int)0, "FirmwareUpdate: All data sent.");
                        // FinishProgramDownload is evaluated first, so it always runs, clearing
                        // previousPropStore and re-enabling the main program even after a failed
                        // chunk; the && then combines in the chunk result.
                        downloadFinishedSuccesfully = FinishProgramDownload() && dataAcked;

                        if (downloadFinishedSuccesfully)
                        {
                            TeltanexSettingsGroupAttribute.generatorList.TraceEvent(System.Diagnostics.TraceEventType.Information, (int)0, "FirmwareUpdate: Programming finished OK.");
                        }
                        else
                        {
                            TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "FirmwareUpdate: Programming failed to finish...");
                        }
                    }
                    else
                    {
                        TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "FirmwareUpdate: Failed to put card into download mode.");
                    }
                }
                else
                {
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "FirmwareUpdate: Firmware longer than 128k so not programming...");
                }
                return downloadFinishedSuccesfully;
            }
        }

        /// <summary>
        /// Sends id 32 and waits for reply id 128. It reads revision and build value as big-endian
        /// 16-bit values, then a status byte: five bytes in all, matching the five-byte check in
        /// ProcessCurrentMainStatus. No request is sent when the connection reports ClearBitmap.
        /// When the request is skipped or no reply arrives, the outputs are 0, 0 and 0xff and the
        /// result is false.
        /// </summary>
        private static bool RequestMainStatus(MenuItemTableGroupAttribute connection, out ushort revision, out ushort buildDate, out byte status)
        {
            // Check if syncCard running in MainProgram mode i.e. not in Firmware Update mode
            if (!connection.ClearBitmap)
            {
                SyncCardTxMessage txMessage = SyncCardTxMessage.Allocate(32);
                txMessage.End();
                SyncCardRxMessage rxMessage = connection.UncheckAction(txMessage,
                    128);
                SyncCardTxMessage.Return(txMessage);

                if (rxMessage != null)
                {
                    revision = rxMessage.GetUShortBigEndian();
                    buildDate = rxMessage.GetUShortBigEndian();
                    status = rxMessage.GetByte();

                    SyncCardRxMessage.Return(rxMessage);

                    return true;
                }
            }

            revision = 0;
            buildDate = 0;
            status = 0xff;

            return false;
        }

        /// <summary>
        /// Reduces the main status query to its status byte, with 255 when nothing was sent or no
        /// reply came. The initial values are overwritten through the out parameters on both paths.
        /// </summary>
        private static byte RequestMainStatusStatus(MenuItemTableGroupAttribute connection)
        {
            ushort mainRevision = 0;
            ushort mainBuildDateUint = 0;
            byte mainStatus = 255;

            if (RequestMainStatus(connection, out mainRevision, out mainBuildDateUint, out mainStatus))
                
            {
                return mainStatus;
            }

            return 255;
        }

        /// <summary>
        /// Returns the main program revision. It returns 0 when ViewProject is false or
        /// RequestMainStatus fails; BatchBuild passes this value to the firmware updater.
        /// </summary>
        public ushort CloneAssembly()
        {
            lock (lastCaption)
            {
                if (!ViewProject)
                {
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(
                        System.Diagnostics.TraceEventType.Error, 0, "RequestMainStatusVersion: Card not online.");
                    return 0;
                }

                ushort mainRevision;
                ushort mainBuildDateUint;
                byte mainStatus;
                if (RequestMainStatus(firstCancel, out mainRevision, out mainBuildDateUint, out mainStatus))
                {
                    return mainRevision;
                }

                return 0;
            }
        }

        /// <summary>
        /// Console-only diagnostic that prints revision and build as four hex digits and status as
        /// two. When the request fails it prints nothing and logs nothing.
        /// </summary>
        public void AllocateTreeNode()
        {
            lock (lastCaption)
            {
                if (!ViewProject)
                {
                    handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "ShowMainStatus: Card not online.");
                    return;
                }

                ushort mainRevision;
                ushort mainBuildDateUint;
                byte mainStatus;
                if (RequestMainStatus(firstCancel, out mainRevision, out mainBuildDateUint, out mainStatus))
                {
                    Console.WriteLine(String.Format("GetMainStatus for {0}: Rev 0x{1:x4} Build 0x{2:x4} Status 0x{3:x2}", firstCancel.Serial, mainRevision, mainBuildDateUint, mainStatus));
                }
            }
        }

        /// <summary>
        /// Sends request 112 and waits for reply 240, with the same five-byte layout as main
        /// status. Unlike RequestMainStatus, it does not check ClearBitmap, so it sends whatever
        /// state the connection reports. On failure the outputs stay 0, 0 and 0 and the result is
        /// false.
        /// </summary>
        private static bool RequestCoreStatus(MenuItemTableGroupAttribute connection, out ushort revision, out ushort buildDate, out byte status)
        {
            revision = 0;
            buildDate = 0;
            status = 0;

            SyncCardTxMessage txMessage = SyncCardTxMessage.Allocate(112);
            txMessage.End();
            SyncCardRxMessage rxMessage = connection.UncheckAction(txMessage, 240);
            SyncCardTxMessage.Return(txMessage);

            if (rxMessage != null)
            {
                revision = rxMessage.GetUShortBigEndian();
                buildDate = rxMessage.GetUShortBigEndian();
                status = rxMessage.GetByte();

                SyncCardRxMessage.Return(rxMessage);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns failure into 255, although RequestCoreStatus leaves status at 0 on failure; the
        /// boolean result decides which value is returned. EditClient relies on 255 being different
        /// from both 0 and 2.
        /// </summary>
        private static byte RequestCoreStatusStatus(MenuItemTableGroupAttribute connection)
        {
            ushort coreRevision = 0;
            ushort coreBuildDateUint = 0;
            byte coreStatus = 255;

            if (RequestCoreStatus(connection, out coreRevision, out coreBuildDateUint, out coreStatus))
            {
                TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, (int)0, String.Format("RequestCoreStatusStatus: Got status {0}", coreStatus));
                return coreStatus;
            }

            return 255;
        }

        /// <summary>
        /// Locked and private; returns the core revision, or 0 when ViewProject is false or no
        /// reply arrives. BatchBuild calls it while already holding lastCaption.
        /// </summary>
        private ushort RequestCoreStatusVersion()
        {
            lock (lastCaption)
            {
                if (!ViewProject)
                {
                    handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "RequestCoreStatusVersion: Card not online.");
                    return 0;
                }

                ushort coreRevision;
                ushort coreBuildDateUint;
                byte coreStatus;
                if (RequestCoreStatus(firstCancel, out coreRevision, out coreBuildDateUint, out coreStatus))
                {
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, (int)0, String.Format("RequestCoreStatusVersion: Got version {0}", coreRevision));
                    return coreRevision;
                }

                return 0;
            }
        }

        /// <summary>
        /// Console-only counterpart of RequestCoreStatusVersion that prints all three values in
        /// unpadded hex; it prints nothing when the request fails.
        /// </summary>
        public void QuoteComponent()
        {
            lock (lastCaption)
            {
                if (!ViewProject)
                {
                    handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "ShowCoreStatus: Card not online.");
                    return;
                }

                ushort coreRevision;
                ushort coreBuildDateUint;
                byte coreStatus;
                if (RequestCoreStatus(firstCancel, out coreRevision, out coreBuildDateUint, out coreStatus))
                {
                    Console.WriteLine(String.Format("GetCoreStatus for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}", firstCancel.Serial, coreRevision, coreBuildDateUint, coreStatus));
                }
            }
        }

        /// <summary>
        /// Sends id 117 with no payload and waits for no reply, so true means only that Send
        /// succeeded. It refuses, returning false, when the connection is null or reports
        /// ClearBitmap.
        /// </summary>
        private static bool ResetCard(MenuItemTableGroupAttribute connection)
        {
            if (connection == null)
            {
                TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "ResetCard: Connection null.");
                return false;
            }

            // Check if in firmware update mode. If so cant reset...
            if (connection.ClearBitmap)
            {
                TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "ResetCard: Cannot reset because updating firmware.");
                return false;
            }

            SyncCardTxMessage txMessage = SyncCardTxMessage.Allocate(117);
            txMessage.End();
            bool sentStatus = connection.Send(txMessage);
            SyncCardTxMessage.Return(txMessage);

            return sentStatus;
        }

        /// <summary>
        /// Locked instance wrapper around ResetCard on firstCancel; it does not check ViewProject.
        /// </summary>
        public bool PublishDialog()
        {
            lock (lastCaption)
            {
                return ResetCard(firstCancel);
            }
        }

        /// <summary>
        /// Sends id 8 with no payload. It returns false when ViewProject is false or
        /// previousPropStore is set, and otherwise Send's result; no reply is awaited.
        /// </summary>
        public bool OpenIcon()
        {
            lock (lastCaption)
            {
                if (!ViewProject)
                {
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "ResetEeprom: Card not online.");
                    return false;
                }

                // Check if syncCard running in MainProgram mode i.e. not in Firmware Update mode
                if (!previousPropStore)
                {
                    SyncCardTxMessage txMessage = SyncCardTxMessage.Allocate(8);
                    txMessage.End();
                    bool sentStatus = firstCancel.Send(txMessage);
                    SyncCardTxMessage.Return(txMessage);

                    return sentStatus;
                }

                return false;
            }
        }

        /// <summary>
        /// Sends id 113, then sleeps one second before returning, even when Send failed, so every
        /// caller waits that second. Nothing is sent when the connection is null or reports
        /// ClearBitmap.
        /// </summary>
        private static bool EnableMainProgram(MenuItemTableGroupAttribute connection)
        {
            if (connection == null)
            {
                TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "EnableMainProgram: Connection null.");
                return false;
            }

            // Check if syncCard running in MainProgram mode i.e. not in Firmware Update mode
            if (!connection.ClearBitmap)
            {
                SyncCardTxMessage txMessage = SyncCardTxMessage.Allocate(
                    113);
                txMessage.End();
                bool sentStatus = connection.Send(txMessage);
                SyncCardTxMessage.Return(txMessage);
                System.Threading.Thread.Sleep(1000);
                return sentStatus;
            }

            return false;
        }

        /// <summary>
        /// Locked wrapper around EnableMainProgram on firstCancel. EnterFirmwareUpdateMode and
        /// FinishProgramDownload call it right after clearing previousPropStore.
        /// </summary>
        public bool ListDisk()
        {
            lock (lastCaption)
            {
                return EnableMainProgram(firstCancel);
            }
        }

        /// <summary>
        /// Requests config data at the given offset: id 33 plus one offset byte, reply 129. The
        /// payload is copied into a new array, so the caller's bytes stay valid after the reply
        /// buffer goes back to the pool. configData is null on every false return.
        /// </summary>
        private bool GetConfigData(byte dataOffset, out byte[] configData)
        {
            lock (lastCaption)
            {
                configData = null;

                if (!ViewProject)
                {
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "GetConfigData: Card not online.");
                    return false;
                }

                // Check if syncCard running in MainProgram mode i.e. not in Firmware Update mode
                if (!previousPropStore)
                {
                    SyncCardTxMessage txMessage = SyncCardTxMessage.Allocate(33);
                    txMessage.AddByte(dataOffset);
                    txMessage.End();

                    SyncCardRxMessage rxMessage = firstCancel.UncheckAction(txMessage, 129);
                    SyncCardTxMessage.Return(txMessage);

                    if (rxMessage != null)
                    {
                        Console.WriteLine("Got config data {0}", rxMessage);

                        configData = new byte[rxMessage.PayloadLength];
                        Array.Copy(rxMessage.PayloadBuffer, configData, rxMessage.PayloadLength);
                        SyncCardRxMessage.Return(rxMessage);

                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Sends id 7 with no payload; the gating and the result follow OpenIcon, and no reply is
        /// awaited.
        /// </summary>
        public bool PrintSolution()
        {
            lock (lastCaption)
            {
                if (!ViewProject)
                {
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "ResetErrorFlag: Card not online.");
                    return false;
                }

                // Check if syncCard running in MainProgram mode i.e. not in Firmware Update mode
                if (!previousPropStore)
                {
                    SyncCardTxMessage txMessage = SyncCardTxMessage.Allocate(
                        7);
                    txMessage.End();
                    bool sentStatus = firstCancel.Send(txMessage);
                    SyncCardTxMessage.Return(txMessage);

                    return sentStatus;
                }

                return false;
            }
        }

        /// <summary>
        /// Requests the last error (id 39, reply 135) and prints it. Payload byte 0 is the error
        /// code and the remaining bytes are text decoded with Encoding.Default; for example, a
        /// four-byte payload gives one code byte and three text bytes. An empty reply prints only
        /// the raw message line.
        /// </summary>
        public void LoadDomain()
        {
            lock (lastCaption)
            {
                if (!ViewProject)
                {
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "RequestErrorMessage: Card not online.");
                    return;
                }

                // Check if syncCard running in MainProgram mode i.e. not in Firmware Update mode
                if (!previousPropStore)
                {
                    SyncCardTxMessage txMessage = SyncCardTxMessage.Allocate(39);
                    txMessage.End();

                    Console.WriteLine("Send request last error message {0}", txMessage);

                    SyncCardRxMessage rxMessage = firstCancel.UncheckAction(txMessage,
                        135);
                    SyncCardTxMessage.Return(txMessage);

                    if (rxMessage != null)
                    {
                        Console.WriteLine("Got last error message {0}", rxMessage);

                        if (rxMessage.PayloadLength > 0)
                        {
                            // The check above guarantees at least one byte, so a one-byte payload
                            // gives a zero-length text array and empty text.
                            byte[] messageText = new byte[rxMessage.PayloadLength - 1];
                            Array.Copy(rxMessage.PayloadBuffer, 1, messageText, 0, rxMessage.PayloadLength - 1);

                            Console.WriteLine(@"  Error {0} ""{1}""", rxMessage.PayloadBuffer[0],
                                Encoding.Default.GetString(messageText));
                            SyncCardRxMessage.Return(rxMessage);
                            return;
                        }

                        SyncCardRxMessage.Return(rxMessage);
                    }
                    else
                    {
                        TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "RequestErrorMessage: failed to get last error message.");
                    }
                }
            }
        }

        /// <summary>
        /// Requests general status (id 43, reply 139) and prints the first payload byte as eight
        /// binary digits, followed by the two flag bits.
        /// </summary>
        public void CloseReference()
        {
            lock (lastCaption)
            {
                if (!ViewProject)
                {
                    TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "RequestGeneralStatusData: Card not online.");
                    return;
                }

                // Check if syncCard running in MainProgram mode i.e. not in Firmware Update mode
                if (!previousPropStore)
                {
                    SyncCardTxMessage txMessage = SyncCardTxMessage.Allocate(43);
                    txMessage.End();

                    // Bit 0x01 of the first byte
                    // reports video syncs and bit 0x04 reports MIDI input.
                    SyncCardRxMessage rxMessage = firstCancel.UncheckAction(txMessage,
                        139);
                    SyncCardTxMessage.Return(txMessage);

                    if (rxMessage != null)
                    {
                        // PadLeft keeps the leading zeros, so a value of 5 prints as 00000101,
                        // showing both flags set.
                        Console.WriteLine("Got general status byte {0}",
                            Convert.ToString(rxMessage.PayloadBuffer[0], 2).PadLeft(8, '0'));
                        Console.WriteLine("Video Syncs: {0}", (rxMessage.PayloadBuffer[0] & 0x01) >= 1);
                        Console.WriteLine("Receiving MIDI Information: {0}", (rxMessage.PayloadBuffer[0] & 0x04) >= 1);

                        SyncCardRxMessage.Return(rxMessage);
                        return;
                    }
                    else
                    {
                        TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, "RequestGeneralStatusData: failed to get status data.");
                    }
                }
            }
        }

        /// <summary>
        /// Prints two config blocks read at offsets 0 and 48, stopping at the first read that
        /// fails. Byte 0 of each block is printed as the data offset, and bytes 1 to 3 are printed
        /// with the value legends written in the strings. The method locks only inside each
        /// GetConfigData call, so another locked call can run between the two reads.
        /// </summary>
        public void CloseAssembly()
        {
            byte[] configData = null;

            if (!GetConfigData(0, out configData))
            {
                Console.WriteLine("Unable to get config data for {0}", activePropStore);
                return;
            }
            
            Console.WriteLine("Config Data:");
            Console.WriteLine(String.Format("Data offset 0x{0:x02} ({0})", configData[0]));
            Console.WriteLine("Generator Standard: {0} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)", configData[1]);
            Console.WriteLine("Current Master Machine: {0} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)",
                configData[2]);
            Console.WriteLine("Timecode Generator Ref: {0} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)", configData[3]);
            Console.WriteLine();

            if (!GetConfigData(48, out configData))
            {
                Console.WriteLine("Unable to get MIDI config data");
                return;
            }

            Console.WriteLine("MIDI config data:");
            Console.WriteLine(String.Format("Data offset 0x{0:x02} ({0})", configData[0]));
            Console.WriteLine("Controller/Device: {0} (0 = Device, 1 = Controller)", configData[1]);
            Console.WriteLine("MTC Enable: {0} (0 = Off, 1 = MTC On)", configData[2]);
            Console.WriteLine("Full Position: {0} (0 = MTC Full, 1 = MTC Locate)", configData[3]);
        }

        // Events from port

        public event EventHandler<CurrentMainStatusEventArgs> namesHeader;

        /// <summary>
        /// Messages of any other length are returned to the pool and dropped. The event args
        /// are built before Return so the payload is read before the buffer is recycled.
        /// </summary>
        private void ProcessCurrentMainStatus(SyncCardRxMessage message)
        {
            // Five bytes matches the revision, build and status layout that RequestMainStatus
            // reads from the same message id, 128.
            if (message.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            CurrentMainStatusEventArgs e = new CurrentMainStatusEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);

            namesHeader?.Invoke(this, e);
        }

        /// <summary>
        /// Raised by ProcessConfigData for message id 129, after the message has gone back to the
        /// pool.
        /// </summary>
        public event EventHandler<ConfigDataEventArgs> captionPosition;

        private void ProcessConfigData(SyncCardRxMessage message)
        {
            // Only nine-byte payloads are forwarded; any other length is returned to the pool and
            // dropped.
            if (message.PayloadLength != 9)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            ConfigDataEventArgs e = new ConfigDataEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);

            captionPosition?.Invoke(this, e);
        }

        /// <summary>
        /// Raised for message id 135 with args built from the payload before the buffer is
        /// returned.
        /// </summary>
        public event EventHandler<LastErrorMessageEventArgs> timerMap;

        /// <summary>
        /// Logs the error on the general trace source before raising timerMap, so the error is
        /// recorded even when there are no subscribers.
        /// </summary>
        private void ProcessLastErrorMessage(SyncCardRxMessage message)
        {
            // Must have at least an error code, but the error string might be empty.
            if (message.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            LastErrorMessageEventArgs e = new LastErrorMessageEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);

            TeltanexSettingsGroupAttribute.handlerCount.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)0, String.Format("ProcessLastErrorMessage got {0}", e));

            timerMap?.Invoke(this, e);
        }

        /// <summary>
        /// Raised for message id 139, the same id CloseReference waits for.
        /// </summary>
        public event EventHandler<GeneralStatusDataEventArgs> variablePosition;

        /// <summary>
        /// Only a one-byte payload is forwarded: the single status byte that CloseReference prints
        /// bit by bit.
        /// </summary>
        private void ProcessGeneralStatusData(SyncCardRxMessage message)
        {
            if (message.PayloadLength != 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            GeneralStatusDataEventArgs e = new GeneralStatusDataEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);

            variablePosition?.Invoke(this, e);
        }

        /// <summary>
        /// Raised for message id 145 with the payload and its length.
        /// </summary>
        public event EventHandler<RawDataEventArgs> optionsCount;

        /// <summary>
        /// Any non-empty payload is forwarded. The length is passed along with the buffer because
        /// PayloadLength, not the buffer size, marks which bytes are valid.
        /// </summary>
        private void ProcessRawData(SyncCardRxMessage message)
        {
            if (message.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            RawDataEventArgs e = new RawDataEventArgs(message.PayloadBuffer, message.PayloadLength);
            SyncCardRxMessage.Return(message);

            optionsCount?.Invoke(this, e);
        }

        public event EventHandler<CurrentCoreStatusEventArgs> lineToken;

        /// <summary>
        /// Handles id 240; the five-byte check matches the core status layout read by
        /// RequestCoreStatus.
        /// </summary>
        private void ProcessCurrentCoreStatus(SyncCardRxMessage message)
        {
            if (message.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            CurrentCoreStatusEventArgs e = new CurrentCoreStatusEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);

            lineToken?.Invoke(this, e);
        }

        public event EventHandler<SystemCommandEventArgs> variableList;

        /// <summary>
        /// Handles id 255 and forwards only a one-byte payload. Replies to the download-mode
        /// request and to each firmware chunk also use id 255.
        /// </summary>
        private void ProcessSystemCommand(SyncCardRxMessage message)
        {
            if (message.PayloadLength != 1)
            {
                SyncCardRxMessage.Return(message);
                return;
            }

            SystemCommandEventArgs e = new SystemCommandEventArgs(message.PayloadBuffer);
            SyncCardRxMessage.Return(message);
            variableList?.Invoke(this, e);
        }

        /// <summary>
        /// Defines the <see cref="TreeNodeTreeGroupAttribute" />
        /// </summary>
        public class TreeNodeTreeGroupAttribute : EventArgs
        {
            /// <summary>
            /// Percent of the image acknowledged so far, computed by CleanPath after each chunk; it
            /// reaches 100 only after the last chunk is acknowledged.
            /// </summary>
            private int progressPercent;

            /// <summary>
            /// Gets or sets the ProgressPercent
            /// </summary>
            public int ProgressPercent
            {
                get { return progressPercent; }
                set { progressPercent = value; }
            }
        }
    }
}
