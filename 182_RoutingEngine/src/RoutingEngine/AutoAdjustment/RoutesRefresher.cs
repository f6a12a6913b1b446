/*
 * Keeps existing routes in step with network changes. It switches route ownership when a client's
 * registration changes, refreshes routes touching an address that appeared or went away, deploys
 * uninitialised local routes, and hands initialised routes in a domain back for deinitialisation.
 * Route lists come from the routing context and are changed inside the single gate lock, which
 * also guards traceCheck. traceCheck is bumped once per pass, so every Information event of that
 * pass shares one event id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using PriroraAssert = PRIRORA.UtilsLib.PriroraAssert;

namespace PRIRORA.RoutingEngine.AutoAdjustment {
	[PartCreationPolicy (CreationPolicy.Shared)]
 	[Export]
	sealed class RoutesRefresher {
		readonly IRoutingContext routingContext;
		/// <summary>
		/// Handy for debugging multi-threaded code with a single stepping debugger
		/// </summary>
		int traceCheck;
		/// <summary>
		/// Fixed at construction; ViewPath, DeleteMemory and DisableGroup only look at routes whose
		/// client is this host.
		/// </summary>
		readonly HostID localRuntimeId;
		readonly DomainsManager domains;
		readonly object gate = new object ();

		#region Construction & finalisation
		[ImportingConstructor]
		RoutesRefresher (IRoutingContext routingContext)
		{
			this.routingContext = routingContext;
			localRuntimeId = routingContext.NetManager.LocalId;
			domains = routingContext.NetManager.Domains;
		}
		#endregion

		static readonly SeverityTraceSource trace = new SeverityTraceSource("RoutingEngine.AutoAdjustment.RoutesRefresher", SourceLevels.Information);

		#region Tracing
		[Conditional ("DEBUG")]
		void Trace (Func<string> factory, TraceEventType eventType = TraceEventType.Verbose)
		{
			if (trace.Switch.ShouldTrace (eventType)) {
				var message = factory();
				trace.TraceEvent(eventType, traceCheck, message);
			}
		}
		#endregion

		#region Tube resolution
		/// <summary>
		/// Returns null when the address resolves to a domain that is not a Host, and OrderDialog
		/// then does nothing.
		/// </summary>
		Host GetHost (HostID hostId)
		{
			var domain = domains.GetDomain (new Address (hostId));
            return domain as Host;
		}

		Domain GetDomain (Address address)
		{
			return domains.GetDomain (address);
		}

		IEnumerable<Route> GetLocalRoutesWithinDomain (Address sharedDomain)
		{
            return GetRoutesOfClient(localRuntimeId).WithinDomain (sharedDomain, IoStyle.Collocated);
		}

		Route[] GetRoutesOfClient (HostID hostId)
		{
			return routingContext.Routes.GetRoutesOfClient(hostId);
		}
		#endregion

		public void OrderDialog (HostID hostId) {
			var host = GetHost (hostId);
			if (null == host)
				return;

			var networkStatus = host.NetStatus;
			// Registered clients own their routes locally; any other status marks them Foreign.
			// Routes already holding the target ownership are filtered out, so only real changes
			// are logged and written.
			var newOwnership = networkStatus == NetworkStatus.Registered ? Route.Ownership.Local : Route.Ownership.Foreign;
			var routes = GetRoutesOfClient (hostId).Where (r => r.OwnershipStatus != newOwnership).ToArray();
			var length = routes.Length;
			if (0 == length)
				return;

			lock (gate) {
				traceCheck++;
				trace.TraceEvent (TraceEventType.Information, traceCheck, string.Format("Updating ownership status of {0} routes to {1} because client \"{2}\" is {3}.",
						length, newOwnership, host.Name, networkStatus));

				foreach (var route in routes)
					route.OwnershipStatus = newOwnership;
			}
		}

		public void ViewPath (Address addrress) {
			var domain = GetDomain (addrress);
			if (null == domain)
				return;

			var addressIsHost = addrress.IsHostID;
			var networkStatus = domain.NetStatus;

			// If the route is uninitalised all of its condition information and nodes should change for the new address.
			// If the route is active its indirection graph must change if it visits the new addressIsHost.
			bool Predicate (Route route) {
				return (addressIsHost && route.ActivityStatus == Route.Activity.Uninitialised) || route.UsesAddress (addrress);
			}

			bool ActivityPredicate (Route route) {
				// On registration the routes that are not yet active are refreshed;
				// otherwise the active routes are refreshed.
				if (networkStatus == NetworkStatus.Registered) {
					return route.ActivityStatus != Route.Activity.Active;
				}
				return route.ActivityStatus == Route.Activity.Active;
			}
	
			// Example: when the domain is Registered, an Uninitialised route passes both
			// predicates if the address is a host, while an Ok route passes only if it uses the
			// address. For any other status, only Active routes that use the address are
			// refreshed.
			var routes = GetRoutesOfClient(localRuntimeId).Where (Predicate).Where(ActivityPredicate).ToArray();
			if (routes.Length == 0)
				return;

			lock (gate) {
				traceCheck++;

				foreach (var route in routes)
					RefreshRoute (route);
			}
		}

		void RefreshRoute (Route route)
		{
			PriroraAssert.Assert (route != null);

			// The status is captured first so a change can be detected; statuses other than
			// Uninitialised, Ok and Active are left alone.
			var status = route.ActivityStatus;
			switch (status)
			{
				case Route.Activity.Uninitialised:
					// Success is judged by re-reading the status rather than by DeployControl's
					// result, so any move out of Uninitialised counts.
					routingContext.DeployControl (route);
					var newState = route.ActivityStatus;
					if (newState != Route.Activity.Uninitialised)
						Success (route);
					break;

				case Route.Activity.Ok:
				case Route.Activity.Active:
					// The call returns the route's resulting activity; only a change from the
					// captured status is logged.
					if (route.ViewConfigAndAttachConnection (routingContext) != status) {
						Success (route);
					}
					break;
			}
		}

		void Success (Route route) {
			PriroraAssert.Assert(route != null);
			if (trace.Switch.ShouldTrace (TraceEventType.Information)) {
				trace.TraceEvent (TraceEventType.Information, traceCheck,
                                 string.Format("Route {0} is now {1}.",
			                     route.ToDecoratedString(), route.ActivityStatus));
			}
		}

		/// <summary>
		/// Tries to initialise every uninitialised route of the local client.
		/// </summary>
		internal void DeleteMemory() {
			lock (gate) {
				var routes = GetRoutesOfClient(localRuntimeId).Where (r => r.ActivityStatus == Route.Activity.Uninitialised).ToArray();
				if (0 == routes.Length)
					return;

				traceCheck++;
				foreach (var route in routes) {
					if (Result.Ok == routingContext.DeployControl (route)) {
						trace.TraceEvent (TraceEventType.Information, traceCheck,
							string.Format("Initialised route {0}.", route.ToDecoratedString()));
					}
				}
			}
		}

		internal void DisableGroup (Address hostAddress)
		{
			PriroraAssert.Assert (hostAddress != Address.FullyMasked);
			lock (gate) {
				// Takes the local client's routes collocated with the domain that are past
				// Uninitialised. Each is logged as an attempt to deinitialise before
				// PrintXmlFileAndAttachConnection is called on it.
				var routes = GetLocalRoutesWithinDomain (hostAddress).Where(r => r.ActivityStatus != Route.Activity.Uninitialised).ToArray();
				if (0 == routes.Length)
					return;

				traceCheck++;
				foreach (var route in routes) {
					trace.TraceEvent (TraceEventType.Information, traceCheck,
						string.Format("Attempting to deinitialise route {0}.", route.ToDecoratedString()));

					route.PrintXmlFileAndAttachConnection (routingContext);
				}
			}
		}
	}
}
