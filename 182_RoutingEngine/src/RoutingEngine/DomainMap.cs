/*
 * Keeps a two-way mapping between items and domains, indexed both by item and by the domain's
 * address, and guards it with one reader-writer lock. Add rejects a duplicate item or address and
 * then inserts into both dictionaries, and single-item Remove deletes from both, which keeps them
 * in step. Find turns an address into its item and, for addresses qualified to Lan, can fall back
 * to the address's nester. The lock is non-recursive, so no locked method here may call another
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class DomainMap<T>
        where T : class
    {
        /// <summary>
        /// With NoRecursion, a thread that already holds the lock and tries to take it again gets a
        /// LockRecursionException.
        /// </summary>
        private readonly ReaderWriterLockSlim syncLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        private readonly Dictionary<T, Domain> domainsByItem = new Dictionary<T, Domain>();
        private readonly Dictionary<Address, T> itemsByAddress = new Dictionary<Address, T>();

        public DomainMap()
        {}

        public T[] Items
        {
            get
            {
                // The keys are copied into an array while the read lock is held, so callers get a
                // snapshot that later adds or removes do not change.
                using (syncLock.Read())
                    return domainsByItem.Keys.ToArray();
            }
        }

        public bool Add(T key, Domain domain)
        {
            syncLock.EnterWriteLock();
            try
            {
                if (domainsByItem.ContainsKey(key))
                    throw new ArgumentException(string.Format("Key {0} is already present in collection", key), "key");

                // Both checks run before either insert, so a rejected call leaves both
                // dictionaries unchanged.
                if (itemsByAddress.ContainsKey(domain.Address))
                    throw new ArgumentException(string.Format("Key {0} is already present in collection", domain.Address), "domain");

                domainsByItem.Add(key, domain);
                itemsByAddress.Add(domain.Address, key);
                return true;
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }

        public bool Remove(T key)
        {
            syncLock.EnterWriteLock();
            try
            {
                Domain domain;
                if (!domainsByItem.TryGetValue(key, out domain))
                    return false;
                domainsByItem.Remove(key);
                // The address comes from the stored domain, so the caller does not need to supply
                // it to remove the reverse entry.
                itemsByAddress.Remove(domain.Address);
                return true;
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Each pair's item and address are removed separately, exactly as given, and absent
        /// entries are skipped; the address is not checked against the stored domain.
        /// </summary>
        public void Remove(Dictionary<T, Address> entries)
        {
            using (syncLock.Write())
            {
                foreach (KeyValuePair<T, Address> kvp in entries)
                {
                    domainsByItem.Remove(kvp.Key);
                    itemsByAddress.Remove(kvp.Value);
                }
            }
        }

        public bool Contains(T key)
        {
            syncLock.EnterReadLock();
            try
            {
                return domainsByItem.ContainsKey(key);
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        public Domain GetDomain(T key)
        {
            syncLock.EnterReadLock();
            try
            {
                Domain domain;
                return domainsByItem.TryGetValue(key, out domain) ? domain : null;
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        public Address GetAddress(T key)
        {
            syncLock.EnterReadLock();
            try
            {
                Domain domain;
                // An unknown item yields Address.FullyMasked rather than null.
                return domainsByItem.TryGetValue(key, out domain)
                        ? domain.Address
                        : Address.FullyMasked;
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        public T Find(Address address, out int componentOffset)
        {
            // The offset stays 0 unless an exact Lan lookup fails and the nester lookup is tried.
            componentOffset = 0;
            syncLock.EnterReadLock();
            try
            {
                T item;
                switch (address.QualifiedTo)
                {
                    case DomainField.LenAddr:
                        return itemsByAddress.TryGetValue(address, out item) ? item : default(T);
                    case DomainField.Lan:
                        if (itemsByAddress.TryGetValue(address, out item))
                            return item;

                        // This is set before the nester lookup, so it stays Component - 1 even
                        // when the nester is also absent; for example, Component 3 gives an offset
                        // of 2.
                        componentOffset = address.Component - 1;
                        Address nester = address.CreateNester();
                        if (itemsByAddress.TryGetValue(nester, out item))
                            return item;

                        return default(T);
                    // Addresses qualified to any other field never match, even if they are in the
                    // index.
                    default:
                        componentOffset = 0;
                        return default(T);
                }
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Does the same lookup as the other Find but reports no offset; the nester fallback for
        /// Lan addresses runs only when includeNester is true.
        /// </summary>
        public T Find(Address address, bool includeNester)
        {
            using (syncLock.Read())
            {
                switch (address.QualifiedTo)
                {
                    case DomainField.LenAddr:
                        return itemsByAddress.TryGetValueOrDefault(address, default(T));
                    case DomainField.Lan:
                        if (itemsByAddress.TryGetValue(address, out T item))
                            return item;
                        if (includeNester)
                        {
                            Address nester = address.CreateNester();
                            if (itemsByAddress.TryGetValue(nester, out item))
                                return item;
                        }
                        return default(T);
                    default:
                        return default(T);
                }
            }
        }
    }
}
