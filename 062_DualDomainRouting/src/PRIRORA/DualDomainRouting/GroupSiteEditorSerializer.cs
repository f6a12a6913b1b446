/*
 * Drops every dual-domain route the aggregated reporter currently lists whenever the host TDM
 * sample rate is about to change. As a shared exported bootstrap component it is created once and
 * subscribes to SampleRateChanging in its constructor. The handler reads the current rate from the
 * sender and the new rate from the event arguments, and passes both to the drop step, which logs
 * before and after.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using JetBrains.Annotations;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.DualDomainRouting
{
    /// <summary>
    /// Drops the dual-domain routes before the host TDM sample rate changes.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GroupSiteEditorSerializer : ServerBootstrapComponent
    {
        private readonly Router router;
        private readonly AggregatedDualDomainRoutesReporter routesReporter;
        [ImportingConstructor]
        private GroupSiteEditorSerializer([NotNull] ISpecifiesLocalHostEnvironment hostEnvironment,
                                          [NotNull] Router router,
                                          [NotNull]
                                          AggregatedDualDomainRoutesReporter routesReporter)
        {
            this.routesReporter = routesReporter;
            this.router = router;
            hostEnvironment.SampleRateStatus.SampleRateChanging += this.HandleTdmSampleRateChanging;
        }

        [NotNull]
        private static readonly SeverityTraceSource parentLog =
            new SeverityTraceSource("DualDomainRouting.HostTdmSampleRateChangeHandler", SourceLevels.Information);

        private void DropDualDomainRoutes(
            SampleRate?                currentSampleRate,
            SampleRate                 newSampleRate)
        {
            // With no current rate there is no change to log, so routes are left alone; an empty
            // route list also returns before any logging.
            if (currentSampleRate == null) return;

            var routes = this.routesReporter.Routes;
            var count = routes.Count;

            if (count == 0) return;

            parentLog.TraceInformation(
                $"Starting to drop {count} dual-domain route(s) in advance of TDM sample rate changing from {currentSampleRate} to {newSampleRate}.");

            // All listed routes go to the routing server in one call, tagged with the handler's
            // name.
            this.router.RoutingServer.DropRoutes(routes, "HandleTdmSampleRateChanging");

            parentLog.TraceInformation($"Finished dropping dual-domain route(s) in advance of TDM sample rate changing from {currentSampleRate} to {newSampleRate}.");
        }

        private void HandleTdmSampleRateChanging(object sender, SampleRateEventArgs e)
        {
            // The sender must be the SampleRateStatus that raised the event; any other sender type
            // throws InvalidCastException.
            DropDualDomainRoutes(((SampleRateStatus)sender).SampleRate, e.SampleRate);
        }
    }
}
