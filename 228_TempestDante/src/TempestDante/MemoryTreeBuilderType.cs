/*
 * Keeps only the environments whose node filters accept a given node specification. Each
 * environment is paired with its NodeFilters, a NodeMatcher holding the specification tests each
 * pair, and the environments from the matching pairs are copied into an array.
 */
using System.Linq;
using NodeSpec = PRIRORA.DanteDotNet.Browsing.NodeSpecification;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante
{

    internal static class MemoryTreeBuilderType
    {
        //Filter a set of TempestDanteEnvironment down to those whose node filters accept the specified node
        public static System.Collections.Generic.IEnumerable<TempestDanteEnvironment> SearchDevice(this System.Collections.Generic.IEnumerable<TempestDanteEnvironment> environments,
                                                             NodeSpec specification)
        {
            // The matcher holds the specification so that Matches and MatchesNode can be passed to
            // LINQ as method groups.
            NodeMatcher matcher = new NodeMatcher();
            matcher.specification = specification;

            // ToArray runs the filtering now, so later changes to an environment's filters do not
            // alter the returned sequence.
            return environments.Select(CreateEnvironmentAndFilters)
                               .Where(matcher.Matches)
                               .Select(GetEnvironment)
                               .ToArray();
        }
        private static PaneEventArgsBuilderType<TempestDanteEnvironment,NodeFilterSpecification> CreateEnvironmentAndFilters(TempestDanteEnvironment environment)
        {
            return new PaneEventArgsBuilderType<TempestDanteEnvironment,NodeFilterSpecification>(environment, environment.NodeFilters);
        }
        private static TempestDanteEnvironment GetEnvironment(PaneEventArgsBuilderType<TempestDanteEnvironment,NodeFilterSpecification> tempestEnvAndNodeFilterSpec)
        {
            return tempestEnvAndNodeFilterSpec.environment;
        }

        private sealed class NodeMatcher
        {
            public bool Matches(PaneEventArgsBuilderType<TempestDanteEnvironment,NodeFilterSpecification> tempestEnvAndNodeFilterSpec)
            {
                // A missing filter set accepts every node. An empty Filters collection accepts
                // none, because Any on an empty sequence returns false.
                if (tempestEnvAndNodeFilterSpec.nodeFilters == null)
                    return true;

                return tempestEnvAndNodeFilterSpec.nodeFilters.Filters.Any(MatchesNode);
            }
            public bool MatchesNode(NodeFilter nodeFilter)
            {
                return nodeFilter.Predicate(specification);
            }

            public NodeSpec specification;
        }
    }

}
