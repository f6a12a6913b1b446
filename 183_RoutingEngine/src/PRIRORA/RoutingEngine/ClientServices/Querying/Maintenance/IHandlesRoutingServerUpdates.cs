/*
 * Interface, extending IHandlesUpdates, that receives batches of routes made and routes unmade.
 */
using System.Collections.Generic;

namespace PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance
{
	public interface IHandlesRoutingServerUpdates : IHandlesUpdates
	{
		void HandleRoutesMade(List<Route> routeData);
		void HandleRoutesUnmade(List<Route> routeData);
	}
}
