/*
 * Acts as the single service object that connected applications call to report start and close
 * progress, register callback channels and ask for actions on other applications. Each app ID maps
 * to one progress record in connectedApps and one callback channel in clientCallbacks; both
 * dictionaries are locked on themselves because background tasks read them while new calls arrive.
 * Start and close reports are queued onto two task chains, so they are applied in arrival order.
 * They are then averaged into totals that go out through events and to each stored callback. Most
 * requests that reach other apps or the registry are handed to Task.Run so the caller returns at
 * once, with exceptions logged rather than thrown.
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
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    /// <summary>
    /// With InstanceContextMode.Single one object serves every client, and ConcurrencyMode.Single
    /// lets WCF run only one incoming call at a time. The tasks started from those calls still run
    /// in parallel, so the shared dictionaries and task chains need their own locks.
    /// </summary>
    [ServiceBehavior(UseSynchronizationContext = false, InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public abstract class FormScope : ISystemStartSequencer
    {
        /// <summary>
        /// Holds one progress record per app ID, created on first contact by GetOrAddConnectedApp
        /// and not removed anywhere in this class. Lock the dictionary itself before reading or
        /// writing it; code that iterates and calls out should use GetConnectedAppsCopy instead.
        /// </summary>
        private readonly Dictionary<string, XmlFileResolver> connectedApps = new Dictionary<string, XmlFileResolver>();
        /// <summary>
        /// Holds one callback channel per app ID, captured from the calling WCF operation by
        /// StoreCallback. Lock the dictionary itself for every access; the broadcast methods hold
        /// this lock while calling each client.
        /// </summary>
        private readonly Dictionary<string, ISystemStartSequencerCallback> clientCallbacks = new Dictionary<string, ISystemStartSequencerCallback>();
        /// <summary>
        /// Guards startProgressTask so each new start report is appended to the chain exactly once.
        /// </summary>
        private readonly object startProgressLock = new object();
        public const int childLock = 30000;
        /// <summary>
        /// Set by UpdateProcess and not cleared anywhere in this class. While true, start reports
        /// are dropped and detailed progress is not broadcast. Close reports feed the close events
        /// instead, and local endpoint requests are ignored.
        /// </summary>
        private bool isStopping;
        /// <summary>
        /// This sequencer's own endpoint, which GetLocalEndpoints appends to its list when it is
        /// not blank; AttachGroup replaces it.
        /// </summary>
        private string ownLocalEndpoint;
        /// <summary>
        /// Guards closeProgressTask in the same way startProgressLock guards the start chain.
        /// </summary>
        private readonly object closeProgressLock = new object();
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SystemStartSequencer", SourceLevels.Information);
        /// <summary>
        /// Shared by all instances and may be null; each use goes through the null-conditional
        /// operator, so a missing object just skips the remote work.
        /// </summary>
        private static SystemStartSequencerPelberia sequencerPelberia;

        /// <summary>
        /// Tail of the chain of StartProgressAsync runs; null until the first start report arrives.
        /// </summary>
        private Task startProgressTask;

        /// <summary>
        /// Tail of the chain of CloseProgressAsync runs; null until the first close report arrives.
        /// </summary>
        private Task closeProgressTask;

        public delegate void WindowScope(int closePercent);

        /// <summary>
        /// Raised by AttachXmlFile with the average start percentage of the apps included in
        /// progress, and only when the reporting app is itself included.
        /// </summary>
        public event ContextAttribute firstTimer;

        /// <summary>
        /// Raised by CloseProgressAsync while stopping, with the average close percentage, and only
        /// when the reporting app is included in progress.
        /// </summary>
        public event ContextAttribute firstManager;

        /// <summary>
        /// Raised by CloseProgressAsync while stopping, with the same average close percentage,
        /// whether or not the reporting app is included.
        /// </summary>
        public event WindowScope valuesToken;

        /// <summary>
        /// Raises timerMap; RequestExitAsync passes false and RequestExitAndShutdownAsync passes
        /// true.
        /// </summary>
        private void OnExitRequested(bool shutdownAfterExit)
        {
            // Reading the event into a local first means the null test and the call see the same
            // delegate, even if a subscriber is removed on another thread in between.
            EventHandler<AspectEventArgs> handler = this.timerMap;
            handler?.Invoke(this, new AspectEventArgs(shutdownAfterExit));
        }

        /// <summary>
        /// Exit notification whose arguments say whether shutdown should follow; it is raised on a
        /// pool thread, not on the WCF thread.
        /// </summary>
        public event EventHandler<AspectEventArgs> timerMap;

        /// <summary>
        /// Wires this instance into local endpoint discovery and the command interpreter. The
        /// handler is attached before StartLocalDiscovery so that it is already in place once
        /// discovery begins.
        /// </summary>
        protected FormScope(SystemStartSequencerPelberia pelberia, string localEndpoint)
        {
            this.ownLocalEndpoint = localEndpoint;
            // The field is static, so the last instance constructed sets the pelberia that every
            // instance uses.
            sequencerPelberia = pelberia;

            NetworkDatabase.Instance.DeliverLocalEndpoints += this.OnDeliverLocalEndpoints;
            NetworkDatabase.Instance.StartLocalDiscovery();

            // Registers the console commands, which hold delegates to this instance's methods.
            RegisterCommands();
        }

        /// <summary>
        /// Carries the single flag passed to OnExitRequested.
        /// </summary>
        public class AspectEventArgs : EventArgs
        {
            private readonly bool shutdownAfterExit;

            public AspectEventArgs(bool shutdownAfterExit)
            {
                this.shutdownAfterExit = shutdownAfterExit;
            }

            public bool ShutdownAfterExit => this.shutdownAfterExit;
        }

        /// <summary>
        /// Switches the sequencer into stopping mode by setting isStopping; see that field for what
        /// changes.
        /// </summary>
        public void UpdateProcess()
        {
            this.isStopping = true;
        }

        /// <summary>
        /// Asks one app to write its stack trace to its log file, synchronously on the calling
        /// thread. StackDumping is set to true before the call so that NavigateVector can wait for
        /// the app to report back through InformStackDumping. If the callback throws, the flag is
        /// reset so that the wait does not run to its timeout. An app with a callback but no
        /// progress record is still asked, just without the flag.
        /// </summary>
        public void LoadPane(string appId)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "AskAppToDumpStack: App '{0}' Dumping Stack info.", appId);
            ISystemStartSequencerCallback callback;
            lock (this.clientCallbacks)
            {
                // A missing entry leaves callback null, which selects the error branch below.
                this.clientCallbacks.TryGetValue(appId, out callback);
            }
            XmlFileResolver app = this.FindConnectedApp(appId);
            if (callback != null)
            {
                try
                {
                    if (app != null)
                    {
                        app.StackDumping = true;
                    }
                    callback.PrintStacktraceToLogfile();
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, $"AskAppToDumpStack: failed to call PrintStacktraceToLogfile because {ex}");
                    if (app != null)
                    {
                        app.StackDumping = false;
                    }
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "AskAppToDumpStack: failed to find app with App ID {0}", appId);
            }
        }

        /// <summary>
        /// Blocks the caller while the app's StackDumping flag stays set, checking every 100 ms,
        /// until the flag clears or timeoutMilliseconds pass. An unknown app ID returns at once.
        /// With a timeout of 2000 the loop sleeps at most about 20 times, and it may overrun the
        /// timeout by up to one sleep.
        /// </summary>
        public void NavigateVector(string appId, int timeoutMilliseconds)
        {
            XmlFileResolver connectedApp = this.FindConnectedApp(appId);
            if (connectedApp != null)
            {
                int startedTicks = Environment.TickCount;
                // Subtracting the start tick count keeps the elapsed time right even when
                // Environment.TickCount wraps to negative, because the int subtraction wraps the
                // same way in the default unchecked context. For example, a start of int.MaxValue
                // - 50 and a current value of int.MinValue + 49 give 100.
                while (connectedApp.StackDumping && (Environment.TickCount - startedTicks) < timeoutMilliseconds)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Asks one app to force a garbage collection through its callback, synchronously. A
        /// missing callback or a failing call is only logged.
        /// </summary>
        public void ExtractMethod(string appId)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "AskAppToGarbageCollect: App '{0}' Performing Garbage Collect.", appId);
            ISystemStartSequencerCallback callback;
            lock (this.clientCallbacks)
            {
                this.clientCallbacks.TryGetValue(appId, out callback);
            }
            if (callback != null)
            {
                try
                {
                    callback.ForceGarbageCollection();
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, $"AskAppToGarbageCollect: failed to call ForceGarbageCollection because {ex}");
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "AskAppToGarbageCollect: failed to find app with App ID {0}", appId);
            }
        }

        /// <summary>
        /// Returns the progress record for appId, creating and storing an empty one on first use.
        /// The lookup and the Add happen under one lock, so two concurrent first calls for the same
        /// ID get the same record instead of the second Add throwing on the duplicate key.
        /// </summary>
        private XmlFileResolver GetOrAddConnectedApp(string appId)
        {
            XmlFileResolver connectedApp;
            lock (connectedApps)
            {
                if (connectedApps.TryGetValue(appId, out connectedApp) == false)
                {
                    connectedApp = new XmlFileResolver(appId);
                    connectedApps.Add(appId, connectedApp);
                }
            }
            return connectedApp;
        }

        /// <summary>
        /// Works like GetOrAddConnectedApp but returns null for an unknown ID and never creates a
        /// record. It is used where only apps that are already known should be acted on.
        /// </summary>
        private XmlFileResolver FindConnectedApp(string appId)
        {
            XmlFileResolver connectedApp;
            lock (connectedApps)
            {
                connectedApps.TryGetValue(appId, out connectedApp);
            }
            return connectedApp;
        }

        /// <summary>
        /// Records the duplex callback of the current WCF caller under appId. It replaces any
        /// earlier entry, so the latest channel from a reconnecting app is the one used. It does
        /// nothing when there is no OperationContext.Current or no callback channel, so it captures
        /// a channel only on a thread that has the WCF operation context.
        /// </summary>
        private void StoreCallback(string appId)
        {
            lock (this.clientCallbacks)
            {
                if (OperationContext.Current != null)
                {
                    ISystemStartSequencerCallback callback = OperationContext.Current.GetCallbackChannel<ISystemStartSequencerCallback>();
                    if (callback != null)
                    {
                        if (this.clientCallbacks.ContainsKey(appId))
                        {
                            this.clientCallbacks[appId] = callback;
                        }
                        else
                        {
                            this.clientCallbacks.Add(appId, callback);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the callback for appId; Dictionary.Remove simply returns false for a missing key.
        /// </summary>
        private void RemoveCallback(string appId)
        {
            lock (this.clientCallbacks)
            {
                this.clientCallbacks.Remove(appId);
            }
        }

        /// <summary>
        /// Keep-alive from an app. It refreshes the app's callback, creates its record if needed
        /// and stores its bitness, then calls UpdateProcess on the record.
        /// </summary>
        public void Ping(string appId, bool is64BitProcess)
        {
            try
            {
                ThreadManager.Add();
                this.StoreCallback(appId);
                XmlFileResolver connectedApp = this.GetOrAddConnectedApp(appId);

                connectedApp.ProcessBitness = is64BitProcess ? Bitmap.Is64Bit : Bitmap.Is32Bit;
                connectedApp.UpdateProcess();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"Ping: Encountered exception: {ex}");
            }
        }

        /// <summary>
        /// Keep-alive variant with no bitness; it calls LoadPane on the record instead of
        /// UpdateProcess.
        /// </summary>
        public void PingGui(string appId)
        {
            try
            {
                ThreadManager.Add();
                this.StoreCallback(appId);
                XmlFileResolver connectedApp = this.GetOrAddConnectedApp(appId);
                connectedApp.LoadPane();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"PingGui: Encountered exception: {ex}");
            }
        }

        /// <summary>
        /// Body of one link in the start chain. The record is created even while stopping, so an
        /// app first seen during shutdown still appears in later snapshots, but its percentage is
        /// not applied.
        /// </summary>
        private void StartProgressAsync(string appId, bool is64BitProcess, int percent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartProgressAsync");
                this.GetOrAddConnectedApp(appId);

                if (this.isStopping)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "StartProgress: Received start progress of {0}% from {1} whilst stopping!", percent, appId);
                    return;
                }

                // The bool from the client is mapped to a Bitmap value here; AttachXmlFile also
                // accepts Is0Bit, meaning the stored bitness is left alone.
                this.AttachXmlFile(appId, is64BitProcess ? Bitmap.Is64Bit : Bitmap.Is32Bit, percent);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"StartProgressAsync: Encountered exception {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Captures the caller's callback on the WCF thread, then queues the report and returns
        /// without waiting. Each report becomes a continuation of the previous one, so reports are
        /// applied one at a time in the order the calls arrived.
        /// </summary>
        public void StartProgress(string appId, bool is64BitProcess, int percent)
        {
            try
            {
                ThreadManager.Add();

                this.StoreCallback(appId);
                lock (this.startProgressLock)
                {
                    if (this.startProgressTask == null)
                    {
                        // The first report starts the chain directly on the thread pool.
                        this.startProgressTask = Task.Run(() => this.StartProgressAsync(appId, is64BitProcess, percent));
                    }
                    else
                    {
                        // ContinueWith without options runs after the previous link whatever its
                        // outcome, and StartProgressAsync catches its own exceptions, so one
                        // failed report does not stop the later ones.
                        this.startProgressTask = this.startProgressTask.ContinueWith(_ => this.StartProgressAsync(appId, is64BitProcess, percent), TaskScheduler.Default);
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"StartProgress: Encountered exception: {ex}");
            }
        }

        /// <summary>
        /// Marks the app as faulted and logs the error text. The flag and callback are stored
        /// before the message is examined, so a null ex still records the fault; the
        /// NullReferenceException from Contains then lands in the outer catch.
        /// </summary>
        public void FlagError(string appId, string ex)
        {
            try
            {
                ThreadManager.Add();

                this.GetOrAddConnectedApp(appId).Faulted = true;

                this.StoreCallback(appId);

                trace.TraceEvent(TraceEventType.Error, 0, $"Critical Error in application {appId}: {ex}");

                // An out-of-memory report from one app triggers garbage collection requests to
                // every other known app, on a background task so that this call returns promptly.
                if (ex.Contains("System.OutOfMemoryException"))
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName("FlagError.GC2");
                            List<XmlFileResolver> copy = this.GetConnectedAppsCopy();
                            if (copy != null)
                            {
                                foreach (XmlFileResolver connectedApp in copy)
                                {
                                    // The app that reported the failure is skipped; only the
                                    // others get the request.
                                    if (connectedApp.Id != appId)
                                    {
                                        trace.TraceEvent(TraceEventType.Information, 0, $"FlagError: send garbage collection request for app with ID \"{connectedApp.Id}\"");
                                        // The flag is set on the shared record before its ID is
                                        // passed to AttachGroup, the same order RequestGcDump and
                                        // RequestRestart use.
                                        connectedApp.GarbageCollectionRequested = true;
                                        RegistryCollection.ChangeReference.AttachGroup(connectedApp.Id);
                                    }
                                }
                            }
                            else
                            {
                                trace.TraceEvent(TraceEventType.Error, 0, $"FlagError: no applications found.");
                            }
                        }
                        catch (Exception exception)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, $"Failed to ask apps to perform GC2 because {exception}");
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    });
                }
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"FlagError: Encountered exception: {exception}");
            }
        }

        /// <summary>
        /// Applies one start report and broadcasts the result. The new total is the integer average
        /// of PercentStarted over the apps whose IncludeInProgress is true. With included apps at
        /// 100, 50 and 0 the total is 150 / 3 = 50. With 100 and 99 it is 199 / 2 = 99, because the
        /// division truncates. With no included apps the total is 0 rather than a division by zero.
        /// </summary>
        internal void AttachXmlFile(string appId, Bitmap bitness, int percent)
        {
            XmlFileResolver connectedApp = this.GetOrAddConnectedApp(appId);
            connectedApp.PercentStarted = percent;

            trace.TraceEvent(
                TraceEventType.Information,
                0,
                $"Application {appId} reports {percent}% started{(connectedApp.IncludeInProgress ? string.Empty : " (but is excluded from progress)")}");

            // Passing Is0Bit never overwrites a bitness stored earlier, for example by Ping.
            if (bitness != Bitmap.Is0Bit)
            {
                connectedApp.ProcessBitness = bitness;
            }

            List<XmlFileResolver> shallowCopyOfConnectedApps = this.GetConnectedAppsCopy().Where(app => app.IncludeInProgress).ToList();
            int totalPercentageStarted = shallowCopyOfConnectedApps.Count == 0 ? 0 : shallowCopyOfConnectedApps.Sum(app => app.PercentStarted) / shallowCopyOfConnectedApps.Count;

            // An excluded app's report does not raise firstTimer, but the total and detailed
            // progress below are still sent to every client.
            if (this.firstTimer != null && connectedApp.IncludeInProgress)
            {
                this.firstTimer(totalPercentageStarted);
            }

            this.SendTotalStartupProgress(totalPercentageStarted);
            this.SendDetailedProgress();
        }

        /// <summary>
        /// Sends the same total to each stored callback while holding clientCallbacks. Each call
        /// has its own try, so one broken channel does not stop the rest. Other code needing this
        /// lock waits until all the calls return.
        /// </summary>
        private void SendTotalStartupProgress(int totalPercent)
        {
            lock (this.clientCallbacks)
            {
                foreach (KeyValuePair<string, ISystemStartSequencerCallback> clientCallback in this.clientCallbacks)
                {
                    try
                    {
                        clientCallback.Value.TotalStartupProgress(totalPercent);
                    }
                    catch (Exception ex)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, $"SendTotalStartupProgress: failed to call TotalStartupProgress for callback ID {clientCallback.Key} because {ex}");
                    }
                }
            }
        }

        /// <summary>
        /// Has the (object, EventArgs) event-handler shape so it can be subscribed to an event; it
        /// only pushes a fresh detailed progress snapshot from a pool thread.
        /// </summary>
        public void CopyPlugin(object sender, EventArgs e)
        {
            Task.Run(this.SendDetailedProgressAsync);
        }

        /// <summary>
        /// Builds a status and percentage for each known app and sends the same snapshot to each
        /// stored callback. Nothing is sent while stopping.
        /// </summary>
        private void SendDetailedProgress()
        {
            if (this.isStopping)
            {
                return;
            }

            try
            {
                Dictionary<string, Progress> appClientProgressInfos;
                lock (this.connectedApps)
                {
                    // The snapshot is built entirely under the connectedApps lock, including the
                    // RegistryCollection queries. It is therefore consistent, but every other
                    // record lookup waits for those queries.
                    appClientProgressInfos = new Dictionary<string, Progress>(this.connectedApps.Count);
                    foreach (KeyValuePair<string, XmlFileResolver> kvp in this.connectedApps)
                    {
                        ProgressStatus progressStatus;
                        // When DisconnectStub returns true the status is Starting, or Finished at
                        // exactly 100 percent started. When it returns false, AttachBookmark picks
                        // Closing when true and Closed otherwise. An app at 99 percent with
                        // DisconnectStub true is still Starting.
                        if (RegistryCollection.ChangeReference.DisconnectStub(kvp.Value.Id))
                        {
                            progressStatus = kvp.Value.PercentStarted == 100 ? ProgressStatus.Finished : ProgressStatus.Starting;
                        }
                        else
                        {
                            progressStatus = RegistryCollection.ChangeReference.AttachBookmark(kvp.Value.Id) ? ProgressStatus.Closing : ProgressStatus.Closed;
                        }

                        // Starting and Finished report PercentStarted, while Closing and Closed
                        // report PercentClosed. For example, a Closing app with PercentStarted 100
                        // and PercentClosed 30 is sent as Closing with 30.
                        Progress progress = new Progress(progressStatus, progressStatus == ProgressStatus.Starting || progressStatus == ProgressStatus.Finished ? kvp.Value.PercentStarted : kvp.Value.PercentClosed);
                        appClientProgressInfos.Add(kvp.Key, progress);
                    }
                }

                // The dictionary is built once, outside this lock, and shared by all the
                // DetailedProgressEventArgs objects created in the loop.
                lock (this.clientCallbacks)
                {
                    foreach (KeyValuePair<string, ISystemStartSequencerCallback> clientCallback in this.clientCallbacks)
                    {
                        try
                        {
                            clientCallback.Value.DetailedProgress(new DetailedProgressEventArgs(appClientProgressInfos));
                        }
                        catch (Exception ex)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, $"SendDetailedProgress: failed to call DetailedProgress for callback ID {clientCallback.Key} because {ex}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"SendDetailedProgress: Encountered exception {ex}");
            }
        }

        /// <summary>
        /// Body of one link in the close chain. PercentClosed only moves up: with 60 stored, a
        /// report of 40 is logged and ignored, while 60 or more is stored. What happens next
        /// depends on isStopping.
        /// </summary>
        private void CloseProgressAsync(string appId, int percent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SystemStartSequencer.CloseProgressAsync");

                trace.TraceEvent(TraceEventType.Information, 0, $"Application {appId} reports {percent}% closed");

                this.StoreCallback(appId);
                XmlFileResolver connectedApp = this.GetOrAddConnectedApp(appId);

                if (percent >= connectedApp.PercentClosed)
                {
                    connectedApp.PercentClosed = percent;
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, $"Application {appId} sent progress which was less than before.");
                }

                // While stopping, the close total goes to local subscribers through the two events
                // and nothing is broadcast to clients. Otherwise clients receive a detailed
                // snapshot; SendDetailedProgress would return early while stopping anyway.
                if (this.isStopping)
                {
                    List<XmlFileResolver> shallowCopyOfConnectedApps = this.GetConnectedAppsCopy().Where(app => app.IncludeInProgress).ToList();
                    // Integer average of PercentClosed over the included apps, or 0 when none are
                    // included; for example 100 and 33 give 133 / 2 = 66.
                    int totalPercentageClosed = shallowCopyOfConnectedApps.Count == 0 ? 0 : shallowCopyOfConnectedApps.Sum(app => app.PercentClosed) / shallowCopyOfConnectedApps.Count;

                    if (this.firstManager != null && connectedApp.IncludeInProgress)
                    {
                        this.firstManager(totalPercentageClosed);
                    }

                    this.valuesToken?.Invoke(totalPercentageClosed);
                }
                else
                {
                    this.SendDetailedProgress();
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"CloseProgressAsync: Got exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Queues a close report the same way StartProgress queues start reports; the callback is
        /// captured here on the WCF thread before the work is queued.
        /// </summary>
        public void CloseProgress(string appId, bool is64BitProcess, int percent)
        {
            try
            {
                ThreadManager.Add();

                trace.TraceEvent(TraceEventType.Verbose, 0, $"Got close progress of {percent}% from \"{appId}\"");
                this.StoreCallback(appId);

                lock (this.closeProgressLock)
                {
                    if (this.closeProgressTask == null)
                    {
                        this.closeProgressTask = Task.Run(() => this.CloseProgressAsync(appId, percent));
                    }
                    else
                    {
                        // Ensure packets are done in the order they are sent, but don't block the client to let them figure out how to do that.
                        this.closeProgressTask = this.closeProgressTask.ContinueWith(
                            t => this.CloseProgressAsync(appId, percent),
                            TaskScheduler.Default);
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"CloseProgress: Encountered exception: {ex}");
            }
        }

        /// <summary>
        /// Returns the stored close percentage. An unknown ID is logged and returns 0, which
        /// callers cannot tell apart from a known app at 0 percent.
        /// </summary>
        public int FindToolbar(string appId)
        {
            XmlFileResolver connectedApp = this.FindConnectedApp(appId);
            if (connectedApp != null)
            {
                return connectedApp.PercentClosed;
            }

            trace.TraceEvent(TraceEventType.Error, 0, "GetCloseProgress: ASked about close progress for app with ID \"{0}\" which can't be found.", appId);
            return 0;
        }

        /// <summary>
        /// Stores the endpoint the app reported, for GetLocalEndpoints to read later; a later call
        /// replaces the earlier value.
        /// </summary>
        public void InformLocalInformationEndpoint(string appId, string localInformationEndpoint)
        {
            try
            {
                ThreadManager.Add();

                trace.TraceEvent(TraceEventType.Information, 0, $"Application {appId} informs local information endpoint \"{localInformationEndpoint}\"");

                this.StoreCallback(appId);

                XmlFileResolver connectedApp = this.GetOrAddConnectedApp(appId);
                connectedApp.LocalInformationEndpoint = localInformationEndpoint;
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"InformLocalInformationEndpoint: Failed with: {ex}");
            }
        }

        /// <summary>
        /// Lists the non-blank endpoints of all known apps, then this sequencer's own endpoint when
        /// it is set. The list is not de-duplicated, so two apps reporting the same endpoint give
        /// two entries.
        /// </summary>
        private List<string> GetLocalEndpoints()
        {
            List<string> localEndpoints =
                this.GetConnectedAppsCopy().Where(connectedApp => !String.IsNullOrWhiteSpace(connectedApp.LocalInformationEndpoint)).Select(connectedApp => connectedApp.LocalInformationEndpoint).ToList();

            if (!string.IsNullOrWhiteSpace(this.ownLocalEndpoint))
            {
                localEndpoints.Add(this.ownLocalEndpoint);
            }
            return localEndpoints;
        }

        /// <summary>
        /// Ignored entirely while stopping. The endpoint list is built on the WCF thread and sent
        /// to the requesting app from a pool thread; if the list is empty nothing is sent at all.
        /// The requester's own endpoint is included if it has reported one.
        /// </summary>
        public void RequestLocalEndpoints(string appId)
        {
            try
            {
                ThreadManager.Add();

                if (!this.isStopping)
                {
                    this.StoreCallback(appId);

                    List<string> localInformationEndpoints = this.GetLocalEndpoints();
                    if (localInformationEndpoints.Any())
                    {
                        Task.Run(
                            () =>
                                {
                                    try
                                    {
                                        ThreadManager.AddAndSetDebugName("RequestLocalEndpoints");

                                        ISystemStartSequencerCallback callback;
                                        // The callback is looked up inside the task, so the task
                                        // uses whatever channel is stored when it runs, which may
                                        // be newer than the one captured above.
                                        lock (this.clientCallbacks)
                                        {
                                            this.clientCallbacks.TryGetValue(appId, out callback);
                                        }
                                        if (callback != null)
                                        {
                                            callback.InformLocalEndpoints(localInformationEndpoints);
                                        }
                                        else
                                        {
                                            trace.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: failed to find app with App ID \"{0}\"", appId);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        trace.TraceEvent(TraceEventType.Error, 0, $"RequestLocalEndpoints: Failed calling client: {ex}");
                                    }
                                    finally
                                    {
                                        ThreadManager.ClearDebugName();
                                    }
                                });
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"RequestLocalEndpoints: Failed with: {ex}");
            }
        }

        /// <summary>
        /// Answers the NetworkDatabase DeliverLocalEndpoints event with the same list that
        /// RequestLocalEndpoints sends to apps.
        /// </summary>
        private void OnDeliverLocalEndpoints(object sender, EventArgs e)
        {
            NetworkDatabase.Instance.InformLocalEndpoints(this.GetLocalEndpoints());
        }

        /// <summary>
        /// Replaces this sequencer's own endpoint; the new value appears in the next
        /// GetLocalEndpoints result.
        /// </summary>
        public void AttachGroup(string localEndpoint)
        {
            this.ownLocalEndpoint = localEndpoint;
        }

        /// <summary>
        /// Marks a known app for a GC dump and passes its ID to AttachGroup. This happens only when
        /// ProcessUtil says the process is on a console or is pretending to be. Unknown IDs are
        /// logged, and no record is created for them.
        /// </summary>
        public virtual void RequestGcDump(string appId)
        {
            try
            {
                ThreadManager.Add();

                if (ProcessUtil.IsOnAConsole == false && ProcessUtil.PretendOnAConsole == false)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, $"RequestGcDump: GC dump request for app with ID \"{appId}\" ignored as not on a console.");
                }
                else
                {
                    XmlFileResolver app = this.FindConnectedApp(appId);
                    if (app != null)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, $"RequestGcDump: GC dump request for app with ID \"{appId}\" received.");
                        app.GcDumpRequested = true;
                        RegistryCollection.ChangeReference.AttachGroup(appId);
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, $"RequestGcDump: no application with ID \"{appId}\" was found.");
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"RequestGcDump: Encountered exception: {ex}");
            }
        }

        /// <summary>
        /// Thin wrapper that RequestCompleteStackDumpAsync uses so each app goes through LoadPane.
        /// </summary>
        private void DumpStackOfApp(string appId)
        {
            this.LoadPane(appId);
        }

        /// <summary>
        /// Runs on a pool thread. Apps are asked one at a time, and each LoadPane call waits for
        /// its callback to return before the next app is asked. Apps excluded from progress are
        /// skipped.
        /// </summary>
        private void RequestCompleteStackDumpAsync()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestCompleteStackDump");

                // The dump requests are made on a copy of the apps, so connectedApps is not held
                // while the callbacks run.
                foreach (XmlFileResolver app in this.GetConnectedAppsCopy())
                {
                    if (app.IncludeInProgress)
                    {
                        this.DumpStackOfApp(app.Id);
                    }
                }

                // This is reached after local apps have been asked, and only if a pelberia object
                // was supplied.
                sequencerPelberia?.RequestStackDumpOfOtherSystemStartSequencers();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"RequestCompleteStackDump: Background thread encountered an exception {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Returns at once and does the dumping on a pool thread.
        /// </summary>
        public virtual void RequestCompleteStackDump()
        {
            try
            {
                ThreadManager.Add();
                Task.Run(this.RequestCompleteStackDumpAsync);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"RequestCompleteStackDump: Encountered exception: {ex}");
            }
        }

        /// <summary>
        /// Raises the exit event with ShutdownAfterExit false; exceptions thrown by subscribers are
        /// logged here.
        /// </summary>
        private void RequestExitAsync()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("RequestExit");
                this.OnExitRequested(false);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RequestExit: exception: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// isRemote is only written to the log. The exit event is raised on a pool thread, so this
        /// call can return before subscribers run.
        /// </summary>
        public void RequestExit(bool isRemote)
        {
            try
            {
                ThreadManager.Add();

                trace.TraceEvent(TraceEventType.Information, 0, $"RequestExit: isRemote {isRemote}");

                Task.Run(this.RequestExitAsync);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"RequestExit: Encountered exception: {ex}");
            }
        }

        /// <summary>
        /// Does the same as RequestExitAsync, but with ShutdownAfterExit true.
        /// </summary>
        private void RequestExitAndShutdownAsync()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("RequestExitAndShutdown");
                this.OnExitRequested(true);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RequestExitAndShutdown: exception: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Works like RequestExit, but subscribers are told to shut down after exiting.
        /// </summary>
        public void RequestExitAndShutdown(bool isRemote)
        {
            try
            {
                ThreadManager.Add();

                trace.TraceEvent(TraceEventType.Information, 0, $"RequestExitAndShutdown: isRemote {isRemote}");

                Task.Run(this.RequestExitAndShutdownAsync);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"RequestExitAndShutdown: Encountered exception: {ex}");
            }
        }

        /// <summary>
        /// Marks a known app for restart and passes its ID to AttachGroup. The reason is only
        /// logged, and an unknown ID is logged without creating a record.
        /// </summary>
        public void RequestRestart(string appIdToRestart, string reason)
        {
            try
            {
                ThreadManager.Add();

                XmlFileResolver app = this.FindConnectedApp(appIdToRestart);
                if (app != null)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, $"RequestRestart: restart request for app with ID \"{appIdToRestart}\" Reason \"{reason}\" received.");
                    app.RestartRequested = true;
                    RegistryCollection.ChangeReference.AttachGroup(appIdToRestart);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, $"RequestRestart: no application with ID \"{appIdToRestart}\" was found.");
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"RequestRestart: Encountered exception: {ex}");
            }
        }

        /// <summary>
        /// Forwards the remote client to sequencerPelberia on a pool thread, doing nothing when it
        /// is null. These tasks are not chained, so an add and a later remove for the same address
        /// may run in either order.
        /// </summary>
        public void AddConnectedRemoteClient(string ipAddress, int slot)
        {
            try
            {
                ThreadManager.Add();

                Task.Run(
                    () =>
                        {
                            try
                            {
                                ThreadManager.AddAndSetDebugName("SystemStartSequencer.AddConnectedRemoteClient");

                                sequencerPelberia?.AddRemoteClientIpAddressAndSlot(ipAddress, slot);
                            }
                            catch (Exception ex)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0, $"AddConnectedRemoteClient: Encountered exception {ex}");
                            }
                            finally
                            {
                                ThreadManager.ClearDebugName();
                            }
                        });
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"AddConnectedClient: Encountered exception: {ex}");
            }
        }

        /// <summary>
        /// Mirror of AddConnectedRemoteClient for removal, with the same lack of ordering between
        /// tasks.
        /// </summary>
        public void RemoveConnectedRemoteClient(string ipAddress)
        {
            try
            {
                ThreadManager.Add();

                Task.Run(
                    () =>
                        {
                            try
                            {
                                ThreadManager.AddAndSetDebugName("SystemStartSequencer.RemoveConnectedRemoteClient");

                                sequencerPelberia?.RemoveRemoteClientIpAddress(ipAddress);
                            }
                            catch (Exception ex)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0, $"RemoveConnectedRemoteClient: Encountered exception {ex}");
                            }
                            finally
                            {
                                ThreadManager.ClearDebugName();
                            }
                        });
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"RemoveConnectedClient: Encountered exception: {ex}");
            }
        }

        /// <summary>
        /// Wrapper that CopyPlugin runs so the snapshot is built and sent off the caller's thread.
        /// </summary>
        private void SendDetailedProgressAsync()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AppClosed - SendDetailedProgress");
                this.SendDetailedProgress();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"AppClosed: Got exception {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Captures the caller's callback, then on a pool thread passes the target ID, argument and
        /// action to RegistryCollection.ChangeReference.InsertStream. The target needs no record or
        /// callback here.
        /// </summary>
        public void ModifyAppCommandLineArg(string callingAppId, string targetedAppId, string commandLineArg, CommandLineArgAction commandLineArgAction)
        {
            try
            {
                trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "ModifyAppCommandLineArg: Request app '" + targetedAppId + "' take the action '" + commandLineArgAction.ToString() + "' on its command line arg '" + commandLineArg + "'");

                ThreadManager.Add();

                this.StoreCallback(callingAppId);

                Task.Run(
                    () =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName("ModifyAppCommandLineArg");
                            RegistryCollection.ChangeReference.InsertStream(targetedAppId, commandLineArg, commandLineArgAction);
                        }
                        catch (Exception ex)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(this.ModifyAppCommandLineArg)}: Background thread failed because {ex}");
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    });
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(this.ModifyAppCommandLineArg)}: Failed because {ex}");
            }
        }

        /// <summary>
        /// Captures the caller's callback and, on a pool thread, calls ResetWindowAttributes on the
        /// target's callback. Both a failed call and a missing target are logged at Information
        /// level.
        /// </summary>
        public void ResetWindowAttributes(string callingAppId, string targetedAppId)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Information, 0, "ResetWindowAttributes: " + callingAppId + " requests that app " + targetedAppId + " reset it's window attributes.");

                ThreadManager.Add();

                this.StoreCallback(callingAppId);

                Task.Run(
                    () =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName("SystemStartSequencer.ResetWindowAttributes");

                            ISystemStartSequencerCallback callback;
                            lock (this.clientCallbacks)
                            {
                                this.clientCallbacks.TryGetValue(targetedAppId, out callback);
                            }
                            if (callback != null)
                            {
                                try
                                {
                                    callback.ResetWindowAttributes();
                                }
                                catch (Exception ex)
                                {
                                    trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(this.ResetWindowAttributes)}: Failed to call {nameof(callback.ResetWindowAttributes)} because {ex}");
                                }
                            }
                            else
                            {
                                trace.TraceEvent(TraceEventType.Information, 0, "ResetWindowAttributes: Failed to find app with App ID " + targetedAppId + " ");
                            }
                        }
                        catch (Exception ex)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(this.ResetWindowAttributes)}: Background thread failed because {ex}");
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    });
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(this.ResetWindowAttributes)}: Failed because {ex}");
            }
        }

        /// <summary>
        /// Called by an app to say whether it is dumping its stack; clearing the flag is what ends
        /// a NavigateVector wait early. The update happens on a pool thread, so it may land shortly
        /// after this call returns. An unknown app is ignored without a log entry.
        /// </summary>
        public void InformStackDumping(string callingAppId, bool dumping)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Information, 0, $"InformStackDumping: App{callingAppId} indicates dumping {dumping}.");

                ThreadManager.Add();
                Task.Run(
                    () =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName("SystemStartSequencer.InformStackDumping");

                            XmlFileResolver app = this.FindConnectedApp(callingAppId);
                            if (app != null)
                            {
                                app.StackDumping = dumping;
                            }
                        }
                        catch (Exception ex)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, $"InformStackDumping: Background thread failed because {ex}");
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    });
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"InformStackDumping: Failed because {ex}");
            }
        }

        /// <summary>
        /// Captures the caller's callback and passes the target ID and launch arguments to
        /// SaveDeployment on a pool thread; only a failure is logged.
        /// </summary>
        public void StartApp(string callingAppId, string appIdToStart, List<CommandLineArgAndActionPair> launchArgs)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Information, 0, "StartApp: " + callingAppId + " requests that app " + appIdToStart + " starts.");

                ThreadManager.Add();

                this.StoreCallback(callingAppId);
                Task.Run(
                    () =>
                        {
                            try
                            {
                                ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartApp");
                                RegistryCollection.ChangeReference.SaveDeployment(appIdToStart, launchArgs);
                            }
                            catch (Exception ex)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0, $"StartApp: Background thread failed because {ex}");
                            }
                            finally
                            {
                                ThreadManager.ClearDebugName();

                            }
                        });
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"StartApp: Failed because {ex}");
            }
        }

        /// <summary>
        /// Captures the caller's callback and passes the target ID to ResolveStore on a pool
        /// thread.
        /// </summary>
        public void StopApp(string callingAppId, string appIdToStop)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Information, 0, "StopApp: " + callingAppId + " requests that " + appIdToStop + " stops.");

                ThreadManager.Add();

                this.StoreCallback(callingAppId);

                Task.Run(() =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName("SystemStartSequencer.StopApp");
                            RegistryCollection.ChangeReference.ResolveStore(appIdToStop);
                        }
                        catch (Exception ex)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, $"StopApp: Background thread failed because {ex}");
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();

                        }
                    });
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"StopApp: Failed because {ex}");
            }
        }

        /// <summary>
        /// Captures the caller's callback and, on a pool thread, calls BringToFront on the target's
        /// callback. A missing target or a failing call is logged.
        /// </summary>
        public void BringAppToFront(string callingAppId, string appIdToBringToFront)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Information, 0, "BringAppToFront: " + callingAppId + " requests that " + appIdToBringToFront + " is brought to front.");

                ThreadManager.Add();

                this.StoreCallback(callingAppId);

                Task.Run(
                    () =>
                        {
                            try
                            {
                                ThreadManager.AddAndSetDebugName("SystemStartSequencer.BringAppToFront");

                                ISystemStartSequencerCallback callback;
                                lock (this.clientCallbacks)
                                {
                                    this.clientCallbacks.TryGetValue(appIdToBringToFront, out callback);
                                }
                                if (callback != null)
                                {
                                    try
                                    {
                                        callback.BringToFront();
                                    }
                                    catch (Exception ex)
                                    {
                                        trace.TraceEvent(TraceEventType.Error, 0, $"BringAppToFront: failed to call BeginClose because {ex}");
                                    }
                                }
                                else
                                {
                                    trace.TraceEvent(TraceEventType.Error, 0, "BringAppToFront: failed to find app with App ID \"{0}\"", appIdToBringToFront);
                                }
                            }
                            catch (Exception ex)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0, $"BringAppToFrontTask: Failed because {ex}");
                            }
                            finally
                            {
                                ThreadManager.ClearDebugName();

                            }
                        });
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"BringAppToFront: Failed because {ex}");
            }
        }

        /// <summary>
        /// Returns the app's record as a ConfigSerializer, creating it if the ID is unknown. The
        /// caller gets the live shared object, not a copy.
        /// </summary>
        public ConfigSerializer InsertStream(string appId)
        {
            return this.GetOrAddConnectedApp(appId);
        }

        /// <summary>
        /// Copies the record references under the lock so callers can iterate and call out without
        /// holding connectedApps. The list is never null. The records themselves are shared, so
        /// changes made through them are visible everywhere.
        /// </summary>
        private List<XmlFileResolver> GetConnectedAppsCopy()
        {
            List<XmlFileResolver> apps = new List<XmlFileResolver>();

            lock (this.connectedApps)
            {
                apps.AddRange(this.connectedApps.Values);
            }

            return apps;
        }

        /// <summary>
        /// Calls NavigateVector on each record in a snapshot; apps added during the loop are not
        /// visited.
        /// </summary>
        public void DisconnectStub()
        {
            foreach (XmlFileResolver app in this.GetConnectedAppsCopy())
            {
                app.NavigateVector();
            }
        }

        /// <summary>
        /// Calls ExtractMethod on each record, using the same kind of snapshot as DisconnectStub.
        /// </summary>
        public void AttachBookmark()
        {
            foreach (XmlFileResolver app in this.GetConnectedAppsCopy())
            {
                app.ExtractMethod();
            }
        }

        /// <summary>
        /// Sends a test reply carrying the app's own ID; the Reply console command uses it.
        /// </summary>
        private void SendReply(string appId)
        {
            ISystemStartSequencerCallback callback;
            lock (this.clientCallbacks)
            {
                this.clientCallbacks.TryGetValue(appId, out callback);
            }
            if (callback != null)
            {
                try
                {
                    callback.Reply(appId);
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, $"SendReply: failed to call BeginClose because {ex}");
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SendReply: failed to find app with App ID \"" + appId + "\"");
            }
        }

        /// <summary>
        /// Tells the app to close through its callback, then removes the callback even if Close
        /// threw. Later lookups for that ID fail until the app calls in again, but the progress
        /// record stays in connectedApps.
        /// </summary>
        public void ClearDomain(string appId)
        {
            ISystemStartSequencerCallback callback;
            lock (this.clientCallbacks)
            {
                this.clientCallbacks.TryGetValue(appId, out callback);
            }
            if (callback != null)
            {
                try
                {
                    callback.Close();
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, $"NotifyClose: failed to call Close because {ex}");
                }
                this.RemoveCallback(appId);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "NotifyClose: failed to find app with App ID {0}", appId);
            }
        }

        /// <summary>
        /// Calls BeginClose on the app's callback and, unlike ClearDomain, keeps the callback
        /// stored.
        /// </summary>
        public void TestDisk(string appId)
        {
            ISystemStartSequencerCallback callback;
            lock (this.clientCallbacks)
            {
                this.clientCallbacks.TryGetValue(appId, out callback);
            }
            if (callback != null)
            {
                try
                {
                    callback.BeginClose();
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, $"NotifyBeginClose: failed to call BeginClose because {ex}");
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "NotifyBeginClose: failed to find app with App ID \"{0}\"", appId);
            }
        }

        /// <summary>
        /// Adds a SystemStartSequencer level under the shared StartSequencer level, which is
        /// created if the interpreter lacks it, and puts four commands on it. Dump and Reply
        /// require an appid argument.
        /// </summary>
        private void RegisterCommands()
        {
            CmdLevel startSequencerLevel = Interp.Instance.FindOrAddLevel("StartSequencer");

            CmdLevel applicationControlLevel = new CmdLevel("SystemStartSequencer", "System Start Sequencer Commands");
            startSequencerLevel.AddCmd(applicationControlLevel);

            applicationControlLevel.AddCmd(new Cmd("Callbacks", "List all the App IDs we have callbacks for", this.ListCallbacksCmd));
            applicationControlLevel.AddCmd(new Cmd("Metrics", "List the metrics for each App ID", this.ListMetricsCmd));
            applicationControlLevel.AddCmd(new Cmd("Dump", "<appId> Ask app to dump its stack to its log file", this.DumpCmd, new MandatoryArgument("appid", "Application ID")));
            applicationControlLevel.AddCmd(new Cmd("Reply", "<appId> Send a test reply to the client", this.ReplyCmd, new MandatoryArgument("appid", "Application ID")));
        }

        /// <summary>
        /// Reads the mandatory appid argument and sends the test reply.
        /// </summary>
        private void ReplyCmd(UserArgumentValues args)
        {
            args.GetValueForArgument("appid", out string appId);
            this.SendReply(appId);
        }

        /// <summary>
        /// Prints each app ID that has a stored callback while holding the lock, so slow console
        /// output delays other callback lookups.
        /// </summary>
        private void ListCallbacksCmd()
        {
            Console.WriteLine("Callbacks available for the following App ID's:");
            lock (this.clientCallbacks)
            {
                foreach (KeyValuePair<string, ISystemStartSequencerCallback> kvp in this.clientCallbacks)
                {
                    Console.WriteLine("  App ID {0}", kvp.Key);
                }
            }
        }

        /// <summary>
        /// Prints each record's metrics from a snapshot, with a two-space indent and a blank line
        /// between records.
        /// </summary>
        private void ListMetricsCmd()
        {
            foreach (XmlFileResolver connectedApp in this.GetConnectedAppsCopy())
            {
                connectedApp.FormatPath("  ");
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Console form of LoadPane; it does not wait for the dump to finish.
        /// </summary>
        private void DumpCmd(UserArgumentValues args)
        {
            args.GetValueForArgument("appid", out string appId);
            this.LoadPane(appId);
        }
    }
}
