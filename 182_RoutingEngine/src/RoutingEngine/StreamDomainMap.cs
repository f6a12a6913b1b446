using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Maps streams to their domains and domain addresses to streams, in both directions.
    /// </summary>
    /// <remarks>
    /// Each member is thread-safe on its own; a sequence of calls is not.
    /// </remarks>
    internal sealed class StreamDomainMap<T0> where T0 : class
    {
        /// <summary>
        /// Lock.
        /// </summary>
        private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        /// <summary>
        /// Dictionary containing mappings of streams to domains.
        /// </summary>
        private readonly Dictionary<T0, Domain> domainsByStream = new Dictionary<T0, Domain>();

        /// <summary>
        /// Dictionary containing mappings of domain addresses to streams.
        /// </summary>
        private readonly Dictionary<Address, T0> streamsByAddress = new Dictionary<Address, T0>();

        /// <summary>
        /// Gets an array of the keys present in the internal data structure.
        /// </summary>
        public T0[] Keys
        {
            get
            {
                using (rwLock.Read())
                {
                    return this.domainsByStream.Keys.ToArray();
                }
            }
        }

        /// <summary>
        /// Adds the stream-domain pair to the map, indexed by the stream and by the domain address.
        /// </summary>
        /// <param name="key">The stream to add.</param>
        /// <param name="domain">The domain of the stream.</param>
        /// <returns>Whether the operation was successful -- always true.</returns>
        public bool Add(T0 key, Domain domain)
        {
            this.rwLock.EnterWriteLock();

            try
            {
                // The duplicate check runs before the stream is inserted, so a repeated stream
                // leaves both maps untouched.
                if (this.domainsByStream.ContainsKey(key))
                {
                    throw new ArgumentException(string.Format(
                        "Key {0} is already present in collection", key), "key");
                }

                // A duplicate address is detected before the stream is added to either map, so
                // the exception leaves both maps untouched.
                if (this.streamsByAddress.ContainsKey(domain.Address))
                {
                    throw new ArgumentException(string.Format(
                        "Key {0} is already present in collection", domain.Address), "domain");
                }
                this.domainsByStream.Add(key, domain);
                this.streamsByAddress.Add(domain.Address, key);

                return true;
            }
            finally
            {
                this.rwLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes the provided stream and its associated domain from the map.
        /// </summary>
        /// <param name="key">The key to remove.</param>
        /// <returns>Whether the key was found.</returns>
        public bool Remove(T0 key)
        {
            this.rwLock.EnterWriteLock();

            try
            {
                Domain d;
                if (!this.domainsByStream.TryGetValue(key, out d))
                {
                    return false;
                }

                this.domainsByStream.Remove(key);
                // The reverse entry is removed by the stored domain's address, which keeps the two
                // maps in step for pairs added through Add.
                this.streamsByAddress.Remove(d.Address);
            }
            finally
            {
                this.rwLock.ExitWriteLock();
            }

            return true;
        }

        /// <summary>
        /// Removes the streams present in the provided dictionary from the map, 
        /// together with the addresses they are mapped to.
        /// </summary>
        /// <param name="dictionary">
        /// The dictionary of streams to remove, with the address of each.
        /// </param>
        public void Remove(Dictionary<T0, Address> dictionary)
        {
            using (this.rwLock.Write())
            {
                foreach (var kvp in dictionary)
                {
                    // Missing keys are ignored. The address given here is removed even if it maps
                    // to a different stream.
                    this.domainsByStream.Remove(kvp.Key);
                    this.streamsByAddress.Remove(kvp.Value);
                }
            }
        }

        /// <summary>
        /// Returns whether the stream is present in the map. 
        /// This method is thread safe.
        /// </summary>
        /// <param name="stream">
        /// The stream for which the presence is being tested.
        /// </param>
        /// <returns>True iff the stream is present.</returns>
        public bool Contains(T0 stream)
        {
            this.rwLock.EnterReadLock();
            try
            {
                return this.domainsByStream.ContainsKey(stream);
            }
            finally
            {
                this.rwLock.ExitReadLock();
            }
        }

        /// <summary>
        ///  Returns the domain of the provided stream. 
        ///  This method supports concurrent read access, but not concurrent write access.
        /// </summary>
        /// <param name="stream"> The stream for which the domain is being requested.</param>
        /// <returns> The domain of the requested stream, or null if it is not present.</returns>
        public Domain GetDomain(T0 stream)
        {
            this.rwLock.EnterReadLock();
            try
            {
                Domain d;
                return this.domainsByStream.TryGetValue(stream, out d) ? d : null;
            }
            finally
            {
                this.rwLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns the address of the specified stream.
        /// If the stream is internal, the value of the address is arbitrary.
        /// </summary>
        /// <param name="stream">The stream for which to obtain an address.</param>
        /// <returns>The mapped address, or <see cref="P:PRIRORA.SolraLor.Address.FullyMasked"/> if the stream is not present
        /// (unqualified address).</returns>
        public Address GetAddress(T0 stream)
        {
            this.rwLock.EnterReadLock();
            try
            {
                Domain d;
                // A stream that is not present gives FullyMasked, not null, so callers have to
                // compare against that value.
                return this.domainsByStream.TryGetValue(stream, out d) ? d.Address : Address.FullyMasked;
            }
            finally
            {
                this.rwLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Attempts to resolve an address, returning the stream it resolved to and the length of
        /// the shorter address used (or 0 if none was used).
        /// This method is thread safe with regard to itself and other methods and properties.
        /// </summary>
        /// <param name="address">The address to resolve.</param>
        /// <param name="resolvedLength">The length of the shorter address the stream was mapped to. Zero if not used.</param>
        /// <returns>The stream the address resolved to, or null if it could not be found.</returns>
        public T0 Resolve(Address address, out int resolvedLength)
        {
            // Unless a shorter address is used, 
            // length 0 is returned as the resolvedLength.
            resolvedLength = 0;

            this.rwLock.EnterReadLock();

            try
            {
                switch (address.QualifiedTo)
                {
                    case DomainField.AddressX:
                        {
                            T0 s;
                            return this.streamsByAddress.TryGetValue(address, out s) ? s : null;
                        }

                    case DomainField.Address31:
                        // Handle the case where the address is directly in the dictionary
                        T0 d;
                        if (this.streamsByAddress.TryGetValue(address, out d))
                        {
                            return d;
                        }

                        // Otherwise, deduce the presence of a shorter address.
                        Address a = address.CreateNester();
                        T0 s2;
                        if (this.streamsByAddress.TryGetValue(a, out s2))
                        {
                            resolvedLength = address.Component - 1;
                            return s2;
                        }

                        return null;

                    default:
                        // Addresses with any other qualification are never resolved.
                        resolvedLength = 0;
                        return null;
                }
            }
            finally
            {
                this.rwLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Resolves the stream to which the specified address is mapped.
        /// </summary>
        /// <param name="address">The address to resolve to stream.</param>
        /// <param name="matchDomain">
        /// Whether to match xx.xx.xx.xx/32 addresses to stream network names of xx.xx.xx.
        /// </param>
        /// <returns>The stream to which the provided address is mapped to.</returns>
        public T0 Resolve(Address address, bool matchDomain)
        {
            using (this.rwLock.Read())
            {
                // Unlike the overload that returns a length, this one does not report whether the
                // shorter address was used.
                switch (address.QualifiedTo)
                {
                    // Simple case - all we need to do is get them out the dictionary.
                    case DomainField.AddressX:
                        T0 d1;
                        return this.streamsByAddress.TryGetValue(address, out d1) ? d1 : null;

                    case DomainField.Address31:
                        // Handle specific streams
                        T0 s;
                        if (this.streamsByAddress.TryGetValue(address, out s))
                        {
                            return s;
                        }

                        // Derive if the flag is set to true
                        if (matchDomain)
                        {
                            Address a = address.CreateNester();
                            return this.streamsByAddress.TryGetValue(a, out s) ? s : null;
                        }
                        return null;

                    default:
                        // Base case. Other qualifications are not resolved.
                        return null;
                }
            }
        }
    }
}
