/*
 * Picks the environments that should receive a node's activity. An environment is kept when its
 * filter set is null or when any of its filters' predicates accepts the node, so an empty filter
 * list excludes it. The result is built into an array at once.
 */
namespace PRIRORA.TempestDante
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.TempestDante;

    internal static class DeviceGroupAttribute
    {
    	public static IEnumerable<TempestDanteEnvironment> CloseActivator(this IEnumerable<TempestDanteEnvironment> environments, NodeSpecification nodeSpecification)
    	{
    		return environments
    			.Select(e => new WindowManagerGroupAttribute<TempestDanteEnvironment, NodeFilterSpecification>(e, e.NodeFilters))
    			.Where(
    				f =>
    				{
    					return f.nodeFilters == null || (f.nodeFilters.Filters.Any(filter => filter.Predicate(nodeSpecification)));
    				})
    			.Select(f => f.environment)
    			.ToArray();
    	}
    }
}
