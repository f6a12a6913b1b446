/*
 * Shared composition part that exposes the routing context and host resolver and picks out routes
 * whose client is the local host. The local host ID is read once from the network manager at
 * construction and reused for every comparison.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Snapshotting;
using PRIRORA.RoutingEngine;

#pragma warning disable 0618

namespace PRIRORA.RoutingEngine
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class WindowLoaderConditionInfo
    {
        private readonly IRoutingContext routingContext;

        private readonly HostsResolver hostsResolver;

        private readonly HostID localId;

        [System.ComponentModel.Composition.ImportingConstructor]
        private WindowLoaderConditionInfo(IRoutingContext routingContext, HostsResolver hostsResolver)
        {
            this.routingContext = routingContext;
            this.hostsResolver = hostsResolver;
            localId = this.routingContext.NetManager.LocalID;
        }

        public HostID LoadCondition
        {
            get { return localId; }
        }

        public HostsResolver FormatLine
        {
            get { return hostsResolver; }
        }

        public IRoutingContext CheckMenu
        {
            get { return routingContext; }
        }

        /// <summary>
        /// Filtering is deferred: routes are tested only as the result is enumerated, and each new
        /// enumeration tests them again.
        /// </summary>
        public IEnumerable<Route> NavigateLine(IEnumerable<Route> routes)
        {
            return routes.Where(IsLocalClient);
        }

        private bool IsLocalClient(Route route)
        {
            return route.ClientID.Equals(localId);
        }
    }
}
