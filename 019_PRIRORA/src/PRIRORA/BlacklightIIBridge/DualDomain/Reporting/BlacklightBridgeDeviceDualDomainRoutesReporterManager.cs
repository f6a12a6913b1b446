/*
 * A shared MEF part that builds one routes reporter per per-card port that has a host-id provider,
 * and skips ports without one. Building it forces the HostIdProviders singleton, which creates and
 * resolves every provider. ReportersByPort returns the live dictionary, not a copy.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace PRIRORA.BlacklightIIBridge.DualDomain.Reporting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class BlacklightBridgeDeviceDualDomainRoutesReporterManager
    {
        private readonly Dictionary<int, BlacklightBridgeDeviceDualDomainRoutesReporter> portNumberToReportersMap;

        private BlacklightBridgeDeviceDualDomainRoutesReporterManager()
        {
            portNumberToReportersMap = new Dictionary<int, BlacklightBridgeDeviceDualDomainRoutesReporter>();

            foreach (int aPort in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard))
            {

                    // The first access to Instance builds all host-id providers.
                    BlacklightBridgeHostIdProvider blacklightHostIdProvider = BlacklightBridgeHostIdProviders.Instance.GetBlacklightBridgeHostIdProviderByPort(aPort);

                    // Null means the port has no provider in the providers map, so the port gets
                    // no reporter.
                    if (blacklightHostIdProvider != null)
                    {
                        ReportersByPort.Add(aPort, new BlacklightBridgeDeviceDualDomainRoutesReporter(blacklightHostIdProvider));
                    }
            }
        }

        public Dictionary<int, BlacklightBridgeDeviceDualDomainRoutesReporter> ReportersByPort
        {
            get
            {
                return portNumberToReportersMap;
            }
        }
    }
}
