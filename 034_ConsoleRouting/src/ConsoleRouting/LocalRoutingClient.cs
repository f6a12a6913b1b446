/*
 * Serves as the routing client for the local host, built by MEF as one shared instance. On
 * construction it registers a streaming node for the local host's domain with the router and
 * records itself in RoutingClientRegistry under the local host ID. Route lifecycle callbacks are
 * passed to RouteParameterControl, so parameter controllers follow routes as they are made,
 * adjusted and unmade. A failed make is reported as a long status bar warning. When a domain's
 * parameters change, each of this client's routes within that domain is reattached.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace ConsoleRouting {
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRoutingClient))]
    internal class LocalRoutingClient : IRoutingClient {
        private readonly NetManager netManager;
        private readonly HostID hostId;

        [ImportingConstructor]
        private LocalRoutingClient(Router router, DynamicStreamingNode.Factory nodeFactory) {
            netManager = NetManager.Instance;
            // hostId must be assigned before Initialise runs, because registration reads ClientId,
            // which returns this field.
            this.hostId = netManager.LocalId;
            Initialise(router, nodeFactory);
            // The subscription comes after Initialise, so parameter changes are only handled once
            // the node and the client registration exist.
            netManager.Domains.DomainParametersChanged += HandleChangedDomainParameters;
        }

        private void Initialise(Router router, DynamicStreamingNode.Factory nodeFactory) {
            // The as cast yields null when the domain found for the local address is not a Host.
            var localHost = netManager.Domains.GetDomain(new Address(netManager.LocalId)) as Host;
            DynamicStreamingNode sourceNode = nodeFactory.BuildNode(localHost);
            router.RouteStreamer.RegisterStreamingNode(sourceNode);
            RoutingClientRegistry.Register(ClientId, this);
        }

        public HostID ClientId {
            get { return hostId; }
        }

        public void HandleRouteMade(Route route) {
            RouteParameterControl.Attach(route);
        }

        public void HandleRouteInitialised(Route route) {
        }

        public void HandleRouteUnmade(Route route) {
            RouteParameterControl.Detach(route);
        }

        public void HandleRouteAdjusted(Route route) {
            RouteParameterControl.Refresh(route);
        }

        public void HandleMakeRouteFailed(Route failedRoute, Result failureResult) {
            // Example message: "Failed to make <signal> route from <source domain> to <destination
            // domain>: <result description>.", with each domain found by LookupDomain from the
            // route's endpoint address.
            StatusBar.SendMessage(new PRIRORA.NetworkTypes.WarningMsgEventArgs(
                string.Format("Failed to make {0}: {1}.",
                    DescribeRoute(failedRoute), failureResult.ToDescription()),
                PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long, default(Guid)));
        }

        private string DescribeRoute(Route route) {
            Func<AuthenticatedAddress, object> describeAddress =
                new Func<AuthenticatedAddress, object>(LookupDomain);

            return string.Format("{0} route from {1} to {2}",
                route.RoutedSignal.ToDescription(),
                describeAddress(route.Source),
                describeAddress(route.Destination));
        }

        private void HandleChangedDomainParameters(object sender, ParametersEventArgs<Address> e) {
            Address id = e.Id;
            // Only routes owned by this client and lying within the changed domain are reattached;
            // other routes keep their current attachments.
            foreach (Route route in RouteDatabase.Instance.GetRoutesOfClient(ClientId).WithinDomain(id))
            {
                RouteParameterControl.Reattach(route);
            }
        }

        private object LookupDomain(AuthenticatedAddress address) {
            return netManager.Domains.Lookup(address.Address);
        }
    }
}
