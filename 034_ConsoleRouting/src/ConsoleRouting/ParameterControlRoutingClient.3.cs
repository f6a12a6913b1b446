/*
 * Acts as the local host's routing client and keeps parameter control links in step with routes.
 * It attaches links when a route is made, refreshes them when it is adjusted and detaches them
 * when it is unmade. It shows a status bar warning when making a route fails. It also listens for
 * parameter changes on any domain and reattaches every route of this client within that domain.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

using Routes = System.Collections.Generic.IEnumerable<PRIRORA.RoutingEngine.Route>;
namespace ConsoleRouting
{
	[Export]
	[Export(typeof(IRoutingClient))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class ParameterControlRoutingClient : IRoutingClient
	{
		[ImportingConstructor]
		private ParameterControlRoutingClient(NetManager netManager, RouteDatabase routeDatabase, ParameterControlLinker linker)
		{
			this.netManager = netManager;
			// The client id is read from the local host id once, at construction.
			// RouterConfiguration registers the client under this id.
			this.clientId = netManager.LocalId;
			this.routeDatabase = routeDatabase;
			this.linker = linker;
			netManager.Domains.DomainParametersChanged += this.OnDomainParametersChanged;
		}

		public HostID ClientId => this.clientId;

		/// <summary>
		/// Success is returned whatever the linker's result, because attach failures are only
		/// traced.
		/// </summary>
		public Result HandleRouteMade(Route route)
		{
			this.linker.Attach(route);
			return Result.Success;
		}

		/// <summary>
		/// Initialisation needs no control linking, since linking is done when the route is made.
		/// </summary>
		public Result HandleRouteInitialised(Route route)
		{
			return Result.Success;
		}

		public Result HandleRouteUnmade(Route route)
		{
			this.linker.Detach(route);
			return Result.Success;
		}

		public Result HandleRouteAdjusted(Route route)
		{
			this.linker.Refresh(route);
			return Result.Success;
		}

		public void HandleMakeRouteFailed(Route failedRoute, Result failureResult)
		{
			StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Failed to make {0}: {1}.", this.DescribeRoute(failedRoute), failureResult.ToDescription()), MsgAssignerArgs.StatusMessageDuration.Long, default(Guid)));
		}

		private string DescribeRoute(Route route)
		{
			Func<AuthenticatedAddress, object> lookupAddress = delegate(AuthenticatedAddress address)
			{
				return this.netManager.Domains.Lookup(address.Address);
			};
			return string.Format("{0} route from {1} to {2}", route.RoutedSignal.ToDescription(), lookupAddress(route.Source), lookupAddress(route.Destination));
		}

		private void OnDomainParametersChanged(object sender, ParametersEventArgs<Address> e)
		{
			Address address = e.Id;
			// The cast gives the route database's result the routes sequence type before
			// WithinDomain is applied. IoStyle.Any selects the routes in this domain whatever
			// their input or output style.
			foreach (Route route in ((Routes)this.routeDatabase.GetRoutesOfClient(this.ClientId)).WithinDomain(address, RoutingAssignerArgs.IoStyle.Any))
			{
				this.linker.Reattach(route);
			}
		}

		private readonly NetManager netManager;

		private readonly RouteDatabase routeDatabase;

		private readonly ParameterControlLinker linker;

		private readonly HostID clientId;
	}
}
