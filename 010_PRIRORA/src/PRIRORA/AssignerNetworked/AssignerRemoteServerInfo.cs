using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using PRIRORA.AssignerClientLib;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using static PRIRORA.CmdInterp.ResultOutput;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerNetworked
{
    /// <summary>
    /// AssignerRemoteServerInfo class:
    /// 
    /// This wraps the AssignerClient plus connection state, proxy functions and remote assignment state.
    /// It is created by CreateAssignerClient() and notified of some connection actions
    /// </summary>
    public class AssignerRemoteServerInfo
    {
        /// <summary>
        /// List index = function handle - 1. Handle 0 is never issued.
        /// </summary>
        private const int FirstFunctionHandle = 1;       // This is the (1-based) index in to the proxy list of the first control proxy.

        //////////////////////////////////////////////////////////////////////////
        // Proxy function stuff
        private readonly AssignerClient assignerClient;      // The AssignerClient object which connects us to the server.
        private long remoteFindTicks;            // Cumulative ticks taken for All finds
        private long localFindTicks;      // Cumulative ticks taken for hits in the FunctionDictionary
        private int remoteFindCount;      // Total number of All finds
        private int localFindCount;   // Total number of hits in the FunctionDictionary
        private readonly object proxyFunctionLock = new object();                       // Hold this to access proxyFunctionList or proxyFunctionDictionary
        private readonly List<ProxyAssignerFunction> proxyFunctionList = new List<ProxyAssignerFunction>();                // This allows us to map functionHandles in server messages to proxy functions. It is synced with proxyFunctionLock.
        private readonly Dictionary<ulong, ProxyAssignerFunction> proxyFunctionDictionary = new Dictionary<ulong, ProxyAssignerFunction>();    // AssignableFunction.HashU64 -> ProxyAssignerFunction. This allows us to find proxy functions in Register/Find in constant time. It is synced with proxyFunctionLock.
        /// <summary>
        /// These are 0-based list indexes of null slots. They are cleared whenever the list is
        /// compacted.
        /// </summary>
        private readonly Queue<int> spareIndexQueue = new Queue<int>(); // Indexes are put here when we remove a proxy. The indexes can be Dequeued and used instead of adding to the list.
        private readonly Dictionary<ulong, RemoteAssignment> remoteAssignments = new Dictionary<ulong, RemoteAssignment>(); // ControlId.HashU64 -> assignment to remake when the server reconnects.

        ////////////////////////////////////////////////////////////////////////
        // Expire stuff
        private const int ProxyConnectTimeout = 30000;            // Time to wait for recreated proxy functions to connect.
        /// <summary>
        /// All of these delays are in milliseconds and are compared against Environment.TickCount.
        /// </summary>
        private const int ExpireDelay = 10000;         // Proxy Function stays in spare list for this ticks before it is really expired.
        private const int FirstExpireScanDelay = 60000;       // Delay before the first scan for proxy functions to expire.
        private const int ReconnectExpireDelay = 10000;   // wait for this time before looking for proxies to expire after connecting after disconnect.
        private readonly Queue<ExpiryDetails> expireQueue = new Queue<ExpiryDetails>();     // Proxy functions go in here when Removed.
        private readonly Dictionary<ulong, ExpiryDetails> considerForExpiry = new Dictionary<ulong, ExpiryDetails>(); // key is AssignableFunction.HashU64. Proxy functions go in here when they are not in use so can be expired.
        private readonly object expireLock = new object();      // Hold this to check or update expire status.
        private readonly Timer expireTimer;     // Periodic scan for expired proxy functions.
        private Thread expireThread;     // Worker thread which runs the scan and expiry.
        /// <summary>
        /// These two flags are written without a lock. The timer callback checks them again under
        /// expireLock before it starts a scan, and the writers wait for expireThread to become null
        /// after setting them.
        /// </summary>
        private bool recreatingAllProxies;        // Set while RecreateProxyControlsForAllFunctions runs. Checked by the Expire thread.
        private bool clearingControlHandles;      // Set while all control handles are cleared from all proxy functions. Checked by the Expire thread too.
        private int totalExpiries;        // Useful statistics of how many total expiries we have done.
        private int totalExpiryReplies;        // How many of those expiries try to update the server...and reply
        private static SeverityTraceSource traceSource; // How this object reports back to the output

        ////////////////////////////////////////////////////////////////////////
        // Constructor etc

        /// <summary>
        /// Constructs and applies the terminal command stubs.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="trace"></param>
        /// <param name="parentLevel"></param>
        internal AssignerRemoteServerInfo(AssignerClient client, SeverityTraceSource trace, CmdLevel parentLevel)
        {
            assignerClient = client;
            traceSource = trace;

            // Start the expiry timer
            expireTimer = new Timer(ExpireTimerCallback, this, FirstExpireScanDelay, Timeout.Infinite);

            AddTerminalCommandLevel(parentLevel); // Add the terminal command handlers
        }

        /// <summary>
        /// Returns a reference to Assigner client.
        /// </summary>
        /// <value></value>
        internal AssignerClient DisconnectFunction => assignerClient;

        /// <summary>
        /// Returns the number of assignable functions which do not have an AssignableFunction attached to them.
        /// </summary>
        /// <returns>Count of proxies not associated with an assignable function object.</returns>
        private int CountUnassignedProxyFunctions()
        {
            lock (proxyFunctionLock)
            {
                // Expired slots are null and are skipped, so only live proxies with no controls
                // are counted.
                return proxyFunctionList.Count(proxyFunction => (null != proxyFunction) && (0 == proxyFunction.NumControls));
            }
        }

        /// <summary>
        /// Called when this client is about to be connected to a server.
        /// This is the opportunity to prepare to handle communications if necessary.
        /// </summary>
        internal void ToggleDirectory()
        {
            assignerClient.DisableInputtimout();
        }

        /// <summary>
        /// Called after the client is connected to a server.
        /// This is the opportunity to send server requests to set things up after a connection.
        /// </summary>
        internal void AddTemplate()
        {
            assignerClient.EnableInputTimoutAfterDelay();
        }

        /// <summary>
        /// Gets or creates a proxy function in a thread-safe way for this client. Creates the function at the server as well if necessary.
        /// </summary>
        /// <param name="functionId">FunctionId for the proxy function that we wish to find (or create).</param>
        /// <returns>Link to the proxy function which represents the function in the server.</returns>
        internal ProxyAssignerFunction CloneStub(FunctionId functionId)
        {
            var stopwatch = Stopwatch.StartNew();    // Use this to see how long finds take
            ProxyAssignerFunction proxyFunction;      // This will be our answer
            int functionHandle;     // An index which identifies this proxyFunction in the proxyFunctionList
            lock (proxyFunctionLock)
            {
                proxyFunctionDictionary.TryGetValue(functionId.HashU64, out proxyFunction);    // If we don't find our function in proxyFunctionDictionary then proxyFunction will be left with null

                if (null != proxyFunction)     // It was already there
                {
                    stopwatch.Stop();
                    Interlocked.Add(ref localFindTicks, stopwatch.ElapsedTicks);
                    Interlocked.Increment(ref localFindCount);
                    return proxyFunction;           // NB early return!
                }

                bool reuseSlot = false;    // Are we replacing a dud proxy function?

                if (0 == spareIndexQueue.Count)  // No spare space in proxyFunctionList
                {
                    // Appending gives the new proxy a handle one past the current list length. For
                    // example, a list of 7 slots gives handle 8, which will sit at index 7.
                    functionHandle = proxyFunctionList.Count + 1;
                }
                else // We have a space (a slot whose proxy function was expired) in proxyFunctionList
                {
                    // Dequeue a replacement slot
                    functionHandle = spareIndexQueue.Dequeue() + 1;     // +1 because our controlHandle is 1-based
                    reuseSlot = true;
                }

                proxyFunction = new ProxyAssignerFunction(functionId, functionHandle, this); // instantiate the new proxy function

                // Either replace the null or append to the list.
                if (false == reuseSlot)
                {
                    proxyFunctionList.Add(proxyFunction);
                }
                else
                {
                    // The slot being reused holds null because its proxy was expired, so
                    // overwriting it loses nothing.
                    proxyFunctionList[functionHandle - 1] = proxyFunction;
                }

                // The dictionary and the list are updated under the same lock. This keeps a
                // HashU64 key from ever being seen without its list slot. If the key is already
                // present, Add throws.
                proxyFunctionDictionary.Add(functionId.HashU64, proxyFunction);    // Add the proxy function to the index
            }
            // locked

            try
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "FindServerFunction: calling CreateProxyControl for location {0}", assignerClient.ServerLocationFromClient);
                assignerClient.CreateProxyControlBatch(functionHandle, functionId);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "FindServerFunction: failed calling CreateProxy for location {0}: {1}.", assignerClient.ServerLocationFromClient, ex.Message);
            }

            stopwatch.Stop();
            Interlocked.Add(ref remoteFindTicks, stopwatch.ElapsedTicks);
            Interlocked.Increment(ref remoteFindCount);

            return proxyFunction;
        }

        /// <summary>
        /// Call this to make an assignment on the server.
        /// Also adds the assignment to the list of things to ask for again when the server reconnects.
        /// </summary>
        /// <param name="controlId">ControlId of the control that is requesting a resource.</param>
        /// <param name="functionId">FunctionId of the function which owns that resource.</param>
        /// <param name="functionLocation"></param>
        internal void ReplaceVector(ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
        {
            lock (remoteAssignments)
            {
                // The key is the ControlId hash, so each control keeps at most one recorded
                // assignment, and the latest call wins.
                if (remoteAssignments.TryGetValue(controlId.HashU64, out var assignmentInfo))
                {
                    assignmentInfo.FunctionId = functionId;    // We found an existing one for this function so just update it
                    assignmentInfo.FunctionLocation = functionLocation;
                }
                else
                {
                    remoteAssignments.Add(controlId.HashU64, new RemoteAssignment(controlId, functionId, functionLocation)); // We did not find an existing one, so add it
                }
            }

            // The assignment is recorded before it is sent. It will therefore be remade after a
            // reconnect even if this send fails.
            assignerClient.MakeAssignmentBatch(functionId, functionLocation, controlId);
        }

        /// <summary>
        /// Finds the proxy function for a function handle used in server messages.
        /// </summary>
        /// <param name="functionHandle">The 1-based function handle.</param>
        /// <returns>
        /// The assigned function for the function handle or null.
        /// </returns>
        internal ProxyAssignerFunction ExtractSolution(int functionHandle)
        {
            ProxyAssignerFunction foundFunction = null; // answer
            lock (proxyFunctionLock)
            {
                // Handles are 1-based and run from 1 to the list length. For example, with 5
                // slots, handle 5 maps to index 4, while 0 and 6 are rejected.
                if (functionHandle >= FirstFunctionHandle && functionHandle <= proxyFunctionList.Count)
                {
                    if (null != proxyFunctionList[functionHandle - 1]) // Found the thing we are looking for
                    {
                        foundFunction = proxyFunctionList[functionHandle - 1];
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            "FindServerProxyFunction: Function for functionHandle {0} was NULL for location {1}", functionHandle, assignerClient.ServerLocationFromClient);
                    }
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "FindServerProxyFunction: Called with out-of-range functionHandle {0} proxy list length is {1} for location {2}", functionHandle, proxyFunctionList.Count, assignerClient.ServerLocationFromClient);
                }
            }

            return foundFunction;
        }

        /// <summary>
        /// Clear the reference handles from all the proxied functions because the connection has dropped.
        /// Also empties the expire lists so that nothing is expired while we clear them.
        /// </summary>
        internal void ReplaceResource(bool purge, bool removeUnused)
        {
            try
            {
                // The flag is set before waiting, so a timer callback that fires during the wait
                // will reschedule itself instead of starting a new expiry thread.
                clearingControlHandles = true; // Stop the Expire thread from expiring while we do this (avoids races)

                // Do not want to start this until the expire thread is inactive. This can loop at the most 100ms*ish which is nothing in the scheme of things.
                while (IsExpireThreadRunning())
                {
                    Thread.Sleep(100);
                }

                // Empty the expire queues
                lock (considerForExpiry)
                {
                    considerForExpiry.Clear();
                }

                lock (expireQueue)
                {
                    expireQueue.Clear();
                }

                if (purge)
                {
                    PurgeProxyFunctionsWithNoControls(removeUnused);
                }

                // Monitor locks are reentrant. This lock can therefore be taken again when
                // CloseReference calls in while it already holds proxyFunctionLock.
                lock (proxyFunctionLock)
                {
                    // This function can be null (we do not renumber the list if we Expire some stuff) so prepare for that
                    foreach (var proxyFunction in proxyFunctionList)
                    {
                        proxyFunction?.FormatServer();
                    }
                }
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "ClearControlHandlesForAllFunctions: at location {0} Got exception {1}", assignerClient.ServerLocationFromClient, exception);
            }
            finally
            {
                // This flag is cleared even when an exception was logged, so expiry scans can
                // resume.
                clearingControlHandles = false;
            }
        }

        /// <summary>
        /// This will go through the proxy function list and deal with any proxies which have no controls.
        /// Either they are removed from the list and dictionary, or they are considered for expiry.
        /// </summary>
        /// <param name="removeFromList">Controls if to remove them from proxyFunctionList and proxyFunctionDictionary or just consider them for expiry.</param>
        private void PurgeProxyFunctionsWithNoControls(bool removeFromList)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0,
                "PurgeProxyFunctionsWithNoControls: Purging functions without controls for location {0}...", assignerClient.ServerLocationFromClient);

            lock (proxyFunctionLock)
            {
                if (removeFromList)
                {
                    // Nulls are removed first because the next predicate reads NumControls and
                    // would fail on a null entry.
                    int nullCount = proxyFunctionList.RemoveAll(proxyFunction => (null == proxyFunction));

                    // This matches any proxies which have no controls attached to them.
                    int noControlCount = proxyFunctionList.RemoveAll(proxyFunction => (0 == proxyFunction.NumControls));

                    // Now remove those with no controls from the dictionary
                    var removedEntries = proxyFunctionDictionary.Where(entry => (0 == entry.Value.NumControls)).ToList();

                    foreach (var entry in removedEntries)
                    {
                        proxyFunctionDictionary.Remove(entry.Key);
                    }

                    // The indexes refer to positions in the list which have moved around so we need to Reset the ProxyFunctions Ids to match those
                    for (int proxyFunctionIndex = 0; proxyFunctionIndex < proxyFunctionList.Count; proxyFunctionIndex++)
                    {
                        proxyFunctionList[proxyFunctionIndex].DetachXmlFile(proxyFunctionIndex + 1);  // set the index+1 as controlHandle in the proxy function in the list under proxyFunctionLock
                    }

                    // Compaction leaves no null slots, so any saved spare indexes would now point
                    // at live proxies.
                    spareIndexQueue.Clear();    // Can't keep these any more

                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        string.Format("PurgeProxyFunctionsWithNoControls: Removed {0} nulls and {1} with no ctrl from list, {2} from dictionary for location {3}.",
                        nullCount, noControlCount, removedEntries.Count, assignerClient.ServerLocationFromClient));
                }
                else
                {
                    // Count the proxy functions we are considering for expiry
                    int numConsidering = 0;

                    foreach (var proxyFunction in proxyFunctionList)
                    {
                        if ((null != proxyFunction) && (0 == proxyFunction.NumControls))
                        {
                            numConsidering++;
                            HideTreeNode(proxyFunction);
                        }
                    }

                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        string.Format("PurgeProxyFunctionsWithNoControls: Considered {0} for expiry for location {1}", numConsidering, assignerClient.ServerLocationFromClient));
                }
            }
        }

        /// <summary>
        /// On the server make proxy functions for each of the functions which the client
        /// knew about prior to disconnection. This is to recover the state automatically.
        /// The Expire thread is forbiden to run while this is going on for technical reasons.
        /// </summary>
        /// <param name="batch">Use batched (asynchronous) calls to the server if this is true, otherwise make each call in-line.</param>
        /// <param name="waitForConnect">Wait for proxy functions to connect - only when batched calls are used.</param>
        /// <param name="purge">Consider proxy functions without controls for expiry before recreating.</param>
        /// <param name="requested">number of successful calls.</param>
        /// <returns>True if the recreate went OK. False if any WCF calls failed.</returns>
        internal bool CloseReference(bool batch, bool waitForConnect, bool purge, out int requested)
        {
            int startTicks = Environment.TickCount;
            bool success = true;
            int functionCount = 0;

            requested = 0;

            try
            {
                // Disable the expire thread first.
                recreatingAllProxies = true;

                while (IsExpireThreadRunning())
                {
                    // Do not start this until the expire thread is inactive. This can loop at the most 100ms*ish which is nothing in the scheme of things.
                    Thread.Sleep(100);
                }

                traceSource.TraceEvent(TraceEventType.Information, 0,
                "RecreateProxyControlsForAllFunctions: Recreating proxy controls for {0} proxy functions for location {1}", proxyFunctionList.Count, assignerClient.ServerLocationFromClient);

                List<ProxyAssignerFunction> functionList;   // Recreated functions to wait for to connect
                                                            // Delete the ControlHandles and empty the expire queues under proxyFunctionLock
                lock (proxyFunctionLock)
                {
                    // Purging with removeUnused set to false never compacts the list. Handles
                    // taken in the copy below therefore stay valid.
                    ReplaceResource(purge, false);

                    // The copy lets the server calls below run without holding proxyFunctionLock.
                    functionList = new List<ProxyAssignerFunction>(proxyFunctionList);  // Take a copy to use and release proxyFunctionLock
                }

                foreach (var proxyFunction in functionList)
                {
                    if (null == proxyFunction)
                    {
                        continue;
                    }

                    functionCount++;   // Count how many things we had connected

                    // Recreate it on the server
                    int controlHandle = -1; // Control handle for the proxy control

                    try
                    {
                        // If this function still has a handle then do not recreate the control for it or we will have multiple controls for the same proxy function
                        if (proxyFunction.FindDialog != -1)
                        {
                            continue;
                        }

                        proxyFunction.FormatServer();    // No control handle until we get a new one

                        requested++;

                        if (batch)
                        {
                            assignerClient.CreateProxyControlBatch(proxyFunction.FindStore, new FunctionId(proxyFunction.Id));

                            // For example, after requests 100, 200 and so on, there is a 20ms
                            // pause. This spaces out the batched sends.
                            if ((requested % 100) == 0)
                            {
                                Thread.Sleep(20);    // 20ms pause every 100 in batch mode
                            }
                        }
                        else
                        {
                            controlHandle = assignerClient.CreateProxyControl(proxyFunction.FindStore, new FunctionId(proxyFunction.Id));
                        }
                    }
                    catch (Exception exception)
                    {
                        success = false;

                        traceSource.TraceEvent(TraceEventType.Error, 0,
                        "RecreateProxyControlsForAllFunctions: Encountered exception for location {0}: {1}", assignerClient.ServerLocationFromClient, exception);

                        // One failure stops the loop, so requested counts only the calls made
                        // before the failure.
                        break;  // Do not generate lots more of these
                    }

                    // Only in-line calls return a handle. A result of -1 means that call failed
                    // without throwing.
                    if (!batch && -1 == controlHandle)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            "RecreateProxyControlsForAllFunctions: Failed to recreate proxy control for function {0} at location {1}", proxyFunction, assignerClient.ServerLocationFromClient);
                    }
                }

                // The wait is skipped when the loop broke on an exception, because some proxies
                // were never requested.
                if (batch && waitForConnect && functionList.Count > 0 && success)
                {
                    WaitForProxyFunctionsToConnect(functionList, ProxyConnectTimeout, false);
                }
            }
            finally
            {
                // Enable the expire thread again.
                recreatingAllProxies = false;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0,
            "RecreateProxyControlsForAllFunctions: Recreating proxy controls for all proxy functions for location {0} completed {1} after {2} (requested {3} of {4})",
            assignerClient.ServerLocationFromClient, success ? "OK" : "with WCF exceptions", Environment.TickCount - startTicks, requested, functionCount);

            return success;
        }

        /// <summary>
        /// Wait until all of the assignable functions in proxyFunctionList have been successfully Found by the server. Cope with things getting Expired while you are waiting.
        /// </summary>
        /// <param name="functionList">The list to count the number of unconnected proxies in.</param>
        /// <param name="timeout">The time to wait proxies to connect.</param>
        /// <param name="waitForStable">If set stop as soon as the number of unconnected proxies is stable, else wait til we have no unconnected proxies.</param>
        /// <returns>True if we have no unconnected Assignable Functions</returns>
        private bool WaitForProxyFunctionsToConnect(List<ProxyAssignerFunction> functionList, int timeout, bool waitForStable)
        {
            int oldUnconnectedCount = 0;   // Number of things still not connected
            int startTicks = Environment.TickCount;    // See how long this takes

            // The ticks elapsed since startTicks are compared with the timeout. For example, with
            // startTicks at 1000 and a timeout of 30000, the loop stops once the count reaches
            // 31000.
            while (unchecked(Environment.TickCount - startTicks) < timeout) // Loop while waiting for everything to connect
            {
                // count how many things are still not connected
                int unconnectedCount = functionList.Count(proxyFunction => (proxyFunction?.DisablePlugin() ?? false)); // Count how many things are still not connected
                                                                                                                      // If there are none then stop...otherwise if trying to reconnect wait for stable state where things stop connecting so may not connect by themselves
                if ((0 == unconnectedCount) || (unconnectedCount == oldUnconnectedCount && waitForStable))
                {
                    break;
                }

                oldUnconnectedCount = unconnectedCount;

                Thread.Sleep(1000); // Wait things to reconnect or sockets to have time to drain
            }

            // Now check for any unconnected proxies..not in a threadsafe way but it is only to report.
            int unconnectedFinalCount =
                functionList.Count(proxyFunction => (proxyFunction?.DisablePlugin() ?? false));

            if (unconnectedFinalCount > 0)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "WaitForProxyFunctionsToConnect: Failed to reconnect {0} of {1} proxy functions at location {2} after {3}ms.", unconnectedFinalCount, functionList.Count, assignerClient.ServerLocationFromClient, Environment.TickCount - startTicks);
            }

            return unconnectedFinalCount == 0;
        }

        /// <summary>
        /// Wait until all of the assignable functions in proxyFunctionList have been successfully Found by the server. Cope with things getting Expired while you are waiting.
        /// </summary>
        /// <param name="timeout">Time to wait proxies to connect.</param>
        /// <returns>True if we have no unconnected Assignable Functions</returns>
        internal bool EditProject(int timeout)
        {
            List<ProxyAssignerFunction> proxyFunctions;

            lock (proxyFunctionLock) // Enter the lock only to refer to proxyFunctionList which is synced with this
            {
                proxyFunctions = new List<ProxyAssignerFunction>(proxyFunctionList);
            }

            return WaitForProxyFunctionsToConnect(proxyFunctions, timeout, false);
        }

        /// <summary>
        /// Find the ProxyFunction which represents this function on the server and
        /// recreate the proxy control on the server now. This does not have the cost of recreating all connected functions which makes this quick.
        ///  </summary>
        /// <param name="functionId">The remote function to recreate.</param>
        internal void ExitGroup(FunctionId functionId)
        {
            ProxyAssignerFunction existingServerProxyFunction;     // Existing Server Proxy to recreate
            lock (proxyFunctionLock)
            {
                proxyFunctionDictionary.TryGetValue(functionId.HashU64, out existingServerProxyFunction); // leaves null if not found
            }

            if (null != existingServerProxyFunction)
            {
                // Check at least we are recreating the right function
                PriroraAssert.Assert(existingServerProxyFunction.Id.DetailsAreEqual(functionId), // Check this is what we thought we found - this must be wrong if matching on hash
                                                "RecreateProxyControlsForThisFunction: Found the wrong proxy function. Hash collision?");

                if (existingServerProxyFunction.FindDialog != -1)
                {
                    // Whilst you would not expect this to be called unless we expected the function to already be on the server we can warn about it
                    traceSource.TraceEvent(TraceEventType.Warning, 0,
                        "RecreateProxyControlsForThisFunction: Asked to recreate proxy control for a function {0} at location {1} which I already have a control handle for.",
                        existingServerProxyFunction, assignerClient.ServerLocationFromClient);
                }

                // We are going to depend on the server allocating the same handle in this situation
                int controlHandle;

                try
                {
                    controlHandle = assignerClient.CreateProxyControl(existingServerProxyFunction.FindStore, new FunctionId(existingServerProxyFunction.Id));
                }
                catch (Exception)
                {
                    // A thrown exception is treated like a -1 result, so both failures produce the
                    // same error trace.
                    controlHandle = -1;
                }

                if (-1 == controlHandle)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "RecreateProxyControlsForThisFunction: Failed to recreate proxy control for function {0} at location {1}", existingServerProxyFunction, assignerClient.ServerLocationFromClient);
                }
            }
        }

        /// <summary>
        /// Send all of the remote assignments which were in place prior to disconnection.
        /// It is a bit embarrasing that we have to do this ourselves but if we don't we may inadvertently support two assignments to the same prop.
        /// We do not call Release on any of the remote assignments because that would remove the assignment from the remote assignment list!
        /// </summary>
        internal void ViewActivator()
        {
            traceSource.TraceEvent(TraceEventType.Information, 0,
                            "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for...", assignerClient.ServerLocationFromClient);   // Apart from all else this takes time sometimes

            Dictionary<ulong, RemoteAssignment> assignmentRecords;
            // ReplaceVector takes this same lock and makes server calls, so the loop works on a
            // copy instead of holding the lock.
            lock (remoteAssignments)   // Take a copy so that the lock is not held while the remote assignments are re-instated
            {
                assignmentRecords = new Dictionary<ulong, RemoteAssignment>(remoteAssignments);
            }

            traceSource.TraceEvent(TraceEventType.Information, 0,
                "RemakeRemoteAssignments: There are {0} remote assignments for {1}...", assignmentRecords.Count, assignerClient.ServerLocationFromClient);

            foreach (var pair in assignmentRecords)
            {
                // ReplaceVector updates the existing entry for the same ControlId hash, so
                // remaking an assignment never adds a duplicate record.
                ReplaceVector(pair.Value.ControlId, pair.Value.FunctionId, pair.Value.FunctionLocation);
            }

            traceSource.TraceEvent(TraceEventType.Information, 0,
                "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for completed.", assignerClient.ServerLocationFromClient);   // Apart from all else this takes time sometimes
        }

        ////////////////////////////////////////////////////////////////////////
        // Expire  stuff

        /// <summary>
        /// Periodically check for functions which can be removed from the list. We will only remove functions which have been in the list for more than ExpireDelay.
        /// The reason we do not remove them from the list straight away is that they are really heavy weight to create each time so we will hold them for a while to see if more
        /// of them come along.
        /// The work is done on a separate thread so that the timer thread is not blocked.
        /// </summary>
        /// <param name="state"></param>
        private void ExpireTimerCallback(object state)
        {
            try
            {
                // First identify our thread so I know which it is when it comes up in a thread dump
                ThreadManager.AddAndSetDebugName("ExpireTimerCallback");

                // A scan is never started while proxies are being recreated or their control
                // handles cleared. The timer then retries after ExpireDelay instead of waiting the
                // full first-scan delay.
                if (false == recreatingAllProxies && false == clearingControlHandles) // We mustn't be midway through a RecreateProxyControlsForAllFunctions because the expiries will make it very confused. Also not while the control handles are being cleared.
                {
                    lock (expireLock) // Try not to have multiple threads trying to Expire - though they may queue up anyway.
                    {
                        // Only one expiry thread runs at a time. It clears this field itself when
                        // it finishes, under the same lock.
                        if (recreatingAllProxies || clearingControlHandles)
                        {
                            expireTimer.Change(ExpireDelay, Timeout.Infinite);
                        }
                        else if (null == expireThread)
                        {
                            // Get a thread to deal with it so that we don't block the main timer thread.
                            expireThread = new Thread(CheckExpiry)
                            {
                                Name = "Proxy Function Expiry",
                                Priority = ThreadPriority.Lowest
                            };
                            ThreadManager.Add(expireThread);
                            expireThread.Start();
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0,
                                "Expire thread already running for location {0}!", assignerClient.ServerLocationFromClient);
                        }
                        // end if is not already running a thread
                    }
                }
                else
                {
                    // Try again quickly
                    expireTimer.Change(ExpireDelay, Timeout.Infinite);
                }
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "ExpireTimerCallback failed at location {0} with {1}", assignerClient.ServerLocationFromClient, exception);

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    // The exception is rethrown only when unhandled exceptions are set to end the
                    // process. Otherwise it is only logged.
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Reports whether an expiry thread is running, read under expireLock.
        /// </summary>
        private bool IsExpireThreadRunning()
        {
            lock (expireLock)
            {
                return null != expireThread;
            }
        }

        /// <summary>
        /// Make a note of a proxy which could expire. These are added periodically so will include some yet to expire.
        /// </summary>
        /// <param name="proxyFunction">The current Proxy function which is in the process of being unassigned.</param>
        internal void HideTreeNode(ProxyAssignerFunction proxyFunction)
        {
            lock (considerForExpiry)
            {
                // A proxy with no control handle is not tracked. ContainsKey keeps the first
                // AddTicks, so being noted again does not restart the wait.
                if (proxyFunction.FindDialog != -1 && false == considerForExpiry.ContainsKey(proxyFunction.Id.HashU64))
                {
                    considerForExpiry.Add(proxyFunction.Id.HashU64, new ExpiryDetails(proxyFunction)); // Record when we first noticed so we can see if it has been waiting a long time.
                }
            }
        }

        /// <summary>
        /// Stop the proxy function being considered for expiry.
        /// This might happen because something has just gone off and Found the AF.
        /// </summary>
        /// <param name="proxyFunction">The ProxyAssignerFunction which has just been Found.</param>
        internal void CloseBookmark(ProxyAssignerFunction proxyFunction)
        {
            lock (considerForExpiry)
            {
                // Removing an absent key does nothing, so this is harmless for proxies that were
                // never considered.
                considerForExpiry.Remove(proxyFunction.Id.HashU64);
            }
        }

        /// <summary>
        /// This is called on an expire thread so may not return immediately.
        /// It moves old entries from the consider list to the expire queue and expires the old entries of the expire queue.
        /// </summary>
        private void CheckExpiry()
        {
            try
            {
                ThreadManager.Add((string)null); // Identify thread for project stats

                List<ExpiryDetails> snapshot;    // The snapshot list to examine

                // Make a copy of the entries in the consider list so that we do not need to hold the lock for long
                lock (considerForExpiry)
                {
                    // These are copies carrying the original AddTicks. Comparing them later with
                    // the live entries shows whether an entry was replaced after this snapshot was
                    // taken.
                    snapshot = considerForExpiry.Select(entry => new ExpiryDetails(entry.Value.ProxyFunction) { AddTicks = entry.Value.AddTicks }).ToList();
                }

                if (snapshot.Count > 0)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "CheckExpiry: {0} proxy functions in expire list for location {1}.", snapshot.Count, assignerClient.ServerLocationFromClient);
                }

                // Find functions to move over...this should be those which were added earliest.
                foreach (var details in snapshot.OrderBy(entry => entry.AddTicks))
                {
                    // The order is oldest first, so once we get to the first one which is too new then we can stop
                    if (unchecked(Environment.TickCount - details.AddTicks) <= ExpireDelay)
                    {
                        break;
                    }

                    // Locks are always taken in the order proxyFunctionLock, considerForExpiry,
                    // expireQueue. Taking them in any other order elsewhere can deadlock against
                    // this thread.
                    lock (proxyFunctionLock) // locked from now until the entry moves to the expire queue or we are found to have been Found
                    {
                        lock (considerForExpiry) // Also take the lock of this so that the order is the order that other places use - to avoid deadlocks.
                        {
                            // Check that the function has not just been Found
                            if (considerForExpiry.TryGetValue(details.ProxyFunction.Id.HashU64, out var currentDetails))
                            {
                                // If the entry was removed and added again after the snapshot was
                                // taken, its AddTicks differ from the copy. It is then left in the
                                // consider list so that it gets its full wait from the newer time.
                                if (details.AddTicks == currentDetails.AddTicks)
                                {
                                    // The proxy stays in its list slot, so its function handle
                                    // still resolves for server messages. A CloneStub for the same
                                    // function will no longer find it and will make a fresh proxy.
                                    proxyFunctionDictionary.Remove(details.ProxyFunction.Id.HashU64); // Remove from the dictionary...leave it in the list

                                    lock (expireQueue) // Always take the expireQueue lock after the proxyFunctionLock or deadlock will happen
                                    {
                                        // Put the function in the spare queue
                                        details.AddTicks = Environment.TickCount; // We are going off to see if the activity manager will ask for this again. Don't want to expire it too soon
                                        expireQueue.Enqueue(details);
                                    }

                                    // Remove the proxy function from the consider list once we have actually moved it - otherwise we risk memory leaks
                                    considerForExpiry.Remove(details.ProxyFunction.Id.HashU64);
                                }
                                else
                                {
                                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                        "CheckExpiry: Add ticks was different for location {0}...", assignerClient.ServerLocationFromClient);
                                }
                            }
                            else
                            {
                                traceSource.TraceEvent(TraceEventType.Information, 0,
                                    "CheckExpiry: Function was no longer in consider map for location {0}.", assignerClient.ServerLocationFromClient);
                            }
                        }

                    }
                }

                int numExpired = 0;         // Number of functions we expired...for stats
                bool result;                // Set while there are old enough entries in the expire queue.
                do
                {
                    ExpiryDetails oldestDetails;

                    lock (expireQueue)
                    {
                        // The entry has been put on to the spare queue and moved out of consider. Now deal with the spare queue

                        oldestDetails = (expireQueue.Count > 0) ? expireQueue.Peek() : null;  // Peek at the oldest object in the queue          

                        // If the one we want to remove is still too young then don't bother doing any more but break out.
                        if (null != oldestDetails)
                        {
                            oldestDetails = (unchecked(Environment.TickCount - oldestDetails.AddTicks) > ExpireDelay) ? expireQueue.Dequeue() : null; // Get it out and return it, NB into variable oldestDetails.
                        }

                        result = (null != oldestDetails);
                    }

                    if (null != oldestDetails)
                    {
                        // Only expire it if it has no controls, otherwise put it back in the queue
                        if (0 == oldestDetails.ProxyFunction.NumControls)
                        {
                            // With service version 4 and above, the slot is kept here. It is
                            // nulled and recycled when the server replies through RemoveResource.
                            // Older services send no reply, so the slot is freed locally straight
                            // away.
                            if (assignerClient.ServiceVersion >= 4)
                            {
                                assignerClient.ExpireProxyControlBatch(oldestDetails.ProxyFunction.FindDialog, oldestDetails.ProxyFunction.FindStore, oldestDetails.ProxyFunction.Id);
                                oldestDetails.ProxyFunction.EnableDevice();
                            }
                            else
                            {
                                // Send this to the server in this thread as well to save thread accumulation
                                assignerClient.ExpireProxyControlBatch(oldestDetails.ProxyFunction.FindDialog, oldestDetails.ProxyFunction.FindStore,
                                oldestDetails.ProxyFunction.Id); // Should be no response

                                // Null the proxy function and put the index into the spare index queue
                                var functionHandle = oldestDetails.ProxyFunction.FindStore;
                                oldestDetails.ProxyFunction.ProcessSymbol();

                                lock (proxyFunctionLock)
                                {
                                    // The handle is 1-based and the list is 0-based. For example,
                                    // function handle 3 lives at proxyFunctionList[2], and 2 is
                                    // what goes into spareIndexQueue.
                                    proxyFunctionList[functionHandle - 1] = null;
                                    spareIndexQueue.Enqueue(functionHandle - 1);
                                }
                            }

                            numExpired++;  // Record that this has been moved
                        }
                        else
                        {
                            // It turns out to have an assigned function attached to it (want to avoid async replies from the server freeing it up)
                            // In that case put it back in the queue with a new age.
                            traceSource.TraceEvent(TraceEventType.Error, 0,
                                "CheckExpiry: Assigned function in expire queue for locaton {0}! [{1}]", assignerClient.ServerLocationFromClient, oldestDetails);

                            oldestDetails.AddTicks = Environment.TickCount; // Set a new age

                            lock (expireQueue)
                            {
                                expireQueue.Enqueue(oldestDetails);         // Put it back in the queue
                            }
                        }
                    }
                } while (result);

                if (numExpired > 0)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        "CheckExpiry: Expired {0} proxy functions for location {1}...", numExpired, assignerClient.ServerLocationFromClient);

                    totalExpiries += numExpired; // Accumulate the stats
                }
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "CheckExpiry: Failed for location {0}: {1}", assignerClient.ServerLocationFromClient, exception);
            }
            finally
            {
                lock (expireLock)
                {
                    expireThread = null; // This thread has done it's job
                }

                // Rerun the expire thread check event in a bit because this is a one-shot timer.
                expireTimer.Change(ExpireDelay, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Called when server is told to delete a proxy. This deletes all the references to the proxy and frees it for GC.
        /// </summary>
        /// <param name="functionHandle">Function handle of the proxy to remove.</param>
        /// <param name="controlHandle">Control handle for the proxy...given in case the proxy has been remade since the server was told</param>
        internal void RemoveResource(int functionHandle, int controlHandle)
        {
            lock (proxyFunctionLock) // Make all controlHandle changes (fundamental to AF working) protected by proxyFunctionLock. Also synchronises proxyFunctionList access.
            {
                // functionHandle is 1-based. A handle outside the list is reported like a null
                // slot.
                if (functionHandle >= FirstFunctionHandle && functionHandle <= proxyFunctionList.Count && null != proxyFunctionList[functionHandle - 1])
                {
                    if (proxyFunctionList[functionHandle - 1].AllocateSolution()) // We expect to have removed all controls by now
                    {
                        // OK to expire
                        if (proxyFunctionList[functionHandle - 1].FreeBuilder(functionHandle, controlHandle))
                        {
                            // Null the proxy function and put the index into the spare index queue
                            proxyFunctionList[functionHandle - 1].ProcessSymbol();     // to clear event attachments
                            proxyFunctionList[functionHandle - 1] = null;
                            // The slot goes back as a 0-based index, which CloneStub turns into
                            // handle functionHandle on reuse.
                            spareIndexQueue.Enqueue(functionHandle - 1);    // Add the empty slot into the FunctionHandle queue
                            totalExpiryReplies++;
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0,
                                "ServerHasExpiredControlFunction: Function or control handle wrong for location {0}.", assignerClient.ServerLocationFromClient);
                        }
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            "ServerHasExpiredControlFunction: Function for function handle {0} has not expired for location {1}!", functionHandle, assignerClient.ServerLocationFromClient);
                    }
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "ServerHasExpiredControlFunction: Function for function handle {0} was null for location {1}.", functionHandle, assignerClient.ServerLocationFromClient);
                }
            }
        }

        /// <summary>
        /// Get a copy of the existing AssignableFunction objects (not the proxies).
        /// This makes for an easy interface which is thread safe.
        /// </summary>
        /// <param name="filter">Filter delegate.</param>
        internal AssignableFunction[] RebuildBookmark(Filter<AssignableFunction> filter)
        {
            lock (proxyFunctionLock)
            {
                IEnumerable<AssignableFunction> functions = proxyFunctionDictionary.Values;

                // A null filter returns every proxy in the dictionary. Proxies waiting in the
                // expire queue are already out of the dictionary, so they are not included.
                return (null == filter) ? functions.ToArray() : filter(functions).ToArray();
            }
        }

        /// <summary>
        /// Add terminal command handles to the given command level. These set up the commands to show proxy functions and assignments.
        /// </summary>
        /// <param name="parentLevel">The command level to add this info level to.</param>
        private void AddTerminalCommandLevel(CmdLevel parentLevel)
        {
            // Allow clients to use their own names for their servers
            CmdLevel commandLevel = new CmdLevel(DisconnectFunction.CommandLevelName, "Assigner client diagnostics");

            commandLevel.AddCmd(new Cmd("LRass", "List remote assignments", ListRemoteAssignments));
            commandLevel.AddCmd(new Cmd("RRass", "Remake remote assignments", RemakeRemoteAssignmentsCommand));
            commandLevel.AddCmd(new Cmd("RPfuncs", "[async t/f] Reconnect all proxy functions.", ReconnectProxyFunctionsCommand));
            commandLevel.AddCmd(new Cmd("ShowRinfo", "Show the remote server info", ShowRemoteServerInfoCommand));
            commandLevel.AddCmd(new ListProxyFunctionsCommand("LPfuncs", "[options] List proxy functions (case sensitive) Help for options.", null, this).Cmd);

            DisconnectFunction.AddTerminalCommands(commandLevel);

            parentLevel.AddCmd(commandLevel);
        }

        /// <summary>
        /// List details of all of the remote assignments.
        /// Uses terminal command output facilities.
        /// </summary>
        private void ListRemoteAssignments()
        {
            lock (remoteAssignments)
            {
                foreach (var assignment in remoteAssignments)
                {
                    assignment.Value.Print();
                }
            }
        }

        /// <summary>
        /// Remake all the remote assignments.
        /// </summary>
        private void RemakeRemoteAssignmentsCommand()
        {
            ViewActivator();
        }

        /// <summary>
        /// Use optional aysyncronous flag to see if this works.
        /// </summary>
        private void ReconnectProxyFunctionsCommand()
        {
            bool async = false;

            // With no argument the recreate runs in-line. An argument selects batched calls, which
            // are then waited on for up to ProxyConnectTimeout.
            if (!Singleton<Interp>.Instance.EndOfLine())
            {
                async = Singleton<Interp>.Instance.GetBoolean();
            }

            Console.WriteLine("RecreateProxyControlsForAllFunctions {0}", async ? "asynchronously" : "in-line");

            int startTicks = Environment.TickCount;
            bool result;
            result = CloseReference(async, true, false, out var requested);
            int endTicks = Environment.TickCount;

            Console.WriteLine("RecreateProxyControlsForAllFunctions {0} after {1}ms", result ? "completed" : "FAILED", endTicks - startTicks);
            if (result)
            {
                // This division is floating point, so a requested count of 0 prints NaN or
                // infinity instead of throwing.
                Console.WriteLine("Reconnected {0} at {1}ms/ProxyControl.", requested, (float)((float)(endTicks - startTicks) / (float)requested));
            }
        }

        /// <summary>
        /// Show stats on the number of proxy functions we have. Was just a test at the beginning and ended up here.
        /// </summary>
        private void ShowRemoteServerInfoCommand()
        {
            Console.WriteLine("Remote server info for {0}", DisconnectFunction.CommandLevelName);
            ShowInfo("  ");
        }

        /// <summary>
        /// Show proxy and remote server allocation info.
        /// </summary>
        /// <param name="indent"></param>
        private void ShowInfo(string indent)
        {
            // Try hard not to hold two locks at once.
            int dictionaryCount, listLength, listFunctionCount, spareIndexCount, consideredCount, expiringCount, assignmentCount;
            lock (proxyFunctionLock)
            {
                dictionaryCount = proxyFunctionDictionary.Count;
                listLength = proxyFunctionList.Count;
                listFunctionCount = proxyFunctionList.Count(proxyFunction => (null != proxyFunction));
                spareIndexCount = spareIndexQueue.Count;
            }

            lock (considerForExpiry)
            {
                consideredCount = considerForExpiry.Count;
            }

            lock (expireQueue)
            {
                expiringCount = expireQueue.Count;
            }

            lock (remoteAssignments)
            {
                assignmentCount = remoteAssignments.Count;
            }

            // Display the info
            Console.WriteLine("{0}Proxy function dictionary count [{1}]", indent, dictionaryCount);
            Console.WriteLine("{0}Proxy function list length [{1}]", indent, listLength);
            Console.WriteLine("{0}Proxy function list locations which have a function[{1}]", indent, listFunctionCount);
            Console.WriteLine("{0}Spare index queue count [{1}]", indent, spareIndexCount);
            Console.WriteLine("{0}Proxy functions considered for expiry [{1}]", indent, consideredCount);
            Console.WriteLine("{0}Expiring functions [{1}]", indent, expiringCount);
            Console.WriteLine("{0}Total expiries [{1}] Total expiry replies [{2}]", indent, totalExpiries, totalExpiryReplies);
            Console.WriteLine("{0}Proxy functions which are not assigned [{1}]", indent, CountUnassignedProxyFunctions());

            Console.WriteLine("{0}Number of remote finds [{1}]", indent, remoteFindCount);
            Console.WriteLine("{0}Number of local finds [{1}]", indent, localFindCount);
            // Dividing by Frequency/1000 turns Stopwatch ticks into milliseconds. For example, at
            // 10,000,000 ticks per second, 50,000 ticks is 5ms. The arithmetic is floating point,
            // so a count of 0 prints NaN instead of throwing.
            Console.WriteLine("{0}Average time for remote find [{1}ms]", indent, remoteFindTicks / (Stopwatch.Frequency / 1000f) / remoteFindCount);
            Console.WriteLine("{0}Average time for local find [{1}ms]", indent, localFindTicks / (Stopwatch.Frequency / 1000f) / localFindCount);
            Console.WriteLine("{0}Total time for remote finds [{1}ms]", indent, remoteFindTicks / (Stopwatch.Frequency / 1000f));
            Console.WriteLine("{0}Total time for local finds [{1}ms]", indent, localFindTicks / (Stopwatch.Frequency / 1000f));
            Console.WriteLine("{0}Remote assignments [{1}]", indent, assignmentCount);
        }

        /// <summary>
        /// Make a string version of this object. For debugging etc.
        /// </summary>
        /// <returns>A string suitable for printing this object.</returns>
        public override string ToString()
        {
            return DisconnectFunction.CommandLevelName + ": Connected=" +
              (assignerClient.ConnectedAndSubscribed() ? "Yes" : "No") +
              " Proxies=" + proxyFunctionList.Count + " Assignments=" + remoteAssignments.Count;
        }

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
                get => functionId;
                set => functionId = value;
            }

            public AssignerFunctionLocation FunctionLocation
            {
                get => functionLocation;
                set => functionLocation = value;
            }

            public void Print()
            {
                Console.WriteLine("[{0}] <-> [{1} {2}]", ControlId, FunctionId, FunctionLocation);
            }
        }

        /// <summary>
        /// Store proxy function and the tick count which it was added to this structure.
        /// </summary>
        private class ExpiryDetails
        {
            private readonly ProxyAssignerFunction proxyFunction; // The proxy function

            public ExpiryDetails(ProxyAssignerFunction proxyFunction)
            {
                this.proxyFunction = proxyFunction;
                AddTicks = Environment.TickCount;
            }

            public ProxyAssignerFunction ProxyFunction => proxyFunction;       // The ProxyAF

            // We save the tick count so that we can sort by that.
            public int AddTicks { get; set; }        // Then number of ms since start of day when this was added.

            // Make a string representation of this object - for debugging.
            public override string ToString()
            {
                return "Add Time: " + AddTicks + " Function:[" + ProxyFunction?.ToString() + "]";
            }
        }
    }
}
