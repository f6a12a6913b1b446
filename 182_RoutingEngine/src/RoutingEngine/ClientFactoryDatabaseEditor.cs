/*
 * Collects routes that could not start because a remote host is offline, keyed by hostname, and
 * later reports them to the status bar. ExtractControl is called once per route snapshot: an
 * uninitialised external route is recorded against each offline, non-local host of its source or
 * destination, and an active external route not owned locally raises an immediate warning.
 * EnableQueue then posts the collected warnings and empties the map, so it belongs after the
 * snapshots have been processed.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine;
    using PRIRORA.StatusBarLib;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary> Route name collator. </summary>
    internal class ClientFactoryDatabaseEditor
    {
        /// <summary> Dictionary of hostnames associated with the routes which are offline. </summary>
        private readonly Dictionary<string, HashSet<ActionResolverDatabaseEditor>> offlineRoutes;

        /// <summary> Initialises a new instance of the <see cref="ClientFactoryDatabaseEditor" /> class. </summary>
        public ClientFactoryDatabaseEditor()
        {
            offlineRoutes = new Dictionary<string, HashSet<ActionResolverDatabaseEditor>>();
        }

        internal void ExtractControl(Route route, PathOptionsDatabaseEditor snapshot)
        {
            // Only the first source and first destination are used; an empty list gives
            // default(Address), which the next check treats as a snapshot with no route.
            Address srcAddress = snapshot.AddressedRoutesSpecifier.Sources.FirstOrDefault();
            Address destAddress = snapshot.AddressedRoutesSpecifier.Destinations.FirstOrDefault();
            // Are we offered a snapshot that isn't associated with a route?
            if ((srcAddress == default(Address)) || (destAddress == default(Address)))
            {
                return;
            }

            // Be paranoid and check that the route is actually in our route database
            Route databaseRoute = snapshot.RoutingContext.Routes.GetRoute(srcAddress, destAddress);
            // Routes missing from the routing database or not external return here, so they are
            // never recorded or warned about.
            if ((databaseRoute == null) || (!RouteHelpers.IsExternalRoute(route)))
            {
                return;
            }

            // Activity states other than Uninitialised and Active take no action.
            switch (route.ActivityStatus)
            {
                // If the route is not active record it against each of its offline hosts
                case Route.Activity.Uninitialised:
                    // If the source is local and the destination host is offline, only the
                    // destination's hostname is yielded, so the route is listed under that one
                    // host.
                    foreach (string hostname in GetOfflineHostnames(srcAddress, destAddress).WhereNotNull())
                    {
                        if (!offlineRoutes.ContainsKey(hostname))
                        {
                            offlineRoutes[hostname] = new HashSet<ActionResolverDatabaseEditor>();
                        }

                        offlineRoutes[hostname].Add(new ActionResolverDatabaseEditor(srcAddress, destAddress));
                    }

                    break;

                // Raise a warning if an active route is not owned by this console
                case Route.Activity.Active:
                    if (!RouteHelpers.IsLocallyOwned(route))
                    {
                        StatusBar.SendMessage(new WarningMsgEventArgs($"Route {route.ToDecoratedString(NetManager.Instance, DecoratedStringFlags.DescriptiveValues)} is not owned by this console", MsgAssignerArgs.StatusMessageDuration.Long));
                    }

                    break;
            }
        }

        public void EnableQueue()
        {
            foreach (var hostname in offlineRoutes.Keys)
            {
                foreach (ActionResolverDatabaseEditor offLineRoute in offlineRoutes[hostname])
                {
                    StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Route offline: {0}", offLineRoute), MsgAssignerArgs.StatusMessageDuration.Long));
                }

                // For each host, the per-route warnings come first, followed by one summary naming
                // the host.
                StatusBar.SendMessage(new WarningMsgEventArgs("Some routes were not initialised because " + hostname + " is offline", MsgAssignerArgs.StatusMessageDuration.Long));
            }

            // Clearing makes each collected route reported once; later snapshots start a fresh
            // collection.
            offlineRoutes.Clear();
        }

        private static IEnumerable<string> GetOfflineHostnames(params Address[] addresses)
        {
            foreach (Address address in addresses)
            {
                // The local host short-circuits before IsHostOnline runs, so hostname is only read
                // after that call has assigned it.
                if (address.HostID.Equals(RouteHelpers.GetLocalHostId()) || IsHostOnline(address.HostID, out string hostname))
                {
                    continue;
                }

                yield return hostname;
            }
        }

        /// <summary>
        /// The hostname comes from the domain lookup before the status check, so an offline host
        /// still gets a name; a host with no domain counts as offline.
        /// </summary>
        private static bool IsHostOnline(HostID hostId, out string hostname)
        {
            var address = new Address(hostId);
            var domainName = NetManager.Instance.Domains.Lookup(address);
            hostname = domainName.ToString();

            var domain = NetManager.Instance.Domains.GetDomain(address);
            return (domain != null) && domain.NetStatus == NetworkStatus.Online;
        }
    }
}
