/*
 * Builds, tears down and rebuilds routes for a TeltanexAttributePaneSite, wrapping each route in a
 * short-lived RouteStateChanger that holds the route and context and does the individual steps.
 * Creating a route means activating it, adding it through SortDockingPane and then notifying the
 * client through EditPane. Removing a route runs those steps in reverse, and a rebuild removes the
 * original before adding its copy. Every step returns a SymbolFactoryPaneSite status, and only
 * currentOptions lets the next step run. Any other status is logged and returned to the caller
 * unchanged.
 */
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes;
using PRIRORA.IoWorkItem;
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.Severity;

using IO = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Extension methods on TeltanexAttributePaneSite that create, tear down and rebuild routes,
    /// each step logged between Start and Stop trace events.
    /// </summary>
    static class ProcessServicePaneSite
    {
        /// <summary>
        /// Holds one route and its context for the length of one operation, and writes its
        /// description into every trace message through ToString. After Dispose both fields are
        /// null, and Network and Tracer then throw ObjectDisposedException.
        /// </summary>
        private sealed class RouteStateChanger : IDisposable
        {
            private Route route;
            private TeltanexAttributePaneSite context;
            public RouteStateChanger(Route route, TeltanexAttributePaneSite context)
            {
                Route = route;
                Context = context;
            }
            private Route Route
            {
                get { return route; }
                set { route = value; }
            }
            private TeltanexAttributePaneSite Context
            {
                get { return context; }
                set { context = value; }
            }
            private IManagesNetwork Network
            {
                get
                {
                    TeltanexAttributePaneSite current = Context;
                    if (current == null)
                        throw new ObjectDisposedException("RouteStateChanger has been disposed");
                    return current.SelectAction;
                }
            }
            private SeverityTraceSource Tracer
            {
                get
                {
                    TeltanexAttributePaneSite current = Context;
                    if (current == null)
                        throw new ObjectDisposedException("RouteStateChanger has been disposed");
                    return current.dataMap;
                }
            }
            /// <summary>
            /// Adds the route through SortDockingPane only if activation returned currentOptions.
            /// Otherwise the activation status is returned and nothing is added.
            /// </summary>
            public SymbolFactoryPaneSite ActivateAndAddToDatabase()
            {
                SymbolFactoryPaneSite result = Activate();
                {
                    if (result != SymbolFactoryPaneSite.currentOptions)
                        Tracer.TraceEvent(TraceEventType.Error, 0, "ActivateAndAddToDatabase {0}: failed to activate", this);
                    else
                    {
                        result = Context.SortDockingPane.ReduceToolbar(Route, Network);
                        if (result != SymbolFactoryPaneSite.currentOptions)
                            Tracer.TraceEvent(TraceEventType.Error, 0, "ActivateAndAddToDatabase {0}: failed to add", this);
                    }
                }
                return result;
            }
            /// <summary>
            /// Deactivate always returns currentOptions, so the removal through SearchReference
            /// always runs. The result reflects only that removal.
            /// </summary>
            public SymbolFactoryPaneSite DeactivateAndRemoveFromDatabase()
            {
                SymbolFactoryPaneSite result = Deactivate();
                if (result != SymbolFactoryPaneSite.currentOptions)
                    Tracer.TraceEvent(TraceEventType.Error, 0, "DeactivateAndRemoveFromDatabase {0}: failed to deactivate", this);
                else
                {
                    result = Context.SortDockingPane.SearchReference(Route, Network);
                    if (result != SymbolFactoryPaneSite.currentOptions)
                        Tracer.TraceEvent(TraceEventType.Error, 0, "DeactivateAndRemoveFromDatabase {0}: failed to remove", this);
                }
                return result;
            }
            /// <summary>
            /// The route's configuration is regenerated from Network.Domains on both paths, so it
            /// matches the outcome. On failure the route is disabled first and the fixed status
            /// activeOptions is returned, not the status from RebuildStore.
            /// </summary>
            private SymbolFactoryPaneSite Activate()
            {
                SymbolFactoryPaneSite status = Context.NavigateNode.RebuildStore(Route);
                if (status != SymbolFactoryPaneSite.currentOptions)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Activate {0} failed: {1}", this, status);
                    Route.DisableProcess();
                    Route.GenerateConfig(Network.Domains);
                    return SymbolFactoryPaneSite.activeOptions;
                }
                Route.GenerateConfig(Network.Domains);
                // A route that is not Ok after activation is logged as Critical but still counts
                // as activated.
                if (Route.ActivityStatus != Route.Status.Ok)
                    Tracer.TraceEvent(TraceEventType.Critical, 0, "Activate {0}: route suspended due to offline nodes", this);
                return SymbolFactoryPaneSite.currentOptions;
            }
            /// <summary>
            /// A failure to stop streaming is only logged. The route is still disabled and
            /// reconfigured, and the method reports currentOptions.
            /// </summary>
            private SymbolFactoryPaneSite Deactivate()
            {
                SymbolFactoryPaneSite status = Context.NavigateNode.AttachAssistant(Route);
                if (status != SymbolFactoryPaneSite.currentOptions)
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Deactivate {0} failed to stop streaming {1}", this, status);
                Route.DisableProcess();
                Route.GenerateConfig(Network.Domains);
                return SymbolFactoryPaneSite.currentOptions;
            }
            /// <summary>
            /// Asks Route.ReplaceIcon for a new route built from the original's client, source and
            /// destination addresses and layer. On failure copy is set to null, so callers must
            /// check the status before using it.
            /// </summary>
            public SymbolFactoryPaneSite GetCopy(out Route copy)
            {
                Tuple<SymbolFactoryPaneSite, Route> created = 
					Route.ReplaceIcon(Route.ClientID, Route.Source.Address, Route.Destination.Address, Route.Layer, Context);
                SymbolFactoryPaneSite status = created.Item1;
                if (status != SymbolFactoryPaneSite.currentOptions)
                {
                    Tracer.TraceEvent(TraceEventType.Warning, 0, "GetCopy {0}: failed to create copy: {1}", this, status);
                    copy = null;
                }
                else
                {
                    copy = created.Item2;
                }
                return status;
            }
            /// <summary>
            /// The caller passes a selector that picks which EditPane method to call, and that
            /// method is then applied to this route. The returned status is always passed back
            /// unchanged, including childHandler after the route is orphaned.
            /// </summary>
            public SymbolFactoryPaneSite NotifyClient(Func<SelectionCollectionPaneSite, Func<Route, SymbolFactoryPaneSite>> selectNotification)
            {
                SymbolFactoryPaneSite result = selectNotification(Context.EditPane)(Route);
                switch (result)
                {
                    case SymbolFactoryPaneSite.childHandler:
                        Tracer.TraceEvent(TraceEventType.Warning, 0, "NotifyClient {0}: client could not be notified; orphaning route", this);
                        Route.OwnershipStatus = Route.DiskCollectionPaneSite.sessionPosition;
                        break;
                    case SymbolFactoryPaneSite.currentOptions:
                        break;
                    default:
                        Tracer.TraceEvent(TraceEventType.Warning, 0, "NotifyClient {0}: client returned \"{1}\"", this, result);
                        break;
                }
                return result;
            }
            public override string ToString()
            {
                // Reads Network, so it throws once the changer has been disposed.
                return SelectionLoaderPaneSite.LoadMenuItem(Network, Route);
            }
            /// <summary>
            /// The finalizer does nothing, because Dispose(false) returns at once.
            /// </summary>
            ~RouteStateChanger() { Dispose(false); }
            public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }

            private void Dispose(bool disposing)
            {
                if (!disposing) return;
                Context = null; Route = null;
            }
        }
        /// <summary>
        /// This is an iterator, so the Start trace, the building and the configuring run only as
        /// the caller enumerates. The Stop trace runs when enumeration ends or the enumerator is
        /// disposed.
        /// </summary>
        public static IEnumerable<Tuple<SymbolFactoryPaneSite, Route>> SearchServer
            (this TeltanexAttributePaneSite manager, HostID clientId, IEnumerable<Address> sources, 
             IEnumerable<Address> destinations, Layers layers)
        {
            manager.dataMap.TraceEvent(TraceEventType.Start, 0, "MakeRoutes(client: '{0}')", clientId);
            try
            {
                using (ComponentTreePaneSite routeBuilder = new ComponentTreePaneSite(manager, clientId, sources, destinations, layers))
                {
                    // Builder failures are logged and yielded as they came. Built routes are
                    // configured one by one as each is reached.
                    foreach (Tuple<SymbolFactoryPaneSite, Route> result in routeBuilder.DisconnectServer)
                    {
                        SymbolFactoryPaneSite status = result.Item1;
                        if (status != SymbolFactoryPaneSite.currentOptions)
                            manager.dataMap.TraceEvent(TraceEventType.Error, 0, "MakeRoutes: encountered error: {0}", status);
                        else
                        {
                            SymbolFactoryPaneSite configured = manager.AttachAssistant(result.Item2);
                            // A route that could not be configured is reported with that failure.
                            if (configured != SymbolFactoryPaneSite.currentOptions)
                            {
                                // The configuration status replaces the builder's status, and
                                // continue skips the second yield so each route appears only once.
                                yield return Tuple.Create(configured, result.Item2);
                                continue;
                            }
                        }
                        yield return result;
                    }
                }
            }
            finally
            {
                manager.dataMap.TraceEvent(TraceEventType.Stop, 0, "MakeRoutes(client: {0})", clientId);
            }
        }
        public static SymbolFactoryPaneSite OrderDisk(this TeltanexAttributePaneSite manager, Route route)
        {
            // The try/finally sits inside the using block, so the Stop trace, which formats the
            // changer, runs before the changer is disposed.
            using (var changer = new RouteStateChanger(route, manager))
            {
                manager.dataMap.TraceEvent(TraceEventType.Start, 0, "UnmakeRoute {0}", changer);
                try
                {
                    // The client is notified only after the route has been both deactivated and
                    // removed.
                    var status = changer.DeactivateAndRemoveFromDatabase();
                    if (status != SymbolFactoryPaneSite.currentOptions)
                        return status;

                    return changer.NotifyClient(NotifyRemoved);
                }
                finally
                {
                    manager.dataMap.TraceEvent(TraceEventType.Stop, 0, "UnmakeRoute {0}", changer);
                }
            }
        }
        /// <summary>
        /// Tears down the original and sets up a fresh copy, but only if the copy differs from the
        /// original by Equals.
        /// </summary>
        public static SymbolFactoryPaneSite RebuildStore(this TeltanexAttributePaneSite manager, Route route)
        {
            Route newRoute;

            using (var changer = new RouteStateChanger(route, manager))
            {
                manager.dataMap.TraceEvent(TraceEventType.Start, 0, "RemakeRoute {0}", changer);
                try
                {
                    var status = changer.GetCopy(out newRoute);
                    if (status != SymbolFactoryPaneSite.currentOptions)
                        return status;

                    // An identical copy leaves the original in place and reports currentOptions
                    // without notifying the client.
                    if (newRoute.Equals(route))
                    {
                        if (manager.dataMap.Switch.ShouldTrace(TraceEventType.Verbose))
                            manager.dataMap.TraceEvent(TraceEventType.Verbose, 0, "RemakeRoute {0}: rebuilt route is identical to original", changer);
                        return SymbolFactoryPaneSite.currentOptions;
                    }

                    status = changer.DeactivateAndRemoveFromDatabase();
                    if (status != SymbolFactoryPaneSite.currentOptions)
                    { 
                        manager.dataMap.TraceEvent(TraceEventType.Error, 0, "RemakeRoute {0}: failed to tear-down original route: {1}", changer, status);
                        return status; 
                    }

                    // The copy gets its own changer so that traces and database calls refer to the
                    // new route, while the outer changer still describes the original in the Stop
                    // trace.
                    using (var newChanger = new RouteStateChanger(newRoute, manager))
                    {
                        status = newChanger.ActivateAndAddToDatabase();
                        if (status != SymbolFactoryPaneSite.currentOptions)
                            return status;

                        return newChanger.NotifyClient(NotifyChanged);
                    }
                }
                finally
                {
                    manager.dataMap.TraceEvent(TraceEventType.Stop, 0, "RemakeRoute {0}", changer);
                }
            }
        }

        /// <summary>
        /// Activates the route, adds it, and then notifies the client through NotifyAdded, stopping
        /// at the first step that does not return currentOptions.
        /// </summary>
        public static SymbolFactoryPaneSite AttachAssistant(this TeltanexAttributePaneSite manager, Route route)
        {
            using (var changer = new RouteStateChanger(route, manager))
            {
                manager.dataMap.TraceEvent(TraceEventType.Start, 0, "ConfigureNewRoute {0}", changer);
                try
                {
                    var status = changer.ActivateAndAddToDatabase();
                    if (status != SymbolFactoryPaneSite.currentOptions)
                        return status;

                    return changer.NotifyClient(NotifyAdded);
                }
                finally
                {
                    manager.dataMap.TraceEvent(TraceEventType.Stop, 0, "ConfigureNewRoute {0}", changer);
                }
            }
        }
        /// <summary>
        /// Used by OrderDisk. It hands back the client's RebuildStore.
        /// </summary>
        private static Func<Route, SymbolFactoryPaneSite> NotifyRemoved(SelectionCollectionPaneSite client)
        {
            return client.RebuildStore;
        }
        /// <summary>
        /// Used by RebuildStore after the copy is added. It hands back the client's
        /// AttachAssistant.
        /// </summary>
        private static Func<Route, SymbolFactoryPaneSite> NotifyChanged(SelectionCollectionPaneSite client)
        {
            return client.AttachAssistant;
        }
        /// <summary>
        /// Used by AttachAssistant. It hands back the client's OrderDisk.
        /// </summary>
        private static Func<Route, SymbolFactoryPaneSite> NotifyAdded(SelectionCollectionPaneSite client)
        {
            return client.OrderDisk;
        }
    }
}
