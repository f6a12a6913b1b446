/*
 * Drives one sync card over a ProjectSetActivityQueue connection. It sends requests and waits for
 * replies, brings the card into main program mode at startup, uploads firmware in 16-byte blocks,
 * and turns incoming card messages into events. ExitConfig has to run first: it stores the
 * connection, reads the main and core status versions, and registers one handler per incoming
 * message id. The card-facing instance methods take lock(timerMap) and check JoinBitmap, and
 * several also refuse while currentKeywords is set; PrintCommand sets that flag, and
 * SearchConnection or a failed entry into download mode clears it. Static helpers do the raw
 * request and reply exchanges for both startup and instance code.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.SyncCard;
using PRIRORA.SyncCard.Gpi;
using PRIRORA.SyncCard.Midi;
using PRIRORA.Severity;
using System.IO;
using PRIRORA.SerialFramework;
using PRIRORA.SyncCardInterface;

namespace SyncCard
{
	internal class VectorEditorActivityQueue : ActivityServiceActivityQueue, IProvidesPortComms
	{
        #region Fields

        /// <summary>
        /// Trace source for verbose, warning and error messages. In methods whose parameter is also
        /// named queryHeader, the parameter hides this field, so they reach it as
        /// VectorEditorActivityQueue.queryHeader.
        /// </summary>
        protected static readonly SeverityTraceSource queryHeader = new SeverityTraceSource("SyncCard");

        /// <summary>
        /// Second trace source, created at SourceLevels.Information and used for connection and
        /// firmware-progress messages at information level.
        /// </summary>
        protected static readonly SeverityTraceSource parentQuery = new SeverityTraceSource("SyncCard(info)", SourceLevels.Information);

        /// <summary>
        /// Backing fields for the three port properties. The constructor fills them and the getters
        /// assert they are non-null.
        /// </summary>
        private GpioPort previousOutput;
        private MidiPort namesSet;
        private TimecodePort outputID;

        #endregion

        #region Constructors

        /// <summary>
        /// The string goes to the base constructor and hides the static trace source inside this
        /// body. Each port is given this instance, which implements IProvidesPortComms.
        /// </summary>
        public VectorEditorActivityQueue(string queryHeader) : base(queryHeader)
        {
            InsertTextFile = new GpioPort(this);
            ExtractControl = new MidiPort(this);
            ReplaceAddin = new TimecodePort(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The constructor sets all three ports, so a failed assert means null was assigned later
        /// through a setter.
        /// </summary>
        internal GpioPort InsertTextFile
        {
            get { PriroraAssert.Assert(previousOutput != null); return previousOutput; }
            set { previousOutput = value; }
        }

        public MidiPort ExtractControl
        {
            get { PriroraAssert.Assert(namesSet != null); return namesSet; }
            set { namesSet = value; }
        }

        public TimecodePort ReplaceAddin
        {
            get { PriroraAssert.Assert(outputID != null); return outputID; }
            set { outputID = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Prints the base details, then each port's own view with the prefix indented two more
        /// spaces, in timecode, MIDI, GPIO order.
        /// </summary>
        public override void PublishView(string queryHeader)
        {
            base.PublishView(queryHeader);

            Console.WriteLine(queryHeader + "Timecode port:");
            ReplaceAddin.Show(queryHeader + "  ");
            Console.WriteLine(queryHeader + "Midi port:");
            ExtractControl.Show(queryHeader + "  ");
            Console.WriteLine(queryHeader + @"GPIO port:");
            InsertTextFile.Show(queryHeader + "  ");
		}

        /// <summary>
        /// Forwards to the connection without the lock or a JoinBitmap check, so a connection must
        /// already have been stored by ExitConfig.
        /// </summary>
        public void CleanTemplate()
        {
            firstUserData.AllocateComponent();
        }

        /// <summary>
        /// Send with no reply awaited. It returns false while currentKeywords is set or when
        /// JoinBitmap is false, and otherwise returns the connection's Send result. The null check
        /// comes before the lock, so a null argument throws without waiting for the lock.
        /// </summary>
        public bool SendMessageToHardware(SyncCardTxMessage messageToSend)
        {
            if (messageToSend == null)
                throw new ArgumentNullException("messageToSend", @"Message to send cannot be null");

            lock (timerMap)
            {
                if (currentKeywords)
                    return false;

                return JoinBitmap && firstUserData.Send(messageToSend);
            }
        }

        /// <summary>
        /// Same gating as SendMessageToHardware, but the message goes through the connection's
        /// CloneContext and its result is returned.
        /// </summary>
        bool IProvidesPortComms.SendMessageWithAckToHardware(SyncCardTxMessage queryHeader)
        {
            if (queryHeader == null)
                throw new ArgumentNullException("messageToSend", @"Message to send cannot be null");

            lock (timerMap)
            {
                if (currentKeywords)
                    return false;

                return JoinBitmap && firstUserData.CloneContext(queryHeader);
            }
        }

        /// <summary>
        /// The byte is passed to AttachVector as the id of the reply to wait for, as the request
        /// methods below do (for example 128 for message 32). The result is null when the flag
        /// blocks the call, when the card is offline, or when AttachVector returns none. Callers in
        /// this class hand every non-null reply back with SyncCardRxMessage.Return.
        /// </summary>
        SyncCardRxMessage IProvidesPortComms.SendMessageToHardwareAndAwaitResponse(SyncCardTxMessage queryHeader, byte currentKeywords)
        {
            if (queryHeader == null)
                throw new ArgumentNullException("messageToSend", "Message to send cannot be null");

            lock (timerMap)
            {
                if (this.currentKeywords)
                    return null;

                if (JoinBitmap)
                    return firstUserData.AttachVector(queryHeader, currentKeywords);

                return null;
            }
        }

        /// <summary>
        /// Binds this object to a connection and prepares the card. The connection is stored before
        /// the status requests because NavigateForm and FormatProject send through firstUserData.
        /// Those methods take lock(timerMap) again, and this works because a C# lock can be
        /// re-entered by the thread that already holds it.
        /// </summary>
        internal void ExitConfig(ProjectSetActivityQueue queryHeader, string currentKeywords)
        {
			lock(timerMap)
			{
				firstUserData = queryHeader;
				nextReason = currentKeywords;

                parentQuery.TraceEvent(TraceEventType.Information, 0, @"Connecting to sync card " + ToggleWindow);

                // Make a SyncDataRequest to stop the device and generation of the packets
                // Motivation is to limit the communication between TFD-Console and SyncCard
                InsertTextFile.RequestGpiData(false);

                // Main status version, then core status version. Each is 0 when the card is
                // offline or does not answer.
                Singleton<SyncCardManager>.Instance.SyncCardFirmwareUpdater.ChangeVector = NavigateForm();
                Singleton<SyncCardManager>.Instance.SyncCardCoreFirmwareUpdater.BuildAssistant = FormatProject();
                ReplaceAddin.WriteMidiTimecodeEnableToEeprom(MidiTimeCodeEnableDisable.Disable);

                // Maps incoming message ids to handlers. Ids 128, 129, 135, 139 and 240 are also
                // the reply ids awaited by the status, config, error and general status requests,
                // and 255 is the ack id awaited during firmware download.
                queryHeader.ViewActivity(128, RegisterOutline);
                queryHeader.ViewActivity(129, TestMemory);
                queryHeader.ViewActivity(130, InsertTextFile.ProcessGpioData);
                queryHeader.ViewActivity(131, ReplaceAddin.InsertComponent);
                queryHeader.ViewActivity(132, ReplaceAddin.JoinBitmap);
                queryHeader.ViewActivity(133, ReplaceAddin.SaveConnection);
                queryHeader.ViewActivity(134, ReplaceAddin.ToggleWindow);
                queryHeader.ViewActivity(135, ReduceWindow);
                queryHeader.ViewActivity(136, ReplaceAddin.InsertTextFile);
                queryHeader.ViewActivity(137, ReplaceAddin.ExtractControl);
                queryHeader.ViewActivity(138, ExtractControl.ClosePartition);
                queryHeader.ViewActivity(139, OrderAssembly);
                queryHeader.ViewActivity(141, ExtractControl.DeleteStub);
                queryHeader.ViewActivity(144, ReplaceAddin.OpenFile);
                queryHeader.ViewActivity(145, GenerateActivity);
                queryHeader.ViewActivity(147, ReplaceAddin.ReplaceAddin);
                queryHeader.ViewActivity(240, FreeNetwork);
                queryHeader.ViewActivity(255, EditAction);

                queryHeader.WarnOnUnhandledMessage = true;

                ReplaceAddin.SendTimecodeSource(SyncCardConstants.DefaultTimecodeSource);
            }
        }

		/// <summary>
		/// Startup sequence that returns true only with the card in main program mode, status 0x02.
		/// SplitStub gives 0xFF when there is no reply. Example: a card first reporting 0x02 is
		/// still reset and waited on for a second. If it then reports 0, SaveEditor switches it,
		/// the re-read shows 0x02, the second reset block is skipped, and startup passes if the
		/// main status also reports 0x02.
		/// </summary>
		internal static bool EditPartition(ProjectSetActivityQueue queryHeader)
		{
			VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting core status");

			// is the module still running it's main program?
			byte status = SplitStub(queryHeader);
			// Even a card already reporting 0x02 is reset here. If the reset cannot be sent,
			// startup aborts.
			if (status == 0x02)
			{
				// yes:
				VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Warning, 0, "StartSyncCard: Resetting card as in main program mode at startup.");
				if (!AttachOptions(queryHeader))
				{
					VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
					return false;
				}
				// wait for the reset to actually have some effect... no handshake or anything is
				// possible as the MCU has to do this in the middle of receiving our message...
				Thread.Sleep(1000);
			}

			// Read again whether or not a reset happened; this value decides the rest of the
			// sequence.
			status = SplitStub(queryHeader);

			if (status != 0x02)
			{
				// no:
				VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Verbose, 0, 
					string.Format("StartSyncCard: Card in mode {0} not main program. Trying to enter main program mode.", status));
				// Status 0 is the only non-main mode that gets no error trace. Any other value,
				// including 0xFF for no reply, is logged as an error but handled the same way.
				if (status != 0)
				{
                    VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0, 
						string.Format("StartSyncCard: Sync card in mode {0} when discovered.", status));
				}

				// A failed enable is only logged. The status keeps the value read above, so the
				// reset block below takes over.
				if (!SaveEditor(queryHeader))
					VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0, 
						"StartSyncCard: Failed to enable main program mode. Will try resetting card.");
				else
				{
					status = SplitStub(queryHeader);
					VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Verbose, 0, 
						string.Format("StartSyncCard: Status is {0} after enabling main program mode.", status));
				}
			}

			// Last attempt: reset, wait, enable main program mode, and require 0x02 on a fresh
			// read. Any failure here returns false.
			if (status != 0x02)
			{
                VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0, 
					string.Format("StartSyncCard: Resetting card as not in main program mode (in mode {0}).", status));

				if (!AttachOptions(queryHeader))
				{
					VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
					return false;
				}

				// wait for the reset to actually have some effect... no handshake or anything is
				// possible as the MCU has to do this in the middle of receiving our message...
				Thread.Sleep(1000);

				VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Enabling main program mode");
				if (!SaveEditor(queryHeader))
				{
					VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0,
						"StartSyncCard: Failed trying to enable main program mode after reset.");
					return false;
				}

				status = SplitStub(queryHeader);
				if (status != 0x02)
				{
					VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0, 
						string.Format("StartSyncCard: Sync card not in Main Program mode after reset. Mode is {0}", status));
					return false;
				}
			}
            
			VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting main status.");
            // Cross-check through the main status request (message 32). UpdateServer gives 0xFF
            // when no reply arrives or when the connection's FindBookmark is set, so either case
            // fails startup.
            if (UpdateServer(queryHeader) != 0x02)
            {
                VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Sync card not in Main Program mode when requesting main status.");
                return false;
            }

            VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Information, 0, "StartSyncCard: Started OK...");
            
			return true;
		}

        /// <summary>
        /// Puts the card into firmware download mode. On success it returns true with
        /// currentKeywords still set, so ordinary sends stay blocked until SearchConnection runs.
        /// The Send result of the reset is ignored. The download-mode request (message 114) decides
        /// the outcome, and only a reply whose first payload byte is 1 counts.
        /// </summary>
        private bool PrintCommand()
        {
            lock (timerMap)
            {
                if (!JoinBitmap)
                {
                    queryHeader.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Card not online.");
                    return false;
                }

                AttachOptions();

                // From here on SendMessage, SplitPackage, FindContext and the others refuse to
                // talk to the card. SearchConnection clears the flag again, or this method does
                // when the card does not enter download mode.
                currentKeywords = true;

                firstUserData.ListCommand();

                // wait for reset to complete... there is no communication possible during this 
                // time... oops!
                Thread.Sleep(2000);

                SyncCardTxMessage outgoing = SyncCardTxMessage.Allocate(114);
                outgoing.End();
                // The reply is passed to SyncCardRxMessage.Return on every path here, like the
                // other requests.
                SyncCardRxMessage incoming = firstUserData.AttachVector(outgoing, 255);
                SyncCardTxMessage.Return(outgoing);
                if (incoming != null)
                {
                    if (incoming.PayloadBuffer != null && incoming.PayloadLength > 0 &&
                        incoming.PayloadBuffer[0] == 1)
                    {
                        SyncCardRxMessage.Return(incoming);
                        return true;
                    }
                    else
                        queryHeader.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Bad response to download mode request.");
                    SyncCardRxMessage.Return(incoming);
                }
                else
                {
                    queryHeader.TraceEvent(TraceEventType.Error, 0,
                        "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
                }
                // Failure path. ResolveBookmark runs before SaveEditor, and SaveEditor sends
                // message 113 only while the connection's FindBookmark is false. The card is then
                // asked back into main program mode.
                firstUserData.ResolveBookmark();
                currentKeywords = false;
                SaveEditor();
                return false;
            }
        }

        /// <summary>
        /// Ends a download by sending message 116 and waiting for reply id 240. The reply is read
        /// with the core status layout: two big-endian ushorts, then a status byte. Any reply
        /// counts as success. With or without a reply, it then calls ResolveBookmark, clears
        /// currentKeywords and re-enables main program mode. Only the offline early return leaves
        /// the flag as it was.
        /// </summary>
        private bool SearchConnection()
        {
            lock (timerMap)
            {
                if (!JoinBitmap)
                {
                    queryHeader.TraceEvent(TraceEventType.Error, 0, "FinishProgramDownload: Card not online.");
                    return false;
                }

                bool success = false;

                // Acknowledge the download of the program and request the core status of the card
                SyncCardTxMessage outgoing = SyncCardTxMessage.Allocate(116);
                outgoing.End();
                SyncCardRxMessage incoming = firstUserData.AttachVector(outgoing, 240);
                SyncCardTxMessage.Return(outgoing);
                if (incoming != null)
                {
                    int version = incoming.GetUShortBigEndian();
                    int buildDate = incoming.GetUShortBigEndian();
                    byte status = incoming.GetByte();
                    // Returned to the pool before the trace, so only the values already read are
                    // used after this.
                    SyncCardRxMessage.Return(incoming);
                    queryHeader.TraceEvent(TraceEventType.Information, 0,
                         "FinishProgramDownload: Core status after download for " +
                        string.Format("{0}: Revision:{1:x} Build date:{2:x}",
                            firstUserData.DeviceCommunication.Identifier, version, buildDate) +
                        string.Format(" Status:{0:x}", status));
                    success = true;
                }

                firstUserData.ResolveBookmark();
                currentKeywords = false;
                SaveEditor();
                return success;
            }
        }

		/// <summary>
		/// Firmware update from the file at the given path. It holds lock(timerMap) for the whole
		/// upload, including the nested PrintCommand and SearchConnection calls, so other threads
		/// calling the locked methods wait until it ends. The progress handler, if given, runs on
		/// this thread under that lock. Returns false when offline, when the file cannot be read,
		/// when the file is over 0x20000 bytes, or when any stage fails.
		/// </summary>
		internal bool ConnectFunction(string queryHeader, EventHandler<DeviceTreeActivityQueue> currentKeywords)
		{
			lock(timerMap)
			{
				if (!JoinBitmap)
				{
					VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Card not online.");
					return false;
				}

                parentQuery.TraceEvent(TraceEventType.Information, 0,
					@"SyncCard: FirmwareUpdate: Starting update firmware from file """ + queryHeader + @"""");

				byte[] data;
				try
				{
					// Any read failure, such as a missing file, is caught and traced instead of
					// being thrown.
					data = File.ReadAllBytes(queryHeader);
				}
				catch(Exception e)
				{
					VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0,
						string.Format("FirmwareUpdate: Reading firmware file failed with {0}", e));
					return false;
				}

				bool success = false;

				VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Information, 0, 
					string.Format("FirmwareUpdate: Read in {0} bytes", data.Length));

				// 0x20000 is 131072 bytes, and a file of exactly that size is accepted. An empty
				// file also passes: download mode is entered, no block is sent, and the result
				// depends on SearchConnection alone.
				if (data.Length <= 0x20000)
				{
					VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Information, 0,
						"FirmwareUpdate: The firmware looks OK");

					if (PrintCommand())
					{
						VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Information, 0,
                            "FirmwareUpdate: Entered download mode OK... Sending data...");

                        // Sends 16-byte blocks as message 115, each awaiting an ack with id 255
                        // whose first byte is 1. A 40-byte file goes out as 16, 16 and 8. A
                        // missing or bad ack is logged, stops the loop and fails the update.
                        int index = 0;
                        bool acksOk = true;
                        while (index < data.Length)
                        {
                            // The last block takes the remainder. byteCount never exceeds 16, so
                            // the byte cast below cannot wrap.
                            int byteCount = data.Length - index;
                            if (byteCount > 16)
                                byteCount = 16;
                            SyncCardTxMessage outgoing = SyncCardTxMessage.Allocate(115);
                            outgoing.AddBuffer(data, index, (byte)byteCount);
                            outgoing.End();
                            VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Verbose, 0, 
                                string.Format("FirmwareUpdate: Send data position:{0} length:{1}", index, byteCount) +
                                string.Format(" data:{0}", outgoing));

                            // Tick count taken before the exchange, used only for the round-trip
                            // time in the verbose ack trace.
                            int start = Environment.TickCount;
                            SyncCardRxMessage incoming = firstUserData.AttachVector(outgoing, 255);
                            SyncCardTxMessage.Return(outgoing);

                            if (incoming == null)
                            {
                                VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0,
                                    string.Format("FirmwareUpdate: Failed to get data ack at position:{0}", index) +
                                    string.Format(" length:{0}", byteCount));
                                acksOk = false;
                            }
                            else if (incoming.PayloadLength == 0)
                            {
                                VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0,
                                    string.Format("FirmwareUpdate: Got empty data ack at position:{0} ", index) +
                                    string.Format("length:{0}", byteCount));
                                acksOk = false;
                            }
                            else if (incoming.PayloadBuffer[0] != 1)
                            {
                                VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0,
                                    "FirmwareUpdate: Unexpected data ack value:" + string.Format("{0:x} at position:{1} ",
                                    incoming.PayloadBuffer[0], index) + string.Format("length:{0}", byteCount));
                                acksOk = false;
                            }
                            else if (incoming.PayloadBuffer[0] == 1)
                            {
                                VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Verbose, 0, 
                                    string.Format("FirmwareUpdate: Got ack for position:{0}", index) + 
                                    string.Format(" length:{0} after {1}", byteCount, Environment.TickCount - start));
                            }
                            // The reply goes back to the pool before a possible break, so it is
                            // returned on every path.
                            if (incoming != null)
                                SyncCardRxMessage.Return(incoming);
                            if (!acksOk)
                                break;
                            
                            index += byteCount;

                            // Progress is truncated to a whole percent after each acknowledged
                            // block. A 48-byte file reports 33 (16/48*100 = 33.3), then 66, then
                            // 100.
                            if (currentKeywords != null)
                                currentKeywords(this, new DeviceTreeActivityQueue()
                                {
                                    ProgressPercent = (int)((float)index / (float)data.Length * 100.0)
                                });

                            // Pause between blocks. A full 131072-byte file has 8192 blocks, so
                            // these pauses alone add about 82 seconds.
                            Thread.Sleep(10);
                        }						

						VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Information, 0, 
							"FirmwareUpdate: All data sent.");

						// Runs even if some block acks failed. The overall result needs every block
						// ack and the final status exchange to succeed.
						success = SearchConnection() && acksOk;
						if (success)
							VectorEditorActivityQueue.parentQuery.TraceEvent(TraceEventType.Information, 0, 
								"FirmwareUpdate: Programming finished OK.");
						else
							VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0,
								"FirmwareUpdate: Programming failed to finish...");
					}
					else
					{
						VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0,
							"FirmwareUpdate: Failed to put card into download mode.");
					}
				}
				else
				{
					VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0,
						"FirmwareUpdate: Firmware longer than 128k so not programming...");
				}
	
				return success;
			}
		}
        /// <summary>
        /// Main status request: message 32 with awaited reply id 128, read as version and build
        /// date (big-endian ushorts) and a status byte. This matches RegisterOutline's five-byte
        /// check for id 128. Nothing is sent while the connection's FindBookmark is set. In that
        /// case, or when no reply arrives, the outputs are 0, 0 and status 0xFF, and it returns
        /// false.
        /// </summary>
        private static bool ToggleControl(ProjectSetActivityQueue queryHeader, out ushort currentKeywords,
            out ushort firstUserData, out byte timerMap)
        {
            if (!queryHeader.FindBookmark)
            {
                SyncCardTxMessage outgoing = SyncCardTxMessage.Allocate(32);
                outgoing.End();
                SyncCardRxMessage incoming = queryHeader.AttachVector(outgoing, 128);
                SyncCardTxMessage.Return(outgoing);
                if (incoming != null)
                {
                    currentKeywords = incoming.GetUShortBigEndian();
                    firstUserData = incoming.GetUShortBigEndian();
                    timerMap = incoming.GetByte();
                    SyncCardRxMessage.Return(incoming);
                    return true;
                }
            }

            currentKeywords = 0;
            firstUserData = 0;
            timerMap = 0xff;
            return false;
        }

        /// <summary>
        /// Status only, 0xFF on failure, which is the same value ToggleControl already writes.
        /// </summary>
        private static byte UpdateServer(ProjectSetActivityQueue queryHeader)
        {
            ushort version, buildDate;
            byte status;
            if (ToggleControl(queryHeader, out version, out buildDate, out status))
                return status;

            return 0xFF;
        }

        /// <summary>
        /// Main status version, or 0 when offline, blocked by FindBookmark, or unanswered. It does
        /// not check currentKeywords; only the connection's FindBookmark is tested, inside
        /// ToggleControl.
        /// </summary>
        public ushort NavigateForm()
        {
            lock (timerMap)
            {
                if (!JoinBitmap)
                {
                    queryHeader.TraceEvent(TraceEventType.Error, 0, "RequestMainStatusVersion: Card not online.");
                    return 0;
                }

                ushort version, buildDate;
                byte status;
                if (ToggleControl(firstUserData, out version, out buildDate, out status))
                    return version;

                return 0;
            }
        }

        /// <summary>
        /// Console dump of the main status with zero-padded hex; version 0x12 prints as Rev 0x0012.
        /// </summary>
        public void DisableOutline()
        {
            lock (timerMap)
            {
                if (!JoinBitmap)
                {
                    queryHeader.TraceEvent(TraceEventType.Error, 0, "ShowMainStatus: Card not online.");
                    return;
                }

                ushort version, buildDate;
                byte status;
                if (ToggleControl(firstUserData, out version, out buildDate, out status))
                {
                    Console.WriteLine(
                        string.Format("GetMainStatus for {0}: Rev 0x{1:x4} Build 0x{2:x4} Status 0x{3:x2}",
                        firstUserData.DeviceCommunication.Identifier, version, buildDate, status));
                }
            }
		}

        /// <summary>
        /// Core status request: message 112 with awaited reply id 240, in the same five-byte layout
        /// as the main status. Unlike ToggleControl it does not test FindBookmark. On failure it
        /// leaves status at 0, not 0xFF, so callers must use the return value to tell failure from
        /// a real status 0.
        /// </summary>
        private static bool ReplacePage(ProjectSetActivityQueue queryHeader, out ushort currentKeywords,
            out ushort firstUserData, out byte timerMap)
        {
            currentKeywords = 0;
            firstUserData = 0;
            timerMap = 0;
            SyncCardTxMessage outgoing = SyncCardTxMessage.Allocate(112);
            outgoing.End();
            SyncCardRxMessage incoming = queryHeader.AttachVector(outgoing, 240);
            SyncCardTxMessage.Return(outgoing);
            if (incoming != null)
            {
                currentKeywords = incoming.GetUShortBigEndian();
                firstUserData = incoming.GetUShortBigEndian();
                timerMap = incoming.GetByte();
                SyncCardRxMessage.Return(incoming);
                return true;
            }
            return false;
        }

		/// <summary>
		/// Maps a failed core status exchange to 0xFF, so EditPartition can tell a missing reply
		/// from a card that really reports mode 0.
		/// </summary>
		private static byte SplitStub(ProjectSetActivityQueue queryHeader)
		{
            ushort version, buildDate;
            byte status;
            if (ReplacePage(queryHeader, out version, out buildDate, out status))
            {
                VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Verbose, 0,
                    string.Format("RequestCoreStatusStatus: Got status {0}", status));
                return status;
            }
            return 0xFF;
		}

        /// <summary>
        /// Core status version, or 0 when offline or unanswered. The result feeds the core firmware
        /// updater in ExitConfig.
        /// </summary>
        private ushort FormatProject()
        {
            lock (timerMap)
            {
                if (!JoinBitmap)
                {
                    queryHeader.TraceEvent(TraceEventType.Error, 0, "RequestCoreStatusVersion: Card not online.");
                    return 0;
                }

                ushort version, buildDate;
                byte status;
                if (ReplacePage(firstUserData, out version, out buildDate, out status))
                {
                    queryHeader.TraceEvent(TraceEventType.Verbose, 0,
                        string.Format("RequestCoreStatusVersion: Got version {0}", version));
                    return version;
                }
                return 0;
            }
        }

        /// <summary>
        /// Console dump of the core status in unpadded hex.
        /// </summary>
        public void QuoteDockingPane()
        {
            lock (timerMap)
            {
                if (!JoinBitmap)
                {
                    queryHeader.TraceEvent(TraceEventType.Error, 0, "ShowCoreStatus: Card not online.");
                    return;
                }

                ushort version, buildDate;
                byte status;
                if (ReplacePage(firstUserData, out version, out buildDate, out status))
                {
                    Console.WriteLine(
                        string.Format("GetCoreStatus for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}",
                                        firstUserData.DeviceCommunication.Identifier, version, buildDate, status));
                }
            }
        }

		/// <summary>
		/// Resets the card with message 117. Only Send is used and no reply is awaited, so callers
		/// wait on their own: EditPartition sleeps one second and PrintCommand two. The reset is
		/// refused for a null connection or while its FindBookmark is set.
		/// </summary>
		private static bool AttachOptions(ProjectSetActivityQueue queryHeader)
		{
			if (queryHeader == null)
			{
				VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0, "ResetCard: Connection null.");
				return false;
			}

			if (queryHeader.FindBookmark)
			{
				VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0, "ResetCard: Cannot reset because updating firmware.");
				return false;
			}

			SyncCardTxMessage outgoing = SyncCardTxMessage.Allocate(117);
			outgoing.End();
			bool success = queryHeader.Send(outgoing);
			SyncCardTxMessage.Return(outgoing);
			return success;
		}

		/// <summary>
		/// Instance wrapper that only adds the lock. It checks neither JoinBitmap nor
		/// currentKeywords.
		/// </summary>
		public bool AttachOptions()
		{
			lock(timerMap)
			{
				return AttachOptions(firstUserData);
			}
		}

        /// <summary>
        /// Sends message 8 with no reply expected, so true only means Send succeeded. The call is
        /// refused when offline or while currentKeywords is set.
        /// </summary>
        public bool SplitPackage()
        {
            lock (timerMap)
            {
                if (!JoinBitmap)
                {
                    queryHeader.TraceEvent(TraceEventType.Error, 0, "ResetEeprom: Card not online.");
                    return false;
                }

                if (!currentKeywords)
                {
                    SyncCardTxMessage outgoing = SyncCardTxMessage.Allocate(8);
                    outgoing.End();
                    bool success = firstUserData.Send(outgoing);

                    // no response from card...

                    SyncCardTxMessage.Return(outgoing);
                    return success;
                }

                return false;
            }
        }

        /// <summary>
        /// Enables main program mode with message 113. The one-second sleep follows every send
        /// attempt, even a failed one. Through the instance wrapper, lock(timerMap) stays held for
        /// that second.
        /// </summary>
        private static bool SaveEditor(ProjectSetActivityQueue queryHeader)
        {
            if (queryHeader == null)
            {
                VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0, "EnableMainProgram: Connection null.");
                return false;
            }

            if (!queryHeader.FindBookmark)
            {
                SyncCardTxMessage outgoing = SyncCardTxMessage.Allocate(113);
                outgoing.End();
                bool success = queryHeader.Send(outgoing);
                SyncCardTxMessage.Return(outgoing);

                Thread.Sleep(1000);

                return success;
            }
            return false;
        }

		public bool SaveEditor()
		{
			lock(timerMap)
			{
				return SaveEditor(firstUserData);
			}
		}	

        /// <summary>
        /// Reads one config block: message 33 carrying the selector byte, with awaited reply id
        /// 129. The payload is copied into a new array before the reply returns to the pool, so the
        /// caller's array stays valid afterwards. The out array is null on every false return.
        /// </summary>
        private bool FindContext(byte queryHeader, out byte[] currentKeywords)
        {
            lock (timerMap)
            {
                currentKeywords = null;
                if (!JoinBitmap)
                {
                    VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0, "GetConfigData: Card not online.");
                    return false;
                }

                if (!this.currentKeywords)
                {
                    SyncCardTxMessage outgoing = SyncCardTxMessage.Allocate(33);
                    outgoing.AddByte(queryHeader);
                    outgoing.End();
                    SyncCardRxMessage incoming = firstUserData.AttachVector(outgoing, 129);
                    SyncCardTxMessage.Return(outgoing);
                    if (incoming != null)
                    {
                        Console.WriteLine("Got config data {0}", incoming);
                        currentKeywords = new byte[incoming.PayloadLength];
                        Array.Copy(incoming.PayloadBuffer, currentKeywords, incoming.PayloadLength);
                        SyncCardRxMessage.Return(incoming);

                        return true;
                    }
                }

                return false;
            }
        }


		/// <summary>
		/// Sends message 7 with no reply awaited, with the same gating as SplitPackage.
		/// </summary>
		public bool OrderDevice()
		{
			lock(timerMap)
			{
				if (!JoinBitmap)
				{
					queryHeader.TraceEvent(TraceEventType.Error, 0, "ResetErrorFlag: Card not online.");
					return false;
				}

				if (!currentKeywords)
				{
					SyncCardTxMessage outgoing = SyncCardTxMessage.Allocate(7);
					outgoing.End();
					bool success = firstUserData.Send(outgoing);
					SyncCardTxMessage.Return(outgoing);					

					return success;
				}

				return false;
			}
		}

		/// <summary>
		/// Asks for the last error with message 39 and waits for reply id 135. The first payload
		/// byte is the error number and the rest is text decoded with Encoding.Default; a 5-byte
		/// payload prints the number and 4 bytes of text. An empty payload prints only the raw
		/// reply.
		/// </summary>
		public void ResolveTreeNode()
		{
			lock(timerMap)
			{
				if (!JoinBitmap)
				{
					queryHeader.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: Card not online.");
					return;
				}

				if (!currentKeywords)
				{
					SyncCardTxMessage outgoing = SyncCardTxMessage.Allocate(39);
					outgoing.End();

                    Console.WriteLine("Send request last error message {0}", outgoing);
					SyncCardRxMessage incoming = firstUserData.AttachVector(outgoing, 135);
					SyncCardTxMessage.Return(outgoing);

					if (incoming != null)
					{
						Console.WriteLine("Got last error message {0}", incoming);

						if (incoming.PayloadLength > 0)
						{
							// A payload of length 1 gives an empty array, which decodes to an
							// empty string.
							byte[] def = new byte[incoming.PayloadLength - 1];
							Array.Copy(incoming.PayloadBuffer, 1, def, 0, incoming.PayloadLength - 1);
							Console.WriteLine(
								"  Error {0} \"{1}\"",
								incoming.PayloadBuffer[0], System.Text.Encoding.Default.GetString(def));
						}
						SyncCardRxMessage.Return(incoming);
					}
					else
					{
						queryHeader.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: failed to get last error message.");
					}
				}
			}
		}

		/// <summary>
		/// General status through message 43 with reply id 139. It expects at least one payload
		/// byte and decodes only bits 0 and 2. For example, 0x05 prints 00000101 with both flags
		/// true, while 0x04 sets only the MIDI flag.
		/// </summary>
		public void ProcessSymbol()
		{
			lock(timerMap)
			{
				if (!JoinBitmap)
				{
					queryHeader.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: Card not online.");
					return;
				}

				if (!currentKeywords)
				{
					SyncCardTxMessage outgoing = SyncCardTxMessage.Allocate(43);
					outgoing.End();
					SyncCardRxMessage incoming = firstUserData.AttachVector(outgoing, 139);
					SyncCardTxMessage.Return(outgoing);
					if (incoming != null)
					{
                        Console.WriteLine("Got general status byte {0}", Convert.ToString(incoming.PayloadBuffer[0], 2).PadLeft(8, '0'));
                        Console.WriteLine("Video Syncs: {0}", (incoming.PayloadBuffer[0] & 0x01) >= 0x01);
                        Console.WriteLine("Receiving MIDI Information: {0}", (incoming.PayloadBuffer[0] & 0x04) >= 0x04);
                        SyncCardRxMessage.Return(incoming);
                    }
					else
					{
						queryHeader.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: failed to get status data.");
					}				
				}
			}
		}

        /// <summary>
        /// Prints config block 0 and then block 48, stopping at the first block that cannot be
        /// read. Indexes 0 to 3 are read directly, so each block is expected to hold at least four
        /// bytes.
        /// </summary>
        public void IncreaseStream()
        {
            // First get the standard data config (changable by buttons on card) byte 3 is stored video reference
            byte[] standardRawConfig;
            if (!FindContext(
                0, out standardRawConfig))
            {
                Console.WriteLine("Unable to get config data for {0}",
                    nodeLength);
                return;
            }
            else
            {
                Console.WriteLine("Config Data:");
                Console.WriteLine(String.Format("Data offset 0x{0:x02} ({0})", standardRawConfig[0]));
                Console.WriteLine("Generator Standard: {0} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)", standardRawConfig[1]);
                Console.WriteLine("Current Master Machine: {0} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)", standardRawConfig[2]);
                Console.WriteLine("Timecode Generator Ref: {0} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)", standardRawConfig[3]);
                Console.WriteLine();
            }

            // Then the MIDI config data
            byte[] midiRawConfig;
            if (!FindContext(
                48, out midiRawConfig))
            {
                Console.WriteLine("Unable to get MIDI config data");
                return;
            }
            else
            {
                Console.WriteLine("MIDI config data:");
                Console.WriteLine(String.Format("Data offset 0x{0:x02} ({0})", midiRawConfig[0]));
                Console.WriteLine("Controller/Device: {0} (0 = Device, 1 = Controller)", midiRawConfig[1]);
                Console.WriteLine("MTC Enable: {0} (0 = Off, 1 = MTC On)", midiRawConfig[2]);
                Console.WriteLine("Full Position: {0} (0 = MTC Full, 1 = MTC Locate)", midiRawConfig[3]);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised by RegisterOutline for five-byte messages with id 128.
        /// </summary>
        public event EventHandler<CurrentMainStatusEventArgs> childNode;

        /// <summary>
        /// Handlers drop messages whose payload length does not match and return those to the
        /// pool. Valid ones are copied into event args before being returned, then the event is
        /// raised.
        /// </summary>
        private void RegisterOutline(SyncCardRxMessage queryHeader)
        {
            // Id 128 needs five bytes, the size of the version, build date and status layout that
            // ToggleControl reads.
            if (queryHeader.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(queryHeader);
                return;
            }
            CurrentMainStatusEventArgs e = new CurrentMainStatusEventArgs(queryHeader.PayloadBuffer);
            SyncCardRxMessage.Return(queryHeader);

            childNode?.Invoke(this, e);
        }

        /// <summary>
        /// Raised by TestMemory for id 129 messages.
        /// </summary>
        public event EventHandler<ConfigDataEventArgs> categoryHeader;

        private void TestMemory(SyncCardRxMessage queryHeader)
        {
            // Id 129 needs exactly nine bytes here, whereas FindContext copies a reply of any
            // length.
            if (queryHeader.PayloadLength != 9)
            {
                SyncCardRxMessage.Return(queryHeader);
                return;
            }
            ConfigDataEventArgs e = new ConfigDataEventArgs(queryHeader.PayloadBuffer);
            SyncCardRxMessage.Return(queryHeader);

            categoryHeader?.Invoke(this, e);
        }


        /// <summary>
        /// Raised by ReduceWindow for id 135 messages.
        /// </summary>
        public event EventHandler<LastErrorMessageEventArgs> lastCancel;

        private void ReduceWindow(SyncCardRxMessage queryHeader)
        {
            // Id 135 accepts any non-empty payload. The error is also traced at error level before
            // the event is raised.
            if (queryHeader.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(queryHeader);
                return;
            }

            LastErrorMessageEventArgs e = new LastErrorMessageEventArgs(queryHeader.PayloadBuffer);
            SyncCardRxMessage.Return(queryHeader);
            VectorEditorActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0, string.Format("ProcessLastErrorMessage got {0}", e));

            lastCancel?.Invoke(this, e);
        }

        /// <summary>
        /// Raised by OrderAssembly for id 139 messages.
        /// </summary>
        public event EventHandler<GeneralStatusDataEventArgs> generatorToken;

        private void OrderAssembly(SyncCardRxMessage queryHeader)
        {
            // Id 139 needs exactly one byte, the general status byte that ProcessSymbol decodes.
            if (queryHeader.PayloadLength != 1)
            {
                SyncCardRxMessage.Return(queryHeader);
                return;
            }
            GeneralStatusDataEventArgs e = new GeneralStatusDataEventArgs(queryHeader.PayloadBuffer);
            SyncCardRxMessage.Return(queryHeader);

            generatorToken?.Invoke(this, e);
        }


        public event EventHandler<RawDataEventArgs> childKeywords;
        /// <summary>
        /// Id 145 accepts any non-empty payload, and the payload length is passed with the buffer.
        /// </summary>
        private void GenerateActivity(SyncCardRxMessage queryHeader)
        {
            if (queryHeader.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(queryHeader);
                return;
            }
            RawDataEventArgs e = new RawDataEventArgs(
                queryHeader.PayloadBuffer, queryHeader.PayloadLength);
            SyncCardRxMessage.Return(queryHeader);

            childKeywords?.Invoke(this, e);
        }

        /// <summary>
        /// Raised by FreeNetwork for id 240 messages.
        /// </summary>
        public event EventHandler<CurrentCoreStatusEventArgs> previousCategory;

        private void FreeNetwork(SyncCardRxMessage queryHeader)
        {
            // Id 240 needs five bytes, the same size as the core status reply read by ReplacePage
            // and SearchConnection.
            if (queryHeader.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(queryHeader);
                return;
            }
            CurrentCoreStatusEventArgs e = new CurrentCoreStatusEventArgs(
                queryHeader.PayloadBuffer);
            SyncCardRxMessage.Return(queryHeader);

            previousCategory?.Invoke(this, e);
        }

        /// <summary>
        /// Raised by EditAction for id 255 messages.
        /// </summary>
        public event EventHandler<SystemCommandEventArgs> lockLength;

        private void EditAction(SyncCardRxMessage queryHeader)
        {
            // Id 255 needs one byte. The download-mode and block acks awaited by PrintCommand and
            // ConnectFunction use id 255 as well.
            if (queryHeader.PayloadLength != 1)
            {
                SyncCardRxMessage.Return(queryHeader);
                return;
            }
            SystemCommandEventArgs e = new SystemCommandEventArgs(queryHeader.PayloadBuffer);
            SyncCardRxMessage.Return(queryHeader);

            lockLength?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// Progress args for ConnectFunction's callback. ProgressPercent reaches 100 after the last
        /// acknowledged block.
        /// </summary>
        public class DeviceTreeActivityQueue : EventArgs
        {
            int _progressPercent;

            public int ProgressPercent { get { return _progressPercent; } set { _progressPercent = value; } }
        }
    }
}
