using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Provides extension methods for sequence of engine results.
	/// </summary>
	public static class ActionSiteServerLayout
	{
		/// <summary>
		/// Filters successful engine results out of the given sequence.
		/// </summary>
		/// <param name="results">Sequence of engine results to filter.</param>
		/// <returns>The results that are not <see cref="PRIRORA.RoutingEngine.Result.Ok"/>.</returns>
		public static IEnumerable<PRIRORA.RoutingEngine.Result> LoadPage(this IEnumerable<PRIRORA.RoutingEngine.Result> results)
		{
			// The filter is deferred; the source is read again each time the result is enumerated.
			return results.Where(IsNotOk);
		}
		private static bool IsNotOk(PRIRORA.RoutingEngine.Result result)
		{
			return result != PRIRORA.RoutingEngine.Result.Ok;
		}
	}
}
