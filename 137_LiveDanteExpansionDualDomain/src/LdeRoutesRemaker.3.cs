/*
 * Snapshots the routes the reporter currently knows as paired source and destination addresses
 * with a timestamp, then later asks the routing server to make them again. CacheRoutes must run
 * before RemakeRoutes, and both share one snapshot. A remake clears it, so a second remake without
 * a new cache does nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace LiveDanteExpansion.DualDomain
{
	[Export, PartCreationPolicy(CreationPolicy.Shared)]
	sealed class LdeRoutesRemaker
	{
		[ImportingConstructor]
		LdeRoutesRemaker(RoutingServer routingServer, LdeDeviceDualDomainRoutesReporter routesReporter)
		{
			this.routingServer = routingServer;
			this.routesReporter = routesReporter;
		}

		readonly RoutingServer routingServer;
		readonly LdeDeviceDualDomainRoutesReporter routesReporter;

		DateTime cachedAt;
		AddressedRoutesSpecifier cachedRoutes;

		static readonly SeverityTraceSource trace = new SeverityTraceSource
		(
			"LiveDanteExpansion.DualDomain.AutoAdjustment.LdeRoutesRemaker",
			SourceLevels.All
		);

		internal void CacheRoutes()
		{
			HashSet<Route> knownRoutes = routesReporter.Routes;
			// A null or empty report returns early and keeps any earlier snapshot and its
			// timestamp.
			if (knownRoutes == null || knownRoutes.Count == 0)
				return;

			// Both address sequences come from the same unmodified set, so they line up route by
			// route.
			cachedRoutes = new AddressedRoutesSpecifier(
				knownRoutes.Select(route => route.Source.Address),
				knownRoutes.Select(route => route.Destination.Address));
			cachedAt = DateTime.Now;
			trace.TraceEvent(TraceEventType.Information, 0,
				"Cached {0} dual-domain routes to be remade across LDE after " +
				"coming change of VTL/DDR configuration.",
				knownRoutes.Count);
		}

		internal void RemakeRoutes()
		{
			if (cachedRoutes is null)
				return;

			string purpose = $"dual-domain routes across LDE following change of VTL/DDR configuration at {cachedAt}.";
			trace.TraceEvent(TraceEventType.Start, 0, $"Starting to remake {purpose}");
			routingServer.MakeRoutes(cachedRoutes);
			trace.TraceEvent(TraceEventType.Stop, 0, $"Finished remaking {purpose}");
			// The snapshot is cleared only after MakeRoutes returns, so if that call throws, the
			// routes stay cached.
			cachedRoutes = null;
		}
	}
}
