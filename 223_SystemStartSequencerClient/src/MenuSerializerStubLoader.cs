/*
 * Connects this process to a start sequencer service over a duplex WCF named-pipe channel and
 * sends it startup and close progress, errors, pings, and requests for GC dumps, stack dumps,
 * restarts and exits. One lazily created instance, reached through FormatQueue, owns one channel
 * guarded by the keywordsCount lock. Each outgoing call takes the lock, lets DetachBitmap build a
 * channel if none exists, checks DetachDrive, and skips the call when the channel is unusable
 * (and, for calls that carry AppName, when AppName is blank). AllocateCommand runs the background
 * ping loop, which also tests whether the WPF dispatcher still responds, while the sequencer calls
 * back through the callback object built in the constructor. OrderLine must run first to supply
 * AppName and the actions those callbacks run, and progress reporting only talks to the sequencer
 * when the process was started with the -ssss argument.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using Microsoft.Win32;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;

namespace SystemStartSequencerClient
{
    public sealed class MenuSerializerStubLoader : ConditionManagerStubLoader, IDisposable
    {

        /// <summary>
        /// Ping interval in milliseconds for AllocateCommand, and the amount subtracted from
        /// rootValues on each pass. Methods with a parameter named urlList hide this constant, so
        /// only AllocateCommand and UnregisterDomain read it.
        /// </summary>
        private const int urlList = 3000;
        /// <summary>
        /// Total GUI testing start delay in milliseconds and the starting value of rootValues; with
        /// 3000 ms passes the first responsiveness check runs on the 41st pass, roughly two minutes
        /// after the loop starts.
        /// </summary>
        private const int cancelInitialized = 120000;
        /// <summary>
        /// Longest time in milliseconds that FormatDomain waits for a running stack dump to finish.
        /// OrderLine has a parameter of the same name that hides it.
        /// </summary>
        private const int parentVersion = 5000;

        /// <summary>
        /// Channel proxy to the sequencer. It is null until DetachBitmap builds it and becomes null
        /// again after a fault, a Closed state, a failed loop pass or Dispose; it is read and
        /// replaced under the keywordsCount lock.
        /// </summary>
        private ISystemStartSequencer childUrl;

        /// <summary>
        /// Factory that created childUrl. It is released before a new channel is built and on
        /// Dispose.
        /// </summary>
        private DuplexChannelFactory<ISystemStartSequencer> channelFactory;

        /// <summary>
        /// Built from FormatDomain, ReduceFile, FreeAddin and CloseNetwork and passed as the
        /// InstanceContext object of every duplex factory, so sequencer callbacks are received
        /// through it.
        /// </summary>
        private readonly ISystemStartSequencerCallback userDataID;
        /// <summary>
        /// Set by OrderLine to say that the process has a GUI; only then does AllocateCommand run
        /// the dispatcher responsiveness check.
        /// </summary>
        private bool queryCache;
        /// <summary>
        /// Action from OrderLine that FormatDomain runs after any running stack dump has finished
        /// or 5000 ms have passed.
        /// </summary>
        private Action containerCollection;
        /// <summary>
        /// Action from OrderLine that FreeAddin runs once; when it is null, close progress goes
        /// straight to 100.
        /// </summary>
        private Action categoryEnabled;
        /// <summary>
        /// Tail of the chain of start-progress sends. Each new send is attached with ContinueWith,
        /// so sends reach the sequencer in the order they were accepted and never overlap.
        /// </summary>
        private Task lineList;
        /// <summary>
        /// Tail of the chain of close-progress sends, chained the same way as lineList.
        /// </summary>
        private Task namesLength;

        /// <summary>
        /// Last start-progress percent accepted by ExitIcon. It starts at 0, so negative values are
        /// always rejected.
        /// </summary>
        private int userDataInitialized;

        private DiscoveryClient categoryID = new DiscoveryClient(new UdpDiscoveryEndpoint());
        /// <summary>
        /// Lock that guards childUrl and channelFactory and serialises every call made on the
        /// channel.
        /// </summary>
        private readonly object keywordsCount = new object();
        /// <summary>
        /// Last close-progress percent accepted by CloneServer. It starts at 0.
        /// </summary>
        private int variableCollection;
        /// <summary>
        /// True while a stack dump runs. QuotePackage and ReduceFile refuse to start a second dump,
        /// FormatDomain waits on it, and both dump paths clear it in finally.
        /// </summary>
        private bool userDataCollection;
        /// <summary>
        /// Set by FormatDomain; after that DisconnectImage sends no exit request.
        /// </summary>
        private bool rootWindow;
        /// <summary>
        /// Remaining GUI testing delay in milliseconds, counted down by AllocateCommand on each
        /// pass.
        /// </summary>
        private int rootValues = cancelInitialized;
        /// <summary>
        /// True while the GUI counts as responsive. It is cleared when a probe is posted to the
        /// dispatcher and set again when the dispatcher runs RebuildToolbar.
        /// </summary>
        private bool keywordsPosition = true;
        /// <summary>
        /// Makes RemoveResource request at most one GC dump; nothing in this class clears it.
        /// </summary>
        private bool handlerCollection;
        /// <summary>
        /// Set by the STop terminal command; Ping calls stop for the rest of the process.
        /// </summary>
        private bool wrapperLength;
        /// <summary>
        /// Set by the StopGui terminal command; PingGui calls stop for the rest of the process.
        /// </summary>
        private bool nodePosition;

        /// <summary>
        /// Event arguments for userData that carry one progress percentage. Its field and
        /// constructor parameter named urlList hide the outer constant.
        /// </summary>
        public class NetworkConverterStubLoader : EventArgs
        {

            private int urlList;

            public NetworkConverterStubLoader(int urlList)
            {

                // The value goes through the private setter, so it cannot change after
                // construction.
                StartupPercent = urlList;

            }

            public int StartupPercent {

                get {

                    return urlList;

                }

                private set {

                    urlList = value;

                }

            }

        }

        /// <summary>
        /// Raised by CloseNetwork with the percent it has just stored in
        /// TotalStartupProgressPercent.
        /// </summary>
        public event EventHandler<NetworkConverterStubLoader> userData;

        private static readonly SeverityTraceSource colorList;
        /// <summary>
        /// Holds the single instance. The first read of FormatQueue runs the private constructor,
        /// which subscribes to system, memory and network events and registers the terminal
        /// commands.
        /// </summary>
        private static readonly Lazy<MenuSerializerStubLoader> nextFont;
        /// <summary>
        /// Set once by FreeAddin; CloneServer drops every close-progress value until it is true.
        /// </summary>
        private bool syncObjectInitialized;
        private string lockSet;
        private int lastOptions;
        /// <summary>
        /// Cached predicate for CloneDevice, so every read reuses one delegate.
        /// </summary>
        private static Func<string, bool> outputList;
        private static Func<MenuSerializerStubLoader> nextWrapper;
        /// <summary>
        /// One-minute open, send and close timeout for the pipe binding.
        /// </summary>
        private readonly TimeSpan filterInitialized = new TimeSpan(0, 1, 0);
        /// <summary>
        /// Receive timeout of 24 days, 20 hours, 31 minutes and 23 seconds, far longer than the
        /// one-minute timeouts used for the other operations.
        /// </summary>
        private readonly TimeSpan uriToken = new TimeSpan(24, 20, 31, 23);

        /// <summary>
        /// Only sets up the trace source and the lazy factory; no instance exists until FormatQueue
        /// is first read.
        /// </summary>
        static MenuSerializerStubLoader() {

            colorList = new SeverityTraceSource("SystemStartSequencerClient", SourceLevels.Warning, true, false);

            nextFont = new Lazy<MenuSerializerStubLoader>(nextWrapper ?? (nextWrapper = PrintVector));

        }

        /// <summary>
        /// Private, so FormatQueue is the only way to obtain an instance.
        /// </summary>
        private MenuSerializerStubLoader() {

            userDataID = new ConnectionTableStubLoader(FormatDomain, ReduceFile, FreeAddin, CloseNetwork);

            // If subscribing to SessionEnding throws, the error is traced and construction
            // continues without the stack dump at session end.
            try {

                SystemEvents.SessionEnding += QuotePackage;

            } catch (Exception eArg) {

                colorList.TraceEvent(TraceEventType.Error, 0, "Could not subscribe to SessionEnding event because {0}", eArg);

            }

            // One memory event leads to a single GC dump request and the other leads to a restart
            // request.
            MenuLoader.rootWindow += RemoveResource;
            MenuLoader.rootValues += TestMethod;
            // Registers the diagnostic terminal commands before any network events are handled.
            DisconnectSymbol();
            // When the network database becomes discoverable, DetachBuilder reports its local
            // information endpoint to the sequencer.
            NetworkDatabase.Instance.NowDiscoverable += DetachBuilder;

        }

        /// <summary>
        /// The shared instance, created on first read; all static entry points go through it.
        /// </summary>
        public static MenuSerializerStubLoader FormatQueue {

            get { return nextFont.Value; }

        }

        /// <summary>
        /// Does nothing unless the process was started with -ssss. The endpoint is reported under
        /// the lock with a channel built on demand, and every exception, including one from
        /// discovery, is traced and swallowed so that the network event source never sees it.
        /// </summary>
        private void DetachBuilder(object urlList, NowDiscoverableEventArgs cancelInitialized) {

            try {

                if (CloneDevice) {

                    lock (keywordsCount) {

                        DetachBitmap();

                        if (DetachDrive()) {

                            var eKey = AppName;

                            if (!string.IsNullOrWhiteSpace(eKey)) {

                                try {

                                    childUrl.InformLocalInformationEndpoint(AppName, cancelInitialized.LocalInformationEndpoint);

                                }
                                catch (Exception ex) {

                                    colorList.TraceEvent(TraceEventType.Error, 0, "OnNowDiscoverable: Failed calling InformLocalInformationEndpoint with {0}", ex.Message);

                                }

                            } else {

                                colorList.TraceEvent(TraceEventType.Error, 0, "OnNowDiscoverable: OnNowDiscoverable called but AppName is empty!");

                            }

                        }

                    }

                    // The subscription and the discovery start happen outside the lock and even
                    // when no endpoint could be reported. The handler is removed before it is
                    // added, so it stays subscribed once.
                    NetworkDatabase.Instance.DeliverLocalEndpoints -= SearchConfig;
                    NetworkDatabase.Instance.DeliverLocalEndpoints += SearchConfig;
                    NetworkDatabase.Instance.StartLocalDiscovery();

                }

            }
            catch (Exception exobjectException) {

                colorList.TraceEvent(TraceEventType.Error, 0, "OnNowDiscoverable: Exception {0}", exobjectException);

            }

        }

        /// <summary>
        /// Handler for DeliverLocalEndpoints that asks the sequencer for this app's local
        /// endpoints. Unlike DetachBuilder, it traces a launch without -ssss as an error.
        /// </summary>
        private void SearchConfig(object urlList, EventArgs cancelInitialized) {

            try {

                if (CloneDevice) {

                    lock (keywordsCount) {

                        DetachBitmap();

                        if (DetachDrive()) {

                            var eKey = AppName;

                            if (!string.IsNullOrWhiteSpace(eKey)) {

                                try {

                                    childUrl.RequestLocalEndpoints(AppName);

                                }
                                catch (Exception ex) {

                                    colorList.TraceEvent(TraceEventType.Error, 0, "OnDeliverLocalEndpoints: Failed to request local endpoints because {0}", ex.Message);

                                }

                            } else {

                                colorList.TraceEvent(TraceEventType.Error, 0, "OnNowDiscoverable: OnNowDiscoverable called but AppName is empty!");

                            }

                        }

                    }

                } else {

                    colorList.TraceEvent(TraceEventType.Error, 0, "OnDeliverLocalEndpoints: Not started via System Start Sequencer!");

                }

            }
            catch (Exception exobjectException) {

                colorList.TraceEvent(TraceEventType.Error, 0, "OnDeliverLocalEndpoints: Exception: {0}", exobjectException);

            }

        }

        /// <summary>
        /// Set only by OrderLine. Until then every call that carries the name is skipped with an
        /// error trace.
        /// </summary>
        public string AppName {

            get {

                return lockSet;

            }

            private set {

                lockSet = value;

            }

        }

        /// <summary>
        /// Last value passed to CloseNetwork, whether it came from a sequencer callback or from
        /// ExtractQueue in a launch without -ssss.
        /// </summary>
        public int TotalStartupProgressPercent {

            get {

                return lastOptions;

            }

            private set {

                lastOptions = value;

            }

        }

        /// <summary>
        /// High-memory handler. handlerCollection is set after the request is queued, so later
        /// events are ignored for the rest of the process.
        /// </summary>
        private void RemoveResource(object urlList, EventArgs cancelInitialized) {

            if (handlerCollection) {

                return;

            }

            colorList.TraceEvent(TraceEventType.Error, 0, "High memory use - requesting a GC dump.");

            var eKey = AppName;

            UpdateStream(eKey);

            handlerCollection = true;

        }

        /// <summary>
        /// Maximum-memory handler. It has no guard, so each event queues another restart request on
        /// its own task.
        /// </summary>
        private void TestMethod(object urlList, EventArgs cancelInitialized) {

            colorList.TraceEvent(TraceEventType.Error, 0, "Maximum memory use exceeded - requesting a restart.");

            var eKey = AppName;

            ExitTreeNode(eKey, "Maximum memory use exceeded");

        }

        /// <summary>
        /// Session-ending handler that writes a stack dump to the log before the session closes.
        /// </summary>
        private void QuotePackage(object urlList, SessionEndingEventArgs cancelInitialized) {

            colorList.TraceEvent(TraceEventType.Critical, 0, "Got session ending event. ");

            // Returns at once if a dump is already running, so overlapping session-ending events
            // or sequencer requests produce one dump.
            if (userDataCollection) {

                return;

            }

            userDataCollection = true;

            try {

                try {

                    PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT SYSTEM SHUTDOWN BEGINS.. ####");

                    StubCollection.SelectMenu();

                    PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT SYSTEM SHUTDOWN COMPLETE ####");

                }
                catch (Exception th) {

                    colorList.TraceEvent(TraceEventType.Error, 0, "Failed to dump stack because {0}", th);

                }

            }
            finally {

                // The flag is cleared in finally, so a failed dump does not block later dumps.
                StoreEventArgsStubLoader.DisconnectDialog();
                userDataCollection = false;

            }

        }

        /// <summary>
        /// Sequencer callback. It first sets rootWindow so DisconnectImage stops sending exit
        /// requests, then polls every 100 ms until no stack dump is running or 5000 ms have passed,
        /// then runs the OrderLine action. Example: at TickCount 10000 the deadline is 15000, so a
        /// dump still running at 15000 is no longer waited for.
        /// </summary>
        private void FormatDomain() {

            rootWindow = true;

            var eKey = Environment.TickCount + parentVersion;

            while ((userDataCollection) && (Environment.TickCount < eKey)) {

                Thread.Sleep(100);

            }

            if (containerCollection != null) {

                containerCollection();

            }

        }

        /// <summary>
        /// Sequencer callback that starts a stack dump on a thread-pool task and returns at once;
        /// DisposeDatabase clears the flag when the dump ends.
        /// </summary>
        private void ReduceFile() {

            if (!userDataCollection) {

                userDataCollection = true;

                Task.Factory.StartNew(DisposeDatabase);

            }

        }

        /// <summary>
        /// Sequencer callback that runs at most once, because syncObjectInitialized is checked and
        /// set first.
        /// </summary>
        private void FreeAddin() {

            if (syncObjectInitialized) {

                return;

            }

            syncObjectInitialized = true;

            if (categoryEnabled != null) {

                // syncObjectInitialized is already true here; without it CloneServer would drop
                // these values.
                CloneServer(0);

                categoryEnabled();

            } else {

                CloneServer(100);

            }

        }

        /// <summary>
        /// Stores the percent and raises userData; it does not talk to the sequencer.
        /// </summary>
        private void CloseNetwork(int urlList) {

            TotalStartupProgressPercent = urlList;

            // Copying the delegate first means a handler that unsubscribes between the check and
            // the call cannot cause a null invocation.
            var eKey1 = userData;

            if (eKey1 != null) {

                eKey1(this, new NetworkConverterStubLoader(urlList));

            }

        }

        /// <summary>
        /// Queues a start-progress send. Values lower than the last accepted one or above 100 are
        /// dropped with a warning, and equal values are sent again. Example: 10, 50, 30, 50, 120
        /// sends 10, 50 and 50 and drops 30 and 120.
        /// </summary>
        private void ExitIcon(int urlList) {

            if (urlList < userDataInitialized) {

                colorList.TraceEvent(TraceEventType.Warning, 0, "Not sending progress {0} as last sent was {1}", urlList, userDataInitialized);
                return;

            }

            if (urlList > 100) {

                colorList.TraceEvent(TraceEventType.Warning, 0, "Not sending progress {0} as larger than 100", urlList);
                return;

            }

            userDataInitialized = urlList;

            // The first send starts a task and every later one continues the previous task, so a
            // slow or failing send delays but never reorders the next one.
            if (lineList == null) {

                lineList = Task.Factory.StartNew(DeleteSolution, urlList);

            } else {

                lineList = lineList.ContinueWith(cancelInitialized => DeleteSolution(urlList));

            }

        }

        /// <summary>
        /// Scans the command-line arguments on every read for an exact, case-sensitive -ssss.
        /// </summary>
        public static bool CloneDevice {

            get {

                return Environment.GetCommandLineArgs().Any(outputList ?? (outputList = ToggleConfig));

            }

        }

        /// <summary>
        /// Progress entry point: with -ssss it queues a send to the sequencer, otherwise it only
        /// updates TotalStartupProgressPercent and raises userData.
        /// </summary>
        public static void ExtractQueue(int urlList) {

            if (CloneDevice) {

                FormatQueue.ExitIcon(urlList);

            } else {

                FormatQueue.CloseNetwork(urlList);

            }

        }

        /// <summary>
        /// Queues a close-progress send with the same rules as ExitIcon, but only after FreeAddin
        /// has run; earlier values are dropped silently and do not update variableCollection.
        /// </summary>
        private void CloneServer(int urlList) {

            if (!syncObjectInitialized) {

                return;

            }

            if (urlList < variableCollection) {

                colorList.TraceEvent(TraceEventType.Warning, 0, "Not sending progress {0} as last sent was {1}", urlList, variableCollection);
                return;

            }

            if (urlList > 100) {

                colorList.TraceEvent(TraceEventType.Warning, 0, "Not sending progress {0} as larger than 100", urlList);
                return;

            }

            variableCollection = urlList;

            if (namesLength == null) {

                namesLength = Task.Factory.StartNew(OpenActivator, urlList);

            } else {

                namesLength = namesLength.ContinueWith(cancelInitialized => OpenActivator(urlList));

            }

        }

        /// <summary>
        /// Close-progress entry point; without -ssss the value is ignored.
        /// </summary>
        public static void ResolveDirectory(int urlList) {

            if (CloneDevice) {

                FormatQueue.CloneServer(urlList);

            }

        }

        /// <summary>
        /// Installs the process-wide exception handlers. Pass true only when a WPF Application
        /// exists, because Application.Current is null otherwise. Each call adds the handlers
        /// again, so calling twice makes every handler run twice.
        /// </summary>
        public static void FindMenu(bool urlList = false) {

            AppDomain.CurrentDomain.UnhandledException += IncreaseProcess;

            if (urlList) {

                Application.Current.Dispatcher.UnhandledException += SortNetwork;

            }

            TaskScheduler.UnobservedTaskException += FindAddin;

        }

        /// <summary>
        /// A Created channel counts as usable because it opens on its first call. Callers hold
        /// keywordsCount when they check it.
        /// </summary>
        private bool DetachDrive() {

            return childUrl != null && (((IChannel)childUrl).State == CommunicationState.Created || ((IChannel)childUrl).State == CommunicationState.Opened);

        }

        /// <summary>
        /// Task body for ExitIcon. The state object is the boxed percent. Errors are traced at
        /// warning level and not rethrown, so the task completes normally and the next chained send
        /// still runs.
        /// </summary>
        private void DeleteSolution(object urlList) {

            try {

                try {

                    StoreEventArgsStubLoader.SplitStore("StartProgressTask");

                    var eKey = (int)urlList;

                    lock (keywordsCount) {

                        DetachBitmap();

                        if (DetachDrive()) {

                            var eKey1 = AppName;

                            if (!string.IsNullOrWhiteSpace(eKey1)) {

                                childUrl.StartProgress(AppName, Environment.Is64BitProcess, eKey);

                            } else {

                                colorList.TraceEvent(TraceEventType.Error, 0, "StartProgressTask: attempt to call StartProgress with empty AppName");

                            }

                        }

                    }

                }
                catch (Exception th) {

                    colorList.TraceEvent(TraceEventType.Warning, 0, "StartProgressTask: error sending start progress: {0}", th);

                }

            }
            finally {

                StoreEventArgsStubLoader.DisconnectDialog();

            }

        }

        /// <summary>
        /// Task body for CloneServer, built like DeleteSolution but also writing every send to the
        /// always-on trace.
        /// </summary>
        private void OpenActivator(object urlList) {

            try {

                try {

                    StoreEventArgsStubLoader.SplitStore("CloseProgressTask");

                    var eKey = (int)urlList;

                    lock (keywordsCount) {

                        DetachBitmap();

                        if (DetachDrive()) {

                            var eKey1 = AppName;

                            if (!string.IsNullOrWhiteSpace(eKey1)) {

                                PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "Sending close progress of {0}%", eKey);

                                childUrl.CloseProgress(AppName, Environment.Is64BitProcess, eKey);

                            } else {

                                colorList.TraceEvent(TraceEventType.Error, 0, "CloseProgressTask: attempt to call CloseProgress with empty AppName");

                            }

                        }

                    }

                }
                catch (Exception th) {

                    colorList.TraceEvent(TraceEventType.Warning, 0, "CloseProgressTask: error sending close progress: {0}", th);

                }
            }
            finally {

                StoreEventArgsStubLoader.DisconnectDialog();

            }

        }

        /// <summary>
        /// Sends FlagError on a new task so the caller does not wait on the pipe.
        /// </summary>
        public void CopyNetwork(Exception urlList) {

            new Task(RegisterSymbol, urlList).Start();

        }

        /// <summary>
        /// Sends the exception text synchronously under the lock. All failures, including a failure
        /// to build the channel, are traced and swallowed.
        /// </summary>
        public void DetachAction(Exception urlList) {

            try {

                lock (keywordsCount) {

                    DetachBitmap();

                    if (DetachDrive()) {

                        var eKey = AppName;

                        if (!string.IsNullOrWhiteSpace(eKey)) {

                            try {

                                // A null exception is sent as fixed placeholder text rather than
                                // an empty string.
                                childUrl.FlagError(AppName, urlList != null ? urlList.ToString() : "No exception information");

                            }
                            catch (Exception ex) {

                                colorList.TraceEvent(TraceEventType.Error, 0, "FlagError: Failed calling FlagError with {0}", ex.Message);

                            }

                        } else {

                            colorList.TraceEvent(TraceEventType.Error, 0, "FlagError: attempt to call FlagError with empty AppName");

                        }

                    }
                }

            }
            catch (Exception exobjectException) {

                colorList.TraceEvent(TraceEventType.Error, 0, "FlagError: Exception {0}", exobjectException);

            }

        }

        /// <summary>
        /// Task body for CopyNetwork. A state object that is not an Exception becomes null and is
        /// sent as the placeholder text.
        /// </summary>
        private void RegisterSymbol(object urlList) {

            var eKey = urlList as Exception;

            try {

                StoreEventArgsStubLoader.SplitStore("FlagErrorTask");

                DetachAction(eKey);

            }
            catch (Exception fa) {

                colorList.TraceEvent(TraceEventType.Warning, 0, "FlagErrorTask: error sending error information: {0}", fa);

            }
            finally {

                StoreEventArgsStubLoader.DisconnectDialog();

            }

        }

        /// <summary>
        /// Queues a GC dump request for the given app id and returns without waiting for the send.
        /// </summary>
        private void UpdateStream(string urlList) {

            var eKey = urlList;

            Task.Factory.StartNew(() =>

                                   {

                                       colorList.TraceEvent(TraceEventType.Information, 0, "RequestGcDump: Request GC dump of AppId \"{0}\"", eKey);

                                       try {

                                           try {

                                               StoreEventArgsStubLoader.SplitStore("RequestGcDump");

                                               lock (keywordsCount) {

                                                   DetachBitmap();

                                                   if (DetachDrive()) {

                                                       if (!string.IsNullOrWhiteSpace(eKey)) {

                                                           childUrl.RequestGcDump(eKey);

                                                       } else {

                                                           colorList.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: attempt to call RequestGcDump with empty AppId");

                                                       }

                                                   } else {

                                                       colorList.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: Cannot RequestGcDump as client is not created and opened.");

                                                   }

                                               }

                                           }
                                           catch (Exception th) {

                                               colorList.TraceEvent(TraceEventType.Warning, 0, "RequestGcDump: error sending GC dump request: {0}", th);

                                               // Nothing waits on this task, so the rethrown
                                               // exception leaves a faulted task that can later
                                               // reach TaskScheduler.UnobservedTaskException and
                                               // FindAddin.
                                               throw;

                                           }

                                       }
                                       finally {

                                           StoreEventArgsStubLoader.DisconnectDialog();

                                       }

                                   }

                );

        }

        /// <summary>
        /// Sends the request to dump the stacks of all apps on the calling thread and rethrows any
        /// failure to the caller after tracing it.
        /// </summary>
        public void SelectAction() {

            colorList.TraceEvent(TraceEventType.Error, 0, "RequestCompleteStackDump: Request Stack dump of all Apps");

            try {

                lock (keywordsCount) {

                    DetachBitmap();

                    if (DetachDrive()) {

                        childUrl.RequestCompleteStackDump();

                    } else {

                        colorList.TraceEvent(TraceEventType.Error, 0, "RequestCompleteStackDump: Cannot RequestCompleteStackDump as client is not created and opened.");

                    }

                }

            }
            catch (Exception th) {

                colorList.TraceEvent(TraceEventType.Error, 0, "RequestCompleteStackDump: error sending Complete Stack dump request: {0}", th);

                throw;

            }
            finally {

                StoreEventArgsStubLoader.DisconnectDialog();

            }

        }

        /// <summary>
        /// Queues a restart request for the given app id with a reason; failures fault the task as
        /// in UpdateStream.
        /// </summary>
        public void ExitTreeNode(string urlList, string cancelInitialized) {

            var eKey = urlList;
            var eKey1 = cancelInitialized;

            Task.Factory.StartNew(() =>

                                   {

                                       colorList.TraceEvent(TraceEventType.Information, 0, "RequestRestart: Request restart with AppId \"{0}\" because \"{1}\"", eKey, eKey1);

                                       try {

                                           try {

                                               StoreEventArgsStubLoader.SplitStore("RequestRestart");

                                               lock (keywordsCount) {

                                                   DetachBitmap();

                                                   if (DetachDrive()) {

                                                       if (!string.IsNullOrWhiteSpace(eKey)) {

                                                           childUrl.RequestRestart(eKey, eKey1);

                                                       } else {

                                                           colorList.TraceEvent(TraceEventType.Error, 0, "RequestRestart: attempt to call RequestRestart with empty AppId");

                                                       }

                                                   } else {

                                                       colorList.TraceEvent(TraceEventType.Error, 0, "RequestRestart: Cannot RequestRestart as client is not created and opened.");

                                                   }

                                               }
                                           }
                                           catch (Exception th) {

                                               colorList.TraceEvent(TraceEventType.Warning, 0, "RequestRestart: error sending restart request: {0}", th);

                                               throw;
                                           }
                                       }
                                       finally {

                                           StoreEventArgsStubLoader.DisconnectDialog();

                                       }

                                   }

                );

        }

        /// <summary>
        /// Sends a non-blocking exit request unless FormatDomain has already run. Failures are
        /// traced and swallowed.
        /// </summary>
        public void DisconnectImage() {

            if (!rootWindow) {

                try {

                    lock (keywordsCount) {

                        DetachBitmap();

                        if (DetachDrive()) {

                            childUrl.RequestExit(false);

                        }

                    }

                }
                catch (Exception th) {

                    colorList.TraceEvent(TraceEventType.Warning, 0, "RequestExit: error sending exit request: {0}", th);

                }

            }

        }

        /// <summary>
        /// Returns true only when the shutdown request was sent without an exception, and false
        /// when no usable channel exists or the call fails.
        /// </summary>
        public bool SelectActivity() {

            var eKey = false;

            try {

                lock (keywordsCount) {

                    DetachBitmap();

                    if (DetachDrive()) {

                        childUrl.RequestExitAndShutdown(false);
                        eKey = true;

                    }

                }

            }
            catch (Exception th) {

                colorList.TraceEvent(TraceEventType.Warning, 0, "RequestExitAndShutdown: error sending exit request: {0}", th);
                eKey = false;

            }

            return eKey;

        }

        /// <summary>
        /// Background loop that pings every urlList ms until GenerateReference is signalled.
        /// </summary>
        protected override void AllocateCommand() {

            StoreEventArgsStubLoader.QuoteOptions();

            // WaitOne returns false on timeout, so the loop runs once per 3000 ms and ends as soon
            // as GenerateReference is signalled.
            while (!GenerateReference.WaitOne(urlList)) {

                try {

                    lock (keywordsCount) {

                        DetachBitmap();

                        if (DetachDrive()) {

                            try {

                                // Ping runs on every pass until the STop command sets
                                // wrapperLength, and a failed ping does not stop the other steps
                                // of the pass.
                                if (!wrapperLength) {

                                    var eKey = AppName;

                                    if (!string.IsNullOrWhiteSpace(eKey)) {

                                        try {

                                            childUrl.Ping(eKey, Environment.Is64BitProcess);

                                        }
                                        catch (Exception ex) {

                                            colorList.TraceEvent(TraceEventType.Error, 0, "OnRun: Failed to Ping System Start Sequencer because {0}", ex.Message);

                                        }

                                    } else {

                                        colorList.TraceEvent(TraceEventType.Error, 0, "OnRun: Attempt to call Ping with empty AppName");

                                    }

                                }

                                // PingGui is sent only while the GUI counts as responsive, so a
                                // blocked dispatcher silences it until RebuildToolbar runs.
                                if ((keywordsPosition) && (!nodePosition)) {

                                    var eKey = AppName;

                                    if (!string.IsNullOrWhiteSpace(eKey)) {

                                        try {

                                            childUrl.PingGui(eKey);

                                        }
                                        catch (Exception ex) {

                                            colorList.TraceEvent(TraceEventType.Error, 0, "OnRun: Failed to PingGui System Start Sequencer because {0}", ex.Message);

                                        }

                                    } else {

                                        colorList.TraceEvent(TraceEventType.Error, 0, "OnRun: Attempt to call PingGui with empty AppName");

                                    }

                                }

                                // Responsiveness check: once the delay has run out,
                                // keywordsPosition is cleared and RebuildToolbar is posted to the
                                // dispatcher. If the UI thread runs it within 3000 ms, the next
                                // pass sees true and posts again; if it does not, PingGui stops
                                // and no second probe is queued.
                                if (queryCache) {

                                    if ((rootValues <= 0) && (keywordsPosition)) {

                                        keywordsPosition = false;

                                        // Without an Application or dispatcher the GUI is treated
                                        // as responsive, so PingGui continues.
                                        if ((Application.Current == null) || (Application.Current.Dispatcher == null)) {

                                            keywordsPosition = true;

                                        } else {

                                            Application.Current.Dispatcher.BeginInvoke(new Action(RebuildToolbar));

                                        }

                                    } else {

                                        // This also runs after the delay has expired while a probe
                                        // is still pending; rootValues then only grows more
                                        // negative, which does not change the check.
                                        rootValues -= urlList;

                                    }

                                }

                            }
                            catch (Exception th) {

                                // Reached by exceptions that the per-call handlers do not catch.
                                // The channel is dropped so the next pass builds a fresh one, and
                                // the lock is re-entrant on this thread.
                                colorList.TraceEvent(TraceEventType.Error, 0, "OnRun: Ping failed: " + th);

                                lock (keywordsCount) {

                                    if (childUrl != null) {

                                        ((IChannel)childUrl).Abort();
                                        childUrl = null;

                                    }

                                }

                            }

                        } else {

                            // A Closed channel means the sequencer side went away. It is discarded
                            // and DetachBitmap builds a new one on the next pass.
                            if ((childUrl != null)) {

                                if (((IChannel)childUrl).State == CommunicationState.Closed) {

                                    colorList.TraceEvent(TraceEventType.Information, 0, "OnRun: client state: " + ((IChannel)childUrl).State + ". Closing client ...");
                                    ((IChannel)childUrl).Abort();
                                    childUrl = null;

                                }

                            }

                        }

                    }

                }
                catch (Exception th) {

                    colorList.TraceEvent(TraceEventType.Error, 0, "OnRun: Main thread exception: " + th);

                }
            }

        }

        /// <summary>
        /// Stops the base worker first, then releases the channel and its factory and closes the
        /// discovery client once. Later calls find them null.
        /// </summary>
        public void Dispose() {

            AllocateNode();

            lock (keywordsCount) {

                if (childUrl != null) {

                    ((IChannel)childUrl).Abort();
                    childUrl = null;

                }

                if (channelFactory != null) {

                    channelFactory.Abort();
                    channelFactory = null;

                }

                if (categoryID != null) {

                    categoryID.Close();
                    categoryID = null;

                }

            }

        }

        /// <summary>
        /// Must be called before any call that carries AppName. Its parameters parentVersion and
        /// childUrl hide the constant and the field of the same names, so the channel is not
        /// touched here.
        /// </summary>
        public void OrderLine(string urlList, bool cancelInitialized, Action parentVersion, Action childUrl) {

            AppName = urlList;
            queryCache = cancelInitialized;
            containerCollection = parentVersion;
            categoryEnabled = childUrl;

            PublishDockingPane("System Start Sequencer Client");

        }

        /// <summary>
        /// Faulted handler of the current channel, raised by WCF on its own thread. The proxy is
        /// aborted and dropped under the lock, and the next locked call rebuilds it.
        /// </summary>
        private void InsertMenuItem(object urlList, EventArgs cancelInitialized) {

            colorList.TraceEvent(TraceEventType.Error, 0, "CommsObFaulted: Aborting current client");

            lock (keywordsCount) {

                if (childUrl != null) {

                    ((IChannel)childUrl).Abort();
                    childUrl = null;

                }
            }

        }

        /// <summary>
        /// Callers must hold keywordsCount. It returns early while any proxy exists, whatever its
        /// state, and relies on the ping loop or the Faulted handler to clear a dead one.
        /// </summary>
        private void DetachBitmap() {

            if (childUrl != null) {

                return;

            }

            if (channelFactory != null) {

                channelFactory.Abort();
                channelFactory = null;

            }

            var eKey = RebuildConfig();

            var eKey1 = new EndpointAddress("net.pipe://localhost/SSS/pipe");

            var eKey2 = new DuplexChannelFactory<ISystemStartSequencer>(new InstanceContext(userDataID), eKey, eKey1);

            // The factory is kept so it can be released, and the channel is not opened here. It
            // opens on first use.
            channelFactory = eKey2;
            childUrl = eKey2.CreateChannel();
            ((IChannel)childUrl).Faulted += InsertMenuItem;

        }

        /// <summary>
        /// Builds the unsecured, buffered named-pipe binding used for every channel, with the
        /// maximum buffer and message sizes and at most 10 connections.
        /// </summary>
        private NetNamedPipeBinding RebuildConfig() {

            NetNamedPipeBinding eKey;

            var eKey1 = new NetNamedPipeBinding {

                Security = {

                    Mode = NetNamedPipeSecurityMode.None

                },

                TransactionFlow = false,
                TransferMode = TransferMode.Buffered,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MaxBufferPoolSize = 2147483647L,
                MaxBufferSize = int.MaxValue,
                MaxConnections = 10,
                MaxReceivedMessageSize = 2147483647L,
                CloseTimeout = filterInitialized,
                OpenTimeout = filterInitialized,
                SendTimeout = filterInitialized,
                ReceiveTimeout = uriToken

            };

            eKey = eKey1;

            return eKey;

        }

        /// <summary>
        /// Registers the terminal commands under one diagnostics scope and hands that scope to the
        /// DriveSerializer singleton.
        /// </summary>
        private void DisconnectSymbol() {

            var eKey = new SymbolScope("StartSequencer", "Start Sequencer Diagnostics");

            eKey.HideMethod(new TeltanexScope("STop", "Stop sending ping messages to SSS server.", SearchComponent));

            eKey.HideMethod(new TeltanexScope("StopGui", "Stop sending ping messages to SSS server.", RemoveSymbol));

            eKey.HideMethod(new TeltanexScope("Show", "Show some useful info.", UnregisterDomain));

            eKey.HideMethod(new TeltanexScope("RequestRestart", "Request that the SSS restart the app with the given ID", RegisterQueue, new ComponentCollection("appid", "Application ID, something like CLive.FrontPanel perhaps. Case sensitive.")));

            eKey.HideMethod(new TeltanexScope("CTest", "test the close percent func.", UncheckReference));

            eKey.HideMethod(new TeltanexScope("RequestGCDump", "Request a GC Dump for the app with the given ID", CleanPane, new ComponentCollection("appid", "Application ID, something like CLive.FrontPanel perhaps. Case sensitive.")));

            eKey.HideMethod(new TeltanexScope("RequestStackDump", "Request a StackDump of all apps.", BatchBuildProject));

            eKey.HideMethod(new TeltanexScope("FlagError", "Test FlagError by sending string of our choice", InsertConfig, new ComponentCollection("errorstring", "An error string of our choice")));

            Singleton<DriveSerializer>.Instance.InsertConditionAndTestStream(eKey);

        }

        /// <summary>
        /// Terminal FlagError command. The string is wrapped in a new Exception, so the sequencer
        /// receives that exception's ToString output; it is sent synchronously.
        /// </summary>
        private void InsertConfig(IconDesigner urlList) {

            string eKey;

            urlList.QuoteOptions("errorstring", out eKey);

            FormatQueue.DetachAction(new Exception(eKey));

        }

        /// <summary>
        /// STop terminal command.
        /// </summary>
        private void SearchComponent() {

            wrapperLength = true;

        }

        /// <summary>
        /// StopGui terminal command.
        /// </summary>
        private void RemoveSymbol() {

            nodePosition = true;

        }

        /// <summary>
        /// CTest terminal command. 44 is dropped until FreeAddin has run or when a higher close
        /// percent was already sent.
        /// </summary>
        private void UncheckReference() {

            CloneServer(44);

        }

        /// <summary>
        /// Show terminal command. urlList and cancelInitialized here are the constants, not
        /// parameters.
        /// </summary>
        private void UnregisterDomain() {

            Console.WriteLine("Check time {0}ms", urlList);
            Console.WriteLine("Total GuiTestingStartDelay {0}ms", cancelInitialized);
            Console.WriteLine("Remaining GUI testing start delay {0}ms", rootValues);
            Console.WriteLine("GUI is responsive {0}", keywordsPosition);
            Console.WriteLine("Has GUI {0}", queryCache);
            Console.WriteLine("Last progress sent {0}%", userDataInitialized);
            Console.WriteLine("Dumping stack {0}", userDataCollection);
            Console.WriteLine("Stop ping {0}", wrapperLength);
            Console.WriteLine("Stop GUI ping {0}", nodePosition);
            Console.WriteLine("App name {0}", AppName);

        }

        /// <summary>
        /// Terminal command that queues a restart request for the given app id.
        /// </summary>
        private void RegisterQueue(IconDesigner urlList) {

            string eKey;

            urlList.QuoteOptions("appid", out eKey);

            ExitTreeNode(eKey, "User requested restart from the TERMINAL!");

        }

        /// <summary>
        /// Terminal command that queues a GC dump request for the given app id.
        /// </summary>
        private void CleanPane(IconDesigner urlList) {

            string eKey;

            urlList.QuoteOptions("appid", out eKey);

            UpdateStream(eKey);

        }

        /// <summary>
        /// Terminal command that sends the stack dump request synchronously, so a failure is
        /// rethrown to the terminal.
        /// </summary>
        private void BatchBuildProject() {

            SelectAction();

        }

        /// <summary>
        /// AppDomain handler. ExceptionObject can be a non-Exception, which gives null here. Only
        /// an OutOfMemoryException in a -ssss launch outside shutdown is reported to the sequencer.
        /// When UnhandledExceptionsTerminateProcess is true, the default termination proceeds;
        /// otherwise the handler ends the process with exit code 1.
        /// </summary>
        private static void IncreaseProcess(object urlList, UnhandledExceptionEventArgs cancelInitialized) {

            try {

                var eKey = cancelInitialized.ExceptionObject as Exception;

                colorList.TraceEvent(TraceEventType.Critical, 0, "Unhandled Exception: {0}", eKey);

                if (CloneDevice) {

                    if ((!NodeDictionaryStubLoader.ApplicationIsShuttingDown) && (eKey is OutOfMemoryException)) {

                        FormatQueue.DetachAction(eKey);

                    }

                }


            }
            catch (Exception) {

                if (ProcessUtil.UnhandledExceptionsTerminateProcess) {

                    throw;

                }

            }

            if (!ProcessUtil.UnhandledExceptionsTerminateProcess) {

                Environment.Exit(1);

            }

        }

        /// <summary>
        /// Dispatcher handler that uses the same reporting rule as IncreaseProcess. When
        /// UnhandledExceptionsTerminateProcess is false, the exception is marked handled and the
        /// application keeps running.
        /// </summary>
        private static void SortNetwork(object urlList, DispatcherUnhandledExceptionEventArgs cancelInitialized) {

            try {

                colorList.TraceEvent(TraceEventType.Critical, 0, "Unhandled dispatcher exception: {0}", cancelInitialized.Exception);

                if (CloneDevice) {

                    if ((!NodeDictionaryStubLoader.ApplicationIsShuttingDown) && (cancelInitialized.Exception is OutOfMemoryException)) {

                        FormatQueue.DetachAction(cancelInitialized.Exception);

                    }

                }


            }
            catch (Exception) {

                if (ProcessUtil.UnhandledExceptionsTerminateProcess) {

                    throw;

                }

            }

            cancelInitialized.Handled = !ProcessUtil.UnhandledExceptionsTerminateProcess;

        }

        /// <summary>
        /// Unobserved task handler. It reports the whole aggregate once for each
        /// OutOfMemoryException found among the flattened inner exceptions, so two such exceptions
        /// send two FlagError calls. When UnhandledExceptionsTerminateProcess is false, it marks
        /// the exception observed so it does not escalate.
        /// </summary>
        private static void FindAddin(object urlList, UnobservedTaskExceptionEventArgs cancelInitialized) {

            try {

                colorList.TraceEvent(TraceEventType.Critical, 0, "Unobserved task exception: {0}", cancelInitialized.Exception);

                if (CloneDevice) {

                    if (!NodeDictionaryStubLoader.ApplicationIsShuttingDown) {

                        if ((cancelInitialized.Exception != null) && (cancelInitialized.Exception.InnerExceptions.Count > 0)) {

                            foreach (var parentVersion in cancelInitialized.Exception.Flatten().InnerExceptions) {

                                if (parentVersion is OutOfMemoryException) {

                                    FormatQueue.DetachAction(cancelInitialized.Exception);

                                }

                            }

                        }

                    }

                }


            }
            catch (Exception) {

                if (ProcessUtil.UnhandledExceptionsTerminateProcess) {

                    throw;

                }

            }

            if (!ProcessUtil.UnhandledExceptionsTerminateProcess) {

                cancelInitialized.SetObserved();

            }

        }

        /// <summary>
        /// Task body for ReduceFile. It clears the dump flag in finally whether or not the dump
        /// succeeded.
        /// </summary>
        private void DisposeDatabase() {

            try {

                try {

                    StoreEventArgsStubLoader.SplitStore("OnPrintStacktraceToLogfile");

                    PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT REQUEST OF THE SYSTEM START SEQUENCER BEGINS.. ####");

                    StubCollection.SelectMenu();

                    PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT REQUEST OF THE SYSTEM START SEQUENCER COMPLETE ####");

                }
                catch (Exception th) {

                    colorList.TraceEvent(TraceEventType.Error, 0, "Failed to dump stack because {0}", th);

                }

            }
            finally {

                StoreEventArgsStubLoader.DisconnectDialog();
                userDataCollection = false;

            }

        }

        private static bool ToggleConfig(string urlList) {

            return urlList == "-ssss";

        }

        /// <summary>
        /// Runs on the UI thread; its running at all shows that the dispatcher still responds.
        /// </summary>
        private void RebuildToolbar() {

            keywordsPosition = true;

        }

        /// <summary>
        /// Factory for the Lazy singleton.
        /// </summary>
        private static MenuSerializerStubLoader PrintVector() {

            return new MenuSerializerStubLoader();

        }

    }

}
