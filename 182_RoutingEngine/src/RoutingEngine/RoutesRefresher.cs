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
// ReSharper disable FormatStringProblem

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	///     Ensures the up-to-date status of routes which depend on clients' network status and permissions as set-up in the
	///     system layer.
	///     Routes are deactivated if the clients concerned become offline or lose permission.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class RoutesRefresher
	{
		private readonly IRoutingContext context;

		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("RoutingEngine.AutoAdjustment.RoutesRefresher", SourceLevels.Information);

		/// <summary>
		/// Shared by every event traced in one locked pass; it is only incremented inside the lock,
		/// so all messages from one pass carry the same id.
		/// </summary>
		private int traceEventId;

		private readonly HostID localId;

		private readonly DomainsManager domains;

		private readonly object routingLock = new object();

		[ImportingConstructor]
		private RoutesRefresher(IRoutingContext context)
		{
			this.context = context;
			localId = this.context.NetManager.LocalId;
			domains = this.context.NetManager.Domains;
		}

		/// <summary>
		/// Compiled away outside DEBUG builds, and the message factory is only invoked when the
		/// switch would trace the event, so message formatting costs nothing otherwise.
		/// </summary>
		[Conditional("DEBUG")]
		private void TraceDebug(Func<string> messageFactory,
			TraceEventType eventType = TraceEventType.Verbose)
		{
			if (traceSource.Switch.ShouldTrace(eventType))
				traceSource.TraceEvent(eventType, traceEventId, messageFactory.Invoke());
		}

		/// <summary>
		///     Attempts to retrieve the domain registration of the <paramref name="hostId" />.
		/// </summary>
		/// <param name="hostId">The ID to search for in domain registrations.</param>
		/// <returns>The assoiciated domain registration</returns>
		private Host GetHost(HostID hostId)
		{
			// Returns null when the domain is missing or is not a Host; callers must check for
			// null.
			return domains.GetDomain(new Address(hostId)) as Host;
		}

		private Domain GetDomain(Address address)
		{
			return domains.GetDomain(address);
		}

		private IEnumerable<Route> GetLocalRoutesWithinDomain(Address address)
		{
			return GetRoutesOfClient(localId).WithinDomain(address, IoStyle.IM);
		}

		private Route[] GetRoutesOfClient(HostID hostId)
		{
			return context.Routes.GetRoutesOfClient(hostId);
		}

		/// <summary>
		///     Automatically adjust the ownership status of all routes to <paramref name="hostId" /> based on the host's network
		///     status.
		/// </summary>
		public void AllocateStore(HostID hostId)
		{
			var host = GetHost(hostId);

			// Set-up ownership status we want to change to
			if (host is null) return;
			var netStatus = host.NetStatus;
			// An offline host hands its routes to AutoNemo ownership; any other status, not just
			// Online, gives them back to User ownership.
			var ownershipToSet = netStatus == NetworkStatus.Offline ? Route.Ownership.AutoNemo : Route.Ownership.User;

			// Get all routes which are not associated with the host already.
			var routes = GetRoutesOfClient(hostId)
				.Where(route =>
				{
					// Routes already at the target ownership are left out, so repeated events for
					// the same status do no work and take no lock.
					return route.OwnershipStatus != ownershipToSet;
				}).ToArray();

			// Get out early if nothing to do
			var routeCount = routes.Length;
			if (routeCount == 0) return;

			// Lock routing so that we don't change the status of routes while the routing engine is potentially sending routes
			// around!... 1. To prevent unnecessary load, 2. Because we may have a race-condition since we're not incorporating
			// the updates in the serving algorithms.
			lock (routingLock)
			{
				// Each locked pass gets a fresh event id so its trace lines can be grouped
				// together.
				traceEventId++;
				traceSource.TraceEvent(TraceEventType.Information, traceEventId,
					$"Updating ownership status of {routeCount} routes to {ownershipToSet} because client \"{host.Name}\" is {netStatus}.");

				foreach (var route in routes)
					// Just set the ownership status - no further action is done here
					route.OwnershipStatus = ownershipToSet;
			}
		}

		/// <summary>
		///     This method centrally automatically adjusts the activation status of all the
		///     <see cref="Route" />s associated with the client identified by <paramref name="address" /> based on said
		///     client's network status.
		/// </summary>
		public void CleanClient(Address address)
		{
			var domain = GetDomain(address);
			if (domain is null) return;
			var isHostId = address.IsHostID;
			var netStatus = domain.NetStatus;

			// Operator precedence makes this (isHostId && Uninitialised) || UsesAddress, so a host
			// event also retries every uninitialised local route, even ones not using the address.
			var routes = GetRoutesOfClient(localId)
				.Where(route => isHostId && route.ActivityStatus == Route.Activity.Uninitialised ||
				                route.UsesAddress(address)).Where(route => netStatus == NetworkStatus.Offline
					                ? route.ActivityStatus == Route.Activity.Active
					                : route.ActivityStatus != Route.Activity.Active)
				.ToArray();

			// Candidates are chosen outside the lock, so a route's status may change before
			// RefreshRoute reads it again.
			if (routes.Length == 0)
				// Nothing to do, get out of here now!
				return;

			// Lock routing so that we don't change the status of routes while the routing engine is potentially sending routes around!... 1. To prevent unnecessary load, 2. Because we may have a race-condition since we're not incorporating the updates in the serving algorithms.
			lock (routingLock)
			{
				traceEventId++;

				foreach (var route in routes) RefreshRoute(route);
			}
		}


		/// <summary>
		///     Given a route in an uncertain state, this method will attempt to ensure that its actions (netupdates and other
		///     things) are consistent with any changes to its ownership or activation have left eit hr outdated.
		///     This process involves attempting to initialise routes which are uninitialised and updating
		///     existing routes.
		/// </summary>
		/// <param name="route">The route to operate upon.</param>
		private void RefreshRoute(Route route)
		{
			PriroraAssert.Assert(route != null);
			var activityStatus = route.ActivityStatus;
			// Any other activity status is left untouched.
			switch (activityStatus)
			{
				case Route.Activity.Initialised:
				case Route.Activity.Active:
					// The trace is written only when the update yields a status different from the
					// one read before it.
					if (route.UpdateAspectAndPublishLine(context) != activityStatus)
						TraceActivityChange(route);
					break;

				case Route.Activity.Uninitialised:
					// The status is read again after the call because the return value is ignored
					// here and only the route's own state shows whether initialisation worked.
					context.SelectDockingPane(route);

					var newStatus = route.ActivityStatus;
					if (newStatus != Route.Activity.Uninitialised)
						TraceActivityChange(route);

					break;
			}
		}

		private void TraceActivityChange(Route route)
		{
			PriroraAssert.Assert(route != null);

			if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
				traceSource.TraceEvent(TraceEventType.Information, traceEventId, $"Route {route.ToDecoratedString()} is now {route.ActivityStatus}.");
		}

		/// <summary>
		///     Initialises all the uninitialised routes.
		/// </summary>
		internal void InitialiseRoutes()
		{
			// The selection runs inside the lock too, so no route can become initialised between
			// being picked and being initialised.
			lock (routingLock)
			{
				var routes = GetRoutesOfClient(localId).Where(route =>
					route.ActivityStatus == Route.Activity.Uninitialised).ToArray();

				if (routes.Length == 0)
					// Nothing to do, get out of here now!
					return;

				traceEventId++;

				foreach (var route in routes)
					if (context.SelectDockingPane(route) == Result.Ok)
						traceSource.TraceEvent(TraceEventType.Information, traceEventId,
							"Initialised route " + route.ToDecoratedString() + ".");
			}
		}

		/// <summary>
		///     Deinitialises all initialised local routes within the domain given by <paramref name="address" />.
		/// </summary>
		internal void DeinitialiseRoutes(Address address)
		{
			// A fully masked address is not accepted as a domain to deinitialise within.
			PriroraAssert.Assert(address != Address.FullyMasked);
			lock (routingLock)
			{
				// Only IM-style local routes inside the domain are taken; already uninitialised
				// ones are skipped.
				var routes = GetLocalRoutesWithinDomain(address)
					.Where(route => route.ActivityStatus != Route.Activity.Uninitialised).ToArray();
				if (routes.Length == 0)
					// Nothing to do, get out of here now!
					return;

				traceEventId++;

				foreach (var route in routes)
				{
					traceSource.TraceEvent(TraceEventType.Information, traceEventId,
						"Attempting to deinitialise route " + route.ToDecoratedString() + ".");
					route.ListSymbolAndPublishLine(context);
				}
			}
		}
	}
}
