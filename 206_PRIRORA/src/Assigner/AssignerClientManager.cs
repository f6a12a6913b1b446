/*
 * Caches client-side proxy functions for an assigner client and expires the unused ones. A
 * function id maps through its 64-bit hash to a 1-based function handle, which indexes a list
 * whose freed slots are reused. Control-to-function assignments that this client requested are
 * recorded so they can be replayed. A one-shot timer starts a background thread that moves
 * functions with no assignments through a ten-second consider map and then a ten-second expire
 * queue before asking the server to expire them. Bulk recreation pauses expiry while it runs, and
 * console commands expose the state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using static PRIRORA.CmdInterp.ResultOutput;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// Holds its collections under separate locks: proxyFunctionsLock for the list, dictionary and
    /// reuse queue, and the collection objects themselves for the assignment, consider and expire
    /// structures. CheckExpiry nests expireFunctions inside proxyFunctionsLock, so other code that
    /// needs both should take them in that order.
    /// </summary>
    internal class AssignerClientManager
    {
        #region Class vars
        /// <summary>
        /// Remote side for all batch and synchronous proxy calls; also supplies the command level
        /// name and the server location used in log messages.
        /// </summary>
        private readonly PRIRORA.AssignerLib.AssignerClient pbClient;
        /// <summary>
        /// Guards proxyFunctions, proxyFunctionDictionary and proxyFunctionIndexReuse together,
        /// because a handle's slot index and its dictionary entry must change as one step.
        /// </summary>
        private readonly object proxyFunctionsLock = new object();
        /// <summary>
        /// Slot index is function handle minus one; a null entry is a freed slot whose index sits
        /// in proxyFunctionIndexReuse, so the list never shrinks except in
        /// PurgeProxyFunctionsWithNoControls.
        /// </summary>
        private readonly List<ProxyFunction> proxyFunctions = new List<ProxyFunction>();
        // Holds all the proxy functions which belong to this batch build client object
        private readonly Dictionary<ulong, ProxyFunction> proxyFunctionDictionary = new Dictionary<ulong, ProxyFunction>();
        // Keeps track of unassigned/expired proxy function spots allowing the client to add new functions at the hole creating function handles for the locations in the proxy function list
        private readonly Queue<int> proxyFunctionIndexReuse = new Queue<int>();
        // Keeps track of control to function id mapping for controls we have asked to assign to proxy functions
        private readonly Dictionary<ulong, RemoteAssignment> assignments = new Dictionary<ulong, RemoteAssignment>();

        /*
         * 
         * Proxy functions are kept in a list and a dictionary, we mark functions for expiry and kill them after some time to avoid spinning up a thread to expire each function as we create it
         * This is done by a timer which calls us back every 10s. We do this to avoid constantly creating functions which may be used repeatedly.
         * 
         */

        // This is where we stash functions to be expired
        private readonly Queue<ExpireFunctionDetails> expireQueue = new Queue<ExpireFunctionDetails>();
        // This is where we add functions to be considered for expiry
        private readonly Dictionary<ulong, ExpireFunctionDetails> expireFunctions = new Dictionary<ulong, ExpireFunctionDetails>();
        // This is a timer to kick expiry
        private readonly Timer expiryTimer;
        // Used to lock to avoid expiry thread running more than once at a time
        private readonly object expiryThreadStartLock = new object();
        /// <summary>
        /// Non-null only while CheckExpiry is running; it is set under expiryThreadStartLock and
        /// cleared in CheckExpiry's finally block, which is what the recreate methods poll for.
        /// </summary>
        private Thread expiryThread;

        // true while we are synchronously recreating proxy functions, we do not want to expire functions during this.
        private bool recreatingProxyFunctionsForAllFunctions;

        /// <summary>
        /// Incremented by CheckExpiry for each expire request sent; shown by DumpState as total
        /// expiries.
        /// </summary>
        private int volatileExpiryCounter;
        /// <summary>
        /// Incremented only when the server confirms an expiry in ServerHasExpiredControlFunction;
        /// shown as total expiry replies.
        /// </summary>
        private int counterUpdateCounter;

        /// <summary>
        /// Static, so every constructor call overwrites it and all instances trace to the source
        /// passed most recently.
        /// </summary>
        private static SeverityTraceSource traceSource;

        // Counters used to accumulate times used for RemoteFindFunction - in ticks, these are just for information.
        private long totalTimeFindServerFunction;
        /// <summary>
        /// Sum of Stopwatch ticks spent on cache hits in FindServerFunction; the non-local total
        /// covers misses, including the remote create call.
        /// </summary>
        private long totalTimeFindServerFunctionLocal;
        private int countFindServerFunction;
        private int countFindServerFunctionLocal;

        internal PRIRORA.AssignerLib.AssignerClient ParentClient { get { return pbClient; } }

        #endregion
        #region Constructors etc.
        /// <summary>
        /// The timer is one-shot: it first fires after sixty seconds and is then re-armed for ten
        /// seconds by CheckExpiry or by the callback itself, so at most one expiry pass is
        /// scheduled at a time. SetupMenu needs pbClient, so the client is stored first.
        /// </summary>
        public AssignerClientManager(PRIRORA.AssignerLib.AssignerClient client, SeverityTraceSource severityTraceSource, CmdLevel menu)
        {
            pbClient = client;
            traceSource = severityTraceSource;
            expiryTimer = new Timer(ExpireTimerCallback, this, 60000, Timeout.Infinite);
            SetupMenu(menu);
        }
        #endregion
        #region Client interface methods
        /// <summary>
        /// Counts occupied slots with no assignments; freed null slots are skipped.
        /// </summary>
        private int NumberOfUnassignedProxyFunctions()
        {
            lock (proxyFunctionsLock)
            {
                return proxyFunctions.Count(p => p != null && p.AssignmentCount == 0);
            }
        }
        public void DisableInput()
        {
            pbClient.DisableInputtimout();
        }
        public void EnableInput()
        {
            pbClient.EnableInputTimoutAfterDelay();
        }
        /// <summary>
        /// Returns the cached proxy for the id's hash, or creates one in a reused or new slot and
        /// asks the server for its control in a batch. The remote call is made outside the lock,
        /// and a failure there is only logged, so the new function stays cached and is still
        /// returned.
        /// </summary>
        public ProxyFunction FindServerFunction(FunctionId functionId)
        {
            Stopwatch timer = Stopwatch.StartNew();
            ProxyFunction proxyFunction;
            int functionHandle;
            lock (proxyFunctionsLock)
            {
                // Lookup is by hash only; functions removed here by CheckExpiry miss and get a
                // fresh proxy and handle even if their old slot is still occupied.
                proxyFunctionDictionary.TryGetValue(functionId.HashU64, out proxyFunction);
                if (proxyFunction != null)
                {
                    // Found a matching proxy function
                    timer.Stop();
                    Interlocked.Add(ref totalTimeFindServerFunctionLocal, timer.ElapsedTicks);
                    Interlocked.Increment(ref countFindServerFunctionLocal);
                    return proxyFunction;
                }

                // No matching function, simulate server and create and return a new proxy function
                bool recycling = false;
                // Handles are slot index plus one. With three slots and an empty reuse queue the
                // handle is 4 and the function is appended at index 3; if index 1 is queued for
                // reuse the handle is 2 and slot 1 is overwritten.
                if (proxyFunctionIndexReuse.Count == 0)
                {
                    functionHandle = proxyFunctions.Count + 1;
                }
                else
                {
                    functionHandle = proxyFunctionIndexReuse.Dequeue() + 1;
                    recycling = true;
                }
                proxyFunction = new ProxyFunction(functionId, functionHandle, this);

                if (recycling)
                {
                    proxyFunctions[functionHandle - 1] = proxyFunction;
                }
                else
                {
                    proxyFunctions.Add(proxyFunction);
                }
                // Add throws on a duplicate key; the lookup above under the same lock ensures the
                // hash is absent here.
                proxyFunctionDictionary.Add(functionId.HashU64, proxyFunction);
            }

            try
            {
                // Runs after the lock is released so that a slow or failing remote call does not
                // block other lookups.
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "FindServerFunction: calling CreateProxyControl");
                pbClient.CreateProxyControlBatch(functionHandle, functionId);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "FindServerFunction: failed calling CreateProxy: {0}.", ex.Message);
            }

            timer.Stop();
            Interlocked.Add(ref totalTimeFindServerFunction, timer.ElapsedTicks);
            Interlocked.Increment(ref countFindServerFunction);
            return proxyFunction;
        }
        /// <summary>
        /// Records the latest function and location per control hash, so a second assignment of the
        /// same control replaces the first, and RemakeRemoteAssignments can replay the entries
        /// later. The batch request is sent after the lock is released.
        /// </summary>
        internal void AssignProxyControl(ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
        {
            lock (assignments)
            {
                RemoteAssignment assignment;
                if (assignments.TryGetValue(controlId.HashU64, out assignment))
                {
                    // Assigning the same control twice, replace function id and control location
                    assignment.FunctionId = functionId;
                    assignment.FunctionLocation = functionLocation;
                }
                else
                {
                    assignments.Add(controlId.HashU64, new RemoteAssignment(controlId, functionId, functionLocation));
                }
            }

            pbClient.MakeAssignmentBatch(functionId, functionLocation, controlId);
        }
        /// <summary>
        /// Maps a 1-based handle back to its slot. Both an out-of-range handle and a freed slot are
        /// logged and yield null, so callers must check for null.
        /// </summary>
        internal ProxyFunction GetProxyFunction(int functionHandle)
        {
            ProxyFunction proxyFunction = null;
            lock (proxyFunctionsLock)
            {
                if (functionHandle >= 1 && functionHandle <= proxyFunctions.Count)
                {
                    if (proxyFunctions[functionHandle - 1] != null)
                    {
                        proxyFunction = proxyFunctions[functionHandle - 1];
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
            return proxyFunction;
        }
        /// <summary>
        /// Stops expiry, optionally compacts the cache, then drops every function's control handle
        /// and empties both expiry structures so that nothing pending is expired against handles
        /// that no longer exist.
        /// </summary>
        internal void ClearControlHandlesForAllFunctions(bool purge)
        {
            try
            {
                // Setting the flag under the same lock that ExpireTimerCallback checks ensures
                // that no new expiry thread starts after this point.
                lock (expiryThreadStartLock)
                {
                    recreatingProxyFunctionsForAllFunctions = true;
                }
                // Polls until an expiry pass already running has finished, because that pass could
                // still release slots or send expire requests.
                while (expiryThread != null)
                {
                    Thread.Sleep(100);
                }
                if (purge)
                {
                    PurgeProxyFunctionsWithNoControls();
                }
                lock (proxyFunctionsLock)
                {
                    foreach (ProxyFunction function in proxyFunctions)
                    {
                        if (function != null)
                        {
                            function.ClearControlHandle();
                        }
                    }
                }
                lock (expireFunctions)
                {
                    expireFunctions.Clear();
                }
                lock (expireQueue)
                {
                    expireQueue.Clear();
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ClearControlHandlesForAllFunctions: Got exception {0}", ex);
            }
            finally
            {
                // Reset even on exception so that expiry resumes with the next timer tick.
                recreatingProxyFunctionsForAllFunctions = false;
            }
        }
        /// <summary>
        /// Compacts the list by removing freed slots and unassigned functions, then renumbers the
        /// survivors. For example, [A assigned, null, B unassigned, C assigned] becomes [A, C] with
        /// handles 1 and 2. The reuse queue is cleared because no holes remain.
        /// </summary>
        private void PurgeProxyFunctionsWithNoControls()
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "PurgeProxyFunctionsWithNoControls: Purging functions without controls...");
            int totalDictionaryRemoved = 0;
            int totalListRemoved;
            lock (proxyFunctionsLock)
            {
                // The list count includes null slots, so it can differ from the dictionary count
                // logged below.
                totalListRemoved = proxyFunctions.RemoveAll(p => p == null || p.AssignmentCount == 0);

                foreach (var function in proxyFunctionDictionary.Where(p => p.Value.AssignmentCount == 0).ToList())
                {
                    ++totalDictionaryRemoved;
                    proxyFunctionDictionary.Remove(function.Key);
                }

                // Re-map the proxy index of the proxy functions
                for (int i = 0; i < proxyFunctions.Count; ++i)
                {
                    // Renumbering changes handles the server may hold, so this is only called from
                    // ClearControlHandlesForAllFunctions just before control handles are cleared
                    // and recreated.
                    proxyFunctions[i].UpdateFunctionHandle(i + 1);
                }
                proxyFunctionIndexReuse.Clear();
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "PurgeProxyFunctionsWithNoControls: Removed {0} from list {1} from dictionary.", totalListRemoved, totalDictionaryRemoved);
        }
        /// <summary>
        /// Asks the server for a new control for every cached function while expiry is paused. With
        /// throttle set it uses batch calls, whose results arrive later, and can wait for them;
        /// otherwise each call is synchronous and a -1 result is logged. An exception stops the
        /// loop and makes the result false. attempted counts snapshot entries, including null
        /// slots.
        /// </summary>
        internal bool RecreateProxyControlsForAllFunctions(bool throttle, bool wait, out int attempted)
        {
            int tickStart = Environment.TickCount;

            bool success = true;
            try
            {
                lock (expiryThreadStartLock)
                {
                    recreatingProxyFunctionsForAllFunctions = true;
                }
                while (expiryThread != null)
                {
                    Thread.Sleep(100);
                }
                traceSource.TraceEvent(TraceEventType.Information, 0, "RecreateProxyControlsForAllFunctions: Recreating proxy controls for {0} proxy functions for location {1}", proxyFunctions.Count, pbClient.ServerLocationFromClient);
                // Take a local copy of the list reference and do not hold the lock for relatively long time loop
                List<ProxyFunction> localCopyProxyFunctions;
                lock (proxyFunctionsLock)
                {
                    // Works on a copy so the lock is not held across one remote call per function;
                    // functions added meanwhile are not recreated by this pass.
                    localCopyProxyFunctions = new List<ProxyFunction>(proxyFunctions);
                }
                int totalTicks = 0;
                foreach (ProxyFunction function in localCopyProxyFunctions)
                {
                    if (function != null)
                    {
                        int controlHandle = -1;
                        try
                        {
                            if (traceSource.Switch.ShouldTrace(TraceEventType.Warning) && function.ControlHandle != -1)
                            {
                                traceSource.TraceEvent(TraceEventType.Warning, 0, "RecreateProxyControlsForAllFunctions: function {0} at location {1} has unexpectedly valid control handle {2}", function, pbClient.ServerLocationFromClient, function.ControlHandle);
                            }
                            function.ClearControlHandle();
                            if (throttle)
                            {
                                pbClient.CreateProxyControlBatch(function.FunctionHandle, new FunctionId(function.Id));
                                // The check runs before the increment, so a 20 ms pause follows
                                // the 1st, 101st, 201st call and so on. With 250 functions that is
                                // three pauses.
                                if (totalTicks++ % 100 == 0)
                                {
                                    Thread.Sleep(20);
                                }
                            }
                            else
                            {
                                controlHandle = pbClient.CreateProxyControl(function.FunctionHandle, new FunctionId(function.Id));
                            }
                        }
                        catch (Exception ex)
                        {
                            success = false;
                            traceSource.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForAllFunctions: Encountered exception {0}", ex);
                            break;
                        }
                        if (!throttle && controlHandle == -1)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForAllFunctions: Failed to recreate proxy control for function {0} at location {1}", function, pbClient.ServerLocationFromClient);
                        }
                    }
                }

                attempted = localCopyProxyFunctions.Count;
                // Waiting makes sense only for batch calls, since synchronous calls have already
                // returned their control handles.
                if (throttle && wait && localCopyProxyFunctions.Count > 0 && success)
                {
                    WaitForProxyFunctionsToConnect(localCopyProxyFunctions, 30000, false);
                }
            }
            finally
            {
                recreatingProxyFunctionsForAllFunctions = false;
            }
            traceSource.TraceEvent(TraceEventType.Information, 0, "RecreateProxyControlsForAllFunctions: Recreating proxy controls for all proxy functions for location {0} completed {1} after {2}", pbClient.ServerLocationFromClient, success ? "OK" : "with WCF exceptions", Environment.TickCount - tickStart);
            return success;
        }
        /// <summary>
        /// Polls once a second until no function in the list is waiting for a control or waitFor
        /// milliseconds pass, then recounts and logs any still outstanding. Returns true only when
        /// none are outstanding.
        /// </summary>
        private bool WaitForProxyFunctionsToConnect(List<ProxyFunction> functionList, int waitFor, bool showProgress)
        {
            int lastCount = 0;
            int start = Environment.TickCount;
            // This compares the elapsed ticks, so the check stays right when TickCount wraps
            // around to negative.
            while ((Environment.TickCount - start) < waitFor)
            {
                int outstanding = functionList.Count(p => p != null && p.IsWaitingForControl());
                // lastCount starts at 0, so the no-progress exit can happen only from the second
                // poll on, and only when showProgress is true; both calls in this file pass false.
                if (outstanding == 0 || (outstanding == lastCount && showProgress))
                {
                    // outstanding == lastCount -> No progress made, abandon trying to reconnect, a few functions expired or do not exist anymore for this process.
                    break;
                }
                lastCount = outstanding;
                Thread.Sleep(1000);
            }
            int scoOutstanding = functionList.Count(p => p != null && p.IsWaitingForControl());
            if (scoOutstanding > 0)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "WaitForProxyFunctionsToConnect: Failed to reconnect {0} of {1} proxy functions at location {2} after {3}ms.", scoOutstanding, functionList.Count, pbClient.ServerLocationFromClient, Environment.TickCount - start);
            }
            return scoOutstanding == 0;
        }
        /// <summary>
        /// Waits on a snapshot of the current slots so that the one-second polling loop runs
        /// without holding the lock.
        /// </summary>
        public bool WaitForProxyFunctionsToConnect(int waitFor)
        {
            List<ProxyFunction> localCopyProxyFunctions;
            lock (proxyFunctionsLock)
            {
                localCopyProxyFunctions = new List<ProxyFunction>(proxyFunctions);
            }
            return WaitForProxyFunctionsToConnect(localCopyProxyFunctions, waitFor, false);
        }


        /// <summary>
        /// Re-requests the control synchronously for one cached function; an unknown id does
        /// nothing. The assert checks the full id against the hash match, and an exception from the
        /// remote call is treated like a -1 handle and logged.
        /// </summary>
        internal void RecreateProxyControlsForThisFunction(FunctionId id)
        {
            ProxyFunction proxyFunction;
            lock (proxyFunctionsLock)
            {
                proxyFunctionDictionary.TryGetValue(id.HashU64, out proxyFunction);
            }
            if (proxyFunction != null)
            {
                PriroraAssert.Assert(proxyFunction.Id.DetailsAreEqual(id), "RecreateProxyControlsForThisFunction: Found the wrong proxy function. Hash collision?");
                // A function that already holds a handle is only warned about and still recreated.
                if (proxyFunction.ControlHandle != -1)
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0, "RecreateProxyControlsForThisFunction: Asked to recreate proxy control for a function {0} at location {1} which I already have a control handle for.", proxyFunction, pbClient.ServerLocationFromClient);
                }
                int controlHandle;
                try
                {
                    controlHandle = pbClient.CreateProxyControl(proxyFunction.FunctionHandle, new FunctionId(proxyFunction.Id));
                }
                catch (Exception)
                {
                    controlHandle = -1;
                }

                if (controlHandle == -1)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForThisFunction: Failed to recreate proxy control for function {0} at location {1}", proxyFunction, pbClient.ServerLocationFromClient);
                }
            }
        }

        /// <summary>
        /// Replays every recorded assignment through AssignProxyControl, which overwrites the entry
        /// with the same values and sends the batch request again.
        /// </summary>
        internal void RemakeRemoteAssignments()
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for...", pbClient.ServerLocationFromClient);
            Dictionary<ulong, RemoteAssignment> assignmentsList;
            lock (assignments)
            {
                // The copy keeps the assignments lock from being held across one remote call per
                // assignment.
                assignmentsList = new Dictionary<ulong, RemoteAssignment>(assignments);
            }
            traceSource.TraceEvent(TraceEventType.Information, 0, "RemakeRemoteAssignments: There are {0} remote assignments for {1}...", assignmentsList.Count, pbClient.ServerLocationFromClient);
            foreach (var assignment in assignmentsList)
            {
                AssignProxyControl(assignment.Value.ControlId, assignment.Value.FunctionId, assignment.Value.FunctionLocation);
            }
            traceSource.TraceEvent(TraceEventType.Information, 0, "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for completed.", pbClient.ServerLocationFromClient);
        }
        #endregion
        #region Function Cache tuning methods

        /// <summary>
        /// Starts CheckExpiry on a lowest-priority thread unless a recreation is running or an
        /// expiry thread already exists. During recreation it only re-arms the timer for ten
        /// seconds; when a thread is started, that thread's finally block re-arms it.
        /// </summary>
        private void ExpireTimerCallback(object data)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ExpireTimerCallback");
                // The flag is checked without the lock for speed and again under it, because a
                // recreate method may set it between the two checks.
                if (!recreatingProxyFunctionsForAllFunctions)
                {
                    lock (expiryThreadStartLock)
                    {
                        if (recreatingProxyFunctionsForAllFunctions)
                        {
                            expiryTimer.Change(10000, Timeout.Infinite);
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
                    expiryTimer.Change(10000, Timeout.Infinite);
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ExpireTimerCallback failed with {0}", e);
                // Rethrows only when the process is set to end on unhandled exceptions; otherwise
                // the failure is only logged.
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

        /// <summary>
        /// Only functions that hold a control handle are considered. A duplicate add keeps the
        /// existing entry and its older timestamp, so repeated calls do not postpone expiry.
        /// </summary>
        public void AddProxyFunctionForExpiry(ProxyFunction function)
        {
            lock (expireFunctions)
            {
                if (function.ControlHandle != -1 && !expireFunctions.ContainsKey(function.Id.HashU64))
                {
                    expireFunctions.Add(function.Id.HashU64, new ExpireFunctionDetails(function));
                }
            }
        }
        /// <summary>
        /// Removing an id that is not present does nothing, so this can be called for any function.
        /// </summary>
        public void RemoveProxyFunctionFromExpiry(ProxyFunction function)
        {
            lock (expireFunctions)
            {
                expireFunctions.Remove(function.Id.HashU64);
            }
        }

        /// <summary>
        /// Runs one expiry pass in two stages. First, consider-map entries older than ten seconds
        /// whose timestamp is unchanged since the snapshot leave the dictionary and enter the
        /// expire queue. Then, queue entries older than ten more seconds that still have no
        /// assignments are sent to the server for expiry. A function added at tick 100000 is
        /// skipped at 105000, queued at 115000 and expired no earlier than tick 125001.
        /// </summary>
        private void CheckExpiry()
        {
            try
            {
                ThreadManager.Add();
                // Stash a timestamped copy of all the ProxyFunctions which are not assigned so they can (if they do not disappear in the meantime) be put in the expire queue so they
                // can be marked as expired.
                List<ExpireFunctionDetails> functionsSnapshot = new List<ExpireFunctionDetails>();
                lock (expireFunctions)
                {
                    // The copies keep the original AddTicks so they can be compared with the live
                    // entries later; a function removed and re-added in the meantime gets a new
                    // timestamp and so fails that comparison.
                    functionsSnapshot.AddRange(expireFunctions.Select(i => new ExpireFunctionDetails(i.Value.ProxyFunction) { AddTicks = i.Value.AddTicks }));
                }
                if (functionsSnapshot.Count > 0)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "CheckExpiry: {0} proxy functions in expire list.", functionsSnapshot.Count);
                }

                // Get all the not-assigned functions stashed for expiry in the order we check them, oldest first
                foreach (ExpireFunctionDetails function in functionsSnapshot.OrderBy(p => p.AddTicks))
                {
                    // The snapshot is sorted oldest first, so the first entry that is too recent
                    // ends the stage for every later entry as well.
                    if (function.AddTicks + 10000 >= Environment.TickCount)
                    {
                        // Function has been considered for expiry less than ten seconds ago, so eliminate by exiting loop as we add more recent functions as we
                        // traverse the snapshot to put in the expire list.
                        break;
                    }
                    // Takes proxyFunctionsLock before expireFunctions because the dictionary
                    // removal and the consider-map check must happen as one step.
                    lock (proxyFunctionsLock)
                    {
                        lock (expireFunctions)
                        {
                            ExpireFunctionDetails definiteFunction;
                            if (expireFunctions.TryGetValue(function.ProxyFunction.Id.HashU64, out definiteFunction))
                            {
                                if (function.AddTicks == definiteFunction.AddTicks)
                                {
                                    // function is in expire map, and both snaphot and definite use the same addTicks indicating this function has not been assigned since we took the snapshot time.
                                    // become volatile as not assigned, mark it for expiry and put it in the expire queue
                                    proxyFunctionDictionary.Remove(function.ProxyFunction.Id.HashU64);
                                    lock (expireQueue)
                                    {
                                        function.AddTicks = Environment.TickCount;
                                        expireQueue.Enqueue(function);
                                    }
                                    // If we do not do this we will keep trying to add it to the expire queue every ten seconds!
                                    expireFunctions.Remove(function.ProxyFunction.Id.HashU64);
                                }
                                else
                                {
                                    // We snapshot the functions at ten second intervals but the function's time is renewed when it is assigned, so we do not expire it if it has been
                                    // re-assigned inside the ten seconds it sits in house after each snapshot.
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

                int total = 0;
                while (true)
                {
                    ExpireFunctionDetails function;
                    lock (expireQueue)
                    {
                        // Go through the expireQueue looking at the first function to see if it has been in the expire queue long enough to remove
                        function = (expireQueue.Count > 0) && ((Environment.TickCount - expireQueue.Peek().AddTicks) > 10000) ? expireQueue.Dequeue() : null;
                    }
                    if (function == null)
                    {
                        // No functions have been in the volatile list long enough to expire, so exit the loop
                        break;
                    }

                    if (function.ProxyFunction.AssignmentCount == 0)
                    {
                        // Servers at version 4 or later confirm each expiry, so the slot is freed
                        // later in ServerHasExpiredControlFunction; for older servers the slot is
                        // released and queued for reuse at once.
                        if (pbClient.ServiceVersion >= 4)
                        {
                            pbClient.ExpireProxyControlBatch(function.ProxyFunction.ControlHandle, function.ProxyFunction.FunctionHandle, function.ProxyFunction.Id);
                            function.ProxyFunction.MarkExpiring();
                        }
                        else
                        {
                            pbClient.ExpireProxyControlBatch(function.ProxyFunction.ControlHandle, function.ProxyFunction.FunctionHandle, function.ProxyFunction.Id);
                            int index = function.ProxyFunction.FunctionHandle;
                            function.ProxyFunction.Release();
                            lock (proxyFunctionsLock)
                            {
                                proxyFunctions[index - 1] = null;
                                proxyFunctionIndexReuse.Enqueue(index - 1);
                            }
                        }
                        total++;
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Assigned function in expire queue! {0}", function);
                        // The function is re-queued with a fresh timestamp instead of dropped, so
                        // it is checked again on a later pass.
                        function.AddTicks = Environment.TickCount;
                        lock (expireQueue)
                        {
                            expireQueue.Enqueue(function);
                        }
                    }
                }
                if (total > 0)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "CheckExpiry: Expired {0} proxy functions...", total);
                    volatileExpiryCounter += total;
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Failed {0}", ex);
            }
            finally
            {
                lock (expiryThreadStartLock)
                {
                    expiryThread = null;
                }
                // Runs even after an exception, so the next expiry pass is always scheduled ten
                // seconds after this one ends.
                expiryTimer.Change(10000, Timeout.Infinite);
            }
        }
        #endregion
        #region Server to client call backs
        /// <summary>
        /// Completes an expiry started by CheckExpiry for servers of version 4 or later. The slot
        /// is released and made reusable only when it holds a function marked as expiring whose
        /// function and control handles both match the server's values; every other case is logged
        /// and leaves the slot untouched.
        /// </summary>
        public void ServerHasExpiredControlFunction(int functionHandle, int controlHandle)
        {
            lock (proxyFunctionsLock)
            {
                // A handle of 0 or one past the end of the list is logged and ignored.
                if (functionHandle < 1 || functionHandle > proxyFunctions.Count)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Called with out-of-range functionHandle {0} proxy list length is {1}", functionHandle, proxyFunctions.Count);
                }
                else if (proxyFunctions[functionHandle - 1] != null)
                {
                    if (proxyFunctions[functionHandle - 1].IsExpiring())
                    {
                        if (proxyFunctions[functionHandle - 1].HandlesMatch(functionHandle, controlHandle))
                        {
                            proxyFunctions[functionHandle - 1].Release();
                            proxyFunctions[functionHandle - 1] = null;
                            proxyFunctionIndexReuse.Enqueue(functionHandle - 1);
                            counterUpdateCounter++;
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
        /// Lists dictionary entries only, so functions already queued for expiry are left out even
        /// while their slots are occupied. The filter runs under the lock, and a null filter
        /// returns all entries.
        /// </summary>
        internal AssignableFunction[] GetProxyFunctions(Filter<AssignableFunction> filter)
        {
            lock (proxyFunctionsLock)
            {
                IEnumerable<AssignableFunction> functions = proxyFunctionDictionary.Values.AsEnumerable<AssignableFunction>();

                return filter == null
                    ? functions.ToArray()
                    : filter(functions).ToArray();
            }
        }
        #endregion
        #region CommandLine
        /// <summary>
        /// Builds a command level named after the client, adds the client's own terminal commands
        /// to it, and then attaches it under the parent level.
        /// </summary>
        private void SetupMenu(CmdLevel parentLevel)
        {
            CmdLevel menuLevel = new CmdLevel(pbClient.CommandLevelName, "Assigner client diagnostics");

            menuLevel.AddCmd(new Cmd("LRass", "List remote assignments", ListRemoteAssignments));
            menuLevel.AddCmd(new Cmd("RRass", "Remake remote assignments", RemakeRemoteAssignmentsCommand));
            menuLevel.AddCmd(new Cmd("RPfuncs", "[async t/f] Reconnect all proxy functions.", RecreateAllProxyFunctions));
            menuLevel.AddCmd(new Cmd("ShowRinfo", "Show the remote server info", ShowRemoteInfo));
            menuLevel.AddCmd(new ListProxyFunctionsCommand("LPfuncs", "[options] List proxy functions (case sensitive) Help for options.", null, this).Cmd);

            pbClient.AddTerminalCommands(menuLevel);

            parentLevel.AddCmd(menuLevel);
        }

        private void ListRemoteAssignments()
        {
            lock (assignments)
            {
                foreach (KeyValuePair<ulong, RemoteAssignment> pair in assignments)
                {
                    pair.Value.Display();
                }
            }
        }

        private void RemakeRemoteAssignmentsCommand()
        {
            RemakeRemoteAssignments();
        }

        /// <summary>
        /// Takes an optional boolean argument, which is passed as the throttle flag, so true means
        /// batch calls plus a wait for the replies. Control handles are cleared without purging
        /// first, and the time reported covers both steps.
        /// </summary>
        private void RecreateAllProxyFunctions()
        {
            bool async = false;
            if (!Singleton<Interp>.Instance.EndOfLine())
            {
                async = Singleton<Interp>.Instance.GetBoolean();
            }

            Console.WriteLine("RecreateProxyControlsForAllFunctions {0}", async ? "asynchronously" : "in-line");
            int tickStartWholeCommand = Environment.TickCount;
            ClearControlHandlesForAllFunctions(false);
            int count;
            bool success = RecreateProxyControlsForAllFunctions(async, true, out count);
            int tickEnd = Environment.TickCount;
            Console.WriteLine("RecreateProxyControlsForAllFunctions {0} after {1}ms", success ? "completed" : "FAILED", tickEnd - tickStartWholeCommand);
            if (success)
            {
                Console.WriteLine("Reconnected {0} at {1}ms/ProxyControl.", count, ((float)(tickEnd - tickStartWholeCommand)) / count);
            }
        }

        private void ShowRemoteInfo()
        {
            Console.WriteLine("Remote server info for {0}", pbClient.CommandLevelName);
            DumpState("  ");
        }

        /// <summary>
        /// Reads each figure under its own lock, so the printed values come from slightly different
        /// moments and need not match each other exactly.
        /// </summary>
        internal void DumpState(string indent)
        {
            int proxyFunctionsCount;
            int proxyFunctionsListLength;
            int proxyFunctionsListEntries;
            int proxyFunctionReuseQueueCount;

            lock (proxyFunctionsLock)
            {
                proxyFunctionsCount = proxyFunctionDictionary.Count;
                proxyFunctionsListLength = proxyFunctions.Count;
                proxyFunctionsListEntries = proxyFunctions.Count(p => p != null);
                proxyFunctionReuseQueueCount = proxyFunctionIndexReuse.Count;
            }

            int expireFunctionsCount;
            lock (expireFunctions)
            {
                expireFunctionsCount = expireFunctions.Count;
            }
            int expireQueueCount;
            lock (expireQueue)
            {
                expireQueueCount = expireQueue.Count;
            }
            int assignmentsCount;
            lock (assignments)
            {
                assignmentsCount = assignments.Count;
            }

            Console.WriteLine("{0}Proxy function dictionary count [{1}]", indent, proxyFunctionsCount);
            Console.WriteLine("{0}Proxy function list length [{1}]", indent, proxyFunctionsListLength);
            Console.WriteLine("{0}Proxy function list locations which have a function[{1}]", indent, proxyFunctionsListEntries);
            Console.WriteLine("{0}Spare index queue count [{1}]", indent, proxyFunctionReuseQueueCount);
            Console.WriteLine("{0}Proxy functions considered for expiry [{1}]", indent, expireFunctionsCount);
            Console.WriteLine("{0}Expiring functions [{1}]", indent, expireQueueCount);
            Console.WriteLine("{0}Total expiries [{1}] Total expiry replies [{2}]", indent, volatileExpiryCounter, counterUpdateCounter);
            Console.WriteLine("{0}Proxy functions which are not assigned [{1}]", indent, NumberOfUnassignedProxyFunctions());

            Console.WriteLine("{0}Number of remote finds [{1}]", indent, countFindServerFunction);
            Console.WriteLine("{0}Number of local finds [{1}]", indent, countFindServerFunctionLocal);
            // Converts ticks to milliseconds by dividing by Frequency/1000. With a Frequency of
            // 10,000,000, 50,000 ticks over 10 finds gives 5 ms in total and 0.5 ms on average.
            Console.WriteLine("{0}Average time for remote find [{1}ms]", indent, totalTimeFindServerFunction / ((float)Stopwatch.Frequency / 1000) / countFindServerFunction);
            Console.WriteLine("{0}Average time for local find [{1}ms]", indent, totalTimeFindServerFunctionLocal / ((float)Stopwatch.Frequency / 1000) / countFindServerFunctionLocal);
            Console.WriteLine("{0}Total time for remote finds [{1}ms]", indent, totalTimeFindServerFunction / ((float)Stopwatch.Frequency / 1000));
            Console.WriteLine("{0}Total time for local finds [{1}ms]", indent, totalTimeFindServerFunctionLocal / ((float)Stopwatch.Frequency / 1000));

            Console.WriteLine("{0}Remote assignments [{1}]", indent, assignmentsCount);
        }
        #endregion
        /// <summary>
        /// Gives a one-line summary; the proxy count is the list length, which includes freed
        /// slots.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: Connected={1} Proxies={2} Assignments={3}", pbClient.CommandLevelName, pbClient.IsConnected() ? "Yes" : "No", proxyFunctions.Count, assignments.Count);
        }
        #region Nested classes - RemoteAssignment and ExpireFunctionDetail
        /// <summary>
        /// Links a control id to the function and location it was last asked to use; the function
        /// and location can be set because AssignProxyControl overwrites them for a repeated
        /// control.
        /// </summary>
        private class RemoteAssignment
        {
            private readonly ControlId controlId;
            private FunctionId functionId;
            private AssignerFunctionLocation functionLocation;

            public RemoteAssignment(ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
            {
                this.controlId = controlId;
                FunctionId = functionId;
                FunctionLocation = functionLocation;
            }

            public ControlId ControlId { get { return controlId; } }
            public FunctionId FunctionId { get { return functionId; } set { functionId = value; } }
            public AssignerFunctionLocation FunctionLocation { get { return functionLocation; } set { functionLocation = value; } }

            public void Display()
            {
                Console.WriteLine("[{0}] <-> [{1} {2}]", ControlId, FunctionId, FunctionLocation);
            }
        }
        /// <summary>
        /// Pairs a function with the tick count at which it entered the consider map or the expire
        /// queue; CheckExpiry both compares and resets AddTicks.
        /// </summary>
        private class ExpireFunctionDetails
        {
            private readonly ProxyFunction proxyFunction;
            private int addTicks;
            public ExpireFunctionDetails(ProxyFunction proxyFunction)
            {
                this.proxyFunction = proxyFunction;
                // Stamped at creation, so a function re-added after removal gets a new timestamp,
                // which CheckExpiry uses to tell it apart from the copy it made earlier.
                AddTicks = Environment.TickCount;
            }
            public ProxyFunction ProxyFunction { get { return proxyFunction; } }
            public int AddTicks { get { return addTicks; } set { addTicks = value; } }
            public override string ToString()
            {
                return string.Format("Add Time: {0} Function:[{1}]", AddTicks, ProxyFunction);
            }
        }
        #endregion
    }
}
