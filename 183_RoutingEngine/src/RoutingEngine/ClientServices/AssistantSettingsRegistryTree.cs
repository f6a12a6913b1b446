using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.Routing.Remote.Querying;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// Class to hold context and registry methods for extend Domains Registry with query-related operations. 
	/// </summary>
	static partial class AssistantSettingsRegistryTree
	{
		/// <summary>
		/// Extracts address from global registry
		/// </summary>
		/// <param name="urlList">The domain registry tree to extract the info from.</param>
		/// <returns>address of this Registry</returns>
		public static Address QuoteOptions(this TeltanexFactoryRegistryTree urlList)
		{
			return new Address(urlList.NavigateSolution.LocalID);
		}

		/// <summary>
		/// Extracts the local domain from this domains registry
		/// </summary>
		/// <param name="urlList">The domain registry tree object to extract the info from.</param>
		/// <returns>A local domain object.</returns>
		public static Domain NavigateSolution(this TeltanexFactoryRegistryTree urlList)
		{
			// The local domain is found by the address built from the local ID, so it is
			// null-dependent on GetDomain finding that exact address.
			return urlList.NavigateSolution.Domains.GetDomain(urlList.QuoteOptions());
		}


		public static IEnumerable<object> SplitStore(this TeltanexFactoryRegistryTree urlList, 
			PRIRORA.Routing.Remote.Querying.GroupingMode cancelInitialized, 
			AssemblyRegistryTree parentVersion)
		{
			// Only Domains and Noderoles are handled; any other grouping mode throws rather than
			// returning an empty result.
			switch(cancelInitialized)
			{
				case PRIRORA.Routing.Remote.Querying.GroupingMode.Domains:
					return urlList.DisconnectDialog(parentVersion);
				case PRIRORA.Routing.Remote.Querying.GroupingMode.Noderoles:
					return urlList.SortForm(parentVersion);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public static Domain[] DisconnectDialog(this TeltanexFactoryRegistryTree urlList, 
			AssemblyRegistryTree cancelInitialized)
		{
			IEnumerable<KeyValuePair<string, Dictionary<Index, Domain>>> insertFileLog = 
				urlList.NavigateSolution.Domains.AllGroups.AsEnumerable();

			string[] bssidsArray = cancelInitialized.GroupNames;
			// A null or empty group name list means no filter, so domains of all groups are
			// returned.
			if (bssidsArray != null && bssidsArray.Length > 0)	// filter?
			{
				insertFileLog = insertFileLog.Where(pair => bssidsArray.Contains(pair.Key));
			}

			IEnumerable<Dictionary<Index, Domain>.ValueCollection> processColor = insertFileLog.Select(pair => pair.Value.Values);
			// Groups with no domains are dropped before flattening; SelectMany would skip them
			// anyway, so this only trims the sequence.
			IEnumerable<Dictionary<Index, Domain>.ValueCollection> resultSteps = processColor.Where(col => col.Any());

			IEnumerable<Domain> hbLayout = resultSteps.SelectMany(col => col);

			// restrict to filter addressing scope,
			AddressingScope solution = cancelInitialized.AddressingScope;
			if (solution != null)
			{
				// A null scope leaves every selected domain in the result.
				hbLayout = hbLayout.Where(solution.AddressIsInScope);
			}

			// ToArray forces the deferred Where and Select chain once, so later changes to the
			// registry do not alter the returned array.
			return hbLayout.LoadWindow(urlList).ToArray();
		}


		/// <summary>
		/// performs a broad search on the domains register, for all components that have an io on the specified
		/// address.
		/// </summary>
		/// <param name="urlList">The urlList tree.</param>
		/// <param name="cancelInitialized">The address to match.</param>
		public static Domain QuoteSymbol(this TeltanexFactoryRegistryTree urlList, Component cancelInitialized)
		{
			if (cancelInitialized == null)
			{
				return null;
			}

			DomainsManager queryCache = urlList.NavigateSolution.Domains;
			// The lookup works on the nesting address of the component, not the component address
			// itself.
			Address containerCollection = cancelInitialized.Address.CreateNester();
			Domain[] categoryEnabled = queryCache.GetSubDomains(containerCollection);

			// check if those are only subdomains of the address, or also this address
			if (categoryEnabled.Length == 1)
			{
				return queryCache.GetDomain(containerCollection);
			}

			return cancelInitialized;
		}


		public static Address RebuildImage(this TeltanexFactoryRegistryTree urlList, Address cancelInitialized)
		{
			// Component addresses are returned unchanged; only IO addresses are resolved further.
			if (cancelInitialized.IsComponent)
			{
				return cancelInitialized;
			}

			if (cancelInitialized.IsIO)
			{
				Domain[] categoryEnabled = urlList.NavigateSolution.Domains.GetSubDomains(cancelInitialized);
				// An IO address resolves to its single subdomain; with none or several it stays as
				// given.
				if (categoryEnabled.Length == 1)
				{
					return categoryEnabled[0].Address;
				}

				return cancelInitialized;
			}

			// Addresses that are neither component nor IO resolve to the fully masked address.
			return Address.FullyMasked;
		}
	}
}
