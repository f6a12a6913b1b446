/*
 * Snapshots the dual-domain routes the reporter currently holds as a plan of source and
 * destination addresses, and later asks the routing server to make those routes again. CacheRoutes
 * must run before RemakeCachedRoutes, and the plan field is the only state passed between them. A
 * remake that returns normally clears the plan, so a second remake does nothing until routes are
 * cached again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace LiveDanteExpansion.DualDomain.AutoAdjustment
{
    /// <summary>
    /// Remakes LDE-wide dual-domain routes when the configuration of VTLs/DDRs changes.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LdeRoutesRemaker : ILiveDanteExpansionInitComponent
    {
        #region Fields

        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("LiveDanteExpansion.DualDomain.AutoAdjustment.LdeRoutesRemaker", SourceLevels.All);

        private readonly RoutingServer m_RoutingServer;
        private readonly LdeDeviceDualDomainRoutesReporter m_Reporter;

        /// <summary>
        /// Local time of the last successful caching, used only in the remake trace messages.
        /// </summary>
        private DateTime m_ReportTime;
        /// <summary>
        /// Null means no remake is pending; set by CacheRoutes and cleared by RemakeCachedRoutes.
        /// </summary>
        private AddressedRoutesSpecifier m_RoutesRemakingPlan;

        #endregion

        #region Constructors

        [ImportingConstructor]
#pragma warning disable AV1564 // Parameters are not unused. I think its a Code Analysis bug. Though its annoging since I can't annotate why they are unused.
        private LdeRoutesRemaker(RoutingServer routingServer, LdeDeviceDualDomainRoutesReporter reporter)
#pragma warning restore AV1564
        {
            // Preserve passed values
            m_RoutingServer = routingServer;
            m_Reporter = reporter;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stores the cached <see cref="PRIRORA.RoutingEngine.Route"/>s in the routing plan in order to remake the
        /// <see cref="PRIRORA.RoutingEngine.Route"/>s later.
        /// </summary>
        internal void CacheRoutes()
        {
            ISet<Route> cachedRoutes = m_Reporter.Routes;

            // With no routes to cache, an earlier plan is left untouched, so it can still be
            // remade later.
            if (cachedRoutes == null || cachedRoutes.Count == 0)
                return;

            // Each cached route adds its source address to the first sequence and its destination
            // address to the second.
            m_RoutesRemakingPlan = new AddressedRoutesSpecifier(cachedRoutes.Select(route => route.Source.Address),
                                                             cachedRoutes.Select(route => route.Destination.Address));
            m_ReportTime = DateTime.Now;

            TraceSource.TraceEvent(TraceEventType.Information, 0,
                                "Cached {0} dual-domain routes to be remade across LDE after coming change of VTL/DDR configuration.", cachedRoutes.Count);
        }

        /// <summary>
        /// Remakes LDE-wide <see cref="PRIRORA.RoutingEngine.Route"/>s.
        /// </summary>
        internal void RemakeCachedRoutes()
        {
            // Without a prior CacheRoutes that found routes, there is nothing to remake.
            if (m_RoutesRemakingPlan == null)
                return;

            string desc = string.Format(@"dual-domain routes across LDE following change of VTL/DDR configuration at {0}.",
                                        m_ReportTime);

            TraceSource.TraceEvent(TraceEventType.Start, 0, "Starting to remake " + desc);

            m_RoutingServer.MakeRoutes(m_RoutesRemakingPlan);

            TraceSource.TraceEvent(TraceEventType.Stop, 0, "Finished remaking " + desc);
            // Cleared only after MakeRoutes returns, so an exception leaves the plan in place for
            // another attempt.
            m_RoutesRemakingPlan = null;
        }

        #endregion
    }
}
