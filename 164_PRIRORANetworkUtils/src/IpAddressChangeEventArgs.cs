using System;

namespace PRIRORA.NetworkUtils
{
    /// <summary>
    /// Carries an adapter's IP address before and after a change.
    /// </summary>
    public class IpAddressChangeEventArgs : EventArgs
    {
        public IpAddressChangeEventArgs(string oldIpAddress, string newIpAddress)
        {
            OldIpAddress = oldIpAddress;
            NewIpAddress = newIpAddress;
        }

        public string OldIpAddress { get; }
        public string NewIpAddress { get; }
    }
}
