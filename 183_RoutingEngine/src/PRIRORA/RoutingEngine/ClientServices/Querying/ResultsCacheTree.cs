using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    /// <summary>
    /// Keeps a query session's results caches up to date from its begin to its end: the routes
    /// the routing server makes and unmakes, and the names and network status of domains, are
    /// handed to the session as they change.
    /// </summary>
    internal sealed class ResultsCacheTree : IDisposable
    {
        private QuerySession session;
        private readonly RoutingServer routingServer;
        private readonly DomainsManager domains;

        public ResultsCacheTree(QuerySession session)
        {
            this.session = session;
            IRoutingContext routingContext = session.Context.RoutingContext;
            if (routingContext == null)
            {
                return;
            }

            routingServer = routingContext.RoutingServer;
            domains = routingContext.NetManager.Domains;
            routingServer.RouteMade += OnRouteMade;
            routingServer.RouteUnmade += OnRouteUnmade;
            domains.DomainNameChanged += OnDomainNameChanged;
            domains.DomainNetworkStatusChanged += OnDomainNetworkStatusChanged;
        }

        private void OnRouteMade(object sender, RouteEventArgs e)
        {
            session?.HandleRoutesMade(new[] { e.Route });
        }

        private void OnRouteUnmade(object sender, RouteEventArgs e)
        {
            session?.HandleRoutesUnmade(new[] { e.Route });
        }

        private void OnDomainNameChanged(object sender, NameChangedEventArgs<Address> e)
        {
            session?.RefreshQueryResults(new[] { e });
        }

        private void OnDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e)
        {
            session?.RefreshQueryResults(new[] { e });
        }

        public void Dispose()
        {
            if (routingServer != null)
            {
                routingServer.RouteMade -= OnRouteMade;
                routingServer.RouteUnmade -= OnRouteUnmade;
                domains.DomainNameChanged -= OnDomainNameChanged;
                domains.DomainNetworkStatusChanged -= OnDomainNetworkStatusChanged;
            }

            session = null;
        }
    }
}
