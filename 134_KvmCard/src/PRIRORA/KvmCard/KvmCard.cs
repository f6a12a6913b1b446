/*
 * Drives one KVM card over a serial Connection. A static check first confirms that a device
 * answers with the expected hardware ID and accepts initialisation. While a connection is open,
 * three background threads run: a receive thread, a transmit thread and a thread that queues a
 * cycling value every 500 ms. Outgoing requests are queued by EnqueueMessage under a lock and
 * drained in order by the transmit thread, while incoming messages are dispatched by code to
 * handlers that update the hardware ID, firmware version, screen positions, display connection
 * status and GPI states. A failed receive or send, or a reconnect-required message, closes the
 * connection and asks the manager to search for cards; UpdateFirmware stops the threads, talks to
 * the card directly and closes the connection when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading;
using KvmCard;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.UtilsLib;

namespace PRIRORA.KvmCard
{
    public class KvmCard
    {
        /// <summary>
        /// Value that the code-1 reply must carry for VerifyHardwareIdReply to accept a device.
        /// </summary>
        private const ushort KvmCardHardwareId = 53538;
        /// <summary>
        /// Guards the changes to Connection in OpenConnection and CloseConnection and its use in
        /// Show; the worker threads and EnqueueMessage read Connection without this lock, and the
        /// workers take a local copy on each pass.
        /// </summary>
        private readonly object ConnectionLock = new object();
        /// <summary>
        /// Guards transmitMessageQueue, which EnqueueMessage fills from any thread and the transmit
        /// thread drains.
        /// </summary>
        private readonly object TransmitMessageQueueLock = new object();

        /// <summary>
        /// Holds messages until the transmit thread sends them; each one is returned to the pool
        /// after it is sent or when ClearPendingMessages empties the queue.
        /// </summary>
        private readonly Queue<TxMessage> transmitMessageQueue =
            new Queue<TxMessage>();

        /// <summary>
        /// Auto-reset, so several Set calls before a wait count as one wake-up, which is enough
        /// because one wake-up drains the whole queue.
        /// </summary>
        private readonly AutoResetEvent transmitMessageQueueSignal =
            new AutoResetEvent(false);

        /// <summary>
        /// Each worker thread keeps a reference to its own signaller, so StopThreads can clear the
        /// flag and null this field, and StartThreads can then start a fresh thread while the old
        /// one exits on its next loop check.
        /// </summary>
        private ThreadSignaller receiveThreadSignaller;
        private ThreadSignaller transmitThreadSignaller;

        private ThreadSignaller flashThreadSignaller;

        /// <summary>
        /// Set from a code-2 message on the receive thread and printed by Show; it stays 0 until
        /// such a message arrives.
        /// </summary>
        private ushort hardwareId;
        /// <summary>
        /// Set by SendKvmStatusRequest so that only the next code-18 status reply is also printed
        /// to the console.
        /// </summary>
        private bool displayKvmStatus;
        /// <summary>
        /// Number of GPI status lines still to print; Select sets it to 12 and RegisterGpPin lowers
        /// it by the value ProcessGpiData returns.
        /// </summary>
        private int gpiStatusDisplayCount;

        public KvmCard(string serial)
        {
            Serial = serial;
            // Paths is built once and has no setter, so the same bridge is kept across reconnects.
            Paths = new KvmCardGpioBridge(this, LocalTraceSource);
        }

        private static readonly SeverityTraceSource LocalTraceSource =
            new SeverityTraceSource("KvmCard", true);

        public string Serial { get; private set; }

        internal KvmCardGpioBridge Paths { get; }

        public Connection Connection { get; private set; }

        internal bool Query()
        {
            return Paths.IsAssigned();
        }

        internal void Show()
        {
            Paths.AssignControls();
        }

        /// <summary>
        /// Prints the card's state to the console with each line prefixed by preamble; the
        /// connection block is indented by two more spaces.
        /// </summary>
        public void Show(string preamble)
        {
            Console.WriteLine("{0}Serial: {1}", preamble, Serial);
            // Held so that Connection can't become null between the null test and the call to
            // Connection.Show.
            lock (ConnectionLock)
            {
                if (Connection == null)
                {
                    Console.WriteLine("{0}Connection: NOT CONNECTED", preamble);
                }
                else
                {
                    Console.WriteLine("{0}Connection:", preamble);
                    Connection.Show(preamble + "  ");
                }
            }

            Console.WriteLine("{0}Hw ID: {1}", preamble, hardwareId);
            // The version comes from the manager's firmware updater, which HandleSwVersionEvent
            // sets, and not from a field of this card.
            Console.WriteLine("{0}Sw Current Version: {1}", preamble,
                Singleton<KvmCardManager>.Instance.KvmCardFirmwareUpdater.CurrentVersion);
            Paths.PrintInputStates(preamble);
            Paths.PrintOutputStates(preamble);
        }

        /// <summary>
        /// Requests a GPI read; with displayGpiStatus true the replies are also printed until
        /// gpiStatusDisplayCount runs out.
        /// </summary>
        internal void Select(bool displayGpiStatus)
        {
            if (displayGpiStatus)
            {
                gpiStatusDisplayCount = 12;
            }

            SendGpiReadRequest();
        }

        /// <summary>
        /// Queues code 17 with the function value as a ushort. It returns true once the message is
        /// handed to EnqueueMessage, even when that drops it, and doesn't wait for any answer.
        /// </summary>
        internal bool SendSingleGpPinMessage(KvmFunctions kvmFunction)
        {
            var txMessage = TxMessage.Allocate(17);
            txMessage.AddUShort((ushort) kvmFunction);
            txMessage.End();
            EnqueueMessage(txMessage);
            return true;
        }

        /// <summary>
        /// Queues code 20 with two ushorts, the pin index first and then the value index.
        /// </summary>
        internal void SendKvmCardCommandGpPin(ushort gpPinsIndex, ushort gpPinValueIndex)
        {
            var txMessage = TxMessage.Allocate(20);
            txMessage.AddUShort(gpPinsIndex);
            txMessage.AddUShort(gpPinValueIndex);
            txMessage.End();
            EnqueueMessage(txMessage);
        }

        /// <summary>
        /// Queues code 28 carrying one byte.
        /// </summary>
        internal void SendKvmCardCommandDisplayState(byte displayState)
        {
            var txMessage = TxMessage.Allocate(28);
            txMessage.AddByte(displayState);
            txMessage.End();
            EnqueueMessage(txMessage);
        }

        /// <summary>
        /// Sends directly on the given connection, bypassing the queue and the threads, and waits
        /// for a reply with the same code. The caller owns a returned message and must hand it back
        /// with RxMessage.Return. Returns null when the send fails or no matching reply arrives in
        /// time.
        /// </summary>
        protected static RxMessage SendMessageWaitForReply(Connection connection,
            byte messageCode)
        {
            var txMessage = TxMessage.Allocate(messageCode);
            txMessage.End();

            var sent = connection.Send(txMessage);
            // The sent message goes back to the pool at once, whether or not the send worked.
            TxMessage.Return(txMessage);

            if (!sent)
            {
                return null;
            }

            // Polls for up to 3000 ms using TickCount differences, which stay correct when
            // TickCount wraps. Replies with other codes are returned to the pool and skipped.
            var startTick = Environment.TickCount;

            do
            {
                var rxMessage = connection.Receive(1);
                if (rxMessage != null)
                {
                    if (rxMessage.Code == messageCode)
                    {
                        return rxMessage;
                    }

                    RxMessage.Return(rxMessage);
                }
                else
                {
                    // Sleeps only when nothing was received, so a run of non-matching replies is
                    // skipped without delay.
                    Thread.Sleep(500);
                }
            } while (Environment.TickCount - startTick < 3000);

            LocalTraceSource.TraceEvent(TraceEventType.Warning, 0,
                "SendMessageWaitForReply {0} timed out",
                messageCode);

            return null;
        }

        /// <summary>
        /// Checks a bare connection in two blocking steps: the device must answer code 1 with the
        /// expected hardware ID, and then answer code 5. Each step can wait up to 3000 ms, and a
        /// failure at either step is logged and gives false.
        /// </summary>
        internal static bool StartKvmCard(Connection connection)
        {
            if (!VerifyHardwareIdReply(connection))
            {
                LocalTraceSource.TraceEvent(TraceEventType.Warning, 0,
                    "StartKvmCard: Failed to verify device {0} as KVM",
                    connection.Serial);
                return false;
            }

            if (!Initialise(connection))
            {
                LocalTraceSource.TraceEvent(TraceEventType.Warning, 0,
                    "StartKvmCard: Failed to initialise KVM {0}",
                    connection.Serial);
                return false;
            }

            return true;
        }

        private static bool VerifyHardwareIdReply(Connection connection)
        {
            var rxMessage = SendMessageWaitForReply(connection, 1);

            if (rxMessage == null)
            {
                return false;
            }

            var receivedHardwareId = rxMessage.GetUShort();
            RxMessage.Return(rxMessage);
            // Only an exact match with KvmCardHardwareId counts; a missing reply and a different
            // ID both give false.
            return receivedHardwareId == KvmCardHardwareId;
        }

        /// <summary>
        /// Any reply with code 5 counts as success, and its payload isn't read.
        /// </summary>
        private static bool Initialise(Connection connection)
        {
            var rxMessage = SendMessageWaitForReply(connection, 5);
            if (rxMessage == null)
            {
                return false;
            }

            RxMessage.Return(rxMessage);
            return true;
        }

        /// <summary>
        /// Sets the connection and starts the threads before queuing the start-up requests, because
        /// EnqueueMessage drops messages while Connection is null. The lock keeps CloseConnection
        /// from running in between.
        /// </summary>
        internal void OpenConnection(Connection connection, string description)
        {
            lock (ConnectionLock)
            {
                Connection = connection;
                StartThreads();

                SendResetRequest();
                SendMessage3();
                SendStatusRequests();

                // Runs last, so the output states and the current assigned function are queued
                // after the reset and status requests.
                QueryGpPinFunction();
            }
        }

        /// <summary>
        /// Stops the threads and empties the queue before the null check, so a second call still
        /// does both and then only logs an error.
        /// </summary>
        internal void CloseConnection()
        {
            lock (ConnectionLock)
            {
                try
                {
                    StopThreads();
                }
                catch (Exception ex)
                {
                    LocalTraceSource.TraceEvent(TraceEventType.Warning, 0,
                        "Disconnect not worked with {0}", ex);
                }

                ClearPendingMessages();

                if (Connection == null)
                {
                    LocalTraceSource.TraceEvent(TraceEventType.Error, 0,
                        "CloseConnection: Asked to close already closed card.");

                    return;
                }

                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                    "CloseConnection: Closing connection {0}",
                    Connection.Serial);

                LocalTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "CloseConnection: Closing connection {0}",
                    Connection.Serial);

                // Once Connection is null, EnqueueMessage drops new messages, so the queue emptied
                // above stays empty until the next OpenConnection.
                Connection.Close();

                Connection = null;
            }
        }

        /// <summary>
        /// Closes the connection and then asks the manager to search for cards. When this is called
        /// from the receive or transmit thread, StopThreads clears that thread's own flag, so the
        /// thread finishes its current pass and exits.
        /// </summary>
        private void CloseConnection(string reason)
        {
            LocalTraceSource.TraceEvent(TraceEventType.Warning, 0,
                "Disconnecting with reason \"{0}\"", reason);

            CloseConnection();

            Singleton<KvmCardManager>.Instance.SearchForCards();
        }

        /// <summary>
        /// Starts each worker only if its signaller is null, so repeated calls don't start
        /// duplicate threads; all three are background threads, so they don't keep the process
        /// alive.
        /// </summary>
        internal void StartThreads()
        {
            if (receiveThreadSignaller == null)
            {
                receiveThreadSignaller = new ThreadSignaller
                {
                    ContinueThread = true
                };

                var receiveThread = new Thread(ReceiveThread)
                {
                    IsBackground = true,
                    Name = string.Format("KVM {0} Receiver Thread", Serial)
                };

                receiveThread.Start(receiveThreadSignaller);
                ThreadManager.Add(receiveThread);
            }

            if (transmitThreadSignaller == null)
            {
                transmitThreadSignaller = new ThreadSignaller
                {
                    ContinueThread = true
                };

                var transmitThread = new Thread(TransmitThread)
                {
                    IsBackground = true,
                    Name = string.Format("KVM {0} Transmitter Thread", Serial)
                };

                transmitThread.Start(transmitThreadSignaller);
                ThreadManager.Add(transmitThread);
            }

            if (flashThreadSignaller == null)
            {
                flashThreadSignaller = new ThreadSignaller
                {
                    ContinueThread = true
                };

                var flashThread = new Thread(FlashThread)
                {
                    IsBackground = true,
                    Name = string.Format("KVM {0} LED Flash Thread", Serial)
                };

                flashThread.Start(flashThreadSignaller);
                ThreadManager.Add(flashThread);
            }
        }

        /// <summary>
        /// Only asks the threads to stop: each one exits at its next loop check, after any sleep,
        /// wait or receive already in progress, and nothing here waits for them to finish.
        /// </summary>
        private void StopThreads()
        {
            if (receiveThreadSignaller != null)
            {
                receiveThreadSignaller.ContinueThread = false;
                receiveThreadSignaller = null;
            }

            if (transmitThreadSignaller != null)
            {
                transmitThreadSignaller.ContinueThread = false;
                transmitThreadSignaller = null;
            }

            if (flashThreadSignaller != null)
            {
                flashThreadSignaller.ContinueThread = false;
                flashThreadSignaller = null;
            }
        }

        /// <summary>
        /// Runs under the queue lock. Callers run it after the threads have been told to stop.
        /// </summary>
        private void ClearPendingMessages()
        {
            lock (TransmitMessageQueueLock)
            {
                while (transmitMessageQueue.Count != 0)
                {
                    TxMessage.Return(transmitMessageQueue.Dequeue());
                }
            }
        }

        private void SendResetRequest()
        {
            var txMessage = TxMessage.Allocate(2);
            txMessage.End();
            EnqueueMessage(txMessage);
        }

        private void SendMessage3()
        {
            var txMessage = TxMessage.Allocate(3);
            txMessage.End();
            EnqueueMessage(txMessage);
        }

        /// <summary>
        /// Queues codes 30, 29 and 31 in that order; the replies are handled on the receive thread.
        /// </summary>
        private void SendStatusRequests()
        {
            SendGpiReadRequest();
            SendKvmStatusRequest();
            SendSwVersionRequest();
        }

        internal void SendKvmStatusRequest()
        {
            var txMessage = TxMessage.Allocate(29);
            txMessage.End();
            // The flag is set before the message is queued, so it is already true when the reply
            // is handled.
            displayKvmStatus = true;
            EnqueueMessage(txMessage);
        }

        private void SendGpiReadRequest()
        {
            var txMessage = TxMessage.Allocate(30);
            txMessage.End();
            EnqueueMessage(txMessage);
        }

        private void SendSwVersionRequest()
        {
            var txMessage = TxMessage.Allocate(31);
            txMessage.End();
            EnqueueMessage(txMessage);
        }

        /// <summary>
        /// Resends the output states. If the assigner's last displayed value is a KvmFunctions enum
        /// value, that value is queued with SendSingleGpPinMessage; any other value, or null, sends
        /// nothing more.
        /// </summary>
        private void QueryGpPinFunction()
        {
            Paths.ResendOutputStates();
            var assignableFunctionEventArgs =
                Singleton<KvmCardManager>.Instance.KvmControlAssignerFunction.LastDisplayedValue;
            if (assignableFunctionEventArgs is
                EnumValueEventArgs<KvmFunctions> enumValueEventArgs)
            {
                SendSingleGpPinMessage(enumValueEventArgs.EnumValue);
            }
        }

        /// <summary>
        /// Reads messages one at a time and dispatches them by code, returning each to the pool
        /// after its handler. Exceptions are logged and the loop carries on, so one bad message
        /// doesn't stop reception.
        /// </summary>
        private void ReceiveThread(object threadControl)
        {
            LocalTraceSource.TraceInformation("KVM ReceiverThread: starting");
            ThreadManager.Add();

            // Thread.Start passes the signaller as an object; anything else ends the thread at
            // once.
            if (!(threadControl is ThreadSignaller threadSignaller))
            {
                LocalTraceSource.TraceEvent(TraceEventType.Error, 0,
                    "KVM ReceiverThread: null thread signaller");

                return;
            }

            while (threadSignaller.ContinueThread)
            {
                try
                {
                    // Read once per pass so that a concurrent CloseConnection can't null it
                    // between the check and the Receive call.
                    var connection = Connection;

                    if (connection == null)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }

                    var rxMessage = connection.Receive(1);

                    if (rxMessage == null)
                    {
                        // An empty read on an open connection just waits 500 ms. An empty read on
                        // a closed connection closes the card, which clears this thread's flag and
                        // ends the loop.
                        if (connection.ConnectionOpen())
                        {
                            Thread.Sleep(500);
                        }
                        else
                        {
                            CloseConnection("ReceiverThread error");
                        }

                        continue;
                    }

                    // Codes that aren't listed are only logged and then returned to the pool.
                    switch (rxMessage.Code)
                    {
                        case 2:
                            HandleHwIdEvent(rxMessage);
                            break;

                        case 3:
                            HandleSwVersionEvent(rxMessage);
                            break;

                        case 14:
                            HandleProgramDone(rxMessage);
                            break;

                        case 13:
                            HandleProgramError(rxMessage);
                            break;

                        case 4:
                            HandleErrorEvent(rxMessage);
                            break;

                        case 6:
                            HandleFatalErrorEvent();
                            break;

                        case 16:
                            SetDisplayPosition(rxMessage);
                            break;

                        case 18:
                            SetHardwareStatus(rxMessage);
                            break;

                        case 19:
                            RegisterGpPin(rxMessage);
                            break;

                        default:
                            LocalTraceSource.TraceEvent(TraceEventType.Warning, 0,
                                "Unhandled message: {0}", rxMessage.Code);
                            break;
                    }

                    RxMessage.Return(rxMessage);
                }
                catch (Exception ex)
                {
                    LocalTraceSource.TraceEvent(TraceEventType.Warning, 0,
                        "KVM ReceiverThread: Unhandled exception: {0}", ex);
                }
            }

            LocalTraceSource.TraceInformation("KVM ReceiverThread: exiting");
        }

        /// <summary>
        /// Stores the ushort payload as the hardware ID that Show prints; unlike
        /// VerifyHardwareIdReply, this doesn't compare it with KvmCardHardwareId.
        /// </summary>
        private void HandleHwIdEvent(RxMessage rxMessage)
        {
            hardwareId = rxMessage.GetUShort();
            LocalTraceSource.TraceInformation("KVM received hw id {0}",
                hardwareId);
        }

        /// <summary>
        /// The version arrives as a string, is parsed with the invariant culture and is truncated
        /// to a ushort, so "3.7" gives 3.7 and then 3. Text that isn't a number throws, which is
        /// caught and logged, and the stored version stays unchanged.
        /// </summary>
        private static void HandleSwVersionEvent(RxMessage rxMessage)
        {
            var firmwareVersion = rxMessage.GetString();

            try
            {
                var convertToIntFromString =
                    (ushort) Convert.ToDouble(firmwareVersion, CultureInfo.InvariantCulture);

                Singleton<KvmCardManager>.Instance.KvmCardFirmwareUpdater.CurrentVersion =
                    convertToIntFromString;
                LocalTraceSource.TraceInformation("KVM received sw version {0}",
                    convertToIntFromString);
            }
            catch (Exception ex)
            {
                LocalTraceSource.TraceEvent(TraceEventType.Error, 0,
                    "HandleSwVersionEvent error: " + ex.Message);
            }
        }

        private void HandleProgramDone(RxMessage rxMessage)
        {
            if (rxMessage.Code == 14)
            {
                LocalTraceSource.TraceEvent(TraceEventType.Information, 0,
                    "KVM {0} Program done",
                    Serial);
            }
        }

        private void HandleProgramError(RxMessage rxMessage)
        {
            if (rxMessage.Code == 13)
            {
                LocalTraceSource.TraceEvent(TraceEventType.Warning, 0,
                    "KVM {0} Program error",
                    Serial);
            }
        }

        /// <summary>
        /// Reads a ushort error code and logs it with its text; codes outside 404 and 409 to 415
        /// are logged as unknown.
        /// </summary>
        private void HandleErrorEvent(RxMessage rxMessage)
        {
            var num = rxMessage.GetUShort();
            string text;
            switch (num)
            {
                case 404:
                    text = "Invalid USB Command";
                    break;
                case 409:
                    text = "Invalid Page Number";
                    break;
                case 410:
                    text = "Cannot Open Flash Device";
                    break;
                case 411:
                    text = "Cannot Get Flash Info";
                    break;
                case 412:
                    text = "Program Error";
                    break;
                case 413:
                    text = "USB Rx Packet Error";
                    // Only this error code triggers a resend: the output states and current
                    // function are queued again, as at the end of OpenConnection.
                    QueryGpPinFunction();
                    break;
                case 414:
                    text = "Invalid KVM Mode";
                    break;
                case 415:
                    text = "Invalid GPIO Port";
                    break;
                default:
                    text = "unknown error code";
                    break;
            }

            LocalTraceSource.TraceEvent(TraceEventType.Warning, 0,
                "KVM {0} Error code {1} received: {2}",
                Serial,
                num,
                text);
        }

        /// <summary>
        /// Code 6 closes the connection from the receive thread and starts a card search; the
        /// receive thread then exits because its flag was cleared.
        /// </summary>
        private void HandleFatalErrorEvent()
        {
            LocalTraceSource.TraceEvent(TraceEventType.Warning, 0,
                "KVM {0} Reconnect required message received",
                Serial);

            CloseConnection("Reconnect required");
        }

        /// <summary>
        /// The low four bits give y (0 to 15) and the next two bits give x (0 to 3); the top two
        /// bits are ignored. For example, 0x35 gives y 5 and x 3, and 0xF5 gives the same result.
        /// </summary>
        private static void DecodeScreenIndex(byte indexBytes, out int xIndex, out int yIndex)
        {
            yIndex = indexBytes & 15;
            xIndex = (indexBytes >> 4) & 3;
        }

        /// <summary>
        /// The message holds two bytes, the primary screen index and then the secondary one; each
        /// is decoded and sent to its own assigner function in that order.
        /// </summary>
        private static void SetDisplayPosition(RxMessage rxMessage)
        {
            var indexBytes = rxMessage.GetByte();
            var indexBytes2 = rxMessage.GetByte();

            DecodeScreenIndex(indexBytes, out var primaryIndexX,
                out var primaryIndexY);

            Singleton<KvmCardManager>.Instance.PrimaryScreenPositionAssignerFunction
                .SendScreenPosition(primaryIndexX, primaryIndexY);

            DecodeScreenIndex(indexBytes2, out var secondaryIndexX,
                out var secondaryIndexY);

            Singleton<KvmCardManager>.Instance.SecondaryScreenPositionAssignerFunction
                .SendScreenPosition(secondaryIndexX, secondaryIndexY);

            LocalTraceSource.TraceInformation(
                "KVM received do display position message: primary 0x{0:x2} ({1}, {2}), secondary 0x{3:x2} ({4}, {5})",
                indexBytes,
                primaryIndexX, primaryIndexY,
                indexBytes2,
                secondaryIndexX, secondaryIndexY);
        }

        /// <summary>
        /// Reads two ushorts, the connection status and then the mode. Only the low byte of the
        /// status reaches the manager, so 0x0103 becomes 0x03.
        /// </summary>
        private void SetHardwareStatus(RxMessage rxMessage)
        {
            var connectionStatus = rxMessage.GetUShort();
            var mode = rxMessage.GetUShort();

            LocalTraceSource.TraceInformation("KVM received do KVM status message {0} {1}",
                connectionStatus, mode);

            // Clears the flag first, so one request prints one reply even if several replies
            // arrive.
            if (displayKvmStatus)
            {
                displayKvmStatus = false;

                Console.WriteLine("KVM display connection status: {0} mode: {1}",
                    connectionStatus,
                    mode);
            }

            Singleton<KvmCardManager>.Instance.SetConnectedInputs(
                (KvmDisplayConnections) (byte) connectionStatus);
        }

        /// <summary>
        /// Passes the two ushorts to the bridge. While gpiStatusDisplayCount is above zero the raw
        /// values are printed and the count drops by ProcessGpiData's result, so after Select
        /// printing stops once 12 or more has been subtracted.
        /// </summary>
        private void RegisterGpPin(RxMessage rxMessage)
        {
            LocalTraceSource.TraceInformation("KVM received do GPI status message");
            var num = rxMessage.GetUShort();
            var num2 = rxMessage.GetUShort();
            var num3 = Paths.ProcessGpiData(num, num2);
            if (gpiStatusDisplayCount > 0)
            {
                Console.WriteLine("GPI Status: {0}, 0x{1:x4}", num, num2);
                gpiStatusDisplayCount -= num3;
            }
        }

        /// <summary>
        /// Messages queued with no connection are dropped and returned to the pool.
        /// </summary>
        internal void EnqueueMessage(TxMessage txMessage)
        {
            if (Connection == null)
            {
                LocalTraceSource.TraceEvent(TraceEventType.Error, 0,
                    "Shouldn't be queueing messages when there is no connection");

                TxMessage.Return(txMessage);
                return;
            }

            lock (TransmitMessageQueueLock)
            {
                transmitMessageQueue.Enqueue(txMessage);
            }

            // Set is called after the lock is released, so the woken transmit thread can take the
            // lock at once.
            transmitMessageQueueSignal.Set();
        }

        /// <summary>
        /// Waits up to 1000 ms for the signal, then sends everything queued in one pass under the
        /// queue lock, so messages go out in the order they were queued. Each message is returned
        /// to the pool after its send, whether that worked, failed or threw.
        /// </summary>
        private void TransmitThread(object threadControl)
        {
            LocalTraceSource.TraceInformation("KVM TransmitterThread: starting");
            ThreadManager.Add();

            if (!(threadControl is ThreadSignaller threadSignaller))
            {
                LocalTraceSource.TraceEvent(TraceEventType.Error, 0,
                    "KVM TransmitterThread: null thread signaller");

                return;
            }

            while (threadSignaller.ContinueThread)
            {
                try
                {
                    // Local copy, so the whole drain uses one connection even if Connection
                    // changes meanwhile.
                    var connection = Connection;

                    if (connection == null)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }

                    // The timeout lets the loop recheck ContinueThread at least once a second when
                    // nothing is queued.
                    if (!transmitMessageQueueSignal.WaitOne(1000))
                    {
                        continue;
                    }

                    var sendFailed = false;
                    // EnqueueMessage blocks on this lock while a drain is sending, so new messages
                    // wait until the queue is empty.
                    lock (TransmitMessageQueueLock)
                    {
                        while (transmitMessageQueue.Count > 0)
                        {
                            TxMessage txMessage;

                            lock (TransmitMessageQueueLock)
                            {
                                txMessage = transmitMessageQueue.Dequeue();
                            }

                            try
                            {
                                if (connection.Send(txMessage))
                                {
                                    // The byte at Buffer[1] is compared with 27, the code that
                                    // FlashThread queues every 500 ms, so those frequent messages
                                    // aren't logged.
                                    var code = txMessage.Buffer[1];
                                    if (code != 27)
                                    {
                                        LocalTraceSource.TraceInformation(
                                            "KVM TransmitterThread: sent message {0}",
                                            code);
                                    }
                                }
                                else
                                {
                                    LocalTraceSource.TraceEvent(TraceEventType.Error, 0,
                                        "KVM TransmitterThread: failed to send message");

                                    // A failed send closes the connection once the queue lock
                                    // is released, since CloseConnection takes the connection
                                    // lock. The rest of the queue is still sent on the local
                                    // connection reference first.
                                    sendFailed = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                LocalTraceSource.TraceEvent(TraceEventType.Warning, 0,
                                    "KVM TransmitterThread: Unhandled exception: {0}", ex);
                            }

                            TxMessage.Return(txMessage);
                        }
                    }

                    if (sendFailed)
                    {
                        CloseConnection("TransmitterThread error");
                    }
                }
                catch (Exception ex)
                {
                    LocalTraceSource.TraceEvent(TraceEventType.Warning, 0,
                        "KVM TransmitterThread: Unhandled exception: {0}", ex);
                }
            }

            LocalTraceSource.TraceInformation("KVM TransmitterThread: exiting");
        }

        /// <summary>
        /// Queues a code-27 message carrying a value that cycles 0, 1, 2, 3, 0 and so on every 500
        /// ms. If the connection is gone, EnqueueMessage drops each message and logs an error.
        /// </summary>
        private void FlashThread(object threadControl)
        {
            LocalTraceSource.TraceInformation("KVM FlashThread: starting");
            ThreadManager.Add();

            if (!(threadControl is ThreadSignaller threadSignaller))
            {
                LocalTraceSource.TraceEvent(TraceEventType.Error, 0,
                    "KVM FlashThread: null thread signaller");

                return;
            }

            byte b = 0;
            // Unlike the other two threads, this loop also stops when the application begins
            // shutting down.
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown &&
                   threadSignaller.ContinueThread)
            {
                try
                {
                    var txMessage = TxMessage.Allocate(27);
                    txMessage.AddByte(b);
                    txMessage.End();
                    EnqueueMessage(txMessage);
                    // Increment then modulo: 3 becomes 4 and then 0, so the value stays in the
                    // range 0 to 3.
                    b = (byte) (++b % 4);
                    Thread.Sleep(500);
                }
                catch (Exception ex)
                {
                    LocalTraceSource.TraceEvent(TraceEventType.Warning, 0,
                        "KVM FlashThread: Unhandled exception: {0}", ex);
                }
            }

            LocalTraceSource.TraceInformation("KVM FlashThread: exiting");
        }

        /// <summary>
        /// Runs a blocking update directly on the connection. It stops the threads, sends code 10,
        /// sends the file in 128-byte blocks with code 11, sends code 12 with the length and MD5
        /// hash, waits up to 60 s for an outcome and finally sends code 15. Progress goes to the
        /// callback at 0, 25, 50, 75 and 100 percent, or at 0 with an error text, and the finally
        /// block closes the connection in every case.
        /// </summary>
        internal bool UpdateFirmware(string path, Action<bool, string, int> updateProgressControl)
        {
            bool result;
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    throw new Exception("Could not get KVM firmware file name.");
                }

                var connection = Connection;
                if (connection == null)
                {
                    throw new Exception("No connection.");
                }

                var array = ReadFile(path);
                if (array == null)
                {
                    throw new Exception("Could not read KVM firmware file.");
                }

                var num = array.Length;
                var num2 = 0;
                var num3 = 0;
                // Number of blocks, rounded up: a 300-byte file gives (300 + 127) / 128 = 3 blocks
                // of 128, 128 and 44 bytes. It is used only in the error text.
                var num4 = (num + 128 - 1) / 128;

                // Stops the worker threads and empties the queue before this method starts sending
                // and reading replies itself.
                EnterFirmwareUpdateMode();

                updateProgressControl(true, "Updating KVM firmware", 0);
                LocalTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "Updating KVM {0}",
                    Serial);

                updateProgressControl(true, "Sending KVM firmware", 25);
                var txMessage = TxMessage.Allocate(10);
                txMessage.End();

                var sent = connection.Send(txMessage);
                TxMessage.Return(txMessage);

                if (!sent)
                {
                    throw new Exception(string.Format(
                        "Unable to send start firmware download command to KVM {0}",
                        Serial));
                }

                // num counts the bytes still to send and num2 is the file offset; each block
                // carries its offset and its length as ints, followed by the bytes. For 300 bytes
                // the blocks start at 0, 128 and 256.
                while (num > 0)
                {
                    txMessage = TxMessage.Allocate(11);
                    var num5 = (num >= 128) ? 128 : num;
                    txMessage.AddInt(num2);
                    txMessage.AddInt(num5);
                    for (var i = 0; i < num5; i++)
                    {
                        txMessage.AddByte(array[num2]);
                        num2++;
                        num--;
                    }

                    txMessage.End();
                    sent = connection.Send(txMessage);

                    TxMessage.Return(txMessage);
                    if (!sent)
                    {
                        throw new Exception(string.Format(
                            "Unable to send firmware block {0} of {1} to KVM {2}", num3,
                            num4, Serial));
                    }

                    num3++;
                }

                updateProgressControl(true, "Processing KVM firmware", 50);

                // Code 12 carries the total file length followed by the 16-byte MD5 hash of the
                // whole file.
                txMessage = TxMessage.Allocate(12);
                txMessage.AddInt(array.Length);
                byte[] hash;
                using (var mD = MD5.Create())
                {
                    hash = mD.ComputeHash(array);
                }
                for (var j = 0; j < hash.Length; j++)
                {
                    txMessage.AddByte(hash[j]);
                }

                txMessage.End();
                sent = connection.Send(txMessage);
                TxMessage.Return(txMessage);

                if (!sent)
                {
                    throw new Exception(
                        string.Format("Unable to send save firmware command to KVM {0}.",
                            Serial));
                }

                // Gives the card one second before reply polling starts.
                Thread.Sleep(1000);

                // The wait ends early on program done (14), program error (13) or a general error
                // (4). Any other reply is returned to the pool and discarded.
                var list = new List<byte>
                {
                    14,
                    13,
                    4
                };

                // Polls for up to 60000 ms using the same wrap-safe TickCount difference as
                // SendMessageWaitForReply.
                var startTick = Environment.TickCount;
                RxMessage rxMessage;

                do
                {
                    rxMessage = connection.Receive(1);
                    if (rxMessage != null)
                    {
                        if (list.Contains(rxMessage.Code))
                        {
                            break;
                        }

                        RxMessage.Return(rxMessage);
                        rxMessage = null;
                    }
                    else
                    {
                        Thread.Sleep(500);
                    }
                } while (Environment.TickCount - startTick < 60000);

                // If no awaited reply came before the wait timed out, no outcome is logged and
                // the reboot is still sent.
                if (rxMessage != null)
                {
                    var code = rxMessage.Code;
                    RxMessage.Return(rxMessage);

                    switch (code)
                    {
                        case 14:
                            LocalTraceSource.TraceEvent(TraceEventType.Information, 0,
                                "Updating KVM {0} succeeded",
                                Serial);

                            break;
                        case 13:
                        case 4:
                            LocalTraceSource.TraceEvent(TraceEventType.Warning, 0,
                                "Error updating KVM {0}",
                                Serial);

                            break;
                        default:
                            LocalTraceSource.TraceEvent(TraceEventType.Warning, 0,
                                "Unable to verify receipt of save firmware command to KVM {0}",
                                Serial);

                            break;
                    }
                }

                updateProgressControl(true, "Restarting KVM card", 75);
                LocalTraceSource.TraceEvent(TraceEventType.Information, 0,
                    "Rebooting KVM {0}",
                    Serial);

                txMessage = TxMessage.Allocate(15);
                txMessage.End();

                sent = connection.Send(txMessage);
                TxMessage.Return(txMessage);

                if (!sent)
                {
                    throw new Exception(string.Format("Unable to reboot KVM {0}",
                        Serial));
                }

                // Waits 7 s after the reboot command before reporting completion; the finally
                // block then closes the connection.
                Thread.Sleep(7000);
                updateProgressControl(false, "KVM firmware update complete", 100);
                result = true;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing path, no connection, an unreadable file or a
                // failed send, reports 0 percent with an error text and makes the method return
                // false.
                updateProgressControl(false, "KVM firmware update error", 0);
                LocalTraceSource.TraceEvent(TraceEventType.Warning, 0,
                    "UpdateFirmware failed with {0}",
                    ex);

                result = false;
            }
            finally
            {
                // Runs after success and failure alike, closing the connection and asking the
                // manager to search for cards.
                ExitFirmwareUpdateMode();
            }

            return result;
        }

        /// <summary>
        /// Returns null instead of throwing when the file can't be read, and logs the reason.
        /// </summary>
        protected static byte[] ReadFile(string filePath)
        {
            try
            {
                return BinaryFileAccess.ReadFileIntoMemory(filePath);
            }
            catch (Exception ex)
            {
                LocalTraceSource.TraceEvent(TraceEventType.Warning, 0,
                    "ReadFile: file '{0}' failed with '{1}'", filePath, ex.Message);

                return null;
            }
        }

        private void EnterFirmwareUpdateMode()
        {
            StopThreads();
            ClearPendingMessages();
        }

        private void ExitFirmwareUpdateMode()
        {
            CloseConnection("Exit firmware update mode");
        }

        /// <summary>
        /// A mutable flag shared between the code that starts or stops a thread and the thread
        /// itself; each thread gets its own instance.
        /// </summary>
        private class ThreadSignaller
        {
            private bool continueThread;

            public bool ContinueThread
            {
                get { return continueThread; }
                set { continueThread = value; }
            }
        }
    }
}
