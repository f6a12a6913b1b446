using System;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Static methods supporting remove operations.
    /// </summary>
    static class RemoveHelpers
    {
        /// <summary>
        /// Returns a result for removing a route described by a domain, using the rights described by permission.
        /// Does not actually remove a route.
        /// </summary>
        /// <param name="router"></param>
        /// <param name="domain"></param>
        /// <param name="permission"></param>
        /// <param name="requestedCount"></param>
        /// <returns></returns>
        public static Result GetRemoveResult(this Router router, Domain domain, Permission permission, uint requestedCount)
        {
            // Removal needs a domain that can count summed signals; any other domain is reported
            // as lacking destination resources.
            var exLock = domain as ISumsSignals;
            if (exLock == null)
            {
                router.Trace.TraceEvent(TraceEventType.Warning, 0, "'{0}' does not support summing.", domain);
                return Result.InsufficientDestinationResources;
            }

            var existingOwners = exLock.SummingCount;
            // With more existing summing owners than the count being removed, at least one route
            // remains, so removal is allowed whatever the permission.
            if (requestedCount < existingOwners)
            {
                return Result.Ok;
            }

            // Reached only when removal would take away every route; the outcome then depends on
            // the client's owner level and priority.
            switch (permission.OwnerLevel)
            {
                case OwnerLevel.Guest:
                    return Result.InsufficientDestinationPermission;
                case OwnerLevel.Owner:
                    switch (permission.Priority)
                    {
                        case Priority.Normal:
                            return Result.NotSupported; // Can't remove last route from a domain
                        case Priority.High:
                            return Result.ReplacesExistingRoute;

                        case Priority.Reserved:
                            {
                                // Reserved priority is treated as an error here rather than given
                                // a result.
                                throw new SystemException();
                            }

                        default:
                            throw new NotSupportedException();
                    }

                default:
                    throw new NotSupportedException();
            }
        }
    }
}
