/*
 * Keeps a client-side registry of proxy functions. Each one is found or created by function hash
 * and numbered from 1 by its place in a list. It also records the control-to-function assignments
 * sent through the client. Lookups, purges and listings take one lock over the list and its
 * dictionary, while assignments use a separate lock on their own dictionary. Calls to the client
 * are made outside those locks, on snapshots where a collection is walked. Recreation walks a
 * snapshot, reissues create requests and can then poll until handles come back.
 */
namespace PRIRORA.Assigner
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    internal class ControlStreamPaneSite
    {
        #region Private Instance Fields

        /// <summary>
        /// Client through which every create and assignment request is sent; it is set once in the
        /// constructor.
        /// </summary>
        private readonly PRIRORA.AssignerLib.AssignerClient ownerSubHutId;
        /// <summary>
        /// Guards sessionCollection and errorBook together, so a function's list position and
        /// dictionary entry never disagree between steps; o2s is guarded by locking itself instead.
        /// </summary>
        private readonly object owner_scene_context = new object();

        /// <summary>
        /// Position i holds the function numbered i + 1; ToggleConnection and the purge renumbering
        /// depend on that mapping.
        /// </summary>
        private readonly List<ServerQueuePaneSite> sessionCollection = new List<ServerQueuePaneSite>();

        /// <summary>
        /// The same entries keyed by FunctionId.HashU64, so a repeated lookup returns the existing
        /// entry instead of adding a duplicate.
        /// </summary>
        private readonly Dictionary<ulong, ServerQueuePaneSite> errorBook =
            new Dictionary<ulong, ServerQueuePaneSite>();

        /// <summary>
        /// Assignments keyed by ControlId.HashU64; a later assignment for the same control replaces
        /// the function and location in place.
        /// </summary>
        private readonly Dictionary<ulong, DirectoryEditorPaneSite> o2s = new

            Dictionary<ulong, DirectoryEditorPaneSite>();
        /// <summary>
        /// Upper bound in milliseconds for the polling loop in DisconnectBookmark.
        /// </summary>
        private const int timeout = 30000;

        /// <summary>
        /// Stopwatch ticks and counts, split by whether a lookup hit the dictionary or had to
        /// create an entry and call the client; updated with Interlocked because lookups can run
        /// concurrently.
        /// </summary>
        private long remoteFindTicks;
        private long localFindTicks;
        private int remoteFindCount;
        private int localFindCount;

        #endregion

        #region Private Static Fields

        /// <summary>
        /// Static, so every constructor call replaces the trace source used by all instances.
        /// </summary>
        private static PRIRORA.Severity.SeverityTraceSource owner_scene_handle;

        #endregion

        #region Constructors

        public ControlStreamPaneSite(PRIRORA.AssignerLib.AssignerClient assigner, SeverityTraceSource sw)
        {
            this.ownerSubHutId = assigner;
            owner_scene_handle = sw;
        }

        #endregion

        #region Internal Instance Methods

        /// <summary>
        /// Returns the existing entry for fid, or creates one numbered Count + 1. The new entry is
        /// registered in both collections under the lock, and only then, outside the lock, is the
        /// client asked to create its proxy control. A failing client call is only traced: the
        /// entry stays registered and is still returned. Elapsed time goes to the local counters on
        /// a hit and to the remote ones otherwise; for example, the fourth new function gets index
        /// 4 and adds one to remoteFindCount.
        /// </summary>
        public ServerQueuePaneSite UnregisterProcess(PRIRORA.NetworkTypes.FunctionId fid)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            ServerQueuePaneSite f;
            int ps_index;
            lock (this.owner_scene_context)
            {
                this.errorBook.TryGetValue(fid.HashU64, out f);
                if (f != null)
                {
                    stopwatch.Stop();
                    Interlocked.Add(ref this.localFindTicks, stopwatch.ElapsedTicks);
                    Interlocked.Increment(ref this.localFindCount);
                    return f;
                }

                // Read inside the same lock as the Add below, so two callers cannot receive the
                // same index.
                ps_index = this.sessionCollection.Count + 1;

                f = new ServerQueuePaneSite(fid, ps_index, this.ownerSubHutId);
                this.sessionCollection.Add(f);
                this.errorBook.Add(fid.HashU64, f);
            }

            try
            {
                owner_scene_handle.TraceEvent(TraceEventType.Verbose, 0,
                                             "FindServerFunction: calling CreateProxyControl");
                this.ownerSubHutId.CreateProxyControlBatch(ps_index, fid);
            }
            catch (Exception wcfException)
            {
                owner_scene_handle.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                             "FindServerFunction: failed calling CreateProxy: {0}.",
                                             wcfException.Message);
            }

            stopwatch.Stop();
            Interlocked.Add(ref this.remoteFindTicks, stopwatch.ElapsedTicks);
            Interlocked.Increment(ref this.remoteFindCount);
            return f;
        }

        /// <summary>
        /// Records or updates the assignment of a control to a function and location, then sends it
        /// to the client with the o2s lock released. Replaying the same assignment through
        /// OrderTreeNode updates the existing record rather than adding a second.
        /// </summary>
        internal void Exit(ControlId indexHandle, FunctionId id, AssignerFunctionLocation loc)
        {
            lock (this.o2s)
            {
                DirectoryEditorPaneSite pi;
                if (this.o2s.TryGetValue(indexHandle.HashU64, out pi))
                {
                    pi.FunctionId = id;
                    pi.FunctionLocation = loc;
                }
                else
                {
                    this.o2s.Add(indexHandle.HashU64, new DirectoryEditorPaneSite(indexHandle, id, loc));
                }
            }
            this.ownerSubHutId.MakeAssignmentBatch(id, loc, indexHandle);
        }

        /// <summary>
        /// Maps a 1-based index back to its entry. Zero, negative values or anything above Count
        /// are traced and return null; for example, psIx 3 with two entries yields null.
        /// </summary>
        internal ServerQueuePaneSite ToggleConnection(int psIx)
        {
            ServerQueuePaneSite f = null;
            lock (this.owner_scene_context)
            {
                if ((psIx >= 1) && (psIx <= this.sessionCollection.Count))
                {
                    f = this.sessionCollection[psIx - 1];
                }
                else
                {
                    owner_scene_handle.TraceEvent(TraceEventType.Error, 0,
                                                 "FindServerProxyFunction: called with out-of-range functionHandle {0} proxy list length is {1}"
                                                 , psIx,
                                                 this.sessionCollection.Count);
                }
            }

            return f;
        }

        /// <summary>
        /// Calls ListSelection on each registered function while holding the lock, so no entry is
        /// added or purged mid-walk.
        /// </summary>
        internal void UncheckAddin()
        {
            lock (this.owner_scene_context)
            {
                foreach (ServerQueuePaneSite f in this.sessionCollection)
                {
                    f.ListSelection();
                }
            }
        }

        #endregion
        /// <summary>
        /// Drops every function whose CheckComponent is 0 from both collections, then renumbers the
        /// survivors 1..Count through DeleteDeployment so index and list position agree again. For
        /// example, with A, B and C where only A has 0, B becomes 1 and C becomes 2. The two
        /// removal counts are traced separately because the list and the dictionary are filtered
        /// independently.
        /// </summary>
        private void PurgeProxyFunctionsWithNoControls()
        {
            owner_scene_handle.TraceEvent(TraceEventType.Information, 0,
                                         "PurgeProxyFunctionsWithNoControls: Purging functions without controls...");

            int frb = 0;
            int conuter;
            lock (this.owner_scene_context)
            {
                conuter = this.sessionCollection.RemoveAll(e => e.CheckComponent == 0);
                
                // Materialised with ToList before removing, because a Dictionary cannot be
                // modified while it is being enumerated.
                var refr = this.errorBook.Where(de => de.Value.CheckComponent == 0).ToList();
                foreach (KeyValuePair<ulong, ServerQueuePaneSite> _fh_ in refr)
                {
                    frb++;
                    this.errorBook.Remove(_fh_.Key);
                }

                for (int f = 0; f < this.sessionCollection.Count; f++)
                {
                    this.sessionCollection[f].DeleteDeployment((f + 1));
                }
            }

            owner_scene_handle.TraceEvent(TraceEventType.Information, 0,
                "PurgeProxyFunctionsWithNoControls: Removed {0} from list {1} from dict.", conuter,
                frb);
        }
        /// <summary>
        /// Optionally purges, then reissues a proxy control request for each function in a snapshot
        /// of the list, and returns false if any request threw. With forceRecreate the batch call
        /// is used and the method may then wait for handles; otherwise each synchronous result is
        /// checked and -1 is traced as a failure. dicNmFunksLastRec receives the snapshot size,
        /// which includes functions skipped after an exception stopped the loop.
        /// </summary>
        internal bool DisconnectBookmark(bool forceRecreate, bool lcls, bool sm_purg, out int dicNmFunksLastRec)
        {
            int start_time = Environment.TickCount;

            if (sm_purg)
            {
                this.PurgeProxyFunctionsWithNoControls();
            }

            bool success = true;

            // The count here is read without the lock, so it is only informational.
            owner_scene_handle.TraceEvent(TraceEventType.Information, 0,
                "RecreateProxyControlsForAllFunctions: Recreating proxy controls for {0} proxy functions for location {1}",
                 this.sessionCollection.Count, this.ownerSubHutId.ServerLocationFromClient);

            List<ServerQueuePaneSite> funks;
            lock (this.owner_scene_context)
            {
                // Copies the list under the lock so the client calls below run without holding it.
                funks = new List<ServerQueuePaneSite>(this.sessionCollection);
            }
            int f = 0;
            foreach (ServerQueuePaneSite FcnInfo in funks)
            {
                int grb = -1;
                try
                {
                    // Checks the switch first so the message is only formatted when warnings are
                    // traced; a handle other than -1 is unexpected at this point.
                    if (owner_scene_handle.Switch.ShouldTrace(TraceEventType.Warning) && FcnInfo.OpenStream != -1)
                    {
                        owner_scene_handle.TraceEvent(TraceEventType.Warning, 0,
                            "RecreateProxyControlsForAllFunctions: function {0} at location {1} has unexpectedly valid control handle {2}",
                             FcnInfo, this.ownerSubHutId.ServerLocationFromClient, FcnInfo.OpenStream);
                    }

                    FcnInfo.ListSelection();

                    if (forceRecreate)
                    {
                        this.ownerSubHutId.CreateProxyControlBatch(FcnInfo.CloneProject, new FunctionId(FcnInfo.Id));
                        // Pauses 20 ms on the 1st, 101st, 201st and so on batch call, spacing out
                        // bursts of requests.
                        if (f++ % 100 == 0)
                            Thread.Sleep(20);
                    }
                    else
                    {
                        grb = this.ownerSubHutId.CreateProxyControl(FcnInfo.CloneProject, new FunctionId(FcnInfo.Id));
                    }
                }
                catch (Exception)
                {
                    // The first exception ends the loop, so later functions in the snapshot get no
                    // request.
                    success = false;
                    break;
                }


                // Only the synchronous path has a result to check; grb would stay -1 if the call
                // threw, but that case has already left the loop.
                if (!forceRecreate && grb == -1)
                {
                    owner_scene_handle.TraceEvent(TraceEventType.Error, 0,
                                                 "RecreateProxyControlsForAllFunctions: Failed to recreate proxy control for function {0} at location {1}"
                                                 , FcnInfo, this.ownerSubHutId.ServerLocationFromClient);
                }
            }

            dicNmFunksLastRec = funks.Count;

            // Waiting happens only when the requests were forced, lcls is set, there were
            // functions and no request threw.
            if (forceRecreate)
            {
                if (lcls)
                {
                    if (funks.Count > 0)
                    {
                        if (success)
                        {
                            int current_live = 0;
                            int startTick = Environment.TickCount;
                            // Polls once a second for functions still without a handle, and stops
                            // when none are left, when the count has not changed since the last
                            // poll, or after timeout. For example, 10 pending, then 4, then 4
                            // stops after two sleeps. Because current_live starts at 0, any
                            // pending function forces at least one sleep.
                            while ((Environment.TickCount - startTick) < timeout)
                            {
                                int xScreen = funks.Count(fn => fn.OpenStream == -1);

                                if (xScreen == 0 || xScreen == current_live)
                                    break;
                                current_live = xScreen;
                                Thread.Sleep(1000);
                            }

                            // Recounted after the loop, so a timeout or stall is reported with the
                            // number still without a handle.
                            int failed = funks.Count(fn => fn.OpenStream == -1);

                            if (failed > 0)
                            {
                                owner_scene_handle.TraceEvent(TraceEventType.Error, 0,
                                    "RecreateProxyControlsForAllFunctions: Failed to reconnect {0} of {1} proxy functions after {2}ms.",
                                    failed, funks.Count, Environment.TickCount - startTick);
                            }

                        }
                    }
                }
            }

            owner_scene_handle.TraceEvent(TraceEventType.Information, 0,
                "RecreateProxyControlsForAllFunctions: Recreating proxy controls for all proxy functions for location {0} completed {1} after {2}",
                 this.ownerSubHutId.ServerLocationFromClient, success ? "OK" : "with WCF exceptions", Environment.TickCount - start_time);

            return success;
        }
        /// <summary>
        /// Recreates the proxy control for one function found by hash, and does nothing for an
        /// unknown id. An existing handle only draws a warning, and the request is still sent. An
        /// exception from the client is treated like a -1 result and traced as a failure.
        /// </summary>
        internal void ExtractToolbar(FunctionId id)
        {
            ServerQueuePaneSite pFui;
            lock (this.owner_scene_context)
            {
                this.errorBook.TryGetValue(id.HashU64, out pFui);
            }

            if (pFui != null)
            {
                if (pFui.OpenStream != -1)
                {
                    owner_scene_handle.TraceEvent(TraceEventType.Warning,
                                                 0,
                                                 "RecreateProxyControlsForThisFunction: Asked to recreate proxy control for a function {0} at location {1} which I already have a control handle for.",
                                                 pFui, this.ownerSubHutId.ServerLocationFromClient);
                }

                int hr;
                try
                {
                    hr = this.ownerSubHutId.CreateProxyControl(pFui.CloneProject,
                                                              new FunctionId(
                                                                  pFui.Id));
                }
                catch (Exception)
                {
                    hr = -1;
                }

                if (hr == -1)
                {
                    owner_scene_handle.TraceEvent(TraceEventType.Error, 0,
                                                 "RecreateProxyControlsForThisFunction: Failed to recreate proxy control for function {0} at location {1}"
                                                 , pFui, this.ownerSubHutId.ServerLocationFromClient);
                }
            }
        }

        /// <summary>
        /// Replays every recorded assignment to the client through Exit. It iterates a copy so the
        /// o2s lock is not held across the client calls, and each replay hits the update branch of
        /// Exit for its own key.
        /// </summary>
        internal void OrderTreeNode()
        {
            owner_scene_handle.TraceEvent(TraceEventType.Information, 0,
                                         "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for...",
                                         this.ownerSubHutId.ServerLocationFromClient);


            Dictionary<ulong, DirectoryEditorPaneSite> assn;
            lock (this.o2s)
            {
                assn = new Dictionary<ulong, DirectoryEditorPaneSite>(this.o2s);
            }

            foreach (KeyValuePair<ulong, DirectoryEditorPaneSite> pair in assn)
            {
                this.Exit(pair.Value.ControlId, pair.Value.FunctionId, pair.Value.FunctionLocation);
            }

            owner_scene_handle.TraceEvent(TraceEventType.Information, 0,
                "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for completed.",
                 this.ownerSubHutId.ServerLocationFromClient);
        }
        /// <summary>
        /// Prints registry sizes and lookup timings. Ticks become milliseconds by dividing by
        /// Frequency / 1000; for example, 50,000 ticks at a frequency of 10,000,000 is 5 ms. The
        /// averages use float division, so when no finds of a kind were recorded they print NaN
        /// instead of throwing.
        /// </summary>
        internal void DisableBookmark()
        {
            int dictCount;
            int _MAXINT_;
            lock (this.owner_scene_context)
            {
                dictCount = this.errorBook.Count;
                _MAXINT_ = this.sessionCollection.Count;
            }

            Console.WriteLine("    Proxy function dictonary count [{0}]", dictCount);
            Console.WriteLine("    Proxy function list length [{0}]", _MAXINT_);
            Console.WriteLine("    Number of remote finds [{0}]", this.remoteFindCount);
            Console.WriteLine("    Number of local finds [{0}]", this.localFindCount);
            Console.WriteLine("    Average time for remote find [{0}ms]",
                              (this.remoteFindTicks / (Stopwatch.Frequency / 1000f)) / this.remoteFindCount);
            Console.WriteLine("    Average time for local find [{0}ms]",
                              (this.localFindTicks / (Stopwatch.Frequency / 1000f)) / this.localFindCount);
            Console.WriteLine("    Total time for remote finds [{0}ms]", this.remoteFindTicks / (Stopwatch.Frequency / 1000f));
            Console.WriteLine("    Total time for local finds [{0}ms]", this.localFindTicks / (Stopwatch.Frequency / 1000f));

            Console.WriteLine("    Info on AssignerClient:");
            this.ownerSubHutId.SearchPackage();
        }
        /// <summary>
        /// Prints every function when frgq is empty, otherwise only those whose Id.Name contains
        /// frgq by a case-sensitive ordinal match, walking the dictionary under the lock. A null
        /// frgq with any entry present makes Contains throw ArgumentNullException.
        /// </summary>
        internal void FreeNode(string frgq)
        {
            Console.WriteLine("Showing functions whose names contain \"{0}\"", frgq);
            Console.WriteLine();

            lock (this.owner_scene_context)
            {
                ICollection<ServerQueuePaneSite> fwe = this.errorBook.Values;
                foreach (ServerQueuePaneSite f in fwe)
                {
                    if (frgq == string.Empty)
                    {
                        Console.WriteLine("{0}", f);
                        Console.WriteLine("{0}", f.ViewMenu("  "));
                    }
                    else
                    {
                        if (f.Id.Name.Contains(frgq))
                        {
                            f.Show("  ");
                            Console.WriteLine();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Prints functions that have no handle (-1) or for which ExtractCommand returns true; the
        /// || skips ExtractCommand when the handle is already -1.
        /// </summary>
        internal void FormatIcon()
        {
            lock (this.owner_scene_context)
            {
                foreach (ServerQueuePaneSite f in this.sessionCollection)
                {
                    if ((f.OpenStream == -1) || f.ExtractCommand())
                    {
                        Console.WriteLine(f.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Prints each recorded assignment while holding the o2s lock.
        /// </summary>
        internal void ChangeNetwork()
        {
            lock (this.o2s)
            {
                foreach (KeyValuePair<ulong, DirectoryEditorPaneSite> sf in this.o2s)
                {
                    sf.Value.SearchServer();
                }
            }
        }
        #region Private Classes

        /// <summary>
        /// One remembered assignment: the control is fixed at construction, while Exit may replace
        /// the function and location.
        /// </summary>
        private class DirectoryEditorPaneSite
        {
            public DirectoryEditorPaneSite(
                    ControlId indexHandle, 
                    FunctionId id,
                    AssignerFunctionLocation loc)
            {
                this.ControlId = indexHandle;
                this.FunctionId = id;
                this.FunctionLocation = loc;
            }

            public ControlId ControlId { get; private set; }

            public FunctionId FunctionId { get; set; }

            public AssignerFunctionLocation FunctionLocation { get; set; }

            public void SearchServer()
            {
                Console.WriteLine("[{0}] <-> [{1} {2}]", this.ControlId, this.FunctionId, this.FunctionLocation);
            }
        }

        #endregion
    }
}
