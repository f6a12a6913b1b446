/*
 * Finds USB KVM cards through FTDI, keeps one card object per serial number, and sends KVM
 * function, GPIO, programming and firmware commands to the known cards. The constructor builds the
 * assigner functions and controls and registers the console commands. FindProject must be called
 * with the directory layout before discovery starts, because the background thread reads that
 * layout on every scan. USB arrival notifications and ChangeActivator wake the discovery thread
 * through a shared auto-reset event and the _cleanFirst flag. The card list is shared by the
 * discovery thread, the command handlers and the information control, and additions to it are made
 * under _kvmCardsLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using PRIRORA.CmdInterp;
using FTD2XX_NET;
using PRIRORA.FtdiComms;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TempestSerialProtocol;

namespace KvmCard
{
    /// <summary>
    /// Manages the USB KVM cards together with their assigner functions and controls.
    /// </summary>
    public class ProjectServiceServerLayout : Singleton<ProjectServiceServerLayout>
    {
        /// <summary>
        /// Trace source for the KVM card manager.
        /// </summary>
        private static readonly SeverityTraceSource _traceSource = new SeverityTraceSource("KvmCardManager", true);

        /// <summary>
        /// Device description of the KVM cards to consider handling.
        /// </summary>
        private const string Minimum_Description = "PRIRORA D122 KVM";

        /// <summary>
        /// Directory and sub-directory layout of files used by the program.
        /// </summary>
        private DirectoryLayout _directoryLayout;

        /// <summary>
        /// True if an existing server should be cleaned up and a full scan performed.
        /// </summary>
        private bool _cleanFirst;

        /// <summary>
        /// FTDI connections to the KVM cards that have been detected.
        /// </summary>
        private readonly List<BuilderDesignerServerLayout> _kvmCards = new List<BuilderDesignerServerLayout>();

        /// <summary>
        /// Synchronization object to prevent multi-threaded access to the list of KVM cards.
        /// </summary>
        private readonly object _kvmCardsLock = new object();

        /// <summary>
        /// Notifier of USB device changes.
        /// </summary>
        private readonly MenuLayoutServerLayout _main = Singleton<MenuLayoutServerLayout>.Instance;

        /// <summary>
        /// Asynchronous mechanism to kick off the server startup process.
        /// </summary>
        private readonly EventWaitHandle _startServerEvent = new AutoResetEvent(false);

        /// <summary>
        /// Gets the KVM function assigner function.
        /// </summary>
        internal  EmulatorQueueServerLayout             KvmControlAssignerFunction          { get; private set; }
        /// <summary>
        /// Built from the ClockTickMonitor regularity with index 0. The secondary function below
        /// differs only in using index 1.
        /// </summary>
        internal  PageOptionsServerLayout            PrimaryScreenPositionAssignerFunction    { get; private set; }
        internal  PageOptionsServerLayout            SecondaryScreenPositionAssignerFunction  { get; private set; }
        /// <summary>
        /// Publishes the card serial list. The discovery thread asks it to resend after each card
        /// starts.
        /// </summary>
        internal SolutionDesignerServerLayout KvmCardInformationAssignerControl { get; private set; }
        /// <summary>Gets the KVM card firmware updater.</summary>
        internal PartitionOptionsServerLayout KvmCardFirmwareUpdater { get; private set; }

        /// <summary>
        /// Gets a thread safe list of the KVM card objects connected to this instance of the application.
        /// </summary>
        public IEnumerable<BuilderDesignerServerLayout> ListCondition
        {
            get
            {
                lock (_kvmCardsLock)
                {
                    // Copies the list under the lock so callers can enumerate the copy while the
                    // discovery thread adds cards. Each get allocates a new copy, and a copy
                    // already taken does not see cards added later.
                    return new List<BuilderDesignerServerLayout>(_kvmCards);
                }
            }
        }

        /// <summary>Instantiates a new instance of the KvmCardManager class and backing fields.</summary>
        public ProjectServiceServerLayout()
        {
            KvmControlAssignerFunction = new EmulatorQueueServerLayout(this);
            PrimaryScreenPositionAssignerFunction                            = new PageOptionsServerLayout(AssignerRegularityHelper.ToRegular(AssignerRegularity.ClockTickMonitor, 0));
            SecondaryScreenPositionAssignerFunction                            = new PageOptionsServerLayout(AssignerRegularityHelper.ToRegular(AssignerRegularity.ClockTickMonitor, 1));

            KvmCardInformationAssignerControl = new SolutionDesignerServerLayout();
            // Both controls are registered by name with Event regularity at its minimum, whatever
            // regularity they were built with (Day for both).
            Assigner.TheAssigner.AssignByName(KvmCardInformationAssignerControl.Id, AssignerControlLocation.Registry, "Kvm Card Information", AssignerRegularity.Event, AssignerRegularityHelper.Min(AssignerRegularity.Event), 0, AssignerFunctionLocation.ServiceLayer);

            EventAssignerControl control = new EventAssignerControl("Kvm Card Proxy Information", AssignerRegularity.Day, AssignerRegularityHelper.Min(AssignerRegularity.Day), 0);
            // Proxy card lists arriving on this control go to IncreaseSelection, which matches
            // them to local cards by serial.
            control.DisplayChanged                              += IncreaseSelection;
            Assigner.TheAssigner.AssignByName(control.Id, AssignerControlLocation.Registry, "Kvm Card Proxy Information", AssignerRegularity.Event, AssignerRegularityHelper.Min(AssignerRegularity.Event), 0, AssignerFunctionLocation.ServiceLayer);

            KvmCardFirmwareUpdater = new PartitionOptionsServerLayout();

            // Registers the console commands. Their handlers act on whichever cards have been
            // discovered at the moment they run.
            PrintSelection();

            // With no FTDI driver detected, commands and assigner traffic still work, but
            // FindProject never starts discovery, so the card list stays empty.
            if (!AspectTable.SearchPartition)
            {
                // The message is traced as Critical only when running on a console, and as
                // Information otherwise.
                var traceEventType = ProcessUtil.IsOnAConsole ? TraceEventType.Critical : TraceEventType.Information;
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(traceEventType, 0, "No FTDI driver detected. KVM cards will not be discovered.");
            }
        }

        /// <summary>Called after all the Assigner control and function instances have been set from the XML configuration files.</summary>
        public void FindProject(DirectoryLayout nextPropStore)
        {
            // Must be stored before the thread starts, because every pass in OpenPage calls
            // SearchPartition on it.
            _directoryLayout = nextPropStore;

            if (AspectTable.SearchPartition)
            {
                // A background thread, so it does not keep the process alive. It loops with no
                // exit condition.
                var traceThread = new Thread(OpenPage)
                {
                    IsBackground = true,
                    Name = "USB KVM Card Manager OpenKvmCardsThread"
                };

                ToolbarEventArgsServerLayout.UncheckMethod(traceThread);

                traceThread.Start();

                // USB change notifications go to LoadAssistant, which filters for arrivals before
                // waking the thread.
                _main.ReplaceConfig(LoadAssistant);
            }
        }

        /// <summary>Do not call this method we are called asynchronously by management event object watcher objects.</summary>
        public void ChangeActivator()
        {
            // The flag is set before the signal, so when the loop next reaches its top it resets
            // the backoff to zero and scans again without waiting.
            _cleanFirst = true;
            _startServerEvent.Set();
        }

        #region Event Response

        /// <summary>
        /// Handles only KvmCardProxyListValueEventArgs payloads and ignores other value types. For
        /// each proxy serial that matches a local card, AttachNode is tried first, and InsertSymbol
        /// is called only when AttachNode returns false. Proxy entries with no local card are
        /// skipped.
        /// </summary>
        private void IncreaseSelection(object nextPropStore, ValueEventArgs syncObjectCache)
        {
            var e = syncObjectCache as KvmCardProxyListValueEventArgs;

            if ( e != null)
            {
                _traceSource.TraceInformation("Received KVM card proxy list from server.");

                // Each lookup below takes a fresh copy of the card list, so a list of P proxy
                // entries makes P copies.
                foreach (var kvmCardProxy in e.KvmCardList)
                {
                    // Reads a snapshot of the list taken under the lock, so the discovery thread
                    // may add to it at the same time.
                    var kvmCard = ListCondition.FirstOrDefault(x => x.Serial == kvmCardProxy.Serial);

                    if (kvmCard != null)
                    {
                        if (!kvmCard.AttachNode())
                        {
                            kvmCard.InsertSymbol();
                        }
                    }
                }
            }
        }

        #endregion Event Response

        #region Local Methods

        /// <summary>
        /// Runs for the life of the process. Each pass waits with backoff, enumerates FTDI devices,
        /// and opens and starts any matching card that is not already online. Failed opens or
        /// starts are not recorded, so the same device is retried on the next pass.
        /// </summary>
        private void OpenPage(object nextPropStore)
        {
            ToolbarEventArgsServerLayout.UncheckMethod();

            var delay = 0;

            while (true)
            {
                if (_cleanFirst)
                {
                    _cleanFirst = false;
                    delay = 0;
                }
                else
                {
                    delay++;
                }

                int sleepTime;

                // Backoff works from the delay count. A delay of 0 means no wait, 1 to 4 means 5
                // s, and 5 or more means 30 s. Starting from 0 with no signal, the first pass has
                // delay 1, so scans 1 to 4 each follow a 5 s wait and scan 5 onward each follow a
                // 30 s wait.
                if (delay == 0)
                {
                    sleepTime = 0;
                }
                else if (delay < 5)
                {
                    sleepTime = 5000;
                }
                else
                {
                    sleepTime = 30000;
                }

                // Returns early when ChangeActivator signals, and the auto-reset event then clears
                // itself. Because the flag was also set, the next pass waits 0 s, so a change
                // arriving during a wait produces two scans back to back.
                _startServerEvent.WaitOne(sleepTime);

                try
                {
                    FTDI.FT_DEVICE_INFO_NODE[] ftDeviceInfoNodeArray;
                    var ftStatus = _directoryLayout.SearchPartition(out ftDeviceInfoNodeArray);

                    // A failed enumeration skips the whole pass while the delay keeps growing, so
                    // repeated failures settle at one retry every 30 s.
                    if (ftStatus != FTDI.FT_STATUS.FT_OK)
                    {
                        _traceSource.TraceEvent(TraceEventType.Error, 0, "OpenKvmCardsThread: Failed to detect devices with {0}", ftStatus);
                        continue;
                    }

                    foreach (var ftDeviceInfoNode in ftDeviceInfoNodeArray)
                    {
                        var serial = ftDeviceInfoNode.SerialNumber;

                        // Only devices whose description matches exactly are handled. Every other
                        // FTDI device is ignored on every pass.
                        if (ftDeviceInfoNode.Description != Minimum_Description)
                        {
                            continue;
                        }

                        // Reads _kvmCards directly rather than a snapshot; additions happen only
                        // on this thread, through EditXmlFile. A known card with a null Connection
                        // falls through and is reopened.
                        var kvm = _kvmCards.FirstOrDefault(x => x.Serial == serial && x.Connection != null);

                        if (kvm != null)
                        {  
                            _traceSource.TraceEvent(TraceEventType.Verbose, 0, "OpenKvmCardsThread: {0} already discovered and online", serial);
                            continue;
                        }

                        var connection = ClearDisk(serial);

                        if (connection == null)
                        { 
                            _traceSource.TraceEvent(TraceEventType.Information, 0, "OpenKvmCardsThread: Failed to open FTDI connection to {0}", serial);
                            continue;
                        }

                        _traceSource.TraceEvent(TraceEventType.Information, 0, "OpenKvmCardsThread: Opened FTDI connection to {0}", serial);
 
                        var startAddin = BuilderDesignerServerLayout.AttachContext(connection);

                        // A connection that opens but fails to start is released here, so the next
                        // pass opens it fresh.
                        if (!startAddin)
                        { 
                            _traceSource.TraceEvent(TraceEventType.Error, 0, "OpenKvmCardsThread: Failed to start KVM Card {0}", serial);
                            connection.CleanAddin();
                            continue;
                        }
                        _traceSource.TraceEvent(TraceEventType.Information, 0, "OpenKvmCardsThread: KVM card {0} started", serial);

                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "OpenKvmCardsThread: KVM card {0} started", serial);

                        // Reuses an existing card object with the same serial, so a reconnected
                        // device keeps a single entry. Only a serial never seen before creates and
                        // adds a new object.
                        var kvmCard = _kvmCards.FirstOrDefault(x => x.Serial == serial) ?? EditXmlFile(serial);

                        kvmCard.BatchBuildIcon(connection, ftDeviceInfoNode.Description);

                        // Republishes the serial list. This sends nothing until the control's
                        // Prepare has run.
                        KvmCardInformationAssignerControl.HideContext();
                    }
                }
                catch (Exception ex)
                {
                    _traceSource.TraceEvent(TraceEventType.Error, 0, "OpenKvmCardsThread: Exception: {0}", ex);

                    // Rethrowing leaves the loop and ends the discovery thread, so no further
                    // scans run. Otherwise the error is only logged and the next pass continues
                    // with the same backoff.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Opens a connection for one serial. SortReference reports whether the open succeeded. On
        /// failure the connection is released and null is returned, so the caller can simply skip
        /// the device.
        /// </summary>
        private static DomainServiceServerLayout ClearDisk(string nextPropStore)
        {
            _traceSource.TraceEvent(TraceEventType.Information, 0, "OpenNewKvmCardConnection " + nextPropStore);

            var connection = new DomainServiceServerLayout(nextPropStore, new MemoryFactory());

            if (!connection.SortReference())
            {
                connection.CleanAddin();
                _traceSource.TraceEvent(TraceEventType.Error, 0, "OpenNewKvmCardConnection: Failed to open new connection " + nextPropStore);
                return null;
            }
             
            // Blocks the discovery thread for one second for each newly opened card. A pass that
            // opens three cards therefore spends at least 3 s here.
            Thread.Sleep(1000);

            connection.UpdateDisk();

            return connection;
        }

        /// <summary>Creates a new KVM card object and adds it to the list of KVM cards.</summary>
        private BuilderDesignerServerLayout EditXmlFile(string nextPropStore)
        {
            var kvmCard = new BuilderDesignerServerLayout(nextPropStore);

            // The lock pairs with the snapshot in ListCondition, so command handlers and the
            // information control never copy the list while an add is in progress.
            lock (_kvmCardsLock)
            {
                _kvmCards.Add(kvmCard);
            }

            return kvmCard;
        }

        /// <summary>
        /// Only notifications classified as EarlyArrival wake discovery. Removals and other changes
        /// leave the backoff untouched.
        /// </summary>
        private void LoadAssistant(object nextPropStore, EventArrivedEventArgs syncObjectCache)
        {
            if (_main.DisconnectContext(syncObjectCache) != MenuLayoutServerLayout.OutlineAttributeServerLayout.EarlyArrival)
            {
                return;
            }

            ChangeActivator();
        }

        #endregion Local Methods

        #region Command Interpreter Functions

        /// <summary>
        /// Builds one command group of seven commands, each with its arguments and handler, and
        /// registers the group with the PathConverter singleton. It runs once, from the
        /// constructor.
        /// </summary>
        private void PrintSelection()         { var file = new PartitionSerializer("KVMcard", "KVM Card commands");
                        file.CheckMenuItem(new TreeNodeSerializer("GPO" , "Set GPO # high or low", CloseDirectory,
                new TextFileManager("num", "GPO number"),
                new TextFileManager("state", "0 or 1")));

            file.CheckMenuItem(new TreeNodeSerializer("RGpi" , "Request Gpi Data", AddMenuItem));

            // UnregisterDisk combines the four bits into a function number from 0 to 15.
            file.CheckMenuItem(new TreeNodeSerializer("KVM" , "Set the four KVM address bits", UnregisterDisk,
                new TextFileManager("add0" , "Address bit 0"),
                new TextFileManager("add1" , "Address bit 1"),
                new TextFileManager("add2" , "Address bit 2"),
                new TextFileManager("add3" , "Address bit 3")));

            file.CheckMenuItem(new TreeNodeSerializer("KVMFunction" , "Set the KVM address bits based on the function number 0-15", ConnectAction,
                new TextFileManager("function" , "The KVM function number 0-15 as found in the mode table at the back of the circuit diagram")));

            file.CheckMenuItem(new TreeNodeSerializer("Versions" , "Show the KVM card firmware current and required versions", ResolveFunction));

            file.CheckMenuItem(new TreeNodeSerializer("Update" , "Update the KVM card firmware", ReplacePane,
                new XmlFileStream("filename" , "Full file path of file to use")));

            file.CheckMenuItem(new TreeNodeSerializer("SendProgEmuCmd" , "Sends a USB_PROG_EMU_CMD message to the KVM card", HideIcon,
                new TextFileManager("VncProgSel" , "VncProgSel value")));

            Singleton<PathConverter>.Instance.AddAddin(file); }

        /// <summary>
        /// Displays receive the function as requested, while cards receive the value SelectMenu
        /// maps it to. For a value SelectMenu cannot map, the displays have already been sent it
        /// before the throw, and no card is touched.
        /// </summary>
        public void TestAddin(KvmFunctions nextPropStore)
        {
            _traceSource.TraceInformation("Send KVM value back to displays");

            KvmControlAssignerFunction.SendToDisplays(new EnumValueEventArgs<KvmFunctions>(nextPropStore));

            var kvmActual = SelectMenu(nextPropStore);

            foreach (var kvmCard in ListCondition)
            {
                try
                {
                    // Each card is tried separately, so one failing card does not stop the others.
                    kvmCard.CopyEmulator(kvmActual);
                }
                catch (Exception ex)
                {
                    _traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to set KVM function. {0}", ex);
                }
            }
        }

        /// <summary>
        /// Replaces eight requested functions with a counterpart, passes eight through unchanged,
        /// and throws for anything else. For example, HdmiOverVideo2 becomes
        /// HdmiOverVideo2SetResolution, VideoWallQuadrant becomes Blanked, and Blanked stays
        /// Blanked.
        /// </summary>
        private KvmFunctions SelectMenu(KvmFunctions nextPropStore)
        {
            var kvmActual = nextPropStore;

            switch (kvmActual)
            {
                case KvmFunctions.HdmiOverVideo1:
                    return KvmFunctions.HdmiOverVideo1SetResolution;
                case KvmFunctions.HdmiOverVideo2:
                    return KvmFunctions.HdmiOverVideo2SetResolution;
                case KvmFunctions.HdmiOverVideo3:
                    return KvmFunctions.HdmiOverVideo3SetResolution;
                case KvmFunctions.HdmiOverVideo4:
                    return KvmFunctions.HdmiOverVideo4SetResolution;
                case KvmFunctions.SetVideoSource:
                    return KvmFunctions.SetVideoSourceSetResolution;
                case KvmFunctions.SetVideo:
                    return KvmFunctions.LocalDebug;
                case KvmFunctions.VideoWallColumn:
                    return KvmFunctions.HdmiOverVideoSetResolution;
                case KvmFunctions.VideoWallQuadrant:
                    return KvmFunctions.Blanked;
                case KvmFunctions.Blanked:
                case KvmFunctions.HdmiOverVideo1SetResolution:
                case KvmFunctions.HdmiOverVideo2SetResolution:
                case KvmFunctions.HdmiOverVideo3SetResolution:
                case KvmFunctions.LocalDebug:
                case KvmFunctions.HdmiOverVideoSetResolution:
                case KvmFunctions.HdmiOverVideo4SetResolution:
                case KvmFunctions.SetVideoSourceSetResolution:
                    return kvmActual;
            }

            // Reached by any value without a case label, including a number from the KVM or
            // KVMFunction commands that names no handled member.
            throw new ArgumentOutOfRangeException("kvmFunction");
        }

        /// <summary>
        /// A state of 0 drives the GPO low and any other integer drives it high, so a state of 2
        /// also means high. Non-numeric text makes Convert.ToInt32 throw, and the exception is
        /// printed and then rethrown to the caller.
        /// </summary>
        private void CloseDirectory(DriveInfo nextPropStore)
        {
                try
                {
                string num;
                nextPropStore.UncheckMethod("num",   out num);
                    string on;
                nextPropStore.UncheckMethod("state", out on);

                var gpo  = Convert.ToInt32(num);
                    var high = Convert.ToInt32(on);

                foreach (var kvmCard in _kvmCards)
                    {
                    kvmCard.CleanAddin.CleanAddin(new GpioCollection(new Gpio(gpo, high == 0 ? Gpio.State.Low : Gpio.State.High)));
                }
            }
                catch (Exception ex)
                {
                    Console.WriteLine("KvmCardManager.SetGpo: Exception {0}", ex);
                    throw;
                }
            }

        /// <summary>
        /// Handler for RGpi. It asks each card in the list for its GPI data by calling
        /// NavigateDialog with true.
        /// </summary>
        private void AddMenuItem()
        {
            foreach (var kvmCard in _kvmCards)
            {
                kvmCard.NavigateDialog(true);
            }
        }

        private void UnregisterDisk(DriveInfo nextPropStore)
        {
            bool add0;
            nextPropStore.CleanAddin("add0", out add0);
            bool add1;
            nextPropStore.CleanAddin("add1", out add1);
            bool add2;
            nextPropStore.CleanAddin("add2", out add2);
            bool add3;
            nextPropStore.CleanAddin("add3", out add3);

            // add3 is the most significant bit. With add0 and add2 true and the others false, the
            // value is 1 | 4 = 5, sent as function 5.
            var action = (add3 ? 8 : 0) | (add2 ? 4 : 0) | (add1 ? 2 : 0) | (add0 ? 1 : 0);

            TestAddin((KvmFunctions)action);
        }

        private void ConnectAction(DriveInfo nextPropStore)
        {
            byte function;
            nextPropStore.SortReference("function", out function);

            // A byte is never negative, so this one check bounds the value to 0 through 15.
            // Out-of-range input only prints a message and changes nothing.
            if (function > 15)
            {
                Console.WriteLine("Only values from 0 to 15 are valid");
                return;
            }

            TestAddin((KvmFunctions)function);
        }

        private void ResolveFunction()
        {
            // Prints the updater's two version values side by side without comparing them.
            Console.WriteLine("KVM Card Current Version: {0}, Required Version {1}", KvmCardFirmwareUpdater.DisconnectAspect, KvmCardFirmwareUpdater.QuoteReference);
        }

        private void ReplacePane(DriveInfo nextPropStore)
        {
            string file;
            nextPropStore.UncheckMethod("filename", out file);

            Console.WriteLine("Updating KVM card firmware");

            // The updater reports progress through ExtractPackage, which prints each report to the
            // console.
            KvmCardFirmwareUpdater.UncheckMethod(file, ExtractPackage);
        }

        private static void ExtractPackage(bool nextPropStore, string syncObjectCache, int activeManager)
        {
            // The integer is shown as a percentage. For example, true, "Erasing" and 40 print as
            // in progress True, 'Erasing' (40%).
            Console.WriteLine("in progress {0}, '{1}' ({2}%)", nextPropStore, syncObjectCache, activeManager);
        }

        private void HideIcon(DriveInfo nextPropStore)
        {
            byte iconNumber;
            nextPropStore.SortReference("VncProgSel", out iconNumber);

            // The VncProgSel byte is sent unchanged to each card in the list.
            foreach(var kvmCard in _kvmCards)
            {
                kvmCard.ShowXmlFile(iconNumber);
            }
        }

        #endregion Command Interpreter Functions
    }
}
