using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    /// <summary>
    /// Interface that provides layer information to a query.
    /// </summary>
    public interface IProvidesResultsCache : IEnumerable<RoutingQueryResult>
    {
        /// <summary>
        /// Updates the query results that a newly made route passes through.
        /// </summary>
        /// <param name="route">The <see cref="Route"/> that was made.</param>
        /// <returns>The <see cref="RoutingQueryResult"/>s that are updated.</returns>
        IEnumerable<RoutingQueryResult> UpdateRoutedDomains(Route route);

        /// <summary>
        /// Updates the query results that an unmade route passed through.
        /// </summary>
        /// <param name="route">The <see cref="Route"/> that was unmade.</param>
        /// <returns>The <see cref="RoutingQueryResult"/>s that are updated.</returns>
        IEnumerable<RoutingQueryResult> UpdateUnroutedDomains(Route route);

        /// <summary>
        /// Updates the query results when a route is known to have the subject with the given name.
        /// </summary>
        /// <param name="route">The <see cref="Route"/> that may be updated.</param>
        /// <param name="subjectDomain">The <see cref="Domain"/> that contains the subject.</param>
        /// <returns>The set of <see cref="RoutingQueryResult"/>s for all the Routes that are updated.</returns>
        IEnumerable<RoutingQueryResult> UpdateResultsForSubjectRoute(Route route, Domain subjectDomain);

        /// <summary>
        /// Updates the query results when a route is know to NOT have the subject with the given name.
        /// </summary>
        /// <param name="route">The <see cref="Route"/> that may be updated.</param>
        /// <param name="subjectDomain">The <see cref="Domain"/> that contains the subject.</param>
        /// <returns>The set of <see cref="RoutingQueryResult"/>s for all the Routes that are updated.</returns>
        IEnumerable<RoutingQueryResult> UpdateResultsForNonSubjectRoute(Route route, Domain subjectDomain);

        /// <summary>
        /// Updates the query results when the subject becomes no longer routed to a given Route.
        /// </summary>
        /// <param name="route">The <see cref="Route"/> that no longer has the subject.</param>
        /// <param name="subjectDomain">The <see cref="Domain"/> that contains the subject.</param>
        /// <returns>The set of <see cref="RoutingQueryResult"/>s for all the Routes that are updated.</returns>
        IEnumerable<RoutingQueryResult> UpdateDomainsUnroutedFromSubject(Route route, Domain subjectDomain);

        /// <summary>
        /// Updates the query results when a subject is no longer expected to be routed to a given Route.
        /// </summary>
        /// <param name="route">The <see cref="Route"/> that no longer expects the subject.</param>
        /// <param name="subjectDomain">The <see cref="Domain"/> that contains the subject.</param>
        /// <returns>The set of <see cref="RoutingQueryResult"/>s for all the Routes that are updated.</returns>
        IEnumerable<RoutingQueryResult> UpdateDomainsUnroutedFromNonSubject(Route route, Domain subjectDomain);
    }
}
