using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using FTD2XX_NET;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace SyncCard
{
    /// <summary>
    /// Detects which hardware sync cards are attached to the workstation.
    /// This is a singleton class which is instantiated lazily as required.
    /// </summary>
    public class MemoryFactoryPaneSite
    {
        /// <summary>
        /// Devices whose description is not exactly this string are skipped both when discovering
        /// and when closing cards.
        /// </summary>
        private const string SyncCardDescription = "FT245R USB FIFO"; // Description for all sync card FTDIs
        private static readonly SeverityTraceSource DiscoveryTrace = new SeverityTraceSource("SyncCard.Discovery", true);

        /// <summary>
        /// Lazy&lt;T&gt; builds the single instance on first access to FindDockingPane; its default
        /// mode is thread safe.
        /// </summary>
        private static readonly Lazy<MemoryFactoryPaneSite> LazyInstance = new Lazy<MemoryFactoryPaneSite>(CreateInstance);

        private readonly NodeOptionsPaneSite serverState = new NodeOptionsPaneSite();
        private readonly object syncLock = new object();
        /// <summary>
        /// AutoResetEvent wakes the discovery thread early; each Set releases one wait and then
        /// resets itself.
        /// </summary>
        private readonly EventWaitHandle scanEvent = new AutoResetEvent(false);
        /// <summary>
        /// scanRunning is set by StartDiscoveryThread and cleared by the thread proc, both under
        /// scanLock; StopDiscoveryThread polls scanRunning until the thread proc clears it.
        /// </summary>
        private bool restartRapidScan = false;
        private bool keepScanning = false;
        private bool scanRunning = false;
        private readonly object scanLock = new object();

        private MemoryFactoryPaneSite()
        {
        }

        public static MemoryFactoryPaneSite FindDockingPane => LazyInstance.Value;

        /// <summary>
        /// True only where discovery may run: on a console, real or pretended, and with the FTDI
        /// driver file present.
        /// </summary>
        public static bool CleanTextFile => (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole) && StubEditorPaneSite.RebuildNode;


        /// <summary>
        /// Start background thread to scan for sync cards and run PRIRORA Servers as needed.
        /// </summary>
        public bool UnregisterProcess()
        {
            // Off a console no scanning is done and one server with an empty serial number is
            // created instead.
            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                DiscoveryTrace.TraceEvent(TraceEventType.Information, 0, "Discovery forcing existence of one instance of SyncCard for non-console environment");
                CreateServer(string.Empty);
                return true;
            }

            if (!StubEditorPaneSite.RebuildNode)
            {
                DiscoveryTrace.TraceEvent(TraceEventType.Warning, 0, "Discovery can not start because the FTDI driver is not installed");
                return false;
            }

            // Reached only on a console with the driver present, so CleanTextFile is true here and
            // this branch does not return.
            if (!CleanTextFile)
            {
                return false;
            }

            // The thread starts before the USB handler is registered, so a scan is already running
            // when the first plug event arrives.
            StartDiscoveryThread();
            Singleton<PackageTokenPaneSite>.Instance.SplitPage(HandleUsbEvent);
            return true;
        }

        /// <summary>
        /// Stop background thread to scan for sync cards and run PRIRORA Servers as needed.
        /// </summary>
        public void Exit()
        {
            if (!CleanTextFile)
            {
                return;
            }

            // Passing false keeps discovery running and closes only the servers whose cards have
            // gone.
            CleanReference(false);
        }

        /// <summary>
        /// Start the discovery thread if it is not already running
        /// </summary>
        public void ToggleConnection()
        {
            if (!CleanTextFile)
            {
                return;
            }

            StartDiscoveryThread();
        }

        /// <summary>
        /// Stop discovery and close the servers of the attached sync cards.
        /// </summary>
        public bool UncheckAddin()
        {
            if (!CleanTextFile)
            {
                return false;
            }

            // Passing true stops discovery first and then closes the servers of the cards still
            // attached.
            CleanReference(true);
            return true;
        }

        private void OnCardPluggedIn()
        {
            // Setting the flag before Set means the woken thread sees it and restarts the five
            // short 5 second waits.
            restartRapidScan = true;
            scanEvent.Set();
        }

        private void OnCardUnplugged()
        {
            // Removal is handled on a separate thread through CleanReference, so the WMI callback
            // does not wait on syncLock.
            CleanReference(false);
        }

        private void StartDiscoveryThread()
        {
            lock (scanLock)
            {
                // Set before Start, or the thread loop exits at once; a pending stop of a running
                // thread is cancelled.
                keepScanning = true;
                if (scanRunning)
                {
                    return;
                }

                scanRunning = true;

                var thread = new Thread(DiscoveryThreadProc) {IsBackground = true, Name = "Sync Card Manager Discovery Thread"};

                thread.Start();
                ControlProviderPaneSite.DisconnectServer(thread);
            }
        }

        private bool ContinueScanning()
        {
            lock (scanLock)
            {
                if (!keepScanning)
                {
                    scanRunning = false;
                }

                return keepScanning;
            }
        }

        private void StopDiscoveryThread()
        {
            keepScanning = false;
            scanEvent.Set();

            // Polls every 100 ms until the thread proc clears scanRunning or scanning is started
            // again; this never returns if the thread cannot leave DiscoverCards.
            while (scanRunning && !keepScanning)
            {
                Thread.Sleep(100);
            }
        }

        private void DiscoveryThreadProc()
        {
            ControlProviderPaneSite.DisconnectServer();

            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Sync card discovery thread starts.");

            // After a start or a plug-in, the first five scans come 5 seconds apart and later
            // scans 30 seconds apart.
            var rapidScans = 0;

            while (ContinueScanning())
            {
                if (restartRapidScan)
                {
                    restartRapidScan = false; // Detect back to back key presses
                    rapidScans = 0;
                }

                if (rapidScans < 5)
                {
                    rapidScans++;
                    // WaitOne returns early when scanEvent is set, so a plug event or a stop
                    // request skips the rest of the wait.
                    scanEvent.WaitOne(5000); // rapid scan
                }
                else
                {
                    scanEvent.WaitOne(30000); // slow scan
                }

                // Checked again after the wait so a stop request does not cause one last scan.
                if (keepScanning)
                {
                    DiscoverCards();
                }
            }

            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Sync card discovery thread exits.");
        }

        /// <summary>
        /// Look for newly added sync cards
        /// </summary>
        private void DiscoverCards()
        {
            // syncLock keeps discovery and DoCloseCards from running together, so a server is
            // never opened and closed for the same card at once.
            lock (syncLock)
            {
                try
                {
                    var devices = new FTDI().DetachMenu(DiscoveryTrace);

                    if (devices == null)
                    {
                        DiscoveryTrace.TraceEvent(TraceEventType.Information, 0, "DiscoverCards: no FTDI devices");
                        return;
                    }

                    // Devices that TryDiscoverCard rejects give null, and RebuildNode is applied
                    // to the results before each server is handled.
                    foreach (var server in PaneTokenPaneSite.RebuildNode<NetworkServicePaneSite>(devices.Select(TryDiscoverCard)))
                    {
                        serverState.DisconnectServer = server.CloseAssistant();
                    }
                }
                catch (Exception ex)
                {
                    // One failing device ends the scan of every device; the next scan tries them
                    // all again.
                    DiscoveryTrace.TraceEvent(TraceEventType.Error, 0, "DiscoverCards: Exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Find a newly attached sync card and start a server to manage it
        /// </summary>
        /// <param name="device">FTDI device info node</param>
        /// <returns>A sync card server object for the Sync Card detected or a null if no sync card was detected</returns>
        private static NetworkServicePaneSite TryDiscoverCard(FTDI.FT_DEVICE_INFO_NODE device)
        {
            if (device.Description != SyncCardDescription)
            {
                DiscoveryTrace.TraceEvent(TraceEventType.Verbose, 0, "TryDiscoverCard: \"{0}\" not valid", device.Description);
                return null;
            }

            // Serial numbers are compared with == and so are case sensitive.
            var matcher = new SerialNumberMatcher {SerialNumber = device.SerialNumber};

            // A card whose server is already live is skipped, so repeated scans do not open a
            // second connection to it.
            if (DirectoryInvokerPaneSite.AttachAssistant.AttachContext.Any(matcher.Matches))
            {
                DiscoveryTrace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: {0} already discovered and live", matcher.SerialNumber);
                return null;
            }

            DiscoveryTrace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: New Sync Card found");
            var connection = OpenNewConnection(matcher.SerialNumber);

            if (connection == null)
            {
                DiscoveryTrace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: Failed to open FTDI connection to {0}", matcher.SerialNumber);
                return null;
            }

            DiscoveryTrace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: Opened FTDI connection to {0}", matcher.SerialNumber);

            if (!NetworkServicePaneSite.SaveBitmap(connection))
            {
                DiscoveryTrace.TraceEvent(TraceEventType.Error, 0, "TryDiscoverCard: Failed to start Sync Card {0}", matcher.SerialNumber);
                return null;
            }

            DiscoveryTrace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: Sync card {0} started", matcher.SerialNumber);
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: Sync card {0} started", matcher.SerialNumber);
            // A server already registered for this serial is reused, and a new one is created only
            // when none exists.
            var server = DirectoryInvokerPaneSite.AttachAssistant.ChangeMethod(matcher.SerialNumber) ?? CreateServer(matcher.SerialNumber);
            // CreateServer returns null when registration fails; the connection is then closed again.
            if (server == null)
            {
                DiscoveryTrace.TraceEvent(TraceEventType.Error, 0, "TryDiscoverCard: Failed to register Sync Card {0}", matcher.SerialNumber);
                connection.UnregisterProcess();
                return null;
            }
            server.CleanControl(connection);
            return server;
        }

        private static NetworkServicePaneSite CreateServer(string serialNumber)
        {
            var server = new NetworkServicePaneSite(serialNumber);

            if (!DirectoryInvokerPaneSite.AttachAssistant.CloseConfig(server))
            {
                return null;
            }

            return server;
        }

        private static DialogInfoPaneSite OpenNewConnection(string serialNumber)
        {
            DiscoveryTrace.TraceEvent(TraceEventType.Information, 0, "OpenNewConnection " + serialNumber);
            var connection = new DialogInfoPaneSite(serialNumber);

            // The connection is passed to UnregisterProcess even when the open fails, before it is
            // dropped.
            if (!connection.CleanTextFile())
            {
                connection.UnregisterProcess();
                DiscoveryTrace.TraceEvent(TraceEventType.Error, 0, "OpenNewConnection: Failed to open new connection " + serialNumber);
                return null;
            }

            // Waits one second after the open before SortContext is called and the connection is
            // returned.
            Thread.Sleep(1000);
            connection.SortContext();
            return connection;
        }

        /// <summary>
        /// Close servers on a separate thread, stopping the discovery thread first
        /// when closeAll is set.
        /// </summary>
        internal void CleanReference(bool closeAll = false)
        {
            // Closing runs on its own thread because closeAll waits for discovery to stop, and
            // that wait must not block the caller.
            var thread = new Thread(CloseCardsThreadProc) {IsBackground = true, Name = "Sync Card Manager Close Thread Callback"};

            ControlProviderPaneSite.DisconnectServer(thread);
            thread.Start(closeAll);
        }

        /// <summary>
        /// Close servers associated with sync cards.  If closeAll is true the discovery
        /// thread is stopped first and the servers of the attached sync cards are closed;
        /// otherwise the servers of sync cards which are no longer present are closed.
        /// </summary>
        /// <param name="state">state information to determine how to close</param>
        private void CloseCardsThreadProc(object state)
        {
            ControlProviderPaneSite.DisconnectServer();

            // The state is always the bool given to Thread.Start in CleanReference.
            var closeAll = (bool) state;

            if (closeAll)
            {
                StopDiscoveryThread();
            }

            DoCloseCards(closeAll);
        }

        private void DoCloseCards(bool closeAll)
        {
            lock (syncLock)
            {
                try
                {
                    var filter = new MissingCardFilter();
                    var devices = new FTDI().DetachMenu(DiscoveryTrace);

                    if (devices == null)
                    {
                        // When no device list is read, every live server counts as missing and is
                        // closed; with closeAll nothing is closed.
                        if (!closeAll)
                        {
                            foreach (var server in DirectoryInvokerPaneSite.AttachAssistant.AttachContext)
                            {
                                server.ReplaceTemplate();
                            }
                        }

                        return;
                    }

                    filter.Devices = devices.Where(IsSyncCard).ToArray();

                    IEnumerable<NetworkServicePaneSite> servers;

                    if (closeAll)
                    {
                        // With closeAll only servers for cards still attached are closed;
                        // FindServer gives null for cards that have no server.
                        servers = PaneTokenPaneSite.RebuildNode<NetworkServicePaneSite>(filter.Devices.Select(GetSerialNumber).Select(FindServer));
                    }
                    else
                    {
                        // ToArray takes a copy of the matching servers before any is closed, in
                        // case closing one changes AttachContext.
                        servers = DirectoryInvokerPaneSite.AttachAssistant.AttachContext.Where(filter.IsMissing).ToArray();
                    }

                    foreach (var server in servers)
                    {
                        server.ReplaceTemplate();
                    }
                }
                catch (Exception ex)
                {
                    DiscoveryTrace.TraceEvent(TraceEventType.Error, 0, "ERROR: DoCloseCards: Exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Take action when plugged in or unplugged event is detected.
        /// </summary>
        private void HandleUsbEvent(object sender, EventArrivedEventArgs eventArgs)
        {
            // The WMI handler can still fire after discovery has been disabled, so its event is
            // logged and ignored here.
            if (!CleanTextFile)
            {
                DiscoveryTrace.TraceEvent(TraceEventType.Error, 0, "HandleUsbEvent called, but discovery may not run in the current environment");
                return;
            }

            switch (Singleton<PackageTokenPaneSite>.Instance.AllocateForm(eventArgs))
            {
                case PackageTokenPaneSite.ServerPaneSite.Inserted:
                    // Plugged in
                    OnCardPluggedIn();
                    return;
                case PackageTokenPaneSite.ServerPaneSite.Removed:
                    // unplugged
                    OnCardUnplugged();
                    return;
                default:
                    return;
            }
        }

        private static bool IsSyncCard(FTDI.FT_DEVICE_INFO_NODE device)
        {
            return device.Description == SyncCardDescription;
        }

        private static string GetSerialNumber(FTDI.FT_DEVICE_INFO_NODE device)
        {
            return device.SerialNumber;
        }

        private static NetworkServicePaneSite FindServer(string serialNumber)
        {
            var lookup = new ServerLookup {SerialNumber = serialNumber};
            return DirectoryInvokerPaneSite.AttachAssistant.AttachContext.FirstOrDefault(lookup.Matches);
        }

        /// <summary>
        /// Gives Lazy&lt;T&gt; a way to call the private constructor.
        /// </summary>
        private static MemoryFactoryPaneSite CreateInstance() => new MemoryFactoryPaneSite();

        #region Nested type: SerialNumberMatcher

        private sealed class SerialNumberMatcher
        {
            public string SerialNumber;

            public bool Matches(NetworkServicePaneSite server)
            {
                return server.DisconnectVector == SerialNumber;
            }
        }

        #endregion

        #region Nested type: MissingCardFilter

        private sealed class MissingCardFilter
        {
            public FTDI.FT_DEVICE_INFO_NODE[] Devices;

            public bool IsMissing(NetworkServicePaneSite server)
            {
                // A server counts as missing when its serial number matches no device in Devices,
                // so an empty array marks every server missing.
                return !(from device in Devices
                         select device.SerialNumber).Contains(server.DisconnectVector);
            }
        }

        #endregion

        #region Nested type: ServerLookup

        private sealed class ServerLookup
        {
            public string SerialNumber;

            public bool Matches(NetworkServicePaneSite server)
            {
                return server.DisconnectVector == SerialNumber;
            }
        }

        #endregion
    }
}
