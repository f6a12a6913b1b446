using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    /// <summary>
    /// What the route database holds for a query's subjects.
    /// </summary>
    internal static class QuerySubjectsExtensions
    {
        /// <summary>
        /// The addresses routed to the subjects' domains, each once, in the order of their text,
        /// so that a routes query lists them in the same order on every run.
        /// </summary>
        public static IEnumerable<Address> GetOrderedAddresses(this QuerySubjects subjects)
        {
            return subjects.Addresses
                .SelectMany(address => RouteDatabase.Instance.GetRoutedAddresses(address) ?? new Address[0])
                .Distinct()
                .OrderBy(address => address.ToString());
        }
    }
}
