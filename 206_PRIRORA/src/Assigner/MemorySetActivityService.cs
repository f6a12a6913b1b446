/*
 * Tracks proxy functions for one AssignerClient. Each function gets an integer handle equal to its
 * list index plus one, and a dictionary keyed by FunctionId.HashU64 finds it again. NavigatePane
 * returns an existing entry or fills a slot, reusing freed ones, and asks the client to create the
 * remote control. SelectAspect records each requested assignment so DeleteReference can replay it.
 * A one-shot timer starts a low-priority thread that holds candidates from ResolveDatabase through
 * two delays of ten seconds each and then sends expire requests; slots are freed at once or later
 * in HideStream. RegisterNetwork and InsertVector suspend that thread before they reset or
 * recreate controls.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using static PRIRORA.CmdInterp.ResultOutput;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using static System.Console;
using static System.Diagnostics.TraceEventType;
using static System.Threading.ThreadPriority;

namespace PRIRORA.Assigner
{
    internal class MemorySetActivityService
    {
        private readonly AssignerClient assignerClient;
        private readonly object proxyFunctionLock = new object();
        /// <summary>
        /// Slot i holds the function whose handle is i + 1. A freed slot becomes null rather than
        /// being removed, so the handles of later functions stay valid; only a purge compacts the
        /// list and renumbers them.
        /// </summary>
        private readonly List<DockingPaneHelperActivityService> proxyFunctions = new List<DockingPaneHelperActivityService>();
        /// <summary>
        /// Keyed only by the 64-bit hash of the FunctionId, so a lookup trusts the hash;
        /// QuoteContext asserts that the full details also match. Functions moved into the expiry
        /// queue are taken out of here while their list slot stays filled.
        /// </summary>
        private readonly Dictionary<ulong, DockingPaneHelperActivityService> proxyFunctionsById = new Dictionary<ulong, DockingPaneHelperActivityService>();
        /// <summary>
        /// Zero-based indexes of null slots in proxyFunctions, reused first-in first-out by
        /// NavigatePane before the list grows.
        /// </summary>
        private readonly Queue<int> spareIndexes = new Queue<int>();
        /// <summary>
        /// Latest assignment asked for per control, keyed by ControlId.HashU64. The dictionary also
        /// serves as its own lock object.
        /// </summary>
        private readonly Dictionary<ulong, RemoteAssignment> remoteAssignments = new Dictionary<ulong, RemoteAssignment>();
        /// <summary>
        /// Stopwatch ticks, not Environment.TickCount milliseconds; ProcessClient converts them to
        /// milliseconds with Stopwatch.Frequency.
        /// </summary>
        private long remoteFindTicks;
        private long localFindTicks;
        private int remoteFindCount;
        private int localFindCount;
        /// <summary>
        /// One-shot timer (period -1), re-armed for another 10 seconds each time an expiry pass
        /// ends or is skipped.
        /// </summary>
        private readonly Timer expireTimer;
        private const int FirstFunctionHandle = 1;
        private const int ReconnectTimeoutMs = 30000;
        private const int ExpiryDelayMs = 10000;
        /// <summary>
        /// Delay before the first expiry check after construction; later checks are scheduled with
        /// a literal 10000 ms.
        /// </summary>
        private const int InitialExpiryCheckMs = 60000;
        private const int ExpiryCheckIntervalMs = 10000;
        private Thread expireThread;
        /// <summary>
        /// Set by RegisterNetwork and InsertVector so that no expiry pass starts while handles are
        /// being reset or recreated. The timer callback reads it once before and once after taking
        /// expireThreadLock.
        /// </summary>
        private bool suspendExpiry;
        /// <summary>
        /// Static, so every instance logs through the trace source passed to the most recently
        /// constructed one.
        /// </summary>
        private static SeverityTraceSource trace;
        /// <summary>
        /// Second expiry stage: candidates already removed from proxyFunctionsById and waiting a
        /// further 10 seconds before the expire request is sent. Each entry's AddTicks is its
        /// enqueue time.
        /// </summary>
        private readonly Queue<ExpiryCandidate> expiringQueue = new Queue<ExpiryCandidate>();
        /// <summary>
        /// First expiry stage, keyed by function hash, so a function appears at most once. AddTicks
        /// holds when it was added and is used to confirm that the entry was not replaced.
        /// </summary>
        private readonly Dictionary<ulong, ExpiryCandidate> expiryCandidates = new Dictionary<ulong, ExpiryCandidate>();
        private readonly object expireThreadLock = new object();
        /// <summary>
        /// Expire requests sent by InsertBitmap, compared with totalExpiryReplies counted in
        /// HideStream; both are shown by ProcessClient.
        /// </summary>
        private int totalExpiries;
        private int totalExpiryReplies;

        public MemorySetActivityService(AssignerClient client, SeverityTraceSource traceSource, CmdLevel parentLevel)
        {
            assignerClient = client;
            trace = traceSource;
            // The first check runs 60 seconds after construction; the callback then arranges each
            // later run.
            expireTimer = new Timer(ExpireTimerCallback, this, InitialExpiryCheckMs, -1);
            RegisterCommands(parentLevel);
        }

        internal AssignerClient ConnectCondition => assignerClient;

        private int CountUnassignedProxyFunctions()
        {
            lock (proxyFunctionLock)
            {
                // A null slot is a freed handle, so it does not count as an unassigned function.
                return proxyFunctions.Count(function => function != null && function.ViewSymbolAndClonePane == 0);
            }
        }

        public void CloseResource() => assignerClient.DisableInputtimout();

        public void DetachGroup() => assignerClient.EnableInputTimoutAfterDelay();

        public DockingPaneHelperActivityService NavigatePane(FunctionId functionId)
        {
            // The elapsed time is added to the local counters when the function is already known,
            // or to the remote counters when a remote control had to be requested.
            var stopwatch = Stopwatch.StartNew();
            DockingPaneHelperActivityService function;
            int functionHandle;
            // Lookup and slot allocation share one lock, so two callers with the same FunctionId
            // cannot both create an entry.
            lock (proxyFunctionLock)
            {
                proxyFunctionsById.TryGetValue(functionId.HashU64, out function);
                if (function != null)
                {
                    stopwatch.Stop();
                    Interlocked.Add(ref localFindTicks, stopwatch.ElapsedTicks);
                    Interlocked.Increment(ref localFindCount);
                    return function;
                }

                // reuseSlot decides between overwriting a null slot and appending a new one.
                var reuseSlot = false;
                if (spareIndexes.Count == 0)
                {
                    // No free slot, so the handle is the next index plus one. With three entries,
                    // the new function gets handle 4 and goes at index 3.
                    functionHandle = proxyFunctions.Count + 1;
                }
                else
                {
                    // Spare indexes are zero-based. Dequeued index 1 gives handle 2, which
                    // replaces the null at proxyFunctions[1].
                    functionHandle = spareIndexes.Dequeue() + 1;
                    reuseSlot = true;
                }

                function = new DockingPaneHelperActivityService(functionId, functionHandle, this);
                if (reuseSlot)
                {
                    proxyFunctions[functionHandle - 1] = function;
                }
                else
                {
                    proxyFunctions.Add(function);
                }

                // Add would throw on a duplicate hash, but the TryGetValue under the same lock has
                // already ruled one out.
                proxyFunctionsById.Add(functionId.HashU64, function);
            }

            // The remote request is made outside the lock. If it fails, the error is only logged
            // and the new function stays registered and is still returned.
            try
            {
                trace.TraceEvent(Verbose, 0, "FindServerFunction: calling CreateProxyControl");
                assignerClient.CreateProxyControlBatch(functionHandle, functionId);
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "FindServerFunction: failed calling CreateProxy: {0}.", e.Message);
            }

            stopwatch.Stop();
            Interlocked.Add(ref remoteFindTicks, stopwatch.ElapsedTicks);
            Interlocked.Increment(ref remoteFindCount);
            return function;
        }

        internal void SelectAspect(ControlId controlId, FunctionId functionId, AssignerFunctionLocation location)
        {
            // Updates the stored function and location for a control that is already recorded, so
            // only the latest assignment per control is kept and replayed.
            lock (remoteAssignments)
            {
                if (remoteAssignments.TryGetValue(controlId.HashU64, out var assignment))
                {
                    assignment.FunctionId = functionId;
                    assignment.FunctionLocation = location;
                }
                else
                {
                    remoteAssignments.Add(controlId.HashU64, new RemoteAssignment(controlId, functionId, location));
                }
            }

            // Sent after the lock is released and on every call, including when DeleteReference
            // replays an existing entry.
            assignerClient.MakeAssignmentBatch(functionId, location, controlId);
        }

        /// <summary>
        /// Returns the function for a handle, or null when the handle is outside 1 to the list
        /// length or its slot has been freed; each failure case is logged.
        /// </summary>
        internal DockingPaneHelperActivityService DisconnectSolution(int functionHandle)
        {
            DockingPaneHelperActivityService function = null;
            lock (proxyFunctionLock)
            {
                if (functionHandle >= 1 && functionHandle <= proxyFunctions.Count)
                {
                    if (proxyFunctions[functionHandle - 1] != null)
                    {
                        function = proxyFunctions[functionHandle - 1];
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "FindServerProxyFunction: Function for functionHandle {0} was NULL.", functionHandle);
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "FindServerProxyFunction: Called with out-of-range functionHandle {0} proxy list length is {1}", functionHandle,
                        proxyFunctions.Count);
                }
            }

            return function;
        }

        /// <summary>
        /// Waits for any running expiry pass to finish, optionally purges functions with no
        /// controls, calls ProcessTextFileAndClonePane on every function and then empties both
        /// expiry stages. Exceptions are logged and not thrown; suspendExpiry is cleared in every
        /// case.
        /// </summary>
        internal void RegisterNetwork(bool purge)
        {
            try
            {
                lock (expireThreadLock)
                {
                    suspendExpiry = true;
                }
                // Polls every 100 ms until the expiry thread has cleared its own reference in its
                // finally block. Setting suspendExpiry first stops the timer from starting another
                // pass during the wait.
                while (expireThread != null)
                {
                    Thread.Sleep(100);
                }

                // Purging compacts the list and renumbers handles, so it happens before the
                // per-function reset below.
                if (purge)
                {
                    PurgeProxyFunctionsWithNoControls();
                }

                lock (proxyFunctionLock)
                {
                    foreach (var function in proxyFunctions)
                    {
                        function?.ProcessTextFileAndClonePane();
                    }
                }

                // Expiry state refers to handles being reset here, so both stages are emptied and
                // no old candidate is expired afterwards.
                lock (expiryCandidates)
                {
                    expiryCandidates.Clear();
                }

                lock (expiringQueue)
                {
                    expiringQueue.Clear();
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ClearControlHandlesForAllFunctions: Got exception {0}", ex);
            }
            finally
            {
                suspendExpiry = false;
            }
        }

        /// <summary>
        /// Keeps only functions whose ViewSymbolAndClonePane is non-zero, then renumbers them so
        /// that each handle again equals its index plus one.
        /// </summary>
        private void PurgeProxyFunctionsWithNoControls()
        {
            trace.TraceEvent(Information, 0, "PurgeProxyFunctionsWithNoControls: Purging functions without controls...");

            var removedFromDictionary = 0;
            int removedFromList;
            lock (proxyFunctionLock)
            {
                // RemoveAll closes the gaps, so the slots left are contiguous and no null slots
                // remain.
                removedFromList = proxyFunctions.RemoveAll(function => function == null || function.ViewSymbolAndClonePane == 0);
                // The matching entries are copied with ToList first, because removing from the
                // dictionary while enumerating it would throw.
                foreach (var entry in proxyFunctionsById.Where(pair => pair.Value.ViewSymbolAndClonePane == 0).ToList())
                {
                    ++removedFromDictionary;
                    proxyFunctionsById.Remove(entry.Key);
                }

                // After compaction a function may sit at a lower index. For example, one that was
                // at index 3 with handle 4 and moved to index 1 is given handle 2 here.
                for (var index = 0; index < proxyFunctions.Count; index++)
                {
                    proxyFunctions[index].DisableResourceAndClonePane(index + 1);
                }

                // Every slot is now filled, so any queued spare index would point at a live
                // function.
                spareIndexes.Clear();
            }

            trace.TraceEvent(Information, 0, "PurgeProxyFunctionsWithNoControls: Removed {0} from list {1} from dictionary.", removedFromList, removedFromDictionary);
        }

        /// <summary>
        /// Recreates the remote control for every function, either batched or one synchronous call
        /// at a time. It stops at the first exception and returns false in that case. count
        /// receives the number of slots in the snapshot, null ones included.
        /// </summary>
        internal bool InsertVector(bool asynchronous, bool waitForConnect, out int count)
        {
            var startTicks = Environment.TickCount;
            var ok = true;
            try
            {
                lock (expireThreadLock)
                {
                    suspendExpiry = true;
                }
                while (expireThread != null)
                {
                    Thread.Sleep(100);
                }

                // proxyFunctions.Count is read here outside proxyFunctionLock; it only feeds the
                // log message.
                trace.TraceEvent(Information, 0, "RecreateProxyControlsForAllFunctions: Recreating proxy controls for {0} proxy functions for location {1}", proxyFunctions.Count,
                    assignerClient.ServerLocationFromClient);

                List<DockingPaneHelperActivityService> functions;
                lock (proxyFunctionLock)
                {
                    // A snapshot is taken so that the remote calls below run without holding
                    // proxyFunctionLock.
                    functions = new List<DockingPaneHelperActivityService>(proxyFunctions);
                }

                // Counts the batched requests so the loop can pause now and then.
                var batchCount = 0;
                foreach (var function in functions)
                {
                    if (function == null)
                    {
                        continue;
                    }

                    int controlHandle;
                    controlHandle = -1;
                    try
                    {
                        // A handle other than -1 here means the function still holds a control,
                        // which the caller is expected to have reset beforehand; it is only
                        // logged.
                        if (trace.Switch.ShouldTrace(Warning) && function.RebuildTeltanexAndClonePane != -1)
                        {
                            trace.TraceEvent(Warning, 0, "RecreateProxyControlsForAllFunctions: function {0} at location {1} has unexpectedly valid control handle {2}", function,
                                assignerClient.ServerLocationFromClient, function.RebuildTeltanexAndClonePane);
                        }

                        function.ProcessTextFileAndClonePane();
                        if (asynchronous)
                        {
                            assignerClient.CreateProxyControlBatch(function.CopyToolboxAndClonePane, new FunctionId(function.Id));
                            // The test uses the count before the increment, so the 20 ms pause
                            // comes before the 1st, 101st, 201st and later requests.
                            if (batchCount++ % 100 == 0)
                            {
                                Thread.Sleep(20);
                            }
                        }
                        else
                        {
                            controlHandle = assignerClient.CreateProxyControl(function.CopyToolboxAndClonePane, new FunctionId(function.Id));
                        }
                    }
                    catch (Exception e)
                    {
                        ok = false;
                        trace.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForAllFunctions: Encountered exception {0}", e);
                        break;
                    }

                    // Only the synchronous path returns a handle, and -1 marks failure. In batched
                    // mode the outcome is checked afterwards by WaitForProxyFunctionsToConnect.
                    if (!asynchronous && controlHandle == -1)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForAllFunctions: Failed to recreate proxy control for function {0} at location {1}", function,
                            assignerClient.ServerLocationFromClient);
                    }
                }

                count = functions.Count;
                // Waits only after a successful batched run with waitForConnect set and at least
                // one slot. The result of that wait is not used for the return value.
                if ((asynchronous & waitForConnect & functions.Count > 0) && ok)
                {
                    WaitForProxyFunctionsToConnect(functions, ReconnectTimeoutMs, true);
                }
            }
            finally
            {
                suspendExpiry = false;
            }

            trace.TraceEvent(Information, 0,
                "RecreateProxyControlsForAllFunctions: Recreating proxy controls for all proxy functions for location {0} completed {1} after {2}", assignerClient.ServerLocationFromClient,
                ok ? "OK" : "with WCF exceptions", Environment.TickCount - startTicks);

            return ok;
        }

        /// <summary>
        /// Polls once a second and counts the functions whose TestToolbarAndClonePane is true as
        /// still unconnected. It returns true only when none remain at the end.
        /// </summary>
        private bool WaitForProxyFunctionsToConnect(List<DockingPaneHelperActivityService> functions, int timeoutMs, bool stopIfNoProgress)
        {
            var previousRemaining = 0;
            var startTicks = Environment.TickCount;
            while (Environment.TickCount < startTicks + timeoutMs)
            {
                var remaining = functions.Count(function => function != null && function.TestToolbarAndClonePane());
                // & binds tighter than ||. With stopIfNoProgress the loop also ends when the count
                // is the same as at the previous poll. previousRemaining starts at 0, so that
                // check cannot end the first pass: counts of 5 and then 5 stop the loop after the
                // second poll.
                if (remaining == 0 || remaining == previousRemaining & stopIfNoProgress)
                {
                    break;
                }

                previousRemaining = remaining;
                Thread.Sleep(1000);
            }

            // Counted again after the loop, so the result reflects the state at exit and not the
            // last poll.
            var notConnected = functions.Count(function => function != null && function.TestToolbarAndClonePane());
            if (notConnected > 0)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "WaitForProxyFunctionsToConnect: Failed to reconnect {0} of {1} proxy functions at location {2} after {3}ms.", notConnected,
                    functions.Count, assignerClient.ServerLocationFromClient, Environment.TickCount - startTicks);
            }

            return notConnected == 0;
        }

        /// <summary>
        ///     Wait for all known proxy functions to reconnect with their assigned functions.
        /// </summary>
        /// <param name="timeoutMs">Time to wait before giving up</param>
        public bool DisconnectPath(int timeoutMs)
        {
            // Uses a snapshot of all slots and waits the whole timeout unless every function
            // connects, since stopIfNoProgress is false.
            List<DockingPaneHelperActivityService> functions;
            lock (proxyFunctionLock)
            {
                functions = new List<DockingPaneHelperActivityService>(proxyFunctions);
            }

            return WaitForProxyFunctionsToConnect(functions, timeoutMs, false);
        }

        /// <summary>
        /// Synchronously recreates the control for one known function. An unknown FunctionId does
        /// nothing, and a failed call, whether an exception or a -1 handle, is only logged.
        /// </summary>
        internal void QuoteContext(FunctionId functionId)
        {
            DockingPaneHelperActivityService function;
            lock (proxyFunctionLock)
            {
                proxyFunctionsById.TryGetValue(functionId.HashU64, out function);
            }

            if (function != null)
            {
                // The dictionary is keyed by hash alone, so the full FunctionId details are
                // compared as well.
                PriroraAssert.Assert(function.Id.DetailsAreEqual(functionId),
                    "RecreateProxyControlsForThisFunction: Found the wrong proxy function. Hash collision?");
                if (function.RebuildTeltanexAndClonePane != -1)
                {
                    trace.TraceEvent(Warning, 0,
                        "RecreateProxyControlsForThisFunction: Asked to recreate proxy control for a function {0} at location {1} which I already have a control handle for.",
                        function, assignerClient.ServerLocationFromClient);
                }

                int controlHandle;
                try
                {
                    controlHandle = assignerClient.CreateProxyControl(function.CopyToolboxAndClonePane, new FunctionId(function.Id));
                }
                catch (Exception)
                {
                    controlHandle = -1;
                }

                if (controlHandle == -1)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForThisFunction: Failed to recreate proxy control for function {0} at location {1}",
                        function, assignerClient.ServerLocationFromClient);
                }
            }
        }

        internal void DeleteReference()
        {
            trace.TraceEvent(Information, 0, "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for...", assignerClient.ServerLocationFromClient);
            Dictionary<ulong, RemoteAssignment> assignments;
            lock (remoteAssignments)
            {
                // The replay runs over a copy because SelectAspect locks remoteAssignments and
                // writes to it for each entry.
                assignments = new Dictionary<ulong, RemoteAssignment>(remoteAssignments);
            }

            foreach (var entry in assignments)
            {
                SelectAspect(entry.Value.ControlId, entry.Value.FunctionId, entry.Value.FunctionLocation);
            }

            trace.TraceEvent(Information, 0, "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for completed.", assignerClient.ServerLocationFromClient);
        }

        /// <summary>
        /// Runs on a timer thread. It starts the expiry thread unless expiry is suspended or a pass
        /// is already running. When suspended it re-arms the timer for another 10 seconds.
        /// </summary>
        private void ExpireTimerCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ExpireTimerCallback");
                // This first check without the lock skips locking in the common suspended case. It
                // is repeated inside the lock because RegisterNetwork or InsertVector may set the
                // flag in between.
                if (!suspendExpiry)
                {
                    lock (expireThreadLock)
                    {
                        if (suspendExpiry)
                        {
                            expireTimer.Change(10000, -1);
                        }
                        else if (expireThread == null)
                        {
                            // The thread is created only when none is running, and the reference
                            // is cleared in InsertBitmap's finally block, so at most one pass runs
                            // at a time. In the already-running branch the timer is not re-armed
                            // here; the running pass re-arms it when it ends.
                            expireThread = new Thread(InsertBitmap)
                            {
                                Name = "Proxy Function Expiry",
                                Priority = Lowest
                            };
                            ThreadManager.Add(expireThread);
                            expireThread.Start();
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "Expire thread already running!");
                        }
                    }
                }
                else
                {
                    expireTimer.Change(10000, -1);
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ExpireTimerCallback failed with {0}", ex);
                // Rethrows only when the process is configured to terminate on unhandled
                // exceptions; otherwise the failure is just logged.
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
        /// Adds the function to the first expiry stage only when RebuildTeltanexAndClonePane is not
        /// -1. A second call while it is already listed keeps the first timestamp, so repeated
        /// calls do not push its expiry back.
        /// </summary>
        public void ResolveDatabase(DockingPaneHelperActivityService proxyFunction)
        {
            lock (expiryCandidates)
            {
                if (proxyFunction.RebuildTeltanexAndClonePane != -1 && !expiryCandidates.ContainsKey(proxyFunction.Id.HashU64))
                {
                    expiryCandidates.Add(proxyFunction.Id.HashU64, new ExpiryCandidate(proxyFunction));
                }
            }
        }

        /// <summary>
        /// Removing the candidate before a pass moves it to the expiring queue stops its expiry.
        /// Once it has been queued, this call has no effect on it.
        /// </summary>
        public void UnregisterResource(DockingPaneHelperActivityService proxyFunction)
        {
            lock (expiryCandidates)
            {
                expiryCandidates.Remove(proxyFunction.Id.HashU64);
            }
        }

        /// <summary>
        /// Expiry pass run on its own thread. Candidates older than 10 seconds move to the expiring
        /// queue, and queued entries older than 10 seconds get an expire request. A function
        /// therefore waits at least 20 seconds in total: one added at tick 1000 and moved at tick
        /// 12000 is expired by the first pass after tick 22000.
        /// </summary>
        public void InsertBitmap()
        {
            List<ExpiryCandidate> candidates;
            try
            {
                ThreadManager.Add();
                candidates = new List<ExpiryCandidate>();
                lock (expiryCandidates)
                {
                    // The copies keep the original AddTicks, so each one can later be matched
                    // against the live entry.
                    candidates.AddRange(expiryCandidates.Select(entry => new ExpiryCandidate(entry.Value.ProxyFunction) { AddTicks = entry.Value.AddTicks }));
                }

                if (candidates.Count > 0)
                {
                    trace.TraceEvent(Information, 0, "CheckExpiry: {0} proxy functions in expire list.", candidates.Count);
                }

                // Oldest first, so the first candidate that is too recent ends the scan.
                foreach (var candidate in candidates.OrderBy(entry => entry.AddTicks))
                {
                    if (candidate.AddTicks + 10000 >= Environment.TickCount)
                    {
                        break;
                    }

                    // Locks are taken in the order proxyFunctionLock, expiryCandidates,
                    // expiringQueue, which is the same nesting used everywhere in this class.
                    lock (proxyFunctionLock)
                    {
                        lock (expiryCandidates)
                        {
                            if (expiryCandidates.TryGetValue(candidate.ProxyFunction.Id.HashU64, out var current))
                            {
                                // A different AddTicks means the entry was removed and added again
                                // after the snapshot, so it is left alone.
                                if (candidate.AddTicks == current.AddTicks)
                                {
                                    // After this removal NavigatePane no longer finds the
                                    // function, and a later call for the same FunctionId creates a
                                    // new one in another slot.
                                    proxyFunctionsById.Remove(candidate.ProxyFunction.Id.HashU64);
                                    lock (expiringQueue)
                                    {
                                        // The timestamp is reset so the entry waits a full further
                                        // 10 seconds in the queue.
                                        candidate.AddTicks = Environment.TickCount;
                                        expiringQueue.Enqueue(candidate);
                                    }

                                    expiryCandidates.Remove(candidate.ProxyFunction.Id.HashU64);
                                }
                                else
                                {
                                    trace.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Add ticks was different...");
                                }
                            }
                            else
                            {
                                trace.TraceEvent(Information, 0, "CheckExpiry: Function was no longer in consider map.");
                            }
                        }
                    }
                }

                bool more;
                var expired = 0;
                do
                {
                    ExpiryCandidate expiring;
                    lock (expiringQueue)
                    {
                        expiring = expiringQueue.Count > 0 ? expiringQueue.Peek() : null;
                        // Dequeues only if the head has waited more than 10 seconds. Entries are
                        // queued in time order, so one that is not ready ends the drain.
                        expiring = expiring != null && expiring.AddTicks + 10000 < Environment.TickCount ? expiringQueue.Dequeue() : null;
                        more = expiring != null;
                    }

                    if (expiring != null)
                    {
                        // Expires only if ViewSymbolAndClonePane is still 0 when the entry leaves
                        // the queue.
                        if (expiring.ProxyFunction.ViewSymbolAndClonePane == 0)
                        {
                            // From service version 4 on, the slot stays filled until the server's
                            // reply reaches HideStream, which checks the handles and frees it.
                            if (assignerClient.ServiceVersion >= 4)
                            {
                                assignerClient.ExpireProxyControlBatch(expiring.ProxyFunction.RebuildTeltanexAndClonePane, expiring.ProxyFunction.CopyToolboxAndClonePane, expiring.ProxyFunction.Id);
                                expiring.ProxyFunction.TestClientAndClonePane();
                            }
                            else
                            {
                                // Older services send no reply, so the slot is nulled and its
                                // index queued for reuse right away.
                                assignerClient.ExpireProxyControlBatch(expiring.ProxyFunction.RebuildTeltanexAndClonePane, expiring.ProxyFunction.CopyToolboxAndClonePane, expiring.ProxyFunction.Id);
                                var functionHandle = expiring.ProxyFunction.CopyToolboxAndClonePane;
                                expiring.ProxyFunction.ReduceDiskAndClonePane();
                                lock (proxyFunctionLock)
                                {
                                    proxyFunctions[functionHandle - 1] = null;
                                    spareIndexes.Enqueue(functionHandle - 1);
                                }
                            }

                            ++expired;
                        }
                        else
                        {
                            // The entry is stamped again and put at the back, so it is checked
                            // again on a later pass. Its fresh timestamp also stops this drain
                            // when it reaches the head.
                            trace.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Assigned function in expire queue! {0}", expiring);
                            expiring.AddTicks = Environment.TickCount;
                            lock (expiringQueue)
                            {
                                expiringQueue.Enqueue(expiring);
                            }
                        }
                    }
                } while (more);

                if (expired > 0)
                {
                    trace.TraceEvent(Information, 0, "CheckExpiry: Expired {0} proxy functions...", expired);
                    totalExpiries += expired;
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Failed {0}", ex);
            }
            finally
            {
                // Runs even after an exception, so a failed pass never blocks the waits in
                // RegisterNetwork and InsertVector.
                lock (expireThreadLock)
                {
                    expireThread = null;
                }

                // Schedules the next pass 10 seconds after this one ends.
                expireTimer.Change(10000, -1);
            }
        }

        /// <summary>
        /// Handles the server's reply to an expire request from a version 4 or later service.
        /// A functionHandle outside 1 to the list length is logged and ignored.
        /// </summary>
        public void HideStream(int functionHandle, int controlHandle)
        {
            lock (proxyFunctionLock)
            {
                if (functionHandle < 1 || functionHandle > proxyFunctions.Count)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Called with out-of-range functionHandle {0} proxy list length is {1}", functionHandle, proxyFunctions.Count);
                }
                else if (proxyFunctions[functionHandle - 1] != null)
                {
                    // The slot is freed only if SaveBookmarkAndClonePane is true and
                    // FreeGroupAndClonePane accepts both handles; any mismatch is logged and the
                    // slot is kept.
                    if (proxyFunctions[functionHandle - 1].SaveBookmarkAndClonePane())
                    {
                        if (proxyFunctions[functionHandle - 1].FreeGroupAndClonePane(functionHandle, controlHandle))
                        {
                            proxyFunctions[functionHandle - 1].ReduceDiskAndClonePane();
                            proxyFunctions[functionHandle - 1] = null;
                            spareIndexes.Enqueue(functionHandle - 1);
                            ++totalExpiryReplies;
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Function or control handle wrong.");
                        }
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Function for function handle {0} has not expired!", functionHandle);
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Function for function handle {0} was null.", functionHandle);
                }
            }
        }

        /// <summary>
        /// Returns the functions reachable by id, so those already in the expiring queue are left
        /// out. A null filter returns all of them, and the array is built while the lock is held.
        /// </summary>
        internal AssignableFunction[] TestOptions(Filter<AssignableFunction> filter)
        {
            lock (proxyFunctionLock)
            {
                var functions = proxyFunctionsById.Values.AsEnumerable<AssignableFunction>();
                return filter == null ? functions.ToArray() : filter(functions).ToArray();
            }
        }

        /// <summary>
        /// Builds a command level named by the client's CommandLevelName, lets the client add its
        /// own terminal commands and attaches the level to parentLevel.
        /// </summary>
        private void RegisterCommands(CmdLevel parentLevel)
        {
            var level = new CmdLevel(ConnectCondition.CommandLevelName, "Assigner client diagnostics");
            level.AddCmd(new Cmd("LRass", "List remote assignments", ListRemoteAssignments));
            level.AddCmd(new Cmd("RRass", "Remake remote assignments", RemakeRemoteAssignments));
            level.AddCmd(new Cmd("RPfuncs", "[async t/f] Reconnect all proxy functions.", ReconnectProxyFunctions));
            level.AddCmd(new Cmd("ShowRinfo", "Show the remote server info", ShowRemoteInfo));
            level.AddCmd(new TemplateSetActivityService("LPfuncs", "[options] List proxy functions (case sensitive) Help for options.", null, this).Cmd);
            ConnectCondition.AddTerminalCommands(level);
            parentLevel.AddCmd(level);
        }

        private void ListRemoteAssignments()
        {
            lock (remoteAssignments)
            {
                foreach (var entry in remoteAssignments)
                {
                    entry.Value.Print();
                }
            }
        }

        private void RemakeRemoteAssignments() => DeleteReference();

        /// <summary>
        /// Takes an optional boolean argument that selects batched recreation. It resets every
        /// control without purging, then recreates them and waits for them to reconnect.
        /// </summary>
        private void ReconnectProxyFunctions()
        {
            var asynchronous = false;
            if (!Singleton<Interp>.Instance.EndOfLine())
            {
                asynchronous = Singleton<Interp>.Instance.GetBoolean();
            }

            WriteLine("RecreateProxyControlsForAllFunctions {0}", asynchronous ? "asynchronously" : "in-line");
            int count;
            var startTicks = Environment.TickCount;
            RegisterNetwork(false);
            var ok = InsertVector(asynchronous, true, out count);
            var endTicks = Environment.TickCount;
            WriteLine("RecreateProxyControlsForAllFunctions {0} after {1}ms", ok ? "completed" : "FAILED", endTicks - startTicks);
            if (ok)
            {
                // count includes null slots. For example, 200 slots done in 400 ms prints 2 ms per
                // control.
                WriteLine("Reconnected {0} at {1}ms/ProxyControl.", count, (endTicks - startTicks) / (float)count);
            }
        }

        private void ShowRemoteInfo()
        {
            WriteLine("Remote server info for {0}", ConnectCondition.CommandLevelName);
            ProcessClient("  ");
        }

        /// <summary>
        /// Takes each count under its own lock, so the figures do not come from a single instant.
        /// The timing and expiry totals are read without any lock.
        /// </summary>
        internal void ProcessClient(string indent)
        {
            int dictionaryCount;
            int listLength;
            int usedSlots;
            int spareCount;
            int candidateCount;
            int expiringCount;
            int assignmentCount;
            lock (proxyFunctionLock)
            {
                dictionaryCount = proxyFunctionsById.Count;
                listLength = proxyFunctions.Count;
                usedSlots = proxyFunctions.Count(function => function != null);
                spareCount = spareIndexes.Count;
            }

            lock (expiryCandidates)
            {
                candidateCount = expiryCandidates.Count;
            }

            lock (expiringQueue)
            {
                expiringCount = expiringQueue.Count;
            }

            lock (remoteAssignments)
            {
                assignmentCount = remoteAssignments.Count;
            }

            WriteLine("{0}Proxy function dictionary count [{1}]", indent, dictionaryCount);
            WriteLine("{0}Proxy function list length [{1}]", indent, listLength);
            WriteLine("{0}Proxy function list locations which have a function[{1}]", indent, usedSlots);
            WriteLine("{0}Spare index queue count [{1}]", indent, spareCount);
            WriteLine("{0}Proxy functions considered for expiry [{1}]", indent, candidateCount);
            WriteLine("{0}Expiring functions [{1}]", indent, expiringCount);
            WriteLine("{0}Total expiries [{1}] Total expiry replies [{2}]", indent, totalExpiries, totalExpiryReplies);
            WriteLine("{0}Proxy functions which are not assigned [{1}]", indent, CountUnassignedProxyFunctions());
            WriteLine("{0}Number of remote finds [{1}]", indent, remoteFindCount);
            WriteLine("{0}Number of local finds [{1}]", indent, localFindCount);
            // Stopwatch ticks are divided by ticks per millisecond. At a frequency of 10,000,000
            // there are 10,000 ticks per millisecond, so 50,000 ticks over 10 finds gives 0.5 ms.
            WriteLine("{0}Average time for remote find [{1}ms]", indent, remoteFindTicks / (Stopwatch.Frequency / 1000f) / remoteFindCount);
            WriteLine("{0}Average time for local find [{1}ms]", indent, localFindTicks / (Stopwatch.Frequency / 1000f) / localFindCount);
            WriteLine("{0}Total time for remote finds [{1}ms]", indent, remoteFindTicks / (Stopwatch.Frequency / 1000f));
            WriteLine("{0}Total time for local finds [{1}ms]", indent, localFindTicks / (Stopwatch.Frequency / 1000f));
            WriteLine("{0}Remote assignments [{1}]", indent, assignmentCount);
        }

        /// <summary>
        /// Reads the counts without locks; the result is only used as a display string.
        /// </summary>
        public override string ToString() => $"{ConnectCondition.CommandLevelName}: Connected={(assignerClient.InsertVector() ? "Yes" : "No")} Proxies={proxyFunctions.Count} Assignments={remoteAssignments.Count}";

        /// <summary>
        /// Stores one assignment request. The control stays fixed, while the function and location
        /// are overwritten by SelectAspect when the same control is assigned again.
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

            public ControlId ControlId => controlId;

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

            public void Print() => WriteLine("[{0}] <-> [{1} {2}]", ControlId, FunctionId, FunctionLocation);
        }

        /// <summary>
        /// An entry in either expiry stage. AddTicks is the Environment.TickCount at which it
        /// entered its current stage, and is used both for age checks and to confirm that an entry
        /// was not replaced.
        /// </summary>
        private class ExpiryCandidate
        {
            private readonly DockingPaneHelperActivityService proxyFunction;
            private int addTicks;

            public ExpiryCandidate(DockingPaneHelperActivityService proxyFunction)
            {
                this.proxyFunction = proxyFunction;
                // The creation time is the default. InsertBitmap copies the original value over it
                // when it takes a snapshot.
                AddTicks = Environment.TickCount;
            }

            public DockingPaneHelperActivityService ProxyFunction => proxyFunction;

            public int AddTicks
            {
                get { return addTicks; }
                set { addTicks = value; }
            }

            public override string ToString() => "Add Time: " + AddTicks + " Function:[" + ProxyFunction + "]";
        }
    }
}
