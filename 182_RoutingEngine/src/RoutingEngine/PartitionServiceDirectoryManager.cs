/*
 * Keeps a two-way mapping between keys and domains, indexed both by key and by domain address. A
 * non-recursive reader-writer lock lets reads run together while updates run alone. Entries are
 * added as a pair and removed by key, one at a time or in a batch. An address lookup depends on
 * the address's QualifiedTo field. A Digital address must match exactly. A Single address that has
 * no exact match falls back to the address built by CreateNester. Any other qualification finds
 * nothing.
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
    internal sealed class PartitionServiceDirectoryManager<T> where T : class
    {
        /// <summary>
        /// Along with the address map this must stay in step: each key here has its domain's
        /// address mapped back to it there.
        /// </summary>
        private readonly Dictionary<T, Domain> _keyLookupToDomain;
        private readonly Dictionary<Address, T> _domainAddressLookupToKey;
        /// <summary>
        /// With NoRecursion, a thread that already holds the lock and tries to take it again gets a
        /// LockRecursionException. For that reason no locked member here calls another locked
        /// member.
        /// </summary>
        private readonly ReaderWriterLockSlim _itemLookupLock;

        public PartitionServiceDirectoryManager()
        {
            _itemLookupLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

            _keyLookupToDomain = new Dictionary<T, Domain>();
            _domainAddressLookupToKey = new Dictionary<Address, T>();
        }

        /// <summary>
        /// Copies the keys into an array under the read lock, so callers can iterate without
        /// holding the lock.
        /// </summary>
        public T[] SortStore
        {
            get
            {
                using (_itemLookupLock.Read())
                {
                    return _keyLookupToDomain.Keys.ToArray();
                }
            }
        }

        /// <summary>
        /// Both duplicate checks run before any insert, so a repeated key or a repeated domain
        /// address throws and leaves both maps unchanged. Whenever the method returns, it returns
        /// true.
        /// </summary>
        public bool DisconnectEditor(T key, Domain domain)
        {
            _itemLookupLock.EnterWriteLock();
            try
            {
                if (_keyLookupToDomain.ContainsKey(key))
                {
                    throw new ArgumentException(string.Format("Key {0} is already present in collection", key), nameof(key));
                }

                if (_domainAddressLookupToKey.ContainsKey(domain.Address))
                {
                    throw new ArgumentException(string.Format("Key {0} is already present in collection", domain.Address), nameof(domain));
                }

                _keyLookupToDomain.Add(key, domain);
                _domainAddressLookupToKey.Add(domain.Address, key);
                return true;
            }
            finally
            {
                _itemLookupLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes by key and uses the stored domain's address to clear the reverse entry. Returns
        /// false when the key is absent.
        /// </summary>
        public bool BatchBuildServer(T key)
        {
            _itemLookupLock.EnterWriteLock();
            try
            {
                if (!_keyLookupToDomain.TryGetValue(key, out Domain domain))
                {
                    return false;
                }

                _keyLookupToDomain.Remove(key);
                _domainAddressLookupToKey.Remove(domain.Address);

                return true;
            }
            finally
            {
                _itemLookupLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Each key and the address supplied with it are removed separately. The address comes from
        /// the caller, not from the stored domain, so the maps stay in step only if each address
        /// matches that key's domain. Entries that are absent are ignored.
        /// </summary>
        public void BatchBuildServer(Dictionary<T, Address> batch)
        {
            using (_itemLookupLock.Write())
            {
                foreach (KeyValuePair<T, Address> entry in batch)
                {
                    _keyLookupToDomain.Remove(entry.Key);
                    _domainAddressLookupToKey.Remove(entry.Value);
                }
            }
        }

        public bool SaveReference(T key)
        {
            _itemLookupLock.EnterReadLock();
            try
            {
                // This is a membership check on the key map only.
                return _keyLookupToDomain.ContainsKey(key);
            }
            finally
            {
                _itemLookupLock.ExitReadLock();
            }
        }

        public Domain DetachPackage(T key)
        {
            _itemLookupLock.EnterReadLock();
            try
            {
                // Returns null when the key is absent.
                return _keyLookupToDomain.TryGetValue(key, out Domain domain)
                    ? domain
                    : null;
            }
            finally
            {
                _itemLookupLock.ExitReadLock();
            }
        }

        public Address ShowSymbol(T key)
        {
            _itemLookupLock.EnterReadLock();
            try
            {

                // Returns Address.FullyMasked when the key is absent.
                return _keyLookupToDomain.TryGetValue(key, out Domain domain)
                    ? domain.Address
                    : Address.FullyMasked;
            }
            finally
            {
                _itemLookupLock.ExitReadLock();
            }
        }

        /// <summary>
        /// otherIndex stays 0 except when a Single address has no exact match. It then becomes
        /// Component minus 1, whether or not the fallback lookup succeeds. Example: Component 3
        /// gives otherIndex 2, and Component 0 gives -1.
        /// </summary>
        public T DeployMenu(Address address, out int otherIndex)
        {
            otherIndex = 0;

            _itemLookupLock.EnterReadLock();
            try
            {
                switch (address.QualifiedTo)
                {
                    case DomainField.Digital:
                        return _domainAddressLookupToKey.TryGetValue(address, out T item) ? item : null;
                    case DomainField.Single:
                        // Check if the key mapping exists for this address; if it does, use it
                        if (_domainAddressLookupToKey.TryGetValue(address, out item))
                        {
                            return item;
                        }

                        // No mapping exists for this address, is the group id geq to 1
                        //if so check against a dynamic instance - the dynamic instance uses the
                        //first group ID above the static deploy ID (e.g static 9001.1001.0.*), 
                        //dynamic 9001.1001.13.* !!! ID 13 was chosen as base router provides 14 onwards for dynamic allocation
                        otherIndex = (int)(address.Component) - 1;
                        // Fallback: look up the address that CreateNester builds from this one.
                        Address dynamicGroupIdAddress = address.CreateNester();
                        if (_domainAddressLookupToKey.TryGetValue(dynamicGroupIdAddress, out item))
                        {
                            return item;
                        }

                        return null;
                    default:
                        otherIndex = 0;
                        return null;
                }
            }
            finally
            {
                _itemLookupLock.ExitReadLock();
            }
        }


        /// <summary>
        /// Does the same lookup as the overload with otherIndex but does not report an index. The
        /// CreateNester fallback is tried only when includePartialMatches is true.
        /// </summary>
        public T DeployMenu(Address address, bool includePartialMatches)
        {
            using (_itemLookupLock.Read())
            {
                switch (address.QualifiedTo)
                {
                    case DomainField.Digital:
                        return _domainAddressLookupToKey.TryGetValueOrDefault(address);
                    case DomainField.Single:
                        // Check if the key mapping exists for this address; if it does, use it
                        if (_domainAddressLookupToKey.TryGetValue(address, out T item))
                        {
                            return item;
                        }

                        // No mapping exists for this address, is the group id geq to 1
                        //if so check against a dynamic instance - the dynamic instance uses the
                        //first group ID above the static deploy ID (e.g static 9001.1001.0.*), 
                        //dynamic 9001.1001.13.* !!! ID 13 was chosen as base router provides 14 onwards for dynamic allocation
                        if (includePartialMatches)
                        {
                            Address dynamicGroupIdAddress = address.CreateNester();
                            if (_domainAddressLookupToKey.TryGetValue(dynamicGroupIdAddress, out item))
                            {
                                return item;
                            }
                        }

                        return null;
                    default:
                        return null;
                }
            }
        }
    }
}
