namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary> Takes care of associating and storing the node information in a Domain object. </summary>
    /// <typeparam name="T0">Generic type parameter.</typeparam>
    internal sealed class ReferenceDatabaseEditor<T0> where T0 : class
    {
        /// <summary> Lock object to guard access to this instance. </summary>
        private readonly ReaderWriterLockSlim syncLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        /// <summary> The map of domain ID to domain. </summary>
        private readonly Dictionary<T0, Domain> domainsById = new Dictionary<T0, Domain>();

        /// <summary> The map of address to domain ID. </summary>
        private readonly Dictionary<Address, T0> idsByAddress = new Dictionary<Address, T0>();

        /// <summary> Initialises a new instance of the <see cref="ReferenceDatabaseEditor{T0}" /> class. </summary>
        public ReferenceDatabaseEditor()
        {
            // Intentionally empty
        }

        /// <summary> Enumerates Domain keys in this collection. </summary>
        /// <returns> An array of Domain ids. </returns>
        public T0[] InsertXmlFile
        {
            // Returns a copy taken under the read lock, so callers can enumerate it without
            // holding the lock.
            get
            {
                // Read and Write are lock helpers used with using; the other methods call Enter
                // and Exit directly.
                using (syncLock.Read())
                {
                    return domainsById.Keys.ToArray();
                }
            }
        }

        /// <summary> Adds a domain to this container. </summary>
        /// <exception cref="ArgumentException">Thrown when one or more arguments have unsupported or illegal values.</exception>
        /// <param name="key">The domain id.</param>
        /// <param name="domain">The domain.</param>
        /// <returns> true if it succeeds, false if it fails. </returns>
        public bool BatchBuildMemory(T0 key, Domain domain)
        {
            // The lock uses NoRecursion, so methods here must not call one another while holding
            // it.
            syncLock.EnterWriteLock();
            try
            {
                if (domainsById.ContainsKey(key))
                {
                    throw new ArgumentException(string.Format("Key {0} is already present in collection", key), nameof(key));
                }

                // The address is checked before the id is added, so a duplicate address throws
                // with both maps unchanged.
                if (idsByAddress.ContainsKey(domain.Address))
                {
                    throw new ArgumentException(string.Format("Key {0} is already present in collection", domain.Address), nameof(domain));
                }

                domainsById.Add(key, domain);
                idsByAddress.Add(domain.Address, key);
                // Never returns false; duplicates throw instead.
                return true;
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }

        /// <summary> Removes a domain having the given id from this container. </summary>
        /// <param name="key">The domain ID.</param>
        /// <returns> true if it succeeds, false if it fails. </returns>
        public bool JoinCondition(T0 key)
        {
            syncLock.EnterWriteLock();
            try
            {
                if (!domainsById.TryGetValue(key, out Domain domain))
                {
                    return false;
                }

                domainsById.Remove(key);
                // The address is taken from the stored domain, so both maps stay in step.
                idsByAddress.Remove(domain.Address);
                return true;
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }

        /// <summary> Removes the domains in the IEnumerable from this container. </summary>
        /// <param name="domains">The map of domain id to domain address to remove.</param>
        public void JoinCondition(Dictionary<T0, Address> domains)
        {
            using (syncLock.Write())
            {
                foreach (var pair in domains)
                {
                    domainsById.Remove(pair.Key);
                    // Addresses come from the caller, so a pair whose address differs from the
                    // stored domain leaves a stale address entry.
                    idsByAddress.Remove(pair.Value);
                }
            }
        }

        /// <summary> Checks whether a Domain with the given ID exists in this container. </summary>
        /// <param name="key">The domain ID.</param>
        /// <returns> true if the Domain exists, false if it doesn't. </returns>
        public bool SortStream(T0 key)
        {
            syncLock.EnterReadLock();
            try
            {
                return domainsById.ContainsKey(key);
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        /// <summary> Retrieves the a domain by id. </summary>
        /// <param name="key">The domain ID.</param>
        /// <returns> The domain with the given id if there is one, null otherwise. </returns>
        public Domain DisconnectStub(T0 key)
        {
            syncLock.EnterReadLock();
            try
            {
                return domainsById.TryGetValue(key, out Domain foundDomain) ? foundDomain : null;
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        /// <summary> Gets a domain address with only the given id specified. </summary>
        /// <param name="key">The domain ID.</param>
        /// <returns> The domain address if there is one, Address.FullyMasked otherwise. </returns>
        public Address TestEmulator(T0 key)
        {
            syncLock.EnterReadLock();
            try
            {
                // An unknown id gives Address.FullyMasked rather than null.
                return domainsById.TryGetValue(key, out Domain foundDomain) ? foundDomain.Address : Address.FullyMasked;
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        /// <summary> Gets the domain id of a domain in this container using the given address, which must be a valid address. </summary>
        /// <param name="address">The domain address.</param>
        /// <param name="backOff">Set to the component count of the NetBIOS address that was looked up after the DNS lookup failed, otherwise 0.</param>
        /// <returns> The domain id, or null if nothing is found or if the given address is invalid. </returns>
        public T0 ExtractBuilder(Address address, out int backOff)
        {
            backOff = 0;
            syncLock.EnterReadLock();
            try
            {
                switch (address.QualifiedTo)
                {
                    // If the address qualified to NetBIOS hostname, we can simply do a dictionary lookup but ignore any potential error
                    case DomainField.ToHostname:
                        // A hostname address needs no fallback, so backOff stays 0.
                        return DictionaryHelperFunctions.TryGetValueOrDefault(idsByAddress, address, default(T0));

                    // If the address qualified to a particular DNS hostname, we try a less qualified NetBIOS lookup then a fully qualified DNS hostname lookup
                    case DomainField.ToDomain:
                        if (idsByAddress.TryGetValue(address, out var retrievedDomain))
                        {
                            return retrievedDomain;
                        }

                        // Check NetBIOS version of this address is in our Dictionary.
                        backOff = address.Component - 1;
                        var lNetBIOSMemberOfDomain = address.CreateNester();
                        return idsByAddress.TryGetValue(lNetBIOSMemberOfDomain, out retrievedDomain) ? retrievedDomain : default(T0);

                    // Addresses of any other qualification never match and return null.
                    default:
                        backOff = 0;
                        return default(T0);
                }
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        /// <summary> Gets the domain id of a domain in this container using the given address, which must be a valid address. </summary>
        /// <param name="address">The domain address.</param>
        /// <param name="tryNetBios">Indicates whether to fall back to the NetBIOS version of a DNS qualified address.</param>
        /// <returns> The domain id, or null if nothing is found or if the given address is invalid. </returns>
        public T0 ExtractBuilder(Address address, bool tryNetBios)
        {
            using (syncLock.Read())
            {
                // Get the qualified type of the address
                switch (address.QualifiedTo)
                {
                    // If the address qualified to NetBIOS hostname, we can simply do a dictionary lookup but ignore any potential error
                    case DomainField.ToHostname:
                        return DictionaryHelperFunctions.TryGetValueOrDefault(idsByAddress, address, default(T0));

                    // If the address qualified to a particular DNS hostname, we try a less qualified NetBIOS lookup then a fully qualified DNS hostname lookup
                    case DomainField.ToDomain:
                        if (idsByAddress.TryGetValue(address, out T0 retrievedDomain))
                        {
                            return retrievedDomain;
                        }

                        // With tryNetBios false, a DNS address is matched only exactly.
                        if (tryNetBios)
                        {
                            // Check if NetBIOS version of this address is in our Dictionary.
                            var lNetBIOSMemberOfDomain = address.CreateNester();
                            if (idsByAddress.TryGetValue(lNetBIOSMemberOfDomain, out retrievedDomain))
                            {
                                return retrievedDomain;
                            }
                        }

                        return default(T0);

                    default:
                        return default(T0);
                }
            }
        }
    }
}
