/*
 * Abstract base implementing IInhibitsRouting so that it never inhibits a prospective route.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;


namespace PRIRORA.RoutingEngine 
{
	abstract class MethodOptionsBuilderType : IInhibitsRouting
	{	
		protected MethodOptionsBuilderType()
		{	
		}

        bool IInhibitsRouting.InhibitsProspectiveRoute(Route parentName)
        {
            return false;
        }

        /// <summary>
        /// Public rather than explicit, so it can be called on the class directly, and it does
        /// nothing.
        /// </summary>
        public void HandleInhibitedRoute(Route route, IRoutingContext routingContext)
        {
        }
	}
}
