/*
 * Keeps one client connected to the SSS service over a duplex named-pipe channel, pinging it every
 * few seconds and relaying start and close progress, crash reports, exit requests, GC dump
 * requests and restart requests. Each outgoing call takes the dataMap lock, rebuilds the channel
 * through CloseMethod if needed and checks with ChangeDomain that it is Created or Opened. Calls
 * that carry an app name or id skip the call when that value is blank. Start and close progress go
 * out on two separate task chains, so each stream reaches the service in order without blocking
 * the caller. Callbacks from the service arrive through the callback object built in the
 * constructor and set the exit, stack-dump and close-progress state that the rest of the class
 * reads. Until PrintFile sets the app name, each ping, progress and error call is skipped with an
 * error trace.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Discovery;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using PRIRORA.CmdInterp;
using Microsoft.Win32;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;

namespace SystemStartSequencerClient
{
    /// <summary>
    /// Process-wide singleton reached through SortContext; the constructor is private and the one
    /// instance is built lazily by FreeDrive.
    /// </summary>
    public sealed class DirectorySetPaneSite : VectorStreamPaneSite, IDisposable
    {
        // The number of milliseconds to wait for events from the SSS server if we are not in trouble.
        private const int childHandler = 3000;

        // The delay in milliseconds before testing whether the GUI is responsive starts.
        private const int nameLength = 120000;

        // Max wait when it's time to exit.
        private const int namesList = 5000;

        /// <summary>
        /// Shared log for this class; the nested classes reach it as
        /// DirectorySetPaneSite.sessionPosition because their own field of the same name hides it.
        /// </summary>
        private static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("SystemStartSequencerClient", SourceLevels.Warning, true, false);

        /// <summary>
        /// Current service proxy, null when none exists; CloseMethod creates it and it is aborted
        /// and nulled on fault, on a failed ping or when found Closed. It is cast to IChannel to
        /// read State or to Abort, and it is read and replaced under the dataMap lock.
        /// </summary>
        private ISystemStartSequencer firstOptions;

        /// <summary>
        /// Factory behind the current proxy, kept so CloseMethod can abort it before building the
        /// replacement.
        /// </summary>
        private DuplexChannelFactory<ISystemStartSequencer> firstOptionsFactory;

        /// <summary>
        /// Callback object handed to the InstanceContext in CloseMethod, so duplex callbacks from
        /// the service are dispatched to it; it is built around ChangeDrive, SplitControl and
        /// GenerateSymbol.
        /// </summary>
        private readonly ISystemStartSequencerCallback activeCancel;

        // Whether the app has a GUI.
        private bool lastCategory;

        /// <summary>
        /// Exit callback stored by PrintFile and invoked by ChangeDrive after its wait for a stack
        /// dump.
        /// </summary>
        private Action previousUserData;

        /// <summary>
        /// Optional callback from PrintFile; when set, GenerateSymbol sends 0% and then runs it
        /// instead of reporting 100%.
        /// </summary>
        private Action syncObjectCount;

        /// <summary>
        /// Tail of the start-progress task chain; ConnectView appends each accepted value after it,
        /// so sends run in the order the values were accepted.
        /// </summary>
        private Task parentWindow;

        /// <summary>
        /// Tail of the close-progress task chain built by BatchBuildRegistry, with the same
        /// ordering as parentWindow.
        /// </summary>
        private Task activeOptions;

        /// <summary>
        /// Discovery client on a UDP endpoint; Dispose closes it under the dataMap lock and sets it
        /// to null.
        /// </summary>
        private DiscoveryClient idMap = new DiscoveryClient(new UdpDiscoveryEndpoint());

        // Always use a lock on this object before using the client please.
        private readonly object dataMap = new object();

        /// <summary>
        /// Captures one start-progress value and the owning instance, so DetachMenu can be passed
        /// to ContinueWith.
        /// </summary>
        private sealed class DockingPaneTreePaneSite
        {
            public DirectorySetPaneSite childHandler;
            public int sessionPosition;

            /// <summary>
            /// The antecedent task is ignored, so this value is sent whether the earlier send
            /// completed or not; DeployDisk catches and logs its own errors.
            /// </summary>
            public void DetachMenu(Task childHandler)
            {
                this.childHandler.DeployDisk(sessionPosition);
            }
        }

        /// <summary>
        /// Close-progress counterpart of DockingPaneTreePaneSite, feeding UncheckProject.
        /// </summary>
        private sealed class ComponentSerializerPaneSite
        {
            public DirectorySetPaneSite childHandler;
            public int sessionPosition;

            public void DetachMenu(Task childHandler)
            {
                this.childHandler.UncheckProject(sessionPosition);
            }
        }

        /// <summary>
        /// Carries the app id for a GC dump request that CloseSelection runs on a pool thread.
        /// </summary>
        private sealed class ConfigDictionaryPaneSite
        {
            public DirectorySetPaneSite childHandler;
            public string sessionPosition;

            /// <summary>
            /// Unlike the progress senders, this logs failures and then rethrows them, so an error
            /// is stored in the Task started by CloseSelection, which nothing keeps. CloseConfig is
            /// paired with DisableNode in the finally, as in the other background senders here.
            /// </summary>
            public void DetachMenu()
            {
                DirectorySetPaneSite.sessionPosition.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: Request GC dump of AppId \"{0}\"", sessionPosition);
                try
                {
                    ControlProviderPaneSite.CloseConfig("RequestGcDump");
                    // Holding the lock keeps the ping loop and the fault handler from aborting or
                    // replacing firstOptions between the state check and the call.
                    lock (childHandler.dataMap)
                    {
                        childHandler.CloseMethod();
                        if (childHandler.ChangeDomain())
                        {
                            // A null, empty or whitespace id is logged instead of sent.
                            if (!String.IsNullOrWhiteSpace(sessionPosition))
                            {
                                childHandler.firstOptions.RequestGcDump(sessionPosition);
                            }
                            else
                            {
                                DirectorySetPaneSite.sessionPosition.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: attempt to call RequestGcDump with empty AppId");
                            }
                        }
                        else
                        {
                            DirectorySetPaneSite.sessionPosition.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: Cannot RequestGcDump as client is not created and opened.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    DirectorySetPaneSite.sessionPosition.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: error sending GC dump request: {0}", ex);
                    throw;
                }
                finally
                {
                    ControlProviderPaneSite.DisableNode();
                }
            }
        }

        /// <summary>
        /// Carries the app id and reason text for a restart request that HideXmlFile starts on a
        /// pool thread.
        /// </summary>
        private sealed class GroupInfoPaneSite
        {
            public DirectorySetPaneSite childHandler;
            public string sessionPosition;
            public string idInstance;

            /// <summary>
            /// Same lock, rebuild, state and id checks as the GC dump request, then RequestRestart;
            /// failures are logged and rethrown into the task that was started and not kept.
            /// </summary>
            public void SearchServer()
            {
                DirectorySetPaneSite.sessionPosition.TraceEvent(TraceEventType.Error, 0, "RequestRestart: Request restart with AppId \"{0}\" because \"{1}\"", sessionPosition, idInstance);
                try
                {
                    ControlProviderPaneSite.CloseConfig("RequestRestart");
                    lock (childHandler.dataMap)
                    {
                        childHandler.CloseMethod();
                        if (childHandler.ChangeDomain())
                        {
                            if (!String.IsNullOrWhiteSpace(sessionPosition))
                            {
                                childHandler.firstOptions.RequestRestart(sessionPosition, idInstance);
                            }
                            else
                            {
                                DirectorySetPaneSite.sessionPosition.TraceEvent(TraceEventType.Error, 0, "RequestRestart: attempt to call RequestRestart with empty AppId");
                            }
                        }
                        else
                        {
                            DirectorySetPaneSite.sessionPosition.TraceEvent(TraceEventType.Error, 0, "RequestRestart: Cannot RequestRestart as client is not created and opened.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    DirectorySetPaneSite.sessionPosition.TraceEvent(TraceEventType.Error, 0, "RequestRestart: error sending restart request: {0}", ex);
                    throw;
                }
                finally
                {
                    ControlProviderPaneSite.DisableNode();
                }
            }
        }

        // Set while a stack dump is in progress
        private bool idInitialized;

        // Set when the SSS server has asked us to exit
        private bool colorInstance;

        // Set once a GC dump has been requested
        private bool currentOptions;

        // Command line controlled: Stop ping
        private bool activeSession;

        // Command line controlled: Stop GUI ping
        private bool nameDisposed;

        // keeps track of the SSS client being up to date with progress update.
        private int handlerSet;

        // The last close progress sent.
        private int reasonPosition;

        // What's the SSS ID for this app. (read from XCS)
        private string captionCache;

        // Set once close progress reporting has started.
        private bool nextQuery;

        /// <summary>
        /// Runs once, from FreeDrive through the Lazy; it wires the service callbacks, the
        /// session-ending handler, the memory-event handlers and the diagnostics menu.
        /// </summary>
        private DirectorySetPaneSite()
        {
            activeCancel = new ContextSettingsPaneSite(new Action(ChangeDrive), new Action(SplitControl), new Action(GenerateSymbol));
            // A failed subscription is logged and construction continues, so the instance still
            // exists but has no shutdown stack dump.
            try
            {
                SystemEvents.SessionEnding += RebuildMethod;
            }
            catch (Exception ex)
            {
                sessionPosition.TraceEvent(TraceEventType.Error, 0, "Could not subscribe to SessionEnding event because {0}", ex);
            }

            // Interest in memory use events.
            Diagnostics.ProcessType.syncObjectCount += ChangeGroup;
            // ChangeGroup, attached just above, requests at most one GC dump per process;
            // EditConfig requests a restart every time its event fires.
            Diagnostics.ProcessType.lastCategory += EditConfig;

            // Interest in command line events
            DeleteRegistry();
        }

        /// <summary>
        /// A Lazy built from a factory alone uses thread-safe creation, so concurrent first reads
        /// of SortContext still share one instance.
        /// </summary>
        private static readonly Lazy<DirectorySetPaneSite> keywordsInitialized = new Lazy<DirectorySetPaneSite>(FreeDrive);

        public static DirectorySetPaneSite SortContext
        {
            get
            {
                return keywordsInitialized.Value;
            }
        }

        /// <summary>
        /// Gets or sets the ID of this app.
        /// </summary>
        public string AppName
        {
            get
            {
                // Null until PrintFile sets it; every sender tests it with IsNullOrWhiteSpace and
                // logs instead of calling the service.
                return captionCache;
            }

            private set
            {
                captionCache = value;
            }
        }


        /// <summary>
        /// Handler for the high-memory event; currentOptions is set here and never cleared, so only
        /// the first event sends a GC dump request.
        /// </summary>
        private void ChangeGroup(object childHandler, EventArgs sessionPosition)
        {
            if (!currentOptions)
            {
                DirectorySetPaneSite.sessionPosition.TraceEvent(TraceEventType.Error, 0, "High memory use - requesting a GC dump.");
                this.CloseSelection(AppName);

                // Don't spam multiple GC dumps to the SSS
                currentOptions = true;
            }
        }

        /// <summary>
        /// Sends a restart request for this app through HideXmlFile on each maximum-memory event,
        /// with no check for an earlier request.
        /// </summary>
        private void EditConfig(object childHandler, EventArgs sessionPosition)
        {
            DirectorySetPaneSite.sessionPosition.TraceEvent(TraceEventType.Error, 0, "Maximum memory use exceeded - requesting a restart.");

            // reusing of existing method - keeps in all in one place.
            this.HideXmlFile(AppName, "Maximum memory use exceeded");
        }

        /// <summary>
        /// Runs the stack dump synchronously on the thread that raises SessionEnding; idInitialized
        /// blocks an overlapping dump and also makes ChangeDrive wait.
        /// </summary>
        private void RebuildMethod(object childHandler, SessionEndingEventArgs sessionPosition)
        {
            DirectorySetPaneSite.sessionPosition.TraceEvent(TraceEventType.Critical, 0, "Got session ending event. ");

            // If there are leaks we don't want to dump every time this function is called.
            if (!idInitialized)
            {
                // a stack dump is now in progress
                idInitialized = true;
                try
                {
                    try
                    {
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT SYSTEM SHUTDOWN BEGINS.. ####");
                        Diagnostics.TextFileSettings.DisableBookmark();
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT SYSTEM SHUTDOWN COMPLETE ####");
                    }
                    catch (Exception ex)
                    {
                        DirectorySetPaneSite.sessionPosition.TraceEvent(TraceEventType.Error, 0, "Failed to dump stack because {0}", ex);
                    }
                }
                finally
                {
                    ControlProviderPaneSite.DisableNode();
                    // Cleared even when the dump throws, so the flag cannot stay set and stall
                    // ChangeDrive or block later dumps.
                    idInitialized = false;
                }
            }
        }

        // SSS server controlled: Request exit
        private void ChangeDrive()
        {
            // Set before the wait, so a later RegisterContext call skips sending its own exit
            // request.
            colorInstance = true;

            // Wait up to a time out for a stack dump in progress to finish
            int fileSize = Environment.TickCount + namesList;
            // Polls every 100 ms. For example, a dump that ends after 1.2 s lets the exit go ahead
            // then, while a dump still running after 5000 ms is no longer waited for.
            while (idInitialized && Environment.TickCount < fileSize) { Thread.Sleep(100); }

            // The caller wants to close down.
            if (previousUserData != null)
            {
                // If PrintFile supplied no callback, nothing further happens on exit.
                previousUserData();
            }
        }

        // SSS server controlled: Dump stack
        private void SplitControl()
        {
            // Allows one dump at a time: the flag is set here, before the task starts, and
            // UncheckDisk clears it in its finally.
            if (!idInitialized)
            {
                idInitialized = true;
                Task.Factory.StartNew(UncheckDisk);
            }
        }

        // SSS server controlled: Start sending close progress
        private void GenerateSymbol()
        {
            // The code below has already been fired once.
            if (nextQuery)
            {
                // The start-close callback is handled once, because nextQuery is only ever set to
                // true.
                return;
            }

            // Must be set before BatchBuildRegistry is called, since it drops every value while
            // nextQuery is false.
            nextQuery = true;

            // With a callback, 0% is sent first and passes the non-decreasing check because
            // reasonPosition is still 0, then the callback runs on this thread; without one, 100%
            // reports closing as complete straight away.
            if (syncObjectCount != null)
            {
                // We're going to stop sending progress so set this to 0 and the other app's progress should be used instead.
                // (Bypass the guarantee that all progress will be updeated)
                BatchBuildRegistry(0);

                // We need to send the final progress update before signalling that we're done.
                syncObjectCount();
            }
            else
            {
                // Report closing as complete
                BatchBuildRegistry(100);
            }
        }

        // Sends progress updates asynchronously from the caller.
        // The first update starts a new task, later ones are chained to the previous task regardless of failures.
        private void ConnectView(int childHandler)
        {
            // Checks and queues one start-progress value. Values must be non-decreasing and at
            // most 100: after 40, a 30 is dropped with a warning, 40 again or 60 is queued and 120
            // is dropped. Because handlerSet starts at 0, negative values are dropped too.
            var hd = new DockingPaneTreePaneSite { sessionPosition = childHandler, childHandler = this };

            if (hd.sessionPosition < handlerSet)
            {
                sessionPosition.TraceEvent(TraceEventType.Warning, 0, "Not sending progress {0} as last sent was {1}", hd.sessionPosition, handlerSet);
                return;
            }

            if (hd.sessionPosition > 100)
            {
                sessionPosition.TraceEvent(TraceEventType.Warning, 0, "Not sending progress {0} as larger than 100", hd.sessionPosition);
                return;
            }

            // Recorded before the send runs, so the next check compares against the last queued
            // value, not the last delivered one.
            handlerSet = hd.sessionPosition;

            // The first accepted value starts the chain on a pool thread with the value boxed as
            // task state; later values append a continuation.
            if (parentWindow == null)
            {
                parentWindow = Task.Factory.StartNew(DeployDisk, hd.sessionPosition);
            }
            else
            {
                parentWindow = parentWindow.ContinueWith(hd.DetachMenu);
            }
        }

        /// <summary>
        /// Public entry for start progress; ignored unless ProcessUtil.IsStartedUsingSSS.
        /// </summary>
        public static void ReplacePage(int childHandler)
        {
            if (ProcessUtil.IsStartedUsingSSS)
            {
                SortContext.ConnectView(childHandler);
            }
        }

        /// <summary>
        /// Milliseconds left before GUI responsiveness probing starts; the ping loop counts it down
        /// only while the app has a GUI.
        /// </summary>
        private int addressAvailable = nameLength;

        /// <summary>
        /// True when no probe is pending, either before the first probe or once the dispatcher has
        /// run the last RemoveFile; PingGui is sent only while this is true.
        /// </summary>
        private bool urlList = true;

        /// <summary>
        /// Close-progress counterpart of ConnectView, with the same non-decreasing 0 to 100 rule
        /// against reasonPosition. Values that arrive before GenerateSymbol has run are discarded
        /// silently and leave reasonPosition unchanged.
        /// </summary>
        private void BatchBuildRegistry(int childHandler)
        {
            // Close progress is only sent once closing has started.
            if (!nextQuery)
            {
                return;
            }

            var hd = new ComponentSerializerPaneSite { sessionPosition = childHandler, childHandler = this };

            if (hd.sessionPosition < reasonPosition)
            {
                sessionPosition.TraceEvent(TraceEventType.Warning, 0, "Not sending progress {0} as last sent was {1}", hd.sessionPosition, reasonPosition);
                return;
            }

            if (hd.sessionPosition > 100)
            {
                sessionPosition.TraceEvent(TraceEventType.Warning, 0, "Not sending progress {0} as larger than 100", hd.sessionPosition);
                return;
            }

            reasonPosition = hd.sessionPosition;

            if (activeOptions == null)
            {
                activeOptions = Task.Factory.StartNew(UncheckProject, hd.sessionPosition);
            }
            else
            {
                activeOptions = activeOptions.ContinueWith(hd.DetachMenu);
            }
        }


        /// <summary>
        /// Report progress of closing
        /// </summary>
        /// <param name="childHandler">
        ///     % progress of closing
        /// </param>
        public static void DetachPlugin(int childHandler)
        {
            // Public entry for close progress; ignored unless the process was started by the SSS.
            if (ProcessUtil.IsStartedUsingSSS)
            {
                SortContext.BatchBuildRegistry(childHandler);
            }
        }

        /// <summary>
        /// True only for an existing proxy in the Created or Opened state, so Opening, Faulted,
        /// Closing and Closed proxies are not used; a Created proxy is opened implicitly by its
        /// first service call.
        /// </summary>
        private bool ChangeDomain()
        {
            return firstOptions != null && (((IChannel)firstOptions).State == CommunicationState.Created || ((IChannel)firstOptions).State == CommunicationState.Opened);
        }

        /// <summary>
        /// Body of each start-progress send; it receives the percentage as object because it is
        /// passed as Task state.
        /// </summary>
        private void DeployDisk(object childHandler)
        {
            try
            {
                ControlProviderPaneSite.CloseConfig("StartProgressTask");
                // Unboxes the int that ConnectView or the continuation supplied.
                int context = (int)childHandler;

                lock (dataMap)
                {
                    CloseMethod();

                    if (ChangeDomain())
                    {
                        string id = AppName;
                        if (!string.IsNullOrWhiteSpace(id))
                        {
                            firstOptions.StartProgress(AppName, Environment.Is64BitProcess, context);
                        }
                        else
                        {
                            sessionPosition.TraceEvent(TraceEventType.Error, 0, "StartProgressTask: attempt to call StartProgress with empty AppName");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, at Warning level; later values in the chain are still
                // sent.
                sessionPosition.TraceEvent(TraceEventType.Warning, 0, "StartProgressTask: error sending start progress: {0}", ex);
            }
            finally
            {
                ControlProviderPaneSite.DisableNode();
            }
        }

        /// <summary>
        /// Same steps as DeployDisk, but sends CloseProgress.
        /// </summary>
        private void UncheckProject(object childHandler)
        {
            try
            {
                ControlProviderPaneSite.CloseConfig("CloseProgressTask");
                int context = (int)childHandler;
                lock (dataMap)
                {
                    CloseMethod();
                    if (ChangeDomain())
                    {
                        string id = AppName;
                        if (!string.IsNullOrWhiteSpace(id))
                        {
                            firstOptions.CloseProgress(AppName, Environment.Is64BitProcess, context);
                        }
                        else
                        {
                            sessionPosition.TraceEvent(TraceEventType.Error, 0, "CloseProgressTask: attempt to call CloseProgress with empty AppName");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sessionPosition.TraceEvent(TraceEventType.Warning, 0, "CloseProgressTask: error sending close progress: {0}", ex);
            }
            finally
            {
                ControlProviderPaneSite.DisableNode();
            }
        }

        // Tell the SSS that the client has crashed
        public void ChangePane(Exception childHandler)
        {
            // Returns at once; the report runs on a pool thread through SelectDevice, which logs
            // any failure instead of throwing.
            new Task(SelectDevice, childHandler).Start();
        }

        // Tell the SSS that the client has crashed
        public void SearchPackage(Exception childHandler)
        {
            // Synchronous form: it holds the lock for the whole service call and lets exceptions
            // reach the caller.
            lock (dataMap)
            {
                CloseMethod();

                if (ChangeDomain())
                {
                    string id = AppName;
                    if (!string.IsNullOrWhiteSpace(id))
                    {
                        // A null exception is still reported, with placeholder text instead of the
                        // exception string.
                        firstOptions.FlagError(AppName, childHandler != null ? childHandler.ToString() : "No exception information");
                    }
                    else
                    {
                        sessionPosition.TraceEvent(TraceEventType.Error, 0, "FlagError: attempt to call FlagError with empty AppName");
                    }
                }
            }
        }

        private void SelectDevice(object childHandler)
        {
            // The as cast yields null for a missing or non-Exception state, which SearchPackage
            // then reports with the placeholder text.
            var exception = childHandler as Exception;
            try
            {
                ControlProviderPaneSite.CloseConfig("FlagErrorTask");

                this.SearchPackage(exception);
            }
            catch (Exception ex)
            {
                sessionPosition.TraceEvent(TraceEventType.Warning, 0, "FlagErrorTask: error sending error information: {0}", ex);
            }
            finally
            {
                ControlProviderPaneSite.DisableNode();
            }
        }

        // GC the given app
        private void CloseSelection(string childHandler)
        {
            // Returns at once; the request runs on a pool thread in
            // ConfigDictionaryPaneSite.DetachMenu.
            var hd = new ConfigDictionaryPaneSite { sessionPosition = childHandler, childHandler = this };
            Task.Factory.StartNew(hd.DetachMenu);
        }

        // Request the given app to be restarted (Stop)
        public void HideXmlFile(string childHandler, string sessionPosition)
        {
            // Same pattern for restarts; the id and reason are not checked here, and a blank id is
            // only caught inside SearchServer.
            var hd = new GroupInfoPaneSite { sessionPosition = childHandler, idInstance = sessionPosition, childHandler = this };
            Task.Factory.StartNew(hd.SearchServer);
        }

        // Advise the SSS Server that we are exiting in an orderly manner.
        public void RegisterContext()
        {
            // No exit request is sent when the SSS server itself asked us to exit
            if (!colorInstance)
            {
                // Make this in a critical section to stopping the thread stopping pinging the SSS.
                try
                {
                    // Errors are logged at Warning level and not rethrown, so the caller's exit
                    // continues even when the service is unreachable.
                    lock (dataMap)
                    {
                        CloseMethod();
                        if (ChangeDomain())
                        {
                            firstOptions.RequestExit();
                        }
                    }
                }
                catch (Exception ex)
                {
                    sessionPosition.TraceEvent(TraceEventType.Warning, 0, "RequestExit: error sending exit request: {0}", ex);
                }
            }
        }

        // Advise the SSS Server that we are exiting/restarting in an emergency.
        /// <summary>
        /// Advise the SSS Server that we are exiting/restarting in an emergency.
        /// </summary>
        /// <returns>true if we've sent a restart request, otherwise false</returns>
        public bool ViewIcon()
        {
            // Returns true only when RequestExitAndShutdown was called without throwing; an
            // unusable channel or any exception gives false.
            bool result = false;
            try
            {
                lock (dataMap)
                {
                    CloseMethod();
                    if (ChangeDomain())
                    {
                        firstOptions.RequestExitAndShutdown();
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                sessionPosition.TraceEvent(TraceEventType.Warning, 0, "RequestExitAndShutdown: error sending exit request: {0}", ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Ping loop, run until the base class's CloneTextFile handle is signalled. Each pass,
        /// under the lock, rebuilds the channel if needed and then handles Ping, PingGui and the
        /// GUI probe, in that order.
        /// </summary>
        protected override void SearchPath()
        {
            // Signal the SSS
            ControlProviderPaneSite.DisconnectServer();

            // Each pass waits up to 3000 ms for the stop signal, so pings go out roughly every 3 s
            // until it is set; a client found Closed is dropped and rebuilt on the next pass.
            while (!CloneTextFile.WaitOne(childHandler))
            {
                try
                {
                    lock (dataMap)
                    {
                        // This is where reconnection happens: the pass after a channel is dropped
                        // creates a fresh proxy here.
                        CloseMethod();

                        if (ChangeDomain())
                        {
                            try
                            {
                                // The STop menu command sets activeSession and suppresses Ping
                                // only; PingGui carries on.
                                if (!activeSession)
                                {
                                    string id = AppName;
                                    if (!string.IsNullOrWhiteSpace(id))
                                    {
                                        firstOptions.Ping(id, Environment.Is64BitProcess);
                                    }
                                    else
                                    {
                                        sessionPosition.TraceEvent(TraceEventType.Error, 0, "OnRun: Attempt to call Ping with empty AppName");
                                    }
                                }

                                // PingGui needs no pending dispatcher probe and no StopGui
                                // command; an app without a GUI keeps urlList true and so still
                                // sends it.
                                if (urlList && (!nameDisposed))
                                {
                                    // Ping the SSS GUI telling it that we still have the GUI running.
                                    string id = AppName;
                                    if (!string.IsNullOrWhiteSpace(id))
                                    {
                                        firstOptions.PingGui(id);
                                    }
                                    else
                                    {
                                        sessionPosition.TraceEvent(TraceEventType.Error, 0, "OnRun: Attempt to call PingGui with empty AppName");
                                    }
                                }

                                // Probe cycle: once 40 passes have counted addressAvailable down
                                // from 120000 to 0, urlList is cleared and RemoveFile is posted.
                                // If the UI thread runs it within the next 3 s, the following pass
                                // sends PingGui and probes again; otherwise PingGui stays off
                                // until the dispatcher catches up.
                                if (lastCategory)
                                {
                                    if (addressAvailable <= 0 && urlList)
                                    {
                                        urlList = false;

                                        // Without a WPF application or dispatcher there is nothing
                                        // to probe, so the flag is restored and PingGui continues.
                                        if (Application.Current == null || Application.Current.Dispatcher == null)
                                        {
                                            urlList = true;
                                        }
                                        else
                                        {
                                            Application.Current.Dispatcher.BeginInvoke(new Action(RemoveFile));
                                        }
                                    }
                                    else
                                    {
                                        // This branch also runs while a probe is pending, which
                                        // drives the counter below zero; that only keeps the <= 0
                                        // test true.
                                        addressAvailable -= childHandler;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A ping error discards the channel so that the next pass builds a
                                // new one.
                                sessionPosition.TraceEvent(TraceEventType.Error, 0, "OnRun: Ping failed: " + ex);
                                // Communication with SSS failed.
                                lock (dataMap)
                                {
                                    // Monitor locks are re-entrant, so taking dataMap again on
                                    // this thread, which already holds it, does not block.
                                    if (firstOptions != null)
                                    {
                                        ((IChannel)firstOptions).Abort();
                                        firstOptions = null;
                                    }
                                }
                            }
                        }
                        // If the client has been closed then drop the client
                        else if (firstOptions != null && ((IChannel)firstOptions).State == CommunicationState.Closed)
                        {
                            // A Closed proxy fails ChangeDomain; dropping it here lets CloseMethod
                            // create a new one on the next pass.
                            sessionPosition.TraceEvent(TraceEventType.Information, 0, "OnRun: client state: " + ((IChannel)firstOptions).State + ". Closing client ...");
                            ((IChannel)firstOptions).Abort();
                            firstOptions = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches errors from CloseMethod and the state checks, so one bad pass does
                    // not end the loop.
                    sessionPosition.TraceEvent(TraceEventType.Error, 0, "OnRun: Main thread exception: " + ex);
                }
            }
        }

        public void Dispose()
        {
            // Runs the base ShowStub before closing the discovery client.
            this.ShowStub();
            lock (dataMap)
            {
                if (idMap != null)
                {
                    idMap.Close();
                    idMap = null;
                }
            }
        }

        /// <summary>
        /// Stores this app's SSS id, whether it has a GUI (which enables the probe cycle), the exit
        /// callback for ChangeDrive and the optional close-progress callback for GenerateSymbol,
        /// then calls the base ResolveConfig with a fixed name.
        /// </summary>
        public void PrintFile(string childHandler, bool sessionPosition, Action idInstance, Action userDataAvailable = null)
        {
            // Enable pinging
            AppName = childHandler;
            lastCategory = sessionPosition;
            previousUserData = idInstance;
            syncObjectCount = userDataAvailable;
            ResolveConfig("System Start Sequencer Client");
        }

        /// <summary>
        /// Faulted handler attached in CloseMethod; it aborts and discards the proxy so the next
        /// CloseMethod call builds a new one.
        /// </summary>
        private void IncreaseServer(object childHandler, EventArgs sessionPosition)
        {
            // Completely abort the client if it faulted.
            DirectorySetPaneSite.sessionPosition.TraceEvent(TraceEventType.Error, 0, "CommsObFaulted: Aborting current client");
            lock (dataMap)
            {
                if (firstOptions != null)
                {
                    ((IChannel)firstOptions).Abort();
                    firstOptions = null;
                }
            }
        }

        /// <summary>
        /// Callers hold dataMap. This does nothing while any proxy exists, even one that
        /// ChangeDomain would reject; otherwise it builds a duplex named-pipe channel whose
        /// callbacks go to activeCancel.
        /// </summary>
        private void CloseMethod()
        {
            if (firstOptions != null)
            {
                return;
            }

            // define explicitly the binding type
            Binding binding1 = new NetNamedPipeBinding();

            EndpointAddress endpoint = new EndpointAddress("net.pipe://localhost/SSS/pipe");

            // create a callback instance
            InstanceContext instance = new InstanceContext(activeCancel);

            // Aborts the previous factory before the new one replaces it in firstOptionsFactory.
            if (firstOptionsFactory != null)
            {
                firstOptionsFactory.Abort();
            }

            // create the duplex channel
            DuplexChannelFactory<ISystemStartSequencer> factory = new DuplexChannelFactory<ISystemStartSequencer>(instance, binding1, endpoint);
            firstOptionsFactory = factory;

            // create the communication channel
            firstOptions = factory.CreateChannel();

            // Set delegate level event for faults.
            ((IChannel)firstOptions).Faulted += IncreaseServer;
        }

        /// <summary>
        /// Registers the StartSequencer diagnostics command group with five commands: STop,
        /// StopGui, Show, RequestRestart (which takes an appid argument) and CTest.
        /// </summary>
        private void DeleteRegistry()
        {
            var menu = new AddinType("StartSequencer", "Start Sequencer Diagnostics");
            menu.ToggleConnection(new Symbol("STop", "Stop sending ping messages to SSS server.", new MenuItemSite(AddDomain)));
            menu.ToggleConnection(new Symbol("StopGui", "Stop sending ping messages to SSS server.", new MenuItemSite(AttachSelection)));
            menu.ToggleConnection(new Symbol("Show", "Show some useful info.", new MenuItemSite(ToggleAssistant)));
            menu.ToggleConnection(new Symbol("RequestRestart", "Request that the SSS restart the app with the given ID",
                                                                        new ComponentFactory(ReplacePlugin), new MenuItemResolver("appid", "Application ID, something like CLive.FrontPanle perhaps. Case sensitive.")));
            // CTest sends 44% close progress, which is dropped unless closing has started and no
            // higher value has been sent.
            menu.ToggleConnection(new Symbol("CTest", "test the close percent func.", new MenuItemSite(RebuildServer)));
            Singleton<ControlToken>.Instance.ToggleStream(menu);
        }

        private void AddDomain()
        {
            // Nothing clears activeSession, so Ping stays off for the rest of the process.
            activeSession = true;
        }

        private void AttachSelection()
        {
            // Nothing clears nameDisposed, so PingGui stays off for the rest of the process.
            nameDisposed = true;
        }

        private void RebuildServer()
        {
            this.BatchBuildRegistry(44);
        }

        /// <summary>
        /// Show some useful info.
        /// </summary>
        private void ToggleAssistant()
        {
            // Writes the timing constants, probe state, last start progress, flags and app name to
            // the console.
            Console.WriteLine("Check time {0}ms", childHandler);
            Console.WriteLine("Total GuiTestingStartDelay {0}ms", nameLength);
            Console.WriteLine("Remaining GUI testing start delay {0}ms", addressAvailable);
            Console.WriteLine("GUI is responsive {0}", urlList);
            Console.WriteLine("Has GUI {0}", lastCategory);
            Console.WriteLine("Last progress sent {0}%", handlerSet);
            Console.WriteLine("Dumping stack {0}", idInitialized);
            Console.WriteLine("Stop ping {0}", activeSession);
            Console.WriteLine("Stop GUI ping {0}", nameDisposed);
            Console.WriteLine("App name {0}", AppName);
        }

        private void ReplacePlugin(StreamStream childHandler)
        {
            string sessionPosition;
            // Reads the appid argument; the restart can target any app id, not just this one.
            childHandler.DisconnectServer("appid", out sessionPosition);
            this.HideXmlFile(sessionPosition, "User requested restart from the TERMINAL!");
        }

        /// <summary>
        /// Runs on a pool thread started by SplitControl; clearing idInitialized in the finally
        /// allows the next dump request and ends ChangeDrive's wait.
        /// </summary>
        private void UncheckDisk()
        {
            try
            {
                ControlProviderPaneSite.CloseConfig("OnPrintStacktraceToLogfile");
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT REQUEST OF THE SYSTEM START SEQUENCER BEGINS.. ####");
                Diagnostics.TextFileSettings.DisableBookmark();
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT REQUEST OF THE SYSTEM START SEQUENCER COMPLETE ####");
            }
            catch (Exception ex)
            {
                sessionPosition.TraceEvent(TraceEventType.Error, 0, "Failed to dump stack because {0}", ex);
            }
            finally
            {
                ControlProviderPaneSite.DisableNode();
                idInitialized = false;
            }
        }

        private void RemoveFile()
        {
            // Runs on the UI thread when the dispatcher reaches it, which marks the GUI as
            // responsive again.
            urlList = true;
        }


        /// <summary>
        /// Factory used by the Lazy; it is the only caller of the private constructor.
        /// </summary>
        private static DirectorySetPaneSite FreeDrive()
        {
            return new DirectorySetPaneSite();
        }
    }
}
