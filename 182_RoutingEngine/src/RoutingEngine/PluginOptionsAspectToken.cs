/*
 * Extension methods on the context that make, tear down, rebuild and configure routes, each
 * bracketed by Start and Stop trace events. They share the private RouteStateChanger, which pairs
 * one route with the context and runs the steps in a fixed order: activation before adding to the
 * database on the way in, deactivation before removal on the way out, then a client notification
 * chosen by the caller. Every step returns a status, and the first status other than syncObjectSet
 * is returned at once, skipping the remaining steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Let's do some routing!
    /// </summary>
    internal static class PluginOptionsAspectToken
    {
        /// <summary>
        /// Runs lazily as an iterator: nothing, not even the Start trace, happens until enumeration
        /// begins, and the finally block with the Stop trace runs when enumeration ends or the
        /// enumerator is disposed. An error result from the maker is logged and passed on
        /// unchanged; a successful one is configured through UncheckAction, and if that fails the
        /// route is yielded with the configuration status instead of the original one.
        /// </summary>
        public static IEnumerable<Tuple<PackageSetAspectToken, Route>> PublishClient(this OutlineContextAspectToken context, HostID client, IEnumerable<Address> sources, IEnumerable<Address> destinations, Layers layer)
        {
            context.cancelCount.TraceEvent(TraceEventType.Start, 0, "MakeRoutes(client: '{0}')", client);
            try
            {
                // The maker sits inside the iterator, so it is disposed when enumeration completes
                // or is abandoned early.
                using (var maker = new FormStackAspectToken(context, client, sources, destinations, layer))
                {
                    foreach (var result in maker.ExitXmlFile)
                    {
                        var status = result.Item1;
                        if (status != PackageSetAspectToken.syncObjectSet)
                        {
                            context.cancelCount.TraceEvent(TraceEventType.Error, 0, "MakeRoutes: encountered error: {0}", status);
                        }
                        else
                        {
                            var configured = UncheckAction(context, result.Item2);
                            if (configured != PackageSetAspectToken.syncObjectSet)
                            {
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
                context.cancelCount.TraceEvent(TraceEventType.Stop, 0, "MakeRoutes(client: {0})", client);
            }
        }

        /// <summary>
        /// Tears a route down by deactivating it and removing it from the database, then tells the
        /// client through its SortPlugin member; if the first step fails, that status is returned
        /// and the client is not notified.
        /// </summary>
        public static PackageSetAspectToken BatchBuildTemplate(this OutlineContextAspectToken context, Route route)
        {
            using (var l = new RouteStateChanger(route, context))
            {
                context.cancelCount.TraceEvent(TraceEventType.Start, 0, "UnmakeRoute {0}", l);
                try
                {
                    var m = l.DeactivateAndRemoveFromDatabase();
                    if (m != PackageSetAspectToken.syncObjectSet) return m;

                    return l.NotifyClient(client => client.SortPlugin);
                }
                finally
                {
                    context.cancelCount.TraceEvent(TraceEventType.Stop, 0, "UnmakeRoute {0}", l);
                }
            }
        }

        /// <summary>
        /// Rebuilds a route from its own client, source, destination and layer. When the rebuilt
        /// copy equals the original, nothing changes and success is returned; otherwise the
        /// original is torn down, the copy is activated and added, and the client is told through
        /// its UncheckAction member.
        /// </summary>
        public static PackageSetAspectToken SortPlugin(this OutlineContextAspectToken context, Route route)
        {
            Route m;

            using (var l = new RouteStateChanger(route, context))
            {
                context.cancelCount.TraceEvent(TraceEventType.Start, 0, "RemakeRoute {0}", l);
                try
                {
                    var n = l.GetCopy(out m);
                    if (n != PackageSetAspectToken.syncObjectSet) return n;
                    if (m.Equals(route))
                    {
                        if (context.cancelCount.Switch.ShouldTrace(TraceEventType.Verbose))
                        {
                            context.cancelCount.TraceEvent(TraceEventType.Verbose, 0, "RemakeRoute {0}: rebuilt route is identical to original", l);
                        }
                        return PackageSetAspectToken.syncObjectSet;
                    }
                    n = l.DeactivateAndRemoveFromDatabase();
                    if (n != PackageSetAspectToken.syncObjectSet)
                    {
                        context.cancelCount.TraceEvent(TraceEventType.Error, 0, "RemakeRoute {0}: failed to tear-down original route: {1}", l, n);
                        return n;
                    } // 2. create

                    // By this point the original has been deactivated and removed, and a failure
                    // below returns its status without adding the original back.
                    using (var o = new RouteStateChanger(m, context))
                    {
                        n = o.ActivateAndAddToDatabase();
                        if (n != PackageSetAspectToken.syncObjectSet) return n;

                        return o.NotifyClient(client => client.UncheckAction);
                    }
                }
                finally
                {
                    context.cancelCount.TraceEvent(TraceEventType.Stop, 0, "RemakeRoute {0}", l);
                }
            }
        }

        /// <summary>
        /// Brings a new route into service by activating it, adding it to the database and telling
        /// the client through its BatchBuildTemplate member; PublishClient calls this for each
        /// route made successfully.
        /// </summary>
        public static PackageSetAspectToken UncheckAction(this OutlineContextAspectToken context, Route route)
        {
            using (var l = new RouteStateChanger(route, context))
            {
                context.cancelCount.TraceEvent(TraceEventType.Start, 0, "ConfigureNewRoute {0}", l);
                try
                {
                    // 1) activate the new route

                    var m = l.ActivateAndAddToDatabase();
                    if (m != PackageSetAspectToken.syncObjectSet) return m;

                    // 2) update all clients
                    return l.NotifyClient(client => client.BatchBuildTemplate);
                }
                finally
                {
                    context.cancelCount.TraceEvent(TraceEventType.Stop, 0, "ConfigureNewRoute {0}", l);
                }
            }
        }

        #region Nested type: RouteStateChanger

        /// <summary>
        /// Pairs one route with the context for a single operation. Dispose clears both references,
        /// after which Network and Trace throw ObjectDisposedException; callers keep it in a using
        /// block and finish tracing inside it, since ToString also reads Network.
        /// </summary>
        private sealed class RouteStateChanger : IDisposable
        {
            public RouteStateChanger(Route route, OutlineContextAspectToken context)
            {
                Route = route;
                Context = context;
            }

            #region Accessors/Mutators

            private Route Route { get; set; }

            private OutlineContextAspectToken Context { get; set; }

            private PRIRORA.SolraLor.IManagesNetwork Network
            {
                get
                {
                    var l = Context;
                    if (l == null) throw new ObjectDisposedException("RouteStateChanger has been disposed");

                    return l.SortTemplate;
                }
            }

            private SeverityTraceSource Trace
            {
                get
                {
                    var l = Context;
                    if (l == null) throw new ObjectDisposedException("RouteStateChanger has been disposed");

                    return l.cancelCount;
                }
            }

            #endregion
            #region Functions, Stream

            /// <summary>
            /// Adding through DisableBookmark.SplitAspect happens only after activation succeeds,
            /// so a route that fails to activate is never added; each failure is logged and its
            /// status returned.
            /// </summary>
            public PackageSetAspectToken ActivateAndAddToDatabase()
            {
                var l = Activate();
                if (l != PackageSetAspectToken.syncObjectSet)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "ActivateAndAddToDatabase {0}: failed to activate", this);
                    return l;
                }

                l = Context.DisableBookmark.SplitAspect(Route, Network);
                if (l != PackageSetAspectToken.syncObjectSet)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "ActivateAndAddToDatabase {0}: failed to add", this);
                    return l;
                }

                return PackageSetAspectToken.syncObjectSet;
            }

            /// <summary>
            /// Because Deactivate returns only syncObjectSet, just the removal status from
            /// DisableBookmark.ExitActivator can end this method early.
            /// </summary>
            public PackageSetAspectToken DeactivateAndRemoveFromDatabase()
            {
                var l = Deactivate();
                if (l != PackageSetAspectToken.syncObjectSet)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "DeactivateAndRemoveFromDatabase {0}: failed to deactivate", this);
                    return l;
                }

                l = Context.DisableBookmark.ExitActivator(Route, Network);
                if (l != PackageSetAspectToken.syncObjectSet)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "DeactivateAndRemoveFromDatabase {0}: failed to remove", this);
                    return l;
                }

                return PackageSetAspectToken.syncObjectSet;
            }

            #endregion
            #region Functions, Private

            /// <summary>
            /// Activate a route.
            /// </summary>
            private PackageSetAspectToken Activate()
            {
                // On failure the route is hidden and SortFunction is run again against the network
                // domains, and nameHandle is returned in place of the status that CleanOutline
                // produced.
                var l = Context.CleanOutline.SortPlugin(Route);
                if (l != PackageSetAspectToken.syncObjectSet)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "Activate {0} failed: {1}", this, l);
                    Route.HideDatabase();
                    Route.SortFunction(Network.Domains);
                    return PackageSetAspectToken.nameHandle;
                }

                Route.SortFunction(Network.Domains);

                // An activity status other than UpdateSettings after sorting is only logged;
                // activation still reports success.
                if (Route.ActivityStatus != PRIRORA.RoutingEngine.Route.StreamServiceAspectToken.UpdateSettings)
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, "Activate {0}: route suspended due to offline nodes", this);
                }

                return PackageSetAspectToken.syncObjectSet;
            }

            /// <summary>
            /// Deactivate a route.
            /// </summary>
            private PackageSetAspectToken Deactivate()
            {
                // A failure to stop is only logged; the route is still hidden and re-sorted and
                // success is returned, so teardown carries on to the removal step.
                var l = Context.CleanOutline.UncheckAction(Route);
                if(l != PackageSetAspectToken.syncObjectSet)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "Deactivate {0} failed to stop streaming {1}", this, l);
                }

                Route.HideDatabase();
                Route.SortFunction(Network.Domains);
                return PackageSetAspectToken.syncObjectSet;
            }

            /// <summary>
            /// Builds a fresh route from the same client ID, source and destination addresses and
            /// layer. On failure copy is null and the status is returned, so callers check the
            /// status before touching copy.
            /// </summary>
            public PackageSetAspectToken GetCopy(out Route copy)
            {
                var l = PRIRORA.RoutingEngine.Route.BuildMethod(Route.ClientID, Route.Source.Address, Route.Destination.Address, Route.Layer, Context);
                var m = l.Item1;
                if (m != PackageSetAspectToken.syncObjectSet)
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, "GetCopy {0}: failed to create copy: {1}", this, m);
                    copy = null;
                    return m;
                }
                copy = l.Item2;
                return PackageSetAspectToken.syncObjectSet;
            }

            /// <summary>
            /// Applies the selector to the context's client object to pick which client member to
            /// call, then calls it with the route. A queryID result marks the route orphaned by
            /// setting OwnershipStatus to activeFont, and any other result except syncObjectSet is
            /// logged. The client's status is returned unchanged in every case.
            /// </summary>
            public PackageSetAspectToken NotifyClient(Func<ControlContextAspectToken, Func<Route, PackageSetAspectToken>> notification)
            {
                var l = notification(Context.BatchBuildMethod)(Route);
                switch (l)
                {
                    case PackageSetAspectToken.queryID:
                        Trace.TraceEvent(TraceEventType.Warning, 0, "NotifyClient {0}: client could not be notified; orphaning route", this);
                        Route.OwnershipStatus = PRIRORA.RoutingEngine.Route.StreamServiceAspectToken.activeFont;
                        break;
                    case PackageSetAspectToken.syncObjectSet:
                        break;
                    default:
                        Trace.TraceEvent(TraceEventType.Warning, 0, "NotifyClient {0}: client returned \"{1}\"", this, l);
                        break;
                }
                return l;
            }

            public override string ToString()
            {
                return PaneEventArgsAspectToken.DeployCommand(Network, Route);
            }
            #endregion
            #region Hyperlinks
            /// <summary>
            /// Finalizes an instance of the <see cref="RouteStateChanger"/> class.
            /// </summary>
            ~RouteStateChanger()
            {
                // Finalizer calls Dispose(false)
                Dispose(false);
            }

            /// <summary>
            /// Release all resource.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Release managed or unmanaged resources associated with this object.
            /// </summary>
            /// <param name="disposing">
            /// Set to <b>true</b> when releasing managed resources. Set to
            /// <b>false</b> when releasing unmanaged resources.
            /// </param>
            private void Dispose(bool disposing)
            {
                // The finalizer passes false, and then nothing is touched because referenced
                // objects may already have been collected.
                if (!disposing)
                {
                    return;
                }

                Context = null;
                Route = null;
            } 
            #endregion
        } 
        #endregion
    }
}
