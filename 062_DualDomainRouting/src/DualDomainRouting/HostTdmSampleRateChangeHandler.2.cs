/*
 * Drops every dual-domain route before the host's TDM sample rate changes. The constructor
 * subscribes to the local host's SampleRateChanging event. The handler reads the rate still in
 * force from the event sender and the coming rate from the event arguments. It then asks the
 * router to drop all routes the dual-domain reporter lists, writing a trace before and after.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace DualDomainRouting
{
    /// <summary>Handler for when the host's TDM sample rate is about to change.</summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class HostTdmSampleRateChangeHandler : ServerBootstrapComponent
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(@"DualDomainRouting.HostTdmSampleRateChangeHandler", SourceLevels.Information);
        private readonly Router router;
        private readonly AggregatedDualDomainRoutesReporter dualDomainRoutesReporter;
        [ImportingConstructor]
        private HostTdmSampleRateChangeHandler(ISpecifiesLocalHostEnvironment localHostEnvironment,
            Router router, AggregatedDualDomainRoutesReporter dualDomainRoutesReporter)
        {
            this.dualDomainRoutesReporter = dualDomainRoutesReporter;
            this.router = router;
            localHostEnvironment.SampleRateStatus.SampleRateChanging += OnSampleRateChanging;
        }

        private void HandleTdmSampleRateChanging(SampleRate? currentSampleRate, SampleRate newSampleRate)
        {
            if (!currentSampleRate.HasValue)
            {
                // A null current rate skips dropping entirely, even when dual-domain routes exist.
                return;
            }
            var routes = dualDomainRoutesReporter.Routes;
            var count = routes.Count;
            if (count == 0)
            {
                return;
            }
            traceSource.TraceInformation(@"Starting to drop {0} dual-domain route(s) in advance of TDM sample rate changing from {1} to {2}.", count, currentSampleRate, (object)newSampleRate);
            // The whole route list goes to the routing server in one call, tagged with this
            // method's name.
            router.RoutingServer.DropRoutes(routes, "HandleTdmSampleRateChanging");
            traceSource.TraceInformation(@"Finished dropping dual-domain route(s) in advance of TDM sample rate changing from {0} to {1}.", currentSampleRate, (object)newSampleRate);
        }

        /// <summary>
        /// The sender is cast to SampleRateStatus to read the rate still in force, and a sender of
        /// any other type throws InvalidCastException.
        /// </summary>
        private void OnSampleRateChanging(object sender, SampleRateEventArgs e) => HandleTdmSampleRateChanging(((SampleRateStatus)sender).SampleRate, e.SampleRate);
    }
}
