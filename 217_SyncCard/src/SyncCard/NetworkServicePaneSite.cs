/*
 * Drives one sync card through a connection object held in nextGenerator and guarded by
 * activeHandler. It sends numbered request messages, reads back status, configuration, GPI and
 * error data, and raises events for card messages passed to the parsing methods registered in
 * CleanControl. CleanControl attaches a connection and ReplaceTemplate detaches it; the finalizer
 * also calls ReplaceTemplate. Three helper objects built in the constructor hold the GPI/GPO, MIDI
 * and timecode state that ResolveClient prints. A firmware update sets managerSet so that the
 * interface send methods and every request that checks the flag refuse, streams the file in
 * 16-byte chunks, then runs a finish step that clears the flag; the static SaveBitmap resets and
 * switches a raw connection until the card reports mode 2.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.SolraLor;

namespace SyncCard
{
    public sealed class NetworkServicePaneSite : IODevice.IconList, EmulatorStreamPaneSite
    {
        public const int containerCount = 12;
        public const int nextPropStore = 12;

        /// <summary>
        /// Helper state objects, each built with the shared trace source and this card.
        /// ResolveClient prints GPI and GPO states from the first, the MIDI port from the second
        /// and the timecode fields from the third.
        /// </summary>
        private readonly BitmapTablePaneSite windowCount;
        private readonly GroupEventArgsPaneSite logCollection;
        private readonly ProcessStackPaneSite containerMap;

        public NetworkServicePaneSite(string title)
        {
            containerCache = title;
            windowCount =
                new BitmapTablePaneSite(dataCollection,this);
            logCollection =
                new GroupEventArgsPaneSite(dataCollection,this);
            containerMap =
                new ProcessStackPaneSite(dataCollection,this);
            // This log line reads ConnectNode and logCollection, so it has to come after all three
            // helpers are created.
            dataCollection.TraceEvent(TraceEventType.Verbose,0, $"Created sync card {containerCache} (Timecode port {ConnectNode.TimecodePortUid}, MIDI port {logCollection.SearchServer})");
    
        }
		/// <summary>
		/// Static, so it is shared by every card and also serves the static startup and status
		/// helpers that have no instance.
		/// </summary>
		private static readonly SeverityTraceSource dataCollection = new SeverityTraceSource("SyncCard", true);
        
        
        /// <summary>
        /// Runs on the finalizer thread and takes activeHandler like any other caller. If the card
        /// was already closed, ReplaceTemplate only logs its error and returns.
        /// </summary>
        ~NetworkServicePaneSite()
        {
            ReplaceTemplate();
        }

        public override SeverityTraceSource Trace => dataCollection;

        internal BitmapTablePaneSite HideFunction => windowCount;
        internal GroupEventArgsPaneSite DisableCommand => logCollection;
        internal ProcessStackPaneSite ConnectNode => containerMap;

        /// <summary>
        /// True while a connection is attached; the lock keeps the read consistent with
        /// CleanControl and ReplaceTemplate.
        /// </summary>
        public bool QuoteAction
        {
            get
            {
                lock (activeHandler)
                {
                    return nextGenerator != null;
                }
            }
        }

        /// <summary>
        /// Forwards to DisablePartition on the first helper's SearchServer without taking
        /// activeHandler.
        /// </summary>
        public void BuildVector()
        {
            windowCount.SearchServer.DisablePartition();
        }

        /// <summary>
        /// Checks for null before taking the lock. Under the lock it returns false while managerSet
        /// is set or no connection is attached; otherwise it returns the connection's
        /// ExtractFunction result.
        /// </summary>
        bool EmulatorStreamPaneSite.ResolveConnection (ComponentLayoutPaneSite messageToSend)
        {
            if (messageToSend == null)
            {
                throw new ArgumentNullException ("messageToSend");
            }
            lock (activeHandler)
            {
                if (managerSet)
                {
                    return false;
                }
                return nextGenerator != null && nextGenerator.ExtractFunction (messageToSend);
            }
        }

        /// <summary>
        /// Same checks as ResolveConnection, but forwards to ExtractToolbar.
        /// </summary>
        bool EmulatorStreamPaneSite.CopyEmulator (ComponentLayoutPaneSite messageToSend)
        {
            if (messageToSend == null)
            {
                throw new ArgumentNullException ("messageToSend");
            }
            lock (activeHandler)
            {
                if (managerSet)
                {
                    return false;
                }
                return nextGenerator != null && nextGenerator.ExtractToolbar (messageToSend);
            }
        }

        /// <summary>
        /// Returns null instead of false in the same refused or unconnected cases; responseCode is
        /// passed on to OrderTreeNode unchanged.
        /// </summary>
        ProjectTypePaneSite EmulatorStreamPaneSite.SortPlugin (ComponentLayoutPaneSite messageToSend, byte responseCode)
        {
            if (messageToSend == null)
            {
                throw new ArgumentNullException ("messageToSend");
            }
            lock (activeHandler)
            {
                if (managerSet)
                {
                    return null;
                }
                return nextGenerator == null ? null : nextGenerator.OrderTreeNode (messageToSend, responseCode);
            }
        }

        /// <summary>
        /// The lines before the lock read helper state without it. The connection section runs
        /// under the lock, so nextGenerator cannot be cleared between the null check and the call
        /// to Exit.
        /// </summary>
        public void ResolveClient (string indent)
        {
            Console.WriteLine ("{0}Internal Frame Rates: {1}", indent, ProcessStackPaneSite.BatchBuildRegistry);
            Console.WriteLine ("{0}Timecode Port UID: {1}", indent, ConnectNode.TimecodePortUid);
            Console.WriteLine ("{0}MIDI Port UID: {1}", indent, logCollection.SearchServer);
            Console.WriteLine ("{0}Last Time: {1}", indent, ConnectNode.ReplacePage);
            Console.WriteLine ("{0}Current Frame Rate: {1}", indent, ConnectNode.CurrentFrameRate);
            Console.WriteLine ("{0}Current Source: {1}", indent, ConnectNode.CurrentSource);
            Console.WriteLine ("{0}Updating Firmware: {1}", indent, managerSet);
            Console.WriteLine ("{0}GPI States:", indent);
            FindToolbar (indent + "  ", windowCount.DetachMenu.DetachView);
            Console.WriteLine ("{0}GPO States:", indent);
            FindToolbar (indent + "  ", windowCount.SearchServer.DetachView);
            lock (activeHandler)
            {
                if (nextGenerator == null)
                {
                    Console.WriteLine ("{0}Connection: NOT CONNECTED", indent);
                }
                else
                {
                    Console.WriteLine ("{0}Connection:", indent);
                    nextGenerator.Exit (indent + "  ");
                }
            }
        }

        /// <summary>
        /// Prints each flag with a 1-based index, so {false, true} prints "[1]: False" and "[2]:
        /// True".
        /// </summary>
        private static void FindToolbar (string indent, bool[] states)
        {
            for (int index = 0; index < states.Length; index++)
            {
                Console.WriteLine ("{0}[{1}]: {2}", indent, index + 1, states [index]);
            }
        }

        /// <summary>
        /// Guards nextGenerator and managerSet. Monitor locks are re-entrant, so CleanControl
        /// calling DisconnectSolution, and AddContext calling RebuildDrive and IncreaseAssistant,
        /// can take this lock again on the same thread.
        /// </summary>
        private readonly object activeHandler = new object();
        /// <summary>
        /// The attached connection; null before CleanControl and after ReplaceTemplate. Every
        /// instance method checks for null before using it.
        /// </summary>
        private DialogInfoPaneSite nextGenerator = null;

        /// <summary>
        /// Set while the card is in firmware download mode. The interface send methods and
        /// UncheckDevice, SplitSelection, ReduceClient, DisconnectSolution, ViewConfig and
        /// DisconnectTextFile do nothing, or return false or null, while it is true.
        /// </summary>
        private bool managerSet = false;
        /// <summary>
        /// Attaches a connection and prepares it under the lock. nextGenerator must be stored
        /// first, because DisconnectSolution and the registrations below read it.
        /// </summary>
        internal void CleanControl (           DialogInfoPaneSite childHandler)
        {
            lock (activeHandler)
            {
                nextGenerator = childHandler;
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent (TraceEventType.Information, 0, $"Connecting to sync card {DisconnectVector}");
        
                dataCollection.TraceEvent (TraceEventType.Verbose, 0, $"Connecting to sync card {DisconnectVector}");
                // Requests the current GPI states at once; the reply goes through the same
                // ViewPlugin method that is paired with code 130 below.
                DisconnectSolution ();
        
                HideFunction.SearchServer.BatchBuildMenuItem ();
                // variableDisposed is true only until the first CleanControl finishes, so this
                // setup and the source change below run on the first connection of this instance
                // only.
                if (variableDisposed)
                {
                    ConnectNode.SearchPackage (MemorySettingsPaneSite.sessionPosition);
                }

                // Each call pairs an incoming message code with the method that parses payloads
                // for that code. Codes such as 140, 142, 143 and 146 are given no method here.
                nextGenerator.ToggleConnection(128, ProcessRegistry);
                nextGenerator.ToggleConnection(129, PublishWindow);
                nextGenerator.ToggleConnection(130, HideFunction.DetachMenu.ViewPlugin);
                nextGenerator.ToggleConnection(131, ConnectNode.RebuildServer);
                nextGenerator.ToggleConnection(132, ConnectNode.ToggleAssistant);
                nextGenerator.ToggleConnection(133, ConnectNode.ReplacePlugin);
                nextGenerator.ToggleConnection(134, ConnectNode.UncheckDisk);
                nextGenerator.ToggleConnection(135, CloneXmlFile);
                nextGenerator.ToggleConnection(136, ConnectNode.RemoveFile);
                nextGenerator.ToggleConnection(137, ConnectNode.FreeDrive);
                nextGenerator.ToggleConnection(138, JoinBitmap);
                nextGenerator.ToggleConnection(139, LoadBitmap);
                nextGenerator.ToggleConnection(141, logCollection.OrderDisk.CloneControl);
                nextGenerator.ToggleConnection(144, ConnectNode.AttachSelection);
                nextGenerator.ToggleConnection(145, ListReference);
                nextGenerator.ToggleConnection(147, EnableProcess);
                nextGenerator.ToggleConnection(240, TestContext);
                nextGenerator.ToggleConnection(255, DisconnectRegistry);
                if (variableDisposed)
                {
                    // Waits one second before setting CurrentSource on the first connection; this
                    // runs while activeHandler is held, so other callers block meanwhile.
                    Thread.Sleep (1000);
                    ConnectNode.CurrentSource =
                        PRIRORA.NetworkTypes.TimecodeLib.TimecodeSourceNames.Terminator;
                }

                // Later reconnects skip the first-connection steps above.
                variableDisposed = false;
            }
        }

        /// <summary>
        /// Detaches the connection. UnregisterProcess runs before nextGenerator is cleared, so the
        /// log lines and that call can still use it.
        /// </summary>
        internal void ReplaceTemplate()
        {
            lock (activeHandler)
            {    
                if (nextGenerator == null)
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, "CloseSyncCard: Asked to close alread closed card.");
                    return;
                }
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, $"CloseSyncCard: Closing sync card {nextGenerator.ShowStub}");
                dataCollection.TraceEvent(TraceEventType.Verbose, 0, $"CloseSyncCard: Closing sync card {nextGenerator.ShowStub}");
                nextGenerator.UnregisterProcess();
                nextGenerator = null;
            }
        }

        internal string DisconnectVector => containerCache;

        private readonly string containerCache;
        internal const string logEnabled = "Internal";
        /// <summary>
        /// True until CleanControl has run once; see CleanControl.
        /// </summary>
        private bool variableDisposed = true;

        /// <summary>
        /// Static startup routine for a raw connection, used before any instance holds it. It
        /// succeeds only if the card ends in core mode 2 and main status also reports 2. Trace: a
        /// card found in mode 2 is reset and the routine waits 1 s; a reread of 0 leads to
        /// IncreaseAssistant, another 1 s wait and a reread of 2; the reset block is then skipped
        /// and the main status is checked.
        /// </summary>
        internal static bool SaveBitmap (DialogInfoPaneSite childHandler)
        {
            dataCollection.TraceEvent(TraceEventType.Verbose, 0, $"StartSyncCard: Getting core status");
            // SearchTeltanex returns the core status byte, or 0xff when no reply arrives, so a
            // missing reply never counts as mode 2.
            byte mode = SearchTeltanex(childHandler);
            if (mode == 2)
            {
                dataCollection.TraceEvent(TraceEventType.Warning, 0, $"StartSyncCard: Resetting card as in main program mode at statup.");
                if (!RebuildDrive(childHandler))
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Failed to reset sync card");
                    return false;
                }
                Thread.Sleep(1000);
            }
            mode = SearchTeltanex(childHandler);
            if (mode != 2)
            {
                dataCollection.TraceEvent(TraceEventType.Verbose, 0, $"StartSyncCard: Card in mode {mode} not main program. Trying to enter main program mode.");
                // Mode 0 is the only non-2 mode that is not logged as an error here; any other
                // mode, including 0xff, is logged, and switching is tried all the same.
                if (mode != 0)
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Sync card in mode {mode} when discovered.");
                }
                if (!IncreaseAssistant(childHandler))
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Failed to enable main program mode. Will try resetting card.");
                }
                else
                {
                    Thread.Sleep(1000);
                    mode = SearchTeltanex(childHandler);
                    dataCollection.TraceEvent(TraceEventType.Verbose, 0, $"StartSyncCard: Status is {mode} after enabling main program mode.");
                }
            }
            // Last attempt: reset, wait, enable, wait and reread. Any failure here ends the
            // routine with false.
            if (mode != 2)
            {
                dataCollection.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Resetting card as not in main program mode (in mode {mode}).");
                if (!RebuildDrive(childHandler))
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Failed to reset sync card");
                    return false;
                }
                Thread.Sleep(1000);
                dataCollection.TraceEvent(TraceEventType.Verbose, 0, $"StartSyncCard: Enabling main program mode");
                if (!IncreaseAssistant(childHandler))
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Failed trying to enable main program mode after reset.");
                    return false;
                }
                Thread.Sleep(1000);
                mode = SearchTeltanex(childHandler);
                if (mode != 2)
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Sync card not in Main Program mode after reset. Mode is {mode}");
                    return false;
                }
            }
            dataCollection.TraceEvent(TraceEventType.Verbose, 0, $"StartSyncCard: Getting main status.");
            // A second, separate status request (message 32) must also report 2 before startup
            // counts as done.
            if (EditBookmark(childHandler) != 2)
            {
                dataCollection.TraceEvent(TraceEventType.Error, 0, $"StartSyncCard: Sync card not in Main Program mode when requesting main status.");
                return false;
            }
            dataCollection.TraceEvent(TraceEventType.Information, 0, $"StartSyncCard: Started OK...");
            return true;
        }
        /// <summary>
        /// Puts the card into firmware download mode. The card is reset first, then managerSet is
        /// set, so requests made from here on are refused until ReplaceDockingPane clears the flag,
        /// or this method does when the card does not enter download mode.
        /// </summary>
        private bool AddContext()
        {
            lock (activeHandler)
            {
                if (nextGenerator == null)
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, $"EnterFirmwareUpdateMode: Connection null.");
                    return false;
                }
                // The public RebuildDrive re-enters activeHandler and resets the card before
                // managerSet is raised, because the static reset refuses once the connection
                // reports DisconnectBookmark.
                RebuildDrive();
                managerSet = true;
                nextGenerator.UncheckAddin ();
                Thread.Sleep (2000);
                // Like every request in this class: build with ShowDockingPane, add any payload,
                // call SearchPackage, send, then call ClearTextFile on the request. This send goes
                // straight to nextGenerator, which is how it still gets through while managerSet
                // is set.
                ComponentLayoutPaneSite txMsg = ComponentLayoutPaneSite.ShowDockingPane (114);
                txMsg.SearchPackage ();
                ProjectTypePaneSite response = nextGenerator.OrderTreeNode (txMsg,
                    255);
                ComponentLayoutPaneSite.ClearTextFile (txMsg);
                // Download mode counts as entered only when the reply has at least one payload
                // byte and that byte is 1. On success managerSet stays set for the chunk loop and
                // ReplaceDockingPane.
                if (response != null)
                {
                    if (null != response.CloneTextFile &&
                        response.CloneTextFile.Length > 0 &&
                        response.CloneTextFile [0] == 1)
                    {
                        ProjectTypePaneSite.ClearTextFile (response);
                        return true;
                    }
                    ProjectTypePaneSite.ClearTextFile (response);
                    dataCollection.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Bad response to download mode request.");
                }
                else
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
                }
                // Failure path: undo the mode switch, clear managerSet and try to re-enable main
                // program mode, so the card is not left refusing requests.
                nextGenerator.IncreasePane ();
                managerSet = false;
                IncreaseAssistant ();
                return false;
            }
        }
        /// <summary>
        /// Ends a firmware download with message 116 and logs the revision, build date and status
        /// from the reply. The cleanup after it runs whether or not a reply came, so managerSet is
        /// always cleared; the return value only says whether a reply was received.
        /// </summary>
        private bool ReplaceDockingPane()
        {
            lock (activeHandler)
            {
                if (nextGenerator == null)
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, $"FinishProgramDownload: Connection null.");
                    return false;
                }
                bool retVal = false;
                ComponentLayoutPaneSite txMsg = ComponentLayoutPaneSite.ShowDockingPane (116);
                txMsg.SearchPackage ();
                ProjectTypePaneSite response = nextGenerator.OrderTreeNode (txMsg,
                    240);
                ComponentLayoutPaneSite.ClearTextFile (txMsg);
                if (response != null)
                {
                    // Reads the fields in order: two calls to SplitDevice, then EditConfig. This
                    // order matches DeleteBitmap and CleanToolbox.
                    int revision = response.SplitDevice ();
                    int buildDate = response.SplitDevice ();
                    byte status = response.EditConfig ();
                    ProjectTypePaneSite.ClearTextFile (response);
                    dataCollection.TraceEvent(TraceEventType.Information, 0, $"FinishProgramDownload: Core status after download for {nextGenerator.ShowStub}: Revision:{revision:x} Build date:{buildDate:x} Status:{status:x}");
                    retVal = true;
                }
                nextGenerator.IncreasePane ();
                managerSet = false;
                IncreaseAssistant ();
                return retVal;
            }
        }
        /// <summary>Download a file of firmware to the card</summary>
        /// <param name="childHandler">Path to firmware file</param>
        /// <param name="sessionPosition">Event handler for progress indication.</param>
        /// <returns>boolean return indicating success</returns>
        internal bool RemoveTeltanex (
            string             childHandler,
            EventHandler<ServerServicePaneSite> sessionPosition)
        {
            // The whole update, including every chunk send and the 10 ms pauses, runs under
            // activeHandler, so other callers block until it ends.
            lock (activeHandler)
            {
                if (nextGenerator == null)
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Connection null.");
                    return false;
                }
                
				PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent (TraceEventType.Information, 0, $"SyncCard: FirmwareUpdate: Starting update firmware from file \"{childHandler}\"");
                byte [] image;
                
                try
                {
                    // Any read error (missing file, bad path, no access) is caught, logged and
                    // reported as false before the card is touched.
                    image = File.ReadAllBytes (childHandler);
                }
                catch (Exception ex)
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Reading firmware file failed with {ex}");
                    return false;
                }
                bool retVal = false;
				dataCollection.TraceEvent (TraceEventType.Information, 0, $"FirmwareUpdate: Read in {image.Length} bytes");
				// The limit is 128 × 0x400 = 131072 bytes. An empty file passes, sends no chunks
				// and goes straight to the finish step.
				if (image.Length <= 128 * 0x400)
                {
                    dataCollection.TraceEvent(TraceEventType.Information, 0, $"FirmwareUpdate: The firmware looks OK");
                    if (AddContext ())
                    {
						dataCollection.TraceEvent (TraceEventType.Information, 0, $"FirmwareUpdate: Entered download mode OK... Sending data...");
                        bool acksOk = true;
                        for (int position = 0; position < image.Length;)
                        {
                            // Chunks are at most 16 bytes, so a 40-byte image goes out as 16, 16
                            // and 8 bytes and the length always fits the byte cast below.
                            int length = image.Length - position;
                            if (length > 16)
                            {
                                length = 16;
                            }
                            ComponentLayoutPaneSite txMessage =
                                ComponentLayoutPaneSite.ShowDockingPane (115);
                            // Each chunk travels as message 115 carrying the image slice at the
                            // current position.
                            txMessage.UncheckBuilder (image, position,
                                                                  (byte)length);
                            txMessage.SearchPackage ();
				            Trace.TraceEvent (TraceEventType.Verbose, 0, $"FirmwareUpdate: Send data position:{position} length:{length} data:{txMessage}");
                            int currentCount = Environment.TickCount;
                            ProjectTypePaneSite response =
                                nextGenerator.OrderTreeNode (txMessage,
                                                             255);
                            ComponentLayoutPaneSite.ClearTextFile (txMessage);
                            // A missing or bad acknowledgement is logged, stops the loop and
                            // fails the update.
                            if (response == null)
                            {
                                Trace.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Failed to get data ack at position:{position} length:{length}");
                                acksOk = false;
                            }
                            else if (response.SplitImage == 0)
                            {
                                Trace.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Got empty data ack at position:{position} length:{length}");
                                acksOk = false;
                            }
                            else if (response.CloneTextFile [0] != 1)
                            {
                                Trace.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Unexpected data ack value:{response.CloneTextFile [0]:x} at position:{position} length:{length}");
                                acksOk = false;
                            }
                            else if (response.CloneTextFile [0] == 1)
                            {
                                Trace.TraceEvent(TraceEventType.Verbose, 0, $"FirmwareUpdate: Got ack for position:{position} length:{length} after {Environment.TickCount - currentCount}");
                            }
                            if (response != null)
                            {
                                ProjectTypePaneSite.ClearTextFile (response);
                            }
                            if (!acksOk)
                            {
                                break;
                            }
                            position += length;
                            // Progress is computed after position advances. For a 40-byte image it
                            // reports 40, 80 and 100; for the largest 131072-byte image, the first
                            // chunk gives 16 / 131072 × 100 ≈ 0.01, which truncates to 0.
                            sessionPosition?.Invoke (this, new ServerServicePaneSite ()
                            {
                                ProgressPercent = (int)((float)position/(float)image.Length*100)
                            });
                // A 10 ms pause after each acknowledged chunk, still inside the lock.
                Thread.Sleep(10);
            }
						dataCollection.TraceEvent (TraceEventType.Information, 0, $"FirmwareUpdate: All data sent.");
						// The finish step runs after the last chunk or the first bad
						// acknowledgement; the update succeeds only if every chunk
						// was acknowledged and the finish step succeeds.
						retVal = ReplaceDockingPane () && acksOk;
                        if (retVal)
                        {
                            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent (TraceEventType.Information, 0, $"SyncCard: FirmwareUpdate: Programming finished OK.");
                        }
                        else
                        {
                            dataCollection.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Programming failed to finish...");
            }
        }
                    else
                    {
                        dataCollection.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Failed to put card into download mode.");
            }
        }
            else
            {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, $"FirmwareUpdate: Firmware longer than 128k so not programming...");
        }
                return retVal;
    }
}
        /// <summary>
        /// Requests main status with message 32 unless the connection reports DisconnectBookmark.
        /// On refusal or no reply the outputs are 0, 0 and 0xff and the result is false, so every
        /// path assigns all out values.
        /// </summary>
        private static bool DeleteBitmap (DialogInfoPaneSite childHandler,
            out ushort CoreVersion,
            out ushort CoreBuildDate,
            out byte CoreStatus)
        {
            if (!childHandler.DisconnectBookmark)
            {
                ComponentLayoutPaneSite txMessage =
                    ComponentLayoutPaneSite.ShowDockingPane(32);
                txMessage.SearchPackage ();
                ProjectTypePaneSite response =
                    childHandler.OrderTreeNode (txMessage, 128);
                ComponentLayoutPaneSite.ClearTextFile (txMessage);
                if (response != null)
                {
                    CoreVersion = response.SplitDevice ();
                    CoreBuildDate = response.SplitDevice ();
                    CoreStatus = response.EditConfig ();
                    ProjectTypePaneSite.ClearTextFile (response);
                    return true;
                }
            }
            CoreVersion = 0;
            CoreBuildDate = 0;
            CoreStatus = 0xff;
            return false;
        }
        /// <summary>
        /// Returns the main status byte, or 0xff when DeleteBitmap fails.
        /// </summary>
        private static byte EditBookmark (DialogInfoPaneSite childHandler)
        {
            UInt16 revision;
            UInt16 buildDate;
            byte status;
            if (DeleteBitmap (childHandler, out revision,
                                        out buildDate,
                                        out status))
            {
                return status;
            }
            else
            {
                return 0xff;
            }
        }
        /// <summary>
        /// Returns the main status revision, or 0 when not connected or no reply arrives.
        /// </summary>
        public ushort CloseAssistant ()
        {
            UInt16 revision;
            UInt16 buildDate;
            byte status;
            lock (activeHandler)
            {
                if (nextGenerator == null)
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, "RequestMainStatusVersion: Connection null.");
                    return 0;
                }
                if (DeleteBitmap (nextGenerator, out revision,
                                            out buildDate,
                                            out status))
                {
                    return revision;
                }
            }
            return 0;
        }
        /// <summary>
        /// Prints main status with fixed-width hex: four digits for revision and build date, two
        /// for status.
        /// </summary>
        public void ViewMenuItem()
        {
            UInt16 revision;
            UInt16 buildDate;
            byte status;
            lock (activeHandler)
            {
                if (nextGenerator == null)
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, "ShowMainStatus: Connection null.");
                    return;
                }
                if (DeleteBitmap (nextGenerator, out revision,
                                            out buildDate,
                                            out status))
                {
                    string resultText = string.Format (
                        "GetMainStatus for {0}: Rev 0x{1:x4} Build 0x{2:x4} Status 0x{3:x2}",
                        nextGenerator.ShowStub,
                        revision, buildDate, status);
                    Console.WriteLine (resultText);
                }
            }
        }
        /// <summary>
        /// Requests core status with message 112. Unlike DeleteBitmap it does not check
        /// DisconnectBookmark, and on failure it leaves status 0 rather than 0xff.
        /// </summary>
        private static bool CleanToolbox (DialogInfoPaneSite   childHandler,
                                             out ushort CoreVersion,
                                             out ushort CoreBuildDate,
                                             out byte CoreStatus)
        {
            CoreVersion = 0;
            CoreBuildDate = 0;
            CoreStatus = 0;
            ComponentLayoutPaneSite txMessage =
                ComponentLayoutPaneSite.ShowDockingPane(112);
            txMessage.SearchPackage ();
            ProjectTypePaneSite response =
                childHandler.OrderTreeNode (txMessage, 240);
            ComponentLayoutPaneSite.ClearTextFile (txMessage);
            if (response != null)
            {
                CoreVersion = response.SplitDevice ();
                CoreBuildDate = response.SplitDevice ();
                CoreStatus = response.EditConfig ();
                ProjectTypePaneSite.ClearTextFile (response);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Converts CleanToolbox's failure into 0xff, so SaveBitmap can tell "no reply" from mode
        /// 0.
        /// </summary>
        private static byte SearchTeltanex (DialogInfoPaneSite childHandler)
        {
            ushort revision;
            ushort buildDate;
            byte status;
            if (CleanToolbox (childHandler, out revision,
                                       out buildDate, out status))
            {
                dataCollection.TraceEvent(TraceEventType.Verbose, 0, $"RequestCoreStatusStatus: Got status {status}");
                return status;
            }
            return 0xff;
        }
        /// <summary>
        /// Prints core status for the attached connection, or logs an error when none is attached.
        /// </summary>
        public void CleanCondition()
        {
            ushort revision;
            ushort buildDate;
            byte status;
            lock (activeHandler)
            {
                if (nextGenerator == null)
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, "ShowCoreStatus: Connection null.");
                    return;
                }
                if (CleanToolbox (nextGenerator, out revision,
                                           out buildDate, out status))
                {
                    Console.WriteLine ("GetCoreStatus for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}",
                        nextGenerator.ShowStub,
                        revision, buildDate, status);
                }
            }
        }
        /// <summary>
        /// Sends reset message 117 with ExtractFunction, which waits for no reply payload. It
        /// refuses a null connection, or one that reports DisconnectBookmark.
        /// </summary>
        private static bool RebuildDrive (DialogInfoPaneSite childHandler)
        {
            if (childHandler == null)
            {
                dataCollection.TraceEvent(TraceEventType.Error, 0, $"ResetCard: Connection null.");
                return false;
            }
            if (childHandler.DisconnectBookmark)
            {
                dataCollection.TraceEvent(TraceEventType.Error, 0, $"ResetCard: Cannot reset because updating firmware.");
                return false;
            }
            ComponentLayoutPaneSite txMessage =
                ComponentLayoutPaneSite.ShowDockingPane(117);
            txMessage.SearchPackage ();
            bool returnValue = childHandler.ExtractFunction (txMessage);
            ComponentLayoutPaneSite.ClearTextFile (txMessage);
            return returnValue;
        }
        /// <summary>
        /// Instance form that locks and resets the attached connection. It does not check
        /// managerSet; the static form's DisconnectBookmark check applies instead.
        /// </summary>
        public bool RebuildDrive ()
        {
            lock (activeHandler)
            {
                return RebuildDrive (nextGenerator);
            }
        }
        /// <summary>
        /// Sends message 8 only while not in download mode. It returns false when not connected or
        /// while managerSet is set.
        /// </summary>
        public bool UncheckDevice ()
        {
            lock (activeHandler)
            {
                if (nextGenerator == null)
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, $"ResetEeprom: Connection null.");
                    return false;
                }
                if (!managerSet)
                {
                    ComponentLayoutPaneSite txMessage =
                        ComponentLayoutPaneSite.ShowDockingPane(8);
                    txMessage.SearchPackage ();
                    bool returnValue = nextGenerator.ExtractFunction (txMessage);
                    ComponentLayoutPaneSite.ClearTextFile (txMessage);
                    return returnValue;
                }
            }
            return false;
        }
        /// <summary>
        /// Sends message 113, which SaveBitmap uses to enter main program mode. It returns false
        /// for a null connection or when DisconnectBookmark is set.
        /// </summary>
        private static bool IncreaseAssistant (DialogInfoPaneSite childHandler)
        {
            if (childHandler == null)
            {
                dataCollection.TraceEvent(TraceEventType.Error, 0, $"EnableMainProgram: Connection null.");
                return false;
            }
            if (!childHandler.DisconnectBookmark)
            {
                ComponentLayoutPaneSite txMessage =
                    ComponentLayoutPaneSite.ShowDockingPane(113);
                txMessage.SearchPackage ();
                bool returnValue = childHandler.ExtractFunction (txMessage);
                ComponentLayoutPaneSite.ClearTextFile (txMessage);
                return returnValue;
            }
            return false;
        }
        /// <summary>
        /// Instance form that locks and forwards the attached connection, which may be null; the
        /// static form logs and returns false then.
        /// </summary>
        public bool IncreaseAssistant ()
        {
            lock (activeHandler)
            {
                return IncreaseAssistant (nextGenerator);
            }
        }
        /// <summary>
        /// Requests a configuration block with message 33; the byte argument selects the block.
        /// sessionPosition is set to null first, so the out value is assigned on every path.
        /// </summary>
        private bool SplitSelection (byte childHandler, out byte[] sessionPosition)
        {
            lock (activeHandler)
            {
                sessionPosition = null;
                if (nextGenerator == null)
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, $"GetConfigData: Connection null.");
                    return false;
                }
                if (!managerSet)
                {
                    ComponentLayoutPaneSite txMessage =
                        ComponentLayoutPaneSite.ShowDockingPane (33);
                    txMessage.CloseSelection (childHandler);
                    txMessage.SearchPackage ();
                    ProjectTypePaneSite response =
                        nextGenerator.OrderTreeNode (txMessage, 129);
                    ComponentLayoutPaneSite.ClearTextFile (txMessage);
                    if (response != null)
                    {

                        Console.WriteLine ("Got config data {0}", response);
                        // Copies exactly SplitImage bytes of the payload into a fresh array before
                        // ClearTextFile is called on the reply.
                        sessionPosition = new byte [response.SplitImage];
                        Array.Copy (response.CloneTextFile, sessionPosition,
                                    response.SplitImage);
                        ProjectTypePaneSite.ClearTextFile (response);
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Sends message 7 while not in download mode. It returns false when not connected, while
        /// managerSet is set, or when ExtractFunction fails.
        /// </summary>
        public bool ReduceClient ()
        {
            lock (activeHandler)
            {
                if (nextGenerator == null)
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, $"ResetErrorFlag: Connection null.");
                    return false;
                }
                if (!managerSet)
                {
                    ComponentLayoutPaneSite txMessage =
                        ComponentLayoutPaneSite.ShowDockingPane(7);
                    txMessage.SearchPackage ();
                    bool returnValue =
                        nextGenerator.ExtractFunction (txMessage);
                    ComponentLayoutPaneSite.ClearTextFile (txMessage);
                    return returnValue;
                }
            }
            return false;
        }
        /// <summary>
        /// Requests GPI states with message 34. showChildOutput only adds console output of the
        /// request and the parsed result.
        /// </summary>
        public void DisconnectSolution(bool showChildOutput = false)
        {
            lock (activeHandler)
            {
                if (nextGenerator == null)
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, $"RequestGpiData: Connection null.");
                    return;
                }
                if (!managerSet)
                {
                    ComponentLayoutPaneSite txMessage =
                        ComponentLayoutPaneSite.ShowDockingPane(34);
                    txMessage.SearchPackage ();
                    if (showChildOutput)
                        Console.WriteLine ("Send request GPI {0}", txMessage);
                    ProjectTypePaneSite response =
                        nextGenerator.OrderTreeNode (txMessage, 130);
                    ComponentLayoutPaneSite.ClearTextFile (txMessage);
                    if (response != null)
                    {
                        // Feeds the reply to the GPI helper's ViewPlugin, the same method
                        // CleanControl pairs with code 130.
                        HideFunction.DetachMenu.ViewPlugin (response);
                        if (showChildOutput)
                            Console.WriteLine (HideFunction.DetachMenu);
                        ProjectTypePaneSite.ClearTextFile (response);
                    }
                    else
                    {
                        dataCollection.TraceEvent(TraceEventType.Error, 0, $"RequestGpiData: failed to get GPI data.");
                    }
                }
            }
        }
        /// <summary>
        /// Requests the last error with message 39. Payload byte 0 is the error number, and the
        /// remaining bytes are text decoded with Encoding.Default.
        /// </summary>
        public void ViewConfig()
        {
            lock (activeHandler)
            {
                if (nextGenerator == null)
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: Connection null.");
                    return;
                }
                if (!managerSet)
                {
                    ComponentLayoutPaneSite txMessage =
                        ComponentLayoutPaneSite.ShowDockingPane(39);
                    txMessage.SearchPackage ();
                    Console.WriteLine ("Send request last error message {0}",
                                       txMessage);
                    ProjectTypePaneSite response =
                        nextGenerator.OrderTreeNode (txMessage, 135);
                    ComponentLayoutPaneSite.ClearTextFile (txMessage);
                    if (response != null)
                    {
                        Console.WriteLine ("Got last error message {0}", response);
                        if (response.SplitImage > 0)
                        {
                            // For SplitImage 6 this prints byte 0 as the number and decodes bytes
                            // 1 to 5 as text. A payload of length 0 prints only the raw reply.
                            byte [] buffer = new byte [response.SplitImage - 1];
                            Array.Copy (response.CloneTextFile, 1, buffer, 0,
                                        response.SplitImage - 1);
                            Console.WriteLine ("  Error {0} \"{1}\"",
                                               response.CloneTextFile [0],
                                               System.Text.Encoding.Default.
                                               GetString (buffer));
                        }
                        ProjectTypePaneSite.ClearTextFile (response);
                    }
                    else
                    {
                        dataCollection.TraceEvent(TraceEventType.Error, 0, $"RequestErrorMessage: failed to get last error message.");
                    }
                }
            }
        }
        /// <summary>
        /// Requests the general status byte with message 43 and prints it, then prints bit 0 as
        /// video syncs and bit 2 as MIDI reception.
        /// </summary>
        public void DisconnectTextFile ()
        {
            lock (activeHandler)
            {
                if (nextGenerator == null)
                {
                    dataCollection.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: Connection null.");
                    return;
                }
                if (!managerSet)
                {
                    ComponentLayoutPaneSite txMessage =
                        ComponentLayoutPaneSite.ShowDockingPane(43);
                    txMessage.SearchPackage ();
                    ProjectTypePaneSite response =
                        nextGenerator.OrderTreeNode (txMessage, 139);
                    ComponentLayoutPaneSite.ClearTextFile (txMessage);
                    if (response != null)
                    {
                        Console.WriteLine("Gor general staus byte {0}", Convert.ToString(response.CloneTextFile[0], 2).PadLeft(8, '0'));
                        // The mask leaves the bit's own value, 1 for bit 0 or 4 for bit 2, so ">=
                        // 1" tests whether it is set. A byte of 5 (00000101) gives True for both
                        // lines.
                        Console.WriteLine("Video Syncs: {0}", ((response.CloneTextFile[0]) & (1 << 0)) >= 1);
                        Console.WriteLine("Receiving MIDI Information: {0}", ((response.CloneTextFile[0]) & (1 << 2)) >= 1);
                        ProjectTypePaneSite.ClearTextFile (response);
                    }
                    else
                    {
                        dataCollection.TraceEvent(TraceEventType.Error, 0, $"RequestGeneralStatusData: failed to get status data.");
                    }
                }
            }
        }



        /// <summary>
        /// Prints two configuration blocks: selector 0 and then selector 0x30. It reads bytes 1 to
        /// 3 of each, so each reply needs at least four bytes; byte 0 is not printed.
        /// </summary>
        public void UncheckRegistry()
        {
            byte[] configData;
            if (!SplitSelection(0,
                                out configData))
            {
                Console.WriteLine("Unable to get config data for {0}",
                                  containerCache);
                return;
            }
            Console.WriteLine("Config Data:");
            Console.WriteLine("Generator Standard: {0} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)",
                              configData[1]);
            Console.WriteLine
                ("Current Master Machine: {0} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)",
                 configData[2]);
            Console.WriteLine
                ("Timecode Generator Ref: {0} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)",
                 configData[3]);
            // Reached only after the first block printed; a failure here leaves the first block's
            // output in place.
            if (!SplitSelection(0x30,
                                out configData))
            {
                Console.WriteLine("Unable to get MIDI config data");
                return;
            }
            Console.WriteLine();
            Console.WriteLine("MIDI config data:");
            Console.WriteLine("Controller/Device: {0} (0 = Device, 1 = Controller)",
                              configData[1]);
            Console.WriteLine("MTC Enable: {0} (0 = Off, 1 = MTC On)",
                              configData[2]);
            Console.WriteLine
                ("Full Position: {0} (0 = MTC Full, 1 = MTC Locate)",
                 configData[3]);
        }

        public event EventHandler<DiskListPaneSite> uriID;
        /// <summary>
        /// Paired with code 128 in CleanControl. It accepts only payloads of exactly 5 bytes; a
        /// payload of any other length returns at once and raises no event.
        /// </summary>
        private void ProcessRegistry (ProjectTypePaneSite childHandler)
        {
            if (childHandler.SplitImage != 5)
                return;

            DiskListPaneSite renameVal = new DiskListPaneSite (childHandler.CloneTextFile);
            ProjectTypePaneSite.ClearTextFile (childHandler);

            // The handler is copied to a local first, so a concurrent unsubscribe cannot turn it
            // null between the check and the call. The same pattern is used by every parser below.
            EventHandler<DiskListPaneSite> updateValue = uriID;
            updateValue?.Invoke (this, renameVal);
        }

        public event EventHandler<ActivatorProviderPaneSite> namesInstance;
        /// <summary>
        /// Paired with code 129; accepts only 9-byte payloads. The wrapper is built before
        /// ClearTextFile is called on the response.
        /// </summary>
        private void PublishWindow (ProjectTypePaneSite childHandler)
        {
            if (childHandler.SplitImage != 9)
                return;

            ActivatorProviderPaneSite renameVal = new ActivatorProviderPaneSite (childHandler.CloneTextFile);
            ProjectTypePaneSite.ClearTextFile (childHandler);

            EventHandler<ActivatorProviderPaneSite> updateValue = namesInstance;
            updateValue?.Invoke (this, renameVal);
        }

        public event EventHandler<DiskEventArgsPaneSite> propStoreInitialized;
        /// <summary>
        /// Paired with code 135; accepts any payload of at least one byte.
        /// </summary>
        private void CloneXmlFile (ProjectTypePaneSite childHandler)
        {
            if (childHandler.SplitImage < 1)
                return;

            DiskEventArgsPaneSite renameVal = new DiskEventArgsPaneSite (childHandler.CloneTextFile);
            ProjectTypePaneSite.ClearTextFile (childHandler);

            EventHandler<DiskEventArgsPaneSite> updateValue = propStoreInitialized;
            updateValue?.Invoke (this, renameVal);
        }

        public event EventHandler<ControlConverterPaneSite> variableCount;
        /// <summary>
        /// Paired with code 138; accepts any payload of at least one byte.
        /// </summary>
        private void JoinBitmap (ProjectTypePaneSite childHandler)
        {
            if (childHandler.SplitImage < 1)
                return;

            ControlConverterPaneSite renameVal = new ControlConverterPaneSite (childHandler.CloneTextFile);
            ProjectTypePaneSite.ClearTextFile (childHandler);

            EventHandler<ControlConverterPaneSite> updateValue = variableCount;
            updateValue?.Invoke (this, renameVal);
        }

        public event EventHandler<NodeAttributePaneSite> timerSet;
        /// <summary>
        /// Paired with code 139; accepts only payloads of exactly one byte.
        /// </summary>
        private void LoadBitmap (ProjectTypePaneSite childHandler)
        {
            if (childHandler.SplitImage != 1)
                return;

            NodeAttributePaneSite renameVal = new NodeAttributePaneSite (childHandler.CloneTextFile);
            ProjectTypePaneSite.ClearTextFile (childHandler);

            EventHandler<NodeAttributePaneSite> updateValue = timerSet;
            updateValue?.Invoke (this, renameVal);
        }

        public event EventHandler<SymbolHelperPaneSite> addressMap;
        /// <summary>
        /// Paired with code 145; accepts any payload of at least one byte.
        /// </summary>
        private void ListReference (ProjectTypePaneSite childHandler)
        {
            if (childHandler.SplitImage < 1)
                return;

            SymbolHelperPaneSite renameVal = new SymbolHelperPaneSite (childHandler.CloneTextFile);
            ProjectTypePaneSite.ClearTextFile (childHandler);

            EventHandler<SymbolHelperPaneSite> updateValue = addressMap;
            updateValue?.Invoke (this, renameVal);
        }

        public event EventHandler<ActionStackPaneSite> lockSet;
        /// <summary>
        /// Paired with code 147; accepts only payloads of exactly one byte.
        /// </summary>
        private void EnableProcess (ProjectTypePaneSite childHandler)
        {
            if (childHandler.SplitImage != 1)
                return;

            ActionStackPaneSite renameVal = new ActionStackPaneSite (childHandler.CloneTextFile);
            ProjectTypePaneSite.ClearTextFile (childHandler);

            EventHandler<ActionStackPaneSite> updateValue = lockSet;
            updateValue?.Invoke (this, renameVal);
        }

        public event EventHandler<ServerHelperPaneSite> uriCollection;
        /// <summary>
        /// Paired with code 240; accepts only 5-byte payloads.
        /// </summary>
        private void TestContext (ProjectTypePaneSite childHandler)
        {
            if (childHandler.SplitImage != 5)
                return;

            ServerHelperPaneSite renameVal = new ServerHelperPaneSite (childHandler.CloneTextFile);
            ProjectTypePaneSite.ClearTextFile (childHandler);

            EventHandler<ServerHelperPaneSite> updateValue = uriCollection;
            updateValue?.Invoke (this, renameVal);
        }

        public event EventHandler<DeploymentCollectionPaneSite> childOutput;
        /// <summary>
        /// Paired with code 255; accepts only payloads of exactly one byte.
        /// </summary>
        private void DisconnectRegistry (ProjectTypePaneSite childHandler)
        {
            if (childHandler.SplitImage != 1)
                return;

            DeploymentCollectionPaneSite renameVal = new DeploymentCollectionPaneSite (childHandler.CloneTextFile);
            ProjectTypePaneSite.ClearTextFile (childHandler);

            EventHandler<DeploymentCollectionPaneSite> updateValue = childOutput;
            updateValue?.Invoke (this, renameVal);
        }

        /// <summary>
        /// Forwards to the GPI/GPO helper's OrderDisk without taking activeHandler.
        /// </summary>
        public void ClearDeployment (IODevice.ResourceHelper resource, PRIRORA.SolraLor.Domains.SubHost childHandler)
        {
            HideFunction.OrderDisk (resource, childHandler);
        }

        /// <summary>
        /// Forwards to the MIDI helper's AttachAssistant without taking activeHandler.
        /// </summary>
        public void PrintDrive (IODevice.ResourceHelper resource, PRIRORA.SolraLor.Domains.SubHost childHandler)
        {
            DisableCommand.AttachAssistant (resource, childHandler);
        }

        /// <summary>
        /// Progress arguments for RemoveTeltanex. ProgressPercent is the share of image bytes
        /// acknowledged so far, from 0 to 100, truncated to a whole number.
        /// </summary>
        public class ServerServicePaneSite : System.EventArgs
        {
            private int _progressPercent;
            public int ProgressPercent
            {
                get { return _progressPercent; }
                set { _progressPercent = value; }
            }
        }
    }
}
