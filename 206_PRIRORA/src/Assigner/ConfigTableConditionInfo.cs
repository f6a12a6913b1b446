/*
 * Keeps the client-side table of proxy functions for an AssignerClient, hands out 1-based function
 * handles for them, and asks the server to create, remake and expire the matching proxy controls.
 * Each proxy is held in two places: a list indexed by handle minus one, whose freed slots are
 * reused through a queue of spare indexes, and a dictionary keyed by the function id's 64-bit
 * hash. functionLock guards both. Functions reported through ConnectFunction become expiry
 * candidates. A one-shot timer starts a low-priority thread that moves candidates older than ten
 * seconds into an expiring queue, and sends their expiry to the server once they have waited there
 * another ten seconds. Bulk reconnects first pause expiry and wait for that thread to end. Remote
 * assignments are recorded so they can be sent again, and console diagnostic commands print the
 * table's counters.
 */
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

namespace PRIRORA.Assigner
{
    internal class ConfigTableConditionInfo
    {
        #region PrivateDataMembers_and_Constant...

        private const int firstFunctionHandle = 1;

        /// <summary>
        /// Default time in milliseconds that AddToolbar waits for functions to connect again after
        /// an asynchronous recreation.
        /// </summary>
        private const int registrationWaitMsecs = 30000;
        /// <summary>
        /// Time in milliseconds an entry must sit in expiringQueue before its expiry is sent to the
        /// server.
        /// </summary>
        private const int expireReplyDelayMsecs = 10000;
        /// <summary>
        /// Delay in milliseconds before the expiry timer first fires after construction.
        /// </summary>
        private const int initialExpireDelayMsecs = 60000;
        /// <summary>
        /// Used twice: as the age in milliseconds a candidate must exceed before it is queued for
        /// expiry, and as the delay before the timer fires again.
        /// </summary>
        private const int expireDelayMsecs = 10000;
        private readonly AssignerClient client;
        /// <summary>
        /// Guards proxyFunctions, proxyFunctionMap and spareIndexes. When locks are nested,
        /// functionLock is taken first, then expireCandidates, then expiringQueue, as in JoinIcon.
        /// remoteAssignments and expireThreadLock are not nested with these anywhere in this class.
        /// </summary>
        private readonly object functionLock = new object();
        /// <summary>
        /// Entry at index i holds the function whose handle is i + 1. A null entry marks a freed
        /// slot whose index waits in spareIndexes.
        /// </summary>
        private readonly List<DriveLayoutConditionInfo> proxyFunctions = new List<DriveLayoutConditionInfo>();
        /// <summary>
        /// Keyed by FunctionId.HashU64. JoinIcon removes an entry as soon as it queues the function
        /// for expiry, so a later RebuildBookmark for that id builds a new proxy in a new slot.
        /// </summary>
        private readonly Dictionary<ulong, DriveLayoutConditionInfo> proxyFunctionMap = new Dictionary<ulong, DriveLayoutConditionInfo>();
        /// <summary>
        /// Zero-based indexes of null slots in proxyFunctions. RebuildBookmark reuses them before
        /// it grows the list.
        /// </summary>
        private readonly Queue<int> spareIndexes = new Queue<int>();

        /// <summary>
        /// One record per control, keyed by ControlId.HashU64. A newer assignment for the same
        /// control overwrites the function and location in place.
        /// </summary>
        private readonly Dictionary<ulong, RemoteAssignmentInfo> remoteAssignments = new Dictionary<ulong, RemoteAssignmentInfo>();
        /// <summary>
        /// FIFO of functions already dropped from proxyFunctionMap. Each entry's AddTicks is the
        /// time it was queued, and entries are queued in time order, so the head is always the
        /// oldest.
        /// </summary>
        private readonly Queue<ExpiryEntry> expiringQueue = new Queue<ExpiryEntry>();
        /// <summary>
        /// Keyed by function hash. AddTicks records when the function became a candidate and is
        /// used to detect that an entry was removed and added again.
        /// </summary>
        private readonly Dictionary<ulong, ExpiryEntry> expireCandidates = new Dictionary<ulong, ExpiryEntry>();
        private readonly Timer expireTimer;

        /// <summary>
        /// Taken together with checks of expirePaused so that no new expiry thread can start after
        /// a pauser has set the flag.
        /// </summary>
        private readonly object expireThreadLock = new object();

        /// <summary>
        /// Stopwatch ticks, not milliseconds. These four counters are updated with Interlocked
        /// because RebuildBookmark adds to them outside functionLock.
        /// </summary>
        private long remoteFindTicks = 0L;
        private long localFindTicks = 0L;
        private int remoteFindCount = 0;
        private int localFindCount = 0;
        /// <summary>
        /// Non-null only while an expiry pass runs. ReduceIcon and AddToolbar poll it until
        /// JoinIcon's finally block sets it back to null.
        /// </summary>
        private Thread expireThread;
        private bool expirePaused;
        private int totalExpiries = 0;
        private int totalExpiryReplies = 0;
        /// <summary>
        /// Static, so every instance shares it, and each constructor overwrites it with its own
        /// trace source.
        /// </summary>
        private static SeverityTraceSource traceSource;

        #endregion

        public ConfigTableConditionInfo(AssignerClient activeManager, SeverityTraceSource wrapperSet, CmdLevel outputDisposed)
        {
            client = activeManager;
            traceSource = wrapperSet;
            // One-shot timer, because the period is Timeout.Infinite. It is re-armed for another
            // single shot at the end of each expiry pass, or directly while expiry is paused.
            expireTimer = new Timer(ExpireTimerCallback, this, initialExpireDelayMsecs, Timeout.Infinite);
            // Builds this client's diagnostic command level and attaches it to the level the
            // caller passed in.
            AddCommands(outputDisposed);
        }

        #region begin User Command APIs
        internal AssignerClient GenerateImage
        {
            get { return client; }
        }

        /// <summary>
        /// Counts the proxy functions that are not assigned.
        /// </summary>
        /// <returns></returns>
        private int CountUnassignedProxies()
        {
            lock (functionLock)
            {
                // Null entries are freed slots and are skipped. A count of zero on a proxy is what
                // the rest of the class treats as "not assigned", for example when choosing which
                // functions may be expired or purged.
                return proxyFunctions.Count(p => p != null && p.ChangeMemoryAndDisconnectNetwork == 0);
            }
        }

        /// <summary>
        /// Disables the input timeout of the client.
        /// </summary>
        public void PrintCommand()
        {
            client.DisableInputtimout();
        }

        /// <summary>
        /// Enables the input timeout of the client after a delay.
        /// </summary>
        public void RegisterAddin()
        {
            client.EnableInputTimoutAfterDelay();
        }

        #endregion

        #region beginNetwork EntryPoints and Support

        /// <summary>
        /// Returns the proxy function for the given id. If it is not known locally, a proxy function
        /// is created and the server is asked to create a proxy control for it.
        /// </summary>
        /// <param name="functionId"></param>
        /// <returns></returns>
        public DriveLayoutConditionInfo RebuildBookmark(FunctionId functionId)
        {
            // Times the whole lookup. Hits are added to the local counters, and misses, including
            // the server call, to the remote counters.
            Stopwatch findFunctionTime = Stopwatch.StartNew();

            // Search for function in server functionMap
            DriveLayoutConditionInfo returnFunction;
            int location;
            lock (functionLock)
            {
                // A hit returns the proxy that already exists. This also happens when another
                // thread added it moments ago and its server call has not finished yet, so one id
                // never gets two proxies.
                proxyFunctionMap.TryGetValue(functionId.HashU64, out returnFunction);
                if (null != returnFunction)
                {
                    findFunctionTime.Stop();

                    Interlocked.Add(ref localFindTicks, findFunctionTime.ElapsedTicks);
                    Interlocked.Increment(ref localFindCount);

                    return returnFunction;
                }

                // Create the function proxy and get a location.
                bool usedSpareSlot = false;

                // The location is a 1-based handle. For example, with three entries and no spare
                // slot the handle is 4 and the proxy is appended at index 3; with spare index 1
                // queued, the handle is 2 and the proxy replaces the null at index 1.
                if (spareIndexes.Count == 0)
                {
                    location = proxyFunctions.Count + 1;
                }
                else
                {
                    location = spareIndexes.Dequeue() + 1;
                    usedSpareSlot = true;
                }

                returnFunction = new DriveLayoutConditionInfo(functionId, location, this);

                if (usedSpareSlot)
                {
                    proxyFunctions[location - 1] = returnFunction;
                }
                else
                {
                    proxyFunctions.Add(returnFunction);
                }

                // Adding to the map inside the same lock as the list keeps both views consistent.
                // Add throws if the hash is already present, which the TryGetValue check above
                // rules out.
                proxyFunctionMap.Add(functionId.HashU64, returnFunction);
            }

            // The server is called outside functionLock so that other lookups are not blocked by
            // network latency. A failure is only logged, and the local proxy is still returned
            // with its handle.
            try
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "FindServerFunction: calling CreateProxyControl");

                client.CreateProxyControlBatch(location, functionId); // connect the activate method with the registry status
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "FindServerFunction: failed calling CreateProxy: {0}.", e.Message);
            }

            findFunctionTime.Stop();

            Interlocked.Add(ref remoteFindTicks, findFunctionTime.ElapsedTicks);
            Interlocked.Increment(ref remoteFindCount);

            return returnFunction;
        }

        /// <summary>
        /// Records the assignment of a control to a function and sends it to the server.
        /// </summary>
        /// <param name="controlId"></param>
        /// <param name="functionId"></param>
        /// <param name="functionLocation"></param>
        internal void ReplaceDockingPane(ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
        {
            // Recording happens before the send, so HideDisk can replay this assignment even if
            // the batch call below fails.
            lock (remoteAssignments)
            {
                // Update existing.
                if (remoteAssignments.TryGetValue(controlId.HashU64, out RemoteAssignmentInfo assignment))
                {
                    assignment.FunctionId = functionId;
                    assignment.FunctionLocation = functionLocation;
                }
                else
                {
                    // Create new
                    remoteAssignments.Add(controlId.HashU64, new RemoteAssignmentInfo(controlId, functionId, functionLocation));
                }
            }
            // Sent outside the lock. The server receives the same function, location and control
            // that were just recorded.
            client.MakeAssignmentBatch(functionId, functionLocation, controlId);
        }

        /// <summary>
        /// Returns the proxy function for a function handle, or null if the handle is out of range
        /// or no function is held at it. Function handles start at 1.
        /// </summary>
        /// <param name="functionHandle"></param>
        /// <returns></returns>
        internal DriveLayoutConditionInfo OpenDatabase(int functionHandle)
        {
            lock (functionLock)
            {
                // Handles run from 1 to Count. Handle 0, negative handles and handles past the end
                // are all logged and yield null.
                if (functionHandle >= 1 && functionHandle <= proxyFunctions.Count)
                {
                    if (proxyFunctions[functionHandle - 1] != null)
                    {
                        return proxyFunctions[functionHandle - 1];
                    }

                    // A null here is a slot freed by expiry that has not been reused yet.
                    traceSource.TraceEvent(TraceEventType.Error, 0,  "FindServerProxyFunction: Function for functionHandle {0} was NULL.", functionHandle);
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "FindServerProxyFunction: Called with out-of-range functionHandle {0} proxy list length is {1}", functionHandle, proxyFunctions.Count);
                }
            }

            return null;
        }

        /// <summary>
        /// Clears the control handles of all proxy functions and forgets pending expiries.
        /// </summary>
        /// <param name="removeLists">Purge the proxy functions without controls first.</param>
        internal void ReduceIcon(bool removeLists)
        {
            try
            {
                // Setting the flag under expireThreadLock means that once it is set,
                // ExpireTimerCallback cannot start a new thread. The loop below then waits out any
                // pass already running, so the table is not changed by two threads at once.
                lock (expireThreadLock)
                {
                    expirePaused = true;
                }
                while (expireThread != null)
                    Thread.Sleep(100);

                if (removeLists)
                {
                    PurgeProxyFunctionsWithNoControls();
                }

                lock (functionLock)
                {
                    // Run on every remaining proxy so that none of them keeps a control handle
                    // from the old connection. AddToolbar warns when a handle is still valid
                    // before it recreates the control.
                    foreach (var item in proxyFunctions)
                        if (item != null)
                            item.CheckOutlineAndDisconnectNetwork();
                };
                // Pending expiries refer to the old control handles, so they are dropped rather
                // than sent to the server later.
                lock (expireCandidates) { expireCandidates.Clear(); }; // forget anything pending going away.
                lock (expiringQueue) { expiringQueue.Clear(); };
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ClearControlHandlesForAllFunctions: Got exception {0}",  e);
            }
            finally
            {
                // Reset in finally so that an exception in the purge or clearing steps does not
                // leave expiry paused forever.
                expirePaused = false;
            }
        }

        /// <summary>
        /// Removes all the functions without controls associated with them
        /// </summary>
        private void PurgeProxyFunctionsWithNoControls()
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "PurgeProxyFunctionsWithNoControls: Purging functions without controls...");

            int removed = 0;
            int listRemoved;
            lock (functionLock)
            {
                // Removing entries renumbers every later function, which is why the handles are
                // reassigned below and spareIndexes is emptied, since no null slots remain.
                listRemoved = proxyFunctions.RemoveAll(p => p == null || p.ChangeMemoryAndDisconnectNetwork == 0);

                // Copied to a list before removing, because a dictionary must not change while it
                // is being enumerated. The same "count is zero" rule is applied, so map and list
                // drop the same functions.
                foreach (var entry in proxyFunctionMap.Where(k => k.Value.ChangeMemoryAndDisconnectNetwork == 0).ToList())
                {
                    ++removed;
                    proxyFunctionMap.Remove(entry.Key);
                }

                for (int i = 0; i < proxyFunctions.Count; i++)
                {
                    // Gives each surviving proxy its new 1-based position. For example, if the old
                    // list was [A, null, B] and A is unassigned, then B moves to index 0 and is
                    // given handle 1.
                    proxyFunctions[i].ViewAssemblyAndDisconnectNetwork(i + 1);
                }

                spareIndexes.Clear();
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "PurgeProxyFunctionsWithNoControls: Removed {0} from list {1} from dictionary.", listRemoved, removed);
        }

        /// <summary>
        /// Recreates the proxy controls for all proxy functions.
        /// </summary>
        /// <param name="asynchronous">Use batched calls instead of waiting for each result.</param>
        /// <param name="replaceRegistration">Wait for the functions to connect again after asynchronous recreation.</param>
        /// <param name="functionsRegistered">[OUT] Count of proxy functions that were handled.</param>
        /// <returns></returns>
        internal bool AddToolbar(bool asynchronous, bool replaceRegistration, out int functionsRegistered)
        {
            // Used only for the elapsed milliseconds in the final trace message.
            int start = Environment.TickCount;

            bool netGood = true;

            try
            {
                // Same pause-and-wait handshake as ReduceIcon. The expiry thread must not free
                // slots while their controls are being recreated.
                lock (expireThreadLock)
                {
                    expirePaused = true;
                }
                while (expireThread != null)
                    Thread.Sleep(100);


                traceSource.TraceEvent(TraceEventType.Information, 0, "RecreateProxyControlsForAllFunctions: Recreating proxy controls for {0} proxy functions for location {1}", proxyFunctions.Count, client.ServerLocationFromClient);

                List<DriveLayoutConditionInfo> localFunctions;

                // Get a copy of all the function pointers.
                lock (functionLock)
                {
                    // A copy is taken so the server calls below run without holding functionLock.
                    // Proxies added afterwards are not part of this pass.
                    localFunctions = new List<DriveLayoutConditionInfo>(proxyFunctions);
                }

                int serviceCalls = 0;
                foreach (DriveLayoutConditionInfo managedFunction in localFunctions)
                {
                    if (managedFunction == null)
                        continue;

                    int returnVal = -1;

                    try
                    {
                        if (traceSource.Switch.ShouldTrace(TraceEventType.Warning) && managedFunction.OpenClientAndDisconnectNetwork != -1)
                            traceSource.TraceEvent(TraceEventType.Warning, 0, "RecreateProxyControlsForAllFunctions: function {0} at location {1} has unexpectedly valid control handle {2}", managedFunction, client.ServerLocationFromClient, managedFunction.OpenClientAndDisconnectNetwork);

                        // Clears the old control handle before the new control is requested, so
                        // the warning above fires only for handles that survived an earlier clear.
                        managedFunction.CheckOutlineAndDisconnectNetwork();

                        if (asynchronous)
                        {
                            client.CreateProxyControlBatch(managedFunction.ExitMenuAndDisconnectNetwork, new FunctionId(managedFunction.Id)); // connect the activate method with the registry status
                            // The test uses the value before the increment, so the pause happens
                            // after calls 0, 100, 200 and so on. For example, 250 functions give
                            // three 20 ms pauses.
                            if (serviceCalls++ % 100 == 0)
                            {
                                Thread.Sleep(20);
                            }
                        }
                        else
                        {
                            // A synchronous call whose result of -1 marks failure. That failure is
                            // logged below but does not stop the loop, unlike an exception.
                            returnVal = client.CreateProxyControl(managedFunction.ExitMenuAndDisconnectNetwork, new FunctionId(managedFunction.Id)); // connect the activate method with the registry status
                        }
                    }
                    catch (Exception e)
                    {
                        netGood = false;
                        traceSource.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForAllFunctions: Encountered exception {0}", e);
                        // The first exception ends the whole pass and makes the method return
                        // false. Functions after it in the snapshot are left with cleared handles
                        // and no new control.
                        break;
                    }

                    if (!asynchronous && returnVal == -1)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForAllFunctions: Failed to recreate proxy control for function {0} at location {1}", managedFunction, client.ServerLocationFromClient);
                    }
                }

                // This is the size of the whole snapshot, null slots included, not the number of
                // successful calls.
                functionsRegistered = localFunctions.Count;

                // wait for recreation wave to play out before installing registrations
                if (asynchronous && replaceRegistration && localFunctions.Count > 0 && netGood)
                {
                    // Only asynchronous batches need this wait, because synchronous calls have
                    // already returned their results. Passing true lets the wait end early once
                    // progress stalls.
                    InsertVector(localFunctions, registrationWaitMsecs, true);
                }
            }
            finally
            {
                // Not reset under the lock. If an exception escapes the loop, expiry is still
                // resumed.
                expirePaused = false;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "RecreateProxyControlsForAllFunctions: Recreating proxy controls for all proxy functions for location {0} completed {1} after {2}", client.ServerLocationFromClient, netGood ? "OK" : "with WCF exceptions", Environment.TickCount - start);

            return netGood;
        }

        /// <summary>
        /// Waits for the given proxy functions to connect to the server.
        /// </summary>
        /// <param name="localFunctions">The proxy functions to wait for.</param>
        /// <param name="waitMsecs">The longest time to wait.</param>
        /// <param name="netGoodAtStart">Stop waiting as soon as the number of missing functions no longer changes.</param>
        /// <returns></returns>
        private bool InsertVector(List<DriveLayoutConditionInfo> localFunctions, int waitMsecs, bool netGoodAtStart)
        {
            int remainingMissingLast = 0;
            int start = Environment.TickCount;
            // Polls about once a second until the time runs out.
            while (Environment.TickCount < start + waitMsecs)
            {
                // A function counts as missing when CopyMethodAndDisconnectNetwork returns true
                // for it.
                int remainingMissing = localFunctions.Count(p => p != null && p.CopyMethodAndDisconnectNetwork());
                // remainingMissingLast starts at 0, so the first poll stops only when nothing is
                // missing. For example, with counts 5, 3, 3 and netGoodAtStart true, the wait ends
                // at the third poll; with false it goes on until all are connected or the time
                // runs out.
                if (remainingMissing == 0 || remainingMissing == remainingMissingLast && netGoodAtStart)
                    break;
                remainingMissingLast = remainingMissing;

                Thread.Sleep(1000);
            }

            // Counted once more after the loop, so the result reflects the state at exit even when
            // the loop ended on the timeout.
            int stillMissing = localFunctions.Count(p => p != null && p.CopyMethodAndDisconnectNetwork());
            if (stillMissing > 0)
                traceSource.TraceEvent(TraceEventType.Error, 0, "WaitForProxyFunctionsToConnect: Failed to reconnect {0} of {1} proxy functions at location {2} after {3}ms.", stillMissing, localFunctions.Count, client.ServerLocationFromClient, Environment.TickCount - start);

            return stillMissing == 0;
        }

        /// <summary>
        /// Waits for all proxy functions to connect to the server.
        /// </summary>
        /// <returns></returns>
        public bool InsertVector(int waitMsecs)
        {
            List<DriveLayoutConditionInfo> localFunctions;
            lock (functionLock)
            {
                // A snapshot of the whole list. Waiting with false never stops early on a stalled
                // count.
                localFunctions = new List<DriveLayoutConditionInfo>(proxyFunctions);
            }

            return InsertVector(localFunctions, waitMsecs, false);
        }

        /// <summary>
        /// Create a control of a single function that i already have a proxy for.
        /// </summary>
        /// <param name="functionId"></param>
        internal void NavigateSymbol(FunctionId functionId)
        {
            DriveLayoutConditionInfo managedFunction;
            lock (functionLock)
            {
                // Only the map is searched. An id unknown here, including one already queued for
                // expiry, is ignored without any trace.
                proxyFunctionMap.TryGetValue(functionId.HashU64, out managedFunction);
            }

            // ReSharper disable once UseNullPropagation
            if (managedFunction != null)
            {
                // The map is keyed by a 64-bit hash only, so the full id is compared to catch two
                // ids that hash alike.
                PriroraAssert.Assert(managedFunction.Id.DetailsAreEqual(functionId), "RecreateProxyControlsForThisFunction: Found the wrong proxy function. Hash collision?");

                if (managedFunction.OpenClientAndDisconnectNetwork != -1)
                    traceSource.TraceEvent(TraceEventType.Warning, 0, "RecreateProxyControlsForThisFunction: Asked to recreate proxy control for a function {0} at location {1} which I already have a control handle for.", managedFunction, client.ServerLocationFromClient);

                int returnVal;
                try
                {
                    // The proxy keeps its existing handle, and the same handle is sent again to
                    // the server.
                    returnVal = client.CreateProxyControl(managedFunction.ExitMenuAndDisconnectNetwork, new FunctionId(managedFunction.Id)); // connect the activate method with the registry status
                }
                catch (Exception)
                {
                    // Exceptions are folded into the -1 failure value, so this method never throws
                    // on a failed server call.
                    returnVal = -1;
                }

                if (returnVal == -1)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForThisFunction: Failed to recreate proxy control for function {0} at location {1}", managedFunction, client.ServerLocationFromClient);
                }
            }
        }

        /// <summary>
        /// Sends all recorded remote assignments to the server again.
        /// </summary>
        internal void HideDisk()
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for...", client.ServerLocationFromClient);

            Dictionary<ulong, RemoteAssignmentInfo> localAssignments;
            lock (remoteAssignments)
            {
                // A copy is taken so that the replay, which calls the server, runs without holding
                // remoteAssignments. ReplaceDockingPane takes that lock again for each entry and
                // only overwrites records that already exist.
                localAssignments = new Dictionary<ulong, RemoteAssignmentInfo>(remoteAssignments);
            }

            foreach (KeyValuePair<ulong, RemoteAssignmentInfo> info in localAssignments)
            {
                ReplaceDockingPane(info.Value.ControlId, info.Value.FunctionId, info.Value.FunctionLocation);
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for completed.", client.ServerLocationFromClient);
        }

        /// <summary>
        /// Starts the expiry thread unless it is already running; while expiry is paused the timer is rescheduled.
        /// </summary>
        /// <param name="state"></param>
        private void ExpireTimerCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ExpireTimerCallback");
                // Checked once without the lock as a quick path, then again under the lock,
                // because a pauser may set the flag in between.
                if (!expirePaused)
                {
                    lock (expireThreadLock)
                    {
                        if (expirePaused)
                        {
                            // While paused, no thread is started and the timer is re-armed to try
                            // again in ten seconds, so expiry resumes on its own once the flag is
                            // cleared.
                            expireTimer.Change(expireDelayMsecs, -1);
                        }
                        else if (expireThread == null)
                        {
                            // The thread's finally block clears expireThread and re-arms the
                            // timer, so the timer does not need to be re-armed here.
                            expireThread = new Thread(JoinIcon)
                            {
                                Name = "Proxy Function Expiry",
                                Priority = ThreadPriority.Lowest
                            };
                            ThreadManager.Add(expireThread);
                            expireThread.Start();
                        }
                        else
                        {
                            // The timer is not re-armed on this path. The thread that is running
                            // will re-arm it when it ends.
                            traceSource.TraceEvent(TraceEventType.Error, 0, "Expire thread already running!");
                        }
                    }
                }
                else
                {
                    expireTimer.Change(expireDelayMsecs, -1);
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ExpireTimerCallback failed with {0}", e);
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
        /// Adds a proxy function to the expiry candidates.
        /// </summary>
        /// <param name="managedFunction"></param>
        public void ConnectFunction(DriveLayoutConditionInfo managedFunction)
        {
            lock (expireCandidates)
            {
                // A proxy with control handle -1 is never a candidate. A proxy already present
                // keeps its original AddTicks, so adding it again does not postpone its expiry.
                if (managedFunction.OpenClientAndDisconnectNetwork != -1 && !expireCandidates.ContainsKey(managedFunction.Id.HashU64))
                {
                    expireCandidates.Add(managedFunction.Id.HashU64, new ExpiryEntry(managedFunction));
                }
            }
        }

        /// <summary>
        /// Removes a proxy function from the expiry candidates.
        /// </summary>
        /// <param name="managedFunction"></param>
        public void NavigateClient(DriveLayoutConditionInfo managedFunction)
        {
            lock (expireCandidates)
            {
                // After a removal, a later ConnectFunction creates a new entry with a new
                // AddTicks. That is how JoinIcon notices a function that was dropped and added
                // again while it was waiting.
                expireCandidates.Remove(managedFunction.Id.HashU64);
            }
        }

        /// <summary>
        /// Execute one pass of the expiry wheel if we need to do that.
        /// </summary>
        public void JoinIcon()
        {
            try
            {
                ThreadManager.Add();
                List<ExpiryEntry> updateList = new List<ExpiryEntry>();
                lock (expireCandidates)
                {
                    // The snapshot holds copies that carry the original AddTicks. Later changes to
                    // these copies, such as restamping, do not touch the entries still in
                    // expireCandidates.
                    updateList.AddRange(expireCandidates.Select(kvp => new ExpiryEntry(kvp.Value.ProxyFunction) { AddTicks = kvp.Value.AddTicks }));
                }

                if (updateList.Count > 0)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "CheckExpiry: {0} proxy functions in expire list.", updateList.Count);
                }

                // Sorted oldest first, so the first entry younger than expireDelayMsecs ends phase
                // one. For example, with ticks 100, 9000 and 15000 and a current tick of 19500,
                // only the entry added at 100 is queued.
                foreach (var vectorItem in updateList.OrderBy(k => k.AddTicks))
                {
                    if (vectorItem.AddTicks + expireDelayMsecs >= Environment.TickCount)
                    {
                        break;
                    }
                    lock (functionLock) // order matters here.
                    {
                        lock (expireCandidates)
                        {
                            // Checked again under both locks, because the function may have been
                            // removed or added again after the snapshot was taken.
                            if (expireCandidates.TryGetValue(vectorItem.ProxyFunction.Id.HashU64, out ExpiryEntry finalTime))
                            {
                                // Make sure item here has not changed status or has not been refound.
                                if (vectorItem.AddTicks == finalTime.AddTicks)
                                {
                                    // Dropped from the map here so that a new lookup for this id
                                    // builds a new proxy rather than reusing one about to expire.
                                    // Its list slot stays occupied until the expiry is completed
                                    // below or by DisableSymbol.
                                    proxyFunctionMap.Remove(vectorItem.ProxyFunction.Id.HashU64);

                                    lock (expiringQueue)
                                    {
                                        // AddTicks is reused to mean the time the entry was
                                        // queued, which starts the expireReplyDelayMsecs wait in
                                        // phase two.
                                        vectorItem.AddTicks = Environment.TickCount;
                                        expiringQueue.Enqueue(vectorItem);
                                    }
                                    expireCandidates.Remove(vectorItem.ProxyFunction.Id.HashU64);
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
                        } // lock (expireCandidates)
                    } // lock (functionLock)
                } // foreach

                int serviceCalls = 0;
                bool more;
                do
                {
                    ExpiryEntry exitResource;
                    lock (expiringQueue)
                    {
                        exitResource = expiringQueue.Count <= 0 ? null : expiringQueue.Peek();

                        // Only the head is examined, because entries are queued in time order.
                        // Once the head is not yet old enough, the loop ends, and entries queued
                        // in phase one of this pass wait for a later pass.
                        exitResource = exitResource == null || exitResource.AddTicks + expireReplyDelayMsecs >= Environment.TickCount ? null : expiringQueue.Dequeue();
                        more = exitResource != null;
                    }

                    if (exitResource != null)
                    {
                        // A function that was assigned after being queued is never expired.
                        if (exitResource.ProxyFunction.ChangeMemoryAndDisconnectNetwork == 0)
                        {
                            // Below version 4 the slot is freed here at once. From version 4 on,
                            // the slot stays in the list, and DisableSymbol frees it when the
                            // server replies.
                            if (client.ServiceVersion < 4)
                            {
                                client.ExpireProxyControlBatch(exitResource.ProxyFunction.OpenClientAndDisconnectNetwork, exitResource.ProxyFunction.ExitMenuAndDisconnectNetwork, exitResource.ProxyFunction.Id);
                                // The handle is saved before DeleteAspectAndDisconnectNetwork
                                // runs, so the slot to free is known whatever that call changes on
                                // the proxy.
                                int cfl = exitResource.ProxyFunction.ExitMenuAndDisconnectNetwork;
                                exitResource.ProxyFunction.DeleteAspectAndDisconnectNetwork();
                                lock (functionLock)
                                {
                                    proxyFunctions[cfl - 1] = null;
                                    spareIndexes.Enqueue(cfl - 1);
                                }
                            }
                            else
                            {
                                client.ExpireProxyControlBatch(exitResource.ProxyFunction.OpenClientAndDisconnectNetwork, exitResource.ProxyFunction.ExitMenuAndDisconnectNetwork, exitResource.ProxyFunction.Id);
                                exitResource.ProxyFunction.UnregisterSymbolAndDisconnectNetwork();
                            }

                            serviceCalls++;
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Assigned function in expire queue! {0}", exitResource);
                            // The entry is restamped and sent to the back of the queue. Because
                            // its AddTicks is fresh, the loop stops when it reaches the head
                            // again, so requeued entries cannot make this loop spin.
                            exitResource.AddTicks = Environment.TickCount;
                            lock (expiringQueue)
                            {
                                expiringQueue.Enqueue(exitResource);
                            }
                        }
                    }
                } while (more);

                if (serviceCalls > 0)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "CheckExpiry: Expired {0} proxy functions...", serviceCalls);
                    // Increased only by the expiry thread. JoinIcon's finally block ensures that
                    // at most one such thread exists at a time, so the plain increment is not a
                    // race here.
                    totalExpiries += serviceCalls;
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Failed {0}", e);
            }
            finally
            {
                lock (expireThreadLock)
                {
                    // Cleared under the same lock that the callback uses to check it, so the next
                    // timer shot can start a new pass and pausers stop waiting.
                    expireThread = null;
                }

                // Re-armed in finally, so a failed pass still schedules the next one ten seconds
                // later.
                expireTimer.Change(expireDelayMsecs, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Releases the proxy function whose control the server has expired.
        /// </summary>
        /// <param name="functionHandle"></param>
        /// <param name="idNumber"></param>
        public void DisableSymbol(int functionHandle, int idNumber)
        {
            lock (functionLock)
            {
                // functionHandle is 1-based. A value outside 1 to Count is logged and ignored.
                if (functionHandle < 1 || functionHandle > proxyFunctions.Count)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Called with out-of-range functionHandle {0} proxy list length is {1}", functionHandle, proxyFunctions.Count);
                }
                else if (proxyFunctions[functionHandle - 1] != null)
                {
                    // The slot is freed only when DeleteDeploymentAndDisconnectNetwork reports
                    // true and AllocateCommandAndDisconnectNetwork accepts this handle and id
                    // number. Otherwise the server's reply is logged and the slot is kept.
                    if (proxyFunctions[functionHandle - 1].DeleteDeploymentAndDisconnectNetwork())
                    {
                        if (proxyFunctions[functionHandle - 1].AllocateCommandAndDisconnectNetwork(functionHandle, idNumber))
                        {
                            proxyFunctions[functionHandle - 1].DeleteAspectAndDisconnectNetwork();
                            proxyFunctions[functionHandle - 1] = null;
                            // Putting the index in spareIndexes lets the next RebuildBookmark miss
                            // take over this slot and its handle number.
                            spareIndexes.Enqueue(functionHandle - 1);
                            totalExpiryReplies++;
                            return;
                        }

                        traceSource.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Function or control handle wrong.");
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
        /// Returns the known proxy functions, optionally filtered.
        /// </summary>
        /// <param name="filter"></param>
        internal AssignableFunction[] ConnectMenu(ResultOutput.Filter<AssignableFunction> filter)
        {
            lock (functionLock)
            {
                // Built from the map, so functions already queued for expiry are left out even
                // though they still hold a list slot.
                IEnumerable<AssignableFunction> functionEnumerator = proxyFunctionMap.Values.AsEnumerable();
                // ToArray runs inside the lock, so the filter is evaluated against a table that
                // cannot change meanwhile.
                return filter != null ? filter(functionEnumerator).ToArray() : functionEnumerator.ToArray();
            }
        }
        #endregion



        #region  Diagnostic commands
        /// <summary>
        /// Adds the client diagnostics commands to the given command collection.
        /// </summary>
        /// <param name="collection"></param>
        private void AddCommands(CmdLevel collection)
        {
            // The new level is named after the client's command level name. The client's own
            // terminal commands are added to it before it is attached to the caller's collection.
            CmdLevel headModel = new CmdLevel(GenerateImage.CommandLevelName, "Assigner client diagnostics");
            headModel.AddCmd(new Cmd("LRass", "List remote assignments", ListRemoteAssignments));
            headModel.AddCmd(new Cmd("RRass", "Remake remote assignments", RemakeRemoteAssignmentsCommand));
            headModel.AddCmd(new Cmd("RPfuncs", "[async t/f] Reconnect all proxy functions.", ReconnectProxyFunctionsCommand));
            headModel.AddCmd(new Cmd("ShowRinfo", "Show the remote server info", ShowRemoteInfo));
            // The listing command is built by MenuTypeConditionInfo with this instance, and only
            // its Cmd is registered here.
            headModel.AddCmd(new MenuTypeConditionInfo("LPfuncs", "[options] List proxy functions (case sensitive) Help for options.", null, this).Cmd);
            GenerateImage.AddTerminalCommands(headModel);
            collection.AddCmd(headModel);
        }

        /// <summary>
        /// Lists the remote assignments.
        /// </summary>
        private void ListRemoteAssignments()
        {
            // Printing happens while the lock is held, so concurrent assignments wait until the
            // listing ends.
            lock (remoteAssignments)
            {
                foreach (KeyValuePair<ulong, RemoteAssignmentInfo> item in remoteAssignments)
                {
                    item.Value.Print();
                }
            }
        }

        /// <summary>
        /// Remakes the remote assignments.
        /// </summary>
        private void RemakeRemoteAssignmentsCommand()
        {
            HideDisk();
        }

        /// <summary>
        /// Reconnects all proxy functions, optionally asynchronously.
        /// </summary>
        private void ReconnectProxyFunctionsCommand()
        {
            bool asynchronous = false;

            // The boolean argument is optional. Without it, the controls are recreated in-line,
            // one synchronous call per function.
            if (!Singleton<Interp>.Instance.EndOfLine())
                asynchronous = Singleton<Interp>.Instance.GetBoolean();

            Console.WriteLine("RecreateProxyControlsForAllFunctions {0}", asynchronous ? "asynchronously" : "in-line");
            int start = Environment.TickCount;

            // Handles are cleared without purging, so every proxy, assigned or not, keeps its
            // handle and gets a new control.
            ReduceIcon(false);

            int functionCount;
            // Passing true makes asynchronous runs wait, up to registrationWaitMsecs, for the
            // functions to connect before the timing is reported.
            bool netGood = AddToolbar(asynchronous, true, out functionCount);

            int end = Environment.TickCount;

            Console.WriteLine("RecreateProxyControlsForAllFunctions {0} after {1}ms", netGood ? "completed" : "FAILED", end - start);
            if (netGood)
                Console.WriteLine("Reconnected {0} at {1}ms/ProxyControl.", functionCount, (float)(end - start) / (float)functionCount);
        }

        /// <summary>
        /// Prints the remote server info.
        /// </summary>
        private void ShowRemoteInfo()
        {
            Console.WriteLine("Remote server info for {0}", GenerateImage.CommandLevelName);
            ClearForm("  ");
        }
        #endregion

        /// <summary>
        /// Prints the table's counters with the given indent. Each collection is read under its own
        /// lock in turn, so the figures are not one consistent snapshot across collections.
        /// </summary>
        internal void ClearForm(string indent)
        {
            int entryCount, linePositionCount, registrationCount, optionsCount, toolbarCount, activeCount, assignmentCount;
            lock (functionLock)
            {
                entryCount = proxyFunctionMap.Count;
                linePositionCount = proxyFunctions.Count;
                // The list length minus this count is the number of freed slots, which normally
                // matches the spare index count printed below.
                registrationCount = proxyFunctions.Count(p => p != null);
                optionsCount = spareIndexes.Count;
            }

            lock (expireCandidates)
            {
                toolbarCount = expireCandidates.Count;
            }

            lock (expiringQueue)
            {
                activeCount = expiringQueue.Count;
            }

            lock (remoteAssignments)
            {
                assignmentCount = remoteAssignments.Count;
            }

            Console.WriteLine("{0}Proxy function dictionary count [{1}]", indent, entryCount);
            Console.WriteLine("{0}Proxy function list length [{1}]", indent, linePositionCount);
            Console.WriteLine("{0}Proxy function list locations which have a function[{1}]", indent, registrationCount);
            Console.WriteLine("{0}Spare index queue count [{1}]", indent, optionsCount);
            Console.WriteLine("{0}Proxy functions considered for expiry [{1}]", indent, toolbarCount);
            Console.WriteLine("{0}Expiring functions [{1}]", indent, activeCount);
            Console.WriteLine("{0}Total expiries [{1}] Total expiry replies [{2}]", indent, totalExpiries, totalExpiryReplies);
            Console.WriteLine("{0}Proxy functions which are not assigned [{1}]", indent, CountUnassignedProxies());
            Console.WriteLine("{0}Number of remote finds [{1}]", indent, remoteFindCount);
            Console.WriteLine("{0}Number of local finds [{1}]", indent, localFindCount);
            // Stopwatch.Frequency is ticks per second, so dividing by Frequency / 1000 turns ticks
            // into milliseconds. For example, with a frequency of 10,000,000, 50,000 ticks is 5
            // ms.
            Console.WriteLine("{0}Average time for remote find [{1}ms]", indent, remoteFindTicks / (Stopwatch.Frequency / 1000f) / remoteFindCount);
            Console.WriteLine("{0}Average time for local find [{1}ms]", indent, localFindTicks / (Stopwatch.Frequency / 1000f) / localFindCount);
            Console.WriteLine("{0}Total time for remote finds [{1}ms]", indent, remoteFindTicks / (Stopwatch.Frequency / 1000f));
            Console.WriteLine("{0}Total time for local finds [{1}ms]", indent, localFindTicks / (Stopwatch.Frequency / 1000f));
            Console.WriteLine("{0}Remote assignments [{1}]", indent, assignmentCount);
        }

        public override string ToString()
        {
            // Reads the list and dictionary counts without taking their locks.
            return GenerateImage.CommandLevelName + ": Connected=" + (client.NavigatePackage() ? "Yes" : "No") + " Proxies=" + proxyFunctions.Count + " Assignments=" + remoteAssignments.Count;
        }

        /// <summary>
        /// One remembered assignment. The control is fixed, while the function and location are
        /// updated in place when the same control is assigned again.
        /// </summary>
        private class RemoteAssignmentInfo
        {
            private readonly ControlId controlId;
            private FunctionId functionId;
            private AssignerFunctionLocation functionLocation;

            public RemoteAssignmentInfo(ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
            {
                this.controlId = controlId;
                FunctionId = functionId;
                FunctionLocation = functionLocation;
            }

            public ControlId ControlId
            {
                get { return controlId; }
            }

            public FunctionId FunctionId
            {
                get { return functionId; }
                set { functionId = value; }
            }

            public AssignerFunctionLocation FunctionLocation
            {
                get { return functionLocation; }
                set { functionLocation = value; }
            }

            public void Print()
            {
                Console.WriteLine("[{0}] <-> [{1} {2}]", ControlId, FunctionId, FunctionLocation);
            }
        }

        /// <summary>
        /// Pairs a proxy function with a tick count from Environment.TickCount. The count first
        /// records when the function became a candidate and is later restamped with the time it was
        /// queued for expiry.
        /// </summary>
        private class ExpiryEntry
        {
            private readonly DriveLayoutConditionInfo proxyFunction;
            private int addTicks;

            public ExpiryEntry(DriveLayoutConditionInfo proxyFunction)
            {
                this.proxyFunction = proxyFunction;
                AddTicks = Environment.TickCount;
            }

            public DriveLayoutConditionInfo ProxyFunction
            {
                get { return proxyFunction; }
            }

            public int AddTicks
            {
                get { return addTicks; }
                set { addTicks = value; }
            }

            public override string ToString()
            {
                return "Add Time: " + AddTicks + " Function:[" + ProxyFunction + "]";
            }
        }
    }
}
