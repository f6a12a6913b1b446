/*
 * Abstract base for ISpecifiesRoutingBehaviour whose explicit GetRoutingBehaviour, reachable only
 * through the interface, throws NotSupportedException for any addresses.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	internal abstract class RoutingBehaviourSpecifierBase : ISpecifiesRoutingBehaviour
	{
		protected RoutingBehaviourSpecifierBase()
		{
		}

		RoutingBehaviour ISpecifiesRoutingBehaviour.GetRoutingBehaviour(Address source, Address destination)
		{
			throw new NotSupportedException();
		}
	}
}
