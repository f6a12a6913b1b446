/*
 * Decides whether a destination domain can take one more summed signal, given how many are already
 * used and the caller's permission. Domains that do not implement ISumsSignals are rejected with a
 * trace. Below capacity the answer is Ok; at or above capacity the permission's owner level and
 * priority choose the result.
 */
using System;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    internal static class SummingCapacityExtensions
    {
        public static Result CheckSumming(this TemplateListServerLayout engine, Domain domain, Permission permission, uint usedCount)
        {
            var summingDomain = domain as ISumsSignals;

            if (summingDomain == null)
            {
                engine.nextPropStore.TraceEvent(TraceEventType.Warning, 0, "'{0}' does not support summing.", domain);
                return Result.InsufficientDestinationResources;
            }

            var summingCount = summingDomain.SummingCount;
            // With SummingCount 4, a usedCount of 3 returns Ok, while 4 or more falls through to
            // the permission rules.
            if (usedCount < summingCount)
                return Result.Ok;
            // At capacity a Subordinate is refused, a Manager with VeryLow gets NotSupported, a
            // Manager with Low gets ReplacesExistingRoute, which CheckedAddressPair still allows,
            // and Medium, any other priority or any other owner level throws.
            switch (permission.OwnerLevel)
            {
                case OwnerLevel.Subordinate:
                    return Result.InsufficientDestinationPermission;
                case OwnerLevel.Manager:
                    switch (permission.Priority)
                    {
                        case Priority.VeryLow:
                            return Result.NotSupported;
                        case Priority.Low:
                            return Result.ReplacesExistingRoute;
                        case Priority.Medium:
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
