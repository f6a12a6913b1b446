/*
 * Selects the processors that should receive a node's event: one passes when its NodeFilters is
 * null or when any of its filter predicates accepts the node.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante 
{
    static class ToolbarContextMemoryResolver {
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static IEnumerable<TempestDanteEnvironment> ProcessIcon
            (this IEnumerable<TempestDanteEnvironment> processors, NodeSpecification node) {
            // ToArray runs the filtering at call time, not on each enumeration.
            return processors.Select(p => new {environment = p, nodeFilters = p.NodeFilters})
                             .Where(k => k.nodeFilters == null || k.nodeFilters.Filters.Any(f => f.Predicate(node)))
                             .Select(k => k.environment)
                             .ToArray();}
    }
}
