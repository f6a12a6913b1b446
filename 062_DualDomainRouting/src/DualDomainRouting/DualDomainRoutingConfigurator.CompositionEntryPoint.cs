using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;

using PRIRORA.RoutingEngine;

using PRIRORA.Severity;

using PRIRORA.UtilsLib.Platform.Composition;

namespace DualDomainRouting
{
	[Export(typeof(IServerBootstrapComponent))]
#if NETFRAMEWORK
	[PartCreationPolicy(CreationPolicy.Shared)]
#endif
	internal sealed class HostTdmSampleRateChangeHandler : ServerBootstrapComponent
	{
		static readonly SeverityTraceSource Trace = new SeverityTraceSource("DualDomainRouting.HostTdmSampleRateChangeHandler", SourceLevels.Information);

		readonly IRoutingContext routingContext;

		readonly AggregatedDualDomainRoutesReporter routesReporter;

		[ImportingConstructor]
		HostTdmSampleRateChangeHandler(
			ISpecifiesLocalHostEnvironment hostEnvironment,
			IRoutingContext routingContext, AggregatedDualDomainRoutesReporter routesReporter)
		{
			this.routesReporter = routesReporter;
			this.routingContext = routingContext;
			hostEnvironment.SampleRateStatus.SampleRateChanging += OnSampleRateChanging;
		}

		void HandleTdmSampleRateChanging(SampleRate? oldSampleRate, SampleRate newSampleRate)
		{
			if (!oldSampleRate.HasValue)
				return;
			var unusedRoutes = routesReporter.Routes;
			var unusedRoutesCount = unusedRoutes.Count;
			if (unusedRoutesCount == 0)
				return;
			Trace.TraceEvent(
				TraceEventType.Warning, 0,
				$"Automatically unmaking {unusedRoutesCount} dual-domain route(s) in advance of TDM sample rate changing from {oldSampleRate} to {newSampleRate}.");
			foreach (var unusedRoute in unusedRoutes)
			{
				var result = routingContext.RoutingServer.DropRoute(unusedRoute, "HandleTdmSampleRateChanging");
				if (result != Result.OKAY)
				{
					Trace.TraceEvent(
						TraceEventType.Warning, 0,
						$"HandleTdmSampleRateChanging: Failed to unmake route {unusedRoute.ToDecoratedString(routingContext.NetManager)}: {result}.");
				}
			}
			Trace.TraceEvent(
				TraceEventType.Warning, 0,
				$"Finished automatically unmaking {unusedRoutesCount} dual-domain route(s) in advance of TDM sample rate changing from {oldSampleRate} to {newSampleRate}.");
		}

		void OnSampleRateChanging(object sender, SampleRateEventArgs e)
		{
			HandleTdmSampleRateChanging(((SampleRateStatus)sender).SampleRate, e.SampleRate);
		}
	}
}
