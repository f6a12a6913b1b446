/*
 * Holds the outcome of address checks and pairs source results with destination results.
 * CheckedAddress stores a resolved address together with its Result. CheckedAddressPair builds
 * pairs from a SourceAddressSet and a DestinationAddressSet in one of three ways, each based on
 * Zip, so surplus entries on the longer side are dropped. A pair then reports, from its two
 * results, whether it loads a route or replaces an existing one.
 */
#region Using

using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;

#endregion

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Represents a source and destination address pair.
	/// </summary>
	internal class CheckedAddress
	{
		/// <summary>
		/// Gets the address.
		/// </summary>
		public Address Address
		{
			get
			{
				return address;
			}
			set
			{
				address = value;
			}
		}
		private Address address;
		
		/// <summary>
		/// Gets the result of an operation apropos of this address.
		/// </summary>
		public PRIRORA.RoutingEngine.Result Result
		{
			get
			{
				return result;
			}
			set
			{
				result = value;
			}
		}
		private PRIRORA.RoutingEngine.Result result;

		public override string ToString()
		{
			// Produces text like "address [result]", using each value's own ToString.
			return new StringBuilder()
				.Append(Address)
				.Append(" [")
				.Append(Result)
				.Append("]").ToString();
		}
	}

	/// <exclude />
	internal class CheckedAddressPair
	{
		/// <summary>
		/// Each destination group is zipped against the whole flattened source list, so position i
		/// in a group pairs with flattened source i. With the one-element groups that
		/// CheckAddresses builds, every destination pairs with the first component source, and an
		/// empty source list yields no pairs.
		/// </summary>
		public static IEnumerable<CheckedAddressPair> FanOut(SourceAddressSet sources, DestinationAddressSet destinations)
		{
			return destinations.Addresses.SelectMany(
				group => group.Zip(sources.FlattenedAddresses, (dest, source) => new CheckedAddressPair
				{
					Source = source,
					Dest = dest,
				}));
		}

		/// <summary>
		/// Pairs source group i with destination group i, element by element. Both levels stop at
		/// the shorter side, and non-component addresses are kept.
		/// </summary>
		public static IEnumerable<CheckedAddressPair> PairGroups(SourceAddressSet sources, DestinationAddressSet destinations)
		{
			var sourceGroups = sources.Addresses;
			var destinationGroups = destinations.Addresses;
			return sourceGroups
				.Zip(destinationGroups, PairGroup)
				.SelectMany(pairs => pairs);
		}

		/// <summary>
		/// Example: three component sources and two component destinations give two pairs, and the
		/// third source stays unpaired. Non-component entries were removed before pairing.
		/// </summary>
		public static IEnumerable<CheckedAddressPair> PairFlattened(SourceAddressSet sources, DestinationAddressSet destinations)
		{
			var sourceAddresses = sources.FlattenedAddresses;
			var destinationAddresses = destinations.FlattenedAddresses;
			return sourceAddresses.Zip(destinationAddresses, (source, dest) => new CheckedAddressPair
			{
				Source = source,
				Dest = dest
			});
		}

		/// <summary>
		/// Callers of Pair get flattened pairing, so only component addresses on each side are
		/// matched, by position.
		/// </summary>
		public static IEnumerable<CheckedAddressPair> Pair(SourceAddressSet sources, DestinationAddressSet destinations)
		{
			return PairFlattened(sources, destinations);
		}
		
		public CheckedAddress Source
		{
			get
			{
				return source;
			}
			private set
			{
				source = value;
			}
		}
		
		private CheckedAddress source;
		private CheckedAddress dest;
		
		public CheckedAddress Dest
		{
			get
			{
				return dest;
			}
			private set
			{
				dest = value;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether filling the route described by this instance will result in a route table being loaded.
		/// </summary>
		public bool LoadsRoute
		{
			get
			{
				// A pair with either side missing never loads a route.
				if (Source == null || Dest == null)
					return false;
				
				// A destination that reports ReplacesExistingRoute still loads, as long as the
				// source checked Ok.
				return Source.Result == PRIRORA.RoutingEngine.Result.Ok && (Dest.Result == PRIRORA.RoutingEngine.Result.Ok || ReplacesExistingRoute);
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether queueing the given route replaces one or more existing entries.
		/// </summary>
		public bool ReplacesExistingRoute
		{
			get
			{
				// This is the Result that CheckSumming returns for a Specific owner with CanRoute
				// priority when the summing index is past the existing slots.
				return Dest != null && Dest.Result == PRIRORA.RoutingEngine.Result.ReplacesExistingRoute;
			}
		}

		private static IEnumerable<CheckedAddressPair> PairGroup(CheckedAddress[] sources, CheckedAddress[] destinations)
		{
			return sources.Zip(destinations, MakePair);
		}

		private static CheckedAddressPair MakePair(CheckedAddress source, CheckedAddress dest)
		{
			return new CheckedAddressPair
			{
				Source = source,
				Dest = dest
			};
		}
		
		public override string ToString()
		{
			return new StringBuilder()
				.Append("CheckedAddressPair ")
				.Append("[")
				.Append(Source)
				.Append("]")
				.Append("[")
				.Append(Dest)
				.Append("]")
				.ToString();
		}
	}
}
