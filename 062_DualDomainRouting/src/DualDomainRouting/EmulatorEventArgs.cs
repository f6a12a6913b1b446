using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.DualDomainRouting.Reporting;

namespace DualDomainRouting
{
	/// <summary>
	/// <para>
	/// A component that detects changes in a host TDM endpoint sample rate and reacts by attempting to
	/// break all dual-domain routing in advance of such changes.
	/// </para>
	/// </summary>
	/// 
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class EmulatorEventArgs : IServerBootstrapComponent
	{
		private static readonly SeverityTraceSource Trace =
			new SeverityTraceSource("DualDomainRouting.HostTdmSampleRateChangeHandler", SourceLevels.Information);

		/// <summary>
		/// <para>
		/// The routing context used to drop routes.
		/// </para>
		/// </summary>
		/// 
		/// <seealso cref="IRoutingContext"/>
		/// 
		private readonly IRoutingContext _routingHost;

		/// <summary>
		/// <para>
		/// The aggregated reporter of DDR routes.
		/// </para>
		/// </summary>
		/// 
		/// <seealso cref="AggregatedDualDomainRoutesReporter"/>
		/// 
		private readonly AggregatedDualDomainRoutesReporter _routesReporter;

		/// <summary>
		/// <para>
		/// Initializes a new instance of the <see cref="EmulatorEventArgs"/> class.
		/// </para>
		/// </summary>
		/// 
		/// <param name="localHost">
		/// <para>
		/// The local host that reports TDM sample rate status changes.
		/// </para>
		/// </param>
		/// 
		/// <param name="routingHost">
		/// <para>
		/// The routing context used to drop routes.
		/// </para>
		/// </param>
		/// 
		/// <param name="routesReporter">
		/// <para>
		/// The aggregated reporter of DDR routes.
		/// </para>
		/// </param>
		/// 
		/// <seealso cref="ISpecifiesLocalHostEnvironment"/>
		/// <seealso cref="IRoutingContext"/>
		/// <seealso cref="AggregatedDualDomainRoutesReporter"/>
		/// 
		[ImportingConstructor]
		private EmulatorEventArgs(ISpecifiesLocalHostEnvironment localHost, IRoutingContext routingHost,
		                             AggregatedDualDomainRoutesReporter routesReporter)
		{
			_routesReporter = routesReporter;
			_routingHost = routingHost;

			// The subscription is never removed; this shared MEF part lives as long as the
			// sample-rate status source.
			localHost.SampleRateStatus.SampleRateChanging += this.OnSampleRateChanging;
		}

		/// <summary>
		/// <para>
		/// Handles TDM endpoint sample rate status changing events.
		/// </para>
		/// </summary>
		/// 
		/// <param name="currentSampleRate">
		/// <para>
		/// The current sample rate of the host TDM endpoint.
		/// </para>
		/// </param>
		/// 
		/// <param name="newSampleRate">
		/// <para>
		/// The new sample rate of the host TDM endpoint.
		/// </para>
		/// </param>
		/// 
		/// <seealso cref="SampleRate"/>
		/// 
		private void HandleTdmSampleRateChanging(
			SampleRate? currentSampleRate, SampleRate newSampleRate)
		{
			// No current rate means there is nothing running to break, so routes are left alone.
			if (currentSampleRate == null)
			{
				return;
			}

			// Count is read once so the start and finish messages report the same number even if
			// routes drop during the loop.
			var routes = _routesReporter.Routes;
			var routeCount = routes.Count;

			if (routeCount == 0)
			{
				return;
			}

			Trace.TraceEvent(TraceEventType.Warning, 0, string.Format("Automatically unmaking {0} dual-domain route(s) " +
			                                          "in advance of TDM sample rate changing from {1} to {2}.",
				routeCount, currentSampleRate, newSampleRate));

			// Every route is attempted; a failed drop is only traced and does not stop the
			// remaining drops.
			foreach (var route in routes)
			{
				var opResult = _routingHost.RoutingServer.DropRoute(route, "HandleTdmSampleRateChanging");
				if (opResult != Result.Ok)
				{
					Trace.TraceEvent(TraceEventType.Warning, 0,
					                "HandleTdmSampleRateChanging: "                      +
					                "Failed to unmake route "                                  +
					                string.Format("{0}: ",
					                route.ToDecoratedString(_routingHost.NetManager, DecoratedStringFlags.HostName)) +
					                string.Format("{0}.", opResult));
				}
			}

			Trace.TraceEvent(TraceEventType.Warning, 0, string.Format("Finished automatically unmaking {0} dual-domain route(s) " +
			                                          "in advance of TDM sample rate changing from {1} to {2}.",
				routeCount, currentSampleRate, newSampleRate));
		}

		/// <summary>
		/// <para>
		/// Handles TDM endpoint sample rate status changing events.
		/// </para>
		/// </summary>
		/// 
		/// <param name="sender">
		/// <para>
		/// The object where the event handler is attached.
		/// </para>
		/// </param>
		/// 
		/// <param name="args">
		/// <para>
		/// An object that contains event data.
		/// </para>
		/// </param>
		/// 
		/// <seealso cref="SampleRateEventArgs"/>
		/// 
		private void OnSampleRateChanging(object sender, SampleRateEventArgs args)
		{
			// The sender must be a SampleRateStatus; any other sender throws InvalidCastException.
			var sampleRateStatus = (SampleRateStatus)sender;
			var newSampleRate = args.SampleRate;

			// The rate still held by the status is the old one, since this runs while the rate is
			// changing.
			HandleTdmSampleRateChanging(sampleRateStatus.SampleRate, newSampleRate);
		}
	}
}
