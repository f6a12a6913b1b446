using System.Linq;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Extension methods for collections of operation statuses.
	/// </summary>
	public static class NetworkResolverAspectToken
	{
		/// <summary>
		/// Returns the statuses of <paramref name="statuses"/> that are not OK.
		/// </summary>
		/// <param name="statuses">A collection of statuses to filter.</param>
		/// <returns>The statuses that are not OK.</returns>
		public static System.Collections.Generic.IEnumerable<PackageSetAspectToken> AttachFile(this System.Collections.Generic.IEnumerable<PackageSetAspectToken> statuses)
		{
			// Deferred, so the filter runs each time the result is enumerated; an empty input
			// gives an empty result.
			return statuses.Where(status => status != PackageSetAspectToken.syncObjectSet);
		}
	}
}
