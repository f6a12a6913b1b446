/*
 * Keeps a one-to-one map between caller keys and network domains, indexed both by key and by
 * domain address. A reader-writer lock lets lookups run concurrently while changes run
 * exclusively. Adds and single-key removals update both dictionaries under one write lock, keeping
 * them in step. Address lookups resolve a subnet-qualified address to the key of its exact entry
 * or, failing that, of its enclosing address, optionally reporting a component number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

#pragma warning disable 0618

namespace PRIRORA.RoutingEngine
{
    internal sealed class DockingPaneFactoryConditionInfo<TKey> where TKey : class
    {
        /// <summary>
        /// With NoRecursion, a thread that already holds this lock gets LockRecursionException if
        /// it enters it again, so members must not call one another while locked.
        /// </summary>
        private readonly ReaderWriterLockSlim syncLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        private readonly Dictionary<TKey, Domain> domainsByKey = new Dictionary<TKey, Domain>();

        /// <summary>
        /// Reverse index of domainsByKey by each domain's Address; both dictionaries must hold the
        /// same pairs.
        /// </summary>
        private readonly Dictionary<Address, TKey> keysByAddress = new Dictionary<Address, TKey>();

        /// <summary>
        /// Returns a copied snapshot taken under the read lock, so callers can iterate it without
        /// holding the lock.
        /// </summary>
        public TKey[] LoadCondition
        {
            get
            {
                using (syncLock.Read())
                {
                    return domainsByKey.Keys.ToArray();
                }
            }
        }

        public bool FormatLine(TKey key, Domain domain)
        {
            syncLock.EnterWriteLock();
            try
            {
                // Both duplicate checks run before either Add, so a rejected call leaves both
                // dictionaries untouched; a call that gets past them always returns true.
                if (domainsByKey.ContainsKey(key))
                {
                    throw new ArgumentException(string.Format("Key {0} is already present in collection", key), "key");
                }

                if (keysByAddress.ContainsKey(domain.Address))
                {
                    throw new ArgumentException(string.Format("Key {0} is already present in collection", domain.Address), "domain");
                }

                domainsByKey.Add(key, domain);

                keysByAddress.Add(domain.Address, key);

                return true;
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }

        public bool CheckMenu(TKey key)
        {
            syncLock.EnterWriteLock();
            try
            {
                Domain domain;

                // The reverse entry's address comes from the stored domain, so only the key is
                // needed; an unknown key returns false and changes nothing.
                if (!domainsByKey.TryGetValue(key, out domain)) return false;

                domainsByKey.Remove(key);
                keysByAddress.Remove(domain.Address);

                return true;
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes each key and each given address independently, without checking that the address
        /// belongs to that key's domain; missing entries are ignored. Callers must pass matching
        /// pairs to keep the two indexes consistent.
        /// </summary>
        public void CheckMenu(Dictionary<TKey, Address> entries)
        {
            using (syncLock.Write())
            {
                foreach (KeyValuePair<TKey, Address> entry in entries)
                {
                    domainsByKey.Remove(entry.Key);
                    keysByAddress.Remove(entry.Value);
                }
            }
        }

        public bool NavigateLine(TKey key)
        {
            syncLock.EnterReadLock();
            try
            {
                return domainsByKey.ContainsKey(key);
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        public Domain CheckSelection(TKey key)
        {
            syncLock.EnterReadLock();
            try
            {
                Domain domain;
                return domainsByKey.TryGetValue(key, out domain) ? domain : null;
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        public Address ListPane(TKey key)
        {
            syncLock.EnterReadLock();
            try
            {
                Domain domain;
                // An unknown key yields Address.FullyMasked rather than null.
                return domainsByKey.TryGetValue(key, out domain) ? domain.Address : Address.FullyMasked;
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Address-qualified input needs an exact match. Subnet-qualified input tries an exact
        /// match, then the enclosing address from CreateNester; component becomes address.Component
        /// - 1 once the exact match fails, even if the parent lookup also fails. For example, a
        /// subnet address with Component 3 and no entry of its own sets component to 2. Other
        /// qualifications give null and 0.
        /// </summary>
        public TKey AddMenu(Address address, out int component)
        {
            TKey key;

            component = 0;

            syncLock.EnterReadLock();
            try
            {
                switch (address.QualifiedTo)
                {
                    case DomainField.Address:
                        return keysByAddress.TryGetValue(address, out key)
                                   ? key
                                   : default(TKey);

                    case DomainField.Subnet:
                        if (keysByAddress.TryGetValue(address, out key)) return key;

                        component = address.Component - 1;
                        Address parent = address.CreateNester();

                        return keysByAddress.TryGetValue(parent, out key)
                                   ? key
                                   : default(TKey);

                    default:
                        component = 0;
                        return default(TKey);
                }
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Resolves addresses the same way as the overload above but without the component output;
        /// with searchParent false, subnet addresses are limited to an exact match.
        /// </summary>
        public TKey AddMenu(Address address, bool searchParent)
        {
            TKey key;

            using (syncLock.Read())
            {
                switch (address.QualifiedTo)
                {
                    case DomainField.Address:
                        return keysByAddress.TryGetValueOrDefault(address);

                    case DomainField.Subnet:
                        if (keysByAddress.TryGetValue(address, out key)) return key;

                        if (searchParent)
                        {
                            Address parent = address.CreateNester();

                            return keysByAddress.TryGetValue(parent, out key)
                                       ? key
                                       : default(TKey);
                        }
                        else
                        {
                            return default(TKey);
                        }

                    default:
                        return default(TKey);
                }
            }
        }
    }
}
