/*
 * Creates and owns one device resources usage reporter per Blacklight bridge port, and routes
 * usage updates from port drivers to the matching reporter. MEF runs the constructor once, because
 * it exports a single shared instance both as this class and as
 * IProvidesResourcesUsageReportersForAggregation. The constructor builds a dictionary keyed by
 * port from the host id providers. UpdateReporterUsage converts a driver's index to a regular port
 * number before the lookup. TryGetBlacklightBridgeDeviceUsageReporter looks reporters up by port
 * number, and Reporters exposes all of them for aggregation.
 */
using PRIRORA.DanteRouting.AutoAdjustment;
using PRIRORA.DualDomainRouting.Reporting;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.Severity;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Blacklight;

namespace PRIRORA.BlacklightIIBridge.DualDomain.Reporting
{
	#region BlacklightBridgeResourcesUsageReportersProvider
	/// <summary>
	/// This class is used to automatically determine the number of streams
	/// any given BlacklightBridge instance routes out to each available
	/// madi interface. This job is performed by each reporter returned by
	/// calling Reporters. These reporters are documented at
	/// <see cref="BlacklightBridgeDeviceResourcesUsageReporter"/>
	/// </summary>

	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IProvidesResourcesUsageReportersForAggregation))]
	public class BlacklightBridgeResourcesUsageReportersProvider
		: IProvidesResourcesUsageReportersForAggregation
	{
		private static readonly SeverityTraceSource _tracer = new SeverityTraceSource(
			"BlacklightBridgeResourcesUsageReportersProvider"
		);
		#region ctor

		/// <summary>
		/// MEF can call this private constructor because it carries ImportingConstructor; the
		/// dictionary is filled only here.
		/// </summary>
		[ImportingConstructor]
		private BlacklightBridgeResourcesUsageReportersProvider(
			DanteRoutesReinitialiser danteRoutesReinitialiser
		)
		{
			var hostIdProviders = BlacklightBridgeHostIdProviders.Instance
				.GetAllHostIdProvidersByPort();
			// ToDictionary throws on a repeated port key, so each port may appear only once among
			// the host id providers; each reporter wraps a routes reporter over that port's host
			// id provider.
			_usageReporterByPort = hostIdProviders.ToDictionary(
				kvp => kvp.Key,
				kvp => new BlacklightBridgeDeviceResourcesUsageReporter(
					new DeviceDualDomainRoutesReporter(
						kvp.Value
					),
					danteRoutesReinitialiser,
					kvp.Key
				)
			);
		}
		#endregion

		#region implementation of ProvidesResourcesUsageReportersForAggregation

		public void UpdateReporterUsage(
			PrimaryBlacklightPortDriver portDriver
		)
		{
			// The lookup uses the per-card regular port numbering rather than the raw driver
			// index.
			var port = AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBlacklightCard, portDriver.IndexInRange);
			if (_usageReporterByPort.TryGetValue(port, out var usageReporter))
			{
				usageReporter.UpdateUsage(portDriver);
			}
			else
			{
				// An unknown port is only traced, and the update is dropped.
				_tracer.TraceEvent(
					TraceEventType.Error,
					0,
					$"There is no {nameof(BlacklightBridgeDeviceResourcesUsageReporter)} associated with Blacklight port {port}"
				);
			}
		}

		public BlacklightBridgeDeviceResourcesUsageReporter TryGetBlacklightBridgeDeviceUsageReporter(
			int portNumber
		)
		{
			if(_usageReporterByPort.TryGetValue(portNumber, out var reporter))
			{
				return reporter;
			}
			// Returns null on a miss; the VTL reporter checks for this and traces an error.
			return null;
		}
		/// <summary>
		/// This is the dictionary's live value collection, not a copy.
		/// </summary>
		public IEnumerable<IReportsDualDomainDeviceResourcesUsage> Reporters
			=> _usageReporterByPort.Values;
		#endregion

		#region Private variables
		private readonly Dictionary<int, BlacklightBridgeDeviceResourcesUsageReporter>
			_usageReporterByPort;
		#endregion
	}
	#endregion
}
