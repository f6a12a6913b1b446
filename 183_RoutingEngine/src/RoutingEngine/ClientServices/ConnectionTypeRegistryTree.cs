/*
 * Extension helpers that look up routes and domains through the services object. Routes are
 * fetched from one store, and a route's peer addresses are picked by the address's I/O style.
 * Domain helpers find the domain for an address, following aliases or nesting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Io=PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using Routing=PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes;

namespace RoutingEngine.ClientServices
{
	public static class ConnectionTypeRegistryTree
	{
		/// <summary>
		/// For a source address this returns the destinations of its routes, and for a destination
		/// address the sources. Any other style gives an empty sequence. The projection is lazy.
		/// </summary>
		public static IEnumerable<Io.Address> DetachBookmark(this TeltanexFactoryRegistryTree services, Io.Address address)
		{
			Func<Routing.Route, Io.Address> addressSelector;
			switch(address.IOStyle)
			{
				case RoutingAssignerArgs.IoStyle.Source:
					addressSelector=GetDestinationAddress;
					break;

				case RoutingAssignerArgs.IoStyle.Destination:
					addressSelector=GetSourceAddress;
					break;

				default:
					return Enumerable.Empty<Io.Address>();
			}
			// The lookup itself uses Undefined style, and the address's own style only chooses
			// which end of each route is returned.
			return services.SortForm.DeleteStubAndTestStream(address, RoutingAssignerArgs.IoStyle.Undefined).Select(addressSelector);
		}
		
		public static IEnumerable<Routing.Route> JoinAspect(this TeltanexFactoryRegistryTree services, Io.Domains.Domain domain, RoutingAssignerArgs.IoStyle ioStyle)
		{
			return services.SortForm.DeleteStubAndTestStream(domain.Address, ioStyle);
		}
		

		#region Io

		/// <summary>
		/// Returns FullyMasked when no domain holds the address. A domain's alias is used in place
		/// of the address unless it equals NoAlias.
		/// </summary>
		public static Io.Address UnregisterEditor(this TeltanexFactoryRegistryTree services, Io.Address address)
		{
			var locus=services.NavigateSolution.Domains.GetDomain(address);
			if(locus==null)
				return Io.Address.FullyMasked;
			var orgAddressOrAlias=locus.Aliasing;
			var orgAddress=orgAddressOrAlias!=Io.Domains.Domain.NoAlias ? orgAddressOrAlias : address;
			var result=AssistantSettingsRegistryTree.RebuildImage(services, orgAddress);
			return result;
		}

		/// <summary>
		/// An I/O address is looked up directly. Otherwise its nester is looked up, and the origin
		/// address is laid over the given address to find the domain. If the nester is missing, the
		/// result is null.
		/// </summary>
		public static Io.Domains.Domain InsertPane(this Io.Domains.DomainsManager domains, Io.Address address)
		{
			if(address.IsIO)
				return domains.AffinityRegistry.Lookup(address);

			var origin=domains.AffinityRegistry.Lookup(address.CreateNester());
			if(null==origin)
				return null;
			return domains.GetDomain(origin.Address.SuperimposeOn(address));
		}

		private static Io.Address GetDestinationAddress(Routing.Route route){ return route.Destination.Address; }
		private static Io.Address GetSourceAddress(Routing.Route route){ return route.Source.Address; }
		#endregion // Io
	}
}
