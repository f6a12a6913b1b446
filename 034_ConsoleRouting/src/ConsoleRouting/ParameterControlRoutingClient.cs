using System;
using System.ComponentModel.Composition;
using System.Linq;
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
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    /// <summary>
    /// A routing client that keeps the controllers at the ends of its routes attached to the
    /// parameters at the other ends.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IRoutingClient))]
    internal class ParameterControlRoutingClient : IRoutingClient
    {
        #region Private Fields
        
        private readonly NetManager netManager;
        private readonly RouteDatabase routeDatabase;
        private readonly HostID clientId;
        
        #endregion Private Fields

        #region Constructors 
        
        [ImportingConstructor]
        private ParameterControlRoutingClient(RouteDatabase routeDatabase, Router router, DynamicStreamingNode.Factory nodeFactory)
        {
            this.netManager = NetManager.Instance;
            this.clientId = this.netManager.LocalId;
            this.routeDatabase = routeDatabase;
            // Registration happens before the event subscription, so the client is known to the
            // router before any parameter change can re-attach its routes.
            this.RegisterWithRouter(router, nodeFactory);
            this.netManager.Domains.DomainParametersChanged += new EventHandler<ParametersEventArgs<Address>>(this.OnDomainParametersChanged);
        }
        private void RegisterWithRouter(Router router, DynamicStreamingNode.Factory nodeFactory)
        {
            // The local host is looked up as a domain by its own address; if that domain is not a
            // Host the cast yields null and the null is passed on to the node factory.
            Host e = this.netManager.Domains.GetDomain(new Address(this.netManager.LocalId)) as
                Host;
            DynamicStreamingNode k = nodeFactory.BuildNode(e);
            router.StreamManager.RegisterStreamingNode(k);
            router.ClientManager.Registry.Register(this.ClientId, (IRoutingClient) this);
        }
        
        #endregion Constructors 

        #region Public Properties
        
        /// <summary>
        /// The client's unique identifier.
        /// </summary>
        public HostID ClientId
        {
            get
            {
                return this.clientId;
            }
        }
        
        #endregion Public Properties 

        #region Public Methods
        
        /// <summary>
        /// Attaches the controllers at the ends of a route that has been made.
        /// </summary>
        public Result HandleRouteMade(Route route)
        {
            ParameterControlHelper.AttachControllers(route);
            return Result.Success;
        }
        /// <summary>
        /// Does nothing for a route that has been initialised.
        /// </summary>
        public Result HandleRouteInitialised(Route route)
        {
            // Disregard initialised routes, since they have been made already.
            return Result.Success;
        }
        /// <summary>
        /// Detaches the controllers at the ends of a route that has been unmade.
        /// </summary>
        public Result HandleRouteUnmade(Route route)
        {
            ParameterControlHelper.DetachControllers(route);
            return Result.Success;
        }
        /// <summary>
        /// Updates controllers to reflect the latest parameter values in a route that has been adjusted.
        /// </summary>
        public Result HandleRouteAdjusted(Route route)
        {
            ParameterControlHelper.RefreshControllers(route);
            return Result.Success;
        }
        /// <summary>
        /// Displays a status warning to indicate the failure.
        /// </summary>
        public void HandleMakeRouteFailed(Route failedRoute, Result failureResult)
        {
            // The warning goes out with an empty Guid and the long display duration.
            StatusBar.SendMessage((MsgEventArgs) new WarningMsgEventArgs(string.Format("Failed to make {0}: {1}.", (object) this.DescribeRoute(failedRoute), (object) failureResult.ToDescription()), MsgAssignerArgs.StatusMessageDuration.Long, new Guid()));
        }

        private string DescribeRoute(Route route)
        {
            Func<AuthenticatedAddress, object> e = new Func<AuthenticatedAddress, object>(LookupDomainName);
            // Source and destination names come from a domain lookup, so an unresolved address
            // shows as whatever the lookup returns.
            return string.Format("{0} route from {1} to {2}", (object) route.RoutedSignal.ToDescription(), e(route.Source), e(route.Destination));
        }
        
        /// <summary>
        /// Re-attaches the controllers of the client's routes within a domain whose parameters changed.
        /// </summary>
        private void OnDomainParametersChanged(object sender, ParametersEventArgs<Address> e)
        {
            Address address = e.Id;
            // Only routes owned by this client and lying within the changed domain are
            // re-attached, on either the input or the output side.
            foreach (Route m in this.routeDatabase.GetRoutesOfClient(this.ClientId).WithinDomain(address, RoutingAssignerArgs.IoStyle.Any))
                ParameterControlHelper.ReattachControllers(m);
        }
        
        #endregion Public Methods

        #region Private Methods 
        
        private object LookupDomainName(AuthenticatedAddress address)
        {
            // The lookup result is returned as an object so it can be formatted straight into the
            // route description.
            return this.netManager.Domains.Lookup(address.Address);
        }
        
        #endregion Private Methods
    }
}
