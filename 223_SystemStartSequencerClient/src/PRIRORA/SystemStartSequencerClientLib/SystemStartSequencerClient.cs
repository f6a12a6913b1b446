/*
 * Keeps one duplex WCF named-pipe channel to the start sequencer service and uses it to report
 * that this app is alive, how far its start and close have got, and any errors or memory trouble.
 * It also sends requests to restart, start, stop or bring forward apps. A background loop started
 * by Load pings every three seconds. For apps with a GUI, the loop also checks that the WPF
 * dispatcher still runs posted work before it sends GUI pings. Every outgoing call takes
 * m_HandlerLock, builds the channel on demand through CreateAndOpenClientIfDoesNotExist and checks
 * IsClientValid; failures are traced, and a faulted channel is dropped so the next call builds a
 * new one. Service callbacks come in through the handler built in the constructor and become
 * events or calls to the close handlers passed to Load.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;

namespace PRIRORA.SystemStartSequencerClientLib
{
    using System.ServiceModel.Channels;

    /// <summary>
    /// Client for System Start Sequencer. Allows applications to send progress to, and request actions from, the SSS
    /// </summary>
    public sealed class SystemStartSequencerClient : RunableThread
    {
        #region Events
        /// <summary>Fired when an initial start progress is received from the SSS</summary>
        public event EventHandler<TotalStartProgressEventArgs> TotalStartProgressChanged;

        /// <summary>Fired when a detailed progress is received from the SSS</summary>
        public event EventHandler<DetailedProgressEventArgs> DetailedProgressReceived;

        /// <summary>Fired when the SSS requests that the app is brought to the front</summary>
        public event EventHandler BringToFrontRequestReceived;

        /// <summary>Fired when the SSS requests that the app resets its window attributes</summary>
        public event EventHandler ResetWindowAttributesRequestReceived;
        #endregion

        /// <summary>
        /// The SystemStartSequencerClient singleton instance
        /// </summary>
        public static SystemStartSequencerClient Instance
        {
            // The Lazy field builds the one instance on the first read of Instance, so the
            // constructor's subscriptions happen then and not at type load.
            get { return Singleton.Value; }
        }

        /// <summary>
        /// Private so that only the Lazy singleton can build the object; it wires every inbound
        /// source (service callbacks, session end, memory warnings, network discovery, diagnostics)
        /// but opens no channel and starts no thread until Load or a first request.
        /// </summary>
        private SystemStartSequencerClient()
        {
            // Each delegate is one kind of callback the service can send; the handler is later
            // wrapped in the InstanceContext of the duplex factory, so service callbacks end up in
            // these private methods.
            m_CallbackHandler = new SystemStartSequencerCallbackHandler(
                OnClose,
                OnPrintStacktraceToLogfile,
                OnBeginClose,
                OnTotalStartProgress,
                OnDetailedProgress,
                OnBringToFrontRequest,
                OnResetWindowAttributesRequest);


            // A failed subscription is only traced, so the client still works without the stack
            // dump at session end.
            try
            {
                SystemEvents.SessionEnding += OnSessionEnding;
            }
            catch (Exception e)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error,
                                         0,
                                         "Could not subscribe to SessionEnding event because {0}",
                                         e);
            }

            // High use asks once for a GC dump; exceeding the maximum asks for a full dump and a
            // restart of this app.
            GarbageTest.HighMemoryUse += OnHighMemoryUse;
            GarbageTest.MaximumMemoryUseExceeded += OnMaximumMemoryUseExceeded;

            // The diagnostics commands are registered once here, because the constructor runs only
            // once for the singleton.
            AddDiagnosticCommands();

            // Each time the network database reports it is discoverable, the endpoint is passed on
            // and local discovery is restarted.
            NetworkDatabase.Instance.NowDiscoverable += OnNowDiscoverable;
        }

        /// <summary>
        /// Does work only when the process was launched with the sequencer's switch. Under the lock
        /// it passes our local information endpoint to the service, then subscribes to endpoint
        /// delivery and starts local discovery outside the lock.
        /// </summary>
        private void OnNowDiscoverable(object sender, NowDiscoverableEventArgs e)
        {
            try
            {
                if (IsStartedUsingSss)
                {
                    lock (m_HandlerLock)
                    {
                        // May build a new channel here, so this handler can also be the first
                        // thing to connect.
                        CreateAndOpenClientIfDoesNotExist();
                        if (IsClientValid)
                        {
                            if (!string.IsNullOrWhiteSpace(OurAppId))
                            {
                                try
                                {
                                    // The call has its own catch so that a failed send still lets
                                    // the discovery subscription below run.
                                    m_Client.InformLocalInformationEndpoint(OurAppId, e.LocalInformationEndpoint);
                                }
                                catch (Exception ex)
                                {
                                    m_TraceSource.TraceEvent(TraceEventType.Error,
                                                             0,
                                                             "OnNowDiscoverable: Failed calling InformLocalInformationEndpoint with {0}",
                                                             ex.Message);
                                }
                            }
                            else
                            {
                                m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                         "OnNowDiscoverable: OnNowDiscoverable called but AppName is empty!");
                            }
                        }
                    }

                    // This runs on every NowDiscoverable notification; the handler is removed
                    // before it is added, so it stays subscribed once.
                    NetworkDatabase.Instance.DeliverLocalEndpoints -= OnDeliverLocalEndpoints;
                    NetworkDatabase.Instance.DeliverLocalEndpoints += OnDeliverLocalEndpoints;
                    NetworkDatabase.Instance.StartLocalDiscovery();
                }
            }
            catch (Exception ex)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error,
                                         0,
                                         "OnNowDiscoverable: Exception {0}",
                                         ex);
            }
        }

        /// <summary>
        /// Raised by the network database once local discovery starts. It asks the service for the
        /// local endpoints under our app id. Outside a sequencer launch it only traces an error.
        /// </summary>
        private void OnDeliverLocalEndpoints(object sender, EventArgs e)
        {
            try
            {
                if (IsStartedUsingSss)
                {
                    lock (m_HandlerLock)
                    {
                        CreateAndOpenClientIfDoesNotExist();
                        if (IsClientValid)
                        {
                            if (!string.IsNullOrWhiteSpace(OurAppId))
                            {
                                try
                                {
                                    // The request carries only our app id, so Load must have set
                                    // OurAppId first or the branch below traces an error.
                                    m_Client.RequestLocalEndpoints(OurAppId);
                                }
                                catch(Exception ex)
                                {
                                    m_TraceSource.TraceEvent(TraceEventType.Error,
                                                             0,
                                                             "OnDeliverLocalEndpoints: Failed to request local endpoints because {0}",
                                                             ex.Message);
                                }
                            }
                            else
                            {
                                m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                         "OnDeliverLocalEndpoints: OnDeliverLocalEndpoints called but AppName is empty!");
                            }
                        }
                    }
                }
                else
                {
                    // Reached when discovery was started some other way in a process not launched
                    // by the sequencer.
                    m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                             "OnDeliverLocalEndpoints: Not started via System Start Sequencer!");
                }
            }
            catch (Exception ex)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error,
                                         0,
                                         "OnDeliverLocalEndpoints: Exception: {0}",
                                         ex);
            }
        }

        /// <summary>
        /// Applications's name
        /// </summary>
        public string OurAppId
        {
            // Set only by Load; it stays null until then, and every send that needs it traces an
            // empty-name error and skips the call.
            get; private set;
        }


        /// <summary>Total startup progress in percent in reference to total expected start up time for this app. 0-100%</summary>
        public int TotalStartupProgressPercent
        {
            // Written only by OnTotalStartProgress, whether the value came from a service callback
            // or from the local fallback in SendStartProgressIfStartedBySss.
            get;
            private set;
        }

        /// <summary>
        /// Test whether the app has been started using the System Start Sequencer
        /// </summary>
        public static bool IsStartedUsingSss
        {
            // Reads the command line again on each access and needs an exact, case-sensitive
            // "-ssss" argument; "-SSSS" or "-ssss=1" would not count.
            get { return Environment.GetCommandLineArgs().Any(_ => _ == "-ssss"); }
        }

        /// <summary>
        /// Convenience method for Apps not being sure if they are started using SSS or not!
        /// </summary>
        /// <param name="percent">Percentage of startup complete 0 - 100%</param>
        public static void SendStartProgressIfStartedBySss(int percent)
        {
            // Under the sequencer the percent is sent to the service, which later reports total
            // progress back through a callback.
            if (IsStartedUsingSss)
            {
                Instance.OnStartProgress(percent);
            }
            else
            {
                // Without the sequencer nothing is sent; the percent is fed straight into the
                // local total-progress path, so TotalStartProgressChanged listeners still see, for
                // example, 40 when the app reports 40.
                Instance.OnTotalStartProgress(percent);
            }
        }

        /// <summary>
        /// Convenience method for Apps not being sure if they are started using SSS or not!
        /// </summary>
        /// <param name="percent">percent Percentage of startup complete 0 - 100%</param>
        public static void SendCloseProgressIfStartedBySss(int percent)
        {
            // Outside a sequencer launch close progress is dropped, and under it OnCloseProgress
            // also drops it until a begin-close callback has arrived.
            if (IsStartedUsingSss)
            {
                Instance.OnCloseProgress(percent);
            }
        }

        /// <summary>Event data carrying the total start progress</summary>
        public class TotalStartProgressEventArgs : EventArgs
        {
            private readonly int m_StartupPercent;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="startupPercent">Percentage startup is complete</param>
            public TotalStartProgressEventArgs(int startupPercent)
            {
                m_StartupPercent = startupPercent;
            }

            /// <summary>
            /// Startup progress in [%], 0-100% of startup completed
            /// </summary>
            public int StartupPercent { get { return m_StartupPercent; } }
        }

        #region Client-side methods
        /// <summary>
        /// Accepts only values that never go down and never exceed 100. Repeating the last value is
        /// allowed. Because m_PercentStart starts at 0, any negative value is rejected. For
        /// example, after 30 was sent, 20 is rejected, 30 is sent again and 101 is rejected.
        /// </summary>
        private void OnStartProgress(int nPercent)
        {
            // Send the percent to the SystemStartSequencer in a Task
            if (nPercent < m_PercentStart)
            {
                m_TraceSource.TraceEvent(TraceEventType.Warning, 0, "Not sending progress {0} as last sent was {1}", nPercent, m_PercentStart);
                return;
            }
            
            if (nPercent > 100)
            {
                m_TraceSource.TraceEvent(TraceEventType.Warning, 0, "Not sending progress {0} as larger than 100", nPercent);
                return;
            }
            // Stored before the send runs, so the monotonic check compares against the last
            // accepted value even if its send later fails.
            m_PercentStart = nPercent;

            // Each send is chained as a continuation of the previous one, so sends reach the
            // service in call order; a continuation runs even if the one before it faulted, and
            // StartProgress catches its own errors anyway.
            if (m_StartProgress == null)
            {
                m_StartProgress = Task.Run(() => StartProgress(nPercent));
            }
            else
            {
                // start the next continuation after the previous set of continuations has completed
                m_StartProgress = m_StartProgress.ContinueWith(_ => StartProgress(nPercent));
            }
        }

        /// <summary>
        /// Runs on a pool thread as part of the m_StartProgress chain and sends one start progress
        /// value with the process bitness. Any failure, including a channel error, is only traced
        /// as a warning.
        /// </summary>
        private void StartProgress(int nPercent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("StartProgressTask");

                // Shares the lock with the ping loop and every other request, so only one call
                // goes through the channel at a time.
                lock (m_HandlerLock)
                {
                    CreateAndOpenClientIfDoesNotExist();
                    if (IsClientValid)
                    {
                        if (!string.IsNullOrWhiteSpace(OurAppId))
                        {
                            // Environment.Is64BitProcess goes with each start progress, as it also
                            // does with pings and close progress.
                            m_Client.StartProgress(OurAppId, Environment.Is64BitProcess, nPercent);
                        }
                        else
                        {
                            m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                     "StartProgressTask: attempt to call StartProgress with empty AppName");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failing to send a ping is not that important, so just trace it out
                m_TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                         "StartProgressTask: error sending start progress: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Works like OnStartProgress but with its own last value and task chain, and it does
        /// nothing until OnBeginClose has set m_CloseBegun. A call before that returns silently,
        /// without a warning.
        /// </summary>
        private void OnCloseProgress(int nPercent)
        {
            // Close progress is only sent once closing has begun
            if (!m_CloseBegun)
            {
                return;
            }

            // Send the percent to the SystemStartSequencer in a Task
            if (nPercent < m_PercentClose)
            {
                m_TraceSource.TraceEvent(TraceEventType.Warning, 0, "Not sending progress {0} as last sent was {1}", nPercent, m_PercentClose);
                return;
            }

            if (nPercent > 100)
            {
                m_TraceSource.TraceEvent(TraceEventType.Warning, 0, "Not sending progress {0} as larger than 100", nPercent);
                return;
            }

            // As with start progress, the value counts as sent once it is queued. For example, 44
            // from the CTest command blocks any later value below 44.
            m_PercentClose = nPercent;

            // Chained like the start sends, so 0 from OnBeginClose always reaches the service
            // before the app's later percentages.
            if(m_CloseProgress == null)
            {
                m_CloseProgress = Task.Run(() => CloseProgress(nPercent));
            }
            else
            {
                // start the next continuation after the previous set of continuations has completed
                m_CloseProgress = m_CloseProgress.ContinueWith(_ => CloseProgress(nPercent));
            }
        }

        /// <summary>
        /// Runs in the m_CloseProgress chain and sends one close percentage; it traces at
        /// Information first, so each close step shows in the log even when the send then fails.
        /// </summary>
        private void CloseProgress(int nPercent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CloseProgressTask");

                lock (m_HandlerLock)
                {
                    CreateAndOpenClientIfDoesNotExist();
                    if (IsClientValid)
                    {
                        if (!string.IsNullOrWhiteSpace(OurAppId))
                        {
                            m_TraceSource.TraceEvent(TraceEventType.Information, 0,
                                                     "Sending close progress of {0}%", nPercent);
                            m_Client.CloseProgress(OurAppId, Environment.Is64BitProcess, nPercent);
                        }
                        else
                        {
                            m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                     "CloseProgressTask: attempt to call CloseProgress with empty AppName");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failing to send a ping is not that important, so just trace it out
                m_TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                         "CloseProgressTask: error sending close progress: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Forward the error information to the SystemStartSequencer
        /// </summary>
        /// <param name="ex"></param>
        public void FlagErrorAsync(Exception ex)
        {
            // flag error in separate thread
            new Task(FlagErrorAsyncThreadMain, ex).Start();
        }
        
        /// <summary>
        /// Forward the error information to the SystemStartSequencer
        /// </summary>
        /// <param name="ex"></param>
        public void FlagError(Exception ex)
        {
            // Synchronous: the caller waits for the lock and the WCF call. FlagErrorAsync exists
            // to move this off the caller's thread.
            try
            {
                lock (m_HandlerLock)
                {
                    CreateAndOpenClientIfDoesNotExist();
                    if (IsClientValid)
                    {
                        if (!string.IsNullOrWhiteSpace(OurAppId))
                        {
                            try
                            {
                                // A null exception is sent as the fixed text "No exception
                                // information"; otherwise the full ToString, stack trace included,
                                // goes to the service.
                                m_Client.FlagError(OurAppId, ex?.ToString() ?? "No exception information");
                            }
                            catch (Exception e)
                            {
                                m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                         "FlagError: Failed calling FlagError with {0}", e.Message);
                            }
                        }
                        else
                        {
                            m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                     "FlagError: attempt to call FlagError with empty AppName");
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                // Failing to send a ping is not that important, so just trace it out
                m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                         "FlagError: Exception {0}", ex2);
            }
        }

        /// <summary>
        /// Entry point of the task started by FlagErrorAsync, which hands over the exception as the
        /// task state object. The cast with "as" turns any non-exception state into null, which
        /// FlagError then reports as having no information.
        /// </summary>
        private void FlagErrorAsyncThreadMain(object o)
        {
            Exception ex = o as Exception;
            try
            {
                ThreadManager.AddAndSetDebugName("FlagErrorTask");

                FlagError(ex);
            }
            catch (Exception ex2)
            {
                // Failing to send a ping is not that important, so just trace it out
                m_TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                         "FlagErrorTask: error sending error information: {0}", ex2);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }


        /// <summary>
        /// Tell SSS to add a new connected client as soon as possible
        /// </summary>
        /// <param name="ipAddress">ip Ip Address of client to add</param>
        /// <param name="slot"></param>
        public void AddConnectedRemoteClient(string ipAddress, int slot)
        {
            // Unlike most requests this runs synchronously on the caller's thread and holds the
            // lock during the WCF call. The address is not checked here, so any string, empty
            // included, is passed to the service.
            m_TraceSource.TraceEvent(TraceEventType.Information, 0,
                                     "AddConnectedRemoteClient: Add new connected client ({0})",
                                     ipAddress);
            try
            {
                lock (m_HandlerLock)
                {
                    CreateAndOpenClientIfDoesNotExist();
                    if (IsClientValid)
                    {
                        // The slot is passed to the service unchanged.
                        m_Client.AddConnectedRemoteClient(ipAddress, slot);
                    }
                    else
                    {
                        m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                 "AddConnectedRemoteClient: Cannot AddConnectedRemoteClient as client is not created and opened.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failing an add client request is not that important, so just trace it out
                m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                         "AddConnectedRemoteClient: error sending add client request: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Tell SSS to remove a connected client as soon as possible
        /// </summary>
        /// <param name="ipAddress">ip Ip Address of client to remove</param>
        public void RemoveConnectedRemoteClient(string ipAddress)
        {
            // Synchronous like AddConnectedRemoteClient, and it also passes the address on without
            // checking it.
            m_TraceSource.TraceEvent(TraceEventType.Information, 0,
                                     "RemoveConnectedRemoteClient: Remove connected client ({0})",
                                     ipAddress);
            try
            {
                lock (m_HandlerLock)
                {
                    CreateAndOpenClientIfDoesNotExist();
                    if (IsClientValid)
                    {
                        m_Client.RemoveConnectedRemoteClient(ipAddress);
                    }
                    else
                    {
                        m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                 "RemoveConnectedRemoteClient: Cannot RemoveConnectedRemoteClient as client is not created and opened.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failing a remove client request is not that important, so just trace it out
                m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                         "RemoveConnectedRemoteClient: error sending add client request: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Queues two separate pool tasks, a full dump and then a restart of this app. Each task
        /// takes the handler lock on its own, so which request reaches the service first is not
        /// fixed by this code.
        /// </summary>
        private void OnMaximumMemoryUseExceeded(object sender, EventArgs e)
        {
            m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                "Maximum memory use exceeded - requesting a memory dump and a restart.");

            RequestFullMemoryDump(OurAppId);

            RequestRestartThisApp("Maximum memory use exceeded");
        }

        /// <summary>
        /// Requests at most one GC dump per process: m_RequestedGcDump is never cleared, so later
        /// high-memory events only skip.
        /// </summary>
        private void OnHighMemoryUse(object sender, EventArgs dontCare)
        {
            if (!m_RequestedGcDump)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "High memory use - requesting a GC dump.");

                // Uses OurAppId; before Load it is null, and InternalRequestGcDump then traces an
                // empty-id error and sends nothing.
                RequestGcDump(OurAppId);

                m_RequestedGcDump = true;
            }
        }

        /// <summary>
        /// Returns at once; the send and its error handling happen in InternalRequestFullMemoryDump
        /// on a pool thread.
        /// </summary>
        private void RequestFullMemoryDump(string appId)
        {
            Task.Run(() => InternalRequestFullMemoryDump(appId));
        }

        private void RequestGcDump(string appId)
        {
            Task.Run(() => InternalRequestGcDump(appId));
        }

        /// <summary>
        /// Synchronous and takes no app id, so it works even before Load; the service is asked to
        /// dump the stacks of all apps it knows.
        /// </summary>
        public void RequestCompleteStackDump()
        {
            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "RequestCompleteStackDump: Request Stack dump of all Apps");
            try
            {
                lock (m_HandlerLock)
                {
                    CreateAndOpenClientIfDoesNotExist();
                    if (IsClientValid)
                    {
                        m_Client.RequestCompleteStackDump();
                    }
                    else
                    {
                        m_TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestCompleteStackDump: Cannot RequestCompleteStackDump as client is not created and opened.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failing to send a ping is not that important, so just trace it out
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestCompleteStackDump: error sending Complete Stack dump request: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Instruct the SystemStartSequencer about an app restart request
        /// </summary>
        /// <param name="appId">Must match the AppId which the SystemStartSequencer can do a lookup for in its database</param>
        /// <param name="reason">A string explaining the request reason</param>
        public void RequestRestart(string appId, string reason)
        {
            // Fire-and-forget, so the caller gets no result, and an empty or unknown id is only
            // traced by the task.
            Task.Run(() => InternalRequestRestart(appId, reason));
        }

        /// <summary>
        /// Instruct the SystemStartSequencer to kill and restart this app
        /// <param name="reason">A string explaining why we want to restart</param>
        /// </summary>
        public void RequestRestartThisApp(string reason)
        {
            // Before Load, OurAppId is null and the restart request is dropped with an empty-id
            // trace.
            RequestRestart(OurAppId, reason);
        }

        /// <summary>
        /// Ask SSS to send a reset window attributes to the specified app
        /// </summary>
        /// <param name="targetedAppId">The app we should send the request to</param>
        public void ResetWindowAttributes(string targetedAppId)
        {
            // Our own app id goes along as the requester; only the target id is checked for
            // emptiness.
            Task.Run(() => InternalResetWindowAttributes(targetedAppId));
        }

        /// <summary>
        /// Ask SSS to start an other app (one which it does not manage)
        /// </summary>
        /// <param name="appIdToStart">The app to start</param>
        /// <param name="launchArgs">A list of key,value pairs, where key is the "command line switch", and value the "command line values". I.e. ("/A", "BE8.1"). Eventual empty command line switches can just be ", ".</param>
        public void StartApp(string appIdToStart, List<CommandLineArgAndActionPair> launchArgs)
        {
            // The launch argument list is captured by reference and used when the task runs, so
            // the caller should not change it afterwards.
            Task.Run(() => InternalStartApp(appIdToStart, launchArgs));
        }

        /// <summary>
        /// Ask SSS to Stop an other app (one which it does not manage)
        /// </summary>
        /// <param name="appIdToStop"></param>
        public void StopApp(string appIdToStop)
        {
            // Fire-and-forget like StartApp; the task sends our id as requester together with the
            // target.
            Task.Run(() => InternalStopApp(appIdToStop));
        }

        /// <summary>
        /// Fire-and-forget; the request is only traced, never sent, when the target id is blank or
        /// the channel is unusable.
        /// </summary>
        public void BringAppToFront(string appIdToBringToFront)
        {
            Task.Run(() => InternalBringAppToFront(appIdToBringToFront));
        }

        public void ModifyAppCommandLineArg(string appId, string commandLineArg,
                                            CommandLineArgAction commandLineArgActionToTake)
        {
            // The action and the argument are passed through unchanged; only the target app id is
            // checked for blank.
            Task.Run(() => InternalModifyAppCommandLineArg(appId, commandLineArg, commandLineArgActionToTake));
        }        

        /// <summary>
        /// Inform SSS whether we are stack dumping.
        /// </summary>
        private void InformStackDumping(bool canStackDump)
        {
            // Called with true before a stack dump and false after it, so the service knows when
            // this app is busy dumping.
            Task.Run(() => InternalInformStackDumping(canStackDump));
        }


        /// <summary>
        /// Skipped entirely once OnClose has run, because m_ExitRequested is then set; there is no
        /// return value, and failures are only traced as warnings.
        /// </summary>
        public void RequestExit()
        {
            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "Requesting exit.");
            // Clicking EXIT will trigger requestExit. It should not result in a reset of the windows, as App is being closed.
            if (!m_ExitRequested)
            {
                try
                {
                    lock (m_HandlerLock)
                    {
                        CreateAndOpenClientIfDoesNotExist();
                        if (IsClientValid)
                        {
                            // Sent synchronously under the lock, so the caller waits until the
                            // service has taken the request.
                            m_Client.RequestExit(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failing to send an exit request is not that important, so just trace it out
                    m_TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                             "RequestExit: error sending exit request: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Returns true only when the channel was usable and the call returned without throwing. An
        /// unusable channel and a thrown error both give false.
        /// </summary>
        public bool RequestExitAndShutdown()
        {
            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "Requesting exit and shutdown.");
            bool success = false;
            try
            {
                lock (m_HandlerLock)
                {
                    CreateAndOpenClientIfDoesNotExist();
                    if (IsClientValid)
                    {
                        m_Client.RequestExitAndShutdown(false);
                        success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failing to send an exit request is not that important, so just trace it out
                m_TraceSource.TraceEvent(TraceEventType.Warning, 0, "RequestExitAndShutdown: error sending exit request: {0}", ex);
                success = false;
            }
            return success;
        }
        #endregion

        #region Helper stuff
        /// <summary>
        /// A channel in Created state counts as valid because it is never opened explicitly here;
        /// WCF opens a channel proxy on its first call. Faulted, Closing or Closed channels fail
        /// the test.
        /// </summary>
        private bool IsClientValid
        {
            get
            {
                return m_Client != null &&
                       (((IChannel)m_Client).State == CommunicationState.Created ||
                        ((IChannel)m_Client).State == CommunicationState.Opened);
            }
        }

        /// <summary>
        /// Must be called with m_HandlerLock held, as every caller does, because it reads and
        /// replaces m_Client and m_Factory. It builds a new factory and channel only when m_Client
        /// is null, which happens at first use or after a fault or abort has cleared it.
        /// </summary>
        private void CreateAndOpenClientIfDoesNotExist()
        {
            // no need to create the client again if it already exists
            if (m_Client != null)
                return;

            // The binding comes from a shared helper that returns a named-pipe binding set up for
            // large messages.
            Binding binding = DefaultBindings.MakeLargeMessageNetPipeBinding();
            // The address is a fixed local named pipe, so the client can only reach a service on
            // the same machine.
            EndpointAddress endpoint = new EndpointAddress("net.pipe://localhost/SSS/pipe");

            // The factory for the channel that was dropped is aborted before it is replaced, so
            // only one factory stays alive.
            if (m_Factory != null)
            {
                m_Factory.Abort();
            }

            // The InstanceContext wraps the callback handler, so this channel also carries the
            // service's callbacks back into this object.
            DuplexChannelFactory<ISystemStartSequencer> factory = new DuplexChannelFactory<ISystemStartSequencer>(new InstanceContext(m_CallbackHandler), binding, endpoint);
            m_Factory = factory;

            // CreateChannel only makes the proxy; nothing goes over the pipe until the first call,
            // which is when a missing service shows up as an exception.
            m_Client = factory.CreateChannel();

            ((IChannel)m_Client).Faulted += CommsObFaulted;
        }

        /// <summary>
        /// Called by WCF when the channel faults. It aborts the channel and clears m_Client under
        /// the lock, so the next caller of CreateAndOpenClientIfDoesNotExist builds a new one.
        /// </summary>
        private void CommsObFaulted(object sender, EventArgs e)
        {
            m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                     "CommsObFaulted: Aborting current client");

            // Takes the same lock as the senders, so the channel is not cleared while another
            // thread is in the middle of a call.
            lock (m_HandlerLock)
            {
                // close unconditionally to guarantee the faulted bit gets reset
                if (null != m_Client)
                {
                    ((IChannel)m_Client).Abort();
                    // Only the channel is cleared here; its factory is aborted later, when the
                    // next channel is built.
                    m_Client = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Body of the background thread started by Load. Every PING_FREQUENCY it sends a liveness
        /// ping, sends a GUI ping while the GUI is known to respond, and checks the dispatcher
        /// again. All of this happens under the handler lock.
        /// </summary>
        protected override void OnRun()
        {
            ThreadManager.Add();

            // WaitOne returns false on timeout, so the body runs once per 3000 ms. When the stop
            // event is set it returns true and the loop ends, before the next pass starts.
            while (!StopEvent.WaitOne(PING_FREQUENCY))
            {
                try
                {
                    // Held for the whole pass, so the ping, the GUI ping and any cleanup below
                    // cannot interleave with requests from other threads.
                    lock (m_HandlerLock)
                    {
                        CreateAndOpenClientIfDoesNotExist();

                        // Only if the client is OK should we send the Ping
                        if (IsClientValid)
                        {
                            try
                            {
                                // m_StopPings is set by the "STop" diagnostic command; once set,
                                // it stays set and liveness pings end for the process lifetime.
                                if (!m_StopPings)
                                {
                                    string appName = OurAppId;
                                    if (!string.IsNullOrWhiteSpace(appName))
                                    {
                                        try
                                        {
                                            // Errors from this call are caught right here, so one
                                            // failed ping does not clear the channel; only errors
                                            // outside these inner catches reach the abort below.
                                            m_Client.Ping(appName, Environment.Is64BitProcess);
                                        }
                                        catch (Exception ex)
                                        {
                                            m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                                     "OnRun: Failed to Ping System Start Sequencer because {0}",
                                                                     ex.Message);
                                        }
                                    }
                                    else
                                    {
                                        m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                                 "OnRun: Attempt to call Ping with empty AppName");
                                    }
                                }

                                // m_GuiResponding starts true, so GUI pings are sent from the
                                // first pass, even while the start delay is still counting down.
                                if (m_GuiResponding && !m_StopGuiPings)
                                {
                                    string appName = OurAppId;
                                    if (!string.IsNullOrWhiteSpace(appName))
                                    {
                                        try
                                        {
                                            m_Client.PingGui(appName);
                                        }
                                        catch (Exception ex)
                                        {
                                            m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                                     "OnRun: Failed to PingGui System Start Sequencer because {0}",
                                                                     ex.Message);
                                        }
                                    }
                                    else
                                    {
                                        m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                                 "OnRun: Attempt to call PingGui with empty AppName");
                                    }
                                }
                                // Only GUI apps go through the check. Each pass before the check
                                // subtracts 3000 from the initial 120000, so after 40 passes the
                                // value reaches 0 and the 41st pass, about 123 seconds after Load,
                                // posts the first check.
                                if (m_HasGui)
                                {
                                    // A check is posted only when the previous one has come back;
                                    // while it is pending, m_GuiResponding stays false, GUI pings
                                    // stop and the else branch keeps lowering the value below
                                    // zero.
                                    if (m_GuiTestDelayLeft <= 0 && m_GuiResponding)
                                    {
                                        // Cleared before posting, so only a dispatcher that really
                                        // runs OnGuiCheckin sets it true again; if the dispatcher
                                        // is blocked, GUI pings stay off until it catches up.
                                        m_GuiResponding = false;

                                        // Without a WPF application or dispatcher nothing could
                                        // check in, so the flag is set back at once and GUI pings
                                        // carry on.
                                        if (Application.Current == null || Application.Current.Dispatcher == null)//white lie
                                        {
                                            m_GuiResponding = true;
                                        }
                                        else
                                            Application.Current.Dispatcher.BeginInvoke((Action)OnGuiCheckin, new object[0]);
                                    }
                                    else
                                    {
                                        // Also reached while a check is pending; the value then
                                        // only keeps going down, which is harmless because the
                                        // test above only asks for zero or less.
                                        m_GuiTestDelayLeft -= PING_FREQUENCY;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failing to send a ping is NOT a big thing, so just trace it out
                                m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                         "OnRun: Ping failed: " + ex);
                                // Any error outside the per-call catches drops the channel, so the
                                // next pass builds a new one.
                                if (null != m_Client)
                                {
                                    ((IChannel)m_Client).Abort();
                                    m_Client = null;
                                }
                            }
                        }
                        else
                        {
                            // In case we have aborted the client due to comms problems, attempt to restart the comms
                            if (m_Client != null && ((IChannel)m_Client).State == CommunicationState.Closed)
                            {
                                // Only a channel that was closed is swept up here; a faulted one
                                // is already cleared by CommsObFaulted, and a channel in another
                                // state is left for the next pass.
                                m_TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                         "OnRun: client state: " + ((IChannel)m_Client).State +
                                                         ". Closing client ...");
                                ((IChannel)m_Client).Abort();
                                m_Client = null;
                                // Nulling the channel here lets the next pass create a fresh
                                // one, so pings and GUI checks carry on from this thread.
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Catches errors from building the channel as well, so the loop keeps running
                    // and tries again after the next wait.
                    m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                            "OnRun: Main thread exception: " + ex);
                }
            }
        }

        /// <summary>
        /// Stops the background thread only on managed disposal, before the base class releases its
        /// own resources.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            if (canDisposeManagedResources)
            {
                StopRunning();
            }
            base.Dispose(canDisposeManagedResources);
        }

        /// <summary>
        /// Start the client.
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="hasGui">Whether the app has GUI and should be tested for responsiveness</param>
        /// <param name="closeHandler">Action to be taken when a CLOSE is requested from the client</param>
        /// <param name="beginCloseHandler">
        /// Action to be taken when a BEGIN-CLOSE is requested from the client
        /// </param>
        public void Load(string appName, bool hasGui, Action closeHandler, Action beginCloseHandler)
        {
            // Call once at startup, before any progress or request that needs our id; until then
            // OurAppId is null and those sends are skipped with error traces.
            OurAppId = appName;
            m_HasGui = hasGui;
            m_OnClose = closeHandler;
            m_OnBeginClose = beginCloseHandler;

            // Starts the thread whose body is OnRun, so pings begin after the first 3000 ms wait.
            StartRunning("System Start Sequencer Client");
        }

        /// <summary>
        /// Runs when the Windows session ends and writes a stack dump of all threads to the trace
        /// log. m_DumpingStack guards against a second dump starting while one is in progress, and
        /// OnClose waits on that flag.
        /// </summary>
        private void OnSessionEnding(object sender, SessionEndingEventArgs e)
        {
            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "Got session ending event.");

            // make sure this only gets executed once - there is an exception being thrown if DumpStack() is called twice
            if (!m_DumpingStack)
            {
                // Set before the dump and cleared in finally, so a later session-ending event can
                // dump again once this one has finished.
                m_DumpingStack = true;

                try
                {
                    m_TraceSource.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT SYSTEM SHUTDOWN BEGINS.. ####");
                    ListThreads.ShowStackdump();
                    m_TraceSource.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT SYSTEM SHUTDOWN COMPLETE ####");
                }
                catch(Exception ex)
                {
                    m_TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to dump stack because {0}", ex);
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                    m_DumpingStack = false;
                }
            }
        }

        /// <summary>
        /// Blocks the caller until m_DumpingStack clears or STACK_DUMP_TIME runs out, whichever
        /// comes first. The first 100 ms sleep always happens, so the wait lasts from about 0.1 s
        /// up to a little over 5.1 s.
        /// </summary>
        private void WaitOnStackDump()
        {
            Thread.Sleep(100);
            // Don't wait forever, give up after 5 seconds
            int endTickCount = Environment.TickCount + STACK_DUMP_TIME;

            // The deadline comes from Environment.TickCount plus 5000 ms and the flag is polled
            // every 100 ms; if a dump is still running at the deadline, the caller goes on anyway.
            while (m_DumpingStack && Environment.TickCount < endTickCount)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Service callback asking the app to close. It marks exit as requested, so later
        /// RequestExit calls send nothing, and waits for any running stack dump before invoking the
        /// handler passed to Load.
        /// </summary>
        private void OnClose()
        {
            m_ExitRequested = true;
            WaitOnStackDump();
            m_OnClose?.Invoke();
        }

        /// <summary>
        /// Service callback asking for a stack dump. A request while a dump is running is ignored.
        /// The service is told that dumping starts, and the dump itself runs on a pool task so the
        /// callback returns at once.
        /// </summary>
        private void OnPrintStacktraceToLogfile()
        {
            if (!m_DumpingStack)
            {
                // The "dumping true" notice is queued before the dump task, but both go to
                // separate pool tasks, so the order in which they run is not fixed here.
                InformStackDumping(true);
                m_DumpingStack = true;
                Task.Run(() => DumpStackToLogFile());
            }
        }

        /// <summary>
        /// Service callback that starts the close phase. Repeats are ignored, and it first waits
        /// for any stack dump. With a begin-close handler it sends 0% and lets the app report
        /// further progress; without one it reports 100% at once.
        /// </summary>
        private void OnBeginClose()
        {
            if (m_CloseBegun)
            {
                return;
            }

            // m_CloseBegun is set only after the wait, because OnCloseProgress drops everything
            // until this flag is true.
            WaitOnStackDump();
            m_CloseBegun = true;

            if (m_OnBeginClose != null)
            {
                // 0 is queued before the app's handler runs, so progress the handler reports
                // starts above that floor.
                OnCloseProgress(0);
                m_OnBeginClose();
            }
            else
            {
                // With no begin-close handler there is nothing to wait for, so close is reported
                // as complete at once.
                OnCloseProgress(100);
            }
        }

        /// <summary>
        /// Used both as the service's total-progress callback and as the local fallback when the
        /// app was not started by the sequencer.
        /// </summary>
        private void OnTotalStartProgress(int startupPercent)
        {
            TotalStartupProgressPercent = startupPercent;
            TotalStartProgressChanged?.Invoke(this, new TotalStartProgressEventArgs(startupPercent));
        }

        private void OnDetailedProgress(DetailedProgressEventArgs e)
        {
            DetailedProgressReceived?.Invoke(this, e);
        }

        /// <summary>
        /// This and the handlers beside it only raise the matching public event on the thread the
        /// callback arrived on; with no subscribers nothing happens.
        /// </summary>
        private void OnBringToFrontRequest()
        {
            BringToFrontRequestReceived?.Invoke(this, EventArgs.Empty);
        }

        private void OnResetWindowAttributesRequest()
        {
            ResetWindowAttributesRequestReceived?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Posted to the WPF dispatcher by OnRun; it runs only if the UI thread is free to process
        /// queued work, which is what makes it a responsiveness check.
        /// </summary>
        private void OnGuiCheckin()
        {
            m_GuiResponding = true;
        }

        /// <summary>
        /// Register the diagnostic terminal commands
        /// </summary>
        private void AddDiagnosticCommands()
        {
            // Builds the "StartSequencer" command level; each command calls back into this
            // instance, and those that take an app id use the same argument name "appid".
            CmdLevel ssc = new CmdLevel("StartSequencer", "Start Sequencer Diagnostics");
            ssc.AddCmd(new Cmd("STop", "Stop sending ping messages to SSS server.", CmdStopPings));
            ssc.AddCmd(new Cmd("StopGui", "Stop sending ping messages to SSS server.", CmdStopGuiPings));
            ssc.AddCmd(new Cmd("Show", "Show some useful info.", CmdShowProcess));
            ssc.AddCmd(new Cmd("RequestRestart",
                               "Request that the SSS restart the app with the given ID",
                               CmdRequestRestartProcess,
                               new MandatoryArgument("appid",
                                                     "Application ID, something like CLive.FrontPanel perhaps. Case sensitive.")));

            ssc.AddCmd(new Cmd("CTest", "Test the close percent function by sending a close percentage to the SSS", CmdCtest));

            ssc.AddCmd(new Cmd("RequestGCDump",
                "Request a GC Dump for the app with the given ID",
                CmdRequestGcDump,
                new MandatoryArgument("appid",
                    "Application ID, something like CLive.FrontPanel perhaps. Case sensitive.")));

            ssc.AddCmd(new Cmd("RequestFullMemoryDump",
            "Request a full memory dump for the app with the given ID",
            CmdRequestFullMemoryDump,
            new MandatoryArgument("appid",
                "Application ID, something like CLive.FrontPanel perhaps. Case sensitive.")));

            ssc.AddCmd(new Cmd("RequestStackDump",
                "Request a StackDump of all apps.",
                CmdRequestStackDump));

            ssc.AddCmd(new Cmd("FlagError",
                "Test FlagError by sending string of our choice",
                CmdFlagError,
                new MandatoryArgument("errorstring", "An error string of our choice")));

            // The level is registered with the interpreter singleton here, and three more commands
            // are added to the same level object after this line.
            Singleton<Interp>.Instance.AddCmd(ssc);

            ssc.AddCmd(new Cmd("StartApp", "<appId> Request that the SSS start the app with the given ID",
                                        CmdStartAppProcess,
                                        new MandatoryArgument("appid",
                                                              "App ID of the app to start")));
            ssc.AddCmd(new Cmd("STopApp", "<appId> Request that the SSS stop the app with the given ID",
                                        CmdStopAppProcess,
                                        new MandatoryArgument("appid", "App ID of the app to stop")));
            ssc.AddCmd( new Cmd("BringToFront", "<AppId> Request that the SSS brings the app with the given ID to the front", CmdBringAppToFrontProcess,
                                    new MandatoryArgument("appid", "App ID of the app to bring to the front"))); 
        }

        /// <summary>
        /// Terminal command; when no app id was given it prints a hint to the console and sends
        /// nothing.
        /// </summary>
        private void CmdBringAppToFrontProcess(UserArgumentValues userArgumentValues)
        {
            string appId;

            if (userArgumentValues.GetValueForArgument("appid", out appId))
            {
                BringAppToFront(appId);
            }
            else
            {
                Console.WriteLine("You must provide an app ID.");
            }
        }

        /// <summary>
        /// Request the SSS to stop another app (which it does not monitor)
        /// </summary>
        /// <param name="userArgumentValues"></param>
        private void CmdStopAppProcess(UserArgumentValues userArgumentValues)
        {
            string appId;

            if (userArgumentValues.GetValueForArgument("appid", out appId))
            {
                StopApp(appId);
            }
            else
            {
                Console.WriteLine("You must provide an app ID.");
            }
        }

        /// <summary>
        /// Request the SSS to start another app (which it does not monitor)
        /// </summary>
        /// <param name="userArgumentValues"></param>
        private void CmdStartAppProcess(UserArgumentValues userArgumentValues)
        {
            string appId;

            if (userArgumentValues.GetValueForArgument("appid", out appId))
            {
                // The terminal form always starts the app with an empty argument list.
                StartApp(appId, new List<CommandLineArgAndActionPair>());
            }
            else
            {
                Console.WriteLine("You must provide an app ID.");
            }
        }

        private void CmdFlagError(UserArgumentValues userArgumentValues)
        {
            string errorstring;

            // The result of the lookup is ignored; a missing string leaves errorstring null, and
            // an Exception built with a null message falls back to the default message text.
            userArgumentValues.GetValueForArgument("errorstring", out errorstring);
            Instance.FlagError(new Exception(errorstring));
        }

        /// <summary>
        /// One-way switch: no command turns pings back on.
        /// </summary>
        private void CmdStopPings()
        {
            m_StopPings = true;
        }

        private void CmdStopGuiPings()
        {
            m_StopGuiPings = true;
        }

        /// <summary>
        /// Sends 44 as a test, which does nothing until a begin-close callback has arrived and
        /// afterwards blocks lower close values.
        /// </summary>
        private void CmdCtest()
        {
            OnCloseProgress(44);
        }

        /// <summary>
        /// Prints the timing constants and the live state that decides pings, GUI checks and
        /// progress sends, all read without the lock.
        /// </summary>
        private void CmdShowProcess()
        {
            Console.WriteLine("Ping interval {0}ms", PING_FREQUENCY);
            Console.WriteLine("Total GuiTestingStartDelay {0}ms", GUI_TESTING_START_DELAY);
            Console.WriteLine("Remaining GUI testing start delay {0}ms", m_GuiTestDelayLeft);
            Console.WriteLine("GUI is responsive {0}", m_GuiResponding);
            Console.WriteLine("Has GUI {0}", m_HasGui);
            Console.WriteLine("Last start progress sent {0}%", m_PercentStart);
            Console.WriteLine("Last close progress sent {0}%", m_PercentClose);
            Console.WriteLine("Dumping stack {0}", m_DumpingStack);
            Console.WriteLine("Stop ping {0}", m_StopPings);
            Console.WriteLine("Stop GUI ping {0}", m_StopGuiPings);
            Console.WriteLine("App name {0}", OurAppId);
        }

        private void CmdRequestRestartProcess(UserArgumentValues userArgumentValues)
        {
            string appId;

            // The result of the lookup is ignored; with no id, appId stays null and
            // InternalRequestRestart traces the empty id and sends nothing.
            userArgumentValues.GetValueForArgument("appid", out appId);
            RequestRestart(appId, "User requested restart from the TERMINAL!");
        }

        private void CmdRequestGcDump(UserArgumentValues userArgumentValues)
        {
            string appId;

            userArgumentValues.GetValueForArgument("appid", out appId);
            // A missing id is handled the same way, and unlike OnHighMemoryUse this path ignores
            // the once-only flag.
            RequestGcDump(appId);
        }

        private void CmdRequestFullMemoryDump(UserArgumentValues userArgumentValues)
        {
            string appId;

            userArgumentValues.GetValueForArgument("appid", out appId);
            RequestFullMemoryDump(appId);
        }

        private void CmdRequestStackDump()
        {
            RequestCompleteStackDump();
        }

        /// <summary> Request a restart of an application </summary>
        private void InternalRequestRestart(string appId, string reason)
        {
            // Runs on a pool thread. Like the other Internal senders below, it traces the request,
            // builds the channel if needed under the lock, checks the target id, sends, and only
            // traces failures.
            m_TraceSource.TraceEvent(TraceEventType.Information, 0,
                                     "RequestRestart: Request restart with AppId \"{0}\" because \"{1}\"", appId,
                                     reason);
            try
            {
                ThreadManager.AddAndSetDebugName("RequestRestart");

                // The lock is held across the WCF call, so a slow service also delays pings and
                // every other request.
                lock (m_HandlerLock)
                {
                    CreateAndOpenClientIfDoesNotExist();
                    if (IsClientValid)
                    {
                        if (!string.IsNullOrWhiteSpace(appId))
                        {
                            m_Client.RequestRestart(appId, reason);
                        }
                        else
                        {
                            m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                     "RequestRestart: attempt to call RequestRestart with empty AppId");
                        }
                    }
                    else
                    {
                        m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                 "RequestRestart: Cannot RequestRestart as client is not created and opened.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failing to send an exit request is not that important, so just trace it out
                m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                         "RequestRestart: error sending restart request: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Unlike the GC dump, this is sent every time it is asked for, whether by memory events or
        /// by the terminal.
        /// </summary>
        private void InternalRequestFullMemoryDump(string appId)
        {
            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "RequestFullMemoryDump: Request full memory dump of AppId \"{0}\"", appId);
            try
            {
                ThreadManager.AddAndSetDebugName("RequestFullMemoryDump");

                lock (m_HandlerLock)
                {
                    CreateAndOpenClientIfDoesNotExist();
                    if (IsClientValid)
                    {
                        if (!string.IsNullOrWhiteSpace(appId))
                        {
                            m_Client.RequestFullMemoryDump(appId);
                        }
                        else
                        {
                            m_TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestFullMemoryDump: attempt to call RequestFullMemoryDump with empty AppId");
                        }
                    }
                    else
                    {
                        m_TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestFullMemoryDump: Cannot RequestFullMemoryDump as client is not created and opened.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failing to send a ping is not that important, so just trace it out
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestFullMemoryDump: error sending full memory dump request: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The same pattern as the full dump; OnHighMemoryUse is what limits the automatic requests
        /// to one.
        /// </summary>
        private void InternalRequestGcDump(string appId)
        {
            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "RequestGcDump: Request GC dump of AppId \"{0}\"", appId);
            try
            {
                ThreadManager.AddAndSetDebugName("RequestGcDump");

                lock (m_HandlerLock)
                {
                    CreateAndOpenClientIfDoesNotExist();
                    if (IsClientValid)
                    {
                        if (!string.IsNullOrWhiteSpace(appId))
                        {
                            m_Client.RequestGcDump(appId);
                        }
                        else
                        {
                            m_TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: attempt to call RequestGcDump with empty AppId");
                        }
                    }
                    else
                    {
                        m_TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: Cannot RequestGcDump as client is not created and opened.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failing to send a ping is not that important, so just trace it out
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: error sending GC dump request: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Sends a reset request for the target app, naming ourselves as the requester; only the
        /// target is checked for being blank.
        /// </summary>
        private void InternalResetWindowAttributes(string targetedAppId)
        {
            m_TraceSource.TraceEvent( TraceEventType.Information, 0, "ResetWindowAttributes: Request the app " + targetedAppId + " reset it's window attributes.");
            try
            {
                ThreadManager.AddAndSetDebugName("ResetWindowAttributes");

                lock (m_HandlerLock)
                {
                    CreateAndOpenClientIfDoesNotExist();
                    if (IsClientValid)
                    {
                        if (!string.IsNullOrWhiteSpace(targetedAppId))
                        {
                            // OurAppId is sent even if it is still null, because only the target
                            // id is checked above.
                            m_Client.ResetWindowAttributes(OurAppId, targetedAppId);
                        }
                        else
                        {
                            m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                     "ResetWindowAttributes: Attempt to call ResetWindowAttributes with empty " + targetedAppId);
                        }
                    }
                    else
                    {
                        m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                 "ResetWindowAttributes: Cannot call ResetWindowAttributes as client is not created and opened.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failing to send an exit request is not that important, so just trace it out
                m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                         "ResetWindowAttributes: " + string.Format("Error sending {0} request: {1}", "ResetWindowAttributes", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Runs on a pool thread; the target is checked for blank, our own id is sent without a
        /// check, and the launch argument list is sent as it is when the task runs.
        /// </summary>
        private void InternalStartApp(string appIdToStart, List<CommandLineArgAndActionPair> launchArgs)
        {
            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "StartApp: Request start of app with AppId \"" + appIdToStart + "\"");
            try
            {
                ThreadManager.AddAndSetDebugName("StartApp");

                lock ( m_HandlerLock )
                {
                    CreateAndOpenClientIfDoesNotExist();
                    if ( IsClientValid )
                    {
                        if ( !string.IsNullOrWhiteSpace(appIdToStart) )
                        {
                            m_Client.StartApp(OurAppId, appIdToStart, launchArgs);
                        }
                        else
                        {
                            m_TraceSource.TraceEvent(TraceEventType.Error, 0, 
                                                     "StartApp: attempt to call StartApp with empty AppId");
                        }
                    }
                    else
                    {
                        m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                 "StartApp: Cannot start app as client is not created and opened.");
                    }
                }
            }
            catch ( Exception ex )
            {
                // Failing to send an start app request is not that important, so just trace it out
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "StartApp: error sending app start request: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Same pattern as InternalStartApp: our id goes as the requester, and only the target id
        /// is checked.
        /// </summary>
        private void InternalStopApp(string appIdToStop)
        {
            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "StopApp: Request stop of app with AppId \"" + appIdToStop + "\"");
            try
            {
                ThreadManager.AddAndSetDebugName("StopApp");

                lock (m_HandlerLock)
                {
                    CreateAndOpenClientIfDoesNotExist();
                    if (IsClientValid)
                    {
                        if (!string.IsNullOrWhiteSpace(appIdToStop))
                        {
                            m_Client.StopApp(OurAppId, appIdToStop);
                        }
                        else
                        {
                            m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                     "StopApp: attempt to call StopApp with empty AppId");
                        }
                    }
                    else
                    {
                        m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                 "StopApp: Cannot stop app as client is not created and opened.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failing to send a stop app request is not that important, so just trace it out
                m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                         "StopApp: error sending app stop request: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Same pattern again, for a bring-to-front request sent to the target app through the
        /// service.
        /// </summary>
        private void InternalBringAppToFront(string appIdToBringToFront)
        {
            m_TraceSource.TraceEvent( TraceEventType.Information, 0, "BringAppToFront: Request bring-to-front of app with AppId \"" + appIdToBringToFront + "\"");                
            try
            {
                ThreadManager.AddAndSetDebugName("BringAppToFront");

                lock (m_HandlerLock)
                {
                    CreateAndOpenClientIfDoesNotExist();
                    if (IsClientValid)
                    {
                        if (!string.IsNullOrWhiteSpace(appIdToBringToFront))
                        {
                            m_Client.BringAppToFront(OurAppId, appIdToBringToFront);
                        }
                        else
                        {
                            m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                     "BringAppToFront: attempt to call BringAppToFront with empty AppId");
                        }
                    }
                    else
                    {
                        m_TraceSource.TraceEvent(TraceEventType.Error, 0, "BringAppToFront: Cannot request bring app to front as client is not created and opened.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failing to send an bring-to-front request is not that important, so just trace it out
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "BringAppToFront: error sending app bring to front request: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Asks the service to apply the given action to one command line argument of the target
        /// app; only that app id is checked.
        /// </summary>
        private void InternalModifyAppCommandLineArg(string appId, string commandLineArg,
                                                     CommandLineArgAction commandLineArgActionToTake)
        {
            m_TraceSource.TraceEvent( TraceEventType.Information, 0, "ModifyAppCommandLineArg: Request app '" + appId + "' take the action '" + commandLineArgActionToTake + "' on the command line arg '" + commandLineArg + "'");
            try
            {
                ThreadManager.AddAndSetDebugName("ModifyAppCommandLineArg");

                lock (m_HandlerLock)
                {
                    CreateAndOpenClientIfDoesNotExist();
                    if (IsClientValid)
                    {
                        if(!string.IsNullOrWhiteSpace(appId))
                        {
                            m_Client.ModifyAppCommandLineArg(OurAppId, appId, commandLineArg, commandLineArgActionToTake);
                        }
                        else
                        {
                            m_TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                     "ModifyAppCommandLineArg: attempt to call ModifyAppCommandLineArg with empty AppId");
                        }
                    }
                    else
                    {
                        m_TraceSource.TraceEvent(TraceEventType.Error, 0, "ModifyAppCommandLineArg: Cannot request ModifyAppCommandLineArg as client is not created and opened.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failing to send a ping is not that important, so just trace it out
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "ModifyAppCommandLineArg: error sending ModifyAppCommandLineArg request: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Sends our dumping state without checking OurAppId, so the notice also goes out before
        /// Load, with a null id.
        /// </summary>
        private void InternalInformStackDumping(bool canStackDump)
        {
            m_TraceSource.TraceEvent( TraceEventType.Information, 0, string.Format("InformStackDumping: Inform SSS that we are stack dumping {0}", canStackDump));
            try
            {
                ThreadManager.AddAndSetDebugName("InformStackDumping");

                lock (m_HandlerLock)
                {
                    CreateAndOpenClientIfDoesNotExist();
                    if (IsClientValid)
                    {
                        m_Client.InformStackDumping(OurAppId, canStackDump);
                    }
                    else
                    {
                        m_TraceSource.TraceEvent(TraceEventType.Error, 0, "InformStackDumping: Cannot inform SSS about dumping as client is not created and opened.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failing to send a ping is not that important, so just trace it out
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "InformStackDumping: Error sending dumping status: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Task body for a sequencer-requested dump. The finally block clears m_DumpingStack and
        /// then reports false, so both happen even when the dump throws.
        /// </summary>
        private void DumpStackToLogFile()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("OnPrintStacktraceToLogfile");

                m_TraceSource.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT REQUEST OF THE SYSTEM START SEQUENCER BEGINS.. ####");
                ListThreads.ShowStackdump();
                m_TraceSource.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT REQUEST OF THE SYSTEM START SEQUENCER COMPLETE ####");
            }
            catch (Exception ex)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to dump stack because {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
                // Cleared before the false notice is queued, so a new dump request can start even
                // before the service hears this one ended.
                m_DumpingStack = false;
                InformStackDumping(false);
            }
        }

        /// <summary>
        /// Interval in milliseconds between pass of the ping loop, which is also the step the GUI
        /// start delay counts down by.
        /// </summary>
        private const int PING_FREQUENCY = 3000;
        /// <summary>
        /// Milliseconds before the first GUI check: 120000 / 3000 gives 40 passes of countdown.
        /// </summary>
        private const int GUI_TESTING_START_DELAY = 120000;
        /// <summary>
        /// Milliseconds WaitOnStackDump waits at most for a running stack dump before close
        /// handling goes on.
        /// </summary>
        private const int STACK_DUMP_TIME = 5000;

        /// <summary>
        /// Set once in the constructor and reused in every new duplex factory, so callbacks reach
        /// this object across channel rebuilds.
        /// </summary>
        private readonly ISystemStartSequencerCallback m_CallbackHandler;
        /// <summary>
        /// Null until first needed, and cleared after a fault or abort; all reads and writes are
        /// meant to happen under m_HandlerLock.
        /// </summary>
        private ISystemStartSequencer m_Client;
        /// <summary>
        /// Kept only so the factory for a dropped channel can be aborted when the next one is
        /// built.
        /// </summary>
        private DuplexChannelFactory<ISystemStartSequencer> m_Factory;
        /// <summary>
        /// Set by Load; only when true does the ping loop check GUI responsiveness.
        /// </summary>
        private bool m_HasGui = false;
        private Action m_OnClose;
        private Action m_OnBeginClose;
        /// <summary>
        /// Tail of the chain of start progress sends; every new value is queued as a continuation
        /// of it.
        /// </summary>
        private Task m_StartProgress;
        private Task m_CloseProgress;
        /// <summary>
        /// Highest start percent accepted so far; starts at 0, which also makes negative values
        /// fail.
        /// </summary>
        private int m_PercentStart;
        /// <summary>
        /// Set while a stack dump runs. OnClose and OnBeginClose wait on it, and new dump requests
        /// are ignored while it is set.
        /// </summary>
        private bool m_DumpingStack;

        /// <summary>
        /// Highest close percent accepted so far; starts at 0 and is checked the same way as the
        /// start value.
        /// </summary>
        private int m_PercentClose;
        /// <summary>
        /// Guards m_Client and m_Factory and serialises every call over the channel, from the ping
        /// loop, the pool tasks and the synchronous requests.
        /// </summary>
        private readonly object m_HandlerLock = new object();

        /// <summary>
        /// Counts down by PING_FREQUENCY in each valid loop pass until GUI checks begin, and keeps
        /// going below zero while a check is pending.
        /// </summary>
        private int m_GuiTestDelayLeft = GUI_TESTING_START_DELAY;
        /// <summary>
        /// True while the last posted check has come back; GUI pings are sent only while it is
        /// true.
        /// </summary>
        private bool m_GuiResponding = true;

        /// <summary>
        /// Set by the close callback; it makes RequestExit a no-op from then on.
        /// </summary>
        private bool m_ExitRequested;
        /// <summary>
        /// This and the next flag are set only by diagnostic commands and never cleared.
        /// </summary>
        private bool m_StopPings;
        private bool m_StopGuiPings;
        /// <summary>
        /// Limits OnHighMemoryUse to one GC dump request per process.
        /// </summary>
        private bool m_RequestedGcDump;
        /// <summary>
        /// Set by the first begin-close callback; it lets close progress through and makes later
        /// begin-close callbacks return at once.
        /// </summary>
        private bool m_CloseBegun;


        #region Singleton instance creator
        /// <summary>
        /// The factory runs only on the first read of Instance, after all static initializers, so
        /// m_TraceSource declared below is already set when the constructor traces.
        /// </summary>
        private static readonly Lazy<SystemStartSequencerClient> Singleton =
            new Lazy<SystemStartSequencerClient>(() => new SystemStartSequencerClient());

        /// <summary>
        /// One static trace source for all messages of this client, set to Information level.
        /// </summary>
        private static readonly SeverityTraceSource m_TraceSource = new SeverityTraceSource("SystemStartSequencerClient", SourceLevels.Information);
        #endregion
    }
}
