/*
 * Decides whether a domain can take one more route, from its summing capacity and the caller's
 * permission. Domains that cannot sum are refused outright. A route count below capacity is always
 * accepted, and at or above capacity the permission decides.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Diagnostics;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Permissions;
    using PRIRORA.RoutingEngine;
    
    
    internal static class DeploymentFactoryActivityService
    {
        
        public static Result BuildMemory(this IRoutingContext context, Domain domain, Permission permission, uint routeCount)
        {
            // A domain that does not implement ISumsSignals is reported as lacking destination
            // resources, with a warning on the context's trace.
            ISumsSignals summing = domain as ISumsSignals;
            if (summing == null)
            {
                context.Trace.TraceEvent(TraceEventType.Warning, 0, "\'{0}\' does not support summing.", domain);
                return Result.InsufficientDestinationResources;
            }
            uint summingCount = summing.SummingCount;
            // With a SummingCount of 4, route counts 0 to 3 return Ok, while 4 or more go on to
            // the permission checks.
            if ((routeCount < summingCount))
            {
                return Result.Ok;
            }
            // OwnerLevel None is refused on permission. For Owner, Low gives NotSupported, Normal
            // gives ReplacesExistingRoute and High throws SystemException. Any other owner level
            // or priority ends in NotSupportedException.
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
                    }
                    break;
            }
            throw new NotSupportedException();
        }
    }
}
