/*
 * Tracks the host id of the device whose domain name equals the current bridge name of one port.
 * The name is resolved through DomainsManager at construction, whenever a host-id domain registers
 * or unregisters, and on every DeviceNameChanged. A FullyMasked result maps to HostID.Default.
 * HostIdChanged fires only when the resolved id actually changes. None of the subscriptions are
 * ever removed.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using System;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    public class BlacklightBridgeHostIdProvider : PRIRORA.DualDomainRouting.IProvidesHostId
    {
        private readonly int portNumber;
        private readonly DomainsManager m_DomainsManager;
        /// <summary>
        /// Starts as Default, so the first resolution raises HostIdChanged only if it finds a real
        /// host.
        /// </summary>
        private HostID m_HostId = HostID.Default;

        public BlacklightBridgeHostIdProvider(int regular, DomainsManager domainsManager)
        {
            portNumber = regular;
            m_DomainsManager = domainsManager;
            m_DomainsManager.DomainRegistered += OnDomainRegistered;
            m_DomainsManager.DomainUnregistered += OnDomainUnregistered;
            BlacklightBridgeDeviceNameProvider.DeviceNameChanged += OnDeviceNameChanged;
            // Runs after the subscriptions are made, so the provider holds a resolved id before it
            // is returned.
            UpdateHostId();
        }

        public event EventHandler HostIdChanged;

        public HostID HostId
        {
            get
            {
                return m_HostId;
            }

            private set
            {
                // Repeated resolutions that give the same id are absorbed here, so listeners see
                // only real changes.
                if (m_HostId.Equals(value))
                {
                    return;
                }

                m_HostId = value;
                RaiseHostIdChanged();
            }
        }

        private void RaiseHostIdChanged()
        {
            HostIdChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateHostId()
        {
            // Under Talberen the name comes from TalberenUtils, so resolution works even though
            // names cannot be set there.
            Address t_Address = m_DomainsManager.Resolve(new DomainName(BlacklightBridgeDeviceNameProvider.GetDeviceName(portNumber)), PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.None);
            HostId = t_Address != Address.FullyMasked ? t_Address.HostID : HostID.Default;
        }

        private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            if (e.Item.IsHostID)
            {
                UpdateHostId();
            }
        }

        private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            if (e.Item.IsHostID)
            {
                UpdateHostId();
            }
        }

        /// <summary>
        /// Fires for a name change on any port, not only this one; the extra resolutions are
        /// harmless because the setter drops unchanged ids.
        /// </summary>
        private void OnDeviceNameChanged(object sender, EventArgs e)
        {
            UpdateHostId();
        }
    }
}
