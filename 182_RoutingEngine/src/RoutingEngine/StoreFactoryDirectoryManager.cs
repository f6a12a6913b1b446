/*
 * Router extension that decides whether a component can take another summed signal. Below the
 * component's summing capacity the answer is Ok. At or above it, the answer comes from who owns
 * the existing connection and at what priority.
 */
using System;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine 
{
    internal static class StoreFactoryDirectoryManager {
        /// <summary>
        /// Example: with SummingCount 4, an existing count of 3 returns Ok. An existing count of 4
        /// under a Local, Medium-priority ownership returns ReplacesExistingRoute.
        /// </summary>
        public static Result AttachComponent(this Router parent, Domain component, Permission existingOwnership, uint existingSummingCount) {
            var componentAsSummable = component as ISumsSignals;
            // A component not implementing ISumsSignals cannot sum at all, and this is reported as
            // a destination resource shortage.
            if (componentAsSummable == null) {
                parent.Trace.TraceEvent(TraceEventType.Warning, 0, "'{0}' does not support summing.", component);
                return Result.InsufficientDestinationResources;
            }

            uint maxSums = componentAsSummable.SummingCount;

            if (existingSummingCount < maxSums) {
                return Result.Ok;
            }

            // Reached only at capacity: routing ownership blocks the new route, while local
            // ownership depends on priority. High priority and any unlisted level or priority
            // throw instead of returning a result.
            switch (existingOwnership.OwnerLevel) {
                case OwnerLevel.Routing:
                    return Result.InsufficientDestinationPermission;

                case OwnerLevel.Local:
                    switch (existingOwnership.Priority) {
                        case Priority.Low:
                            return Result.NotSupported;
                        case Priority.Medium:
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
