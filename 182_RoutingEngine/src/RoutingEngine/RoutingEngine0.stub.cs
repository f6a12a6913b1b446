/*
 * Abstract base for IInhibitsUnrouting whose two members are implemented explicitly, so they are
 * reachable only through the interface, and each throws NotSupportedException.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	internal abstract class UnroutingInhibitorBase : IInhibitsUnrouting
	{
		protected UnroutingInhibitorBase()
		{
		}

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
