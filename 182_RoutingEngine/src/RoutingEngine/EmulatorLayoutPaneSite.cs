/*
 * Lazily filters results down to those not equal to currentOptions, so an empty output means every
 * input equalled it.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
	public static class EmulatorLayoutPaneSite
	{
		public static IEnumerable<SymbolFactoryPaneSite> RebuildNode(this IEnumerable<SymbolFactoryPaneSite> results)
		{
			return results.Where(IsFailure);
		}

		private static bool IsFailure(SymbolFactoryPaneSite result)
		{
			return !(result == SymbolFactoryPaneSite.currentOptions);
		}
	}
}
