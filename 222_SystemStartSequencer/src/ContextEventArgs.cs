/*
 * Implements the start-sequencer service contract as one WCF service object that tracks each
 * client app by ID and relays start, close and control requests between those apps, the shared
 * SystemStartSequencerPelberia link and DiskLoader.RemoveView. All methods share two locked
 * dictionaries: per-app ResourceList records, created the first time an app reports, and each
 * app's callback channel, refreshed from the current operation context on most incoming calls.
 * Contract methods log the call, update state and move much of the work onto background tasks, so
 * the service call returns first. Start and close progress reports are chained into two ordered
 * task queues. Progress is averaged over apps with IncludeInProgress set and pushed to local
 * events and to every callback, followed by a per-app status snapshot. Once CleanStub sets the
 * stopping flag, start reports are dropped and close reports drive the total close-progress events
 * instead.
 */
using System;
using System.Diagnostics;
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
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;

    /// <summary>
    /// WCF uses one service object for every client and dispatches one call at a time to it, not
    /// through a synchronization context. State is still locked because the background tasks
    /// started here run alongside incoming calls.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, UseSynchronizationContext = false)]
    public abstract class ContextEventArgs : ISystemStartSequencer
    {
        /// <summary>
        /// Signature of the color event, which NavigateEmulator raises with the total close
        /// percentage while stopping.
        /// </summary>
        public delegate void NodeConverter(int closePercent);

        /// <summary>
        /// Constructor and method parameters named nameInstance hide this constant, so inside those
        /// members the name means the parameter and not this value.
        /// </summary>
        public const int nameInstance = 30000;

        /// <summary>
        /// The map of app ID's to app info structures.
        /// </summary>
        private readonly Dictionary<string, ResourceList> handlerHandle = new Dictionary<string, ResourceList>();
        /// <summary>
        /// Callback channel of each app, keyed by app ID. Entries are added or replaced by
        /// DetachTextFile and removed only by SearchOptions, and every access in this class locks
        /// the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, ISystemStartSequencerCallback> childOutput = new Dictionary<string, ISystemStartSequencerCallback>();

        /// <summary>
        /// Trace source for application level tracing.
        /// </summary>
        private static readonly SeverityTraceSource queryMap = new SeverityTraceSource("SystemStartSequencer", SourceLevels.Information);

        /// <summary>
        /// Flag which is set when we are stopping.
        /// </summary>
        private bool node;

        /// <summary>
        /// The ID of this instance.
        /// </summary>
        private string keywordsID;

        /// <summary>
        /// Lock to serialize building of the StartProgressTask
        /// </summary>
        private readonly object currentId = new object();

        /// <summary>
        /// The most recent background task we ran to inform progress.
        /// </summary>
        private Task fontAvailable;

        /// <summary>
        /// Lock to serialize building of the CloseProgressTask
        /// </summary>
        private readonly object nameCollection = new object();

        /// <summary>
        /// The most recent background task we ran to inform close progress.
        /// </summary>
        private Task messageID;

        /// <summary>
        /// Our link to our SystemStartSequencer lib object.
        /// </summary>
        private static SystemStartSequencerPelberia lockInitialized;

        /// <summary>
        /// Stores the ID that CloseAssistant adds as this instance's own endpoint, and the link
        /// used by the remote-client and stack-dump forwarding. That link is static, so the most
        /// recently constructed instance sets it for all. The endpoint handler is attached before
        /// discovery starts, so any DeliverLocalEndpoints raised once discovery runs reaches
        /// FreeActivity. The console commands are registered last.
        /// </summary>
        protected ContextEventArgs(SystemStartSequencerPelberia nameInstance, string handlerHandle)
        {
            this.keywordsID = handlerHandle;
            lockInitialized = nameInstance;
            NetworkDatabase.Instance.DeliverLocalEndpoints += this.FreeActivity;
            NetworkDatabase.Instance.StartLocalDiscovery();
            this.UncheckAspect();
        }

        /// <summary>
        /// Event data for previousPropStore, carrying whether the exit should also shut the machine
        /// down. DisableResource raises it with false and AddFunction with true.
        /// </summary>
        public class DialogQueue : EventArgs
        {
            /// <summary>
            /// Fixed at construction and exposed only through a getter, so every handler sees the
            /// value chosen by the requester.
            /// </summary>
            private readonly bool nameInstance;

            public DialogQueue(bool nameInstance)
            {
                this.nameInstance = nameInstance;
            }

            public bool ShutdownAfterExit
            {
                get
                {
                    return this.nameInstance;
                }
            }
        }

        /// <summary>
        /// Event to inform about the total start progress.
        /// </summary>
        public event EmulatorLoader wrapperInstance;

        /// <summary>
        /// Event to inform about the total close progress.
        /// </summary>
        public event EmulatorLoader pathEnabled;

        /// <summary>
        /// Raised together with pathEnabled and with the same total close percentage, but without
        /// the IncludeInProgress check on the reporting app, so subscribers see every close report
        /// received while stopping.
        /// </summary>
        public event NodeConverter color;

        /// <summary>
        /// Event to inform when the Exit is Requested with ShutdownAfterExit set to true or false.
        /// </summary>
        public event EventHandler<DialogQueue> previousPropStore;

        /// <summary>
        /// Local function that invokes the Exit Event.
        /// </summary>
        /// <param name="nameInstance">Should we request a machine shutdown on systemexit.</param>
        private void CleanCommand(bool nameInstance)
        {
            // The null-conditional call makes an exit request with no subscribers a no-op.
            // Handlers run on the background task started by RequestExit or
            // RequestExitAndShutdown.
            this.previousPropStore?.Invoke(this, new DialogQueue(nameInstance));
        }

        /// <summary>
        /// Client has called Exit. Stop all processing.
        /// </summary>
        public void CleanStub()
        {
            // Sets the stopping flag, which nothing in this class clears. From then on
            // DisconnectTreeNode drops start reports, UncheckSymbol stops sending detailed
            // progress, RequestLocalEndpoints returns early and NavigateEmulator reports total
            // close progress instead.
            this.node = true;
        }

        /// <summary>
        /// Send a dump stack request to the app with the id appId.
        /// </summary>
        /// <param name="nameInstance"></param>
        public void SplitWindow(string nameInstance)
        {
            // Runs synchronously on the caller's thread, so it blocks until the client call
            // returns. The console Dump command and ClearTextFile both reach this method.
            queryMap.TraceEvent(TraceEventType.Information, 0, "AskAppToDumpStack: App '{0}' Dumping Stack info.", nameInstance);

            ISystemStartSequencerCallback callback;

            // The callback map is locked only for the lookup. The client is called after the lock
            // is released, so other registrations are not held up while it runs.
            lock (this.childOutput)
            {
                this.childOutput.TryGetValue(nameInstance, out callback);
            }

            // Lookup only: an app with a callback but no ResourceList still gets the request, but
            // it has no StackDumping flag to track it.
            var appInfo = this.InsertPackage(nameInstance);

            if (callback != null)
            {
                try
                {
                    // if we can't ask it to dump it's stack we shouldn't
                    // mark it as stack dumping because we know it can't
                    if (appInfo != null)
                    {
                        // Set before the call, so a concurrent ExtractProcess already sees the
                        // dump in progress. InformStackDumping, or the catch below, clears it
                        // again.
                        appInfo.StackDumping = true;
                    }

                    // This may block until the client has handled the call. After a successful
                    // call the flag stays true until the app reports otherwise.
                    callback.PrintStacktraceToLogfile();
                }
                catch (Exception e)
                {
                    queryMap.TraceEvent(TraceEventType.Error, 0, string.Format("AskAppToDumpStack: failed to call PrintStacktraceToLogfile because {0}", e));

                    if (appInfo != null)
                    {
                        // Cleared on failure so that ExtractProcess does not wait its full timeout
                        // for a dump that was never requested.
                        appInfo.StackDumping = false;
                    }
                }
            }
            else
            {
                queryMap.TraceEvent(TraceEventType.Error, 0, "AskAppToDumpStack: failed to find app with App ID {0}", nameInstance);
            }
        }

        /// <summary>
        /// Waits for the app sending the stack dump to finish its dumping.
        /// </summary>
        /// <param name="nameInstance">The ID of the app to wait for.</param>
        /// <param name="handlerHandle">The max time to wait in ms.</param>
        public void ExtractProcess(string nameInstance, int handlerHandle)
        {
            var appIdInfo = this.InsertPackage(nameInstance);

            if (appIdInfo != null)
            {
                // Polls every 100 ms until the app clears StackDumping or the timeout passes; a
                // 2000 ms timeout allows about 20 checks. An unknown app, or a timeout of zero or
                // less, returns at once.
                var starttime = Environment.TickCount;

                while (appIdInfo.StackDumping && Environment.TickCount - starttime < handlerHandle)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Send a Force GC request to the app with the id appId.
        /// </summary>
        /// <param name="nameInstance"></param>
        public void SearchVector(string nameInstance)
        {
            // Synchronous like SplitWindow: the callback is looked up under the lock and then
            // called on this thread. Any failure is only logged.
            queryMap.TraceEvent(
                TraceEventType.Information,
                0,
                "AskAppToGarbageCollect: App '{0}' Performing Garbage Collect.",
                nameInstance);

            // Locked since TryGetValue is thread safe as long as you don't write to the dictionary
            ISystemStartSequencerCallback callback;

            lock (this.childOutput)
            {
                this.childOutput.TryGetValue(nameInstance, out callback);
            }

            // Unlike SplitWindow, no ResourceList flag is touched, so nothing here can wait for
            // the collection to finish.
            if (callback != null)
            {
                try
                {
                    callback.ForceGarbageCollection();
                }
                catch (Exception e)
                {
                    queryMap.TraceEvent(
                        TraceEventType.Error, 
                        0,
                        string.Format("AskAppToGarbageCollect: failed to call ForceGarbageCollection because {0}", e));
                }
            }
            else
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "AskAppToGarbageCollect: failed to find app with App ID {0}",
                    nameInstance);
            }
        }

        /// <summary>
        /// Get-or-create: returns the record stored for the ID or adds a new one. Both happen under
        /// the map lock, so two racing callers end up with the same object. Every path that can
        /// introduce a new app goes through here: Ping, progress reports, errors, endpoints and
        /// TestServer.
        /// </summary>
        private ResourceList HideIcon(string nameInstance)
        {
            ResourceList appIdInfo;

            lock (this.handlerHandle)
            {
                if (!this.handlerHandle.TryGetValue(nameInstance, out appIdInfo))
                {
                    appIdInfo = new ResourceList(nameInstance);
                    this.handlerHandle.Add(nameInstance, appIdInfo);
                }
            }

            return appIdInfo;
        }

        /// <summary>
        /// Returns AppIdInfo for appId or null if not found.
        /// </summary>
        /// <param name="nameInstance"></param>
        private ResourceList InsertPackage(string nameInstance)
        {
            // No need to create one if not found
            ResourceList appIdInfo;
            
            // Used by requests aimed at an existing app, such as restart, GC dump, stack dump and
            // the close-progress query. An unknown ID yields null and creates nothing.
            lock (this.handlerHandle)
            {
                this.handlerHandle.TryGetValue(nameInstance, out appIdInfo);
            }

            return appIdInfo;
        }

        /// <summary>
        /// Updates the callback map with a callback for the specified app id.
        /// </summary>
        /// <param name="nameInstance"></param>
        private void DetachTextFile(string nameInstance)
        {
            // Records the channel of the client making the current WCF call as the callback for
            // this app ID. With no current operation context nothing changes. An existing entry is
            // replaced, so the latest connection from an app wins.
            lock (this.childOutput)
            {
                if (OperationContext.Current != null)
                {
                    // The stored channel is the one on the current call, so a client that calls
                    // with several app IDs is registered under each of them.
                    ISystemStartSequencerCallback callback = OperationContext.Current.GetCallbackChannel<ISystemStartSequencerCallback>();

                    if (callback != null)
                    {
                        if (this.childOutput.ContainsKey(nameInstance))
                        {
                            this.childOutput[nameInstance] = callback;
                        }
                        else
                        {
                            this.childOutput.Add(nameInstance, callback);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the callback for the appid.
        /// </summary>
        /// <param name="nameInstance"></param>
        private void SearchOptions(string nameInstance)
        {
            // Called only from AddReference, after the client has been told to close.
            lock (this.childOutput)
            {
                this.childOutput.Remove(nameInstance);
            }
        }

        /// <summary>
        /// Registers the caller's callback, makes sure the app has a record, records its process
        /// bitness and then calls the record's CleanStub. Any failure is logged and not returned to
        /// the client.
        /// </summary>
        public void Ping(string appId, bool is64BitProcess)
        {
            try
            {
                // Every contract method starts with TextFileContext.ExitContext(). Each background
                // body instead pairs CloseDirectory at its start with ViewAction in a finally.
                TextFileContext.ExitContext();

                this.DetachTextFile(appId);

                var appIdInfo = this.HideIcon(appId);

                // The client's flag replaces any bitness stored before, including one set by an
                // earlier start report.
                appIdInfo.ProcessBitness = is64BitProcess ? Window.Bit64 : Window.Bit32;

                appIdInfo.CleanStub();
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Ping: Encountered exception: {0}",
                    e);
            }
        }

        /// <summary>
        /// Same registration steps as Ping, without bitness, then calls SplitWindow on the app's
        /// ResourceList. That is the record's own method, not the stack-dump request of this class.
        /// </summary>
        public void PingGui(string appId)
        {
            try
            {
                TextFileContext.ExitContext();

                this.DetachTextFile(appId);

                var appIdInfo = this.HideIcon(appId);

                appIdInfo.SplitWindow();
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "PingGui: Encountered exception: {0}",
                    e);
            }
        }

        /// <summary>
        /// Worker function to send app progress to callbacks.
        /// Needed since WCF runs callbacks syncronously we need
        /// to put each app progress report into its own task.
        /// The overall progress calculation would currently not
        /// work if it was run by multiple tasks simultaneously.
        /// </summary>
        /// <param name="nameInstance"></param>
        /// <param name="handlerHandle"></param>
        /// <param name="childOutput"></param>
        private void DisconnectTreeNode(string nameInstance, bool handlerHandle, int childOutput)
        {
            // Runs as one link of the fontAvailable chain, so reports are handled one at a time in
            // arrival order. The record is created even when the report is then dropped for
            // stopping. The bool is mapped to Bit64 or Bit32, so this path never passes
            // Window.Unknown.
            try
            {
                TextFileContext.CloseDirectory("SystemStartSequencer.StartProgressAsync");

                var appIdInfo = this.HideIcon(nameInstance);

                // Start reports that arrive after CleanStub are logged as errors and ignored, and
                // PercentStarted keeps its last value.
                if (this.node)
                {
                    queryMap.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "StartProgress: Received start progress of {0}% from {1} whilst stopping!",
                        childOutput,
                        nameInstance);
                    return;
                }

                this.BuildStore(nameInstance, handlerHandle ? Window.Bit64 : Window.Bit32, childOutput);
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("StartProgressAsync: Encountered exception {0}", e));
            }
            finally
            {
                // In the finally so the pairing with CloseDirectory holds even when BuildStore
                // throws.
                TextFileContext.ViewAction();
            }
        }

        /// <summary>
        /// Only registers the caller and queues the work. DisconnectTreeNode handles the report
        /// later, so this call returns before any progress event or callback fires.
        /// </summary>
        public void StartProgress(string appId, bool is64BitProcess, int percent)
        {
            try
            {
                TextFileContext.ExitContext();

                this.DetachTextFile(appId);

                // The lock makes reading and replacing the chain tail one step, so two concurrent
                // reports cannot both continue from the same task and run side by side.
                lock (this.currentId)
                {
                    // The first report starts the chain on the thread pool.
                    if (this.fontAvailable == null)
                    {
                        this.fontAvailable = Task.Run(() => this.DisconnectTreeNode(appId, is64BitProcess, percent));
                    }
                    else
                    {
                        // Each later report continues from the current tail with default options,
                        // so it runs whether the previous link succeeded or faulted. Reports of
                        // 20, 50 and 80 from one app are applied in that order, leaving
                        // PercentStarted at 80.
                        this.fontAvailable =
                            this.fontAvailable.ContinueWith(_ => this.DisconnectTreeNode(appId, is64BitProcess, percent), TaskScheduler.Default);
                    }
                }
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "StartProgress: Encountered exception: {0}",
                    e);
            }
        }

        /// <summary>
        /// Marks the app as faulted, registers its callback and logs the message. If the message
        /// contains System.OutOfMemoryException, a background task flags every other known app for
        /// garbage collection and notifies DiskLoader.RemoveView for each one. The failing app
        /// itself is skipped by comparing IDs.
        /// </summary>
        public void FlagError(string appId, string ex)
        {
            try
            {
                TextFileContext.ExitContext();

                var appIdInfo = this.HideIcon(appId);

                // Faulted is set before the callback is registered, so the flag is recorded even
                // if registration throws.
                appIdInfo.Faulted = true;

                this.DetachTextFile(appId);

                queryMap.TraceEvent(
                    TraceEventType.Error, 
                    0,
                    "Critical Error in application {0}: {1}", 
                    appId,
                    ex);

                // If the application that failed did so because of out of memory issues
                // then ask all the other ones to run their garbage collectors.
                if (ex.Contains("System.OutOfMemoryException"))
                {
                    // The snapshot is taken inside the task, so apps added after this call but
                    // before the task runs are included too.
                    Task.Run(() =>
                    {
                        try
                        {
                            TextFileContext.CloseDirectory("FlagError.GC2");

                            var apps = this.FormatDockingPane();

                            if (apps != null)
                            {
                                foreach (var appIdInfo1 in apps)
                                {
                                    if (appIdInfo1.Id != appId)
                                    {
                                        queryMap.TraceEvent(
                                            TraceEventType.Information, 
                                            0,
                                            "FlagError: send garbage collection request for app with ID \"{0}\"",
                                            appIdInfo1.Id);

                                        // The record is flagged before
                                        // DiskLoader.RemoveView.SortPage is called with its ID,
                                        // the same order RequestGcDump and RequestRestart use.
                                        appIdInfo1.GarbageCollectionRequested = true;

                                        DiskLoader.RemoveView.SortPage(appIdInfo1.Id);
                                    }
                                }
                            }
                            else
                            {
                                queryMap.TraceEvent(TraceEventType.Error, 0, "FlagError: no applications found.");
                            }
                        }
                        catch (Exception e)
                        {
                            queryMap.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "Failed to ask apps to perform GC2 because {0}",
                                e);
                        }
                        finally
                        {
                            TextFileContext.ViewAction();
                        }
                    });
                }
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "FlagError: Encountered exception: {0}",
                    e);
            }
        }

        /// <summary>
        /// Applies one start report and recomputes total start progress as the integer mean of
        /// PercentStarted over apps with IncludeInProgress set. With three included apps at 100, 50
        /// and 0 the total is 150 / 3 = 50. With none included the divisor is clamped to 1 and the
        /// total is 0. An excluded app still has its percentage stored and still triggers the
        /// callback broadcast and detailed progress.
        /// </summary>
        internal void BuildStore(string nameInstance, Window handlerHandle, int childOutput)
        {
            var applicationInfo = this.HideIcon(nameInstance);

            applicationInfo.PercentStarted = childOutput;

            queryMap.TraceEvent(
                TraceEventType.Information, 
                0, 
                "Application {0} reports {1}% started{2}",
                nameInstance,
                childOutput,
                applicationInfo.IncludeInProgress ? string.Empty : " (but is excluded from progress)");

            // Window.Unknown leaves the bitness recorded earlier in place.
            if (handlerHandle != Window.Unknown)
            {
                applicationInfo.ProcessBitness = handlerHandle;
            }

            // Works on a snapshot copy, so the map lock is not held while summing. The reporting
            // app is included because HideIcon above has already added it.
            var applicationInProgress =
                this.FormatDockingPane().Where(positionInParent => positionInParent.IncludeInProgress).ToList();

            var progress = applicationInProgress.Sum(positionInParent => positionInParent.PercentStarted) / Math.Max(1, applicationInProgress.Count);

            // Only a report from an included app raises wrapperInstance, so an excluded app cannot
            // move the local event, although the callbacks below still receive the total.
            if (this.wrapperInstance != null && applicationInfo.IncludeInProgress)
            {
                this.wrapperInstance(progress);
            }

            // Distribute total start progress to all callbacks.
            ConnectBuilder(progress);

            // Detailed per-app status follows the total, and UncheckSymbol returns early while
            // stopping.
            UncheckSymbol();
        }

        /// <summary>
        /// Sends the total to every registered callback while holding the callback lock, so new
        /// registrations wait until all clients have been called. A failing client is logged and
        /// the loop moves on to the next.
        /// </summary>
        private void ConnectBuilder(int nameInstance)
        {
            lock (this.childOutput)
            {
                foreach (KeyValuePair<string, ISystemStartSequencerCallback> callback in this.childOutput)
                {
                    try
                    {
                        callback.Value.TotalStartupProgress(nameInstance);
                    }
                    catch (Exception e)
                    {
                        queryMap.TraceEvent(
                            TraceEventType.Error,
                            0,
                            string.Format(
                                "SendTotalStartupProgress: failed to call TotalStartupProgress for callback ID {0} because {1}",
                                callback.Key,
                                e));
                    }
                }
            }
        }

        /// <summary>
        /// We got a AppClosedEvent from an app.
        /// We now want to send a detailed progress report to all callbacks.
        /// Note that the progress report needs to happen from a new task
        /// since we could be starting all the new applications and and
        /// attempt to grab the lock they are holding in this callback
        /// would cause a deadlock.
        /// </summary>
        /// <param name="nameInstance"></param>
        /// <param name="handlerHandle"></param>
        public void ProcessDirectory(object nameInstance, EventArgs handlerHandle)
        {
            // Both arguments are ignored. The handler only schedules ExitView, so each close event
            // causes one full detailed-progress broadcast.
            Task.Run(() => this.ExitView());
        }

        /// <summary>
        /// Builds a status for every known app and sends it to every callback. The app map lock is
        /// released before the callback lock is taken, so this method never holds both at once.
        /// </summary>
        private void UncheckSymbol()
        {
            if (this.node)
            {
                return;
            }

            try
            {
                Dictionary<string, Progress> progress;

                lock (this.handlerHandle)
                {
                    progress = new Dictionary<string, Progress>(this.handlerHandle.Count);

                    // DiskLoader.RemoveView decides the status. If SearchPartition is true for the
                    // ID, the app is Done at exactly 100% started and Running below that.
                    // Otherwise ConnectTreeNode chooses between Stopping and Stopped.
                    foreach (var appIdInfo in this.handlerHandle)
                    {
                        var status = DiskLoader.RemoveView.SearchPartition(appIdInfo.Value.Id)
                                         ? (appIdInfo.Value.PercentStarted == 100
                                                ? ProgressStatus.Done
                                                : ProgressStatus.Running)
                                         : (DiskLoader.RemoveView.ConnectTreeNode(appIdInfo.Value.Id)
                                                ? ProgressStatus.Stopping
                                                : ProgressStatus.Stopped);


                        // Running and Done carry PercentStarted, while Stopping and Stopped carry
                        // PercentClosed. An app with SearchPartition true at 60% started gives
                        // Running 60; one with both checks false and 30% closed gives Stopped 30.
                        Progress appProgress = new Progress(status, status == ProgressStatus.Running || status == ProgressStatus.Done
                                                ? appIdInfo.Value.PercentStarted
                                                : appIdInfo.Value.PercentClosed);

                        progress.Add(appIdInfo.Key, appProgress);
                    }
                }

                lock (this.childOutput)
                {
                    foreach (var callback in this.childOutput)
                    {
                        try
                        {
                            // A new DetailedProgressEventArgs is built for each client from the
                            // one dictionary assembled above.
                            callback.Value.DetailedProgress(new DetailedProgressEventArgs(progress));
                        }
                        catch (Exception e)
                        {
                            queryMap.TraceEvent(
                                TraceEventType.Error,
                                0,
                                string.Format(
                                    "SendDetailedProgress: failed to call DetailedProgress for callback ID {0} because {1}",
                                    callback.Key,
                                    e));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(TraceEventType.Error, 0, string.Format("SendDetailedProgress: Encountered exception {0}", e));
            }
        }

        /// <summary>
        /// Applies one close report as a link of the messageID chain. Unlike the start path, the
        /// reporting app's callback is registered here, inside the background task, not in the
        /// contract method.
        /// </summary>
        private void NavigateEmulator(string nameInstance, int handlerHandle)
        {
            try
            {
                TextFileContext.CloseDirectory("SystemStartSequencer.CloseProgressAsync");

                queryMap.TraceEvent(TraceEventType.Information, 0, "Application {0} reports {1}% closed", nameInstance, handlerHandle);

                this.DetachTextFile(nameInstance);

                // Get app
                var applicationInfo = this.HideIcon(nameInstance);

                // PercentClosed only moves up. After 40, a report of 30 is logged as a warning and
                // 40 is kept, while a second report of 40 is accepted.
                if (handlerHandle >= applicationInfo.PercentClosed)
                {
                    applicationInfo.PercentClosed = handlerHandle;
                }
                else
                {
                    queryMap.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "Application {0} sent progress which was less than before.",
                        nameInstance);
                }

                // While stopping, total close progress is the integer mean of PercentClosed over
                // included apps; 100, 100 and 40 give 240 / 3 = 80. pathEnabled fires only for an
                // included reporter and color for every report. Before stopping, only detailed
                // progress is sent.
                if (this.node)
                {
                    var applicationInProgress = FormatDockingPane().Where(networkInfoProvider => networkInfoProvider.IncludeInProgress).ToList();

                    var progress = applicationInProgress.Sum(networkInfoProvider => networkInfoProvider.PercentClosed) / Math.Max(1, applicationInProgress.Count);

                    if (this.pathEnabled != null && applicationInfo.IncludeInProgress)
                    {
                        this.pathEnabled.Invoke(progress);
                    }

                    // Inform the total close progress.
                    this.color?.Invoke(progress);
                }
                else
                {
                    // Distribute detailed progress to all callbacks.
                    UncheckSymbol();
            }
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("CloseProgressAsync: Got exception: {0}", e));
            }
            finally
            {
            TextFileContext.ViewAction();
        }
        }

        /// <summary>
        /// Unlike StartProgress, the caller's callback is not registered here but later inside
        /// NavigateEmulator. The report is queued behind earlier close reports, so they are applied
        /// in arrival order.
        /// </summary>
        public void CloseProgress(string appId, bool is64BitProcess, int percent)
        {
            try
            {
                TextFileContext.ExitContext();

                queryMap.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    string.Format("Got close progress of {0}% from \"{1}\"", percent, appId));

                // Same tail-swap pattern as StartProgress but under its own lock, so the start and
                // close queues run independently of each other.
                lock (this.nameCollection)
                {
                    if (this.messageID == null)
                    {
                        this.messageID = Task.Run(() => this.NavigateEmulator(appId, percent));
                    }
                    else
                    {
                        // Only wait on the latest task.
                        this.messageID =
                            this.messageID.ContinueWith(_ => this.NavigateEmulator(appId, percent), TaskScheduler.Default);
                    }
                }
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "CloseProgress: Encountered exception: {0}",
                    e);
            }
        }

        /// <summary>
        /// Reads without creating. A known app returns its highest PercentClosed so far. An unknown
        /// ID is logged and reported as 0, the same value as an app that has not begun closing.
        /// </summary>
        public int AllocateView(string nameInstance)
        {
            var appIdInfo = this.InsertPackage(nameInstance);

            if (appIdInfo != null)
            {
                return appIdInfo.PercentClosed;
            }

            queryMap.TraceEvent(
                TraceEventType.Error,
                0,
                "GetCloseProgress: ASked about close progress for app with ID \"{0}\" which can't be found.",
                nameInstance);

            return 0;
        }

        /// <summary>
        /// Stores the endpoint on the app's record, creating the record if needed. A later call
        /// replaces the earlier value, and CloseAssistant includes it as long as it is not blank.
        /// </summary>
        public void InformLocalInformationEndpoint(string appId, string localInformationEndpoint)
        {
            try
            {
                TextFileContext.ExitContext();

                queryMap.TraceEvent(TraceEventType.Information, 0, "Application {0} informs local information endpoint \"{1}\"", appId, localInformationEndpoint);

                this.DetachTextFile(appId);

                this.HideIcon(appId).LocalInformationEndpoint = localInformationEndpoint;
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "InformLocalInformationEndpoint: Failed with: {0}",
                    e);
            }
        }

        /// <summary>
        /// Collects every non-blank LocalInformationEndpoint from a snapshot of the apps, then
        /// appends this instance's own ID if it is set. Two apps with endpoints, one without and a
        /// set ID give a list of three. With no endpoints and a blank ID the list is empty.
        /// </summary>
        private List<string> CloseAssistant()
        {
            var addresses = FormatDockingPane()
                .Where(networkInfoProvider => !string.IsNullOrWhiteSpace(networkInfoProvider.LocalInformationEndpoint))
                .Select(networkInfoProvider => networkInfoProvider.LocalInformationEndpoint)
                .ToList();

            if (!string.IsNullOrWhiteSpace(this.keywordsID))
            {
                addresses.Add(this.keywordsID);
            }

            return addresses;
        }

        /// <summary>
        /// Does nothing while stopping. Otherwise the list is built on the service thread and sent
        /// only if it is non-empty. The requester's callback is looked up again inside the task, so
        /// if it was removed in between, that is logged instead.
        /// </summary>
        public void RequestLocalEndpoints(string appId)
        {
            try
            {
                TextFileContext.ExitContext();

                if (this.node)
                {
                    return;
                }

                this.DetachTextFile(appId);

                var addresses = this.CloseAssistant();

                if (addresses.Any())
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            TextFileContext.CloseDirectory("RequestLocalEndpoints");
                            ISystemStartSequencerCallback callback;
                            lock (this.childOutput)
                            {
                                this.childOutput.TryGetValue(appId, out callback);
                            }

                            if (callback != null)
                            {
                                callback.InformLocalEndpoints(addresses);
                            }
                            else
                            {
                                queryMap.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "RequestLocalEndpoints: failed to find app with App ID \"{0}\"",
                                    appId);
                            }
                        }
                        catch (Exception e)
                        {
                            queryMap.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "RequestLocalEndpoints: Failed calling client: {0}",
                                e);
                        }
                        finally
                        {
                            TextFileContext.ViewAction();
                        }
                    });
                }
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "RequestLocalEndpoints: Failed with: {0}",
                    e);
            }
        }

        /// <summary>
        /// Runs on whichever thread raises DeliverLocalEndpoints. Unlike RequestLocalEndpoints, it
        /// neither checks the stopping flag nor skips an empty list.
        /// </summary>
        private void FreeActivity(object nameInstance, EventArgs handlerHandle)
        {
            // Send our current known local information endpoints to all clients
            NetworkDatabase.Instance.InformLocalEndpoints(this.CloseAssistant());
        }

        /// <summary>
        /// Replaces the ID given to the constructor; from then on CloseAssistant appends the new
        /// value.
        /// </summary>
        public void SortPage(string nameInstance)
        {
            this.keywordsID = nameInstance;
        }

        /// <summary>
        /// Being virtual, a derived class may override it. The request is dropped unless
        /// ProcessUtil.Check or ProcessUtil.TestServer is true. For a known app it sets
        /// GcDumpRequested and then calls DiskLoader.RemoveView.SortPage with the ID; an unknown ID
        /// is only logged.
        /// </summary>
        public virtual void RequestGcDump(string appId)
        {
            try
            {
                TextFileContext.ExitContext();

                if (!ProcessUtil.Check && !ProcessUtil.TestServer)
                {
                    queryMap.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "RequestGcDump: GC dump request for app with ID \"{0}\" ignored as not on a console.",
                        appId);
                    return;
                }

                var appInfo = this.InsertPackage(appId);

                if (appInfo != null)
                {
                    queryMap.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "RequestGcDump: GC dump request for app with ID \"{0}\" received.",
                        appId);

                    appInfo.GcDumpRequested = true;

                    DiskLoader.RemoveView.SortPage(appId);
                }
                else
                {
                    queryMap.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: no application with ID \"{0}\" was found.", appId);
                }
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "RequestGcDump: Encountered exception: {0}",
                    e);
            }
        }

        /// <summary>
        /// The only caller is ClearTextFile, which holds the app map lock while calling it.
        /// SplitWindow then takes the callback lock and re-enters the app map lock through
        /// InsertPackage, which Monitor allows on the same thread.
        /// </summary>
        private void Check(string nameInstance)
        {
            this.SplitWindow(nameInstance);
        }

        /// <summary>
        /// Returns once the work is queued. ClearTextFile then asks each included app in turn and
        /// finally the other sequencer instances.
        /// </summary>
        public virtual void RequestCompleteStackDump()
        {
            try
            {
                TextFileContext.ExitContext();

                Task.Run(() => this.ClearTextFile());
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "RequestCompleteStackDump: Encountered exception: {0}",
                    e);
            }
        }

        /// <summary>
        /// isRemote is only logged. Both exit requests raise previousPropStore from a background
        /// task; this one uses ShutdownAfterExit false.
        /// </summary>
        public void RequestExit(bool isRemote)
        {
            try
            {
                TextFileContext.ExitContext();

                queryMap.TraceEvent(TraceEventType.Information, 0, "RequestExit: isRemote {0}", isRemote);

                // Sends the exit notification to the callbacks on a new thread
                Task.Run(() => this.DisableResource());
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "RequestExit: Encountered exception: {0}",
                    e);
            }
        }

        /// <summary>
        /// Same as RequestExit except that the raised event carries ShutdownAfterExit true.
        /// </summary>
        public void RequestExitAndShutdown(bool isRemote)
        {
            try
            {
                TextFileContext.ExitContext();

                queryMap.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "RequestExitAndShutdown: isRemote {0}",
                    isRemote);

                // Sends the exit and shutdown notification to the callbacks on a new thread
                Task.Run(() => this.AddFunction());
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "RequestExitAndShutdown: Encountered exception: {0}",
                    e);
            }
        }

        /// <summary>
        /// Only known apps are flagged: RestartRequested is set on the record, then
        /// DiskLoader.RemoveView.SortPage is called with the ID. The reason appears only in the
        /// log.
        /// </summary>
        public void RequestRestart(string appIdToRestart, string reason)
        {
            try
            {
                TextFileContext.ExitContext();

                // Set the app restart request.
                var appInfo = this.InsertPackage(appIdToRestart);

                if (appInfo != null)
                {
                    queryMap.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "RequestRestart: restart request for app with ID \"{0}\" Reason \"{1}\" received.",
                        appIdToRestart,
                        reason);
                    appInfo.RestartRequested = true;

                    DiskLoader.RemoveView.SortPage(appIdToRestart);
                }
                else
                {
                    queryMap.TraceEvent(TraceEventType.Error, 0, "RequestRestart: no application with ID \"{0}\" was found.", appIdToRestart);
                }
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "RequestRestart: Encountered exception: {0}",
                    e);
            }
        }

        /// <summary>
        /// The task captures the address and slot and forwards them unchanged. When no
        /// SystemStartSequencerPelberia link has been set, the task does nothing beyond its context
        /// calls.
        /// </summary>
        public void AddConnectedRemoteClient(string ipAddress, int slot)
        {
            try
            {
                TextFileContext.ExitContext();

                // We need to run this on a separate thread since 
                // we can get a recursion problem if:
                // 1. We get called from AddRemoteClient.
                // 2. We then update the sessioninfo dp which
                // 3. causes the components to be stopped and terminated,
                // 4. whereby the component's shutdown code calls UnifyDisplayDriverConfig.AddRemoteController
                // 5. which then would lead it back again to us, i.e. SSS.
                Task.Run(() =>
                             {
                                 try
                                 {
                                     TextFileContext.CloseDirectory("SystemStartSequencer.AddConnectedRemoteClient");

                                     lockInitialized?.AddRemoteClientIpAddressAndSlot(ipAddress, slot);
                                 }
                                 catch(Exception e)
                                 {
                                     queryMap.TraceEvent(
                                         TraceEventType.Error,
                                         0,
                                         string.Format("AddConnectedRemoteClient: Encountered exception {0}", e));
                                 }
                                 finally
                                 {
                                     TextFileContext.ViewAction();
                                 }
                             });
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "AddConnectedClient: Encountered exception: {0}",
                    e);
            }
        }

        /// <summary>
        /// Mirror of AddConnectedRemoteClient for removal, with the same background hand-off and
        /// the same silent skip when the shared link is null.
        /// </summary>
        public void RemoveConnectedRemoteClient(string ipAddress)
        {
            try
            {
                TextFileContext.ExitContext();

                // We need to run this on a separate thread since 
                // we can get a recursion problem if:
                // 1. We get called from RemoveRemoteClient
                // 2. which via a chain of methods leads back to
                // 3. NetworkClientHolder.Remove()
                // 4. which invokes NetworkClientHolder.OnClientDisconnected()
                // 5. which finally invokes this method.
                Task.Run(() =>
                             {
                                 try
                                 {
                                     TextFileContext.CloseDirectory("SystemStartSequencer.RemoveConnectedRemoteClient");

                                     lockInitialized?.RemoveRemoteClientIpAddress(ipAddress);
                                 }
                                 catch(Exception e)
                                 {
                                     queryMap.TraceEvent(
                                         TraceEventType.Error,
                                         0,
                                         string.Format("RemoveConnectedRemoteClient: Encountered exception {0}", e));
                                 }
                                 finally
                                 {
                                     TextFileContext.ViewAction();
                                 }
                             });
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "RemoveConnectedClient: Encountered exception: {0}",
                    e);
            }
        }

        /// <summary>
        /// Unlike most contract methods here, the request is logged before ExitContext. The
        /// caller's callback is registered, and the target, argument and action go to
        /// DiskLoader.RemoveView.TestServer on a background task, so the caller gets no result or
        /// error back.
        /// </summary>
        public void ModifyAppCommandLineArg(
            string callingAppId,
            string targetedAppId,
            string commandLineArg,
            CommandLineArgAction commandLineArgAction)
        {
            try
            {
                queryMap.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "ModifyAppCommandLineArg: Request app '" + targetedAppId + "' take the action '" + 
                    commandLineArgAction.ToString() + "' on its command line arg '" + commandLineArg + "'");

                TextFileContext.ExitContext();

                this.DetachTextFile(callingAppId);

                Task.Run(() =>
                {
                    try
                    {
                        TextFileContext.CloseDirectory("ModifyAppCommandLineArg");
                        
                        DiskLoader.RemoveView.TestServer(targetedAppId, commandLineArg, commandLineArgAction);
                    }
                    catch (Exception e)
                    {
                        queryMap.TraceEvent(
                            TraceEventType.Error,
                            0,
                            string.Format("{0}: Background thread failed because {1}", "ModifyAppCommandLineArg", e));
                    }
                    finally
                    {
                        TextFileContext.ViewAction();
                    }
                });
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("{0}: Failed because {1}", "ModifyAppCommandLineArg", e));
            }
        }

        /// <summary>
        /// Inside the task, the target's callback is looked up and called, not the caller's. A
        /// missing target or a failing call is logged at Information level; only a failure of the
        /// task body itself is logged as an error.
        /// </summary>
        public void ResetWindowAttributes(string callingAppId, string targetedAppId)
        {
            try
            {
                queryMap.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "ResetWindowAttributes: " + callingAppId + " requests that app " + targetedAppId + " reset it's window attributes.");

                TextFileContext.ExitContext();

                this.DetachTextFile(callingAppId);

                Task.Run(() =>
                {
                    try
                    {
                        TextFileContext.CloseDirectory("SystemStartSequencer.ResetWindowAttributes");

                        // Call the app.
                        ISystemStartSequencerCallback appIdInfo;

                        lock (this.childOutput)
                        {
                            this.childOutput.TryGetValue(targetedAppId, out appIdInfo);
                        }

                        if (appIdInfo != null)
                        {
                            try
                            {
                                appIdInfo.ResetWindowAttributes();
                            }
                            catch (Exception e)
                            {
                                queryMap.TraceEvent(
                                    TraceEventType.Information,
                                    0,
                                    string.Format(
                                        "{0}: Failed to call {1} because {2}",
                                        "ResetWindowAttributes",
                                        "ResetWindowAttributes",
                                        e));
                            }
                        }
                        else
                        {
                            queryMap.TraceEvent(
                                TraceEventType.Information, 0, "ResetWindowAttributes: Failed to find app with App ID " + targetedAppId + " ");
                        }
                    }
                    catch (Exception e)
                    {
                        queryMap.TraceEvent(
                            TraceEventType.Error,
                            0,
                            string.Format("{0}: Background thread failed because {1}", "ResetWindowAttributes", e));
                    }
                    finally
                    {
                        TextFileContext.ViewAction();
                    }
                });
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("{0}: Failed because {1}", "ResetWindowAttributes", e));
            }
        }

        /// <summary>
        /// Client-side counterpart of SplitWindow: the app reports whether it is still dumping, and
        /// false ends the ExtractProcess wait. The caller's callback is not registered, and an
        /// unknown ID is ignored without a log entry. The flag is set on a background task, so a
        /// waiter may see the change just after this call returns.
        /// </summary>
        public void InformStackDumping(string callingAppId, bool dumping)
        {
            try
            {
                queryMap.TraceEvent(
                    TraceEventType.Information,
                    0,
                    string.Format("InformStackDumping: App{0} indicates dumping {1}.", callingAppId, dumping));

                TextFileContext.ExitContext();

                Task.Run(() =>
                {
                    try
                    {
                        TextFileContext.CloseDirectory("SystemStartSequencer.InformStackDumping");

                        // Set the app stack dumping state.
                        var appIdInfo = this.InsertPackage(callingAppId);

                        if (appIdInfo != null)
                        {
                            appIdInfo.StackDumping = dumping;
                        }
                    }
                    catch (Exception e)
                    {
                        queryMap.TraceEvent(
                            TraceEventType.Error,
                            0,
                            string.Format("InformStackDumping: Background thread failed because {0}", e));
                    }
                    finally
                    {
                        TextFileContext.ViewAction();
                    }
                });
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("InformStackDumping: Failed because {0}", e));
            }
        }

        /// <summary>
        /// Registers the caller, then passes the target ID and launch arguments to
        /// DiskLoader.RemoveView.Check on a background task. This class does not check whether the
        /// target is known.
        /// </summary>
        public void StartApp(
            string callingAppId,
            string appIdToStart,
            List<CommandLineArgAndActionPair> launchArgs)
        {
            try
            {
                queryMap.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "StartApp: " + callingAppId + " requests that app " + appIdToStart + " starts.");

                TextFileContext.ExitContext();

                this.DetachTextFile(callingAppId);

                Task.Run(() =>
                {
                    try
                    {
                        TextFileContext.CloseDirectory("SystemStartSequencer.StartApp");

                        DiskLoader.RemoveView.Check(appIdToStart, launchArgs);
                    }
                    catch (Exception e)
                    {
                        queryMap.TraceEvent(
                            TraceEventType.Error,
                            0,
                            string.Format("StartApp: Background thread failed because {0}", e));
                    }
                    finally
                    {
                        TextFileContext.ViewAction();
                    }
                });
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("StartApp: Failed because {0}", e));
            }
        }

        /// <summary>
        /// Same shape as StartApp, passing the target ID to
        /// DiskLoader.RemoveView.FormatDockingPane.
        /// </summary>
        public void StopApp(string callingAppId, string appIdToStop)
        {
            try
            {
                queryMap.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "StopApp: " + callingAppId + " requests that " + appIdToStop + " stops.");

                TextFileContext.ExitContext();

                this.DetachTextFile(callingAppId);

                Task.Run(() =>
                {
                    try
                    {
                        TextFileContext.CloseDirectory("SystemStartSequencer.StopApp");

                        DiskLoader.RemoveView.FormatDockingPane(appIdToStop);
                    }
                    catch (Exception e)
                    {
                        queryMap.TraceEvent(
                            TraceEventType.Error,
                            0,
                            string.Format("StopApp: Background thread failed because {0}", e));
                    }
                    finally
                    {
                        TextFileContext.ViewAction();
                    }
                });
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("StopApp: Failed because {0}", e));
            }
        }

        /// <summary>
        /// The target's callback is called, not the caller's. If the target has never registered a
        /// callback, the request is only logged.
        /// </summary>
        public void BringAppToFront(string callingAppId, string appIdToBringToFront)
        {
            try
            {
                queryMap.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "BringAppToFront: " + callingAppId + " requests that " + appIdToBringToFront + " is brought to front.");

                TextFileContext.ExitContext();

                this.DetachTextFile(callingAppId);

                // Run it asynchronously since we need to return to the requesting app, 
                // and only then can this other app's window by brought to front
                Task.Run(() =>
                             {
                                 try
                                 {
                                     TextFileContext.CloseDirectory("SystemStartSequencer.BringAppToFront");

                                    // Call the app.
                                    ISystemStartSequencerCallback appIdInfo;

                                    lock (this.childOutput)
                                    {
                                        this.childOutput.TryGetValue(appIdToBringToFront, out appIdInfo);
                                    }

                                    if (appIdInfo != null)
                                    {
                                        try
                                        {
                                            appIdInfo.BringToFront();
                                        }
                                        catch (Exception e)
                                        {
                                            queryMap.TraceEvent(
                                                TraceEventType.Error,
                                                0,
                                                string.Format("BringAppToFront: failed to call BeginClose because {0}", e));
                                        }
                                    }
                                    else
                                    {
                                        queryMap.TraceEvent(
                                            TraceEventType.Error,
                                            0,
                                            "BringAppToFront: failed to find app with App ID \"{0}\"",
                                            appIdToBringToFront);
                                    }
                                }
                                catch(Exception e)
                                {
                                    queryMap.TraceEvent(
                                        TraceEventType.Error,
                                        0,
                                        string.Format("BringAppToFrontTask: Failed because {0}", e));
                                }
                                 finally
                                 {
                                     TextFileContext.ViewAction();
                                 }
                             });
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("BringAppToFront: Failed because {0}", e));
            }
        }

        /// <summary>
        /// Get-or-create, so asking about an unseen ID adds a record for it. Later snapshots,
        /// console listings and progress sums can then include that record.
        /// </summary>
        public ProcessLayout TestServer(string nameInstance)
        {
            return this.HideIcon(nameInstance);
        }

        /// <summary>
        /// Copies the records into a new list under the map lock, so callers can iterate and call
        /// out without holding it. The records are the live objects, and apps added later are not
        /// in the copy.
        /// </summary>
        private List<ResourceList> FormatDockingPane()
        {
            var appInfos = new List<ResourceList>();

            lock (this.handlerHandle)
            {
                appInfos.AddRange(this.handlerHandle.Values);
            }

            return appInfos;
        }

        /// <summary>
        /// Calls ExtractProcess on each record of a snapshot, one after another on the caller's
        /// thread.
        /// </summary>
        public void SearchPartition()
        {
            foreach (var appInfo in this.FormatDockingPane())
            {
                appInfo.ExtractProcess();
            }
        }

        /// <summary>
        /// Calls SearchVector on each record of a snapshot, one after another on the caller's
        /// thread.
        /// </summary>
        public void ConnectTreeNode()
        {
            foreach (var appInfo in this.FormatDockingPane())
            {
                appInfo.SearchVector();
            }
        }

        /// <summary>
        /// Tells the app's client to close, then drops its callback. Removal happens even when
        /// Close throws, since the exception is only logged. Afterwards, callback-based requests to
        /// the app are logged as not found until it registers again through a later call.
        /// </summary>
        public void AddReference(string nameInstance)
        {
            ISystemStartSequencerCallback callback;

            lock (this.childOutput)
            {
                this.childOutput.TryGetValue(nameInstance, out callback);
            }

            if (callback != null)
            {
                try
                {
                    callback.Close();
                }
                catch (Exception e)
                {
                    queryMap.TraceEvent(
                        TraceEventType.Error,
                        0,
                        string.Format("NotifyClose: failed to call Close because {0}", e));
                }

                this.SearchOptions(nameInstance);
            }
            else
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "NotifyClose: failed to find app with App ID {0}",
                    nameInstance);
            }
        }

        /// <summary>
        /// Send a BeginClose notification to the app with the id appId.
        /// </summary>
        /// <param name="nameInstance"></param>
        public void ViewQueue(string nameInstance)
        {
            // Unlike AddReference, the callback stays registered after BeginClose, so later
            // requests to the app still reach it.
            ISystemStartSequencerCallback callback;

            lock (this.childOutput)
            {
                this.childOutput.TryGetValue(nameInstance, out callback);
            }

            if (callback != null)
            {
                try
                {
                    callback.BeginClose();
                }
                catch (Exception e)
                {
                    queryMap.TraceEvent(
                        TraceEventType.Error,
                        0,
                        string.Format("NotifyBeginClose: failed to call BeginClose because {0}", e));
                }
            }
            else
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "NotifyBeginClose: failed to find app with App ID \"{0}\"",
                    nameInstance);
            }
        }

        /// <summary>
        /// Handler behind the console Reply command. The client is called synchronously with its
        /// own ID, and a failure or missing callback is only logged.
        /// </summary>
        private void SearchView(string nameInstance)
        {
            ISystemStartSequencerCallback callback;

            lock (this.childOutput)
            {
                this.childOutput.TryGetValue(nameInstance, out callback);
            }

            if (callback != null)
            {
                try
                {
                    callback.Reply(nameInstance);
                }
                catch (Exception e)
                {
                    queryMap.TraceEvent(
                        TraceEventType.Error,
                        0,
                        string.Format("SendReply: failed to call BeginClose because {0}", e));
                }
            }
            else
            {
                queryMap.TraceEvent(TraceEventType.Error, 0, "SendReply: failed to find app with App ID \"" + nameInstance + "\"");
            }
        }

        /// <summary>
        /// Registers a SystemStartSequencer command group under the StartSequencer node with four
        /// commands. Callbacks and Metrics take no arguments; Dump and Reply each take an appid
        /// argument that their handlers read back under that same name.
        /// </summary>
        private void UncheckAspect()
        {
            var node = Singleton<PageLoader>.Instance.HidePage("StartSequencer", null);

            var sssCommand = new ConnectionStream("SystemStartSequencer", "System Start Sequencer Commands");
            node.BatchBuildNetwork(sssCommand);

            sssCommand.BatchBuildNetwork(
                new DeploymentSerializer("Callbacks", "List all the App IDs we have callbacks for", this.DeployEmulator));
            sssCommand.BatchBuildNetwork(new DeploymentSerializer("Metrics", "List the metrics for each App ID", this.UnregisterActivator));

            sssCommand.BatchBuildNetwork(
                new DeploymentSerializer(
                    "Dump",
                    "<appId> Ask app to dump its stack to its log file",
                    this.AttachMenu,
                    new DockingPaneHelper("appid", "Application ID")));

            sssCommand.BatchBuildNetwork(
                new DeploymentSerializer(
                    "Reply",
                    "<appId> Send a test reply to the client",
                    this.FindMenuItem,
                    new DockingPaneHelper("appid", "Application ID")));
        }

        /// <summary>
        /// The name passed to CloseDirectory must match the argument declared for the Reply command
        /// in UncheckAspect.
        /// </summary>
        private void FindMenuItem(ProjectConverter nameInstance)
        {
            string appId;

            nameInstance.CloseDirectory("appid", out appId);

            this.SearchView(appId);
        }

        /// <summary>
        /// Lists only IDs with a registered callback, which can differ from the apps that have
        /// records. The callback lock is held while writing to the console.
        /// </summary>
        private void DeployEmulator()
        {
            Console.WriteLine("Callbacks available for the following App ID's:");

            lock (this.childOutput)
            {
                foreach (var callback in this.childOutput)
                {
                    Console.WriteLine("  App ID {0}", callback.Key);
                }
            }
        }

        /// <summary>
        /// Each record writes its own metrics, given a two-space string, with a blank line after
        /// each app. It runs over a snapshot, so the map stays unlocked.
        /// </summary>
        private void UnregisterActivator()
        {
            foreach (var appInfo in this.FormatDockingPane())
            {
                appInfo.CleanCommand("  ");
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Dump command handler. It runs SplitWindow synchronously on the thread that runs the
        /// command, so it waits for the client call to return.
        /// </summary>
        private void AttachMenu(ProjectConverter nameInstance)
        {
            string appId;

            nameInstance.CloseDirectory("appid", out appId);

            this.SplitWindow(appId);
        }

        /// <summary>
        /// Background body for ProcessDirectory. Errors from the broadcast are logged, and
        /// UncheckSymbol still returns early while stopping.
        /// </summary>
        private void ExitView()
        {
            try
            {
                TextFileContext.CloseDirectory("AppClosed - SendDetailedProgress");

                this.UncheckSymbol();
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(TraceEventType.Error, 0, string.Format("AppClosed: Got exception {0}", e));
            }
            finally
            {
                TextFileContext.ViewAction();
            }
        }

        /// <summary>
        /// Requests a stack dump from every included app while holding the app map lock. New
        /// records and progress reports that need that lock wait until all clients have been
        /// called. Other sequencer instances are asked last, and only when the shared link has been
        /// set.
        /// </summary>
        private void ClearTextFile()
        {
            try
            {
                TextFileContext.CloseDirectory("SystemStartSequencer.RequestCompleteStackDump");

                lock (this.handlerHandle)
                {
                    foreach (var appInfo in this.handlerHandle.Values)
                    {
                        // Only dump the stack for apps we care about.
                        if (appInfo.IncludeInProgress)
                        {
                            Check(appInfo.Id);
                        }
                    }
                }

                // Also ask any other SystemStartSequencer instances to dump their stacks.
                lockInitialized?.RequestStackDumpOfOtherSystemStartSequencers();
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("RequestCompleteStackDump: Background thread encountered an exception {0}", e));
            }
            finally
            {
                TextFileContext.ViewAction();
            }
        }

        /// <summary>
        /// Raises previousPropStore with ShutdownAfterExit false. If a handler throws, the
        /// exception is caught and logged here, and later handlers of the same event are not
        /// called.
        /// </summary>
        private void DisableResource()
        {
            try
            {
                TextFileContext.CloseDirectory("RequestExit");
                this.CleanCommand(false);
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "RequestExit: exception: {0}",
                    e);
            }
            finally
            {
                TextFileContext.ViewAction();
            }
        }

        /// <summary>
        /// Shutdown variant of DisableResource, raising the event with ShutdownAfterExit true.
        /// </summary>
        private void AddFunction()
        {
            try
            {
                TextFileContext.CloseDirectory("RequestExitAndShutdown");

                this.CleanCommand(true);
            }
            catch (Exception e)
            {
                queryMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "RequestExitAndShutdown: exception: {0}",
                    e);
            }
            finally
            {
                TextFileContext.ViewAction();
            }
        }
    }
}
