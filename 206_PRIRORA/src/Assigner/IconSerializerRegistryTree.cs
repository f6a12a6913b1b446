namespace PRIRORA.Assigner
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.CmdInterp.QueueDesigner;
    using Diagnostics = System.Diagnostics;
    using StubUtils = global::Utils.StoreEventArgsStubLoader;

    /// <summary>
    /// Client side object which handles requests from assigner clients on this location
    /// and manages all the proxy functions.
    /// </summary>
    internal class IconSerializerRegistryTree
    {
        /// <summary>
        /// What is the maximum number of proxy functions we can cache per Function.
        /// </summary>
        private const int MaxProxyFunctionsPerFunction = 1;

        /// <summary>
        /// How long to wait for re-recreation of controls.
        /// </summary>
        private const int RecreateWaitMs = 30 * 1000;

        /// <summary>
        /// How long to wait between attempts to expire proxy functions.
        /// </summary>
        private const int ExpireIntervalMs = 10 * 1000;

        /// <summary>
        /// How long to wait before the first attempt to expire proxy functions.
        /// </summary>
        private const int InitialExpireDelayMs = ExpireIntervalMs * 6;

        /// <summary>
        /// How long a proxy function has to wait before it is expired.
        /// </summary>
        private const int ExpiryAgeMs = 10 * 1000;

        /// <summary>
        /// Lock around the proxy function list, dictionary and spare index queue.
        /// </summary>
        private readonly object functionLock = new object();

        /// <summary>
        /// The connection to the function manager.
        /// </summary>
        private readonly AssignerClient assignerClient;

        /// <summary>
        /// List of proxy functions, indexed by function handle minus one.
        /// </summary>
        private readonly List<ConnectionStreamRegistryTree> proxyFunctions = new List<ConnectionStreamRegistryTree>();

        /// <summary>
        /// Dictionary of function ids and proxy functions.
        /// </summary>
        private readonly Dictionary<ulong, ConnectionStreamRegistryTree> proxyFunctionsById = new Dictionary<ulong, ConnectionStreamRegistryTree>();

        /// <summary>
        /// Queue of indexes of spare slots we have in the list.
        /// </summary>
        private readonly Queue<int> spareIndexes = new Queue<int>();

        /// <summary>
        /// Used to keep track of the total time of remote finds.
        /// </summary>
        private long remoteFindTicks;

        /// <summary>
        /// Used to keep track of the total time of local finds.
        /// </summary>
        private long localFindTicks;

        /// <summary>
        /// Dictionary of control handles we have asked the function manager to connect.
        /// </summary>
        private readonly Dictionary<ulong, RemoteAssignment> remoteAssignments = new Dictionary<ulong, RemoteAssignment>();

        /// <summary>
        /// The number of remote finds done on this client.
        /// </summary>
        private int remoteFindCount;

        /// <summary>
        /// The number of local finds done.
        /// </summary>
        private int localFindCount;

        /// <summary>
        /// Timer used to call the expire.
        /// </summary>
        private readonly Timer expireTimer;

        /// <summary>
        /// Queue of proxy functions that are expiring.
        /// </summary>
        private readonly Queue<ExpiryEntry> expiringFunctions = new Queue<ExpiryEntry>();

        /// <summary>
        /// Dictionary of proxy functions not yet considered for expiry.
        /// </summary>
        private readonly Dictionary<ulong, ExpiryEntry> expiryCandidates = new Dictionary<ulong, ExpiryEntry>();

        /// <summary>
        /// The thread that removes proxy functions, null if it is not running.
        /// </summary>
        private Thread expireThread;

        /// <summary>
        /// Exclusive lock around checking or updating the expire thread.
        /// </summary>
        private readonly object expireThreadLock = new object();

        /// <summary>
        /// True while we clear or recreate all the controls.
        /// </summary>
        private bool recreatingControls;

        /// <summary>
        /// General severity tracing source.
        /// </summary>
        private static SeverityTraceSource traceSource;

        /// <summary>
        /// The number of proxy functions that has had some form of expiry.
        /// </summary>
        private int expiryCount;

        /// <summary>
        /// The number of proxy functions that have been expired.
        /// </summary>
        private int expiryReplyCount;

        /// <summary>
        /// Initializes a new instance of the IconSerializerRegistryTree class.
        /// </summary>
        /// <param name="client">Connection to the assigner who tells us about proxy control handles.</param>
        /// <param name="trace">The trace source</param>
        /// <param name="parentScope">The command scope to add the diagnostic commands to.</param>
        public IconSerializerRegistryTree(AssignerClient client, SeverityTraceSource trace, PRIRORA.CmdInterp.SymbolScope parentScope)
        {
            assignerClient = client;
            traceSource = trace;

            // We have one timer doing our management function and this alternative to providing our own callback thread is 
            // very convenient, but be careful not to do a lot of processing without understanding the issues 
            // because the callback is invoked on one of the single .NET thread pool threads. Also, callbacks can be unsynchronized 
            // in the face of stopping a timer.
            expireTimer = new Timer(ExpireTimerCallback, this, InitialExpireDelayMs, Timeout.Infinite);

            RegisterCommands(parentScope);
        }

        /// <summary>
        /// Gets the connection to the function manager.
        /// </summary>
        internal AssignerClient DeleteToolbox
        {
            get
            {
                return assignerClient;
            }
        }

        /// <summary>
        /// Work out how many proxy functions are unused.
        /// </summary>
        /// <returns>How many proxy functions are free to be used.</returns>
        int CountUnassignedProxyFunctions()
        {
            lock (functionLock)
            {
                // A value of 0 is treated as unassigned. The same test decides purging and expiry.
                return proxyFunctions.Count(proxy => proxy != null && proxy.DeletePackageAndTestStream == 0);
            }
        }

        /// <summary>
        /// On provider device connection (docking pane visible full screen) tell the Function Manager to not notify about queue interruptions.
        /// </summary>
        public void PublishDockingPane()
        {
            assignerClient.DisableInputtimout();
        }

        /// <summary>
        /// On provider device disconnection (docking pane hidden) tell the Function Manager to notify about interruptions again.
        /// </summary>
        public void AllocateNode()
        {
            assignerClient.EnableInputTimoutAfterDelay();
        }

        /// <summary>
        /// Find a proxy function by FunctionId.
        /// </summary>
        /// <param name="functionId">The FunctionId to find a proxy function for.</param>
        /// <returns>Proxy function for the publisher.</returns>
        public ConnectionStreamRegistryTree FormatQueue(FunctionId functionId)
        {
            var watch = Diagnostics.Stopwatch.StartNew();

            ConnectionStreamRegistryTree subscriptionData;
            int newId;
            // The lookup and the slot reservation happen under one lock, so two callers asking for
            // the same id cannot both create a proxy.
            lock (functionLock)
            {
                // Query cache has functions we have discovered.
                proxyFunctionsById.TryGetValue(functionId.HashU64, out subscriptionData);

                // Have we found one?
                if (subscriptionData != null)
                {
                    watch.Stop();
                    System.Threading.Interlocked.Add(ref localFindTicks, watch.ElapsedTicks);
                    System.Threading.Interlocked.Increment(ref localFindCount);

                    return subscriptionData; // Return the function.
                }

                // No proxy function exists, work out where to create one.

                // Will this be before or after our current end of list fro the queue of spare indexes?
                bool insertHole = false;
                // Handles are the slot index plus one. With three slots and no spare indexes, the
                // new handle is 4 and gets appended; a spare index of 1 gives handle 2 in slot 1.
                if (spareIndexes.Count == 0)
                {
                    // Queue of spare signals is empty so we need to add a slot.
                    newId = proxyFunctions.Count + 1;
                }
                else
                {
                    // There is a spare signal that we should use to store our propety.
                    newId = spareIndexes.Dequeue() + 1;
                    insertHole = true;
                }

                // Create the new signal.
                subscriptionData = new ConnectionStreamRegistryTree(functionId, newId, this);
                
                if (insertHole)
                {
                    // Store the property in a reclaimed slot.
                    proxyFunctions[newId - 1] = subscriptionData;
                }
                else
                {
                    proxyFunctions.Add(subscriptionData);
                }

                // Dictionary.Add throws on a duplicate key. This is reached only when the lookup
                // above found no entry under the same lock.
                proxyFunctionsById.Add(functionId.HashU64, subscriptionData);
            }

            // Get rest proxy connection to the publisher function and if it does not already have a listener then ask the device manager to tell it we are listening.
            try
            {
                traceSource.TraceEvent(Diagnostics.TraceEventType.Verbose, 0, "FindServerFunction: calling CreateProxyControl");
                // The remote call runs outside the lock so other lookups are not held up by WCF.
                // If it fails, the error is only traced and the proxy is still cached and returned
                // without a control.
                assignerClient.CreateProxyControlBatch(newId, functionId);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "FindServerFunction: failed calling CreateProxy: {0}.", e.Message);
            }

            // The remote find time includes the WCF call, while the local find time above covers
            // only the dictionary lookup.
            watch.Stop();
            System.Threading.Interlocked.Add(ref remoteFindTicks, watch.ElapsedTicks);
            System.Threading.Interlocked.Increment(ref remoteFindCount);

            return subscriptionData;
        }

        /// <summary>
        /// Tell a device provider to start sending to us.
        /// </summary>
        /// <param name="controlId">The control handle for the function to send to us.</param>
        /// <param name="functionId">The function the control is to be connected to.</param>
        /// <param name="functionLocation">The location of the device manager managing this function.</param>
        internal void DetachBuilder(ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
        {
            // There is one entry per control. Asking again for the same control replaces its
            // function and location instead of adding a second entry.
            lock (remoteAssignments)
            {
                RemoteAssignment assignment;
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

            // The WCF call is made outside the lock, so a slow server does not block readers of
            // remoteAssignments.
            assignerClient.MakeAssignmentBatch(functionId, functionLocation, controlId);
        }

        /// <summary>
        /// Look up a proxy function by function handle.
        /// </summary>
        /// <param name="functionHandle">The function handle to look up.</param>
        /// <returns>The proxy function if one could be found or NULL otherwise.</returns>
        internal ConnectionStreamRegistryTree SearchConfig(int functionHandle)
        {
            ConnectionStreamRegistryTree function = null;
            lock (functionLock)
            {
                // Valid handles run from 1 to Count inclusive. Zero, negative or too-large handles
                // are traced and give null.
                if (functionHandle >= 1 && (functionHandle <= proxyFunctions.Count))
                {
                    if (proxyFunctions[functionHandle - 1] != null)
                    {
                        function = proxyFunctions[functionHandle - 1];
                    }
                    else
                    {
                        traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "FindServerProxyFunction: Function for functionHandle {0} was NULL.", functionHandle);
                    }
                }
                else
                {
                    traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "FindServerProxyFunction: Called with out-of-range functionHandle {0} proxy list length is {1}", functionHandle, proxyFunctions.Count);
                }
            }

            return function;
        }

        /// <summary>
        /// Clear the control handles of all the proxy functions.
        /// </summary>
        /// <param name="purgeUnused">Set to true if proxy functions without controls should be removed first.</param>
        internal void RemoveResource(bool purgeUnused)
        {
            try
            {
                // The flag is raised first so that no new expiry thread can start. The loop below
                // then waits for any thread already running to finish.
                lock (this.expireThreadLock)
                {
                    this.recreatingControls = true;
                }

                // This waits without limit, in steps of 100 ms, until a running expiry thread
                // clears the field in its finally block.
                while (this.expireThread != null)
                {
                    Thread.Sleep(100);
                }

                if (purgeUnused)
                {
                    PurgeProxyFunctionsWithNoControls();
                }

                lock (this.functionLock)
                {
                    foreach (var function in this.proxyFunctions)
                    {
                        if (function != null)
                        {
                            function.OrderTextFileAndTestStream();
                        }
                    }
                }

                // Candidate and expiring entries refer to controls that were just cleared, so both
                // collections are emptied to stop those functions being expired with the old
                // handles.
                lock (this.expiryCandidates)
                {
                    this.expiryCandidates.Clear();
                }

                lock (this.expiringFunctions)
                {
                    this.expiringFunctions.Clear();
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "ClearControlHandlesForAllFunctions: Got exception {0}", e);
            }
            finally
            {
                // The flag is reset in finally so that an exception cannot leave expiry switched
                // off for good.
                this.recreatingControls = false;
            }
        }

        /// <summary>
        /// Remove proxy functions which have no controls and renumber the remaining ones.
        /// </summary>
        private void PurgeProxyFunctionsWithNoControls()
        {
            traceSource.TraceEvent(Diagnostics.TraceEventType.Information, 0, "PurgeProxyFunctionsWithNoControls: Purging functions without controls...");
            int rm = 0;
            int removedFromList;
            lock (functionLock)
            {
                // RemoveAll closes up the holes, so every remaining function gets a new handle
                // equal to its new position plus one. For example, a function in slot 3 that moves
                // to slot 1 becomes handle 2.
                removedFromList = proxyFunctions.RemoveAll(proxy => proxy == null || proxy.DeletePackageAndTestStream == 0);
                // The dictionary is filtered separately because it holds no null entries. Its
                // removal count can therefore differ from the list's count.
                foreach (var subscriptionData in proxyFunctionsById.Where(pair => pair.Value.DeletePackageAndTestStream == 0).ToList())
                {
                    rm++;
                    proxyFunctionsById.Remove(subscriptionData.Key);
                }

                for (int j = 0; j < proxyFunctions.Count; j++)
                {
                    proxyFunctions[j].CloneFormAndTestStream(j + 1);
                }

                // After compaction the list has no null slots, so the spare indexes would point at
                // the wrong entries and are discarded.
                spareIndexes.Clear();
            }

            traceSource.TraceEvent(Diagnostics.TraceEventType.Information, 0, "PurgeProxyFunctionsWithNoControls: Removed {0} from list {1} from dict.", removedFromList, rm);
        }

        /// <summary>
        /// Dispose of existing controls and reconnect afresh.
        /// </summary>
        /// <param name="asynchronous">If true only asyncronously send messages.</param>
        /// <param name="waitForReplies">
        /// If true then wait until all control handles are noted as received before returning.
        /// </param>
        /// <param name="functionCount">
        /// The number of proxy functions controls were recreated for.
        /// </param>
        /// <returns>
        /// True if completed, false if WCF threw exceptions.
        /// </returns>
        internal bool QuotePackage(bool asynchronous, bool waitForReplies, out int functionCount)
        {
            var tickCount = System.Environment.TickCount;

            // Initially we were fine.
            var result = true;

            try
            {
                lock (this.expireThreadLock)
                {
                    this.recreatingControls = true;
                }

                while (this.expireThread != null)
                {
                    Thread.Sleep(100);
                }

                traceSource.TraceEvent(Diagnostics.TraceEventType.Information, 0, "RecreateProxyControlsForAllFunctions: Recreating proxy controls for {0} proxy functions for location {1}", this.proxyFunctions.Count, this.assignerClient.ServerLocationFromClient);

                // Careful to get a copy of the list of proxy function list, because we will need to lock them all again (we need to ensure they cannot be in use while we go through them). 
                List<ConnectionStreamRegistryTree> objectMap;
                lock (this.functionLock)
                {
                    // The copy lets the WCF calls below run without holding functionLock.
                    // Functions added after this point are not recreated by this call.
                    objectMap = new List<ConnectionStreamRegistryTree>(this.proxyFunctions);
                }

                var requestCount = 0;
                foreach (var function in objectMap)
                {
                    if (function != null)
                    {
                        int controlId = -1;
                        try
                        {
                            // Informational check...
                            if (traceSource.Switch.ShouldTrace(Diagnostics.TraceEventType.Warning))
                            {
                                // -1 means no control handle. After a clear, every function is
                                // expected to have -1 here.
                                if (function.ChangeDockingPaneAndTestStream != -1)
                                {
                                    traceSource.TraceEvent(Diagnostics.TraceEventType.Warning, 0, "RecreateProxyControlsForAllFunctions: function {0} at location {1} has unexpectedly valid control handle {2}", function, this.assignerClient.ServerLocationFromClient, function.ChangeDockingPaneAndTestStream);
                                }
                            }

                            // Reset the control handle for this function.
                            function.OrderTextFileAndTestStream();

                            if (asynchronous)
                            {
                                this.assignerClient.CreateProxyControlBatch(function.CleanReferenceAndTestStream, new FunctionId(function.Id));

                                // Don't blow out remote disk cache.
                                if (requestCount++ % 100 == 0)
                                {
                                    Thread.Sleep(20);
                                }
                            }
                            else
                            {
                                controlId = this.assignerClient.CreateProxyControl(function.CleanReferenceAndTestStream, new FunctionId(function.Id));
                            }
                        }
                        catch (Exception e)
                        {
                            result = false;
                            traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "RecreateProxyControlsForAllFunctions: Encountered exception {0}", e);
                            // The first WCF exception stops the loop, so later functions are left
                            // without a control and the method returns false.
                            break;
                        }

                        if (!asynchronous)
                        {
                            if (controlId == -1)
                            {
                                traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "RecreateProxyControlsForAllFunctions: Failed to recreate proxy control for function {0} at location {1}", function, this.assignerClient.ServerLocationFromClient);
                            }
                        }
                    }
                }

                // This is the length of the copied list, including empty slots, not the number of
                // requests actually sent.
                functionCount = objectMap.Count;

                if (asynchronous)
                {
                    // After we have asynchronously asked for all these we can synchronously wait for them to come back before returning.
                    // Give the update thread some time to notice what we've done.

                    if (waitForReplies && objectMap.Count > 0)
                    {
                        // The wait is skipped after a WCF exception, because functions after the
                        // failure were never asked for.
                        if (result)
                        {
                            var lastWaitingCount = 0;
                            var startTick = System.Environment.TickCount;
                            // The wait lasts at most RecreateWaitMs (30 s), polling once a second.
                            // It also ends early when a poll shows no change from the last one.
                            while (System.Environment.TickCount < startTick + RecreateWaitMs)
                            {
                                int waitingCount = objectMap.Count(proxy => proxy != null && proxy.ChangeDockingPaneAndTestStream == -1);
                                // lastWaitingCount starts at 0, so the first pass stops only when
                                // nothing is waiting. After that, one second with no change ends
                                // the wait.
                                if (waitingCount == 0 || waitingCount == lastWaitingCount)
                                {
                                    // If all functions updated then finished, or if the number waiting has not changed since last loop then stop waiting too.
                                    break;
                                }

                                lastWaitingCount = waitingCount;
                                Thread.Sleep(1000);
                            }

                            var errors = objectMap.Count(proxy => proxy != null && proxy.ChangeDockingPaneAndTestStream == -1);
                            if (errors > 0)
                            {
                                traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "RecreateProxyControlsForAllFunctions: Failed to reconnect {0} of {1} proxy functions after {2}ms.", errors, objectMap.Count, System.Environment.TickCount - startTick);
                            }
                        }
                    }
                }
            }
            finally
            {
                this.recreatingControls = false;
            }

            traceSource.TraceEvent(Diagnostics.TraceEventType.Information, 0, "RecreateProxyControlsForAllFunctions: Recreating proxy controls for all proxy functions for location {0} completed {1} after {2}", assignerClient.ServerLocationFromClient, result ? "OK" : "with WCF exceptions", System.Environment.TickCount - tickCount);
            return result;
        }

        /// <summary>
        /// Recreate the proxy control at the remote location for one function.
        /// </summary>
        /// <param name="functionId">The id of the function to recreate.</param>
        internal void FormatDomain(FunctionId functionId)
        {
            ConnectionStreamRegistryTree proxyFunction;

            lock (functionLock)
            {
                // The lookup takes functionLock only briefly. The WCF call below runs without the
                // lock.
                proxyFunctionsById.TryGetValue(functionId.HashU64, out proxyFunction); 
            }

            if (proxyFunction != null)
            {
                if (proxyFunction.ChangeDockingPaneAndTestStream != -1)
                {
                    traceSource.TraceEvent(Diagnostics.TraceEventType.Warning, 0, "RecreateProxyControlsForThisFunction: Asked to recreate proxy control for a function {0} at location {1} which I already have a control handle for.", proxyFunction, this.assignerClient.ServerLocationFromClient);
                }

                int controlId;
                try
                {
                    controlId = this.assignerClient.CreateProxyControl(proxyFunction.CleanReferenceAndTestStream, new FunctionId(proxyFunction.Id));
                }
                catch (Exception)
                {
                    controlId = -1;
                }

                if (controlId == -1)
                {
                    traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "RecreateProxyControlsForThisFunction: Failed to recreate proxy control for function {0} at location {1}", proxyFunction, this.assignerClient.ServerLocationFromClient);
                }
            }
        }

        /// <summary>
        /// On function providers device re-connection (docking pane goes visible full screen) then we need to ask our function manager to re-send requests to function manager.
        /// </summary>
        internal void ReduceFile()
        {
            traceSource.TraceEvent(Diagnostics.TraceEventType.Information, 0, "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for...", assignerClient.ServerLocationFromClient);

            // Make local copy of dictionary to remake and then do so within lock so we don't block other threads for as long.
            Dictionary<ulong, RemoteAssignment> ret;
            lock (remoteAssignments)
            {
                // DetachBuilder takes the remoteAssignments lock itself and makes a WCF call.
                // Iterating a copy avoids holding the lock across every call and avoids changing
                // the dictionary while enumerating it.
                ret = new Dictionary<ulong, RemoteAssignment>(remoteAssignments);
            }

            foreach (var v in ret)
            {
                DetachBuilder(v.Value.ControlId, v.Value.FunctionId, v.Value.FunctionLocation);
            }

            traceSource.TraceEvent(Diagnostics.TraceEventType.Information, 0, "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for completed.", assignerClient.ServerLocationFromClient);
        }

        /// <summary>
        /// Expire proxy functions.
        /// </summary>
        /// <param name="state">Not interested in the state.</param>
        private void ExpireTimerCallback(object state)
        {
            try
            {
                // This is paired with DisconnectDialog in the finally block, so the two calls
                // always run together for each callback.
                StubUtils.SplitStore("ExpireTimerCallback");

                // While controls are being cleared or recreated, no expiry thread is started. The
                // timer is only pushed back one interval so it tries again later.
                if (!this.recreatingControls)
                {
                    lock (this.expireThreadLock)
                    {
                        if (this.recreatingControls)
                        {
                            this.expireTimer.Change(ExpireIntervalMs, Timeout.Infinite);
                        }
                        else if (this.expireThread == null)
                        {
                            // Because we turn off notify about interruptions when our docking pane (e.g. the thing showing which functions we publish) is not active, we might never expire proxies.
                            var thread = new Thread(this.CloneDevice) { Name = "Proxy Function Expiry", Priority = ThreadPriority.Lowest };
                            // The field is set before the thread starts, so RemoveResource and
                            // QuotePackage, which poll this field, wait for this run to finish.
                            this.expireThread = thread;
                            StubUtils.QuoteOptions(this.expireThread);
                            this.expireThread.Start();
                        }
                        else
                        {
                            traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "Expire thread already running!");
                        }
                    }
                }
                else
                {
                    this.expireTimer.Change(ExpireIntervalMs, Timeout.Infinite);
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "ExpireTimerCallback failed with {0}", e);
                // The exception is rethrown only when the process is configured to end on
                // unhandled exceptions. Otherwise it is traced and the timer thread carries on.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                StubUtils.DisconnectDialog();
            }
        }

        /// <summary>
        /// Expiry of proxy functions to stop old connections consuming resources.
        /// </summary>
        /// <param name="proxyFunction">Proxy function to consider for expiry</param>
        public void CloseNetwork(ConnectionStreamRegistryTree proxyFunction)
        {
            lock (this.expiryCandidates)
            {
                // Only functions holding a control handle become candidates. A function already
                // listed keeps its original AddTicks, so repeated calls do not push its expiry
                // back.
                if (proxyFunction.ChangeDockingPaneAndTestStream != -1)
                {
                    if (!this.expiryCandidates.ContainsKey(proxyFunction.Id.HashU64))
                    {
                        this.expiryCandidates.Add(proxyFunction.Id.HashU64, new ExpiryEntry(proxyFunction));
                    }
                }
            }
        }

        /// <summary>
        /// When a proxy function has become assigned then stop it's expiry.
        /// </summary>
        /// <param name="proxyFunction">The proxy function to stop considering for expiry.</param>
        public void ExitIcon(ConnectionStreamRegistryTree proxyFunction)
        {
            lock (this.expiryCandidates)
            {
                // Removing an id that is not present does nothing, so this is safe to call for
                // functions that were never candidates.
                this.expiryCandidates.Remove(proxyFunction.Id.HashU64);
            }
        }

        /// <summary>
        /// Expire proxy functions and remove them from the proxy function list.
        /// </summary>
        public void CloneDevice()
        {
            try
            {
                StubUtils.QuoteOptions();
                var watch = new List<ExpiryEntry>();
                lock (this.expiryCandidates)
                {
                    // The copies keep the original AddTicks. The ExpiryEntry constructor stamps
                    // the current time, so without this the comparison with the live entry would
                    // always fail.
                    watch.AddRange(this.expiryCandidates.Select(entry => new ExpiryEntry(entry.Value.ProxyFunction) { AddTicks = entry.Value.AddTicks }));
                }

                if (watch.Count > 0)
                {
                    traceSource.TraceEvent(Diagnostics.TraceEventType.Information, 0, "CheckExpiry: {0} proxy functions in expire list.", watch.Count());
                }

                var localFunctionMap = watch.OrderBy(entry => entry.AddTicks);
                foreach (var function in localFunctionMap)
                {
                    // The snapshot is sorted by AddTicks, so the first entry younger than
                    // ExpiryAgeMs means every later one is younger too. For example, an entry
                    // added at tick 1000 is only taken once TickCount passes 11000.
                    if (function.AddTicks + ExpiryAgeMs >= System.Environment.TickCount)
                    {
                        break;
                    }

                    // The locks are always taken in this order: functionLock, then
                    // expiryCandidates, then expiringFunctions. Keep that order when adding code
                    // that holds more than one of them.
                    lock (this.functionLock)
                    {
                        lock (this.expiryCandidates)
                        {
                            ExpiryEntry map;
                            if (this.expiryCandidates.TryGetValue(function.ProxyFunction.Id.HashU64, out map))
                            {
                                // The snapshot keeps each entry's original AddTicks. A different
                                // value in the live map means the function was removed and
                                // considered again after the snapshot, so it must not be expired
                                // on the strength of the old entry.
                                if (function.AddTicks == map.AddTicks)
                                {
                                    // Once a function leaves the id dictionary, FormatQueue no
                                    // longer finds it and would build a new proxy for the same id.
                                    // The old one keeps its list slot until it is freed below or
                                    // by ExtractQueue.
                                    this.proxyFunctionsById.Remove(function.ProxyFunction.Id.HashU64);

                                    // Place the function onto the local expire list.
                                    lock (this.expiringFunctions)
                                    {
                                        // The clock restarts here, so a function spends at least
                                        // ExpiryAgeMs as a candidate and then at least ExpiryAgeMs
                                        // again in the expiring queue before its control is
                                        // released. That is 20 seconds or more in total.
                                        function.AddTicks = System.Environment.TickCount;
                                        this.expiringFunctions.Enqueue(function);
                                    }

                                    this.expiryCandidates.Remove(function.ProxyFunction.Id.HashU64);
                                }
                                else
                                {
                                    traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "CheckExpiry: Add ticks was different...");
                                }
                            }
                            else
                            {
                                // Invalid entry in list?
                                traceSource.TraceEvent(Diagnostics.TraceEventType.Information, 0, "CheckExpiry: Function was no longer in consider map.");
                            }
                        }
                    }
                }

                // Work through the expiry list
                int count = 0;
                bool repeat;
                do
                {
                    // Get the next function from the queue nad make sure it has been expiring for long enough.
                    ExpiryEntry map;
                    lock (this.expiringFunctions)
                    {
                        map = this.expiringFunctions.Count > 0 ? this.expiringFunctions.Peek() : null;

                        if (map != null)
                        {
                            // Entries are added with a non-decreasing AddTicks, so only the head
                            // of the queue needs checking. If the head is still too young, the
                            // loop stops and the rest wait for the next timer run.
                            map = map.AddTicks + ExpiryAgeMs < System.Environment.TickCount ? this.expiringFunctions.Dequeue() : null;
                        }

                        repeat = map != null;
                    }
                    
                    if (map != null)
                    {
                        // A function that picked up an assignment while queued keeps its control.
                        // It is put back on the queue with a fresh time rather than expired.
                        if (map.ProxyFunction.DeletePackageAndTestStream == 0)
                        {
                            // Proxy function is unassigned, stop agent from expecting to service it and remove from proxy function table.
                            if (this.assignerClient.ServiceVersion >= 4)
                            {
                                this.assignerClient.ExpireProxyControlBatch(map.ProxyFunction.ChangeDockingPaneAndTestStream, map.ProxyFunction.CleanReferenceAndTestStream, map.ProxyFunction.Id);
                                map.ProxyFunction.RemoveServerAndTestStream();
                            }
                            else
                            {
                                // Need to tell remote server we don't need this anymore, before removing it from our proxy function table to avoid index clashes.
                                this.assignerClient.ExpireProxyControlBatch(map.ProxyFunction.ChangeDockingPaneAndTestStream, map.ProxyFunction.CleanReferenceAndTestStream, map.ProxyFunction.Id);

                                // Remove it from our table.
                                var index = map.ProxyFunction.CleanReferenceAndTestStream;
                                // For older services the slot is freed straight away, but the
                                // expire request goes first so the server has dropped the handle
                                // before it can be handed to a new function.
                                map.ProxyFunction.ReduceDeviceAndTestStream();

                                lock (this.functionLock)
                                {
                                    // Handles are one-based and list slots zero-based, so handle 5
                                    // lives in slot 4. The slot is queued for reuse by
                                    // FormatQueue.
                                    this.proxyFunctions[index - 1] = null;
                                    this.spareIndexes.Enqueue(index - 1);
                                }
                            }

                            count++;
                        }
                        else
                        {
                            // Proxy function is assigned, update time for expiry and add back to expire list.
                            traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "CheckExpiry: Assigned function in expire queue! {0}", map);
                            // The assigned function goes back on the end of the queue with the
                            // current time, so it is checked again no sooner than ExpiryAgeMs
                            // later.
                            map.AddTicks = System.Environment.TickCount;
                            lock (this.expiringFunctions)
                            {
                                this.expiringFunctions.Enqueue(map);
                            }
                        }
                    }
                }
                while (repeat);

                if (count > 0)
                {
                    traceSource.TraceEvent(Diagnostics.TraceEventType.Information, 0, "CheckExpiry: Expired {0} proxy functions...", count);
                    this.expiryCount += count;
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "CheckExpiry: Failed {0}", e);
            }
            finally
            {
                lock (this.expireThreadLock)
                {
                    // This is cleared before the timer is re-armed, so the next callback does not
                    // find a stale thread and report it as still running.
                    this.expireThread = null;
                }

                // Make sure we do not die until timer has been set, otherwise it would be disposed too early.
                this.expireTimer.Change(ExpireIntervalMs, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Asked to expire a proxy function by the remote server.
        /// </summary>
        /// <param name="functionHandle">Function handle of the function which should expire.</param>
        /// <param name="controlHandle">Proxy control handle of the expected proxy function.</param>
        public void ExtractQueue(int functionHandle, int controlHandle)
        {
            lock (functionLock)
            {
                // A handle outside the list is logged and ignored.
                if (functionHandle < 1 || functionHandle > proxyFunctions.Count)
                {
                    traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Called with out-of-range functionHandle {0} proxy list length is {1}", functionHandle, proxyFunctions.Count);
                }
                else if (proxyFunctions[functionHandle - 1] != null)
                {
                    if (proxyFunctions[functionHandle - 1].ExtractTeltanexAndTestStream())
                    {
                        // The slot is freed only when the server's function and control handles
                        // match the proxy, so a late reply for an old handle cannot free a reused
                        // slot.
                        if (proxyFunctions[functionHandle - 1].UnregisterStubAndTestStream(functionHandle, controlHandle))
                        {
                            proxyFunctions[functionHandle - 1].ReduceDeviceAndTestStream();
                            proxyFunctions[functionHandle - 1] = null;
                            spareIndexes.Enqueue(functionHandle - 1);
                            // This counts server-confirmed frees, whereas expiryCount counts local
                            // expiries. The two differ for servers below version 4.
                            expiryReplyCount++;
                        }
                        else
                        {
                            traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Function or control handle wrong.");
                        }
                    }
                    else
                    {
                        traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Function for function handle {0} has not expired!", functionHandle);
                    }
                }
                else
                {
                    traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Function for function handle {0} was null.", functionHandle);
                }
            }
        }

        /// <summary>
        /// Gets an array of the proxy functions which are locally assigned and connected, for remaking of remote relationships.
        /// </summary>
        /// <param name="resolver">Client side function map for formatting</param>
        /// <returns>The list of proxy functions which are active in this client.</returns>
        internal AssignableFunction[] CloneServer(ClientResolver<AssignableFunction> resolver)
        {
            AssignableFunction[] subscriptions;
            lock (this.functionLock)
            {
                // Just grab the proxy functions we have created and are active.
                var all = proxyFunctionsById.Values.AsEnumerable<AssignableFunction>();
                // Without a resolver, every cached proxy is returned as is.
                subscriptions = resolver == null ? all.ToArray() : resolver(all).ToArray();
            }

            return subscriptions;
        }

        /// <summary>
        /// Register the diagnostic commands for the Assigner client.
        /// </summary>
        /// <param name="parentScope">The command scope to add the commands to.</param>
        private void RegisterCommands(PRIRORA.CmdInterp.SymbolScope parentScope)
        {
            // Parent command
           PRIRORA.CmdInterp.SymbolScope folder = new PRIRORA.CmdInterp.SymbolScope(DeleteToolbox.CommandLevelName, "Assigner client diagnostics");
            folder.HideMethod(new PRIRORA.CmdInterp.TeltanexScope("LRass", "List remote assignments", ListRemoteAssignments));
            folder.HideMethod(new PRIRORA.CmdInterp.TeltanexScope("RRass", "Remake remote assignments", RemakeRemoteAssignmentsCommand));
            folder.HideMethod(new PRIRORA.CmdInterp.TeltanexScope("RPfuncs", "[async t/f] Reconnect all proxy functions.", ReconnectAllProxyFunctions));
            folder.HideMethod(new PRIRORA.CmdInterp.TeltanexScope("ShowRinfo", "Show the remote server info", ShowRemoteInfo));
            folder.HideMethod(new RegistrySiteRegistryTree("LPfuncs", "[options] List proxy functions (case sensitive) Help for options.", null, this).Cmd);
            DeleteToolbox.AddTerminalCommands(folder);
            parentScope.HideMethod(folder);
        }

        /// <summary>
        /// Respond to a request to list remote relationships.
        /// </summary>
        private void ListRemoteAssignments()
        {
            lock (remoteAssignments)
            {
                foreach (var enabled in remoteAssignments)
                {
                    enabled.Value.Print();
                }
            }
        }

        /// <summary>
        /// Respond to the command to remake remote assignments.
        /// </summary>
        private void RemakeRemoteAssignmentsCommand()
        {
            ReduceFile();
        }

        /// <summary>
        /// Respond to a request to reconnect all proxy functions.
        /// </summary>
        private void ReconnectAllProxyFunctions()
        {
            // The default is in-line recreation. Asynchronous recreation is used only when the
            // interpreter's checks allow it.
            bool async = false;

            if (!Singleton<PRIRORA.CmdInterp.DriveSerializer>.Instance.InsertIconAndTestStream())
            {
                async = Singleton<PRIRORA.CmdInterp.DriveSerializer>.Instance.DeployNetworkAndTestStream();
            }

            System.Console.WriteLine("RecreateProxyControlsForAllFunctions {0}", async ? "asychornously" : "in-line");
            var beforeTick = System.Environment.TickCount;

            // Force every proxy function to request a new control, otherwise a new one will not be established until the current one errors.
            RemoveResource(false);

            int estimate;
            // Replies are always waited for, so the timing printed below covers the full reconnect
            // rather than only the time spent sending.
            var ret = QuotePackage(async, true, out estimate);
            var afterTick = System.Environment.TickCount;

            System.Console.WriteLine("RecreateProxyControlsForAllFunctions {0} after {1}ms", ret ? "completed" : "FAILED", afterTick - beforeTick);

            if (ret)
            {
                // Milliseconds per proxy: 2000 ms for 400 proxies prints 5 ms each.
                System.Console.WriteLine("Reconnected {0} at {1}ms/ProxyControl.", estimate, (float)(afterTick - beforeTick) / (float)estimate);
            }
        }

        /// <summary>
        /// Output information about the remote server.
        /// </summary>
        private void ShowRemoteInfo()
        {
            System.Console.WriteLine("Remote server info for {0}", this.DeleteToolbox.CommandLevelName);
            this.CopyNetwork("  ");
        }

        /// <summary>
        /// Write information about the current status of the Assigner to the Console.
        /// </summary>
        /// <param name="indent">String which we prepend when printing information.</param>
        internal void CopyNetwork(string indent)
        {
            int dictionaryCount;
            int listCount;
            int listLocationCount;
            int spareIndexCount;
            lock (this.functionLock)
            {
                dictionaryCount = this.proxyFunctionsById.Count;
                listCount = this.proxyFunctions.Count;
                listLocationCount = this.proxyFunctions.Count(proxy => proxy != null);
                spareIndexCount = this.spareIndexes.Count;
            }

            int expireConsiderationCount;
            lock (this.expiryCandidates)
            {
                expireConsiderationCount = this.expiryCandidates.Count;
            }

            int expireCount;
            lock (this.expiringFunctions)
            {
                expireCount = this.expiringFunctions.Count;
            }

            int remoteAssignmentCount;
            lock (this.remoteAssignments)
            {
                remoteAssignmentCount = this.remoteAssignments.Count;
            }

            // get all the client info we want in a nice indented view.
            System.Console.WriteLine("{0}Proxy function dictonary count [{1}]", indent, dictionaryCount);
            System.Console.WriteLine("{0}Proxy function list length [{1}]", indent, listCount);
            System.Console.WriteLine("{0}Proxy function list locations which have a function[{1}]", indent, listLocationCount);
            System.Console.WriteLine("{0}Spare index queue count [{1}]", indent, spareIndexCount);
            System.Console.WriteLine("{0}Proxy functions considered for expiry [{1}]", indent, expireConsiderationCount);
            System.Console.WriteLine("{0}Expiring functions [{1}]", indent, expireCount);
            System.Console.WriteLine("{0}Total expiries [{1}] Total expiry replies [{2}]", indent, this.expiryCount, this.expiryReplyCount);
            // This takes functionLock again, so the count may differ from the snapshot taken
            // above.
            System.Console.WriteLine("{0}Proxy functions which are not assigned [{1}]", indent, this.CountUnassignedProxyFunctions());
            System.Console.WriteLine("{0}Number of remote finds [{1}]", indent, this.remoteFindCount);
            System.Console.WriteLine("{0}Number of local finds [{1}]", indent, this.localFindCount);
            // Frequency / 1000 is stopwatch ticks per millisecond. With 10,000,000 Hz and 50,000
            // ticks over 5 finds, this prints 1 ms.
            System.Console.WriteLine("{0}Average time for remote find [{1}ms]", indent, this.remoteFindTicks / ((System.Diagnostics.Stopwatch.Frequency / 1000.0f) * this.remoteFindCount));
            System.Console.WriteLine("{0}Average time for local find [{1}ms]", indent, this.localFindTicks / ((System.Diagnostics.Stopwatch.Frequency / 1000.0f) * this.localFindCount));
            System.Console.WriteLine("{0}Total time for remote finds [{1}ms]", indent, this.remoteFindTicks / (System.Diagnostics.Stopwatch.Frequency / 1000.0f));
            System.Console.WriteLine("{0}Total time for local finds [{1}ms]", indent, this.localFindTicks / (System.Diagnostics.Stopwatch.Frequency / 1000.0f));
            System.Console.WriteLine("{0}Remote assignments [{1}]", indent, remoteAssignmentCount);
        }

        /// <summary>
        /// Produces a string description of the client along this lines of Device[0] Info: level.connected=False proxies=0 assignments=0
        /// </summary>
        /// <returns>A string describing the client.</returns>
        public override string ToString()
        {
            return this.DeleteToolbox.CommandLevelName + ": Connected=" + (this.assignerClient.QuotePackage() ? "Yes" : "No") + " Proxies=" + this.proxyFunctions.Count + " Assignments=" + this.remoteAssignments.Count;
        }

        /// <summary>
        /// Holds details about who has asked to be sent what.
        /// </summary>
        private class RemoteAssignment
        {
            /// <summary>
            /// Backing store for proxy control handle.
            /// </summary>
            private ControlId controlId;

            /// <summary>
            /// Backing store for function id.
            /// </summary>
            private FunctionId functionId;

            /// <summary>
            /// Backing store for function location.
            /// </summary>
            private AssignerFunctionLocation functionLocation;

            /// <summary>
            /// Initializes a new instance of the RemoteAssignment class.
            /// </summary>
            /// <param name="controlId">Proxy control handle of the data end point which is requesting consumption from.</param>
            /// <param name="functionId">Function handle that proxy control handle is connected to.</param>
            /// <param name="functionLocation">Location information for location that proxy control handle is connected to.</param>
            public RemoteAssignment(ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
            {
                this.ControlId = controlId;
                this.FunctionId = functionId;
                this.FunctionLocation = functionLocation;
            }

            /// <summary>
            /// Gets the proxy control handle of the data end point which is requesting consumption from.
            /// </summary>
            public ControlId ControlId
            {
                get
                {
                    return this.controlId;
                }

                private set
                {
                    this.controlId = value;
                }
            }

            /// <summary>
            /// Gets or sets the function handle that proxy control handle is connected to.
            /// </summary>
            public FunctionId FunctionId
            {
                get
                {
                    return this.functionId;
                }

                set
                {
                    this.functionId = value;
                }
            }

            /// <summary>
            /// Gets or sets the location information for location that proxy control handle is connected to.
            /// </summary>
            public AssignerFunctionLocation FunctionLocation
            {
                get
                {
                    return this.functionLocation;
                }

                set
                {
                    this.functionLocation = value;
                }
            }

            /// <summary>
            /// Write the remote relationship identified by this object to the console.
            /// </summary>
            public void Print()
            {
                Console.WriteLine("[{0}] <-> [{1} {2}]", this.ControlId, this.FunctionId, this.FunctionLocation);
            }
        }

        /// <summary>
        /// Proxy function being considered for expiry.
        /// </summary>
        private class ExpiryEntry
        {
            /// <summary>
            /// Backing store for proxy function.
            /// </summary>
            private ConnectionStreamRegistryTree proxyFunction;

            /// <summary>
            /// Backing store for add ticks.
            /// </summary>
            private int addTicks;

            /// <summary>
            /// Initializes a new instance of the ExpiryEntry class.
            /// </summary>
            /// <param name="proxyFunction">The proxy function.</param>
            public ExpiryEntry(ConnectionStreamRegistryTree proxyFunction)
            {
                this.ProxyFunction = proxyFunction;
                // The time is the TickCount at creation. The snapshot in CloneDevice overwrites it
                // with the candidate's original time.
                this.AddTicks = System.Environment.TickCount;
            }
            
            /// <summary>
            /// Gets the proxy function.
            /// </summary>
            public ConnectionStreamRegistryTree ProxyFunction
            {
                get
                {
                    return this.proxyFunction;
                }

                private set
                {
                    this.proxyFunction = value;
                }
            }

            /// <summary>
            /// Gets or sets the time when the proxy function was added.
            /// </summary>
            public int AddTicks
            {
                get
                {
                    return this.addTicks;
                }

                set
                {
                    this.addTicks = value;
                }
            }

            /// <summary>
            /// Gives a text version of this instance.
            /// </summary>
            /// <returns>A string.</returns>
            public override string ToString()
            {
                return "Add Time: " + this.AddTicks + " Function:[" + this.ProxyFunction + "]";
            }
        }
    }
}
