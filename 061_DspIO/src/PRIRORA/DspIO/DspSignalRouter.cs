/*
 * Singleton router that applies DSP audio routes and keeps two in-memory indexes: for each dest
 * leg, the source leg feeding it, and for each source leg, the set of dest legs it feeds.
 * MakeRoute and ClearRoute change the dest's input route and both indexes under the inherited
 * write lock. Deregistration handlers purge a vanished device from both indexes. Output-slot
 * events from a source re-push its new slot into every dest leg it feeds, so routes follow slot
 * moves. The query methods return per-leg maps under a read lock.
 */
namespace PRIRORA.DspIO
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.CmdInterp;
    using PRIRORA.DspIO.Diagnostics;
    using SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Diagnostics;
    using PRIRORA.RoutingEngine.IO;
    using Severity;
    using UtilsLib;

    /// <summary>
    ///     Manages routing of any implementations of <see cref="IDspSource" /> and <see cref="IDspDest" />.
    /// </summary>
    public sealed class DspSignalRouter : SignalRouteMonitor<IDspSource, IDspDest>
    {
        private static readonly SeverityTraceSource RouterTraceSource = new SeverityTraceSource("DspSignalRouter");
        private static readonly Lazy<DspSignalRouter> LazyInstance = new Lazy<DspSignalRouter>(() => new DspSignalRouter());
        /// <summary>
        /// Keyed by dest and then leg, with at most one feeding source leg per dest leg.
        /// </summary>
        private readonly LegRoutesDatabase<IDspDest, RoutableLeg<IDspSource>> sourceByDest = new LegRoutesDatabase<IDspDest, RoutableLeg<IDspSource>>();
        /// <summary>
        /// Reverse index in which each source leg fans out to a set of dest legs; every change here
        /// must be matched in sourceByDest.
        /// </summary>
        private readonly LegRoutesDatabase<IDspSource, CloneableHashSet<RoutableLeg<IDspDest>>> destsBySource = new LegRoutesDatabase<IDspSource, CloneableHashSet<RoutableLeg<IDspDest>>>();

        /// <summary>
        ///     Initializes a new instance of the <see cref="DspSignalRouter" /> class.
        /// </summary>
        public DspSignalRouter() : base(DspIoRegistry.Instance, RouterTraceSource)
        {
            // Constructing the command level registers the DSPIO commands with the interpreter as
            // a side effect, and the object itself is not kept.
            new DspIoCommandLevel(this);
        }

        /// <summary>
        ///     Gets the singleton instance of the <see cref="DspSignalRouter" /> class.
        /// </summary>
        public static DspSignalRouter Instance
        {
            get
            {
                return LazyInstance.Value;
            }
        }

        /// <summary>
        ///     Handle a <see cref="IDspSource" /> being registered with the monitor.
        /// </summary>
        /// <param name="dspSource">instance of a <see cref="IDspSource" /> that was registered.</param>
        protected override void HandleSourceRegistered(IDspSource dspSource)
        {
            base.HandleSourceRegistered(dspSource);

            // Subscribing here, and unsubscribing on deregistration, lets slot moves of registered
            // sources reach OnSourceOutputSlotChanged.
            dspSource.OutputSlotChanged += OnSourceOutputSlotChanged;
        }

        /// <summary>
        ///     Handle a <see cref="IDspSource" />   being de-registered with the monitor.
        /// </summary>
        /// <param name="dspSource">instance of a <see cref="IDspSource" /> that was de-registered.</param>
        protected override void HandleSourceDeregistered(IDspSource dspSource)
        {
            base.HandleSourceDeregistered(dspSource);

            dspSource.OutputSlotChanged -= OnSourceOutputSlotChanged;

            // Remove any routed links
            var routableMap = this.destsBySource.GetRouted(dspSource);
            // A null map means nothing is stored for this source, so there is nothing to unlink.
            if (routableMap != null)
            {
                // Flattens every leg's dest set into one sequence, skipping null entries.
                var routedDestinations = routableMap.Values.SelectMany(x => x).WhereNotNull();
                foreach (var dest in routedDestinations)
                {
                    // Only the routed leg is removed from sourceByDest, so legs fed by other sources stay.
                    this.sourceByDest.Remove(dest.Routable, dest.Leg);
                }
            }

            // The source's own entry is dropped only after each dest leg it fed has been unlinked.
            this.destsBySource.Remove(dspSource);
        }

        /// <summary>
        ///     Handle a <see cref="IDspDest" />   being de-registered with the monitor.
        /// </summary>
        /// <param name="dspDest">instance of a <see cref="IDspDest" />    that was de-registered.</param>
        protected override void HandleDestDeregistered(IDspDest dspDest)
        {
            base.HandleDestDeregistered(dspDest);

            var routableMap = this.sourceByDest.GetRouted(dspDest);
            if (routableMap != null)
            {
                // For each dest leg, the leg is taken out of the dest set of the source leg that
                // feeds it, and the set is stored back.
                foreach (var kvp in routableMap)
                {
                    var destLeg = kvp.Key;
                    var feedingSource = kvp.Value;

                    PriroraAssert.Assert(feedingSource.Routable != null, "feedingSource.Routable != null");
                    var destList = this.destsBySource.GetRouted(feedingSource.Routable, feedingSource.Leg);
                    // Remove uses a freshly built RoutableLeg, so it finds the stored entry only
                    // if RoutableLeg compares by routable and leg.
                    destList.Remove(new RoutableLeg<IDspDest>(dspDest, destLeg));
                    this.destsBySource.Store(feedingSource.Routable, feedingSource.Leg, destList);
                }
            }

            this.sourceByDest.Remove(dspDest);
        }

        /// <summary>
        ///     Handle output slot changes for registered <see cref="IDspSource" />.
        /// </summary>
        /// <param name="sender">instance of a <see cref="IDspSource" /> whose output slot changed.</param>
        /// <param name="e">slot change event args.</param>
        private void OnSourceOutputSlotChanged(object sender, DspSlotEventArgs e)
        {
            var dspSource = sender as IDspSource;
            PriroraAssert.Assert(dspSource != null, "dspSource != null");

            Tracing.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Advised that DSP source {0} [leg {1}] output slot is now {2}", dspSource, e.Leg, e.SlotNumber);

            // A read lock is enough because the indexes are only read here, while the dests' input
            // routes are rewritten.
            using (this.Lock.Read())
            {
                // Query the routable map updating destinations
                var destsByLeg = this.destsBySource.GetRouted(dspSource, e.Leg);
                if (destsByLeg != null)
                {
                    foreach (var kvp in destsByLeg)
                    {
                        var dspDest = kvp.Routable;
                        PriroraAssert.Assert(dspDest != null, "dspDest != null");

                        Tracing.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Remaking route from slot {0} into {1}", e.SlotNumber, kvp);
                        // For example, if source leg 0 moves to slot 12 and feeds dest legs A/0
                        // and B/0, both are rerouted to slot 12; a false result from
                        // MakeInputRoute is ignored.
                        dspDest.MakeInputRoute(e.SlotNumber, kvp.Leg);
                    }
                }
            }
        }

        internal Result MakeRoute(RoutableLeg<IDspSource> source, RoutableLeg<IDspDest> dest)
        {
            PriroraAssert.Assert(source?.Routable != null, "source?.Routable != null");
            PriroraAssert.Assert(dest?.Routable != null, "dest?.Routable != null");

            // The slot is fetched before the write lock is taken. A source that cannot report a
            // slot for this leg, such as a RoutableDspCardInput asked for leg 1, fails as
            // UnknownSource and nothing changes.
            if (!source.Routable.GetDspOutputSlot(out var slotNum, source.Leg))
            {
                Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to recover DSP output slot of {0}.", source);
                return Result.UnknownSource;
            }

            using (this.Lock.Write())
            {
                // The indexes change only after the dest accepts the route, so a rejected route
                // leaves them as they were.
                if (!dest.Routable.MakeInputRoute(slotNum, dest.Leg))
                {
                    Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to route DSP slot {0} into '{1}'.", slotNum, dest);
                    return Result.GeneralError;
                }

                Tracing.TraceSource.TraceEvent(TraceEventType.Information, 0, "Made DSP route from '{0}' to '{1}'.", source, dest);

                // get slot routable map
                var destList = this.destsBySource.GetRouted(source.Routable, source.Leg);
                if (destList == null)
                {
                    destList = new CloneableHashSet<RoutableLeg<IDspDest>>
                    {
                        dest
                    };
                }
                else if (!destList.Contains(dest))
                {
                    destList.Add(dest);
                }

                // Stored back even when the existing set was changed in place, so the database
                // always holds this source leg's set.
                this.destsBySource.Store(source.Routable, source.Leg, destList);

                var existingSource = this.sourceByDest.GetRouted(dest.Routable, dest.Leg);
                // If a different source leg fed this dest leg, the dest leg is removed from that
                // old set so it is not listed under two sources. For example, when D/0 moves from
                // S1/0 to S2/0, it is added to S2/0's set and removed from S1/0's. A repeat of the
                // same route skips this step.
                if (existingSource != null && existingSource.Routable != null
                    && !(ReferenceEquals(existingSource.Routable, source.Routable) && existingSource.Leg == source.Leg))
                {
                    var oldDestList = this.destsBySource.GetRouted(existingSource.Routable, existingSource.Leg);
                    oldDestList.Remove(dest);
                    this.destsBySource.Store(existingSource.Routable, existingSource.Leg, oldDestList);
                }

                // Overwrites the previous feeding source, keeping one source per dest leg.
                this.sourceByDest.Store(dest.Routable, dest.Leg, source);
                return Result.Ok;
            }
        }

        internal Result ClearRoute(RoutableLeg<IDspDest> dest)
        {
            PriroraAssert.Assert(dest?.Routable != null, "dest?.Routable != null");
            var dspDest = dest.Routable;

            PriroraAssert.Assert(dspDest != null, "dspDest != null");

            using (this.Lock.Write())
            {
                // A leg at or past NumLegs is not sent to the dest, but its index entries are
                // still purged below.
                if (dest.Leg < dspDest.NumLegs())
                {
                    // A failed clear is only traced: the index entries are still removed and Ok is
                    // still returned.
                    if (!dspDest.ClearInputRoute(dest.Leg))
                    {
                        Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to clear route into '{0}'.", dest);
                    }
                }

                // The feeding source is read before removal so that its dest set can be updated
                // afterwards.
                var existingSource = this.sourceByDest.GetRouted(dspDest, dest.Leg);
                this.sourceByDest.Remove(dspDest, dest.Leg);

                if (existingSource != null)
                {
                    PriroraAssert.Assert(existingSource.Routable != null);
                    var destList = this.destsBySource.GetRouted(existingSource.Routable, existingSource.Leg);
                    if (destList != null)
                    {
                        destList.Remove(dest);
                        this.destsBySource.Store(existingSource.Routable, existingSource.Leg, destList);
                    }
                }

                // existingSource is null when the leg had no recorded route, and the trace then
                // shows no source.
                Tracing.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Unmade DSP route from '{0}' to '{1}' .", existingSource, dest);
                return Result.Ok;
            }
        }

        /// <summary>
        /// Returns null for an unregistered source, an empty map for a registered source with no
        /// routes, and otherwise the per-leg map from GetRouted.
        /// </summary>
        internal Dictionary<int, CloneableHashSet<RoutableLeg<IDspDest>>> GetRoutesFromSource(IDspSource source)
        {
            using (this.Lock.Read())
            {
                if (!this.Registries.Sources.IsRegistered(source))
                {
                    return null;
                }

                return this.destsBySource.ContainsKey(source) ? this.destsBySource.GetRouted(source) : new Dictionary<int, CloneableHashSet<RoutableLeg<IDspDest>>>();
            }
        }

        /// <summary>
        /// Same contract as GetRoutesFromSource, but seen from the dest side: per dest leg, the
        /// single source leg feeding it.
        /// </summary>
        internal Dictionary<int, RoutableLeg<IDspSource>> GetRoutesIntoDest(IDspDest dest)
        {
            using (this.Lock.Read())
            {
                if (!this.Registries.Dests.IsRegistered(dest))
                {
                    return null;
                }

                return this.sourceByDest.ContainsKey(dest) ? this.sourceByDest.GetRouted(dest) : new Dictionary<int, RoutableLeg<IDspSource>>();
            }
        }
    }
}
