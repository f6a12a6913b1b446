/*
 * Maps keys of type T0 to domains in both directions: by key, and by each domain's address back to
 * its key. A ReaderWriterLockSlim guards both dictionaries, with writes keeping them in step under
 * the write lock and reads using the read lock. Address lookups match network-qualified addresses
 * exactly. Subnet-qualified addresses are tried exactly first, then, where allowed, through the
 * nester address from CreateNester; any other qualification finds nothing.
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
	#region ProjectServiceMethodTree Class

	// We can only store either a specific IP (not a network type) within the whole topology, or,
	// if we store a network type address, we can only store one item per topology
	internal sealed class ProjectServiceMethodTree<T0> where T0 : class
	{
		/// <summary>
		/// Under NoRecursion, a thread re-entering this lock gets a LockRecursionException, so no
		/// method here may call another one while it holds the lock.
		/// </summary>
		private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
		private readonly Dictionary<T0, Domain> _domainsByKey = new Dictionary<T0, Domain>();
		private readonly Dictionary<Address, T0> _keysByAddress = new Dictionary<Address, T0>();

		public T0[] CheckDatabase
		{
			get
			{
				using ( _lock.Read() )
					return _domainsByKey.Keys.ToArray();
			}
		}

		/// <summary>
		/// Throws ArgumentException for a duplicate key or for a domain whose address is already
		/// mapped. Both checks run before either Add, so a throw leaves the two dictionaries
		/// unchanged. Success always returns true.
		/// </summary>
		public bool SelectDockingPane(T0 key, Domain domain)
		{
			_lock.EnterWriteLock();
			try
			{
				if ( _domainsByKey.ContainsKey(key) )
					throw new ArgumentException(string.Format("Key {0} is already present in collection", key), "key");
				if ( _keysByAddress.ContainsKey(domain.Address) )
					throw new ArgumentException(string.Format("Key {0} is already present in collection", domain.Address), "domain");
				_domainsByKey.Add(key, domain);
				_keysByAddress.Add(domain.Address, key);
				return true;
			}
			finally
			{
				_lock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Returns false for an unknown key. Otherwise it removes both the key and the reverse
		/// entry at its domain's address.
		/// </summary>
		public bool AllocateBookmark(T0 key)
		{
			_lock.EnterWriteLock();
			try
			{
				if (!_domainsByKey.TryGetValue(key, out Domain domain))
					return false;
				_domainsByKey.Remove(key);
				_keysByAddress.Remove(domain.Address);
				return true;
			}
			finally
			{
				_lock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Removes each key and the supplied address independently, without checking that the
		/// address belongs to that key's domain. Entries that are absent are ignored.
		/// </summary>
		public void AllocateBookmark(Dictionary<T0, Address> items)
		{
			using ( _lock.Write() )
			{
				foreach ( KeyValuePair<T0, Address> kv in items )
				{
					_domainsByKey.Remove(kv.Key);
					_keysByAddress.Remove(kv.Value);
				}
			}
		}

		public bool DisconnectBitmap(T0 key)
		{
			_lock.EnterReadLock();
			try
			{
				return _domainsByKey.ContainsKey(key);
			}
			finally
			{
				_lock.ExitReadLock();
			}
		}

		public Domain OrderToolbar(T0 key)
		{
			_lock.EnterReadLock();
			try
			{
				return _domainsByKey.TryGetValue(key, out Domain domain) ? domain : null;
			}
			finally
			{
				_lock.ExitReadLock();
			}
		}

		public Address CopyConnection(T0 key)
		{
			_lock.EnterReadLock();
			try
			{
				// Returns Address.FullyMasked when the key is unknown.
				return _domainsByKey.TryGetValue(key, out Domain domain) ? domain.Address : Address.FullyMasked;
			}
			finally
			{
				_lock.ExitReadLock();
			}
		}

		/// <summary>
		/// For a subnet address, an exact match leaves componentIndex at 0. Otherwise
		/// componentIndex becomes address.Component - 1 before the nester lookup, and it keeps that
		/// value even when the nester is not found. For example, an unmapped subnet address with
		/// Component 3 gives componentIndex 2.
		/// </summary>
		public T0 JoinView(Address address, out int componentIndex)
		{
			componentIndex = 0;
			T0 d;
			_lock.EnterReadLock();
			try
			{
				switch ( address.QualifiedTo )
				{
					case DomainField.Network:
						return _keysByAddress.TryGetValue(address, out d) ? d : default(T0);

					case DomainField.Subnet:
						if (_keysByAddress.TryGetValue(address, out d))
							return d;
						componentIndex = address.Component - 1;
						Address subnetter = address.CreateNester();
						if ( _keysByAddress.TryGetValue(subnetter, out d) )
							return d;
						return null;
					default:
						componentIndex = 0;
						return null;
				}
			}
			finally
			{
				_lock.ExitReadLock();
			}
		}

		/// <summary>
		/// Same lookup as the overload above but without componentIndex. The nester address is
		/// searched only when searchNester is true.
		/// </summary>
		public T0 JoinView(Address address, bool searchNester)
		{
			using ( _lock.Read() )
			{
				T0 t0;
				switch ( address.QualifiedTo )
				{
					case DomainField.Network:
						return _keysByAddress.TryGetValueOrDefault(address);

					case DomainField.Subnet:
						if ( _keysByAddress.TryGetValue(address, out t0) )
							return t0;
						if ( searchNester )
						{
							Address subnetter = address.CreateNester();
							if ( _keysByAddress.TryGetValue(subnetter, out t0) )
								return t0;
						}
						return null;
					default:
						return null;
				}
			}
		}
	}

	#endregion ProjectServiceMethodTree Class
}
