namespace DualDomainRouting
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib.Platform.Composition;

    /// <summary>
    /// Drops the dual-domain routes in advance of the TDM sample rate changing.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class HostTdmSampleRateChangeHandler : ServerBootstrapComponent
    {
        /// <summary>
        /// The dual domain route reporter
        /// </summary>
        private readonly AggregatedDualDomainRoutesReporter _dualDomainRouteReporter;

        /// <summary>
        /// The router instance
        /// </summary>
        private readonly Router _router;

        /// <summary>
        /// The MPSoC TDM sample rate change handler trace source
        /// </summary>
        private static readonly SeverityTraceSource managerList = new SeverityTraceSource("DualDomainRouting.HostTdmSampleRateChangeHandler", SourceLevels.Information);

        /// <summary>
        /// Initializes a new instance of the <see cref="HostTdmSampleRateChangeHandler"/> class.
        /// </summary>
        /// <param name="localHostEnvironment">The local host environment.</param>
        /// <param name="router">The router.</param>
        /// <param name="dualDomainRouteReporter">The dual domain route reporter.</param>
        [ImportingConstructor]
        private HostTdmSampleRateChangeHandler(
            ISpecifiesLocalHostEnvironment localHostEnvironment,
            Router router,
            AggregatedDualDomainRoutesReporter dualDomainRouteReporter)
        {
            // The constructor is private. The composition container creates one shared instance
            // and subscribes it to sample-rate changes.
            this._dualDomainRouteReporter = dualDomainRouteReporter;
            this._router = router;
            localHostEnvironment.SampleRateStatus.SampleRateChanging += this.ReactToSampleRateChanging;
        }

        /// <summary>
        /// Handles a TDM sample rate changing event.
        /// </summary>
        /// <param name="previousSampleRate">The previous sample rate.</param>
        /// <param name="selectedSampleRate">The new sample rate.</param>
        private void HandleTdmSampleRateChanging(SampleRate? previousSampleRate, SampleRate selectedSampleRate)
        {
            // A null previous rate means no rate was set before, which is the first
            // initialisation, so there are no routes to drop.
            if (previousSampleRate == null)
            {
                // this code will no-op if first initializing
                return;
            }

            // Routes is read once, so the count that is logged and the routes that are dropped
            // come from the same collection.
            var routes = this._dualDomainRouteReporter.Routes;
            var routeCount = routes.Count;

            // bail if this MPSoC host is not routed to or from any Dante devices
            if (routeCount == 0)
            {
                return;
            }

            // drop the routes
            managerList.TraceInformation($"Starting to drop {routeCount} dual-domain route(s) in advance of TDM sample rate changing from {previousSampleRate} to {selectedSampleRate}.");
            // The routes are dropped while the change is still being announced, before the new
            // rate takes effect.
            this._router.RoutingServer.DropRoutes(routes, "HandleTdmSampleRateChanging");
            managerList.TraceInformation($"Finished dropping dual-domain route(s) in advance of TDM sample rate changing from {previousSampleRate} to {selectedSampleRate}.");
        }

        /// <summary>
        /// Reacts to TDM sample rate change events.
        /// </summary>
        /// <param name="sender">The command source that raised the event.</param>
        /// <param name="e">The <see cref="SampleRateEventArgs"/> instance containing the event data.</param>
        private void ReactToSampleRateChanging(object sender, SampleRateEventArgs e)
        {
            // The sender is taken to be the SampleRateStatus; its SampleRate is still the previous
            // rate while the event is raised.
            var sampleRateStatus = (SampleRateStatus)sender;
            this.HandleTdmSampleRateChanging(sampleRateStatus.SampleRate, e.SampleRate);
        }
    }
}
