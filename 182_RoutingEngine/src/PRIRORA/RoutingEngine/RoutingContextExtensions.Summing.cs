/*
 * Decides whether a destination domain can take one more summed route. It is an extension on the
 * routing context so that the context's trace is available for reporting.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Diagnostics;

    using SolraLor;
    using SolraLor.Domains;
    using SolraLor.Permissions;

    static partial class RoutingContextExtensions
    {
        public static Result CheckSummingCapacity(this IRoutingContext context, Domain domain, Permission permission, uint routeCount)
        {
            var summing = domain as ISumsSignals;
            // A domain that does not implement ISumsSignals counts as lacking resources, not as
            // lacking permission.
            if (null == summing)
            {
                context.Trace.TraceEvent(TraceEventType.Warning, 0, "'{0}' does not support summing.", domain);
                return Result.InsufficientDestinationResources;
            }
            var summingCount = summing.SummingCount;
            // For example, with SummingCount 2, a route count of 1 returns Ok; a route count of 2
            // or more falls through to the owner-level rules below.
            if (routeCount < summingCount)
            {
                return Result.Ok;
            }
            switch (permission.OwnerLevel)
            {
                // A guest can never go past capacity.
                case OwnerLevel.Guest:
                    return Result.InsufficientDestinationPermission;
                case OwnerLevel.Owner:
                    switch (permission.Priority)
                    {
                        // An owner with default priority at full capacity gets NotSupported, which
                        // ValidatedAddressPair.IsRoutable does not count as routable.
                        case Priority.Default:
                            return Result.NotSupported;
                        // An owner with Override priority gets ReplacesExistingRoute, which
                        // ValidatedAddressPair.IsRoutable still counts as routable.
                        case Priority.Override:
                            return Result.ReplacesExistingRoute;
                        // Any priority other than Default or Override throws, as does any owner
                        // level other than Guest or Owner below.
                        default:
                            throw new NotSupportedException();
                    }
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
