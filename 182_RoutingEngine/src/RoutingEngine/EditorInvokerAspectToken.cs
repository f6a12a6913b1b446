/*
 * Validates a set of routing domains once, then hands out lazy sequences of PackageSetAspectToken
 * batches built through the editor image's SortPlugin. The constructor fixes the shared state: a
 * private copy of the domains, their peer addresses from PublishClient, and the single I/O style
 * those peers share. ExitXmlFile builds one batch between the fixed peers and the caller's known
 * peers, SearchComponent builds one batch per domain from the local node, and UncheckRegistry
 * builds one batch per known peer matched against each domain's routes. All three are iterators,
 * so nothing is built and no trace is written until the caller enumerates.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Schedules route operations for a set of routing domains
    /// </summary>
    class EditorInvokerAspectToken
    {
        private readonly SeverityTraceSource aspectSource;
        private readonly RoutingDomain[] routingDomains;
        /// <summary>
        /// Peer addresses from PublishClient over the copied domains, computed once in the
        /// constructor and reused by ExitXmlFile.
        /// </summary>
        private readonly Address[] peers;
        private readonly IoStyle ioStyle;

        public EditorInvokerAspectToken(IEnumerable<RoutingDomain> routingDomains, SeverityTraceSource aspectSource)
        {
            this.aspectSource = aspectSource;

            /* copy routing domains for local use */
            this.routingDomains = routingDomains.ToArray();
            // Without this check an empty input would still fail at the style check below, but
            // with the misleading mixed-style message.
            if (this.routingDomains.Length == 0)
                throw new ArgumentException("At least one routing domain is required",
                    "routingDomains");

            /* get addresses of peers of the local node's routers */
            peers = this.routingDomains.PublishClient().ToArray();

            /* verify peer I/O styles are uniform */
            IoStyle[] peerIoStyles = peers.Select(delegate(Address a) { return a.IOStyle; }).Distinct().ToArray();
            // Example: two Backplane peers give one distinct style and pass; a Backplane and a
            // PointToPoint peer give two and throw. If PublishClient yields no addresses, the
            // count is zero and this also throws.
            if (peerIoStyles.Length != 1)
                throw new ArgumentException("Provided routing domains are of mixed I/O style",
                    "routingDomains");
            // Safe to take First here because the check above leaves exactly one element.
            ioStyle = peerIoStyles.First();
        }

        /// <summary>
        /// Gets the VectorOptionsAspectToken of the routing engine's editor image
        /// </summary>
        public static VectorOptionsAspectToken SortPlugin
        {
            get { return Router.EditImage.ReplaceProcess; }
        }

        /// <summary>
        /// Gets the network manager of the routing engine's editor image
        /// </summary>
        public static PRIRORA.SolraLor.NetManager UncheckAction
        {
            get { return Router.EditImage.SortTemplate; }
        }

        /// <summary>
        /// Yields at most one batch. Because this is an iterator, the default-case exception is
        /// thrown on first enumeration, not when the method is called.
        /// </summary>
        public IEnumerable<PackageSetAspectToken[]> ExitXmlFile(IEnumerable<Address> knownPeers)
        {
            /* unwrap routing domains to form routes from the */
            /* local node's routers to their peers */
            switch (ioStyle)
            {
                case IoStyle.Backplane:
                    // Backplane passes the fixed peers as the first argument and knownPeers as the
                    // second; PointToPoint below swaps the two.
                    yield return SortPlugin.SaveStub(peers, knownPeers, default(HostID),
                        Layers.Ethernet);
                    break;
                case IoStyle.PointToPoint:
                    yield return SortPlugin.SaveStub(knownPeers, peers, default(HostID),
                        Layers.Ethernet);
                    break;
                default:
                    throw new ArgumentException("Provided routing domains are of invalid I/O style");
            }
        }

        /// <summary>
        /// Yields one batch per routing domain, in constructor order, each built from the local
        /// node's ID to the domain's redirected address.
        /// </summary>
        public IEnumerable<PackageSetAspectToken[]>
            SearchComponent()
        {
            /* schedule operations for each of the provided routing domains */
            foreach (RoutingDomain domain in routingDomains)
            {
                aspectSource.TraceEvent(TraceEventType.Verbose,
                    0,
                    "UnmakeRoutes: processing routed domain \"{0}\"", domain);

                /* map provided domain's redirector prefix (if any) */
                Domain targetD = UncheckAction.Domains.Redirector.GetRedirectedDomain(Address.Parse(domain.AddressString));
                // The Address.Parse above has no try/catch, so a parse exception surfaces during
                // enumeration, after batches for earlier domains have been yielded.
                aspectSource.TraceEvent(TraceEventType.Information, 0,
                    "UnmakeRoutes: found \"{0}\" redirected to \"{1}\"", domain,
                    targetD.ToDecoratedString(UncheckAction, DecoratedStringFlags.None));

                /* unmake the route */
                aspectSource.TraceEvent(TraceEventType.Information, 0,
                    "UnmakeRoutes: unmaking routes within \"{0}\"",
                    targetD.ToDecoratedString(UncheckAction, DecoratedStringFlags.None));
                yield return SortPlugin.QuoteStub(UncheckAction.LocalID, targetD.Address);
            }
        }

        /// <summary>
        /// Per domain, builds an EndpointRouteMap of the redirected domain's routes and yields one
        /// batch for each distinct peer inside a known peer that is still unhandled.
        /// </summary>
        public IEnumerable<PackageSetAspectToken[]>
            UncheckRegistry(IEnumerable<Address> knownPeers)
        {
            /* schedule operations for each of the provided routing domains */
            foreach (RoutingDomain domain in routingDomains)
            {
                aspectSource.TraceEvent(TraceEventType.Verbose,
                    0,
                    "UnmakeRoutes: processing routed domain \"{0}\"", domain);

                /* map provided domain's redirector prefix (if any) */
                Domain targetD = UncheckAction.Domains.Redirector.GetRedirectedDomain(Address.Parse(domain.AddressString));
                aspectSource.TraceEvent(TraceEventType.Information, 0,
                    "UnmakeRoutes: mapped \"{0}\" to \"{1}\"", domain,
                    targetD.ToDecoratedString(UncheckAction, DecoratedStringFlags.None));

                /* build to-from-to route map of endpoint domain */
                EndpointRouteMap routeMap = new EndpointRouteMap
                {
                    endpoint = targetD.Address,
                    routes = Router.EditImage.DisableBookmark.ProcessPackage
                        (targetD.Address, IoStyle.Combination).ToArray(),
                };
                aspectSource.TraceEvent(TraceEventType.Information, 0,
                    "UnmakeRoutes: got routes: {0}", routeMap.routes.Any() ?
                    routeMap.routes.ReduceSelection(false) : "NONE");

                /* extract relevant peer list */
                Func<IEnumerable<Address>> session = null;
                Func<Address, PackageSetAspectToken[]> cancelList = null;
                // A source endpoint takes its peers from route destinations and builds batches as
                // endpoint to peer; a destination endpoint takes route sources and builds peer to
                // endpoint. An endpoint that is neither is skipped and yields nothing.
                if (routeMap.endpoint.IsSource)
                {
                    session = routeMap.GetDestinations;
                    cancelList = routeMap.UnmakeFromEndpoint;
                }
                else if (routeMap.endpoint.IsDestination)
                {
                    session = routeMap.GetSources;
                    cancelList = routeMap.UnmakeToEndpoint;
                }
                else
                {
                    continue;
                }
                // Must be set before the matching step below, because GetNestedPeers reads this
                // list.
                routeMap.remainingPeers = session().ToList();

                /* make and unmake routes using the built map */
                Address[] matchedPeers = knownPeers.SelectMany(routeMap.GetNestedPeers).Distinct().ToArray();
                // A peer found through two known peers appears once here and gets one batch.
                foreach (Address client in matchedPeers)
                {
                    aspectSource.TraceEvent(TraceEventType.Verbose,
                        0,
                        "UnmakeRoutes: unmaking between {0} and {1}", client, routeMap.endpoint);
                    // The matched peers were already copied to an array, so removing entries from
                    // remainingPeers inside this loop cannot invalidate the enumeration. A peer is
                    // removed only if the caller keeps enumerating past this yield.
                    yield return cancelList(client);

                    /* account for usage of peer */
                    routeMap.remainingPeers.Remove(client);
                }
            }
        }

        /// <summary>
        /// Holds one endpoint, its routes and the peers not yet handled; its methods are passed as
        /// delegates so UncheckRegistry can treat both endpoint directions alike.
        /// </summary>
        private sealed class EndpointRouteMap
        {
            public Address endpoint;
            public Route[] routes;

            public List<Address> remainingPeers;

            public IEnumerable<Address> GetDestinations()
            {
                return routes.Select(DestinationOf);
            }

            public PackageSetAspectToken[] UnmakeFromEndpoint(Address remote)
            {
                return EditorInvokerAspectToken.SortPlugin.QuoteStub(endpoint, remote);
            }

            public IEnumerable<Address> GetSources()
            {
                return routes.Select(SourceOf);
            }

            public PackageSetAspectToken[] UnmakeToEndpoint(Address remote)
            {
                return EditorInvokerAspectToken.SortPlugin.QuoteStub(remote, endpoint);
            }

            /// <summary>
            /// Deferred filter that reads remainingPeers when it is enumerated, not when it is
            /// called. Example: if remote nests A but not B among remaining peers A and B, only A
            /// is returned.
            /// </summary>
            public IEnumerable<Address> GetNestedPeers(Address remote)
            {
                return remainingPeers.Where(remote.EqualsOrNests);
            }

            private static Address DestinationOf(Route r)
            {
                return r.Destination.Address;
            }

            private static Address SourceOf(Route r)
            {
                return r.Source.Address;
            }
        }
    }
}
