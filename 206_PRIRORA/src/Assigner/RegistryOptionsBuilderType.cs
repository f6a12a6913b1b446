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
    /// Tracks the proxy functions and remote assignments of an assigner client.
    /// </summary>
    internal class RegistryOptionsBuilderType
    {
        #region Constants

        /// <summary>
        /// The handle of the first proxy function.
        /// </summary>
        private const int FIRST_FUNCTION_HANDLE = 1;

        /// <summary>
        /// How long to wait for proxy controls to be recreated, in milliseconds.
        /// </summary>
        private const int RECREATE_WAIT_TIME = 30000;

        /// <summary>
        /// How long a proxy function waits before it expires, in milliseconds.
        /// </summary>
        private const int EXPIRE_AGE = 10000;

        /// <summary>
        /// Delay before the expire timer first fires, in milliseconds.
        /// </summary>
        private const int EXPIRE_TIMER_START = 60000;

        /// <summary>
        /// Interval of the expire timer, in milliseconds.
        /// </summary>
        private const int POLL_TIME = 10000;

        #endregion

        #region Fields

        /// <summary>
        /// The trace source.
        /// </summary>
        private static SeverityTraceSource assignerTraceSource;

        /// <summary>
        /// The assigner client.
        /// </summary>
        private readonly AssignerClient client;

        /// <summary>
        /// Total ticks spent in remote finds.
        /// </summary>
        private long remoteFindTicks;

        /// <summary>
        /// Total ticks spent in local finds.
        /// </summary>
        private long localFindTicks;

        /// <summary>
        /// Number of remote finds.
        /// </summary>
        private int remoteFindCount;

        /// <summary>
        /// Number of local finds.
        /// </summary>
        private int localFindCount;

        /// <summary>
        /// The expire timer.
        /// </summary>
        private readonly Timer expireTimer;

        /// <summary>
        /// The thread checking for expired functions.
        /// </summary>
        private Thread expireThread;

        /// <summary>
        /// Set while the expiry check must not run.
        /// </summary>
        private bool suspendExpiry;

        /// <summary>
        /// Total number of expiries.
        /// </summary>
        private int funcCounter;

        /// <summary>
        /// Total number of expiry replies.
        /// </summary>
        private int funcReceiptCounter;

        /// <summary>
        /// Lock this when you want exclusive access to the common fields.
        /// </summary>
        private readonly object functionsLock = new object();

        /// <summary>
        /// proxy function instances.
        /// </summary>
        private readonly List<ServerSetBuilderType> proxyFunctionList = 
            new List<ServerSetBuilderType>();

        /// <summary>
        /// Map of function Ids to proxy functions. Locked by functionsLock
        /// </summary>
        private readonly Dictionary<ulong, ServerSetBuilderType> functionMap =
            new Dictionary<ulong, ServerSetBuilderType>();

        /// <summary>
        /// List of spare proxy function indexes. Locked by functionsLock.
        /// </summary>
        private readonly Queue<int> spareIndexes = new Queue<int>();

        /// <summary>
        /// Map of control HASHes to function ids for assignments. Locked by itself
        /// </summary>
        private readonly Dictionary<ulong, RemoteAssignment> remoteAssignments =
            new Dictionary<ulong, RemoteAssignment>();

        /// <summary>
        /// The queue of proxy functions. Used to track proxy functions before they
        /// are deleted. Locked by itself
        /// </summary>
        private readonly Queue<FunctionExpirer> expireQueue =
            new Queue<FunctionExpirer>();

        /// <summary>
        /// Map of proxy functions to their add time.
        /// </summary>
        private readonly Dictionary<ulong, FunctionExpirer> considerForExpiry =
            new Dictionary<ulong, FunctionExpirer>();

        /// <summary>
        /// Lock this for single entry threads.
        /// </summary>
        private readonly object expireThreadLock = new object();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryOptionsBuilderType"/> class.
        /// </summary>
        /// <param name="assignerClient">
        /// The client.
        /// </param>
        /// <param name="assignerTraceSource">
        /// The assigner trace source.
        /// </param>
        /// <param name="cmdLevel">
        /// The command level.
        /// </param>
        public RegistryOptionsBuilderType(AssignerClient assignerClient, SeverityTraceSource assignerTraceSource, CmdLevel cmdLevel)
        {
            client = assignerClient;
            RegistryOptionsBuilderType.assignerTraceSource = assignerTraceSource;
            expireTimer = new Timer(
                ExpireTimerCallback, 
                this, 
                60000, 
                Timeout.Infinite);

            CreateCommandLevel(cmdLevel);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets Client.
        /// </summary>
        internal AssignerClient DetachDirectory
        {
            get
            {
                return client;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns the number of proxy functions that are not used.
        /// </summary>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        private int CountUnassignedFunctions()
        {
            lock (functionsLock)
            {
                return proxyFunctionList.Count(IsUnassigned);
            }
        }

        /// <summary>
        /// Disables the health check for the server.
        /// </summary>
        public void DetachComponent()
        {
            client.DisableInputtimout();
        }

        /// <summary>
        /// Enables the health checks again.
        /// </summary>
        public void SortCondition()
        {
            client.EnableInputTimoutAfterDelay();
        }

        /// <summary>
        /// Find server function.
        /// </summary>
        /// <param name="functionId">
        /// The function id.
        /// </param>
        /// <returns>
        /// The <see cref="ServerSetBuilderType"/>.
        /// </returns>
        public ServerSetBuilderType EnableAction(FunctionId functionId)
        {
            var sw = Stopwatch.StartNew();
            ServerSetBuilderType proxyFunction;
            int proxyFunctionIndex;

            lock (functionsLock)
            {
                // Can we find it in our local map of function ids to proxy functions
                functionMap.TryGetValue(functionId.HashU64, out proxyFunction);
                // A map hit is timed separately as a local find and never calls the service.
                if (proxyFunction != null)
                {
                    sw.Stop();
                    Interlocked.Add(ref localFindTicks, sw.ElapsedTicks);
                    Interlocked.Increment(ref localFindCount);
                    return proxyFunction;
                }

                var reUsedIndex = false;

                if (spareIndexes.Count == 0)
                {
                    // Handles are one-based and equal the list position plus one, so a new
                    // function appended to a list of N entries gets handle N + 1 (e.g. 3 entries
                    // gives handle 4).
                    proxyFunctionIndex = proxyFunctionList.Count + 1;
                }
                else
                {
                    // Found a spare index to reuse
                    proxyFunctionIndex = spareIndexes.Dequeue() + 1;
                    reUsedIndex = true;
                }

                proxyFunction = new ServerSetBuilderType(functionId, proxyFunctionIndex, this);

                if (reUsedIndex)
                {
                    proxyFunctionList[proxyFunctionIndex - 1] = proxyFunction;
                }
                else
                {
                    proxyFunctionList.Add(proxyFunction);
                }

                // The map entry is added under the same lock as the list slot so a concurrent find
                // for the same id sees either nothing or the finished pair; a duplicate id cannot
                // reach here because the map was checked first under this lock.
                functionMap.Add(functionId.HashU64, proxyFunction);
            }

            // The remote create runs outside the lock so a slow service call does not block other
            // finds; a failure is only logged and the proxy is still returned and kept in the map
            // without a control handle.
            try
            {
                assignerTraceSource.TraceEvent(
                    TraceEventType.Verbose, 
                    0, 
                    "FindServerFunction: calling CreateProxyControl");
                client.CreateProxyControlBatch(proxyFunctionIndex, functionId);
            }
            catch (Exception e)
            {
                assignerTraceSource.TraceEvent(TraceEventType.Error, 0, "FindServerFunction: failed calling CreateProxy: {0}.", e.Message);
            }

            sw.Stop();
            Interlocked.Add(ref remoteFindTicks, sw.ElapsedTicks);
            Interlocked.Increment(ref remoteFindCount);

            return proxyFunction;
        }

        /// <summary>
        /// Called when the server 'functionHandle' has a control with 'controlHandle'
        /// </summary>
        /// <param name="controlId">
        /// The control id.
        /// </param>
        /// <param name="functionId">
        /// The function id.
        /// </param>
        /// <param name="serverLocation">
        /// The server location.
        /// </param>
        internal void FreeProject(ControlId controlId, FunctionId functionId, AssignerFunctionLocation serverLocation)
        {
            // The dictionary is its own lock; the service call below runs after the lock is
            // released so a slow call does not block other assignments.
            lock (remoteAssignments)
            {
                RemoteAssignment cassignment;
                // Assignments are keyed by control hash, so a later call for the same control
                // replaces the function id and location rather than adding a second entry.
                if (remoteAssignments.TryGetValue(controlId.HashU64, out cassignment))
                {
                    // holder of this function, change function id and location, but will keep
                    // current name
                    cassignment.FunctionId = functionId;
                    cassignment.FunctionLocation = serverLocation;
                }
                else
                {
                    // saw this assignment for the first time
                    remoteAssignments.Add(controlId.HashU64, new RemoteAssignment(controlId, functionId, serverLocation));
                }
            }

            // Sent every time, including for known assignments, which is how NavigateSelection
            // re-sends everything after a reconnect.
            client.MakeAssignmentBatch(functionId, serverLocation, controlId);
        }

        /// <summary>
        /// Find proxy function.
        /// </summary>
        /// <param name="functionHandle">
        /// The function Handle.
        /// </param>
        /// <returns>
        /// The <see cref="ServerSetBuilderType"/>.
        /// </returns>
        internal ServerSetBuilderType JoinMethod(int functionHandle)
        {
            ServerSetBuilderType proxyFunction = null;
            lock (functionsLock)
            {
                // Valid handles run from 1 to the list length; 0, negative or too large handles
                // are logged and give null.
                if (functionHandle >= 1 && functionHandle <= proxyFunctionList.Count)
                {
                    // May just get null
                    if (proxyFunctionList[functionHandle - 1] != null)
                    {
                        proxyFunction = proxyFunctionList[functionHandle - 1];
                    }
                    else
                    {
                        assignerTraceSource.TraceEvent(
                            TraceEventType.Error, 
                            0, 
                            "FindServerProxyFunction: Function for functionHandle {0} was NULL.", 
                            functionHandle);
                    }
                }
                else
                {
                    assignerTraceSource.TraceEvent(
                        TraceEventType.Error, 
                        0, 
                        "FindServerProxyFunction: Called with out-of-range functionHandle {0} proxy list length is {1}", 
                        functionHandle, 
                        proxyFunctionList.Count);
                }
            }

            return proxyFunction;
        }

        /// <summary>
        ///  Clear the control handles in all the proxy functions, but do not destroy
        ///  the proxy functions so we remake them later.
        /// </summary>
        /// <param name="asynchronous">
        /// Whether or not to purge the functions which have no controls.
        /// </param>
        internal void ToggleEditor(bool asynchronous)
        {
            try
            {
                // Stops new expiry passes from starting, then waits for any running pass to clear
                // expireThread so the lists are not changed under it; with no timeout this spins
                // until the pass ends.
                lock (expireThreadLock)
                {
                    suspendExpiry = true;
                }
                while (expireThread != null)
                {
                    Thread.Sleep(100);
                }

                // Purging renumbers every surviving function, so it must run before the control
                // handles are cleared and later recreated with the new handles.
                if (asynchronous)
                {
                    PurgeProxyFunctionsWithNoControls();
                }

                lock (functionsLock)
                {
                    // Forget the control handle as it is no longer valid
                    foreach (var proxy in proxyFunctionList)
                    {
                        if (proxy != null)
                        {
                            proxy.AllocateDirectoryAndClearCommand();
                        }
                    }
                }

                // Pending and queued expiries refer to control handles that are now invalid, so
                // both are dropped rather than sent to the server.
                lock (considerForExpiry)
                {
                    // Clear proxies we are keeping
                    considerForExpiry.Clear();
                }

                lock (expireQueue)
                {
                    // Clear proxies we are keeping
                    expireQueue.Clear();
                }
            }
            catch (Exception e)
            {
                assignerTraceSource.TraceEvent(TraceEventType.Error, 0, "ClearControlHandlesForAllFunctions: Got exception {0}", e);
            }
            finally
            {
                // Runs even after an exception so the expiry timer is never left suspended.
                suspendExpiry = false;
            }
        }

        /// <summary>
        ///  Purge all the functions which have no controls
        /// </summary>
        private void PurgeProxyFunctionsWithNoControls()
        {
            assignerTraceSource.TraceEvent(
                TraceEventType.Information, 
                0, 
                "PurgeProxyFunctionsWithNoControls: Purging functions without controls...");
            var dCount = 0;

            int numRemoved;
            lock (functionsLock)
            {
                // Drops null slots and functions whose stored value is 0 from the list; the map is
                // then pruned with the same test so both stay in step.
                numRemoved = proxyFunctionList.RemoveAll(IsNullOrUnassigned);

                var deadIds = functionMap.Where(IsUnassignedEntry).ToList();

                foreach (var kvp in deadIds)
                {
                    dCount++;
                    functionMap.Remove(kvp.Key);
                }

                // Removing entries shifts positions, so each survivor is given the handle position
                // plus one again, e.g. the function now at index 0 gets handle 1.
                for (var i = 0; i < proxyFunctionList.Count; i++)
                {
                    proxyFunctionList[i].JoinFormAndClearCommand(i + 1);
                }

                // After compaction the list has no gaps, so any saved spare positions would point
                // at live functions.
                spareIndexes.Clear();
            }

            assignerTraceSource.TraceEvent(
                TraceEventType.Information, 
                0, 
                "PurgeProxyFunctionsWithNoControls: Removed {0} from list {1} from dict.", 
                numRemoved, 
                dCount);
        }

        /// <summary>
        /// Recreate the proxy controls in all functions.
        /// </summary>
        /// <param name="async">
        /// If set to <c>true</c> the controls will be recreated asynchronously.
        /// </param>
        /// <param name="syncToServer">
        /// If set to <c>true</c> then wait for all proxies to be recreated.
        /// </param>
        /// <param name="functionCount">
        /// The number of functions to recreate.
        /// </param>
        /// <returns>
        /// bool if all creates via the service worked.
        /// </returns>
        internal bool DetachMenu(bool async, bool syncToServer, out int functionCount)
        {
            int beginTicks = Environment.TickCount;

            var no_connection_failures = true;
            try
            {
                // Stop the 'consider for expiry' timer for the duration of this routine
                lock (expireThreadLock)
                {
                    suspendExpiry = true;
                }
                // Same wait as in ToggleEditor so an expiry pass cannot delete proxies while they
                // are being recreated.
                while (expireThread != null)
                {
                    Thread.Sleep(100);
                }

                assignerTraceSource.TraceEvent(
                    TraceEventType.Information, 
                    0, 
                    "RecreateProxyControlsForAllFunctions: Recreating proxy controls for {0} proxy functions for location {1}", 
                    proxyFunctionList.Count, 
                    client.ServerLocationFromClient);

                List<ServerSetBuilderType> proxyFunctions;
                lock (functionsLock)
                {
                    // Get a snapshot of the current list of proxy functions
                    proxyFunctions = new List<ServerSetBuilderType>(proxyFunctionList);
                }

                var controlsCreated = 0;
                foreach (var proxyFunction in proxyFunctions)
                {
                    if (proxyFunction != null)
                    {
                        // Tell the function to clear all its internal stuff
                        var proxyControlHandle = -1;
                        try
                        {
                            if (assignerTraceSource.Switch.ShouldTrace(TraceEventType.Warning)
                                && proxyFunction.RemoveDriveAndClearCommand != -1)
                            {
                                assignerTraceSource.TraceEvent(
                                    TraceEventType.Warning, 
                                    0, 
                                    "RecreateProxyControlsForAllFunctions: function {0} at location {1} has unexpectedly valid control handle {2}", 
                                    proxyFunction, 
                                    client.ServerLocationFromClient, 
                                    proxyFunction.RemoveDriveAndClearCommand);
                            }

                            proxyFunction.AllocateDirectoryAndClearCommand();

                            if (async)
                            {
                                // Batch path: the reply arrives later, so success is only known by
                                // polling for control handles below.
                                client.CreateProxyControlBatch(proxyFunction.CopyAspectAndClearCommand, new FunctionId(proxyFunction.Id));

                                // Sleeps before the 1st, 101st, 201st send and so on, because the
                                // post-increment tests the old count.
                                if (controlsCreated++ % 100 == 0)
                                {
                                    // Throttle the sending of proxy control messages to ensure we don't swamp
                                    // the message send queue
                                    Thread.Sleep(20);
                                }
                            }
                            else
                            {
                                proxyControlHandle = client.CreateProxyControl(proxyFunction.CopyAspectAndClearCommand, new FunctionId(proxyFunction.Id));
                            }
                        }
                        catch (Exception e)
                        {
                            no_connection_failures = false;
                            assignerTraceSource.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForAllFunctions: Encountered exception {0}", e);
                            // The first service exception stops the whole pass; the remaining
                            // functions keep no control handle and the method reports false.
                            break;
                        }

                        if (!async)
                        {
                            if (proxyControlHandle == -1)
                            {
                                assignerTraceSource.TraceEvent(
                                    TraceEventType.Error, 
                                    0, 
                                    "RecreateProxyControlsForAllFunctions: Failed to recreate proxy control for function {0} at location {1}", 
                                    proxyFunction, 
                                    client.ServerLocationFromClient);
                            }
                        }
                    }
                }

                // Counts null slots too, so it is the snapshot length rather than the number
                // recreated.
                functionCount = proxyFunctions.Count;

                if (async)
                {
                    if (syncToServer)
                    {
                        if (proxyFunctions.Count > 0)
                        {
                            // We want to wait for all function at this location to be recreated
                            // if it is happening synchronously
                            if (no_connection_failures)
                            {
                                // If we are not already in a getting connection failures loop ...
                                int lastCount = 0;
                                int beginWaitTicks = Environment.TickCount;
                                // Waits up to RECREATE_WAIT_TIME but also stops once a second
                                // passes with no change in the number still waiting, so a stalled
                                // server does not hold the caller the full 30 seconds.
                                while (Environment.TickCount < beginWaitTicks + RECREATE_WAIT_TIME)
                                {
                                    // Check the proxy function list for null control handles
                                    int numNotReady = proxyFunctions.Count(LacksControlHandle);

                                    // If all have control handles we are done
                                    if (numNotReady == 0 || numNotReady == lastCount)
                                    {
                                        break;
                                    }

                                    lastCount = numNotReady;
                                    Thread.Sleep(1000);
                                }

                                // Counted after the wait only to log how many proxies still have
                                // no control handle; this does not change the return value.
                                var numNotCreated = proxyFunctions.Count(IsReconnecting);
                                if (numNotCreated > 0)
                                {
                                    assignerTraceSource.TraceEvent(
                                        TraceEventType.Error, 
                                        0, 
                                        "RecreateProxyControlsForAllFunctions: Failed to reconnect {0} of {1} proxy functions after {2}ms.", 
                                        numNotCreated, 
                                        proxyFunctions.Count, 
                                        Environment.TickCount - beginWaitTicks);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                suspendExpiry = false;
            }

            assignerTraceSource.TraceEvent(
                TraceEventType.Information, 
                0, 
                "RecreateProxyControlsForAllFunctions: Recreating proxy controls for all proxy functions for location {0} completed {1} after {2}", 
                client.ServerLocationFromClient, 
                no_connection_failures ? "OK" : "with WCF exceptions", 
                Environment.TickCount - beginTicks);
            return no_connection_failures;
        }

        /// <summary>
        /// Recreate the proxy control for the passed in function.
        /// </summary>
        /// <param name="functionId">
        /// The function id.
        /// </param>
        internal void IncreaseMenu(FunctionId functionId)
        {
            ServerSetBuilderType proxyFunction;

            lock (functionsLock)
            {
                // Can we find it in our local map of function ids to proxy functions
                functionMap.TryGetValue(functionId.HashU64, out proxyFunction);
            }

            // An unknown function id is silently ignored.
            if (proxyFunction != null)
            {
                if (proxyFunction.RemoveDriveAndClearCommand != -1)
                {
                    assignerTraceSource.TraceEvent(
                        TraceEventType.Warning, 
                        0, 
                        "RecreateProxyControlsForThisFunction: Asked to recreate proxy control for a function {0} at location {1} which I already have a control handle for.", 
                        proxyFunction, 
                        client.ServerLocationFromClient);
                }

                int proxyControlHandle;
                try
                {
                    proxyControlHandle = client.CreateProxyControl(proxyFunction.CopyAspectAndClearCommand, new FunctionId(proxyFunction.Id));
                }
                catch (Exception)
                {
                    // A thrown service error is treated the same as a returned -1 and only logged.
                    proxyControlHandle = -1;
                }

                if (proxyControlHandle == -1)
                {
                    assignerTraceSource.TraceEvent(
                        TraceEventType.Error, 
                        0, 
                        "RecreateProxyControlsForThisFunction: Failed to recreate proxy control for function {0} at location {1}", 
                        proxyFunction, 
                        client.ServerLocationFromClient);
                }
            }
        }

        /// <summary>
        /// Remake all the remote assignments we asked for.
        /// </summary>
        internal void NavigateSelection()
        {
            assignerTraceSource.TraceEvent(
                TraceEventType.Information, 
                0, 
                "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for...", 
                client.ServerLocationFromClient);
            Dictionary<ulong, RemoteAssignment> assignments;
            lock (remoteAssignments)
            {
                // Get a snapshot
                assignments = new Dictionary<ulong, RemoteAssignment>(remoteAssignments);
            }

            foreach (var assignment in assignments)
            {
                FreeProject(assignment.Value.ControlId, assignment.Value.FunctionId, assignment.Value.FunctionLocation);
            }

            assignerTraceSource.TraceEvent(
                TraceEventType.Information, 
                0, 
                "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for completed.", 
                client.ServerLocationFromClient);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Make the proxy functions expire after a while. The function is started by the expire
        /// timer and starts the thread that checks the aging proxy function list.
        /// </summary>
        /// <param name="state">
        /// Not used.
        /// </param>
        private void ExpireTimerCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ExpireTimerCallback");
                // While suspended the check is skipped and retried after POLL_TIME; the timer is
                // one-shot, so it must be rearmed here or expiry stops for good.
                if (suspendExpiry)
                {
                    expireTimer.Change(POLL_TIME, -1);
                    return;
                }

                lock (expireThreadLock)
                {
                    // Only one expiry thread runs at a time; CloseVector clears this field and
                    // rearms the timer when it finishes.
                    if (suspendExpiry)
                    {
                        expireTimer.Change(POLL_TIME, -1);
                    }
                    else if (expireThread == null)
                    {
                        // No expiry thread running..
                        expireThread = new Thread(CloseVector)
                                           {
                                               Name = "Proxy Function Expiry", 
                                               Priority = ThreadPriority.Lowest
                                           };
                        ThreadManager.Add(expireThread);
                        expireThread.Start();
                    }
                    else
                    {
                        assignerTraceSource.TraceEvent(
                            TraceEventType.Error, 
                            0, 
                            "Expire thread already running!");
                    }
                }
            }
            catch (Exception e)
            {
                assignerTraceSource.TraceEvent(TraceEventType.Error, 0, "ExpireTimerCallback failed with {0}", e);
                // Rethrowing from a timer callback is left to the process-wide setting; otherwise
                // the error is only logged and the timer is not rearmed on this path.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Called from 'ServerHasExpiredControlFunction' to indicate that
        /// 'controlHandle' has been deleted.
        /// </summary>
        /// <param name="proxyFunction">
        /// The function Handle.
        /// </param>
        public void DeleteAspect(ServerSetBuilderType proxyFunction)
        {
            lock (considerForExpiry)
            {
                // Only functions that still hold a control handle are tracked, and a function
                // already tracked keeps its first add time so repeated calls do not push its
                // expiry back.
                if (proxyFunction.RemoveDriveAndClearCommand != -1 && !considerForExpiry.ContainsKey(proxyFunction.Id.HashU64))
                {
                    considerForExpiry.Add(proxyFunction.Id.HashU64, new FunctionExpirer(proxyFunction));
                }
            }
        }

        /// <summary>
        /// Called otherwise from 'ServerHasExpiredControlFunction' to indicate that
        /// 'controlHandle' has been recreated and the function should not be expired.
        /// </summary>
        /// <param name="proxyFunction">
        /// The function Handle.
        /// </param>
        public void EnablePackage(ServerSetBuilderType proxyFunction)
        {
            lock (considerForExpiry)
            {
                // Removing the entry is what stops a pending expiry; CloseVector later finds it
                // gone and leaves the function alone.
                considerForExpiry.Remove(proxyFunction.Id.HashU64);
            }
        }

        /// <summary>
        /// Check for functions which have not been recreated after expiring.
        /// </summary>
        public void CloseVector()
        {
            // Get a list of all the functions I consider to be about to expire
            // Keyed by ticks not HashCode
            List<FunctionExpirer> funcs;
            try
            {
                ThreadManager.Add();

                funcs = new List<FunctionExpirer>();
                lock (considerForExpiry)
                {
                    // Copies carry their own tick values, so the ordering and age checks below
                    // work on a stable snapshot while other threads change the map.
                    funcs.AddRange(considerForExpiry.Select(CopyExpirer));
                }

                if (funcs.Count > 0)
                {
                    assignerTraceSource.TraceEvent(
                        TraceEventType.Information, 
                        0, 
                        "CheckExpiry: {0} proxy functions in expire list.", 
                        funcs.Count());
                }

                var funcsByDate = funcs.OrderBy(SelectAddTicks);

                // Find those functions whose proxy function is older than ExpireAge
                foreach (var expirer in funcsByDate)
                {
                    // Sorted oldest first, so the first entry younger than EXPIRE_AGE means all
                    // the rest are younger too; e.g. added at 5000, it becomes eligible only once
                    // the tick count passes 15000.
                    if (expirer.AddTicks + EXPIRE_AGE >= Environment.TickCount)
                    {
                        break;
                    }

                    lock (functionsLock)
                    {
                        lock (considerForExpiry)
                        {
                            FunctionExpirer sea;
                            if (considerForExpiry.TryGetValue(expirer.ProxyFunction.Id.HashU64, out sea))
                            {
                                // A different add time means the function left and re-entered the
                                // map after the snapshot, so the new entry's clock decides and it
                                // is left alone.
                                if (expirer.AddTicks == sea.AddTicks)
                                {
                                    // Cannot remove from the functions list here as it might have been recreated
                                    // and we will be left with matching dict entries
                                    functionMap.Remove(expirer.ProxyFunction.Id.HashU64);
                                    lock (expireQueue)
                                    {
                                        // The queue wait restarts from the moment of queueing, so
                                        // a function is only expired after a further EXPIRE_AGE in
                                        // the queue.
                                        expirer.AddTicks = Environment.TickCount;
                                        expireQueue.Enqueue(expirer);
                                    }

                                    considerForExpiry.Remove(expirer.ProxyFunction.Id.HashU64);
                                }
                                else
                                {
                                    // The proxy function has been recreated in the consider for expiry map so just
                                    // leave it alone
                                    assignerTraceSource.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Add ticks was different...");
                                }
                            }
                            else
                            {
                                // We didn't find the proxy function in the consider for expiry map so it's been recreated. 
                                // Just leave it alone.
                                assignerTraceSource.TraceEvent(TraceEventType.Information, 0, "CheckExpiry: Function was no longer in consider map.");
                            }
                        }
                    }
                }

                var numberExpired = 0;
                bool operationNeeded;
                do
                {
                    FunctionExpirer expirer;
                    lock (expireQueue)
                    {
                        // Check the expire list
                        // Skip any which have reset ticks
                        expirer = 0 < expireQueue.Count ? expireQueue.Peek() : null;
                        if (expirer != null)
                        {
                            // The queue is in time order, so it stops at the first entry not yet
                            // old enough; an empty queue or a young head ends the loop.
                            expirer = expirer.AddTicks + EXPIRE_AGE < Environment.TickCount ? expireQueue.Dequeue() : null;
                        }

                        // Do we want to look at the next element (i.e. if we let the top one go)
                        operationNeeded = expirer != null;
                    }

                    if (expirer != null)
                    {
                        // Only functions whose stored value is still 0 are expired; any other
                        // value is re-queued with a fresh time below.
                        if (expirer.ProxyFunction.CheckStoreAndClearCommand == 0)
                        {
                            // proxyFunction has been recreated in 'ServerHasExpiredControlFunction'.
                            // It hasn't been deleted from the functionMap as it might have been. In this case we don't want to create a new one
                            // as there might be cells referring to the assigned function. Instead we use a flag.
                            if (client.ServiceVersion >= 4)
                            {
                                // Tell the server the function has expired
                                client.ExpireProxyControlBatch(
                                    expirer.ProxyFunction.RemoveDriveAndClearCommand, 
                                    expirer.ProxyFunction.CopyAspectAndClearCommand, 
                                    expirer.ProxyFunction.Id);

                                expirer.ProxyFunction.SearchAssistantAndClearCommand();
                            }
                            else
                            {
                                // Tell the server the function has expired
                                client.ExpireProxyControlBatch(
                                    expirer.ProxyFunction.RemoveDriveAndClearCommand, 
                                    expirer.ProxyFunction.CopyAspectAndClearCommand, 
                                    expirer.ProxyFunction.Id);
                                // The handle is read before the reset, which may change it, and is
                                // then used to free its list position for reuse.
                                var index = expirer.ProxyFunction.CopyAspectAndClearCommand;
                                expirer.ProxyFunction.ReplaceMethodAndClearCommand();
                                lock (functionsLock)
                                {
                                    proxyFunctionList[index - 1] = null;
                                    spareIndexes.Enqueue(index - 1);
                                }
                            }

                            numberExpired++;
                        }
                        else
                        {
                            assignerTraceSource.TraceEvent(
                                TraceEventType.Error, 
                                0, 
                                "CheckExpiry: Assigned function in expire queue! {0}", 
                                expirer);

                            // The proxy function was deleted in 'ServerHasExpiredControlFunction' - meaning it was recreated. If we expire it now
                            // we'll confuse the server as it is already deleted so we add it back to the expiry queue
                            expirer.AddTicks = Environment.TickCount;
                            lock (expireQueue)
                            {
                                expireQueue.Enqueue(expirer);
                            }
                        }
                    }
                }
                while (operationNeeded);

                if (numberExpired > 0)
                {
                    assignerTraceSource.TraceEvent(
                        TraceEventType.Information, 
                        0, 
                        "CheckExpiry: Expired {0} proxy functions...", 
                        numberExpired);
                    funcCounter += numberExpired;
                }
            }
            catch (Exception e)
            {
                assignerTraceSource.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Failed {0}", e);
            }
            finally
            {
                lock (expireThreadLock)
                {
                    // Cleared under the thread lock so the next callback can start a new pass,
                    // then the one-shot timer is rearmed even if this pass failed.
                    expireThread = null;
                }

                expireTimer.Change(POLL_TIME, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Server calls this function when it has expired
        /// an assigner proxy function.
        /// </summary>
        /// <param name="functionHandle">
        /// The function Handle.
        /// </param>
        /// <param name="controlHandle">
        /// The control Handle.
        /// </param>
        public void BuildSolution(int functionHandle, int controlHandle)
        {
            lock (functionsLock)
            {
                // Find the function
                if (functionHandle < 1 || functionHandle > proxyFunctionList.Count)
                {
                    assignerTraceSource.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Called with out-of-range functionHandle {0} proxy list length is {1}", functionHandle, proxyFunctionList.Count);
                }
                else if (proxyFunctionList[functionHandle - 1] != null)
                {
                    // Tell it we saw the expiring delegateID
                    if (proxyFunctionList[functionHandle - 1].EditDialogAndClearCommand())
                    {
                        if (proxyFunctionList[functionHandle - 1].AllocateMemoryAndClearCommand(functionHandle, controlHandle))
                        {
                            // And erase all about it 
                            proxyFunctionList[functionHandle - 1].ReplaceMethodAndClearCommand();

                            // remove from list
                            proxyFunctionList[functionHandle - 1] = null;
                            // Freeing the slot here and in CloseVector keeps the null slots and
                            // spare positions equal in number.
                            spareIndexes.Enqueue(functionHandle - 1);
                            funcReceiptCounter++;
                        }
                        else
                        {
                            assignerTraceSource.TraceEvent(
                                TraceEventType.Error, 
                                0, 
                                "ServerHasExpiredControlFunction: Function or control handle wrong.");
                        }
                    }
                    else
                    {
                        assignerTraceSource.TraceEvent(
                            TraceEventType.Error, 
                            0, 
                            "ServerHasExpiredControlFunction: Function for function handle {0} has not expired!", 
                            functionHandle);
                    }
                }
                else
                {
                    assignerTraceSource.TraceEvent(
                        TraceEventType.Error, 
                        0, 
                        "ServerHasExpiredControlFunction: Function for function handle {0} was null.", 
                        functionHandle);
                }
            }
        }

        /// <summary>
        /// Get proxy functions matching the filter.
        /// </summary>
        /// <param name="propertiesOrFilter">
        /// The properties Or Filter.
        /// </param>
        /// <returns>
        /// The <see cref="AssignableFunction[]"/>.
        /// </returns>
        internal AssignableFunction[] UncheckForm(ResultOutput.Filter<AssignableFunction> propertiesOrFilter)
        {
            IEnumerable<AssignableFunction> vals;

            lock (functionsLock)
            {
                // The array is built inside the lock so the caller gets a copy and the filter
                // never runs on a map being changed.
                vals = ((IEnumerable<AssignableFunction>)functionMap.Values).AsEnumerable();
                if (propertiesOrFilter == null)
                {
                    return vals.ToArray();
                }

                return propertiesOrFilter(vals).ToArray();
            }
        }

        /// <summary>
        /// Create command level.
        /// </summary>
        /// <param name="commandLevel">
        /// The command Level.
        /// </param>
        private void CreateCommandLevel(CmdLevel commandLevel)
        {
            var clientCommandLevel = new CmdLevel(DetachDirectory.CommandLevelName, "Assigner client diagnostics");

            clientCommandLevel.AddCmd(new Cmd("LRass", "List remote assignments", ListRemoteAssignments));
            clientCommandLevel.AddCmd(new Cmd("RRass", "Remake remote assignments", RemakeRemoteAssignments));

            clientCommandLevel.AddCmd(
                new Cmd("RPfuncs", "[async t/f] Reconnect all proxy functions.", RecreateProxyControls));
            clientCommandLevel.AddCmd(
                new Cmd("ShowRinfo", "Show the remote server info", DumpServerInfo));

            clientCommandLevel.AddCmd(
                new OptionsHelperBuilderType("LPfuncs", "[options] List proxy functions (case sensitive) Help for options.", null, this).Cmd);

            DetachDirectory.AddTerminalCommands(clientCommandLevel);
            commandLevel.AddCmd(clientCommandLevel);
        }

        /// <summary>
        /// List remote assignments.
        /// </summary>
        private void ListRemoteAssignments()
        {
            lock (remoteAssignments)
            {
                foreach (var kvp in remoteAssignments)
                {
                    kvp.Value.Describe();
                }
            }
        }

        /// <summary>
        /// Refresh remote assignments.
        /// </summary>
        private void RemakeRemoteAssignments()
        {
            NavigateSelection();
        }

        /// <summary>
        /// Recreate proxy controls.
        /// </summary>
        private void RecreateProxyControls()
        {
            bool async = false;
            if (!Singleton<Interp>.Instance.EndOfLine())
            {
                async = Singleton<Interp>.Instance.GetBoolean();
            }

            Console.WriteLine("RecreateProxyControlsForAllFunctions {0}", async ? "asychornously" : "in-line");
            int tBefore = Environment.TickCount;
            ToggleEditor(false);
            int functionCount;
            bool isOk = DetachMenu(async, true, out functionCount);
            int tAfter = Environment.TickCount;
            Console.WriteLine("RecreateProxyControlsForAllFunctions {0} after {1}ms", isOk ? "completed" : "FAILED", tAfter - tBefore);

            if (isOk)
            {
                // A zero count gives a division by zero in float, which prints infinity or NaN
                // rather than throwing.
                Console.WriteLine("Reconnected {0} at {1}ms/ProxyControl.", functionCount, (tAfter - tBefore) / (float)functionCount);
            }
        }

        /// <summary>
        /// Dump server details.
        /// </summary>
        private void DumpServerInfo()
        {
            Console.WriteLine("Remote server info for {0}", DetachDirectory.CommandLevelName);
            HideContext("  ");
        }

        /// <summary>
        /// The dump stats.
        /// </summary>
        /// <param name="prefix">
        /// The prefix.
        /// </param>
        internal void HideContext(string prefix)
        {
            int numProxyFunctions;
            int proxyFunctionListLength;
            int numProxyFunctionLocationsFilled;
            int numSpareIndicies;
            int considerForExpiryCount;
            int numExpiringFunctions;
            int totalAssignments;
            // Each collection is read under its own lock, one after another, so the counts are not
            // one consistent snapshot.
            lock (functionsLock)
            {
                numProxyFunctions = functionMap.Count;
                proxyFunctionListLength = proxyFunctionList.Count;
                numProxyFunctionLocationsFilled = proxyFunctionList.Count(IsNotNull);
                numSpareIndicies = spareIndexes.Count;
            }

            lock (considerForExpiry)
            {
                considerForExpiryCount = considerForExpiry.Count;
            }

            lock (expireQueue)
            {
                numExpiringFunctions = expireQueue.Count;
            }

            lock (remoteAssignments)
            {
                totalAssignments = remoteAssignments.Count;
            }

            Console.WriteLine("{0}Proxy function dictonary count [{1}]", prefix, numProxyFunctions);
            Console.WriteLine("{0}Proxy function list length [{1}]", prefix, proxyFunctionListLength);
            Console.WriteLine("{0}Proxy function list locations which have a function[{1}]", prefix, numProxyFunctionLocationsFilled);
            Console.WriteLine("{0}Spare index queue count [{1}]", prefix, numSpareIndicies);
            Console.WriteLine("{0}Proxy functions considered for expiry [{1}]", prefix, considerForExpiryCount);
            Console.WriteLine("{0}Expiring functions [{1}]", prefix, numExpiringFunctions);
            Console.WriteLine("{0}Total expiries [{1}] Total expiry replies [{2}]", prefix, funcCounter, funcReceiptCounter);
            Console.WriteLine("{0}Proxy functions which are not assigned [{1}]", prefix, CountUnassignedFunctions());

            Console.WriteLine("{0}Number of remote finds [{1}]", prefix, remoteFindCount);
            Console.WriteLine("{0}Number of local finds [{1}]", prefix, localFindCount);
            // Ticks divided by ticks per millisecond gives milliseconds, e.g. 50,000 ticks at
            // 10,000,000 per second is 5 ms; with no finds yet the float division prints NaN.
            Console.WriteLine("{0}Average time for remote find [{1}ms]", prefix, remoteFindTicks / (Stopwatch.Frequency / 1000f) / remoteFindCount);
            Console.WriteLine("{0}Average time for local find [{1}ms]", prefix, localFindTicks / (Stopwatch.Frequency / 1000f) / localFindCount);

            Console.WriteLine("{0}Total time for remote finds [{1}ms]", prefix, remoteFindTicks / (Stopwatch.Frequency / 1000f));
            Console.WriteLine("{0}Total time for local finds [{1}ms]", prefix, localFindTicks / (Stopwatch.Frequency / 1000f));
            Console.WriteLine("{0}Remote assignments [{1}]", prefix, totalAssignments);
        }

        /// <summary>
        /// Return the object as a string.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public override string ToString()
        {
            // Reads the list and assignment counts without locks, so the text may be slightly
            // stale.
            return string.Concat(
                DetachDirectory.CommandLevelName, 
                ": Connected=", 
                client.DetachMenu() ? "Yes" : "No", 
                " Proxies=", 
                proxyFunctionList.Count, 
                " Assignments=", 
                remoteAssignments.Count);
        }

        /// <summary>
        /// Return true if this function has not been given a server allocated id.
        /// </summary>
        /// <param name="assignableFunction">
        /// The assignable Function.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private static bool IsUnassigned(ServerSetBuilderType assignableFunction)
        {
            // Null slots are not counted as unassigned here, unlike IsNullOrUnassigned used for
            // purging.
            return assignableFunction != null && assignableFunction.CheckStoreAndClearCommand == 0;
        }

        /// <summary>
        /// Helper function for counting nulls.
        /// </summary>
        /// <param name="assignableFunction">
        /// The assignable Function to test.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private static bool IsNullOrUnassigned(ServerSetBuilderType assignableFunction)
        {
            return assignableFunction == null || assignableFunction.CheckStoreAndClearCommand == 0;
        }

        /// <summary>
        /// The delete proxy id pred.
        /// </summary>
        /// <param name="kvp">
        /// The kvp.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private static bool IsUnassignedEntry(KeyValuePair<ulong, ServerSetBuilderType> kvp)
        {
            return kvp.Value.CheckStoreAndClearCommand == 0;
        }

        /// <summary>
        /// The dump lacking control handle count.
        /// </summary>
        /// <param name="pf">
        /// The pf.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private static bool LacksControlHandle(ServerSetBuilderType pf)
        {
            return pf != null && pf.RemoveDriveAndClearCommand == -1;
        }

        /// <summary>
        /// The imperative reconnecting count pred.
        /// </summary>
        /// <param name="af">
        /// The af.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private static bool IsReconnecting(ServerSetBuilderType af)
        {
            return af != null && af.RemoveDriveAndClearCommand == -1;
        }

        /// <summary>
        /// Copy <paramref name="keyValuePair"/> to new proxy function
        /// </summary>
        /// <param name="keyValuePair">
        /// The key Value Pair.
        /// </param>
        /// <returns>
        /// The <see cref="FunctionExpirer"/>.
        /// </returns>
        private static FunctionExpirer CopyExpirer(KeyValuePair<ulong, FunctionExpirer> keyValuePair)
        {
            return new FunctionExpirer(keyValuePair.Value.ProxyFunction) { AddTicks = keyValuePair.Value.AddTicks };
        }

        /// <summary>
        /// Select the expire function tick count to use as key.
        /// </summary>
        /// <param name="functionExpirer">
        /// The function Expirer.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        private static int SelectAddTicks(FunctionExpirer functionExpirer)
        {
            return functionExpirer.AddTicks;
        }

        /// <summary>
        /// Return true if the list location holds a function.
        /// </summary>
        /// <param name="pf">
        /// The pf.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private static bool IsNotNull(ServerSetBuilderType pf)
        {
            return pf != null;
        }

        #endregion

        /// <summary>
        /// Table of control and function ids
        /// </summary>
        private class RemoteAssignment
        {
            #region Constructors and Destructors

            /// <summary>
            /// Initializes a new instance of the <see cref="RemoteAssignment"/> class.
            /// </summary>
            /// <param name="controlId">
            /// The control id.
            /// </param>
            /// <param name="functionId">
            /// The function id.
            /// </param>
            /// <param name="functionLocation">
            /// The function location.
            /// </param>
            public RemoteAssignment(ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
            {
                ControlId = controlId;
                FunctionId = functionId;
                FunctionLocation = functionLocation;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Gets or sets ControlId.
            /// </summary>
            public ControlId ControlId { get; private set; }

            /// <summary>
            /// Gets or sets FunctionId.
            /// </summary>
            public FunctionId FunctionId { get; set; }

            /// <summary>
            /// Gets or sets FunctionLocation.
            /// </summary>
            public AssignerFunctionLocation FunctionLocation { get; set; }

            #endregion

            #region Public Methods and Operators

            /// <summary>
            /// The description.
            /// </summary>
            public void Describe()
            {
                Console.WriteLine("[{0}] <-> [{1} {2}]", ControlId, FunctionId, FunctionLocation);
            }

            #endregion
        }

        /// <summary>
        /// Simple container to keep track of function locations which have
        /// no controls.
        /// </summary>
        private class FunctionExpirer
        {
            #region Constructors and Destructors

            /// <summary>
            /// Initializes a new instance of the <see cref="FunctionExpirer"/> class.
            /// </summary>
            /// <param name="proxyFunction">
            /// The proxy function.
            /// </param>
            public FunctionExpirer(ServerSetBuilderType proxyFunction)
            {
                ProxyFunction = proxyFunction;
                AddTicks = Environment.TickCount;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Gets or sets ProxyFunction.
            /// </summary>
            public ServerSetBuilderType ProxyFunction { get; private set; }

            /// <summary>
            /// Gets or sets AddTicks.
            /// </summary>
            public int AddTicks { get; set; }

            #endregion

            #region Public Methods and Operators

            /// <summary>
            /// Return the tostring.
            /// </summary>
            /// <returns>
            /// The <see cref="string"/>.
            /// </returns>
            public override string ToString()
            {
                return "Add Time: " + AddTicks + " Function:[" + ProxyFunction + "]";
            }

            #endregion
        }
    }
}
