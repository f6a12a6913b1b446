/*
 * Finds USB KVM cards through an FTDI driver wrapper and keeps one manager object per card serial.
 * It also exposes console commands and assigner functions that push KVM function, GPIO and
 * connection state to those cards. OpenPluginAndTestStream stores the driver, starts a background
 * scan thread and subscribes to device-change events. A qualifying device event calls
 * ReduceConnectionAndTestStream, which sets a restart flag and signals the wake event so the loop
 * scans again at once. Each scan filters devices by description, opens and starts a connection for
 * any serial that has no live connection, and attaches it to the existing or a newly added card
 * object. It then republishes the card list through MenuItemSerializerRegistryTree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FTD2XX_NET;
using PRIRORA.FtdiComms;
using PRIRORA.CmdInterp;
using PRIRORA.SerialFramework;
using PRIRORA.TempestSerialProtocol;
using System.Diagnostics;
using System.Management;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace KvmCard
{
    /// <summary>
    /// Assigner control that publishes the serial numbers of the known KVM cards as one list value.
    /// </summary>
    class MenuItemSerializerRegistryTree : AssignerControl
    {
        #region Member Fields

        /// <summary>
        /// Stays false until Prepare runs, so ConnectAssistant calls made by the scan thread before
        /// then send nothing.
        /// </summary>
        private bool optionsEnabled;

        #endregion

        #region Constructors

        public MenuItemSerializerRegistryTree()
            : base("Kvm Card Information", AssignerRegularity.IdenticalRegularity, AssignerRegularityHelper.Min(AssignerRegularity.IdenticalRegularity), 0)
        {
        }

        #endregion Constructors

        public override void Display(ValueEventArgs e)
        {
            //No-op for now
        }

        /// <summary>
        /// Enables publishing and immediately sends the current card list, so a freshly prepared
        /// control sees cards that were found earlier.
        /// </summary>
        public override void Prepare(PrepareEventArgs e)
        {
            optionsEnabled = true;
            ConnectAssistant();
        }

        /// <summary>
        /// Builds one KvmCardValueEventArgs per card known to the manager, carrying only its
        /// serial, and sends them together. It is called from Prepare and again after each card is
        /// started by the scan thread.
        /// </summary>
        public void ConnectAssistant()
        {
            if (optionsEnabled)
            {
                List<KvmCardValueEventArgs> cards = new List<KvmCardValueEventArgs>();
                // Enumerates the snapshot copy returned by the property, so cards added
                // concurrently by the scan thread cannot invalidate this loop.
                foreach (NodeEditorRegistryTree card in Singleton<FunctionHelperRegistryTree>.Instance.UnregisterRegistryAndTestStream)
                {
                    cards.Add(new KvmCardValueEventArgs { Serial = card.Serial });
                }

                var cardList = new KvmCardListValueEventArgs { KvmCardList = cards };
                Send(cardList);
            }
        }
    }

    //--------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------

    public class FunctionHelperRegistryTree : Singleton<FunctionHelperRegistryTree>
    {
        #region Member Fields

        /// <summary>
        /// Only FTDI devices whose description equals this string exactly (ordinal, case-sensitive)
        /// are treated as KVM cards; every other device is skipped.
        /// </summary>
        private const string KvmCardDescription = @"PRIRORA D122 KVM";

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(@"KvmCardManager", true);

        //Our instance of the FTD2XX driver library
        private ActivatorSetRegistryTree ftdi;

        //Indicates that we should restart our online device search
        private bool restartSearch;

        /// <summary>
        /// Shared device watcher; its change events are turned into immediate rescans through
        /// OnDeviceChanged.
        /// </summary>
        private readonly PartitionListStubLoader deviceWatcher = Singleton<PartitionListStubLoader>.Instance;

        //The list of driver phyiscal layer access cards we have present in the system
        private readonly object cardsLock = new Object();
        /// <summary>
        /// Holds at most one entry per serial, because a card is added only when no entry with that
        /// serial exists. Entries are only ever added here, never removed; a card that loses its
        /// connection is reconnected to the same object.
        /// </summary>
        private readonly List<NodeEditorRegistryTree> kvmCards = new List<NodeEditorRegistryTree>();
        /// <summary>
        /// Accumulates every GPO setting made through the SetGpo command; the whole collection is
        /// pushed to each card on every change.
        /// </summary>
        private readonly GpioCollection gpios = new GpioCollection();

        //Used by the thread to wait for wakup events
        private readonly EventWaitHandle wakeEvent = new AutoResetEvent(false);

        internal ControlDictionaryRegistryTree KvmConnectionsAssignerFunction { get; private set; }
        internal GroupServiceRegistryTree KvmControlAssignerFunction { get; private set; }
        internal SolutionTableRegistryTree PrimaryScreenPositionAssignerFunction { get; private set; }
        internal SolutionTableRegistryTree SecondaryScreenPositionAssignerFunction { get; private set; }
        internal MenuItemSerializerRegistryTree KvmCardInformationAssignerControl { get; private set; }
        internal BuilderInvokerRegistryTree KvmCardFirmwareUpdater { get; private set; }

        /// <summary>
        /// Returns a copy taken under cardsLock, so callers can enumerate it while the scan thread
        /// adds cards.
        /// </summary>
        public IEnumerable<NodeEditorRegistryTree> UnregisterRegistryAndTestStream
        {
            get
            {
                lock (cardsLock)
                    return new List<NodeEditorRegistryTree>(kvmCards);
            }
        }

        #endregion Member Fields

        #region Constructors

        /// <summary>
        /// Creates the assigner functions and controls and registers the console commands. The
        /// primary and secondary screen-position functions differ only in index, 0 and 1.
        /// </summary>
        public FunctionHelperRegistryTree()
        {
            KvmControlAssignerFunction = new GroupServiceRegistryTree(this);
            PrimaryScreenPositionAssignerFunction = 
                new SolutionTableRegistryTree(AssignerRegularityHelper.ToRegular(AssignerRegularity.ObjectRegularity, 0));
            SecondaryScreenPositionAssignerFunction =
                new SolutionTableRegistryTree(AssignerRegularityHelper.ToRegular(AssignerRegularity.ObjectRegularity, 1));
            KvmConnectionsAssignerFunction = new ControlDictionaryRegistryTree();

            KvmCardInformationAssignerControl = new MenuItemSerializerRegistryTree();
            // Registers the information control by name so it can be reached through the assigner
            // as a manual, special-location control.
            Assigner.TheAssigner.AssignByName(KvmCardInformationAssignerControl.Id, 
                AssignerControlLocation.Manual, "Kvm Card Information", AssignerRegularity.CallAllRegularity, 
                AssignerRegularityHelper.Min(AssignerRegularity.CallAllRegularity), 
                0, AssignerFunctionLocation.Special);

            // This control is never kept in a field; it lives on through its registration and the
            // DisplayChanged subscription, which routes server proxy lists to
            // OnKvmCardProxyInformationChanged.
            var proxyInformationControl = new EventAssignerControl("Kvm Card Proxy Information", AssignerRegularity.IdenticalRegularity, AssignerRegularityHelper.Min(AssignerRegularity.IdenticalRegularity), 0);
            proxyInformationControl.DisplayChanged += OnKvmCardProxyInformationChanged;
            Assigner.TheAssigner.AssignByName(proxyInformationControl.Id, 
                AssignerControlLocation.Manual, "Kvm Card Proxy Information", AssignerRegularity.CallAllRegularity, 
                AssignerRegularityHelper.Min(AssignerRegularity.CallAllRegularity), 0, AssignerFunctionLocation.Special);

            KvmCardFirmwareUpdater = new BuilderInvokerRegistryTree();

            RegisterCommands();

            // The same flag gates OpenPluginAndTestStream, so when it is false no scan thread ever
            // starts. The warning is raised to Critical only when running on a console.
            if (!AssistantListRegistryTree.DetachBookmark)
            {
                TraceEventType tet = ProcessUtil.IsOnAConsole ? TraceEventType.Critical : TraceEventType.Information;
                SeverityTraces.SystemEventTrace.TraceEvent(tet, 0, "No FTDI driver detected. KVM cards will not be discovered.");
            }
        }

        #endregion Constructors

        /// <summary>
        /// For each serial in a proxy list from the server, finds the local card with that serial.
        /// When CheckMenuItem returns false, it calls HideMethod on it. Serials with no local card
        /// are ignored, and other value types are ignored entirely.
        /// </summary>
        private void OnKvmCardProxyInformationChanged(Object sender, ValueEventArgs e)
        {
            if (e is KvmCardProxyListValueEventArgs cardList)
            {
                traceSource.TraceInformation(@"Received KVM card proxy list from server.");
                foreach (var serial in cardList.KvmCardList)
                {
                    var existingTask = UnregisterRegistryAndTestStream.FirstOrDefault(card => card.Serial == serial.Serial);
                    if ((existingTask != null) && (!existingTask.CheckMenuItem()))
                    {
                        existingTask.HideMethod();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the driver for the scan thread. When the driver flag is false this only stores it
        /// and starts nothing.
        /// </summary>
        public void OpenPluginAndTestStream(ActivatorSetRegistryTree urlList)
        {
            ftdi = urlList;
            if (AssistantListRegistryTree.DetachBookmark)
            {

                // A background thread, so it does not keep the process alive on shutdown.
                var thread = new Thread((OpenKvmCardsThread))
                {
                    IsBackground = true,
                    Name = @"USB KVM Card Manager OpenKvmCardsThread"
                };
                StoreEventArgsStubLoader.QuoteOptions(thread);
                thread.Start();

                // Subscribes to device changes only after the thread is running, so an early event
                // just shortens the first wait.
                deviceWatcher.DisposeDriveAndTestStream(new PartitionListStubLoader.AssemblyFactoryStubLoader(OnDeviceChanged));
            }
        }

        /// <summary>
        /// The flag is set before the event so that the woken loop sees it and resets its back-off.
        /// AutoResetEvent collapses several Set calls made before the next wait into one wake.
        /// </summary>
        public void ReduceConnectionAndTestStream()
        {
            restartSearch = true;
            wakeEvent.Set();
        }

        private void OpenKvmCardsThread(object state)
        {
            StoreEventArgsStubLoader.QuoteOptions();

            // Counts scan passes since the last restart; it drives the back-off below. Passes are
            // counted whether they succeed or not.
            int badHardwareCount = 0;
            while (true)
            {
                // The first pass has no restart flag, so the count becomes 1 and the thread waits
                // 5 s unless woken first.
                if (restartSearch)
                {
                    restartSearch = false;
                    badHardwareCount = 0;
                    
                }
                else
                {
                    badHardwareCount++;
                }
                int scanDelay;

                // Example: passes 1 to 4 after a restart wait 5000 ms and pass 5 onwards waits
                // 30000 ms. After ReduceConnectionAndTestStream the count is 0 and the scan runs
                // with no wait.
                if (badHardwareCount == 0)
                    scanDelay = 0;
                else if (badHardwareCount < 5)
                    scanDelay = 5000;
                else
                    scanDelay = 30000;

                // A wake during this wait starts the scan early. Because the flag is checked
                // before the wait, the next pass then also runs with zero delay.
                wakeEvent.WaitOne(scanDelay); //Wait for someone to wake us.

                try
                {
                    // On a non-OK status the pass is abandoned and the loop continues, so the
                    // back-off still advances.
                    FTDI.FT_STATUS status = ftdi.DetachBookmark(out FTDI.FT_DEVICE_INFO_NODE[] devices);

                    if (status != FTDI.FT_STATUS.FT_OK)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, @"OpenKvmCardsThread: Failed to detect devices with {0}", status);
                        continue;
                    }

                    // Null entries in the device array are skipped along with devices of other
                    // descriptions.
                    foreach (var deviceInfo in devices)
                    {
                        //If deviceInfo is not null, make sure it is for a KVM card
                        if ((deviceInfo == null) || (deviceInfo.Description != KvmCardDescription))
                            continue;

                        string serial = deviceInfo.SerialNumber;
                        // A serial with a live connection is left alone. A known card whose
                        // Connection is null falls through and gets a new connection.
                        if (kvmCards.Any(card => card.Serial == serial && card.Connection != null))
                        {
                            traceSource.TraceEvent(TraceEventType.Verbose, 0, @"OpenKvmCardsThread: {0} already discovered and online", serial);
                        }
                        else
                        {
                            // A null result is retried on a later pass, since nothing marks the
                            // serial as failed.
                            ToolbarScopeStubLoader openDevice = OpenNewKvmCardConnection(serial);
                            if (openDevice == null)
                            {
                                traceSource.TraceEvent(TraceEventType.Information, 0, @"OpenKvmCardsThread: Failed to open FTDI connection to {0}", serial);
                                continue;
                            }

                            traceSource.TraceEvent(TraceEventType.Information, 0, @"OpenKvmCardsThread: Opened FTDI connection to {0}", serial);

                            // If the card cannot be started, the connection is passed to
                            // RebuildImage and the serial stays unconnected, so a later pass
                            // retries it.
                            if (!NodeEditorRegistryTree.ProcessSolution(openDevice))
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0, @"OpenKvmCardsThread: Failed to start KVM Card {0}", serial);
                                openDevice.RebuildImage();
                                continue;
                            }

                            traceSource.TraceEvent(TraceEventType.Information, 0, @"OpenKvmCardsThread: KVM card {0} started", serial);
                            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, @"OpenKvmCardsThread: KVM card {0} started", serial);

                            //Create a single instance of the manager object for this specific device
                            NodeEditorRegistryTree kvmCard = kvmCards.FirstOrDefault(card => card.Serial == serial) ?? AddKvmCard(serial);

                            //Listen the the KVM card so we can detect when the VNC card resets
                            kvmCard.ListMemory(openDevice, deviceInfo.Description);

                            // Republishes the full card list after each newly started card; it has
                            // no effect until the information control has been prepared.
                            KvmCardInformationAssignerControl.ConnectAssistant();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and the loop keeps scanning. When the process is
                    // configured to terminate on unhandled exceptions, it rethrows instead, which
                    // ends this thread.
                    traceSource.TraceEvent(TraceEventType.Error, 0, @"OpenKvmCardsThread: Exception: {0}", ex);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
            }
        }

        /// <summary>
        /// Returns an opened connection, or null after passing the failed connection to
        /// RebuildImage. Each call creates its own FtdiCommsDriver.
        /// </summary>
        private static ToolbarScopeStubLoader OpenNewKvmCardConnection(string serial)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, @"OpenNewKvmCardConnection " + serial);
            var newConnection = new ToolbarScopeStubLoader(serial, new FtdiCommsDriver());
            if (!newConnection.QuoteSymbol())
            {
                newConnection.RebuildImage();
                traceSource.TraceEvent(TraceEventType.Error, 0, @"OpenNewKvmCardConnection: Failed to open new connection " + serial);
                return null;
            }

            Thread.Sleep(1000); //Wait a moment for the new connection to reset

            newConnection.ProcessNetwork(); //Tell the card to ask for our product info

            return newConnection;
        }

        /// <summary>
        /// Adds under cardsLock so that snapshot readers never see the list mid-change.
        /// </summary>
        private NodeEditorRegistryTree AddKvmCard(string serial)
        {
            var newManager = new NodeEditorRegistryTree(serial);
            lock (cardsLock)
            {
                kvmCards.Add(newManager);
            }
            return newManager;
        }

        /// <summary>
        /// Only events the watcher classifies as GenerateEnvironmentAndTestStream trigger a rescan;
        /// all other device events are ignored.
        /// </summary>
        private void OnDeviceChanged(Object sender, EventArrivedEventArgs e)
        {
            if (deviceWatcher.RegisterAspectAndTestStream(e) != PartitionListStubLoader.WindowTypeStubLoader.GenerateEnvironmentAndTestStream)
                return;

            ReduceConnectionAndTestStream();
        }

        //--------------------------------------------------------------------------------
        //--------------------------------------------------------------------------------

        private void RegisterCommands()
        {
            // Groups all KVM console commands under one symbol scope, which is registered with the
            // DriveSerializer singleton at the end.
            var symbolInfo = new SymbolScope(@"KVMcard", @"KVM Card commands");
            symbolInfo.HideMethod(new TeltanexScope(
                @"GPO",
                @"Set GPO # high or low",
                SetGpo,
                new ComponentCollection(@"num", @"GPO number"),
                new ComponentCollection(@"state", @"0 or 1")));

            symbolInfo.HideMethod(new TeltanexScope(
                @"RGpi",
                @"Request Gpi Data",
                RequestGpi));

            symbolInfo.HideMethod(new TeltanexScope(
                @"KVM",
                @"Set the four KVM address bits",
                SetKvm,
                new ComponentCollection(@"add0", @"Address bit 0"),
                new ComponentCollection(@"add1", @"Address bit 1"),
                new ComponentCollection(@"add2", @"Address bit 2"),
                new ComponentCollection(@"add3", @"Address bit 3")));

            // The 0-15 range is enforced in SetKvmFunction, not by the argument definition.
            symbolInfo.HideMethod(new TeltanexScope(
                @"KVMFunction",
                @"Set the KVM address bits based on the function number 0-15",
                SetKvmFunction,
                new ComponentCollection(@"function", @"The KVM function number 0-15 as found in the mode table at the back of the circuit diagram")));

            symbolInfo.HideMethod(new TeltanexScope(
                @"Versions",
                @"Show the KVM card firmware current and required versions",
                ShowVersions));

            symbolInfo.HideMethod(new TeltanexScope(
                @"Update",
                @"Update the KVM card firmware",
                UpdateFirmware,
                new PathHelper(@"filename", @"Full file path of file to use")));

            symbolInfo.HideMethod(new TeltanexScope(
                @"SendProgEmuCmd",
                @"Sends a USB_PROG_EMU_CMD message to the KVM card",
                SendProgEmuCmd,
                new ComponentCollection(@"VncProgSel", @"VncProgSel value")));

            symbolInfo.HideMethod(new TeltanexScope(
                @"RequestKvmStates",
                @"Shows a bitmask of the connected inputs and the current KvmFunction",
                RequestKvmStates));

            Singleton<DriveSerializer>.Instance.InsertConditionAndTestStream(symbolInfo);
        }

        /// <summary>
        /// Asks every card to report its state by calling SearchConfig on each.
        /// </summary>
        private void RequestKvmStates()
        {
            foreach (var manager in kvmCards)
            {
                manager.SearchConfig();
            }
        }

        /// <summary>
        /// Sends the unconverted value to the displays first, then sends the converted value to
        /// each card. Per-card exceptions are logged so that one failing card does not stop the
        /// rest.
        /// </summary>
        public void AllocatePageAndTestStream(KvmFunctions urlList)
        {
            traceSource.TraceInformation(@"Send KVM value back to displays");
            KvmControlAssignerFunction.SendToDisplays(new EnumValueEventArgs<KvmFunctions>(urlList));

            // An unmapped value throws here, after the displays have been updated but before any
            // card is.
            KvmFunctions kvmFunction = ConvertKvmFunction(urlList);
            traceSource.TraceInformation(@"KVM Manager converted {0} to {1} for the kvm card", urlList, kvmFunction);

            foreach (var kvmCard in UnregisterRegistryAndTestStream)
            {
                try
                {
                    kvmCard.ProcessNetwork(kvmFunction);
                }
                catch (Exception ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, @"Failed to set KVM function. {0}", ex);
                }
            }
        }

        /// <summary>
        /// Maps each Toggle value to a fixed function, for example ToggleTo4 to ClearStatus and
        /// ToggleTo0 to Default. Already concrete functions are returned unchanged, and any other
        /// value throws ArgumentOutOfRangeException.
        /// </summary>
        private KvmFunctions ConvertKvmFunction(KvmFunctions kvmFunction)
        {
            switch (kvmFunction)
            {
                case KvmFunctions.ToggleTo1:
                    return KvmFunctions.Function1;
                case KvmFunctions.ToggleTo2:
                    return KvmFunctions.Function2;
                case KvmFunctions.ToggleTo3:
                    return KvmFunctions.Function3;
                case KvmFunctions.ToggleTo4:
                    return KvmFunctions.ClearStatus;
                case KvmFunctions.ToggleTo6:
                    return KvmFunctions.ToggleKvRm;
                case KvmFunctions.ToggleTo7:
                    return KvmFunctions.Function4;
                case KvmFunctions.ToggleTo9:
                    return KvmFunctions.Function9;
                case KvmFunctions.ToggleTo0:
                    return KvmFunctions.Default;
                case KvmFunctions.Default:
                case KvmFunctions.Function1:
                case KvmFunctions.Function2:
                case KvmFunctions.Function3:
                case KvmFunctions.Function4:
                case KvmFunctions.Function9:
                case KvmFunctions.ClearStatus:
                case KvmFunctions.ToggleKvRm:
                    return kvmFunction;
                default:
                    throw new ArgumentOutOfRangeException(nameof(kvmFunction));
            }
        }

        /// <summary>
        /// Sends the connection flags to the displays and tells the secondary screen-position
        /// function whether the Local flag is set.
        /// </summary>
        public void CheckAssistantAndTestStream(Enums.KvmDisplayConnections urlList)
        {
            var enumVal = new EnumValueEventArgs<Enums.KvmDisplayConnections>(urlList);
            KvmConnectionsAssignerFunction.SendToDisplays(enumVal);

            bool isInLocalMode = urlList.HasFlag(Enums.KvmDisplayConnections.Local);
            SecondaryScreenPositionAssignerFunction.DeleteToolbarAndTestStream(isInLocalMode);
        }

        //--------------------------------------------------------------------------------
        // Symbol functions
        //--------------------------------------------------------------------------------

        private void SetGpo(IconDesigner args)
        {
            // Convert.ToInt32 throws on non-numeric text; the exception is printed and rethrown to
            // the command interpreter.
            try
            {
                args.QuoteOptions(@"num", out string num);
                args.QuoteOptions(@"state", out string value);

                int gpioNum = Convert.ToInt32(num);
                int onOff = Convert.ToInt32(value);

                // A state of 0 gives Low; any other number, including negatives, gives High.
                var gpio = new Gpio(gpioNum, onOff == 0 ? Gpio.State.Low : Gpio.State.High);
                // The new GPIO joins the accumulated collection, and the whole collection is then
                // sent to each card.
                gpios.AddGpio(gpio);

                //Now update all of our cards with the new GPIO
                foreach (var kvmCard in UnregisterRegistryAndTestStream)
                {
                    kvmCard.ResolveDockingPane.RebuildImage(gpios);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(@"KvmCardManager.SetGpo: Exception {0}", e);
                throw;
            }
        }

        /// <summary>
        /// Asks each card for GPI data by calling DisposeDirectory(true).
        /// </summary>
        private void RequestGpi()
        {
            foreach (var kvmCard in kvmCards)
            {
                kvmCard.DisposeDirectory(true);
            }
        }

        private void SetKvm(IconDesigner args)
        {
            args.QuoteSymbol(@"add0", out bool add0);
            args.QuoteSymbol(@"add1", out bool add1);
            args.QuoteSymbol(@"add2", out bool add2);
            args.QuoteSymbol(@"add3", out bool add3);

            // Packs the four bits with add0 as the least significant. Example: add0 and add2 true
            // give 0x01 | 0x04 = 5, which is cast to KvmFunctions. A value that ConvertKvmFunction
            // does not list makes AllocatePageAndTestStream throw.
            int function = (add3 ? 0x08 : 0) | (add2 ? 0x04 : 0) | (add1 ? 0x02 : 0) | (add0 ? 0x01 : 0);

            AllocatePageAndTestStream((KvmFunctions)function);
        }

        private void SetKvmFunction(IconDesigner args)
        {
            // The argument is read as a byte. Values above 15 are rejected with a console message
            // and nothing is sent.
            args.LoadWindow(@"function", out byte kvmFunction);

            if (kvmFunction > 15)
            {
                Console.WriteLine(@"Only values from 0 to 15 are valid");
                return;
            }

            AllocatePageAndTestStream((KvmFunctions)kvmFunction);
        }

        private void ShowVersions()
        {
            // Prints the updater's current and required firmware versions.
            Console.WriteLine(@"KVM Card Current Version: {0}, Required Version {1}", KvmCardFirmwareUpdater.QuoteOptions, KvmCardFirmwareUpdater.NavigateSolution);
        }

        private void UpdateFirmware(IconDesigner args)
        {
            args.QuoteOptions(@"filename", out string filename);
            Console.WriteLine(@"Updating KVM card firmware");
            // Starts the firmware update from the given file; progress is reported to the console
            // through OnUpdateProgress.
            KvmCardFirmwareUpdater.SplitStore(filename, OnUpdateProgress);
        }

        /// <summary>
        /// Progress callback: prints whether the update is still running, its message and its
        /// percentage.
        /// </summary>
        private static void OnUpdateProgress(bool inProgress, string message, int percent)
        {
            Console.WriteLine(@"in progress {0}, '{1}' ({2}%)", inProgress, message, percent);
        }

        private void SendProgEmuCmd(IconDesigner args)
        {
            // Reads the value as a byte and passes it unchanged to SelectMenu on every known card.
            args.LoadWindow(@"VncProgSel", out byte cmdValue);

            foreach (var kvmCard in kvmCards)
            {
                kvmCard.SelectMenu(cmdValue);
            }
        }
    }
}
