/*
 * Shared routing client that ties route lifecycle events to ParameterControl. Its constructor
 * registers a dynamic streaming node for the local host and registers itself with the router under
 * the local host ID, then subscribes to domain parameter changes. Made routes attach control,
 * unmade routes detach it and adjusted routes refresh it. A parameter change on a domain
 * reattaches each of this client's routes within that domain. Each route handler returns
 * Result.Success whatever ParameterControl does, and a failed make shows a long status-bar
 * warning.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    [Export(typeof (IRoutingClient))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ParameterControlRoutingClient : IRoutingClient
    {
        private readonly NetManager netManager;
        private readonly RouteDatabase routeDatabase;
        /// <summary>
        /// The local host ID, used both as the key in the router's client registry and to fetch
        /// this client's routes.
        /// </summary>
        private readonly HostID clientId;


        [ImportingConstructor]
        private ParameterControlRoutingClient(RouteDatabase routeDatabase, Router router, DynamicStreamingNode.Factory nodeFactory)
        {
            this.netManager = NetManager.Instance;
            this.clientId = this.netManager.LocalId;
            this.routeDatabase = routeDatabase;

            // Registration happens before the parameter-change subscription, so the handler only
            // runs once the client is known to the router.
            RegisterWithRouter(router, nodeFactory);
            this.netManager.Domains.DomainParametersChanged += OnDomainParametersChanged;
        }


        private void RegisterWithRouter(Router router, DynamicStreamingNode.Factory nodeFactory)
        {
            // The as cast yields null if the domain at the local address is not a Host, and that
            // value goes to BuildNode unchecked.
            Host localHost = netManager.Domains.GetDomain(new Address(netManager.LocalId)) as Host;
            DynamicStreamingNode dynamicNode = nodeFactory.BuildNode(localHost);

            router.StreamManager.RegisterStreamingNode(dynamicNode);
            router.ClientManager.Registry.Register(ClientId, this);
        }


        public HostID ClientId
        {
            get { return clientId; }
        }

        #region IRoutingClient Members

        /// <summary>
        /// Attempts to synchronise the control points with the newly-made route.
        /// </summary>
        public Result HandleRouteMade(Route route)
        {
            ParameterControl.Attach(route);

            return Result.Success;
        }

        /// <summary>
        /// Initialisation needs no control work and always succeeds.
        /// </summary>
        public Result HandleRouteInitialised(Route route)
        {
            return Result.Success;
        }

        /// <summary>
        /// Breaks any established physical control links.
        /// </summary>
        public Result HandleRouteUnmade(Route route)
        {
            ParameterControl.Detach(route);

            return Result.Success;
        }

        /// <summary>Re-establishes control over the route's destination and source.</summary>
        public Result HandleRouteAdjusted(Route route)
        {
            ParameterControl.Refresh(route);

            return Result.Success;
        }

        /// <summary>
        /// Displays an appropriate warning showing
        /// which destination failed to control which source.
        /// </summary>
        public void HandleMakeRouteFailed(Route failedRoute, Result failureResult)
        {
            // The warning reads like "Failed to make <signal> route from <source domain> to
            // <destination domain>: <failure description>.".
            string s = DescribeRoute(failedRoute);
            StatusBar.SendMessage(new WarningMsgEventArgs(
                                      $"Failed to make {s}: {failureResult.ToDescription()}.",
                                      MsgAssignerArgs.StatusMessageDuration.Long));
        }

        #endregion

        private string DescribeRoute(Route route)
        {
            // Domain names come back as object, so the interpolation below formats them with
            // ToString.
            Func<AuthenticatedAddress, object> func = LookupDomain;

            return $"{route.RoutedSignal.ToDescription()} route from {func(route.Source)} to {func(route.Destination)}";
        }

        private void OnDomainParametersChanged(object sender, ParametersEventArgs<Address> e)
        {
            Address address = e.Id;

            // The routes are narrowed to this client's routes, then to those within the changed
            // domain across every IoStyle.
            foreach (Route route in
                     routeDatabase.GetRoutesOfClient(ClientId).WithinDomain(address,
                                                      IoStyle.All))
            {
                // A full Reattach is used here rather than Refresh, so control links are rebuilt
                // from scratch after a parameter change.
                ParameterControl.Reattach(route);
            }
        }

        private object LookupDomain(AuthenticatedAddress authenticatedAddress)
        {
            return this.netManager.Domains.Lookup(authenticatedAddress.Address);
        }
    }
}
