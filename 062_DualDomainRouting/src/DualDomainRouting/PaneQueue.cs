/*
 * Drops every dual-domain route before the local host's TDM sample rate changes. At composition
 * the constructor subscribes to the host environment's SampleRateChanging event. When a change is
 * signalled, the routes currently reported are dropped one by one through the routing server, with
 * warnings traced at the start, for each failure and at the end.
 */
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;

namespace DualDomainRouting
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PaneQueue : IServerBootstrapComponent
    {
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("DualDomainRouting.HostTdmSampleRateChangeHandler",
                                    SourceLevels.Information);

        private readonly IRoutingContext routingContext;
        private readonly PRIRORA.DualDomainRouting.Reporting.AggregatedDualDomainRoutesReporter
            routesReporter;

        [ImportingConstructor]
        private PaneQueue(ISpecifiesLocalHostEnvironment localHostEnvironment,
                                IRoutingContext routingContext,
                                PRIRORA.DualDomainRouting.Reporting.AggregatedDualDomainRoutesReporter 
                                    routesReporter)
        {
            this.routesReporter = routesReporter;
            this.routingContext = routingContext;

            // The handler stays attached for the life of this shared instance, since nothing
            // detaches it.
            localHostEnvironment.SampleRateStatus.SampleRateChanging +=
                HandleTdmSampleRateChanging;
        }

        private void UnmakeDualDomainRoutes(SampleRate? previousSampleRate,
                                             SampleRate newSampleRate)
        {
            // With no previous rate, meaning no rate has yet been set, there is nothing to tear
            // down.
            if (!previousSampleRate.HasValue)
            {
                return;
            }

            var routes = routesReporter.Routes;

            // The count is read once and reused in both the opening and the closing trace
            // messages.
            var count = routes.Count;

            if (count == 0)
            {
                return;
            }

            traceSource.TraceEvent(TraceEventType.Warning, 0,
                                  string.Format(
                                      "Automatically unmaking {0} dual-domain route(s) in advance of TDM sample rate changing from {1} to {2}.",
                                      count, previousSampleRate, newSampleRate));

            foreach (var route in routes)
            {
                // A failed drop is traced and the loop continues with the remaining routes.
                // Nothing is retried.
                var result = routingContext.RoutingServer.DropRoute(route, "HandleTdmSampleRateChanging");

                if (result != Result.Success)
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0,
                                          "HandleTdmSampleRateChanging: Failed to unmake route " +
                                          string.Format("{0}: ",
                                                        route.ToDecoratedString(routingContext.NetManager,
                                                                            DecoratedStringFlags.ShowDisambiguators)) +
                                          string.Format("{0}.", result));
                }
            }

            traceSource.TraceEvent(TraceEventType.Warning, 0,
                                  string.Format(
                                      "Finished automatically unmaking {0} dual-domain route(s) in advance of TDM sample rate changing from {1} to {2}.",
                                      count, previousSampleRate, newSampleRate));
        }

        private void HandleTdmSampleRateChanging(object sender,
                                           SampleRateEventArgs e)
        {
            // The sender must be a SampleRateStatus, or the cast throws. Its current rate is
            // passed as the previous rate, and the event argument's rate as the new one.
            UnmakeDualDomainRoutes(((SampleRateStatus) sender).SampleRate, e.SampleRate);
        }
    }
}
