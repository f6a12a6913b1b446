/*
 * Reports which routes touch the local console's LDE virtual tie line area and signals when such a
 * route is added or removed. The constructor subscribes to the route database's add and remove
 * events, and the handler filters them through the area check. Addresses are gathered by querying
 * the database on each access rather than by caching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.DanteBulkIO.Reporting
{
    public sealed class LdeVtlRoutesReporter
    {
        public LdeVtlRoutesReporter()
        {
            RouteDatabase.Instance.AddedRoute += RouteDatabaseRouteChanged;
            RouteDatabase.Instance.RemovedRoute += RouteDatabaseRouteChanged;
        }

        public event EventHandler LdeVirtualTieLineRoutesChanged;
        private void FireRoutesChangedEvent()
        {
            LdeVirtualTieLineRoutesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// For each route, the end that lies in the area is taken, and the source end wins when
        /// both ends do; duplicates collapse in the set.
        /// </summary>
        public HashSet<Address> AddressesOfRoutedLdeVirtualTieLines =>
            LdeVirtualTieLineRoutes.Select(
                route => LocalConsoleLdeVirtualTieLinesArea.Nests(route.Source.Address)
                    ? route.Source.Address
                    : route.Destination.Address).ToHashSet();

        private static IEnumerable<Route> LdeVirtualTieLineRoutes =>
            RouteDatabase.Instance.GetRoutesWithinDomain(LocalConsoleLdeVirtualTieLinesArea,
                default(RoutingAssignerArgs.IoStyle));

        private bool RouteInvolvesLdeVtl(Route route)
        {
            PriroraAssert.Assert(route != null, "RouteInvolvesLdeVtl: route is null");
            return LocalConsoleLdeVirtualTieLinesArea.Nests(route.Source.Address) ||
                   LocalConsoleLdeVirtualTieLinesArea.Nests(route.Destination.Address);
        }

        private void RouteDatabaseRouteChanged(object sender, RouteEventArgs eventArgs)
        {
            // Route changes that touch no LDE tie line are ignored, so listeners refresh only on
            // relevant changes.
            if (RouteInvolvesLdeVtl(eventArgs.Route))
            {
                FireRoutesChangedEvent();
            }
        }

        /// <summary>
        /// Resolved once per type from the local host provider, before any instance uses the area.
        /// </summary>
        private static readonly HostID LocalConsoleHostID =
            UtilsLib.Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID;

        /// <summary>
        /// An address built from only the host and sub-host, used as the area that Nests checks
        /// other addresses against.
        /// </summary>
        private static readonly Address LocalConsoleLdeVirtualTieLinesArea =
            new Address(LocalConsoleHostID, (ushort)SubHostIdExtensions.LdeVirtualTieLinesSubHostID);
    }
}
