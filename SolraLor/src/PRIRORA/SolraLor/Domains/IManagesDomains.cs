using System;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// Looks up the network's domains and tells of their changes.
    /// </summary>
    public interface IManagesDomains
    {
        event EventHandler<RegistrationEventArgs<Address>> DomainRegistered;

        /// <summary>
        /// Raised for each domain once it is gone.
        /// </summary>
        event EventHandler<RegistrationEventArgs<Address>> DomainUnregistered;

        event EventHandler<NameChangedEventArgs<Address>> DomainNameChanged;

        event EventHandler<NetworkStatusEventArgs<Address>> DomainNetworkStatusChanged;

        event EventHandler<LayersEventArgs<Address>> DomainLayersChanged;

        IRedirectsDomains Redirector { get; }

        Domain GetDomain(Address address);

        Domain[] GetSubDomains(Address address, IoStyle ioStyle = IoStyle.Any, Signals signals = Signals.None);
    }
}
