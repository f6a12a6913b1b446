using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// This class embodies the conveyance of data through the network, as a 'route'
    /// including source and destination, cost, and the path.
    /// </summary>
    [DataContract]
    public sealed class Route : INetDecoratable, IEquatable<Route>, IDeepCloneable
    {
        /// <summary>
        /// Configures the state of the route - whether it has been activated, deactivated 
        /// or whether this is the first time a path search has been performed on that route.
        /// </summary>
        public enum Activity
        {
	        /// <summary>
	        /// The route object has yet to be run through path finding for the first time.
	        /// This will be the case for the first object to request a route be found between given
	        /// nodes.
	        /// </summary>
            Uninitialised = 0b000,
	        /// <summary>
	        /// The route has had a path found and is being routed.
	        /// </summary>
            Active        = 0b001,
	        /// <summary>
	        /// The route is inactive in order to have its path reassigned during the
	        /// cost check every second.
	        /// </summary>
            Suspended     = 0b010,
	        /// <summary>
	        /// The route is dormant - this state can arise either as a result of a lack 
	        /// of any other nodes being present in the network or because of the restricted
	        /// max immediate connections setting.
	        /// </summary>
            Deactivated   = 0b011,
        }

        /// <summary>
        /// Defines whether the route is owned by a registered route requester, or if it now has no creator
        /// and is an orphan route.
        /// </summary>
        public enum Ownership
        {
	        /// <summary>
	        /// Default state - the route is owned by a route requester
	        /// </summary>
            Owned    = 0x00,
            /// <summary>
            /// Orphaned state
            /// </summary>
	        Orphaned = 0x01,
        }
	#region ivars
	private AuthenticatedAddress    sourceAddress;
        private AuthenticatedAddress    destinationAddress;
        private HostID                  clientId;    
        private Signals                 routedSignal;
        private DateTime                timestamp;
        private Layers                  layer;

        private Activity                activityStatus;       
        private Ownership               ownershipStatus;           
        private DateTime?               initTimestamp;
        private uint                    runtimeUid;
        private Path                    path;
	#endregion
	#region Static
	private static uint nextRuntimeUid    = 1;
	private static readonly object runtimeUidLock = new object();
	#endregion
	#region init
	/// <summary>
	/// Private so that routes are built through the factory, which authenticates both addresses
	/// first.
	/// </summary>
	private Route(HostID _clientId, AuthenticatedAddress _source, AuthenticatedAddress _destination, Signals _signal)
	{
            PriroraAssert.Assert(_clientId.IsSet);
            PriroraAssert.Assert(_source != null);
            // Both ends must be qualified to at least node class before a route may be built
            // between them.
            PriroraAssert.Assert(_source.Address.QualifiedTo >= AddressQualification.HostID);
            PriroraAssert.Assert(_destination != null);
            PriroraAssert.Assert(_destination.Address.QualifiedTo >= AddressQualification.HostID);
            PriroraAssert.Assert(_signal != 0);

            // The addresses are deep-cloned so later changes to the caller's objects cannot alter
            // this route's endpoints.
            Source      = (AuthenticatedAddress)_source.DeepClone();
            Destination = (AuthenticatedAddress)_destination.DeepClone();
            ClientID   = _clientId;
            RoutedSignal      = _signal;
            // This must run after Source, Destination and RoutedSignal are set, because it builds
            // the initial Path from them.
            DeleteBookmarkAndAddCommand();
            OwnershipStatus = Ownership.Owned;
	}
        private Route()
        {
        }
        #endregion
        #region functions
        /// <summary>
        /// The primary factory method for the creation of a route given two nodes and an intended layer, it also checks the address provided to make
        /// sure it is intended for routes to use.
        /// </summary>
        /// <param name="_sourceId">The ID of the route requester</param>
        /// <param name="_sourceAddress">The address from which the route must begin</param>
        /// <param name="_destinationAddress">The address upon which the route must terminate</param>
        /// <param name="_signal">The signal being routed</param>
        /// <param name="_layerName">The layer upon which the route should be built</param>
        /// <param name="_routerIn">The key details behind the route being sent - these allow routers to ensure they can support 
        /// the laws for the given layer.</param>
        /// <returns>The newly created route.</returns>
        internal static Route CopyAspectAndAddCommand(HostID _sourceId, Address _sourceAddress, Address _destinationAddress, Signals _signal,
            Layers _layerName, Router _routerIn)
        {
            PriroraAssert.Assert(_signal != 0);
            PriroraAssert.Assert(_routerIn != null);
            
            // Both addresses are authenticated against the requester's own address before the
            // route is built.
            PermissionsManager permissions = NetManager.Instance.Permissions;
            Address senderAddress = new Address(_sourceId);
            AuthenticatedAddress authenticatedSourceAddress =
                permissions.GetAuthenticatedAddress(_sourceAddress, senderAddress);
            AuthenticatedAddress authenticatedDestinationAddress =
                permissions.GetAuthenticatedAddress(_destinationAddress, senderAddress);

		// Layer is set after the constructor has run, so the constructor's initial setup never
		// sees it.
		return new Route(_sourceId, authenticatedSourceAddress, authenticatedDestinationAddress, _signal)
		{
			Layer = _layerName
		};
        }
	#region properties

	/// <summary>
	/// The source of the route (not guaranteed to be the originating source - only intended to be the first leg of the route).
	/// </summary>
	[DataMember(Order = 1)]
        public AuthenticatedAddress Source
	{
		get => sourceAddress;
            private set => sourceAddress = value;
	}

	/// <summary>
	/// The destination of the route (not guaranteed to be the ultimate destination - only intended to be the last leg of the route).
	/// </summary>
	[DataMember(Order = 2)]
	public AuthenticatedAddress Destination
        {
            get => destinationAddress;
            private set => destinationAddress = value;
        }

	/// <summary>
	/// The ID of the router requesting the route.
	/// </summary>
	[DataMember(Order = 3)]
	public HostID ClientID
        {
            get => clientId;
            private set => clientId = value;
        }

	/// <summary>
	/// The signal which is being routed.
	/// </summary>
	[DataMember(Order = 4)]
	public Signals RoutedSignal
        {
            get => routedSignal;
            private set => routedSignal = value;
        }

	/// <summary>
	/// The timestamp at which the signal was created (used during cost calculation). This is a 'last updated' which does not represent
	/// at which the signal and path were first configured.
	/// </summary>
	[DataMember(Order = 5)]
	public DateTime Timestamp
        {
            get => timestamp;
            private set => timestamp = value;
        }

	/// <summary>
	/// The layer name upon which the routing for this request sits.
	/// </summary>
	[DataMember(Order = 6)]
	public Layers Layer
        {
            get => layer;
            private set => layer = value;
        }

	/// <summary>
	/// Access the status of the route (whether it is deactivated etc.)
	/// </summary>
	public Activity ActivityStatus
        {
            get => activityStatus;
            private set => activityStatus = value;
        }

	/// <summary>
	/// Determines ownership of the route - whether it was sent by a user who is still (locally or remotely) accessible or the requesting
	/// client is no longer available.
	/// </summary>
	public Ownership OwnershipStatus
        {
            get => ownershipStatus;
            internal set => ownershipStatus = value;
        }

	/// <summary>
	/// The time that the route was initialised (permitted to contact other peers).
	/// </summary>
	public DateTime? InitTimestamp
        {
            get => initTimestamp;
            private set => initTimestamp = value;
        }

	/// <summary>
	/// UID of the route as it has been created in runtime.
	/// </summary>
	public uint RuntimeUid
        {
            get => runtimeUid;
            internal set => runtimeUid = value;
        }

	/// <summary>
	/// The route that encapsulates this signal from the source node to the destination node.
	/// </summary>
	internal Path Path
	{
		get => path;
            private set => path = value;
	}

        /// <summary>
        /// Gives an empty sequence instead of null when the path has been cleared, so callers can
        /// enumerate without a null check.
        /// </summary>
        internal IEnumerable<Stream> DeployPageAndAddCommand =>
            Path != null
                ? Path.Streams
                : Enumerable.Empty<Stream>();
	#endregion

	#region methods

	/// <summary>
        /// Clone this route as a deep copy.
        /// </summary>
        /// <returns>Returns the deeply copied route.</returns>
        public object DeepClone()
	{
            // RuntimeUid and InitTimestamp are not copied, so the clone keeps the default values
            // for both. The path is cloned only when present, which keeps a cleared path null.
            return new Route
            {
                ClientID = ClientID,
                RoutedSignal = RoutedSignal,
                Timestamp = Timestamp,
                ActivityStatus = ActivityStatus,
                OwnershipStatus = OwnershipStatus,
                Layer = Layer,

                Source = (AuthenticatedAddress)Source.DeepClone(),
                Destination = (AuthenticatedAddress)Destination.DeepClone(),
                Path = (Path)Path?.DeepClone()
            };
	}

        /// <summary>
        /// Deletes the path to force it to be rebuilt on the next path lookup.  Typically this is used when there is reason to believe the path has been lost
        /// but also to force route suspension for certain optimisations.
        /// </summary>
        internal void RebuildPluginAndAddCommand()
        {
            // A null path makes OrderActivatorAndAddCommand mark the route Deactivated rather than
            // Uninitialised.
            Path = null;
        }

        /// <summary>
        /// This method is in the string conversion for a route.
        /// </summary>
        /// <returns>The route as a string.</returns>
        public override string ToString()
	{
		return new StringBuilder(256).AppendFormat("[{0}][[{1}]->[{2}]][{3}][{4}][{5}][{6}]",
                    ClientID,
                    Source.Address,
                    Destination.Address,
                    RoutedSignal,
                    ActivityStatus,
                    OwnershipStatus,
                    Layer).ToString();
	}

        /// <summary>
        /// Returns this object as a decorated string.
        /// </summary>
        /// <param name="flags">Controls how much detail is written and how it is laid out.</param>
        /// <returns>The route as a decorated string.</returns>
        public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags) => ToDecoratedString(flags);

        public string ToDecoratedString(DecoratedStringFlags flags = DecoratedStringFlags.Line)
        {
            StringBuilder str = new StringBuilder(256).AppendFormat("[{0}][[{1}]->[{2}]][{3}][{4}][{5}][{6}]",
                NetManager.Instance.Domains.Lookup(new Address(ClientID)),
                new DomainName(NetManager.Instance.Domains.Lookup(Source.Address), true),
                new DomainName(NetManager.Instance.Domains.Lookup(Destination.Address), true),
                RoutedSignal,
                ActivityStatus,
                OwnershipStatus,
                Layer);

            if (flags.HasBitFlag(DecoratedStringFlags.Detail))
            {
                // In line mode the init time is appended on the same line; otherwise it starts on
                // a new line.
                var padding = !flags.HasBitFlag(DecoratedStringFlags.Line);

                if (InitTimestamp.HasValue)
                {
                    if (padding)
                        str.AppendLine();

                    str.Append(" Init time: ").Append(InitTimestamp.Value);
                }

                var path = Path;
                if (path != null)
                    str.Append("  ").Append(path.ToDecoratedString(flags));
            }

            return str.ToString();
        }

        public bool Equals(Route other)
        {
            if (other == null)
                return false;

            if (this == other)
                return true;

            // Equality ignores activity, ownership, path and runtime uid. Two routes are equal
            // only when they share the same Timestamp as well as client, endpoints, signal and
            // layer.
            return
                this.Timestamp     == other.Timestamp &&
                this.ClientID      == other.ClientID  &&
                this.Source.Equals(other.Source)    &&
                this.Destination.Equals(other.Destination) &&
                this.RoutedSignal  == other.RoutedSignal &&
                this.Layer         == other.Layer;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            return this.Equals((Route)obj);
        }

        public override int GetHashCode()
        {
            // This combines the same fields that Equals compares, so routes that compare equal
            // give equal hash codes; multiplying by 397 spreads the bits between fields.
            return (((((((((this.Timestamp.GetHashCode() * 397)
                       ^ this.ClientID.GetHashCode()) * 397)
                       ^ this.Source.GetHashCode()) * 397)
                       ^ this.Destination.GetHashCode()) * 397)
                       ^ this.RoutedSignal.GetHashCode()) * 397)
                       ^ this.Layer.GetHashCode();
        }


        /// <summary>
        /// The data contract serializer skips constructors, so this sets Layer before the members
        /// are read; a serialised Layer then replaces it.
        /// </summary>
        [OnDeserializing]
        private void EditStubAndAddCommand(StreamingContext _context)
        {
            Layer = AddressedRoutesSpecifier.DefaultLayer;
        }

        /// <summary>
        /// Restores the runtime state of the route (including its path) after it has been
        /// deserialised from the network.
        /// </summary>
        /// <param name="_context">The serialisation context.</param>
        [OnDeserialized]
        private void ReduceFormAndAddCommand(StreamingContext _context)
        {
            // This gives a deserialised route a fresh local uid, timestamp, state and path instead
            // of trusting received values.
            DeleteBookmarkAndAddCommand();
        }
        /// <summary>
        /// Updates the meta properties of the route, after it has been initialised from the network.
        /// </summary>
        private void DeleteBookmarkAndAddCommand()
        {
            // The lock keeps uids unique when routes are created on several threads at once. The
            // counter is a uint, so it wraps to 0 after 4294967295.
            lock (runtimeUidLock)
            {
                RuntimeUid = nextRuntimeUid++;
            }

            // Each construction or deserialisation resets Timestamp, which changes the route's
            // equality and hash; avoid doing this while the route is held in a hashed collection.
            Timestamp = DateTime.Now;
            ActivityStatus = Activity.Uninitialised;
            Path = new Path(RoutedSignal, Source.Address, Destination.Address);
        }

	#region stream/route routines

	#region methods
	/// <summary>
	/// Initialises this route and prepares it for use in the packet queue.
	/// </summary>
	/// <returns>The result of the initialisation.</returns>
	internal Result OrderBuilderAndAddCommand(Router _router)
	{
            PriroraAssert.Assert(_router != null);
		
            /* Checks to see whether this specific route can be activated */
            if (ActivityStatus != Activity.Uninitialised)
                return Result.InvalidRoute;

            Result       result = Singleton<AllowedDevicesChecker>.Instance.CheckRouteRestrictions(this);
            // The streamer step runs only if the first step succeeded; the first failure is logged
            // and returned.
            if (result == Result.Ok)
                result = _router.RouteStreamer.QuoteDrive(this);
            if (result != Result.Ok)
            {
                _router.Trace.TraceEvent(TraceEventType.Warning, 0, "Route.TryInitialise {0}: failed with {1}",
                    ToDecoratedString(), result.ToDescription());
                return result;
            }

            // InitTimestamp is set only on success, so a failed attempt leaves it null.
            InitTimestamp = DateTime.Now;
            OrderActivatorAndAddCommand(_router);
            _router.Trace.TraceEvent( ActivityStatus == Activity.Active ? TraceEventType.Information : TraceEventType.Verbose, 0, "Route.TryInitialise {0}: route status is {1}",
                    ToDecoratedString(), ActivityStatus);

            return Result.Ok;
	}
        /// <summary>
        /// Deinitialises the route, taking it out of service and updating the state
        /// on the route object accordingly.
        /// </summary>
        /// <returns>The result of the deinitialisation.</returns>
	internal Result CloneSolutionAndAddCommand(Router _router)
	{
            PriroraAssert.Assert(_router != null);
		
            /* Checks to see if this specific route can be deactivated */
            if ( ActivityStatus == Activity.Deactivated )
                return Result.GeneralError;
            // A route that never started has nothing to tear down, so this counts as success.
            if ( ActivityStatus == Activity.Uninitialised )
                return Result.Ok;
            Result   result = _router.RouteStreamer.OrderToolbox(this);
            if ( result != Result.Ok )
            {
                _router.Trace.TraceEvent(TraceEventType.Warning, 0, "Route.TryDeinitialise {0}: failed with {1}",
                        ToDecoratedString(), result.ToDescription());
            }
            // The state is recomputed even when the streamer failed, and that failure is still
            // returned to the caller.
            OrderActivatorAndAddCommand(_router);
            _router.Trace.TraceEvent(ActivityStatus == Activity.Deactivated ? TraceEventType.Information : TraceEventType.Verbose, 0, "Route.TryDeinitialise {0}: route status is {1}",
                ToDecoratedString(), ActivityStatus);
            return result;
	}
        /// <summary>
        /// Deactivates this route and subsequently releases it.
        /// </summary>
        /// <returns>The result of the deactivation.</returns>
        internal Result AddSymbolAndAddCommand(Router _router)
        {
            PriroraAssert.Assert(_router != null);

            /* Checks to see whether this specific route can be deactivated */
            if (ActivityStatus == Activity.Uninitialised ||
                ActivityStatus == Activity.Deactivated)
                return Result.Ok;

            Result           result = _router.RouteStreamer.OrderToolbox(this);
            if (result != Result.Ok)
            {
                _router.Trace.TraceEvent(TraceEventType.Warning, 0, "Route.TryDeactivate {0}: failed with {1}",
                        this, result);
            }
            // Clearing the path before recomputing the state is what makes the route end up
            // Deactivated.
            RebuildPluginAndAddCommand();
            OrderActivatorAndAddCommand(_router);
            _router.Trace.TraceEvent(ActivityStatus == Activity.Deactivated ? TraceEventType.Information : TraceEventType.Verbose, 0, "Route.TryDeactivate {0}: route status is {1}",
                        ToDecoratedString(), ActivityStatus);

            return result;
        }

        /// <summary>
        /// Activates this route depending on whether there are any available peers present to service it.
        /// </summary>
        internal Activity OrderActivatorAndAddCommand(Router _router)
        {
            PriroraAssert.Assert(_router != null);

            Path            path = Path;

            if (path == null)
            {
                ActivityStatus = Activity.Deactivated;
                return ActivityStatus;
            }

            // The order of checks matters: a null path means Deactivated, while an empty path
            // means Uninitialised.
            Stream[]         streams = path.Streams.ToArray();
            if (streams.Length == 0)
            {
                ActivityStatus = Activity.Uninitialised;
                return ActivityStatus;
            }
            DomainsManager  domainManager = NetManager.Instance.Domains;

            // Streams whose node has no known domain count as reachable. A single reachable node
            // makes the route Active; otherwise it is Suspended.
            IEnumerable<Domain> activeDomains = streams.Select(stream => new Address(stream.NodeID))
                .Select(domainManager.GetDomain).Where(domain => domain == null ||
                        domain.NetStatus == NetworkStatus.Online);

            ActivityStatus = activeDomains.Any() ? Activity.Active : Activity.Suspended;
            return ActivityStatus;
        }

		#endregion

		#endregion

        /// <summary>
        /// Returns whether this route has the given address in the path.
        /// </summary>
        /// <param name="address">The address to look for.</param>
        /// <returns>True if the path uses the address, otherwise false.</returns>
        public bool UsesAddress(Address address)
        {
            // A route with no path is treated as not using any address.
            return Path?.Involves(address) ?? false;
        }


#endregion
#endregion
    }
}
