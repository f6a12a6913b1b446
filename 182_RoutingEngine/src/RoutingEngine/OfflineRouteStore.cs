using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Stores a list of routes that could not be initialised due to some nodes being offline,
    /// preventing the initialisation of them. Routes that are not external are
    /// ignored and not included in the list.
    /// </summary>
    internal class OfflineRouteStore
    {
        /// <summary>
        /// The dictionary of routes which have not been initialised due to some streams
        /// being offline.
        /// </summary>
        /// <remarks>
        /// The key is the name of the node which is offline, and the value is the collection
        /// of affected route names.
        /// </remarks>
        private readonly Dictionary<string, HashSet<RouteName>> offlineRoutes;

        /// <summary>
        /// Creates a new instance of the <see cref="OfflineRouteStore"/> class.
        /// </summary>
        public OfflineRouteStore()
        {
            this.offlineRoutes = new Dictionary<string, HashSet<RouteName>>();
        }

        /// <summary>
        /// Checks whether the target route is external and, if so, whether it is in an uninitialised state.
        /// If the route is uninitialised, tests whether the source and destination nodes of the
        /// route are online and, if they are offline, adds the names of the nodes and the route name to the
        /// collection (adding a node only if not already present). If the route is active but not
        /// locally owned, a warning is shown.
        /// </summary>
        /// <param name="route">The route to potentially add to the collections.</param>
        /// <param name="service">The route service on which the route is present.</param>
        internal void Add(Route route, RouteService service)
        {
            // Only the first source and the first destination of the specifier are used; any
            // others are ignored.
            Address source = service.AddressedRoutesSpecifier.Sources.FirstOrDefault();
            Address destination = service.AddressedRoutesSpecifier.Destinations.FirstOrDefault();

            // Without both addresses no route name can be built.
            if (source == default(Address) || destination == default(Address))
            {
                // This should not happen, but we need to check just to be 
                // safe, as we will be unable to determine the route name 
                // otherwise.
                return;
            }

            if (service.RoutingContext.Routes.GetRoute(source, destination) == null)
            {
                // We need to route from and to an actual installed address in order 
                // to determine the route name which would be 
                // assigned to this route.
                return;
            }

            if (!route.IsExternalRoute())
            {
                // We only consider external routes
                return;
            }

            switch (route.ActivityStatus)
            {
                case Route.Activity.Uninitialised:
                    // Get the names of the offline nodes
                    IEnumerable<string> names = GetOfflineNodeNames(source, destination).WhereNotNull();
                    // A route with both ends offline is listed under each node's name, and a node
                    // is added to the dictionary only the first time it appears.
                    foreach (string nodes in names)
                    {
                        if (!this.offlineRoutes.ContainsKey(nodes))
                        {
                            this.offlineRoutes[nodes] = new HashSet<RouteName>();
                        }

                        // Add route name instance
                        this.offlineRoutes[nodes].Add(new RouteName(source, destination));
                    }

                    break;

                case Route.Activity.Active:
                    // Active routes are not stored; they only raise an immediate warning when they
                    // are not locally owned.
                    if (!(route.IsLocallyOwned()))
                    {
                        // Warn user that the route is not owned locally
                        StatusBar.SendMessage(new WarningMsgEventArgs("Route "
                            + route.ToDecoratedString(NetManager.Instance, DecoratedStringFlags.Name)
                            + " is not owned by this console", MsgAssignerArgs.StatusMessageDuration.Medium));
                    }

                    break;
            }
        }

        /// <summary>
        /// Sends a message to the status bar that some routes are offline, indicating the
        /// source / destination node names.
        /// </summary>
        public void ReportOffline()
        {
            // Tell user which routes are not functioning and why.
            foreach (var routes in this.offlineRoutes)
            {
                // Every route under a node is reported before the summary line for that node.
                foreach (var route in this.offlineRoutes[routes.Key])
                {
                    StatusBar.SendMessage(new WarningMsgEventArgs(
                        string.Format("Route offline: {0}", route), MsgAssignerArgs.StatusMessageDuration.Medium));
                }

                StatusBar.SendMessage(new WarningMsgEventArgs(
                    "Some routes were not initialised because "
                    + routes.Key + " is offline", MsgAssignerArgs.StatusMessageDuration.Medium));
            }

            // Clearing after reporting means each batch of offline routes is reported only once.
            this.offlineRoutes.Clear();
        }

        /// <summary>
        /// Returns the node name of each of the provided addresses, but only if the node is not
        /// the local host, and only if the node is offline.
        /// </summary>
        /// <param name="addresses">The addresses to check.</param>
        /// <returns>An enumeration of node names of the offline nodes at each 
        /// of the provided addresses.</returns>
        private static IEnumerable<string> GetOfflineNodeNames(params Address[] addresses)
        {
            // We don't process localhost
            foreach (Address a in addresses)
            {
                HostID hid = a.HostID;

                // The local host is never reported as offline.
                if (hid.Equals(RouteHelpers.GetLocalHostId()))
                {
                    continue;
                }

                string nodeDomainName;
                if (!(IsNodeOnline(a.HostID, out nodeDomainName)))
                {
                    // This yields lazily, so the online checks run only while the caller
                    // enumerates, and each yielded name may still be null.
                    yield return nodeDomainName;
                }
            }
        }

        /// <summary>
        /// Returns a Boolean which indicates whether the node referenced by the specified 
        /// HostID is online (true) or offline (false). The name of the node is output in
        /// nodeDomainName.
        /// </summary>
        /// <param name="hostId">The host ID representing the node to query.</param>
        /// <param name="nodeDomainName">Outputs the node name of the query parameter.</param>
        /// <returns>Whether the node is online or not.</returns>
        private static bool IsNodeOnline(HostID hostId, out string nodeDomainName)
        {
            // Get the domain name of the node (an address is built since we have
            // only the HostID to hand), and use it to get a reference to the
            // Domain object representing the node.
            Address nodeAddress = new Address(hostId);

            DomainName domainName = NetManager.Instance.Domains.Lookup(nodeAddress);
            // The name is taken before the domain lookup, so a node whose Domain is missing is
            // still named and treated as offline.
            nodeDomainName = domainName.ToString();

            Domain domain = NetManager.Instance.Domains.GetDomain(nodeAddress);

            // If the host node is up, return true, otherwise false.
            return domain != null && domain.NetStatus == NetworkStatus.Active;
        }
    }
}
