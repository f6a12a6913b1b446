namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Diagnostics;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Permissions;
    using PRIRORA.RoutingEngine;

    /// <summary>
    /// Extension methods for <see cref="IRoutingContext"/>.
    /// </summary>
    internal static class RoutingContextExtensions
    {
        /// <summary>
        /// Checks whether a destination <see cref="Domain"/> can accept another route.
        /// </summary>
        /// <param name="context">The <see cref="IRoutingContext"/>.</param>
        /// <param name="domain">The destination domain.</param>
        /// <param name="permission">The client's <see cref="Permission"/> on the domain.</param>
        /// <param name="routeCount">The number of routes already involving the domain.</param>
        /// <returns>The routing operation result.</returns>
        public static Result CheckSummingCapacity(this IRoutingContext context, Domain domain, Permission permission, uint routeCount)
        {
            // A domain that cannot sum signals is treated as out of resources, not as forbidden.
            var summing = domain as ISumsSignals;
            if (summing is null)
            {
                context.Trace.TraceEvent(
                    TraceEventType.Warning, 0, "'{0}' does not support summing.", domain);
                return Result.InsufficientDestinationResources;
            }

            // The check is strict, so capacity is full once routeCount equals SummingCount. For
            // example, with a SummingCount of 1 and 1 existing route, the route falls through to
            // the permission check.
            if (routeCount < summing.SummingCount)
            {
                return Result.Ok;
            }

            // Once capacity is full, the result depends on the client's ownership. An owner at
            // normal priority may replace an existing route, while an owner at low priority
            // cannot.
            switch (permission.OwnerLevel)
            {
                case OwnerLevel.None:
                    return Result.InsufficientDestinationPermission;

                case OwnerLevel.Owner:
                    switch (permission.Priority)
                    {
                        case Priority.Low:
                            return Result.NotSupported;

                        case Priority.Normal:
                            return Result.ReplacesExistingRoute;

                        case Priority.High:
                            throw new SystemException();

                        default:
                            throw new NotSupportedException();
                    }

                default:
                    throw new NotSupportedException();
            }
        }
    }
}
