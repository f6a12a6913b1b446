/*
 * Abstract IRoutingClient base whose handlers accept every route event with Result.Ok and ignore
 * failed makes, so a subclass only has to supply ClientId.
 */
#region Using directives


using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

using IRoutingClient = PRIRORA.RoutingEngine.IRoutingClient;

#endregion

namespace PRIRORA.RoutingEngine
{
	internal abstract class ProcessServiceActivityService : IRoutingClient
	{
		#region Constructors

		protected ProcessServiceActivityService()
		{
		}

		#endregion

		#region Interface implementations : IRoutingClient

		public abstract HostID ClientId { get; }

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

		/// <summary>
		/// The failed route and its result are dropped; nothing is logged or rethrown.
		/// </summary>
		public void HandleMakeRouteFailed(Route failedRoute, Result failureResult)
		{
		}
		#endregion
	}
}
