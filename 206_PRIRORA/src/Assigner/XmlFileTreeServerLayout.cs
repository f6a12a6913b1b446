/*
 * Keeps a local registry of proxy entries for functions held on a remote server. It hands out
 * small integer handles for them, remembers control-to-function assignments so they can be
 * replayed, and expires entries that go unused. Each entry sits both in a list, where its 1-based
 * position is the handle passed to the client, and in a dictionary keyed by the function id's
 * 64-bit hash; freed list slots are recycled through a queue of zero-based indices. A one-shot
 * timer starts a background thread that moves old candidates into an expiring queue and, on a
 * later pass, tells the server to expire them, then re-arms the timer. Bulk operations that
 * rebuild handles first raise a suspend flag and wait for that thread to finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;

using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkDatabase;
using PRIRORA.NetworkConnectedClientManager;
using PRIRORA.NetworkServiceManager;
using System.ServiceModel;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// Each instance is bound to one AssignerClient, starts its own expiry timer when constructed
    /// and registers diagnostic terminal commands, so creating one has effects beyond this object.
    /// </summary>
    internal class XmlFileTreeServerLayout
    {
        /// <summary>
        /// The AssignerClient.
        /// </summary>
        readonly AssignerClient client;

        /// <summary>
        /// Guards proxyFunctions, proxyFunctionMap and spareIndices together; they change as one so
        /// that a handle, its list slot and its map entry stay consistent with each other.
        /// </summary>
        private readonly object proxyFunctionLock = new object();
        /// <summary>
        /// Slot i holds the entry whose handle is i + 1. A null slot is free and its zero-based
        /// index waits in spareIndices. Purging compacts this list and renumbers the handles.
        /// </summary>
        private readonly List<FileServerLayout> proxyFunctions = new List<FileServerLayout>();
        /// <summary>
        /// Keyed by FunctionId.HashU64. The expiry thread removes an entry here before its list
        /// slot is freed, so for a while a slot may hold an entry that the map no longer finds.
        /// </summary>
        private readonly Dictionary<UInt64, FileServerLayout> proxyFunctionMap = new Dictionary<UInt64, FileServerLayout>();
        /// <summary>
        /// Holds zero-based list indices, not handles; callers add 1 to turn one into a handle.
        /// </summary>
        private readonly Queue<int> spareIndices = new Queue<int>();
        /// <summary>
        /// Keyed by the ControlId hash and also used as its own lock; remembers the last function
        /// and location sent for each control so RegisterView can send them again.
        /// </summary>
        private readonly Dictionary<UInt64, RemoteAssignment> remoteAssignments = new Dictionary<UInt64, RemoteAssignment>();
        /// <summary>
        /// Entries already dropped from the map, waiting another ExpiryAgeMs before the server is
        /// told; locked on itself.
        /// </summary>
        private readonly Queue<ExpiryEntry> expiringQueue = new Queue<ExpiryEntry>();
        /// <summary>
        /// Entries with a control handle that may expire, keyed by function id hash and locked on
        /// itself; an entry keeps its original AddTicks for as long as it stays here.
        /// </summary>
        private readonly Dictionary<UInt64, ExpiryEntry> expiryCandidates = new Dictionary<UInt64, ExpiryEntry>();
        /// <summary>
        /// Serialises starting the expiry thread against raising suspendExpiry, so no new pass
        /// starts once a caller has set the flag.
        /// </summary>
        private readonly object expiryThreadLock = new object();

        /// <summary>
        /// Stopwatch ticks, not milliseconds, summed with Interlocked by ClearMenu: remote for
        /// calls that created an entry, local for map hits.
        /// </summary>
        private long remoteFindTicks = 0;
        private long localFindTicks = 0;
        private int remoteFindCount = 0;
        private int localFindCount = 0;

        /// <summary>
        /// Upper bound on how long ClearFile keeps polling for recreated controls.
        /// </summary>
        const int MaxReconnectWaitMs = 30 * 1000; // 30 seconds
        /// <summary>
        /// Delay before the next expiry pass; the timer is one-shot and is re-armed with this value
        /// after each pass and while expiry is suspended.
        /// </summary>
        const int ExpiryCheckIntervalMs = 10000; // ms
        /// <summary>
        /// The first expiry pass runs this long after construction.
        /// </summary>
        const int InitialExpiryDelayMs = 60000; // ms
        /// <summary>
        /// Used twice: an entry must be a candidate this long before it is queued, then sit in the
        /// queue this long again. A remote expiry therefore comes at least about twice this after
        /// the entry became a candidate, plus the wait between passes.
        /// </summary>
        const int ExpiryAgeMs = 10000;
        private readonly Timer expiryTimer;
        /// <summary>
        /// Non-null only while a pass is running; set under expiryThreadLock, cleared by the thread
        /// itself, and polled by TestClient and ClearFile.
        /// </summary>
        private Thread expiryThread = null;
        /// <summary>
        /// Read without the lock in the timer callback and then checked again under it.
        /// </summary>
        private bool suspendExpiry = false;
        /// <summary>
        /// Counts of expiries sent by the expiry thread and of replies accepted by ReplaceDisk,
        /// shown by ConnectBitmap.
        /// </summary>
        private int totalExpiries = 0;
        private int totalExpiryReplies = 0;

        /// <summary>
        /// Static, so each constructed instance replaces the trace source used by all instances.
        /// </summary>
        private static PRIRORA.Severity.SeverityTraceSource traceSource;

        public XmlFileTreeServerLayout(AssignerClient assignerClient, PRIRORA.Severity.SeverityTraceSource trace, PartitionSerializer parentCommands)
        {
            client = assignerClient;
            XmlFileTreeServerLayout.traceSource = trace;

            // A period of Infinite makes the timer fire once; FreeLine or the suspended path
            // re-arms it with Change.
            expiryTimer = new Timer(ExpireTimerCallback, this, InitialExpiryDelayMs, Timeout.Infinite);
            RegisterTerminalCommands(parentCommands);
        }

        /// <summary>
        /// Exposes the client under this name; used for its command level name and to let it add
        /// its own terminal commands.
        /// </summary>
        internal AssignerClient RemoveResource
        {
            get { return client; }
        }

        /// <summary>
        /// Gets the number of proxy functions currently in the local list which are not assigned.
        /// </summary>
        /// <returns>The number of unassigned proxy functions currently in the local list.</returns>
        private int CountUnassignedProxyFunctions()
        {
            lock (proxyFunctionLock)
            {
                // IsUnassigned skips null slots and counts entries whose CloseTemplate is 0.
                return proxyFunctions.Count(IsUnassigned);
            }
        }

        /// <summary>
        /// Disables all communications with the remote server until they are re-enabled.
        /// </summary>
        public void DisconnectEditor()
        {
            // Only forwards to the client; no local state changes.
            client.DisableInputtimout();
        }

        /// <summary>
        /// Re-enables all communications with the remote server.
        /// </summary>
        public void GenerateOutline()
        {
            client.EnableInputTimoutAfterDelay();
        }

        /// <summary>
        /// Returns the proxy function for the specified function id, 
        /// either reusing an existing entry in the function list, or creating a new entry for it.
        /// </summary>
        /// <param name="functionId">The function id to create the proxy function for.</param>
        /// <returns>The proxy function for the function.</returns>
        public FileServerLayout ClearMenu(FunctionId functionId)
        {
            // Lookup in dictionary
            Stopwatch stopwatch = Stopwatch.StartNew();
            // A map hit returns at once and counts as a local find, timed from method entry.
            FileServerLayout proxyFunction;

            int functionIndex;
            bool reuseIndex;
            lock (proxyFunctionLock)
            {
                proxyFunctionMap.TryGetValue(functionId.HashU64, out proxyFunction);

                if (proxyFunction != null)
                {
                    stopwatch.Stop();
                    Interlocked.Add(ref localFindTicks, stopwatch.ElapsedTicks);
                    Interlocked.Increment(ref localFindCount);

                    // Proxy function is already registered locally
                    return proxyFunction;
                }

                // done in same lock as list modification to ensure calculations done right

                reuseIndex = false;

                // Use spare index or allocate new end one
                if (spareIndices.Count == 0)
                {
                    // Function index starts at 1!
                    functionIndex = proxyFunctions.Count + 1;
                }
                else
                {
                    // Example: a list of 3 with slot 1 freed gives functionIndex 2, and the entry
                    // replaces proxyFunctions[1]; with no spares the same list gives 4 and the
                    // entry is appended.
                    functionIndex = spareIndices.Dequeue() + 1;
                    reuseIndex = true;
                }

                // Constructed with this instance so the entry can call back into the expiry
                // methods.
                proxyFunction = new FileServerLayout(functionId, functionIndex, this);

                // Add the proxy function to the local list, using the free index if there is one, otherwise at the end of the list
                if (reuseIndex)
                {
                    proxyFunctions[functionIndex - 1] = proxyFunction;
                }
                else
                {
                    proxyFunctions.Add(proxyFunction);
                }

                // Adding to the map inside the same lock means a second caller for the same id
                // finds this entry instead of allocating another slot. Add cannot hit a duplicate
                // key because the lookup above already missed under the same lock.
                proxyFunctionMap.Add(functionId.HashU64, proxyFunction);
            }

            // Call create proxy control
            try
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "FindServerFunction: calling CreateProxyControl");
                // The remote call is made outside the lock so network work does not block other
                // lookups. A failure is only logged: the entry stays registered and is returned,
                // so later lookups hit the map and do not repeat creation.
                client.CreateProxyControlBatch(functionIndex, functionId);
            }
            catch (Exception err)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error, 0, 
                    "FindServerFunction: failed calling CreateProxy: {0}.", err.Message);
            }

            // Counted as a remote find even when the call above failed.
            stopwatch.Stop();
            Interlocked.Add(ref remoteFindTicks, stopwatch.ElapsedTicks);
            Interlocked.Increment(ref remoteFindCount);

            return proxyFunction;
        }

        /// <summary>
        /// Calls AssignFunctionControl, and stores the outgoing assignment in a dictionary.
        /// </summary>
        /// <param name="controlId">The ControlId for the control to assign to the function.</param>
        /// <param name="functionId">The FunctionId for the function to assign to the control.</param>
        /// <param name="functionLocation">The location of the function.</param>
        internal void SaveMenu(ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
        {
            RemoteAssignment assignment;
            lock (remoteAssignments)
            {
                // A repeat assignment for the same control overwrites the function and location in
                // place, so only the latest one is replayed.
                if (remoteAssignments.TryGetValue(controlId.HashU64, out assignment))
                {
                    assignment.FunctionId = functionId;
                    assignment.FunctionLocation = functionLocation;
                }
                else
                {
                    remoteAssignments.Add(controlId.HashU64, new RemoteAssignment(controlId, functionId, functionLocation));
                }
            }

            // Sent after the lock is released; the record stays even if this call throws.
            client.MakeAssignmentBatch(functionId, functionLocation, controlId);
        }

        /// <summary>
        /// Returns a proxy function from the list for the input function handle.
        /// </summary>
        /// <param name="functionHandle">The handle of the function to return the proxy function for.</param>
        /// <returns>The proxy function for the input function handle.</returns>
        internal FileServerLayout IncreaseWindow(int functionHandle)
        {
            FileServerLayout proxyFunction = null;
            lock (proxyFunctionLock)
            {
                // Handles are 1-based. Zero, a negative value, a value past the list length and a
                // freed (null) slot all return null after logging, so callers must check the
                // result.
                if ((functionHandle >= 1) && (functionHandle <= proxyFunctions.Count))
                {
                    if (proxyFunctions[functionHandle - 1] != null)
                    {
                        proxyFunction = proxyFunctions[functionHandle - 1];
                    }
                    else
                    {
                        traceSource.TraceEvent
                        (
                            TraceEventType.Error,
                            0,
                            "FindServerProxyFunction: Function for functionHandle {0} was NULL.", functionHandle
                        );
                    }
                }
                else
                {
                    traceSource.TraceEvent
                    (
                        TraceEventType.Error,
                        0,
                        "FindServerProxyFunction: Called with out-of-range functionHandle {0} proxy list length is {1}",
                        functionHandle, proxyFunctions.Count
                    );
                }
            }

            return proxyFunction;
        }

        /// <summary>
        /// Clears the control handles of all proxy functions and the expiry state, 
        /// optionally purging proxy functions which have no controls first.
        /// </summary>
        internal void TestClient(bool purge)
        {
            try
            {
                // Raising the flag under expiryThreadLock stops the timer callback from starting a
                // new pass; the loop below then waits for any running pass to clear expiryThread.
                lock (expiryThreadLock)
                {
                    suspendExpiry = true;
                }
                // Polls every 100 ms with no upper bound, so this blocks for as long as the
                // current expiry pass runs.
                while (expiryThread != null) { Thread.Sleep(100); }

                // purge proxy functions with no controlls
                if (purge) PurgeProxyFunctionsWithNoControls();

                // clear proxy function and control handle mappings (so none get checked)
                lock (proxyFunctionLock)
                {
                    // PrintBuilder is called on each live entry under the list lock; ClearFile
                    // calls it the same way just before recreating a control.
                    foreach (FileServerLayout proxyFunction in proxyFunctions)
                    {
                        if (proxyFunction != null)
                        {
                            proxyFunction.PrintBuilder();
                        }
                    }
                }

                // clear assignments
                lock (expiryCandidates)
                {
                    // Dropping candidates and queued entries means the next expiry pass starts
                    // with no pending work.
                    expiryCandidates.Clear();
                }
                lock (expiringQueue)
                {
                    expiringQueue.Clear();
                }
            }
            catch (Exception err)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "ClearControlHandlesForAllFunctions: Got exception {0}", err);
            }
            finally
            {
                // Reset in finally so expiry resumes even when an exception was logged above.
                suspendExpiry = false;
            }
        }

        /// <summary>
        /// Removes proxy functions from the list and dictionary which have no controls attached.
        /// </summary>
        private void PurgeProxyFunctionsWithNoControls()
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, 
                "PurgeProxyFunctionsWithNoControls: Purging functions without controls...");

            int removedFromDictionary = 0;
            int removedFromList;
            int index;

            lock (proxyFunctionLock)
            {
                // RemoveAll drops free slots and unassigned entries from the list. Example: [A,
                // null, B unassigned, C] becomes [A, C].
                removedFromList = proxyFunctions.RemoveAll(IsNullOrUnassigned);

                // ToList copies the matching pairs first, because removing from the dictionary
                // while enumerating it directly would throw.
                foreach (KeyValuePair<ulong, FileServerLayout> entry in proxyFunctionMap.Where(IsUnassignedEntry).ToList())
                {
                    // remove from dictionary
                    ++removedFromDictionary;
                    proxyFunctionMap.Remove(entry.Key);
                }

                // re-index remaining functions
                for (index = 0; index < proxyFunctions.Count; ++index)
                {
                    // Compaction moves entries, so each is told its new handle: in the example A
                    // keeps 1 and C goes from 4 to 2.
                    proxyFunctions[index].SearchResource(index + 1);
                }

                // No free slots remain after compaction, so any old spare index would point at a
                // live entry.
                spareIndices.Clear();
            }

            traceSource.TraceEvent(TraceEventType.Information, 0,
                "PurgeProxyFunctionsWithNoControls: Removed {0} from list {1} from dict.", removedFromList, removedFromDictionary);
        }

        /// <summary>
        /// Informs all classes to re-create their proxy controls.
        /// </summary>
        /// <param name="useBatch">Flag indicating whether the batch version of the operation should be used.</param>
        /// <param name="waitForControls">Flag indicating whether the batch version of the operation needs to check for controls already being established,
        /// and should block until they are, before returning.</param>
        /// <param name="functionCount">Output parameter for the number of functions which should have proxy controls recreated.</param>
        /// <returns>True if all commands were sent without exception, false otherwise.</returns>
        internal bool ClearFile(bool useBatch, bool waitForControls, out int functionCount)
        {
            int startTicks = Environment.TickCount;
            bool allSent = true;
            List<FileServerLayout> functions;
            int sentCount;
            int controlHandle;
            int lastRemaining;
            int waitStart;
            int remaining;
            int stillDisconnected;

            try
            {
                // Same suspend-and-wait sequence as TestClient, so no expiry pass touches handles
                // while they are recreated.
                lock (expiryThreadLock)
                {
                    suspendExpiry = true;
                }
                while (expiryThread != null) { Thread.Sleep(100); }

                traceSource.TraceEvent(TraceEventType.Information, 0,
                "RecreateProxyControlsForAllFunctions: Recreating proxy controls for {0} proxy functions for location {1}",
                proxyFunctions.Count, client.ServerLocationFromClient);

                lock (proxyFunctionLock)
                {
                    // Works on a copy of the list so the remote calls below run without the list
                    // lock; entries added after this point are not recreated on this call.
                    functions = new List<FileServerLayout>(proxyFunctions);
                }

                // Recreate actual controls on remote server
                sentCount = 0;
                foreach (FileServerLayout proxyFunction in functions)
                {
                    if (proxyFunction != null)
                    {
                        controlHandle = -1;
                        try
                        {
                            // ShouldTrace is checked first so the warning is only built when
                            // warnings are enabled; -1 is the value this class treats as no
                            // control handle.
                            if ((traceSource.Switch.ShouldTrace(TraceEventType.Warning)) && (proxyFunction.ShowPlugin != -1))
                            {
                                traceSource.TraceEvent(TraceEventType.Warning, 0,
                                    "RecreateProxyControlsForAllFunctions: function {0} at location {1} has unexpectedly valid control handle {2}",
                                    proxyFunction, client.ServerLocationFromClient, proxyFunction.ShowPlugin);
                            }

                            // The wait below counts entries whose ShowPlugin is still -1, so it
                            // relies on that value changing once a batched creation takes effect.
                            proxyFunction.PrintBuilder();

                            if (useBatch)
                            {
                                client.CreateProxyControlBatch(proxyFunction.ExtractPartition, new FunctionId(proxyFunction.Id));
                                // The post-increment puts the pause after sends 1, 101, 201 and so
                                // on, spacing out large batches.
                                if ((sentCount++ % 100) == 0) Thread.Sleep(20);
                            }
                            else
                            {
                                // The synchronous path returns the handle; -1 is reported below as
                                // a failure but does not stop the loop.
                                controlHandle = client.CreateProxyControl(proxyFunction.ExtractPartition, new FunctionId(proxyFunction.Id));
                            }
                        }
                        catch (Exception err)
                        {
                            allSent = false;
                            traceSource.TraceEvent(TraceEventType.Error, 0,
                                "RecreateProxyControlsForAllFunctions: Encountered exception {0}", err);

                            // The first exception ends the loop; the remaining entries are not
                            // sent and the method returns false.
                            break;
                        }

                        if ((!useBatch) && (controlHandle == -1))
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0,
                                "RecreateProxyControlsForAllFunctions: Failed to recreate proxy control for function {0} at location {1}",
                                proxyFunction, client.ServerLocationFromClient);
                        }
                    }
                }

                // This is the snapshot length, so null slots are counted too.
                functionCount = functions.Count;

                // Ensure controls have been recreated on remote server
                if (useBatch)
                {
                    if (waitForControls)
                    {
                        if (allSent)
                        {
                            if (functions.Count > 0)
                            {
                                lastRemaining = 0;
                                waitStart = Environment.TickCount;

                                // Stops when none remain, when the count made no progress since
                                // the previous poll, or after MaxReconnectWaitMs. Example: counts
                                // of 40, 12, 12 on successive polls break on the third, about two
                                // seconds in. Because lastRemaining starts at 0, the first poll
                                // breaks only when nothing is left.
                                while (Environment.TickCount < (waitStart + MaxReconnectWaitMs)) // maximum wait time
                                {
                                    remaining = functions.Count(HasNoControlHandle);
                                    if ((remaining == 0) || (remaining == lastRemaining))
                                    {
                                        break;
                                    }
                                    lastRemaining = remaining;
                                    Thread.Sleep(1000);
                                }

                                // Do some sanity checks
                                stillDisconnected = functions.Count(IsStillDisconnected);

                                // The count is made after the loop, so the log reflects entries
                                // still at -1 whether the wait ended on the time limit or on lack
                                // of progress.
                                if (stillDisconnected > 0)
                                {
                                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                        "RecreateProxyControlsForAllFunctions: Failed to reconnect {0} of {1} proxy functions after {2}ms.",
                                        stillDisconnected, functions.Count, Environment.TickCount - waitStart);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // The suspend flag is cleared even if an exception escapes; exceptions other than
                // the per-entry ones caught above propagate after this runs.
                suspendExpiry = false;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0,
                "RecreateProxyControlsForAllFunctions: Recreating proxy controls for all proxy functions for location {0} completed {1} after {2}",
                client.ServerLocationFromClient, allSent ? "OK" : "with WCF exceptions", Environment.TickCount - startTicks);

            return allSent;
        }

        /// <summary>
        /// Instructs the class type proxy functions to tell it's control handle to re-create the remote control, if there is one.
        /// </summary>
        /// <param name="functionId">The FunctionId to clear the control for.</param>
        internal void DisposeOutline(FunctionId functionId)
        {
            FileServerLayout proxyFunction;
            lock (proxyFunctionLock)
            {
                // Only the map lookup needs the lock; an unknown or already expired id leaves the
                // method with nothing done.
                proxyFunctionMap.TryGetValue(functionId.HashU64, out proxyFunction);
            }

            if (proxyFunction != null)
            {
                if (proxyFunction.ShowPlugin != -1)
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0,
                        "RecreateProxyControlsForThisFunction: Asked to recreate proxy control for a function {0} at location {1} which I already have a control handle for.",
                        proxyFunction, client.ServerLocationFromClient);
                }

                int controlHandle;

                try
                {
                    // Any exception is folded into -1 and then logged as a failure.
                    controlHandle = client.CreateProxyControl(proxyFunction.ExtractPartition, new FunctionId(proxyFunction.Id));
                }
                catch (Exception)
                {
                    controlHandle = -1;
                }

                if (controlHandle == -1)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "RecreateProxyControlsForThisFunction: Failed to recreate proxy control for function {0} at location {1}",
                    proxyFunction, client.ServerLocationFromClient);
                }
            }
        }

        /// <summary>
        /// Instructs the the remote server to re-execute calls to assign functions, which it made locally to this location control.
        /// </summary>
        internal void RegisterView()
        {
            traceSource.TraceEvent(TraceEventType.Information, 0,
                "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for...", client.ServerLocationFromClient);

            Dictionary<UInt64, RemoteAssignment> assignments;
            lock (remoteAssignments)
            {
                // The snapshot lets SaveMenu take the same lock for each entry and make the client
                // call without this method holding it.
                assignments = new Dictionary<UInt64, RemoteAssignment>(remoteAssignments);
            }

            foreach (KeyValuePair<UInt64, RemoteAssignment> kvp in assignments)
            {
                SaveMenu(kvp.Value.ControlId, kvp.Value.FunctionId, kvp.Value.FunctionLocation);
            }

            traceSource.TraceEvent(TraceEventType.Information, 0,
                "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for completed.", client.ServerLocationFromClient);
        }

        /// <summary>
        /// Called each iteration of the check expiry timer to start or restart the expiry thread.
        /// </summary>
        /// <param name="state">Not used.</param>
        private void ExpireTimerCallback(object state)
        {
            try
            {
                ToolbarEventArgsServerLayout.DisableWindow("ExpireTimerCallback");

                // Checked once without the lock to skip it in the common case, and again inside
                // because TestClient or ClearFile may set the flag in between.
                if (!suspendExpiry)
                {
                    lock (expiryThreadLock)
                    {
                        if (suspendExpiry)
                        {
                            // While suspended, the one-shot timer is re-armed so checks continue
                            // every ExpiryCheckIntervalMs.
                            expiryTimer.Change(ExpiryCheckIntervalMs, Timeout.Infinite);
                        }
                        else if (expiryThread == null)
                        {
                            // Runs FreeLine at lowest priority; FreeLine clears expiryThread and
                            // re-arms the timer in its finally block.
                            expiryThread = new Thread(FreeLine)
                            {
                                Name = "Proxy Function Expiry",
                                Priority = ThreadPriority.Lowest
                            };
                            ToolbarEventArgsServerLayout.UncheckMethod(expiryThread);
                            expiryThread.Start();
                        }
                        else
                        {
                            // No re-arm here; the running pass re-arms the timer when it finishes.
                            traceSource.TraceEvent(TraceEventType.Error, 0, "Expire thread already running!");
                        }
                    }
                }
                else
                {
                    expiryTimer.Change(ExpiryCheckIntervalMs, Timeout.Infinite);
                }
            }
            catch (Exception err)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "ExpireTimerCallback failed with {0}", err);

                // Rethrown only when the process is set so that unhandled exceptions terminate it;
                // otherwise the error is only logged.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) 
                { 
                    throw; 
                }
            }
            finally
            {
                ToolbarEventArgsServerLayout.ExitActivator();
            }
        }

        /// <summary>
        /// Records the function in the map for checking expiry state.
        /// </summary>
        /// <param name="proxyFunction">The proxy function being added.</param>
        public void CloseWindow(FileServerLayout proxyFunction) // proxyFunction will be an assigned function
        {
            lock (expiryCandidates)
            {
                // Entries with ShowPlugin -1 are not tracked. An id already present keeps its
                // first AddTicks, so repeated calls do not reset its age.
                if ((proxyFunction.ShowPlugin != -1) && (!expiryCandidates.ContainsKey(proxyFunction.Id.HashU64)))
                {
                    expiryCandidates.Add(proxyFunction.Id.HashU64, new ExpiryEntry(proxyFunction));
                }
            }
        }

        /// <summary>
        /// Removes the function from the map for checking expiry state.
        /// </summary>
        /// <param name="proxyFunction">The proxy function being removed.</param>
        public void RebuildCondition(FileServerLayout proxyFunction)
        {
            lock (expiryCandidates)
            {
                // Removing a missing key does nothing; once removed, FreeLine finds the id gone
                // and skips it.
                expiryCandidates.Remove(proxyFunction.Id.HashU64);
            }
        }

        /// <summary>
        /// Expiry thread callback.
        /// </summary>
        public void FreeLine()
        {
            try
            {
                ToolbarEventArgsServerLayout.UncheckMethod();
                // Contruct an ordered list from the dictionary
                // order by ascending (oldest first)
                List<ExpiryEntry> entries = new List<ExpiryEntry>();
                lock (expiryCandidates)
                {
                    // CopyExpiryEntry makes a new entry carrying the same AddTicks, so comparing
                    // it with the live dictionary later shows whether the id was removed and
                    // re-added in the meantime.
                    entries.AddRange(expiryCandidates.Select(CopyExpiryEntry));
                }

                if (entries.Count > 0)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        "CheckExpiry: {0} proxy functions in expire list.", entries.Count());
                }

                // Oldest first, so the first entry that is still too young ends the scan.
                IOrderedEnumerable<ExpiryEntry> ordered = entries.OrderBy(GetAddTicks);
                foreach (ExpiryEntry entry in ordered)
                {
                    // Example with ExpiryAgeMs 10000: an entry added at 5000, checked at tick
                    // 14000, gives 15000, which is not below 14000, so the scan stops; at 16000 it
                    // goes on.
                    if (entry.AddTicks + ExpiryAgeMs >= Environment.TickCount)
                    {
                        // no more to check after this time
                        break; 
                    }

                    // has this one expired?
                    // add time will be same as dictionary time if still assigned
                    lock (proxyFunctionLock)
                    {
                        // Locks nest as proxyFunctionLock, then expiryCandidates, then
                        // expiringQueue; code that combines them should keep this order to avoid
                        // deadlock.
                        lock (expiryCandidates)
                        {
                            if (expiryCandidates.TryGetValue(entry.ProxyFunction.Id.HashU64, out ExpiryEntry current))
                            {
                                // A matching AddTicks means the live entry is the one in the
                                // snapshot, not a newer one. After the map removal below,
                                // ClearMenu for this id creates a new entry in a different slot.
                                if (entry.AddTicks == current.AddTicks)
                                {
                                    // expired, remove from dictionary and queue for expiry
                                    proxyFunctionMap.Remove(entry.ProxyFunction.Id.HashU64);
                                    lock (expiringQueue)
                                    {
                                        // The queue age restarts here, so this entry is sent only
                                        // after it has waited another ExpiryAgeMs, on a later
                                        // pass.
                                        entry.AddTicks = Environment.TickCount;
                                        expiringQueue.Enqueue(entry);
                                    }
                                    expiryCandidates.Remove(entry.ProxyFunction.Id.HashU64);
                                }
                                else
                                {
                                    // an assigned function did expire but then got reassigned before this thread got to it.
                                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                        "CheckExpiry: Add ticks was different...");
                                }
                            }
                            else
                            {
                                traceSource.TraceEvent(TraceEventType.Information, 0,
                                    "CheckExpiry: Function was no longer in consider map.");
                            }
                        }
                    }
                }

                // At this point, expired proxies are in queue
                int expiredCount = 0;
                bool more;

                // Tell the server to expire what they have,
                // place the functions back in the queue,
                // free their list entry,
                // and inform the function class to dispose it's proxies.
                do
                {
                    ExpiryEntry next;
                    lock (expiringQueue)
                    {
                        // Next up
                        next = expiringQueue.Count > 0 ? expiringQueue.Peek() : null;

                        // Expired?
                        if (next != null)
                        {
                            // Only the head is examined. If it is not old enough, the entries
                            // behind it were queued later and are younger, so the loop ends.
                            next = (next.AddTicks + ExpiryAgeMs) < Environment.TickCount ? expiringQueue.Dequeue() : null;
                        }

                        more = next != null;
                    }
                    if (next != null)
                    {
                        // CloseTemplate 0 is treated as unassigned; an entry that became assigned
                        // again while queued is re-queued instead of expired.
                        if (next.ProxyFunction.CloseTemplate == 0)
                        {
                            // send expiry
                            if (client.ServiceVersion >= 4)
                            {
                                // With service version 4 or above, FormatReference is called and
                                // the list slot stays occupied; ReplaceDisk is the path here that
                                // frees a slot when a reply arrives.
                                client.ExpireProxyControlBatch(next.ProxyFunction.ShowPlugin, next.ProxyFunction.ExtractPartition, next.ProxyFunction.Id);
                                next.ProxyFunction.FormatReference();
                            }
                            else
                            {
                                client.ExpireProxyControlBatch(next.ProxyFunction.ShowPlugin, next.ProxyFunction.ExtractPartition, next.ProxyFunction.Id);
                                // The handle is read before EditDirectory; its slot is then freed
                                // and recycled under the list lock without waiting for a reply.
                                int functionHandle = next.ProxyFunction.ExtractPartition;

                                // Inform this class
                                next.ProxyFunction.EditDirectory();

                                // clear slot in the list of functions
                                // recycle the list entry
                                lock (proxyFunctionLock)
                                {
                                    proxyFunctions[functionHandle - 1] = null;
                                    spareIndices.Enqueue(functionHandle - 1);
                                }
                            }

                            ++expiredCount;
                        }
                        else
                        {
                            // Sanity
                            traceSource.TraceEvent(TraceEventType.Error, 0,
                                "CheckExpiry: Assigned function in expire queue! {0}", next);

                            // re-enqueue
                            // don't inform server or this class since it was assigned
                            next.AddTicks = Environment.TickCount;
                            lock (expiringQueue)
                            {
                                // Re-queued with a fresh time, so it lands behind newer entries
                                // and is checked again only after another ExpiryAgeMs.
                                expiringQueue.Enqueue(next);
                            }
                        }
                    }
                }
                while (more);

                if (expiredCount > 0)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        "CheckExpiry: Expired {0} proxy functions...", expiredCount);
                    // Only the expiry thread writes this total, and only one pass runs at a time.
                    totalExpiries += expiredCount;
                }
            }
            catch (Exception err)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Failed {0}", err);
            }
            finally
            {
                lock (expiryThreadLock)
                {
                    // Cleared under the lock before the timer is re-armed; this lets TestClient
                    // and ClearFile stop waiting and lets the next timer tick start a new pass.
                    expiryThread = null;
                }

                expiryTimer.Change(ExpiryCheckIntervalMs, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Handles function expiry.
        /// </summary>
        /// <param name="functionHandle">The function index to remove the function for.</param>
        /// <param name="expectedId">The id which the function is expected to have.</param>
        public void ReplaceDisk(int functionHandle, int expectedId)
        {
            lock (proxyFunctionLock)
            {
                // A functionHandle outside 1 to the list length is logged and ignored.
                if (functionHandle < 1 || functionHandle > proxyFunctions.Count)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Called with out-of-range functionHandle {0} proxy list length is {1}", functionHandle, proxyFunctions.Count);
                }
                else if (proxyFunctions[functionHandle - 1] != null)
                {
                    // InsertConfig must report the entry as expired and DisposeDialog must accept
                    // the handle and expected id before the slot is freed; otherwise the entry
                    // stays and an error is logged.
                    if (proxyFunctions[functionHandle - 1].InsertConfig())
                    {
                        if (proxyFunctions[functionHandle - 1].DisposeDialog(functionHandle, expectedId))
                        {
                            proxyFunctions[functionHandle - 1].EditDirectory();
                            // set to null/invalid so no longer accounted for
                            proxyFunctions[functionHandle - 1] = null;
                            // Freed under the same lock as the checks, so ClearMenu cannot hand
                            // the slot out between checking and freeing.
                            spareIndices.Enqueue(functionHandle - 1);

                            ++totalExpiryReplies;
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0,
                                "ServerHasExpiredControlFunction: Function or control handle wrong.");
                        }
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                           "ServerHasExpiredControlFunction: Function for function handle {0} has not expired!", functionHandle);
                    }
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                            "ServerHasExpiredControlFunction: Function for function handle {0} was null.", functionHandle);
                }
            }
        }

        /// <summary>
        /// Gets a list of proxy functions, optionally projected using the input delegate.
        /// </summary>
        /// <param name="projection">A function which, if non-null, will be used to project each proxy function in the list.</param>
        /// <returns>An list of proxy functions, or projections of proxy functions, as specified by the input delegate.</returns>
        internal AssignableFunction[] InsertEditor(PRIRORA.CmdInterp.ComponentProvider.WindowResolver<AssignableFunction> projection)
        {
            IEnumerable<AssignableFunction> functions;
            lock (proxyFunctionLock)
            {
                // Reads the map, not the list, so entries already dropped by expiry are left out.
                // ToArray runs inside the lock, so the lazy projection is fully evaluated before
                // the lock is released.
                functions = proxyFunctionMap.Values.AsEnumerable();
                return projection == null ? functions.ToArray() : projection(functions).ToArray();
            }
        }

        private void RegisterTerminalCommands(PartitionSerializer parentCommands)
        {
            // Groups these commands under the client's command level name, lets the client add its
            // own, then attaches the group to the parent; the constructor calls this after
            // starting the timer.
            PartitionSerializer commands = new PartitionSerializer(RemoveResource.CommandLevelName, "Assigner client diagnostics");
            commands.CheckMenuItem(new TreeNodeSerializer("LRass", "List remote assignments", ListRemoteAssignments));
            commands.CheckMenuItem(new TreeNodeSerializer("RRass", "Remake remote assignments", RemakeRemoteAssignmentsCommand));
            commands.CheckMenuItem(new TreeNodeSerializer("RPfuncs", "[async t/f] Reconnect all proxy functions.", ReconnectAllProxyFunctions));
            commands.CheckMenuItem(new TreeNodeSerializer("ShowRinfo", "Show the remote server info", ShowRemoteInfo));
            commands.CheckMenuItem(new EditorServerLayout("LPfuncs", "[options] List proxy functions (case sensitive) Help for options.", null, this).Cmd);
            RemoveResource.AddTerminalCommands(commands);
            parentCommands.CheckMenuItem(commands);
        }

        private void ListRemoteAssignments()
        {
            lock (remoteAssignments)
            {
                foreach (KeyValuePair<ulong, RemoteAssignment> kvp in remoteAssignments)
                {
                    kvp.Value.DeployIcon();
                }
            }
        }

        private void RemakeRemoteAssignmentsCommand()
        {
            RegisterView();
        }

        private void ReconnectAllProxyFunctions()
        {
            bool useBatch = false;
            // Batch mode is used only when the first setting is false and the second is true;
            // otherwise controls are created synchronously.
            if (!Singleton<PathConverter>.Instance.BatchBuildMemory())
            {
                useBatch = Singleton<PathConverter>.Instance.UnregisterAssembly();
            }

            Console.WriteLine("RecreateProxyControlsForAllFunctions {0}", useBatch ? "asychornously" : "in-line");
            int startTicks = Environment.TickCount;
            // Handles are cleared without purging before recreation, and ClearFile is asked to
            // wait for batched controls.
            TestClient(false);
            bool succeeded = ClearFile(useBatch, true, out int functionCount);

            int endTicks = Environment.TickCount;
            Console.WriteLine("RecreateProxyControlsForAllFunctions {0} after {1}ms", succeeded ? "completed" : "FAILED", endTicks - startTicks);
            if (succeeded)
            {
                // Prints milliseconds per function; for 200 functions in 4000 ms it shows 20.
                Console.WriteLine("Reconnected {0} at {1}ms/ProxyControl.", functionCount, ((float)(endTicks - startTicks)/(float)(functionCount)));
            }
        }

        private void ShowRemoteInfo()
        {
            Console.WriteLine("Remote server info for {0}", RemoveResource.CommandLevelName);
            ConnectBitmap("  ");
        }

        /// <summary>
        /// Outputs statistics about the component to the console.
        /// </summary>
        /// <param name="indent">The prefix written before each line.</param>
        internal void ConnectBitmap(string indent)
        {
            int dictionaryCount;
            int listLength;
            int occupiedCount;
            int spareCount;
            int candidateCount;

            // Each collection is counted under its own lock, one after another, so the figures
            // need not describe a single moment.
            lock (proxyFunctionLock)
            {
                dictionaryCount = proxyFunctionMap.Count;
                listLength = proxyFunctions.Count;
                occupiedCount = proxyFunctions.Count(IsNotNull);
                spareCount = spareIndices.Count;
            }

            lock (expiryCandidates)
            {
                candidateCount = expiryCandidates.Count;
            }

            int expiringCount;
            lock (expiringQueue)
            {
                expiringCount = expiringQueue.Count;
            }

            int assignmentCount;
            lock (remoteAssignments)
            {
                assignmentCount = remoteAssignments.Count;
            }

            Console.WriteLine("{0}Proxy function dictonary count [{1}]", indent, dictionaryCount);
            Console.WriteLine("{0}Proxy function list length [{1}]", indent, listLength);
            Console.WriteLine("{0}Proxy function list locations which have a function[{1}]", indent, occupiedCount);
            Console.WriteLine("{0}Spare index queue count [{1}]", indent, spareCount);
            Console.WriteLine("{0}Proxy functions considered for expiry [{1}]", indent, candidateCount);
            Console.WriteLine("{0}Expiring functions [{1}]", indent, expiringCount);
            Console.WriteLine("{0}Total expiries [{1}] Total expiry replies [{2}]", indent, totalExpiries, totalExpiryReplies);
            Console.WriteLine("{0}Proxy functions which are not assigned [{1}]", indent, CountUnassignedProxyFunctions());
            Console.WriteLine("{0}Number of remote finds [{1}]", indent, remoteFindCount);
            Console.WriteLine("{0}Number of local finds [{1}]", indent, localFindCount);
            // Dividing ticks by Frequency/1000 gives milliseconds. With a frequency of 10,000,000
            // and 50,000 ticks over 10 finds, the total is 5 ms and the average 0.5 ms.
            Console.WriteLine("{0}Average time for remote find [{1}ms]", indent, (this.remoteFindTicks / (Stopwatch.Frequency / 1000.0f)) / (float)remoteFindCount);
            Console.WriteLine("{0}Average time for local find [{1}ms]", indent, (this.localFindTicks / (Stopwatch.Frequency / 1000.0f)) / (float)localFindCount);
            Console.WriteLine("{0}Total time for remote finds [{1}ms]", indent, (float)this.remoteFindTicks / (Stopwatch.Frequency / 1000.0f));
            Console.WriteLine("{0}Total time for local finds [{1}ms]", indent, (float)this.localFindTicks / (Stopwatch.Frequency / 1000.0f));
            Console.WriteLine("{0}Remote assignments [{1}]", indent, assignmentCount);
        }

        /// <summary>
        /// Returns a human-readable summary of the contents of this instance.
        /// </summary>
        /// <returns>A human-readable summary.</returns>
        public override string ToString()
        {
            // Connected comes from the client's GenerateOutline result; the counts are list and
            // assignment sizes.
            return this.RemoveResource.CommandLevelName + ": Connected=" + (client.GenerateOutline() ? "Yes" : "No") + " Proxies="
                + proxyFunctions.Count + " Assignments=" + remoteAssignments.Count;
        }

        /// <summary>
        /// CloseTemplate 0 is what this class treats as unassigned. The list predicates handle null
        /// slots, while the map predicate assumes map values are never null.
        /// </summary>
        static bool IsUnassigned(FileServerLayout proxyFunction) { return (proxyFunction != null) && (proxyFunction.CloseTemplate == 0); }
        static bool IsNullOrUnassigned(FileServerLayout proxyFunction) { return (proxyFunction == null) || (proxyFunction.CloseTemplate == 0); }
        static bool IsUnassignedEntry(KeyValuePair<ulong, FileServerLayout> entry) { return entry.Value.CloseTemplate == 0; }
        /// <summary>
        /// Both this and IsStillDisconnected count live entries whose ShowPlugin is still -1.
        /// </summary>
        static bool HasNoControlHandle(FileServerLayout proxyFunction) { return (proxyFunction != null) && (proxyFunction.ShowPlugin == -1); }
        static bool IsStillDisconnected(FileServerLayout proxyFunction) { return (proxyFunction != null) && (proxyFunction.ShowPlugin == -1); }
        static ExpiryEntry CopyExpiryEntry(KeyValuePair<ulong, ExpiryEntry> entry) { return new ExpiryEntry(entry.Value.ProxyFunction) { AddTicks = entry.Value.AddTicks }; }
        private static int GetAddTicks(ExpiryEntry entry) { return entry.AddTicks; }
        static bool IsNotNull(FileServerLayout proxyFunction) { return proxyFunction != null; }
        /// <summary>
        /// ControlId stays fixed because it forms the dictionary key; the function and location are
        /// settable so SaveMenu can update a record in place.
        /// </summary>
        private class RemoteAssignment
        {
            public RemoteAssignment(ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
            {
                ControlId = controlId;
                FunctionId = functionId;
                FunctionLocation = functionLocation;
            }

            public ControlId ControlId { get; private set; }
            public FunctionId FunctionId { get; set; }
            public AssignerFunctionLocation FunctionLocation { get; set; }

            public void DeployIcon()
            {
                Console.WriteLine("[{0}] <-> [{1} {2}]", ControlId, FunctionId, FunctionLocation);
            }
        }

        /// <summary>
        /// AddTicks holds Environment.TickCount milliseconds from construction. It is reset when an
        /// entry is queued or re-queued, so time in the queue is measured separately from
        /// candidacy.
        /// </summary>
        private class ExpiryEntry
        {
            public ExpiryEntry(FileServerLayout proxyFunction)
            {
                ProxyFunction = proxyFunction;
                AddTicks = Environment.TickCount;
            }

            public FileServerLayout ProxyFunction { get; private set; }
            public int AddTicks { get; set; }

            public override string ToString()
            {
                return "Add Time: " + AddTicks + " Function:[" + ProxyFunction + "]";
            }
        }
    }
}
