using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.UtilsLib;

namespace USBTiles
{
    using System.Security.Cryptography;
    using System.Text;
    using PRIRORA.FtdiComms;
    using PRIRORA.AssignerLib;
    using PRIRORA.TempestSerialProtocol;

    public abstract class ComponentTableStubLoader
    {
        private static readonly PRIRORA.Severity.SeverityTraceSource log = new PRIRORA.Severity.SeverityTraceSource("Tile", true);

        // Unique - Applied to every USBTile
        private readonly int tileId;             // USB Tile ID

        // Application constants (type - specific)
        private readonly PRIRORA.NetworkTypes.TileType tileType;              // USB Tile Type

        /// <summary>
        /// The manager object that owns this tile
        /// </summary>
        private readonly ConditionTypeStubLoader manager;


        // Data required to support tasks
        private readonly List<AssignerControl> tileOutputs = new List<AssignerControl>(); // USB Tile outputs

        // Configuration parameters
        private string serialNumber;                   // Serial Number
        private ToolbarScopeStubLoader device;                       // Main communication object to USB Tile
        private double multiplier1;                       // Channel 1 multiplier
        private double multiplier2;                       // Channel 2 multiplier
        private double multiplier3                       = 1.0;  // Channel 3 multiplier

        /// <summary>
        /// Set while the tile's messages are owned by another handler
        /// </summary>
        private bool isLocked;

        // Firmware version data
        private uint currentSwVersion;           // Current firmware version from tile
        private uint requiredSwVersion;          // Required firmware version
        private uint hardwareVersion;           // Hardware version

        private bool configurationMode = false;

        // Command codes sent to the tile
        private const byte CmdStartDownload = 10;
        private const byte CmdDownloadBlock = 11;
        private const byte CmdSaveFirmware = 12;
        private const byte CmdResetDevice = 15;
        private const byte CmdFlash = 27;
        private const byte CmdFaderMoveThreshold = 31;
        private const byte CmdBitmapIntensity = 38;

        // Response codes received from the tile
        private const byte RspVersion = 3;
        private const byte RspError = 4;
        private const byte RspReconnectRequired = 6;
        private const byte RspProgramError = 13;
        private const byte RspProgramDone = 14;

        #region Receiver / Transmitter queue and thread management (incl. transmitter thread)

        protected readonly object keywordsCount = new object();
        private readonly Queue<string> faderQueue = new Queue<string>();
        private readonly Queue<string> commandQueue = new Queue<string>();
        private readonly Dictionary<string, PluginTokenStubLoader> pendingCommands = new Dictionary<string, PluginTokenStubLoader>();
        private readonly object queueLock = new object();
        private readonly AutoResetEvent queueSignal = new AutoResetEvent(false);

        #endregion


        protected ComponentTableStubLoader(int id, PRIRORA.NetworkTypes.TileType type, ConditionTypeStubLoader tileManager, double channel1Multiplier = 1.0, double channel2Multiplier = 1.0, double channel3Multiplier = 1.0)
        {
            this.tileId = id;
            this.tileType = type;
            multiplier1 = channel1Multiplier;
            multiplier2 = channel2Multiplier;
            multiplier3 = channel3Multiplier;
            manager = tileManager;
            IsLocked = false;
        }


        protected bool IsLocked
        {
            get { return isLocked; }
            set { isLocked = value; }
        }


        /// <summary>
        /// Sends a command to the tile and waits for a reply carrying the same command code.
        /// If no such reply arrives within three seconds it returns null.
        /// </summary>
        /// <param name="tile">The USBTile device to make a request of.</param>
        /// <param name="command">The command code to send.</param>
        /// <returns>A ToolbarTree object, or null if no reply is received.</returns>
        protected static ToolbarTreeStubLoader AllocateOptions(ToolbarScopeStubLoader tile, byte command)
        {
            // Builds a command that carries only the code, with no payload.
            PluginTokenStubLoader usbCmd = PluginTokenStubLoader.ListMemory(command);
            usbCmd.SearchComponent();

            bool commandSent = tile.DisposeDirectory(usbCmd);
            // The command is released whether or not the send succeeded.
            PluginTokenStubLoader.SplitStub(usbCmd);

            if (!commandSent)
            {
                return null;
            }

            // Environment.TickCount wraps about every 49.7 days. The subtraction is done in int
            // arithmetic, so the elapsed time stays correct across the wrap.
            int startTime = Environment.TickCount;
            do
            {
                // Replies whose code differs from the command are read and dropped, so a message
                // that arrives during this wait never reaches ReceiverThread.
                ToolbarTreeStubLoader readMsg = tile.CloseNetwork(1);

                if (readMsg != null)
                {
                    if (readMsg.OpenActivator == command)
                    {
                        return readMsg;
                    }
                    ToolbarTreeStubLoader.SplitStub(readMsg);
                }

            } while ((Environment.TickCount - startTime) < 3000);   // timeout after three seconds

            log.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitForReply {0} timed out", command);

            return null;
        }


        /// <summary>
        /// Sends command 1 to the tile, waits for the reply, and checks the status code.
        /// </summary>
        /// <param name="tile">The USBTile device to make a request of.</param>
        /// <returns>True if a reply is received with a success code, or false if something goes wrong.</returns>
        public static bool ReplaceProject(ToolbarScopeStubLoader tile)
        {
            ToolbarTreeStubLoader readMsg = AllocateOptions(tile, 1);

            if (readMsg == null)
            {
                return false;
            }
            // Success means the status code equals SuccessStatus. No reply counts as failure.
            ushort statusCode = readMsg.SelectAction();
            ToolbarTreeStubLoader.SplitStub(readMsg);

            return statusCode == SuccessStatus;     // 0x1234 is success
        }

        /// <summary>
        /// Sends command 2 to the tile and returns the status code of the reply.
        /// </summary>
        /// <param name="tile">The USBTile device to make a request of.</param>
        /// <returns>The status code of the reply, or 0 if no reply is received.</returns>
        public static int TestOutline(ToolbarScopeStubLoader tile)
        {
            ToolbarTreeStubLoader readMsg = AllocateOptions(tile, 2);

            if (readMsg == null)
            {
                // A missing reply and a reply whose status is 0 both return 0, so the caller
                // cannot tell them apart.
                return 0;
            }
            ushort statusCode = readMsg.SelectAction();
            ToolbarTreeStubLoader.SplitStub(readMsg);

            return statusCode;
        }

        /// <summary>
        /// Sends command 5 to the tile.
        /// </summary>
        /// <param name="tile">The USBTile device to make a request of.</param>
        /// <returns>True if the tile replied to the command.</returns>
        public static bool EnableOptions(ToolbarScopeStubLoader tile)
        {
            ToolbarTreeStubLoader readMsg = AllocateOptions(tile, 5);

            if (readMsg == null)
            {
                return false;
            }
            ToolbarTreeStubLoader.SplitStub(readMsg);

            return true;
        }


        protected ConditionTypeStubLoader ExitClient
        {
            get { return manager; }
        }


        public uint CurrentSwVersion
        {
            get { return currentSwVersion; }
            private set { currentSwVersion = value; }
        }

        public uint RequiredSwVersion
        {
            get { return requiredSwVersion; }
            private set { requiredSwVersion = value; }
        }

        public uint HardwareVersion
        {
            get { return hardwareVersion; }
            private set { hardwareVersion = value; }
        }


        /// <summary>
        /// The local USB Tile ID
        /// </summary>
        public int BatchBuildRegistry
        {
            get { return tileId; }
        }

        /// <summary>
        /// The local USB Tile Type
        /// </summary>
        public PRIRORA.NetworkTypes.TileType AttachNode
        {
            get { return tileType; }
        }


        /// <summary>
        /// Sets up a newly connected tile. The versions are read first, and device is set last,
        /// which is what lets the receiver and transmitter threads begin using it.
        /// </summary>
        public virtual void PrintVector(ToolbarScopeStubLoader tile)
        {
            CurrentSwVersion = DisposeDatabase(tile);

            // This reads and searches the firmware file, so it does file I/O on every connect. It
            // returns 0 if the file or its version text can't be found.
            RequiredSwVersion = ReplaceNode();

            HardwareVersion = ToggleConfig(tile);

            serialNumber = tile.CheckMenuItem;
            device = tile;
        }


        private void Disconnect(string caller)
        {
            // Uses Error level so that every disconnect shows up in the log, including the
            // expected one during a firmware update.
            log.TraceEvent(TraceEventType.Error, 0, "Disconnect() called by {0} for Tile ID 0x{1:x4}", caller, tileId);

            try
            {
                // If the close throws, the error is logged and the local state is cleared anyway.
                // That way device is always null afterwards.
                device?.RebuildImage();
            }
            catch (Exception ex)
            {
                log.TraceEvent(TraceEventType.Error, 0, "Disconnect failed with {0}", ex);
            }

            device = null;
            serialNumber = null;
            CurrentSwVersion = 0;
            HardwareVersion = 0;

            // The manager is notified after the state is cleared, so the tile already reports
            // itself as disconnected (AllocatePath returns false).
            manager.AllocateOptions();
            manager.OrderLine();
        }

        public bool AllocatePath() => device != null;

        protected ToolbarScopeStubLoader OpenBuilder => device;

        public string UpdatePane => serialNumber;

        public bool ConfigurationMode
        {
            get { return configurationMode; }

            private set { configurationMode = value; }
        }

        /// <summary>
        /// Sets the configuration mode and passes it on to the tile.
        /// </summary>
        public void AttachOutline(bool enabled)
        {
            ConfigurationMode = enabled;

            GenerateReference(ConfigurationMode);
        }

        protected virtual void GenerateReference(bool enabled)
        { }




        /// <summary>
        /// Keeps channel multipliers in the range 0.0 to 1.0. For example, 1.7 becomes 1.0 and -0.2
        /// becomes 0.0. The constructor stores its values without clamping.
        /// </summary>
        private static double Clamp(double value)
        {
            if (value > 1.0)
            {
                return 1.0;
            }

            if (value < 0.0)
            {
                return 0.0;
            }

            return value;
        }

        private void ApplyIntensity()
        {
            // A negative surface intensity means there is no value to apply. The channel
            // multiplier is still stored, but nothing is sent to the tile.
            int surfaceIntensity = ConditionTypeStubLoader.Instance.SurfaceIntensity;

            if (surfaceIntensity < 0)
            {
                return;
            }

            // Every multiplier change sends the whole surface intensity to the tile again. The
            // subclass applies the multipliers inside EditSelection.
            EditSelection((ushort) surfaceIntensity);
        }

        public double UncheckSolution
        {
            get { return multiplier1; }
            set
            {
                multiplier1 = Clamp(value);
                ApplyIntensity();
            }
        }

        public double ExtractPlugin
        {
            get { return multiplier2; }
            set
            {
                multiplier2 = Clamp(value);

                ApplyIntensity();
            }
        }

        /// <summary>
        /// The third channel multiplier.
        /// </summary>
        public double UpdateAssembly
        {
            get { return multiplier3; }
            set
            {
                multiplier3 = Clamp(value);
                ApplyIntensity();
            }
        }


        private void HandleProgramResult(ToolbarTreeStubLoader message)
        {
            if (message.OpenActivator == RspProgramDone)
            {
                log.TraceEvent(TraceEventType.Information, 0, "Tile 0x{0:x4} Program done", tileId);
            }

            if (message.OpenActivator == RspProgramError)
            {
                log.TraceEvent(TraceEventType.Error, 0, "Tile 0x{0:x4} Program error", tileId);
            }
        }

        private void HandleErrorMessage(ToolbarTreeStubLoader message)
        {
            ushort statusCode = message.SelectAction();
            string errorMessage = "unknown";
            switch (statusCode)
            {
                case 404:
                    errorMessage = "Invalid USB Command";
                    break;

                case 405:
                    errorMessage = "Invalid RGB LED Number";
                    break;

                case 406:
                    errorMessage = "Invalid Mono LED Number";
                    break;

                case 407:
                    errorMessage = "Invalid Display Number";
                    break;

                case 408:
                    errorMessage = "Invalid Fader Number";
                    break;

                case 409:
                    errorMessage = "Invalid Page Number";
                    break;

                case 410:
                    errorMessage = "Cannot Open Flash Device";
                    break;

                case 411:
                    errorMessage = "Cannot Get Flash Info";
                    break;

                case 412:
                    errorMessage = "Program Error";
                    break;

                case 413:
                    errorMessage = "Rx Packet Error";
                    break;
            }
            log.TraceEvent(TraceEventType.Error, 0, "Message from tile 0x{0:x4}: Error code {1}, string '{2}'", tileId, statusCode, errorMessage);
        }

        private void HandleReconnectRequired()
        {
            log.TraceEvent(TraceEventType.Error, 0, "Reconnect required message received from tile 0x{0:x4}.", tileId);
            Disconnect("Reconnect Required");
            // Disconnect already calls OrderLine on the owning manager. This second call goes to
            // the shared Instance, which may or may not be that same manager.
            ConditionTypeStubLoader.Instance.OrderLine();
        }

        private void HandleVersionMessage(ToolbarTreeStubLoader message)
        {
            Console.WriteLine("Tile: Type {0} ID 0x{1:x4} Firmware Version Current {2} Required {3}", tileType, tileId, message.CloneDevice(), RequiredSwVersion);
        }

        public void CleanOptions()
        {
            // Starts the receiver and transmitter threads. Both run forever as background threads,
            // so they don't keep the process alive. Calling this twice starts a second pair on the
            // same queues.
            Thread t = new Thread(ReceiverThread)
            {
                IsBackground = true,
                Name = string.Format($"USB Tile 0x{BatchBuildRegistry:x4} Receiver Thread")
            };
            t.Start();
            StoreEventArgsStubLoader.QuoteOptions(t);

            t = new Thread(TransmitterThread)
            {
                IsBackground = true,
                Name = string.Format($"USB Tile 0x{BatchBuildRegistry:x4} Transmitter Thread")
            };
            t.Start();
            StoreEventArgsStubLoader.QuoteOptions(t);
        }

        /// <summary>
        /// Called from the ReceiverThread * * BEFORE the message is handled! * * for any message received.
        /// Return true to "take ownership" of the message while the tile is locked, or false to pass it to the "normal" message handler.
        /// </summary>
        /// <param name="command">The received message code.</param>
        /// <returns>True to "take ownership" of the message, or false to pass it to the "normal" message handler.</returns>
        protected virtual bool ClearNetwork(byte command)
        {
            return false;
        }

        private void ReceiverThread()
        {
            StoreEventArgsStubLoader.QuoteOptions();

            while (true)
            {
                try
                {
                    if (device == null)
                    {
                        // Waits while there is no connected tile and checks again every three
                        // seconds.
                        Thread.Sleep(3000);
                        continue;
                    }
                    ToolbarTreeStubLoader readMsg = device.CloseNetwork(0);

                    // A null read is treated as a lost connection. Disconnect clears device, so
                    // the loop then sleeps until a new device is set through PrintVector.
                    if (readMsg == null)
                    {
                        Disconnect("Receiver");
                        continue;
                    }

                    long receiveTimerStart = Stopwatch.GetTimestamp();

                    // The override sees every message first. Its claim counts only while IsLocked
                    // is set. When the tile is unlocked, the message still goes to normal handling
                    // even if the override returned true.
                    bool messageHandled = ClearNetwork(readMsg.OpenActivator);

                    if (!IsLocked || !messageHandled)
                    {
                        // The tile subclass gets the message before the built-in response codes.
                        // Only messages it does not handle reach the switch.
                        if (OrderIcon(readMsg) == false)
                        {
                            switch (readMsg.OpenActivator)
                            {
                                case RspVersion:
                                    HandleVersionMessage(readMsg);
                                    break;

                                case RspProgramDone:
                                    HandleProgramResult(readMsg);
                                    break;

                                case RspProgramError:
                                    HandleProgramResult(readMsg);
                                    break;

                                case RspError:
                                    HandleErrorMessage(readMsg);
                                    break;

                                case RspReconnectRequired:
                                    HandleReconnectRequired();
                                    break;

                                default:
                                    log.TraceEvent(TraceEventType.Error, 0, "Unhandled message: {0}", readMsg.OpenActivator);
                                    break;
                            }
                        }
                    }

                    long receiveTimerEnd = Stopwatch.GetTimestamp();

                    // The message is released only after the timing check. The debug text below
                    // uses only the message code, which is copied before the release.
                    byte receivedCode = readMsg.OpenActivator;
                    ToolbarTreeStubLoader.SplitStub(readMsg);

                    // Slow handling is reported only in development mode, when processing takes
                    // more than 40 units as measured by ConnectWindow.
                    if (PRIRORA.UtilsLib.ProcessUtil.IsInDevelopmentMode && Utils.ConnectionScopeStubLoader.ConnectWindow(receiveTimerEnd - receiveTimerStart) > 40.0)
                    {
                        StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new PRIRORA.NetworkTypes.DebugErrorMsgEventArgs(string.Format("USB RX took {0} to process {1}", Utils.ConnectionScopeStubLoader.ConnectWindow(receiveTimerEnd - receiveTimerStart), receivedCode), 15));
                    }
                }
                catch (Exception ex)
                {
                    log.TraceEvent(TraceEventType.Error, 0, "Tile: ReceiverThread: Unhandled exception: {0}", ex);
                }
            }
            // ReSharper disable once FunctionNeverReturns
        }

        public void SavePage(string key, PluginTokenStubLoader command, bool lowPriority = false)
        {
            // Queue spec key/command
            lock (queueLock)
            {
                // Commands are coalesced by key. A newer command replaces the pending one, and the
                // old command is released without being sent. The key stays in its original queue,
                // and at its original position, even if lowPriority differs this time.
                if (pendingCommands.ContainsKey(key))
                {
                    PluginTokenStubLoader.SplitStub(pendingCommands[key]);
                }
                else
                {
                    if (lowPriority)
                    {
                        commandQueue.Enqueue(key);
                    }
                    else
                    {
                        faderQueue.Enqueue(key);
                    }
                }
                // Keys are queued only once, and this dictionary holds the latest command for each
                // key. When a key is dequeued, its entry is removed. So every queued key has
                // exactly one entry.
                pendingCommands[key] = command;
            }

            // Notify transmitter thread
            queueSignal.Set();
        }

        private void Transmit(PluginTokenStubLoader command)
        {
            if (device != null)
            {
                try
                {
                    // A failed send disconnects the tile. The caller still releases the command.
                    if (!device.DisposeDirectory(command))
                    {
                        Disconnect("Transmitter");
                    }
                }
                catch (Exception ex)
                {
                    log.TraceEvent(TraceEventType.Error, 0, "Tile: TransmitterThread: Unhandled exception: {0}", ex);
                }
            }
        }

        private void TransmitterThread()
        {
            StoreEventArgsStubLoader.QuoteOptions();

            while (true)
            {
                int count1, count2;
                // The counts are taken as a snapshot. Keys added after this point wait for the
                // next pass, which limits how long one pass can run.
                lock (queueLock)
                {
                    count1 = faderQueue.Count;
                    count2 = commandQueue.Count;
                }

                // Wait if queues are empty
                if (count1 + count2 == 0)
                {
                    queueSignal.WaitOne();
                    continue;
                }

                // Send fader moves first
                for (int x = 0; x < count1; x++)
                {
                    string key;
                    PluginTokenStubLoader usbCmd;
                    lock (queueLock)
                    {
                        key = faderQueue.Dequeue();
                        usbCmd = pendingCommands[key];
                        pendingCommands.Remove(key);
                    }
                    Transmit(usbCmd);
                    PluginTokenStubLoader.SplitStub(usbCmd);
                }

                // Then other commands
                if (count2 > 0)
                {
                    string key;
                    PluginTokenStubLoader usbCmd;
                    lock (queueLock)
                    {
                        key = commandQueue.Dequeue();
                        usbCmd = pendingCommands[key];
                        pendingCommands.Remove(key);
                    }
                    Transmit(usbCmd);
                    PluginTokenStubLoader.SplitStub(usbCmd);
                }
            }
            // ReSharper disable once FunctionNeverReturns
        }


        protected void SortTextFile(ushort intensity)
        {
            PluginTokenStubLoader usbCmd = PluginTokenStubLoader.ListMemory(CmdBitmapIntensity);
            usbCmd.DetachBitmap(intensity);
            usbCmd.SearchComponent();
            // A fixed key means that only the latest intensity waits in the queue. Earlier unsent
            // values are replaced.
            SavePage("TileBitmapIntensity", usbCmd);
        }


        public virtual void OpenPage(ushort menu)
        {}


        /// <summary>
        /// Sends the fader move threshold to the tile.
        /// </summary>
        internal void FreeDevice()
        {
            PluginTokenStubLoader usbCmd = PluginTokenStubLoader.ListMemory(CmdFaderMoveThreshold);
            // The threshold value is cast to ushort as it is placed in the command.
            usbCmd.DetachBitmap((ushort) QueueProviderStubLoader.keywordsCount);
            usbCmd.SearchComponent();
            SavePage("TileFaderMoveThreshold", usbCmd);
        }


        /// <summary>
        /// Sends a flash command for the given channel to the tile.
        /// </summary>
        /// <param name="channel">Indicates the channel (0-based)</param>
        public void CopyReference(byte channel)
        {
            PluginTokenStubLoader usbCmd = PluginTokenStubLoader.ListMemory(CmdFlash);
            usbCmd.OrderLine(channel);
            usbCmd.SearchComponent();
            // All channels share the single "TileFlash" key. If a flash for one channel is still
            // pending, a new flash for another channel replaces it.
            SavePage("TileFlash", usbCmd);
        }


        /// <summary>
        /// The first step in sending tile values to the server is to allocate a TileValueEventArgs
        /// object from the tile. This step is because the specific tile object will know best how
        /// to encode the data bits from the tile, and inherits much of this from the TileValueEventArgs
        /// class.
        /// </summary>
        /// <returns>The data object to send.</returns>
        public PRIRORA.NetworkTypes.TileValueEventArgs AddResource()
        {
            PRIRORA.NetworkTypes.TileValueEventArgs valueMsg = SelectDirectory();

            NavigateDomain(valueMsg);

            return valueMsg;
        }

        /// <summary>
        /// Get the TileValueEventArgs object from the tile. This method should be overridden by tiles who
        /// wish to implement custom data objects.
        /// </summary>
        /// <returns>The data object from the tile.</returns>
        protected virtual PRIRORA.NetworkTypes.TileValueEventArgs SelectDirectory()
        {
            return new PRIRORA.NetworkTypes.TileValueEventArgs();
        }

        /// <summary>
        /// Adds the controls associated with this tile to the data object.
        /// </summary>
        /// <param name="valueMsg">The data object to meld with.</param>
        protected virtual void NavigateDomain(PRIRORA.NetworkTypes.TileValueEventArgs valueMsg)
        {
            // Subclasses that override this should call the base method so that the id, type and
            // controls are filled in.
            valueMsg.TileId = tileId;
            valueMsg.TileType = tileType;

            // A new control list is built on each call, in the order the outputs were added.
            valueMsg.ControlList = new List<PRIRORA.NetworkTypes.ControlId>();
            foreach (AssignerControl tileOutput in tileOutputs)
            {
                valueMsg.ControlList.Add(tileOutput.Id);
            }
        }

        /// <summary>
        /// Adds an output control to this tile.
        /// </summary>
        /// <param name="control"></param>
        public void SortWindow(AssignerControl control)
        {
            tileOutputs.Add(control);
        }


        /// <summary>
        /// Prints out the USB Tile ID and the attached USB Tile Control IDs.
        /// </summary>
        public void ReplaceMenuItem()
        {
            Console.WriteLine();
            Console.WriteLine("Tile Id 0x{0:x4}", tileId);
            foreach (AssignerControl control in tileOutputs)
            {
                Console.WriteLine("  {0}", control);
            }
            Console.WriteLine();
        }

        public bool AttachPath(Action<bool, string, int> progress)
        {
            ToolbarScopeStubLoader readUsb = null;

            try
            {
                string firmwareFile = AllocateToolbox();
                if (string.IsNullOrEmpty(firmwareFile))
                {
                    throw new Exception("Could not get tile firmware file name.");
                }

                byte[] fileBytes = BuildServer(firmwareFile);
                if (fileBytes == null)
                {
                    throw new Exception("Could not read tile firmware file.");
                }

                int remainingBytes = fileBytes.Length;
                int startByte = 0;
                int blockNum = 0;
                // Number of 128-byte blocks, rounded up: a 300-byte file gives (300 + 127) / 128 =
                // 3 blocks (128, 128, 44).
                int numBlocks = (remainingBytes + 128 - 1) / 128;

                progress(true, "Updating tile firmware", 0);

                string deviceSerial = device.CheckMenuItem;

                // The tile's serial number is read before Disconnect, because Disconnect sets
                // device to null and clears serialNumber.
                Disconnect("Update"); // Disconnect local handles

                Thread.Sleep(7000);

                // The update opens its own connection by serial number instead of using the shared
                // device, so the receiver and transmitter threads, which skip work while device is
                // null, don't read or send on it during the update.
                readUsb = new ToolbarScopeStubLoader(deviceSerial, new FtdiCommsDriver());

                if (!readUsb.QuoteSymbol())
                {
                    throw new Exception(string.Format("Update failed to open connection to tile with serial {0}", deviceSerial));
                }

                log.TraceEvent(TraceEventType.Verbose, 0, "Updating tile with device ID {0}", readUsb.CheckMenuItem);

                progress(true, "Sending tile firmware", 25);

                // Send "Start Download" Command
                PluginTokenStubLoader cmd = PluginTokenStubLoader.ListMemory(CmdStartDownload);
                cmd.SearchComponent();
                if (!readUsb.DisposeDirectory(cmd))
                {
                    PluginTokenStubLoader.SplitStub(cmd);
                    throw new Exception(string.Format("Unable to send start firmware download command to tile with device ID {0}", readUsb.CheckMenuItem));
                }

                PluginTokenStubLoader.SplitStub(cmd);

                while (remainingBytes > 0)
                {
                    cmd = PluginTokenStubLoader.ListMemory(CmdDownloadBlock); // Send next downloader block command
                    // Each block carries at most 128 bytes. Only the last block can be shorter,
                    // and it holds whatever remains.
                    int bytesToRead = (remainingBytes < 128) ? remainingBytes : 128;
                    // Each block command carries the block's byte offset, then its length, then
                    // the data bytes. The offset advances by the length on every pass.
                    cmd.RebuildConfig(startByte);
                    cmd.RebuildConfig(bytesToRead);

                    for (int x = 0; x < bytesToRead; x++)
                    {
                        cmd.OrderLine(fileBytes[startByte]);
                        startByte++;
                        remainingBytes--;
                    }
                    cmd.SearchComponent();

                    if (!readUsb.DisposeDirectory(cmd))
                    {
                        PluginTokenStubLoader.SplitStub(cmd);
                        throw new Exception(string.Format("Unable to send firmware block {0} of {1} to tile with device ID {2}", blockNum, numBlocks, readUsb.CheckMenuItem));
                    }
                    PluginTokenStubLoader.SplitStub(cmd);
                    blockNum++;
                }

                progress(true, "Processing tile firmware", 50);

                // Send "Hash and Save Bin" Command
                cmd = PluginTokenStubLoader.ListMemory(CmdSaveFirmware);
                // The save command carries the total file length and then the 16-byte MD5 hash of
                // the whole file, so the tile can check the image it received.
                cmd.RebuildConfig(fileBytes.Length);

                MD5 md5 = MD5.Create();

                byte[] hash = md5.ComputeHash(fileBytes);
                foreach (byte t in hash)
                {
                    cmd.OrderLine(t);
                }
                cmd.SearchComponent();

                if (!readUsb.DisposeDirectory(cmd))
                {
                    PluginTokenStubLoader.SplitStub(cmd);
                    throw new Exception(string.Format("Unable to send save firmware command to tile with device ID {0}.", readUsb.CheckMenuItem));
                }
                PluginTokenStubLoader.SplitStub(cmd);

                // Gives the tile time to act on the save command before the code starts polling
                // for its reply.
                Thread.Sleep(1000);

                // wait for program done, program error or error
                List<byte> expectedValues = new List<byte>()
                {
                    RspProgramDone,
                    RspProgramError,
                    RspError
                };
                int startTime = Environment.TickCount;
                ToolbarTreeStubLoader readMsg = null;
                do
                {
                    // Messages that are not among the expected codes are read and discarded while
                    // waiting.
                    if (readMsg != null)
                    {
                        ToolbarTreeStubLoader.SplitStub(readMsg);
                    }
                    readMsg = readUsb.CloseNetwork(1);
                    if (readMsg != null)
                    {
                        if (expectedValues.Contains(readMsg.OpenActivator))
                        {
                            break;
                        }
                    }
                } while ((Environment.TickCount - startTime) < 60000);   // timeout after 60 seconds

                // When the wait times out, readMsg holds the last message read, which may be null
                // or an unexpected code. The default case logs an unexpected code. Either way, the
                // update goes on to reset the tile.
                if (readMsg != null)
                {
                    byte rspByte = readMsg.OpenActivator;
                    ToolbarTreeStubLoader.SplitStub(readMsg);

                    switch (rspByte)
                    {
                        case RspProgramDone:
                            log.TraceEvent(TraceEventType.Information, 0, "Updating tile {0} succeeded", readUsb.CheckMenuItem);
                            break;
                            
                        case RspError:
                        case RspProgramError:
                            log.TraceEvent(TraceEventType.Error, 0, "Error updating tile {0}", readUsb.CheckMenuItem);
                            break;

                        default:
                            log.TraceEvent(TraceEventType.Error, 0, "Unable to verify receipt of save firmware command to tile {0}", readUsb.CheckMenuItem);
                            break;
                            
                    }
                }

                progress(true, "Restarting tile firmware", 75);
                log.TraceEvent(TraceEventType.Information, 0, "Rebooting tile {0}", readUsb.CheckMenuItem);

                // Send "Reset Device" Command
                cmd = PluginTokenStubLoader.ListMemory(CmdResetDevice);
                cmd.SearchComponent();
                if (!readUsb.DisposeDirectory(cmd))
                {
                    PluginTokenStubLoader.SplitStub(cmd);
                    throw new Exception(string.Format("Unable to reboot tile with device ID {0}", readUsb.CheckMenuItem));
                }

                PluginTokenStubLoader.SplitStub(cmd);

                // The connection is closed once the reset command is sent. The following sleep
                // gives the tile time to reboot before completion is reported.
                readUsb.RebuildImage();

                Thread.Sleep(10000);
                progress(false, "Tile firmware update complete", 100);
            }
            catch (Exception ex)
            {
                // Any failure closes the private connection, if one was opened, and reports
                // progress 0. The shared device stays disconnected, because Disconnect has already
                // run.
                readUsb?.RebuildImage();

                progress(false, "Tile firmware update error", 0);
                log.TraceEvent(TraceEventType.Error, 0, "UpdateFirmware failed with {0}", ex);
                return false;
            }

            return true;
        }


        protected uint ReplaceNode()
        {
            string firmwareFilePath = AllocateToolbox();
            if (string.IsNullOrEmpty(firmwareFilePath))
            {
                log.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: Failed to find firmware file name.");
                return 0;
            }

            byte[] bytes;
            try
            {
                bytes = BuildServer(firmwareFilePath);
            }
            catch (Exception ex)
            {
                log.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: Failed to read firmware file: " + ex.Message);
                return 0;
            }

            // Looks for the first copy of the ASCII version marker in the firmware image.
            int indexOfVersionString = IndexOf(bytes, ToAsciiBytes(VersionText));

            // A match at offset 0 is also treated as not found.
            if (indexOfVersionString <= 0)
            {
                return 0;
            }

            // The version is taken from the 16 ASCII bytes just after the marker, up to the first
            // space. For example, "2.14 build..." gives "2.14". If no space appears within those
            // 16 bytes, the result is 0. If fewer than 16 bytes follow the marker, only those
            // bytes are read.
            string requiredSwVersionString = Encoding.ASCII.GetString(bytes, indexOfVersionString + VersionText.Length, Math.Min(16, bytes.Length - indexOfVersionString - VersionText.Length));
            int endOfFirstWord = requiredSwVersionString.IndexOf(' ');
            if (endOfFirstWord <= 0)
            {
                return 0;
            }

            requiredSwVersionString = requiredSwVersionString.Substring(0, endOfFirstWord);

            return DisposePane(requiredSwVersionString);
        }


        private static int IndexOf(byte[] data, byte[] pattern)
        {
            if (IsInvalidSearch(data, pattern))
            {
                return -1;
            }

            // This is a plain forward scan. MatchesAt rejects any start point that leaves too few
            // bytes for the whole pattern.
            for (int b = 0; b < data.Length; b++)
            {
                if (MatchesAt(data, b, pattern))
                {
                    return b;
                }
            }

            return -1;
        }


        private static bool IsInvalidSearch(byte[] data, byte[] pattern)
        {
            return (data == null) || (pattern == null) || (data.Length == 0) || (pattern.Length == 0) ||
                   (pattern.Length > data.Length);
        }


        private static bool MatchesAt(byte[] data, int start, byte[] pattern)
        {
            if (pattern.Length > (data.Length - start))
            {
                return false;
            }

            for (int matchCount = 0; matchCount < pattern.Length; matchCount++)
            {
                if (data[start + matchCount] != pattern[matchCount])
                {
                    return false;
                }
            }

            return true;
        }


        private static byte[] ToAsciiBytes(string text)
        {
            ASCIIEncoding encoder = new ASCIIEncoding();

            return encoder.GetBytes(text);
        }


        protected static byte[] BuildServer(string path)
        {
            try
            {
                // Any read failure is logged and returned as null, so callers check for null
                // rather than catching an exception.
                return DatabaseTableStubLoader.ConnectWindow(path);
            }
            catch (Exception ex)
            {
                log.TraceEvent(TraceEventType.Error, 0, "ReadFile: file '{0}' failed with '{1}'", path, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Subclasses for individual tiles must override this method.
        /// </summary>
        /// <param name="tile">The tile device</param>
        protected abstract uint DisposeDatabase(ToolbarScopeStubLoader tile);

        /// <summary>
        /// Subclasses for individual tiles must override this method.
        /// </summary>
        /// <param name="tile">The tile device</param>
        protected abstract uint ToggleConfig(ToolbarScopeStubLoader tile);

        /// <summary>
        /// Subclasses for individual tiles must override this method.
        /// </summary>
        public abstract void RebuildToolbar();

        /// <summary>
        /// Subclasses for individual tiles handle received messages here. Returns true if the message was handled.
        /// </summary>
        protected abstract bool OrderIcon(ToolbarTreeStubLoader message);

        /// <summary>
        /// Applies the surface intensity to the tile.
        /// </summary>
        /// <param name="value">The intensity value.</param>
        public abstract void EditSelection(ushort value);

        /// <summary>
        /// Subclasses for individual tiles must override this method.
        /// </summary>
        /// <param name="link">Flag for outputs to link/unlink.</param>
        public abstract void SplitBuilder(bool link);

        /// <summary>
        /// Enables connected tile output addresses.
        /// </summary>
        /// <param name="linked">Flag indicating if the tile addresses have been linked to an address resolver.</param>
        public abstract void EnableResource(bool linked);

        /// <summary>
        /// Disables connected tile output addresses
        /// </summary>
        /// <param name="linked">Flag indicating if the tile addresses have been linked to an address resolver. Default => false.</param>
        public abstract void DeleteAssembly(bool linked = false);

        /// <summary>
        /// Subclasses for individual tiles must override this method.
        /// </summary>
        /// <returns>The firmware file name.</returns>
        protected abstract string AllocateToolbox();

        /// <summary>
        /// Subclasses for individual tiles must override this method.
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        protected abstract uint DisposePane(string version);


        /// <summary>
        /// Text for versioning.
        /// </summary>
        private const string VersionText = "This is the software version ";



        /// <summary>
        /// Status code for success.
        /// </summary>
        private const ushort SuccessStatus = 0x1234;

        public enum DatabaseConverterStubLoader
        {
            urlList = 0,
            cancelInitialized,
            parentVersion,
            childUrl
        }
    }
}
