/*
 * Abstract IInhibitsUnrouting base whose explicit members both throw NotSupportedException, so it
 * satisfies the interface type only and must not be asked about inhibiting unrouting.
 */
#region Using directives

using System;

using PRIRORA.RoutingEngine;

using IInhibitsUnrouting = PRIRORA.RoutingEngine.IInhibitsUnrouting;

#endregion

namespace PRIRORA.RoutingEngine
{
	internal abstract class VectorSetActivityService : IInhibitsUnrouting
	{
		#region Constructors

		protected VectorSetActivityService()
		{
		}

		#endregion

		bool IInhibitsUnrouting.InhibitsUnmakingExistingRoute(Route route)
		{
			throw new NotSupportedException();
		}

		void IInhibitsUnrouting.HandleInhibitedUnmakingExistingRoute(Route route, IRoutingContext context)
		{
			throw new NotSupportedException();
		}
	}
}
