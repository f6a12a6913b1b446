namespace PRIRORA.Assigner
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    using PRIRORA.AssignerLib;
    using PRIRORA.CmdInterp;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Stores and manages the assigner controls for the local process.
    /// </summary>
    internal class ServerDesignerDatabaseEditor
    {
        #region Private Fields

        /// <summary>
        /// The lowest function handle.
        /// </summary>
        private const int FirstFunctionHandle = 1;

        /// <summary>
        /// The time in ms to wait for all proxy controls to be recreated.
        /// </summary>
        private const int CreateProxyControlTimeout = 30000;

        /// <summary>
        /// The interval in ms between expiry checks.
        /// </summary>
        private const int ExpiryTimerPeriod = 10000;

        /// <summary>
        /// The delay in ms before the first expiry check.
        /// </summary>
        private const int InitialExpiryTimerDelay = 60000;

        /// <summary>
        /// The time in ms a proxy function waits before it is expired.
        /// </summary>
        private const int ExpiryTimeout = 10000;

        /// <summary>
        /// Used to synchronise access to the proxy functions.
        /// </summary>
        private readonly object proxyFunctionsLock = new object();

        /// <summary>
        /// The proxy functions.
        /// </summary>
        private readonly List<MethodQueueDatabaseEditor> proxyFunctions = new List<MethodQueueDatabaseEditor>();

        /// <summary>
        /// The proxy function dictionary.
        /// </summary>
        private readonly Dictionary<ulong, MethodQueueDatabaseEditor> proxyFunctionDictionary = new Dictionary<ulong, MethodQueueDatabaseEditor>();

        /// <summary>
        /// The list of indices into proxyFunctions. Used to avoid lots of holes in the list.
        /// </summary>
        private readonly Queue<int> holeIndices = new Queue<int>();

        /// <summary>
        /// The remote assignments.
        /// </summary>
        private readonly Dictionary<ulong, RemoteAssignment> remoteAssignments = new Dictionary<ulong, RemoteAssignment>();

        /// <summary>
        /// The expiry list.
        /// </summary>
        private readonly Queue<ExpiryCandidate> expiringFunctions = new Queue<ExpiryCandidate>();

        /// <summary>
        /// The map of functions to expire.
        /// </summary>
        private readonly Dictionary<ulong, ExpiryCandidate> considerForExpiry = new Dictionary<ulong, ExpiryCandidate>();

        /// <summary>
        /// Used to synchronise access to the expiry thread start.
        /// </summary>
        private readonly object expiryThreadLock = new object();

        /// <summary>
        /// The client for server location.
        /// </summary>
        private readonly AssignerClient assignerClient;

        /// <summary>
        /// The timer which times point where we might want to expire a proxy function.
        /// </summary>
        private readonly Timer expiryTimer;

        /// <summary>
        /// Ticks spent waiting for remote find response.
        /// </summary>
        private long remoteFindTicks;

        /// <summary>
        /// Ticks spent waiting for a local find response.
        /// </summary>
        private long localFindTicks;

        /// <summary>
        /// Number of remote finds started.
        /// </summary>
        private int remoteFindCount;

        /// <summary>
        /// Number of local finds completed.
        /// </summary>
        private int localFindCount;

        /// <summary>
        /// The thread which moves proxy functions which should be expired to the expiry list.
        /// </summary>
        private Thread expiryThread;

        /// <summary>
        /// True while function expiry is suspended.
        /// </summary>
        private bool expirySuspended;

        /// <summary>
        /// Count of total number of expires.
        /// </summary>
        private int totalExpiries;

        /// <summary>
        /// The count of expires for which we have received replies.
        /// </summary>
        private int totalExpiryReplies;

        /// <summary>
        /// The trace source.
        /// </summary>
        private static SeverityTraceSource traceSource;
        
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerDesignerDatabaseEditor"/> class.
        /// </summary>
        /// <param name="client">
        /// The assigner client.
        /// </param>
        /// <param name="source">
        /// The trace source.
        /// </param>
        /// <param name="diagnostics">
        /// The command level to which the diagnostic commands are added.
        /// </param>
        public ServerDesignerDatabaseEditor(AssignerClient client, SeverityTraceSource source, CmdLevel diagnostics)
        {
            assignerClient = client;
            traceSource = source;

            // First expiry check after the initial delay
            expiryTimer = new Timer(ExpireTimerCallback, this, InitialExpiryTimerDelay, -1);

            // Register the users for this object
            RegisterCommands(diagnostics);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the assigner client.
        /// </summary>
        internal AssignerClient GeneratePage
        {
            get
            {
                return assignerClient;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Return the number of unassigned proxy functions.
        /// </summary>
        /// <returns> The <see cref="int"/>. </returns>
        private int CountUnassignedFunctions()
        {
            lock (proxyFunctionsLock)
            {
                // Null slots are holes left by expired functions and are not counted.
                return proxyFunctions.Count(function => function != null && function.NavigateStore == (int)AssignerLibSettings.AssignmentState.Unassigned);
            }
        }

        /// <summary>
        /// Disable the server input timeout.
        /// </summary>
        public void ListAspect()
        {
            assignerClient.DisableInputtimout();
        }

        /// <summary>
        /// Enable the server input timeout.
        /// </summary>
        public void RegisterLine()
        {
            assignerClient.EnableInputTimoutAfterDelay();
        }

        /// <summary>
        /// Finds a new or existing proxy function for a given function identity.
        /// </summary>
        /// <param name="id"> The function identity. </param>
        /// <returns> The <see cref="MethodQueueDatabaseEditor"/>. </returns>
        public MethodQueueDatabaseEditor GenerateProject(FunctionId id)
        {
            // Timing covers the lock wait, so contention shows up in the local find average as
            // well.
            Stopwatch sw = Stopwatch.StartNew();
            MethodQueueDatabaseEditor functionResult;
            int index;

            // This function is called from the HandleAddRemote thread so cannot call the server to find the function because that causes a deadlock.
            lock (proxyFunctionsLock)
            {
                proxyFunctionDictionary.TryGetValue(id.HashU64, out functionResult);
                if (functionResult != null)
                {
                    sw.Stop();
                    Interlocked.Add(ref localFindTicks, sw.ElapsedTicks);
                    Interlocked.Increment(ref localFindCount);
                    return functionResult;
                }

                bool reuseExisting = false;
                if (holeIndices.Count == 0)
                {
                    // Function handles are one-based: slot 0 holds handle 1, so a new function
                    // appended to a list of 3 gets handle 4. The rest of the class relies on the
                    // rule that handle equals slot plus one.
                    index = proxyFunctions.Count + 1;
                }
                else
                {
                    // The hole queue stores zero-based slots, so add one to get the handle. A
                    // reused slot still holds null, set when its function expired.
                    index = holeIndices.Dequeue() + 1;
                    reuseExisting = true;
                }

                functionResult = new MethodQueueDatabaseEditor(id, index, this);

                if (reuseExisting)
                {
                    proxyFunctions[index - 1] = functionResult;
                }
                else
                {
                    proxyFunctions.Add(functionResult);
                }

                // Dictionary.Add throws on a duplicate key. This cannot happen here because the
                // lookup above ran under the same lock.
                proxyFunctionDictionary.Add(id.HashU64, functionResult);
            }

            // The server call is made after the lock is released, so other finds are not held up
            // by a remote round trip. The function is already published, so a concurrent find for
            // the same id returns it before its control exists.
            try
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "FindServerFunction: calling CreateProxyControl");

                // Create the control in the server.
                assignerClient.CreateProxyControlBatch(index, id);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "FindServerFunction: failed calling CreateProxy: {0}.", e.Message);
            }

            sw.Stop();
            Interlocked.Add(ref remoteFindTicks, sw.ElapsedTicks);
            Interlocked.Increment(ref remoteFindCount);
            return functionResult;
        }

        /// <summary>
        /// Converts an assigner client request dictated by the client into an assigner server request.
        /// </summary>
        /// <param name="controlId">
        /// The control that is wishes to be assigned.
        /// </param>
        /// <param name="functionId">
        /// The function to be assigned to.
        /// </param>
        /// <param name="functionLocation">
        /// The location of the function to be assigned to.
        /// </param>
        internal void ToggleCommand(ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
        {
            // We remake these on change of our connection and so need to ensure the server knows about them.
            lock (remoteAssignments)
            {
                RemoteAssignment ra;
                // Assignments are keyed by control, so a later assignment of the same control
                // replaces the earlier one. Only the latest is replayed on reconnect.
                if (remoteAssignments.TryGetValue(controlId.HashU64, out ra))
                {
                    ra.FunctionId = functionId;
                    ra.FunctionLocation = functionLocation;
                }
                else
                {
                    remoteAssignments.Add(controlId.HashU64, new RemoteAssignment(controlId, functionId, functionLocation));
                }
            }

            // Send the request to the server.
            assignerClient.MakeAssignmentBatch(functionId, functionLocation, controlId);
        }
        
        /// <summary>
        /// Given a proxy function handle find the associated function.
        /// </summary>
        /// <param name="functionHandle">
        /// The function handle (this is the control handle).
        /// </param>
        /// <returns>
        /// The function with the corresponding <paramref name="functionHandle"/>. Or null if there is no function corresponding to the handle.
        /// </returns>
        internal MethodQueueDatabaseEditor RemovePartition(int functionHandle)
        {
            MethodQueueDatabaseEditor function = null;
            lock (proxyFunctionsLock)
            {
                // Valid handles run from 1 to the list length. Anything else, or a hole, is logged
                // and gives null.
                if (functionHandle >= 1 && functionHandle <= proxyFunctions.Count)
                {
                    if (proxyFunctions[functionHandle - 1] != null)
                    {
                        function = proxyFunctions[functionHandle - 1];
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "FindServerProxyFunction: Function for functionHandle {0} was NULL.", functionHandle);
                    }
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "FindServerProxyFunction: Called with out-of-range functionHandle {0} proxy list length is {1}", functionHandle, proxyFunctions.Count);
                }
            }

            return function;
        }

        /// <summary>
        /// Clean up all the structures which have data in them related to control handles which might no longer be valid following a server connection.
        /// These are size maps indexed by control handle and some members which contain control handles.
        /// </summary>
        /// <param name="waitForCompletion">
        /// True to wait until all the proxy controls for all proxy functions have returned from the server having recreated their proxy controls.
        ///  This allows preventing a race condition where the user issues an assignment to a proxy function for which no proxy control has yet been created in the server.
        /// </param>
        internal void EnableDeployment(bool waitForCompletion)
        {
            try
            {
                // Stop function expiry. We are about to clear out expired proxy functions stored in the structures anyway.
                lock (expiryThreadLock)
                {
                    expirySuspended = true;
                }
                // Setting the flag stops the timer from starting a new pass. This loop then waits,
                // polling every 100 ms, for a pass already running to finish, so the structures
                // below are not changed underneath it.
                while (expiryThread != null)
                {
                    Thread.Sleep(100);
                }

                // Purging with waitForCompletion removes unassigned functions and renumbers the
                // survivors. Handles are then cleared on the compacted list.
                if (waitForCompletion)
                {
                    // We are about to clear out all the control handles, so ensure that all the proxy controls in the server have been put back before doing so.
                    PurgeProxyFunctionsWithNoControls();
                }

                lock (proxyFunctionsLock)
                {
                    // Clear all the control handles
                    foreach (MethodQueueDatabaseEditor proxyFunction in proxyFunctions)
                    {
                        // Null entries are holes left by expired functions.
                        proxyFunction?.CloneServer();
                    }
                }

                // Candidates and expiring entries refer to control handles that were just cleared,
                // so they are dropped. Otherwise a later pass would expire with stale handles.
                lock (considerForExpiry)
                {
                    // Clear entries we thought we were about to expire because we no longer know where the proxy functions are.
                    considerForExpiry.Clear();
                }

                lock (expiringFunctions)
                {
                    expiringFunctions.Clear();
                }
            }
            catch (Exception e)
            {
                // Not much we can do here.
                traceSource.TraceEvent(TraceEventType.Error, 0, "ClearControlHandlesForAllFunctions: Got exception {0}", e);
            }
            finally
            {
                // Restart function expiry.
                expirySuspended = false;
            }
        }

        /// <summary>
        /// Discard proxy functions which have no control handle because they were unused on a find request.
        /// </summary>
        private void PurgeProxyFunctionsWithNoControls()
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "PurgeProxyFunctionsWithNoControls: Purging functions without controls...");

            int removedFromDictionaryCount = 0;
            int removedFromListCount;

            lock (proxyFunctionsLock)
            {
                // Remove from the list.
                removedFromListCount = proxyFunctions.RemoveAll(function => function == null || function.NavigateStore == (int)AssignerLibSettings.AssignmentState.Unassigned);

                // Remove unassigned proxy functions from the dictionary
                foreach (KeyValuePair<ulong, MethodQueueDatabaseEditor> kvp in proxyFunctionDictionary.Where(kvp => kvp.Value.NavigateStore == (int)AssignerLibSettings.AssignmentState.Unassigned).ToList())
                {
                    removedFromDictionaryCount++;
                    proxyFunctionDictionary.Remove(kvp.Key);
                }

                // Re-align the proxy functions based on what is left (they may no longer be aligned due to above.)
                for (int index = 0; index < proxyFunctions.Count; index++)
                {
                    // A function's handle is always its zero-based slot plus one. This must be
                    // restored for every survivor, or RemovePartition and CleanLine would index
                    // the wrong function.
                    proxyFunctions[index].DisableDevice(index + 1);
                }

                // Empty the holes queue because the holes no longer exist.
                holeIndices.Clear();
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "PurgeProxyFunctionsWithNoControls: Removed {0} from list {1} from dictionary.", removedFromListCount, removedFromDictionaryCount);
        }

        /// <summary>
        /// Recreates proxy controls in the server for all proxy functions in this process to the server. Typically called on reconnect when a server has a new process or when there are many new invalid control handles and a lot of data to be replaced by a central server.
        /// </summary>
        /// <param name="waitForCompletion"> True if the caller should wait for completion otherwise false. </param>
        /// <param name="shouldBeOpen"> True to wait for the proxy controls to connect when waiting for completion. </param>
        /// <param name="reconnected"> The number of reconnected. </param>
        /// <returns> True if the Wcf call succeeded otherwise false. </returns>
        internal bool InsertDomain(bool waitForCompletion, bool shouldBeOpen, out int reconnected)
        {
            int startTick = Environment.TickCount;
            bool wcfCallSucceeded = true;

            try
            {
                // Stop checking for already expired proxy functions while we are recreating them.
                lock (expiryThreadLock)
                {
                    expirySuspended = true;
                }
                // The same wait as in EnableDeployment. No expiry pass may free slots while
                // handles are being recreated.
                while (expiryThread != null)
                {
                    Thread.Sleep(100);
                }

                traceSource.TraceEvent(TraceEventType.Information, 0, "RecreateProxyControlsForAllFunctions: Recreating proxy controls for {0} proxy functions for location {1}", proxyFunctions.Count, assignerClient.ServerLocationFromClient);

                // Copy the function list to avoid locking the function list for too long.
                List<MethodQueueDatabaseEditor> copy;
                lock (proxyFunctionsLock)
                {
                    // The list is copied so the lock is not held across remote calls. Functions
                    // created after this point are not recreated by this pass.
                    copy = new List<MethodQueueDatabaseEditor>(proxyFunctions);
                }

                int count = 0;
                foreach (MethodQueueDatabaseEditor function in copy)
                {
                    if (function != null)
                    {
                        int proxyControlHandle = -1;
                        try
                        {
                            // ShouldTrace is checked first so the message is only built when
                            // warnings are traced. A handle other than -1 here means it was not
                            // cleared beforehand.
                            if (traceSource.Switch.ShouldTrace(TraceEventType.Warning) && function.SortControl != -1)
                            {
                                traceSource.TraceEvent(TraceEventType.Warning, 0, "RecreateProxyControlsForAllFunctions: function {0} at location {1} has unexpectedly valid control handle {2}", function, assignerClient.ServerLocationFromClient, function.SortControl);
                            }

                            // Clear out the proxy control handle.
                            function.CloneServer();

                            // Request a new proxy control from the server.
                            if (waitForCompletion)
                            {
                                assignerClient.CreateProxyControlBatch(function.LoadDrive, new FunctionId(function.Id));

                                // Pause every 100 calls because WCF often gets confused about mutliple calls to the same endpoint waiting for a reply. This also stops us overwhelming remote servers when # proxy functions is huge.
                                if (count++ % 100 == 0)
                                {
                                    Thread.Sleep(20);
                                }
                            }
                            else
                            {
                                // The synchronous call returns the new handle, with -1 meaning
                                // failure. The batched call above returns nothing, and the result
                                // arrives later.
                                proxyControlHandle = assignerClient.CreateProxyControl(function.LoadDrive, new FunctionId(function.Id));
                            }
                        }
                        catch (Exception e)
                        {
                            wcfCallSucceeded = false;
                            traceSource.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForAllFunctions: Encountered exception {0}", e);
                            // The first exception stops the loop. Later functions in the copy keep
                            // their cleared handle and are not requested.
                            break;
                        }

                        if (!waitForCompletion && proxyControlHandle == -1)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForAllFunctions: Failed to recreate proxy control for function {0} at location {1}", function, assignerClient.ServerLocationFromClient);
                        }
                    }
                }

                // Return how many we asked for
                reconnected = copy.Count;

                // The wait is only worthwhile for batched requests. Synchronous ones have already
                // finished, and after a failure, or with nothing sent, it would only run to the
                // timeout.
                if (waitForCompletion && shouldBeOpen && copy.Count > 0 && wcfCallSucceeded)
                {
                    // Wait for all the control handles to be replaced (or timeout)
                    WaitForProxyFunctionsToConnect(copy, CreateProxyControlTimeout, false);
                }
            }
            finally
            {
                // Restart expiry thread.
                expirySuspended = false;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "RecreateProxyControlsForAllFunctions: Recreating proxy controls for all proxy functions for location {0} completed {1} after {2}", assignerClient.ServerLocationFromClient, wcfCallSucceeded ? "OK" : "with WCF exceptions", Environment.TickCount - startTick);

            return wcfCallSucceeded;
        }

        /// <summary>
        /// Waits for as long as it takes for the given collection of proxy functions to have been replaced, up to the given timeout.
        /// </summary>
        /// <param name="functions"> The list of proxy functions to wait for. Note not a copy. </param>
        /// <param name="timeout"> The number of ms to wait before timing out. </param>
        /// <param name="possiblyServerDown"> True if the server connection was down when we waited. In this case it is probably worth waiting longer. </param>
        /// <returns> True if all proxy functions connected otherwise false. </returns>
        private bool WaitForProxyFunctionsToConnect(List<MethodQueueDatabaseEditor> functions, int timeout, bool possiblyServerDown)
        {
            int lastCountNotAligned = 0;
            int startTick = Environment.TickCount;
            int countNotAligned;

            // While there are proxy functions whose proxy control handles have not been revalidated.
            while (Environment.TickCount < startTick + timeout)
            {
                countNotAligned = functions.Count(function => function != null && function.ProcessFunction());

                // When the server may be down, waiting stops as soon as two checks a second apart
                // show the same unaligned count, since no further progress is expected.
                if (countNotAligned == 0 || (countNotAligned == lastCountNotAligned && possiblyServerDown))
                {
                    // Either all the control handles are good enough, or the number not updated has not changed for the last time interval and the server is down anyway, so we cannot wait any longer.
                    break;
                }

                lastCountNotAligned = countNotAligned;

                // Check again every second.
                Thread.Sleep(1000);
            }

            // The count is taken again after the loop, so a timeout that happens after the last
            // sleep still reports the current state.
            countNotAligned = functions.Count(function => function != null && function.ProcessFunction());

            if (countNotAligned > 0)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "WaitForProxyFunctionsToConnect: Failed to reconnect {0} of {1} proxy functions at location {2} after {3}ms.", countNotAligned, functions.Count, assignerClient.ServerLocationFromClient, Environment.TickCount - startTick);
            }

            return countNotAligned == 0;
        }

        /// <summary>
        /// Wait for all the proxy controls to be aligned, up to timeout milliseconds.
        /// </summary>
        /// <param name="timeout">
        /// Timeout in ms.
        /// </param>
        /// <returns>
        /// True if all the proxy functions connected.
        /// </returns>
        public bool DisconnectStream(int timeout)
        {
            List<MethodQueueDatabaseEditor> copy;
            lock (proxyFunctionsLock)
            {
                // The wait works on a snapshot, so functions added during it are not waited for.
                copy = new List<MethodQueueDatabaseEditor>(proxyFunctions);
            }

            return WaitForProxyFunctionsToConnect(copy, timeout, false);
        }

        /// <summary>
        /// Retrieve a single proxy function from the server.
        /// </summary>
        /// <param name="id">
        /// The function identity.
        /// </param>
        internal void DeploySelection(FunctionId id)
        {
            MethodQueueDatabaseEditor proxyFunction;
            lock (proxyFunctionsLock)
            {
                proxyFunctionDictionary.TryGetValue(id.HashU64, out proxyFunction);
            }

            if (proxyFunction != null)
            {
                // The dictionary is keyed only by HashU64. This assert checks that the found
                // function's full identity matches the one asked for.
                PriroraAssert.Assert(proxyFunction.Id.DetailsAreEqual(id), "RecreateProxyControlsForThisFunction: Found the wrong proxy function. Hash collision?");

                if (proxyFunction.SortControl != -1)
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0, "RecreateProxyControlsForThisFunction: Asked to recreate proxy control for a function {0} at location {1} which I already have a control handle for.", proxyFunction, assignerClient.ServerLocationFromClient);
                }

                int proxyControlHandle;
                try
                {
                    // This is a synchronous call. Any exception is treated like a -1 handle and
                    // only logged.
                    proxyControlHandle = assignerClient.CreateProxyControl(proxyFunction.LoadDrive, new FunctionId(proxyFunction.Id));
                }
                catch (Exception)
                {
                    proxyControlHandle = -1;
                }

                if (proxyControlHandle == -1)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForThisFunction: Failed to recreate proxy control for function {0} at location {1}", proxyFunction, assignerClient.ServerLocationFromClient);
                }
            }
        }

        /// <summary>
        /// Look through all the assignments made and replay them to the server. This is required when a previous connection to another server went down so new stale control handles ended up in this process.
        /// </summary>
        internal void OrderEditor()
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for...", assignerClient.ServerLocationFromClient);

            Dictionary<ulong, RemoteAssignment> copyRa;
            lock (remoteAssignments)
            {
                // The map is copied because ToggleCommand takes the remoteAssignments lock and
                // writes to the map. Replaying only updates existing keys, so the copy stays
                // complete.
                copyRa = new Dictionary<ulong, RemoteAssignment>(remoteAssignments);
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "RemakeRemoteAssignments: There are {0} remote assignments for {1}...", copyRa.Count, assignerClient.ServerLocationFromClient);

            foreach (KeyValuePair<ulong, RemoteAssignment> kvp in copyRa)
            {
                // Replaying records the same assignment again and resends it, so the stored map is
                // unchanged.
                ToggleCommand(kvp.Value.ControlId, kvp.Value.FunctionId, kvp.Value.FunctionLocation);
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for completed.", assignerClient.ServerLocationFromClient);
        }

        /// <summary>
        /// Called from expiry thread when the previous timer might have expired proxy functions.
        /// </summary>
        /// <param name="state">Unused</param>
        private void ExpireTimerCallback(object state)
        {
            try
            {
                // Make the thread owned by the thread manager in order to detect deadlock etc.
                ThreadManager.AddAndSetDebugName("ExpireTimerCallback");

                // While expiry is suspended no thread is started. The one-shot timer is only
                // pushed on by ExpiryTimerPeriod, otherwise expiry would stop for good.
                if (!expirySuspended)
                {
                    lock (expiryThreadLock)
                    {
                        // The thread field is checked under expiryThreadLock and cleared only when
                        // CheckExpiry ends, so at most one expiry pass runs at a time.
                        if (expirySuspended)
                        {
                            expiryTimer.Change(ExpiryTimerPeriod, -1);
                        }
                        else if (expiryThread == null)
                        {
                            expiryThread = new Thread(CheckExpiry) { Name = "Proxy Function Expiry", Priority = ThreadPriority.Lowest };
                            ThreadManager.Add(expiryThread);
                            expiryThread.Start();
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "Expire thread already running!");
                        }
                    }
                }
                else
                {
                    expiryTimer.Change(ExpiryTimerPeriod, -1);
                }
            }
            catch (Exception e)
            {
                // Not sure what to do here.
                traceSource.TraceEvent(TraceEventType.Error, 0, "ExpireTimerCallback failed with {0}", e);

                // Terminate the process?
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    // The exception is rethrown only when the process is set to terminate on
                    // unhandled exceptions. Otherwise it is logged and the timer callback returns.
                    throw;
                }
            }
            finally
            {
                // Clear the debug name of the timer thread.
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Add the given function to the list of functions to be expired after its timeout has passed.
        /// </summary>
        /// <param name="function">The proxy function to be considered for expiry.</param>
        public void ViewForm(MethodQueueDatabaseEditor function)
        {
            lock (considerForExpiry)
            {
                // Only functions holding a control handle (-1 means none) are tracked. A function
                // already present keeps its original add time, so repeated calls do not delay its
                // expiry.
                if (function.SortControl != -1 && !considerForExpiry.ContainsKey(function.Id.HashU64))
                {
                    considerForExpiry.Add(function.Id.HashU64, new ExpiryCandidate(function));
                }
            }
        }

        /// <summary>
        /// To be called when the proxy function is used again so that it is no longer considered for expiry.
        /// </summary>
        /// <param name="function">The function to remove from the expiry list.</param>
        public void ReplaceDeployment(MethodQueueDatabaseEditor function)
        {
            lock (considerForExpiry)
            {
                // Removing the entry here makes the AddTicks check in CheckExpiry skip the
                // function if it was about to be expired.
                considerForExpiry.Remove(function.Id.HashU64);
            }
        }

        /// <summary>
        /// Iterate over all proxy functions to find any meeting expiry criteria, mark them and asynchronously expire them.
        /// </summary>
        /// <remarks>
        /// This thread takes a long time to execute whilst holding the lock so we want it to be at lowest priority.
        /// </remarks>
        private void CheckExpiry()
        {
            try
            {
                ThreadManager.Add();

                List<ExpiryCandidate> functionsToExpire = new List<ExpiryCandidate>();
                lock (considerForExpiry)
                {
                    // The candidates are copied with their original AddTicks. This lets the slow
                    // pass below run without holding considerForExpiry, and still detect entries
                    // that changed meanwhile.
                    functionsToExpire.AddRange(considerForExpiry.Select(s => new ExpiryCandidate(s.Value.ProxyFunction) { AddTicks = s.Value.AddTicks }));
                }

                if (functionsToExpire.Count > 0)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "CheckExpiry: {0} proxy functions in expire list.", functionsToExpire.Count);
                }

                foreach (ExpiryCandidate function in functionsToExpire.OrderBy(function => function.AddTicks))
                {
                    // Check against our timeout.
                    if (function.AddTicks + ExpiryTimeout >= Environment.TickCount)
                    {
                        break;
                    }

                    // No longer aligned with the server (or rather we are denying that we know about the control handle)
                    // First we remove the proxy function dictionary. Remove from the map and the proxy function map.
                    lock (proxyFunctionsLock)
                    {
                        // Locks are always taken in the order proxyFunctionsLock, then
                        // considerForExpiry, then expiringFunctions. Any new code taking more than
                        // one of them must keep this order.
                        lock (considerForExpiry)
                        {
                            ExpiryCandidate f;
                            if (considerForExpiry.TryGetValue(function.ProxyFunction.Id.HashU64, out f))
                            {
                                // The snapshot copied AddTicks. A different value means the
                                // function was used and reconsidered since then, so its newer
                                // timer must not be cut short.
                                if (function.AddTicks == f.AddTicks)
                                {
                                    // Removing the function from the dictionary first means
                                    // GenerateProject will build a fresh function for this id
                                    // rather than hand out one that is about to expire.
                                    proxyFunctionDictionary.Remove(function.ProxyFunction.Id.HashU64);

                                    lock (expiringFunctions)
                                    {
                                        // We won't reuseExisting the function just now because we need to wait for replies from the server to say it is expiring.
                                        function.AddTicks = Environment.TickCount;
                                        expiringFunctions.Enqueue(function);
                                    }

                                    considerForExpiry.Remove(function.ProxyFunction.Id.HashU64);
                                }
                                else
                                {
                                    traceSource.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Add ticks was different...");
                                }
                            }
                            else
                            {
                                traceSource.TraceEvent(TraceEventType.Information, 0, "CheckExpiry: Function was no longer in consider map.");
                            }
                        }
                    }
                }

                // Send the server a message to expire proxy functions which have expired.
                int count = 0;
                bool foundFunctionToExpire;

                do
                {
                    ExpiryCandidate function;
                    lock (expiringFunctions)
                    {
                        function = expiringFunctions.Count > 0 ? expiringFunctions.Peek() : null;

                        // Discard functions which are newly expiring and need to wait.
                        function = function != null && function.AddTicks + ExpiryTimeout < Environment.TickCount ? expiringFunctions.Dequeue() : null;

                        foundFunctionToExpire = function != null;
                    }

                    if (function != null)
                    {
                        // Server will ensure it has not taken a function back out of the expiring state.
                        if (function.ProxyFunction.NavigateStore == (int)AssignerLibSettings.AssignmentState.Unassigned)
                        {
                            // We have the functions to expire, attempt to expire on the server (maybe we should confirm in out local expiring set...in case a reuseExisting happened just before than expire WCF message.)
                            if (assignerClient.ServiceVersion >= (int)AssignerLibSettings.Versions.RetainStateOnControlHandleReuse)
                            {
                                assignerClient.ExpireProxyControlBatch(function.ProxyFunction.SortControl, function.ProxyFunction.LoadDrive, function.ProxyFunction.Id);

                                // Set expiring state but keep control handle and function handle open in the client
                                function.ProxyFunction.UncheckGroup();
                            }
                            else
                            {
                                assignerClient.ExpireProxyControlBatch(function.ProxyFunction.SortControl, function.ProxyFunction.LoadDrive, function.ProxyFunction.Id);

                                // We will reuse the function handle straight away
                                int index = function.ProxyFunction.LoadDrive;
                                function.ProxyFunction.UncheckBookmark();
                                lock (proxyFunctionsLock)
                                {
                                    // A null slot plus a queued hole makes this handle available
                                    // to the next GenerateProject.
                                    proxyFunctions[index - 1] = null;
                                    holeIndices.Enqueue(index - 1);
                                }
                            }

                            count++;
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Assigned function in expire queue! {0}", function);

                            // Allow expire attempt again in a bit of time
                            function.AddTicks = Environment.TickCount;
                            lock (expiringFunctions)
                            {
                                expiringFunctions.Enqueue(function);
                            }
                        }
                    }
                }
                while (foundFunctionToExpire);

                if (count > 0)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "CheckExpiry: Expired {0} proxy functions...", count);
                    totalExpiries += count;
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Failed {0}", e);
            }
            finally
            {
                lock (expiryThreadLock)
                {
                    // Clearing this lets EnableDeployment and InsertDomain, which spin on
                    // expiryThread, carry on.
                    expiryThread = null;
                }

                // The timer is one-shot (period -1). Rearming it in finally keeps expiry running
                // after a failed pass, and only one callback is ever pending at a time.
                expiryTimer.Change(ExpiryTimerPeriod, -1);
            }
        }

        /// <summary>
        /// Called by the server as a consequence of the local client connected to the server, sending us a message to inform us a proxy function is expiring.
        /// </summary>
        /// <param name="functionHandle">The function handle of a proxy function which has expired.</param>
        /// <param name="controlHandle">The control handle of the proxy function which has expired.</param>
        public void CleanLine(int functionHandle, int controlHandle)
        {
            lock (proxyFunctionsLock)
            {
                // The server's reply frees the slot. It only takes effect if the function is in
                // the expiring state and both handles still match, which guards against a reply
                // for a slot that was already reused. A handle outside the list is logged.
                if (functionHandle < 1 || functionHandle > proxyFunctions.Count)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Called with out-of-range functionHandle {0} proxy list length is {1}", functionHandle, proxyFunctions.Count);
                }
                else if (proxyFunctions[functionHandle - 1] != null)
                {
                    if (proxyFunctions[functionHandle - 1].SelectMemory())
                    {
                        if (proxyFunctions[functionHandle - 1].LoadNode(functionHandle, controlHandle))
                        {
                            // Start using these again
                            proxyFunctions[functionHandle - 1].UncheckBookmark();
                            proxyFunctions[functionHandle - 1] = null;
                            holeIndices.Enqueue(functionHandle - 1);
                            // This counts only replies that actually freed a slot. Comparing it
                            // with totalExpiries shows how many expiries are still waiting for a
                            // reply.
                            totalExpiryReplies++;
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Function or control handle wrong.");
                        }
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Function for function handle {0} has not expired!", functionHandle);
                    }
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Function for function handle {0} was null.", functionHandle);
                }
            }
        }

        /// <summary>
        /// Return all the proxy functions in the store filtered by the given filter.
        /// </summary>
        /// <param name="filter">The filter to apply to the proxy functions.</param>
        /// <returns>The array of filtered functions.</returns>
        internal AssignableFunction[] SortStore(ResultOutput.Filter<AssignableFunction> filter)
        {
            lock (proxyFunctionsLock)
            {
                IEnumerable<AssignableFunction> functions = proxyFunctionDictionary.Values.AsEnumerable();

                // A null filter returns every function. The array is built inside the lock, so it
                // is a consistent snapshot.
                return filter == null ? functions.ToArray() : filter(functions).ToArray();
            }
        }

        /// <summary>
        /// Add any extra commands to the cmd level.
        /// </summary>
        /// <param name="diagnostics">
        /// The diagnostic class to which to add the commands.
        /// </param>
        private void RegisterCommands(CmdLevel diagnostics)
        {
            CmdLevel cmdLevel = new CmdLevel(GeneratePage.CommandLevelName, "Assigner client diagnostics"); 

            cmdLevel.AddCmd(new Cmd("LRass", "List remote assignments", ListRemoteAssignments));
            cmdLevel.AddCmd(new Cmd("RRass", "Remake remote assignments", RemakeRemoteAssignments));
            cmdLevel.AddCmd(new Cmd("RPfuncs", "[async t/f] Reconnect all proxy functions.", ReconnectProxyFunctions));
            cmdLevel.AddCmd(new Cmd("ShowRinfo", "Show the remote server info", ShowRemoteInfo));

            // Add the list proxy functions command.
            cmdLevel.AddCmd(new WindowStreamDatabaseEditor("LPfuncs", "[options] List proxy functions (case sensitive) Help for options.", null, this).Cmd);
            GeneratePage.AddTerminalCommands(cmdLevel);
            diagnostics.AddCmd(cmdLevel);
        }

        /// <summary>
        /// List the remote assignments.
        /// </summary>
        private void ListRemoteAssignments()
        {
            lock (remoteAssignments)
            {
                foreach (KeyValuePair<ulong, RemoteAssignment> kvp in remoteAssignments)
                {
                    kvp.Value.Print();
                }
            }
        }

        /// <summary>
        /// Remake remote assignments
        /// </summary>
        private void RemakeRemoteAssignments()
        {
            OrderEditor();
        }

        /// <summary>
        /// Recreate proxy controls for all functions.
        /// </summary>
        private void ReconnectProxyFunctions()
        {
            // Synchronous by default.
            bool shouldRunAsync = false;

            // The async argument is optional and defaults to a synchronous, in-line rebuild.
            if (!Singleton<Interp>.Instance.EndOfLine())
            {
                // Use passed in value
                shouldRunAsync = Singleton<Interp>.Instance.GetBoolean();
            }

            Console.WriteLine("RecreateProxyControlsForAllFunctions {0}", shouldRunAsync ? "asynchronously" : "in-line");

            int startTick = Environment.TickCount;
            // Handles are cleared without purging, so all functions, assigned or not, are
            // recreated.
            EnableDeployment(false);

            bool rewriteSuccess;
            int rewrittenCount;

            // Note we only check control handles because that is what previously happened. Matching function identities is not feasible in this context because multiple functions may have the same name.
            rewriteSuccess = InsertDomain(shouldRunAsync, true, out rewrittenCount);

            // Only makes sense for an accurate count to say how long all the control handles took to be created.
            int endTick = Environment.TickCount;
            Console.WriteLine("RecreateProxyControlsForAllFunctions {0} after {1}ms", rewriteSuccess ? "completed" : "FAILED", endTick - startTick);

            if (rewriteSuccess)
            {
                Console.WriteLine("Reconnected {0} at {1}ms/ProxyControl.", rewrittenCount, (float)(endTick - startTick) / rewrittenCount);
            }
        }

        /// <summary>
        /// Display the remote server info.
        /// </summary>
        private void ShowRemoteInfo()
        {
            Console.WriteLine("Remote server info for {0}", GeneratePage.CommandLevelName);

            // generate the display text
            GenerateTextFile("  ");
        }

        /// <summary>
        /// Writes the proxy function statistics to the console.
        /// </summary>
        /// <param name="indent">
        /// The indent.
        /// </param>
        internal void GenerateTextFile(string indent)
        {
            int dictionaryCount, listCount, foundLocationCount, holeQueueCount, considerMapCount, expiringCount, assignmentCount;

            lock (proxyFunctionsLock)
            {
                dictionaryCount = proxyFunctionDictionary.Count;
                listCount = proxyFunctions.Count;
                foundLocationCount = proxyFunctions.Count(function => function != null);
                holeQueueCount = holeIndices.Count;
            }

            lock (considerForExpiry)
            {
                considerMapCount = considerForExpiry.Count;
            }

            lock (expiringFunctions)
            {
                expiringCount = expiringFunctions.Count;
            }

            lock (remoteAssignments)
            {
                assignmentCount = remoteAssignments.Count;
            }

            Console.WriteLine("{0}Proxy function dictionary count [{1}]", indent, dictionaryCount);
            Console.WriteLine("{0}Proxy function list length [{1}]", indent, listCount);
            Console.WriteLine("{0}Proxy function list locations which have a function[{1}]", indent, foundLocationCount);
            Console.WriteLine("{0}Spare index queue count [{1}]", indent, holeQueueCount);
            Console.WriteLine("{0}Proxy functions considered for expiry [{1}]", indent, considerMapCount);
            Console.WriteLine("{0}Expiring functions [{1}]", indent, expiringCount);
            Console.WriteLine("{0}Total expiries [{1}] Total expiry replies [{2}]", indent, totalExpiries, totalExpiryReplies);
            Console.WriteLine("{0}Proxy functions which are not assigned [{1}]", indent, CountUnassignedFunctions());
            Console.WriteLine("{0}Number of remote finds [{1}]", indent, remoteFindCount);
            Console.WriteLine("{0}Number of local finds [{1}]", indent, localFindCount);
            // Stopwatch ticks are converted to ms by dividing by ticks-per-ms. Example: at
            // 10,000,000 ticks/s, 50,000 ticks is 5 ms.
            Console.WriteLine("{0}Average time for remote find [{1}ms]", indent, remoteFindTicks / (Stopwatch.Frequency / 1000f) / remoteFindCount);
            Console.WriteLine("{0}Average time for local find [{1}ms]", indent, localFindTicks / (Stopwatch.Frequency / 1000f) / localFindCount);
            Console.WriteLine("{0}Total time for remote finds [{1}ms]", indent, remoteFindTicks / (Stopwatch.Frequency / 1000f));
            Console.WriteLine("{0}Total time for local finds [{1}ms]", indent, localFindTicks / (Stopwatch.Frequency / 1000f));
            Console.WriteLine("{0}Remote assignments [{1}]", indent, assignmentCount);
        }

        /// <summary>
        /// Returns a summary of the connection state.
        /// </summary>
        /// <returns>The summary text.</returns>
        public override string ToString()
        {
            return GeneratePage.CommandLevelName + ": Connected=" + (assignerClient.DisconnectStream() ? "Yes" : "No") + " Proxies=" + proxyFunctions.Count
                   + " Assignments=" + remoteAssignments.Count;
        }
        #endregion

        /// <summary>
        /// Contains a remote assignment.
        /// </summary>
        private class RemoteAssignment
        {
            #region Private Fields

            /// <summary>
            /// The control identity.
            /// </summary>
            private readonly ControlId controlId;
            
            #endregion

            #region Constructors and Destructors

            /// <summary>
            /// Create an instance.
            /// </summary>
            /// <param name="controlId">
            /// The control identity.
            /// </param>
            /// <param name="functionId">
            /// The function identity.
            /// </param>
            /// <param name="functionLocation">
            /// The function location.
            /// </param>
            public RemoteAssignment(ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
            {
                this.controlId = controlId;
                FunctionId = functionId;
                FunctionLocation = functionLocation;
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Gets the control identity.
            /// </summary>
            public ControlId ControlId
            {
                get
                {
                    return controlId;
                }
            }

            /// <summary>
            /// Gets or sets the  function identity.
            /// </summary>
            public FunctionId FunctionId { get; set; }

            /// <summary>
            /// Gets or sets the function location.
            /// </summary>
            public AssignerFunctionLocation FunctionLocation { get; set; }

            #endregion

            #region Public Methods and Operators

            /// <summary>
            /// Print this assignment.
            /// </summary>
            public void Print()
            {
                Console.WriteLine("[{0}] <-> [{1} {2}]", ControlId, FunctionId, FunctionLocation);
            }

            #endregion
        }

        /// <summary>
        /// Stores the properties of a proxy function which are relevant to expiry.
        /// </summary>
        private class ExpiryCandidate
        {
            #region Private Fields

            /// <summary>
            /// The function.
            /// </summary>
            private readonly MethodQueueDatabaseEditor proxyFunction;

            /// <summary>
            /// The add ticks.
            /// </summary>
            private int addTicks;

            #endregion

            #region Constructors and Destructors

            /// <summary>
            /// Initializes a new instance for the given proxy function.
            /// </summary>
            /// <param name="function">
            /// The proxy function.
            /// </param>
            public ExpiryCandidate(MethodQueueDatabaseEditor function)
            {
                proxyFunction = function;
                // The tick count is taken at construction. CheckExpiry overwrites it when copying
                // a candidate so the copy keeps the original time.
                AddTicks = Environment.TickCount;
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Gets the proxy function.
            /// </summary>
            public MethodQueueDatabaseEditor ProxyFunction
            {
                get
                {
                    return proxyFunction;
                }
            }

            /// <summary>
            /// Gets or sets the tick time at which this function was added to the expire list (so that it can timeout).
            /// </summary>
            public int AddTicks
            {
                get
                {
                    return addTicks;
                }

                set
                {
                    addTicks = value;
                }
            }

            #endregion

            #region Public Methods and Operators

            /// <summary>
            /// Returns the add time and the proxy function.
            /// </summary>
            /// <returns>The description.</returns>
            public override string ToString()
            {
                return "Add Time: " + AddTicks + " Function:[" + ProxyFunction + "]";
            }
            #endregion
        }
    }
}
