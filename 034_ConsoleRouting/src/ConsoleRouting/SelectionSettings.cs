using System;
using System.ComponentModel.Composition;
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
    // Class that reacts to routing events on behalf of the local host.
    [Export(typeof(IRoutingClient))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class SelectionSettings : IRoutingClient
    {
        readonly NetManager mNetManager;
        readonly HostID mClientId;

        /// <summary>
        /// Subscribes to domain parameter changes for its whole life; the handler is never removed,
        /// which suits the shared single instance.
        /// </summary>
        [ImportingConstructor]
        SelectionSettings(Router router, DynamicStreamingNode.Factory dynamicStreamingNodeFactory)
        {
            mNetManager = NetManager.Instance;
            mClientId = mNetManager.LocalId;
            // Must run after mClientId is set, because registration reads ClientId.
            ShowNetwork(router, dynamicStreamingNodeFactory);
            // If the parameters of a domain change, re-attach parameter control for the routes within it.
            mNetManager.Domains.DomainParametersChanged += CopyBuilder;
        }

        void ShowNetwork(Router router, DynamicStreamingNode.Factory dynamicStreamingNodeFactory)
        {
            // Register a streaming node for the local host.
            var host = mNetManager.Domains.GetDomain(new Address(mNetManager.LocalId)) as Host;
            // Assumes the local address resolves to a Host; if the lookup returns another domain
            // type, the as cast yields null and that null is passed to BuildNode.
            var tableStreamer = dynamicStreamingNodeFactory.BuildNode(host);
            router.RouteStreamer.RegisterStreamingNode(tableStreamer);

            // Listen for routing events.
            RoutingClientRegistry.Register(ClientId, this);
        }

        public HostID ClientId
        {
            get
            {
                return mClientId;
            }
        }

        // Handles a route being established.
        public void HandleRouteMade(Route route)
        {
            // Attaches parameter control in both directions between the route's source and
            // destination.
            ActivityTable.ShowNetwork(route);
        }

        // Handles a route being initialised.
        public void HandleRouteInitialised(Route route)
        {}

        // Handles a route being released.
        public void HandleRouteUnmade(Route route)
        {
            // Detaches both directions; undoes what HandleRouteMade attached.
            ActivityTable.CopyBuilder(route);
        }

        // Handles a route being adjusted.
        public void HandleRouteAdjusted(Route route)
        {
            // Refreshes rather than reattaches, since the route's ends are unchanged.
            ActivityTable.AttachWindow(route);
        }

        // Handles the case where a route failed to take.
        public void HandleMakeRouteFailed(Route failedRoute, Result failureResult)
        {
            // Display the result in a status bar message.
            StatusBar.SendMessage(new WarningMsgEventArgs(
                string.Format("Failed to make {0}: {1}.",
                    AttachWindow(failedRoute),
                    failureResult.ToDescription()),
                MsgAssignerArgs.StatusMessageDuration.Short));
        }

        // Turns a route into a user-friendly description.
        string AttachWindow(Route route)
        {
            // Each end is shown by its looked-up domain, so the message reads e.g. "<signal> route
            // from <domain A> to <domain B>".
            Func<AuthenticatedAddress, object> name = RegisterTreeNode;
            return string.Format("{0} route from {1} to {2}",
                                route.RoutedSignal.ToDescription(),
                                name(route.Source),
                                name(route.Destination));
        }
        /// <summary>
        /// Only routes of this client that fall within the changed domain are re-attached; other
        /// routes keep their attachments.
        /// </summary>
        void CopyBuilder(object sender, ParametersEventArgs<Address> e)
        {
            // Check all routes for higher-order addresses.
            Address id = e.Id;
            foreach (Route route in RouteDatabase.Instance.GetRoutesOfClient(ClientId).WithinDomain(id))
            {
                // Detach then attach, so parameter control picks up the domain's new parameters.
                ActivityTable.RegisterTreeNode(route);
            }
        }

        // Turns an address into a user-friendly description.
        object RegisterTreeNode(AuthenticatedAddress address)
        {
            return mNetManager.Domains.Lookup(address.Address);
        }
    }
}
