using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

using PRIRORA.UtilsLib.Composition;

using static PRIRORA.RoutingEngine.Result;

namespace DualDomainRouting
{
    /// <summary>
    /// Unmakes all dual-domain routes in advance of TDM sample rate changes.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class StubFactoryConditionSet : ServerBootstrapComponent
    {
        /// <summary>
        /// The session's routing context.
        /// </summary>
        private readonly IRoutingContext routingContext;

        /// <summary>
        /// The session's dual-domain routes reporter.
        /// </summary>
        private readonly AggregatedDualDomainRoutesReporter routesReporter;

        /// <summary>
        /// Initializes a new instance of the <see cref="StubFactoryConditionSet"/> class.
        /// </summary>
        [ImportingConstructor]
        private StubFactoryConditionSet(
            ISpecifiesLocalHostEnvironment localHostEnvironment,
            IRoutingContext routingContext,
            AggregatedDualDomainRoutesReporter routesReporter)
        {
            this.routesReporter = routesReporter;
            this.routingContext = routingContext;

            // Subscribed for the lifetime of this shared part; no unsubscription is shown.
            localHostEnvironment.SampleRateStatus.SampleRateChanging += this.OnSampleRateChanging;
        }

        /// <summary>
        /// The global IODS Host TDM sample rate change handler trace source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource
            = new SeverityTraceSource("DualDomainRouting.HostTdmSampleRateChangeHandler", SourceLevels.Information);

        /// <summary>
        /// Unmakes all dual-domain routes in advance of a TDM sample rate change.
        /// </summary>
        /// <param name="oldSampleRate">
        /// The old sample rate.
        /// </param>
        /// <param name="newSampleRate">
        /// The new sample rate.
        /// </param>
        private void HandleTdmSampleRateChanging(SampleRate? oldSampleRate, SampleRate newSampleRate)
        {
            // With no previous rate there are no routes running at an old rate, so nothing is
            // dropped.
            if (!oldSampleRate.HasValue) return;

            // The count is captured once and used in both trace messages even if the collection
            // changes.
            var routes = routesReporter.Routes;
            var routesCount = routes.Count;

            if (routesCount == 0) return;

            traceSource.TraceEvent(
                TraceEventType.Warning,
                0,
                $"Automatically unmaking {routesCount} dual-domain route(s) in advance of TDM sample"
                + $" rate changing from {oldSampleRate} to {newSampleRate}.");

            using (var enumerator = routes.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var route = enumerator.Current;
                    // Each route is dropped independently; a failure is only traced and the loop
                    // keeps going.
                    var result = routingContext.RoutingServer
                        .DropRoute(route, "HandleTdmSampleRateChanging");

                    if (result != Ok)
                    {
                        traceSource.TraceEvent(
                            TraceEventType.Warning,
                            0,
                            $"HandleTdmSampleRateChanging: Failed to unmake route "
                            + $"{route.ToDecoratedString(routingContext.NetManager)}:"
                            + $" {result}.");
                    }
                }
            }

            // The finish message repeats the count taken before dropping, not the number that
            // succeeded.
            const TraceEventType finishedEventType = TraceEventType.Warning;

            var finishedMessage
                = $"Finished automatically unmaking {routesCount} dual-domain route(s) in advance of TDM"
                + $" sample rate changing from {oldSampleRate} to {newSampleRate}.";

            traceSource.TraceEvent(finishedEventType, 0, finishedMessage);
        }

        /// <summary>
        /// Handles the host's TDM sample rate changing event.
        /// </summary>
        /// <param name="sender">
        /// The sample rate status raising the event.
        /// </param>
        /// <param name="e">
        /// The event arguments holding the new sample rate.
        /// </param>
        private void OnSampleRateChanging(object sender, SampleRateEventArgs e)
        {
            // Sender's SampleRate is still the old value because this runs before the change; a
            // sender that is not a SampleRateStatus throws InvalidCastException.
            this.HandleTdmSampleRateChanging(((SampleRateStatus)sender).SampleRate, e.SampleRate);
        }
    }
}
