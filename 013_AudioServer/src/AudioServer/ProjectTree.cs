/*
 * Keeps mix-minus crosspoints in step with an auto mix minus remove switch on one processing
 * block. While the switch is on and the block's path is in use, the block tracks which dry
 * channels and dry masters route into it and which mix minuses it routes to, and route-change
 * events update both sets. After each change ExitDomain rewrites the affected crosspoints on the
 * sources' routing blocks, asking every active block in the shared registry whether it joins that
 * source to that mix minus. Turning on runs AddAction, subscribe, SearchNetwork, then a full
 * ExitDomain sweep; turning off unsubscribes and sweeps again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class ProjectTree : ProcessingBlock
    {
        /// <summary>
        /// Holds, per source regularity, the regulars whose route into this block is on. Only
        /// PerDryChan and PerDryMaster keys exist, so a lookup for any other regularity fails.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, HashSet<int>> managerInitialized;
        /// <summary>
        /// Holds the PerMixMinus regulars this block routes to. Both sets are read and written only
        /// under nameHandle.
        /// </summary>
        private readonly HashSet<int>                                 reasonHeader;
        private static readonly   SeverityTraceSource                 sessionPosition = new SeverityTraceSource("AutoMixMinusRemoveBlock", SourceLevels.Information);
        private readonly          object                              nameHandle;
        private readonly          MethodScope                         syncObjectPosition;
        /// <summary>
        /// True while removal is active. It is set only by GenerateResource, which FindStream
        /// reaches only for non-slave regularities, so a slave block never becomes active.
        /// </summary>
        private                   bool                                queryEnabled;
        /// <summary>
        /// This path's bus routing block; it stays null for slave regularities.
        /// </summary>
        private readonly          DirectoryContext                    firstVariable;
        private readonly          Path                                namesInitialized;

        public ProjectTree(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength, Path activeKeywords)
            : base(nameToken, reasonCount, syncObjectLength, LedColourType.NotSet, false, false)
        {
            managerInitialized = new Dictionary<AssignerRegularity, HashSet<int>>
                                 {
                                     {AssignerRegularity.PerDryChan, new HashSet<int>()},
                                     {AssignerRegularity.PerDryMaster, new HashSet<int>()}
                                 };
            reasonHeader = new HashSet<int>();
            nameHandle = new object();

            namesInitialized = activeKeywords;

            if (!nameToken.IsSlaveRegularity())
            {
                firstVariable = activeKeywords.GetProcessingBlock(Path.ProcessingBlockType.BusRoutingBlock) as DirectoryContext;
                PriroraAssert.Assert(firstVariable != null);
            }

            // queryEnabled still holds its default false here, so the switch starts off.
            StoreFunction(syncObjectPosition =
                          new MethodScope("AutoMixMinusRemove",
                                          nameToken, reasonCount, 0,
                                          this, queryEnabled));
            // Registers the block in the static registry that ExitDomain searches for active
            // blocks.
            currentId.Add(this);

            // Changes in path usage re-run the enable/disable decision through CloseResource.
            namesInitialized.InUseChanged += CloseResource;
        }

        /// <summary>
        /// Every constructed block, shared by all instances.
        /// </summary>
        private static readonly List<ProjectTree> currentId = new List<ProjectTree>();

        /// <summary>
        /// Applies the switch: on enables only if the path is in use, and off always disables. When
        /// the switch is on but the path is not in use, nothing happens until CloseResource sees
        /// the path come into use and calls back here. Slave regularities are ignored entirely.
        /// </summary>
        public void FindStream()
        {
            if (!Regularity.IsSlaveRegularity())
            {
                var     newVariable = syncObjectPosition.CurrentBoolValue.BoolValue;
                
                if (newVariable)
                {
                    if (namesInitialized.InUse)
                        GenerateResource();
                }
                else
                    PublishDatabase();
                
                // Logged at Verbose in development mode and at Information otherwise.
                sessionPosition.TraceEvent(ProcessUtil.IsInDevelopmentMode ? TraceEventType.Verbose : TraceEventType.Information,
                                            0,
                                            "Set {0} {1} Auto Mix Minus Remove to {2}.",
                                            Regularity, Regular, newVariable);
            }
        }

        /// <summary>
        /// Handles the path's InUseChanged event. An active block whose path leaves use is
        /// disabled, and an inactive block whose path enters use re-runs FindStream, which enables
        /// it only if the switch is on.
        /// </summary>
        private void CloseResource(object nameToken, EventArgs reasonCount)
        {
            if (queryEnabled)
            {
                if (!namesInitialized.InUse)
                    PublishDatabase();
            }
            else
            {
                if (namesInitialized.InUse)
                    FindStream();
            }
        }

        /// <summary>
        /// Route-change handler, subscribed only while active. A route into this block from a dry
        /// channel or dry master updates that source's set, and a route from this block to a mix
        /// minus updates reasonHeader. The other set is copied inside the lock and ExitDomain runs
        /// after the lock is released, so only the pairs touched by this change are rewritten.
        /// </summary>
        private void GenerateActivity(object nameToken, ComponentHelper.ReferenceSerializer reasonCount)
        {
            if (queryEnabled)
            {
                int[] d = null;
                Tuple<AssignerRegularity, int>[] e = null;
                lock (nameHandle)
                {
                    // Example: with reasonHeader {1, 2}, turning on PerDryChan 3 into this block
                    // adds 3 and yields calls for (PerDryChan, 3, 1) and (PerDryChan, 3, 2).
                    if (reasonCount.DestRegularity == Regularity &&
                        reasonCount.DestRegular == Regular)
                    {
                        // Sources of any other regularity leave d null, so no crosspoint is
                        // touched.
                        if (managerInitialized.TryGetValue(reasonCount.SourceRegularity, out var                                                                                      set))
                        {
                            if (reasonCount.RouteState)
                                set.Add(reasonCount.SourceRegular);
                            else
                                set.Remove(reasonCount.SourceRegular);

                            d = reasonHeader.ToArray();
                        }
                    }
                    else if (reasonCount.SourceRegularity == Regularity &&
                             reasonCount.SourceRegular == Regular &&
                             reasonCount.DestRegularity == AssignerRegularity.PerMixMinus)
                    {
                        if (reasonCount.RouteState)
                            reasonHeader.Add(reasonCount.DestRegular);
                        else
                            reasonHeader.Remove(reasonCount.DestRegular);

                        // Flattens every tracked source into (regularity, regular) pairs, and each
                        // pair is then rewritten against the changed mix minus.
                        e = managerInitialized.SelectMany(pair => pair.Value.Select(regular => new Tuple<AssignerRegularity, int>(pair.Key, regular))).ToArray();
                    }
                }

                if (d != null)
                    foreach (int i in d)
                        ExitDomain(reasonCount.SourceRegularity, reasonCount.SourceRegular, i);
                if (e != null)
                    foreach (Tuple<AssignerRegularity, int> tuple in e)
                        ExitDomain(tuple.Item1, tuple.Item2, reasonCount.DestRegular);
            }
        }

        /// <summary>
        /// Returns true only when this block is active, the given source routes into it, and it
        /// routes to the given mix minus. An untracked regularity gives false.
        /// </summary>
        public bool IncreaseStream(AssignerRegularity nameToken, int reasonCount, int syncObjectLength)
        {
            bool returnValue = false;

            if (queryEnabled)
            {
                lock (nameHandle)
                {
                    if (managerInitialized.TryGetValue(nameToken, out var            set) &&
                        set.Contains(reasonCount) &&
                        reasonHeader.Contains(syncObjectLength)) returnValue = true;
                }
            }

            return returnValue;
        }

        public bool OpenOptions() { return queryEnabled; }

        /// <summary>
        /// AspectManager, FunctionHelper and DriveSite only carry the current loop values of
        /// ExitDomain, and DriveSite.CheckComponent serves as the predicate passed to Any.
        /// </summary>
        private sealed class AspectManager
        {
            public AssignerRegularity nameToken;
        }

        private sealed class FunctionHelper
        {
            public int                nameToken;
            public AspectManager reasonCount;
        }

        /// <summary>
        /// Rewrites the PerMixMinus crosspoints on source routing blocks. Omitted arguments widen
        /// the sweep: no mix minus means all PerMixMinus regulars, and no source means both tracked
        /// regularities with all their regulars. For each source and mix minus, the crosspoint gets
        /// false and true when any active block joins them, and null for both otherwise. A missing
        /// path or routing block is traced and skipped.
        /// </summary>
        private void ExitDomain(AssignerRegularity? nameToken = null, int? reasonCount = null, int? syncObjectLength = null )
        {
            // A regular without its regularity, or the reverse, is rejected; the full sweep passes
            // neither.
            PriroraAssert.Assert(nameToken.HasValue == reasonCount.HasValue);
            // The snapshot of active blocks is taken once, so the caller's own queryEnabled must
            // already be set. GenerateResource sets it before calling and PublishDatabase clears
            // it, which drops this block's contributions.
            var aspectProvider = currentId.Where(nameToken1 => nameToken1.OpenOptions()).ToArray();

            IEnumerable<int> fd = syncObjectLength.HasValue? new [] {syncObjectLength.Value} : 
                                                              AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerMixMinus);

            // Every instance has the same two keys, so using this instance's dictionary covers all
            // blocks.
            var fe = nameToken.HasValue? new [] {nameToken.Value} : managerInitialized.Keys.ToArray();
            
            foreach (var value5 in fe)
            {
                
                var e = new AspectManager {nameToken = value5};
                

                IEnumerable<int> fa;

                if (reasonCount.HasValue)
                    fa = new[] {reasonCount.Value};
                else
                    fa = e.nameToken.AllRegulars();
                
                foreach (var i4 in fa)
                {
                    var a = new FunctionHelper {reasonCount = e, nameToken = i4};
                    
                    var path = DiskLoader.IncreaseProject.FindPath(a.reasonCount.nameToken, a.nameToken);

                    if (path == null)
                        sessionPosition.TraceEvent(TraceEventType.Error,
                                                    0,
                                                    "UpdateMixMinusRemove Failed to find Path for {0} {1}.",
                                                    a.reasonCount.nameToken,
                                                    a.nameToken);
                    else
                    {
                        if (!(path.GetProcessingBlock(Path.ProcessingBlockType.BusRoutingBlock) is DirectoryContext value6))
                            sessionPosition.TraceEvent(TraceEventType.Error,
                                                        0,
                                                        "UpdateMixMinusRemove Failed to find routing block for {0} {1}.",
                                                        a.reasonCount.nameToken,
                                                        a.nameToken);
                        else
                        {
                            DirectoryContext value = value6;
                            foreach (var i in fd)
                            {
                                var  c = new DriveSite
                                {
                                    reasonCount = a,
                                    nameToken    = i
                                };
                                var anyAllowed = aspectProvider.Any(c.CheckComponent);
                                // Example: if block A has PerDryChan 3 in its set and mix minus 1
                                // in reasonHeader, CheckComponent on A is true for (PerDryChan, 3,
                                // 1), so that crosspoint gets false and true rather than null.
                                value.CloseAction(AssignerRegularity.PerMixMinus, c.nameToken, anyAllowed? false: (bool?)null, anyAllowed? true: (bool?)null);
                            }
                        }
                    }
                }
            }
        }

        private sealed class DriveSite
        {
            public int                nameToken;
            public FunctionHelper reasonCount;

            internal bool CheckComponent(ProjectTree nameToken)
            {
                return nameToken.IncreaseStream(reasonCount.reasonCount.nameToken, reasonCount.nameToken, this.nameToken);
            }
        }

        /// <summary>
        /// Rebuilds both sets from the live routing under the lock. A source is recorded only when
        /// its path is in use and its routing block reports the crosspoint into this block as on; a
        /// null answer is traced and left out. Mix minuses come from this block's own routing
        /// block, and they stay empty for slave regularities, where that block is null.
        /// </summary>
        private void SearchNetwork()
        {
            lock (nameHandle)
            {
                foreach (var value in managerInitialized)
                {
                    var                 key      = value.Key;
                    var set      = value.Value;
                    // Clearing first drops entries left from before the block was last disabled,
                    // since PublishDatabase leaves the sets untouched.
                    set.Clear();
                    foreach (var key1 in key.AllRegulars())
                    {
                        var path = DiskLoader.IncreaseProject.FindPath(key, key1);

                        if (path == null)
                            sessionPosition.TraceEvent(TraceEventType.Error, 0,
                                                        "SetStoredCrosspoints failed to find Path for {0} {1}.", key,
                                                        key1);
                        else if (path.InUse)
                        {
                            var routing = path.GetProcessingBlock(Path.ProcessingBlockType.BusRoutingBlock) as
                                              DirectoryContext;

                            if (routing == null)
                                sessionPosition.TraceEvent(TraceEventType.Error, 0,
                                                            "SetStoredCrosspoints failed to find Routing Block for {0} {1}.",
                                                            key,
                                                            key1);
                            else
                            {
                                var obj = routing.FreeDialog(Regularity, Regular);
                                
                                if (!obj.HasValue)
                                    sessionPosition.TraceEvent(TraceEventType.Error, 0,
                                                                "SetStoredCrosspoints failed to find crosspoint from {0} {1} to {2} {3}.",
                                                                key, key1, Regularity, Regular);
                                else if (obj.Value) set.Add(key1);
                            }
                        }
                    }
                }

                reasonHeader.Clear();

                if (firstVariable != null)
                {
                    foreach (var key in AssignerRegularity.PerMixMinus.AllRegulars())
                    {
                        var num = firstVariable.FreeDialog(AssignerRegularity.PerMixMinus, key);

                        if (!num.HasValue)
                            sessionPosition.TraceEvent(TraceEventType.Error, 0,
                                                        "SetStoredCrosspoints failed to find crosspoint from {0} {1} to N-1 {2}.",
                                                        Regularity, Regular, key);
                        else if (num.Value) reasonHeader.Add(key);
                    }
                }
            }
        }

        /// <summary>
        /// Asks this block's routing block to route to every mix minus whose path is in use; a
        /// false return is only traced. Requires a non-slave regularity, since firstVariable is
        /// null otherwise.
        /// </summary>
        private void AddAction()
        {
            PriroraAssert.Assert(firstVariable != null);

            foreach (var num in AssignerRegularity.PerMixMinus.AllRegulars())
            {
                var path = DiskLoader.IncreaseProject.FindPath(AssignerRegularity.PerMixMinus, num);
                if (path == null)
                    sessionPosition.TraceEvent(TraceEventType.Error, 0, "Failed to find path for Mix Minus {0}.", num);
                else if (path.InUse)
                {
                    if (!firstVariable.DisposeWindow(AssignerRegularity.PerMixMinus, num, true))
                        sessionPosition.TraceEvent(TraceEventType.Error, 0,
                                                    "Failed to make route from {0} {1} to Mix Minus {2}.", Regularity,
                                                    Regular,
                                                    num);
                }
            }
        }

        /// <summary>
        /// Enables removal once; a second call while active does nothing.
        /// </summary>
        private void GenerateResource()
        {
            PriroraAssert.Assert(!Regularity.IsSlaveRegularity());

            if (!queryEnabled)
            {
                // Setting the flag first makes this block count as active for the ExitDomain sweep
                // below. It also lets GenerateActivity act on changes from the moment it is
                // subscribed.
                queryEnabled = true;

                AddAction();
                // Subscribing before SearchNetwork means route changes raised during the rebuild
                // also reach GenerateActivity.
                ComponentHelper.currentCategory += GenerateActivity;
                SearchNetwork();
                // Runs a full sweep over every tracked source and mix minus, now including this
                // block's rebuilt sets.
                ExitDomain();
            }
        }

        /// <summary>
        /// Disables removal once. The flag is cleared before the sweep so ExitDomain no longer
        /// counts this block, and the sets stay as they were until the next SearchNetwork.
        /// </summary>
        private void PublishDatabase()
        {
            PriroraAssert.Assert(!Regularity.IsSlaveRegularity());

            if (queryEnabled)
            {
                queryEnabled = false;
                ComponentHelper.currentCategory -= GenerateActivity;
                
                ExitDomain();
            }
        }
    }
}
