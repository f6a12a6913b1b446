/*
 * Keeps a two-way, lock-guarded mapping between registered items and their domains' addresses, so
 * an item can be found by address and an address or domain by item. Add and Remove change both
 * dictionaries together under the write lock. Add rejects a duplicate item or a duplicate address,
 * so each item holds one address and each address one item. Find resolves a component-qualified
 * address by trying the exact address and then the address returned by CreateNester. GetNested and
 * RemoveNested select every entry whose address the given address EqualsOrNests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.IO.Registrable
{
	internal sealed class AddressRegistry<T> where T : class
	{
		/// <summary>
		/// NoRecursion means a thread holding this lock must not take it again, so no member here
		/// calls another locking member while inside its lock.
		/// </summary>
		private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
		private readonly Dictionary<T, Domain> domainsByItem = new Dictionary<T, Domain>();
		private readonly Dictionary<Address, T> itemsByAddress = new Dictionary<Address, T>();

		public T[] Items
		{
			get
			{
				using (rwLock.Read())
					return domainsByItem.Keys.ToArray();
			}
		}

		public bool Add(T item, Domain domain)
		{
			rwLock.EnterWriteLock();
			try
			{
				if (domainsByItem.ContainsKey(item))
					throw new ArgumentException("Key is already present in collection", "key");
				// Checked before either Add, so a taken address leaves both maps unchanged.
				if (itemsByAddress.ContainsKey(domain.Address))
					throw new ArgumentException("Address is already present in collection", "domain");

				domainsByItem.Add(item, domain);
				itemsByAddress.Add(domain.Address, item);
				return true;
			}
			finally
			{
				rwLock.ExitWriteLock();
			}
		}

		public bool Remove(T item)
		{
			rwLock.EnterWriteLock();
			try
			{
				Domain domain;
				if (!domainsByItem.TryGetValue(item, out domain))
					return false;

				domainsByItem.Remove(item);
				itemsByAddress.Remove(domain.Address);
				return true;
			}
			finally
			{
				rwLock.ExitWriteLock();
			}
		}

		public Dictionary<T, Address> RemoveNested(Address address)
		{
			rwLock.EnterWriteLock();
			try
			{
				// ToArray takes the matches before any removal, because removing from
				// itemsByAddress while the Where query enumerates it would invalidate that
				// enumeration.
				var nested = itemsByAddress
					.Where(
						f => address.EqualsOrNests(f.Key))
					.ToArray();

				// Returns null rather than an empty dictionary when nothing matches, unlike
				// GetNested.
				if (nested.Length == 0) return null;
				
				var output = new Dictionary<T, Address>();
				foreach (var domain in nested)
				{
					output[domain.Value] = domain.Key;
					domainsByItem.Remove(domain.Value);
					itemsByAddress.Remove(domain.Key);
				}
				return output;
			}
			finally
			{
				rwLock.ExitWriteLock();
			}
		}

		public bool Contains(T item)
		{
			rwLock.EnterReadLock();
			try
			{
				return domainsByItem.ContainsKey(item);
			}
			finally
			{
				rwLock.ExitReadLock();
			}
		}

		public Domain GetDomain(T item)
		{
			rwLock.EnterReadLock();
			try
			{
				Domain output;
				return domainsByItem.TryGetValue(item, out output) ? output : null;
			}
			finally
			{
				rwLock.ExitReadLock();
			}
		}

		public Address GetAddress(T item)
		{
			rwLock.EnterReadLock();
			try
			{
				Domain output;
				// An unknown item yields Address.FullyMasked rather than null, whereas GetDomain
				// returns null.
				return domainsByItem.TryGetValue(item, out output) ? output.Address : Address.FullyMasked;
			}
			finally
			{
				rwLock.ExitReadLock();
			}
		}
		
		public T Find(Address address, out int componentIndex)
		{
			componentIndex = 0;
			rwLock.EnterReadLock();
			try
			{
				switch (address.QualifiedTo)
				{
					case AddressQualification.IO:
						return (!itemsByAddress.TryGetValue(address, out var result)) ? default(T) : result;
					
					case AddressQualification.Component:
						T output;
						if (itemsByAddress.TryGetValue(address, out output))
							return output;

						// This is set before the fallback lookup, so it keeps its value even when
						// that lookup misses; Component 3 gives 2. An exact match leaves it at 0.
						componentIndex = address.Component - 1;
						var wild = address.CreateNester();
						if (itemsByAddress.TryGetValue(wild, out output))
							return output;

						return default(T);

					default:
						componentIndex = 0;
						return default(T);
				}
			}
			finally
			{
				rwLock.ExitReadLock();
			}
		}

		public T Find(Address address)
		{
			rwLock.EnterReadLock();
			try
			{
				switch (address.QualifiedTo)
				{
					case AddressQualification.IO:
						return (!itemsByAddress.TryGetValue(address, out var result)) ? default(T) : result;
					
					case AddressQualification.Component:
						T output;
						if (itemsByAddress.TryGetValue(address, out output))
							return output;

						var wild = address.CreateNester();
						if (itemsByAddress.TryGetValue(wild, out output))
							return output;

						return default(T);

					default:
						return default(T);
				}
			}
			finally
			{
				rwLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Keys cannot collide when the result is keyed by item, because Add admits each item with
		/// only one address.
		/// </summary>
		public Dictionary<T, Address> GetNested(Address address)
		{
			using (rwLock.Read())
				return
					itemsByAddress
						.Where(
							f => address.EqualsOrNests(f.Key))
						.ToDictionary(GetValue, GetKey);
		}

		private static T GetValue(KeyValuePair<Address, T> entry)
		{
			return entry.Value;
		}

		private static Address GetKey(KeyValuePair<Address, T> entry)
		{
			return entry.Key;
		}
	}
}
