/*
 * Builds and holds one VTL limit reporter per Blacklight card port and direction, so callers can
 * fetch the reporter for a given port and signal flow. MEF exports it as a single shared instance.
 * Its constructor creates every reporter up front from the MADI resources provider and the shared
 * usage reporters provider.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.BlacklightIIBridge.DualDomain.Reporting
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class BlacklightBridgeMaxPermittedVtlsReporterManager
	{
		[ImportingConstructor]
		public BlacklightBridgeMaxPermittedVtlsReporterManager(
			IProvidesBlacklightBridgeMadiResources madiResourcesProvider,
			BlacklightBridgeResourcesUsageReportersProvider dualDomainResourcesUsageReporter
		)
		{
			_reporterByIndex = new LookupByIndexAndSignalFlows<BlacklightBridgeMaxPermittedVtlsReporter>();
			
			// Each regular per-card port number gets two reporters, one for Transmit and one for
			// Receive.
			foreach (int port in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard))
			{
				AddReporter(
					port,
					SignalFlows.Transmit,
					madiResourcesProvider,
					dualDomainResourcesUsageReporter
				);
				AddReporter(
					port,
					SignalFlows.Receive,
					madiResourcesProvider,
					dualDomainResourcesUsageReporter
				);
			}
		}
		public BlacklightBridgeMaxPermittedVtlsReporter GetReporter(
			int portNumber,
			SignalFlows signalFlows
		) => _reporterByIndex.TryGetItem(portNumber, signalFlows);

		private void AddReporter(
			int port,
			SignalFlows signalFlows,
			IProvidesBlacklightBridgeMadiResources madiResourcesProvider,
			BlacklightBridgeResourcesUsageReportersProvider dualDomainResourcesUsageReporter
		)
		{
			// The reporter's constructor subscribes to change events and may compute its first
			// value, so tracking starts as soon as it is added here.
			_reporterByIndex.Add(new BlacklightBridgeMaxPermittedVtlsReporter(
				port,
				madiResourcesProvider,
				dualDomainResourcesUsageReporter,
				signalFlows
			),
			port,
			signalFlows);
		}

		private readonly LookupByIndexAndSignalFlows<BlacklightBridgeMaxPermittedVtlsReporter> _reporterByIndex;
	}
}
