using System;

namespace PRIRORA.NetworkUtils
{
    /// <summary>
    /// The adapter that gives this host its main IP address: HostNetworkInfo takes the address from
    /// it and follows its changes.
    /// </summary>
    public interface IHostNetworkInfoProvider
    {
        /// <summary>
        /// Adds a handler for the provider's IP address changes and returns the current address.
        /// </summary>
        string RegisterForIpAddressChanges(EventHandler<IpAddressChangeEventArgs> args);
    }
}
