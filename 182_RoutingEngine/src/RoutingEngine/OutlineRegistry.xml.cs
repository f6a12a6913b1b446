/*
 * Turns requested addresses into checked addresses and groups them for routing. AddressChecker
 * sends each address through the domain redirector, resolves the resulting domain or its alias to
 * a concrete address, and passes that address to a subclass's CheckAddress to get a Result.
 * CheckedAddressSet runs a checker over a sequence when it is constructed and keeps both the
 * per-address groups and a flat list of component addresses. CheckSumming separately decides
 * whether a destination's summing slot can be used, and Provides tests whether one set of flags
 * contains another.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;

#endregion

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Subclasses supply only CheckAddress. Dispose clears the engine reference, so after disposal
	/// Engine returns null and DomainManager can no longer reach the domains.
	/// </summary>
	internal abstract class AddressChecker : Utils.OutlineContextStubLoader
	{
		#region Construction
		protected AddressChecker(TeltanexFactoryRegistryTree engine, HostID clientId)
		{
			this.engine = engine;
			ClientId = clientId;
		}
		#endregion // Construction

		#region Compilation
		private TeltanexFactoryRegistryTree engine;
		
		protected TeltanexFactoryRegistryTree Engine
		{
			get
			{
				return engine;
			}
		}
		
		protected DomainsManager DomainManager
		{
			get
			{
				return Engine.NavigateSolution.Domains;
			}
		}
		
		public HostID ClientId
		{
			get
			{
				return clientId;
			}
			private set
			{
				clientId = value;
			}
		}
		private HostID clientId;
		#endregion // Compilation

		#region Abstracts
		protected abstract Result CheckAddress(Address address);
		#endregion // Abstracts
		
		/// <summary>
		/// Nothing is checked until the result is enumerated. Each address becomes its own
		/// one-element group, so code that pairs groups pairs one address at a time.
		/// </summary>
		public IEnumerable<CheckedAddress[]> CheckAddresses(IEnumerable<Address> addresses)
		{
			foreach (var address in addresses)
				yield return new[] { Check(address) };
		}
		
		private CheckedAddress Check(Address address)
		{
			// Redirection happens before resolution, so the subclass check sees the address the
			// redirect lands on, not the address that was requested.
			var domain = DomainManager.Redirector.GetRedirectedDomain(address);
			var resolved = Resolve(domain);
			return new CheckedAddress
			{
				Address = resolved,
				Result = CheckAddress(resolved)
			};
		}

		private static bool IsPartiallyQualified(Address address)
		{
			return address.QualifiedTo < QualityLevel.Complete;
		}
		
		/// <summary>
		/// Resolution order: no domain gives FullyMasked, and an unaliased domain gives its own
		/// address. A component alias is used directly. Any other alias is replaced by the address
		/// of its first sub-domain, or by FullyMasked if it has none.
		/// </summary>
		private Address Resolve(Domain domain)
		{
			if (domain == null)
				return Address.FullyMasked;
			
			var alias = domain.Aliasing;
			if (alias == Domain.NoAlias)
				return domain.Address;
			
			if (alias.IsComponent)
				return alias;
			
			var subDomain = DomainManager.GetSubDomains(alias).FirstOrDefault();
			
			return (subDomain == null)
				? Address.FullyMasked
				: subDomain.Address;
		}
		
		/// <summary>
		/// This goes through redirection again, starting from the domain's own address.
		/// </summary>
		private CheckedAddress CheckDomain(Domain domain)
		{
			return Check(domain.Address);
		}
		
		/// <summary>
		/// The finally block makes sure base disposal runs even if clearing the field throws. The
		/// field is cleared only on explicit disposal, not when called from a finalizer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
					engine = null;
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}

	internal static class SummingChecks
	{
		#region Virtuals
		/// <summary>
		/// Example: with SummingCount 4, index 3 is an existing slot and returns Ok. Index 4 falls
		/// through to the permission rules, where only a Specific owner with CanRoute priority gets
		/// ReplacesExistingRoute.
		/// </summary>
		public static PRIRORA.RoutingEngine.Result CheckSumming(this TeltanexFactoryRegistryTree engine, Domain destination, Permission permission, uint summingIndex)
		{
			var summing = destination as ISumsSignals;
			if (summing == null)
			{
				// A destination that does not implement ISumsSignals is logged as a warning and
				// reported as lacking resources, rather than causing an exception.
				engine.urlList.TraceEvent(TraceEventType.Warning, 0,
				                      "'{0}' does not support summing.",
				                      destination);
				return PRIRORA.RoutingEngine.Result.InsufficientDestinationResources;
			}
			
			var count = summing.SummingCount;
			
			// can reclaim?
			if (summingIndex < count)
				return PRIRORA.RoutingEngine.Result.Ok;
			
			// has editor?
			switch (permission.OwnerLevel)
			{
			case OwnerLevel.Specific:
				switch (permission.Priority)
				{
				case Priority.NotSupported:
					return PRIRORA.RoutingEngine.Result.NotSupported;
					
				case Priority.CanRoute:
					return PRIRORA.RoutingEngine.Result.ReplacesExistingRoute;
					
				case Priority.MostSpecific:
					throw new SystemException();
					
				default:
					throw new NotSupportedException();
				}
				
			case OwnerLevel.Unspecified:
				return PRIRORA.RoutingEngine.Result.InsufficientDestinationPermission;
				
			default:
				throw new NotSupportedException();
			}
		}
		#endregion // Virtuals
	}
	
	internal abstract class CheckedAddressSet
	{
		private CheckedAddress[][] addresses;
		private CheckedAddress[] flattenedAddresses;
		
		protected CheckedAddressSet(IEnumerable<CheckedAddress[]> addresses)
		{
			// ToArray forces the lazy checker here, so each address is checked once at
			// construction and later reads reuse the stored results.
			Addresses = addresses.ToArray();

			// Only component addresses survive flattening. If any non-component address is
			// present, indexes into FlattenedAddresses no longer line up with positions in
			// Addresses.
			FlattenedAddresses = Addresses
				.SelectMany(group => group)
				.Where(checkedAddress => checkedAddress.Address.IsComponent)
				.ToArray();
		}
		
		public CheckedAddress[][] Addresses
		{
			get
			{
				return addresses;
			}
			private set
			{
				addresses = value;
			}
		}
		
		public CheckedAddress[] FlattenedAddresses
		{
			get
			{
				return flattenedAddresses;
			}
			private set
			{
				flattenedAddresses = value;
			}
		}
	}

	/// <exclude />
	internal sealed class DestinationAddressSet : CheckedAddressSet
	{
		public DestinationAddressSet(ComponentDesignerRegistryTree checker, IEnumerable<Address> addresses)
			: base(checker.CheckAddresses(addresses))
		{}
	}

	/// <exclude />
	internal sealed class SourceAddressSet : CheckedAddressSet
	{
		public SourceAddressSet(PartitionStackRegistryTree checker, IEnumerable<Address> addresses)
			: base(checker.CheckAddresses(addresses))
		{}
	}
}

namespace PRIRORA.RoutingEngine
{
	public static class ProvisionExtensions
	{

		#region RoutingEngine.Provides
		/// <summary>
		/// Does one source provide everything a second source requires?
		/// </summary>
		/// <exclude />
		/// <param name="provided">The first source.</param>
		/// <param name="required">The second source.</param>
		/// <returns>true if the first source provides everything a second one requires; false if it doesn't.</returns>
		public static bool Provides(this XmlFileListRegistryTree provided, XmlFileListRegistryTree required)
		{
			// Every bit set in required must also be set in provided. For example, provided 0110
			// and required 0100 give 0100, which is true; required 1100 also gives 0100, which is
			// false.
			return (provided & required) == required;
		}
		#endregion // RoutingEngine.Provides
	}
}
