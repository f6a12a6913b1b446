/*
 * Keeps a two-way map between keys and domains, indexed both by key and by domain address, with
 * both dictionaries guarded by one reader-writer lock. Adds and removals take the write lock and
 * change both maps together, while lookups take the read lock. The address lookups resolve a
 * host-qualified address to its own key or, failing that, to the key registered for its nesting
 * address.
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
	internal sealed class DirectoryManagerMemoryResolver<T0>
		where T0 : class
	{
		/// <summary>
		/// NoRecursion means a thread holding this lock cannot take it again, so no member may call
		/// another locking member while inside its lock.
		/// </summary>
		private readonly ReaderWriterLockSlim syncLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
		private readonly Dictionary<T0, Domain> domainsByKey = new Dictionary<T0, Domain>();
		private readonly Dictionary<Address, T0> keysByAddress = new Dictionary<Address, T0>();

		public T0[] CopyResource
		{
			get
			{
				// Returns a copy taken under the read lock, so callers can iterate it while other
				// threads change the map.
				using(syncLock.Read())
					return domainsByKey.Keys.ToArray();
			}
		}

		public bool CheckPath(T0 key, Domain domain)
		{
			syncLock.EnterWriteLock();
			try
			{
				// The address is checked before the key is added, so a duplicate address throws
				// with both maps unchanged.
				if(domainsByKey.ContainsKey(key))
					throw new ArgumentException(string.Format("Key {0} is already present in collection", key), "key");

				if(keysByAddress.ContainsKey(domain.Address))
					throw new ArgumentException(string.Format("Key {0} is already present in collection", domain.Address),
					                            "domain");
				domainsByKey.Add(key, domain);
				keysByAddress.Add(domain.Address, key);
				return true;
			}
			finally
			{
				syncLock.ExitWriteLock();
			}
		}

		public bool ExtractComponent(T0 key)
		{
			syncLock.EnterWriteLock();
			try
			{
				Domain domain;
				if(!domainsByKey.TryGetValue(key, out domain))
					return false;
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
		/// Addresses come from the argument, not from the stored domains, so the maps stay in step
		/// only if each given address is the one registered for its key; missing entries are
		/// ignored.
		/// </summary>
		public void ExtractComponent(Dictionary<T0, Address> entries)
		{
			using(syncLock.Write())
			{
				foreach(var kvp in entries)
				{
					domainsByKey.Remove(kvp.Key);
					keysByAddress.Remove(kvp.Value);
				}
			}
		}

		public bool ListProcess(T0 key)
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

		public Domain JoinVector(T0 key)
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

		public Address ListConnection(T0 key)
		{
			syncLock.EnterReadLock();
			try
			{
				Domain domain;
				// A missing key yields Address.FullyMasked rather than null.
				return domainsByKey.TryGetValue(key, out domain) ? domain.Address : Address.FullyMasked;
			}
			finally
			{
				syncLock.ExitReadLock();
			}
		}

		public T0 RebuildControl(Address address, out int component)
		{
			component = 0;
			syncLock.EnterReadLock();
			try
			{
				switch(address.QualifiedTo)
				{
					case DomainField.Slave:
						T0 slaveType;
						return keysByAddress.TryGetValue(address, out slaveType) ? slaveType : default(T0);

					case DomainField.Host:
						if(keysByAddress.TryGetValue(address, out slaveType))
							return slaveType;
						// Set before the nesting lookup and kept even when that lookup finds
						// nothing: a host address with Component 3 that is not itself registered
						// gives component 2.
						component = address.Component - 1; //To preserve the original logic
						var container = address.CreateNester();
						if(keysByAddress.TryGetValue(container, out slaveType))
							return slaveType;
						return default(T0);
					default:
						component = 0;
						return default(T0);
				}
			}
			finally
			{
				syncLock.ExitReadLock();
			}
		}

		public T0 RebuildControl(Address address, bool includeParent)
		{
			using(syncLock.Read())
			{
				switch(address.QualifiedTo)
				{
					case DomainField.Slave:
						T0 slaveType;
						return keysByAddress.TryGetValue(address, out slaveType) ? slaveType : default(T0);

					case DomainField.Host:
						if(keysByAddress.TryGetValue(address, out slaveType))
							return slaveType;
						// Unlike the other overload, the fallback to the nesting address is
						// optional and no component is reported.
						if(includeParent)
						{
							var parent = address.CreateNester();
							if(keysByAddress.TryGetValue(parent, out slaveType))
								return slaveType;
						}
						return default(T0);

					default:
						return default(T0);
				}
			}
		}
	}
}
