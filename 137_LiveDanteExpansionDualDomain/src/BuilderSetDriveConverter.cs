/*
 * Snapshots the current dual-domain routes before a VTL/DDR configuration change and makes them
 * again afterwards. CacheRoutes copies the source and destination addresses from the routes
 * reporter into an AddressedRoutesSpecifier and records the time. RemakeCachedRoutes passes that
 * specifier to the routing server and then clears it. Callers must call CacheRoutes before the
 * change and RemakeCachedRoutes after it. A remake with nothing cached does nothing.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.RoutingEngine;

namespace LiveDanteExpansion.DualDomain
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class BuilderSetDriveConverter
	{
		private readonly RoutingServer m_routingServer;

		private readonly LdeDeviceDualDomainRoutesReporter m_routesReporter;

		private DateTime m_cachedAt;

		private AddressedRoutesSpecifier m_cachedRoutes;

		[ImportingConstructor]
		private BuilderSetDriveConverter(RoutingServer routingServer, LdeDeviceDualDomainRoutesReporter routesReporter)
		{
			m_routingServer = routingServer;
			m_routesReporter = routesReporter;
		}

		private static readonly PRIRORA.Severity.SeverityTraceSource Tracer = new PRIRORA.Severity.SeverityTraceSource("LiveDanteExpansion.DualDomain.AutoAdjustment.LdeRoutesRemaker", System.Diagnostics.SourceLevels.All);

		internal void CacheRoutes()
		{
			var routes = m_routesReporter.Routes;
			// A missing or empty route list returns before the cache is written, so any earlier
			// snapshot stays in place and a later remake replays it.
			if (routes == null || routes.Count == 0)
				return;
			// Both projections walk the routes in the same order, so sources and destinations stay
			// aligned by position.
			m_cachedRoutes = new AddressedRoutesSpecifier(routes.Select(route => route.Source.Address), routes.Select(route => route.Destination.Address));
			m_cachedAt = DateTime.Now;
			Tracer.TraceEvent(TraceEventType.Information, 0, "Cached {0} dual-domain routes to be remade across LDE after coming change of VTL/DDR configuration.", routes.Count);
		}

		internal void RemakeCachedRoutes()
		{
			if (m_cachedRoutes == null)
				return;
			var description = $"dual-domain routes across LDE following change of VTL/DDR configuration at {m_cachedAt}.";
			Tracer.TraceEvent(TraceEventType.Start, 0, $"Starting to remake {description}");
			m_routingServer.MakeRoutes(m_cachedRoutes);
			Tracer.TraceEvent(TraceEventType.Stop, 0, $"Finished remaking {description}");
			// Clearing the cache means each snapshot is replayed at most once. A second call
			// without a new CacheRoutes returns early.
			m_cachedRoutes = null;
		}
	}
}
