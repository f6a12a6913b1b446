/*
 * Abstract base implementing IInhibitsUnrouting explicitly, where both members throw
 * NotSupportedException.
 */
using System;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine 
{
	abstract class ActionTypeBuilderType : IInhibitsUnrouting 
	{
		protected ActionTypeBuilderType()
		{	
		}
		/// <summary>
		/// Explicit implementation, so it can be reached only through an IInhibitsUnrouting
		/// reference.
		/// </summary>
		bool IInhibitsUnrouting.InhibitsUnmakingExistingRoute(Route parentName)
		{
			throw new NotSupportedException();
		}
		void IInhibitsUnrouting.HandleInhibitedUnmakingExistingRoute(Route parentName, IRoutingContext lastSyncObject)
		{
			throw new NotSupportedException();
		}
	}
}
