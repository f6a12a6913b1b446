/*
 * Keeps a two-way record of routes from DSP sources to destinations and keeps each destination fed
 * with its source's current output slot. SortVector resolves both addresses, reads the source's
 * slot and hands off to MakeRoute, which writes the slot into the destination and updates both
 * maps under the write lock; ClearPlugin and UnmakeRoute undo this for one destination leg.
 * ShowDevice subscribes each source to slot changes, and OnOutputSlotChanged writes the new slot
 * into every routed destination. SaveStub and ReplaceToolbar drop a departing source or
 * destination from both maps so neither map still points at it.
 */
namespace DspIO
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.CmdInterp;
    using global::PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    using Utils;

    using RouteMap = System.Collections.Generic.Dictionary<int, RoutingEngine.SymbolEventArgsAspectToken<RoutingEngine.ToolboxDesignerAspectToken<CommandDictionary>>>;
    using DspMap = System.Collections.Generic.Dictionary<int, RoutingEngine.ToolboxDesignerAspectToken<TreeNodeQueue>>;

    public sealed class IconService : DriveProviderAspectToken<TreeNodeQueue, CommandDictionary>
    {
        /// <summary>
        /// Maps each destination, per destination leg, to the source and source leg that feed it,
        /// so a destination leg has at most one source.
        /// </summary>
        private readonly PluginDictionaryAspectToken<CommandDictionary, ToolboxDesignerAspectToken<TreeNodeQueue>> destSources =
            new PluginDictionaryAspectToken<CommandDictionary, ToolboxDesignerAspectToken<TreeNodeQueue>>();

        /// <summary>
        /// Maps each source, per source leg, to the set of destination legs it feeds; it is the
        /// inverse of destSources, and the two must be updated together.
        /// </summary>
        private readonly PluginDictionaryAspectToken<TreeNodeQueue, SymbolEventArgsAspectToken<ToolboxDesignerAspectToken<CommandDictionary>>> sourceRoutes =
            new PluginDictionaryAspectToken<TreeNodeQueue, SymbolEventArgsAspectToken<ToolboxDesignerAspectToken<CommandDictionary>>>();

        public IconService(GroupToken group)
            : base(group, Signals.AudioInput)
        {
        }

        /// <summary>
        /// Shared by every instance and handed to the base through UncheckRegistry.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("Routing.DspSignalRouter", true);
        protected override SeverityTraceSource UncheckRegistry
        {
            get { return trace; }
        }

        protected override void ShowDevice(TreeNodeQueue source)
        {
            base.ShowDevice(source);
            // Without this subscription, slot changes on the source would never reach the
            // destinations routed from it.
            source.variableMap += OnOutputSlotChanged;
        }

        protected override void SaveStub(TreeNodeQueue source)
        {
            base.SaveStub(source);
            // Unsubscribes before the maps are cleared so the handler stops firing for a source
            // that is no longer tracked.
            source.variableMap -= OnOutputSlotChanged;

            var routesByLeg = sourceRoutes.ReduceSelection(source);
            if (routesByLeg != null)
            {
                // Every destination leg this source feeds, across all of its legs, loses its
                // destSources entry before the source's own entry is removed.
                foreach (var route in Utils.ClientAspectToken.AttachFile(routesByLeg.SelectMany(x => x.Value)))
                {
                    destSources.BatchBuildTemplate(route.ClearFunction, route.ExtractVector);
                }
            }
            sourceRoutes.BatchBuildTemplate(source);
        }

        protected override void ReplaceToolbar(CommandDictionary dest)
        {
            base.ReplaceToolbar(dest);
            // For each leg of the departing destination, this gives the source and source leg
            // feeding it.
            var sources = destSources.ReduceSelection(dest);
            if (sources != null)
            {
                foreach (var pair in sources)
                {
                    var leg = pair.Key;
                    var dsp = pair.Value;
                    // Removes this destination leg from the feeding source's route set and stores
                    // the set back, so OnOutputSlotChanged no longer writes into it.
                    var routes = sourceRoutes.ReduceSelection(dsp.ClearFunction, dsp.ExtractVector);
                    routes.Remove(new ToolboxDesignerAspectToken<CommandDictionary>(dest, leg));
                    sourceRoutes.PublishClient(dsp.ClearFunction, dsp.ExtractVector, routes);
                }
            }

            destSources.BatchBuildTemplate(dest);
        }

        private void OnOutputSlotChanged(object sender, IconSettings args)
        {
            var dsp = sender as TreeNodeQueue;
            trace.TraceEvent(TraceEventType.Verbose, 0, "Advised that DSP source {0} [leg {1}] output slot is now {2}", dsp, args.ReduceSelection, args.PublishClient);
            // The read lock keeps MakeRoute and UnmakeRoute, which take the write lock, from
            // changing the route sets while they are walked.
            ReduceAssembly.EnterReadLock();
            try
            {
                // Only destinations routed from the leg named in the event are touched; a leg with
                // no routes gives null and nothing happens.
                var routes = sourceRoutes.ReduceSelection(dsp, args.ReduceSelection);
                if (routes != null)
                {
                    foreach (var route in routes)
                    {
                        var dest = route.ClearFunction;
                        trace.TraceEvent(TraceEventType.Verbose, 0, "Remaking route from slot {0} into {1}", args.PublishClient, route);
                        // Writes the new slot into the destination leg recorded for that route.
                        dest.ExitActivator(args.PublishClient, route.ExtractVector);
                    }
                }
            }
            finally
            {
                ReduceAssembly.ExitReadLock();
            }
        }

        /// <summary>
        /// Resolves the source address to a source and leg, reads that leg's output slot, resolves
        /// the destination, then makes the route. A missing source or an unreadable slot returns
        /// VariableXHandler; a missing destination returns InvalidDestination.
        /// </summary>
        public override PackageSetAspectToken SortVector(Address sourceAddress, Address destAddress)
        {
            int sourceLeg;
            var source = CheckForm.SortPlugin.SearchComponent(sourceAddress, out sourceLeg);
            if (source == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to recover DSP source for '{0}'.", sourceAddress);
                return PackageSetAspectToken.VariableXHandler;
            }

            int slot;
            // For a ProcessDictionary source only leg 0 succeeds here, so a route from any other
            // leg of it stops at this check.
            if (!source.LoadDatabase(out slot, sourceLeg))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to recover DSP output slot of '{0}' [leg {1}].", source, sourceLeg);
                return PackageSetAspectToken.VariableXHandler;
            }

            int destLeg;
            var dest = CheckForm.UncheckAction.SearchComponent(destAddress, out destLeg);
            if (dest == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to recover DSP dest for '{0}'.", destAddress);
                return PackageSetAspectToken.InvalidDestination;
            }

            return MakeRoute(new ToolboxDesignerAspectToken<TreeNodeQueue>(source, sourceLeg),
                             new ToolboxDesignerAspectToken<CommandDictionary>(dest, destLeg), slot);
        }

        private PackageSetAspectToken MakeRoute(ToolboxDesignerAspectToken<TreeNodeQueue> source, ToolboxDesignerAspectToken<CommandDictionary> dest, int slot)
        {
            // The write lock covers the slot write and both map updates, so readers never see a
            // half-made route.
            ReduceAssembly.EnterWriteLock();
            try
            {
                // The destination is written first; if it refuses the slot, ShellBase is returned
                // and neither map changes.
                if (!dest
                        .ClearFunction
                        .ExitActivator(slot, dest.ExtractVector))
                {
                    trace
                            .TraceEvent(TraceEventType.Error, 0,
                                        "Failed to route DSP slot {0} into '{1}'.", slot,
                                        dest);
                    return PackageSetAspectToken.ShellBase;
                }

                trace
                       .TraceEvent(TraceEventType.Information, 0,
                                   "Made DSP route from '{0}' to '{1}'.", source, dest);

                // Adds the destination to this source leg's set, creating the set on the first
                // route; the Contains check keeps a repeated route from adding a duplicate.
                var routes = sourceRoutes.ReduceSelection(source.ClearFunction, source.ExtractVector) ?? new SymbolEventArgsAspectToken<ToolboxDesignerAspectToken<CommandDictionary>>();
                if (!routes.Contains(dest))
                    routes.Add(dest);
                sourceRoutes.PublishClient(source.ClearFunction, source.ExtractVector, routes);

                // A destination leg has one source, so rerouting it must remove it from the
                // previous source's set. Example: dest D leg 0 fed by S1 leg 0, rerouted from S2
                // leg 0, leaves S1's set and is then recorded against S2. Rerouting from the same
                // source and leg skips this removal.
                var oldSource = destSources.ReduceSelection(dest.ClearFunction, dest.ExtractVector);
                if (oldSource != null && oldSource.ClearFunction != null
                    && !(oldSource.ClearFunction == source.ClearFunction && oldSource.ExtractVector == source.ExtractVector))
                {
                    var oldRoutes = sourceRoutes.ReduceSelection(oldSource.ClearFunction, oldSource.ExtractVector);
                    oldRoutes.Remove(dest);
                    sourceRoutes.PublishClient(oldSource.ClearFunction, oldSource.ExtractVector, oldRoutes);
                }
                destSources.PublishClient(dest.ClearFunction, dest.ExtractVector, source);

                return PackageSetAspectToken.PlaylistInitialized;
            }
            finally
            {
                ReduceAssembly.ExitWriteLock();
            }
        }

        public override PackageSetAspectToken ClearPlugin(Address sourceAddress, Address destAddress)
        {
            int leg;
            // The route is found from the destination side, since each destination leg has at most
            // one source.
            var dest = CheckForm.UncheckAction.SearchComponent(destAddress, out leg);
            if (dest == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to recover DSP dest for '{0}'.", destAddress);
                return PackageSetAspectToken.InvalidDestination;
            }

            return UnmakeRoute(new ToolboxDesignerAspectToken<CommandDictionary>(dest, leg));
        }

        private PackageSetAspectToken UnmakeRoute(ToolboxDesignerAspectToken<CommandDictionary> target)
        {
            var dest = target.ClearFunction;
            ReduceAssembly.EnterWriteLock();
            try
            {
                // Only legs below the destination's FindSymbol count are cleared on the device;
                // NetworkHelper reports one, so only its leg 0 is cleared. A failed clear is only
                // traced: the maps are still cleaned and PlaylistInitialized is returned either
                // way.
                if (target.ExtractVector < ((BitmapAttributeAspectToken)dest).FindSymbol() && !dest.DeployPage(target.ExtractVector))
                    trace.TraceEvent(TraceEventType.Error, 0, "Failed to clear route into '{0}'.", target);
                // The source is read before its entry is removed so the reverse entry in
                // sourceRoutes can still be found.
                var dsp = destSources.ReduceSelection(dest, target.ExtractVector);
                destSources.BatchBuildTemplate(dest, target.ExtractVector);
                if (dsp != null)
                {
                    var routes = sourceRoutes.ReduceSelection(dsp.ClearFunction, dsp.ExtractVector);
                    if (routes != null)
                    {
                        routes.Remove(target);
                        sourceRoutes.PublishClient(dsp.ClearFunction, dsp.ExtractVector, routes);
                    }
                }

                trace
                        .TraceEvent(TraceEventType.Verbose, 0,
                                    "Unmade DSP route from '{0}' to '{1}' .", dsp, target);

                return PackageSetAspectToken.PlaylistInitialized;
            }
            finally
            {
                ReduceAssembly.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns the source's route sets by leg: null when CheckForm.SortPlugin does not know the
        /// source, and an empty map when it is known but has no routes.
        /// </summary>
        public RouteMap ToggleDevice(TreeNodeQueue source)
        {
            ReduceAssembly.EnterReadLock();
            try
            {
                return
                    CheckForm.SortPlugin.SortPlugin(source)
                        ? sourceRoutes.AttachFile(source) ? sourceRoutes.ReduceSelection(source) : new RouteMap()
                    : null;
            }
            finally
            {
                ReduceAssembly.ExitReadLock();
            }
        }


        /// <summary>
        /// Follows the same rules as ToggleDevice from the destination side, giving for each leg
        /// the source that feeds it.
        /// </summary>
        public DspMap QuoteDeployment(CommandDictionary dest)
        {
            ReduceAssembly.EnterReadLock();
            try
            {
                return
                    CheckForm.UncheckAction.SortPlugin(dest)
                        ? destSources.AttachFile(dest) ? destSources.ReduceSelection(dest) : new DspMap()
                        : null;
            }
            finally
            {
                ReduceAssembly.ExitReadLock();
            }
        }

        public void ExtractToolbar(DatabaseSite site)
        {
            // The factory is built with this service, the group and the site, and the new object
            // is not kept here.
            new MenuItemFactory(this, CheckForm as GroupToken, site);
        }
    }
}
