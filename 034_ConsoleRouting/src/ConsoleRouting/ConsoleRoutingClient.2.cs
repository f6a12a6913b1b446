/*
 * Connects the console to the routing engine as the routing client for the local host, and keeps
 * each route's parameter control in step with that route's lifecycle. On creation it registers a
 * streaming node for the local host with the router, records itself in the client registry under
 * the local host's id, and then subscribes to domain parameter changes. Route callbacks are
 * forwarded to ParameterControl: made routes attach, unmade routes detach, adjusted routes
 * refresh, and failed routes produce a status bar warning. When a domain's parameters change,
 * every route of this client within that domain is reattached.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    [Export(typeof(IRoutingClient))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ConsoleRoutingClient : IRoutingClient
    {
        #region Attributes

        /// <summary>
        /// Taken from the NetManager singleton when the object is built and used for every later
        /// domain lookup.
        /// </summary>
        private readonly NetManager netManager;
        /// <summary>
        /// Cached once in the constructor, so ClientId returns the same local host id for the life
        /// of the object.
        /// </summary>
        private readonly HostID localId;

        #endregion Attributes

        #region Constructors

        /// <summary>
        /// Composition calls this private constructor with its imports, and the Shared policy means
        /// one instance per container. Registration comes before the event subscription, so
        /// parameter-change handling only starts once the router and client registry already know
        /// this client.
        /// </summary>
        [ImportingConstructor]
        private ConsoleRoutingClient(Router router, DynamicStreamingNode.Factory dynamicStreamingNodeFactory)
        {
            netManager = NetManager.Instance;
            localId = netManager.LocalId;

            RegisterWithRouter(router, dynamicStreamingNodeFactory);

            netManager.Domains.DomainParametersChanged += HandleDomainParametersChanged;
        }

        #endregion Constructors

        #region Methods

        private void RegisterWithRouter(Router router, DynamicStreamingNode.Factory dynamicStreamingNodeFactory)
        {
            // The local domain is fetched by the local id and cast with "as", so the result is
            // null if that domain is not a Host.
            Host localHost = netManager.Domains.GetDomain(new Address(netManager.LocalId)) as Host;
            DynamicStreamingNode dynamicStreamingNode = dynamicStreamingNodeFactory.BuildNode(localHost);
            router.StreamManager.RegisterStreamingNode(dynamicStreamingNode);

            // The key is ClientId, the local host id, which is also the id
            // HandleDomainParametersChanged uses to query this client's routes.
            RoutingClientRegistry.Register(ClientId, this);
        }

        #endregion Methods

        #region IRoutingClient Members

        public HostID ClientId
        {
            get { return localId; }
        }

        public void HandleRouteMade(Route route)
        {
            ParameterControl.Attach(route);
        }

        /// <summary>
        /// Does nothing; parameter control is attached when the route is made, not when it is
        /// initialised.
        /// </summary>
        public void HandleRouteInitialised(Route route)
        {
        }

        public void HandleRouteUnmade(Route route)
        {
            ParameterControl.Detach(route);
        }

        public void HandleRouteAdjusted(Route route)
        {
            ParameterControl.Refresh(route);
        }

        public void HandleMakeRouteFailed(Route failedRoute, Result failureResult)
        {
            // The text reads "Failed to make {route description}: {reason}.", built by
            // route2String and the result's description.
            StatusBar.SendMessage(new WarningMsgEventArgs($"Failed to make {route2String(failedRoute)}: {failureResult.ToDescription()}."));
        }

        private string route2String(Route route)
        {
            // Wraps LookupDomain so each end of the route is shown as the domain found for its
            // address; the interpolation calls ToString on that object.
            var addressToSsString = new Func<AuthenticatedAddress, object>(LookupDomain);
            return $"{route.RoutedSignal.ToDescription()} route from {addressToSsString(route.Source)} to {addressToSsString(route.Destination)}";
        }
        #endregion

        private void HandleDomainParametersChanged(object sender, ParametersEventArgs<Address> e)
        {
            var id = e.Id;
            // Only routes owned by this client that lie within the changed domain are touched;
            // Reattach detaches both directions of control and then attaches them again, so
            // controllers pick up the new parameters.
            foreach (var route in RouteDatabase.Instance.GetRoutesOfClient(ClientId).WithinDomain(id))
            {
                ParameterControl.Reattach(route);
            }
        }

        private object LookupDomain(AuthenticatedAddress address)
        {
            return netManager.Domains.Lookup(address.Address);
        }
    }
}
