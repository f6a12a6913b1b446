/*
 * Decides whether a summing destination domain can take another route, given how many summing
 * inputs are already in use and the permission held over it.
 */
using System;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;

namespace PRIRORA.RoutingEngine
{
    internal static class SummingValidation
    {
        public static Result CheckSumming(this IRoutingContext context, Domain domain, Permission permission, uint usedSummingCount)
        {
            // A domain without summing support is reported as lacking destination resources.
            var netHasSumming = domain as ISumsSignals;

            if (netHasSumming == null)
            {
                context.Trace.TraceEvent(TraceEventType.Warning, 0, "'{0}' does not support summing.", domain);
                return Result.InsufficientDestinationResources;
            }

            var netSummingCount = netHasSumming.SummingCount;

            // Free capacity wins outright: with a summing count of 4, a used count of 3 returns
            // Ok, while a used count of 4 falls through to the permission rules.
            if (usedSummingCount < netSummingCount) return Result.Ok;
            
            // At full capacity a user-level owner is refused, while for a component-level owner
            // the priority decides. Any other owner level reaches the NotSupportedException after
            // the switch.
            switch (permission.OwnerLevel)
            {
                case OwnerLevel.User:
                    return Result.InsufficientDestinationPermission;
                case OwnerLevel.Component:
                    switch (permission.Priority)
                    {
                        case Priority.Unavailable:
                            return Result.NotSupported;
                        case Priority.Normal:
                            return Result.ReplacesExistingRoute;
                        case Priority.Locked:
                            throw new SystemException();
                        default:
                            throw new NotSupportedException();
                    }
            }
            throw new NotSupportedException();
        }
    }
}
