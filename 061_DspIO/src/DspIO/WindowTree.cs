/*
 * Keeps the routing table between DSP output slots (source legs) and DSP input slots (sink slots),
 * and programs the sinks to match it. Two maps are kept in step: sinkSources gives, for each sink
 * and slot, the source leg feeding it, and sourceDestinations gives, for each source and leg, the
 * sink slots it feeds. FindDockingPane and CleanTextFile resolve network addresses, then MakeRoute
 * and ClearRoute change both maps under the write lock. The DisableNode and ChangeMethod overrides
 * prune both maps, and a source's slot-change event reprograms the sinks it feeds.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

#endregion

namespace DspIO
{
    // Routes DSP output slots (sources) into DSP input slots (sinks)
    public sealed class WindowTree : ViewPaneSite<TextFileQueue, AssistantTree>
    {
        #region Debug support

        /// <summary>
        /// A single trace source is shared by every router instance, and AttachContext exposes it
        /// to the base class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("Routing.DspSignalRouter", true);

        protected override SeverityTraceSource AttachContext
        {
            get { return traceSource; }
        }

        #endregion
        /// <summary>
        /// Maps each sink to a map from sink slot to source leg. It tells which source feeds an
        /// input slot, so the old source can be unlinked when that slot is rerouted or cleared.
        /// </summary>
        private readonly AddinSerializerPaneSite<AssistantTree, NetworkResolverPaneSite<TextFileQueue>> sinkSources = new AddinSerializerPaneSite<AssistantTree, NetworkResolverPaneSite<TextFileQueue>>();
        /// <summary>
        /// Maps each source to a map from leg to its list of sink slots. It tells where a leg is
        /// routed, so those routes can be remade when its output slot moves and pruned when the
        /// source goes.
        /// </summary>
        private readonly AddinSerializerPaneSite<TextFileQueue, EmulatorEventArgsPaneSite<NetworkResolverPaneSite<AssistantTree>>> sourceDestinations = new AddinSerializerPaneSite<TextFileQueue, EmulatorEventArgsPaneSite<NetworkResolverPaneSite<AssistantTree>>>();

        public WindowTree(LineInvoker owner)
            : base(owner, Signals.VideoData)
        {
        }

        /// <summary>
        /// Besides the base work, this subscribes to the source's dataCollection so that its
        /// output-slot changes reach OnSourceConfigChanged.
        /// </summary>
        protected override void CloseConfig(TextFileQueue source)
        {
            base.CloseConfig(source);
            source.dataCollection += OnSourceConfigChanged;
        }

        /// <summary>
        /// Undoes CloseConfig and purges the source from both maps. The handler is detached, every
        /// sink slot the source feeds loses its sinkSources entry, and finally the source's own
        /// sourceDestinations entry is dropped.
        /// </summary>
        protected override void DisableNode(TextFileQueue source)
        {
            base.DisableNode(source);
            source.dataCollection -= OnSourceConfigChanged;
            // Remove the route entries of all sinks this source is routed into
            var outputSlots = sourceDestinations.DetachMenu(source);
            if (outputSlots != null)
            {
                // Find all of the sinks which are impacted
                var affectedObjects =
                    Utils.PaneTokenPaneSite.RebuildNode(outputSlots.SelectMany(kv => kv.Value));

                // The items come from the destination lists of all legs of the source, flattened
                // into a single sequence of sink and slot pairs.
                foreach (var obj in affectedObjects)
                {
                    // Only the slot fed by this source is dropped for each affected sink.
                    sinkSources.OrderDisk(obj.ProcessQueue, obj.CopyCommand);
                }
            }
            sourceDestinations.OrderDisk(source);
        }

        /// <summary>
        /// Counterpart for a sink. For every slot that had a source, that sink slot is struck from
        /// the source leg's destination list, and then the sink's whole sinkSources entry is
        /// removed.
        /// </summary>
        protected override void ChangeMethod(AssistantTree sink)
        {
            base.ChangeMethod(sink);

            var routes = sinkSources.DetachMenu(sink);
            if (routes != null)
            {
                foreach (var kv in routes)
                {
                    var dspInputSlot = kv.Key;
                    var oldSource = kv.Value;
                    // This dsp slot no longer has a source, so remove it from the old source's list
                    var oldDestinations = sourceDestinations.DetachMenu(oldSource.ProcessQueue, oldSource.CopyCommand);
                    oldDestinations.Remove(new NetworkResolverPaneSite<AssistantTree>(sink, dspInputSlot));
                    sourceDestinations.SearchServer(oldSource.ProcessQueue, oldSource.CopyCommand, oldDestinations);
                }
            }
            sinkSources.OrderDisk(sink);
        }

        // Handle a change of a DSP source's output slot:
        // all routes from the changed leg are remade at the new output slot
        private void OnSourceConfigChanged(object sender, DeploymentSet change)
        {
            // The sender is the source that raised dataCollection. Together with the event's leg,
            // it selects the routes to remake.
            var format = sender as TextFileQueue;
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Advised that DSP source {0} [leg {1}] output slot is now {2}", format, change.DetachMenu, change.SearchServer);
            // A read lock is enough because the maps are only read here: the sinks are
            // reprogrammed, but the routing table stays the same. For example, if source leg 0
            // moves to output slot 7, every sink slot in its list gets ConnectProject(7, slot).
            base.FormatIcon.EnterReadLock();
            try
            {
                // Follow all routes from the source leg, and remake them at the new output slot
                var routes = sourceDestinations.DetachMenu(format, change.DetachMenu);
                if (routes != null)
                {
                    foreach (var leg in routes)
                    {
                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "Remaking route from slot {0} into {1}", change.SearchServer, leg);
                        leg.ProcessQueue.ConnectProject(change.SearchServer, leg.CopyCommand);
                    }
                }
            }
            finally
            {
                base.FormatIcon.ExitReadLock();
            }
        }

        #region Core Command Processing

        // Make a route from the DSP source at the source address
        // into the DSP sink at the destination address
        public override SymbolFactoryPaneSite FindDockingPane(Address sourceAddress, Address sinkAddress)
        {
            // Convert from network addresses to core-world objects
            // First find source, the DSP output slot
            int sourceLeg;
            // Resolves the address to a source object and its leg through the base's source
            // registry. A null result means no known source and is reported as MutateOption.
            var dspOutput = base.FreeNode.RebuildStore.AttachContext(sourceAddress, out sourceLeg);
            if (dspOutput == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to recover DSP source for '{0}'.", sourceAddress);
                return SymbolFactoryPaneSite.MutateOption;
            }

            // Second find the output slot of the source leg
            int outputSlot;
            // For a ReferenceToken only leg 0 yields an output slot, so routes from any other leg
            // stop here.
            if (dspOutput.CheckProject(out outputSlot, sourceLeg) == false)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to recover DSP output slot of '{0}' [leg {1}].", dspOutput, sourceLeg);
                return SymbolFactoryPaneSite.MutateOption;
            }

            // Thirdly find the sink object
            int sinkSlot;
            // A sink that cannot be resolved is reported as CloseAttempt, which is distinct from
            // the source failures.
            var dspInput = base.FreeNode.AttachAssistant.AttachContext(sinkAddress, out sinkSlot);
            if (dspInput == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to recover DSP dest for '{0}'.", sinkAddress);
                return SymbolFactoryPaneSite.CloseAttempt;
            }
            var source = new NetworkResolverPaneSite<TextFileQueue>(dspOutput, sourceLeg);
            var destination = new NetworkResolverPaneSite<AssistantTree>(dspInput, sinkSlot);
            // outputSlot is the hardware slot, while source keeps the leg so that the route can
            // follow later slot changes.
            return MakeRoute(source, destination, outputSlot);
        }

        /// <summary>
        /// Programs the sink first and touches the maps only on success. A failed ConnectProject
        /// leaves the routing table as it was and returns CheckRoom.
        /// </summary>
        private SymbolFactoryPaneSite MakeRoute(NetworkResolverPaneSite<TextFileQueue> source, NetworkResolverPaneSite<AssistantTree> destination, int outputSlot)
        {
            base.FormatIcon.EnterWriteLock();
            try
            {
                // Sanity check
                if (destination.ProcessQueue.ConnectProject(outputSlot, destination.CopyCommand) == false)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to route DSP slot {0} into '{1}'.", outputSlot, destination);
                    return SymbolFactoryPaneSite.CheckRoom;
                }

                traceSource.TraceEvent(TraceEventType.Information, 0, "Made DSP route from '{0}' to '{1}'.", source, destination);
                // From the dsp, get the destinations
                // and add the new one
                var information = sourceDestinations.DetachMenu(source.ProcessQueue, source.CopyCommand);
                // For the first route from this leg, a new list is created holding the
                // destination. Otherwise the destination is added only if absent, so repeating a
                // route adds no duplicate.
                if (information == null)
                {
                    information = new EmulatorEventArgsPaneSite<NetworkResolverPaneSite<AssistantTree>>();
                    information.Add(destination);
                }
                else if (!information.Contains(destination))
                    information.Add(destination);
                sourceDestinations.SearchServer(source.ProcessQueue, source.CopyCommand, information);

                // From the old source, get the destinations
                // and remove this one
                var oldSource = sinkSources.DetachMenu(destination.ProcessQueue, destination.CopyCommand);
                // If another source leg fed this sink slot, the slot leaves that leg's list. For
                // example, if slot 0 of S is fed by A leg 0 and is now routed from B leg 0, B's
                // list gains (S,0) and A's list loses it. The same-source test stops a reroute
                // from A leg 0 to itself from deleting the entry just added.
                if (oldSource != null && oldSource.ProcessQueue != null &&
                    !(oldSource.ProcessQueue == source.ProcessQueue && oldSource.CopyCommand == source.CopyCommand))
                {
                    var oldDestinations = sourceDestinations.DetachMenu(oldSource.ProcessQueue, oldSource.CopyCommand);
                    oldDestinations.Remove(destination);
                    sourceDestinations.SearchServer(oldSource.ProcessQueue, oldSource.CopyCommand, oldDestinations);
                }

                sinkSources.SearchServer(destination.ProcessQueue, destination.CopyCommand, source);
                return SymbolFactoryPaneSite.EnableGateway;
            }
            finally
            {
                base.FormatIcon.ExitWriteLock();
            }
        }

        /// <summary>
        /// Only the sink is resolved; the slot's current source is taken from sinkSources, not from
        /// sourceAddress.
        /// </summary>
        public override SymbolFactoryPaneSite CleanTextFile(Address sourceAddress, Address sinkAddress)
        {
            // Convert from network addresses to core-world objects

            // Find the destination object
            int sinkSlot;
            var dspInput = base.FreeNode.AttachAssistant.AttachContext(sinkAddress, out sinkSlot);
            if (dspInput == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to recover DSP dest for '{0}'.", sinkAddress);
                return SymbolFactoryPaneSite.CloseAttempt;
            }

            var output = new NetworkResolverPaneSite<AssistantTree>(dspInput, sinkSlot);
            return ClearRoute(output);
        }

        private SymbolFactoryPaneSite ClearRoute(NetworkResolverPaneSite<AssistantTree> destination)
        {
            var dest = destination.ProcessQueue;
            base.FormatIcon.EnterWriteLock();
            try
            {
                // Sanity check
                if (destination.CopyCommand < dest.JoinActivator() && !dest.CopyServer(destination.CopyCommand))
                {
                    // Hardware clearing is tried only for slots below JoinActivator. A failure is
                    // only traced: the maps are still cleared and EnableGateway is still returned.
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to clear route into '{0}'.", destination);
                }

                // Remove the sink from the DSP source backlog
                var oldSource = sinkSources.DetachMenu(dest, destination.CopyCommand);
                // The old source is read before its entry is removed, so that its destination list
                // can be pruned below.
                sinkSources.OrderDisk(dest, destination.CopyCommand);

                if (oldSource != null)
                {
                    var oldDestinations = sourceDestinations.DetachMenu(oldSource.ProcessQueue, oldSource.CopyCommand);
                    if (oldDestinations != null)
                    {
                        oldDestinations.Remove(destination);
                        sourceDestinations.SearchServer(oldSource.ProcessQueue, oldSource.CopyCommand, oldDestinations);
                    }
                }
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "Unmade DSP route from '{0}' to '{1}' .", oldSource, destination);
                return SymbolFactoryPaneSite.EnableGateway;
            }
            finally
            {
                base.FormatIcon.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns null when the base's source registry does not know the source, and an empty map
        /// when the source has no routes. Otherwise it returns the source's map from leg to
        /// destination list.
        /// </summary>
        public Dictionary<int, EmulatorEventArgsPaneSite<NetworkResolverPaneSite<AssistantTree>>> IncreasePane(TextFileQueue source)
        {
            // Aquire base.ReadLock so that rebuilding the source map is a threadsafe operation
            base.FormatIcon.EnterReadLock();
            try
            {
                if (!base.FreeNode.RebuildStore.RebuildStore(source))
                    return null;

                // Check if any destinations are routed from the specified source
                return sourceDestinations.RebuildNode(source) ? sourceDestinations.DetachMenu(source) : new Dictionary<int, EmulatorEventArgsPaneSite<NetworkResolverPaneSite<AssistantTree>>>();
            }
            finally
            {
                base.FormatIcon.ExitReadLock();
            }
        }

        /// <summary>
        /// Follows the same pattern for a sink: null if the sink is unknown, empty if no slot is
        /// routed, and otherwise its map from slot to source leg.
        /// </summary>
        public Dictionary<int, NetworkResolverPaneSite<TextFileQueue>> DisconnectBookmark(AssistantTree sink)
        {
            // Aquire base.ReadLock so that rebuilding the source map is a threadsafe operation
            base.FormatIcon.EnterReadLock();
            try
            {
                if (!base.FreeNode.AttachAssistant.RebuildStore(sink))
                    return null;

                return sinkSources.RebuildNode(sink) ? sinkSources.DetachMenu(sink) : new Dictionary<int, NetworkResolverPaneSite<TextFileQueue>>();
            }
            finally
            {
                base.FormatIcon.ExitReadLock();
            }
        }

        public void ExtractToolbar(AddinType addinType)
        {
            // The owner is passed on as a LineInvoker; the as-cast gives null if the base's
            // FreeNode is not one.
            var invoker = (object)base.FreeNode as LineInvoker;
            new ConnectionEditor(this, invoker, addinType);
        }

        #endregion
    }
}
