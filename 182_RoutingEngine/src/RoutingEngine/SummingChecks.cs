/*
 * Decides whether a destination domain can take another route, judged by its summing capacity and
 * the caller's permission.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using JetBrains.Annotations;
using PRIRORA.RoutingEngine.Validation;
using System;

namespace PRIRORA.RoutingEngine {
  internal static class SummingChecks {
    public static Result CheckSumming(this IRoutingContext context, [NotNull] Domain domain, Permission permission, uint routeCount) {
      // A domain that cannot sum signals is reported as lacking destination resources rather than
      // permission.
      var summing = domain as ISumsSignals;
      if (summing == null) {
        context.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "'{0}' does not support summing.", domain);
        return Result.InsufficientDestinationResources;
      }
      uint summingCount = summing.SummingCount;
      // Capacity is checked before permission, e.g. SummingCount 2 with routeCount 1 gives Ok,
      // while routeCount 2 falls through to the permission checks.
      if (routeCount < summingCount) {
        return Result.Ok;
      }
      // When the domain is full, owner level None is denied, Component with Low priority reports
      // that an existing route is replaced, Component with None priority is not supported, and
      // every other combination throws.
      switch (permission.OwnerLevel) {
      case OwnerLevel.None:
        return Result.InsufficientDestinationPermission;
      case OwnerLevel.Component:
        switch (permission.Priority) {
        case Priority.None:
          return Result.NotSupported;
        case Priority.Low:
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
