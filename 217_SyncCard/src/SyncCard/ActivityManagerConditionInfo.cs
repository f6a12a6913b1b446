/*
 * Manages one sync card connection. The constructor builds GPIO, MIDI and timecode port objects
 * and hands each this instance. AddDeployment then stores the connection, records firmware
 * revisions and maps each incoming message code to a handler. Every outgoing request takes the
 * shared lock previousNames, reads the connection from filterSet, and is refused while
 * lastContainer is set. GenerateImage drives the card into the status the traces call main program
 * mode. RegisterAddin, DisposeRegistry and PrintCommand run in that nesting to upload firmware.
 * Incoming messages are length-checked, turned into event args, returned with
 * SyncCardRxMessage.Return and raised as events.
 */
#define ASSERT

using System;
using System.Diagnostics;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.SyncCard;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    /// <summary>
    /// The send paths handle bad states in two ways. A null message throws. A missing connection or
    /// a set lastContainer only gives false or null, so callers must check the result rather than
    /// expect an exception.
    /// </summary>
    class ActivityManagerConditionInfo : ProcessHelperConditionInfo, IProvidesPortComms
    {
		/// <summary>
		/// All three ports are created here, before any getter can run. The asserting getters below
		/// therefore see null only if a setter later assigns null.
		/// </summary>
		public ActivityManagerConditionInfo(string activeManager)
			: base(activeManager)
		{

			CloseDisk = new PRIRORA.SyncCard.Gpi.GpioPort(this);
			DisconnectEmulator = new PRIRORA.SyncCard.Midi.MidiPort(this);
			FindDrive = new TimecodePort(this);
		}

        /// <summary>
        /// This is one static trace source shared by every instance. Method parameters reuse the
        /// name activeManager and hide it, so static methods and any method with such a parameter
        /// must write ActivityManagerConditionInfo.activeManager to reach the trace source.
        /// </summary>
        protected static readonly SeverityTraceSource activeManager =
            new SeverityTraceSource("SyncCard");

        PRIRORA.SyncCard.Gpi.GpioPort wrapperSet;

        internal PRIRORA.SyncCard.Gpi.GpioPort CloseDisk
        {
            // Each port getter asserts its backing field before returning it, so a port replaced
            // with null is caught on the next read.
            get { PriroraAssert.Assert(wrapperSet != null); return wrapperSet; }
            set { wrapperSet = value; }
        }

        PRIRORA.SyncCard.Midi.MidiPort outputDisposed;

        public PRIRORA.SyncCard.Midi.MidiPort DisconnectEmulator
        {
            get { PriroraAssert.Assert(outputDisposed != null); return outputDisposed; }
            set { outputDisposed = value; }
        }

        TimecodePort optionsCollection;

        public TimecodePort FindDrive
        {
            get { PriroraAssert.Assert(optionsCollection != null); return optionsCollection; }
            set { optionsCollection = value; }
        }

        /// <summary>
        /// Each port's Show gets the caller's prefix plus two spaces, so the port details print one
        /// level deeper than their heading. For example, a prefix of two spaces prints the headings
        /// at two spaces and the port lines at four.
        /// </summary>
        public override void ToggleContext(string activeManager)
        {
            base.ToggleContext(activeManager);

            Console.WriteLine(String.Format("{0}Timecode port:", activeManager));
            FindDrive.Show(activeManager + "  ");

            Console.WriteLine(String.Format("{0}Midi port:", activeManager));
            DisconnectEmulator.Show(activeManager + "  ");

            Console.WriteLine(String.Format("{0}GPIO port:", activeManager));
            CloseDisk.Show(activeManager + "  ");
        }

		public bool SendMessageToHardware(
			SyncCardTxMessage messageToSend)
		{
			// The checks run in this order: a null message throws, lastContainer gives false
			// without sending, a missing connection gives false, and otherwise the result of the
			// connection's Send is returned.
			if (messageToSend == null)
			{
				throw new ArgumentNullException(
					"messageToSend", "Message to send cannot be null");
			}

			// The lock keeps the flag and the connection consistent for the whole send, since
			// AddDeployment and the firmware upload change them under the same lock.
			lock (previousNames)
			{
				if (lastContainer)
				{
					return false;
				}

				if (filterSet != null)
				{
					return filterSet.Send(messageToSend);
				}

				return false;
			}
		}

        /// <summary>
        /// This explicit interface member can only be reached through IProvidesPortComms. It
        /// applies the same gate as SendMessageToHardware but sends with the connection's
        /// AddToolbar. The connection is copied to a local before the null test, so the test and
        /// the call see the same object.
        /// </summary>
        bool IProvidesPortComms.SendMessageWithAckToHardware(
            SyncCardTxMessage activeManager)
        {
            if (activeManager == null)
            {
                throw new ArgumentNullException(
                    "messageToSend", "Message to send cannot be null");
            }

            lock (previousNames)
            {
                if (lastContainer)
                {
                    return false;
                }

                var d = filterSet;
                if (d != null)
                {
                    return d.AddToolbar(activeManager);
                }

                return false;
            }
        }

        /// <summary>
        /// It gives null when blocked or unconnected, and otherwise the connection's reply. The
        /// byte is passed through as the second InsertVector argument, the same place where the
        /// other methods pass the code their reply is registered under, such as 128 for request 32.
        /// </summary>
        SyncCardRxMessage IProvidesPortComms.SendMessageToHardwareAndAwaitResponse(
            SyncCardTxMessage activeManager, byte wrapperSet)
        {
            if (activeManager == null)
            {
                throw new ArgumentNullException(
                    "messageToSend", "Message to send cannot be null");
            }

            lock (previousNames)
            {
                if (lastContainer)
                {
                    return null;
                }

                var d = filterSet;
                // With no connection, the null-conditional call gives null without invoking
                // anything.
                return d?.InsertVector(activeManager, wrapperSet);
            }
        }

        /// <summary>
        /// Runs under the lock. The connection and timerHeader are stored first, because the calls
        /// that follow (OpenDatabase, InsertVector and the port requests) read filterSet under the
        /// same reentrant lock. Firmware revisions go into the two updaters, where 0 means the card
        /// did not answer. Handlers are then mapped by code, and the default timecode source is
        /// sent last.
        /// </summary>
        internal void AddDeployment(
            AspectInfoConditionInfo activeManager,
                string wrapperSet)
        {
            lock (previousNames)
            {
                filterSet = activeManager;
                timerHeader = wrapperSet;

                ActivityManagerConditionInfo.activeManager.TraceEventAlways(TraceEventType.Information, 0,
                    String.Format("Connecting to sync card {0}", DeployActivity));

                CloseDisk.RequestGpiData(false);

                // OpenDatabase gives the main status revision and InsertVector the core status
                // revision. Each falls back to 0 when there is no connection or no reply.
                SyncCardManager.Instance.SyncCardFirmwareUpdater.NavigateLine =
                    OpenDatabase();
                SyncCardManager.Instance.SyncCardCoreFirmwareUpdater.ReplaceControl =
                    InsertVector();

                FindDrive.WriteMidiTimecodeEnableToEeprom(
                    MidiTimeCodeEnableDisable.Disable);

                // The message codes mapped here are 128 to 139, 141, 144, 145, 147, 240 and 255.
                // Several match the reply codes requests wait on: 128 for request 32, 129 for 33,
                // 135 for 39, 139 for 43, 240 for 112 and 116, and 255 for 114 and 115.
                activeManager.ReplaceDockingPane(128,
                    ReducePackage);
                activeManager.ReplaceDockingPane(129,
                    SelectDomain);
                activeManager.ReplaceDockingPane(130,
                    CloseDisk.ProcessGpioData);
                activeManager.ReplaceDockingPane(131,
                    FindDrive.ViewCommand);
                activeManager.ReplaceDockingPane(
                    132, FindDrive.CloseDisk);
                activeManager.ReplaceDockingPane(133,
                    FindDrive.DisconnectEmulator);
                activeManager.ReplaceDockingPane(
                    134, FindDrive.FindDrive);
                activeManager.ReplaceDockingPane(135,
                    DeployDrive);
                activeManager.ReplaceDockingPane(136,
                    FindDrive.AddDeployment);
                activeManager.ReplaceDockingPane(
                    137, FindDrive.GenerateImage);
                activeManager.ReplaceDockingPane(
					138, DisconnectEmulator.ListPane);
                activeManager.ReplaceDockingPane(139,
                    GenerateActivator);
                activeManager.ReplaceDockingPane(
                    141, DisconnectEmulator.CheckSelection);
                activeManager.ReplaceDockingPane(
                    144, FindDrive.BuildActivator);
                activeManager.ReplaceDockingPane(145,
                    ClearForm);
                activeManager.ReplaceDockingPane(147,
                    FindDrive.DisposeRegistry);
                activeManager.ReplaceDockingPane(240,
                    PrintPane);

                activeManager.ReplaceDockingPane(255,
                    PrintDrive);

                // The warning flag is set only after every handler is mapped. Codes that arrive
                // before this point produce no warning.
                activeManager.WarnOnUnhandledMessage = true;

                FindDrive.SendTimecodeSource(SyncCardConstants.DefaultTimecodeSource);
            }
        }

        /// <summary>
        /// Reads the core status with AddToolbar. Status 2 is what the traces call main program
        /// mode and 255 means no reply. A card already at 2 is reset first and then re-read. A
        /// status other than 2 gets one attempt to enable the mode, then a reset, an enable and a
        /// final check. The result is true only if the core status and then the main status both
        /// read 2.
        /// </summary>
        internal static bool GenerateImage(
            AspectInfoConditionInfo activeManager)
        {
            ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Verbose, 0,
                "StartSyncCard: Getting core status");

            var coreStatus = AddToolbar(activeManager);

            // Example: a first read of 0 skips this reset. The second read of 0 is logged only at
            // verbose level, and if ConnectFunction succeeds the re-read gives 2, so the recovery
            // block below is skipped.
            if (coreStatus == 2)
            {
                ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Warning, 0,
                    "StartSyncCard: Resetting card as in main program mode at startup.");

                if (!HideDisk(activeManager))
                {
                    ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Error, 0,
                        "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                // The pause gives the card time to restart before its status is read again.
                Thread.Sleep(1000);
            }

            // We should now be in some other state.
            coreStatus = AddToolbar(activeManager);

            if (coreStatus != 2)
            {
                ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Verbose, 0,
                    String.Format("StartSyncCard: Card in mode {0} not main program. "
                    + "Trying to enter main program mode.", coreStatus));

                // Only 0 is treated as an expected status besides 2. Any other value, including
                // 255 when no reply came, is logged as an error before the enable attempt.
                if (coreStatus != 0)
                {
                    ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Error, 0,
                        String.Format("StartSyncCard: Sync card in mode {0} when discovered.",
                        coreStatus));
                }

                // A failed enable is not fatal here. coreStatus keeps its old value, so the block
                // below takes over and resets the card.
                if (!ConnectFunction(activeManager))
                {
                    ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Error, 0,
                        "StartSyncCard: Failed to enable main program mode. "
                        + "Will try resetting card.");
                }
                else
                {
                    coreStatus = AddToolbar(activeManager);
                    ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Verbose, 0,
                        String.Format("StartSyncCard: Status is {0} after enabling main program mode.",
                        coreStatus));
                }
            }

            // Sanity check.
            if (coreStatus != 2)
            {
                ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Error, 0,
                    String.Format("StartSyncCard: Resetting card as not in main program mode (in mode {0}).",
                    coreStatus));

                // A failed reset request ends startup at once, because without a reset the enable
                // below has no clean state to start from.
                if (!HideDisk(activeManager))
                {
                    ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Error, 0,
                        "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                Thread.Sleep(1000);

                ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Verbose, 0,
                    "StartSyncCard: Enabling main program mode");

                if (!ConnectFunction(activeManager))
                {
                    ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Error, 0,
                        "StartSyncCard: Failed trying to enable main program mode after reset.");
                    return false;
                }

                coreStatus = AddToolbar(activeManager);

                if (coreStatus != 2)
                {
                    ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Error, 0,
                        String.Format("StartSyncCard: Sync card not in Main Program mode after reset. Mode is {0}",
                        coreStatus));
                    return false;
                }
            }

            ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Verbose, 0,
                "StartSyncCard: Getting main status.");

            // The main status comes from RebuildBookmark. It gives 255 when the connection's
            // NavigatePackage is true, so startup fails in that state even though the core status
            // read 2.
            var mainStatus = ReplaceDockingPane(activeManager);

            if (mainStatus != 2)
            {
                ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Error, 0,
                    "StartSyncCard: Sync card not in Main Program mode when requesting main status.");
                return false;
            }

            ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Information, 0,
                "StartSyncCard: Started OK...");

            return true;
        }

        /// <summary>
        /// Resets the card and asks it to enter download mode. On success, lastContainer stays
        /// true, so normal traffic stays blocked until PrintCommand clears it. On failure the flag
        /// is cleared and normal mode is restored.
        /// </summary>
        private bool DisposeRegistry()
        {
            lock (previousNames)
            {
                var d = filterSet;
                if (d == null)
                {
                    activeManager.TraceEvent(TraceEventType.Error, 0,
                        "EnterFirmwareUpdateMode: Connection null.");
                    return false;
                }

                // The reset is requested before lastContainer is set, because HideDisk does not
                // consult the flag but does refuse while the connection's NavigatePackage is true.
                HideDisk();

                // Because the lock is reentrant, code on this thread that runs while the lock is
                // held, such as the progress handler in RegisterAddin, still sees the flag and is
                // refused.
                lastContainer = true;

                d.OpenDatabase();

                // Wait for the card to reset.
                Thread.Sleep(2000);

                // Request 114 has an empty payload and its reply is taken under code 255. Only a
                // reply whose first payload byte is 1 counts as success, and the reply is returned
                // on both the success and the rejection branch.
                var mode = SyncCardTxMessage.Allocate(114);
                mode.End();
                SyncCardRxMessage response = d.InsertVector(mode, 255);
                SyncCardTxMessage.Return(mode);

                if (response != null)
                {
                    if ((response.PayloadBuffer != null)
                        && (response.PayloadLength > 0)
                        && (response.PayloadBuffer[0] == 1))
                    {
                        SyncCardRxMessage.Return(response);
                        return true;
                    }

                    SyncCardRxMessage.Return(response);
                    activeManager.TraceEvent(TraceEventType.Error, 0,
                        "EnterFirmwareUpdateMode: Bad response to download mode request.");
                }
                else
                {
                    activeManager.TraceEvent(TraceEventType.Error, 0,
                        "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
                }

                // The failure path restores normal operation in the same order PrintCommand uses:
                // the connection's ReduceIcon, then clearing the flag, then ConnectFunction to
                // re-enable main program mode.
                d.ReduceIcon();

                lastContainer = false;

                ConnectFunction();

                return false;
            }
        }

        /// <summary>
        /// Ends a download with request 116, taking the reply under code 240. The reply is read as
        /// a big-endian revision, a big-endian build date and a status byte, the same 5-byte layout
        /// NavigatePackage reads. Any reply gives true whatever its status byte holds. The teardown
        /// runs whether or not a reply arrived.
        /// </summary>
        private bool PrintCommand()
        {
            lock (previousNames)
            {
                var d = filterSet;
                if (d == null)
                {
                    activeManager.TraceEvent(TraceEventType.Error, 0,
                        "FinishProgramDownload: Connection null.");
                    return false;
                }

                var result = false;

                var finish = SyncCardTxMessage.Allocate(116);
                finish.End();

                var response = d.InsertVector(finish, 240);
                SyncCardTxMessage.Return(finish);

                if (response != null)
                {
                    var revision = response.GetUShortBigEndian();
                    var buildDate = response.GetUShortBigEndian();
                    var status = response.GetByte();

                    SyncCardRxMessage.Return(response);

                    activeManager.TraceEvent(TraceEventType.Information, 0,
                        "FinishProgramDownload: Core status after download for " +
                        String.Format("{0}: Revision:{1:x} Build date:{2:x}",
                        d.Serial, revision, buildDate) +
                        String.Format(" Status:{0:x}", status));

                    result = true;
                }

                // This teardown clears lastContainer on every path that reaches it, so
                // PrintCommand is what reopens normal traffic after a successful DisposeRegistry.
                d.ReduceIcon();

                lastContainer = false;

                ConnectFunction();

                return result;
            }
        }

        /// <summary>
        /// Uploads a firmware file in 16-byte chunks under the lock, raising progress events along
        /// the way. It returns false on a read error, a file over 131072 bytes (128 KiB), or a
        /// failure to enter download mode. A bad per-chunk ack stops the upload and the update is
        /// reported as failed. Otherwise the final result comes from PrintCommand.
        /// </summary>
        internal bool RegisterAddin(string activeManager, EventHandler<ProcessAttributeConditionInfo> wrapperSet)
        {
            lock (previousNames)
            {
                var d = filterSet;
                if (d == null)
                {
                    ActivityManagerConditionInfo.activeManager.
                        TraceEvent(TraceEventType.Error, 0,
                        "FirmwareUpdate: Connection null.");
                    return false;
                }

                ActivityManagerConditionInfo.activeManager.TraceEventAlways(TraceEventType.Information, 0,
                    String.Format("SyncCard: FirmwareUpdate: Starting update firmware from file \"{0}\"", activeManager));

                byte[] update;

                try
                {
                    // Any exception while reading, such as a missing file, is caught and logged,
                    // and the method returns false without touching the card.
                    update = System.IO.File.ReadAllBytes(activeManager);
                }
                catch (Exception exception)
                {
                    ActivityManagerConditionInfo.activeManager.
                        TraceEvent(TraceEventType.Error, 0,
                        String.Format("FirmwareUpdate: Reading firmware file failed with {0}", exception));

                    return false;
                }

                var addDisk = false;

                ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Information, 0,
                    String.Format("FirmwareUpdate: Read in {0} bytes", update.Length));

                // The limit is inclusive, so a 131072-byte file is accepted. An empty file also
                // passes: the loop then runs zero times and PrintCommand alone decides the result.
                if (update.Length <= 131072)
                {
                    ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Information, 0,
                        "FirmwareUpdate: The firmware looks OK");

                    // DisposeRegistry takes the same lock this method already holds. Monitor locks
                    // are reentrant, so the call does not block.
                    if (DisposeRegistry())
                    {
                        ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Information, 0,
                            "FirmwareUpdate: Entered download mode OK... Sending data...");

                        var position = 0;
                        var ackFailed = false;

                        while (position < update.Length)
                        {
                            // Each chunk is at most 16 bytes. For example, a 40-byte file goes out
                            // as chunks of 16, 16 and 8 at positions 0, 16 and 32, and the byte
                            // cast always fits because the length never exceeds 16.
                            var length = update.Length - position;

                            if (length > 16)
                            {
                                length = 16;
                            }

                            var pack = SyncCardTxMessage.Allocate(115);
                            pack.AddBuffer(update, position, (byte)length);
                            pack.End();

                            ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Verbose, 0,
                                String.Format("FirmwareUpdate: Send data position:{0} length:{1}", position, length)
                                + String.Format(" data:{0}", pack));

                            // The tick count taken before the request is used only to log how long
                            // the ack took.
                            var tick = System.Environment.TickCount;

                            var response = d.InsertVector(pack, 255);
                            SyncCardTxMessage.Return(pack);

                            if (response == null)
                            {
                                ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Error, 0,
                                    String.Format("FirmwareUpdate: Failed to get data ack at position:{0}", position) +
                                    String.Format(" length:{0}", length));
                            }
                            else if (response.PayloadLength == 0)
                            {
                                ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Error, 0,
                                    String.Format("FirmwareUpdate: Got empty data ack at position:{0} ", position) +
                                    String.Format("length:{0}", length));
                            }
                            else if (response.PayloadBuffer[0] != 1)
                            {
                                ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Error, 0,
                                    "FirmwareUpdate: Unexpected data ack value:" +
                                    String.Format("{0:x} at position:{1} ", response.PayloadBuffer[0], position)
                                    + String.Format("length:{0}", length));
                            }
                            else if (response.PayloadBuffer[0] == 1)
                            {
                                ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Verbose, 0,
                                    String.Format("FirmwareUpdate: Got ack for position:{0}", position) +
                                    String.Format(" length:{0} after {1}", length,
                                    System.Environment.TickCount - tick));
                            }

                            // The if chain above only logs. The stop decision is made here, and
                            // the short-circuit reads PayloadBuffer[0] only when a reply exists
                            // and is not empty.
                            ackFailed = response == null || response.PayloadLength == 0
                                        || response.PayloadBuffer[0] != 1;
                            if (response != null)
                            {
                                SyncCardRxMessage.Return(response);
                            }

                            if (ackFailed)
                            {
                                break;
                            }

                            // Position advances only after a good ack, so each progress report
                            // counts acknowledged bytes. For the 40-byte example the handler sees
                            // 40, 80 and 100 percent.
                            position += length;

                            if (wrapperSet != null)
                            {
                                // The progress handler runs on this thread while the lock is held.
                                // Any send it makes on this instance re-enters the lock and is
                                // refused because lastContainer is still set.
                                wrapperSet(this,
                                    new ProcessAttributeConditionInfo
                                    {
                                        ProgressPercent = (int)(position / (float)update.Length * 100)
                                    });
                            }

                            // Give the card a chance to program the flash.
                            Thread.Sleep(10);
                        }

                        ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Information, 0,
                            "FirmwareUpdate: All data sent.");

                        // PrintCommand runs first, even after a failed ack, so the card always
                        // leaves download mode and the flag is cleared. A failed ack then forces
                        // the result to false.
                        addDisk = PrintCommand() && !ackFailed;
                        if (addDisk)
                        {
                            ActivityManagerConditionInfo.activeManager.TraceEventAlways(TraceEventType.Information, 0,
                                "FirmwareUpdate: Programming finished OK.");
                        }
                        else
                        {
                            ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Error, 0,
                                "FirmwareUpdate: Programming failed to finish...");
                        }
                    }
                    else
                    {
                        ActivityManagerConditionInfo.activeManager.
                            TraceEvent(TraceEventType.Error, 0,
                            "FirmwareUpdate: Failed to put card into download mode.");
                    }
                }
                else
                {
                    ActivityManagerConditionInfo.activeManager.
                        TraceEvent(TraceEventType.Error, 0,
                        "FirmwareUpdate: Firmware longer than 128k so not programming...");
                }

                return addDisk;
            }
        }

        /// <summary>
        /// Sends main status request 32 and takes the reply under code 128. It is skipped when the
        /// connection's NavigatePackage is true. Every out value is assigned on each path, with
        /// revision 0, build date 0 and status 255 on failure, so the status matches the failure
        /// value used elsewhere.
        /// </summary>
        private static bool RebuildBookmark(AspectInfoConditionInfo activeManager,
            out ushort wrapperSet, out ushort outputDisposed, out byte optionsCollection)
        {
            if (!activeManager.NavigatePackage)
            {
                var q = SyncCardTxMessage.Allocate(32);
                q.End();

                var response = activeManager.InsertVector(q, 128);
                SyncCardTxMessage.Return(q);

                if (response != null)
                {
                    wrapperSet = response.GetUShortBigEndian();
                    outputDisposed = response.GetUShortBigEndian();
                    optionsCollection = response.GetByte();

                    SyncCardRxMessage.Return(response);
                    return true;
                }
            }

            wrapperSet = 0;
            outputDisposed = 0;
            optionsCollection = 255;
            return false;
        }

        /// <summary>
        /// Returns the main status byte, or 255 when no reply came. The value is the same as the
        /// failure default RebuildBookmark already sets.
        /// </summary>
        private static byte ReplaceDockingPane(AspectInfoConditionInfo activeManager)
        {
            ushort revision;
            ushort buildDate;
            byte status;

            if (RebuildBookmark(activeManager,
                out revision, out buildDate, out status))
            {
                return status;
            }

            return 255;
        }

        /// <summary>
        /// Returns the main status revision under the lock. It gives 0 both without a connection
        /// and without a reply, so a real revision of 0 cannot be told apart from a failure.
        /// </summary>
        public ushort OpenDatabase()
        {
            lock (previousNames)
            {
                var d = filterSet;
                if (d == null)
                {
                    activeManager.TraceEvent(TraceEventType.Error, 0,
                        "RequestMainStatusVersion: Connection null.");
                    return 0;
                }

                ushort revision;
                ushort buildDate;
                byte status;

                if (RebuildBookmark(d, out revision, out buildDate, out status))
                {
                    return revision;
                }

                return 0;
            }
        }

        /// <summary>
        /// Prints revision and build date as four hex digits and status as two, for example Rev
        /// 0x012a. Nothing is printed when there is no reply.
        /// </summary>
        public void ReduceIcon()
        {
            lock (previousNames)
            {
                var d = filterSet;
                if (d == null)
                {
                    activeManager.TraceEvent(TraceEventType.Error, 0,
                        "ShowMainStatus: Connection null.");
                    return;
                }

                ushort revision;
                ushort buildDate;
                byte status;

                if (RebuildBookmark(d, out revision, out buildDate, out status))
                {
                    Console.WriteLine(String.Format(
                        "GetMainStatus for {0}: Rev 0x{1:x4} Build 0x{2:x4} " +
                        "Status 0x{3:x2}", d.Serial, revision, buildDate, status));
                }
            }
        }

        /// <summary>
        /// Sends core status request 112 and takes the reply under code 240. Unlike
        /// RebuildBookmark, it does not check the connection's NavigatePackage, and its failure
        /// default for status is 0 instead of 255.
        /// </summary>
        private static bool NavigatePackage(
            AspectInfoConditionInfo activeManager,
            out ushort wrapperSet, out ushort outputDisposed, out byte optionsCollection)
        {
            wrapperSet = 0;
            outputDisposed = 0;
            optionsCollection = 0;

            var r = SyncCardTxMessage.Allocate(112);
            r.End();

            var response = activeManager.InsertVector(r, 240);
            SyncCardTxMessage.Return(r);

            if (response != null)
            {
                wrapperSet = response.GetUShortBigEndian();
                outputDisposed = response.GetUShortBigEndian();
                optionsCollection = response.GetByte();

                SyncCardRxMessage.Return(response);
                return true;
            }

            return false;
        }

        /// <summary>
        /// A missing reply maps to 255 here rather than to NavigatePackage's default of 0. Without
        /// this, GenerateImage would take a silent card for status 0.
        /// </summary>
        private static byte AddToolbar(AspectInfoConditionInfo activeManager)
        {
            ushort revision;
            ushort buildDate;
            byte status;

            if (NavigatePackage(activeManager,
                out revision, out buildDate, out status))
            {
                ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Verbose, 0,
                    String.Format("RequestCoreStatusStatus: Got status {0}", status));

                return status;
            }

            return 255;
        }

        /// <summary>
        /// Returns the core status revision under the lock, with 0 meaning no connection or no
        /// reply. AddDeployment stores this value in the core firmware updater.
        /// </summary>
        private ushort InsertVector()
        {
            lock (previousNames)
            {
                var d = filterSet;
                if (d == null)
                {
                    activeManager.TraceEvent(TraceEventType.Error, 0,
                        "RequestCoreStatusVersion: Connection null.");
                    return 0;
                }

                ushort revision;
                ushort buildDate;
                byte status;

                if (NavigatePackage(d,
                    out revision, out buildDate, out status))
                {
                    activeManager.TraceEvent(TraceEventType.Verbose, 0,
                        String.Format("RequestCoreStatusVersion: Got version {0}", revision));

                    return revision;
                }
                return 0;
            }
        }


        /// <summary>
        /// Prints the core status fields in unpadded hex. It gives no output when the card does not
        /// reply.
        /// </summary>
        public void NavigateSymbol()
        {
            lock (previousNames)
            {
                var d = filterSet;
                if (d == null)
                {
                    activeManager.TraceEvent(TraceEventType.Error, 0,
                        "ShowCoreStatus: Connection null.");
                    return;
                }

                ushort revision;
                ushort buildDate;
                byte status;

                if (NavigatePackage(d,
                    out revision, out buildDate, out status))
                {
                    Console.WriteLine(String.Format(
                        "GetCoreStatus for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}",
                        d.Serial, revision, buildDate, status));
                }
            }
        }

        /// <summary>
        /// Sends reset request 117 with Send and waits for no reply, so true only reports the
        /// result of that send. It refuses when the connection is null or the connection's
        /// NavigatePackage is true.
        /// </summary>
        private static bool HideDisk(AspectInfoConditionInfo activeManager)
        {
            if (activeManager == null)
            {
                ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Error, 0,
                    "ResetCard: Connection null.");
                return false;
            }

            if (activeManager.NavigatePackage)
            {
                ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Error, 0,
                    "ResetCard: Cannot reset because updating firmware.");
                return false;
            }

            var drive = SyncCardTxMessage.Allocate(117);
            drive.End();

            var added = activeManager.Send(drive);
            SyncCardTxMessage.Return(drive);

            return added;
        }

        /// <summary>
        /// This instance form takes the lock but does not consult lastContainer, which lets
        /// DisposeRegistry reset the card as part of entering download mode.
        /// </summary>
        public bool HideDisk()
        {
            lock (previousNames)
            {
                return HideDisk(filterSet);
            }
        }

        /// <summary>
        /// Sends request 8 without awaiting a reply. It gives false when there is no connection or
        /// when lastContainer blocks traffic.
        /// </summary>
        public bool ListDirectory()
        {
            lock (previousNames)
            {
                if (filterSet == null)
                {
                    activeManager.TraceEvent(TraceEventType.Error, 0,
                        "ResetEeprom: Connection null.");
                    return false;
                }

                if (!lastContainer)
                {
                    var d = SyncCardTxMessage.Allocate(8);
                    d.End();

                    var added = filterSet.Send(d);
                    SyncCardTxMessage.Return(d);

                    return added;
                }

                return false;
            }
        }

        /// <summary>
        /// Sends request 113 and then sleeps one second whatever Send returned, so callers read the
        /// status only after the delay. When called through the instance wrapper, the lock stays
        /// held for that second.
        /// </summary>
        private static bool ConnectFunction(AspectInfoConditionInfo activeManager)
        {
            if (activeManager == null)
            {
                ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Error, 0,
                    "EnableMainProgram: Connection null.");
                return false;
            }

            if (!activeManager.NavigatePackage)
            {
                var d = SyncCardTxMessage.Allocate(113);
                d.End();

                var added = activeManager.Send(d);
                SyncCardTxMessage.Return(d);

                Thread.Sleep(1000);

                return added;
            }

            return false;
        }

        public bool ConnectFunction()
        {
            lock (previousNames)
            {
                return ConnectFunction(filterSet);
            }
        }

        /// <summary>
        /// Sends request 33 with a one-byte parameter and takes the reply under code 129. The
        /// payload is copied into a new array of exactly PayloadLength bytes before Return, so the
        /// caller's data stays valid afterwards. An empty payload still gives true with an empty
        /// array.
        /// </summary>
        private bool NavigateClient(
            byte activeManager, out byte[] wrapperSet)
        {
            lock (previousNames)
            {
                wrapperSet = null;

                var d = filterSet;
                if (d == null)
                {
                    ActivityManagerConditionInfo.activeManager.TraceEvent(TraceEventType.Error, 0,
                        "GetConfigData: Connection null.");
                    return false;
                }

                if (!lastContainer)
                {
                    var m = SyncCardTxMessage.Allocate(33);
                    m.AddByte(activeManager);
                    m.End();

                    var msg = d.InsertVector(m, 129);
                    SyncCardTxMessage.Return(m);

                    if (msg != null)
                    {
                        Console.WriteLine("Got config data {0}", msg);

                        wrapperSet = new byte[msg.PayloadLength];
                        Array.Copy(msg.PayloadBuffer, wrapperSet, msg.PayloadLength);

                        SyncCardRxMessage.Return(msg);
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Sends request 7 without awaiting a reply. It follows the same null and lastContainer
        /// rules as ListDirectory.
        /// </summary>
        public bool JoinIcon()
        {
            lock (previousNames)
            {
                if (filterSet == null)
                {
                    activeManager.TraceEvent(TraceEventType.Error, 0,
                        "ResetErrorFlag: Connection null.");
                    return false;
                }

                if (!lastContainer)
                {
                    var f = SyncCardTxMessage.Allocate(7);
                    f.End();

                    var added = filterSet.Send(f);
                    SyncCardTxMessage.Return(f);

                    return added;
                }

                return false;
            }
        }

        /// <summary>
        /// Sends request 39 and takes the reply under code 135. The first payload byte is printed
        /// as the error number and the remaining bytes are decoded with Encoding.Default. For
        /// example, a 5-byte payload gives a number and a 4-byte text, and a 1-byte payload gives
        /// an empty string.
        /// </summary>
        public void DisableSymbol()
        {
            lock (previousNames)
            {
                var d = filterSet;
                if (d == null)
                {
                    activeManager.TraceEvent(TraceEventType.Error, 0,
                        "RequestErrorMessage: Connection null.");
                    return;
                }

                if (!lastContainer)
                {
                    var e = SyncCardTxMessage.Allocate(39);
                    e.End();

                    Console.WriteLine("Send request last error message {0}", e);

                    var msg = d.InsertVector(e, 135);
                    SyncCardTxMessage.Return(e);

                    if (msg != null)
                    {
                        Console.WriteLine("Got last error message {0}", msg);

                        if (msg.PayloadLength > 0)
                        {
                            var s = new byte[msg.PayloadLength - 1];
                            Array.Copy(msg.PayloadBuffer, 1, s, 0, msg.PayloadLength - 1);
                            Console.WriteLine("  Error {0} \"{1}\"",
                                msg.PayloadBuffer[0], System.Text.Encoding.Default.GetString(s));
                        }

                        SyncCardRxMessage.Return(msg);
                    }
                    else
                    {
                        activeManager.TraceEvent(TraceEventType.Error, 0,
                            "RequestErrorMessage: failed to get last error message.");
                    }
                }
            }
        }

        /// <summary>
        /// Sends request 43 and takes the reply under code 139. The first byte is printed as eight
        /// binary digits, for example 5 as 00000101. Each flag is reported true when any bit of its
        /// mask is set.
        /// </summary>
        public void ConnectMenu()
        {
            lock (previousNames)
            {
                var d = filterSet;
                if (d == null)
                {
                    activeManager.TraceEvent(TraceEventType.Error, 0,
                        "RequestGeneralStatusData: Connection null.");
                    return;
                }

                if (!lastContainer)
                {
                    var r = SyncCardTxMessage.Allocate(43);
                    r.End();

                    var msg = d.InsertVector(r, 139);
                    SyncCardTxMessage.Return(r);

                    if (msg != null)
                    {
                        Console.WriteLine("Got general status byte {0}",
                            Convert.ToString(msg.PayloadBuffer[0], 2).PadLeft(8, '0'));

                        Console.WriteLine("Video Syncs: {0}", (
                            msg.PayloadBuffer[0] &
                            ((byte)GeneralStatusDataMask.GENSTAT_VIDEO_SYNCS_RUNNING)) >= 1);

                        Console.WriteLine("Receiving MIDI Information: {0}", (
                            msg.PayloadBuffer[0] &
                            ((byte)GeneralStatusDataMask.GENSTAT_MIDI_PORTS)) >= 1);

                        SyncCardRxMessage.Return(msg);
                    }
                    else
                    {
                        activeManager.TraceEvent(TraceEventType.Error, 0,
                            "RequestGeneralStatusData: failed to get status data.");
                    }
                }
            }
        }

        /// <summary>
        /// Reads two config blocks through NavigateClient, with parameter 0 and then 48, and prints
        /// the first four bytes of each with the value meanings given in the labels. It stops at
        /// the first failed read, so the MIDI block is never requested if the first read fails.
        /// </summary>
        public void CheckStore()
        {
            byte[] data;

            if (!NavigateClient(0, out data))
            {
                Console.WriteLine("Unable to get config data for {0}", wrapperHeader);
                return;
            }

            Console.WriteLine("Config Data:");

            Console.WriteLine(String.Format("Data offset 0x{0:x02} ({1})", data[0], data[0]));
            Console.WriteLine("Generator Standard: {0} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)",
                data[1]);
            Console.WriteLine("Current Master Machine: {0} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)",
                data[2]);
            Console.WriteLine("Timecode Generator Ref: {0} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)",
                data[3]);

            Console.WriteLine();

            if (!NavigateClient(48, out data))
            {
                Console.WriteLine("Unable to get MIDI config data");
                return;
            }

            Console.WriteLine("MIDI config data:");
            Console.WriteLine(String.Format("Data offset 0x{0:x02} ({1})", data[0], data[0]));
            Console.WriteLine("Controller/Device: {0} (0 = Device, 1 = Controller)",
                data[1]);
            Console.WriteLine("MTC Enable: {0} (0 = Off, 1 = MTC On)", data[2]);
            Console.WriteLine("Full Position: {0} (0 = MTC Full, 1 = MTC Locate)", data[3]);
        }

        /// <summary>
        /// Progress is reported only after each acknowledged chunk and truncated to an int, so the
        /// value runs from 0 to 100. For a 131072-byte file, the first report is 0 because 16 of
        /// 131072 bytes is about 0.01 percent.
        /// </summary>
        public class ProcessAttributeConditionInfo : EventArgs
        {
            private int activeManager;

            public ProcessAttributeConditionInfo()
            {
            }

            public int ProgressPercent
            {
                get { return activeManager; }
                set { activeManager = value; }
            }
        }

        public event EventHandler<CurrentMainStatusEventArgs> windowHeader;
        /// <summary>
        /// Handlers below return messages of the wrong length to the pool and drop them. A message
        /// is returned only after its event args have been built from the payload, so the args
        /// must not depend on the buffer after Return.
        /// </summary>
        void ReducePackage(SyncCardRxMessage activeManager)
        {
            if (activeManager.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(activeManager);
                return;
            }

            var args = new CurrentMainStatusEventArgs(activeManager.PayloadBuffer);
            SyncCardRxMessage.Return(activeManager);

            // With no subscriber the message is still consumed and returned, and nothing else
            // happens.
            windowHeader?.Invoke(this, args);
        }

        public event EventHandler<ConfigDataEventArgs> childContainer;
        /// <summary>
        /// Handles code 129 and accepts only 9-byte payloads. Any other length is dropped without
        /// an event.
        /// </summary>
        void SelectDomain(SyncCardRxMessage activeManager)
        {
            if (activeManager.PayloadLength != 9)
            {
                SyncCardRxMessage.Return(activeManager);
                return;
            }

            var args = new ConfigDataEventArgs(activeManager.PayloadBuffer);
            SyncCardRxMessage.Return(activeManager);

            childContainer?.Invoke(this, args);
        }

        public event EventHandler<LastErrorMessageEventArgs> linePosition;
        /// <summary>
        /// Handles code 135 and accepts any payload of at least one byte. Every accepted message is
        /// also traced at error level before the event is raised, whether or not anyone subscribes.
        /// </summary>
        void DeployDrive(SyncCardRxMessage activeManager)
        {
            if (activeManager.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(activeManager);
                return;
            }

            var m = new LastErrorMessageEventArgs(activeManager.PayloadBuffer);
            SyncCardRxMessage.Return(activeManager);

            ActivityManagerConditionInfo.activeManager.
                TraceEvent(TraceEventType.Error, 0,
                String.Format("ProcessLastErrorMessage got {0}", m));

            linePosition?.Invoke(this, m);
        }

        public event EventHandler<GeneralStatusDataEventArgs> activeLine;
        /// <summary>
        /// Handles code 139 and accepts exactly one byte, the same single status byte ConnectMenu
        /// prints in binary.
        /// </summary>
        void GenerateActivator(SyncCardRxMessage activeManager)
        {
            if (activeManager.PayloadLength != 1)
            {
                SyncCardRxMessage.Return(activeManager);
                return;
            }

            var args = new GeneralStatusDataEventArgs(activeManager.PayloadBuffer);
            SyncCardRxMessage.Return(activeManager);

            activeLine?.Invoke(this, args);
        }

        public event EventHandler<RawDataEventArgs> nextHandler;
        /// <summary>
        /// Handles code 145 and accepts any non-empty payload. The length is passed along with the
        /// buffer, unlike the fixed-size handlers, whose length is already known.
        /// </summary>
        void ClearForm(SyncCardRxMessage activeManager)
        {
            if (activeManager.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(activeManager);
                return;
            }

            var args = new RawDataEventArgs(activeManager.PayloadBuffer, activeManager.PayloadLength);
            SyncCardRxMessage.Return(activeManager);

            nextHandler?.Invoke(this, args);
        }

        public event EventHandler<CurrentCoreStatusEventArgs> reasonSet;
        /// <summary>
        /// Handles code 240 and requires 5 bytes: two 2-byte fields and one status byte, the layout
        /// NavigatePackage and PrintCommand read from their replies under the same code.
        /// </summary>
        void PrintPane(SyncCardRxMessage activeManager)
        {
            if (activeManager.PayloadLength != 5)
            {
                SyncCardRxMessage.Return(activeManager);
                return;
            }

            var args = new CurrentCoreStatusEventArgs(activeManager.PayloadBuffer);
            SyncCardRxMessage.Return(activeManager);

            reasonSet?.Invoke(this, args);
        }

        public event EventHandler<SystemCommandEventArgs> currentCaption;
        /// <summary>
        /// Handles code 255 and accepts exactly one byte. That is the same code under which
        /// DisposeRegistry and the firmware chunks take replies whose first byte must be 1.
        /// </summary>
        void PrintDrive(SyncCardRxMessage activeManager)
        {
            if (activeManager.PayloadLength != 1)
            {
                SyncCardRxMessage.Return(activeManager);
                return;
            }

            var args = new SystemCommandEventArgs(activeManager.PayloadBuffer);
            SyncCardRxMessage.Return(activeManager);

            currentCaption?.Invoke(this, args);
        }
    }
}
