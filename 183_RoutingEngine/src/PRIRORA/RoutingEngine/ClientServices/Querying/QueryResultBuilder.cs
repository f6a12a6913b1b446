using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    /// <summary>
    /// Builds the result a query gives for a domain and marks it against the query's subjects:
    /// whether it can be routed with them, is routed with them, and is routed at all. The
    /// routing state is read from the route database.
    /// </summary>
    internal static class QueryResultBuilder
    {
        public static RoutingQueryResult BuildDomainResult(Domain domain, List<RoutingQueryResult> nestedResults)
        {
            return new RoutingQueryResult
            {
                AddressString = domain.Address.ToString(),
                DisplayName = domain.Name,
                Label = domain.Name,
                IoStyle = domain.Address.IOStyle,
                IsOnline = domain.Address.IsHostOnline(),
                IsHidden = false,
                Arrangement = domain.Arrangement,
                Nested = nestedResults
            };
        }

        /// <summary>
        /// A domain is routable with the subjects when it is an I/O or a component of the other
        /// style (a destination for source subjects and the other way round); it is routed with
        /// them when one of the subjects' domains, or a domain inside one, is routed to it.
        /// </summary>
        public static void ApplySubjectRouting(RoutingQueryResult result, Domain domain, QuerySubjects subjects)
        {
            Address address = domain.Address;
            Address[] routedAddresses = RouteDatabase.Instance.GetRoutedAddresses(address) ?? new Address[0];

            result.AnyIsRouted = routedAddresses.Length > 0;
            result.SubjectIsRoutable = (address.IsIO || address.IsComponent)
                                       && subjects.IOStyle != IoStyle.None
                                       && address.IOStyle != IoStyle.None
                                       && (address.IOStyle & subjects.IOStyle) == 0;
            result.SubjectIsRouted = routedAddresses.Any(routed => subjects.Addresses.Any(subject => subject.EqualsOrNests(routed)));
        }
    }
}
