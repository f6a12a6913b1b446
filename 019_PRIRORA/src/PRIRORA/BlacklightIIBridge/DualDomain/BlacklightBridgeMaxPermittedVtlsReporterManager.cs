/*
 * Creates, at construction, one VTL limit reporter for every regular port number and each of the
 * Rx and Tx flows, and exports itself as a shared MEF part. Each reporter subscribes to its own
 * change events when it is built, so all of them are live as soon as the manager exists. Callers
 * fetch a reporter by port number and flow.
 */
namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    using global::PRIRORA.DualDomainRouting.Reporting;
    using SolraLor;
    using NetworkTypes;
    using PRIRORA.RoutingEngine.IO;
    using BulkIO.GenericControl;
    using BlacklightIIBridge.DualDomain.Reporting;
    using BulkIO;
    using System.ComponentModel.Composition;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class BlacklightBridgeMaxPermittedVtlsReporterManager
    {
        private readonly LookupByIndexAndSignalFlows<BlacklightBridgeMaxPermittedVtlsReporter> _reporters;

        [ImportingConstructor]
        public BlacklightBridgeMaxPermittedVtlsReporterManager(IProvidesBlacklightBridgeMadiResources madiResourcesProvider,
            BlacklightBridgeResourcesUsageReportersProvider dualDomainResourcesUsageReporter)
        {
            _reporters = new LookupByIndexAndSignalFlows<BlacklightBridgeMaxPermittedVtlsReporter>();
            // The regular port number is passed unchanged. Each reporter subtracts one itself for
            // its TDM channel count lookup.
            foreach (int portNumber in AssignerRegularity.PortNumber.AllRegulars())
            {
                AddReporter(portNumber, SignalFlows.Rx, madiResourcesProvider, dualDomainResourcesUsageReporter);
                AddReporter(portNumber, SignalFlows.Tx, madiResourcesProvider, dualDomainResourcesUsageReporter);
            }
        }

        public BlacklightBridgeMaxPermittedVtlsReporter GetReporter(int portNumber, SignalFlows signalFlows)
        {
            // The key is the same regular port number and single flow used in AddReporter, so
            // callers must pass Rx or Tx rather than a combined flag.
            return _reporters.TryGetItem(portNumber, signalFlows);
        }

        private void AddReporter(int portNumber, SignalFlows signalFlows, IProvidesBlacklightBridgeMadiResources madiResourcesProvider, BlacklightBridgeResourcesUsageReportersProvider dualDomainResourcesUsageReporter)
        {
            _reporters.Add(
                new BlacklightBridgeMaxPermittedVtlsReporter(portNumber, madiResourcesProvider, dualDomainResourcesUsageReporter, signalFlows),
                portNumber,
                signalFlows);
        }
    }
}
