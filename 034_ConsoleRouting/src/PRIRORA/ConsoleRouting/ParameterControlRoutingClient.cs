/*
 * Serves as the local host's routing client. It builds and registers a streaming node for the host
 * domain, registers itself under the local host ID, and keeps parameter control in step with its
 * routes. Route made, unmade and adjusted events map to Attach, Detach and Refresh on
 * ParameterControlConnector, and a failed route becomes a long warning on the status bar. When a
 * domain's parameters change, every route of this client within that domain is reattached.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using Result = PRIRORA.RoutingEngine.Result;

namespace PRIRORA.ConsoleRouting
{
    /// <summary>
    ///     Attaches parameter controllers along routes and reports routes that could not be made.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRoutingClient))]
    internal class ParameterControlRoutingClient : IRoutingClient
    {
        private readonly NetManager _ev;
        private readonly HostID _hostId;

        [ImportingConstructor]
        private ParameterControlRoutingClient(Router router, DynamicStreamingNode.Factory factory)
        {
            _ev                                    =  NetManager.Instance;
            // The host ID is read once, so ClientId stays fixed for the life of the object.
            _hostId                                =  _ev.LocalId;
            Initialise(router, factory);
            // The handler is subscribed only after Initialise has registered the node and the
            // client.
            _ev.Domains.DomainParametersChanged += HandleDomainParametersChanged;
        }

        private void Initialise(Router router, DynamicStreamingNode.Factory factory)
        {
            // The "as Host" cast gives null if the local address's domain is not a Host, and that
            // null goes on to BuildNode unchanged.
            var hostDomain = _ev.Domains.GetDomain(new Address(_ev.LocalId)) as Host;

            var node = factory.BuildNode(hostDomain);

            router.RouteStreamer.RegisterStreamingNode(node);

            // The client is registered under ClientId, which is the local host ID.
            RoutingClientRegistry.Register(ClientId, this);
        }

        //--------------------------------------------------------------------------------------------------------------

        #region IRoutingClient members

        public HostID ClientId => _hostId;

        public void HandleRouteMade(Route route)
        {
            ParameterControlConnector.Attach(route);
        }

        public void HandleRouteInitialised(Route route)
        {
            //No action required here.
        }

        public void HandleRouteUnmade(Route route)
        {
            ParameterControlConnector.Detach(route);
        }

        public void HandleRouteAdjusted(Route route)
        {
            ParameterControlConnector.Refresh(route);
        }

        public void HandleMakeRouteFailed(Route failedRoute, Result failureResult)
        {
            var s = DescribeRoute(failedRoute);

            // The message reads, for example, "Failed to make <signal> route from <source domain>
            // to <destination domain>: <reason>." and is shown for the long duration.
            StatusBar.SendMessage(new WarningMsgEventArgs($"Failed to make {s}: {failureResult.ToDescription()}.", NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
        }

        #endregion

        private string DescribeRoute(Route route)
        {
            // Interpolation formats each endpoint's looked-up domain object, so a null lookup
            // shows as empty text.
            Func<AuthenticatedAddress, object> lookupDomainDisplay = LookupDomainDisplay;

            return $"{route.RoutedSignal.ToDescription()} route from {lookupDomainDisplay(route.Source)} to {lookupDomainDisplay(route.Destination)}";
        }

        //--------------------------------------------------------------------------------------------------------------

        private void HandleDomainParametersChanged(object sender, ParametersEventArgs<Address> e)
        {
            var address = e.Id;

            // This client's routes are filtered by the changed domain's address. Each match is
            // detached and then attached again, so its controllers pick up the new parameters.
            foreach (var route in RouteDatabase.Instance.GetRoutesOfClient(ClientId).WithinDomain(address))
            {
                ParameterControlConnector.Reattach(route);
            }
        }

        //--------------------------------------------------------------------------------------------------------------

        private object LookupDomainDisplay(AuthenticatedAddress address)
        {
            // Only the plain Address part of the authenticated address is used for the lookup.
            return _ev.Domains.Lookup(address.Address);
        }
    }
}
