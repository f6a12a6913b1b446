/*
 * Extension methods on Route that relate its two ends to IO styles: one picks the route address a
 * query should look up, the other tests whether a domain's address matches the route.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;

namespace RoutingEngine.ClientServices
{
	static class NetworkTypeMemoryResolver
	{
		/// <summary>
		/// Source selects the route's destination and Destination its source; None gives
		/// FullyMasked, which callers treat as no target.
		/// </summary>
		public static Address ProcessIcon(
			this Route route,
			Query query)
			 =>
				query.Subjects.IOStyle switch
				{
					RoutingAssignerArgs.IoStyle.None => Address.FullyMasked,
					RoutingAssignerArgs.IoStyle.Source => route.Destination.Address,
					RoutingAssignerArgs.IoStyle.Destination => route.Source.Address,
					_ => throw new ArgumentOutOfRangeException(),
				};

        public static bool JoinDirectory(this Route route, Domain domain)
        {
            // The aliased address, when set, decides both the IO style and the comparison; here
            // the route end with the same style is used.
            Address queryAddress = domain.Aliasing;
            if (queryAddress == Domain.NoAlias)
                queryAddress = domain.Address;

            if (queryAddress.IOStyle == RoutingAssignerArgs.IoStyle.None)
                return false;

            Address routeAddress  =
                queryAddress.IOStyle switch
                {
                    RoutingAssignerArgs.IoStyle.Source => route.Source.Address,
                    RoutingAssignerArgs.IoStyle.Destination => route.Destination.Address,
                    _ => throw new ArgumentOutOfRangeException(),
                };

            return queryAddress.EqualsOrNests(routeAddress);
        }
    }
}
