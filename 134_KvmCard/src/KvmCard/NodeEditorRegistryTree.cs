using PRIRORA;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using PRIRORA.TempestSerialProtocol;

namespace KvmCard
{
    /// <summary>
    /// Represents one KVM card. Commands go through a queue to a transmitter thread, a receiver
    /// thread handles replies, and a flash thread cycles the LED. Firmware update bypasses the
    /// queue and ends by disconnecting the card.
    /// </summary>
    public class NodeEditorRegistryTree
    {
        /// <summary>
        /// Identifier returned by a KVM card in reply to the software version query.
        /// </summary>
        private const ushort KvmCardId = 0xd122;
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("KvmCard", true);
        private readonly SelectionInfoRegistryTree gpiManager;

        #region Fields and Properties

        /// <summary>
        /// Maximum time to wait for a reply to the save firmware command.
        /// </summary>
        private const uint MaxSendAndReceiveTimeMsecs = 60000;

        /// <summary>
        /// Number of firmware bytes sent in each block.
        /// </summary>
        private const int FirmwareBlockSize = 128;

        /// <summary>
        /// Queue of messages to be sent to this card.
        /// </summary>
        private readonly Queue<PluginTokenStubLoader> messageQueue = new Queue<PluginTokenStubLoader>();

        /// <summary>
        /// Lock protecting the message queue.
        /// </summary>
        private readonly object queueLock = new object();

        /// <summary>
        /// Lock protecting the connection.
        /// </summary>
        private readonly object connectionLock = new object();

        /// <summary>
        /// AutoResetEvent used to signal the Transmit thread that there are messages to be processed from the queue.
        /// </summary>
        private readonly AutoResetEvent messageQueued = new AutoResetEvent(false);

        /// <summary>
        /// The serial number of this card.
        /// </summary>
        public string Serial { get; private set; }

        /// <summary>
        /// The hardware id of this card, as reported by the card itself.
        /// </summary>
        private ushort hardwareId;

        /// <summary>
        /// The ReceiverThread thread signaller.
        /// </summary>
        private ThreadSignaller receiverSignaller;

        /// <summary>
        /// The TransmitterThread thread signaller.
        /// </summary>
        private ThreadSignaller transmitterSignaller;

        /// <summary>
        /// The FlashThread thread signaller.
        /// </summary>
        private ThreadSignaller flashSignaller;

        /// <summary>
        /// The connection being used to communicate with this card.
        /// </summary>
        public ToolbarScopeStubLoader Connection { get; private set; }

        internal SelectionInfoRegistryTree ResolveDockingPane
        {
            get
            {
                return gpiManager;
            }
        }

        /// <summary>
        /// The next KVM status report is to be printed to the console.
        /// </summary>
        private bool reportDisplayStatus;

        /// <summary>
        /// Number of GPI status reports still to be printed to the console.
        /// </summary>
        private int gpiStatusReportCount;

        #endregion

        /// <summary>
        /// Construct a new instance of this class.
        /// </summary>
        /// <param name="serial">The serial number of the card.</param>
        public NodeEditorRegistryTree(string serial)
        {
            Serial = serial;
            gpiManager = new SelectionInfoRegistryTree(this, TraceSource);
        }

        internal bool CheckMenuItem()
        {
            return gpiManager.SplitStore();
        }

        internal void HideMethod()
        {
            gpiManager.DisconnectDialog();
        }

        /// <summary>
        /// List the properties of this card, to be displayed to the user on the GUI.
        /// </summary>
        public void ExtractBuilder(string indent)
        {
            Console.WriteLine("{0}Serial: {1}", indent, Serial);

            // Locked so Connection cannot be closed between the null check and listing its
            // properties.
            lock (connectionLock)
            {
                if (Connection == null)
                {
                    Console.WriteLine("{0}Connection: NOT CONNECTED", indent);
                }
                else
                {
                    Console.WriteLine("{0}Connection:", indent);
                    Connection.ResolveDockingPane(indent + "  ");
                }
            }

            Console.WriteLine("{0}Hw ID: {1}", indent, hardwareId);
            // This shows the version held by the firmware updater, last set from a version reply,
            // not a value stored on this instance.
            Console.WriteLine("{0}Sw Current Version: {1}", indent, Singleton<FunctionHelperRegistryTree>.Instance.KvmCardFirmwareUpdater.QuoteOptions);

            gpiManager.ResolveDockingPane(indent);
            gpiManager.CheckMenuItem(indent);
        }

        /// <summary>
        /// Optionally request that the next GPI status reports are printed, then set the LED bright.
        /// </summary>
        /// <param name="report">True to print the next GPI status reports.</param>
        internal void DisposeDirectory(bool report)
        {
            if (report)
            {
                // Allows 12 GPI changes to be printed before printing stops.
                gpiStatusReportCount = 3 * 4;
            }

            SetLedBright();
        }

        /// <summary>
        /// Process USB Key Value data.
        /// </summary>
        /// <param name="function">USB Key.</param>
        /// <returns>True to indicate all data processed successfully.</returns>
        internal bool ProcessNetwork(KvmFunctions function)
        {
            PluginTokenStubLoader Command = PluginTokenStubLoader.ListMemory((byte)MenuCommands.OpenUsbKey);
            Command.DetachBitmap((ushort)function);
            Command.SearchComponent();
            DetachDrive(Command);

            return true;
        }

        /// <summary>
        /// Write a display position setting command to the KVM card.
        /// </summary>
        /// <param name="primaryPosition">Primary display position.</param>
        /// <param name="secondaryPosition">Secondary display position.</param>
        internal void QuoteDisk(ushort primaryPosition, ushort secondaryPosition)
        {
            PluginTokenStubLoader Command = PluginTokenStubLoader.ListMemory((byte)MenuCommands.SetDisplayPosition);
            Command.DetachBitmap(primaryPosition);
            Command.DetachBitmap(secondaryPosition);
            Command.SearchComponent();
            DetachDrive(Command);
        }

        /// <summary>
        /// Write an individual display scaling setting command to the KVM card.
        /// </summary>
        /// <param name="scaling">Display scaling value.</param>
        internal void SelectMenu(byte scaling)
        {
            PluginTokenStubLoader Command = PluginTokenStubLoader.ListMemory((byte)MenuCommands.SetDisplayScaling);
            Command.OrderLine(scaling);
            Command.SearchComponent();
            DetachDrive(Command);
        }

        /// <summary>
        /// Send a command to the KVM card and wait for the reply of the same type.
        /// </summary>
        /// <param name="connection">The connection to the card.</param>
        /// <param name="messageType">The KVM command to send.</param>
        /// <returns>The reply, or null if none was received.</returns>
        protected static ToolbarTreeStubLoader DisposeTemplate(ToolbarScopeStubLoader connection, byte messageType)
        {
            PluginTokenStubLoader Command = PluginTokenStubLoader.ListMemory(messageType);
            Command.SearchComponent();
            
            // The command is released straight after sending, whether or not the send succeeded.
            var result = connection.DisposeDirectory(Command);
            PluginTokenStubLoader.SplitStub(Command);
            if (result == false)
            {
                return null;
            }

            // Polls for up to 3 s. It sleeps 500 ms only when nothing was received, so replies of
            // other types are read back-to-back.
            int tick = Environment.TickCount;
            ToolbarTreeStubLoader Response;
            do
            {
                Response = connection.CloseNetwork(1);
                if (Response == null)
                {
                    Thread.Sleep(500);
                }
                else
                {
                    // Only a reply whose type equals the command sent counts. Other replies are
                    // released and passed over.
                    if (Response.OpenActivator == messageType)
                    {
                        return Response;
                    }
                    ToolbarTreeStubLoader.SplitStub(Response);
                }
            } while (Environment.TickCount - tick < 3000);

            TraceSource.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitForReply {0} timed out", messageType);
            return null;
        }

        /// <summary>
        /// Determine whether a USB device is a USB KVM card.
        /// </summary>
        /// <param name="connection">The USB device to be checked.</param>
        /// <returns>True if this is a KVM card, false otherwise.</returns>
        internal static bool ProcessSolution(ToolbarScopeStubLoader connection)
        {
            // Verify it is a KVM card using the 'Query FW Ver' command
            if (VerifySoftwareVersion(connection) == false)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "StartKvmCard: Failed to verify device {0} as KVM",
                    connection.CheckMenuItem);
                return false;
            }

            // Open and initialise the KVM card
            if (VerifyKvmMode(connection) == false)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "StartKvmCard: Failed to initialise KVM {0}",
                    connection.CheckMenuItem);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ensure that the software version is available.
        /// Static as the only instance is created when it has been verified.
        /// </summary>
        /// <returns>True if successful, false otherwise.</returns>
        private static bool VerifySoftwareVersion(ToolbarScopeStubLoader connection)
        {
            ToolbarTreeStubLoader Response = DisposeTemplate(connection, (byte)HostMessageTypes.GetSwVersionCmd);
            if (Response == null)
            {
                return false;
            }

            ushort version = Response.SelectAction();
            ToolbarTreeStubLoader.SplitStub(Response);

            // A card that answers with any other version id is not treated as a KVM card.
            return version == KvmCardId;
        }

        /// <summary>
        /// Ensure that the firmware starts properly.
        /// Static as the only instance is created when it has been verified.
        /// </summary>
        /// <returns>True if successful, false otherwise.</returns>
        private static bool VerifyKvmMode(ToolbarScopeStubLoader connection)
        {
            ToolbarTreeStubLoader Response = DisposeTemplate(connection, (byte)HostMessageTypes.GetKvmMode);
            if (Response != null)
            {
                ToolbarTreeStubLoader.SplitStub(Response);
            }

            return Response != null;
        }

        /// <summary>
        /// Start using a USB KVM card over the given connection.
        /// </summary>
        /// <param name="connection">The connection to the card.</param>
        /// <param name="name">The name of the card.</param>
        internal void ListMemory(ToolbarScopeStubLoader connection, string name)
        {
            // Connection is set before the start-up commands, because DetachDrive drops any
            // message while Connection is null.
            lock (connectionLock)
            {
                Connection = connection;

                // Start transmitter and receiver threads
                DeleteToolbox();

                // Turn on the fan and devices
                TurnOnFan();

                // Enable system status reporting.
                EnableStatusReports();

                InitialiseCard();

                // Runs after the initial commands, so the stored GPI settings and the last KVM
                // function are queued after them.
                ApplyCurrentSettings();
            }
        }

        /// <summary>
        /// Close this instance of card, releasing any resources used.
        /// </summary>
        internal void SplitStub()
        {
            // StopThreads runs before the queue is cleared. Even when the card is already closed,
            // the threads are stopped and the queue emptied.
            lock (connectionLock)
            {
                try
                {
                    StopThreads();
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "Disconnect not worked with {0}", ex);
                }

                ClearMessageQueue();

                if (Connection == null)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "CloseConnection: Asked to close already closed card.");
                    return;
                }
                // Report what is happening
                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "CloseConnection: Closing connection {0}",
                    Connection.CheckMenuItem);
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, "CloseConnection: Closing connection {0}",
                    Connection.CheckMenuItem);

                // Close the device
                Connection.RebuildImage();
                Connection = null;
            }
        }

        /// <summary>
        /// Close the instance of the KVM card, reporting the reason to the log.
        /// </summary>
        /// <param name="reason">The reason for disconnect.</param>
        private void Disconnect(string reason)
        {
            TraceSource.TraceEvent(TraceEventType.Error, 0,
                "Disconnecting with reason \"{0}\"", reason);
            // SplitStub runs before the application is told, so the application sees the card
            // already closed.
            SplitStub();
            Singleton<FunctionHelperRegistryTree>.Instance.ReduceConnectionAndTestStream();
        }

        /// <summary>
        /// Start the receive, transmit and LED flash threads running.
        /// </summary>
        internal void DeleteToolbox()
        {
            // Each thread starts only if its signaller is null, so calling this again while
            // running starts no duplicates.
            if (receiverSignaller == null)
            {
                receiverSignaller = new ThreadSignaller() { ContinueThread = true };

                var thread = new Thread(ReceiverThread)
                {
                    IsBackground = true,
                    Name = string.Format("KVM {0} Receiver Thread", Serial)
                };
                thread.Start(receiverSignaller);
                StoreEventArgsStubLoader.QuoteOptions(thread);
            }
            if (transmitterSignaller == null)
            {
                transmitterSignaller = new ThreadSignaller() { ContinueThread = true };

                var thread = new Thread(TransmitterThread)
                {
                    IsBackground = true,
                    Name = string.Format("KVM {0} Transmitter Thread", Serial)
                };
                thread.Start(transmitterSignaller);
                StoreEventArgsStubLoader.QuoteOptions(thread);
            }
            if (flashSignaller == null)
            {
                flashSignaller = new ThreadSignaller() { ContinueThread = true };

                var thread = new Thread(FlashThread)
                {
                    IsBackground = true,
                    Name = string.Format("KVM {0} LED Flash Thread", Serial)
                };
                thread.Start(flashSignaller);
                StoreEventArgsStubLoader.QuoteOptions(thread);
            }
        }

        private void StopThreads()
        {
            if (receiverSignaller != null)
            {
                // This only clears the flags. Each thread leaves at its next loop check, which can
                // take up to about 1 s while it waits or sleeps.
                receiverSignaller.ContinueThread = false;
                // Clearing the reference lets DeleteToolbox start fresh threads on the next
                // connect, while the old ones wind down on their own signallers.
                receiverSignaller = null;
            }
            if (transmitterSignaller != null)
            {
                transmitterSignaller.ContinueThread = false;
                transmitterSignaller = null;
            }
            if (flashSignaller != null)
            {
                flashSignaller.ContinueThread = false;
                flashSignaller = null;
            }
        }

        /// <summary>
        /// Clear out the message queue.
        /// </summary>
        private void ClearMessageQueue()
        {
            lock (queueLock)
            {
                while (messageQueue.Count != 0)
                {
                    PluginTokenStubLoader.SplitStub(messageQueue.Dequeue());
                }
            }
        }

        /// <summary>
        /// Turn on the fan and devices
        /// </summary>
        private void TurnOnFan()
        {
            PluginTokenStubLoader Command = PluginTokenStubLoader.ListMemory((byte)MenuCommands.TurnOnFan);
            Command.SearchComponent();
            DetachDrive(Command);
        }

        /// <summary>
        /// Enable system status reporting
        /// </summary>
        private void EnableStatusReports()
        {
            PluginTokenStubLoader Command = PluginTokenStubLoader.ListMemory((byte)MenuCommands.EnableStatusReports);
            Command.SearchComponent();
            DetachDrive(Command);
        }

        /// <summary>
        /// Set the LED bright, enable GPI status and request the display connection status.
        /// </summary>
        private void InitialiseCard()
        {
            SetLedBright();
            SearchConfig();
            RequestDisplayConnection();
        }
        internal void SearchConfig()
        {
            PluginTokenStubLoader Command = PluginTokenStubLoader.ListMemory((byte)MenuCommands.EnableGpiStatus);
            Command.SearchComponent();
            // The flag is set before the command is queued, so the KVM status reply that follows
            // is printed.
            reportDisplayStatus = true;
            DetachDrive(Command);
        }

        private void SetLedBright()
        {
            PluginTokenStubLoader Command = PluginTokenStubLoader.ListMemory((byte)MenuCommands.BrightKvmLed);
            Command.SearchComponent();
            DetachDrive(Command);
        }

        private void RequestDisplayConnection()
        {
            PluginTokenStubLoader Command = PluginTokenStubLoader.ListMemory((byte)MenuCommands.SetDisplayConnection);
            Command.SearchComponent();
            DetachDrive(Command);
        }

        private void ApplyCurrentSettings()
        {
            gpiManager.QuoteSymbol();
            // The last KVM function is sent only if one has been displayed as an enum value.
            // Otherwise the card keeps its own setting.
            if (Singleton<FunctionHelperRegistryTree>.Instance.KvmControlAssignerFunction.LastDisplayedValue is EnumValueEventArgs<KvmFunctions> e)
            {
                ProcessNetwork(e.EnumValue);
            }
        }

        /// <summary>
        /// Thread to receive messages from the card
        /// </summary>
        /// <param name="threadStateObj">Thread signaller.</param>
        private void ReceiverThread(object threadStateObj)
        {
            TraceSource.TraceInformation("KVM ReceiverThread: starting");
            StoreEventArgsStubLoader.QuoteOptions();

            if (!(threadStateObj is ThreadSignaller thread))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "KVM ReceiverThread: null thread signaller");
                return;
            }

            while (thread.ContinueThread)
            {
                try
                {
                    // Connection is read once into a local, so a concurrent SplitStub setting it
                    // to null does not affect this pass.
                    var connection = Connection;
                    if (connection == null)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }

                    var Message = connection.CloseNetwork(1);
                    if (Message == null)
                    {
                        // An empty read on a healthy connection is just idle time. A failed
                        // connection closes the card and tells the application.
                        if (connection.ExtractBuilder())
                        {
                            Thread.Sleep(500);
                        }
                        else
                        {
                            Disconnect("ReceiverThread error");
                        }
                        continue;
                    }

                    // Messages are handled in arrival order on this thread, and each is released
                    // after its handler returns.
                    switch (Message.OpenActivator)
                    {
                        case (byte)HostMessageTypes.SwVersion:
                            HandleHwIdEvent(Message);
                            break;

                        case (byte)HostMessageTypes.GetVersionResp:
                            HandleSwVersionEvent(Message);
                            break;

                        case (byte)KvmMessageTypes.ProgramDone:
                            HandleProgramResult(Message);
                            break;

                        case (byte)KvmMessageTypes.ProgramError:
                            HandleProgramResult(Message);
                            break;

                        case (byte)KvmMessageTypes.SendErrCode:
                            HandleErrorCode(Message);
                            break;

                        case (byte)KvmMessageTypes.SendReconMsg:
                            HandleReconnectRequest();
                            break;

                        case (byte)KvmMessageTypes.DoDispPos:
                            HandleDisplayPosition(Message);
                            break;

                        case (byte)KvmMessageTypes.DoKvmStatus:
                            HandleKvmStatus(Message);
                            break;

                        case (byte)KvmMessageTypes.DoGpiStatus:
                            HandleGpiStatus(Message);
                            break;

                        default:
                            TraceSource.TraceEvent(TraceEventType.Error, 0,
                                "Unhandled message: {0}", Message.OpenActivator);
                            break;
                    }
                    // Released even for unhandled types. An exception from a handler skips this
                    // release and goes to the catch below.
                    ToolbarTreeStubLoader.SplitStub(Message);
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "KVM ReceiverThread: Unhandled exception: {0}", ex);
                }
            }
            TraceSource.TraceInformation("KVM ReceiverThread: exiting");
        }

        private void HandleHwIdEvent(ToolbarTreeStubLoader message)
        {
            hardwareId = message.SelectAction();

            TraceSource.TraceInformation("KVM received hw id {0}",
                hardwareId);
        }

        private static void HandleSwVersionEvent(ToolbarTreeStubLoader message)
        {
            string versionString = message.CloneDevice();
            try
            {
                // Parsed as a number and truncated, so a fractional part is dropped; for example
                // "3.7" gives 3. Text that does not parse is logged and the stored version is left
                // unchanged.
                ushort swVersion = (ushort)Convert.ToDouble(versionString);

                Singleton<FunctionHelperRegistryTree>.Instance.KvmCardFirmwareUpdater.QuoteOptions = swVersion;
                TraceSource.TraceInformation("KVM received sw version {0}",
                    swVersion);
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "HandleSwVersionEvent error: " + ex.Message);
            }
        }

        /// <summary>
        /// Handles ProgramDone and ProgramError messages.
        /// </summary>
        /// <param name="message">The received message.</param>
        private void HandleProgramResult(ToolbarTreeStubLoader message)
        {
            if (message.OpenActivator == (byte)KvmMessageTypes.ProgramDone)
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0,
                    "KVM {0} Program done", Serial);
            }
            if (message.OpenActivator == (byte)KvmMessageTypes.ProgramError)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "KVM {0} Program error", Serial);
            }
        }

        /// <summary>
        /// Handles SendErrCode messages.
        /// </summary>
        /// <param name="message">The received message.</param>
        private void HandleErrorCode(ToolbarTreeStubLoader message)
        {
            var Cause = message.SelectAction();

            string CauseString;
            switch (Cause)
            {
                case (ushort)ErrorCode.ErrInvalidUsbCmd:
                    CauseString = "Invalid USB Command";
                    break;
                case (ushort)ErrorCode.ErrInvalidPageNum:
                    CauseString = "Invalid Page Number";
                    break;
                case (ushort)ErrorCode.ErrCantOpenFile:
                    CauseString = "Cannot Open Flash Device";
                    break;
                case (ushort)ErrorCode.ErrCantGetFlashInfo:
                    CauseString = "Cannot Get Flash Info";
                    break;
                case (ushort)ErrorCode.ErrProgramError:
                    CauseString = "Program Error";
                    break;
                case (ushort)ErrorCode.ErrUsbRxPktError:
                    CauseString = "USB Rx Packet Error";
                    // After a USB receive packet error the card is sent the current GPI settings
                    // and KVM function again.
                    ApplyCurrentSettings();
                    break;
                case (ushort)ErrorCode.ErrInvalidKvmMode:
                    CauseString = "Invalid KVM Mode";
                    break;
                case (ushort)ErrorCode.ErrInvalidGpioPort:
                    CauseString = "Invalid GPIO Port";
                    break;
                default:
                    CauseString = "unknown error code";
                    break;
            }
            TraceSource.TraceEvent(TraceEventType.Error, 0,
                "KVM {0} Error code {1} received: {2}",
                Serial, Cause, CauseString);

        }

        /// <summary>
        /// Handles SendReconMsg messages.
        /// </summary>
        private void HandleReconnectRequest()
        {
            TraceSource.TraceEvent(TraceEventType.Error, 0,
                "KVM {0} Reconnect required message received", Serial);
            Disconnect("Reconnect required");
        }

        /// <summary>
        /// The low 4 bits give y (0 to 15), and bits 4 and 5 give x (0 to 3). Bits 6 and 7 are
        /// ignored. For example, 0x23 gives x = 2, y = 3.
        /// </summary>
        private static void DecodePosition(byte position, out int x, out int y)
        {
            y = position & 0xf;
            x = (position >> 4) & 0x3;
        }

        /// <summary>
        /// Handles DoDispPos messages.
        /// </summary>
        /// <param name="message">The received message.</param>
        private static void HandleDisplayPosition(ToolbarTreeStubLoader message)
        {
            byte primary = message.DetachBuilder();
            byte secondary = message.DetachBuilder();

            int primaryX, primaryY;
            DecodePosition(primary, out primaryX, out primaryY);
            Singleton<FunctionHelperRegistryTree>.Instance.PrimaryScreenPositionAssignerFunction.UnregisterCommandAndTestStream(primaryX, primaryY);

            int secondaryX, secondaryY;
            DecodePosition(secondary, out secondaryX, out secondaryY);
            Singleton<FunctionHelperRegistryTree>.Instance.SecondaryScreenPositionAssignerFunction.UnregisterCommandAndTestStream(secondaryX, secondaryY);

            TraceSource.TraceInformation(
                "KVM received do display position message: primary 0x{0:x2} ({1}, {2}), secondary 0x{3:x2} ({4}, {5})",
                primary,
                primaryX,
                primaryY,
                secondary,
                secondaryX,
                secondaryY
                );
        }

        /// <summary>
        /// Handles DoKvmStatus messages.
        /// </summary>
        /// <param name="message">The received message.</param>
        private void HandleKvmStatus(ToolbarTreeStubLoader message)
        {
            ushort cnx0to3 = message.SelectAction();
            ushort mode = message.SelectAction();

            TraceSource.TraceInformation("KVM received do KVM status message {0} {1}",
                cnx0to3, mode);

            // The flag is set by SearchConfig, so only the first status after that is printed.
            if (reportDisplayStatus)
            {
                reportDisplayStatus = false;
                Console.WriteLine("KVM display connection status: {0} mode: {1}",
                    cnx0to3, mode);
            }

            // Only the low byte of the connection status is passed on, and the mode value is not
            // used here.
            Singleton<FunctionHelperRegistryTree>.Instance.CheckAssistantAndTestStream((KvmDisplayConnections)(byte)cnx0to3);
        }

        /// <summary>
        /// Handles DoGpiStatus messages.
        /// </summary>
        /// <param name="message">The received message.</param>
        private void HandleGpiStatus(ToolbarTreeStubLoader message)
        {
            TraceSource.TraceInformation("KVM received do GPI status message");

            var device = message.SelectAction();
            var status = message.SelectAction();

            int changes = gpiManager.SortForm(device, status);
            // The countdown falls by the number of changes SortForm reports, not by one per
            // message. Printing therefore stops after about 12 changes rather than 12 messages.
            if (gpiStatusReportCount > 0)
            {
                Console.WriteLine("GPI Status: {0}, 0x{1:x4}", device, status);
                gpiStatusReportCount -= changes;
            }
        }

        internal void DetachDrive(PluginTokenStubLoader message)
        {
            // With no connection the message is not queued; an error is logged and it is released.
            if (Connection == null)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Shouldn't be queueing messages when there is no connection");
                PluginTokenStubLoader.SplitStub(message);
                return;
            }

            lock (queueLock)
            {
                messageQueue.Enqueue(message);
            }

            // Signalled after the lock is released, so the transmitter can take the queue straight
            // away.
            messageQueued.Set();
        }

        /// <summary>
        /// Sends messages to the card.
        /// </summary>
        /// <param name="threadStateObj">Thread signaller.</param>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "ex",
            Justification = "Exception ex is required to debug some otherwise undiagnosable thread crashes.")]
        private void TransmitterThread(object threadStateObj)
        {
            TraceSource.TraceInformation("KVM TransmitterThread: starting");
            StoreEventArgsStubLoader.QuoteOptions();

            if (!(threadStateObj is ThreadSignaller thread))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "KVM TransmitterThread: null thread signaller");
                return;
            }

            while (thread.ContinueThread)
            {
                try
                {
                    // The connection is checked first, so the 1 s wait only happens while
                    // connected.
                    var connection = Connection;
                    if (connection == null)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }

                    // The event is auto-reset. One signal drains everything queued so far, and the
                    // 1 s timeout lets the thread notice ContinueThread turning false.
                    if (!messageQueued.WaitOne(1000))
                    {
                        continue;
                    }

                    {
                        while (messageQueue.Count > 0)
                        {
                            PluginTokenStubLoader message;
                            lock (queueLock)
                            {
                                if (messageQueue.Count == 0)
                                {
                                    break;
                                }
                                message = messageQueue.Dequeue();
                            }
                            try
                            {
                                if (connection.DisposeDirectory(message))
                                {
                                    // Sends of FlashKvmLed, queued every 500 ms, are not logged.
                                    var cmd = message.AllocateCommand[1];
                                    if (cmd != (byte)MenuCommands.FlashKvmLed)
                                        TraceSource.TraceInformation("KVM TransmitterThread: sent message {0}", cmd);
                                }
                                else
                                {
                                    TraceSource.TraceEvent(TraceEventType.Error, 0, "KVM TransmitterThread: failed to send message");
                                    // A failed send closes the card and notifies the application.
                                    // The remaining queued messages are still taken from the queue
                                    // and released.
                                    Disconnect("TransmitterThread error");
                                }
                            }
                            catch (Exception ex)
                            {
                                TraceSource.TraceEvent(TraceEventType.Error, 0,
                                    "KVM TransmitterThread: Unhandled exception: {0}", ex);
                            }
                            PluginTokenStubLoader.SplitStub(message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "KVM TransmitterThread: Unhandled exception: {0}", ex);
                }
            }
            TraceSource.TraceInformation("KVM TransmitterThread: exiting");
        }

        /// <summary>
        /// Periodically sends the LED flash command to the card, cycling through its four steps.
        /// </summary>
        /// <param name="threadStateObj">Thread signaller.</param>
        private void FlashThread(object threadStateObj)
        {
            TraceSource.TraceInformation("KVM FlashThread: starting");
            StoreEventArgsStubLoader.QuoteOptions();

            if (!(threadStateObj is ThreadSignaller thread))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "KVM FlashThread: null thread signaller");
                return;
            }

            byte count = 0;
            // Also stops when the application is shutting down, even if the signaller still says
            // continue.
            while (!Utils.NodeDictionaryStubLoader.ApplicationIsShuttingDown && thread.ContinueThread)
            {
                try
                {
                    PluginTokenStubLoader Message = PluginTokenStubLoader.ListMemory((byte)MenuCommands.FlashKvmLed);
                    Message.OrderLine(count);
                    Message.SearchComponent();

                    DetachDrive(Message);

                    // Rotate next mode and colour
                    count = (byte)(++count % 4);

                    Thread.Sleep(500);
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "KVM FlashThread: Unhandled exception: {0}", ex);
                }
            }
            TraceSource.TraceInformation("KVM FlashThread: exiting");
        }

        /// <summary>
        /// Update the firmware on the card.
        /// </summary>
        /// <returns>True if successful, false otherwise.</returns>
        internal bool CopyNetwork(string fileName, Action<bool, string, int> progress)
        {
            try
            {
                if (string.IsNullOrEmpty(fileName))
                {
                    throw new Exception("Could not get KVM firmware file name.");
                }

                var connection = Connection;
                if (connection == null)
                {
                    throw new Exception("No connection.");
                }

                // Read the firmware file
                var image = DetachAction(fileName);
                if (image == null)
                {
                    throw new Exception("Could not read KVM firmware file.");
                }

                int totalBytes = image.Length;
                int remaining = totalBytes;
                int startIndex = 0;
                int blockCount = 0;
                // Rounds up to whole blocks. For example, 300 bytes give (300 + 127) / 128 = 3
                // blocks of 128, 128 and 44 bytes.
                var totalBlocks = (totalBytes + FirmwareBlockSize - 1) / FirmwareBlockSize;

                EnterFirmwareUpdateMode();
                progress(true, "Updating KVM firmware", 0);
                NodeEditorRegistryTree.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Updating KVM {0}", Serial);

                progress(true, "Sending KVM firmware", 25);
                PluginTokenStubLoader Message = PluginTokenStubLoader.ListMemory((byte)MenuCommands.StartFwUpdate);
                Message.SearchComponent();
                var result = connection.DisposeDirectory(Message);
                PluginTokenStubLoader.SplitStub(Message);
                if (!result)
                {
                    throw new Exception(string.Format("Unable to send start firmware download command to KVM {0}", Serial));
                }

                while (remaining > 0)
                {
                    Message = PluginTokenStubLoader.ListMemory((byte)MenuCommands.DnloadFwBlock);

                    var writeSize = remaining < FirmwareBlockSize ? remaining : FirmwareBlockSize;
                    // Each block header holds the byte offset of the block in the image, then the
                    // number of data bytes that follow. The last block may be shorter than
                    // FirmwareBlockSize.
                    Message.RebuildConfig(startIndex);
                    Message.RebuildConfig(writeSize);

                    for (var i = 0; i < writeSize; i += 1)
                    {
                        Message.OrderLine(image[startIndex]);
                        ++startIndex;
                        --remaining;
                    }

                    Message.SearchComponent();
                    result = connection.DisposeDirectory(Message);
                    PluginTokenStubLoader.SplitStub(Message);
                    if (!result)
                    {
                        throw new Exception(string.Format("Unable to send firmware block {0} of {1} to KVM {2}", blockCount, totalBlocks, Serial));
                    }
                    ++blockCount;
                }

                // At this point we've written the new firmware image to RAM on the device

                // Now issue the save command and wait for a response

                progress(true, "Processing KVM firmware", 50);
                Message = PluginTokenStubLoader.ListMemory((byte)MenuCommands.SaveFwImage);
                // The save command carries the total image length, then the 16 MD5 bytes, so the
                // card can check the image it received.
                Message.RebuildConfig(image.Length);

                // Calculate the MD5 value on the PC so we can compare with the result on the device
                byte[] md5Val;
                using (var md5 = MD5.Create())
                    md5Val = md5.ComputeHash(image);
                foreach (byte val in md5Val)
                {
                    Message.OrderLine(val);
                }

                Message.SearchComponent();
                result = connection.DisposeDirectory(Message);
                PluginTokenStubLoader.SplitStub(Message);
                if (!result)
                {
                    throw new Exception(string.Format("Unable to send save firmware command to KVM {0}.", Serial));
                }

                // Sleep to allow the device time to process the md5 and then program the fw image.
                Thread.Sleep(1000);

                // wait for an acknowledgement message for a maximum time.
                var acceptedMsgIds = new List<byte> { (byte)KvmMessageTypes.ProgramDone, (byte)KvmMessageTypes.ProgramError, (byte)KvmMessageTypes.SendErrCode };

                ToolbarTreeStubLoader responseMessage;

                // The int subtraction of TickCount values stays correct when TickCount wraps past
                // int.MaxValue.
                var tick = Environment.TickCount;
                do
                {
                    responseMessage = connection.CloseNetwork(1);
                    if (responseMessage == null)
                    {
                        Thread.Sleep(500);
                        continue;
                    }

                    // Replies of other types are skipped and waiting continues. At timeout,
                    // responseMessage is null.
                    if (!(acceptedMsgIds.Contains(responseMessage.OpenActivator)))
                    {
                        ToolbarTreeStubLoader.SplitStub(responseMessage);
                        responseMessage = null;
                        continue;
                    }

                    break;
                }
                while (Environment.TickCount - tick < MaxSendAndReceiveTimeMsecs);

                // A null reply means no accepted reply arrived within MaxSendAndReceiveTimeMsecs. Nothing is
                // logged in that case, and the card is still rebooted.
                if (responseMessage != null)
                {
                    var messageId = responseMessage.OpenActivator;
                    ToolbarTreeStubLoader.SplitStub(responseMessage);

                    switch (messageId)
                    {
                        case (byte)KvmMessageTypes.ProgramDone:
                            NodeEditorRegistryTree.TraceSource.TraceEvent(TraceEventType.Information, 0,
                                "Updating KVM {0} succeeded", Serial);
                            break;

                        case (byte)KvmMessageTypes.ProgramError:
                        case (byte)KvmMessageTypes.SendErrCode:
                            NodeEditorRegistryTree.TraceSource.TraceEvent(TraceEventType.Error, 0,
                                "Error updating KVM {0}", Serial);
                            break;

                        default:
                            NodeEditorRegistryTree.TraceSource.TraceEvent(TraceEventType.Error, 0,
                                "Unable to verify receipt of save firmware command to KVM {0}", Serial);
                            break;

                    }
                }

                progress(true, "Restarting KVM card", 75);
                NodeEditorRegistryTree.TraceSource.TraceEvent(TraceEventType.Information, 0,
                    "Rebooting KVM {0}", Serial);
                Message = PluginTokenStubLoader.ListMemory((byte)MenuCommands.RebootCmd);
                Message.SearchComponent();
                result = connection.DisposeDirectory(Message);
                PluginTokenStubLoader.SplitStub(Message);
                if (!result)
                {
                    throw new Exception(string.Format("Unable to reboot KVM {0}", Serial));
                }

                // Waits 7 s after the reboot command, so the caller sees completion only after
                // this pause.
                Thread.Sleep(7000);
                progress(false, "KVM firmware update complete", 100);

                return true;
            }
            catch (Exception ex)
            {
                // Progress is reset to 0 with false, which tells the caller the update has
                // stopped.
                progress(false, "KVM firmware update error", 0);
                NodeEditorRegistryTree.TraceSource.TraceEvent(TraceEventType.Error, 0, "UpdateFirmware failed with {0}", ex);
                return false;
            }
            finally
            {
                // This runs on success and on failure, so every firmware update ends by
                // disconnecting. The card must be reconnected and started again through ListMemory
                // afterwards.
                ExitFirmwareUpdateMode();
            }
        }

        /// <summary>
        /// Read the specified file.
        /// </summary>
        /// <param name="fileName">Name of file to be read.</param>
        /// <returns>The contents of the file, or null if reading fails.</returns>
        protected static byte[] DetachAction(string fileName)
        {
            try
            {
                return DatabaseTableStubLoader.ConnectWindow(fileName);
            }
            catch (Exception ex)
            {
                NodeEditorRegistryTree.TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "ReadFile: file '{0}' failed with '{1}'", fileName, ex.Message);
                return null;
            }
        }

        private void EnterFirmwareUpdateMode()
        {
            // The threads are stopped first so the transmitter cannot interleave queued commands
            // with the firmware blocks. It also stops the receiver thread reading from the
            // connection, where it could take the reply this method waits for.
            StopThreads();
            // Pending commands are dropped so they are not sent after the update, when the threads
            // would restart.
            ClearMessageQueue();
        }

        private void ExitFirmwareUpdateMode()
        {
            Disconnect("Exit firmware update mode");
        }

        /// <summary>
        /// Class for signalling threads to terminate.
        /// </summary>
        private class ThreadSignaller
        {
            /// <summary>
            /// Property indicating whether the thread should continue running.
            /// </summary>
            public bool ContinueThread { get; set; }
        }
    }
}
