/*
 * Hosts a WCF service that tracks each connected application by its ID: its start and close
 * percentages, bitness, fault and request flags, its local endpoint, and a duplex callback channel
 * back to it. Incoming calls register the caller's channel, update that app's record, and push
 * most further work onto thread-pool tasks so the single-instance service returns quickly. Start
 * and close reports are queued on two separate task chains, averaged over the apps included in
 * progress, raised as events and pushed to every registered client together with a per-app status
 * table. Other calls relay stack dump, garbage collection, restart, start, stop and window
 * requests, either to a client's channel or to ReferenceSet.HideRegistry. Console commands list
 * the tables. The shared state is two dictionaries, each locked on itself, plus the stopping flag.
 */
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
    /// One service instance serves every client and WCF dispatches one incoming call at a time,
    /// without marshalling onto a synchronization context. Because many methods hand their work to
    /// Task.Run, background bodies still run alongside later calls, which is why both dictionaries
    /// are locked on every access.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single,
    UseSynchronizationContext = false)]
    public abstract class FunctionFactory : ISystemStartSequencer
    {
        /// <summary>
        /// Static, so every instance and every background task writes to this one trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SystemStartSequencer", SourceLevels.Information);

        /// <summary>
        /// Event data for parentLine, carrying whether the exit should be followed by a shutdown.
        /// RequestExitAndShutdown produces true and RequestExit produces false, each by way of
        /// RaiseExitRequested.
        /// </summary>
        public class IconList : EventArgs
        {
            private readonly bool autoQuit;

            public IconList(bool autoQuit)
            {
                this.autoQuit = autoQuit;
            }

            public bool ShutdownAfterExit => autoQuit;
        }

        /// <summary>
        /// Several methods below name a string parameter handlerCount, which hides this constant
        /// inside them; there the name always holds an app ID, and in the constructor it holds the
        /// pelberia object.
        /// </summary>
        public const int handlerCount = 30000;

        /// <summary>
        /// Signature of lastColor, which receives the averaged close percentage computed in
        /// CloseProgressAsync.
        /// </summary>
        public delegate void DeploymentLayout(int closePercent);

        /// <summary>
        /// Raised by QuoteDrive with the integer average of PercentStarted over the apps included
        /// in progress, and only when the reporting app is itself included.
        /// </summary>
        public event AssistantEventArgs valuesToken;
        /// <summary>
        /// Raised from CloseProgressAsync while stopping, with the average PercentClosed over the
        /// included apps, and only when the reporting app is included; lastColor gets the same
        /// value for every report in that state.
        /// </summary>
        public event AssistantEventArgs colorToken;
        public event DeploymentLayout lastColor;

        /// <summary>
        /// Raised from a thread-pool task by RaiseExitRequested, so subscribers run off the WCF
        /// call thread and must do their own marshalling.
        /// </summary>
        public event EventHandler<IconList> parentLine;

        /// <summary>
        /// The null-conditional invoke makes an exit request with no subscribers a no-op rather
        /// than a NullReferenceException.
        /// </summary>
        private void RaiseExitRequested(bool autoQuit)
        {
            parentLine?.Invoke(this, new IconList(autoQuit));
        }

        /// <summary>
        /// Per-app records keyed by app ID. An entry is created on first contact through
        /// GetOrCreateAppData and nothing in this class removes one, so an app that disconnects
        /// keeps its last percentages. Every access locks the dictionary; GetAppDataSnapshot copies
        /// the values so loops over apps can call out without holding the lock.
        /// </summary>
        private readonly Dictionary<string, AssemblyCollection> appDataById = new Dictionary<string, AssemblyCollection>();
        /// <summary>
        /// Callback channels keyed by app ID, replaced when an app calls in on a new channel and
        /// removed only by SelectOutline. SendTotalStartupProgress, SendDetailedProgress and
        /// ListCallbacksCommand hold this lock while they call or print every entry, so one slow
        /// client delays other lookups until it returns.
        /// </summary>
        private readonly Dictionary<string, ISystemStartSequencerCallback> callbacks = new Dictionary<string, ISystemStartSequencerCallback>();
        /// <summary>
        /// Set by DetachMenuItem and never cleared in this class. Once set, start reports are
        /// dropped, detailed progress is no longer pushed, endpoint requests are ignored, and close
        /// reports switch to raising the close-progress events.
        /// </summary>
        private bool stopping;
        /// <summary>
        /// Endpoint of this process, appended after the apps' endpoints by
        /// GetLocalInformationEndpoints; set by the constructor and replaced by ToggleEmulator.
        /// </summary>
        private string ownLocalInformationEndpoint;
        /// <summary>
        /// Guards startProgressTask so two start reports cannot both read the same chain tail and
        /// fork it.
        /// </summary>
        private readonly object startProgressLock = new object();
        /// <summary>
        /// Guards closeProgressTask in the same way for close reports; with a separate lock and
        /// chain, close reports never wait behind queued start reports.
        /// </summary>
        private readonly object closeProgressLock = new object();
        /// <summary>
        /// Static, so every instance shares the value passed to the most recently run constructor;
        /// calls through it use ?. and skip when it is null.
        /// </summary>
        private static SystemStartSequencerPelberia pelberia;
        /// <summary>
        /// Tail of the chain of start-report tasks; each new report continues from it, so reports
        /// are processed one at a time in the order they arrived.
        /// </summary>
        private Task startProgressTask;
        /// <summary>
        /// Tail of the chain of close-report tasks, built the same way by CloseProgress.
        /// </summary>
        private Task closeProgressTask;

        /// <summary>
        /// Stores this process's own endpoint and the shared pelberia object, then wires the
        /// network database and the console commands. The DeliverLocalEndpoints handler is attached
        /// before StartLocalDiscovery, so a request raised as soon as discovery starts already has
        /// a handler to answer it.
        /// </summary>
        protected FunctionFactory(SystemStartSequencerPelberia handlerCount, string generatorCollection)
        {
            ownLocalInformationEndpoint = generatorCollection;
            pelberia = handlerCount;

            NetworkDatabase.Instance.DeliverLocalEndpoints += OnDeliverLocalEndpoints;
            NetworkDatabase.Instance.StartLocalDiscovery();

            RegisterCommands();
        }

        /// <summary>
        /// Enters the stopping state; see the stopping field for what changes. The flag is a plain
        /// field read from background tasks, so a task already past its check still finishes its
        /// current work.
        /// </summary>
        public void DetachMenuItem()
        {
            stopping = true;
        }

        /// <summary>
        /// Asks one app to write its stack to its log. StackDumping is set before the call so
        /// ShowOutline can wait on it; a failed call resets it, while after a successful call it
        /// stays set until the app reports back through InformStackDumping. The callback is fetched
        /// under the lock, but the client call itself runs outside it.
        /// </summary>
        public void HideStore(string handlerCount)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "AskAppToDumpStack: App '{0}' Dumping Stack info.", handlerCount);

            ISystemStartSequencerCallback callbackChannelId;
            lock (callbacks)
            {
                callbacks.TryGetValue(handlerCount, out callbackChannelId);
            }
            // A missing record does not stop the request; the flag is simply not tracked for that
            // app.
            AssemblyCollection appData = FindAppData(handlerCount);
            if (callbackChannelId != null)
            {
                try
                {
                    if (appData != null)
                    {
                        appData.StackDumping = true;
                    }
                    callbackChannelId.PrintStacktraceToLogfile();
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        $"AskAppToDumpStack: failed to call PrintStacktraceToLogfile because {ex}");
                    if (appData != null)
                    {
                        appData.StackDumping = false;
                    }
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "AskAppToDumpStack: failed to find app with App ID {0}", handlerCount);
            }
        }

        /// <summary>
        /// Blocks the caller until the app clears StackDumping or generatorCollection milliseconds
        /// pass, polling every 100 ms; an unknown app ID returns at once. For example, with a limit
        /// of 5000 it polls about 50 times before giving up even if the dump never ends.
        /// </summary>
        public void ShowOutline(string handlerCount, int generatorCollection)
        {
            AssemblyCollection appData = FindAppData(handlerCount);
            if (appData != null)
            {

                // TickCount is a millisecond counter; the subtraction in the loop gives the
                // elapsed time since this point.
                int requestTick = Environment.TickCount;

                while (appData.StackDumping && (Environment.TickCount - requestTick) < generatorCollection)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Asks one app, through its callback channel, to force a garbage collection. An unknown ID
        /// or a failing call is only traced, so the caller never learns of either.
        /// </summary>
        public void DisposeResource(string handlerCount)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "AskAppToGarbageCollect: App '{0}' Performing Garbage Collect.", handlerCount);

            ISystemStartSequencerCallback callbackChannelId;
            lock (callbacks)
            {
                callbacks.TryGetValue(handlerCount, out callbackChannelId);
            }
            if (callbackChannelId != null)
            {
                try
                {
                    callbackChannelId.ForceGarbageCollection();
                }
                catch (System.Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        $"AskAppToGarbageCollect: failed to call ForceGarbageCollection because {ex}");
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "AskAppToGarbageCollect: failed to find app with App ID {0}", handlerCount);
            }
        }

        /// <summary>
        /// Returns the existing record for appId or adds a new one, all under a single lock, so two
        /// concurrent first reports from the same app still end up sharing one record.
        /// </summary>
        private AssemblyCollection GetOrCreateAppData(string appId)
        {
            AssemblyCollection appData;
            lock (appDataById)
            {
                if (!appDataById.TryGetValue(appId, out appData))
                {
                    appData = new AssemblyCollection(appId);
                    appDataById.Add(appId, appData);
                }
            }
            return appData;
        }

        /// <summary>
        /// Lookup only; returns null for an unknown ID and never creates a record, unlike
        /// GetOrCreateAppData.
        /// </summary>
        private AssemblyCollection FindAppData(string appId)
        {
            AssemblyCollection appData;
            lock (appDataById)
            {
                appDataById.TryGetValue(appId, out appData);
            }

            return appData;
        }

        /// <summary>
        /// Records the duplex channel of the client making the current WCF call. It does nothing
        /// when there is no current OperationContext or it yields no channel, and overwrites any
        /// existing entry, so an app that reconnects is reached on its newest channel.
        /// </summary>
        private void RegisterCallback(string appId)
        {
            lock (callbacks)
            {
                if (OperationContext.Current != null)
                {
                    ISystemStartSequencerCallback thisCallbackId = OperationContext.Current.GetCallbackChannel<ISystemStartSequencerCallback>();
                    if (thisCallbackId != null)
                    {
                        if (callbacks.ContainsKey(appId))
                        {
                            callbacks[appId] = thisCallbackId;
                        }
                        else
                        {
                            callbacks.Add(appId, thisCallbackId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remove returns false for an unknown ID, so calling this for an app without a callback is
        /// harmless.
        /// </summary>
        private void RemoveCallback(string appId)
        {
            lock (callbacks)
            {
                callbacks.Remove(appId);
            }
        }

        /// <summary>
        /// Heartbeat from a non-GUI app: registers its channel, creates its record if needed and
        /// stores its bitness. Like the other service entry points it catches every exception into
        /// the trace, so nothing propagates back through WCF.
        /// </summary>
        public void Ping(string appId, bool is64BitProcess)
        {
            try
            {
                LineContext.EnableToolbar();

                RegisterCallback(appId);

                AssemblyCollection appData = GetOrCreateAppData(appId);
                // Maps the client's flag onto the FileSettings values QuoteDrive also uses;
                // QuoteDrive keeps an earlier value when it is given FUNKNOWN.
                appData.ProcessBitness = is64BitProcess ? FileSettings.P64BITPROCESS : FileSettings.P32BITPROCESS;

                appData.DetachMenuItem();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Ping: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Heartbeat from a GUI app: same registration and record creation as Ping, but no bitness
        /// is recorded and HideStore is called on the record instead.
        /// </summary>
        public void PingGui(string appId)
        {
            try
            {
                LineContext.EnableToolbar();

                RegisterCallback(appId);

                AssemblyCollection appData = GetOrCreateAppData(appId);
                appData.HideStore();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "PingGui: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Body of one queued start report, run on a pool thread. PublishTreeNode labels the work
        /// at the start and PublishDialog runs in the finally block, the same pairing every
        /// background body in this class uses, so it happens even when the work throws.
        /// </summary>
        private void StartProgressAsync(string appId, bool is64BitProcess, int percent)
        {
            try
            {
#pragma warning disable DE0009 // You should use SynchronizationContext for your events. See https://stackoverflow.com/a/14904976 if MVVM or MVP pattern is used. Otherwise you may use DispatcherExtensions or BindingOperations.EnableCollectionSynchronization.
                LineContext.PublishTreeNode("SystemStartSequencer.StartProgressAsync");
#pragma warning restore DE0009 // You should use SynchronizationContext for your events. See https://stackoverflow.com/a/14904976 if MVVM or MVP pattern is used. Otherwise you may use DispatcherExtensions or BindingOperations.EnableCollectionSynchronization.

                // The record is created before the stopping check, so an app that first reports
                // during shutdown still appears in the app table.
                GetOrCreateAppData(appId);
                if (stopping)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "StartProgress: Received start progress of {0}% from {1} whilst stopping!", percent, appId);
                    return;
                }

                // Converts the bool to a FileSettings bitness here, so QuoteDrive always receives
                // a known value on this path.
                QuoteDrive(appId, is64BitProcess ? FileSettings.P64BITPROCESS : FileSettings.P32BITPROCESS, percent);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    $"StartProgressAsync: Encountered exception {ex}");

            }
            finally
            {
#pragma warning disable DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                LineContext.PublishDialog();
#pragma warning restore DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
            }
        }

        /// <summary>
        /// Entry point for start reports: registers the caller on the WCF thread, then queues the
        /// report and returns without waiting for it.
        /// </summary>
        public void StartProgress(string appId, bool is64BitProcess, int percent)
        {
            try
            {
                LineContext.EnableToolbar();

                RegisterCallback(appId);

                lock (startProgressLock)
                {
                    // The first report starts the chain with Task.Run.
                    if (startProgressTask == null)
                    {
                        startProgressTask = Task.Run(() => StartProgressAsync(appId, is64BitProcess, percent));
                    }
                    else
                    {
                        // Later reports continue from the current tail. ContinueWith runs whatever
                        // the previous task's outcome, and StartProgressAsync catches its own
                        // exceptions, so one bad report cannot stop the chain. Example: reports of
                        // 10, 40 and 70 arriving quickly are handled in that order, never
                        // concurrently.
                        startProgressTask = startProgressTask.ContinueWith((t) => StartProgressAsync(appId, is64BitProcess, percent), TaskScheduler.Default);
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "StartProgress: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Records that an app hit a critical error, marking it Faulted before registering its
        /// channel. When the error text contains System.OutOfMemoryException, a background task
        /// asks every other known app to collect garbage; the faulting app is skipped.
        /// </summary>
        public void FlagError(string appId, string ex)
        {
            try
            {
                LineContext.EnableToolbar();

                AssemblyCollection appData = GetOrCreateAppData(appId);
                appData.Faulted = true;

                RegisterCallback(appId);

                trace.TraceEvent(TraceEventType.Error, 0, "Critical Error in application {0}: {1}", appId, ex);

                if (ex.Contains("System.OutOfMemoryException"))
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            LineContext.PublishTreeNode("FlagError.GC2");
                            // A snapshot is iterated so the app table is not locked while
                            // ReferenceSet.HideRegistry is called for each app.
                            List<AssemblyCollection> apps = GetAppDataSnapshot();
                            if (apps != null)
                            {
                                foreach (var otherApp in apps)
                                {
                                    if (otherApp.Id != appId)
                                    {
                                        trace.TraceEvent(TraceEventType.Information, 0,
                                            "FlagError: send garbage collection request for app with ID \"{0}\"", otherApp.Id);
                                        // The request is recorded on the app's record first and
                                        // then passed on through ToggleEmulator for that app;
                                        // RequestGcDump and RequestRestart follow the same two
                                        // steps.
                                        otherApp.GarbageCollectionRequested = true;
                                        ReferenceSet.HideRegistry.ToggleEmulator(otherApp.Id);
                                    }
                                }
                            }
                            else trace.TraceEvent(TraceEventType.Error, 0, "FlagError: no applications found.");
                        }
                        catch (System.Exception gcException)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0,
                                "Failed to ask apps to perform GC2 because {0}", gcException);
                        }
                        finally
                        {
#pragma warning disable DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                            LineContext.PublishDialog();
#pragma warning restore DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                        }
                    });
                }
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "FlagError: Encountered exception: {0}", exception);
            }
        }

        /// <summary>
        /// Stores one app's start percentage, recomputes the overall start percentage and pushes it
        /// out. The reported value is stored as given without range checks. The overall value is
        /// the integer average over the apps with IncludeInProgress, so one app stuck low holds the
        /// whole figure down.
        /// </summary>
        internal void QuoteDrive(string handlerCount, FileSettings generatorCollection, int userDataAvailable)
        {
            AssemblyCollection appData = GetOrCreateAppData(handlerCount);
            appData.PercentStarted = userDataAvailable;

            trace.TraceEvent(TraceEventType.Information, 0, "Application {0} reports {1}% started{2}", handlerCount, userDataAvailable,
                appData.IncludeInProgress ? "" : " (but is excluded from progress)");

            // FUNKNOWN means the caller has no bitness, so the value last stored by Ping or an
            // earlier report is kept.
            if (generatorCollection != FileSettings.FUNKNOWN)
            {
                appData.ProcessBitness = generatorCollection;
            }

            // Apps excluded from progress still have PercentStarted stored but do not count toward
            // the total.
            List<AssemblyCollection> gathered = GetAppDataSnapshot().Where(app => app.IncludeInProgress).ToList();

            // Integer division truncates: apps at 100, 50 and 0 give 150 / 3 = 50, and apps at 100
            // and 33 give 133 / 2 = 66. With no included apps the total is 0.
            int totalProgress = gathered.Count == 0 ? 0 : gathered.Sum(app => app.PercentStarted) / gathered.Count;

            // A report from an excluded app does not raise the local event, but the total is still
            // sent to the clients below.
            if ((valuesToken != null) && appData.IncludeInProgress)
            {
                valuesToken(totalProgress);
            }

            // The total goes to every registered client, then the per-app table follows; both are
            // computed from the state after this report.
            SendTotalStartupProgress(totalProgress);

            SendDetailedProgress();
        }

        /// <summary>
        /// Sends the overall start percentage to each registered channel. The lock is held across
        /// the calls, and each client's failure is traced separately so the remaining clients are
        /// still called.
        /// </summary>
        private void SendTotalStartupProgress(int totalProgress)
        {
            lock (callbacks)
            {
                foreach (KeyValuePair<string, ISystemStartSequencerCallback> item in callbacks)
                {
                    try
                    {
                        item.Value.TotalStartupProgress(totalProgress);
                    }
                    catch (Exception ex)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            $"SendTotalStartupProgress: failed to call TotalStartupProgress for callback ID {item.Key} because {ex}");
                    }
                }
            }
        }

        /// <summary>
        /// Has the (sender, EventArgs) shape of an event handler; both arguments are ignored. It
        /// pushes the per-app table to the clients from a pool thread and returns at once.
        /// </summary>
        public void PrintActivity(object handlerCount, EventArgs generatorCollection)
        {
            Task.Run(() =>
            {
                try
                {

#pragma warning disable DE0009 // You should use SynchronizationContext for your events. See https://stackoverflow.com/a/14904976 if MVVM or MVP pattern is used. Otherwise you may use DispatcherExtensions or BindingOperations.EnableCollectionSynchronization.
                    LineContext.PublishTreeNode("AppClosed - SendDetailedProgress");
#pragma warning restore DE0009 // You should use SynchronizationContext for your events. See https://stackoverflow.com/a/14904976 if MVVM or MVP pattern is used. Otherwise you may use DispatcherExtensions or BindingOperations.EnableCollectionSynchronization.
                    SendDetailedProgress();
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, string.Format("AppClosed: Got exception {0}", ex));
                }
                finally
                {
#pragma warning disable DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                    LineContext.PublishDialog();
#pragma warning restore DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                }
            });
        }

        /// <summary>
        /// Builds a status and percentage for every known app and sends the same table to every
        /// registered client. It does nothing once stopping is set.
        /// </summary>
        private void SendDetailedProgress()
        {
            if (stopping)
            {
                return;
            }

            try
            {
                Dictionary<string, Progress> appProgress;
                lock (appDataById)
                {
                    // The table is filled while appDataById is locked, so it reflects one
                    // consistent moment. The lock is released before any client is called.
                    appProgress = new Dictionary<string, Progress>(appDataById.Count);
                    foreach (KeyValuePair<string, AssemblyCollection> item in appDataById)
                    {
                        // The two ReferenceSet.HideRegistry queries choose the status. When
                        // ViewControl is true, 100% started gives StartedOk and anything less
                        // gives NotStarted. When it is false, ReplaceContext true gives
                        // PendingStart and false gives PendingStop.
                        ProgressStatus status = ReferenceSet.HideRegistry.ViewControl(item.Value.Id) ?
    (item.Value.PercentStarted == 100) ? ProgressStatus.StartedOk : ProgressStatus.NotStarted :
    (ReferenceSet.HideRegistry.ReplaceContext(item.Value.Id) ? ProgressStatus.PendingStart : ProgressStatus.PendingStop);

                        // The started states carry PercentStarted and the pending states carry
                        // PercentClosed. Example: ViewControl false, ReplaceContext false and
                        // PercentClosed 40 gives PendingStop with 40.
                        Progress progress =
                            new Progress(status, status == ProgressStatus.NotStarted || status == ProgressStatus.StartedOk ? item.Value.PercentStarted : item.Value.PercentClosed);

                        appProgress.Add(item.Key, progress);
                    }
                }

                lock (callbacks)
                {
                    foreach (KeyValuePair<string, ISystemStartSequencerCallback> item in callbacks)
                    {
                        try
                        {
                            // Each client gets its own DetailedProgressEventArgs, but all of them
                            // wrap the same dictionary instance built above.
                            item.Value.DetailedProgress(new DetailedProgressEventArgs(appProgress));
                        }
                        catch (Exception ex)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0,
                                $"SendDetailedProgress: failed to call DetailedProgress for callback ID {item.Key} because {ex}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    $"SendDetailedProgress: Encountered exception {ex}");
            }
        }

        /// <summary>
        /// Body of one queued close report. PercentClosed only rises: a lower report is traced as a
        /// warning and dropped, so 30 then 20 leaves 30. While stopping, the average close
        /// percentage is raised locally; otherwise the per-app table is sent to the clients.
        /// </summary>
        private void CloseProgressAsync(string appId, int percent)
        {
            try
            {
                LineContext.PublishTreeNode("SystemStartSequencer.CloseProgressAsync");

                trace.TraceEvent(TraceEventType.Information, 0, "Application {0} reports {1}% closed", appId, percent);

                // This runs on a pool thread rather than inside the WCF call, so whether a channel
                // is found here depends on what OperationContext.Current holds on this thread.
                RegisterCallback(appId);

                AssemblyCollection appData = GetOrCreateAppData(appId);
                // An equal value is accepted, so repeated reports of the same percentage produce
                // no warning.
                if (percent >= appData.PercentClosed)
                {
                    appData.PercentClosed = percent;
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "Application {0} sent progress which was less than before.",
                        appId);
                }

                if (stopping)
                {
                    List<AssemblyCollection> gathered = GetAppDataSnapshot().Where(app => app.IncludeInProgress).ToList();

                    // Same integer average as in QuoteDrive but over PercentClosed: included apps
                    // at 100 and 50 give 75.
                    int totalProgress = gathered.Sum(app => app.PercentClosed) / gathered.Count;

                    if ((colorToken != null) && appData.IncludeInProgress)
                    {
                        colorToken(totalProgress);
                    }

                    // Raised for every report while stopping, including those from excluded apps,
                    // unlike colorToken above.
                    lastColor?.Invoke(totalProgress);
                }
                else
                {
                    // Outside shutdown, close progress only reaches the clients through the
                    // PendingStart and PendingStop entries of the per-app table.
                    SendDetailedProgress();
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CloseProgressAsync: Got exception: {0}", ex);
            }
            finally
            {
#pragma warning disable DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                LineContext.PublishDialog();
#pragma warning restore DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
            }
        }

        /// <summary>
        /// Entry point for close reports: queues the report on its own chain and returns.
        /// is64BitProcess is not passed on, and the caller's channel is registered later inside
        /// CloseProgressAsync rather than here.
        /// </summary>
        public void CloseProgress(string appId, bool is64BitProcess, int percent)
        {
            try
            {
                LineContext.EnableToolbar();

                trace.TraceEvent(TraceEventType.Verbose, 0, $"Got close progress of {percent}% from \"{appId}\"");

                lock (closeProgressLock)
                {
                    if (closeProgressTask == null)
                    {
                        closeProgressTask = Task.Run(() => CloseProgressAsync(appId, percent));
                    }
                    else
                    {
                        // As with start reports, ContinueWith runs after any outcome of the
                        // previous report, so reports from all apps are handled one at a time in
                        // arrival order.
                        closeProgressTask = closeProgressTask.ContinueWith(t => CloseProgressAsync(appId, percent), TaskScheduler.Default);
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CloseProgress: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Returns the stored close percentage of one app, or 0 with an error trace when the ID is
        /// unknown, so an unknown app looks the same as one that has not begun closing.
        /// </summary>
        public int ExtractComponent(string handlerCount)
        {
            AssemblyCollection appData = FindAppData(handlerCount);
            if (appData != null)
            {
                return appData.PercentClosed;
            }
            trace.TraceEvent(TraceEventType.Error, 0,
                "GetCloseProgress: ASked about close progress for app with ID \"{0}\" which can't be found.", handlerCount);
            return 0;
        }

        /// <summary>
        /// Stores the endpoint an app reports; later requests for local endpoints include it. A new
        /// report for the same app replaces the earlier value.
        /// </summary>
        public void InformLocalInformationEndpoint(string appId, string localInformationEndpoint)
        {
            try
            {
                LineContext.EnableToolbar();

                trace.TraceEvent(TraceEventType.Information, 0,
                    "Application {0} informs local information endpoint \"{1}\"", appId, localInformationEndpoint);

                RegisterCallback(appId);

                AssemblyCollection appData = GetOrCreateAppData(appId);
                appData.LocalInformationEndpoint = localInformationEndpoint;
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "InformLocalInformationEndpoint: Failed with: {0}", ex);
            }
        }

        /// <summary>
        /// Collects the non-blank endpoints of all known apps in snapshot order, then this
        /// process's own endpoint last if it is set. Duplicates are kept as reported.
        /// </summary>
        private List<string> GetLocalInformationEndpoints()
        {
            List<string> localInformationEndpoints = GetAppDataSnapshot()
                .Where(app => !string.IsNullOrWhiteSpace(app.LocalInformationEndpoint))
                .Select(app => app.LocalInformationEndpoint)
                .ToList();

            if (!string.IsNullOrWhiteSpace(ownLocalInformationEndpoint))
            {
                localInformationEndpoints.Add(ownLocalInformationEndpoint);
            }
            return localInformationEndpoints;
        }

        /// <summary>
        /// Answers an app's request for the local endpoints by sending the list back on its own
        /// callback channel. Requests made while stopping are ignored.
        /// </summary>
        public void RequestLocalEndpoints(string appId)
        {
            try
            {
                LineContext.EnableToolbar();

                if (!stopping)
                {
                    // The caller is registered first, so the lookup in the background task below
                    // can find the channel this call arrived on.
                    RegisterCallback(appId);

                    // The list is built on the WCF thread, so endpoints reported after this call
                    // are not included in this reply.
                    List<string> localInformationEndpoints = GetLocalInformationEndpoints();

                    // With no endpoints known the request is dropped and the app gets no reply at
                    // all.
                    if (localInformationEndpoints.Any())
                    {
                        Task.Run(() =>
                        {
                            try
                            {
                                LineContext.PublishTreeNode("RequestLocalEndpoints");

                                ISystemStartSequencerCallback callbackChannelId;
                                lock (callbacks)
                                {
                                    // The channel is looked up again on the pool thread; the
                                    // callback table may have changed after the registration
                                    // above.
                                    callbacks.TryGetValue(appId, out callbackChannelId);
                                }

                                if (callbackChannelId != null)
                                {
                                    callbackChannelId.InformLocalEndpoints(localInformationEndpoints);
                                }
                                else
                                {
                                    trace.TraceEvent(TraceEventType.Error, 0,
                                        "RequestLocalEndpoints: failed to find app with App ID \"{0}\"", appId);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: Failed calling client: {0}", ex);
                            }
                            finally
                            {
#pragma warning disable DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                                LineContext.PublishDialog();
#pragma warning restore DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: Failed with: {0}", ex);
            }
        }

        /// <summary>
        /// Answers the network database's request with the same endpoint list apps receive,
        /// including this process's own endpoint.
        /// </summary>
        private void OnDeliverLocalEndpoints(object sender, EventArgs e)
        {
            NetworkDatabase.Instance.InformLocalEndpoints(GetLocalInformationEndpoints());
        }

        /// <summary>
        /// Replaces this process's own endpoint; the new value applies from the next endpoint list
        /// built.
        /// </summary>
        public void ToggleEmulator(string handlerCount)
        {
            ownLocalInformationEndpoint = handlerCount;
        }

        /// <summary>
        /// Records a GC dump request for a known app and passes it on through
        /// ReferenceSet.HideRegistry.ToggleEmulator. It acts only when ProcessUtil.SaveIcon or
        /// ProcessUtil.AddDeployment is true; otherwise the request is traced and dropped.
        /// </summary>
        public virtual void RequestGcDump(string appId)
        {
            try
            {
                LineContext.EnableToolbar();

                if (!ProcessUtil.SaveIcon && !ProcessUtil.AddDeployment)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "RequestGcDump: GC dump request for app with ID \"{0}\" ignored as not on a console.", appId);
                    return;
                }

                AssemblyCollection appData = FindAppData(appId);
                if (appData != null)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "RequestGcDump: GC dump request for app with ID \"{0}\" received.", appId);
                    appData.GcDumpRequested = true;
                    // The flag is set before the call, so whatever ToggleEmulator triggers can
                    // already see GcDumpRequested.
                    ReferenceSet.HideRegistry.ToggleEmulator(appId);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: no application with ID \"{0}\" was found.", appId);
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// One app's part of a complete stack dump; it is the same request the Dump console command
        /// makes.
        /// </summary>
        private void RequestStackDump(string appId)
        {
            HideStore(appId);
        }

        /// <summary>
        /// Returns at once; RequestAllStackDumps does the work on a pool thread, so the caller is
        /// not blocked by slow clients.
        /// </summary>
        public virtual void RequestCompleteStackDump()
        {
            try
            {
                LineContext.EnableToolbar();

                Task.Run(() => RequestAllStackDumps());
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RequestCompleteStackDump: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Raises parentLine with autoQuit false on a pool thread; isRemote is only written to the
        /// trace.
        /// </summary>
        public void RequestExit(bool isRemote)
        {
            try
            {
                LineContext.EnableToolbar();

                trace.TraceEvent(TraceEventType.Information, 0, "RequestExit: isRemote {0}", isRemote);

                Task.Run(() =>
                {
                    RequestExitInBackground();
                }
                );
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RequestExit: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Same as RequestExit except parentLine carries autoQuit true, telling subscribers to shut
        /// down after exiting.
        /// </summary>
        public void RequestExitAndShutdown(bool isRemote)
        {
            try
            {
                LineContext.EnableToolbar();

                trace.TraceEvent(TraceEventType.Information, 0, "RequestExitAndShutdown: isRemote {0}", isRemote);

                Task.Run(() =>
                {
                    RequestExitAndShutdownInBackground();
                }
                );
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RequestExitAndShutdown: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Marks a known app for restart and passes the request to
        /// ReferenceSet.HideRegistry.ToggleEmulator. The reason is only traced, and an unknown ID
        /// is traced and ignored.
        /// </summary>
        public void RequestRestart(string appIdToRestart, string reason)
        {
            try
            {
                LineContext.EnableToolbar();

                AssemblyCollection appData = FindAppData(appIdToRestart);
                if (appData != null)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "RequestRestart: restart request for app with ID \"{0}\" Reason \"{1}\" received.", appIdToRestart, reason);
                    appData.RestartRequested = true;
                    ReferenceSet.HideRegistry.ToggleEmulator(appIdToRestart);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "RequestRestart: no application with ID \"{0}\" was found.", appIdToRestart);
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RequestRestart: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Passes a connected remote client's address and slot to the shared pelberia object on a
        /// pool thread; the call returns before that has run.
        /// </summary>
        public void AddConnectedRemoteClient(string ipAddress, int slot)
        {
            try
            {
                LineContext.EnableToolbar();

                Task.Run(() =>
                {
                    try
                    {
                        LineContext.PublishTreeNode("SystemStartSequencer.AddConnectedRemoteClient");
                        // This does nothing when pelberia is null.
                        pelberia?.AddRemoteClientIpAddressAndSlot(ipAddress, slot);
                    }
                    catch (Exception ex)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, $"AddConnectedRemoteClient: Encountered exception {ex}");
                    }
                    finally
                    {
#pragma warning disable DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                        LineContext.PublishDialog();
#pragma warning restore DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                    }
                });
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "AddConnectedClient: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Counterpart of AddConnectedRemoteClient, removing the address on a pool thread; it is
        /// skipped when pelberia is null.
        /// </summary>
        public void RemoveConnectedRemoteClient(string ipAddress)
        {
            try
            {
                LineContext.EnableToolbar();

                Task.Run(() =>
                {
                    try
                    {
                        LineContext.PublishTreeNode("SystemStartSequencer.RemoveConnectedRemoteClient");
                        pelberia?.RemoveRemoteClientIpAddress(ipAddress);
                    }
                    catch (Exception ex)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, $"RemoveConnectedRemoteClient: Encountered exception {ex}");
                    }
                    finally
                    {
#pragma warning disable DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                        LineContext.PublishDialog();
#pragma warning restore DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                    }
                });
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "RemoveConnectedClient: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Lets one app ask for another app's command line argument to be changed. Only the calling
        /// app's channel is registered; the request itself goes to
        /// ReferenceSet.HideRegistry.RemoveFunction on a pool thread, and a failure there is only
        /// traced.
        /// </summary>
        public void ModifyAppCommandLineArg(string callingAppId, string targetedAppId, string commandLineArg, CommandLineArgAction commandLineArgAction)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    $"{nameof(ModifyAppCommandLineArg)}: Request app '{targetedAppId}' take the action '{commandLineArgAction.ToString()}' on its command line arg '{commandLineArg}'");

                LineContext.EnableToolbar();

                RegisterCallback(callingAppId);
                Task.Run(() =>
                {
                    try
                    {
                        LineContext.PublishTreeNode($"{nameof(ModifyAppCommandLineArg)}");
                        ReferenceSet.HideRegistry.RemoveFunction(targetedAppId, commandLineArg, commandLineArgAction);
                    }
                    catch (Exception ex)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            $"{nameof(ModifyAppCommandLineArg)}: Background thread failed because {ex}");
                    }
                    finally
                    {
#pragma warning disable DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                        LineContext.PublishDialog();
#pragma warning restore DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                    }
                });
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(ModifyAppCommandLineArg)}: Failed because {ex}");
            }
        }

        /// <summary>
        /// Forwards one app's request to reset another app's window attributes through the target's
        /// callback channel, on a pool thread. A missing target or a failed call is traced at
        /// Information level only.
        /// </summary>
        public void ResetWindowAttributes(string callingAppId, string targetedAppId)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(ResetWindowAttributes)}: {callingAppId} requests that app {targetedAppId} reset it's window attributes.");

                LineContext.EnableToolbar();

                RegisterCallback(callingAppId);
                Task.Run(() =>
                {
                    try
                    {
                        LineContext.PublishTreeNode($"{nameof(SystemStartSequencer)}.{nameof(ResetWindowAttributes)}");

                        ISystemStartSequencerCallback callbackChannelId;
                        lock (callbacks)
                        {
                            callbacks.TryGetValue(targetedAppId, out callbackChannelId);
                        }

                        if (callbackChannelId != null)
                        {
                            try
                            {
                                callbackChannelId.ResetWindowAttributes();
                            }
                            catch (Exception ex)
                            {
                                trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(ResetWindowAttributes)}: Failed to call {nameof(ISystemStartSequencerCallback.ResetWindowAttributes)} because {ex}");
                            }
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(ResetWindowAttributes)}: Failed to find app with App ID {targetedAppId} ");
                        }
                    }
                    catch (Exception ex)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            $"{nameof(ResetWindowAttributes)}: Background thread failed because {ex}");
                    }
                    finally
                    {
#pragma warning disable DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                        LineContext.PublishDialog();
#pragma warning restore DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                    }
                });
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(ResetWindowAttributes)}: Failed because {ex}");
            }
        }


        /// <summary>
        /// The client reports whether it is dumping its stack; setting false is what ends a wait in
        /// ShowOutline before its timeout. The update runs on a pool thread, so it may land shortly
        /// after this call returns, and an unknown app ID is ignored.
        /// </summary>
        public void InformStackDumping(string callingAppId, bool dumping)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(InformStackDumping)}: App{callingAppId} indicates dumping {dumping}.");

                LineContext.EnableToolbar();

                Task.Run(() =>
                {
                    try
                    {
                        LineContext.PublishTreeNode($"{nameof(SystemStartSequencer)}.{nameof(InformStackDumping)}");

                        AssemblyCollection appData = FindAppData(callingAppId);
                        if (appData != null)
                        {
                            appData.StackDumping = dumping;
                        }
                    }
                    catch (Exception ex)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            $"{nameof(InformStackDumping)}: Background thread failed because {ex}");
                    }
                    finally
                    {
#pragma warning disable DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                        LineContext.PublishDialog();
#pragma warning restore DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                    }
                });
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(InformStackDumping)}: Failed because {ex}");
            }
        }

        /// <summary>
        /// Passes a request to start an app, with its launch arguments, to
        /// ReferenceSet.HideRegistry.RegisterQueue on a pool thread; only the calling app's channel
        /// is registered.
        /// </summary>
        public void StartApp(string callingAppId, string appIdToStart, List<CommandLineArgAndActionPair> launchArgs)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(StartApp)}: {callingAppId} requests that app {appIdToStart} starts.");

                LineContext.EnableToolbar();

                RegisterCallback(callingAppId);
                Task.Run(() =>
                {
                    try
                    {
                        LineContext.PublishTreeNode($"{nameof(SystemStartSequencer)}.{nameof(StartApp)}");
                        ReferenceSet.HideRegistry.RegisterQueue(appIdToStart, launchArgs);
                    }
                    catch (Exception ex)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            $"{nameof(StartApp)}: Background thread failed because {ex}");
                    }
                    finally
                    {
#pragma warning disable DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                        LineContext.PublishDialog();
#pragma warning restore DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                    }
                });
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(StartApp)}: Failed because {ex}");
            }
        }

        /// <summary>
        /// Passes a request to stop an app to ReferenceSet.HideRegistry.NavigateGroup on a pool
        /// thread; the caller gets no result and failures are only traced.
        /// </summary>
        public void StopApp(string callingAppId, string appIdToStop)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(StopApp)}: {callingAppId} requests that {appIdToStop} stops.");

                LineContext.EnableToolbar();

                RegisterCallback(callingAppId);
                Task.Run(() =>
                {
                    try
                    {
                        LineContext.PublishTreeNode($"{nameof(SystemStartSequencer)}.{nameof(StopApp)}");
                        ReferenceSet.HideRegistry.NavigateGroup(appIdToStop);
                    }
                    catch (Exception ex)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            $"{nameof(StopApp)}: Background thread failed because {ex}");
                    }
                    finally
                    {
#pragma warning disable DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                        LineContext.PublishDialog();
#pragma warning restore DE0010 // Your application may crash if publisher event handler is invoked on different thread than it was subscribed to. See https://stackoverflow.com/a/990255
                    }
                });
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(StopApp)}: Failed because {ex}");
            }
        }

        /// <summary>
        /// Asks the target app, through its own callback channel, to bring itself to the front. The
        /// lookup and call run on a pool thread after the caller's channel is registered.
        /// </summary>
        public void BringAppToFront(string callingAppId, string appIdToBringToFront)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(BringAppToFront)}: {callingAppId} requests that {appIdToBringToFront} is brought to front.");

                LineContext.EnableToolbar();

                RegisterCallback(callingAppId);

                Task.Run(() =>
                {
                    try
                    {
                        LineContext.PublishTreeNode($"{nameof(SystemStartSequencer)}.{nameof(BringAppToFront)}");

                        ISystemStartSequencerCallback callbackChannelId;
                        lock (callbacks)
                        {
                            callbacks.TryGetValue(appIdToBringToFront, out callbackChannelId);
                        }

                        if (callbackChannelId != null)
                        {
                            try
                            {
                                callbackChannelId.BringToFront();
                            }
                            catch (Exception ex)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0,
                                    $"{nameof(BringAppToFront)}: failed to call BeginClose because {ex}");
                            }
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0,
                                "{0}: failed to find app with App ID \"{1}\"", nameof(BringAppToFront), appIdToBringToFront);
                        }
                    }
                    catch (Exception ex)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            $"{nameof(BringAppToFront)}Task: Failed because {ex}");
                    }
                    finally
                    {
                        LineContext.PublishDialog();
                    }
                });
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(BringAppToFront)}: Failed because {ex}");
            }
        }

        /// <summary>
        /// Returns the app's record typed as ConnectionScope, creating it if the ID is new, so a
        /// query for any ID adds that ID to the app table.
        /// </summary>
        public ConnectionScope RemoveFunction(string handlerCount)
        {
            return GetOrCreateAppData(handlerCount);
        }

        /// <summary>
        /// Copies the record references under the lock. Callers can loop without the lock, but the
        /// records themselves are shared with every other thread.
        /// </summary>
        private List<AssemblyCollection> GetAppDataSnapshot()
        {
            List<AssemblyCollection> copy = new List<AssemblyCollection>();

            lock (appDataById)
            {
                copy.AddRange(appDataById.Values);
            }

            return copy;
        }

        /// <summary>
        /// Calls ShowOutline on the record of every known app, including excluded ones, from a
        /// snapshot.
        /// </summary>
        public void ViewControl()
        {
            foreach (AssemblyCollection appData in GetAppDataSnapshot())
            {
                appData.ShowOutline();
            }
        }

        /// <summary>
        /// Calls DisposeResource on the record of every known app from a snapshot; the records stay
        /// in the table afterwards.
        /// </summary>
        public void ReplaceContext()
        {
            foreach (AssemblyCollection appData in GetAppDataSnapshot())
            {
                appData.DisposeResource();
            }
        }

        /// <summary>
        /// Tells one app to close through its callback channel, then drops the channel whether or
        /// not the Close call threw. The app's record is kept, so its percentages remain in the
        /// progress table.
        /// </summary>
        public void SelectOutline(string handlerCount)
        {
            ISystemStartSequencerCallback callbackChannelId;
            lock (callbacks)
            {
                callbacks.TryGetValue(handlerCount, out callbackChannelId);
            }
            if (callbackChannelId != null)
            {
                try
                {
                    callbackChannelId.Close();
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        $"NotifyClose: failed to call Close because {ex}");
                }

                // After removal, later notifications to this app ID are traced as unknown until it
                // calls in again and RegisterCallback adds it back.
                RemoveCallback(handlerCount);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "NotifyClose: failed to find app with App ID {0}",
                    handlerCount);
            }
        }

        /// <summary>
        /// Tells one app that closing is beginning; unlike SelectOutline, the channel stays
        /// registered so later close calls can still reach the app.
        /// </summary>
        public void UnregisterTextFile(string handlerCount)
        {
            ISystemStartSequencerCallback callbackChannelId;
            lock (callbacks)
            {
                callbacks.TryGetValue(handlerCount, out callbackChannelId);
            }
            if (callbackChannelId != null)
            {
                try
                {
                    callbackChannelId.BeginClose();
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        $"NotifyBeginClose: failed to call BeginClose because {ex}");
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "NotifyBeginClose: failed to find app with App ID \"{0}\"", handlerCount);
            }
        }

        /// <summary>
        /// Sends the app its own ID back through its callback channel; reached only from the Reply
        /// console command.
        /// </summary>
        private void SendReply(string appId)
        {
            ISystemStartSequencerCallback callbackChannelId;
            lock (callbacks)
            {
                callbacks.TryGetValue(appId, out callbackChannelId);
            }
            if (callbackChannelId != null)
            {
                try
                {
                    callbackChannelId.Reply(appId);
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        $"SendReply: failed to call BeginClose because {ex}");
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    $"SendReply: failed to find app with App ID \"{appId}\"");
            }
        }

        /// <summary>
        /// Adds a SystemStartSequencer folder under the StartSequencer command file with four
        /// commands. Dump and Reply declare an appid argument, which their handlers read back by
        /// that same name.
        /// </summary>
        private void RegisterCommands()
        {
            DatabaseDictionary systemStartSequencer = Singleton<CommandStream>.Instance.AddFile("StartSequencer", null);

            DatabaseDictionary folder = new DatabaseDictionary("SystemStartSequencer", "System Start Sequencer Commands");

            systemStartSequencer.ResolvePackage(folder);

            folder.ResolvePackage(new AspectResolver("Callbacks", "List all the App IDs we have callbacks for", ListCallbacksCommand));
            folder.ResolvePackage(new AspectResolver("Metrics", "List the metrics for each App ID", ListMetricsCommand));

            folder.ResolvePackage(new AspectResolver("Dump", "<appId> Ask app to dump its stack to its log file", DumpStackCommand,
                new PackageInvoker("appid", "Application ID")));
            folder.ResolvePackage(new AspectResolver("Reply", "<appId> Send a test reply to the client", SendReplyCommand,
                new PackageInvoker("appid", "Application ID")));
        }

        /// <summary>
        /// Reads the appid argument through the out parameter of context.PublishTreeNode and sends
        /// the test reply.
        /// </summary>
        private void SendReplyCommand(ActivityContext context)
        {
            context.PublishTreeNode("appid", out string appId);
            SendReply(appId);
        }

        /// <summary>
        /// Prints every app ID that has a registered callback channel; the callback lock is held
        /// while writing to the console.
        /// </summary>
        private void ListCallbacksCommand()
        {
            Console.WriteLine("Callbacks available for the following App ID's:");
            lock (callbacks)
            {
                foreach (KeyValuePair<string, ISystemStartSequencerCallback> item in callbacks)
                {
                    Console.WriteLine("  App ID {0}", item.Key);
                }
            }
        }

        /// <summary>
        /// Prints each app's metrics through its record's FreeNetwork with a two-space indent,
        /// followed by a blank line between apps.
        /// </summary>
        private void ListMetricsCommand()
        {
            foreach (AssemblyCollection appData in GetAppDataSnapshot())
            {
                appData.FreeNetwork("  ");
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Asks the named app for a stack dump through HideStore, the same path the complete stack
        /// dump takes for each app.
        /// </summary>
        private void DumpStackCommand(ActivityContext context)
        {
            context.PublishTreeNode("appid", out string appId);
            HideStore(appId);
        }

        /// <summary>
        /// Pool-thread body of RequestCompleteStackDump. Each included app is asked in turn through
        /// HideStore, so one slow client delays the rest; excluded apps are skipped.
        /// </summary>
        private void RequestAllStackDumps()
        {
            try
            {
                LineContext.PublishTreeNode("SystemStartSequencer.RequestCompleteStackDump");

                // A snapshot of the app table is used, so no lock on it is held while HideStore
                // calls each client.
                {
                    foreach (AssemblyCollection appData in GetAppDataSnapshot())
                    {
                        // Apps without IncludeInProgress are left out of a complete stack dump,
                        // just as they are left out of the progress averages.
                        if (appData.IncludeInProgress)
                        {
                            RequestStackDump(appData.Id);
                        }
                    }
                }

                // This runs after the local apps have been asked. It is skipped when pelberia is
                // null.
                pelberia?.RequestStackDumpOfOtherSystemStartSequencers();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    $"RequestCompleteStackDump: Background thread encountered an exception {ex}");
            }
            finally
            {
                LineContext.PublishDialog();
            }
        }

        /// <summary>
        /// Raises parentLine without shutdown, tracing any exception a subscriber throws so it does
        /// not escape the pool task.
        /// </summary>
        private void RequestExitInBackground()
        {
            try
            {
                LineContext.PublishTreeNode("RequestExit");
                RaiseExitRequested(false);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RequestExit: exception: {0}", ex);
            }
            finally
            {
                LineContext.PublishDialog();
            }
        }

        /// <summary>
        /// Raises parentLine asking for shutdown after the exit, with the same exception handling
        /// as RequestExitInBackground.
        /// </summary>
        private void RequestExitAndShutdownInBackground()
        {
            try
            {
                LineContext.PublishTreeNode("RequestExitAndShutdown");
                RaiseExitRequested(true);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RequestExitAndShutdown: exception: {0}", ex);
            }
            finally
            {
                LineContext.PublishDialog();
            }
        }
    }
}
