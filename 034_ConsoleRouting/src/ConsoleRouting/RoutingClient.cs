/*
 * Acts as the routing client for the local host. On creation it builds a streaming node for the
 * local host and registers that node and this client with the router. It also subscribes to domain
 * parameter changes. Route events from the router become parameter-control attach, detach or
 * refresh calls, and a failed route make is shown as a long warning on the status bar. When a
 * domain's parameters change, every route of this client within that domain is reattached.
 */
using PRIRORA.DspIO;
using PRIRORA.GpiIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;


namespace ConsoleRouting
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IRoutingClient))]
	internal class RoutingClient : IRoutingClient
	{
		private readonly NetManager _netmanager;

		private readonly HostID _hostId;

		private readonly RouteDatabase _routeDatabase;


		#region Constructor

		[ImportingConstructor]
		private RoutingClient(
			RouteDatabase         routes,
			Router                router,
			DynamicStreamingNode.Factory dynamicNodeFactory)
		{
			_netmanager = NetManager.Instance;
			_hostId = _netmanager.LocalId;
			_routeDatabase = routes;

			InitialiseLocalNode(router, dynamicNodeFactory);

			_netmanager.Domains.DomainParametersChanged += this.OnAnyDestinationChanged;
		}

		private void InitialiseLocalNode(Router router, DynamicStreamingNode.Factory dynamicNodeFactory)
		{
			Host localHost = _netmanager.Domains.GetDomain(new Address(_netmanager.LocalId)) as Host;
			DynamicStreamingNode localNode = dynamicNodeFactory.BuildNode(localHost);
			router.StreamManager.RegisterStreamingNode(localNode);
			// Registration uses ClientId, which returns _hostId, so _hostId must be assigned
			// before this method runs.
			router.ClientManager.Registry.Register(this.ClientId, this);
		}
		#endregion


		#region IRoutingClient members

		public HostID ClientId => _hostId;

		public Result HandleRouteMade(Route route) {
			ParameterControl.Attach(route);
			return Result.Ok;
		}

		/// <summary>
		/// Initialisation needs no parameter-control work, because only made, unmade and adjusted
		/// routes change controller pairings.
		/// </summary>
		public Result HandleRouteInitialised(Route route) => Result.Ok;

		public Result HandleRouteUnmade(Route route) {
			ParameterControl.Detach(route);
			return Result.Ok;
		}

		public Result HandleRouteAdjusted(Route route) {
			ParameterControl.Refresh(route);
			return Result.Ok;
		}

		public void HandleMakeRouteFailed(
			Route failedRoute,
			Result failureResult)
		{
			// The message names the signal type, the domains at both ends and the failure
			// description.
			string message = string.Format(
				"Failed to make {0}: {1}.",
				DescribeRoute(failedRoute),
				failureResult.ToDescription());

			StatusBar.SendMessage(new WarningMsgEventArgs(
				message,
				MsgAssignerArgs.StatusMessageDuration.Long,
				default(Guid)));
		}

		private string DescribeRoute(Route route) {
			Func<AuthenticatedAddress, object> decorate = this.LookupDomain;
			return $"{route.RoutedSignal.ToDescription()} route from {decorate(route.Source)} to {decorate(route.Destination)}";
		}
		#endregion


		#region Event handlers

		private void OnAnyDestinationChanged(
			object sender,
			ParametersEventArgs<Address> e)
		{
			Address domainAddress = e.Id;

			// The routes are narrowed first to this client's own, then to those with either end in
			// the changed domain. Each one is reattached so its controllers pick up the new
			// parameters.
			IEnumerable<Route> routes = _routeDatabase
				.GetRoutesOfClient(this.ClientId)
				.WithinDomain(domainAddress, RoutingAssignerArgs.IoStyle.Both);

			foreach( Route route in routes )
				ParameterControl.Reattach(route);
		}
		#endregion
		private object LookupDomain(AuthenticatedAddress address) => _netmanager.Domains.Lookup(address.Address);
	}
}
