using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    /// <summary>
    /// One shared instance with single concurrency means WCF delivers incoming calls one at a time.
    /// Much of the work is handed to Task.Run, though, so the shared dictionaries are still reached
    /// from several threads and need their own locks. Because UseSynchronizationContext is false,
    /// calls are not marshalled onto a UI thread.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, UseSynchronizationContext = false)]
    public abstract class ControlLayout : ISystemStartSequencer
    {
        private static readonly TraceSource TraceSource =
            new SeverityTraceSource("SystemStartSequencer", SourceLevels.Information);

        /// <summary>
        /// Records for apps, keyed by App ID. Entries are added but never removed in this class, so
        /// an app that has closed keeps its record. Guard every access with lock (apps).
        /// </summary>
        private readonly Dictionary<string, MemoryTable> apps = new Dictionary<string, MemoryTable>();

        /// <summary>
        /// The latest duplex callback channel for each App ID, guarded by lock (callbacks). Code
        /// that takes both locks takes apps first, as RequestCompleteStackDumpAsync does.
        /// SendDetailedProgress releases the apps lock before it takes the callbacks lock.
        /// </summary>
        private readonly Dictionary<string, ISystemStartSequencerCallback> callbacks = new Dictionary<string, ISystemStartSequencerCallback>();

        private readonly object startProgressLock = new object();

        private readonly object closeProgressLock = new object();

        /// <summary>
        /// Once set by RemoveAspect it is never cleared here. From then on, start progress is
        /// rejected, detailed progress is no longer sent and endpoint requests go unanswered.
        /// </summary>
        private bool exiting;

        private string localInformationEndpoint;

        /// <summary>
        /// Static, so every instance shares it and each constructor call overwrites the value set
        /// by the previous one. Its uses are null-conditional, so a null value makes those calls do
        /// nothing.
        /// </summary>
        private static SystemStartSequencerPelberia pelberia;

        /// <summary>
        /// The tail of the start progress chain. Replace it only under startProgressLock so that
        /// reports are handled one at a time, in the order they arrived.
        /// </summary>
        private Task startProgressTask;

        /// <summary>
        /// The tail of the close progress chain, with the same rules as startProgressTask but under
        /// closeProgressLock.
        /// </summary>
        private Task closeProgressTask;

        protected ControlLayout(SystemStartSequencerPelberia currentData,
            string lockEnabled)
        {
            localInformationEndpoint = lockEnabled;
            pelberia = currentData;
            // Subscribe before discovery starts so that a delivery request raised during
            // StartLocalDiscovery is not missed.
            NetworkDatabase.Instance.DeliverLocalEndpoints += OnDeliverLocalEndpoints;
            NetworkDatabase.Instance.StartLocalDiscovery();
            RegisterCommands();
        }

        /// <summary>
        ///     Arguments of the exit event
        /// </summary>
        public class ActionStream : EventArgs
        {
            private readonly bool shutdownAfterExit;

            public ActionStream(bool currentData)
            {
                shutdownAfterExit = currentData;
            }

            public bool ShutdownAfterExit
            {
                get { return shutdownAfterExit; }
            }
        }

        /// <summary>
        ///     Delegate for the overall close progress
        /// </summary>
        public delegate void TextFileDictionary(int closePercent);

        public const int currentData = 30000;

        public event OutlineProvider windowHeader;

        public event OutlineProvider variableCount;

        /// <summary>
        ///     Event fired with the overall close progress while exiting
        /// </summary>
        public event TextFileDictionary lastWindow;

        #region Overridden Events

        /// <summary>
        ///     Event fired when the StartSequencer needs to shut down, optionally shut down the system as well
        /// </summary>
        public event EventHandler<ActionStream> font;

        /// <summary>
        ///     Event fired when an application requested a shutdown of the system
        /// </summary>
        /// <param name="shutdownAfterExit">If true the system shall be shutdown</param>
        private void OnExit(bool shutdownAfterExit)
        {
            // Copy the event to a local first so that a handler removed on another thread between
            // the null check and the call cannot cause a null reference.
            var testAddin = font;
            testAddin?.Invoke(this, new ActionStream(shutdownAfterExit));
        }

        #endregion

        #region Notifications Sent to the StartSequencer (interface related)

        /// <summary>
        ///     Notify the Start Sequencer of an impending exit
        /// </summary>
        public void RemoveAspect()
        {
            // Only sets the flag. Apps already connected are not told, and start progress that
            // arrives later is logged and dropped.
            exiting = true;
        }

        /// <summary>
        ///     Asks an app to dump its stack to its log.
        /// </summary>
        /// <param name="currentData">App ID</param>
        public void RebuildEmulator(string currentData)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "AskAppToDumpStack: App '{0}' Dumping Stack info.",
                currentData);
            ISystemStartSequencerCallback systemStartSequencerCallback;
            lock (callbacks)
            {
                callbacks.TryGetValue(currentData, out systemStartSequencerCallback);
            }

            // The record is looked up but not created, so asking to dump an app that has a
            // callback but no record still makes the call. Only the StackDumping bookkeeping is
            // skipped.
            var configuration = FindApp(currentData);
            if (systemStartSequencerCallback != null)
                try
                {
                    if (configuration != null)
                    {
                        // Set before the call so that a JoinWindow started now waits.
                        // InformStackDumping(false) from the app clears it.
                        configuration.StackDumping = true; // will reset when stack information received
                    }
                    systemStartSequencerCallback.PrintStacktraceToLogfile();
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        $"AskAppToDumpStack: failed to call PrintStacktraceToLogfile because {ex}");
                    if (configuration != null)
                    {
                        // A failed call clears the flag so that JoinWindow does not wait out its
                        // full timeout for a dump that will never come.
                        configuration.StackDumping = false; // reset on failure only
                    }
                }
            else
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "AskAppToDumpStack: failed to find app with App ID {0}", currentData);
        }

        /// <summary>
        ///     Wait the specified number of milliseconds for an app to finish dumping its stack
        /// </summary>
        /// <param name="currentData">Application Identifier</param>
        /// <param name="lockEnabled">How long to wait for</param>
        public void JoinWindow(string currentData, int lockEnabled)
        {
            // An unknown App ID returns at once. The caller cannot tell this apart from a dump
            // that has finished or a wait that timed out.
            var metric = FindApp(currentData);
            if (metric != null)
            {
                // The difference of two TickCount readings stays correct across the wraparound of
                // the counter, because int subtraction is unchecked by default. The loop polls
                // every 100 ms, so it can overrun the limit by up to about one poll. For example,
                // with a limit of 250 ms it checks at about 0, 100, 200 and 300 ms and then stops.
                var start = Environment.TickCount;
                while (metric.StackDumping &&
                       Environment.TickCount - start < lockEnabled)
                    Thread.Sleep(100);
            }
        }

        /// <summary>
        ///     Ask the specified application to perform a garbage collection
        /// </summary>
        /// <param name="currentData">Application  ID</param>
        public void FreeLine(string currentData)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0,
                "AskAppToGarbageCollect: App '{0}' Performing Garbage Collect.", currentData);
            ISystemStartSequencerCallback systemStartSequencerCallback;
            lock (callbacks)
            {
                callbacks.TryGetValue(currentData, out systemStartSequencerCallback);
            }
            if (systemStartSequencerCallback != null)
                try
                {
                    systemStartSequencerCallback.ForceGarbageCollection();
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        $"AskAppToGarbageCollect: failed to call ForceGarbageCollection because {ex}");
                }
            else
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "AskAppToGarbageCollect: failed to find app with App ID {0}", currentData);
        }

        #endregion

        #region Notifications from Each Individual App to the StartSequencer

        /// <summary>
        ///     Find the record for an application, creating it if needed
        /// </summary>
        /// <param name="appId">Application  ID</param>
        private MemoryTable GetOrCreateApp(string appId)
        {
            // Check and add happen under one lock so that two threads reporting for a new App ID
            // at the same moment share a single record.
            MemoryTable memoryTable;
            lock (apps)
            {
                if (!apps.TryGetValue(appId, out memoryTable))
                {
                    memoryTable = new MemoryTable(appId);
                    apps.Add(appId, memoryTable);
                }
            }

            return memoryTable;
        }

        /// <summary>
        ///     Find the record for an application
        /// </summary>
        /// <param name="appId">Application ID</param>
        private MemoryTable FindApp(string appId)
        {
            lock (apps)
            {
                MemoryTable memoryTable;
                apps.TryGetValue(appId, out memoryTable);
                return memoryTable;
            }
        }

        /// <summary>
        ///     Store the current caller's callback
        /// </summary>
        /// <param name="appId">App ID</param>
        private void StoreCallback(string appId)
        {
            lock (callbacks)
            {
                // OperationContext.Current is null unless this thread is serving a WCF call. In
                // that case nothing is stored, so a call made from a background task does not
                // register a channel.
                if (OperationContext.Current == null)
                    return;
                var callbackChannel = OperationContext.Current.GetCallbackChannel<ISystemStartSequencerCallback>();
                // Overwrite any existing entry so that an app that has reconnected is reached on
                // its newest channel.
                if (callbackChannel != null)
                    if (callbacks.ContainsKey(appId))
                        callbacks[appId] = callbackChannel;
                    else
                        callbacks.Add(appId, callbackChannel);
            }
        }

        /// <summary>
        ///     Remove the specified callback
        /// </summary>
        /// <param name="appId">App ID</param>
        private void RemoveCallback(string appId)
        {
            lock (callbacks)
            {
                callbacks.Remove(appId);
            }
        }

        /// <summary>
        ///     Received from apps to let this process know that they are up and running
        /// </summary>
        /// <param name="appId">Application Identification</param>
        /// <param name="is64BitProcess">64Bit Process Enabled or Disabled</param>
        public void Ping(string appId, bool is64BitProcess)
        {
            try
            {
                DirectoryConverter.ProcessToolbar();
                StoreCallback(appId);
                var configuration = GetOrCreateApp(appId);
                // Ping records bitness but PingGui does not, so a GUI-only app keeps its default
                // bitness.
                configuration.ProcessBitness = is64BitProcess ? ConnectionSite.Use64Bit : ConnectionSite.Use32Bit;
                configuration.RemoveAspect();
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Ping: Encountered exception: {0}", ex);
            }
        }
        /// <summary>
        ///     Received from *GUI* apps to let this process know that they are up and running
        /// </summary>
        /// <param name="appId">Application Identification</param>
        public void PingGui(string appId)
        {
            try
            {
                DirectoryConverter.ProcessToolbar();
                StoreCallback(appId);
                var connectConfiguration = GetOrCreateApp(appId);
                connectConfiguration.RebuildEmulator();
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "PingGui: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        ///     Receive message from an app as to how much progress they've made during the launch phase
        /// </summary>
        /// <param name="appId">Application ID</param>
        /// <param name="is64BitProcess">Process Bitness</param>
        /// <param name="percent">Percent Complete</param>
        private void StartProgressAsync(string appId, bool is64BitProcess, int percent)
        {
            try
            {
                DirectoryConverter.BuildQueue("SystemStartSequencer.StartProgressAsync");
                // The record is created even when the report is then rejected during exit, so the
                // app still shows up in detailed progress.
                GetOrCreateApp(appId);
                if (exiting)
                {
                    // We are in Exit mode
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "StartProgress: Received start progress of {0}% from {1} whilst stopping!", percent,
                        appId);
                    return;
                }
                // ProcessView is not wrapped in its own try, so any exception it raises is logged
                // by the catch below.
                ProcessView(appId, is64BitProcess ? ConnectionSite.Use64Bit : ConnectionSite.Use32Bit,
                    percent);
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    $"StartProgressAsync: Encountered exception {ex}");
            }
            finally
            {
                DirectoryConverter.ChangeToolbox();
            }
        }
        /// <summary>
        ///     Notify the sequencer of an apps start up progress
        /// </summary>
        /// <param name="appId">The identifier of the app</param>
        /// <param name="is64BitProcess">Wether the app is a 64bit process</param>
        /// <param name="percent">The percent the app has started.</param>
        public void StartProgress(string appId, bool is64BitProcess, int percent)
        {
            try

            {
                DirectoryConverter.ProcessToolbar();
                StoreCallback(appId);
                // Each report is chained onto the previous task with ContinueWith. The
                // continuation runs whether or not the earlier task faulted, so one bad report
                // does not stall the rest. The lambda captures only this call's parameters, so
                // every link keeps its own values.
                lock (startProgressLock)
                {
                    // The chain only ever grows. Each new report runs after all the earlier ones
                    // have finished.
                    if (startProgressTask == null)
                        startProgressTask = Task.Run(
                            () => StartProgressAsync(appId, is64BitProcess, percent));
                    else
                        startProgressTask = startProgressTask.ContinueWith(task =>
                                StartProgressAsync(appId, is64BitProcess, percent),
                            TaskScheduler.Default);
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "StartProgress: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        ///     Logging messages sent from a faulted app for remote disply
        /// </summary>
        /// <param name="appId">The identifier of the app</param>
        /// <param name="ex">The exception or other error message</param>
        public void FlagError(string appId, string ex)
        {
            try
            {
                DirectoryConverter.ProcessToolbar();
                var configuration = GetOrCreateApp(appId);
                // Marked as faulted before the callback is stored, so the flag is set even if
                // storing the callback fails.
                configuration.Faulted = true;
                StoreCallback(appId);
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Critical Error in application {0}: {1}", appId, ex);
                // The text of the message is matched, not an exception type, so any message that
                // contains this name starts the collection run.
                if (ex.Contains("System.OutOfMemoryException"))
                {
                    // Run in the background so that the faulted app's WCF call returns at once and
                    // is not held up while every other app is asked to collect.
                    var backgroundGarbageCollectAllOtherAppsTask = Task.Run(() =>
                    {
                        try
                        {
                            DirectoryConverter.BuildQueue("FlagError.GC2");
                            var applicationsRegistered = GetApps();
                            if (applicationsRegistered != null)
                            {
                                foreach (var app in applicationsRegistered)
                                    if (app.Id != appId)
                                    {
                                        TraceSource.TraceEvent(TraceEventType.Information, 0,
                                            "FlagError: send garbage collection request for app with ID \"{0}\"",
                                            app.Id);
                                        // The request is flagged before it is forwarded so that
                                        // the record already shows it when the forwarded request
                                        // is handled. The comment at the end of the line says
                                        // where the flag is reset.
                                        app.GarbageCollectionRequested = true; // will reset after GC
                                        FormConverter.ExtractLine.ExtractComponent(app.Id);
                                    }
                            }
                            else
                                TraceSource.TraceEvent(TraceEventType.Error, 0,
                                    "FlagError: no applications found.");
                        }
                        catch (Exception e)
                        {
                            TraceSource.TraceEvent(TraceEventType.Error, 0,
                                "Failed to ask apps to perform GC2 because {0}", e);
                        }
                        finally
                        {
                            DirectoryConverter.ChangeToolbox();
                        }
                    });
                    // Not awaiting the task as all the values are captured and we don't need to wait for the GC to return before carrying on.
                }
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "FlagError: Encountered exception: {0}", e);
            }
        }

        /// <summary>
        ///     Record the start progress of an app and pass the overall progress on
        /// </summary>
        internal void ProcessView(string appId, ConnectionSite bitness, int percent)
        {
            var configuration = GetOrCreateApp(appId);
            // The latest value always wins. Unlike close progress, a lower start percent is
            // accepted.
            configuration.PercentStarted = percent;
            TraceSource.TraceEvent(TraceEventType.Information, 0, "Application {0} reports {1}% started{2}", appId,
                percent,
                configuration.IncludeInProgress ? "" : " (but is excluded from progress)");
            // Unknown leaves the earlier bitness unchanged instead of erasing it.
            if (bitness != ConnectionSite.Unknown)
                configuration.ProcessBitness = bitness;
            // Only apps marked IncludeInProgress count towards the overall figure, but the
            // reporting app's own percent is stored either way.
            var connections = GetApps().Where(app => app.IncludeInProgress).ToList();

            // Send Open Window
            var overallPercentStarted = connections.Sum(app => app.PercentStarted) /
                                        Math.Max(connections.Count, 1);
            // The local event fires only for reports from included apps, but the total below goes
            // to every connected app for every report.
            if (windowHeader != null && configuration.IncludeInProgress)
                windowHeader(overallPercentStarted);
            SendTotalStartupProgress(overallPercentStarted);
            SendDetailedProgress();
        }

        /// <summary>
        ///     Send a Total Startup Progress message to all applications
        /// </summary>
        /// <param name="percent">Percent started</param>
        private void SendTotalStartupProgress(int percent)
        {
            lock (callbacks)
            {
                // The lock is held for the whole fan-out, so a slow client delays every other
                // caller that needs the callbacks lock. A failure on one client is logged and the
                // loop goes on to the next.
                foreach (var systemStartSequencerCallback in callbacks)
                    try
                    {
                        systemStartSequencerCallback.Value.TotalStartupProgress(percent);
                    }
                    catch (Exception ex)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0,
                            $"SendTotalStartupProgress: failed to call TotalStartupProgress for callback ID {systemStartSequencerCallback.Key} because {ex}");
                    }
            }
        }

        /// <summary>
        ///     Background thread received app closed.
        /// </summary>
        /// <param name="currentData">The sender</param>
        /// <param name="lockEnabled">The event arguments</param>
        public void BuildDisk(object currentData, EventArgs lockEnabled)
        {
            // The task is not awaited, so the caller returns at once and any failure is only
            // logged inside AppClosedAsync.
            Task fireAndForgetTask = Task.Run(() => AppClosedAsync());
        }

        /// <summary>
        ///     Send a Detailed Progress Message to all connected applications
        /// </summary>
        private void SendDetailedProgress()
        {
            // After exit has begun, close progress goes to the exit events instead, and this
            // method sends nothing.
            if (exiting)
                return;
            try
            {
                Dictionary<string, Progress> appProgresses;
                // Build the snapshot under the apps lock and release it before fanning out, so the
                // two locks are never held together here.
                lock (apps)
                {
                    appProgresses = new Dictionary<string, Progress>(apps.Count);
                    foreach (var entry in apps)
                    {
                        // If PrintSolution is true for the app, it counts as starting, or as
                        // complete once it reaches exactly 100. Otherwise it counts as closing if
                        // BuildAssistant is true, else as shut down.
                        var status = FormConverter.ExtractLine.PrintSolution(entry.Value.Id)
                            ? entry.Value.PercentStarted == 100
                                ? ProgressStatus.StartupComplete
                                : ProgressStatus.StartingUp
                            : FormConverter.ExtractLine.BuildAssistant(entry.Value.Id)
                                ? ProgressStatus.ClosingDown
                                : ProgressStatus.ShutdownComplete;
                        // The start percent is reported for the two start states and the close
                        // percent for the two close states.
                        var progress = new Progress(status, status == ProgressStatus.StartingUp ||
                                                            status == ProgressStatus.StartupComplete
                            ? entry.Value.PercentStarted
                            : entry.Value.PercentClosed);
                        appProgresses.Add(entry.Key, progress);
                    }
                }
                lock (callbacks)
                {
                    foreach (var callback in callbacks)
                        try
                        {
                            // Every client gets a new event wrapped around the same dictionary
                            // instance.
                            callback.Value.DetailedProgress(new DetailedProgressEventArgs(appProgresses));
                        }
                        catch (Exception ex)
                        {
                            TraceSource.TraceEvent(TraceEventType.Error, 0,
                                string.Format("SendDetailedProgress: failed to call DetailedProgress for callback ID {0} because {1}",
                                    callback.Key, ex));
                        }
                }
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    $"SendDetailedProgress: Encountered exception {e}");
            }
        }

        /// <summary>
        ///     Background handler for the close progress reported by an app.
        /// </summary>
        /// <param name="appId">The App ID</param>
        /// <param name="percent">New Progress</param>
        private void CloseProgressAsync(string appId, int percent)
        {
            try
            {
                DirectoryConverter.BuildQueue("SystemStartSequencer.CloseProgressAsync");
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Application {0} reports {1}% closed", appId,
                    percent);
                StoreCallback(appId);
                var configuration = GetOrCreateApp(appId);
                // Close progress never goes backwards. A lower value is logged and dropped, while
                // an equal value is stored again.
                if (percent >= configuration.PercentClosed)
                {
                    configuration.PercentClosed = percent;
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, 0,
                        "Application {0} sent progress which was less than before.", appId);
                }
                if (exiting)
                {
                    // We are in Exit mode

                    // Send Close Window notification
                    var connections =
                        GetApps()
                            .Where(app => app.IncludeInProgress)
                            .ToList();
                    // Integer average that rounds down, as in ProcessView. For example, close
                    // percents of 100 and 33 give 133 / 2 = 66.
                    var overallPercent = connections.Sum(app => app.PercentClosed) /
                                         Math.Max(connections.Count, 1);

                    // variableCount fires only for included apps, but lastWindow below fires for
                    // every report received during exit.
                    if (variableCount != null && configuration.IncludeInProgress)
                        variableCount(overallPercent);

                    lastWindow?.Invoke(overallPercent);
                }
                else
                {
                    // Early close situation.
                    SendDetailedProgress();
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    $"CloseProgressAsync: Got exception: {ex}");
            }
            finally
            {
                DirectoryConverter.ChangeToolbox();
            }
        }
        /// <summary>
        ///     Notify the sequencer of an apps shut down progress
        /// </summary>
        /// <param name="appId">The identifier of the app</param>
        /// <param name="is64BitProcess">Wether the app is a 64bit process</param>
        /// <param name="percent">The percent the app has closed.</param>
        public void CloseProgress(string appId, bool is64BitProcess, int percent)
        {
            try
            {

                DirectoryConverter.ProcessToolbar();
                TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    $"Got close progress of {percent}% from \"{appId}\"");
                StoreCallback(appId);
                // Same ordering scheme as StartProgress: each report runs only after the previous
                // one has finished, so PercentClosed sees the reports in the order they arrived.
                lock (closeProgressLock)
                {
                    if (closeProgressTask == null)
                        closeProgressTask = Task.Run(() => CloseProgressAsync(appId, percent));
                    else
                        closeProgressTask = closeProgressTask.ContinueWith(task => CloseProgressAsync(appId, percent),
                            TaskScheduler.Default);
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "CloseProgress: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        ///     Get the percentage that the specified app has closed
        /// </summary>
        /// <param name="currentData">App ID</param>
        public int InsertDirectory(string currentData)
        {
            var serialNumber = FindApp(currentData);
            // An unknown App ID gives 0, the same value as an app that has not started closing.
            // Only the log tells the two apart.
            if (serialNumber != null) return serialNumber.PercentClosed;

            TraceSource.TraceEvent(TraceEventType.Error, 0,
                "GetCloseProgress: ASked about close progress for app with ID \"{0}\" which can't be found.", currentData);
            return 0;
        }
        /// <summary>
        ///     Method called by apps to inform the start sequencer of their local information endpoint
        /// </summary>
        /// <param name="appId">The app telling us</param>
        /// <param name="localInformationEndpoint">The local information endpoint</param>
        public void InformLocalInformationEndpoint(string appId, string localInformationEndpoint)
        {
            try
            {
                DirectoryConverter.ProcessToolbar();
                TraceSource.TraceEvent(TraceEventType.Information, 0,
                    "Application {0} informs local information endpoint \"{1}\"",
                    appId, localInformationEndpoint);
                StoreCallback(appId);
                var configuration = GetOrCreateApp(appId);

                // An empty value is stored as well. It is only filtered out when the endpoint list
                // is built.
                configuration.LocalInformationEndpoint = localInformationEndpoint;
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "InformLocalInformationEndpoint: Failed with: {0}", ex);
            }
        }

        /// <summary>
        ///     Get the local info endpoint for each of our connected apps
        /// </summary>
        /// <returns></returns>
        private List<string> GetLocalInformationEndpoints()
        {
            // Apps with a blank endpoint are left out and duplicates are kept. The sequencer's own
            // endpoint, if set, always comes last.
            var toReturn =
                GetApps().Where(c => !string.IsNullOrWhiteSpace(c.LocalInformationEndpoint))
                    .Select(c => c.LocalInformationEndpoint).ToList();

            if (!string.IsNullOrWhiteSpace(localInformationEndpoint))
                toReturn.Add(localInformationEndpoint);

            return toReturn;
        }

        /// <summary>
        ///     An app is requesting it's local information endpoint list
        /// </summary>
        /// <param name="appId">The app requesting the local endpoints</param>
        public void RequestLocalEndpoints(string appId)
        {
            try
            {
                DirectoryConverter.ProcessToolbar();
                // During exit the request is dropped silently, and the callback is not stored
                // either.
                if (!exiting)
                {
                    // Not in exit mode
                    StoreCallback(appId);
                    // Only connect to those with local information endpoints defined
                    var localEndpoints = GetLocalInformationEndpoints();
                    // No reply is sent when the list is empty, so the requesting app gets no
                    // callback at all.
                    if (localEndpoints.Any())
                    {
                        var sendLocalEndpoints = Task.Run(() =>
                        {
                            try
                            {
                                DirectoryConverter.BuildQueue("RequestLocalEndpoints");
                                ISystemStartSequencerCallback systemStartSequencerCallback;
                                lock (callbacks)
                                {
                                    // The callback is looked up again inside the task, so a
                                    // channel removed in the meantime, for example by FindDevice,
                                    // is logged instead of used.
                                    callbacks.TryGetValue(appId, out systemStartSequencerCallback);
                                }

                                if (systemStartSequencerCallback != null)
                                    systemStartSequencerCallback.InformLocalEndpoints(localEndpoints);
                                else
                                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                                        "RequestLocalEndpoints: failed to find app with App ID \"{0}\"", appId);
                            }
                            catch (Exception e)
                            {
                                TraceSource.TraceEvent(TraceEventType.Error, 0,
                                    "RequestLocalEndpoints: Failed calling client: {0}", e);
                            }
                            finally
                            {
                                DirectoryConverter.ChangeToolbox();
                            }
                        });
                        // Not awaiting the task as all the values are captured and we don't need to wait for the request to return
                    }
                }
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "RequestLocalEndpoints: Failed with: {0}", e);
            }
        }

        /// <summary>
        ///     Called when the network layer asks for our local information endpoints
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event arguments</param>
        private void OnDeliverLocalEndpoints(object sender, EventArgs e)
        {
            NetworkDatabase.Instance.InformLocalEndpoints(GetLocalInformationEndpoints());
        }

        /// <summary>
        ///     Set the local information endpoint for the local START SEQUENCER
        /// </summary>
        /// <param name="currentData">The endpoint to set</param>
        public void ExtractComponent(string currentData)
        {
            // Replaces the endpoint given to the constructor. Later endpoint lists use the new
            // value.
            localInformationEndpoint = currentData;
        }

        /// <summary>
        /// Request an app performs a GC Dump
        /// </summary>
        /// <param name="appId">The app id</param>
        public virtual void RequestGcDump(string appId)
        {
            try
            {
                DirectoryConverter.ProcessToolbar();
                // The request is acted on only when at least one of the two ProcessUtil flags is
                // set.
                if (!ProcessUtil.ViewDialog && !ProcessUtil.SearchMethod)
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0,
                        "RequestGcDump: GC dump request for app with ID \"{0}\" ignored as not on a console.", appId);
                    return;
                }

                var builtApp = FindApp(appId);
                if (builtApp != null)
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0,
                        "RequestGcDump: GC dump request for app with ID \"{0}\" received.", appId);
                    // Like a restart, this request is flagged on the record first and then
                    // forwarded by App ID.
                    builtApp.GcDumpRequested = true; // will reset after GC
                    FormConverter.ExtractLine.ExtractComponent(appId);
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "RequestGcDump: no application with ID \"{0}\" was found.", appId);
                }
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: Encountered exception: {0}", e);
            }
        }

        /// <summary>
        /// Ask an app to dump its stacktrace to the app log file.
        /// </summary>
        /// <param name="appId">The app id to ask</param>
        private void AskAppToDumpStack(string appId)
        {
            RebuildEmulator(appId);
        }

        /// <summary>
        /// Request a complete stack dump
        /// </summary>
        public virtual void RequestCompleteStackDump()
        {
            try
            {
                DirectoryConverter.ProcessToolbar();
                // The task is not awaited, so the caller returns before any app has been asked to
                // dump.
                Task.Run(() => RequestCompleteStackDumpAsync());
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestCompleteStackDump: Encountered exception: {0}",
                    e);
            }
        }

        /// <summary>
        /// Sent by an app to request that the start sequencer exits
        /// </summary>
        /// <param name="isRemote">True if the app is running in remote mode.</param>
        public void RequestExit(bool isRemote)
        {
            try
            {
                DirectoryConverter.ProcessToolbar();
                TraceSource.TraceEvent(TraceEventType.Information, 0, "RequestExit: isRemote {0}", isRemote);
                // The handlers of the exit event run on a pool thread, not on the WCF thread.
                Task fireAndForgetTask = Task.Run(() => RequestExitAsync());
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestExit: Encountered exception: {0}", e);
            }
        }

        ///<summary>
        /// Sent by an app to request that the start sequencer exits and that the console reboots the machine
        ///</summary>
        /// <param name="isRemote">True if the app is running in remote mode.</param>
        public void RequestExitAndShutdown(bool isRemote)
        {
            try
            {
                DirectoryConverter.ProcessToolbar();
                TraceSource.TraceEvent(TraceEventType.Information, 0, "RequestExitAndShutdown: isRemote {0}", isRemote);
                // Same as RequestExit but passes true, so the exit event asks for a shutdown as
                // well.
                Task fireAndForgetTask = Task.Run(() => RequestExitAndShutdownAsync());
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestExitAndShutdown: Encountered exception: {0}", e);
            }
        }
        /// <summary>
        /// Called by the GUI to request that an app is restarted
        /// </summary>
        public void RequestRestart(string appIdToRestart, string reason)
        {
            try
            {
                DirectoryConverter.ProcessToolbar();
                var builtApp = FindApp(appIdToRestart);
                // Restarting an App ID with no record is only logged. Nothing is created for it.
                if (builtApp != null)
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0,
                        "RequestRestart: restart request for app with ID \"{0}\" Reason \"{1}\" received.",
                        appIdToRestart, reason);
                    builtApp.RestartRequested = true; // will reset after restart has occurred
                    FormConverter.ExtractLine.ExtractComponent(appIdToRestart);
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "RequestRestart: no application with ID \"{0}\" was found.", appIdToRestart);
                }
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestRestart: Encountered exception: {0}", e);
            }
        }

        /// <summary>
        /// Add an ip address and slot number to the list of remote clients that we should attempt to connect to as we start up
        /// </summary>
        /// <param name="ipAddress">The nodes ip address</param>
        /// <param name="slot">The slot they are using</param>
        public void AddConnectedRemoteClient(string ipAddress, int slot)
        {
            try
            {
                DirectoryConverter.ProcessToolbar();
                // The pelberia call runs in the background, so a slow or failing peer does not hold
                // up the WCF caller.
                var fireAndForgetTask = Task.Run(() =>
                {
                    try
                    {
                        DirectoryConverter.BuildQueue("SystemStartSequencer.AddConnectedRemoteClient");
                        pelberia?.AddRemoteClientIpAddressAndSlot(ipAddress, slot);
                    }
                    catch (Exception e)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, $"AddConnectedRemoteClient: Encountered exception {e}");
                    }
                    finally
                    {
                        DirectoryConverter.ChangeToolbox();
                    }
                });
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "AddConnectedClient: Encountered exception: {0}", e);
            }
        }
        /// <summary>
        /// Remove connected remote client
        /// </summary>
        /// <param name="ipAddress">The nodes ip address</param>
        public void RemoveConnectedRemoteClient(string ipAddress)
        {
            try
            {
                DirectoryConverter.ProcessToolbar();
                Task.Run(() =>
                {
                    try
                    {
                        DirectoryConverter.BuildQueue("SystemStartSequencer.RemoveConnectedRemoteClient");
                        pelberia?.RemoveRemoteClientIpAddress(ipAddress);
                    }
                    catch (Exception e)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, $"RemoveConnectedRemoteClient: Encountered exception {e}");
                    }
                    finally
                    {
                        DirectoryConverter.ChangeToolbox();
                    }
                });
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RemoveConnectedClient: Encountered exception: {0}", e);
            }
        }

        /// <summary>
        /// Modify the specified apps command line args
        /// </summary>
        /// <param name="callingAppId">The app id of the calling app</param>
        /// <param name="targetedAppId">The app that the command line args are going to be changed</param>
        /// <param name="commandLineArg">The command line argument</param>
        /// <param name="commandLineArgAction">The action to take</param>
        public void ModifyAppCommandLineArg(string callingAppId, string targetedAppId, string commandLineArg, CommandLineArgAction commandLineArgAction)
        {
            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0,
                    $"ModifyAppCommandLineArg: Request app '{targetedAppId}' take the action '{commandLineArgAction}' on its command line arg '{commandLineArg}'");
                DirectoryConverter.ProcessToolbar();
                StoreCallback(callingAppId); // Store callback interface
                Task fireAndForgetTask = Task.Run(() =>
                {
                    try
                    {
                        DirectoryConverter.BuildQueue("ModifyAppCommandLineArg");
                        FormConverter.ExtractLine.SearchMethod(targetedAppId, commandLineArg, commandLineArgAction);
                    }
                    catch (Exception e)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(ModifyAppCommandLineArg)}: Background thread failed because {e}");
                    }
                    finally
                    {
                        DirectoryConverter.ChangeToolbox();
                    }
                });
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    $"{nameof(ModifyAppCommandLineArg)}: Failed because {ex}");
            }
        }

        /// <summary>
        /// Ask the given app to reset its window attributes
        /// </summary>
        /// <param name="callingAppId">The app id of the calling app</param>
        /// <param name="targetedAppId">The app that will have its window attributes reset</param>
        public void ResetWindowAttributes(string callingAppId, string targetedAppId)
        {
            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0,
                    $"ResetWindowAttributes: {callingAppId} requests that app {targetedAppId} reset it's window attributes.");
                DirectoryConverter.ProcessToolbar();
                StoreCallback(callingAppId); // Store callback interface
                Task fireAndForgetTask = Task.Run(() =>
                {
                    try
                    {
                        DirectoryConverter.BuildQueue("SystemStartSequencer.ResetWindowAttributes");
                        ISystemStartSequencerCallback systemStartSequencerCallback;
                        lock (callbacks)
                        {
                            callbacks.TryGetValue(targetedAppId, out systemStartSequencerCallback);
                        }
                            // The callback is looked up inside the task, so the targeted app must
                            // already have a stored channel by the time the task runs.
                            if (systemStartSequencerCallback != null)
                            try
                            {
                                systemStartSequencerCallback.ResetWindowAttributes();
                            }
                            catch (Exception ex)
                            {
                                // Failures here are traced at Information level, unlike the error
                                // level used by similar methods.
                                TraceSource.TraceEvent(TraceEventType.Information, 0,
                                    $"{nameof(ResetWindowAttributes)}: Failed to call {nameof(ResetWindowAttributes)} because {ex}");
                            }
                        else
                            TraceSource.TraceEvent(TraceEventType.Information, 0,
                                "ResetWindowAttributes: Failed to find app with App ID " + targetedAppId + " ");
                    }
                    catch (Exception e)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(ResetWindowAttributes)}: Background thread failed because {e}");
                    }
                    finally
                    {
                        DirectoryConverter.ChangeToolbox();
                    }
                });
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    $"{nameof(ResetWindowAttributes)}: Failed because {ex}");
            }
        }
        
        /// <summary>
        /// inform the Start Sequencer or another node that we're dumping
        /// </summary>
        /// <param name="callingAppId">The app id that's dumping</param>
        /// <param name="dumping">True is dumping or false otherwise</param>
        public void InformStackDumping(string callingAppId, bool dumping)
        {
            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, $"InformStackDumping: App{callingAppId} indicates dumping {dumping}.");
                DirectoryConverter.ProcessToolbar();

                Task fireAndForgetTask = Task.Run(() =>
                {
                    try
                    {
                        DirectoryConverter.BuildQueue("SystemStartSequencer.InformStackDumping");
                        // Only an existing record is updated. Dumping news from an unknown App ID
                        // is dropped without a log entry.
                        var builtApp = FindApp(callingAppId);
                        if (builtApp != null)
                        {
                            // Setting this to false is what ends the wait in JoinWindow after a
                            // successful dump request.
                            builtApp.StackDumping = dumping; 
                        }
                    }
                    catch (Exception e)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, $"InformStackDumping: Background thread failed because {e}");
                    }
                    finally
                    {
                        DirectoryConverter.ChangeToolbox();
                    }
                });
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    $"InformStackDumping: Failed because {ex}");
            }
        }
        /// <summary>
        /// Request the given app to start up
        /// </summary>
        /// <param name="callingAppId">The app that's starting</param>
        /// <param name="appIdToStart">The app that will be started</param>
        /// <param name="launchArgs">Any command line arguments</param>
        public void StartApp(string callingAppId, string appIdToStart, List<CommandLineArgAndActionPair> launchArgs)
        {
            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0,
                    $"StartApp: {callingAppId} requests that app {appIdToStart} starts.");
                DirectoryConverter.ProcessToolbar();
                StoreCallback(callingAppId); // Store callback interface
                Task.Run(() =>
                {
                    try
                    {
                        DirectoryConverter.BuildQueue("SystemStartSequencer.StartApp");
                        FormConverter.ExtractLine.ViewDialog(appIdToStart, launchArgs);
                    }
                    catch (Exception e)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(StartApp)}: Background thread failed because {e}");
                    }
                    finally
                    {
                        DirectoryConverter.ChangeToolbox();
                    }
                });
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    $"StartApp: Failed because {e}");
            }
        }
        /// <summary>
        /// Stop the supplied app
        /// </summary>
        /// <param name="callingAppId">The app id of the calling app</param>
        /// <param name="appIdToStop">The app to stop</param>
        public void StopApp(string callingAppId, string appIdToStop)
        {
            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0,
                    $"StopApp: {callingAppId} requests that {appIdToStop} stops.");
                DirectoryConverter.ProcessToolbar();
                StoreCallback(callingAppId); // Store callback interface
                Task fireAndForgetTask = Task.Run(() =>
                {
                    try
                    {
                        DirectoryConverter.BuildQueue("SystemStartSequencer.StopApp");
                        FormConverter.ExtractLine.DeployConnection(appIdToStop);
                    }
                    catch (Exception e)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(StopApp)}: Background thread failed because {e}");
                    }
                    finally
                    {
                        DirectoryConverter.ChangeToolbox();
                    }
                });
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    $"{nameof(StopApp)}: Failed because {e}");
            }
        }
        /// <summary>
        /// Request the given app be brought to front
        /// </summary>
        /// <param name="callingAppId">The app id of the calling app</param>
        /// <param name="appIdToBringToFront">The app to bring to front</param>
        public void BringAppToFront(string callingAppId, string appIdToBringToFront)
        {
            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0,
                    $"BringAppToFront: {callingAppId} requests that {appIdToBringToFront} is brought to front.");
                DirectoryConverter.ProcessToolbar();
                StoreCallback(callingAppId); // Store callback interface
                Task fireAndForgetTask = Task.Run(() => { 
                    try
                    {
                        DirectoryConverter.BuildQueue("SystemStartSequencer.BringAppToFront");
                        ISystemStartSequencerCallback systemStartSequencerCallback;
                        lock (callbacks)
                        {
                            callbacks.TryGetValue(appIdToBringToFront, out systemStartSequencerCallback);
                        }
                            if (systemStartSequencerCallback != null)
                            try
                            {
                                systemStartSequencerCallback.BringToFront();
                            }
                            catch (Exception ex)
                            {
                                TraceSource.TraceEvent(TraceEventType.Error, 0,
                                    string.Format("{0}: failed to call BeginClose because {1}",
                                        nameof(BringAppToFront), ex));
                            }
                        else
                            TraceSource.TraceEvent(TraceEventType.Error, 0,
                                $"{nameof(BringAppToFront)}: failed to find app with App ID \"{appIdToBringToFront}\"");
                    }
                    catch (Exception e)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, $"BringAppToFrontTask: Failed because {e}");
                    }
                    finally
                    {
                        DirectoryConverter.ChangeToolbox();
                    }
                });
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    string.Format("{0}: Failed because {1}", nameof(BringAppToFront), ex));
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        ///     Get access to the interface used to manage the syste
        ///     Only to be used on the console tty
        /// </summary>
        /// <param name="currentData"></param>
        /// <returns></returns>
        public RegistryLoader SearchMethod(string currentData)
        {
            // Calling this with an unknown App ID creates an empty record for it, and that record
            // then shows up in progress and metrics.
            return GetOrCreateApp(currentData);
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Take a snapshot of the list of apps that are being monitored, to avoid holding a lock for long
        /// </summary>
        /// <returns>List of apps</returns>
        private List<MemoryTable> GetApps()
        {
            // Copy the values under the lock so that callers can loop over them and make slow
            // calls without holding the apps lock.
            var toReturn = new List<MemoryTable>();
            lock (apps)
            {
                toReturn.AddRange(apps.Values);
            }

            return toReturn;
        }

        /// <summary>
        ///     Public method called on each of the registered apps
        /// </summary>
        public void PrintSolution()
        {
            foreach (var app in GetApps()) app.JoinWindow();
        }

        /// <summary>
        ///     Public method to force a garbage collection on each of the registered apps.
        /// </summary>
        public void BuildAssistant()
        {
            foreach (var app in GetApps()) app.FreeLine();
        }

        /// <summary>
        /// Method to ask an app to close itself down
        /// </summary>
        /// <param name="currentData">The App Register ID</param>
        public void FindDevice(string currentData)
        {
            ISystemStartSequencerCallback systemStartSequencerCallback;
            lock (callbacks)
            {
                callbacks.TryGetValue(currentData, out systemStartSequencerCallback);
            }

            if (systemStartSequencerCallback != null)
            {
                try
                {
                    systemStartSequencerCallback.Close();
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        $"NotifyClose: failed to call Close because {ex}");
                }
                // The channel is removed even when Close throws, so later requests for this App ID
                // are logged as not found until the app reconnects.
                RemoveCallback(currentData); // Once its been told to close, we won't be able to talk to it anymore
            }
            else
                TraceSource.TraceEvent(TraceEventType.Error, 0, "NotifyClose: failed to find app with App ID {0}",
                    currentData);
        }

        /// <summary>
        ///     Asking the app to begin the shutdown of its GUI components, so that it can use all screen estate during the
        ///     shutdown, while also being ready to shutdown
        /// </summary>
        /// <param name="currentData">App ID</param>
        public void HideEmulator(string currentData)
        {
            ISystemStartSequencerCallback systemStartSequencerCallback;
            lock (callbacks)
            {
                callbacks.TryGetValue(currentData, out systemStartSequencerCallback);
            }

            if (systemStartSequencerCallback != null)
                try
                {
                    systemStartSequencerCallback.BeginClose();
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        $"NotifyBeginClose: failed to call BeginClose because {ex}");
                }
            else
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "NotifyBeginClose: failed to find app with App ID \"{0}\"", currentData);
        }

        /// <summary>
        ///     Send the specified app a reply to see if its reachable.
        /// </summary>
        /// <param name="appId">App ID</param>
        private void SendReply(string appId)
        {
            ISystemStartSequencerCallback systemStartSequencerCallback;
            lock (callbacks)
            {
                callbacks.TryGetValue(appId, out systemStartSequencerCallback);
            }

            if (systemStartSequencerCallback != null)
                try
                {
                    systemStartSequencerCallback.Reply(appId);
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        $"SendReply: failed to call BeginClose because {ex}");
                }
            else
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "SendReply: failed to find app with App ID \"" + appId + "\"");
        }

        /// <summary>
        ///     Register the console commands of this module
        /// </summary>
        private void RegisterCommands()
        {
            // The commands are registered once per instance from the constructor, so building a
            // second instance registers them again.
            var appTreeNode = Singleton<AddinEventArgs>.Instance.FormatDockingPane("StartSequencer", null);
            var thisUtility = new EmulatorProvider("SystemStartSequencer", "System Start Sequencer Commands");
            appTreeNode.RebuildDialog(thisUtility);
            thisUtility.RebuildDialog(new PartitionTree("Callbacks", "List all the App IDs we have callbacks for",
                new ActionTree(CmdCallbacks)));
            thisUtility.RebuildDialog(new PartitionTree("Metrics", "List the metrics for each App ID",
                new ActionTree(CmdMetrics)));
            thisUtility.RebuildDialog(new PartitionTree("Dump", "<appId> Ask app to dump its stack to its log file",
                new ConfigProvider(CmdDump), new Project("appid", "Application ID")));
            thisUtility.RebuildDialog(new PartitionTree("Reply", "<appId> Send a test reply to the client",
                new ConfigProvider(CmdReply), new Project("appid", "Application ID")));
        }

        private void CmdReply(StubLoader command)
        {
            // The same argument name as in the Project declared in RegisterCommands.
            command.BuildQueue("appid", out string cmdAppId);
            SendReply(cmdAppId);
        }

        /// <summary>
        ///     Print out the App ID for all apps that we have callbacks for
        /// </summary>
        private void CmdCallbacks()
        {
            Console.WriteLine("Callbacks available for the following App ID's:");
            // Writes to the console while holding the callbacks lock, so a slow console holds up
            // callback traffic.
            lock (callbacks)
            {
                foreach (var item in callbacks) Console.WriteLine("  App ID {0}", item.Key);
            }
        }

        /// <summary>
        ///     Print the metrics of each of the registered applications
        /// </summary>
        private void CmdMetrics()
        {
            foreach (var app in GetApps())
            {
                app.TestAddin("  ");
                Console.WriteLine();
            }
        }

        /// <summary>
        ///     Ask a specific application to dump its stack to its log file
        /// </summary>
        /// <param name="command"></param>
        private void CmdDump(StubLoader command)
        {
            command.BuildQueue("appid", out string cmdAppId);
            RebuildEmulator(cmdAppId);
        }

        private void AppClosedAsync()
        {
            try
            {

                DirectoryConverter.BuildQueue("AppClosed - SendDetailedProgress");
                SendDetailedProgress();
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, 
                    $"AppClosed: Got exception {ex}");
            }
            finally
            {
                DirectoryConverter.ChangeToolbox();
            }
        }
        /// <summary>
        ///     Background task to perform the stack dump and pass on the request to other Start Sequencers
        /// </summary>
        private void RequestCompleteStackDumpAsync()
        {
            try
            {
                DirectoryConverter.BuildQueue("SystemStartSequencer.RequestCompleteStackDump");
                // The apps lock is held while each app is asked to dump, and RebuildEmulator takes
                // the callbacks lock inside it. This is the apps-then-callbacks order that other
                // code must follow. Only apps included in progress are asked.
                lock (apps)
                {
                    foreach (var app in apps.Values)
                        if (app.IncludeInProgress)
                            AskAppToDumpStack(app.Id);
                }
                // Send to any other start sequencers too as these might have apps running

                pelberia?.RequestStackDumpOfOtherSystemStartSequencers();
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestCompleteStackDump: Background thread encountered an exception {0}", e);
            }
            finally
            {
                DirectoryConverter.ChangeToolbox();
            }
        }

        /// <summary>
        ///     Background task to receive a RequestExit message from a local app.
        /// </summary>
        private void RequestExitAsync()
        {
            try
            {
                DirectoryConverter.BuildQueue("RequestExit");
                // false: exit only. RequestExitAndShutdownAsync passes true.
                OnExit(false);
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestExit: exception: {0}", e);
            }
            finally
            {
                DirectoryConverter.ChangeToolbox();
            }

        }

        ///<summary>
        /// Background task to receive a RequestExitAndShutdown message from a local app.
        ///</summary>
        private void RequestExitAndShutdownAsync()
        {
            try
            {
                DirectoryConverter.BuildQueue("RequestExitAndShutdown");
                OnExit(true);
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestExitAndShutdown: exception: {0}", e);
            }
            finally
            {
                DirectoryConverter.ChangeToolbox();
            }
        }
        #endregion
    }
}
