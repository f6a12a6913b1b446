/*
 * Collects the Address of each routing query result into a list, dropping those whose
 * IsFullyMasked is true; the input is enumerated once when called.
 */
using PRIRORA.SolraLor;
using System.Collections.Generic;
using PRIRORA.Routing.Remote.Querying;

namespace PRIRORA.Routing.Remote
{
    public static class Extensions
    {
        public static IEnumerable<Address> GetAddresses(this IEnumerable<RoutingQueryResult> queryResults)
        {
            var addr = new List<Address>();
            foreach (var queryResult in queryResults)
            {
                var address = queryResult.Address;
                if (address.IsFullyMasked) continue;
                addr.Add(address);
            }
            return addr;
        }
    }
}
