using System;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Provides extensions to <see cref="IRoutingContext"/>.
	/// </summary>
	internal static class AddinFactoryConditionSet
	{
		/// <summary>
		/// Checks whether an existing route can be replaced, or if one can
		/// be added because the destination domain has sufficient summing
		/// capabilities.
		/// </summary>
		/// <param name="context">
		/// The routing context.
		/// </param>
		/// <param name="destination">
		/// The destination domain.
		/// </param>
		/// <param name="destinationPermission">
		/// The destination permission instance.
		/// </param>
		/// <param name="routeCount">
		/// The number of routes already attached to the destination domain.
		/// </param>
		/// <returns>
		/// A result. If the return value is <see cref="Result.Ok"/> it represents
		/// succes, i.e. the route should be added, otherwise it fails, i.e. the
		/// route may not be added.
		/// </returns>
		public static Result CheckSummingCapacity(
			this IRoutingContext context,
			Domain destination,
			Permission destinationPermission,
			uint routeCount)
		{
			// A destination that cannot sum signals is refused outright, whatever the route count
			// or permission.
			var destinationSupportingSumming = destination as ISumsSignals;
			if (destinationSupportingSumming == null)
			{
				context.Trace.TraceEvent(
					TraceEventType.Warning,
					0,
					"'{0}' does not support summing.",
					destination);

				return Result.InsufficientDestinationResources;
			}

			var maxSummingCountForDestination = destinationSupportingSumming.SummingCount;

			// While the route count is below the summing count, the new route is added alongside
			// the others. For example, with 3 routes and a summing count of 4 the result is Ok,
			// but with 4 routes the permission rules below decide.
			if (routeCount < maxSummingCountForDestination)
			{
				return Result.Ok;
			}

			// At full capacity, a client-owned destination refuses the route, while a router-owned
			// destination may replace a low-priority route.
			switch (destinationPermission.OwnerLevel)
			{
				case OwnerLevel.Client:
					return Result.InsufficientDestinationPermission;
				case OwnerLevel.Router:
				{
					switch (destinationPermission.Priority)
					{
						case Priority.None:
							return Result.NotSupported;
						case Priority.Low:
							return Result.ReplacesExistingRoute;
						case Priority.High:
							throw new SystemException();
						default:
							throw new NotSupportedException();
					}
				}
				default:
					throw new NotSupportedException();
			}
		}
	}
}
