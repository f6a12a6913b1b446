/*
 * Tracks the LDE's host ID by resolving the current LDE device name as a domain name through the
 * DomainsManager. Registration or unregistration of a host-ID domain triggers a new resolve, and
 * so does every device-name change. The HostId setter raises HostIdChanged only when the resolved
 * value differs from the stored one, so repeated events with the same result stay silent.
 */
using System;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Provides the Host ID of the LDE
    /// </summary>
    public sealed class LiveDanteExpansionHostIdProvider : IProvidesHostId
    {
        /// <summary>
        /// This is the starting value before the first resolve.
        /// </summary>
        private static readonly HostID NullHostId = HostID.Default;

        private readonly DomainsManager domainsManager;
        private event EventHandler hostIdChanged;
        private HostID hostId = NullHostId;

        /// <summary>
        /// The host ID is resolved once here and again on each domain or name event.
        /// </summary>
        public LiveDanteExpansionHostIdProvider()
        {
            domainsManager = CoreComponentsImporter.DomainsManager;
            domainsManager.DomainRegistered += OnDomainRegistered;
            domainsManager.DomainUnregistered += OnDomainUnregistered;
            LiveDanteExpansionDeviceNameProvider.DeviceNameChanged += OnDeviceNameChanged;
            // The subscriptions are made before the first resolve, so an event that arrives in
            // between is not lost. This first call cannot reach any HostIdChanged subscriber,
            // because none can exist yet.
            UpdateHostId();
        }

        public HostID HostId
        {
            get { return hostId; }
            private set
            {
                if (hostId.Equals(value))
                {
                    return;
                }
                hostId = value;
                AnnounceHostIdChanged();
            }
        }

        public event EventHandler HostIdChanged
        {
            add { hostIdChanged += value; }
            remove { hostIdChanged -= value; }
        }

        private void AnnounceHostIdChanged()
        {
            // Copying the handler to a local keeps a handler removed between the null check and
            // the call from causing a null invocation.
            var handler = hostIdChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void UpdateHostId()
        {
            var resolvedHostIdAddress = domainsManager.Resolve(new DomainName(LiveDanteExpansionDeviceNameProvider.DeviceName), IoStyle.None);
            // FullyMasked marks an unresolved name, and the ID then falls back to Default. That
            // raises HostIdChanged only if a real ID was held before.
            HostId = resolvedHostIdAddress != Address.FullyMasked ? resolvedHostIdAddress.HostID : HostID.Default;
        }

        private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            // Addresses that are not host IDs are ignored.
            if (e.Item.IsHostID)
            {
                UpdateHostId();
            }
        }

        private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            if (e.Item.IsHostID)
            {
                UpdateHostId();
            }
        }

        private void OnDeviceNameChanged(object sender, EventArgs e)
        {
            UpdateHostId();
        }
    }
}
