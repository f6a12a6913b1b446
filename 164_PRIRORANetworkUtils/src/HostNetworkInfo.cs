using System;
using System.Net;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils
{
    /// <summary>
    /// This host's main IP address, taken from the adapter that the platform's adapter detection
    /// hands in (the host provider). Until a provider is in, there is no main address: callers
    /// either fall back to loopback or wait for HostProviderInitialised.
    /// </summary>
    public class HostNetworkInfo : Singleton<HostNetworkInfo>
    {
        private readonly object m_lock = new object();
        private IHostNetworkInfoProvider m_provider;
        private string m_mainIpAddress;
        private event EventHandler<IpAddressChangeEventArgs> m_mainIpAddressChanged;

        /// <summary>
        /// Raised when a host provider has been handed in, with the address before and after.
        /// </summary>
        public event EventHandler<IpAddressChangeEventArgs> HostProviderInitialised;

        /// <summary>
        /// Takes the main IP address from the provider and follows its changes from now on.
        /// </summary>
        public void InitialiseFromHostProvider(IHostNetworkInfoProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            string oldIpAddress;
            string newIpAddress;
            lock (m_lock)
            {
                oldIpAddress = m_mainIpAddress;
                m_provider = provider;
                m_mainIpAddress = provider.RegisterForIpAddressChanges(OnProviderIpAddressChanged);
                newIpAddress = m_mainIpAddress;
            }

            HostProviderInitialised?.Invoke(this, new IpAddressChangeEventArgs(oldIpAddress, newIpAddress));
        }

        /// <summary>
        /// Once a host provider is in, adds the handler for main IP address changes, gives the
        /// current address and returns true; before that, registers nothing and returns false.
        /// </summary>
        public bool RegisterAndGetCurrentIpAddress(EventHandler<IpAddressChangeEventArgs> ipAddressChanged, out string ipAddress)
        {
            lock (m_lock)
            {
                if (m_provider == null)
                {
                    ipAddress = null;
                    return false;
                }

                m_mainIpAddressChanged += ipAddressChanged;
                ipAddress = m_mainIpAddress;
                return true;
            }
        }

        /// <summary>
        /// The main IP address, or null while no host provider is in.
        /// </summary>
        public string GetMainIpAddress()
        {
            lock (m_lock)
            {
                return m_mainIpAddress;
            }
        }

        /// <summary>
        /// The main IP address, or the loopback address while there is none.
        /// </summary>
        public string GetMainOrLoopbackIpAddress()
        {
            string ipAddress = GetMainIpAddress();
            return string.IsNullOrWhiteSpace(ipAddress) ? IPAddress.Loopback.ToString() : ipAddress;
        }

        /// <summary>
        /// True when the host names this machine: "localhost", its host name, or one of its addresses.
        /// </summary>
        public static bool IsLocalHost(string host)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                return false;
            }

            string hostName = Dns.GetHostName();
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) || string.Equals(host, hostName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
            {
                return false;
            }

            if (IPAddress.IsLoopback(address))
            {
                return true;
            }

            try
            {
                return Array.IndexOf(Dns.GetHostAddresses(hostName), address) >= 0;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }

        private void OnProviderIpAddressChanged(object sender, IpAddressChangeEventArgs e)
        {
            EventHandler<IpAddressChangeEventArgs> handlers;
            lock (m_lock)
            {
                // A provider that has been replaced no longer sets the address.
                if (!ReferenceEquals(sender, m_provider) || e.NewIpAddress == m_mainIpAddress)
                {
                    return;
                }

                m_mainIpAddress = e.NewIpAddress;
                handlers = m_mainIpAddressChanged;
            }

            handlers?.Invoke(this, e);
        }
    }
}
