#region Using Directives

using System.Collections.Generic;
using System.Linq;

using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante;

#endregion

namespace PRIRORA.TempestDante
{
    internal static class HandlingExtensions
    {

        /// <summary>
        /// Return each <see cref="TempestDanteEnvironment">environment</see> in the provided
        /// <see cref="IEnumerable{T}">collection</see> of <see cref="TempestDanteEnvironment">environments</see> that has no
        /// configured <see cref="NodeFilter">NodeFilters</see>, or at least one configured <see cref="NodeFilter">NodeFilter</see>
        /// whose <see cref="NodeFilter.Predicate" /> returns <c>true</c> when passed the
        /// provided <see cref="NodeSpecification">node</see> parameter.
        /// </summary>
        /// <param name="environments">The environments to choose from.</param>
        /// <param name="node">The browsed node the environments are tested against.</param>
        /// <returns>
        /// An enumerable collection of <see cref="TempestDanteEnvironment">environments</see>.
        /// </returns>
        public static IEnumerable<TempestDanteEnvironment> WhereNodeFiltersAccept( this IEnumerable<TempestDanteEnvironment> environments, NodeSpecification node )
        {
            // A null NodeFilters accepts every node, but a set with an empty Filters list accepts
            // none.
            return environments.Select( tdEnv => new { environment = tdEnv, nodeFilters = tdEnv.NodeFilters } )
                               .Where( tdEnvNf => tdEnvNf.nodeFilters == null || tdEnvNf.nodeFilters.Filters.Any( nf => nf.Predicate( node ) ) )
                               .Select( tdEnvNf => tdEnvNf.environment ).ToArray();
        }
    }
}
