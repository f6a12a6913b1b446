/*
 * A shared bootstrap component that drops every reported dual-domain route just before the host's
 * TDM sample rate changes. The constructor subscribes to the host's SampleRateChanging event. The
 * handler then reads the current rate from the sender and the new rate from the event arguments.
 * It logs a warning, drops each route individually, logs any failure, and logs a final summary.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace DualDomainRouting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class HostTdmSampleRateChangeHandler : ServerBootstrapComponent
    {
        private readonly IRoutingContext routingContext;
        private readonly AggregatedDualDomainRoutesReporter routesReporter;

        [ImportingConstructor]
        private HostTdmSampleRateChangeHandler(ISpecifiesLocalHostEnvironment localHostEnvironment, IRoutingContext routingContext, AggregatedDualDomainRoutesReporter routesReporter)
        {
            this.routesReporter = routesReporter;
            this.routingContext = routingContext;
            // The subscription is made in the constructor, so the handler is active once the
            // component has been composed.
            localHostEnvironment.SampleRateStatus.SampleRateChanging += OnSampleRateChanging;
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("DualDomainRouting.HostTdmSampleRateChangeHandler", SourceLevels.Information);

        private void HandleTdmSampleRateChanging(SampleRate? currentSampleRate, SampleRate newSampleRate)
        {
            // With no current rate there is no change of rate to protect against, so nothing is
            // dropped.
            if (currentSampleRate == null)
                return;

            var routesToDrop = this.routesReporter.Routes;
            // The count is read once, before any route is dropped, so the start message and the
            // finish message report the same number.
            var routesToDropCount = routesToDrop.Count;
            if (routesToDropCount == 0)
                return;
            HostTdmSampleRateChangeHandler.Tracer.TraceEvent(TraceEventType.Warning, 0,
                string.Format(
                    "Automatically unmaking {0} dual-domain route(s) in advance of TDM " +
                    "sample rate changing from {1} to {2}.",
                    routesToDropCount, currentSampleRate, newSampleRate));
            foreach (var route in routesToDrop) {
                // A failed drop is logged and the loop moves on, so one failure does not stop the
                // remaining routes from being dropped.
                var result = this.routingContext.RoutingServer.DropRoute(route, "HandleTdmSampleRateChanging");
                if (result != Result.Success) {
                    HostTdmSampleRateChangeHandler.Tracer.TraceEvent(TraceEventType.Warning, 0, "HandleTdmSampleRateChanging: Failed to unmake route " +
                        string.Format("{0}: ",
                            route.ToDecoratedString(this.routingContext.NetManager, DecoratedStringFlags.AddSiteIdentity)) +
                        string.Format("{0}.", result));
                }
            }
            HostTdmSampleRateChangeHandler.Tracer.TraceEvent(TraceEventType.Warning, 0,
                string.Format(
                    "Finished automatically unmaking {0} dual-domain route(s) in advance of TDM " +
                    "sample rate changing from {1} to {2}.",
                    routesToDropCount, currentSampleRate, newSampleRate));
        }

        private void OnSampleRateChanging(object sender, SampleRateEventArgs eventArgs)
        {
            // The sender is cast to SampleRateStatus to get the rate still in effect, while the
            // event arguments carry the incoming rate.
            HandleTdmSampleRateChanging(((SampleRateStatus)sender).SampleRate, eventArgs.SampleRate);
        }
    }
}
