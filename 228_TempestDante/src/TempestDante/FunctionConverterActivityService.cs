/*
 * Filters environments down to those whose node filters accept a given node specification. Each
 * environment is paired with its NodeFilters. An environment whose filters are null is always
 * kept; otherwise at least one filter predicate must match, so an empty filter list excludes the
 * environment. ToArray runs the query immediately.
 */
namespace PRIRORA.TempestDante
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.TempestDante;

    internal static class FunctionConverterActivityService
    {
        public static IEnumerable<TempestDanteEnvironment> BuildMemory(
            this IEnumerable<TempestDanteEnvironment> environments, NodeSpecification nodeSpecification)
        {
            return (from environmentFilter
                    in
                    environments.Select(
                        environment =>
                            new PathConverterActivityService<TempestDanteEnvironment, NodeFilterSpecification>(
                                environment, environment.NodeFilters))
                where
                    environmentFilter.nodeFilters == null ||
                    environmentFilter.nodeFilters.Filters.Any(filter => filter.Predicate(nodeSpecification))
                select environmentFilter.environment).ToArray();
        }
    }
}
