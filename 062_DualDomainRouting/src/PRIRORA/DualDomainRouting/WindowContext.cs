/*
 * A shared bootstrap component that, just before the local host's TDM sample rate changes, drops
 * every dual-domain route reported at that moment. The constructor subscribes to
 * SampleRateChanging. The handler casts the sender to SampleRateStatus to read the current rate
 * and passes it along with the new rate. Nothing happens when there is no current rate or no
 * reported routes. Otherwise a system warning is logged before the routes are dropped and again
 * after.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DualDomainRouting
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class WindowContext : IServerBootstrapComponent
	{
		#region Constructors

		[ImportingConstructor]
		private WindowContext (ISpecifiesLocalHostEnvironment hostEnvironment, IRoutingContext routingContext,
							  AggregatedDualDomainRoutesReporter dualDomainRoutesReporter)
		{
			_dualDomainRoutesReporter = dualDomainRoutesReporter;
			_routingContext = routingContext;
			hostEnvironment.SampleRateStatus.SampleRateChanging += HandleSampleRateChanging;
		}

		#endregion

		#region Private Methods

		private void UnmakeDualDomainRoutes (SampleRate? currentSampleRate, SampleRate newSampleRate)
		{
			// When there is no current rate, nothing is dismantled, even if routes are reported.
			if (!currentSampleRate.HasValue)
				return;

			var dualDomainRoutes = _dualDomainRoutesReporter.Routes;
			// The count is captured once and reused in both system messages, so the closing
			// message repeats the starting count whatever the individual drops return.
			var dualDomainCount = dualDomainRoutes.Count;

			// No candidate routes to dismantle?
			if (dualDomainCount == 0)
				return;

			SeverityTraces.SystemEventTrace.TraceEvent (TraceEventType.Warning, 0,
				"Automatically unmaking {0} dual-domain route(s) in advance of TDM sample rate changing from {1} to {2}.",
				dualDomainCount, currentSampleRate, newSampleRate);

			// Unmake all dual-domain routes regardless of their IsIdle status since the imminent change to the TDM sample rate is certain to impact
			// Dante routes.

			foreach (var route in dualDomainRoutes)
			{
				// Each route is dropped on its own, and a bad result for one route does not stop
				// the loop over the rest.
				var result = _routingContext.RoutingServer.DropRoute (route, "HandleTdmSampleRateChanging");

				if (result != Result.RouteNotFound)
					_severityTraceSourceTrace.TraceEvent (TraceEventType.Warning, 0, "HandleTdmSampleRateChanging: Failed to unmake route {0}: {1}.",
						route.ToDecoratedString (_routingContext.NetManager), result);
			}

			SeverityTraces.SystemEventTrace.TraceEvent (TraceEventType.Warning, 0,
				"Finished automatically unmaking {0} dual-domain route(s) in advance of TDM sample rate changing from {1} to {2}.",
				dualDomainCount, currentSampleRate, newSampleRate);
		}

		/// <summary>
		/// The cast throws InvalidCastException if the event is ever raised by a sender that is not
		/// a SampleRateStatus.
		/// </summary>
		private void HandleSampleRateChanging (object sender, SampleRateEventArgs e) =>
			UnmakeDualDomainRoutes (((SampleRateStatus)sender).SampleRate, e.SampleRate);

		#endregion

		#region Private Fields

		private readonly IRoutingContext _routingContext;
		private readonly AggregatedDualDomainRoutesReporter _dualDomainRoutesReporter;

		private static readonly SeverityTraceSource _severityTraceSourceTrace = new SeverityTraceSource ("DualDomainRouting.HostTdmSampleRateChangeHandler", true);

		#endregion
	}
}
