/*
 * Keeps a client-side registry of proxy controls for remote functions, plus a record of which
 * control is assigned to which function and location, and sends creation and assignment requests
 * through an AssignerClient. Each proxy sits in both a list, where its handle is its position plus
 * one, and a dictionary keyed by the function's HashU64; both are guarded by syncRoot. QuoteStub
 * fills these on first lookup, SelectIcon maps handles back to proxies, and QuoteDeployment and
 * ExtractToolbar re-send creation requests for proxies already held. Assignments live under their
 * own lock and are replayed by SaveDialog, while the remaining methods print counts, timings and
 * listings to the console.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using AssignerClient = PRIRORA.AssignerLib.AssignerClient;
using SeverityTraceSource = PRIRORA.Severity.SeverityTraceSource;
using NetworkIdentifiers = PRIRORA.NetworkTypes;

namespace PRIRORA.Assigner
{
    static class ToolbarContextAspectToken
    {
        /// <summary>
        /// Static trace source, created once and shared by every user of the class.
        /// </summary>
        public static SeverityTraceSource queryID = new SeverityTraceSource("EnumToSwitch", true);
    }

    /// <summary>
    /// Manager class for list of proxy method controls
    /// </summary>
    class MethodSetAspectToken
    {
        public MethodSetAspectToken(AssignerClient assignerClient, SeverityTraceSource traceSource)
        {
            // The client is used for every server request, and the trace source for every log line
            // in the instance.
            client = assignerClient;
            trace = traceSource;
        }

        #region Public Proxy Functions
        public TeltanexAspectToken QuoteStub(NetworkIdentifiers::FunctionId functionId)
        {
            // Timing covers the whole call, so a remote find includes the server request as well
            // as the lookup.
            Stopwatch stopwatch = Stopwatch.StartNew();

            TeltanexAspectToken proxyControl;
            int controlHandle;
            lock(syncRoot)
            {
                // A hit here counts as a local find and returns at once, without any server
                // traffic.
                proxyMap.TryGetValue(functionId.HashU64, out proxyControl);

                if(proxyControl != null)
                {
                    stopwatch.Stop();

                    // Interlocked keeps the tick and count totals consistent when several threads
                    // record finds at once.
                    Interlocked.Add(ref localFindTicks, stopwatch.ElapsedTicks);
                    Interlocked.Increment(ref localFindCount);

                    return proxyControl;
                }

                //
                // Create the proxy control
                //
                controlHandle = proxyList.Count + 1;
                // The handle is one more than the list count taken before the add, so it equals
                // the new entry's position plus one. For example, with three proxies held, the
                // fourth gets handle 4 and sits at proxyList[3], which is what SelectIcon expects.
                proxyControl = new TeltanexAspectToken(functionId, controlHandle, client);
                proxyList.Add(proxyControl);
                // The list and the dictionary are updated under the same lock, so other callers
                // never see an entry in one and not the other.
                proxyMap.Add(functionId.HashU64, proxyControl);
            }

            //
            // create it on server - the function's location will be discovered
            //
            try
            {
                // The server request is made after the lock is released, so other lookups are not
                // held up while it runs.
                trace.TraceEvent(TraceEventType.Verbose, 0, "FindServerFunction: calling CreateProxyControl");
                client.CreateProxyControlBatch(controlHandle, functionId);
            }
            catch(Exception ex)
            {
                // A failed request is only logged; the new proxy stays registered and is still
                // returned.
                trace.TraceEvent(TraceEventType.Error, 0, "FindServerFunction: failed calling CreateProxy: {0}.", ex.Message);
            }

            stopwatch.Stop();

            Interlocked.Add(ref remoteFindTicks, stopwatch.ElapsedTicks);
            Interlocked.Increment(ref remoteFindCount);

            return proxyControl;
        }


        /// <summary>
        /// Called when the client wants to save the info about the function.
        /// e.g. from the logic controller or from a text command.
        /// </summary>
        /// <param name="controlId">Toolbar identifier</param>
        /// <param name="functionId">Function identifier</param>
        /// <param name="functionLocation">Function location</param>
        internal void ExtractTextFile(NetworkIdentifiers::ControlId controlId, NetworkIdentifiers::FunctionId functionId, NetworkIdentifiers::AssignerFunctionLocation functionLocation)
        {
            // The assignments dictionary is locked on itself, separately from syncRoot.
            lock(assignments)
            {
                AssignmentRecord proxyData;
                // Repeating a control id updates the function and location of its existing record
                // instead of adding a second one; the control id itself never changes.
                if(assignments.TryGetValue(controlId.HashU64, out proxyData))
                {
                    proxyData.FunctionId = functionId;
                    proxyData.FunctionLocation = functionLocation;
                }
                else
                    assignments.Add(controlId.HashU64, new AssignmentRecord(controlId, functionId, functionLocation));
            }
            // The assignment is sent to the server on every call, including repeats, and outside
            // the lock.
            client.MakeAssignmentBatch(functionId, functionLocation, controlId);
        }

        /// <summary>
        /// Find the proxy control associated with passed handle
        /// </summary>
        /// <param name="functionHandle">Control handle in client</param>
        /// <returns>Proxy control or NULL if not found</returns>
        internal TeltanexAspectToken SelectIcon(int functionHandle)
        {
            TeltanexAspectToken proxyControl = null;

            lock(syncRoot)
            {
                // Handles are 1-based. For example, a handle of 0, or 4 when only three proxies
                // exist, is logged and gives null.
                if(functionHandle >= 1 && functionHandle <= this.proxyList.Count)
                {
                    proxyControl = this.proxyList[functionHandle - 1];
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "FindServerProxyFunction: called with out-of-range functionHandle {0} proxy list length is {1}", functionHandle, this.proxyList.Count);
                }
            }

            return proxyControl;
        }

        /// <summary>
        /// Reset the local function's stub control pointer so the client cleans up and reindexes
        /// </summary>
        internal void ShowDatabase()
        {
            lock(this.syncRoot)
            {
                foreach(TeltanexAspectToken proxyControl in this.proxyList)
                {
                    // CleanCondition is called on each proxy while syncRoot is held.
                    proxyControl.CleanCondition();
                }
            }
        }

        #endregion

        #region Testing Only

        /// <summary>
        /// Removes the proxy functions that have no controls and reindexes the rest.
        /// </summary>
        private void PurgeProxyFunctionsWithNoControls()
        {
            trace.TraceEvent(TraceEventType.Information, 0, "PurgeProxyFunctionsWithNoControls: Purging functions without controls...");

            //
            // Secure lock both data structures, and remove any proxies with no controls
            //
            int dictionaryRemovalCount = 0;
            int listRemovalCount;
            int proxyIndex;
            lock(this.syncRoot)
            {
                // Proxies with RebuildImage equal to 0 are removed from the list and the
                // dictionary separately, and the trace reports both counts.
                listRemovalCount = this.proxyList.RemoveAll(state => state.RebuildImage == 0);

                // ToList copies the matches first, so entries can be removed from the dictionary
                // while the loop runs.
                foreach(KeyValuePair<ulong, TeltanexAspectToken> pair in this.proxyMap.Where(pair => pair.Value.RebuildImage == 0).ToList())
                {
                    ++dictionaryRemovalCount;
                    proxyMap.Remove(pair.Key);
                }

                //
                //  Reindex the remaining controls
                //
                for(proxyIndex = 0; proxyIndex < this.proxyList.Count; proxyIndex++)
                {
                    // After removals, handles are reassigned as position plus one so that
                    // SelectIcon's indexing still holds. For example, if the proxy at handle 2 of
                    // 3 is removed, the former handle 3 becomes 2.
                    proxyList[proxyIndex].TestAddin(proxyIndex + 1);
                }
            }

            trace.TraceEvent(TraceEventType.Information, 0, "PurgeProxyFunctionsWithNoControls: Removed {0} from list {1} from dict.", listRemovalCount, dictionaryRemovalCount);
        }

        /// <summary>
        /// Before tests run, Recreate all the proxy controls in the client for the proxy functions in the server.
        /// </summary>
        /// <returns>TRUE = All proxy control recreated OK.</returns>
        internal bool QuoteDeployment(bool batch, bool waitForReplies, bool purge, out int proxyCount)
        {
            // Start tick for the total elapsed time reported in the final trace.
            int startTime = Environment.TickCount;
            //
            // Purge all controls
            //
            if(purge)
                PurgeProxyFunctionsWithNoControls();

            bool success = true;
            trace.TraceEvent(TraceEventType.Information, 0, "RecreateProxyControlsForAllFunctions: Recreating proxy controls for {0} proxy functions for location {1}", this.proxyList.Count, client.ServerLocationFromClient);

            List<TeltanexAspectToken> proxies;
            lock(this.syncRoot)
            {
                // The work uses a copy of the list, so the server requests below are made without
                // holding syncRoot.
                proxies = new List<TeltanexAspectToken>(this.proxyList);
            }

            //
            // Create all controls
            //
            int counter = 0;
            foreach(TeltanexAspectToken proxyControl in proxies)
            {
                int controlHandle = -1;
                try
                {
                    // A ViewStream other than -1 is traced as a control handle the proxy already
                    // holds. The ShouldTrace check skips building the message when warnings are
                    // filtered out.
                    if(trace.Switch.ShouldTrace(TraceEventType.Warning) && proxyControl.ViewStream != -1)
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0, "RecreateProxyControlsForAllFunctions: function {0} at location {1} has unexpectedly valid control handle {2}", proxyControl, client.ServerLocationFromClient, proxyControl.ViewStream);
                    }

                    proxyControl.CleanCondition();

                    if(batch)
                    {
                        // The proxy's ToggleEmulator value goes in the position where QuoteStub
                        // passes the new handle.
                        client.CreateProxyControlBatch(proxyControl.ToggleEmulator, new NetworkIdentifiers::FunctionId(proxyControl.Id));
                        // read a slew of replies from the client in one fell swoop
                        if(counter++ % 100 == 0)
                        {
                            // The count is tested before it is incremented, so the pause comes
                            // before the 1st, 101st, 201st and so on request. For example, 250
                            // proxies give three 20 ms pauses.
                            Thread.Sleep(20);
                        }

                    }
                    else
                    {
                        controlHandle = client.CreateProxyControl(proxyControl.ToggleEmulator, new NetworkIdentifiers::FunctionId(proxyControl.Id));
                    }
                }
                catch(Exception)
                {
                    // The first exception stops the loop, so the remaining proxies get no request
                    // and the method returns false.
                    success = false;
                    break;
                }

                //
                // callback will update the control handle
                //
                if(!batch && controlHandle == -1)
                {
                    // Only a synchronous request returns a handle to check; batched requests are
                    // checked later by the wait loop.
                    trace.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForAllFunctions: Failed to recreate proxy control for function {0} at location {1}", proxyControl, client.ServerLocationFromClient);
                }
            }

            // Reports the size of the copy, even when the loop stopped early.
            proxyCount = proxies.Count;

            //
            // Final wind-up - call async client interface, wait for replies and check
            //
            if(batch)
            {
                if(waitForReplies && proxies.Count > 0)
                {
                    if(success)
                    {
                        //
                        // Wait a "logical" amount of time for controls to be conected
                        // (That is until NO replies are received in a second)
                        //
                        int before = 0;
                        int startWait = Environment.TickCount;
                        // Waits at most testWait (30 seconds) and polls once a second. It stops
                        // when no proxy is left with ViewStream -1, or when the count has not
                        // changed since the last poll. For example, counts of 50, then 20, then 20
                        // stop the wait after about two seconds.
                        while(Environment.TickCount < startWait + testWait)
                        {
                            // Because before starts at 0, the first poll ends the wait only when
                            // nothing is pending.
                            int now = proxies.Count(state => state.ViewStream == -1);
                            if(now == 0 || now == before)
                                break;

                            before = now;
                            Thread.Sleep(1000);
                        }
                        //
                        // Test final condition
                        //
                        int left = proxies.Count(state => state.ViewStream == -1);
                        if(left > 0)
                        {
                            // Proxies still without a handle are only logged; they do not change
                            // the returned result.
                            trace.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForAllFunctions: Failed to reconnect {0} of {1} proxy functions after {2}ms.", left, proxies.Count, Environment.TickCount - startWait);
                        }
                    }
                }
            }

            trace.TraceEvent(TraceEventType.Information, 0, "RecreateProxyControlsForAllFunctions: Recreating proxy controls for all proxy functions for location {0} completed {1} after {2}", client.ServerLocationFromClient, success
?
"OK" : "with WCF exceptions", Environment.TickCount - startTime);

            // True only when no request threw an exception; handles still unset do not make it
            // false.
            return success;
        }


        /// <summary>
        /// Recreate the proxy control in the client for one proxy function in the server.
        /// </summary>
        /// <param name="functionId">Function identifer</param>
        internal void ExtractToolbar(NetworkIdentifiers::FunctionId functionId)
        {
            TeltanexAspectToken proxyControl;
            lock(this.syncRoot)
            {
                // An unknown function id leaves proxyControl null, and the method does nothing.
                this.proxyMap.TryGetValue(functionId.HashU64, out proxyControl);
            }

            if(proxyControl != null)
            {
                if(proxyControl.ViewStream != -1)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "RecreateProxyControlsForThisFunction: Asked to recreate proxy control for a function {0} at location {1} which I already have a control handle for.", proxyControl, client.ServerLocationFromClient);
                }

                int handle;
                try
                {
                    // A thrown exception is treated the same as a returned handle of -1, and both
                    // end in the same error trace.
                    handle = client.CreateProxyControl(proxyControl.ToggleEmulator, new NetworkIdentifiers::FunctionId(proxyControl.Id));
                }
                catch(Exception)
                {
                    handle = -1;
                }

                if(handle == -1)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForThisFunction: Failed to recreate proxy control for function {0} at location {1}", proxyControl, client.ServerLocationFromClient);
                }
            }
        }

        /// <summary>
        /// Ask my server to remake all the assignments I have to it.
        /// </summary>
        internal void SaveDialog()
        {
            //
            // Ask server to repopulate for us all the functions we had assignments for
            // 
            trace.TraceEvent(TraceEventType.Information, 0, "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for...", client.ServerLocationFromClient);

            // Save assignment receipt callback
            Dictionary<ulong, AssignmentRecord> copy;
            lock(assignments)
            {
                // The replay runs over a snapshot, so the lock is not held across the client calls
                // and additions from other threads do not disturb the loop.
                copy = new Dictionary<ulong, AssignmentRecord>(assignments);
            }

            // This will repopulate our map through the callback
            foreach(KeyValuePair<ulong, AssignmentRecord> item in copy)
            {
                // Each record goes back through ExtractTextFile, which finds the existing key,
                // rewrites the same values and sends the assignment again.
                this.ExtractTextFile(item.Value.ControlId, item.Value.FunctionId, item.Value.FunctionLocation);
            }

            trace.TraceEvent(TraceEventType.Information, 0, "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for completed.", client.ServerLocationFromClient);
        }

        internal void GenerateSelection()
        {
            int proxyCount;
            int size;
            lock(this.syncRoot)
            {
                // Both counts are read under one lock, so they describe the same moment.
                proxyCount = proxyMap.Count;
                size = proxyList.Count;
            }

            Console.WriteLine("    Proxy function dictonary count [{0}]", proxyCount);
            Console.WriteLine("    Proxy function list length [{0}]", size);
            Console.WriteLine("    Number of remote finds [{0}]", remoteFindCount);
            Console.WriteLine("    Number of local finds [{0}]", localFindCount);
            // Ticks are turned into milliseconds by dividing by ticks per millisecond. For
            // example, at a Frequency of 10,000,000, 50,000 ticks over 5 finds average 1 ms.
            Console.WriteLine("    Average time for remote find [{0}ms]", remoteFindTicks / (Stopwatch.Frequency / 1000f) / remoteFindCount);
            Console.WriteLine("    Average time for local find [{0}ms]", localFindTicks / (Stopwatch.Frequency / 1000f) / localFindCount);
            Console.WriteLine("    Total time for remote finds [{0}ms]", remoteFindTicks / (Stopwatch.Frequency / 1000f));
            Console.WriteLine("    Total time for local finds [{0}ms]", localFindTicks / (Stopwatch.Frequency / 1000f));
            
            Console.WriteLine("    Info on AssignerClient:");
            // The client's own diagnostics follow the heading printed just above.
            client.CloseEmulator();
        }

        /// <summary>
        /// Lists the functions whose names contain the passed text, or all functions when it is empty.
        /// </summary>
        /// <param name="namePart">Text to look for in function names</param>
        internal void CheckForm(string namePart)
        {
            Console.WriteLine("Showing functions whose names contain \"{0}\"", namePart);
            Console.WriteLine();
            ICollection<TeltanexAspectToken> temp;
            lock(syncRoot)
            {
                temp = proxyMap.Values;

                foreach(TeltanexAspectToken proxyControl in temp)
                {
                    // An empty search text prints every proxy along with its InsertPartition
                    // output. Any other text prints only proxies whose name contains it, through
                    // Show instead.
                    if(namePart == string.Empty)
                    {
                        Console.WriteLine("{0}", proxyControl);
                        Console.WriteLine("{0}", proxyControl.InsertPartition("  "));
                    }
                    else if(proxyControl.Id.Name.Contains(namePart))
                    {
                        proxyControl.Show("  ");
                        Console.WriteLine();
                    }
                }
            }
        }

        /// <summary>
        /// Lists the functions that need to be reconnected to a server function.
        /// </summary>
        internal void ReduceAssembly()
        {
            lock(this.syncRoot)
            {
                foreach(TeltanexAspectToken proxyControl in this.proxyList)
                {
                    // A proxy is listed when it has no handle (ViewStream -1) or when
                    // SearchPartition reports true.
                    if(proxyControl.ViewStream == -1 || proxyControl.SearchPartition())
                        Console.WriteLine(proxyControl.ToString());
                }
            }
        }

        /// <summary>
        /// Lists the remembered assignments.
        /// </summary>
        internal void TestDockingPane()
        {
            lock(assignments)
            {
                foreach(KeyValuePair<ulong, AssignmentRecord> item in assignments)
                {
                    // Iterates while the assignments lock is held, so the listing cannot change
                    // part-way through.
                    item.Value.PublishClient();
                }
            }
        }
        #endregion

        /// <summary>
        /// Remembered assignment of a control to a function at a location.
        /// </summary>
        class AssignmentRecord
        {
            public AssignmentRecord(NetworkIdentifiers::ControlId controlId, NetworkIdentifiers::FunctionId functionId, NetworkIdentifiers::AssignerFunctionLocation functionLocation)
            {
                ControlId = controlId;
                FunctionId = functionId;
                FunctionLocation = functionLocation;
            }

            /// <summary>
            /// The control id is fixed when the record is made; function and location are replaced
            /// when the same control is assigned again.
            /// </summary>
            public NetworkIdentifiers::ControlId ControlId { get; private set; }
            public NetworkIdentifiers::FunctionId FunctionId { get; set; }
            public NetworkIdentifiers::AssignerFunctionLocation FunctionLocation { get; set; }

            public void PublishClient()
            {
                Console.WriteLine("[{0}] <-> [{1} {2}]", ControlId, FunctionId, FunctionLocation);
            }
        }

        /// <summary>
        /// Guards proxyList and proxyMap together; assignments uses its own lock.
        /// </summary>
        readonly object syncRoot = new object();
        readonly List<TeltanexAspectToken> proxyList = new List<TeltanexAspectToken>();
        readonly Dictionary<ulong, TeltanexAspectToken> proxyMap = new Dictionary<ulong, TeltanexAspectToken>();
        readonly Dictionary<ulong, AssignmentRecord> assignments = new Dictionary<ulong, AssignmentRecord>();

        /// <summary>
        /// Upper limit, in milliseconds, on QuoteDeployment's wait for batched replies.
        /// </summary>
        const int testWait = 30000;
        readonly SeverityTraceSource trace;
        readonly AssignerClient client;
        /// <summary>
        /// Tick totals and counts for remote and local finds, updated in QuoteStub and printed by
        /// GenerateSelection.
        /// </summary>
        long remoteFindTicks;
        long localFindTicks;
        int remoteFindCount;
        int localFindCount;
    }
}
