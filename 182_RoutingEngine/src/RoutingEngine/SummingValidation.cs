/*
 * Router extension that decides whether a destination can take another summed source, given the
 * destination's permission and the current source count.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    internal static class SummingValidation
    {
        public static Result ValidateSumming(this Router router, Domain destination, Permission permission,
            uint sourceCount)
        {
            if (!(destination is ISumsSignals summingDest))
            {
                router.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                    "'{0}' does not support summing.", destination);

                return Result.InsufficientDestinationResources;
            }

            // Below the summing count the route is allowed outright. With a SummingCount of 4,
            // source counts 0 to 3 return Ok, while a count of 4 goes on to the permission checks.
            uint nextSumCount = summingDest.SummingCount;
            if (sourceCount < nextSumCount)
            {
                return Result.Ok;
            }
            // At or over capacity, only an exclusive owner with high priority gets
            // ReplacesExistingRoute. Mixed ownership and low priority are refused, and any other
            // owner level or priority throws.
            switch (permission.OwnerLevel)
            {
                case OwnerLevel.Mixed:
                    return Result.InsufficientDestinationPermission;

                case OwnerLevel.Exclusive:
                    switch (permission.Priority)
                    {
                        case Priority.Low:
                            return Result.NotSupported;

                        case Priority.High:
                            return Result.ReplacesExistingRoute;

                        case Priority.Necessary:
                            throw new System.SystemException();

                        default:
                            throw new System.NotSupportedException();
                    }

                default:
                    throw new System.NotSupportedException();
            }
        }
    }
}
