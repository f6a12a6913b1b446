/*
 * Source set built by running the given source validator over the addresses, with all validation
 * done during construction.
 */
using PRIRORA.SolraLor;
using JetBrains.Annotations;
using System.Collections.Generic;

namespace PRIRORA.RoutingEngine {
  internal sealed class ValidatedSources : ValidatedAddressGroups {
    public ValidatedSources([NotNull] SourceValidator validator, [NotNull] IEnumerable<Address> addresses) :
      base(validator.ValidateAddresses(addresses)) {
    }
  }
}
