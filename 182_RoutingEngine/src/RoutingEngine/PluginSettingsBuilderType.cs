/*
 * Extension method on the routing context that decides whether a target domain can accept another
 * summed route. A target that does not implement ISumsSignals is rejected with a warning.
 * Otherwise a route index below the target's summing count is accepted, and at or above that count
 * the caller's permission decides the result.
 */
using System;
using System.Diagnostics;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// PluginSettingsBuilderType
    /// </summary>
    internal static class PluginSettingsBuilderType
    {
        /// <summary>
        /// Checks whether the target can take another summed route.
        /// </summary>
        public static Result SplitReference(this IRoutingContext intf, Domain concreteTarget, Permission permission, uint route)
        {
            ISumsSignals sumsSignals = concreteTarget as ISumsSignals;
            uint summingCount;

            if (sumsSignals == null)
            {
                intf.Trace.TraceEvent(TraceEventType.Warning, 0, "'{0}' does not support summing.", concreteTarget);
                return Result.InsufficientDestinationResources;
            }

            summingCount = sumsSignals.SummingCount;

            // Example: with a summing count of 2, routes 0 and 1 return Ok, and route 2 falls
            // through to the permission checks.
            if (route < summingCount)
            {
                return Result.Ok;
            }

            switch (permission.OwnerLevel)
            {
                case OwnerLevel.Unregistered:
                    return Result.InsufficientDestinationPermission;

                // An untrusted owner at Normal priority gets ReplacesExistingRoute, which the pair
                // check accepts for a destination. Low priority gets NotSupported, and High
                // priority throws.
                case OwnerLevel.UntrustedOwner:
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
