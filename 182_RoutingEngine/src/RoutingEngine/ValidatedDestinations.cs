/*
 * Destination set built by running the given destination validator over the addresses, with all
 * validation done during construction.
 */
using PRIRORA.SolraLor;
using JetBrains.Annotations;
using System.Collections.Generic;

namespace PRIRORA.RoutingEngine {
  internal sealed class ValidatedDestinations : ValidatedAddressGroups {
    public ValidatedDestinations([NotNull] DestinationValidator validator, [NotNull] IEnumerable<Address> addresses) :
      base(validator.ValidateAddresses(addresses)) {
    }
  }
}
