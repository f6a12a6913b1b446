/*
 * Defines three things: routers that answer route queries between addresses for a set of signals;
 * a generic router that keeps one monitor for each registered source and destination; and a
 * registry that picks a router by signal flags. The generic router fills its two monitor
 * dictionaries from registration events on the address maps, under a non-recursive reader-writer
 * lock, and calls virtual hooks as entries come and go. Each calculated or dropped route becomes
 * an OrderDisk call on the monitors of its destination and source. Subclasses supply the trace
 * source and both query methods.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Evaluates routes between addresses for the signals it is registered for.
    /// </summary>
    public abstract class RegistryOptionsPaneSite
    {
        /// <summary>
        /// Fixed at construction; DisableBookmark exposes it, and EditorSettingsPaneSite uses it as
        /// the registry key.
        /// </summary>
        private readonly PRIRORA.SolraLor.Signals signals;

        protected RegistryOptionsPaneSite(PRIRORA.SolraLor.Signals handledSignals)
        {
            signals = handledSignals;
        }

        public PRIRORA.SolraLor.Signals DisableBookmark
        {
            get { return signals; }
        }

        /// <summary>
        /// The trace source used for diagnostics.
        /// </summary>
        protected abstract PRIRORA.Severity.SeverityTraceSource AttachContext { get; }

        /// <param name="source">the source Address</param>
        /// <param name="destination">the destination Address</param>
        public abstract SymbolFactoryPaneSite FindDockingPane(PRIRORA.SolraLor.Address source, PRIRORA.SolraLor.Address destination);

        /// <param name="source">the source Address</param>
        /// <param name="destination">the destination Address</param>
        public abstract SymbolFactoryPaneSite CleanTextFile(PRIRORA.SolraLor.Address source, PRIRORA.SolraLor.Address destination);
    }

    /// <summary>
    /// Has no query logic of its own; it only keeps the monitor dictionaries in step with the two
    /// address maps and with route changes.
    /// </summary>
    public abstract class ViewPaneSite< TSource, TDestination> : RegistryOptionsPaneSite
        where TSource : class, MemoryPaneSite
        where TDestination : class, MemoryPaneSite
    {
        private readonly StoreSitePaneSite<TSource, TDestination> addressMaps;
        /// <summary>
        /// Guards both monitor dictionaries; the two lookups may read at the same time, while
        /// registration handlers take it exclusively. With NoRecursion, entering it again on the
        /// same thread throws LockRecursionException.
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim syncLock = new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.NoRecursion);
        /// <summary>
        /// Maps each registered destination to its monitor; a second registration of the same
        /// destination replaces the entry, because the indexer assignment overwrites.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<TDestination /* destination address */, PackageTreePaneSite<TDestination/* destination address */>> destinationMonitors = new System.Collections.Generic.Dictionary<TDestination, PackageTreePaneSite<TDestination>>();
        /// <summary>
        /// Counterpart of destinationMonitors for sources, filled and emptied by the source
        /// registration handlers.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<TSource /* source address */, PackageTreePaneSite<TSource/* source address */>> sourceMonitors = new System.Collections.Generic.Dictionary<TSource, PackageTreePaneSite<TSource>>();

        protected ViewPaneSite(StoreSitePaneSite<TSource, TDestination> maps, PRIRORA.SolraLor.Signals signals) : base(signals)
        {
            addressMaps = maps;
            // On each map, sessionPosition is handled as registration and idInstance as
            // unregistration, so RebuildStore feeds the source dictionary and AttachAssistant
            // feeds the destination one.
            addressMaps.RebuildStore.sessionPosition += OnSourceRegistered;
            addressMaps.RebuildStore.idInstance += OnSourceUnregistered;
            addressMaps.AttachAssistant.sessionPosition += OnDestinationRegistered;
            addressMaps.AttachAssistant.idInstance += OnDestinationUnregistered;
            // Route events come from one shared network component, so every instance hears every
            // route change; InvalidateRoute filters them by looking up the route's addresses in
            // this instance's maps.
            var network = PRIRORA.RoutingEngine.Router.ShowMenuItem.SelectComponent;
            network.idInstance += OnRouteCalculated;
            network.userDataAvailable += OnRouteDropped;
        }

        protected StoreSitePaneSite<TSource, TDestination> FreeNode
        {
            get { return addressMaps; }
        }

        /// <summary>
        /// Lets subclasses take the same lock as the monitor lookups and registration handlers.
        /// </summary>
        protected System.Threading.ReaderWriterLockSlim FormatIcon
        {
            get { return syncLock; }
        }

        /// <summary>
        /// Returns the destination's monitor, or null after tracing a warning when it has no entry;
        /// the read lock is released in finally, before the return.
        /// </summary>
        public PackageTreePaneSite<TDestination> ChangeNetwork(TDestination destination)
        {
            FormatIcon.EnterReadLock();
            PackageTreePaneSite<TDestination> monitor;
            try
            {
                if (!destinationMonitors.TryGetValue(destination, out monitor))
                    AttachContext.TraceEvent(TraceEventType.Warning, 0, "Failed to find monitoring object for routes into {0}.", destination);
            }
            finally
            {
                FormatIcon.ExitReadLock();
            }
            return monitor;
        }

        /// <summary>
        /// Source counterpart of ChangeNetwork, with the same null result and warning when nothing
        /// is registered.
        /// </summary>
        public PackageTreePaneSite<TSource> CleanTeltanex(TSource source)
        {
            FormatIcon.EnterReadLock();
            PackageTreePaneSite<TSource> monitor;
            try
            {
                if (!sourceMonitors.TryGetValue(source, out monitor))
                    AttachContext.TraceEvent(TraceEventType.Warning, 0, "Failed to find monitoring object for routes from {0}.", source);
            }
            finally
            {
                FormatIcon.ExitReadLock();
            }
            return monitor;
        }
// INFO: default implementations are no-ops

#region Address Monitoring

#region Virtuals

        protected virtual void CloseConfig(TSource source)
        {
        }

        protected virtual void DisableNode(TSource source)
        {
        }

#endregion

        /// <summary>
        /// Builds a new StreamAttributePaneSite from the item's DetachMenu and SearchServer, then
        /// wraps it in a new monitor keyed by that source.
        /// </summary>
        private void OnSourceRegistered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<StreamAttributePaneSite<TSource>> e)
        {
            var source = e.Item.DetachMenu;
            // Built before the write lock is taken, so readers are blocked only for the dictionary
            // store and the hook.
            var entry = new StreamAttributePaneSite<TSource>(source, e.Item.SearchServer);
            FormatIcon.EnterWriteLock();
            try
            {
                sourceMonitors[source] = new PackageTreePaneSite<TSource>(entry);
                // The virtual hook runs while the write lock is held; the lock has no recursion,
                // so an override that calls CleanTeltanex or ChangeNetwork would throw.
                CloseConfig(source);
            }
            finally
            {
                FormatIcon.ExitWriteLock();
            }
        }

        private void OnSourceUnregistered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<StreamAttributePaneSite<TSource>> e)
        {
            var source = e.Item.DetachMenu;
            FormatIcon.EnterWriteLock();
            try
            {
                // Removing a source that has no entry does nothing, since Dictionary.Remove then
                // returns false; the DisableNode hook is still called.
                sourceMonitors.Remove(source);
                DisableNode(source);
            }
            finally
            {
                FormatIcon.ExitWriteLock();
            }
        }

#endregion

#region Endpoint Monitoring

#region Virtuals

        protected virtual void UnregisterProcess(TDestination destination)
        {
        }

        protected virtual void ChangeMethod(TDestination destination)
        {
        }

#endregion

        private void OnDestinationRegistered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<StreamAttributePaneSite<TDestination>> e)
        {
            var destination = e.Item.DetachMenu;
            var entry = new StreamAttributePaneSite<TDestination>(destination, e.Item.SearchServer);
            FormatIcon.EnterWriteLock();
            try
            {
                // As with sources, re-registering a destination replaces its monitor, and
                // UnregisterProcess runs under the write lock.
                destinationMonitors[destination] = new PackageTreePaneSite<TDestination>(entry);
                UnregisterProcess(destination);
            }
            finally
            {
                FormatIcon.ExitWriteLock();
            }
        }

        private void OnDestinationUnregistered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<StreamAttributePaneSite<TDestination>> e)
        {
            var destination = e.Item.DetachMenu;
            FormatIcon.EnterWriteLock();
            try
            {
                // The ChangeMethod hook is called whether or not an entry was actually removed.
                destinationMonitors.Remove(destination);
                ChangeMethod(destination);
            }
            finally
            {
                FormatIcon.ExitWriteLock();
            }
        }

#endregion

        /// <summary>
        /// Each end of the route is handled on its own: it gets OrderDisk only if its address is
        /// found in the matching map and a monitor exists for it. The two lookups take the read
        /// lock separately, so a registration can happen between them.
        /// </summary>
        private void InvalidateRoute(PRIRORA.RoutingEngine.Route route)
        {
            int index;
            // A null result means the route's destination address is not in the destination map,
            // so that end is skipped.
            var destination = addressMaps.AttachAssistant.AttachContext(route.Destination.Address, out index);
            if (destination != null)
            {
                var destinationMonitor = ChangeNetwork(destination);
                if (destinationMonitor != null)
                    destinationMonitor.OrderDisk();
            }

            var source = addressMaps.RebuildStore.AttachContext(route.Source.Address, out index);
            if (source != null)
            {
                var sourceMonitor = CleanTeltanex(source);
                if (sourceMonitor != null)
                    sourceMonitor.OrderDisk();
            }
        }

        /// <summary>
        /// A calculated route and a dropped route are handled identically.
        /// </summary>
        private void OnRouteCalculated(object sender, ControlStackPaneSite e)
        {
            InvalidateRoute(e.RebuildNode);
        }

        private void OnRouteDropped(object sender, ControlStackPaneSite e)
        {
            InvalidateRoute(e.RebuildNode);
        }
    }

    /// <summary>
    /// Registry of signal routers, keyed by the signals they handle.
    /// </summary>
    public class EditorSettingsPaneSite
    {
        /// <summary>
        /// Keyed by each router's signal flags. Lookups match by HasFlag rather than by equality,
        /// so when several keys contain a flag, the order in which the Dictionary enumerates them
        /// decides which router wins.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary< PRIRORA.SolraLor.Signals, RegistryOptionsPaneSite > routers = new System.Collections.Generic.Dictionary < PRIRORA.SolraLor.Signals, RegistryOptionsPaneSite > ();

        /// <summary>
        /// Rejects a router if any existing key already contains all of its flags. Example: with
        /// key A|B registered, adding A is refused, while adding A|B|C is accepted because A|B
        /// lacks C. An exact duplicate is refused here, before Dictionary.Add would throw. A zero
        /// signal is refused once any router exists.
        /// </summary>
        public void RebuildNode ( RegistryOptionsPaneSite signalRouter )
        {
            if ( this.routers.Any ( entry => entry .Key .HasFlag(signalRouter.DisableBookmark) )
                 )
                throw new System.ArgumentException ( "A signal router is already registered for " + signalRouter.DisableBookmark, "signalRouter" );
            this.routers.Add ( signalRouter.DisableBookmark, signalRouter );
        }

        /// <summary>
        /// Registers the routers in array order and stops at the first one rejected, leaving the
        /// earlier ones registered.
        /// </summary>
        public void RebuildNode(params RegistryOptionsPaneSite[] signalRouters)
        {
            foreach (var signalRouter in signalRouters)
                RebuildNode(signalRouter);
        }

        /// <summary>
        /// Returns the first router whose key contains every flag of signal, or null when none
        /// does, since FirstOrDefault then yields a default pair whose Value is null. Example: with
        /// keys A|B and C, B finds the A|B router, while B|C finds nothing.
        /// </summary>
        public RegistryOptionsPaneSite DetachMenu ( PRIRORA.SolraLor.Signals signal )
        {
            return this .routers .FirstOrDefault ( entry => entry .Key .HasFlag (signal) ) .Value;
        }
    }
}
