/*
 * Drops every dual-domain route that the aggregated reporter currently lists before the host's TDM
 * sample rate changes. The constructor subscribes to the host's SampleRateChanging event. The
 * handler treats the sender's current rate as the old rate and the event's rate as the new one,
 * then passes one snapshot of routes to the routing server to drop, writing trace lines before and
 * after.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Platform.Composition;

namespace DualDomainRouting
{
    /// <summary>
    /// Drops dual-domain routes in advance of TDM sample rate changes.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent)), PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class HostTdmSampleRateChangeHandler : ServerBootstrapComponent
    {
        private readonly Router router;
        private readonly AggregatedDualDomainRoutesReporter routesReporter;

        /// <summary>
        /// Called by MEF composition. As a shared part, it gives one instance, and so one event
        /// subscription, per container.
        /// </summary>
        [ImportingConstructor]
        private HostTdmSampleRateChangeHandler(ISpecifiesLocalHostEnvironment hostEnvironment, Router router, AggregatedDualDomainRoutesReporter routesReporter)
        {
            this.routesReporter = routesReporter;
            this.router = router;
            hostEnvironment.SampleRateStatus.SampleRateChanging += OnSampleRateChanging;
        }

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("DualDomainRouting.HostTdmSampleRateChangeHandler", SourceLevels.Information);

        /// <summary>
        /// Drops the dual-domain routes in advance of a sample rate change.
        /// </summary>
        private void HandleTdmSampleRateChanging(SampleRate? oldSampleRate, SampleRate newSampleRate)
        {
            // Without a previous rate the change is ignored, no routes are dropped and nothing is
            // traced.
            if (!oldSampleRate.HasValue)
                return;

            // Routes is read once, so the logged count and the routes dropped come from the same
            // snapshot.
            var routeSnapshot = routesReporter.Routes;
            int snapshotCount = routeSnapshot.Count;
            if (snapshotCount == 0)
                return;

            Trace.TraceInformation($"Starting to drop {snapshotCount} dual-domain route(s) in advance of TDM sample rate changing from {oldSampleRate} to {newSampleRate}.");
            router.RoutingServer.DropRoutes(routeSnapshot, nameof(HandleTdmSampleRateChanging));
            Trace.TraceInformation($"Finished dropping dual-domain route(s) in advance of TDM sample rate changing from {oldSampleRate} to {newSampleRate}.");
        }

        /// <summary>
        /// Handles the host's TDM sample rate changing.
        /// </summary>
        private void OnSampleRateChanging(object sender, SampleRateEventArgs e) => HandleTdmSampleRateChanging(((SampleRateStatus)sender).SampleRate, e.SampleRate);
    }
}
