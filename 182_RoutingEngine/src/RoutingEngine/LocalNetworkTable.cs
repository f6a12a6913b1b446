/*
 * Keeps a two-way map between caller-chosen keys and registered Domains, indexed both by key and
 * by each domain's Address, with one reader/writer lock guarding both dictionaries. Register adds
 * to both indexes and Deregister removes from both. The read methods resolve a key to its domain
 * or address, or an address back to a key. For network-qualified addresses, Lookup tries the exact
 * address first and may then fall back to the address built by CreateNester.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	sealed class LocalNetworkTable<TKey> where TKey : class
	{
		/// <summary>
		/// NoRecursion means a thread that already holds this lock and tries to take it again gets
		/// a LockRecursionException, so methods here must not call each other while locked.
		/// </summary>
		private readonly ReaderWriterLockSlim tableLock =
			new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
		private readonly Dictionary<TKey, Domain> domainsByKey =
			new Dictionary<TKey, Domain>();
		/// <summary>
		/// This reverse index has to stay in step with domainsByKey, so that each registered
		/// address maps back to the key whose domain carries it.
		/// </summary>
		private readonly Dictionary<Address, TKey> keysByAddress =
			new Dictionary<Address, TKey>();

		public LocalNetworkTable()
		{
		}

		public TKey[] Keys
		{
			get
			{
				// ToArray copies the keys while the read lock is held, so callers can enumerate
				// the copy after the lock is released.
				using (tableLock.Read())
					return domainsByKey.Keys.ToArray();
			}
		}

		/// <inheritdoc cref="PRIRORA.SolraLor.NetworkTable.Register" />
		public bool Register(TKey key, Domain domain)
		{
			this.tableLock.EnterWriteLock();
			try {
				// Both duplicate checks run before either Add, so a rejected registration throws
				// without changing either dictionary.
				if (this.domainsByKey.ContainsKey(key))
					throw new ArgumentException(string.Format("Key {0} is already present in collection", key), "key");
				if (keysByAddress.ContainsKey(domain.Address))
					throw new ArgumentException(string.Format("Key {0} is already present in collection", domain.Address), "domain");
				this.domainsByKey.Add(key, domain);
				keysByAddress.Add(domain.Address, key);
				// Failures are reported as ArgumentException, so a completed call returns true.
				return true;
			} finally {
				this.tableLock.ExitWriteLock();
			}
		}

		/// <inheritdoc cref="PRIRORA.SolraLor.NetworkTable.Deregister" />
		public bool Deregister(TKey key)
		{
			this.tableLock.EnterWriteLock();
			try {
				Domain domainAddressPair;
				if (!domainsByKey.TryGetValue(key, out domainAddressPair))
					return false;

				// The reverse entry is removed using the address of the stored domain, which keeps
				// the two indexes consistent.
				domainsByKey.Remove(key);
				keysByAddress.Remove(domainAddressPair.Address);
				return true;
			} finally {
				this.tableLock.ExitWriteLock();
			}
		}
        /// <summary>
        /// Deregisters the pair denoted by the keys of <paramref name="localEndpoints"/>.
        /// </summary>
        /// <param name="localEndpoints">Key/Value pairs to deregister.</param>
        public void Deregister(Dictionary<TKey, Address> localEndpoints)
        {
            using (this.tableLock.Write())
            {
                // Each key and its paired address are removed independently, and entries that are
                // not present are simply skipped.
                foreach (var pair in localEndpoints)
                {
                    domainsByKey.Remove(pair.Key);
                    keysByAddress.Remove(pair.Value);
                }
            }
        }

		/// <inheritdoc cref="PRIRORA.SolraLor.NetworkTable.Contains(TKey)" />
		public bool Contains(TKey key)
		{
			this.tableLock.EnterReadLock();
			try {
				return domainsByKey.ContainsKey(key);
			} finally {
				this.tableLock.ExitReadLock();
			}
		}

		public Domain GetDomain(TKey key)
		{
			this.tableLock.EnterReadLock();
			try {
				Domain domain;
				if (!domainsByKey.TryGetValue(key, out domain))
					return null;
				return domain;
			} finally {
				this.tableLock.ExitReadLock();
			}
		}

		public Address GetAddress(TKey key)
		{
			this.tableLock.EnterReadLock();
			try {
				Domain domain;
				if (domainsByKey.TryGetValue(key, out domain))
					return domain.Address;
				// An unknown key yields Address.FullyMasked instead of null.
				return Address.FullyMasked;
			} finally {
				this.tableLock.ExitReadLock();
			}
		}

		/// <inheritdoc cref="PRIRORA.SolraLor.NetworkTable.Lookup(PRIRORA.SolraLor.Address, out int)" />
		public TKey Lookup(Address address, out int matchedComponent)
		{
			// matchedComponent stays 0 unless the network fallback below is reached.
			matchedComponent = 0;
			this.tableLock.EnterReadLock();
			try {
				// Only Host- and Network-qualified addresses can match; any other qualification
				// returns default(TKey), which is null because TKey is a class.
				switch (address.QualifiedTo) {
				case DomainField.Host: {
					TKey handlerId;
					return (this.keysByAddress.TryGetValue(address, out handlerId)) ? (handlerId) : (default(TKey));
				}
				case DomainField.Network: {
					// First, look up the exact address.
					TKey handlerId;
					if (this.keysByAddress.TryGetValue(address, out handlerId))
						return handlerId;

					// If we didn't find the exact address, look up the network.
					// I.e. this will try WWW, WWW.* .* .*
					matchedComponent = address.Component - 1;
					// Before this attempt, matchedComponent is set to Component - 1 (for example,
					// 3 becomes 2), and it keeps that value even when the nester address is not
					// found.
					Address fixedUp = address.CreateNester();
					if (this.keysByAddress.TryGetValue(fixedUp, out handlerId))
						return handlerId;

					return default(TKey);
				}
				default:
					matchedComponent = 0;
					return default(TKey);
				}
			} finally {
				this.tableLock.ExitReadLock();
			}
		}

		/// <inheritdoc cref="PRIRORA.SolraLor.NetworkTable.Lookup(PRIRORA.SolraLor.Address, out int)" />
		public TKey Lookup(Address address, bool matchNetwork)
		{
			using (this.tableLock.Read()) {
				switch (address.QualifiedTo) {
				case DomainField.Host: {
					// A Host-qualified address matches only exactly; when it is absent, the result
					// is null.
					return this.keysByAddress.TryGetValueOrDefault(address, default(TKey));
				}
				case DomainField.Network: {
					// First, look up the exact address.
					TKey localEntity;
					if (this.keysByAddress.TryGetValue(address, out localEntity))
						return localEntity;

					// If we didn't find the exact address, look up the network.
					// I.e. this will try WWW, WWW.* .* .*
					if (matchNetwork) {
						// This fallback runs only when the caller asks for it, and unlike the
						// other overload it does not report which component matched.
						Address fixedUp = address.CreateNester();
						if (this.keysByAddress.TryGetValue(fixedUp, out localEntity))
							return localEntity;
					}
					return default(TKey);
				}
				default:
					return default(TKey);
				}
			}
		}
	}
}
