/*
 * Drops every dual-domain route when the TDM sample rate is about to change. MEF creates a single
 * shared instance, and its constructor subscribes to the host environment's SampleRateChanging
 * event. Each time the event is raised, the rate read from the sending SampleRateStatus and the
 * rate carried in the event args go to HandleTdmSampleRateChanging. That method drops each route
 * in the aggregated reporter's snapshot through the routing server and traces the outcome.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.DualDomainRouting.Reporting;

namespace DualDomainRouting
{
    /// <summary>
    /// Enforces dual-domain routing responsibilities with respect to changes in the
    /// TDM router's sample rate.
    /// </summary>
    /// <remarks>
    /// <para>
    /// On srate change, unmakes any dual-domain routes present.
    /// </para>
    /// <para>
    /// This component must be exported by an assembly within the same directory as the application's entry-point assembly.
    /// </para>
    /// </remarks>

    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class HostTdmSampleRateChangeHandler : ServerBootstrapComponent
    {
        #region Private Static Fields

        /// <summary>
        /// The Information level lets the Warning events below through.
        /// </summary>
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource(typeof (HostTdmSampleRateChangeHandler).FullName, SourceLevels.Information);

        #endregion

        #region Private Instance Fields

        private readonly IRoutingContext routingContext;

        private readonly AggregatedDualDomainRoutesReporter routesReporter;

        #endregion

        #region Construction

        [ImportingConstructor]
        private HostTdmSampleRateChangeHandler(
            ISpecifiesLocalHostEnvironment hostEnvironment,
            IRoutingContext routingContext,
            AggregatedDualDomainRoutesReporter routesReporter)
        {
            this.routesReporter = routesReporter;
            this.routingContext = routingContext;

            // From this subscription on, every rate-change notification can trigger the route
            // drops.
            hostEnvironment.SampleRateStatus.SampleRateChanging += OnSampleRateChanging;
        }

        #endregion

        #region Private Instance Methods

        private void HandleTdmSampleRateChanging(SampleRate? currentSampleRate, SampleRate newSampleRate)
        {
            // With no current rate known, for example before any rate was set, the change is
            // ignored and all routes are kept.
            if (currentSampleRate.HasValue == false)
            {
                return;
            }

            // The route list is read once, and both the count and the drop loop use this same
            // snapshot.
            var CollectionRoutesSnapshot = routesReporter.Routes;

            var RoutesCount = CollectionRoutesSnapshot.Count;
            if (RoutesCount == 0)
            {
                return;
            }
            Trace.TraceEvent(
                TraceEventType.Warning,
                0,
                $"Automatically unmaking {RoutesCount} dual-domain route(s) in advance of TDM sample rate changing from {currentSampleRate} to {newSampleRate}.");

            foreach (var DualDomainRoute in CollectionRoutesSnapshot)
            {
                // Each drop is attempted on its own. A failure is only traced and the loop
                // continues, so one failing route does not stop the rest.
                var result = routingContext.RoutingServer.DropRoute(DualDomainRoute, nameof(HandleTdmSampleRateChanging));
                if (result != Result.Ok)
                {
                    Trace.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        $"{nameof(HandleTdmSampleRateChanging)}: Failed to unmake route {DualDomainRoute.ToDecoratedString(routingContext.NetManager)}: {result}.");
                }
            }

            // RoutesCount is the number of routes attempted, not the number dropped: with 3 routes
            // and 1 failure, the message still says 3.
            Trace.TraceEvent(
                TraceEventType.Warning,
                0,
                $"Finished automatically unmaking {RoutesCount} dual-domain route(s) in advance of TDM sample rate changing from {currentSampleRate} to {newSampleRate}.");
        }

        private void OnSampleRateChanging(object sender, SampleRateEventArgs e)
        {
            // The cast throws if the sender is not a SampleRateStatus. Its SampleRate becomes the
            // current rate, for example 48 kHz, and the event's rate, for example 96 kHz, becomes
            // the new one.
            HandleTdmSampleRateChanging(((SampleRateStatus) sender).SampleRate, e.SampleRate);
        }

        #endregion
    }
}
