/*
 * Extension that filters a result sequence, keeping only results other than Result.Ok.
 */
using PRIRORA.RoutingEngine;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
	public static class ActionListRegistryTree
	{
		public static IEnumerable<Result> TestStream(this IEnumerable<Result> results)
		{
			return results.Where(result => result != Result.Ok);
		}
	}
}
