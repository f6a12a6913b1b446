/*
 * Supplies the source-side results for address validation: unknown and unpermitted sources get
 * source result codes, and any permitted source domain is accepted with Ok without further checks.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using JetBrains.Annotations;
using PRIRORA.RoutingEngine.Validation;

namespace PRIRORA.RoutingEngine {
  internal class SourceValidator : AddressValidator {
    public SourceValidator(IRoutingContext ctx, HostID self) : base(ctx, self) {
    }

    protected override Result UnknownResult {
      get { return Result.UnknownSource; }
    }

    protected override Result NoPermissionResult {
      get { return Result.InsufficientSourcePermission; }
    }

    protected override Result CheckPermittedDomain(Domain domain, ClientValidator validator) {
      return Result.Ok;
    }
  }
}
