/*
 * Drives a sync card over a message connection: it sends numbered request messages through the
 * connection held in rootWrapper, waits for numbered replies, and turns the card's unsolicited
 * messages into .NET events. NavigatePaneAndTestStream attaches a connection, reads initial GPI
 * and main-status data, and registers one handler per incoming message code; each handler checks
 * the payload length, wraps the payload in an event-args object and raises the matching event.
 * TestSymbolAndTestStream brings a card into the status its log messages call main program mode,
 * reading core status and resetting or re-enabling as needed. OpenPartitionAndTestStream streams a
 * firmware file in 16-byte chunks between an entry step and a finishing step. Instance requests
 * take the dataListAndcancelInitialized lock, and most of them refuse to send while
 * firstQueryAndcancelInitialized is set during a firmware download.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.IO;

using PRIRORA.SerialFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.GpiIO;
using MidiIO;
using PRIRORA.SolraLor.Domains;

namespace SyncCard
{
    /// <summary>
    /// Abstract card class: subclasses supply the constructor argument, and the base types supply
    /// rootWrapper, the lock object and the download flag used throughout. Commands, startup,
    /// firmware update and incoming-message events all share that one lock.
    /// </summary>
    public abstract class DockingPaneConverterRegistryTree :
        MethodManagerRegistryTree,
        AssemblyTreeRegistryTree,
        StreamContextRegistryTree,
        ResourceProviderRegistryTree,
        PaneOptionsRegistryTree
    {
        public const int syncObjectHandleAndcancelInitialized      = 12;
        public const int activeValuesAndcancelInitialized = 12;

        protected DockingPaneConverterRegistryTree(string urlList) :
            base(urlList) { }

        /// <summary>
        /// One trace source shared by every instance, so the static helpers below can log without
        /// an instance; the Trace override returns this same object.
        /// </summary>
        protected static readonly SeverityTraceSource userDataID = new SeverityTraceSource("SyncCard", true);
        public override SeverityTraceSource Trace
        {
            get { return userDataID; }
        }

        internal const string categoryInstanceAndcancelInitialized = "Internal";

        /// <summary>
        /// These three fields back ReplaceAndTestStream, CopyNetworkAndTestStream and
        /// RegisterSymbolAndTestStream. NavigatePaneAndTestStream and ClonePageAndTestStream
        /// dereference them without null checks, so they must be assigned before a connection is
        /// attached.
        /// </summary>
        private ToolboxSetRegistryTree messageListAndcancelInitialized;
        private ClientOptionsRegistryTree lockEnabledAndcancelInitialized;
        private PaneTreeStubLoader managerCountAndcancelInitialized;

        /// <summary>
        /// Backing delegates for the nine events below. Each is written only through the
        /// CompareExchange loops in its event's add and remove accessors, and read once into a
        /// local by the handler that raises it.
        /// </summary>
        private EventHandler<ProcessSetRegistryTree> processSetReceived;
        private EventHandler<EmulatorManagerRegistryTree> emulatorManagerReceived;
        private EventHandler<ToolbarSetRegistryTree> toolbarSetReceived;
        private EventHandler<PluginScopeRegistryTree> pluginScopeReceived;
        private EventHandler<TemplateCollectionRegistryTree> templateCollectionReceived;
        private EventHandler<OutlineEditorRegistryTree> outlineEditorReceived;
        private EventHandler<ConnectionDesignerRegistryTree> connectionDesignerReceived;
        private EventHandler<ComponentDictionaryRegistryTree> componentDictionaryReceived;
        private EventHandler<ResourceContextRegistryTree> resourceContextReceived;

        /// <summary>
        /// Starts true and is cleared at the end of the first NavigatePaneAndTestStream, so the
        /// CopyNetwork call and the switch to the internal clock run on the first connection only,
        /// not on later reconnects.
        /// </summary>
        private bool addressMapAndcancelInitialized = true;

        /// <summary>
        /// Yields the current connection as TextFileResolverRegistryTree; the `as` cast gives null
        /// when rootWrapper is null or of another type, which is why every caller checks the result
        /// before using it.
        /// </summary>
        private TextFileResolverRegistryTree ProcessActionAndTestStream
        {
            get { return rootWrapper as TextFileResolverRegistryTree; }
        }

        /// <summary>
        /// Exposes the same object as ReplaceAndTestStream, typed as DialogConverterRegistryTree
        /// and without a setter.
        /// </summary>
        public DialogConverterRegistryTree DetachDriveAndTestStream
        {
            get { return messageListAndcancelInitialized; }
        }

        internal ToolboxSetRegistryTree ReplaceAndTestStream
        {
            get { return messageListAndcancelInitialized; }
            set { messageListAndcancelInitialized = value; }
        }

        public ClientOptionsRegistryTree CopyNetworkAndTestStream
        {
            get { return lockEnabledAndcancelInitialized; }
            set { lockEnabledAndcancelInitialized = value; }
        }

        public PaneTreeStubLoader RegisterSymbolAndTestStream
        {
            get { return managerCountAndcancelInitialized; }
            set { managerCountAndcancelInitialized = value; }
        }

        /// <summary>
        /// Forwards both arguments to the ReplaceAndTestStream component; nothing here checks that
        /// component for null.
        /// </summary>
        public void OpenActivatorAndTestStream(
            IODevice.ResourceFactoryRegistryTree urlList,
            SubHost cancelInitialized)
        {
            ReplaceAndTestStream.DetachBookmark(urlList, cancelInitialized);
        }

        /// <summary>
        /// Forwards both arguments to the CopyNetworkAndTestStream component, in the same way
        /// OpenActivatorAndTestStream forwards to ReplaceAndTestStream.
        /// </summary>
        public void DetachActionAndTestStream(
            IODevice.ResourceFactoryRegistryTree urlList,
            SubHost cancelInitialized)
        {
            CopyNetworkAndTestStream.LoadControl(urlList, cancelInitialized);
        }

        /// <summary>
        /// Calls NavigateMenuItem on the object that ResolveDirectoryAndTestStream prints under
        /// "GPO States".
        /// </summary>
        public void DeleteSolutionAndTestStream()
        {
            ReplaceAndTestStream.UnregisterEditor.NavigateMenuItem();
        }

        /// <summary>
        /// Writes a console dump after the base dump, starting each line with the urlList prefix.
        /// The GPI and GPO lists get the prefix plus two spaces, so a prefix of "  " prints "  GPI
        /// States:" followed by entries indented by four spaces.
        /// </summary>
        public override void ResolveDirectoryAndTestStream(string urlList)
        {
            base.ResolveDirectoryAndTestStream(urlList);

            Console.WriteLine("{0}Internal Frame Rates: {1}", urlList, RegisterSymbolAndTestStream.CloneServer);
            Console.WriteLine("{0}Timecode Port UID: {1}", urlList, RegisterSymbolAndTestStream.TimecodePortUid);
            Console.WriteLine("{0}MIDI Port UID: {1}", urlList, CopyNetworkAndTestStream.JoinAspect);
            Console.WriteLine("{0}Last Time: {1}", urlList, RegisterSymbolAndTestStream.ExtractQueue);
            Console.WriteLine("{0}Current Frame Rate: {1}", urlList, RegisterSymbolAndTestStream.CurrentFrameRate);
            Console.WriteLine("{0}Current Source: {1}", urlList, RegisterSymbolAndTestStream.CurrentSource);

            Console.WriteLine("{0}GPI States:", urlList);
            InsertEmulatorAndTestStream(urlList + "  ", ReplaceAndTestStream.JoinAspect.PublishQueue);
            Console.WriteLine("{0}GPO States:", urlList);
            InsertEmulatorAndTestStream(urlList + "  ", ReplaceAndTestStream.UnregisterEditor.PublishQueue);
        }

        /// <summary>
        /// Sends the message without waiting for a reply and returns the send result. A null
        /// message throws; while the download flag is set, or with no connection, it returns false
        /// without sending. It uses rootWrapper directly, so any connection type works here, while
        /// the two methods below need a TextFileResolverRegistryTree.
        /// </summary>
        bool PaneOptionsRegistryTree.CloneDeviceAndTestStream(MenuStreamStubLoader urlList)
        {
            if (urlList == null)
                throw new ArgumentNullException("messageToSend");

            lock (dataListAndcancelInitialized)
            {
                if (firstQueryAndcancelInitialized)
                    return false;

                return (rootWrapper != null) && rootWrapper.DisposeDirectory(urlList);
            }
        }

        /// <summary>
        /// Same guards as CloneDeviceAndTestStream, but the message goes to the connection's
        /// ListMemory and its boolean result is returned.
        /// </summary>
        bool PaneOptionsRegistryTree.ExtractQueueAndTestStream(MenuStreamStubLoader urlList)
        {
            if (urlList == null)
                throw new ArgumentNullException("messageToSend");

            lock (dataListAndcancelInitialized)
            {
                if (firstQueryAndcancelInitialized)
                    return false;

                var connection = ProcessActionAndTestStream;
                return (connection != null) && connection.ListMemory(urlList);
            }
        }

        /// <summary>
        /// Sends the message and waits for a reply carrying code cancelInitialized. It returns null
        /// when refused during a download, when there is no suitable connection, or when SplitStub
        /// itself returns null. The callers in this class pass every reply to
        /// FunctionListRegistryTree.SplitStub once they are done with it.
        /// </summary>
        FunctionListRegistryTree PaneOptionsRegistryTree.CloneServerAndTestStream(MenuStreamStubLoader urlList, byte cancelInitialized)
        {
            if (urlList == null)
                throw new ArgumentNullException("messageToSend");

            lock (dataListAndcancelInitialized)
            {
                if (firstQueryAndcancelInitialized)
                    return null;

                var connection = ProcessActionAndTestStream;
                return connection == null ? null : connection.SplitStub(urlList, cancelInitialized);
            }
        }

        /// <summary>
        /// Attaches a connection and brings this instance up. The lock is held for the whole
        /// sequence, including the one-second sleep on the first connection, so every other locked
        /// call waits until setup ends.
        /// </summary>
        internal void NavigatePaneAndTestStream(TextFileResolverRegistryTree urlList, string cancelInitialized)
        {
            lock (dataListAndcancelInitialized)
            {
                rootWrapper = urlList;
                propStoreHeaderAndcancelInitialized = cancelInitialized;

                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                    "Connecting to sync card {0}", FreeOptionsAndTestStream);

                Trace.TraceEvent(TraceEventType.Verbose, 0, "Connecting to sync card {0}", FreeOptionsAndTestStream);

                // Reads the GPI state synchronously, before any incoming-message handler is
                // registered below.
                ClonePageAndTestStream();

                messageListAndcancelInitialized.UnregisterEditor.FormatEmulator();

                // Stores the revision from the main-status request on the firmware updater
                // singleton; it is 0 when the request fails or no connection is available.
                Singleton<RegistryTreeStubLoader>.Instance
                    .SyncCardFirmwareUpdater.QuoteOptions = UncheckEmulatorAndTestStream();

                if (addressMapAndcancelInitialized)
                {
                    RegisterSymbolAndTestStream.CopyNetwork(ConfigTreeRegistryTree.cancelInitialized);
                }

                // Registers one handler per incoming message code. Codes 128, 129 and 130 are also
                // the reply codes that the main-status, config-data and GPI requests wait for.
                // Code 130 goes to the same JoinAspect.SortDeployment that ClonePageAndTestStream
                // feeds. Codes 140, 142, 143, 146 and 148 to 239 get no handler in this method.
                urlList.DisposeTemplate(128,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(UnregisterComponentAndTestStream));
                urlList.DisposeTemplate(129,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(RemoveBuilderAndTestStream));
                urlList.DisposeTemplate(130,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(
                        messageListAndcancelInitialized.JoinAspect.SortDeployment));
                urlList.DisposeTemplate(131,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(
                        RegisterSymbolAndTestStream.DisconnectSymbol));
                urlList.DisposeTemplate(132,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(
                        RegisterSymbolAndTestStream.InsertConfig));
                urlList.DisposeTemplate(133,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(
                        RegisterSymbolAndTestStream.SearchComponent));
                urlList.DisposeTemplate(134,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(
                        RegisterSymbolAndTestStream.RemoveSymbol));
                urlList.DisposeTemplate(135,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(IncreaseAspectAndTestStream));
                urlList.DisposeTemplate(136,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(
                        RegisterSymbolAndTestStream.UncheckReference));
                urlList.DisposeTemplate(137,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(
                        RegisterSymbolAndTestStream.UnregisterDomain));
                urlList.DisposeTemplate(138,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(PrintSelectionAndTestStream));
                urlList.DisposeTemplate(139,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(RebuildBitmapAndTestStream));
                urlList.DisposeTemplate(141,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(
                        CopyNetworkAndTestStream.UnregisterEditor.UnregisterTemplate));
                urlList.DisposeTemplate(144,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(
                        RegisterSymbolAndTestStream.RebuildConfig));
                urlList.DisposeTemplate(145,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(IncreaseDeploymentAndTestStream));
                urlList.DisposeTemplate(147,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(QuoteMethodAndTestStream));
                urlList.DisposeTemplate(240,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(ShowMemoryAndTestStream));
                urlList.DisposeTemplate(255,
                    new TextFileResolverRegistryTree.EmulatorOptionsRegistryTree(CopyResourceAndTestStream));

                // First connection only: waits a second after registration, then sets the current
                // timecode source to the internal clock.
                if (addressMapAndcancelInitialized)
                {
                    Thread.Sleep(1000);
                    RegisterSymbolAndTestStream.CurrentSource = 
                        PRIRORA.NetworkTypes.TimecodeLib.TimecodeSourceNames.InternalClock;
                }

                // Cleared only after the whole first run, so an exception earlier in the sequence
                // leaves the first-time steps pending for the next attempt.
                addressMapAndcancelInitialized = false;
            }
        }

        /// <summary>
        /// Startup sequence on the connection passed in; it takes no lock and does not touch
        /// rootWrapper. Status values from OpenDeploymentAndTestStream are 2 (which the logs call
        /// main program mode) or 0xff (no reply). Trace for a card that answers 0: the first reset
        /// is skipped, the second read gives 0 with no error logged, the enable succeeds, and the
        /// read after one second gives 2. The recovery block is then skipped and the main status
        /// must also be 2 to return true.
        /// </summary>
        internal static bool TestSymbolAndTestStream(TextFileResolverRegistryTree urlList)
        {
            userDataID.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting core status");

            var sourceInstanceAndcancelInitialized = OpenDeploymentAndTestStream(urlList);
            // A card that already reports status 2 is reset anyway, as the warning says, and is
            // given a second before its status is read again.
            if (sourceInstanceAndcancelInitialized == 2)
            {
                userDataID.TraceEvent(TraceEventType.Warning, 0,
                    "StartSyncCard: Resetting card as in main program mode at statup.");
                if (!RebuildOutlineAndTestStream(urlList))
                {
                    userDataID.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                Thread.Sleep(1000);
            }

            sourceInstanceAndcancelInitialized = OpenDeploymentAndTestStream(urlList);
            if (sourceInstanceAndcancelInitialized != 2)
            {
                userDataID.TraceEvent(TraceEventType.Verbose, 0,
                    "StartSyncCard: Card in mode {0} not main program. Trying to enter main program mode.",
                    sourceInstanceAndcancelInitialized);

                // Status 0 is the only non-2 value not logged as an error here; 0xff from a
                // request with no reply is logged.
                if (sourceInstanceAndcancelInitialized != 0)
                {
                    userDataID.TraceEvent(TraceEventType.Error, 0,
                        "StartSyncCard: Sync card in mode {0} when discovered.", sourceInstanceAndcancelInitialized);
                }

                // A failed enable is only logged: the status stays non-2, so the recovery block
                // below resets the card and tries again.
                if (!NavigateStoreAndTestStream(urlList))
                {
                    userDataID.TraceEvent(TraceEventType.Error, 0,
                        "StartSyncCard: Failed to enable main program mode. Will try resetting card.");
                }
                else
                {
                    Thread.Sleep(1000);
                    sourceInstanceAndcancelInitialized = OpenDeploymentAndTestStream(urlList);
                    userDataID.TraceEvent(TraceEventType.Verbose, 0,
                        "StartSyncCard: Status is {0} after enabling main program mode.",
                        sourceInstanceAndcancelInitialized);
                }
            }

            // Last attempt: reset, wait, enable, wait and re-read. Each step returns false on
            // failure, so true is reached only with status 2.
            if (sourceInstanceAndcancelInitialized != 2)
            {
                userDataID.TraceEvent(TraceEventType.Error, 0,
                    "StartSyncCard: Resetting card as not in main program mode (in mode {0}).",
                    sourceInstanceAndcancelInitialized);
                if (!RebuildOutlineAndTestStream(urlList))
                {
                    userDataID.TraceEvent(TraceEventType.Error, 0, "StartSyncCard: Failed to reset sync card");
                    return false;
                }

                Thread.Sleep(1000);

                userDataID.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Enabling main program mode");
                if (!NavigateStoreAndTestStream(urlList))
                {
                    userDataID.TraceEvent(TraceEventType.Error, 0,
                        "StartSyncCard: Failed trying to enable main program mode after reset.");
                    return false;
                }

                Thread.Sleep(1000);

                sourceInstanceAndcancelInitialized = OpenDeploymentAndTestStream(urlList);

                if (sourceInstanceAndcancelInitialized != 2)
                {
                    userDataID.TraceEvent(TraceEventType.Error, 0,
                        "StartSyncCard: Sync card not in Main Program mode after reset. Mode is {0}",
                        sourceInstanceAndcancelInitialized);
                    return false;
                }
            }

            userDataID.TraceEvent(TraceEventType.Verbose, 0, "StartSyncCard: Getting main status.");
            // Core status alone is not accepted; the separate main-status request must also report
            // 2, and its 0xff (no reply or refused) fails startup.
            var mainStatus = ChangeStubAndTestStream(urlList);
            if (mainStatus != 2)
            {
                userDataID.TraceEvent(TraceEventType.Error, 0,
                    "StartSyncCard: Sync card not in Main Program mode when requesting main status.");
                return false;
            }

            userDataID.TraceEvent(TraceEventType.Information, 0, "StartSyncCard: Started OK...");
            return true;
        }

        /// <summary>
        /// Puts the card into download mode. On success it returns true with the download flag
        /// still set, and FreeReferenceAndTestStream clears it later. Every failure after the flag
        /// is raised calls CopyBookmark, clears the flag and re-enables main program mode. It runs
        /// inside OpenPartitionAndTestStream's lock and takes the same lock again, which C# lock
        /// allows on the same thread.
        /// </summary>
        private bool RebuildFileAndTestStream()
        {
            lock (dataListAndcancelInitialized)
            {
                var connection = ProcessActionAndTestStream;
                if (connection == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "EnterFirmwareUpdateMode: Connection null.");
                    return false;
                }

                // The card is reset before the download-mode request, and the flag is raised right
                // after that, so other requests are refused until the finishing step, or a failed
                // download-mode request, clears it.
                this.RebuildOutlineAndTestStream();

                firstQueryAndcancelInitialized = true;
                // ProcessSolution is paired with CopyBookmark: the failure paths below call
                // CopyBookmark here, and the success path leaves that call to
                // FreeReferenceAndTestStream. The two-second sleep comes before the request is
                // sent.
                connection.ProcessSolution();
                Thread.Sleep(2000);

                // Request 114 waits for reply code 255. The reply is accepted only if its payload
                // is non-null, has at least one byte and starts with 1. The verdict is computed
                // before the reply goes to SplitStub, so nothing reads it afterwards.
                var request = MenuStreamStubLoader.ListMemory(114);
                request.SearchComponent();
                var updateHandleAndcancelInitialized = connection.SplitStub(request, 255);
                MenuStreamStubLoader.SplitStub(request);
                if (updateHandleAndcancelInitialized != null)
                {
                    var accepted = updateHandleAndcancelInitialized.DeleteSolution != null
                        && updateHandleAndcancelInitialized.CopyNetwork > 0
                        && updateHandleAndcancelInitialized.DeleteSolution[0] == 1;
                    FunctionListRegistryTree.SplitStub(updateHandleAndcancelInitialized);
                    if (accepted)
                    {
                        return true;
                    }
                    else
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0,
                            "EnterFirmwareUpdateMode: Bad response to download mode request.");
                    }
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        "EnterFirmwareUpdateMode: Failed to get response to download mode request.");
                }
                connection.CopyBookmark();
                firstQueryAndcancelInitialized = false;
                this.NavigateStoreAndTestStream();
                return false;
            }
        }

        /// <summary>
        /// Finishing step: sends 116, waits for 240, and logs the reply as revision, build date and
        /// status read as two ushorts and a byte. Any reply counts as finished, whatever it
        /// contains. CopyBookmark, clearing the flag and re-enabling main program mode run even
        /// when no reply arrives.
        /// </summary>
        private bool FreeReferenceAndTestStream()
        {
            lock (dataListAndcancelInitialized)
            {
                var connection = ProcessActionAndTestStream;
                if (connection == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "FinishProgramDownload: Connection null.");
                    return false;
                }

                var finished = false;
                var request = MenuStreamStubLoader.ListMemory(116);
                request.SearchComponent();
                var response = connection.SplitStub(request, 240);
                MenuStreamStubLoader.SplitStub(request);
                if (response != null)
                {
                    var currentPointerVersionAndcancelInitialized = response.ExitTreeNode();
                    var currentPointerbuildDateAndcancelInitialized = response.ExitTreeNode();
                    var categoryNameAndcancelInitialized = response.DetachBuilder();
                    FunctionListRegistryTree.SplitStub(response);
                    Trace.TraceEvent(TraceEventType.Information, 0,
                        "FinishProgramDownload: Core status after download for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}",
                        connection.CheckMenuItem,
                        currentPointerVersionAndcancelInitialized,
                        currentPointerbuildDateAndcancelInitialized,
                        categoryNameAndcancelInitialized);
                    finished = true;
                }
                connection.CopyBookmark();
                firstQueryAndcancelInitialized = false;

                this.NavigateStoreAndTestStream();

                return finished;
            }
        }

        /// <summary>
        /// Updates firmware from the file at urlList and reports progress through the optional
        /// callback. The whole update runs inside the lock. It returns true only when every chunk
        /// was acknowledged and the finishing step got a reply.
        /// </summary>
        internal bool OpenPartitionAndTestStream(
            string urlList,
            EventHandler<BitmapConverterRegistryTree> cancelInitialized)
        {
            lock (dataListAndcancelInitialized)
            {
                var connection = ProcessActionAndTestStream;
                if (connection == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Connection null.");
                    return false;
                }

                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                    "SyncCard: FirmwareUpdate: Starting update firmware from file \"{0}\"", urlList);

                byte[] firmware;
                try
                {
                    // A file that can't be read is logged, and the method returns false before
                    // anything is sent to the card.
                    firmware = File.ReadAllBytes(urlList);
                }
                catch (Exception updateCompletedAndcancelInitialized)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "FirmwareUpdate: Reading firmware file failed with {0}",
                        updateCompletedAndcancelInitialized);
                    return false;
                }

                var currentModifierFlagAndcancelInitialized = false;

                Trace.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: Read in {0} bytes", firmware.Length);
                // 131072 is 128 × 1024, the limit named in the error text; a file of exactly that
                // size is accepted. An empty file also passes: the loop then does not run and the
                // update goes straight to the finishing step.
                if (firmware.Length <= 131072)
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: The firmware looks OK");
                    var newModifierFlag = RebuildFileAndTestStream();
                    if (newModifierFlag)
                    {
                        Trace.TraceEvent(TraceEventType.Information, 0,
                            "FirmwareUpdate: Entered download mode OK... Sending data...");

                        var ackFailed = false;
                        // The position advances only after an acknowledged chunk. Example: a
                        // 40-byte file is sent as 16, 16 and 8 bytes at positions 0, 16 and 32,
                        // reporting progress 40, 80 and 100.
                        for (var currentModifierKeyAndcancelInitialized = 0; currentModifierKeyAndcancelInitialized < firmware.Length;)
                        {
                            var chunkLength = firmware.Length - currentModifierKeyAndcancelInitialized;
                            if (chunkLength > 16)
                                chunkLength = 16;

                            var dataMessage = MenuStreamStubLoader.ListMemory(115);
                            // The chunk length is cast to byte; it is at most 16, so the cast
                            // cannot wrap.
                            dataMessage.InsertConfig(firmware, currentModifierKeyAndcancelInitialized, (byte)chunkLength);
                            dataMessage.SearchComponent();

                            Trace.TraceEvent(TraceEventType.Verbose, 0,
                                "FirmwareUpdate: Send data position:{0} length:{1} data:{2}", currentModifierKeyAndcancelInitialized, chunkLength, dataMessage);

                            // Environment.TickCount is in milliseconds; the difference is used
                            // only in the verbose acknowledgement log.
                            var sendTicks = Environment.TickCount;
                            var ack = connection.SplitStub(dataMessage, 255);
                            MenuStreamStubLoader.SplitStub(dataMessage);

                            // A missing, empty or non-1 ack is logged and stops the loop; the
                            // update then fails whatever the finishing step returns.
                            if (ack == null)
                            {
                                Trace.TraceEvent(TraceEventType.Error, 0,
                                    "FirmwareUpdate: Failed to get data ack at position:{0} length:{1}",
                                    currentModifierKeyAndcancelInitialized, chunkLength);
                            }
                            else if (ack.CopyNetwork == 0)
                                Trace.TraceEvent(TraceEventType.Error, 0,
                                    "FirmwareUpdate: Got empty data ack at position:{0} length:{1}",
                                    currentModifierKeyAndcancelInitialized, chunkLength);
                            else if (ack.DeleteSolution[0] != 1)
                                Trace.TraceEvent(TraceEventType.Error, 0,
                                    "FirmwareUpdate: Unexpected data ack value:{0:x} at position:{1} length:{2}",
                                    ack.DeleteSolution[0], currentModifierKeyAndcancelInitialized, chunkLength);
                            else if (ack.DeleteSolution[0] == 1)
                            {
                                Trace.TraceEvent(TraceEventType.Verbose, 0,
                                    "FirmwareUpdate: Got ack for position:{0} length:{1} after {2}",
                                    currentModifierKeyAndcancelInitialized,
                                    chunkLength,
                                    Environment.TickCount - sendTicks);
                            }

                            // Recomputed for each chunk, so a break leaves it true and a loop that
                            // runs to the end leaves it false. The ack is passed to SplitStub only
                            // when one arrived.
                            ackFailed = ack == null || ack.CopyNetwork == 0 || ack.DeleteSolution[0] != 1;
                            if (ack != null)
                                FunctionListRegistryTree.SplitStub(ack);

                            if (ackFailed)
                                break;

                            currentModifierKeyAndcancelInitialized += chunkLength;

                            // Progress is computed in float and truncated: for a 131072-byte file,
                            // the first 16 bytes report (int)(16 / 131072 × 100) = 0.
                            if (cancelInitialized != null)
                            {
                                cancelInitialized(this, new BitmapConverterRegistryTree
                                {
                                    ProgressPercent = (int)((float)currentModifierKeyAndcancelInitialized / firmware.Length * 100),
                                });
                            }

                            // Pauses after each acknowledged chunk; a 131072-byte file has 8192
                            // chunks, which adds about 82 seconds of sleeping.
                            Thread.Sleep(10);
                        }

                        Trace.TraceEvent(TraceEventType.Information, 0, "FirmwareUpdate: All data sent.");

                        // The finishing step is called first, even after a failed ack, so the flag
                        // is always cleared and main program mode re-enabled. The result also
                        // needs ackFailed to be false.
                        currentModifierFlagAndcancelInitialized = FreeReferenceAndTestStream() && !ackFailed;

                        if (currentModifierFlagAndcancelInitialized)
                        {
                            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                                "SyncCard: FirmwareUpdate: Programming finished OK.");
                        }
                        else
                            Trace.TraceEvent(TraceEventType.Error, 0,
                                "FirmwareUpdate: Programming failed to finish...");
                    }
                    else
                        Trace.TraceEvent(TraceEventType.Error, 0,
                            "FirmwareUpdate: Failed to put card into download mode.");
                }
                else
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        "FirmwareUpdate: Firmware longer than 128k so not programming...");

                return currentModifierFlagAndcancelInitialized;
            }
        }

        /// <summary>
        /// Main-status request 32, reply code 128. While the connection's AttachConfig is true
        /// (which RebuildOutlineAndTestStream's log ties to a firmware update), nothing is sent. On
        /// refusal or no reply the outputs are 0, 0 and 255, so the status matches the 0xff failure
        /// value of the core-status path. It is static and takes no lock;
        /// UncheckEmulatorAndTestStream and SplitPageAndTestStream call it under the lock, and
        /// TestSymbolAndTestStream calls it through ChangeStubAndTestStream.
        /// </summary>
        private static bool EditFunctionAndTestStream(
            TextFileResolverRegistryTree urlList,
            out ushort cancelInitialized,
            out ushort parentVersion,
            out byte childUrl)
        {
            if (!urlList.AttachConfig)
            {
                var bulkOperationCompleted = MenuStreamStubLoader.ListMemory(32);
                bulkOperationCompleted.SearchComponent();
                var modifiedFlag = urlList.SplitStub(bulkOperationCompleted, 128);
                MenuStreamStubLoader.SplitStub(bulkOperationCompleted);
                if (modifiedFlag != null)
                {
                    cancelInitialized = modifiedFlag.ExitTreeNode();
                    parentVersion = modifiedFlag.ExitTreeNode();
                    childUrl = modifiedFlag.DetachBuilder();
                    FunctionListRegistryTree.SplitStub(modifiedFlag);
                    return true;
                }
            }

            cancelInitialized = 0;
            parentVersion = 0;
            childUrl = 255;

            return false;
        }

        /// <summary>
        /// Returns only the revision. No connection and a failed request both give 0, which can't
        /// be told apart from a card that reports revision 0.
        /// </summary>
        private ushort UncheckEmulatorAndTestStream()
        {
            lock (dataListAndcancelInitialized)
            {
                var connection = ProcessActionAndTestStream;
                if (connection == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "RequestMainStatusVersion: Connection null.");
                    return 0;
                }

                ushort cancelInitialized, parentVersion;
                byte childUrl;
                if (EditFunctionAndTestStream(connection, out cancelInitialized, out parentVersion, out childUrl))
                {
                    return cancelInitialized;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns only the main-status byte, or 0xff when the request fails.
        /// </summary>
        private static byte ChangeStubAndTestStream(TextFileResolverRegistryTree urlList)
        {
            ushort cancelInitialized, parentVersion;
            byte versionMatch;
            if (EditFunctionAndTestStream(urlList, out cancelInitialized, out parentVersion, out versionMatch))
            {
                return versionMatch;
            }
            else
                return 0xff;
        }

        /// <summary>
        /// Prints main status with fixed-width hex: revision and build take four digits and status
        /// two, so a revision of 0x12 prints as 0x0012. Failures after the connection check print
        /// nothing.
        /// </summary>
        public void SplitPageAndTestStream()
        {
            lock (dataListAndcancelInitialized)
            {
                var connection = ProcessActionAndTestStream;
                if (connection == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "ShowMainStatus: Connection null.");
                    return;
                }

                ushort cancelInitialized, parentVersion;
                byte childUrl;
                if (
                    EditFunctionAndTestStream(connection, out cancelInitialized, out parentVersion,
                        out childUrl))
                {
                    var formatted = String.Format("GetMainStatus for {0}: Rev 0x{1:x4} Build 0x{2:x4} Status 0x{3:x2}",
                        connection.CheckMenuItem, cancelInitialized, parentVersion, childUrl);
                    Console.WriteLine(formatted);
                }
            }
        }

        /// <summary>
        /// Core-status request 112, reply code 240. Unlike the main-status request, it is sent even
        /// while AttachConfig is true. Its outputs are all 0 on failure, while
        /// OpenDeploymentAndTestStream reports failure as 0xff.
        /// </summary>
        private static bool DisposeEditorAndTestStream(
            TextFileResolverRegistryTree urlList,
            out ushort cancelInitialized,
            out ushort parentVersion,
            out byte childUrl)
        {
            cancelInitialized = 0;
            parentVersion = 0;
            childUrl = 0;

            var mainOperationCallback = MenuStreamStubLoader.ListMemory(112);
            mainOperationCallback.SearchComponent();
            var response = urlList.SplitStub(mainOperationCallback, 240);
            MenuStreamStubLoader.SplitStub(mainOperationCallback);
            if (response != null)
            {
                cancelInitialized = response.ExitTreeNode();
                parentVersion = response.ExitTreeNode();
                childUrl = response.DetachBuilder();
                FunctionListRegistryTree.SplitStub(response);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the core-status byte and logs it at verbose level, or returns 0xff when there is
        /// no reply.
        /// </summary>
        private static byte OpenDeploymentAndTestStream(TextFileResolverRegistryTree urlList)
        {
            ushort cancelInitialized, parentVersion;
            byte versionMatch;
            if (DisposeEditorAndTestStream(urlList, out cancelInitialized, out parentVersion, out versionMatch))
            {
                userDataID.TraceEvent(TraceEventType.Verbose, 0,
                    "RequestCoreStatusStatus: Got status {0}", versionMatch);
                return versionMatch;
            }
            return 0xff;
        }

        /// <summary>
        /// Prints the core status with unpadded hex; a failed request prints nothing.
        /// </summary>
        public void ListPackageAndTestStream()
        {
            lock (dataListAndcancelInitialized)
            {
                var connection = ProcessActionAndTestStream;
                if (connection == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "ShowCoreStatus: Connection null.");
                    return;
                }

                ushort cancelInitialized, parentVersion;
                byte childUrl;
                if (
                    DisposeEditorAndTestStream(connection, out cancelInitialized, out parentVersion,
                        out childUrl))
                {
                    Console.WriteLine("GetCoreStatus for {0}: Revision:{1:x} Build date:{2:x} Status:{3:x}",
                        connection.CheckMenuItem, cancelInitialized, parentVersion, childUrl);
                }
            }
        }

        /// <summary>
        /// Reset request 117, sent without waiting for a reply. A null connection or AttachConfig
        /// being true refuses it. The result is the send result, not a confirmation that the card
        /// reset.
        /// </summary>
        private static bool RebuildOutlineAndTestStream(TextFileResolverRegistryTree urlList)
        {
            if (urlList == null)
            {
                userDataID.TraceEvent(TraceEventType.Error, 0, "ResetCard: Connection null.");
                return false;
            }

            if (urlList.AttachConfig)
            {
                userDataID.TraceEvent(TraceEventType.Error, 0, "ResetCard: Cannot reset because updating firmware.");
                return false;
            }

            var lockAllocationAndcancelInitialized = MenuStreamStubLoader.ListMemory(117);
            lockAllocationAndcancelInitialized.SearchComponent();
            var mapResultAndcancelInitialized = urlList.DisposeDirectory(lockAllocationAndcancelInitialized);
            MenuStreamStubLoader.SplitStub(lockAllocationAndcancelInitialized);

            return mapResultAndcancelInitialized;
        }

        /// <summary>
        /// Locked wrapper over the current connection; when rootWrapper is not a
        /// TextFileResolverRegistryTree, the static version receives null and logs "Connection
        /// null".
        /// </summary>
        public bool RebuildOutlineAndTestStream()
        {
            lock (dataListAndcancelInitialized)
            {
                return RebuildOutlineAndTestStream(ProcessActionAndTestStream);
            }
        }

        /// <summary>
        /// Request 8, sent through rootWrapper without waiting for a reply; it returns false with
        /// no connection or while the download flag is set.
        /// </summary>
        public bool SaveAndTestStream()
        {
            lock (dataListAndcancelInitialized)
            {
                if (rootWrapper == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "ResetEeprom: Connection null.");
                    return false;
                }

                if (!firstQueryAndcancelInitialized)
                {
                    var removeResultAndcancelInitialized = MenuStreamStubLoader.ListMemory(8);
                    removeResultAndcancelInitialized.SearchComponent();
                    var publishResultAndcancelInitialized = rootWrapper.DisposeDirectory(removeResultAndcancelInitialized);
                    MenuStreamStubLoader.SplitStub(removeResultAndcancelInitialized);

                    return publishResultAndcancelInitialized;
                }

                return false;
            }
        }

        /// <summary>
        /// Request 113, sent without waiting for a reply; it is refused (false) while AttachConfig
        /// is true.
        /// </summary>
        private static bool NavigateStoreAndTestStream(TextFileResolverRegistryTree urlList)
        {
            if (urlList == null)
            {
                userDataID.TraceEvent(TraceEventType.Error, 0, "EnableMainProgram: Connection null.");
                return false;
            }

            if (!urlList.AttachConfig)
            {
                var connectTypeAndcancelInitialized = MenuStreamStubLoader.ListMemory(113);
                connectTypeAndcancelInitialized.SearchComponent();
                var loadOptionsAndcancelInitialized = urlList.DisposeDirectory(connectTypeAndcancelInitialized);
                MenuStreamStubLoader.SplitStub(connectTypeAndcancelInitialized);

                return loadOptionsAndcancelInitialized;
            }

            return false;
        }

        /// <summary>
        /// Locked wrapper over the current connection; RebuildFileAndTestStream and
        /// FreeReferenceAndTestStream use it to leave download mode.
        /// </summary>
        public bool NavigateStoreAndTestStream()
        {
            lock (dataListAndcancelInitialized)
            {
                return NavigateStoreAndTestStream(ProcessActionAndTestStream);
            }
        }

        /// <summary>
        /// Config request 33, with the page byte appended through OrderLine, waits for reply code
        /// 129. It copies CopyNetwork payload bytes into a new array, so the data stays usable
        /// after the reply goes to SplitStub. The output is null on every false return, including
        /// during a download.
        /// </summary>
        private bool BatchBuildEmulatorAndTestStream(byte urlList, out byte[] cancelInitialized)
        {
            lock (dataListAndcancelInitialized)
            {
                cancelInitialized = null;

                var connection = ProcessActionAndTestStream;
                if (connection == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "GetConfigData: Connection null.");
                    return false;
                }

                if (!firstQueryAndcancelInitialized)
                {
                    var loadControlAndcancelInitialized = MenuStreamStubLoader.ListMemory(33);
                    loadControlAndcancelInitialized.OrderLine(urlList);
                    loadControlAndcancelInitialized.SearchComponent();

                    var newStoreAndcancelInitialized = connection.SplitStub(loadControlAndcancelInitialized, 129);
                    MenuStreamStubLoader.SplitStub(loadControlAndcancelInitialized);

                    if (newStoreAndcancelInitialized != null)
                    {
                        Console.WriteLine("Got config data {0}", newStoreAndcancelInitialized);

                        cancelInitialized = new byte[newStoreAndcancelInitialized.CopyNetwork];
                        Array.Copy(newStoreAndcancelInitialized.DeleteSolution, cancelInitialized, newStoreAndcancelInitialized.CopyNetwork);

                        FunctionListRegistryTree.SplitStub(newStoreAndcancelInitialized);
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Request 7; same guards and send-only behaviour as SaveAndTestStream.
        /// </summary>
        public bool ClearSymbolAndTestStream()
        {
            lock (dataListAndcancelInitialized)
            {
                if (rootWrapper == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "ResetErrorFlag: Connection null.");
                    return false;
                }

                if (!firstQueryAndcancelInitialized)
                {
                    var closeContextAndcancelInitialized = MenuStreamStubLoader.ListMemory(7);
                    closeContextAndcancelInitialized.SearchComponent();
                    var resetKeysAndcancelInitialized = rootWrapper.DisposeDirectory(closeContextAndcancelInitialized);
                    MenuStreamStubLoader.SplitStub(closeContextAndcancelInitialized);

                    return resetKeysAndcancelInitialized;
                }

                return false;
            }
        }

        /// <summary>
        /// GPI request 34 waits for reply code 130, which is parsed into JoinAspect through
        /// SortDeployment. Passing true echoes the request and the resulting state to the console.
        /// A reply that never arrives leaves the previous GPI state unchanged.
        /// </summary>
        public void ClonePageAndTestStream(bool urlList = false)
        {
            lock (dataListAndcancelInitialized)
            {
                var controllerUid = ProcessActionAndTestStream;
                if (controllerUid == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "RequestGpiData: Connection null.");
                    return;
                }

                if (!firstQueryAndcancelInitialized)
                {
                    var displayContextAndcancelInitialized = MenuStreamStubLoader.ListMemory(34);
                    displayContextAndcancelInitialized.SearchComponent();

                    if (urlList)
                        Console.WriteLine("Send request GPI {0}", displayContextAndcancelInitialized);

                    var snapshotLoaderAndcancelInitialized = controllerUid.SplitStub(displayContextAndcancelInitialized, 130);
                    MenuStreamStubLoader.SplitStub(displayContextAndcancelInitialized);

                    if (snapshotLoaderAndcancelInitialized != null)
                    {
                        messageListAndcancelInitialized.JoinAspect.SortDeployment(snapshotLoaderAndcancelInitialized);

                        if (urlList)
                            Console.WriteLine(messageListAndcancelInitialized.JoinAspect);

                        FunctionListRegistryTree.SplitStub(snapshotLoaderAndcancelInitialized);
                    }
                    else
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "RequestGpiData: failed to get GPI data.");
                    }
                }
            }
        }

        /// <summary>
        /// Request 39 waits for reply code 135 and prints the raw reply, then the error number and
        /// text it carries. Nothing is returned to the caller.
        /// </summary>
        public void SaveViewAndTestStream()
        {
            lock (dataListAndcancelInitialized)
            {
                var nameAndcancelInitialized = ProcessActionAndTestStream;
                if (nameAndcancelInitialized == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: Connection null.");
                    return;
                }

                if (!firstQueryAndcancelInitialized)
                {
                    var fallbackIndexAndcancelInitialized = MenuStreamStubLoader.ListMemory(39);
                    fallbackIndexAndcancelInitialized.SearchComponent();

                    Console.WriteLine("Send request last error message {0}", fallbackIndexAndcancelInitialized);

                    var previousProxyAndcancelInitialized = nameAndcancelInitialized.SplitStub(fallbackIndexAndcancelInitialized, 135);
                    MenuStreamStubLoader.SplitStub(fallbackIndexAndcancelInitialized);

                    if (previousProxyAndcancelInitialized != null)
                    {
                        Console.WriteLine("Got last error message {0}", previousProxyAndcancelInitialized);

                        if (previousProxyAndcancelInitialized.CopyNetwork > 0)
                        {
                            // Payload layout used here: byte 0 is the error number and the
                            // remaining bytes are text. A 3-byte payload prints byte 0 as the
                            // number and bytes 1 and 2 as a two-character string; a 1-byte payload
                            // prints empty quotes. The text is decoded with Encoding.Default,
                            // whose code page depends on the platform.
                            var errorTextAndcancelInitialized = new byte[previousProxyAndcancelInitialized.CopyNetwork - 1];
                            Array.Copy(previousProxyAndcancelInitialized.DeleteSolution, 1, errorTextAndcancelInitialized, 0, previousProxyAndcancelInitialized.CopyNetwork - 1);

                            Console.WriteLine("  Error {0} \"{1}\"",
                                previousProxyAndcancelInitialized.DeleteSolution[0],
                                System.Text.Encoding.Default.GetString(errorTextAndcancelInitialized));
                        }
                    }
                    else
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "RequestErrorMessage: failed to get last error message.");
                    }
                }
            }
        }

        /// <summary>
        /// Request 43 waits for reply code 139; bits 0 and 2 of the first payload byte are printed
        /// as flags. Example: 0x05 prints "00000101", then True and True; 0x04 prints False for
        /// video syncs and True for MIDI.
        /// </summary>
        public void ProcessStubAndTestStream()
        {
            lock (dataListAndcancelInitialized)
            {
                var schemaIdAndcancelInitialized = ProcessActionAndTestStream;
                if (schemaIdAndcancelInitialized == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: Connection null.");
                    return;
                }

                if (!firstQueryAndcancelInitialized)
                {
                    var rootMethodsAndcancelInitialized = MenuStreamStubLoader.ListMemory(43);
                    rootMethodsAndcancelInitialized.SearchComponent();
                    var rootReportAndcancelInitialized = schemaIdAndcancelInitialized.SplitStub(rootMethodsAndcancelInitialized, 139);
                    MenuStreamStubLoader.SplitStub(rootMethodsAndcancelInitialized);
                    if (rootReportAndcancelInitialized != null)
                    {
                        // An empty payload would throw here.
                        Console.WriteLine("Gor general staus byte {0}",
                            Convert.ToString(rootReportAndcancelInitialized.DeleteSolution[0], 2).PadLeft(8, '0'));

                        Console.WriteLine("Video Syncs: {0}", (rootReportAndcancelInitialized.DeleteSolution[0] & 1) >= 1);
                        Console.WriteLine("Receiving MIDI Information: {0}", (rootReportAndcancelInitialized.DeleteSolution[0] & 4) >= 1);

                        FunctionListRegistryTree.SplitStub(rootReportAndcancelInitialized);
                    }
                    else
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "RequestGeneralStatusData: failed to get status data.");
                    }
                }
            }
        }

        /// <summary>
        /// Reads config pages 0 and 48 and prints payload bytes 1 to 3 of each with the legends in
        /// the text; byte 0 is never printed. A failed first page stops before the second is
        /// requested.
        /// </summary>
        public void JoinSymbolAndTestStream()
        {
            byte[] lengthPagesAndcancelInitialized;
            if (!BatchBuildEmulatorAndTestStream(0, out lengthPagesAndcancelInitialized))
            {
                Console.WriteLine("Unable to get config data for {0}", queryHandleAndcancelInitialized);
                return;
            }
            Console.WriteLine("Config Data:");
            Console.WriteLine("Generator Standard: {0} (0 = 25, 1 = 30, 2 = 24, 3 = 30df)", lengthPagesAndcancelInitialized[1]);
            Console.WriteLine("Current Master Machine: {0} (0 = RS422, 1 = MIDI, 2 = Reader, 3 = Generator)", lengthPagesAndcancelInitialized[2]);
            Console.WriteLine("Timecode Generator Ref: {0} (0 = Xtal, 1 = Video, 2 = LTC, 3 = MTC)", lengthPagesAndcancelInitialized[3]);

            if (!BatchBuildEmulatorAndTestStream(48, out lengthPagesAndcancelInitialized))
            {
                Console.WriteLine("Unable to get MIDI config data");
                return;
            }

            Console.WriteLine();
            Console.WriteLine("MIDI config data:");
            Console.WriteLine("Controller/Device: {0} (0 = Device, 1 = Controller)", lengthPagesAndcancelInitialized[1]);
            Console.WriteLine("MTC Enable: {0} (0 = Off, 1 = MTC On)", lengthPagesAndcancelInitialized[2]);
            Console.WriteLine("Full Position: {0} (0 = MTC Full, 1 = MTC Locate)", lengthPagesAndcancelInitialized[3]);
        }

        /// <summary>
        /// Custom accessors make subscribing lock-free. If another thread changes the field between
        /// the read and the swap, CompareExchange returns the newer list and the loop retries with
        /// it, so no subscription is lost. Removing a handler that was never added leaves the list
        /// unchanged. All nine events follow this same pattern.
        /// </summary>
        public event EventHandler<ProcessSetRegistryTree> sessionHeaderAndcancelInitialized
        {
            add
            {
                EventHandler<ProcessSetRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = processSetReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var targetAndcancelInitialized = (EventHandler<ProcessSetRegistryTree>)
                        Delegate.Combine(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref processSetReceived, targetAndcancelInitialized, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
            remove
            {
                EventHandler<ProcessSetRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = processSetReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var target = (EventHandler<ProcessSetRegistryTree>)
                        Delegate.Remove(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref processSetReceived, target, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
        }

        /// <summary>
        /// Handler for incoming code 128; it needs exactly 5 payload bytes. The args are built
        /// before the message goes to SplitStub, so the message is not read after that call.
        /// </summary>
        private void UnregisterComponentAndTestStream(FunctionListRegistryTree urlList)
        {
            // Messages whose payload length is wrong are released and ignored. Only
            // well-formed ones are wrapped, released and raised. Each handler below checks its own
            // length: exactly 5, 9 or 1, or at least 1.
            if (urlList.CopyNetwork != 5)
            {
                FunctionListRegistryTree.SplitStub(urlList);
                return;
            }

            var syncCardDataAndcancelInitialized = new ProcessSetRegistryTree(urlList.DeleteSolution);
            FunctionListRegistryTree.SplitStub(urlList);

            // Taking one local copy means a concurrent unsubscription can't null the delegate
            // between the check and the call. Subscribers run on whichever thread calls this
            // handler.
            var handler = processSetReceived;
            if (handler != null)
                handler(this, syncCardDataAndcancelInitialized);
        }

        /// <summary>
        /// Subscribers receive args built by RemoveBuilderAndTestStream from 9-byte code-129
        /// messages.
        /// </summary>
        public event EventHandler<EmulatorManagerRegistryTree> childVariableAndcancelInitialized
        {
            add
            {
                EventHandler<EmulatorManagerRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = emulatorManagerReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var targetAndcancelInitialized = (EventHandler<EmulatorManagerRegistryTree>)
                        Delegate.Combine(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref emulatorManagerReceived, targetAndcancelInitialized, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
            remove
            {
                EventHandler<EmulatorManagerRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = emulatorManagerReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var target = (EventHandler<EmulatorManagerRegistryTree>)
                        Delegate.Remove(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref emulatorManagerReceived, target, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
        }

        /// <summary>
        /// Handler for incoming code 129, the same code the config-data request waits for as its
        /// reply; it needs exactly 9 payload bytes.
        /// </summary>
        private void RemoveBuilderAndTestStream(FunctionListRegistryTree urlList)
        {
            if (urlList.CopyNetwork != 9)
            {
                FunctionListRegistryTree.SplitStub(urlList);
                return;
            }

            var syncCardDataAndcancelInitialized = new EmulatorManagerRegistryTree(urlList.DeleteSolution);
            FunctionListRegistryTree.SplitStub(urlList);

            var handler = emulatorManagerReceived;
            if (handler != null)
                handler(this, syncCardDataAndcancelInitialized);
        }

        /// <summary>
        /// Subscribers receive args built by IncreaseAspectAndTestStream from code-135 messages.
        /// </summary>
        public event EventHandler<ToolbarSetRegistryTree> nextSyncObjectAndcancelInitialized
        {
            add
            {
                EventHandler<ToolbarSetRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = toolbarSetReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var targetAndcancelInitialized = (EventHandler<ToolbarSetRegistryTree>)
                        Delegate.Combine(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref toolbarSetReceived, targetAndcancelInitialized, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
            remove
            {
                EventHandler<ToolbarSetRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = toolbarSetReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var target = (EventHandler<ToolbarSetRegistryTree>)
                        Delegate.Remove(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref toolbarSetReceived, target, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
        }

        /// <summary>
        /// Handler for incoming code 135, the code the error-message request waits for; any payload
        /// of one byte or more is accepted.
        /// </summary>
        private void IncreaseAspectAndTestStream(FunctionListRegistryTree urlList)
        {
            if (urlList.CopyNetwork < 1)
            {
                FunctionListRegistryTree.SplitStub(urlList);
                return;
            }

            var syncCardDataAndcancelInitialized = new ToolbarSetRegistryTree(urlList.DeleteSolution);
            FunctionListRegistryTree.SplitStub(urlList);

            var handler = toolbarSetReceived;
            if (handler != null)
                handler(this, syncCardDataAndcancelInitialized);
        }

        /// <summary>
        /// Subscribers receive args built by PrintSelectionAndTestStream from code-138 messages.
        /// </summary>
        public event EventHandler<PluginScopeRegistryTree> namesDisposedAndcancelInitialized
        {
            add
            {
                EventHandler<PluginScopeRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = pluginScopeReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var targetAndcancelInitialized = (EventHandler<PluginScopeRegistryTree>)
                        Delegate.Combine(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref pluginScopeReceived, targetAndcancelInitialized, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
            remove
            {
                EventHandler<PluginScopeRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = pluginScopeReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var target = (EventHandler<PluginScopeRegistryTree>)
                        Delegate.Remove(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref pluginScopeReceived, target, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
        }

        /// <summary>
        /// Handler for incoming code 138; any payload of one byte or more is accepted.
        /// </summary>
        private void PrintSelectionAndTestStream(FunctionListRegistryTree urlList)
        {
            if (urlList.CopyNetwork < 1)
            {
                FunctionListRegistryTree.SplitStub(urlList);
                return;
            }

            var syncCardDataAndcancelInitialized = new PluginScopeRegistryTree(urlList.DeleteSolution);
            FunctionListRegistryTree.SplitStub(urlList);

            var handler = pluginScopeReceived;
            if (handler != null)
                handler(this, syncCardDataAndcancelInitialized);
        }

        /// <summary>
        /// Subscribers receive args built by RebuildBitmapAndTestStream from code-139 messages.
        /// </summary>
        public event EventHandler<TemplateCollectionRegistryTree> categoryInitializedAndcancelInitialized
        {
            add
            {
                EventHandler<TemplateCollectionRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = templateCollectionReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var targetAndcancelInitialized = (EventHandler<TemplateCollectionRegistryTree>)
                        Delegate.Combine(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref templateCollectionReceived, targetAndcancelInitialized, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
            remove
            {
                EventHandler<TemplateCollectionRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = templateCollectionReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var target = (EventHandler<TemplateCollectionRegistryTree>)
                        Delegate.Remove(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref templateCollectionReceived, target, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
        }

        /// <summary>
        /// Handler for incoming code 139, also the reply code of the general-status request; it
        /// needs exactly 1 payload byte.
        /// </summary>
        private void RebuildBitmapAndTestStream(FunctionListRegistryTree urlList)
        {
            if (urlList.CopyNetwork != 1)
            {
                FunctionListRegistryTree.SplitStub(urlList);
                return;
            }

            var syncCardDataAndcancelInitialized = new TemplateCollectionRegistryTree(urlList.DeleteSolution);
            FunctionListRegistryTree.SplitStub(urlList);

            var handler = templateCollectionReceived;
            if (handler != null)
                handler(this, syncCardDataAndcancelInitialized);
        }

        /// <summary>
        /// Subscribers receive args built by IncreaseDeploymentAndTestStream from code-145
        /// messages.
        /// </summary>
        public event EventHandler<OutlineEditorRegistryTree> dataCollectionAndcancelInitialized
        {
            add
            {
                EventHandler<OutlineEditorRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = outlineEditorReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var targetAndcancelInitialized = (EventHandler<OutlineEditorRegistryTree>)
                        Delegate.Combine(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref outlineEditorReceived, targetAndcancelInitialized, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
            remove
            {
                EventHandler<OutlineEditorRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = outlineEditorReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var target = (EventHandler<OutlineEditorRegistryTree>)
                        Delegate.Remove(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref outlineEditorReceived, target, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
        }

        /// <summary>
        /// Handler for incoming code 145; any payload of one byte or more is accepted.
        /// </summary>
        private void IncreaseDeploymentAndTestStream(FunctionListRegistryTree urlList)
        {
            if (urlList.CopyNetwork < 1)
            {
                FunctionListRegistryTree.SplitStub(urlList);
                return;
            }

            var syncCardDataAndcancelInitialized = new OutlineEditorRegistryTree(urlList.DeleteSolution);
            FunctionListRegistryTree.SplitStub(urlList);

            var handler = outlineEditorReceived;
            if (handler != null)
                handler(this, syncCardDataAndcancelInitialized);
        }

        /// <summary>
        /// Subscribers receive args built by QuoteMethodAndTestStream from code-147 messages.
        /// </summary>
        public event EventHandler<ConnectionDesignerRegistryTree> childAddressAndcancelInitialized
        {
            add
            {
                EventHandler<ConnectionDesignerRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = connectionDesignerReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var targetAndcancelInitialized = (EventHandler<ConnectionDesignerRegistryTree>)
                        Delegate.Combine(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref connectionDesignerReceived, targetAndcancelInitialized, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
            remove
            {
                EventHandler<ConnectionDesignerRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = connectionDesignerReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var target = (EventHandler<ConnectionDesignerRegistryTree>)
                        Delegate.Remove(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref connectionDesignerReceived, target, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
        }

        /// <summary>
        /// Handler for incoming code 147; it needs exactly 1 payload byte.
        /// </summary>
        private void QuoteMethodAndTestStream(FunctionListRegistryTree urlList)
        {
            if (urlList.CopyNetwork != 1)
            {
                FunctionListRegistryTree.SplitStub(urlList);
                return;
            }

            var syncCardDataAndcancelInitialized = new ConnectionDesignerRegistryTree(urlList.DeleteSolution);
            FunctionListRegistryTree.SplitStub(urlList);

            var handler = connectionDesignerReceived;
            if (handler != null)
                handler(this, syncCardDataAndcancelInitialized);
        }

        /// <summary>
        /// Subscribers receive args built by ShowMemoryAndTestStream from code-240 messages.
        /// </summary>
        public event EventHandler<ComponentDictionaryRegistryTree> captionHeaderAndcancelInitialized
        {
            add
            {
                EventHandler<ComponentDictionaryRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = componentDictionaryReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var targetAndcancelInitialized = (EventHandler<ComponentDictionaryRegistryTree>)
                        Delegate.Combine(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref componentDictionaryReceived, targetAndcancelInitialized, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
            remove
            {
                EventHandler<ComponentDictionaryRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = componentDictionaryReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var target = (EventHandler<ComponentDictionaryRegistryTree>)
                        Delegate.Remove(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref componentDictionaryReceived, target, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
        }

        /// <summary>
        /// Handler for incoming code 240, which is also the reply code of the core-status and
        /// finishing requests; it needs exactly 5 payload bytes.
        /// </summary>
        private void ShowMemoryAndTestStream(FunctionListRegistryTree urlList)
        {
            if (urlList.CopyNetwork != 5)
            {
                FunctionListRegistryTree.SplitStub(urlList);
                return;
            }

            var syncCardDataAndcancelInitialized = new ComponentDictionaryRegistryTree(urlList.DeleteSolution);
            FunctionListRegistryTree.SplitStub(urlList);

            var handler = componentDictionaryReceived;
            if (handler != null)
                handler(this, syncCardDataAndcancelInitialized);
        }

        /// <summary>
        /// Subscribers receive args built by CopyResourceAndTestStream from code-255 messages.
        /// </summary>
        public event EventHandler<ResourceContextRegistryTree> rootDataAndcancelInitialized
        {
            add
            {
                EventHandler<ResourceContextRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = resourceContextReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var targetAndcancelInitialized = (EventHandler<ResourceContextRegistryTree>)
                        Delegate.Combine(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref resourceContextReceived, targetAndcancelInitialized, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
            remove
            {
                EventHandler<ResourceContextRegistryTree> listAndcancelInitialized, initialAndcancelInitialized;
                listAndcancelInitialized = resourceContextReceived;
                do
                {
                    initialAndcancelInitialized = listAndcancelInitialized;
                    var target = (EventHandler<ResourceContextRegistryTree>)
                        Delegate.Remove(initialAndcancelInitialized, value);
                    listAndcancelInitialized = System.Threading.Interlocked.CompareExchange(ref resourceContextReceived, target, initialAndcancelInitialized);
                } while (listAndcancelInitialized != initialAndcancelInitialized);
            }
        }

        /// <summary>
        /// Handler for incoming code 255, which is also the reply code of the download-mode and
        /// chunk requests; it needs exactly 1 payload byte.
        /// </summary>
        private void CopyResourceAndTestStream(FunctionListRegistryTree urlList)
        {
            if (urlList.CopyNetwork != 1)
            {
                FunctionListRegistryTree.SplitStub(urlList);
                return;
            }

            var syncCardDataAndcancelInitialized = new ResourceContextRegistryTree(urlList.DeleteSolution);
            FunctionListRegistryTree.SplitStub(urlList);

            var handler = resourceContextReceived;
            if (handler != null)
                handler(this, syncCardDataAndcancelInitialized);
        }

        /// <summary>
        /// Progress args for OpenPartitionAndTestStream. The value is a whole percent from 0 to
        /// 100, raised once after each acknowledged chunk, so no report is made before the first
        /// chunk succeeds.
        /// </summary>
        public class BitmapConverterRegistryTree : EventArgs
        {
            public BitmapConverterRegistryTree()
            {
            }

            private int progressPercent;
            public int ProgressPercent
            {
                get { return progressPercent; }
                set { progressPercent = value; }
            }
        }
    }
}
