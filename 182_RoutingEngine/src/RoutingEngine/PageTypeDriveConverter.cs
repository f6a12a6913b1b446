using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Keeps track of which addresses are linked to one another by the routes in use, so that each address
	/// can be checked for the addresses it is connected to.
	/// </summary>
	internal sealed class PageTypeDriveConverter
	{
		/// <summary>
		/// Each address maps to the set of its peers, and links are stored in both directions.
		/// </summary>
		private readonly Dictionary<Address, HashSet<Address>>	linkedAddresses;

		/// <summary>
		/// Number of times each directed link has been added and not yet removed.
		/// </summary>
		private readonly Dictionary<Tuple<Address, Address>, int>	linkCounts;

		/// <summary>
		/// Constructor
		/// </summary>
		public PageTypeDriveConverter()
		{
			linkedAddresses = new Dictionary<Address, HashSet<Address>>();
			linkCounts = new Dictionary<Tuple<Address, Address>, int>();
		}

		/// <summary>
		/// Returns the collection of addresses linked to the given address.
		/// </summary>
		/// <param name="address">The address to look up</param>
		/// <returns>The linked addresses, or null if the address is not known</returns>
		public Address[] AddCommand(Address address)
		{
			// An unknown address returns null rather than an empty array.
			HashSet<Address> components = DictionaryHelperFunctions.TryGetValueOrDefault(this.linkedAddresses, address, null);

			return components?.ToArray();
		}

		public bool CheckComponent(Address address)
		{
			HashSet<Address> components = DictionaryHelperFunctions.TryGetValueOrDefault(this.linkedAddresses, address, null);

			return components != null && components.Count != 0;
		}
		
		/// <summary>
		/// Returns the number of items.
		/// </summary>
		/// <param name="address">The address to look up</param>
		/// <returns>The number of addresses linked to the given address</returns>
		public uint CleanAspect(Address address)
		{
			HashSet<Address> components = DictionaryHelperFunctions.TryGetValueOrDefault(this.linkedAddresses, address, null);

			// An unknown address counts as zero links.
			return (uint)(components != null ? components.Count : 0);
		}

		/// <summary>
		/// Adds the source and destination of the route to the collection of addresses.
		/// </summary>
		/// <param name="route">The route whose addresses are added</param>
		public void SortVector(Route route)
		{
			// The link is added from both ends so that either endpoint can be looked up; the sets
			// ignore duplicates.
			AddLink(route.Source.Address, route.Destination.Address);
			AddLink(route.Destination.Address, route.Source.Address);
		}

		/// <summary>
		/// Removes the given addresses from the address lookup.
		/// </summary>
		/// <param name="route">The route whose addresses are removed</param>
		public void DisposeGroup(Route route)
		{
			// Links are counted, so if two routes share the same endpoints, removing one route
			// keeps the link for the other.
			RemoveLink(route.Source.Address, route.Destination.Address);
			RemoveLink(route.Destination.Address, route.Source.Address);
		}

		private void AddLink(Address address, Address linkedAddress)
		{
			var key = Tuple.Create(address, linkedAddress);
			this.linkCounts.TryGetValue(key, out int count);
			this.linkCounts[key] = count + 1;
			if (!this.linkedAddresses.TryGetValue(address, out var _))
				this.linkedAddresses[address] = new HashSet<Address> { linkedAddress };
			else
			{
				HashSet<Address>	components = this.linkedAddresses[address];
				components.Add(linkedAddress);
			}
		}

		private void RemoveLink(Address address, Address linkedAddress)
		{
			if (!this.linkedAddresses.TryGetValue(address, out var _))
				return;

			var key = Tuple.Create(address, linkedAddress);
			if (this.linkCounts.TryGetValue(key, out int count) && count > 1)
			{
				this.linkCounts[key] = count - 1;
				return;
			}
			this.linkCounts.Remove(key);

			HashSet<Address> components = this.linkedAddresses[address];
			components.Remove(linkedAddress);

			// An address whose set becomes empty is dropped, so an address is present only while
			// it has links.
			if (components.Count == 0)
				this.linkedAddresses.Remove(address);
		}
	}
}
