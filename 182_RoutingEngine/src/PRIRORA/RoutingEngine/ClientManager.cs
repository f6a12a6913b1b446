/*
 * Forwards route events to the routing client registered under each route's client ID, and decides
 * whether an address owns a route. Each public notify method passes a lambda that picks one
 * handler on the client. NotifyClient and NotifyClientOfFailure then look the client up in the
 * shared registry. They return Result.UnknownClient when no client is registered, and otherwise
 * call the handler and return Result.Ok. The MEF attributes give one shared instance, built
 * through the private importing constructor.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine.Validation;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// With the Shared policy the container gives every importer the same instance, so all of them
	/// see one registry.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public sealed class ClientManager
	{
		private static readonly PRIRORA.Severity.SeverityTraceSource trace = RoutingTraceSource.Trace;

		private readonly RouteDatabase routeDatabase;

		/// <summary>
		/// A client must be registered here under its host ID before it can receive any
		/// notification, because lookups use route.ClientID as the key.
		/// </summary>
		private readonly Registry<SolraLor.HostID, IRoutingClient> registry = new Registry<SolraLor.HostID, IRoutingClient>();

		[ImportingConstructor]
		private ClientManager(RouteDatabase routeDatabase)
		{
			this.routeDatabase = routeDatabase;
		}

		public Registry<SolraLor.HostID, IRoutingClient> Registry {
			get { return registry; }
		}

		/// <summary>
		/// Creates a new <see cref="ClientValidator"/> for the specified client address.
		/// </summary>
		/// <param name="clientAddress">Address of the client being validated.</param>
		/// <param name="targetAddress">Specifies the address of the SolraLor domain unit that the client is requesting a route to.</param>
		/// <returns>A new <see cref="ClientValidator"/> for the specified client address.</returns>
		public ClientValidator AuthenticateClientWithRespectToAddress(SolraLor.Address clientAddress, SolraLor.Address targetAddress)
		{
			// Each call builds a new validator from the two addresses; no state of this manager is
			// read.
			return new ClientValidator(clientAddress, targetAddress);
		}

		internal Result NotifyClientOfRouteMade(Route route)
		{
			UtilsLib.PriroraAssert.Assert(route != null, "route != null");
			// The lambda returns a delegate bound to the client that has been found, so the
			// handler is chosen only after the registry lookup succeeds.
			return NotifyClient(route, (IRoutingClient client) => client.HandleRouteMade);
		}

		internal Result NotifyClientOfRouteUnmade(Route route)
		{
			UtilsLib.PriroraAssert.Assert(route != null, "route != null");
			return NotifyClient(route, (IRoutingClient client) => client.HandleRouteUnmade);
		}

		internal Result NotifyClientOfRouteInitialised(Route route)
		{
			UtilsLib.PriroraAssert.Assert(route != null, "route != null");
			return NotifyClient(route, (IRoutingClient client) => client.HandleRouteInitialised);
		}

		internal Result NotifyClientOfRouteAdjusted(Route route)
		{
			UtilsLib.PriroraAssert.Assert(route != null, "route != null");
			return NotifyClient(route, (IRoutingClient client) => client.HandleRouteAdjusted);
		}

		internal Result NotifyClientOfFailureToMakeRoute(Route route, Result failure)
		{
			return NotifyClientOfFailure(route, failure, (IRoutingClient client) => client.HandleMakeRouteFailed);
		}

		/// <summary>
		/// CallerMemberName fills callerName with the calling wrapper's name, for example
		/// "NotifyClientOfRouteMade", which labels the trace lines.
		/// </summary>
		private Result NotifyClient(Route route, Func<IRoutingClient, Action<Route>> notifyClientCallback, [System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
		{
			UtilsLib.PriroraAssert.Assert(route != null, "route != null");
			UtilsLib.PriroraAssert.Assert(notifyClientCallback != null, "notifyClientCallback != null");
			IRoutingClient iRoutingClient = Registry.Get(route.ClientID);
			if (iRoutingClient == null) {
				trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} {1}: client is unknown.", new object[2] {
					callerName,
					route
				});
				// An unknown client is reported through the return value, not an exception, and is
				// traced at Information level.
				return Result.UnknownClient;
			}
			Action<Route> func = notifyClientCallback(iRoutingClient);
			// A selector that yields a null delegate throws here instead of returning a Result.
			if (func == null) {
				throw new InvalidOperationException("Invalid routing client callback");
			}
			// Any exception thrown by the client's handler reaches the caller uncaught.
			func(route);
			Result result = Result.Ok;
			System.Diagnostics.TraceEventType type = ((result != Result.Ok) ? System.Diagnostics.TraceEventType.Error : System.Diagnostics.TraceEventType.Verbose);
			trace.TraceEvent(type, 0, "{0} {1}: client reported {2}.", new object[3]
			{
				callerName,
				route,
				result
			});
			return result;
		}

		private Result NotifyClientOfFailure(Route route, Result failure, Func<IRoutingClient, Action<Route, Result>> notifyClientCallback, [System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
		{
			UtilsLib.PriroraAssert.Assert(route != null, "route != null");
			UtilsLib.PriroraAssert.Assert(notifyClientCallback != null, "notifyClientCallback != null");
			IRoutingClient iRoutingClient = Registry.Get(route.ClientID);
			if (iRoutingClient == null) {
				trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} {1}: client is unknown.", new object[2] {
					callerName,
					route
				});
				return Result.UnknownClient;
			}
			Action<Route, Result> action = notifyClientCallback(iRoutingClient);
			if (action == null) {
				throw new InvalidOperationException("Invalid routing client callback");
			}
			// The failure Result goes to the client unchanged; the returned Ok only means the
			// client was found and called.
			action(route, failure);
			return Result.Ok;
		}

		internal bool IsRouteOwnedBy(SolraLor.Address ownerAddress, Route route)
		{
			UtilsLib.PriroraAssert.Assert(route != null, "route != null");
			// A route belongs to ownerAddress either directly or through permissions. Example: the
			// route's client address is A and ownerAddress is B. A == B is false, so the owner
			// domain of A is looked up. The method returns true if that domain's address is B, and
			// false if it differs or no owner exists.
			SolraLor.Address address = new SolraLor.Address(route.ClientID);
			if (address == ownerAddress) {
				return true;
			}
			SolraLor.Domains.Domain ownerOf = SolraLor.NetManager.Instance.Permissions.GetOwnerOf(address);
			return ownerOf != null && ownerOf.Address == ownerAddress;
		}
	}
}
