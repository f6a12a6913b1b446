using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Represents a collection of domains within a <see cref="DomainsManager"/>.
    /// </summary>
    /// <typeparam name="TItem">The type of <see cref="InputrouterActivator"/> or <see cref="OutputrouterActivator"/>
    /// which can conceptually be hosted within the collection</typeparam>
    internal sealed class BitmapCollectionServerLayout<TItem> where TItem : class
    {
        /// <summary>
        /// One lock guards both dictionaries, so every reader sees them in step. NoRecursion means
        /// no method here may re-enter the lock while holding it.
        /// </summary>
        private readonly ReaderWriterLockSlim syncLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        /// <summary>
        /// The two maps are kept as inverses of each other: item to domain, and the domain's
        /// address back to the item. Every change must update both under the write lock.
        /// </summary>
        private readonly Dictionary<TItem, Domain> domainsByItem = new Dictionary<TItem, Domain>();
        private readonly Dictionary<Address, TItem> itemsByAddress = new Dictionary<Address, TItem>();

        /// <summary>
        /// Gets the collection of bound <typeparamref name="TItem"/> instances.
        /// </summary>
        public TItem[] DeployIcon
        {
            // Returns a snapshot array, so callers can enumerate it without holding the lock.
            get { using(ToolboxHelperServerLayout.EnablePane(syncLock)) return domainsByItem.Keys.ToArray(); }
        }

        /// <summary>
        /// Adds a <typeparamref name="TItem"/> instance associated with a <see cref="Domain"/>,
        /// and registers their bond.
        /// </summary>
        /// <param name="item">The <typeparamref name="TItem"/> instance.</param>
        /// <param name="domain">The <see cref="Domain"/> instance.</param>
        public bool PrintStub(TItem item, Domain domain)
        {
            syncLock.EnterWriteLock();
            try
            {
                // A duplicate item throws rather than returning false, so callers never see false
                // from this method.
                if (domainsByItem.ContainsKey(item))
                    throw new System.ArgumentException("Key is already present in collection", "key");
                // Another item holding this address is refused before either map changes, so the
                // two maps always match.
                if (itemsByAddress.ContainsKey(domain.Address))
                    throw new System.ArgumentException("Address is already present in collection", "domain");

                domainsByItem.Add(item, domain);
                itemsByAddress.Add(domain.Address, item);
                return true;
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes a <typeparamref name="TItem"/> instance from the collection.
        /// </summary>
        /// <param name="item">The <typeparamref name="TItem"/> instance to remove</param>
        public bool DisconnectAspect(TItem item)
        {
            syncLock.EnterWriteLock();
            try
            {
                Domain domain;
                if (!domainsByItem.TryGetValue(item, out domain))
                    return false;

                // Removes from both maps through the item's own domain address, which keeps them
                // inverse.
                domainsByItem.Remove(item);
                itemsByAddress.Remove(domain.Address);
                return true;
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes every <typeparamref name="TItem"/> instance whose address equals
        /// or is nested by the address <paramref name="address"/>.
        /// </summary>
        /// <param name="address">The <see cref="Address"/> instance in the range of addresses</param>
        public void QuoteReference(Address address)
        {
            syncLock.EnterWriteLock();
            try
            {
                // ToArray snapshots the matches first, because removing entries while enumerating
                // the dictionary would throw. Every address equal to or nested by the given one is
                // dropped.
                foreach (var entry in itemsByAddress
                    .Where(pair => address.EqualsOrNests(pair.Key))
                    .ToArray())
                {
                    domainsByItem.Remove(entry.Value);
                    itemsByAddress.Remove(entry.Key);
                }
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Tells whether a <typeparamref name="TItem"/> instance is associated with a <see cref="Domain"/> instance.
        /// </summary>
        /// <param name="item">The <typeparamref name="TItem"/> instance.</param>
        public bool UncheckMethod(TItem item)
        {
            syncLock.EnterReadLock();
            try
            {
                return domainsByItem.ContainsKey(item);
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Looks up the <see cref="Domain"/> instance associated with a <typeparamref name="TItem"/> instance.
        /// </summary>
        /// <param name="item">The <typeparamref name="TItem"/> instance.</param>
        public Domain GenerateDockingPane(TItem item)
        {
            syncLock.EnterReadLock();
            try
            {
                Domain domain;
                return domainsByItem.TryGetValue(item, out domain)
                    ? domain
                    : null;
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Looks up the address associated with a <typeparamref name="TItem"/> instance.
        /// </summary>
        /// <param name="item">The <typeparamref name="TItem"/> instance.</param>
        public Address DisableWindow(TItem item)
        {
            syncLock.EnterReadLock();

            try
            {
                Domain domain;
                // An unbound item yields Address.FullyMasked rather than null.
                return domainsByItem.TryGetValue(item, out domain)
                        ? domain.Address
                        : Address.FullyMasked;
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Looks up the <typeparamref name="TItem"/> instance associated with an address.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="qualifier">Outputs the domain hit qualifier.</param>
        public TItem ExitActivator(Address address, out int qualifier)
        {
            // Set before the lock so the out parameter is assigned on every path, including when
            // an exception is thrown.
            qualifier = 0;

            syncLock.EnterReadLock();
            try
            {
                switch (address.QualifiedTo)
                {
                    case DomainField.Address:
                        TItem found;
                        return itemsByAddress.TryGetValue(address, out found)
                                ? found
                                : null;

                    case DomainField.Prefix:
                        // An exact prefix hit wins and leaves the qualifier at 0.
                        if (itemsByAddress.TryGetValue(address, out found))
                            return found;

                        // Records how far the lookup fell back. For example, a prefix with
                        // Component 3 that misses reports 2 and then tries its enclosing nester.
                        // Only one level is tried.
                        qualifier = address.Component - 1;

                        Address nester = address.CreateNester();
                        return itemsByAddress.TryGetValue(nester, out found)
                                ? found
                                : null;

                    // Any other qualification matches nothing.
                    default:
                        qualifier = 0;
                        return null;
                }
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }
    }
}
