/*
 * Base for routing clients that take no action on route events: each route handler returns
 * Result.Ok without acting, a failed make is ignored, and subclasses supply only ClientID.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO.Registrable;

namespace PRIRORA.RoutingEngine
{
	internal abstract class PassiveRoutingClient : IRoutingClient
	{
		public abstract SolraLor.HostID ClientID { get; }

		protected PassiveRoutingClient()
		{
		}

		public Result HandleRouteMade(Route route)
		{
			return Result.Ok;
		}

		public Result HandleRouteUnmade(Route route)
		{
			return Result.Ok;
		}

		public Result HandleRouteInitialised(Route route)
		{
			return Result.Ok;
		}

		public Result HandleRouteAdjusted(Route route)
		{
			return Result.Ok;
		}

		public void HandleMakeRouteFailed(Route failedRoute, Result failureResult)
		{
		}
	}
}
