using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO.Registrable;

namespace PRIRORA.RoutingEngine.IO
{
    /// <summary>
    /// The routables of one kind and the domains they are registered against, looked up either
    /// way. A routable registered against an I/O is found from a component address of that I/O too,
    /// with the component's leg. When a domain leaves the network, the routables on it and under it
    /// are deregistered. Events are raised outside the lock.
    /// </summary>
    public sealed class Registry<T> where T : class, IRoutable
    {
        private readonly AddressRegistry<T> items = new AddressRegistry<T>();
        private readonly DomainsManager domainsManager;

        public Registry(DomainsManager domainsManager)
        {
            this.domainsManager = domainsManager;
            // Never detached: the registry lives as long as its domains manager.
            domainsManager.DomainToBeDeregistered += OnDomainToBeDeregistered;
            domainsManager.DomainUnregistered += OnDomainUnregistered;
        }

        /// <summary>
        /// Raised for each routable registered, by Register or RegisterRange.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<AddressedRoutable<T>>> ItemRegistered;

        /// <summary>
        /// Raised once for each Register or RegisterRange, with every routable it registered.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<AddressedRoutables<T>>> ItemsRegistered;

        /// <summary>
        /// Raised while a routable is still registered, just before it goes.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<AddressedRoutable<T>>> DeregisteringItem;

        public event EventHandler<RegistrationEventArgs<AddressedRoutable<T>>> ItemDeregistered;

        public DomainsManager DomainsManager
        {
            get { return domainsManager; }
        }

        public T[] AllRoutables
        {
            get { return items.Items; }
        }

        /// <summary>
        /// Registers a routable against a domain.
        /// </summary>
        /// <exception cref="ArgumentException">The routable, or another at the domain's address, is
        /// registered already.</exception>
        public bool Register(T routable, Domain domain)
        {
            if (!items.Add(routable, domain))
                return false;
            OnRegistered(new[] { new AddressedRoutable<T>(routable, domain.Address) });
            return true;
        }

        /// <summary>
        /// Registers each routable against its domain, telling of them together.
        /// </summary>
        public void RegisterRange<TDomain>(IDictionary<T, TDomain> routables) where TDomain : Domain
        {
            var registered = routables
                .Where(entry => items.Add(entry.Key, entry.Value))
                .Select(entry => new AddressedRoutable<T>(entry.Key, entry.Value.Address))
                .ToArray();
            if (registered.Length > 0)
                OnRegistered(registered);
        }

        /// <summary>
        /// False when the routable is not registered.
        /// </summary>
        public bool Deregister(T routable)
        {
            Address address = items.GetAddress(routable);
            if (!items.Contains(routable))
                return false;
            var addressed = new AddressedRoutable<T>(routable, address);
            Raise(DeregisteringItem, addressed);
            if (!items.Remove(routable))
                return false;
            Raise(ItemDeregistered, addressed);
            return true;
        }

        public bool IsRegistered(T routable)
        {
            return items.Contains(routable);
        }

        /// <summary>
        /// Null when the routable is not registered.
        /// </summary>
        public Domain GetDomain(T routable)
        {
            return items.GetDomain(routable);
        }

        /// <summary>
        /// <see cref="Address.FullyMasked"/> when the routable is not registered.
        /// </summary>
        public Address GetAddress(T routable)
        {
            return items.GetAddress(routable);
        }

        /// <summary>
        /// The routable at an I/O or component address, or null; leg is the zero-based leg that a
        /// component address names within a routable registered against its I/O, else 0.
        /// </summary>
        public T GetByAddress(Address address, out int leg)
        {
            return items.Find(address, out leg);
        }

        public T GetByAddress(Address address)
        {
            return items.Find(address);
        }

        private void OnRegistered(AddressedRoutable<T>[] registered)
        {
            foreach (AddressedRoutable<T> addressed in registered)
                Raise(ItemRegistered, addressed);
            ItemsRegistered?.Invoke(this, new RegistrationEventArgs<AddressedRoutables<T>>(new AddressedRoutables<T>(registered)));
        }

        private void Raise(EventHandler<RegistrationEventArgs<AddressedRoutable<T>>> handler, AddressedRoutable<T> addressed)
        {
            handler?.Invoke(this, new RegistrationEventArgs<AddressedRoutable<T>>(addressed));
        }

        private void OnDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e)
        {
            // The domains manager announces every going domain, those under it included, so only
            // the routables at the domain itself are told of here, each once.
            foreach (KeyValuePair<T, Address> entry in items.GetNested(e.Item).Where(entry => entry.Value == e.Item))
                Raise(DeregisteringItem, new AddressedRoutable<T>(entry.Key, entry.Value));
        }

        private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            Dictionary<T, Address> removed = items.RemoveNested(e.Item);
            if (removed == null)
                return;
            foreach (KeyValuePair<T, Address> entry in removed)
                Raise(ItemDeregistered, new AddressedRoutable<T>(entry.Key, entry.Value));
        }
    }
}
