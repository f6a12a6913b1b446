/*
 * Reports every network as IP-enabled, whatever adapter names it is given: ipEnabled is built once
 * from NetworkIds with true for each and never changes. SetNetworkAdaptersToMonitor only stores
 * the names and raises NetworkAdaptersIpEnabledChanged, carrying that same all-true value, when
 * they differ from the stored ones.
 */
using System;
using System.Linq;
using static PRIRORA.DanteDotNet.Network.PerNetworkResources<bool>;

namespace PRIRORA.DanteDotNet.Network
{
    public class AllIpEnabledNetworkAdapterMonitor : IMonitorsNetworkAdapters
    {
        private PerNetworkResources<string> namesOfNetworkAdaptersToMonitor;

        public AllIpEnabledNetworkAdapterMonitor()
        {
        }
      
        public void SetNetworkAdaptersToMonitor(PerNetworkResources<string> networkAdapterNames)
        {
            // The first clause catches a switch between null and non-null, and the second compares
            // two non-null sets with Equals. Setting equal names twice raises the event only once.
            if ((networkAdapterNames == null) != (namesOfNetworkAdaptersToMonitor == null) ||
                (networkAdapterNames != null && !networkAdapterNames.Equals(namesOfNetworkAdaptersToMonitor)))
            {
                namesOfNetworkAdaptersToMonitor = networkAdapterNames;
                NetworkAdaptersIpEnabledChanged?.Invoke(this, NetworkAdaptersIpEnabled);
            }
        }

        private static readonly PerNetworkResources<bool> ipEnabled = PerNetworkResources<bool>.BuildFrom(NetworkIds.Select(networkId => true));

        public PerNetworkResources<bool> NetworkAdaptersIpEnabled => ipEnabled;

        public event EventHandler<PerNetworkResources<bool>> NetworkAdaptersIpEnabledChanged;
    }
}
