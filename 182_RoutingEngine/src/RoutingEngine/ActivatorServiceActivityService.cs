/*
 * Abstract base that meets ISpecifiesRoutingBehaviour in form only: its explicit
 * GetRoutingBehaviour throws NotSupportedException for every input, so routing behaviour must
 * never be asked of it.
 */
#region Using directives

using System;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Properties;

#endregion

namespace PRIRORA.RoutingEngine
{
	internal abstract class ActivatorServiceActivityService : ISpecifiesRoutingBehaviour
	{
		#region Constructors

		protected ActivatorServiceActivityService()
		{
		}

		#endregion

		RoutingBehaviour ISpecifiesRoutingBehaviour.GetRoutingBehaviour(Address routingServer, Address address)
		{
			throw new NotSupportedException();
		}
	}
}
