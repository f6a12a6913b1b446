/*
 * Abstract base whose explicit ISpecifiesRoutingBehaviour implementation throws
 * NotSupportedException, so asking it for a routing behaviour always fails.
 */
using System;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine 
{
	abstract class NodeTableBuilderType : ISpecifiesRoutingBehaviour 
	{
		protected NodeTableBuilderType()
		{	
		}
		
		RoutingBehaviour ISpecifiesRoutingBehaviour.GetRoutingBehaviour(Address parentName, Address lastSyncObject)
		{
			throw new NotSupportedException();
		}
		
	}
}
