using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace LiveDanteExpansion.DualDomain {
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  sealed class LdeRoutesRemaker {

    [ImportingConstructor]
    LdeRoutesRemaker(
        RoutingServer routingServer, 
        LdeDeviceDualDomainRoutesReporter routesReporter) {
      this.routingServer            = routingServer;
      this.routesReporter = routesReporter;
    }

    /// <summary>
    /// With no routes the previous cache is left as it was, and a later remake will replay it.
    /// </summary>
    internal void CacheRoutesToRemake() {

      var routes = routesReporter.Routes;
      if (routes == null  ||  routes.Count == 0) {
        return;
      }

      // cache routesToRemake
      routesAtLastChange = new AddressedRoutesSpecifier(
        routes.Select(e => e.Source.Address),
        routes.Select(e => e.Destination.Address));
      // Local time, used only for trace text.
      dateAtLastChange = DateTime.Now;

      routesRemakerTrace.TraceEvent(TraceEventType.Information, 0,
          "Cached {0} dual-domain routes to be remade across LDE" +
          " after coming change of VTL/DDR configuration.", routes.Count);
    }

    /// <summary>
    /// SITUATION performed "after the fact" of a VTL/DDR configuration change on the local LDE device
    /// and its associated hub.
    /// 
    /// ACTION remakes dual-domain routes destined to the local LDE device after the Dual Domain Driver &
    /// LDE device changes have taken effect.
    /// </summary>
    internal void RemakeCachedRoutes() {

      // Does nothing unless a change cached routes first.
      if (routesAtLastChange == null) {
        return;
      }

      // route remaking leads to updates of the routing-servers, upstream hubs,
      // and ultimately network hosts to program the new cross-network routes.
      var routesDescription = $"dual-domain routes across LDE following change of VTL/DDR" +
                        $" configuration at { dateAtLastChange }.";
      routesRemakerTrace.TraceEvent(TraceEventType.Start, 0,
          $"Starting to remake {routesDescription}");

      // Replays the cached source/destination addresses against the new channel split.
      routingServer.MakeRoutes(routesAtLastChange);

      routesRemakerTrace.TraceEvent(TraceEventType.Stop, 0,
          $"Finished remaking {routesDescription}");

      // Cleared only after MakeRoutes returns; if it throws, the cache stays and the next change
      // remakes it again.
      routesAtLastChange = null;
    }

    /// <summary>
    /// Specifier of the RoutingServer to update.
    /// </summary>
    readonly RoutingServer routingServer;

    /// <summary>
    /// Provider of the dual-domain routes on the hub that lead into the local LiveDanteExpansion device.
    /// </summary>
    readonly LdeDeviceDualDomainRoutesReporter routesReporter;

    /// <summary>
    /// Time of the VTL and/or DDR change for which we are going to remake dual-domain routes.
    /// </summary>
    DateTime dateAtLastChange;

    /// <summary>
    /// Specifier of the routes across the RoutingServer that are going to be remade.
    /// </summary>
    AddressedRoutesSpecifier routesAtLastChange;

    /// <summary>
    /// Logs at all levels so start and stop events for each remake are recorded.
    /// </summary>
    static readonly SeverityTraceSource routesRemakerTrace = 
      new SeverityTraceSource("LiveDanteExpansion.DualDomain.AutoAdjustment.LdeRoutesRemaker", SourceLevels.All);
  }
}
