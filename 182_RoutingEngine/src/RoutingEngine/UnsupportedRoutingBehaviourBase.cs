/*
 * Base for behaviour providers whose routing behaviour lookup is not supported.
 */
using System;

namespace PRIRORA.RoutingEngine
{
	abstract class UnsupportedRoutingBehaviourBase : PRIRORA.RoutingEngine.ISpecifiesRoutingBehaviour
	{
		protected UnsupportedRoutingBehaviourBase() {
		}
		/// <summary>
		/// This explicit interface member can be reached only through the interface, and it throws
		/// NotSupportedException for every source and destination.
		/// </summary>
		PRIRORA.RoutingEngine.RoutingBehaviour PRIRORA.RoutingEngine.ISpecifiesRoutingBehaviour.GetRoutingBehaviour(PRIRORA.SolraLor.Address source, PRIRORA.SolraLor.Address destination)
		{
			throw new NotSupportedException();
		}
	}
}
