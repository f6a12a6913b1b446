/*
 * Keeps a client-side copy of Domains from the net query service and updates it from the service's
 * callback events. On a read miss it fetches the closest unknown ancestor address, resolves that
 * Domain's global tag references, adds it to the DomainDatabase and then reads the requested
 * address back. Invalidation drops every cached Host. All database access is serialised by locking
 * the DomainDatabase instance itself.
 */
namespace PRIRORA.SolraLor.Remote.Domains
{
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.SolraLor.Remote.Tagging;
	using PRIRORA.SolraLor.Tagging;
	using PRIRORA.RemotingFramework;
	using PRIRORA.UtilsLib;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public sealed class DomainsCache : ServerDataCache<INetQueryService>
	{
		/// <summary>
		/// Comes from the GlobalTagsCache and reads that cache's live tag list under the same lock,
		/// so references resolve against the tags present when the Domain is fetched.
		/// </summary>
		private readonly ILooksUpGlobalTags _globalTagsLookup;

		private readonly DomainDatabase _domainDatabase = new DomainDatabase();

		public DomainsCache(IAccessesService<INetQueryService> netQueryServiceAccessor,
			NetQueryServiceCallback netQueryServiceCallback, GlobalTagsCache globalTagsCache)
			: base(netQueryServiceAccessor, netQueryServiceCallback)
		{
			PriroraAssert.Assert(netQueryServiceAccessor != null);
			PriroraAssert.Assert(netQueryServiceCallback != null);

			_globalTagsLookup = globalTagsCache.CreateLookup();

			netQueryServiceCallback.DomainRegistered += HandleDomainRegistered;
			netQueryServiceCallback.DomainToBeDeregistered += HandleDomainToBeDeregistered;
			netQueryServiceCallback.DomainNameChanged += HandleDomainNameChanged;
			netQueryServiceCallback.DomainNetworkStatusChanged += HandleDomainNetworkStatusChanged;
			netQueryServiceCallback.DomainLayersChanged += HandleDomainLayersChanged;
			netQueryServiceCallback.DomainTagsChanged += HandleDomainTagsChanged;
			netQueryServiceCallback.DomainAliasingConfigurationChanged += HandleDomainAliasingConfigurationChanged;
		}

		#region Public Methods

		public Domain GetDomain(Address address)
		{
			PriroraAssert.Assert(address != Address.FullyMasked);

			lock (_domainDatabase)
			{
				// The lock is held across any service call made on a miss, so concurrent readers
				// and callback handlers wait until the fetch finishes.
				return GetOrFetchDomain(address);
			}
		}

		public Dictionary<Address, Domain> GetDomains(IEnumerable<Address> addresses)
		{
			PriroraAssert.Assert(addresses != null);
			PriroraAssert.Assert(PriroraAssert.ForAll(addresses,
				address => address != Address.FullyMasked));

			// ToDictionary throws on a repeated key, so duplicates are removed first: addresses A,
			// B, A give a two-entry dictionary. An address with no Domain maps to null.
			Address[] noDuplicateAddresses = addresses.Distinct().ToArray();
			lock (_domainDatabase)
			{
				return noDuplicateAddresses.ToDictionary(address => address, GetOrFetchDomain);
			}
		}

		#endregion

		#region Protected Methods

		private Domain GetOrFetchDomain(Address address)
		{
			PriroraAssert.Assert(address != Address.FullyMasked); // Not yet supported.

			return _domainDatabase.Get(address) ?? FetchDomain(address);
		}

		private Domain FetchDomain(Address address)
		{
			PriroraAssert.Assert(address != Address.FullyMasked); // Not yet supported.

			// The fetch is made for the closest ancestor the database does not yet know, not for
			// the requested address itself. A fully masked result means there is nothing to fetch.
			Address undefinedAddress = _domainDatabase.GetClosestUnknownAncestor(address);

			if (undefinedAddress.IsFullyMasked)
			{
				// We're done.
				return null;
			}

			if (!TryFetchAndAddDomain(undefinedAddress))
			{
				return null;
			}

			// The address is read back from the database, so the result is null unless adding the
			// ancestor's Domain made the requested address known.
			return _domainDatabase.Get(address);
		}

		private bool TryFetchAndAddDomain(Address address)
		{
			PriroraAssert.Assert(address != Address.FullyMasked); // Not yet supported.

			// A null reply leaves the cache untouched and reports failure.
			Domain domain = ServiceAccessor.AccessService(service => service.GetDomain(address));
			if (domain == null)
			{
				return false;
			}

			// Tags are resolved before the Domain is added, so no cached Domain holds unresolved
			// references.
			ResolveGlobalTagReferences(domain);

			return _domainDatabase.Add(domain);
		}

		private void ResolveGlobalTagReferences(Domain domain)
		{
			PriroraAssert.Assert(domain != null);

			_globalTagsLookup.ResolveReferences(domain.ExtractAllGlobalTagReferences());
		}

		protected override void InvalidateCachedData()
		{
			try
			{
				lock (_domainDatabase)
				{
					// Remove all hosts (and their sub-Domains) from the DomainDatabase.
					foreach (Host host in _domainDatabase.SubDomains.OfType<Host>().ToArray())
					{
						// The hosts are copied to an array first because removing them changes
						// SubDomains, which would otherwise still be enumerated.
						_domainDatabase.Remove(host.Address);
					}
				}
			}
			finally
			{
				// This runs in finally, so the base invalidation happens even if a removal throws.
				base.InvalidateCachedData();
			}
		}

		#endregion

		#region Event Handlers

		private void HandleDomainRegistered(Object sender, RegistrationEventArgs<Address> e)
		{
			Address address = e.Item;
			if (address == Address.FullyMasked)
			{
				// Can't assign attributes to something that can't be addressed.
				return;
			}

			if (address.IsHostID)
			{
				// Ignore new hosts coming on-line; wait until Domain comes through.
				return;
			}

			lock (_domainDatabase)
			{
				// Assume a previously unknown address: 
				// HostID and GroupID are fully masked units when registered.
				Address unknownAddress = _domainDatabase.GetClosestUnknownAncestor(address);

				// The "weirdo" (Domain) address passed to this handler
				// may not be the same as the topmost unknown address returned
				// above. In this case, we ignore the new Domain and
				// get what we need from the unknown address service call.
				if (unknownAddress.QualifiedTo >= AddressQualification.HostID)
				{
					// Only an unknown ancestor qualified at least to HostID is fetched. A coarser
					// result, including fully masked, fetches nothing. The service call runs while
					// the lock is held.
					TryFetchAndAddDomain(unknownAddress);
				}
			}
		}

		private void HandleDomainToBeDeregistered(Object sender, RegistrationEventArgs<Address> e)
		{
			lock (_domainDatabase)
			{
				_domainDatabase.Remove(e.Item);
			}
		}

		private void HandleDomainNameChanged(Object sender, NameChangedEventArgs<Address> e)
		{
			Domain domain;
			lock (_domainDatabase)
			{
				domain = _domainDatabase.Get(e.Id);
			}

			// Only the lookup is locked, and the name is set after the lock is released. A Domain
			// that is not cached is ignored, not fetched.
			if (domain != null)
			{
				domain.Name = e.NewName;
			}
		}

		private void HandleDomainNetworkStatusChanged(Object sender, NetworkStatusEventArgs<Address> e)
		{
			Domain domain;
			lock (_domainDatabase)
			{
				domain = _domainDatabase.Get(e.Id);
			}

			if (domain != null)
			{
				((NetEntity)domain).NetStatus = e.Status;
			}
		}

		private void HandleDomainLayersChanged(Object sender, LayersEventArgs<Address> e)
		{
			Domain domain;
			lock (_domainDatabase)
			{
				domain = _domainDatabase.Get(e.Id);
			}

			if (domain != null)
			{
				((NetEntity)domain).Layers = e.Layers;
			}
		}

		private void HandleDomainTagsChanged(Object sender, TagsEventArgs<Address> e)
		{
			Domain domain;
			lock (_domainDatabase)
			{
				domain = _domainDatabase.Get(e.Id);
			}

			if (domain != null)
			{
				// Resolves any global tag references in the new tags against the tag cache, then
				// replaces the Domain's tags.
				_globalTagsLookup.ReplaceTags(domain, e.Tags);
			}
		}

		private void HandleDomainAliasingConfigurationChanged(Object sender,
			AliasingConfigurationEventArgs e)
		{
			AliasingConfiguration aliasingConfiguration = e.AliasingConfiguration;

			Domain node;

			lock (_domainDatabase)
			{
				node = _domainDatabase.Get(aliasingConfiguration.Subject);
			}

			if (node != null)
			{
				node.UpdateAliasingConfiguration(aliasingConfiguration);
			}
		}

		#endregion
	}
}
