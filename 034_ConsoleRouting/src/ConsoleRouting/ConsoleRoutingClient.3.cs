using System.ComponentModel.Composition;
using PRIRORA.ConsoleIO.Control;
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
	/// <summary>
	/// Routing client that keeps front-panel parameter controls in step with routes.
	/// </summary>
	[Export(typeof(IRoutingClient))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class ConsoleRoutingClient : IRoutingClient
	{
		private readonly NetManager netManager;
		private readonly RouteDatabase routeDatabase;
		private readonly HostID clientId;

		/// <summary>
		/// MEF builds this shared part once, and constructing it registers with the router as a
		/// side effect.
		/// </summary>
		[ImportingConstructor]
		private ConsoleRoutingClient(RouteDatabase routeDatabase, Router router,
		DynamicStreamingNode.Factory streamingNodeFactory)
		{
			netManager = NetManager.Instance;
			clientId = netManager.LocalId;
			this.routeDatabase = routeDatabase;
			RegisterWithRouter(router, streamingNodeFactory);
			// The subscription is made only after registration, so a parameter change can only
			// re-attach routes once this client is known to the router.
			netManager.Domains.DomainParametersChanged += OnDomainParametersChanged;
		}

        /// <summary>
        /// Registers a streaming node and this client for the local domain.
        /// </summary>
        private void RegisterWithRouter(Router router, DynamicStreamingNode.Factory streamingNodeFactory)
        {
            /* Determine domain to which a new streaming node will register. */
            Host domain = (netManager.Domains.GetDomain(new Address(netManager.LocalId))
            as Host);

            /* Create a new streaming node in that domain. */
            DynamicStreamingNode domainStreamingModel = streamingNodeFactory.BuildNode(domain);

            /* Register the new streaming node as a streaming node. */
            router.StreamManager.RegisterStreamingNode(domainStreamingModel);

            /* Register a client to handle control over on-board streams. */
            router.ClientManager.Registry.Register(ClientId, this);
        }

        /// <summary>
        /// This is the local host id, used both as the registry key and to pick this client's
        /// routes.
        /// </summary>
        public HostID ClientId { get { return clientId; } }

		/// <summary>
		/// Made and unmade map to attach and detach, and an adjustment maps to a refresh; all of
		/// them report success whatever the control manager returned.
		/// </summary>
		public Result HandleRouteMade(Route route)
		{ ParameterControlRouting.Attach(route); return Result.Success; }
		/// <summary>
		/// No control work is needed at initialisation, because controls are bound once the route
		/// is made.
		/// </summary>
		public Result HandleRouteInitialised(Route route)
		{ return Result.Success; }
		public Result HandleRouteUnmade(Route route)
		{ ParameterControlRouting.Detach(route); return Result.Success; }
		public Result HandleRouteAdjusted(Route route)
		{ ParameterControlRouting.Refresh(route); return Result.Success; }

		public void HandleMakeRouteFailed(Route failedRoute, Result failureResult)
		{
			// The warning is sent as Durable, so the failure stays visible in the status bar
			// rather than fading out.
			StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Failed to make {0}: {1}.",
			DescribeRoute(failedRoute), failureResult.ToDescription()),
			MsgAssignerArgs.StatusMessageDuration.Durable));
		}

        /// <summary>
        /// Writes given route as a nice string.
        /// </summary>
        private string DescribeRoute(Route route)
        {
            System.Func<AuthenticatedAddress, object> lookup = LookupDomain;
            return string.Format("{0} route from {1} to {2}", route.RoutedSignal.ToDescription(),
            lookup(route.Source), lookup(route.Destination));
        }

        /// <summary>
        /// Re-attaches parameter controls of this client's routes within the domain whose parameters changed.
        /// </summary>
        private void OnDomainParametersChanged(object sender, ParametersEventArgs<Address> e)
        {
            Address domain = e.Id;
            // Only this client's routes that fall within the changed domain are re-attached; other
            // routes keep their current bindings.
            foreach (Route route in EnumerableExtensions.WithinDomain(routeDatabase.GetRoutesOfClient(ClientId),
            domain, RoutingAssignerArgs.IoStyle.Unmasked))
            {
                ParameterControlRouting.Reattach(route);
            }
        }

        /// <summary>
        /// Resolves domain for given address to an ordinary object that is convenient for formatting.
        /// </summary>
        private object LookupDomain(AuthenticatedAddress address)
        { return netManager.Domains.Lookup(address.Address); }
	}
}
