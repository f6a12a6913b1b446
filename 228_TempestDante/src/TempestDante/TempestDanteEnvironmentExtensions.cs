/*
 * Keeps only the environments that accept a node: one without node filters accepts every node,
 * otherwise at least one filter predicate must return true, and the result is an array.
 */
using SolteRen.Browsing;
using PRIRORA.TempestDante;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante
{
	internal static class TempestDanteEnvironmentExtensions
	{
		public static IEnumerable<TempestDanteEnvironment> WhereNodeMatches(this IEnumerable<TempestDanteEnvironment> environments, NetworkNode nodeSpecification)
		{
			return environments
				.Select(env => new { environment = env, nodeFilters = env.NodeFilters })
				.Where(results => results.nodeFilters == null || results.nodeFilters.Filters.Any(f => f.Predicate(nodeSpecification)))
				.Select(results => results.environment)
				.ToArray();
		}
	}
}
