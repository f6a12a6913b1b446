/*
 * Takes a snapshot of the reported dual-domain routes as source and destination addresses, and
 * later asks the routing server to make them again. CacheRoutes has to run before
 * RemakeCachedRoutes. The single shared instance holds the snapshot and its timestamp between the
 * two calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace LiveDanteExpansion.DualDomain
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class LdeRoutesRemaker : ILiveDanteExpansionInitComponent
	{
		private readonly RoutingServer routingServer;

		private readonly LdeDeviceDualDomainRoutesReporter routesReporter;

		private DateTime cachedAt;

		private AddressedRoutesSpecifier cachedRoutes;

		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LiveDanteExpansion.DualDomain.AutoAdjustment.LdeRoutesRemaker", SourceLevels.All);

		[ImportingConstructor]
		private LdeRoutesRemaker(RoutingServer routingServer, LdeDeviceDualDomainRoutesReporter routesReporter)
		{
			this.routingServer = routingServer;
			this.routesReporter = routesReporter;
		}

		internal void CacheRoutes()
		{
			ISet<Route> routes = routesReporter.Routes;
			if (routes != null)
			{
				// An empty set returns early, so any earlier snapshot and its timestamp are kept.
				if (routes.Count == 0)
				{
					return;
				}
				// Sources and destinations go in as two separate sequences built from the same
				// set, one entry per route.
				cachedRoutes = new AddressedRoutesSpecifier(from route in routes
					select route.Source.Address, from route in routes
					select route.Destination.Address);
				cachedAt = DateTime.Now;
				traceSource.TraceEvent(TraceEventType.Information, 0, "Cached {0} dual-domain routes to be remade across LDE after coming change of VTL/DDR configuration.", new object[1] { routes.Count });
			}
		}

		internal void RemakeCachedRoutes()
		{
			if (cachedRoutes != null)
			{
				string desc = "dual-domain routes across LDE following change of VTL/DDR configuration at " + cachedAt + ".";
				traceSource.TraceEvent(TraceEventType.Start, 0, "Starting to remake " + desc);
				routingServer.MakeRoutes(cachedRoutes);
				traceSource.TraceEvent(TraceEventType.Stop, 0, "Finished remaking " + desc);
				// Clearing makes repeat calls do nothing until the next CacheRoutes, and an
				// exception from MakeRoutes leaves the snapshot in place.
				cachedRoutes = null;
			}
		}
	}
}
