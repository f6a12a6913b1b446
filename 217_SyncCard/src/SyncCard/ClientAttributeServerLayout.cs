/*
 * Drives a sync card over a connection held in the inherited managerToken field, guarded by the
 * inherited syncObjectAndsyncObjectCache lock. Each command follows the same pattern: build a
 * frame with EditorSetServerLayout.ProcessTextFile(command), finish it with TestPath, send it with
 * CopyEmulator (no reply) or QuoteAddin (wait for a given reply id), then release it with
 * DeployAspect and release any reply with LineTreeServerLayout.DeployAspect once it has been read.
 * PublishPartition attaches a connection, primes GPI state and registers per-id handlers that
 * check frame length and raise the matching events. The static UnregisterDirectory routine uses
 * core-status, reset and enable requests to bring a card into mode 2. A firmware update runs
 * EnterFirmwareUpdateMode, then 16-byte data chunks, then FinishProgramDownload, and the
 * fontInitializedAndsyncObjectCache flag keeps other requests from sending meanwhile.
 */
namespace SyncCard
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Diagnostics;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.TimecodeLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Helper class for sending board specific commands to the Sync Card and providing
    /// board specific events
    /// </summary>
    public abstract class ClientAttributeServerLayout : StreamCollectionServerLayout, QueueInvokerServerLayout, BuilderTokenServerLayout, NetworkSettingsServerLayout, MenuResolverServerLayout
    {
        /// <summary>
        /// Size of the expected data message for a request for GPI data.
        /// </summary>
        public const int namesHandleAndsyncObjectCache = 12;

        /// <summary>
        /// Size of the expected data message for a request for GPO data.
        /// </summary>
        public const int pathPositionAndsyncObjectCache = 12;

        /// <summary>
        /// Source name for timecode when the source is internal.
        /// </summary>
        internal const string activeGeneratorAndsyncObjectCache = "Internal";

        /// <summary>
        /// Object for sending commands to the sync card and routing responses
        /// </summary>
        private AssistantResolverServerLayout gpioDevice;

        /// <summary>
        /// Object for confirming timecode changes
        /// </summary>
        private PackageConverterServerLayout timecodeConfirmer;

        /// <summary>
        /// Object for requesting timecode changes
        /// </summary>
        private ProcessStreamServerLayout timecodeRequester;

        /// <summary>
        /// True until the first connection has been made.
        /// </summary>
        private bool isFirstConnect = true;

        /// <summary>
        /// Constructor for board specific port.
        /// </summary>
        /// <param name="nextPropStore">Text prepended to log entries.</param>
        protected ClientAttributeServerLayout(string nextPropStore)
            : base(nextPropStore)
        {
        }

        /// <summary>
        /// Trace source for logging events connection between the Master and Sync Cards
        /// </summary>
        protected static readonly SeverityTraceSource firstName = new SeverityTraceSource("SyncCard", true);
        
        /// <summary>
        /// Trace source for this device
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get
            {
                // The trace source is static, so every instance and the static startup routines
                // log to the same "SyncCard" source.
                return firstName;
            }
        }

        /// <summary>
        /// Return underlying generic connection object if exists.
        /// </summary>
        private MethodSetServerLayout Connection
        {
            get
            {
                // The "as" cast gives null when no connection is attached or when the attached one
                // is of another type; callers treat null as "no connection" and return false,
                // null, 0 or nothing.
                return this.managerToken as MethodSetServerLayout;
            }
        }

        /// <summary>
        /// Raise to handle GPI changes
        /// </summary>
        public event EventHandler<PaneSiteServerLayout> parentVersionAndsyncObjectCache;

        /// <summary>
        /// Raise to handle GPO changes
        /// </summary>
        public event EventHandler<ServerQueueServerLayout> logLengthAndsyncObjectCache;

        /// <summary>
        /// Raise to handle data changes
        /// </summary>
        public event EventHandler<WindowTokenServerLayout> activeNodeAndsyncObjectCache;

        /// <summary>
        /// Raise to handle general status changes
        /// </summary>
        public event EventHandler<EmulatorDesignerServerLayout> previousSessionAndsyncObjectCache;

        /// <summary>
        /// Raise to handle frequency monitor period changes
        /// </summary>
        public event EventHandler<DiskDesignerServerLayout> categoryTokenAndsyncObjectCache;

        /// <summary>
        /// Raise to handle inter message time changes
        /// </summary>
        public event EventHandler<PathEditorServerLayout> lastCancelAndsyncObjectCache;

        /// <summary>
        /// Raise to handle last error message changes
        /// </summary>
        public event EventHandler<StreamTreeServerLayout> cancelCountAndsyncObjectCache;

        /// <summary>Raise to handle timecode changes</summary>
        public event EventHandler<DeploymentContextServerLayout> parentTimerAndsyncObjectCache;

        /// <summary>
        /// Raise to handle port health changes
        /// </summary>
        /// <remarks>Only raised for PRIRORA boards</remarks>
        public event EventHandler<ConditionAttributeServerLayout> wrapperHandleAndsyncObjectCache;

        /// <summary>
        /// Gets request sender and return value routing object.
        /// </summary>
        public ViewSiteServerLayout PublishAspect
        {
            get
            {
                // Exposes the same gpioDevice object that ToggleMenu holds, under the
                // ViewSiteServerLayout type; it is null until ToggleMenu has been assigned.
                return this.gpioDevice;
            }
        }

        /// <summary>
        /// Gets or sets request sender and return value routing object.
        /// </summary>
        internal AssistantResolverServerLayout ToggleMenu
        {
            get
            {
                return this.gpioDevice;
            }
            set
            {
                // PublishPartition, ReduceNode, ExitFunction, OpenFunction and UncheckSelection
                // all dereference gpioDevice, so it has to be set before any of them runs.
                this.gpioDevice = value;
            }
        }

        /// <summary>
        /// Gets or sets object for confirming timecode changes
        /// </summary>
        public PackageConverterServerLayout AllocateMethod
        {
            get
            {
                return this.timecodeConfirmer;
            }

            set
            {
                // PublishPartition registers the handler for id 141 from this object, and
                // CleanNode and OpenFunction use it, so it must be assigned before a connection is
                // published.
                this.timecodeConfirmer = value;
            }
        }

        /// <summary>
        /// Gets or sets object for requesting timecode changes
        /// </summary>
        public ProcessStreamServerLayout UnregisterPath
        {
            get
            {
                return this.timecodeRequester;
            }

            set
            {
                // PublishPartition takes many of its frame handlers and the initial source setting
                // from this object, and OpenFunction reads its state, so it must be set before
                // connecting.
                this.timecodeRequester = value;
            }
        }

        /// <summary>
        /// Called by the NetworkEditor port when connection state changes.
        /// </summary>
        /// <param name="connectState">New connection state.</param>
        /// <param name="connectionHost">Connection host.</param>
        public void UncheckSelection(IODevice.StoreTableServerLayout connectState, SubHost connectionHost)
        {
            // The state change goes to the GPIO routing object and is not handled here; no lock is
            // taken.
            this.ToggleMenu.SearchPartition(connectState, connectionHost);
        }

        /// <summary>
        /// Called by the Network port when sending may be blocked.
        /// </summary>
        /// <param name="connectState">New connection state.</param>
        /// <param name="connectionHost">Connection host.</param>
        public void CleanNode(IODevice.StoreTableServerLayout connectState, SubHost connectionHost)
        {
            // Unlike UncheckSelection, this notification goes to the timecode confirmer and not to
            // the GPIO routing object.
            this.AllocateMethod.QuoteReference(connectState, connectionHost);
        }

        /// <summary>
        /// Update the GPO states.
        /// </summary>
        public void ExitFunction()
        {
            // The GPO update is left entirely to the PrintStub of the GPIO routing object; nothing
            // is sent from this class and no lock is taken.
            this.ToggleMenu.PrintStub.DeployStore();
        }

        /// <summary>
        /// Outputs description of sync generator to console.
        /// </summary>
        public override void OpenFunction(string nextPropStore)
        {
            // The base description is printed first with the same prefix, so the sync generator
            // lines follow the generic port lines at the same indent.
            base.OpenFunction(nextPropStore);
            Console.WriteLine("{0}Internal Frame Rates: {1}", nextPropStore, this.UnregisterPath.InsertEditor);
            Console.WriteLine("{0}Timecode Port UID: {1}", nextPropStore, this.UnregisterPath.TimecodePortUid);
            // The MIDI port UID is read from the timecode confirmer field, while the other
            // timecode lines come from the requester exposed as UnregisterPath.
            Console.WriteLine("{0}MIDI Port UID: {1}", nextPropStore, this.timecodeConfirmer.DeployIcon);
            Console.WriteLine("{0}Last Time: {1}", nextPropStore, this.UnregisterPath.ReplaceDisk);
            Console.WriteLine("{0}Current Frame Rate: {1}", nextPropStore, this.UnregisterPath.CurrentFrameRate);
            Console.WriteLine("{0}Current Source: {1}", nextPropStore, this.UnregisterPath.CurrentSource);
            Console.WriteLine("{0}GPI States:", nextPropStore);
            // Each state list is printed with the prefix plus two spaces, so it nests under its
            // "GPI States:" or "GPO States:" heading.
            ClientAttributeServerLayout.AddActivity(nextPropStore + "  ", this.ToggleMenu.DeployIcon.GenerateStream);
            Console.WriteLine("{0}GPO States:", nextPropStore);
            ClientAttributeServerLayout.AddActivity(nextPropStore + "  ", this.ToggleMenu.PrintStub.GenerateStream);
        }

        /// <summary>
        /// Sends a message to the sync card
        /// </summary>
        /// <param name="messageToSend">Message to send.</param>
        /// <returns>True if command sent.</returns>
        bool MenuResolverServerLayout.FormatPane(EditorSetServerLayout messageToSend)
        {
            // A null message is rejected with an exception before the lock is taken, so misuse is
            // not mistaken for the "not sent" false result.
            if (messageToSend == null)
            {
                throw new ArgumentNullException("messageToSend");
            }

            // The same lock is held by the firmware update routines, so a send cannot interleave
            // with the download mode sequence.
            lock (this.syncObjectAndsyncObjectCache)
            {
                // The flag is true while a firmware download is in progress; the message is
                // dropped and false reports it as not sent.
                if (this.fontInitializedAndsyncObjectCache)
                {
                    return false;
                }

                // This fire-and-forget path checks managerToken directly and not Connection, so it
                // works with any connection type; the result is whatever CopyEmulator reports.
                if (this.managerToken == null)
                {
                    return false;
                }

                return this.managerToken.CopyEmulator(messageToSend);
            }
        }

        /// <summary>
        /// Sends a message to the sync card that expects a reply
        /// </summary>
        /// <param name="messageToSend">Message to send.</param>
        /// <returns>True if message sent.</returns>
        bool MenuResolverServerLayout.PrintBitmap(EditorSetServerLayout messageToSend)
        {
            if (messageToSend == null)
            {
                throw new ArgumentNullException("messageToSend");
            }

            lock (this.syncObjectAndsyncObjectCache)
            {
                if (this.fontInitializedAndsyncObjectCache)
                {
                    return false;
                }

                // Only a MethodSetServerLayout offers ChangeGroup, so any other connection type
                // makes this return false exactly like a missing connection.
                MethodSetServerLayout connection = this.Connection;
                if (connection == null)
                {
                    return false;
                }

                return connection.ChangeGroup(messageToSend);
            }
        }

        /// <summary>
        /// Sends a message to the sync card and gets the reply
        /// </summary>
        /// <param name="messageToSend">Message to send.</param>
        /// <param name="replyId">Identifier of the expected reply.</param>
        /// <returns>Reply message from the sync card or null.</returns>
        LineTreeServerLayout MenuResolverServerLayout.CheckSolution(EditorSetServerLayout messageToSend, byte replyId)
        {
            if (messageToSend == null)
            {
                throw new ArgumentNullException("messageToSend");
            }

            lock (this.syncObjectAndsyncObjectCache)
            {
                if (this.fontInitializedAndsyncObjectCache)
                {
                    return null;
                }

                MethodSetServerLayout connection = this.Connection;
                // Null means busy, no suitable connection, or no reply from QuoteAddin. Elsewhere
                // in this class reply frames are released with LineTreeServerLayout.DeployAspect
                // after being read.
                return connection == null ? null : connection.QuoteAddin(messageToSend, replyId);
            }
        }

        /// <summary>
        /// Use this port to communicate with the sync card.
        /// </summary>
        internal void PublishPartition(MethodSetServerLayout connection, string name)
        {
            // The whole connect sequence runs under the lock, so no other command from this
            // instance can be sent between storing the connection, priming GPI state and
            // registering handlers.
            lock (this.syncObjectAndsyncObjectCache)
            {
                // The connection must be stored before the calls below, because ReduceNode and
                // RequestMainStatusVersion read it back through the Connection property.
                this.managerToken = connection;
                this.lineInitializedAndsyncObjectCache = name;
                ((TraceSource)PRIRORA.Severity.SeverityTraces.SystemEventTrace).TraceEvent(TraceEventType.Information, 0, "Connecting to sync card {0}", this.OrderAssembly);
                ((TraceSource)this.Trace).TraceEvent(TraceEventType.Verbose, 0, "Connecting to sync card {0}", this.OrderAssembly);

                // Asks for the GPI states at once so the GPIO routing object holds current values
                // right after connecting; ReduceNode takes the same lock again, which C# allows on
                // the thread that already holds it.
                this.ReduceNode(false);
                this.gpioDevice.PrintStub.CheckDatabase();

                // The main-status revision, or 0 when the request fails, is handed to the firmware
                // updater held by the GroupEditorServerLayout singleton.
                Singleton<GroupEditorServerLayout>.Instance.SyncCardFirmwareUpdater.DisconnectAspect = this.RequestMainStatusVersion();

                // ConnectBitmap runs only on the first connection of this instance; later
                // reconnects skip it.
                if (this.isFirstConnect)
                {
                    this.UnregisterPath.ConnectBitmap(QueueTokenServerLayout.syncObjectCache);
                }

                // Each incoming frame id gets its own handler. Several ids match the reply ids
                // awaited elsewhere in this class: 128 by GetMainStatus, 129 by GetConfigData, 130
                // by ReduceNode, 135 by ReplaceDatabase, 139 by SelectServer, 240 by core status
                // and FinishProgramDownload, and 255 by the download requests.
                connection.AttachContext(128, this.ProcessGpiStates);
                connection.AttachContext(129, this.ProcessGpoStates);
                // GPI data frames with id 130 go to the same SelectBookmark method that ReduceNode
                // calls with its direct reply, so both paths update the GPI state the same way.
                connection.AttachContext(130, this.gpioDevice.DeployIcon.SelectBookmark);
                connection.AttachContext(131, this.UnregisterPath.FindStore);
                connection.AttachContext(132, this.UnregisterPath.TestPath);
                connection.AttachContext(133, this.UnregisterPath.DetachWindow);
                connection.AttachContext(134, this.UnregisterPath.SplitAspect);
                connection.AttachContext(135, this.ProcessData);
                connection.AttachContext(136, this.UnregisterPath.TestEmulator);
                connection.AttachContext(137, this.UnregisterPath.SearchToolbar);
                connection.AttachContext(138, this.ProcessGeneralStatus);
                connection.AttachContext(139, this.ProcessFrequencyMonitorPeriod);
                connection.AttachContext(141, this.timecodeConfirmer.PrintStub.UncheckDirectory);
                connection.AttachContext(144, this.UnregisterPath.DisableActivator);
                connection.AttachContext(145, this.ProcessInterMessageTime);
                connection.AttachContext(147, this.ProcessLastError);
                connection.AttachContext(240, this.ProcessTimecode);
                connection.AttachContext(255, this.ProcessPortHealth);

                // On the first connection only, the code waits one second after registering the
                // handlers and then sets the current timecode source to the internal source.
                if (this.isFirstConnect)
                {
                    Thread.Sleep(1000);
                    this.UnregisterPath.CurrentSource = TimecodeSourceNames.InternalSource;
                }

                // Cleared after every call, so only the very first PublishPartition on this
                // instance runs the ConnectBitmap call and the source reset.
                this.isFirstConnect = false;
            }
        }

        /// <summary>
        /// Start board up.
        ///     1. Reset card if in main mode at startup.
        ///     2. Make sure is in main mode.
        ///     3. Request the main status to make sure in main mode.
        /// </summary>
        /// <param name="connection">Port to start board on.</param>
        /// <returns>True if started OK, else false</returns>
        internal static bool UnregisterDirectory(MethodSetServerLayout connection)
        {
            // Request the operating mode to see if it's required to reset the card at startup
            firstName.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting core status");
            // RequestCoreStatusStatus returns 255 when no reply comes, so a failed request is
            // never read as a real mode.
            byte mode = ClientAttributeServerLayout.RequestCoreStatusStatus(connection);
            // Mode 2 is the main program mode. A card already in it at startup is reset first, so
            // the steps below bring it back into that mode from its reset state.
            if (mode == 2)
            {
                firstName.TraceEvent(TraceEventType.Warning, 0, "StartSyncCard: Resetting card as in main program mode at statup.");

                if (!ClientAttributeServerLayout.ResetCard(connection))
                {
                    firstName.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                // Each reset and each enable is followed by a one-second wait before the card is
                // asked for its status again.
                Thread.Sleep(1000);
            }

            // Check if in main program mode
            mode = ClientAttributeServerLayout.RequestCoreStatusStatus(connection);
            if (mode != 2)
            {
                firstName.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Card in mode {0} not main program. Trying to enter main program mode.", mode);
                // Only mode 0 passes without an error entry; any other non-2 value, including 255
                // from a failed request, is also logged as an error.
                if (mode != 0)
                {
                    firstName.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Sync card in mode {0} when discovered.", mode);
                }

                // A failed enable is not fatal here: mode stays not equal to 2, so the
                // reset-and-enable block below makes a second attempt.
                if (!ClientAttributeServerLayout.EnableMainProgram(connection))
                {
                    firstName.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to enable main program mode. Will try resetting card.");
                }
                else
                {
                    // Example: the card reports 0, the enable succeeds, and after the wait the
                    // status reads 2, so the recovery block below is skipped and only the main
                    // status check remains.
                    Thread.Sleep(1000);
                    mode = ClientAttributeServerLayout.RequestCoreStatusStatus(connection);
                    firstName.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Status is {0} after enabling main program mode.", mode);
                }
            }

            // Second attempt: reset, wait, enable, wait, then re-check. Any failed send or a mode
            // other than 2 at the end returns false with no further retry.
            if (mode != 2)
            {
                firstName.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Resetting card as not in main program mode (in mode {0}).", mode);
                if (!ClientAttributeServerLayout.ResetCard(connection))
                {
                    firstName.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                Thread.Sleep(1000);

                firstName.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Enabling main program mode");
                if (!ClientAttributeServerLayout.EnableMainProgram(connection))
                {
                    firstName.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed trying to enable main program mode after reset.");
                    return false;
                }

                Thread.Sleep(1000);

                mode = ClientAttributeServerLayout.RequestCoreStatusStatus(connection);
                if (mode != 2)
                {
                    firstName.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Sync card not in Main Program mode after reset. Mode is {0}", mode);
                    return false;
                }
            }

            firstName.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting main status.");
            // The final check uses the main status request (command 32, reply 128) instead of core
            // status, so the card has to report mode 2 on both paths before startup counts as OK.
            if (ClientAttributeServerLayout.RequestMainStatusMode(connection) != 2)
            {
                firstName.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Sync card not in Main Program mode when requesting main status.");
                return false;
            }

            firstName.TraceEvent(TraceEventType.Information, 0, "StartSyncCard: Started OK...");
            return true;
        }

        /// <summary>
        /// Resets the card, marks the link busy, calls CloseFunction, waits two seconds, then sends
        /// command 114 and waits for a reply with id 255 that accepts the request. On success it
        /// returns true with the busy flag still set and without calling ExitPlugin, so the caller
        /// must run FinishProgramDownload afterwards to restore the link.
        /// </summary>
        private bool EnterFirmwareUpdateMode()
        {
            lock (this.syncObjectAndsyncObjectCache)
            {
                var connection = this.Connection;

                if (connection == null)
                {
                    this.Trace.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Connection null.");
                    return false;
                }

                // The reset goes through BuildCommand, which takes the same lock again; C# locks
                // are re-entrant, so this does not block.
                this.BuildCommand();
                // From here on FormatPane, PrintBitmap, CheckSolution and the request methods
                // return false or null. This keeps other traffic off the link during the download.
                // The flag is cleared in FinishProgramDownload, or below when the request fails.
                this.fontInitializedAndsyncObjectCache = true;
                connection.CloseFunction();
                Thread.Sleep(2000);
                // The request frame is released right after QuoteAddin returns, whether or not a
                // reply arrived.
                var request = EditorSetServerLayout.ProcessTextFile(114);
                request.TestPath();
                var reply = connection.QuoteAddin(request, 255);
                EditorSetServerLayout.DeployAspect(request);
                if (reply != null)
                {
                    // The request counts as accepted only when the reply has a payload of at least
                    // one byte and that first byte is 1; the reply is released before the result
                    // is acted on.
                    var accepted = reply.UnregisterAspect != null && reply.ExitComponent > 0 && reply.UnregisterAspect[0] == 1;
                    LineTreeServerLayout.DeployAspect(reply);
                    if (accepted)
                    {
                        return true;
                    }

                    this.Trace.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Bad response to download mode request.");
                }
                else
                {
                    this.Trace.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
                }

                  // On failure the connection is restored, the busy flag cleared and main mode
                  // re-enabled here. Callers only reach FinishProgramDownload after success.
                  connection.ExitPlugin();
                  this.fontInitializedAndsyncObjectCache = false;
                  this.ChangeDockingPane();
                  return false;
            }
        }
        /// <summary>
        /// Ends a download by sending command 116 and waiting for reply id 240. The link is then
        /// restored whatever the outcome: ExitPlugin is called, the busy flag is cleared and main
        /// program mode is re-enabled. Returns true only when the reply arrived.
        /// </summary>
        private bool FinishProgramDownload()
        {
            lock (this.syncObjectAndsyncObjectCache)
            {
                var connection = this.Connection;

                if (connection == null)
                {
                    this.Trace.TraceEvent(TraceEventType.Error, 0, "FinishProgramDownload: Connection null.");
                    return false;
                }

                var result = false;
                var request = EditorSetServerLayout.ProcessTextFile(116);
                request.TestPath();
                var reply = connection.QuoteAddin(request, 240);
                EditorSetServerLayout.DeployAspect(request);
                if (reply != null)
                {
                    // Revision, build date and status are read in this order from successive
                    // SaveAssembly and ClearMenu calls; the result is only logged in hex and is
                    // not checked.
                    var revision = reply.SaveAssembly();
                    var buildDate = reply.SaveAssembly();
                    var status = reply.ClearMenu();
                    LineTreeServerLayout.DeployAspect(reply);

                    this.Trace.TraceEvent(TraceEventType.Information, 0, "FinishProgramDownload: Core status after download for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}", connection.InsertSymbol, revision, buildDate, status);
                    result = true;
                }

                // These steps also run when no reply came, so a download that fails to finish
                // still gives the link back to normal traffic.
                connection.ExitPlugin();
                this.fontInitializedAndsyncObjectCache = false;
                // ChangeDockingPane takes the lock again, which is allowed for the thread already
                // holding it; the result of the enable is not part of the return value.
                this.ChangeDockingPane();
                return result;
            }
        }

        /// <summary>
        /// Update firmware.
        /// </summary>
        /// <param name="fileName">Name of file containing firmware update.</param>
        /// <param name="eventHandler">Raised on each packet sent.</param>
        /// <returns>True if upgrade completed successfully.</returns>
        internal bool DetachDrive(string fileName, EventHandler<ClientAttributeServerLayout.MethodConverterServerLayout> eventHandler)
        {
            // The whole update holds the lock, so every other locked method on this instance waits
            // until programming ends or fails.
            lock (this.syncObjectAndsyncObjectCache)
            {
                var connection = this.Connection;

                if (connection == null)
                {
                    this.Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Connection null.");
                    return false;
                }

                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "SyncCard: FirmwareUpdate: Starting update firmware from file \"{0}\"", fileName);

                byte[] firmware;
                try
                {
                    // Any exception while reading the file, such as a missing file or denied
                    // access, is logged and turned into a false result before the card is touched.
                    firmware = File.ReadAllBytes(fileName);
                }
                catch (Exception ex)
                {
                    this.Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Reading firmware file failed with {0}", ex);
                    return false;
                }

                var result = false;
                this.Trace.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Read in {0} bytes", firmware.Length);

                // The limit is 128 * 1024 = 131072 bytes, and a file of exactly that size is
                // accepted. An empty file also passes: download mode is entered, the loop sends
                // nothing, and the result depends only on FinishProgramDownload.
                if (firmware.Length <= 128 * 1024)
                {
                    this.Trace.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: The firmware looks OK");

                    var inDownloadMode = this.EnterFirmwareUpdateMode();
                    if (inDownloadMode)
                    {
                        this.Trace.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Entered download mode OK... Sending data...");

                        var chunksOk = true;
                        var position = 0;
                        // The firmware is sent in chunks of at most 16 bytes. Example: a 40-byte
                        // file goes as three messages at positions 0, 16 and 32 with lengths 16,
                        // 16 and 8.
                        while (position < firmware.Length)
                        {
                            var length = firmware.Length - position;

                            if (length > 16)
                            {
                                length = 16;
                            }

                            var dataMessage = EditorSetServerLayout.ProcessTextFile(115);
                            // The chunk length is cast to byte; it never exceeds 16, so the cast
                            // keeps its value.
                            dataMessage.FindStore(firmware, position, (byte)length);
                            dataMessage.TestPath();

                            this.Trace.TraceEvent(TraceEventType.Verbose, 0, "FirmwareUpdate: Send data position:{0} length:{1} data:{2}", position, length, dataMessage);
                            // The send tick count is kept only to log the ack round-trip time in
                            // milliseconds on success.
                            var sendTime = Environment.TickCount;
                            var ack = connection.QuoteAddin(dataMessage, 255);
                            // The data message is released as soon as QuoteAddin returns, before
                            // the ack is checked.
                            EditorSetServerLayout.DeployAspect(dataMessage);

                            // A bad or missing ack is logged and stops sending. The finish step
                            // still runs to restore the link, but the update reports failure.
                            if (ack == null)
                            {
                                chunksOk = false;
                                this.Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Failed to get data ack at position:{0} length:{1}", position, length);
                            }
                            else if (ack.ExitComponent == 0)
                            {
                                chunksOk = false;
                                this.Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Got empty data ack at position:{0} length:{1}", position, length);
                            }
                            else if (ack.UnregisterAspect[0] != 1)
                            {
                                chunksOk = false;
                                this.Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Unexpected data ack value:{0:x} at position:{1} length:{2}", ack.UnregisterAspect[0], position, length);
                            }
                            else if (ack.UnregisterAspect[0] == 1)
                            {
                                this.Trace.TraceEvent(TraceEventType.Verbose, 0, "FirmwareUpdate: Got ack for position:{0} length:{1} after {2}", position, length, Environment.TickCount - sendTime);
                            }

                            // The ack frame is released after it has been checked and logged,
                            // whatever its content.
                            if (ack != null)
                            {
                                LineTreeServerLayout.DeployAspect(ack);
                            }

                            if (!chunksOk)
                            {
                                break;
                            }

                            // The position advances only after a good ack, so the progress below
                            // counts acknowledged bytes only.
                            position += length;

                            if (eventHandler != null)
                            {
                                // Example: for a 40-byte file the progress reads 40 after the
                                // first chunk, 80 after the second and 100 after the last. The int
                                // cast truncates, so 1 of 3 bytes gives 33.
                                var progress = new ClientAttributeServerLayout.MethodConverterServerLayout
                                {
                                    ProgressPercent = (int)(((float)position / (float)firmware.Length) * 100.0)
                                };

                                eventHandler(this, progress);
                            }

                            // A 10 ms pause follows each acknowledged chunk before the next one is
                            // built.
                            Thread.Sleep(10);
                        }

                        this.Trace.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: All data sent.");
                         // FinishProgramDownload is the left operand, so it runs even when the
                         // loop stopped on a bad ack; the update succeeds only if both the finish
                         // and every chunk succeeded.
                         result = this.FinishProgramDownload() && chunksOk;

                        if (result)
                        {
                            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "SyncCard: FirmwareUpdate: Programming finished OK.");
                        }
                        else
                        {
                            this.Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Programming failed to finish...");
                        }
                    }
                    else
                    {
                        this.Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Failed to put card into download mode.");
                    }
                }
                else
                {
                    this.Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Firmware longer than 128k so not programming...");
                }

                return result;
            }
        }

        /// <summary>
        /// Return the sync cards main status.
        /// </summary>
        /// <param name="connection">Port to request the status on.</param>
        /// <param name="revision">If successful return Revision part of core version.</param>
        /// <param name="buildDate">If successful return Build Date part of core version.</param>
        /// <param name="mode">If successful return operating mode.</param>
        /// <returns>True if got main status successfully.</returns>
        private static bool GetMainStatus(MethodSetServerLayout connection, out ushort revision, out ushort buildDate, out byte mode)
        {
            // When connection.BatchBuildIcon is true no request is sent and the method fails. It
            // takes no lock and does not look at the busy flag; callers that need the lock take it
            // themselves.
            if (!connection.BatchBuildIcon)
            {
                var request = EditorSetServerLayout.ProcessTextFile(32);
                request.TestPath();
                var reply = connection.QuoteAddin(request, 128);
                EditorSetServerLayout.DeployAspect(request);
                if (reply != null)
                {
                    // Revision and build date come from two successive SaveAssembly calls,
                    // followed by the mode byte; the assignments follow the order in which the
                    // values are read.
                    revision = reply.SaveAssembly();
                    buildDate = reply.SaveAssembly();
                    mode = reply.ClearMenu();
                    LineTreeServerLayout.DeployAspect(reply);
                    return true;
                }
            }

            // On failure the outputs are 0, 0 and 255, so a caller reading mode without checking
            // the result still sees the failure value 255 and never mode 2.
            revision = 0;
            buildDate = 0;
            mode = 255;
            return false;
        }

        /// <summary>
        /// Return the sync cards operating mode.
        /// </summary>
        /// <returns>Operating mode if get status operation OK. 255 if operation failed.</returns>
        private static byte RequestMainStatusMode(MethodSetServerLayout connection)
        {
            ushort revision, buildDate;
            byte mode;

            // This static wrapper is used by the startup routine, which calls it without taking
            // any instance lock.
            if (ClientAttributeServerLayout.GetMainStatus(connection, out revision, out buildDate, out mode))
            {
                return mode;
            }

            return 255;
        }

        /// <summary>
        /// Return the sync cards revision part of core version.
        /// May fail with operation failed.
        /// </summary>
        private ushort RequestMainStatusVersion()
        {
            lock (this.syncObjectAndsyncObjectCache)
            {
                MethodSetServerLayout connection = this.Connection;
                if (connection == null)
                {
                    this.Trace.TraceEvent(TraceEventType.Error, 0, "RequestMainStatusVersion: Connection null.");
                    // Both a missing connection and a failed request give 0, so callers cannot
                    // tell the two cases apart from the return value.
                    return 0;
                }

                ushort revision, buildDate;
                byte mode;
                if (ClientAttributeServerLayout.GetMainStatus(connection, out revision, out buildDate, out mode))
                {
                    return revision;
                }

                return 0;
            }
        }

        /// <summary>
        /// Display the main status.
        /// </summary>
        public void ToggleCommand()
        {
            lock (this.syncObjectAndsyncObjectCache)
            {
                MethodSetServerLayout connection = this.Connection;
                if (connection == null)
                {
                    this.Trace.TraceEvent(TraceEventType.Error, 0, "ShowMainStatus: Connection null.");
                    return;
                }

                ushort revision, buildDate;
                byte mode;

                if (ClientAttributeServerLayout.GetMainStatus(connection, out revision, out buildDate, out mode))
                {
                    // Revision and build date are shown as four hex digits and mode as two; for
                    // example, revision 0x12 prints as 0x0012.
                    var text = string.Format("GetMainStatus for {0}: Rev 0x{1:x4} Build 0x{2:x4} Status 0x{3:x2}", connection.InsertSymbol, revision, buildDate, mode);
                    Console.WriteLine(text);
                }
            }
        }

        /// <summary>
        /// Get the sync cards core status.
        /// </summary>
        /// <returns>True if got core status successfully.</returns>
        private static bool GetCoreStatus(MethodSetServerLayout connection, out ushort revision, out ushort buildDate, out byte mode)
        {
            // The outputs are set to zero first, so a failed request leaves mode at 0.
            // RequestCoreStatusStatus uses the return value to report 255 instead. Unlike
            // GetMainStatus, there is no BatchBuildIcon check and no null check, so the connection
            // must not be null.
            revision = 0;
            buildDate = 0;
            mode = 0;

            // Core status uses command 112 and waits for reply id 240, the same reply id
            // FinishProgramDownload waits for.
            var request = EditorSetServerLayout.ProcessTextFile(112);
            request.TestPath();
            var reply = connection.QuoteAddin(request, 240);
            EditorSetServerLayout.DeployAspect(request);
            if (reply != null)
            {
                revision = reply.SaveAssembly();
                buildDate = reply.SaveAssembly();
                mode = reply.ClearMenu();
                LineTreeServerLayout.DeployAspect(reply);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Return the operating mode from the sync cards core status.
        /// </summary>
        private static byte RequestCoreStatusStatus(MethodSetServerLayout connection)
        {
            ushort revision, buildDate;
            byte mode;
            if (ClientAttributeServerLayout.GetCoreStatus(connection, out revision, out buildDate, out mode))
            {
                ClientAttributeServerLayout.firstName.TraceEvent(TraceEventType.Verbose, 0, "RequestCoreStatusStatus: Got status {0}", mode);
                return mode;
            }

            // 255 keeps a failed request apart from a real mode 0, which UnregisterDirectory
            // treats differently from other modes.
            return 255;
        }

        /// <summary>
        /// Display the sync cards core status
        /// </summary>
        public void JoinActivity()
        {
            lock (this.syncObjectAndsyncObjectCache)
            {
                MethodSetServerLayout connection = this.Connection;
                if (connection == null)
                {
                    this.Trace.TraceEvent(TraceEventType.Error, 0, "ShowCoreStatus: Connection null.");
                    return;
                }

                ushort revision, buildDate;
                byte mode;
                if (ClientAttributeServerLayout.GetCoreStatus(connection, out revision, out buildDate, out mode))
                {
                    Console.WriteLine("GetCoreStatus for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}", connection.InsertSymbol, revision, buildDate, mode);
                }
            }
        }

        /// <summary>
        /// Resets the card.
        /// </summary>
        private static bool ResetCard(MethodSetServerLayout connection)
        {
            // Null is checked here because BuildCommand passes the Connection property, which can
            // be null.
            if (connection == null)
            {
                ClientAttributeServerLayout.firstName.TraceEvent(TraceEventType.Error, 0, "ResetCard: Connection null.");
                return false;
            }

            // No reset is sent while connection.BatchBuildIcon is true, which keeps the reset from
            // interrupting that state.
            if (connection.BatchBuildIcon)
            {
                ClientAttributeServerLayout.firstName.TraceEvent(TraceEventType.Error, 0, "ResetCard: Cannot reset because updating firmware.");
                return false;
            }

            var request = EditorSetServerLayout.ProcessTextFile(117);
            request.TestPath();
            // The reset is sent without waiting for a reply; true only means CopyEmulator reported
            // the frame as sent.
            var sent = connection.CopyEmulator(request);
            EditorSetServerLayout.DeployAspect(request);
            return sent;
        }

        /// <summary>
        /// Resets the card.
        /// </summary>
        public bool BuildCommand()
        {
            lock (this.syncObjectAndsyncObjectCache)
            {
                // No busy-flag check here, unlike ToggleProcess and PrintNode;
                // EnterFirmwareUpdateMode relies on this reset just before it sets the flag.
                return ClientAttributeServerLayout.ResetCard(this.Connection);
            }
        }

        /// <summary>
        /// Resets the EEPROM.
        /// </summary>
        public bool ToggleProcess()
        {
            lock (this.syncObjectAndsyncObjectCache)
            {
                // Like FormatPane, this checks managerToken directly, so any connection type can
                // receive the command.
                if (this.managerToken == null)
                {
                    this.Trace.TraceEvent(TraceEventType.Error, 0, "ResetEeprom: Connection null.");
                    return false;
                }

                // Command 8 is sent without waiting for a reply and only while no firmware
                // download is running; otherwise false is returned.
                if (!this.fontInitializedAndsyncObjectCache)
                {
                    var request = EditorSetServerLayout.ProcessTextFile(8);
                    request.TestPath();
                    var sent = this.managerToken.CopyEmulator(request);
                    EditorSetServerLayout.DeployAspect(request);
                    return sent;
                }

                return false;
            }
        }

        /// <summary>
        /// Enables main program mode.
        /// </summary>
        private static bool EnableMainProgram(MethodSetServerLayout connection)
        {
            if (connection == null)
            {
                ClientAttributeServerLayout.firstName.TraceEvent(TraceEventType.Error, 0, "EnableMainProgram: Connection null.");
                return false;
            }

            // The enable command 113 is refused while connection.BatchBuildIcon is true; it is
            // sent without waiting for a reply.
            if (!connection.BatchBuildIcon)
            {
                var request = EditorSetServerLayout.ProcessTextFile(113);
                request.TestPath();
                var sent = connection.CopyEmulator(request);
                EditorSetServerLayout.DeployAspect(request);
                return sent;
            }

            return false;
        }

        /// <summary>
        /// Enables main program mode.
        /// </summary>
        public bool ChangeDockingPane()
        {
            lock (this.syncObjectAndsyncObjectCache)
            {
                // Used by the firmware routines to bring the card back to main program mode after
                // a download or after a failed attempt to enter download mode.
                return ClientAttributeServerLayout.EnableMainProgram(this.Connection);
            }
        }

        /// <summary>
        /// Get 128 bytes config data into buffer.
        /// </summary>
        /// <param name="readPosition">Offset into eerom to read data from.</param>
        /// <param name="ackBuffer">Bytes read.</param>
        /// <returns>True if read OK, else false.</returns>
        private bool GetConfigData(byte readPosition, out byte[] ackBuffer)
        {
            lock (this.syncObjectAndsyncObjectCache)
            {
                // ackBuffer is null on every failure path, including when the link is busy with a
                // firmware download.
                ackBuffer = null;
                var connection = this.Connection;

                if (connection == null)
                {
                    this.Trace.TraceEvent(TraceEventType.Error, 0, "GetConfigData: Connection null.");
                    return false;
                }

                if (!this.fontInitializedAndsyncObjectCache)
                {
                    var request = EditorSetServerLayout.ProcessTextFile(33);
                    // The read offset is added to the request as a single byte before TestPath
                    // finishes the frame.
                    request.ListDeployment(readPosition);
                    request.TestPath();
                    var reply = connection.QuoteAddin(request, 129);
                    EditorSetServerLayout.DeployAspect(request);
                    if (reply != null)
                    {
                        Console.WriteLine("Got config data {0}", reply);

                        // The payload is copied into a new array of exactly ExitComponent bytes
                        // before the reply is released, so the caller's buffer does not depend on
                        // the released frame.
                        ackBuffer = new byte[reply.ExitComponent];
                        Array.Copy(reply.UnregisterAspect, ackBuffer, reply.ExitComponent);
                        LineTreeServerLayout.DeployAspect(reply);
                        return true;
                    }
                }

                 return false;
            }
        }

        /// <summary>
        /// Resets the error flag.
        /// </summary>
        public bool PrintNode()
        {
            lock (this.syncObjectAndsyncObjectCache)
            {
                if (this.managerToken == null)
                {
                    this.Trace.TraceEvent(TraceEventType.Error, 0, "ResetErrorFlag: Connection null.");
                    return false;
                }

                // Command 7 is sent without waiting for a reply, and only when no firmware
                // download holds the link.
                if (!this.fontInitializedAndsyncObjectCache)
                {
                    var request = EditorSetServerLayout.ProcessTextFile(7);
                    request.TestPath();
                    var sent = this.managerToken.CopyEmulator(request);
                    EditorSetServerLayout.DeployAspect(request);
                    return sent;
                }

                return false;
            }
        }

        /// <summary>
        /// Requests GPI states data and passes it to the GPI handler.
        /// </summary>
        public void ReduceNode(bool verbose = false)
        {
            lock (this.syncObjectAndsyncObjectCache)
            {
                // This method is called directly and also from PublishPartition, which already
                // holds the lock; taking it again on the same thread is allowed.
                var connection = this.Connection;
                if (connection == null)
                {
                    this.Trace.TraceEvent(TraceEventType.Error, 0, "RequestGpiData: Connection null.");
                    return;
                }

                if (!this.fontInitializedAndsyncObjectCache)
                {
                    var request = EditorSetServerLayout.ProcessTextFile(34);
                    request.TestPath();
                    if (verbose)
                    {
                        Console.WriteLine("Send request GPI {0}", request);
                    }

                    // Command 34 waits for reply id 130, the same id registered for GPI data
                    // frames in PublishPartition.
                    var reply = connection.QuoteAddin(request, 130);
                    EditorSetServerLayout.DeployAspect(request);
                    if (reply != null)
                    {
                        // The reply goes to the same SelectBookmark method used by the id 130
                        // frame handler, and the reply is released after that call.
                        this.gpioDevice.DeployIcon.SelectBookmark(reply);
                        if (verbose)
                        {
                            Console.WriteLine(this.gpioDevice.DeployIcon);
                        }

                        LineTreeServerLayout.DeployAspect(reply);
                    }
                    else
                    {
                        this.Trace.TraceEvent(TraceEventType.Error, 0, "RequestGpiData: failed to get GPI data.");
                    }
                }
            }
        }

        /// <summary>
        /// Gets error message.
        /// </summary>
        public void ReplaceDatabase()
        {
            lock (this.syncObjectAndsyncObjectCache)
            {
                MethodSetServerLayout connection = this.Connection;
                if (connection == null)
                {
                    this.Trace.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: Connection null.");
                    return;
                }

                if (!this.fontInitializedAndsyncObjectCache)
                {
                    // Command 39 waits for reply id 135. The request and the reply are both
                    // printed to the console.
                    EditorSetServerLayout request = EditorSetServerLayout.ProcessTextFile(39);
                    request.TestPath();
                    Console.WriteLine("Send request last error message {0}", request);
                    LineTreeServerLayout reply = connection.QuoteAddin(request, 135);
                    EditorSetServerLayout.DeployAspect(request);
                    if (reply != null)
                    {
                        Console.WriteLine("Got last error message {0}", reply);
                        // The first payload byte is the error code and the remaining bytes are
                        // message text decoded with Encoding.Default. Example: a 6-byte payload
                        // prints one code byte and a 5-byte message.
                        if (reply.ExitComponent > 0)
                        {
                            byte[] messageBytes = new byte[reply.ExitComponent - 1];
                            Array.Copy(reply.UnregisterAspect, 1, messageBytes, 0, reply.ExitComponent - 1);
                            Console.WriteLine("  Error {0} \"{1}\"", reply.UnregisterAspect[0], System.Text.Encoding.Default.GetString(messageBytes));
                        }
                    }
                    else
                    {
                        this.Trace.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: failed to get last error message.");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the general status data.
        /// </summary>
        public void SelectServer()
        {
            lock (this.syncObjectAndsyncObjectCache)
            {
                MethodSetServerLayout connection = this.Connection;
                if (connection == null)
                {
                    this.Trace.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: Connection null.");
                    return;
                }

                if (!this.fontInitializedAndsyncObjectCache)
                {
                    var request = EditorSetServerLayout.ProcessTextFile(43);
                    request.TestPath();
                    // Command 43 is answered with id 139.
                    var reply = connection.QuoteAddin(request, 139);
                    EditorSetServerLayout.DeployAspect(request);

                    if (reply != null)
                    {
                        // The status byte is shown as eight binary digits, padded on the left with
                        // zeros.
                        Console.WriteLine(
                            "Gor general staus byte {0}",
                            Convert.ToString(reply.UnregisterAspect[0], 2).PadLeft(8, '0'));
                        // Bit 0 is reported as video syncs and bit 2 as MIDI reception. Example: a
                        // byte of 0x05 prints 00000101 and True for both lines.
                        Console.WriteLine("Video Syncs: {0}", ((reply.UnregisterAspect[0] & 0x01) >= 1));
                        Console.WriteLine("Receiving MIDI Information: {0}", ((reply.UnregisterAspect[0] & 0x04) >= 1));
                        LineTreeServerLayout.DeployAspect(reply);
                    }
                    else
                    {
                        this.Trace.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: failed to get status data.");
                    }
                }
            }
        }

        /// <summary>
        /// Dumps config data.
        /// </summary>
        public void DetachEditor()
        {
            byte[] configData;

            // The first block is read from offset 0 and the second from offset 48. Each printout
            // reads bytes 1 to 3, so every block must carry at least four bytes.
            if (!this.GetConfigData(0, out configData))
            {
                // This message identifies the card by filterInstanceAndsyncObjectCache, not by the
                // connection name used in the status printouts.
                Console.WriteLine("Unable to get config data for {0}", this.filterInstanceAndsyncObjectCache);
                return;
            }

            Console.WriteLine("Config Data:");
            Console.WriteLine("Generator Standard: {0} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)", configData[1]);
            Console.WriteLine("Current Master Machine: {0} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)", configData[2]);
            Console.WriteLine("Timecode Generator Ref: {0} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)", configData[3]);

            if (!this.GetConfigData(48, out configData))
            {
                Console.WriteLine("Unable to get MIDI config data");
                return;
            }

            Console.WriteLine();
            Console.WriteLine("MIDI config data:");
            Console.WriteLine("Controller/Device: {0} (0 = Device, 1 = Controller)", configData[1]);
            Console.WriteLine("MTC Enable: {0} (0 = Off, 1 = MTC On)", configData[2]);
            Console.WriteLine("Full Position: {0} (0 = MTC Full, 1 = MTC Locate)", configData[3]);
        }

        /// <summary>
        /// Copies GPI states to event arguments and raises OnGpiStates.
        /// </summary>
        /// <param name="frame">Received data.</param>
        private void ProcessGpiStates(LineTreeServerLayout frame)
        {
            // Frame handlers release and drop any frame whose length differs from what they
            // expect. Here GPI frames must be 5 bytes. The event argument is built from the
            // buffer before the frame is released, so it must not depend on the buffer after this
            // point.
            if (frame.ExitComponent != 5)
            {
                LineTreeServerLayout.DeployAspect(frame);
                return;
            }

            PaneSiteServerLayout args = new PaneSiteServerLayout(frame.UnregisterAspect);
            LineTreeServerLayout.DeployAspect(frame);
            EventHandler<PaneSiteServerLayout> handler = this.parentVersionAndsyncObjectCache;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Copies GPO states to event arguments and raises OnGpoStates.
        /// </summary>
        /// <param name="frame">Received data.</param>
        private void ProcessGpoStates(LineTreeServerLayout frame)
        {
            // GPO frames are accepted only with exactly 9 bytes; any other length is released and
            // dropped without raising the event.
            if (frame.ExitComponent != 9)
            {
                LineTreeServerLayout.DeployAspect(frame);
                return;
            }

            ServerQueueServerLayout args = new ServerQueueServerLayout(frame.UnregisterAspect);
            LineTreeServerLayout.DeployAspect(frame);
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot cause a null invocation; the same pattern
            // is used by every handler here.
            EventHandler<ServerQueueServerLayout> handler = this.logLengthAndsyncObjectCache;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Copies hardware and firmware version to event arguments and raises OnDataVersion.
        /// </summary>
        /// <param name="frame">Received data.</param>
        private void ProcessData(LineTreeServerLayout frame)
        {
            // Data frames need at least one byte; longer frames are passed through whole to the
            // event argument.
            if (frame.ExitComponent < 1)
            {
                LineTreeServerLayout.DeployAspect(frame);
                return;
            }

            WindowTokenServerLayout args = new WindowTokenServerLayout(frame.UnregisterAspect);
            LineTreeServerLayout.DeployAspect(frame);
            EventHandler<WindowTokenServerLayout> handler = this.activeNodeAndsyncObjectCache;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Copies general status to event arguments and raises OnGeneralStatusData.
        /// </summary>
        /// <param name="frame">Received data</param>
        private void ProcessGeneralStatus(LineTreeServerLayout frame)
        {
            // General status frames need at least one byte; an empty frame is released without
            // raising the event.
            if (frame.ExitComponent < 1)
            {
                LineTreeServerLayout.DeployAspect(frame);
                return;
            }

            EmulatorDesignerServerLayout args = new EmulatorDesignerServerLayout(frame.UnregisterAspect);
            LineTreeServerLayout.DeployAspect(frame);
            EventHandler<EmulatorDesignerServerLayout> handler = this.previousSessionAndsyncObjectCache;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Copies frequency monitor period to event arguments and raises OnFrequencyMonitorPeriod.
        /// </summary>
        /// <param name="frame">Received data.</param>
        private void ProcessFrequencyMonitorPeriod(LineTreeServerLayout frame)
        {
            // Frequency monitor period frames must be exactly 1 byte long.
            if (frame.ExitComponent != 1)
            {
                LineTreeServerLayout.DeployAspect(frame);
                return;
            }

            DiskDesignerServerLayout args = new DiskDesignerServerLayout(frame.UnregisterAspect);
            LineTreeServerLayout.DeployAspect(frame);
            EventHandler<DiskDesignerServerLayout> handler = this.categoryTokenAndsyncObjectCache;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Copies inter message time to event arguments and raises OnInterMessageTime.
        /// </summary>
        /// <param name="frame">Received data.</param>
        private void ProcessInterMessageTime(LineTreeServerLayout frame)
        {
            // Inter-message time frames need at least one byte, with no upper limit.
            if (frame.ExitComponent < 1)
            {
                LineTreeServerLayout.DeployAspect(frame);
                return;
            }

            PathEditorServerLayout args = new PathEditorServerLayout(frame.UnregisterAspect);
            LineTreeServerLayout.DeployAspect(frame);
            EventHandler<PathEditorServerLayout> handler = this.lastCancelAndsyncObjectCache;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Copies last error data to event arguments and raises the last error event.
        /// </summary>
        /// <param name="frame">Received data.</param>
        private void ProcessLastError(LineTreeServerLayout frame)
        {
            // Last error frames must be exactly 1 byte long, unlike the error message reply read
            // by ReplaceDatabase, which carries text after the code byte.
            if (frame.ExitComponent != 1)
            {
                LineTreeServerLayout.DeployAspect(frame);
                return;
            }

            StreamTreeServerLayout args = new StreamTreeServerLayout(frame.UnregisterAspect);
            LineTreeServerLayout.DeployAspect(frame);
            EventHandler<StreamTreeServerLayout> handler = this.cancelCountAndsyncObjectCache;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Copies timecode to event arguments and raises OnTimecode.
        /// </summary>
        /// <param name="frame">Received data.</param>
        private void ProcessTimecode(LineTreeServerLayout frame)
        {
            // Timecode frames, registered for id 240, must be exactly 5 bytes long, the same
            // length required for GPI frames.
            if (frame.ExitComponent != 5)
            {
                LineTreeServerLayout.DeployAspect(frame);
                return;
            }

            DeploymentContextServerLayout args = new DeploymentContextServerLayout(frame.UnregisterAspect);
            LineTreeServerLayout.DeployAspect(frame);
            EventHandler<DeploymentContextServerLayout> handler = this.parentTimerAndsyncObjectCache;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Copies port health to event arguments and raises OnPortHealth.
        /// </summary>
        /// <remarks>Only raised for PRIRORA boards.</remarks>
        /// <param name="frame">Received data.</param>
        private void ProcessPortHealth(LineTreeServerLayout frame)
        {
            // Port health frames, registered for id 255, must be exactly 1 byte long.
            if (frame.ExitComponent != 1)
            {
                LineTreeServerLayout.DeployAspect(frame);
                return;
            }

            ConditionAttributeServerLayout args = new ConditionAttributeServerLayout(frame.UnregisterAspect);
            LineTreeServerLayout.DeployAspect(frame);
            EventHandler<ConditionAttributeServerLayout> handler = this.wrapperHandleAndsyncObjectCache;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Event arguments for firmware update progress
        /// </summary>
        public class MethodConverterServerLayout : System.EventArgs
        {
            /// <summary>
            /// Field for progress percentage
            /// </summary>
            private int progressPercent;

            /// <summary>Initializes a new instance of the <see cref="MethodConverterServerLayout" /> class.</summary>
            public MethodConverterServerLayout()
            {
            }

            /// <summary>
            /// Gets or sets  progress percentage
            /// </summary>
            public int ProgressPercent
            {
                get
                {
                    // DetachDrive fills this with a whole-number percentage from 0 to 100 of the
                    // acknowledged bytes.
                    return this.progressPercent;
                }

                set
                {
                    // The setter does no range check; any int is stored as given.
                    this.progressPercent = value;
                }
            }
        }
    }
}
