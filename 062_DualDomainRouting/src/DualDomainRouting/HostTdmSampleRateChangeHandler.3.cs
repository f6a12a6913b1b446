/*
 * Drops every route the dual-domain routes reporter currently lists just before the host's TDM
 * sample rate changes. The constructor subscribes to the sample-rate status's changing event. The
 * handler reads the sender's current rate as the old rate and the event's rate as the new one,
 * then asks the routing server to drop the routes, tracing before and after.
 */
namespace DualDomainRouting
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    using PRIRORA.DualDomainRouting;
    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib.Platform.Composition;

    /// <summary>
    /// Drops dual-domain routes whenever the TDM sample-rate is about to change.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class HostTdmSampleRateChangeHandler : ServerBootstrapComponent
    {
        /// <summary>
        /// The <c>IOConfigurationRouter</c>.
        /// </summary>
        private readonly Router router;

        private readonly AggregatedDualDomainRoutesReporter routesReporter;

        [ImportingConstructor]
        private HostTdmSampleRateChangeHandler(
            ISpecifiesLocalHostEnvironment localHostEnvironment,
            Router router,
            AggregatedDualDomainRoutesReporter routesReporter)
        {

            this.routesReporter = routesReporter;
            this.router = router;

            // Monitor for DualDomainSampleRateChanged event
            localHostEnvironment.SampleRateStatus.SampleRateChanging += OnSampleRateChanging;
        }

        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource("DualDomainRouting.HostTdmSampleRateChangeHandler", SourceLevels.Information);


        private void HandleTdmSampleRateChanging(SampleRate? oldSampleRate, SampleRate newSampleRate)
        {
            // A null old rate skips dropping entirely, whatever routes exist.
            if (oldSampleRate == null)
            {
                return;
            }

            var routes = routesReporter.Routes;
            var numberOfRoutes = routes.Count;
            // An empty route list returns before tracing, so no trace lines appear when nothing is
            // dropped.
            if (numberOfRoutes == 0)
            {
                return;
            }

            Tracer.TraceInformation($"Starting to drop {numberOfRoutes} dual-domain route(s) in advance of TDM sample rate changing from {oldSampleRate} to {newSampleRate}.");
            // The method name is passed as the reason label for the drop request.
            router.RoutingServer.DropRoutes(routes, nameof(HandleTdmSampleRateChanging));
            Tracer.TraceInformation($"Finished dropping dual-domain route(s) in advance of TDM sample rate changing from {oldSampleRate} to {newSampleRate}.");
        }

        private void OnSampleRateChanging(object sender, SampleRateEventArgs e)
        {
            // The cast throws InvalidCastException if the event is raised by anything other than a
            // SampleRateStatus.
            HandleTdmSampleRateChanging(((SampleRateStatus)sender).SampleRate, e.SampleRate);
        }
    }
}
