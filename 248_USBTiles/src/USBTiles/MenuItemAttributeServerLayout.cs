/*
 * Manages one USB tile. RemoveView reads the running and hardware versions from a newly opened
 * link and the required version from a firmware file, and only then stores the link. InsertServer
 * starts two background threads. The receiver reads messages, hands each to the subclass through
 * CloseReference and logs the common ids itself. The transmitter drains keyed outgoing messages
 * that TogglePath collects, keeping only the newest message per key. Static helpers run one-shot
 * request and reply exchanges, and NavigateSelection drops the normal link to stream a firmware
 * image to the bootloader in 128-byte blocks.
 */
using System;
namespace USBTiles
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.StatusBarLib;
    using PRIRORA.TempestSerialProtocol;
    using Utils;
    
    public abstract class MenuItemAttributeServerLayout
    {
        public enum XmlFileDesignerServerLayout
        {
            nextPropStore,

            syncObjectCache,

            activeManager,

            wrapperDisposed
        }

        /// <summary>
        /// RegisterDialog accepts a link only if BuildDomain of the reply to request id 1 equals
        /// this value.
        /// </summary>
        private const ushort ExpectedTileId = 4660;
        /// <summary>
        /// ExtractFunction searches the firmware image for this text. The version string starts
        /// right after it and ends at the next space.
        /// </summary>
        private const string VersionMarker = "This is the software version ";

        private readonly int tileId;
        private readonly TileType tileType;
        private readonly ConditionStackServerLayout manager;
        /// <summary>
        /// RemoveView sets this from the link and Disconnect clears it. It is read through
        /// OpenDockingPane.
        /// </summary>
        private string serialNumber;
        /// <summary>
        /// Null while disconnected. RemoveView and Disconnect are the only writers. Both worker
        /// threads, CleanContext and ViewComponent read it without taking a lock.
        /// </summary>
        private DomainServiceServerLayout connection;
        /// <summary>
        /// The level setters clamp to 0..1, but the constructor stores its arguments without
        /// clamping.
        /// </summary>
        private double firstLevel;
        private double secondLevel;
        private double thirdLevel;
        private uint currentSwVersion;
        private uint requiredSwVersion;
        private uint hardwareVersion;
        private bool configurationMode;

        /// <summary>
        /// Controls registered through FormatDevice, in registration order. DeployActivator and
        /// SearchDockingPane read it.
        /// </summary>
        private readonly List<AssignerControl> controls = new List<AssignerControl>();
        protected readonly object timerInstance = new object();
        /// <summary>
        /// Keys waiting to be sent. A key sits in at most one queue, and only once, because
        /// TogglePath enqueues a key only when pendingMessages doesn't hold it yet.
        /// </summary>
        private readonly Queue<string> lowPriorityQueue = new Queue<string>();
        private readonly Queue<string> highPriorityQueue = new Queue<string>();
        /// <summary>
        /// Newest message for each queued key. The dictionary owns these messages until the
        /// transmitter removes and releases them, or until TogglePath replaces and releases them.
        /// </summary>
        private readonly Dictionary<string, OptionsSerializerServerLayout> pendingMessages = new Dictionary<string, OptionsSerializerServerLayout>();
        /// <summary>
        /// Guards both queues and pendingMessages, which TogglePath callers and the transmitter
        /// thread both touch.
        /// </summary>
        private readonly object queueLock = new object();
        /// <summary>
        /// Auto-reset, so one Set wakes the transmitter once. A Set made while the transmitter is
        /// busy stays signalled, and the next WaitOne returns at once, so a queued key is not left
        /// waiting.
        /// </summary>
        private readonly AutoResetEvent messageReady = new AutoResetEvent(false);

        protected MenuItemAttributeServerLayout(int tileId, TileType tileType, ConditionStackServerLayout manager,
            double firstLevel = 1, double secondLevel = 1, double thirdLevel = 1)
        {
            // Levels default to 1. IsLocked starts false, so the receiver handles every message
            // until a subclass sets it.
            this.tileId = tileId;
            this.tileType = tileType;
            this.firstLevel = firstLevel;
            this.secondLevel = secondLevel;
            this.thirdLevel = thirdLevel;
            this.manager = manager;

            IsLocked = false;
        }

        /// <summary>
        /// RemoveView calls this to read the running firmware version from a freshly opened link.
        /// JoinDialog reads the hardware version the same way.
        /// </summary>
        protected abstract uint CleanView(DomainServiceServerLayout link);
        protected abstract uint JoinDialog(DomainServiceServerLayout link);
        public abstract void FindVector();
        /// <summary>
        /// The receiver thread calls this first for each accepted message. Returning true skips the
        /// base switch on known ids.
        /// </summary>
        protected abstract bool CloseReference(FormSettingsServerLayout message);
        public abstract void CheckGroup(ushort intensity);
        public abstract void OrderPackage(bool value);
        public abstract void QuoteCommand(bool value);
        public abstract void DeleteTeltanex(bool value = false);

        /// <summary>
        /// When true, the receiver releases unread any message whose id DeleteEmulator marks.
        /// Unmarked messages are still handled.
        /// </summary>
        protected bool IsLocked { get; set; }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("Tile", true);

        /// <summary>
        /// Sends a single request and polls for up to 3000 ms for a reply with the same message id.
        /// Replies with other ids are read and released, not requeued. Returns null if the
        /// send fails or the wait times out. The caller owns the returned reply and must release
        /// it.
        /// </summary>
        protected static FormSettingsServerLayout InsertOutline(DomainServiceServerLayout link, byte messageId)
        {
            // Create a message
            var request = OptionsSerializerServerLayout.ProcessTextFile(messageId);
            request.TestPath();

            // Send the message
            var isSendMessageSuccess = link.CopyEmulator(request);
            // The request is released right after the send, whether the send succeeded or not, so
            // the failure branch below has nothing to free.
            OptionsSerializerServerLayout.DeployAspect(request);

            if (!isSendMessageSuccess)
            {
                return null;
            }

            // Expect to find a reply
            var startTime = Environment.TickCount;
            do
            {
                // A reply with any other id is released here and not passed on, so it never
                // reaches the receiver thread's handlers.
                var reply = link.DisposeOutline(1);

                if (reply != null)
                {
                    if (reply.NavigateMethod == messageId)
                    {
                        // Got the message
                        return reply;
                    }

                    FormSettingsServerLayout.DeployAspect(reply);
                }

            } while (Environment.TickCount - startTime < 3000);

            Log.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitForReply {0} timed out", messageId);

            return null;
        }

        /// <returns>true if the read was successful</returns>
        public static bool RegisterDialog(DomainServiceServerLayout link)
        {
            // A missing reply gives false, and so does an id other than ExpectedTileId.
            var reply = InsertOutline(link, 1);
            if (reply == null)
            {
                return false;
            }

            var id = reply.BuildDomain();
            FormSettingsServerLayout.DeployAspect(reply);

            return (id == ExpectedTileId);
        }

        /// <returns>positive number indicates bootloader version</returns>
        public static int PrintEmulator(DomainServiceServerLayout link)
        {
            // Request id 2. A missing reply gives 0, which a caller can tell apart from a version
            // by the positive-value rule above.
            var reply = InsertOutline(link, 2);
            if (reply == null)
            {
                return 0;
            }

            var version = reply.BuildDomain();
            FormSettingsServerLayout.DeployAspect(reply);

            return version;
        }

        public static bool ExitBookmark(DomainServiceServerLayout link)
        {
            // Message id 5. Success only means some reply with that id arrived in time. Its
            // contents are not checked and the reply is released here.
            var reply = InsertOutline(link, 5);
            if (reply == null)
            {
                return false;
            }

            FormSettingsServerLayout.DeployAspect(reply);

            return true;
        }

        protected ConditionStackServerLayout ClearControl
        {
            get { return manager; }
        }

        /// <summary>
        /// In-service firmware version
        /// </summary>
        public uint CurrentSwVersion
        {
            get
            {
                return currentSwVersion;
            }

            private set
            {
                currentSwVersion = value;
            }
        }

        /// <summary>
        /// Firmware version recommended
        /// </summary>
        public uint RequiredSwVersion
        {
            get
            {
                return requiredSwVersion;
            }

            private set
            {
                requiredSwVersion = value;
            }
        }

        /// <summary>
        /// Hardware version
        /// </summary>
        public uint HardwareVersion
        {
            get
            {
                return hardwareVersion;
            }

            private set
            {
                hardwareVersion = value;
            }
        }

        public int DisconnectFunction { get { return tileId; } }
        public TileType BatchBuildAction { get { return tileType; } }

        /// <summary>
        /// copy local info from parameter (to allow disconnect and reconnect)
        /// </summary>
        /// <param name="link"></param>
        public virtual void RemoveView(DomainServiceServerLayout link)
        {
            // The versions are read before connection is stored. The receiver thread and
            // CleanContext treat a non-null connection as ready, so the link is published only
            // after these calls finish.
            CurrentSwVersion = CleanView(link);
            // Comes from the firmware file named by QuoteDialog, not from the device. It is 0 if
            // the file or its version marker can't be read.
            RequiredSwVersion = ExtractFunction();
            HardwareVersion = JoinDialog(link);
            serialNumber = link.InsertSymbol;
            connection = link;
        }

        private void Disconnect(string caller)
        {
            Log.TraceEvent(TraceEventType.Error, 0, "Disconnect() called by {0} for Tile ID 0x{1:x4}", caller, tileId);

            // A failing close is only logged. The fields below are cleared in either case, so
            // connection ends up null.
            try
            {
                if (connection != null)
                {
                    connection.CleanAddin();
                }
            }
            catch (Exception x)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Disconnect failed with {0}", x);
            }

            connection = null;
            serialNumber = null;
            // RequiredSwVersion is kept, since it comes from the firmware file rather than the
            // device.
            CurrentSwVersion = 0u;
            HardwareVersion = 0u;
            // The manager is told through InsertOutline only after this tile's state is cleared.
            manager.InsertOutline();
        }

        public bool CleanContext()
        {
            return (connection != null);
        }

        protected DomainServiceServerLayout ViewComponent
        {
            get { return connection; }
        }

        public string OpenDockingPane
        {
            get { return serialNumber; }
        }

        /// <summary>
        /// State of configuration mode
        /// </summary>
        public bool ConfigurationMode
        {
            get
            {
                return configurationMode;
            }

            private set
            {
                configurationMode = value;
            }
        }

        public void ClearContext(bool enabled)
        {
            // The mode is stored first, so an override of RebuildPlugin already sees the new
            // ConfigurationMode.
            ConfigurationMode = enabled;
            RebuildPlugin(ConfigurationMode);
        }

        /// <summary>
        /// called when the configuration mode is changed
        /// </summary>
        protected virtual void RebuildPlugin(bool enabled)
        {
        }

        private static double Clamp(double value)
        {
            // Limits a level to 0..1. For example, 1.4 gives 1.0 and -0.2 gives 0.0. NaN fails
            // both tests and is returned unchanged.
            if (value > 1.0)
            {
                value = 1.0;
            }

            if (value < 0.0)
            {
                value = 0.0;
            }

            return value;
        }

        private void SendIntensity()
        {
            // The value sent is the manager's SurfaceIntensity, not any of this tile's levels. A
            // negative value skips the send.
            int intensity = ConditionStackServerLayout.Instance.SurfaceIntensity;
            if (intensity >= 0)
            {
                CheckGroup((ushort) intensity);
            }
        }

        /// <summary>
        /// Get method obtains the value, set sends to Tile.
        /// </summary>
        public double ShowAssistant
        {
            get
            {
                return firstLevel;
            }

            set
            {
                // Each of the three level setters stores the clamped value, then pushes the
                // current surface intensity through CheckGroup.
                firstLevel = Clamp(value);
                SendIntensity();
            }
        }

        public double JoinCondition
        {
            get
            {
                return secondLevel;
            }

            set
            {
                secondLevel = Clamp(value);
                SendIntensity();
            }
        }

        public double PublishSymbol
        {
            get
            {
                return thirdLevel;
            }

            set
            {
                thirdLevel = Clamp(value);
                SendIntensity();
            }
        }

        private void LogFirmwareUpdateResult(FormSettingsServerLayout message)
        {
            // Id 14 logs success and id 13 logs failure. Any other id logs nothing.
            if (message.NavigateMethod == 14)
            {
                Log.TraceEvent(TraceEventType.Information, 0, "Tile 0x{0:x4} Program done", tileId);
            }

            if (message.NavigateMethod == 13)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Tile 0x{0:x4} Program error", tileId);
            }
        }

        private void LogTileError(FormSettingsServerLayout message)
        {
            // Codes 404 to 413 get a name below. Any other code is logged as "unknown".
            var error = message.BuildDomain();
            var errorString = "unknown";

            switch (error)
            {
                case 404:
                    errorString = "Invalid USB Command";
                    break;

                case 405:
                    errorString = "Invalid RGB LED Number";
                    break;

                case 406:
                    errorString = "Invalid Mono LED Number";
                    break;

                case 407:
                    errorString = "Invalid Display Number";
                    break;

                case 408:
                    errorString = "Invalid Fader Number";
                    break;

                case 409:
                    errorString = "Invalid Page Number";
                    break;

                case 410:
                    errorString = "Cannot Open Flash Device";
                    break;

                case 411:
                    errorString = "Cannot Get Flash Info";
                    break;

                case 412:
                    errorString = "Program Error";
                    break;

                case 413:
                    errorString = "Rx Packet Error";
                    break;
            }

            Log.TraceEvent(TraceEventType.Error, 0, "Message from tile 0x{0:x4}: Error code {1}, string '{2}'", tileId, error, errorString);
        }

        private void HandleReconnectRequired()
        {
            Log.TraceEvent(TraceEventType.Error, 0, "Reconnect required message received from tile 0x{0:x4}.", tileId);

            // This tile's link is cleared first, then ListDeployment is called on the manager
            // singleton.
            Disconnect("Reconnect Required");
            ConditionStackServerLayout.Instance.ListDeployment();
        }

        private void LogFirmwareVersion(FormSettingsServerLayout message)
        {
            // Prints the version carried by the message next to the required version read from the
            // firmware file. CurrentSwVersion is not updated here.
            Console.WriteLine("Tile: Type {0} ID 0x{1:x4} Firmware Version Current {2} Required {3}",
                tileType, tileId, message.RebuildCondition(), RequiredSwVersion);
        }

        public void InsertServer()
        {
            // start a thread to receive message packets from the tiles
            var thread = new Thread(ReceiverThread)
            {
                IsBackground = true,
                Name = string.Format("USB Tile 0x{0:x4} Receiver Thread", DisconnectFunction)
            };
            // Both threads loop forever and are background threads, so they don't keep the process
            // alive. Each is passed to ToolbarEventArgsServerLayout.UncheckMethod after it starts.
            thread.Start();
            ToolbarEventArgsServerLayout.UncheckMethod(thread);

            // start a thread to transmit messages
            thread = new Thread(TransmitterThread)
            {
                IsBackground = true,
                Name = string.Format("USB Tile 0x{0:x4} Transmitter Thread", DisconnectFunction)
            };
            thread.Start();
            ToolbarEventArgsServerLayout.UncheckMethod(thread);
        }

        /// <summary>
        /// return true if the message is to be deleted
        /// </summary>
        protected virtual bool DeleteEmulator(byte messageId)
        {
            // By default nothing is deleted, so IsLocked has no effect unless a subclass overrides
            // this.
            return false;
        }

        private void ReceiverThread()
        {
            ToolbarEventArgsServerLayout.UncheckMethod();

            while (true)
            {
                try
                {
                    // Process the flow of messages from this tile
                    if (connection != null)
                    {
                        // A null read ends the link. Disconnect clears connection, and later
                        // passes sleep in the else branch until RemoveView stores a new link.
                        var message = connection.DisposeOutline(0);
                        if (message == null)
                        {
                            Disconnect("Receiver");
                        }
                        else
                        {
                            var ticksReceiverBegin = Stopwatch.GetTimestamp();

                            var deleteMessage = DeleteEmulator(message.NavigateMethod);

                            // The message is handled unless the tile is locked and its id is
                            // marked. For example, with IsLocked true and DeleteEmulator(3) true,
                            // a version message is released unread.
                            if (!IsLocked || !deleteMessage)
                            {
                                // Process each of the possible messages from the tiles
                                if (!CloseReference(message)) // base class processing
                                {
                                    var messageId = message.NavigateMethod;
                                    switch (messageId)
                                    {
                                        case 3:
                                            LogFirmwareVersion(message);
                                            break;

                                        // Ids 14 and 13 both go to LogFirmwareUpdateResult, which
                                        // tells them apart.
                                        case 14:
                                            LogFirmwareUpdateResult(message);
                                            break;

                                        case 13:
                                            LogFirmwareUpdateResult(message);
                                            break;

                                        case 4:
                                            LogTileError(message);
                                            break;

                                        case 6:
                                            HandleReconnectRequired();
                                            break;

                                        default:
                                            Log.TraceEvent(TraceEventType.Error, 0, "Unhandled message: {0}", message.NavigateMethod);
                                            break;
                                    }
                                }
                            }

                            var ticksReceiverDone = Stopwatch.GetTimestamp();

                            // The id is copied before the message is released, so the timing trace
                            // below can still report it.
                            var receivedId = message.NavigateMethod;
                            FormSettingsServerLayout.DeployAspect(message);

                            // Timing is checked only in development mode. A run above 40 by
                            // EnablePane's measure raises a debug message through
                            // ToolboxScopeServerLayout.QuoteReference.
                            if (ProcessUtil.IsInDevelopmentMode)
                            {
                                // trace max processing time
                                if (AspectHelperServerLayout.EnablePane(ticksReceiverDone - ticksReceiverBegin) > 40.0f)
                                {
                                    ToolboxScopeServerLayout.QuoteReference(
                                        new DebugErrorMsgEventArgs(
                                            $"USB RX took {AspectHelperServerLayout.EnablePane(ticksReceiverDone - ticksReceiverBegin)} to process {receivedId}", 15));
                                }
                            }
                        }
                    }
                    else
                    {
                        Thread.Sleep(3000); // wait for tile to be discovered
                    }
                }
                catch (Exception x)
                {
                    // Any exception is logged and the loop goes on, so one bad message does not
                    // stop the receiver.
                    Log.TraceEvent(TraceEventType.Error, 0, "Tile: ReceiverThread: Unhandled exception: {0}", x);
                }
            }
        }

        public void TogglePath(string key, OptionsSerializerServerLayout message, bool highPriority = false)
        {
            // Monitor.Enter with a ref flag sets mono only once the lock is held, so the finally
            // block releases the lock only if it was taken.
            var mono = false;

            // the queues are accessed by two threads
            Monitor.Enter(queueLock, ref mono);
            try
            {
                // replace old message if exists
                if (pendingMessages.ContainsKey(key))
                {
                    OptionsSerializerServerLayout.DeployAspect(pendingMessages[key]); // deallocate old message
                }
                else
                {
                    // queue the message on the most appropriate queue
                    if (highPriority)
                    {
                        highPriorityQueue.Enqueue(key);
                    }
                    else
                    {
                        lowPriorityQueue.Enqueue(key);
                    }
                }

                // Example: two calls with key TileFlash before the transmitter runs release the
                // first message, queue the key once and leave only the second message to send. A
                // key already queued keeps its queue and its place, even if the later call asks
                // for the other priority.
                pendingMessages[key] = message;
            }
            finally
            {
                if (mono)
                {
                    Monitor.Exit(queueLock);
                }
            }
            // The event is signalled after the lock is released. From here the message belongs to
            // the queue, and the transmitter releases it after sending.
            messageReady.Set();
        }
        /// <summary>
        /// send the message to the tile
        /// </summary>
        private void Transmit(OptionsSerializerServerLayout message)
        {
            // With no connection the message is not sent, and the caller still releases it.
            if (connection != null)
            {
                try
                {
                    // forward the message to the Tile
                    if (!connection.CopyEmulator(message))
                    {
                        Disconnect("Transmitter"); // if message fails, tile is disconnected
                    }
                }
                catch (Exception x)
                {
                    // An exception is only logged. Unlike a false return, it does not disconnect
                    // the tile.
                    Log.TraceEvent(TraceEventType.Error, 0, "Tile: TransmitterThread: Unhandled exception: {0}", x);
                }
            }
        }

        private void TransmitterThread()
        {
            ToolbarEventArgsServerLayout.UncheckMethod();

            while (true)
            {
                int lowPrioCount;
                int highPrioCount;
                Monitor.Enter(queueLock);
                try
                {
                    // The counts are a snapshot taken under the lock, so keys added during this
                    // pass wait for the next pass.
                    lowPrioCount = lowPriorityQueue.Count;
                    highPrioCount = highPriorityQueue.Count;
                }
                finally
                {
                    Monitor.Exit(queueLock);
                }

                if ((lowPrioCount + highPrioCount) == 0)
                {
                    messageReady.WaitOne(); // block until message received
                }
                else
                {
                    // send all the low priority messages
                    for (var i = 0; i < lowPrioCount; i++)
                    {
                        string key;
                        OptionsSerializerServerLayout message;

                        // Each dequeue takes the lock on its own and sends outside it, so
                        // TogglePath callers never wait on a USB write.
                        Monitor.Enter(queueLock);
                        try
                        {
                            key = lowPriorityQueue.Dequeue();
                            // The key is still in pendingMessages, because only this thread
                            // removes entries and TogglePath always stores the key and its message
                            // together.
                            message = pendingMessages[key];
                            pendingMessages.Remove(key);
                        }
                        finally
                        {
                            Monitor.Exit(queueLock);
                        }
                        Transmit(message);
                        OptionsSerializerServerLayout.DeployAspect(message);
                    }
                    // Example: with 3 low and 2 high keys queued, this pass sends all 3 low keys
                    // and then 1 high key. The next pass sees 0 low and 1 high and sends the last
                    // one.
                    if (highPrioCount > 0)
                    {
                        // send only one high priority message
                        string key;
                        OptionsSerializerServerLayout message;

                        Monitor.Enter(queueLock);
                        try
                        {
                            key = highPriorityQueue.Dequeue();
                            message = pendingMessages[key];
                            pendingMessages.Remove(key);
                        }
                        finally
                        {
                            Monitor.Exit(queueLock);
                        }

                        Transmit(message);
                        OptionsSerializerServerLayout.DeployAspect(message);
                    }
                }
            }
        }

        protected void UnregisterServer(ushort intensity)
        {
            // Id 38 carries the intensity as a 16-bit value. The TileBitmapIntensity key means
            // only the newest pending intensity is sent.
            var message = OptionsSerializerServerLayout.ProcessTextFile((byte)38);
            message.DisposeMethod(intensity);

            // Send the message
            message.TestPath();
            TogglePath("TileBitmapIntensity", message);
        }

        public virtual void AttachOptions(ushort value)
        {
        }

        internal void CleanImage()
        {
            // Create a message
            var message = OptionsSerializerServerLayout.ProcessTextFile((byte)31);
            // The value is StreamStackServerLayout.timerInstance cast to ushort. It is queued
            // under TileFaderMoveThreshold, so a newer call replaces an unsent one.
            message.DisposeMethod((ushort)StreamStackServerLayout.timerInstance);

            // Send the message
            message.TestPath();
            TogglePath("TileFaderMoveThreshold", message);
        }

        public void InsertDialog(byte value)
        {
            // Create a message
            var message = OptionsSerializerServerLayout.ProcessTextFile((byte)27);
            // One-byte payload. Repeated calls before transmission keep only the last value.
            message.ListDeployment(value);

            // Send the message
            message.TestPath();
            TogglePath("TileFlash", message);
        }

        public TileValueEventArgs UpdateServer()
        {
            // CloneConnection lets a subclass supply a derived args object, and DeployActivator
            // fills it. An override of DeployActivator that skips the base leaves TileId, TileType
            // and ControlList unset.
            var e = CloneConnection();
            DeployActivator(e);

            return e;
        }

        protected virtual TileValueEventArgs CloneConnection()
        {
            return new TileValueEventArgs();
        }

        protected virtual void DeployActivator(TileValueEventArgs args)
        {
            args.TileId = tileId;
            args.TileType = tileType;
            // Builds a new list on each call, holding each registered control's Id in registration
            // order.
            args.ControlList = new List<ControlId>();

            foreach (var item in controls)
            {
                args.ControlList.Add(item.Id);
            }
        }

        public void FormatDevice(AssignerControl control)
        {
            // There is no duplicate check, so a control added twice appears twice in ControlList
            // and in SearchDockingPane output.
            controls.Add(control);
        }

        public void SearchDockingPane()
        {
            Console.WriteLine("");
            Console.WriteLine("Tile Id 0x{0:x4}", tileId);
            foreach (var item in controls)
            {
                Console.WriteLine("  {0}", item);
            }
            Console.WriteLine();
        }

        public bool NavigateSelection(Action<bool, string, int> progress)
        {
            DomainServiceServerLayout bootloader = null;
            try
            {
                // Progress is reported as (active, text, percent): 0, 25, 50 and 75, then false
                // with 100 on success. Any exception instead reports false with 0 and returns
                // false.
                var firmwarePath = QuoteDialog();
                if (string.IsNullOrEmpty(firmwarePath))
                {
                    throw new Exception("Could not get tile firmware file name.");
                }

                var firmware = EditAspect(firmwarePath);
                if (firmware == null)
                {
                    throw new Exception("Could not read tile firmware file.");
                }

                var firmwareSize = firmware.Length;
                var firmwareIndex = 0;
                var firmwareBlockCount = 0;
                // Rounds up. A 300-byte image gives (300 + 127) / 128 = 3 blocks of 128, 128 and
                // 44 bytes. The count is used only in error text.
                var firmwareBlockMax = (firmwareSize + 128 - 1) / 128;

                progress(true, "Updating tile firmware", 0);

                // Read before Disconnect clears the link. With no connection this throws, and the
                // catch returns false.
                var serial = connection.InsertSymbol; // save the tile serial number

                // close current connection
                Disconnect("Update");
                // Waits 7 s after closing before opening the same serial again as a new link.
                Thread.Sleep(7000);

                // connect to bootloader
                bootloader = new DomainServiceServerLayout(serial, new PRIRORA.FtdiComms.MemoryFactory());
                // If SortReference returns false, the update aborts. From here on, connection
                // stays null, and the tile is used again only after RemoveView stores a new link.
                if (!bootloader.SortReference())
                {
                    throw new Exception($"Update failed to open connection to tile with serial {serial}");
                }

                Log.TraceEvent(TraceEventType.Verbose, 0, "Updating tile with device ID {0}", new object[]{bootloader.InsertSymbol});

                progress(true, "Sending tile firmware", 25);

                // send start firmware download
                var message = OptionsSerializerServerLayout.ProcessTextFile((byte)10);
                message.TestPath();
                if (!bootloader.CopyEmulator(message))
                {
                    // Each failure path releases its message before throwing, so the catch only
                    // has to close the bootloader.
                    OptionsSerializerServerLayout.DeployAspect(message);
                    throw new Exception($"Unable to send start firmware download command to tile with device ID {bootloader.InsertSymbol}");
                }
                OptionsSerializerServerLayout.DeployAspect(message);

                // send firmware
                while (firmwareSize > 0)
                {
                    // Each block message carries the base address, the byte count and then the
                    // bytes. firmwareIndex and firmwareSize move together, so the loop ends once
                    // every byte is sent.
                    message = OptionsSerializerServerLayout.ProcessTextFile((byte)11);
                    var blockSize = firmwareSize < 128 ? firmwareSize : 128;
                    message.SortPage(firmwareIndex); // base address
                    message.SortPage(blockSize); // byte count
                    for (var j = 0; j < blockSize; j++)
                    {
                        message.ListDeployment(firmware[firmwareIndex]); // firmware data
                        ++firmwareIndex;
                        --firmwareSize;
                    }
                    message.TestPath();
                    if (!bootloader.CopyEmulator(message))
                    {
                        OptionsSerializerServerLayout.DeployAspect(message);
                        throw new Exception($"Unable to send firmware block {firmwareBlockCount} of {firmwareBlockMax} to tile with device ID {bootloader.InsertSymbol}");
                    }
                    OptionsSerializerServerLayout.DeployAspect(message);
                    ++firmwareBlockCount;
                }

                progress(true, "Processing tile firmware", 50);

                // send save firmware command containing the digest
                message = OptionsSerializerServerLayout.ProcessTextFile((byte)12);
                // Carries the total image length followed by the 16 MD5 digest bytes of the whole
                // image.
                message.SortPage(firmware.Length); // firmware size
                var md5 = MD5.Create();
                var firmwareDigest = md5.ComputeHash(firmware);
                foreach (var b in firmwareDigest)
                {
                    message.ListDeployment(b);
                }
                message.TestPath();
                if (!bootloader.CopyEmulator(message))
                {
                    OptionsSerializerServerLayout.DeployAspect(message);
                    throw new Exception($"Unable to send save firmware command to tile with device ID {bootloader.InsertSymbol}.");
                }
                OptionsSerializerServerLayout.DeployAspect(message);

                Thread.Sleep(1000);

                // expect FirmwareUpdateSuccess or FirmwareUpdateFailed or Error
                var expectedReplies = new List<byte>
                {
                    14, 13, 4
                };
                var currentTime = Environment.TickCount;
                FormSettingsServerLayout reply = null;
                // Waits up to 60 s for id 14 (success), 13 (failure) or 4 (error). Any other reply
                // is read and released before the next read.
                do
                {
                    if (reply != null)
                    {
                        FormSettingsServerLayout.DeployAspect(reply);
                    }
                    reply = bootloader.DisposeOutline(1);
                    if (reply != null)
                    {
                        if (expectedReplies.Contains(reply.NavigateMethod))
                        {
                            break;
                        }
                    }
                } while (Environment.TickCount - currentTime < 60000);

                // If the wait ended without a match, reply is either null, which logs nothing, or
                // the last unmatched reply, which reaches the default case. The result only
                // changes the log: the update still reboots the tile and returns true.
                if (reply != null)
                {
                    var mostSignificantValueAsByte = reply.NavigateMethod;
                    FormSettingsServerLayout.DeployAspect(reply);

                    switch (mostSignificantValueAsByte)
                    {
                        case 14:
                            Log.TraceEvent(TraceEventType.Information, 0, "Updating tile {0} succeeded", new object[]{bootloader.InsertSymbol});
                            break;

                        case 13:
                        case 4:
                            Log.TraceEvent(TraceEventType.Error, 0, "Error updating tile {0}", new object[]{bootloader.InsertSymbol});
                            break;

                        default:
                            Log.TraceEvent(TraceEventType.Error, 0, "Unable to verify receipt of save firmware command to tile {0}", new object[]{bootloader.InsertSymbol});
                            break;
                    }
                }

                progress(true, "Restarting tile firmware", 75);

                // send reboot command
                Log.TraceEvent(TraceEventType.Information, 0, "Rebooting tile {0}", new object[]{bootloader.InsertSymbol});

                message = OptionsSerializerServerLayout.ProcessTextFile((byte)15);
                message.TestPath();
                if (!bootloader.CopyEmulator(message))
                {
                    OptionsSerializerServerLayout.DeployAspect(message);
                    throw new Exception($"Unable to reboot tile with device ID {bootloader.InsertSymbol}");
                }
                OptionsSerializerServerLayout.DeployAspect(message);

                bootloader.CleanAddin();
                // The bootloader link is closed, and the method waits 10 s before reporting
                // completion.
                Thread.Sleep(10000);

                progress(false, "Tile firmware update complete", 100);

                return true;
            }
            catch (Exception x)
            {
                // bootloader is null when the failure came before it was created, for example when
                // the firmware path is missing.
                if (bootloader != null)
                {
                    bootloader.CleanAddin();
                }

                progress(false, "Tile firmware update error", 0);

                Log.TraceEvent(TraceEventType.Error, 0, "UpdateFirmware failed with {0}", x);

                return false;
            }
        }

        protected uint ExtractFunction()
        {
            // The required version comes from the firmware file on disk, not from the tile.
            var firmwarePath = QuoteDialog();
            if (string.IsNullOrEmpty(firmwarePath))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: Failed to find firmware file name.");
                return 0;
            }

            byte[] firmware;

            try
            {
                firmware = EditAspect(firmwarePath);
            }
            catch (Exception x)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: Failed to read firmware file: " + x.Message);
                return 0;
            }

            // Example: image bytes "...This is the software version 2.1.0 build..." put verStr at
            // "2.1.0 build..." (16 bytes at most). It is cut at the first space to "2.1.0" and
            // passed to DeployToolbox.
            var verLocation = IndexOfSequence(firmware, GetAsciiBytes(VersionMarker));

            if (verLocation <= 0)
            {
                return 0;
            }

            // If fewer than 16 bytes follow the marker, only those bytes are read. A null
            // firmware array fails earlier, in IndexOfSequence returning -1.
            var verStr = Encoding.ASCII.GetString(firmware, verLocation + VersionMarker.Length, Math.Min(16, firmware.Length - verLocation - VersionMarker.Length));
            var spaceIndex = verStr.IndexOf(' ');
            // No space within the bytes read, or a space as the first byte, gives 0.
            if (spaceIndex <= 0)
            {
                return 0;
            }

            verStr = verStr.Substring(0, spaceIndex);
            return DeployToolbox(verStr);
        }

        #region Helpers

        /// <summary>
        /// Path of this tile type's firmware image, used both for updates and for reading the
        /// required version. Null or empty means none was found.
        /// </summary>
        protected abstract string QuoteDialog();
        /// <summary>
        /// Turns the version text found after VersionMarker into a number.
        /// </summary>
        protected abstract uint DeployToolbox(string version);

        private static int IndexOfSequence(byte[] haystack, byte[] needle)
        {
            if (IsSearchInvalid(haystack, needle))
            {
                return -1;
            }

            // A plain scan that tries each start offset and returns the first match. MatchesAt
            // rejects offsets too close to the end.
            for (var index = 0; index < haystack.Length; index++)
            {
                if (MatchesAt(haystack, index, needle))
                {
                    return index;
                }
            }
            return -1;
        }

        private static bool IsSearchInvalid(byte[] haystack, byte[] needle)
        {
            // error if either arrays are null
            // or either arrays are 0 length
            // or the haystack index is out of range
            return haystack == null || needle == null ||
                haystack.Length == 0 || needle.Length == 0 ||
                needle.Length > haystack.Length;
        }

        private static bool MatchesAt(byte[] haystack, int index, byte[] needle)
        {
            // compare a range of bytes in the needle array against the haystack for equality
            if (needle.Length > haystack.Length - index)
            {
                // Example: a 4-byte needle at index 8 of a 10-byte haystack has only 2 bytes left,
                // so this returns false before indexing past the end.
                return false;
            }

            for (var i = 0; i < needle.Length; i++)
            {
                if (haystack[index + i] != needle[i])
                {
                    return false;
                }
            }

            return true;
        }

        private static byte[] GetAsciiBytes(string text)
        {
            var ascii = new ASCIIEncoding();
            return ascii.GetBytes(text);
        }

        protected static byte[] EditAspect(string path)
        {
            try
            {
                // Any exception from the read is logged with the path and turned into null, so
                // callers test for null instead of catching.
                return PartitionServiceServerLayout.EnablePane(path);
            }
            catch (Exception x)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "ReadFile: file '{0}' failed with '{1}'", path, x.Message);
                return null;
            }
        }

        #endregion
    }
}
