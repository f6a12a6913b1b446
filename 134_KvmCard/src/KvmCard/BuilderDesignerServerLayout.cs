/*
 * Drives one KVM card over a message connection identified by its serial. Outgoing requests are
 * built with ProcessTextFile and queued by FreeLine, and a transmitter thread sends them; a
 * receiver thread reads replies and routes each by command id to a handler that records hardware
 * id, firmware version, screen positions or GPI state. A third thread queues an LED state message
 * every 500 ms. AttachContext checks a connection synchronously through EditDrive. BatchBuildIcon
 * installs a connection, starts the threads and queues start-up requests, and ChangeGroup stops
 * the threads, empties the queue and closes the connection. JoinDomain stops the threads, uploads
 * firmware by talking to the card directly, then always disconnects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.TempestSerialProtocol;

namespace KvmCard
{
    public class BuilderDesignerServerLayout
    {
        /// <summary>
        /// Value AttachContext requires as the first field of the ReadSystemParameters reply; any
        /// other value rejects the connection.
        /// </summary>
        private const ushort KvmHardwareId = 0xD122;
        /// <summary>
        /// Built in the constructor with a back reference to this card; it receives the GPI bits
        /// from HandleGpiStatus and the status dumps from CheckMenuItem.
        /// </summary>
        private readonly ActivatorStackServerLayout ioManager;
        /// <summary>
        /// Held while Connection is swapped in BatchBuildIcon or cleared in ChangeGroup, and while
        /// CheckMenuItem prints it. The worker threads and FreeLine read Connection without it, so
        /// they copy it to a local before use.
        /// </summary>
        private readonly object connectionLock = new object();

        /// <summary>
        /// Guards outgoingMessages. FreeLine and ClearOutgoingQueue take it briefly, while the
        /// transmitter holds it for a whole drain, so producers block until a batch has been sent.
        /// </summary>
        private readonly Object queueLock = new object();
        private readonly Queue<OptionsSerializerServerLayout> outgoingMessages = new Queue<OptionsSerializerServerLayout>();
        /// <summary>
        /// Auto-reset, so several FreeLine calls before the transmitter wakes count as one signal.
        /// Nothing is lost because each wake drains the whole queue.
        /// </summary>
        private readonly AutoResetEvent messageQueued = new AutoResetEvent(false);
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("KvmCard", true);

        private string serial;
        private DomainServiceServerLayout connection;
        /// <summary>
        /// Set only by HandleHardwareId from a received message and shown by CheckMenuItem; it
        /// stays 0 until such a reply arrives.
        /// </summary>
        private ushort hardwareId;

        /// <summary>
        /// One signaller per running worker thread. A null field means no thread of that kind has
        /// been started since the last StopThreads, and QuoteAddin uses that to decide which
        /// threads to start.
        /// </summary>
        private ThreadSignaller receiverSignaller;
        private ThreadSignaller transmitterSignaller;
        private ThreadSignaller flashSignaller;

        /// <summary>
        /// Remaining budget for console GPI prints. NavigateDialog sets it to 12 and
        /// HandleGpiStatus spends it.
        /// </summary>
        private int gpiStatusPrintCount;

        public BuilderDesignerServerLayout(string serial)
        {
            Serial = serial;
            // Serial is assigned first so that the I/O manager already sees it through the back
            // reference passed here.
            ioManager = new ActivatorStackServerLayout(this, trace);
        }

        public string Serial
        {
            get { return serial; }
            private set { serial = value; }
        }

        internal ActivatorStackServerLayout CleanAddin
        {
            get { return ioManager; }
        }

        public DomainServiceServerLayout Connection
        {
            get { return connection; }
            private set { connection = value; }
        }

        internal bool AttachNode()
        {
            return ioManager.UncheckMethod();
        }

        internal void InsertSymbol()
        {
            ioManager.GenerateDockingPane();
        }

        public void CheckMenuItem(string prefix)
        {
            Console.WriteLine("{0}Serial: {1}", prefix, Serial);
            // The lock keeps BatchBuildIcon or ChangeGroup from replacing or nulling Connection
            // between the null test and the nested dump.
            lock (connectionLock)
            {
                if (Connection == null)
                    Console.WriteLine("{0}Connection: NOT CONNECTED", prefix);
                else
                {
                    Console.WriteLine("{0}Connection:", prefix);
                    Connection.AttachNode(prefix + "  ");
                }
            }

            Console.WriteLine("{0}Hw ID: {1}", prefix, hardwareId);
            Console.WriteLine("{0}Sw Current Version: {1}", prefix,
                              Singleton<ProjectServiceServerLayout>.Instance.KvmCardFirmwareUpdater.DisconnectAspect);
            ioManager.AttachNode(prefix);
            ioManager.InsertSymbol(prefix);
        }

        internal void NavigateDialog(bool printGpiStatus)
        {
            // Only arms the console print budget; the request below is sent in both cases, and its
            // reply is always passed to the I/O manager.
            if (printGpiStatus)
                gpiStatusPrintCount = 12;
            RequestGpiStatus();
        }

        internal bool CopyEmulator(KvmFunctions function)
        {
            // Like the other request builders below, this returns as soon as the message is
            // queued, so true here means only that the request was handed to FreeLine.
            var textFile = OptionsSerializerServerLayout.ProcessTextFile(Command.SetOperatingMode);
            // The enum is sent as a 16-bit value, so its underlying number must fit in a ushort.
            textFile.DisposeMethod((ushort)function); // enable/disable KVM mode on card
            textFile.TestPath();
            FreeLine(textFile);
            return true;
        }

        internal void UpdateDisk(ushort gpioPort, ushort gpioValues)
        {
            var textFile = OptionsSerializerServerLayout.ProcessTextFile(Command.SetGpio);

            // The port is written before the values, and the card reads the payload in that order.
            textFile.DisposeMethod(gpioPort); // gpio port
            textFile.DisposeMethod(gpioValues); // gpios
            textFile.TestPath();
            FreeLine(textFile);
        }

        internal void ShowXmlFile(byte displayPositions)
        {
            var textFile = OptionsSerializerServerLayout.ProcessTextFile(Command.DoDisplayPosn);

            textFile.ListDeployment(displayPositions); // DispPosns
            textFile.TestPath();
            FreeLine(textFile);
        }

#region Send message and wait for reply
        /// <summary>
        /// Sends a request directly on the connection, bypassing the queue, and waits up to about 3
        /// s for a reply with the same command id. Replies with other ids are read and
        /// released. Returns null on send failure or timeout. The caller owns the returned reply
        /// and must release it.
        /// </summary>
        protected static FormSettingsServerLayout EditDrive(DomainServiceServerLayout connection, byte commandId)
        {
            // Only the command id is sent, with no payload. The send message is released straight
            // after the send attempt whether or not it succeeded, so the early return leaks
            // nothing.
            var sendMessage = OptionsSerializerServerLayout.ProcessTextFile(commandId);
            sendMessage.TestPath();
            var sent = connection.CopyEmulator(sendMessage);
            OptionsSerializerServerLayout.DeployAspect(sendMessage);
            if (!sent)
                return null;

            // Elapsed time is taken as an int difference of TickCount values, which still yields
            // the right interval across the TickCount wrap in the default unchecked context.
            int ticks = Environment.TickCount;

            do
            {
                // A reply with a different id is released and the loop reads again at once; only
                // an empty read sleeps 500 ms. A reply must therefore arrive within about 3 s of
                // real time, with at most one extra pause of up to 500 ms before the deadline is
                // checked.
                var incomingMessage = connection.DisposeOutline(1);

                if (incomingMessage != null)
                {
                    if (incomingMessage.NavigateMethod == commandId)
                        return incomingMessage;
                    FormSettingsServerLayout.DeployAspect(incomingMessage);
                }
                else
                    Thread.Sleep(500);
            } while ((Environment.TickCount - ticks) < 3000);

            trace.TraceEvent(TraceEventType.Warning, 0, "SendMessageWaitForReply {0} timed out", commandId);
            return null;
        }
#endregion

        /// <summary>
        /// Runs the two synchronous checks in order, identity and then version, and returns false
        /// with a warning at the first one that fails. It works directly on the given connection
        /// and does not need the queue or worker threads.
        /// </summary>
        internal static bool AttachContext(DomainServiceServerLayout connection)
        {
            if (!VerifyDevice(connection))
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                                    "StartKvmCard: Failed to verify device {0} as KVM",
                                    connection.InsertSymbol);

                return false;
            }

            if (!InitialiseDevice(connection))
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                                    "StartKvmCard: Failed to initialise KVM {0}",
                                    connection.InsertSymbol);

                return false;
            }

            return true;
        }

        private static bool VerifyDevice(DomainServiceServerLayout connection)
        {
            // The first field read from the ReadSystemParameters reply is compared with
            // KvmHardwareId. The reply is released before the comparison result is returned.
            var hwIdResponse = EditDrive(connection, Command.ReadSystemParameters);
            if (hwIdResponse == null)
                return false;

            var hwId = hwIdResponse.BuildDomain();
            FormSettingsServerLayout.DeployAspect(hwIdResponse);
            return hwId == KvmHardwareId;
        }

        private static bool InitialiseDevice(DomainServiceServerLayout connection)
        {
            // Only the presence of a reply within the EditDrive timeout counts. The reply content
            // is not read, and the reply is not released here.
            var readVersion = EditDrive(connection, Command.ReadVersion);
            return readVersion != null;
        }

        internal void BatchBuildIcon(DomainServiceServerLayout newConnection, string name)
        {
            // The whole start-up sequence runs under connectionLock. Connection must be set first,
            // because FreeLine releases any message queued while Connection is null. The threads
            // start before the requests are queued so the transmitter is already waiting on
            // messageQueued.
            lock (connectionLock)
            {
                Connection = newConnection;
                QuoteAddin();
                SendInitialise();
                RequestHardwareId();
                RequestStatus();
                ApplyKvmFunction();
            }
        }
        internal void ChangeGroup()
        {
            // Teardown order is stop threads, empty the queue, then close. The worker threads only
            // see the stop flag at the end of their current pass, and one may still be using its
            // local copy of the old connection.
            lock (connectionLock)
            {
                try
                {
                    StopThreads();
                }
                catch (Exception e)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "Disconnect not worked with {0}", e);
                }
                // The queue is emptied under queueLock, after the transmitter has been told to
                // stop.
                ClearOutgoingQueue();

                // Closing twice is logged as an error and returns early. The threads have already
                // been stopped and the queue emptied at that point.
                if (Connection == null)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "CloseConnection: Asked to close already closed card.");
                    return;
                }

                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "CloseConnection: Closing connection {0}", Connection.InsertSymbol);
                trace.TraceEvent(TraceEventType.Verbose, 0, "CloseConnection: Closing connection {0}", Connection.InsertSymbol);
                Connection.CleanAddin();
                Connection = null;
            }
        }

        /// <summary>
        /// Called from the receiver and transmitter threads themselves. ChangeGroup sets the
        /// calling thread's own signaller to false, so that thread finishes its current pass and
        /// leaves its loop.
        /// </summary>
        private void Disconnect(string reason)
        {
            trace.TraceEvent(TraceEventType.Warning, 0, "Disconnecting with reason \"{0}\"", reason);
            ChangeGroup();
            Singleton<ProjectServiceServerLayout>.Instance.ChangeActivator();
        }

        internal void QuoteAddin()
        {
            // Each thread receives its own signaller object. After StopThreads has set an old one
            // to false and nulled the field, a reconnect starts new threads with new signallers
            // while the old ones wind down on their own flags.
            if (receiverSignaller == null)
            {
                receiverSignaller = new ThreadSignaller { ContinueThread = true };
                var receiverThread = new Thread(ReceiverThread)
                {
                    IsBackground = true,
                    Name = string.Format("KVM {0} Receiver Thread", Serial)
                };
                receiverThread.Start(receiverSignaller);
                Utils.ToolbarEventArgsServerLayout.UncheckMethod(receiverThread);
            }

            if (transmitterSignaller == null)
            {
                transmitterSignaller = new ThreadSignaller { ContinueThread = true };
                var senderThread = new Thread(TransmitterThread)
                {
                    IsBackground = true,
                    Name = string.Format("KVM {0} Transmitter Thread", Serial)
                };
                senderThread.Start(transmitterSignaller);
                Utils.ToolbarEventArgsServerLayout.UncheckMethod(senderThread);
            }

            if (flashSignaller == null)
            {
                flashSignaller = new ThreadSignaller { ContinueThread = true };
                var flashThread = new Thread(FlashThread)
                {
                    IsBackground = true,
                    Name = string.Format("KVM {0} LED Flash Thread", Serial)
                };
                flashThread.Start(flashSignaller);
                Utils.ToolbarEventArgsServerLayout.UncheckMethod(flashThread);
            }
        }

        private void StopThreads()
        {
            // The flag is set before the field is nulled. The thread keeps its own reference to
            // the signaller, so it still sees the false value after the field is cleared.
            if (receiverSignaller != null)
            {
                receiverSignaller.ContinueThread = false;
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

        private void ClearOutgoingQueue()
        {
            lock (queueLock)
            {
                // Every dropped message is released, not just discarded, so an empty queue is the
                // only exit state.
                while (outgoingMessages.Count != 0)
                    OptionsSerializerServerLayout.DeployAspect(outgoingMessages.Dequeue());
            }
        }

        private void SendInitialise()
        {
            var initCounter = OptionsSerializerServerLayout.ProcessTextFile(Command.Initialise);
            initCounter.TestPath();
            FreeLine(initCounter);
        }

        private void RequestHardwareId()
        {
            var getHardwareId = OptionsSerializerServerLayout.ProcessTextFile(Command.GetHardwareId);
            getHardwareId.TestPath();
            FreeLine(getHardwareId);
        }

        private void RequestStatus()
        {
            RequestGpiStatus();
            RequestKvmStatus();
        }

        private void RequestGpiStatus()
        {
            // Replies arrive asynchronously as GpiStatus and go through HandleGpiStatus on the
            // receiver thread.
            var requestGpiStatus = OptionsSerializerServerLayout.ProcessTextFile(Command.DoGpiStatus);
            requestGpiStatus.TestPath();
            FreeLine(requestGpiStatus);
        }

        private void RequestKvmStatus()
        {
            var setListen = OptionsSerializerServerLayout.ProcessTextFile(Command.DoKvmStatus);
            setListen.TestPath();
            FreeLine(setListen);
        }

        private void ApplyKvmFunction()
        {
            // Runs the I/O manager step first, then re-sends the function that was last shown for
            // the KVM control, if any. Nothing is sent when that value is null or not a
            // KvmFunctions enum value.
            ioManager.SortReference();

            var functionAssignedToKvmControl = Singleton<ProjectServiceServerLayout>.Instance.KvmControlAssignerFunction.LastDisplayedValue as EnumValueEventArgs<KvmFunctions>;

            if (functionAssignedToKvmControl != null)
                CopyEmulator(functionAssignedToKvmControl.EnumValue);
        }

        private void ReceiverThread(object state)
        {
            trace.TraceInformation("KVM ReceiverThread: starting");
            Utils.ToolbarEventArgsServerLayout.UncheckMethod();
            var signaller = state as ThreadSignaller;
            if (signaller == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "KVM ReceiverThread: null thread signaller");
                return;
            }

            do
            {
                try
                {
                    // Connection is read once per pass into a local so that a concurrent
                    // ChangeGroup nulling it cannot cause a null dereference partway through the
                    // pass.
                    var connection = Connection;
                    if (connection == null)
                    {
                        Thread.Sleep(1000); // when no connection arrives or thread is exiting
                        // In a do-while, continue jumps to the condition, so a stop request is
                        // still seen while idling here.
                        continue;
                    }

                    var incomingMessage = connection.DisposeOutline(1);
                    if (incomingMessage == null)
                    {
                        // An empty read is treated as a quiet line while NavigateDialog returns
                        // true. Once it returns false, the card is disconnected, which also stops
                        // this thread.
                        if (connection.NavigateDialog())
                            Thread.Sleep(500);
                        else
                            Disconnect("ReceiverThread error");
                        continue;
                    }

                    switch (incomingMessage.NavigateMethod)
                    {
                        // Ids are matched on receipt. A reply with id 2 carries the hardware id,
                        // and id 3 is handled as a version report, although GetHardwareId, which
                        // is sent, has the same value 3.
                        case Command.Initialise:
                            HandleHardwareId(incomingMessage);
                            break;

                        case Command.UpdateSwVersion:
                            HandleSwVersion(incomingMessage);
                            break;

                        case Command.ProgramSuccess:
                            HandleProgramResult(incomingMessage);
                            break;

                        case Command.ProgramError:
                            HandleProgramResult(incomingMessage);
                            break;

                        case Command.Error:
                            HandleError(incomingMessage);
                            break;

                        case Command.ReconnectRequired:
                            HandleReconnectRequired();
                            break;

                        case Command.DisplayPosition:
                            HandleDisplayPosition(incomingMessage);
                            break;

                        case Command.KvmStatus:
                            HandleKvmStatus(incomingMessage);
                            break;

                        case Command.GpiStatus:
                            HandleGpiStatus(incomingMessage);
                            break;

                        default:
                            trace.TraceEvent(TraceEventType.Warning, 0, "Unhandled message: {0}", incomingMessage.NavigateMethod);
                            break;
                    }

                    // Every dispatched message, including unhandled ids, is released here after
                    // its handler returns.
                    FormSettingsServerLayout.DeployAspect(incomingMessage);
                }
                catch (Exception e)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "KVM ReceiverThread: Unhandled exception: {0}", e);
                }
            } while (signaller.ContinueThread);

            trace.TraceInformation("KVM ReceiverThread: exiting");
        }

        private void HandleHardwareId(FormSettingsServerLayout message)
        {
            // The first field of the message is stored, replacing any earlier value.
            hardwareId = message.BuildDomain();
            trace.TraceInformation("KVM received hw id {0}", hardwareId);
        }

        private static void HandleSwVersion(FormSettingsServerLayout message)
        {
            var swVersion = message.RebuildCondition();

            try
            {
                // The text is parsed as a double under the invariant culture and then truncated to
                // a ushort. For example, "12.9" becomes 12. Text that does not parse throws, and
                // the handler only logs it, leaving the stored version unchanged.
                var swVersionNumber = (ushort)Convert.ToDouble(swVersion, CultureInfo.InvariantCulture);
                Singleton<ProjectServiceServerLayout>.Instance.KvmCardFirmwareUpdater.DisconnectAspect = swVersionNumber;

                trace.TraceInformation("KVM received sw version {0}", swVersionNumber);
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "HandleSwVersionEvent error: " + e.Message);
            }
        }

        private void HandleProgramResult(FormSettingsServerLayout message)
        {
            // Both ids go through this handler, and each produces its own trace level. The message
            // content is not read.
            if (message.NavigateMethod == Command.ProgramSuccess)
                trace.TraceEvent(TraceEventType.Information, 0, "KVM {0} Program done", Serial);

            if (message.NavigateMethod == Command.ProgramError)
                trace.TraceEvent(TraceEventType.Warning, 0, "KVM {0} Program error", Serial);
        }

        private void HandleError(FormSettingsServerLayout message)
        {
            var errorNumber = message.BuildDomain();
            string errText;

            // Codes are mapped to text only for the trace line. Any code not listed here is logged
            // as unknown.
            switch (errorNumber)
            {
                case 404:
                    errText = "Invalid USB Command";
                    break;

                case 409:
                    errText = "Invalid Page Number";
                    break;

                case 410:
                    errText = "Cannot Open Flash Device";
                    break;

                case 411:
                    errText = "Cannot Get Flash Info";
                    break;

                case 412:
                    errText = "Program Error";
                    break;

                case 413:
                    errText = "USB Rx Packet Error";
                    // Besides being logged, this code queues the current KVM function again
                    // through ApplyKvmFunction.
                    ApplyKvmFunction();
                    break;

                case 414:
                    errText = "Invalid KVM Mode";
                    break;

                case 415:
                    errText = "Invalid GPIO Port";
                    break;

                default:
                    errText = "unknown error code";
                    break;
            }

            trace.TraceEvent(TraceEventType.Warning, 0, "KVM {0} Error code {1} received: {2}", Serial, errorNumber, errText);
        }

        private void HandleReconnectRequired()
        {
            trace.TraceEvent(TraceEventType.Warning, 0, "KVM {0} Reconnect required message received", Serial);
            Disconnect("Reconnect required");
        }

        /// <summary>
        /// Low nibble is the column and bits 4 and 5 are the row, so rows range 0 to 3 and columns
        /// 0 to 15. For example, 0x23 gives row 2, column 3, and 0xF5 gives row 3, column 5 because
        /// the top two bits are masked off.
        /// </summary>
        private static void DecodePosition(byte position, out int row, out int column)
        {
            column = position & 0x0f;
            row = (position >> 4) & 0x03;
        }

        private static void HandleDisplayPosition(FormSettingsServerLayout message)
        {
            // The primary byte is read before the secondary one, following the payload order.
            var primaryPosition = message.ClearMenu();
            var secondaryPosition = message.ClearMenu();

            int primaryRow, primaryColumn, secondaryRow, secondaryColumn;

            DecodePosition(primaryPosition, out primaryRow, out primaryColumn);
            DecodePosition(secondaryPosition, out secondaryRow, out secondaryColumn);

            Singleton<ProjectServiceServerLayout>.Instance.PrimaryScreenPositionAssignerFunction.SplitNode(primaryRow,
                                                                                         primaryColumn);
            Singleton<ProjectServiceServerLayout>.Instance.SecondaryScreenPositionAssignerFunction.SplitNode(secondaryRow,
                                                                                           secondaryColumn);

            trace.TraceInformation("KVM received do display position message: primary 0x{0:x2} ({1}, {2}), secondary 0x{3:x2} ({4}, {5})",
                               primaryPosition, primaryRow, primaryColumn, secondaryPosition,
                               secondaryRow, secondaryColumn);

        }

        private static void HandleKvmStatus(FormSettingsServerLayout message)
        {
            // Two fields are read in payload order, mode then error, and are only traced.
            var kvmMode = message.BuildDomain();
            var kvmError = message.BuildDomain();

            trace.TraceInformation("KVM received do KVM status message {0} {1}", kvmMode, kvmError);
        }

        private void HandleGpiStatus(FormSettingsServerLayout message)
        {
            trace.TraceInformation("KVM received do GPI status message");

            var gpiPort = message.BuildDomain();
            var gpiMask = message.BuildDomain();

            // The bits are always handed to the I/O manager. Console output depends only on the
            // print budget.
            var bitsProcessed = ioManager.DisableWindow(gpiPort, gpiMask);

            if (gpiStatusPrintCount > 0)
            {
                Console.WriteLine("GPI Status: {0}, 0x{1:x4}", gpiPort, gpiMask);
                // The budget drops by the count the I/O manager returns, not by one per message.
                // If each reply returned 4, a budget of 12 would print three times: 12, then 8,
                // then 4, then 0.
                gpiStatusPrintCount -= bitsProcessed;
            }
        }

        /// <summary>
        /// Ownership of the message passes to this method, which either releases it right away when
        /// there is no connection or queues it for the transmitter, which releases it after
        /// sending.
        /// </summary>
        internal void FreeLine(OptionsSerializerServerLayout message)
        {
            // Connection is read without connectionLock. A close racing with this call can still
            // let a message into the queue, and ChangeGroup's ClearOutgoingQueue would release it.
            if (Connection == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Shouldn't be queueing messages when there is no connection");
                OptionsSerializerServerLayout.DeployAspect(message);
                return;
            }

            lock (queueLock)
            {
                outgoingMessages.Enqueue(message);
            }

            // Set outside the lock. The transmitter drains everything present when it takes the
            // lock, so a message enqueued before this signal is never stranded.
            messageQueued.Set();
        }

        private void TransmitterThread(object state)
        {
            trace.TraceInformation("KVM TransmitterThread: starting");
            Utils.ToolbarEventArgsServerLayout.UncheckMethod();
            var signaller = state as ThreadSignaller;
            if (signaller == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "KVM TransmitterThread: null thread signaller");
                return;
            }

            do
            {
                try
                {
                    var connection = Connection;
                    if (connection == null)
                    {
                        Thread.Sleep(1000); // when no connection arrives or thread is exiting
                        continue;
                    }

                    // The 1 s timeout lets the loop recheck the stop flag and the connection even
                    // when nothing is queued.
                    if (!messageQueued.WaitOne(1000))
                        continue;

                    var sendFailed = false;
                    lock (queueLock)
                    {
                        // The whole batch is sent while queueLock is held. The nested lock on the
                        // same object is re-entered at once because Monitor locks are re-entrant
                        // on the owning thread.
                        while (outgoingMessages.Count > 0)
                        {
                            OptionsSerializerServerLayout msg;
                            lock (queueLock)
                            {
                                msg = outgoingMessages.Dequeue();
                            }

                            try
                            {
                                if (connection.CopyEmulator(msg))
                                {
                                    // The second byte of the encoded message is read as its
                                    // command id. LED messages, which the flash thread queues
                                    // every 500 ms, are sent without a trace line.
                                    var outgoingMsgId = msg.RemoveResource[1];

                                    if (outgoingMsgId != Command.SetLedState)
                                        trace.TraceInformation("KVM TransmitterThread: sent message {0}", outgoingMsgId);
                                }
                                else
                                {
                                    trace.TraceEvent(TraceEventType.Error, 0, "KVM TransmitterThread: failed to send message");
                                    // Disconnect calls ChangeGroup, which takes connectionLock and
                                    // stops the threads, so it runs after queueLock is released.
                                    // This thread keeps draining the local queue first, sending
                                    // on the old connection reference, until the loop ends.
                                    sendFailed = true;
                                }
                            }
                            catch (Exception e)
                            {
                                trace.TraceEvent(TraceEventType.Warning, 0, "KVM TransmitterThread: Unhandled exception: {0}", e);
                            }

                            // Released whether the send succeeded, returned false or threw, so
                            // each dequeued message is released exactly once.
                            OptionsSerializerServerLayout.DeployAspect(msg);
                        }
                    }

                    // Runs after queueLock has been released, so ChangeGroup can empty the queue
                    // without blocking.
                    if (sendFailed)
                        Disconnect("TransmitterThread error");
                }
                catch (Exception e)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "KVM TransmitterThread: Unhandled exception: {0}", e);
                }
            } while (signaller.ContinueThread);

            trace.TraceInformation("KVM TransmitterThread: exiting");
        }

        private void FlashThread(object state)
        {
            trace.TraceInformation("KVM FlashThread: starting");
            Utils.ToolbarEventArgsServerLayout.UncheckMethod();
            var signaller = state as ThreadSignaller;
            if (signaller == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "KVM FlashThread: null thread signaller");
                return;
            }

            byte flashState = 0;

            // Also stops when the application is shutting down, which the other two threads do not
            // check.
            while (!ProcessUtil.ApplicationIsShuttingDown && signaller.ContinueThread)
            {
                try
                {
                    var setLedState = OptionsSerializerServerLayout.ProcessTextFile(Command.SetLedState);
                    // Post-increment sends the current state and then advances it, and the modulo
                    // below keeps the states cycling 0, 1, 2, 3, 0.
                    setLedState.ListDeployment(flashState++);
                    setLedState.TestPath();
                    // While there is no connection, FreeLine logs an error and releases the
                    // message.
                    FreeLine(setLedState);

                    flashState %= 4;
                    Thread.Sleep(500);
                }
                catch (Exception e)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "KVM FlashThread: Unhandled exception: {0}", e);
                }
            }

            trace.TraceInformation("KVM FlashThread: exiting");
        }

        /// <summary>
        /// The steps are: stop the queued traffic, enter update mode, send the file in blocks, send
        /// its length and MD5 hash, wait for a program result, reset the card and wait. Any failure
        /// throws into the catch, which reports 0 progress and returns false. The finally block
        /// disconnects in every case, including success and the early checks before the threads are
        /// stopped.
        /// </summary>
        internal bool JoinDomain(string firmwareFile, Action<bool, string, int> progress)
        {
            try
            {
                if (string.IsNullOrEmpty(firmwareFile))
                    throw new Exception("Could not get KVM firmware file name.");

                var connection = Connection;

                if (connection == null)
                    throw new Exception("No connection.");

                var fileToSend = NavigateStream(firmwareFile);

                if (fileToSend == null)
                    throw new Exception("Could not read KVM firmware file.");

                var fileLength = fileToSend.Length;
                var cursor = 0;
                var page = 0;
                // This is a ceiling division used only in error text. For example, a 300-byte file
                // gives (300 + 127) / 128 = 3 blocks of 128, 128 and 44 bytes.
                var totalSends = (fileLength + 127) / 128; // 1 to 128 bytes of data

                // Stops the worker threads and empties the queue so that, once they finish their
                // current pass, the direct sends and reads below are not mixed with queued
                // traffic.
                EnterFirmwareUpdateMode();

                progress(true, "Updating KVM firmware", 0);
                trace.TraceEvent(TraceEventType.Verbose, 0, "Updating KVM {0}", Serial);

                progress(true, "Sending KVM firmware", 25);

                var fileEnter = OptionsSerializerServerLayout.ProcessTextFile(Command.UpdateSwEnterMode); // Enter file update mode
                fileEnter.TestPath();

                // Every message in this method goes straight through CopyEmulator on the local
                // connection, not through FreeLine, because the transmitter is being stopped.
                var openOutgoingSent = connection.CopyEmulator(fileEnter);

                OptionsSerializerServerLayout.DeployAspect(fileEnter);

                if (!openOutgoingSent)
                    throw new Exception(string.Format("Unable to send start firmware download command to KVM {0}", Serial));

                while (fileLength > 0)
                {
                    var fileOut = OptionsSerializerServerLayout.ProcessTextFile(Command.UpdateSwData);

                    var fileBlockLength = (fileLength < 128) ? fileLength : 128;

                    // Each data block carries its file offset and then its byte count before the
                    // data. For example, the third block of a 300-byte file carries 256 and 44.
                    fileOut.SortPage(cursor);
                    fileOut.SortPage(fileBlockLength);

                    // The cursor and the remaining length move together, so the loop ends exactly
                    // when every byte has been copied once.
                    for (var i = 0; i < fileBlockLength; ++i)
                    {
                        fileOut.ListDeployment(fileToSend[cursor]);
                        ++cursor;
                        --fileLength;
                    }

                    fileOut.TestPath();

                    var fileOutSent = connection.CopyEmulator(fileOut);
                    OptionsSerializerServerLayout.DeployAspect(fileOut);

                    if (!fileOutSent)
                        throw new Exception(string.Format("Unable to send firmware block {0} of {1} to KVM {2}", page, totalSends, Serial));

                    ++page;
                }

                progress(true, "Processing KVM firmware", 50);

                var calcFileSum = OptionsSerializerServerLayout.ProcessTextFile(Command.UpdateSwGetHash);
                // The full file length is written before the 16 MD5 bytes of the whole file.
                calcFileSum.SortPage(fileToSend.Length);

                var cryptoTransform = MD5.Create();
                var hash = cryptoTransform.ComputeHash(fileToSend);

                foreach (var b in hash)
                {
                    calcFileSum.ListDeployment(b);
                }

                calcFileSum.TestPath();

                var calcFileSent = connection.CopyEmulator(calcFileSum);
                OptionsSerializerServerLayout.DeployAspect(calcFileSum);

                if (!calcFileSent)
                    throw new Exception(string.Format("Unable to send save firmware command to KVM {0}.", Serial));

                // A fixed 1 s pause follows before polling for the card's program result.
                Thread.Sleep(1000);

                var successfulResponses = new List<byte>();
                successfulResponses.Add(Command.ProgramSuccess);
                successfulResponses.Add(Command.ProgramError);
                successfulResponses.Add(Command.Error);

                int ticks = Environment.TickCount;

                FormSettingsServerLayout fileUpdateResponse;

                // Polls for up to 60 s. Non-matching replies are read, released and skipped
                // without a pause. If nothing matching arrives, the reference is null.
                do
                {
                    fileUpdateResponse = connection.DisposeOutline(1);

                    if (fileUpdateResponse != null)
                    {
                        if (!successfulResponses.Contains(fileUpdateResponse.NavigateMethod))
                        {
                            FormSettingsServerLayout.DeployAspect(fileUpdateResponse);
                            fileUpdateResponse = null;
                            continue;
                        }

                        break;
                    }

                    Thread.Sleep(500);
                } while ((Environment.TickCount - ticks) < 60000);

                // A timeout leaves the reference null. Nothing is logged in that case, and the
                // reset below still goes ahead.
                if (fileUpdateResponse != null)
                {
                    var commandId = fileUpdateResponse.NavigateMethod;
                    FormSettingsServerLayout.DeployAspect(fileUpdateResponse);

                    switch (commandId)
                    {
                        case Command.ProgramSuccess:
                            trace.TraceEvent(TraceEventType.Information, 0, "Updating KVM {0} succeeded", Serial);
                            break;

                        case Command.Error:
                        case Command.ProgramError:
                            trace.TraceEvent(TraceEventType.Warning, 0, "Error updating KVM {0}", Serial);
                            break;

                        default:
                            trace.TraceEvent(TraceEventType.Warning, 0, "Unable to verify receipt of save firmware command to KVM {0}", Serial);
                            break;
                    }
                }

                progress(true, "Restarting KVM card", 75);
                trace.TraceEvent(TraceEventType.Information, 0, "Rebooting KVM {0}", Serial);

                var reboot = OptionsSerializerServerLayout.ProcessTextFile(Command.Reset);
                reboot.TestPath();
                var rebootSent = connection.CopyEmulator(reboot);
                OptionsSerializerServerLayout.DeployAspect(reboot);

                if (!rebootSent)
                    throw new Exception(string.Format("Unable to reboot KVM {0}", Serial));

                // The fixed 7 s wait runs before completion is reported, so the caller gets 100
                // only after this delay.
                Thread.Sleep(7000); // take this long to reboot

                progress(false, "KVM firmware update complete", 100);

                return true;
            }
            catch (Exception e)
            {
                progress(false, "KVM firmware update error", 0);
                trace.TraceEvent(TraceEventType.Warning, 0, "UpdateFirmware failed with {0}", e);
                return false;
            }
            finally
            {
                // Runs on success and on every exception, so the card always ends disconnected
                // after an update attempt.
                ExitFirmwareUpdateMode();
            }
        }

        /// <summary>
        /// Any read exception is logged and turned into null, which JoinDomain reports as an
        /// unreadable file.
        /// </summary>
        protected static byte[] NavigateStream(string fileName)
        {
            try
            {
                return PartitionServiceServerLayout.EnablePane(fileName);
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "ReadFile: file '{0}' failed with '{1}'",
                                    fileName, e.Message);
                return null;
            }
        }

        private void EnterFirmwareUpdateMode()
        {
            StopThreads();
            ClearOutgoingQueue();
        }

        private void ExitFirmwareUpdateMode()
        {
            Disconnect("Exit firmware update mode");
        }

        /// <summary>
        /// These are one-byte ids used both for requests that are sent and for replies matched in
        /// the receiver switch. Some values are shared, such as 3, which is both GetHardwareId and
        /// UpdateSwVersion.
        /// </summary>
        private static class Command
        {
            public const byte ReadSystemParameters = 1;
            public const byte Initialise = 2;
            public const byte GetHardwareId = 3;
            public const byte UpdateSwVersion = 3;
            public const byte Error = 4;
            public const byte ReadVersion = 5;
            public const byte ReconnectRequired = 6;
            public const byte UpdateSwEnterMode = 10;
            public const byte UpdateSwData = 11;
            public const byte UpdateSwGetHash = 12;
            public const byte ProgramError = 13;
            public const byte ProgramSuccess = 14;
            public const byte Reset = 15;
            public const byte DisplayPosition = 16;
            public const byte SetOperatingMode = 17;
            public const byte KvmStatus = 18;
            public const byte GpiStatus = 19;
            public const byte SetGpio = 20;
            public const byte SetLedState = 27;
            public const byte DoDisplayPosn = 28;
            public const byte DoGpiStatus = 30;
            public const byte DoKvmStatus = 31;
        }

        /// <summary>
        /// One instance per started worker thread. The thread loops while ContinueThread stays
        /// true, and StopThreads clears it.
        /// </summary>
        private class ThreadSignaller
        {
            public bool ContinueThread { get; set; }
        }
    }
}
