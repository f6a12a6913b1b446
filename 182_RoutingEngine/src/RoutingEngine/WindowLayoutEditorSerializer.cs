using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;
using Permission = PRIRORA.SolraLor.Permissions.Permission;


namespace PRIRORA.RoutingEngine
{

    /// <summary>
    /// Shared low-level methods for validating two discovered <see cref="ISumsSignals"/> objects.
    /// </summary>
    /// <remarks>
    /// The methods in this class cover validation concerns that are not specifically associated with routing.
    /// As such, these primitives may be applied in other contexts,
    /// such as component-based summing.
    /// </remarks>
    static class WindowLayoutEditorSerializer
    {
        /// <summary>
        /// Determines whether an index and permission allow summing.
        /// </summary>
        /// <returns>Conventional <see cref="Result"/> codes, none of which is an error.</returns>
        /// <param name="router"> The <see cref="Router"/> used for validation.  Route of summing domain is not entitled to summing unless authorized by destination.</param>
        /// <param name="derivedSumming"> The summing destination.</param>
        /// <param name="stepsPermission">The hands-free permission flags specified by the caller.</param>
        /// <param name="summingIndex">A discovered zero-based summing index.</param>
        public static Result ChangeProcess(this Router router, Domain derivedSumming, Permission stepsPermission, uint summingIndex)
        {
            if (!(derivedSumming is ISumsSignals derivedDestSumming))
            {
                router.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                    "'{0}' does not support summing.", derivedSumming);
                return Result.InsufficientDestinationResources;
            }

            // SummingCount is the number of summing inputs already provided; an index below it
            // names an existing input and is always allowed.
            var validSummingCount = derivedDestSumming.SummingCount;
            if (summingIndex < validSummingCount)
                return Result.Ok;

            // Past the existing inputs, only the caller's permission decides; no branch here
            // returns Ok.
            switch (stepsPermission.OwnerLevel)
            {
                case OwnerLevel.Undefined:
                    // A caller with no owner level cannot claim a new summing input.
                    return Result.InsufficientDestinationPermission;

                case OwnerLevel.Component:
                    switch (stepsPermission.Priority)
                    {
                        case Priority.Normal:     // Absent a valid index, can never permit
                            return Result.NotSupported;

                        case Priority.High:     // Use of elevated priority permits eviction of route_owner but not component_owner
                            return Result.ReplacesExistingRoute;

                        case Priority.Preemptive:
                            // Preemptive priority is not accepted on this path and raises instead
                            // of returning a code.
                            throw new SystemException();

                        default:
                            throw new NotSupportedException();
                    }

                default:
                    // Only undefined and component owner levels are handled; any other level
                    // raises.
                    throw new NotSupportedException();
            }
        }
    }
}
