using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using USBUtils;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.SolraLor.Domains;

namespace SyncCard
{
    /// <summary>
    /// Internal (not HTTP) command service
    /// </summary>
    public sealed class CommandServiceAspectToken : DeviceInvoker, TextFileProviderAspectToken
    {
        /// <summary>
        /// The maximum message size for the class
        /// </summary>
        public const int currentMessage = 12;

        /// <summary>
        /// The length of the wrappers to pas the push and pull commands.
        /// </summary>
        public const int wrapperLength = 12;
        private readonly AddinSetAspectToken pathCount;
        private readonly ContextQueueAspectToken childData;
        private readonly PartitionSetAspectToken sessionSet;

        private readonly object logCache = new object();

        private static readonly SeverityTraceSource variableMap = new SeverityTraceSource("SyncCard", true);

        private DockingPaneEventArgsAspectToken firstMessage;

        private bool lastWrapper = true;

        private bool currentKeywords;

        internal const string currentSession = "Internal";
        private readonly string handlerCache;

        /// <summary>
        /// Constructor who needs one
        /// </summary>
        /// <param name="queryID">Serial number of card</param>
        public CommandServiceAspectToken(string queryID)
        {
            handlerCache = queryID;
            pathCount = new AddinSetAspectToken(variableMap, this);
            childData = new ContextQueueAspectToken(variableMap, this);
            sessionSet = new PartitionSetAspectToken(variableMap, this);

            variableMap.TraceEvent(TraceEventType.Verbose, 0, "Created sync card {0} (Timecode port {1}, MIDI port {2})", handlerCache,
                CloseLine.TimecodePortUid, childData.PublishClient);
        }

        /// <summary>
        /// Destructor who needs one
        /// </summary>
        ~CommandServiceAspectToken()
        {
            // The finalizer closes the connection if it is still open. With no open connection,
            // closing only logs an error.
            CopyDeployment();
        }

        /// <summary>
        /// Gets the trace data object for the service.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get
            {
                return variableMap;
            }
        }

        /// <summary>
        /// Gets the GPI collector and router.
        /// </summary>
        internal AddinSetAspectToken LoadClient
        {
            get
            {
                return pathCount;
            }
        }

        /// <summary>
        /// Gets the MIDI service.
        /// </summary>
        internal ContextQueueAspectToken FreeSymbol
        {
            get
            {
                return childData;
            }
        }

        /// <summary>
        /// Gets the Timecode Service
        /// </summary>
        internal PartitionSetAspectToken CloseLine
        {
            get
            {
                return sessionSet;
            }
        }

        /// <summary>
        /// Is there a connection to the card.
        /// </summary>
        public bool FormatWindow
        {
            get
            {
                // A non-null connection is the only sign of being connected. It is set in the
                // connect handler and cleared on close.
                lock(logCache)
                    return firstMessage != null;
            }
        }

        public void UncheckLine()
        {
            pathCount.PublishClient.ChangeEmulator();
        }

        /// <summary>
        /// Does the actual sending using the serial protocol
        /// </summary>
        /// <param name="queryID">the message to send to the card</param>
        bool TextFileProviderAspectToken.DisposeBitmap(WindowTreeAspectToken queryID)
        {
            if(queryID == null)
                throw new ArgumentNullException("messageToSend");
            lock(logCache)
            {
                if(currentKeywords)
                    return false;
                // The send fails when the connection is absent or the firmware mask is set, rather
                // than throwing.
                return firstMessage != null && firstMessage.Exit(queryID);
            }
        }

        /// <summary>
        /// Does the actual sending using the serial protocol
        /// </summary>
        /// <param name="queryID">the message to send to the card</param>
        bool TextFileProviderAspectToken.ShowConfig(WindowTreeAspectToken queryID)
        {
            if(queryID == null)
                throw new ArgumentNullException("messageToSend");
            lock(logCache)
            {
                if(currentKeywords)
                    return false;
                return firstMessage != null && firstMessage.ExtractToolbar(queryID);
            }
        }

        /// <summary>
        /// Does the actual sending and waiting for response using the serial protocol
        /// </summary>
        /// <param name="queryID">the message to send to the card</param>
        /// <returns>The response from the card</returns>
        StreamTreeAspectToken TextFileProviderAspectToken.IncreaseNode(WindowTreeAspectToken queryID, byte activeFont)
        {
            if(queryID == null)
                throw new ArgumentNullException("messageToSend");
            lock(logCache)
            {
                if(currentKeywords)
                    return null;
                // Null covers a missing connection, a firmware update in progress, or no reply.
                return firstMessage == null ? null : firstMessage.SaveDialog(queryID, activeFont);
            }
        }

        /// <summary>
        /// Writes the state of the card to the console.
        /// </summary>
        public void FreeDatabase(string queryID)
        {
            Console.WriteLine("{0}Internal Frame Rates: {1}", queryID, PartitionSetAspectToken.JoinSymbol);
            Console.WriteLine("{0}Timecode Port UID: {1}", queryID, CloseLine.TimecodePortUid);
            Console.WriteLine("{0}MIDI Port UID: {1}", queryID, childData.PublishClient);
            Console.WriteLine("{0}Last Time: {1}", queryID, CloseLine.AttachPage);
            Console.WriteLine("{0}Current Frame Rate: {1}", queryID, CloseLine.CurrentFrameRate);
            Console.WriteLine("{0}Current Source: {1}", queryID, CloseLine.CurrentSource);
            Console.WriteLine("{0}Updating Firmware: {1}", queryID, currentKeywords);
            Console.WriteLine("{0}GPI States:", queryID);
            ToggleResource(queryID + "  ", pathCount.ReduceSelection.FormatActivator);
            Console.WriteLine("{0}GPO States:", queryID);
            ToggleResource(queryID + "  ", pathCount.PublishClient.FormatActivator);
            lock(logCache)
            {
                if(firstMessage == null)
                {
                    Console.WriteLine("{0}Connection: NOT CONNECTED", queryID);
                    return;
                }
                Console.WriteLine("{0}Connection:", queryID);
                firstMessage.ExtractTextFile(queryID + "  ");
            }
        }

        /// <summary>
        /// Print out the states of the data stream.
        /// </summary>
        /// <param name="queryID">Text to start each line with.</param>
        /// <param name="activeFont">Data stream.</param>
        private static void ToggleResource(string queryID, bool[] activeFont)
        {
            // Indexes are printed starting from 1.
            for(int i = 0;i < activeFont.Length;i++)
                Console.WriteLine("{0}[{1}]: {2}", queryID, i + 1, activeFont[i]);
        }

        /// <summary>
        /// Called when the text file provider has connected.
        /// </summary>
        internal void JoinResource(DockingPaneEventArgsAspectToken queryID)
        {
            lock(logCache)
            {
                firstMessage = queryID;
                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Connecting to sync card {0}",
                    QuoteAddin);
                variableMap.TraceEvent(TraceEventType.Verbose, 0, "Connecting to sync card {0}", QuoteAddin);
                // GPI data is requested before handlers are registered. Its reply comes back
                // through the request/response call, not through the handler for code 130.
                ReplaceOutline();
                pathCount.PublishClient.PublishOptions();
                // This block runs only on the first connection. The flag is cleared at the end, so
                // reconnects skip the initial frame-rate setup and the source switch.
                if(lastWrapper)
                    CloseLine.FreeDevice(MemoryAttributeAspectToken.activeFont);
                // Each number is a reply or message code from the card, mapped to the method that
                // decodes it. A code with no registration here is not routed to any handler in
                // this class.
                firstMessage.SelectIcon(128,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(CloneOutline));
                firstMessage.SelectIcon(129,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(UncheckAssembly));
                firstMessage.SelectIcon(130,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(pathCount.ReduceSelection.PublishServer));
                firstMessage.SelectIcon(131,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(CloseLine.DetachView));
                firstMessage.SelectIcon(132,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(CloseLine.EnableAspect));
                firstMessage.SelectIcon(133,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(CloseLine.UpdatePath));
                firstMessage.SelectIcon(134,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(CloseLine.JoinXmlFile));
                firstMessage.SelectIcon(135,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(ViewActivator));
                firstMessage.SelectIcon(136,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(CloseLine.CloneAddin));
                firstMessage.SelectIcon(137,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(CloseLine.EditSolution));
                firstMessage.SelectIcon(138,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(UnregisterTeltanex));
                firstMessage.SelectIcon(139,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(DetachPlugin));
                firstMessage.SelectIcon(141,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(childData.BatchBuildTemplate.HideSymbol));
                firstMessage.SelectIcon(144,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(CloseLine.DeployReference));
                firstMessage.SelectIcon(145,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(ViewToolbox));
                firstMessage.SelectIcon(147,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(ClearDisk));
                firstMessage.SelectIcon(240,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(UpdateProcess));
                firstMessage.SelectIcon(255,
                    new DockingPaneEventArgsAspectToken.XmlFileOptionsAspectToken(SortForm));
                if(lastWrapper)
                {
                    // The pause comes before the timecode source is set to the internal generator.
                    // It runs while the lock is held, so other callers wait for it.
                    Thread.Sleep(1000);
                    CloseLine.CurrentSource = TimecodeSourceNames.TimecodeSourceInternalGenerator;
                }
                lastWrapper = false;
            }
        }

        /// <summary>
        /// Used to disconnect when mDriver closes.
        /// </summary>
        internal void CopyDeployment()
        {
            lock(logCache)
            {
                if(firstMessage == null)
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0, "CloseSyncCard: Asked to close alread closed card.");
                    return;
                }
                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "CloseSyncCard: Closing sync card {0}",
                    firstMessage.UncheckEmulator);
                // The connection is shut down before the field is cleared, all under the lock, so
                // no send can use a half-closed connection.
                variableMap.TraceEvent(TraceEventType.Verbose, 0, "CloseSyncCard: Closing sync card {0}", firstMessage.UncheckEmulator);
                firstMessage.QuoteStub();
                firstMessage = null;
            }
        }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        internal string QuoteAddin
        {
            get
            {
                return handlerCache;
            }
        }

        /// <summary>
        ///     Does the work of starting up a card
        /// </summary>
        /// <param name="queryID">The service host to communicate with the Sync Card.</param>
        /// <returns>True if successful.</returns>
        internal static bool ListDialog(DockingPaneEventArgsAspectToken queryID)
        {
            variableMap.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting core status");
            var coreStatus = DisableTextFile(queryID);
            // Status 2 means main program mode. A card already running it at startup is still
            // reset first, so it always starts from a fresh boot.
            if(coreStatus == 2)
            {
                variableMap.TraceEvent(TraceEventType.Warning, 0, "StartSyncCard: Resetting card as in main program mode at statup.");
                if(!CleanEmulator(queryID))
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }
                // The status is read again after the pause because the reset changes the mode the
                // card reports.
                Thread.Sleep(1000); // Wait for card to restart.
            }
            coreStatus = DisableTextFile(queryID);
            if(coreStatus != 2)
            {
                variableMap.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Card in mode {0} not main program. Trying to enter main program mode.",
                    coreStatus);
                // A mode other than 0 or 2 is logged as an error, but the code still tries to
                // enter the main program.
                if(coreStatus != 0)
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0,
                        "StartSyncCard: Sync card in mode {0} when discovered.", coreStatus);
                }
                if(!CloseView(queryID))
                    variableMap.TraceEvent(TraceEventType.Error, 0,
                        "StartSyncCard: Failed to enable main program mode. Will try resetting card.");
                else
                {
                    Thread.Sleep(1000);
                    coreStatus = DisableTextFile(queryID);
                    variableMap.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Status is {0} after enabling main program mode.", coreStatus);
                }
            }
            // This is the fallback: a reset followed by a request for main program mode. Any
            // failure here is final and returns false.
            if(coreStatus != 2)
            {
                variableMap.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Resetting card as not in main program mode (in mode {0}).",
                    coreStatus);
                if(!CleanEmulator(queryID))
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }
                Thread.Sleep(1000);
                variableMap.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Enabling main program mode");
                if(!CloseView(queryID))
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed trying to enable main program mode after reset.");
                    return false;
                }
                Thread.Sleep(1000);
                coreStatus = DisableTextFile(queryID);
                if(coreStatus != 2)
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0,
                        "StartSyncCard: Sync card not in Main Program mode after reset. Mode is {0}", coreStatus);
                    return false;
                }
            }
            variableMap.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting main status.");
            // The main-program status request must also report 2. It uses a different request and
            // reply code from the boot-status check above.
            if(EnableRegistry(queryID) != 2)
            {
                variableMap.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Sync card not in Main Program mode when requesting main status.");
                return false;
            }
            variableMap.TraceEvent(TraceEventType.Information, 0, "StartSyncCard: Started OK...");
            return true;
        }

        /// <summary>
        /// Used to start the copy of new software.
        /// </summary>
        /// <returns>True if the card is reporting bootloader.</returns>
        private bool RemoveDockingPane()
        {
            lock(logCache)
            {
                if(firstMessage == null)
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Connection null.");
                    return false;
                }
                // The reset goes out before the flag is set, because the overload it calls takes
                // the lock again (re-entrant for this thread) and reads only the connection's own
                // state.
                CleanEmulator();
                // While this flag is set, every public command and the interface sends return
                // false or null. Only the firmware path keeps talking to the card until the finish
                // step, or a failed download-mode request, clears the flag.
                currentKeywords = true; // Mask off other requests.
                // Buffered data from before the reset is discarded so the download-mode reply is
                // not confused with older traffic.
                firstMessage.ShowDatabase(); // Clear out data buffers.
                // The wait gives the card time to restart after the reset before the download-mode
                // request is sent.
                Thread.Sleep(2000);
                var queryID = WindowTreeAspectToken.ReplaceDeployment(114);
                queryID.CloseEmulator();
                StreamTreeAspectToken activeFont = firstMessage.SaveDialog(queryID, 255);
                WindowTreeAspectToken.UncheckEmulator(queryID);
                if(activeFont != null)
                {
                    // Success needs a non-empty reply whose first byte is 1. Any other reply
                    // counts as failure.
                    bool accepted = activeFont.RemoveAssembly != null && activeFont.ConnectTreeNode > 0 && activeFont.RemoveAssembly[0] == 1;
                    StreamTreeAspectToken.UncheckEmulator(activeFont);
                    if(accepted)
                        return true;
                    variableMap.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Bad response to download mode request.");
                }
                else
                    variableMap.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
                currentKeywords = false;
                CloseView();
                return false;
            }
        }

        /// <summary>
        /// Used to finish the copy of new software.
        /// </summary>
        /// <returns>True if the card says ok</returns>
        private bool ClearWindow()
        {
            lock(logCache)
            {
                if(firstMessage == null)
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0, "FinishProgramDownload: Connection null.");
                    return false;
                }
                bool assigned = false;
                var queryID = WindowTreeAspectToken.ReplaceDeployment(116);
                queryID.CloseEmulator();
                StreamTreeAspectToken eventBlockageExemptInterface = firstMessage.SaveDialog(queryID, 240);
                WindowTreeAspectToken.UncheckEmulator(queryID);
                if(eventBlockageExemptInterface != null)
                {
                    int revisionLevel = eventBlockageExemptInterface.ReduceDomain();
                    int buildDate = eventBlockageExemptInterface.ReduceDomain();
                    byte status = eventBlockageExemptInterface.ViewCondition();
                    StreamTreeAspectToken.UncheckEmulator(eventBlockageExemptInterface);
                    variableMap.TraceEvent(TraceEventType.Information, 0,
                        "FinishProgramDownload: Core status after download for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}",
                        firstMessage.UncheckEmulator, revisionLevel, buildDate, status);
                    assigned = true;
                }
                // Received data is cleared before the mask is lifted, so ordinary handlers do not
                // see leftovers from the download.
                firstMessage.ToggleDevice(); // Clear the received data so we can handle the copy command.
                // The mask has to be cleared before the main-program request below. Otherwise that
                // request would still run while other commands stayed blocked.
                currentKeywords = false;
                CloseView();
                // The result reflects only whether the finish reply arrived. The main-program
                // request's outcome is not part of it.
                return assigned;
            }
        }

        /// <summary>
        /// Manages the actual update process.
        /// </summary>
        /// <param name="queryID">Filenames of new firmware file.</param>
        /// <param name="activeFont">Event handler to update.</param>
        /// <returns>Must be true if all worked well.</returns>
        internal bool CloneTreeNode(string queryID, EventHandler<DeviceManagerAspectToken> activeFont)
        {
            lock(logCache)
            {
                if(firstMessage == null)
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Connection null.");
                    return false;
                }
                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "SyncCard: FirmwareUpdate: Starting update firmware from file \"{0}\"", queryID);
                byte[] expectedLanguage;
                try
                {
                    expectedLanguage = File.ReadAllBytes(queryID);
                }
                catch(Exception ex)
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Reading firmware file failed with {0}", ex);
                    return false;
                }
                bool assigned = false;
                variableMap.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Read in {0} bytes", expectedLanguage.Length);
                // Images larger than 131072 bytes (128 KiB) are rejected before the card is
                // touched, so an oversized file never puts the card into download mode.
                if(expectedLanguage.Length <= 131072)
                {
                    variableMap.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: The firmware looks OK");
                    bool deployClient = RemoveDockingPane();
                    if(deployClient)
                    {
                        variableMap.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Entered download mode OK... Sending data...");
                        // The image goes out in chunks of at most 16 bytes, each acknowledged
                        // before the next is sent. For a 40-byte file the chunks are 16, 16 and 8
                        // bytes at offsets 0, 16 and 32.
                        const int languageSize = 16;
                        int copyAssignment = 0;
                        bool ackFailed = false;
                        while(copyAssignment < expectedLanguage.Length)
                        {
                            // The last chunk is whatever remains, so the loop ends exactly at the
                            // file length and never reads past the array.
                            int sessionProducer = expectedLanguage.Length - copyAssignment;
                            if(sessionProducer > languageSize)
                                sessionProducer = languageSize;
                            var dataEngine = WindowTreeAspectToken.ReplaceDeployment(115);
                            // The chunk length is cast to byte. This is lossless because it never
                            // exceeds 16.
                            dataEngine.ExitBuilder(expectedLanguage, copyAssignment, (byte)sessionProducer);
                            dataEngine.CloseEmulator();
                            variableMap.TraceEvent(TraceEventType.Verbose, 0, "FirmwareUpdate: Send data position:{0} length:{1} data:{2}", copyAssignment,
                                sessionProducer, dataEngine);
                            int requestVersion = Environment.TickCount;
                            StreamTreeAspectToken allowManagement = firstMessage.SaveDialog(dataEngine, 255);
                            WindowTreeAspectToken.UncheckEmulator(dataEngine);
                            // A missing or bad acknowledgement is logged and stops the transfer.
                            // The finish step still runs, but the update is reported as failed.
                            if(allowManagement == null)
                                variableMap.TraceEvent(TraceEventType.Error, 0,
                                    "FirmwareUpdate: Failed to get data ack at position:{0} length:{1}", copyAssignment, sessionProducer);
                            else
                            {
                                if(allowManagement.ConnectTreeNode == 0)
                                    variableMap.TraceEvent(TraceEventType.Error, 0,
                                        "FirmwareUpdate: Got empty data ack at position:{0} length:{1}", copyAssignment, sessionProducer);
                                else if(allowManagement.RemoveAssembly[0] != 1)
                                    variableMap.TraceEvent(TraceEventType.Error, 0,
                                        "FirmwareUpdate: Unexpected data ack value:{0:x} at position:{1} length:{2}", allowManagement.RemoveAssembly[0],
                                        copyAssignment, sessionProducer);
                                else
                                {
                                    variableMap.TraceEvent(TraceEventType.Verbose, 0, "FirmwareUpdate: Got ack for position:{0} length:{1} after {2}",
                                        copyAssignment, sessionProducer, Environment.TickCount - requestVersion);
                                }
                            }
                            ackFailed = allowManagement == null || allowManagement.ConnectTreeNode == 0 || allowManagement.RemoveAssembly[0] != 1;
                            if(allowManagement != null)
                                StreamTreeAspectToken.UncheckEmulator(allowManagement);
                            if(ackFailed)
                                break;
                            // The offset advances before progress is reported, so the final report
                            // is 100 percent. For example, 32 of 40 bytes gives (int)(0.8 * 100) =
                            // 80.
                            copyAssignment += sessionProducer;
                            if(activeFont != null)
                            {
                                activeFont(this, new DeviceManagerAspectToken {ProgressPercent = (int)(copyAssignment / (float)expectedLanguage.Length * 100.0f)});
                            } // Update GUI with progress
                            // A short pause between chunks spaces the requests out for the card.
                            Thread.Sleep(10);
                        } // Send the new software
                        variableMap.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: All data sent.");
                        // The finish step is called even if a chunk failed, but the update then
                        // counts as failed.
                        assigned = ClearWindow() && !ackFailed;
                        if(assigned)
                            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                                "SyncCard: FirmwareUpdate: Programming finished OK.");
                        else
                            variableMap.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Programming failed to finish...");
                    }
                    else
                        variableMap.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Failed to put card into download mode.");
                }
                else
                    variableMap.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Firmware longer than 128k so not programming...");
                return assigned;
            }
        }

        /// <summary>
        /// Does the work of getting the Main Program Status.
        /// </summary>
        /// <param name="queryID">The service host to communicate with the Sync Card.</param>
        /// <param name="activeFont">Returns the software revision of the main program.</param>
        /// <param name="sessionCache">Returns the build date of the main program.</param>
        /// <param name="uriHandle">Returns the status of the main program.</param>
        /// <returns>True if successful.</returns>
        private static bool DisconnectLine(DockingPaneEventArgsAspectToken queryID, out ushort activeFont, out ushort sessionCache, out byte uriHandle)
        {
            // While the connection itself reports a firmware update, no request is sent. The
            // outputs become 0, 0 and status 255, which callers treat as unknown.
            if(!queryID.QuoteDeployment)
            {
                var coreStatus = WindowTreeAspectToken.ReplaceDeployment(32);
                coreStatus.CloseEmulator();
                StreamTreeAspectToken mainStatus = queryID.SaveDialog(coreStatus, 128);
                WindowTreeAspectToken.UncheckEmulator(coreStatus);
                if(mainStatus != null)
                {
                    activeFont = mainStatus.ReduceDomain();
                    sessionCache = mainStatus.ReduceDomain();
                    uriHandle = mainStatus.ViewCondition();
                    StreamTreeAspectToken.UncheckEmulator(mainStatus);
                    return true;
                }
            } // If not updating firmware
            // The same defaults also apply when no reply arrives. That is why status 255 means
            // unknown and revision 0 means unknown to callers.
            activeFont = 0;
            sessionCache = 0;
            uriHandle = 255;
            return false;
        }

        /// <summary>
        /// Does the work of getting the Main Program Status.
        /// </summary>
        /// <param name="queryID">The service host to communicate with the Sync Card.</param>
        /// <returns>The status, 255 if unknown.</returns>
        private static byte EnableRegistry(DockingPaneEventArgsAspectToken queryID)
        {
            ushort revisionLevel, buildDate;
            byte status;
            if(DisconnectLine(queryID, out revisionLevel, out buildDate, out status))
                return status;
            return 255;
        }

        /// <summary>
        /// Does the work of getting the Main Program Status.
        /// </summary>
        /// <returns>The revision. 0 = unknown.</returns>
        public ushort ToggleDockingPane()
        {
            lock(logCache)
            {
                if(firstMessage == null)
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0, "RequestMainStatusVersion: Connection null.");
                    return 0;
                }
                ushort revisionLevel, buildDate;
                byte status;
                if(DisconnectLine(firstMessage, out revisionLevel, out buildDate, out status))
                    return revisionLevel;
            }
            return 0;
        }

        /// <summary>
        /// Writes a string of the main status to the console.
        /// </summary>
        public void UncheckStub()
        {
            lock(logCache)
            {
                if(firstMessage == null)
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0, "ShowMainStatus: Connection null.");
                    return;
                }
                ushort revisionLevel, buildDate;
                byte status;
                if(DisconnectLine(firstMessage, out revisionLevel, out buildDate, out status))
                {
                    string statusStr = string.Format("GetMainStatus for {0}: Rev 0x{1:x4} Build 0x{2:x4} Status 0x{3:x2}", firstMessage.UncheckEmulator,
                        revisionLevel, buildDate, status);
                    Console.WriteLine(statusStr);
                }
            }
        }

        /// <summary>
        /// Does the work of getting the Bootloader Status.
        /// </summary>
        /// <param name="queryID">The service host to communicate with the Sync Card.</param>
        /// <param name="activeFont">Returns the software revision of the bootloader.</param>
        /// <param name="sessionCache">Returns the build date of the bootloader.</param>
        /// <param name="uriHandle">Returns the status of the bootloader.</param>
        /// <returns>True if successful.</returns>
        private static bool RegisterRegistry(DockingPaneEventArgsAspectToken queryID, out ushort activeFont, out ushort sessionCache, out byte uriHandle)
        {
            // The outputs are zeroed first so they are defined even when no reply arrives. Status
            // 0 here is not a valid status, so callers must check the return value.
            activeFont = 0;
            sessionCache = 0;
            uriHandle = 0;
            var coreStatus = WindowTreeAspectToken.ReplaceDeployment(112);
            coreStatus.CloseEmulator();
            StreamTreeAspectToken bootStatus = queryID.SaveDialog(coreStatus, 240);
            WindowTreeAspectToken.UncheckEmulator(coreStatus);
            if(bootStatus != null)
            {
                activeFont = bootStatus.ReduceDomain();
                sessionCache = bootStatus.ReduceDomain();
                uriHandle = bootStatus.ViewCondition();
                StreamTreeAspectToken.UncheckEmulator(bootStatus);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does the work of getting the Bootloader Status.
        /// </summary>
        /// <param name="queryID">The service host to communicate with the Sync Card.</param>
        /// <returns>The status, 255 if unknown.</returns>
        private static byte DisableTextFile(DockingPaneEventArgsAspectToken queryID)
        {
            ushort revisionLevel, buildDate;
            byte status;
            if(RegisterRegistry(queryID, out revisionLevel, out buildDate, out status))
            {
                variableMap.TraceEvent(TraceEventType.Verbose, 0, "RequestCoreStatusStatus: Got status {0}", status);
                return status;
            }
            return 255;
        }

        /// <summary>
        /// Writes the Bootloader Status to the console.
        /// </summary>
        public void HideTreeNode()
        {
            lock(logCache)
            {
                if(firstMessage == null)
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0, "ShowCoreStatus: Connection null.");
                    return;
                }
                ushort revisionLevel, buildDate;
                byte status;
                if(RegisterRegistry(firstMessage, out revisionLevel, out buildDate, out status))
                {
                    Console.WriteLine("GetCoreStatus for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}", firstMessage.UncheckEmulator,
                        revisionLevel, buildDate, status);
                }
            }
        }

        /// <summary>
        /// Sends the reset request without waiting for a reply. The return value only says whether
        /// the send succeeded.
        /// </summary>
        private static bool CleanEmulator(DockingPaneEventArgsAspectToken queryID)
        {
            if(queryID == null)
            {
                variableMap.TraceEvent(TraceEventType.Error, 0, "ResetCard: Connection null.");
                return false;
            }
            // Reset is refused while the connection reports a firmware update. The firmware path
            // calls this just before it sets its own mask.
            if(queryID.QuoteDeployment)
            {
                variableMap.TraceEvent(TraceEventType.Error, 0, "ResetCard: Cannot reset because updating firmware.");
                return false;
            }
            var evtAccordion = WindowTreeAspectToken.ReplaceDeployment(117);
            evtAccordion.CloseEmulator();
            bool evtResult = queryID.Exit(evtAccordion);
            WindowTreeAspectToken.UncheckEmulator(evtAccordion);
            return evtResult;
        }

        /// <summary>
        /// Reset the card.
        /// </summary>
        public bool CleanEmulator()
        {
            // A null connection is handled inside the static overload, which logs and returns
            // false.
            lock(logCache)
                return CleanEmulator(firstMessage);
        }

        /// <summary>
        /// Tells the card to reset the EEPROM to factory default settings.
        /// </summary>
        public bool DetachCondition()
        {
            lock(logCache)
            {
                if(firstMessage == null)
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0, "ResetEeprom: Connection null.");
                    return false;
                }
                if(!currentKeywords) // Mask off other commands
                {
                    var @template = WindowTreeAspectToken.ReplaceDeployment(8);
                    @template.CloseEmulator();
                    bool publish = firstMessage.Exit(@template);
                    WindowTreeAspectToken.UncheckEmulator(@template);
                    return publish;
                }
            }
            return false;
        }

        /// <summary>
        /// Does the work of enabling the main program.
        /// </summary>
        /// <param name="queryID">The service host to communicate with the Sync Card.</param>
        /// <returns>True if successful.</returns>
        private static bool CloseView(DockingPaneEventArgsAspectToken queryID)
        {
            if(queryID == null)
            {
                variableMap.TraceEvent(TraceEventType.Error, 0, "EnableMainProgram: Connection null.");
                return false;
            }
            if(!queryID.QuoteDeployment) // If not updating firmware
            {
                var coreStatus = WindowTreeAspectToken.ReplaceDeployment(113);
                coreStatus.CloseEmulator();
                bool reset = queryID.Exit(coreStatus);
                WindowTreeAspectToken.UncheckEmulator(coreStatus);
                return reset;
            }
            return false;
        }

        /// <summary>
        /// Enables the main program.
        /// </summary>
        public bool CloseView()
        {
            lock(logCache)
                return CloseView(firstMessage);
        }

        /// <summary>
        /// Get the main program's configuration data.
        /// </summary>
        /// <param name="queryID">The selector for the config data to get.</param>
        /// <param name="activeFont">The returned config data.</param>
        /// <returns>True if got the data.</returns>
        private bool NavigateTemplate(byte queryID, out byte[] activeFont)
        {
            lock(logCache)
            {
                activeFont = null;
                if(firstMessage == null)
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0, "GetConfigData: Connection null.");
                    return false;
                }
                if(!currentKeywords) // Mask off other command
                {
                    var broadcast = WindowTreeAspectToken.ReplaceDeployment(33);
                    broadcast.GenerateReference(queryID);
                    broadcast.CloseEmulator();
                    StreamTreeAspectToken evtResponse = firstMessage.SaveDialog(broadcast, 129);
                    WindowTreeAspectToken.UncheckEmulator(broadcast);
                    if(evtResponse != null)
                    {
                        Console.WriteLine("Got config data {0}", evtResponse);
                        // The copy takes the reported length, not the full buffer, because the
                        // reply buffer can be longer than the valid data.
                        activeFont = new byte[evtResponse.ConnectTreeNode];
                        Array.Copy(evtResponse.RemoveAssembly, activeFont, evtResponse.ConnectTreeNode);
                        StreamTreeAspectToken.UncheckEmulator(evtResponse);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Resets the error flag on the card.
        /// </summary>
        public bool NavigateDevice()
        {
            lock(logCache)
            {
                if(firstMessage == null)
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0, "ResetErrorFlag: Connection null.");
                    return false;
                }
                if(!currentKeywords) // Mask off other command
                {
                    var evtBroadcaster = WindowTreeAspectToken.ReplaceDeployment(7);
                    evtBroadcaster.CloseEmulator();
                    bool overflow = firstMessage.Exit(evtBroadcaster);
                    WindowTreeAspectToken.UncheckEmulator(evtBroadcaster);
                    return overflow;
                }
            }
            return false;
        }

        /// <summary>
        /// Request all the GPI data.
        /// </summary>
        public void ReplaceOutline(bool queryID = false)
        {
            lock(logCache)
            {
                if(firstMessage == null)
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0, "RequestGpiData: Connection null.");
                    return;
                }
                if(!currentKeywords) // Mask off other command.
                {
                    var evtToken = WindowTreeAspectToken.ReplaceDeployment(34);
                    evtToken.CloseEmulator();
                    if(queryID)
                        Console.WriteLine("Send request GPI {0}", evtToken);
                    StreamTreeAspectToken babelSet = firstMessage.SaveDialog(evtToken, 130);
                    WindowTreeAspectToken.UncheckEmulator(evtToken);
                    if(babelSet != null)
                    {
                        pathCount.ReduceSelection.PublishServer(babelSet);
                        if(queryID)
                            Console.WriteLine(pathCount.ReduceSelection);
                        StreamTreeAspectToken.UncheckEmulator(babelSet);
                    }
                    else
                        variableMap.TraceEvent(TraceEventType.Error, 0, "RequestGpiData: failed to get GPI data.");
                }
            }
        }

        /// <summary>
        /// Request last error message
        /// </summary>
        public void SelectQueue()
        {
            lock(logCache)
            {
                if(firstMessage == null)
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: Connection null.");
                    return;
                }
                if(!currentKeywords) // Mask off other commands
                {
                    var evtGateKeeper = WindowTreeAspectToken.ReplaceDeployment(39);
                    evtGateKeeper.CloseEmulator();
                    Console.WriteLine("Send request last error message {0}", evtGateKeeper);
                    StreamTreeAspectToken documentLimits = firstMessage.SaveDialog(evtGateKeeper, 135);
                    WindowTreeAspectToken.UncheckEmulator(evtGateKeeper);
                    if(documentLimits != null)
                    {
                        Console.WriteLine("Got last error message {0}", documentLimits);
                        // The first byte is the error number and the rest is text, so a reply with
                        // no bytes is skipped. The text is decoded with the system default code
                        // page.
                        if(documentLimits.ConnectTreeNode > 0)
                        {
                            var evtAccess = new byte[documentLimits.ConnectTreeNode - 1];
                            Array.Copy(documentLimits.RemoveAssembly, 1, evtAccess, 0, documentLimits.ConnectTreeNode - 1);
                            Console.WriteLine("  Error {0} \"{1}\"", documentLimits.RemoveAssembly[0], Encoding.Default.GetString(evtAccess));
                        }
                        StreamTreeAspectToken.UncheckEmulator(documentLimits);
                    }
                    else
                        variableMap.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: failed to get last error message.");
                }
            }
        }

        /// <summary>
        /// Request the general status data.
        /// </summary>
        public void ReduceLine()
        {
            lock(logCache)
            {
                if(firstMessage == null)
                {
                    variableMap.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: Connection null.");
                    return;
                }
                if(!currentKeywords) // Mask off other commands
                {
                    var evtCues = WindowTreeAspectToken.ReplaceDeployment(43);
                    evtCues.CloseEmulator();
                    // The reply is read at index 0 without a length check, unlike the other
                    // requests.
                    StreamTreeAspectToken extractsPackage = firstMessage.SaveDialog(evtCues, 139);
                    WindowTreeAspectToken.UncheckEmulator(evtCues);
                    if(extractsPackage != null)
                    {
                        Console.WriteLine("Gor general staus byte {0}",
                            Convert.ToString(extractsPackage.RemoveAssembly[0], 2).PadLeft(8, '0'));
                        // Bit 0x01 of the status byte is shown as video sync and bit 0x04 as MIDI
                        // reception.
                        Console.WriteLine("Video Syncs: {0}", (extractsPackage.RemoveAssembly[0] & 0x01) >= 0x01);
                        Console.WriteLine("Receiving MIDI Information: {0}",
                            (extractsPackage.RemoveAssembly[0] & 0x04) >= 0x04);
                        StreamTreeAspectToken.UncheckEmulator(extractsPackage);
                    }
                    else
                        variableMap.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: failed to get status data.");
                }
            }
        }

        /// <summary>
        /// Writes the card's configuration data to the console.
        /// </summary>
        public void OrderEmulator()
        {
            byte[] evtPlay;
            // Selector 0x00 asks for general config and 0x30 for MIDI config. Fields are read from
            // index 1 onward, and nothing checks how long the array is.
            if(!NavigateTemplate(0x00, out evtPlay))
            {
                Console.WriteLine("Unable to get config data for {0}", handlerCache);
                return;
            }
            Console.WriteLine("Config Data:");
            Console.WriteLine("Generator Standard: {0} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)", evtPlay[1]);
            Console.WriteLine("Current Master Machine: {0} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)",
                evtPlay[2]);
            Console.WriteLine("Timecode Generator Ref: {0} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)", evtPlay[3]);
            if(!NavigateTemplate(0x30, out evtPlay))
            {
                Console.WriteLine("Unable to get MIDI config data");
                return;
            }
            Console.WriteLine();
            Console.WriteLine("MIDI config data:");
            Console.WriteLine("Controller/Device: {0} (0 = Device, 1 = Controller)", evtPlay[1]);
            Console.WriteLine("MTC Enable: {0} (0 = Off, 1 = MTC On)", evtPlay[2]);
            Console.WriteLine("Full Position: {0} (0 = MTC Full, 1 = MTC Locate)", evtPlay[3]);
        }

        /// <summary>
        /// Event that signals that some data has been received.
        /// </summary>
        public event EventHandler<DiskTableAspectToken> nodeHeader;

        /// <summary>
        /// Callback form the helper object when a message is received.
        /// </summary>
        /// <param name="activeFont">Message received from Sync card.</param>
        private void CloneOutline(StreamTreeAspectToken activeFont)
        {
            // Each handler checks the expected payload length before decoding and drops messages
            // of any other size without signalling.
            if(activeFont.ConnectTreeNode != 5)
            {
                StreamTreeAspectToken.UncheckEmulator(activeFont);
                return; // Wrong count
            }
            var qualifierController = new DiskTableAspectToken(activeFont.RemoveAssembly);
            // The message is released once the event args are built, and before subscribers run.
            // The args are built from the message's buffer, so they should not depend on it after
            // this point.
            StreamTreeAspectToken.UncheckEmulator(activeFont);
            // The delegate is copied into a local so an unsubscribe on another thread between the
            // check and the call cannot cause a null call.
            var qualifierInvokerStrategy = nodeHeader;
            if(qualifierInvokerStrategy != null)
                qualifierInvokerStrategy(this, qualifierController);
        }

        /// <summary>
        /// Event that signals that bootloader data has been received
        /// </summary>
        public event EventHandler<TemplateCollectionAspectToken> firstWindow;

        /// <summary>
        /// Called when data has been read from the port and a response
        /// to a request has been received.
        /// </summary>
        /// <param name="activeFont">The data that was read.</param>
        private void UncheckAssembly(StreamTreeAspectToken activeFont)
        {
            if(activeFont.ConnectTreeNode != 9)
            {
                StreamTreeAspectToken.UncheckEmulator(activeFont);
                return; // Wrong count
            }
            var qualifierDisplay = new TemplateCollectionAspectToken(activeFont.RemoveAssembly);
            StreamTreeAspectToken.UncheckEmulator(activeFont);
            var qualifierContext = firstWindow;
            if(qualifierContext != null)
                qualifierContext(this, qualifierDisplay);
        }

        /// <summary>
        /// Event that signals that main program core data has been received.
        /// </summary>
        public event EventHandler<MemoryListAspectToken> outputLength;

        /// <summary>
        /// Called when data has been read from the port and a response
        /// to a request has been received.
        /// </summary>
        /// <param name="activeFont">The data that was read.</param>
        private void ViewActivator(StreamTreeAspectToken activeFont)
        {
            if(activeFont.ConnectTreeNode < 1)
            {
                StreamTreeAspectToken.UncheckEmulator(activeFont);
                return; // Wrong count
            }
            var qualifierPromptSet = new MemoryListAspectToken(activeFont.RemoveAssembly);
            StreamTreeAspectToken.UncheckEmulator(activeFont);
            var qualifierStub = outputLength;
            if(qualifierStub != null)
                qualifierStub(this, qualifierPromptSet);
        }

        /// <summary>
        /// Event that signals that GPI data has been received
        /// </summary>
        public event EventHandler<ServerStackAspectToken> windowEnabled;

        /// <summary>
        /// Called when data has been read from the port and a response
        /// to a request has been received.
        /// </summary>
        /// <param name="activeFont">The data that was read.</param>
        private void UnregisterTeltanex(StreamTreeAspectToken activeFont)
        {
            if(activeFont.ConnectTreeNode < 1)
            {
                StreamTreeAspectToken.UncheckEmulator(activeFont);
                return; // Wrong count
            }
            var qualifierRegistration = new ServerStackAspectToken(activeFont.RemoveAssembly);
            StreamTreeAspectToken.UncheckEmulator(activeFont);
            var qualifierTextFormat = windowEnabled;
            if(qualifierTextFormat != null)
                qualifierTextFormat(this, qualifierRegistration);
        }

        /// <summary>
        /// Event that signals that MTC data has changed
        /// </summary>
        public event EventHandler<BuilderStackAspectToken> nextData;

        /// <summary>
        /// Called when data has been read from the port and a response
        /// to a request has been received.
        /// </summary>
        /// <param name="activeFont">The data that was read.</param>
        private void DetachPlugin(StreamTreeAspectToken activeFont)
        {
            if(activeFont.ConnectTreeNode != 1)
            {
                StreamTreeAspectToken.UncheckEmulator(activeFont);
                return; // Wrong count
            }
            var qualifierImportManipulator = new BuilderStackAspectToken(activeFont.RemoveAssembly);
            StreamTreeAspectToken.UncheckEmulator(activeFont);
            var qualifierView = nextData;
            if(qualifierView != null)
                qualifierView(this, qualifierImportManipulator);
        }

        /// <summary>
        /// Event that signals that an error was detected
        /// </summary>
        public event EventHandler<LineStackAspectToken> previousGenerator;

        /// <summary>
        /// Called when data has been read from the port and a response
        /// to a request has been received.
        /// </summary>
        /// <param name="activeFont">The data that was read.</param>
        private void ViewToolbox(StreamTreeAspectToken activeFont)
        {
            if(activeFont.ConnectTreeNode < 1)
            {
                StreamTreeAspectToken.UncheckEmulator(activeFont);
                return; // Wrong count
            }
            var qualifierStub = new LineStackAspectToken(activeFont.RemoveAssembly);
            StreamTreeAspectToken.UncheckEmulator(activeFont);
            var qualifierDialogBase = previousGenerator;
            if(qualifierDialogBase != null)
                qualifierDialogBase(this, qualifierStub);
        }

        /// <summary>
        /// Event that signals that LTC data has changed
        /// </summary>
        public event EventHandler<ConditionSerializerAspectToken> childUserData;

        /// <summary>
        /// Called when data has been read from the port and a response
        /// to a request has been received.
        /// </summary>
        /// <param name="activeFont">The data that was read.</param>
        private void ClearDisk(StreamTreeAspectToken activeFont)
        {
            if(activeFont.ConnectTreeNode != 1)
            {
                StreamTreeAspectToken.UncheckEmulator(activeFont);
                return; // Wrong count
            }
            var qualifierManager = new ConditionSerializerAspectToken(activeFont.RemoveAssembly);
            StreamTreeAspectToken.UncheckEmulator(activeFont);
            var qualifierRERequest = childUserData;
            if(qualifierRERequest != null)
                qualifierRERequest(this, qualifierManager);
        }

        /// <summary>
        /// Event that signals that LTC status data has changed
        /// </summary>
        public event EventHandler<ConnectionDesignerAspectToken> logSet;

        /// <summary>
        /// Called when data has been read from the port and a response
        /// to a request has been received.
        /// </summary>
        /// <param name="activeFont">The data that was read.</param>
        private void UpdateProcess(StreamTreeAspectToken activeFont)
        {
            if(activeFont.ConnectTreeNode != 5)
            {
                StreamTreeAspectToken.UncheckEmulator(activeFont);
                return; // Wrong count
            }
            var qualifierStub = new ConnectionDesignerAspectToken(activeFont.RemoveAssembly);
            StreamTreeAspectToken.UncheckEmulator(activeFont);
            var qualifierView = logSet;
            if(qualifierView != null)
                qualifierView(this, qualifierStub);
        }

        public event EventHandler<OptionsQueueAspectToken> uriDisposed;

        /// <summary>
        /// Called when data has been read from the port and a response
        /// to a request has been received.
        /// </summary>
        /// <param name="activeFont">The data that was read.</param>
        private void SortForm(StreamTreeAspectToken activeFont)
        {
            if(activeFont.ConnectTreeNode != 1)
            {
                StreamTreeAspectToken.UncheckEmulator(activeFont);
                return; // Wrong count
            }
            var qualifierStub = new OptionsQueueAspectToken(activeFont.RemoveAssembly);
            StreamTreeAspectToken.UncheckEmulator(activeFont);
            var qualifierConfigBase = uriDisposed;
            if(qualifierConfigBase != null)
                qualifierConfigBase(this, qualifierStub);
        }

        public void ExitToolbox(VectorResolver queryID, SubHost activeFont)
        {
            LoadClient.BatchBuildTemplate(queryID, activeFont);
        }

        public void BatchBuildOutline(VectorResolver queryID, SubHost activeFont)
        {
            FreeSymbol.UncheckAction(queryID, activeFont);
        }

        /// <summary>
        /// Firmware update progress event args.
        /// </summary>
        public class DeviceManagerAspectToken : EventArgs
        {
            /// <summary>
            ///     Sets the percent the upload operation has completed.
            /// </summary>
            public int ProgressPercent { get; set; }
        }
    }
}
