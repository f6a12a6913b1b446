/*
 * Keeps hardware parameter controllers in step with the routes of the local host. The composition
 * container creates one shared instance and passes the router and a streaming-node factory to the
 * importing constructor. The constructor builds a streaming node for the local host's domain,
 * registers it with the router's route streamer, and registers this client under the local host
 * ID. The router then calls the IRoutingClient members as routes change, and each call is passed
 * to ParameterControl. A domain-parameter change detaches and re-attaches the controllers of this
 * client's routes in that domain.
 */
using System;

namespace ConsoleRouting
{
	/// <summary>
	///   A routing client that keeps the hardware parameter controllers of the local host's
	///   routes attached.
	/// </summary>
	[System.ComponentModel.Composition.PartCreationPolicy (
		System.ComponentModel.Composition.CreationPolicy.Shared
		)]
	[System.ComponentModel.Composition.Export (
		typeof (PRIRORA.RoutingEngine.IRoutingClient)
		)]
	internal class ConsoleRoutingClient : PRIRORA.RoutingEngine.IRoutingClient
	{
		#region Construction

		/// <summary>
		/// Runs once, when the shared part is composed, so the registrations and the event
		/// subscription below happen a single time.
		/// </summary>
		[System.ComponentModel.Composition.ImportingConstructor()]
		private ConsoleRoutingClient (
			PRIRORA.RoutingEngine.Router router,
			PRIRORA.RoutingEngine.Streaming.DynamicStreamingNode.Factory nodeFactory
			)
		{
			this.netManager = PRIRORA.SolraLor.NetManager.Instance;
			this.localId = this.netManager.LocalId;
			// localId must be set first because RegisterStreamingNode registers the client under
			// ClientId, which returns localId; swapping these lines would register it under an
			// unset ID.
			RegisterStreamingNode (router, nodeFactory);
			// From here on, every domain parameter change on the network manager reaches
			// HandleDomainParametersChanged for as long as this shared instance lives.
			this.netManager.Domains.DomainParametersChanged +=
				new EventHandler <PRIRORA.SolraLor.Parameters.ParametersEventArgs <PRIRORA.SolraLor.Address>> (HandleDomainParametersChanged);
		}

		private void RegisterStreamingNode (
			PRIRORA.RoutingEngine.Router router,
			PRIRORA.RoutingEngine.Streaming.DynamicStreamingNode.Factory nodeFactory
			)
		{
			PRIRORA.SolraLor.Domains.Host host =
				(this.netManager.Domains.GetDomain (new PRIRORA.SolraLor.Address (this.netManager.LocalId)) as PRIRORA.SolraLor.Domains.Host);
			PRIRORA.RoutingEngine.Streaming.DynamicStreamingNode streamingNode =
				nodeFactory.BuildNode (host);
			router.RouteStreamer.RegisterStreamingNode (streamingNode);
			// Registering under ClientId lets the route database report this client's routes,
			// which HandleDomainParametersChanged depends on.
			PRIRORA.RoutingEngine.RoutingClientRegistry.Register (ClientId, this);
		}

		#endregion Construction

		#region Properties

		public PRIRORA.SolraLor.HostID ClientId => localId;

		#endregion Properties

		#region IRoutingClient Members

		/// <summary>
		/// ParameterControl attaches in both directions: controllers at the destination to the
		/// source's parameters, and controllers at the source to the destination's parameters.
		/// </summary>
		public void HandleRouteMade (
			PRIRORA.RoutingEngine.Route route
			)
		{ ParameterControl.AttachControllers (route); }

		/// <summary>
		/// Initialisation needs no controller work, because attachment already happened in
		/// HandleRouteMade.
		/// </summary>
		public void HandleRouteInitialised (
			PRIRORA.RoutingEngine.Route route
			)
		{ }

		public void HandleRouteUnmade (
			PRIRORA.RoutingEngine.Route route
			)
		{ ParameterControl.DetachControllers (route); }

		public void HandleRouteAdjusted (
			PRIRORA.RoutingEngine.Route route
			)
		{ ParameterControl.RefreshControllers (route); }

		/// <summary>
		/// Posts a long-lived warning of the form "Failed to make &lt;signal&gt; route from
		/// &lt;source domain&gt; to &lt;destination domain&gt;: &lt;result description&gt;.", with
		/// an empty Guid.
		/// </summary>
		public void HandleMakeRouteFailed (
			PRIRORA.RoutingEngine.Route failedRoute,
			PRIRORA.RoutingEngine.Result failureResult
			)
		{
			PRIRORA.StatusBarLib.StatusBar.SendMessage (
				new PRIRORA.NetworkTypes.WarningMsgEventArgs (
					string.Format (
						"Failed to make {0}: {1}.",
						DescribeRoute (failedRoute),
						PRIRORA.UtilsLib.EnumExtensions.ToDescription (failureResult)
						),
					PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long,
					default (Guid)
					)
				);
		}

		/// <summary>
		///   Builds a description of a route.
		/// </summary>
		private string DescribeRoute (
			PRIRORA.RoutingEngine.Route route
			)
		{
			Func <PRIRORA.SolraLor.Permissions.AuthenticatedAddress, object> findDomain =
				new Func <PRIRORA.SolraLor.Permissions.AuthenticatedAddress, object> (this.LookupDomain);
			string result =
				string.Format (
					"{0} route from {1} to {2}",
					PRIRORA.UtilsLib.EnumExtensions.ToDescription (route.RoutedSignal),
					findDomain (route.Source),
					findDomain (route.Destination)
					);
			return result;
		}

		/// <summary>
		///  Lookup domain for address.
		/// </summary>
		private object LookupDomain (
			PRIRORA.SolraLor.Permissions.AuthenticatedAddress address
			)
		{ return this.netManager.Domains.Lookup (address.Address); }

		/// <summary>
		///	Re-attaches the parameter controllers of this client's routes within a domain
		///   whose parameters have just been changed.
		/// </summary>
		/// <param name="e">
		///	Description of the domain parameter change event.
		/// </param>
		private void HandleDomainParametersChanged (
			Object sender,
			PRIRORA.SolraLor.Parameters.ParametersEventArgs <PRIRORA.SolraLor.Address> e
			)
		{
			// Each matching route is detached and then attached again, so its controllers pick up
			// the changed parameters; IoStyle.All includes routes at either end of the domain.
			PRIRORA.SolraLor.Address changeAddress = e.Id;

			// Find this client's routes within the changed domain.
			foreach (PRIRORA.RoutingEngine.Route route in PRIRORA.RoutingEngine.EnumerableExtensions.WithinDomain (
				PRIRORA.RoutingEngine.RouteDatabase.Instance.GetRoutesOfClient (ClientId),
				changeAddress,
				PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.All))
			{
				ParameterControl.ReattachControllers (route);
			}
		}

		#endregion IRoutingClient Members

		#region Attributes

		private readonly PRIRORA.SolraLor.NetManager netManager;
		private readonly PRIRORA.SolraLor.HostID localId;

		#endregion Attributes
	}
}
