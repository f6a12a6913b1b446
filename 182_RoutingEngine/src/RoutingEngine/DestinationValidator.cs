/*
 * Supplies the destination-side results for address validation: unknown and unpermitted
 * destinations get destination result codes, and a permitted domain goes through the summing
 * check, using the count of routes the validator reports as already involving that target.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using JetBrains.Annotations;
using PRIRORA.RoutingEngine.Validation;

namespace PRIRORA.RoutingEngine {
  internal class DestinationValidator : AddressValidator {
    public DestinationValidator(IRoutingContext ctx, HostID self) : base(ctx, self) {
    }

    protected override Result UnknownResult {
      get { return Result.UnknownDestination; }
    }

    protected override Result NoPermissionResult {
      get { return Result.InsufficientDestinationPermission; }
    }

    protected override Result CheckPermittedDomain(Domain domain, ClientValidator validator) {
      return Context.CheckSumming(domain, validator.Permission, (uint)validator.RoutesInvolvingTarget.Length);
    }
  }
}
