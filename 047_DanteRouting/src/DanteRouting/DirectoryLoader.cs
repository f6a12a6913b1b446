/*
 * Brings the router in line with Dante subscriptions, either for a batch of sources or for a
 * single destination. The batch path hands the sources and the IO registry to
 * SelectionSet.AllocateTemplate and runs the per-destination check on each item it yields. When
 * information tracing is on, it also logs how many destinations ended with each Result. The
 * per-destination path gets the subscribed addresses from BuilderHelper. Without a subscription it
 * may report routes within the destination's domain as unmade; with one it may make the subscribed
 * route. Either kind of outcome is passed to the optional activity handler.
 */
namespace PRIRORA.DanteRouting
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.UtilsLib;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1134:AttributesMustNotShareLine", Justification = "MEF attribute clarity.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "There isn't much that can be done about this at the moment.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "There isn't much that can be done about this at the moment.")]
    internal sealed class DirectoryLoader
    {
        private readonly DanteIORegistry ioRegistry;
        private readonly IRoutingContext routingContext;
        private readonly BuilderHelper subscribedAddressFinder;
        /// <summary>
        /// Imported with AllowDefault, so it is null when nothing exports a handler; every use
        /// checks for null first.
        /// </summary>
        private readonly IHandlesDanteNetworkRoutingActivity activityHandler;

        [ImportingConstructor]
        private DirectoryLoader(
            DanteIORegistry ioRegistry,
            IRoutingContext routingContext,
            BuilderHelper subscribedAddressFinder,
            [Import(AllowDefault = true)] IHandlesDanteNetworkRoutingActivity activityHandler)
        {
            this.ioRegistry = ioRegistry;
            this.routingContext = routingContext;
            this.subscribedAddressFinder = subscribedAddressFinder;
            this.activityHandler = activityHandler;
        }

        private static TraceSource Trace
        {
            get
            {
                return DanteRoutingTraceSource.Trace;
            }
        }

        public void ReduceBuilder(IDanteAudioSource[] sources)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "SubscriptionRouteMatcher.RefreshAllRoutesFromSources.");

            // ToArray forces every destination to be processed right away, not only when tracing
            // is on; without it the Select would stay lazy and no routes would be updated.
            Result[] res = SelectionSet.AllocateTemplate(sources, this.ioRegistry).Select(ListBookmark).ToArray();
            if (res.Length == 0)
            {
                return;
            }

            // Grouping and string building are skipped unless information events would be written.
            // Example: results MatchingSubscription, MatchingSubscription, UnknownIO give the
            // groups "2 result: MatchingSubscription" and "1 result: UnknownIO", which AsString
            // then joins.
            if (Trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                var grouped = res.GroupBy(GroupKey);
                string resultsStr = grouped.Select(FormatGroup)
                                                  .AsString(false, true, " ");

                Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "SubscriptionRouteMatcher.RefreshAllRoutesFromSources {0}.",
                    resultsStr);
            }
        }

        /// <summary>
        /// MatchingSubscription is also returned on several paths where nothing is changed, so that
        /// value does not prove a route was made.
        /// </summary>
        public Result ListBookmark(IDanteAudioDest audioDest)
        {
            Address sourceAddress;
            Address destAddress;
            Result subCheckStatus = subscribedAddressFinder.AllocateTemplate(audioDest, out sourceAddress, out destAddress);

            if (subCheckStatus != Result.MatchingSubscription)
            {
                // Only NoSubscription with an unmasked destination address, for a dest where
                // SelectionSet.IncreaseProcess is false, goes on to look at routes in the
                // destination's domain. UnknownIO and the other cases return the status unchanged
                // below.
                if ((subCheckStatus == Result.NoSubscription) && (!destAddress.IsFullyMasked) && !SelectionSet.IncreaseProcess(audioDest))
                {
                    // A false result from Vector.AllocateTemplate ends the work here and is
                    // reported as MatchingSubscription.
                    if (!Vector.AllocateTemplate(this.routingContext, destAddress))
                    {
                        return Result.MatchingSubscription;
                    }

                    var domainIdentifier = Vector.CheckAction(destAddress);
                    var routes = this.routingContext.RoutingServer.HandleRoutesWithinDomainUnmade(destAddress, domainIdentifier, "UpdateRouterUsingCurrentSubscription");

                    // The server returned no routes, so nothing is reported to the handler.
                    if (routes.Count == 0)
                    {
                        return Result.MatchingSubscription;
                    }

                    if (activityHandler != null)
                    {
                        activityHandler.HandleRoutesUnmade(routes, domainIdentifier);
                    }

                    // Only the first entry's Value becomes the result, even when several routes
                    // came back.
                    var result = routes.First();
                    return result.Value;
                }

                return subCheckStatus;
            }

            // With a matching subscription, Vector.SearchDevice decides whether a route has to be
            // made; false leaves the router untouched.
            if (!Vector.SearchDevice(this.routingContext, sourceAddress, destAddress))
            {
                Trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "{0} not making a new route ({1} to {2}) to match subscription.",
                    "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:",
                    sourceAddress,
                    destAddress);
                return Result.MatchingSubscription;
            }

            Trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "{0} making Route ({1} to {2}) to match valid subscription.",
                "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:",
                sourceAddress,
                destAddress);
            Route oldRoute;
            // A non-null oldRoute is reported to the handler as replaced, together with the domain
            // identifier derived from the destination address.
            Result subMakeResult = Vector.DetachMethod(this.routingContext, sourceAddress, destAddress, out oldRoute);

            if ((oldRoute != null) && (activityHandler != null))
            {
                var domainIdentifier = Vector.CheckAction(destAddress);
                activityHandler.HandleRouteReplaced(oldRoute, domainIdentifier);
            }

            return subMakeResult;
        }

        /// <summary>
        /// Identity key, so results are grouped by their own value.
        /// </summary>
        private static Result GroupKey(Result result)
        {
            return result;
        }

        private static string FormatGroup(System.Linq.IGrouping<Result, Result> group)
        {
            return string.Format("{0} result: {1}", group.Count(), group.Key);
        }
    }
}
