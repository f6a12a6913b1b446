/*
 * Contract for watching a set of network adapters named per network and reporting, for each
 * network, whether IP is enabled, with an event that carries the new per-network values.
 */
using System;

namespace PRIRORA.DanteDotNet.Network
{
    public interface IMonitorsNetworkAdapters
    {
        #region Methods

        void SetNetworkAdaptersToMonitor(
            PerNetworkResources<string> networkAdapterNames);
        #endregion Methods

        #region Properties

        PerNetworkResources<bool>
            NetworkAdaptersIpEnabled { get; }
        #endregion Properties

        #region Events

        event EventHandler<PerNetworkResources<bool>
            > NetworkAdaptersIpEnabledChanged;
        #endregion Events
    }
}
